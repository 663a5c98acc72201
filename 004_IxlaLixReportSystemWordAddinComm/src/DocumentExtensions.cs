using System.Collections.Generic;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>The WordHelper methods some callers write in extension form.</summary>
    public static class DocumentExtensions
    {
        /// <summary>
        /// Both methods forward to WordHelper unchanged, so their behavior, null documents
        /// included, is WordHelper's.
        /// </summary>
        public static Dictionary<string, ContentControl> GetAllContentControlsDic(this Document wordDocument)
        {
            return WordHelper.GetAllContentControlsDic(wordDocument);
        }

        public static Document DuplicateDocProxy(this Document doc)
        {
            return WordHelper.DuplicateDocProxy(doc);
        }
    }
}
