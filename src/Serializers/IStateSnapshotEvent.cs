/*
 * Chain object over long that judges expiry against a time the caller passes in.
 */
using System;
using SydeVia.Wattle3.ObjectsChains;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    public interface IStateSnapshotEvent : IChainObject<long>
    {
        bool IsExpired(DateTimeOffset now);
    }
}
