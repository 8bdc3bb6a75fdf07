// Stand-in for the application server's search engine (Welbeza.Services.Engines.WelbezaSearch):
// hierarchical SEARCH requests answered by the one entity store (stubs/AppServer).
#region Using
using System;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Services.Engines
{
    public class WelbezaSearch
    {
        private string m_TenantName;

        public WelbezaSearch(UInt64 UserID, string CurrentLanguage, string TenantName)
        {
            m_TenantName = TenantName;
        }

        /// <summary>Answers a SEARCH/TARGETENTITY request with its TCOLLECTION. Null on success.</summary>
        public string GetHierarchialData(string InputXml, ref string OutputXml)
        {
            return EntityStore.ForTenant(m_TenantName).GetHierarchialData(InputXml, ref OutputXml);
        }
    }
}
