/*
 * Keeps a process-wide list that associates one value of type T with each Word Document. Because
 * the fields are static in a generic class, each T has its own list and lock. Get and Set both
 * search the list under the same lock, using Document's == operator. Set stores a duplicated
 * document proxy instead of the caller's object. Entries are never removed.
 */
using NetOffice.WordApi;
using System.Collections.Generic;
using System.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class DocumentTags<T>
    {
        private static List<Data> instances = new List<Data>();
        private static object syncRoot = new object();
        public static T Get(Document document)
        {
            lock (syncRoot)
            {
                foreach (var d in instances)
                {
                    if (d.Doc == document)
                    {
                        return d.Obj;
                    }
                }
                // Returns default(T) when the document was never registered, so callers cannot
                // tell an absent entry from a stored default value.
                return default(T);
            }
        }

        public static void Set(Document document, T value)
        {
            lock (syncRoot)
            {
                var d = instances.FirstOrDefault(i => i.Doc == document);
                if (d != null)
                {
                    // An existing entry is overwritten in place, so each document keeps at most
                    // one value.
                    d.Obj = value;
                    return;
                }
                // The list holds its own proxy from DuplicateDocProxy rather than the caller's
                // object, and later lookups compare against this copy.
                var newDoc = WordHelper.DuplicateDocProxy(document);
                d = new Data()
                {
                    Doc = newDoc,
                    Obj = value
                };
                instances.Add(d);
            }
        }

        private class Data
        {
            public Document Doc { get; set; }
            public T Obj { get; set; }
        }
    }
}
