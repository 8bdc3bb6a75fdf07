// Stand-in for the application server's DAM business facade (DamFacadeBase): the tenant's default facet
// settings, read from the tenant settings (CONFIGURATION/DAMSETTINGS/FACETSETTINGS/FACET, each with
// TYPENAME and the flags DEFAULTEXPANDED, ISMANDATORY, SHOWINASSOCIATION = YES|NO).
using System.Text;
using System.Xml;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    public class DamFacadeBase
    {
        private string m_TenantName;

        public DamFacadeBase(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            m_TenantName = TenantName;
        }

        /// <summary>
        /// The facet type names that are expanded by default, mandatory, and offered for association, each
        /// list as "$AL$Name1$AL$Name2$AL$" (null when no facet has the flag). Null or error XML.
        /// </summary>
        public string GetDefaultFacetSettings(ref string DefaultExpandNames, ref string IsMandatoryNames, ref string SuppressFacetsAssociationFacetNames)
        {
            XmlNode xmlSettings = null;
            string str_Error = ALCommon.GetTenantSettingNode(m_TenantName, "CONFIGURATION/DAMSETTINGS/FACETSETTINGS", out xmlSettings);
            if (str_Error != null)
            {
                return str_Error;
            }
            DefaultExpandNames = NamesWithFlag(xmlSettings, "DEFAULTEXPANDED");
            IsMandatoryNames = NamesWithFlag(xmlSettings, "ISMANDATORY");
            SuppressFacetsAssociationFacetNames = NamesWithFlag(xmlSettings, "SHOWINASSOCIATION");
            return null;
        }

        private static string NamesWithFlag(XmlNode Settings, string Flag)
        {
            StringBuilder sb_Names = new StringBuilder();
            foreach (XmlNode xmlFacet in Settings.SelectNodes("FACET[translate(" + Flag + ",'yes','YES')='YES']"))
            {
                sb_Names.Append("$AL$").Append(xmlFacet.SelectSingleNode("TYPENAME").InnerText.Trim());
            }
            return sb_Names.Length == 0 ? null : sb_Names.Append("$AL$").ToString();
        }
    }
}
