/*
 * Reads and writes string values in a Word document's custom document properties by name, matching
 * names exactly through a linear scan of the property collection.
 */
using static PRILATO.Common.Utils.Logger;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// Word's Custom Property Helper.
    /// Deprecated. See Microsoft.Office.Interop.Word.DocumentProperties.
    /// For reference only.
    /// Warning : will make wps failed.
    /// </summary>
    class CustomPropertyHelper
    {
        public static string TryGetCustomPropertyValue(Document wordDoc, string propertyName)
        {
            using (var props = wordDoc.CustomDocumentProperties as DocumentProperties)
            {
                if (props != null)
                {
                    // Returns the first property with that exact name; null when no property
                    // matches or the collection isn't available.
                    foreach (DocumentProperty prop in props)
                    {
                        if (prop.Name == propertyName)
                        {
                            return prop.Value.ToString();
                        }
                    }
                    return null;
                }
                else
                    return null;
            }
        }

        public static void TrySetCustomPropertyValue(Document wordDoc, string propertyName, string value)
        {
            //Find and update
            using (var props = wordDoc.CustomDocumentProperties as DocumentProperties)
            {
                if (props != null)
                {
                    foreach (DocumentProperty prop in props)
                    {
                        if (prop.Name == propertyName)
                        {
                            // A null or empty value deletes the existing property instead of
                            // storing an empty string.
                            if (string.IsNullOrEmpty(value))
                            {
                                prop.Delete();
                            }
                            else
                            {
                                prop.Value = value;
                            }
                            return;
                        }
                    }
                    //Or create
                    if (!string.IsNullOrEmpty(value))
                        props.Add(propertyName, false, MsoDocProperties.msoPropertyTypeString, value);
                }
                else
                    LogHelper.LogErrMsg("Add custom property failed, the property set is null. ");
            }
        }
    }
}
