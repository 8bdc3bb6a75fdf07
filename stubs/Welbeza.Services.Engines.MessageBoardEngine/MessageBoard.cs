// Stand-in for the application server's message board engine
// (Welbeza.Services.Engines.MessageBoardEngine.MessageBoard): topics are TOPIC entities of the one
// entity store (stubs/AppServer).
#region Using
using System;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Services.Engines.MessageBoardEngine
{
    public class MessageBoard
    {
        private string m_TenantName;

        public MessageBoard(UInt64 UserID, string CurrentLanguage, string TenantName)
        {
            m_TenantName = TenantName;
        }

        /// <summary>Deletes the topic of TOPIC/TOPICID (with its links). Null on success, else error XML.</summary>
        public string DeleteTopic(string TopicXml, string AdditionalInfo)
        {
            XmlDocument objTopic = new XmlDocument();
            objTopic.LoadXml(TopicXml);
            XmlNode objID = objTopic.SelectSingleNode("TOPIC/TOPICID");
            if (objID == null)
            {
                return EntityStore.ErrorXML("TOPICID_MISSING", "TOPIC/TOPICID not given.");
            }
            return EntityStore.ForTenant(m_TenantName).DeleteEntity(objID.InnerText);
        }
    }
}
