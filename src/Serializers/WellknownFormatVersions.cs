using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    /// <summary>
    ///     Известные константные значения версий формата сериализации.
    /// </summary>
    public static class WellknownFormatVersions
    {
        /// <summary>
        /// Display names are collected once, when the type is first used, before any caller can
        /// read DisplayNames.
        /// </summary>
        static WellknownFormatVersions()
        {
            // The declaring type is passed so that this class's constants and their Description
            // attributes are the source of the names.
            WellknowConstantsHelper.CollectDisplayNames(
                ref DisplayNames,
                MethodBase.GetCurrentMethod().DeclaringType);
        }

        /// <summary>
        ///     Словарь отображаемых имён для констант.
        /// </summary>
        public static readonly IReadOnlyDictionary<byte, string> DisplayNames;

        /// <summary>
        ///     Поля состояния сохраняются как TLV данные
        /// </summary>
        [Description("Поля состояния сохраняются как TLV данные")]
        public const byte Tlv = 1;

        /// <summary>
        ///     Поля состояния сохраняются как TLV данные (оптимизация LEB128)
        /// </summary>
        [Description("Поля состояния сохраняются как TLV данные (оптимизация LEB128)")]
        public const byte Tlv2 = 2;

        /// <summary>
        ///     Получить отображаемое имя константы.
        /// </summary>
        /// <param name="id">Id константы.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetDisplayName(byte id)
        {
            // An unknown version does not fail: for example, GetDisplayName(7) returns the string
            // "7".
            if (DisplayNames.TryGetValue(id, out string displayName))
            {
                return displayName;
            }

            return id.ToString();
        }
    }
}
