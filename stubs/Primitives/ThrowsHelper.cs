// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
using System;

namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Бросает исключения; вынесено в отдельные методы, чтобы не раздувать вызывающий код.
    /// </summary>
    public static class ThrowsHelper
    {
        public static void ThrowArgumentNullException(string paramName) =>
            throw new ArgumentNullException(paramName);

        public static void ThrowInvalidOperationException(string message) =>
            throw new InvalidOperationException(message);

        public static void ThrowInvalidOperationException(string message, Exception innerException) =>
            throw new InvalidOperationException(message, innerException);

        public static void ThrowArgumentOutOfRangeException(string paramName, object actualValue, string message) =>
            throw new ArgumentOutOfRangeException(paramName, actualValue, message);
    }

    /// <summary>
    /// Хеш-код SHA-256.
    /// </summary>
    public static class HashCodeSha256
    {
        /// <summary>
        /// Размер хеш-кода в байтах.
        /// </summary>
        public const int Size = 32;
    }
}
