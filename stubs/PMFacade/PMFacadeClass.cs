// Stand-in for the project-management facade of the application server (PMFacadeClass): process
// definitions, processes, unique IDs, vaults/sections and facet types, answered from the one
// entity store (stubs/AppServer/EntityStore.cs). Day/minute conversion uses the tenant's
// CONFIGURATION/DATECALCULATION/WORKINGHOURS (8 when absent).
#region Using
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Solutions.Facade.PMFacade
{
    public class PMFacadeClass
    {
        #region Declarations
        private string m_SessionID;
        private string m_UserID;
        private string m_TenantName;
        private string m_Language;
        #endregion

        #region Constructor
        public PMFacadeClass(string SessionID, string UserID, string TenantName, string Language)
        {
            m_SessionID = SessionID;
            m_UserID = UserID;
            m_TenantName = TenantName;
            m_Language = Language;
        }
        #endregion

        private EntityStore Store
        {
            get { return EntityStore.ForTenant(m_TenantName); }
        }

        #region Working time
        /// <summary>The tenant's working hours per day (CONFIGURATION/DATECALCULATION/WORKINGHOURS), 8 by default.</summary>
        public static long WorkingHours(string TenantName)
        {
            long lng_Hours;
            XmlNode xmlNode;
            ALCommon.GetTenantSettingNode(TenantName ?? "DemoTenant", "CONFIGURATION/DATECALCULATION/WORKINGHOURS", out xmlNode);
            if (xmlNode != null && long.TryParse(xmlNode.InnerText.Trim(), out lng_Hours) && lng_Hours > 0)
                return lng_Hours;
            return 8;
        }

        /// <summary>Working days as minutes (days x working hours x 60).</summary>
        public long ConvertDaysToMinutes(long Days)
        {
            return Days * WorkingHours(m_TenantName) * 60;
        }

        /// <summary>Whole working days in the minutes; the minutes left over go to RemainderMinutes.</summary>
        public long ConvertMinutesToDays(long Minutes, ref long RemainderMinutes)
        {
            long lng_DayMinutes = WorkingHours(m_TenantName) * 60;
            RemainderMinutes = Minutes % lng_DayMinutes;
            return Minutes / lng_DayMinutes;
        }
        #endregion

        #region IDs
        /// <summary>A new ID from the store's counter.</summary>
        public string GetUniqueID(ref ulong UniqueID)
        {
            UniqueID = Convert.ToUInt64(Store.NextID());
            return null;
        }
        #endregion

        #region Definitions
        /// <summary>The stored process definition as WORKFLOWPROCESS (WORKFLOWPROCESSID = definition ID) with its steps.</summary>
        public string GetProcessDefinitionByID(string PackageDefinitionID, string ProcessDefinitionID, out string ProcessDefinitionXML)
        {
            ProcessDefinitionXML = null;
            XmlElement xmlDefinition = Store.GetEntity("PROCESSDEFINITION", ProcessDefinitionID);
            if (xmlDefinition == null)
                return EntityStore.ErrorXML("PROCESSDEFINITION_NOT_FOUND", "Process definition " + ProcessDefinitionID + " does not exist.");
            StringBuilder sb_Output = new StringBuilder();
            sb_Output.Append("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + ProcessDefinitionID + "</WORKFLOWPROCESSID>" + xmlDefinition.InnerXml.Replace("<PROCESSDEFINITIONID>" + ProcessDefinitionID + "</PROCESSDEFINITIONID>", "") + "<PROCESS_ACTIVITY>");
            foreach (XmlElement xmlStep in Store.GetRelated(ProcessDefinitionID, "PROCESS_ACTIVITY"))
                sb_Output.Append(xmlStep.OuterXml);
            sb_Output.Append("</PROCESS_ACTIVITY></WORKFLOWPROCESS>");
            ProcessDefinitionXML = sb_Output.ToString();
            return null;
        }

        /// <summary>The stored PACKAGEDEFINITION of that name with its process definitions (PACKAGE/PACKAGE_PROCESS/WORKFLOWPROCESS).</summary>
        public string GetPackageDefinitionByName(string PackageName, out string PackageDefinitionXML)
        {
            PackageDefinitionXML = null;
            foreach (XmlElement xmlPackage in Store.GetEntities("PACKAGEDEFINITION"))
            {
                XmlNode xmlName = xmlPackage.SelectSingleNode("PACKAGENAME");
                if (xmlName != null && string.Equals(xmlName.InnerText, PackageName, StringComparison.OrdinalIgnoreCase))
                {
                    StringBuilder sb_Output = new StringBuilder("<PACKAGEDEFINITION>" + xmlPackage.InnerXml + "<PACKAGE><PACKAGE_PROCESS>");
                    foreach (XmlElement xmlProcess in Store.GetRelated(xmlPackage["PACKAGEDEFINITIONID"].InnerText, "PACKAGE_PROCESS"))
                        sb_Output.Append("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + xmlProcess["PROCESSDEFINITIONID"].InnerText + "</WORKFLOWPROCESSID>" + xmlProcess.InnerXml + "</WORKFLOWPROCESS>");
                    sb_Output.Append("</PACKAGE_PROCESS></PACKAGE></PACKAGEDEFINITION>");
                    PackageDefinitionXML = sb_Output.ToString();
                    return null;
                }
            }
            return EntityStore.ErrorXML("PACKAGEDEFINITION_NOT_FOUND", "Package " + PackageName + " does not exist.");
        }

        /// <summary>TYPE with PRIMARYKEY (the facet type ID) and its FIELDS.</summary>
        public string GetFacetTypeFields(string FacetTypeID, out string FacetFieldsXML)
        {
            FacetFieldsXML = null;
            XmlElement xmlType = Store.GetEntity(null, FacetTypeID);
            if (xmlType == null)
                return EntityStore.ErrorXML("FACETTYPE_NOT_FOUND", "Facet type " + FacetTypeID + " does not exist.");
            FacetFieldsXML = "<TYPE><PRIMARYKEY>" + FacetTypeID + "</PRIMARYKEY>" + xmlType.InnerXml + "</TYPE>";
            return null;
        }
        #endregion

        #region Processes
        /// <summary>Applies the WORKFLOWPROCESS update (fields and TYPE='RELATION' children) to the store.</summary>
        public string UpdateProcess(bool CalculateTimeline, bool SendNotification, ref string ProcessXML)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(ProcessXML);
            string str_Error = Store.ApplyWithIDRelations(xmlDoc.DocumentElement, false);
            if (str_Error == null)
                ProcessXML = xmlDoc.OuterXml;
            if (str_Error == null && CalculateTimeline)
                str_Error = CalculateTimeLine(xmlDoc.DocumentElement["WORKFLOWPROCESSID"] == null ? null : xmlDoc.DocumentElement["WORKFLOWPROCESSID"].InnerText.Trim());
            return str_Error;
        }

        /// <summary>
        /// The process's due date from its start date and its steps' durations (DURATION, or their
        /// ACTIVITYINFORMATION's, in minutes; a cancelled step takes none) along its transitions: a step
        /// starts when its predecessors end (a process without transitions takes its steps in a row) and
        /// the process is due when its last step ends, on the last of that many working days (Monday to Friday).
        /// A process without a start date is left as it is.
        /// </summary>
        public string CalculateTimeLine(string ProcessID)
        {
            XmlElement xmlProcess = Store.GetEntity("WORKFLOWPROCESS", ProcessID);
            long lng_Minutes = 0, lng_Value, lng_DayMinutes = WorkingHours(m_TenantName) * 60;
            if (xmlProcess == null)
                return EntityStore.ErrorXML("PROCESS_NOT_FOUND", "Process " + ProcessID + " does not exist.");
            XmlNode xmlStart = xmlProcess.SelectSingleNode("STARTDATE");
            if (xmlStart == null || xmlStart.SelectSingleNode("YEAR") == null)
                return null;
            Dictionary<string, long> dct_Duration = new Dictionary<string, long>(), dct_End = new Dictionary<string, long>();
            List<string[]> lst_Transitions = new List<string[]>();
            string str_Previous = null;
            foreach (XmlElement xmlStep in Store.GetRelated(ProcessID, "PROCESS_ACTIVITY"))
            {
                string str_StepID = xmlStep["ACTIVITYID"].InnerText;
                XmlNode xmlDuration = xmlStep.SelectSingleNode("DURATION");
                if (xmlDuration == null)
                {
                    foreach (XmlElement xmlInfo in Store.GetRelated(str_StepID, "ACTIVITY_INFORMATION"))
                        xmlDuration = xmlInfo.SelectSingleNode("DURATION");
                }
                if (xmlDuration == null || !long.TryParse(xmlDuration.InnerText.Trim(), out lng_Value) || (xmlStep["STATUS"] != null && xmlStep["STATUS"].InnerText == "Cancelled"))
                    lng_Value = 0;
                dct_Duration[str_StepID] = dct_End[str_StepID] = lng_Value;
                if (str_Previous != null)
                    lst_Transitions.Add(new string[] { str_Previous, str_StepID });
                str_Previous = str_StepID;
            }
            List<XmlElement> lst_Stored = Store.GetRelated(ProcessID, "PROCESS_TRANSITION");
            if (lst_Stored.Count > 0)
                lst_Transitions.Clear();
            foreach (XmlElement xmlTransition in lst_Stored)
            {
                List<XmlElement> lst_From = Store.GetRelated(xmlTransition["TRANSITIONID"].InnerText, "FROMACTIVITY"), lst_To = Store.GetRelated(xmlTransition["TRANSITIONID"].InnerText, "TOACTIVITY");
                if (lst_From.Count > 0 && lst_To.Count > 0)
                    lst_Transitions.Add(new string[] { lst_From[0]["ACTIVITYID"].InnerText, lst_To[0]["ACTIVITYID"].InnerText });
            }
            // Each pass moves the steps' ends on by one transition; as many passes as steps reach every path's end.
            for (int int_Pass = 0; int_Pass < dct_Duration.Count; int_Pass++)
            {
                foreach (string[] arr_Transition in lst_Transitions)
                {
                    if (dct_End.ContainsKey(arr_Transition[0]) && dct_End.ContainsKey(arr_Transition[1]))
                        dct_End[arr_Transition[1]] = Math.Max(dct_End[arr_Transition[1]], dct_End[arr_Transition[0]] + dct_Duration[arr_Transition[1]]);
                }
            }
            foreach (long lng_End in dct_End.Values)
                lng_Minutes = Math.Max(lng_Minutes, lng_End);
            DateTime dt_Due = Welbeza.WebServices.ALMarketingWorkBenchWS.ALMarketingWorkBenchWS.AddWorkingDays(new DateTime(int.Parse(xmlStart.SelectSingleNode("YEAR").InnerText), int.Parse(xmlStart.SelectSingleNode("MONTH").InnerText), int.Parse(xmlStart.SelectSingleNode("DAY").InnerText)),
                Math.Max(1, (lng_Minutes + lng_DayMinutes - 1) / lng_DayMinutes));
            XmlElement xmlDue = xmlProcess["DUEDATE"];
            if (xmlDue == null)
                xmlDue = (XmlElement)xmlProcess.AppendChild(xmlProcess.OwnerDocument.CreateElement("DUEDATE"));
            xmlDue.InnerXml = "<DAY>" + dt_Due.Day + "</DAY><MONTH>" + dt_Due.Month + "</MONTH><YEAR>" + dt_Due.Year + "</YEAR>";
            return Store.UpdateEntity(xmlProcess);
        }
        #endregion

        #region Vaults
        /// <summary>True when a CABINET entity of that name is stored.</summary>
        public bool IsVaultPresent(string CabinetName)
        {
            foreach (XmlElement xmlCabinet in Store.GetEntities("CABINET"))
            {
                XmlNode xmlName = xmlCabinet.SelectSingleNode("CABINETNAME");
                if (xmlName != null && string.Equals(xmlName.InnerText, CabinetName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>Creates the SECTIONs of the backslash-separated path that are not stored yet; the last one's ID.</summary>
        public string CreateSectionOnPath(string SectionPath, out ulong SectionID)
        {
            return new Welbeza.Services.Engines.DAMEngine.Section(0, m_Language, m_TenantName).CreateSectionsOnPath(SectionPath ?? "", out SectionID);
        }
        #endregion
    }
}
