/*
 * Builds the XML for one new workflow activity instance as an ACTIVITY element. Values come from
 * the activity's definition node and an optional input node, where the input overrides the
 * definition field by field, and fixed defaults such as "None", "New" and "False" apply when
 * neither has a value. The input is first checked with ValidateActivity. The start date comes from
 * the input, from the parent process read through GetProcess, or from today; the due date comes
 * from a DURATION value or a default step duration. Helper methods then supply activity
 * information, transition restrictions, a created subflow process, and web-service or performer
 * details in a fixed order, followed by contributor, response and relation nodes copied from the
 * input and facets taken from the definition; an error from any checked helper stops the build,
 * returns that error XML and leaves OutPutXML null, and a second method wraps an activity response
 * with an activity ID and passes it to UpdateActivity.
 */
#region DLL import Directives

using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Security;
using log4net;
using System.IO ; 
using System.Messaging;
using System.Web.Services ;
#endregion

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Code For Changing Header To Meet New Project Standard
        /// <summary>
        /// Prepares the activity instance XML.
        /// </summary>
        /// <param name="PackageDefID">The package def ID.</param>
        /// <param name="ProcessDefID">The process def ID.</param>
        /// <param name="ActivityDefID">The activity def ID.</param>
        /// <param name="ActivityDefNode">The activity def node.</param>
        /// <param name="InputXMLRootNode">The input XML root node.</param>
        /// <param name="str_SolutionName">The solution name of the process.</param>
        /// <param name="OutPutXML">The out put XML.</param>
        /// <param name="ParentID">The parent ID of the process.</param>
        /// <param name="IsActivityCreated">The flag that indicates whether the activity is created.</param>
        /// <param name="IsStartOrEndActivity">The IS START or end activity.</param>
        /// <returns>The error XML, or null when the activity XML is prepared.</returns>
        #endregion


        private string PrepareActivityInstanceXML(string PackageDefID, string ProcessDefID, string ActivityDefID,
            XPathNavigator ActivityDefNode, XPathNavigator InputXMLRootNode, string str_SolutionName, out string OutPutXML,
            string ParentID, ref bool IsActivityCreated, ref bool IsStartOrEndActivity)
        {
            // nav_Node is a scratch navigator reused for every single-node lookup below. Each
            // block reassigns it with SelectSingleNode before reading it, so a value left from one
            // field never leaks into the next.
            XPathNavigator nav_Node = null;
            XPathNavigator nav_Node_SubFlow = null;
            XPathNavigator nav_WorkItem = null;
            XPathNavigator nav_WSDLNames = null;
            XPathNodeIterator nav_Iterator = null;

            // Every path that does not return early calls GetStartDate and then GetDueDate with
            // these as out arguments, which is what lets the STARTDATE and DUEDATE blocks read
            // them.
            DateTime dat_StartDate, dat_DueDate;

            string str_IMPLEMENTATIONTYPE = null;
            string str_ACTIVITYTYPE = null;
            string str_TaskType = null;
            string str_StartActivity = null;
            string str_EndActivity = null;
            string str_xmlResultANDError = null;
            string str_xmlActivityInformation = null;
            string str_xmlTransitionRestrictions = null;
            string str_xmlWebServiceInfo = null;
            string strWebServiceInfo = null;
            string str_SubFlowInformation = null;
            string str_SubFlowSolutionName = null;
            string str_xmlActivityPerformerInformation = null;
            string strWsdl = null;
            string str_xmlReturn = null;
            string strWebServiceInformation = null;
            string strOutput = null;

            XPathDocument xPathDoc_InputXML = null;
            StringReader strRdr_InputXML = null;

            // Passed by ref first to GetActivityInformation and then to GetTransitionRestriction,
            // so the second helper sees whatever value the first one leaves in it; nothing else in
            // this method reads it.
            bool bln_ActivityInformationFlag = false;
            // Starts as true so that, when the input has no children, the facet branch near the
            // end (guarded only by this flag) still adds the definition's facets.
            bool isProperActivityInformation = true;


            StringBuilder sb_StartDate1 = null;
            StringBuilder sb_StartDate2 = null;
            StringBuilder sb_InnerActivityStartDate = null;
            bool bln_InputXMLRootNodeHasChildren = false;
            StringReader strRdr_Activity = null;
            XPathDocument xPathDoc_Activity = null;
            XPathNavigator nav_ProcessStartDate = null;
            XPathNavigator nav_PerformerInfo = null;
            XPathNavigator nav_PrimaryContributor = null;
            XPathNavigator nav_ActivityResponse = null;

            // These hold the three numeric parts read from a STARTDATE node before they are
            // combined into a DateTime.
            int i_day = 0;
            int i_month = 0;
            int i_year = 0;

            string strPerformerRelation = null;

            StringBuilder sbFacets = new StringBuilder();
            sb_StartDate1 = new StringBuilder();
            sb_StartDate2 = new StringBuilder();
            sb_InnerActivityStartDate = new StringBuilder();

            // The input is consulted only when it is non-null and has child nodes; otherwise every
            // value comes from ActivityDefNode or a default. ActivityDefNode is dereferenced on
            // every path, so it must not be null.
            if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
            {
                bln_InputXMLRootNodeHasChildren = true;
                //Validate IMPLEMENTATIONTYPE....
                nav_Node = ActivityDefNode.SelectSingleNode("ACTIVITYTYPE");
                // An absent or empty ACTIVITYTYPE in the definition counts as "NONE". The
                // comparison below upper-cases the value, so "None", "none" and "NONE" all behave
                // alike.
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    str_ACTIVITYTYPE = nav_Node.Value;
                    nav_Node = null;
                }
                else
                {
                    str_ACTIVITYTYPE = "NONE";
                }
                if (str_ACTIVITYTYPE.ToUpper() != "NONE")
                {
                    // This early read of the implementation type from the definition only gives
                    // ValidateActivity a type to check the input against. The value written to the
                    // output is read again further down, where the input may override it.
                    nav_Node = ActivityDefNode.SelectSingleNode("IMPLEMENTATIONTYPE");
                    if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                    {
                        str_IMPLEMENTATIONTYPE = nav_Node.Value;
                        nav_Node = null;
                    }
                    else
                    {
                        // An activity type other than NONE whose definition has no
                        // IMPLEMENTATIONTYPE is validated as "None".
                        str_IMPLEMENTATIONTYPE = "None";
                    }
                }
                else
                {
                    str_IMPLEMENTATIONTYPE = "None";
                }
                //Validate tha Node...
                isProperActivityInformation = ValidateActivity(InputXMLRootNode, str_IMPLEMENTATIONTYPE);
                // A validation failure ends the method at once. OutPutXML is null and the
                // serialized ALError, which carries the rejected input XML as a Business error, is
                // returned, so no partial ACTIVITY element is produced.
                if (!isProperActivityInformation)
                {
                    ALError objALError = new ALError(ErrorCodes.InvalidActivityInformationForTheType, "Activity details from InputXML are not valid.",
ErrorObjectType.Activity, "Entity", ErrorType.Business, null, InputXMLRootNode.OuterXml);
                    str_xmlResultANDError = objALError.Serialize();
                    OutPutXML = null;
                    return str_xmlResultANDError;
                }

            }
            else
            {
                // Without input children, every field below takes its definition branch, and
                // ACTIVITYID is always freshly generated.
                bln_InputXMLRootNodeHasChildren = false;
            }

            // sb_StartDate1 accumulates the whole ACTIVITY element. Each following block appends
            // its child elements in turn and the element is closed only after the last facet, so
            // the order of children in the output follows the order of the blocks in this method.
            sb_StartDate1.AppendFormat("<ACTIVITY>");
            //Activity ID
            //If user does provide the information in the InputXML, use it otherwise generate the unique ID
            if (bln_InputXMLRootNodeHasChildren)
            {
                // A failed validation has already returned above, so this test passes whenever the
                // input has children.
                if (isProperActivityInformation == true)
                {
                    nav_Node = InputXMLRootNode.SelectSingleNode("ACTIVITYID");
                    if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                    {
                        // Caller-supplied IDs go through SecurityElement.Escape, which replaces <,
                        // >, &, quotes and apostrophes with entities; "A&B" becomes "A&amp;B" and
                        // cannot break the markup.
                        sb_StartDate1.AppendFormat("<ACTIVITYID>{0}</ACTIVITYID>", SecurityElement.Escape(nav_Node.Value));
                        nav_Node = null;
                    }
                    else
                    {
                        // An empty or missing ACTIVITYID in the input is treated like having no
                        // input: a new ID from GetUniqueId is written without escaping.
                        sb_StartDate1.AppendFormat("<ACTIVITYID>{0}</ACTIVITYID>", GetUniqueId());
                    }
                }
            }
            else
            {
                sb_StartDate1.AppendFormat("<ACTIVITYID>{0}</ACTIVITYID>", GetUniqueId());
            }

            //Activity Name- IF the user gives the Activity Name in the XML Instance , use that otherwise go with name given in Definition.
            //if Activity Name is also not there then " None" will be Activity Name.
            if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
            {
                // The name falls back in three steps: input ACTIVITYNAME, then definition
                // ACTIVITYNAME, then the literal "None". An empty element at either level counts
                // as missing. Names go through ALCommon.TrimAndReplaceSpecialChars rather than
                // SecurityElement.Escape.
                nav_Node = InputXMLRootNode.SelectSingleNode("ACTIVITYNAME");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(nav_Node.Value));
                    nav_Node = null;
                }
                else
                {
                    nav_Node = ActivityDefNode.SelectSingleNode("ACTIVITYNAME");
                    if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                    {
                        sb_StartDate1.AppendFormat("<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(nav_Node.Value));
                        nav_Node = null;
                    }
                    else
                    {
                        sb_StartDate1.AppendFormat("<ACTIVITYNAME>None</ACTIVITYNAME>");
                    }
                }
            }
            else
            {
                nav_Node = ActivityDefNode.SelectSingleNode("ACTIVITYNAME");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(nav_Node.Value));
                    nav_Node = null;
                }
                else
                {
                    sb_StartDate1.AppendFormat("<ACTIVITYNAME>None</ACTIVITYNAME>");
                }
            }

            if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
            {
                // DESCRIPTION uses the same input, then definition, then "None" fallback as the
                // name.
                nav_Node = InputXMLRootNode.SelectSingleNode("DESCRIPTION");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(nav_Node.Value));
                    nav_Node = null;
                }
                else
                {
                    nav_Node = ActivityDefNode.SelectSingleNode("DESCRIPTION");
                    if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                    {
                        sb_StartDate1.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(nav_Node.Value));
                        nav_Node = null;
                    }
                    else
                    {
                        sb_StartDate1.AppendFormat("<DESCRIPTION>None</DESCRIPTION>");
                    }
                }
            }
            else
            {
                nav_Node = ActivityDefNode.SelectSingleNode("DESCRIPTION");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(nav_Node.Value));
                    nav_Node = null;
                }
                else
                {
                    sb_StartDate1.AppendFormat("<DESCRIPTION>None</DESCRIPTION>");
                }
            }

            if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
            {
                // STATUS is taken only from the input and never from the definition. A missing or
                // empty input value, or no input at all, yields "New".
                nav_Node = InputXMLRootNode.SelectSingleNode("STATUS");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<STATUS>{0}</STATUS>", SecurityElement.Escape(nav_Node.Value));
                    nav_Node = null;
                }
                else
                {
                    sb_StartDate1.AppendFormat("<STATUS>New</STATUS>");
                }
            }
            else
            {
                sb_StartDate1.AppendFormat("<STATUS>New</STATUS>");
            }
            //For STARTACTIVITY
            if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
            {
                // STARTACTIVITY falls back from input to definition to "False". Whichever value is
                // written is also kept in str_StartActivity, which later picks the due-date rule
                // and is passed to GetActivityInformation.
                nav_Node = InputXMLRootNode.SelectSingleNode("STARTACTIVITY");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<STARTACTIVITY>{0}</STARTACTIVITY>", SecurityElement.Escape(nav_Node.Value));
                    str_StartActivity = nav_Node.Value;
                    // Only the spelling TRUE matters, in any letter case: "true" and "True" set
                    // the flag, while "1" or "yes" are written as given but leave
                    // IsStartOrEndActivity unchanged.
                    if (str_StartActivity.ToUpper() == "TRUE")
                    {
                        // This method only ever sets IsStartOrEndActivity to true and never clears
                        // it. A caller that passes true gets true back whatever the activity, and
                        // the web-service and performer branch further down is then skipped.
                        IsStartOrEndActivity = true;
                    }
                    nav_Node = null;
                }
                else
                {
                    nav_Node = ActivityDefNode.SelectSingleNode("STARTACTIVITY");
                    if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                    {
                        sb_StartDate1.AppendFormat("<STARTACTIVITY>{0}</STARTACTIVITY>", SecurityElement.Escape(nav_Node.Value));
                        str_StartActivity = nav_Node.Value;
                        if (str_StartActivity.ToUpper() == "TRUE")
                        {
                            IsStartOrEndActivity = true;
                        }
                        nav_Node = null;
                    }
                    else
                    {
                        // When neither source has a value, "False" is both written and stored, so
                        // str_StartActivity is never null when the due-date rule reads it;
                        // str_EndActivity is handled the same way.
                        sb_StartDate1.AppendFormat("<STARTACTIVITY>False</STARTACTIVITY>");
                        str_StartActivity = "False";
                    }
                }
            }
            else
            {
                nav_Node = ActivityDefNode.SelectSingleNode("STARTACTIVITY");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<STARTACTIVITY>{0}</STARTACTIVITY>", SecurityElement.Escape(nav_Node.Value));
                    str_StartActivity = nav_Node.Value;
                    if (str_StartActivity.ToUpper() == "TRUE")
                    {
                        IsStartOrEndActivity = true;
                    }
                    nav_Node = null;
                }
                else
                {
                    sb_StartDate1.AppendFormat("<STARTACTIVITY>False</STARTACTIVITY>");
                    str_StartActivity = "False";
                }
            }

            //For ENDACTIVITY.

            if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
            {
                // ENDACTIVITY mirrors STARTACTIVITY step for step and sets the same
                // IsStartOrEndActivity flag, so either one being TRUE marks the activity.
                nav_Node = InputXMLRootNode.SelectSingleNode("ENDACTIVITY");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<ENDACTIVITY>{0}</ENDACTIVITY>", SecurityElement.Escape(nav_Node.Value));
                    str_EndActivity = nav_Node.Value;
                    if (str_EndActivity.ToUpper() == "TRUE")
                    {
                        IsStartOrEndActivity = true;
                    }
                    nav_Node = null;
                }
                else
                {
                    nav_Node = ActivityDefNode.SelectSingleNode("ENDACTIVITY");
                    if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                    {
                        sb_StartDate1.AppendFormat("<ENDACTIVITY>{0}</ENDACTIVITY>", SecurityElement.Escape(nav_Node.Value));
                        str_EndActivity = nav_Node.Value;
                        if (str_EndActivity.ToUpper() == "TRUE")
                        {
                            IsStartOrEndActivity = true;
                        }
                        nav_Node = null;
                    }
                    else
                    {
                        sb_StartDate1.AppendFormat("<ENDACTIVITY>False</ENDACTIVITY>");
                        str_EndActivity = "False";
                    }
                }
            }
            else
            {
                nav_Node = ActivityDefNode.SelectSingleNode("ENDACTIVITY");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<ENDACTIVITY>{0}</ENDACTIVITY>", SecurityElement.Escape(nav_Node.Value));
                    str_EndActivity = nav_Node.Value;
                    if (str_EndActivity.ToUpper() == "TRUE")
                    {
                        IsStartOrEndActivity = true;
                    }
                    nav_Node = null;
                }
                else
                {
                    sb_StartDate1.AppendFormat("<ENDACTIVITY>False</ENDACTIVITY>");
                    str_EndActivity = "False";
                }
            }
            // for SEQUENCENUMBER
            if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
            {
                // SEQUENCENUMBER has no default. If neither the input nor the definition supplies
                // a non-empty value, the element is left out of the output entirely.
                nav_Node = InputXMLRootNode.SelectSingleNode("SEQUENCENUMBER");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", SecurityElement.Escape(nav_Node.Value));
                    nav_Node = null;
                }
                else
                {
                    nav_Node = ActivityDefNode.SelectSingleNode("SEQUENCENUMBER");
                    if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                    {
                        sb_StartDate1.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", SecurityElement.Escape(nav_Node.Value));
                        nav_Node = null;
                    }
                }
            }
            else
            {
                nav_Node = ActivityDefNode.SelectSingleNode("SEQUENCENUMBER");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", SecurityElement.Escape(nav_Node.Value));
                    nav_Node = null;
                }
            }



            if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
            {
                // An input STARTDATE is used only when it has child elements. An empty
                // <STARTDATE/> falls through to the parent process's start date.
                nav_Node = InputXMLRootNode.SelectSingleNode("STARTDATE");
                if (nav_Node != null && nav_Node.HasChildren)
                {
                    // The DateTime constructor takes year, month, day, so i_day receives the YEAR
                    // text and i_year the DAY text. YEAR 2024, MONTH 3, DAY 15 gives new
                    // DateTime(2024, 3, 15). Convert.ToInt32 throws on non-numeric text, and the
                    // constructor throws ArgumentOutOfRangeException for an impossible date such
                    // as month 13.
                    i_day = Convert.ToInt32(nav_Node.SelectSingleNode("YEAR").Value);
                    i_month = Convert.ToInt32(nav_Node.SelectSingleNode("MONTH").Value);
                    i_year = Convert.ToInt32(nav_Node.SelectSingleNode("DAY").Value);
                    DateTime dt1 = new DateTime(i_day, i_month, i_year);
                    // The built date is passed through GetStartDate, and only its out value
                    // becomes the activity's start date.
                    GetStartDate(dt1, out dat_StartDate);
                }
                else
                {
                    //******** Retreive the Process Creation Date As the Start Date for Activity *********************//

                    sb_StartDate2.Remove(0, sb_StartDate2.Length);
                    // The request XML lists the fields wanted from the parent process. GetProcess
                    // fills them in and hands the result back through str_xmlReturn; a non-null
                    // return value means failure.
                    sb_StartDate2.Append(@"<WORKFLOWPROCESS>
	                                            <WORKFLOWPROCESSID/>
	                                            <STARTDATE/>
                                                <SOLUTIONNAME/>
                                            </WORKFLOWPROCESS>");
                    // ParentID goes through Convert.ToUInt64, which returns 0 for a null string
                    // and throws FormatException for non-numeric text, so ParentID must be a
                    // numeric process ID whenever this fallback runs.
                    str_xmlResultANDError = GetProcess(Convert.ToUInt64(ParentID), null, sb_StartDate2.ToString(), out str_xmlReturn);
                    if (str_xmlResultANDError == null)
                    {
                        strRdr_Activity = new StringReader(str_xmlReturn);
                        xPathDoc_Activity = new XPathDocument(strRdr_Activity);
                        nav_ProcessStartDate = xPathDoc_Activity.CreateNavigator();
                        nav_Node = nav_ProcessStartDate.SelectSingleNode("WORKFLOWPROCESS/STARTDATE");
                        // When the parent process's STARTDATE has no child parts, today's date is
                        // used as the base instead.
                        if (nav_Node != null && nav_Node.HasChildren)
                        {
                            i_day = Convert.ToInt32(nav_Node.SelectSingleNode("YEAR").Value);
                            i_month = Convert.ToInt32(nav_Node.SelectSingleNode("MONTH").Value);
                            i_year = Convert.ToInt32(nav_Node.SelectSingleNode("DAY").Value);
                            DateTime dt1 = new DateTime(i_day, i_month, i_year);
                            GetStartDate(dt1, out dat_StartDate);
                        }
                        else
                        {
                            GetStartDate(DateTime.Today, out dat_StartDate);
                        }
                    }
                    else
                    {
                        // A failed parent lookup aborts the whole build, and GetProcess's error
                        // XML is returned unchanged.
                        OutPutXML = null;
                        return str_xmlResultANDError;
                    }
                    //*****************************************************************************//
                }
            }
            else
            {
                //******** Retreive the Process Creation Date As the Start Date for Activity *********************//

                sb_StartDate2.Remove(0, sb_StartDate2.Length);
                // Without input data, the start date always comes from the parent process, or from
                // today when the process has none, using the same lookup as above.
                sb_StartDate2.Append(@"<WORKFLOWPROCESS>
                                            <WORKFLOWPROCESSID/>
                                            <STARTDATE/>
                                            <SOLUTIONNAME/>
                                        </WORKFLOWPROCESS>");
                str_xmlResultANDError = GetProcess(Convert.ToUInt64(ParentID), null, sb_StartDate2.ToString(), out str_xmlReturn);
                if (str_xmlResultANDError == null)
                {
                    strRdr_Activity = new StringReader(str_xmlReturn);
                    xPathDoc_Activity = new XPathDocument(strRdr_Activity);
                    nav_ProcessStartDate = xPathDoc_Activity.CreateNavigator();
                    nav_Node = nav_ProcessStartDate.SelectSingleNode("WORKFLOWPROCESS/STARTDATE");
                    if (nav_Node != null && nav_Node.HasChildren)
                    {
                        i_day = Convert.ToInt32(nav_Node.SelectSingleNode("YEAR").Value);
                        i_month = Convert.ToInt32(nav_Node.SelectSingleNode("MONTH").Value);
                        i_year = Convert.ToInt32(nav_Node.SelectSingleNode("DAY").Value);
                        DateTime dt1 = new DateTime(i_day, i_month, i_year);
                        GetStartDate(dt1, out dat_StartDate);
                    }
                    else
                    {
                        GetStartDate(DateTime.Today, out dat_StartDate);
                    }
                }
                else
                {
                    OutPutXML = null;
                    return str_xmlResultANDError;
                }
                //*****************************************************************************//
            }
            //Inner Activity Start Date
            sb_StartDate1.AppendFormat(@"<STARTDATE>
                                                    <DAY>{0}</DAY>
                                                    <MONTH>{1}</MONTH>
                                                    <YEAR>{2}</YEAR>                                                   
                                                </STARTDATE>",
                                                dat_StartDate.Day,
                                                dat_StartDate.Month,
                                                dat_StartDate.Year,
                                                dat_StartDate.Hour,
                                                dat_StartDate.Minute,
                                                dat_StartDate.Second);

            // A second copy of the date parts, without the STARTDATE wrapper, is kept for
            // GetSubFlowInformation, which receives it as the subflow's start date. Like the
            // STARTDATE element above, only day, month and year are written, so any time of day in
            // dat_StartDate is dropped.
            sb_InnerActivityStartDate.AppendFormat(@"<DAY>{0}</DAY>
                                                <MONTH>{1}</MONTH>
                                                <YEAR>{2}</YEAR>", dat_StartDate.Day,
                                                dat_StartDate.Month,
                                                dat_StartDate.Year, dat_StartDate.Hour,
                                                dat_StartDate.Minute, dat_StartDate.Second);

            //******** Retreive the Activity DUE DATE From Activity Definition Xml *********************
            long lng_DurationInMinutes = 0;

            // The duration source depends on the path. With input it is the input's
            // ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION; without input it is the
            // definition's ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION. Only the
            // definition path gives start and end activities a zero duration.
            if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
            {
                nav_Node = InputXMLRootNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                // An empty value and the exact string "0" both fall back to the default. "00" or "
                // 0" does not match and is passed to GetDueDate as written.
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value) && nav_Node.Value != "0")
                {
                    // The raw DURATION text is handed to GetDueDate unparsed, so it must be in
                    // whatever form GetDueDate accepts. The result is a due date measured from
                    // dat_StartDate.
                    GetDueDate(dat_StartDate, nav_Node.Value, out dat_DueDate);

                }
                else
                {
                    // The default comes from the strDefaultStepDuration field. It is parsed with
                    // Convert.ToInt64, which throws FormatException on non-numeric text, then
                    // passed through ConvertDaysToMinutes and turned back into a string, because
                    // GetDueDate takes the duration as text.
                    lng_DurationInMinutes = ConvertDaysToMinutes(System.Convert.ToInt64(strDefaultStepDuration));
                    GetDueDate(dat_StartDate, lng_DurationInMinutes.ToString(), out dat_DueDate);
                }
            }
            else
            {
                nav_Node = ActivityDefNode.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value) && nav_Node.Value != "0")
                {
                    GetDueDate(dat_StartDate, nav_Node.Value, out dat_DueDate);
                    nav_Node = null;
                }
                else
                {
                    // Start and end activities get a zero duration, so their due date is derived
                    // from zero minutes. The flags read above are used, which default to "False"
                    // when the definition lacks the STARTACTIVITY or ENDACTIVITY node.
                    if (str_StartActivity.ToUpper() == "TRUE" || str_EndActivity.ToUpper() == "TRUE")
                    {
                        lng_DurationInMinutes = 0;
                    }
                    else
                    {
                        lng_DurationInMinutes = ConvertDaysToMinutes(System.Convert.ToInt64(strDefaultStepDuration));
                    }
                    GetDueDate(dat_StartDate, lng_DurationInMinutes.ToString(), out dat_DueDate);
                }
            }


            // Like STARTDATE, DUEDATE carries only the day, month and year of the computed date.
            sb_StartDate1.AppendFormat(@"<DUEDATE>
                                                    <DAY>{0}</DAY>
                                                    <MONTH>{1}</MONTH>
                                                    <YEAR>{2}</YEAR>                                                    
                                                </DUEDATE>",
                                               dat_DueDate.Day, dat_DueDate.Month,
                                               dat_DueDate.Year, dat_DueDate.Hour, dat_DueDate.Minute, dat_DueDate.Second);
            //******************************************************
            //Activity Type
            if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
            {
                // ACTIVITYTYPE is read again here, and this time the input may override the
                // definition. str_ACTIVITYTYPE takes the winning value, which then decides whether
                // IMPLEMENTATIONTYPE and TASKTYPE are written at all.
                nav_Node = InputXMLRootNode.SelectSingleNode("ACTIVITYTYPE");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    str_ACTIVITYTYPE = nav_Node.Value;
                    sb_StartDate1.AppendFormat("<ACTIVITYTYPE>{0}</ACTIVITYTYPE>", SecurityElement.Escape(str_ACTIVITYTYPE));
                    nav_Node = null;
                }
                else
                {
                    nav_Node = ActivityDefNode.SelectSingleNode("ACTIVITYTYPE");
                    if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                    {
                        str_ACTIVITYTYPE = nav_Node.Value;
                        sb_StartDate1.AppendFormat("<ACTIVITYTYPE>{0}</ACTIVITYTYPE>", SecurityElement.Escape(str_ACTIVITYTYPE));
                        nav_Node = null;
                    }
                    else
                    {
                        str_ACTIVITYTYPE = "None";
                        sb_StartDate1.Append("<ACTIVITYTYPE>None</ACTIVITYTYPE>");

                    }
                }
            }
            else
            {
                nav_Node = ActivityDefNode.SelectSingleNode("ACTIVITYTYPE");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    str_ACTIVITYTYPE = nav_Node.Value;
                    sb_StartDate1.AppendFormat("<ACTIVITYTYPE>{0}</ACTIVITYTYPE>", SecurityElement.Escape(str_ACTIVITYTYPE));
                    nav_Node = null;
                }
                else
                {
                    str_ACTIVITYTYPE = "None";
                    sb_StartDate1.Append("<ACTIVITYTYPE>None</ACTIVITYTYPE>");
                }
            }
            // With an activity type of "None" in any case, no IMPLEMENTATIONTYPE or TASKTYPE
            // element is written. str_IMPLEMENTATIONTYPE then keeps the value set before
            // validation: "None" if the input had children, otherwise null.
            if (str_ACTIVITYTYPE.ToUpper() != "NONE")
            {
                if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
                {
                    // The fallback is input, then definition, then "None". The winning value
                    // replaces the one used for validation and drives the subflow and task
                    // branches further down.
                    nav_Node = InputXMLRootNode.SelectSingleNode("IMPLEMENTATIONTYPE");
                    if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                    {
                        str_IMPLEMENTATIONTYPE = nav_Node.Value;
                        sb_StartDate1.AppendFormat("<IMPLEMENTATIONTYPE>{0}</IMPLEMENTATIONTYPE>", SecurityElement.Escape(str_IMPLEMENTATIONTYPE));
                        nav_Node = null;
                    }
                    else
                    {
                        nav_Node = ActivityDefNode.SelectSingleNode("IMPLEMENTATIONTYPE");
                        if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                        {
                            str_IMPLEMENTATIONTYPE = nav_Node.Value;
                            sb_StartDate1.AppendFormat("<IMPLEMENTATIONTYPE>{0}</IMPLEMENTATIONTYPE>", SecurityElement.Escape(str_IMPLEMENTATIONTYPE));
                            nav_Node = null;
                        }
                        else
                        {
                            str_IMPLEMENTATIONTYPE = "None";
                            sb_StartDate1.Append("<IMPLEMENTATIONTYPE>None</IMPLEMENTATIONTYPE>");
                        }
                    }
                }
                else
                {
                    nav_Node = ActivityDefNode.SelectSingleNode("IMPLEMENTATIONTYPE");
                    if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                    {
                        str_IMPLEMENTATIONTYPE = nav_Node.Value;
                        sb_StartDate1.AppendFormat("<IMPLEMENTATIONTYPE>{0}</IMPLEMENTATIONTYPE>", SecurityElement.Escape(str_IMPLEMENTATIONTYPE));
                        nav_Node = null;
                    }
                    else
                    {
                        str_IMPLEMENTATIONTYPE = "None";
                        sb_StartDate1.Append("<IMPLEMENTATIONTYPE>None</IMPLEMENTATIONTYPE>");
                    }
                }

                // TASKTYPE is written only for the TASK implementation type, matched in any case,
                // with the same input, then definition, then "None" fallback.
                if (str_IMPLEMENTATIONTYPE.ToUpper() == "TASK")
                {

                    if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
                    {
                        nav_Node = InputXMLRootNode.SelectSingleNode("TASKTYPE");
                        if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                        {
                            sb_StartDate1.AppendFormat("<TASKTYPE>{0}</TASKTYPE>", SecurityElement.Escape(nav_Node.Value));
                            nav_Node = null;
                        }
                        else
                        {
                            nav_Node = ActivityDefNode.SelectSingleNode("TASKTYPE");
                            if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                            {
                                sb_StartDate1.AppendFormat("<TASKTYPE>{0}</TASKTYPE>", SecurityElement.Escape(nav_Node.Value));
                                nav_Node = null;
                            }
                            else
                            {
                                sb_StartDate1.Append("<TASKTYPE>None</TASKTYPE>");
                            }
                        }

                    }
                    else
                    {
                        nav_Node = ActivityDefNode.SelectSingleNode("TASKTYPE");
                        if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                        {
                            sb_StartDate1.AppendFormat("<TASKTYPE>{0}</TASKTYPE>", SecurityElement.Escape(nav_Node.Value));
                            nav_Node = null;
                        }
                        else
                        {
                            sb_StartDate1.Append("<TASKTYPE>None</TASKTYPE>");
                        }
                    }
                }
            }

            //Instruction
            if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
            {
                // An INSTRUCTIONS value in the input wins. Otherwise the definition's extended
                // attribute whose EXTENDEDATTRIBUTENAME is 'Instructions' is used, and its VALUE
                // child is written. With neither, no INSTRUCTIONS element is emitted.
                nav_Node = InputXMLRootNode.SelectSingleNode("INSTRUCTIONS");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<INSTRUCTIONS>{0}</INSTRUCTIONS>", ALCommon.TrimAndReplaceSpecialChars(nav_Node.Value));
                    nav_Node = null;
                }
                else
                {
                    // nav_Node.Value here is the concatenated text of the whole EXTENDEDATTRIBUTE
                    // element, including its name, so the emptiness test passes whenever the
                    // attribute exists; the text that gets written comes from the VALUE child.
                    nav_Node = ActivityDefNode.SelectSingleNode("ACTIVITY_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='Instructions']");
                    if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                    {
                        sb_StartDate1.AppendFormat("<INSTRUCTIONS>{0}</INSTRUCTIONS>", ALCommon.TrimAndReplaceSpecialChars(nav_Node.SelectSingleNode("VALUE").Value));
                        nav_Node = null;
                    }
                }
            }
            else
            {
                nav_Node = ActivityDefNode.SelectSingleNode("ACTIVITY_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='Instructions']");
                if (nav_Node != null && !string.IsNullOrEmpty(nav_Node.Value))
                {
                    sb_StartDate1.AppendFormat("<INSTRUCTIONS>{0}</INSTRUCTIONS>", ALCommon.TrimAndReplaceSpecialChars(nav_Node.SelectSingleNode("VALUE").Value));
                    nav_Node = null;
                }
            }

            //Activity Information Block
            str_xmlResultANDError = GetActivityInformation(PackageDefID, ProcessDefID, ActivityDefID, ActivityDefNode, InputXMLRootNode, str_StartActivity, str_EndActivity, out str_xmlActivityInformation, ref bln_ActivityInformationFlag);
            // GetActivityInformation receives both source nodes and the resolved start and end
            // values. Its fragment is wrapped in ACTIVITY_INFORMATION TYPE='RELATION' only when
            // non-empty, and any error it returns aborts the build with OutPutXML null.
            if (str_xmlResultANDError == null)
            {
                if (!string.IsNullOrEmpty(str_xmlActivityInformation))
                {
                    sb_StartDate1.Append(@"<ACTIVITY_INFORMATION TYPE='RELATION'>");
                    sb_StartDate1.Append(str_xmlActivityInformation);
                    sb_StartDate1.Append("</ACTIVITY_INFORMATION>");
                }
            }
            else
            {
                OutPutXML = null;
                return str_xmlResultANDError;
            }
            //Transition Restriction Block

            str_xmlResultANDError = GetTransitionRestriction(ActivityDefNode, InputXMLRootNode, out str_xmlTransitionRestrictions, ref bln_ActivityInformationFlag);
            // Transition restrictions follow the same wrap-if-non-empty and abort-on-error
            // pattern. Because this call comes second, the bln_ActivityInformationFlag it receives
            // is the value GetActivityInformation left.
            if (str_xmlResultANDError == null)
            {
                if (!string.IsNullOrEmpty(str_xmlTransitionRestrictions))
                {
                    sb_StartDate1.Append(@"<TRANSITIONRESTRICTIONSFORACTIVITY TYPE='RELATION'>");
                    sb_StartDate1.Append(str_xmlTransitionRestrictions);
                    sb_StartDate1.Append("</TRANSITIONRESTRICTIONSFORACTIVITY>");
                }
            }
            else
            {
                OutPutXML = null;
                return str_xmlResultANDError;
            }
            // This block is skipped only when str_IMPLEMENTATIONTYPE is still null, which happens
            // when the input had no children and the activity type resolved to "None". With input
            // children and type "None" the value is "None", so the performer branch below still
            // runs for activities that are neither start nor end.
            if (!string.IsNullOrEmpty(str_IMPLEMENTATIONTYPE))
            {
                #region Code for IMPLEMENTATIONTYPE
                //****  Check If the Activity is Sub flow --> Sub flow ****//
                if (str_IMPLEMENTATIONTYPE.ToUpper() == "SUBFLOW")
                {
                    // GetSubFlowInformation gets the bare day, month and year fragment as the
                    // subflow's start date. Through out parameters it returns the subflow's
                    // solution name, a process request in strOutput, and a string that
                    // CreateProcess then updates.
                    str_xmlResultANDError = GetSubFlowInformation(ActivityDefNode, InputXMLRootNode, sb_InnerActivityStartDate.ToString(), out str_SubFlowSolutionName, out strOutput, out str_SubFlowInformation);
                    if (str_xmlResultANDError == null)
                    {
                        // A null strOutput means no subflow process is created; the activity is
                        // then built without a SUBFLOWACTIVITY block and without an error.
                        if (strOutput != null)
                        {
                            //If the Solution Name is not provided then try to get the solution Name from the parent process.
                            if (string.IsNullOrEmpty(str_SolutionName))
                            {
                                // The parent process is asked for a solution name through
                                // GetProcessSolutionName only when the caller supplied none.
                                str_SolutionName = GetProcessSolutionName(ParentID);
                            }
                            // CreateProcess writes the new process's XML back into
                            // str_SubFlowInformation by ref. The WORKFLOWPROCESS element found
                            // there is copied whole into SUBFLOWACTIVITY, and nothing is added if
                            // that element is missing or has no children.
                            str_xmlResultANDError = CreateProcess(str_SubFlowSolutionName, strOutput, true, false, str_SolutionName, ref str_SubFlowInformation);
                            if (str_xmlResultANDError == null)
                            {
                                strRdr_Activity = new StringReader(str_SubFlowInformation);
                                xPathDoc_Activity = new XPathDocument(strRdr_Activity);
                                nav_ProcessStartDate = xPathDoc_Activity.CreateNavigator();
                                nav_Node_SubFlow = nav_ProcessStartDate.SelectSingleNode("WORKFLOWPROCESS");
                                if (nav_Node_SubFlow != null && nav_Node_SubFlow.HasChildren)
                                {
                                    sb_StartDate1.Append(@"<SUBFLOWACTIVITY TYPE='RELATION'>");
                                    sb_StartDate1.Append(nav_Node_SubFlow.OuterXml);
                                    sb_StartDate1.Append("</SUBFLOWACTIVITY>");
                                }
                            }
                            else
                            {
                                OutPutXML = null;
                                return str_xmlResultANDError;
                            }
                        }
                    }
                    else
                    {
                        OutPutXML = null;
                        return str_xmlResultANDError;
                    }
                    //******** Check if the Task Service or None  *****// 
                }
                else if (!IsStartOrEndActivity)
                {
                    // The task type for this decision comes only from the definition, even when
                    // the input supplied its own TASKTYPE that was written to the output above.
                    if (ActivityDefNode.SelectSingleNode("TASKTYPE") != null)
                        str_TaskType = ActivityDefNode.SelectSingleNode("TASKTYPE").Value;

                    // The match is case-insensitive. Any other value, or no TASKTYPE at all, takes
                    // the performer branch.
                    if (!string.IsNullOrEmpty(str_TaskType) && str_TaskType.ToUpper() == "TASKSERVICE") //tasktype=TASKSERVICE
                    {
                        //Prepare The WSDL and other Information For Web Service Call
                        str_xmlResultANDError = PrepareWebServiceInfoXML(ActivityDefNode, InputXMLRootNode, out str_xmlWebServiceInfo, out strWsdl);
                        // A service task needs both the web-service info and the WSDL. If either
                        // is empty, the build fails even when no error text came back; an error
                        // is then made here.
                        if (string.IsNullOrEmpty(str_xmlResultANDError) && !string.IsNullOrEmpty(str_xmlWebServiceInfo) && !string.IsNullOrEmpty(strWsdl))
                        {
                            // The two fragments are appended only together, as two separate
                            // RELATION blocks with the web-service info first.
                            sb_StartDate1.Append(@"<ACTIVITY_WEBSERVICE TYPE='RELATION'>");
                            sb_StartDate1.Append(str_xmlWebServiceInfo);
                            sb_StartDate1.Append("</ACTIVITY_WEBSERVICE>");

                            sb_StartDate1.Append(@"<ACTIVITY_WSDL TYPE='RELATION'>");
                            sb_StartDate1.Append(strWsdl);
                            sb_StartDate1.Append("</ACTIVITY_WSDL>");
                        }
                        else
                        {
                            OutPutXML = null;
                            if (string.IsNullOrEmpty(str_xmlResultANDError))
                                str_xmlResultANDError = new ALError(ErrorCodes.WEBSERVICE_ERROR, "Details about Web Service not found.", ErrorObjectType.Activity, "Entity", ErrorType.Error, null, ActivityDefNode.OuterXml).Serialize();
                            return str_xmlResultANDError;
                        }
                    }
                    else //any other task type
                    {
                        //Get Performer For the Activity
                        str_xmlResultANDError = GetPerformerInformation(ActivityDefNode, ref InputXMLRootNode, out str_xmlActivityPerformerInformation);
                        // InputXMLRootNode is passed by ref, so the contributor, response and
                        // relation copying below works on whatever navigator
                        // GetPerformerInformation leaves in it. An empty or null performer
                        // fragment adds nothing and is not an error.
                        if (str_xmlResultANDError == null)
                        {
                            if (str_xmlActivityPerformerInformation != null && str_xmlActivityPerformerInformation != "")
                            {
                                    // The performer fragment is wrapped in ACTIVITY_PERFORMERTYPE
                                    // TYPE='RELATION' in a local builder and then copied into the
                                    // main one.
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append(@"<ACTIVITY_PERFORMERTYPE TYPE='RELATION'>");
                                    sb.Append(str_xmlActivityPerformerInformation);
                                    sb.Append("</ACTIVITY_PERFORMERTYPE>");
                                    sb_StartDate1.Append(sb.ToString());
                            }
                        }
                        else
                        {
                            OutPutXML = null;
                            return str_xmlResultANDError;
                        }
                    }
                    //*****************************************************// 
                }
                #endregion code for business metadat implementation types
            }
            // Contributor and response nodes are copied verbatim, attributes included, and then
            // removed from the input tree with DeleteSelf, so the RELATION scan below no longer
            // sees them. DeleteSelf needs an editable navigator, such as one over an XmlDocument,
            // and it changes the caller's input document.
            if (bln_InputXMLRootNodeHasChildren)
            {
                    // HasChildren is tested again because the navigator may have been replaced by
                    // ref above, and because each deletion can leave the input empty.
                    if (isProperActivityInformation && InputXMLRootNode.HasChildren)
                    {
                        nav_PrimaryContributor = InputXMLRootNode.SelectSingleNode("ACTIVITY_CONTRIBUTOR");
                        // Only the first ACTIVITY_CONTRIBUTOR child is moved; any further ones
                        // stay in the input and are seen by the relation scan.
                        if (nav_PrimaryContributor != null)
                        {
                            sb_StartDate1.Append(nav_PrimaryContributor.OuterXml);
                            nav_PrimaryContributor.DeleteSelf();
                        }
                        nav_PrimaryContributor = InputXMLRootNode.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR");
                        if (nav_PrimaryContributor != null)
                        {
                            sb_StartDate1.Append(nav_PrimaryContributor.OuterXml);
                            nav_PrimaryContributor.DeleteSelf();
                        }
                    }
                //ACTIVITY_RESPONSE
                if (isProperActivityInformation && InputXMLRootNode.HasChildren)
                {
                    // Only the first ACTIVITY_RESPONSE child is moved, in the same way as the
                    // contributor nodes.
                    nav_ActivityResponse = InputXMLRootNode.SelectSingleNode("ACTIVITY_RESPONSE");
                    if (nav_ActivityResponse != null)
                    {
                        sb_StartDate1.Append(nav_ActivityResponse.OuterXml);
                        nav_ActivityResponse.DeleteSelf();
                    }
                }
            }

            // The input's remaining RELATION children are copied first, then the definition's
            // facets are appended. If the deletions above left the input with no children, neither
            // relations nor definition facets are added on this path.
            if (bln_InputXMLRootNodeHasChildren && isProperActivityInformation != false)
            {
                //Get all relation nodes of Input XML and append them

                if (InputXMLRootNode.HasChildren)
                {
                    // The XPath picks direct children whose TYPE attribute is exactly 'RELATION'.
                    // Each is rebuilt from its name, TYPE='RELATION' and its inner XML, so other
                    // attributes are dropped: <X TYPE='RELATION' ID='7'><Y/></X> becomes <X
                    // TYPE='RELATION'><Y/></X>.
                    nav_Iterator = InputXMLRootNode.Select("child::node()[@TYPE='RELATION']");
                    if (nav_Iterator.Count > 0)
                    {
                        while (nav_Iterator.MoveNext())
                        {
                            nav_Node = nav_Iterator.Current;
                            sb_StartDate1.AppendFormat("<{0} TYPE='RELATION'>", nav_Node.Name);
                            sb_StartDate1.AppendFormat("{0}", nav_Node.InnerXml);
                            sb_StartDate1.AppendFormat("</{0}>", nav_Node.Name);

                        }
                    }

                    //Facets that are appeared in ActivityDefVersion are the relations those
                    //are created in Process Template. Those relations are added to new Activity
                    if (isProperActivityInformation)
                    {
                        // Facets come from the definition's ACTIVITY_RELATEDFACETS. Each FACET
                        // must have RELATIONSHIPNAME and FACETTYPENAME children, whose text is
                        // used unescaped as element names.
                        nav_ActivityResponse = ActivityDefNode.SelectSingleNode("ACTIVITY_RELATEDFACETS");
                        if (nav_ActivityResponse != null && nav_ActivityResponse.HasChildren)
                        {

                            // Select returns the FACET children in document order, and each one
                            // produces at most one relation block.
                            nav_Iterator = nav_ActivityResponse.Select("FACET");
                            while (nav_Iterator.MoveNext())
                            {
                                //<FACET> node holds the FACET Definition which exists in the ACTIVITY VersionDef
                                // It holds the Relationship Name, Facet Name and Primary Key

                                //Get the Relationship Name of the Definition
                                string relationName = nav_Iterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value;
                                //Get the FACET Name of the Definition
                                string facetName = nav_Iterator.Current.SelectSingleNode("FACETTYPENAME").Value;
                                //Get the FACET PrimaryKey
                                string primaryKey = nav_Iterator.Current.SelectSingleNode("PRIMARYKEY") == null ? "" :
                                        nav_Iterator.Current.SelectSingleNode("PRIMARYKEY").Value;

                                // A facet whose ISFACETSERIES text is TRUE, in any case, is
                                // skipped. A missing ISFACETSERIES, or any other value, lets the
                                // facet through.
                                nav_WSDLNames = nav_Iterator.Current.SelectSingleNode("ISFACETSERIES");
                                if ((nav_WSDLNames == null || nav_WSDLNames != null && nav_WSDLNames.Value.ToUpper() != "TRUE"))
                                {
                                    if (string.IsNullOrEmpty(primaryKey))
                                    {
                                        // Without a primary key an empty facet element is written;
                                        // RELATIONSHIPNAME R and FACETTYPENAME F give <R
                                        // TYPE='RELATION'><F/></R>.
                                        sb_StartDate1.AppendFormat("<{0} TYPE='RELATION'><{1}/></{0}>", relationName, facetName);
                                    }
                                    else
                                    {
                                        // With primary key K, the facet gets K as a child holding
                                        // a new GetUniqueId value, as in <R
                                        // TYPE='RELATION'><F><K>id</K></F></R>, with one new ID
                                        // per facet.
                                        sb_StartDate1.AppendFormat("<{0} TYPE='RELATION'><{1}><{2}>{3}</{2}></{1}></{0}>", relationName, facetName, primaryKey, GetUniqueId());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (isProperActivityInformation)
            {
                //Facets that are appeared in ActivityDefVersion are the relations those
                //are created in Process Template. Those relations are added to new Activity
                nav_ActivityResponse = ActivityDefNode.SelectSingleNode("ACTIVITY_RELATEDFACETS");
                // This branch runs only when the input had no children, because a failed
                // validation returns early. The definition's facets are added here by the same
                // rules as above.
                if (nav_ActivityResponse != null && nav_ActivityResponse.HasChildren)
                {
                    nav_Iterator = nav_ActivityResponse.Select("FACET");
                    while (nav_Iterator.MoveNext())
                    {
                        //<FACET> node holds the FACET Definition which exists in the ACTIVITY VersionDef
                        // It holds the Relationship Name, Facet Name and Primary Key

                        //Get the Relationship Name of the Definition
                        string relationName = nav_Iterator.Current.SelectSingleNode("RELATIONSHIPNAME").Value;
                        //Get the FACET Name of the Definition
                        string facetName = nav_Iterator.Current.SelectSingleNode("FACETTYPENAME").Value;
                        //Get the FACET PrimaryKey
                        string primaryKey = nav_Iterator.Current.SelectSingleNode("PRIMARYKEY") == null ? "" :
                                nav_Iterator.Current.SelectSingleNode("PRIMARYKEY").Value;
                        
                        nav_WSDLNames = nav_Iterator.Current.SelectSingleNode("ISFACETSERIES");
                        if (nav_WSDLNames == null || (nav_WSDLNames != null && nav_WSDLNames.Value.ToUpper() != "TRUE"))
                        {
                            if (string.IsNullOrEmpty(primaryKey))
                            {
                                sb_StartDate1.AppendFormat("<{0} TYPE='RELATION'><{1}/></{0}>", relationName, facetName);
                            }
                            else
                            {
                                sb_StartDate1.AppendFormat("<{0} TYPE='RELATION'><{1}><{2}>{3}</{2}></{1}></{0}>", relationName, facetName, primaryKey, GetUniqueId());
                            }
                        }
                    }
                }
            }

            // Every failure has already returned, so the value returned here is the last helper
            // result that passed its check. That is null on each path except the service-task
            // branch, where an empty string also passes. OutPutXML is assigned the built XML only
            // on this path.
            sb_StartDate1.Append("</ACTIVITY>");
            OutPutXML = sb_StartDate1.ToString();
            return str_xmlResultANDError;
        }



        /// <summary>
        /// Builds an ACTIVITY element from the escaped activity ID and the given response node and
        /// passes it to UpdateActivity, whose result is returned unchanged. nav_ActivityResponse
        /// must not be null, since its OuterXml is read.
        /// </summary>
        private string UpdateActivityResponse(string ActivityID, XPathNavigator nav_ActivityResponse)
        {
            string str_Result = null;
            StringBuilder sbXml = new StringBuilder(100);
            string strXml = null;
            // Only the ID is escaped; the response node's OuterXml is inserted as it is, and the
            // combined string is what UpdateActivity receives.
            sbXml.Append(@"<ACTIVITY>  
                                        <ACTIVITYID>" + SecurityElement.Escape(ActivityID) + @"</ACTIVITYID>" + nav_ActivityResponse.OuterXml + @"
                                    </ACTIVITY>");
            strXml = sbXml.ToString();
            // strXml is passed by ref, so UpdateActivity may replace it; the four boolean flags
            // are passed exactly as written here.
            str_Result = UpdateActivity(ref strXml, true, false, false, false);
            return str_Result;
        }


    }
}
