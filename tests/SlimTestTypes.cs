/*
 * Supplies the state types and serializer hooks that the slim serializer tests need.
 * TestParcelSerializer subclasses the example parcel serializer so a test can choose the state
 * object built on read, capture unknown fields and every write session, and suppress field output.
 * Each ParcelState subclass covers one case: every supported field type, an extra field unknown to
 * a reader, bad serializer or id declarations the constructor rejects, and a field whose
 * serializer inspects the write session. The last two classes are chain objects the serializer
 * does not handle.
 */
using System;
using System.Collections.Generic;
using SydeVia.Wattle3.ObjectsChains.Slim;
using SydeVia.Wattle3.RawDocuments;
using SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;
using SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers.Tlv;
using SydeVia.Wattle3.StateSnapshots.Example;

namespace SydeVia.Wattle3.StateSnapshots.Common.Tests
{
    /// <summary>
    /// The example's slim serializer with the hooks a test needs: the state is made by
    /// <c>create</c>, unknown fields and write sessions are recorded, and
    /// <see cref="WriteNoFields"/> writes a state without fields.
    /// </summary>
    internal class TestParcelSerializer : ParcelSnapshotsSerializer
    {
        /// <summary>
        /// Builds the state object on read from the raw list of type ids and field bytes; the tests
        /// ignore the list and return a fresh instance of the type they expect.
        /// </summary>
        private readonly Func<IList<(uint TypeId, FastBytes FieldBytes)>, ParcelState> m_create;

        /// <summary>
        /// Filled by DoReadUnknownField with each field id the state type has no member for,
        /// together with its bytes.
        /// </summary>
        public readonly List<(uint TypeId, byte[] Bytes)> UnknownFields = new();

        /// <summary>
        /// Every session the base class creates, in creation order, so a test can match sessions
        /// against what the field serializers received.
        /// </summary>
        public readonly List<DefaultWriteSession> Sessions = new();

        /// <summary>
        /// When true, DoWriteState emits a single LEB128 zero instead of the state's fields,
        /// letting a test produce a state that lacks its required fields.
        /// </summary>
        public bool WriteNoFields;

        /// <summary>
        /// The same compressor settings go to both base compressor arguments; a null stateTypes is
        /// passed on as is.
        /// </summary>
        public TestParcelSerializer(
            Func<IList<(uint TypeId, FastBytes FieldBytes)>, ParcelState> create,
            IList<Type> stateTypes = null,
            CompressorSettings compressor = null)
            : base(compressor, compressor, stateTypes)
        {
            m_create = create;
        }

        protected override ParcelState DoCreateState(Guid identity, object identityContext,
            IList<(uint TypeId, FastBytes FieldBytes)> fields, out ISet<uint> readedTypeIds)
        {
            readedTypeIds = new HashSet<uint>();
            return m_create(fields);
        }

        protected override void DoWriteState(IRawWriter writer, IRawWriter fieldWriter, ParcelState state, IWriteSession session)
        {
            if (WriteNoFields)
            {
                // Writes one LEB128-encoded zero and returns before the base method, so none of
                // the state's fields reach the output.
                writer.WriteLeb128UInt32(0);
                return;
            }

            base.DoWriteState(writer, fieldWriter, state, session);
        }

        /// <summary>
        /// GetLazyBytes gives the field bytes as an array, so the recorded bytes can still be
        /// compared after reading ends.
        /// </summary>
        protected override void DoReadUnknownField(ParcelState state, uint typeId, FastBytes fieldBytes) =>
            UnknownFields.Add((typeId, fieldBytes.GetLazyBytes()));

        protected override IWriteSession DoCreateWriteSession()
        {
            // The cast relies on the base creating a DefaultWriteSession; tests later read its
            // Tags and compare the recorded instances by reference.
            var session = (DefaultWriteSession)base.DoCreateWriteSession();
            Sessions.Add(session);
            return session;
        }

        /// <summary>
        /// Writes one state event in a batch and reads it back.
        /// </summary>
        public ParcelState RoundTrip(ParcelState state)
        {
            // Revision 3 with the default cutoff of 0; the batch holds just this one event.
            var bytes = WriteEvents(new[] { StateEvent(3, state) });
            foreach (var @event in ReadEvents(bytes.GetLazyBytes()))
            {
                // Only the first event read is returned, cast to the state event type; a delete or
                // view event here would raise InvalidCastException.
                return ((SlimStateSnapshotEventAsState<Guid, ParcelState, long, ulong>)@event).State;
            }

            // Reached only when the batch reads back empty.
            return null;
        }

        /// <summary>
        /// Uses identity 200 and SlimTests.ParcelId as the view identity, with cutoff 0 unless one
        /// is given.
        /// </summary>
        public static ISlimStateSnapshotEvent<Guid, long, ulong> StateEvent(ulong revision, ParcelState state, ulong cutoff = 0) =>
            new SlimStateSnapshotEventAsState<Guid, ParcelState, long, ulong>(revision, 200, SlimTests.ParcelId, state, cutoff);
    }

    /// <summary>
    /// One member of every type the slim field tables serve, and revisioned fields of each kind of
    /// data serializer.
    /// </summary>
    internal class AllTypesParcelState : ParcelState
    {
        /// <summary>
        /// Members alternate between fields and properties so that both kinds of member are written
        /// and read.
        /// </summary>
        [SlimFieldTlv("20")] public Guid Guid { get; set; }
        [SlimFieldTlv("21")] public TimeSpan TimeSpan;
        [SlimFieldTlv("22")] public string Text { get; set; }
        [SlimFieldTlv("23")] public byte[] Bytes;
        [SlimFieldTlv("24")] public DateTimeOffset Date { get; set; }
        [SlimFieldTlv("25")] public byte Byte;
        [SlimFieldTlv("26")] public sbyte SByte { get; set; }
        [SlimFieldTlv("27")] public short Int16;
        [SlimFieldTlv("28")] public ushort UInt16 { get; set; }
        [SlimFieldTlv("29")] public int Int32;
        [SlimFieldTlv("30")] public uint UInt32 { get; set; }
        [SlimFieldTlv("31")] public long Int64;
        [SlimFieldTlv("32")] public ulong UInt64 { get; set; }
        [SlimFieldTlv("33")] public EnumOfByte EnumByte;
        [SlimFieldTlv("34")] public EnumOfSByte EnumSByte { get; set; }
        [SlimFieldTlv("35")] public EnumOfInt16 EnumInt16;
        [SlimFieldTlv("36")] public EnumOfUInt16 EnumUInt16 { get; set; }
        [SlimFieldTlv("37")] public EnumOfInt32 EnumInt32;
        [SlimFieldTlv("38")] public EnumOfUInt32 EnumUInt32 { get; set; }
        [SlimFieldTlv("39")] public EnumOfInt64 EnumInt64;
        [SlimFieldTlv("40")] public EnumOfUInt64 EnumUInt64 { get; set; }
        /// <summary>
        /// The revisioned members wrap an enum, a byte array and a date, each pairing a ulong
        /// revision with data of a different serializer kind.
        /// </summary>
        [SlimFieldTlv("41")] public SlimChainObjectFieldWithRevision<ulong, EnumOfInt16> RevisionedEnum { get; set; }
        [SlimFieldTlv("42")] public SlimChainObjectFieldWithRevision<ulong, byte[]> RevisionedBytes;
        /// <summary>
        /// Left unset in the round trip so that a null revisioned member is checked to stay null.
        /// </summary>
        [SlimFieldTlv("43")] public SlimChainObjectFieldWithRevision<ulong, DateTimeOffset> Absent { get; set; }
    }

    /// <summary>
    /// A state with an extra field the plain parcel serializer does not know.
    /// </summary>
    internal class ExtendedParcelState : ParcelState
    {
        /// <summary>
        /// Id 50 is the one UnknownSlimFieldId_IsPassedOn_AndUnregisteredTypeIsRejected expects the
        /// reader to report as unknown.
        /// </summary>
        [SlimFieldTlv("50")] public int Extra { get; set; }
    }

    /// <summary>
    /// Names TypeSerializerAsInt32 as the data serializer of a field whose data is long;
    /// registering this type makes the ParcelSnapshotsSerializer constructor throw.
    /// </summary>
    internal class WrongDataSerializerState : ParcelState
    {
        [SlimFieldTlv("60")]
        [FieldWithRevision(SerializerData = typeof(ParcelSnapshotsSerializer.TypeSerializerAsInt32))]
        public SlimChainObjectFieldWithRevision<ulong, long> Value;
    }

    /// <summary>
    /// Names TypeSerializerAsString as the revision serializer of a field whose revision is ulong;
    /// the constructor rejects it the same way.
    /// </summary>
    internal class WrongRevisionSerializerState : ParcelState
    {
        [SlimFieldTlv("60")]
        [FieldWithRevision(SerializerRevision = typeof(ParcelSnapshotsSerializer.TypeSerializerAsString))]
        public SlimChainObjectFieldWithRevision<ulong, long> Value { get; set; }
    }

    /// <summary>
    /// Reuses slim id 1, which the constructor reports as already defined for this state type.
    /// </summary>
    internal class DuplicateSlimIdState : ParcelState
    {
        [SlimFieldTlv("1")] public int Again;
    }

    /// <summary>
    /// A slim id that is not a number; the constructor wraps the resulting FormatException in an
    /// InvalidOperationException.
    /// </summary>
    internal class BadSlimIdState : ParcelState
    {
        [SlimFieldTlv("not a number")] public int Value { get; set; }
    }

    /// <summary>
    /// A state whose field serializer looks at the write session: it tags the session with a
    /// disposable marker and remembers which session it was given.
    /// </summary>
    internal class SessionProbeParcelState : ParcelState
    {
        [SlimFieldTlv("70", SerializerType = typeof(SessionProbeSerializer))]
        public int Probe;
    }

    /// <summary>
    /// Custom serializer of SessionProbeParcelState.Probe; Write records what it sees and Read
    /// discards the value.
    /// </summary>
    internal class SessionProbeSerializer : ISlimFieldTlvSerializer<ParcelState>
    {
        /// <summary>
        /// Static and shared across tests, so the test that uses it clears it before writing.
        /// </summary>
        public static readonly List<(IWriteSession Session, DisposableTag Tag)> Seen = new();

        public bool Required => false;

        public bool CanWriter(ParcelState state) => true;

        public void Write(IRawWriter writer, ParcelState state, IWriteSession session)
        {
            // The session's Tags dictionary is keyed here by the serializer instance, so one tag
            // is created per serializer per session and reused for later writes in that session.
            var tags = ((DefaultWriteSession)session).Tags;
            if (!tags.TryGetValue(this, out var tag))
            {
                tags[this] = tag = new DisposableTag();
            }

            // Every write is logged with its session and tag, which lets the test count writes per
            // session and check that all tags end up disposed.
            Seen.Add((session, (DisposableTag)tag));
            writer.WriteInt32(((SessionProbeParcelState)state).Probe);
        }

        /// <summary>
        /// Consumes the Int32 that Write produced but leaves Probe unchanged.
        /// </summary>
        public void Read(IFastRawReader reader, ParcelState state) => reader.ReadInt32();
    }

    /// <summary>
    /// Records whether the session disposed it.
    /// </summary>
    internal class DisposableTag : IDisposable
    {
        public bool Disposed;

        public void Dispose() => Disposed = true;
    }

    /// <summary>
    /// A chain object that is neither a state nor a delete event.
    /// </summary>
    internal class OtherChainObject : ISlimChainObject<long>
    {
        /// <summary>
        /// Identity 200 matches the state events the tests build, and Collect refuses every merge.
        /// </summary>
        public long Identity => 200;

        public bool Collect(ISlimChainObject<long> other) => false;
    }

    /// <summary>
    /// A slim event class the serializer does not know.
    /// </summary>
    internal class OtherSlimDelete : SlimStateSnapshotEventAsDelete<Guid, long, ulong>
    {
        /// <summary>
        /// Only the class matters here, since WriteEvents rejects this event by its type.
        /// </summary>
        public OtherSlimDelete() : base(1, 1, Guid.Empty, DateTimeOffset.MaxValue)
        {
        }
    }
}
