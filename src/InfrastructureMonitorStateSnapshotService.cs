using SydeVia.Wattle3.DomainObjects.Interfaces;
using SydeVia.Wattle3.Infrastructures.Interfaces.Monitors;
using SydeVia.Wattle3.Json;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers.Tlv;

namespace SydeVia.Wattle3.StateSnapshots.Common
{
    /// <summary>
    /// Monitor view of the whole snapshot service; the core monitor underneath carries the queue
    /// and scheduler details.
    /// </summary>
    public interface IInfrastructureMonitorStateSnapshotService : IInfrastructureMonitorDrivenObject
    {
        #region interface IInfrastructureMonitorStateSnapshotServiceCore

        /// <summary>
        /// Exposes the core monitor so callers can reach its queue, schedulers and counters.
        /// </summary>
        IInfrastructureMonitorStateSnapshotServiceCore StateSnapshotServiceCore { get; }

        #endregion

        #region interface IStateSnapshotService

        /// <summary>
        /// Clears the accumulated counters of the service.
        /// </summary>
        void ResetStatistics();

        #endregion
    }

    /// <summary>
    /// Monitor contract for the core that queues state changes and deletions, builds snapshots and
    /// compresses them.
    /// </summary>
    public interface IInfrastructureMonitorStateSnapshotServiceCore : IInfrastructureMonitorDrivenObject
    {
        /// <summary>
        /// Returns a point-in-time copy of the counters, so several values can be read together as
        /// one set.
        /// </summary>
        ISnapShotInfrastructureMonitorStateSnapshotServiceCore GetSnapShot();

        #region interface IInfrastructureMonitorStateSnapshotServiceCore

        /// <summary>
        /// Queue through which incoming state and delete events pass before processing.
        /// </summary>
        IInfrastructureMonitorQueueProcessor DomainBehaviourQueue { get; }
        /// <summary>
        /// Scheduled job that builds new snapshots from queued changes.
        /// </summary>
        IInfrastructureMonitorScheduledService SchedulerProcessDiffs { get; }
        /// <summary>
        /// Scheduled job that compresses existing snapshots; it is separate from snapshot creation.
        /// </summary>
        IInfrastructureMonitorScheduledService CompressProcessDiffs { get; }

        #endregion

        #region interface IStateSnapshotServiceCore

        /// <summary>
        /// Clears the core counters; the statistics start again from zero after the call.
        /// </summary>
        void ResetStatistics();

        #endregion
    }

    /// <summary>
    /// Интерфейс снапшот монитора IInfrastructureMonitorStateSnapshotServiceCore
    /// </summary>
    public interface ISnapShotInfrastructureMonitorStateSnapshotServiceCore : ISnapShotInfrastructureMonitorDrivenObject
    {
        #region interface IInfrastructureMonitorStateSnapshotServiceCore

        /// <summary>
        /// Кол-во добавленных состояний.
        /// </summary>
        long CountAddedStateEvents { get; }

        /// <summary>
        /// Кол-во добавленных удалений.
        /// </summary>
        long CountAddedDeleteEvents { get; }

        /// <summary>
        /// Количество ожидающих состояний на обработку.
        /// </summary>
        long CountQueuedEvents { get; }

        /// <summary>
        /// состояние снапшотов на последней итерации
        /// </summary>
        SnapshotsStatCreateNewLast CreateNewSnapshotsLastIteration { get; }

        /// <summary>
        /// состояние снапшотов на текущее время
        /// </summary>
        SnapshotsStatCreateNewOperative CreateNewSnapshotsOperative { get; }

        /// <summary>
        /// Кол-во имеющихся снапшотов
        /// </summary>
        int CountSnapshots { get; }

        /// <summary>
        /// Кол-во завершенных сжатий.
        /// </summary>
        long CountCompressCompleted { get; }

        /// <summary>
        /// Сжатие активно.
        /// </summary>
        bool CompressActive { get; }

        /// <summary>
        /// Предыдущая итерация сжатия.
        /// состояние процесса сжатия снапшотов - общая информация по всем таскам
        /// </summary>
        SnapshotsStatCompressCumulative PrevSnapshotsStatCompress { get; }

        /// <summary>
        /// Последняя итерация сжатия.
        /// состояние процесса сжатия снапшотов - общая информация по всем таскам
        /// </summary>
        SnapshotsStatCompressCumulative LastSnapshotsStatCompress { get; }

        /// <summary>
        /// На текущее время.
        /// состояние процесса сжатия снапшотов - общая информация по всем таскам
        /// </summary>
        SnapshotsStatCompressCumulative OperativeSnapshotsStatCompress { get; }

        /// <summary>
        /// Таски, которые исправили ошибку.
        /// Количество тасков исключенных из данной статистики.
        /// </summary>
        int CompressTasksCountExcluded { get; }

        #endregion
    }

    /// <summary>
    /// Same shape as the regular core monitor, but its snapshot counts event batches rather than
    /// separate state and delete events.
    /// </summary>
    public interface ISlimInfrastructureMonitorStateSnapshotServiceCore : IInfrastructureMonitorDrivenObject
    {
        /// <summary>
        /// Returns a point-in-time copy of the slim counters.
        /// </summary>
        ISlimSnapShotInfrastructureMonitorStateSnapshotServiceCore GetSnapShot();

        #region interface IInfrastructureMonitorStateSnapshotServiceCore

        /// <summary>
        /// Queue through which incoming event batches pass.
        /// </summary>
        IInfrastructureMonitorQueueProcessor DomainBehaviourQueue { get; }
        /// <summary>
        /// Scheduled job that builds new snapshots from queued events.
        /// </summary>
        IInfrastructureMonitorScheduledService SchedulerProcessDiffs { get; }
        /// <summary>
        /// Scheduled job that compresses existing snapshots.
        /// </summary>
        IInfrastructureMonitorScheduledService CompressProcessDiffs { get; }

        #endregion

        #region interface IStateSnapshotServiceCore

        /// <summary>
        /// Clears the slim core counters.
        /// </summary>
        void ResetStatistics();

        #endregion
    }

    /// <summary>
    /// Интерфейс снапшот монитора ISlimInfrastructureMonitorStateSnapshotServiceCore
    /// </summary>
    public interface ISlimSnapShotInfrastructureMonitorStateSnapshotServiceCore : ISnapShotInfrastructureMonitorDrivenObject
    {
        #region interface IInfrastructureMonitorStateSnapshotServiceCore

        /// <summary>
        /// Кол-во эвентов добавленных в очередь на обработку.
        /// </summary>
        long CountAddedEventsBatch { get; }

        /// <summary>
        /// Количество ожидающих эвентов на обработку.
        /// </summary>
        long CountQueuedEvents { get; }

        /// <summary>
        /// состояние снапшотов на последней итерации
        /// </summary>
        SnapshotsStatCreateNewLast CreateNewSnapshotsLastIteration { get; }

        /// <summary>
        /// состояние снапшотов на текущее время
        /// </summary>
        SnapshotsStatCreateNewOperative CreateNewSnapshotsOperative { get; }

        /// <summary>
        /// Кол-во имеющихся снапшотов
        /// </summary>
        int CountSnapshots { get; }

        /// <summary>
        /// Кол-во завершенных сжатий.
        /// </summary>
        long CountCompressCompleted { get; }

        /// <summary>
        /// Сжатие активно.
        /// </summary>
        bool CompressActive { get; }

        /// <summary>
        /// Предыдущая итерация сжатия.
        /// состояние процесса сжатия снапшотов - общая информация по всем таскам
        /// </summary>
        SnapshotsStatCompressCumulative PrevSnapshotsStatCompress { get; }

        /// <summary>
        /// Последняя итерация сжатия.
        /// состояние процесса сжатия снапшотов - общая информация по всем таскам
        /// </summary>
        SnapshotsStatCompressCumulative LastSnapshotsStatCompress { get; }

        /// <summary>
        /// На текущее время.
        /// состояние процесса сжатия снапшотов - общая информация по всем таскам
        /// </summary>
        SnapshotsStatCompressCumulative OperativeSnapshotsStatCompress { get; }

        /// <summary>
        /// Таски, которые исправили ошибку.
        /// Количество тасков исключенных из данной статистики.
        /// </summary>
        int CompressTasksCountExcluded { get; }

        #endregion
    }
    
    /// <summary>
    /// Per-task compression statistics. Processed records are reported as deleted, updated and
    /// unchanged when moving into the new snapshot.
    /// </summary>
    public struct SnapshotsStatCompressTask
    {
        /// <summary>
        /// Время работы таски
        /// </summary>
        public System.TimeSpan TimeWork;

        /// <summary>
        /// Время сжатия - попал в обработчик
        /// </summary>
        public System.TimeSpan TimeCompress;

        /// <summary>
        /// Время сжатия - выполнение таск потока
        /// </summary>
        public System.TimeSpan TimeCompressTaskSpecific;

        /// <summary>
        /// Время чтения данных в снапшоте
        /// </summary>
        public System.TimeSpan TimeRead;

        /// <summary>
        /// Время записи снапшота
        /// </summary>
        public System.TimeSpan TimeWrite;

        /// <summary>
        /// Кол-во обработанных записей из снапшота
        /// </summary>
        public int CountProcessed;

        /// <summary>
        /// Кол-во удаленных записей из снапшота в новый снапшот
        /// </summary>
        public int CountDeleted;

        /// <summary>
        /// Кол-во обновленных записей в снапшоте в новый снапшот
        /// </summary>
        public int CountUpdated;

        /// <summary>
        /// Кол-во неизмененных записей из снапшота в новый снапшот
        /// </summary>
        public int CountUnchanged;

        /// <summary>
        /// Тип обработчика
        /// </summary>
        public string TaskType;

        /// <summary>
        /// Номер обработчика
        /// </summary>
        public int TaskNumber;
    }
}
