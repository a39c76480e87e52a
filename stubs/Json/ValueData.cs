// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
using System;

namespace SydeVia.Wattle3.Json.ValueData
{
    /// <summary>
    /// Отмечает обёртку значения и тип данных, который она несёт.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ValueDataAttribute : Attribute
    {
        public ValueDataAttribute(Type dataType)
        {
            DataType = dataType;
        }

        public Type DataType { get; }
    }

    /// <summary>
    /// Значение с идентификатором типа.
    /// </summary>
    public abstract class BaseValueData
    {
        protected BaseValueData(string typeId)
        {
            TypeId = typeId;
        }

        public string TypeId { get; }
    }

    /// <summary>
    /// Значение с данными типа <typeparamref name="T"/>.
    /// </summary>
    public abstract class TypedValueData<T> : BaseValueData
    {
        protected TypedValueData(string typeId, T data)
            : base(typeId)
        {
            Data = data;
        }

        public T Data { get; }
    }

    /// <summary>
    /// Значение, тип которого никто не зарегистрировал: хранит исходный JSON.
    /// </summary>
    public sealed class UnknownValueData : BaseValueData
    {
        public UnknownValueData(string typeId, string rawJson)
            : base(typeId)
        {
            RawJson = rawJson;
        }

        public string RawJson { get; }
    }
}
