/*
 * Wraps calls to the marketing workbench web service, builds search XML from filter lists, keeps a
 * workflow process's user and group associations in step with a selection, and checks whether a
 * user is on a process's access or deny lists. Each service wrapper resolves the service URL,
 * points the shared proxy ALMktWorkbenchWSObj at it and forwards its arguments. If no URL is
 * found, the wrapper returns localized error XML instead of calling the service. The association
 * methods compare IDs against comma-terminated lists, build a WORKFLOWPROCESS XML of RELATION and
 * DISASSOCIATE elements, and hand it to UpdateTask with ProcessUpdateEvent. The access checks
 * first match the user directly, then match the user's group hierarchy from
 * getGroupHierarchyForUser, and the contribution popup helpers resolve performers and contributors
 * against resource and list XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Web.Services.Protocols;

using Welbeza.WebServices.ALMarketingWorkBenchWS;

using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.NotificationFacade;




namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        #region "MWB Web Service Wrappers"

        /// <summary>
        /// Forwards all five arguments unchanged to the service method of the same name and returns
        /// its string result as is. When GetWebServiceURL yields null or empty, no call is made and
        /// the result is an error XML built from the ERR_MWB_Facade_WorkbenchServiceNotFound_Shared
        /// resource for this tenant, so callers must be ready for either form in the same return
        /// value.
        /// </summary>
        public string ModifyTimeLineForTheDeliverable(string ProjectID, string DeliverableID, string DeliverableTempXML, string ActivityCollectionXML, string ListXML)
        {
            string ModifyTimeLineResult = null;
            string URL = null;
            try
            {
                // The URL is looked up and written onto the shared proxy before every call, so
                // each call uses the endpoint configured at that moment rather than one set by an
                // earlier call.
                URL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(URL)) //Error not raised at Server
                {
                    this.ALMktWorkbenchWSObj.Url = URL;
                    ModifyTimeLineResult = this.ALMktWorkbenchWSObj.ModifyTimeLineForTheDeliverable(ProjectID, DeliverableID, DeliverableTempXML, ActivityCollectionXML, ListXML);
                }
                else //Error in generating webservice url, send error message
                    ModifyTimeLineResult = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));

                return ModifyTimeLineResult;
            }
            catch (Exception objExp)
            {
                // Exceptions from the URL lookup or the service call are not handled here; the
                // catch passes them straight on to the caller.
                throw (objExp);
            }
        }

        /// <summary>
        /// Follows the same lookup-then-call pattern as the timeline wrapper, but the service also
        /// returns OutputXML through an out parameter. strA_SolutionConfig is passed through as a
        /// jagged array without being read here.
        /// </summary>
        public string CreateTasksForDeliverable(string ProjectID, string DeliverableID, string InputXML, string[][] strA_SolutionConfig, out string OutputXML)
        {
            string CreateTaskResult = null;
            string URL = null;
            try
            {
                // An out parameter must be assigned on every path, so it is nulled first; on the
                // missing-URL path the caller gets the error XML with OutputXML still null.
                OutputXML = null;
                URL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(URL)) //Error not raised at Server
                {
                    this.ALMktWorkbenchWSObj.Url = URL;
                    CreateTaskResult = this.ALMktWorkbenchWSObj.CreateTasksForDeliverable(ProjectID, DeliverableID, InputXML, strA_SolutionConfig, out OutputXML);
                }
                else //Error in generating webservice url, send error message
                    CreateTaskResult = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));

                return CreateTaskResult;
            }
            catch (Exception objExp)
            {
                throw (objExp);
            }
        }
        #endregion

        #region "Utility Functions"
        /// <summary>
        /// Turns the filter list into a filter combination and inserts it into the search template.
        /// MWB_Helper.PrepareFilterCombination takes FilterList by ref with the context
        /// "REQUESTLIST", so its output replaces the caller's value before the substitution. Every
        /// occurrence of $FILTERCOMBINATION$ in xml_SearchInput is replaced. When xml_SearchInput
        /// is null or empty, the result is null whatever the filter holds.
        /// </summary>
        public string GetSearchXMLForRequestList(string FilterList, string xml_SearchInput)
        {
            string str_FinalSearchXML = null;
            MWB_Helper MWB_Helper_Obj = null;
            try
            {
                MWB_Helper_Obj = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);
                // An empty filter skips the helper entirely, so nothing is prepared for the
                // request list.
                if (!string.IsNullOrEmpty(FilterList))
                {
                    MWB_Helper_Obj.PrepareFilterCombination(ref FilterList, "REQUESTLIST");
                }
                if (!string.IsNullOrEmpty(xml_SearchInput))
                {
                    // FilterList is checked again after the ref call, and an empty value strips
                    // the token: "<FILTERLIST>$FILTERCOMBINATION$</FILTERLIST>" becomes
                    // "<FILTERLIST></FILTERLIST>".
                    if (!string.IsNullOrEmpty(FilterList))
                        str_FinalSearchXML = xml_SearchInput.Replace("$FILTERCOMBINATION$", FilterList);
                    else
                        str_FinalSearchXML = xml_SearchInput.Replace("$FILTERCOMBINATION$", "");
                }
                return str_FinalSearchXML;
            }
            catch (Exception objException)
            {
                throw (objException);
            }
        }

        //Pending Brief LIST
        public string GetSearchXMLForPendingBriefsList(string FilterXML, string xml_SearchInput)
        {
            // Same flow as the request list builder, with PENDINGBRIEFLIST as the helper context;
            // the prepared FilterXML replaces every $FILTERCOMBINATION$, and a null or empty
            // template gives null.
            string str_FinalSearchXML = null;
            MWB_Helper MWB_Helper_Obj = null;
            try
            {
                MWB_Helper_Obj = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);
                if (!string.IsNullOrEmpty(FilterXML))
                {
                    MWB_Helper_Obj.PrepareFilterCombination(ref FilterXML, "PENDINGBRIEFLIST");
                }
                if (!string.IsNullOrEmpty(xml_SearchInput))
                {
                    if (!string.IsNullOrEmpty(FilterXML))
                        str_FinalSearchXML = xml_SearchInput.Replace("$FILTERCOMBINATION$", FilterXML);
                    else
                        str_FinalSearchXML = xml_SearchInput.Replace("$FILTERCOMBINATION$", "");
                }
                return str_FinalSearchXML;
            }
            catch (Exception objException)
            {
                throw (objException);
            }
        }

        //Review Brief LIST
        public string GetSearchXMLForReviewBriefsList(string FilterXML, string xml_SearchInput)
        {
            // Same flow again with the REVIEWBRIEFSLIST context, so the three list builders differ
            // only in the context string handed to PrepareFilterCombination.
            string str_FinalSearchXML = null;
            MWB_Helper MWB_Helper_Obj = null;
            try
            {
                MWB_Helper_Obj = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);
                if (!string.IsNullOrEmpty(FilterXML))
                {
                    MWB_Helper_Obj.PrepareFilterCombination(ref FilterXML, "REVIEWBRIEFSLIST");
                }
                if (!string.IsNullOrEmpty(xml_SearchInput))
                {
                    if (!string.IsNullOrEmpty(FilterXML))
                        str_FinalSearchXML = xml_SearchInput.Replace("$FILTERCOMBINATION$", FilterXML);
                    else
                        str_FinalSearchXML = xml_SearchInput.Replace("$FILTERCOMBINATION$", "");
                }
                return str_FinalSearchXML;
            }
            catch (Exception objException)
            {
                throw (objException);
            }
        }

        #endregion

        #region "Brief"
        /// <summary>
        /// Asks the service to copy the brief str_BriefID, passing str_AdditionalRelationship
        /// along, and receives the new brief's ID and its type ID through the out parameters. The
        /// returned string is the service's result, or the localized error XML when no URL could be
        /// found.
        /// </summary>
        public string CopyBrief(string str_BriefID, string str_AdditionalRelationship, out string str_NewBriefID, out string str_BriefTypeID)
        {
            string str_Error = null;
            string URL = null;
            try
            {
                // Both outs are cleared before the URL lookup so that the missing-URL branch still
                // returns with them assigned, both null.
                str_NewBriefID = null;
                str_BriefTypeID = null;

                URL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(URL)) //Error not raised at Server
                {
                    this.ALMktWorkbenchWSObj.Url = URL;
                    str_Error = this.ALMktWorkbenchWSObj.CopyBrief(str_BriefID, str_AdditionalRelationship, out str_NewBriefID, out str_BriefTypeID);
                }
                else //Error in generating webservice url, send error message
                    str_Error = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));

                return str_Error;
            }
            catch (Exception objExp)
            {
                throw (objExp);
            }
        }


        /// <summary>
        /// Forwards the brief, project, status, event and solution configuration to the service's
        /// UpdateBriefDeliverablesAndStatus. The service fills str_ReturnXML, and the string it
        /// returns is handed back unchanged. When the URL is missing, str_ReturnXML stays null and
        /// the localized error XML is returned.
        /// </summary>
        public string UpdateBriefDeliverablesAndStatus(string str_BriefID, string str_ProjectID, string str_BriefStatus, string str_Event, string[][] strA_SolutionConfig, out string str_ReturnXML)
        {
            string str_Error = null;
            string URL = null;
            try
            {
                str_ReturnXML = null;
                URL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(URL)) //Error not raised at Server
                {
                    this.ALMktWorkbenchWSObj.Url = URL;
                    str_Error = this.ALMktWorkbenchWSObj.UpdateBriefDeliverablesAndStatus(str_BriefID, str_ProjectID, str_BriefStatus, str_Event, strA_SolutionConfig, out str_ReturnXML);
                }
                else //Error in generating webservice url, send error message
                    str_Error = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));

                return str_Error;
            }
            catch (Exception objExp)
            {
                throw (objExp);
            }
        }
        #endregion

        #region "Process Completion Association functions"
        /// <summary>
        /// Syncs a process's associations with a new selection. Selected IDs missing from
        /// ExistingIDList become association elements named RelationshipName, and existing IDs
        /// absent from the selection become DISASSOCIATE elements. Example: ExistingIDList "A,B"
        /// with selection B and C emits C as associated and A as disassociated, then sets
        /// ExistingIDList to "B,C,". If nothing differs, it returns null without calling
        /// UpdateTask.
        /// </summary>
        public string AssociateUserGroupWithProcess(string ProcessID, string GroupOrUserSelectionXML, string RelationshipName, ref string ExistingIDList)
        {
            XPathDocument xpathDoc = null;
            XPathNavigator xpathNav = null;
            XPathNodeIterator NodeItr = null;

            StringBuilder ExistingIDListSB = null;
            bool UpdateTaskFlag = false;

            StringBuilder sbAssociationXML = null;
            string[] strArr_ExistingIDList = null;
            string tmpProcessObjXml = null;

            ExistingIDListSB = new StringBuilder(50);
            // The selection XML is parsed here outside any try block; malformed XML throws from
            // the XPathDocument constructor straight to the caller.
            xpathDoc = new XPathDocument(new System.IO.StringReader(GroupOrUserSelectionXML));
            xpathNav = xpathDoc.CreateNavigator();

            //Group Case
            NodeItr = xpathNav.Select("GroupSelectionXML/SelectedGroupsList/GROUP/GROUPID");
            // The user path is read only when no GROUPID is found, so a document that holds both
            // group and user lists is treated as groups only.
            if (NodeItr.Count < 1)
                NodeItr = xpathNav.Select("UserSelectionXML/SelectedUsersList/USER/USERID");

            // A trailing comma is added so that the last entry matches the same "ID," test used
            // for every other entry, for example "12,13" becomes "12,13,".
            if (!string.IsNullOrEmpty(ExistingIDList) && !ExistingIDList.EndsWith(","))
                ExistingIDList = ExistingIDList + ",";

            sbAssociationXML = new StringBuilder(100);
            // The process ID opens the root element, and relation elements are appended after it
            // in selection order, then removal order.
            sbAssociationXML.Append("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID>");

            foreach (XPathNavigator xpathNavChild in NodeItr)
            {
                // Every selected ID is recorded here before the skip test, so the new list ends up
                // holding the full selection, including IDs that were already associated.
                ExistingIDListSB.Append(xpathNavChild.Value + ",");
                // An ID already in the existing list needs no change, so it adds no element and
                // does not set the update flag.
                if (ExistingIDList.Contains(xpathNavChild.Value + ","))
                    continue;

                UpdateTaskFlag = true;
                sbAssociationXML.Append("<" + RelationshipName + " TYPE='RELATION'>" + xpathNavChild.Value + "</" + RelationshipName + ">");
            }

            // This second pass finds removals; splitting the comma-terminated list produces a
            // trailing empty entry, which the IsNullOrEmpty test skips.
            strArr_ExistingIDList = ExistingIDList.Split(',');
            foreach (string tmpID in strArr_ExistingIDList)
            {
                if (string.IsNullOrEmpty(tmpID) || ExistingIDListSB.ToString().Contains(tmpID + ","))
                    continue;

                UpdateTaskFlag = true;
                sbAssociationXML.Append("<" + RelationshipName + " TYPE='RELATION' DISASSOCIATE='TRUE'>" + tmpID + "</" + RelationshipName + ">");
            }

            sbAssociationXML.Append("</WORKFLOWPROCESS>");

            // No element was added, so UpdateTask is skipped and ExistingIDList keeps its old
            // content, apart from any trailing comma appended above.
            if (!UpdateTaskFlag)
                return null;
            else
            {
                // The ref list is replaced with the selection before UpdateTask runs, so it holds
                // the new IDs whatever UpdateTask returns.
                ExistingIDList = ExistingIDListSB.ToString();
                tmpProcessObjXml = sbAssociationXML.ToString();
                // The XML goes to UpdateTask by ref, so UpdateTask may rewrite it; only
                // UpdateTask's return string reaches the caller.
                return UpdateTask(ProcessID, false, MWB_TimeLineEvents.ProcessUpdateEvent, false, ref tmpProcessObjXml);
            }
        }

        /// <summary>
        /// Removes the IDs in the comma-separated IDList from a process's completion users or
        /// groups. Each ID found in ExistingUserIDList becomes a PROCESSCOMPLETION_USER
        /// disassociation; otherwise, if it is in ExistingGroupIDList, it becomes a
        /// PROCESSCOMPLETION_GROUP disassociation. IDs in neither list are skipped. Both ref lists
        /// lose the removed IDs. Unlike the association method, UpdateTask is called even when no
        /// element was added.
        /// </summary>
        public string DeleteProcessCompletionUserGroup(string ProcessID, string IDList, ref string ExistingUserIDList, ref string ExistingGroupIDList)
        {
            StringBuilder sbAssociationXML = null;
            string tmpProcessObjXml = null;

            sbAssociationXML = new StringBuilder(100);
            sbAssociationXML.Append("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ProcessID + "</WORKFLOWPROCESSID>");

            string[] strArrTmp = IDList.Split(',');
            foreach (string tmpID in strArrTmp)
            {
                // Both lists get a trailing comma so that "ID," also matches their last entry;
                // after the first pass this check changes nothing.
                if (!string.IsNullOrEmpty(ExistingUserIDList) && !ExistingUserIDList.EndsWith(","))
                    ExistingUserIDList = ExistingUserIDList + ",";


                if (!string.IsNullOrEmpty(ExistingGroupIDList) && !ExistingGroupIDList.EndsWith(","))
                    ExistingGroupIDList = ExistingGroupIDList + ",";

                // The user list is tested first, so an ID in both lists is removed as a user only.
                // Example: IDList "7" with users "5,7" gives a user disassociation for 7 and
                // leaves users "5,".
                if (ExistingUserIDList.Contains(tmpID + ","))
                {
                    sbAssociationXML.Append("<PROCESSCOMPLETION_USER TYPE='RELATION' DISASSOCIATE='TRUE'>" + tmpID + "</PROCESSCOMPLETION_USER>");
                    // Replace drops every occurrence of "ID," from the list, so a duplicate of the
                    // same ID later in IDList finds nothing and adds no second element.
                    ExistingUserIDList = ExistingUserIDList.Replace(tmpID + ",", "");
                }
                else if (ExistingGroupIDList.Contains(tmpID + ","))
                {
                    sbAssociationXML.Append("<PROCESSCOMPLETION_GROUP TYPE='RELATION' DISASSOCIATE='TRUE'>" + tmpID + "</PROCESSCOMPLETION_GROUP>");
                    ExistingGroupIDList = ExistingGroupIDList.Replace(tmpID + ",", "");
                }

            }
            sbAssociationXML.Append("</WORKFLOWPROCESS>");
            tmpProcessObjXml = sbAssociationXML.ToString();
            return UpdateTask(ProcessID, false, MWB_TimeLineEvents.ProcessUpdateEvent, false, ref tmpProcessObjXml);
        }

        /// <summary>
        /// Returns true when str_UserID is on the process's complete-access user list, or when any
        /// group in that user's hierarchy is on its complete-access group list. The user list is
        /// checked first and returns at the first hit. The group test needs a GroupFacade lookup,
        /// so it runs only when a group list exists.
        /// </summary>
        public bool isUserFromProjectCompleteAccessUserGroup(string str_UserID, XPathNavigator xpathNav_Process)
        {
            string str_Filter = null;
            XPathNavigator xpathNav_Users = null;
            XPathNavigator xpathNav_Groups = null;
            string str_Error = null;

            try
            {
                //1. If preset, check if the str_UserID belong to this Group, if yes return true
                xpathNav_Users = xpathNav_Process.SelectSingleNode("descendant::PROCESSCOMPLETEACCESS_USER");
                if (xpathNav_Users != null)
                {
                    if (xpathNav_Users.Select("USER[USERID='" + str_UserID + "']").Count > 0)
                    {
                        return true;
                    }
                }

                xpathNav_Groups = xpathNav_Process.SelectSingleNode("descendant::PROCESSCOMPLETEACCESS_GROUP");
                if (xpathNav_Groups != null)
                {
                    // Passing false asks for the XPath form, such as "GROUPID='10' or
                    // GROUPID='20'", which is placed directly inside the GROUP[...] predicate.
                    str_Error = getGroupHierarchyForUser(str_UserID, false, out str_Filter);
                    if (string.IsNullOrEmpty(str_Error) && !string.IsNullOrEmpty(str_Filter))
                    {
                        if (xpathNav_Groups.Select("GROUP[" + str_Filter + "]").Count > 0)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // A hierarchy lookup error is logged and not thrown, so the check falls
                        // through to false; a user with no groups and no error also ends at false
                        // without logging.
                        if (!string.IsNullOrEmpty(str_Error))
                            ALSolutionCommon.DumpErrorInfo("MktgWorkBenchFacadeClass_Ext1.cs", "isUserFromProjectCompleteAccessUserGroup", str_Error);
                    }
                }
                return false;
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }

        #endregion

        #region Brief Complete Access

        /// <summary>
        /// Builds a parenthesised, comma-separated list of the group IDs in the hierarchy that
        /// GroupFacade returns for the facade's UserID. For groups 10 and 11 the filter is
        /// "(10,11)". The GroupFacade error string is returned. The filter stays null when there is
        /// an error, when the group XML is empty, or when it has no GROUPID nodes.
        /// </summary>
        public string getProcessCompleteAccessGroupFilter(string str_UserID, out string str_ProcessCompleteAccessFiler)
        {
            GroupFacade objGroupFacade = null;
            string str_GroupXML = null;
            string str_Error = null;

            XPathDocument xpathDoc = null;
            XPathNodeIterator NodeItr = null;

            StringBuilder sb_BriefAccessFilter = null;
            try
            {
                str_ProcessCompleteAccessFiler = null;

                objGroupFacade = new GroupFacade(SessionID, UserID, TenantName, CurrentLanguage);
                str_Error = objGroupFacade.GetHierarchyForUser(UserID, out str_GroupXML);
                if (string.IsNullOrEmpty(str_Error))
                {
                    if (!string.IsNullOrEmpty(str_GroupXML))
                    {
                        xpathDoc = new XPathDocument(new System.IO.StringReader(str_GroupXML));
                        NodeItr = xpathDoc.CreateNavigator().Select("GROUPCOLLECTION/GROUP/GROUPID");
                        if (NodeItr.Count > 0)
                        {
                            sb_BriefAccessFilter = new StringBuilder(100);
                            sb_BriefAccessFilter.Append("(");
                            // str_GroupXML is reused as the accumulator once parsed; clearing it
                            // lets the first ID start the list with no leading comma.
                            str_GroupXML = null;
                            while (NodeItr.MoveNext())
                            {
                                if (str_GroupXML == null)
                                {
                                    str_GroupXML = NodeItr.Current.Value;
                                }
                                else
                                {
                                    str_GroupXML = str_GroupXML + "," + NodeItr.Current.Value;
                                }
                            }
                            sb_BriefAccessFilter.Append(str_GroupXML + ")");
                            str_ProcessCompleteAccessFiler = sb_BriefAccessFilter.ToString();
                        }
                    }
                }
                return str_Error;
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }
        #endregion
        #region "DeliverableDenyAccess"
        /// <summary>
        /// Looks up a single WORKFLOWPROCESS whose WORKFLOWPROCESSID equals str_DeliverableID,
        /// along with its deny-access groups and users. The search is run through
        /// SearchConfiguration.GetHierarchialData. The first process in the result is then checked
        /// against the facade's own UserID by the overload below.
        /// </summary>
        public bool isUserFromDeliverableDenyAccessUserGroup(string str_DeliverableID)
        {
            StringBuilder sbSearchInput = null;
            SearchConfiguration objSearch = null;
            string str_Error = null;
            string strSearchResultsXML = null;
            XPathDocument xpathDoc = null;

            try
            {
                sbSearchInput = new StringBuilder(100);
                objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                // The request carries the session values as attributes and sets
                // AUTHORIZATIONREQUIRED to False. Group relations are filtered to ISDELETED 0 and
                // user relations to STATUS Active, so removed groups and inactive users never
                // reach the deny check.
                sbSearchInput.Append(@"<SEARCH>
                                                <SESSIONINFO SessionID='" + SessionID + "' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + CurrentLanguage + "'/>                                                      \r\n" +
                                                @"                                                <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
	                                                        <FILTERID>1</FILTERID>
	                                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
	                                                        <OPERATOR>EQUALTO</OPERATOR>
	                                                        <EXPRESSIONVALUE>" + str_DeliverableID + @"</EXPRESSIONVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
	                                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>		                                                    
                                                    <RELATIONSHIP NAME='PROCESSDENYACCESS_GROUP'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>GROUPID</FIELDNAME>
	                                                            <ALIAS>GROUPID</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>	
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>ISDELETED</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='PROCESSDENYACCESS_USER'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>USERID</FIELDNAME>
	                                                            <ALIAS>USERID</ALIAS>
                                                            </EXPRESSION>                                                            
                                                        </SELECTLIST>	
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>STATUS</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>Active</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                            </SEARCH>");
                str_Error = objSearch.GetHierarchialData(sbSearchInput.ToString(), ref strSearchResultsXML);
                // A search error or an empty result gives false; the error string is neither
                // logged nor returned to the caller.
                if (string.IsNullOrEmpty(str_Error) && !string.IsNullOrEmpty(strSearchResultsXML))
                {
                    xpathDoc = new XPathDocument(new System.IO.StringReader(strSearchResultsXML));
                    return isUserFromDeliverableDenyAccessUserGroup(UserID, xpathDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS"));
                }
                return false;
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }


        /// <summary>
        /// Same two-stage test as the complete-access check, but PROCESSDENYACCESS_USER and
        /// PROCESSDENYACCESS_GROUP are looked up only as direct children of the process node, not
        /// at any depth. A match on the user list or on any group in the user's hierarchy returns
        /// true.
        /// </summary>
        public bool isUserFromDeliverableDenyAccessUserGroup(string str_UserID, XPathNavigator xpathNav_Process)
        {
            string str_Filter = null;
            XPathNavigator xpathNav_Users = null;
            XPathNavigator xpathNav_Groups = null;
            string str_Error = null;
            try
            {
                //1. If preset, check if the str_UserID belong to this Group, if yes return true
                xpathNav_Users = xpathNav_Process.SelectSingleNode("PROCESSDENYACCESS_USER");
                if (xpathNav_Users != null)
                {
                    if (xpathNav_Users.Select("USER[USERID='" + str_UserID + "']").Count > 0)
                    {
                        return true;
                    }
                }

                xpathNav_Groups = xpathNav_Process.SelectSingleNode("PROCESSDENYACCESS_GROUP");
                if (xpathNav_Groups != null)
                {
                    // false yields the "GROUPID='x' or ..." predicate form, matched against the
                    // GROUP entries of the deny list.
                    str_Error = getGroupHierarchyForUser(str_UserID, false, out str_Filter);
                    if (string.IsNullOrEmpty(str_Error) && !string.IsNullOrEmpty(str_Filter))
                    {
                        if (xpathNav_Groups.Select("GROUP[" + str_Filter + "]").Count > 0)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(str_Error))
                            ALSolutionCommon.DumpErrorInfo("MktgWorkBenchFacadeClass_Ext1.cs", "isUserFromDeliverableDenyAccessUserGroup", str_Error);
                    }
                }
                return false;
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }
        /// <summary>
        /// For User Level Filtering based on Deliverable Type Personal Settings
        /// </summary>
        /// <param name="str_UserID"></param>
        /// <param name="xpathNav_Process"></param>
        /// <returns></returns>
        public bool isUserFromDeliTypeDenyAccessUserGroup(string str_UserID, XPathNavigator xpathNav_Process)
        {
            // The deny lists here are plain comma-separated text in
            // USERSGROUPS/DENYACCESSONPROCESS/USERS and GROUPS, not child elements, so matching is
            // substring work on "ID," patterns. Example: USERS text "u1,u2" becomes "u1,u2,",
            // which contains "u2,", so user u2 is denied.
            string str_Filter = null;
            string str_Users = null;
            string str_Groups = null;
            string str_CommaSeperatedGrpIDs = null;
            string[] arr_CommaSeperatedGrpIDs = null;
            XPathNavigator xpathNav_Users = null;
            XPathNavigator xpathNav_Groups = null;
            string str_Error = null;
            try
            {
                //1. If preset, check if the str_UserID belong to this Group, if yes return true
                xpathNav_Users = xpathNav_Process.SelectSingleNode("USERSGROUPS/DENYACCESSONPROCESS/USERS");
                if (xpathNav_Users != null)
                {
                    // The appended comma lets the final user ID in the text match the same "ID,"
                    // pattern as the others.
                    str_Users = xpathNav_Users.Value + ",";
                    str_Filter = str_UserID + ",";
                    if (str_Users.Contains(str_Filter))
                        return true;
                }

                xpathNav_Groups = xpathNav_Process.SelectSingleNode("USERSGROUPS/DENYACCESSONPROCESS/GROUPS");
                if (xpathNav_Groups != null)
                {
                    str_Groups = xpathNav_Groups.Value;
                    // true asks for the plain comma form such as "10,20", which is split so that
                    // each group ID can be looked for as "ID," in the GROUPS text.
                    str_Error = getGroupHierarchyForUser(str_UserID, true, out str_CommaSeperatedGrpIDs);
                    if (string.IsNullOrEmpty(str_Error) && !string.IsNullOrEmpty(str_CommaSeperatedGrpIDs))
                    {
                        // The first group in the hierarchy found in the GROUPS text ends the
                        // search with true.
                        arr_CommaSeperatedGrpIDs = str_CommaSeperatedGrpIDs.Split(',');
                        foreach (string tmp_GrpID in arr_CommaSeperatedGrpIDs)
                        {
                            str_Filter = tmp_GrpID + ",";
                            if (str_Groups.Contains(str_Filter))
                                return true;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(str_Error))
                            ALSolutionCommon.DumpErrorInfo("MktgWorkBenchFacadeClass_Ext1.cs", "isUserFromDeliverableDenyAccessUserGroup", str_Error);
                    }
                }
                return false;
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }
        #endregion "DeliverableDenyAccess"

        #region "Contribution popup"

        /// <summary>
        /// Finds the RESOURCE in RESOURCECOLLECTION whose ResourceID attribute equals PerformerID.
        /// It returns the SelectedGroupName attribute when that is non-empty, otherwise the
        /// RESOURCETYPE child text, both passed through TrimAndReplaceSpecialChars.
        /// XPathNavigator.GetAttribute returns an empty string for a missing attribute, so an
        /// absent SelectedGroupName also falls back to RESOURCETYPE. The result is null when ResDoc
        /// is null or no resource matches.
        /// </summary>
        private string getSelectedResourceName(XPathDocument ResDoc, string PerformerID)
        {
            XPathNavigator ResNav = null;

            try
            {
                if (ResDoc != null)
                {
                    ResNav = ResDoc.CreateNavigator();
                    ResNav = ResNav.SelectSingleNode("RESOURCECOLLECTION/RESOURCE[@ResourceID='" + PerformerID + "']");
                    if (ResNav != null)
                    {
                        if (ResNav.GetAttribute("SelectedGroupName", "") != "")
                            return ALCommon.TrimAndReplaceSpecialChars(ResNav.GetAttribute("SelectedGroupName", ""));
                        else
                            return ALCommon.TrimAndReplaceSpecialChars(ResNav.SelectSingleNode("RESOURCETYPE").Value);
                    }
                }
                return null;
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }

        //Check if the User (or) the users group belongs to Process Completion Complete Access Level 
        private string getGroupHierarchyForUser(string str_UserID, bool bool_CommaSepratedList, out string str_GroupIdsXPath)
        {
            // Fetches str_UserID's group hierarchy from GroupFacade and joins its GROUPID values
            // into one of two shapes. For groups 10 and 20, false gives "GROUPID='10' or
            // GROUPID='20'", for use inside an XPath predicate, and true gives "10,20". The out
            // value stays null on error, on empty XML, or when no GROUPID exists, and the
            // GroupFacade error string is returned as is.
            GroupFacade objGroupFacade = null;
            string str_GroupXML = null;
            string str_Error = null;

            XPathDocument xpathDoc = null;
            XPathNodeIterator NodeItr = null;

            StringBuilder sbGroupFilterXPath = null;
            try
            {
                str_GroupIdsXPath = null;
                objGroupFacade = new GroupFacade(SessionID, UserID, TenantName, CurrentLanguage);
                str_Error = objGroupFacade.GetHierarchyForUser(str_UserID, out str_GroupXML);
                if (string.IsNullOrEmpty(str_Error))
                {
                    if (!string.IsNullOrEmpty(str_GroupXML))
                    {
                        xpathDoc = new XPathDocument(new System.IO.StringReader(str_GroupXML));
                        NodeItr = xpathDoc.CreateNavigator().Select("GROUPCOLLECTION/GROUP/GROUPID");
                        if (NodeItr.Count > 0)
                        {
                            sbGroupFilterXPath = new StringBuilder(200);
                            while (NodeItr.MoveNext())
                            {
                                if (!bool_CommaSepratedList) // forPresetInvitees
                                {
                                    if (sbGroupFilterXPath.Length == 0)
                                        sbGroupFilterXPath.Append("GROUPID='" + NodeItr.Current.Value + "'");
                                    else
                                        sbGroupFilterXPath.Append(" or GROUPID='" + NodeItr.Current.Value + "'");
                                }
                                else // For deliverable Deny access
                                {
                                    // The comma form has no trailing comma, so callers that test
                                    // "ID," must split it first, as the deliverable-type deny
                                    // check does.
                                    if (sbGroupFilterXPath.Length == 0)
                                        sbGroupFilterXPath.Append(NodeItr.Current.Value);
                                    else
                                        sbGroupFilterXPath.Append("," + NodeItr.Current.Value);
                                }
                            }//EOW
                            str_GroupIdsXPath = sbGroupFilterXPath.ToString();
                        }
                    }
                }
                return str_Error;
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }

        /// <summary>
        /// Returns the VALUE text of the process's ProcessType extended attribute, found by name
        /// under PROCESS_EXTENDEDATTRIBUTE, or null when the process has no attribute of that name.
        /// </summary>
        private string getProcessType(XPathNavigator WFProcessNode)
        {
            XPathNavigator ExtendedAttributesNav = null;
            ExtendedAttributesNav = WFProcessNode.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME = 'ProcessType']");
            if (ExtendedAttributesNav != null)
                return ExtendedAttributesNav.SelectSingleNode("VALUE").Value;
            else
                return null;
        }

        /// <summary>
        /// Looks for the performer of an activity whose contributor still needs to be chosen. For
        /// each performer, the participant with the same ID gives the participant type, and the
        /// list row whose RESOURCENAME equals that type gives the CONTRIBUTOR SelectedValue. It
        /// returns at once when that value is not NONE and its "$id$" token is absent from
        /// str_SelectedUserIDs, with all four outputs set. If every performer is passed over, the
        /// outputs keep what the last iteration left, or null if there was none.
        /// </summary>
        private void GetPerformerForApproval(XPathNavigator ActivityNode, XPathNavigator Process_Participant_Nav, XPathDocument ResDoc, XPathNavigator Root_ListXMLDoc, string str_SelectedUserIDs, out string PerformerID, out string ParticipantType, out string ActualResourceName, out string SelectedUserID)
        {
            XPathNavigator ParticipantNode = null;
            XPathNavigator ListParticipantPerformerNode = null;
            XPathNavigator ListParticipantSelectedUserIDNode = null;
            XPathNodeIterator PerformerCollection = null;

            PerformerID = null;
            ParticipantType = null;
            ActualResourceName = null;
            SelectedUserID = null;

            // All four outputs were nulled above, so an activity with no performers returns every
            // out value as null.
            PerformerCollection = ActivityNode.Select("ACTIVITY_PERFORMER/PERFORMER");
            foreach (XPathNavigator PerformerNode in PerformerCollection)
            {
                PerformerID = PerformerNode.SelectSingleNode("PERFORMERID").Value;
                ParticipantNode = Process_Participant_Nav.SelectSingleNode("PARTICIPANT[PARTICIPANTID = '" + PerformerID + "']");
                if (ParticipantNode != null)
                {
                    ParticipantType = ParticipantNode.SelectSingleNode("PARTICIPANTTYPE").Value;
                    ActualResourceName = getSelectedResourceName(ResDoc, PerformerID);

                    // The participant type is turned into an XPath value by
                    // ALXmlUtil.GetXpathValueString and compared with the RESOURCENAME column of
                    // each list row.
                    ListParticipantPerformerNode = Root_ListXMLDoc.SelectSingleNode("List/Data/Group/Row[Column[@Name = 'RESOURCENAME'] = " + ALXmlUtil.GetXpathValueString(ParticipantType) + "]");
                    if (ListParticipantPerformerNode != null)
                    {
                        ListParticipantSelectedUserIDNode = ListParticipantPerformerNode.SelectSingleNode("Column[@Name='CONTRIBUTOR']");
                        SelectedUserID = ListParticipantSelectedUserIDNode.GetAttribute("SelectedValue", ""); //Preferred User Name
                        // A contributor of NONE, compared case-insensitively, neither returns nor
                        // clears anything, so the loop moves on and the next performer overwrites
                        // the outputs.
                        if (SelectedUserID.ToUpper() != "NONE")
                        {
                            // Selected IDs are kept as "$id$" tokens, so "$u3$" is looked for in a
                            // string such as "$u1$$u2$"; u3 is not found there, so u3 is returned.
                            string str_SelectedUserIDFormat = "$" + SelectedUserID + "$";
                            if (!str_SelectedUserIDs.Contains(str_SelectedUserIDFormat))
                                return;

                            //Reassign values to enter into else conditions in the calling function
                            PerformerID = null;
                            ParticipantType = null;
                            ActualResourceName = null;
                            SelectedUserID = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether SelectedUserID counts as a contributor for the task. An explicit choice
        /// wins: a "$id$" token in str_SelectedUserIDs gives true, otherwise one in
        /// str_DeSelectedUserIDs gives false, so an ID in both lists counts as selected. Without
        /// either, it looks at the first activity whose actual resource user is the ID and applies
        /// the rules below. Any missing node along the way gives false.
        /// </summary>
        private bool CheckExistingActivity(XmlNode WFProcess_Task, XPathNavigator Root_ListXMLDoc, string SelectedUserID, string str_SelectedUserIDs, string str_DeSelectedUserIDs)
        {
            string NewUserIDFormat = null;
            string ActualResourceID = null;
            string ActualResourceName = null;
            string currentUserName = null;
            XmlNode NodeToCheckExistingActivity = null;
            XmlNode NodeExistingActivity = null;
            XmlNode ActualResourceNode = null;
            XPathNavigator nodeActual_Resource = null;
            XPathNavigator PersonalSettingNode = null;

            NewUserIDFormat = "$" + SelectedUserID + "$";
            if (!string.IsNullOrEmpty(str_SelectedUserIDs) && str_SelectedUserIDs.Contains(NewUserIDFormat))
                return true;
            else if (!string.IsNullOrEmpty(str_DeSelectedUserIDs) && str_DeSelectedUserIDs.Contains(NewUserIDFormat))
                return false;
            else
            {
                NodeToCheckExistingActivity = WFProcess_Task.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE/RESOURCE_USER/USER/USERID = '" + SelectedUserID + "']");
                if (NodeToCheckExistingActivity != null)
                {
                    // The first ACTUAL_RESOURCE/RESOURCE of that activity is taken, and two
                    // ParentNode steps climb from it to the RESOURCE under ACTIVITY_RESOURCE,
                    // which holds RESOURCEID and RESOURCETYPE.
                    NodeExistingActivity = NodeToCheckExistingActivity.SelectSingleNode("ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE");
                    if (NodeExistingActivity != null)
                    {
                        ActualResourceNode = NodeExistingActivity.ParentNode.ParentNode;
                        ActualResourceID = ActualResourceNode.SelectSingleNode("RESOURCEID").InnerText;
                        ActualResourceName = ActualResourceNode.SelectSingleNode("RESOURCETYPE").InnerText;

                        // An EVERYONE resource, compared case-insensitively, counts as a match
                        // without consulting the list XML.
                        if (ActualResourceName.ToUpper() != "EVERYONE")
                        {
                            // Otherwise the list row for that resource type decides; with no row
                            // for it the user does not count.
                            PersonalSettingNode = Root_ListXMLDoc.SelectSingleNode("List/Data/Group/Row[Column[@Name = 'RESOURCENAME'] = " + ALXmlUtil.GetXpathValueString(ActualResourceName) +
                                                                                "]");

                            if (PersonalSettingNode != null)
                            {
                                nodeActual_Resource = PersonalSettingNode.SelectSingleNode("Column[@Name='CONTRIBUTOR']");
                                currentUserName = nodeActual_Resource.GetAttribute("SelectedValue", nodeActual_Resource.NamespaceURI); //Preferred User Name
                                // The user counts only when the row's contributor is exactly this
                                // ID. For SelectedUserID "u5", a contributor "u5" gives true,
                                // while "u6" or "NONE" in any case gives false; the ID comparison
                                // is case-sensitive.
                                if (currentUserName.ToUpper() != "NONE" && currentUserName != SelectedUserID)
                                {

                                    return false;
                                }
                                else if (currentUserName.ToUpper() == "NONE")
                                {
                                    //This need not be added
                                    return false;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                            else
                                return false;
                        }
                        else
                            return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        //This is used to return the html "Add" that renders in each room;
        //It opens the Resource Tree
        public string getColumnHTMLForContributor(string GroupID, string GroupName, string GroupFileName, string ResourceTreeFile, string HiddenBtnID, string SelectedGroupID)
        {
            // Builds a one-row HTML table for a contributor column: the group name, a spacer image
            // and an add icon linked to a popup. The popup URL packs the session, user, tenant,
            // solution, language, resource ID, file names, hidden button ID and SelectedGroupID,
            // plus FromScreen=AssignContributor, into one query string. That query string is
            // encrypted and passed as the single Param of SelectResourceType.aspx.
            StringBuilder tmpHTMLBuilder = null;
            StringBuilder ColumnHTMLImgSrcBuilder = null;
            StringBuilder MWBSelectResourceURLParamsBuilder = null;
            StringBuilder tmpResourceURLWithParams = null;
            StringBuilder ResultBuilder = null;
            ALSolutionCommon objsolutioncommon = null;
            try
            {
                tmpHTMLBuilder = null;
                ResultBuilder = null;
                MWBSelectResourceURLParamsBuilder = null;

                tmpHTMLBuilder = new StringBuilder(200);
                ResultBuilder = new StringBuilder(100);
                MWBSelectResourceURLParamsBuilder = new StringBuilder(80);
                tmpResourceURLWithParams = new StringBuilder(50);
                ColumnHTMLImgSrcBuilder = new StringBuilder(50);
                objsolutioncommon = new ALSolutionCommon();


                // The icon path comes from the tenant and theme, for example tenant T1 with theme
                // Default gives "/T1/App_Themes/Default/images/icon_Large_Add_Values.gif".
                ColumnHTMLImgSrcBuilder.AppendFormat("/{0}/App_Themes/{1}/images/icon_Large_Add_Values.gif", TenantName, ThemeName);

                // The placeholder order must match the argument list exactly; GroupID is sent as
                // ResourceID and GroupFileName as ResourceFileName.
                MWBSelectResourceURLParamsBuilder.AppendFormat("SessionID={0}&UserID={1}&TenantName={2}&SolutionName={3}&Language={4}&ResourceID={5}&ResourceFileName={6}&ResourceTreeFile={7}&HiddenBtnID={8}&SelectedGroupID={9}&FromScreen=AssignContributor",
                                                                    SessionID, UserID, TenantName, SolutionName, CurrentLanguage, GroupID, GroupFileName, ResourceTreeFile, HiddenBtnID, SelectedGroupID);
                // EncryptURL is applied to the whole parameter string, so none of these values
                // appear in plain form in the link.
                tmpResourceURLWithParams.AppendFormat("SelectResourceType.aspx?Param={0}", objsolutioncommon.EncryptURL(MWBSelectResourceURLParamsBuilder.ToString()));
                // The page URL is inserted in single quotes into a javascript: href that opens a
                // 500 by 500 scrollable window at 150,150 through the page's OpenNewWindow
                // function.
                ResultBuilder.AppendFormat("javascript:OpenNewWindow('{0}','_new','left=150,top=150,width=500,height=500,scrollbars=yes')", tmpResourceURLWithParams.ToString());

                tmpHTMLBuilder.Append("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" style=\"width:100%;\">");
                tmpHTMLBuilder.Append("<tr><td class=\"Text\" style=\"width:90%;\">");
                // The group name goes through TrimAndReplaceSpecialChars before it is placed as
                // text in the first, 90 percent wide cell.
                tmpHTMLBuilder.Append(ALCommon.TrimAndReplaceSpecialChars(GroupName));
                tmpHTMLBuilder.Append("</td><td class=\"Text\">");
                tmpHTMLBuilder.AppendFormat("<img src=\"/{0}/App_Themes/{1}/Images/spacer.gif\" alt=\"\" height=\"1px\"/></td><td>", TenantName, ThemeName);
                // The link's href is the javascript call built above, and the image inside it is
                // the themed add icon with its border set to zero.
                tmpHTMLBuilder.AppendFormat("<a href=\"{0}\"><img src=\"{1}\" alt=\"\" style='border: 0;'></img></a>", ResultBuilder.ToString(), ColumnHTMLImgSrcBuilder.ToString());
                tmpHTMLBuilder.Append("</td></tr></table>");

                return tmpHTMLBuilder.ToString();
            }
            catch (Exception exp)
            {
                throw (exp);
            }
        }
        #endregion

    }
}
