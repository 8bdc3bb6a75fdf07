// Stand-in for the application server's web-service invocation interface (Welbeza.ALWebServiceInterface):
// instead of calling a registered WSDL operation, the web-service activity <ID> is the XSLT file
// <Installed Path><Tenant>\WebServices\<ID>.xslt, applied to the form data XML; its output is the
// service's answer, whose root's child elements are the output parameters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace Welbeza.ALWebServiceInterface
{
    public class ALWebServiceInterfaceClass
    {
        #region Variables
        private string m_SessionID;
        private string m_UserID;
        private string m_TenantName;
        private string m_Language;
        private string m_SolutionName;
        private List<string> m_ListOfWSOutputParams = new List<string>();
        private bool m_HasComplexParameter;
        private bool m_HasXMLDataType;
        #endregion

        public ALWebServiceInterfaceClass(string SessionID, string UserID, string TenantName, string Language, string SolutionName)
        {
            m_SessionID = SessionID;
            m_UserID = UserID;
            m_TenantName = TenantName;
            m_Language = Language;
            m_SolutionName = SolutionName;
        }

        #region Properties
        /// <summary>Names of the output parameters of the last call.</summary>
        public List<string> ListOfWSOutputParams
        {
            get { return m_ListOfWSOutputParams; }
        }

        /// <summary>True when an output parameter of the last call holds child elements.</summary>
        public bool HasComplexParameter
        {
            get { return m_HasComplexParameter; }
        }

        /// <summary>True when an output parameter of the last call is marked DataType="XML".</summary>
        public bool HasXMLDataType
        {
            get { return m_HasXMLDataType; }
        }
        #endregion

        #region InvokeWebService
        /// <summary>
        /// Invokes the web-service activity with the form data. Returns null on success (OutputXML set),
        /// the exception text when the call failed; a ValidationMessage element in the answer is
        /// returned through ValidationMessage instead of an output.
        /// </summary>
        public string InvokeWebService(ulong WebServiceActivityID, string InputXML, ref string OutputXML, ref string ValidationMessage)
        {
            m_ListOfWSOutputParams.Clear();
            m_HasComplexParameter = false;
            m_HasXMLDataType = false;
            try
            {
                string str_XsltPath = ALCommon.GetInstallationDir() + m_TenantName + @"\WebServices\" + WebServiceActivityID.ToString() + ".xslt";
                if (!File.Exists(str_XsltPath))
                {
                    return "Web service activity " + WebServiceActivityID.ToString() + " is not registered.";
                }
                XslCompiledTransform xslt_Service = new XslCompiledTransform();
                xslt_Service.Load(str_XsltPath);
                XmlDocument XmlDoc_Input = new XmlDocument();
                XmlDoc_Input.XmlResolver = null;
                XmlDoc_Input.LoadXml(InputXML);
                StringBuilder sb_Output = new StringBuilder();
                XsltArgumentList xslArgs = new XsltArgumentList();
                xslArgs.AddParam("UserID", "", m_UserID ?? "");
                xslArgs.AddParam("Language", "", m_Language ?? "");
                using (XmlWriter xw_Output = XmlWriter.Create(sb_Output, xslt_Service.OutputSettings))
                {
                    xslt_Service.Transform(XmlDoc_Input, xslArgs, xw_Output);
                }
                XmlDocument XmlDoc_Output = new XmlDocument();
                XmlDoc_Output.LoadXml(sb_Output.ToString());
                XmlNode XmlNode_Validation = XmlDoc_Output.DocumentElement.SelectSingleNode("ValidationMessage");
                if (XmlNode_Validation != null && XmlNode_Validation.InnerText.Trim() != "")
                {
                    ValidationMessage = XmlNode_Validation.InnerText;
                    return null;
                }
                foreach (XmlNode XmlNode_Param in XmlDoc_Output.DocumentElement.ChildNodes)
                {
                    if (XmlNode_Param.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    m_ListOfWSOutputParams.Add(XmlNode_Param.Name);
                    if (XmlNode_Param.SelectSingleNode("*") != null)
                    {
                        m_HasComplexParameter = true;
                    }
                    if (((XmlElement)XmlNode_Param).GetAttribute("DataType").ToUpper() == "XML")
                    {
                        m_HasXMLDataType = true;
                    }
                }
                OutputXML = XmlDoc_Output.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
    }
}
