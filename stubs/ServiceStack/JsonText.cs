// Part of the local ServiceStack stand-in: the JSON settings its client uses, handed to
// Newtonsoft.Json (enums by name, nulls left out, like ServiceStack's own serializer).
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ServiceStack.Text
{
    internal static class JsonText
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        };

        public static string Serialize(object value) => JsonConvert.SerializeObject(value, Settings);

        /// <summary>An empty body gives default(T); JSON that does not fit T gives a SerializationException.</summary>
        public static T Deserialize<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return default(T);
            try
            {
                return JsonConvert.DeserializeObject<T>(json, Settings);
            }
            catch (JsonException ex)
            {
                throw new SerializationException(ex.Message, ex);
            }
        }
    }
}
