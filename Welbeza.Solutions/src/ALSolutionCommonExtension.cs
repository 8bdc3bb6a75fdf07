using System.Web.UI;
using System.Xml;

namespace Welbeza.Solutions
{
    /// <summary>Solution-wide checks that go with ALSolutionCommon.</summary>
    public class ALSolutionCommonExtension
    {
        /// <summary>Whether the tenant audits its users' activity (tenant setting AUDITINGENABLED = TRUE).</summary>
        public static bool IsAuditingEnabled(Page CurrentPage, string SessionID, string UserID, string TenantName, string Language)
        {
            XmlNode xmlSetting = null;
            return ALCommon.GetTenantSettingNode(TenantName, "CONFIGURATION/AUDITINGENABLED", out xmlSetting) == null
                && xmlSetting.InnerText.Trim().ToUpper() == "TRUE";
        }
    }
}
