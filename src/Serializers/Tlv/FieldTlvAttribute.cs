/*
 * Tags a field or property with a byte type id, an optional serializer type and a flag named
 * UseLeb128; this class only stores them.
 */
using System;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers.Tlv
{
    /// <summary>
    /// At most one per member, and derived members inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class FieldTlvAttribute : Attribute
    {
        public FieldTlvAttribute(byte typeId)
        {
            TypeId = typeId;
        }

        public byte TypeId { get; }

        public Type SerializerType;

        public bool UseLeb128;
    }
}
