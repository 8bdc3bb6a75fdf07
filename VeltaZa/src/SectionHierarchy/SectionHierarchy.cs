/*
 * Declares XML-serializable shapes for two structures. One is a flat SECTIONCOLLECTION root
 * holding SECTION records, whose child elements are all kept as plain strings. The other is a
 * recursive TreeNodes root whose TreeNode entries carry attributes and nest further TreeNode
 * elements. Both collection types subclass List, so XmlSerializer reads and writes their items
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace VeltaZa.SectionHierarchy
{
    [Serializable()]
    [XmlRoot("SECTIONCOLLECTION")]
    public class SectionCollection : List<SECTION>
    {
    }

    [Serializable()]
    public class SECTION
    {
        [XmlElement("SECTIONID")]
        public string SECTIONID;

        [XmlElement("PATH")]
        public string PATH;

        [XmlElement("NAME")]
        public string NAME;

        [XmlElement("ACCESSRIGHT")]
        public string ACCESSRIGHT;

        [XmlElement("MARKEDASDELETED")]
        public string MARKEDASDELETED;
    }

    [Serializable()]
    [XmlRoot("TreeNodes")]
    public class TreeNodes : List<TreeNode>
    {
    }

    [Serializable()]
    public class TreeNode
    {
        [XmlAttribute("NodeData")]
        public string NodeData = "";

        [XmlAttribute("Text")]
        public string Text = "";

        [XmlAttribute("Path")]
        public string Path = "";

        /// <summary>
        /// A node whose Access attribute is missing keeps this read default after deserialization.
        /// </summary>
        [XmlAttribute("Access")]
        public string Access = "read";

        /// <summary>
        /// Children are written as repeated TreeNode elements directly inside the parent, with no
        /// wrapper element. The list starts empty, so leaf nodes need no null check.
        /// </summary>
        [System.Xml.Serialization.XmlElement("TreeNode")]
        public List<TreeNode> SubNodes = new List<TreeNode>();
    }
}
