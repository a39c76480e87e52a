using System;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    /// <summary>
    ///     Информция о заголовке снимка состояния представления.
    /// </summary>
    public class StateSnapshotViewHeaderInfo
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
        ///     Идентификатор схемы «сырых» данных.
        /// </summary>
        public readonly Guid SchemaId;

        /// <summary>
        ///     Версия формата сериализации «сырых» данных.
        /// </summary>
        public readonly byte FormatVersion;

        /// <summary>
        ///     Зарезервировано.
        /// </summary>
        public readonly ulong Reserved;

        /// <summary>
        ///     Количество.
        /// </summary>
        public readonly int Count;

        /// <summary>
        ///     Компрессор.
        /// </summary>
        public readonly byte Compressor;

        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="schemaId">Идентификатор схемы «сырых» данных.</param>
        /// <param name="formatVersion">Версия формата сериализации «сырых» данных.</param>
        /// <param name="reserved">Зарезервировано.</param>
        /// <param name="count">Количество.</param>
        /// <param name="compressor">Компрессор.</param>
        /// <param name="id">Id.</param>
        /// <param name="version">Вервсия.</param>
        /// <param name="createDate">Дата создания.</param>
        /// <param name="modificationDate">Дата изменения.</param>
        public StateSnapshotViewHeaderInfo(Guid schemaId,
            byte formatVersion,
            ulong reserved,
            int count,
            byte compressor,
            long id,
            long version,
            DateTimeOffset createDate,
            DateTimeOffset modificationDate)
        {
            // Assignment order differs from the parameter order and has no effect; each field is
            // readonly, so the object is immutable after construction.
            SchemaId = schemaId;
            Reserved = reserved;
            // Count and Compressor are stored without range checks; the meaning of the compressor
            // byte is not defined in this type.
            Count = count;
            Compressor = compressor;
            FormatVersion = formatVersion;
            Id = id;
            Version = version;
            CreateDate = createDate;
            ModificationDate = modificationDate;
        }
    }
}
