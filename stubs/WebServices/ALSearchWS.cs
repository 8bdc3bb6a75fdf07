// Stand-in for the application server's search web service (ALSearchWS.asmx proxy): every search is
// answered by the one entity store (stubs/AppServer/EntityStore.cs).
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza.AppServer;

namespace Welbeza.WebServices.ALSearchWS
{
    /// <summary>Search service: flat and hierarchical searches and stored-procedure reads.</summary>
    public class Search : ALWebServiceClient
    {
        private string Tenant(string InputXml)
        {
            return TenantOf(InputXml, null);
        }

        /// <summary>SEARCHCOLLECTION request; answer SEARCHOUTPUTXML/TCOLLECTION/T. Null on success.</summary>
        public string DoSearch(string SearchInputXml, ref string SearchResultXML)
        {
            return StoreOf(Tenant(SearchInputXml)).DoSearch(SearchInputXml, ref SearchResultXML);
        }

        /// <summary>SEARCH/TARGETENTITY request; answer TCOLLECTION/T. Null on success.</summary>
        public string GetHierarchialData(string InputXML, ref string OutputSearchResult)
        {
            return StoreOf(Tenant(InputXML)).GetHierarchialData(InputXML, ref OutputSearchResult);
        }

        /// <summary>SEARCHCOLLECTION of SEARCH/TARGETENTITY requests; answer SEARCHOUTPUTXML/TCOLLECTION/T (one per SEARCH). Null on success.</summary>
        public string GetHierarchialDataEx(string InputXML, ref string OutputSearchResult)
        {
            return StoreOf(Tenant(InputXML)).DoSearch(InputXML, ref OutputSearchResult);
        }

        /// <summary>
        /// A stored procedure reads the entities of the type its name carries after "usp_Get"/"Get"
        /// (e.g. "usp_GetUser" reads USER), filtered by each PARAMETER (NAME = field, VALUE = value,
        /// equality) of the parameter collection. Answer: TCOLLECTION/T.
        /// </summary>
        public string GetDataUsingStoredProcedure(string StoredProcedureName, string ParameterCollectionXML, ref string ObjectCollectionXML)
        {
            XmlDocument obj_Input = new XmlDocument();
            try
            {
                obj_Input.LoadXml(ParameterCollectionXML);
            }
            catch (Exception exc)
            {
                return EntityStore.ErrorXML("STOREDPROCEDURE_INVALIDINPUT", exc.Message);
            }
            if (StoredProcedureName == "GET_ALL_PROJECT_PMAPM")
            {
                return ProjectManagers(StoreOf(Tenant(ParameterCollectionXML)), obj_Input, ref ObjectCollectionXML);
            }
            if (StoredProcedureName == "GET_PROJECT_ACTIVITIES")
            {
                return ProjectActivities(StoreOf(Tenant(ParameterCollectionXML)), obj_Input, ref ObjectCollectionXML);
            }
            string str_Type = StoredProcedureName ?? "";
            foreach (string str_Prefix in new string[] { "usp_Get", "usp_get", "usp_", "Get" })
            {
                if (str_Type.StartsWith(str_Prefix))
                {
                    str_Type = str_Type.Substring(str_Prefix.Length);
                    break;
                }
            }
            str_Type = str_Type.ToUpperInvariant();
            if (str_Type == "")
            {
                return EntityStore.ErrorXML("STOREDPROCEDURE_NOTFOUND", "Stored procedure " + StoredProcedureName + " does not exist.");
            }
            StringBuilder sb_Search = new StringBuilder();
            sb_Search.AppendFormat("<SEARCH><TARGETOBJECT>{0}</TARGETOBJECT><TARGETENTITY><FILTERLIST>", str_Type);
            foreach (XmlNode obj_Parameter in obj_Input.SelectNodes("//PARAMETER"))
            {
                XmlNode obj_Name = obj_Parameter.SelectSingleNode("NAME|@NAME|@Name");
                XmlNode obj_Value = obj_Parameter.SelectSingleNode("VALUE|@VALUE|@Value");
                if (obj_Name == null || obj_Value == null) continue;
                sb_Search.AppendFormat("<FILTER><EXPRESSION>{0}</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>{1}</EXPRESSIONVALUE></FILTER>",
                    System.Security.SecurityElement.Escape(obj_Name.InnerText.Trim().TrimStart('@')), System.Security.SecurityElement.Escape(obj_Value.InnerText));
            }
            sb_Search.Append("</FILTERLIST></TARGETENTITY></SEARCH>");
            return StoreOf(Tenant(ParameterCollectionXML)).GetHierarchialData(sb_Search.ToString(), ref ObjectCollectionXML);
        }

        /// <summary>
        /// GET_PROJECT_ACTIVITIES: the steps (PROCESS_ACTIVITY) of the projects of PARAMETER ProjectList (comma
        /// separated IDs), of their deliverables and of those's tasks. Answer: the IDs, each after a comma, in
        /// ACTIVITYLIST ("&lt;ACTIVITYLIST&gt;,11,12&lt;/ACTIVITYLIST&gt;": 15 characters either side of the list); nothing when none.
        /// </summary>
        private static string ProjectActivities(EntityStore Store, XmlDocument Parameters, ref string ObjectCollectionXML)
        {
            StringBuilder sb_IDs = new StringBuilder();
            XmlNode obj_List = Parameters.SelectSingleNode("//PARAMETER[NAME='ProjectList']/VALUE");
            List<string> lst_Processes = new List<string>();
            foreach (string str_ID in (obj_List == null ? "" : obj_List.InnerText).Split(','))
            {
                if (str_ID.Trim().Trim('\'') != "") lst_Processes.Add(str_ID.Trim().Trim('\''));
            }
            for (int i = 0; i < lst_Processes.Count; i++)
            {
                foreach (string str_Relation in new string[] { "PROJECT_DELIVERABLE", "DELIVERABLE_TASK" })
                {
                    foreach (XmlElement obj_Child in Store.GetRelated(lst_Processes[i], str_Relation))
                    {
                        if (!lst_Processes.Contains(obj_Child["WORKFLOWPROCESSID"].InnerText)) lst_Processes.Add(obj_Child["WORKFLOWPROCESSID"].InnerText);
                    }
                }
                foreach (XmlElement obj_Step in Store.GetRelated(lst_Processes[i], "PROCESS_ACTIVITY"))
                {
                    sb_IDs.Append(",").Append(obj_Step["ACTIVITYID"].InnerText);
                }
            }
            ObjectCollectionXML = sb_IDs.Length == 0 ? null : "<ACTIVITYLIST>" + sb_IDs + "</ACTIVITYLIST>";
            return null;
        }

        /// <summary>
        /// GET_ALL_PROJECT_PMAPM: the managers and acting managers (PROJECTMANAGER, ACTINGPROJECTMANAGER) of the
        /// stored projects, each once, whose fields match every PARAMETER (e.g. USERSTATUS). Answer: USERCOLLECTION/USER.
        /// </summary>
        private static string ProjectManagers(EntityStore Store, XmlDocument Parameters, ref string ObjectCollectionXML)
        {
            StringBuilder sb_Output = new StringBuilder("<USERCOLLECTION>");
            List<string> lst_Seen = new List<string>();
            foreach (XmlElement obj_Project in Store.GetEntities("WORKFLOWPROCESS"))
            {
                if (obj_Project["PROCESSTYPE"] == null || obj_Project["PROCESSTYPE"].InnerText != "PROJECT") continue;
                List<XmlElement> lst_Users = Store.GetRelated(obj_Project["WORKFLOWPROCESSID"].InnerText, "PROJECTMANAGER");
                lst_Users.AddRange(Store.GetRelated(obj_Project["WORKFLOWPROCESSID"].InnerText, "ACTINGPROJECTMANAGER"));
                foreach (XmlElement obj_User in lst_Users)
                {
                    bool bln_Match = !lst_Seen.Contains(obj_User["USERID"].InnerText);
                    foreach (XmlNode obj_Parameter in Parameters.SelectNodes("//PARAMETER[NAME][VALUE]"))
                    {
                        XmlElement obj_Field = obj_User[obj_Parameter["NAME"].InnerText.Trim()];
                        bln_Match = bln_Match && obj_Field != null && string.Equals(obj_Field.InnerText.Trim(), obj_Parameter["VALUE"].InnerText.Trim(), StringComparison.OrdinalIgnoreCase);
                    }
                    if (bln_Match)
                    {
                        lst_Seen.Add(obj_User["USERID"].InnerText);
                        sb_Output.Append(obj_User.OuterXml);
                    }
                }
            }
            ObjectCollectionXML = sb_Output.Append("</USERCOLLECTION>").ToString();
            return null;
        }
    }
}
