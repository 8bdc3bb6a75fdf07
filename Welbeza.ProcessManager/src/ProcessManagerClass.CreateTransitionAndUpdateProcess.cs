/*
 * Builds and submits object-manager XML for two process operations: creating a transition between
 * two activities, and updating a workflow process together with its activities. CreateTransition
 * reads the caller's TRANSITION XML, copies selected fields into a new TRANSITION document with
 * relation-typed endpoints, numbered conditions and the owning process, and queues it as one
 * ENTITY CREATEDATA operation. UpdateProcess first loads the stored process, then removes or sets
 * aside fields that later steps handle, updates modified child activities and creates new ones one
 * by one, and copies name, description and dates onto a parent subflow activity when one exists.
 * It then executes the remaining process XML and, as flagged, recalculates the time line, changes
 * the status and recalculates percent done. Both methods return serialized error XML for expected
 * failures, and log and rethrow unexpected exceptions.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Web.Services;
using System.Xml.XPath;
using System.Collections.Generic;
using Welbeza.Services.Engines;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using log4net;
using log4net.Config;
using System.Diagnostics;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Creates a transition between two activities of the given process instance as per the xml passed.
        /// </summary>
        /// <param name="ProcessInstanceID">Process the transition belongs to.</param>
        /// <param name="InputXML">Transition details.</param>
        /// <param name="TransitionInfoXML">Operation xml returned by the object manager.</param>
        /// <returns>Error xml, or null on success.</returns>
        public string CreateTransition(string ProcessInstanceID, ref string InputXML, out string TransitionInfoXML)
        {
            XPathDocument m_XpathDocument_Root = null;
            XPathNavigator m_XpathNavigator_Root = null;

            XmlDocument m_SPDoc = null;
            XPathNavigator m_XPathNavigator_TransitionCondition = null;
            XPathNavigator m_XPathNavigator_ConditionRoot = null;

            XPathNodeIterator m_XPathNodeIterator_ConditionExpression = null;
            XmlNode m_XMLNode_Description = null;
            XmlNode m_XMLNode_Operator = null;
            XmlNode m_XMLNode_Quantity = null;
            XmlNode m_XMLNode_Transition = null;
            XmlNode m_XMLNode_TransitionName = null;
            XmlNode m_XMLNode_ToActivity = null;
            XmlNode m_XMLNode_FromActivity = null;
            XmlNode m_XMLNode_TransitionCondition = null;
            XmlNode m_XMLNode_Condition = null;
            XmlNode m_XMLNode_SchemaID = null;
            XmlNode m_XMLNode_CondValue = null;
            XmlNode m_XMLNode_Seq = null;
            XmlNode m_XMLNode_ProcessID = null;
            XmlNode m_XMLNode_ExprType = null;
            XmlAttribute m_XMLAttrb_Attrbs = null;
            StringReader m_StringReader_Root = null;
            OperationQueue r_Operations = null;
            Operation r_Operation = null;
            Welbeza.Framework.OMInterface ObjOM = null;
            string m_RetStrng = null;
            string m_OperationXML = null;
            ALError m_Error = null;
            // Conditions are numbered from 1 in the order they appear in the input, so three
            // CONDITION elements get SEQUENCENUMBER 1, 2 and 3.
            int m_Sequence = 1;
            try
            {
                // A null input returns an error before any parsing. TransitionInfoXML must still
                // be assigned on this path because it is an out parameter. Non-null but malformed
                // XML instead throws in the XPathDocument constructor and reaches the catch block.
                if (InputXML != null)
                {
                    m_StringReader_Root = new StringReader(InputXML);
                    m_XpathDocument_Root = new XPathDocument(m_StringReader_Root);
                    m_XpathNavigator_Root = m_XpathDocument_Root.CreateNavigator();
                }
                else
                {
                    TransitionInfoXML = null;
                    m_Error = new ALError(ErrorCodes.EmptyInputXML, "Input Xml Cannot be null", ErrorObjectType.Entity, "ENTITY", ErrorType.Error, null, InputXML);
                    m_RetStrng = m_Error.Serialize();
                    return m_RetStrng;
                }
                // The outgoing payload is a fresh document, not an edited copy of the input. Only
                // the elements copied below reach the object manager, and any other input element
                // is dropped.
                m_SPDoc = new XmlDocument();

                m_XMLNode_Transition = m_SPDoc.CreateElement("TRANSITION");
                m_SPDoc.AppendChild(m_XMLNode_Transition);

                if (m_XpathNavigator_Root != null)
                {
                    // Name, quantity and description are optional: each is copied as text when
                    // present and skipped silently otherwise. The input node's whole string value
                    // is used, so any nested markup is flattened to text.
                    if (m_XpathNavigator_Root.SelectSingleNode("TRANSITION/TRANSITIONNAME") != null)
                    {
                        m_XMLNode_TransitionName = m_SPDoc.CreateElement("TRANSITIONNAME");
                        m_XMLNode_TransitionName.InnerText = m_XpathNavigator_Root.SelectSingleNode("TRANSITION/TRANSITIONNAME").Value;
                        m_XMLNode_Transition.AppendChild(m_XMLNode_TransitionName);
                    }
                    if (m_XpathNavigator_Root.SelectSingleNode("TRANSITION/QUANTITY") != null)
                    {
                        m_XMLNode_Quantity = m_SPDoc.CreateElement("QUANTITY");
                        m_XMLNode_Quantity.InnerText = m_XpathNavigator_Root.SelectSingleNode("TRANSITION/QUANTITY").Value;
                        m_XMLNode_Transition.AppendChild(m_XMLNode_Quantity);
                    }
                    if (m_XpathNavigator_Root.SelectSingleNode("TRANSITION/DESCRIPTION") != null)
                    {
                        m_XMLNode_Description = m_SPDoc.CreateElement("DESCRIPTION");
                        m_XMLNode_Description.InnerText = m_XpathNavigator_Root.SelectSingleNode("TRANSITION/DESCRIPTION").Value;
                        m_XMLNode_Transition.AppendChild(m_XMLNode_Description);
                    }
                }
                // Both activity endpoints are required. If TRANSITION/FROMACTIVITY/ACTIVITYID, or
                // the TOACTIVITY one below, is absent, SelectSingleNode returns null and the Value
                // access throws, which ends in the catch block rather than an error return.
                m_XMLNode_FromActivity = m_SPDoc.CreateElement("FROMACTIVITY");
                // Endpoints, the condition block and the process link are marked TYPE='RELATION'.
                // The plain field elements TRANSITIONNAME, QUANTITY and DESCRIPTION carry no such
                // attribute.
                m_XMLAttrb_Attrbs = m_SPDoc.CreateAttribute("TYPE");
                m_XMLAttrb_Attrbs.InnerText = "RELATION";
                m_XMLNode_FromActivity.Attributes.Append(m_XMLAttrb_Attrbs);
                m_XMLNode_FromActivity.InnerText = m_XpathNavigator_Root.SelectSingleNode("TRANSITION/FROMACTIVITY/ACTIVITYID").Value;

                m_XMLNode_Transition.AppendChild(m_XMLNode_FromActivity);

                m_XMLNode_ToActivity = m_SPDoc.CreateElement("TOACTIVITY");
                m_XMLAttrb_Attrbs = m_SPDoc.CreateAttribute("TYPE");
                m_XMLAttrb_Attrbs.InnerText = "RELATION";
                m_XMLNode_ToActivity.Attributes.Append(m_XMLAttrb_Attrbs);
                m_XMLNode_ToActivity.InnerText = m_XpathNavigator_Root.SelectSingleNode("TRANSITION/TOACTIVITY/ACTIVITYID").Value;

                m_XMLNode_Transition.AppendChild(m_XMLNode_ToActivity);

                // The condition block is optional. When it is absent, the transition is created
                // without a TRANSITION_CONDITION element.
                m_XPathNavigator_TransitionCondition = m_XpathNavigator_Root.SelectSingleNode("TRANSITION/TRANSITION_CONDITION");
                if (m_XPathNavigator_TransitionCondition != null)
                {
                    // The TRANSITION_CONDITION element is attached to the payload before its
                    // children are built, and each CONDITION is added to it in input order.
                    m_XMLNode_TransitionCondition = m_SPDoc.CreateElement("TRANSITION_CONDITION");
                    m_XMLAttrb_Attrbs = m_SPDoc.CreateAttribute("TYPE");
                    m_XMLAttrb_Attrbs.InnerText = "RELATION";
                    m_XMLNode_TransitionCondition.Attributes.Append(m_XMLAttrb_Attrbs);
                    m_XMLNode_Transition.AppendChild(m_XMLNode_TransitionCondition);

                    // Each input CONDITION becomes an output CONDITION with renamed children:
                    // DATAFIELDID becomes SCHEMAID and VALUE becomes CONDITIONVALUE, while
                    // OPERATOR and EXPRESSIONTYPE keep their names. All four are required in every
                    // condition; a missing one throws just as a missing endpoint does.
                    m_XPathNodeIterator_ConditionExpression = m_XPathNavigator_TransitionCondition.Select("CONDITION");
                    while (m_XPathNodeIterator_ConditionExpression.MoveNext())
                    {
                        m_XPathNavigator_ConditionRoot = m_XPathNodeIterator_ConditionExpression.Current;

                        m_XMLNode_Condition = m_SPDoc.CreateElement("CONDITION");
                        m_XMLNode_TransitionCondition.AppendChild(m_XMLNode_Condition);

                        m_XMLNode_SchemaID = m_SPDoc.CreateElement("SCHEMAID");
                        m_XMLNode_SchemaID.InnerText = m_XPathNavigator_ConditionRoot.SelectSingleNode("DATAFIELDID").Value;
                        m_XMLNode_Condition.AppendChild(m_XMLNode_SchemaID);

                        m_XMLNode_Operator = m_SPDoc.CreateElement("OPERATOR");
                        m_XMLNode_Operator.InnerText = m_XPathNavigator_ConditionRoot.SelectSingleNode("OPERATOR").Value;
                        m_XMLNode_Condition.AppendChild(m_XMLNode_Operator);

                        m_XMLNode_CondValue = m_SPDoc.CreateElement("CONDITIONVALUE");
                        m_XMLNode_CondValue.InnerText = m_XPathNavigator_ConditionRoot.SelectSingleNode("VALUE").Value;
                        m_XMLNode_Condition.AppendChild(m_XMLNode_CondValue);

                        m_XMLNode_ExprType = m_SPDoc.CreateElement("EXPRESSIONTYPE");
                        m_XMLNode_ExprType.InnerText = m_XPathNavigator_ConditionRoot.SelectSingleNode("EXPRESSIONTYPE").Value;
                        m_XMLNode_Condition.AppendChild(m_XMLNode_ExprType);

                        // The number comes from the loop counter, not from the input, so only the
                        // order of CONDITION elements in the caller's XML decides it.
                        m_XMLNode_Seq = m_SPDoc.CreateElement("SEQUENCENUMBER");
                        m_XMLNode_Seq.InnerText = m_Sequence.ToString();
                        m_Sequence += 1;
                        m_XMLNode_Condition.AppendChild(m_XMLNode_Seq);
                        m_XMLNode_TransitionCondition.AppendChild(m_XMLNode_Condition);
                    }
                }
                // The owning process is linked through a PROCESS_TRANSITION relation whose text is
                // ProcessInstanceID exactly as passed; the value is not checked here.
                m_XMLNode_ProcessID = m_SPDoc.CreateElement("PROCESS_TRANSITION");
                m_XMLAttrb_Attrbs = m_SPDoc.CreateAttribute("TYPE");
                m_XMLAttrb_Attrbs.InnerText = "RELATION";
                m_XMLNode_ProcessID.Attributes.Append(m_XMLAttrb_Attrbs);
                m_XMLNode_ProcessID.InnerText = ProcessInstanceID;
                m_XMLNode_Transition.AppendChild(m_XMLNode_ProcessID);

                // The payload becomes the single INPUTXML parameter of one ENTITY CREATEDATA
                // operation. Execute receives the queue XML by reference, and whatever it leaves
                // in m_OperationXML is handed back as TransitionInfoXML. Its return value is
                // returned unchanged.
                ObjOM = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);
                r_Operations = new OperationQueue(false);
                r_Operation = new Operation("ENTITY", "CREATEDATA");
                r_Operation.AddParameter("INPUTXML", m_SPDoc.OuterXml);
                r_Operations.AddOperation(r_Operation);
                m_OperationXML = r_Operations.Xml;
                m_RetStrng = ObjOM.Execute(ref m_OperationXML);
                TransitionInfoXML = m_OperationXML;
                return m_RetStrng;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are serialized, logged under the tenant and rethrown, so
                // callers see the exception itself rather than error XML, and TransitionInfoXML is
                // left unassigned.
                m_Error = new ALError(ErrorCodes.EmptyInputXML, "An Exception has occured in Create Transition Method.", ErrorObjectType.Entity, "TRANSITION", ErrorType.Defect, ex, m_RetStrng);
                m_RetStrng = m_Error.Serialize();
                ExceptionTracing.LogError(this.TenantName, m_RetStrng);
                throw ex;
            }
        }
        /// <summary>
        /// This Method will update process as per the xml passed.
        /// </summary>
        /// <param name="CalculateTimeLineFlag">Whether the process time line is recalculated.</param>
        /// <param name="Check_IsSubmissionValid">Passed on to the status change.</param>
        /// <param name="InputXML">Process details; receives the xml that was executed.</param>
        /// <returns>Error xml, or the result of the update.</returns>
        public string UpdateProcess(bool CalculateTimeLineFlag, bool Check_IsSubmissionValid, ref string InputXML)
        {
            System.Xml.XmlDocument m_XmlDoc = null;
            System.Xml.XmlNode m_XmlProcessNode = null;
            System.Xml.XmlNode m_XmlProcessIDNode = null;
            string m_strOutput = null;
            Welbeza.Framework.OMInterface ObjOM = null;
            ALError m_Error = null;
            string r_RetrievedProcessDetailsXML = null;
            string r_ErrorXML = null;
            System.Xml.XmlNode m_ProcessNode = null;
            System.Xml.XmlNode r_PackageDefinitionIDNode = null;
            System.Xml.XmlNode r_ProcessDefinitionIDNode = null;
            System.Xml.XmlNode r_ActivityDefinitionIDNode = null;
            System.Xml.XmlNode r_ProcessStatusNode = null;
            System.Xml.XmlNode r_ProcessActivityNode = null;
            System.Xml.XmlNode r_IsModifiedNode = null;
            System.Xml.XmlNode r_SubFlowNode = null;           
            System.Xml.XmlNode r_DurationNode = null;
            System.Xml.XmlNode r_PercentDoneNode = null;
            System.Xml.XmlNode r_StartDateNode = null;
            System.Xml.XmlNode r_DueDateNode = null;
            System.Xml.XmlNode r_SequenceNode = null;
            System.Xml.XmlNodeList r_ProcessActivityNodeList;
            System.Xml.XmlNodeList r_ADNodeList;
            System.Xml.XmlNodeList r_STNodeList;
            string r_PackageDefinitionID = null;
            string r_ProcessDefinitionID = null;
            string r_ActivityDefinitionID = null;
            string m_ProcessID = null;
            string r_ProcessStatus = null;
            string m_ActivityID = null;
            string m_ProcessName = null;
            string m_ProcessStartDateLocked = null;
            string m_Description = null;
            string m_ActivityInfoID = null;
            bool m_isActivityImported = false;
            bool m_isActivityUpdate = false;
            bool m_isStatusUpdate = false;
            bool m_isSubActvityUpdate = false;
            bool m_isStartDateUpdate = false;
            bool m_isCalculateTimeLine = false;
            System.Text.StringBuilder stb = null;
            System.Text.StringBuilder stbInput = null;
            string r_RetrievedActivityDetailsXML = null;
            XPathDocument m_XpathDoc = null;
            StringReader m_stringRdr = null;
            XPathNavigator m_XPathNav_Process = null;
            XPathNavigator m_XPathNav_Root = null;
            XPathNavigator m_XPathNav_Activity = null;
            XPathNavigator m_XPathNav_StartDate = null;
            XPathNavigator m_XPathNav_DueDate = null;
            // The earliest DateTime value marks a date not stored on the process. The retrieved
            // STARTDATE and DUEDATE replace it only when those elements have children.
            DateTime m_ProcessActivityDueDate = new DateTime(1, 1, 1);
            DateTime m_ProcessActivityStartDate = new DateTime(1, 1, 1);
            DateTime m_ActivityStartDate = new DateTime(1, 1, 1);
            // Passed by reference to CalculateTimeLineForParent; it starts empty on every call of
            // this method.
            List<ActivityInfo> c_Processes = new List<ActivityInfo>();   
            System.Xml.XmlNode r_Folder=null;
            string r_ErrorString = null;
           
            Welbeza.Framework.OMInterface ObjActivityOM = null;
            Welbeza.Services.Engines.OperationQueue ObjOpQueue = null;
            Welbeza.Services.Engines.Operation ObjOperation = null;

            // Cleared only when the process XML holds a single child after the stripping below. In
            // that case the process Execute call is skipped.
            bool isRaiseAnotherTimeLineCalculationRequest = true;
            string processNameXML = null;
            Welbeza.Services.Engines.ALEngineError r_engineError=null;

            string workspaceName = null;

            try
            {
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (UpdateProcess):- Entered in UpdateProcess() function.");
                m_XmlDoc = new System.Xml.XmlDocument();
                ObjOM = new OMInterface(UserID, CurrentLanguage, TenantName);
                stb = new StringBuilder(250);
                m_ProcessActivityStartDate = new DateTime(1, 1, 1);
                m_ProcessActivityDueDate = new DateTime(1, 1, 1);
                c_Processes = new List<ActivityInfo>();          

                // LoadXml throws on null or malformed input, and the catch block handles that.
                // Only a WORKFLOWPROCESS root element is accepted; any other root returns the
                // not-found error at the end.
                m_XmlDoc.LoadXml(InputXML);
                m_XmlProcessNode = m_XmlDoc.SelectSingleNode("WORKFLOWPROCESS");
                // The root is marked MODIFIED='TRUE' before any other change, so both output paths
                // below, OuterXml or the rebuilt element, carry the marker.
                if (m_XmlProcessNode != null)
                {
                    ((System.Xml.XmlElement)m_XmlProcessNode).SetAttribute("MODIFIED", "TRUE");

                    m_XmlProcessIDNode = m_XmlProcessNode.SelectSingleNode("WORKFLOWPROCESSID");
                    // An absent or empty WORKFLOWPROCESSID returns an EmptyProcessID error,
                    // because every later step needs the ID to read the stored process.
                    if (m_XmlProcessIDNode != null && m_XmlProcessIDNode.InnerText != "")
                    {
                        m_ProcessID = m_XmlProcessIDNode.InnerText;
                        // The search reads the stored process by ID: its start and due dates, its
                        // solution name and its PROCESS_INFORMATION record id. Through
                        // SUBFLOWACTIVITY it also reads the activity that holds this process as a
                        // subflow, with that activity's information id. The ID is XML-escaped
                        // before it goes into the filter value, and READ is requested without
                        // authorization.
                        stb.AppendFormat(@"<SEARCH>
	                                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                    <TARGETENTITY>
		                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                                    <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>STARTDATE</FIELDNAME>
				                                                    <ALIAS>STARTDATE</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>DUEDATE</FIELDNAME>
				                                                    <ALIAS>DUEDATE</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>SOLUTIONNAME</FIELDNAME>
				                                                    <ALIAS>SOLUTIONNAME</ALIAS>
			                                                    </EXPRESSION>
		                                                    </SELECTLIST>
		                                                    <RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
					                                                    <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
		                                                    </RELATIONSHIP>
		                                                    <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                                    <ALIAS>ACTIVITYID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
								<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
									<SELECTLIST>
										<EXPRESSION>
											<FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
											<ALIAS>ACTIVITYINFORMATIONID</ALIAS>
										</EXPRESSION>
									</SELECTLIST>
								</RELATIONSHIP>
		                                                    </RELATIONSHIP>
		                                                    <FILTERLIST>
			                                                    <FILTER>
				                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                                    <OPERATOR>EQUALTO</OPERATOR>
				                                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                    <FILTERID>1</FILTERID>
			                                                    </FILTER>
		                                                    </FILTERLIST>
	                                                    </TARGETENTITY>
                                                    </SEARCH>", System.Security.SecurityElement.Escape(m_ProcessID));

                        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (UpdateProcess):- Before GetProcess() function.");
                        // GetHierarchialData returns null on success and writes the result into
                        // r_RetrievedProcessDetailsXML. Any non-null result becomes an
                        // InvalidProcess error in the else branch below.
                        m_strOutput = ObjOM.GetHierarchialData(stb.ToString(), ref r_RetrievedProcessDetailsXML);
                        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (UpdateProcess):- After GetProcess() function.");
                        if (m_strOutput == null)
                        {
                            // The retrieved XML is read as a WORKFLOWPROCESSCOLLECTION. If no
                            // process matched, m_XPathNav_Process is null and the next lookup
                            // throws into the catch block.
                            m_stringRdr = new StringReader(r_RetrievedProcessDetailsXML);
                            m_XpathDoc = new XPathDocument(m_stringRdr);
                            m_XPathNav_Root = m_XpathDoc.CreateNavigator();
                            m_XPathNav_Process = m_XPathNav_Root.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                            m_XPathNav_Activity = m_XPathNav_Process.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY");
                            m_XPathNav_StartDate = m_XPathNav_Process.SelectSingleNode("STARTDATE");
                            m_XPathNav_DueDate = m_XPathNav_Process.SelectSingleNode("DUEDATE");
                            // Stored dates are YEAR, MONTH and DAY children, and a childless
                            // element leaves the earliest DateTime value in place. The due date is
                            // used only later, to decide on a second time-line calculation after a
                            // completed or cancelled status.
                            if (m_XPathNav_DueDate != null && (m_XPathNav_DueDate.HasChildren))
                            {
                                m_ProcessActivityDueDate = new DateTime(Convert.ToInt32(m_XPathNav_DueDate.SelectSingleNode("YEAR").Value),
                                                                                Convert.ToInt32(m_XPathNav_DueDate.SelectSingleNode("MONTH").Value),
                                                                                Convert.ToInt32(m_XPathNav_DueDate.SelectSingleNode("DAY").Value));

                            }
                            if (m_XPathNav_StartDate != null && (m_XPathNav_StartDate.HasChildren))
                            {
                                m_ProcessActivityStartDate = new DateTime(Convert.ToInt32(m_XPathNav_StartDate.SelectSingleNode("YEAR").Value),
                                                                                Convert.ToInt32(m_XPathNav_StartDate.SelectSingleNode("MONTH").Value),
                                                                                Convert.ToInt32(m_XPathNav_StartDate.SelectSingleNode("DAY").Value));

                            }

                            // A non-empty SUBFLOWACTIVITY/ACTIVITY means this process is the
                            // subflow of another activity. Only then can name, start-date lock,
                            // description and start date be copied onto that activity. Its
                            // ACTIVITYID and information id are kept for the SUBFLOWACTIVITY block
                            // built later.
                            if (m_XPathNav_Activity != null && (m_XPathNav_Activity.HasChildren))
                            {
                                m_isSubActvityUpdate = true;
                                m_ActivityID = m_XPathNav_Activity.SelectSingleNode("ACTIVITYID").Value;
                                m_ActivityInfoID = m_XPathNav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                            }

                            // Each of the next three blocks records a value only when the process
                            // is a subflow; otherwise the field still travels in the process XML
                            // but nothing is copied. m_isActivityUpdate becomes true if any one of
                            // them applies.
                            m_ProcessNode = m_XmlProcessNode.SelectSingleNode("PROCESSNAME");
                            if (m_ProcessNode != null && m_ProcessNode.InnerText != "")
                            {
                                if (m_isSubActvityUpdate)
                                {
                                    m_ProcessName = m_ProcessNode.InnerText;
                                    m_isActivityUpdate = true;
                                }
                            }

                            // STARTDATELOCKED is read from the process information record, but it
                            // is written into the parent activity's ACTIVITY_INFORMATION record,
                            // keyed by m_ActivityInfoID.
                            m_ProcessNode = m_XmlProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED");
                            if (m_ProcessNode != null && m_ProcessNode.InnerText != "")
                            {
                                if (m_isSubActvityUpdate)
                                {
                                    m_ProcessStartDateLocked = m_ProcessNode.InnerText;
                                    m_isActivityUpdate = true;
                                }
                            }

                            m_ProcessNode = m_XmlProcessNode.SelectSingleNode("DESCRIPTION");
                            if (m_ProcessNode != null && m_ProcessNode.InnerText != "")
                            {
                                if (m_isSubActvityUpdate)
                                {
                                    m_Description = m_ProcessNode.InnerText;                                    
                                    m_isActivityUpdate = true;
                                }
                            }      

                            // STATUS is taken out of the process XML and applied later by
                            // ChangeProcessState. That happens after the main update and the
                            // time-line step, with Check_IsSubmissionValid passed through.
                            r_ProcessStatusNode = m_XmlProcessNode.SelectSingleNode("STATUS");
                            if (r_ProcessStatusNode != null && r_ProcessStatusNode.InnerText != "")
                            {
                                r_ProcessStatus = r_ProcessStatusNode.InnerText;
                                m_isStatusUpdate = true;
                                m_XmlProcessNode.RemoveChild(r_ProcessStatusNode);
                            }
                            // DURATION, DUEDATE and PERCENTDONE are removed so the caller's values
                            // are not written by the update. DURATION and PERCENTDONE sit under
                            // PROCESS_INFORMATION/WORKFLOWPROCESSINFO; DUEDATE sits directly under
                            // the process.
                            r_DurationNode = m_XmlProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION");
                            if (r_DurationNode != null && r_DurationNode.InnerText != null)
                            {
                                r_Folder = r_DurationNode.ParentNode;
                                r_Folder.RemoveChild(r_DurationNode);
                            }
                            // DUEDATE is removed only when it has child nodes, so an empty DUEDATE
                            // element stays in the XML.
                            r_DueDateNode = m_XmlProcessNode.SelectSingleNode("DUEDATE");
                            if (r_DueDateNode != null && r_DueDateNode.HasChildNodes)
                            {

                                m_XmlProcessNode.RemoveChild(r_DueDateNode);
                            }

                            r_PercentDoneNode = m_XmlProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PERCENTDONE");
                            if (r_PercentDoneNode != null && r_PercentDoneNode.InnerText != null)
                            {
                                r_Folder = r_PercentDoneNode.ParentNode;
                                r_Folder.RemoveChild(r_PercentDoneNode);
                            }

                            r_PercentDoneNode = m_XmlProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PERCENTDONE");
                            if (r_PercentDoneNode != null && r_PercentDoneNode.InnerText != null)
                            {
                                r_Folder = r_PercentDoneNode.ParentNode;
                                r_Folder.RemoveChild(r_PercentDoneNode);
                            }

                            // STARTDATE stays in the process XML. When it has children,
                            // m_isStartDateUpdate causes the element to be copied into the subflow
                            // activity block, and for a subflow this alone is enough to build that
                            // block. A non-numeric part throws in Convert.ToInt32.
                            r_StartDateNode = m_XmlProcessNode.SelectSingleNode("STARTDATE");
                            if (r_StartDateNode != null && r_StartDateNode.HasChildNodes)
                            {

                                m_ActivityStartDate = new DateTime(Convert.ToInt32(r_StartDateNode.SelectSingleNode("YEAR").InnerText),
                                                                            Convert.ToInt32(r_StartDateNode.SelectSingleNode("MONTH").InnerText),
                                                                                Convert.ToInt32(r_StartDateNode.SelectSingleNode("DAY").InnerText));
                                m_isStartDateUpdate = true;
                                if (m_isSubActvityUpdate)
                                {
                                    m_isActivityUpdate = true;

                                }
                            }

                            // SOLUTIONNAME is read from the input, not from the retrieved process,
                            // and is passed to CreateActivity for new activities; without it, null
                            // is passed.
                            if (m_XmlProcessNode.SelectSingleNode("SOLUTIONNAME") != null)
                            {
                                workspaceName = m_XmlProcessNode.SelectSingleNode("SOLUTIONNAME").InnerText;
                            }
                            
                            // Child activities are handled one by one: those marked
                            // MODIFIED='TRUE' are existing activities, and the rest are new. Each
                            // activity handled on its own is removed from PROCESS_ACTIVITY so the
                            // process update does not send it again; the others stay and go with
                            // the process.
                            r_ProcessActivityNode = m_XmlProcessNode.SelectSingleNode("PROCESS_ACTIVITY");

                            if (r_ProcessActivityNode != null && r_ProcessActivityNode.HasChildNodes)
                            {
                                r_ProcessActivityNodeList = r_ProcessActivityNode.SelectNodes("ACTIVITY");
                                if (r_ProcessActivityNodeList.Count > 0)
                                {
                                    foreach (System.Xml.XmlNode m_childnode in r_ProcessActivityNodeList)
                                    {
                                        // Both per-activity values are reset here because they are
                                        // reused across iterations.
                                        r_SequenceNode = null;
                                        m_isActivityImported = false;
                                        // MODIFIED is compared exactly with "TRUE". Any other
                                        // value, including lowercase "true", sends the activity
                                        // down the new-activity branch.
                                        r_IsModifiedNode = m_childnode.Attributes.GetNamedItem("MODIFIED");
                                        if (r_IsModifiedNode != null && r_IsModifiedNode.InnerText == "TRUE")
                                        {
                                            // When the process status changes, STATUS elements
                                            // whose parent is an ACTIVITY or WORKFLOWPROCESS
                                            // inside this activity are dropped before the activity
                                            // is updated. STATUS elements under any other parent
                                            // are left.
                                            if (m_isStatusUpdate)
                                            {
                                                r_STNodeList = m_childnode.SelectNodes("descendant::STATUS");
                                                if (r_STNodeList.Count > 0)
                                                {
                                                    foreach (System.Xml.XmlNode r_TempNode in r_STNodeList)
                                                    {
                                                        r_ProcessStatusNode = r_TempNode.ParentNode;
                                                        if (r_ProcessStatusNode.Name == "ACTIVITY" || r_ProcessStatusNode.Name == "WORKFLOWPROCESS")
                                                        {
                                                            r_ProcessStatusNode.RemoveChild(r_TempNode);
                                                        }
                                                    }
                                                }
                                            }
                                            // An activity with exactly two child nodes, one of
                                            // them SEQUENCENUMBER, is left in place and travels
                                            // with the process update. Two children without
                                            // SEQUENCENUMBER, or three or more (even if one is
                                            // SEQUENCENUMBER), are sent to UpdateActivity and then
                                            // removed. For example, ACTIVITYID plus ACTIVITYNAME
                                            // goes to UpdateActivity. With fewer than two children
                                            // nothing is done and the activity stays.
                                            r_ADNodeList = m_childnode.ChildNodes;
                                            if (r_ADNodeList.Count == 2)
                                            {
                                                r_SequenceNode = m_childnode.SelectSingleNode("SEQUENCENUMBER");
                                            }
                                            if (r_ADNodeList.Count >= 2 && r_SequenceNode == null)
                                            {
                                                r_RetrievedActivityDetailsXML = m_childnode.OuterXml;
                                             
                                                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (UpdateProcess):- Before UpdateActivity() function.");
                                                // A failure from UpdateActivity stops the whole
                                                // method with an ACTIVITY_MODIFICATION_FAILED engine
                                                // error that wraps its output. Activities handled
                                                // earlier in the loop are not undone.
                                                m_strOutput = UpdateActivity(ref r_RetrievedActivityDetailsXML, false, false, true, false);
                                                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (UpdateProcess):- After UpdateActivity() function.");
                                                if (m_strOutput != null)
                                                {
                                                    r_engineError = new Welbeza.Services.Engines.ALEngineError();
                                                    r_engineError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "UpdateActivity()", null, m_strOutput);
                                                    m_strOutput = r_engineError.ErrorCollectionXML;
                                                    return m_strOutput;
                                                }
                                                r_ProcessActivityNode.RemoveChild(m_childnode);
                                            }
                                        }
                                        else
                                        {
                                            // A new activity carrying a non-empty nested
                                            // SUBFLOWACTIVITY/WORKFLOWPROCESS is refused, since
                                            // processes cannot be created through this method.
                                            r_SubFlowNode = m_childnode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                                            if (r_SubFlowNode != null && r_SubFlowNode.HasChildNodes)
                                            {
                                                m_Error = new ALError(ErrorCodes.InvalidOperation, "Can not create Process within Update Process.", ErrorObjectType.Process,
                                                                            "Entity", ErrorType.Error, null, InputXML);
                                                m_strOutput = m_Error.Serialize();
                                                return m_strOutput;
                                            }

                                            // A new activity is built from definitions only when
                                            // PACKAGEDEFINITIONID, PROCESSDEFINITIONID and
                                            // ACTIVITYDEFINITIONID are all present and non-empty.
                                            // The first one missing marks the activity as imported
                                            // and skips the later checks. The three id variables
                                            // are not reset per iteration, but they are read only
                                            // when all three were set in the current one.
                                            r_PackageDefinitionIDNode = m_childnode.SelectSingleNode("PACKAGEDEFINITIONID");
                                            if (r_PackageDefinitionIDNode != null && r_PackageDefinitionIDNode.InnerText != "")
                                            {
                                                r_PackageDefinitionID = r_PackageDefinitionIDNode.InnerText;
                                            }
                                            else
                                            {
                                                m_isActivityImported = true;

                                            }
                                            if (!m_isActivityImported)
                                            {
                                                r_ProcessDefinitionIDNode = m_childnode.SelectSingleNode("PROCESSDEFINITIONID");
                                                if (r_ProcessDefinitionIDNode != null && r_ProcessDefinitionIDNode.InnerText != "")
                                                {
                                                    r_ProcessDefinitionID = r_ProcessDefinitionIDNode.InnerText;
                                                }
                                                else
                                                {
                                                    m_isActivityImported = true;
                                                }
                                                if (!m_isActivityImported)
                                                {

                                                    r_ActivityDefinitionIDNode = m_childnode.SelectSingleNode("ACTIVITYDEFINITIONID");
                                                    if (r_ActivityDefinitionIDNode != null && r_ActivityDefinitionIDNode.InnerText != "")
                                                    {
                                                        r_ActivityDefinitionID = r_ActivityDefinitionIDNode.InnerText;
                                                    }
                                                    else
                                                    {
                                                        m_isActivityImported = true;
                                                    }
                                                }
                                            }
                                            if (!m_isActivityImported)
                                            {
                                                r_RetrievedActivityDetailsXML = m_childnode.OuterXml;
                                               
                                                // CreateActivity returns null on success and may
                                                // rewrite r_RetrievedActivityDetailsXML by
                                                // reference. The XML as it stands afterwards is what
                                                // the CREATEDATA operation below submits.
                                                m_strOutput = CreateActivity(r_PackageDefinitionID, r_ProcessDefinitionID, r_ActivityDefinitionID, m_ProcessID, null, false, workspaceName, ref r_RetrievedActivityDetailsXML);
                                                if (m_strOutput != null)
                                                {
                                                    m_Error = new ALError(ErrorCodes.ActivityCreationFailed, "Error while creating activity within UpdateProcess.", ErrorObjectType.Activity,
                                                                               "Entity", ErrorType.Error, null, InputXML);
                                                    m_strOutput = m_Error.Serialize();
                                                    return m_strOutput;
                                                }
                                                // A fresh object manager interface and a
                                                // single-operation queue are built for each new
                                                // activity. Execute returning null or an empty
                                                // string counts as success.
                                                ObjActivityOM = null;
                                                ObjOpQueue = null;
                                                ObjOperation = null;
                                                r_ErrorString = null;
                                                ObjActivityOM = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);
                                                ObjOpQueue = new Welbeza.Services.Engines.OperationQueue(true);
                                                ObjOperation = new Welbeza.Services.Engines.Operation("ENTITY", "CREATEDATA");
                                                ObjOperation.AddParameter("INPUTXML", r_RetrievedActivityDetailsXML);
                                                ObjOpQueue.AddOperation(ObjOperation);
                                                r_ErrorString = ObjOpQueue.Xml;
                                                m_strOutput = ObjActivityOM.Execute(ref r_ErrorString);
                                                if (string.IsNullOrEmpty(m_strOutput))
                                                {
                                                    // On success the node is removed and the loop moves
                                                    // on. Any other Execute output becomes an
                                                    // ActivityCreationFailed error and ends the method.
                                                    r_ProcessActivityNode.RemoveChild(m_childnode);
                                                    continue;
                                                }
                                                else
                                                {
                                                    m_Error = new ALError(ErrorCodes.ActivityCreationFailed, "Error while creating activity within UpdateProcess.", ErrorObjectType.Activity,
                                                                            "Entity", ErrorType.Error, null, InputXML);
                                                    m_strOutput = m_Error.Serialize();
                                                    return m_strOutput;
                                                }
                                            }
                                            else
                                            {
                                                // An imported activity, one lacking a definition id,
                                                // must pass ValidateActivity. It then stays under
                                                // PROCESS_ACTIVITY and is created through the
                                                // process update. Such an addition sets
                                                // m_isCalculateTimeLine when CalculateTimeLineFlag
                                                // is on.
                                                m_isActivityImported = ValidateActivity(m_childnode.CreateNavigator(), null);
                                                if (!m_isActivityImported)
                                                {
                                                    m_Error = new ALError(ErrorCodes.InvalidActivity, "Activity to be created is not an valid activity.", ErrorObjectType.Activity,
                                                                              "Entity", ErrorType.Error, null, InputXML);
                                                    m_strOutput = m_Error.Serialize();
                                                    return m_strOutput;
                                                }
                                                if (CalculateTimeLineFlag)
                                                {
                                                    m_isCalculateTimeLine = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // An emptied PROCESS_ACTIVITY is removed so no empty relation element
                            // is sent. This happens when every child activity was handled
                            // separately above.
                            if (r_ProcessActivityNode != null && !r_ProcessActivityNode.HasChildNodes)
                            {
                                m_XmlProcessNode.RemoveChild(r_ProcessActivityNode);
                                r_ProcessActivityNode = null;
                            }
                            // With CalculateTimeLineFlag set but no imported activity, percent
                            // done is still recalculated when some PROCESS_ACTIVITY marked
                            // DISASSOCIATE='TRUE' has non-empty text.
                            if (!m_isCalculateTimeLine && CalculateTimeLineFlag)
                            {
                                r_ProcessActivityNode = m_XmlProcessNode.SelectSingleNode("descendant::PROCESS_ACTIVITY[@DISASSOCIATE='TRUE']");
                                if (r_ProcessActivityNode != null && !(string.IsNullOrEmpty(r_ProcessActivityNode.InnerText)))
                                {
                                    m_isCalculateTimeLine = true;
                                }
                            }
                        }
                        else
                        {
                            // Reached when the stored process could not be read; no part of the
                            // input has been applied at this point.
                            m_Error = new ALError(ErrorCodes.InvalidProcess, "Error while getting Process details.", ErrorObjectType.Process,
                                                    "Entity", ErrorType.Error, null, InputXML);
                            m_strOutput = m_Error.Serialize();
                            return m_strOutput;
                        }
                    }
                    else
                    {
                        m_Error = new ALError(ErrorCodes.EmptyProcessID, "Process ID  (WORKFLOWPROCESSID) not Found in input XML", ErrorObjectType.Process, "ENTITY", ErrorType.Error, null, InputXML);
                        r_ErrorXML = m_Error.Serialize();
                        m_strOutput = r_ErrorXML;

                        return m_strOutput;
                    }

                    // For a subflow with at least one copied value, the process element is rebuilt
                    // as WORKFLOWPROCESS MODIFIED='TRUE' around its remaining children. A
                    // SUBFLOWACTIVITY relation is added that updates the parent activity,
                    // identified by its ACTIVITYID. Only the MODIFIED attribute is written on the
                    // rebuilt root.
                    if (m_isSubActvityUpdate && m_isActivityUpdate != false)
                    {
                        stb = new StringBuilder(100);
                        stbInput = new StringBuilder(250);
                        stb.AppendFormat(@"<SUBFLOWACTIVITY TYPE='RELATION'>
                                                            <ACTIVITY MODIFIED='TRUE'>
                                                                <ACTIVITYID>{0}</ACTIVITYID>", m_ActivityID);
                        // Name and description pass through TrimAndReplaceSpecialChars before
                        // being placed as element text. STARTDATELOCKED is written only when
                        // non-empty, inside an ACTIVITY_INFORMATION relation keyed by the
                        // retrieved information id.
                        if (m_ProcessName != null)
                        {
                            stb.AppendFormat("<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(m_ProcessName));
                        }
                        if (!string.IsNullOrEmpty(m_ProcessStartDateLocked))
                        {
                            stb.AppendFormat(@"<ACTIVITY_INFORMATION TYPE='RELATION'>
						                                <ACTIVITYINFORMATION MODIFIED='TRUE'>
							                                <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>
							                                <STARTDATELOCKED>{1}</STARTDATELOCKED>
						                                </ACTIVITYINFORMATION>
					                                </ACTIVITY_INFORMATION>", m_ActivityInfoID, m_ProcessStartDateLocked);

                        }
                        if (m_Description != null)
                        {
                            stb.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(m_Description));
                        }
                 
                        // The STARTDATE element is copied as given, so the parent activity
                        // receives the same YEAR, MONTH and DAY children as the process.
                        if (m_isStartDateUpdate)
                        {
                            stb.AppendFormat("{0}", r_StartDateNode.OuterXml);
                        }

                        stb.AppendFormat(@"</ACTIVITY>
                                                        </SUBFLOWACTIVITY>");

                        stbInput.Append(@"<WORKFLOWPROCESS MODIFIED='TRUE'>");
                        stbInput.Append(m_XmlProcessNode.InnerXml);
                        stbInput.Append(stb.ToString());
                        stbInput.Append("</WORKFLOWPROCESS>");
                        InputXML = stbInput.ToString();
                    }
                    else
                    {             
                        // Without a subflow update, the stripped process element is sent as is. If
                        // only one child is left, for example WORKFLOWPROCESSID after STATUS and
                        // DUEDATE were removed, Execute is skipped. The status change and
                        // calculations below still run.
                        InputXML = m_XmlProcessNode.OuterXml;
                        if (m_XmlProcessNode.HasChildNodes && m_XmlProcessNode.ChildNodes.Count == 1)
                        {
                            isRaiseAnotherTimeLineCalculationRequest = false;
                        }
                    }
                    if (isRaiseAnotherTimeLineCalculationRequest)
                    {
                        // GetOperationXML returns null when it has turned InputXML into operation
                        // XML. A non-null result skips Execute and is returned at the end, unless
                        // a later step returns an error first.
                        processNameXML = GetOperationXML(ref InputXML, true, "ENTITY", null);
                        if (processNameXML == null)
                        {
                            ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (UpdateProcess):- Before Execute() function.");
                            // Execute returns null on success. An error collection whose first
                            // ERRORTYPE is WARNING is treated as success. Any other type makes the
                            // method return a ProcessUpdateFailed error built from that output,
                            // with InputXML set to null. Output without an ERRORTYPE stays in
                            // processNameXML and is returned at the end.
                            processNameXML = ObjOM.Execute(ref InputXML);
                            ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (UpdateProcess):- After Execute() function.");
                            if (processNameXML != null)
                            {
                                XPathDocument m_xpathDoc = null;
                                XPathNavigator m_xpathNav = null;
                                string m_ErrorType = null;
                                m_xpathDoc = new XPathDocument(new StringReader(processNameXML));
                                m_xpathNav = m_xpathDoc.CreateNavigator();
                                if (m_xpathNav.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORTYPE") != null)
                                {
                                    m_ErrorType = m_xpathNav.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORTYPE").Value;
                                    if (string.Compare(m_ErrorType, "WARNING", true) != 0)
                                    {
                                        m_strOutput = PrepareErrorXML(processNameXML, ErrorCodes.ProcessUpdateFailed, ErrorObjectType.Process);
                                        InputXML = null;
                                        return m_strOutput;
                                    }
                                    processNameXML = null;
                                }
                            }


                            // After success, InputXML is unwrapped from the operation envelope by
                            // reading the PARAM named INPUTXML, so the caller gets back the entity
                            // XML. If that PARAM is missing, InputXML keeps whatever Execute left
                            // in it.
                            if (string.IsNullOrEmpty(processNameXML))
                            {

                                m_stringRdr = new StringReader(InputXML);
                                m_XpathDoc = new XPathDocument(m_stringRdr);
                                m_XPathNav_Root = m_XpathDoc.CreateNavigator();
                                m_XPathNav_Activity = m_XPathNav_Root.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']");
                                if (m_XPathNav_Activity != null)
                                {
                                    InputXML = m_XPathNav_Activity.InnerXml;
                                }
                            }
                        }
                    }
                    if (CalculateTimeLineFlag)
                    {

                        // The time line is recalculated whenever the flag is set, even when
                        // Execute was skipped. A non-null result returns a ProcessUpdateFailed
                        // error that wraps it.
                        m_strOutput = CalculateTimeLineForParent(m_ProcessID, ref c_Processes);

                        if (m_strOutput != null)
                        {
                            m_Error = new ALError(ErrorCodes.ProcessUpdateFailed, "Error while calculating time line for the given process.",
                                                        ErrorObjectType.Process, "ENTITY", ErrorType.Error, null, m_strOutput);
                            processNameXML = m_Error.Serialize();
                            return processNameXML;
                        }

                    }

                    if (m_isStatusUpdate)
                    {
                        // The ID is converted with Convert.ToUInt64, so a non-numeric ID throws
                        // here and ends in the catch block after the process XML was already
                        // executed.
                        m_strOutput = ChangeProcessState(Convert.ToUInt64(m_ProcessID), r_ProcessStatus, Check_IsSubmissionValid, false);
                        if (m_strOutput != null)
                        {
                            m_Error = new ALError(ErrorCodes.ProcessUpdateFailed, "Error while updating Process status.",
                                                        ErrorObjectType.Process, "Entity", ErrorType.Error, null, InputXML);
                            m_strOutput = m_Error.Serialize();
                            return m_strOutput;
                        }

                        // For COMPLETED or CANCELLED, in any letter case, the time line is
                        // recalculated again unless the stored due date is today. A process with
                        // no stored due date keeps the earliest DateTime value, which never equals
                        // today, so it is recalculated.
                        if ((r_ProcessStatus.ToUpper() == "COMPLETED" || r_ProcessStatus.ToUpper() == "CANCELLED") && m_ProcessActivityDueDate != DateTime.Today)
                        {
                            m_strOutput = CalculateTimeLineForParent(m_ProcessID, ref c_Processes);
                        }

                    }
                    // Percent done is recalculated only when CalculateTimeLineFlag was set and
                    // either an imported activity was added or a disassociation was found.
                    if (m_isCalculateTimeLine)
                    {
                        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (UpdateProcess):- Before CalculatePercentDoneForParent() function.");
                        m_strOutput = CalculatePercentDoneForParent(m_ProcessID, false);
                        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (UpdateProcess):- After CalculatePercentDoneForParent() function.");
                        if (m_strOutput != null)
                        {
                            m_Error = new ALError(ErrorCodes.ProcessUpdateFailed, "Error while calculating percent done.", ErrorObjectType.Process,
                                                         "Entity", ErrorType.Error, null, InputXML);
                            m_strOutput = m_Error.Serialize();
                            return m_strOutput;
                        }
                    }
                    // Success returns null, which includes the tolerated warning case. A non-null
                    // value here is output from GetOperationXML, or an Execute result without an
                    // ERRORTYPE element.
                    return processNameXML;
                }
                else
                {
                    // Reached when the input has no WORKFLOWPROCESS root. The ID error code is
                    // reused for a missing process element.
                    m_Error = new ALError(ErrorCodes.EmptyProcessID, "Process  (WORKFLOWPROCESS) not Found in input XML", ErrorObjectType.Process, "ENTITY", ErrorType.Error, null, InputXML);
                    processNameXML = m_Error.Serialize();
                    return processNameXML;
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions, such as missing required nodes or non-numeric date parts,
                // are serialized with the current InputXML, logged under the tenant and rethrown.
                // InputXML may already have been rewritten by then.
                m_Error = new ALError(ErrorCodes.ProcessUpdateFailed, "Exception while modifiying process",
                                                   ErrorObjectType.Process, "ENITITY", ErrorType.Defect, ex, InputXML);
                processNameXML = m_Error.Serialize();
                ExceptionTracing.LogError(TenantName, processNameXML);           
                throw ex;
            }
        }
    }
}
