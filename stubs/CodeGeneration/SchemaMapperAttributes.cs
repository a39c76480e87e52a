// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
// Declarations only: the host's schema mapper reads them; nothing in this library does.
using System;

namespace SydeVia.Wattle3.CodeGeneration.Common
{
    /// <summary>
    /// Что делать со строкой при удалении объекта.
    /// </summary>
    public enum SchemaMapperDeleteMode
    {
        None,
        Transfer
    }

    /// <summary>
    /// Как поле обновляется.
    /// </summary>
    public enum SchemaMapperFieldUpdateMode
    {
        Full,
        GetForStoreProcedure
    }

    /// <summary>
    /// Отображение класса полей на таблицу.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SchemaMapperAttribute : Attribute
    {
        public bool IsOverrideTableName { get; set; }

        public SchemaMapperDeleteMode DeleteMode { get; set; }

        public string DbTableName { get; set; }
    }

    /// <summary>
    /// Таблица имеет поле доступности.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SchemaMapperAvailableFieldAttribute : Attribute
    {
    }

    /// <summary>
    /// Таблица имеет поле ревизии.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SchemaMapperRevisionFieldAttribute : Attribute
    {
        public bool IsVersion { get; set; }
    }

    /// <summary>
    /// Отображение поля на колонку.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SchemaMapperFieldAttribute : Attribute
    {
        public SchemaMapperFieldAttribute(Type fieldType)
        {
            FieldType = fieldType;
        }

        public Type FieldType { get; }

        public bool Where { get; set; }

        public bool Order { get; set; }

        public bool DbIsNull { get; set; }

        public SchemaMapperFieldUpdateMode UpdateMode { get; set; }
    }
}
