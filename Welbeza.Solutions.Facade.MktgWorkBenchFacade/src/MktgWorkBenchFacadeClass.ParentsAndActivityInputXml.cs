/*
 * Builds XML request strings for workflow processes and hands them to search, data transfer and
 * workbench web service helpers, returning their result strings. Data comes back through out or
 * ref parameters. Each web service wrapper first sets the service URL on the shared
 * ALMktWorkbenchWSObj proxy. When no URL is configured, that wrapper returns a localized error XML
 * instead of calling the proxy. PrepareNewActivityInputXML and PrepareTransitionsInputXML only
 * compose XML fragments and do not send them. Other helpers edit XML documents in place: they tag
 * groups with selected IDs and drop reviewers who are already assigned users. GetDate formats a
 * day, month and year using the tenant's date format and culture.
 */
using System;
using System.Text;
using System.Data;
using System.Xml;
using System.Collections;
using System.Linq;
using System.Xml.XPath;
using System.IO;
using System.Globalization;
using System.Security;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.InfrastructureFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.ResourceManagementFacade;
using Welbeza.CustomControls.HelperClasses;
using Welbeza.Solutions.Facade.PMFacade;
using Welbeza.Solutions.Facade.UGMFacade;



namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        #region  UpdateGroupXMLWithSelectedGroups
        /// <summary>
        /// Parses GroupXML into GroupDoc and, for each Hashtable entry keyed by group ID, splits
        /// the value on "$AL$" and stores the parts as attributes on the matching GROUP element.
        /// For example, the value "12$AL$34" sets SelectedGroupID="12" and SelectedUserID="34".
        /// Because empty entries are dropped, "$AL$34" yields only ["34"], which then lands in
        /// SelectedGroupID. Groups with no matching GROUP element are skipped silently. When the
        /// table has entries, the XML must contain SEARCHOUTPUTXML/GROUPCOLLECTION, or the lookup
        /// inside the loop dereferences null.
        /// </summary>
        private void UpdateGroupXMLWithSelectedGroups(string GroupXML, Hashtable ht_SelGrp, out XmlDocument GroupDoc)
        {
            XmlNode node_GroupCollection = null;
            XmlNode node_Group = null;
            IDictionaryEnumerator enum_SelectedGroups = null;
            string str_SelectedGroupID = null;
            string str_SelectedValue = null;
            string[] arr_Separator = null;

            GroupDoc = new XmlDocument();
            arr_Separator = new string[] { "$AL$" };

            // LoadXml throws XmlException on malformed input, and GroupDoc then holds an empty
            // document.
            GroupDoc.LoadXml(GroupXML);
            node_GroupCollection = GroupDoc.SelectSingleNode("SEARCHOUTPUTXML/GROUPCOLLECTION");

            // Hashtable enumeration order is not defined, but each entry only touches its own
            // GROUP element, so the order does not change the result.
            enum_SelectedGroups = ht_SelGrp.GetEnumerator();

            while (enum_SelectedGroups.MoveNext()) //iterate over the selected Groups, which needs to be updated in the XML
            {
                str_SelectedGroupID = enum_SelectedGroups.Key.ToString();
                str_SelectedValue = enum_SelectedGroups.Value.ToString();

                // RemoveEmptyEntries shifts later parts forward when a part is blank, so the array
                // positions depend on which parts are non-empty, not on where they sat in the
                // string.
                string[] arr_Temp = str_SelectedValue.Split(arr_Separator, StringSplitOptions.RemoveEmptyEntries);

                // The key's ToString text is compared with the GROUPID child's text as a string,
                // so "7" and "07" do not match.
                node_Group = node_GroupCollection.SelectSingleNode("GROUP[GROUPID='" + str_SelectedGroupID + "']");

                if (node_Group != null)
                {
                    if (arr_Temp != null && arr_Temp.Length >= 1) // Temp[0] - will hold SelectedGroupID
                    {
                        if (!string.IsNullOrEmpty(arr_Temp[0]))
                            (node_Group as XmlElement).SetAttribute("SelectedGroupID", arr_Temp[0]);

                        // Only a value with exactly two parts sets SelectedUserID. A value with
                        // three or more parts sets SelectedGroupID alone.
                        if (arr_Temp.Length == 2 && !string.IsNullOrEmpty(arr_Temp[1])) // Temp[1] - will hold SelectedUserGroupID
                            (node_Group as XmlElement).SetAttribute("SelectedUserID", arr_Temp[1]);
                    }
                }
            }
        }

        #endregion
        #region GetParentsForTask

        /// <summary>
        /// Builds a SEARCH request for the WORKFLOWPROCESS whose ID equals TaskID, selecting
        /// PROCESSNAME. It then climbs the DELIVERABLE_TASK relationship bottom-up to reach the
        /// parent, and, when ProjectRequired is true, climbs one level further through
        /// PROJECT_DELIVERABLE. The request goes to SearchConfiguration.GetHierarchialData. Its
        /// return string is passed back unchanged, and its data arrives in OutputXML. TaskID is
        /// XML-escaped so characters such as &amp; or &lt; cannot break the document; the session
        /// values are inserted as they are.
        /// </summary>
        public string GetParentsForTask(string TaskID, bool ProjectRequired, out string OutputXML)
        {
            SearchConfiguration objSearch = null;
            string strReturn = null;
            StringBuilder strbInputXML = null;


            try
            {
                OutputXML = null;
                strbInputXML = new StringBuilder();
                strbInputXML.Append(@"<SEARCH>
	                                        <SESSIONINFO SessionID='" + SessionID + "' Language='" + CurrentLanguage + "' TenantName='" + TenantName + "' UserID='" + UserID + @"'></SESSIONINFO>
	                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <TARGETENTITY>
		                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                        <FILTERLIST>
			                                        <FILTER>
				                                        <FILTERID>1</FILTERID>
				                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>" + SecurityElement.Escape(TaskID) + @"</EXPRESSIONVALUE>
				                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>
		                                        <SELECTLIST>
			                                        <EXPRESSION>
				                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
				                                        <ALIAS>PROCESSNAME</ALIAS>
			                                        </EXPRESSION>
		                                        </SELECTLIST>
                                                <RELATIONSHIP NAME='DELIVERABLE_TASK' HIERARCHY='BOTTOMUP'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>PROCESSNAME</FIELDNAME>
		                                                    <ALIAS>PROCESSNAME</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST>");

                // The PROJECT_DELIVERABLE relationship is appended before DELIVERABLE_TASK is
                // closed, so it nests inside it and is resolved from the deliverable rather than
                // from the task.
                if (ProjectRequired)
                {
                    strbInputXML.Append(@"<RELATIONSHIP NAME='PROJECT_DELIVERABLE' HIERARCHY='BOTTOMUP'>
                                                        <SELECTLIST>
	                                                        <EXPRESSION>
		                                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
		                                                        <ALIAS>PROCESSNAME</ALIAS>
	                                                        </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>");
                }

                // Closes the DELIVERABLE_TASK relationship opened in the first block. It must come
                // after the optional nested relationship, or that relationship would end up a
                // sibling instead of a child.
                strbInputXML.Append(@"</RELATIONSHIP>
	                                        </TARGETENTITY>
                                        </SEARCH>");
                // A fresh SearchConfiguration is built for each call from the current session,
                // user, tenant and language.
                objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                strReturn = objSearch.GetHierarchialData(strbInputXML.ToString(), ref OutputXML);
                return strReturn;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion
        #region GetParentForDeliverable

        /// <summary>
        /// Same request shape as GetParentsForTask, but it starts from a deliverable's
        /// WORKFLOWPROCESSID and climbs only the PROJECT_DELIVERABLE relationship bottom-up to its
        /// parent. The escaped DeliverableID is the single filter value. The result string and
        /// OutputXML come straight from GetHierarchialData.
        /// </summary>
        public string GetParentForDeliverable(string DeliverableID, out string OutputXML)
        {
            SearchConfiguration objSearch = null;
            string strReturn = null;
            StringBuilder strbInputXML = null;

            try
            {
                OutputXML = null;
                strbInputXML = new StringBuilder();
                strbInputXML.Append(@"<SEARCH>
	                                        <SESSIONINFO SessionID='" + SessionID + "' Language='" + CurrentLanguage + "' TenantName='" + TenantName + "' UserID='" + UserID + @"'></SESSIONINFO>
	                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <TARGETENTITY>
		                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                        <FILTERLIST>
			                                        <FILTER>
				                                        <FILTERID>1</FILTERID>
				                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>" + SecurityElement.Escape(DeliverableID) + @"</EXPRESSIONVALUE>
				                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>
		                                        <SELECTLIST>
			                                        <EXPRESSION>
				                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
				                                        <ALIAS>PROCESSNAME</ALIAS>
			                                        </EXPRESSION>
		                                        </SELECTLIST>
                                                <RELATIONSHIP NAME='PROJECT_DELIVERABLE' HIERARCHY='BOTTOMUP'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>PROCESSNAME</FIELDNAME>
		                                                    <ALIAS>PROCESSNAME</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST> 
                                                </RELATIONSHIP>
	                                        </TARGETENTITY>
                                        </SEARCH>");
                objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                strReturn = objSearch.GetHierarchialData(strbInputXML.ToString(), ref OutputXML);
                return strReturn;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion
        #region GetGroupsAndUsersForRoles
        /// <summary>
        /// Gets the Group and Users for the given list of Roles
        /// </summary>
        /// <param name="GroupIDList">IDs passed on to the workbench service</param>
        /// <param name="OutputXML">Output Xml contains the Group and Users</param>
        /// <returns>Returns the Error XML if any error occured</returns>
        public string GetGroupsAndUsersForRoles(string GroupIDList, out string OutputXML)
        {
            string strReturn = null;
            string strWebServiceURL = null;

            try
            {
                OutputXML = null;
                // The URL is looked up by the "ALMarketingWorkBenchWS" key. When it is empty, no
                // service call is made, OutputXML stays null, and the localized "service not
                // found" error XML is returned.
                strWebServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWebServiceURL))
                {
                    // The URL is assigned to the shared proxy on every call before invoking it, so
                    // the proxy always targets the currently configured address.
                    ALMktWorkbenchWSObj.Url = strWebServiceURL;
                    strReturn = ALMktWorkbenchWSObj.GetGroupsAndUsersForRoles(GroupIDList, ref OutputXML);
                }
                else
                {
                    strReturn = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                }

                return strReturn;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion
        #region RemoveDependencies

        /// <summary>
        /// Forwards the process ID, update level and timeline flag to the workbench service's
        /// RemoveDependencies and returns its XML. When no service URL is configured, it returns
        /// the localized error XML instead.
        /// </summary>
        public string RemoveDependencies(string WFProcessID, string UpdateLevel, bool bool_CalculateTimeLine)
        {
            string str_ReturnXML = null;
            string strWebServiceURL = null;

            try
            {
                // Same URL lookup and fallback as the other workbench wrappers.
                strWebServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWebServiceURL))
                {
                    ALMktWorkbenchWSObj.Url = strWebServiceURL;
                    str_ReturnXML = ALMktWorkbenchWSObj.RemoveDependencies(WFProcessID, UpdateLevel, bool_CalculateTimeLine);
                }
                else
                {
                    str_ReturnXML = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                }
                return str_ReturnXML;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion
        #region GetRelatedFacetsForBriefType

        /// <summary>
        /// Loads the brief type through GetBriefType. Only when that returns an empty string does
        /// it read the RELATEDFACETS/FACET entries and emit one RELATIONSHIP element, with
        /// SEARCHALLFACETS set to TRUE, per facet. Two facets named A and B give two sibling
        /// RELATIONSHIP elements with no wrapping root. The result is meant to be inserted into a
        /// larger request. When GetBriefType returns an error, or no facets exist,
        /// str_AssocationXml stays "" and the GetBriefType result is returned.
        /// </summary>
        public string GetRelatedFacetsForBriefType(string str_BriefTypeID, out string str_AssocationXml)
        {
            string str_ReturnXml = string.Empty;
            XPathDocument xmldoc = null;
            XPathNodeIterator iter = null;
            StringBuilder str_Association = null;
            string str_briefXml = string.Empty;

            try
            {
                str_AssocationXml = "";

                // An empty return from GetBriefType is treated as success; any other value is
                // passed back to the caller as the error.
                str_ReturnXml = GetBriefType(str_BriefTypeID, out str_briefXml);
                if (string.IsNullOrEmpty(str_ReturnXml))
                {
                    xmldoc = new XPathDocument(new StringReader(str_briefXml));
                    // The path walks from the collection's BRIEFTYPE into the nested
                    // BRIEFTYPEXML/BRIEFCONFIGURATION/BRIEFTYPE, so only facets stored inside the
                    // brief configuration are found.
                    iter = xmldoc.CreateNavigator().Select("BRIEFTYPECOLLECTION/BRIEFTYPE/BRIEFTYPEXML/BRIEFCONFIGURATION/BRIEFTYPE/RELATEDFACETS/FACET");

                    if (iter.Count > 0)
                    {
                        str_Association = new StringBuilder(200);
                        while (iter.MoveNext())
                        {
                            // Each FACET needs a RELATIONSHIPNAME child. If it has none,
                            // SelectSingleNode returns null and reading Value throws, which
                            // reaches the catch. The name is inserted into the NAME attribute as
                            // it is.
                            str_Association.Append(@"<RELATIONSHIP NAME='" + iter.Current.SelectSingleNode("RELATIONSHIPNAME").Value + @"'>
                                                        <SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
                                                       </RELATIONSHIP>");
                        }
                        str_AssocationXml = str_Association.ToString();

                    }
                }
                return str_ReturnXml;
            }
            catch (Exception exp)
            {
                // Resets the out value before rethrowing, so a partially built association string
                // never escapes.
                str_AssocationXml = "";
                throw exp;
            }
        }

        #endregion
        #region CompleteTrackingTask

        /// <summary>
        /// Passes the task ID and timeline flag to the workbench service's CompleteTrackingTask.
        /// InputXML is passed by ref, so the caller sees whatever the service writes back into it.
        /// With no configured URL, InputXML is left untouched and the error XML is returned.
        /// </summary>
        public string CompleteTrackingTask(string TaskID, bool CalculateTimeLine, ref string InputXML)
        {
            string str_ReturnXML = null;
            string strWebServiceURL = null;

            try
            {
                strWebServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWebServiceURL))
                {
                    ALMktWorkbenchWSObj.Url = strWebServiceURL;
                    str_ReturnXML = ALMktWorkbenchWSObj.CompleteTrackingTask(TaskID, CalculateTimeLine, ref InputXML);
                }
                else
                {
                    str_ReturnXML = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                }
                return str_ReturnXML;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion
        #region GetBriefDetailsForPrintBrief
        /// <summary>
        /// To get the Data in Standard Brief format for printing
        /// </summary>
        /// <param name="str_BriefID">
        /// BriefID
        /// </param>
        /// <param name="str_BriefTypeID">
        /// Brief Type ID
        /// </param>
        /// <param name="str_ReturnXML">
        /// XMl for printing a Brief
        /// </param>
        public string GetBriefDetailsForPrintBrief(string str_BriefID, string str_BriefTypeID, out string str_ReturnXML)
        {
            string str_ErrorXML = null;
            string strWebServiceURL = null;

            try
            {
                str_ReturnXML = null;

                // str_ReturnXML is set to null first, so it stays null when no URL is found and
                // only the error XML is returned.
                strWebServiceURL = GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWebServiceURL))
                {
                    ALMktWorkbenchWSObj.Url = strWebServiceURL;
                    str_ErrorXML = ALMktWorkbenchWSObj.GetBriefDetailsForPrintBrief(str_BriefID, str_BriefTypeID, ref str_ReturnXML);
                }
                else
                {
                    str_ErrorXML = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                }

                return str_ErrorXML;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion
        #region PrepareNewActivityInputXML

        /// <summary>
        /// Builds the ACTIVITY XML for one new manual task and returns the string from
        /// PMFacadeClass.GetUniqueID. The numeric ID that call writes into the ref value becomes
        /// str_NewActivityID and the ACTIVITYID element. Process and package definition IDs are
        /// read from node_Process when present and default to "0". The variable named exception
        /// holds the package definition ID. The title and instructions pass through
        /// TrimAndReplaceSpecialChars. Status, sequence number, duration, breadcrumbs and reviewer
        /// ID are appended as they are.
        /// </summary>
        public string PrepareNewActivityInputXML(DateTime TaskStartDate,
            string str_ApprovalsMode,
            string str_ReviewerID,
            string str_DurationInMin,
            string str_Title,
            string str_Instrustructions,
            string str_ActivitySequenceNumber,
            string str_RespBreadCrumbs,
            out string str_ActivityInputXml,
            out string str_NewActivityID,
            string str_ActivityStatus,
            XmlNode node_Process)
        {
            StringBuilder sbActivityInputXml = null;
            PMFacadeClass objPMFacade = null;
            ulong ului_NewUniqueID = 0;
            string str_ActivityUniqueID = null;
            string exception = "0";
            string str_PDefID = "0";
            string str_Message = null;
            ALCommon objALCommon = null;
            string str_DefaultStepDuration = null;
            try
            {
                str_ActivityInputXml = "";
                str_NewActivityID = "";

                // A null node_Process is allowed; both definition IDs then stay "0".
                if (node_Process != null)
                {
                    if (node_Process.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID") != null)
                        str_PDefID = node_Process.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;
                    if (node_Process.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID") != null)
                        exception = node_Process.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID").InnerText;
                }

                objPMFacade = new PMFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
                // The returned string is this method's own return value. The numeric ID becomes
                // the new activity's ID.
                str_ActivityUniqueID = objPMFacade.GetUniqueID(ref ului_NewUniqueID);

                str_NewActivityID = ului_NewUniqueID.ToString();
                sbActivityInputXml = new StringBuilder(300); // Action Item

                #region ActivityInputXml
                sbActivityInputXml.Append(@"<ACTIVITY>
                                                <ACTIVITYID>" + str_NewActivityID + @"</ACTIVITYID>
                                                <ACTIVITYTYPE>Implementation</ACTIVITYTYPE>
                                                <IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE>
                                                <STATUS>" + str_ActivityStatus + @"</STATUS>
                                                <ACTIVITYNAME>" + ALSolutionCommon.TrimAndReplaceSpecialChars(str_Title) + @"</ACTIVITYNAME>
                                                <ENDACTIVITY>False</ENDACTIVITY>
                                                <STARTACTIVITY>False</STARTACTIVITY>");
                // STARTDATE is written only for an Active status, compared case-insensitively, and
                // only when the approvals mode is not Sequential. A null or empty mode also counts
                // as not Sequential, so it gets a start date. Day, month and year are written as
                // plain integers without padding, so the fifth day becomes 5.
                if (string.Compare(str_ActivityStatus, "Active", true) == 0)
                {
                    if (string.Compare(str_ApprovalsMode, "Sequential", true) != 0)
                    {
                        sbActivityInputXml.Append(@"<STARTDATE>
                                                    <DAY>" + TaskStartDate.Day.ToString() + @"</DAY>
                                                    <MONTH>" + TaskStartDate.Month.ToString() + @"</MONTH>
                                                    <YEAR>" + TaskStartDate.Year.ToString() + @"</YEAR>                                                    
                                                </STARTDATE>");
                    }
                }
                // The ACTIVITYINFORMATION element opened here stays open so the optional
                // CANCELAPPROVALIFREJECTED flag can be added inside it before the next block
                // closes it.
                sbActivityInputXml.Append(@"<TASKTYPE>TaskManual</TASKTYPE>
                                                <INSTRUCTIONS>" + ALSolutionCommon.TrimAndReplaceSpecialChars(str_Instrustructions) + @"</INSTRUCTIONS>
                                                <SEQUENCENUMBER>" + str_ActivitySequenceNumber + @"</SEQUENCENUMBER>
                                                <ACTIVITY_INFORMATION TYPE='RELATION'>
                                                    <ACTIVITYINFORMATION>
                                                        <FINISHMODE>Manual</FINISHMODE>
                                                        <DURATION>" + str_DurationInMin + @"</DURATION>
                                                        <STARTMODE>Automatic</STARTMODE>
                                                        <STARTDATELOCKED>0</STARTDATELOCKED>
                                                        <PERCENTDONE>0</PERCENTDONE>
                                                        <RESPONSEBREADCRUMBS>" + str_RespBreadCrumbs + @"</RESPONSEBREADCRUMBS>
                                                        <PACKAGEDEFINITIONID>" + exception + @"</PACKAGEDEFINITIONID>
                                                        <PROCESSDEFINITIONID>" + str_PDefID + @"</PROCESSDEFINITIONID>
                                                        <ACTIVITYDEFINITIONID>0</ACTIVITYDEFINITIONID>");
                #endregion
                // The cancel flag is written only when an approvals mode is given. It is 1 only
                // when the MarketingWorkBench setting reads TRUE in any letter case; a missing or
                // other value writes 0.
                if (!string.IsNullOrEmpty(str_ApprovalsMode))
                {
                    //Checking whether the approval is to be cancelled if rejected.
                    ReadSolutionConfiguration("MarketingWorkBench", "CANCELAPPROVALIFREJECTEDSELECTALL", out str_Message);
                    if (!string.IsNullOrEmpty(str_Message) && str_Message.ToUpper() == "TRUE")
                        sbActivityInputXml.Append("<CANCELAPPROVALIFREJECTED>1</CANCELAPPROVALIFREJECTED>");
                    else
                        sbActivityInputXml.Append("<CANCELAPPROVALIFREJECTED>0</CANCELAPPROVALIFREJECTED>");
                }

                // Effort is in Minutes
                objALCommon = new ALCommon();
                // DEFAULTSTEPDURATION is converted with Convert.ToInt64. A null setting gives 0,
                // and non-numeric text throws FormatException, which ends up in the catch.
                objALCommon.GetTenantSetting(TenantName, "CONFIGURATION/DATECALCULATION/DEFAULTSTEPDURATION", out str_DefaultStepDuration);

                // PLANNEDEFFORT comes from the tenant default passed through ConvertDaysToMinutes,
                // not from str_DurationInMin, which only fills DURATION. str_ReviewerID is
                // inserted unescaped in two places, so any markup it holds becomes child content
                // of RESOURCE_USER and ACTIVITY_CONTRIBUTOR. RemoveDuplicateApprovalsReviewers
                // later looks for USER/USERID beneath RESOURCE_USER.
                sbActivityInputXml.Append(@"</ACTIVITYINFORMATION>
                                                </ACTIVITY_INFORMATION>
                                                <ACTIVITY_RESOURCE TYPE='RELATION'>
                                                    <RESOURCE>
                                                        <PLANNEDEFFORT>" + objPMFacade.ConvertDaysToMinutes(Convert.ToInt64(str_DefaultStepDuration)) + @"</PLANNEDEFFORT>                                                        
                                                        <RESOURCETYPE>EVERYONE</RESOURCETYPE>
                                                        <USERASSIGNED>False</USERASSIGNED>
                                                        <ACTUAL_RESOURCE TYPE='RELATION'>
                                                            <RESOURCE>                                                                
                                                                <RESOURCETYPE>EVERYONE</RESOURCETYPE>
                                                                <USERASSIGNED>True</USERASSIGNED>
                                                                <RESOURCE_USER TYPE='RELATION'>" + str_ReviewerID + @"</RESOURCE_USER>
                                                            </RESOURCE>
                                                        </ACTUAL_RESOURCE>
                                                    </RESOURCE>
                                                </ACTIVITY_RESOURCE>
                                                <ACTIVITY_CONTRIBUTOR TYPE='RELATION'>" + str_ReviewerID + @"</ACTIVITY_CONTRIBUTOR>
                                            </ACTIVITY>");

                str_ActivityInputXml = sbActivityInputXml.ToString();

                return str_ActivityUniqueID;
            }
            catch (Exception exp)
            {
                // Clears both out values before rethrowing, so callers never see an ID without its
                // XML or the reverse.
                str_ActivityInputXml = "";
                str_NewActivityID = "";
                throw exp;
            }
        }

        #endregion
        #region PrepareTransitionsInputXML

        /// <summary>
        /// Builds transition changes for the process's activities. Start and end activities are
        /// found by STARTACTIVITY or ENDACTIVITY text equal to 'True', which is case-sensitive. In
        /// Sequential mode, it removes the link into the end activity and chains activities by
        /// consecutive sequence numbers. In Discussion or Simultaneous mode, it removes the direct
        /// start-to-end link and routes every activity carrying a New attribute between start and
        /// end. str_ApprovalsMode must not be null, because ToUpper is called on it first.
        /// </summary>
        public string PrepareTransitionsInputXML(string str_ProcessType,
            string str_ApprovalsMode,
            XPathNavigator xpathNav_ProcessActivity,
            XPathNavigator xpathNav_ProcessTransition)
        {
            string str_StartActivityID = null;
            string str_EndActivityID = null;
            string str_EndActivitySeqNum = null;
            string str_ToActivityID = null;
            string str_RelFromActivityID = null;
            string str_RelToActivityID = null;
            string str_RelToActivitySeqNum = null;

            StringBuilder sbTransitionsInputXml = null;
            XPathNavigator xpathnav_StartActivityNode = null;
            XPathNavigator xpathnav_EndActivityNode = null;
            XPathNavigator xpathnav_ReltransitionNode = null;
            XPathNavigator xpathnav_ReltoTransitionNode = null;
            XPathNodeIterator xpathIterableActivityNode = null;
            try
            {
                #region IdentifyStartEndActivityID
                // Present Start Activity ID
                xpathnav_StartActivityNode = xpathNav_ProcessActivity.SelectSingleNode("ACTIVITY[STARTACTIVITY='True']");
                if (xpathnav_StartActivityNode != null)
                {
                    str_StartActivityID = xpathnav_StartActivityNode.SelectSingleNode("ACTIVITYID").Value;
                }

                // Present End Activity ID
                xpathnav_EndActivityNode = xpathNav_ProcessActivity.SelectSingleNode("ACTIVITY[ENDACTIVITY='True']");
                if (xpathnav_EndActivityNode != null)
                {
                    str_EndActivityID = xpathnav_EndActivityNode.SelectSingleNode("ACTIVITYID").Value;
                    str_EndActivitySeqNum = xpathnav_EndActivityNode.SelectSingleNode("SEQUENCENUMBER").Value;
                }
                #endregion

                sbTransitionsInputXml = new StringBuilder(200);

                // The comparison goes through ToUpper, so "sequential" and "Sequential" both
                // match.
                if (str_ApprovalsMode.ToUpper().Equals("SEQUENTIAL")) // If ApprovalMode is Sequential
                {
                    // __________ Updating Exisitng Link ___________

                    #region UpdateExisitngLink
                    //XPath to identify the transition,whose To Activity is present End Activity
                    xpathnav_ReltoTransitionNode = xpathNav_ProcessTransition.SelectSingleNode("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + str_EndActivityID + "']");

                    if (xpathnav_ReltoTransitionNode != null)
                    {
                        // A DISASSOCIATE element carrying the old transition ID comes first,
                        // followed by the new links. Both sit in the returned string.
                        sbTransitionsInputXml.Append(@"<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>");
                        sbTransitionsInputXml.Append(xpathnav_ReltoTransitionNode.SelectSingleNode("TRANSITIONID").Value + "</PROCESS_TRANSITION>");

                        //XPath to identify the activity,whose SeqNum is Previous to End activity
                        xpathnav_EndActivityNode = xpathNav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID='" + xpathnav_ReltoTransitionNode.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").Value + "']");
                        str_RelToActivitySeqNum = xpathnav_EndActivityNode.SelectSingleNode("SEQUENCENUMBER").Value;
                    }
                    #endregion

                    // ________ Preparing inputXml for action items Activities ______
                    sbTransitionsInputXml.Append(@"<PROCESS_TRANSITION TYPE='RELATION'>");

                    // Sequential mode needs an existing transition into the end activity. Without
                    // one, str_RelToActivitySeqNum stays null and int.Parse throws.
                    int CurrSeqNum = int.Parse(str_RelToActivitySeqNum);
                    int NextSeqNum = CurrSeqNum + 1;

                    // Emits a link from sequence N to N+1 until the end activity is reached. For
                    // example, a predecessor at 3 and an end at 6 give 3→4, 4→5 and 5→6. Every
                    // number in between must belong to an activity, or SelectSingleNode returns
                    // null and reading Value throws.
                    for (; CurrSeqNum < int.Parse(str_EndActivitySeqNum); CurrSeqNum++, NextSeqNum++)
                    {
                        str_RelFromActivityID = xpathNav_ProcessActivity.SelectSingleNode("ACTIVITY[SEQUENCENUMBER='" + CurrSeqNum.ToString() + "']/ACTIVITYID").Value;
                        str_RelToActivityID = xpathNav_ProcessActivity.SelectSingleNode("ACTIVITY[SEQUENCENUMBER='" + NextSeqNum.ToString() + "']/ACTIVITYID").Value;
                        sbTransitionsInputXml.Append(@"<TRANSITION>
                                                        <FROMACTIVITY TYPE='RELATION'>" + str_RelFromActivityID + @"</FROMACTIVITY>
                                                        <TOACTIVITY TYPE='RELATION'>" + str_RelToActivityID + @" </TOACTIVITY>
                                                      </TRANSITION>");
                    }

                }
                else if (str_ProcessType.ToUpper().Equals("DISCUSSION") || str_ApprovalsMode.ToUpper().Equals("SIMULTANEOUS"))
                // For Discussion in either case OR For Approvals in Simultaneous Mode 
                {
                    // ________ Deleting A Link_______
                    xpathnav_ReltransitionNode = xpathNav_ProcessTransition.SelectSingleNode("TRANSITION[FROMACTIVITY/ACTIVITY[ACTIVITYID='" + str_StartActivityID + "'] and TOACTIVITY/ACTIVITY[ACTIVITYID='" + str_EndActivityID + "']]");
                    // The direct start-to-end link is removed only if it exists. The new links are
                    // written either way.
                    if (xpathnav_ReltransitionNode != null)
                    {
                        sbTransitionsInputXml.Append(@"<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>");
                        sbTransitionsInputXml.Append(xpathnav_ReltransitionNode.SelectSingleNode("TRANSITIONID").Value + "</PROCESS_TRANSITION>");
                    }
                    #region ActivityInputXml
                    // ________ Preparing Without Touching the SeqNum ______
                    sbTransitionsInputXml.Append(@"<PROCESS_TRANSITION TYPE='RELATION'>");

                    // Only activities marked with a New attribute are linked, whatever the
                    // attribute's value. Two new activities X and Y produce four transitions:
                    // start→X, X→end, start→Y and Y→end.
                    xpathIterableActivityNode = xpathNav_ProcessActivity.Select("ACTIVITY[@New]"); // Iterate Over each Action Item Activity ID

                    while (xpathIterableActivityNode.MoveNext())
                    {
                        str_ToActivityID = xpathIterableActivityNode.Current.SelectSingleNode("ACTIVITYID").Value;
                        sbTransitionsInputXml.Append(@"<TRANSITION>
                                                        <FROMACTIVITY TYPE='RELATION'>" + str_StartActivityID + @"</FROMACTIVITY>
                                                        <TOACTIVITY TYPE='RELATION'>" + str_ToActivityID + @" </TOACTIVITY>
                                                 </TRANSITION>
                                                 <TRANSITION>
                                                        <FROMACTIVITY TYPE='RELATION'>" + str_ToActivityID + @"</FROMACTIVITY>
                                                        <TOACTIVITY TYPE='RELATION'>" + str_EndActivityID + @" </TOACTIVITY>
                                                 </TRANSITION>");
                    }
                    #endregion
                }

                // Closes the PROCESS_TRANSITION element opened in whichever branch ran.
                sbTransitionsInputXml.Append("</PROCESS_TRANSITION>");

                return sbTransitionsInputXml.ToString();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion
        #region RemoveDuplicateApprovalsReviewers
        /// <summary>
        ///  To remove selected users(Reviewers) who are already present as Approvers
        /// </summary>
        /// <param name="xpathNav_ProcessActivity"></param>
        public void RemoveDuplicateApprovalsReviewers(XPathNavigator xpathNav_ProcessActivity, ref XmlDocument xmlDoc_Reviewers)
        {
            try
            {
                // ToList takes a snapshot of the selected USER nodes, so removing nodes inside the
                // loop does not disturb the enumeration. A user is removed when the same USERID
                // appears as an actual resource user on any activity. For example, if users 5 and
                // 7 are selected and 7 is already assigned, only 5 remains.
                foreach (XmlNode xmlNode_SelectedUser in xmlDoc_Reviewers.SelectNodes("UserSelectionXML/SelectedUsersList/USER").Cast<XmlNode>().ToList())
                {
                    // Each selected USER must have a USERID child, or reading InnerText throws.
                    // The match is an exact string comparison of the ID text.
                    if (xpathNav_ProcessActivity.SelectSingleNode("ACTIVITY/ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE/RESOURCE_USER/USER[USERID='" + xmlNode_SelectedUser.SelectSingleNode("USERID").InnerText + "']") != null)
                    {
                        // Removes the node from its own parent, so xmlDoc_Reviewers is changed in
                        // place.
                        xmlNode_SelectedUser.ParentNode.RemoveChild(xmlNode_SelectedUser);
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion
        #region GetDigitalAssetTransferredDataXml

        /// <summary>
        /// Reads the digital asset data for a deliverable through the DataTransfer configuration
        /// named after its type. For example, type "DT1" uses "DT1_DIGITALASSET". The source is
        /// filtered to the escaped deliverable ID. When the configuration does not exist, it
        /// returns null and str_OutputXml stays "". On success, the out value is the inner XML of
        /// the first DIGITALASSET element.
        /// </summary>
        public string GetDigitalAssetTransferredDataXml(string str_DeliverableID,
            string str_DeliverableTypeID, out string str_OutputXml)
        {
            str_OutputXml = "";
            DataTransfer objDataTransfer = null;
            StringBuilder strbFilterXML = null;
            string str_TransferXml = null;
            XPathDocument xpathDoc = null;
            string str_ReturnXML = null;
            try
            {
                strbFilterXML = new StringBuilder(100);

                strbFilterXML.Append(@"<FILTERLIST>
                                        <FILTER>
                                            <FILTERID>1</FILTERID>
                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>" + SecurityElement.Escape(str_DeliverableID) + @"</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        </FILTER>			                                                
                                    </FILTERLIST>
                                    ");
                objDataTransfer = new DataTransfer(SessionID, UserID, TenantName, CurrentLanguage, SolutionName);
                // This overload sets GetFilesToSolutionMachine to false. The four-argument
                // overload sets it to true.
                objDataTransfer.GetFilesToSolutionMachine = false;
                objDataTransfer.ConfigurationName = str_DeliverableTypeID + "_DIGITALASSET";

                if (objDataTransfer.IsConfigurationExist())
                {
                    objDataTransfer.AddSourceFilter("SRC_TARGET_FILTER", strbFilterXML.ToString());
                    objDataTransfer.SolutionName = SolutionName;
                    str_ReturnXML = objDataTransfer.GetTransferredDataXML("CREATE", ref str_TransferXml);
                    // The output is parsed only when the transfer reported no error and returned
                    // data. That data must then contain DIGITALASSETCOLLECTION/DIGITALASSET, or
                    // SelectSingleNode returns null and reading InnerXml throws.
                    if (string.IsNullOrEmpty(str_ReturnXML) && !string.IsNullOrEmpty(str_TransferXml))
                    {
                        xpathDoc = new XPathDocument(new StringReader(str_TransferXml));
                        str_OutputXml = xpathDoc.CreateNavigator().SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET").InnerXml;
                    }
                }

                return str_ReturnXML;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion
        #region GetDigitalAssetTransferredDataXml

        /// <summary>
        /// Same transfer as the three-argument overload, with GetFilesToSolutionMachine set to
        /// true. It also collects BUInfo: for each child of the first DIGITALASSET that has
        /// TYPE='RELATION', the name of its first child node is appended followed by "$AL$". For
        /// example, relation children whose first children are A and B give "A$AL$B$AL$", with a
        /// trailing separator.
        /// </summary>
        public string GetDigitalAssetTransferredDataXml(string str_DeliverableID,
            string str_DeliverableTypeID, out string str_OutputXml, out string BUInfo)
        {
            str_OutputXml = "";
            BUInfo = "";
            DataTransfer objDataTransfer = null;
            StringBuilder strbFilterXML = null;
            string str_TransferXml = null;
            XPathDocument xpathDoc = null;
            XPathNodeIterator xpathIter = null;
            XPathNavigator xpathNav = null;
            string str_ReturnXML = null;

            try
            {
                strbFilterXML = new StringBuilder(100);

                strbFilterXML.Append(@"<FILTERLIST>
                                        <FILTER>
                                            <FILTERID>1</FILTERID>
                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>" + SecurityElement.Escape(str_DeliverableID) + @"</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        </FILTER>			                                                
                                    </FILTERLIST>
                                    ");
                objDataTransfer = new DataTransfer(SessionID, UserID, TenantName, CurrentLanguage, SolutionName);
                objDataTransfer.GetFilesToSolutionMachine = true;
                objDataTransfer.ConfigurationName = str_DeliverableTypeID + "_DIGITALASSET";

                if (objDataTransfer.IsConfigurationExist())
                {
                    objDataTransfer.AddSourceFilter("SRC_TARGET_FILTER", strbFilterXML.ToString());
                    objDataTransfer.SolutionName = SolutionName;
                    str_ReturnXML = objDataTransfer.GetTransferredDataXML("CREATE", ref str_TransferXml);
                    if (string.IsNullOrEmpty(str_ReturnXML) && !string.IsNullOrEmpty(str_TransferXml))
                    {
                        xpathDoc = new XPathDocument(new StringReader(str_TransferXml));
                        str_OutputXml = xpathDoc.CreateNavigator().SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET").InnerXml;
                        // The path selects relation-typed children of every DIGITALASSET in the
                        // collection, while str_OutputXml only covers the first asset.
                        xpathIter = xpathDoc.CreateNavigator().Select("DIGITALASSETCOLLECTION/DIGITALASSET/*[ @TYPE = 'RELATION']");
                        if (xpathIter != null)
                        {
                            while (xpathIter.MoveNext())
                            {
                                xpathNav = xpathIter.Current;
                                // MoveToFirstChild also stops on text nodes, whose Name is empty.
                                // A relation element holding only text therefore adds just the
                                // separator, while an empty element adds nothing.
                                if (xpathNav.MoveToFirstChild())
                                {
                                    BUInfo += xpathNav.Name + "$AL$";
                                }
                            }
                        }
                    }
                }

                return str_ReturnXML;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion
        #region GetDate
        /// <summary>
        /// To Get the Converted Date into standadrized Formatted Value
        /// </summary>
        /// <param name="str_Day">
        /// Day of type string
        /// </param>
        /// <param name="str_Month">
        /// Month of type string
        /// </param>
        /// <param name="str_Year">
        /// Year of type string
        /// </param>
        /// <returns>
        /// Returns the Converted Date into standadrized Formatted Value
        /// </returns>
        public string GetDate(string str_Day, string str_Month, string str_Year)
        {
            DateTime dt_Date;
            string str_TenantLanguage = null;
            string str_FormatXML = null;
            Formats objFormats = null;
            CultureInfo cInfo = null;

            // Fetches the tenant's format XML and sets str_TenantLanguage as a side effect. That
            // language becomes the culture used for formatting.
            str_FormatXML = ALCommon.GetFormatDetails(TenantName, out str_TenantLanguage);
            objFormats = new Formats(str_FormatXML);
            // The language must be a culture name that CultureInfo recognizes, or
            // CultureNotFoundException is thrown.
            cInfo = new CultureInfo(str_TenantLanguage);

            // Non-numeric parts make int.Parse throw, and an impossible date such as day 31 in
            // month 2 makes the DateTime constructor throw ArgumentOutOfRangeException. Neither is
            // caught here.
            dt_Date = new DateTime(int.Parse(str_Year),
                                   int.Parse(str_Month), int.Parse(str_Day));

            // The pattern comes from ColumnDateFieldFormat in the tenant format XML.
            // Culture-dependent parts such as month names follow the tenant language, not the
            // server's culture.
            return dt_Date.ToString(objFormats.ColumnDateFieldFormat, cInfo);
        }
        #endregion
    }
}
