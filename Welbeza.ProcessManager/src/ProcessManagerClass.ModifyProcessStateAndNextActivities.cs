/*
 * Updates the state of a workflow process and its subflow activity, and starts the activities that
 * follow a finished one. ModifyProcessState builds one ENTITY UPDATEDATA request for the process
 * and, if given, its subflow activity, stamping start or end dates by status, and sends it through
 * OMInterface. StartNextActivities runs in two phases. First it walks the transitions leaving an
 * activity and queues ready targets in hashtables, using GetCurrentStatus and the condition
 * checks. Then it updates start dates and timelines and activates each queued target. The
 * string-returning methods return null on success and an error collection XML string on failure.
 */
#region "namespaces used in Prcessmanager.cs file"
using System;
using System.Diagnostics;
using System.Xml; 
using System.Web;
using Welbeza.Framework;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using Welbeza.Services.Engines;
#endregion
#region "Welbeza.ProcessManager namespace"
namespace Welbeza.ProcessManager
{
	#region "ProcessManagerClass Class"
	public partial class ProcessManagerClass : WelbezaBase
	{
        #region ModifyProcessState
        /// <summary>
        /// Function to modify the process and the subflow activity state based on the state of the process.
        /// Process state could be 'ACTIVE','SUBMISSION IN PROGRESS','COMPLETED' or 'CANCELLED'.
        /// </summary>
        private string ModifyProcessState(System.UInt64 WorkflowProcessID, string ProcessStatus,string PrevStatus, System.Xml.XPath.XPathNavigator SubFlowActivityNavigator)
        {
            // Holds the reply of om.Execute; null is treated as success, and anything else is
            // wrapped into an error collection below.
            string str_modifyAct_returnXML = null;
            OMInterface om = null;
            string str_InputXML = null;
            StringBuilder str_modifyAct_InputXML = new StringBuilder(10);
            // Both dates are assigned on every path of the branch below, which the compiler
            // requires before the status branches read them.
            DateTime actualStartDate, actualEndDate;
            // The six date parts are shared by the start-date parse and the end-date parse, so the
            // end-date parse overwrites the start-date values.
            int day = 0;
            int month = 0;
            int year = 0;
            int hour = 0;
            int minute = 0;
            int second = 0;

            XPathNavigator actualStartDateNode = null;
            XPathNavigator actualEndDateNode = null;
            XPathNavigator activityInfomationNode = null;
            string str_ActivityInfoId = null;
            string str_startMode = null;
            
            StringDictionary dictErrInfo = null;
            ALEngineError objErrors = null;

            str_modifyAct_InputXML = new StringBuilder(10);

            // ProcessStatus is written exactly as passed, so its casing is what gets stored; the
            // comparisons below go through ToUpper and are case-insensitive.
            str_modifyAct_InputXML.Append(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                            <WORKFLOWPROCESSID>" + WorkflowProcessID.ToString() + @"</WORKFLOWPROCESSID>
                                            <STATUS>" + ProcessStatus + "</STATUS>");

            // With a subflow activity, its recorded actual dates are reused, so the process and
            // the activity get the same timestamps; without one, both dates fall back to now.
            if (SubFlowActivityNavigator != null)
            {
                actualStartDateNode = SubFlowActivityNavigator.SelectSingleNode("ACTIVITY/ACTUALSTARTDATE");
                // An ACTUALSTARTDATE element with no children counts as unset and falls back to
                // now. When it has children, DAY, MONTH, YEAR, HOUR, MINUTE and SECOND must each
                // be present and hold an integer, or the lookup or Parse throws out of the method.
                if (actualStartDateNode != null && actualStartDateNode.HasChildren)
                {
                    day = Int32.Parse(actualStartDateNode.SelectSingleNode("DAY").Value);
                    month = Int32.Parse(actualStartDateNode.SelectSingleNode("MONTH").Value);
                    year = Int32.Parse(actualStartDateNode.SelectSingleNode("YEAR").Value);
                    hour = Int32.Parse(actualStartDateNode.SelectSingleNode("HOUR").Value);
                    minute = Int32.Parse(actualStartDateNode.SelectSingleNode("MINUTE").Value);
                    second = Int32.Parse(actualStartDateNode.SelectSingleNode("SECOND").Value);

                    // The DateTime constructor rejects impossible combinations, so DAY 30 with
                    // MONTH 2 throws ArgumentOutOfRangeException instead of producing a date.
                    actualStartDate = new DateTime(year, month, day, hour, minute, second);
                }
                else
                {
                    // Local time, not UTC, matching the other fallbacks in this method.
                    actualStartDate = System.DateTime.Now;
                }
                // Same rules as the start date: a childless or missing ACTUALENDDATE falls back to
                // now.
                actualEndDateNode = SubFlowActivityNavigator.SelectSingleNode("ACTIVITY/ACTUALENDDATE");
                if (actualEndDateNode != null && actualEndDateNode.HasChildren)
                {
                    day = Int32.Parse(actualEndDateNode.SelectSingleNode("DAY").Value);
                    month = Int32.Parse(actualEndDateNode.SelectSingleNode("MONTH").Value);
                    year = Int32.Parse(actualEndDateNode.SelectSingleNode("YEAR").Value);
                    hour = Int32.Parse(actualEndDateNode.SelectSingleNode("HOUR").Value);
                    minute = Int32.Parse(actualEndDateNode.SelectSingleNode("MINUTE").Value);
                    second = Int32.Parse(actualEndDateNode.SelectSingleNode("SECOND").Value);

                    actualEndDate = new DateTime(year, month, day, hour, minute, second);
                }
                else
                {
                    actualEndDate = System.DateTime.Now;
                }                
            }
            else
            {
                // No subflow activity to copy from, so both timestamps are the moment of this
                // call.
                actualStartDate = System.DateTime.Now;
                actualEndDate = System.DateTime.Now;
            }
            // ACTIVE and SUBMISSION IN PROGRESS record a start date, COMPLETED and CANCELLED
            // record an end date, and any other status changes only STATUS.
            if (ProcessStatus.ToUpper() == "ACTIVE" || ProcessStatus.ToUpper() == "SUBMISSION IN PROGRESS")
            {
                // Resuming from ONHOLD sends no ACTUALSTARTDATE, so the start date stored when the
                // process first started is kept. PrevStatus is dereferenced here, so callers must
                // pass a non-null value.
                if (PrevStatus.ToUpper() != "ONHOLD")
                {
                    // Date parts are written without padding, so month 3 becomes <MONTH>3</MONTH>.
                    str_modifyAct_InputXML.Append(@"<ACTUALSTARTDATE>
                                                    <DAY>" + actualStartDate.Day.ToString() + @"</DAY>
                                                    <MONTH>" + actualStartDate.Month.ToString() + @"</MONTH>
                                                    <YEAR>" + actualStartDate.Year.ToString() + @"</YEAR>
                                                    <HOUR>" + actualStartDate.Hour.ToString() + @"</HOUR>
                                                    <MINUTE>" + actualStartDate.Minute.ToString() + @"</MINUTE>
                                                    <SECOND>" + actualStartDate.Second.ToString() + @"</SECOND>
                                                </ACTUALSTARTDATE>");
                }
            }
            else if (ProcessStatus.ToUpper() == "COMPLETED")
            {
                // Completion stamps the end date taken from the subflow activity or from now.
                str_modifyAct_InputXML.Append(@"<ACTUALENDDATE>
                                                <DAY>" + actualEndDate.Day.ToString() + @"</DAY>
                                                <MONTH>" + actualEndDate.Month.ToString() + @"</MONTH>
                                                <YEAR>" + actualEndDate.Year.ToString() + @"</YEAR>
                                                <HOUR>" + actualEndDate.Hour.ToString() + @"</HOUR>
                                                <MINUTE>" + actualEndDate.Minute.ToString() + @"</MINUTE>
                                                <SECOND>" + actualEndDate.Second.ToString() + @"</SECOND>
                                            </ACTUALENDDATE>");
            }
            else if (ProcessStatus.ToUpper() == "CANCELLED")
            {
                // Cancellation stamps an end date exactly like completion.
                str_modifyAct_InputXML.Append(@"<ACTUALENDDATE>
                                                <DAY>" + actualEndDate.Day.ToString() + @"</DAY>
                                                <MONTH>" + actualEndDate.Month.ToString() + @"</MONTH>
                                                <YEAR>" + actualEndDate.Year.ToString() + @"</YEAR>
                                                <HOUR>" + actualEndDate.Hour.ToString() + @"</HOUR>
                                                <MINUTE>" + actualEndDate.Minute.ToString() + @"</MINUTE>
                                                <SECOND>" + actualEndDate.Second.ToString() + @"</SECOND>
                                            </ACTUALENDDATE>");
            }

            // The subflow activity is nested inside the process as a relation, so both records
            // change in the same UPDATEDATA call.
            if (SubFlowActivityNavigator != null)
            {
                // ACTIVITYID must be a direct child of the subflow navigator. The activity
                // receives the same status string as the process.
                str_modifyAct_InputXML.Append(@"<SUBFLOWACTIVITY TYPE='RELATION'>
                                                    <ACTIVITY MODIFIED='TRUE'>
                                                        <ACTIVITYID>" + SubFlowActivityNavigator.SelectSingleNode("ACTIVITYID").Value + @"</ACTIVITYID>
                                                        <STATUS>" + ProcessStatus + "</STATUS>");
                // Mirrors the process branch above, so the activity gets the same start or end
                // stamp as its process.
                if (ProcessStatus.ToUpper() == "ACTIVE" || ProcessStatus.ToUpper() == "SUBMISSION IN PROGRESS")
                {
                    // Activity information is read only when activating, so the start-mode switch
                    // below can happen only for ACTIVE or SUBMISSION IN PROGRESS.
                    activityInfomationNode = SubFlowActivityNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                    if(activityInfomationNode!=null)
                    {
                        // When ACTIVITYINFORMATION exists, both ACTIVITYINFORMATIONID and
                        // STARTMODE must exist under it.
                        str_ActivityInfoId = activityInfomationNode.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
                        str_startMode = activityInfomationNode.SelectSingleNode("STARTMODE").Value;
                    }
                    // Same ONHOLD rule as for the process: a resumed activity keeps its original
                    // start date.
                    if (PrevStatus.ToUpper() != "ONHOLD")
                    {
                        str_modifyAct_InputXML.Append(@"<ACTUALSTARTDATE>
                                                    <DAY>" + actualStartDate.Day.ToString() + @"</DAY>
                                                    <MONTH>" + actualStartDate.Month.ToString() + @"</MONTH>
                                                    <YEAR>" + actualStartDate.Year.ToString() + @"</YEAR>
                                                    <HOUR>" + actualStartDate.Hour.ToString() + @"</HOUR>
                                                    <MINUTE>" + actualStartDate.Minute.ToString() + @"</MINUTE>
                                                    <SECOND>" + actualStartDate.Second.ToString() + @"</SECOND>
                                                </ACTUALSTARTDATE>");
                    }
                }
                else if (ProcessStatus.ToUpper() == "COMPLETED")
                {
                    str_modifyAct_InputXML.Append(@"<ACTUALENDDATE>
                                                <DAY>" + actualEndDate.Day.ToString() + @"</DAY>
                                                <MONTH>" + actualEndDate.Month.ToString() + @"</MONTH>
                                                <YEAR>" + actualEndDate.Year.ToString() + @"</YEAR>
                                                <HOUR>" + actualEndDate.Hour.ToString() + @"</HOUR>
                                                <MINUTE>" + actualEndDate.Minute.ToString() + @"</MINUTE>
                                                <SECOND>" + actualEndDate.Second.ToString() + @"</SECOND>
                                            </ACTUALENDDATE>");
                }
                else if (ProcessStatus.ToUpper() == "CANCELLED")
                {
                    str_modifyAct_InputXML.Append(@"<ACTUALENDDATE>
                                                <DAY>" + actualEndDate.Day.ToString() + @"</DAY>
                                                <MONTH>" + actualEndDate.Month.ToString() + @"</MONTH>
                                                <YEAR>" + actualEndDate.Year.ToString() + @"</YEAR>
                                                <HOUR>" + actualEndDate.Hour.ToString() + @"</HOUR>
                                                <MINUTE>" + actualEndDate.Minute.ToString() + @"</MINUTE>
                                                <SECOND>" + actualEndDate.Second.ToString() + @"</SECOND>
                                            </ACTUALENDDATE>");
                }
                // An AUTOMANUAL start mode is rewritten to Manual as part of activation. For other
                // statuses, or when no activity information was found, str_startMode stays null
                // and nothing is appended.
                if (!String.IsNullOrEmpty(str_startMode) && str_startMode.ToUpper() == "AUTOMANUAL")
                    str_modifyAct_InputXML.Append(@"<ACTIVITY_INFORMATION TYPE='RELATION'>
                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                    <ACTIVITYINFORMATIONID>" + str_ActivityInfoId + @"</ACTIVITYINFORMATIONID>
                                                    <STARTMODE>Manual</STARTMODE>
                                                </ACTIVITYINFORMATION>
                                               </ACTIVITY_INFORMATION>"); 
                // Closes the activity and the relation opened above; the process element is closed
                // after this block in both cases.
                str_modifyAct_InputXML.Append(@"</ACTIVITY></SUBFLOWACTIVITY>");
            }
            str_modifyAct_InputXML.Append("</WORKFLOWPROCESS>");

            #region Fromnow on no need of creating additional activities leaving operationnode for creation.
            // Wraps the process XML as the INPUTXML parameter of an ENTITY UPDATEDATA operation.
            // TRANSACTION TRUE asks for the process and subflow updates to be applied as one unit.
            StringBuilder str_Input = new StringBuilder(100);
            str_Input.Append(@"<INPUTXML>
                                            <OPERATION>
                                                <OBJECTNAME>ENTITY</OBJECTNAME>
                                                <METHOD>UPDATEDATA</METHOD>
                                                <PARAM Name='INPUTXML'>" + str_modifyAct_InputXML.ToString() + @"</PARAM>
                                            </OPERATION>
                                            <TRANSACTION>TRUE</TRANSACTION>
                                        </INPUTXML>");
            // Kept in a variable because Execute takes it by ref. The value after the call is the
            // one recorded in the error details below.
            str_InputXML = str_Input.ToString();
            #endregion

            // A new OMInterface is built on each call with this instance's user, language and
            // tenant.
            om = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            str_modifyAct_returnXML = om.Execute(ref str_InputXML);

            // The raw reply is passed as the inner error of a PROCESS_MODIFICATION_FAILED entry,
            // together with the ids, both statuses and the request sent.
            if (str_modifyAct_returnXML != null)
            {
                dictErrInfo = new StringDictionary();
                dictErrInfo.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                dictErrInfo.Add("PREVIOUS_STATUS", PrevStatus);
                dictErrInfo.Add("NEW_STATUS", ProcessStatus);
                dictErrInfo.Add("INPUTXML", str_InputXML);
                dictErrInfo.Add("MOREINFO", "Error in OM Execute, while modifying process state");

                objErrors = new ALEngineError();
                objErrors.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ModifyProcessState()", null, dictErrInfo, null, str_modifyAct_returnXML);
                str_modifyAct_returnXML = objErrors.ErrorCollectionXML;

                return str_modifyAct_returnXML;
            }

            // Reached only when Execute returned null, so this returns null for success.
            return str_modifyAct_returnXML;
        }

        /// <summary>
        /// Returns true only when ENDACTIVITY exists and its text equals TRUE ignoring case: "True"
        /// gives true, while "yes", an empty element or a missing element give false.
        /// </summary>
        private bool CheckEndActivity(XPathNavigator ActivityNode)
        {
            XPathNavigator endActivityNode = null;
            endActivityNode = ActivityNode.SelectSingleNode("ENDACTIVITY");
            if (endActivityNode != null && !String.IsNullOrEmpty(endActivityNode.Value))
            {
                if (endActivityNode.Value.ToUpper() == "TRUE")
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
        #endregion
        #region STARTING NEXT ACTIVITIES IN A PROCESS
        /// <summary>
        /// Phase one loops over transitions and only fills tables; nothing is activated until the
        /// loop ends. Because of this, an error inside the loop returns before any target is
        /// started.
        /// </summary>
        private string StartNextActivities(UInt64 ActivityID, System.Xml.XPath.XPathNavigator Root_InputProcessDoc)
        {
            string Error_Result = null;

            XPathNodeIterator nextActivitiesIterator = null;
            XPathNavigator processTransitionNode = null;
            XPathNavigator NextActivityNode = null;
            XPathNavigator nextActivityDetails = null;
            XPathNavigator startDateNode = null;
            
            
            bool bool_CheckStartMode = false;
            string str_nextActivityID = null;
            string str_CurrentActivityStatus = null;
            bool isProcess = false;
            bool bool_Condition = false;
            bool bool_DateSpecified = false;
            // Maps a target activity id to true for a subflow process and false for a plain
            // activity; the later loop uses only the keys.
            Hashtable nextActivityTable = null;
            // Ids of queued targets whose configured STARTDATE is not today; these are passed to
            // the start-date and timeline updates.
            Hashtable effectsTable = null;
            IDictionaryEnumerator enumNextActivity = null;
            DateTime nextActStartDate;

            // Set by CheckForActivityStartConditions for each transition. For subflows it is also
            // passed by ref to CheckSolutionSpecificConditions, which may change it before the
            // queueing test.
            bool startDateFlag = true;
            //Variable to track marketing configuration transition condition
            string str_SolutionName = null;
            
            StringDictionary dictErrInfo = null;
            ALEngineError objErrors = null;
            string str_StartMode = null;

            //implementation of task
            string taskType = null;
            // Maps a TASKMANUAL target id to its TOACTIVITY/ACTIVITY navigator; these are updated
            // in one batch after activation.
            Hashtable taskManualTable = null;
            string processId = null;
            

            Error_Result = null;

            // descendant:: takes the first PROCESS_TRANSITION anywhere under the root, in document
            // order.
            processTransitionNode = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_TRANSITION");
            // WORKFLOWPROCESSID must be a direct child of the root. Its text is later passed to
            // UpdateActivityStatus.
            processId = Root_InputProcessDoc.SelectSingleNode("WORKFLOWPROCESSID").Value;
			if(processTransitionNode != null && processTransitionNode.HasChildren)
			{
                // The id is a UInt64, so the predicate contains only digits and XPath compares
                // numerically. For ActivityID 42 the filter is text() = 42, which also matches an
                // ACTIVITYID written as 042.
                nextActivitiesIterator = processTransitionNode.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = " + ActivityID.ToString() + "]");

				//There is next activities, so get the next activity id and call StartActivity api
				if(nextActivitiesIterator.Count>0)
				{
                    // The tables are created only when transitions exist, and every later use of
                    // them is inside this block.
                    nextActivityTable = new Hashtable();
                    effectsTable = new Hashtable();
                    taskManualTable = new Hashtable();
					while(nextActivitiesIterator.MoveNext())
					{
                        NextActivityNode = nextActivitiesIterator.Current;
                        // Reset for each transition so a solution name found earlier is not
                        // applied to this target's queueing test.
                        str_SolutionName = string.Empty;
                        //Processing the next activities for node
                        //Getting the next activity id
                        str_nextActivityID = NextActivityNode.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value.ToString();

                        //Processing if all trigger activities are completed or is a waiting merge.
                        startDateFlag = CheckForActivityStartConditions(Root_InputProcessDoc, str_nextActivityID);
                        // A target whose start conditions are not met is skipped without any
                        // error.
                        if (startDateFlag == true)
                        {

                            //Processing the next activity as automatic mode
                            bool_CheckStartMode = CheckActivityStartMode(NextActivityNode.SelectSingleNode("TOACTIVITY/ACTIVITY"), out str_StartMode);
                            // Only when this returns true is the target considered further;
                            // str_StartMode receives the mode used by the subflow branches below.
                            if (bool_CheckStartMode)
                            {
                                // A target whose TOACTIVITY copy contains a
                                // SUBFLOWACTIVITY/WORKFLOWPROCESS is handled as a subprocess.
                                if (NextActivityNode.SelectSingleNode("TOACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS") != null)
                                {
                                    isProcess = true;
                                }
                                else
                                    isProcess = false;
                                // Overwrites Error_Result with the status lookup result. On
                                // success the status comes back upper-cased.
                                Error_Result = this.GetCurrentStatus(str_nextActivityID, out str_CurrentActivityStatus);


                                // Only targets with a known status other than COMPLETED, CANCELLED
                                // or ACTIVE are queued. A target already made ACTIVE through
                                // another incoming transition is therefore not started twice.
                                if (!String.IsNullOrEmpty(str_CurrentActivityStatus) &&
                                        str_CurrentActivityStatus.ToUpper() != "COMPLETED" &&
                                        str_CurrentActivityStatus.ToUpper() != "CANCELLED" &&
                                        str_CurrentActivityStatus.ToUpper() != "ACTIVE")
                                {
                                    // The full definition is read from PROCESS_ACTIVITY, using the
                                    // same numeric id comparison as the transition filter.
                                    nextActivityDetails = Root_InputProcessDoc.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + str_nextActivityID + "]");
                                    if (nextActivityDetails != null)
                                    {
                                        // A target whose transition condition fails is skipped
                                        // without any error.
                                        bool_Condition = CheckTRCondition(nextActivityDetails, Root_InputProcessDoc);
                                        if (bool_Condition)
                                        {
                                            if (isProcess)
                                            {
                                                    
                                                // AUTOMANUAL subflows skip the solution check, so
                                                // str_SolutionName stays empty and they are queued
                                                // through the else-if branch instead.
                                                if (str_StartMode.ToUpper() != "AUTOMANUAL")
                                                {
                                                    // An error here returns at once. Targets queued by
                                                    // earlier transitions are then never activated.
                                                    Error_Result = this.CheckSolutionSpecificConditions(Root_InputProcessDoc, str_nextActivityID, str_CurrentActivityStatus, ref startDateFlag, ref str_SolutionName);
                                                    if (Error_Result != null)
                                                        return Error_Result;
                                                }
                                                //Make the process instance and call service to change the state of the instance
                                                if (startDateFlag && !String.IsNullOrEmpty(str_SolutionName) && str_SolutionName != "MARKETING WORKBENCH")
                                                {
                                                    //Get the actual start date of the activity
                                                    startDateNode = nextActivityDetails.SelectSingleNode("STARTDATE");
                                                    // STARTDATE holds only YEAR, MONTH and DAY and is
                                                    // compared with today's date. A date equal to today
                                                    // is not recorded, while any earlier or later date
                                                    // marks the target for start-date handling.
                                                    if (startDateNode != null && startDateNode.HasChildren)
                                                    {
                                                        nextActStartDate = new System.DateTime(Convert.ToInt32(startDateNode.SelectSingleNode("YEAR").Value), Convert.ToInt32(startDateNode.SelectSingleNode("MONTH").Value), Convert.ToInt32(startDateNode.SelectSingleNode("DAY").Value));
                                                        if (nextActStartDate != System.DateTime.Today)
                                                        {
                                                            // Once any target sets this, it stays true for the
                                                            // rest of the loop.
                                                            bool_DateSpecified = true;
                                                            // The Contains guards keep Hashtable.Add from
                                                            // throwing ArgumentException when two transitions
                                                            // lead to the same target.
                                                            if (!effectsTable.Contains(str_nextActivityID))
                                                                effectsTable.Add(str_nextActivityID, true);
                                                        }
                                                    }
                                                    // true records that the queued target is a
                                                    // subprocess.
                                                    if (!nextActivityTable.Contains(str_nextActivityID))
                                                        nextActivityTable.Add(str_nextActivityID, true);
                                                }
                                                else if (str_StartMode.ToUpper() == "AUTOMANUAL")
                                                {
                                                    // Same start-date handling as the branch above, but
                                                    // without any solution-name condition.
                                                    startDateNode = nextActivityDetails.SelectSingleNode("STARTDATE");
                                                    if (startDateNode != null && startDateNode.HasChildren)
                                                    {
                                                        nextActStartDate = new System.DateTime(Convert.ToInt32(startDateNode.SelectSingleNode("YEAR").Value), Convert.ToInt32(startDateNode.SelectSingleNode("MONTH").Value), Convert.ToInt32(startDateNode.SelectSingleNode("DAY").Value));
                                                        if (nextActStartDate != System.DateTime.Today)
                                                        {
                                                            bool_DateSpecified = true;
                                                            if (!effectsTable.Contains(str_nextActivityID))
                                                                effectsTable.Add(str_nextActivityID, true);
                                                        }
                                                    }
                                                    if (!nextActivityTable.Contains(str_nextActivityID))
                                                        nextActivityTable.Add(str_nextActivityID, true);

                                                }                                                        
                                            }
                                            else
                                            {
                                                // TASKTYPE must exist for every non-subflow target
                                                // definition.
                                                taskType = nextActivityDetails.SelectSingleNode("TASKTYPE").Value;
                                                /*Implementing tasking*/
                                                //Check if a task and Call a uniq activity to update task manual for the activity
                                                if (taskType.ToUpper() == "TASKMANUAL")
                                                {
                                                    // Stores the TOACTIVITY/ACTIVITY copy from the
                                                    // transition, not the PROCESS_ACTIVITY definition
                                                    // read above.
                                                    nextActivityDetails = NextActivityNode.SelectSingleNode("TOACTIVITY/ACTIVITY");
                                                    if (nextActivityDetails != null && !taskManualTable.Contains(str_nextActivityID))
                                                        taskManualTable.Add(str_nextActivityID, nextActivityDetails);
                                                }
                                                else
                                                {
                                                    //Make the activity instance and call service to change the state of the instance
                                                    if (!nextActivityTable.Contains(str_nextActivityID))
                                                        nextActivityTable.Add(str_nextActivityID, false);
                                                }
                                            }


                                        }//Condition check in TR
                                    }
                                }
                                else if (!String.IsNullOrEmpty(Error_Result))
                                {
                                    // Wraps the status lookup error, which is already an error
                                    // collection, into an ACTIVITY_READ_FAILED entry and returns
                                    // before anything is activated.
                                    dictErrInfo = new StringDictionary();
                                    dictErrInfo.Add("ACTIVITYID", str_nextActivityID);
                                    dictErrInfo.Add("MOREINFO", "Error while getting activity current status.");
                                    objErrors = new ALEngineError();
                                    objErrors.AppendError("ACTIVITY_READ_FAILED", this.GetType().ToString(), "StartNextActivities()", null, dictErrInfo, null, Error_Result);
                                    Error_Result = objErrors.ErrorCollectionXML;
                                    return Error_Result;
                                }
                            }//Start mode check
                        }//Start condition check
					}//End of while...next transition loop

                    

                    // The rest is skipped only when the last transition left MARKETING WORKBENCH
                    // (its subflow is started by the AUTO_ACTIVE message) and nothing was queued.
                    if (str_SolutionName != "MARKETING WORKBENCH" || nextActivityTable.Count > 0 || taskManualTable.Count > 0)
                    {
                        
                        //Check the inital start date configured for the applicable the activities and update
                        if (bool_DateSpecified)
                        {
                            // Timelines are recalculated only after the start dates were stored.
                            // Either failure returns before any target is activated.
                            Error_Result = this.UpdateActivityStartDates(effectsTable);
                            if (Error_Result == null)
                            {
                                Error_Result = this.CalculateTimeLineForAutomaticActivity(effectsTable, Root_InputProcessDoc);
                                if (Error_Result != null)
                                {
                                    dictErrInfo = new StringDictionary();
                                    dictErrInfo.Add("ACTIVITYID", ActivityID.ToString());
                                    dictErrInfo.Add("MOREINFO", "Error while Calculating Timeline for automatic Activity.");

                                    objErrors = new ALEngineError();
                                    objErrors.AppendError("ACTIVITY_CALTIMELINE_FAILED", this.GetType().ToString(), "StartNextActivities()", null, dictErrInfo, null, Error_Result);
                                    Error_Result = objErrors.ErrorCollectionXML;
                                    return Error_Result;
                                }
                            }
                            else
                            {
                                dictErrInfo = new StringDictionary();
                                dictErrInfo.Add("ACTIVITYID", ActivityID.ToString());
                                dictErrInfo.Add("MOREINFO", "Error while updating Activity start dates.");

                                objErrors = new ALEngineError();
                                objErrors.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "StartNextActivities()", null, dictErrInfo, null, Error_Result);
                                Error_Result = objErrors.ErrorCollectionXML;
                                return Error_Result;
                            }
                        }

                        // Activation runs only when no error is pending from the steps above.
                        if (Error_Result == null)
                        {
                            // Hashtable enumeration order is unspecified, so queued targets are
                            // not activated in transition order.
                            enumNextActivity = nextActivityTable.GetEnumerator();
                            while (enumNextActivity.MoveNext())
                            {
                                // Reads the TOACTIVITY copy because it carries SUBFLOWACTIVITY and
                                // ACTIVITY_INFORMATION. The first match in document order is used.
                                nextActivityDetails = Root_InputProcessDoc.SelectSingleNode("descendant::TOACTIVITY/ACTIVITY[ACTIVITYID=" + enumNextActivity.Key.ToString() + "]");
                                if (nextActivityDetails != null)
                                {
                                    if (nextActivityDetails.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS") != null)
                                    {
                                        // For subprocesses str_nextActivityID is reused to hold
                                        // the subflow's WORKFLOWPROCESSID, which is the id
                                        // ChangeProcessState receives.
                                        str_nextActivityID = nextActivityDetails.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID").Value;
                                        isProcess = true;
                                    }
                                    else
                                        isProcess = false;
                                    // STARTMODE must exist under the TOACTIVITY copy. Its value
                                    // picks the last argument of the state change below.
                                    str_StartMode = nextActivityDetails.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE").Value;
                                    // Only AUTOMATIC passes true as the final argument. AUTOMANUAL
                                    // and every other mode pass false.
                                    if (str_StartMode.ToUpper() == "AUTOMATIC")
                                    {
                                        if (isProcess)
                                            Error_Result = this.ChangeProcessState(Convert.ToUInt64(str_nextActivityID), "Active", false, true);
                                        else
                                            Error_Result = this.ChangeActivityState(Convert.ToUInt64(enumNextActivity.Key.ToString()), "Active", false, true);
                                    }
                                    else
                                    {
                                        if (isProcess)
                                            Error_Result = this.ChangeProcessState(Convert.ToUInt64(str_nextActivityID), "Active", false, false);
                                        else
                                            Error_Result = this.ChangeActivityState(Convert.ToUInt64(enumNextActivity.Key.ToString()), "Active", false, false);
                                    }

                                    // The first failure stops the loop. Targets already activated
                                    // before it are not reverted by this method.
                                    if (Error_Result != null)
                                    {
                                        dictErrInfo = new StringDictionary();
                                        dictErrInfo.Add("ACTIVITYID", enumNextActivity.Key.ToString());
                                        dictErrInfo.Add("ACTIVITYSTATUS", "Active");
                                        dictErrInfo.Add("MOREINFO", "Error while Updating Activity Status.");

                                        objErrors = new ALEngineError();
                                        objErrors.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "StartNextActivities()", null, dictErrInfo, null, Error_Result); Error_Result = objErrors.ErrorCollectionXML;
                                        return Error_Result;
                                    }


                                }
                            }

                            //Updating Task states
                            if (taskManualTable.Count>0)
                            {
                                // SOLUTIONNAME must be a direct child of the root. Here it
                                // replaces the per-transition value used earlier.
                                str_SolutionName = Root_InputProcessDoc.SelectSingleNode("SOLUTIONNAME").Value;
                                // The result of the task update is returned unchanged, without
                                // being wrapped in another error entry.
                                Error_Result = this.UpdateActivityStatus(taskManualTable, "Active", str_SolutionName, processId);
                            }
                        }
                    }
				}
			}

            // Null when there were no transitions, nothing was queued, or every step succeeded.
            return Error_Result;
		}

        #endregion
        #region "Welbeza.ProcessManager.GetCurrentStatus() function"
        /// <summary>
        /// Function to get the current status of the activity
        /// </summary>
        /// <param name="ActivityID">String containing the activity id</param>
        /// <returns>String in case of failure, null in case of success</returns>
        private string GetCurrentStatus(string ActivityID, out string str_CurrentStatus)
        {
            StringBuilder InputXML = null;

            System.Xml.XPath.XPathDocument returnSearchDoc = null;
            System.Xml.XPath.XPathNavigator returnSearchNav = null;

            string returnXML = null;
            string str_objXML = null;

            Welbeza.Framework.OMInterface objOM = null;

            ALEngineError objErrors = null;

            StringDictionary dictErrInfo = null;

            // Set first so the out value is null on every path that finds no status, including
            // failures.
            str_CurrentStatus = null;

            InputXML = new StringBuilder(100);


            // SecurityElement.Escape turns &, <, >, quotes and apostrophes into entities, so the
            // id cannot break the search XML.
            InputXML.Append(@"<SEARCH>
	                                            <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                            <SELECTLIST>			                                            
			                                            <EXPRESSION>
				                                            <FIELDNAME>STATUS</FIELDNAME>
				                                            <ALIAS>STATUS</ALIAS>
			                                            </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
		                                                <FILTER>
			                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(ActivityID) + @"</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                <FILTERID>1</FILTERID>
		                                                </FILTER>
	                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>");

            objOM = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            // A null return is treated as success, with the result XML delivered through
            // str_objXML by ref.
            returnXML = objOM.GetHierarchialData(InputXML.ToString(), ref str_objXML);

            if (returnXML == null)
            {
                returnSearchDoc = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(str_objXML));
                returnSearchNav = returnSearchDoc.CreateNavigator();

                // Reads the first ACTIVITY only. No match, or an empty STATUS, leaves the out
                // value null while the method still returns null.
                returnSearchNav = returnSearchNav.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/STATUS");
                if (returnSearchNav != null && !String.IsNullOrEmpty(returnSearchNav.Value))
                {
                     // Upper-cased so callers can compare against upper-case literals.
                     str_CurrentStatus = returnSearchNav.Value.ToUpper();
                }
            }
            else
            {
                 //Appending error to error collection
                dictErrInfo = new StringDictionary();
                dictErrInfo.Add("ACTIVITYID", ActivityID.ToString());
                dictErrInfo.Add("INPUTXML", InputXML.ToString());
                dictErrInfo.Add("MOREINFO", "Error in GetHierarchialData(), while getting activity current status.");

                objErrors = new ALEngineError();
                // The raw reply from GetHierarchialData is kept as the inner error of an
                // ACTIVITY_READ_FAILED entry.
                objErrors.AppendError("ACTIVITY_READ_FAILED", this.GetType().ToString(), "GetCurrentStatus()", null, dictErrInfo, null, returnXML);
                returnXML = objErrors.ErrorCollectionXML;
            }

            // Null on success; on failure, the error collection XML.
            return returnXML;
        }

        #endregion
	}
	#endregion
}
#endregion
