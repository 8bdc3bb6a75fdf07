/*
 * Schedules marketing-workbench deliverables backward from a due date and manages their tasks.
 * Most of the work is forwarding calls to the ALMarketingWorkBenchWS web service. Each
 * service-bound method resolves the service URL through GetWebServiceURL, points the instance's
 * ALMktWorkbenchWSObj proxy at it and calls the matching operation; when no URL is configured it
 * returns error XML instead. CalculateReverseTimeLine does the most local work: it copies
 * durations from a screen grid into the deliverable XML, sends that XML to the service, and in
 * EDIT mode merges the recalculated dates back. Other methods build XML locally, either a search
 * request for a step's performer group or an update payload handed to UpdateTask for step
 * durations. The rest format contributor names or a file-review URL. Where callers check the
 * returned XML string, an empty result signals success.
 */
#region USING DIRECTIVES

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALMarketingWorkBenchWS;
using System.Xml.Linq;
using System.Text;
using System.Data;
using System.Reflection;
using Welbeza.Solutions.Facade.PMFacade;

#endregion

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        /// <summary>
        /// Takes the deliverable as a WORKFLOWPROCESS tree and a screen grid of ACTIVITYID/DURATION
        /// rows grouped by step id, plus a mode and the process due date. Durations are written
        /// into the deliverable first, then the updated XML is sent to the service, which yields
        /// ProcessDuration, ProcessStartdate and UpdatedDateXML. Returns an empty string on success
        /// or error XML otherwise; exceptions inside are caught and reported as XML rather than
        /// thrown.
        /// </summary>
        public string CalculateReverseTimeLine(ref string DeliverableXML, string ScreenXML, string Mode, DateTime ProcessDueDate, out double ProcessDuration, out DateTime ProcessStartdate, out string UpdatedDateXML)
        {
            XmlDocument objDeliverableXmldoc = null;
            XPathDocument objScreenXpathDoc = null;
            XPathNavigator objScreenNav = null;
            XPathNavigator objScrnActNav = null;
            XPathNavigator objDevActNav = null;
            XPathNavigator tempNavigator = null;
            XPathNodeIterator objWFProcessItr = null;
            XPathNodeIterator ActivityItr = null;
            XPathNodeIterator ProcessActivityItr = null;
            XmlNode parentWorkflowProcessNode = null;
            XmlNode subflowWorkflowProcessNode = null;
            XmlNode udActivityNode = null;
            string str_ActivityId = null;
            string str_Duration = null;
            string str_StepId = null;
            string str_OutputXML = null;
            PMFacadeClass objPMFacadeClass = null;
            XmlNode subflowActInfoNode = null;
            // Keyed by step id, holding the largest duration seen so far for each step whose
            // subflow subcategory is DISCUSSION; values are stored as strings and parsed back on
            // each comparison.
            Hashtable htsubflowWorkflowProcessNode = null;
            Int64 int64Val1 = 0;
            Int64 int64Val2 = 0;
            ALErrorCommon objError = new ALErrorCommon();


            try
            {
                htsubflowWorkflowProcessNode = new Hashtable();

                // UpdatedDateXML is an out parameter, so it gets a value up front; the catch block
                // assigns it again for the failure path.
                UpdatedDateXML = string.Empty;
                // The grid is only read, so a read-only XPathDocument suffices, while the
                // deliverable uses XmlDocument because its nodes are edited in place and
                // serialized again.
                objScreenXpathDoc = new XPathDocument(new System.IO.StringReader(ScreenXML));
                objDeliverableXmldoc = new XmlDocument();
                objScreenNav = objScreenXpathDoc.CreateNavigator();
                // PMFacadeClass is used here only for ConvertDaysToMinutes; every grid duration is
                // parsed as Int64 and passed through it before being stored in the deliverable.
                objPMFacadeClass = new PMFacadeClass(base.SessionID,
                                                  base.UserID,
                                                  base.TenantName,
                                                  base.CurrentLanguage);

                // Each Row is one grid line; its parent Group carries the step id in its
                // GroupByValue attribute.
                objWFProcessItr = objScreenNav.Select("List/Data/Group/Row");

                objDeliverableXmldoc.LoadXml(DeliverableXML);
                // The root WORKFLOWPROCESS; steps sit beneath it as subflow WORKFLOWPROCESS nodes
                // under PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY.
                parentWorkflowProcessNode = objDeliverableXmldoc.SelectSingleNode("WORKFLOWPROCESS");

                while (objWFProcessItr.MoveNext())
                {
                    objScrnActNav = objWFProcessItr.Current;
                    // Both columns are expected on every row; a missing one makes .Value throw,
                    // and the whole call then ends in the catch block with error XML.
                    str_ActivityId = objScrnActNav.SelectSingleNode("Column[@Name='ACTIVITYID']").Value;
                    str_Duration = objScrnActNav.SelectSingleNode("Column[@Name='DURATION']").Value;
                    // The step id is not on the row itself but on the enclosing Group element,
                    // reached through the parent axis.
                    tempNavigator = objScrnActNav.SelectSingleNode("parent::node()");
                    str_StepId = tempNavigator.GetAttribute("GroupByValue", ""); //get step name

                    // Locates the step's subflow process by WORKFLOWPROCESSID; the result is null
                    // when the grid group matches no step, and the DISCUSSION bookkeeping below is
                    // then skipped.
                    subflowWorkflowProcessNode = parentWorkflowProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + str_StepId + "']");
                    //fetch the subflow process according to stepid.

                    if (subflowWorkflowProcessNode != null)
                    {
                        subflowActInfoNode = subflowWorkflowProcessNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY");
                        if (subflowActInfoNode != null)
                        {
                            if (!string.IsNullOrEmpty(subflowActInfoNode.InnerText))
                            {
                                // Only DISCUSSION subflows, compared case-insensitively through
                                // ToUpper, collect a per-step maximum; other subcategories never
                                // enter the table.
                                if (subflowActInfoNode.InnerText.ToUpper() == "DISCUSSION")
                                {
                                    // The first row for a step seeds the table and later rows keep
                                    // the larger value. Example: rows with durations 3, 7 and 5
                                    // for one step leave "7" stored under that step id.
                                    if (!htsubflowWorkflowProcessNode.Contains(str_StepId))
                                    {
                                        htsubflowWorkflowProcessNode.Add(str_StepId, str_Duration);
                                    }
                                    else
                                    {
                                        // Convert.ToInt64 throws on a non-numeric duration, which
                                        // sends the call to the catch block.
                                        int64Val1 = Convert.ToInt64(htsubflowWorkflowProcessNode[str_StepId].ToString());
                                        int64Val2 = Convert.ToInt64(str_Duration);
                                        int64Val1 = Math.Max(int64Val1, int64Val2);
                                        htsubflowWorkflowProcessNode[str_StepId] = int64Val1.ToString();
                                    }
                                }

                            }
                        }
                    }

                    // ACTIVITYID "0" marks a row for the step itself, so its duration goes onto
                    // the subflow process's PROCESS_INFORMATION instead of onto an activity.
                    if (str_ActivityId == "0")
                    {
                        subflowWorkflowProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").InnerText = objPMFacadeClass.ConvertDaysToMinutes((Convert.ToInt64(str_Duration))).ToString();

                    }
                    else
                    {
                        //next build the activity node
                        udActivityNode = parentWorkflowProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + str_ActivityId + "']");

                        // The lookup searches activities two levels down, inside subflow
                        // processes; a row whose activity id is not found there is skipped without
                        // error.
                        if (udActivityNode != null)
                        {
                            udActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").InnerText = objPMFacadeClass.ConvertDaysToMinutes((Convert.ToInt64(str_Duration))).ToString();
                        }
                    }
                }
                //Update the duration of default activity inside subflowprocesses as per the duration stored in the hashtable         
                IDictionaryEnumerator tableEnumerator = htsubflowWorkflowProcessNode.GetEnumerator();
                // This pass runs only after all rows are processed, so for DISCUSSION steps the
                // maximum overwrites any value a row already wrote to the DEFAULT-performer
                // activity.
                while (tableEnumerator.MoveNext())
                {
                    //fetch the subflow process according to stepid.
                    subflowWorkflowProcessNode = parentWorkflowProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + tableEnumerator.Key + "']");

                    if (subflowWorkflowProcessNode != null)
                    {
                        //next fetch the activity inside subflows with perfomer type as default
                        udActivityNode = subflowWorkflowProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/TYPE/text()='DEFAULT']");

                        // Only the first activity whose performer TYPE text is exactly DEFAULT is
                        // updated; a subflow without such an activity keeps its durations
                        // unchanged.
                        if (udActivityNode != null)
                        {
                            udActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").InnerText = objPMFacadeClass.ConvertDaysToMinutes(Convert.ToInt64(tableEnumerator.Value)).ToString();
                        }
                    }
                }
                // Serialized here because the service receives the deliverable by ref and
                // schedules from these updated durations.
                DeliverableXML = objDeliverableXmldoc.OuterXml;

                //call the corresponding facade method
                string strWebServiceUrl = base.GetWebServiceURL("ALMarketingWorkBenchWS");

                //initialize out parameters 
                ProcessDuration = 0;
                // DateTime(1, 1, 1) equals DateTime.MinValue; both values must be definitely
                // assigned before being passed by ref to the proxy.
                ProcessStartdate = new DateTime(1, 1, 1);

                if (!string.IsNullOrEmpty(strWebServiceUrl))
                {
                    // ALMktWorkbenchWSObj is a member of the class rather than a local, so its Url
                    // is set before every call.
                    ALMktWorkbenchWSObj.Url = strWebServiceUrl;
                    // The service may rewrite DeliverableXML through the ref parameter; it also
                    // passes back the computed duration, the start date and an XML of recalculated
                    // dates.
                    str_OutputXML = ALMktWorkbenchWSObj.CalculateReverseTimeLine(ref DeliverableXML, Mode, ProcessDueDate, ref ProcessDuration, ref ProcessStartdate, ref UpdatedDateXML);
                }
                else
                {
                    str_OutputXML = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                }
                // An empty result means the service succeeded; on error the caller gets the error
                // XML together with the deliverable as passed back by the service.
                if (string.IsNullOrEmpty(str_OutputXML))
                {
                    // Only in EDIT mode are the recalculated dates merged into the local document.
                    // DeliverableXML is then replaced by that document, so the version the service
                    // passed back through ref is not kept in this mode.
                    if (Mode.ToUpper() == "EDIT")
                    {
                        objScreenXpathDoc = null;
                        objScreenXpathDoc = new XPathDocument(new System.IO.StringReader(UpdatedDateXML));
                        objScreenNav = objScreenXpathDoc.CreateNavigator();
                        // Walks every ACTIVITY anywhere in the returned date XML and copies its
                        // values onto the activity with the same ACTIVITYID in the deliverable.
                        ActivityItr = objScreenNav.Select("descendant::ACTIVITY");
                        while (ActivityItr.MoveNext())
                        {
                            objDevActNav = ActivityItr.Current;

                            str_ActivityId = objDevActNav.SelectSingleNode("ACTIVITYID").Value;

                            // Runs while parentWorkflowProcessNode still points at the root
                            // process; the process loop below reassigns that variable, so the two
                            // loops must stay in this order.
                            udActivityNode = parentWorkflowProcessNode.SelectSingleNode("descendant::ACTIVITY[ACTIVITYID='" + str_ActivityId + "']");

                            // InnerXml rather than InnerText copies any child markup of the date
                            // elements along with their text.
                            udActivityNode.SelectSingleNode("STARTDATE").InnerXml = objDevActNav.SelectSingleNode("STARTDATE").InnerXml;
                            udActivityNode.SelectSingleNode("DUEDATE").InnerXml = objDevActNav.SelectSingleNode("DUEDATE").InnerXml;
                            // DURATION is optional in the returned XML; when it is absent, the
                            // value written earlier from the grid stays in place.
                            if (objDevActNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION") != null)
                                udActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").InnerText = objDevActNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
                        }

                        // A second pass does the same for every WORKFLOWPROCESS, copying the
                        // process-level STARTDATE, DUEDATE and DURATION by WORKFLOWPROCESSID.
                        ProcessActivityItr = objScreenNav.Select("descendant::WORKFLOWPROCESS");
                        while (ProcessActivityItr.MoveNext())
                        {
                            objDevActNav = ProcessActivityItr.Current;

                            str_StepId = objDevActNav.SelectSingleNode("WORKFLOWPROCESSID").Value;

                            // The search starts from the document root, so each iteration finds
                            // its process regardless of what the previous iteration assigned.
                            parentWorkflowProcessNode = objDeliverableXmldoc.SelectSingleNode("descendant::WORKFLOWPROCESS[WORKFLOWPROCESSID='" + str_StepId + "']");

                            // Unlike the activity DURATION above, all three process-level elements
                            // are read and written without a null check, so they must exist on
                            // both sides.
                            parentWorkflowProcessNode.SelectSingleNode("STARTDATE").InnerXml = objDevActNav.SelectSingleNode("STARTDATE").InnerXml;
                            parentWorkflowProcessNode.SelectSingleNode("DUEDATE").InnerXml = objDevActNav.SelectSingleNode("DUEDATE").InnerXml;
                            parentWorkflowProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").InnerXml = objDevActNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").InnerXml;

                        }
                        //set the updated deliverable
                        DeliverableXML = objDeliverableXmldoc.OuterXml;
                    }
                }
                return str_OutputXML;
            }

            catch (Exception ex)
            {
                // Every out value is reset so callers see a MinValue start date, zero duration and
                // empty date XML alongside the error collection.
                ProcessDueDate = new DateTime(1, 1, 1);
                ProcessStartdate = new DateTime(1, 1, 1);
                ProcessDuration = 0;
                UpdatedDateXML = string.Empty;
                // The failure is recorded under a fixed error code with the method name and
                // exception, and the collected ErrorCollectionXML becomes the return value.
                objError.AppendError("MWBFACADE_DELIVERABLE_REVERSETIMELINE_FAILED", null,
                                     "CalculateReverseTimeLine", ex, ex.Message);
                str_OutputXML = objError.ErrorCollectionXML;
                return str_OutputXML;
            }
        }

        /// <summary>
        /// Passes a subflow activity id, its information id, the new dates, the duration and the
        /// input XML straight to the service and returns its XML; nothing is processed locally.
        /// </summary>
        public string UpdateReverseTimeLine(string SubflowActivityID, string SubflowActInfoID, DateTime StartDate, DateTime DueDate,
                                            string Duration, string InputXML)
        {
            string strWebServiceUrl;
            try
            {

                strWebServiceUrl = base.GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWebServiceUrl))
                {
                    ALMktWorkbenchWSObj.Url = strWebServiceUrl;

                    return ALMktWorkbenchWSObj.UpdateReverseTimeLine(SubflowActivityID, SubflowActInfoID, StartDate, DueDate, Duration, InputXML);
                }
                else
                {
                    return ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Forwards deliverable creation with a reverse timeline to the service. The returned
        /// string and the OutPutXML ref parameter are separate: the return comes from the service
        /// call, while OutPutXML and IsStartDateBeyondProject travel by ref. There is no try/catch,
        /// so proxy exceptions reach the caller directly.
        /// </summary>
        public string CalculateReverseTLAndCareateDeliverable(string InputXML, DateTime dt_ProcessDueDate, DateTime dt_ProjectStartDate, string PackageDefID, string ProcessDefID,
                                                                    string ParentProjectID, string ListOfPredecessors, string[][] strA_SolutionConfig,
                                                                    ref string OutPutXML, ref bool IsStartDateBeyondProject)
        {
            string strWebServiceUrl;
            string OutputXML;

            //Boiler plate code to get the Webservice URL
            strWebServiceUrl = base.GetWebServiceURL("ALMarketingWorkBenchWS");

            if (!string.IsNullOrEmpty(strWebServiceUrl))
            {
                ALMktWorkbenchWSObj.Url = strWebServiceUrl;

                OutputXML = ALMktWorkbenchWSObj.CalculateReverseTLAndCareateDeliverable(InputXML, dt_ProcessDueDate, dt_ProjectStartDate, PackageDefID, ProcessDefID, ParentProjectID, ListOfPredecessors, strA_SolutionConfig, ref OutPutXML, ref IsStartDateBeyondProject);
            }
            else
            {
                // When no URL is configured, both ref parameters are left exactly as the caller
                // passed them.
                OutputXML = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
            }
            return OutputXML;
        }

        /// <summary>
        /// Returns false when DelEndDate falls on a non-working day under the tenant's WORKINGDAYS
        /// setting. Example: a Saturday gives false with 5 working days but true with 6, and any
        /// other setting, such as 7, accepts every day.
        /// </summary>
        public bool ValidateEndDate(DateTime DelEndDate)
        {
            string strWorkingDays = null;
            XPathNavigator ConfigNav = null;
            XPathNavigator tenantSettingsNav = null;
            XmlNode tenantSettingsNode = null;

            try
            {
                // Reads the tenant node CONFIGURATION/DATECALCULATION. A childless node, a missing
                // WORKINGDAYS child or an empty value all fall back to "5".
                Welbeza.ALCommon.GetTenantSettingNode(TenantName, "CONFIGURATION/DATECALCULATION", out tenantSettingsNode);
                ConfigNav = tenantSettingsNode.CreateNavigator();
                if (ConfigNav != null)
                {
                    if (ConfigNav.HasChildren)
                    {
                        tenantSettingsNav = ConfigNav.SelectSingleNode("WORKINGDAYS");
                        if (tenantSettingsNav != null && !string.IsNullOrEmpty(tenantSettingsNav.Value))
                            strWorkingDays = tenantSettingsNav.Value;
                        else
                            strWorkingDays = "5";
                    }
                    else
                    {
                        strWorkingDays = "5";
                    }
                }
                else
                {
                    strWorkingDays = "5";
                }
                // If the WorkingDays is 5 then check the End date is not SaturDay Or SunDay
                if (Convert.ToInt32(strWorkingDays) == 5)
                {
                    if (DelEndDate.DayOfWeek == DayOfWeek.Sunday || DelEndDate.DayOfWeek == DayOfWeek.Saturday)
                    {
                        return false;
                    }
                }
                // If the WorkingDays it is 6 then check the End date is not Sunday
                else if (Convert.ToInt32(strWorkingDays) == 6)
                {
                    if (DelEndDate.DayOfWeek == DayOfWeek.Sunday)
                    {
                        return false;
                    }
                }
                // Reached for working-day values other than 5 or 6, and for 5 or 6 when the date
                // is a working day; a non-numeric setting makes Convert.ToInt32 throw instead, and
                // that exception is rethrown.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds which group performs a step. It searches the ACTIVITY entity for ACTIVITYID equal
        /// to str_StepID and reads the selected performer type. str_GroupIDList receives that
        /// type's group id, or "EVERYONE" for user-type performers or when no group is linked. The
        /// return value is the search error XML, empty on success.
        /// </summary>
        public string GetPredefinedGroups(string str_StepID, out string str_GroupIDList)
        {
            XPathDocument predefprocessXmlDoc = null;
            string predefprocessXml = null;
            StringBuilder TaskXML = null;
            string OutPutXML = null;
            SearchConfiguration objSearchConfiguration = null;

            try
            {
                // Stays null when the search returns an error or no data.
                str_GroupIDList = null;

                TaskXML = new StringBuilder(150);

                objSearchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);

                // The request selects ACTIVITYID, the ACTIVITY_PERFORMERTYPE relation
                // (PERFORMERTYPEID, TYPE, ISSELECTED) and the nested PERFORMERTYPE_GROUP (GROUPID,
                // ISDELETED), with AUTHORIZATIONREQUIRED set to FALSE. The step id is escaped
                // through SecurityElement.Escape before being embedded as the filter value.
                TaskXML.AppendFormat(@"<SEARCH>
															    <SESSIONINFO SessionID='" + SessionID + "' UserID='" + UserID
+ "' TenantName='" + TenantName + "' Language='" + CurrentLanguage + @"'/>
                                                <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
																				<PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
																				    <EXPRESSION>
																					    <FIELDNAME>ACTIVITYID</FIELDNAME>
																					    <ALIAS>ACTIVITYID</ALIAS>
																				    </EXPRESSION>
																			    </SELECTLIST>
                                                <RELATIONSHIP NAME='ACTIVITY_PERFORMERTYPE'>
                                                    <SELECTLIST>
																					    <EXPRESSION>
																						    <FIELDNAME>PERFORMERTYPEID</FIELDNAME>
																						    <ALIAS>PERFORMERTYPEID</ALIAS>
																					    </EXPRESSION>
                                                        <EXPRESSION>
																						    <FIELDNAME>TYPE</FIELDNAME>
																						    <ALIAS>TYPE</ALIAS>
																					    </EXPRESSION>
                                                        <EXPRESSION>
																						    <FIELDNAME>ISSELECTED</FIELDNAME>
																						    <ALIAS>ISSELECTED</ALIAS>
																					    </EXPRESSION>
																				    </SELECTLIST>	
                                                    <RELATIONSHIP NAME='PERFORMERTYPE_GROUP'>
                                                        <SELECTLIST>
																					        <EXPRESSION>
																						        <FIELDNAME>GROUPID</FIELDNAME>
																						        <ALIAS>GROUPID</ALIAS>
																					        </EXPRESSION>
                                                            <EXPRESSION>
																						        <FIELDNAME>ISDELETED</FIELDNAME>
																						        <ALIAS>ISDELETED</ALIAS>
																					        </EXPRESSION>
																				        </SELECTLIST>	
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
																				<FILTERLIST>
																					<FILTER>																				
																						<EXPRESSION>ACTIVITYID</EXPRESSION>
																						<OPERATOR>EQUALTO</OPERATOR>
																						<EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_StepID) + @"</EXPRESSIONVALUE>
																						<ISCASESENSITIVE>False</ISCASESENSITIVE>
																					</FILTER>
																				</FILTERLIST>																																																					
																			</TARGETENTITY>
																		</SEARCH>");


                // GetHierarchialData returns error XML as its result and delivers the hierarchical
                // data through the ref argument, hence the two checks below.
                OutPutXML = objSearchConfiguration.GetHierarchialData(TaskXML.ToString(), ref predefprocessXml);


                if (string.IsNullOrEmpty(OutPutXML) && !string.IsNullOrEmpty(predefprocessXml))
                {
                    predefprocessXmlDoc = new XPathDocument(new System.IO.StringReader(predefprocessXml));

                    XPathNavigator activityNav = predefprocessXmlDoc.CreateNavigator();
                    // Takes the first performer type whose ISSELECTED text is 1; the TYPE
                    // comparison below is case-insensitive.
                    XPathNavigator currActivityNode = activityNav.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text()='1']");
                    if (currActivityNode.SelectSingleNode("TYPE").Value.ToUpper() == "USER")
                    {
                        str_GroupIDList = "EVERYONE";
                    }
                    else if (currActivityNode.SelectSingleNode("PERFORMERTYPE_GROUP") != null)
                    {
                        // Only the first linked group's GROUPID is returned.
                        str_GroupIDList = currActivityNode.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP/GROUPID").Value;
                    }
                    else
                        str_GroupIDList = "EVERYONE";

                }

                return OutPutXML;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Applies a new step duration to every middle activity of a step; nav_TaskProcess must
        /// expose WORKFLOWPROCESS as a child. The helper validates the duration against the step's
        /// ORGSTARTDATE and yields the duration value and an alert flag. Nothing is updated, and
        /// null is returned, when the alert is raised, the new duration is empty, or the step has
        /// no middle activities.
        /// </summary>
        public string UpdateStepDuration(XPathNavigator nav_TaskProcess, string str_NewStepDuration, ref bool bool_GiveAlert)
        {
            string OutPutXML = null;
            StringBuilder TaskXML = null;
            XPathNodeIterator newNodes = null;
            string str_TaskXML = null;
            long long_duration = 0;
            MWB_Helper objHelper = null;

            try
            {
                TaskXML = new StringBuilder(100);

                objHelper = new MWB_Helper(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                // With an empty duration the helper is not called, so bool_GiveAlert keeps the
                // caller's value.
                if (!string.IsNullOrEmpty(str_NewStepDuration))
                {
                    //validate against the original step start date
                    objHelper.ValidateDueDate(nav_TaskProcess, str_NewStepDuration, out bool_GiveAlert, out long_duration, "ORGSTARTDATE");
                    //update the multiple activites
                    if (bool_GiveAlert == false)
                    {
                        // Selects activities whose STARTACTIVITY and ENDACTIVITY are both FALSE,
                        // compared case-insensitively through translate, so the step's start and
                        // end activities are left untouched.
                        newNodes = nav_TaskProcess.Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[translate(STARTACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='FALSE' and  translate(ENDACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='FALSE']");

                        if (newNodes.Count > 0)
                        {
                            // The payload marks each activity and its information node
                            // MODIFIED='TRUE' and gives all of them the same long_duration.
                            // Example: a step with a start, two middle activities and an end
                            // produces two ACTIVITY entries.
                            TaskXML.Append(@"<WORKFLOWPROCESS>
                                                    <WORKFLOWPROCESSID>" + nav_TaskProcess.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").Value + @"</WORKFLOWPROCESSID>
                                                     <PROCESS_ACTIVITY TYPE='RELATION'>");

                            foreach (XPathNavigator nav_Node in newNodes)
                            {

                                TaskXML.Append(@"<ACTIVITY MODIFIED='TRUE'>
                                                         <ACTIVITYID>" + nav_Node.SelectSingleNode("ACTIVITYID").Value + @"</ACTIVITYID>
                                                         <ACTIVITY_INFORMATION TYPE='RELATION'>
                                                            <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                                <ACTIVITYINFORMATIONID>" + nav_Node.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value + @"</ACTIVITYINFORMATIONID>
                                                                    <DURATION>" + long_duration.ToString() + @"</DURATION>
                                                            </ACTIVITYINFORMATION>
                                                         </ACTIVITY_INFORMATION>
                                                       </ACTIVITY>");
                            }

                            TaskXML.Append(@"</PROCESS_ACTIVITY>
                                            </WORKFLOWPROCESS>");
                        }

                        // The builder is non-empty only when middle activities were found, so
                        // UpdateTask is not called for a step without them.
                        if (TaskXML.Length > 0)
                        {
                            str_TaskXML = TaskXML.ToString();
                            // UpdateTask receives the step id, the StepDurationUpdated event and
                            // the payload by ref; its result becomes this method's result.
                            OutPutXML = UpdateTask(nav_TaskProcess.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").Value, true, MWB_TimeLineEvents.StepDurationUpdated, false,
                                                   ref str_TaskXML);
                        }

                    }
                }

                return OutPutXML;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Asks the service to reopen the given process; returns its XML or a localized not-found
        /// error.
        /// </summary>
        public string ReopenProcess(string ProcessID)
        {
            string OutputXML;
            string strWebServiceUrl;

            try
            {
                strWebServiceUrl = base.GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWebServiceUrl))
                {
                    ALMktWorkbenchWSObj.Url = strWebServiceUrl;

                    OutputXML = ALMktWorkbenchWSObj.ReopenProcess(ProcessID);
                }
                else
                {
                    OutputXML = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                }

                return OutputXML;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds a comma-separated list of distinct contributor names for one activity. Only the
        /// first node of the iterator is used: its OuterXml is parsed, and USER elements are taken
        /// from ACTIVITY/ACTIVITY_CONTRIBUTOR beneath it, so that node must wrap the ACTIVITY
        /// element. Returns an empty string when there are no contributors.
        /// </summary>
        public string GetTaskContributors(object obj_Data)
        {
            XElement objContributorsXEl = null;
            List<string> strList = null;
            XElement ContributorIdxEl = null;
            string strContributorId = null;
            MWB_Helper objHelper = null;
            IEnumerable<XElement> contributorElements = null;
            string strContributorNames = "";
            string objData = null;
            Type obj_Type = null;
            // handling Mono framework exception
            XPathNodeIterator obj_PathNavigator = null;


            try
            {
                obj_Type = obj_Data.GetType();
                // An object whose runtime type name contains XPathArrayIterator is rebuilt through
                // a public constructor taking the original object; any other object is cast
                // directly and must be an XPathNodeIterator.
                if (obj_Type != null && obj_Type.ToString().Contains("XPathArrayIterator"))
                {
                    obj_PathNavigator = (XPathNodeIterator)Activator.CreateInstance(obj_Type, BindingFlags.Instance | BindingFlags.CreateInstance | BindingFlags.Public, null, new object[] { obj_Data }, null);
                }
                else
                {
                    obj_PathNavigator = (XPathNodeIterator)obj_Data;
                }
                if (obj_PathNavigator != null)
                {
                    if (obj_PathNavigator.MoveNext())
                    {
                        objData = ((XPathNodeIterator)obj_PathNavigator).Current.OuterXml;
                    }
                    strList = new List<string>();
                    objHelper = new MWB_Helper(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                    objContributorsXEl = XElement.Load(XmlReader.Create(new System.IO.StringReader(objData)));
                    contributorElements = objContributorsXEl.XPathSelectElements("ACTIVITY/ACTIVITY_CONTRIBUTOR/USER");
                    foreach (XElement contEl in contributorElements)
                    {
                        ContributorIdxEl = contEl.Element("USERID");
                        if (ContributorIdxEl != null)
                        { strContributorId = ContributorIdxEl.Value; }
                        // Duplicates are detected by USERID, so a user listed twice is named once,
                        // and the name itself comes from getUserName on the USER element. Example:
                        // ids U1, U2, U1 produce two names separated by ", ".
                        if (!strList.Contains(strContributorId))
                        {
                            if (!string.IsNullOrEmpty(strContributorNames))
                            { strContributorNames = strContributorNames + ", " + objHelper.getUserName(contEl.CreateNavigator()); }
                            else
                            { strContributorNames = objHelper.getUserName(contEl.CreateNavigator()); }
                            strList.Add(strContributorId);
                        }
                    }
                }
                return strContributorNames;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Works like GetTaskContributors but walks every node of the iterator, each being a user
        /// node with a USERID. When PerformerType is RESOURCECATEGORY, compared case-insensitively,
        /// localized obsolete and primary-contributor labels are appended after the matching name.
        /// </summary>
        public string GetStepContributors(object obj_Data, string PrimaryContributorId, string PerformerType)
        {
            List<string> strList = null;
            string strContributorId = null;
            MWB_Helper objHelper = null;
            string strContributorNames = "";
            Type obj_Type = null;
            // handling Mono framework exception
            XPathNodeIterator obj_PathNavigator = null;
            string OBSOLETE_FLAG = null;
            try
            {
                obj_Type = obj_Data.GetType();
                if (obj_Type != null && obj_Type.ToString().Contains("XPathArrayIterator"))
                {
                    obj_PathNavigator = (XPathNodeIterator)Activator.CreateInstance(obj_Type, BindingFlags.Instance | BindingFlags.CreateInstance | BindingFlags.Public, null, new object[] { obj_Data }, null);
                }
                else
                {
                    obj_PathNavigator = (XPathNodeIterator)obj_Data;
                }

                if (obj_PathNavigator != null)
                {
                    strList = new List<string>();
                    while (obj_PathNavigator.MoveNext())
                    {
                        strContributorId = ((XPathNodeIterator)obj_PathNavigator).Current.SelectSingleNode("USERID").Value;

                        //Display the obsolete user name
                        if (((XPathNodeIterator)obj_PathNavigator).Current.SelectSingleNode("RESOURCEDEF_USER/RESOURCEDEF/ISOBSOLETE") != null)
                            OBSOLETE_FLAG = ((XPathNodeIterator)obj_PathNavigator).Current.SelectSingleNode("RESOURCEDEF_USER/RESOURCEDEF/ISOBSOLETE").Value;
                        else
                            OBSOLETE_FLAG = "";
                        objHelper = new MWB_Helper(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                        // Deduplication is by USERID, and labels are added only on a user's first
                        // occurrence.
                        if (!strList.Contains(strContributorId))
                        {
                            if (!string.IsNullOrEmpty(strContributorNames))
                            { strContributorNames = strContributorNames + ", " + objHelper.getUserName(((XPathNodeIterator)obj_PathNavigator).Current.CreateNavigator()); }
                            else
                            { strContributorNames = objHelper.getUserName(((XPathNodeIterator)obj_PathNavigator).Current.CreateNavigator()); }

                            //Display the obsolete user name
                            if (!string.IsNullOrEmpty(OBSOLETE_FLAG) && OBSOLETE_FLAG.Equals("1") && PerformerType.ToUpper().Equals("RESOURCECATEGORY"))
                                strContributorNames = strContributorNames + " (" + Localization.GetString("ALResource", TenantName, "Obsolete_Shared") + ")";

                            // Both labels can follow one name, the obsolete label first. Example:
                            // a primary contributor whose ISOBSOLETE is 1 reads as the name, then
                            // the obsolete label in parentheses, then the primary label in
                            // parentheses.
                            if (strContributorId == PrimaryContributorId && PerformerType.ToUpper().Equals("RESOURCECATEGORY"))
                                strContributorNames = strContributorNames + " (" + Localization.GetString("ALResource", TenantName, "WB_PrimaryContributor_Shared") + ")";

                            strList.Add(strContributorId);
                        }
                    }
                }
                return strContributorNames;
            }

            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds the encoded relative URL of the file-review details page for a process. When
        /// str_ProcessID is empty it is looked up from str_ActivityID, which is otherwise unused.
        /// Session, user, tenant, language and the SHOWSTEPTITLE setting go into the query string.
        /// </summary>
        public string CreateFileReviewDetailsURL(string str_ProcessID, string str_ActivityID)
        {
            StringBuilder strTemp = null;
            string str_ShowActivityName = null;
            string ShowSummaryValue = null;
            ALSolutionCommon objALSolutionCommon = null;

            if (String.IsNullOrEmpty(str_ProcessID))
            {
                str_ProcessID = GetProcessIDforActivity(str_ActivityID);
            }

            ReadSolutionConfiguration("MARKETINGWORKBENCH", "SHOWSTEPTITLE", out str_ShowActivityName);
            ReadSolutionConfiguration("MARKETINGWORKBENCH", "SUMMARYVALUENAMEDHIERARCHY", out ShowSummaryValue);

            strTemp = new StringBuilder(100);

            strTemp.Append("/" + TenantName + "/Widgets/PM_MultipleFile_ApprovalsWidget/ASPX/FileReviewDetails.aspx?SessionID=" + SessionID +
                                "&UserID=" + UserID + "&TenantName=" + TenantName + "&Language=" + CurrentLanguage +
                                "&ShowActivityName=" + str_ShowActivityName + "&ProcessID=" + str_ProcessID);

            // SUMMARYVALUENAMEDHIERARCHY decides the flag: a value adds SummaryValueExists=True
            // plus SummaryValueNH, while an empty one adds only SummaryValueExists=False.
            if (!string.IsNullOrEmpty(ShowSummaryValue))
                strTemp.Append("&SummaryValueExists=True&SummaryValueNH=" + ShowSummaryValue);
            else
                strTemp.Append("&SummaryValueExists=False");

            objALSolutionCommon = new ALSolutionCommon();

            // The whole assembled URL is encoded once, through
            // ALSolutionCommon.EncodeURLForResponseRedirects.
            return objALSolutionCommon.EncodeURLForResponseRedirects(strTemp.ToString());

        }

        /// <summary>
        /// Asks the service to set a baseline for the deliverable; returns its XML or a localized
        /// not-found error.
        /// </summary>
        public string SetBaseline(string DeliverableID)
        {
            string OutputXML;
            string strWebServiceUrl;
            try
            {
                strWebServiceUrl = base.GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWebServiceUrl))
                {
                    ALMktWorkbenchWSObj.Url = strWebServiceUrl;

                    OutputXML = ALMktWorkbenchWSObj.SetBaseline(DeliverableID);
                }
                else
                {
                    OutputXML = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                }

                return OutputXML;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Forwards task creation to the service. Unlike the methods above, the not-found error
        /// here is a fixed English message rather than a localized resource. OutPutXML is passed by
        /// ref separately from the returned XML.
        /// </summary>
        public string CreateTask(string InputXML, string PackageDefinitionID, string ProcessDefinitionID, string ParentDeliverableID, string PredecessorListXML, string AdditionalInfo, ref string OutPutXML)
        {
            string OutputXML;
            string strWebServiceUrl;

            try
            {
                strWebServiceUrl = base.GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWebServiceUrl))
                {
                    ALMktWorkbenchWSObj.Url = strWebServiceUrl;

                    OutputXML = ALMktWorkbenchWSObj.CreateTask(InputXML, PackageDefinitionID, ProcessDefinitionID, ParentDeliverableID, PredecessorListXML, AdditionalInfo, ref OutPutXML);
                }
                else
                {
                    OutputXML = ALSolutionCommon.PrepareErrorXML("ALMarketingWorkBench webservice not found");
                }
                return OutputXML;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Forwards a visual-workflow deliverable update. DeliverableInputXML is passed by ref to
        /// the service and CalculateTimeline is forwarded as given; the not-found error is again a
        /// fixed English message.
        /// </summary>
        public string UpdateDeliverableForVisualWorkflow(string DeliverableID, string SubflowActivityID, bool CalculateTimeline, ref string DeliverableInputXML)
        {
            string OutputXML;
            string strWebServiceUrl;
            try
            {
                strWebServiceUrl = base.GetWebServiceURL("ALMarketingWorkBenchWS");

                if (!string.IsNullOrEmpty(strWebServiceUrl))
                {
                    ALMktWorkbenchWSObj.Url = strWebServiceUrl;

                    OutputXML = ALMktWorkbenchWSObj.UpdateDeliverableForVisualWorkflow(DeliverableID, SubflowActivityID, CalculateTimeline, ref DeliverableInputXML);
                }
                else
                {
                    OutputXML = ALSolutionCommon.PrepareErrorXML("ALMarketingWorkBench webservice not found");
                }
                return OutputXML;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
