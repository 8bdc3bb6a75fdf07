// Stand-in for the application server's DAM engine sections and assets
// (Welbeza.Services.Engines.DAMEngine): sections are SECTION entities of the one entity
// store (stubs/AppServer), each child linked to its parent by SECTION_CHILDSECTION.
#region Using
using System;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    public class Section
    {
        private string m_TenantName;

        public Section(UInt64 UserID, string CurrentLanguage, string TenantName)
        {
            m_TenantName = TenantName;
        }

        /// <summary>
        /// Makes sure every section of the backslash-separated path exists (a missing one is created
        /// under its parent) and gives the ID of the last. Null on success, else error XML.
        /// </summary>
        public string CreateSectionsOnPath(string SectionPath, out ulong FinalSectionID)
        {
            FinalSectionID = 0;
            EntityStore objStore = EntityStore.ForTenant(m_TenantName);
            string str_ParentID = null;
            foreach (string str_Name in SectionPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string str_FoundID = null;
                foreach (XmlElement objSection in objStore.GetEntities("SECTION"))
                {
                    XmlElement objName = objSection["SECTIONNAME"];
                    XmlElement objParent = objSection["PARENTSECTIONID"];
                    if (objName != null && string.Equals(objName.InnerText, str_Name, StringComparison.OrdinalIgnoreCase)
                        && (objParent == null ? "" : objParent.InnerText) == (str_ParentID ?? ""))
                    {
                        str_FoundID = objSection["SECTIONID"].InnerText;
                        break;
                    }
                }
                if (str_FoundID == null)
                {
                    XmlDocument objDoc = new XmlDocument();
                    XmlElement objNew = objDoc.CreateElement("SECTION");
                    objNew.AppendChild(objDoc.CreateElement("SECTIONID"));
                    objNew.AppendChild(objDoc.CreateElement("SECTIONNAME")).InnerText = str_Name;
                    objNew.AppendChild(objDoc.CreateElement("PARENTSECTIONID")).InnerText = str_ParentID ?? "";
                    str_FoundID = objStore.CreateEntity(objNew);
                    if (str_ParentID != null)
                    {
                        objStore.Associate("SECTION_CHILDSECTION", str_ParentID, str_FoundID);
                    }
                }
                str_ParentID = str_FoundID;
            }
            if (str_ParentID == null)
            {
                return EntityStore.ErrorXML("SECTIONPATH_EMPTY", "No section named in the path.");
            }
            FinalSectionID = ulong.Parse(str_ParentID);
            return null;
        }
    }

    /// <summary>Digital assets of the DAM engine (the calls made on it go through the entity store).</summary>
    public class DigitalAsset
    {
        private string m_TenantName;

        public DigitalAsset(UInt64 UserID, string CurrentLanguage, string TenantName)
        {
            m_TenantName = TenantName;
        }
    }
}
