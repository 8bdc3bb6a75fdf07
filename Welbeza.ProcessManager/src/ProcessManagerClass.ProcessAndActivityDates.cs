/*
 * Works out and saves the schedule dates of a workflow process and its activities. It does this by
 * writing UPDATEDATA operations into one INPUTXML request that ends with a TRANSACTION flag.
 * UpdateDependantActivities drains a queue of dependencies and places each activity after its
 * latest-ending predecessor, using the shared activity list. It then adds the new activity to that
 * list with Modified set. UpdateProcessAndActivityDates writes only activities whose Modified flag
 * is set, so the activities scheduled this way are the ones it serializes. Predecessors come from
 * the PROCESS_TRANSITION section through XPath, and the sort helpers order activities by due date
 * so the last element is the latest.
 */
#region Using Directives
using System;
using System.Data;
using System.Xml.XPath;
using Welbeza.Framework;
using System.Collections.Generic;
using System.Text;
#endregion

namespace Welbeza.ProcessManager
{
	///<summary>
	///This is ProcessManagerClass class which talks to NF-Engine or can used to 
	///create the dll for NET.
	///</summary>
	public partial class ProcessManagerClass : WelbezaBase
	{
        //PM Cl --> UpdateProcessAndActivityDates()
        private String UpdateProcessAndActivityDates(List<Activity> ActList,
                                                    String ProcessInstanceID,
                                                    String ProcessInfoID,
                                                    String TotalProcessDuration,
                                                    DateTime ProcessStartDate,
                                                    DateTime UpdatedProcessDueDate,
                                                    String str_ProcessStatus)
        {
            // Builds the update request and returns it as a string without executing it. The
            // process operation comes first, then one OPERATION per Modified activity in list
            // order, then the closing TRANSACTION element. The 500 passed below is only the
            // builder's starting capacity.
            StringBuilder inputXML = null;

            inputXML = new StringBuilder(500);
            // IDs and durations are concatenated as they are, so they must already be text that
            // fits inside XML elements.
            inputXML.Append(@"<INPUTXML>
				                        <OPERATION>
				                        <OBJECTNAME>ENTITY</OBJECTNAME>
				                        <METHOD>UPDATEDATA</METHOD>
				                        <PARAM Name='INPUTXML'>
					                        <WORKFLOWPROCESS MODIFIED='TRUE'>
						                        <WORKFLOWPROCESSID>" + ProcessInstanceID + @"</WORKFLOWPROCESSID>");

            // STARTDATE is written only when the status is NEW or DRAFT, compared in upper case.
            // For any other status, or a null or empty one, the stored start date is left alone
            // and only the due date and duration below are changed.
            if (!string.IsNullOrEmpty(str_ProcessStatus))
            {
                if (((str_ProcessStatus.ToUpper() == "NEW") || (str_ProcessStatus.ToUpper() == "DRAFT")) && m_SetBaselineForCreateDeliverable)
                {
                    // In baseline mode the baseline start equals the start date, and the baseline
                    // end equals the newly computed due date.
                    inputXML.Append(@"<STARTDATE>
							               <DAY>" + ProcessStartDate.Day + @"</DAY><MONTH>" + ProcessStartDate.Month + @"</MONTH><YEAR>" + ProcessStartDate.Year + @"</YEAR></STARTDATE>
                                         <BASESTARTDATE>
							               <DAY>" + ProcessStartDate.Day + @"</DAY><MONTH>" + ProcessStartDate.Month + @"</MONTH><YEAR>" + ProcessStartDate.Year + @"</YEAR></BASESTARTDATE>
                                         <BASEENDDATE>
							               <DAY>" + UpdatedProcessDueDate.Day + @"</DAY><MONTH>" + UpdatedProcessDueDate.Month + @"</MONTH><YEAR>" + UpdatedProcessDueDate.Year + @"</YEAR></BASEENDDATE>");

                }
                else if (((str_ProcessStatus.ToUpper() == "NEW") || (str_ProcessStatus.ToUpper() == "DRAFT")) && !m_SetBaselineForCreateDeliverable)
                {
                    inputXML.Append(@"<STARTDATE>
							               <DAY>" + ProcessStartDate.Day + @"</DAY><MONTH>" + ProcessStartDate.Month + @"</MONTH><YEAR>" + ProcessStartDate.Year + @"</YEAR></STARTDATE>");
                }
            }
            
            // DUEDATE is always written. Each date is split into DAY, MONTH and YEAR integers, so
            // the time of day is dropped and numbers are not zero-padded. The total duration goes
            // to the process information relation identified by ProcessInfoID.
            inputXML.Append(@"
						                <DUEDATE>
								               <DAY>" + UpdatedProcessDueDate.Day + @"</DAY><MONTH>" + UpdatedProcessDueDate.Month + @"</MONTH><YEAR>" + UpdatedProcessDueDate.Year + @"</YEAR></DUEDATE>
				                        <PROCESS_INFORMATION TYPE='RELATION'>
					                        <WORKFLOWPROCESSINFO MODIFIED='TRUE'><WORKFLOWPROCESSINFOID>" + ProcessInfoID + "</WORKFLOWPROCESSINFOID><DURATION>" + TotalProcessDuration + @"</DURATION></WORKFLOWPROCESSINFO>
				                        </PROCESS_INFORMATION>
			                        </WORKFLOWPROCESS>
		                        </PARAM>
		                        </OPERATION>");

            // Unmodified activities produce nothing. If no activity is Modified, the request holds
            // only the process operation.
            foreach (Activity ActObj in ActList)
            {
                if (ActObj.Modified)
                {
                    inputXML.Append(@"<OPERATION>
								                            <OBJECTNAME>ENTITY</OBJECTNAME>
								                            <METHOD>UPDATEDATA</METHOD>
								                            <PARAM Name='INPUTXML'>
									                            <ACTIVITY MODIFIED='TRUE'>
										                            <ACTIVITYID>" + ActObj.ActivityID + @"</ACTIVITYID>");
                    // Uses the same NEW or DRAFT rule as the process, tested against this
                    // activity's own Status. The baseline switch is still the class-wide
                    // m_SetBaselineForCreateDeliverable.
                    if (!string.IsNullOrEmpty(ActObj.Status))
                    {
                        //if draft, then modify the start date of the activity
                        if (((ActObj.Status.ToUpper() == "NEW") || (ActObj.Status.ToUpper() == "DRAFT")) && m_SetBaselineForCreateDeliverable)
                        {
                            inputXML.Append(@"<STARTDATE>
							                               <DAY>" + ActObj.StartDate.Day + @"</DAY><MONTH>" + ActObj.StartDate.Month + @"</MONTH><YEAR>" + ActObj.StartDate.Year + @"</YEAR></STARTDATE>
                                                             <BASESTARTDATE>
                                                            <DAY>" + ActObj.StartDate.Day + @"</DAY><MONTH>" + ActObj.StartDate.Month + @"</MONTH><YEAR>" + ActObj.StartDate.Year + @"</YEAR>
                                                             </BASESTARTDATE>
                                                             <BASEENDDATE>
							                                    <DAY>" + ActObj.DueDate.Day + @"</DAY><MONTH>" + ActObj.DueDate.Month + @"</MONTH><YEAR>" + ActObj.DueDate.Year + @"</YEAR></BASEENDDATE>");
                        }
                        else if (((ActObj.Status.ToUpper() == "NEW") || (ActObj.Status.ToUpper() == "DRAFT")) && !m_SetBaselineForCreateDeliverable)
                        {
                            inputXML.Append(@"<STARTDATE>
							                               <DAY>" + ActObj.StartDate.Day + @"</DAY><MONTH>" + ActObj.StartDate.Month + @"</MONTH><YEAR>" + ActObj.StartDate.Year + @"</YEAR></STARTDATE>
									                        ");
                        }
                    }
				
                    // Due date and duration are written for every Modified activity, whatever its
                    // status.
                    inputXML.Append(@"<DUEDATE>
							                               <DAY>" + ActObj.DueDate.Day + @"</DAY><MONTH>" + ActObj.DueDate.Month + @"</MONTH><YEAR>" + ActObj.DueDate.Year + @"</YEAR></DUEDATE>
								                            <ACTIVITY_INFORMATION TYPE='RELATION'>
								                            <ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>" + ActObj.ActivityInfoID + "</ACTIVITYINFORMATIONID><DURATION>" + ActObj.Duration + @"</DURATION></ACTIVITYINFORMATION>
								                            </ACTIVITY_INFORMATION>");

                    //if there is a resource request associated
                    if (!string.IsNullOrEmpty(ActObj.ResourceRequestID) && ActObj.ActivityType.ToUpper() == "TASKMANUAL")
                    {
                         // The resource request's FROMDATE and TODATE copy the activity's start
                         // and due dates. This happens only for TASKMANUAL activities with a
                         // resource request ID. UpdateDependantActivities marks subflow activities
                         // as SUBFLOW, so their resource requests are not moved here.
                         inputXML.Append(@"<ACTIVITY_RESOURCEREQUEST TYPE='RELATION'>
                                                                    <RESOURCEREQUEST MODIFIED='TRUE'>
                                                                        <RESOURCEREQUESTID>" + ActObj.ResourceRequestID + @"</RESOURCEREQUESTID>
                                                                        <FROMDATE>
                                                                           <DAY>" + ActObj.StartDate.Day + @"</DAY><MONTH>" + ActObj.StartDate.Month + @"</MONTH><YEAR>" + ActObj.StartDate.Year + @"</YEAR>
                                                                        </FROMDATE>
                                                                        <TODATE>
                                                                            <DAY>" + ActObj.DueDate.Day + @"</DAY><MONTH>" + ActObj.DueDate.Month + @"</MONTH><YEAR>" + ActObj.DueDate.Year + @"</YEAR>
                                                                        </TODATE>
                                                                    </RESOURCEREQUEST>
                                                               </ACTIVITY_RESOURCEREQUEST>"); 
                    }

					// Closes the ACTIVITY, PARAM and OPERATION elements opened at the start of
					// this activity. Every branch above must leave the elements balanced before
					// this point.
					inputXML.Append(@"</ACTIVITY>
						                                </PARAM>
						                            </OPERATION>");
                }
            }
			inputXML.Append(@"<TRANSACTION>TRUE</TRANSACTION>
					                        </INPUTXML>");

            return inputXML.ToString();
        }

        private int CompareActivityDueDates(Activity AObj1, Activity AObj2)
        {
            // Sorts in ascending DueDate order: the result is negative when the first activity is
            // due earlier. This is why callers read the last element after sorting as the latest
            // one.
            return AObj1.DueDate.CompareTo(AObj2.DueDate);
        }

        private int CompareActivityEndDates(Activity AObj1, Activity AObj2)
        {
            return AObj1.DueDate.CompareTo(AObj2.ActualEndDate);
        }

        private void GetPredecessorsAndActivityIDOfMaxDueDate(List<Activity> ActivityList, String ActivityID,
            XPathNavigator ProcessNav, out String PredecessorList, out String ActivityIDOfMaxDueDate)
        {
            // Reports the activities that transition into ActivityID, as a semicolon-separated ID
            // list, plus the ID of the one with the latest due date. Both outputs stay null when
            // there is no PROCESS_TRANSITION node or no predecessor. They also stay null when any
            // predecessor is not yet in ActivityList, so callers must check for null.
            XPathNavigator TransitionNav = null;
            XPathNavigator TransitionEntryNav = null;
          
            XPathNodeIterator iterator = null;

            StringBuilder predecessorList = null;
            String expression = null;
            Activity AObj = null;
            Activity found = null;
            Activity[] ActArray = null;
            List<Activity> temporaryActList = null;

            int nodeCount = 0;
          
            ActivityIDOfMaxDueDate = null;
            PredecessorList = null;

            predecessorList = new System.Text.StringBuilder();
            temporaryActList = new List<Activity>();

            TransitionNav = ProcessNav.SelectSingleNode("PROCESS_TRANSITION");

            if (TransitionNav != null)
            {
                // Selects the source activity of every TRANSITION whose target ACTIVITYID matches.
                // The ID sits inside single quotes, so it must not contain one itself.
                expression = "TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + ActivityID +"']/FROMACTIVITY/ACTIVITY";
                int loopIndex = 0;
                iterator = TransitionNav.Select(expression);
                // The node count lets the loop recognise the last predecessor and leave off its
                // separator. With three predecessors A, B and C, indexes 0 and 1 get a trailing
                // ";" and index 2 does not, giving "A;B;C".
                nodeCount = iterator.Count;
                 loopIndex = 0;
                 while (iterator.MoveNext())
                 {
                     TransitionEntryNav = iterator.Current;
                     if (loopIndex < nodeCount - 1)
                     {
                         predecessorList.AppendFormat("{0};", TransitionEntryNav.SelectSingleNode("ACTIVITYID").Value);
                     }
                     else
                     {
                         predecessorList.AppendFormat("{0}", TransitionEntryNav.SelectSingleNode("ACTIVITYID").Value);
                     }
                     loopIndex++;

                    // Looks the predecessor up in ActivityList by the node's string Value through
                    // ActivityFilter.FilterByActivityID. List.Find returns the first match or
                    // null.
                    ActivityFilter filter = new ActivityFilter(iterator.Current.Value);
                    Predicate<Activity> pred = new Predicate<Activity>(filter.FilterByActivityID);
                    found = ActivityList.Find(pred);

                    if (found != null)
                    {
                        AObj = found;
                        // An ActualEndDate equal to the default new DateTime(1, 1, 1) means no
                        // actual end has been recorded. When one is recorded, it replaces DueDate
                        // on the object held in ActivityList itself, so the change remains after
                        // this method returns.
                        if (AObj.ActualEndDate != new DateTime(1, 1, 1))
                        {
                            AObj.DueDate = AObj.ActualEndDate;
                        }
                       temporaryActList.Add(AObj);
                    }
                    else
                    {
                        // Returning here leaves both outputs null, even if some predecessor IDs
                        // were already appended to the builder.
                        return;
                    }
                    
                }

                //now take the maximum duedate predecessor
                if (temporaryActList.Count > 0)
                {
                     // After the ascending sort, the last element has the latest due date.
                     // List.Sort is not stable, so when due dates tie, which of the tied
                     // activities ends up last is not fixed.
                     SortDueDates(temporaryActList);
                    ActArray = temporaryActList.ToArray();
                    AObj = ActArray[ActArray.Length-1];
                    ActivityIDOfMaxDueDate = AObj.ActivityID;
                     // PredecessorList is assigned only on this path, together with
                     // ActivityIDOfMaxDueDate.
                     PredecessorList = predecessorList.ToString();
                }
            }
            
        }

        // To be used to find match for current activity ID in passed Activity list
        private static Activity FindActivityIDInList(Activity AObj, String ActivityID)
        {
            // Returns the activity itself when its ID equals ActivityID by ordinary string
            // equality, and null otherwise.
            if (AObj.ActivityID == ActivityID)
            {
                return AObj;
            }
            else
            {
                return null;
            }
        }

       
        private void SortDueDates(List<Activity> ActList)
        {
            // Sorts the caller's list in place, ascending by DueDate, so the latest-due activity
            // ends up last.
            Comparison<Activity> cmpr = null;
            cmpr = new Comparison<Activity>(CompareActivityDueDates);
            ActList.Sort(cmpr);
        }

        private void SortEndDates(List<Activity> ActList)
        {
             // Uses CompareActivityDueDates as well, so the list is ordered by DueDate exactly as
             // SortDueDates orders it.
             Comparison<Activity> cmpr = null;
            cmpr = new Comparison<Activity>(CompareActivityDueDates);
            ActList.Sort(cmpr);
        }


        //method to handle processes with only activities start and end.
        private String UpdateProcessWithOnlyStartAndEndActivity(XPathNavigator ProcessNav, DateTime ProcessStartDate, out String Duration, out DateTime ProcessDueDate)
        {
            // Handles a process that has only start and end activities. It sets the process start
            // and due dates from the process's overall duration and pins every activity to the
            // process start date with zero duration. It then executes the request itself. It
            // returns null on success or the error XML from PrepareErrorXML, and hands back
            // Duration and ProcessDueDate through its out parameters.
            StringBuilder updateProcessInputXML = null;
            XPathNavigator ActivityNav = null;
            XPathNodeIterator iterator = null;

			String ProcessInfoID = null;
            String strResult = null;
			String inputxml = null;

            OMInterface NFOMobj = null;

            updateProcessInputXML = new StringBuilder(400);

			// Both outputs get defaults first: the due date equals the start date and the duration
			// is "0". The "0" stays if the process has no DURATION node. GetDueDate then
			// overwrites ProcessDueDate.
			ProcessDueDate = ProcessStartDate;
            Duration = "0";
            
            // The WORKFLOWPROCESSINFOID node is required. If it is missing, SelectSingleNode
            // returns null and reading Value throws NullReferenceException.
            ProcessInfoID = ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;

			//fetch the duration of the overall process
			if (ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION") != null)
			{
				Duration = ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;
			}

			//update the due date against this duration
			GetDueDate(ProcessStartDate, Duration, out ProcessDueDate);

            updateProcessInputXML.Append(@"<INPUTXML>
					                    <OPERATION>
					                    <OBJECTNAME>ENTITY</OBJECTNAME>
					                    <METHOD>UPDATEDATA</METHOD>
					                    <PARAM Name='INPUTXML'>
						                    <WORKFLOWPROCESS MODIFIED='TRUE'>
							                    <WORKFLOWPROCESSID>" + ProcessNav.SelectSingleNode("WORKFLOWPROCESSID").Value + @"</WORKFLOWPROCESSID>
							                    <STARTDATE>
								                    <DAY>" + ProcessStartDate.Day + @"</DAY>
								                    <MONTH>" + ProcessStartDate.Month + @"</MONTH>
								                    <YEAR>" + ProcessStartDate.Year + @"</YEAR>
								                    </STARTDATE>
							                    <DUEDATE>
								                    <DAY>" + ProcessDueDate.Day + @"</DAY>
								                    <MONTH>" + ProcessDueDate.Month + @"</MONTH>
								                    <YEAR>" + ProcessDueDate.Year + @"</YEAR>					
							                    </DUEDATE>");

            //start added for baseline:12-02-2009
            if (m_SetBaselineForCreateDeliverable)
            {
                // The process baseline spans from the start date to the due date computed from the
                // duration.
                updateProcessInputXML.Append(@"<BASESTARTDATE>
						                    <DAY>" + ProcessStartDate.Day + @"</DAY>
						                    <MONTH>" + ProcessStartDate.Month + @"</MONTH>
						                    <YEAR>" + ProcessStartDate.Year + @"</YEAR>					
					                    </BASESTARTDATE>
					                    <BASEENDDATE>
						                    <DAY>" + ProcessDueDate.Day + @"</DAY>
						                    <MONTH>" + ProcessDueDate.Month + @"</MONTH>
						                    <YEAR>" + ProcessDueDate.Year + @"</YEAR>					
					                    </BASEENDDATE>");
            }//end added for baseline:12-02-2009

            updateProcessInputXML.Append(@"<PROCESS_INFORMATION TYPE='RELATION'>
								                    <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
                                                        <WORKFLOWPROCESSINFOID>" + ProcessInfoID + @"</WORKFLOWPROCESSINFOID>
								                        <DURATION>" + Duration + @"</DURATION>
								                    </WORKFLOWPROCESSINFO>
							                    </PROCESS_INFORMATION>
						                    </WORKFLOWPROCESS>
					                    </PARAM>
				                    </OPERATION>");

            // Every activity under PROCESS_ACTIVITY is updated, because this path reads the XML
            // directly and has no Modified list.
            iterator = ProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY");
            while (iterator.MoveNext())
            {
                ActivityNav = iterator.Current;
                // STARTDATE and DUEDATE both take the process start date, so each activity takes
                // no time. The baseline end written below still uses the process due date.
                updateProcessInputXML.Append(@"<OPERATION>
							                            <OBJECTNAME>ENTITY</OBJECTNAME>
							                            <METHOD>UPDATEDATA</METHOD>
							                            <PARAM Name='INPUTXML'>
								                            <ACTIVITY MODIFIED='TRUE'>
									                            <ACTIVITYID>" + ActivityNav.SelectSingleNode("ACTIVITYID").Value + @"</ACTIVITYID>
									                            <STARTDATE>
										                            <DAY>" + ProcessStartDate.Day + @"</DAY>
										                            <MONTH>" + ProcessStartDate.Month + @"</MONTH>
										                            <YEAR>" + ProcessStartDate.Year + @"</YEAR>
									                            </STARTDATE>
									                            <DUEDATE>
										                            <DAY>" + ProcessStartDate.Day + @"</DAY>
										                            <MONTH>" + ProcessStartDate.Month + @"</MONTH>
										                            <YEAR>" + ProcessStartDate.Year + @"</YEAR>
									                            </DUEDATE>");

                //start added for baseline:12-02-2009
                if (m_SetBaselineForCreateDeliverable)
                {
                    updateProcessInputXML.Append(@"<BASESTARTDATE>
                                                                        <DAY>" + ProcessStartDate.Day + @"</DAY>
                                                                        <MONTH>" + ProcessStartDate.Month + @"</MONTH>
                                                                        <YEAR>" + ProcessStartDate.Year + @"</YEAR>
					                                    </BASESTARTDATE>
					                                    <BASEENDDATE>
						                                        <DAY>" + ProcessDueDate.Day + @"</DAY>
                                                                        <MONTH>" + ProcessDueDate.Month + @"</MONTH>
                                                                        <YEAR>" + ProcessDueDate.Year + @"</YEAR>
					                                    </BASEENDDATE>");
                }//end added for baseline:12-02-2009

                // The activity duration is always set to "0" here, matching the identical start
                // and due dates.
                updateProcessInputXML.Append(@"<ACTIVITY_INFORMATION TYPE='RELATION'>
						                            <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                                        <ACTIVITYINFORMATIONID>" + ActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value + @"</ACTIVITYINFORMATIONID>
							                            <DURATION>0</DURATION>
						                            </ACTIVITYINFORMATION>
					                            </ACTIVITY_INFORMATION>
				                            </ACTIVITY>
				                            </PARAM>
				                         </OPERATION>");
            }

			updateProcessInputXML.Append(@"<TRANSACTION>TRUE</TRANSACTION>
				                        </INPUTXML>");

			inputxml = updateProcessInputXML.ToString();

			if((inputxml != null) && (strResult == null))
			{
				NFOMobj=new OMInterface(UserID, CurrentLanguage, TenantName);
				// Execute takes the request by ref. A non-null result is treated as an error and
				// wrapped with the workflow-process update error code and object type. A null
				// result means success and is returned unchanged.
				strResult=NFOMobj.Execute(ref inputxml);
				if(strResult!=null)
				{
                    strResult = PrepareErrorXML(strResult, ErrorCodes.ErrorUpdateWorkflowProcessdetails, ErrorObjectType.ObjectWorkflowProcess);
					return strResult;
				}
			}

			return strResult;


        }

        //method to calculate the dates of activities that depend on already scheduled predecessors
        private void UpdateDependantActivities(XPathNavigator ProcessNav, String str_FilePath,
            List<Activity> ActivityList, Queue<ActivityDependancy> ActivityDepQ)
        {
            // Drains the dependency queue and schedules each dependant activity once all its
            // predecessors appear in ActivityList. Each activity is appended with Modified set, so
            // items later in the queue can use it as a predecessor. Any items the loop gives up on
            // remain in ActivityDepQ when the method returns.
            String dependantActivityID = null;
            String expression = null;
            XPathNavigator ActivitiesNav = null;
            XPathNavigator ActivityNav = null;
            XPathNavigator TransitionNav = null;
            XPathNavigator SubflowNav = null;
            XPathNavigator ResourceRequestNav = null;
            XPathNodeIterator iterator = null;
            List<Activity> predecessorActList = null;
            Activity AObj = null;
            Activity found = null;
            Activity NewObj = null;
            Activity[] ActArray = null;
            String subflowDuration = null;
            bool allPredecessorsFound = true;
            int deferredCount = 0;
            String resourceRequestID = null;
            DateTime activityStartDate, activityDueDate;
            ActivityDependancy dependancy = null;

            ActivitiesNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY");
            // PROCESS_TRANSITION must exist, because TransitionNav is used without a null check
            // inside the loop.
            TransitionNav = ProcessNav.SelectSingleNode("PROCESS_TRANSITION");

            // Each item whose predecessors are not all scheduled goes back to the end of the
            // queue. The loop ends once the queue is empty, or once every remaining item has been
            // put back without any activity being scheduled in between.
            while (ActivityDepQ.Count > 0 && deferredCount < ActivityDepQ.Count)
            {
                allPredecessorsFound = true;
                dependancy = ActivityDepQ.Dequeue();
                predecessorActList = new List<Activity>();
                dependantActivityID = dependancy.DependantActivityID;

                // Gathers every activity that transitions into the dependant activity, using the
                // same XPath shape as GetPredecessorsAndActivityIDOfMaxDueDate.
                expression = "TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + dependantActivityID + "']/FROMACTIVITY/ACTIVITY";
                iterator = TransitionNav.Select(expression);
                // Each queued activity needs at least one incoming transition. With none,
                // predecessorActList stays empty and the last-element lookup below throws.
                while (iterator.MoveNext())
                {
                    // Matches the predecessor by the node's string Value against activities
                    // already scheduled in ActivityList.
                    ActivityFilter filter = new ActivityFilter(iterator.Current.Value);
                    Predicate<Activity> pred = new Predicate<Activity>(filter.FilterByActivityID);
                    found = ActivityList.Find(pred);

                    if (found != null)
                    {
                        AObj = found;
                        predecessorActList.Add(AObj);
                    }
                    else
                    {
                        //predecessor not yet scheduled, process this activity later
                        ActivityDepQ.Enqueue(dependancy);
                        // Counts deferrals made since the last successful scheduling. With three
                        // items left and none schedulable, the count goes 1, 2, 3, and the while
                        // condition fails once it equals the queue count of 3.
                        deferredCount++;
                        allPredecessorsFound = false;
                        // Stops at the first missing predecessor. The partial list is rebuilt from
                        // scratch when the item comes round again.
                        break;
                    }
                }

                if (allPredecessorsFound)
                {
                    resourceRequestID = string.Empty;

                    //take the predecessor with the maximum due date
                    SortDueDates(predecessorActList);
                    // Takes the predecessor with the latest due date. Unlike
                    // GetPredecessorsAndActivityIDOfMaxDueDate, no actual end date is substituted
                    // here.
                    ActArray = predecessorActList.ToArray();
                    AObj = ActArray[ActArray.Length - 1];

                    // Finds the activity's own node under PROCESS_ACTIVITY. resourceRequestID
                    // stays an empty string when the activity has no resource request.
                    ActivityNav = ActivitiesNav.SelectSingleNode("ACTIVITY[ACTIVITYID='" + dependantActivityID + "']");
                    ResourceRequestNav = ActivityNav.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST");
                    if (ResourceRequestNav != null)
                    {
                        resourceRequestID = ResourceRequestNav.SelectSingleNode("RESOURCEREQUESTID").Value;
                    }

                    // An end activity takes its predecessor's start date and due date with
                    // duration "0", so it ends exactly when its latest predecessor ends.
                    if ((ActivityNav != null) && (ActivityNav.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "TRUE"))
                    {
                        NewObj = new Activity(dependantActivityID, AObj.StartDate, AObj.DueDate, ActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value, "0", ActivityNav.SelectSingleNode("STATUS").Value);
                    }
                    else if (ActivityNav != null)
                    {
                        // The start date is GetDueDate applied to the latest predecessor's due
                        // date, with a gap of two days converted by ConvertDaysToMinutes and
                        // passed as a duration string.
                        long gapDuration = ConvertDaysToMinutes(2);
                        GetDueDate(AObj.DueDate, gapDuration.ToString(), out activityStartDate);

                        SubflowNav = ActivityNav.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");
                        if (SubflowNav != null)
                        {
                            // For a subflow, NewCalculateTimeLine works out the subflow process's
                            // timeline from the computed start date. It returns the subflow's
                            // duration and due date, which become this activity's duration and due
                            // date.
                            NewCalculateTimeLine(SubflowNav.Value, activityStartDate, str_FilePath, out subflowDuration, out activityDueDate);
                            NewObj = new Activity(dependantActivityID, activityStartDate, activityDueDate, ActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value, subflowDuration, ActivityNav.SelectSingleNode("STATUS").Value);
                            NewObj.ActivityType = "SUBFLOW";
                            NewObj.ResourceRequestID = resourceRequestID;
                        }
                        else
                        {
                            // For an ordinary activity, the due date is its own DURATION applied
                            // from the computed start date. Marking it TASKMANUAL lets
                            // UpdateProcessAndActivityDates move its resource request dates.
                            GetDueDate(activityStartDate, ActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value, out activityDueDate);
                            NewObj = new Activity(dependantActivityID, activityStartDate, activityDueDate, ActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value, ActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value, ActivityNav.SelectSingleNode("STATUS").Value);
                            NewObj.ActivityType = "TASKMANUAL";
                            NewObj.ResourceRequestID = resourceRequestID;
                        }
                    }

                    // Setting Modified makes UpdateProcessAndActivityDates serialize this
                    // activity. Resetting deferredCount lets items that were put back earlier be
                    // tried again now that a new predecessor exists.
                    NewObj.Modified = true;
                    ActivityList.Add(NewObj);
                    deferredCount = 0;
                }
            }
        }

        private bool GetActivity_ModifiedFlagValue(Activity AObj)
        {
            // Predicate that selects activities whose Modified flag is set.
            return AObj.Modified;
        }

        private void GetModifiedActivities(List<Activity> ActList)
        {
            Predicate<Activity> pred = null;
            pred = new Predicate<Activity>(GetActivity_ModifiedFlagValue);
            ActList.FindAll(pred);
        }

        private bool GetActivtiyInfo(List<ActivityTLStatus> ActivityStatusList, String SuccessorActivityID)
        {
            // Scans the list in order and returns true at the first entry whose ActivityID equals
            // SuccessorActivityID. An empty list returns false.
            for (int index = 0; index < ActivityStatusList.Count; index++)
            {
                if (ActivityStatusList[index].ActivityID == SuccessorActivityID)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
