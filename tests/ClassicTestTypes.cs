/*
 * Test-only types for the serializer tests: a TLV serializer subclass with hooks, plus state
 * classes that each exercise one path of the field tables. TestTlvSerializer writes the long
 * identity as a fixed Int64 and reads it back the same way. It lets a delegate choose the state
 * object from the raw fields, records unknown fields, and can write a record without fields. The
 * other classes cover every supported member type, LEB128 against fixed width, derived states,
 * invalid state definitions and an event class the serializers do not know.
 */
using System;
using System.Collections.Generic;
using SydeVia.Wattle3.RawDocuments;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers.Tlv;
using SydeVia.Wattle3.StateSnapshots.Example;

namespace SydeVia.Wattle3.StateSnapshots.Common.Tests
{
    /// <summary>
    /// A caller's serializer as the example writes it, with the hooks a test needs: the state is
    /// made by <c>create</c> from the fields read, unknown fields are recorded, and
    /// <see cref="WriteNoFields"/> writes a record without fields.
    /// </summary>
    internal class TestTlvSerializer<TState> : BaseStateSnapshotsTlvSerializer<long, TState>
        where TState : class
    {
        /// <summary>
        /// Receives every (type id, bytes) pair read, so it can choose the state's class by which
        /// ids are present.
        /// </summary>
        private readonly Func<(byte typeId, FastBytes fieldBytes)[], TState> m_create;

        /// <summary>
        /// Filled by DoReadUnknownField in read order, each entry holding the field's bytes as a
        /// separate array.
        /// </summary>
        public readonly List<(byte TypeId, byte[] Bytes)> UnknownFields = new();

        /// <summary>
        /// When true, DoWriteState skips the field tables and writes one zero byte.
        /// </summary>
        public bool WriteNoFields;

        /// <summary>
        /// Every instance uses OrderSchemaId and GZip; without stateTypes only TState itself can
        /// round-trip, as the derived-state test shows.
        /// </summary>
        public TestTlvSerializer(Func<(byte typeId, FastBytes fieldBytes)[], TState> create, IList<Type> stateTypes = null)
            : base(OrderSnapshotsSerializer.OrderSchemaId, StateSnapshotCompressorType.GZip, 6, stateTypes)
        {
            m_create = create;
        }

        /// <summary>
        /// The identity is written as a fixed eight-byte Int64, and DoReadIdentity must read it the
        /// same way or every later byte would be misread.
        /// </summary>
        protected override void DoWriteIdentity(IRawWriter writer, long identity, IStateSnapshotEvent @event) =>
            writer.WriteInt64(identity);

        protected override void DoReadIdentity(IFastRawReader reader, out long identity, out object identityContext)
        {
            identity = reader.ReadInt64();
            // A plain long identity needs no context.
            identityContext = null;
        }

        /// <summary>
        /// Ignores the identity and its context; the state comes only from m_create, and the set of
        /// read ids handed back is empty.
        /// </summary>
        protected override TState DoCreateState(long identity, object identityContext,
            (byte typeId, FastBytes fieldBytes)[] fields, out ISet<byte> readedTypeIds)
        {
            readedTypeIds = new HashSet<byte>();
            return m_create(fields);
        }

        protected override void DoWriteState(IRawWriter writer, IRawWriter fieldWriter, TState state)
        {
            // The zero byte stands where the base method would write the fields, so a read leaves
            // required fields unread.
            if (WriteNoFields)
            {
                writer.WriteByte(0);
                return;
            }

            base.DoWriteState(writer, fieldWriter, state);
        }

        /// <summary>
        /// GetLazyBytes gives an array of exactly the field's length for the test to compare.
        /// </summary>
        protected override void DoReadUnknownField(TState state, byte typeId, FastBytes fieldBytes) =>
            UnknownFields.Add((typeId, fieldBytes.GetLazyBytes()));

        /// <summary>
        /// Writes one state event and reads it back.
        /// </summary>
        public TState RoundTrip(TState state) =>
            ((StateSnapshotEventAsState<long, TState>)ReadEvent(
                WriteEvent(new StateSnapshotEventAsState<long, TState>(1, 1, 1, state)).GetLazyBytes())).State;
    }

    /// <summary>
    /// Adds field 9, which OrderState lacks; it is used by the derived-type and unknown-field
    /// tests.
    /// </summary>
    internal class ExtendedOrderState : OrderState
    {
        [FieldTlv(9)]
        public int Extra { get; set; }
    }

    /// <summary>
    /// Each value is at or near an end of its underlying type's range, so a wrong width or sign
    /// would alter it after the round trip.
    /// </summary>
    internal enum EnumOfByte : byte { Value = 200 }
    internal enum EnumOfSByte : sbyte { Value = -100 }
    internal enum EnumOfInt16 : short { Value = -30000 }
    internal enum EnumOfUInt16 : ushort { Value = 60000 }
    internal enum EnumOfInt32 { Value = -2000000000 }
    internal enum EnumOfUInt32 : uint { Value = 4000000000 }
    internal enum EnumOfInt64 : long { Value = long.MinValue }
    internal enum EnumOfUInt64 : ulong { Value = ulong.MaxValue }

    /// <summary>
    /// One member of every type the classic field tables serve, as properties and as fields.
    /// </summary>
    internal class AllTypesState
    {
        /// <summary>
        /// Members alternate between properties and fields, so both access paths are covered; ids
        /// 8, 11, 17 and 20 use LEB128.
        /// </summary>
        [FieldTlv(1)] public DateTimeOffset Date { get; set; }
        [FieldTlv(2)] public byte Byte;
        [FieldTlv(3)] public sbyte SByte { get; set; }
        [FieldTlv(4)] public short Int16;
        [FieldTlv(5)] public ushort UInt16 { get; set; }
        [FieldTlv(6)] public int Int32;
        [FieldTlv(7)] public uint UInt32 { get; set; }
        [FieldTlv(8, UseLeb128 = true)] public uint UInt32Leb;
        [FieldTlv(9)] public long Int64 { get; set; }
        [FieldTlv(10)] public ulong UInt64;
        [FieldTlv(11, UseLeb128 = true)] public ulong UInt64Leb { get; set; }
        [FieldTlv(12)] public EnumOfByte EnumByte;
        [FieldTlv(13)] public EnumOfSByte EnumSByte { get; set; }
        [FieldTlv(14)] public EnumOfInt16 EnumInt16;
        [FieldTlv(15)] public EnumOfUInt16 EnumUInt16 { get; set; }
        [FieldTlv(16)] public EnumOfInt32 EnumInt32;
        [FieldTlv(17, UseLeb128 = true)] public EnumOfUInt32 EnumUInt32Leb { get; set; }
        [FieldTlv(18)] public EnumOfUInt32 EnumUInt32;
        [FieldTlv(19)] public EnumOfInt64 EnumInt64 { get; set; }
        [FieldTlv(20, UseLeb128 = true)] public EnumOfUInt64 EnumUInt64Leb;
        [FieldTlv(21)] public EnumOfUInt64 EnumUInt64 { get; set; }

        /// <summary>
        /// Id 30 uses the caller's NoteSerializer, because a string member has no table serializer
        /// (see UnsupportedTypeState).
        /// </summary>
        [FieldTlv(30, SerializerType = typeof(NoteSerializer))]
        public string Note;
    }

    /// <summary>
    /// A caller's own field serializer: optional, written only when the note is set.
    /// </summary>
    internal class NoteSerializer : IFieldTlvSerializer<AllTypesState>
    {
        /// <summary>
        /// Not required, so a record without this field still reads.
        /// </summary>
        public bool Required => false;

        /// <summary>
        /// A null note leaves the field out, so Read is not called and Note stays null after the
        /// round trip.
        /// </summary>
        public bool CanWriter(AllTypesState state) => state.Note != null;

        public void Write(IRawWriter writer, AllTypesState state) =>
            writer.WriteLeb128String(state.Note, System.Text.Encoding.UTF8);

        public void Read(IFastRawReader reader, AllTypesState state) =>
            state.Note = reader.ReadLeb128String(System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Has the same single uint field as FixedOnlyState and differs only in UseLeb128.
    /// </summary>
    internal class LebOnlyState
    {
        [FieldTlv(1, UseLeb128 = true)] public uint Value;
    }

    internal class FixedOnlyState
    {
        [FieldTlv(1)] public uint Value;
    }

    /// <summary>
    /// Two members share id 1, which the serializer's constructor rejects.
    /// </summary>
    internal class DuplicateIdState
    {
        [FieldTlv(1)] public int First { get; set; }
        [FieldTlv(1)] public int Second;
    }

    /// <summary>
    /// A string with no SerializerType, for which no table serializer is found.
    /// </summary>
    internal class UnsupportedTypeState
    {
        [FieldTlv(1)] public string Text { get; set; }
    }

    /// <summary>
    /// An event class the serializers do not know.
    /// </summary>
    internal class OtherDeleteEvent : StateSnapshotEventAsDelete<Guid>
    {
        /// <summary>
        /// Revision and identity 1, an empty Guid and a MaxValue expiration; only the class matters
        /// to the tests.
        /// </summary>
        public OtherDeleteEvent() : base(1, 1, Guid.Empty, DateTimeOffset.MaxValue)
        {
        }
    }
}
