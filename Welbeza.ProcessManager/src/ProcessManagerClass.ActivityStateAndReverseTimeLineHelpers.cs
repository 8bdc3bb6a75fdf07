#region Using
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines;
#endregion

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// The activity state machine (ChangeActivityState, ModifyAcvityState) and the reverse
    /// timeline helpers (3-argument GetStartDate, GetProcessStartDate, CalculateReverseTimeLine_Edit)
    /// that the pieces call.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region ChangeActivityState
        /// <summary>
        /// Changes the state of one activity, the activity counterpart of ChangeProcessState.
        /// Allowed moves: New/Draft to Active, Submission In Progress or Cancelled; Submission In
        /// Progress to Active or Cancelled; Active to Completed, Cancelled or OnHold; OnHold to
        /// Active or Cancelled. Any other move is refused with ACTIVITY_MODIFICATION_FAILED. A
        /// start or end activity, a service task (its web service is invoked) and an activity
        /// with an automatic finish mode complete as soon as they become Active. The change is
        /// written through ModifyAcvityState and posted to the process queue, whose
        /// ActivityStatusChanged handler moves the flow on. Returns null on success, else
        /// error collection XML.
        /// </summary>
        public string ChangeActivityState(UInt64 ActivityID, string ActivityStatus, bool Check_IsSubmissionValid, bool TransferData)
        {
            string str_RetXML = null;
            string str_SearchXML = null;
            string str_OutputXML = null;
            string str_CurrentStatus = null;
            string str_ReportedStatus = null;
            string str_ProcessID = null;
            string str_SolutionName = null;
            string str_PackageDefID = string.Empty;
            string str_ProcessDefID = string.Empty;
            string str_ActivityDefID = string.Empty;
            string str_TaskType = null;
            string str_SubProcessID = null;
            string str_SubProcessStatus = null;
            bool bln_CompletesAtOnce = false;
            XPathNavigator XpNav_Activity = null;
            XPathNavigator XpNav_Temp = null;
            OMInterface objOM = null;
            StringDictionary sd_Parameters = null;
            ALEngineError objEngineError = null;

            try
            {
                str_SearchXML = "<SEARCH><TARGETOBJECT>ACTIVITY</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>"
                    + "<TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>ACTIVITYID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + ActivityID.ToString()
                    + "</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><FILTERID>1</FILTERID></FILTER></FILTERLIST>"
                    + "<RELATIONSHIP NAME='ACTIVITY_INFORMATION'></RELATIONSHIP>"
                    + "<RELATIONSHIP NAME='SUBFLOWACTIVITY'></RELATIONSHIP>"
                    + "<RELATIONSHIP NAME='PROCESS_ACTIVITY'><RELATIONSHIP NAME='PROCESS_INFORMATION'></RELATIONSHIP></RELATIONSHIP>"
                    + "</TARGETENTITY></SEARCH>";

                objOM = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                str_RetXML = objOM.GetHierarchialData(str_SearchXML, ref str_OutputXML);
                if (str_RetXML != null)
                {
                    sd_Parameters = new StringDictionary();
                    sd_Parameters.Add("ACTIVITYID", ActivityID.ToString());
                    sd_Parameters.Add("MOREINFO", "Error while reading the activity.");
                    objEngineError = new ALEngineError();
                    objEngineError.AppendError("ACTIVITY_READ_FAILED", this.GetType().ToString(), "ChangeActivityState()", null, sd_Parameters, null, str_RetXML);
                    return objEngineError.ErrorCollectionXML;
                }

                XpNav_Activity = new XPathDocument(new StringReader(str_OutputXML)).CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
                if (XpNav_Activity == null)
                {
                    sd_Parameters = new StringDictionary();
                    sd_Parameters.Add("ACTIVITYID", ActivityID.ToString());
                    sd_Parameters.Add("MOREINFO", "Activity does not exist.");
                    objEngineError = new ALEngineError();
                    objEngineError.AppendError("ACTIVITY_READ_FAILED", this.GetType().ToString(), "ChangeActivityState()", null, sd_Parameters, null, null);
                    return objEngineError.ErrorCollectionXML;
                }

                XpNav_Temp = XpNav_Activity.SelectSingleNode("STATUS");
                str_CurrentStatus = (XpNav_Temp == null || XpNav_Temp.Value == "") ? "New" : XpNav_Temp.Value;
                XpNav_Temp = XpNav_Activity.SelectSingleNode("TASKTYPE");
                str_TaskType = XpNav_Temp == null ? string.Empty : XpNav_Temp.Value;
                XpNav_Temp = XpNav_Activity.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
                if (XpNav_Temp != null)
                {
                    str_ProcessID = XpNav_Temp.SelectSingleNode("WORKFLOWPROCESSID").Value;
                    if (XpNav_Temp.SelectSingleNode("SOLUTIONNAME") != null)
                        str_SolutionName = XpNav_Temp.SelectSingleNode("SOLUTIONNAME").Value;
                }
                XpNav_Temp = XpNav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                if (XpNav_Temp != null)
                {
                    if (XpNav_Temp.SelectSingleNode("PACKAGEDEFINITIONID") != null)
                        str_PackageDefID = XpNav_Temp.SelectSingleNode("PACKAGEDEFINITIONID").Value;
                    if (XpNav_Temp.SelectSingleNode("PROCESSDEFINITIONID") != null)
                        str_ProcessDefID = XpNav_Temp.SelectSingleNode("PROCESSDEFINITIONID").Value;
                    if (XpNav_Temp.SelectSingleNode("ACTIVITYDEFINITIONID") != null)
                        str_ActivityDefID = XpNav_Temp.SelectSingleNode("ACTIVITYDEFINITIONID").Value;
                }

                #region Check the move
                if (!IsActivityStatusChangeAllowed(str_CurrentStatus, ActivityStatus))
                {
                    sd_Parameters = new StringDictionary();
                    sd_Parameters.Add("ACTIVITYID", ActivityID.ToString());
                    sd_Parameters.Add("PREVIOUS_STATUS", str_CurrentStatus);
                    sd_Parameters.Add("NEW_STATUS", ActivityStatus);
                    sd_Parameters.Add("MOREINFO", "Activity cannot move from " + str_CurrentStatus + " to " + ActivityStatus + ".");
                    objEngineError = new ALEngineError();
                    objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeActivityState()", null, sd_Parameters, null, null);
                    return objEngineError.ErrorCollectionXML;
                }

                // A subflow activity is submitted only when the transition conditions on its
                // sub-process hold.
                if (Check_IsSubmissionValid && ActivityStatus.ToUpper() == "SUBMISSION IN PROGRESS"
                    && CheckWhetherSubflowActivity(XpNav_Activity, out str_SubProcessID, out str_SubProcessStatus)
                    && !IsSubmitValid(str_SubProcessID))
                {
                    sd_Parameters = new StringDictionary();
                    sd_Parameters.Add("ACTIVITYID", ActivityID.ToString());
                    sd_Parameters.Add("SUBFLOWPROCESSID", str_SubProcessID);
                    sd_Parameters.Add("MOREINFO", "Submission is not valid.");
                    objEngineError = new ALEngineError();
                    objEngineError.AppendError("ACTIVITY_SUBMISSION_INVALID", this.GetType().ToString(), "ChangeActivityState()", null, sd_Parameters, null, null);
                    return objEngineError.ErrorCollectionXML;
                }
                #endregion

                #region Service task
                // A service task does its work, its web-service call, when it is started.
                if (ActivityStatus.ToUpper() == "ACTIVE" && str_TaskType.ToUpper() == "TASKSERVICE")
                {
                    str_RetXML = invoke_WebServiceActivity(XpNav_Activity);
                    if (!string.IsNullOrEmpty(str_RetXML))
                    {
                        sd_Parameters = new StringDictionary();
                        sd_Parameters.Add("ACTIVITYID", ActivityID.ToString());
                        sd_Parameters.Add("MOREINFO", "Error while invoking the web service of the activity.");
                        objEngineError = new ALEngineError();
                        objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeActivityState()", null, sd_Parameters, null, str_RetXML);
                        return objEngineError.ErrorCollectionXML;
                    }
                }
                #endregion

                bln_CompletesAtOnce = ActivityStatus.ToUpper() == "ACTIVE"
                    && (CheckStarActivity(XpNav_Activity) || CheckEndActivity(XpNav_Activity) || str_TaskType.ToUpper() == "TASKSERVICE" || CheckActivityFinishMode(XpNav_Activity));

                str_RetXML = ModifyAcvityState(XpNav_Activity, bln_CompletesAtOnce ? "Completed" : ActivityStatus, str_CurrentStatus, bln_CompletesAtOnce, TransferData);
                if (str_RetXML != null)
                {
                    sd_Parameters = new StringDictionary();
                    sd_Parameters.Add("ACTIVITYID", ActivityID.ToString());
                    sd_Parameters.Add("PREVIOUS_STATUS", str_CurrentStatus);
                    sd_Parameters.Add("NEW_STATUS", ActivityStatus);
                    sd_Parameters.Add("MOREINFO", "Error while modifying activity status.");
                    objEngineError = new ALEngineError();
                    objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeActivityState()", null, sd_Parameters, null, str_RetXML);
                    return objEngineError.ErrorCollectionXML;
                }

                // An activity that completes at once is reported as Active to Completed, so the
                // queue handler moves the flow on to its successors.
                str_ReportedStatus = bln_CompletesAtOnce ? "Completed" : ActivityStatus;
                str_RetXML = AddMessageToProcessQ(ActivityID.ToString(), "ACTIVITY", bln_CompletesAtOnce ? "Active" : str_CurrentStatus, str_ReportedStatus,
                    str_PackageDefID, str_ProcessDefID, str_ActivityDefID, str_SolutionName);
                if (!string.IsNullOrEmpty(str_RetXML))
                {
                    sd_Parameters = new StringDictionary();
                    sd_Parameters.Add("ACTIVITYID", ActivityID.ToString());
                    sd_Parameters.Add("PREVIOUS_STATUS", str_CurrentStatus);
                    sd_Parameters.Add("NEW_STATUS", str_ReportedStatus);
                    sd_Parameters.Add("MOREINFO", "Error while adding message to processQ.");
                    objEngineError = new ALEngineError();
                    objEngineError.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeActivityState()", null, sd_Parameters, null, str_RetXML);
                    str_RetXML = objEngineError.ErrorCollectionXML;
                    AppendLog(PrepareErrorXML(ActivityID.ToString(), "ACTIVITY", null, str_RetXML));
                    return str_RetXML;
                }
                return null;
            }
            catch (Exception exc)
            {
                sd_Parameters = new StringDictionary();
                sd_Parameters.Add("ACTIVITYID", ActivityID.ToString());
                sd_Parameters.Add("NEW_STATUS", ActivityStatus);
                objEngineError = new ALEngineError();
                objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeActivityState()", null, sd_Parameters, exc, null);
                str_RetXML = objEngineError.ErrorCollectionXML;
                ExceptionTracing.LogError(this.TenantName, str_RetXML);
                return str_RetXML;
            }
        }

        /// <summary>The moves ChangeActivityState allows (statuses compared case-insensitively).</summary>
        private bool IsActivityStatusChangeAllowed(string PrevStatus, string NewStatus)
        {
            switch (PrevStatus.ToUpper())
            {
                case "NEW":
                case "DRAFT":
                    return NewStatus.ToUpper() == "ACTIVE" || NewStatus.ToUpper() == "SUBMISSION IN PROGRESS" || NewStatus.ToUpper() == "CANCELLED";
                case "SUBMISSION IN PROGRESS":
                    return NewStatus.ToUpper() == "ACTIVE" || NewStatus.ToUpper() == "CANCELLED";
                case "ACTIVE":
                    return NewStatus.ToUpper() == "COMPLETED" || NewStatus.ToUpper() == "CANCELLED" || NewStatus.ToUpper() == "ONHOLD";
                case "ONHOLD":
                    return NewStatus.ToUpper() == "ACTIVE" || NewStatus.ToUpper() == "CANCELLED";
                default:
                    return false;
            }
        }
        #endregion

        #region ModifyAcvityState
        /// <summary>
        /// Writes an activity's new status with one UPDATEDATA call (TRANSACTION TRUE), the
        /// activity counterpart of ModifyProcessState. Active and Submission In Progress set the
        /// actual start date, unless the activity resumes from OnHold; Completed and Cancelled set
        /// the actual end date, and the activity information gets its duration as completed
        /// duration and 100 percent done. With SetStartDate a completing activity also gets the
        /// actual start date (it starts and completes at once). ActivityNavigator is the ACTIVITY
        /// element (ACTIVITYID, ACTIVITY_INFORMATION/ACTIVITYINFORMATION). Returns null on
        /// success, else error collection XML.
        /// </summary>
        private string ModifyAcvityState(XPathNavigator ActivityNavigator, string ActivityStatus, string PrevStatus, bool SetStartDate, bool TransferData)
        {
            string str_RetXML = null;
            string str_InputXML = null;
            string str_ActivityID = null;
            string str_Now = null;
            XPathNavigator XpNav_Info = null;
            StringBuilder sb_Activity = null;
            OperationQueue objQueue = null;
            Operation objOperation = null;
            OMInterface objOM = null;
            StringDictionary sd_Parameters = null;
            ALEngineError objEngineError = null;

            str_ActivityID = ActivityNavigator.SelectSingleNode("ACTIVITYID").Value;
            str_Now = "<DAY>" + DateTime.Now.Day + "</DAY><MONTH>" + DateTime.Now.Month + "</MONTH><YEAR>" + DateTime.Now.Year
                + "</YEAR><HOUR>" + DateTime.Now.Hour + "</HOUR><MINUTE>" + DateTime.Now.Minute + "</MINUTE><SECOND>" + DateTime.Now.Second + "</SECOND>";

            sb_Activity = new StringBuilder(500);
            sb_Activity.Append("<ACTIVITY MODIFIED='TRUE'><ACTIVITYID>" + str_ActivityID + "</ACTIVITYID>");
            sb_Activity.Append("<STATUS>" + ActivityStatus + "</STATUS>");

            if (ActivityStatus.ToUpper() == "ACTIVE" || ActivityStatus.ToUpper() == "SUBMISSION IN PROGRESS")
            {
                if (PrevStatus.ToUpper() != "ONHOLD")
                    sb_Activity.Append("<ACTUALSTARTDATE>" + str_Now + "</ACTUALSTARTDATE>");
            }
            else if (ActivityStatus.ToUpper() == "COMPLETED" || ActivityStatus.ToUpper() == "CANCELLED")
            {
                if (SetStartDate)
                    sb_Activity.Append("<ACTUALSTARTDATE>" + str_Now + "</ACTUALSTARTDATE>");
                sb_Activity.Append("<ACTUALENDDATE>" + str_Now + "</ACTUALENDDATE>");

                XpNav_Info = ActivityNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                if (XpNav_Info != null && XpNav_Info.SelectSingleNode("ACTIVITYINFORMATIONID") != null)
                {
                    sb_Activity.Append("<ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>"
                        + XpNav_Info.SelectSingleNode("ACTIVITYINFORMATIONID").Value + "</ACTIVITYINFORMATIONID>");
                    if (XpNav_Info.SelectSingleNode("DURATION") != null)
                        sb_Activity.Append("<COMPLETEDDURATION>" + XpNav_Info.SelectSingleNode("DURATION").Value + "</COMPLETEDDURATION>");
                    sb_Activity.Append("<PERCENTDONE>100</PERCENTDONE></ACTIVITYINFORMATION></ACTIVITY_INFORMATION>");
                }
            }
            sb_Activity.Append("</ACTIVITY>");

            objQueue = new OperationQueue(true);
            objOperation = new Operation("ENTITY", "UPDATEDATA");
            objOperation.AddParameter("INPUTXML", sb_Activity.ToString());
            objQueue.AddOperation(objOperation);
            str_InputXML = objQueue.Xml;

            objOM = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            str_RetXML = objOM.Execute(ref str_InputXML);
            if (str_RetXML != null)
            {
                sd_Parameters = new StringDictionary();
                sd_Parameters.Add("ACTIVITYID", str_ActivityID);
                sd_Parameters.Add("PREVIOUS_STATUS", PrevStatus);
                sd_Parameters.Add("NEW_STATUS", ActivityStatus);
                sd_Parameters.Add("INPUTXML", str_InputXML);
                sd_Parameters.Add("MOREINFO", "Error in OM Execute, while modifying activity state");
                objEngineError = new ALEngineError();
                objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ModifyAcvityState()", null, sd_Parameters, null, str_RetXML);
                return objEngineError.ErrorCollectionXML;
            }
            return null;
        }
        #endregion

        #region Reverse timeline helpers
        /// <summary>
        /// The start date that lies Duration working days before DueDate, the reverse of
        /// GetDueDate: the due day itself counts as the last day, so "1" (or less) gives DueDate,
        /// and every further day steps back one calendar day, counting only working days of the
        /// tenant's DATECALCULATION/WORKINGDAYS ("5": Monday to Friday, "6": Monday to Saturday,
        /// other: every day). A failure is logged and StartDate comes back as default(DateTime).
        /// </summary>
        public void GetStartDate(string Duration, DateTime DueDate, out DateTime StartDate)
        {
            string str_WorkingDays = null;
            double dbl_KeepSubtractingDays = 0;
            DateTime dt_StartTemp;
            ALError objALError = null;

            try
            {
                GetWorkingDays(out str_WorkingDays);

                if (Convert.ToDouble(Duration) > 0)
                {
                    dbl_KeepSubtractingDays = Math.Ceiling(Convert.ToDouble(Duration)) - 1;
                }

                dt_StartTemp = DueDate;
                while (dbl_KeepSubtractingDays > 0)
                {
                    dt_StartTemp = dt_StartTemp.AddDays(-1);
                    if (str_WorkingDays == "5")
                    {
                        if (dt_StartTemp.DayOfWeek != DayOfWeek.Saturday && dt_StartTemp.DayOfWeek != DayOfWeek.Sunday)
                            dbl_KeepSubtractingDays--;
                    }
                    else if (str_WorkingDays == "6")
                    {
                        if (dt_StartTemp.DayOfWeek != DayOfWeek.Sunday)
                            dbl_KeepSubtractingDays--;
                    }
                    else
                    {
                        dbl_KeepSubtractingDays--;
                    }
                }
                StartDate = dt_StartTemp;
            }
            catch (Exception exp)
            {
                objALError = new ALError(ErrorCodes.ALERR_PMGR_DUEDATE_CALCULATION_FAILED, "Exception while getting start date.", ErrorObjectType.Activity, "Entity", ErrorType.Error, exp,
                    "Due Date = " + DueDate.ToString() + " Duration = " + Duration);
                ExceptionTracing.LogError(this.TenantName, objALError.Serialize());
                StartDate = new DateTime();
            }
        }

        /// <summary>
        /// The process start of a reverse timeline: the earliest of the start dates recorded for
        /// the visited activities (values are date strings); DateTime.MaxValue when none.
        /// </summary>
        private DateTime GetProcessStartDate(Hashtable VisitedVertices)
        {
            DateTime dt_MinDate = DateTime.MaxValue;
            DateTime dt_Date;

            foreach (DictionaryEntry objEntry in VisitedVertices)
            {
                dt_Date = Convert.ToDateTime(objEntry.Value);
                if (dt_Date < dt_MinDate)
                    dt_MinDate = dt_Date;
            }
            return dt_MinDate;
        }

        /// <summary>
        /// Reverse timeline of an existing process: the same walk back from ProcessDueDate as for
        /// a new one (CalculateReverseTimeLine_Create), run on a copy of InputXML, whose dated
        /// form comes back in UpdatedDateXML (null on failure). Returns null on success, else the
        /// error XML of the walk.
        /// </summary>
        private string CalculateReverseTimeLine_Edit(string InputXML, DateTime ProcessDueDate, out string UpdatedDateXML, out double d_ProcessDuration, out DateTime ProcessStartDate)
        {
            string str_ProcessXML = InputXML;
            string str_Result = null;
            int int_ProcessOffset = 0;

            str_Result = CalculateReverseTimeLine_Create(ref str_ProcessXML, ProcessDueDate, out d_ProcessDuration, out ProcessStartDate, out int_ProcessOffset);
            UpdatedDateXML = string.IsNullOrEmpty(str_Result) ? str_ProcessXML : null;
            return str_Result;
        }
        #endregion
    }
}
