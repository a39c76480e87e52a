using System;
using SydeVia.Wattle3.RawDocuments;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    /// <summary>
    ///     Заголовк «сырых» данных истории снимков состояний.
    /// </summary>
    public class RawStateSnapshotEventHeader
    {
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
        ///     Конструктор.
        /// </summary>
        /// <param name="schemaId">Идентификатор схемы «сырых» данных.</param>
        /// <param name="formatVersion">Версия формата сериализации «сырых» данных.</param>
        /// <param name="reserved">Зарезервировано.</param>
        public RawStateSnapshotEventHeader(
            Guid schemaId,
            byte formatVersion,
            ulong reserved)
        {
            // Values are stored as given; the format byte is not checked against
            // WellknownFormatVersions, so callers decide whether the version is supported.
            SchemaId = schemaId;
            Reserved = reserved;
            FormatVersion = formatVersion;
        }
    }
}
