/*
 * Turns a deliverable XML into a flat SEARCHOUTPUTXML/ACTIVITYCOLLECTION list of ACTIVITY records,
 * one or more for each WORKFLOWPROCESS found under a SUBFLOWACTIVITY, each carrying HTML table
 * markup for its start and due dates and a duration in days. Each process takes one of three
 * paths, chosen by its workflow subcategory and by how many of its activities are neither start
 * nor end activities. TRACKING processes yield a single record; other processes yield one record
 * per qualifying middle activity; the remaining cases yield one record built from the process
 * information. When a record is taken from an activity node, that node is first rewritten in the
 * loaded document, so its inner XML already holds the new duration and date markup when it is
 * embedded, and the original date XML is saved beforehand as ORGSTARTDATE and ORGDUEDATE. The list
 * is handed back through ReturnXML only when at least one record was written.
 */
using System;
using System.Web.Services;
using Welbeza.Solutions.Facade.CommonFacade;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using Welbeza.Solutions.Facade.PMFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        /// <summary>
        /// Parses DeliverableXML and returns the activity list through ReturnXML. ReturnXML stays
        /// null when no WORKFLOWPROCESS is found or no record is produced. ShowBaseline is compared
        /// case-insensitively with "YES" to decide whether baseline dates are shown beside the
        /// current ones. The return value is ErrXML, which is only ever null here. Any exception,
        /// including malformed XML or non-numeric date parts, is thrown on to the caller.
        /// </summary>
        public string PrepareListXMLForModifyTimLine(string DeliverableXML, string ShowBaseline, out string ReturnXML)
        {
            // Declared null and never reassigned, so a normal return always hands back null.
            string ErrXML = null;
            // Shared across loop iterations. When a task has no WORKFLOWINFORMATION node, this
            // keeps the value from the previous task, and for the first task it stays null.
            string WFSubCategory = null;
            string Str_ActivityName = null;
            string Str_WorkflowProcessID = null;
            string Str_ParentActivityID = null;
            string Str_Duration = null;
            string Str_WorkflowProcessInfoID = null;
            // Set to true only after at least one ACTIVITY has been appended. It decides whether
            // the built list is exposed at all.
            bool HasData = false;
            StringBuilder sb = null;
            XmlDocument objDoc = null;
            XmlNode RootNode = null;
            XmlNode Task = null;
            XmlNode PerformerType = null;
            XmlNode ActivityNode = null;
            XmlNode StartDateNode = null;
            XmlNode DueDateNode = null;
            XmlNode ParActivityNode = null;
            XmlNodeList Tasks = null;
            string Str_ProcessName = null;
            XmlNodeList AllActivities = null;
            PMFacadeClass PMFacadeClsObj = null;
            // Holds the day count for the current record. A result of 0 is raised to 1, so every
            // record shows at least one day.
            Int64 Int64ActualDaysNeeded = 0;
            // Passed by ref to ConvertMinutesToDays on each call. Its value is never read back in
            // this method.
            Int64 Int64ActualRemainderMins = 0;
            // Like aksPROCESSDEFINITIONID below, this is assigned only when the matching node
            // exists. A task without that node therefore reuses the previous task's value, or null
            // for the first task.
            string aksPACKAGEDEFINITIONID = null;
            string aksPROCESSDEFINITIONID = null;
            StringBuilder StartDatesb = null;
            StringBuilder DueDatesb = null;
            DateTime DateTime1;
            DateTime DateTime2;
            string Str_BaseStartDate = null;
            string Str_BaseEndDate = null;
            string Str_StartDate = null;
            string Str_EndDate = null;

            try
            {
                // The out parameter must be assigned before any normal return. Setting it first
                // means every early path yields null unless records are written.
                ReturnXML = null;
                // Built with the facade's session, user, tenant and language. It is used here only
                // for the minutes-to-days conversion.
                PMFacadeClsObj = new PMFacadeClass(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

                objDoc = new XmlDocument();
                // LoadXml throws on input that is not well-formed XML. That exception reaches the
                // catch below and is rethrown to the caller.
                objDoc.LoadXml(DeliverableXML);
                RootNode = objDoc.DocumentElement;

                // Selects every WORKFLOWPROCESS that is a direct child of a SUBFLOWACTIVITY at any
                // depth below the root. Each match becomes one task in the loop.
                Tasks = RootNode.SelectNodes("descendant::SUBFLOWACTIVITY/WORKFLOWPROCESS");
                // With no tasks, sb is never created and HasData stays false, so ReturnXML remains
                // null.
                if (Tasks.Count > 0)
                {
                    sb = new StringBuilder();

                    sb.Append("<SEARCHOUTPUTXML>");
                    sb.Append("<ACTIVITYCOLLECTION>");
                    foreach (XmlNode Task_loopVariable in Tasks)
                    {
                        Task = Task_loopVariable;
                        StartDatesb = new StringBuilder(100);
                        DueDatesb = new StringBuilder(100);

                        // The escaped name fills TASKPROCESSNAME and ACTIVITYNAME in the
                        // string-built records. Str_ProcessName keeps the raw text because it is
                        // later assigned through InnerText, which does its own escaping.
                        Str_ActivityName = ALSolutionCommon.TrimAndReplaceSpecialChars(Task.SelectSingleNode("PROCESSNAME").InnerText);
                        Str_ProcessName = Task.SelectSingleNode("PROCESSNAME").InnerText;
                        Str_WorkflowProcessID = Task.SelectSingleNode("WORKFLOWPROCESSID").InnerText;

                        if (Task.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID") != null)
                            aksPACKAGEDEFINITIONID = Task.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID").InnerText;
                        if (Task.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID") != null)
                            aksPROCESSDEFINITIONID = Task.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").InnerText;

                        // The task's grandparent is the node that holds the SUBFLOWACTIVITY. Its
                        // ACTIVITYID ties each output record to that enclosing activity through
                        // TASKPROCESSPARENTACTIVITYID.
                        ParActivityNode = Task.ParentNode.ParentNode;
                        Str_ParentActivityID = ParActivityNode.SelectSingleNode("ACTIVITYID").InnerText;
                        PerformerType = Task.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION");
                        if (PerformerType != null)
                            WFSubCategory = PerformerType.SelectSingleNode("WORKFLOWSUBCATEGORY").InnerText;

                        // Keeps only middle activities, whose STARTACTIVITY and ENDACTIVITY both
                        // read FALSE in any letter case; "false" and "False" both pass. An
                        // activity that lacks either element is excluded, because its translated
                        // value is an empty string.
                        AllActivities = Task.SelectNodes("PROCESS_ACTIVITY/ACTIVITY[(translate(STARTACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='FALSE') and (translate(ENDACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='FALSE')]");

                        // This throws if WFSubCategory is null, which happens when the first task
                        // has no WORKFLOWINFORMATION node.
                        if (WFSubCategory.ToUpper() == "TRACKING")
                        {
                            // A TRACKING process with middle activities is represented by its
                            // first one only. Any further middle activities are ignored.
                            if (AllActivities.Count > 0)
                            {
                                ActivityNode = AllActivities.Item(0);
                                Str_Duration = ActivityNode.SelectSingleNode("descendant::ACTIVITYINFORMATION/DURATION").InnerText;

                                // Duration in the activity is read as minutes. A non-numeric
                                // DURATION makes Convert.ToInt64 throw.
                                Int64ActualDaysNeeded = PMFacadeClsObj.ConvertMinutesToDays(Convert.ToInt64(Str_Duration), ref Int64ActualRemainderMins);
                                // The floor of 1 means a returned 0 shows as 1 day, while a
                                // returned 3 stays 3.
                                if (Int64ActualDaysNeeded == 0)
                                    Int64ActualDaysNeeded = 1;

                                // Overwriting DURATION in the document is what puts the day count
                                // into the output. The whole ActivityNode inner XML is embedded
                                // into the record further down.
                                ActivityNode.SelectSingleNode("descendant::ACTIVITYINFORMATION/DURATION").InnerText = Int64ActualDaysNeeded.ToString();
                                // The activity is shown under its process's name, because this
                                // node's inner XML is what the record embeds.
                                ActivityNode.SelectSingleNode("ACTIVITYNAME").InnerText = Str_ProcessName;
                                StartDateNode = ActivityNode.SelectSingleNode("STARTDATE");
                                DueDateNode = ActivityNode.SelectSingleNode("DUEDATE");
                                // Note that the baseline due date is read from BASEENDDATE, not
                                // from a BASEDUEDATE element.
                                XmlNode BaseStartDateNode = ActivityNode.SelectSingleNode("BASESTARTDATE");
                                XmlNode BaseDueDateNode = ActivityNode.SelectSingleNode("BASEENDDATE");

                                // Both strings are built from the DAY, MONTH and YEAR children.
                                // They become the visible text in the date cells.
                                Str_StartDate = GetLocalizedDate(StartDateNode.SelectSingleNode("DAY").InnerText, StartDateNode.SelectSingleNode("MONTH").InnerText, StartDateNode.SelectSingleNode("YEAR").InnerText);
                                Str_EndDate = GetLocalizedDate(DueDateNode.SelectSingleNode("DAY").InnerText, DueDateNode.SelectSingleNode("MONTH").InnerText, DueDateNode.SelectSingleNode("YEAR").InnerText);

                                // Baseline rows are added only when both baseline nodes exist and
                                // have children, and ShowBaseline is "YES" in any case.
                                // Short-circuiting means ShowBaseline is read only after the node
                                // checks pass. Otherwise each date cell gets a single-row table.
                                if (BaseStartDateNode != null && BaseDueDateNode != null && BaseStartDateNode.HasChildNodes && BaseDueDateNode.HasChildNodes && ShowBaseline.ToUpper() == "YES")
                                {
                                    Str_BaseStartDate = GetLocalizedDate(BaseStartDateNode.SelectSingleNode("DAY").InnerText, BaseStartDateNode.SelectSingleNode("MONTH").InnerText, BaseStartDateNode.SelectSingleNode("YEAR").InnerText);
                                    Str_BaseEndDate = GetLocalizedDate(BaseDueDateNode.SelectSingleNode("DAY").InnerText, BaseDueDateNode.SelectSingleNode("MONTH").InnerText, BaseDueDateNode.SelectSingleNode("YEAR").InnerText);

                                    // Both dates are rebuilt from their numeric parts for
                                    // comparison. An impossible combination such as month 13 makes
                                    // the DateTime constructor throw.
                                    DateTime1 = new DateTime(Convert.ToInt32(StartDateNode.SelectSingleNode("YEAR").InnerText), Convert.ToInt32(StartDateNode.SelectSingleNode("MONTH").InnerText), Convert.ToInt32(StartDateNode.SelectSingleNode("DAY").InnerText));
                                    DateTime2 = new DateTime(Convert.ToInt32(BaseStartDateNode.SelectSingleNode("YEAR").InnerText), Convert.ToInt32(BaseStartDateNode.SelectSingleNode("MONTH").InnerText), Convert.ToInt32(BaseStartDateNode.SelectSingleNode("DAY").InnerText));

                                    // Only the start dates decide the icon, and the due cell
                                    // follows the same choice. With equal starts the comparison is
                                    // false, so no delay icon is shown; a start one day after the
                                    // baseline start shows it in both cells.
                                    if (DateTime1 > DateTime2)
                                    {
                                        //delayed
                                        StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/ico_Delayed.png\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_StartDate, Str_BaseStartDate);
                                        // The first row shows the current date with a spacer
                                        // image, and the second row, styled gray, shows the
                                        // baseline date with the delay icon.
                                        DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/ico_Delayed.png\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_EndDate, Str_BaseEndDate);
                                    }
                                    else
                                    {
                                        //not delayed
                                        StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_StartDate, Str_BaseStartDate);
                                        // The layout is the same as in the delayed case, but with
                                        // spacer images in both rows, so the columns line up
                                        // without the icon.
                                        DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_EndDate, Str_BaseEndDate);
                                    }
                                }
                                else
                                {
                                    // Without baseline data, each cell is a one-row table with
                                    // only the current date.
                                    StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td>{0}</td></tr></table>", Str_StartDate);
                                    DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td>{0}</td></tr></table>", Str_EndDate);
                                }

                                // This must run before the two assignments below replace the
                                // children of STARTDATE and DUEDATE. Afterwards the original
                                // DAY/MONTH/YEAR XML would be gone from the node.
                                string OrgStartDate = ActivityNode.SelectSingleNode("STARTDATE").InnerXml;
                                string OrgDueDate = ActivityNode.SelectSingleNode("DUEDATE").InnerXml;

                                // Setting InnerXml parses the given string as XML markup. The
                                // tables are written with self-closed img tags and quoted
                                // attributes for that reason.
                                ActivityNode.SelectSingleNode("STARTDATE").InnerXml = Welbeza.ALCommon.TrimAndReplaceSpecialChars(StartDatesb.ToString());
                                ActivityNode.SelectSingleNode("DUEDATE").InnerXml = Welbeza.ALCommon.TrimAndReplaceSpecialChars(DueDatesb.ToString());

                                // Placeholder {4} embeds the rewritten activity's full inner XML,
                                // including its STARTDATE, DUEDATE, DURATION and STATUS.
                                // TASKPROCESSINFOID is fixed at 0 on this path, and the saved
                                // original date XML fills ORGSTARTDATE and ORGDUEDATE.
                                sb.AppendFormat(@"<ACTIVITY>
                                                                    <TASKPROCESSNAME>{0}</TASKPROCESSNAME>
                                                                    <TASKPROCESSID>{1}</TASKPROCESSID>
                                                                    <TASKPROCESSPARENTACTIVITYID>{2}</TASKPROCESSPARENTACTIVITYID>
                                                                    <TASKPROCESSINFOID>0</TASKPROCESSINFOID>
                                                                    <WORKFLOWSUBCATEGORY>{3}</WORKFLOWSUBCATEGORY>
                                                                    <PACKAGEDEFINITIONID>{5}</PACKAGEDEFINITIONID>
                                                                    <PROCESSDEFINITIONID>{6}</PROCESSDEFINITIONID>
                                                                    <ORGSTARTDATE>{7}</ORGSTARTDATE> 
                                                                    <ORGDUEDATE>{8}</ORGDUEDATE> 
                                                                    {4}
                                                                  </ACTIVITY>",
                                    Str_ActivityName.ToString(), Str_WorkflowProcessID.ToString(), Str_ParentActivityID.ToString(), WFSubCategory.ToString(), ActivityNode.InnerXml
                                    , aksPACKAGEDEFINITIONID, aksPROCESSDEFINITIONID, OrgStartDate, OrgDueDate);

                            }
                            else
                            {
                                // A TRACKING process without middle activities takes its duration
                                // and info id from the process information. These nodes must
                                // exist, or the InnerText access throws.
                                Str_Duration = Task.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").InnerText;
                                Str_WorkflowProcessInfoID = Task.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;

                                Int64ActualDaysNeeded = PMFacadeClsObj.ConvertMinutesToDays(Convert.ToInt64(Str_Duration), ref Int64ActualRemainderMins);
                                if (Int64ActualDaysNeeded == 0)
                                    Int64ActualDaysNeeded = 1;

                                // Dates come from the task itself here, not from an activity. The
                                // task nodes are never rewritten on this path, so their inner XML
                                // can fill ORGSTARTDATE and ORGDUEDATE directly.
                                StartDateNode = Task.SelectSingleNode("STARTDATE");
                                DueDateNode = Task.SelectSingleNode("DUEDATE");
                                XmlNode BaseStartDateNode = Task.SelectSingleNode("BASESTARTDATE");
                                XmlNode BaseDueDateNode = Task.SelectSingleNode("BASEENDDATE");

                                Str_StartDate = GetLocalizedDate(StartDateNode.SelectSingleNode("DAY").InnerText, StartDateNode.SelectSingleNode("MONTH").InnerText, StartDateNode.SelectSingleNode("YEAR").InnerText);
                                Str_EndDate = GetLocalizedDate(DueDateNode.SelectSingleNode("DAY").InnerText, DueDateNode.SelectSingleNode("MONTH").InnerText, DueDateNode.SelectSingleNode("YEAR").InnerText);

                                if (BaseStartDateNode != null && BaseDueDateNode != null && BaseStartDateNode.HasChildNodes && BaseDueDateNode.HasChildNodes && ShowBaseline.ToUpper() == "YES")
                                {
                                    // On this path the baseline texts are formatted with GetDate,
                                    // while the current dates above and every other path use
                                    // GetLocalizedDate.
                                    Str_BaseStartDate = GetDate(BaseStartDateNode.SelectSingleNode("DAY").InnerText, BaseStartDateNode.SelectSingleNode("MONTH").InnerText, BaseStartDateNode.SelectSingleNode("YEAR").InnerText);
                                    Str_BaseEndDate = GetDate(BaseDueDateNode.SelectSingleNode("DAY").InnerText, BaseDueDateNode.SelectSingleNode("MONTH").InnerText, BaseDueDateNode.SelectSingleNode("YEAR").InnerText);

                                    DateTime1 = new DateTime(Convert.ToInt32(StartDateNode.SelectSingleNode("YEAR").InnerText), Convert.ToInt32(StartDateNode.SelectSingleNode("MONTH").InnerText), Convert.ToInt32(StartDateNode.SelectSingleNode("DAY").InnerText));
                                    DateTime2 = new DateTime(Convert.ToInt32(BaseStartDateNode.SelectSingleNode("YEAR").InnerText), Convert.ToInt32(BaseStartDateNode.SelectSingleNode("MONTH").InnerText), Convert.ToInt32(BaseStartDateNode.SelectSingleNode("DAY").InnerText));

                                    // The delay decision works as in the activity path: a strictly
                                    // later current start than baseline start marks both cells
                                    // with the delay icon.
                                    if (DateTime1 > DateTime2)
                                    {
                                        //delayed
                                        StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/ico_Delayed.png\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_StartDate, Str_BaseStartDate);
                                        DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/ico_Delayed.png\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_EndDate, Str_BaseEndDate);
                                    }
                                    else
                                    {
                                        //not delayed
                                        StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_StartDate, Str_BaseStartDate);
                                        DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_EndDate, Str_BaseEndDate);
                                    }
                                }
                                else
                                {
                                    // No baseline: a single-row table per date.
                                    StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td>{0}</td></tr></table>", Str_StartDate);
                                    DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td>{0}</td></tr></table>", Str_EndDate);
                                }

                                // Builds a whole ACTIVITY record, because there is no activity
                                // node to embed. ACTIVITYID and ACTIVITYINFORMATIONID are 0,
                                // ACTIVITYNAME repeats the escaped process name, DURATION holds
                                // the day count, and STATUS is copied from the task.
                                sb.AppendFormat(@"<ACTIVITY>
                                                                    <TASKPROCESSNAME>{0}</TASKPROCESSNAME>
                                                                    <TASKPROCESSID>{1}</TASKPROCESSID>                                                                    
                                                                    <TASKPROCESSPARENTACTIVITYID>{2}</TASKPROCESSPARENTACTIVITYID>
                                                                    <WORKFLOWSUBCATEGORY>{3}</WORKFLOWSUBCATEGORY>
                                                                    <TASKPROCESSINFOID>{7}</TASKPROCESSINFOID>
                                                                    <PACKAGEDEFINITIONID>{8}</PACKAGEDEFINITIONID>
                                                                    <PROCESSDEFINITIONID>{9}</PROCESSDEFINITIONID>
                                                                    <ACTIVITYID>0</ACTIVITYID>
                                                                    <ACTIVITYNAME>{0}</ACTIVITYNAME>
                                                                    <STARTDATE>{4}</STARTDATE>
                                                                    <DUEDATE>{5}</DUEDATE>
                                                                    <ORGSTARTDATE>{10}</ORGSTARTDATE> 
                                                                    <ORGDUEDATE>{11}</ORGDUEDATE> 
                                                                    <STATUS>{12}</STATUS>
                                                                    <ACTIVITY_INFORMATION>
								<ACTIVITYINFORMATION>
									<ACTIVITYINFORMATIONID>0</ACTIVITYINFORMATIONID>
									<DURATION>{6}</DURATION>
								</ACTIVITYINFORMATION>
                                                                    </ACTIVITY_INFORMATION>
                                                                  </ACTIVITY>",
                                    Str_ActivityName.ToString(), Str_WorkflowProcessID.ToString(), Str_ParentActivityID.ToString(), WFSubCategory.ToString(),
                                    Welbeza.ALCommon.TrimAndReplaceSpecialChars(StartDatesb.ToString()),
                                    Welbeza.ALCommon.TrimAndReplaceSpecialChars(DueDatesb.ToString()),
                                    Int64ActualDaysNeeded.ToString(), Str_WorkflowProcessInfoID.ToString(), aksPACKAGEDEFINITIONID, aksPROCESSDEFINITIONID,
                                    StartDateNode.InnerXml, DueDateNode.InnerXml, Task.SelectSingleNode("STATUS").InnerText);
                            }
                            // Both TRACKING sub-paths always append exactly one record, so data is
                            // flagged unconditionally.
                            HasData = true;
                        }
                        else if (AllActivities.Count > 0 && (AllActivities.Count != 1 || WFSubCategory.ToUpper() != "DISCUSSION"))
                        {
                            string Str_ActivityStatus = null;

                            foreach (XmlNode Activity_loopVariable in AllActivities)
                            {
                                PerformerType = Activity_loopVariable.SelectSingleNode("ACTIVITY_PERFORMERTYPE");
                                XmlNode DefaultPerformerNode = null;

                                if (PerformerType != null)
                                {
                                    // Matches a PERFORMERTYPE whose TYPE text is exactly
                                    // "DEFAULT". This match is case-sensitive, unlike the FALSE
                                    // test above.
                                    DefaultPerformerNode = PerformerType.SelectSingleNode("PERFORMERTYPE[TYPE/text()='DEFAULT']");
                                }
                                // Activities with a DEFAULT performer type are left out of the
                                // list entirely.
                                if (DefaultPerformerNode == null)
                                {
                                    Str_ActivityStatus = Activity_loopVariable.SelectSingleNode("STATUS").InnerText;
                                    // Only NEW, DRAFT or ACTIVE activities, in any letter case,
                                    // are listed. If none of a task's activities qualify, the task
                                    // adds nothing.
                                    if (Str_ActivityStatus.ToUpper() == "NEW" || Str_ActivityStatus.ToUpper() == "DRAFT" || Str_ActivityStatus.ToUpper() == "ACTIVE")
                                    {
                                        Str_Duration = Activity_loopVariable.SelectSingleNode("descendant::ACTIVITYINFORMATION/DURATION").InnerText;
                                        Str_WorkflowProcessInfoID = Task.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;

                                        Int64ActualDaysNeeded = PMFacadeClsObj.ConvertMinutesToDays(Convert.ToInt64(Str_Duration), ref Int64ActualRemainderMins);
                                        if (Int64ActualDaysNeeded == 0)
                                            Int64ActualDaysNeeded = 1;

                                        // As on the TRACKING path, the day count is written back
                                        // into the activity so that its embedded inner XML carries
                                        // it. ACTIVITYNAME is left unchanged here.
                                        Activity_loopVariable.SelectSingleNode("descendant::ACTIVITYINFORMATION/DURATION").InnerText = Int64ActualDaysNeeded.ToString();
                                        StartDateNode = Activity_loopVariable.SelectSingleNode("STARTDATE");
                                        DueDateNode = Activity_loopVariable.SelectSingleNode("DUEDATE");
                                        XmlNode BaseStartDateNode = Activity_loopVariable.SelectSingleNode("BASESTARTDATE");
                                        XmlNode BaseDueDateNode = Activity_loopVariable.SelectSingleNode("BASEENDDATE");
                                        // Fresh builders for each activity keep one activity's
                                        // date tables from being appended onto the previous one's.
                                        StartDatesb = new StringBuilder(100);
                                        DueDatesb = new StringBuilder(100);

                                        Str_StartDate = GetLocalizedDate(StartDateNode.SelectSingleNode("DAY").InnerText, StartDateNode.SelectSingleNode("MONTH").InnerText, StartDateNode.SelectSingleNode("YEAR").InnerText);
                                        Str_EndDate = GetLocalizedDate(DueDateNode.SelectSingleNode("DAY").InnerText, DueDateNode.SelectSingleNode("MONTH").InnerText, DueDateNode.SelectSingleNode("YEAR").InnerText);

                                        if (BaseStartDateNode != null && BaseDueDateNode != null && BaseStartDateNode.HasChildNodes && BaseDueDateNode.HasChildNodes && ShowBaseline.ToUpper() == "YES")
                                        {
                                            // Baseline and current dates are both localized here,
                                            // and the test below marks delay from the start dates
                                            // only.
                                            Str_BaseStartDate = GetLocalizedDate(BaseStartDateNode.SelectSingleNode("DAY").InnerText, BaseStartDateNode.SelectSingleNode("MONTH").InnerText, BaseStartDateNode.SelectSingleNode("YEAR").InnerText);
                                            Str_BaseEndDate = GetLocalizedDate(BaseDueDateNode.SelectSingleNode("DAY").InnerText, BaseDueDateNode.SelectSingleNode("MONTH").InnerText, BaseDueDateNode.SelectSingleNode("YEAR").InnerText);

                                            DateTime1 = new DateTime(Convert.ToInt32(StartDateNode.SelectSingleNode("YEAR").InnerText), Convert.ToInt32(StartDateNode.SelectSingleNode("MONTH").InnerText), Convert.ToInt32(StartDateNode.SelectSingleNode("DAY").InnerText));
                                            DateTime2 = new DateTime(Convert.ToInt32(BaseStartDateNode.SelectSingleNode("YEAR").InnerText), Convert.ToInt32(BaseStartDateNode.SelectSingleNode("MONTH").InnerText), Convert.ToInt32(BaseStartDateNode.SelectSingleNode("DAY").InnerText));

                                            // Strictly later current start than baseline start
                                            // counts as delayed; equal dates do not.
                                            if (DateTime1 > DateTime2)
                                            {
                                                //delayed
                                                StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/ico_Delayed.png\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_StartDate, Str_BaseStartDate);
                                                DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/ico_Delayed.png\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_EndDate, Str_BaseEndDate);
                                            }
                                            else
                                            {
                                                //not delayed
                                                StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_StartDate, Str_BaseStartDate);
                                                DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_EndDate, Str_BaseEndDate);
                                            }
                                        }
                                        else
                                        {
                                            // No baseline: one-row tables with the current dates.
                                            StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td>{0}</td></tr></table>", Str_StartDate);
                                            DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td>{0}</td></tr></table>", Str_EndDate);
                                        }

                                        // Saved before the next two assignments replace the
                                        // DAY/MONTH/YEAR children with table markup.
                                        string OrgStartDate = Activity_loopVariable.SelectSingleNode("STARTDATE").InnerXml;
                                        string OrgDueDate = Activity_loopVariable.SelectSingleNode("DUEDATE").InnerXml;

                                        Activity_loopVariable.SelectSingleNode("STARTDATE").InnerXml = Welbeza.ALCommon.TrimAndReplaceSpecialChars(StartDatesb.ToString());
                                        Activity_loopVariable.SelectSingleNode("DUEDATE").InnerXml = Welbeza.ALCommon.TrimAndReplaceSpecialChars(DueDatesb.ToString());

                                        // The record matches the TRACKING activity record but has
                                        // no TASKPROCESSINFOID element. {4} embeds this activity's
                                        // rewritten inner XML.
                                        sb.AppendFormat(@"<ACTIVITY>
								        <TASKPROCESSNAME>{0}</TASKPROCESSNAME>
								        <TASKPROCESSID>{1}</TASKPROCESSID>
								        <TASKPROCESSPARENTACTIVITYID>{2}</TASKPROCESSPARENTACTIVITYID>
								        <WORKFLOWSUBCATEGORY>{3}</WORKFLOWSUBCATEGORY>
                                                                                <PACKAGEDEFINITIONID>{5}</PACKAGEDEFINITIONID>
                                                                                <PROCESSDEFINITIONID>{6}</PROCESSDEFINITIONID>
                                                                                <ORGSTARTDATE>{7}</ORGSTARTDATE> 
                                                                                <ORGDUEDATE>{8}</ORGDUEDATE> 
								        {4}
							              </ACTIVITY>",
                                        Str_ActivityName.ToString(), Str_WorkflowProcessID.ToString(), Str_ParentActivityID.ToString(), WFSubCategory.ToString(), Activity_loopVariable.InnerXml, aksPACKAGEDEFINITIONID, aksPROCESSDEFINITIONID, OrgStartDate, OrgDueDate);

                                        // Set per listed activity, so a task whose activities are
                                        // all filtered out leaves HasData unchanged.
                                        HasData = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This fallback covers non-TRACKING processes with no middle
                            // activities, and a DISCUSSION with exactly one. Like the TRACKING
                            // fallback, it builds a synthetic record from the process information
                            // and the task's own dates.
                            Str_Duration = Task.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").InnerText;
                            Str_WorkflowProcessInfoID = Task.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;

                            Int64ActualDaysNeeded = PMFacadeClsObj.ConvertMinutesToDays(Convert.ToInt64(Str_Duration), ref Int64ActualRemainderMins);
                            if (Int64ActualDaysNeeded == 0)
                                Int64ActualDaysNeeded = 1;

                            StartDateNode = Task.SelectSingleNode("STARTDATE");
                            DueDateNode = Task.SelectSingleNode("DUEDATE");
                            XmlNode BaseStartDateNode = Task.SelectSingleNode("BASESTARTDATE");
                            XmlNode BaseDueDateNode = Task.SelectSingleNode("BASEENDDATE");

                            Str_StartDate = GetLocalizedDate(StartDateNode.SelectSingleNode("DAY").InnerText, StartDateNode.SelectSingleNode("MONTH").InnerText, StartDateNode.SelectSingleNode("YEAR").InnerText);
                            Str_EndDate = GetLocalizedDate(DueDateNode.SelectSingleNode("DAY").InnerText, DueDateNode.SelectSingleNode("MONTH").InnerText, DueDateNode.SelectSingleNode("YEAR").InnerText);
                            // New builders are needed because the ones created at the top of the
                            // loop iteration may be reused only once per record.
                            StartDatesb = new StringBuilder(100);
                            DueDatesb = new StringBuilder(100);

                            // The baseline gate is the same as elsewhere; both baseline dates here
                            // go through GetLocalizedDate.
                            if (BaseStartDateNode != null && BaseDueDateNode != null && BaseStartDateNode.HasChildNodes && BaseDueDateNode.HasChildNodes && ShowBaseline.ToUpper() == "YES")
                            {
                                Str_BaseStartDate = GetLocalizedDate(BaseStartDateNode.SelectSingleNode("DAY").InnerText, BaseStartDateNode.SelectSingleNode("MONTH").InnerText, BaseStartDateNode.SelectSingleNode("YEAR").InnerText);
                                Str_BaseEndDate = GetLocalizedDate(BaseDueDateNode.SelectSingleNode("DAY").InnerText, BaseDueDateNode.SelectSingleNode("MONTH").InnerText, BaseDueDateNode.SelectSingleNode("YEAR").InnerText);

                                DateTime1 = new DateTime(Convert.ToInt32(StartDateNode.SelectSingleNode("YEAR").InnerText), Convert.ToInt32(StartDateNode.SelectSingleNode("MONTH").InnerText), Convert.ToInt32(StartDateNode.SelectSingleNode("DAY").InnerText));
                                DateTime2 = new DateTime(Convert.ToInt32(BaseStartDateNode.SelectSingleNode("YEAR").InnerText), Convert.ToInt32(BaseStartDateNode.SelectSingleNode("MONTH").InnerText), Convert.ToInt32(BaseStartDateNode.SelectSingleNode("DAY").InnerText));

                                // Compares only the start dates, and the result picks the icon for
                                // both cells.
                                if (DateTime1 > DateTime2)
                                {
                                    //delayed
                                    StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/ico_Delayed.png\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_StartDate, Str_BaseStartDate);
                                    DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/ico_Delayed.png\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_EndDate, Str_BaseEndDate);
                                }
                                else
                                {
                                    //not delayed
                                    StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_StartDate, Str_BaseStartDate);
                                    DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{0}</td></tr><tr class=\"AGRowTextGray\"><td><img  src=\"../../App_Themes/Default/Images/spacer.gif\" alt=\"\"/></td><td>{1}</td></tr></table>", Str_EndDate, Str_BaseEndDate);
                                }
                            }
                            else
                            {
                                // No baseline: single-row date tables.
                                StartDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td>{0}</td></tr></table>", Str_StartDate);
                                DueDatesb.AppendFormat("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tr class=\"AgRowText\"><td>{0}</td></tr></table>", Str_EndDate);
                            }

                            // Same layout as the TRACKING fallback record. ORGSTARTDATE and
                            // ORGDUEDATE take the task's untouched date XML, and STATUS comes from
                            // the task node, which must exist.
                            sb.AppendFormat(@"<ACTIVITY>
                                                                    <TASKPROCESSNAME>{0}</TASKPROCESSNAME>
                                                                    <TASKPROCESSID>{1}</TASKPROCESSID>
                                                                    <TASKPROCESSPARENTACTIVITYID>{2}</TASKPROCESSPARENTACTIVITYID>
                                                                    <WORKFLOWSUBCATEGORY>{3}</WORKFLOWSUBCATEGORY>
                                                                    <TASKPROCESSINFOID>{7}</TASKPROCESSINFOID>
                                                                    <PACKAGEDEFINITIONID>{8}</PACKAGEDEFINITIONID>
                                                                    <PROCESSDEFINITIONID>{9}</PROCESSDEFINITIONID>
                                                                    <ACTIVITYID>0</ACTIVITYID>
                                                                    <ACTIVITYNAME>{0}</ACTIVITYNAME>
                                                                    <STARTDATE>{4}</STARTDATE>
                                                                    <DUEDATE>{5}</DUEDATE>
                                                                    <ORGSTARTDATE>{10}</ORGSTARTDATE> 
                                                                    <ORGDUEDATE>{11}</ORGDUEDATE> 
                                                                    <STATUS>{12}</STATUS>
                                                                    <ACTIVITY_INFORMATION>
								<ACTIVITYINFORMATION>
									<ACTIVITYINFORMATIONID>0</ACTIVITYINFORMATIONID>
									<DURATION>{6}</DURATION>
								</ACTIVITYINFORMATION>
                                                                    </ACTIVITY_INFORMATION>
                                                                  </ACTIVITY>",
                            Str_ActivityName.ToString(), Str_WorkflowProcessID.ToString(), Str_ParentActivityID.ToString(), WFSubCategory.ToString(),
                            Welbeza.ALCommon.TrimAndReplaceSpecialChars(StartDatesb.ToString()), Welbeza.ALCommon.TrimAndReplaceSpecialChars(DueDatesb.ToString()),
                            Int64ActualDaysNeeded.ToString(), Str_WorkflowProcessInfoID.ToString(), aksPACKAGEDEFINITIONID, aksPROCESSDEFINITIONID,
                            StartDateNode.InnerXml, DueDateNode.InnerXml, Task.SelectSingleNode("STATUS").InnerText);

                            // Always reached on this path, so the task contributes exactly one
                            // record.
                            HasData = true;
                        }
                    }

                    // The closing tags are appended even when no record was written. The HasData
                    // check below keeps that empty list from being returned.
                    sb.Append("</ACTIVITYCOLLECTION>");
                    sb.Append("</SEARCHOUTPUTXML>");
                }
                // Returns the list only if something was appended; otherwise ReturnXML keeps its
                // initial null.
                if (HasData)
                    ReturnXML = sb.ToString();

                return ErrXML;
            }
            catch (Exception Ex)
            {
                // Every failure, from parsing, XPath lookups on missing nodes, number conversion
                // or date construction, ends here and is thrown to the caller, and ReturnXML is
                // not used.
                throw Ex;
            }
        }
    }
}
