/*
 * Models a parcel state with plain fields and revisioned fields, plus a slim TLV serializer that
 * keys views by the parcel's Guid. A merge takes the plain fields as a group only from a newer
 * event, and each revisioned field only when its own revision is higher. A cut-off drops
 * revisioned fields at or before a revision, and expiry drops deletion records whose time has
 * passed. The serializer supplies the encodings of revisions, identities and field type ids, and
 * each Write method must stay paired with its Read counterpart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SydeVia.Wattle3.ObjectsChains.Slim;
using SydeVia.Wattle3.RawDocuments;
using SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;
using SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers.Tlv;

namespace SydeVia.Wattle3.StateSnapshots.Example
{
    /// <summary>
    /// Вид посылки.
    /// </summary>
    public enum ParcelKind : byte
    {
        Letter = 1,
        Box = 2
    }

    /// <summary>
    /// Состояние посылки: простые поля и поля с ревизиями, которые сливаются и отсекаются.
    /// </summary>
    public class ParcelState : ISlimChainObjectState<ulong>
    {
        /// <summary>
        /// The tag text is turned into a uint by DoReadStateFieldType(string), so each tag must be
        /// decimal digits that fit in a uint.
        /// </summary>
        [SlimFieldTlv("1")]
        public string Label { get; set; }

        [SlimFieldTlv("2")]
        public Guid Sender { get; set; }

        [SlimFieldTlv("3")]
        public ParcelKind Kind;

        [SlimFieldTlv("10")]
        public SlimChainObjectFieldWithRevision<ulong, string> Address { get; set; }

        /// <summary>
        /// The named serializer types match this field's generic arguments: ulong for the revision
        /// and long for the data.
        /// </summary>
        [SlimFieldTlv("11")]
        [FieldWithRevision(
            SerializerRevision = typeof(ParcelSnapshotsSerializer.TypeSerializerAsUInt64),
            SerializerData = typeof(ParcelSnapshotsSerializer.TypeSerializerAsInt64))]
        public SlimChainObjectFieldWithRevision<ulong, long> Weight;

        /// <summary>
        /// Drops the revisioned fields at or before the cut-off.
        /// </summary>
        public void DeleteFields(ulong cutoffRevision)
        {
            // Only revisioned fields are cut, and the plain fields stay. With Address@3, Weight@5
            // and cut-off 4, Address is cleared and Weight is kept. A field exactly at the cut-off
            // is cleared too.
            if (Address != null && Address.Revision <= cutoffRevision)
            {
                Address = null;
            }

            if (Weight != null && Weight.Revision <= cutoffRevision)
            {
                Weight = null;
            }
        }

        /// <summary>
        /// Takes the other state's newer revisioned fields, and its plain fields when its event is
        /// newer.
        /// </summary>
        public bool CollectFields(ulong revision, ulong otherRevision, ISlimChainObjectState<ulong> other)
        {
            // The cast throws InvalidCastException when other is not a ParcelState.
            var parcel = (ParcelState)other;
            var changed = false;
            // Plain fields carry no revision of their own, so they move together and only when the
            // other event is strictly newer. With equal revisions, this state's values win.
            if (otherRevision > revision && (Label != parcel.Label || Sender != parcel.Sender || Kind != parcel.Kind))
            {
                (Label, Sender, Kind) = (parcel.Label, parcel.Sender, parcel.Kind);
                changed = true;
            }

            // Revisioned fields ignore the event revisions and compare their own. A null candidate
            // never overwrites, and a tie keeps the current value.
            if (IsNewer(parcel.Address, Address))
            {
                Address = parcel.Address;
                changed = true;
            }

            if (IsNewer(parcel.Weight, Weight))
            {
                Weight = parcel.Weight;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Drops the deleted fields whose expiration has passed.
        /// </summary>
        public bool DeleteExpiredFields(DateTimeOffset now)
        {
            var changed = false;
            // The lifted comparison is false when Address is null or holds a live value with no
            // DeletedExpiration. As a result, only deletion records whose expiration is at or
            // before now are dropped.
            if (Address?.DeletedExpiration <= now)
            {
                Address = null;
                changed = true;
            }

            if (Weight?.DeletedExpiration <= now)
            {
                Weight = null;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// True when nothing but expired deletions is left.
        /// </summary>
        public bool IsExpired(DateTimeOffset now) =>
            (Address == null || Address.DeletedExpiration <= now) && (Weight == null || Weight.DeletedExpiration <= now);

        public override string ToString() =>
            $"{{Label:{Label} , Sender:{Sender} , Kind:{Kind} , Address:{Show(Address)} , Weight:{Show(Weight)}}}";

        private static bool IsNewer<TData>(
            SlimChainObjectFieldWithRevision<ulong, TData> candidate,
            SlimChainObjectFieldWithRevision<ulong, TData> current) =>
            candidate != null && (current == null || candidate.Revision > current.Revision);

        /// <summary>
        /// A field counts as deleted when DeletedExpiration has a value, the same test the expiry
        /// methods rely on.
        /// </summary>
        private static string Show<TData>(SlimChainObjectFieldWithRevision<ulong, TData> field) =>
            field == null ? "-"
            : field.DeletedExpiration.HasValue ? $"deleted@{field.Revision} until {field.DeletedExpiration:O}"
            : $"{field.Data}@{field.Revision}";
    }

    /// <summary>
    /// «Тонкий» сериализатор посылок: вид — Guid посылки, объект — long, ревизии — ulong,
    /// снимок — long/long, идентификатор поля — uint.
    /// </summary>
    public class ParcelSnapshotsSerializer
        : BaseSlimStateSnapshotsTlvSerializer<Guid, ParcelState, long, ulong, long, long, uint>
    {
        /// <summary>
        /// Used whenever the constructor receives a null schema id.
        /// </summary>
        public static readonly Guid ParcelSchemaId = new Guid("9E3A5C71-2B4D-4F60-8A1E-3C5D7F9B1A24");

        public ParcelSnapshotsSerializer(
            CompressorSettings compressorData = null,
            CompressorSettings compressorView = null,
            IList<Type> stateTypes = null,
            Guid? schemaId = null)
            : base(schemaId ?? ParcelSchemaId, stateTypes, compressorData, compressorView)
        {
        }

        /// <summary>
        /// Revisions are written as LEB128, so small values take fewer bytes. Snapshot revisions
        /// and identities below use a fixed eight-byte Int64.
        /// </summary>
        protected override void DoWriteRevision(IRawWriter writer, ulong value) => writer.WriteLeb128UInt64(value);

        protected override ulong DoReadRevision(IFastRawReader reader) => reader.ReadLeb128UInt64();

        protected override void DoWriteSnapshotRevision(IRawWriter writer, long value) => writer.WriteInt64(value);

        protected override long DoReadSnapshotRevision(IFastRawReader reader) => reader.ReadInt64();

        protected override void DoWriteIdentity(IRawWriter writer, long identity) => writer.WriteInt64(identity);

        protected override long DoReadIdentity(IFastRawReader reader) => reader.ReadInt64();

        protected override void DoWriteSnapshotIdentity(IRawWriter writer, long snapshotIdentity) =>
            writer.WriteInt64(snapshotIdentity);

        protected override long DoReadSnapshotIdentity(IFastRawReader reader) => reader.ReadInt64();

        protected override void DoWriteViewIdentity(IRawWriter writer, Guid identity,
            ISlimStateSnapshotEvent<Guid, long, ulong> @event) => writer.WriteGuid(identity);

        /// <summary>
        /// Guid views use no identity context, so it is always null.
        /// </summary>
        protected override void DoReadViewIdentity(IFastRawReader reader, out Guid identity, out object identityContext)
        {
            identity = reader.ReadGuid();
            identityContext = null;
        }

        protected override void DoWriteStateFieldType(IRawWriter writer, uint stateFieldType) =>
            writer.WriteLeb128UInt32(stateFieldType);

        protected override uint DoReadStateFieldType(IFastRawReader reader) => reader.ReadLeb128UInt32();

        /// <summary>
        /// Parses the decimal text of a SlimFieldTlv tag with the invariant culture, so "10" gives
        /// 10 on any locale. Text that is not a uint makes uint.Parse throw.
        /// </summary>
        protected override uint DoReadStateFieldType(string stateFieldTypeText) =>
            uint.Parse(stateFieldTypeText, CultureInfo.InvariantCulture);

        /// <summary>
        /// Creates an empty state and leaves every field to the library's field serializers.
        /// </summary>
        protected override ParcelState DoCreateState(Guid identity, object identityContext,
            IList<(uint TypeId, FastBytes FieldBytes)> fields, out ISet<uint> readedTypeIds)
        {
            // No field type id is marked as read here, so every entry in fields is left for later
            // handling.
            readedTypeIds = new HashSet<uint>();
            return new ParcelState();
        }
    }
}
