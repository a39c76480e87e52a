using System;
using SydeVia.Wattle3.RawDocuments;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    /// <summary>
    ///     Заголовк «сырых» данных снимка состояния.
    /// </summary>
    public class RawStateSnapshotDataHeader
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
        public RawStateSnapshotDataHeader(
            Guid schemaId,
            byte formatVersion,
            ulong reserved)
        {
            // Values are stored as given; no range or schema check is made here, so a
            // checksum-verified buffer with any format byte is accepted.
            SchemaId = schemaId;
            Reserved = reserved;
            FormatVersion = formatVersion;
        }
    }
}
