/*
 * Converts the visual editor's diagram and library between XML text and the DiagramVO and Library
 * objects with XmlSerializer. Both readers go through Deserialize and cast its result; only
 * diagrams are written back.
 */
#region Using
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
#endregion

namespace ALVisualEditor
{
    /// <summary>Turns the visual editor's diagram and library between their XML and their objects.</summary>
    public class VisualEditorHelper
    {
        public static DiagramVO DeserializeDiagram(string DiagramXML)
        {
            return (DiagramVO)Deserialize(typeof(DiagramVO), DiagramXML);
        }

        public static Library DeserializeLibrary(string LibraryXML)
        {
            return (Library)Deserialize(typeof(Library), LibraryXML);
        }

        /// <summary>The diagram as Diagram XML (no declaration, no namespaces).</summary>
        public static string SerializeDiagram(DiagramVO Diagram)
        {
            XmlSerializer obj_Serializer = new XmlSerializer(typeof(DiagramVO));
            XmlSerializerNamespaces obj_Namespaces = new XmlSerializerNamespaces();
            XmlWriterSettings obj_Settings = new XmlWriterSettings();
            StringBuilder sb_Output = new StringBuilder();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // default xsi and xsd namespace declarations to the root.
            obj_Namespaces.Add("", "");
            obj_Settings.OmitXmlDeclaration = true;
            using (XmlWriter obj_Writer = XmlWriter.Create(sb_Output, obj_Settings))
            {
                obj_Serializer.Serialize(obj_Writer, Diagram, obj_Namespaces);
            }
            // The builder is read only after the using block, once disposing the writer has
            // flushed all of its output into it.
            return sb_Output.ToString();
        }

        private static object Deserialize(Type ObjectType, string InputXML)
        {
            XmlSerializer obj_Serializer = new XmlSerializer(ObjectType);
            XmlReaderSettings obj_Settings = new XmlReaderSettings();
            // A DOCTYPE in the input makes the reader throw instead of being processed, and with
            // no resolver no external resource is fetched.
            obj_Settings.DtdProcessing = DtdProcessing.Prohibit;
            obj_Settings.XmlResolver = null;
            using (XmlReader obj_Reader = XmlReader.Create(new StringReader(InputXML), obj_Settings))
            {
                return obj_Serializer.Deserialize(obj_Reader);
            }
        }
    }
}
