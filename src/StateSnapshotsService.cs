/*
 * Contracts for a snapshot service: producers push state or delete records keyed by a long, and
 * consumers list snapshots, walk them with TryGetNext or fetch one by id. The Core variant adds a
 * nullable revision to each push and reports through the core monitor, while IStateSnapshots joins
 * lookup with disposal.
 */
using System;
using System.Collections.Generic;
using SydeVia.Wattle3.DomainObjects.Interfaces;
using SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

namespace SydeVia.Wattle3.StateSnapshots.Common
{
    /// <summary>
    /// Identity and state types are contravariant, so a service declared for a base type can stand
    /// in where one for a derived type is expected.
    /// </summary>
    public interface IStateSnapshotsService<in TIdentity, in TState> : IStateSnapshots, IDrivenObject, IDeferredReadyObject
    {
        #region interface IDrivenObject

        IInfrastructureMonitorStateSnapshotService InfrastructureMonitor { get; }

        #endregion
        #region interface IStateSnapshotsService

        void AddState(long key, TIdentity identity, TState state, object context = null);
        void AddDelete(long key, TIdentity identity, object context = null);

        #endregion
    }

    public interface IStateSnapshotsServiceCore<in TIdentity, in TState> : IStateSnapshots, IDrivenObject, IDeferredReadyObject
    {
        #region interface IDrivenObject

        IInfrastructureMonitorStateSnapshotServiceCore InfrastructureMonitor { get; }

        #endregion

        #region interface IStateSnapshotsServiceCore

        void AddState(long key, TIdentity identity, long? revision, TState state, object context = null);
        void AddDelete(long key, TIdentity identity, long? revision, object context = null);

        #endregion
    }

    public interface IStateSnapshots : IStateSnapshotsSource, IDisposable
    {
        #region interface IStateSnapshotService

        /// <summary>
        /// Полный список имеющихся снапшотов.
        /// </summary>
        IList<StateSnapshotDescription> GetRange();
        bool TryGetNext(long? id, out StateSnapshotDescription description);
        /// <summary>
        /// The TryGet overloads, like the two TryGetNext overloads, differ only in the out
        /// parameter type, so a call with out var is ambiguous and fails to compile; declare the
        /// variable's type.
        /// </summary>
        bool TryGet(long id, out StateSnapshot snapshot);
        bool TryGet(long id, out StateSnapshotDescription description);

        #endregion
    }

    public interface IStateSnapshotsSource
    {
        #region interface IStateSnapshotService

        /// <summary>
        /// Идентификатор схемы.
        /// </summary>
        Guid SchemaId { get; }

        /// <summary>
        /// Получить следующее значение для ключа, если оно существует.
        /// </summary>
        bool TryGetNext(long? id, out StateSnapshot snapshot);

        #endregion
    }
}
