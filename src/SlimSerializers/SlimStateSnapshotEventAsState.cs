/*
 * Wraps the state of one identity inside a view together with a cutoff revision. The cutoff marks
 * how far the state has been pruned. The constructor rejects a cutoff that the revision comparison
 * places after the event's own revision, and can optionally prune the state at once. Later, when
 * the chain collects another object into this one, DoCollect hands both objects to
 * StateSnapshotEventHelpers.Collect. That helper reads and moves the cutoff through the explicit
 * interface setter and merges or prunes State in place. Expiry checks and expired-field cleanup
 * are delegated to the state object.
 */
using System;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Common.Exceptions;
using SydeVia.Wattle3.ObjectsChains;
using SydeVia.Wattle3.ObjectsChains.Slim;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

public class SlimStateSnapshotEventAsState<TViewIdentity, TState, TIdentity, TRevision> : 
    BaseSlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>, 
    ISlimStateSnapshotEventAsTargetCollect< TState, TRevision >
    where TViewIdentity: IEquatable<TViewIdentity>
    where TState: ISlimChainObjectState<TRevision>
    where TIdentity: IEquatable<TIdentity>
    where TRevision : IComparable<TRevision>
{
    #region ДАННЫЕ

    protected TState m_state;
    /// <summary>
    /// Not readonly, because the helper advances it through the interface setter during collection.
    /// </summary>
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
    public SlimStateSnapshotEventAsState(
        TRevision revision, 
        TIdentity identity, 
        TViewIdentity viewIdentity,
        TState state,
        TRevision cutoffRevision,
        bool applyCutoffRevision = false) : 
        base(revision, identity, viewIdentity)
    {
        m_state = state ?? throw new ArgumentNullException(nameof(state));
        m_cutoffRevision = cutoffRevision;

        // SecondOlder means Revision is ranked older than CutoffRevision. A cutoff beyond the
        // event's own revision is treated as an internal error.
        if (SlimObjectsChain.RevisionCompareTo(CutoffRevision, Revision) == RevisionCompareCodes.SecondOlder)
        {
            WattleThrowsHelper.ThrowInternalException(
                $"Отсекающая ревизия '{CutoffRevision}' объекта младше ревизии '{Revision}' объекта. " +
                $"Объект '{GetType().AssemblyQualifiedName}' , идентити '{Identity}'.");
        }

        // When false, the state is kept exactly as given, and pruning happens only when Collect
        // later moves the cutoff.
        if (applyCutoffRevision)
        {
            m_state.DeleteFields(CutoffRevision);
        }
    }
    #endregion

    #region ISlimObjectsChainEnvelopeObject

    /// <summary>
    /// m_state is protected and writable, so a subclass could clear it. In that case both this
    /// check and CleanupExpired report false instead of throwing.
    /// </summary>
    public override bool IsExpired(DateTimeOffset now) =>
        m_state != null && m_state.IsExpired(now);
    #endregion

    #region ISlimObjectsChainPayloadInfo

    public override bool CleanupExpired(DateTimeOffset now) => 
        m_state != null && m_state.DeleteExpiredFields(now);
    #endregion

    #region ISlimStateSnapshotEventAsTargetCollect<TState , TRevision>

    TRevision ISlimStateSnapshotEventAsTargetCollect<TState, TRevision>.Revision
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => m_revision;
    }

    /// <summary>
    /// The setter exists only on the interface, so only code that holds the event as
    /// ISlimStateSnapshotEventAsTargetCollect can move the cutoff. The public CutoffRevision
    /// property stays read-only.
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
        $"{{Revision:{Revision} , Identity:{Identity} , ViewIdentity:{ViewIdentity} , State:{State} , CutoffRevision:{CutoffRevision}}}";
    #endregion

    #region НАСЛЕДУЕТСЯ: BaseSlimObjectsChainObject<TRevision>

    /// <summary>
    /// This event is the target. The other object is the source that gets absorbed, and the
    /// helper's result says whether anything changed.
    /// </summary>
    protected override bool DoCollect(ISlimChainObject<TIdentity> other) =>
        StateSnapshotEventHelpers.Collect(this, other);
    #endregion
}
