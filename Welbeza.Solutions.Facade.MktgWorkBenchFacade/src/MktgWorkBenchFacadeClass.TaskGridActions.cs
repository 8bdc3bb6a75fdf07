/*
 * Backs the marketing workbench task grid with three actions: cancelling a task's workflow
 * process, completing a tracking task, and adding approvers or contributors to an existing task.
 * Each public method reduces the grid's row identifier to an activity ID and asks
 * SearchConfiguration.GetHierarchialData for the owning WORKFLOWPROCESS and its related records.
 * It then edits or builds a WORKFLOWPROCESS XML fragment and hands it to an update helper such as
 * UpdateTask or CompleteTrackingTask. Each public method returns a null or empty string on success
 * and otherwise its own ALErrorCommon collection XML, with exceptions reported the same way. The
 * contributor action also reads a user selection file from the session's temp folder, resolved by
 * GetContributorFilePath, and deletes it once its path is known.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Xml.XPath;
using System.IO;
using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.PMFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        #region Public Methods

        /// <summary>
        /// Cancels the non-subflow tasks.
        /// </summary>
        /// <param name="str_ActivityID">The string_ activity ID.</param>
        /// <returns>Error xml, if any.</returns>
        public string CancelTaskFromGrid(string str_ActivityID)
        {
            // Stays null until a call reports a problem, so a blank activity ID returns null
            // without cancelling anything.
            string strErrorXml = null;
            string[] strArr_TempID = null;
            // Separator for grid identifiers of the form '<workflow process ID>PA<activity ID>',
            // the same form AddNewContributorFromGrid returns for the deliverable grid.
            string[] strArr_PA = { "PA" };
            string str_ActivityIDNew = null;
            string str_OutputXml = null;
            string str_WorkFlowProcessID = null;
            string str_WorkFlowSubCategory = null;

            StringBuilder sbr_XmlInput = null;
            SearchConfiguration objSearchConfiguration = null;
            XPathDocument xpathDoc = null;
            XPathNavigator xpathSubCategory = null;
            ALErrorCommon objErrorHandler = new ALErrorCommon();

            try
            {
                //get only the workflowprocessid in the identifier
                if (!string.IsNullOrEmpty(str_ActivityID))
                {
                    // Splitting '10PA21' on "PA" gives ["10", "21"], so index 1 is the activity
                    // ID. An ID without "PA" (a case-sensitive test) is used as it stands.
                    if (str_ActivityID.Contains("PA"))
                    {
                        strArr_TempID = str_ActivityID.Split(strArr_PA, StringSplitOptions.RemoveEmptyEntries);
                        str_ActivityIDNew = strArr_TempID[1];
                    }
                    else
                    {
                        str_ActivityIDNew = str_ActivityID;
                    }

                    // One builder is reused: first for the search request, then, after being
                    // cleared, for the update fragment.
                    sbr_XmlInput = new StringBuilder(250);
                    // The configuration uses the session, user, tenant and language of the base
                    // facade, the same values sent in the SESSIONINFO element of the request.
                    objSearchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);

                    //search the workflow process of the activity
                    sbr_XmlInput.Append(@"<SEARCH>
                                            <SESSIONINFO SessionID='" + base.SessionID + @"' UserID='" + base.UserID + @"' TenantName='" + base.TenantName + @"' Language='" + base.CurrentLanguage + @"'/>
                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>" + str_ActivityIDNew + @"</EXPRESSIONVALUE>
                                                        <RELATIONSHIPNAME>SUBFLOWACTIVITY</RELATIONSHIPNAME>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
                                                            <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                        </SEARCH>");

                    // The request looks up the WORKFLOWPROCESS reached through the activity's
                    // SUBFLOWACTIVITY relationship. It returns the process ID and, through
                    // WORKFLOWPROCESS_WORKFLOWINFORMATION, its WORKFLOWSUBCATEGORY.
                    strErrorXml = objSearchConfiguration.GetHierarchialData(sbr_XmlInput.ToString(), ref str_OutputXml);

                    // A search error skips the cancel and falls through to the wrapping below. An
                    // empty result with no error cancels nothing and returns the empty error
                    // value.
                    if (string.IsNullOrEmpty(strErrorXml) && !string.IsNullOrEmpty(str_OutputXml))
                    {
                        xpathDoc = new XPathDocument(new StringReader(str_OutputXml));
                        // Only the first matching process is used. Its ID node is read directly,
                        // while the sub category may be absent and is null-checked.
                        str_WorkFlowProcessID = xpathDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/WORKFLOWPROCESSID").Value;
                        xpathSubCategory = xpathDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY");
                        if (xpathSubCategory != null)
                        {
                            str_WorkFlowSubCategory = xpathSubCategory.Value;
                        }

                        // Clears the search request so the same builder can hold the update
                        // fragment.
                        sbr_XmlInput.Remove(0, sbr_XmlInput.Length);
                        // Route processes get REVIEWSTATUS Cancelled as well as STATUS. The match
                        // goes through ToUpper, so 'Route' or 'route' also qualifies.
                        if (!string.IsNullOrEmpty(str_WorkFlowSubCategory) && str_WorkFlowSubCategory.ToUpper() == "ROUTE")
                        {
                            sbr_XmlInput.Append(@"<WORKFLOWPROCESS>
                                                        <WORKFLOWPROCESSID>" + str_WorkFlowProcessID + @"</WORKFLOWPROCESSID><STATUS>Cancelled</STATUS>
                                                        <REVIEWSTATUS>Cancelled</REVIEWSTATUS>  
                                                    </WORKFLOWPROCESS>");
                        }
                        else
                        {
                            sbr_XmlInput.Append(@"<WORKFLOWPROCESS>
                                                        <WORKFLOWPROCESSID>" + str_WorkFlowProcessID + @"</WORKFLOWPROCESSID><STATUS>Cancelled</STATUS>
                                                    </WORKFLOWPROCESS>");
                        }
                        // The fragment travels through the ref argument of UpdateTask, which also
                        // receives the process ID, the CANCEL timeline event and the two flags.
                        str_OutputXml = sbr_XmlInput.ToString();

                        //cancel the task
                        strErrorXml = UpdateTask(str_WorkFlowProcessID, false, MWB_TimeLineEvents.CANCEL, true, ref str_OutputXml);
                    }
                }

                // Inner error XML from the search or from UpdateTask becomes the message of this
                // method's error code. The handler's collection XML then replaces it as the return
                // value.
                if (!string.IsNullOrEmpty(strErrorXml))
                {

                    objErrorHandler.AppendError("MWBFACADE_TASK_CANCELTASKFAILED", null, "CancelTaskFromGrid", null, strErrorXml);
                    strErrorXml = objErrorHandler.ErrorCollectionXML;

                }

                return strErrorXml;
            }
            catch (Exception exp)
            {
                // Exceptions, such as a parse failure of the search output, are reported under the
                // same code with the exception attached.
                objErrorHandler.AppendError("MWBFACADE_TASK_CANCELTASKFAILED", null, "CancelTaskFromGrid", exp, exp.Message);
                strErrorXml = objErrorHandler.ErrorCollectionXML;
                return strErrorXml;
            }

        }

        /// <summary>
        /// Completes the tracking task from grid.
        /// </summary>
        /// <param name="str_ActivityID">The string_ activity ID.</param>
        /// <returns>Error xml, if any.</returns>
        public string CompleteTrackingTaskFromGrid(string str_ActivityID)
        {
            // Null or empty means success. Otherwise it holds whichever of the search,
            // RemoveDependencies or CompleteTrackingTask errors was set last.
            string strErrorXml = null;
            SearchConfiguration objSearchConfiguration = null;
            StringBuilder strbldr_XmlInput = null;
            string strXmlWorkFlowOutput = null;
            string str_WorkFlowProcessID = null;
            XmlDocument xdom_OutputDoc = null;
            XmlNode xnod_WorkFlowProcess = null;
            XmlNode xnod_StartDate = null;
            XmlNode xnod_StartDateLocked = null;
            XmlNode xnod_ProcessInfo = null;
            XmlNode xnod_ProcessInformation = null;
            XmlNode xnod_Status = null;
            // Set only when the start date is rewritten to now; it is handed to
            // CompleteTrackingTask as its boolean argument.
            bool bol_StartDateChanged = false;
            DateTime dat_StartDate;
            // Stays true unless IsSubmitValid is consulted and rejects the submit.
            bool bol_SubmitValid = true;
            string str_ActivityIDNew = null;
            string[] strArr_TempID = null;
            string[] strArr_PA = { "PA" };
            ALErrorCommon objErrorHandler = new ALErrorCommon();

            try
            {
                objSearchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                strbldr_XmlInput = new StringBuilder(250);
                //get only the workflowprocessid in the identifier
                if (str_ActivityID.Contains("PA"))
                {
                    // Same '<process ID>PA<activity ID>' reduction as in CancelTaskFromGrid, e.g.
                    // '10PA21' becomes '21'.
                    strArr_TempID = str_ActivityID.Split(strArr_PA, StringSplitOptions.RemoveEmptyEntries);
                    str_ActivityIDNew = strArr_TempID[1];
                }
                else
                {
                    str_ActivityIDNew = str_ActivityID;
                }
                // Searches the ACTIVITY by ID and, through SUBFLOWACTIVITY, its WORKFLOWPROCESS
                // with STATUS and STARTDATE. It also fetches the PROCESS_INFORMATION record
                // holding STARTDATELOCKED, any TASKINITIATOR, and only those PROCESS_ACTIVITY
                // entries that are neither start nor end activities.
                strbldr_XmlInput.Append(@"<SEARCH>
                                                <SESSIONINFO SessionID='" + base.SessionID + @"' UserID='" + base.UserID + @"' TenantName='" + base.TenantName + @"' Language='" + base.CurrentLanguage + @"'/>
                                                <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>" + str_ActivityIDNew + @"</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                            <ALIAS>ACTIVITYID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>STATUS</FIELDNAME>
                                                                <ALIAS>STATUS</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>STARTDATE</FIELDNAME>
                                                                <ALIAS>STARTDATE</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='PROCESS_INFORMATION'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
                                                                    <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>STARTDATELOCKED</FIELDNAME>
                                                                    <ALIAS>STARTDATELOCKED</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='TASKINITIATOR'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>USERID</FIELDNAME>
                                                                    <ALIAS>USERID</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                            <FILTERLIST>
                                                                <FILTER>
                                                                    <EXPRESSION>STARTACTIVITY</EXPRESSION>
                                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                                    <EXPRESSIONVALUE>FALSE</EXPRESSIONVALUE>
                                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                </FILTER>
                                                                <FILTER>
                                                                    <EXPRESSION>ENDACTIVITY</EXPRESSION>
                                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                                    <EXPRESSIONVALUE>FALSE</EXPRESSIONVALUE>
                                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                </FILTER>
                                                            </FILTERLIST>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                                    <ALIAS>ACTIVITYID</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>STATUS</FIELDNAME>
                                                                    <ALIAS>STATUS</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                            </SEARCH>
                                        ");

                strErrorXml = objSearchConfiguration.GetHierarchialData(strbldr_XmlInput.ToString(), ref strXmlWorkFlowOutput);

                if (string.IsNullOrEmpty(strErrorXml) && !string.IsNullOrEmpty(strXmlWorkFlowOutput))
                {
                    // An XmlDocument is used here because the process node is edited in place and
                    // then serialized as the update input.
                    xdom_OutputDoc = new XmlDocument();
                    xdom_OutputDoc.LoadXml(strXmlWorkFlowOutput);
                    xnod_WorkFlowProcess = xdom_OutputDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS");

                    // Without a WORKFLOWPROCESS nothing is completed, and the method returns the
                    // empty search error.
                    if (xnod_WorkFlowProcess != null)
                    {
                        str_WorkFlowProcessID = xnod_WorkFlowProcess.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
                        xnod_StartDate = xnod_WorkFlowProcess.SelectSingleNode("STARTDATE");

                        // Only YEAR, MONTH and DAY are read, so the time of day plays no part in
                        // the comparison with DateTime.Today. A missing or empty STARTDATE becomes
                        // 1 January of year 1, which never equals today and so forces the reset
                        // below. For example, a task that started yesterday takes the reset
                        // branch.
                        if (xnod_StartDate != null && xnod_StartDate.HasChildNodes)
                            dat_StartDate = new DateTime(System.Convert.ToInt32(xnod_StartDate.SelectSingleNode("YEAR").InnerText), System.Convert.ToInt32(xnod_StartDate.SelectSingleNode("MONTH").InnerText), System.Convert.ToInt32(xnod_StartDate.SelectSingleNode("DAY").InnerText));
                        else
                            dat_StartDate = new DateTime(1, 1, 1);

                        //a task that did not start today starts now and its start date gets locked
                        if (dat_StartDate != DateTime.Today)
                        {
                            // A missing STARTDATE is created, and an empty one gets the six
                            // component children, before the components are filled.
                            if (xnod_StartDate == null)
                                xnod_StartDate = xnod_WorkFlowProcess.AppendChild(xdom_OutputDoc.CreateElement("STARTDATE"));
                            if (!xnod_StartDate.HasChildNodes)
                                xnod_StartDate.InnerXml = "<DAY/><MONTH/><YEAR/><HOUR/><MINUTE/><SECOND/>";
                            // Each component is taken from DateTime.Now, so the stored start
                            // carries the current time of day as well as the date.
                            xnod_StartDate.SelectSingleNode("DAY").InnerText = DateTime.Now.Day.ToString();
                            xnod_StartDate.SelectSingleNode("MONTH").InnerText = DateTime.Now.Month.ToString();
                            xnod_StartDate.SelectSingleNode("YEAR").InnerText = DateTime.Now.Year.ToString();
                            xnod_StartDate.SelectSingleNode("HOUR").InnerText = DateTime.Now.Hour.ToString();
                            xnod_StartDate.SelectSingleNode("MINUTE").InnerText = DateTime.Now.Minute.ToString();
                            xnod_StartDate.SelectSingleNode("SECOND").InnerText = DateTime.Now.Second.ToString();
                            bol_StartDateChanged = true;

                            // The process information is marked as a modified relation with
                            // STARTDATELOCKED set to 1, so the lock is sent along with the new
                            // start date. Each level is skipped if it is absent.
                            xnod_ProcessInformation = xnod_WorkFlowProcess.SelectSingleNode("PROCESS_INFORMATION");
                            if (xnod_ProcessInformation != null)
                            {
                                ((XmlElement)xnod_ProcessInformation).SetAttribute("TYPE", "RELATION");
                                xnod_ProcessInfo = xnod_ProcessInformation.SelectSingleNode("WORKFLOWPROCESSINFO");
                                if (xnod_ProcessInfo != null)
                                {
                                    ((XmlElement)xnod_ProcessInfo).SetAttribute("MODIFIED", "TRUE");
                                    xnod_StartDateLocked = xnod_ProcessInfo.SelectSingleNode("STARTDATELOCKED");
                                    if (xnod_StartDateLocked != null)
                                        xnod_StartDateLocked.InnerText = "1";
                                }
                            }
                        }
                        else
                        {
                            // A start date of today needs no change, so STARTDATE and
                            // PROCESS_INFORMATION are dropped and not sent with the update.
                            xnod_WorkFlowProcess.RemoveChild(xnod_WorkFlowProcess.SelectSingleNode("STARTDATE"));
                            xnod_WorkFlowProcess.RemoveChild(xnod_WorkFlowProcess.SelectSingleNode("PROCESS_INFORMATION"));
                        }

                        // When the process has no initiator and its first listed middle activity
                        // is not Active (compared ignoring case), the current user is appended as
                        // a TASKINITIATOR relation. Setting InnerXml re-parses all children, which
                        // is why STATUS is looked up only after this step.
                        if (xnod_WorkFlowProcess.SelectSingleNode("TASKINITIATOR") == null)
                        {
                            if (string.Compare(xnod_WorkFlowProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY/STATUS").InnerText, "Active", true) != 0)
                                xnod_WorkFlowProcess.InnerXml = string.Concat(xnod_WorkFlowProcess.InnerXml, "<TASKINITIATOR TYPE='RELATION'>", base.UserID, "</TASKINITIATOR>");
                        }

                        xnod_Status = xnod_WorkFlowProcess.SelectSingleNode("STATUS");
                        if (xnod_Status != null)
                        {
                            // The process is always sent back as Active.
                            xnod_Status.InnerText = "Active";
                        }

                        // The edited WORKFLOWPROCESS element, not the whole search result, becomes
                        // the update input passed by ref.
                        strXmlWorkFlowOutput = xnod_WorkFlowProcess.OuterXml;

                        // For a process whose first middle activity is not yet Active,
                        // IsSubmitValid is checked. When that fails, the Deliverable dependencies
                        // are removed first, and an error there stops the completion.
                        if (string.Compare(xnod_WorkFlowProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY/STATUS").InnerText, "Active", true) != 0)
                        {
                            bol_SubmitValid = IsSubmitValid(str_WorkFlowProcessID);
                            if (!bol_SubmitValid)
                                strErrorXml = RemoveDependencies(str_WorkFlowProcessID, "Deliverable", true);
                        }

                        //submit/complete the task
                        if (string.IsNullOrEmpty(strErrorXml))
                        {
                            // The two calls differ only in whether the start date was reset.
                            if (bol_StartDateChanged)
                                strErrorXml = CompleteTrackingTask(str_WorkFlowProcessID, true, ref strXmlWorkFlowOutput);
                            else
                                strErrorXml = CompleteTrackingTask(str_WorkFlowProcessID, false, ref strXmlWorkFlowOutput);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(strErrorXml))
                {
                    // Same wrapping as in the cancel action, under the completion error code.
                    objErrorHandler.AppendError("MWBFACADE_TASK_COMPLETETRACKINGTASKFAILED", null, "CompleteTrackingTaskFromGrid", null, strErrorXml);
                    strErrorXml = objErrorHandler.ErrorCollectionXML;
                }
                return strErrorXml;
            }
            catch (Exception exception)
            {
                objErrorHandler.AppendError("MWBFACADE_TASK_COMPLETETRACKINGTASKFAILED", null, "CompleteTrackingTaskFromGrid", exception, exception.Message);
                strErrorXml = objErrorHandler.ErrorCollectionXML;
                return strErrorXml;
            }
        }
        /// <summary>
        /// Add New Contributor From MWB Task Grid
        /// </summary>
        /// <param name="str_ActivityID">Actvitiy id</param>
        /// <param name="str_TaskType">Task Type (Route, Discussion etc.)</param>
        /// <param name="str_ContributorFileName">Name of the file containing user selection</param>
        /// <param name="str_GridID">Grid from which the contributors are added</param>
        /// <param name="str_ReturnActivityIDs">Comma separated ids of the new activities</param>
        /// <returns>returns error string</returns>
        public string AddNewContributorFromGrid(string str_ActivityID, string str_TaskType, string str_ContributorFileName,string str_GridID,out string str_ReturnActivityIDs)
        {
            // Null or empty on success. A blank activity ID or task type, an empty search result,
            // or a selection with no users each return without any update.
            string strErrorXml = null;
            SearchConfiguration objSearchConfiguration = null;
            // Error code chosen once the task type is known; it is used for returned errors and
            // for caught exceptions alike.
            string strErrorOn = null;
            string strMWBTempPath = null;
            string str_ContributorFilePath = null;
            string strXmlSearchInput = null;
            string strXmlWorkFlowOutput = null;
            string str_ActivityIDNew = null;
            string[] strArr_TempID = null;
            string[] strArr_PA = { "PA" };
            ALErrorCommon objErrorHandler = new ALErrorCommon();
            string str_RouteMethod = null, str_SequenceNumber = null, str_Duration = null, str_Comments = null, str_NewActivityXml = null, str_NewActivityOutputActivityID = null, str_UserID = null;
            StringBuilder sbr_NewSubFlowCollection = null, sbr_NewActivityOutputActivityID = null;
            XmlDocument xdom_InputDoc = null, xdoc_UserSelection = null;
            XmlNode xnod_SubFlowActivity = null, xnod_Activity = null, xnod_Transition = null, xnod_EndActivity = null, xnod_RouteMethod = null, xnod_StartDate = null;
            PMFacade.PMFacadeClass objPM = null;
            int int_NewActivitySequenceNumber = 0;
            bool bol_NewUserSelected = false;
            string str_ProcessType = null, str_Status = null, str_ProcessDuration = null;
            Hashtable hash_UserActivityRel = null;
            XmlNode xnode_Duration = null;
            XmlNodeList xnod_UserSelection = null;
            // Base time for the new activities. It is the current time unless the process has a
            // STARTDATE, whose full date and time then replaces it.
            DateTime dat_Now = DateTime.Now;
            int int_TaskDay = 0;
            int int_TaskHour = 0;
            int int_TaskMinute = 0;
            int int_TaskYear = 0;
            int int_TaskMonth = 0;
            int int_TaskSecond = 0;
            // Default ResponseBreadCrumbs value, replaced by an existing step's value for
            // discussions or by the process definition's value for routes.
            string str_ResponseBreadCrumbs = "0";
            string str_DefinitionId = null, str_Package = null, str_AttachmentFetch = null;
            XPathDocument xpathDoc = null;
            XPathNavigator xpathNav = null;
            XPathNavigator xpathResponse = null;
            ALCommon objALCommon = null;
            string strDefaultStepDuration = null;

            try
            {
                // Cleared first so the out value is assigned on every return path, including the
                // early ones.
                str_ReturnActivityIDs = null;
                objSearchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                objPM = new PMFacade.PMFacadeClass(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                // The selection file name is resolved under this session's temp folder.
                // GetContributorFilePath throws for a name that resolves elsewhere, and the catch
                // then reports it with no file to delete.
                strMWBTempPath = ALSolutionCommon.GetTempPath(base.SessionID);
                str_ContributorFilePath = GetContributorFilePath(strMWBTempPath, str_ContributorFileName);
                if (!string.IsNullOrEmpty(str_ActivityID) && !string.IsNullOrEmpty(str_TaskType))
                {
                    // ROUTE and MULTI-FILEROUTE count as approver additions; every other task type
                    // is reported as a contributor addition.
                    if (str_TaskType.ToUpper() == "ROUTE" || str_TaskType.ToUpper() == "MULTI-FILEROUTE")
                        strErrorOn = "MWBFACADE_TASK_ADDAPPROVERFAILED";
                    else
                        strErrorOn = "MWBFACADE_TASK_ADDCONTRIBUTORFAILED";

                    //get only the workflowprocessid in the identifier
                    if (str_ActivityID.Contains("PA"))
                    {
                        // Same '<process ID>PA<activity ID>' reduction as in the other grid
                        // actions.
                        strArr_TempID = str_ActivityID.Split(strArr_PA, StringSplitOptions.RemoveEmptyEntries);
                        str_ActivityIDNew = strArr_TempID[1];
                    }
                    else
                    {
                        str_ActivityIDNew = str_ActivityID;
                    }

                    //build search input xml
                    strXmlSearchInput = getTaskSearchInputXmlForNewActivity(str_ActivityIDNew);

                    //perform search
                    strErrorXml = objSearchConfiguration.GetHierarchialData(strXmlSearchInput, ref strXmlWorkFlowOutput);

                    //format xml output
                    if ((string.IsNullOrEmpty(strErrorXml)) && (!string.IsNullOrEmpty(strXmlWorkFlowOutput)))
                    {
                        // The search output is loaded into a document because new activities are
                        // appended to its PROCESS_ACTIVITY node, which PrepareTransitionsInputXML
                        // later reads.
                        xdom_InputDoc = new XmlDocument();
                        xdom_InputDoc.LoadXml(strXmlWorkFlowOutput);

                        // The WORKFLOWPROCESS under the activity's SUBFLOWACTIVITY supplies every
                        // value used below. str_ProcessType receives its WORKFLOWPROCESSID and is
                        // the process ID used for the update and in the returned IDs.
                        xnod_SubFlowActivity = xdom_InputDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS");

                        // get Workflow ID
                        str_ProcessType = xnod_SubFlowActivity.SelectSingleNode("WORKFLOWPROCESSID").InnerText;

                        // get status
                        str_Status = xnod_SubFlowActivity.SelectSingleNode("STATUS").InnerText;

                        //process start date
                        xnod_StartDate = xnod_SubFlowActivity.SelectSingleNode("STARTDATE");

                        // PROCESS_ACTIVITY holds the existing activities, among them the end
                        // activity looked up below. PROCESS_TRANSITION holds the transitions, and
                        // both are handed to the transition builder.
                        xnod_Activity = xnod_SubFlowActivity.SelectSingleNode("PROCESS_ACTIVITY");
                        xnod_Transition = xnod_SubFlowActivity.SelectSingleNode("PROCESS_TRANSITION");

                        // ROUTEMETHOD is optional. Left null, it matches neither SIMULTANEOUS nor
                        // SEQUENTIAL in the comparisons below.
                        xnod_RouteMethod = xnod_SubFlowActivity.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD");
                        if (xnod_RouteMethod != null)
                        {
                            str_RouteMethod = xnod_RouteMethod.InnerText;
                        }
                        // When STARTDATE exists, all six components are read. Together they form
                        // the base time passed to PrepareNewActivityInputXML.
                        if (xnod_StartDate != null)
                        {
                            int_TaskDay = System.Convert.ToInt32(xnod_StartDate.SelectSingleNode("DAY").InnerText);
                            int_TaskMonth = System.Convert.ToInt32(xnod_StartDate.SelectSingleNode("MONTH").InnerText);
                            int_TaskYear = System.Convert.ToInt32(xnod_StartDate.SelectSingleNode("YEAR").InnerText);
                            int_TaskHour = System.Convert.ToInt32(xnod_StartDate.SelectSingleNode("HOUR").InnerText);
                            int_TaskMinute = System.Convert.ToInt32(xnod_StartDate.SelectSingleNode("MINUTE").InnerText);
                            int_TaskSecond = System.Convert.ToInt32(xnod_StartDate.SelectSingleNode("SECOND").InnerText);
                            dat_Now = new DateTime(int_TaskYear, int_TaskMonth, int_TaskDay, int_TaskHour, int_TaskMinute, int_TaskSecond);
                        }


                        xdoc_UserSelection = new XmlDocument();
                        // With a null XmlResolver, loading the selection file resolves no DTDs or
                        // external entities.
                        xdoc_UserSelection.XmlResolver = null;
                        xdoc_UserSelection.Load(str_ContributorFilePath);

                        //If user selects non duplicate user list then skip from current users
                        if (str_TaskType.ToUpper().Equals("DISCUSSION") || (!string.IsNullOrEmpty(str_RouteMethod) && str_RouteMethod.ToUpper().Equals("SIMULTANEOUS")))
                        {
                            //Remove Duplicate Story - This is the case when there are multiple Approvers/Reviewers at any step and user is trying to add same guy to a step
                            RemoveDuplicateApprovalsReviewers(xnod_Activity.CreateNavigator(), ref xdoc_UserSelection);
                        }

                        //If user has selected anyone from the list then goahead otherwise ignore
                        if (xdoc_UserSelection.SelectNodes("UserSelectionXML/SelectedUsersList/USER").Count > 0)
                        {
                            //get Default Duration if No duration or duration is zero, get the default duration from DB Configuration.
                            objALCommon = new ALCommon(); 
                            // DEFAULTSTEPDURATION is read as a whole number of days and passed
                            // through ConvertDaysToMinutes wherever a default duration is needed.
                            objALCommon.GetTenantSetting(base.TenantName, "CONFIGURATION/DATECALCULATION/DEFAULTSTEPDURATION", out strDefaultStepDuration);

                            // The process DURATION node is read directly. It is the duration for a
                            // discussion without existing steps and for a route whose duration is
                            // set and which has no more than two children in PROCESS_ACTIVITY.
                            str_ProcessDuration = xnod_SubFlowActivity.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").InnerText;
                            //If task type is discussion override duration as per added step
                            if ((str_TaskType.ToUpper().Equals("DISCUSSION")) && xnod_Activity.ChildNodes.Count > 2)
                            {
                                // A discussion with more than two children under PROCESS_ACTIVITY
                                // copies duration and bread crumbs from the first activity that is
                                // neither start nor end, so the new participant matches that step.
                                // A blank step duration falls back to the tenant default.
                                if (xnod_Activity != null)
                                {
                                    xnode_Duration = xnod_Activity.SelectSingleNode("ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True']/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                    if (xnode_Duration != null && !(string.IsNullOrEmpty(xnode_Duration.InnerText)))
                                        str_Duration = xnode_Duration.InnerText;
                                    else
                                        str_Duration = System.Convert.ToString(objPM.ConvertDaysToMinutes(System.Convert.ToInt64(strDefaultStepDuration)));
                                }
                                else
                                    str_Duration = System.Convert.ToString(objPM.ConvertDaysToMinutes(System.Convert.ToInt64(strDefaultStepDuration)));

                                // Read without a null check, so such a step is expected to carry
                                // RESPONSEBREADCRUMBS.
                                str_ResponseBreadCrumbs = xnod_Activity.SelectSingleNode("ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True']/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/RESPONSEBREADCRUMBS").InnerText;
                            }
                            else if (str_TaskType.ToUpper().Equals("DISCUSSION"))
                                str_Duration = str_ProcessDuration;
                            else if (str_TaskType.ToUpper().Equals("ROUTE") || str_TaskType.ToUpper().Equals("MULTI-FILEROUTE"))
                            {
                                // A route uses the tenant default when the process duration is
                                // blank or "0", or when PROCESS_ACTIVITY already has more than two
                                // children; otherwise it uses the process duration. Task types
                                // other than discussion and route leave str_Duration null.
                                if ((string.IsNullOrEmpty(str_ProcessDuration) || str_ProcessDuration == "0") || xnod_Activity.ChildNodes.Count > 2)
                                    str_Duration = System.Convert.ToString(objPM.ConvertDaysToMinutes(System.Convert.ToInt64(strDefaultStepDuration)));
                                else
                                    str_Duration = str_ProcessDuration;
                            }
                            //if tasktype is route and routemethod is sequential the new steps are new
                            if (((string.Compare(str_TaskType, "ROUTE", true) == 0) || string.Compare(str_TaskType, "MULTI-FILEROUTE", true) == 0) && string.Compare(str_RouteMethod, "SEQUENTIAL", true) == 0)
                                str_Status = "New";
                            else if (string.Compare(str_Status, "Draft", true) == 0)
                                str_Status = "New";

                            //ResponseBreadCrumbs override
                            if ((string.Compare(str_TaskType, "ROUTE", true) == 0) || string.Compare(str_TaskType, "MULTI-FILEROUTE", true) == 0)
                            {
                                // For routes, the bread crumbs come from the process definition
                                // identified by the PACKAGEDEFINITIONID and PROCESSDEFINITIONID of
                                // the process information.
                                str_DefinitionId = xnod_SubFlowActivity.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;
                                str_Package = xnod_SubFlowActivity.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID").InnerText;

                                strErrorXml = objPM.GetProcessDefinitionByID(str_Package, str_DefinitionId, out str_AttachmentFetch);

                                if ((string.IsNullOrEmpty(strErrorXml)) && (!string.IsNullOrEmpty(str_AttachmentFetch)))
                                {
                                    xpathDoc = new XPathDocument(new StringReader(str_AttachmentFetch));
                                    xpathNav = xpathDoc.CreateNavigator();
                                    // translate upper-cases the attribute name because XPath 1.0
                                    // has no case-insensitive compare, so 'ResponseBreadCrumbs'
                                    // also matches. If the attribute is absent, the earlier value
                                    // stays.
                                    xpathResponse = xpathNav.SelectSingleNode("WORKFLOWPROCESS/PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[(translate(EXTENDEDATTRIBUTENAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='RESPONSEBREADCRUMBS')]");
                                    if (xpathResponse != null)
                                    {
                                        str_ResponseBreadCrumbs = xpathResponse.SelectSingleNode("VALUE").Value;
                                    }
                                }
                            }

                            // New activities take over the end activity's sequence number and
                            // onward, and the end activity is moved past them. Example: an end at
                            // 4 with two users added gives new steps 4 and 5 and an end at 6.
                            xnod_EndActivity = xnod_Activity.SelectSingleNode("ACTIVITY[ENDACTIVITY='True']");
                            if (xnod_EndActivity != null)
                            {
                                str_SequenceNumber = xnod_EndActivity.SelectSingleNode("SEQUENCENUMBER").InnerText;
                                int_NewActivitySequenceNumber = int.Parse(str_SequenceNumber);
                            }

                            // Update input: the process ID, then a PROCESS_ACTIVITY relation that
                            // will hold the new activities and the renumbered end activity.
                            sbr_NewSubFlowCollection = new StringBuilder(500);
                            sbr_NewSubFlowCollection.Append(@"<WORKFLOWPROCESS>
                                                            <WORKFLOWPROCESSID>" + str_ProcessType + @"</WORKFLOWPROCESSID>
                                                            <PROCESS_ACTIVITY TYPE='RELATION'>");

                            sbr_NewActivityOutputActivityID = new StringBuilder(50);
                            // Maps each added user ID to its new activity ID for the notification
                            // step. Hashtable.Add throws on a key already present, so a user
                            // listed twice in the selection ends in the catch.
                            hash_UserActivityRel = new Hashtable();

                            xnod_UserSelection = xdoc_UserSelection.SelectNodes("UserSelectionXML/SelectedUsersList/USER");

                            foreach (XmlNode xnod_User in xnod_UserSelection)
                            {
                                // USERID is read directly from each selected USER element.
                                str_UserID = xnod_User.SelectSingleNode("USERID").InnerText;

                                // Routes add every selected user and discussions skip the current
                                // user. Any other task type adds nobody, which leaves
                                // bol_NewUserSelected false and sends no update.
                                if ((str_TaskType.ToUpper().Equals("ROUTE")) || (str_TaskType.ToUpper().Equals("MULTI-FILEROUTE"))
                                    || (str_TaskType.ToUpper().Equals("DISCUSSION") && !str_UserID.Equals(base.UserID)))
                                {
                                    bol_NewUserSelected = true;

                                    // Route comments start with the localized Approvals_ApprovedBy
                                    // text followed by the formatted user name; discussion
                                    // comments hold the name alone.
                                    if ((str_TaskType.ToUpper().Equals("ROUTE")) || (str_TaskType.ToUpper().Equals("MULTI-FILEROUTE")))
                                        str_Comments = Localization.GetString("ALResource", base.TenantName, "Approvals_ApprovedBy") + ALCommon.FormatUserName(xnod_User.OuterXml, base.TenantName, base.CurrentLanguage);
                                    else
                                        str_Comments = ALCommon.FormatUserName(xnod_User.OuterXml, base.TenantName, base.CurrentLanguage);

                                    // str_Status here is New for a sequential route and for a
                                    // Draft process, and otherwise the process STATUS as read,
                                    // e.g. Active. The current sequence number is used and then
                                    // advanced for the next user.
                                    PrepareNewActivityInputXML(dat_Now, str_RouteMethod, str_UserID, str_Duration, str_Comments, "", int_NewActivitySequenceNumber.ToString(), str_ResponseBreadCrumbs, out str_NewActivityXml, out str_NewActivityOutputActivityID, str_Status, xnod_SubFlowActivity);
                                    int_NewActivitySequenceNumber++;

                                    // Each new activity goes into the update input and into the
                                    // in-memory PROCESS_ACTIVITY. Only the in-memory copy is
                                    // marked New='True', and that node is later given to
                                    // PrepareTransitionsInputXML with old and new activities
                                    // together.
                                    sbr_NewSubFlowCollection.Append(str_NewActivityXml);
                                    xnod_Activity.InnerXml = xnod_Activity.InnerXml + str_NewActivityXml;

                                    ((XmlElement)xnod_Activity.SelectSingleNode(string.Concat("ACTIVITY[ACTIVITYID='", str_NewActivityOutputActivityID, "']"))).SetAttribute("New", "True");

                                    // The deliverable grid (compared ignoring case) receives IDs
                                    // in its '<process ID>PA<activity ID>' form, e.g. '10PA21'.
                                    // Other grids get the bare activity ID.
                                    if (str_GridID.ToUpper() == "DELIVERABLEGRID")
                                        sbr_NewActivityOutputActivityID.Append(str_ProcessType + "PA" + str_NewActivityOutputActivityID + ",");
                                    else
                                        sbr_NewActivityOutputActivityID.Append(str_NewActivityOutputActivityID + ",");

                                    hash_UserActivityRel.Add(str_UserID, str_NewActivityOutputActivityID);
                                }
                            }

                            // Drops the trailing comma, so two users give '10PA21,10PA22' and no
                            // added user gives an empty string.
                            if (sbr_NewActivityOutputActivityID.Length > 0)
                                sbr_NewActivityOutputActivityID.Remove(sbr_NewActivityOutputActivityID.Length - 1, 1);

                            str_ReturnActivityIDs = sbr_NewActivityOutputActivityID.ToString();

                            // The update is sent only when at least one activity was added.
                            if (bol_NewUserSelected)
                            {
                                //Update old EndActivity SequenceNumber
                                xnod_Activity.SelectSingleNode(string.Concat("ACTIVITY[ACTIVITYID='", xnod_EndActivity.SelectSingleNode("ACTIVITYID").InnerText, "']/SEQUENCENUMBER")).InnerText = int_NewActivitySequenceNumber.ToString();
                                // The end activity's new sequence number has already been written
                                // into the in-memory PROCESS_ACTIVITY, before the transitions are
                                // built from it. Here it is added to the update input as a
                                // MODIFIED activity, and the transitions XML follows the closed
                                // PROCESS_ACTIVITY.
                                sbr_NewSubFlowCollection.Append(@"<ACTIVITY MODIFIED='TRUE'>
                                                                <ACTIVITYID>" + xnod_EndActivity.SelectSingleNode("ACTIVITYID").InnerText + @"</ACTIVITYID>
                                                                <SEQUENCENUMBER>" + int_NewActivitySequenceNumber.ToString() + @"</SEQUENCENUMBER>
                                                            </ACTIVITY>
                                                        </PROCESS_ACTIVITY>" + PrepareTransitionsInputXML(str_TaskType, str_RouteMethod, xnod_Activity.CreateNavigator(), xnod_Transition.CreateNavigator()) + "</WORKFLOWPROCESS>");

                                // str_NewActivityXml is reused as the ref argument that carries
                                // the whole update to UpdateTask with the ADD_WORKERS event.
                                str_NewActivityXml = sbr_NewSubFlowCollection.ToString();

                                //call method to add new task
                                strErrorXml = UpdateTask(str_ProcessType, true, MWB_TimeLineEvents.ADD_WORKERS, false, ref str_NewActivityXml);

                                // stamp notification for the new activities 
                                if (string.IsNullOrEmpty(strErrorXml))
                                {
                                    // Notifications are stamped for the new participants only when
                                    // the resulting status is Active (ignoring case), so New steps
                                    // of a sequential route are not notified here.
                                    if (string.Compare(str_Status, "Active", true) == 0)
                                    {
                                        strErrorXml = stampNotificationForNewContributor(str_ProcessType, xnod_SubFlowActivity, xdoc_UserSelection, hash_UserActivityRel);
                                    }
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(strErrorXml))
                {
                    // Wraps the inner error under the approver or contributor code chosen from the
                    // task type.
                    objErrorHandler.AppendError(strErrorOn, null, "AddNewContributorFromGrid", null, strErrorXml);
                    strErrorXml = objErrorHandler.ErrorCollectionXML;
                }
                // The selection file is deleted whether or not an update was made or an error is
                // returned.
                File.Delete(str_ContributorFilePath);
                return strErrorXml;
            }
            catch (Exception exception)
            {
                objErrorHandler.AppendError(strErrorOn, null, "AddNewContributorFromGrid", exception, exception.Message);
                strErrorXml = objErrorHandler.ErrorCollectionXML;
                // Cleared again because IDs may already have been built before the exception.
                str_ReturnActivityIDs = null;
                // The path is null when resolving it failed, and then there is no file to delete.
                if (str_ContributorFilePath != null)
                    File.Delete(str_ContributorFilePath);
                return strErrorXml;
            }
        }
        #endregion

        /// <summary>
        /// Builds the full path of a user selection file and ensures it lies within the temp folder.
        /// </summary>
        private static string GetContributorFilePath(string str_BasePath, string str_FileName)
        {
            // Both paths go through Path.GetFullPath, which resolves '..' segments, so the check
            // compares where the name really points. The trailing separator on the base keeps a
            // sibling folder such as 'S10' from passing as a prefix of 'S1'.
            string str_FullBase = Path.GetFullPath(str_BasePath + "\\");
            string str_FullPath = Path.GetFullPath(str_BasePath + "\\" + str_FileName);
            // Example: base C:\Temp\S1 with '..\x.xml' gives C:\Temp\x.xml, which lacks the prefix
            // C:\Temp\S1\ and throws. An empty name gives C:\Temp\S1\ itself, no longer than the
            // base, and also throws. Case is ignored in the prefix test.
            if (!str_FullPath.StartsWith(str_FullBase, StringComparison.OrdinalIgnoreCase) || str_FullPath.Length <= str_FullBase.Length)
                throw new ArgumentException("The contributor file name must refer to a file in the temporary folder.", "str_ContributorFileName");
            return str_FullPath;
        }
    }
}
