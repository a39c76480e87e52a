// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Собирает отображаемые имена известных констант.
    /// </summary>
    public static class WellknowConstantsHelper
    {
        /// <summary>
        /// Assigns a new table of the public static fields of <paramref name="type"/> whose value
        /// is a <typeparamref name="TKey"/> and that carry [Description]: value → description.
        /// </summary>
        public static void CollectDisplayNames<TKey>(ref IReadOnlyDictionary<TKey, string> displayNames, Type type)
        {
            var result = new Dictionary<TKey, string>();
            result.CollectDisplayNames(type);
            displayNames = result;
        }

        /// <summary>
        /// Adds the display names of <paramref name="type"/>'s constants to the table; a value met
        /// again takes the later description.
        /// </summary>
        public static void CollectDisplayNames<TKey>(this IDictionary<TKey, string> displayNames, Type type)
        {
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var description = field.GetCustomAttribute<DescriptionAttribute>();
                if (field.FieldType == typeof(TKey) && description != null)
                {
                    displayNames[(TKey)field.GetValue(null)] = description.Description;
                }
            }
        }
    }

    /// <summary>
    /// Расширения типов.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// The public instance properties of the type, inherited ones included.
        /// </summary>
        public static PropertyInfo[] GetObjectProperties(this Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
    }
}
