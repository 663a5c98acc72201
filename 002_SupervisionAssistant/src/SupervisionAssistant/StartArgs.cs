/*
 * Plain data classes that travel as JSON. StartArgs holds launch parameters and can serialize
 * itself or be parsed back from text. The upload classes only carry request and answer fields.
 */
using PRILATO.Common.Utils;
using System;

namespace SupervisionAssistant
{
    public class StartArgs
    {
        public string userId { get; set; }
        public string tokenValue { get; set; }
        public string fileId { get; set; }
        public string serverName { get; set; }
        public string fileName { get; set; }
        public string md5 { get; set; }
        /// <summary>
        /// 编辑标记 0为本机电脑启动，1为网页端启动
        /// </summary>
        public string editFlag { get; set; }
        public string downloadTaskId { get; set; }
        /// <summary>
        /// Serializes the whole object through JsonHelper, so every public property is included.
        /// </summary>
        public string ToJson()
        {
            return JsonHelper.Serialize(this);
        }
        /// <summary>
        /// Any exception from deserialization, such as one caused by malformed text, gives null
        /// instead of propagating. Callers must check the result for null.
        /// </summary>
        public static StartArgs TryParseFromJson(string json)
        {
            try
            {
                return JsonHelper.Deserialize<StartArgs>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
    public class UploadFileANS
    {
        public string result { get; set; }
        public string fileId { get; set; }
    }
    public class UploadFileInfoANS
    {
        public bool result { get; set; }
        public string error { get; set; }
    }
    public class UploadFileInfoREQ
    {
        public string tokenValue { get; set; }
        public string uploadFileId { get; set; }
        public string fileId { get; set; }
    }
}
