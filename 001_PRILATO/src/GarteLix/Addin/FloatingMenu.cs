using System.Collections.Generic;
using NetOffice.WordApi;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;

namespace GarteLix.Addin
{
    /// <summary>
    /// The floating menu of a tuple or switchable section: it belongs to one content control per
    /// document and keeps that control's proxy (its callers detach it from the selection for this)
    /// until the menu is closed or moves to another control.
    /// </summary>
    internal static class FloatingMenu
    {
        private static readonly Dictionary<Document, KeyValuePair<ContentControl, MappingElementBase>> menus = new Dictionary<Document, KeyValuePair<ContentControl, MappingElementBase>>();

        public static void ShowMenu(ContentControl contentControl, MappingElementBase mapping)
        {
            Document doc = contentControl.Range.Document;
            CloseMenu(doc);
            menus[WordHelper.DuplicateDocProxy(doc)] = new KeyValuePair<ContentControl, MappingElementBase>(contentControl, mapping);
        }

        public static void CloseMenu(Document doc)
        {
            foreach (var open in new List<Document>(menus.Keys))
            {
                if (open != doc) continue;
                try { menus[open].Key.Dispose(); } catch { }
                menus.Remove(open);
            }
        }
    }
}
