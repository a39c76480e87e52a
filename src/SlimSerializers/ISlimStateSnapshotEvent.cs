/*
 * Event shapes for slim snapshots: a cutoff view exposing only a revision, a target view that also
 * carries the object state and a settable cutoff revision, and the full event with view identity,
 * revision and expiry operations.
 */
using System;
using SydeVia.Wattle3.ObjectsChains.Slim;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers
{
    public interface ISlimStateSnapshotEventAsCutoffCollect<out TRevision>
        where TRevision : IComparable<TRevision>
    {
        TRevision Revision { get; }
    }

    /// <summary>
    /// TState must be a chain state over the same TRevision, so event and state revisions share one
    /// type; the setter on CutoffRevision keeps TRevision invariant here while TState stays
    /// covariant.
    /// </summary>
    public interface ISlimStateSnapshotEventAsTargetCollect<out TState, TRevision>
        where TState : ISlimChainObjectState<TRevision>
        where TRevision : IComparable<TRevision>
    {
        /// <summary>
        /// Идентификатор ревизии события.
        /// </summary>
        TRevision Revision { get; }

        /// <summary>
        /// Идентификатор ревизии заморозки события.
        /// </summary>
        TRevision CutoffRevision { get; set; }

        /// <summary>
        /// Состояние объекта.
        /// </summary>
        TState State { get; }
    }

    public interface ISlimStateSnapshotEvent<out TViewIdentity, TIdentity, out TRevision> : ISlimChainObject<TIdentity>
        where TViewIdentity : IEquatable<TViewIdentity>
        where TIdentity : IEquatable<TIdentity>
        where TRevision : IComparable<TRevision>
    {
        /// <summary>
        /// Идентификатор сменяемости состояния.
        /// </summary>
        TViewIdentity ViewIdentity { get; }

        /// <summary>
        /// Идентификатор ревизии события.
        /// </summary>
        TRevision Revision { get; }

        /// <summary>
        /// Both expiry methods judge against a time the caller passes in.
        /// </summary>
        bool IsExpired(DateTimeOffset now);

        bool CleanupExpired(DateTimeOffset now);
    }
}
