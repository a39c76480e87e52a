// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
using System;

namespace SydeVia.Wattle3.Utils
{
    /// <summary>
    /// Расширения освобождаемых объектов.
    /// </summary>
    public static class DisposableExtensions
    {
        /// <summary>
        /// Disposes the object, if any, and swallows what its Dispose throws.
        /// </summary>
        public static void SilentDispose(this IDisposable disposable)
        {
            try
            {
                disposable?.Dispose();
            }
            catch
            {
                // Тихое освобождение: ошибка освобождения не прерывает вызывающего.
            }
        }
    }
}
