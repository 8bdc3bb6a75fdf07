// Stand-in for the type-management facade (assembly TMSFacade): the schema (types) associated with a
// type, from the TYPEINFO entities of the one entity store (stubs/AppServer/EntityStore.cs):
// TYPEINFO (TYPEINFOID, TYPENAME, OBJECTTYPE ENTITY|FACET, ...) linked by TYPE_ASSOCIATEDTYPE, answered as
// TYPEINFOCOLLECTION/TYPE (TYPEID, ...).
using System;
using System.Text;
using System.Xml;
using Welbeza.AppServer;

namespace Welbeza.Solutions.Facade.TMSFacade
{
    public class TMFacade
    {
        private string m_TenantName;

        public TMFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            m_TenantName = TenantName;
        }

        /// <summary>
        /// TYPEINFOCOLLECTION of the types of AssociatedObjectType associated with the type ObjectType/TypeName
        /// (Direction is kept for the signature). Error XML when the type does not exist.
        /// </summary>
        public string GetAssociatedSchemaByName(string ObjectType, string TypeName, string AssociatedObjectType, string Direction, out string SchemaXML)
        {
            EntityStore obj_Store = EntityStore.ForTenant(m_TenantName);
            SchemaXML = null;
            foreach (XmlElement xmlType in obj_Store.GetEntities("TYPEINFO"))
            {
                if (xmlType["TYPENAME"] == null || !string.Equals(xmlType["TYPENAME"].InnerText, TypeName, StringComparison.OrdinalIgnoreCase)) continue;
                if (xmlType["OBJECTTYPE"] != null && !string.Equals(xmlType["OBJECTTYPE"].InnerText, ObjectType, StringComparison.OrdinalIgnoreCase)) continue;
                StringBuilder sb_Output = new StringBuilder("<TYPEINFOCOLLECTION>");
                foreach (XmlElement xmlAssociated in obj_Store.GetRelated(xmlType["TYPEINFOID"].InnerText, "TYPE_ASSOCIATEDTYPE"))
                {
                    if (xmlAssociated["OBJECTTYPE"] == null || string.Equals(xmlAssociated["OBJECTTYPE"].InnerText, AssociatedObjectType, StringComparison.OrdinalIgnoreCase))
                        sb_Output.Append(TypeXML(xmlAssociated));
                }
                SchemaXML = sb_Output.Append("</TYPEINFOCOLLECTION>").ToString();
                return null;
            }
            return EntityStore.ErrorXML("TYPE_NOT_FOUND", ObjectType + " type " + TypeName + " does not exist.");
        }

        /// <summary>
        /// A stored TYPEINFO in the shape the callers read: TYPE with TYPEID and the other fields (TYPENAME,
        /// DESCRIPTION, OBJECTTYPE, PRIMARYKEY, FIELDCOLLECTION/FIELD, ...); its RELATIONSHIPNAME and
        /// RELATIONSHIPTYPE fields (the relation to the type asked for) become the attributes RelationshipName
        /// and RelationshipType.
        /// </summary>
        private static string TypeXML(XmlElement TypeInfo)
        {
            XmlElement xmlType = TypeInfo.OwnerDocument.CreateElement("TYPE");
            foreach (XmlNode xmlField in TypeInfo.ChildNodes)
            {
                if (xmlField.Name == "RELATIONSHIPNAME") xmlType.SetAttribute("RelationshipName", xmlField.InnerText);
                else if (xmlField.Name == "RELATIONSHIPTYPE") xmlType.SetAttribute("RelationshipType", xmlField.InnerText);
                else if (xmlField.Name == "TYPEINFOID") xmlType.AppendChild(TypeInfo.OwnerDocument.CreateElement("TYPEID")).InnerText = xmlField.InnerText;
                else xmlType.AppendChild(xmlField.CloneNode(true));
            }
            return xmlType.OuterXml;
        }
    }
}
