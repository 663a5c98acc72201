using NetOffice.WordApi;
using System.Collections.Generic;
using System.Linq;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// One object of type T per Word document (a per-document cache). Each closed type T has its own
    /// list; entries are never removed.
    /// </summary>
    public class DocumentTags<T>
    {
        private static List<Data> instances = new List<Data>();
        private static object syncRoot = new object();

        /// <summary>default(T) when the document has no entry.</summary>
        public static T Get(Document document)
        {
            lock (syncRoot)
            {
                var d = instances.FirstOrDefault(i => i.Doc == document);
                return d != null ? d.Obj : default(T);
            }
        }

        public static void Set(Document document, T value)
        {
            lock (syncRoot)
            {
                var d = instances.FirstOrDefault(i => i.Doc == document);
                if (d != null)
                {
                    d.Obj = value;
                    return;
                }
                // A proxy of its own is kept, so the caller may dispose theirs.
                instances.Add(new Data { Doc = WordHelper.DuplicateDocProxy(document), Obj = value });
            }
        }

        private class Data
        {
            public Document Doc { get; set; }
            public T Obj { get; set; }
        }
    }
}
