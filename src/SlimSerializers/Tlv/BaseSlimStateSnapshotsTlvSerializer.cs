/*
 * Writes and reads slim chain object states as tag-length-value records: a field count, then for
 * each emitted field an identifier and a length-prefixed byte block. The constructor scans every
 * registered state type by reflection for members marked with SlimFieldTlvAttribute. For each
 * exact type it builds a map from identifier to a field serializer with a compiled getter and
 * setter. Writing and reading select that map by the state's runtime type. Reading buffers all
 * blocks, lets the derived DoCreateState build the object and claim fields, applies the rest,
 * hands unknown identifiers to DoReadUnknownField and then checks required fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Linq.Expressions;

using SydeVia.Wattle3.RawDocuments;
using SydeVia.Wattle3.Primitives;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.ObjectsChains.Slim;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers.Tlv
{
    /// <summary>
    /// Сериализатор состояний.
    /// </summary>
    /// <typeparam name="TViewIdentity">Тип идентификатора вида.</typeparam>
    /// <typeparam name="TState">Тип состояния объекта цепочки.</typeparam>
    /// <typeparam name="TIdentity">Тип идентификатора объекта цепочки.</typeparam>
    /// <typeparam name="TRevision">Тип ревизии объекта цепочки.</typeparam>
    /// <typeparam name="TSnapshotIdentity">Тип идентификатора снимка вида.</typeparam>
    /// <typeparam name="TSnapshotRevision">Тип ревизии снимка вида.</typeparam>
    /// <typeparam name="TStateFieldType">Тип идентификатора поля состояния объекта цепочки.</typeparam>
    public abstract class BaseSlimStateSnapshotsTlvSerializer<
        TViewIdentity,
        TState,
        TIdentity,
        TRevision,
        TSnapshotIdentity,
        TSnapshotRevision,
        TStateFieldType>
        : BaseSlimStateSnapshotsSerializer<
            TViewIdentity,
            TState,
            TIdentity,
            TRevision,
            TSnapshotIdentity,
            TSnapshotRevision>
        where TViewIdentity: IEquatable<TViewIdentity>
        where TState: ISlimChainObjectState<TRevision>
        where TIdentity: IEquatable<TIdentity>
        where TRevision: IComparable<TRevision>
        where TSnapshotIdentity: IComparable<TSnapshotIdentity>
        where TSnapshotRevision: IComparable<TSnapshotRevision>
        where TStateFieldType: IEquatable<TStateFieldType>
    {
        /// <summary>
        /// Все сериализаторы полей обвязанные с типом поля.
        /// </summary>
        protected static readonly
            Dictionary<
                Type,
                (Func<Type, PropertyInfo, Type, object?> CreateProperty,
                 Func<Type, FieldInfo, Type, object?> CreateField)
                >
            TypeFieldSerializers =
                new Dictionary<
                    Type,
                    (Func<Type, PropertyInfo, Type, object?>,
                     Func<Type, FieldInfo, Type, object?>)>()
                {
                    // Maps an exact member type to two factories, one for properties and one for
                    // fields, each taking the concrete state type, the member and the base state
                    // type. The nested serializers are members of this generic class, so
                    // MakeGenericType receives the seven outer type arguments first, then the
                    // concrete state type as TActualState and the base type as TBaseState.
                    // Activator.CreateInstance picks the nested constructor that matches the
                    // PropertyInfo or FieldInfo argument. Lookup is by exact type, so a member of
                    // type int? or List<int> has no entry here.
                    [typeof(System.Guid)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsGuid<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsGuid<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.TimeSpan)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsTimeSpan<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsTimeSpan<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.String)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsString<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsString<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.Byte[])] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsBytesArray<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsBytesArray<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.DateTimeOffset)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsDateTimeOffset<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsDateTimeOffset<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.Byte)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsByte<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsByte<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.SByte)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsSByte<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsSByte<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.Int16)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsInt16<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsInt16<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.UInt16)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsUInt16<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsUInt16<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.Int32)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsInt32<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsInt32<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.UInt32)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsUInt32<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsUInt32<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.Int64)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsInt64<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsInt64<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                    [typeof(System.UInt64)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsUInt64<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsUInt64<,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, baseType),
                                    field)),

                };

        /// <summary>
        /// Все сериализаторы перечислений обвязанных с типом поля.
        /// </summary>
        protected static readonly
            Dictionary<
                Type,
                (Func<Type, PropertyInfo, Type, object?> CreateProperty,
                 Func<Type, FieldInfo, Type, object?> CreateField)
                >
            EnumFieldSerializers =
                new Dictionary<
                    Type,
                    (Func<Type, PropertyInfo, Type, object?>,
                     Func<Type, FieldInfo, Type, object?>)>()
                {
                    // Keyed by the underlying integral type of an enum rather than the enum
                    // itself, so one entry serves every enum with that underlying type. These
                    // factories close the nested class over three types: the concrete state type,
                    // the enum taken from the member's PropertyType or FieldType, and the base
                    // state type. Example: an enum declared ': ushort' on a property of a
                    // registered subtype resolves to FieldTlvSerializerAsEnumOfUInt16 closed over
                    // that subtype, the enum and TState.
                    [typeof(System.Byte)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfByte<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, property.PropertyType, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfByte<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, field.FieldType, baseType),
                                    field)),

                    [typeof(System.SByte)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfSByte<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, property.PropertyType, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfSByte<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, field.FieldType, baseType),
                                    field)),

                    [typeof(System.Int16)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfInt16<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, property.PropertyType, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfInt16<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, field.FieldType, baseType),
                                    field)),

                    [typeof(System.UInt16)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfUInt16<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, property.PropertyType, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfUInt16<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, field.FieldType, baseType),
                                    field)),

                    [typeof(System.Int32)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfInt32<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, property.PropertyType, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfInt32<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, field.FieldType, baseType),
                                    field)),

                    [typeof(System.UInt32)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfUInt32<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, property.PropertyType, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfUInt32<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, field.FieldType, baseType),
                                    field)),

                    [typeof(System.Int64)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfInt64<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, property.PropertyType, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfInt64<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, field.FieldType, baseType),
                                    field)),

                    [typeof(System.UInt64)] =
                        ((type, property, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfUInt64<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, property.PropertyType, baseType),
                                    property),
                         (type, field, baseType) =>
                                Activator.CreateInstance(
                                    typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerAsEnumOfUInt64<,,>)
                                        .MakeGenericType(
                                            typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                            typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                            typeof(TStateFieldType), type, field.FieldType, baseType),
                                    field)),
                };

        /// <summary>
        /// Все сериализаторы типов обвязанных с типом поля.
        /// </summary>
        protected static readonly
            Dictionary<
                Type,
                Func<object>
                >
            TypeSerializers =
                new Dictionary<
                    Type,
                    Func<object>>()
                {
                    [typeof(Guid)] =
                        () =>
                            new TypeSerializerAsGuid(),

                    [typeof(TimeSpan)] =
                        () =>
                            new TypeSerializerAsTimeSpan(),

                    [typeof(string)] =
                        () =>
                            new TypeSerializerAsString(),

                    [typeof(byte[])] =
                        () =>
                            new TypeSerializerAsBytesArray(),

                    [typeof(DateTimeOffset)] =
                        () =>
                            new TypeSerializerAsDateTimeOffset(),

                    [typeof(byte)] =
                        () =>
                            new TypeSerializerAsByte(),

                    [typeof(sbyte)] =
                        () =>
                            new TypeSerializerAsSByte(),

                    [typeof(short)] =
                        () =>
                            new TypeSerializerAsInt16(),

                    [typeof(ushort)] =
                        () =>
                            new TypeSerializerAsUInt16(),

                    [typeof(int)] =
                        () =>
                            new TypeSerializerAsInt32(),

                    [typeof(uint)] =
                        () =>
                            new TypeSerializerAsUInt32(),

                    [typeof(long)] =
                        () =>
                            new TypeSerializerAsInt64(),

                    [typeof(ulong)] =
                        () =>
                            new TypeSerializerAsUInt64(),
                };

        /// <summary>
        /// Все сериализаторы обвязанных со всеми перечислениями.
        /// </summary>
        protected static readonly
            Dictionary<
                Type,
                Func<Type, object>
            > EnumTypeSerializers =
                new Dictionary<
                    Type,
                    Func<Type, object>
                >()
                {
                    [typeof(System.Byte)] =
                        (type) =>
                            Activator.CreateInstance(
                                typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.TypeSerializerAsEnumOfByte<>)
                                    .MakeGenericType(
                                        typeof(TViewIdentity),
                                        typeof(TState),
                                        typeof(TIdentity),
                                        typeof(TRevision),
                                        typeof(TSnapshotIdentity),
                                        typeof(TSnapshotRevision),
                                        typeof(TStateFieldType),
                                        type))!,

                    [typeof(System.SByte)] =
                        (type) =>
                            Activator.CreateInstance(
                                typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.TypeSerializerAsEnumOfSByte<>)
                                    .MakeGenericType(
                                        typeof(TViewIdentity),
                                        typeof(TState),
                                        typeof(TIdentity),
                                        typeof(TRevision),
                                        typeof(TSnapshotIdentity),
                                        typeof(TSnapshotRevision),
                                        typeof(TStateFieldType),
                                        type))!,

                    [typeof(System.Int16)] =
                        (type) =>
                            Activator.CreateInstance(
                                typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.TypeSerializerAsEnumOfInt16<>)
                                    .MakeGenericType(
                                        typeof(TViewIdentity),
                                        typeof(TState),
                                        typeof(TIdentity),
                                        typeof(TRevision),
                                        typeof(TSnapshotIdentity),
                                        typeof(TSnapshotRevision),
                                        typeof(TStateFieldType),
                                        type))!,

                    [typeof(System.UInt16)] =
                        (type) =>
                            Activator.CreateInstance(
                                typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.TypeSerializerAsEnumOfUInt16<>)
                                    .MakeGenericType(
                                        typeof(TViewIdentity),
                                        typeof(TState),
                                        typeof(TIdentity),
                                        typeof(TRevision),
                                        typeof(TSnapshotIdentity),
                                        typeof(TSnapshotRevision),
                                        typeof(TStateFieldType),
                                        type))!,

                    [typeof(System.Int32)] =
                        (type) =>
                            Activator.CreateInstance(
                                typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.TypeSerializerAsEnumOfInt32<>)
                                    .MakeGenericType(
                                        typeof(TViewIdentity),
                                        typeof(TState),
                                        typeof(TIdentity),
                                        typeof(TRevision),
                                        typeof(TSnapshotIdentity),
                                        typeof(TSnapshotRevision),
                                        typeof(TStateFieldType),
                                        type))!,

                    [typeof(System.UInt32)] =
                        (type) =>
                            Activator.CreateInstance(
                                typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.TypeSerializerAsEnumOfUInt32<>)
                                    .MakeGenericType(
                                        typeof(TViewIdentity),
                                        typeof(TState),
                                        typeof(TIdentity),
                                        typeof(TRevision),
                                        typeof(TSnapshotIdentity),
                                        typeof(TSnapshotRevision),
                                        typeof(TStateFieldType),
                                        type))!,

                    [typeof(System.Int64)] =
                        (type) =>
                            Activator.CreateInstance(
                                typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.TypeSerializerAsEnumOfInt64<>)
                                    .MakeGenericType(
                                        typeof(TViewIdentity),
                                        typeof(TState),
                                        typeof(TIdentity),
                                        typeof(TRevision),
                                        typeof(TSnapshotIdentity),
                                        typeof(TSnapshotRevision),
                                        typeof(TStateFieldType),
                                        type))!,

                    [typeof(System.UInt64)] =
                        (type) =>
                            Activator.CreateInstance(
                                typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.TypeSerializerAsEnumOfUInt64<>)
                                    .MakeGenericType(
                                        typeof(TViewIdentity),
                                        typeof(TState),
                                        typeof(TIdentity),
                                        typeof(TRevision),
                                        typeof(TSnapshotIdentity),
                                        typeof(TSnapshotRevision),
                                        typeof(TStateFieldType),
                                        type))!,
                };

        /// <summary>
        /// Словарь сериализаторов полей сгрупированных по типу объекта.
        /// </summary>
        protected readonly
            Dictionary<
                Type,
                Dictionary<TStateFieldType, ISlimFieldTlvSerializer<TState>>>
                m_typesFieldSerializers;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="schemaId">Идентификатор схемы обязательств.</param>
        /// <param name="stateTypes">Типы состояния.</param>
        /// <param name="compressorData">Компрессор для данных.</param>
        /// <param name="compressorView">Компрессор для представления.</param>
        protected BaseSlimStateSnapshotsTlvSerializer(
            Guid schemaId,
            IList<Type>? stateTypes = null,
            CompressorSettings? compressorData = null,
            CompressorSettings? compressorView = null)
            : base(
                schemaId,
                WellknownFormatVersions.Tlv2,
                compressorData ?? CompressorSettings.Default,
                compressorView ?? CompressorSettings.Default)
        {
            // TState is both the root that every listed type must descend from and the only key
            // used when no list is given.
            var stateType = typeof(TState);
            // Maps each registered concrete type to its identifier-to-serializer dictionary. In
            // this class it is filled only in this constructor and afterwards only read through
            // GetTypeFieldSerializers, so the set of types an instance can write or read is fixed
            // once construction ends.
            m_typesFieldSerializers =
                new Dictionary<
                    Type,
                    Dictionary<TStateFieldType, ISlimFieldTlvSerializer<TState>>
                    >();

            // Without a list only TState is scanned, so a state whose runtime type is a subclass
            // is rejected on write and read. With a list, TState itself is registered only if it
            // appears in it, and an empty list registers no type at all, so every later write and
            // read fails the lookup.
            if (stateTypes is null)
            {
                // The key is exactly typeof(TState), matching the exact-type lookup done by
                // GetTypeFieldSerializers.
                m_typesFieldSerializers.Add(
                    stateType,
                    BuildFieldSerializers(stateType));
            }
            else
            {
                // Each listed type is checked for ancestry and uniqueness before it is scanned, so
                // BuildFieldSerializers is only reached for types inside the TState hierarchy and
                // only once per type.
                foreach (var type in stateTypes)
                {
                    // IsSubclassOf is false for the type itself, hence the separate equality test.
                    // It also follows only the class chain, so when TState is an interface a class
                    // that merely implements it does not pass this check.
                    if (type != stateType && !type.IsSubclassOf(stateType))
                    {
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Тип '{type.AssemblyQualifiedName}' не наследник базового типа '{stateType.AssemblyQualifiedName}'.");
                    }

                    // Checked before Add so that a type listed twice is reported with its
                    // assembly-qualified name rather than through the generic ArgumentException
                    // that Dictionary.Add raises for a repeated key.
                    if (m_typesFieldSerializers.ContainsKey(type))
                    {
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Тип '{type.AssemblyQualifiedName}' уже зарегестрирован.");
                    }

                    // Serializers are built eagerly for every listed type, so an unsupported
                    // member type, an unparsable identifier text or a repeated identifier on any
                    // registered type surfaces during construction rather than at the first write
                    // or read.
                    m_typesFieldSerializers.Add(
                        type,
                        BuildFieldSerializers(type));
                }
            }
        }

        /// <summary>
        /// Запись идентификатора поля состояния объекта цепочки.
        /// </summary>
        /// <param name="writer">Поток для записи.</param>
        /// <param name="stateFieldType">Идентификатор поля состояния объекта цепочки.
        /// </param>
        protected abstract void DoWriteStateFieldType(
            IRawWriter writer,
            TStateFieldType stateFieldType);

        /// <summary>
        /// Чтение идентификатора поля состояния объекта цепочки из потока.
        /// </summary>
        /// <param name="reader">Поток для чтения.</param>
        /// <returns>Идентификатор поля состояния объекта цепочки.</returns>
        protected abstract TStateFieldType DoReadStateFieldType(IFastRawReader reader);

        /// <summary>
        /// Чтение идентификатора поля состояния объекта цепочки из текстового представления.
        /// </summary>
        /// <param name="stateFieldTypeText">Текстовое представление
        /// идентификатора поля состояния объекта цепочки.</param>
        /// <returns>Идентификатор поля состояния объекта цепочки.</returns>
        protected abstract TStateFieldType DoReadStateFieldType(string stateFieldTypeText);

        /// <summary>
        /// Создание состояния объекта цепочки по прочитанным из потока полям.
        /// </summary>
        /// <param name="identity">Идентификатор вида.</param>
        /// <param name="identityContext">Контекст идентификатора.</param>
        /// <param name="fields">Прочитанные поля.</param>
        /// <param name="readedTypeIds">Множество полей, обработанных при создании.</param>
        /// <returns>Состояние объекта цепочки.</returns>
        protected abstract TState DoCreateState(
            TViewIdentity identity,
            object? identityContext,
            IList<(TStateFieldType TypeId, FastBytes FieldBytes)> fields,
            out ISet<TStateFieldType> readedTypeIds);

        /// <inheritdoc />
        protected override void DoWriteState(
            IRawWriter writer,
            IRawWriter fieldWriter,
            TState state,
            IWriteSession session)
        {
            // Serializers are chosen by the runtime type, not by TState, because a subtype carries
            // extra members and its accessors were compiled with casts to that subtype. A state of
            // an unregistered type, for example a subclass when only TState was registered, is
            // rejected by GetTypeFieldSerializers before anything is written.
            var typeFieldSerializers = GetTypeFieldSerializers(state.GetType());

            // Collects only the serializers that will actually be emitted, because the count
            // written below must match the number of blocks that follow; the capacity passed here
            // is only a sizing hint and does not change the output.
            var writingFields =
                new List<KeyValuePair<TStateFieldType, ISlimFieldTlvSerializer<TState>>>(
                    typeFieldSerializers.Count == 0 ? 1 : typeFieldSerializers.Count + 1);

            // The enumeration order of the dictionary decides the order of fields on the wire. The
            // reader does not depend on that order, because it collects every block first and then
            // looks each one up by its identifier.
            foreach (var typeFieldSerializer in typeFieldSerializers)
            {
                // Required serializers are always emitted. Optional ones, such as the
                // revision-field serializer whose Required is false, are emitted only when
                // CanWriter reports a value; for that serializer a null member is skipped, so on
                // read its identifier is simply absent and validation does not object.
                if (typeFieldSerializer.Value.Required
                    || typeFieldSerializer.Value.CanWriter(state))
                {
                    writingFields.Add(typeFieldSerializer);
                }
            }

            // Written as an LEB128 unsigned integer ahead of the fields, and it must equal the
            // number of blocks that follow because DoReadState loops exactly that many times.
            // Example: a state with two required Int32 members and a null revision field writes 2,
            // then two identifier and block pairs.
            writer.WriteLeb128UInt32((uint) writingFields.Count);

            // Each value is first written into fieldWriter rather than straight into writer, which
            // makes its length known before its bytes are emitted. The resulting length prefix is
            // what allows DoReadState to buffer every block and to pass unknown ones on without
            // decoding them.
            foreach (var typeFieldSerializer in writingFields)
            {
                // Записываем идентификатор поля
                DoWriteStateFieldType(
                    writer,
                    typeFieldSerializer.Key);

                // Формируем значение поля и записываем в поток fieldWriter.
                typeFieldSerializer.Value.Write(
                    fieldWriter,
                    state,
                    session);

                // Получаем значение записанное в поток fieldWriter.
                var fieldBytes = fieldWriter.ToBytes();

                // Записываем значение поля с заголовком занимаемого размера.
                writer.WriteLeb128Array(fieldBytes);
            }
        }

        /// <summary>
        /// Проверка состояния объекта после чтения. Метод предназначен для потомков.
        /// </summary>
        /// <param name="typeFieldSerializers">Словарь с сериализаторами полей.
        /// </param>
        /// <param name="state">Состояние объекта цепочки.</param>
        /// <param name="readedTypeIds">Прочитанные поля.</param>
        /// <returns>Состояние объекта цепочки.</returns>
        protected virtual TState DoValidateState(
            IDictionary<TStateFieldType, ISlimFieldTlvSerializer<TState>> typeFieldSerializers,
            TState state,
            ISet<TStateFieldType> readedTypeIds)
        {
            // Only identifiers present in the given dictionary are checked; extra entries in
            // readedTypeIds, such as unknown fields that a derived DoCreateState marked, are
            // ignored. Among the serializers defined here only the revision-field one has Required
            // false, so only such members may be missing without error.
            foreach (var typeFieldSerializer in typeFieldSerializers)
            {
                // Если поле обязательное, а его идентификатор не отмечен
                // как прочитанный, то бросается исключение.

                if (typeFieldSerializer.Value.Required
                    && !readedTypeIds.Contains(typeFieldSerializer.Key))
                {
                    // A required field counts as read whether DoCreateState reported it in
                    // readedTypeIds or the loop in DoReadState applied it afterwards; validation
                    // fails here only when neither happened.
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Для объекта типа '{typeof(TState).AssemblyQualifiedName}' не прочитано обязательное поле с идентификатором '{typeFieldSerializer.Key}'.");
                }
            }

            // The base implementation returns the same instance unchanged; an override may return
            // a different object, and DoReadState returns whatever comes back from here.
            return state;
        }

        /// <summary>
        /// Чтение не известного поля из потока. Определяется для потомков.
        /// </summary>
        /// <param name="state">Состояние объекта цепочки.</param>
        /// <param name="typeId">Идентификатор поля.</param>
        /// <param name="fieldBytes">Поле как последовательность байт.</param>
        protected virtual void DoReadUnknownField(
            TState state,
            TStateFieldType typeId,
            FastBytes fieldBytes)
        {
        }

        /// <inheritdoc />
        protected override TState DoReadState(
            IFastRawReader reader,
            TViewIdentity identity,
            object? identityContext)
        {
            // Fields are buffered as identifier and raw byte pairs so that DoCreateState receives
            // the whole list before the object exists and can consume whichever fields it needs to
            // build it; the remaining ones are applied only afterwards.
            var fields = new List<(TStateFieldType TypeId, FastBytes FieldBytes)>();

            // The count read here bounds the loop; a count of zero leaves the list empty, and
            // DoCreateState is still called, just with no fields.
            var fieldCount = reader.ReadLeb128UInt32();

            // Прочитаем данные полей объекта, но не будем их сразу обрабатывать.
            for (uint i = 0; i < fieldCount; i++)
            {
                // Прочитали идентификатор поля.
                var typeId = DoReadStateFieldType(reader);

                // Прочитали данные поля как последовательность байт с заголовком размера поля.
                var fieldBytes = reader.ReadLeb128Array();
                // Blocks are stored in stream order, repeats of the same identifier included.
                // Later processing applies only the first occurrence of an identifier that has a
                // serializer, because that identifier is added to readedTypeIds once read and
                // every later copy is then skipped.
                fields.Add((typeId, fieldBytes));
            }

            // Создаём объект и получаем множество прочитанных полей.
            var state =
                DoCreateState(
                    identity,
                    identityContext,
                    fields,
                    out var readedTypeIds);

            // Получаем словарь сериализаторов полей объекта.
            var typeFieldSerializers = GetTypeFieldSerializers(state.GetType());

            // Теперь обработаем все поля, которые не были прочитаны.
            foreach (var field in fields)
            {
                // Если поле не прочитано, выполняем чтение.
                if (!readedTypeIds.Contains(field.TypeId))
                {
                    // Получаем сериализатор чтения и записи для поля.
                    if (!typeFieldSerializers.TryGetValue(
                            field.TypeId,
                            out var fieldTlvSerializer))
                    {
                        // Сериализатора для указанного поля нет, поэтому
                        // вызываем обработчик неизвестных полей объекта.
                        DoReadUnknownField(
                            state,
                            field.TypeId,
                            field.FieldBytes);
                        // Unknown identifiers are never added to readedTypeIds, so every
                        // occurrence, repeats included, reaches DoReadUnknownField. The base
                        // implementation ignores them, which lets a stream written for a type with
                        // more fields still be read: the length prefix already bounded each block,
                        // so nothing is misaligned.
                        continue;
                    }

                    // Инициализируем объект для чтения из потока.
                    using var fieldReader = new FastRawReader(field.FieldBytes);

                    // Читаем поле, с конвертированием.
                    fieldTlvSerializer.Read(
                        fieldReader,
                        state);

                    // Регистрируем поле как прочитанное, если прочитали успешно.
                    readedTypeIds.Add(field.TypeId);
                }
            }

            // Проверяем состояние объекта.
            state = DoValidateState(
                typeFieldSerializers,
                state,
                readedTypeIds);

            // The result is whatever DoValidateState returned, which an override may have
            // replaced, and not necessarily the instance DoCreateState produced.
            return state;
        }

        /// <summary>
        /// Получение используемых сериализаторов полей для указанного типа.
        /// </summary>
        /// <param name="type">Тип для получения сериализаторов.</param>
        /// <returns>Словарь сериализаторов полей.</returns>
        protected virtual IDictionary<TStateFieldType, ISlimFieldTlvSerializer<TState>>
            GetTypeFieldSerializers(System.Type type)
        {
            // The dictionary key is compared by exact type, so a subtype is never served by its
            // base type's serializers even though they would partly fit; every concrete type that
            // will be written or read must have been registered in the constructor.
            if (!m_typesFieldSerializers.TryGetValue(
                type,
                out var fieldSerializers))
            {
                // Reached for any runtime type not passed to the constructor, including a subclass
                // of a registered type.
                ThrowsHelper.ThrowInvalidOperationException(
                    $"Тип '{type.AssemblyQualifiedName}' не зарегестрирован.");
            }

            // The ! relies on the branch above not falling through, since fieldSerializers is only
            // set when TryGetValue succeeded.
            return fieldSerializers!;
        }

        /// <summary>
        /// Признак того, что тип имеет тип 
        /// <see cref="ISlimChainObjectField{TRevision, TData}" />.
        /// </summary>
        /// <param name="type">Тип для проверки.</param>
        /// <returns>Признак того, что тип имеет тип ISlimChainObjectField.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsTypeOfSlimChainObjectFieldWithRevision(Type type)
        {
            // Walks the class chain upward from the given type, so both the generic wrapper itself
            // and any class derived from a closed form of it match. Example: for class Audit :
            // SlimChainObjectFieldWithRevision<long, string> the first pass sees a non-generic
            // type, moves to its base, finds the generic definition and returns true.
            do
            {
                if (type.IsGenericType
                    && type.GetGenericTypeDefinition() == typeof(SlimChainObjectFieldWithRevision<,>))
                {
                    return true;
                }

                // BaseType is null for interfaces and for object, which ends the loop; the object
                // test also stops the walk one step earlier for ordinary classes, since object
                // itself can never match.
                type = type.BaseType!;
            } while (type != null && type != typeof(object));

            // No class in the chain is a closed form of the wrapper, so BuildFieldSerializers
            // falls through to the plain-type table for this member.
            return false;
        }

        /// <summary>
        /// Построение сериализаторов для всех отмеченных свойств и полей указанного типа.
        /// </summary>
        /// <param name="type">Тип состояния.</param>
        /// <returns>Словарь сериализаторов полей.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<TStateFieldType, ISlimFieldTlvSerializer<TState>> BuildFieldSerializers(Type type)
        {
            // Properties are processed before fields and both go into this one dictionary, so an
            // identifier may be used by at most one member of the type across properties and
            // fields together.
            var result = new Dictionary<TStateFieldType, ISlimFieldTlvSerializer<TState>>();

            // Each property returned by GetObjectProperties is considered, but only those carrying
            // SlimFieldTlvAttribute become serializers; unmarked properties are ignored whatever
            // their type.
            foreach (var property in type.GetObjectProperties())
            {
                if (!property.IsDefined(typeof(SlimFieldTlvAttribute), true))
                {
                    continue;
                }

                // The attribute provides the textual field identifier and an optional custom
                // serializer type.
                var attribute = property.GetCustomAttribute<SlimFieldTlvAttribute>(true)!;

                TStateFieldType typeId;
                try
                {
                    // The identifier is written as text in the attribute and parsed by the derived
                    // class through the string overload, so the derived class alone decides which
                    // texts are valid and which texts map to the same identifier.
                    typeId = DoReadStateFieldType(attribute.TypeId);
                }
                catch (Exception exception)
                {
                    // Any parse failure is reported with the type, the property name and the raw
                    // identifier text, and the caught exception is handed on to the helper.
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Для типа '{type.AssemblyQualifiedName}' для свойства '{property.Name}' не удалось прочитать идентификатор типа поля объекта из текстового значения '{attribute.TypeId}'.",
                        exception);
                    // Unreached when the helper throws; it lets the compiler see that typeId is
                    // assigned on every path that continues past the catch.
                    return null!;
                }

                // Compares parsed identifiers, not texts: two attributes with different texts that
                // parse to the same value collide here just like identical texts.
                if (result.ContainsKey(typeId))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Для типа '{type.AssemblyQualifiedName}' уже определено поле с идентификатором '{typeId}'.");
                }

                // Selection order matters: an explicit SerializerType wins over everything, then
                // enums, then revision-field wrappers, then the exact-type table. A custom
                // serializer is created without arguments and is never told which member it
                // serves, so it has to locate its value on the state by itself.
                if (attribute.SerializerType != null)
                {
                    // Activator.CreateInstance without arguments needs a public parameterless
                    // constructor, and the cast fails with InvalidCastException unless the custom
                    // type implements ISlimFieldTlvSerializer<TState>.
                    var serializer = (ISlimFieldTlvSerializer<TState>) Activator.CreateInstance(attribute.SerializerType)!;
                    result.Add(typeId, serializer);
                }
                else if (property.PropertyType.IsEnum)
                {
                    // Enum members are matched by their underlying integral type, so the wire form
                    // follows the enum declaration: an enum declared ': byte' uses the one-byte
                    // writer, and one without a base type, which is int, uses the Int32 writer.
                    if (!EnumFieldSerializers.TryGetValue(
                            Enum.GetUnderlyingType(property.PropertyType),
                            out var enumFieldSerializer))
                    {
                        // EnumFieldSerializers has entries for all eight integral underlying types
                        // that C# allows for an enum.
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Для типа '{type.AssemblyQualifiedName}' для свойства '{property.Name}' для типа '{property.PropertyType.AssemblyQualifiedName}' не найден сериализатор.");
                    }

                    // CreateProperty receives the scanned type as TActualState and TState as
                    // TBaseState, which is what lets the compiled accessors cast the state to the
                    // subtype that declares the property.
                    var serializer =
                        (ISlimFieldTlvSerializer<TState>) enumFieldSerializer.CreateProperty(type, property, typeof(TState))!;
                    result.Add(typeId, serializer);
                }
                else if (IsTypeOfSlimChainObjectFieldWithRevision(property.PropertyType))
                {
                    // FieldWithRevisionAttribute is optional; without it both the data and the
                    // revision serializers come from the built-in tables.
                    FieldWithRevisionAttribute? fieldWithRevision = null;
                    // The attribute is fetched only when IsDefined confirms it; otherwise
                    // fieldWithRevision stays null and the ?. accesses below fall back to the
                    // tables.
                    if (property.IsDefined(typeof(FieldWithRevisionAttribute), true))
                    {
                        fieldWithRevision = property.GetCustomAttribute<FieldWithRevisionAttribute>(true);
                    }

                    // Сериализатор данных.
                    object dataSerializer;
                    // The content types come from the wrapper's Data and Revision properties
                    // rather than from the member type's generic arguments, so a class derived
                    // from a closed wrapper still yields them; these types then close the nested
                    // serializer created below.
                    var dataProperty = property.PropertyType.GetProperty("Data")!;
                    // A serializer named in the attribute takes priority over the tables, so even
                    // an enum or an otherwise unsupported Data type is accepted when one is given.
                    if (fieldWithRevision?.SerializerData != null)
                    {
                        // The custom type needs a public parameterless constructor, since
                        // Activator.CreateInstance is called without arguments.
                        dataSerializer = Activator.CreateInstance(fieldWithRevision.SerializerData)!;
                        // The expected interface is ITypeSerializer closed over the Data property
                        // type, for example ITypeSerializer<string> when Data is a string.
                        var dataInterface = typeof(ITypeSerializer<>).MakeGenericType(dataProperty.PropertyType);
                        // GetInterfaces includes interfaces inherited from base classes, so a
                        // serializer derived from an implementing class passes; an implementation
                        // for a different content type, even a base or derived one, does not,
                        // because the closed interface types must be equal.
                        if (!dataSerializer.GetType().GetInterfaces().Contains(dataInterface))
                        {
                            ThrowsHelper.ThrowInvalidOperationException(
                                $"Для типа '{type.AssemblyQualifiedName}' для свойства '{property.Name}' сереализатор поля с данными типа '{dataSerializer.GetType().AssemblyQualifiedName}' не реализует интерфейс '{dataInterface.AssemblyQualifiedName}'.");
                        }
                    }
                    else if (dataProperty.PropertyType.IsEnum)
                    {
                        // EnumTypeSerializers maps an underlying integral type to a factory that
                        // takes the enum type and closes the matching TypeSerializerAsEnumOf class
                        // over it, so the produced object implements ITypeSerializer of that enum,
                        // the interface the wrapper serializer casts its data serializer to.
                        if (!EnumTypeSerializers.TryGetValue(
                                Enum.GetUnderlyingType(dataProperty.PropertyType),
                                out var createEnumTypeSerializer))
                        {
                            ThrowsHelper.ThrowInvalidOperationException(
                                $"Тип '{type.AssemblyQualifiedName}' свойство '{property.Name}'. Для типа '{property.PropertyType.AssemblyQualifiedName}' для свойства '{dataProperty.Name}' для типа '{dataProperty.PropertyType.AssemblyQualifiedName}' не найден сериализатор.");
                        }

                        // The enum type itself, not its underlying type, is passed to the factory;
                        // the ! relies on the lookup above having found an entry.
                        dataSerializer = createEnumTypeSerializer!(dataProperty.PropertyType);
                    }
                    else
                    {
                        // TypeSerializers maps an exact value type to a parameterless factory for
                        // one of the non-generic nested serializers. Each call creates a new
                        // instance, so no serializer object is shared between members. Its keys
                        // are the same thirteen types as in TypeFieldSerializers.
                        if (!TypeSerializers.TryGetValue(
                                dataProperty.PropertyType,
                                out var createTypeSerializer))
                        {
                            ThrowsHelper.ThrowInvalidOperationException(
                                $"Тип '{type.AssemblyQualifiedName}' свойство '{property.Name}'. Для типа '{property.PropertyType.AssemblyQualifiedName}' для свойства '{dataProperty.Name}' для типа '{dataProperty.PropertyType.AssemblyQualifiedName}' не найден сериализатор.");
                        }

                        // Example: Data of type DateTimeOffset gets a fresh
                        // TypeSerializerAsDateTimeOffset, which writes the value with
                        // WriteUtcDateTime.
                        dataSerializer = createTypeSerializer!();
                    }

                    // Сериализатор ревизии.
                    object revisionSerializer;
                    // The revision has no enum branch: unless FieldWithRevisionAttribute names a
                    // serializer, the Revision type must be one of the exact keys of
                    // TypeSerializers.
                    var revisionProperty = property.PropertyType.GetProperty("Revision")!;
                    if (fieldWithRevision?.SerializerRevision != null)
                    {
                        // Same contract as the custom data serializer: a public parameterless
                        // constructor and ITypeSerializer closed over exactly the Revision
                        // property type.
                        revisionSerializer = Activator.CreateInstance(fieldWithRevision.SerializerRevision)!;
                        var revisionInterface = typeof(ITypeSerializer<>).MakeGenericType(revisionProperty.PropertyType);
                        if (!revisionSerializer.GetType().GetInterfaces().Contains(revisionInterface))
                        {
                            ThrowsHelper.ThrowInvalidOperationException(
                                $"Для типа '{type.AssemblyQualifiedName}' для свойства '{property.Name}' сереализатор поля с версией типа '{revisionSerializer.GetType().AssemblyQualifiedName}' не реализует интерфейс '{revisionInterface.AssemblyQualifiedName}'.");
                        }
                    }
                    else
                    {
                        // Example: a long revision gets TypeSerializerAsInt64, while a uint
                        // revision gets TypeSerializerAsUInt32, which writes through the LEB128
                        // writer.
                        if (!TypeSerializers.TryGetValue(
                                revisionProperty.PropertyType,
                                out var createTypeSerializer))
                        {
                            ThrowsHelper.ThrowInvalidOperationException(
                                $"Тип '{type.AssemblyQualifiedName}' свойство '{property.Name}'. Для типа '{property.PropertyType.AssemblyQualifiedName}' для свойства '{revisionProperty.Name}' для типа '{revisionProperty.PropertyType.AssemblyQualifiedName}' не найден сериализатор.");
                        }

                        revisionSerializer = createTypeSerializer!();
                    }

                    // The nested wrapper serializer is closed over the scanned type and the two
                    // discovered content types, and Activator picks its PropertyInfo constructor.
                    // Both serializers are passed as object and cast inside that constructor; a
                    // serializer of the wrong type would fail there with an InvalidCastException
                    // wrapped by Activator, which the interface checks above prevent for custom
                    // serializers.
                    var serializer =
                        (ISlimFieldTlvSerializer<TState>) Activator.CreateInstance(
                            typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerForSlimChainObjectFieldWithRevision<,,>)
                                .MakeGenericType(
                                    typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                    typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                    typeof(TStateFieldType), type, revisionProperty.PropertyType, dataProperty.PropertyType),
                            property,
                            revisionSerializer,
                            dataSerializer)!;
                    // The wrapper serializer has Required false, so this member may be absent from
                    // the stream and is left out on write when it is null.
                    result.Add(typeId, serializer);
                }
                else
                {
                    // The fallback needs an exact key match: apart from the thirteen listed types,
                    // anything else, including nullable value types, arrays other than byte[] and
                    // nested objects, needs a SerializerType in the attribute.
                    if (!TypeFieldSerializers.TryGetValue(
                            property.PropertyType,
                            out var typeFieldSerializer))
                    {
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Для типа '{type.AssemblyQualifiedName}' для свойства '{property.Name}' для типа '{property.PropertyType.AssemblyQualifiedName}' не найден сериализатор.");
                    }

                    // Properties use the CreateProperty half of the pair; the field loop below
                    // uses CreateField, because the nested serializers build property and field
                    // accessors in different constructors.
                    var serializer =
                        (ISlimFieldTlvSerializer<TState>) typeFieldSerializer.CreateProperty(type, property, typeof(TState))!;
                    result.Add(typeId, serializer);
                }
            }

            // GetFields without binding flags returns public fields only, so a non-public field
            // marked with SlimFieldTlvAttribute is not scanned. Fields are processed after
            // properties and share their dictionary.
            foreach (var field in type.GetFields())
            {
                if (!field.IsDefined(typeof(SlimFieldTlvAttribute), true))
                {
                    continue;
                }

                // Field handling repeats the property rules with FieldInfo in place of
                // PropertyInfo, starting from the same attribute.
                var attribute = field.GetCustomAttribute<SlimFieldTlvAttribute>(true)!;

                TStateFieldType typeId;
                try
                {
                    typeId = DoReadStateFieldType(attribute.TypeId);
                }
                catch (Exception exception)
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Для типа '{type.AssemblyQualifiedName}' для поля '{field.Name}' не удалось прочитать идентификатор типа поля объекта из текстового значения '{attribute.TypeId}'.",
                        exception);
                    return null!;
                }

                // The dictionary already holds the property entries, so a field reusing a
                // property's identifier is rejected here as well.
                if (result.ContainsKey(typeId))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Для типа '{type.AssemblyQualifiedName}' уже определено поле с идентификатором '{typeId}'.");
                }

                // A custom SerializerType on a field is instantiated the same way as on a property
                // and likewise is not told which field it serves.
                if (attribute.SerializerType != null)
                {
                    var serializer = (ISlimFieldTlvSerializer<TState>) Activator.CreateInstance(attribute.SerializerType)!;
                    result.Add(typeId, serializer);
                }
                else if (field.FieldType.IsEnum)
                {
                    // Enum fields are resolved by underlying type exactly like enum properties,
                    // only through FieldType.
                    if (!EnumFieldSerializers.TryGetValue(
                            Enum.GetUnderlyingType(field.FieldType),
                            out var enumFieldSerializer))
                    {
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Для типа '{type.AssemblyQualifiedName}' для поля '{field.Name}' для типа '{field.FieldType.AssemblyQualifiedName}' не найден сериализатор.");
                    }

                    // CreateField selects the FieldInfo constructor of the nested serializer,
                    // which builds field accessors instead of property accessors.
                    var serializer =
                        (ISlimFieldTlvSerializer<TState>) enumFieldSerializer.CreateField(type, field, typeof(TState))!;
                    result.Add(typeId, serializer);
                }
                else if (IsTypeOfSlimChainObjectFieldWithRevision(field.FieldType))
                {
                    FieldWithRevisionAttribute? fieldWithRevision = null;
                    if (field.IsDefined(typeof(FieldWithRevisionAttribute), true))
                    {
                        fieldWithRevision = field.GetCustomAttribute<FieldWithRevisionAttribute>(true);
                    }

                    // Сериализатор данных.
                    object dataSerializer;
                    // Data and Revision are still properties of the wrapper type even though the
                    // member holding the wrapper is a field; only the access to the state goes
                    // through the FieldInfo.
                    var dataProperty = field.FieldType.GetProperty("Data")!;
                    if (fieldWithRevision?.SerializerData != null)
                    {
                        dataSerializer = Activator.CreateInstance(fieldWithRevision.SerializerData)!;
                        var dataInterface = typeof(ITypeSerializer<>).MakeGenericType(dataProperty.PropertyType);
                        if (!dataSerializer.GetType().GetInterfaces().Contains(dataInterface))
                        {
                            ThrowsHelper.ThrowInvalidOperationException(
                                $"Для типа '{type.AssemblyQualifiedName}' для поля '{field.Name}' сереализатор поля с данными типа '{dataSerializer.GetType().AssemblyQualifiedName}' не реализует интерфейс '{dataInterface.AssemblyQualifiedName}'.");
                        }
                    }
                    else if (dataProperty.PropertyType.IsEnum)
                    {
                        // An enum Data inside a field-held wrapper resolves through
                        // EnumTypeSerializers just as for properties.
                        if (!EnumTypeSerializers.TryGetValue(
                                Enum.GetUnderlyingType(dataProperty.PropertyType),
                                out var createEnumTypeSerializer))
                        {
                            ThrowsHelper.ThrowInvalidOperationException(
                                $"Тип '{type.AssemblyQualifiedName}' поле '{field.Name}'. Для типа '{field.FieldType.AssemblyQualifiedName}' для свойства '{dataProperty.Name}' для типа '{dataProperty.PropertyType.AssemblyQualifiedName}' не найден сериализатор.");
                        }

                        dataSerializer = createEnumTypeSerializer!(dataProperty.PropertyType);
                    }
                    else
                    {
                        if (!TypeSerializers.TryGetValue(
                                dataProperty.PropertyType,
                                out var createTypeSerializer))
                        {
                            ThrowsHelper.ThrowInvalidOperationException(
                                $"Тип '{type.AssemblyQualifiedName}' поле '{field.Name}'. Для типа '{field.FieldType.AssemblyQualifiedName}' для свойства '{dataProperty.Name}' для типа '{dataProperty.PropertyType.AssemblyQualifiedName}' не найден сериализатор.");
                        }

                        dataSerializer = createTypeSerializer!();
                    }

                    // Сериализатор ревизии.
                    object revisionSerializer;
                    var revisionProperty = field.FieldType.GetProperty("Revision")!;
                    if (fieldWithRevision?.SerializerRevision != null)
                    {
                        revisionSerializer = Activator.CreateInstance(fieldWithRevision.SerializerRevision)!;
                        var revisionInterface = typeof(ITypeSerializer<>).MakeGenericType(revisionProperty.PropertyType);
                        if (!revisionSerializer.GetType().GetInterfaces().Contains(revisionInterface))
                        {
                            ThrowsHelper.ThrowInvalidOperationException(
                                $"Для типа '{type.AssemblyQualifiedName}' для поля '{field.Name}' сереализатор поля с версией типа '{revisionSerializer.GetType().AssemblyQualifiedName}' не реализует интерфейс '{revisionInterface.AssemblyQualifiedName}'.");
                        }
                    }
                    else
                    {
                        // The revision of a field-held wrapper uses the same exact-type table; a
                        // Revision type outside it needs SerializerRevision in
                        // FieldWithRevisionAttribute.
                        if (!TypeSerializers.TryGetValue(
                                revisionProperty.PropertyType,
                                out var createTypeSerializer))
                        {
                            ThrowsHelper.ThrowInvalidOperationException(
                                $"Тип '{type.AssemblyQualifiedName}' поле '{field.Name}'. Для типа '{field.FieldType.AssemblyQualifiedName}' для свойства '{revisionProperty.Name}' для типа '{revisionProperty.PropertyType.AssemblyQualifiedName}' не найден сериализатор.");
                        }

                        revisionSerializer = createTypeSerializer!();
                    }

                    // Activator.CreateInstance now matches the FieldInfo constructor of the
                    // wrapper serializer, because the first argument is a FieldInfo.
                    var serializer =
                        (ISlimFieldTlvSerializer<TState>) Activator.CreateInstance(
                            typeof(BaseSlimStateSnapshotsTlvSerializer<,,,,,,>.FieldTlvSerializerForSlimChainObjectFieldWithRevision<,,>)
                                .MakeGenericType(
                                    typeof(TViewIdentity), typeof(TState), typeof(TIdentity),
                                    typeof(TRevision), typeof(TSnapshotIdentity), typeof(TSnapshotRevision),
                                    typeof(TStateFieldType), type, revisionProperty.PropertyType, dataProperty.PropertyType),
                            field,
                            revisionSerializer,
                            dataSerializer)!;
                    result.Add(typeId, serializer);
                }
                else
                {
                    // Plain public fields must also be of one of the exact types in the table.
                    if (!TypeFieldSerializers.TryGetValue(
                            field.FieldType,
                            out var typeFieldSerializer))
                    {
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Для типа '{type.AssemblyQualifiedName}' для поля '{field.Name}' для типа '{field.FieldType.AssemblyQualifiedName}' не найден сериализатор.");
                    }

                    var serializer =
                        (ISlimFieldTlvSerializer<TState>) typeFieldSerializer.CreateField(type, field, typeof(TState))!;
                    result.Add(typeId, serializer);
                }
            }

            // An empty dictionary is valid: a type without marked members writes a count of zero
            // and applies nothing on read, though DoCreateState still runs.
            return result;
        }

        /// <summary>
        /// Специальный сериализатор для TLV, который поддерживает 
        /// сериализацию/десериализацию любого потомка
        /// ISlimChainObjectField.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния, в котором определено поле с
        /// типом ISlimChainObjectField.</typeparam>
        /// <typeparam name="TContentRevision">Тип ревизии, хранящейся в поле
        /// ISlimChainObjectField.</typeparam>
        /// <typeparam name="TContentData">Тип свойства Data, в котором хранится
        /// содержимое поля ISlimChainObjectField.</typeparam>
        public sealed class FieldTlvSerializerForSlimChainObjectFieldWithRevision
            <TActualState, TContentRevision, TContentData>
            : ISlimFieldTlvSerializer<TState>
            where TActualState : TState
            where TContentRevision : IComparable<TContentRevision>
        {
            /// <summary>
            /// Сериализатор данных.
            /// </summary>
            private readonly ITypeSerializer<TContentData> m_dataSerializer;

            /// <summary>
            /// Сериализатор ревизии.
            /// </summary>
            private readonly ITypeSerializer<TContentRevision> m_revisionSerializer;

            /// <summary>
            /// Функция предназначена для получения поля для сериализации.
            /// </summary>
            private readonly Func<TState, SlimChainObjectFieldWithRevision<TContentRevision, TContentData>>
                m_get;

            /// <summary>
            /// Функция предназначена для установки поля при десериализации.
            /// </summary>
            private readonly Action<TState, SlimChainObjectFieldWithRevision<TContentRevision, TContentData>>
                m_set;
            
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="property">Свойство объекта.</param>
            /// <param name="revisionSerializer">Сериализатор свойства для ревизии.</param>
            /// <param name="dataSerializer">Сериализатор свойства для контента.</param>
            public FieldTlvSerializerForSlimChainObjectFieldWithRevision(
                PropertyInfo property,
                object? revisionSerializer,
                object? dataSerializer)
            {
                // Validates the member and compiles a getter and a setter over TState once, so
                // Write, Read and CanWriter never use reflection per call.
                if (property is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(property));
                }

                // The member must be declared with exactly the closed wrapper type built from
                // TContentRevision and TContentData, the same type arguments the builder derived
                // from its Data and Revision properties.
                if (property.PropertyType != typeof(SlimChainObjectFieldWithRevision<TContentRevision, TContentData>))
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(nameof(property),
                        property.PropertyType.AssemblyQualifiedName,
                        $"Ожидается тип '{typeof(SlimChainObjectFieldWithRevision<TContentRevision, TContentData>).AssemblyQualifiedName}'.");
                }

                // Both serializers are required here; a null is rejected at construction instead
                // of surfacing at the first Write or Read.
                if (revisionSerializer is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(revisionSerializer));
                }

                if (dataSerializer is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(dataSerializer));
                }

                // These casts need the objects to implement the closed interfaces for the content
                // types; the builder picks matching built-in serializers and checks custom ones
                // before calling this constructor.
                m_dataSerializer = (ITypeSerializer<TContentData>)dataSerializer;
                m_revisionSerializer = (ITypeSerializer<TContentRevision>)revisionSerializer;

                // The delegates take TState, because the serializer is stored in and called
                // through ISlimFieldTlvSerializer<TState> whatever type declares the member.
                var stateParameter = Expression.Parameter(typeof(TState), "state");
                var valueParameter =
                    Expression.Parameter(
                        typeof(SlimChainObjectFieldWithRevision<TContentRevision, TContentData>),
                        "value");

                // When the member lives on TState itself no cast is needed. Otherwise the state is
                // converted to TActualState inside the expression; that conversion would throw
                // InvalidCastException for a state of another type, which DoWriteState and
                // DoReadState avoid by choosing the serializer dictionary by the state's exact
                // runtime type.
                if (typeof(TActualState) == typeof(TState))
                {
                    m_get = Expression
                        .Lambda<Func<TState, SlimChainObjectFieldWithRevision<TContentRevision, TContentData>>>(
                            Expression.Property(stateParameter, property),
                            stateParameter)
                        .Compile();

                    // Read hands a freshly built wrapper to this setter, replacing whatever the
                    // member held after DoCreateState.
                    m_set = Expression
                        .Lambda<Action<TState, SlimChainObjectFieldWithRevision<TContentRevision, TContentData>>>(
                            Expression.Assign(
                                Expression.Property(stateParameter, property),
                                valueParameter),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
                else
                {
                    // Here TActualState is the scanned subtype, and the Convert node casts the
                    // TState argument to it before the property is read.
                    m_get = Expression
                        .Lambda<Func<TState, SlimChainObjectFieldWithRevision<TContentRevision, TContentData>>>(
                            Expression
                                .Property(Expression.Convert(stateParameter, typeof(TActualState)),
                                    property),
                            stateParameter)
                        .Compile();

                    m_set = Expression
                        .Lambda<Action<TState, SlimChainObjectFieldWithRevision<TContentRevision, TContentData>>>(
                            Expression.Assign(
                                Expression.Property(Expression.Convert(stateParameter, typeof(TActualState)), property),
                                valueParameter),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Поле объекта.</param>
            /// <param name="revisionSerializer">Сериализатор поля для ревизии.</param>
            /// <param name="dataSerializer">Сериализатор поля для контента.</param>
            public FieldTlvSerializerForSlimChainObjectFieldWithRevision(
                FieldInfo field,
                object? revisionSerializer,
                object? dataSerializer)
            {
                // Same checks and compiled accessors as the property constructor, with
                // Expression.Field used for the public field that holds the wrapper.
                if (field is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(field));
                }

                if (field.FieldType != typeof(SlimChainObjectFieldWithRevision<TContentRevision, TContentData>))
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(nameof(field),
                        field.FieldType.AssemblyQualifiedName,
                        $"Ожидается тип '{typeof(SlimChainObjectFieldWithRevision<TContentRevision, TContentData>).AssemblyQualifiedName}'.");
                }

                if (revisionSerializer is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(revisionSerializer));
                }

                if (dataSerializer is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(dataSerializer));
                }

                m_dataSerializer = (ITypeSerializer<TContentData>)dataSerializer;
                m_revisionSerializer = (ITypeSerializer<TContentRevision>)revisionSerializer;

                var stateParameter = Expression.Parameter(typeof(TState), "state");
                var valueParameter =
                    Expression.Parameter(
                        typeof(SlimChainObjectFieldWithRevision<TContentRevision, TContentData>),
                        "value");

                // A field declared on a subtype is reached through the same cast of the TState
                // argument to TActualState.
                if (typeof(TActualState) == typeof(TState))
                {
                    m_get = Expression
                        .Lambda<Func<TState, SlimChainObjectFieldWithRevision<TContentRevision, TContentData>>>(
                            Expression.Field(
                                stateParameter,
                                field),
                            stateParameter)
                        .Compile();

                    m_set = Expression.Lambda<Action<TState, SlimChainObjectFieldWithRevision<TContentRevision, TContentData>>>(
                            Expression.Assign(
                                Expression.Field(
                                    stateParameter,
                                    field),
                                valueParameter),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
                else
                {
                    m_get = Expression
                        .Lambda<Func<TState, SlimChainObjectFieldWithRevision<TContentRevision, TContentData>>>(
                            Expression
                                .Field(Expression.Convert(stateParameter, typeof(TActualState)),
                                    field),
                            stateParameter)
                        .Compile();

                    m_set = Expression
                        .Lambda<Action<TState, SlimChainObjectFieldWithRevision<TContentRevision, TContentData>>>(
                            Expression.Assign(
                                Expression.Field(Expression.Convert(stateParameter, typeof(TActualState)),
                                    field),
                                valueParameter),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
            }

            /// <inheritdoc />
            public bool Required => false;

            /// <inheritdoc />
            public void Write(IRawWriter writer, TState state, IWriteSession session)
            {
                // DoWriteState calls this only after CanWriter returned true, so the wrapper is
                // not null here. The layout is the revision, then a boolean deletion flag, then
                // either the expiration or the data. Example: a live value with a long revision
                // and data "ok" writes the revision, false and the string; a deleted one writes
                // the revision, true and the expiration, and no data.
                var value = m_get(state);

                // Ревизия.
                m_revisionSerializer.Write(
                    writer,
                    value.Revision,
                    session);

                // DeletedExpiration.
                {
                    // DeletedExpiration is nullable, and its presence is what marks the field as
                    // deleted.
                    var deletedExpiration = value.DeletedExpiration;
                    
                    // Признак наличия DeletedExpiration.
                    writer.WriteBoolean(deletedExpiration.HasValue);

                    // DeletedExpiration есть => Значение, только в виде фиксированной даты.
                    if (deletedExpiration.HasValue)
                    {
                        // The expiration uses the UTC date-time writer, the counterpart of
                        // ReadUtcDateTime in Read.
                        writer.WriteUtcDateTime(deletedExpiration.Value);
                        // This return keeps the data out of a deleted field, and Read relies on
                        // it: after the expiration it stops reading the block.
                        return;
                    }

                    // Значение.
                    m_dataSerializer.Write(
                        writer,
                        value.Data,
                        session);
                }
            }

            /// <inheritdoc />
            public void Read(IFastRawReader reader, TState state)
            {
                // Read must consume exactly what Write produced and in the same order: revision
                // first, then the flag.
                var revision = m_revisionSerializer.Read(reader);

                // A true flag means deleted: only the expiration follows, and the wrapper is
                // rebuilt through NewDeleted with the revision just read.
                if (reader.ReadBoolean())
                {
                    var deletedExpiration = reader.ReadUtcDateTime();
                    var value =
                        SlimChainObjectFieldWithRevision<TContentRevision, TContentData>
                            .NewDeleted(
                                revision,
                                deletedExpiration);
                    m_set(state, value);
                    // Returns before the data branch so the two outcomes stay exclusive, mirroring
                    // the early return in Write.
                    return;
                }

                {
                    // Flag false: the rest of the block holds the data, decoded by the data
                    // serializer and combined with the revision through NewValue.
                    var data = m_dataSerializer.Read(reader);
                    var value =
                        SlimChainObjectFieldWithRevision<TContentRevision, TContentData>
                            .NewValue(
                                revision,
                                data);
                    // Either branch ends by assigning a new wrapper through the compiled setter.
                    m_set(state, value);
                }
            }

            /// <inheritdoc />
            public bool CanWriter(TState state)
            {
                // The only serializer in this class whose CanWriter can return false: a null
                // wrapper means the member has no value, so DoWriteState omits it, and with
                // Required false the reader then leaves the member as DoCreateState produced it.
                return m_get(state) != null;
            }
        }

        /// <summary>
        /// Полей для состояния объекта, который не перечисление.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TField">Тип поля.</typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public abstract class FieldTlvSerializer
            <TActualState,
            TField,
            TBaseState>
            : ISlimFieldTlvSerializer<TBaseState>
        {
            /// <summary>
            /// Функция предназначена для получения поля для сериализации.
            /// </summary>
            protected readonly Func<TBaseState, TField> m_get;

            /// <summary>
            /// Функция предназначена для установки поля при десериализации.
            /// </summary>
            protected readonly Action<TBaseState, TField> m_set;

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="property">Свойство объекта.</param>
            protected FieldTlvSerializer(
                System.Reflection.PropertyInfo property)
            {
                // Base of the plain-type field serializers: it validates the member type against
                // TField and compiles typed accessors, leaving only the wire format of Write and
                // Read to each subclass.
                if (property is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(property));
                }

                // The declared type must equal TField exactly; for example an int property cannot
                // be served by the Int64 serializer even though its values would fit.
                if (property.PropertyType != typeof(TField))
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(nameof(property),
                        property.PropertyType.AssemblyQualifiedName,
                        $"Ожидается тип '{typeof(TField).AssemblyQualifiedName}'.");
                }

                // Parameters are typed as TBaseState, so the delegates match the
                // ISlimFieldTlvSerializer<TBaseState> signatures used through the base state's
                // dictionary.
                var stateParameter = Expression.Parameter(typeof(TBaseState), "state");
                var valueParameter = Expression.Parameter(typeof(TField), "value");

                // A member declared on the base type is accessed directly; one on a subtype is
                // accessed after converting the parameter to TActualState, which holds for every
                // state routed here because serializers are grouped by exact runtime type.
                if (typeof(TActualState) == typeof(TBaseState))
                {
                    m_get = Expression
                        .Lambda<Func<TBaseState, TField>>(
                            Expression.Property(stateParameter, property),
                            new List<ParameterExpression>() { stateParameter })
                        .Compile();

                    // Expression.Assign only accepts a writable property, so a get-only property
                    // marked for serialization makes this lambda fail to build and construction
                    // fails.
                    m_set = Expression
                        .Lambda<Action<TBaseState, TField>>(
                            Expression.Assign(
                                Expression.Property(stateParameter, property),
                                valueParameter),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
                else
                {
                    m_get = Expression
                        .Lambda<Func<TBaseState, TField>>(
                            Expression
                                .Property(Expression.Convert(stateParameter, typeof(TActualState)),
                                    property),
                            new List<ParameterExpression>() { stateParameter })
                        .Compile();

                    m_set = Expression
                        .Lambda<Action<TBaseState, TField>>(
                            Expression.Assign(
                                Expression.Property(Expression.Convert(stateParameter, typeof(TActualState)),
                                    property),
                                valueParameter),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Поле объекта.</param>
            protected FieldTlvSerializer(
                FieldInfo field)
            {
                // FieldInfo counterpart of the constructor above, with the same exact-type check
                // and the same direct-or-cast choice.
                if (field is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(field));
                }

                if (field.FieldType != typeof(TField))
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(nameof(field),
                        field.FieldType.AssemblyQualifiedName,
                        $"Ожидается тип '{typeof(TField).AssemblyQualifiedName}'.");
                }

                var stateParameter = Expression.Parameter(typeof(TBaseState), "state");
                var valueParameter = Expression.Parameter(typeof(TField), "value");

                // Same choice as for properties: direct access on the base type, a cast to
                // TActualState for a field declared on a subtype.
                if (typeof(TActualState) == typeof(TBaseState))
                {
                    m_get = Expression
                        .Lambda<Func<TBaseState, TField>>(
                            Expression.Field(
                                stateParameter,
                                field),
                            new List<ParameterExpression>() { stateParameter })
                        .Compile();

                    // A readonly field is not a valid assignment target, so Expression.Assign
                    // rejects it while this setter is built and construction fails.
                    m_set = Expression
                        .Lambda<Action<TBaseState, TField>>(
                            Expression.Assign(
                                Expression.Field(
                                    stateParameter,
                                    field),
                                valueParameter),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
                else
                {
                    m_get = Expression
                        .Lambda<Func<TBaseState, TField>>(
                            Expression
                                .Field(Expression.Convert(stateParameter, typeof(TActualState)),
                                    field),
                            new List<ParameterExpression>() { stateParameter })
                        .Compile();

                    m_set = Expression
                        .Lambda<Action<TBaseState, TField>>(
                            Expression.Assign(
                                Expression.Field(Expression.Convert(stateParameter, typeof(TActualState)),
                                    field),
                                valueParameter),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
            }

            /// <inheritdoc />
            public bool Required => true;

            /// <inheritdoc />
            public bool CanWriter(TBaseState state)
            {
                // Поле обязательное, поэтому его идентификатор и значение
                // всегда записываются в поток.
                return true;
            }

            /// <inheritdoc />
            public abstract void Write(IRawWriter writer, TBaseState state, IWriteSession session);

            /// <inheritdoc />
            public abstract void Read(IFastRawReader reader, TBaseState state);
        }

        /// <summary>
        /// Полей для состояния объекта, который является перечислением.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TField">Тип поля.</typeparam>
        /// <typeparam name="TUnderlyingValue">Тип представляющий перечисление.</typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public abstract class FieldTlvSerializerAsEnum
            <TActualState,
            TField,
            TUnderlyingValue,
            TBaseState>
            : ISlimFieldTlvSerializer<TBaseState> where TField : struct where TUnderlyingValue : struct
        {
            /// <summary>
            /// Функция предназначена для получения поля для сериализации.
            /// </summary>
            protected readonly Func<TBaseState, TUnderlyingValue> m_get;

            /// <summary>
            /// Функция предназначена для установки поля при десериализации.
            /// </summary>
            protected readonly Action<TBaseState, TUnderlyingValue> m_set;

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="property">Свойство объекта.</param>
            protected FieldTlvSerializerAsEnum(
                System.Reflection.PropertyInfo property)
            {
                // The enum base exposes the member as its underlying type: the getter converts the
                // enum to TUnderlyingValue and the setter converts back, so subclasses only choose
                // the integral writer and reader. TField is the enum type itself.
                if (property is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(property));
                }

                // The declared enum type must equal TField exactly; the builder passes the
                // member's own PropertyType or FieldType as TField.
                if (property.PropertyType != typeof(TField))
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(nameof(property),
                        property.PropertyType.AssemblyQualifiedName,
                        $"Ожидается тип '{typeof(TField).AssemblyQualifiedName}'.");
                }

                var stateParameter = Expression.Parameter(typeof(TBaseState), "state");
                // The value parameter has the underlying type, not the enum, because the setter
                // receives the raw number from the reader and converts it to TField inside the
                // expression.
                var valueParameter = Expression.Parameter(typeof(TUnderlyingValue), "value");

                if (typeof(TActualState) == typeof(TBaseState))
                {
                    // Conversion between an enum and its underlying type keeps the number: for
                    // enum Level : byte { High = 3 } the getter yields 3 and the setter turns 3
                    // back into High. A number with no named member is still assigned, since the
                    // conversion does not check definitions.
                    m_get = Expression
                        .Lambda<Func<TBaseState, TUnderlyingValue>>(
                            Expression.Convert(
                                Expression.Property(stateParameter, property),
                                typeof(TUnderlyingValue)),
                            new List<ParameterExpression>() { stateParameter })
                        .Compile();

                    m_set = Expression
                        .Lambda<Action<TBaseState, TUnderlyingValue>>(
                            Expression.Assign(
                                Expression.Property(stateParameter, property),
                                Expression.Convert(valueParameter, typeof(TField))),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
                else
                {
                    m_get = Expression
                        .Lambda<Func<TBaseState, TUnderlyingValue>>(
                                Expression.Convert(
                                    Expression
                                        .Property(Expression.Convert(stateParameter, typeof(TActualState)),
                                            property),
                                    typeof(TUnderlyingValue)),
                            new List<ParameterExpression>() { stateParameter })
                        .Compile();

                    m_set = Expression
                        .Lambda<Action<TBaseState, TUnderlyingValue>>(
                            Expression.Assign(
                                Expression.Property(Expression.Convert(stateParameter, typeof(TActualState)),
                                    property),
                                Expression.Convert(valueParameter, typeof(TField))),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Поле объекта.</param>
            protected FieldTlvSerializerAsEnum(
                System.Reflection.FieldInfo field)
            {
                // FieldInfo counterpart with the same two conversions; only the member access
                // differs.
                if (field is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(field));
                }

                if (field.FieldType != typeof(TField))
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(nameof(field),
                        field.FieldType.AssemblyQualifiedName,
                        $"Ожидается тип '{typeof(TField).AssemblyQualifiedName}'.");
                }

                var stateParameter = Expression.Parameter(typeof(TBaseState), "state");
                var valueParameter = Expression.Parameter(typeof(TUnderlyingValue), "value");

                if (typeof(TActualState) == typeof(TBaseState))
                {
                    m_get = Expression
                        .Lambda<Func<TBaseState, TUnderlyingValue>>(
                            Expression.Convert(
                                Expression.Field(
                                    stateParameter,
                                    field),
                                typeof(TUnderlyingValue)),
                            new List<ParameterExpression>() { stateParameter })
                        .Compile();

                    m_set = Expression
                        .Lambda<Action<TBaseState, TUnderlyingValue>>(
                            Expression.Assign(
                                Expression.Field(
                                    stateParameter,
                                    field),
                                Expression.Convert(valueParameter, typeof(TField))),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
                else
                {
                    m_get = Expression
                        .Lambda<Func<TBaseState, TUnderlyingValue>>(
                                Expression.Convert(
                                    Expression
                                        .Field(Expression.Convert(stateParameter, typeof(TActualState)),
                                            field),
                                    typeof(TUnderlyingValue)),
                            new List<ParameterExpression>() { stateParameter })
                        .Compile();

                    m_set = Expression
                        .Lambda<Action<TBaseState, TUnderlyingValue>>(
                            Expression.Assign(
                                Expression.Field(Expression.Convert(stateParameter, typeof(TActualState)),
                                    field),
                                Expression.Convert(valueParameter, typeof(TField))),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
            }

            /// <inheritdoc />
            public bool Required => true;

            /// <inheritdoc />
            public bool CanWriter(TBaseState state)
            {
                // Так как сериализатор работает не с ссылочными типами, то всегда
                // можно записать идентификатор поля и его значения в поток.
                return true;
            }

            /// <inheritdoc />
            public abstract void Write(IRawWriter writer, TBaseState state, IWriteSession session);

            /// <inheritdoc />
            public abstract void Read(IFastRawReader reader, TBaseState state);
        }

        /// <summary>
        /// Сериализатор для перечислений 
        /// </summary>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        /// <typeparam name="TUnderlyingValue">Тип представляющий перечисление.</typeparam>
        public abstract class TypeSerializerAsEnum<TField, TUnderlyingValue> : ITypeSerializer<TField> where TField : struct where TUnderlyingValue : struct
        {
            /// <summary>
            /// Конвертер поля в значение.
            /// </summary>
            protected readonly Func<TField, TUnderlyingValue> m_convertFromField;

            /// <summary>
            /// Конвертер значения в поле.
            /// </summary>
            protected readonly Func<TUnderlyingValue, TField> m_convertToField;

            /// <summary>
            /// Конструктор.
            /// </summary>
            protected TypeSerializerAsEnum()
            {
                // Значение для Linq.
                var value = Expression.Parameter(typeof(TUnderlyingValue), "value");

                // Поле для Linq.
                var field = Expression.Parameter(typeof(TField), "field");

                // Compiled once per serializer instance. EnumTypeSerializers picks
                // TUnderlyingValue from Enum.GetUnderlyingType, so both conversions keep the width
                // and the numeric value.
                m_convertFromField =
                    Expression
                        .Lambda<Func<TField, TUnderlyingValue>>(
                            Expression.Convert(field, typeof(TUnderlyingValue)),
                            new List<ParameterExpression>() { field })
                        .Compile();

                // The reverse conversion accepts any number of the underlying type, including one
                // with no named enum member.
                m_convertToField =
                    Expression
                        .Lambda<Func<TUnderlyingValue, TField>>(
                            Expression.Convert(value, typeof(TField)),
                            new List<ParameterExpression>() { value })
                        .Compile();
            }

            /// <inheritdoc />
            public abstract void Write(IRawWriter writer, TField instance, IWriteSession session);

            /// <inheritdoc />
            public abstract TField Read(IFastRawReader reader);
        }

        /// <summary>
        /// Сериализатор полей Byte для перечислений.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsEnumOfByte
            <TActualState,
                TField,
                TBaseState>
            : FieldTlvSerializerAsEnum<TActualState, TField,
                byte,
                TBaseState>
            where TField : struct
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfByte(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfByte(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                // The getter has already converted the enum, so Level.High with value 3 is written
                // as the single byte 3.
                var value = m_get(state);
                writer.WriteByte(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // One byte is read and the setter converts it back to the enum before assignment.
                var value = reader.ReadByte();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечислений в Byte.
        /// </summary>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        public class TypeSerializerAsEnumOfByte<TField> : TypeSerializerAsEnum<TField, byte> where TField : struct
        {
            /// <inheritdoc />
            public override void Write(IRawWriter writer, TField instance, IWriteSession session)
            {
                // Used as the data serializer of a revision field whose Data is a byte-based enum;
                // its wire form matches the byte-enum field serializer above.
                writer.WriteByte(m_convertFromField(instance));
            }

            /// <inheritdoc />
            public override TField Read(IFastRawReader reader)
            {
                // Any byte value is accepted and converted, whether or not the enum names it.
                return m_convertToField(reader.ReadByte());
            }
        }

        /// <summary>
        /// Сериализатор полей SByte для перечислений.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsEnumOfSByte
            <TActualState,
                TField,
                TBaseState>
            : FieldTlvSerializerAsEnum<TActualState, TField,
                sbyte,
                TBaseState>
            where TField : struct
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfSByte(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfSByte(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Signed one-byte form; the setter converts the sbyte back to the enum, so
                // negative members such as -1 survive the round trip.
                writer.WriteSByte(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Reads one signed byte, the counterpart of WriteSByte above.
                var value = reader.ReadSByte();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечислений в System.SByte.
        /// </summary>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        public class TypeSerializerAsEnumOfSByte<TField> : TypeSerializerAsEnum<TField, sbyte> where TField : struct
        {
            /// <inheritdoc />
            public override void Write(IRawWriter writer, TField instance, IWriteSession session)
            {
                // Data serializer for sbyte-based enums inside revision fields, sharing the wire
                // form of the field serializer above.
                writer.WriteSByte(m_convertFromField(instance));
            }

            /// <inheritdoc />
            public override TField Read(IFastRawReader reader)
            {
                return m_convertToField(reader.ReadSByte());
            }
        }

        /// <summary>
        /// Сериализатор полей Int16 для перечислений.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsEnumOfInt16
            <TActualState,
                TField,
                TBaseState>
            : FieldTlvSerializerAsEnum<TActualState, TField,
                short,
                TBaseState>
            where TField : struct
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfInt16(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfInt16(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Enums declared ': short' use the same Int16 writer as plain short members, so
                // both share one wire form.
                writer.WriteInt16(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Reads back the Int16 written above and converts it to the enum through the
                // setter.
                var value = reader.ReadInt16();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечислений в Int16.
        /// </summary>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        public class TypeSerializerAsEnumOfInt16<TField> : TypeSerializerAsEnum<TField, short> where TField : struct
        {
            /// <inheritdoc />
            public override void Write(IRawWriter writer, TField instance, IWriteSession session)
            {
                // Data serializer for short-based enums, writing the converted value with the same
                // Int16 writer.
                writer.WriteInt16(m_convertFromField(instance));
            }

            /// <inheritdoc />
            public override TField Read(IFastRawReader reader)
            {
                return m_convertToField(reader.ReadInt16());
            }
        }

        /// <summary>
        /// Сериализатор полей UInt16 для перечислений.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsEnumOfUInt16
            <TActualState,
                TField,
                TBaseState>
            : FieldTlvSerializerAsEnum<TActualState, TField,
                ushort,
                TBaseState>
            where TField : struct
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfUInt16(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfUInt16(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // ushort-based enums use the plain UInt16 writer; among the unsigned types only
                // the 32- and 64-bit ones go through LEB128 here.
                writer.WriteUInt16(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadUInt16();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечислений в UInt16.
        /// </summary>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        public class TypeSerializerAsEnumOfUInt16<TField> : TypeSerializerAsEnum<TField, ushort> where TField : struct
        {
            /// <inheritdoc />
            public override void Write(IRawWriter writer, TField instance, IWriteSession session)
            {
                // Data serializer for ushort-based enums, with the same UInt16 form as the field
                // serializer above.
                writer.WriteUInt16(m_convertFromField(instance));
            }

            /// <inheritdoc />
            public override TField Read(IFastRawReader reader)
            {
                return m_convertToField(reader.ReadUInt16());
            }
        }

        /// <summary>
        /// Сериализатор полей Int32 для перечислений.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsEnumOfInt32
            <TActualState,
                TField,
                TBaseState>
            : FieldTlvSerializerAsEnum<TActualState, TField,
                int,
                TBaseState>
            where TField : struct
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfInt32(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfInt32(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // An enum declared without a base type has int as its underlying type, so such
                // enums are handled by this serializer.
                writer.WriteInt32(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadInt32();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечислений в Int32.
        /// </summary>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        public class TypeSerializerAsEnumOfInt32<TField> : TypeSerializerAsEnum<TField, int> where TField : struct
        {
            /// <inheritdoc />
            public override void Write(IRawWriter writer, TField instance, IWriteSession session)
            {
                // Data serializer for int-based enums inside revision fields; the conversion is
                // compiled once in the base constructor and reused on every call.
                writer.WriteInt32(m_convertFromField(instance));
            }

            /// <inheritdoc />
            public override TField Read(IFastRawReader reader)
            {
                return m_convertToField(reader.ReadInt32());
            }
        }

        /// <summary>
        /// Сериализатор полей UInt32 для перечислений.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsEnumOfUInt32
            <TActualState,
                TField,
                TBaseState>
            : FieldTlvSerializerAsEnum<TActualState, TField,
                uint,
                TBaseState>
            where TField : struct
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfUInt32(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfUInt32(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Unlike int-based enums, uint-based ones go through the LEB128 writer, so small
                // values take fewer bytes: 5 fits in one byte, 300 needs two.
                writer.WriteLeb128UInt32(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Reads back the variable-length form, consuming as many bytes as the encoding
                // used.
                var value = reader.ReadLeb128UInt32();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечислений в UInt32.
        /// </summary>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        public class TypeSerializerAsEnumOfUInt32<TField> : TypeSerializerAsEnum<TField, uint> where TField : struct
        {
            /// <inheritdoc />
            public override void Write(IRawWriter writer, TField instance, IWriteSession session)
            {
                // Data serializer for uint-based enums, using the same LEB128 form as the field
                // serializer above.
                writer.WriteLeb128UInt32(m_convertFromField(instance));
            }

            /// <inheritdoc />
            public override TField Read(IFastRawReader reader)
            {
                return m_convertToField(reader.ReadLeb128UInt32());
            }
        }

        /// <summary>
        /// Сериализатор полей Int64 для перечислений.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsEnumOfInt64
            <TActualState,
                TField,
                TBaseState>
            : FieldTlvSerializerAsEnum<TActualState, TField,
                long,
                TBaseState>
            where TField : struct
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfInt64(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfInt64(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // long-based enums use the plain Int64 writer, while ulong-based ones below use
                // LEB128.
                writer.WriteInt64(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadInt64();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечислений в Int64.
        /// </summary>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        public class TypeSerializerAsEnumOfInt64<TField> : TypeSerializerAsEnum<TField, long> where TField : struct
        {
            /// <inheritdoc />
            public override void Write(IRawWriter writer, TField instance, IWriteSession session)
            {
                // Data serializer for long-based enums, with the same Int64 form as the field
                // serializer above.
                writer.WriteInt64(m_convertFromField(instance));
            }

            /// <inheritdoc />
            public override TField Read(IFastRawReader reader)
            {
                return m_convertToField(reader.ReadInt64());
            }
        }

        /// <summary>
        /// Сериализатор полей UInt64 для перечислений.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsEnumOfUInt64
            <TActualState,
                TField,
                TBaseState>
            : FieldTlvSerializerAsEnum<TActualState, TField,
                ulong,
                TBaseState>
            where TField : struct
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfUInt64(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsEnumOfUInt64(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // LEB128 for ulong-based enums: 0 takes one byte, while ulong.MaxValue takes ten,
                // since each byte carries seven bits.
                writer.WriteLeb128UInt64(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadLeb128UInt64();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечислений в UInt64.
        /// </summary>
        /// <typeparam name="TField">Тип перечисления.</typeparam>
        public class TypeSerializerAsEnumOfUInt64<TField> : TypeSerializerAsEnum<TField, ulong> where TField : struct
        {
            /// <inheritdoc />
            public override void Write(IRawWriter writer, TField instance, IWriteSession session)
            {
                // Data serializer for ulong-based enums, sharing the LEB128 form of the field
                // serializer above.
                writer.WriteLeb128UInt64(m_convertFromField(instance));
            }

            /// <inheritdoc />
            public override TField Read(IFastRawReader reader)
            {
                // Reads the LEB128 value and converts it to the enum, named member or not.
                return m_convertToField(reader.ReadLeb128UInt64());
            }
        }

        /// <summary>
        /// Сериализатор полей UInt64 для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsUInt64
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.UInt64, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsUInt64(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsUInt64(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Same LEB128 form as TypeSerializerAsUInt64, so a ulong member and a ulong Data
                // or Revision inside a revision field share one encoding.
                writer.WriteLeb128UInt64(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Reads the variable-length value back; the block length in the outer record does
                // not depend on how many bytes it used.
                var value = reader.ReadLeb128UInt64();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор UInt64.
        /// </summary>
        public class TypeSerializerAsUInt64 : ITypeSerializer<UInt64>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, ulong instance, IWriteSession session)
            {
                // Chosen for a ulong Data or Revision inside a revision field unless
                // FieldWithRevisionAttribute names another serializer.
                writer.WriteLeb128UInt64(instance);
            }

            /// <inheritdoc />
            public ulong Read(IFastRawReader reader)
            {
                return reader.ReadLeb128UInt64();
            }
        }

        /// <summary>
        /// Сериализатор полей Int64 для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsInt64
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.Int64, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsInt64(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsInt64(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Signed 64-bit members use the plain WriteInt64 writer, unlike ulong members,
                // which use LEB128.
                writer.WriteInt64(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadInt64();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор Int64.
        /// </summary>
        public class TypeSerializerAsInt64 : ITypeSerializer<Int64>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, long instance, IWriteSession session)
            {
                // Chosen for a long Data or Revision inside a revision field, matching the field
                // serializer above.
                writer.WriteInt64(instance);
            }

            /// <inheritdoc />
            public long Read(IFastRawReader reader)
            {
                return reader.ReadInt64();
            }
        }

        /// <summary>
        /// Сериализатор полей UInt32 для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsUInt32
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.UInt32, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsUInt32(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsUInt32(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // LEB128 form: 127 fits in one byte, 128 needs two.
                writer.WriteLeb128UInt32(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadLeb128UInt32();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор UInt32.
        /// </summary>
        public class TypeSerializerAsUInt32 : ITypeSerializer<UInt32>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, uint instance, IWriteSession session)
            {
                // Used for a uint Data or Revision, sharing the LEB128 form of the uint field
                // serializer.
                writer.WriteLeb128UInt32(instance);
            }

            /// <inheritdoc />
            public uint Read(IFastRawReader reader)
            {
                return reader.ReadLeb128UInt32();
            }
        }

        /// <summary>
        /// Сериализатор полей Int32 для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsInt32
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.Int32, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsInt32(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsInt32(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Uses the plain WriteInt32 writer rather than the LEB128 one used by the unsigned
                // 32-bit serializers.
                writer.WriteInt32(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadInt32();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор Int32.
        /// </summary>
        public class TypeSerializerAsInt32 : ITypeSerializer<Int32>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, int instance, IWriteSession session)
            {
                // Data or revision serializer for int, sharing the Int32 form of the field
                // serializer above.
                writer.WriteInt32(instance);
            }

            /// <inheritdoc />
            public int Read(IFastRawReader reader)
            {
                return reader.ReadInt32();
            }
        }

        /// <summary>
        /// Сериализатор полей UInt16 для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsUInt16
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.UInt16, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsUInt16(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsUInt16(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Unsigned 16-bit values use the plain UInt16 writer; only the 32- and 64-bit
                // unsigned types go through LEB128.
                writer.WriteUInt16(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadUInt16();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор UInt16.
        /// </summary>
        public class TypeSerializerAsUInt16 : ITypeSerializer<UInt16>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, ushort instance, IWriteSession session)
            {
                // Data or revision serializer for ushort with the same UInt16 form.
                writer.WriteUInt16(instance);
            }

            /// <inheritdoc />
            public ushort Read(IFastRawReader reader)
            {
                return reader.ReadUInt16();
            }
        }

        /// <summary>
        /// Сериализатор полей Int16 для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsInt16
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.Int16, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsInt16(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsInt16(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Signed 16-bit values go through WriteInt16, the writer also used for short-based
                // enums.
                writer.WriteInt16(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadInt16();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор Int16.
        /// </summary>
        public class TypeSerializerAsInt16 : ITypeSerializer<Int16>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, short instance, IWriteSession session)
            {
                // Data or revision serializer for short with the same Int16 form.
                writer.WriteInt16(instance);
            }

            /// <inheritdoc />
            public short Read(IFastRawReader reader)
            {
                return reader.ReadInt16();
            }
        }

        /// <summary>
        /// Сериализатор полей SByte для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsSByte
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.SByte, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsSByte(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsSByte(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Signed single-byte members go through WriteSByte, the writer also used for
                // sbyte-based enums.
                writer.WriteSByte(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadSByte();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор SByte.
        /// </summary>
        public class TypeSerializerAsSByte : ITypeSerializer<SByte>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, sbyte instance, IWriteSession session)
            {
                // Data or revision serializer for sbyte with the same one-byte form.
                writer.WriteSByte(instance);
            }

            /// <inheritdoc />
            public sbyte Read(IFastRawReader reader)
            {
                return reader.ReadSByte();
            }
        }

        /// <summary>
        /// Сериализатор полей Byte для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsByte
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.Byte, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsByte(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsByte(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Byte members are written with WriteByte, the same writer used for byte-based
                // enums.
                writer.WriteByte(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadByte();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор Byte.
        /// </summary>
        public class TypeSerializerAsByte : ITypeSerializer<Byte>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, byte instance, IWriteSession session)
            {
                // Data or revision serializer for byte with the same one-byte form.
                writer.WriteByte(instance);
            }

            /// <inheritdoc />
            public byte Read(IFastRawReader reader)
            {
                return reader.ReadByte();
            }
        }

        /// <summary>
        /// Сериализатор полей DateTimeOffset для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsDateTimeOffset
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.DateTimeOffset, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsDateTimeOffset(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsDateTimeOffset(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Written through WriteUtcDateTime, the same writer used for the deletion
                // expiration of revision fields.
                writer.WriteUtcDateTime(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Read with ReadUtcDateTime, the counterpart of the writer above.
                var value = reader.ReadUtcDateTime();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор DateTimeOffset.
        /// </summary>
        public class TypeSerializerAsDateTimeOffset : ITypeSerializer<DateTimeOffset>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, DateTimeOffset instance, IWriteSession session)
            {
                // Data or revision serializer for DateTimeOffset, with the same UTC date-time form
                // as the field serializer above.
                writer.WriteUtcDateTime(instance);
            }

            /// <inheritdoc />
            public DateTimeOffset Read(IFastRawReader reader)
            {
                return reader.ReadUtcDateTime();
            }
        }

        /// <summary>
        /// Сериализатор полей System.Guid для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsGuid
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.Guid, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsGuid(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsGuid(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // The value is required and always written, even when it equals Guid.Empty,
                // because the base class's CanWriter always returns true.
                writer.WriteGuid(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadGuid();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор System.Guid.
        /// </summary>
        public class TypeSerializerAsGuid : ITypeSerializer<System.Guid>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, Guid instance, IWriteSession session)
            {
                // Data or revision serializer for Guid, paired with ReadGuid in Read.
                writer.WriteGuid(instance);
            }

            /// <inheritdoc />
            public Guid Read(IFastRawReader reader)
            {
                return reader.ReadGuid();
            }
        }

        /// <summary>
        /// Сериализатор полей System.TimeSpan для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsTimeSpan
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.TimeSpan, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsTimeSpan(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsTimeSpan(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Always written because plain fields are required; a zero TimeSpan is still
                // emitted.
                writer.WriteTimeSpan(value);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                var value = reader.ReadTimeSpan();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор System.TimeSpan.
        /// </summary>
        public class TypeSerializerAsTimeSpan : ITypeSerializer<System.TimeSpan>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, TimeSpan instance, IWriteSession session)
            {
                // Data or revision serializer for TimeSpan, sharing the form of the field
                // serializer above.
                writer.WriteTimeSpan(instance);
            }

            /// <inheritdoc />
            public TimeSpan Read(IFastRawReader reader)
            {
                return reader.ReadTimeSpan();
            }
        }

        /// <summary>
        /// Сериализатор полей System.String для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsString
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, System.String, TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsString(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsString(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Encoding.Unicode is UTF-16 little-endian, so each character in the basic plane
                // takes two bytes; for example "abc" becomes six bytes of text.
                writer.WriteLeb128String(value, Encoding.Unicode);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Must use the same Encoding.Unicode as Write; decoding these bytes with another
                // encoding would give different text.
                var value = reader.ReadLeb128String(Encoding.Unicode);
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор System.String.
        /// </summary>
        public class TypeSerializerAsString : ITypeSerializer<string>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, string instance, IWriteSession session)
            {
                // Same encoding as the string field serializer, so a string member and a string
                // Data inside a revision field share one wire form.
                writer.WriteLeb128String(instance, Encoding.Unicode);
            }

            /// <inheritdoc />
            public string Read(IFastRawReader reader)
            {
                // Decodes with the same Encoding.Unicode used by Write.
                return reader.ReadLeb128String(Encoding.Unicode);
            }
        }

        /// <summary>
        /// Сериализатор полей System.byte[] для объекта цепочки.
        /// </summary>
        /// <typeparam name="TActualState">Тип состояния объекта, в котором определено поле.
        /// </typeparam>
        /// <typeparam name="TBaseState">Базовое состояние, в котором определено поле.</typeparam>
        public class FieldTlvSerializerAsBytesArray
            <TActualState, TBaseState>
            : FieldTlvSerializer<TActualState, byte[], TBaseState>
        {
            /// <inheritdoc />
            public FieldTlvSerializerAsBytesArray(PropertyInfo property) : base(property)
            {
            }

            /// <inheritdoc />
            public FieldTlvSerializerAsBytesArray(FieldInfo field) : base(field)
            {
            }

            /// <inheritdoc />
            public override void Write(IRawWriter writer, TBaseState state, IWriteSession session)
            {
                var value = m_get(state);
                // Writes the whole array, from offset 0 to Length, through the LEB128 array
                // writer; the array must not be null because its Length is read first.
                writer.WriteLeb128Array(value, 0, value.Length);
            }

            /// <inheritdoc />
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // ReadLeb128Array returns FastBytes, and GetLazyBytes turns it into the byte[]
                // that the setter expects.
                var value = reader.ReadLeb128Array().GetLazyBytes();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор массива байт.
        /// </summary>
        public class TypeSerializerAsBytesArray : ITypeSerializer<byte[]>
        {
            /// <inheritdoc />
            public void Write(IRawWriter writer, byte[] instance, IWriteSession session)
            {
                // Data or revision serializer for byte[], writing the whole array like the field
                // serializer above; the instance must not be null because its Length is read.
                writer.WriteLeb128Array(instance, 0, instance.Length);
            }

            /// <inheritdoc />
            public byte[] Read(IFastRawReader reader)
            {
                // Counterpart of Write, converting the FastBytes read from the stream to a byte[]
                // through GetLazyBytes.
                return reader.ReadLeb128Array().GetLazyBytes();
            }
        }
    }
}
