/*
 * Turns collections of snapshot events into binary blobs protected by a SHA-256 trailer, and
 * decodes them again. Events are grouped by their exact runtime type into numbered groups. Each
 * group is written through a pair of static writer delegates, and the event payload is compressed
 * if that makes it smaller. The payload sits after a header of schema id, format version and a
 * reserved word, and a hash of everything before it closes the blob. Readers check that hash and
 * the header, then decode group by group through matching reader delegates. All of these delegates
 * call the abstract Do* hooks, so a subclass only decides how identities, revisions and states are
 * encoded. Write produces a full data blob and an identity-less view blob in one call, read back
 * by the two Read overloads; WriteEvents and ReadEvents handle a variant without snapshot id and
 * revision.
 */
#nullable enable

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

using SydeVia.Wattle3.Common.Exceptions;
using SydeVia.Wattle3.Containers;
using SydeVia.Wattle3.ObjectsChains.Slim;
using SydeVia.Wattle3.Primitives;
using SydeVia.Wattle3.RawDocuments;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers;
using SydeVia.Wattle3.Utils;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers
{
    /// <summary>
    /// Сериализатор снепшотов состояний.
    /// </summary>
    /// <typeparam name="TViewIdentity">Идентификатор представления объекта цепочки.</typeparam>
    /// <typeparam name="TState">Тип состояния объекта цепочки.</typeparam>
    /// <typeparam name="TIdentity">Тип идентификатора объекта цепочки.</typeparam>
    /// <typeparam name="TRevision">Тип версии объекта цепочки.</typeparam>
    /// <typeparam name="TSnapshotIdentity">Тип идентификатора снепшота.</typeparam>
    /// <typeparam name="TSnapshotRevision">Тип версии снепшота.</typeparam>
    public abstract class
        BaseSlimStateSnapshotsSerializer<TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>
        :
            ISlimStateSnapshotsSerializer<TViewIdentity, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>
            where TViewIdentity : notnull, IEquatable<TViewIdentity>
            where TState : ISlimChainObjectState<TRevision>
            where TIdentity : notnull, IEquatable<TIdentity>
            where TRevision : notnull, IComparable<TRevision>
            where TSnapshotIdentity : notnull, IComparable<TSnapshotIdentity>
            where TSnapshotRevision : notnull, IComparable<TSnapshotRevision>
    {
        /// <summary>
        /// Written as the placeholder word in every blob header. ReadEvents and the data-blob Read
        /// only skip past it, while the view-blob Read returns whatever value was stored in its raw
        /// header.
        /// </summary>
        public static readonly ulong ReservedUInt64 = 0UL;

        /// <summary>
        /// Group code stored in the stream for delete events. Readers maps this same number back to
        /// the delete readers, so changing it leaves blobs written with the old value undecodable
        /// as deletes.
        /// </summary>
        public static readonly uint EventAsDelete = 1;

        /// <summary>
        /// Group code stored for state events. It must differ from EventAsDelete, because both
        /// values key Readers and the per-call group dictionary.
        /// </summary>
        public static readonly uint EventAsState = 2;

        /// <summary>
        /// Maps an event's exact runtime type to its group code. Lookups use GetType(), so a
        /// subclass of either event type is not found and the write is rejected.
        /// </summary>
        private static readonly IDictionary<Type, uint> EventTypes =
            new ConcurrentDictionary<Type, uint>
            {
                [typeof(SlimStateSnapshotEventAsDelete<TViewIdentity, TIdentity, TRevision>)] = EventAsDelete,
                [typeof(SlimStateSnapshotEventAsState<TViewIdentity, TState, TIdentity, TRevision>)] = EventAsState
            };

        /// <summary>
        /// Holds a pair of writers for each event type. Item1 writes the full form used by
        /// WriteEvents and the data pass of Write; Item2 writes the view form, which leaves out the
        /// chain identity. Each writer's field order must match the reader at the same tuple
        /// position in Readers, or every later field in the group is misaligned.
        /// </summary>
        private static readonly IDictionary
        <
            Type,
            (
            Action
                <
                    BaseSlimStateSnapshotsSerializer
                        <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>,
                    IRawWriter, IRawWriter, ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>,
                    IWriteSession>,
                Action
                    <
                        BaseSlimStateSnapshotsSerializer
                            <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>,
                        IRawWriter, IRawWriter,
                        ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>, IWriteSession
                    >
            )
        > Writers
            =
            new Dictionary
                <Type, (
                        Action
                            <BaseSlimStateSnapshotsSerializer
                                <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity,
                                    TSnapshotRevision>,
                                IRawWriter, IRawWriter,
                                ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>, IWriteSession
                            >,
                        Action
                            <BaseSlimStateSnapshotsSerializer
                                <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity,
                                    TSnapshotRevision>,
                                IRawWriter, IRawWriter,
                                ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>, IWriteSession
                            >
                        )>
                {
                    {
                        // Full delete form: identity, view identity, revision and expiration date.
                        // The field writer and session are ignored because a delete carries no
                        // state.
                        typeof(SlimStateSnapshotEventAsDelete<TViewIdentity, TIdentity, TRevision>),
                        (
                            delegate
                            (
                                BaseSlimStateSnapshotsSerializer
                                <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>
                                    serializer, IRawWriter writer, IRawWriter _,
                                ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision> instance, IWriteSession _
                            )
                            {
                                // The cast cannot fail, because this entry is reached only by
                                // looking up the event's exact runtime type.
                                var typedInstance =
                                    (SlimStateSnapshotEventAsDelete<TViewIdentity, TIdentity, TRevision>)instance;
                                serializer.DoWriteIdentity(writer, typedInstance.Identity);
                                // The event itself is handed to the hook together with its view
                                // identity, so the subclass can read other members of the event
                                // while encoding it.
                                serializer.DoWriteViewIdentity(writer, typedInstance.ViewIdentity, instance);
                                serializer.DoWriteRevision(writer, typedInstance.Revision);
                                writer.WriteUtcDateTime(typedInstance.ExpirationDate);
                            },
                            delegate
                            (
                                BaseSlimStateSnapshotsSerializer
                                <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>
                                    serializer, IRawWriter writer, IRawWriter _,
                                ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision> instance, IWriteSession _
                            )
                            {
                                var typedInstance =
                                    (SlimStateSnapshotEventAsDelete<TViewIdentity, TIdentity, TRevision>)instance;
                                // View form of a delete: the same fields minus the leading chain
                                // identity, matching the Item2 delete reader, which starts at the
                                // view identity.
                                serializer.DoWriteViewIdentity(writer, typedInstance.ViewIdentity, instance);
                                serializer.DoWriteRevision(writer, typedInstance.Revision);
                                writer.WriteUtcDateTime(typedInstance.ExpirationDate);
                            }
                        )
                    },
                    {
                        // State event writers follow the same pattern as deletes, but write a
                        // cutoff revision after the revision and end with the state. Only the
                        // state uses the field writer and the shared write session.
                        typeof(SlimStateSnapshotEventAsState<TViewIdentity, TState, TIdentity, TRevision>),
                        (
                            delegate
                            (
                                BaseSlimStateSnapshotsSerializer
                                <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>
                                    serializer,
                                IRawWriter writer, IRawWriter fieldWriter,
                                ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision> instance,
                                IWriteSession session
                            )
                            {
                                var typedInstance =
                                    (SlimStateSnapshotEventAsState<TViewIdentity, TState, TIdentity, TRevision>)
                                    instance;
                                serializer.DoWriteIdentity(writer, typedInstance.Identity);
                                serializer.DoWriteViewIdentity(writer, typedInstance.ViewIdentity, instance);
                                serializer.DoWriteRevision(writer, typedInstance.Revision);
                                // The cutoff revision goes through the same revision hook, so both
                                // revisions share one encoding and one decoder.
                                serializer.DoWriteRevision(writer, typedInstance.CutoffRevision);
                                // The state comes last so the reader already holds the view
                                // identity and its context object when it calls DoReadState.
                                serializer.DoWriteState(writer, fieldWriter, typedInstance.State, session);
                            },
                            delegate
                            (
                                BaseSlimStateSnapshotsSerializer
                                <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>
                                    serializer,
                                IRawWriter writer, IRawWriter fieldWriter,
                                ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision> instance,
                                IWriteSession session
                            )
                            {
                                var typedInstance =
                                    (SlimStateSnapshotEventAsState<TViewIdentity, TState, TIdentity, TRevision>)
                                    instance;
                                // Identical to the full state writer except that the chain
                                // identity is not written.
                                serializer.DoWriteViewIdentity(writer, typedInstance.ViewIdentity, instance);
                                serializer.DoWriteRevision(writer, typedInstance.Revision);
                                serializer.DoWriteRevision(writer, typedInstance.CutoffRevision);
                                serializer.DoWriteState(writer, fieldWriter, typedInstance.State, session);
                            }
                        )
                    }
                };

        /// <summary>
        /// Keyed by group code. Item1 rebuilds a full event from a data blob or from the
        /// WriteEvents format; Item2 rebuilds a view event from a view blob. Each reader consumes
        /// fields in exactly the order its counterpart in Writers produced them.
        /// </summary>
        private static readonly IDictionary
        <
            uint,
            (
            Func
                <
                    BaseSlimStateSnapshotsSerializer
                        <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>,
                    IFastRawReader,
                    ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>
                >,
            Func
                <
                    BaseSlimStateSnapshotsSerializer
                        <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>,
                    IFastRawReader, BaseSlimViewStateSnapshotEvent<TViewIdentity, TRevision>
                >
            )
        > Readers
            =
            new Dictionary
                <uint,
                    (
                    Func
                        <BaseSlimStateSnapshotsSerializer
                            <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity,
                                TSnapshotRevision>,
                            IFastRawReader, ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>
                        >,
                    Func
                        <BaseSlimStateSnapshotsSerializer
                            <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity,
                                TSnapshotRevision>,
                            IFastRawReader, BaseSlimViewStateSnapshotEvent<TViewIdentity, TRevision>
                        >
                    )
                >
                {
                    {
                        EventAsDelete,
                        (
                            delegate
                            (
                                BaseSlimStateSnapshotsSerializer
                                    <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>
                                    serializer, IFastRawReader reader
                            )
                            {
                                // The identity is read first to mirror the Item1 delete writer;
                                // reading in another order would shift every following field in
                                // the group.
                                TIdentity identity = serializer.DoReadIdentity(reader);
                                // Deletes have no state, so the identity context produced here is
                                // not used any further.
                                serializer.DoReadViewIdentity(reader, out TViewIdentity viewIdentity,
                                    out object? viewIdentityContext);
                                TRevision revision = serializer.DoReadRevision(reader);
                                var expirationDate = reader.ReadUtcDateTime();
                                return new SlimStateSnapshotEventAsDelete<TViewIdentity, TIdentity, TRevision>(revision,
                                    identity,
                                    viewIdentity,
                                    expirationDate);
                            }, delegate
                            (
                                BaseSlimStateSnapshotsSerializer
                                    <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>
                                    serializer, IFastRawReader reader
                            )
                            {
                                // The view delete reader starts at the view identity, because the
                                // Item2 writer never wrote a chain identity.
                                serializer.DoReadViewIdentity(reader, out TViewIdentity viewIdentity,
                                    out object? viewIdentityContext);
                                TRevision revision = serializer.DoReadRevision(reader);
                                var expirationDate = reader.ReadUtcDateTime();
                                return new SlimViewStateSnapshotEventAsDelete<TViewIdentity, TRevision>(revision,
                                    viewIdentity,
                                    expirationDate);
                            })
                    },
                    {
                        EventAsState,
                        (
                            delegate
                            (
                                BaseSlimStateSnapshotsSerializer
                                    <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>
                                    serializer, IFastRawReader reader
                            )
                            {
                                TIdentity identity = serializer.DoReadIdentity(reader);
                                serializer.DoReadViewIdentity(reader, out TViewIdentity viewIdentity,
                                    out object? viewIdentityContext);
                                TRevision revision = serializer.DoReadRevision(reader);
                                var cutoffRevision = serializer.DoReadRevision(reader);
                                // The context that DoReadViewIdentity produced for this event is
                                // forwarded here, which is why the view identity must be decoded
                                // before the state.
                                TState state = serializer.DoReadState(reader, viewIdentity, viewIdentityContext);
                                return new SlimStateSnapshotEventAsState<TViewIdentity, TState, TIdentity, TRevision>(
                                    revision, identity,
                                    viewIdentity, state,
                                    cutoffRevision,
                                    false
                                );
                            }, delegate (BaseSlimStateSnapshotsSerializer
                                <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>
                                serializer, IFastRawReader reader)
                            {
                                // Same field order as the full state reader minus the identity,
                                // returning the view-only event type.
                                serializer.DoReadViewIdentity(reader, out TViewIdentity viewIdentity,
                                    out object? viewIdentityContext);
                                TRevision revision = serializer.DoReadRevision(reader);
                                var cutoffRevision = serializer.DoReadRevision(reader);
                                TState state = serializer.DoReadState(reader, viewIdentity, viewIdentityContext);
                                return new SlimViewStateSnapshotEventAsState<TViewIdentity, TState, TRevision>(revision,
                                    viewIdentity,
                                    state,
                                    cutoffRevision,
                                    false
                                );
                            })
                    }
                };

        /// <summary>
        /// Encodes a chain-object revision. It is used for both Revision and CutoffRevision, and
        /// DoReadRevision must consume exactly the bytes written here.
        /// </summary>
        protected abstract void DoWriteRevision(IRawWriter writer, TRevision value);

        /// <summary>
        /// Writes the snapshot version into both headers produced by Write. DoReadSnapshotRevision
        /// must consume exactly these bytes, because the compressor code and payload follow them.
        /// </summary>
        protected abstract void DoWriteSnapshotRevision(IRawWriter writer, TSnapshotRevision value);

        /// <summary>
        /// The data-blob Read discards this value, but it still calls this method so the reader
        /// moves past the revision.
        /// </summary>
        protected abstract TSnapshotRevision DoReadSnapshotRevision(IFastRawReader reader);

        /// <summary>
        /// Counterpart of DoWriteRevision, called once per delete event and twice per state event.
        /// </summary>
        protected abstract TRevision DoReadRevision(IFastRawReader reader);

        /// <summary>
        /// Called only by the Item1 writers, so chain identities appear in WriteEvents output and
        /// data blobs but never in view blobs.
        /// </summary>
        protected abstract void DoWriteIdentity(IRawWriter writer, TIdentity identity);

        /// <summary>
        /// Writes the snapshot id into both blob headers, directly after the reserved word.
        /// </summary>
        protected abstract void DoWriteSnapshotIdentity(IRawWriter writer, TSnapshotIdentity snapshotIdentity);

        /// <summary>
        /// Counterpart of DoWriteIdentity, called only by the Item1 readers.
        /// </summary>
        protected abstract TIdentity DoReadIdentity(IFastRawReader reader);

        /// <summary>
        /// Must leave the reader positioned at the snapshot revision, because both Read overloads
        /// call DoReadSnapshotRevision right after it.
        /// </summary>
        protected abstract TSnapshotIdentity DoReadSnapshotIdentity(IFastRawReader reader);

        /// <summary>
        /// Receives the event being written together with its view identity, and must write bytes
        /// that DoReadViewIdentity can decode without that event.
        /// </summary>
        protected abstract void DoWriteViewIdentity(IRawWriter writer, TViewIdentity identity,
            ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision> @event);

        /// <summary>
        /// Gets the event writer, a separate field writer and the session shared by every state
        /// written in one Write or WriteEvents call.
        /// </summary>
        protected abstract void DoWriteState(IRawWriter writer, IRawWriter fieldWriter, TState state,
            IWriteSession session);

        /// <summary>
        /// Yields the view identity and an optional context object. For a state event, that context
        /// is passed to DoReadState.
        /// </summary>
        protected abstract void DoReadViewIdentity(IFastRawReader reader, out TViewIdentity identity,
            out object? identityContext);

        /// <summary>
        /// Rebuilds a state using the view identity and context just decoded for the same event.
        /// </summary>
        protected abstract TState DoReadState(IFastRawReader reader, TViewIdentity identity, object? identityContext);

        /// <summary>
        /// Compression settings for the full event payload, used by WriteEvents and by the data
        /// blob of Write.
        /// </summary>
        private readonly CompressorSettings m_compressorData;

        /// <summary>
        /// Compression settings for the identity-less view payload written by Write.
        /// </summary>
        private readonly CompressorSettings m_compressorView;

        /// <summary>
        /// Null compression settings are rejected at construction. Schema id and format version are
        /// stored here, stamped on every blob, and must match exactly on every read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected BaseSlimStateSnapshotsSerializer(
            Guid schemaId,
            byte formatVersion,
            CompressorSettings compressorData,
            CompressorSettings compressorView
        )
        {
            m_compressorData =
                compressorData ?? throw new ArgumentNullException(nameof(compressorData));
            m_compressorView =
                compressorView ?? throw new ArgumentNullException(nameof(compressorView));
            SchemaId = schemaId;
            FormatVersion = formatVersion;
        }

        /// <summary>
        /// Идентификатор схемы данных.
        /// </summary>
        public Guid SchemaId { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; }

        /// <summary>
        /// Версия формата данных.
        /// </summary>
        public byte FormatVersion { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; }

        /// <summary>
        /// Сериализовать снепшот.
        /// </summary>
        /// <param name="events">События для сериализации.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public FastBytes WriteEvents(
            IReadOnlyCollection<ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>> events)
        {
            // A null collection is rejected before any writer or session is created.
            if (events is null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(events));
                return default;
            }

            // The data block is opened before anything is written, so the hash computed at the end
            // spans the header and the compressed payload. ReadEvents rehashes every byte except
            // the trailing digest.
            using var resultWriter = new RawWriter();
            IRawDataBlock resultWriterDataBlock = resultWriter.OpenDataBlock();

            // Header order is schema id, format version byte and reserved 64-bit word, and
            // ReadEvents reads them in that order.
            resultWriter.WriteGuid(SchemaId);
            resultWriter.WriteByte(FormatVersion);
            resultWriter.WriteUInt64(ReservedUInt64);

            // Events are grouped by code. Input order is kept within a group but not across
            // groups: for [State A, Delete B, State C], A and C land in group 2 and B in group 1.
            // Reading back follows the groups, not the original interleaving.
            var typedEventsGroup = new Dictionary<uint, TypedEvents>();
            foreach (ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision> @event in events)
            {
                // Both lookups use the exact runtime type. A type present in only one of
                // EventTypes and Writers is still rejected, so the two tables must be extended
                // together.
                if (!EventTypes.TryGetValue(@event.GetType(), out uint eventType))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Неизвестный тип события '{@event.GetType().AssemblyQualifiedName}'.");
                }

                if (!Writers.TryGetValue(@event.GetType(), out var writers))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Неизвестный тип события '{@event.GetType().AssemblyQualifiedName}'.");
                }

                // The first event with a given code creates its bucket and stores the writer pair
                // found for its type; later events with that code are appended to the same bucket.
                if (!typedEventsGroup.TryGetValue(eventType, out var typedEvents))
                {
                    typedEvents = new TypedEvents { Events = new(), Writers = writers };
                    typedEventsGroup.Add(eventType, typedEvents);
                }

                typedEvents.Events.Add(@event);
            }

            // rawEvents collects the whole payload, typedEventsWriter collects one group's events,
            // and fieldsWriter is the extra writer handed to DoWriteState.
            using (var rawEvents = new RawWriter())
            using (var typedEventsWriter = new RawWriter())
            {
                using (var fieldsWriter = new RawWriter())
                {
                    // One session from the overridable DoCreateWriteSession is shared by every
                    // state written in this call and disposed once the payload is complete.
                    using (IWriteSession session = DoCreateWriteSession())
                    {
                        // Payload layout: a LEB128 group count, then for each group its code and a
                        // length-prefixed array holding a LEB128 event count followed by the
                        // events.
                        rawEvents.WriteLeb128UInt32((uint)typedEventsGroup.Count);
                        foreach (var typedEvents in typedEventsGroup)
                        {
                            rawEvents.WriteLeb128UInt32(typedEvents.Key);
                            typedEventsWriter.WriteLeb128UInt32((uint)typedEvents.Value.Events.Count);
                            foreach (var @event in typedEvents.Value.Events)
                                typedEvents.Value.Writers.Item1(this, typedEventsWriter, fieldsWriter, @event,
                                    session);
                            // Embedding each group as a length-prefixed array lets the reader give
                            // each group its own FastRawReader.
                            FastBytes rawTypedEvent = typedEventsWriter.ToBytes();
                            rawEvents.WriteLeb128Array(rawTypedEvent);
                        }

                        FastBytes bytes = rawEvents.ToBytes();
                        // Only the event payload is compressed; the header stays readable without
                        // decompressing, so schema and version can be checked first.
                        WriteCompressedBytes(m_compressorData, resultWriter, bytes);

                        using SHA256 sha = SHA256.Create();
                        // The digest is computed before it is appended, so it never covers itself,
                        // and readers split it off by its fixed size.
                        FastBytes blockBytes = resultWriterDataBlock.ToBytes();
                        byte[] hash =
                            sha.ComputeHash(blockBytes.Buffer, blockBytes.Index, blockBytes.Length);
                        resultWriter.WriteBytes(hash, 0, hash.Length);
                        return resultWriter.ToBytes();
                    }
                }
            }
        }

        /// <summary>
        /// Десериализовать события.
        /// </summary>
        /// <param name="data">Сериализованные данные.</param>
        /// <returns>События.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IEnumerable<ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>> ReadEvents(byte[] data)
        {
            // This method uses yield return, so none of these checks run when it is called. A null
            // argument, a hash mismatch or a header mismatch surfaces on the first MoveNext.
            if (data is null)
                ThrowsHelper.ThrowArgumentNullException(nameof(data));
            // Input shorter than the digest cannot hold a trailer and is rejected before hashing.
            if (data.Length < HashCodeSha256.Size)
                ThrowsHelper.ThrowInvalidOperationException("Размер данных слишком мал.");

            using SHA256 sha = SHA256.Create();
            // Everything before the trailing digest is rehashed and compared byte by byte; the
            // first differing byte rejects the whole input.
            int lengthData = data.Length - HashCodeSha256.Size;
            byte[] hashCodeSha256 = sha.ComputeHash(data, 0, lengthData);
            for (var i = 0; i < HashCodeSha256.Size; i++)
                if (data[lengthData + i] != hashCodeSha256[i])
                    ThrowsHelper.ThrowInvalidOperationException("Данные повреждены.");

            FastBytes allRawEvents;
            // The header reader is bounded to exclude the digest, so the trailer is never parsed
            // as header or payload.
            using (var resultReader = new FastRawReader(data, 0, data.Length - HashCodeSha256.Size))
            {
                Guid schemaId = resultReader.ReadGuid();
                // Schema id and format version must equal this serializer's values exactly; no
                // other version is accepted.
                if (schemaId != SchemaId)
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Неизвестная схема '{schemaId}' данных. Ожидается схема '{SchemaId}'.");
                }

                byte formatVersion = resultReader.ReadByte();
                if (formatVersion != FormatVersion)
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Неизвестная версия '{formatVersion}' данных. Ожидается версия '{FormatVersion}'.");
                }

                // The reserved word is read only to advance past it.
                _ = resultReader.ReadUInt64();

                // The compressor code byte decides how the payload is decompressed and is then
                // discarded.
                allRawEvents = ReadCompressedBytes(resultReader, out _);
            }

            using var reader = new FastRawReader(allRawEvents);
            // Each group carries its own code, so decoding does not depend on the order in which
            // the groups were written.
            var lengthEvents = reader.ReadLeb128UInt32();
            for (uint i = 0; i < lengthEvents; i++)
            {
                uint type = reader.ReadLeb128UInt32();
                // An unknown code stops enumeration, but events already yielded from earlier
                // groups have reached the caller by then.
                if (!Readers.TryGetValue(type, out var readers))
                {
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестный код '{type}' типа события.");
                }

                FastBytes rawEvents = reader.ReadLeb128Array();
                using (var eventsReader = new FastRawReader(rawEvents))
                {
                    // The checked cast makes a stored count above int.MaxValue throw
                    // OverflowException, rather than wrapping to a negative value and reading
                    // nothing.
                    int length = checked((int)eventsReader.ReadLeb128UInt32());
                    for (var j = 0; j < length; j++)
                    {
                        // Item1 readers rebuild full events with chain identities, matching the
                        // Item1 writers used by WriteEvents.
                        yield return readers.Item1(this, eventsReader);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void WriteCompressedBytes(CompressorSettings settings, IRawWriter writer, FastBytes bytes)
        {
            // An unlisted compressor type falls to the default arm, which yields null for this
            // reference type and triggers the rejection below.
            FastBytes compressedBytes = settings.CompressorType switch
            {
                StateSnapshotCompressorType.BZip2 => new
                    FastBytes(CompressorBZip2.Compress(bytes, settings.CompressorLevel)),
                StateSnapshotCompressorType.GZip => new FastBytes(CompressorGZip.Compress(bytes,
                    settings.CompressorLevel)),
                StateSnapshotCompressorType.WithoutCompressor => bytes,
                _ => default
            };

            if (compressedBytes is null)
            {
                ThrowsHelper.ThrowInvalidOperationException(
                    $"Неизвестный тип компрессора '{settings.CompressorType}' данных.");
                return;
            }

            // Compressed output is kept only when it is strictly smaller. For example, a 40-byte
            // payload that GZip grows to 58 bytes is stored raw under the WithoutCompressor code,
            // and a tie also falls back to raw.
            if (compressedBytes.Length < bytes.Length)
            {
                // The code byte is written before the array so ReadCompressedBytes knows how to
                // decode what follows.
                writer.WriteByte((byte)settings.CompressorType);
                writer.WriteLeb128Array(compressedBytes);
            }
            else
            {
                writer.WriteByte((byte)StateSnapshotCompressorType.WithoutCompressor);
                writer.WriteLeb128Array(bytes);
            }
        }

        /// <summary>
        /// Builds two blobs from one event set. Data holds the snapshot id, revision and full
        /// events; View holds the same id and revision, the creation and modification dates, and
        /// identity-less events. Each blob has its own compression settings and its own SHA-256
        /// trailer.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public StateSnapshotData Write(
            IReadOnlyCollection<ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>> events,
            SlimStateSnapshotViewHeader<TSnapshotIdentity, TSnapshotRevision> viewHeader)
        {
            if (events is null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(events));
                return default;
            }

            if (viewHeader is null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(viewHeader));
                return default;
            }

            // Each writer opens its data block before any write, so that block spans that blob's
            // header and payload when it is hashed.
            var result = new StateSnapshotData();
            using var dataWriter = new RawWriter();
            IRawDataBlock dataWriterDataBlock = dataWriter.OpenDataBlock();
            using var viewWriter = new RawWriter();
            IRawDataBlock viewWriterDataBlock = viewWriter.OpenDataBlock();

            // Both blobs receive the same schema id, version and reserved word in the same order;
            // they diverge only after the snapshot revision.
            dataWriter.WriteGuid(SchemaId);
            viewWriter.WriteGuid(SchemaId);
            dataWriter.WriteByte(FormatVersion);
            viewWriter.WriteByte(FormatVersion);
            dataWriter.WriteUInt64(ReservedUInt64);
            viewWriter.WriteUInt64(ReservedUInt64);

            DoWriteSnapshotIdentity(dataWriter, viewHeader.Id);
            DoWriteSnapshotIdentity(viewWriter, viewHeader.Id);

            DoWriteSnapshotRevision(dataWriter, viewHeader.Version);
            DoWriteSnapshotRevision(viewWriter, viewHeader.Version);

            // Only the view blob carries the creation and modification dates, which the view Read
            // returns in its raw header; the data-blob Read does not expect them.
            viewWriter.WriteUtcDateTime(viewHeader.CreateDate);
            viewWriter.WriteUtcDateTime(viewHeader.ModificationDate);

            // Grouping works exactly as in WriteEvents. The same unmodified dictionary drives both
            // passes, so data and view list their groups in the same order.
            var typedEventsGroup = new Dictionary<uint, TypedEvents>();
            foreach (ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision> @event in events)
            {
                if (!EventTypes.TryGetValue(@event.GetType(), out uint eventType))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Неизвестный тип события '{@event.GetType().AssemblyQualifiedName}'.");
                }

                if (!Writers.TryGetValue(@event.GetType(), out var writers))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Неизвестный тип события '{@event.GetType().AssemblyQualifiedName}'.");
                }

                if (!typedEventsGroup.TryGetValue(eventType, out var typedEvents))
                {
                    typedEvents = new TypedEvents { Events = new(), Writers = writers };
                    typedEventsGroup.Add(eventType, typedEvents);
                }

                typedEvents.Events.Add(@event);
            }

            using (var rawEvents = new RawWriter())
            using (var typedEventsWriter = new RawWriter())
            {
                using (var fieldsWriter = new RawWriter())
                {
                    using (IWriteSession session = DoCreateWriteSession())
                    {
                        // First pass: Item1 writers produce the full events for the data blob.
                        rawEvents.WriteLeb128UInt32((uint)typedEventsGroup.Count);
                        foreach (var typedEvents in typedEventsGroup)
                        {
                            rawEvents.WriteLeb128UInt32(typedEvents.Key);
                            typedEventsWriter.WriteLeb128UInt32((uint)typedEvents.Value.Events.Count);
                            foreach (var @event in typedEvents.Value.Events)
                                typedEvents.Value.Writers.Item1(this, typedEventsWriter, fieldsWriter, @event,
                                    session);
                            FastBytes rawTypedEvent = typedEventsWriter.ToBytes();
                            rawEvents.WriteLeb128Array(rawTypedEvent);
                        }

                        FastBytes bytes = rawEvents.ToBytes();
                        // The data payload uses the data compression settings; the view payload
                        // below uses its own.
                        WriteCompressedBytes(m_compressorData, dataWriter, bytes);

                        // Second pass over the same groups: Item2 writers produce the
                        // identity-less events for the view blob, again sharing the one session.
                        rawEvents.WriteLeb128UInt32((uint)typedEventsGroup.Count);
                        foreach (var typedEvents in typedEventsGroup)
                        {
                            rawEvents.WriteLeb128UInt32(typedEvents.Key);
                            typedEventsWriter.WriteLeb128UInt32((uint)typedEvents.Value.Events.Count);
                            foreach (var @event in typedEvents.Value.Events)
                                typedEvents.Value.Writers.Item2(this, typedEventsWriter, fieldsWriter, @event,
                                    session);
                            FastBytes rawTypedEvent = typedEventsWriter.ToBytes();
                            rawEvents.WriteLeb128Array(rawTypedEvent);
                        }

                        bytes = rawEvents.ToBytes();
                        WriteCompressedBytes(m_compressorView, viewWriter, bytes);
                    }
                }
            }

            // Each blob is hashed over its own data block, so either blob can be checked by its
            // Read overload without the other.
            using (SHA256 sha = SHA256.Create())
            {
                FastBytes blockBytes = dataWriterDataBlock.ToBytes();
                byte[] hash =
                    sha.ComputeHash(blockBytes.Buffer, blockBytes.Index, blockBytes.Length);
                dataWriter.WriteBytes(hash, 0, hash.Length);
            }

            using (SHA256 sha = SHA256.Create())
            {
                FastBytes blockBytes = viewWriterDataBlock.ToBytes();
                byte[] hash =
                    sha.ComputeHash(blockBytes.Buffer, blockBytes.Index, blockBytes.Length);
                viewWriter.WriteBytes(hash, 0, hash.Length);
            }

            // Data is read back by Read(byte[]) and View by the Read overload with out parameters.
            result.Data = dataWriter.ToBytes();
            result.View = viewWriter.ToBytes();
            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private FastBytes ReadCompressedBytes(FastRawReader reader, out byte compressor)
        {
            // Layout: one compressor code byte, then a LEB128 length-prefixed array holding the
            // bytes, compressed or not.
            compressor = reader.ReadByte();
            FastBytes bytes = reader.ReadLeb128Array();
            FastBytes resultBytes;
            switch ((StateSnapshotCompressorType)compressor)
            {
                case StateSnapshotCompressorType.BZip2:
                    resultBytes = new FastBytes(CompressorBZip2.Decompress(bytes.Buffer, bytes.Index, bytes.Length));
                    break;
                case StateSnapshotCompressorType.GZip:
                    resultBytes = new FastBytes(CompressorGZip.Decompress(bytes.Buffer, bytes.Index, bytes.Length));
                    break;
                case StateSnapshotCompressorType.WithoutCompressor:
                    // Uncompressed bytes are returned exactly as read from the array.
                    resultBytes = bytes;
                    break;
                default:
                    // An unrecognised code byte is rejected through the internal-exception helper
                    // instead of being decoded.
                    WattleThrowsHelper.ThrowInternalException(
                        $"Неизвестный тип компрессора '{compressor}' данных.");
                    return default;
            }

            return resultBytes;
        }

        /// <summary>
        /// Десериализовать события.
        /// </summary>
        /// <param name="data">Сериализованные данные.</param>
        /// <returns>События.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IEnumerable<ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>> Read(byte[] data)
        {
            // Reads a data blob produced by Write. Like ReadEvents it is an iterator, so
            // validation runs on the first MoveNext rather than at call time.
            if (data is null)
                ThrowsHelper.ThrowArgumentNullException(nameof(data));
            if (data.Length < HashCodeSha256.Size)
                ThrowsHelper.ThrowInvalidOperationException("Размер данных слишком мал.");

            using SHA256 sha = SHA256.Create();
            int lengthData = data.Length - HashCodeSha256.Size;
            byte[] hashCodeSha256 = sha.ComputeHash(data, 0, lengthData);
            for (var i = 0; i < HashCodeSha256.Size; i++)
                if (data[lengthData + i] != hashCodeSha256[i])
                    ThrowsHelper.ThrowInvalidOperationException("Данные повреждены.");

            FastBytes allRawEvents;
            using (var resultReader = new FastRawReader(data, 0, data.Length - HashCodeSha256.Size))
            {
                Guid schemaId = resultReader.ReadGuid();
                if (schemaId != SchemaId)
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Неизвестная схема '{schemaId}' данных. Ожидается схема '{SchemaId}'.");
                }

                byte formatVersion = resultReader.ReadByte();
                if (formatVersion != FormatVersion)
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Неизвестная версия '{formatVersion}' данных. Ожидается версия '{FormatVersion}'.");
                }

                _ = resultReader.ReadUInt64();
                // Snapshot id and revision are decoded only to reach the payload. Their values are
                // dropped, so these hooks must consume exactly what their write counterparts
                // produced.
                _ = DoReadSnapshotIdentity(resultReader);
                _ = DoReadSnapshotRevision(resultReader);
                allRawEvents = ReadCompressedBytes(resultReader, out _);
            }

            using var reader = new FastRawReader(allRawEvents);
            var lengthEvents = reader.ReadLeb128UInt32();
            for (uint i = 0; i < lengthEvents; i++)
            {
                uint type = reader.ReadLeb128UInt32();
                if (!Readers.TryGetValue(type, out var readers))
                {
                    ThrowsHelper.ThrowInvalidOperationException($"Неизвестный код '{type}' типа события.");
                }

                FastBytes rawEvents = reader.ReadLeb128Array();
                using (var eventsReader = new FastRawReader(rawEvents))
                {
                    int length = checked((int)eventsReader.ReadLeb128UInt32());
                    for (var j = 0; j < length; j++)
                    {
                        // Item1 readers match the Item1 writers used for the data blob.
                        yield return readers.Item1(this, eventsReader);
                    }
                }
            }
        }

        /// <summary>
        /// Десериализовать события.
        /// </summary>
        /// <param name="data">Сериализованные данные.</param>
        /// <param name="events">Собыия снепшота.</param>
        /// <param name="rawVewHeader">Бинарный заголовок снепшота.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Read(
            byte[] data,
            out
                List<BaseSlimViewStateSnapshotEvent<TViewIdentity, TRevision>>
                events,
            out
                SlimRawStateSnapshotViewHeader<TSnapshotIdentity, TSnapshotRevision> rawVewHeader)
        {
            // Unlike the other readers, this overload is not an iterator: it validates and decodes
            // eagerly, returning every view event in a list and the header fields as a raw header.
            if (data is null)
                ThrowsHelper.ThrowArgumentNullException(nameof(data));
            if (data.Length < HashCodeSha256.Size)
                ThrowsHelper.ThrowInvalidOperationException("Размер данных слишком мал.");

            using SHA256 sha = SHA256.Create();
            int lengthData = data.Length - HashCodeSha256.Size;
            byte[] hashCodeSha256 = sha.ComputeHash(data, 0, lengthData);
            for (var i = 0; i < HashCodeSha256.Size; i++)
                if (data[lengthData + i] != hashCodeSha256[i])
                    ThrowsHelper.ThrowInvalidOperationException("Данные повреждены.");

            FastBytes allRawEvents;
            Guid snapshotGuid;
            byte snapshotFormat;
            ulong reserved;
            TSnapshotIdentity snapshotIdentity;
            TSnapshotRevision snapshotRevision;
            DateTimeOffset snapshotCreateDate;
            DateTimeOffset snapshotModificationDate;
            byte compressor;
            using (var resultReader = new FastRawReader(data, 0, data.Length - HashCodeSha256.Size))
            {
                snapshotGuid = resultReader.ReadGuid();
                if (snapshotGuid != SchemaId)
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Неизвестная схема '{snapshotGuid}' данных. Ожидается схема '{SchemaId}'.");
                }

                snapshotFormat = resultReader.ReadByte();
                if (snapshotFormat != FormatVersion)
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Неизвестная версия '{snapshotFormat}' данных. Ожидается версия '{FormatVersion}'.");
                }

                // The reserved word and, below, the compressor code are captured as stored rather
                // than taken from this serializer's settings.
                reserved = resultReader.ReadUInt64();
                snapshotIdentity = DoReadSnapshotIdentity(resultReader);
                snapshotRevision = DoReadSnapshotRevision(resultReader);
                // This overload expects a view blob. A data blob passes the hash and header checks
                // but has no dates, so its payload bytes would be read as dates.
                snapshotCreateDate = resultReader.ReadUtcDateTime();
                snapshotModificationDate = resultReader.ReadUtcDateTime();
                allRawEvents = ReadCompressedBytes(resultReader, out compressor);
            }

            events = new List<BaseSlimViewStateSnapshotEvent<TViewIdentity, TRevision>>();
            using (var reader = new FastRawReader(allRawEvents))
            {
                uint lengthEvents = reader.ReadLeb128UInt32();
                for (uint i = 0; i < lengthEvents; i++)
                {
                    uint type = reader.ReadLeb128UInt32();
                    if (!Readers.TryGetValue(type, out var readers))
                    {
                        ThrowsHelper.ThrowInvalidOperationException($"Неизвестный код '{type}' типа события.");
                    }

                    FastBytes rawEvents = reader.ReadLeb128Array();
                    using (var eventsReader = new FastRawReader(rawEvents))
                    {
                        int length = checked((int)eventsReader.ReadLeb128UInt32());
                        for (var j = 0; j < length; j++)
                        {
                            // Item2 readers rebuild view events without chain identities, matching
                            // the Item2 writers of the view pass.
                            events.Add(readers.Item2(this, eventsReader));
                        }
                    }
                }
            }

            // Schema id and format version here have already been checked against this serializer.
            // The compressor code is whatever the blob used, which can be WithoutCompressor even
            // when compression was configured.
            rawVewHeader = new SlimRawStateSnapshotViewHeader<TSnapshotIdentity, TSnapshotRevision>(
                snapshotGuid,
                snapshotFormat, reserved, compressor, snapshotIdentity, snapshotRevision,
                snapshotCreateDate,
                snapshotModificationDate);
        }

        /// <summary>
        /// Override to supply a different session; one is created per Write or WriteEvents call and
        /// disposed when that call finishes writing.
        /// </summary>
        protected virtual IWriteSession DoCreateWriteSession() => new DefaultWriteSession();

        /// <summary>
        /// Bucket for one group code: that type's events in input order, plus the writer pair found
        /// for the type.
        /// </summary>
        private class
            TypedEvents
        {
            public List<ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>> Events;

            public
                (
                Action
                    <BaseSlimStateSnapshotsSerializer
                        <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>,
                        IRawWriter, IRawWriter,
                        ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>, IWriteSession
                    >,
                Action
                    <BaseSlimStateSnapshotsSerializer
                        <TViewIdentity, TState, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>,
                        IRawWriter, IRawWriter,
                        ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>, IWriteSession
                    >
                ) Writers;
        }
    }
}
