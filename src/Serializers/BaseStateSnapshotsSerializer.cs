/*
 * Encodes state snapshot events into self-checking byte blocks and decodes them again. Derived
 * classes supply the encoding of identities and states through four abstract hooks. WriteEvent and
 * ReadEvent handle a single event: a header of schema id, format version and a reserved byte, then
 * the event record, then a SHA-256 hash of everything before it. Write turns one event collection
 * into two blocks. The main block holds full records, and the view block holds lighter records
 * plus creation and modification dates; each block is compressed and hashed separately. The two
 * Read overloads decode those blocks. Every path dispatches through the static Writers and Readers
 * tables, so a layout change must be made to a writer and its matching reader together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using SydeVia.Wattle3.Containers;
using SydeVia.Wattle3.Primitives;
using SydeVia.Wattle3.RawDocuments;
using SydeVia.Wattle3.Utils;

#pragma warning disable S4136

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    /// <summary>
    /// Базовый класс сериализаторов снимков состояния представления.
    /// </summary>
    public abstract class BaseStateSnapshotsSerializer<TIdentity, TState> : IStateSnapshotsSerializer
        where TIdentity : IEquatable<TIdentity>
    {
        /// <summary>
        /// Set once in the constructor and used only by WriteCompressedBytes. Reading ignores it
        /// and takes the compressor from the byte stored in the data, so a block compressed with
        /// BZip2 still reads on a serializer configured for GZip.
        /// </summary>
        private readonly StateSnapshotCompressorType m_compressorType;
        /// <summary>
        /// Passed unchanged to the chosen compressor's Compress call; nothing here checks its
        /// range.
        /// </summary>
        private readonly int m_compressorLevel;

        /// <summary>
        /// Зарезервированное значение 8 байт.
        /// </summary>
        public static readonly ulong ReservedUInt64 = 0UL;

        /// <summary>
        /// Зарезервированное значение 1 байт.
        /// </summary>
        public static readonly byte ReservedByte = 0;

        /// <summary>
        /// Код типа события удаления состояния представления.
        /// </summary>
        public static readonly byte EventAsDelete = 1;
        
        /// <summary>
        /// Код типа события изменения состояния представления.
        /// </summary>
        public static readonly byte EventAsState = 2;

        /// <summary>
        /// Two writers per event type. EventWriter writes the full record, including the Int64
        /// Identity, and is used for single events and the main batch stream. ViewStateEventWriter
        /// leaves that Identity out and is used for the lighter view stream. The field order in each
        /// writer must match the reader under the same code in Readers.
        /// </summary>
        private static readonly IDictionary<Type, (Action<BaseStateSnapshotsSerializer<TIdentity, TState>, IRawWriter, IRawWriter, IStateSnapshotEvent> EventWriter, Action<BaseStateSnapshotsSerializer<TIdentity, TState>, IRawWriter, IRawWriter, IStateSnapshotEvent> ViewStateEventWriter)> Writers =
            new Dictionary<Type, (Action<BaseStateSnapshotsSerializer<TIdentity, TState>, IRawWriter, IRawWriter, IStateSnapshotEvent> EventWriter, Action<BaseStateSnapshotsSerializer<TIdentity, TState>, IRawWriter, IRawWriter, IStateSnapshotEvent> ViewStateEventWriter)>
            {
                {
                    // Lookup uses the exact runtime type from GetType(), so an instance of a class
                    // derived from this event type finds no entry and the write throws. The main
                    // delete layout is code 1, Revision, ExpirationDate, Int64 Identity, view
                    // identity.
                    typeof(StateSnapshotEventAsDelete<TIdentity>),
                    (
                        (serializer, writer, _, instance) =>
                        {
                            // The cast matches the key this entry is stored under. Delete records
                            // never use the third argument, the field writer.
                            var e = (StateSnapshotEventAsDelete<TIdentity>)instance;

                            // The type code goes first so that every reader can choose its decoder
                            // from Readers before it reads any other field.
                            writer.WriteByte(EventAsDelete);
                            writer.WriteInt64(e.Revision);
                            writer.WriteUtcDateTime(e.ExpirationDate);
                            writer.WriteInt64(e.Identity);
                            
                            // The event instance is passed along so that the derived encoding can
                            // depend on the event kind as well as on the identity.
                            serializer.DoWriteIdentity(writer, e.ViewIdentity, instance);
                        },
                        (serializer, writer, _, instance) =>
                        {
                            var e = (StateSnapshotEventAsDelete<TIdentity>)instance;

                            // The view delete layout is the same as the main one without the Int64
                            // Identity: code 1, Revision, ExpirationDate, view identity.
                            writer.WriteByte(EventAsDelete);
                            writer.WriteInt64(e.Revision);
                            writer.WriteUtcDateTime(e.ExpirationDate);
                            
                            serializer.DoWriteIdentity(writer, e.ViewIdentity, instance);
                        }
                    )
                },
                {
                    // State records carry no ExpirationDate, so the two kinds already differ right
                    // after Revision. The main state layout is code 2, Revision, Int64 Identity,
                    // view identity, state.
                    typeof(StateSnapshotEventAsState<TIdentity, TState>),
                    (
                        (serializer, writer, fieldWriter, instance) =>
                        {
                            var e = (StateSnapshotEventAsState<TIdentity, TState>)instance;

                            writer.WriteByte(EventAsState);
                            writer.WriteInt64(e.Revision);
                            writer.WriteInt64(e.Identity);
                            
                            serializer.DoWriteIdentity(writer, e.ViewIdentity, instance);
                            // State is written after the identity because the reader needs the
                            // decoded view identity and its context before it can call
                            // DoReadState. Both writers go to the override, which decides what, if
                            // anything, goes into fieldWriter.
                            serializer.DoWriteState(writer, fieldWriter, e.State);
                        },
                        (serializer, writer, fieldWriter, instance) =>
                        {
                            var e = (StateSnapshotEventAsState<TIdentity, TState>)instance;

                            // The view state layout is code 2, Revision, view identity, state,
                            // with no Int64 Identity.
                            writer.WriteByte(EventAsState);
                            writer.WriteInt64(e.Revision);
                            
                            serializer.DoWriteIdentity(writer, e.ViewIdentity, instance);
                            serializer.DoWriteState(writer, fieldWriter, e.State);
                        }
                    )
                }
            };

        /// <summary>
        /// Keyed by the type code byte written first in each record. EventReader decodes the full
        /// layout from EventWriter. ViewStateEventReader decodes the shorter layout from
        /// ViewStateEventWriter. Pairing a reader with the wrong layout shifts every field after
        /// Revision.
        /// </summary>
        private static readonly IDictionary<byte, (Func<BaseStateSnapshotsSerializer<TIdentity, TState>, IFastRawReader, IStateSnapshotEvent> EventReader, Func<BaseStateSnapshotsSerializer<TIdentity, TState>, IFastRawReader, BaseViewStateSnapshotEvent<TIdentity>> ViewStateEventReader)> Readers =
            new Dictionary<byte, (Func<BaseStateSnapshotsSerializer<TIdentity, TState>, IFastRawReader, IStateSnapshotEvent> EventReader, Func<BaseStateSnapshotsSerializer<TIdentity, TState>, IFastRawReader, BaseViewStateSnapshotEvent<TIdentity>> ViewStateEventReader)>
            {
                {
                    // Each reader starts at Revision because the caller has already consumed the
                    // type code byte to select this entry.
                    EventAsDelete,
                    (
                        (serializer, reader) =>
                        {
                            var revision = reader.ReadInt64();
                            var expirationDate = reader.ReadUtcDateTime();
                            var identity = reader.ReadInt64();
                            // The identity context is discarded here because a delete has no state
                            // to decode with it.
                            serializer.DoReadIdentity(reader, out var viewIdentity, out _);

                            return new StateSnapshotEventAsDelete<TIdentity>(
                                revision,
                                identity,
                                viewIdentity,
                                expirationDate
                            );
                        },
                        (serializer, reader) =>
                        {
                            var revision = reader.ReadInt64();
                            var expirationDate = reader.ReadUtcDateTime();
                            // With no Int64 Identity read here, this decoder stays aligned only
                            // with bytes produced by ViewStateEventWriter.
                            serializer.DoReadIdentity(reader, out var viewIdentity, out _);

                            return new ViewStateSnapshotEventAsDelete<TIdentity>(
                                revision,
                                viewIdentity,
                                expirationDate
                            );
                        }
                    )
                },
                {
                    EventAsState,
                    (
                        (serializer, reader) =>
                        {
                            var revision = reader.ReadInt64();
                            var identity = reader.ReadInt64();
                            // The context filled here goes straight to DoReadState and is the only
                            // link between the two read hooks.
                            serializer.DoReadIdentity(reader, out var viewIdentity, out var identityContext);
                            var state = serializer.DoReadState(reader, viewIdentity, identityContext);

                            return new StateSnapshotEventAsState<TIdentity, TState>(
                                revision,
                                identity,
                                viewIdentity,
                                state
                            );
                        },
                        (serializer, reader) =>
                        {
                            var revision = reader.ReadInt64();
                            serializer.DoReadIdentity(reader, out var viewIdentity, out var identityContext);
                            // Same order as the full decoder minus the Int64 Identity, so a
                            // derived DoReadState sees identical arguments in both streams.
                            var state = serializer.DoReadState(reader, viewIdentity, identityContext);

                            return new ViewStateSnapshotEventAsState<TIdentity, TState>(
                                revision,
                                viewIdentity,
                                state
                            );
                        }
                    )
                },
            };

        /// <summary>
        /// Written into every header and compared for exact equality on every read; data with any
        /// other schema id is rejected.
        /// </summary>
        private readonly Guid m_schemaId;

        /// <inheritdoc />
        public Guid SchemaId
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_schemaId;
        }

        /// <summary>
        /// Like the schema id, this must equal the byte in the data exactly; there is no range of
        /// accepted versions.
        /// </summary>
        private readonly byte m_formatVersion;

        /// <inheritdoc />
        public byte FormatVersion
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_formatVersion;
        }

        /// <summary>
        /// Создает объект <see cref="BaseStateSnapshotsSerializer{TIdentity, TState}"/>.
        /// </summary>
        /// <param name="schemaId">Идентификатор схемы данных.</param>
        /// <param name="formatVersion">Формат версии данных.</param>
        /// <param name="compressorType">Тип компрессора данных.</param>
        /// <param name="compressorLevel">Уровень компрессора данных.</param>
        protected BaseStateSnapshotsSerializer(Guid schemaId, byte formatVersion, StateSnapshotCompressorType compressorType, int compressorLevel)
        {
            // The compressor settings are not validated here. An unknown type fails only when
            // Write reaches WriteCompressedBytes, and WriteEvent never compresses.
            m_compressorType = compressorType;
            m_compressorLevel = compressorLevel;

            m_schemaId = schemaId;
            m_formatVersion = formatVersion;
        }

        /// <summary>
        /// Записывает идентификатор представления.
        /// </summary>
        /// <param name="writer">Писатель данных.</param>
        /// <param name="identity">Идентификатор представления.</param>
        /// <param name="event">Событие снимка.</param>
        protected abstract void DoWriteIdentity(IRawWriter writer, TIdentity identity, IStateSnapshotEvent @event);

        /// <summary>
        /// Записывает состояние представления.
        /// </summary>
        /// <param name="writer">Писатель данных.</param>
        /// <param name="fieldWriter">Писатель полей.</param>
        /// <param name="state">Состояние представления.</param>
        protected abstract void DoWriteState(IRawWriter writer, IRawWriter fieldWriter, TState state);

        /// <summary>
        /// Читает идентификатор представления.
        /// </summary>
        /// <param name="reader">Читатель данных.</param>
        /// <param name="identity">Идентификатор представления.</param>
        /// <param name="identityContext">Контекст идентификатора.</param>
        protected abstract void DoReadIdentity(IFastRawReader reader, out TIdentity identity, out object identityContext);

        /// <summary>
        /// Читает состояние представления.
        /// </summary>
        /// <param name="reader">Читатель данных.</param>
        /// <param name="identity">Идентификатор представления.</param>
        /// <param name="identityContext">Контекст идентификатора.</param>
        /// <returns>Состояние представления.</returns>
        protected abstract TState DoReadState(IFastRawReader reader, TIdentity identity, object identityContext);

        /// <summary>
        /// Записывает в данные событие <paramref name="event"/>.
        /// </summary>
        /// <param name="event">Событие снимка.</param>
        /// <returns>Закодированное событие.</returns>
        /// <exception cref="ArgumentNullException">В качестве параметра передается null.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public FastBytes WriteEvent(IStateSnapshotEvent @event)
        {
            // ThrowsHelper is relied on to throw, so that the code below never sees a null event.
            if (@event == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(@event));
            }

            using (var writer = new RawWriter())
            {
                // The block is opened before any byte is written, and its bytes are what the
                // trailing hash covers, so the hash protects the header as well as the record.
                var dataBlock = writer.OpenDataBlock();

                writer.WriteGuid(SchemaId);
                writer.WriteByte(FormatVersion);
                // Always written as zero. ReadEvent reads this byte back without checking its
                // value.
                writer.WriteByte(ReservedByte);

                // The type is resolved before any record bytes are written, and an unknown type
                // throws with its assembly-qualified name.
                if (!Writers.TryGetValue(@event.GetType(), out var writeFunc))
                {
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестный тип события '{@event.GetType().AssemblyQualifiedName}'.");
                }

                // Only writer's bytes are returned, so whatever a state encoding needs for single
                // events must end up in writer.
                using (var fieldWriter = new RawWriter())
                {
                    // The full EventWriter layout is used because ReadEvent decodes with
                    // EventReader.
                    writeFunc.EventWriter(this, writer, fieldWriter, @event);

                    using (var sha256 = SHA256.Create())
                    {
                        var blockBytes = dataBlock.ToBytes();
                        // The hash is appended after the block, making the final layout header,
                        // record, hash. ReadEvent checks it by hashing all but the last
                        // HashCodeSha256.Size bytes.
                        var hash = sha256.ComputeHash(blockBytes.Buffer, blockBytes.Index, blockBytes.Length);
                        writer.WriteBytes(hash, 0, hash.Length);
                    }

                    return writer.ToBytes();
                }
            }
        }

        /// <summary>
        /// Извлекает из данных событие снимка.
        /// </summary>
        /// <param name="data">Данные, содержащие событие.</param>
        /// <returns>Событие снимка.</returns>
        /// <exception cref="ArgumentNullException">В качестве параметра передается null.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IStateSnapshotEvent ReadEvent(byte[] data)
        {
            if (data == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(data));
            }

            // Anything shorter than the hash trailer is rejected. An array exactly that long
            // passes, and its hash then covers zero bytes.
            if (data.Length < HashCodeSha256.Size)
            {
                ThrowsHelper.ThrowInvalidOperationException("Размер данных слишком мал.");
            }

            using (var sha256 = SHA256.Create())
            {
                // For example, with a 90-byte array and a hash size of 32, bytes 0 to 57 are
                // hashed and compared with bytes 58 to 89, and the first mismatching byte throws.
                var hashIndex = data.Length - HashCodeSha256.Size;
                var dataHash = sha256.ComputeHash(data, 0, hashIndex);

                for (var i = 0; i < HashCodeSha256.Size; i++)
                {
                    if (data[hashIndex + i] != dataHash[i])
                    {
                        ThrowsHelper.ThrowInvalidOperationException("Данные повреждены.");
                    }
                }
            }

            // The reader stops before the trailer, so record decoders cannot run into the hash
            // bytes.
            using (var reader = new FastRawReader(data, 0, data.Length - HashCodeSha256.Size))
            {
                var schemaId = reader.ReadGuid();

                if (schemaId != SchemaId)
                {
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестная схема '{schemaId}' данных. Ожидается схема '{SchemaId}'.");
                }

                var formatVersion = reader.ReadByte();

                if (formatVersion != FormatVersion)
                {
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестная версия '{formatVersion}' данных. Ожидается версия '{FormatVersion}'.");
                }

                // The reserved byte is read only to move past it.
                var reserved = reader.ReadByte();
                // The single-event header is followed directly by the type code, which selects the
                // full EventReader to match EventWriter.
                var eventType = reader.ReadByte();

                if (!Readers.TryGetValue(eventType, out var readers))
                {
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестный код '{eventType}' типа события.");
                }

                return readers.EventReader(this, reader);
            }
        }

        /// <summary>
        /// Output format: one compressor type byte, then the compressed bytes as an array with an
        /// Int32 size. ReadCompressedBytes reads the same two items in the same order.
        /// </summary>
        private void WriteCompressedBytes(RawWriter writer, FastBytes bytes)
        {
            byte[] data;

            switch (m_compressorType)
            {
                case StateSnapshotCompressorType.BZip2:
                    data = CompressorBZip2.Compress(bytes, m_compressorLevel);
                    break;
                case StateSnapshotCompressorType.GZip:
                    data = CompressorGZip.Compress(bytes, m_compressorLevel);
                    break;
                default:
                    // The type byte is written only after compression succeeds, so an unknown type
                    // leaves nothing in writer.
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестный тип компрессора '{m_compressorType}' данных");
                    return;
            }

            // The enum value is stored as a single byte, and ReadCompressedBytes casts that byte
            // back to select the decompressor.
            writer.WriteByte((byte)m_compressorType);
            writer.WriteArray(data, 0, data.Length, SizeCapacity.Int32);
        }

        /// <summary>
        /// Записывает в данные последовательности событий <paramref name="events"/> и заголовок <paramref name="viewHeader"/>.
        /// </summary>
        /// <param name="events">Последовательности событий снимка.</param>
        /// <param name="viewHeader">Заголовок представления.</param>
        /// <returns>Закодированные данные.</returns>
        /// <exception cref="ArgumentNullException">В качестве параметра передается null.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public StateSnapshotData Write(IReadOnlyCollection<IStateSnapshotEvent> events, StateSnapshotViewHeader viewHeader)
        {
            if (events == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(events));
            }

            if (viewHeader == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(viewHeader));
            }

            // Two outputs are built side by side: writer becomes Data and fieldWriter becomes
            // View. Each has its own data block and its own hash, so either one can be checked and
            // read without the other.
            var data = new StateSnapshotData();
            using (var writer = new RawWriter())
            {

                var dataBlock = writer.OpenDataBlock();

                using (var fieldWriter = new RawWriter())
                {
                    var fieldBlock = fieldWriter.OpenDataBlock();
                    writer.WriteGuid(SchemaId);
                    fieldWriter.WriteGuid(SchemaId);
                    writer.WriteByte(FormatVersion);
                    fieldWriter.WriteByte(FormatVersion);

                    // This header reserves eight bytes, while WriteEvent reserves one, so
                    // single-event data and batch data cannot be read with each other's methods.
                    writer.WriteUInt64(ReservedUInt64);
                    fieldWriter.WriteUInt64(ReservedUInt64);

                    // The readers loop exactly this many times. For three events, three records
                    // are written and the read loop runs for i = 0, 1, 2.
                    writer.WriteInt32(events.Count);
                    fieldWriter.WriteInt32(events.Count);
                    writer.WriteInt64(viewHeader.Id);
                    fieldWriter.WriteInt64(viewHeader.Id);
                    writer.WriteInt64(viewHeader.Version);
                    fieldWriter.WriteInt64(viewHeader.Version);
                    // The dates exist only in the view header. The header-returning Read overload
                    // reads them, while Read(byte[]) does not, so that overload fits Data and the
                    // other fits View.
                    fieldWriter.WriteUtcDateTime(viewHeader.CreateDate);
                    fieldWriter.WriteUtcDateTime(viewHeader.ModificationDate);

                    // These hold the uncompressed record streams. binaryFieldWriter is passed to
                    // the state hooks as the field writer.
                    using (var binaryEventWriter = new RawWriter())
                    using (var binaryFieldWriter = new RawWriter())
                    {
                        // The first pass writes full records, including the Int64 Identity, for
                        // the main block.
                        foreach (var @event in events)
                        {
                            if (!Writers.TryGetValue(@event.GetType(), out var writeFunc))
                            {
                                ThrowsHelper.ThrowInvalidOperationException($"Неизвестный тип события '{@event.GetType().AssemblyQualifiedName}'.");
                            }

                            writeFunc.EventWriter(this, binaryEventWriter, binaryFieldWriter, @event);
                        }

                        var binaryData = binaryEventWriter.ToBytes();
                        // The main stream is compressed into writer, right after the header
                        // fields.
                        WriteCompressedBytes(writer, binaryData);

                        // events is enumerated a second time for the view stream. The type lookup
                        // repeats because this pass uses the other writer of each pair.
                        foreach (var @event in events)
                        {
                            if (!Writers.TryGetValue(@event.GetType(), out var writeFunc))
                            {
                                ThrowsHelper.ThrowInvalidOperationException($"Неизвестный тип события '{@event.GetType().AssemblyQualifiedName}'.");
                            }

                            // View records leave out the Int64 Identity and are decoded later by
                            // ViewStateEventReader.
                            writeFunc.ViewStateEventWriter(this, binaryEventWriter, binaryFieldWriter, @event);
                        }

                        binaryData = binaryEventWriter.ToBytes();
                        // The view stream is compressed into fieldWriter, after the view header
                        // and its two dates.
                        WriteCompressedBytes(fieldWriter, binaryData);
                    }

                    using (var sha256 = SHA256.Create())
                    {
                        var blockBytes = dataBlock.ToBytes();
                        // Hash of the main block, appended last. Read(byte[]) verifies it by the
                        // same rule as ReadEvent.
                        var hash = sha256.ComputeHash(blockBytes.Buffer, blockBytes.Index, blockBytes.Length);
                        writer.WriteBytes(hash, 0, hash.Length);
                    }

                    using (var sha256 = SHA256.Create())
                    {
                        var blockBytes = fieldBlock.ToBytes();
                        // The view block gets its own hash, checked by the overload that returns
                        // the header.
                        var hash = sha256.ComputeHash(blockBytes.Buffer, blockBytes.Index, blockBytes.Length);
                        fieldWriter.WriteBytes(hash, 0, hash.Length);
                    }

                    data.Data = writer.ToBytes();
                    data.View = fieldWriter.ToBytes();
                    return data;
                }
            }
        }

        /// <summary>
        /// The compressor comes from the stored byte rather than from m_compressorType. It is
        /// returned through the out parameter so that the header overload can report it.
        /// </summary>
        private byte[] ReadCompressedBytes(FastRawReader reader, out byte compressor)
        {
            compressor = reader.ReadByte();
            // The compressed bytes come before the switch, so they are consumed even when the
            // compressor byte is unknown.
            var compressedBytes = reader.ReadArray(SizeCapacity.Int32);
            switch ((StateSnapshotCompressorType)compressor)
            {

                case StateSnapshotCompressorType.BZip2:
                    return CompressorBZip2.Decompress(
                        compressedBytes.Buffer,
                        compressedBytes.Index,
                        compressedBytes.Length);
                case StateSnapshotCompressorType.GZip:
                    return CompressorGZip.Decompress(
                        compressedBytes.Buffer,
                        compressedBytes.Index,
                        compressedBytes.Length);
                default:
                    // A byte that matches neither compressor throws. The return is never reached.
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестный тип компрессора '{compressor}' данных");
                    return null;
            }
        }

        /// <summary>
        /// Извлекает из данных последовательности событий.
        /// </summary>
        /// <param name="data">Данные, содержащие тело представления.</param>
        /// <returns>Последовательность событий.</returns>
        /// <exception cref="ArgumentNullException">В качестве параметра передается null.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IEnumerable<IStateSnapshotEvent> Read(byte[] data)
        {
            // The method contains yield return, so none of these checks run at the call. A null
            // array, a short array or a bad hash throws on the first MoveNext.
            if (data == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(data));
            }

            if (data.Length < HashCodeSha256.Size)
            {
                ThrowsHelper.ThrowInvalidOperationException("Размер данных слишком мал.");
            }

            using (var sha256 = SHA256.Create())
            {
                var hashIndex = data.Length - HashCodeSha256.Size;
                var dataHash = sha256.ComputeHash(data, 0, hashIndex);

                for (var i = 0; i < HashCodeSha256.Size; i++)
                {
                    if (data[hashIndex + i] != dataHash[i])
                    {
                        ThrowsHelper.ThrowInvalidOperationException("Данные повреждены.");
                    }
                }
            }

            // The count and the decompressed bytes are declared outside the first using because
            // they must outlive the header reader.
            var length = 0;
            byte[] binaryData;

            using (var reader = new FastRawReader(data, 0, data.Length - HashCodeSha256.Size))
            {
                var schemaId = reader.ReadGuid();

                if (schemaId != SchemaId)
                {
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестная схема '{schemaId}' данных. Ожидается схема '{SchemaId}'.");
                }

                var formatVersion = reader.ReadByte();

                if (formatVersion != FormatVersion)
                {
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестная версия '{formatVersion}' данных. Ожидается версия '{FormatVersion}'.");
                }

                // The reserved value, view id and view version are read only to advance the
                // reader, and they are not returned. No dates are read, so this overload expects
                // the layout of Data.
                var reserved = reader.ReadUInt64();

                length = reader.ReadInt32();
                var viewId = reader.ReadInt64();
                var viewVersion = reader.ReadInt64();

                binaryData = ReadCompressedBytes(reader, out _);
            }

            // The decompressed stream holds the records back to back. Reading exactly length
            // records leaves any trailing bytes untouched.
            using (var reader = new FastRawReader(binaryData, 0, binaryData.Length))
            {
                for (var i = 0; i < length; ++i)
                {
                    var eventType = reader.ReadByte();

                    if (!Readers.TryGetValue(eventType, out var readers))
                    {
                        ThrowsHelper.ThrowInvalidOperationException($"Неизвестный код '{eventType}' типа события.");
                    }

                    // Records are decoded one at a time as the caller advances, and the reader
                    // stays open until enumeration ends or the enumerator is disposed.
                    yield return readers.EventReader(this, reader);
                }
            }
        }

        /// <summary>
        /// Извлекает из данных последовательности событий с заголовком представления.
        /// </summary>
        /// <param name="data">Данные, содержащие тело представления</param>
        /// <param name="events">Последовательности событий</param>
        /// <param name="rawVewHeader">Заголовок представления</param>
        /// <exception cref="ArgumentNullException">В качестве параметра передается null.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Read(byte[] data, out List<BaseViewStateSnapshotEvent<TIdentity>> events, out StateSnapshotViewHeaderInfo rawVewHeader)
        {
            // Unlike the lazy overload, this one runs every check at the call and decodes all
            // events before it returns.
            if (data == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(data));
            }

            if (data.Length < HashCodeSha256.Size)
            {
                ThrowsHelper.ThrowInvalidOperationException("Размер данных слишком мал.");
            }

            using (var sha256 = SHA256.Create())
            {
                var hashIndex = data.Length - HashCodeSha256.Size;
                var dataHash = sha256.ComputeHash(data, 0, hashIndex);

                for (var i = 0; i < HashCodeSha256.Size; i++)
                {
                    if (data[hashIndex + i] != dataHash[i])
                    {
                        ThrowsHelper.ThrowInvalidOperationException("Данные повреждены.");
                    }
                }
            }

            var count = 0;
            byte[] binaryData;

            using (var reader = new FastRawReader(data, 0, data.Length - HashCodeSha256.Size))
            {
                var schemaId = reader.ReadGuid();

                if (schemaId != SchemaId)
                {
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестная схема '{schemaId}' данных. Ожидается схема '{SchemaId}'.");
                }

                var formatVersion = reader.ReadByte();

                if (formatVersion != FormatVersion)
                {
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестная версия '{formatVersion}' данных. Ожидается версия '{FormatVersion}'.");
                }

                var reserved = reader.ReadUInt64();

                count = reader.ReadInt32();
                var viewId = reader.ReadInt64();
                var viewVersion = reader.ReadInt64();
                // The two dates exist only in the View layout. Passing Data here would read the
                // compressor byte and the array as dates.
                var viewCreateDate = reader.ReadUtcDateTime();
                var viewModificationDate = reader.ReadUtcDateTime();
                // The compressor byte is kept so that the returned header reports how the events
                // were stored.
                binaryData = ReadCompressedBytes(reader, out var compressor);

                // Every header field is passed through as read, including the reserved value,
                // without further checks.
                rawVewHeader = new StateSnapshotViewHeaderInfo(
                    schemaId,
                    formatVersion,
                    reserved,
                    count,
                    compressor,
                    viewId,
                    viewVersion,
                    viewCreateDate,
                    viewModificationDate);
            }

            using (var reader = new FastRawReader(binaryData, 0, binaryData.Length))
            {
                // The list is filled with view events. These come from ViewStateEventReader and
                // carry no Int64 Identity.
                events = new List<BaseViewStateSnapshotEvent<TIdentity>>();

                for (var i = 0; i < count; ++i)
                {
                    var eventType = reader.ReadByte();

                    if (!Readers.TryGetValue(eventType, out var readers))
                    {
                        ThrowsHelper.ThrowInvalidOperationException($"Неизвестный код '{eventType}' типа события.");
                    }

                    // A single unknown type code throws and abandons the whole list, so no partial
                    // result is returned.
                    events.Add(readers.ViewStateEventReader(this, reader));
                }
            }
        }
    }
}
