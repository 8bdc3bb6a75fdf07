/*
 * Fetches workflow processes, activity sets and activities by building a query XML from the
 * caller's attribute and association fragments, pairing it with a filter from CreateFilterXML,
 * running NSearch and lifting the first matching element out of the returned collection. Failures
 * come back as serialized ALError XML in the return value rather than as exceptions, and the data
 * out parameters are then null. IsObjectReferenced searches the package definition list for
 * reference elements holding an ID. CreateProcess instantiates a process through an overload, adds
 * activities and transitions from child definitions or from a start/end pair, then sets dates
 * either with CalculateTimeLine or with GetDueDate, and hands the finished instance back through
 * InputXML. The constructor reads the tenant's default step duration once, and CreateProcess uses
 * it.
 */
using System;
using System.Linq;
using System.Text;
using System.Messaging;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.ALWebServiceInterface;
using Framework = Welbeza.Framework;
namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Private_Declaration
        /// <summary>
        /// Created in the constructor and used there only to read the tenant setting for the
        /// default step duration.
        /// </summary>
        private ALCommon ALCommonObj;
        /// <summary>
        /// Default step duration in days, as a string. CreateProcess converts it with
        /// ConvertDaysToMinutes when a process has exactly two activities and a zero DURATION.
        /// </summary>
        private string strDefaultStepDuration;
        public ulong WFProcessID;
        public string ResourceCategoryHeads;
        public string ResCatHeadIDs_Cancelled;
        public string CancelledActivityIds;
        private bool m_SetBaselineForCreateDeliverable = false;
        private System.Xml.Serialization.XmlSchemas obj_XmlSchema;
        private string Activity_XCoord = "10";
        private string Activity_YCoord = "10";

        private string SA_Width = "30";
        private string SA_Height = "30";

        private string EA_Width = "30";
        private string EA_Height = "30";

        private string ActivityWidth = "150";
        private string ActivityHeight = "80";

        /* SA - Start Activity 
         * IA - Intermediate Activities
         * EA - End Activity
          */
        private int[,] SA_EA_Transition = { { 40, 25 }, { 10, 25 } };
        private int[,] SA_IA_Tansition = { { 40, 25 }, { 10, 55 } };
        private int[,] IA_EA_Tansition = { { 160, 55 }, { 10, 25 } };
        private int[,] IA_IA_Tansition = { { 160, 55 }, { 10, 55 } };
        #endregion Private declaration

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessManagerClass(UInt64 SessionID, UInt64 UserID, string CurrentLanguage, string TenantName)
            : base(SessionID, UserID, CurrentLanguage, TenantName)
        {
            // GetTenantSetting looks the value up by its path under the tenant's configuration and
            // returns it through the out argument.
            ALCommonObj = new ALCommon();
            ALCommonObj.GetTenantSetting(TenantName, "CONFIGURATION/DATECALCULATION/DEFAULTSTEPDURATION", out strDefaultStepDuration);
            // A missing or empty setting falls back to "2", so strDefaultStepDuration is never
            // empty when CreateProcess converts it to a number.
            if (string.IsNullOrEmpty(strDefaultStepDuration))
                strDefaultStepDuration = "2";
        }
        #region public
        /// <summary>
        /// Retrieves the WorkFlowProcess with the given ID basing on the hierarchial association and returns the complete process XML
        /// </summary>
        public string GetProcess(UInt64 ProcessID, String AssociationXML, string AttributesXML, out string ReturnProcessXML)
        {
            XmlDocument ProcessDefDoc = null;
            XmlDocument doc = null;
            XmlDocument ReturnProcessDoc = null;
            string ProcessXML = null;
            string errorMsg = null;
            String error = null;
            String strwfprocessType = null;
            String strGetAllFacet = null;

            StringBuilder str = null;
            StringBuilder strAssociation = null;
            XmlDocument AssociationDoc = null;
            XmlNode AssociationNode = null;
            XmlNode associationInfoNode = null;
            XmlNode ImportNode = null;
            XmlNode ChildRDFNode = null;
            System.Xml.XmlNodeList list = null;
            XmlNodeList AttribNodeList = null;
            string GetProcessXML = null;
            string errStr = null;
            ALError ALErr = null;
            try
            {
                // The query is assembled as text. The attribute children come first, then the
                // association children, all wrapped in one WORKFLOWPROCESS element whose opening
                // tag may be rewritten below.
                AssociationDoc = new XmlDocument();
                XmlDocument AttribXmlDoc = new XmlDocument();
                strAssociation = new StringBuilder();

                strAssociation.Append("<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY'>");
                // Only the children of the attributes root are copied; the root element itself is
                // dropped. A null AttributesXML adds nothing.
                if (AttributesXML != null)
                {
                    AttribXmlDoc.LoadXml(AttributesXML);
                    AttribNodeList = AttribXmlDoc.DocumentElement.ChildNodes;
                    foreach (XmlNode ChildNode in AttribNodeList)
                    {
                        strAssociation.Append(ChildNode.OuterXml);
                    }
                }

                // When AssociationXML is null, strGetAllFacet stays null. No GetAllFacets
                // attribute is written, and the check at 135 then adds no PROCESS_INFORMATION
                // relation either.
                if (AssociationXML != null)
                {
                    AssociationDoc.LoadXml(AssociationXML);
                    AssociationNode = AssociationDoc.SelectSingleNode("ASSOCIATION");
                    list = AssociationDoc.SelectNodes("ASSOCIATION/*");
                    associationInfoNode = AssociationDoc.SelectSingleNode("ASSOCIATION/PROCESS_INFORMATION");

                    foreach (XmlNode node in list)
                    {
                        strAssociation.Append(node.OuterXml);
                    }

                    // XmlElement.GetAttribute returns an empty string for a missing attribute, so
                    // an association root without GetAllFacets takes the FALSE branch below.
                    strGetAllFacet = ((XmlElement)AssociationNode).GetAttribute("GetAllFacets");

                    if (strGetAllFacet != null)
                    {
                        if (strGetAllFacet.ToUpper() == "TRUE")
                        {
                            // Replace only works because the builder still begins with the exact
                            // literal appended at 94. Any change to that opening tag text must be
                            // made in every Replace call as well.
                            strAssociation.Replace("<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY'>", "<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY' GetAllFacets='TRUE'>");
                        }
                        else
                        {
                            strAssociation.Replace("<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY'>", "<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY' GetAllFacets='FALSE'>");
                        }
                    }
                    else
                    {
                        strAssociation.Replace("<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY'>", "<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY' GetAllFacets='FALSE'>");
                    }
                }
                // The process information relation is requested by default. It is added only when
                // an association was given, it has no PROCESS_INFORMATION of its own, and
                // GetAllFacets is not TRUE. For example, an ASSOCIATION with no GetAllFacets
                // attribute gives "" here, so the relation is appended.
                if (associationInfoNode == null && strGetAllFacet != null && strGetAllFacet.ToUpper() != "TRUE")
                    strAssociation.Append("<PROCESS_INFORMATION Type='RELATION'/>");
                strAssociation.Append("</WORKFLOWPROCESS>");


                strwfprocessType = "WORKFLOWPROCESS";
                //Create filter
                String strFilter = CreateFilterXML("WORKFLOWPROCESSID", ProcessID.ToString(), strwfprocessType);
                if (strFilter != null)
                {
                    error = NSearch(strFilter, strAssociation.ToString(), ref ProcessXML);
                }
                if (error != null)
                {
                    // PrepareErrorXML wraps the search error text with the RetrieveProcessFailed
                    // code before it is returned to the caller.
                    errorMsg = PrepareErrorXML(error, ErrorCodes.RetrieveProcessFailed, ErrorObjectType.WorkflowProcess);
                    ReturnProcessXML = null;
                    return GetProcessXML = errorMsg;
                }
                ReturnProcessDoc = new XmlDocument();
                ReturnProcessDoc.LoadXml(ProcessXML);
                // NSearch replies with a WORKFLOWPROCESSCOLLECTION. Only its first WORKFLOWPROCESS
                // is used, and any further matches are ignored.
                ChildRDFNode = ReturnProcessDoc.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                if (ChildRDFNode != null)
                {
                    doc = new XmlDocument();
                    // A deep ImportNode copies the process into a fresh document, so the output
                    // holds just the process element without the collection wrapper.
                    ImportNode = doc.ImportNode(ChildRDFNode, true);
                    doc.AppendChild(ImportNode);
                    ReturnProcessXML = doc.OuterXml;
                    // On success errorMsg is still null, so the return value is null and the
                    // process XML goes out only through ReturnProcessXML.
                    return GetProcessXML = errorMsg;
                }
                else
                {
                    //Prepare a new XML for error when the Processcollection does not contain the the process
                    str = new StringBuilder();
                    // This message carries the requested ID as detail text; the error code is
                    // ProcessDoesNotExist.
                    str.AppendFormat("ProcessId {0}", ProcessID);
                    ALErr = new ALError(ErrorCodes.ProcessDoesNotExist, "Process does not exist", ErrorObjectType.WorkflowProcess, "", ErrorType.ApplicationError, null, str.ToString());
                    ReturnProcessXML = null;
                    errorMsg = ALErr.Serialize();
                    return GetProcessXML = errorMsg;
                }

            }
            catch (Exception ex)
            {
                str = new StringBuilder();
                str.AppendFormat("Process ID = {0} , Association XML = {1}", ProcessID.ToString(), AssociationXML);
                // Any parse, search or XPath exception becomes a RetrieveProcessFailed system
                // error. Its detail text holds the process ID and the raw association XML.
                ALErr = new ALError(ErrorCodes.RetrieveProcessFailed, "Exception Occured", ErrorObjectType.WorkflowProcess, "ENTITY", ErrorType.SystemError, ex, str.ToString());
                ReturnProcessXML = null;
                GetProcessXML = ALErr.Serialize();
                return GetProcessXML;
            }
        }

        /// <summary>
        /// Retrieves the activity set with the given ID basing on the hierarchial association and returns its XML
        /// </summary>
        public string GetActivitySet(UInt64 ActivitySetID, String AssociationXML, out string ReturnActivitySetXML)
        {
            string errorMsg = null;
            string error = null;
            string ActivitySetErrorXML = null;
            string ActivitySetXML = null;

            XmlDocument ActivitySetDefDoc = null;
            XmlDocument AssociationDoc = null;
            XmlDocument ReturnDoc = null;
            XmlDocument doc = null;
            XmlDocument processErrorDoc = null;

            XmlElement ActivityElementSet = null;
            XmlAttribute xmlAttributeType = null;
            XmlAttribute xmlAttributeTargetEntity = null;
            XmlNode ImportNode = null;
            XmlNode ChildRDFNode = null;
            XmlNode ProcessErrorNode = null;

            XmlNodeList nodeList = null;

            StringBuilder str = null;
            string strActivitySetType = null;

            ALError ALErr = null;
            StringBuilder str1;
            try
            {
                AssociationDoc = new XmlDocument();
                ActivitySetDefDoc = new XmlDocument();
                // AssociationXML is required here. A null value makes LoadXml throw, and the catch
                // block reports RetrieveActivitySetFailed.
                AssociationDoc.LoadXml(AssociationXML);
                nodeList = AssociationDoc.SelectNodes("ASSOCIATION/*");
                // The query is built as DOM nodes: an ACTIVITYSET element with Type TARGETENTITY
                // and TargetEntityType ENTITY. Every association child is copied under it, and no
                // GetAllFacets attribute or information relation is added.
                ActivityElementSet = ActivitySetDefDoc.CreateElement("ACTIVITYSET");
                xmlAttributeType = ActivitySetDefDoc.CreateAttribute("Type");
                xmlAttributeType.Value = "TARGETENTITY";
                xmlAttributeTargetEntity = ActivitySetDefDoc.CreateAttribute("TargetEntityType");
                xmlAttributeTargetEntity.Value = "ENTITY";
                ActivityElementSet.Attributes.Append(xmlAttributeType);
                ActivityElementSet.Attributes.Append(xmlAttributeTargetEntity);

                ActivitySetDefDoc.AppendChild(ActivityElementSet);
                foreach (XmlNode nodes in nodeList)
                {
                    // ImportNode is needed because nodes from AssociationDoc cannot be appended
                    // directly to another document; AppendChild would throw for a node owned by a
                    // different document.
                    ImportNode = ActivitySetDefDoc.ImportNode(nodes, true);
                    ActivityElementSet.AppendChild(ImportNode);
                    ImportNode = null;
                }

                strActivitySetType = "ACTIVITYSET";
                // The filter matches ACTIVITYSETID against the requested ID.
                string strFilter = CreateFilterXML("ACTIVITYSETID", ActivitySetID.ToString(), strActivitySetType);
                if (strFilter != null)
                {
                    error = NSearch(strFilter, ActivitySetDefDoc.OuterXml, ref ActivitySetXML);
                }
                if (error != null)
                {
                    // The search error is expected to be ERROR XML. METHODNAME and ERRORCODE are
                    // overwritten before logging, and if either node is missing, the null
                    // reference falls into the catch block.
                    processErrorDoc = new XmlDocument();
                    processErrorDoc.LoadXml(error);
                    //Error Encountered while retrieving activity set information. Send error to the caller
                    ProcessErrorNode = processErrorDoc.SelectSingleNode("ERROR/METHODNAME");
                    ProcessErrorNode.InnerText = "get Error Method Name";
                    ProcessErrorNode = processErrorDoc.SelectSingleNode("ERROR/ERRORCODE");
                    ProcessErrorNode.InnerText = ErrorCodes.RetrieveProcessFailed.ToString();
                    ReturnActivitySetXML = null;
                    ActivitySetErrorXML = processErrorDoc.OuterXml;
                    ExceptionTracing.LogError(base.TenantName, ActivitySetErrorXML);
                    errorMsg = ActivitySetErrorXML;
                    return ActivitySetXML = errorMsg;
                }
                ReturnDoc = new XmlDocument();
                ReturnDoc.LoadXml(ActivitySetXML);
                // A reply without the activity set is reported as ProcessDoesNotExist.
                ChildRDFNode = ReturnDoc.SelectSingleNode("ACTIVITYSETCOLLECTION/ACTIVITYSET");
                if (ChildRDFNode != null)
                {
                    // On success the activity set XML is both returned and placed in
                    // ReturnActivitySetXML. Callers tell success from failure by whether the out
                    // parameter is null, because the return value is non-null in both cases.
                    doc = new XmlDocument();
                    ImportNode = doc.ImportNode(ChildRDFNode, true);
                    doc.AppendChild(ImportNode);
                    ReturnActivitySetXML = doc.OuterXml;
                    errorMsg = ReturnActivitySetXML;
                    return ActivitySetXML = errorMsg;
                }
                else
                {
                    //Prepare a new XML for error when the Processcollection does not contain the the process
                    str = new StringBuilder();
                    // The activity set ID is recorded as the detail text of the not-found error.
                    str.AppendFormat("ProcessId {0}", ActivitySetID);

                    ALErr = new ALError(ErrorCodes.ProcessDoesNotExist, "Process does not exist", ErrorObjectType.WorkflowProcess, "PROCESS", ErrorType.ApplicationError, null, str.ToString());
                    ReturnActivitySetXML = null;
                    ActivitySetXML = ALErr.Serialize();
                    errorMsg = ActivitySetXML;
                    return errorMsg;
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged for the tenant and returned as a serialized
                // RetrieveActivitySetFailed error, with ReturnActivitySetXML set to null.
                str1 = new StringBuilder(10);
                str1.Append("Activity Set ID = " + ActivitySetID);
                ALErr = new ALError(ErrorCodes.RetrieveActivitySetFailed, "Exception while getting activity set.", ErrorObjectType.ActivitySet, "Entity", ErrorType.SystemError, ex, str1.ToString());
                ActivitySetErrorXML = ALErr.Serialize();
                ExceptionTracing.LogError(base.TenantName, ActivitySetErrorXML);
                ReturnActivitySetXML = null;
                errorMsg = ActivitySetErrorXML;
                return errorMsg;
            }
        }

        /// <summary>
        /// 
        /// To get the activity 
        /// BY passing active id
        /// And having association XML 
        /// All the relations are populate base on 
        /// Association XML
        /// </summary>
        public string GetActivity(UInt64 ActivityID, String AssociationXML, string AttributesXML, out string ReturnActivityXML)
        {
            string errorMsg = null;
            string ErrorXML = null;
            string error = null;
            string ActivityXML = null;

            XmlDocument ActivityDefDoc = null;
            XmlDocument AssociationDoc = null;
            XmlDocument ReturnDoc = null;
            XmlDocument doc = null;
            XmlDocument AttribXmlDoc = null;

            XmlElement ActivityElemnt = null;
            XmlAttribute xmlAttributeType = null;
            XmlAttribute xmlAttributeTargetEntity = null;
            XmlNode ImportNode = null;
            XmlNode ChildRDFNode = null;
            XmlNode AssociationNode = null;
            XmlNode ProcessInfoNode = null;
            XmlNode ChildNode = null;

            XmlNodeList nodeList = null;
            XmlNodeList ChildNodeList = null;

            StringBuilder str = null;
            string strActivityType = null;
            string strGetAllFacet = null;

            ALError ALErr = null;
            try
            {

                ActivityDefDoc = new XmlDocument();
                AssociationDoc = new XmlDocument();

                // The query root is ACTIVITY with Type TARGETENTITY and TargetEntityType ENTITY.
                // Attribute children are imported first, then association children.
                ActivityElemnt = ActivityDefDoc.CreateElement("ACTIVITY");
                xmlAttributeType = ActivityDefDoc.CreateAttribute("Type");
                xmlAttributeType.Value = "TARGETENTITY";
                xmlAttributeTargetEntity = ActivityDefDoc.CreateAttribute("TargetEntityType");
                xmlAttributeTargetEntity.Value = "ENTITY";
                ActivityElemnt.Attributes.Append(xmlAttributeType);
                ActivityElemnt.Attributes.Append(xmlAttributeTargetEntity);
                ActivityDefDoc.AppendChild(ActivityElemnt);

                // Only children of the attributes root element are imported. A null AttributesXML
                // contributes nothing.
                if (AttributesXML != null)
                {
                    AttribXmlDoc = new XmlDocument();
                    AttribXmlDoc.LoadXml(AttributesXML);
                    ChildNodeList = AttribXmlDoc.DocumentElement.ChildNodes;
                    foreach (XmlNode Subnodes in ChildNodeList)
                    {
                        ImportNode = ActivityDefDoc.ImportNode(Subnodes, true);
                        ActivityElemnt.AppendChild(ImportNode);
                        ImportNode = null;
                    }
                }
                if (AssociationXML != null)
                {
                    AssociationDoc.LoadXml(AssociationXML);
                    AssociationNode = AssociationDoc.SelectSingleNode("ASSOCIATION");
                    nodeList = AssociationDoc.SelectNodes("ASSOCIATION/*");
                    // If this node is found, the caller has named the activity information
                    // relation itself, and the default relation below is skipped.
                    ProcessInfoNode = AssociationDoc.SelectSingleNode("ASSOCIATION/ACTIVITY_INFORMATION");

                    foreach (XmlNode nodes in nodeList)
                    {
                        ImportNode = ActivityDefDoc.ImportNode(nodes, true);
                        ActivityElemnt.AppendChild(ImportNode);
                        ImportNode = null;
                    }
                    // A missing GetAllFacets attribute gives an empty string, which counts as
                    // FALSE here and below.
                    strGetAllFacet = ((XmlElement)AssociationNode).GetAttribute("GetAllFacets");

                    if (strGetAllFacet != null)
                    {
                        if (strGetAllFacet.ToUpper() == "TRUE")
                        {
                            ActivityElemnt.SetAttribute("GetAllFacets", "TRUE");
                        }
                        else
                        {
                            ActivityElemnt.SetAttribute("GetAllFacets", "FALSE");
                        }
                    }
                    else
                    {
                        ActivityElemnt.SetAttribute("GetAllFacets", "FALSE");
                    }
                }
                // ProcessInfoNode is also null when AssociationXML is null. In that case
                // strGetAllFacet is null too, so the default ACTIVITY_INFORMATION relation is
                // still added, unlike in GetProcess.
                if (ProcessInfoNode == null)
                {
                    if (strGetAllFacet == null || strGetAllFacet.ToUpper() != "TRUE")
                    {

                        // ImportNode is reused to hold the newly created relation element, which
                        // is appended after all imported children.
                        ImportNode = ActivityDefDoc.CreateElement("ACTIVITY_INFORMATION");
                        xmlAttributeType = ActivityDefDoc.CreateAttribute("Type");
                        xmlAttributeType.Value = "RELATION";
                        ImportNode.Attributes.Append(xmlAttributeType);
                        ActivityElemnt.AppendChild(ImportNode);
                        ImportNode = null;
                    }
                }

                strActivityType = "ACTIVITY";
                // The filter matches ACTIVITYID against the requested ID. When it is null, NSearch
                // is skipped and error stays null.
                string strFilter = CreateFilterXML("ACTIVITYID", ActivityID.ToString(), strActivityType);
                if (strFilter != null)
                {
                    error = NSearch(strFilter, ActivityDefDoc.OuterXml, ref ActivityXML);
                }
                if (error != null)
                {
                    //Error Encountered while retrieving activity information. Send error to the caller
                    ReturnActivityXML = null;
                    // The search error is wrapped with RetrieveActivityFailed and logged before it
                    // is returned; ReturnActivityXML was set to null first.
                    errorMsg = PrepareErrorXML(error, ErrorCodes.RetrieveActivityFailed, ErrorObjectType.Activity);
                    ExceptionTracing.LogError(base.TenantName, errorMsg);
                    return errorMsg;
                }
                ReturnDoc = new XmlDocument();
                ReturnDoc.LoadXml(ActivityXML);
                // Only the first ACTIVITY in the returned ACTIVITYCOLLECTION is used.
                ChildNode = ReturnDoc.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
                if (ChildNode != null)
                {
                    doc = new XmlDocument();
                    ImportNode = doc.ImportNode(ChildNode, true);
                    doc.AppendChild(ImportNode);
                    ReturnActivityXML = doc.OuterXml;
                    // errorMsg is never assigned on this path, so success returns null with the
                    // activity XML in ReturnActivityXML.
                    return errorMsg;
                }
                else
                {
                    //Prepare a new XML for error when the activitycollection does not contain the the process
                    str = new StringBuilder();
                    str.AppendFormat("ActivityId {0}", ActivityID);

                    ALErr = new ALError(ErrorCodes.ActivityDoesNotExist, "Activity does not exist", ErrorObjectType.Activity, "", ErrorType.ApplicationError, null, str.ToString());
                    ReturnActivityXML = null;
                    ActivityXML = str.ToString();
                    return ActivityXML = ALErr.Serialize();
                }

            }
            catch (Exception ex)
            {
                // The out parameter is cleared first, so every exit leaves ReturnActivityXML null
                // except the success path.
                ReturnActivityXML = null;
                str = new StringBuilder();
                str.AppendFormat("ActivityID = {0} , AssociationXML = {1}", ActivityID, AssociationXML);

                ALErr = new ALError(ErrorCodes.RetrieveActivitySetFailed, "An Exception has occured", ErrorObjectType.Activity, "ACTIVITY", ErrorType.SystemError, ex, str.ToString());
                ActivityXML = ALErr.Serialize();
                return ActivityXML;
            }
        }

        /// <summary>
        /// Determines if the given object is referenced elsewhere
        /// </summary>
        public string IsObjectReferenced(string ObjectID, string ObjectType, out bool IsReferenced)
        {
            // required for PackageDefinition..Package ,Process..PackageRefeReferences 
            string error = null;
            string PakageDefinition = null;
            string errorMsg = null;
            XmlNode root = null;
            XmlNodeList nodeList = null;
            XmlDocument PackageDefinitionDoc = null;
            StringBuilder strBuilder = null;
            ALError ALErr = null;
            try
            {
                // The out parameter is set before any early return. It is set again in the catch
                // block, because the compiler cannot assume the try block got that far.
                IsReferenced = false;
                // An error from GetPackageDefinitionList is passed straight through, with
                // IsReferenced still false.
                error = GetPackageDefinitionList(true, out PakageDefinition);
                if (error != null)
                {
                    return error;
                }
                PackageDefinitionDoc = new XmlDocument();
                PackageDefinitionDoc.LoadXml(PakageDefinition);
                root = PackageDefinitionDoc.DocumentElement;
                strBuilder = new StringBuilder();
                // ObjectType chooses which reference element to look for. The descendant axis
                // finds it at any depth under the document root. For example, PROCESS with ID 42
                // evaluates descendant::PROCESSREFID[text()='42'].
                switch (ObjectType)
                {
                    case "PROCESS":
                        strBuilder.AppendFormat("descendant::PROCESSREFID[text()='{0}']", ObjectID);
                        nodeList = root.SelectNodes(strBuilder.ToString());
                        // A single matching reference anywhere in the package definitions is
                        // enough to report the object as referenced.
                        if (nodeList.Count >= 1)
                        {
                            IsReferenced = true;
                        }

                        break;
                    case "PACKAGEDEFINITION":
                        strBuilder.AppendFormat("descendant::PACKAGEREFID[text()='{0}']", ObjectID);
                        nodeList = root.SelectNodes(strBuilder.ToString());
                        if (nodeList.Count >= 1)
                        {
                            IsReferenced = true;
                        }

                        break;
                    // An unrecognised ObjectType returns null with IsReferenced false, which reads
                    // the same as "not referenced".
                    default:
                        return errorMsg;
                }
            }
            catch (Exception ex)
            {
                StringBuilder str1 = new StringBuilder(10);
                str1.Append("ObjectID = " + ObjectID + " Object Type = " + ObjectType);
                ALErr = new ALError(ErrorCodes.IsObjectReferencedFailed, "Exception while finding the reference of the given object.", ErrorObjectType.Entity, "Entity", ErrorType.SystemError, ex, str1.ToString());
                errorMsg = ALErr.Serialize();
                ExceptionTracing.LogError(base.TenantName, errorMsg);
                IsReferenced = false;
                return errorMsg;
            }
            // Null signals success; the answer is carried only by IsReferenced.
            return null;
        }
        /// <summary>
        /// Instantiates a process from the process definition, adding its activities, transitions and dates
        /// </summary>
        public string CreateProcess(string PackageDefinitionID, string ProcessDefinitionID, bool ChildInstantiation, bool CalculateTimeLineFlag, string str_SolutionName, ref string InputXML)
        {
            XmlDocument ProcessXMLDoc = null;
            XmlDocument ProcDefXMLDoc = null;
            XmlDocument ChildRDFDoc = null;
            XmlDocument ProcXDoc = null;
            XPathDocument DefXMLDoc = null;
            XPathDocument InputXMLDoc = null;
            XPathNavigator DefXMLDocNavigator = null;
            XPathNavigator InputXMLDocNavigator = null;
            XPathNavigator ProcessNavigator = null;
            XPathNavigator ProcessInputXMLDocNavigator = null;
            XPathNavigator ChildProcessNavigator = null;
            XPathNavigator ChildActivityNodeItrator = null;
            XPathNavigator ChildActivityNode = null;
            XmlNode XMLNode = null;
            XmlNode XMLActivityNode = null;
            XmlNode XMLTransitionNode = null;
            XmlNode ProcessActivityNode = null;
            XmlNode ProcessTransitionNode = null;
            XmlNode DurationNode = null;
            XmlNode ImportNode = null;
            XmlNode DueDateNode = null;
            XmlNode StartDateNode = null;
            XmlNode ChildActivityNew = null;
            XmlNode XMlActivityStartDateNode = null;
            XmlNode XMlActivityDueDateNode = null;
            string Xpath = null;
            string strError = null;
            string errorRetVal = null;
            string Process_XML_String = null;
            string businessProcessDef = null;
            string businessProcessDefInputXML = null;
            string ParentID = null;
            string InfoID = null;
            string Child_Process_XML_String = null;
            string Child_Process_XML_String_NoInstantiation = null;
            string CurrentActivityID = null;
            string LifeCycleXML = null;
            string ActvtyStartDate = null;
            string RelevantValues = null;
            StringBuilder strBuild = null;
            ALError ALErr = null;
            DateTime LifeCycleStartDate;
            DateTime StartDate;
            DateTime DueDate;
            Int32 Year = 0, Month = 0, Day = 0, Duration = 0;

            string StartEndActivityTransition = null;
            string StartEndActivityTransition_XML = null;
            string Start_name = null;
            string End_Name = null;
            UInt64 Start_id = 0;
            UInt64 End_id = 0;
            XmlNodeList allActivityList = null;
            XmlDocument CalcTimeLineXMLDoc = null;
            XmlNode DueDateNodeCalc = null;
            DateTime CalcDueDate;
            XPathNodeIterator ActivityNode = null;
            XPathNodeIterator startEndActivityItr = null;
            string DurationStr = null;

            try
            {
                // The overload creates the process instance. It returns the definition document in
                // ProcXDoc and the new instance XML in Process_XML_String, and takes InputXML by
                // reference. Every later step builds on these two results.
                errorRetVal = CreateProcess(PackageDefinitionID, ProcessDefinitionID, false, str_SolutionName, out ProcXDoc, ref InputXML, out Process_XML_String);

                if (errorRetVal == null)
                {
                    ProcessXMLDoc = new XmlDocument();
                    ChildRDFDoc = new XmlDocument();

                    // Today is the start date unless the instance XML carries a STARTDATE with
                    // child nodes.
                    StartDate = System.DateTime.Today;
                    OMInterface OBJOMInterface = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);


                    TextReader readerXML = new StringReader(Process_XML_String);
                    DefXMLDoc = new XPathDocument(readerXML);
                    DefXMLDocNavigator = DefXMLDoc.CreateNavigator();

                    // ParentID is the new instance's WORKFLOWPROCESSID and is the parent key for
                    // the activities, transitions and timeline created below. A missing node here
                    // raises a null reference that ends in the catch block.
                    ParentID = DefXMLDocNavigator.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").Value;
                    String ProInfoID = DefXMLDocNavigator.SelectSingleNode("WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;

                    readerXML = null;
                    DefXMLDoc = null;

                    ProcessXMLDoc.LoadXml(Process_XML_String);

                    XMLNode = ProcessXMLDoc.SelectSingleNode("WORKFLOWPROCESS");

                    //Extract start date from Input
                    StartDateNode = XMLNode.SelectSingleNode("STARTDATE");
                    // The start date comes from YEAR, MONTH and DAY children. A missing child,
                    // non-numeric text or an impossible combination such as MONTH 13 throws, and
                    // the catch block returns CreateProcessFailed.
                    if (StartDateNode != null && StartDateNode.HasChildNodes)
                    {
                        Year = System.Convert.ToInt32(StartDateNode.SelectSingleNode("YEAR").InnerText);
                        Month = System.Convert.ToInt32(StartDateNode.SelectSingleNode("MONTH").InnerText);
                        Day = System.Convert.ToInt32(StartDateNode.SelectSingleNode("DAY").InnerText);
                        StartDate = new DateTime(Year, Month, Day);
                    }

                    // From here on, DefXMLDocNavigator reads the definition document rather than
                    // the instance XML.
                    DefXMLDocNavigator = ProcXDoc.CreateNavigator();
                    Xpath = "WORKFLOWPROCESS[WORKFLOWPROCESSID='" + ProcessDefinitionID + "']";
                    ProcessNavigator = DefXMLDocNavigator.SelectSingleNode(Xpath);


                    if (InputXML != null)
                    {
                        TextReader readerInputXML = new StringReader(InputXML);
                        InputXMLDoc = new XPathDocument(readerInputXML);
                        InputXMLDocNavigator = InputXMLDoc.CreateNavigator();
                        // In the input, the process is matched by the ProcessDefinitionID
                        // attribute; in the definition, it is matched by the WORKFLOWPROCESSID
                        // element.
                        Xpath = "WORKFLOWPROCESS[@ProcessDefinitionID='" + ProcessDefinitionID + "']";
                        ProcessInputXMLDocNavigator = InputXMLDocNavigator.SelectSingleNode(Xpath);
                    }

                    if (ProcessNavigator != null)
                    {
                        ActivityNode = ProcessNavigator.Select("PROCESS_ACTIVITY/ACTIVITY");

                        // A definition with exactly two activities holds only the start/end pair,
                        // so there are no child activities to instantiate. Such a process takes
                        // its duration from DURATION, with 0 replaced by the default step duration
                        // converted from days to minutes.
                        if (ActivityNode.Count == 2)
                        {
                            if (ProcessNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION") != null)
                            {
                                DurationStr = ProcessNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;
                                Duration = System.Convert.ToInt32(DurationStr);
                                if (Duration == 0)
                                    Duration = Convert.ToInt32(ConvertDaysToMinutes(Convert.ToInt64(strDefaultStepDuration)));
                            }
                            // Forcing this to false sends the two-activity case through the
                            // start/end branch below, whatever the caller asked for.
                            ChildInstantiation = false;
                        }
                    }
                    else
                    {
                        // A definition not found by ID is reported as ProcessDoesNotExist before
                        // anything is added to the instance.
                        strBuild = new StringBuilder();
                        strBuild.AppendFormat("ProcessId {0}", ProcessDefinitionID);

                        ALErr = new ALError(ErrorCodes.ProcessDoesNotExist, "Process Definition does not exist", ErrorObjectType.WorkflowProcess, "", ErrorType.ApplicationError, null, strBuild.ToString());
                        Child_Process_XML_String = ALErr.Serialize();
                        return Child_Process_XML_String;
                    }

                    //True - Instantiate the child process as well
                    //False - Instantiate the process ,but not the child process.
                    if (ChildInstantiation)
                    {
                        // The helper creates activities and transitions from the child
                        // definitions, counting dates from StartDate. Duration is an out argument,
                        // so its result replaces any earlier value.
                        errorRetVal = CreateActivitiesAndTransitionsForProcess(ProcessDefinitionID, PackageDefinitionID, ParentID, StartDate, DefXMLDocNavigator, InputXMLDoc, str_SolutionName, out Duration, out Child_Process_XML_String_NoInstantiation);
                        if (errorRetVal == null)
                        {
                            ChildRDFDoc = new XmlDocument();
                            ChildRDFDoc.LoadXml(Child_Process_XML_String_NoInstantiation);
                            ProcessActivityNode = ChildRDFDoc.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY");
                            if (ProcessActivityNode != null)
                            {
                                // A TYPE attribute of RELATION is added when missing, before the
                                // deep import copies the node into the instance document.
                                if (String.IsNullOrEmpty(ProcessActivityNode.CreateNavigator().GetAttribute("TYPE", "")))
                                    ProcessActivityNode.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");
                                XMLNode.AppendChild(ProcessXMLDoc.ImportNode(ProcessActivityNode, true));
                            }
                            ProcessTransitionNode = ChildRDFDoc.SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION");
                            if (ProcessTransitionNode != null)
                            {
                                if (String.IsNullOrEmpty(ProcessTransitionNode.CreateNavigator().GetAttribute("TYPE", "")))
                                    ProcessTransitionNode.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");
                                XMLNode.AppendChild(ProcessXMLDoc.ImportNode(ProcessTransitionNode, true));
                            }
                        }
                    }
                    else
                    {
                        // In this branch the definition navigator is moved to its first
                        // WORKFLOWPROCESS element, without the ID filter used at 627.
                        Xpath = "WORKFLOWPROCESS";
                        ProcessNavigator = DefXMLDocNavigator.SelectSingleNode(Xpath);
                        if (ProcessNavigator != null)
                        {
                            //Get Start Activity and End Activity Pair to be added to Process
                            StartEndActivityTransition = GetStart_EndActivityInputXML(ProcessNavigator, InputXMLDocNavigator, PackageDefinitionID, ProcessDefinitionID, StartDate, out Start_name, out End_Name, out Start_id, out End_id);
                            if (ProcessInputXMLDocNavigator != null)
                            {
                                // Input activities whose ActivityDefinitionID is '0' are taken as
                                // a start/end pair the caller has already supplied. Each one's
                                // inner XML is copied into a new ACTIVITY element, and the source
                                // attributes are not carried over.
                                startEndActivityItr = ProcessInputXMLDocNavigator.Select("PROCESS_ACTIVITY/ACTIVITY[@ActivityDefinitionID='0']");
                                ProcessActivityNode = ProcessXMLDoc.CreateElement("PROCESS_ACTIVITY");
                                if (String.IsNullOrEmpty(ProcessActivityNode.CreateNavigator().GetAttribute("TYPE", "")))
                                    ProcessActivityNode.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");
                                if (startEndActivityItr.Count > 0)
                                {
                                    foreach (XPathNavigator StartEndActitvity in startEndActivityItr)
                                    {
                                        XMLActivityNode = ProcessXMLDoc.CreateElement("ACTIVITY");
                                        XMLActivityNode.InnerXml = StartEndActitvity.InnerXml;
                                        ProcessActivityNode.AppendChild(XMLActivityNode);
                                    }
                                }
                                else
                                {
                                    //Create Start and End Activities as it is not provided in the input
                                    errorRetVal = CreateStartEndActivityTransition(ProcessNavigator, ParentID, Start_name, Start_id.ToString(), End_Name, End_id.ToString(), out StartEndActivityTransition_XML);

                                }
                                // Transitions without a TransitionDefinitionID are new ones from
                                // the input. The start and end names in their text are replaced by
                                // the generated IDs; for example, a transition naming "Start"
                                // would get the start ID in its place. The replacement works on
                                // the whole inner XML text, not on particular elements.
                                var ProcessTransition = ProcessInputXMLDocNavigator.Select("PROCESS_TRANSITION/TRANSITION[not(@TransitionDefinitionID)]");
                                ProcessTransitionNode = ProcessXMLDoc.CreateElement("PROCESS_TRANSITION");
                                if (String.IsNullOrEmpty(ProcessTransitionNode.CreateNavigator().GetAttribute("TYPE", "")))
                                    ProcessTransitionNode.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");
                                foreach (XPathNavigator TransitionNode in ProcessTransition)
                                {
                                    XMLTransitionNode = ProcessXMLDoc.CreateElement("TRANSITION");
                                    string TransitionXML = TransitionNode.InnerXml;
                                    TransitionXML = TransitionXML.Replace(Start_name, Start_id.ToString());
                                    TransitionXML = TransitionXML.Replace(End_Name, End_id.ToString());
                                    XMLTransitionNode.InnerXml = TransitionXML;
                                    ProcessTransitionNode.AppendChild(XMLTransitionNode);
                                }
                            }
                            // Without a DURATION node the duration is left as it is; the built
                            // activity and transition nodes are appended either way.
                            if (ProcessNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION") != null)
                            {
                                DurationStr = ProcessNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;
                                Duration = System.Convert.ToInt32(DurationStr);
                                // ActivityNode was set at 642 because the definition was found. A
                                // zero duration gets the default only for two-activity processes;
                                // other processes keep 0.
                                if (ActivityNode.Count == 2 && Duration == 0)
                                    Duration = Convert.ToInt32(ConvertDaysToMinutes(Convert.ToInt64(strDefaultStepDuration)));
                            }
                            // With no matching process in InputXML, the activity and transition
                            // containers were not created above, so they are created here.
                            if (ProcessActivityNode == null)
                            {
                                ProcessActivityNode = ProcessXMLDoc.CreateElement("PROCESS_ACTIVITY");
                                if (String.IsNullOrEmpty(ProcessActivityNode.CreateNavigator().GetAttribute("TYPE", "")))
                                    ProcessActivityNode.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");
                            }
                            // The start/end activities are appended as text after any activities
                            // copied from the input.
                            ProcessActivityNode.InnerXml = ProcessActivityNode.InnerXml + StartEndActivityTransition;
                            if (ProcessTransitionNode == null)
                            {
                                ProcessTransitionNode = ProcessXMLDoc.CreateElement("PROCESS_TRANSITION");
                                if (String.IsNullOrEmpty(ProcessTransitionNode.CreateNavigator().GetAttribute("TYPE", "")))
                                    ProcessTransitionNode.CreateNavigator().CreateAttribute("", "TYPE", "", "RELATION");
                            }
                            // When no transitions were built, StartEndActivityTransition_XML is
                            // still null, and concatenating null leaves InnerXml unchanged.
                            ProcessTransitionNode.InnerXml = ProcessTransitionNode.InnerXml + StartEndActivityTransition_XML;
                            XMLNode.AppendChild(ProcessActivityNode);
                            XMLNode.AppendChild(ProcessTransitionNode);
                        }
                    }

                    // ChildInstantiation may have been forced false at 653, so the timeline runs
                    // only when child activities were actually created.
                    if (ChildInstantiation)
                    {
                        if (CalculateTimeLineFlag)
                        {
                            // CalculateTimeLine works from the persisted parent process and
                            // StartDate. It returns activity XML with computed STARTDATE and
                            // DUEDATE values, plus the duration and due date.
                            errorRetVal = CalculateTimeLine(ParentID, StartDate, out LifeCycleXML, out DurationStr, out CalcDueDate);

                            if (errorRetVal == null)
                            {
                                if (LifeCycleXML != null)
                                {

                                    CalcTimeLineXMLDoc = new XmlDocument();
                                    CalcTimeLineXMLDoc.LoadXml(LifeCycleXML);
                                    allActivityList = CalcTimeLineXMLDoc.SelectNodes("descendant::PROCESS_ACTIVITY/ACTIVITY");
                                    // Each calculated activity is matched by ACTIVITYID. A known
                                    // activity has its dates removed and re-added, so it ends with
                                    // exactly one of each; an unknown one is appended whole under
                                    // PROCESS_ACTIVITY.
                                    foreach (XmlNode CalcActivityNode in allActivityList)
                                    {
                                        CurrentActivityID = CalcActivityNode.SelectSingleNode("ACTIVITYID").InnerText;
                                        ChildActivityNew = XMLNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + CurrentActivityID + "']");
                                        if (ChildActivityNew != null)
                                        {
                                            XMlActivityStartDateNode = ChildActivityNew.SelectSingleNode("STARTDATE");
                                            if (XMlActivityStartDateNode != null)
                                            {
                                                ChildActivityNew.RemoveChild(XMlActivityStartDateNode);
                                            }
                                            XMlActivityDueDateNode = ChildActivityNew.SelectSingleNode("DUEDATE");
                                            if (XMlActivityDueDateNode != null)
                                            {
                                                ChildActivityNew.RemoveChild(XMlActivityDueDateNode);
                                            }
                                            ChildActivityNew.AppendChild(ProcessXMLDoc.ImportNode(CalcActivityNode.SelectSingleNode("STARTDATE"), true));
                                            ChildActivityNew.AppendChild(ProcessXMLDoc.ImportNode(CalcActivityNode.SelectSingleNode("DUEDATE"), true));
                                        }
                                        else
                                        {
                                            ProcessActivityNode = XMLNode.SelectSingleNode("PROCESS_ACTIVITY");
                                            if (ProcessActivityNode != null)
                                            {
                                                ProcessActivityNode.AppendChild(ProcessXMLDoc.ImportNode(CalcActivityNode, true));
                                            }
                                        }
                                    }
                                }
                                // InputXML is assigned here only when the timeline step ran; it is
                                // assigned again at 841 on every successful path.
                                InputXML = XMLNode.OuterXml;
                            }
                        }
                    }
                    // Without the timeline flag, the due date is computed from StartDate plus
                    // Duration. The duration and relevant data fields are then written into the
                    // instance, whichever branch built the activities.
                    if (!CalculateTimeLineFlag)
                    {
                        // The relevant data values are read before the InnerXml edits below, which
                        // re-parse and replace the children of XMLNode.
                        RelevantValues = GetRDFXMLWithUpdatedPrimaryKeyValues(XMLNode);
                        GetDueDate(StartDate, Convert.ToString(Duration), out DueDate);

                        // The due date is written as DAY, MONTH and YEAR elements. Setting
                        // XMLNode.InnerXml rebuilds every child node, so node references taken
                        // from XMLNode earlier no longer belong to it.
                        if (XMLNode.SelectSingleNode("DUEDATE") != null)
                            XMLNode.SelectSingleNode("DUEDATE").InnerXml = "<DAY>" + (DueDate.Day) + "</DAY><MONTH>" + (DueDate.Month) + "</MONTH><YEAR>" + (DueDate.Year) + "</YEAR>";
                        else
                            XMLNode.InnerXml = XMLNode.InnerXml + "<DUEDATE><DAY>" + (DueDate.Day) + "</DAY><MONTH>" + (DueDate.Month) + "</MONTH><YEAR>" + (DueDate.Year) + "</YEAR></DUEDATE>";



                        // The following code part Will add the key values in foreign keys. 
                        // Here whatever the the ID which is updated in parent Node(Process) and relevent strings are updated accordingly.
                        if (!string.IsNullOrEmpty(RelevantValues))
                        {
                            // An existing RELEVANTDATAFIELDS element is overwritten; otherwise one
                            // is appended to WORKFLOWPROCESSINFO. If WORKFLOWPROCESSINFO is
                            // missing, the append fails with a null reference that is caught
                            // below.
                            if (XMLNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS") != null)
                            {
                                XMLNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS").InnerXml = RelevantValues;
                            }
                            else
                            {
                                XMLNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO").InnerXml = XMLNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO").InnerXml + "<RELEVANTDATAFIELDS>" + RelevantValues + "</RELEVANTDATAFIELDS>";
                            }
                        }

                        //Update Duration in WFInfo Node in ProccessInstantiated XML
                        DurationNode = XMLNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION");
                        // The instance DURATION is updated only when that node exists; otherwise
                        // the computed Duration is not recorded.
                        if (DurationNode != null)
                            DurationNode.InnerText = Duration.ToString();
                    }

                    // The finished instance XML goes back to the caller through InputXML, while
                    // the return value carries only the error status.
                    InputXML = XMLNode.OuterXml;
                }
                else
                {
                    // Any error from the creating overload is replaced by a ProcessDoesNotExist
                    // error that carries the definition ID.
                    strBuild = new StringBuilder();
                    strBuild.AppendFormat("ProcessId {0}", ProcessDefinitionID);

                    ALErr = new ALError(ErrorCodes.ProcessDoesNotExist, "Process Definition not found.", ErrorObjectType.WorkflowProcess, "", ErrorType.ApplicationError, null, strBuild.ToString());
                    Child_Process_XML_String = ALErr.Serialize();
                    return Child_Process_XML_String;
                }
                // errorRetVal holds the result of the last helper call that assigned it: null on
                // success, or that helper's error XML.
                return errorRetVal;
            }


            catch (Exception ex)
            {
                // The exception is logged for the tenant, with the current InputXML as detail, and
                // returned as a CreateProcessFailed error.
                StringBuilder str1 = new StringBuilder(10);
                str1.Append("InputXML = " + InputXML);

                ALErr = new ALError(ErrorCodes.CreateProcessFailed, "Exception while creating Process.", ErrorObjectType.WorkflowProcess, "Entity", ErrorType.SystemError, ex, str1.ToString());
                strError = ALErr.Serialize();
                ExceptionTracing.LogError(base.TenantName, strError);
                return strError;
            }
        }
        #endregion public
    }
}
