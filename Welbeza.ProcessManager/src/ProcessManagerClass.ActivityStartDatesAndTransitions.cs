/*
 * Activity start dates and transitions for workflow processes are handled here: search requests
 * are built as SEARCH XML and read through OMInterface.GetHierarchialData, and updates are batched
 * as OPERATION elements sent through OMInterface.Execute with a TRANSACTION flag. One path climbs
 * nested subflows from an activity up to the process that is not itself hosted by a subflow
 * activity. Another resets or locks start dates to today's date, and another gathers activities
 * for CalculateTimeLine_Ex. A third group walks a process's transitions around deleted activities
 * and builds new TRANSITION XML that joins the surviving predecessors to the surviving successors.
 * The request builders all read the session values SessionID, UserID, TenantName and
 * CurrentLanguage from the base class.
 */
#region Namespace declarations
using System;
using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text;
using System.Resources;
using System.Collections;
using System.Collections.Specialized;
using System.Messaging;
using System.Data;
using System.Collections.Generic;

using log4net;

using Welbeza.Services.Engines;
using Welbeza.Services;
using Welbeza.Framework;

using System.Linq;
#endregion

namespace Welbeza.ProcessManager
{
	public partial class ProcessManagerClass : WelbezaBase
	{

        /// <summary>
        /// Methos to get the output xml required for finding TimeLine calculation
        /// </summary>
        /// <param name="str_ActivityID"></param>
        /// <returns></returns>
        private string getSearchXMLForActivity_ForTimeline(string str_ActivityID)
        {
            // Builds a SEARCH request for one activity, filtered by ACTIVITYID EQUALTO the given
            // id. It asks for the activity's flags, its owning process through PROCESS_ACTIVITY,
            // and, through the nested SUBFLOWACTIVITY relationship, the activity that hosts that
            // process when the process runs as a subflow. The session values are concatenated into
            // the format text itself, so {0} is the only placeholder AppendFormat fills, and it
            // takes str_ActivityID.
            StringBuilder sbSearchXml = null;
            sbSearchXml = new StringBuilder(100);
            sbSearchXml.AppendFormat(@"<SEARCH>
	                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO SessionID='" + SessionID.ToString() + 
                                        "' UserID='" + UserID.ToString() +
					                    "' TenantName='" + TenantName +
					                    "' Language='" + CurrentLanguage +
				                        @"'/>
	                                    <TARGETENTITY>
		                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                    <SELECTLIST>
			                                    <EXPRESSION>
				                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
				                                    <ALIAS>ACTIVITYID</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>STATUS</FIELDNAME>
				                                    <ALIAS>STATUS</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>STARTACTIVITY</FIELDNAME>
				                                    <ALIAS>STARTACTIVITY</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>ENDACTIVITY</FIELDNAME>
				                                    <ALIAS>ENDACTIVITY</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>ACTIVITYTYPE</FIELDNAME>
				                                    <ALIAS>ACTIVITYTYPE</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>
				                                    <ALIAS>IMPLEMENTATIONTYPE</ALIAS>
			                                    </EXPRESSION>
		                                    </SELECTLIST>
		                                    <FILTERLIST>
			                                    <FILTER>
				                                    <EXPRESSION>ACTIVITYID</EXPRESSION>
				                                    <OPERATOR>EQUALTO</OPERATOR>
				                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                    <FILTERID>1</FILTERID>
			                                    </FILTER>
		                                    </FILTERLIST>		                                    
		                                    <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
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
					                                    <FIELDNAME>SOLUTIONNAME</FIELDNAME>
					                                    <ALIAS>SOLUTIONNAME</ALIAS>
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
			                                     </SELECTLIST>
		                                        </RELATIONSHIP>
		                                    </RELATIONSHIP>                                            
	                                    </TARGETENTITY>
                                    </SEARCH>", str_ActivityID);

            // The returned text is passed unchanged to GetHierarchialData by
            // getActivityInfoListforProcess.
            return sbSearchXml.ToString();

        }

        /// <summary>
        /// Method to fetch the corresponding immediate parent process for the activity
        /// </summary>
        /// <param name="str_ActivityID"></param>
        /// <param name="str_ProcessID"></param>
        /// <returns></returns>
        private List<ActivityInfo> getActivityInfoListforProcess(string str_ActivityID, out string str_ProcessID)
        {
            string strSearchXml = null;
            Framework.OMInterface objOMInter = null;
            string strActivityTimelineOuputXml = null;
            string strError = null;

            XPathDocument xpDoc = null;
            XPathNavigator xpNav_ActivityNode = null;

            string str_activityID = null;

            List<ActivityInfo> lst_ActivityInfo = null;
            ActivityInfo objActivityInfo = null;

            int i_Pos = 1;
            
            // The out value is cleared first so it has a value on every return path, including the
            // path where the search fails.
            str_ProcessID = null;

            strSearchXml = getSearchXMLForActivity_ForTimeline(str_ActivityID);

            objOMInter = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);
            // GetHierarchialData returns null on success and an error text otherwise; the reply
            // XML comes back through the ref argument.
            strError = objOMInter.GetHierarchialData(strSearchXml, ref strActivityTimelineOuputXml);
            // The list is created before the error check, so a failed search yields an empty list
            // and a null process id rather than null.
            lst_ActivityInfo = new List<ActivityInfo>();


            if (strError == null)
            {
                xpDoc = new XPathDocument(new StringReader(strActivityTimelineOuputXml));
                xpNav_ActivityNode = xpDoc.CreateNavigator();

                // The reply is expected to hold one ACTIVITY under ACTIVITYCOLLECTION, the
                // activity that was searched for.
                xpNav_ActivityNode = xpNav_ActivityNode.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");

                // If the owning process is itself hosted by a subflow activity, the method
                // recurses on that host, climbing one level per call. For example, activity A sits
                // in P1, P1 is hosted by S1 in P2, and P2 is not hosted. Call(A) recurses to
                // Call(S1), which sets P2 and returns an empty list, and then S1 is added, giving
                // [S1] and P2.
                if (xpNav_ActivityNode.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY") != null)
                {
                    str_activityID = xpNav_ActivityNode.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;

                    // The recursive result replaces the local list, so hosts found further up come
                    // first. One more level (S2 hosting P2 inside P3) gives [S2, S1] with process
                    // P3.
                    lst_ActivityInfo = getActivityInfoListforProcess(str_activityID, out str_ProcessID);

                    // i_Pos is local and starts at 1 on each call, so every entry this method adds
                    // carries position "1".
                    objActivityInfo = new ActivityInfo(str_activityID, i_Pos.ToString());

                    lst_ActivityInfo.Add(objActivityInfo);
                    i_Pos++;
                }
                else
                {
                    // This is reached only at the outermost level, where the process is not hosted
                    // by a subflow activity. Its id is what every caller in the recursion receives
                    // through str_ProcessID.
                    str_ProcessID = xpNav_ActivityNode.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID").Value;
                    return lst_ActivityInfo;
                }
            }


            return lst_ActivityInfo;

        }

        /// <summary>
        /// Updates the start dates of successive activities (i.e; activities linked by transition addition/deletion/modification)
        /// </summary>
        /// <param name="str_ActivityID"></param>
        /// <param name="xpNav_ParentProcess"></param>
        /// <returns></returns>
        private string UpdateSuccessors(string str_ActivityID, XPathNavigator xpNav_ParentProcess)
        {
            XPathNodeIterator xpIter_SuccessorTransitions = null;
            XPathNavigator navTransition = null;
            XPathNavigator navSuccessor = null;
            XPathNavigator navSuccActInformation = null;

            StringBuilder sbInputXml = null;
            string strResult = null;
            string strInputXml = null;

            Welbeza.Framework.OMInterface objOMInter = null;

            // Selects the transitions of the parent process that leave str_ActivityID. The id is
            // inserted without quotes, so XPath compares the ACTIVITYID text as a number.
            xpIter_SuccessorTransitions =  xpNav_ParentProcess.Select("PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = " + str_ActivityID + "]");

            sbInputXml = new StringBuilder(100);
            objOMInter = new OMInterface(UserID, CurrentLanguage, TenantName);

            // With no outgoing transitions nothing is sent to the server, and the method returns
            // null.
            if (xpIter_SuccessorTransitions.Count > 0)
            {
                sbInputXml.Append("<INPUTXML>");

                while (xpIter_SuccessorTransitions.MoveNext() == true)
                {
                    navTransition = xpIter_SuccessorTransitions.Current;

                    navSuccessor = navTransition.SelectSingleNode("TOACTIVITY/ACTIVITY");

                    navSuccActInformation = navSuccessor.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");

                    // Successors marked as end activities are skipped. If every successor is an
                    // end activity, the batch still goes out holding only the TRANSACTION element.
                    if (navSuccessor.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "FALSE")
                    {
                        // Sets the successor's start date to today's local day, month and year. It
                        // also sets STARTDATELOCKED to 1 on its ACTIVITYINFORMATION, unlike
                        // UpdateActivityStartDates, which writes 0. The successor is expected to
                        // carry ACTIVITY_INFORMATION/ACTIVITYINFORMATION.
                        sbInputXml.AppendFormat(@"<OPERATION>
                                                                <OBJECTNAME>ENTITY</OBJECTNAME>
                                                                <METHOD>UPDATEDATA</METHOD>
                                                                <PARAM Name='INPUTXML'>
                                                                    <ACTIVITY MODIFIED='TRUE'><ACTIVITYID>" + navSuccessor.SelectSingleNode("ACTIVITYID").Value + @"</ACTIVITYID><STARTDATE><DAY>" + System.DateTime.Now.Day.ToString() + @"</DAY><MONTH>" + System.DateTime.Now.Month.ToString() + @"</MONTH><YEAR>" + System.DateTime.Now.Year.ToString() + @"</YEAR></STARTDATE><ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>" + navSuccActInformation.SelectSingleNode("ACTIVITYINFORMATIONID").Value + @"</ACTIVITYINFORMATIONID><STARTDATELOCKED>1</STARTDATELOCKED></ACTIVITYINFORMATION></ACTIVITY_INFORMATION></ACTIVITY></PARAM></OPERATION>");
                    }
                }

                // The TRANSACTION flag closes the batch so all collected updates are submitted
                // together in one Execute call.
                sbInputXml.Append("<TRANSACTION>TRUE</TRANSACTION></INPUTXML>");

                strInputXml = sbInputXml.ToString();

                // The Execute result is cast to string and returned to the caller unchanged.
                strResult = (string)objOMInter.Execute(ref strInputXml);

            }
           
            return strResult;

        }

        /// <summary>
        /// Update the activity start dates
        /// </summary>
        /// <param name="ht_ActivityID"></param>
        /// <returns></returns>
        public string UpdateActivityStartDates(Hashtable ht_ActivityID)
        {

            IDictionaryEnumerator idEnum_ActivityID = null;

            StringBuilder sbInputXml = null;
            string strResultXml = null;
            string strError = null;
            string strInputXml = null;
            string strActivityLockCheckingXml = null;

            XPathDocument xpDoc = null;
            XPathNavigator navActivity = null;
            XPathNavigator navActInformation = null;
            XPathNodeIterator xpIter_Activity = null;

            OMInterface objOMInter = null;
            
            Welbeza.Services.Engines.ALEngineError objALEngineError = null;

            StringDictionary strDictError = null;

            sbInputXml = new StringBuilder(100);
            objOMInter = new OMInterface(UserID, CurrentLanguage, TenantName);

            // The enumerator is handed to getActivityLockFields, which consumes it. Only entries
            // whose value converts to true end up in the search.
            idEnum_ActivityID = ht_ActivityID.GetEnumerator();

            strActivityLockCheckingXml = getActivityLockFields(idEnum_ActivityID);


            // One search reads every selected activity together with its ACTIVITYINFORMATIONID
            // and, through its subflow, the WORKFLOWPROCESSINFOID. These ids are needed to address
            // the updates below.
            strError = objOMInter.GetHierarchialData(strActivityLockCheckingXml, ref strResultXml);

            if (strError == null)
            {
                xpDoc = new XPathDocument(new StringReader(strResultXml));
                navActivity = xpDoc.CreateNavigator();

                // One pair of operations is generated per returned activity, so activities the
                // search did not find are silently left out of the batch.
                xpIter_Activity = navActivity.Select("ACTIVITYCOLLECTION/ACTIVITY");

                sbInputXml.Append("<INPUTXML>");

                while (xpIter_Activity.MoveNext() == true )
                {

                    // navActivity is reused: it first held the document root and from here on
                    // holds the current ACTIVITY node.
                    navActivity = xpIter_Activity.Current;
                
                    //Activity can have only one AI
                    
                    sbInputXml.Append(@"<OPERATION>
                                                <OBJECTNAME>ENTITY</OBJECTNAME>
                                                <METHOD>UPDATEDATA</METHOD>
                                                <PARAM Name='INPUTXML'>
                                                    <ACTIVITY MODIFIED='TRUE'><ACTIVITYID>" + navActivity.SelectSingleNode("ACTIVITYID").Value + 
                                                    @"</ACTIVITYID><STARTDATE><DAY>" + System.DateTime.Now.Day.ToString() + 
                                                    @"</DAY><MONTH>" + System.DateTime.Now.Month.ToString() + 
                                                    @"</MONTH><YEAR>" + System.DateTime.Now.Year.ToString() + 
                                                    @"</YEAR></STARTDATE><ACTIVITY_INFORMATION TYPE='RELATION'>
                                                            <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                                <ACTIVITYINFORMATIONID>" + navActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value +
                                                                @"</ACTIVITYINFORMATIONID>
                                                                <STARTDATELOCKED>0</STARTDATELOCKED>
                                                            </ACTIVITYINFORMATION>
                                                         </ACTIVITY_INFORMATION>
                                                        </ACTIVITY>
                                                     </PARAM></OPERATION>");

                    //Activity can have only one PI
                    navActInformation = navActivity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                    
                    // The second operation clears STARTDATELOCKED on the process info of the
                    // subflow this activity hosts. It relies on every selected activity having
                    // SUBFLOWACTIVITY/WORKFLOWPROCESS with PROCESS_INFORMATION; otherwise
                    // navActInformation is null and this line throws.
                    sbInputXml.Append(@"<OPERATION>
                                                <OBJECTNAME>FACET</OBJECTNAME>
                                                <METHOD>UPDATE</METHOD>
                                                <PARAM Name='INPUTXML'>
                                                <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
                                                    <WORKFLOWPROCESSINFOID>" + navActInformation.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value +
                                                        @"</WORKFLOWPROCESSINFOID>
                                                    <STARTDATELOCKED>0</STARTDATELOCKED>
                                                </WORKFLOWPROCESSINFO>
                                                </PARAM></OPERATION>");

                }

                // Both operations for every activity travel in one transactional batch.
                sbInputXml.Append("<TRANSACTION>TRUE</TRANSACTION></INPUTXML>");

                strInputXml = sbInputXml.ToString();

                // A null result from Execute is read as success; any other value is treated as an
                // error text.
                strResultXml = (string)objOMInter.Execute(ref strInputXml);

                if (strResultXml != null)
                {
                    //Insert into Error Repository
                    strDictError = new StringDictionary();
                    strDictError.Add("INPUTXML", strInputXml);
                    strDictError.Add("MOREINFO", "Error while updating Activity Start Date.");
                    objALEngineError = new Welbeza.Services.Engines.ALEngineError();
                    // Records the failure as ACTIVITY_MODIFICATION_FAILED with the full input XML,
                    // and the caller receives the ErrorCollectionXML instead of the raw result.
                    objALEngineError.AppendError(ALEngineErrors.ErrorCodes.ACTIVITY_MODIFICATION_FAILED, this.GetType().ToString(), "UpdateActivityStartDates()", null, strDictError, null, strResultXml);

                    //Returning error collection xml
                    strResultXml = objALEngineError.ErrorCollectionXML;
                    // On this path the caller gets error XML; on success the method falls through
                    // and returns null.
                    return strResultXml;
                }
            }
            else
            {
                //Insert into Error Repository
                strDictError = new StringDictionary();
                strDictError.Add("SEARCHXML", strActivityLockCheckingXml);
                strDictError.Add("MOREINFO", "Error while reading Activity details.");
                objALEngineError = new Welbeza.Services.Engines.ALEngineError();
                // A failed read is recorded as ACTIVITY_READ_FAILED along with the search XML, and
                // no update is attempted.
                objALEngineError.AppendError(ALEngineErrors.ErrorCodes.ACTIVITY_READ_FAILED, this.GetType().ToString(), "UpdateActivityStartDates()", null, strDictError, null, strError);

                //Returning error collection xml
                strResultXml = objALEngineError.ErrorCollectionXML;
                return strResultXml;
            }
            // Reached only after a successful Execute, so strResultXml is null here.
            return strResultXml;
        }

        /// <summary>
        /// Calculate the timeline when an automatic activity's(System/Web Service) status changes
        /// </summary>
        /// <param name="ht_NextActivityID"></param>
        /// <param name="ProcessNav"></param>
        /// <returns></returns>
        public string CalculateTimeLineForAutomaticActivity(Hashtable ht_NextActivityID, XPathNavigator ProcessNav)
        {
            List<ActivityInfo> lst_ActivityInfo = null;
            ActivityInfo objActivityInfo = null;

            string str_LockActivityID = null;
            string str_ProcessID = null;
            string str_ParentActivityID = null;
            DateTime dt_CurrentTime;
            string str_ParentProcessID = null;
            string str_Error = null;

            bool b_IsParentHasSubFlow = false;
            
            // DateTime(1,1,1) is the starting time passed into CalculateTimeLine_Ex, which
            // overwrites this variable through its out argument.
            dt_CurrentTime  = new DateTime(1,1, 1);
            lst_ActivityInfo = new List<ActivityInfo>();

            // GetParentProcessDetails reports the activity and process that host this process when
            // it runs as a subflow.
            str_Error = GetParentProcessDetails(ProcessNav, out str_ParentActivityID, out str_ParentProcessID);

            // Both ids must be present for the subflow case. There, the timeline runs on the
            // parent process, with the hosting activity at position "1" and the next activities at
            // "2". Otherwise the next activities sit at "1" in this process.
            if ((string.IsNullOrEmpty(str_ParentActivityID) == false) && (string.IsNullOrEmpty(str_ParentProcessID) == false))
            {
                str_ProcessID = str_ParentProcessID;
                b_IsParentHasSubFlow = true;
                objActivityInfo = new ActivityInfo(str_ParentActivityID, "1");
                lst_ActivityInfo.Add(objActivityInfo);
            }
            else
            {
                // Without a hosting parent, the timeline is calculated for the process passed in.
                str_ProcessID = ProcessNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
            }
            
            IDictionaryEnumerator ienum_NextActivityID = ht_NextActivityID.GetEnumerator();

            while (ienum_NextActivityID.MoveNext())
            {

                // Each value is turned into text and parsed with Convert.ToBoolean, so it must
                // read "True" or "False" in any letter case; other text throws FormatException.
                // Entries that are false are skipped.
                if (Convert.ToBoolean(ienum_NextActivityID.Value.ToString()))
                {
                    if (b_IsParentHasSubFlow)
                    {
                        // Each selected next activity is stamped with the current local time.
                        objActivityInfo = new ActivityInfo(ienum_NextActivityID.Key.ToString(), "2", DateTime.Now);
                        lst_ActivityInfo.Add(objActivityInfo);
                    }
                    else
                    {
                        objActivityInfo = new ActivityInfo(ienum_NextActivityID.Key.ToString(), "1", DateTime.Now);
                        lst_ActivityInfo.Add(objActivityInfo);
                    }
                   
                }
            }

           // str_ProcessID and dt_CurrentTime are passed in and also receive
           // CalculateTimeLine_Ex's out values. The error text it returns is what this method
           // returns.
           str_Error =  CalculateTimeLine_Ex(str_ProcessID, dt_CurrentTime,lst_ActivityInfo, true, null, out str_LockActivityID, out str_ProcessID, out dt_CurrentTime);

           return str_Error;
        }

            
        /// <summary>
        /// Method to construct the input xml for getting Actvity Details
        /// </summary>
        /// <param name="IEnum_Act"></param>
        /// <returns></returns>
        private string getActivityLockFields(IDictionaryEnumerator IEnum_Act)
        {
            StringBuilder sbActivity = null;
            StringBuilder sbSearchXml = null;

            sbSearchXml = new StringBuilder(100);

            sbActivity = new StringBuilder(10);

            // Builds an IN list from the hashtable entries whose value parses as true. For
            // example, {10:true, 11:false, 12:"True"} gives "(10,12," and then "(10,12)". Order
            // follows Hashtable enumeration, which is not defined.
            sbActivity.Append("(");

            while (IEnum_Act.MoveNext())
            {
                if (Convert.ToBoolean(IEnum_Act.Value.ToString()))
                {
                    sbActivity.Append(IEnum_Act.Key.ToString() + ",");
                }
            }

            // Only the last character is examined, turning the trailing comma into ")". With no
            // true entries the builder holds just "(", which has no comma, so it stays "(".
            sbActivity.Replace(",", ")", sbActivity.Length - 1, 1);

            // Searches all listed activities with one IN filter. It fetches ACTIVITYINFORMATIONID
            // through ACTIVITY_INFORMATION and WORKFLOWPROCESSINFOID through SUBFLOWACTIVITY and
            // PROCESS_INFORMATION, the fields UpdateActivityStartDates reads.
            sbSearchXml.AppendFormat(@"<SEARCH>
	                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO SessionID='" + SessionID.ToString() +
                                        "' UserID='" + UserID.ToString() +
                                        "' TenantName='" + TenantName +
                                        "' Language='" + CurrentLanguage +
                                        @"'/>
	                                    <TARGETENTITY>
		                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                    <SELECTLIST>
			                                    <EXPRESSION>
				                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
				                                    <ALIAS>ACTIVITYID</ALIAS>
			                                    </EXPRESSION>
			                                    
		                                    </SELECTLIST>
		                                    <FILTERLIST>
			                                    <FILTER>
				                                    <EXPRESSION>ACTIVITYID</EXPRESSION>
				                                    <OPERATOR>IN</OPERATOR>
				                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>				                                    
			                                    </FILTER>
		                                    </FILTERLIST>		   		                                 
                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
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
	                                        </RELATIONSHIP>
                                             <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
				                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
			                                            </EXPRESSION>
		                                         </SELECTLIST>
	                                            </RELATIONSHIP>
	                                    </TARGETENTITY>
                                    </SEARCH>"
                                    , sbActivity.ToString());

            // Session values are concatenated into the format text, so {0}, the activity list, is
            // the only placeholder AppendFormat fills.
            return sbSearchXml.ToString();
 
        }


        //Finds the predecessor activities to an activity
        /// <summary>
        /// Method to get the activity predecessors
        /// </summary>
        /// <param name="str_ActivityID"></param>
        /// <param name="nav_ProcessTransition"></param>
        /// <param name="HT_DeletedActivityIDs"></param>
        /// <param name="str_PredecessorActivityIDList"></param>
        private void FindPredecessorsOfActivity(string str_ActivityID, XPathNavigator nav_ProcessTransition, Hashtable HT_DeletedActivityIDs, out string str_PredecessorActivityIDList)
        {
            string strPredecessorActivityIDList = null;
            StringBuilder sbPredecessesorActivityIDList = null;
            XPathNodeIterator xpIterActivityIDNodes = null;
            bool bChildActivityExists = false;
            
            // The out value stays null when no predecessor survives.
            str_PredecessorActivityIDList = null;
            sbPredecessesorActivityIDList = new StringBuilder(100);

            // nav_ProcessTransition is the PROCESS_TRANSITION node. This selects the FROM activity
            // ids of every transition that ends at str_ActivityID.
            xpIterActivityIDNodes = nav_ProcessTransition.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + str_ActivityID + "']/FROMACTIVITY/ACTIVITY/ACTIVITYID");

            if (xpIterActivityIDNodes.Count > 0)
            {
               // True only when every direct predecessor is in HT_DeletedActivityIDs.
               bChildActivityExists = CheckForActivities(xpIterActivityIDNodes, HT_DeletedActivityIDs);
               
               foreach (XPathNavigator navAct in xpIterActivityIDNodes)
                {
                    // Surviving predecessors are collected directly.
                    if (!HT_DeletedActivityIDs.Contains(navAct.Value))
                    {
                        sbPredecessesorActivityIDList.Append(navAct.Value + ",");
                        //Base case
                    }
                    else if (bChildActivityExists)
                    {
                        // Deleted predecessors are looked through only when all direct
                        // predecessors are deleted. With A→X, D→X and B→D, deleting D gives "A"
                        // for X. With only D→X and B→D, deleting D recurses to D and gives "B".
                        FindPredecessorsOfActivity(navAct.Value, nav_ProcessTransition, HT_DeletedActivityIDs, out strPredecessorActivityIDList);
                        if (!string.IsNullOrEmpty(strPredecessorActivityIDList))
                        {
                            // The recursive result is already comma-joined, so it is appended as
                            // one item followed by a comma.
                            sbPredecessesorActivityIDList.Append(strPredecessorActivityIDList + ",");
                        }
                    }
                }
            }

            if (sbPredecessesorActivityIDList.Length > 0)
            {
                str_PredecessorActivityIDList = sbPredecessesorActivityIDList.ToString();
                // Cutting at the last comma removes the trailing separator: "4,7," becomes "4,7".
                str_PredecessorActivityIDList = str_PredecessorActivityIDList.Substring(0, str_PredecessorActivityIDList.LastIndexOf(','));
            }
        }

        
        //Finds the successor activities to an activity
        /// <summary>
        /// Method to get the successive activities
        /// </summary>
        /// <param name="str_ActivityID"></param>
        /// <param name="nav_ProcessTransition"></param>
        /// <param name="HT_DeletedActivityIDs"></param>
        /// <param name="IsParentHasSubFlow"></param>
        /// <param name="SuccessorActivityInfo"></param>
        /// <param name="str_SuccActivitiesIDList"></param>
        private void FindSuccessorsOfActivity(string str_ActivityID, XPathNavigator nav_ProcessTransition, Hashtable HT_DeletedActivityIDs,  bool IsParentHasSubFlow, ref List<ActivityInfo> SuccessorActivityInfo, out string str_SuccActivitiesIDList)
        {
            string strSuccActivitiesIDList = null;
            StringBuilder sbSuccActivitiesIDList = null;
            XPathNodeIterator xpIterActivityIDNodes = null;
            bool bChildActivityExists = false;

            // The out value stays null when no successor survives.
            str_SuccActivitiesIDList = null;
            sbSuccActivitiesIDList = new StringBuilder(100);

            // Mirrors FindPredecessorsOfActivity in the other direction, selecting the TO activity
            // ids of transitions that start at str_ActivityID.
            xpIterActivityIDNodes = nav_ProcessTransition.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + str_ActivityID + "']/TOACTIVITY/ACTIVITY/ACTIVITYID");

            ActivityInfo objActivityInfo = null;

            if (xpIterActivityIDNodes.Count > 0)
            {
                // True only when every direct successor is deleted; only then are deleted
                // successors followed further.
                bChildActivityExists = CheckForActivities(xpIterActivityIDNodes, HT_DeletedActivityIDs);

                foreach (XPathNavigator navAct in xpIterActivityIDNodes)
                {
                    if (!HT_DeletedActivityIDs.Contains(navAct.Value))
                    {
                        sbSuccActivitiesIDList.Append(navAct.Value + ",");
                        // Each surviving successor also becomes an ActivityInfo at position "1".
                        objActivityInfo = new ActivityInfo(navAct.Value, "1");

                        // Successors are added to the shared list only when the process is not a
                        // subflow. Contains uses the list's default equality for ActivityInfo.
                        if ((IsParentHasSubFlow == false) && (!SuccessorActivityInfo.Contains(objActivityInfo)))
                        {
                            SuccessorActivityInfo.Add(objActivityInfo);
                        }
                        //Base case
                    }
                    else if (bChildActivityExists)
                    {
                        // The same SuccessorActivityInfo list is passed down, so successors found
                        // through deleted activities at any depth land in one list.
                        FindSuccessorsOfActivity(navAct.Value, nav_ProcessTransition, HT_DeletedActivityIDs, IsParentHasSubFlow, ref SuccessorActivityInfo, out strSuccActivitiesIDList);
                        if (!string.IsNullOrEmpty(strSuccActivitiesIDList))
                        {
                            sbSuccActivitiesIDList.Append(strSuccActivitiesIDList + ",");
                        }
                    }
                }
            }

            if (sbSuccActivitiesIDList.Length > 0)
            {
                str_SuccActivitiesIDList = sbSuccActivitiesIDList.ToString();
                // Drops the trailing comma, as in the predecessor search.
                str_SuccActivitiesIDList = str_SuccActivitiesIDList.Substring(0, str_SuccActivitiesIDList.LastIndexOf(','));
            }
        }

        /// <summary>
        /// Checks for activities and returns true if all activities are in hashtable else false
        /// </summary>
        /// <param name="iter_ActivityIDNodes">Activity Node Iterator</param>
        /// <param name="HT_DeletedActivityIDs">HashTbale of Deleted Activity IDs</param>
        /// <returns>Returns true if all activies are deleted else false</returns>
        private bool CheckForActivities(XPathNodeIterator iter_ActivityIDNodes, Hashtable HT_DeletedActivityIDs)
        {
            // Returns true when every node's value is in the hashtable, including when the
            // iterator is empty; the callers check Count > 0 first.
            bool bExists;

            foreach (XPathNavigator navAct in iter_ActivityIDNodes)
            {
                if (!HT_DeletedActivityIDs.Contains(navAct.Value))
                {
                    bExists = false;
                    // Stops at the first activity not in the table.
                    return bExists;
                }
            }

            return true;
        }

        /// <summary>
        /// Connects the new transition between the predecessor activities and succ activities
        /// </summary>
        /// <param name="str_PredActivitiesIDList">Input predecessor activity IDs</param>
        /// <param name="str_SuccActivitiesIDList">Input successor activity IDs</param>
        /// <param name="nav_ProcessActivity">Process Activity</param>
        /// <param name="nav_ProcessTransition">Process Transition</param>
        /// <param name="str_NewlyAddedTransitions">Preserved transiton XML</param>
        /// <param name="HT_StartActivitySuccessors">Successors for start activity</param>
        /// <param name="str_NewTransition">New transition</param>
        private void PutTransitionBetween_Pred_Succ(string str_PredActivitiesIDList, string str_SuccActivitiesIDList, XPathNavigator nav_ProcessActivity, XPathNavigator nav_ProcessTransition, string str_NewlyAddedTransitions, ref Hashtable HT_StartActivitySuccessors, out string str_NewTransition)
        {
            int iPredCount;
            int iSuccCount;

            string strPredActID;
            string strPredActName;

            string strSuccActID;
            string strSuccActName;

            string strStartActID = null;

            string[] strarrPredActivities = null;
            string[] strarrSuccActivities = null;
            
            StringBuilder sbNewTransition;

            XPathNavigator navStart;
            XPathNavigator navEnd;
            XPathNavigator navPredGrapInfo;
            XPathNavigator navSuccGrapInfo;
            
            str_NewTransition = null;
            sbNewTransition = new StringBuilder(250);

            // Nothing is joined unless both lists have at least one id; str_NewTransition then
            // stays null.
            if (string.IsNullOrEmpty(str_PredActivitiesIDList) || string.IsNullOrEmpty(str_SuccActivitiesIDList))
            {
                return;
            }

            // The lists are the comma-joined ids produced by FindPredecessorsOfActivity and
            // FindSuccessorsOfActivity.
            strarrPredActivities = str_PredActivitiesIDList.Split(',');
            strarrSuccActivities = str_SuccActivitiesIDList.Split(',');

            iPredCount = strarrPredActivities.Length;
            iSuccCount = strarrSuccActivities.Length;

            // The start activity is matched by the exact text 'True' in STARTACTIVITY; with no
            // match, strStartActID stays null and no predecessor is treated as the start.
            navStart = nav_ProcessActivity.SelectSingleNode("ACTIVITY[STARTACTIVITY='True']");

            if (navStart != null)
            {
                strStartActID = navStart.SelectSingleNode("ACTIVITYID").Value;
            }

            navEnd = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ENDACTIVITY='True']");
            
            if (navEnd != null)
            {
                string strEndActID = navEnd.SelectSingleNode("ACTIVITYID").Value;
            }

            // Every predecessor is paired with every successor. For example, predecessors "5,6"
            // and successors "8,9" give the pairs 5→8, 5→9, 6→8 and 6→9.
            for (int i = 0; i < iPredCount; i++)
            {
                strPredActID = strarrPredActivities[i];
                strPredActName = GetActivityName(strPredActID, nav_ProcessActivity);

                for (int j = 0; j < iSuccCount; j++)
                {
                    strSuccActID = strarrSuccActivities[j];
                    strSuccActName = GetActivityName(strSuccActID, nav_ProcessActivity);

                    // Pairs that begin at the start activity get no transition built here.
                    if (strPredActID != strStartActID)
                    {
                        // A pair is skipped when the process already has that transition or
                        // str_NewlyAddedTransitions already holds it.
                        if (!TransitionExists(strPredActID, strSuccActID, nav_ProcessTransition, str_NewlyAddedTransitions))
                        {
                            // These lookups insert the ids without quotes, so ACTIVITYID is
                            // compared as a number. The two GRAPHICSINFO nodes feed the geometry
                            // of the new transition.
                            navPredGrapInfo = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID=" + strPredActID + "]/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");
                            navSuccGrapInfo = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID=" + strSuccActID + "]/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");

                            // FROMACTIVITY and TOACTIVITY hold the bare ids, the flat form that
                            // TransitionExists searches in str_NewlyAddedTransitions. Names pass
                            // through GetActivityName's special-character handling before being
                            // placed in TRANSITIONNAME.
                            sbNewTransition.Append(@"<TRANSITION>
                                                    <TRANSITIONNAME>From " + strPredActName + " To " + strSuccActName + @"</TRANSITIONNAME>
                                                    <FROMACTIVITY TYPE='RELATION'>" + strPredActID + @"</FROMACTIVITY>
                                                    <TOACTIVITY TYPE='RELATION'>" + strSuccActID + @"</TOACTIVITY><GRAPHICSINFO>" +  GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(navPredGrapInfo, navSuccGrapInfo) + @"</GRAPHICSINFO>
                                                 </TRANSITION>");
                        }
                    }
                    else
                    {
                        if (!HT_StartActivitySuccessors.Contains(strSuccActID))
                        {
                            // The successor is recorded with the start activity's id as its value.
                            // Only the first record for a successor is kept, and the table stays
                            // with the caller through the ref argument.
                            HT_StartActivitySuccessors.Add(strSuccActID, strStartActID);
                        }
                    }
                }
            }


            // The out value stays null when every pair was skipped.
            if (sbNewTransition.Length > 0)
            {
                str_NewTransition = sbNewTransition.ToString();
            }
        }

        /// <summary>
        /// Retrieves the activity name given the activity ID
        /// </summary>
        /// <param name="ActivityID">Activity ID</param>
        /// <param name="nav_Process_ActivityNode">Process_Activity Node</param>
        /// <returns></returns>
        private string GetActivityName(string ActivityID, XPathNavigator nav_Process_ActivityNode)
        {
            string strActivityName = null;
            XPathNavigator navActivity = null;

            // The id is compared as quoted text here, unlike the numeric lookups in
            // PutTransitionBetween_Pred_Succ.
            navActivity = nav_Process_ActivityNode.SelectSingleNode("ACTIVITY[ACTIVITYID/text() = '" + ActivityID + "']");

            if (navActivity != null)
            {
                strActivityName = navActivity.SelectSingleNode("ACTIVITYNAME").Value;
            }

            // When no activity matches, null is passed on to TrimAndReplaceSpecialChars.
            return ALSpecialCharHandling.TrimAndReplaceSpecialChars(strActivityName);
        }

        /// <summary>
        /// Determines if there is already a transition from one activity to an other
        /// </summary>
        /// <param name="PredecessorActivityID">Predecessor Activity ID</param>
        /// <param name="SuccessorActivityID">Successor Activity ID</param>
        /// <param name="nav_Process_TransitionNode">Process Transaction Node</param>
        /// <param name="str_NewlyAddedTransitions"></param>
        /// <returns>Returns true if transition exists else false </returns>
        private bool TransitionExists(string PredecessorActivityID, string SuccessorActivityID, XPathNavigator nav_Process_TransitionNode, string str_NewlyAddedTransitions)
        {
            XPathNavigator navTransition = null;
            XPathDocument xpDocNew = null;

            // Existing process transitions use the nested FROMACTIVITY/ACTIVITY/ACTIVITYID form.
            navTransition = nav_Process_TransitionNode.SelectSingleNode("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID = '" + PredecessorActivityID + "' and TOACTIVITY/ACTIVITY/ACTIVITYID = '" + SuccessorActivityID + "']");

            // A matching transition counts only if it has child nodes.
            if (navTransition != null && navTransition.HasChildren == true)
            {
                return true;
            }
            else
            {
                // The pending transitions are a run of TRANSITION fragments with no single root.
                if (!(string.IsNullOrEmpty(str_NewlyAddedTransitions)))
                {
                    // Wrapping the fragments in PROCESS_TRANSITION makes them parse as one
                    // document. Reassigning the parameter does not change the caller's string.
                    str_NewlyAddedTransitions = "<PROCESS_TRANSITION>" + str_NewlyAddedTransitions + "</PROCESS_TRANSITION>";

                    xpDocNew = new XPathDocument(new StringReader(str_NewlyAddedTransitions));
                    
                    XPathNavigator navNew = xpDocNew.CreateNavigator();

                    // Pending transitions use the flat form, where FROMACTIVITY and TOACTIVITY
                    // hold the ids directly, as built by PutTransitionBetween_Pred_Succ.
                    navTransition = navNew.SelectSingleNode("PROCESS_TRANSITION/TRANSITION[FROMACTIVITY = '" + PredecessorActivityID + "' and TOACTIVITY = '" + SuccessorActivityID + "']");

                    if (navTransition != null)
                    {
                        // As with existing transitions, a match must have child nodes to count.
                        if (navTransition.HasChildren == true)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Reached when the pair is not in the process and there are no pending
                    // transitions to search.
                    return false;
                }
            }

        }

    }//End of Class ProcessManagerClass

}//End of NameSpace   
