// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
using System;

namespace SydeVia.Wattle3.RawDocuments
{
    /// <summary>
    /// Отрезок массива байт: буфер, смещение и длина.
    /// </summary>
    public class FastBytes
    {
        public FastBytes(byte[] buffer)
            : this(buffer, 0, buffer.Length)
        {
        }

        public FastBytes(byte[] buffer, int index, int length)
        {
            Buffer = buffer;
            Index = index;
            Length = length;
        }

        public byte[] Buffer { get; }

        public int Index { get; }

        public int Length { get; }

        /// <summary>
        /// Returns the segment as an array of its own length: the buffer itself when the segment
        /// covers it whole, otherwise a copy.
        /// </summary>
        public byte[] GetLazyBytes()
        {
            if (Index == 0 && Length == Buffer.Length)
            {
                return Buffer;
            }

            var result = new byte[Length];
            Array.Copy(Buffer, Index, result, 0, Length);
            return result;
        }
    }

    /// <summary>
    /// Размер префикса длины массива.
    /// </summary>
    public enum SizeCapacity
    {
        Byte,
        Int32
    }
}
