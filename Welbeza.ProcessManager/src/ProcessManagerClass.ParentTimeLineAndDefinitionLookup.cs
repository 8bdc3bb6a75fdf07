/*
 * Resolves XPDL package and process definitions to XML strings and builds the XML used to schedule
 * a workflow process and its subflow chain. PrepareXMLForUpdate turns an ACTIVITYCOLLECTION into a
 * WORKFLOWPROCESS update that carries the start date, the latest due date and only the modified
 * activities. CalculateTimeLineForParent calls itself up the chain of parent processes, collecting
 * one ActivityInfo per level, then hands the outermost process's start date and the levelled list
 * to CalculateTimeLine_Ex. GetStart_EndActivityInputXML emits ACTIVITY fragments for a
 * definition's start and end activities. The four lookup methods share one flow: GetXPDL, an XPath
 * selection and an XSLT transform into a memory stream. CalculateTimeLineForParent and the lookups
 * return null on success and an error message board XML otherwise.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Collections.Specialized;
using System.Messaging;
using System.Text;
using System.IO;


using Welbeza.Diagnostic;
using Welbeza.Services.Engines;
using System.Web.Services.Protocols;


namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Builds the WORKFLOWPROCESS update document from an ACTIVITYCOLLECTION. The due date is
        /// the latest of StartDate and every activity's due date, whether or not the activity is
        /// modified. Only activities whose MODIFIED child reads TRUE are copied into
        /// PROCESS_ACTIVITY. ProcessInfoID and ProcessDuration are written as given; the method
        /// does not derive them. Returns null when the collection has no ACTIVITY elements, so
        /// nothing is sent for an empty collection.
        /// </summary>
        private string PrepareXMLForUpdate(string ProcessInstanceID,DateTime StartDate,string UpdatedDatesXML,string ProcessInfoID, long ProcessDuration)
        {
          
            XmlDocument XMLDocUpdatedDate = null;
            XmlDocument XMLDocFinalDoc = null;
            XmlNode XNodeUpdatedDates = null;

            XmlNode XNodeProcessInstanceID = null;
            XmlNode XNodeDueDate = null;
            XmlNode XNodeStartNode = null;
            XmlNode XNodeDay = null;
            XmlNode XNodeMonth = null;
            XmlNode XNodeYear = null;
            XmlNode XNodeHour = null;
            XmlNode XNodeMinute = null;
            XmlNode XNodesecond = null;
            XmlNode XNodeActivityNode = null;
            XmlNode XNodeParentNode = null;

            XmlNodeList XNodeListUpdatedDatest = null;

            StringBuilder StrBldrInnerXMLForWorkflowActivityUpdates = null;
            StringBuilder StrBldrInnerXMLForWorkflowProcessUpdates = null;
            XMLDocUpdatedDate = new XmlDocument();
            XMLDocFinalDoc = new XmlDocument();
            StrBldrInnerXMLForWorkflowActivityUpdates = new StringBuilder();
            StrBldrInnerXMLForWorkflowProcessUpdates = new StringBuilder();

            DateTime ActivityDueDate = new DateTime();
            DateTime ProcessDueDate = new DateTime(1, 1, 1);
            // Malformed XML makes LoadXml throw, and this method does not catch it. The root must
            // be ACTIVITYCOLLECTION; otherwise XNodeUpdatedDates is null and the SelectNodes call
            // below throws.
            XMLDocUpdatedDate.LoadXml(UpdatedDatesXML);
            XNodeUpdatedDates = XMLDocUpdatedDate.SelectSingleNode("ACTIVITYCOLLECTION");
            XNodeListUpdatedDatest = XNodeUpdatedDates.SelectNodes("ACTIVITY");
            // The running maximum starts at the process start, so an activity due before StartDate
            // never moves the due date earlier. For example, with activity due dates two and five
            // days after StartDate, the result is the five-day date. If every activity is due
            // before StartDate, the result stays StartDate.
            ProcessDueDate = StartDate;

            foreach (XmlNode XNodeActivity in XNodeListUpdatedDatest)
            {
                XNodeActivityNode = XNodeActivity.SelectSingleNode("MODIFIED");


                XNodeDueDate = XNodeActivity.SelectSingleNode("DURATION");
                // GetActivityDueDate works out the due date from the activity node itself. Every
                // activity takes part in the maximum, not just the modified ones.
                ActivityDueDate = GetActivityDueDate(XNodeActivity);
                if (ActivityDueDate > ProcessDueDate)
                {
                    ProcessDueDate = ActivityDueDate;
                }


                // ToUpper lets "true", "True" and "TRUE" all count as modified. An activity with
                // no MODIFIED child is skipped and left out of the output.
                if (XNodeActivityNode != null && XNodeActivityNode.InnerText.ToUpper() == "TRUE")
                {
                    ((System.Xml.XmlElement)XNodeActivity).SetAttribute("MODIFIED", "TRUE");
                    // The MODIFIED flag moves from a child element to an attribute on ACTIVITY.
                    // The child must be removed before OuterXml is captured, or it would also
                    // appear in the fragment. Removing a grandchild does not change
                    // XNodeListUpdatedDatest, so the loop is unaffected.
                    XNodeParentNode = XNodeActivityNode.ParentNode;
                    XNodeParentNode.RemoveChild(XNodeActivityNode);
                    StrBldrInnerXMLForWorkflowActivityUpdates.AppendFormat("{0}", XNodeActivity.OuterXml);
                }
            }
            // If there are activities but none is modified, a document is still returned; its
            // PROCESS_ACTIVITY element is then empty.
            if (XNodeListUpdatedDatest.Count > 0)
            {
                // This text is parsed later through InnerXml on PROCESS_INFORMATION. It must
                // therefore stay well-formed XML once the two values are substituted in.
                StrBldrInnerXMLForWorkflowProcessUpdates.AppendFormat(@"<WORKFLOWPROCESSINFO MODIFIED='TRUE'>
                                                    <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
                                                    <DURATION>{1}</DURATION>
                                                 </WORKFLOWPROCESSINFO>", ProcessInfoID, ProcessDuration);



                // XNodeActivityNode is reused here as the root WORKFLOWPROCESS element of the new
                // document, which is separate from the parsed input.
                XNodeActivityNode = XMLDocFinalDoc.CreateElement("WORKFLOWPROCESS");
                XMLDocFinalDoc.AppendChild(XNodeActivityNode);
                ((System.Xml.XmlElement)XNodeActivityNode).SetAttribute("MODIFIED", "TRUE");

                XNodeProcessInstanceID = XMLDocFinalDoc.CreateElement("WORKFLOWPROCESSID");
                XNodeProcessInstanceID.InnerText = ProcessInstanceID;
                XNodeActivityNode.AppendChild(XNodeProcessInstanceID);

                XNodeDueDate = XMLDocFinalDoc.CreateElement("DUEDATE");
                XNodeActivityNode.AppendChild(XNodeDueDate);

                XNodeDay = XMLDocFinalDoc.CreateElement("DAY");
                XNodeMonth = XMLDocFinalDoc.CreateElement("MONTH");
                XNodeYear = XMLDocFinalDoc.CreateElement("YEAR");
                XNodeHour = XMLDocFinalDoc.CreateElement("HOUR");
                XNodeMinute = XMLDocFinalDoc.CreateElement("MINUTE");
                XNodesecond = XMLDocFinalDoc.CreateElement("SECOND");

                // The components are written as plain, unpadded integers, so hour 9 becomes "9"
                // rather than "09". Each date part has its own element, and the time of day is
                // kept to the second.
                XNodeDay.InnerText = ProcessDueDate.Day.ToString();
                XNodeMonth.InnerText = ProcessDueDate.Month.ToString();
                XNodeYear.InnerText = ProcessDueDate.Year.ToString();
                XNodeHour.InnerText = ProcessDueDate.Hour.ToString();
                XNodeMinute.InnerText = ProcessDueDate.Minute.ToString();
                XNodesecond.InnerText = ProcessDueDate.Second.ToString();

                XNodeDueDate.AppendChild(XNodeDay);
                XNodeDueDate.AppendChild(XNodeMonth);
                XNodeDueDate.AppendChild(XNodeYear);
                XNodeDueDate.AppendChild(XNodeHour);
                XNodeDueDate.AppendChild(XNodeMinute);
                XNodeDueDate.AppendChild(XNodesecond);

                XNodeStartNode = XMLDocFinalDoc.CreateElement("STARTDATE");
                XNodeActivityNode.AppendChild(XNodeStartNode);

                // Fresh elements are needed because an XmlNode has only one parent. Appending the
                // DUEDATE children again would move them out of DUEDATE.
                XNodeDay = XMLDocFinalDoc.CreateElement("DAY");
                XNodeMonth = XMLDocFinalDoc.CreateElement("MONTH");
                XNodeYear = XMLDocFinalDoc.CreateElement("YEAR");
                XNodeHour = XMLDocFinalDoc.CreateElement("HOUR");
                XNodeMinute = XMLDocFinalDoc.CreateElement("MINUTE");
                XNodesecond = XMLDocFinalDoc.CreateElement("SECOND");

                XNodeDay.InnerText = StartDate.Day.ToString();
                XNodeMonth.InnerText = StartDate.Month.ToString();
                XNodeYear.InnerText = StartDate.Year.ToString();
                XNodeHour.InnerText = StartDate.Hour.ToString();
                XNodeMinute.InnerText = StartDate.Minute.ToString();
                XNodesecond.InnerText = StartDate.Second.ToString();

                XNodeStartNode.AppendChild(XNodeDay);
                XNodeStartNode.AppendChild(XNodeMonth);
                XNodeStartNode.AppendChild(XNodeYear);
                XNodeStartNode.AppendChild(XNodeHour);
                XNodeStartNode.AppendChild(XNodeMinute);
                XNodeStartNode.AppendChild(XNodesecond);

                XNodeParentNode = XMLDocFinalDoc.CreateElement("PROCESS_INFORMATION");
                ((System.Xml.XmlElement)XNodeParentNode).SetAttribute("TYPE", "RELATION");
                // Setting InnerXml parses the fragment in the context of XMLDocFinalDoc, so the
                // new nodes belong to the output document.
                XNodeParentNode.InnerXml = StrBldrInnerXMLForWorkflowProcessUpdates.ToString();
               XNodeActivityNode.AppendChild(XNodeParentNode);


                XNodeParentNode = XMLDocFinalDoc.CreateElement("PROCESS_ACTIVITY");
                ((System.Xml.XmlElement)XNodeParentNode).SetAttribute("TYPE", "RELATION");
                XNodeActivityNode.AppendChild(XNodeParentNode);
                // The fragment is the modified ACTIVITY elements joined one after another. An
                // empty string leaves PROCESS_ACTIVITY with no children.
                XNodeParentNode.InnerXml = StrBldrInnerXMLForWorkflowActivityUpdates.ToString();


                // The output has no XML declaration, because none was ever added to
                // XMLDocFinalDoc.
                return XMLDocFinalDoc.OuterXml;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Calculates the time line of the given entity for a given maintenance process (workflow)
        /// </summary>
        /// <param name="ProcessID">Represents the maintenance process (workflow) of the entitiy for which the time line need to be calculated</param>
        /// <param name="ListAInfo">List of subflow activity information collected while walking up the parent processes</param>
        /// <returns>Returns null on success, otherwise the error message board XML</returns>
        private string CalculateTimeLineForParent(string ProcessID, ref List<ActivityInfo> ListAInfo)
        {
            #region Declarations
            System.Text.StringBuilder strbldrProcessInclude = null;
            System.Text.StringBuilder strbldrTemplate = null;
            String XMLInclude = null;

            ALError objALError = null;
            String strMessageBoard = null;
            String strInput = null;

            System.IO.StringReader oSR = null;
            System.Xml.XPath.XPathDocument oXPD = null;
            System.Xml.XPath.XPathNavigator oNav = null;
            System.Xml.XPath.XPathNavigator oWFPNav = null;
            System.Xml.XPath.XPathNavigator oStartDateNav = null;
            System.Xml.XPath.XPathNavigator oParentWorkflowNav = null;

            String sWorkflowProcessID = null;
            String sActivityID = null;
            String sActInfoID = null;
            DateTime dtStartDate, dtProcessDate;
            ActivityInfo objActInfo = null;
            int iYear = 0;
            int iMonth = 0;
            int iDay = 0;
            int iLevelID = 1;//must be a positive number

            #endregion Declarations
            #region ...strbldrProcessInclude

            // The include asks GetProcess for the SUBFLOWACTIVITY relation. That is the activity
            // in a parent process that started this process, together with that parent's
            // WORKFLOWPROCESSID.
            XMLInclude = @"<ASSOCIATION>
	                                        <SUBFLOWACTIVITY Type='RELATION'>
		                                        <ACTIVITYID/>
		                                        <PROCESS_ACTIVITY Type='RELATION'>
			                                        <WORKFLOWPROCESSID/>
		                                        </PROCESS_ACTIVITY>
	                                        </SUBFLOWACTIVITY>
                                        </ASSOCIATION>";

            //building template
            strbldrProcessInclude = new StringBuilder();
            strbldrProcessInclude.Append(XMLInclude);

            #endregion strbldrProcessInclude

            #region ...strbldrInclude

            // The template limits the returned process data to its ID and STARTDATE. Only the
            // outermost process's STARTDATE is ever read.
            XMLInclude = @"<WORKFLOWPROCESS>
	                                       <WORKFLOWPROCESSID/>
	                                       <STARTDATE/>
                                       </WORKFLOWPROCESS>";

            strbldrTemplate = new StringBuilder();
            strbldrTemplate.Append(XMLInclude);

            #endregion strbldrInclude

            // Convert.ToUInt64 throws on a non-numeric or negative ProcessID, and the exception is
            // not caught here. A null result means strInput holds the process XML.
            strMessageBoard = GetProcess(Convert.ToUInt64(ProcessID), strbldrProcessInclude.ToString(), strbldrTemplate.ToString(), out strInput);

            if (strMessageBoard == null)
            {
                oSR = new System.IO.StringReader(strInput);
                oXPD = new System.Xml.XPath.XPathDocument(oSR);
                oNav = oXPD.CreateNavigator();
                oWFPNav = oNav.SelectSingleNode("WORKFLOWPROCESS");
                // A non-empty node here means the current process is a subflow of another process,
                // so the walk must go one level up.
                oParentWorkflowNav = oWFPNav.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");

                if (oParentWorkflowNav != null && oParentWorkflowNav.HasChildren)
                {
                    sWorkflowProcessID = oParentWorkflowNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
                    // This is the ID of the subflow activity in the parent process that started
                    // the current process.
                    sActivityID = oWFPNav.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;

                    objActInfo = new ActivityInfo(sActivityID, "1");
                    // The list grows from the innermost level outwards. It is passed by ref so
                    // that the null assigned on a GetProcess failure reaches the first caller.
                    ListAInfo.Add(objActInfo);

                    // Each recursive call passes the same ref variable, so every level shares one
                    // list. The deepest call's message board is returned unchanged through every
                    // level.
                    strMessageBoard = CalculateTimeLineForParent(sWorkflowProcessID, ref ListAInfo);
                }
                else
                {
                    //All the []Info objects are available in the List
                    //hence do the code for calculation here


                    //time line calculation begins here

                    //Then Reverse the List and assign the LevelID
                    //The Last item in the list will have the smallest LevelID(starts with 1)
                    ListAInfo.Reverse();
                    // After Reverse, the outermost subflow activity comes first. Example: C is a
                    // subflow of B, and B is a subflow of A. Starting from C, the list becomes
                    // [activity in B, activity in A]. Reversed, the activity in A gets LevelID "1"
                    // and the one in B gets "2".
                    foreach (ActivityInfo objActInfo0 in ListAInfo)
                    {
                        objActInfo0.LevelID = iLevelID.ToString();
                        iLevelID++;
                    }

                    //Call this method only if the ParentWorkflowNavigator returns empty-- termination condition/
                    oStartDateNav = oWFPNav.SelectSingleNode("STARTDATE");

                    // If STARTDATE is missing or empty, no timeline is calculated and null is
                    // returned, which callers read as success.
                    if (oStartDateNav != null && oStartDateNav.HasChildren)
                    {
                        iYear = Convert.ToInt32(oStartDateNav.SelectSingleNode("YEAR").Value);
                        iMonth = Convert.ToInt32(oStartDateNav.SelectSingleNode("MONTH").Value);
                        iDay = Convert.ToInt32(oStartDateNav.SelectSingleNode("DAY").Value);
                        // Only the date is used; any time of day is dropped. Invalid components,
                        // such as month 13, make the DateTime constructor throw.
                        dtStartDate = new DateTime(iYear, iMonth, iDay);

                        // The out values for activity info ID, activity ID and process date are
                        // ignored by this method.
                        strMessageBoard = CalculateTimeLine_Ex(ProcessID, dtStartDate, ListAInfo, true, null, out sActInfoID, out sActivityID, out dtProcessDate);

                        if (strMessageBoard != null)
                        {
                            // The inner message board from CalculateTimeLine_Ex becomes the detail
                            // of a TIMELINE_CALC_FAILED error, and that serialized error is
                            // returned.
                            objALError = new ALError(ErrorCodes.TIMELINE_CALC_FAILED,
                                "Error while calculating time line for the given process.",
                                ErrorObjectType.Process,
                                "ENTITY", ErrorType.Internal, null, strMessageBoard);

                            strMessageBoard = objALError.Serialize();
                            return strMessageBoard;
                        }

                    }
                }

            }
            else
            {
                // Because the ref chain is shared, this null replaces the list held by the first
                // caller, not just by this level.
                ListAInfo = null;
            }

            return strMessageBoard;

        }

        /// <summary>
        /// Builds ACTIVITY XML for the start and end activities of an XPDL process definition. The
        /// two fragments are joined with no root element, so the caller must wrap them. Either
        /// fragment is left out if its definition has no activity flagged True. When neither
        /// exists, the result is an empty string, the IDs stay 0 and the definition IDs stay empty.
        /// Each emitted activity starts on ProcessStartDate and is due one day's worth of minutes
        /// later.
        /// </summary>
        private string GetStart_EndActivityInputXML(XPathNavigator XPDLProcessNavigator, XPathNavigator InputDocNav, string PackageDefinitionID, string ProcessDefinitionID, DateTime ProcessStartDate, out string StartActDefID, out string EndActDefID, out ulong StartActId, out ulong EndActId)
        {
            XPathNavigator XPDLActivityNavigator = null;
            XPathNavigator XPDLActivityNavigatorEND = null;
            XPathNavigator XPDLSeqNumberNavigator = null;
            XPathNavigator XPDLStartModeNavigator = null;
            string StartMode = null;
            // The end activity falls back to sequence number 2 when there is no input document or
            // it has no matching SEQUENCENUMBER. The start activity always uses 1.
            string EndSeqNo = "2";
            long Duration = 0;
            DateTime DueDate;
            StringBuilder sbActInput = new StringBuilder(100);

            StartActId = 0;
            EndActId = 0;
            StartActDefID = string.Empty;
            EndActDefID = string.Empty;

            // The text must equal 'True' exactly, because the XPath comparison is case-sensitive.
            // If more than one activity is flagged, only the first in document order is used.
            XPDLActivityNavigator = XPDLProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text()='True']");
            XPDLActivityNavigatorEND = XPDLProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='True']");
            if (XPDLActivityNavigator != null)
            {
                StartActDefID = XPDLActivityNavigator.SelectSingleNode("ACTIVITYID").Value;
                // UniqueID.Read fills StartActId through ref. This new instance ID is what goes
                // into ACTIVITYID, while the definition's ID goes into ACTIVITYDEFINITIONID.
                UniqueID.Read(ref StartActId);

                sbActInput.AppendFormat("<ACTIVITY>\r\n                                        <ACTIVITYID>{0}</ACTIVITYID>", StartActId.ToString());
                sbActInput.Append("<STARTACTIVITY>True</STARTACTIVITY>");
                sbActInput.Append("<ENDACTIVITY>False</ENDACTIVITY>");
                // The definition must contain ACTIVITYNAME and DESCRIPTION; if either is missing,
                // SelectSingleNode returns null and reading Value throws. Both values pass through
                // TrimAndReplaceSpecialChars before being placed in the XML.
                sbActInput.AppendFormat("<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(XPDLActivityNavigator.SelectSingleNode("ACTIVITYNAME").Value));
                sbActInput.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(XPDLActivityNavigator.SelectSingleNode("DESCRIPTION").Value));
                sbActInput.AppendFormat(@"<STARTDATE>
						                            <DAY>{0}</DAY>
						                            <MONTH>{1}</MONTH>
						                            <YEAR>{2}</YEAR>
					                             </STARTDATE>", ProcessStartDate.Day, ProcessStartDate.Month, ProcessStartDate.Year);
                // ConvertDaysToMinutes(1) turns one day into minutes, and GetDueDate applies that
                // to the start. Only the day, month and year of the result are written.
                Duration = ConvertDaysToMinutes(1);
                GetDueDate(ProcessStartDate, Duration.ToString(), out DueDate);
                sbActInput.AppendFormat(@"<DUEDATE>
                                                    <DAY>{0}</DAY>
                                                    <MONTH>{1}</MONTH>
                                                    <YEAR>{2}</YEAR>
                                                </DUEDATE>", DueDate.Day, DueDate.Month, DueDate.Year);
                sbActInput.AppendFormat("<SEQUENCENUMBER>1</SEQUENCENUMBER>");
                // GetUniqueId gives the ACTIVITYINFORMATION record an ID separate from the
                // activity's own ID. The duration is again one day in minutes. The start mode is
                // fixed to Automatic. Slot {5} holds the graphic information built from the
                // definition node.
                sbActInput.AppendFormat(@"<IMPLEMENTATIONTYPE>None</IMPLEMENTATIONTYPE>
                                          <ACTIVITYTYPE>None</ACTIVITYTYPE>
                                            <STATUS>New</STATUS>
                                            <ACTIVITY_INFORMATION TYPE='RELATION'>
                                                <ACTIVITYINFORMATION>
                                                <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>
                                                <PACKAGEDEFINITIONID>{1}</PACKAGEDEFINITIONID>
                                                <PROCESSDEFINITIONID>{2}</PROCESSDEFINITIONID>
                                                <ACTIVITYDEFINITIONID>{3}</ACTIVITYDEFINITIONID>
                                                <STARTMODE>Automatic</STARTMODE>
                                                <FINISHMODE>Automatic</FINISHMODE>
					                            <STARTDATELOCKED>0</STARTDATELOCKED>
                                                <DURATION>{4}</DURATION>
                                                <SLACKTIME>0</SLACKTIME>
                                                {5}
                                            </ACTIVITYINFORMATION>
                                            </ACTIVITY_INFORMATION>
                                    </ACTIVITY>", GetUniqueId(), PackageDefinitionID, ProcessDefinitionID, StartActDefID, ConvertDaysToMinutes(1), GetActivityGraphicInformationNode(XPDLActivityNavigator, true, false));
            }
            if (XPDLActivityNavigatorEND != null)
            {
                //Getting sequence Number
                if (InputDocNav != null)
                {
                    // The end activity is looked up in the existing input by its
                    // ActivityDefinitionID attribute. This way a regenerated end activity keeps
                    // the sequence number it already had.
                    XPDLSeqNumberNavigator = InputDocNav.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[@ActivityDefinitionID='" + XPDLActivityNavigatorEND.SelectSingleNode("ACTIVITYID").Value + "']");
                    if (XPDLSeqNumberNavigator != null && XPDLSeqNumberNavigator.SelectSingleNode("SEQUENCENUMBER") != null)
                    {
                        EndSeqNo = XPDLSeqNumberNavigator.SelectSingleNode("SEQUENCENUMBER").Value;
                    }


                }

                // The end activity keeps the start mode from its definition; a missing or empty
                // STARTMODE falls back to Automatic.
                XPDLStartModeNavigator = XPDLActivityNavigatorEND.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE");
                if (XPDLStartModeNavigator != null && !(string.IsNullOrEmpty(XPDLStartModeNavigator.Value)))
                {

                    StartMode = XPDLStartModeNavigator.Value;

                }
                else
                {
                    StartMode = "Automatic";
                }



                EndActDefID = XPDLActivityNavigatorEND.SelectSingleNode("ACTIVITYID").Value;
                // The end activity gets its own new instance ID, and it is returned through
                // EndActId.
                UniqueID.Read(ref EndActId);

                sbActInput.AppendFormat("<ACTIVITY>\r\n                                        <ACTIVITYID>{0}</ACTIVITYID>", EndActId.ToString());
                sbActInput.Append("<STARTACTIVITY>False</STARTACTIVITY>");
                sbActInput.Append("<ENDACTIVITY>True</ENDACTIVITY>");
                sbActInput.AppendFormat("<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(XPDLActivityNavigatorEND.SelectSingleNode("ACTIVITYNAME").Value));
                sbActInput.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(XPDLActivityNavigatorEND.SelectSingleNode("DESCRIPTION").Value));
                sbActInput.AppendFormat(@"<STARTDATE>
						                            <DAY>{0}</DAY>
						                            <MONTH>{1}</MONTH>
						                            <YEAR>{2}</YEAR>
					                             </STARTDATE>", ProcessStartDate.Day, ProcessStartDate.Month, ProcessStartDate.Year);
                Duration = ConvertDaysToMinutes(1);
                GetDueDate(ProcessStartDate, Duration.ToString(), out DueDate);
                sbActInput.AppendFormat(@"<DUEDATE>
                                                    <DAY>{0}</DAY>
                                                    <MONTH>{1}</MONTH>
                                                    <YEAR>{2}</YEAR>
                                                </DUEDATE>", DueDate.Day, DueDate.Month, DueDate.Year);
                sbActInput.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", EndSeqNo);
                sbActInput.AppendFormat(@"<IMPLEMENTATIONTYPE>None</IMPLEMENTATIONTYPE>
                                          <ACTIVITYTYPE>None</ACTIVITYTYPE>
                                            <STATUS>New</STATUS>
                                            <ACTIVITY_INFORMATION TYPE='RELATION'>
                                                <ACTIVITYINFORMATION>
                                                <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>
                                                <PACKAGEDEFINITIONID>{1}</PACKAGEDEFINITIONID>
                                                <PROCESSDEFINITIONID>{2}</PROCESSDEFINITIONID>
                                                <ACTIVITYDEFINITIONID>{3}</ACTIVITYDEFINITIONID>
                                                <STARTMODE>{6}</STARTMODE>
                                                <FINISHMODE>Automatic</FINISHMODE>
					                            <STARTDATELOCKED>0</STARTDATELOCKED>
                                                <DURATION>{4}</DURATION>
                                                <SLACKTIME>0</SLACKTIME>
                                                {5}
                                            </ACTIVITYINFORMATION>
                                            </ACTIVITY_INFORMATION>
                                    </ACTIVITY>", GetUniqueId(), PackageDefinitionID, ProcessDefinitionID, EndActDefID, ConvertDaysToMinutes(1), GetActivityGraphicInformationNode(XPDLActivityNavigatorEND, true, false), StartMode);

            }
            // The StringBuilder starts with capacity 100, but it grows as needed.
            return sbActInput.ToString();

        }

        /// <summary>
        /// Looks up an XPDL package by numeric ID and transforms its Package node into
        /// PackageDefinitionXML with Get_PackageXSLT. PackageDefinitionXML is null on every failure
        /// path. A message board returned by GetXPDL is passed back unchanged. A missing XPDL or a
        /// missing Package node produces an ALEngineError collection. Exceptions are logged under
        /// TenantName and then returned as a message board.
        /// </summary>
        public string GetPackageDefinitionByID(UInt64 PackageDefinitionID, out string PackageDefinitionXML)
        {
            string MessageBoard = null;

            XslCompiledTransform XslObj = null;
            XmlNode PackageNode = null;
            XmlNode XPDLNode = null;
            string InstallDir = null;
            StringBuilder XsltFileName = null;
            StringBuilder sbXPDLContentForMsgBoard = null;
            Stream strm = null;
            StreamReader sr = null;
            Welbeza.Services.Engines.ALEngineError objErrEngine = null;
            StringDictionary ErrParams = null;

            try
            {
                XsltFileName = new StringBuilder();
                sbXPDLContentForMsgBoard = new StringBuilder();
                strm = new MemoryStream();
                InstallDir = ALCommon.GetInstallationDir();
                // InstallDir is used directly as a prefix, so it must end with a path separator
                // for this relative path to resolve.
                XsltFileName.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt", InstallDir);
                XslObj = ALCommon.GetXslCompiledTransformObject(XsltFileName.ToString());

                // The second argument tells GetXPDL to match by ID; the Name-based methods pass
                // "Name" instead.
                MessageBoard = GetXPDL(PackageDefinitionID.ToString(), "ID", out XPDLNode);

                // Both conditions are needed: GetXPDL may return an error board, or it may return
                // no node without any error.
                if (XPDLNode != null && MessageBoard == null)
                {
                    PackageNode = XPDLNode.SelectSingleNode("Package");

                    if (PackageNode != null)
                    {
                        // The transform writes into the memory stream, which is left positioned at
                        // its end.
                        XslObj.Transform(PackageNode, null, strm);

                        // Rewinding is required; without it ReadToEnd would start at the end and
                        // return an empty string.
                        strm.Position = 0;
                        sr = new StreamReader(strm);
                        PackageDefinitionXML = sr.ReadToEnd();

                        strm.Flush();
                        // Closing the reader also closes the underlying MemoryStream.
                        sr.Close();

                    }
                    else
                    {
                        ErrParams = new StringDictionary();
                        ErrParams.Add("PackageDefinitionID", PackageDefinitionID.ToString());

                        objErrEngine = new Welbeza.Services.Engines.ALEngineError();
                        // MessageBoard is null at this point, so the collection holds only the new
                        // error.
                        objErrEngine.AppendError("PACKAGEDEFINITION_NOPACKAGENODE_FOUND", this.GetType().ToString(), "GetPackageDefinitionByID()", null, MessageBoard);
                        MessageBoard = objErrEngine.ErrorCollectionXML;
                        PackageDefinitionXML = null;
                    }
                }
                else
                {
                    PackageDefinitionXML = null;

                    // When GetXPDL has already reported an error, its board is returned as is,
                    // with nothing added.
                    if (MessageBoard == null)
                    {
                        ErrParams = new StringDictionary();
                        ErrParams.Add("PackageDefinitionID", PackageDefinitionID.ToString());

                        objErrEngine = new Welbeza.Services.Engines.ALEngineError();
                        objErrEngine.AppendError("PACKAGEDEFINITION_XPDLFILE_NOTFOUND", this.GetType().ToString(), "GetPackageDefinitionByID()", null, MessageBoard);
                        MessageBoard = objErrEngine.ErrorCollectionXML;
                    }
                }

                return MessageBoard;
            }
            catch (Exception Ex)
            {
                PackageDefinitionXML = null;
                ErrParams = new StringDictionary();
                ErrParams.Add("PackageDefinitionID", PackageDefinitionID.ToString());

                objErrEngine = new Welbeza.Services.Engines.ALEngineError();
                // The exception object is passed in so that its details become part of the error
                // collection.
                objErrEngine.AppendError("PACKAGEDEFINITION_READPACKAGE_EXCEPTION_OCCURED", this.GetType().ToString(), "GetPackageDefinitionByID()", Ex, MessageBoard);
                MessageBoard = objErrEngine.ErrorCollectionXML;

                ExceptionTracing.LogError(TenantName, MessageBoard);

                return MessageBoard;
            }
        }
        /// <summary>
        /// Does the same as GetPackageDefinitionByID, but looks the package up by name. Errors are
        /// built with ALError.Serialize, not ALEngineError, and carry "PackageDefinitionName =
        /// name" as detail text. A missing Package node and a caught exception both report
        /// XML_ELEMENT_MISSING; they differ in message and ErrorType. A missing XPDL reports
        /// XPDL_FILE_NOT_FOUND.
        /// </summary>
        public string GetPackageDefinitionByName(string PackageDefinitionName, out string PackageDefinitionXML)
        {
            string MessageBoard = null;

            XslCompiledTransform XslObj = null;
            XmlNode PackageNode = null;
            XmlNode XPDLNode = null;
            string InstallDir = null;
            StringBuilder XsltFileName = null;
            StringBuilder sbXPDLContentForMsgBoard = null;
            Stream strm = null;
            StreamReader sr = null;
            ALError objALError = null;

            try
            {
                XsltFileName = new StringBuilder(100);
                sbXPDLContentForMsgBoard = new StringBuilder(50);
                strm = new MemoryStream();
                InstallDir = ALCommon.GetInstallationDir();
                XsltFileName.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt", InstallDir);
                XslObj = ALCommon.GetXslCompiledTransformObject(XsltFileName.ToString());

                MessageBoard = GetXPDL(PackageDefinitionName, "Name", out XPDLNode);

                if (XPDLNode != null && MessageBoard == null)
                {
                    PackageNode = XPDLNode.SelectSingleNode("Package");

                    if (PackageNode != null)
                    {
                        // As in the ID variant, the output must be rewound before it is read.
                        XslObj.Transform(PackageNode, null, strm);

                        strm.Position = 0;
                        sr = new StreamReader(strm);
                        PackageDefinitionXML = sr.ReadToEnd();

                        strm.Flush();
                        sr.Close();

                    }
                    else
                    {
                        sbXPDLContentForMsgBoard.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                        PackageDefinitionXML = null;

                        objALError = new ALError(ErrorCodes.XML_ELEMENT_MISSING,
                            "There is no package node in the given XPDL file.",
                            ErrorObjectType.Entity,
                            "Entity", ErrorType.Internal, null, (sbXPDLContentForMsgBoard.ToString()));

                        MessageBoard = objALError.Serialize();
                    }
                }
                else
                {
                    sbXPDLContentForMsgBoard.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);
                    PackageDefinitionXML = null;

                    // A board from GetXPDL is returned unchanged. An error is built only when
                    // GetXPDL reported nothing but still gave no node.
                    if (MessageBoard == null)
                    {

                        objALError = new ALError(ErrorCodes.XPDL_FILE_NOT_FOUND,
                        "XPDL file for the given package definition name not found.",
                        ErrorObjectType.Entity,
                        "Entity", ErrorType.Internal, null, (sbXPDLContentForMsgBoard.ToString()));
                        MessageBoard = objALError.Serialize();
                    }
                }

                return MessageBoard;
            }
            catch (Exception Ex)
            {
                PackageDefinitionXML = null;
                sbXPDLContentForMsgBoard.AppendFormat("PackageDefinitionName = {0}", PackageDefinitionName);

                // ErrorType.Unhandled and the exception object separate this case from the
                // missing-node error, which uses the same code.
                objALError = new ALError(ErrorCodes.XML_ELEMENT_MISSING,
                    "Package definition with the given package definition name read failed.",
                    ErrorObjectType.Entity,
                "Entity", ErrorType.Unhandled, Ex, (sbXPDLContentForMsgBoard.ToString()));
                MessageBoard = objALError.Serialize();

                // Logging happens only in the catch path; errors that were found by checks are
                // returned without being logged.
                ExceptionTracing.LogError(TenantName, MessageBoard);
                return MessageBoard;
            }
        }
        /// <summary>
        /// Resolves one WorkflowProcess inside a package found by ID and transforms it with the
        /// same package XSLT. Only the version marked CurrentVersion='Yes' is selected. Errors go
        /// through the AppendError overload that accepts ErrParams, so both IDs travel with the
        /// error.
        /// </summary>
        public string GetProcessDefinitionByID(UInt64 PackageDefinitionID, string ProcessDefinitionID, out string ProcessDefinitionXML)
        {
            string MessageBoard = null;
            XslCompiledTransform XslObj = null;
            XmlNode ProcessNode = null;
            XmlNode XPDLNode = null;
            string InstallDir = null;
            string XPathExpression = null;
            StringBuilder XsltFileName = null;
            Stream strm = null;
            StreamReader sr = null;
            Welbeza.Services.Engines.ALEngineError objErrEngine = null;
            StringDictionary ErrParams = null;

            try
            {
                XsltFileName = new StringBuilder(100);
                strm = new MemoryStream();
                InstallDir = ALCommon.GetInstallationDir();
                XsltFileName.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt", InstallDir);
                XslObj = ALCommon.GetXslCompiledTransformObject(XsltFileName.ToString());

                MessageBoard = GetXPDL(PackageDefinitionID.ToString(), "ID", out XPDLNode);

                if (XPDLNode != null && MessageBoard == null)
                {
                    // Both conditions must hold, so a process whose matching ID exists only in
                    // non-current versions is reported as not found. If several elements match,
                    // the first in document order is used.
                    XPathExpression = "Package/WorkflowProcesses/WorkflowProcess[@Id = '" + ProcessDefinitionID + "' and @CurrentVersion='Yes']";
                    ProcessNode = XPDLNode.SelectSingleNode(XPathExpression);

                    if (ProcessNode != null)
                    {
                        // The selected WorkflowProcess node, not the whole package, is the input
                        // to the transform.
                        XslObj.Transform(ProcessNode, null, strm);

                        strm.Position = 0;
                        sr = new StreamReader(strm);
                        ProcessDefinitionXML = sr.ReadToEnd();

                        strm.Flush();
                        sr.Close();
                    }
                    else
                    {
                        ProcessDefinitionXML = null;
                        ErrParams = new StringDictionary();
                        ErrParams.Add("PackageDefinitionID", PackageDefinitionID.ToString());
                        ErrParams.Add("ProcessDefinitionID", ProcessDefinitionID.ToString());

                        objErrEngine = new Welbeza.Services.Engines.ALEngineError();
                        // ErrParams carries both the package ID and the process ID into the error
                        // entry.
                        objErrEngine.AppendError("PACKAGEDEFINITION_NOPACKAGENODE_FOUND", this.GetType().ToString(), "GetPackageDefinitionByID()", null, ErrParams, null, MessageBoard);
                        MessageBoard = objErrEngine.ErrorCollectionXML;
                    }
                }
                else
                {
                    // Unlike the package methods, this branch always builds an XPDLFILE_NOTFOUND
                    // error. Any board from GetXPDL is passed as the last argument instead of
                    // being returned directly.
                    ProcessDefinitionXML = null;
                    ErrParams = new StringDictionary();
                    ErrParams.Add("PackageDefinitionID", PackageDefinitionID.ToString());
                    ErrParams.Add("ProcessDefinitionID", ProcessDefinitionID.ToString());

                    objErrEngine = new Welbeza.Services.Engines.ALEngineError();
                    objErrEngine.AppendError("PACKAGEDEFINITION_XPDLFILE_NOTFOUND", this.GetType().ToString(), "GetPackageDefinitionByID()",null, ErrParams, null, MessageBoard);
                    MessageBoard = objErrEngine.ErrorCollectionXML;
                }

                return MessageBoard;
            }
            catch (Exception Ex)
            {
                ProcessDefinitionXML = null;
                ErrParams = new StringDictionary();
                ErrParams.Add("PackageDefinitionID", PackageDefinitionID.ToString());
                ErrParams.Add("ProcessDefinitionID", ProcessDefinitionID.ToString());

                objErrEngine = new Welbeza.Services.Engines.ALEngineError();
                // The exception goes in the slot after ErrParams, and the current MessageBoard is
                // passed along as well.
                objErrEngine.AppendError("PACKAGEDEFINITION_READPACKAGE_EXCEPTION_OCCURED", this.GetType().ToString(), "GetPackageDefinitionByID()", null, ErrParams, Ex, MessageBoard);
                MessageBoard = objErrEngine.ErrorCollectionXML;

                ExceptionTracing.LogError(TenantName, MessageBoard);
                return MessageBoard;
            }
        }
        /// <summary>
        /// Resolves the current version of a WorkflowProcess, matched by name, inside a package
        /// that is also found by name. All three error paths use PROCESS_NODE_MISSING; they differ
        /// only in the message and ErrorType. Each one carries both names as detail text.
        /// </summary>
        public string GetProcessDefinitionByName(string PackageDefinitionName, string ProcessDefinitionName, out string ProcessDefinitionXML)
        {
            string MessageBoard = null;
            XslCompiledTransform XslObj = null;
            XmlNode ProcessNode = null;
            XmlNode XPDLNode = null;
            string InstallDir = null;
            string XPathExpression = null;

            StringBuilder XsltFileName = null;
            StringBuilder sbXPDLAndProcessContentForMsgBoard = null;
            Stream strm = null;
            StreamReader sr = null;
            ALError objALError = null;
            try
            {
                XsltFileName = new StringBuilder();
                sbXPDLAndProcessContentForMsgBoard = new StringBuilder();
                strm = new MemoryStream();
                InstallDir = ALCommon.GetInstallationDir();
                XsltFileName.AppendFormat("{0}XSLT\\ProcessDesigner\\Get_PackageXSLT.xslt", InstallDir);
                XslObj = ALCommon.GetXslCompiledTransformObject(XsltFileName.ToString());

                MessageBoard = GetXPDL(PackageDefinitionName, "Name", out XPDLNode);

                if (XPDLNode != null && MessageBoard == null)
                {
                    // The match is on the Name attribute, not Id, and still requires
                    // CurrentVersion='Yes'. If several elements match, the first in document order
                    // is used.
                    XPathExpression = "Package/WorkflowProcesses/WorkflowProcess[@Name = '" + ProcessDefinitionName + "'and @CurrentVersion='Yes']";
                    ProcessNode = XPDLNode.SelectSingleNode(XPathExpression);

                    if (ProcessNode != null)
                    {
                        // As in the other lookups, the output stream must be rewound before
                        // ReadToEnd.
                        XslObj.Transform(ProcessNode, null, strm);

                        strm.Position = 0;
                        sr = new StreamReader(strm);
                        ProcessDefinitionXML = sr.ReadToEnd();

                        strm.Flush();
                        sr.Close();
                    }
                    else
                    {
                        ProcessDefinitionXML = null;
                        sbXPDLAndProcessContentForMsgBoard.AppendFormat("PackageDefinitionName = {0},ProcessDefinitionName = {1}", PackageDefinitionName, ProcessDefinitionName);

                        objALError = new ALError(ErrorCodes.PROCESS_NODE_MISSING,
                        "Process node with the given process name not found.",
                        ErrorObjectType.PROCEDURE,
                        "Entity", ErrorType.Internal, null, (sbXPDLAndProcessContentForMsgBoard.ToString()));
                        MessageBoard = objALError.Serialize();
                    }
                }
                else
                {
                    ProcessDefinitionXML = null;
                    sbXPDLAndProcessContentForMsgBoard.AppendFormat("PackageDefinitionName = {0},ProcessDefinitionName = {1}", PackageDefinitionName, ProcessDefinitionName);

                    // A board from GetXPDL is returned unchanged. An error is built only when
                    // GetXPDL gave neither a node nor an error.
                    if (MessageBoard == null)
                    {
                        objALError = new ALError(ErrorCodes.PROCESS_NODE_MISSING,
                        "XPDL file for the given package definition name not found.",
                        ErrorObjectType.PROCEDURE,
                        "Entity", ErrorType.Internal, null, (sbXPDLAndProcessContentForMsgBoard.ToString()));
                        MessageBoard = objALError.Serialize();
                    }
                }

                return MessageBoard;
            }
            catch (Exception Ex)
            {
                ProcessDefinitionXML = null;

                sbXPDLAndProcessContentForMsgBoard.AppendFormat("PackageDefinitionName = {0},ProcessDefinitionName = {1}", PackageDefinitionName, ProcessDefinitionName);

                // ErrorType.Unhandled and the attached exception separate this case from the two
                // not-found errors, which share its code.
                objALError = new ALError(ErrorCodes.PROCESS_NODE_MISSING,
                    "Process definition with the given package definition name and process definition name read failed.",
                    ErrorObjectType.PROCEDURE,
                "Entity", ErrorType.Unhandled, Ex, (sbXPDLAndProcessContentForMsgBoard.ToString()));
                MessageBoard = objALError.Serialize();

                // The serialized error is logged under TenantName before it is returned.
                ExceptionTracing.LogError(TenantName, MessageBoard);
                return MessageBoard;
            }
        }
    }

}
