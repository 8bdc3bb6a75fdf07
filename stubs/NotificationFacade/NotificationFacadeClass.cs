// Stand-in for the application server's notification facade: StampNotification stores the notification
// XML built by Welbeza.NotificationHelper as a NOTIFICATION entity of the one entity store
// (stubs/AppServer/EntityStore.cs); no mail is sent.
#region Using
using System;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Solutions.Facade.NotificationFacade
{
    public class NotificationFacadeClass
    {
        private string m_TenantName;

        public NotificationFacadeClass(string SessionID, string UserID, string TenantName, string Language)
        {
            m_TenantName = TenantName;
        }

        /// <summary>Stores the NOTIFICATION; error XML when it has no event code or no recipient.</summary>
        public string StampNotification(string NotificationXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(NotificationXML);
            }
            catch (XmlException ex)
            {
                return EntityStore.ErrorXML("NOTIFICATION_INVALID", ex.Message);
            }
            XmlElement xmlNotification = xmlDoc.DocumentElement;
            if (xmlNotification.Name != "NOTIFICATION" || xmlNotification.SelectSingleNode("EVENTCODE[normalize-space(.)!='']") == null)
                return EntityStore.ErrorXML("NOTIFICATION_INVALID", "The notification has no event code.");
            if (xmlNotification.SelectSingleNode("CHANNELS/CHANNEL/RECIPIENTS/RECIPIENT") == null)
                return EntityStore.ErrorXML("NOTIFICATION_NO_RECIPIENT", "The notification has no recipient.");
            XmlElement xmlKey = xmlDoc.CreateElement("NOTIFICATIONID");
            xmlNotification.PrependChild(xmlKey);
            EntityStore.ForTenant(m_TenantName).CreateEntity(xmlNotification);
            return null;
        }
    }
}
