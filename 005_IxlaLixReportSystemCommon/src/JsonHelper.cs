/*
 * Turns JSON text into objects and back with Newtonsoft.Json, creating a default JsonSerializer on
 * each call and reading from or writing to an in-memory string.
 */
using Newtonsoft.Json;
using System.IO;
using System.Runtime.CompilerServices;
namespace IxlaLix.ReportSystem.Common
{
    public class JsonHelper
    {
        /// <summary>
        /// T picks the type built from the whole string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T Deserialize<T>(string str)
        {
            JsonSerializer serializer = new JsonSerializer();
            using (StringReader sr = new StringReader(str))
            using (JsonReader reader = new JsonTextReader(sr))
            {
                return serializer.Deserialize<T>(reader);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Serialize(object obj)
        {
            JsonSerializer serializer = new JsonSerializer();
            using (StringWriter sw = new StringWriter())
            {
                serializer.Serialize(sw, obj);
                // The text is taken only after Serialize has written all of it.
                return sw.ToString();
            }
        }
    }
}
