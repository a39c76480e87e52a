/*
 * Serializer contract for snapshot events under one schema id: single events are written to
 * FastBytes and read back from a byte array, while a whole collection is written together with a
 * view header into StateSnapshotData and read back as a sequence of events.
 */
using System;
using System.Collections.Generic;
using SydeVia.Wattle3.RawDocuments;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    public interface IStateSnapshotsSerializer
    {
        #region interface IStateSnapshotSerializer

        /// <summary>
        /// Идентификатор схемы.
        /// </summary>
        Guid SchemaId { get; }

        /// <summary>
        /// Записать событие.
        /// </summary>
        FastBytes WriteEvent(IStateSnapshotEvent @event);

        /// <summary>
        /// Прочитать событие.
        /// </summary>
        IStateSnapshotEvent ReadEvent(byte[] data);

        StateSnapshotData Write(IReadOnlyCollection<IStateSnapshotEvent> events, StateSnapshotViewHeader viewHeader);

        IEnumerable<IStateSnapshotEvent> Read(byte[] data);

        #endregion
    }
}
