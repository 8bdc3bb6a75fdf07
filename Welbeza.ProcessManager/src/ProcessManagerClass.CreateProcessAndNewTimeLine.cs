/*
 * Computes and stores the start and due dates of a workflow process's activities, creates process
 * instances from a stored definition, and updates a process's duration through the object-manager
 * interface. The timeline method walks the process XML breadth-first from the start activity along
 * its transitions. Each activity gets a start date from its predecessor's due date or actual end
 * date, and a due date from GetDueDate. Activities whose predecessors are not yet dated are queued
 * and handed to UpdateDependantActivities after the walk. Subflow activities recurse into the same
 * method, which writes the subprocess's dates before the parent continues. All three public
 * methods catch exceptions, log them and return them as serialized ALError XML.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Security;
using System.Collections;
using System.Xml.XPath;
using System.Collections.Generic;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// This class Manage the ProcessDefinition.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Create Timeline NEW From AL8.2 SP1 with 10 Cost Cutting Starts

        /// <summary>
        /// This method calculates StartDateTime and DueDate for activities in process.
        /// </summary>
        /// <param name="ProcessInstanceID">Process ProcessInstance ID</param>
        /// <param name="StartDate">Process Start Date</param>
        /// <param name="ProcessNav">Xpath navigator which points to the current process</param>
        /// <param name="TotalProcessDuration">Total duration for process</param>
        /// <param name="UpdatedProcessDueDate">Calculated process due date</param>
        /// <returns>Error information in xml as string</returns>
        public string NewCalculateTimeLine_ForCreateDeliverable(string ProcessInstanceID, DateTime StartDate,
                                                              XPathNavigator ProcessNav, out string TotalProcessDuration,
                                                              out DateTime UpdatedProcessDueDate)
        {

            XPathNavigator activityNav = null;
            XPathNavigator activityRDFNav = null;
            XPathNavigator transitionRDFNav = null;
            XPathNavigator startActDueDateNav = null;
            XPathNavigator startActStartDateNav = null;
            XPathNavigator startActStatus = null;
            XPathNavigator statusNav = null;
            XPathNavigator transitionListNav = null;
            XPathNodeIterator transitionIterator = null;
            XPathNavigator subProcessIDNav = null;
            XPathNavigator activityResourceRequestIDNav = null;

            string processStatus = null;
            string transitionList = null;
            StringBuilder transitionListStr = null;
            string fromActivityID = null;
            string toActivityID = null;
            string fromActivityID_Start = null;
            string currentActDuration = null;
            string currentActStatus = null;
            string currentActInfoID = null;
            string currentProcessInfoID = null;
            string isEndActivity = null;
            string subProcessID = null;
            string resourceRequestID = null;
            string preds = null;
            string predActivityID = null;
            string predActivityStatus = null;

            // Activities dated so far, starting with the start activity. Predecessors are looked
            // up here by activity ID, and the whole list is written back at the end.
            List<Activity> InCompleteActivities = null;
            Welbeza.Framework.OMInterface omInterface = null;
            Activity[] actArrUpdtDueDate = null;
            Activity forwardSearchActivity = null;

            Activity currentActivity = null;
            // Breadth-first frontier of activity IDs reached through transitions. An ID can be
            // enqueued more than once when several transitions lead to the same activity.
            Queue currentActivityQueue = null;
            // IDs already taken from the queue, each stored with the value true. It is checked
            // before an ID is handled, so each activity is visited once. It is also used to test
            // whether all of an activity's predecessors have been reached.
            Hashtable processedActivityIDs = null;

            bool containsSubProcess = false;
            bool isValidActivity = true;
            bool startActModified = false;
            bool isActStartDateFixed = false;
            bool isProcessStartDateFixed = false;
            bool isValidTimeline = false;

            // startActDueDate holds the start date being computed for the current activity, which
            // is its predecessor's end plus any buffer. updtEndActStart holds the due date that
            // results from it.
            DateTime startActDueDate, startActStartDate, startActCalculatedDate, updtEndActStart;

            // Sum of the durations of non-end, non-subflow activities, plus the totals returned
            // for subflows. It is reported through TotalProcessDuration.
            long totalPrcsDuration = 0;
            long bufferDuration = 0;

            int day1 = 0;
            int month1 = 0;
            int year1 = 0;

            // Activities that could not be dated when they were reached, because their predecessor
            // was not yet in the list. UpdateDependantActivities resolves them after the walk.
            Queue<ActivityDependancy> ActivityDependancyQueue = null;
            ActivityDependancy actDependancy = null;

            ALError error = null;
            StringBuilder strBldr = null;
            string strAppReturn = null;
            string strReturn = null;
            try
            {
                // Defaults to DateTime.MinValue. A completed or cancelled process with no stored
                // ACTUALENDDATE returns this value.
                UpdatedProcessDueDate = new DateTime();
                updtEndActStart = new DateTime();
                // Equals DateTime.MinValue and stands for "no actual end date". It is set back to
                // this value for every activity that is not completed or cancelled.
                DateTime endActStartDate = new DateTime(1, 1, 1);

                InCompleteActivities = new List<Activity>();
                ActivityDependancyQueue = new Queue<ActivityDependancy>();

                omInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

                totalPrcsDuration = 0;

                // Finds the WORKFLOWPROCESSID element with the given value anywhere under the
                // passed navigator, then moves to its parent so the rest of the method reads that
                // process's children. An unknown ID leaves a null navigator, so the next call
                // throws and the catch block returns error XML.
                ProcessNav = ProcessNav.SelectSingleNode(
                               "descendant::WORKFLOWPROCESSID[text()= '" + ProcessInstanceID + "']");
                ProcessNav.MoveToParent();

                statusNav = ProcessNav.SelectSingleNode("STATUS");
                processStatus = statusNav.Value;

                // Status is compared case-insensitively through ToUpper. Completed and cancelled
                // processes are not rescheduled and jump to the end, which only reports the stored
                // duration and actual end date.
                if (!processStatus.ToUpper().Equals("COMPLETED") && !processStatus.ToUpper().Equals("CANCELLED"))
                {
                    currentProcessInfoID = ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;

                    // Any STARTDATELOCKED value other than "0" counts as locked.
                    isProcessStartDateFixed =
                        ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED").Value == "0"
                            ? false
                            : true;
                    
                    // consider only the date for comparing StartDateLocked condition
                    day1 = System.Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/DAY").Value);
                    month1 = System.Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/MONTH").Value);
                    year1 = System.Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/YEAR").Value);
                    // Only day, month and year are read, so the stored start date always has
                    // midnight as its time. Invalid parts, such as month 13, make the DateTime
                    // constructor throw into the catch block.
                    DateTime new_Date = new DateTime(year1, month1, day1);

                    // The caller's date is used unless it equals DateTime.MinValue or the process
                    // start date is locked. Example: the caller passes 5 March and the process is
                    // locked to 1 March, so 1 March is used. Had the process been unlocked, 5
                    // March would stay.
                    if (StartDate.Equals(new DateTime(1, 1, 1)) || isProcessStartDateFixed)
                    {
                        StartDate = new_Date;
                    }

                    activityNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY");

                    // With exactly two ACTIVITY elements and a process DUEDATE that has child
                    // elements, dating is delegated to UpdateProcessWithOnlyStartAndEndActivity
                    // and its result is returned as is. In every other case the full walk below
                    // runs.
                    if (activityNav.Select("ACTIVITY").Count == 2)
                    {
                        startActDueDateNav = ProcessNav.SelectSingleNode("DUEDATE");

                        if (startActDueDateNav != null)
                        {
                            if (startActDueDateNav.HasChildren)
                            {
                                // consider only the date for comparing StartDateLocked condition
                                day1 = System.Convert.ToInt32(startActDueDateNav.SelectSingleNode("DAY").Value);
                                month1 = System.Convert.ToInt32(startActDueDateNav.SelectSingleNode("MONTH").Value);
                                year1 = System.Convert.ToInt32(startActDueDateNav.SelectSingleNode("YEAR").Value);
                                DateTime dueDate = new DateTime(year1, month1, day1);

                                // This helper also sets both out parameters, so nothing from the
                                // walk below is needed on this path.
                                strAppReturn = UpdateProcessWithOnlyStartAndEndActivity(ProcessNav, StartDate, 
                                                                   out TotalProcessDuration, 
                                                                   out UpdatedProcessDueDate);

                                // Process has only start and end activity
                                // no need to loop over activities
                                return strAppReturn;
                            }
                        }
                    }

                    // Null when the process has no PROCESS_TRANSITION element. The walk is then
                    // skipped, and only the start activity is written back.
                    transitionRDFNav = ProcessNav.SelectSingleNode("PROCESS_TRANSITION");

                    //-------------------- Start -------------------------

                    //To get the Next Activity ID - Start Activity
                    //To Calculate the Start and End Date for the Activity

                    //------Code for the Start Activity Starts -------

                    var startActNav = activityNav.SelectSingleNode("ACTIVITY[STARTACTIVITY/text()='True']");
                    // The match requires the exact text 'True'. Without a start activity the list
                    // stays empty, and indexing its last element further down throws into the
                    // catch block.
                    if (startActNav != null)
                    {
                        fromActivityID_Start = startActNav.SelectSingleNode("ACTIVITYID").Value;
                        startActStartDateNav = startActNav.SelectSingleNode("STARTDATE");

                        startActDueDateNav = startActNav.SelectSingleNode("DUEDATE");

                        statusNav = startActNav.SelectSingleNode("STATUS");

                        // consider only the date for comparing StartDateLocked condition
                        day1 = System.Convert.ToInt32(startActStartDateNav.SelectSingleNode("DAY").Value);
                        month1 = System.Convert.ToInt32(startActStartDateNav.SelectSingleNode("MONTH").Value);
                        year1 = System.Convert.ToInt32(startActStartDateNav.SelectSingleNode("YEAR").Value);
                        startActCalculatedDate = new DateTime(year1, month1, day1);

                        // The start activity always ends up on the process start date chosen
                        // above. Its stored STARTDATE is parsed, but it is replaced whenever it
                        // differs.
                        if (StartDate != startActCalculatedDate)
                            startActCalculatedDate = StartDate;

                        startActStartDate = startActCalculatedDate;

                        currentActInfoID =
                            startActNav.SelectSingleNode
                                ("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                        currentActDuration =
                            startActNav.SelectSingleNode
                                ("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;

                        isActStartDateFixed =
                            startActNav.SelectSingleNode
                                ("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0"
                                ? false
                                : true;

                        // The start activity is given zero duration whatever its DURATION says,
                        // and the same date is passed for it in both date positions.
                        currentActDuration = "0";

                        // Only a NEW or DRAFT start activity whose start is not locked is flagged
                        // as modified. In any other status the flag keeps its initial false.
                        if (statusNav.Value.ToUpper() == "NEW" || statusNav.Value.ToUpper() == "DRAFT")
                            if (!isActStartDateFixed)
                                startActModified = true;
                            else
                                startActModified = false;

                        // A finished start activity keeps its recorded actual end date, so
                        // successors can start from it. Otherwise the MinValue sentinel stays.
                        if (statusNav.Value.ToUpper() == "COMPLETED"
                            || statusNav.Value.ToUpper() == "CANCELLED")
                        {
                            startActStatus = startActNav.SelectSingleNode("ACTUALENDDATE");

                            if (startActStatus != null)
                            {
                                if (startActStatus.HasChildren)
                                {
                                    // consider only the date for comparing StartDateLocked condition
                                    day1 = System.Convert.ToInt32(startActStatus.SelectSingleNode("DAY").Value);
                                    month1 = System.Convert.ToInt32(startActStatus.SelectSingleNode("MONTH").Value);
                                    year1 = System.Convert.ToInt32(startActStatus.SelectSingleNode("YEAR").Value);
                                    endActStartDate = new DateTime(year1, month1, day1);
                                }
                            }
                        }

                        // The loop below passes the start date and the due date in the second and
                        // third positions. Here both are the process start date.
                        forwardSearchActivity = new Activity(fromActivityID_Start, startActCalculatedDate,
                                                             startActStartDate, endActStartDate,
                                                             currentActInfoID, currentActDuration,
                                                             statusNav.Value);
                        forwardSearchActivity.Modified = startActModified;

                        InCompleteActivities.Add(forwardSearchActivity);

                        // The start activity is marked before the walk, so transitions leading
                        // back to it are ignored.
                        processedActivityIDs = new Hashtable();
                        processedActivityIDs.Add(fromActivityID_Start, true);

                        if (transitionRDFNav != null)
                        {
                            transitionIterator =
                                transitionRDFNav.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" +
                                                        fromActivityID_Start + "']");

                            // When the start activity has no outgoing transitions, nothing else is
                            // dated and SortDueDates is not called.
                            if (transitionIterator.Count > 0)
                            {
                                currentActivityQueue = new Queue();
                                transitionListStr = new StringBuilder();

                                while (transitionIterator.MoveNext())
                                {
                                    transitionListNav = transitionIterator.Current;
                                    toActivityID = transitionListNav.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value;
                                    currentActivityQueue.Enqueue(toActivityID);
                                    // Direct successors of the start activity are collected as
                                    // ";a;b;", so a later Contains with ";id;" matches only whole
                                    // IDs. Example: in ";12;34;" the test for ID 3 looks for ";3;"
                                    // and finds nothing.
                                    transitionListStr.AppendFormat(";{0}", toActivityID);
                                }

                                transitionListStr.Append(";");

                                transitionList = transitionListStr.ToString();

                                if (currentActivityQueue.Count > 0)
                                {
                                    // Each dequeued ID is handled once and its successors are
                                    // appended. It is then either dated now or deferred to the
                                    // dependency queue.
                                    while (currentActivityQueue.Count > 0)
                                    {
                                        fromActivityID = (string)currentActivityQueue.Dequeue();

                                        // Duplicate queue entries are skipped, so an activity is
                                        // dated from the state at its first dequeue.
                                        if (!processedActivityIDs.ContainsKey(fromActivityID))
                                        {
                                            containsSubProcess = false;
                                            startActModified = false;

                                            // Marked at dequeue time, before dating, so an
                                            // activity deferred to the dependency queue still
                                            // counts as reached in later predecessor checks.
                                            processedActivityIDs.Add(fromActivityID, true);

                                            // Cleared for each activity so that a resource request
                                            // from an earlier activity is not carried over.
                                            resourceRequestID = System.String.Empty;

                                            activityRDFNav = activityNav.SelectSingleNode("ACTIVITY[ACTIVITYID/text()='" +
                                                                                   fromActivityID + "']");

                                            startActDueDateNav = activityRDFNav.SelectSingleNode("DUEDATE");

                                            statusNav = activityRDFNav.SelectSingleNode("STATUS");
                                            currentActStatus = statusNav.Value;

                                            startActStatus = activityRDFNav.SelectSingleNode("ACTUALENDDATE");

                                            startActStartDateNav = activityRDFNav.SelectSingleNode("STARTDATE");

                                            // startActCalculatedDate is replaced only when
                                            // STARTDATE has child elements. It is read later only
                                            // under that same condition, when the start date is
                                            // locked.
                                            if (startActStartDateNav != null)
                                            {
                                                if (startActStartDateNav.HasChildren)
                                                {
                                                    day1 = System.Convert.ToInt32(startActStartDateNav.SelectSingleNode("DAY").Value);
                                                    month1 = System.Convert.ToInt32(startActStartDateNav.SelectSingleNode("MONTH").Value);
                                                    year1 = System.Convert.ToInt32(startActStartDateNav.SelectSingleNode("YEAR").Value);
                                                    startActCalculatedDate = new DateTime(year1, month1, day1);
                                                }
                                            }
                                            // A WORKFLOWPROCESSID under SUBFLOWACTIVITY marks the
                                            // activity as a subflow. The navigator is kept for the
                                            // recursive call below.
                                            subProcessIDNav = activityRDFNav.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");
                                            if (subProcessIDNav != null)
                                            {
                                                containsSubProcess = true;
                                            }
                                            activityResourceRequestIDNav = activityRDFNav.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST");
                                            if (activityResourceRequestIDNav != null)
                                            {
                                                resourceRequestID = activityResourceRequestIDNav.SelectSingleNode("RESOURCEREQUESTID").Value;
                                            }

                                            //----User Can Update Start date of NEW,DRAFT or SUbProcess activity------
                                            //If Status is Comleted or Cancelled we cannot modify the Start Date
                                            //If Subprocess . Timeline is not set. We need to recalcuate the date
                                            if (currentActStatus.ToUpper() == "NEW" || currentActStatus.ToUpper() == "DRAFT" ||
                                            containsSubProcess || !startActDueDateNav.HasChildren || !isActStartDateFixed)
                                            {
                                                // Completed or cancelled activities are never
                                                // flagged as modified, even when the condition above
                                                // holds.
                                                if (currentActStatus.ToUpper() != "COMPLETED"
                                                    && currentActStatus.ToUpper() != "CANCELLED")
                                                    startActModified = true;
                                            }

                                            currentActInfoID =
                                                activityRDFNav.SelectSingleNode
                                                    ("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").
                                                    Value;
                                            
                                            // Unable to select manual task finish in middle of a process path.
                                            isEndActivity = activityRDFNav.SelectSingleNode("ENDACTIVITY").Value;

                                            // For update, we are taking duration directly now
                                            currentActDuration = activityRDFNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
                                            // Any value other than "0" means the activity's start
                                            // date is locked to its stored STARTDATE.
                                            isActStartDateFixed = activityRDFNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0"? false : true;

                                            // If child is subprocess then there is no point in adding its duration, so adding check
                                            
                                            // Unable to select manual task finish in middle of a process path.
                                            if (!string.Equals(isEndActivity.ToUpper(), "TRUE", StringComparison.OrdinalIgnoreCase) && !containsSubProcess)
                                            {
                                                // DURATION must parse as a whole number or
                                                // Convert.ToInt64 throws. End activities and
                                                // subflows are left out here; a subflow adds its own
                                                // total after the recursive call.
                                                totalPrcsDuration += Convert.ToInt64(currentActDuration);
                                            }

                                            // transitionRDFNav cannot be null here, because this
                                            // loop runs only inside the earlier check on it.
                                            // Successors are queued whether or not this activity
                                            // can be dated now.
                                            transitionIterator =
                                                transitionRDFNav.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" +
                                                                      fromActivityID + "']");

                                            while (transitionIterator.MoveNext())
                                            {
                                                transitionListNav = transitionIterator.Current;
                                                toActivityID =
                                                    transitionListNav.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").
                                                        Value;

                                                currentActivityQueue.Enqueue(toActivityID);
                                            }

                                            // True only for direct successors of the start
                                            // activity. Those take the start activity as
                                            // predecessor and skip the predecessor check.
                                            isValidTimeline = transitionList.Contains(";" + fromActivityID + ";");

                                            if (!isValidTimeline)
                                            {
                                                // For other activities the helper returns the
                                                // ";"-separated predecessor IDs and the ID of the
                                                // predecessor to date this activity from.
                                                GetPredecessorsAndActivityIDOfMaxDueDate(InCompleteActivities, fromActivityID, ProcessNav,
                                                                                  out preds, out predActivityID);

                                                if (preds != null && preds != "")
                                                {
                                                    string[] preds_arr = preds.Split(';');

                                                    isValidActivity = true;

                                                    // Every non-empty predecessor ID must already have
                                                    // been dequeued, and one unreached predecessor
                                                    // defers the activity. Example: for ";7;9;", Split
                                                    // gives "", "7", "9", "". The empty entries are
                                                    // skipped, and with 7 processed but 9 not, the
                                                    // result is false.
                                                    for (int i = 0; i < preds_arr.Length; i++)
                                                    {
                                                        if (preds_arr[i] != "" &&
                                                            !processedActivityIDs.ContainsKey(preds_arr[i]))
                                                        {
                                                            isValidActivity = false;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // An activity whose predecessor list comes back
                                                    // empty is deferred as well.
                                                    isValidActivity = false;
                                                }
                                            }
                                            else
                                            {
                                                predActivityID = fromActivityID_Start;
                                            }

                                            if (isValidActivity)
                                            {
                                                // Searches the dated list for the chosen
                                                // predecessor. It can be missing when that
                                                // predecessor was itself deferred, and then this
                                                // activity is deferred too.
                                                var filterOut = new ActivityFilter(predActivityID);

                                                Predicate<Activity> predMatch = null;
                                                predMatch = filterOut.FilterByActivityID;

                                                currentActivity =
                                                    InCompleteActivities.Find(predMatch);


                                                if (currentActivity != null)
                                                {
                                                    // The predecessor's status is read again from the
                                                    // process XML, not from the Activity object.
                                                    predActivityStatus =
                                                        activityNav.SelectSingleNode("ACTIVITY[ACTIVITYID='" +
                                                                                  currentActivity.ActivityID + "']/STATUS").Value;
                                                    // A finished predecessor hands over its actual end
                                                    // date, and an open one hands over its computed due
                                                    // date.
                                                    if (predActivityStatus.ToUpper() == "COMPLETED"
                                                        || predActivityStatus.ToUpper() == "CANCELLED")
                                                    {                                                 
                                                        startActDueDate = currentActivity.ActualEndDate;
                                                    }
                                                    else
                                                    {
                                                        startActDueDate = currentActivity.DueDate;
                                                    }

                                                    // A locked start with a stored STARTDATE overrides
                                                    // the date taken from the predecessor, and no buffer
                                                    // is added.
                                                    if (isActStartDateFixed && startActStartDateNav != null && startActStartDateNav.HasChildren)
                                                    {
                                                        startActDueDate = startActCalculatedDate;                                                        
                                                    }
                                                    else if (!isValidTimeline && isEndActivity.ToUpper() == "FALSE")
                                                    {
                                                        // Update the time by adding 2 days to the duedate when mutiple start and end activity present and previous is finish activity and isTimelineValid is FALSE and current activity is not finish.
                                                        bufferDuration = ConvertDaysToMinutes(2);

                                                        // For activities that are not direct successors of
                                                        // the start and not end activities, two days
                                                        // (through ConvertDaysToMinutes) are added with
                                                        // GetDueDate. Example: a predecessor due on the 10th
                                                        // gives GetDueDate(10th, two days' worth), under
                                                        // whatever calendar rules GetDueDate applies.
                                                        GetDueDate(startActDueDate, bufferDuration.ToString(), out startActDueDate);
                                                    }

                                                    // For non-end activities both branches compute the
                                                    // due date the same way: GetDueDate from the start
                                                    // date with DURATION. A duration of "0" makes the
                                                    // due date equal the start date.
                                                    if (!isValidTimeline && isEndActivity.ToUpper() == "FALSE")
                                                    {
                                                        if ((currentActDuration != "" || currentActDuration != null))
                                                            if (currentActDuration != "0")
                                                            {
                                                                GetDueDate(startActDueDate, currentActDuration, out updtEndActStart);
                                                            }
                                                            else
                                                            {
                                                                updtEndActStart = startActDueDate;
                                                            }
                                                    }
                                                        //End Activity date is not considered for Due Date Calculations
                                                    else if (isEndActivity.ToUpper() == "FALSE")
                                                    {
                                                        if (currentActDuration != "0")
                                                        {
                                                            GetDueDate(startActDueDate, currentActDuration, out updtEndActStart);
                                                        }
                                                        else
                                                        {
                                                            updtEndActStart = startActDueDate;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Any ENDACTIVITY value other than "false", in any
                                                        // letter case, lands here, so such an activity takes
                                                        // no time on the timeline.
                                                        updtEndActStart = startActDueDate;
                                                    }

                                                    if (containsSubProcess)
                                                    {
                                                        subProcessID = subProcessIDNav.Value;

                                                        // Moving to the WORKFLOWPROCESS element lets the
                                                        // recursive call find the subprocess ID among its
                                                        // descendants and then climb back to the same
                                                        // element.
                                                        subProcessIDNav.MoveToParent();

                                                        // The subprocess starts on this activity's computed
                                                        // start date. The recursive call computes and writes
                                                        // the subprocess's dates itself before returning. It
                                                        // also fills both out parameters, which this call
                                                        // sets again before it returns.
                                                        strAppReturn = NewCalculateTimeLine_ForCreateDeliverable(subProcessID, startActDueDate,
                                                                                            subProcessIDNav,
                                                                                            out TotalProcessDuration,
                                                                                            out UpdatedProcessDueDate);
                                                        // A non-null result is error XML from the
                                                        // subprocess, and it aborts the parent timeline
                                                        // without writing the parent's dates.
                                                        if (strAppReturn != null)
                                                        {
                                                            return strAppReturn;
                                                        }

                                                        // The subflow activity takes the subprocess total as
                                                        // its duration and the subprocess due date as its
                                                        // own, replacing the values computed above. A
                                                        // completed or cancelled subprocess reports its
                                                        // stored duration and actual end date instead.
                                                        currentActDuration = TotalProcessDuration;
                                                        totalPrcsDuration += Convert.ToInt64(TotalProcessDuration);

                                                        updtEndActStart = UpdatedProcessDueDate;
                                                    }

                                                    // Finished activities take their recorded
                                                    // ACTUALENDDATE, and open ones get the MinValue
                                                    // sentinel.
                                                    if (currentActStatus.ToUpper() == "COMPLETED"
                                                        || currentActStatus.ToUpper() == "CANCELLED")
                                                    {
                                                        if (startActStatus != null)
                                                        {
                                                            if (startActStatus.HasChildren)
                                                            {
                                                                // consider only the date for comparing StartDateLocked condition
                                                                day1 = System.Convert.ToInt32(startActStatus.SelectSingleNode("DAY").Value);
                                                                month1 = System.Convert.ToInt32(startActStatus.SelectSingleNode("MONTH").Value);
                                                                year1 = System.Convert.ToInt32(startActStatus.SelectSingleNode("YEAR").Value);
                                                                endActStartDate = new DateTime(year1, month1, day1);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        endActStartDate = new DateTime(1, 1, 1);
                                                    }

                                                    // Dated activities join the list that later
                                                    // predecessor lookups search and that is written
                                                    // back at the end.
                                                    forwardSearchActivity = new Activity(fromActivityID, startActDueDate, updtEndActStart, endActStartDate,
                                                        currentActInfoID, currentActDuration, currentActStatus);

                                                    if (containsSubProcess)
                                                    {
                                                        // ActivityType and ResourceRequestID are set only on
                                                        // activities built in the loop; the start activity
                                                        // gets neither.
                                                        forwardSearchActivity.ActivityType = "SUBFLOW";
                                                        forwardSearchActivity.ResourceRequestID = resourceRequestID;
                                                    }
                                                    else
                                                    {
                                                        forwardSearchActivity.ActivityType = "TASKMANUAL";
                                                        forwardSearchActivity.ResourceRequestID = resourceRequestID;
                                                    }
                                                    // True only for activities that are not completed or
                                                    // cancelled and that met the condition above.
                                                    forwardSearchActivity.Modified = startActModified;

                                                    InCompleteActivities.Add(forwardSearchActivity);
                                                }
                                                else
                                                { 
                                                    // The predecessor is not in the list yet, so the
                                                    // activity's data is queued for
                                                    // UpdateDependantActivities to date later.
                                                    actDependancy = new ActivityDependancy(fromActivityID, predActivityID,
                                                                                           currentActInfoID, currentActDuration,
                                                                                           currentActStatus);
                                                    actDependancy.ResourceRequestID = resourceRequestID;
                                                    ActivityDependancyQueue.Enqueue(actDependancy); 
                                                }

                                            }
                                            else
                                            {
                                                // Not all predecessors have been reached, so the
                                                // activity is deferred the same way, with the
                                                // predecessor ID the helper returned.
                                                actDependancy = new ActivityDependancy(fromActivityID, predActivityID,
                                                                                           currentActInfoID, currentActDuration,
                                                                                           currentActStatus);
                                                actDependancy.ResourceRequestID = resourceRequestID;
                                                ActivityDependancyQueue.Enqueue(actDependancy); 
                                            }
                                        }
                                    }

                                    if (ActivityDependancyQueue.Count > 0)
                                    {
                                        // Deferred activities are dated only after the walk, when
                                        // every reachable activity has been seen. The navigator,
                                        // the dated list and the queue are passed to the helper.
                                        UpdateDependantActivities(ProcessNav, null, InCompleteActivities, ActivityDependancyQueue);
                                    }
                                    if (!processStatus.ToUpper().Equals("COMPLETED") &&
                                        !processStatus.ToUpper().Equals("CANCELLED"))
                                    {
                                        // SortDueDates runs on the dated list before the process
                                        // due date is read from its last entry.
                                        SortDueDates(InCompleteActivities);
                                    }
                                }
                            }
                        }
                    }

                    //TO Update the corresponding Start and Due Date in XMl

                    actArrUpdtDueDate = InCompleteActivities.ToArray();

                    // The process due date is the DueDate of the last list entry, so it depends on
                    // the order SortDueDates leaves. With no transitions, only the start activity
                    // is in the list and its DueDate is used.
                    UpdatedProcessDueDate = actArrUpdtDueDate[actArrUpdtDueDate.Length - 1].DueDate;

                    // The total leaves out the start activity, end activities and, until their
                    // recursive totals are added, subflows.
                    TotalProcessDuration = totalPrcsDuration.ToString();

                    // Builds the update request for all dated activities and for the process
                    // itself. A null result means nothing is executed and the method returns null.
                    strAppReturn = UpdateProcessAndActivityDates(InCompleteActivities, ProcessInstanceID, currentProcessInfoID,
                        TotalProcessDuration, StartDate, UpdatedProcessDueDate,processStatus);

                    if (strAppReturn != null)
                    {
                        omInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                        // A non-null result from Execute is treated as failure and wrapped by
                        // PrepareErrorXML with the update-process error code.
                        strReturn = omInterface.Execute(ref strAppReturn); 

                        if (strReturn != null)
                        {
                            strReturn = PrepareErrorXML(strReturn, ErrorCodes.UpdateProcessFailedErrCode,
                            ErrorObjectType.Process);
                            return strReturn;
                        }
                    }

                    // strReturn is still null at this point, so a successful update returns null.
                    return strReturn;

                }

                // For a completed or cancelled process nothing is recalculated or written. The
                // stored DURATION is handed back, and the due date comes from ACTUALENDDATE when
                // one is stored.
                TotalProcessDuration = ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;

                startActStatus = ProcessNav.SelectSingleNode("ACTUALENDDATE");

                if (startActStatus != null)
                {
                    if (startActStatus.HasChildren)
                    {
                        // consider only the date for comparing StartDateLocked condition
                        day1 = System.Convert.ToInt32(startActStatus.SelectSingleNode("DAY").Value);
                        month1 = System.Convert.ToInt32(startActStatus.SelectSingleNode("MONTH").Value);
                        year1 = System.Convert.ToInt32(startActStatus.SelectSingleNode("YEAR").Value);
                        UpdatedProcessDueDate = new DateTime(year1, month1, day1);
                    }
                }
                // Always null on this path.
                return strReturn;
            }
            catch (Exception aExp_Calc)
            {
                // Only the process ID goes into the error context.
                strBldr = new StringBuilder(10);
                strBldr.Append("ProcessID = " + ProcessInstanceID);

                error = new ALError(ErrorCodes.UpdateProcessFailedErrCode,
                    "Exception in NewCalculateTimeLine_ForCreateDeliverable().",
                    ErrorObjectType.Process, "Entity",
                    ErrorType.Error, aExp_Calc, strBldr.ToString());

                strReturn = error.Serialize();

                ExceptionTracing.LogError(this.TenantName, strReturn);

                // Out parameters are reset, so a caller reading them after a failure gets MinValue
                // and null.
                UpdatedProcessDueDate = new DateTime();
                TotalProcessDuration = null;
                
                return strReturn;
            }
        }
        #endregion

        #region AL6.3.1

        /// <summary>
        /// This method creates a process.
        /// </summary>
        /// <param name="PackageDefinitionID">The LibraryProcessId or ProcessDefintionId.</param>
        /// <param name="ProcessDefinitionID">The ProcessDefintionId</param>
        /// <param name="InstantiateRDF">If true, adds the relevant data fields with updated primary key values to the process instance</param>
        /// <param name="str_SolutionName">Name of the solution.</param>
        /// <param name="XpdlDoc">Out parameter to return xpdl document</param>
        /// <param name="InputXML">Input xml which contains values for process metadata.</param>
        /// <param name="ProcessInstanceXML">Output process instance xml</param>
        /// <returns>Returns the error information</returns>
        public string CreateProcess(string PackageDefinitionID, string ProcessDefinitionID, bool InstantiateRDF,
                                    string str_SolutionName, out XmlDocument XpdlDoc,
                                    ref string InputXML,
                                    out string ProcessInstanceXML)
        {
            XmlDocument XpdlDoc_RDFDoc = null;
            XPathDocument inputDoc = null;
            string strXpdl = null;
            string strXpdl_RDF = null;
            string strReturn = null;
            XPathNavigator xpdlRDFNav = null;
            XPathNavigator xpdlNav = null;
            XPathNavigator ProcessMetaData = null;
            XPathNavigator inputDocNav = null;
            XmlNode RDF_ProcessNode = null;
            string query = null;
            string strProcessMetadataXml = null;

            System.DateTime BaseLibraryAsofDate;

            ALError error = null;
            StringBuilder strBldr = null;

            try
            {
                // Set first so that the failure paths without instance XML return null.
                ProcessInstanceXML = null;

                // InputXML is optional. Without it ProcessMetaData stays null, and
                // CreateProcess_ProcessInfoXML receives null metadata. The parameter is passed by
                // ref but this method does not change it.
                if (InputXML != null)
                {
                    StringReader aInputReader = new StringReader(InputXML);

                    // Create an XML document, load the literal and create the navigator.

                    inputDoc = new XPathDocument(aInputReader);

                    inputDocNav = inputDoc.CreateNavigator();

                    // Metadata is matched by a ProcessDefinitionID attribute on a top-level
                    // WORKFLOWPROCESS element. When nothing matches, ProcessMetaData is also null.
                    query = "WORKFLOWPROCESS[@ProcessDefinitionID='" + ProcessDefinitionID + "']";
                    ProcessMetaData = inputDocNav.SelectSingleNode(query);
                }

                // PackageDefinitionID must parse as an unsigned 64-bit number, or Convert.ToUInt64
                // throws into the catch block. A null return means the definition XML was fetched
                // into strXpdl.
                strReturn = GetProcessDefinitionByID(Convert.ToUInt64(PackageDefinitionID), ProcessDefinitionID, out strXpdl);

                if (strReturn == null)
                {
                    XpdlDoc = new XmlDocument();

                    XpdlDoc.LoadXml(strXpdl);

                    xpdlNav = XpdlDoc.CreateNavigator();

                    // The definition is matched by a WORKFLOWPROCESSID child element here, unlike
                    // the attribute used for the input metadata.
                    query = "WORKFLOWPROCESS[WORKFLOWPROCESSID='" + ProcessDefinitionID + "']";
                    xpdlRDFNav = xpdlNav.SelectSingleNode(query);

                    // Builds the instance metadata XML from the selected definition and the
                    // optional input metadata.
                    strReturn = CreateProcess_ProcessInfoXML(PackageDefinitionID, ProcessDefinitionID, xpdlRDFNav, ProcessMetaData,
                                                 str_SolutionName, out BaseLibraryAsofDate, out strProcessMetadataXml);

                    // Null or empty means success. On failure ProcessInstanceXML stays null, while
                    // XpdlDoc keeps the loaded definition.
                    if (string.IsNullOrEmpty(strReturn))
                    {
                        if (InstantiateRDF)
                        {
                            XpdlDoc_RDFDoc = new XmlDocument();
                            // The metadata XML is parsed again so that relevant data fields can be
                            // inserted into it.
                            XpdlDoc_RDFDoc.LoadXml(strProcessMetadataXml);

                            RDF_ProcessNode = XpdlDoc_RDFDoc.DocumentElement;

                            String processInstanceID = RDF_ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;

                            // Relevant data fields with updated primary key values are built from
                            // the instance's root node.
                            strXpdl_RDF = GetRDFXMLWithUpdatedPrimaryKeyValues(RDF_ProcessNode);

                            // Fields are merged only when both strings have content. Otherwise the
                            // root node is returned without them.
                            if (!String.IsNullOrEmpty(strXpdl_RDF) && !String.IsNullOrEmpty(strProcessMetadataXml))
                            {
                                if ((RDF_ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS")) == null)
                                {
                                    XmlNode relevantDatafieldNode = RDF_ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                                    // Appends a RELEVANTDATAFIELDS element as the last child by
                                    // rewriting InnerXml, which parses the existing children again
                                    // together with the new text.
                                    relevantDatafieldNode.InnerXml = relevantDatafieldNode.InnerXml + "<RELEVANTDATAFIELDS>" + strXpdl_RDF + "</RELEVANTDATAFIELDS>";
                                }
                                else
                                {
                                    // An existing RELEVANTDATAFIELDS element has its content
                                    // replaced, not merged with the new fields.
                                    RDF_ProcessNode.SelectSingleNode
                                    ("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS").
                                        InnerXml = strXpdl_RDF;
                                }

                            }

                            ProcessInstanceXML = RDF_ProcessNode.OuterXml;
                        }
                        else
                        {
                            // Without InstantiateRDF the metadata XML is returned exactly as
                            // CreateProcess_ProcessInfoXML produced it.
                            ProcessInstanceXML = strProcessMetadataXml;
                        }



                    }
                }
                else
                {
                    // When the definition lookup fails, both outputs are null and the lookup's
                    // error is returned.
                    XpdlDoc = null;
                    ProcessInstanceXML = null;
                }

                return strReturn;
            }
            catch (Exception aExp_Create)
            {
                strBldr = new StringBuilder(10);
                strBldr.Append("PackageDefinitionID = " + PackageDefinitionID +
                               " ProcessDefinitionID = " + ProcessDefinitionID + " InputXML = " + InputXML);

                // The whole input XML goes into the logged error context alongside both IDs.
                error = new ALError(ErrorCodes.CreateProcessInstanceErrCode, "Exception while creating Process.",
                                    ErrorObjectType.Process, "Entity",
                                    ErrorType.Error, aExp_Create, strBldr.ToString());

                strReturn = error.Serialize();

                ExceptionTracing.LogError(this.TenantName, strReturn);

                // After an exception XpdlDoc is an empty document, unlike the lookup-failure path,
                // which leaves it null.
                XpdlDoc = new XmlDocument();
                ProcessInstanceXML = null;

                return strReturn;
            }
        }

        #endregion

        #region Create Runtime Timeline From AL8.2 SP1 For Performance.

        /// <summary>
        /// This function will update the process duration to database
        /// </summary>
        /// <parameter name="ProcessID">Process ID</parameter>
        /// <parameter name="ProcessInfoID">Process Info ID </parameter>
        /// <parameter name="ProcessDuration">Process Duration</parameter>
        public string UpdateProcessDuration(string ProcessID, string ProcessInfoID, string ProcessDuration)
        {
            StringBuilder strInputBuilder = null;
            Welbeza.Framework.OMInterface omInterface = null;
            OperationQueue InterfaceQueue = null;
            Operation oper_Master = null;

            string strInput = null;
            string strOut = null;

            StringBuilder strProcessBuilder = null;
            string strProcessOutput = null;
            XPathDocument ProcessXmlDoc = null;
            XPathNavigator ProcessNav = null;

            ALError error = null;
            StringBuilder strBldr = null;


            try
            {
                strInputBuilder = new StringBuilder(250);

                // A single ENTITY/UPDATEDATA operation carries the update XML, and the queue
                // serializes it for Execute.
                oper_Master = new Operation("ENTITY", "UPDATEDATA");
                InterfaceQueue = new OperationQueue(false);
                omInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

                // Without a process information ID, it is first looked up by process ID, which
                // costs one extra search call.
                if (ProcessInfoID == null)
                {
                    strProcessBuilder = new StringBuilder(250);

                    // Searches the WORKFLOWPROCESS entity for a case-insensitive ID match without
                    // an authorization check. It selects the process ID and, through the
                    // PROCESS_INFORMATION relationship, the information ID. ProcessID is escaped
                    // with SecurityElement.Escape before insertion.
                    strProcessBuilder.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
													    <EXPRESSION>
			                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                                </EXPRESSION>		                                              
	                                                </SELECTLIST>		                                            
		                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
					                                            <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
				                                            </EXPRESSION>
													</SELECTLIST>	                                           
		                                            </RELATIONSHIP>
		                                            <FILTERLIST>
			                                            <FILTER>
				                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            <FILTERID>1</FILTERID>
			                                            </FILTER>
		                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>", SecurityElement.Escape(ProcessID));


                    // A non-null return is error XML and is passed straight back. The search
                    // result arrives in strOut.
                    strProcessOutput = omInterface.GetHierarchialData(strProcessBuilder.ToString(), ref strOut);

                    if (strProcessOutput != null)
                    {
                        return strProcessOutput;
                    }

                    ProcessXmlDoc = new XPathDocument(new StringReader(strOut));

                    ProcessNav = ProcessXmlDoc.CreateNavigator();

                    // Takes the information ID of the first matching process. If the search
                    // matched nothing, Value is read through a null navigator and throws into the
                    // catch block.
                    ProcessInfoID = ProcessNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;

                }

                // MODIFIED='TRUE' on both levels marks the process and its information record as
                // changed, and DURATION is the only data field sent. All three values are escaped,
                // so characters such as '<' or '&' are sent as entities.
                strInputBuilder.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
											<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
												<PROCESS_INFORMATION TYPE='RELATION'>
													<WORKFLOWPROCESSINFO MODIFIED='TRUE'>
														<WORKFLOWPROCESSINFOID>{1}</WORKFLOWPROCESSINFOID>
														<DURATION>{2}</DURATION>
													</WORKFLOWPROCESSINFO>
												</PROCESS_INFORMATION>
										</WORKFLOWPROCESS>", SecurityElement.Escape(ProcessID),
                                        SecurityElement.Escape(ProcessInfoID), SecurityElement.Escape(ProcessDuration));

                oper_Master.AddParameter("INPUTXML", strInputBuilder.ToString());

                InterfaceQueue.AddOperation(oper_Master);

                // The queue's XML holds the single operation with its INPUTXML parameter.
                strInput = InterfaceQueue.Xml;

                // strOut is reused here because its search result is no longer needed. The caller
                // receives Execute's result unchanged.
                strOut = omInterface.Execute(ref strInput);

                return strOut;
            }
            catch (Exception aExp_UpdateProcess)
            {
                strBldr = new StringBuilder(10);
                strBldr.Append("ProcessID = " + ProcessID);

                error = new ALError(ErrorCodes.UpdateProcessFailedErrCode,
                    "Exception while updating process duration.",
                    ErrorObjectType.Process, "Entity",
                    ErrorType.Error, aExp_UpdateProcess, strBldr.ToString());

                strOut = error.Serialize();

                ExceptionTracing.LogError(this.TenantName, strOut);

                // The exception is logged under the tenant name and returned as serialized ALError
                // XML with the update-process error code.
                return strOut;
            }


        }

        #endregion
    }

}
