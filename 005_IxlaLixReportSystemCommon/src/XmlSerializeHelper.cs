using System.IO;
using System.Xml.Serialization;

namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// Turns an object into XML text and back with XmlSerializer, so only public read/write members
    /// are kept.
    /// </summary>
    public static class XmlSerializeHelper
    {
        public static string Serialize<T>(T obj)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
