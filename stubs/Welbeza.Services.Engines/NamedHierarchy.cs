// Stand-in for the application server's named-hierarchy engine (Welbeza.Services.Engines.NamedHierarchy):
// a named hierarchy is a NAMEDHIERARCHY entity of the one entity store (stubs/AppServer).
#region Using
using System;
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
            EntityStore objStore = EntityStore.ForTenant(m_TenantName);
            string str_ID = NamedHierarchies.FindByName(objStore, NamedHierarchyName);
            if (str_ID != null)
            {
                NamedHierarchyXML = objStore.GetEntity("NAMEDHIERARCHY", str_ID).OuterXml;
                return null;
            }
            return EntityStore.ErrorXML("NAMEDHIERARCHY_NOT_FOUND", "No named hierarchy " + NamedHierarchyName + ".");
        }
    }
}
