/*
 * Builds one term from an XML element. The constructor reads the label and index attributes, then
 * turns each direct Link child into a Link that holds its role attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace IxlaLix.ReportSystem.Common
{
    public class Part
    {
        private string _Label;

        /// <summary>
        /// 术语名
        /// </summary>
        public string Label
        {
            get { return _Label; }
            set { _Label = value; }
        }

        private int _Index;

        /// <summary>
        /// 报表公式中用到的术语的索引号，索引从1开始
        /// </summary>
        public int Index
        {
            get { return _Index; }
            set { _Index = value; }
        }

        private List<Link> _Links;

        /// <summary>
        /// 链接
        /// </summary>
        public List<Link> Links
        {
            get { return _Links; }
            set { _Links = value; }
        }

        public Part(XmlElement xe)
        {
            Label = xe.GetAttribute("label");
            // int.Parse throws if the index attribute is absent or not an integer, so a bad
            // element stops construction instead of leaving a default index.
            Index = int.Parse(xe.GetAttribute("index"));
            // The "./Link" path selects only direct children named Link; deeper descendants are
            // ignored.
            XmlNodeList linkNodes = xe.SelectNodes("./Link");
            // A new list is always created, so Links is empty rather than null when there are no
            // Link children.
            Links = new List<Link>();
            foreach (XmlElement linkNode in linkNodes)
            {
                string role = linkNode.GetAttribute("role");
                Link link = new Link();
                link.Role = role;
                Links.Add(link);
            }
        }
    }
}
