// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
using System;
using System.Buffers.Binary;
using System.Text;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.RawDocuments
{
    /// <summary>
    /// Писатель двоичных данных.
    /// </summary>
    public interface IRawWriter
    {
        /// <summary>
        /// Absolute write offset; moving it back makes the next write overwrite in place.
        /// </summary>
        int Position { get; set; }

        void WriteByte(byte value);
        void WriteSByte(sbyte value);
        void WriteBoolean(bool value);
        void WriteInt16(short value);
        void WriteUInt16(ushort value);
        void WriteInt32(int value);
        void WriteUInt32(uint value);
        void WriteInt64(long value);
        void WriteUInt64(ulong value);
        void WriteGuid(Guid value);
        void WriteTimeSpan(TimeSpan value);
        void WriteUtcDateTime(DateTimeOffset value);
        void WriteLeb128UInt32(uint value);
        void WriteLeb128UInt64(ulong value);
        void WriteLeb128Array(FastBytes value);
        void WriteLeb128Array(byte[] buffer, int index, int length);
        void WriteLeb128String(string value, Encoding encoding);
        void WriteArray(FastBytes value, SizeCapacity sizeCapacity);

        /// <summary>
        /// Returns everything written and leaves the writer empty for reuse.
        /// </summary>
        FastBytes ToBytes();
    }

    /// <summary>
    /// Блок данных, открытый на текущем смещении писателя.
    /// </summary>
    public interface IRawDataBlock
    {
        /// <summary>
        /// The bytes from the block's start to the end of what is written; the writer is not reset.
        /// </summary>
        FastBytes ToBytes();
    }

    /// <summary>
    /// Писатель двоичных данных в растущий буфер. Целые числа пишутся little-endian.
    /// </summary>
    public class RawWriter : IRawWriter, IDisposable
    {
        private byte[] m_buffer = new byte[256];
        private int m_length;
        private int m_position;

        /// <inheritdoc />
        public int Position
        {
            get => m_position;
            set
            {
                if (value < 0 || value > m_length)
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(nameof(value), value, "Позиция вне записанных данных.");
                }

                m_position = value;
            }
        }

        public IRawDataBlock OpenDataBlock() => new RawDataBlock(this, m_position);

        public void WriteByte(byte value) => Reserve(1)[0] = value;

        public void WriteSByte(sbyte value) => Reserve(1)[0] = (byte)value;

        public void WriteBoolean(bool value) => Reserve(1)[0] = value ? (byte)1 : (byte)0;

        public void WriteInt16(short value) => BinaryPrimitives.WriteInt16LittleEndian(Reserve(2), value);

        public void WriteUInt16(ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(Reserve(2), value);

        public void WriteInt32(int value) => BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), value);

        public void WriteUInt32(uint value) => BinaryPrimitives.WriteUInt32LittleEndian(Reserve(4), value);

        public void WriteInt64(long value) => BinaryPrimitives.WriteInt64LittleEndian(Reserve(8), value);

        public void WriteUInt64(ulong value) => BinaryPrimitives.WriteUInt64LittleEndian(Reserve(8), value);

        public void WriteGuid(Guid value) => value.TryWriteBytes(Reserve(16));

        public void WriteTimeSpan(TimeSpan value) => WriteInt64(value.Ticks);

        /// <summary>
        /// Eight bytes of UTC ticks; the offset is not kept.
        /// </summary>
        public void WriteUtcDateTime(DateTimeOffset value) => WriteInt64(value.UtcTicks);

        public void WriteLeb128UInt32(uint value) => WriteLeb128UInt64(value);

        /// <summary>
        /// Unsigned LEB128: seven bits a byte, low bits first, the high bit marks a following byte.
        /// </summary>
        public void WriteLeb128UInt64(ulong value)
        {
            while (value >= 0x80)
            {
                WriteByte((byte)(value | 0x80));
                value >>= 7;
            }

            WriteByte((byte)value);
        }

        public void WriteLeb128Array(FastBytes value) => WriteLeb128Array(value.Buffer, value.Index, value.Length);

        public void WriteLeb128Array(byte[] buffer, int index, int length)
        {
            WriteLeb128UInt32((uint)length);
            WriteBytes(buffer, index, length);
        }

        /// <summary>
        /// LEB128 of the byte count plus one, then the encoded bytes; zero stands for a null string.
        /// </summary>
        public void WriteLeb128String(string value, Encoding encoding)
        {
            if (value == null)
            {
                WriteLeb128UInt32(0);
                return;
            }

            var bytes = encoding.GetBytes(value);
            WriteLeb128UInt32((uint)bytes.Length + 1);
            WriteBytes(bytes, 0, bytes.Length);
        }

        public void WriteArray(FastBytes value, SizeCapacity sizeCapacity) =>
            WriteArray(value.Buffer, value.Index, value.Length, sizeCapacity);

        /// <summary>
        /// A one- or four-byte length, then the bytes.
        /// </summary>
        public void WriteArray(byte[] buffer, int index, int length, SizeCapacity sizeCapacity)
        {
            if (sizeCapacity == SizeCapacity.Byte)
            {
                if (length > byte.MaxValue)
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(nameof(length), length, "Длина массива не помещается в один байт.");
                }

                WriteByte((byte)length);
            }
            else
            {
                WriteInt32(length);
            }

            WriteBytes(buffer, index, length);
        }

        public void WriteBytes(byte[] buffer, int index, int length) =>
            buffer.AsSpan(index, length).CopyTo(Reserve(length));

        /// <inheritdoc />
        public FastBytes ToBytes()
        {
            var result = m_buffer.AsSpan(0, m_length).ToArray();
            m_length = 0;
            m_position = 0;
            return new FastBytes(result);
        }

        public void Dispose()
        {
            m_length = 0;
            m_position = 0;
        }

        /// <summary>
        /// Makes room for <paramref name="count"/> bytes at the position and moves past them.
        /// </summary>
        private Span<byte> Reserve(int count)
        {
            var end = m_position + count;
            if (end > m_buffer.Length)
            {
                Array.Resize(ref m_buffer, Math.Max(end, m_buffer.Length * 2));
            }

            var span = m_buffer.AsSpan(m_position, count);
            m_position = end;
            m_length = Math.Max(m_length, end);
            return span;
        }

        private sealed class RawDataBlock : IRawDataBlock
        {
            private readonly RawWriter m_writer;
            private readonly int m_start;

            public RawDataBlock(RawWriter writer, int start)
            {
                m_writer = writer;
                m_start = start;
            }

            public FastBytes ToBytes() =>
                new FastBytes(m_writer.m_buffer.AsSpan(m_start, m_writer.m_length - m_start).ToArray());
        }
    }
}
