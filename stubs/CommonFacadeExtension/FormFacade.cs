// Stand-in for the form facade (assembly CommonFacadeExtension): reads a form configuration
// (FORMCONFIGURATION with TARGETOBJECT and FIELDLIST/FIELD/FIELDNAME, or the Form control's
// Form/Section/Column/Field/@Name), builds the search that reads the form's fields and the form input XML
// from its answer. Configuration: ConfigurationXML (XML text or a file path), else the Form control's
// install/<tenant>/<solution>/Configuration/XML/FormBuilder/<FormName>_FormConfiguration.xml.
#region Using
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>An object associated with the form's data (type, ID, relation).</summary>
    public class ObjectInfo
    {
        public string ObjectType;
        public string ObjectID;
        public string RelationName;
    }

    public class FormFacade
    {
        #region Properties
        public string FormName { get; set; }
        public string SessionID { get; set; }
        public string UserID { get; set; }
        public string TenantName { get; set; }
        public string SolutionName { get; set; }
        public string WidgetName { get; set; }
        public string CurrentLanguage { get; set; }
        public string ConfigurationXML { get; set; }
        public bool ShowConfiguredFields { get; set; }
        /// <summary>"XMLPATH" when ConfigurationXML is a file path, "INNERXML" when it is the XML itself.</summary>
        public string ConfigurationXMLType { get; set; }
        #endregion

        public FormFacade() { }

        public FormFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.TenantName = TenantName;
            this.CurrentLanguage = CurrentLanguage;
        }

        #region Configuration
        private XmlDocument LoadConfiguration()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            if (!string.IsNullOrEmpty(ConfigurationXML) && ConfigurationXML.TrimStart().StartsWith("<"))
                xmlDoc.LoadXml(ConfigurationXML);
            else if (!string.IsNullOrEmpty(ConfigurationXML) && File.Exists(ConfigurationXML))
                xmlDoc.Load(ConfigurationXML);
            else
                xmlDoc.Load(Path.Combine(EntityStore.TenantFolder(TenantName), Path.Combine(SolutionName ?? "",
                    Path.Combine("Configuration", Path.Combine("XML", Path.Combine("FormBuilder", FormName + "_FormConfiguration.xml"))))));
            return xmlDoc;
        }

        private static string TargetObject(XmlDocument Configuration)
        {
            XmlNode xmlTarget = Configuration.SelectSingleNode("descendant::TARGETOBJECT");
            return xmlTarget == null ? "WORKFLOWPROCESS" : xmlTarget.InnerText.Trim();
        }

        private static List<string> Fields(XmlDocument Configuration)
        {
            List<string> lst_Fields = new List<string>();
            foreach (XmlNode xmlField in Configuration.SelectNodes("descendant::FIELDLIST/FIELD/FIELDNAME|descendant::Form/Section/Column/Field/@Name"))
                if (!lst_Fields.Contains(xmlField.InnerText.Trim())) lst_Fields.Add(xmlField.InnerText.Trim());
            return lst_Fields;
        }
        #endregion

        #region Methods
        /// <summary>The SEARCH over the form's target object and the list of its fields (FIELDLIST/FIELDNAME).</summary>
        public string GetSearchAndFieldCollectionXML(out string SearchConfigXML, out string AttributesListXML)
        {
            SearchConfigXML = AttributesListXML = null;
            XmlDocument xmlConfig;
            try { xmlConfig = LoadConfiguration(); }
            catch (Exception ex) { return EntityStore.ErrorXML("FORM_CONFIGURATION_NOT_FOUND", ex.Message); }
            string str_Search;
            GetHierarchicalSearchXML("EDIT", out str_Search);
            SearchConfigXML = str_Search;
            StringBuilder sb_Fields = new StringBuilder("<FIELDLIST TARGETOBJECT=\"" + SecurityElement.Escape(TargetObject(xmlConfig)) + "\">");
            foreach (string str_Field in Fields(xmlConfig))
                sb_Fields.Append("<FIELDNAME>" + SecurityElement.Escape(str_Field) + "</FIELDNAME>");
            AttributesListXML = sb_Fields.Append("</FIELDLIST>").ToString();
            return null;
        }

        /// <summary>An empty data record of the fields (a new object).</summary>
        public string CreateDataXML(string AttributesListXML, out string DataXML)
        {
            DataXML = null;
            XmlDocument xmlFields = new XmlDocument();
            xmlFields.LoadXml(AttributesListXML);
            string str_Target = xmlFields.DocumentElement.GetAttribute("TARGETOBJECT");
            StringBuilder sb_Data = new StringBuilder("<" + str_Target + "COLLECTION><" + str_Target + ">");
            foreach (XmlNode xmlField in xmlFields.SelectNodes("FIELDLIST/FIELDNAME"))
                sb_Data.Append("<" + xmlField.InnerText + "/>");
            DataXML = sb_Data.Append("</" + str_Target + "></" + str_Target + "COLLECTION>").ToString();
            return null;
        }

        /// <summary>The hierarchical SEARCH selecting the form's fields of its target object.</summary>
        public string GetHierarchicalSearchXML(string Mode, out string SearchXML)
        {
            SearchXML = null;
            XmlDocument xmlConfig;
            try { xmlConfig = LoadConfiguration(); }
            catch (Exception ex) { return EntityStore.ErrorXML("FORM_CONFIGURATION_NOT_FOUND", ex.Message); }
            StringBuilder sb_Search = new StringBuilder("<SEARCH><TARGETOBJECT>" + SecurityElement.Escape(TargetObject(xmlConfig)) + "</TARGETOBJECT><TARGETENTITY><SELECTLIST>");
            foreach (string str_Field in Fields(xmlConfig))
                sb_Search.Append("<EXPRESSION><FIELDNAME>" + SecurityElement.Escape(str_Field) + "</FIELDNAME><ALIAS>" + SecurityElement.Escape(str_Field) + "</ALIAS></EXPRESSION>");
            SearchXML = sb_Search.Append("</SELECTLIST></TARGETENTITY></SEARCH>").ToString();
            return null;
        }

        /// <summary>The form input (FORMINPUT with the form name, mode and the first data record).</summary>
        public string GetFormInputXML(string Mode, string DataXML, out string FormInputXML, out List<ObjectInfo> ObjectAssociations)
        {
            FormInputXML = null;
            ObjectAssociations = new List<ObjectInfo>();
            if (string.IsNullOrEmpty(DataXML))
                return EntityStore.ErrorXML("FORM_NO_DATA", "The form has no data.");
            XmlDocument xmlData = new XmlDocument();
            xmlData.XmlResolver = null;
            xmlData.LoadXml(DataXML);
            XmlNode xmlRecord = xmlData.DocumentElement.SelectSingleNode("*");
            FormInputXML = "<FORMINPUT FORMNAME=\"" + SecurityElement.Escape(FormName) + "\" MODE=\"" + SecurityElement.Escape(Mode) + "\">"
                + (xmlRecord == null ? "" : xmlRecord.OuterXml) + "</FORMINPUT>";
            return null;
        }
        #endregion

        #region Form control data
        /// <summary>
        /// The data of a Form control as one record: FORMDATA with an element per field of the
        /// form's InputXML (read from the control, so it holds the values being edited), carrying
        /// the field's value (Value text; the selected items' values joined by "$AL$").
        /// </summary>
        public void GetEntireFormDataXml(string Mode, string FilterValue, System.Web.UI.Control FormControl, ref string FormDataXML)
        {
            string str_InputXML = (string)FormControl.GetType().GetProperty("InputXML").GetValue(FormControl, null);
            XmlDocument xmlInput = new XmlDocument();
            xmlInput.XmlResolver = null;
            if (str_InputXML.TrimStart().StartsWith("<"))
                xmlInput.LoadXml(str_InputXML);
            else
                xmlInput.Load(str_InputXML);
            StringBuilder sb_Data = new StringBuilder("<FORMDATA FORMNAME=\"" + SecurityElement.Escape(FormName) + "\" MODE=\"" + SecurityElement.Escape(Mode) + "\">");
            string str_Filter = string.IsNullOrEmpty(FilterValue) ? "" : " and @FilterValue=" + ALXmlUtil.GetXpathValueString(FilterValue);
            foreach (XmlElement xmlField in xmlInput.SelectNodes("FieldList/Field[@Name" + str_Filter + "]"))
            {
                string str_Name = XmlConvert.EncodeLocalName(xmlField.GetAttribute("Name"));
                List<string> lst_Values = new List<string>();
                foreach (XmlNode xmlItem in xmlField.SelectNodes("Item[translate(@Selected,'yes','YES')='YES']/Value"))
                    lst_Values.Add(xmlItem.InnerText);
                XmlNode xmlValue = xmlField.SelectSingleNode("Value");
                if (lst_Values.Count == 0 && xmlValue != null)
                    lst_Values.Add(xmlValue.InnerText);
                sb_Data.Append("<" + str_Name + ">" + SecurityElement.Escape(string.Join("$AL$", lst_Values.ToArray())) + "</" + str_Name + ">");
            }
            FormDataXML = sb_Data.Append("</FORMDATA>").ToString();
        }

        /// <summary>
        /// Writes a web service's answer into the form input: each output parameter (a child of the
        /// answer's root) becomes the Value of the form field of the same name (of the current filter
        /// when one is given); complex or XML parameters keep their markup. InputXML gets the new input.
        /// </summary>
        public void GetUpdatedFormXml(List<string> ListOfWSOutputParams, string OutputXML, ref string InputXML, string ConfigurationXML, bool HasComplexParameter, bool HasXMLDataType, string FilterValue)
        {
            XmlDocument xmlOutput = new XmlDocument();
            xmlOutput.XmlResolver = null;
            xmlOutput.LoadXml(OutputXML);
            XmlDocument xmlInput = new XmlDocument();
            xmlInput.XmlResolver = null;
            xmlInput.LoadXml(InputXML);
            string str_Filter = string.IsNullOrEmpty(FilterValue) ? "" : " and @FilterValue=" + ALXmlUtil.GetXpathValueString(FilterValue);
            foreach (string str_Param in ListOfWSOutputParams)
            {
                XmlNode xmlParam = xmlOutput.DocumentElement.SelectSingleNode(str_Param);
                XmlElement xmlField = (XmlElement)xmlInput.SelectSingleNode("FieldList/Field[@Name=" + ALXmlUtil.GetXpathValueString(str_Param) + str_Filter + "]");
                if (xmlParam == null || xmlField == null)
                    continue;
                XmlNode xmlValue = xmlField.SelectSingleNode("Value");
                if (xmlValue == null)
                    xmlValue = xmlField.AppendChild(xmlInput.CreateElement("Value"));
                bool bMarkup = (HasComplexParameter && xmlParam.SelectSingleNode("*") != null) || (HasXMLDataType && ((XmlElement)xmlParam).GetAttribute("DataType").ToUpper() == "XML");
                if (bMarkup)
                    xmlValue.InnerXml = xmlParam.InnerXml;
                else
                    xmlValue.InnerText = xmlParam.InnerText;
            }
            InputXML = xmlInput.OuterXml;
        }
        #endregion
    }
}
