/*
 * Defines the abstract base for view-level snapshot events, which are keyed only by a view
 * identity and a revision. It forwards both values to the chain-object base class.
 */
using System;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.ObjectsChains.Slim;
namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

public abstract class BaseSlimViewStateSnapshotEvent<TViewIdentity, TRevision> :
    BaseSlimChainObjectWithRevision<TRevision, TViewIdentity>
    where TViewIdentity: IEquatable<TViewIdentity>
    where TRevision: IComparable<TRevision>
{
    /// <summary>
    /// The base constructor takes identity first, so the arguments are swapped here. Keep this
    /// order if either signature changes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    protected BaseSlimViewStateSnapshotEvent(TRevision revision, TViewIdentity identity) :
        base(identity, revision)
    {
    }
}
