// Stand-in for the application server's data-transfer facade: a transfer configuration
// install/<tenant>/<solution>/Configuration/DataTransfer/<ConfigurationName>.xml
// (<DATATRANSFER><SOURCE>WORKFLOWPROCESS</SOURCE><TARGET>DIGITALASSET</TARGET>
//  <MAPPING SOURCEFIELD='PROCESSNAME' TARGETFIELD='TITLE'/>...</DATATRANSFER>) copies the fields of the
// source entities that pass the source filter (FILTERLIST with EXPRESSION/OPERATOR EQUALTO/EXPRESSIONVALUE)
// into <TARGET>COLLECTION/<TARGET>, read from the one entity store (stubs/AppServer/EntityStore.cs).
#region Using
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Solutions.Facade.InfrastructureFacade
{
    public class DataTransfer
    {
        #region Declarations
        private string m_TenantName;
        private Dictionary<string, string> m_SourceFilters = new Dictionary<string, string>();
        public bool GetFilesToSolutionMachine;
        public string ConfigurationName;
        public string SolutionName;
        #endregion

        public DataTransfer(string SessionID, string UserID, string TenantName, string Language, string SolutionName)
        {
            m_TenantName = TenantName;
            this.SolutionName = SolutionName;
        }

        private string ConfigurationPath
        {
            get
            {
                return Path.Combine(EntityStore.TenantFolder(m_TenantName), Path.Combine(SolutionName ?? "",
                    Path.Combine("Configuration", Path.Combine("DataTransfer", (ConfigurationName ?? "") + ".xml"))));
            }
        }

        public bool IsConfigurationExist()
        {
            return !string.IsNullOrEmpty(ConfigurationName) && File.Exists(ConfigurationPath);
        }

        public void AddSourceFilter(string FilterName, string FilterXML)
        {
            m_SourceFilters[FilterName] = FilterXML;
        }

        /// <summary>The target entities built from the filtered source entities by the configured field mapping.</summary>
        public string GetTransferredDataXML(string Mode, ref string TransferXML)
        {
            if (!IsConfigurationExist())
                return EntityStore.ErrorXML("DATATRANSFER_CONFIGURATION_NOT_FOUND", "Data transfer configuration " + ConfigurationName + " does not exist.");
            XmlDocument xmlConfig = new XmlDocument();
            xmlConfig.XmlResolver = null;
            xmlConfig.Load(ConfigurationPath);
            string str_Source = xmlConfig.SelectSingleNode("DATATRANSFER/SOURCE").InnerText.Trim();
            string str_Target = xmlConfig.SelectSingleNode("DATATRANSFER/TARGET").InnerText.Trim();
            StringBuilder sb_Output = new StringBuilder("<" + str_Target + "COLLECTION>");
            foreach (XmlElement xmlSource in EntityStore.ForTenant(m_TenantName).GetEntities(str_Source))
            {
                if (!Passes(xmlSource)) continue;
                sb_Output.Append("<" + str_Target + ">");
                foreach (XmlElement xmlMap in xmlConfig.SelectNodes("DATATRANSFER/MAPPING"))
                {
                    XmlElement xmlField = xmlSource[xmlMap.GetAttribute("SOURCEFIELD")];
                    string str_TargetField = xmlMap.GetAttribute("TARGETFIELD");
                    sb_Output.Append("<" + str_TargetField + ">" + (xmlField == null ? "" : xmlField.InnerXml) + "</" + str_TargetField + ">");
                }
                sb_Output.Append("</" + str_Target + ">");
            }
            TransferXML = sb_Output.Append("</" + str_Target + "COLLECTION>").ToString();
            return null;
        }

        private bool Passes(XmlElement Source)
        {
            foreach (string str_Filter in m_SourceFilters.Values)
            {
                XmlDocument xmlFilter = new XmlDocument();
                xmlFilter.LoadXml(str_Filter);
                foreach (XmlNode xmlOne in xmlFilter.SelectNodes("descendant::FILTER"))
                {
                    XmlElement xmlField = Source[xmlOne.SelectSingleNode("EXPRESSION").InnerText.Trim()];
                    string str_Value = xmlOne.SelectSingleNode("EXPRESSIONVALUE").InnerText.Trim();
                    if (xmlField == null || !string.Equals(xmlField.InnerText.Trim(), str_Value, StringComparison.OrdinalIgnoreCase))
                        return false;
                }
            }
            return true;
        }
    }
}
