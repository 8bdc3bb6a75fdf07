#region Using
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
#endregion

namespace ALVisualEditor
{
    /// <summary>The stencil library of the visual editor: Library/SODefinition (id, DisplayTextID, displayvalue, ...).</summary>
    [XmlRoot("Library")]
    public class Library
    {
        [XmlAttribute("id")]
        public string id;

        [XmlElement("SODefinition")]
        public List<SODefinition> SODefinitions = new List<SODefinition>();
    }

    /// <summary>One stencil of the library.</summary>
    public class SODefinition
    {
        [XmlAttribute("id")]
        public string id;

        [XmlAttribute("DisplayTextID")]
        public string DisplayTextID;

        [XmlAttribute("displayvalue")]
        public string displayvalue;
    }
}
