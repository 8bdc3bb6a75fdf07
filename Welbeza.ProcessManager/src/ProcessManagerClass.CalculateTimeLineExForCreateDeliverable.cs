/*
 * Computes start and due dates for the activities of a workflow process held as XML and writes
 * them back through UpdateActivityForTimeLine, recursing into subflow processes nested under
 * SUBFLOWACTIVITY. CalculateTimeLine_Ex_ForCreateDeliverable walks a caller-supplied list of
 * ActivityInfo entries. It treats level "1" entries as its own work and hands higher-level entries
 * down to subflows, while appending successor activities to the same list, so the list acts as a
 * growing work queue. Two hashtables, one mapping activity ID to duration and one mapping activity
 * ID to due date, are filled from the XML, updated as activities are scheduled, and finally used
 * by UpdateProcessDurationAndDueDate for the process totals. Get3LevelProcessXML builds nested
 * process XML from two GetHierarchialData requests, and GetCurrentProcess extracts one process
 * from an XML file.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Welbeza.Diagnostic;
using Welbeza.Framework;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
	{
        /// <summary>
        /// Fetches a process through GetHierarchialData, then fetches, in one second request, the
        /// processes its subflow activities point to. Each fetched process is spliced into the
        /// first result in place of the nested WORKFLOWPROCESS it matches. With a non-empty
        /// ActivityInfoList the subflow IDs come from level "1" entries; otherwise every subflow
        /// under the process's activities is used. Returns the GetHierarchialData result, where
        /// empty or null means success. str_ProcessXML receives the merged XML whenever the first
        /// request succeeds, even if the second one returns an error.
        /// </summary>
        private string Get3LevelProcessXML(string str_ProcessID, List<ActivityInfo> ActivityInfoList, out string str_ProcessXML)
        {
            string returnXML = null;
            OMInterface omInterface = null;
            string reqParamXMLStrForGetProcess = null;
            string str_Lev1OutXml = null;
            string str_Lev2OutXml = null;
            string str_Lev2WorkflowIDs = null;
            string str_ParentActivityID = null;
            XElement inputDoc = null;
            XElement outputDoc = null;
            XElement parentActivity = null;

            // The same OMInterface instance serves both requests below.
            omInterface = new OMInterface(UserID, CurrentLanguage, TenantName);
            // The out value stays null unless the first request returns usable XML.
            str_ProcessXML = null;
            reqParamXMLStrForGetProcess = PrepareXMLForTimeLineGetProcess(str_ProcessID);
            returnXML = omInterface.GetHierarchialData(reqParamXMLStrForGetProcess, ref str_Lev1OutXml);

            // An empty return value signals success from GetHierarchialData; the data itself
            // arrives through the ref argument.
            if (string.IsNullOrEmpty(returnXML) == true && string.IsNullOrEmpty(str_Lev1OutXml) == false)
            {
                inputDoc = XElement.Load(XmlReader.Create(new StringReader(str_Lev1OutXml)));

                if (ActivityInfoList != null && ActivityInfoList.Count > 0)
                {
                    for (int i = 0; i < ActivityInfoList.Count; i++)
                    {
                        if (ActivityInfoList[i].LevelID == "1")
                        {
                            // Looks up this level-1 entry's activity among the process's own
                            // activities; only an activity carrying a SUBFLOWACTIVITY supplies a
                            // subflow process ID.
                            XElement tempActElem = inputDoc.Element("WORKFLOWPROCESS").Element("PROCESS_ACTIVITY").XPathSelectElement("ACTIVITY[ACTIVITYID=" + ActivityInfoList[i].ActivityID + "]");
                            
                            if (tempActElem != null )
                            {
                                XElement tempSubActivityElem = tempActElem.Element("SUBFLOWACTIVITY");

                                if(tempSubActivityElem != null)
                                {
                                    parentActivity = tempSubActivityElem.Element("WORKFLOWPROCESS").Element("WORKFLOWPROCESSID");
                                }                              
                            }

                            if (parentActivity != null)
                            {
                                // IDs accumulate with a trailing comma, e.g. 10 then 12 gives
                                // "10,12,".
                                str_ParentActivityID = str_ParentActivityID + parentActivity.Value + ",";
                            }
                        }
                    }
                }
                else
                {
                    IEnumerable<XElement> activities = inputDoc.XPathSelectElements("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");

                    foreach (XElement element in activities)
                    {
                        // Same comma-terminated accumulation as above, but over every subflow
                        // process in the first response.
                        str_ParentActivityID = str_ParentActivityID + element.Value + ",";
                    }
                }

                if (!string.IsNullOrEmpty(str_ParentActivityID))
                {
                    // Drops the trailing comma and wraps the list, so "10,12," becomes "(10,12)"
                    // for PrepareXMLForTimeLineGetProcess2Level; with no subflow IDs no second
                    // request is made.
                    str_ParentActivityID = "(" + str_ParentActivityID.Remove(str_ParentActivityID.Length - 1) + ")";
                    reqParamXMLStrForGetProcess = PrepareXMLForTimeLineGetProcess2Level(str_ParentActivityID);
                    returnXML = omInterface.GetHierarchialData(reqParamXMLStrForGetProcess, ref str_Lev2OutXml);

                    if (string.IsNullOrEmpty(returnXML) == true && string.IsNullOrEmpty(str_Lev2OutXml) == false)
                    {

                        outputDoc = XElement.Load(XmlReader.Create(new StringReader(str_Lev2OutXml)));

                        // Each top-level WORKFLOWPROCESS in the second response is one fetched
                        // subflow process.
                        IEnumerable<XElement> Processelements = outputDoc.XPathSelectElements("WORKFLOWPROCESS");

                        foreach (XElement element in Processelements)
                        {
                            str_Lev2WorkflowIDs = element.Element("WORKFLOWPROCESSID").Value;

                            // Locates where that subflow sits in the first response by its
                            // WORKFLOWPROCESSID.
                            XElement elem = inputDoc.Element("WORKFLOWPROCESS").Element("PROCESS_ACTIVITY").XPathSelectElement("ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS[WORKFLOWPROCESSID=" + str_Lev2WorkflowIDs + "]");

                            if (elem != null)
                            {
                                // Steps up to the enclosing SUBFLOWACTIVITY and replaces its whole
                                // content with the fetched process, discarding the shallower copy
                                // from the first response; a fetched process with no match in the
                                // first response is ignored.
                                elem = elem.Parent;
                                elem.RemoveNodes();
                                elem.Add(element);
                            }
                        }
                    }
                }

                str_ProcessXML = inputDoc.ToString();
            }

            return returnXML;
        }

        /// <summary>
        /// Loads the XML file at str_FilePath and returns the first WORKFLOWPROCESS in document
        /// order, at any depth, whose WORKFLOWPROCESSID equals str_ProcessID, wrapped in a
        /// WORKFLOWPROCESSCOLLECTION element. Returns null when the path is empty, the file does
        /// not exist or no process matches; a file that is not well-formed XML makes XDocument.Load
        /// throw.
        /// </summary>
        private string GetCurrentProcess(string str_FilePath, string str_ProcessID)
        {
            XDocument sourceDocument = null;
            XElement currentProcess = null;
            string str_CurrentProcess = null;

            if (!string.IsNullOrEmpty(str_FilePath) && File.Exists(str_FilePath))
            {

                sourceDocument = XDocument.Load(str_FilePath);
                currentProcess = sourceDocument.XPathSelectElement("descendant::WORKFLOWPROCESS[WORKFLOWPROCESSID= '" + str_ProcessID + "']");

                if (currentProcess != null)
                {
                    str_CurrentProcess = "<WORKFLOWPROCESSCOLLECTION>" + currentProcess.ToString() + "</WORKFLOWPROCESSCOLLECTION>";
                }

            }

            return str_CurrentProcess;
        }

        /// <summary>
        /// Name : CalculateTimeLine_Ex_ForCreateDeliverable
        /// Purpose : This function calculates activity dates and corresponding process dates in Create Deliverable scenario
        /// Parameters : XMLNavigator, ActivityInfoArrayList
        /// Return Value : String(NULL - Success, NOT NULL - Failure)
        /// </summary>
        public string CalculateTimeLine_Ex_ForCreateDeliverable(string ProcessID, DateTime ProcessStartDate, List<ActivityInfo> ActivityInfoList, XPathNavigator ProcessNav, out string ReturnXML, out string TotalProcessDuration, out DateTime UpdatedProcessDueDate)
        {
            // The out parameters double as the channel for subflow results: each recursive call
            // below overwrites ReturnXML, TotalProcessDuration and UpdatedProcessDueDate, and this
            // level reads the last two as the subflow activity's duration and due date before
            // computing its own totals at the end.
            string ReturnXMLLocal = null;
            XPathNavigator ActivityNav = null;
            XPathNavigator ProcessNav2Level = null;
            XPathNavigator InformationNav = null;
            XPathNavigator tempNav = null;
            XPathNodeIterator ItrNav = null;
            string XPath = null;
            string Subflowid = null;
            string ProcessInformationID = null;
            string ActivityInformationID = null;
            string SubFlowInformationID = null;
            string ParentActivityID = null;

            // Every call, recursive ones included, treats level "1" entries as activities of its
            // own process; sub-entries handed to a recursive call pass through ChangeActivityLevel
            // first.
            string LevelID = "1";
            string Taskid = null;
            string Status = null;
            // Incremented once per level-1 entry met in the list, whether or not that entry is
            // then scheduled, and used as the level string for its sub-entries: the first level-1
            // entry looks for level "2", the second for "3", and so on.
            int increaseLevelId = 1;
            int temp_Day = 0;
            int temp_Month = 0;
            int temp_Year = 0;
            ActivityInfo ActivityInfo = null;
            ActivityInfo ActivityInfo2 = null;

            List<ActivityInfo> SubFlowActivityInfoList = null;
            List<ActivityInfo> ActivityInfoList2 = null;

            // Activity ID to DURATION text, only for activities that are neither start nor end
            // activities.
            Hashtable ActInfDurationHash = null;
            // Activity ID to DateTime for every activity except end activities; completed or
            // cancelled ones store their actual end date when it is set.
            Hashtable ActDueDateHash = null;
            DateTime tmpDate1, tmpDate2;
            List<ActivityTLStatus> ActivityTLList = null;
            ActivityTLStatus ActivityTLFlagObj = null;
            Boolean StartActLocked = false;
            Boolean LoadFlowLocked = false;
            Boolean SubFlowActivityCancelledOrCompletedStatus = false;
            Boolean GetMaxDueDateFromPredecessors_Called = false;

            TimeLineStatus TLStatus;
            ALError ALErrorObj = null;
            StringBuilder ErrInputData = null;

            try
            {
                ReturnXML = null;
                TotalProcessDuration = null;
                // Defaults returned until a calculation assigns the out values; the catch block
                // restores the same defaults.
                UpdatedProcessDueDate = System.DateTime.Today;
                DateTime tmpEndActivityDueDate = System.DateTime.Today;
                tmpDate1 = System.DateTime.Today;
                new OMInterface(UserID, CurrentLanguage, TenantName);
                ActInfDurationHash = new Hashtable();
                ActDueDateHash = new Hashtable();

                if (ActivityInfoList != null && ActivityInfoList.Count > 0)
                {
                    ActivityTLList = new List<ActivityTLStatus>();
                    // Per-activity TimeLineStatus list, extended below whenever a successor is
                    // queued.
                    ActivityTLList = SyncActivityTimeLineStatusList(ActivityInfoList, LevelID);
                    // Repositions the navigator from the caller's node onto the WORKFLOWPROCESS
                    // whose WORKFLOWPROCESSID text equals ProcessID, searching all descendants, so
                    // the relative paths below resolve against that process.
                    ProcessNav = ProcessNav.SelectSingleNode("descendant::WORKFLOWPROCESSID[text()= '" + ProcessID + "']");
                    ProcessNav.MoveToParent();

                    if (ProcessNav != null)
                    {
                        // DateTime(1,1,1) is the sentinel for no start date supplied; the
                        // recursive calls below pass it to make a subflow take its own stored
                        // STARTDATE. If STARTDATE is absent or empty, the sentinel remains the
                        // start date.
                        if (ProcessStartDate.Equals(new System.DateTime(1, 1, 1)))
                        {
                            if (ProcessNav.SelectSingleNode("STARTDATE") != null && ProcessNav.SelectSingleNode("STARTDATE").HasChildren)
                            {
                                // Date parts are read as text and parsed with Convert.ToInt32; a
                                // non-numeric part or an impossible date throws and ends in the
                                // catch block as error XML.
                                temp_Day = Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/DAY").Value);
                                temp_Month = Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/MONTH").Value);
                                temp_Year = Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/YEAR").Value);
                                ProcessStartDate = new System.DateTime(temp_Year, temp_Month, temp_Day);
                            }
                        }

                        if (ProcessNav.SelectSingleNode("DUEDATE") != null && ProcessNav.SelectSingleNode("DUEDATE").HasChildren)
                        {
                            temp_Day = Convert.ToInt32(ProcessNav.SelectSingleNode("DUEDATE/DAY").Value);
                            temp_Month = Convert.ToInt32(ProcessNav.SelectSingleNode("DUEDATE/MONTH").Value);
                            temp_Year = Convert.ToInt32(ProcessNav.SelectSingleNode("DUEDATE/YEAR").Value);
                            tmpEndActivityDueDate = new System.DateTime(temp_Year, temp_Month, temp_Day);
                        }
                    }
                    // With exactly two activities the work goes to
                    // UpdateProcessWithOnlyStartAndEndActivity, and its result is returned at once
                    // without the hashtables or the activity list being used.
                    if (ProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY").Count == 2)
                    {
                        ReturnXMLLocal = UpdateProcessWithOnlyStartAndEndActivity(ProcessNav, ProcessStartDate, out TotalProcessDuration, out UpdatedProcessDueDate);
                        return ReturnXMLLocal;
                    }

                    ItrNav = ProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() = 'False' and ENDACTIVITY/text() = 'False']");

                    // Fill activity duration hashtable
                    while (ItrNav.MoveNext())
                    {
                        ActivityNav = ItrNav.Current;
                        // Hashtable.Add throws on a repeated key, so duplicate ACTIVITYID values
                        // in the XML end in the catch block.
                        ActInfDurationHash.Add(ActivityNav.SelectSingleNode("ACTIVITYID").Value, ActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value);
                    }

                    ItrNav = ProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='False']");

                    //Fill activity duedate hashtable
                    while (ItrNav.MoveNext())
                    {
                        ActivityNav = ItrNav.Current;

                        // The dates stored here are what GetMaxDueDateFromPredecessors later
                        // receives for predecessors, so a finished activity contributes its actual
                        // end date when one is recorded and its planned due date otherwise.
                        if (ActivityNav.SelectSingleNode("STATUS").Value.ToUpper() == "COMPLETED" || ActivityNav.SelectSingleNode("STATUS").Value.ToUpper() == "CANCELLED")
                        {
                            if (!string.IsNullOrEmpty(ActivityNav.SelectSingleNode("ACTUALENDDATE").InnerXml))
                            {
                                temp_Day = Convert.ToInt32(ActivityNav.SelectSingleNode("ACTUALENDDATE/DAY").Value);
                                temp_Month = Convert.ToInt32(ActivityNav.SelectSingleNode("ACTUALENDDATE/MONTH").Value);
                                temp_Year = Convert.ToInt32(ActivityNav.SelectSingleNode("ACTUALENDDATE/YEAR").Value);
                                tmpDate2 = new DateTime(temp_Year, temp_Month, temp_Day);
                            }
                            else
                            {
                                temp_Day = Convert.ToInt32(ActivityNav.SelectSingleNode("DUEDATE/DAY").Value);
                                temp_Month = Convert.ToInt32(ActivityNav.SelectSingleNode("DUEDATE/MONTH").Value);
                                temp_Year = Convert.ToInt32(ActivityNav.SelectSingleNode("DUEDATE/YEAR").Value);
                                tmpDate2 = new DateTime(temp_Year, temp_Month, temp_Day);
                            }
                        }
                        else
                        {
                            temp_Day = Convert.ToInt32(ActivityNav.SelectSingleNode("DUEDATE/DAY").Value);
                            temp_Month = Convert.ToInt32(ActivityNav.SelectSingleNode("DUEDATE/MONTH").Value);
                            temp_Year = Convert.ToInt32(ActivityNav.SelectSingleNode("DUEDATE/YEAR").Value);
                            tmpDate2 = new DateTime(temp_Year, temp_Month, temp_Day);
                        }
                        ActDueDateHash.Add(ActivityNav.SelectSingleNode("ACTIVITYID").Value, tmpDate2);
                    }

                    // The process information ID is needed by UpdateProcessDurationAndDueDate at
                    // the end; STARTDATELOCKED is read with "0" as unlocked and any other value as
                    // locked.
                    InformationNav = ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                    if (InformationNav != null)
                    {
                        ProcessInformationID = InformationNav.SelectSingleNode("WORKFLOWPROCESSINFOID").Value;
                        LoadFlowLocked = InformationNav.SelectSingleNode("STARTDATELOCKED").Value == "0" ? false : true;
                    }

                    // Count is re-read on each pass because the loop both removes sub-entries and
                    // appends successor entries; appended level-1 entries are processed later in
                    // the same loop, which walks the process forward along its transitions.
                    for (int count = 0; count < ActivityInfoList.Count; count++)
                    {
                        if (ActivityInfoList[count].LevelID == LevelID)
                        {
                            increaseLevelId = increaseLevelId + 1;
                            // Only an activity for which CheckActivityTimeLineStatus returns true
                            // is scheduled in this pass.
                            GetMaxDueDateFromPredecessors_Called = CheckActivityTimeLineStatus(ProcessNav, ActivityTLList, ActivityInfoList[count].ActivityID);

                            if (GetMaxDueDateFromPredecessors_Called)
                            {
                                // These sub-entries are passed, re-levelled, to the recursive call
                                // for this activity's subflow.
                                SubFlowActivityInfoList = GetActivityInfoList(ActivityInfoList, increaseLevelId.ToString());

                                if (SubFlowActivityInfoList.Count > 0)
                                {
                                    ActivityInfoList2 = new List<ActivityInfo>();
                                    ActivityInfoList2 = ChangeActivityLevel(SubFlowActivityInfoList);

                                    for (int copyCount = 0; copyCount < ActivityInfoList2.Count; copyCount++)
                                    {
                                        ActivityInfo2 = new ActivityInfo(ActivityInfoList2[copyCount].ActivityID, increaseLevelId.ToString());
                                        // Removes each sub-entry from the shared list once it has
                                        // been copied for the recursive call. IndexOf relies on
                                        // ActivityInfo equality to find the freshly built object;
                                        // if nothing matches it returns -1, RemoveAt throws and
                                        // the catch block returns error XML.
                                        int delItem = ActivityInfoList.IndexOf(ActivityInfo2);
                                        ActivityInfoList.RemoveAt(delItem);
                                    }
                                }
                                else
                                {
                                    // With no sub-entries the recursive call receives null and
                                    // takes the NewCalculateTimeLine_ForCreateDeliverable path for
                                    // the whole subflow.
                                    ActivityInfoList2 = null;
                                }

                                // Finds this entry's activity node in the current process; an ID
                                // with no node is passed over without any update.
                                XPath = "PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ActivityInfoList[count].ActivityID + "']";
                                ActivityNav = ProcessNav.SelectSingleNode(XPath);
                                // Reset per activity: the first flag now records whether an
                                // explicit start date was supplied, and the second whether the
                                // subflow was rescheduled from a computed start.
                                GetMaxDueDateFromPredecessors_Called = false;
                                SubFlowActivityCancelledOrCompletedStatus = false;

                                if (ActivityNav != null)
                                {
                                    ActivityTLFlagObj = GetActivityStatusObject(ActivityTLList, ActivityInfoList[count].ActivityID);
                                    Status = ActivityNav.SelectSingleNode("STATUS").Value;

                                    #region SubflowActivity

                                    XPath = "SUBFLOWACTIVITY/WORKFLOWPROCESS";
                                    ProcessNav2Level = ActivityNav.SelectSingleNode(XPath);
                                    // Any value other than "0" marks the activity's start date as
                                    // locked.
                                    StartActLocked = ActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0" ? false : true;

                                    if (ProcessNav2Level != null)
                                    {
                                        Subflowid = ProcessNav2Level.SelectSingleNode("WORKFLOWPROCESSID").Value;
                                        // Takes the first WORKFLOWPROCESSINFOID anywhere under the
                                        // subflow, later passed to UpdateActivityForTimeLine.
                                        SubFlowInformationID = ProcessNav2Level.SelectSingleNode("descendant::WORKFLOWPROCESSINFOID").Value;
                                        tmpDate2 = ProcessStartDate;

                                        // Without an explicit start date on the entry, the start
                                        // comes from GetMaxDueDateFromPredecessors, computed over
                                        // ActDueDateHash, which also returns the ID of the
                                        // predecessor it used.
                                        if (ActivityInfoList[count].StartDate.Equals(new System.DateTime(1, 1, 1)))
                                        {
                                            GetMaxDueDateFromPredecessors(ProcessNav, ActDueDateHash, ActivityInfoList[count].ActivityID, out tmpDate2, out ParentActivityID);
                                        }
                                        else
                                        {
                                            tmpDate2 = ActivityInfoList[count].StartDate;
                                            ParentActivityID = null;
                                            GetMaxDueDateFromPredecessors_Called = true;
                                        }

                                        if (ParentActivityID != null)
                                        {
                                            tempNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ParentActivityID + "']");
                                            // When that predecessor is an ordinary activity
                                            // (neither start nor end), two days are converted to
                                            // minutes and GetDueDate applies them to the
                                            // predecessor-based date; a start-activity predecessor
                                            // adds no gap.
                                            if (tempNav.SelectSingleNode("STARTACTIVITY").Value.ToUpper() == "FALSE" && tempNav.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "FALSE")
                                            {
                                                long TmpDays = this.ConvertDaysToMinutes(2);
                                                tmpDate1 = tmpDate2;
                                                GetDueDate(tmpDate1, TmpDays.ToString(), out tmpDate2);
                                            }
                                        }
                                        else if (!GetMaxDueDateFromPredecessors_Called)
                                        {
                                            // No predecessor and no explicit start, so the subflow
                                            // starts on the process start date.
                                            tmpDate2 = ProcessStartDate;
                                        }

                                        // The subflow activity's stored STARTDATE, used in the
                                        // locked comparison and as the start whenever the subflow
                                        // is recalculated from its own dates.
                                        temp_Day = Convert.ToInt32(ActivityNav.SelectSingleNode("STARTDATE/DAY").Value);
                                        temp_Month = Convert.ToInt32(ActivityNav.SelectSingleNode("STARTDATE/MONTH").Value);
                                        temp_Year = Convert.ToInt32(ActivityNav.SelectSingleNode("STARTDATE/YEAR").Value);
                                        tmpDate1 = new DateTime(temp_Year, temp_Month, temp_Day);

                                        // Three cases decide the recalculation. If the start is
                                        // locked and the computed start is no later than the
                                        // stored one, the subflow keeps its own dates and the
                                        // activity keeps its stored start. Status NEW or DRAFT
                                        // reschedules the subflow from the computed start. Any
                                        // other status behaves like the locked case. Example:
                                        // locked, stored 10th, computed 8th gives start 10th;
                                        // locked, stored 10th, computed 12th, status NEW gives
                                        // 12th.
                                        if (StartActLocked == true && tmpDate2 <= tmpDate1)
                                        {
                                            tmpDate2 = new DateTime(1, 1, 1);
                                            ReturnXMLLocal = CalculateTimeLine_Ex_ForCreateDeliverable(Subflowid, tmpDate2, ActivityInfoList2, ProcessNav2Level, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
                                            tmpDate2 = tmpDate1;
                                        }
                                        else if (Status.ToUpper() == "NEW" || Status.ToUpper() == "DRAFT")
                                        {
                                            ReturnXMLLocal = CalculateTimeLine_Ex_ForCreateDeliverable(Subflowid, tmpDate2, ActivityInfoList2, ProcessNav2Level, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
                                            // This flag reaches UpdateActivityForTimeLine and is
                                            // true only when the subflow was rescheduled from the
                                            // computed start.
                                            SubFlowActivityCancelledOrCompletedStatus = true;
                                        }
                                        else
                                        {
                                            tmpDate2 = new DateTime(1, 1, 1);
                                            ReturnXMLLocal = CalculateTimeLine_Ex_ForCreateDeliverable(Subflowid, tmpDate2, ActivityInfoList2, ProcessNav2Level, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
                                            tmpDate2 = tmpDate1;
                                        }

                                        // An error from the subflow stops this level too and is
                                        // returned unchanged.
                                        if (ReturnXMLLocal != null)
                                        {
                                            return ReturnXMLLocal;
                                        }

                                        if (ReturnXMLLocal == null)
                                        {
                                            XPath = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION";
                                            ProcessNav2Level = ActivityNav.SelectSingleNode(XPath);

                                            if (ProcessNav2Level != null)
                                            {
                                                ActivityInformationID = ProcessNav2Level.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
                                            }

                                            // Completed or cancelled subflow activities are not
                                            // rewritten, but their subflow totals still feed the
                                            // hashtables below.
                                            if (Status.ToUpper() != "COMPLETED" && Status.ToUpper() != "CANCELLED")
                                            {
                                                // The start is the chosen date, while due date and
                                                // duration are those the recursive call just left in
                                                // UpdatedProcessDueDate and TotalProcessDuration.
                                                ReturnXMLLocal = UpdateActivityForTimeLine(ActivityInfoList[count].ActivityID, tmpDate2, UpdatedProcessDueDate, ActivityInformationID, TotalProcessDuration, SubFlowInformationID, SubFlowActivityCancelledOrCompletedStatus, Status);

                                                if (ReturnXMLLocal != null)
                                                {
                                                    return ReturnXMLLocal;
                                                }
                                            }

                                            // Only existing keys are overwritten, so activities
                                            // absent from either table never gain an entry here.
                                            if (ActInfDurationHash.ContainsKey(ActivityInfoList[count].ActivityID))
                                            {
                                                ActInfDurationHash[ActivityInfoList[count].ActivityID] = TotalProcessDuration;
                                            }

                                            if (ActDueDateHash.ContainsKey(ActivityInfoList[count].ActivityID))
                                            {
                                                ActDueDateHash[ActivityInfoList[count].ActivityID] = UpdatedProcessDueDate;
                                            }

                                            // Marks this activity as handled in the status object
                                            // obtained from GetActivityStatusObject.
                                            ActivityTLFlagObj.Status = TimeLineStatus.YES;

                                            // Queues each direct successor reached by a
                                            // PROCESS_TRANSITION from this activity.
                                            XPath = "PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + ActivityInfoList[count].ActivityID + "']/TOACTIVITY/ACTIVITY";
                                            ItrNav = ProcessNav.Select(XPath);

                                            while (ItrNav.MoveNext())
                                            {
                                                ActivityNav = ItrNav.Current;
                                                Taskid = ActivityNav.SelectSingleNode("ACTIVITYID").Value;

                                                ActivityInfo = GetActivtiyInfoObj(ActivityInfoList, Taskid);

                                                if (null != ActivityInfo)
                                                {
                                                    TLStatus = GetTimeLineStatus(ActivityTLList, ActivityInfo.ActivityID);

                                                    // A successor already in the list is queued again
                                                    // only if its timeline is already marked YES, with a
                                                    // fresh NO status so the loop handles it once more;
                                                    // otherwise its existing entry is left as it is.
                                                    if (TLStatus == TimeLineStatus.YES)
                                                    {
                                                        ActivityInfo = new ActivityInfo(Taskid, LevelID);
                                                        ActivityInfoList.Add(ActivityInfo);
                                                        ActivityTLFlagObj = new ActivityTLStatus(Taskid, TimeLineStatus.NO);
                                                        ActivityTLList.Add(ActivityTLFlagObj);
                                                    }
                                                }
                                                else
                                                {
                                                    // A successor not yet in the list is appended at
                                                    // level "1" with status NO, so this loop reaches it
                                                    // later.
                                                    ActivityInfo = new ActivityInfo(Taskid, LevelID);
                                                    ActivityInfoList.Add(ActivityInfo);
                                                    ActivityTLFlagObj = new ActivityTLStatus(Taskid, TimeLineStatus.NO);
                                                    ActivityTLList.Add(ActivityTLFlagObj);
                                                }
                                            }
                                        }
                                    }
                                    #endregion

                                    #region ENDACTIVITY

                                    else if (ActivityNav.SelectSingleNode("ENDACTIVITY") != null && ActivityNav.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "TRUE")
                                    {
                                        // End-activity branch: an activity without a subflow is
                                        // handled only when ENDACTIVITY is "TRUE", and other plain
                                        // activities get no update inside this loop.
                                        Status = ActivityNav.SelectSingleNode("STATUS").Value;

                                        if (Status.ToUpper() != "COMPLETED" && Status.ToUpper() != "CANCELLED")
                                        {
                                            ActivityTLFlagObj.Status = TimeLineStatus.YES;
                                            XPath = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID";
                                            ProcessNav2Level = ActivityNav.SelectSingleNode(XPath);

                                            if (ProcessNav2Level != null)
                                            {
                                                ActivityInformationID = ProcessNav2Level.Value;
                                            }

                                            // The end activity starts and falls due on the date
                                            // returned by GetMaxDueDateFromPredecessors.
                                            GetMaxDueDateFromPredecessors(ProcessNav, ActDueDateHash, ActivityInfoList[count].ActivityID, out tmpDate2, out ParentActivityID);

                                            if (ParentActivityID != null)
                                            {
                                                tempNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ParentActivityID + "']");
                                                // If that predecessor is completed or cancelled, its
                                                // planned DUEDATE replaces the hashtable-based date,
                                                // which for such activities can be the actual end
                                                // date.
                                                if (tempNav.SelectSingleNode("STATUS").Value.ToUpper() == "COMPLETED" || tempNav.SelectSingleNode("STATUS").Value.ToUpper() == "CANCELLED")
                                                {
                                                    tmpDate2 = new System.DateTime(System.Convert.ToInt32(tempNav.SelectSingleNode("DUEDATE/YEAR").Value),
                                                                                   System.Convert.ToInt32(tempNav.SelectSingleNode("DUEDATE/MONTH").Value),
                                                                                   System.Convert.ToInt32(tempNav.SelectSingleNode("DUEDATE/DAY").Value));
                                                }
                                            }

                                            // The start and due date are the same day, the
                                            // duration is "0", and no subflow information is
                                            // passed.
                                            ReturnXMLLocal = UpdateActivityForTimeLine(ActivityInfoList[count].ActivityID, tmpDate2, tmpDate2, ActivityInformationID, "0", null, false, ActivityNav.SelectSingleNode("STATUS").Value);

                                            if (ReturnXMLLocal != null)
                                            {
                                                return ReturnXMLLocal;
                                            }

                                            if (ActDueDateHash.ContainsKey(ActivityInfoList[count].ActivityID))
                                            {
                                                // Keeps the due-date table in step so the totals
                                                // below see the end activity's new date.
                                                ActDueDateHash[ActivityInfoList[count].ActivityID] = tmpDate2;
                                            }
                                        }
                                    }

                                    #endregion
                                }
                            }
                        }  //End of if level ID
                    } //End of for loop 

                    // After the loop, UpdateDependantActivities receives the status list and both
                    // hashtables by reference, so whatever it changes or replaces is what the
                    // totals calculation uses next.
                    UpdateDependantActivities(ProcessNav, null, ref ActivityTLList, ref ActDueDateHash, ref ActInfDurationHash);
                    // Computes this process's total duration and due date from the hashtables into
                    // the out values; a recursive caller reads these as its subflow activity's
                    // duration and due date.
                    ReturnXMLLocal = UpdateProcessDurationAndDueDate(ProcessID, ProcessInformationID, ActInfDurationHash, ActDueDateHash, out TotalProcessDuration, out UpdatedProcessDueDate);
                    if (ReturnXMLLocal != null)
                    {
                        return ReturnXMLLocal;
                    }
                }
                else
                {
                    // With no activity list, NewCalculateTimeLine_ForCreateDeliverable computes
                    // the whole process from ProcessNav exactly as received, without the
                    // repositioning done in the other branch.
                    ReturnXMLLocal = NewCalculateTimeLine_ForCreateDeliverable(ProcessID, ProcessStartDate, ProcessNav, out TotalProcessDuration, out UpdatedProcessDueDate);
                    if (ReturnXMLLocal != null)
                    {
                        return ReturnXMLLocal;
                    }
                }

                // Null here means success.
                return ReturnXMLLocal;
            }
            catch (Exception ex)
            {
                // Any exception, including parse errors and a missing node dereferenced through
                // SelectSingleNode, becomes a serialized ALError that is logged for the tenant and
                // returned, with the out values reset to their defaults.
                ErrInputData = new StringBuilder(10);
                ErrInputData.Append("ProcessID = " + ProcessID);
                ALErrorObj = new ALError(ErrorCodes.PMGR_GENERIC_EXCEPTION_OCCURED, "Exception in CalculateTimeLine_Ex_ForCreateDeliverable().", ErrorObjectType.Entity, "Entity", ErrorType.ApplicationError, ex, ErrInputData.ToString());
                ReturnXMLLocal = ALErrorObj.Serialize();
                ExceptionTracing.LogError(TenantName, ReturnXMLLocal);
                ReturnXML = null;
                TotalProcessDuration = null;
                UpdatedProcessDueDate = System.DateTime.Today;
                return ReturnXMLLocal;
            }
        } //End of function
    }
}
