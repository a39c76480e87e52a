/*
 * Represents a delete marker for one identity inside a view, carrying a revision and an expiration
 * date. Within a chain it does not absorb other objects: DoCollect returns false. Instead, state
 * events absorb it through StateSnapshotEventHelpers.Collect, which sees it through
 * ISlimStateSnapshotEventAsCutoffCollect and uses its revision as a new cutoff. The marker has no
 * fields of its own to clean up; it simply becomes expired once ExpirationDate is reached.
 */
using System;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.ObjectsChains;
using SydeVia.Wattle3.ObjectsChains.Slim;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

public class SlimStateSnapshotEventAsDelete<TViewIdentity, TIdentity, TRevision> : 
    BaseSlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>,
    ISlimStateSnapshotEventAsCutoffCollect<TRevision>
    where TViewIdentity: IEquatable<TViewIdentity>
    where TIdentity: IEquatable<TIdentity>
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
    public SlimStateSnapshotEventAsDelete(
        TRevision revision,
        TIdentity identity,
        TViewIdentity viewIdentity,
        DateTimeOffset expirationDate) : 
        base(revision, identity, viewIdentity)
    {
        m_expirationDate = expirationDate;
    }
    #endregion

    #region ISlimStateSnapshotEventAsCutoffCollect

    /// <summary>
    /// Exposes the inherited revision through the interface so the helper can read it as a cutoff
    /// candidate without knowing the concrete generic type.
    /// </summary>
    TRevision ISlimStateSnapshotEventAsCutoffCollect<TRevision>.Revision => m_revision;
    #endregion

    #region ISlimObjectsChainEnvelopeObject

    /// <summary>
    /// The comparison is inclusive: when now equals ExpirationDate, the marker already counts as
    /// expired.
    /// </summary>
    public override bool IsExpired(DateTimeOffset now) => now >= ExpirationDate;
    #endregion

    #region ISlimObjectsChainPayloadInfo

    /// <summary>
    /// There are no expirable fields to drop, so cleanup never reports a change.
    /// </summary>
    public override bool CleanupExpired(DateTimeOffset now) => false;
    #endregion

    #region НАСЛЕДУЕТСЯ: object

    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    public override string ToString() => 
        $"{{Revision:{Revision} , Identity:{Identity} , ViewIdentity:{ViewIdentity} , ExpirationDate:{ExpirationDate:O} }}"; 
    #endregion

    #region НАСЛЕДУЕТСЯ: BaseSlimObjectsChainObject<TRevision>

    /// <summary>
    /// A delete marker never merges another object into itself.
    /// </summary>
    protected override bool DoCollect(ISlimChainObject<TIdentity> other) => false;
    #endregion
}
