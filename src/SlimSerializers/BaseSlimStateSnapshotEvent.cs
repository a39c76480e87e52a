/*
 * An abstract base for slim snapshot events. It passes identity and revision on to the
 * chain-object base and stores a view identity next to them. Deciding expiry and cleaning up
 * expired data at a given moment are left to subclasses.
 */
using System;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.ObjectsChains.Slim;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

public abstract class BaseSlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>
	: BaseSlimChainObjectWithRevision<TRevision, TIdentity>, ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>
	where TViewIdentity : IEquatable<TViewIdentity>
	where TIdentity : IEquatable<TIdentity>
	where TRevision : IComparable<TRevision>
{
	private readonly TViewIdentity m_viewIdentity;
	
	public abstract bool IsExpired(DateTimeOffset now);
	public abstract bool CleanupExpired(DateTimeOffset now);

	/// <summary>
	/// The parameters arrive as revision, identity, view, but the base constructor takes identity
	/// first, then revision.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	protected BaseSlimStateSnapshotEvent(TRevision revision, TIdentity identity, TViewIdentity viewIdentity)
		: base(identity, revision)
	{
		m_viewIdentity = viewIdentity;
	}

	public TViewIdentity ViewIdentity
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => m_viewIdentity;
	}

	/// <summary>
	/// The explicit interface member forwards to the Revision inherited from the base class.
	/// </summary>
	TRevision ISlimStateSnapshotEvent<TViewIdentity, TIdentity, TRevision>.Revision => Revision;
}
