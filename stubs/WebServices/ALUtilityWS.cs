// Stand-in for the application server's utility web service (ALUtilityWS.asmx proxy): configuration,
// named-hierarchy and route operations, answered by the one entity store
// (stubs/AppServer/EntityStore.cs). Configurations are CONFIGURATION entities (NAME, CATEGORY, VALUE);
// routes are ROUTE entities with their ROUTE_MEMBER relation (USERONROUTE entities).
using System;
using System.Text;
using System.Xml;
using Welbeza.AppServer;

namespace Welbeza.WebServices.ALUtilityWS
{
    public class ALServiceHeader
    {
        public ulong SessionID;
        public ulong UserID;
        public string Language;
        public string TenantName;
    }

    public class Utility : ALWebServiceClient
    {
        public ALServiceHeader ALServiceHeaderValue;

        private EntityStore Store
        {
            get { return StoreOf(ALServiceHeaderValue != null ? ALServiceHeaderValue.TenantName : null); }
        }

        private static XmlDocument Load(string Xml, out string Error)
        {
            Error = null;
            XmlDocument obj_Doc = new XmlDocument();
            try
            {
                obj_Doc.LoadXml(Xml);
            }
            catch (Exception exc)
            {
                Error = EntityStore.ErrorXML("INVALIDINPUT", exc.Message);
                return null;
            }
            return obj_Doc;
        }

        private static string Field(XmlNode Node, string Name)
        {
            XmlNode obj_Field = Node.SelectSingleNode(Name);
            return obj_Field == null ? "" : obj_Field.InnerText.Trim();
        }

        #region Configuration
        /// <summary>The stored CONFIGURATION with that ID, or NAME and CATEGORY, or null.</summary>
        private XmlElement FindConfiguration(XmlNode Configuration)
        {
            string str_ID = Field(Configuration, "CONFIGURATIONID");
            foreach (XmlElement obj_Stored in Store.GetEntities("CONFIGURATION"))
            {
                if (str_ID != "" ? Field(obj_Stored, "CONFIGURATIONID") == str_ID
                    : (string.Equals(Field(obj_Stored, "NAME"), Field(Configuration, "NAME"), StringComparison.OrdinalIgnoreCase)
                       && string.Equals(Field(obj_Stored, "CATEGORY"), Field(Configuration, "CATEGORY"), StringComparison.OrdinalIgnoreCase)))
                {
                    return obj_Stored;
                }
            }
            return null;
        }

        /// <summary>CONFIGURATIONCOLLECTION/CONFIGURATION (NAME, CATEGORY, VALUE); IDs written back. NAME+CATEGORY must be new.</summary>
        public string CreateConfiguration(ref string ConfigurationCollectionXml)
        {
            string str_Error;
            XmlDocument obj_Doc = Load(ConfigurationCollectionXml, out str_Error);
            if (obj_Doc == null) return str_Error;
            foreach (XmlElement obj_Configuration in obj_Doc.SelectNodes("//CONFIGURATION"))
            {
                if (Field(obj_Configuration, "NAME") == "")
                {
                    return EntityStore.ErrorXML("CONFIGURATION_INVALIDINPUT", "NAME is missing.");
                }
                if (FindConfiguration(obj_Configuration) != null)
                {
                    return EntityStore.ErrorXML("CONFIGURATION_EXISTS", "Configuration " + Field(obj_Configuration, "NAME") + " already exists.");
                }
                Store.CreateEntity(obj_Configuration);
            }
            ConfigurationCollectionXml = obj_Doc.OuterXml;
            return null;
        }

        public string UpdateConfiguration(ref string ConfigurationCollectionXml)
        {
            string str_Error;
            XmlDocument obj_Doc = Load(ConfigurationCollectionXml, out str_Error);
            if (obj_Doc == null) return str_Error;
            foreach (XmlElement obj_Configuration in obj_Doc.SelectNodes("//CONFIGURATION"))
            {
                XmlElement obj_Stored = FindConfiguration(obj_Configuration);
                if (obj_Stored == null)
                {
                    return EntityStore.ErrorXML("CONFIGURATION_NOTFOUND", "Configuration " + Field(obj_Configuration, "NAME") + " does not exist.");
                }
                XmlElement obj_Copy = (XmlElement)obj_Configuration.CloneNode(true);
                if (obj_Copy["CONFIGURATIONID"] == null) obj_Copy.PrependChild(obj_Doc.CreateElement("CONFIGURATIONID"));
                obj_Copy["CONFIGURATIONID"].InnerText = Field(obj_Stored, "CONFIGURATIONID");
                str_Error = Store.UpdateEntity(obj_Copy);
                if (str_Error != null) return str_Error;
            }
            return null;
        }

        public string DeleteConfiguration(ref string ConfigurationCollectionXml)
        {
            string str_Error;
            XmlDocument obj_Doc = Load(ConfigurationCollectionXml, out str_Error);
            if (obj_Doc == null) return str_Error;
            foreach (XmlElement obj_Configuration in obj_Doc.SelectNodes("//CONFIGURATION"))
            {
                XmlElement obj_Stored = FindConfiguration(obj_Configuration);
                if (obj_Stored == null)
                {
                    return EntityStore.ErrorXML("CONFIGURATION_NOTFOUND", "Configuration " + Field(obj_Configuration, "NAME") + " does not exist.");
                }
                Store.DeleteEntity(Field(obj_Stored, "CONFIGURATIONID"));
            }
            return null;
        }

        /// <summary>
        /// Value gets the VALUE of the configuration NAME/CATEGORY, or its whole CONFIGURATION XML
        /// when DoReturnXml. Null on success, error XML when there is none.
        /// </summary>
        public string ReadConfiguration(ref string Name, ref string Category, bool DoReturnXml, ref string Value)
        {
            XmlDocument obj_Doc = new XmlDocument();
            XmlElement obj_Query = obj_Doc.CreateElement("CONFIGURATION");
            obj_Query.AppendChild(obj_Doc.CreateElement("NAME")).InnerText = Name ?? "";
            obj_Query.AppendChild(obj_Doc.CreateElement("CATEGORY")).InnerText = Category ?? "";
            XmlElement obj_Stored = FindConfiguration(obj_Query);
            if (obj_Stored == null)
            {
                return EntityStore.ErrorXML("CONFIGURATION_NOTFOUND", "Configuration " + Name + " does not exist.");
            }
            Value = DoReturnXml ? obj_Stored.OuterXml : Field(obj_Stored, "VALUE");
            return null;
        }

        /// <summary>ValueXml: CONFIGURATIONCOLLECTION of the stored configurations named in the collection.</summary>
        public string ReadConfigurations(ref string NameCollectionXml, ref string ValueXml)
        {
            string str_Error;
            XmlDocument obj_Doc = Load(NameCollectionXml, out str_Error);
            if (obj_Doc == null) return str_Error;
            StringBuilder sb_Out = new StringBuilder("<CONFIGURATIONCOLLECTION>");
            foreach (XmlElement obj_Configuration in obj_Doc.SelectNodes("//CONFIGURATION"))
            {
                XmlElement obj_Stored = FindConfiguration(obj_Configuration);
                if (obj_Stored != null) sb_Out.Append(obj_Stored.OuterXml);
            }
            sb_Out.Append("</CONFIGURATIONCOLLECTION>");
            ValueXml = sb_Out.ToString();
            return null;
        }
        #endregion

        #region Named hierarchy
        public string CreateNamedHierarchy(ref string NamedHierarchyXML)
        {
            return NamedHierarchies.Save(Store, ref NamedHierarchyXML, true);
        }

        public string UpdateNamedHierarchy(ref string NamedHierarchyXML, bool ModifyInstances)
        {
            return NamedHierarchies.Save(Store, ref NamedHierarchyXML, false);
        }

        public string DeleteNamedHierarchy(ulong NamedHierarchyID)
        {
            return NamedHierarchies.Delete(Store, NamedHierarchyID.ToString());
        }

        /// <summary>The whole hierarchy (all levels) as ROOT XML in NamedHierarchyXml. Null or error XML.</summary>
        public string GetNamedHierarchyByName(string NamedHierarchyName, ref string NamedHierarchyXml)
        {
            return GetNamedHierarchyByNameEx(NamedHierarchyName, true, ref NamedHierarchyXml);
        }

        public string GetNamedHierarchyByNameEx(string NamedHierarchyName, bool GetObsoleteValues, ref string NamedHierarchyXml)
        {
            string str_ID = NamedHierarchies.FindByName(Store, NamedHierarchyName);
            if (str_ID == null)
            {
                return EntityStore.ErrorXML("NAMEDHIERARCHY_NOTFOUND", "Named hierarchy " + NamedHierarchyName + " does not exist.");
            }
            NamedHierarchyXml = NamedHierarchies.GetXml(Store, str_ID, GetObsoleteValues, true);
            return null;
        }
        #endregion

        #region Routes
        /// <summary>ROUTE entities of the input (ROUTECOLLECTION/ROUTE or ROUTE); IDs written back.</summary>
        public string CreateRoute(ref string InputXML)
        {
            string str_Error;
            XmlDocument obj_Doc = Load(InputXML, out str_Error);
            if (obj_Doc == null) return str_Error;
            foreach (XmlElement obj_Route in obj_Doc.SelectNodes("descendant-or-self::ROUTE"))
            {
                if (Field(obj_Route, "ROUTENAME") == "" && Field(obj_Route, "NAME") == "")
                {
                    return EntityStore.ErrorXML("ROUTE_INVALIDINPUT", "The route has no name.");
                }
                Store.CreateEntity(obj_Route);
            }
            InputXML = obj_Doc.OuterXml;
            return null;
        }

        public string UpdateRoute(ref string InputXML)
        {
            string str_Error;
            XmlDocument obj_Doc = Load(InputXML, out str_Error);
            if (obj_Doc == null) return str_Error;
            foreach (XmlElement obj_Route in obj_Doc.SelectNodes("descendant-or-self::ROUTE"))
            {
                str_Error = Store.UpdateEntity(obj_Route);
                if (str_Error != null) return str_Error;
            }
            InputXML = obj_Doc.OuterXml;
            return null;
        }

        public string DeleteRoute(string RouteID)
        {
            if (Store.GetEntity("ROUTE", RouteID.ToString()) == null)
            {
                return EntityStore.ErrorXML("ROUTE_NOTFOUND", "Route " + RouteID + " does not exist.");
            }
            return Store.DeleteEntity(RouteID.ToString());
        }

        private string RouteCollection(XmlNode Query, bool ByID)
        {
            StringBuilder sb_Search = new StringBuilder("<SEARCH><TARGETOBJECT>ROUTE</TARGETOBJECT><TARGETENTITY><FILTERLIST>");
            // Every field given in the query ROUTE (ROUTEID, OWNERID, ...) must match.
            XmlNode obj_Route = Query == null ? null : Query.SelectSingleNode("descendant-or-self::ROUTE");
            if (obj_Route != null)
            {
                foreach (XmlNode obj_Field in obj_Route.ChildNodes)
                {
                    if (obj_Field.NodeType != XmlNodeType.Element || obj_Field.InnerText.Trim() == "" || obj_Field.HasChildNodes && obj_Field.FirstChild.NodeType == XmlNodeType.Element) continue;
                    if (ByID && obj_Field.Name != "ROUTEID") continue;
                    sb_Search.AppendFormat("<FILTER><EXPRESSION>{0}</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>{1}</EXPRESSIONVALUE></FILTER>", obj_Field.Name, System.Security.SecurityElement.Escape(obj_Field.InnerText.Trim()));
                }
            }
            sb_Search.Append("</FILTERLIST><SORTLIST><SORTEXPRESSION><COLUMNNAME>ROUTEID</COLUMNNAME><SORTORDER>ASC</SORTORDER></SORTEXPRESSION></SORTLIST>");
            sb_Search.Append("<RELATIONSHIP NAME='ROUTE_MEMBER'><SORTLIST><SORTEXPRESSION><COLUMNNAME>SEQUENCE</COLUMNNAME><SORTORDER>ASC</SORTORDER></SORTEXPRESSION></SORTLIST></RELATIONSHIP>");
            sb_Search.Append("</TARGETENTITY></SEARCH>");
            return sb_Search.ToString();
        }

        /// <summary>ROUTECOLLECTION of the routes matching every field of the input ROUTE (all routes for an empty one).</summary>
        public string GetAllRoutes(string InputXML, ref string RouteCollectionXML)
        {
            string str_Error = null;
            XmlDocument obj_Doc = string.IsNullOrEmpty(InputXML) ? null : Load(InputXML, out str_Error);
            if (str_Error != null) return str_Error;
            return Store.GetHierarchialData(RouteCollection(obj_Doc, false), ref RouteCollectionXML);
        }

        /// <summary>ROUTECOLLECTION with the route named by ROUTEID; error XML when there is none.</summary>
        public string GetRoute(string InputXML, ref string RouteCollectionXML)
        {
            string str_Error;
            XmlDocument obj_Doc = Load(InputXML, out str_Error);
            if (obj_Doc == null) return str_Error;
            string str_Out = null;
            str_Error = Store.GetHierarchialData(RouteCollection(obj_Doc, true), ref str_Out);
            if (str_Error != null) return str_Error;
            if (!str_Out.Contains("<ROUTEID>"))
            {
                return EntityStore.ErrorXML("ROUTE_NOTFOUND", "Route does not exist.");
            }
            RouteCollectionXML = str_Out;
            return null;
        }
        #endregion
    }
}
