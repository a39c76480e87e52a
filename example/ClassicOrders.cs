/*
 * Defines an order state whose tagged members are serialized by the TLV base serializer, and a
 * serializer that keys each snapshot view by the order's Guid. The subclass supplies only identity
 * handling and state creation. DoWriteIdentity and DoReadIdentity must stay mirror images, each
 * handling exactly one Guid. DoCreateState returns a blank state so that every tagged field is
 * filled in afterwards. A null schema id in the constructor falls back to OrderSchemaId.
 */
using System;
using System.Collections.Generic;
using SydeVia.Wattle3.RawDocuments;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers.Tlv;

namespace SydeVia.Wattle3.StateSnapshots.Example
{
    /// <summary>
    /// Статус заказа.
    /// </summary>
    public enum OrderStatus : byte
    {
        New = 1,
        Paid = 2,
        Shipped = 3
    }

    /// <summary>
    /// Состояние заказа: поля сериализуются библиотекой по атрибутам <see cref="FieldTlvAttribute"/>.
    /// </summary>
    public class OrderState
    {
        /// <summary>
        /// Tags 1 to 4 identify the members in the serialized form, so renumbering a tag breaks
        /// reading of bytes already written.
        /// </summary>
        [FieldTlv(1)]
        public DateTimeOffset CreatedAt { get; set; }

        [FieldTlv(2)]
        public long Amount { get; set; }

        /// <summary>
        /// Quantity is a public field rather than a property, and it is the only member marked
        /// UseLeb128.
        /// </summary>
        [FieldTlv(3, UseLeb128 = true)]
        public uint Quantity;

        [FieldTlv(4)]
        public OrderStatus Status { get; set; }

        public override string ToString() =>
            $"{{CreatedAt:{CreatedAt:O} , Amount:{Amount} , Quantity:{Quantity} , Status:{Status}}}";
    }

    /// <summary>
    /// Сериализатор снимков заказов: идентификатор представления — Guid заказа.
    /// </summary>
    public class OrderSnapshotsSerializer : BaseStateSnapshotsTlvSerializer<Guid, OrderState>
    {
        public static readonly Guid OrderSchemaId = new Guid("5B1C2A3E-0F47-4C8E-9A51-7D2E6B8F4C10");

        public OrderSnapshotsSerializer(
            StateSnapshotCompressorType compressorType = StateSnapshotCompressorType.BZip2,
            IList<Type> stateTypes = null,
            Guid? schemaId = null)
            : base(schemaId ?? OrderSchemaId, compressorType, 9, stateTypes)
        {
        }

        protected override void DoWriteIdentity(IRawWriter writer, Guid identity, IStateSnapshotEvent @event) =>
            writer.WriteGuid(identity);

        protected override void DoReadIdentity(IFastRawReader reader, out Guid identity, out object identityContext)
        {
            identity = reader.ReadGuid();
            // A Guid identity needs no context to be rebuilt, so null is handed back.
            identityContext = null;
        }

        /// <summary>
        /// Creates an empty state and leaves every field to the library's field serializers.
        /// </summary>
        protected override OrderState DoCreateState(
            Guid identity,
            object identityContext,
            (byte typeId, FastBytes fieldBytes)[] fields,
            out ISet<byte> readedTypeIds)
        {
            // The set stays empty, so none of the incoming field entries is consumed here.
            readedTypeIds = new HashSet<byte>();
            return new OrderState();
        }
    }
}
