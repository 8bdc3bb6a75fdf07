// Stand-in for the application server's marketing-workbench web service (ALMarketingWorkBenchWS proxy):
// every operation creates, reads or changes projects, deliverables and tasks (WORKFLOWPROCESS entities
// with PROCESSTYPE PROJECT/DELIVERABLE/TASK, linked by PROJECT_DELIVERABLE and DELIVERABLE_TASK, their
// steps by PROCESS_ACTIVITY, predecessors by PREDECESSOR), process definitions (PROCESSDEFINITION),
// briefs (BRIEF, BRIEFTYPE) and events in the one entity store (stubs/AppServer/EntityStore.cs).
// Url and Timeout are kept but not used: there is no remote server. Working days skip Saturday and
// Sunday; a day has CONFIGURATION/DATECALCULATION/WORKINGHOURS hours (8 when absent).
#region Using
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Welbeza.AppServer;
using Welbeza.Solutions.Facade.PMFacade;
#endregion

namespace Welbeza.WebServices.ALMarketingWorkBenchWS
{
    /// <summary>The caller's session carried with each request.</summary>
    public class ALServiceHeader
    {
        public ulong SessionID;
        public ulong UserID;
        public string TenantName;
        public string Language;
    }

    public class ALMarketingWorkBenchWS
    {
        #region Declarations
        public string Url;
        public int Timeout;
        public ALServiceHeader ALServiceHeaderValue;
        #endregion

        #region Helpers
        private EntityStore Store
        {
            get { return EntityStore.ForTenant(ALServiceHeaderValue == null ? null : ALServiceHeaderValue.TenantName); }
        }

        private static XmlDocument Load(string InputXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(InputXML);
            return xmlDoc;
        }

        private static void SetField(XmlElement Entity, string FieldName, string Value)
        {
            XmlElement xmlField = Entity[FieldName];
            if (xmlField == null)
            {
                xmlField = Entity.OwnerDocument.CreateElement(FieldName);
                Entity.AppendChild(xmlField);
            }
            xmlField.InnerText = Value ?? "";
        }

        private static void AppendRelation(XmlElement Entity, string RelationName, string RelatedXML)
        {
            XmlElement xmlRelation = Entity.OwnerDocument.CreateElement(RelationName);
            xmlRelation.SetAttribute("TYPE", "RELATION");
            xmlRelation.InnerXml = RelatedXML;
            Entity.AppendChild(xmlRelation);
        }

        private static string Field(XmlElement Entity, string FieldName)
        {
            return Entity == null || Entity[FieldName] == null ? null : Entity[FieldName].InnerText;
        }

        private static void SetDate(XmlElement Entity, string FieldName, DateTime Value)
        {
            XmlElement xmlField = Entity[FieldName];
            if (xmlField != null)
                Entity.RemoveChild(xmlField);
            xmlField = Entity.OwnerDocument.CreateElement(FieldName);
            xmlField.InnerXml = "<DAY>" + Value.Day + "</DAY><MONTH>" + Value.Month + "</MONTH><YEAR>" + Value.Year + "</YEAR>";
            Entity.AppendChild(xmlField);
        }

        /// <summary>A DAY/MONTH/YEAR field as a date; null when absent or incomplete.</summary>
        public static DateTime? GetDate(XmlNode Entity, string FieldName)
        {
            XmlNode xmlField = Entity == null ? null : Entity.SelectSingleNode(FieldName);
            int int_Day, int_Month, int_Year;
            if (xmlField == null || xmlField.SelectSingleNode("DAY") == null || xmlField.SelectSingleNode("MONTH") == null || xmlField.SelectSingleNode("YEAR") == null)
                return null;
            if (!int.TryParse(xmlField.SelectSingleNode("DAY").InnerText, out int_Day) || !int.TryParse(xmlField.SelectSingleNode("MONTH").InnerText, out int_Month)
                || !int.TryParse(xmlField.SelectSingleNode("YEAR").InnerText, out int_Year))
                return null;
            return new DateTime(int_Year, int_Month, int_Day);
        }

        /// <summary>True for Monday to Friday.</summary>
        public static bool IsWorkingDay(DateTime Day)
        {
            return Day.DayOfWeek != DayOfWeek.Saturday && Day.DayOfWeek != DayOfWeek.Sunday;
        }

        /// <summary>The start date of work of WorkingDays working days that ends on DueDate (inclusive).</summary>
        public static DateTime SubtractWorkingDays(DateTime DueDate, long WorkingDays)
        {
            DateTime dt_Day = DueDate.Date;
            while (!IsWorkingDay(dt_Day))
                dt_Day = dt_Day.AddDays(-1);
            for (long lng_Day = 1; lng_Day < WorkingDays; lng_Day++)
            {
                dt_Day = dt_Day.AddDays(-1);
                while (!IsWorkingDay(dt_Day))
                    dt_Day = dt_Day.AddDays(-1);
            }
            return dt_Day;
        }

        /// <summary>The last day of work of WorkingDays working days that starts on Start (inclusive; the first working day from Start for none).</summary>
        public static DateTime AddWorkingDays(DateTime Start, long WorkingDays)
        {
            DateTime dt_Day = Start.Date;
            while (!IsWorkingDay(dt_Day))
                dt_Day = dt_Day.AddDays(1);
            for (long lng_Day = 1; lng_Day < WorkingDays; lng_Day++)
            {
                dt_Day = dt_Day.AddDays(1);
                while (!IsWorkingDay(dt_Day))
                    dt_Day = dt_Day.AddDays(1);
            }
            return dt_Day;
        }

        /// <summary>Working days of the summed step durations (minutes), rounded up; at least one.</summary>
        private long DurationDays(XmlNode Process, out double Minutes)
        {
            long lng_Minutes = 0, lng_Value, lng_DayMinutes = PMFacadeClass.WorkingHours(Tenant) * 60;
            foreach (XmlNode xmlStep in Process.SelectNodes("PROCESS_ACTIVITY/ACTIVITY"))
            {
                XmlNode xmlDuration = xmlStep.SelectSingleNode("DURATION") ?? xmlStep.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                if (xmlDuration != null && long.TryParse(xmlDuration.InnerText.Trim(), out lng_Value))
                    lng_Minutes += lng_Value;
            }
            Minutes = lng_Minutes;
            return Math.Max(1, (lng_Minutes + lng_DayMinutes - 1) / lng_DayMinutes);
        }

        private string Tenant
        {
            get { return ALServiceHeaderValue == null ? null : ALServiceHeaderValue.TenantName; }
        }

        private XmlElement GetProcess(string ProcessID, string ProcessType)
        {
            XmlElement xmlProcess = Store.GetEntity("WORKFLOWPROCESS", ProcessID);
            if (xmlProcess != null && ProcessType != null && !string.Equals(Field(xmlProcess, "PROCESSTYPE"), ProcessType, StringComparison.OrdinalIgnoreCase))
                return null;
            return xmlProcess;
        }

        private static string NotFound(string ProcessType, string ID)
        {
            return EntityStore.ErrorXML("MWB_" + ProcessType + "_NOT_FOUND", ProcessType + " " + ID + " does not exist.");
        }

        /// <summary>
        /// The entity with the relations named by the association tree (children with Type='RELATION';
        /// their other children name the fields wanted of the related entities). Attributes limit the fields.
        /// </summary>
        private void AppendEntity(StringBuilder Output, XmlElement Entity, XmlNode Association, XmlNode Attributes, int Depth)
        {
            List<string> lst_Fields = new List<string>();
            string str_Key = EntityStore.KeyFieldName(Entity);
            if (Attributes != null)
            {
                foreach (XmlNode xmlField in Attributes.ChildNodes)
                    if (xmlField.NodeType == XmlNodeType.Element && !EntityStore.IsRelation(xmlField)) lst_Fields.Add(xmlField.Name);
            }
            Output.Append("<" + Entity.Name + ">");
            foreach (XmlNode xmlChild in Entity.ChildNodes)
            {
                if (xmlChild.NodeType == XmlNodeType.Element && (lst_Fields.Count == 0 || xmlChild.Name == str_Key || lst_Fields.Contains(xmlChild.Name)))
                    Output.Append(xmlChild.OuterXml);
            }
            if (Association != null && Depth < 8)
            {
                foreach (XmlNode xmlRelation in Association.ChildNodes)
                {
                    if (!EntityStore.IsRelation(xmlRelation)) continue;
                    Output.Append("<" + xmlRelation.Name + ">");
                    foreach (XmlElement xmlRelated in Store.GetRelated(Field(Entity, str_Key), xmlRelation.Name))
                        AppendEntity(Output, xmlRelated, xmlRelation, xmlRelation, Depth + 1);
                    Output.Append("</" + xmlRelation.Name + ">");
                }
            }
            Output.Append("</" + Entity.Name + ">");
        }

        private string ReadProcess(string ProcessID, string ProcessType, string AttributesXML, string AssociationXML, string DefaultAssociation, out string ReturnXML)
        {
            ReturnXML = null;
            XmlElement xmlProcess = GetProcess(ProcessID, ProcessType);
            if (xmlProcess == null)
                return NotFound(ProcessType ?? "PROCESS", ProcessID);
            XmlNode xmlAssociation = Load(string.IsNullOrEmpty(AssociationXML) ? DefaultAssociation : AssociationXML).DocumentElement;
            XmlNode xmlAttributes = string.IsNullOrEmpty(AttributesXML) ? null : Load(AttributesXML).DocumentElement;
            StringBuilder sb_Output = new StringBuilder();
            AppendEntity(sb_Output, xmlProcess, xmlAssociation, xmlAttributes, 0);
            ReturnXML = sb_Output.ToString();
            return null;
        }

        /// <summary>Creates a WORKFLOWPROCESS of the type from the input, with the steps of its process definition.</summary>
        private string CreateProcess(ref string InputXML, string ProcessType, string PackageDefinitionID, string ProcessDefinitionID, string ParentID, string ParentRelation, string PredecessorListXML)
        {
            XmlDocument xmlDoc = Load(InputXML);
            XmlElement xmlProcess = xmlDoc.DocumentElement;
            if (xmlProcess.Name != "WORKFLOWPROCESS")
                xmlProcess = (XmlElement)xmlDoc.SelectSingleNode("descendant::WORKFLOWPROCESS");
            if (xmlProcess == null)
                return EntityStore.ErrorXML("MWB_INVALID_INPUT", "The input has no WORKFLOWPROCESS.");
            if (ParentID != null && GetProcess(ParentID, ParentRelation == "PROJECT_DELIVERABLE" ? "PROJECT" : "DELIVERABLE") == null)
                return NotFound(ParentRelation == "PROJECT_DELIVERABLE" ? "PROJECT" : "DELIVERABLE", ParentID);
            if (xmlProcess["WORKFLOWPROCESSID"] == null)
                xmlProcess.PrependChild(xmlDoc.CreateElement("WORKFLOWPROCESSID"));
            SetField(xmlProcess, "PROCESSTYPE", ProcessType);
            if (!string.IsNullOrEmpty(PackageDefinitionID)) SetField(xmlProcess, "PACKAGEDEFINITIONID", PackageDefinitionID);
            if (!string.IsNullOrEmpty(ProcessDefinitionID)) SetField(xmlProcess, "PROCESSDEFINITIONID", ProcessDefinitionID);
            if (string.IsNullOrEmpty(Field(xmlProcess, "STATUS"))) SetField(xmlProcess, "STATUS", "New");
            if (string.IsNullOrEmpty(Field(xmlProcess, "WORKFLOWPROCESSUNIQUEID"))) SetField(xmlProcess, "WORKFLOWPROCESSUNIQUEID", ProcessType + "-" + Store.NextID());
            // The category and type links the searches filter on (WORKFLOWCATEGORY, PROCESS_INFORMATION/PROCESSDEFINITIONID).
            if (xmlProcess["WORKFLOWPROCESS_WORKFLOWINFORMATION"] == null)
                AppendRelation(xmlProcess, "WORKFLOWPROCESS_WORKFLOWINFORMATION", "<WORKFLOWINFORMATION><WORKFLOWCATEGORY>" + ProcessType + "</WORKFLOWCATEGORY></WORKFLOWINFORMATION>");
            if (xmlProcess["PROCESS_INFORMATION"] == null)
                AppendRelation(xmlProcess, "PROCESS_INFORMATION", "<WORKFLOWPROCESSINFO><PACKAGEDEFINITIONID>" + PackageDefinitionID + "</PACKAGEDEFINITIONID><PROCESSDEFINITIONID>" + ProcessDefinitionID + "</PROCESSDEFINITIONID></WORKFLOWPROCESSINFO>");
            if (xmlProcess["PROCESS_ACTIVITY"] == null && !string.IsNullOrEmpty(ProcessDefinitionID))
            {
                XmlElement xmlDefinition = Store.GetEntity("PROCESSDEFINITION", ProcessDefinitionID);
                if (xmlDefinition != null)
                {
                    if (string.IsNullOrEmpty(Field(xmlProcess, "PROCESSNAME")) && Field(xmlDefinition, "PROCESSNAME") != null)
                        SetField(xmlProcess, "PROCESSNAME", Field(xmlDefinition, "PROCESSNAME"));
                    XmlElement xmlSteps = xmlDoc.CreateElement("PROCESS_ACTIVITY");
                    xmlSteps.SetAttribute("TYPE", "RELATION");
                    foreach (XmlElement xmlStep in Store.GetRelated(ProcessDefinitionID, "PROCESS_ACTIVITY"))
                    {
                        XmlElement xmlNewStep = (XmlElement)xmlDoc.ImportNode(xmlStep, true);
                        if (xmlNewStep["ACTIVITYID"] != null) xmlNewStep["ACTIVITYID"].InnerText = "";
                        SetField(xmlNewStep, "STATUS", "New");
                        // The step's duration goes into its ACTIVITY_INFORMATION, where the stored processes' steps keep it.
                        if (xmlNewStep["DURATION"] != null)
                            AppendRelation(xmlNewStep, "ACTIVITY_INFORMATION", "<ACTIVITYINFORMATION>" + xmlNewStep.RemoveChild(xmlNewStep["DURATION"]).OuterXml + "</ACTIVITYINFORMATION>");
                        xmlSteps.AppendChild(xmlNewStep);
                    }
                    if (xmlSteps.HasChildNodes) xmlProcess.AppendChild(xmlSteps);
                }
            }
            if (ParentID != null && ParentRelation == "PROJECT_DELIVERABLE" && xmlProcess["SUBFLOWACTIVITY"] == null)
            {
                // A deliverable of a project runs as a step of the project (its SUBFLOWACTIVITY); its steps are dated in a row
                // from its start (the first working day from today when it has none): a step of n working days ends on the n-th.
                DateTime dt_Day = GetDate(xmlProcess, "STARTDATE") ?? DateTime.Today;
                long lng_Value, lng_Days, lng_DayMinutes = PMFacadeClass.WorkingHours(Tenant) * 60;
                foreach (XmlElement xmlStep in xmlProcess.SelectNodes("PROCESS_ACTIVITY/ACTIVITY"))
                {
                    XmlNode xmlDuration = xmlStep.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                    lng_Days = xmlDuration != null && long.TryParse(xmlDuration.InnerText.Trim(), out lng_Value) ? (lng_Value + lng_DayMinutes - 1) / lng_DayMinutes : 0;
                    dt_Day = AddWorkingDays(dt_Day, 0);
                    SetDate(xmlStep, "STARTDATE", dt_Day);
                    DateTime dt_Due = AddWorkingDays(dt_Day, lng_Days);
                    SetDate(xmlStep, "DUEDATE", dt_Due);
                    if (lng_Days > 0)
                        dt_Day = dt_Due.AddDays(1);
                }
                AppendRelation(xmlProcess, "SUBFLOWACTIVITY", "<ACTIVITY><ACTIVITYNAME>" + System.Security.SecurityElement.Escape(Field(xmlProcess, "PROCESSNAME")) + "</ACTIVITYNAME><STARTACTIVITY>False</STARTACTIVITY><ENDACTIVITY>False</ENDACTIVITY><STATUS>New</STATUS></ACTIVITY>");
            }
            string str_Error = Store.ApplyWithIDRelations(xmlProcess, true);
            if (str_Error != null)
                return str_Error;
            string str_ID = Field(xmlProcess, "WORKFLOWPROCESSID");
            if (ParentID != null)
                Store.Associate(ParentRelation, ParentID, str_ID);
            if (ParentID != null && ParentRelation == "PROJECT_DELIVERABLE" && xmlProcess.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID") != null)
                Store.Associate("PROCESS_ACTIVITY", ParentID, xmlProcess.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").InnerText);
            if (!string.IsNullOrEmpty(PredecessorListXML))
            {
                foreach (XmlNode xmlPredecessor in Load(PredecessorListXML).SelectNodes("descendant::WORKFLOWPROCESSID"))
                {
                    if (GetProcess(xmlPredecessor.InnerText.Trim(), null) != null && xmlPredecessor.InnerText.Trim() != str_ID)
                        Store.Associate("PREDECESSOR", str_ID, xmlPredecessor.InnerText.Trim());
                }
            }
            InputXML = xmlDoc.OuterXml;
            return null;
        }

        private string ListDefinitions(string ProcessType, out string ListXML)
        {
            StringBuilder sb_Output = new StringBuilder("<PROCESSDEFINITIONCOLLECTION>");
            foreach (XmlElement xmlDefinition in Store.GetEntities("PROCESSDEFINITION"))
            {
                if (string.Equals(Field(xmlDefinition, "PROCESSTYPE"), ProcessType, StringComparison.OrdinalIgnoreCase))
                    sb_Output.Append(xmlDefinition.OuterXml);
            }
            sb_Output.Append("</PROCESSDEFINITIONCOLLECTION>");
            ListXML = sb_Output.ToString();
            return null;
        }

        private string GetDefinition(string PackageDefinitionID, string ProcessDefinitionID, string ProcessType, out string DefinitionXML)
        {
            DefinitionXML = null;
            XmlElement xmlDefinition = Store.GetEntity("PROCESSDEFINITION", ProcessDefinitionID);
            if (xmlDefinition == null || !string.Equals(Field(xmlDefinition, "PROCESSTYPE"), ProcessType, StringComparison.OrdinalIgnoreCase)
                || (!string.IsNullOrEmpty(PackageDefinitionID) && Field(xmlDefinition, "PACKAGEDEFINITIONID") != null && Field(xmlDefinition, "PACKAGEDEFINITIONID") != PackageDefinitionID))
                return EntityStore.ErrorXML("MWB_TYPE_NOT_FOUND", ProcessType + " type " + ProcessDefinitionID + " does not exist.");
            // The type as its readers take it: WORKFLOWPROCESS (WORKFLOWPROCESSID = type ID) with its steps.
            StringBuilder sb_Output = new StringBuilder("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ProcessDefinitionID + "</WORKFLOWPROCESSID>" + xmlDefinition.InnerXml + "<PROCESS_ACTIVITY>");
            foreach (XmlElement xmlStep in Store.GetRelated(ProcessDefinitionID, "PROCESS_ACTIVITY"))
                AppendEntity(sb_Output, xmlStep, Load("<ASSOCIATION><ACTIVITY_SUBFLOWINFORMATION Type='RELATION'/></ASSOCIATION>").DocumentElement, null, 1);
            DefinitionXML = sb_Output.Append("</PROCESS_ACTIVITY></WORKFLOWPROCESS>").ToString();
            return null;
        }

        private List<XmlElement> Children(string ProcessID, string Relation)
        {
            return Store.GetRelated(ProcessID, Relation);
        }

        private void SetStepsStatus(string ProcessID, string Status, string OnlyFromStatus, string TaskType)
        {
            foreach (XmlElement xmlStep in Children(ProcessID, "PROCESS_ACTIVITY"))
            {
                if (OnlyFromStatus != null && !string.Equals(Field(xmlStep, "STATUS"), OnlyFromStatus, StringComparison.OrdinalIgnoreCase)) continue;
                if (TaskType != null && !string.Equals(Field(xmlStep, "TASKTYPE"), TaskType, StringComparison.OrdinalIgnoreCase)) continue;
                SetField(xmlStep, "STATUS", Status);
                Store.UpdateEntity(xmlStep);
            }
        }

        /// <summary>A copy of the process (fields and steps, new IDs), of the given status.</summary>
        private string CopyProcess(XmlElement Source, string Status)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement xmlCopy = (XmlElement)xmlDoc.ImportNode(Source, true);
            xmlDoc.AppendChild(xmlCopy);
            xmlCopy["WORKFLOWPROCESSID"].InnerText = "";
            SetField(xmlCopy, "STATUS", Status);
            XmlElement xmlSteps = xmlDoc.CreateElement("PROCESS_ACTIVITY");
            xmlSteps.SetAttribute("TYPE", "RELATION");
            foreach (XmlElement xmlStep in Children(Field(Source, "WORKFLOWPROCESSID"), "PROCESS_ACTIVITY"))
            {
                XmlElement xmlNewStep = (XmlElement)xmlDoc.ImportNode(xmlStep, true);
                xmlNewStep[EntityStore.KeyFieldName(xmlNewStep)].InnerText = "";
                SetField(xmlNewStep, "STATUS", "New");
                xmlSteps.AppendChild(xmlNewStep);
            }
            if (xmlSteps.HasChildNodes) xmlCopy.AppendChild(xmlSteps);
            return Store.CreateEntity(xmlCopy);
        }
        #endregion

        #region Projects, deliverables and tasks
        public string CreateProject(string PackageDefinitionID, string ProcessDefinitionID, bool ChildInstantiation, ref string InputXML)
        {
            return CreateProcess(ref InputXML, "PROJECT", PackageDefinitionID, ProcessDefinitionID, null, null, null);
        }

        public string CreateDeliverable(string InputXML, string PackageDefinitionID, string ProcessDefinitionID, string ParentProjectID, string PredecessorListXML, string[][] SolutionConfig, ref string OutPutXML)
        {
            string str_Error = CreateProcess(ref InputXML, "DELIVERABLE", PackageDefinitionID, ProcessDefinitionID, ParentProjectID, "PROJECT_DELIVERABLE", PredecessorListXML);
            if (str_Error == null)
                OutPutXML = InputXML;
            return str_Error;
        }

        public string CreateTask(string InputXML, string PackageDefinitionID, string ProcessDefinitionID, string ParentDeliverableID, string PredecessorListXML, string AdditionalInfo, ref string OutPutXML)
        {
            string str_Error = CreateProcess(ref InputXML, "TASK", PackageDefinitionID, ProcessDefinitionID, ParentDeliverableID, "DELIVERABLE_TASK", PredecessorListXML);
            if (str_Error == null)
                OutPutXML = InputXML;
            return str_Error;
        }

        /// <summary>Creates each WORKFLOWPROCESS of the input as a task of the deliverable; the created tasks in OutputXML.</summary>
        public string CreateTasksForDeliverable(string ProjectID, string DeliverableID, string InputXML, string[][] SolutionConfig, out string OutputXML)
        {
            StringBuilder sb_Output = new StringBuilder("<WORKFLOWPROCESSCOLLECTION>");
            OutputXML = null;
            foreach (XmlNode xmlTask in Load(InputXML).SelectNodes("descendant-or-self::WORKFLOWPROCESS[not(ancestor::WORKFLOWPROCESS)]"))
            {
                string str_Task = xmlTask.OuterXml;
                string str_Error = CreateProcess(ref str_Task, "TASK", Field((XmlElement)xmlTask, "PACKAGEDEFINITIONID"), Field((XmlElement)xmlTask, "PROCESSDEFINITIONID"), DeliverableID, "DELIVERABLE_TASK", null);
                if (str_Error != null)
                    return str_Error;
                sb_Output.Append(str_Task);
            }
            OutputXML = sb_Output.Append("</WORKFLOWPROCESSCOLLECTION>").ToString();
            return null;
        }

        /// <summary>Deletes the project with its deliverables, their tasks and all their steps.</summary>
        public string DeleteProject(string ProjectID)
        {
            if (GetProcess(ProjectID, "PROJECT") == null)
                return NotFound("PROJECT", ProjectID);
            foreach (XmlElement xmlDeliverable in Children(ProjectID, "PROJECT_DELIVERABLE"))
            {
                string str_DeliverableID = Field(xmlDeliverable, "WORKFLOWPROCESSID");
                foreach (XmlElement xmlTask in Children(str_DeliverableID, "DELIVERABLE_TASK"))
                    DeleteProcess(Field(xmlTask, "WORKFLOWPROCESSID"));
                DeleteProcess(str_DeliverableID);
            }
            return DeleteProcess(ProjectID);
        }

        private string DeleteProcess(string ProcessID)
        {
            foreach (XmlElement xmlStep in Children(ProcessID, "PROCESS_ACTIVITY"))
                Store.DeleteEntity(Field(xmlStep, EntityStore.KeyFieldName(xmlStep)));
            return Store.DeleteEntity(ProcessID);
        }

        public string GetProject(string ProjectID, string AttributesXML, string AssociationXML, out string ReturnProjectXML)
        {
            return ReadProcess(ProjectID, "PROJECT", AttributesXML, AssociationXML, "<ASSOCIATION><PROJECT_DELIVERABLE Type='RELATION'/></ASSOCIATION>", out ReturnProjectXML);
        }

        public string GetDeliverable(string DeliverableID, string AttributesXML, string AssociationXML, out string ReturnDeliverableXML)
        {
            return ReadProcess(DeliverableID, "DELIVERABLE", AttributesXML, AssociationXML, "<ASSOCIATION><PROJECT_DELIVERABLE Type='RELATION'/><DELIVERABLE_TASK Type='RELATION'/></ASSOCIATION>", out ReturnDeliverableXML);
        }

        public string GetDeliverableActivities(string DeliverableID, string AttributesXML, string AssociationXML, out string ReturnDeliverableXML)
        {
            return ReadProcess(DeliverableID, "DELIVERABLE", AttributesXML, AssociationXML, "<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'/></ASSOCIATION>", out ReturnDeliverableXML);
        }

        public string GetTaskActivities(string TaskID, string AttributesXML, string AssociationXML, out string ReturnTaskXML)
        {
            return ReadProcess(TaskID, "TASK", AttributesXML, AssociationXML, "<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'/></ASSOCIATION>", out ReturnTaskXML);
        }

        /// <summary>The project types in the package shape their reader takes: PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS/WORKFLOWPROCESS (WORKFLOWPROCESSID = type ID).</summary>
        public string GetProjectTypes(out string ProjectTypeList)
        {
            StringBuilder sb_Output = new StringBuilder("<PACKAGEDEFINITION><PACKAGE><PACKAGE_PROCESS>");
            foreach (XmlElement xmlDefinition in Store.GetEntities("PROCESSDEFINITION"))
            {
                if (string.Equals(Field(xmlDefinition, "PROCESSTYPE"), "PROJECT", StringComparison.OrdinalIgnoreCase))
                    sb_Output.Append("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + Field(xmlDefinition, "PROCESSDEFINITIONID") + "</WORKFLOWPROCESSID>" + xmlDefinition.InnerXml + "</WORKFLOWPROCESS>");
            }
            ProjectTypeList = sb_Output.Append("</PACKAGE_PROCESS></PACKAGE></PACKAGEDEFINITION>").ToString();
            return null;
        }
        public string GetDeliverableTypes(out string DeliverableTypeList) { return ListDefinitions("DELIVERABLE", out DeliverableTypeList); }
        public string GetAllTaskTypes(out string TaskTypeList) { return ListDefinitions("TASK", out TaskTypeList); }

        public string GetProjectType(string PackageDefinitionID, string ProcessDefinitionID, out string ProjectTypeXML)
        {
            return GetDefinition(PackageDefinitionID, ProcessDefinitionID, "PROJECT", out ProjectTypeXML);
        }

        public string GetDeliverableType(string PackageDefinitionID, string ProcessDefinitionID, out string DeliverableTypeXML)
        {
            return GetDefinition(PackageDefinitionID, ProcessDefinitionID, "DELIVERABLE", out DeliverableTypeXML);
        }

        /// <summary>Copies the deliverable (steps and tasks) into the project.</summary>
        public string CopyDeliverable(string DeliverableID, string ProjectID, bool SetBaselineForDeliverable, out string NewDeliverableID, out string PackageDefID, out string ProcessDefID)
        {
            NewDeliverableID = PackageDefID = ProcessDefID = null;
            XmlElement xmlDeliverable = GetProcess(DeliverableID, "DELIVERABLE");
            if (xmlDeliverable == null)
                return NotFound("DELIVERABLE", DeliverableID);
            if (GetProcess(ProjectID, "PROJECT") == null)
                return NotFound("PROJECT", ProjectID);
            NewDeliverableID = CopyProcess(xmlDeliverable, "New");
            Store.Associate("PROJECT_DELIVERABLE", ProjectID, NewDeliverableID);
            foreach (XmlElement xmlTask in Children(DeliverableID, "DELIVERABLE_TASK"))
                Store.Associate("DELIVERABLE_TASK", NewDeliverableID, CopyProcess(xmlTask, "New"));
            PackageDefID = Field(xmlDeliverable, "PACKAGEDEFINITIONID");
            ProcessDefID = Field(xmlDeliverable, "PROCESSDEFINITIONID");
            return SetBaselineForDeliverable ? SetBaseline(NewDeliverableID) : null;
        }

        /// <summary>Copies the task into the deliverable; the fields of InputXML override the copied ones.</summary>
        public string CopyTask(string TaskID, string DeliverableID, string AssociationXML, string InputXML, bool CopyAttachments, out string NewTaskID)
        {
            NewTaskID = null;
            XmlElement xmlTask = GetProcess(TaskID, "TASK");
            if (xmlTask == null)
                return NotFound("TASK", TaskID);
            if (GetProcess(DeliverableID, "DELIVERABLE") == null)
                return NotFound("DELIVERABLE", DeliverableID);
            NewTaskID = CopyProcess(xmlTask, "New");
            Store.Associate("DELIVERABLE_TASK", DeliverableID, NewTaskID);
            if (!string.IsNullOrEmpty(InputXML))
            {
                XmlElement xmlInput = Load(InputXML).DocumentElement;
                SetField(xmlInput, "WORKFLOWPROCESSID", NewTaskID);
                return Store.UpdateEntity(xmlInput);
            }
            return null;
        }

        /// <summary>Keeps the deliverable's and its steps' current dates as their baseline.</summary>
        public string SetBaseline(string DeliverableID)
        {
            XmlElement xmlDeliverable = GetProcess(DeliverableID, "DELIVERABLE");
            if (xmlDeliverable == null)
                return NotFound("DELIVERABLE", DeliverableID);
            List<XmlElement> lst_Entities = Children(DeliverableID, "PROCESS_ACTIVITY");
            lst_Entities.Add(xmlDeliverable);
            foreach (XmlElement xmlEntity in lst_Entities)
            {
                foreach (string str_Date in new string[] { "STARTDATE", "DUEDATE" })
                {
                    DateTime? dt_Date = GetDate(xmlEntity, str_Date);
                    if (dt_Date.HasValue) SetDate(xmlEntity, "BASELINE" + str_Date, dt_Date.Value);
                }
                SetField(xmlEntity, "BASELINED", "TRUE");
                Store.UpdateEntity(xmlEntity);
            }
            return null;
        }

        /// <summary>Makes a completed or cancelled process Active again.</summary>
        public string ReopenProcess(string ProcessID)
        {
            XmlElement xmlProcess = GetProcess(ProcessID, null);
            if (xmlProcess == null)
                return NotFound("PROCESS", ProcessID);
            string str_Status = (Field(xmlProcess, "STATUS") ?? "").ToUpper();
            if (str_Status != "COMPLETED" && str_Status != "CANCELLED")
                return EntityStore.ErrorXML("MWB_PROCESS_NOT_CLOSED", "Process " + ProcessID + " is " + Field(xmlProcess, "STATUS") + ", not completed or cancelled.");
            SetField(xmlProcess, "STATUS", "Active");
            return Store.UpdateEntity(xmlProcess);
        }

        /// <summary>Records the event (EVENT entity: name, action, extra information, user).</summary>
        public string RaiseEvent(string Event, string Action, string ExtraInformation)
        {
            if (string.IsNullOrEmpty(Event))
                return EntityStore.ErrorXML("MWB_EVENT_EMPTY", "No event named.");
            XmlDocument xmlDoc = Load("<EVENT><EVENTID/><EVENTNAME/><ACTION/><EXTRAINFORMATION/><USERID/></EVENT>");
            xmlDoc.DocumentElement["EVENTNAME"].InnerText = Event;
            xmlDoc.DocumentElement["ACTION"].InnerText = Action ?? "";
            xmlDoc.DocumentElement["EXTRAINFORMATION"].InnerText = ExtraInformation ?? "";
            xmlDoc.DocumentElement["USERID"].InnerText = ALServiceHeaderValue == null ? "" : ALServiceHeaderValue.UserID.ToString();
            Store.CreateEntity(xmlDoc.DocumentElement);
            return null;
        }

        /// <summary>
        /// Applies the task's changes of InputXML (a WORKFLOWPROCESS: start date, lock, initiator), completes
        /// the task and its open steps and, when asked, recalculates its timeline; InputXML gets the task.
        /// </summary>
        public string CompleteTrackingTask(string TaskID, bool CalculateTimeLine, ref string InputXML)
        {
            if (GetProcess(TaskID, "TASK") == null)
                return NotFound("TASK", TaskID);
            if (!string.IsNullOrEmpty(InputXML))
            {
                XmlElement xmlInput = Load(InputXML).DocumentElement;
                SetField(xmlInput, "WORKFLOWPROCESSID", TaskID);
                string str_Error = Store.ApplyWithIDRelations(xmlInput, false);
                if (str_Error != null) return str_Error;
            }
            XmlElement xmlTask = GetProcess(TaskID, "TASK");
            foreach (XmlElement xmlStep in Children(TaskID, "PROCESS_ACTIVITY"))
            {
                string str_Status = (Field(xmlStep, "STATUS") ?? "").ToUpper();
                if (str_Status == "COMPLETED" || str_Status == "CANCELLED") continue;
                SetField(xmlStep, "STATUS", "Completed");
                Store.UpdateEntity(xmlStep);
            }
            SetField(xmlTask, "STATUS", "Completed");
            SetDate(xmlTask, "COMPLETIONDATE", DateTime.Today);
            Store.UpdateEntity(xmlTask);
            string str_TimeLineError = CalculateTimeLine ? new PMFacadeClass(null, null, Tenant, null).CalculateTimeLine(TaskID) : null;
            InputXML = Store.GetEntity("WORKFLOWPROCESS", TaskID).OuterXml;
            return str_TimeLineError;
        }

        /// <summary>Starts the manual steps of an active task again (all of them for an assignment, the new ones otherwise).</summary>
        public string ReInitiateTask(string TaskID, string TaskType)
        {
            if (GetProcess(TaskID, "TASK") == null)
                return NotFound("TASK", TaskID);
            SetStepsStatus(TaskID, "Active", string.Equals(TaskType, "ASSIGNMENT", StringComparison.OrdinalIgnoreCase) ? null : "New", "TaskManual");
            return null;
        }

        /// <summary>Applies each ROOT/ACTIVITY of the input (its contributors, roles and hours) to the store.</summary>
        public string UpdateRolesForTasks(string InputXML)
        {
            foreach (XmlNode xmlActivity in Load(InputXML).SelectNodes("/ROOT/ACTIVITY[ACTIVITYID]"))
            {
                string str_Error = Store.ApplyWithIDRelations((XmlElement)xmlActivity, false);
                if (str_Error != null) return str_Error;
            }
            return null;
        }

        /// <summary>Removes the predecessor links of the process (UpdateLevel ALL: also those to it).</summary>
        public string RemoveDependencies(string WFProcessID, string UpdateLevel, bool CalculateTimeLine)
        {
            if (GetProcess(WFProcessID, null) == null)
                return NotFound("PROCESS", WFProcessID);
            foreach (XmlElement xmlPredecessor in Children(WFProcessID, "PREDECESSOR"))
                Store.Disassociate("PREDECESSOR", WFProcessID, Field(xmlPredecessor, "WORKFLOWPROCESSID"));
            return null;
        }

        /// <summary>Applies the deliverable's new dates and its steps' changes.</summary>
        public string ModifyTimeLineForTheDeliverable(string ProjectID, string DeliverableID, string DeliverableTempXML, string ActivityCollectionXML, string ListXML)
        {
            XmlElement xmlDeliverable = GetProcess(DeliverableID, "DELIVERABLE");
            if (xmlDeliverable == null)
                return NotFound("DELIVERABLE", DeliverableID);
            string str_Error = null;
            if (!string.IsNullOrEmpty(DeliverableTempXML))
            {
                XmlElement xmlInput = (XmlElement)Load(DeliverableTempXML).SelectSingleNode("descendant-or-self::WORKFLOWPROCESS");
                if (xmlInput != null)
                {
                    SetField(xmlInput, "WORKFLOWPROCESSID", DeliverableID);
                    str_Error = Store.ApplyWithIDRelations(xmlInput, false);
                }
            }
            if (str_Error == null && !string.IsNullOrEmpty(ActivityCollectionXML))
            {
                foreach (XmlNode xmlStep in Load(ActivityCollectionXML).SelectNodes("descendant::ACTIVITY[ACTIVITYID]"))
                {
                    str_Error = Store.UpdateEntity((XmlElement)xmlStep);
                    if (str_Error != null) break;
                }
            }
            return str_Error;
        }

        /// <summary>Applies the visual designer's changes (steps, transitions, dates) to the deliverable.</summary>
        public string UpdateDeliverableForVisualWorkflow(string DeliverableID, string SubflowActivityID, bool CalculateTimeline, ref string DeliverableInputXML)
        {
            XmlDocument xmlDoc = Load(DeliverableInputXML);
            if (GetProcess(Field(xmlDoc.DocumentElement, "WORKFLOWPROCESSID"), null) == null)
                return NotFound("PROCESS", Field(xmlDoc.DocumentElement, "WORKFLOWPROCESSID"));
            string str_Error = Store.ApplyWithIDRelations(xmlDoc.DocumentElement, false);
            if (str_Error == null)
                DeliverableInputXML = xmlDoc.OuterXml;
            return str_Error;
        }

        /// <summary>Submits the resource requests; every listed activity counts as updated.</summary>
        public string SubmitRequestsForActivities(string DeliverableIDList, string TaskIDList, string ActivityIDList, string RequestIDList, out string UpdatedActivityIdList, out string ObsoleteResCatSelectedActIdList)
        {
            UpdatedActivityIdList = ActivityIDList;
            ObsoleteResCatSelectedActIdList = "";
            foreach (string str_ID in (RequestIDList ?? "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                XmlElement xmlRequest = Store.GetEntity("RESOURCEREQUEST", str_ID.Trim());
                if (xmlRequest == null)
                    return EntityStore.ErrorXML("MWB_REQUEST_NOT_FOUND", "Resource request " + str_ID + " does not exist.");
                SetField(xmlRequest, "STATUS", "Submitted");
                Store.UpdateEntity(xmlRequest);
            }
            return null;
        }
        #endregion

        #region Timelines
        /// <summary>
        /// Plans the deliverable backwards from its due date: the steps' durations (minutes) in working days
        /// end on the due date. The deliverable gets the dates; UpdatedDateXML holds them.
        /// </summary>
        public string CalculateReverseTimeLine(ref string DeliverableXML, string Mode, DateTime ProcessDueDate, ref double ProcessDuration, ref DateTime ProcessStartdate, ref string UpdatedDateXML)
        {
            XmlDocument xmlDoc = Load(DeliverableXML);
            XmlElement xmlProcess = (XmlElement)xmlDoc.SelectSingleNode("descendant-or-self::WORKFLOWPROCESS");
            double dbl_Minutes;
            if (xmlProcess == null)
                return EntityStore.ErrorXML("MWB_INVALID_INPUT", "The input has no WORKFLOWPROCESS.");
            long lng_Days = DurationDays(xmlProcess, out dbl_Minutes);
            ProcessDuration = dbl_Minutes;
            ProcessStartdate = SubtractWorkingDays(ProcessDueDate, lng_Days);
            SetDate(xmlProcess, "STARTDATE", ProcessStartdate);
            SetDate(xmlProcess, "DUEDATE", ProcessDueDate);
            DeliverableXML = xmlDoc.OuterXml;
            UpdatedDateXML = "<DATES>" + xmlProcess["STARTDATE"].OuterXml + xmlProcess["DUEDATE"].OuterXml + "<DURATION>" + dbl_Minutes.ToString(CultureInfo.InvariantCulture) + "</DURATION></DATES>";
            return null;
        }

        /// <summary>Sets the subflow step's dates and duration.</summary>
        public string UpdateReverseTimeLine(string SubflowActivityID, string SubflowActInfoID, DateTime StartDate, DateTime DueDate, string Duration, string InputXML)
        {
            if (DueDate < StartDate)
                return EntityStore.ErrorXML("MWB_INVALID_TIMELINE", "The due date is before the start date.");
            XmlElement xmlStep = Store.GetEntity(null, SubflowActivityID);
            if (xmlStep == null)
                return EntityStore.ErrorXML("MWB_ACTIVITY_NOT_FOUND", "Activity " + SubflowActivityID + " does not exist.");
            SetDate(xmlStep, "STARTDATE", StartDate);
            SetDate(xmlStep, "DUEDATE", DueDate);
            if (!string.IsNullOrEmpty(Duration)) SetField(xmlStep, "DURATION", Duration);
            return Store.UpdateEntity(xmlStep);
        }

        /// <summary>
        /// Plans the deliverable backwards from its due date and creates it. When the planned start falls
        /// before the project's start, nothing is created and IsStartDateBeyondProject is set.
        /// </summary>
        public string CalculateReverseTLAndCareateDeliverable(string InputXML, DateTime dt_ProcessDueDate, DateTime dt_ProjectStartDate, string PackageDefID, string ProcessDefID,
                                                                string ParentProjectID, string ListOfPredecessors, string[][] strA_SolutionConfig, ref string OutPutXML, ref bool IsStartDateBeyondProject)
        {
            double dbl_Duration = 0;
            DateTime dt_Start = DateTime.MinValue;
            string str_Dates = null;
            string str_Error = CalculateReverseTimeLine(ref InputXML, null, dt_ProcessDueDate, ref dbl_Duration, ref dt_Start, ref str_Dates);
            if (str_Error != null)
                return str_Error;
            IsStartDateBeyondProject = dt_Start < dt_ProjectStartDate.Date;
            if (IsStartDateBeyondProject)
            {
                OutPutXML = InputXML;
                return null;
            }
            return CreateDeliverable(InputXML, PackageDefID, ProcessDefID, ParentProjectID, ListOfPredecessors, strA_SolutionConfig, ref OutPutXML);
        }
        #endregion

        #region Briefs and groups
        public string CopyBrief(string str_BriefID, string str_AdditionalRelationship, out string str_NewBriefID, out string str_BriefTypeID)
        {
            str_NewBriefID = str_BriefTypeID = null;
            XmlElement xmlBrief = Store.GetEntity("BRIEF", str_BriefID);
            if (xmlBrief == null)
                return EntityStore.ErrorXML("MWB_BRIEF_NOT_FOUND", "Brief " + str_BriefID + " does not exist.");
            str_BriefTypeID = Field(xmlBrief, "BRIEFTYPEID");
            foreach (XmlElement xmlType in Store.GetRelated(str_BriefID, "BRIEF_BRIEFTYPE"))
                str_BriefTypeID = Field(xmlType, "BRIEFTYPEID");
            xmlBrief["BRIEFID"].InnerText = "";
            SetField(xmlBrief, "STATUS", "Draft");
            str_NewBriefID = Store.CreateEntity(xmlBrief);
            if (!string.IsNullOrEmpty(str_BriefTypeID) && Store.GetEntity("BRIEFTYPE", str_BriefTypeID) != null)
                Store.Associate("BRIEF_BRIEFTYPE", str_NewBriefID, str_BriefTypeID);
            foreach (string str_Relation in (str_AdditionalRelationship ?? "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (XmlElement xmlRelated in Store.GetRelated(str_BriefID, str_Relation.Trim()))
                    Store.Associate(str_Relation.Trim(), str_NewBriefID, Field(xmlRelated, EntityStore.KeyFieldName(xmlRelated)));
            }
            return null;
        }

        /// <summary>Sets the brief's status and links it to the project; ReturnXML gets the brief.</summary>
        public string UpdateBriefDeliverablesAndStatus(string str_BriefID, string str_ProjectID, string str_BriefStatus, string str_Event, string[][] strA_SolutionConfig, out string str_ReturnXML)
        {
            str_ReturnXML = null;
            XmlElement xmlBrief = Store.GetEntity("BRIEF", str_BriefID);
            if (xmlBrief == null)
                return EntityStore.ErrorXML("MWB_BRIEF_NOT_FOUND", "Brief " + str_BriefID + " does not exist.");
            if (!string.IsNullOrEmpty(str_ProjectID))
            {
                if (GetProcess(str_ProjectID, "PROJECT") == null)
                    return NotFound("PROJECT", str_ProjectID);
                Store.Associate("PROJECT_BRIEF", str_ProjectID, str_BriefID);
            }
            if (!string.IsNullOrEmpty(str_BriefStatus))
                SetField(xmlBrief, "STATUS", str_BriefStatus);
            Store.UpdateEntity(xmlBrief);
            str_ReturnXML = Store.GetEntity("BRIEF", str_BriefID).OuterXml;
            if (!string.IsNullOrEmpty(str_Event))
                RaiseEvent(str_Event, "BRIEF", str_BriefID);
            return null;
        }

        /// <summary>The brief with its brief type, for printing.</summary>
        public string GetBriefDetailsForPrintBrief(string str_BriefID, string str_BriefTypeID, ref string str_ReturnXML)
        {
            XmlElement xmlBrief = Store.GetEntity("BRIEF", str_BriefID);
            if (xmlBrief == null)
                return EntityStore.ErrorXML("MWB_BRIEF_NOT_FOUND", "Brief " + str_BriefID + " does not exist.");
            XmlElement xmlType = Store.GetEntity("BRIEFTYPE", str_BriefTypeID);
            str_ReturnXML = "<BRIEFCOLLECTION><BRIEF>" + xmlBrief.InnerXml + "<BRIEF_BRIEFTYPE>" + (xmlType == null ? "" : xmlType.OuterXml) + "</BRIEF_BRIEFTYPE></BRIEF></BRIEFCOLLECTION>";
            return null;
        }

        /// <summary>GROUPCOLLECTION of the listed groups (comma separated) with their member users.</summary>
        public string GetGroupsAndUsersForRoles(string GroupIDList, ref string OutputXML)
        {
            StringBuilder sb_Output = new StringBuilder("<GROUPCOLLECTION>");
            foreach (string str_ID in (GroupIDList ?? "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                XmlElement xmlGroup = Store.GetEntity("GROUP", str_ID.Trim());
                if (xmlGroup == null) continue;
                sb_Output.Append("<GROUP>" + xmlGroup.InnerXml + "<GROUP_MEMBERUSER>");
                foreach (XmlElement xmlUser in Store.GetRelated(str_ID.Trim(), "GROUP_MEMBERUSER"))
                    sb_Output.Append(xmlUser.OuterXml);
                sb_Output.Append("</GROUP_MEMBERUSER></GROUP>");
            }
            OutputXML = sb_Output.Append("</GROUPCOLLECTION>").ToString();
            return null;
        }
        #endregion
    }
}
