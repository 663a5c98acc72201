/*
 * A Json.NET converter that stores an XmlQualifiedName as one JSON string whose text is itself a
 * serialized object holding the namespace and name, and that rebuilds the qualified name from that
 * text when reading.
 */
using PRILATO.Common.Utils;
using Newtonsoft.Json;
using System;
using System.Xml;

namespace PRILATO.Common
{
    class QNameConverter : JsonConverter
    {
        private class MyQName
        {
            public string Namespace { get; set; }
            public string Name { get; set; }
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(XmlQualifiedName);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Expects the current token to be the string WriteJson produced; that text is parsed a
            // second time into MyQName.
            MyQName qName = JsonHelper.Deserialize<MyQName>(reader.Value.ToString());
            // XmlQualifiedName takes the name first and the namespace second.
            return new XmlQualifiedName(qName.Name, qName.Namespace);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            XmlQualifiedName qName = (XmlQualifiedName)value;
            MyQName nQName = new MyQName
            {
                Namespace = qName.Namespace,
                Name = qName.Name
            };
            // Writes the nested JSON as a single string value, so the property holds quoted text
            // rather than an object.
            writer.WriteValue(JsonHelper.Serialize(nQName));

        }
    }
}
