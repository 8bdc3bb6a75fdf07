/*
 * Creates an activity instance for a running process and returns null on success, or a serialized
 * ALError XML string on failure. The activity definition is either passed in or looked up from the
 * process definition; PrepareActivityInstanceXML then builds the instance XML, which comes back
 * through the ref parameter InputXML. For an activity that is not a sub-flow, a duration found in
 * an embedded sub-process is copied onto the activity and used to recompute its due date. When
 * asked to, and the activity is neither a start nor an end activity, the activity's duration is
 * added to the process total, percent done is recalculated, and any linked sub-flow activity is
 * updated.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Diagnostic;
using System.IO;
using System.Text;
using System.Security;


namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// PackageDefinitionID and ProcessInstanceID are parsed with Convert.ToUInt64, so
        /// non-numeric text ends in the catch block. On entry InputXML may hold an XML whose
        /// ACTIVITY element carries the matching ActivityDefinitionID attribute. On success it
        /// holds the prepared activity XML. Most error paths set it to null; the sub-flow update
        /// failure returns with the prepared XML still in it.
        /// </summary>
        public string CreateActivity(string PackageDefinitionID, string ProcessDefinitionID, string ActivityDefinitionID, string ProcessInstanceID, XPathNavigator ActivityDefNav, bool CalculatePercentDoneFlag, string Str_SolutionName, ref string InputXML)
        {
            string ReturnErrorXml = null;
            ALError theErrorObject = null;
            string processXML = null;
            string processDefXML = null;
            string workFlowProcessXml = null;
            XPathDocument processDefNXPathDoc = null;
            XmlDocument xmldocWorkFlowProcessData = null;
            StringReader processDefNStringReader = null;
            XmlDocument theInputDocument = null;
            XmlDocument subXmlDocwf = null;
            XmlNode subWFProcessNode = null;
            XmlNode currInstanceID = null;
            XmlNode workFlowProcessNode = null;
            XmlNode subFlowActivityNode = null;
            XmlNode durationNode = null;
            XmlNode activityInfoNode = null;
            XmlNode workFlowProcessInfoNode = null;
            XmlNode durationNode1 = null;
            XmlNode completedDurNode = null;
            XmlNode docEleWFNode = null;
            XPathNavigator processDefnNav = null;
            XPathNavigator theInputNavigator = null;
            XPathNavigator theInputNavigatorSel = null;
            bool IsSubFlow = false;
            bool bStartEndActivity = false;
            bool bOnEntryCustomScript = false;
            string strActivityDuration = null;
            string strActualDuration = null;
            string Str_ProcessInstID = null;
            string strWfProcessDuration = null;
            string strComDuration = null;
            // Stays 0 when the process has no DURATION value, so the new total is then just the
            // activity's own duration.
            UInt64 nWFDuration = 0;
            double dPercentDone = 0;
            DateTime dtpEDate;
            StringBuilder strInXml = null;
            StringBuilder strbuilder = null;
            int nYear = 0;
            int nMonth = 0;
            int nDay = 0;
            UInt64 pDurInSecs;

            try
            {
                xmldocWorkFlowProcessData = new XmlDocument();
                theInputDocument = new XmlDocument();
                XmlDocument xmlDocSub = new XmlDocument();
                subXmlDocwf = new XmlDocument();
                XmlDocument xmlACtivityDurationDoc = new XmlDocument();
                StringBuilder strInputXml = new StringBuilder();

                #region Get Activity Definition Node with ACTIVITYID
                // The process definition is loaded only when the caller gives no navigator. If
                // GetProcessDefinitionByID fails, its error is not kept: ActivityDefNav stays null
                // and the "does not exists" error below is returned instead.
                if (ActivityDefNav == null)
                {
                    //Get Process Definition for Process Def ID
                    ReturnErrorXml = GetProcessDefinitionByID(Convert.ToUInt64(PackageDefinitionID), ProcessDefinitionID, out processDefXML);
                    if (ReturnErrorXml == null)
                    {
                        processDefNStringReader = new StringReader(processDefXML);

                        processDefNXPathDoc = new XPathDocument(processDefNStringReader);
                        processDefnNav = processDefNXPathDoc.CreateNavigator();
                        // Picks the WORKFLOWPROCESS whose WORKFLOWPROCESSID child equals the
                        // definition ID, then the ACTIVITY under PROCESS_ACTIVITY whose ACTIVITYID
                        // text equals ActivityDefinitionID.
                        XPathNavigator processDefnNavigator = processDefnNav.SelectSingleNode("WORKFLOWPROCESS[WORKFLOWPROCESSID='" + ProcessDefinitionID + "']");
                        ActivityDefNav = processDefnNavigator.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID/text()= '" + ActivityDefinitionID + "']");
                    }
                }
                #endregion                

                if (ActivityDefNav != null)
                {
                    #region Code In Try

                    // With no input XML, theInputNavigatorSel stays null and
                    // PrepareActivityInstanceXML gets null for the caller's activity data.
                    if (InputXML != null)
                    {
                        theInputDocument.LoadXml(InputXML);
                        theInputNavigator = theInputDocument.CreateNavigator();
                        theInputNavigatorSel = theInputNavigator.SelectSingleNode("ACTIVITY[@ActivityDefinitionID = '" + ActivityDefinitionID + "']");
                    }
                    // Replaces InputXML through its out parameter and sets IsSubFlow and
                    // bStartEndActivity by ref. Every later step reads these results rather than
                    // the caller's XML.
                    ReturnErrorXml = PrepareActivityInstanceXML(PackageDefinitionID, ProcessDefinitionID, ActivityDefinitionID, ActivityDefNav, theInputNavigatorSel, Str_SolutionName, out InputXML, ProcessInstanceID, ref IsSubFlow, ref bStartEndActivity);
                    if (ReturnErrorXml == null)
                    {
                        #region Start & End Activity
                        if (!IsSubFlow)
                        {
                            // Reloads the document from the prepared XML, since the caller's input
                            // was loaded into it earlier.
                            theInputDocument.LoadXml(InputXML);
                            subWFProcessNode = theInputDocument.SelectSingleNode("ACTIVITY/SUBFLOWACTIVITY");
                            #region Calculation of DueDate & Duration of SubFlowActivity

                            if (subWFProcessNode != null && subWFProcessNode.HasChildNodes)
                            {
                                processXML = subWFProcessNode.InnerXml;
                                subFlowActivityNode = subWFProcessNode.SelectSingleNode("WORKFLOWPROCESS");
                                currInstanceID = subFlowActivityNode.SelectSingleNode("WORKFLOWPROCESSID");
                                Str_ProcessInstID = currInstanceID.InnerText;
                                subWFProcessNode.RemoveChild(subFlowActivityNode);
                                subWFProcessNode.InnerText = Str_ProcessInstID;
                                workFlowProcessInfoNode = subFlowActivityNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                                if (workFlowProcessInfoNode != null && workFlowProcessInfoNode.HasChildNodes)
                                {
                                    durationNode = workFlowProcessInfoNode.SelectSingleNode("DURATION");
                                    // Only a non-empty DURATION of the embedded process's
                                    // WORKFLOWPROCESSINFO is copied into the activity's
                                    // ACTIVITYINFORMATION/DURATION, and it turns on the due date
                                    // recalculation.
                                    if (durationNode != null && durationNode.InnerText != "")
                                    {
                                        activityInfoNode = theInputDocument.SelectSingleNode("ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                        activityInfoNode.InnerText = durationNode.InnerText;
                                        strActualDuration = durationNode.InnerText;
                                        bOnEntryCustomScript = true;
                                    }
                                }
                            }

                            // bOnEntryCustomScript is set only by the branch above, so the due
                            // date changes only when the embedded process carries a duration.
                            if (bOnEntryCustomScript)
                            {
                                DateTime startDate;
                                //Calculation of Mandatory Activity DueDate
                                XmlNode currStartDateNode = theInputDocument.SelectSingleNode("ACTIVITY/STARTDATE");
                                // The start date is built from the YEAR, MONTH and DAY children of
                                // STARTDATE. Without them, today's date with the time dropped is
                                // used.
                                if (currStartDateNode != null && currStartDateNode.HasChildNodes)
                                {
                                    nYear = Convert.ToInt32(currStartDateNode.SelectSingleNode("YEAR").InnerText);
                                    nMonth = Convert.ToInt32(currStartDateNode.SelectSingleNode("MONTH").InnerText);
                                    nDay = Convert.ToInt32(currStartDateNode.SelectSingleNode("DAY").InnerText);
                                    startDate = new DateTime(nYear, nMonth, nDay);
                                }
                                else
                                {
                                    startDate = DateTime.Now.Date;
                                }
                                // The due date from GetDueDate is written into DUEDATE's DAY,
                                // MONTH and YEAR only when DUEDATE exists and has children.
                                // Otherwise the computed date is dropped.
                                GetDueDate(startDate, strActualDuration, out dtpEDate);
                                XmlNode dueDateNode = theInputDocument.SelectSingleNode("ACTIVITY/DUEDATE");
                                if (dueDateNode != null && dueDateNode.HasChildNodes)
                                {
                                    dueDateNode.SelectSingleNode("DAY").InnerText = dtpEDate.Day.ToString();
                                    dueDateNode.SelectSingleNode("MONTH").InnerText = dtpEDate.Month.ToString();
                                    dueDateNode.SelectSingleNode("YEAR").InnerText = dtpEDate.Year.ToString();
                                }
                            }
                            // Finds SUBFLOWACTIVITY again and clears the ID text put there earlier
                            // before restoring the saved process XML.
                            subWFProcessNode = theInputDocument.SelectSingleNode("descendant::ACTIVITY/SUBFLOWACTIVITY");
                            if (subWFProcessNode != null)
                            {
                                subWFProcessNode.InnerText = "";
                                subWFProcessNode.InnerXml = processXML;
                            }
                            // InputXML becomes the outer XML of the first ACTIVITY element in the
                            // document, or null if none is found.
                            theInputNavigator = theInputDocument.CreateNavigator();
                            theInputNavigatorSel = theInputNavigator.SelectSingleNode("descendant::ACTIVITY");
                            if (theInputNavigatorSel != null)
                            {
                                InputXML = theInputNavigatorSel.OuterXml;
                            }
                            else
                            {
                                InputXML = null;
                            }
                            #endregion
                        }
                        #endregion
                        #region Calculation & Updation of Process Duration
                        // This progress update runs only when the caller asks for it and
                        // PrepareActivityInstanceXML did not flag a start or end activity.
                        if (CalculatePercentDoneFlag && !bStartEndActivity)
                        {
                            strInXml = new StringBuilder();
                            // Tells GetProcess which related data to return: the process
                            // information (ID, DURATION, COMPLETEDDURATION) and the
                            // SUBFLOWACTIVITY relation with its ACTIVITYID and
                            // ACTIVITY_INFORMATION ID.
                            strInXml.Append("<ASSOCIATION>" +
                                              @"<WORKFLOWPROCESS_WORKFLOWINFORMATION Type='RELATION'>
																<WORKFLOWPROCESSINFOID/>
																<DURATION/>
																<COMPLETEDDURATION/>
															</WORKFLOWPROCESS_WORKFLOWINFORMATION>
															<SUBFLOWACTIVITY Type='RELATION'>
																<ACTIVITYID/>
																<ACTIVITY_INFORMATION Type='RELATION'>
																	<ACTIVITYINFORMATIONID/>
																</ACTIVITY_INFORMATION>
															</SUBFLOWACTIVITY>
														</ASSOCIATION>");
                            strbuilder = new StringBuilder();
                            strbuilder.Append(@"<WORKFLOWPROCESS>
																<WORKFLOWPROCESSID/>
															</WORKFLOWPROCESS>");
                            // Get Process information. Used later for WFProcessInfoID.
                            // Get Process Info
                            ReturnErrorXml = GetProcess(Convert.ToUInt64(ProcessInstanceID), strInXml.ToString(), strbuilder.ToString(), out workFlowProcessXml);
                            // The three values are read only when GetProcess succeeds. If it
                            // fails, they keep their defaults and docEleWFNode stays null.
                            if (ReturnErrorXml == null)
                            {
                                subXmlDocwf = null;
                                subXmlDocwf = new XmlDocument();
                                subXmlDocwf.LoadXml(workFlowProcessXml);
                                currInstanceID = subXmlDocwf.SelectSingleNode("descendant::WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID");
                                if (currInstanceID != null && currInstanceID.InnerText != "")
                                {
                                    // Despite its name, this variable holds WORKFLOWPROCESSINFOID.
                                    // It is written back as that ID in the update payload below.
                                    strWfProcessDuration = currInstanceID.InnerText;
                                }
                                durationNode = subXmlDocwf.SelectSingleNode("descendant::WORKFLOWPROCESSINFO/DURATION");
                                if (durationNode != null && durationNode.InnerText != "")
                                {
                                    nWFDuration = Convert.ToUInt64(durationNode.InnerText);
                                }
                                completedDurNode = subXmlDocwf.SelectSingleNode("descendant::WORKFLOWPROCESSINFO/COMPLETEDDURATION");
                                if (completedDurNode != null && completedDurNode.InnerText != "")
                                {
                                    strComDuration = completedDurNode.InnerText;
                                }
                                // The root WORKFLOWPROCESS of the GetProcess result is kept so its
                                // SUBFLOWACTIVITY relation can be read after the duration update.
                                docEleWFNode = subXmlDocwf.SelectSingleNode("WORKFLOWPROCESS");
                            }

                            theInputDocument.LoadXml(InputXML);
                            #region Updating Actual Duration of WorkFlowProcessInfo
                            XmlNode startActCurrentNode = theInputDocument.SelectSingleNode("descendant::ACTIVITY/STARTACTIVITY");
                            XmlNode endActCurrentNode = theInputDocument.SelectSingleNode("descendant::ACTIVITY/ENDACTIVITY");
                            // The flags are compared after upper-casing, so "true" and "True" both
                            // count. Only an activity that is neither start nor end adds its
                            // duration.
                            if (startActCurrentNode.InnerText.ToUpper() != "TRUE" && endActCurrentNode.InnerText.ToUpper() != "TRUE")
                            {
                                activityInfoNode = theInputDocument.SelectSingleNode("descendant::ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                //Duration Node Processing
                                if (activityInfoNode != null && activityInfoNode.InnerText != "")
                                {
                                    strActivityDuration = activityInfoNode.InnerText;
                                    // Adds the activity's duration to the process total, for
                                    // example a process DURATION of 3600 plus an activity DURATION
                                    // of 1800 gives 5400. An empty activity duration skips the
                                    // whole update.
                                    nWFDuration = nWFDuration + Convert.ToUInt64(strActivityDuration);
                                    // Builds the update payload in its own document: the process
                                    // ID plus a WORKFLOWPROCESSINFO marked MODIFIED='TRUE' with
                                    // the info ID, the new total and the unchanged completed
                                    // duration.
                                    workFlowProcessNode = xmldocWorkFlowProcessData.CreateElement("WORKFLOWPROCESS");
                                    xmldocWorkFlowProcessData.AppendChild(workFlowProcessNode);
                                    strInputXml = new StringBuilder(100);
                                    strInputXml.AppendFormat(
                                        @"<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                            <PROCESS_INFORMATION TYPE='RELATION'>
                                                                <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
                                                                    <WORKFLOWPROCESSINFOID>{1}</WORKFLOWPROCESSINFOID>
                                                                    <DURATION>{2}</DURATION>
                                                                    <COMPLETEDDURATION>{3}</COMPLETEDDURATION>
                                                                </WORKFLOWPROCESSINFO>
                                                            </PROCESS_INFORMATION>", ProcessInstanceID, strWfProcessDuration, nWFDuration.ToString(), strComDuration);
                                    workFlowProcessNode.InnerXml = strInputXml.ToString();
                                    pDurInSecs = 0;
                                    UInt64 nCompletedDurInSecs = 0;
                                    // If COMPLETEDDURATION was missing, strComDuration is null and
                                    // Convert.ToUInt64 gives 0. CalculatePercentDone then gets the
                                    // payload node, the new total and that completed duration, and
                                    // hands back dPercentDone, which is used for the sub-flow
                                    // update.
                                    ReturnErrorXml = CalculatePercentDone(workFlowProcessNode, nWFDuration, Convert.ToUInt64(strComDuration), false, out dPercentDone, out pDurInSecs, out nCompletedDurInSecs);

                                    if (ReturnErrorXml != null)
                                    {

                                        // This error replaces InputXML with null and skips the
                                        // sub-flow update.
                                        theErrorObject = new ALError(ErrorCodes.UpdateEntityFailed, "Error while updating Process duration.", ErrorObjectType.Entity, "Entity", ErrorType.Application, null, ReturnErrorXml);
                                        ReturnErrorXml = theErrorObject.Serialize();
                                        InputXML = null;
                                    }
                                    #region Updation of SubFlowActivity Duration
                                    // Reads the SUBFLOWACTIVITY relation returned by GetProcess.
                                    // Its ACTIVITY is updated only when no error is pending and
                                    // the relation has content.
                                    subFlowActivityNode = docEleWFNode.SelectSingleNode("SUBFLOWACTIVITY");

                                    //Updating the SubFlow Status
                                    if (ReturnErrorXml == null && subFlowActivityNode != null && subFlowActivityNode.HasChildNodes)
                                    {
                                        durationNode1 = subFlowActivityNode.SelectSingleNode("ACTIVITY");
                                        // Passes the same completed duration, the new process
                                        // total and the recalculated percent. new DateTime(1, 1,
                                        // 1) is DateTime.MinValue.
                                        ReturnErrorXml = UpdateSubFlowActivity(durationNode1, Convert.ToUInt64(strComDuration), nWFDuration, dPercentDone, new DateTime(1, 1, 1));
                                        if (ReturnErrorXml != null)
                                        {
                                            theErrorObject = new ALError(ErrorCodes.CSOperateEntityFailed, "Error while updating SubFlow Activity.", ErrorObjectType.Activity, "Entity", ErrorType.Application, null, ReturnErrorXml);
                                            ReturnErrorXml = theErrorObject.Serialize();
                                            // Returns at once with the wrapped error. Unlike the
                                            // other error paths, InputXML is not cleared here.
                                            return ReturnErrorXml;
                                        }
                                    }
                                    #endregion
                                }
                            }
                            #endregion

                        }
                        #endregion
                    }
                    else
                    {
                        // The error from PrepareActivityInstanceXML is kept as the inner detail of
                        // this creation error.
                        theErrorObject = new ALError(ErrorCodes.CreateEntityFailed, "Activity Creation Fail.", ErrorObjectType.Activity, "Entity", ErrorType.Application, null, ReturnErrorXml);
                        ReturnErrorXml = theErrorObject.Serialize();
                        InputXML = null;
                    }
                    #endregion
                }
                else
                {
                    // Also reached when the process definition lookup failed, because
                    // ActivityDefNav is then still null. The ID passed in is attached as the error
                    // detail.
                    theErrorObject = new ALError(ErrorCodes.CreateEntityFailed, "Activity definition for the given ActivityDefinitionID does not exists in the Package.", ErrorObjectType.Activity, "Entity", ErrorType.Application, null, ActivityDefinitionID);
                    ReturnErrorXml = theErrorObject.Serialize();
                    InputXML = null;
                }
            }
            catch (Exception exc)
            {
                // Any exception is caught here, including failed numeric conversions and missing
                // nodes, and wrapped with whatever InputXML holds at that moment. This is the only
                // path that logs, using the base class's TenantName.
                theErrorObject = new ALError(ErrorCodes.CreateEntityFailed, "Exception while creating activity", ErrorObjectType.Activity, "Entity", ErrorType.System, exc, InputXML);
                ReturnErrorXml = theErrorObject.Serialize();
                ExceptionTracing.LogError(base.TenantName, ReturnErrorXml);
                InputXML = null;
            }

            // Null means the activity was created and InputXML holds its XML; any other value is
            // serialized error XML.
            return ReturnErrorXml;
        }
    }
}
