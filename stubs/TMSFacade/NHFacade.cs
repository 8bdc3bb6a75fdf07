// Stand-in for the taxonomy business facade (assembly TMSFacade, loaded by name from CommonFacade and
// Welbeza.Solutions): named-hierarchy values from the one entity store
// (stubs/AppServer/NamedHierarchies.cs).
using System;
using System.Xml;
using Welbeza.AppServer;

namespace Welbeza.Solutions.Facade.TMSFacade
{
    public class NHFacade
    {
        private string m_SessionID, m_UserID, m_TenantName, m_CurrentLanguage;

        public NHFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            m_SessionID = SessionID;
            m_UserID = UserID;
            m_TenantName = TenantName;
            m_CurrentLanguage = CurrentLanguage;
        }

        /// <summary>ROOT XML of the hierarchy (or value) with all values below it. Null or error XML.</summary>
        public string GetNamedHierarchyValues(string NamedHierarchyID, bool GetObsoleteValues, ref string NamedHierarchyXML)
        {
            return NamedHierarchies.Read(EntityStore.ForTenant(m_TenantName), NamedHierarchyID, GetObsoleteValues, true, ref NamedHierarchyXML);
        }

        /// <summary>
        /// The localized text of a value of the hierarchy: the resource string of its DISPLAYTEXTID, else its
        /// NAME; "" when the hierarchy has no such value (matched by ID or NAME).
        /// </summary>
        public string GetLocalizedNHValues(string NamedHierarchyID, string Value)
        {
            string str_Xml = null;
            if (string.IsNullOrEmpty(Value) || GetNamedHierarchyValues(NamedHierarchyID, true, ref str_Xml) != null)
                return "";
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.LoadXml(str_Xml);
            foreach (System.Xml.XmlNode xmlValue in xmlDoc.SelectNodes("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE"))
            {
                string str_ID = xmlValue.SelectSingleNode("NAMEDHIERARCHYID") == null ? "" : xmlValue.SelectSingleNode("NAMEDHIERARCHYID").InnerText;
                string str_Name = xmlValue.SelectSingleNode("NAME") == null ? "" : xmlValue.SelectSingleNode("NAME").InnerText;
                if (str_ID != Value && str_Name != Value) continue;
                string str_TextID = xmlValue.SelectSingleNode("DISPLAYTEXTID") == null ? "" : xmlValue.SelectSingleNode("DISPLAYTEXTID").InnerText;
                return string.IsNullOrEmpty(str_TextID) ? str_Name : Welbeza.Localization.GetString("ALResource", m_TenantName, str_TextID, str_Name);
            }
            return "";
        }

        /// <summary>
        /// The hierarchy's ROOT XML as a tree: TreeNodes/TreeNode (NodeData = name, Value = ID) nested by
        /// PARENTID, the root node first when ShowRoot; the node whose ID or name is SelectedValue is selected.
        /// </summary>
        public string prepareTreeXMLFromNamedHierarchy(string NamedHierarchyXML, string SelectedValue, bool ShowRoot, out string TreeXML)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            System.Text.StringBuilder sb_Tree = new System.Text.StringBuilder("<TreeNodes>");
            TreeXML = null;
            try { xmlDoc.LoadXml(NamedHierarchyXML); }
            catch (System.Xml.XmlException ex) { return EntityStore.ErrorXML("NAMEDHIERARCHY_INVALID", ex.Message); }
            System.Xml.XmlNode xmlRoot = xmlDoc.SelectSingleNode("ROOT");
            string str_RootID = xmlRoot.SelectSingleNode("NAMEDHIERARCHYID") == null ? "" : xmlRoot.SelectSingleNode("NAMEDHIERARCHYID").InnerText;
            if (ShowRoot)
                AppendTreeNode(sb_Tree, xmlDoc, xmlRoot, str_RootID, SelectedValue);
            else
                foreach (System.Xml.XmlNode xmlChild in xmlDoc.SelectNodes("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE[PARENTID='" + str_RootID + "']"))
                    AppendTreeNode(sb_Tree, xmlDoc, xmlChild, xmlChild.SelectSingleNode("NAMEDHIERARCHYID").InnerText, SelectedValue);
            TreeXML = sb_Tree.Append("</TreeNodes>").ToString();
            return null;
        }

        private static void AppendTreeNode(System.Text.StringBuilder Tree, System.Xml.XmlDocument Hierarchy, System.Xml.XmlNode Node, string ID, string SelectedValue)
        {
            string str_Name = Node.SelectSingleNode("NAME") == null ? "" : Node.SelectSingleNode("NAME").InnerText;
            Tree.AppendFormat("<TreeNode NodeData='{0}' Value='{1}' selected='{2}'>", System.Security.SecurityElement.Escape(str_Name), System.Security.SecurityElement.Escape(ID),
                (!string.IsNullOrEmpty(SelectedValue) && (SelectedValue == ID || SelectedValue == str_Name)) ? "True" : "False");
            foreach (System.Xml.XmlNode xmlChild in Hierarchy.SelectNodes("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE[PARENTID='" + ID.Replace("'", "") + "']"))
                AppendTreeNode(Tree, Hierarchy, xmlChild, xmlChild.SelectSingleNode("NAMEDHIERARCHYID").InnerText, SelectedValue);
            Tree.Append("</TreeNode>");
        }

        /// <summary>
        /// The named hierarchy a field schema uses (link SCHEMA_NAMEDHIERARCHY from the SCHEMAID to the
        /// NAMEDHIERARCHYID): NAMEDHIERARCHYCOLLECTION/NAMEDHIERARCHY. Null or error XML.
        /// </summary>
        public string GetAssociatedNamedHierarchy(string SchemaID, ref string NamedHierarchyInfo)
        {
            EntityStore obj_Store = EntityStore.ForTenant(m_TenantName);
            foreach (string[] arr_Link in obj_Store.GetLinks("SCHEMA_NAMEDHIERARCHY"))
            {
                XmlElement xmlHierarchy = arr_Link[0] == SchemaID ? obj_Store.GetEntity("NAMEDHIERARCHY", arr_Link[1]) : null;
                if (xmlHierarchy != null)
                {
                    NamedHierarchyInfo = "<NAMEDHIERARCHYCOLLECTION>" + xmlHierarchy.OuterXml + "</NAMEDHIERARCHYCOLLECTION>";
                    return null;
                }
            }
            return EntityStore.ErrorXML("NAMEDHIERARCHY_NOTFOUND", "Schema " + SchemaID + " has no named hierarchy.");
        }

        /// <summary>ROOT XML of the node with its direct children. Null or error XML.</summary>
        public string GetChildvalues(string NamedHierarchyID, bool GetObsoleteValues, ref string NamedHierarchyXML)
        {
            return NamedHierarchies.Read(EntityStore.ForTenant(m_TenantName), NamedHierarchyID, GetObsoleteValues, false, ref NamedHierarchyXML);
        }
    }
}
