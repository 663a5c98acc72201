using System.Text;
using Newtonsoft.Json;

namespace GarteLix
{
    /// <summary>The body of a request posted to the share server: the object as UTF-8 JSON.</summary>
    public static class ObjToByteArray
    {
        public static byte[] Convert(object obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
        }
    }
}
