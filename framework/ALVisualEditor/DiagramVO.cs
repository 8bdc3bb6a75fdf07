#region Using
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
#endregion

namespace ALVisualEditor
{
    /// <summary>
    /// The visual editor's diagram: Diagram (id, library, name) with SObjects/SObject (id, defid, name,
    /// position, dates, duration, status) and SConnections/SConnection (id, From, To).
    /// </summary>
    [XmlRoot("Diagram")]
    public class DiagramVO
    {
        [XmlAttribute("id")]
        public string id;

        [XmlAttribute("library")]
        public string library;

        [XmlAttribute("name")]
        public string name;

        [XmlArray("SObjects")]
        [XmlArrayItem("SObject")]
        public List<SObjectVO> SObjects = new List<SObjectVO>();

        [XmlArray("SConnections")]
        [XmlArrayItem("SConnection")]
        public List<SConnectionVO> SConnections = new List<SConnectionVO>();
    }

    /// <summary>A shape of the diagram: an instance of a library definition (defid).</summary>
    public class SObjectVO
    {
        [XmlAttribute("id")]
        public string id;

        [XmlAttribute("defid")]
        public string defid;

        [XmlAttribute("name")]
        public string name;

        [XmlAttribute("x")]
        public string x;

        [XmlAttribute("y")]
        public string y;

        /// <summary>year/month/day</summary>
        [XmlAttribute("startdate")]
        public string startdate;

        /// <summary>year/month/day</summary>
        [XmlAttribute("duedate")]
        public string duedate;

        /// <summary>minutes</summary>
        [XmlAttribute("duration")]
        public string duration;

        [XmlAttribute("status")]
        public string status;
    }

    /// <summary>A connection of the diagram from one shape to another.</summary>
    public class SConnectionVO
    {
        [XmlAttribute("id")]
        public string id;

        [XmlAttribute("From")]
        public string From;

        [XmlAttribute("To")]
        public string To;
    }
}
