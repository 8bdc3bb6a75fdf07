/*
 * Deletes a set of activities from a stored workflow process and keeps the process consistent
 * around the gap. It loads the process with its activities, transitions, subflow link and
 * duration, then builds one WORKFLOWPROCESS update XML. That XML marks each deleted activity and
 * every transition touching it DISASSOCIATE='TRUE', and adds any new bridging transitions and
 * renumbered sequences that the helper methods return. The update is queued after any allocation
 * updates and sent in one OMInterface call. Only if each step succeeds does it go on to write the
 * reduced process duration, run a timeline calculation, and then run the percent-done calculation.
 * Small helpers move a start date off a non-working weekend day using a cached tenant setting, run
 * a single entity operation, and search a process's solution name.
 */
#region Namespaces

using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines;

#endregion Namespaces

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {

        /// <summary>
        /// This function is used to Delete Activites from the Process.
        ///     At the Delete of Activity, associations between Activity to its previous Transition and Next Transition will ulso be deleted. If there is no Transition between delted Activities and there is next Activity then a Transition will also be created between previous Activity and Next Activity, for eg. Consider there are three Activities A,B,C and two Transitions T1,T2. Transition T1 is between Activity A and B and Transition T2 is between Activity B and C. If B is deleted, then a new Transition is created between A and C.
        ///    If Transition is deleted and there is a Start Activity at the Upstream Side (FromActivity) then Transition will be retained.
        ///     
        /// </summary>
        /// <param name="str_ProcessID">Process ID</param>
        /// <param name="str_ActivityIDs">Activity ID; If there are Multiple ActivityIDs, they will be separated by Comma</param>
        /// <param name="bool_CalculateTimeLine">To calculate the TimeLine Input is False</param>
        /// <param name="AllocationDisassociationXML">Activity collection Xml used to disassociate allocations</param>
        /// <returns>Null on success. If Error occurs it will return the Error Collection Xml with an appropriate Error Message.</returns>
        public string DeleteActivitiesFromProcess(string str_ProcessID, string str_ActivityIDs, bool bool_CalculateTimeLine, string AllocationDisassociationXML)
        {
            // Holds the error text of each call in turn (GetProcess, Execute, the calculations);
            // null or empty means that step succeeded, and it gates every later step.
            string strResult = null;
            string strReturnResult = null;
            XPathDocument objProcessDOM = null;
            XPathNavigator objProcessXmlNavigator = null;
            XPathNavigator objTransitionXmlNavigator = null;
            XPathNavigator objSubFlowActivityXmlNavigator = null;
            XPathNavigator objSubFlowActivityProcessXmlNavigator = null;
            XPathNavigator objActivityXmlNavigator = null;
            XPathNavigator objProcessActivityXmlNavigator = null;
            XPathNodeIterator objTransitionXmlNodeMultipleNavigator = null;
            string str_ProcessInfoID = null;
            string str_Duration = null;
            string strInclude = null;
            string strLink = null;
            string[] strActivityID = null;
            string strChildProcessID = null;
            string strLinkOut = null;
            string strLinkIn = null;
            string strLinkString = null;
            string strLinkString1 = null;
            string strTempDuration = null;
            StringBuilder sbFrameProcessXML = null;
            StringBuilder sbActivityInfo = null;
            StringBuilder sbProcessTransition = null;
            StringBuilder sbProcessActivity = null;
            StringBuilder sbTransition = null;
            // Stays -1 unless at least one deleted activity and the process both have a duration;
            // -1 is the sentinel that skips the duration write-back later.
            long lTimeSpan = -1;
            // Set true only when the process has a SUBFLOWACTIVITY whose nested WORKFLOWPROCESS
            // has children; it is passed to the successor search and the percent-done call, and it
            // chooses which timeline calculation runs.
            bool bSubflow = false;
            Hashtable htblNames = null;
            // Filled by PutTransitionBetween_Pred_Succ; a non-empty table is what triggers
            // CheckForStartEndLink.
            Hashtable htblLinkIn_Out = null;
            // Filled by FindSuccessorsOfActivity during the second pass and later handed to
            // CalculateTimeLine_Ex.
            List<ActivityInfo> lstSuccList = null;
            DateTime minDate;
            DateTime startDate;
            ALEngineError objEngineError = null;
            OMInterface objOMInterface = null;
            OperationQueue objOperations = null;
            Operation objOperation = null;
            string strUpdatedXml = null;

            try
            {
                sbFrameProcessXML = new StringBuilder(150);
                sbActivityInfo = new StringBuilder(50);
                sbProcessTransition = new StringBuilder(250);
                sbProcessActivity = new StringBuilder(50);
                sbTransition = new StringBuilder(100);
                htblNames = new Hashtable();
                htblLinkIn_Out = new Hashtable();
                lstSuccList = new List<ActivityInfo>();
                // Built from the instance's UserID, CurrentLanguage and TenantName; the same
                // instance runs both the main update and the duration update.
                objOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);
                objEngineError = new ALEngineError();
                // When either input is null or empty nothing is read or changed, and the method
                // returns null, the same value it returns on success.
                if (!string.IsNullOrEmpty(str_ProcessID) && !string.IsNullOrEmpty(str_ActivityIDs))
                {
                    // Entries are used exactly as given, with no trimming, both as XPath literals
                    // and as keys in htblNames.
                    strActivityID = str_ActivityIDs.Split(',');
                    //To generate the parent WorkflowProcess Xml with the DISASSOCIATE="TRUE" for deleted Activities.
                    sbFrameProcessXML.Append
                           (
                                "<WORKFLOWPROCESS>" +
                                    "<WORKFLOWPROCESSID>" + str_ProcessID + "</WORKFLOWPROCESSID>"
                            );

                    // Field template for the process row itself (id and start date), passed to
                    // GetProcess as its third argument; STARTDATE is read back in the timeline
                    // step.
                    sbActivityInfo.Append
                            (
                                "<WORKFLOWPROCESS> " +
                                "<WORKFLOWPROCESSID/>" +
                                    "<STARTDATE/>" +
                                 "</WORKFLOWPROCESS>"
                            );

                    // Association template naming the related data GetProcess must return. The
                    // paths read below (activity names and durations, transition ends, the subflow
                    // activity and its process, the process duration) depend on these entries
                    // being present.
                    sbProcessTransition.Append
                            (
                                @"<ASSOCIATION>
	                                            <PROCESS_ACTIVITY Type='RELATION'>
		                                            <ACTIVITYID/>
		                                            <ACTIVITYNAME/>
		                                            <STATUS/>
		                                            <STARTACTIVITY/>
		                                            <ENDACTIVITY/>
		                                            <SEQUENCENUMBER/>
		                                            <ACTIVITY_INFORMATION Type='RELATION'>
			                                            <DURATION/>
                                                        <GRAPHICSINFO/>
		                                            </ACTIVITY_INFORMATION>
	                                            </PROCESS_ACTIVITY>
	                                            <PROCESS_TRANSITION Type='RELATION'>
                                                    <TRANSITIONID />
		                                            <FROMACTIVITY Type='RELATION'>
			                                            <ACTIVITYID/>
		                                            </FROMACTIVITY>
		                                            <TOACTIVITY Type='RELATION'>
			                                            <ACTIVITYID/>
		                                            </TOACTIVITY>
	                                            </PROCESS_TRANSITION>
	                                            <SUBFLOWACTIVITY Type='RELATION'>
		                                            <ACTIVITYID/>
		                                            <PROCESS_ACTIVITY Type='RELATION'>
			                                            <WORKFLOWPROCESSID/>
                                                        <STARTDATE/>
		                                            </PROCESS_ACTIVITY>
	                                            </SUBFLOWACTIVITY>
	                                            <PROCESS_INFORMATION Type='RELATION'>
		                                            <DURATION/>
	                                            </PROCESS_INFORMATION>
                                            </ASSOCIATION>"
                            );

                    // Convert.ToUInt64 throws on a non-numeric or negative id, which ends in the
                    // catch block. GetProcess returns error text, or null on success, and hands
                    // back the process XML through strInclude.
                    strResult = GetProcess(Convert.ToUInt64(str_ProcessID), sbProcessTransition.ToString(), sbActivityInfo.ToString(), out strInclude);
                    // Both conditions are needed: no error and actual XML. If GetProcess reports
                    // no error but returns no XML, the else branch still records
                    // PROCESS_MODIFICATION_FAILED, in that case with a null detail.
                    if (string.IsNullOrEmpty(strResult) && !string.IsNullOrEmpty(strInclude))
                    {
                        //To Get Duration of Sub-Process Activity
                        objProcessDOM = new XPathDocument(new System.IO.StringReader(strInclude));
                        // This navigator is kept for the whole method, because STARTDATE is read
                        // from it again in the timeline step.
                        objProcessXmlNavigator = objProcessDOM.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS");
                        // Reading .Value on a missing node throws, so the process must have
                        // PROCESS_INFORMATION with DURATION and WORKFLOWPROCESSINFOID; otherwise
                        // the catch block returns the error XML.
                        str_Duration = objProcessXmlNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;
                        str_ProcessInfoID = objProcessXmlNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;

                        // The subflow activity's ACTIVITYID is stored in strChildProcessID, which
                        // is later passed to CalculateTimeLineForCompletedActivity.
                        objSubFlowActivityXmlNavigator = objProcessXmlNavigator.SelectSingleNode("SUBFLOWACTIVITY");
                        if (objSubFlowActivityXmlNavigator != null && objSubFlowActivityXmlNavigator.HasChildren)
                        {
                            //To Get Process for Subflow
                            strChildProcessID = objSubFlowActivityXmlNavigator.SelectSingleNode("ACTIVITY/ACTIVITYID").Value;
                            objSubFlowActivityProcessXmlNavigator = objSubFlowActivityXmlNavigator.SelectSingleNode("ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");
                            if (objSubFlowActivityProcessXmlNavigator != null && objSubFlowActivityProcessXmlNavigator.HasChildren)
                            {
                                strLinkString = objSubFlowActivityProcessXmlNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value;
                                // Only reached when both the subflow activity and its nested
                                // process have children.
                                bSubflow = true;

                            }
                        }
                        // Both collections are shared by every helper call below. If either node
                        // is absent, the next dereference throws and the catch block handles it.
                        objProcessActivityXmlNavigator = objProcessXmlNavigator.SelectSingleNode("PROCESS_ACTIVITY");
                        objTransitionXmlNavigator = objProcessXmlNavigator.SelectSingleNode("PROCESS_TRANSITION");
                        // First pass: for each id, mark the activity for disassociation, subtract
                        // its duration, and mark every transition touching it.
                        foreach (string str_Activity in strActivityID)
                        {
                            //Retrieve Activity Navigator based on Activity ID present in the Input.
                            objActivityXmlNavigator = objProcessActivityXmlNavigator.SelectSingleNode("ACTIVITY[ACTIVITYID/text()= " + ToXPathLiteral(str_Activity) + "]");
                            // Reset on each iteration so that an id with no matching activity
                            // cannot reuse the previous activity's duration in the subtraction
                            // below.
                            strTempDuration = null;
                            if (objActivityXmlNavigator != null)
                            {
                                // Maps id to name for the link helpers. Hashtable.Add throws on a
                                // key already present, so an id repeated in the input ends in the
                                // catch block and returns error XML.
                                htblNames.Add(str_Activity, objActivityXmlNavigator.SelectSingleNode("ACTIVITYNAME").Value);
                                strTempDuration = objActivityXmlNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
                                // The id is escaped so that characters like '<' or '&' keep the
                                // update XML well formed.
                                sbFrameProcessXML.Append
                                        (
                                            "<PROCESS_ACTIVITY TYPE='RELATION' DISASSOCIATE='TRUE'>" +
                                                System.Security.SecurityElement.Escape(str_Activity) +
                                            "</PROCESS_ACTIVITY>"
                                        );
                            }
                            // The subtraction accumulates because str_Duration is overwritten each
                            // time. For example, a process duration of 20 with deleted activities
                            // of 5 and 3 becomes 15, then 12, and lTimeSpan ends at 12.
                            // Non-numeric durations throw.
                            if (!string.IsNullOrEmpty(strTempDuration) && !string.IsNullOrEmpty(str_Duration))
                            {
                                //TO calculate the Time Span for Project
                                lTimeSpan = Convert.ToInt64(str_Duration) - Convert.ToInt64(strTempDuration);
                                str_Duration = lTimeSpan.ToString();
                            }
                            // The builder is reused on each iteration, so it is cleared before the
                            // new predicate is built.
                            sbProcessActivity.Remove(0, sbProcessActivity.Length);
                            //TO Get the setting for the Activity whether start / End is there
                            sbProcessActivity.Append("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID = " + ToXPathLiteral(str_Activity) + " or TOACTIVITY/ACTIVITY/ACTIVITYID = " + ToXPathLiteral(str_Activity) + "]");

                            // Selects every transition where this activity is either the FROM or
                            // the TO end.
                            objTransitionXmlNodeMultipleNavigator = objTransitionXmlNavigator.Select(sbProcessActivity.ToString());
                            foreach (XPathNavigator objTransitionXmlNavigatorInstance in objTransitionXmlNodeMultipleNavigator)
                            {
                                // This check against the XML built so far stops a transition from
                                // being marked twice when it joins two deleted activities. For
                                // example, if B and C are both deleted, the transition between
                                // them is found for B and again for C, but is appended once.
                                if (!sbFrameProcessXML.ToString().Contains("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + objTransitionXmlNavigatorInstance.SelectSingleNode("TRANSITIONID").Value + "</PROCESS_TRANSITION>"))
                                {
                                    sbFrameProcessXML.Append
                                           (
                                               "<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" +
                                                 objTransitionXmlNavigatorInstance.SelectSingleNode("TRANSITIONID").Value +
                                                "</PROCESS_TRANSITION>"
                                           );
                                }
                            }
                        }
                        //To construct new Link In and Link Out Transitions
                        foreach (string str_Activity in strActivityID)
                        {
                            // Second pass, run only after every deletion has been marked. Each
                            // deleted activity's upstream and downstream link strings are
                            // collected, using htblNames. The successor finder also receives
                            // bSubflow and adds to lstSuccList.
                            FindPredecessorsOfActivity(str_Activity, objTransitionXmlNavigator, htblNames, out strLinkIn);
                            FindSuccessorsOfActivity(str_Activity, objTransitionXmlNavigator, htblNames, bSubflow, ref lstSuccList, out strLinkOut) ;
                            // Receives a string snapshot of the transition XML built so far,
                            // records pairs in htblLinkIn_Out by ref, and may return more
                            // transition XML in strLinkString1.
                            PutTransitionBetween_Pred_Succ(strLinkIn, strLinkOut, objProcessActivityXmlNavigator, objTransitionXmlNavigator, sbTransition.ToString(), ref htblLinkIn_Out, out strLinkString1);
                            // Only non-empty results are appended, so sbTransition stays empty
                            // when no bridging transition is produced.
                            if (!string.IsNullOrEmpty(strLinkString1))
                            {
                                sbTransition.Append(strLinkString1);
                            }
                        }
                        if (htblLinkIn_Out.Count > 0)
                        {
                            // Receives the update XML built so far, including the disassociation
                            // markers, and may append more transition XML to sbTransition through
                            // the ref parameter.
                            CheckForStartEndLink(objProcessActivityXmlNavigator,
                                                 objTransitionXmlNavigator,
                                                 sbFrameProcessXML.ToString(),
                                                 htblLinkIn_Out,
                                                 ref sbTransition);
                        }
                        // New transitions go inside one PROCESS_TRANSITION relation without
                        // DISASSOCIATE, unlike the removal markers above.
                        if (sbTransition.Length > 0)
                        {
                            sbFrameProcessXML.Append
                                    (
                                        "<PROCESS_TRANSITION TYPE='RELATION'>" + sbTransition.ToString() + "</PROCESS_TRANSITION>"
                                    );
                        }
                        //To Update Sequence Numbers
                        GetUpdatedSequenceNumber(strActivityID, objProcessActivityXmlNavigator, out strLink);
                        // Sequence data from GetUpdatedSequenceNumber is appended as a
                        // PROCESS_ACTIVITY relation without DISASSOCIATE, and only when the helper
                        // returns some.
                        if (!string.IsNullOrEmpty(strLink))
                        {
                            sbFrameProcessXML.Append
                                    (
                                        "<PROCESS_ACTIVITY TYPE='RELATION'>" +
                                            strLink + "</PROCESS_ACTIVITY>"
                                    );
                        }
                        // Closes the root element. From here on, strLinkOut holds the finished
                        // update XML rather than link data.
                        sbFrameProcessXML.Append("</WORKFLOWPROCESS>");
                        strLinkOut = sbFrameProcessXML.ToString();
                        // All entity updates go into this one queue, which the single Execute call
                        // below sends together.
                        objOperations = new OperationQueue(true);
                        objOperation = null;
                        #region To Disassociate Allocations
                        // Each ACTIVITY under ACTIVITYCOLLECTION becomes its own ENTITY UPDATEDATA
                        // operation, queued ahead of the process update. A null or empty string
                        // queues nothing.
                        if (!string.IsNullOrEmpty(AllocationDisassociationXML))
                        {
                            XPathDocument objAllocationXMLDoc = null;
                            XPathNodeIterator objAllocationXMLNodes = null;
                            objAllocationXMLDoc = new XPathDocument(new System.IO.StringReader(AllocationDisassociationXML));
                            objAllocationXMLNodes = objAllocationXMLDoc.CreateNavigator().Select(@"ACTIVITYCOLLECTION/ACTIVITY");
                            while (objAllocationXMLNodes.MoveNext())
                            {
                                objOperation = new Operation("ENTITY", "UPDATEDATA");
                                objOperation.AddParameter("INPUTXML", objAllocationXMLNodes.Current.OuterXml);
                                objOperations.AddOperation(objOperation);
                            }
                        }
                        #endregion
                        // The process update is queued last, after any allocation updates.
                        objOperation = new Operation("ENTITY", "UPDATEDATA");
                        objOperation.AddParameter("INPUTXML", strLinkOut);
                        objOperations.AddOperation(objOperation);
                        // Execute takes the queue XML by ref; on success the variable holds the
                        // returned data, which is parsed below.
                        strUpdatedXml = objOperations.Xml;
                        strResult = objOMInterface.Execute(ref strUpdatedXml);
                        // On failure strResult stays non-empty, so the duration write, the
                        // timeline and the percent-done steps below are all skipped.
                        if (strResult != null)
                        {
                            objEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "DeleteActivitiesFromProcess", null, strResult);
                            strReturnResult = objEngineError.ErrorCollectionXML;
                        }
                        else
                        {
                            XmlDocument objProcess = null;
                            objProcess = new XmlDocument();
                            // With a null XmlResolver, no external resources are resolved while
                            // the response is parsed.
                            objProcess.XmlResolver = null;
                            objProcess.LoadXml(strUpdatedXml);
                            // Takes the first WORKFLOWPROCESS element that is a child of any
                            // element in the response.
                            strLinkOut = objProcess.SelectSingleNode("//*/" + "WORKFLOWPROCESS").OuterXml;
                        }
                        // Runs only if the main update succeeded and lTimeSpan was actually
                        // computed. It writes the new duration to the process information row
                        // through a FACET UPDATE operation with TRANSACTION set to TRUE.
                        if (string.IsNullOrEmpty(strResult) && lTimeSpan != -1)
                        {
                            sbFrameProcessXML.Remove(0, sbFrameProcessXML.Length);
                            sbFrameProcessXML.Append
                                    (
                                        "<INPUTXML>" +
                                                                @"<OPERATION>
						                                            <OBJECTNAME>FACET</OBJECTNAME>
						                                            <METHOD>UPDATE</METHOD>
						                                            <PARAM Name='INPUTXML'>
                                                                        <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
								                                            <WORKFLOWPROCESSINFOID>" + str_ProcessInfoID + @"</WORKFLOWPROCESSINFOID>
								                                            <DURATION>" + lTimeSpan.ToString() + @"</DURATION>
								                                        </WORKFLOWPROCESSINFO>
                                                                    </PARAM>
						                                            </OPERATION>" +
                                                                "<TRANSACTION>TRUE</TRANSACTION>" +
                                                            "</INPUTXML>"
                                       );
                            // strLinkString is reused here to hold the request, which Execute
                            // takes by ref.
                            strLinkString = sbFrameProcessXML.ToString();
                            strResult = objOMInterface.Execute(ref strLinkString);
                        }
                        //To calculate the Timeline
                        if (string.IsNullOrEmpty(strResult) && bool_CalculateTimeLine != false)
                        {
                            // With a subflow, the calculation runs for the subflow activity's id
                            // instead of the process start date.
                            if (bSubflow)
                            {
                                strResult = CalculateTimeLineForCompletedActivity(strChildProcessID);
                                if (!string.IsNullOrEmpty(strResult))
                                {
                                    objEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "DeleteActivitiesFromProcess", null, strResult);
                                    strReturnResult = objEngineError.ErrorCollectionXML;
                                }
                            }
                            else
                            {
                                // A STARTDATE with children is read as YEAR, MONTH and DAY.
                                // Non-numeric parts, or an impossible date such as month 13, throw
                                // and end in the catch block.
                                if (objProcessXmlNavigator.SelectSingleNode("STARTDATE").HasChildren)
                                {
                                    int iYear = Convert.ToInt32(objProcessXmlNavigator.SelectSingleNode("STARTDATE/YEAR").Value);
                                    int iMonth = Convert.ToInt32(objProcessXmlNavigator.SelectSingleNode("STARTDATE/MONTH").Value);
                                    int iDay = Convert.ToInt32(objProcessXmlNavigator.SelectSingleNode("STARTDATE/DAY").Value);

                                    startDate = new DateTime(iYear, iMonth, iDay);
                                }
                                else
                                {
                                    // DateTime(1, 1, 1) equals DateTime.MinValue and is passed
                                    // when the process has no start date.
                                    startDate = new DateTime(1, 1, 1);
                                }
                                // Passes the successor list from the second pass. The out
                                // parameters overwrite str_ProcessInfoID and str_Duration, which
                                // are not read again here.
                                strResult = CalculateTimeLine_Ex(str_ProcessID, startDate, lstSuccList, true, null, out str_ProcessInfoID, out str_Duration, out minDate);
                                if (!string.IsNullOrEmpty(strResult))
                                {
                                    objEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "DeleteActivitiesFromProcess", null, strResult);
                                    strReturnResult = objEngineError.ErrorCollectionXML;
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(strResult))
                        {
                            objEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "DeleteActivitiesFromProcess", null, strResult);
                            strReturnResult = objEngineError.ErrorCollectionXML;
                        }
                        // The percent-done calculation runs only when every previous step left
                        // strResult empty.
                        if (string.IsNullOrEmpty(strResult))
                        {
                            strResult = CalculatePercentDoneForParent(str_ProcessID, bSubflow);
                            if (!string.IsNullOrEmpty(strResult))
                            {
                                objEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "DeleteActivitiesFromProcess", null, strResult);
                                strReturnResult = objEngineError.ErrorCollectionXML;
                            }
                        }
                    }
                    else
                    {
                        // GetProcess reported an error or returned no process XML, and nothing was
                        // changed.
                        objEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "DeleteActivitiesFromProcess", null, strResult);
                        strReturnResult = objEngineError.ErrorCollectionXML;
                    }
                }
                // Null means success, including the case where the inputs were empty and nothing
                // happened.
                return strReturnResult;
            }
            catch (Exception ex)
            {
                // Records the last error text, which may be null, then logs both the exception XML
                // and the error collection under the tenant. strInclude is reused to hold the
                // exception XML.
                objEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "DeleteActivitiesFromProcess", null, strResult);
                strInclude = Welbeza.Services.Engines.ALEngineError.PrepareExceptionXML(ex);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strInclude);
                strReturnResult = objEngineError.ErrorCollectionXML;
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strReturnResult);
                return strReturnResult;
            }
        }//End of DeleteActivitiesFromProcess Function
        /// <summary>
        /// This function moves the start date to the next working day if the Start day falls on Weekend.
        /// </summary>
        /// <param name="StartDate"></param>
        /// <returns></returns>
        private DateTime GetStartDateFollowingWeekend(DateTime StartDate)
        {
            DateTime dateStart;
            string strWorkingDays = null;
            // The input is copied so that the caller's value is returned unchanged for any
            // working-day setting other than "5" or "6".
            dateStart = StartDate;

            //Call GetWorkingDays() to get registered Working Days
            GetWorkingDays(out strWorkingDays);

            // With five working days, a Saturday moves two days and a Sunday one day, so both land
            // on Monday.
            if (strWorkingDays == "5")
            {
                //Mon-Fir selected as Working days
                if (dateStart.DayOfWeek == DayOfWeek.Saturday)
                {
                    dateStart = dateStart.AddDays(2);
                }
                else if (dateStart.DayOfWeek == DayOfWeek.Sunday)
                {
                    dateStart = dateStart.AddDays(1);
                }
            }
            else if (strWorkingDays == "6")
            {
                //Mon-Sat selected as Working days
                if (dateStart.DayOfWeek == DayOfWeek.Sunday)
                {
                    // With six working days, only Sunday is skipped. Any other setting value
                    // leaves the date as it is.
                    dateStart = dateStart.AddDays(1);
                }
            }
            return dateStart;
        }
        /// <summary>
        /// This function gets the WeekDays for the Tenant.
        /// </summary>
        /// <param name="WeekDays"></param>
        private void GetWorkingDays(out string WeekDays)
        {
            // The cache key is per tenant and upper-cased, so the extra ToUpper in the IsCached
            // check below leaves it unchanged.
            string strCacheName = TenantName.ToUpper() + "_MWB_WEEKDAYS";
            ALCommon objALCommon = null;

            // ALCommon is built on every call, including cache hits, where it is not used.
            objALCommon = new ALCommon(TenantName, UserID.ToString(), SessionID.ToString(), CurrentLanguage);

            //Check if the key exists in cache
            if (CacheManager.IsCached(strCacheName.ToUpper()))
            {
                // Returns the cached value's string form without reading the tenant setting.
                WeekDays = CacheManager.GetCacheItem(strCacheName).ToString();          //If keys exists in Cache, use data from cache.
                return;
            }

            objALCommon.GetTenantSetting(TenantName, "CONFIGURATION/DATECALCULATION/WORKINGDAYS", out WeekDays);
            // A missing or empty setting defaults to "5", meaning Monday to Friday.
            if (string.IsNullOrEmpty(WeekDays))
            {
                WeekDays = "5";
            }
            // The default is cached too, so later calls for the tenant skip the setting lookup.
            CacheManager.AddCacheItem(strCacheName, WeekDays);
        }//End of GetWorkingDays Function
        /// <summary>
        /// This function is used to Create Entity and Update the Data.
        /// </summary>
        /// <param name="EntityXML">Entity XML</param>
        /// <param name="MethodName">Method Name; whether it is Create or Update</param>
        /// <param name="UserID">User ID</param>
        /// <param name="CurrentLanguage">Current Language</param>
        /// <param name="TenantName">Tenant Name</param>
        /// <returns>Returns the Entity XML with updated Data</returns>
        private string CreateAndUpdateData(ref string EntityXML, string MethodName, ulong UserID, string CurrentLanguage, string TenantName)
        {
            // The UserID, CurrentLanguage and TenantName parameters hide the instance members of
            // the same names, so the values passed in are the ones used.
            string strResult = null;
            OMInterface objOMInterface = null;
            OperationQueue objPMBOperations = null;
            Operation objPMBOperation = null;
            string strResults = null;
            XmlDocument objEntityXMLDocument = null;
            XmlNode objEntityXMLNodes = null;
            //6.1.0.1 OM Assembly Instance
            objOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);
            objPMBOperations = new OperationQueue(true);
            // MethodName becomes the operation's method on the ENTITY object, for example a create
            // or an update.
            objPMBOperation = new Operation("ENTITY", MethodName);
            objPMBOperation.AddParameter("INPUTXML", EntityXML);
            objPMBOperations.AddOperation(objPMBOperation);
            strResults = objPMBOperations.Xml;
            // Execute returns error text, or null on success, and replaces strResults with the
            // response XML.
            strResult = objOMInterface.Execute(ref strResults);
            if (strResult == null)
            {
                objEntityXMLDocument = new XmlDocument();
                objEntityXMLDocument.XmlResolver = null;
                // On success, the first child of the response's PARAM element is written back into
                // EntityXML. If PARAM is absent, EntityXML keeps its input value.
                objEntityXMLDocument.LoadXml(strResults);
                objEntityXMLNodes = objEntityXMLDocument.SelectSingleNode("INPUTXML/OPERATION/PARAM");
                if (objEntityXMLNodes != null)
                {
                    EntityXML = objEntityXMLNodes.ChildNodes[0].OuterXml;
                }
            }
            // Null means the operation succeeded.
            return strResult;
        }
        /// <summary>
        /// Gets the Process Solution Name based on the Process ID
        /// </summary>
        /// <param name="str_WorkflowProcessID"></param>
        /// <returns></returns>
        private string GetProcessSolutionName(string str_WorkflowProcessID)
        {
            OMInterface objOMInterface = null;
            StringBuilder objSearchXML = null;
            string strResult = null;
            string strResults = null;
            XPathDocument objWorkflowProcessDoc = null;
            XPathNavigator objWorkflowProcessNav = null;

            objOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);
            objSearchXML = new StringBuilder(100);
            // The id is escaped before it is placed in {0}; the template has no other braces, so
            // AppendFormat sees only that one placeholder. The search asks for SOLUTIONNAME by
            // exact WORKFLOWPROCESSID, with AUTHORIZATIONREQUIRED set to FALSE.
            objSearchXML.AppendFormat(
                                        @"<SEARCH>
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
                                                        <EXPRESSION>
				                                            <FIELDNAME>SOLUTIONNAME</FIELDNAME>
				                                            <ALIAS>SOLUTIONNAME</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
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
                                            </SEARCH>", System.Security.SecurityElement.Escape(str_WorkflowProcessID));
            // GetHierarchialData returns error text, or null on success, and hands back the result
            // collection through strResults.
            strResult = objOMInterface.GetHierarchialData(objSearchXML.ToString(), ref strResults);
            if (strResult == null)
            {
                objWorkflowProcessDoc = new XPathDocument(new System.IO.StringReader(strResults));
                objWorkflowProcessNav = objWorkflowProcessDoc.CreateNavigator();
                // Only the first WORKFLOWPROCESS in the returned collection is read.
                objWorkflowProcessNav = objWorkflowProcessNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                if (objWorkflowProcessNav != null)
                    if (objWorkflowProcessNav.SelectSingleNode("SOLUTIONNAME") != null)
                        return objWorkflowProcessNav.SelectSingleNode("SOLUTIONNAME").Value;
            }
            // An empty string is returned on a search error, on no match, and when SOLUTIONNAME is
            // missing, so callers cannot tell these cases apart.
            return string.Empty;
        }
    }//End of Class ProcessManagerClass
}//End of NameSpace
