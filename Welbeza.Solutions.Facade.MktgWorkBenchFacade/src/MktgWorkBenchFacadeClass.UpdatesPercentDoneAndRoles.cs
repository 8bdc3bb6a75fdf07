#region Using
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.InfrastructureFacade;
using Welbeza.Solutions.Facade.PMFacade;
#endregion

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        #region UpdateTask / UpdateDeliverable / UpdateProject
        /// <summary>
        /// Updates the task (WORKFLOWPROCESS XML; its WORKFLOWPROCESSID is set to TaskID when missing).
        /// CANCEL also cancels the task's steps that are not completed. With CalculateTimeline the task's
        /// due date follows from its start date and its steps' durations. Null or error XML.
        /// </summary>
        public string UpdateTask(string TaskID, bool CalculateTimeline, MWB_TimeLineEvents TimeLineEvent, bool SendNotification, ref string TaskXML)
        {
            XmlDocument xmlDoc = null;
            XmlElement xmlProcess = null;
            string str_TaskActivities = null;
            string str_Error = null;
            try
            {
                xmlDoc = LoadProcessXML(TaskXML, TaskID, out xmlProcess);
                if (TimeLineEvent == MWB_TimeLineEvents.CANCEL)
                {
                    str_Error = GetTaskActivities(TaskID, null, null, out str_TaskActivities);
                    if (!string.IsNullOrEmpty(str_Error))
                        return str_Error;
                    AppendStepStatus(xmlProcess, str_TaskActivities, "Cancelled");
                }
                TaskXML = xmlDoc.OuterXml;
                return UpdateProcessAndTimeline(TimeLineEvent, CalculateTimeline, SendNotification, ref TaskXML);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Updates the deliverable (WORKFLOWPROCESS XML with its WORKFLOWPROCESSID). When its last predecessor
        /// is removed (PredecessorRemoved_StartOnEntry) it starts on the next working day from today.
        /// </summary>
        public string UpdateDeliverable(bool CalculateTimeline, MWB_TimeLineEvents TimeLineEvent, ref string DeliverableXML)
        {
            return UpdateParentProcess(CalculateTimeline, TimeLineEvent, ref DeliverableXML);
        }

        /// <summary>Updates the project (WORKFLOWPROCESS XML with its WORKFLOWPROCESSID), as UpdateDeliverable.</summary>
        public string UpdateProject(bool CalculateTimeline, MWB_TimeLineEvents TimeLineEvent, ref string ProjectXML)
        {
            return UpdateParentProcess(CalculateTimeline, TimeLineEvent, ref ProjectXML);
        }

        private string UpdateParentProcess(bool CalculateTimeline, MWB_TimeLineEvents TimeLineEvent, ref string ProcessXML)
        {
            XmlElement xmlProcess = null;
            XmlDocument xmlDoc = LoadProcessXML(ProcessXML, null, out xmlProcess);
            if (xmlProcess.SelectSingleNode("WORKFLOWPROCESSID[normalize-space(.)!='']") == null)
                return ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_ProcessIDMissing"));
            if (TimeLineEvent == MWB_TimeLineEvents.PredecessorRemoved_StartOnEntry && xmlProcess.SelectSingleNode("STARTDATE") == null)
            {
                DateTime dt_Start = DateTime.Today;
                while (!MWB_Helper.IsWorkingDay(dt_Start))
                    dt_Start = dt_Start.AddDays(1);
                xmlProcess.AppendChild(DateNode(xmlDoc, "STARTDATE", dt_Start));
            }
            ProcessXML = xmlDoc.OuterXml;
            return UpdateProcessAndTimeline(TimeLineEvent, CalculateTimeline, false, ref ProcessXML);
        }

        private string UpdateProcessAndTimeline(MWB_TimeLineEvents TimeLineEvent, bool CalculateTimeline, bool SendNotification, ref string ProcessXML)
        {
            PMFacadeClass objPMFacade = new PMFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
            return objPMFacade.UpdateProcess(CalculateTimeline && TimeLineEvent != MWB_TimeLineEvents.None, SendNotification, ref ProcessXML);
        }

        private static XmlDocument LoadProcessXML(string ProcessXML, string ProcessID, out XmlElement ProcessNode)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(ProcessXML);
            ProcessNode = (XmlElement)xmlDoc.SelectSingleNode("descendant-or-self::WORKFLOWPROCESS");
            if (ProcessNode == null)
                throw new ArgumentException("The XML holds no WORKFLOWPROCESS.", "ProcessXML");
            if (!string.IsNullOrEmpty(ProcessID) && ProcessNode.SelectSingleNode("WORKFLOWPROCESSID[normalize-space(.)!='']") == null)
            {
                if (ProcessNode["WORKFLOWPROCESSID"] != null)
                    ProcessNode.RemoveChild(ProcessNode["WORKFLOWPROCESSID"]);
                XmlElement xmlID = xmlDoc.CreateElement("WORKFLOWPROCESSID");
                xmlID.InnerText = ProcessID;
                ProcessNode.PrependChild(xmlID);
            }
            return xmlDoc;
        }

        /// <summary>Adds to the process XML the steps of ActivitiesXML that are neither completed nor cancelled, with the status.</summary>
        private static void AppendStepStatus(XmlElement ProcessNode, string ActivitiesXML, string Status)
        {
            XmlElement xmlSteps = null;
            XPathNodeIterator xpIter = new XPathDocument(new StringReader(ActivitiesXML)).CreateNavigator().Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");
            while (xpIter.MoveNext())
            {
                XPathNavigator xpStatus = xpIter.Current.SelectSingleNode("STATUS");
                string str_Status = xpStatus == null ? "" : xpStatus.Value.ToUpper();
                if (str_Status == "COMPLETED" || str_Status == "CANCELLED") continue;
                if (xmlSteps == null)
                {
                    xmlSteps = ProcessNode.OwnerDocument.CreateElement("PROCESS_ACTIVITY");
                    xmlSteps.SetAttribute("TYPE", "RELATION");
                    ProcessNode.AppendChild(xmlSteps);
                }
                XmlElement xmlStep = ProcessNode.OwnerDocument.CreateElement("ACTIVITY");
                xmlStep.SetAttribute("MODIFIED", "TRUE");
                xmlStep.InnerXml = "<ACTIVITYID>" + SecurityElement.Escape(xpIter.Current.SelectSingleNode("ACTIVITYID").Value) + "</ACTIVITYID><STATUS>" + Status + "</STATUS>";
                xmlSteps.AppendChild(xmlStep);
            }
        }

        private static XmlElement DateNode(XmlDocument Doc, string Name, DateTime Value)
        {
            XmlElement xmlDate = Doc.CreateElement(Name);
            xmlDate.InnerXml = "<DAY>" + Value.Day + "</DAY><MONTH>" + Value.Month + "</MONTH><YEAR>" + Value.Year + "</YEAR>";
            return xmlDate;
        }
        #endregion

        #region UpdateStep, briefs and brief types
        /// <summary>Updates the step (ACTIVITY XML with its ACTIVITYID, contributors as relations). Null or error XML.</summary>
        public string UpdateStep(bool CalculateTimeline, bool SendNotification, bool UpdateParent, ref string ActivityXML)
        {
            InfrastructureFacadeClass objInfraFacade = new InfrastructureFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
            return objInfraFacade.UpdateEntityInstance(ref ActivityXML);
        }

        /// <summary>Updates the brief (BRIEF XML with its BRIEFID; readers as relations). Null or error XML.</summary>
        public string UpdateBrief(ref string BriefXML)
        {
            InfrastructureFacadeClass objInfraFacade = new InfrastructureFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
            return objInfraFacade.UpdateEntityInstance(ref BriefXML);
        }

        /// <summary>Updates the brief type (BRIEFTYPE XML with its BRIEFTYPEID). Null or error XML.</summary>
        public string UpdateBriefType(ref string BriefTypeXML)
        {
            InfrastructureFacadeClass objInfraFacade = new InfrastructureFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
            return objInfraFacade.UpdateEntityInstance(ref BriefTypeXML);
        }

        /// <summary>Creates the brief type (BRIEFTYPE XML); its new BRIEFTYPEID is written into the XML. Null or error XML.</summary>
        public string CreateBriefType(ref string BriefTypeXML)
        {
            InfrastructureFacadeClass objInfraFacade = new InfrastructureFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
            return objInfraFacade.CreateEntityInstance(ref BriefTypeXML);
        }

        /// <summary>BRIEFTYPECOLLECTION/BRIEFTYPE of the brief type (with its configuration BRIEFTYPEXML). Null or error XML.</summary>
        public string GetBriefType(string BriefTypeID, out string BriefTypeXML)
        {
            SearchConfiguration objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            StringBuilder sb_Search = new StringBuilder(300);
            string str_Error = null;
            BriefTypeXML = null;
            sb_Search.Append(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + SessionID + "' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + CurrentLanguage + @"'/>
                                    <TARGETOBJECT>BRIEFTYPE</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <TARGETENTITY>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>BRIEFTYPEID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + SecurityElement.Escape(BriefTypeID) + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                    </TARGETENTITY>
                                </SEARCH>");
            str_Error = objSearch.GetHierarchialData(sb_Search.ToString(), ref BriefTypeXML);
            if (string.IsNullOrEmpty(str_Error) && (string.IsNullOrEmpty(BriefTypeXML) || !BriefTypeXML.Contains("<BRIEFTYPE>")))
            {
                BriefTypeXML = null;
                str_Error = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_BriefTypeNotFound"));
            }
            return str_Error;
        }
        #endregion

        #region Solution configuration, submit check, percent done
        /// <summary>
        /// The value of SolutionConfiguration/&lt;Key&gt; of the solution's configuration; null when the
        /// configuration or the key is missing.
        /// </summary>
        public void ReadSolutionConfiguration(string Solution, string Key, out string Value)
        {
            XmlDocument xmlConfig = null;
            XmlNode xmlValue = null;
            Value = null;
            if (!File.Exists(ALSolutionCommon.GetConfigurationXMLPath(TenantName, Solution, "", "SolutionConfiguration")))
                return;
            MWB_Helper.GetSolutionConfigXMLNavigator(TenantName, Solution, out xmlConfig);
            xmlValue = xmlConfig.SelectSingleNode("SolutionConfiguration/" + Key);
            if (xmlValue != null)
                Value = xmlValue.InnerText.Trim();
        }

        /// <summary>
        /// True when the deliverable may be submitted: every step that leads into it (FROMACTIVITY of its
        /// transitions) is a start step or completed or cancelled.
        /// </summary>
        public bool IsSubmitValid(string DeliverableID)
        {
            MWB_Helper objHelper = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);
            return objHelper.IsSaveValid(DeliverableID);
        }

        /// <summary>
        /// The style class of a percent-done bar: PercentDone_Completed, PercentDone_Cancelled,
        /// PercentDone_Overdue (due before today) or PercentDone_OnTrack.
        /// </summary>
        public string GetPercentDoneClass(string Status, DateTime DueDate)
        {
            if (string.Equals(Status, "Completed", StringComparison.OrdinalIgnoreCase))
                return "PercentDone_Completed";
            if (string.Equals(Status, "Cancelled", StringComparison.OrdinalIgnoreCase))
                return "PercentDone_Cancelled";
            if (DueDate.Date < DateTime.Today)
                return "PercentDone_Overdue";
            return "PercentDone_OnTrack";
        }

        /// <summary>
        /// Sets PercentCompleteClass on each row of the list XML (List/Data/Group/Row) from its STATUS column
        /// and its DueDateColumn column (a date in the current culture); rows without a readable date are left.
        /// </summary>
        public void InsertPercentCompleteClass(string DueDateColumn, ref string ListXML)
        {
            XmlDocument xmlList = new XmlDocument();
            DateTime dt_Due;
            xmlList.XmlResolver = null;
            xmlList.LoadXml(ListXML);
            foreach (XmlElement xmlRow in xmlList.SelectNodes("List/Data/Group/Row"))
            {
                XmlNode xmlStatus = xmlRow.SelectSingleNode("Column[@Name='STATUS']");
                XmlNode xmlDue = xmlRow.SelectSingleNode("Column[@Name='" + DueDateColumn + "']");
                if (xmlDue == null || !DateTime.TryParse(xmlDue.InnerText.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.None, out dt_Due))
                    continue;
                xmlRow.SetAttribute("PercentCompleteClass", GetPercentDoneClass(xmlStatus == null ? "" : xmlStatus.InnerText.Trim(), dt_Due));
            }
            ListXML = xmlList.OuterXml;
        }
        #endregion

        #region Roles and contributors
        /// <summary>
        /// The role groups and the groups picked for them with their member users: GroupXML as
        /// SEARCHOUTPUTXML/GROUPCOLLECTION (all groups), GroupValuesNodeSet as SEARCHOUTPUTXML/GROUPCOLLECTION
        /// of the role groups only (the list's rows). Null or error XML.
        /// </summary>
        public string GetGroupsAndUsersForRoles(List<string> GroupIDs, List<string> UserGroupIDs, out string GroupXML, out string GroupValuesNodeSet)
        {
            List<string> lst_All = new List<string>(GroupIDs);
            string str_Output = null, str_Error = null;
            XmlDocument xmlGroups = new XmlDocument();
            StringBuilder sb_Roles = new StringBuilder("<SEARCHOUTPUTXML><GROUPCOLLECTION>");
            GroupXML = GroupValuesNodeSet = null;
            foreach (string str_ID in UserGroupIDs)
                if (!lst_All.Contains(str_ID)) lst_All.Add(str_ID);
            str_Error = GetGroupsAndUsersForRoles(string.Join(",", lst_All.ToArray()), out str_Output);
            if (!string.IsNullOrEmpty(str_Error))
                return str_Error;
            xmlGroups.LoadXml(str_Output);
            foreach (XmlNode xmlGroup in xmlGroups.SelectNodes("GROUPCOLLECTION/GROUP"))
            {
                if (GroupIDs.Contains(xmlGroup.SelectSingleNode("GROUPID").InnerText.Trim()))
                    sb_Roles.Append(xmlGroup.OuterXml);
            }
            GroupValuesNodeSet = sb_Roles.Append("</GROUPCOLLECTION></SEARCHOUTPUTXML>").ToString();
            GroupXML = "<SEARCHOUTPUTXML>" + str_Output + "</SEARCHOUTPUTXML>";
            return null;
        }

        /// <summary>
        /// Fills the CONTRIBUTOR column of each role row (Column GROUPID) with the members of the group picked
        /// for the role (GROUP/@SelectedGroupID, else the role group) as Option elements (Value USERID, Text
        /// the formatted name); SelectedValue is the user picked before (GROUP/@SelectedUserID) or NONE.
        /// The column posts back through HiddenBtnID.
        /// </summary>
        public void AddUsersForRoles(string ListXML, string GroupXML, string HiddenBtnID, out string ReturnListXML)
        {
            XmlDocument xmlList = new XmlDocument();
            XmlDocument xmlGroups = new XmlDocument();
            xmlList.XmlResolver = null;
            xmlList.LoadXml(ListXML);
            xmlGroups.LoadXml(GroupXML);
            foreach (XmlElement xmlRow in xmlList.SelectNodes("List/Data/Group/Row"))
            {
                XmlNode xmlGroupID = xmlRow.SelectSingleNode("Column[@Name='GROUPID']");
                XmlElement xmlContributor = (XmlElement)xmlRow.SelectSingleNode("Column[@Name='CONTRIBUTOR']");
                if (xmlGroupID == null)
                    continue;
                if (xmlContributor == null)
                {
                    xmlContributor = xmlList.CreateElement("Column");
                    xmlContributor.SetAttribute("Name", "CONTRIBUTOR");
                    xmlRow.AppendChild(xmlContributor);
                }
                string str_GroupID = xmlGroupID.InnerText.Trim();
                XmlElement xmlRole = (XmlElement)xmlGroups.SelectSingleNode("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP[GROUPID='" + str_GroupID.Replace("'", "") + "']");
                string str_PickedGroup = (xmlRole == null || xmlRole.GetAttribute("SelectedGroupID") == "") ? str_GroupID : xmlRole.GetAttribute("SelectedGroupID");
                string str_Selected = (xmlRole == null || xmlRole.GetAttribute("SelectedUserID") == "") ? "NONE" : xmlRole.GetAttribute("SelectedUserID");
                xmlContributor.RemoveAll();
                xmlContributor.SetAttribute("Name", "CONTRIBUTOR");
                xmlContributor.SetAttribute("PostBackControlID", HiddenBtnID ?? "");
                XmlElement xmlNone = xmlList.CreateElement("Option");
                xmlNone.SetAttribute("Value", "NONE");
                xmlNone.SetAttribute("Text", Localization.GetString("ALResource", TenantName, "None_Shared", "None"));
                xmlContributor.AppendChild(xmlNone);
                bool bln_Found = false;
                foreach (XmlNode xmlUser in xmlGroups.SelectNodes("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP[GROUPID='" + str_PickedGroup.Replace("'", "") + "']/GROUP_MEMBERUSER/USER"))
                {
                    XmlElement xmlOption = xmlList.CreateElement("Option");
                    string str_User = xmlUser.SelectSingleNode("USERID").InnerText.Trim();
                    xmlOption.SetAttribute("Value", str_User);
                    xmlOption.SetAttribute("Text", Welbeza.ALCommon.FormatUserName(xmlUser.OuterXml, TenantName, CurrentLanguage));
                    xmlContributor.AppendChild(xmlOption);
                    bln_Found = bln_Found || str_User == str_Selected;
                }
                xmlContributor.SetAttribute("SelectedValue", bln_Found ? str_Selected : "NONE");
            }
            ReturnListXML = xmlList.OuterXml;
        }

        /// <summary>
        /// The route method of a route flow definition (SEQUENTIAL or SIMULTANEOUS, from its transitions) and
        /// its performer steps as ACTIVITYCOLLECTION (ACTIVITYID, PERFORMERID, SEQUENCENUMBER) in route order;
        /// with SkipStartEnd false the start and end steps are listed too.
        /// </summary>
        public string GetRouteMethodAndActivityInputXML(XPathNavigator ProcessNav, bool SkipStartEnd, out string ActivityInputXML)
        {
            StringBuilder sb_Activities = new StringBuilder("<ACTIVITYCOLLECTION>");
            XPathNavigator xpStart = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[translate(STARTACTIVITY,'TRUE','true')='true']");
            string str_RouteMethod = xpStart == null ? null : GetRouteMethod(ProcessNav, xpStart.SelectSingleNode("ACTIVITYID").Value);
            int int_Sequence = 0;
            XPathNodeIterator xpIter = ProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY");
            while (xpIter.MoveNext())
            {
                bool bln_StartEnd = string.Equals(Value(xpIter.Current, "STARTACTIVITY"), "TRUE", StringComparison.OrdinalIgnoreCase)
                                    || string.Equals(Value(xpIter.Current, "ENDACTIVITY"), "TRUE", StringComparison.OrdinalIgnoreCase);
                if (bln_StartEnd && SkipStartEnd) continue;
                int_Sequence++;
                sb_Activities.AppendFormat("<ACTIVITY><ACTIVITYID>{0}</ACTIVITYID><PERFORMERID>{1}</PERFORMERID><SEQUENCENUMBER>{2}</SEQUENCENUMBER></ACTIVITY>",
                    SecurityElement.Escape(Value(xpIter.Current, "ACTIVITYID")), SecurityElement.Escape(Value(xpIter.Current, "ACTIVITY_PERFORMER/PERFORMER/PERFORMERID")), int_Sequence);
            }
            ActivityInputXML = sb_Activities.Append("</ACTIVITYCOLLECTION>").ToString();
            return str_RouteMethod ?? "SEQUENTIAL";
        }

        internal static string Value(XPathNavigator Nav, string XPath)
        {
            XPathNavigator xpNode = Nav.SelectSingleNode(XPath);
            return xpNode == null ? "" : xpNode.Value;
        }
        #endregion
    }
}
