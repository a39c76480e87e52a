// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
using System;

namespace SydeVia.Wattle3
{
    /// <summary>
    /// Сессия записи: живёт одну операцию записи и освобождается после неё.
    /// </summary>
    public interface IWriteSession : IDisposable
    {
    }
}
