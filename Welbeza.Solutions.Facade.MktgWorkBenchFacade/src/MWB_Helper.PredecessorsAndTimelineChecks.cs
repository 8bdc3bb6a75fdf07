/*
 * Handles predecessor edits, timeline checks, toolbar loading, access checks and project lookup
 * for marketing workbench objects, using the SessionID, UserID, TenantName and CurrentLanguage
 * values the class holds. UpdatePredecessors first asks HasPredecessorCycle whether the
 * transitions in the saved process file form a cycle. It does this by loading them into a Graph,
 * reading each end's ID through ActivityID. If there is no cycle, it builds one WORKFLOWPROCESS
 * update XML and hands it to MktgWorkBenchFacadeClass.UpdateDeliverable. ValidateDueDate reads
 * dates with ReadDate and projects an end date with AddWorkingDays. CheckForMAAccess and
 * getProjectID each send a SEARCH XML to SearchConfiguration.GetHierarchialData and read the
 * returned collection with XPath.
 */
#region Using
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using ALVisualWorkflow;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.PMFacade;
using Welbeza.Solutions.Facade.UGMFacade;
#endregion

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MWB_Helper : BaseFacade
    {
        #region Predecessors
        /// <summary>
        /// Saves the predecessor changes of the activity's parent process ParentID: transitions marked
        /// Operation='Deleted' (with TRANSITIONID) are removed, those marked Operation='New' are added.
        /// The transitions kept in the process file (FilePath, WORKFLOWPROCESS/PROCESS_TRANSITION) must not
        /// form a cycle; then nothing is saved and the error XML says so. Null or error XML.
        /// </summary>
        public string UpdatePredecessors(XmlNode TransitionNode, string ParentID, string FilePath)
        {
            StringBuilder sb_Update = null;
            bool bln_Changed = false;
            ALErrorCommon objError = null;
            MktgWorkBenchFacadeClass objFacade = null;
            string str_UpdateXML = null;
            try
            {
                // The cycle test reads the file at FilePath, not TransitionNode. On a cycle, the
                // error XML is returned before any update XML is built or saved.
                if (HasPredecessorCycle(FilePath))
                {
                    objError = new ALErrorCommon();
                    objError.AppendError("MWB_PREDECESSOR_CYCLE", "WORKFLOWPROCESS", "UpdatePredecessors", null,
                        ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_PredecessorCycle")));
                    return objError.ErrorCollectionXML;
                }
                sb_Update = new StringBuilder(200);
                // The root names the process being changed. Deletions and additions below are
                // appended as PROCESS_TRANSITION children of this one element.
                sb_Update.Append("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + SecurityElement.Escape(ParentID) + "</WORKFLOWPROCESSID>");
                // Each deleted transition becomes a DISASSOCIATE relation by its ID. A transition
                // with no TRANSITIONID, or only whitespace in it, is skipped and does not count as
                // a change.
                foreach (XmlNode xmlTransition in TransitionNode.SelectNodes("TRANSITION[@Operation='Deleted']"))
                {
                    XmlNode xmlID = xmlTransition.SelectSingleNode("TRANSITIONID");
                    if (xmlID == null || xmlID.InnerText.Trim() == "") continue;
                    sb_Update.Append("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(xmlID.InnerText.Trim()) + "</PROCESS_TRANSITION>");
                    bln_Changed = true;
                }
                // New transitions are gathered separately so that all of them sit inside a single
                // PROCESS_TRANSITION wrapper, placed after the deletions.
                StringBuilder sb_New = new StringBuilder();
                foreach (XmlNode xmlTransition in TransitionNode.SelectNodes("TRANSITION[@Operation='New']"))
                {
                    // ActivityID returns "" when an end is missing, so such a transition is still
                    // sent, with an empty FROMACTIVITY or TOACTIVITY.
                    sb_New.Append("<TRANSITION><FROMACTIVITY TYPE='RELATION'>" + SecurityElement.Escape(ActivityID(xmlTransition, "FROMACTIVITY")) + "</FROMACTIVITY>"
                        + "<TOACTIVITY TYPE='RELATION'>" + SecurityElement.Escape(ActivityID(xmlTransition, "TOACTIVITY")) + "</TOACTIVITY></TRANSITION>");
                    bln_Changed = true;
                }
                // The wrapper is only added when at least one new transition was found.
                if (sb_New.Length > 0)
                    sb_Update.Append("<PROCESS_TRANSITION TYPE='RELATION'>" + sb_New.ToString() + "</PROCESS_TRANSITION>");
                sb_Update.Append("</WORKFLOWPROCESS>");
                // With nothing to delete or add, null is returned, which is the same result as a
                // successful save, and UpdateDeliverable is not called.
                if (!bln_Changed)
                    return null;
                str_UpdateXML = sb_Update.ToString();
                objFacade = new MktgWorkBenchFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
                // The PredecessorAdded timeline event is passed even when the update only removes
                // transitions.
                return objFacade.UpdateDeliverable(true, MWB_TimeLineEvents.PredecessorAdded, ref str_UpdateXML);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static string ActivityID(XmlNode Transition, string End)
        {
            // Tries three shapes in order. For example, FROMACTIVITY/ACTIVITY/ACTIVITYID holding
            // 12 gives "12", FROMACTIVITY/ACTIVITYID holding 12 gives "12", and a bare
            // FROMACTIVITY holding 12 gives "12" from the element's own text.
            XmlNode xmlID = Transition.SelectSingleNode(End + "/ACTIVITY/ACTIVITYID") ?? Transition.SelectSingleNode(End + "/ACTIVITYID") ?? Transition.SelectSingleNode(End);
            return xmlID == null ? "" : xmlID.InnerText.Trim();
        }

        /// <summary>True when the transitions of the process file (those not marked Deleted) form a cycle.</summary>
        public static bool HasPredecessorCycle(string FilePath)
        {
            Graph obj_Graph = new Graph();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(FilePath);
            // Transitions marked Deleted are left out, so a pending deletion in the file can
            // already break a cycle. All other transitions in the file count, including ones
            // marked New.
            foreach (XmlNode xmlTransition in xmlDoc.SelectNodes("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION[not(@Operation='Deleted')]"))
            {
                XmlNode xmlID = xmlTransition.SelectSingleNode("TRANSITIONID");
                // A transition without TRANSITIONID is added with an empty edge ID rather than
                // skipped.
                obj_Graph.AddEdge(xmlID == null ? "" : xmlID.InnerText, ActivityID(xmlTransition, "FROMACTIVITY"), ActivityID(xmlTransition, "TOACTIVITY"));
            }
            return obj_Graph.ContainsCycle(obj_Graph);
        }
        #endregion

        #region Timeline checks
        /// <summary>True for Monday to Friday.</summary>
        public static bool IsWorkingDay(DateTime Day)
        {
            // Only weekends are excluded; holidays are not considered.
            return Day.DayOfWeek != DayOfWeek.Saturday && Day.DayOfWeek != DayOfWeek.Sunday;
        }

        /// <summary>The last working day of WorkingDays working days that start on StartDate (itself moved to a working day).</summary>
        public static DateTime AddWorkingDays(DateTime StartDate, long WorkingDays)
        {
            // The time of day is dropped, so results compare as whole dates.
            DateTime dt_Day = StartDate.Date;
            // A weekend start moves forward, so a Saturday start becomes Monday.
            while (!IsWorkingDay(dt_Day))
                dt_Day = dt_Day.AddDays(1);
            // The loop starts at 1 because the start day is the first working day. For example,
            // Friday with 3 days gives Friday, then Monday, then Tuesday. A value of 0 or 1
            // returns the start day itself.
            for (long lng_Day = 1; lng_Day < WorkingDays; lng_Day++)
            {
                dt_Day = dt_Day.AddDays(1);
                while (!IsWorkingDay(dt_Day))
                    dt_Day = dt_Day.AddDays(1);
            }
            return dt_Day;
        }

        /// <summary>
        /// Checks a new duration (working days) for every intermediate step of the task: Duration gets it in
        /// minutes; GiveAlert is true when the task, started on its StartDateField date (else STARTDATE),
        /// would then end after the due date of its deliverable (DELIVERABLE_TASK/WORKFLOWPROCESS/DUEDATE).
        /// </summary>
        public void ValidateDueDate(XPathNavigator TaskNav, string NewStepDuration, out bool GiveAlert, out long Duration, string StartDateField)
        {
            // The PM facade is used here only to convert one day into minutes.
            PMFacadeClass objPMFacade = new PMFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
            XPathNavigator xpTask = TaskNav.SelectSingleNode("descendant-or-self::WORKFLOWPROCESS");
            double dbl_Days = 0;
            GiveAlert = false;
            Duration = 0;
            // An invalid duration raises the alert and leaves Duration at 0.
            if (!IsNumberValidDouble(NewStepDuration, out dbl_Days))
            {
                GiveAlert = true;
                return;
            }
            // For example, 2.5 days with a conversion of 480 minutes per day gives a Duration of
            // 1200.
            Duration = (long)Math.Round(dbl_Days * objPMFacade.ConvertDaysToMinutes(1));
            // A null or empty StartDateField makes ReadDate return null, which falls back to
            // STARTDATE.
            DateTime? dt_Start = ReadDate(xpTask, StartDateField) ?? ReadDate(xpTask, "STARTDATE");
            DateTime? dt_Limit = ReadDate(xpTask, "DELIVERABLE_TASK/WORKFLOWPROCESS/DUEDATE");
            // Without a start date or a due date, no alert is raised, but Duration stays set.
            if (!dt_Start.HasValue || !dt_Limit.HasValue)
                return;
            // Counts the intermediate steps: activities whose STARTACTIVITY and ENDACTIVITY both
            // read FALSE in any letter case. An activity missing either element is not counted.
            int int_Steps = xpTask.Select("PROCESS_ACTIVITY/ACTIVITY[translate(STARTACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='FALSE' and translate(ENDACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='FALSE']").Count;
            // The duration applies to each step. For example, 2.5 days with 3 steps gives 7.5,
            // rounded up to 8. With no steps, 2.5 days becomes 3.
            long lng_Days = (long)Math.Ceiling(dbl_Days * Math.Max(1, int_Steps));
            // The alert is raised only when the projected end falls strictly after the due date.
            // Ending on the due date itself is allowed.
            GiveAlert = AddWorkingDays(dt_Start.Value, lng_Days) > dt_Limit.Value;
        }

        private static DateTime? ReadDate(XPathNavigator Nav, string XPath)
        {
            int int_Day, int_Month, int_Year;
            // A null navigator or an empty path yields null instead of a selection.
            XPathNavigator xpDate = string.IsNullOrEmpty(XPath) || Nav == null ? null : Nav.SelectSingleNode(XPath);
            // The date must have DAY, MONTH and YEAR child elements; if any is missing, the result
            // is null.
            if (xpDate == null || xpDate.SelectSingleNode("DAY") == null || xpDate.SelectSingleNode("MONTH") == null || xpDate.SelectSingleNode("YEAR") == null)
                return null;
            if (!int.TryParse(xpDate.SelectSingleNode("DAY").Value, out int_Day) || !int.TryParse(xpDate.SelectSingleNode("MONTH").Value, out int_Month)
                || !int.TryParse(xpDate.SelectSingleNode("YEAR").Value, out int_Year))
                return null;
            // Values that parse but form no calendar date, such as month 13, throw
            // ArgumentOutOfRangeException here.
            return new DateTime(int_Year, int_Month, int_Day);
        }

        /// <summary>A number greater than 0 and at most 9999, decimals allowed (e.g. 2.5 days).</summary>
        public bool IsNumberValidDouble(string str_NumberForValidation, out double double_NumberForValidation)
        {
            double_NumberForValidation = 0;
            // double.TryParse uses the current culture, so the accepted decimal separator depends
            // on it.
            if (string.IsNullOrEmpty(str_NumberForValidation) || !double.TryParse(str_NumberForValidation, out double_NumberForValidation))
                return false;
            // Zero, negative numbers and anything above 9999 are rejected. NaN fails both
            // comparisons, so it is rejected as well.
            return double_NumberForValidation > 0 && double_NumberForValidation <= 9999;
        }
        #endregion

        #region Visual workflow toolbar
        /// <summary>
        /// The visual workflow designer's custom toolbar: the root element of the tenant's
        /// MarketingWorkbench configuration VisualWorkflowToolBar.xml; "" when it has none.
        /// </summary>
        public string GetCustomToolBar(string TenantName)
        {
            string str_Path = Welbeza.ALCommon.GetSolutionConfigurationXMLPath(TenantName, "MarketingWorkbench", "VisualWorkflowToolBar");
            XmlDocument xmlDoc = null;
            // A tenant without this configuration file gets "" rather than an error.
            if (!File.Exists(str_Path))
                return "";
            xmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // refers to.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(str_Path);
            // The whole root element's markup is returned, not just its inner content.
            return xmlDoc.DocumentElement.OuterXml;
        }
        #endregion

        #region Access and parents
        /// <summary>
        /// True when the user may open the marketing activity: the solution configuration grants it to all
        /// users (MAACCESS/ALLUSERS TRUE), or the user is the activity's owner or reader, or is in one of its
        /// reader groups (or a group below one).
        /// </summary>
        public bool CheckForMAAccess(string ActivityID, XPathNavigator SolutionConfigNav)
        {
            // A null configuration skips the all-users shortcut and goes straight to the per-user
            // checks.
            XPathNavigator xpAll = SolutionConfigNav == null ? null : SolutionConfigNav.SelectSingleNode("MAACCESS/ALLUSERS");
            SearchConfiguration objSearch = null;
            string str_Output = null, str_Error = null, str_Groups = null;
            XPathNavigator xpActivity = null;
            // The setting is trimmed and compared without regard to case.
            if (xpAll != null && xpAll.Value.Trim().ToUpper() == "TRUE")
                return true;
            objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            // Looks up the activity by ID with its owner, readers and reader groups in one search,
            // with authorization turned off for the lookup itself.
            str_Error = objSearch.GetHierarchialData(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + SessionID + "' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + CurrentLanguage + @"'/>
                                    <TARGETOBJECT>MARKETINGACTIVITY</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <TARGETENTITY>
                                        <FILTERLIST><FILTER><FILTERID>1</FILTERID><EXPRESSION>MARKETINGACTIVITYID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>" + SecurityElement.Escape(ActivityID) + @"</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE></FILTER></FILTERLIST>
                                        <RELATIONSHIP NAME='MARKETINGACTIVITY_OWNER'><SELECTLIST><EXPRESSION><FIELDNAME>USERID</FIELDNAME><ALIAS>USERID</ALIAS></EXPRESSION></SELECTLIST></RELATIONSHIP>
                                        <RELATIONSHIP NAME='MARKETINGACTIVITY_READERS'><SELECTLIST><EXPRESSION><FIELDNAME>USERID</FIELDNAME><ALIAS>USERID</ALIAS></EXPRESSION></SELECTLIST></RELATIONSHIP>
                                        <RELATIONSHIP NAME='MARKETINGACTIVITY_READERGROUPS'><SELECTLIST><EXPRESSION><FIELDNAME>GROUPID</FIELDNAME><ALIAS>GROUPID</ALIAS></EXPRESSION></SELECTLIST></RELATIONSHIP>
                                    </TARGETENTITY>
                                </SEARCH>", ref str_Output);
            // A search error or an empty result denies access.
            if (!string.IsNullOrEmpty(str_Error) || string.IsNullOrEmpty(str_Output))
                return false;
            xpActivity = new XPathDocument(new StringReader(str_Output)).CreateNavigator().SelectSingleNode("MARKETINGACTIVITYCOLLECTION/MARKETINGACTIVITY");
            if (xpActivity == null)
                return false;
            // The union expression checks owner and readers for the user in one query.
            if (xpActivity.SelectSingleNode("MARKETINGACTIVITY_OWNER/USER[USERID='" + UserID + "'] | MARKETINGACTIVITY_READERS/USER[USERID='" + UserID + "']") != null)
                return true;
            // When the activity has no reader groups, access is denied without loading the user's
            // group hierarchy.
            if (xpActivity.SelectSingleNode("MARKETINGACTIVITY_READERGROUPS/GROUP") == null)
                return false;
            // A non-empty string from GetHierarchyForUser is an error, and it denies access.
            if (!string.IsNullOrEmpty(new GroupFacade(SessionID, UserID, TenantName, CurrentLanguage).GetHierarchyForUser(UserID, out str_Groups)))
                return false;
            XPathNodeIterator xpIter = new XPathDocument(new StringReader(str_Groups)).CreateNavigator().Select("GROUPCOLLECTION/GROUP/GROUPID");
            while (xpIter.MoveNext())
            {
                // Apostrophes are removed from the group ID so it fits inside the single-quoted
                // XPath literal.
                if (xpActivity.SelectSingleNode("MARKETINGACTIVITY_READERGROUPS/GROUP[GROUPID='" + xpIter.Current.Value.Replace("'", "") + "']") != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The project of a project, deliverable or task (ObjectType PROJECT, DELIVERABLE or TASK) and the
        /// project's type (its PROCESSDEFINITIONID), which names its forms; both null when not found.
        /// </summary>
        public void getProjectID(string ObjectID, string ObjectType, out string ProjectID, out string ProjectType)
        {
            string str_Path = null, str_Output = null, str_Error = null;
            SearchConfiguration objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            XPathNavigator xpProject = null;
            // Both outputs are cleared first, so every early return leaves them null.
            ProjectID = ProjectType = null;
            // A null ObjectType is treated as "", which falls to the default branch and returns.
            switch ((ObjectType ?? "").ToUpper())
            {
                // str_Path is the relative XPath from the found object up to its project: empty
                // for a project, one PROJECT_DELIVERABLE step for a deliverable, and
                // DELIVERABLE_TASK then PROJECT_DELIVERABLE for a task.
                case "PROJECT": str_Path = ""; break;
                case "DELIVERABLE": str_Path = "PROJECT_DELIVERABLE/WORKFLOWPROCESS/"; break;
                case "TASK": str_Path = "DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/"; break;
                default: return;
            }
            StringBuilder sb_Search = new StringBuilder();
            sb_Search.Append(@"<SEARCH><SESSIONINFO SessionID='" + SessionID + "' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + CurrentLanguage + @"'/>
                                <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                <TARGETENTITY>
                                    <FILTERLIST><FILTER><FILTERID>1</FILTERID><EXPRESSION>WORKFLOWPROCESSID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR>
                                        <EXPRESSIONVALUE>" + SecurityElement.Escape(ObjectID) + @"</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE></FILTER></FILTERLIST>
                                    <SELECTLIST><EXPRESSION><FIELDNAME>PROCESSDEFINITIONID</FIELDNAME><ALIAS>PROCESSDEFINITIONID</ALIAS></EXPRESSION></SELECTLIST>");
            // For a task, the PROJECT_DELIVERABLE relationship is nested inside DELIVERABLE_TASK,
            // so the search walks from task to deliverable to project. A deliverable gets it at
            // top level, and a project gets no relationship.
            if (str_Path.StartsWith("DELIVERABLE_TASK"))
                sb_Search.Append("<RELATIONSHIP NAME='DELIVERABLE_TASK'>");
            if (str_Path != "")
                sb_Search.Append("<RELATIONSHIP NAME='PROJECT_DELIVERABLE'><SELECTLIST><EXPRESSION><FIELDNAME>PROCESSDEFINITIONID</FIELDNAME><ALIAS>PROCESSDEFINITIONID</ALIAS></EXPRESSION></SELECTLIST></RELATIONSHIP>");
            if (str_Path.StartsWith("DELIVERABLE_TASK"))
                sb_Search.Append("</RELATIONSHIP>");
            sb_Search.Append("</TARGETENTITY></SEARCH>");
            str_Error = objSearch.GetHierarchialData(sb_Search.ToString(), ref str_Output);
            if (!string.IsNullOrEmpty(str_Error) || string.IsNullOrEmpty(str_Output))
                return;
            // The trailing WORKFLOWPROCESSID/.. selects the element at the end of str_Path that
            // has an ID, which is the project. For a PROJECT it is the object itself.
            xpProject = new XPathDocument(new StringReader(str_Output)).CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/" + str_Path + "WORKFLOWPROCESSID/..");
            if (xpProject == null)
                return;
            // The ID child exists because the node was selected through it.
            ProjectID = xpProject.SelectSingleNode("WORKFLOWPROCESSID").Value;
            // PROCESSDEFINITIONID is optional, so a project without it gives a null type alongside
            // a valid ID.
            ProjectType = xpProject.SelectSingleNode("PROCESSDEFINITIONID") == null ? null : xpProject.SelectSingleNode("PROCESSDEFINITIONID").Value;
        }
        #endregion
    }
}
