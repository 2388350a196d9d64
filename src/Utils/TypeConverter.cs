/*
 * Reads JSON declared as base type T into the concrete class named by its "Type" field; each
 * subclass supplies the name-to-class map. ReadJson loads the object, picks the class, and
 * deserializes it with the same serializer. Writing falls back to default serialization.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace App.Utils
{
    /// <summary>
    /// Reads a T as the concrete type that its "Type" field names. Writing stays Newtonsoft's own.
    /// </summary>
    public abstract class TypeConverter<T> : JsonConverter
    {
        public override bool CanWrite => false;

        protected abstract Type ConcreteType(string type);

        public override bool CanConvert(Type objectType)
        {
            // The match is exact, so the concrete class that ToObject asks for does not come back
            // to this converter and recurse.
            return objectType == typeof(T);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            JObject json = JObject.Load(reader);
            // A missing "Type" field passes null to ConcreteType.
            return json.ToObject(ConcreteType(json["Type"]?.ToString()), serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
