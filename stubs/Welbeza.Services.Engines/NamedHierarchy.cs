// Stand-in for the application server's named-hierarchy engine (Welbeza.Services.Engines.NamedHierarchy):
// a named hierarchy is a NAMEDHIERARCHY entity of the one in-memory entity store (stubs/AppServer).
#region Using
using System;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Services.Engines
{
    public class NamedHierarchy
    {
        private string m_TenantName;

        public NamedHierarchy(UInt64 UserID, string CurrentLanguage, string TenantName)
        {
            m_TenantName = TenantName;
        }

        /// <summary>The stored NAMEDHIERARCHY whose NAME is NamedHierarchyName. Null on success.</summary>
        public string GetLookupData(string NamedHierarchyName, out string NamedHierarchyXML)
        {
            NamedHierarchyXML = null;
            foreach (XmlElement objHierarchy in EntityStore.ForTenant(m_TenantName).GetEntities("NAMEDHIERARCHY"))
            {
                XmlElement objName = objHierarchy["NAME"];
                if (objName != null && string.Equals(objName.InnerText, NamedHierarchyName, StringComparison.OrdinalIgnoreCase))
                {
                    NamedHierarchyXML = objHierarchy.OuterXml;
                    return null;
                }
            }
            return EntityStore.ErrorXML("NAMEDHIERARCHY_NOT_FOUND", "No named hierarchy " + NamedHierarchyName + ".");
        }
    }
}
