#region Using
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines;
#endregion

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Reads and writes of the data hand-over between a process and its sub-processes, and of the
    /// process data the DAM section placement uses, that the pieces call.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Hand-over reads
        /// <summary>
        /// Reads a subflow activity for the hand-over into its sub-process: the activity with its
        /// ACTIVITY_INFORMATION (ACTUALPARAMETERS), the calling process (PROCESS_ACTIVITY) with its
        /// PROCESS_INFORMATION (RELEVANTDATAFIELDS), and the sub-process (SUBFLOWACTIVITY) with its
        /// PROCESS_INFORMATION (FORMALPARAMETERS, RELEVANTDATAFIELDS) and workflow information.
        /// ActivityCollectionXML is the ACTIVITYCOLLECTION answer. Returns null on success, else
        /// error collection XML.
        /// </summary>
        private string GetFormalParametersAndActualParametersForSubflow(string SubflowActivityID, out string ActivityCollectionXML)
        {
            StringBuilder sb_Search = new StringBuilder(800);
            sb_Search.Append("<SEARCH><TARGETOBJECT>ACTIVITY</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED><TARGETENTITY>");
            sb_Search.Append("<FILTERLIST><FILTER><EXPRESSION>ACTIVITYID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>"
                + System.Security.SecurityElement.Escape(SubflowActivityID) + "</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><FILTERID>1</FILTERID></FILTER></FILTERLIST>");
            sb_Search.Append("<RELATIONSHIP NAME='ACTIVITY_INFORMATION'></RELATIONSHIP>");
            sb_Search.Append("<RELATIONSHIP NAME='PROCESS_ACTIVITY'><RELATIONSHIP NAME='PROCESS_INFORMATION'></RELATIONSHIP></RELATIONSHIP>");
            sb_Search.Append("<RELATIONSHIP NAME='SUBFLOWACTIVITY'><RELATIONSHIP NAME='PROCESS_INFORMATION'></RELATIONSHIP>"
                + "<RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'></RELATIONSHIP></RELATIONSHIP>");
            sb_Search.Append("</TARGETENTITY></SEARCH>");

            return ReadForHandOver(sb_Search.ToString(), "SUBFLOWACTIVITYID", SubflowActivityID, "GetFormalParametersAndActualParametersForSubflow()", out ActivityCollectionXML);
        }

        /// <summary>
        /// Reads a sub-process for the hand-over back to its caller: the process with its
        /// PROCESS_INFORMATION (FORMALPARAMETERS, RELEVANTDATAFIELDS) and the calling subflow
        /// activity (SUBFLOWACTIVITY, restricted to SubflowActivityID when given) with its
        /// ACTIVITY_INFORMATION (ACTUALPARAMETERS) and its own process's data fields.
        /// ProcessCollectionXML is the WORKFLOWPROCESSCOLLECTION answer. Returns null on success,
        /// else error collection XML.
        /// </summary>
        private string GetFormalParametersAndActualParametersForProcess(string ProcessID, string SubflowActivityID, out string ProcessCollectionXML)
        {
            StringBuilder sb_Search = new StringBuilder(800);
            sb_Search.Append("<SEARCH><TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED><TARGETENTITY>");
            sb_Search.Append("<FILTERLIST><FILTER><EXPRESSION>WORKFLOWPROCESSID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>"
                + System.Security.SecurityElement.Escape(ProcessID) + "</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><FILTERID>1</FILTERID></FILTER></FILTERLIST>");
            sb_Search.Append("<RELATIONSHIP NAME='PROCESS_INFORMATION'></RELATIONSHIP>");
            sb_Search.Append("<RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'></RELATIONSHIP>");
            sb_Search.Append("<RELATIONSHIP NAME='SUBFLOWACTIVITY'>");
            if (!string.IsNullOrEmpty(SubflowActivityID))
            {
                sb_Search.Append("<FILTERLIST><FILTER><EXPRESSION>ACTIVITYID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>"
                    + System.Security.SecurityElement.Escape(SubflowActivityID) + "</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><FILTERID>2</FILTERID></FILTER></FILTERLIST>");
            }
            sb_Search.Append("<RELATIONSHIP NAME='ACTIVITY_INFORMATION'></RELATIONSHIP>");
            sb_Search.Append("<RELATIONSHIP NAME='PROCESS_ACTIVITY'><RELATIONSHIP NAME='PROCESS_INFORMATION'></RELATIONSHIP></RELATIONSHIP>");
            sb_Search.Append("</RELATIONSHIP></TARGETENTITY></SEARCH>");

            return ReadForHandOver(sb_Search.ToString(), "WORKFLOWPROCESSID", ProcessID, "GetFormalParametersAndActualParametersForProcess()", out ProcessCollectionXML);
        }

        /// <summary>Runs one hierarchical read; its failure is wrapped as PROCESS_READ_FAILED.</summary>
        private string ReadForHandOver(string SearchXML, string IDName, string IDValue, string MethodName, out string OutputXML)
        {
            string str_Result = null;
            string str_Output = null;
            OMInterface objOM = null;
            StringDictionary sd_Parameters = null;
            ALEngineError objEngineError = null;

            OutputXML = null;
            objOM = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            str_Result = objOM.GetHierarchialData(SearchXML, ref str_Output);
            if (str_Result != null)
            {
                sd_Parameters = new StringDictionary();
                sd_Parameters.Add(IDName, IDValue);
                sd_Parameters.Add("INPUTXML", SearchXML);
                sd_Parameters.Add("MOREINFO", "Error in GetHierarchialData().");
                objEngineError = new ALEngineError();
                objEngineError.AppendError("PROCESS_READ_FAILED", this.GetType().ToString(), MethodName, null, sd_Parameters, null, str_Result);
                return objEngineError.ErrorCollectionXML;
            }
            OutputXML = str_Output;
            return null;
        }
        #endregion

        #region Hand-over writes
        /// <summary>
        /// The record a data-field collection is stored on, with its FILESYSTEM (files and
        /// binders): BinderXML is the TCOLLECTION/T answer for the collection's type name and
        /// primary key. Returns null on success, else error collection XML.
        /// </summary>
        private string GetBinder(EntityFacetCollection EntityFacet, out string BinderXML)
        {
            StringBuilder sb_Search = new StringBuilder(400);
            sb_Search.Append("<SEARCH><TARGETOBJECT>" + EntityFacet.TypeName + "</TARGETOBJECT><TARGETOBJECTTYPE>" + EntityFacet.Type
                + "</TARGETOBJECTTYPE><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED><TARGETENTITY><SELECTLIST>");
            sb_Search.Append("<EXPRESSION><FIELDNAME>" + EntityFacet.PrimaryKeyName + "</FIELDNAME><ALIAS>" + EntityFacet.PrimaryKeyName + "</ALIAS></EXPRESSION>");
            sb_Search.Append("<EXPRESSION><FIELDNAME FileRequired='YES'>FILESYSTEM</FIELDNAME><ALIAS>FILESYSTEM</ALIAS></EXPRESSION></SELECTLIST>");
            sb_Search.Append("<FILTERLIST><FILTER><EXPRESSION>" + EntityFacet.PrimaryKeyName + "</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>"
                + System.Security.SecurityElement.Escape(EntityFacet.PrimaryKeyValue) + "</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><FILTERID>1</FILTERID></FILTER></FILTERLIST>");
            sb_Search.Append("</TARGETENTITY></SEARCH>");

            return ReadForHandOver(sb_Search.ToString(), EntityFacet.PrimaryKeyName, EntityFacet.PrimaryKeyValue, "GetBinder()", out BinderXML);
        }

        /// <summary>
        /// ASSOCIATE transfer of a relationship data field: the records named in ParameterValue
        /// (elements carrying their primary key) are linked to the parent record as they are, not
        /// copied. A relation element of the field's relationship holding only each record's key
        /// is added to the parent's update XML (InputXML, still open). Returns null on success,
        /// else error collection XML.
        /// </summary>
        private string CreateAssociations(EntityFacetCollection EntityFacet, string ParameterValue, ParameterMap ParameterField, string ProcessStatus, ref StringBuilder InputXML)
        {
            XmlDocument XmlDoc_Value = null;
            XmlNode XmlNode_Key = null;
            string str_RelationshipName = null;
            string str_KeyName = null;
            StringDictionary sd_Parameters = null;
            ALEngineError objEngineError = null;

            try
            {
                str_RelationshipName = string.IsNullOrEmpty(ParameterField.RelationshipName) ? ParameterField.ParameterName : ParameterField.RelationshipName;
                XmlDoc_Value = new XmlDocument();
                XmlDoc_Value.LoadXml("<VALUE>" + ParameterValue + "</VALUE>");

                InputXML.AppendFormat("<{0} TYPE='RELATION'>", str_RelationshipName);
                foreach (XmlNode XmlNode_Record in XmlDoc_Value.DocumentElement.ChildNodes)
                {
                    if (XmlNode_Record.NodeType != XmlNodeType.Element)
                        continue;
                    str_KeyName = string.IsNullOrEmpty(ParameterField.TypePrimaryKeyName) ? XmlNode_Record.Name + "ID" : ParameterField.TypePrimaryKeyName;
                    XmlNode_Key = XmlNode_Record.SelectSingleNode(str_KeyName);
                    if (XmlNode_Key != null && XmlNode_Key.InnerText.Trim() != "")
                    {
                        InputXML.AppendFormat("<{0}><{1}>{2}</{1}></{0}>", XmlNode_Record.Name, str_KeyName, System.Security.SecurityElement.Escape(XmlNode_Key.InnerText.Trim()));
                    }
                }
                InputXML.AppendFormat("</{0}>", str_RelationshipName);
                return null;
            }
            catch (Exception ex)
            {
                sd_Parameters = new StringDictionary();
                sd_Parameters.Add("TYPENAME", EntityFacet.TypeName);
                sd_Parameters.Add("PRIMARYKEY", EntityFacet.PrimaryKeyValue);
                sd_Parameters.Add("PARAMETERVALUE", ParameterValue);
                objEngineError = new ALEngineError();
                objEngineError.AppendError("DIGITALASSET_ASSOCIATION_FAILED", this.GetType().ToString(), "CreateAssociations()", null, sd_Parameters, ex, null);
                return objEngineError.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// COPY transfer of digital assets: each asset in ParameterValue is copied (a new
        /// DIGITALASSET with the same fields and files, without its key) and linked to the parent
        /// record through RelationshipName, in one UPDATEDATA on the parent. The copies made are
        /// appended to BinderXML (the XML of the assets copied so far). Returns null on success,
        /// else error collection XML.
        /// </summary>
        private string CopyDigitalAssets(EntityFacetCollection EntityFacet, string ParameterValue, string RelationshipName, ref string BinderXML)
        {
            XmlDocument XmlDoc_Value = null;
            XmlNode XmlNode_Key = null;
            XmlElement XmlElem_Copy = null;
            StringBuilder sb_Copies = null;
            string str_InputXML = null;
            string str_Result = null;
            OperationQueue objQueue = null;
            Operation objOperation = null;
            OMInterface objOM = null;
            StringDictionary sd_Parameters = null;
            ALEngineError objEngineError = null;

            try
            {
                XmlDoc_Value = new XmlDocument();
                XmlDoc_Value.LoadXml("<VALUE>" + ParameterValue + "</VALUE>");
                sb_Copies = new StringBuilder(500);
                foreach (XmlNode XmlNode_Asset in XmlDoc_Value.DocumentElement.SelectNodes("DIGITALASSET"))
                {
                    XmlElem_Copy = (XmlElement)XmlNode_Asset.CloneNode(true);
                    XmlNode_Key = XmlElem_Copy.SelectSingleNode("DIGITALASSETID");
                    if (XmlNode_Key != null)
                        XmlElem_Copy.RemoveChild(XmlNode_Key);
                    sb_Copies.Append(XmlElem_Copy.OuterXml);
                }
                if (sb_Copies.Length == 0)
                    return null;

                objQueue = new OperationQueue(true);
                objOperation = new Operation(string.IsNullOrEmpty(EntityFacet.Type) ? "ENTITY" : EntityFacet.Type, "UPDATEDATA");
                objOperation.AddParameter("INPUTXML", string.Format("<{0} MODIFIED='TRUE'><{1}>{2}</{1}><{3} TYPE='RELATION'>{4}</{3}></{0}>",
                    EntityFacet.TypeName, EntityFacet.PrimaryKeyName, EntityFacet.PrimaryKeyValue, RelationshipName, sb_Copies.ToString()));
                objQueue.AddOperation(objOperation);
                str_InputXML = objQueue.Xml;

                objOM = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                str_Result = objOM.Execute(ref str_InputXML);
                if (str_Result != null)
                {
                    sd_Parameters = new StringDictionary();
                    sd_Parameters.Add("TYPENAME", EntityFacet.TypeName);
                    sd_Parameters.Add("PRIMARYKEY", EntityFacet.PrimaryKeyValue);
                    sd_Parameters.Add("INPUTXML", str_InputXML);
                    sd_Parameters.Add("MOREINFO", "Error in OM Execute, while copying digital assets.");
                    objEngineError = new ALEngineError();
                    objEngineError.AppendError("COPY_DIGITALASSET_FAILED", this.GetType().ToString(), "CopyDigitalAssets()", null, sd_Parameters, null, str_Result);
                    return objEngineError.ErrorCollectionXML;
                }
                BinderXML = BinderXML + sb_Copies.ToString();
                return null;
            }
            catch (Exception ex)
            {
                sd_Parameters = new StringDictionary();
                sd_Parameters.Add("TYPENAME", EntityFacet.TypeName);
                sd_Parameters.Add("PRIMARYKEY", EntityFacet.PrimaryKeyValue);
                objEngineError = new ALEngineError();
                objEngineError.AppendError("COPY_DIGITALASSET_FAILED", this.GetType().ToString(), "CopyDigitalAssets()", null, sd_Parameters, ex, null);
                return objEngineError.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Points the PrimaryKeyValue attributes of nested navigation-path nodes at the records of
        /// this process instance: each node takes the text of the first element named after its
        /// PrimaryKeyName below the element named after it in ParentInstanceNode, then its own
        /// nested relation nodes are resolved against that element. Nodes whose element is not in
        /// the instance keep their value.
        /// </summary>
        private void UpdateChildNodePrimaryKeys(XmlNodeList NavigationPathNodes, ref XmlNode ParentInstanceNode)
        {
            XmlNode XmlNode_Instance = null;
            XmlNode XmlNode_Key = null;
            XmlNodeList XmlNodes_Children = null;
            string str_KeyName = null;

            foreach (XmlNode XmlNode_Path in NavigationPathNodes)
            {
                str_KeyName = ((XmlElement)XmlNode_Path).GetAttribute("PrimaryKeyName");
                XmlNode_Instance = ParentInstanceNode.SelectSingleNode("descendant::" + XmlNode_Path.Name);
                if (XmlNode_Instance == null || string.IsNullOrEmpty(str_KeyName))
                    continue;
                XmlNode_Key = XmlNode_Instance.SelectSingleNode(str_KeyName);
                if (XmlNode_Key != null)
                {
                    ((XmlElement)XmlNode_Path).SetAttribute("PrimaryKeyValue", XmlNode_Key.InnerText);
                }
                XmlNodes_Children = XmlNode_Path.SelectNodes("child::node()[@Type='RELATION']/child::node()[@PrimaryKeyName]");
                if (XmlNodes_Children.Count > 0)
                {
                    UpdateChildNodePrimaryKeys(XmlNodes_Children, ref XmlNode_Instance);
                }
            }
        }
        #endregion

        #region Process data for DAM sections
        /// <summary>
        /// The package and process definition IDs of a process (PROCESS_INFORMATION) and the
        /// process itself (WORKFLOWPROCESS XML with its fields) as ProcessData. Returns null on
        /// success, else error collection XML.
        /// </summary>
        private string GetProcessInformation(string ProcessID, out string PackageDefinitionID, out string ProcessDefinitionID, out string ProcessData)
        {
            string str_Result = null;
            string str_Output = null;
            XPathNavigator XpNav_Process = null;
            XPathNavigator XpNav_Info = null;

            PackageDefinitionID = null;
            ProcessDefinitionID = null;
            ProcessData = null;

            str_Result = ReadForHandOver(GetProcessDataSearchXML(ProcessID), "WORKFLOWPROCESSID", ProcessID, "GetProcessInformation()", out str_Output);
            if (str_Result != null)
                return str_Result;

            XpNav_Process = new XPathDocument(new StringReader(str_Output)).CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
            if (XpNav_Process != null)
            {
                XpNav_Info = XpNav_Process.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                if (XpNav_Info != null)
                {
                    if (XpNav_Info.SelectSingleNode("PACKAGEDEFINITIONID") != null)
                        PackageDefinitionID = XpNav_Info.SelectSingleNode("PACKAGEDEFINITIONID").Value;
                    if (XpNav_Info.SelectSingleNode("PROCESSDEFINITIONID") != null)
                        ProcessDefinitionID = XpNav_Info.SelectSingleNode("PROCESSDEFINITIONID").Value;
                }
                ProcessData = XpNav_Process.OuterXml;
            }
            return null;
        }

        /// <summary>
        /// The process data the variable section levels are read from: the WORKFLOWPROCESS element
        /// of the process (its fields, process information and workflow information), on which
        /// each SECTION's NAVIGATIONPATH is evaluated. Returns null on success, else error
        /// collection XML.
        /// </summary>
        private string GetProcessData(string ProcessID, string PackageDefinitionID, string ProcessDefinitionID, string ProcessDefinition, out string ProcessData)
        {
            string str_Result = null;
            string str_Output = null;
            XPathNavigator XpNav_Process = null;

            ProcessData = null;
            str_Result = ReadForHandOver(GetProcessDataSearchXML(ProcessID), "WORKFLOWPROCESSID", ProcessID, "GetProcessData()", out str_Output);
            if (str_Result != null)
                return str_Result;

            XpNav_Process = new XPathDocument(new StringReader(str_Output)).CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
            if (XpNav_Process != null)
                ProcessData = XpNav_Process.OuterXml;
            return null;
        }

        private string GetProcessDataSearchXML(string ProcessID)
        {
            return "<SEARCH><TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED><TARGETENTITY>"
                + "<FILTERLIST><FILTER><EXPRESSION>WORKFLOWPROCESSID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(ProcessID)
                + "</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><FILTERID>1</FILTERID></FILTER></FILTERLIST>"
                + "<RELATIONSHIP NAME='PROCESS_INFORMATION'></RELATIONSHIP><RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'></RELATIONSHIP>"
                + "</TARGETENTITY></SEARCH>";
        }

        /// <summary>Whether a vault (a top-level SECTION of that name) exists.</summary>
        private bool IsVaultExists(string VaultName)
        {
            string str_Result = null;
            string str_Output = null;
            string str_Search = null;
            OMInterface objOM = null;
            XPathNodeIterator XpIter_Sections = null;

            str_Search = "<SEARCH><TARGETOBJECT>SECTION</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED><TARGETENTITY>"
                + "<FILTERLIST><FILTER><EXPRESSION>SECTIONNAME</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + VaultName
                + "</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><FILTERID>1</FILTERID></FILTER></FILTERLIST></TARGETENTITY></SEARCH>";
            objOM = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            str_Result = objOM.GetHierarchialData(str_Search, ref str_Output);
            if (str_Result != null || string.IsNullOrEmpty(str_Output))
            {
                if (str_Result != null)
                    ExceptionTracing.LogError(this.TenantName, str_Result);
                return false;
            }
            XpIter_Sections = new XPathDocument(new StringReader(str_Output)).CreateNavigator().Select("SECTIONCOLLECTION/SECTION");
            while (XpIter_Sections.MoveNext())
            {
                XPathNavigator XpNav_Parent = XpIter_Sections.Current.SelectSingleNode("PARENTSECTIONID");
                if (XpNav_Parent == null || XpNav_Parent.Value == "" || XpNav_Parent.Value == "0")
                    return true;
            }
            return false;
        }
        #endregion
    }
}
