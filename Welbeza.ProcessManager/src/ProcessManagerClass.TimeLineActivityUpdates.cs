using System;
using System.Xml;
using System.Text;
using System.Xml.XPath;

using Welbeza.Services.Engines;
using Welbeza.Framework;
using System.Collections ;
using System.Collections.Generic;

namespace Welbeza.ProcessManager
{
	/// <summary>
	/// Implements Process Manager methods. This class contains the methods to perform all the process management
	/// operations.
	/// </summary>
	public partial class ProcessManagerClass : WelbezaBase
	{
		/// <summary>
		/// Updates the process activities with the new start dates, end dates, durations etc.
		/// </summary>
		private string UpdateActivityForTimeLine( string ActivityID ,DateTime StartDate , DateTime DueDate ,string ActivityInfoID , string ProcessDuration ,
			string ProcessInfoID , bool UpdateLock, string str_ActivityStatus)
		{
			OMInterface oOM=null;
			OperationQueue Oqueue=null;
			Operation Oper=null;
			string sInputXML=null;
			StringBuilder sParam=null;
			string sFinalOutput=null;

			Oper = new Operation("ENTITY","UPDATEDATA");
			Oqueue = new OperationQueue(false);

			oOM = new OMInterface(UserID,CurrentLanguage,TenantName);

			sParam= new StringBuilder(500);

			// Without the lock flag, a single ENTITY UPDATEDATA operation is queued through
			// OperationQueue. With it, the request is written by hand and includes a second FACET
			// UPDATE. Both the activity information and the process information then get
			// STARTDATELOCKED set to 0.
			if(!UpdateLock)
			{
				sParam.Append("<ACTIVITY MODIFIED='TRUE'>\r\n\t\t\t\t\t\t                                <ACTIVITYID>" + ActivityID + "</ACTIVITYID>");
				if(!String.IsNullOrEmpty(str_ActivityStatus))
				{
					// Only NEW or DRAFT activities, compared case-insensitively, get a new start
					// date and the optional baseline. For any other status, or an empty one, only
					// the due date and duration are written.
					if(str_ActivityStatus.ToUpper() == "NEW" || str_ActivityStatus.ToUpper() == "DRAFT")
					{
						sParam.Append("<STARTDATE>\r\n\t\t\t\t                                       <DAY>" + StartDate.Day + "</DAY><MONTH>" + StartDate.Month + "</MONTH><YEAR>" + StartDate.Year + "</YEAR></STARTDATE>");

						if(m_SetBaselineForCreateDeliverable)
						{
							sParam.Append(@"<BASESTARTDATE>
				                                       <DAY>" + StartDate.Day + "</DAY><MONTH>" + StartDate.Month + "</MONTH><YEAR>" + StartDate.Year + @"</YEAR></BASESTARTDATE>
                                                        <BASEENDDATE>
				                                           <DAY>" + DueDate.Day + "</DAY><MONTH>" + DueDate.Month + "</MONTH><YEAR>" + DueDate.Year + "</YEAR></BASEENDDATE>");
						}
					}
				}
				// Dates go out as separate unpadded DAY, MONTH and YEAR numbers, so day 5 of month
				// 3 is written as 5 and 3. The DURATION text is inserted exactly as passed in.
				sParam.Append("<DUEDATE>\r\n\t\t\t\t\t\t                                <DAY>" + DueDate.Day + "</DAY><MONTH>" + DueDate.Month + "</MONTH><YEAR>" + DueDate.Year + "</YEAR></DUEDATE>\r\n" +
					"\t\t\t\t\t\t                                <ACTIVITY_INFORMATION TYPE='RELATION'>\r\n" +
					"\t\t\t\t\t\t\t                                <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n" +
					"\t\t\t\t\t\t\t\t                                <ACTIVITYINFORMATIONID>" + ActivityInfoID + "</ACTIVITYINFORMATIONID><DURATION>" + ProcessDuration + "</DURATION></ACTIVITYINFORMATION>\r\n" +
					"\t\t\t\t\t\t                                </ACTIVITY_INFORMATION>\r\n" +
					"\t\t\t\t\t                                </ACTIVITY>");

				Oper.AddParameter("INPUTXML",sParam.ToString());
				Oqueue.AddOperation(Oper);
				sInputXML = Oqueue.Xml;
			}
			else
			{
				sParam.Append(@"<INPUTXML>
				                                <OPERATION>
				                                <OBJECTNAME>ENTITY</OBJECTNAME>
				                                <METHOD>UPDATEDATA</METHOD>
				                                <PARAM Name='INPUTXML'>
					                                <ACTIVITY MODIFIED='TRUE'>
						                                <ACTIVITYID>" + ActivityID + "</ACTIVITYID>");
				if(!String.IsNullOrEmpty(str_ActivityStatus))
				{
					if(str_ActivityStatus.ToUpper() == "NEW" || str_ActivityStatus.ToUpper() == "DRAFT")
					{
						sParam.Append("<STARTDATE>\r\n\t\t\t\t\t\t\t                           <DAY>" + StartDate.Day + "</DAY><MONTH>" + StartDate.Month + "</MONTH><YEAR>" + StartDate.Year + "</YEAR></STARTDATE>");

						if(m_SetBaselineForCreateDeliverable)
						{
							sParam.Append(@"<BASESTARTDATE>
				                                       <DAY>" + StartDate.Day + "</DAY><MONTH>" + StartDate.Month + "</MONTH><YEAR>" + StartDate.Year + @"</YEAR></BASESTARTDATE>
                                                        <BASEENDDATE>
				                                           <DAY>" + DueDate.Day + "</DAY><MONTH>" + DueDate.Month + "</MONTH><YEAR>" + DueDate.Year + "</YEAR></BASEENDDATE>");
						}

					}
				}
				sParam.Append("<DUEDATE>\r\n\t\t\t\t\t\t\t\t\t                    <DAY>" + DueDate.Day + "</DAY><MONTH>" + DueDate.Month + "</MONTH><YEAR>" + DueDate.Year + "</YEAR></DUEDATE>\r\n" +
					"\t\t\t\t\t\t\t\t                                <ACTIVITY_INFORMATION TYPE='RELATION'>\r\n" +
					"\t\t\t\t\t\t\t\t\t                                <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n" +
					"\t\t\t\t\t\t\t\t\t\t                                <ACTIVITYINFORMATIONID>" + ActivityInfoID + "</ACTIVITYINFORMATIONID><DURATION>" + ProcessDuration + "</DURATION><STARTDATELOCKED>0</STARTDATELOCKED>\r\n" +
					"\t\t\t\t\t\t\t\t\t                                </ACTIVITYINFORMATION>\r\n" +
					"\t\t\t\t\t\t\t\t                                </ACTIVITY_INFORMATION>\r\n" +
					"\t\t\t\t\t\t\t                                </ACTIVITY>\r\n" +
					"\t\t\t\t\t\t                                </PARAM>\r\n" +
					"\t\t\t\t\t                                </OPERATION>\r\n" +
					"\t\t\t\t\t                                <OPERATION>\r\n" +
					"\t\t\t\t\t\t                                <OBJECTNAME>FACET</OBJECTNAME>\r\n" +
					"\t\t\t\t\t\t                                <METHOD>UPDATE</METHOD>\r\n" +
					"\t\t\t\t\t\t                                <PARAM Name='INPUTXML'>\r\n" +
					"\t\t\t\t\t\t\t                                <WORKFLOWPROCESSINFO MODIFIED='TRUE'>\r\n" +
					"\t\t\t\t\t\t\t\t                                <WORKFLOWPROCESSINFOID>" + ProcessInfoID + "</WORKFLOWPROCESSINFOID><STARTDATELOCKED>0</STARTDATELOCKED>\r\n" +
					"\t\t\t\t\t\t\t                                </WORKFLOWPROCESSINFO>\r\n" +
					"\t\t\t\t\t\t                                </PARAM>\r\n" +
					"\t\t\t\t\t                                </OPERATION>\r\n" +
					"\t\t\t\t\t                                </INPUTXML>");

				sInputXML = sParam.ToString();
			}
			// UpdateDependantActivities stops its walk on any non-null result returned here.
			sFinalOutput = oOM.Execute(ref sInputXML);
			return sFinalOutput;
		}

		/// <summary>
		/// This function returns the maximum due date from all the predecessors of activity and also returns the predecessor ID.
		/// </summary>
		private void GetMaxDueDateFromPredecessors(XPathNavigator ProcessNav ,Hashtable ActivityTable , string ActivityID ,
			out DateTime NextStartDate , out string PredActivityIDOfMaxDueDate  )
		{
			XPathNavigator PredTransitionNav =null;
			XPathNavigator PredecessorNav =null;
			XPathNodeIterator PredTransitionNodeIter=null;
			string sPredActivityID=null;
			int i =1;

			int Day =0;
			int Month =0;
			int Year =0;
			DateTime	FromActDueDate=System.DateTime.Today;//Setting today's date
			NextStartDate=System.DateTime.Today;
			DateTime PredActivityDueDate=System.DateTime.Today;
			PredActivityIDOfMaxDueDate = null;

			// ActivityID is placed inside a quoted XPath literal, so it must not contain an
			// apostrophe.
			PredTransitionNodeIter = ProcessNav.Select("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='"+ActivityID+"']/FROMACTIVITY/ACTIVITY/ACTIVITYID"); 

			while(PredTransitionNodeIter.MoveNext())
			{

				PredTransitionNav = PredTransitionNodeIter.Current;

				// Start and end activities never count as predecessors, because this match
				// excludes them.
				PredecessorNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + PredTransitionNav.Value + "' and STARTACTIVITY='False' and ENDACTIVITY='False']");

				// See if this is the first predecessor encountered
				if(i == 1 & PredecessorNav != null)
				{
					sPredActivityID = PredecessorNav.SelectSingleNode("ACTIVITYID").Value;
					// Every counted predecessor must have an entry in ActivityTable. A missing key
					// yields null, and unboxing null to DateTime throws.
					FromActDueDate= (DateTime) ActivityTable[(object)sPredActivityID];

					PredActivityDueDate = FromActDueDate;
					PredActivityIDOfMaxDueDate = sPredActivityID;
				}
				else if(PredecessorNav != null)
				{
					sPredActivityID = PredecessorNav.SelectSingleNode("ACTIVITYID").Value;
					FromActDueDate= (DateTime) ActivityTable[(object)sPredActivityID];
				}
				if(PredecessorNav != null)
					i = i+1;

				// If the predecessor's due date is greater than any other predecessors due date then it is the greatest
				if(FromActDueDate > PredActivityDueDate)
				{
					PredActivityDueDate = FromActDueDate;
					PredActivityIDOfMaxDueDate=sPredActivityID;//Store the predecessor ID which has maximum due date
				}
			}

			if(	PredActivityIDOfMaxDueDate != null)
			{
				// Next start date would be after the predecessor ends
				NextStartDate = PredActivityDueDate;
				NextStartDate = (DateTime) ActivityTable[(object)PredActivityIDOfMaxDueDate];
			}
			else
			{
				// Next activity starts from activity itself
				PredecessorNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ActivityID + "']");
				// With no counted predecessor, the activity's own stored start date is returned.
				// The node and its DAY, MONTH and YEAR must exist, and an impossible combination
				// such as day 31 of month 4 makes the constructor throw.
				Day = Convert.ToInt32(PredecessorNav.SelectSingleNode("STARTDATE/DAY").Value);
				Month = Convert.ToInt32(PredecessorNav.SelectSingleNode("STARTDATE/MONTH").Value);
				Year = Convert.ToInt32(PredecessorNav.SelectSingleNode("STARTDATE/YEAR").Value);
				NextStartDate = new DateTime(Year,Month,Day);
			}
		}
		/// <summary>
		/// This Function Initializes Activity collection with NO status values for all activities on the given level
		/// </summary>
		private List<ActivityTLStatus> SyncActivityTimeLineStatusList(List<ActivityInfo> AInfoList, string Level)
		{
			List<ActivityTLStatus> sActivityTLStatusTable = null;
			ActivityTLStatus ATLStatus=null;
			string sActivityID=null;
			sActivityTLStatusTable = new List<ActivityTLStatus>();
			// Syncronize the status table with activity collection
			foreach(ActivityInfo AInfo in AInfoList)
			{
				// Select activities at the given level
				if(AInfo.LevelID == Level)
				{
					//Get activity ID
					sActivityID = AInfo.ActivityID; 

					// Initialize Activity status to NO
					ATLStatus = new ActivityTLStatus(sActivityID, TimeLineStatus.NO);
					sActivityTLStatusTable.Add(ATLStatus);
				}
			}
			return  sActivityTLStatusTable;
		}
		/// <summary>
		/// This function returns boolean value that suggests whether no predecessors have status TimeLineStatus.NO for the given activity.
		/// </summary>
		private bool CheckActivityTimeLineStatus(XPathNavigator ProcessNav ,
			List<ActivityTLStatus> ATLList ,string ActivityID)
		{
			XPathNodeIterator ActivityNodeIter =null;
			XPathNavigator ActivityNav=null;
			TimeLineStatus MaxPredStatus=TimeLineStatus.YES;

			ActivityNodeIter = ProcessNav.Select("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='"+ActivityID+"']/FROMACTIVITY/ACTIVITY/ACTIVITYID"); 
			while(ActivityNodeIter.MoveNext())
			{
				ActivityNav = ActivityNodeIter.Current;
				// Get the predecessor information from process navigator
				ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ActivityNav.Value + "']");
				// Now get the corresponding status of predecessor from status table
				MaxPredStatus = GetTimeLineStatus(ATLList , ActivityNav.Value);
				if( MaxPredStatus == TimeLineStatus.NO)
				{
					//If the predecessor has the status NO then given activity can not be calculated 
					return false;
				}
			}
			// With no predecessors the status stays YES and the result is true. The result is
			// false if any predecessor is NO, or if the last one has any other status.
			if(MaxPredStatus!= TimeLineStatus.YES)
			{
				return false;
			}

			// Gets here all predecessors have YES indicating we can calculate that activity.
			return true;
		}
		/// <summary>
		/// Fetches the status of the activity from status table.
		/// </summary>
		private TimeLineStatus GetTimeLineStatus(List<ActivityTLStatus> ATList ,string ActivityID)
		{
			for(int i = 0 ;i <ATList.Count; i ++)
			{
				if(ATList[i].ActivityID == ActivityID)
					return ATList[i].Status ;
			}
			// An ID absent from the list counts as YES, so predecessors that are not tracked never
			// block an activity.
			return TimeLineStatus.YES;
		}
		/// <summary>
		/// Fetches the status of the activity from status table.
		/// </summary>
		private ActivityTLStatus GetActivityStatusObject(List<ActivityTLStatus> ATList, string ActivityID)
		{
			foreach(ActivityTLStatus  ActIndex in ATList)
			{
				if(ActIndex.ActivityID == ActivityID)
						return  ActIndex;
			}
			// Returns the first matching entry, so later entries with the same ID are never
			// returned. Returns null when the ID is absent.
			return null;
		}
		/// <summary>
		/// Updates the process duration and due date
		/// </summary>
		private string UpdateProcessDurationAndDueDate(string ProcessID ,	string ProcessInfoID , Hashtable  DurationTable ,
			Hashtable DueDateTable , out string TotalProcessDuration , out DateTime UpdatedProcessDueDate )
		{
			IDictionaryEnumerator DurationEnumerator=null;
			IDictionaryEnumerator DueDateEnumerator = null;
			StringBuilder Param=null;
			string sInputXML=null;
			string sOutputXML=null;
			OMInterface oOM=null;
			OperationQueue Oqueue =null;
			Operation Oper=null;
			long ProcessDuration=0;
			DateTime TmpDate;
			DateTime ProcessDueDate =new DateTime(1,1,1);

			TmpDate = new DateTime(1,1,1);
			new StringBuilder();
			oOM = new OMInterface(UserID ,CurrentLanguage ,TenantName);
			// Process duration is the sum of al the activity durations
			DurationEnumerator = DurationTable.GetEnumerator();
			while(DurationEnumerator.MoveNext() )
			{
				// The process duration is the plain sum of the stored activity durations; for
				// example, "120", "480" and "0" give 600. A null value adds 0, a non-numeric
				// string throws FormatException, and an empty table gives 0.
				ProcessDuration =ProcessDuration + Convert.ToInt64(DurationEnumerator.Value);
			}

			// Find the due date which has maximum of all the activities present at the leaf level
			DueDateEnumerator = DueDateTable.GetEnumerator();
			int iRowCount=1;
			// The first value seeds the maximum, and each later one replaces it only if it is
			// later, so the result does not depend on Hashtable enumeration order. An empty table
			// leaves the due date at year 1, month 1, day 1, and that value is written.
			while(DueDateEnumerator.MoveNext())
			{
				if(iRowCount == 1)
				{
					TmpDate = (DateTime) DueDateEnumerator.Value;
				}
				else
				{
					ProcessDueDate = (DateTime) DueDateEnumerator.Value;
				}
				if(ProcessDueDate > TmpDate)
				{
					TmpDate =  ProcessDueDate;
				}
				iRowCount ++;
			}

			Param =new StringBuilder(250);
			Param.AppendFormat("<WORKFLOWPROCESS MODIFIED='TRUE'>\r\n" +
				"\t\t\t\t                                        <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>\r\n" +
				"\t\t\t\t                                        <DUEDATE>\r\n" +
				"\t\t\t\t\t                                        <DAY>" + TmpDate.Day + "</DAY><MONTH>" + TmpDate.Month + "</MONTH><YEAR>" + TmpDate.Year +
				"</YEAR></DUEDATE>" , ProcessID);

			Param.AppendFormat("<PROCESS_INFORMATION TYPE='RELATION'>\r\n" +
				"\t\t\t\t\t                                        <WORKFLOWPROCESSINFO MODIFIED='TRUE'>\r\n" +
				"\t\t\t\t\t\t                                        <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>\r\n" +
				"\t\t\t\t\t\t                                        <DURATION>{1}</DURATION>\r\n" +
				"\t\t\t\t\t                                        </WORKFLOWPROCESSINFO>\r\n" +
				"\t\t\t\t                                        </PROCESS_INFORMATION>\r\n" +
				"\t\t\t                                        </WORKFLOWPROCESS>" ,ProcessInfoID ,ProcessDuration.ToString() );


			Oper = new Operation("ENTITY","UPDATEDATA");
			Oqueue = new OperationQueue(false);

			Oper.AddParameter("INPUTXML",Param.ToString());
			Oqueue.AddOperation(Oper);
			sInputXML = Oqueue.Xml;
			sOutputXML = oOM.Execute(ref sInputXML);

			// Pass out the parameters
			TotalProcessDuration = ProcessDuration.ToString();
			UpdatedProcessDueDate = TmpDate;

			return sOutputXML;

		}
		/// <summary>
		/// This function determines the activities which are to be taken up for time calculation. The status of the 
		/// dependant activities which are taken into consideration is updated to NO. The NO activities are taken into
		/// consideration for time calculation. After the time is calculated for the activity, its status is updated to YES.
		/// </summary>
		private string UpdateDependantActivities(XPathNavigator ProcessNav,
										string str_FilePath, ref List<ActivityTLStatus> ActivityTLStatusTable, 
										ref Hashtable ActivityDueDateTable , ref Hashtable ActivityDurationTable )
		{
			string sProcessID=null;  
			string sActivityInfoID=null;
			string sProcessInfoID = null;
			string sProcessTotalDuration=null;
			string sOutputXML=null;
			XPathNavigator ActivityNav=null;
			XPathNavigator ActivityInfoNav=null;
			XPathNavigator TransitionNav=null;
			XPathNodeIterator DependentActivityNodeIter=null;
			string sDependentStartDate =null;
			string sSubFlowEnd =null;
			DateTime DependentActivityStart , DependentActivityDueDate , DependentActivityGoodDate ;
			bool ChildStartLock = false ;
			bool ChildExists = false;
			string PredIDOfMaxDueDate =null;
			string Xpath=null;
			ActivityTLStatus ATSTemp=null;
			ActivityTLStatus ATSAct=null;
			TimeLineStatus MaxPredStatus = TimeLineStatus.NO;
			int d=0,m=0,y=0;

			DependentActivityGoodDate = System.DateTime.Today;		// Next Activity Start Date
			DependentActivityStart = System.DateTime.Today;			// Today's Date
			DependentActivityDueDate = System.DateTime.Today;		// End Date for the Calculated Activity

			// The list grows while this loop runs, because successors are appended below and Count
			// is read on every pass. Newly queued activities are therefore processed in the same
			// call, in the order they were queued.
			for(int i = 0 ; i < ActivityTLStatusTable.Count ; i ++ )
			{
				// get the activity navigator
				ATSTemp = ActivityTLStatusTable[i];

				//Proceed only for those activities with status NO
				if(ATSTemp.Status == TimeLineStatus.NO)
				{
					// Get the Activity Navigator against this activity Status
					ActivityNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ATSTemp.ActivityID + "']");

					// Check the activity lock on activity start date with this activity navigator
					sSubFlowEnd = ActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value;
					// Any value other than "0" counts as a lock. A locked activity keeps its own
					// stored start date and ignores its predecessors.
					ChildStartLock = (sSubFlowEnd == "0" ? false :true );
					if (!ChildStartLock)
					{
						// Get all the predecessors of given activity
						GetMaxDueDateFromPredecessors(ProcessNav , ActivityDueDateTable ,
							ATSTemp.ActivityID ,out DependentActivityStart , out PredIDOfMaxDueDate);
						if( PredIDOfMaxDueDate != null) //Has atleast one predecessor
						{
							// Get the information about the predecessor with maximum due date
							ActivityInfoNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='"+ PredIDOfMaxDueDate+"']");
							if(ActivityInfoNav.SelectSingleNode("STARTACTIVITY").Value.ToUpper() == "FALSE" && 
								ActivityInfoNav.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "FALSE")
							{
								DateTime NewFromActDueDate =DateTime.Today; // Start date for next activity
								string sIntervalVal;
								// Convert the duration to minutes
								long lIntervalVal = ConvertDaysToMinutes(2);
								NewFromActDueDate = DependentActivityStart;

								// Now add the HandOver Duration
								sIntervalVal =lIntervalVal.ToString();
								this.GetDueDate(NewFromActDueDate, sIntervalVal , out DependentActivityStart);
							}
						}
					}
					// Lock on the activity
					else
					{
						// d receives the year and y the day, so the constructor below gets year,
						// month and day in that order.
						d = Convert.ToInt32(ActivityNav.SelectSingleNode("STARTDATE/YEAR").Value);
						m = Convert.ToInt32(ActivityNav.SelectSingleNode("STARTDATE/MONTH").Value);
						y = Convert.ToInt32(ActivityNav.SelectSingleNode("STARTDATE/DAY").Value);
						DependentActivityStart = new System.DateTime(d,m,y);
					}


					// Sub Process Condition starts here.
					Xpath = "SUBFLOWACTIVITY/WORKFLOWPROCESS";
					ActivityInfoNav = ActivityNav.SelectSingleNode(Xpath);
					if(ActivityInfoNav != null)
					{
						sProcessID = ActivityInfoNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
						// The sub-process is recalculated recursively from this activity's start.
						// Its total duration and due date become this activity's duration and due
						// date.
						CalculateTimeLine_Ex( sProcessID ,DependentActivityStart, null, false ,str_FilePath ,
                            out sProcessInfoID, out sProcessTotalDuration, out DependentActivityDueDate);
					
						if(sOutputXML==null)
						{
							Xpath = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION";
							ActivityInfoNav = ActivityNav.SelectSingleNode(Xpath);
							if(ActivityInfoNav != null)
							{
								sActivityInfoID = ActivityInfoNav.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
							}
							// Now update the subflow with the correct dates  
							sOutputXML = UpdateActivityForTimeLine(ATSTemp.ActivityID , DependentActivityStart ,
								DependentActivityDueDate , sActivityInfoID ,sProcessTotalDuration , null ,false ,ActivityNav.SelectSingleNode("STATUS").Value);
							// Any non-null result from the update stops the whole walk and is
							// returned, so later activities are left unprocessed.
							if(sOutputXML != null)
							{
								return sOutputXML;	
							}

							// Update the Duration in time line table
							if(ActivityDurationTable.ContainsKey(ATSTemp.ActivityID))
							{
								// Only existing keys are overwritten, and an activity missing from
								// the table is not added. The duration is stored as a string,
								// which UpdateProcessDurationAndDueDate converts back with
								// Convert.ToInt64.
								ActivityDurationTable[ATSTemp.ActivityID] = sProcessTotalDuration;
							}

							// Update the Activity Due Date in hash table
							if(ActivityDueDateTable.ContainsKey(ATSTemp.ActivityID))
							{
								ActivityDueDateTable[ATSTemp.ActivityID] = DependentActivityDueDate;
							}
							//Update the Process status to YES
							ATSTemp.Status = TimeLineStatus.YES;
						}
					}
						// Normal Activity
					else
					{
						// Only sub-process and end activities are written and marked YES here.
						// Other activities keep status NO, and their due dates stay as already
						// held in ActivityDueDateTable.
						if (ActivityNav.SelectSingleNode("ENDACTIVITY") != null && ActivityNav.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "TRUE")
						{
							//Just update the activity with the start date which is due date of last activity
							Xpath = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID";
							ActivityInfoNav = ActivityNav.SelectSingleNode(Xpath);
							if (ActivityInfoNav != null)
							{
								sActivityInfoID = ActivityInfoNav.Value;
							}
							// Now update the subflow with the correct dates  
							// Activity Info does not require any updation
							sOutputXML = UpdateActivityForTimeLine(ATSTemp.ActivityID, DependentActivityStart,
								DependentActivityStart, sActivityInfoID, "0", 
								null, false, ActivityNav.SelectSingleNode("STATUS").Value);
							if (sOutputXML != null)
							{
								return sOutputXML;
							}
							// Update the Activity Due Date in hash table
							if (ActivityDueDateTable.ContainsKey(ATSTemp.ActivityID))
							{
								ActivityDueDateTable[ATSTemp.ActivityID] = DependentActivityStart;
							}
							ATSTemp.Status = TimeLineStatus.YES;
						}
					}

					// Now proceed to update all the activities that are dependent on this activity which is currently opened
					Xpath="PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='"+ ATSTemp.ActivityID+"']/TOACTIVITY/ACTIVITY";
					DependentActivityNodeIter= ProcessNav.Select(Xpath);
					while(DependentActivityNodeIter.MoveNext())
					{
						TransitionNav = DependentActivityNodeIter.Current;
						sDependentStartDate = TransitionNav.SelectSingleNode("ACTIVITYID").Value;
						ChildExists = GetActivtiyInfo(ActivityTLStatusTable, sDependentStartDate );
						if(!ChildExists)
						{
							// Add a new entry in the activity status hash table
							ATSAct = new ActivityTLStatus(sDependentStartDate, TimeLineStatus.NO);
							ActivityTLStatusTable.Add(ATSAct);
						}
						else
						{
							//  Check for the Status 
							MaxPredStatus = GetTimeLineStatus(ActivityTLStatusTable , sDependentStartDate);
							if(MaxPredStatus == TimeLineStatus.YES)
							{
								// Add a new entry in the activity status hash table
								ATSAct = new ActivityTLStatus(sDependentStartDate, TimeLineStatus.NO);
								ActivityTLStatusTable.Add(ATSAct);
							}
						}
					}
				}
			}
			return sOutputXML;
		}
	}
}
