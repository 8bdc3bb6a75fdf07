// Stand-in for the taxonomy business facade (assembly TMSFacade, loaded by name from CommonFacade and
// Welbeza.Solutions): named-hierarchy values from the one in-memory entity store
// (stubs/AppServer/NamedHierarchies.cs).
using System;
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
            string str_Xml = NamedHierarchies.GetXml(EntityStore.ForTenant(m_TenantName), NamedHierarchyID, GetObsoleteValues, true);
            if (str_Xml == null)
            {
                return EntityStore.ErrorXML("NAMEDHIERARCHY_NOTFOUND", "Named hierarchy " + NamedHierarchyID + " does not exist.");
            }
            NamedHierarchyXML = str_Xml;
            return null;
        }

        /// <summary>ROOT XML of the node with its direct children. Null or error XML.</summary>
        public string GetChildvalues(string NamedHierarchyID, bool GetObsoleteValues, ref string NamedHierarchyXML)
        {
            string str_Xml = NamedHierarchies.GetXml(EntityStore.ForTenant(m_TenantName), NamedHierarchyID, GetObsoleteValues, false);
            if (str_Xml == null)
            {
                return EntityStore.ErrorXML("NAMEDHIERARCHY_NOTFOUND", "Named hierarchy " + NamedHierarchyID + " does not exist.");
            }
            NamedHierarchyXML = str_Xml;
            return null;
        }
    }
}
