/*
 * Recalculates and saves the schedule of one workflow process instance. It loads the process XML
 * through GetCurrentProcess using str_FilePath, or through OMInterface.GetHierarchialData when
 * that yields nothing usable, then walks breadth-first from the ACTIVITY flagged STARTACTIVITY
 * along its TRANSITION nodes. Each reachable activity gets a start and due date from a chosen
 * predecessor's dates, its lock flag and its DURATION, and sub-flow activities are scheduled by
 * calling NewCalculateTimeLine recursively for the nested process. Activities that cannot be dated
 * during the walk are queued for UpdateDependantActivities, the list goes through SortDueDates,
 * and UpdateProcessAndActivityDates plus OMInterface.Execute save the result. Completed or
 * cancelled processes, and processes with exactly two activities and a stored due date, take early
 * exits.
 */
using System;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Welbeza.Framework;
using Welbeza.Diagnostic;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region NewCalculateTimeLine
        /// <summary>
        /// This method calculates start and due dates for an active process and saves
        /// the updated dates through ObjectManager.
        /// If response string is a exception XML, it must be a serialized error XML
        /// and so the caller must deserialize this string to detect 
        /// any errors (business) in the  response.
        /// </summary>
        /// <param name="ProcessInstanceID">Process instance ID whose activities have to be calculated</param>
        /// <returns>null on success, otherwise a serialized error XML</returns>
        public string NewCalculateTimeLine(string ProcessInstanceID, DateTime StartDate, string str_FilePath, out string TotalProcessDuration, out DateTime UpdatedProcessDueDate)
        {
            #region Declarations
            // The navigators below are reused for many different nodes during the walk, so each
            // one points only at the node from its most recent assignment.
            XPathDocument doc = null;
            XPathNavigator nav_WorkFlowProcess = null;
            XPathNavigator nav_ProcessActivity = null;
            XPathNavigator nav_ProcessTransition = null;
            XPathNavigator nav_nextActivity = null;
            XPathNavigator nav_Activity_StartDate = null;
            XPathNavigator nav_Activity_DueDate = null;
            XPathNavigator nav_Activity_status = null;
            XPathNavigator nav_Transition = null;
            XPathNavigator nav_SubProcess = null;
            XPathNavigator nav_ActivityResource = null;
            XPathNavigator nav_ActivityEndDate = null;
            XPathNodeIterator nodeItrTransitions = null;
            
            // Holds the process XML from GetCurrentProcess or from OMInterface; it is cleared when
            // the first copy looks incomplete so that the second fetch runs.
            string str_GetProceessXML = null;
            // Null means success throughout; any non-null value is an error string that is
            // eventually returned to the caller.
            string str_failureResponse = null;
            string str_nextActivityID = null;
            string str_NextToNextActivityID = null;
            string str_TransitionString = null;
            string str_WorkFlowProcessInfoID = null;
            string str_ActivityInfoID = null;
            string str_Activity_Duration = null;
            string str_Activity_status = null;
            string str_Activity_EndActivity = null;
            string str_Predecessors = null;
            // Set by GetPredecessorsAndActivityIDOfMaxDueDate, or to the start activity's ID for
            // its direct children; it names the lst_Activity entry whose dates the current
            // activity is scheduled after.
            string str_activityID_maxDueDate = null;
            string str_WorkFlowProcessStatus = null;

            string[] arr_TransitionString; 
            // Holds every activity dated during the walk, start activity first; it is the lookup
            // for predecessors and the input to UpdateDependantActivities, SortDueDates and
            // UpdateProcessAndActivityDates.
            List<Activity> lst_Activity = null;
            Activity[] arr_Activity;
            Activity activity_StartActivity;
            Activity activity_Predecessor;
            Activity nextActivity;
            // Breadth-first work list of activity IDs reached through transitions; the same ID may
            // be enqueued several times when several transitions lead to it.
            Queue<string> queue_TransitionTree = null;
            // Keys are the start activity and every ID taken off the queue. An ID is added before
            // its predecessors are checked, so an activity whose dating is deferred still counts
            // as processed for later activities and is never visited again.
            Hashtable hashtable_ProcessedActivities = null;
            bool bln_childFound = false;
            // Starts true and is reset only inside the predecessor check, which runs for
            // activities that are not direct children of the start activity.
            bool bln_AllSelected = true;
            bool bln_SubFlow = false;
            bool bln_Modified = false;
            // Read first from the process and later overwritten with each activity's own
            // STARTDATELOCKED flag; "0" means unlocked and any other value means locked.
            bool bln_StartDateLocked = false;
            OMInterface oMInterface = null;
            DateTime act_StartDate, act_DueDate, temp_DueDate, temp_StartDate, actual_EndDate, actual_StartDate;
            // Sum of the DURATION values of visited activities plus sub-process totals; it is
            // returned as a string through TotalProcessDuration.
            long long_TotalProcessDuration = 0;
            int int_Date, int_Month, int_Year = 0;
            string str_temp_ResourceRequestID = null;
            // Activities that could not be dated during the walk, each stored with the ID of the
            // predecessor it should follow, for UpdateDependantActivities.
            Queue<ActivityDependancy> queue_DependantActivities = null;
            ActivityDependancy dependantActivity;
            #endregion

            try
            {
                // C# requires out parameters to be assigned on every return path, so this one
                // starts at DateTime's default value and is replaced only on success paths.
                UpdatedProcessDueDate = new DateTime();
                act_DueDate = new DateTime();
                // A year 1, January 1 date marks "no actual end date" throughout. The StartDate
                // argument is compared with the same value to detect a full reinitiation.
                actual_EndDate = new DateTime(1, 1, 1);
                lst_Activity = new List<Activity>();
                string str_ProcessActivity;
                string str_activityID;
                string str_workflowProcessActivityXML;
                StringBuilder stringBuilder;
                queue_DependantActivities = new Queue<ActivityDependancy>();

                // This instance is used only for GetHierarchialData; a new OMInterface is created
                // for the final save.
                oMInterface = new OMInterface(base.UserID, base.CurrentLanguage, TenantName);

                ALCommon.WriteLog(base.TenantName, "Process Manager",
                    "ProcessManager",
                    base.SessionID.ToString(),
                    "Process Manager (NewCalculateTimeLine):- Entered NewCalculateTimeLine() function.");

                //Get workflow process 
                str_GetProceessXML = GetCurrentProcess(str_FilePath, ProcessInstanceID);

                // A null or empty result from GetCurrentProcess sends control straight to the
                // OMInterface fetch below.
                if (!string.IsNullOrEmpty(str_GetProceessXML))
                {
                    StringReader stringReader = new StringReader(str_GetProceessXML);
                    doc = new XPathDocument(stringReader);
                    nav_WorkFlowProcess = doc.CreateNavigator();
                    // Every later query is relative to the WORKFLOWPROCESS element under
                    // WORKFLOWPROCESSCOLLECTION.
                    nav_WorkFlowProcess = nav_WorkFlowProcess.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    // A WORKFLOWPROCESS element with fewer than three child nodes is treated as
                    // incomplete, so this XML is discarded and fetched again below.
                    if (nav_WorkFlowProcess.SelectChildren(XPathNodeType.All).Count < 3)
                    {
                        str_GetProceessXML = null;                
            }
                }

                if (string.IsNullOrEmpty(str_GetProceessXML))
                {
                    // PrepareXMLForGetProcess builds the request for this instance, and
                    // GetHierarchialData fills str_GetProceessXML by reference and returns a
                    // non-null string on failure.
                    str_ProcessActivity = PrepareXMLForGetProcess(ProcessInstanceID);
                    ALCommon.WriteLog(base.TenantName, "Process Manager",
                        "ProcessManager",
                        base.SessionID.ToString(),
                        "Process Manager (NewCalculateTimeLine):- before GetHierarchialData() in NewCalculateTimeLine.");

                    str_failureResponse = oMInterface.GetHierarchialData(str_ProcessActivity, ref str_GetProceessXML);

                    ALCommon.WriteLog(base.TenantName, "Process Manager",
                    "ProcessManager",
                    base.SessionID.ToString(),
                    "Process Manager (NewCalculateTimeLine):- after GetHierarchialData() in NewCalculateTimeLine.");

                    // The document is parsed only when the call reported no failure and also
                    // returned XML.
                    if (string.IsNullOrEmpty(str_failureResponse)
                        && !string.IsNullOrEmpty(str_GetProceessXML))
                    {
                        StringReader stringReader = new StringReader(str_GetProceessXML);
                        doc = new XPathDocument(stringReader);
                        nav_WorkFlowProcess = doc.CreateNavigator();
                        nav_WorkFlowProcess = nav_WorkFlowProcess.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    }

                   
                }

                // A non-null failure from GetHierarchialData skips all calculation and is returned
                // unchanged at the end of the try block, with TotalProcessDuration set to null.
                if (str_failureResponse == null)
                {
                    long_TotalProcessDuration = Convert.ToInt64(0);

                    // STATUS is compared case-insensitively by upper-casing it, here and for every
                    // activity status below.
                    str_WorkFlowProcessStatus = nav_WorkFlowProcess.SelectSingleNode("STATUS").Value;

                    //if the process is completed or is cancelled, don't do any processing
                    if (str_WorkFlowProcessStatus.ToUpper() == "COMPLETED" || str_WorkFlowProcessStatus.ToUpper() == "CANCELLED")
                    {
                        // A finished process is neither recalculated nor saved. The stored
                        // DURATION is returned as the total, the due date out value is
                        // ACTUALENDDATE when that element has children and DateTime's default
                        // otherwise, and the return value is null.
                        TotalProcessDuration = nav_WorkFlowProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;
                        XPathNavigator nav_ActucalEndDate = nav_WorkFlowProcess.SelectSingleNode("ACTUALENDDATE");
                        if (nav_ActucalEndDate != null && nav_ActucalEndDate.HasChildren)
                        {
                            int_Date = Convert.ToInt32(nav_ActucalEndDate.SelectSingleNode("DAY").Value);
                            int_Month = Convert.ToInt32(nav_ActucalEndDate.SelectSingleNode("MONTH").Value);
                            int_Year = Convert.ToInt32(nav_ActucalEndDate.SelectSingleNode("YEAR").Value);
                            actual_EndDate = new DateTime(int_Year, int_Month, int_Date);
                            UpdatedProcessDueDate = actual_EndDate;
                        }
                        ALCommon.WriteLog(base.TenantName, "Process Manager",
                            "ProcessManager",
                            base.SessionID.ToString(),
                            "Process Manager (NewCalculateTimeLine):- leaving NewCalculateTimeLine() function.");
                        return str_failureResponse;
                    }

                    // WORKFLOWPROCESSINFOID is used only when building the save XML in
                    // UpdateProcessAndActivityDates.
                    str_WorkFlowProcessInfoID = nav_WorkFlowProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;

                    bln_StartDateLocked = (nav_WorkFlowProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED").Value == "0"
                        ? false : true) ;
                    // PROCESS_ACTIVITY holds all ACTIVITY nodes, and each dequeued activity is
                    // looked up there again by ACTIVITYID.
                    nav_ProcessActivity = nav_WorkFlowProcess.SelectSingleNode("PROCESS_ACTIVITY");

                    // Dates in this XML are stored as separate DAY, MONTH and YEAR child elements
                    // and are rebuilt with new DateTime(year, month, day), so dates built this way
                    // carry no time of day.
                    int_Month = Convert.ToInt32(nav_WorkFlowProcess.SelectSingleNode("STARTDATE/MONTH").Value);
                    int_Date = Convert.ToInt32(nav_WorkFlowProcess.SelectSingleNode("STARTDATE/DAY").Value);
                    int_Year = Convert.ToInt32(nav_WorkFlowProcess.SelectSingleNode("STARTDATE/YEAR").Value);

                    DateTime processStartDate = new DateTime(int_Year, int_Month, int_Date);

                    // Worked cases with a stored process start on the 10th: a year-1 argument
                    // becomes the 10th. With the start locked, an argument of the 5th or the 10th
                    // becomes the 10th, while the 12th is kept. With the start unlocked, any other
                    // argument is kept as given.
                    if (StartDate.Equals(new DateTime(1, 1, 1)))
                    {
                        //this is in the case of totally reinitiating the process (first activity start date needs to be taken from process startdate)
                        StartDate = processStartDate;
                    }
                    else
                    {
                        //the date passed as input could be either the actual start date of the process or the start date from a different process (nested process- in this case supplied parameter start date is the enddate of parent activity and differs from processStartDate)
                        //if the startdate is locked and aslo if the passed in date is lesser than task require start date then new process' db start date must be assigned to new processes start date
                        if (bln_StartDateLocked && (StartDate <= processStartDate))
                        {
                            //means this is not nested process, don't worry, passed in startdate is the start date of process itself, nothing else, since process is yet not nested inside any parent activity, change the actual start date of the process for deadline date calculation purposes
                            StartDate = processStartDate;
                        }
                    }


                    //if the activity count is 2, process can't be calculated
                    //update the process start and due dates leaving all activities untouched
                    if (nav_ProcessActivity.Select("ACTIVITY").Count == 2)
                    {
                        // With exactly two ACTIVITY nodes, scheduling is handed to
                        // UpdateProcessWithOnlyStartAndEndActivity, but only when the process
                        // DUEDATE has children; otherwise the normal walk below runs even for two
                        // activities.
                        nav_Activity_DueDate = nav_WorkFlowProcess.SelectSingleNode("DUEDATE");

                        if (nav_Activity_DueDate != null && nav_Activity_DueDate.HasChildren)
                        {
                            int_Year = Convert.ToInt32(nav_Activity_DueDate.SelectSingleNode("YEAR").Value);
                            int_Month = Convert.ToInt32(nav_Activity_DueDate.SelectSingleNode("MONTH").Value);
                            int_Date = Convert.ToInt32(nav_Activity_DueDate.SelectSingleNode("DAY").Value);

                            DateTime activityDueDate = new DateTime(int_Year, int_Month, int_Date);

                            ALCommon.WriteLog(base.TenantName, "Process Manager",
                                                "ProcessManager",
                                                base.SessionID.ToString(),
                                                "Process Manager (NewCalculateTimeLine):- Before UpdateProcessWithOnlyStartAndEndActivity in NewCalculateTimeLine() function.");

                            // The helper's failure string and both of its out values are returned
                            // directly, so nothing after this point runs for such a process.
                            str_failureResponse = UpdateProcessWithOnlyStartAndEndActivity(nav_WorkFlowProcess, StartDate, out TotalProcessDuration, out UpdatedProcessDueDate
                                
            );

                            ALCommon.WriteLog(base.TenantName, "Process Manager",
                                                "ProcessManager",
                                                base.SessionID.ToString(),
                                                "Process Manager (NewCalculateTimeLine):- After UpdateProcessWithOnlyStartAndEndActivity in NewCalculateTimeLine() function.");
                            return str_failureResponse;
                        }	
                    }

                    // PROCESS_TRANSITION may be absent; the walk below is entered only when it
                    // exists and the start activity has at least one outgoing transition.
                    nav_ProcessTransition = nav_WorkFlowProcess.SelectSingleNode("PROCESS_TRANSITION");
                    //Get the starting activity
                    nav_nextActivity = nav_ProcessActivity.SelectSingleNode("ACTIVITY[STARTACTIVITY/text()='True']");

                    // If no ACTIVITY has STARTACTIVITY text exactly "True", nothing is scheduled
                    // and lst_Activity stays empty. Reading its last element below then throws, so
                    // the call ends in the catch block with a serialized error.
                    if (nav_nextActivity != null)
                    {
                        str_nextActivityID = nav_nextActivity.SelectSingleNode("ACTIVITYID").Value;
                        nav_Activity_StartDate = nav_nextActivity.SelectSingleNode("STARTDATE");
                        nav_Activity_DueDate = nav_nextActivity.SelectSingleNode("DUEDATE");
                        nav_Activity_status = nav_nextActivity.SelectSingleNode("STATUS");
                        int_Date = Convert.ToInt32(nav_Activity_StartDate.SelectSingleNode("DAY").Value);
                        int_Month = Convert.ToInt32(nav_Activity_StartDate.SelectSingleNode("MONTH").Value);
                        int_Year = Convert.ToInt32(nav_Activity_StartDate.SelectSingleNode("YEAR").Value);

                        // The stored start is read only for comparison. Whenever it differs from
                        // StartDate the argument wins, so the start activity always begins on
                        // StartDate.
                        temp_StartDate = new DateTime(int_Year, int_Month, int_Date);
                        if (StartDate != temp_StartDate)
                        {
                            temp_StartDate = StartDate;
                        }

                        act_StartDate = temp_StartDate;

                        // The start activity is given a duration of "0" whatever its DURATION
                        // element says. It is not added to the process total, and it gets
                        // StartDate as both its start and its due date.
                        str_ActivityInfoID = nav_nextActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                        //start activity,is not locked, active modified
                        str_Activity_Duration = nav_nextActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
                        // From here on, the lock flag refers to the start activity, not to the
                        // process.
                        bln_StartDateLocked = (nav_nextActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0"
                            ? false : true);
                        str_Activity_Duration = "0";
                        // The start activity is marked as modified only when it is NEW or DRAFT
                        // and its start date is unlocked; any other status, or a locked start,
                        // leaves it unmodified.
                        if (nav_Activity_status.Value.ToUpper() == "NEW" || nav_Activity_status.Value.ToUpper() == "DRAFT")
                        {
                            if (!bln_StartDateLocked)
                            {
                                bln_Modified = true;
                            }
                            else
                            {
                                bln_Modified = false;
                            }
                        }
                        else
                        {
                            bln_Modified = false;
                        }

                        // For a completed or cancelled start activity, ACTUALENDDATE (when
                        // present) is stored on the Activity, and successors are then dated from
                        // it instead of from the due date; otherwise the year-1 marker stays.
                        if (nav_Activity_status.Value.ToUpper() == "COMPLETED"
                            || nav_Activity_status.Value.ToUpper() == "CANCELLED")
                        {
                            nav_ActivityEndDate = nav_nextActivity.SelectSingleNode("ACTUALENDDATE");

                            if (nav_ActivityEndDate != null
                                && nav_ActivityEndDate.HasChildren)
                            {
                                int_Date = Convert.ToInt32(nav_ActivityEndDate.SelectSingleNode("DAY").Value);
                                int_Month = Convert.ToInt32(nav_ActivityEndDate.SelectSingleNode("MONTH").Value);
                                int_Year = Convert.ToInt32(nav_ActivityEndDate.SelectSingleNode("YEAR").Value);
                                actual_EndDate = new DateTime(int_Year, int_Month, int_Date);
                            }
                        }

                        activity_StartActivity = new Activity(str_nextActivityID, act_StartDate, act_StartDate, actual_EndDate, str_ActivityInfoID, str_Activity_Duration, nav_Activity_status.Value);
                        activity_StartActivity.Modified = bln_Modified;
                        lst_Activity.Add(activity_StartActivity);
                        // The start activity is marked processed first, so a transition looping
                        // back to it is ignored.
                        hashtable_ProcessedActivities = new Hashtable();
                        hashtable_ProcessedActivities.Add(str_nextActivityID, true);

                        if (nav_ProcessTransition != null)
                        {
                            // Outgoing transitions are matched on the FROMACTIVITY's ACTIVITYID,
                            // and the start activity's targets seed the queue.
                            nodeItrTransitions = nav_ProcessTransition.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + str_nextActivityID + "']");

                            if (nodeItrTransitions.Count > 0)
                            {
                                queue_TransitionTree = new Queue<string>();
                                stringBuilder = new StringBuilder();
                                while (nodeItrTransitions.MoveNext())
                                {
                                    nav_Transition = nodeItrTransitions.Current;
                                    // Each transition contributes its TOACTIVITY ID; a duplicate
                                    // is harmless because the hashtable filters it out when it is
                                    // dequeued.
                                    str_NextToNextActivityID = nav_Transition.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value;
                                    //Add the activity to queue for traversing its child nodes
                                    queue_TransitionTree.Enqueue(str_NextToNextActivityID);
                                    // The direct children are also written into a string with a
                                    // ';' on each side of every ID, e.g. ";12;34;". The later
                                    // Contains(";" + id + ";") check therefore matches whole IDs
                                    // only: ";3;" is not found in ";12;34;", although "3" occurs
                                    // in it.
                                    stringBuilder.AppendFormat(";{0}", str_NextToNextActivityID);
                                }
                                stringBuilder.Append(";");
                                str_TransitionString = stringBuilder.ToString();

                                if (queue_TransitionTree.Count > 0)
                                {
                                    // The loop runs until no IDs remain. IDs already in the
                                    // hashtable are dropped silently, which also stops cycles in
                                    // the transition graph.
                                    while (queue_TransitionTree.Count > 0)
                                    {
                                        str_activityID = queue_TransitionTree.Dequeue();

                                        // The per-activity flags and the resource request ID are
                                        // reset here because they would otherwise carry over from
                                        // the previous activity.
                                        bln_SubFlow = false;
                                        bln_Modified = false;
                                        str_temp_ResourceRequestID = string.Empty;

                                        //Check if the activity ID exists in the hashtable
                                        //It will ensure that we don't calculate the the same activity twice
                                        if (!hashtable_ProcessedActivities.ContainsKey(str_activityID))
                                        {
                                            hashtable_ProcessedActivities.Add(str_activityID, true);

                                            // The activity node is looked up again by ID. Its
                                            // STARTDATE, if it has children, becomes
                                            // temp_StartDate, the locked start used further down.
                                            nav_nextActivity = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID/text()='" + str_activityID + "']");
                                            nav_Activity_DueDate = nav_nextActivity.SelectSingleNode("DUEDATE");
                                            str_Activity_status = nav_nextActivity.SelectSingleNode("STATUS").Value;
                                            nav_ActivityEndDate = nav_nextActivity.SelectSingleNode("ACTUALENDDATE");

                                            nav_Activity_StartDate = nav_nextActivity.SelectSingleNode("STARTDATE");
                                            if (nav_Activity_StartDate != null && nav_Activity_StartDate.HasChildren)
                                            {
                                                int_Date = Convert.ToInt32(nav_Activity_StartDate.SelectSingleNode("DAY").Value);
                                                int_Month = Convert.ToInt32(nav_Activity_StartDate.SelectSingleNode("MONTH").Value);
                                                int_Year = Convert.ToInt32(nav_Activity_StartDate.SelectSingleNode("YEAR").Value);
                                                temp_StartDate = new DateTime(int_Year, int_Month, int_Date);
                                            }

                                            // An activity counts as a sub-flow when it carries a
                                            // nested WORKFLOWPROCESSID. That value is later passed
                                            // to the recursive call as the process instance ID.
                                            nav_SubProcess = nav_nextActivity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");
                                            if (nav_SubProcess != null)
                                            {
                                                bln_SubFlow = true;
                                            }

                                            // The first RESOURCEREQUEST's ID, if there is one, is
                                            // copied onto the Activity; otherwise the empty string
                                            // set above remains.
                                            nav_ActivityResource = nav_nextActivity.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST");
                                            if (nav_ActivityResource != null)
                                            {
                                                str_temp_ResourceRequestID = nav_ActivityResource.SelectSingleNode("RESOURCEREQUESTID").Value;
                                            }

                                            bln_StartDateLocked = (nav_nextActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0"
                                                ? false : true) ;

                                            //if activity new or has no due date, give brand new activity start/due dates, so coming logic will take of deriving the same because there is no choice!
                                            if (str_Activity_status.ToUpper() == "NEW" || str_Activity_status.ToUpper() == "DRAFT" || bln_SubFlow || !nav_Activity_DueDate.HasChildren || !bln_StartDateLocked)
                                            {
                                                //don't even allow completed activity dates to be made up new again, it's already done!                          
                                                if (str_Activity_status.ToUpper() != "COMPLETED" && str_Activity_status.ToUpper() != "CANCELLED")
                                                {
                                                    // NEW or DRAFT status, a sub-flow, an empty DUEDATE
                                                    // or an unlocked start each mark the activity as
                                                    // modified. A completed or cancelled activity is
                                                    // never marked, whatever the other conditions.
                                                    bln_Modified = true;
                                                }
                                            }

                                            str_ActivityInfoID = nav_nextActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                                            // ENDACTIVITY is compared with "TRUE" for the total
                                            // and with "FALSE" when choosing dates below; both
                                            // comparisons upper-case it.
                                            str_Activity_EndActivity = nav_nextActivity.SelectSingleNode("ENDACTIVITY").Value;
                                            str_Activity_Duration = nav_nextActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;

                                            // Only non-end, non-sub-flow activities add their
                                            // DURATION here, and they do so when visited, even if
                                            // they are dated later by UpdateDependantActivities.
                                            // Sub-flows add the nested total after recursion
                                            // instead. E.g. two tasks with durations 480 and 960
                                            // give a total of 1440 before any sub-flows.
                                            if (str_Activity_EndActivity.ToUpper() != "TRUE" & bln_SubFlow == false)
                                            {
                                                long_TotalProcessDuration = long_TotalProcessDuration + Convert.ToInt64(str_Activity_Duration);
                                            }

                                            //Add all attached transitions of current activity
                                            nodeItrTransitions = nav_ProcessTransition.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + str_activityID + "']");
                                            // All successors are enqueued before the current
                                            // activity is dated, so the walk continues past an
                                            // activity that is deferred.
                                            while (nodeItrTransitions.MoveNext())
                                            {
                                                nav_Transition = nodeItrTransitions.Current;
                                                str_NextToNextActivityID = nav_Transition.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value;
                                                queue_TransitionTree.Enqueue(str_NextToNextActivityID);
                                            }

                                            // Direct children of the start activity skip the
                                            // predecessor lookup and use the start activity as
                                            // their predecessor.
                                            bln_childFound = str_TransitionString.Contains(";" + str_activityID + ";");
                                            if (!bln_childFound)
                                            {
                                                //Get all predecessors of the current activiy ie. All FROM activities of TO activity(Current activity)
                                                GetPredecessorsAndActivityIDOfMaxDueDate(lst_Activity, str_activityID, nav_WorkFlowProcess, out str_Predecessors, out str_activityID_maxDueDate);

                                                // The predecessor string is split on ';' and empty
                                                // pieces are skipped. The activity proceeds only if
                                                // every listed ID is already in the hashtable; a
                                                // null or empty string defers it.
                                                if (str_Predecessors != null && str_Predecessors != "")
                                                {
                                                    arr_TransitionString = str_Predecessors.Split(';');
                                                    bln_AllSelected = true;
                                                    for (int int_Count = 0; int_Count < arr_TransitionString.Length; int_Count++)
                                                    {
                                                        //If the activity is not yet calculated then set resulst to false
                                                        if (arr_TransitionString[int_Count] != "")
                                                        {
                                                            if (!hashtable_ProcessedActivities.ContainsKey(arr_TransitionString[int_Count]))
                                                            {
                                                                bln_AllSelected = false;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
	                                            {
                                                    bln_AllSelected = false;
                                                }
                                            }
                                            else
                                            {
                                                str_activityID_maxDueDate = str_nextActivityID;
                                            }

                                            // Even when every predecessor has been visited, the
                                            // activity is deferred if the chosen predecessor has
                                            // no entry in lst_Activity yet, as happens when that
                                            // predecessor was itself deferred.
                                            if (bln_AllSelected)
                                            {
                                                ActivityFilter af;
                                                Predicate<Activity> pred = null;

                                                // ActivityFilter wraps the chosen ID in a Predicate,
                                                // so List.Find returns the first matching Activity
                                                // or null.
                                                af = new ActivityFilter(str_activityID_maxDueDate);
                                                pred = null;
                                                pred = new Predicate<Activity>(af.FilterByActivityID);

                                                //Find the activity having max DueDate
                                                activity_Predecessor = lst_Activity.Find(pred);

                                                if (activity_Predecessor != null)
                                                {
                                                    // The predecessor's status is read from the XML, not
                                                    // from the Activity. A completed or cancelled
                                                    // predecessor is followed from its actual end date,
                                                    // any other predecessor from its calculated due
                                                    // date.
                                                    string Activity_Status = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID='" + activity_Predecessor.ActivityID + "']/STATUS").Value;
                                                    if (Activity_Status.ToUpper() == "COMPLETED" || Activity_Status.ToUpper() == "CANCELLED")
                                                    {
                                                        temp_DueDate = activity_Predecessor.ActualEndDate;
                                                    }
                                                    else
                                                    {
                                                        temp_DueDate = activity_Predecessor.DueDate;
                                                    }

                                                    // For a locked start with a stored STARTDATE, the
                                                    // later of the predecessor date and the stored start
                                                    // wins. E.g. a predecessor ending on the 8th and a
                                                    // stored start on the 10th give the 10th; a
                                                    // predecessor ending on the 12th gives the 12th.
                                                    if (bln_StartDateLocked && nav_Activity_StartDate != null && nav_Activity_StartDate.HasChildren)
                                                    {
                                                        //if locked
                                                        //set the dates as per the locked start date
                                                        if (temp_DueDate > temp_StartDate)
                                                        {
                                                            act_StartDate = temp_DueDate;
                                                        }
                                                        else
                                                        {
                                                            act_StartDate = temp_StartDate;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Unlocked, not a direct child of the start activity
                                                        // and not the end activity: the start is GetDueDate
                                                        // applied to the predecessor date with
                                                        // ConvertDaysToMinutes(2) as the duration. Direct
                                                        // children and end activities start on the
                                                        // predecessor date itself.
                                                        if (!bln_childFound && str_Activity_EndActivity.ToUpper() == "FALSE")
                                                        {
                                                            long long_TempDuration = ConvertDaysToMinutes(2);
                                                            GetDueDate(temp_DueDate, long_TempDuration.ToString(), out act_StartDate);
                                                        }
                                                        else
                                                        {
                                                            act_StartDate = temp_DueDate;
                                                        }
                                                    }

                                                    if (!bln_childFound && str_Activity_EndActivity.ToUpper() == "FALSE")
                                                    {
                                                        if (str_Activity_Duration != "" || str_Activity_Duration != null)
                                                        {
                                                            if (str_Activity_Duration != "0")
                                                            {
                                                                // The due date is computed from a copy of the start
                                                                // adjusted by GetStartDateFollowingWeekend, passed
                                                                // to GetDueDate with DURATION, while the Activity
                                                                // keeps the unadjusted act_StartDate. A DURATION of
                                                                // "0" makes the due date equal to the start.
                                                                actual_StartDate = GetStartDateFollowingWeekend(act_StartDate);
                                                                GetDueDate(actual_StartDate, str_Activity_Duration, out act_DueDate);
                                                            }
                                                            else
                                                            {
                                                                act_DueDate = act_StartDate;
                                                            }
                                                        }
                                                    }
                                                    else if (str_Activity_EndActivity.ToUpper() == "FALSE")
                                                    {
                                                        // Direct children of the start activity use the same
                                                        // due-date rule as other non-end activities.
                                                        if (str_Activity_Duration != "0")
                                                        {
                                                            actual_StartDate = GetStartDateFollowingWeekend(act_StartDate);
                                                            GetDueDate(actual_StartDate, str_Activity_Duration, out act_DueDate);
                                                        }
                                                        else
                                                        {
                                                            act_DueDate = act_StartDate;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // An end activity has no length: its due date is its
                                                        // start date.
                                                        act_DueDate = act_StartDate;
                                                    }

                                                    // For a sub-flow, the nested process is recalculated
                                                    // by a recursive call that starts at this activity's
                                                    // start date, and a failure there aborts this
                                                    // calculation at once. The out parameters are
                                                    // overwritten by that call but reassigned before the
                                                    // normal return.
                                                    if (bln_SubFlow == true)
                                                    {
                                                        //recursively go on for subprocess
                                                        str_failureResponse = NewCalculateTimeLine(nav_SubProcess.Value, act_StartDate, str_FilePath, out TotalProcessDuration, out UpdatedProcessDueDate);

                                                        if (str_failureResponse != null)
                                                        {
                                                            return str_failureResponse;
                                                        }

                                                        str_Activity_Duration = TotalProcessDuration;
                                                        long_TotalProcessDuration = long_TotalProcessDuration + Convert.ToInt64(TotalProcessDuration);
                                                        // The nested total replaces this activity's
                                                        // duration, and the nested due date becomes this
                                                        // activity's due date.
                                                        act_DueDate = UpdatedProcessDueDate;
                                                    }


                                                    // Completed or cancelled activities keep their
                                                    // ACTUALENDDATE. Other statuses reset it to the
                                                    // year-1 marker so that a value from an earlier
                                                    // activity is not carried over.
                                                    if (str_Activity_status.ToUpper() == "COMPLETED" || str_Activity_status.ToUpper() == "CANCELLED")
                                                    {
                                                        if (nav_ActivityEndDate != null && nav_ActivityEndDate.HasChildren)
                                                        {
                                                            int_Date = Convert.ToInt32(nav_ActivityEndDate.SelectSingleNode("DAY").Value);
                                                            int_Month = Convert.ToInt32(nav_ActivityEndDate.SelectSingleNode("MONTH").Value);
                                                            int_Year = Convert.ToInt32(nav_ActivityEndDate.SelectSingleNode("YEAR").Value);
                                                            actual_EndDate = new DateTime(int_Year, int_Month, int_Date);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        actual_EndDate = new DateTime(1, 1, 1);
                                                    }

                                                    nextActivity = new Activity(str_activityID, act_StartDate, act_DueDate, actual_EndDate, str_ActivityInfoID, str_Activity_Duration, str_Activity_status);
                                                    if (bln_SubFlow == true)
                                                    {
                                                        // The Activity is tagged "SUBFLOW" or "TASKMANUAL"
                                                        // and receives the resource request ID in both
                                                        // cases.
                                                        nextActivity.ActivityType = "SUBFLOW";
                                                        nextActivity.ResourceRequestID = str_temp_ResourceRequestID;
                                                    }
                                                    else
                                                    {
                                                        nextActivity.ActivityType = "TASKMANUAL";
                                                        nextActivity.ResourceRequestID = str_temp_ResourceRequestID;
                                                    }
                                                    nextActivity.Modified = bln_Modified;
                                                    // Only activities added here can be found as
                                                    // predecessors by activities visited later in the
                                                    // walk.
                                                    lst_Activity.Add(nextActivity);
                                                }
                                                else
                                                {
                                                    // The chosen predecessor's ID travels with the
                                                    // deferred entry so that UpdateDependantActivities
                                                    // can date the activity later.
                                                    dependantActivity = new ActivityDependancy(str_activityID, str_activityID_maxDueDate, str_ActivityInfoID, str_Activity_Duration, str_Activity_status);
                                                    queue_DependantActivities.Enqueue(dependantActivity);
                                                }
                                            }
                                            else
                                            {
                                                // Deferred because some listed predecessor has not
                                                // been visited yet, or because no predecessors were
                                                // returned.
                                                dependantActivity = new ActivityDependancy(str_activityID, str_activityID_maxDueDate, str_ActivityInfoID, str_Activity_Duration, str_Activity_status);
                                                queue_DependantActivities.Enqueue(dependantActivity);
                                            }
                                        }
                                    }

                                    // Deferred activities go to UpdateDependantActivities only
                                    // once the breadth-first walk has finished, so every activity
                                    // the walk could date is already in lst_Activity.
                                    if (queue_DependantActivities.Count > 0)
                                    {
                                        UpdateDependantActivities(nav_WorkFlowProcess, str_FilePath
                                            , lst_Activity
                                            , queue_DependantActivities
                                            
                );
                                    }
                                    // SortDueDates runs on lst_Activity after the deferred entries
                                    // are handled and before its last entry is read for the
                                    // process due date.
                                    if (str_WorkFlowProcessStatus.ToUpper() != "COMPLETED" && str_WorkFlowProcessStatus.ToUpper() != "CANCELLED")
                                    {SortDueDates(lst_Activity);}
                                    
                                }
                            }
                            
                        }
                    }

                    arr_Activity = lst_Activity.ToArray();
                    // The process due date is the DueDate of the last entry in lst_Activity, so
                    // the order left by SortDueDates decides it; when only the start activity was
                    // found, it is StartDate.
                    UpdatedProcessDueDate = arr_Activity[arr_Activity.Length - 1].DueDate;

                    // The total leaves out the start activity and end activities, as summed above.
                    TotalProcessDuration = long_TotalProcessDuration.ToString();

                    ALCommon.WriteLog(base.TenantName, "Process Manager",
                        "ProcessManager",
                        base.SessionID.ToString(),
                        "Process Manager (NewCalculateTimeLine):- Before  UpdateProcessAndActivityDates() function.");

                    // UpdateProcessAndActivityDates turns the schedule into a request XML. A null
                    // result means nothing is sent, and the method returns the current failure
                    // value, which is null at this point.
                    str_workflowProcessActivityXML = UpdateProcessAndActivityDates(lst_Activity, ProcessInstanceID, str_WorkFlowProcessInfoID, TotalProcessDuration, StartDate, UpdatedProcessDueDate, str_WorkFlowProcessStatus);

                    if (str_workflowProcessActivityXML != null)
                    {
                        oMInterface = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                        // Execute receives the request by reference. A non-null reply is wrapped
                        // by PrepareErrorXML with code e10026Exception and the process object type
                        // before it is returned.
                        str_failureResponse = oMInterface.Execute(ref str_workflowProcessActivityXML);
                        if (str_failureResponse != null)
                        {
                            str_failureResponse = PrepareErrorXML(str_failureResponse, ErrorCodes.e10026Exception, ErrorObjectType.Process);
                            return str_failureResponse;
                        }
                    }

                    // Reached after a successful save or when there was nothing to send; the
                    // return value is null.
                    ALCommon.WriteLog(base.TenantName, "Process Manager",
                        "ProcessManager",
                        base.SessionID.ToString(),
                        "Process Manager (NewCalculateTimeLine):- After UpdateProcessAndActivityDates() function.");
                    return str_failureResponse;
                }
                // Reached only when GetHierarchialData reported a failure. That string is returned
                // unwrapped, with the due date out value still at its default.
                TotalProcessDuration = null;
                return str_failureResponse;
            }
            catch (Exception ex)
            {
                // Any exception becomes an ALError with code e10026Exception that carries the
                // process ID as context. It is serialized, logged through ExceptionTracing and
                // returned, with both out values cleared.
                StringBuilder stringBuilder = new StringBuilder(10);
                stringBuilder.Append("ProcessID = " + ProcessInstanceID);

                ALError error = new ALError(ErrorCodes.e10026Exception, "Exception in NewCalculateTimeLine().", ErrorObjectType.Process, "Entity", ErrorType.Application, ex, stringBuilder.ToString());
                str_failureResponse = error.Serialize();

                ExceptionTracing.LogError(base.TenantName, str_failureResponse);
                UpdatedProcessDueDate = new DateTime();
                TotalProcessDuration = null;
                return str_failureResponse;
            }
        }
        #endregion NewCalculateTimeLine
    }
}
