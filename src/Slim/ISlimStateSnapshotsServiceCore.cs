/*
 * Slim snapshot service core that takes batches of events and exposes the slim monitor; its base
 * interfaces add snapshot lookup, disposal and deferred readiness.
 */
using System;
using System.Collections.Generic;
using SydeVia.Wattle3.DomainObjects.Interfaces;
using SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

namespace SydeVia.Wattle3.StateSnapshots.Common.Slim
{
    public interface ISlimStateSnapshotsServiceCore<in TViewIdentity, TIdentity> : IStateSnapshots, IDrivenObject, IDeferredReadyObject
        where TViewIdentity : IEquatable<TViewIdentity>
        where TIdentity : IEquatable<TIdentity>
    {
        #region interface IDrivenObject

        ISlimInfrastructureMonitorStateSnapshotServiceCore InfrastructureMonitor { get; }

        #endregion

        #region interface ISlimStateSnapshotsServiceCore

        /// <summary>
        /// The revision type is fixed to ulong here, and context is optional with a default of
        /// null.
        /// </summary>
        long AddEvents(IReadOnlyList<ISlimStateSnapshotEvent<TViewIdentity, TIdentity, ulong>> events, object context = null);

        #endregion
    }
}
