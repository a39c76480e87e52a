/*
 * Converts snapshot objects into a compact tag-length-value record and back, using one serializer
 * for each member that reflection finds. The constructor scans each registered state type once for
 * members marked with FieldTlvAttribute. Each such member gets a field serializer: either the
 * custom type named on the attribute, or one built by the static factory tables, which are keyed
 * by the member's value type or, for enums, by the enum's underlying type. DoWriteState emits a
 * one-byte field count followed by pairs of id and length-prefixed value. DoReadState reads those
 * pairs, lets a subclass build the instance through DoCreateState, applies the remaining fields
 * and then checks required ids in DoValidateState. The built-in serializers hold compiled getter
 * and setter delegates, so reflection is paid for at construction rather than per value.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;
using SydeVia.Wattle3.RawDocuments;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers.Tlv
{
    /// <summary>
    /// Базовый класс для сериализаторов моментальных снапшотов с тлв полями.
    /// </summary>
    /// <typeparam name="TIdentity">Тип уникального идентификатора.</typeparam>
    /// <typeparam name="TState">Тип снапшота.</typeparam>
    public abstract class BaseStateSnapshotsTlvSerializer<TIdentity, TState>:
        BaseStateSnapshotsSerializer<TIdentity, TState>
        where TIdentity: IEquatable<TIdentity>
    {
        /// <summary>
        /// Сериализаторы тлв полей по типу поля.
        /// </summary>
        protected static readonly
            Dictionary<Type,
            (
                Func<Type, PropertyInfo, Type, bool, Object> propertySerializerFactory,
                Func<Type, FieldInfo, Type, bool, Object> fieldSerializerFactory
            )>
            TypeFieldSerializers =
            new Dictionary<Type,
                (
                    Func<Type, PropertyInfo, Type, bool, Object> propertySerializerFactory,
                    Func<Type, FieldInfo, Type, bool, Object> fieldSerializerFactory)>
            {
                {
                    // Each entry pairs a factory for properties with a factory for fields; both
                    // close an open nested generic type and construct it with the member info.
                    // Nested types of a generic class carry that class's type parameters, so the
                    // open definitions also take TIdentity and TState, which therefore come first
                    // in MakeGenericType. They are followed by the scanned state type and the base
                    // state type. A DateTimeOffset member on subclass Order becomes
                    // FieldTlvSerializerAsDateTimeOffset closed over TIdentity, TState, Order and
                    // TState. The useLeb128 argument is not passed on here.
                    typeof(DateTimeOffset),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsDateTimeOffset<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsDateTimeOffset<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                field))
                },
                {
                    // Lookup in this table is by exact member type, so a Nullable<Byte>, or any
                    // type absent from the keys, gets no built-in serializer, and
                    // BuildFieldSerializers rejects the member. The Boolean flag keeps all factory
                    // signatures identical and is not forwarded for Byte.
                    typeof(Byte),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsByte<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsByte<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                field))
                },
                {
                    // Shaped like the Byte entry. The created serializer writes through the signed
                    // byte methods, so a negative value such as -5 keeps its sign on the round
                    // trip.
                    typeof(SByte),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsSByte<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsSByte<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                field))
                },
                {
                    // The Int16 serializer's constructors take only the member info.
                    // Activator.CreateInstance picks a constructor by the runtime types of the
                    // arguments given, so passing the flag here would fail with a missing
                    // constructor.
                    typeof(Int16),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsInt16<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsInt16<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                field))
                },
                {
                    // UInt16 follows the fixed-width pattern. A UseLeb128 flag on the attribute of
                    // a UInt16 member has no effect, because the factory never hands it on.
                    typeof(UInt16),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsUInt16<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsUInt16<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                field))
                },
                {
                    // Int32 members always get the four-byte fixed-width writer and reader
                    // methods. No variable-length option is offered for signed 32-bit values.
                    typeof(Int32),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsInt32<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsInt32<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                field))
                },
                {
                    // UInt32 is one of two plain types whose factories forward useLeb128 as a
                    // second constructor argument. The (PropertyInfo, Boolean) and (FieldInfo,
                    // Boolean) constructor pairs on FieldTlvSerializerAsUInt32 must therefore stay
                    // in step with these calls.
                    typeof(UInt32),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsUInt32<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                property, useLeb128),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsUInt32<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                field, useLeb128))
                },
                {
                    // Signed 64-bit members have only the fixed-width form. Their factories pass
                    // the member info alone, matching the single-argument constructors.
                    typeof(Int64),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsInt64<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsInt64<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                field))
                },
                {
                    // Like the UInt32 entry, UInt64 forwards useLeb128. A member whose values are
                    // usually small can then take far fewer bytes than the fixed eight.
                    typeof(UInt64),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsUInt64<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                property, useLeb128),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsUInt64<,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        baseType),
                                field, useLeb128))
                }
            };
        
        /// <summary>
        /// Сериализаторы тлв полей перечислений по типу перечисления.
        /// </summary>
        protected static readonly
            Dictionary<Type,
            (
                Func<Type, PropertyInfo, Type, bool, Object> propertySerializerFactory,
                Func<Type, FieldInfo, Type, bool, Object> fieldSerializerFactory
            ) >
            EnumFieldSerializers =
            new Dictionary<Type,
                (
                    Func<Type, PropertyInfo, Type, bool, Object> propertySerializerFactory,
                    Func<Type, FieldInfo, Type, bool, Object> fieldSerializerFactory)>
            {
                {
                    // This table is keyed by the enum's underlying type, not by the enum type, so
                    // every Byte-backed enum lands here. The enum type itself comes from
                    // property.PropertyType or field.FieldType and becomes the extra TValue
                    // argument, giving five type arguments. For enum Color : byte on subclass Car,
                    // the result is FieldTlvSerializerAsEnumOfByte closed over TIdentity, TState,
                    // Car, Color and TState.
                    typeof(Byte),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfByte<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        property.PropertyType,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfByte<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        field.FieldType,
                                        baseType),
                                field))
                },
                {
                    // SByte-backed enums convert through SByte in both directions, so negative
                    // members such as -1 survive the round trip unchanged.
                    typeof(SByte),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfSByte<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        property.PropertyType,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfSByte<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        field.FieldType,
                                        baseType),
                                field))
                },
                {
                    // Int16-backed enums are written as two-byte values by the created serializer,
                    // with the enum type still supplied from the member's declared type.
                    typeof(Int16),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfInt16<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        property.PropertyType,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfInt16<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        field.FieldType,
                                        baseType),
                                field))
                },
                {
                    // UInt16-backed enums take the same five-argument construction path as the
                    // other enum entries, and ignore the flag.
                    typeof(UInt16),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfUInt16<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        property.PropertyType,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfUInt16<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        field.FieldType,
                                        baseType),
                                field))
                },
                {
                    // C# enums declared without an explicit base type are Int32-backed, so this is
                    // the entry that most ordinary enums resolve to.
                    typeof(Int32),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfInt32<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        property.PropertyType,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfInt32<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        field.FieldType,
                                        baseType),
                                field))
                },
                {
                    // UInt32-backed enums forward useLeb128, so the enum serializer for this width
                    // needs constructors that take the extra Boolean, just as the plain UInt32 one
                    // does.
                    typeof(UInt32),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfUInt32<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        property.PropertyType,
                                        baseType),
                                property, useLeb128),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfUInt32<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        field.FieldType,
                                        baseType),
                                field, useLeb128))
                },
                {
                    // Int64-backed enums are always written fixed-width; only the member info
                    // reaches the constructor.
                    typeof(Int64),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfInt64<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        property.PropertyType,
                                        baseType),
                                property),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfInt64<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        field.FieldType,
                                        baseType),
                                field))
                },
                {
                    // UInt64-backed enums forward useLeb128. When the flag is set, a value with
                    // only low bits in use stays short on the wire.
                    typeof(UInt64),
                    (
                        (type, property, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfUInt64<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        property.PropertyType,
                                        baseType),
                                property, useLeb128),
                        (type, field, baseType, useLeb128) =>
                            Activator.CreateInstance(
                                typeof(FieldTlvSerializerAsEnumOfUInt64<,,>)
                                    .MakeGenericType(
                                        typeof(TIdentity),
                                        typeof(TState),
                                        type,
                                        field.FieldType,
                                        baseType),
                                field, useLeb128))
                }
            };
        
        /// <summary>
        /// Сериализаторы тлв полей снапшотов по типу снапшота.
        /// </summary>
        protected readonly
            Dictionary<Type, Dictionary<Byte, IFieldTlvSerializer<TState>>>
            m_typesFieldSerializers;

        /// <summary>
        /// Метод создаёт снапшот по прочитанным тлв полям.
        /// </summary>
        /// <param name="identity">Идентификатор.</param>
        /// <param name="identityContext">Контекст идентификатора.</param>
        /// <param name="fields">Прочитанные тлв поля.</param>
        /// <param name="readedTypeIds">Идентификаторы полей, которые были прочитаны при создании снапшота.</param>
        /// <returns>Снапшот.</returns>
        protected abstract TState DoCreateState(
            TIdentity identity,
            Object identityContext,
            (Byte typeId, FastBytes fieldBytes)[] fields,
            out ISet<Byte> readedTypeIds);

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="schemaId">Идентификатор схемы данных.</param>
        /// <param name="compressorType">Тип компрессии.</param>
        /// <param name="compressorLevel">Уровень компресси.</param>
        /// <param name="stateTypes">Полный список типов наследников базовой предметной области,
        /// для которых требуется поддержка сериализации. Если ничего не передавать или если передать
        /// Null, то поддержка сериализации будет только для базового каркаса предметной области,
        /// иначе поддержка сериализации будет только для указанных типов.</param>
        protected BaseStateSnapshotsTlvSerializer(
            Guid schemaId,
            StateSnapshotCompressorType compressorType,
            Int32 compressorLevel,
            IList<Type> stateTypes = default)
            :base(schemaId, WellknownFormatVersions.Tlv, compressorType, compressorLevel)
        {
            // All registered types are compared with the generic TState, either for identity or
            // for inheritance.
            Type baseStateType = typeof(TState);
            // One inner map per registered concrete type, keyed by TLV id. The constructor is the
            // only code here that fills it, and GetTypeFieldSerializers reads it afterwards.
            m_typesFieldSerializers =
                new Dictionary<Type, Dictionary<byte, IFieldTlvSerializer<TState>>>();
            
            // A null list, the default, registers TState alone, so a subclass instance later fails
            // the lookup. An empty non-null list skips this branch and registers nothing at all,
            // so every later write or read fails the lookup.
            if (stateTypes is null)
            {
                m_typesFieldSerializers.Add(
                    baseStateType,
                    BuildFieldSerializers(baseStateType));
                return;
            }
            
            // When a list is given, TState is not added implicitly. It has to appear in the list
            // if instances of the base type itself are to be serialized.
            foreach (Type type in stateTypes)
            {
                // IsSubclassOf is false for the type itself, which is why equality is tested
                // separately. It follows the class chain only, so if TState were an interface,
                // implementing classes would be rejected. With TState = Shape, both Shape and
                // Circle : Shape pass.
                if (type != baseStateType && !type.IsSubclassOf(baseStateType))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Тип '{type.AssemblyQualifiedName}' не наследник базового типа '{baseStateType.AssemblyQualifiedName}'."
                    );
                }
                
                // A type listed twice is rejected instead of being silently merged, since its map
                // would otherwise be built twice.
                if (m_typesFieldSerializers.ContainsKey(type))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Тип '{type.AssemblyQualifiedName}' уже зарегестрирован."
                    );
                }
                
                // Maps are built eagerly, so an unsupported member type or a duplicate id fails
                // here at construction rather than on the first snapshot written.
                m_typesFieldSerializers.Add(
                    type,
                    BuildFieldSerializers(type));
            }
        }

        /// <inheritdoc/>
        protected override void DoWriteState(
            IRawWriter writer,
            IRawWriter fieldWriter,
            TState state)
        {
            // The map is chosen by runtime type, not by TState, so a subclass instance uses the
            // members registered for that subclass. An unregistered subclass is rejected even when
            // its base type is registered.
            IDictionary<Byte, IFieldTlvSerializer<TState>>
                typeFieldSerializer = GetTypeFieldSerializers(state.GetType());
            // The count is unknown until the loop ends. Its position is therefore remembered and a
            // placeholder byte written, which is patched after the fields.
            Int32 markerPosition = writer.Position;
            writer.WriteByte(0);
            // Counts only the fields actually emitted, which can be fewer than the map's size when
            // an optional serializer declines the state.
            Int32 fieldsCount = 0;

            // Fields come out in the dictionary's enumeration order. The reader matches fields by
            // id, not by position, so it does not depend on that order.
            foreach (KeyValuePair<Byte, IFieldTlvSerializer<TState>> fieldSerializer in typeFieldSerializer)
            {
                // A field is emitted when it is required, or when it is optional and its
                // serializer accepts this state. The built-in serializers always report required,
                // so only custom serializers can ever be skipped here.
                if (fieldSerializer.Value.Required
                    || fieldSerializer.Value.CanWriter(state))
                {
                    fieldsCount++;
                    // Each record is one type-id byte, then the value with a size prefix of
                    // capacity SizeCapacity.Byte. The value is first serialized into the separate
                    // fieldWriter so that its length is known before it is copied into the main
                    // stream.
                    writer.WriteByte(fieldSerializer.Key);
                    fieldSerializer.Value.Write(fieldWriter, state);
                    // The buffered value is taken as FastBytes and then copied as one
                    // length-prefixed array into the main writer.
                    FastBytes fieldBytes = fieldWriter.ToBytes();
                    writer.WriteArray(fieldBytes, SizeCapacity.Byte);
                }
            }

            // The end position is saved so that writing can resume after the jump back to patch
            // the count.
            Int32 lastPosition = writer.Position;
            writer.Position = markerPosition;
            // The checked cast turns a count above 255 into an OverflowException instead of a
            // truncated byte. Ids are bytes, so only a map using all 256 ids can reach it. Three
            // fields written produce a leading 3, then three id-length-value records.
            writer.WriteByte(checked((Byte)fieldsCount));
            // The writer is left at the end of this snapshot so the caller can continue appending
            // after it.
            writer.Position = lastPosition;
        }

        /// <summary>
        /// Метод проверяет, что все поля полные и имеют допустимые значения.
        /// Если нужно расширить возможности проверки, необходимо определять операции
        /// <see cref="DoCreateState"/> и делать основную проверку, а остальное - здесь.
        /// </summary>
        /// <param name="typeFieldSerializers">Сериализаторы полей для создания состояния.</param>
        /// <param name="state">Состояние.</param>
        /// <param name="readedTypeIds">Идентификаторы полей, которые были прочитаны при десериализации состояния.</param>
        /// <exception cref="InvalidOperationException">Если при проверке найдены ошибки.</exception>
        protected virtual TState DoValidateState(
            IDictionary<Byte, IFieldTlvSerializer<TState>> typeFieldSerializers,
            TState state,
            ISet<Byte> readedTypeIds
        )
        {
            // Walks the serializers of the created state's type rather than the fields that were
            // read. That is what catches a required member that never appears in the input at all.
            foreach (KeyValuePair<Byte, IFieldTlvSerializer<TState>> typeFieldSerializer in typeFieldSerializers)
            {
                // The read ids cover those DoCreateState reported and those applied by
                // DoReadState's loop. Ids sent to DoReadUnknownField are never added. With
                // serializers for ids 1 and 2 and an input holding only id 1, id 2 triggers the
                // exception.
                if (typeFieldSerializer.Value.Required && !readedTypeIds.Contains(typeFieldSerializer.Key))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Для объекта типа '{typeof(TState).AssemblyQualifiedName}' не прочитано обязательное поле с идентификатором '{typeFieldSerializer.Key}'."
                    );
                }
            }

            // The base version returns the same instance. An override can adjust it or return
            // another one, and DoReadState hands that result back to its caller.
            return state;
        }

        /// <summary>
        /// Метод вычитки поля по идентификатору, если поля с таким идентификатором не определено,
        /// что может быть в случае когда пришла неизвестная схема и нужно передать дальше поле по цепочке,
        /// то переопределяющий метод может сделать это через вызов <see cref="DoReadUnknownField"/>.
        /// </summary>
        /// <param name="state">Снапшот.</param>
        /// <param name="typeId">Идентификатор поля.</param>
        /// <param name="fieldBytes">Поле.</param>
        protected virtual void DoReadUnknownField(TState state, Byte typeId, FastBytes fieldBytes)
        {
        }
        
        /// <inheritdoc/>
        protected override TState DoReadState(
            IFastRawReader reader,
            TIdentity identity,
            Object identityContext)
        {
            // This is the count byte that DoWriteState patches. Zero yields an empty array and
            // goes straight to creation and validation, which fails if the type has any required
            // field.
            Byte fieldsCount = reader.ReadByte();
            (Byte typeId, FastBytes fieldBytes)[] fields = 
                new (Byte typeId, FastBytes fieldBytes)[fieldsCount];
            
            // Every pair is read before any is interpreted, so DoCreateState sees the whole set.
            // It can use certain ids to pick a subclass or constructor arguments.
            for (Int32 i = 0; i < fieldsCount; i++)
            {
                Byte typeId = reader.ReadByte();
                // The value array is read with the same SizeCapacity.Byte prefix that the writer
                // used, keeping the two sides symmetric.
                FastBytes fieldBytes = reader.ReadArray(SizeCapacity.Byte);
                fields[i] = (typeId, fieldBytes);
            }
            
            // The subclass builds the instance and returns the ids it already consumed. That set
            // must be non-null and accept additions, because it is queried and extended below.
            // Consumed ids are skipped so a construction value is not applied twice.
            TState state = DoCreateState(identity, identityContext, fields, out ISet<Byte> readedTypeIds);
            // The map is resolved only after creation, because the concrete runtime type is known
            // only from the returned instance.
            IDictionary<Byte, IFieldTlvSerializer<TState>>
                typeFieldSerializers = GetTypeFieldSerializers(state.GetType());

            foreach ((Byte typeId, FastBytes fieldBytes) in fields)
            {
                // Skips ids consumed during creation. Because each applied id is added to the set,
                // it also skips later duplicates, so with ids 1, 1 in the input only the first
                // value is applied.
                if (readedTypeIds.Contains(typeId))
                {
                    continue;
                }
                
                // An id with no serializer for this type is passed to DoReadUnknownField. That
                // method does nothing by default, so the value is dropped unless an override keeps
                // it.
                if (!typeFieldSerializers.TryGetValue(typeId, out IFieldTlvSerializer<TState> fieldSerializer))
                {
                    DoReadUnknownField(state, typeId, fieldBytes);
                    continue;
                }

                // Each value is read through its own reader bounded to that field's bytes, so one
                // serializer cannot consume the next record. The using block disposes the reader
                // after the field.
                using (FastRawReader fieldReader = new FastRawReader(fieldBytes))
                {
                    fieldSerializer.Read(fieldReader, state);
                    // The id is marked only after Read returns. If Read throws, the exception
                    // propagates and no later field is processed.
                    readedTypeIds.Add(typeId);
                }
            }
            
            // Validation runs last, after every known field has been applied, and its return value
            // replaces the state.
            state = DoValidateState(typeFieldSerializers, state, readedTypeIds);
            return state;
        }


        /// <summary>
        /// Метод возвращает сериализаторы тлв полей снапшота.
        /// </summary>
        /// <param name="type">Тип снапошота.</param>
        /// <returns>Массив десериализаторов тлв полей.</returns>
        /// <exception cref="InvalidOperationException">Если данный тип не зарегистрирован.</exception>
        protected virtual IDictionary<Byte, IFieldTlvSerializer<TState>> GetTypeFieldSerializers(Type type)
        {
            // The match is on the exact type; inheritance is not consulted, so every concrete
            // runtime type has to be registered itself.
            if (!m_typesFieldSerializers.TryGetValue(type, out Dictionary<Byte, IFieldTlvSerializer<TState>> result))
            {
                ThrowsHelper.ThrowInvalidOperationException(
                    $"Тип '{type.AssemblyQualifiedName}' не зарегестрирован."
                );
            }

            // The stored dictionary instance itself is returned, not a copy, so callers see
            // exactly the map built at construction.
            return result;
        }
        
        #region AutoMethods
        /// <summary>
        /// Called once per registered type from the constructor. The inlining hint has no effect on
        /// the output.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<Byte, IFieldTlvSerializer<TState>> BuildFieldSerializers(
            Type type)
        {
            // Properties and fields share this map, so an id used on a property cannot be reused
            // on a field of the same type.
            Dictionary<Byte, IFieldTlvSerializer<TState>> fieldSerializers =
                new Dictionary<Byte, IFieldTlvSerializer<TState>>();

            // Members returned by the project extension GetObjectProperties are scanned. Unmarked
            // members are skipped and never appear on the wire.
            foreach (PropertyInfo property in type.GetObjectProperties())
            {
                if (!property.IsDefined(typeof(FieldTlvAttribute), true))
                {
                    continue;
                }

                // The attribute supplies the TLV id, an optional custom SerializerType and the
                // UseLeb128 flag consulted by some factories.
                FieldTlvAttribute fieldTlv = property.GetCustomAttribute<FieldTlvAttribute>(true);

                // Two members carrying the same id, for example two properties both marked with id
                // 5, make construction fail.
                if (fieldSerializers.ContainsKey(fieldTlv.TypeId))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Для типа '{type.AssemblyQualifiedName}' уже определено поле с идентификатором '{fieldTlv.TypeId}'.");
                }

                // A custom serializer type bypasses both tables. It is created with its
                // parameterless constructor and gets no member info. The cast fails unless it
                // implements IFieldTlvSerializer<TState>.
                if (fieldTlv.SerializerType is not null)
                {
                    IFieldTlvSerializer<TState> fieldSerializer =
                        (IFieldTlvSerializer<TState>)Activator.CreateInstance(fieldTlv.SerializerType);
                    fieldSerializers.Add(fieldTlv.TypeId, fieldSerializer);
                    continue;
                }

                // The enum table cannot list every enum type, so enums are resolved by underlying
                // type; a property of type Color : byte uses the Byte entry.
                if (property.PropertyType.IsEnum)
                {
                    if (!EnumFieldSerializers.TryGetValue(
                        property.PropertyType.GetEnumUnderlyingType(),
                        out (Func<Type, PropertyInfo, Type, bool, Object> propertySerializerFactory,
                            Func<Type, FieldInfo, Type, bool, Object> fieldSerializerFactory) serializerFactories))
                    {
                        // The table covers all eight integral underlying types that C# allows for
                        // enums, so this branch only sees enums whose underlying type falls
                        // outside those.
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Для типа '{type.AssemblyQualifiedName}' для свойства '{property.Name}' для типа '{property.PropertyType.AssemblyQualifiedName}' не найден сериализатор.");
                    }

                    // The scanned type becomes TActualState and typeof(TState) becomes the base.
                    // When the two differ, the compiled accessors cast the state to the scanned
                    // type before touching the member.
                    IFieldTlvSerializer<TState> fieldSerializer =
                        (IFieldTlvSerializer<TState>)serializerFactories.propertySerializerFactory.Invoke(type, property, typeof(TState),
                            fieldTlv.UseLeb128);
                    fieldSerializers.Add(fieldTlv.TypeId, fieldSerializer);
                }
                else
                {
                    // Non-enum members need an exact key match. Int32?, String or Guid members are
                    // rejected here unless their attribute names a custom serializer.
                    if (!TypeFieldSerializers.TryGetValue(
                            property.PropertyType,
                            out (Func<Type, PropertyInfo, Type, bool, Object> propertySerializerFactory,
                                Func<Type, FieldInfo, Type, bool, Object> fieldSerializerFactory) serializerFactories))
                    {
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Для типа '{type.AssemblyQualifiedName}' для свойства '{property.Name}' для типа '{property.PropertyType.AssemblyQualifiedName}' не найден сериализатор.");
                    }

                    // Chooses the property-based factory, so the serializer's PropertyInfo
                    // constructor runs and compiles property accessors.
                    IFieldTlvSerializer<TState> fieldSerializer  =
                        (IFieldTlvSerializer<TState>)serializerFactories.propertySerializerFactory.Invoke(type, property, typeof(TState),
                            fieldTlv.UseLeb128);
                    fieldSerializers.Add(fieldTlv.TypeId, fieldSerializer);
                }
            }

            // The second pass covers public fields from GetFields() with the same attribute rules.
            // Its id check also sees ids already taken by properties.
            foreach(FieldInfo field in type.GetFields())
            {
                if (!field.IsDefined(typeof(FieldTlvAttribute), true))
                {
                    continue;
                }

                FieldTlvAttribute fieldTlv = field.GetCustomAttribute<FieldTlvAttribute>(true);

                if (fieldSerializers.ContainsKey(fieldTlv.TypeId))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Для типа '{type.AssemblyQualifiedName}' уже определено поле с идентификатором '{fieldTlv.TypeId}'.");
                }

                // A custom serializer named on a field attribute is handled exactly as for
                // properties: parameterless creation, no member info passed.
                if (fieldTlv.SerializerType is not null)
                {
                    IFieldTlvSerializer<TState> fieldSerializer =
                        (IFieldTlvSerializer<TState>)Activator.CreateInstance(fieldTlv.SerializerType);
                    fieldSerializers.Add(fieldTlv.TypeId, fieldSerializer);
                    continue;
                }

                // Field enums resolve through the underlying type, just as enum properties do.
                if (field.FieldType.IsEnum)
                {
                    if (!EnumFieldSerializers.TryGetValue(
                            field.FieldType.GetEnumUnderlyingType(),
                            out (Func<Type, PropertyInfo, Type, bool, Object> propertySerializerFactory,
                                Func<Type, FieldInfo, Type, bool, Object> fieldSerializerFactory) serializerFactories))
                    {
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Для типа '{type.AssemblyQualifiedName}' для поля '{field.Name}' для типа '{field.FieldType.AssemblyQualifiedName}' не найден сериализатор."
                        );
                    }
                    
                    // Uses the field factory, which passes FieldInfo, so the serializer's
                    // FieldInfo constructor is the one selected.
                    IFieldTlvSerializer<TState> fieldTlvSerializer =
                        (IFieldTlvSerializer<TState>)serializerFactories.fieldSerializerFactory.Invoke(type, field, typeof(TState),
                            fieldTlv.UseLeb128);
                    fieldSerializers.Add(fieldTlv.TypeId, fieldTlvSerializer);
                }
                else
                {
                    if (!TypeFieldSerializers.TryGetValue(
                            field.FieldType,
                            out (Func<Type, PropertyInfo, Type, bool, Object> propertySerializerFactory,
                                Func<Type, FieldInfo, Type, bool, Object> fieldSerializerFactory) serializerFactories))
                    {
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Для типа '{type.AssemblyQualifiedName}' для поля '{field.Name}' для типа '{field.FieldType.AssemblyQualifiedName}' не найден сериализатор."
                        );
                    }
                    
                    // For non-enum fields the factory is again found by the exact field type, with
                    // the same table as properties.
                    IFieldTlvSerializer<TState> fieldTlvSerializer =
                        (IFieldTlvSerializer<TState>)serializerFactories.fieldSerializerFactory.Invoke(type, field, typeof(TState),
                            fieldTlv.UseLeb128);
                    fieldSerializers.Add(fieldTlv.TypeId, fieldTlvSerializer);
                }
            }
            
            // The constructor stores this finished map under the scanned type; it is not modified
            // afterwards in this class.
            return fieldSerializers;
        }
        #endregion
        
        #region Built-In
        /// <summary>
        /// Базовый сериализатор для тлв поля.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TValue">Тип значения поля.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public abstract class FieldTlvSerializer<TActualState, TValue, TBaseState>
            :IFieldTlvSerializer<TBaseState>
        {
            /// <summary>
            /// Операция получения значения поля состояния.
            /// </summary>
            protected readonly Func<TBaseState, TValue> m_get;
            
            /// <summary>
            /// Операция установки значения поля состояния.
            /// </summary>
            protected readonly Action<TBaseState, TValue> m_set;
            
            /// <inheritdoc/>
            public abstract void Write(IRawWriter writer, TBaseState state);

            /// <inheritdoc/>
            public abstract void Read(IFastRawReader reader, TBaseState state);

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="property">Свойство состояния.</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected FieldTlvSerializer(PropertyInfo property)
            {
                // FieldTlvSerializer compiles one getter and one setter per member, and its
                // concrete subclasses supply only the encoding.
                if (property is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(property));
                }

                // Requires exact type equality, so a member declared as a nullable or other
                // convertible form of TValue is rejected.
                if (property.PropertyType != typeof(TValue))
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(
                        nameof(property),
                        property.PropertyType.AssemblyQualifiedName,
                        $"Ожидается тип '{typeof(TValue).AssemblyQualifiedName}'.");
                }
                
                // Both lambdas take the state typed as TBaseState, so the delegates fit callers
                // that hold only the base type through IFieldTlvSerializer.
                ParameterExpression stateParameter =
                    Expression.Parameter(typeof(TBaseState), "state");
                ParameterExpression valueParameter =
                    Expression.Parameter(typeof(TValue), "value");
                
                // When the scanned type is the base type itself, no cast is needed and the member
                // is accessed directly on the parameter.
                if (typeof(TActualState) == typeof(TBaseState))
                {
                    // Compiled once here. The lambda needs a readable property and
                    // Expression.Assign below needs a writable one, so get-only or set-only
                    // properties fail at construction.
                    m_get = Expression
                        .Lambda<Func<TBaseState, TValue>>(
                            Expression.Property(stateParameter, property),
                            new List<ParameterExpression> { stateParameter })
                        .Compile();
                    m_set = Expression
                        .Lambda<Action<TBaseState, TValue>>(
                            Expression.Assign(
                                Expression.Property(stateParameter, property),
                                valueParameter),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
                else
                {
                    // For a subclass, the parameter is cast to TActualState before member access.
                    // A state of another type would throw InvalidCastException at call time, which
                    // the runtime-type lookup in DoWriteState and DoReadState avoids.
                    m_get = Expression
                        .Lambda<Func<TBaseState, TValue>>(
                            Expression.Property(
                                Expression.Convert(stateParameter, typeof(TActualState)),
                                property),
                            new List<ParameterExpression> { stateParameter })
                        .Compile();
                    // The setter applies the same cast and then assigns, so the value lands on the
                    // subclass member.
                    m_set = Expression
                        .Lambda<Action<TBaseState, TValue>>(
                            Expression.Assign(
                                Expression.Property(
                                    Expression.Convert(stateParameter, typeof(TActualState)),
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
            /// <param name="field">Ссылка на поле состояния.</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected FieldTlvSerializer(FieldInfo field)
            {
                // The field constructor mirrors the property one: a null check, an exact type
                // check, then compiled accessors.
                if (field is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(field));
                }

                // The field's declared type must be exactly TValue, for the same reason as with
                // properties.
                if (field.FieldType != typeof(TValue))
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(
                        nameof(field),
                        field.FieldType.AssemblyQualifiedName,
                        $"Ожидается тип '{typeof(TValue).AssemblyQualifiedName}'.");
                }
                
                ParameterExpression stateParameter =
                    Expression.Parameter(typeof(TBaseState), "state");
                ParameterExpression valueParameter =
                    Expression.Parameter(typeof(TValue), "value");
                
                if (typeof(TActualState) == typeof(TBaseState))
                {
                    // Expression.Assign refuses init-only fields, so a readonly field marked for
                    // TLV fails at construction here.
                    m_get = Expression
                        .Lambda<Func<TBaseState, TValue>>(
                            Expression.Field(stateParameter, field),
                            new List<ParameterExpression> { stateParameter })
                        .Compile();
                    m_set = Expression
                        .Lambda<Action<TBaseState, TValue>>(
                            Expression.Assign(
                                Expression.Field(stateParameter, field),
                                valueParameter),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
                else
                {
                    // The subclass case casts the state before Expression.Field, as the property
                    // path does.
                    m_get = Expression
                        .Lambda<Func<TBaseState, TValue>>(
                            Expression.Field(
                                Expression.Convert(stateParameter, typeof(TActualState)),
                                field),
                            new List<ParameterExpression> { stateParameter })
                        .Compile();
                    m_set = Expression
                        .Lambda<Action<TBaseState, TValue>>(
                            Expression.Assign(
                                Expression.Field(
                                    Expression.Convert(stateParameter, typeof(TActualState)),
                                    field),
                                valueParameter),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
            }

            /// <inheritdoc/>
            public Boolean Required => true;

            /// <inheritdoc/>
            public Boolean CanWriter(TBaseState state)
            {
                // Combined with Required being true, every built-in member is written in each
                // snapshot and demanded on every read.
                return true;
            }
        }
        
        /// <summary>
        /// Базовый сериализатор для тлв поля, которое является перечислением.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TValue">Тип значения поля.</typeparam>
        /// <typeparam name="TUnderlyingValue">Тип значения, к которому приводится
        /// значение перечисления.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public abstract class FieldTlvSerializerAsEnum<TActualState, TValue, TUnderlyingValue, TBaseState>
            :IFieldTlvSerializer<TBaseState>
            where TValue: struct
            where TUnderlyingValue: struct
        {
            /// <summary>
            /// Операция получения значения поля состояния.
            /// </summary>
            protected readonly Func<TBaseState, TUnderlyingValue> m_get;
            
            /// <summary>
            /// Операция установки значения поля состояния.
            /// </summary>
            protected readonly Action<TBaseState, TUnderlyingValue> m_set;

            /// <inheritdoc/>
            public abstract void Write(IRawWriter writer, TBaseState state);

            /// <inheritdoc/>
            public abstract void Read(IFastRawReader reader, TBaseState state);

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="property">Свойство состояния.</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected FieldTlvSerializerAsEnum(PropertyInfo property)
            {
                // FieldTlvSerializerAsEnum keeps its accessors typed by the underlying integer, so
                // subclasses write plain numbers and never see the enum type.
                if (property is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(property));
                }

                // TValue is constrained only to struct; that it is an enum is checked by
                // BuildFieldSerializers, not here.
                if (property.PropertyType != typeof(TValue))
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(
                        nameof(property),
                        property.PropertyType.AssemblyQualifiedName,
                        $"Ожидается тип '{typeof(TValue).AssemblyQualifiedName}'.");
                }
                
                ParameterExpression stateParameter =
                    Expression.Parameter(typeof(TBaseState), "state");
                // The value parameter has the underlying type; the setter converts it to the enum
                // before assigning.
                ParameterExpression valueParameter =
                    Expression.Parameter(typeof(TUnderlyingValue), "value");
                
                if (typeof(TActualState) == typeof(TBaseState))
                {
                    // The getter converts enum to integer, so Color.Blue = 3 on a Byte-backed enum
                    // yields the byte 3.
                    m_get = Expression
                        .Lambda<Func<TBaseState, TUnderlyingValue>>(
                            Expression.Convert(Expression.Property(stateParameter, property), typeof(TUnderlyingValue)),
                            new List<ParameterExpression> { stateParameter })
                        .Compile();
                    // Expression.Convert from an integer to an enum performs no membership check.
                    // Reading 9 for a Color with no member 9 stores (Color)9.
                    m_set = Expression
                        .Lambda<Action<TBaseState, TUnderlyingValue>>(
                            Expression.Assign(
                                Expression.Property(stateParameter, property),
                                Expression.Convert(valueParameter, typeof(TValue))
                            ),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
                else
                {
                    // In the subclass case there are two conversions: state to TActualState, then
                    // member value to TUnderlyingValue.
                    m_get = Expression
                        .Lambda<Func<TBaseState, TUnderlyingValue>>(
                            Expression.Convert(
                                Expression.Property(
                                    Expression.Convert(stateParameter, typeof(TActualState)),
                                    property),
                                typeof(TUnderlyingValue)),
                            new List<ParameterExpression> { stateParameter })
                        .Compile();
                    m_set = Expression
                        .Lambda<Action<TBaseState, TUnderlyingValue>>(
                            Expression.Assign(
                                Expression.Property(
                                    Expression.Convert(stateParameter, typeof(TActualState)),
                                    property),
                                Expression.Convert(valueParameter, typeof(TValue))
                            ),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
            }
            
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected FieldTlvSerializerAsEnum(FieldInfo field)
            {
                // The field constructor applies the same validation and conversions as the
                // property constructor.
                if (field is null)
                {
                    ThrowsHelper.ThrowArgumentNullException(nameof(field));
                }

                if (field.FieldType != typeof(TValue))
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(
                        nameof(field),
                        field.FieldType.AssemblyQualifiedName,
                        $"Ожидается тип '{typeof(TValue).AssemblyQualifiedName}'.");
                }
                
                ParameterExpression stateParameter =
                    Expression.Parameter(typeof(TBaseState), "state");
                ParameterExpression valueParameter =
                    Expression.Parameter(typeof(TUnderlyingValue), "value");
                
                // The identity case reads and writes the field directly, still converting between
                // enum and underlying type.
                if (typeof(TActualState) == typeof(TBaseState))
                {
                    m_get = Expression
                        .Lambda<Func<TBaseState, TUnderlyingValue>>(
                            Expression.Convert(Expression.Field(stateParameter, field), typeof(TUnderlyingValue)),
                            new List<ParameterExpression> { stateParameter })
                        .Compile();
                    // Init-only enum fields are refused by Expression.Assign at construction, as
                    // with plain fields.
                    m_set = Expression
                        .Lambda<Action<TBaseState, TUnderlyingValue>>(
                            Expression.Assign(
                                Expression.Field(stateParameter, field),
                                Expression.Convert(valueParameter, typeof(TValue))
                            ),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
                else
                {
                    // The subclass case casts the state and converts the field value to the
                    // underlying type for writing.
                    m_get = Expression
                        .Lambda<Func<TBaseState, TUnderlyingValue>>(
                            Expression.Convert(
                                Expression.Field(
                                    Expression.Convert(stateParameter, typeof(TActualState)),
                                    field),
                                typeof(TUnderlyingValue)),
                            new List<ParameterExpression> { stateParameter })
                        .Compile();
                    m_set = Expression
                        .Lambda<Action<TBaseState, TUnderlyingValue>>(
                            Expression.Assign(
                                Expression.Field(
                                    Expression.Convert(stateParameter, typeof(TActualState)),
                                    field),
                                Expression.Convert(valueParameter, typeof(TValue))
                            ),
                            stateParameter,
                            valueParameter)
                        .Compile();
                }
            }
            
            /// <inheritdoc/>
            public Boolean Required => true;

            /// <inheritdoc/>
            public Boolean CanWriter(TBaseState state)
            {
                // Like the plain base class, enum serializers are always written and always
                // required on read.
                return true;
            }
        }

        /// <summary>
        /// Сериализатор для перечисления, которое представлено типом byte.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TValue">Тип значения поля.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsEnumOfByte<TActualState, TValue, TBaseState>
            :FieldTlvSerializerAsEnum<TActualState, TValue, Byte, TBaseState>
            where TValue: struct
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsEnumOfByte(PropertyInfo property)
                :base(property)
            {
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsEnumOfByte(FieldInfo field)
                : base(field)
            {
            }

            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // The getter has already converted the enum to Byte, so exactly one byte is
                // written.
                Byte value = m_get(state);
                writer.WriteByte(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // The byte read is converted back to the enum by the compiled setter.
                Byte value = reader.ReadByte();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечисления, которое представлено типом sbyte.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TValue">Тип значения поля.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsEnumOfSByte<TActualState, TValue, TBaseState>
            :FieldTlvSerializerAsEnum<TActualState, TValue, SByte, TBaseState>
            where TValue: struct
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsEnumOfSByte(PropertyInfo property)
                :base(property)
            {
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsEnumOfSByte(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // Signed one-byte enum value, written as is.
                SByte value = m_get(state);
                writer.WriteSByte(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // The signed byte is read and converted back, so -1 becomes the enum member with
                // value -1.
                SByte value = reader.ReadSByte();
                m_set(state, value);
            }
        }
        
        /// <summary>
        /// Сериализатор для перечисления, которое представлено типом Int16.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TValue">Тип значения поля.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsEnumOfInt16<TActualState, TValue, TBaseState>
            :FieldTlvSerializerAsEnum<TActualState, TValue, Int16, TBaseState>
            where TValue: struct
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsEnumOfInt16(PropertyInfo property)
                :base(property)
            {
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsEnumOfInt16(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // The Int16 underlying value is written at the writer's fixed two-byte width.
                Int16 value = m_get(state);
                writer.WriteInt16(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // The reader must consume the same two bytes the writer produced for this field.
                Int16 value = reader.ReadInt16();
                m_set(state, value);
            }
        }

        
        /// <summary>
        /// Сериализатор для перечисления, которое представлено типом UInt16.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TValue">Тип значения поля.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsEnumOfUInt16<TActualState, TValue, TBaseState>
            :FieldTlvSerializerAsEnum<TActualState, TValue, UInt16, TBaseState>
            where TValue: struct
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsEnumOfUInt16(PropertyInfo property)
                :base(property)
            {
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsEnumOfUInt16(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // Unsigned 16-bit underlying value, written fixed-width.
                UInt16 value = m_get(state);
                writer.WriteUInt16(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // The read value is turned back into the enum by the setter's conversion.
                UInt16 value = reader.ReadUInt16();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечисления, которое представлено типом Int32.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TValue">Тип значения поля.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsEnumOfInt32<TActualState, TValue, TBaseState>
            :FieldTlvSerializerAsEnum<TActualState, TValue, Int32, TBaseState>
            where TValue: struct
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsEnumOfInt32(PropertyInfo property)
                :base(property)
            {
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsEnumOfInt32(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // Default-backed enums take four bytes each in this form.
                Int32 value = m_get(state);
                writer.WriteInt32(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // The four-byte value is read and converted to the enum without a range check.
                Int32 value = reader.ReadInt32();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечисления, которое представлено типом UInt32.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TValue">Тип значения поля.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsEnumOfUInt32<TActualState, TValue, TBaseState>
            :FieldTlvSerializerAsEnum<TActualState, TValue, UInt32, TBaseState>
            where TValue: struct
        {
            /// <summary>
            /// Set once from the attribute. Writer and reader must use the same flag, because the
            /// bytes carry no marker of which encoding was chosen.
            /// </summary>
            private readonly Boolean m_useLeb128;

            /// <inheritdoc/>
            public FieldTlvSerializerAsEnumOfUInt32(PropertyInfo property, Boolean useLeb128)
                :base(property)
            {
                m_useLeb128 = useLeb128;
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            /// <param name="useLeb128">Признак необходимости использования кодирования LEB128.</param>
            public FieldTlvSerializerAsEnumOfUInt32(FieldInfo field, Boolean useLeb128)
                : base(field)
            {
                m_useLeb128 = useLeb128;
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                UInt32 value = m_get(state);

                if (m_useLeb128)
                {
                    // LEB128 stores 7 bits per byte with a continuation bit. 300 becomes AC 02,
                    // two bytes instead of four; values below 128 take one byte, and the largest
                    // UInt32 values take five.
                    writer.WriteLeb128UInt32(value);   
                }
                else
                {
                    writer.WriteUInt32(value);
                }
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Mirrors Write: the same flag selects the matching decoder, so each side reads
                // what the other wrote.
                if (m_useLeb128)
                {
                    UInt32 value = reader.ReadLeb128UInt32();
                    m_set(state, value);
                }
                else
                {
                    UInt32 value = reader.ReadUInt32();
                    m_set(state, value);
                }
            }
        }

        /// <summary>
        /// Сериализатор для перечисления, которое представлено типом Int64.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TValue">Тип значения поля.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsEnumOfInt64<TActualState, TValue, TBaseState>
            :FieldTlvSerializerAsEnum<TActualState, TValue, Int64, TBaseState>
            where TValue: struct
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsEnumOfInt64(PropertyInfo property)
                :base(property)
            {
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsEnumOfInt64(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                Int64 value = m_get(state);
                writer.WriteInt64(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                Int64 value = reader.ReadInt64();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для перечисления, которое представлено типом UInt64.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TValue">Тип значения поля.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsEnumOfUInt64<TActualState, TValue, TBaseState>
            :FieldTlvSerializerAsEnum<TActualState, TValue, UInt64, TBaseState>
            where TValue: struct
        {
            /// <summary>
            /// Same role as the UInt32 enum flag: fixed when the serializer is built and shared by
            /// both directions.
            /// </summary>
            private readonly Boolean m_useLeb128;

            /// <inheritdoc/>
            public FieldTlvSerializerAsEnumOfUInt64(PropertyInfo property, Boolean useLeb128)
                :base(property)
            {
                m_useLeb128 = useLeb128;
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            /// <param name="useLeb128">Признак необходимости использования кодирования LEB128.</param>
            public FieldTlvSerializerAsEnumOfUInt64(FieldInfo field, Boolean useLeb128)
                : base(field)
            {
                m_useLeb128 = useLeb128;
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                UInt64 value = m_get(state);

                if (m_useLeb128)
                {
                    // In LEB128 a UInt64 needs up to ten bytes for the largest values, but only
                    // one for values below 128.
                    writer.WriteLeb128UInt64(value);   
                }
                else
                {
                    writer.WriteUInt64(value);
                }
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // The branch must match Write exactly; reading fixed-width bytes that were written
                // as LEB128 would give a wrong value.
                if (m_useLeb128)
                {
                    UInt64 value = reader.ReadLeb128UInt64();
                    m_set(state, value);
                }
                else
                {
                    UInt64 value = reader.ReadUInt64();
                    m_set(state, value);
                }
            }
        }

        /// <summary>
        /// Сериализатор для для типа UInt64.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsUInt64<TActualState, TBaseState>
            :FieldTlvSerializer<TActualState, UInt64, TBaseState>
        {
            /// <summary>
            /// Taken from the attribute's UseLeb128 through the factory, and not changed after
            /// construction.
            /// </summary>
            private readonly Boolean m_useLeb128;
            
            /// <inheritdoc/>
            public FieldTlvSerializerAsUInt64(PropertyInfo property, Boolean useLeb128)
                :base(property)
            {
                m_useLeb128 = useLeb128;
            }
            
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            /// <param name="useLeb128">Признак необходимости использования кодирования LEB128.</param>
            public FieldTlvSerializerAsUInt64(FieldInfo field, Boolean useLeb128)
                : base(field)
            {
                m_useLeb128 = useLeb128;
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // With the flag, 5 is written as one byte; without it, always eight bytes.
                UInt64 value = m_get(state);

                if (m_useLeb128)
                {
                    writer.WriteLeb128UInt64(value);   
                }
                else
                {
                    writer.WriteUInt64(value);
                }
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // The decoder is chosen by the same flag that chose the encoder.
                if (m_useLeb128)
                {
                    UInt64 value = reader.ReadLeb128UInt64();
                    m_set(state, value);
                }
                else
                {
                    UInt64 value = reader.ReadUInt64();
                    m_set(state, value);
                }
            }
        }
        
        /// <summary>
        /// Сериализатор для для типа Int64.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsInt64<TActualState, TBaseState>
            :FieldTlvSerializer<TActualState, Int64, TBaseState>
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsInt64(PropertyInfo property)
                :base(property)
            {
            }
            
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsInt64(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // Fixed-width signed 64-bit write; Int64 has no variable-length choice in this
                // class.
                Int64 value = m_get(state);
                writer.WriteInt64(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Reads exactly the width written above and assigns it through the compiled
                // setter.
                Int64 value = reader.ReadInt64();
                m_set(state, value);
            }
        }
        
        /// <summary>
        /// Сериализатор для для типа UInt32.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsUInt32<TActualState, TBaseState>
            :FieldTlvSerializer<TActualState, UInt32, TBaseState>
        {
            /// <summary>
            /// Set by the UInt32 factory entries, which are the only ones besides UInt64 that pass
            /// the flag.
            /// </summary>
            private readonly Boolean m_useLeb128;
            
            /// <inheritdoc/>
            public FieldTlvSerializerAsUInt32(PropertyInfo property, Boolean useLeb128)
                :base(property)
            {
                m_useLeb128 = useLeb128;
            }
            
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            /// <param name="useLeb128">Признак необходимости использования кодирования LEB128.</param>
            public FieldTlvSerializerAsUInt32(FieldInfo field, Boolean useLeb128)
                : base(field)
            {
                m_useLeb128 = useLeb128;
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // With the flag, 300 takes two bytes (AC 02); without it, always four.
                UInt32 value = m_get(state);

                if (m_useLeb128)
                {
                    writer.WriteLeb128UInt32(value);   
                }
                else
                {
                    writer.WriteUInt32(value);
                }
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // The flag set at construction picks LEB128 or fixed-width decoding, symmetric
                // with Write.
                if (m_useLeb128)
                {
                    UInt32 value = reader.ReadLeb128UInt32();
                    m_set(state, value);
                }
                else
                {
                    UInt32 value = reader.ReadUInt32();
                    m_set(state, value);
                }
            }
        }
        
        /// <summary>
        /// Сериализатор для для типа Int32.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsInt32<TActualState, TBaseState>
            :FieldTlvSerializer<TActualState, Int32, TBaseState>
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsInt32(PropertyInfo property)
                :base(property)
            {
            }
            
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsInt32(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // Plain Int32 members are always four bytes.
                Int32 value = m_get(state);
                writer.WriteInt32(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Read back and assigned; negative values are preserved by the signed read.
                Int32 value = reader.ReadInt32();
                m_set(state, value);
            }
        }
        
        /// <summary>
        /// Сериализатор для для типа UInt16.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsUInt16<TActualState, TBaseState>
            :FieldTlvSerializer<TActualState, UInt16, TBaseState>
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsUInt16(PropertyInfo property)
                :base(property)
            {
            }
            
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsUInt16(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // Unsigned 16-bit member, fixed two bytes.
                UInt16 value = m_get(state);
                writer.WriteUInt16(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // The two-byte value is assigned directly, with no conversion, since TValue is
                // UInt16.
                UInt16 value = reader.ReadUInt16();
                m_set(state, value);
            }
        }
        
        /// <summary>
        /// Сериализатор для для типа Int16.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsInt16<TActualState, TBaseState>
            :FieldTlvSerializer<TActualState, Int16, TBaseState>
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsInt16(PropertyInfo property)
                :base(property)
            {
            }
            
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsInt16(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // Signed 16-bit member, fixed two bytes.
                Int16 value = m_get(state);
                writer.WriteInt16(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Read back with the signed method matching the write.
                Int16 value = reader.ReadInt16();
                m_set(state, value);
            }
        }
        
        /// <summary>
        /// Сериализатор для для типа SByte.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsSByte<TActualState, TBaseState>
            :FieldTlvSerializer<TActualState, SByte, TBaseState>
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsSByte(PropertyInfo property)
                :base(property)
            {
            }
            
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsSByte(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // Signed one-byte member written as is.
                SByte value = m_get(state);
                writer.WriteSByte(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Read with the signed byte method so the value matches what was written.
                SByte value = reader.ReadSByte();
                m_set(state, value);
            }
        }

        /// <summary>
        /// Сериализатор для для типа byte.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsByte<TActualState, TBaseState>
            :FieldTlvSerializer<TActualState, Byte, TBaseState>
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsByte(PropertyInfo property)
                :base(property)
            {
            }
            
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsByte(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // Single-byte member; the value record is one byte plus its prefix.
                Byte value = m_get(state);
                writer.WriteByte(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // One byte read and assigned through the compiled setter.
                Byte value = reader.ReadByte();
                m_set(state, value);
            }
        }
        
        
        /// <summary>
        /// Сериализатор для для типа DateTimeOffset.
        /// </summary>
        /// <typeparam name="TActualState">Актуальный тип состояния.</typeparam>
        /// <typeparam name="TBaseState">Упрощёный тип состояния.</typeparam>
        public class FieldTlvSerializerAsDateTimeOffset<TActualState, TBaseState>
            :FieldTlvSerializer<TActualState, DateTimeOffset, TBaseState>
        {
            /// <inheritdoc/>
            public FieldTlvSerializerAsDateTimeOffset(PropertyInfo property)
                :base(property)
            {
            }
            
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="field">Ссылка на поле состояния.</param>
            public FieldTlvSerializerAsDateTimeOffset(FieldInfo field)
                : base(field)
            {
            }
            
            /// <inheritdoc/>
            public override void Write(IRawWriter writer, TBaseState state)
            {
                // Written with the writer's UTC date-time routine; the exact encoding belongs to
                // that method.
                DateTimeOffset value = m_get(state);
                writer.WriteUtcDateTime(value);
            }
            
            /// <inheritdoc/>
            public override void Read(IFastRawReader reader, TBaseState state)
            {
                // Read with the matching UTC date-time routine. These two calls must stay paired,
                // because the field's bytes are only meaningful to that reader.
                DateTimeOffset value = reader.ReadUtcDateTime();
                m_set(state, value);
            }
        }
        #endregion
    }
}
