// Stand-in for the generated SOAP client base of the application server's web-service proxies
// (Welbeza.WebServices.*): Url and Timeout are kept as the callers set them; the calls themselves
// are answered in-process by the one entity store (stubs/AppServer/EntityStore.cs).
using System;
using System.Xml;
using Welbeza.AppServer;

namespace Welbeza.WebServices
{
    /// <summary>Url/Timeout of a web-service proxy and the store of the tenant a call names.</summary>
    public class ALWebServiceClient
    {
        private string m_Url;
        private int m_Timeout = 100000;

        public string Url
        {
            get { return m_Url; }
            set { m_Url = value; }
        }

        public int Timeout
        {
            get { return m_Timeout; }
            set { m_Timeout = value; }
        }

        /// <summary>The tenant named by SESSIONINFO/@TenantName in a request, else the fallback.</summary>
        protected static string TenantOf(string InputXml, string Fallback)
        {
            try
            {
                XmlDocument obj_Doc = new XmlDocument();
                obj_Doc.LoadXml(InputXml);
                XmlElement obj_Session = obj_Doc.SelectSingleNode("//SESSIONINFO") as XmlElement;
                if (obj_Session != null && obj_Session.GetAttribute("TenantName") != "")
                {
                    return obj_Session.GetAttribute("TenantName");
                }
            }
            catch (XmlException)
            {
            }
            return Fallback;
        }

        protected static EntityStore StoreOf(string TenantName)
        {
            return EntityStore.ForTenant(TenantName);
        }
    }
}
