// Stand-in for the application server's audit facade: each stamp is recorded as an AUDITLOG entity
// (the audit XML's fields plus MODULE and ACTION) in the one entity store.
#region Using
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Solutions.Facade.AuditsFacade
{
    public class Audits
    {
        private readonly string m_TenantName;

        public Audits(string SessionID, string UserID, string TenantName, string Language)
        {
            m_TenantName = TenantName;
        }

        /// <summary>Records the AUDITLOG XML under the module and action; null on success, else the error XML.</summary>
        public string StampAudit(ref string AuditInfo, bool Commit, string ModuleName, string Action)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(AuditInfo);
            }
            catch (XmlException ex)
            {
                return EntityStore.ErrorXML("INVALID_AUDITXML", ex.Message);
            }
            XmlElement xmlAudit = xmlDoc.DocumentElement;
            xmlAudit.PrependChild(xmlDoc.CreateElement(xmlAudit.Name + "ID"));
            xmlAudit.AppendChild(xmlDoc.CreateElement("MODULE")).InnerText = ModuleName;
            xmlAudit.AppendChild(xmlDoc.CreateElement("ACTION")).InnerText = Action;
            // The audited user is kept as a plain field holding its ID.
            foreach (XmlElement xmlRelation in xmlAudit.SelectNodes("*[@TYPE='RELATION']"))
                xmlRelation.RemoveAttribute("TYPE");
            EntityStore.ForTenant(m_TenantName).CreateEntity(xmlAudit);
            return null;
        }
    }
}
