using System;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    /// <summary>
    ///     Внутренний заголовок.
    /// </summary>
    public class StateSnapshotViewHeader
    {
        /// <summary>
        ///     Id.
        /// </summary>
        public readonly long Id;

        /// <summary>
        ///     Вервсия.
        /// </summary>
        public readonly long Version;

        /// <summary>
        ///     Дата создания.
        /// </summary>
        public readonly DateTimeOffset CreateDate;

        /// <summary>
        ///     Дата изменения.
        /// </summary>
        public readonly DateTimeOffset ModificationDate;

        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="version">Вервсия.</param>
        /// <param name="createDate">Дата создания.</param>
        /// <param name="modificationDate">Дата изменения.</param>
        public StateSnapshotViewHeader(
            long id,
            long version,
            DateTimeOffset createDate,
            DateTimeOffset modificationDate)
        {
            // The fields are readonly and no relation between the two dates or a version range is
            // enforced here.
            Id = id;
            Version = version;
            CreateDate = createDate;
            ModificationDate = modificationDate;
        }
    }
}
