/*
 * Holds the whole state of a view under a single view identity and revision, together with a
 * cutoff revision that records how far the state has been pruned. The constructor requires a
 * non-null state and rejects a cutoff ranked after the event's revision; it can optionally prune
 * right away. Merging with later chain objects goes through StateSnapshotEventHelpers.Collect,
 * which uses the explicit interface members to read the revisions, move the cutoff and prune or
 * merge State. Unlike the per-identity variant, it does not override IsExpired or CleanupExpired.
 */
using System;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Common.Exceptions;
using SydeVia.Wattle3.ObjectsChains;
using SydeVia.Wattle3.ObjectsChains.Slim;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

public class SlimViewStateSnapshotEventAsState<TViewIdentity, TState, TRevision> : 
    BaseSlimViewStateSnapshotEvent<TViewIdentity, TRevision>, 
    ISlimStateSnapshotEventAsTargetCollect< TState, TRevision >
    where TViewIdentity: IEquatable<TViewIdentity>
    where TState: ISlimChainObjectState<TRevision>
    where TRevision : IComparable<TRevision>
{
    #region ДАННЫЕ

    /// <summary>
    /// The reference is readonly, but the state object itself is still changed in place by
    /// DeleteFields and CollectFields.
    /// </summary>
    protected readonly TState m_state;
    protected TRevision m_cutoffRevision;
    #endregion

    #region СВОЙСТВА

    public TState State
    {
        get => m_state;
    }

    public TRevision CutoffRevision
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] 
        get => m_cutoffRevision;
    }
    #endregion

    #region КОНСТРУКТОРЫ

    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    public SlimViewStateSnapshotEventAsState(
        TRevision revision, 
        TViewIdentity identity, 
        TState state,
        TRevision cutoffRevision,
        bool applyCutoffRevision = false) : 
        base(revision, identity)
    {
        m_state = state ?? throw new ArgumentNullException(nameof(state));
        m_cutoffRevision = cutoffRevision;

        // Throws when Revision is ranked older than CutoffRevision, since a cutoff must not lie
        // beyond the event's own revision.
        if (SlimObjectsChain.RevisionCompareTo(CutoffRevision, Revision) == RevisionCompareCodes.SecondOlder)
        {
            WattleThrowsHelper.ThrowInternalException(
                $"Отсекающая ревизия '{CutoffRevision}' объекта младше ревизии '{Revision}' объекта. " +
                $"Объект '{GetType().AssemblyQualifiedName}' , идентити '{Identity}'.");
        }

        // Pruning is opt-in; without it, fields older than the cutoff remain until a later
        // collection moves the cutoff.
        if (applyCutoffRevision)
        {
            m_state.DeleteFields(CutoffRevision);
        }
    }
    #endregion

    #region ISlimStateSnapshotEventAsTargetCollect<TState , TRevision>

    TRevision ISlimStateSnapshotEventAsTargetCollect<TState, TRevision>.Revision
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => m_revision;
    }

    /// <summary>
    /// Only the interface exposes a setter, so the cutoff can move only through the collection
    /// helper.
    /// </summary>
    TRevision ISlimStateSnapshotEventAsTargetCollect<TState, TRevision>.CutoffRevision
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => m_cutoffRevision;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => m_cutoffRevision = value;
    }

    TState ISlimStateSnapshotEventAsTargetCollect<TState, TRevision>.State
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => m_state;
    }
    #endregion

    #region НАСЛЕДУЕТСЯ: object

    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    public override string ToString() => 
        $"{{Revision:{Revision} , Identity:{Identity} , State:{State} , CutoffRevision:{CutoffRevision}}}";
    #endregion

    #region НАСЛЕДУЕТСЯ: BaseSlimObjectsChainObject<TRevision>

    /// <summary>
    /// This object is the merge target, and other is the source folded into it.
    /// </summary>
    protected override bool DoCollect(ISlimChainObject<TViewIdentity> other) =>
        StateSnapshotEventHelpers.Collect(this, other);
    #endregion
}
