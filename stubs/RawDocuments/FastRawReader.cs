// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
using System;
using System.Buffers.Binary;
using System.Text;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.RawDocuments
{
    /// <summary>
    /// Читатель двоичных данных, зеркальный <see cref="RawWriter"/>.
    /// </summary>
    public interface IFastRawReader
    {
        byte ReadByte();
        sbyte ReadSByte();
        bool ReadBoolean();
        short ReadInt16();
        ushort ReadUInt16();
        int ReadInt32();
        uint ReadUInt32();
        long ReadInt64();
        ulong ReadUInt64();
        Guid ReadGuid();
        TimeSpan ReadTimeSpan();
        DateTimeOffset ReadUtcDateTime();
        uint ReadLeb128UInt32();
        ulong ReadLeb128UInt64();
        FastBytes ReadLeb128Array();
        string ReadLeb128String(Encoding encoding);
        FastBytes ReadArray(SizeCapacity sizeCapacity);
    }

    /// <summary>
    /// Читатель отрезка массива байт; чтение за концом отрезка запрещено.
    /// </summary>
    public class FastRawReader : IFastRawReader, IDisposable
    {
        private readonly byte[] m_buffer;
        private readonly int m_end;
        private int m_position;

        public FastRawReader(byte[] buffer, int index, int length)
        {
            m_buffer = buffer;
            m_position = index;
            m_end = index + length;
        }

        public FastRawReader(FastBytes bytes)
            : this(bytes.Buffer, bytes.Index, bytes.Length)
        {
        }

        public byte ReadByte() => Take(1)[0];

        public sbyte ReadSByte() => (sbyte)Take(1)[0];

        public bool ReadBoolean() => Take(1)[0] != 0;

        public short ReadInt16() => BinaryPrimitives.ReadInt16LittleEndian(Take(2));

        public ushort ReadUInt16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));

        public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));

        public uint ReadUInt32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));

        public long ReadInt64() => BinaryPrimitives.ReadInt64LittleEndian(Take(8));

        public ulong ReadUInt64() => BinaryPrimitives.ReadUInt64LittleEndian(Take(8));

        public Guid ReadGuid() => new Guid(Take(16));

        public TimeSpan ReadTimeSpan() => new TimeSpan(ReadInt64());

        public DateTimeOffset ReadUtcDateTime() => new DateTimeOffset(ReadInt64(), TimeSpan.Zero);

        public uint ReadLeb128UInt32()
        {
            var value = ReadLeb128UInt64();
            if (value > uint.MaxValue)
            {
                ThrowsHelper.ThrowInvalidOperationException("Значение LEB128 не помещается в UInt32.");
            }

            return (uint)value;
        }

        public ulong ReadLeb128UInt64()
        {
            ulong value = 0;
            for (var shift = 0; shift < 64; shift += 7)
            {
                var current = ReadByte();
                value |= (ulong)(current & 0x7F) << shift;
                if ((current & 0x80) == 0)
                {
                    return value;
                }
            }

            ThrowsHelper.ThrowInvalidOperationException("Значение LEB128 не помещается в UInt64.");
            return 0;
        }

        public FastBytes ReadLeb128Array() => Segment(checked((int)ReadLeb128UInt32()));

        public string ReadLeb128String(Encoding encoding)
        {
            var length = ReadLeb128UInt32();
            if (length == 0)
            {
                return null;
            }

            var bytes = Segment(checked((int)(length - 1)));
            return encoding.GetString(bytes.Buffer, bytes.Index, bytes.Length);
        }

        public FastBytes ReadArray(SizeCapacity sizeCapacity) =>
            Segment(sizeCapacity == SizeCapacity.Byte ? ReadByte() : ReadInt32());

        public void Dispose()
        {
        }

        private FastBytes Segment(int length)
        {
            var index = m_position;
            Take(length);
            return new FastBytes(m_buffer, index, length);
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (count < 0 || count > m_end - m_position)
            {
                ThrowsHelper.ThrowInvalidOperationException("Недостаточно данных для чтения.");
            }

            var span = m_buffer.AsSpan(m_position, count);
            m_position += count;
            return span;
        }
    }
}
