// Stand-in for the application server's resource-management facades (ResourceRequest,
// ResourceDefinition, ResourceAllocation): resource requests (RESOURCEREQUEST) and resources
// (RESOURCEDEF) created, updated and deleted in the one entity store
// (stubs/AppServer/EntityStore.cs). A relation child holding only an ID as text
// (<ACTIVITY_RESOURCEREQUEST TYPE='RELATION'>12</ACTIVITY_RESOURCEREQUEST>) links to that entity.
#region Using
using System;
using System.Collections.Generic;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Solutions.Facade.ResourceManagementFacade
{
    /// <summary>Applies entity collections to the store (shared by the resource facades).</summary>
    public class ResourceFacadeBase
    {
        protected string m_TenantName;

        public ResourceFacadeBase(string SessionID, string UserID, string TenantName, string Language)
        {
            m_TenantName = TenantName;
        }

        protected EntityStore Store
        {
            get { return EntityStore.ForTenant(m_TenantName); }
        }

        /// <summary>Creates (or updates, when Update) each entity named EntityName in the XML; new IDs are written back.</summary>
        protected string Apply(ref string InputXML, string EntityName, bool Update)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(InputXML);
            foreach (XmlNode xmlNode in xmlDoc.SelectNodes("descendant-or-self::" + EntityName + "[not(ancestor::" + EntityName + ")]"))
            {
                string str_Error = Store.ApplyWithIDRelations((XmlElement)xmlNode, !Update);
                if (str_Error != null) return str_Error;
            }
            InputXML = xmlDoc.OuterXml;
            return null;
        }
    }

    public class ResourceRequest : ResourceFacadeBase
    {
        public ResourceRequest(string SessionID, string UserID, string TenantName, string Language)
            : base(SessionID, UserID, TenantName, Language) { }

        public string CreateResourceRequests(ref string InputXML)
        {
            return Apply(ref InputXML, "RESOURCEREQUEST", false);
        }

        public string UpdateResourceRequests(ref string InputXML)
        {
            return Apply(ref InputXML, "RESOURCEREQUEST", true);
        }

        /// <summary>Deletes each RESOURCEREQUESTID of the collection.</summary>
        public string DeleteResourceRequests(string InputXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(InputXML);
            foreach (XmlNode xmlID in xmlDoc.SelectNodes("descendant::RESOURCEREQUESTID"))
            {
                string str_Error = Store.DeleteEntity(xmlID.InnerText.Trim());
                if (str_Error != null) return str_Error;
            }
            return null;
        }
    }

    public class ResourceDefinition : ResourceFacadeBase
    {
        public ResourceDefinition(string SessionID, string UserID, string TenantName, string Language)
            : base(SessionID, UserID, TenantName, Language) { }

        public string UpdateResource(ref string InputXML)
        {
            return Apply(ref InputXML, "RESOURCEDEF", true);
        }
    }

    public class ResourceAllocation : ResourceFacadeBase
    {
        public ResourceAllocation(string SessionID, string UserID, string TenantName, string Language)
            : base(SessionID, UserID, TenantName, Language) { }
    }
}
