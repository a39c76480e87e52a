/*
 * Exercises the slim snapshot serializer end to end through the example ParcelSnapshotsSerializer:
 * batches written with WriteEvents and read with ReadEvents, full snapshots written with Write and
 * read back as data or view, and failure cases for foreign, altered or badly declared input. A
 * second group drives Collect, cutoff trimming and expiry on the state and delete events directly,
 * with small revision numbers whose outcomes are traced in the comments. NewParcel, AssertParcel
 * and SampleEvents build and compare the events, while TestParcelSerializer and the probe types
 * supply the hooks.
 */
using System;
using System.Linq;
using SydeVia.Wattle3.Common.Exceptions;
using SydeVia.Wattle3.ObjectsChains.Slim;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers;
using SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;
using SydeVia.Wattle3.StateSnapshots.Example;
using Xunit;
using StateEvent = SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers.SlimStateSnapshotEventAsState<System.Guid, SydeVia.Wattle3.StateSnapshots.Example.ParcelState, long, ulong>;
using DeleteEvent = SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers.SlimStateSnapshotEventAsDelete<System.Guid, long, ulong>;
using ViewStateEvent = SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers.SlimViewStateSnapshotEventAsState<System.Guid, SydeVia.Wattle3.StateSnapshots.Example.ParcelState, ulong>;
using ViewDeleteEvent = SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers.SlimViewStateSnapshotEventAsDelete<System.Guid, ulong>;

namespace SydeVia.Wattle3.StateSnapshots.Common.Tests
{
    public class SlimTests
    {
        /// <summary>
        /// Public because TestParcelSerializer.StateEvent uses it as the view identity of the
        /// events it builds.
        /// </summary>
        public static readonly Guid ParcelId = new Guid("4A8B2C6D-1E3F-4051-9263-7A8B9C0D1E2F");
        private static readonly Guid Sender = new Guid("11111111-2222-3333-4444-555555555555");
        private static readonly DateTimeOffset Expires = new DateTimeOffset(2027, 1, 15, 0, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// Address and Weight carry the given revisions, 3 by default; the other members are fixed,
        /// so two calls with equal arguments compare equal in AssertParcel.
        /// </summary>
        private static ParcelState NewParcel(ulong addressRevision = 3, ulong weightRevision = 3, string label = "parcel") => new ParcelState
        {
            Label = label,
            Sender = Sender,
            Kind = ParcelKind.Box,
            Address = SlimChainObjectFieldWithRevision<ulong, string>.NewValue(addressRevision, "Lenina 1"),
            Weight = SlimChainObjectFieldWithRevision<ulong, long>.NewValue(weightRevision, 1500)
        };

        /// <summary>
        /// Compares the plain members and, for each revisioned field, its revision, data and
        /// deletion expiration; the null-conditional access lets a field absent on both sides
        /// compare equal.
        /// </summary>
        private static void AssertParcel(ParcelState expected, ParcelState actual)
        {
            Assert.Equal((expected.Label, expected.Sender, expected.Kind), (actual.Label, actual.Sender, actual.Kind));
            Assert.Equal((expected.Address?.Revision, expected.Address?.Data, expected.Address?.DeletedExpiration),
                (actual.Address?.Revision, actual.Address?.Data, actual.Address?.DeletedExpiration));
            Assert.Equal((expected.Weight?.Revision, expected.Weight?.Data, expected.Weight?.DeletedExpiration),
                (actual.Weight?.Revision, actual.Weight?.Data, actual.Weight?.DeletedExpiration));
        }

        /// <summary>
        /// Builds a state at revision 2 (identity 100, cutoff 2), then the given number of states
        /// at revisions 3 upward with identities 200 upward and cutoff 1, then a delete at revision
        /// 9; for one state the revisions are 2, 3 and 9.
        /// </summary>
        private static ISlimStateSnapshotEvent<Guid, long, ulong>[] SampleEvents(int states = 1) =>
            Enumerable.Range(0, states)
                .Select(i => (ISlimStateSnapshotEvent<Guid, long, ulong>)new StateEvent((ulong)i + 3, 200 + i, ParcelId, NewParcel(), 1))
                .Append(new DeleteEvent(9, 300, ParcelId, Expires))
                .Prepend(new StateEvent(2, 100, ParcelId, NewParcel(2, 2), 2))
                .ToArray();

        [Fact]
        public void WriteEvents_ThenReadEvents_GivesEachEventBackGroupedByType()
        {
            var serializer = new ParcelSnapshotsSerializer();
            var parcel = NewParcel();
            // A deleted Weight with an expiration checks that deletion markers survive the round
            // trip.
            parcel.Weight = SlimChainObjectFieldWithRevision<ulong, long>.NewDeleted(3, Expires);
            var events = new ISlimStateSnapshotEvent<Guid, long, ulong>[]
            {
                new StateEvent(3, 200, ParcelId, parcel, 1),
                new DeleteEvent(4, 201, ParcelId, Expires),
                new StateEvent(5, 202, ParcelId, NewParcel(5, 5), 5)
            };

            // GetLazyBytes yields the written batch as bytes, and ToList reads it fully before the
            // assertions.
            var read = serializer.ReadEvents(serializer.WriteEvents(events).GetLazyBytes()).ToList();

            // The states at revisions 3 and 5 come back before the delete at revision 4, so
            // reading groups events by type instead of keeping the written order.
            Assert.Equal(new[] { (3UL, 200L), (5UL, 202L), (4UL, 201L) }, read.Select(e => (e.Revision, e.Identity)));
            Assert.All(read, e => Assert.Equal(ParcelId, e.ViewIdentity));
            var first = Assert.IsType<StateEvent>(read[0]);
            // Cutoff revisions are kept per event: 1 for the first state and 5 for the second.
            Assert.Equal(1UL, first.CutoffRevision);
            AssertParcel(parcel, first.State);
            Assert.Equal(5UL, Assert.IsType<StateEvent>(read[1]).CutoffRevision);
            Assert.Equal(Expires, Assert.IsType<DeleteEvent>(read[2]).ExpirationDate);
        }

        [Fact]
        public void ReadEvents_RejectsAlteredAndForeignData()
        {
            var serializer = new ParcelSnapshotsSerializer();
            // The same byte array is reused below, first intact and then with one bit flipped in
            // place.
            var bytes = serializer.WriteEvents(SampleEvents()).GetLazyBytes();

            // A serializer with a different schema id rejects the batch; ToList forces enumeration
            // so the error surfaces inside Assert.Throws.
            Assert.Contains("Неизвестная схема", Assert.Throws<InvalidOperationException>(
                () => new ParcelSnapshotsSerializer(schemaId: Guid.NewGuid()).ReadEvents(bytes).ToList()).Message);
            Assert.Throws<ArgumentNullException>(() => serializer.WriteEvents(null));
            // OtherSlimDelete derives from the delete event class yet is still refused, so event
            // types are matched exactly rather than by inheritance.
            Assert.Contains("Неизвестный тип события", Assert.Throws<InvalidOperationException>(
                () => serializer.WriteEvents(new[] { new OtherSlimDelete() })).Message);
            // Flipping a single bit makes the read fail with the exact message checked below
            // rather than yield altered events.
            bytes[25] ^= 1;
            Assert.Equal("Данные повреждены.", Assert.Throws<InvalidOperationException>(() => serializer.ReadEvents(bytes).ToList()).Message);
        }

        [Fact]
        public void ReadStateSnapshotEventsHeader_ReadsTheBatchHeader()
        {
            var bytes = new ParcelSnapshotsSerializer().WriteEvents(SampleEvents()).GetLazyBytes();

            // Works on the raw batch bytes produced by WriteEvents.
            var header = HeplersStateSnapshotsSerializer.ReadStateSnapshotEventsHeader(bytes);

            // A batch written by the parcel serializer carries its schema id, format version Tlv2
            // and a reserved value of zero.
            Assert.Equal((ParcelSnapshotsSerializer.ParcelSchemaId, WellknownFormatVersions.Tlv2, 0UL),
                (header.SchemaId, header.FormatVersion, header.Reserved));
            // Altering the first byte is enough for the header read itself to throw.
            bytes[0] ^= 1;
            Assert.Throws<InvalidOperationException>(() => HeplersStateSnapshotsSerializer.ReadStateSnapshotEventsHeader(bytes));
        }

        [Theory]
        [InlineData(StateSnapshotCompressorType.BZip2)]
        [InlineData(StateSnapshotCompressorType.GZip)]
        [InlineData(StateSnapshotCompressorType.WithoutCompressor)]
        public void Write_ThenReadDataAndView_WithEachCompressor(StateSnapshotCompressorType compressorType)
        {
            // The same settings, at level 9, are passed for both compressor arguments.
            var settings = new CompressorSettings(compressorType, 9);
            var serializer = new ParcelSnapshotsSerializer(settings, settings);
            // With twenty states the revisions run 2, then 3 to 22, then the delete at 9.
            var events = SampleEvents(20);

            // Write produces two payloads, Data and View; the view header supplies id 8, version 4
            // and the create and modification dates.
            var snapshot = serializer.Write(events, new SlimStateSnapshotViewHeader<long, long>(8, 4, Expires, Expires.AddDays(1)));

            // The data payload reads back in the order given, and its first event is the revision
            // 2 state.
            var data = serializer.Read(snapshot.Data.GetLazyBytes()).ToList();
            Assert.Equal(events.Select(e => (e.Revision, e.Identity)), data.Select(e => (e.Revision, e.Identity)));
            AssertParcel(NewParcel(2, 2), ((StateEvent)data[0]).State);

            // Reading the view returns the view events keyed by ViewIdentity and the header as
            // separate outputs.
            serializer.Read(snapshot.View.GetLazyBytes(), out var view, out var header);
            Assert.Equal(events.Select(e => (e.Revision, e.ViewIdentity)), view.Select(e => (e.Revision, e.Identity)));
            // view[1] is the first state at revision 3, with cutoff 1, built by NewParcel with
            // default revisions.
            var viewState = Assert.IsType<ViewStateEvent>(view[1]);
            Assert.Equal(1UL, viewState.CutoffRevision);
            AssertParcel(NewParcel(), viewState.State);
            Assert.Equal(Expires, Assert.IsType<ViewDeleteEvent>(view[^1]).ExpirationDate);
            // The header records the compressor as the byte value of the chosen enum member,
            // alongside the schema, format version, reserved value, id and version passed in.
            Assert.Equal((ParcelSnapshotsSerializer.ParcelSchemaId, WellknownFormatVersions.Tlv2, 0UL, (byte)compressorType, 8L, 4L),
                (header.SchemaId, header.FormatVersion, header.Reserved, header.Compressor, header.Id, header.Version));
            Assert.Equal((Expires, Expires.AddDays(1)), (header.CreateDate, header.ModificationDate));
        }

        [Fact]
        public void DataThatDoesNotShrink_IsStoredRawWithTheWithoutCompressorMarker()
        {
            // With default settings and a single delete event, the test expects the view header to
            // report WithoutCompressor, and both payloads still read back.
            var serializer = new ParcelSnapshotsSerializer();
            var events = new ISlimStateSnapshotEvent<Guid, long, ulong>[] { new DeleteEvent(9, 300, ParcelId, Expires) };

            var snapshot = serializer.Write(events, new SlimStateSnapshotViewHeader<long, long>(1, 1, Expires, Expires));

            serializer.Read(snapshot.View.GetLazyBytes(), out var view, out var header);
            Assert.Equal((byte)StateSnapshotCompressorType.WithoutCompressor, header.Compressor);
            Assert.Equal(9UL, Assert.Single(view).Revision);
            // The data payload, read separately, still yields the delete with identity 300.
            Assert.Equal(300L, Assert.Single(serializer.Read(snapshot.Data.GetLazyBytes())).Identity);
        }

        [Fact]
        public void SlimFields_OfEveryTableTypeAndRevisionedFieldsRoundTrip()
        {
            // Only AllTypesParcelState is registered, and the factory builds that type, so every
            // member can be read back into it.
            var serializer = new TestParcelSerializer(_ => new AllTypesParcelState(), new[] { typeof(AllTypesParcelState) });
            // Values sit at type limits (ulong.MaxValue revision, long.MinValue, int.MinValue) or
            // are awkward, such as a null Label, a deleted Address, a negative fractional TimeSpan
            // and Cyrillic text, covering sign, width and encoding cases.
            var state = new AllTypesParcelState
            {
                Label = null, Sender = Sender, Kind = ParcelKind.Letter,
                Address = SlimChainObjectFieldWithRevision<ulong, string>.NewDeleted(4, Expires),
                Weight = SlimChainObjectFieldWithRevision<ulong, long>.NewValue(ulong.MaxValue, long.MinValue),
                Guid = Guid.NewGuid(), TimeSpan = TimeSpan.FromMilliseconds(-1234.5), Text = "текст", Bytes = new byte[] { 1, 2, 3 },
                Date = Expires, Byte = 250, SByte = -120, Int16 = -32000, UInt16 = 65000, Int32 = int.MinValue, UInt32 = uint.MaxValue,
                Int64 = long.MaxValue, UInt64 = ulong.MaxValue, EnumByte = EnumOfByte.Value, EnumSByte = EnumOfSByte.Value,
                EnumInt16 = EnumOfInt16.Value, EnumUInt16 = EnumOfUInt16.Value, EnumInt32 = EnumOfInt32.Value,
                EnumUInt32 = EnumOfUInt32.Value, EnumInt64 = EnumOfInt64.Value, EnumUInt64 = EnumOfUInt64.Value,
                RevisionedEnum = SlimChainObjectFieldWithRevision<ulong, EnumOfInt16>.NewValue(7, EnumOfInt16.Value),
                RevisionedBytes = SlimChainObjectFieldWithRevision<ulong, byte[]>.NewValue(300, new byte[] { 9, 8 })
            };

            var read = Assert.IsType<AllTypesParcelState>(serializer.RoundTrip(state));

            AssertParcel(state, read);
            // Byte arrays are compared by content here; inside the tuples below they would be
            // compared by reference.
            Assert.Equal(state.Bytes, read.Bytes);
            Assert.Equal((state.Guid, state.TimeSpan, state.Text, state.Date, state.Byte, state.SByte, state.Int16),
                (read.Guid, read.TimeSpan, read.Text, read.Date, read.Byte, read.SByte, read.Int16));
            Assert.Equal((state.UInt16, state.Int32, state.UInt32, state.Int64, state.UInt64),
                (read.UInt16, read.Int32, read.UInt32, read.Int64, read.UInt64));
            Assert.Equal((state.EnumByte, state.EnumSByte, state.EnumInt16, state.EnumUInt16, state.EnumInt32, state.EnumUInt32, state.EnumInt64, state.EnumUInt64),
                (read.EnumByte, read.EnumSByte, read.EnumInt16, read.EnumUInt16, read.EnumInt32, read.EnumUInt32, read.EnumInt64, read.EnumUInt64));
            Assert.Equal((7UL, EnumOfInt16.Value), (read.RevisionedEnum.Revision, read.RevisionedEnum.Data));
            Assert.Equal(300UL, read.RevisionedBytes.Revision);
            Assert.Equal(new byte[] { 9, 8 }, read.RevisionedBytes.Data);
            // Absent was never set, so it reads back as null rather than as an empty revisioned
            // value.
            Assert.Null(read.Absent);
        }

        [Fact]
        public void Constructor_RejectsBadSlimFieldDeclarations()
        {
            // Each bad declaration is rejected in the constructor, before any data is written; the
            // first two name a serializer type of the wrong kind.
            Assert.Contains("не реализует интерфейс", Assert.Throws<InvalidOperationException>(
                () => new ParcelSnapshotsSerializer(stateTypes: new[] { typeof(WrongDataSerializerState) })).Message);
            Assert.Contains("не реализует интерфейс", Assert.Throws<InvalidOperationException>(
                () => new ParcelSnapshotsSerializer(stateTypes: new[] { typeof(WrongRevisionSerializerState) })).Message);
            Assert.Contains("уже определено поле с идентификатором '1'", Assert.Throws<InvalidOperationException>(
                () => new ParcelSnapshotsSerializer(stateTypes: new[] { typeof(DuplicateSlimIdState) })).Message);
            // The non-numeric slim id surfaces as an InvalidOperationException whose inner
            // exception is the FormatException from parsing it.
            var badId = Assert.Throws<InvalidOperationException>(() => new ParcelSnapshotsSerializer(stateTypes: new[] { typeof(BadSlimIdState) }));
            Assert.IsType<FormatException>(badId.InnerException);
            // A state type that does not derive from the serializer's base state type is refused
            // as well.
            Assert.Contains("не наследник базового типа", Assert.Throws<InvalidOperationException>(
                () => new ParcelSnapshotsSerializer(stateTypes: new[] { typeof(object) })).Message);
        }

        [Fact]
        public void UnknownSlimFieldId_IsPassedOn_AndUnregisteredTypeIsRejected()
        {
            // The writer knows ExtendedParcelState; its factory returns null because it never
            // reads.
            var writer = new TestParcelSerializer(_ => null, new[] { typeof(ParcelState), typeof(ExtendedParcelState) });
            // The reader registers no extra types, so field 50 has no member in the ParcelState
            // its factory builds.
            var reader = new TestParcelSerializer(_ => new ParcelState());
            var extended = new ExtendedParcelState { Label = "parcel", Sender = Sender, Kind = ParcelKind.Box, Extra = 42 };

            var read = reader.ReadEvents(writer.WriteEvents(new[] { TestParcelSerializer.StateEvent(3, extended) }).GetLazyBytes()).Single();

            Assert.Equal(("parcel", Sender), (((StateEvent)read).State.Label, ((StateEvent)read).State.Sender));
            // Known fields are read normally and the unknown one goes to DoReadUnknownField
            // instead of failing the read.
            var unknown = Assert.Single(reader.UnknownFields);
            Assert.Equal(50U, unknown.TypeId);
            // The recorded bytes are exactly the four bytes of the Int32 42 as BitConverter lays
            // them out, so the bytes handed on exclude the field's type and length.
            Assert.Equal(BitConverter.GetBytes(42), unknown.Bytes);
            // Writing needs a registered state type: the reader's serializer refuses to write
            // ExtendedParcelState.
            Assert.Contains("не зарегестрирован", Assert.Throws<InvalidOperationException>(() => reader.RoundTrip(extended)).Message);
        }

        [Fact]
        public void MissingRequiredSlimField_IsRejectedOnRead()
        {
            // WriteNoFields sends the state out with no fields, so the reader finds required
            // ParcelState fields missing.
            var serializer = new TestParcelSerializer(_ => new ParcelState()) { WriteNoFields = true };

            Assert.Contains("не прочитано обязательное поле",
                Assert.Throws<InvalidOperationException>(() => serializer.RoundTrip(NewParcel())).Message);
        }

        [Fact]
        public void StateEvent_CollectsNewerDeletes_AndIgnoresOlderOnes()
        {
            // Address is at revision 3, Weight at 5, and the cutoff starts at 1.
            var target = new StateEvent(5, 200, ParcelId, NewParcel(3, 5), 1);

            // A delete at revision 1 is not after the cutoff of 1, so Collect returns false and
            // changes nothing.
            Assert.False(target.Collect(new DeleteEvent(1, 200, ParcelId, Expires)));
            Assert.Equal(1UL, target.CutoffRevision);
            // A delete at revision 4 raises the cutoff to 4 and trims every field at or below it:
            // Address (3) goes, Weight (5) stays.
            Assert.True(target.Collect(new DeleteEvent(4, 200, ParcelId, Expires)));
            Assert.Equal(4UL, target.CutoffRevision);
            Assert.Null(target.State.Address);
            Assert.Equal(5UL, target.State.Weight.Revision);
        }

        [Fact]
        public void StateEvent_MergesNewerStates_AndIgnoresStatesAtOrBeforeItsCutoff()
        {
            // Cutoff 2, Address at 3, Weight at 5; the incoming state at revision 6 has Label
            // relabelled, no Address, Weight at 6 and cutoff 4.
            var target = new StateEvent(5, 200, ParcelId, NewParcel(3, 5), 2);
            var newer = NewParcel(6, 6, "relabelled");
            newer.Address = null;

            // The merge takes the larger cutoff, 4, then trims: Address at 3 is dropped, and
            // Weight comes from the newer state at 6.
            Assert.True(target.Collect(new StateEvent(6, 200, ParcelId, newer, 4)));
            Assert.Equal(4UL, target.CutoffRevision);
            // Sender and Kind match in both states, so the merged parcel differs only in Label,
            // Address and Weight.
            AssertParcel(new ParcelState { Label = "relabelled", Sender = Sender, Kind = ParcelKind.Box, Weight = newer.Weight }, target.State);

            // Revision 4 is at the cutoff of 4, so this state is ignored and the label keeps its
            // merged value.
            Assert.False(target.Collect(new StateEvent(4, 200, ParcelId, NewParcel(9, 9, "stale"), 0)));
            Assert.Equal("relabelled", target.State.Label);
        }

        [Fact]
        public void StateEvent_KeepsItsNewerCutoff_AndTrimsWhatTheMergeBroughtIn()
        {
            // The target already has cutoff 4 and no Address; the incoming state brings Address at
            // 3 and a lower cutoff of 1.
            var mine = NewParcel(5, 5);
            mine.Address = null;
            var target = new StateEvent(5, 200, ParcelId, mine, 4);

            Assert.True(target.Collect(new StateEvent(6, 200, ParcelId, NewParcel(3, 6), 1)));

            // The cutoff stays 4, and the Address brought in at revision 3 is trimmed by it, while
            // Weight moves to 6.
            Assert.Equal(4UL, target.CutoffRevision);
            Assert.Null(target.State.Address);
            Assert.Equal(6UL, target.State.Weight.Revision);
        }

        [Fact]
        public void StateEvent_TakesANewerCutoffEvenWhenNoFieldIsMerged()
        {
            // Both states hold Address at 3 and Weight at 5, so only the incoming cutoff of 3 is
            // new.
            var target = new StateEvent(5, 200, ParcelId, NewParcel(3, 5), 1);
            var same = NewParcel(3, 5);

            // Collect still reports a change: the cutoff rises from 1 to 3 and trims Address at 3,
            // while Weight at 5 survives.
            Assert.True(target.Collect(new StateEvent(6, 200, ParcelId, same, 3)));

            Assert.Equal(3UL, target.CutoffRevision);
            Assert.Null(target.State.Address);
            Assert.NotNull(target.State.Weight);
        }

        [Fact]
        public void Collect_RejectsUnknownSourcesAndConstructorsRejectACutoffNewerThanTheRevision()
        {
            // Merging from an object that is neither a state nor a delete event throws an internal
            // error instead of returning false.
            Assert.Throws<WattleInternalException>(() => new StateEvent(5, 200, ParcelId, NewParcel(), 1).Collect(new OtherChainObject()));
            // A cutoff of 7 above revision 5 is rejected by both the data and the view state
            // constructors; a cutoff equal to the revision is allowed, as SampleEvents does with 2
            // and 2.
            Assert.Throws<WattleInternalException>(() => new StateEvent(5, 200, ParcelId, NewParcel(), 7));
            Assert.Throws<WattleInternalException>(() => new ViewStateEvent(5, ParcelId, NewParcel(), 7));
            Assert.Throws<ArgumentNullException>(() => new StateEvent(5, 200, ParcelId, null, 1));
            // A delete event does not absorb a newer delete and returns false.
            Assert.False(new DeleteEvent(5, 200, ParcelId, Expires).Collect(new DeleteEvent(6, 200, ParcelId, Expires)));
        }

        [Fact]
        public void ApplyCutoffRevision_TrimsAtOnce()
        {
            // With applyCutoffRevision the constructor trims at once: cutoff 3 removes Address at
            // 3 and keeps Weight at 5; without it, Address stays until a later Collect.
            var state = new StateEvent(5, 200, ParcelId, NewParcel(3, 5), 3, applyCutoffRevision: true).State;
            var untouched = new StateEvent(5, 200, ParcelId, NewParcel(3, 5), 3).State;
            // The view event with cutoff 5 removes both fields, since 3 and 5 are at or below it.
            var view = new ViewStateEvent(5, ParcelId, NewParcel(3, 5), 5, applyCutoffRevision: true).State;

            Assert.Null(state.Address);
            Assert.NotNull(state.Weight);
            Assert.NotNull(untouched.Address);
            Assert.Null(view.Address);
            Assert.Null(view.Weight);
        }

        [Fact]
        public void ViewStateEvent_FollowsTheSameMergeRules()
        {
            // Address at 3, Weight at 5, cutoff 1; the incoming view state has Address at 6, no
            // Weight and cutoff 2.
            var target = new ViewStateEvent(5, ParcelId, NewParcel(3, 5), 1);
            var newer = NewParcel(6, 6);
            newer.Weight = null;

            // Cutoff becomes 2, Address takes revision 6, and Weight stays at 5 because a missing
            // field in the newer state does not remove one.
            Assert.True(target.Collect(new ViewStateEvent(6, ParcelId, newer, 2)));
            Assert.Equal((2UL, 6UL, 5UL), (target.CutoffRevision, target.State.Address.Revision, target.State.Weight.Revision));
            // A view delete at 5 raises the cutoff to 5 and drops Weight at 5, while Address at 6
            // remains.
            Assert.True(target.Collect(new ViewDeleteEvent(5, ParcelId, Expires)));
            Assert.Equal(5UL, target.CutoffRevision);
            Assert.Null(target.State.Weight);
            // Revision 4 is below the cutoff of 5, so this state is ignored; a view delete also
            // refuses to absorb a state.
            Assert.False(target.Collect(new ViewStateEvent(4, ParcelId, NewParcel(9, 9), 0)));
            Assert.False(new ViewDeleteEvent(5, ParcelId, Expires).Collect(target));
        }

        [Fact]
        public void SlimEvents_ExpireByTheirDateOrTheirState()
        {
            // The state has no Address and a Weight that is only a deletion marker expiring at
            // Expires, so nothing in it outlives that date.
            var delete = new DeleteEvent(5, 200, ParcelId, Expires);
            var parcel = NewParcel();
            parcel.Address = null;
            parcel.Weight = SlimChainObjectFieldWithRevision<ulong, long>.NewDeleted(3, Expires);
            var state = new StateEvent(5, 200, ParcelId, parcel, 1);

            // Expiry is inclusive: one tick before Expires is not expired, while Expires itself
            // is.
            Assert.False(delete.IsExpired(Expires.AddTicks(-1)));
            Assert.True(delete.IsExpired(Expires));
            // CleanupExpired on a delete event returns false even a year past its date.
            Assert.False(delete.CleanupExpired(Expires.AddYears(1)));

            Assert.False(state.IsExpired(Expires.AddTicks(-1)));
            Assert.True(state.IsExpired(Expires));
            // Cleanup before the date removes nothing; at the date it removes the expired Weight
            // marker and reports true.
            Assert.False(state.CleanupExpired(Expires.AddTicks(-1)));
            Assert.True(state.CleanupExpired(Expires));
            Assert.Null(parcel.Weight);
            // A state holding live values does not expire even at DateTimeOffset.MaxValue.
            Assert.False(new StateEvent(5, 200, ParcelId, NewParcel(), 1).IsExpired(DateTimeOffset.MaxValue));
        }

        [Fact]
        public void EachWrite_MakesOneSession_HandsItToTheFieldSerializers_AndDisposesItsTags()
        {
            // Only SessionProbeParcelState is registered for writing; the factory goes unused
            // since nothing is read.
            var serializer = new TestParcelSerializer(_ => new ParcelState(), new[] { typeof(SessionProbeParcelState) });
            // Seen is static, so entries from earlier runs are cleared before counting.
            SessionProbeSerializer.Seen.Clear();
            var events = new[] { TestParcelSerializer.StateEvent(3, new SessionProbeParcelState()), TestParcelSerializer.StateEvent(4, new SessionProbeParcelState()) };

            serializer.WriteEvents(events);
            // Write serializes the same two events as WriteEvents did, under a session of its own.
            serializer.Write(events, new SlimStateSnapshotViewHeader<long, long>(1, 1, Expires, Expires));

            // One session per call, not per event.
            Assert.Equal(2, serializer.Sessions.Count);
            // The first session saw two writes and the second four, so within Write's single
            // session each of the two events is written twice.
            Assert.Equal(Enumerable.Repeat(serializer.Sessions[0], 2).Concat(Enumerable.Repeat(serializer.Sessions[1], 4)),
                SessionProbeSerializer.Seen.Select(s => s.Session));
            // Every tag has been disposed by the time the call that created it returned.
            Assert.All(SessionProbeSerializer.Seen, s => Assert.True(s.Tag.Disposed));
            // Two distinct tags: each session created one and reused it for all of its writes.
            Assert.Equal(2, SessionProbeSerializer.Seen.Select(s => s.Tag).Distinct().Count());
        }
    }
}
