/*
 * Keeps a list of comment records in a Word document's custom XML parts, stored as JSON inside a
 * CDATA section under a namespaced root. SaveToDoc removes every existing part in SchemNamespace
 * and writes at most one new part, with the list deduplicated by Id. GetCommentInfo reads it back
 * only when exactly one such part exists. Both methods find the part by this namespace, so
 * changing SchemNamespace leaves data already saved in documents unreadable.
 */
using IxlaLix.ReportSystem.Common;
using System;
using NetOffice.WordApi;
using static IxlaLix.ReportSystem.WordAddinCommon.LogHelperLocator;
using System.Xml.Linq;
using System.Collections.Generic;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// 存储批注删除信息
    /// </summary>
    public class DeteleViewInfo
    {
        /// <summary>
        /// 保存信息的CustomXMLParts命名空间。
        /// </summary>
        public static string SchemNamespace = "http://IxlaLix.ReportSystem.WordAddin.DeteleViewInfo";

        /// <summary>
        /// 检查部件是否保存命名空间
        /// </summary>
        public static string Check_NSLocalName = "DeteleViewInfo";

        /// <summary>
        /// 根节点
        /// </summary>
        public static string Root_XElement = "Root";

        /// <summary>
        /// 要删除的批注列表
        /// </summary>
        private List<DeteleView> _deteleViews;

        /// <summary>
        /// 获取批注删除信息
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        public static DeteleViewInfo GetCommentInfo(Document wordDoc)
        {
            using (var CustomXMLParts = wordDoc.CustomXMLParts)
            {
                var parts = CustomXMLParts.SelectByNamespace(SchemNamespace);
                // Zero parts and more than one part both fall through to return null, so a
                // document holding duplicate parts reads as having no info.
                if (parts.Count == 1)
                {
                    foreach (var part in parts)
                    {
                        try
                        {
                            // The root's Value yields the CDATA text written by ToXML, which is
                            // the JSON handed to the deserializer; the loop returns on its first
                            // pass.
                            var ele = XElement.Parse(part.XML);
                            return JsonHelper.Deserialize<DeteleViewInfo>(ele.Value);
                        }
                        catch (Exception ex)
                        {
                            // Malformed XML or JSON is logged and reported as null rather than
                            // thrown, so callers see the same result as for a missing part.
                            LogHelper.LogErrMsg(ex);
                            return null;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 保存信息到文档
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="deteleViewInfo"></param>
        public static void SaveToDoc(Document wordDoc, DeteleViewInfo deteleViewInfo)
        {
            using (var CustomXMLParts = wordDoc.CustomXMLParts)
            {
                var parts = CustomXMLParts.SelectByNamespace(SchemNamespace);
                // Deleting first keeps the document at one part per namespace, which
                // GetCommentInfo requires; passing null to SaveToDoc therefore just clears the
                // stored info.
                foreach (var p in parts)
                {
                    p.Delete();
                }
                if (deteleViewInfo != null)
                {
                    DeteleViewInfo newGxViewInfo = new DeteleViewInfo();
                    foreach (var item in deteleViewInfo.DeteleViews)
                    {
                        // Only the first view per Id is kept: Ids a, b, a store two entries, a and
                        // b, with the first a's content and date.
                        if (!newGxViewInfo.DeteleViews.Exists(c => c.Id == item.Id))
                        {
                            newGxViewInfo.DeteleViews.Add(item);
                        }
                    }
                    CustomXMLParts.Add(newGxViewInfo.ToXML());
                }
            }
        }

        /// <summary>
        /// 创建一个删除批注的信息
        /// </summary>
        public DeteleViewInfo()
        {
            DeteleViews = new List<DeteleView>();
        }

        /// <summary>
        /// 保存要删除的批注信息。
        /// </summary>
        public List<DeteleView> DeteleViews
        {
            get { return _deteleViews; }
            set { _deteleViews = value; }
        }


        /// <summary>
        /// 构造xml
        /// </summary>
        /// <returns></returns>
        protected string ToXML()
        {
            XNamespace ns = SchemNamespace;
            XElement xe = new XElement(ns + Root_XElement,
                new XAttribute(XNamespace.Xmlns + Check_NSLocalName, ns.NamespaceName));
            xe.Add(new XCData(JsonHelper.Serialize(this)));
            XDocument xDoc = new XDocument();
            xDoc.Add(xe);
            return xDoc.ToString();
        }

        /// <summary>
        /// 要删除的批注
        /// </summary>
        public class DeteleView
        {
            /// <summary>
            /// 批注的ID（唯一的）
            /// </summary>
            public string Id { get; set; }
            /// <summary>
            /// 批注的内容
            /// </summary>
            public string Content { get; set; }
            /// <summary>
            /// 批注的日期
            /// </summary>
            public string DateStr { get; set; }
        }
    }
}
