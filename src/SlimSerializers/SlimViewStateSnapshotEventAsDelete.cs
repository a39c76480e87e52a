/*
 * Delete marker for a whole view, keyed only by the view identity and a revision, with an
 * expiration date. Like the per-identity delete marker, it never absorbs other chain objects. It
 * is consumed by state events through ISlimStateSnapshotEventAsCutoffCollect, where its revision
 * becomes the target's cutoff.
 */
using System;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.ObjectsChains;
using SydeVia.Wattle3.ObjectsChains.Slim;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

public class SlimViewStateSnapshotEventAsDelete<TViewIdentity, TRevision> : 
    BaseSlimViewStateSnapshotEvent<TViewIdentity, TRevision>,
    ISlimStateSnapshotEventAsCutoffCollect<TRevision>
    where TViewIdentity: IEquatable<TViewIdentity>
    where TRevision: IComparable<TRevision>
{
    #region ДАННЫЕ

    private readonly DateTimeOffset m_expirationDate;
    #endregion

    #region СВОЙСТВА

    public DateTimeOffset ExpirationDate
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)] 
        get => m_expirationDate;
    }
    #endregion

    #region КОНСТРУКТОРЫ

    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    public SlimViewStateSnapshotEventAsDelete(
        TRevision revision,
        TViewIdentity identity,
        DateTimeOffset expirationDate) : 
        base(revision, identity)
    {
        m_expirationDate = expirationDate;
    }
    #endregion

    #region ISlimStateSnapshotEventAsCutoffCollect

    /// <summary>
    /// Gives StateSnapshotEventHelpers.Collect access to the inherited revision, which it treats as
    /// a cutoff candidate.
    /// </summary>
    TRevision ISlimStateSnapshotEventAsCutoffCollect<TRevision>.Revision =>
        m_revision;
    #endregion

    #region НАСЛЕДУЕТСЯ: object

    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    public override string ToString() => 
        $"{{Revision:{Revision} , Identity:{Identity} , Identity:{Identity} , ExpirationDate:{ExpirationDate}}}";
    #endregion

    #region НАСЛЕДУЕТСЯ: BaseSlimObjectsChainObject<TRevision>

    /// <summary>
    /// Always false: absorbing is done by the state event that receives this marker, not by the
    /// marker itself.
    /// </summary>
    protected override bool DoCollect(ISlimChainObject<TViewIdentity> other) => false;
    #endregion
}
