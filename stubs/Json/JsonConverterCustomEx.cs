// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
// The JSON work hands on to Newtonsoft.Json.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SydeVia.Wattle3.Json.Extensions
{
    /// <summary>
    /// Идентификатор типа в JSON.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class JsonTypeIdExAttribute : Attribute
    {
        public JsonTypeIdExAttribute(string typeId)
        {
            TypeId = typeId;
        }

        public new string TypeId { get; }
    }

    /// <summary>
    /// Converter for <typeparamref name="TBase"/> objects: writes the object's own properties, its
    /// "TypeId" among them, and reads back the type registered under that id, or a
    /// <typeparamref name="TUnknown"/> (built from the type id and the raw JSON) for an id nobody
    /// registered.
    /// </summary>
    public class JsonConverterCustomEx<TBase, TUnknown> : JsonConverter
        where TBase : class
        where TUnknown : TBase
    {
        private const string TypeIdProperty = "TypeId";

        private static readonly ConcurrentDictionary<string, Type> s_types = new();

        /// <summary>
        /// Registers a type under the id of its [JsonTypeIdEx].
        /// </summary>
        public static void AddType(Type type) =>
            s_types[type.GetCustomAttribute<JsonTypeIdExAttribute>().TypeId] = type;

        public override bool CanConvert(Type objectType) => typeof(TBase).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            JObject.FromObject(value, WithoutThis(serializer)).WriteTo(writer);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var json = JObject.Load(reader);
            var typeId = (string)json[TypeIdProperty];
            if (typeId != null && s_types.TryGetValue(typeId, out var type))
            {
                return json.ToObject(type, WithoutThis(serializer));
            }

            return Activator.CreateInstance(typeof(TUnknown), typeId, json.ToString(Formatting.None));
        }

        /// <summary>
        /// The caller's other converters less this one, so that the object's own members are
        /// written and read without coming back here.
        /// </summary>
        private JsonSerializer WithoutThis(JsonSerializer serializer)
        {
            var result = new JsonSerializer();
            foreach (var converter in serializer.Converters)
            {
                if (converter != this)
                {
                    result.Converters.Add(converter);
                }
            }

            return result;
        }
    }
}
