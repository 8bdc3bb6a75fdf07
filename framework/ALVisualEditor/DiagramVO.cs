#region Using
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
#endregion

namespace ALVisualEditor
{
    /// <summary>
    /// The visual editor's diagram: Diagram (id, library) with SObjects/SObject (id, defid, ...) and
    /// SConnections/SConnection (id, From, To, ...). Attributes and child elements the model does not name
    /// are kept as they come, so a diagram goes back to XML unchanged.
    /// </summary>
    [XmlRoot("Diagram")]
    public class DiagramVO
    {
        [XmlAttribute("id")]
        public string id;

        [XmlAttribute("library")]
        public string library;

        [XmlArray("SObjects")]
        [XmlArrayItem("SObject")]
        public List<SObjectVO> SObjects = new List<SObjectVO>();

        [XmlArray("SConnections")]
        [XmlArrayItem("SConnection")]
        public List<SConnectionVO> SConnections = new List<SConnectionVO>();

        [XmlAnyAttribute]
        public XmlAttribute[] OtherAttributes;

        [XmlAnyElement]
        public XmlElement[] OtherElements;
    }

    /// <summary>A shape of the diagram: an instance of a library definition (defid).</summary>
    public class SObjectVO
    {
        [XmlAttribute("id")]
        public string id;

        [XmlAttribute("defid")]
        public string defid;

        [XmlAnyAttribute]
        public XmlAttribute[] OtherAttributes;

        [XmlAnyElement]
        public XmlElement[] OtherElements;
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

        [XmlAnyAttribute]
        public XmlAttribute[] OtherAttributes;

        [XmlAnyElement]
        public XmlElement[] OtherElements;
    }
}
