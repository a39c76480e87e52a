/*
 * Serializer contract for slim events under one schema id with two paths: WriteEvents and
 * ReadEvents turn a bare event collection into FastBytes and back, while Write and Read pair the
 * collection with a snapshot view header inside StateSnapshotData.
 */
using System;
using System.Collections.Generic;
using SydeVia.Wattle3.RawDocuments;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers
{
    /// <summary>
    /// Event identities only need equality, while event revisions and snapshot identity and
    /// revision must be comparable, so they can be put in order.
    /// </summary>
    public interface ISlimStateSnapshotsSerializer<TViewIdentity, TIdentity, TRevision, TSnapshotIdentity, TSnapshotRevision>
        where TViewIdentity : IEquatable<TViewIdentity>
        where TIdentity : IEquatable<TIdentity>
        where TRevision : IComparable<TRevision>
        where TSnapshotIdentity : IComparable<TSnapshotIdentity>
        where TSnapshotRevision : IComparable<TSnapshotRevision>
    {
        #region interface ISlimStateSnapshotsSerializer

        /// <summary>
        /// Идентификатор схемы.
        /// </summary>
        Guid SchemaId { get; }

        /// <summary>
        /// Записать эвенты.
        /// </summary>
        FastBytes WriteEvents(IReadOnlyCollection<ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>> events);

        /// <summary>
        /// Прочитать эвенты.
        /// </summary>
        IEnumerable<ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>> ReadEvents(byte[] data);

        StateSnapshotData Write(IReadOnlyCollection<ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>> events, SlimStateSnapshotViewHeader<TSnapshotIdentity, TSnapshotRevision> viewHeader);

        IEnumerable<ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>> Read(byte[] data);

        #endregion
    }
}
