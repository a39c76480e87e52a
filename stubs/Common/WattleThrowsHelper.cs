// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
using System;

namespace SydeVia.Wattle3.Common.Exceptions
{
    /// <summary>
    /// Внутренняя ошибка: нарушен инвариант самой библиотеки.
    /// </summary>
    public class WattleInternalException : Exception
    {
        public WattleInternalException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Бросает исключения фреймворка.
    /// </summary>
    public static class WattleThrowsHelper
    {
        public static void ThrowInternalException(string message) =>
            throw new WattleInternalException(message);
    }
}
