/*
 * Round-trip and rejection tests for the order snapshot serializer and for a TLV state serializer
 * built on the same base class. Single events go through WriteEvent and ReadEvent. Whole snapshots
 * go through Write, which returns separate Data and View arrays that the two Read overloads read
 * back. Corruption is simulated by flipping one bit of the written bytes, and foreign data by a
 * serializer built with a fresh random schema id. TestTlvSerializer and the state classes from
 * ClassicTestTypes drive the field-table cases: every supported member type, LEB128 width, derived
 * state types, unknown and missing fields, and the constructor's checks on state types.
 */
using System;
using System.Linq;
using System.Reflection;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers.Tlv;
using SydeVia.Wattle3.StateSnapshots.Example;
using Xunit;

namespace SydeVia.Wattle3.StateSnapshots.Common.Tests
{
    public class ClassicSerializerTests
    {
        private static readonly Guid OrderId = new Guid("0C7D9E51-3B2A-4F16-8E4D-1A2B3C4D5E6F");
        /// <summary>
        /// Created has a three-hour offset, but DateTimeOffset equality compares the UTC instant,
        /// so the asserts below pass even if the offset itself is not kept.
        /// </summary>
        private static readonly DateTimeOffset Created = new DateTimeOffset(2026, 12, 1, 10, 30, 0, TimeSpan.FromHours(3));

        /// <summary>
        /// The default amount is negative and the quantity of 300 is above one byte, so sign and
        /// width both matter; passing another amount gives a second state that can be told apart.
        /// </summary>
        private static OrderState NewOrder(long amount = -2500) =>
            new OrderState { CreatedAt = Created, Amount = amount, Quantity = 300, Status = OrderStatus.Shipped };

        /// <summary>
        /// Compares the four members one by one rather than the objects themselves.
        /// </summary>
        private static void AssertOrder(OrderState expected, OrderState actual)
        {
            Assert.Equal(expected.CreatedAt, actual.CreatedAt);
            Assert.Equal(expected.Amount, actual.Amount);
            Assert.Equal(expected.Quantity, actual.Quantity);
            Assert.Equal(expected.Status, actual.Status);
        }

        /// <summary>
        /// Writes one state event with revision 5, identity 100 and view identity OrderId, and
        /// returns the bytes as an array the tests may alter.
        /// </summary>
        private static byte[] WriteState(OrderSnapshotsSerializer serializer) =>
            serializer.WriteEvent(new StateSnapshotEventAsState<Guid, OrderState>(5, 100, OrderId, NewOrder())).GetLazyBytes();

        [Fact]
        public void WriteEvent_ThenReadEvent_GivesStateAndDeleteBack()
        {
            var serializer = new OrderSnapshotsSerializer();

            // ReadEvent must hand back the same concrete event class that was written, for state
            // and delete events alike.
            var state = Assert.IsType<StateSnapshotEventAsState<Guid, OrderState>>(serializer.ReadEvent(WriteState(serializer)));
            // The first three constructor arguments come back as Revision, Identity and
            // ViewIdentity in that order: 5, 100 and OrderId.
            Assert.Equal((5L, 100L, OrderId), (state.Revision, state.Identity, state.ViewIdentity));
            AssertOrder(NewOrder(), state.State);

            // The delete event carries its own expiration date, here thirty days after Created,
            // which must come back unchanged.
            var deleteBytes = serializer.WriteEvent(new StateSnapshotEventAsDelete<Guid>(6, 101, OrderId, Created.AddDays(30)));
            var delete = Assert.IsType<StateSnapshotEventAsDelete<Guid>>(serializer.ReadEvent(deleteBytes.GetLazyBytes()));
            Assert.Equal((6L, 101L, OrderId, Created.AddDays(30)), (delete.Revision, delete.Identity, delete.ViewIdentity, delete.ExpirationDate));
        }

        [Fact]
        public void ReadEvent_RejectsNullShortAlteredAndForeignData()
        {
            var serializer = new OrderSnapshotsSerializer();
            var bytes = WriteState(serializer);

            // Null input throws ArgumentNullException, while bad data throws
            // InvalidOperationException, and its message is compared exactly or by substring.
            Assert.Throws<ArgumentNullException>(() => serializer.ReadEvent(null));
            // A 31-byte buffer is rejected as too small.
            Assert.Equal("Размер данных слишком мал.",
                Assert.Throws<InvalidOperationException>(() => serializer.ReadEvent(new byte[31])).Message);
            // A serializer with a random schema id sees otherwise valid bytes as an unknown
            // schema.
            Assert.Contains("Неизвестная схема",
                Assert.Throws<InvalidOperationException>(() => new OrderSnapshotsSerializer(schemaId: Guid.NewGuid()).ReadEvent(bytes)).Message);

            // Flipping the lowest bit of byte 20 must be reported as corrupted data rather than
            // read as a different event.
            bytes[20] ^= 1;
            Assert.Equal("Данные повреждены.", Assert.Throws<InvalidOperationException>(() => serializer.ReadEvent(bytes)).Message);
        }

        [Fact]
        public void Writes_RejectNullAndUnknownEventClass()
        {
            var serializer = new OrderSnapshotsSerializer();
            // The header is valid, so each call below fails only because of its events or a null
            // argument.
            var header = new StateSnapshotViewHeader(1, 1, Created, Created);

            // A null event, a null event list and a null header are each refused with
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => serializer.WriteEvent(null));
            Assert.Throws<ArgumentNullException>(() => serializer.Write(null, header));
            Assert.Throws<ArgumentNullException>(() => serializer.Write(Array.Empty<IStateSnapshotEvent>(), null));
            // OtherDeleteEvent derives from a known delete event class, yet it is refused both
            // alone and inside a list, so a subclass is not accepted in place of a known event
            // class.
            Assert.Contains("Неизвестный тип события",
                Assert.Throws<InvalidOperationException>(() => serializer.WriteEvent(new OtherDeleteEvent())).Message);
            Assert.Contains("Неизвестный тип события",
                Assert.Throws<InvalidOperationException>(() => serializer.Write(new IStateSnapshotEvent[] { new OtherDeleteEvent() }, header)).Message);
        }

        /// <summary>
        /// Runs once for each compressor type, and the view header must record the type used as its
        /// byte value.
        /// </summary>
        [Theory]
        [InlineData(StateSnapshotCompressorType.BZip2)]
        [InlineData(StateSnapshotCompressorType.GZip)]
        public void Write_ThenRead_GivesEventsInOrderAndTheViewWithItsHeader(StateSnapshotCompressorType compressorType)
        {
            var serializer = new OrderSnapshotsSerializer(compressorType);
            var otherId = Guid.NewGuid();
            // Three events in revision order, with one of each kind and two sharing otherId, so
            // reading must keep both the order and the event class at each position.
            IStateSnapshotEvent[] events =
            {
                new StateSnapshotEventAsState<Guid, OrderState>(1, 100, OrderId, NewOrder()),
                new StateSnapshotEventAsDelete<Guid>(2, 101, otherId, Created.AddDays(1)),
                new StateSnapshotEventAsState<Guid, OrderState>(3, 102, otherId, NewOrder(7))
            };

            // Header arguments 7 and 3 come back below as the view header's Id and Version.
            var snapshot = serializer.Write(events, new StateSnapshotViewHeader(7, 3, Created, Created.AddHours(1)));

            // Data yields every event with its revision, identity and view identity; the cast to
            // the base class lets all three be compared in one list.
            var read = serializer.Read(snapshot.Data.GetLazyBytes()).Cast<BaseStateSnapshotEvent<Guid>>().ToList();
            Assert.Equal(new[] { (1L, 100L, OrderId), (2L, 101L, otherId), (3L, 102L, otherId) },
                read.Select(e => (e.Revision, e.Identity, e.ViewIdentity)));
            AssertOrder(NewOrder(7), ((StateSnapshotEventAsState<Guid, OrderState>)read[2]).State);
            Assert.Equal(Created.AddDays(1), ((StateSnapshotEventAsDelete<Guid>)read[1]).ExpirationDate);

            // The view overload returns the list of view events and the header through out
            // parameters.
            serializer.Read(snapshot.View.GetLazyBytes(), out var view, out var header);
            // In the view, each entry's Identity is the view identity (OrderId, otherId, otherId),
            // not the identities 100, 101 and 102 that Data keeps.
            Assert.Equal(new[] { (1L, OrderId), (2L, otherId), (3L, otherId) }, view.Select(e => (e.Revision, e.Identity)));
            // view[0] belongs to OrderId, so it holds NewOrder() with the default amount, not the
            // later NewOrder(7).
            AssertOrder(NewOrder(), Assert.IsType<ViewStateSnapshotEventAsState<Guid, OrderState>>(view[0]).State);
            Assert.Equal(Created.AddDays(1), Assert.IsType<ViewStateSnapshotEventAsDelete<Guid>>(view[1]).ExpirationDate);
            // Count equals the three events written, Reserved is zero, Compressor is the enum's
            // byte value, and the schema id is OrderSchemaId.
            Assert.Equal((OrderSnapshotsSerializer.OrderSchemaId, WellknownFormatVersions.Tlv, 0UL, 7L, 3L, 3, (byte)compressorType),
                (header.SchemaId, header.FormatVersion, header.Reserved, header.Id, header.Version, header.Count, header.Compressor));
            Assert.Equal((Created, Created.AddHours(1)), (header.CreateDate, header.ModificationDate));
        }

        [Fact]
        public void Reads_RejectAlteredOrForeignSnapshots()
        {
            var serializer = new OrderSnapshotsSerializer();
            // An empty event list still produces Data and View arrays with their headers.
            var snapshot = serializer.Write(new IStateSnapshotEvent[0], new StateSnapshotViewHeader(1, 1, Created, Created));
            var data = snapshot.Data.GetLazyBytes();
            var view = snapshot.View.GetLazyBytes();
            var foreign = new OrderSnapshotsSerializer(schemaId: Guid.NewGuid());

            // Reading empty Data gives no events rather than an error.
            Assert.Empty(serializer.Read(data));
            // ToList runs the enumeration inside the lambda, so an exception thrown while
            // iterating is still caught by Assert.Throws.
            Assert.Contains("Неизвестная схема", Assert.Throws<InvalidOperationException>(() => foreign.Read(data).ToList()).Message);
            Assert.Contains("Неизвестная схема", Assert.Throws<InvalidOperationException>(() => foreign.Read(view, out _, out _)).Message);
            // One bit is flipped in the first byte of Data and one in the last byte of View, and
            // both must be reported as corrupted.
            data[0] ^= 1;
            view[^1] ^= 1;
            Assert.Equal("Данные повреждены.", Assert.Throws<InvalidOperationException>(() => serializer.Read(data).ToList()).Message);
            Assert.Equal("Данные повреждены.", Assert.Throws<InvalidOperationException>(() => serializer.Read(view, out _, out _)).Message);
        }

        [Fact]
        public void TlvFields_OfEveryTableTypeRoundTrip()
        {
            // The create delegate ignores the fields read and returns a fresh AllTypesState for
            // the table to fill.
            var serializer = new TestTlvSerializer<AllTypesState>(_ => new AllTypesState());
            // Each value sits at or near an end of its range, or needs several LEB128 bytes (300
            // takes two, 1 << 62 takes nine), so a wrong width, sign or byte count would change
            // it.
            var state = new AllTypesState
            {
                Date = Created, Byte = 250, SByte = -120, Int16 = -32000, UInt16 = 65000, Int32 = int.MinValue,
                UInt32 = uint.MaxValue, UInt32Leb = 300, Int64 = long.MaxValue, UInt64 = ulong.MaxValue - 1, UInt64Leb = 1UL << 62,
                EnumByte = EnumOfByte.Value, EnumSByte = EnumOfSByte.Value, EnumInt16 = EnumOfInt16.Value,
                EnumUInt16 = EnumOfUInt16.Value, EnumInt32 = EnumOfInt32.Value, EnumUInt32Leb = EnumOfUInt32.Value,
                EnumUInt32 = EnumOfUInt32.Value, EnumInt64 = EnumOfInt64.Value, EnumUInt64Leb = EnumOfUInt64.Value,
                EnumUInt64 = EnumOfUInt64.Value, Note = "заметка"
            };

            var read = serializer.RoundTrip(state);

            // Every public member marked with FieldTlvAttribute is compared through reflection,
            // properties and fields alike, so a newly tagged member is checked without editing the
            // test.
            foreach (var member in typeof(AllTypesState).GetMembers().Where(m => m.IsDefined(typeof(FieldTlvAttribute))))
            {
                // Every tagged member of AllTypesState is either a property or a field, so the
                // cast in the other branch holds.
                object Get(object o) => member is PropertyInfo p ? p.GetValue(o) : ((FieldInfo)member).GetValue(o);
                Assert.Equal(Get(state), Get(read));
            }

            // The caller's optional serializer leaves an unset note out, and it stays unset.
            Assert.Null(serializer.RoundTrip(new AllTypesState()).Note);
        }

        [Fact]
        public void UseLeb128_WritesSmallValuesShorter()
        {
            // The two state types differ only in UseLeb128 on their single uint field.
            var leb = new TestTlvSerializer<LebOnlyState>(_ => new LebOnlyState());
            var fixedWidth = new TestTlvSerializer<FixedOnlyState>(_ => new FixedOnlyState());

            var lebBytes = leb.WriteEvent(new StateSnapshotEventAsState<long, LebOnlyState>(1, 1, 1, new LebOnlyState { Value = 5 }));
            var fixedBytes = fixedWidth.WriteEvent(new StateSnapshotEventAsState<long, FixedOnlyState>(1, 1, 1, new FixedOnlyState { Value = 5 }));

            // The value 5 fits one LEB128 byte against four for a fixed uint, so with everything
            // else equal the LEB128 event must be exactly three bytes shorter.
            Assert.Equal(fixedBytes.Length - 3, lebBytes.Length);
        }

        [Fact]
        public void DerivedStateTypes_RoundTripWhenListed_AndUnregisteredOnesAreRejected()
        {
            var types = new[] { typeof(OrderState), typeof(ExtendedOrderState) };
            // The delegate picks the derived class when field 9 is among the fields read, since
            // only ExtendedOrderState declares it, and the base class otherwise.
            var serializer = new TestTlvSerializer<OrderState>(
                fields => fields.Any(f => f.typeId == 9) ? new ExtendedOrderState() : new OrderState(), types);
            var extended = new ExtendedOrderState { CreatedAt = Created, Amount = 1, Quantity = 2, Status = OrderStatus.New, Extra = 42 };

            // Both the derived state and the base state must round-trip with their exact class and
            // values.
            var read = Assert.IsType<ExtendedOrderState>(serializer.RoundTrip(extended));
            AssertOrder(extended, read);
            Assert.Equal(42, read.Extra);
            AssertOrder(NewOrder(), Assert.IsType<OrderState>(serializer.RoundTrip(NewOrder())));

            // Without a type list only OrderState is registered, so round-tripping an
            // ExtendedOrderState fails with a not-registered message.
            var baseOnly = new TestTlvSerializer<OrderState>(_ => new OrderState());
            Assert.Contains("не зарегестрирован", Assert.Throws<InvalidOperationException>(() => baseOnly.RoundTrip(extended)).Message);
        }

        [Fact]
        public void UnknownFieldId_IsHandedToDoReadUnknownField_AndReadingGoesOn()
        {
            // The writer registers ExtendedOrderState and so writes field 9; its delegate returns
            // null because this instance is never used to read.
            var writer = new TestTlvSerializer<OrderState>(_ => null, new[] { typeof(OrderState), typeof(ExtendedOrderState) });
            // The reader knows only OrderState, so field 9 is unknown to it.
            var reader = new TestTlvSerializer<OrderState>(_ => new OrderState());
            var bytes = writer.WriteEvent(new StateSnapshotEventAsState<long, OrderState>(1, 1, 1,
                new ExtendedOrderState { CreatedAt = Created, Amount = -2500, Quantity = 300, Status = OrderStatus.Shipped, Extra = 42 }));

            var read = ((StateSnapshotEventAsState<long, OrderState>)reader.ReadEvent(bytes.GetLazyBytes())).State;

            // The known fields still arrive intact alongside the unknown one.
            AssertOrder(NewOrder(), read);
            // Exactly one unknown field is recorded.
            var unknown = Assert.Single(reader.UnknownFields);
            Assert.Equal(9, unknown.TypeId);
            // The recorded bytes are just the four bytes of the int 42, with no type id or length
            // included.
            Assert.Equal(BitConverter.GetBytes(42), unknown.Bytes);
        }

        [Fact]
        public void MissingRequiredField_IsRejectedOnRead()
        {
            // WriteNoFields makes the state write a single zero byte instead of its fields.
            var serializer = new TestTlvSerializer<OrderState>(_ => new OrderState()) { WriteNoFields = true };

            // Reading then finds a required field unread and fails.
            Assert.Contains("не прочитано обязательное поле",
                Assert.Throws<InvalidOperationException>(() => serializer.RoundTrip(NewOrder())).Message);
        }

        [Fact]
        public void Constructor_RejectsBadStateTypes()
        {
            // DuplicateIdState declares two members with id 1.
            Assert.Contains("уже определено поле с идентификатором '1'",
                Assert.Throws<InvalidOperationException>(() => new TestTlvSerializer<DuplicateIdState>(_ => null)).Message);
            // A string member with no SerializerType has no field serializer.
            Assert.Contains("не найден сериализатор",
                Assert.Throws<InvalidOperationException>(() => new TestTlvSerializer<UnsupportedTypeState>(_ => null)).Message);
            // string does not derive from OrderState.
            Assert.Contains("не наследник базового типа",
                Assert.Throws<InvalidOperationException>(() => new TestTlvSerializer<OrderState>(_ => null, new[] { typeof(string) })).Message);
            // Listing the same state type twice is refused as already registered.
            Assert.Contains("уже зарегестрирован",
                Assert.Throws<InvalidOperationException>(() => new TestTlvSerializer<OrderState>(_ => null, new[] { typeof(OrderState), typeof(OrderState) })).Message);
        }

        [Fact]
        public void HeaderReaders_ReadWhatTheSerializerWrote_AndRejectAlteredData()
        {
            // An empty snapshot is enough, because only the headers are read here.
            var snapshot = new OrderSnapshotsSerializer().Write(new IStateSnapshotEvent[0], new StateSnapshotViewHeader(1, 1, Created, Created));
            var data = snapshot.Data.GetLazyBytes();

            // The helper methods read the Data and View headers straight from the raw arrays,
            // without a serializer instance.
            var dataHeader = HeplersStateSnapshotsSerializer.ReadStateSnapshotsRawDataHeader(data);
            var viewHeader = HeplersStateSnapshotsSerializer.ReadStateSnapshotsRawViewHeader(snapshot.View.GetLazyBytes());
            // Both headers carry the serializer's schema id, format version 1 and a zero Reserved
            // value.
            Assert.Equal((OrderSnapshotsSerializer.OrderSchemaId, (byte)1, 0UL), (dataHeader.SchemaId, dataHeader.FormatVersion, dataHeader.Reserved));
            Assert.Equal((OrderSnapshotsSerializer.OrderSchemaId, (byte)1, 0UL), (viewHeader.SchemaId, viewHeader.FormatVersion, viewHeader.Reserved));

            // A bit flipped at byte 17 must make the header reader itself report corruption.
            data[17] ^= 1;
            Assert.Equal("Данные повреждены.",
                Assert.Throws<InvalidOperationException>(() => HeplersStateSnapshotsSerializer.ReadStateSnapshotsRawDataHeader(data)).Message);
            // Null input is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => HeplersStateSnapshotsSerializer.ReadStateSnapshotsRawViewHeader(null));
        }

        [Fact]
        public void DeleteEvent_ExpiresAtItsDate_StateEventNever()
        {
            var delete = new StateSnapshotEventAsDelete<Guid>(1, 1, OrderId, Created);
            var state = new StateSnapshotEventAsState<Guid, OrderState>(1, 1, OrderId, NewOrder());

            // A delete event is not expired one tick before its date but is expired at the date
            // and after it; a state event is not expired even at DateTimeOffset.MaxValue.
            Assert.False(delete.IsExpired(Created.AddTicks(-1)));
            Assert.True(delete.IsExpired(Created));
            Assert.True(delete.IsExpired(Created.AddDays(1)));
            Assert.False(state.IsExpired(DateTimeOffset.MaxValue));
        }
    }
}
