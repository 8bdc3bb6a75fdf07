/*
 * Keeps percent-done figures current up a chain of nested workflow processes, and builds the
 * activity and transition instances for a new process from its definition plus an optional input
 * document. CalculatePercentDoneForParent reads one process with its durations and the subflow
 * activity that represents it inside another process. It recomputes the percent done through
 * CalculatePercentDone, writes the figures onto that subflow activity, and then calls itself for
 * the owning process. CreateActivitiesAndTransitionsForProcess merges input transitions into the
 * definition's transitions and hands each activity definition, in the order GetActivitySequence
 * gives, to BFS_ForCreateProcess. It then assembles the created activities and transitions into
 * one output document. Errors travel as serialized strings and null means success, so each caller
 * checks the return before going on.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Messaging;
using Welbeza.Framework;
using System.Text;
using iTextSharp.text.pdf;
using Welbeza.Diagnostic;

namespace Welbeza.ProcessManager
{
    /// <summary>
    ///  This Class will provide methods for any action to be done on Process Instance.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Calculates the Percent Done for parent workflow process (which is a activity of child workflow
        /// process).
        /// <para>
        /// This method calls the CalculatePercentDone() method of this class.
        /// </para>
        /// </summary>
        /// <param name="ProcessID">ID of the process.</param>
        /// <param name="GetAllActivities">Boolean Value; To get finished activities set parameter to false.
        ///										 							To get all activies (finished and unfinished)
        ///								    							set parameter to true.
        /// </param>
        public string CalculatePercentDoneForParent(string ProcessID, bool GetAllActivities)
        {

            StringBuilder m_sb_GetProcessID = null;
            StringBuilder m_sbXml = null;
            StringBuilder strbld_params = null;
            string m_strInputXML = null;
            ALError m_objEr = null;
            string strOutputXml = null;
            string m_strInput = null;
            string ParentProcessID = null;
            XmlDocument m_objXMLDocument = null;
            XmlNode m_objXMLNode = null;
            string ParentProcessInfoID = null;
            string ActivityInfoID = null;
            string Id = null;
            StringReader sr = null;
            XPathDocument m_objXPathDoc = null;
            XPathNavigator m_objNodeProcess = null;
            XPathNavigator m_objNodeProcessInfo = null;
            XPathNavigator m_objNodeSubflow = null;
            XPathNavigator m_objNodeRelProcess = null;
            // The durations are unsigned, so Convert.ToUInt64 throws on negative or non-numeric
            // text read from the query result; the exception ends up in the catch block and is
            // returned as a system error.
            ulong InputDuration = 0;
            ulong CompletedDuration = 0;
            ulong TotalDuration = 0;
            ulong CompletedActDuration = 0;
            // Filled by CalculatePercentDone and later written as an integer PERCENTDONE through
            // Convert.ToInt32, which rounds to the nearest integer with ties to even.
            double PercentDoneInDecimal = 0.0;

            OMInterface m_objOMInterface = null;
            ALError alError = null;
            StringBuilder strbld_error = null;

            /******************/
            /* Create objects */
            /******************/
            try
            {
                // The capacities given to the builders are only initial sizes; they grow as the
                // long query text is appended.
                m_sb_GetProcessID = new StringBuilder(250);
                strbld_params = new StringBuilder(100);

                // The interface is built with the current user, language and tenant, so the search
                // and the later update run in that context.
                m_objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                // The query fetches the process by id together with its PROCESS_INFORMATION
                // durations, and through SUBFLOWACTIVITY the activity standing for this process,
                // that activity's ACTIVITY_INFORMATION id and, through PROCESS_ACTIVITY, the
                // process that owns that activity. ProcessID is placed into EXPRESSIONVALUE as
                // given, and AUTHORIZATIONREQUIRED is FALSE.
                m_sb_GetProcessID.AppendFormat(@"<SEARCH>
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
		                                            </SELECTLIST>
		                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
					                                            <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>DURATION</FIELDNAME>
					                                            <ALIAS>DURATION</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
					                                            <ALIAS>COMPLETEDDURATION</ALIAS>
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
			                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
						                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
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
                                            </SEARCH>", ProcessID);

                // GetHierarchialData returns null on success and places the result XML in
                // m_strInputXML through the ref parameter; a non-null return is an error string
                // that skips all processing and is returned as is.
                strOutputXml = m_objOMInterface.GetHierarchialData(m_sb_GetProcessID.ToString(), ref m_strInputXML);

                if (strOutputXml == null)
                {
                    sr = new StringReader(m_strInputXML);
                    m_objXPathDoc = new XPathDocument(sr);

                    // SelectSingleNode yields the first match or null; with no WORKFLOWPROCESS in
                    // the result, the next line throws and the catch block turns that into a
                    // system error.
                    m_objNodeProcess = m_objXPathDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                    m_objNodeProcessInfo = m_objNodeProcess.SelectSingleNode("PROCESS_INFORMATION");

                    // Without process information there is nothing to compute; strOutputXml is
                    // still null, so the caller sees success with no update.
                    if (m_objNodeProcessInfo != null && m_objNodeProcessInfo.HasChildren)
                    {
                        // Each of these three fields must be present, because reading Value from a
                        // missing node throws and lands in the catch block.
                        ParentProcessInfoID = m_objNodeProcessInfo.SelectSingleNode("WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;
                        TotalDuration = Convert.ToUInt64(m_objNodeProcessInfo.SelectSingleNode("WORKFLOWPROCESSINFO/DURATION").Value);
                        CompletedDuration = Convert.ToUInt64(m_objNodeProcessInfo.SelectSingleNode("WORKFLOWPROCESSINFO/COMPLETEDDURATION").Value);

                        // The fragment repeats the current durations under PROCESS_INFORMATION
                        // with MODIFIED='TRUE' and is the input CalculatePercentDone works on.
                        strbld_params.AppendFormat(@"<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                <PROCESS_INFORMATION TYPE='RELATION'>
                                                                    <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
                                                                        <WORKFLOWPROCESSINFOID>{1}</WORKFLOWPROCESSINFOID>
                                                                        <DURATION>{2}</DURATION>
                                                                        <COMPLETEDDURATION>{3}</COMPLETEDDURATION>
                                                                    </WORKFLOWPROCESSINFO>
                                                                </PROCESS_INFORMATION>", ProcessID, ParentProcessInfoID, TotalDuration.ToString(), CompletedDuration.ToString());

                        // Several sibling elements are valid as InnerXml content of the
                        // WORKFLOWPROCESS element, so the fragment loads without an extra wrapper.
                        m_objXMLDocument = new XmlDocument();
                        m_objXMLNode = m_objXMLDocument.CreateElement("WORKFLOWPROCESS");
                        m_objXMLNode.InnerXml = strbld_params.ToString();

                        // CalculatePercentDone returns null on success and supplies the percent,
                        // the completed activity duration and the input duration; these three
                        // outputs are what gets written onto the subflow activity below.
                        strOutputXml = CalculatePercentDone(m_objXMLNode, TotalDuration, CompletedDuration,
                            GetAllActivities, out PercentDoneInDecimal, out CompletedActDuration, out InputDuration);
                        if (strOutputXml != null)
                        {
                            // A failure is wrapped as a business error with code
                            // WORKFLOWPROCESS_INVALID, with the inner error text carried as the
                            // last argument, and returned without touching the subflow activity or
                            // any ancestor.
                            m_objEr = new ALError(ErrorCodes.WORKFLOWPROCESS_INVALID, "Error while calculating percent done for the given process."
                                    , ErrorObjectType.ProcessInstance, "ENTITY", ErrorType.Business, null, strOutputXml);
                            strOutputXml = m_objEr.Serialize();
                            return strOutputXml;
                        }
                        // When this process is not a subflow of another process, no ACTIVITY
                        // exists here; the update and the recursion are both skipped, and that is
                        // where the chain upward ends.
                        m_objNodeSubflow = m_objNodeProcess.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY");
                        if (m_objNodeSubflow != null && m_objNodeSubflow.HasChildren)
                        {
                            m_sbXml = new StringBuilder(100);
                            Id = m_objNodeSubflow.SelectSingleNode("ACTIVITYID").Value;
                            // This path must exist under the subflow activity, otherwise reading
                            // Value throws and the catch block reports it.
                            ActivityInfoID = m_objNodeSubflow.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;

                            // The update changes the subflow activity's information record in a
                            // single transaction. PERCENTDONE is the rounded percent, for example
                            // 66.5 becomes 66 and 67.5 becomes 68 under ties-to-even rounding.
                            m_sbXml.AppendFormat(@"<INPUTXML>
                                                                        <OPERATION>
                                                                            <OBJECTNAME>ENTITY</OBJECTNAME>
                                                                            <METHOD>UPDATEDATA</METHOD>
                                                                            <PARAM Name='INPUTXML'>
                                                                                <ACTIVITY MODIFIED='TRUE'>
                                                                                <ACTIVITYID>{0}</ACTIVITYID>
                                                                                <ACTIVITY_INFORMATION TYPE='RELATION'>
                                                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                                                            <ACTIVITYINFORMATIONID>{1}</ACTIVITYINFORMATIONID>
                                                                                            <DURATION>{2}</DURATION>
                                                                                            <COMPLETEDDURATION>{3}</COMPLETEDDURATION>
                                                                                            <PERCENTDONE>{4}</PERCENTDONE>
                                                                                        </ACTIVITYINFORMATION>
                                                                                    </ACTIVITY_INFORMATION>
                                                                                </ACTIVITY>
                                                                            </PARAM>
                                                                        </OPERATION>
                                                                        <TRANSACTION>TRUE</TRANSACTION>
                                                                    </INPUTXML>", Id, ActivityInfoID, InputDuration, CompletedActDuration, Convert.ToInt32(PercentDoneInDecimal));
                            m_strInput = m_sbXml.ToString();

                            // Execute takes the input by ref and returns null on success.
                            strOutputXml = m_objOMInterface.Execute(ref m_strInput);

                            if (strOutputXml != null)
                            {
                                // An update failure is reported with code SUBFLOWACTIVITY_NOTFOUND
                                // and returned, so no further ancestors are updated.
                                strOutputXml = PrepareErrorXML(strOutputXml, ErrorCodes.SUBFLOWACTIVITY_NOTFOUND, ErrorObjectType.Activity);
                                return strOutputXml;
                            }
                        }
                        // This is the process that contains the subflow activity, one level above
                        // the process just handled.
                        m_objNodeRelProcess = m_objNodeProcess.SelectSingleNode(@"SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");
                        if (m_objNodeRelProcess != null && m_objNodeRelProcess.HasChildren)
                        {
                            ParentProcessID = m_objNodeRelProcess.SelectSingleNode("WORKFLOWPROCESSID").Value;
                            // Each call updates one more level. For a process nested two deep, the
                            // first call updates the subflow in its parent, and the recursive call
                            // updates the parent's subflow in the grandparent. The result of the
                            // deepest call becomes the result of the whole chain.
                            strOutputXml = CalculatePercentDoneForParent(ParentProcessID, GetAllActivities);

                        }
                    }

                }

                // Null when every level succeeded, or an error string passed up from a query, an
                // update or a recursive call.
                return strOutputXml;
            }
            catch (Exception exc)
            {
                // Any exception in the chain is reported with the starting ProcessID, logged for
                // the tenant and returned as a serialized system error instead of being rethrown.
                strbld_error = new StringBuilder(10);
                strbld_error.Append("ProcessID = " + ProcessID);

                alError = new ALError(ErrorCodes.WORKFLOWPROCESS_INVALID, "Exception while calculating percent done for parent."
                                        , ErrorObjectType.ProcessInstance, "Entity", ErrorType.System, exc, strbld_error.ToString());
                strOutputXml = alError.Serialize();
                ExceptionTracing.LogError(this.TenantName, strOutputXml);
                return strOutputXml;
            }



        }// End of Function: CalculatePercentDoneForParent

        /// <summary>
        /// Creates the Activities for the Process.
        /// </summary>
        /// <param name="ProcessDefinitionID">Process Definition ID.</param>
        /// <param name="PackageDefinitionID">Package Definition ID.</param>
        /// <param name="ProcessInstanceID">ProcessInstanceID.</param>
        /// <param name="ProcessStartDate">Process Start Date.</param>
        /// <param name="XPDLNavigator">XPDL XMl Process Navigator.</param>
        /// <param name="InputDocument">Input Document.</param>
        /// <param name="OutputXML">XML For Creation of Process and Transitions.</param>
        /// <param name="str_SolutionName">Solution Name.</param>
        /// <param name="ProcessDuration">Process Duration.</param>
        public string CreateActivitiesAndTransitionsForProcess(string ProcessDefinitionID, string PackageDefinitionID,
                                    string ProcessInstanceID, DateTime ProcessStartDate, XPathNavigator XPDLNavigator, XPathDocument InputDocument, string str_SolutionName, out int ProcessDuration,
                                    out string OutputXML)
        {
            // m_objXMLTransitionDoc holds the definition's transitions after merging,
            // l_objXMLTransitionDoc holds a copy of the input transitions, and m_objReturnXMLDoc
            // becomes OutputXML.
            XmlDocument l_objXMLTransitionDoc = null, m_objReturnXMLDoc = null;
            XmlDocument m_objXMLTransitionDoc = null;
            Array actSeqArray = null;
            XPathNavigator m_objNavigator = null;
            XPathNavigator m_objInputNavigator = null;
            XPathNavigator m_objXPDLNavigator = null;
            XPathNodeIterator m_objNodeIterator = null;
            XmlNode m_objProcessActivityNode = null;
            XmlNode m_objSampleNode = null;
            XmlNode m_objProcessTransNode = null;
            XmlNodeList m_objTransitionNodeList = null;
            XmlNode m_objTransitionIDNode = null;
            XmlNode m_objTransitionDefinitionIDNode = null;
            XmlNode m_objSampleProcessIDNode = null;
            string XpathToProcessActivityDef = null;
            string ActivityDefinitionID = null;
            string TransitionDefinitionID = null;
            string str_Output = null;
            StringBuilder sb_temp = null;
            string strTransitionXML = null;
            string SimulatedTransitionInputXML = null;
            ALError alError = null;
            // Stays 0 when GetActivitySequence returns null, in which case no activity is created.
            int ActivitySequenceCount = 0;
            // Both tables are handed to every BFS_ForCreateProcess call through the holder object,
            // so entries accumulate across activities. TestActivitiesToCreate is keyed by sequence
            // number, and TestCreatedActivites is later read by CreateTransitionInputXML.
            Hashtable TestCreatedActivites = new Hashtable();
            Hashtable TestActivitiesToCreate = new Hashtable();
            StringBuilder sb_error = null;
            try
            {
                /******************/
                /* Create objects */
                /******************/
                m_objXMLTransitionDoc = new XmlDocument();
                m_objReturnXMLDoc = new XmlDocument();
                l_objXMLTransitionDoc = new XmlDocument();
                // Out parameters must be assigned on every path; 0 is what both the success path
                // and the catch block hand back.
                ProcessDuration = 0;
                OMInterface m_objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

                // OutputXML stays null unless the definition has a WORKFLOWPROCESS node.
                OutputXML = null;
                // The same variable later holds a per-transition XPath, so it is the transitions
                // path only up to that point.
                XpathToProcessActivityDef = "WORKFLOWPROCESS/PROCESS_TRANSITION";
                m_objXPDLNavigator = XPDLNavigator.SelectSingleNode(XpathToProcessActivityDef);

                if (m_objXPDLNavigator != null)
                {
                    // The definition's transitions are copied into an editable document so that
                    // input transitions can be added to it or can change it.
                    m_objXMLTransitionDoc.LoadXml(m_objXPDLNavigator.OuterXml);
                    /* Load the XML Document */
                    m_objProcessTransNode = m_objXMLTransitionDoc.SelectSingleNode("PROCESS_TRANSITION");
                }


                // Input transitions are merged only when both the input document and the
                // definition carry a PROCESS_TRANSITION section.
                if (InputDocument != null)
                {
                    m_objInputNavigator = InputDocument.CreateNavigator();
                    m_objNavigator = m_objInputNavigator.SelectSingleNode(XpathToProcessActivityDef);

                    if (m_objNavigator != null)
                    {
                        l_objXMLTransitionDoc.LoadXml(m_objNavigator.OuterXml);
                        if (m_objProcessTransNode != null)
                        {
                            m_objTransitionNodeList = l_objXMLTransitionDoc.SelectNodes("PROCESS_TRANSITION/TRANSITION");
                            foreach (XmlNode m_objDynamicTransitionNode in m_objTransitionNodeList)
                            {
                                // An input transition without a TransitionDefinitionID attribute
                                // is new; it is deep-imported because a node from another document
                                // cannot be appended directly.
                                m_objTransitionDefinitionIDNode = m_objDynamicTransitionNode.Attributes.GetNamedItem("TransitionDefinitionID");
                                if (m_objTransitionDefinitionIDNode == null)
                                {
                                    m_objProcessTransNode.AppendChild(m_objXMLTransitionDoc.ImportNode(m_objDynamicTransitionNode, true));
                                }
                                else
                                {
                                    // With the attribute, the definition transition whose
                                    // TRANSITIONID equals the attribute value is found. Only
                                    // FROMACTIVITY and TOACTIVITY are overwritten, and an id with
                                    // no match is ignored. For example, an input transition with
                                    // TransitionDefinitionID 7 and only a TOACTIVITY changes the
                                    // TOACTIVITY of definition transition 7 and keeps its
                                    // FROMACTIVITY.
                                    m_objSampleNode = m_objProcessTransNode.SelectSingleNode("TRANSITION[TRANSITIONID='" + m_objTransitionDefinitionIDNode.InnerXml + "']");
                                    if (m_objSampleNode != null)
                                    {
                                        if (m_objDynamicTransitionNode.SelectSingleNode("FROMACTIVITY") != null)
                                            m_objSampleNode.SelectSingleNode("FROMACTIVITY").InnerXml = m_objDynamicTransitionNode.SelectSingleNode("FROMACTIVITY").InnerXml;

                                        if (m_objDynamicTransitionNode.SelectSingleNode("TOACTIVITY") != null)
                                            m_objSampleNode.SelectSingleNode("TOACTIVITY").InnerXml = m_objDynamicTransitionNode.SelectSingleNode("TOACTIVITY").InnerXml;

                                    }
                                }
                            }
                        }
                    }
                }

                //Added to get the OutputXML
                m_objSampleProcessIDNode = m_objReturnXMLDoc.CreateElement("WORKFLOWPROCESSID");
                // The output skeleton is WORKFLOWPROCESS holding WORKFLOWPROCESSID,
                // PROCESS_ACTIVITY with TYPE RELATION, and PROCESS_TRANSITION; the activity calls
                // append into PROCESS_ACTIVITY.
                m_objSampleProcessIDNode.InnerText = ProcessInstanceID;

                m_objSampleNode = m_objReturnXMLDoc.CreateElement("WORKFLOWPROCESS");
                m_objReturnXMLDoc.AppendChild(m_objSampleNode);
                m_objSampleNode.AppendChild(m_objSampleProcessIDNode);

                m_objProcessActivityNode = m_objReturnXMLDoc.CreateElement("PROCESS_ACTIVITY");
                ((XmlElement)m_objProcessActivityNode).SetAttribute("TYPE", "RELATION");
                m_objSampleNode.AppendChild(m_objProcessActivityNode);

                // From here m_objProcessTransNode refers to the empty output node, no longer to
                // the merged definition node, which stays reachable through m_objXMLTransitionDoc.
                m_objProcessTransNode = m_objReturnXMLDoc.CreateElement("PROCESS_TRANSITION");
                m_objSampleNode.AppendChild(m_objProcessTransNode);

                m_objXPDLNavigator = XPDLNavigator.SelectSingleNode("WORKFLOWPROCESS");
                if (m_objXPDLNavigator != null)
                {


                    // The array holds activity definition ids in the order they are to be created.
                    actSeqArray = GetActivitySequence(m_objXPDLNavigator);

                    if (actSeqArray != null)
                    {
                        ActivitySequenceCount = actSeqArray.Length;
                    }

                    // Sequence numbers are one-based, so three ids get sequence numbers 1, 2 and
                    // 3, and these are the keys used in TestActivitiesToCreate.
                    for (int i = 0; i < ActivitySequenceCount; i++)
                    {
                        ActivityDefinitionID = (string)actSeqArray.GetValue(i);

                        // The holder carries everything one activity needs, because
                        // BFS_ForCreateProcess takes a single object argument.
                        CreateActivityOnThread objCAOT = new CreateActivityOnThread(ProcessDefinitionID,
                                                            PackageDefinitionID, ActivityDefinitionID, ProcessStartDate);

                        // Each activity receives its own navigator positioned on WORKFLOWPROCESS.
                        m_objXPDLNavigator = XPDLNavigator.SelectSingleNode("WORKFLOWPROCESS");
                        objCAOT.XPDLProcessNavigator = m_objXPDLNavigator;
                        objCAOT.SequenceNumber = i + 1;
                        objCAOT.ProcessInstanceID = ProcessInstanceID;

                        if (InputDocument != null)
                            objCAOT.InputDocument = InputDocument;

                        // The tables, the output document and its PROCESS_ACTIVITY node are passed
                        // as shared references, so what one call adds is visible to later calls
                        // and to the transition step.
                        objCAOT.TestCreatedActivites = TestCreatedActivites;
                        objCAOT.TestActivitiesToCreate = TestActivitiesToCreate;
                        objCAOT.ReturnOutputXMLDoc = m_objReturnXMLDoc;
                        objCAOT.XPDLTransitionDocument = m_objXMLTransitionDoc;
                        objCAOT.ProcessActivityNode = m_objProcessActivityNode;

                        // A non-empty result is an error. The remaining activities are skipped,
                        // activities already created are not removed here, and the output document
                        // is still assembled before the error is returned.
                        str_Output = BFS_ForCreateProcess(objCAOT, str_SolutionName);
                        if (!string.IsNullOrEmpty(str_Output))
                            break;
                    }

                    //create the dummy activity
                    if (m_objInputNavigator != null)
                    {
                        // Input activities marked with ActivityDefinitionID '0' have no
                        // definition; each one's inner XML is copied into a new ACTIVITY element,
                        // so the attributes of the input element are not carried over.
                        m_objNodeIterator = m_objInputNavigator.Select(@"WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[@ActivityDefinitionID='0']");
                        while (m_objNodeIterator.MoveNext())
                        {
                            m_objSampleNode = m_objReturnXMLDoc.CreateElement("ACTIVITY");
                            m_objSampleNode.InnerXml = m_objNodeIterator.Current.InnerXml;
                            m_objProcessActivityNode.AppendChild(m_objSampleNode);
                        }
                    }

                    // The document was created at the start, so this block always runs; with no
                    // transitions in it the list is empty and nothing is written.
                    if (m_objXMLTransitionDoc != null)
                    {
                        sb_temp = new StringBuilder(1000);

                        m_objTransitionNodeList = m_objXMLTransitionDoc.SelectNodes("PROCESS_TRANSITION/TRANSITION");
                        if (m_objTransitionNodeList.Count > 0)
                        {
                            foreach (XmlNode m_XMLTransitionNode in m_objTransitionNodeList)
                            {
                                strTransitionXML = m_XMLTransitionNode.OuterXml;
                                // Definition transitions carry TRANSITIONID, while transitions
                                // imported from the input as new ones may not.
                                m_objTransitionIDNode = m_XMLTransitionNode.SelectSingleNode("TRANSITIONID");

                                if (m_objTransitionIDNode != null)
                                {
                                    TransitionDefinitionID = m_objTransitionIDNode.InnerText;
                                    // The XPath looks anywhere in the input document for a
                                    // transition that overrides this definition transition.
                                    XpathToProcessActivityDef = "descendant::TRANSITION[@TransitionDefinitionID='" + TransitionDefinitionID + "']";

                                    // When InputDocument is null, m_objNavigator is still null
                                    // from its declaration, so no override is passed on.
                                    if (InputDocument != null)
                                    {
                                        m_objInputNavigator = InputDocument.CreateNavigator();
                                        m_objNavigator = m_objInputNavigator.SelectSingleNode(XpathToProcessActivityDef);
                                    }

                                    // CreateTransitionInputXML builds the transition instance from
                                    // the merged transition, the created-activity table and any
                                    // override; only a non-empty result is kept.
                                    CreateTransitionInputXML(XPDLNavigator, TestCreatedActivites, strTransitionXML,
                                                             m_objNavigator, ProcessInstanceID, out SimulatedTransitionInputXML);
                                    if (!string.IsNullOrEmpty(SimulatedTransitionInputXML))
                                        sb_temp.Append(SimulatedTransitionInputXML);
                                }
                                else
                                {
                                    // A transition without TRANSITIONID is copied as is only if it
                                    // also lacks a TransitionDefinitionID attribute.
                                    if (m_XMLTransitionNode.Attributes.GetNamedItem("TransitionDefinitionID") == null)
                                        sb_temp.Append(m_XMLTransitionNode.OuterXml);
                                }
                            }
                        }
                        // The output PROCESS_TRANSITION is filled only when at least one
                        // transition produced XML; otherwise it stays empty.
                        if (!string.IsNullOrEmpty(sb_temp.ToString()))
                            m_objProcessTransNode.InnerXml = sb_temp.ToString();

                    }
                    // OutputXML is set even when an activity call returned an error, holding
                    // whatever was built so far.
                    OutputXML = m_objReturnXMLDoc.OuterXml;
                }

                // Null on success, or the error string from the first failing activity.
                return str_Output;

            }
            catch (Exception exc)
            {
                // Exceptions from here and from BFS_ForCreateProcess, which has no handler of its
                // own, are logged and returned as a creation-failed system error, with OutputXML
                // reset to null.
                sb_error = new StringBuilder(10);
                sb_error.Append("ProcessID = " + ProcessInstanceID);

                alError = new ALError(ErrorCodes.WORKFLOWPROCESS_CREATIONFAILED, "Exception while creating activities and transitions for process."
                                        , ErrorObjectType.ProcessInstance, "Entity", ErrorType.System, exc, sb_error.ToString());
                str_Output = alError.Serialize();
                ExceptionTracing.LogError(this.TenantName, str_Output);
                ProcessDuration = 0;
                OutputXML = null;
                return str_Output;
            }
        }// End of Function


        /// <summary>
        /// Calls the Breadth first search algo to create Process , Activity and Related Transitions.
        /// </summary>
        /// <param name="passedData">NodeToStart.</param>
        /// <param name="Str_SolutionName">Str_SolutionName.</param>
        private string BFS_ForCreateProcess(object passedData, string Str_SolutionName)
        {
            string ActivityDefinitionID = null;
            string ActivityNode = null;
            XmlDocument m_objActivityDoc = null;
            XPathDocument m_objXMLDoc = null;
            XPathNavigator m_objNode = null;
            string StartActivity = null;
            string EndActivity = null;
            string strOutput = null;
            string XPDLProcessNodeOuterXML = null;
            string Instantiation = null;
            string xmlActivityInput = null;
            string ActivityInstanceID = null;
            string ActivityInstanceXml = null;
            string m_strXpathToIterate = null;
            XPathNavigator m_objDupNode = null;
            XPathNavigator m_objNavigator = null;
            XPathNavigator m_objCurrNode = null;
            XPathNodeIterator m_objCurrNodeList = null;
            CreateActivityOnThread ThrdPassedData = null;
            bool ValidateTransitionsAtTop = true;
            XmlNode m_objSampleNode = null;
            XmlNode m_objSampleNode1 = null;
            XmlNode m_objSampleNode2 = null;
            System.IO.StringReader sr = null;
            StringBuilder sb_params = null;
            string ActivityDuration = null;
            // Durations of non-start, non-end activities are added to this local total as each
            // activity is created.
            int SimulationDuration = 0;


            /********************/
            /* Create Objects   */
            /********************/
            ThrdPassedData = passedData as CreateActivityOnThread;
            OMInterface m_objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            m_objActivityDoc = new XmlDocument();
            sb_params = new StringBuilder(5000);

            /* Get Node for the activity definition ID */
            m_objNode = ThrdPassedData.XPDLProcessNavigator.SelectSingleNode(@"PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ThrdPassedData.ActivityDefinitionID + "']");
            // Both flags must exist in the definition, and they are compared to "TRUE" and "FALSE"
            // without regard to case.
            StartActivity = m_objNode.SelectSingleNode("STARTACTIVITY").Value;
            EndActivity = m_objNode.SelectSingleNode("ENDACTIVITY").Value;

            XPDLProcessNodeOuterXML = ThrdPassedData.XPDLProcessNavigator.OuterXml;

            /* Prepare Xpath To Iterate */
            m_strXpathToIterate = "descendant::ACTIVITY[@ActivityDefinitionID='" + ThrdPassedData.ActivityDefinitionID + "']";

            /* For Instantiation*/
            m_objNavigator = m_objNode.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/INSTANTIATION");
            if (m_objNavigator != null)
            {
                Instantiation = m_objNavigator.Value;
            }

            // Start and end activities are created through their own routine, whatever the input
            // document holds for them.
            if (StartActivity.ToUpper() == "TRUE" || EndActivity.ToUpper() == "TRUE")
            {
                // Each call has its own holder, so this lock guards only against other users of
                // that holder. The shared Hashtable's Add throws if the same sequence number is
                // already a key.
                lock (ThrdPassedData)
                {
                    ThrdPassedData.TestActivitiesToCreate.Add(ThrdPassedData.SequenceNumber, ThrdPassedData.ActivityDefinitionID);
                }

                if (StartActivity.ToUpper() == "TRUE")
                {
                    // A start activity gets no input navigator and the fixed sequence text "1".
                    strOutput = CreateStartOrEndActivity(ThrdPassedData.XPDLProcessNavigator, null, ThrdPassedData.ProcessInstanceID,
                                         ThrdPassedData.ProcessDefinitionID, ThrdPassedData.PackageDefinitionID, ThrdPassedData.ProcessStartDate,
                                         "STARTACTIVITY", "1", out ActivityDefinitionID, out ActivityInstanceID, out ActivityInstanceXml);
                }
                else
                {
                    if (ThrdPassedData.InputDocument != null)
                        m_objDupNode = ThrdPassedData.InputDocument.CreateNavigator();

                    // An end activity gets the input document navigator when there is one, and its
                    // own sequence number.
                    strOutput = CreateStartOrEndActivity(ThrdPassedData.XPDLProcessNavigator, m_objDupNode, ThrdPassedData.ProcessInstanceID,
                                          ThrdPassedData.ProcessDefinitionID, ThrdPassedData.PackageDefinitionID, ThrdPassedData.ProcessStartDate,
                                          "ENDACTIVITY", ThrdPassedData.SequenceNumber.ToString(), out ActivityDefinitionID, out ActivityInstanceID, out ActivityInstanceXml);
                }

                if (strOutput == null)
                {
                    // The instance id and XML are stored in the holder before ReplaceActivityIds
                    // is called, because that method works from the holder.
                    ThrdPassedData.ActivityInstanceID = ActivityInstanceID;
                    ThrdPassedData.ActivityInstanceXML = ActivityInstanceXml;

                    /* Create Node for the start/end activity come from Pulse  */
                    ReplaceActivityIds(ref ThrdPassedData);
                }
                else
                {
                    // A creation error is returned at once, which makes the caller stop its loop.
                    return strOutput;
                }
            }
            //If found in InputDoc and is not one of begin/end activity
            else if (ThrdPassedData.InputDocument != null)
            {
                // Activities that are neither start nor end, with an input document present.
                m_objDupNode = ThrdPassedData.InputDocument.CreateNavigator();

                /* If only one activity is supposed to be created */
                if (Instantiation == null || Instantiation.ToUpper() == "ONCE")
                {

                    m_objCurrNode = m_objDupNode.SelectSingleNode(m_strXpathToIterate);

                    if (m_objCurrNode != null)
                    {
                        ActivityNode = m_objCurrNode.OuterXml;
                        // When the restriction check returns false, nothing is created for this
                        // activity and the method returns null, which the caller treats as
                        // success.
                        ValidateTransitionsAtTop = ValidateActivityForTransitionRestrictions(ActivityNode, XPDLProcessNodeOuterXML, ThrdPassedData.ActivityDefinitionID);
                        m_objActivityDoc.LoadXml(ActivityNode);
                        m_objSampleNode1 = m_objActivityDoc.SelectSingleNode("ACTIVITY");
                        // The input activity is loaded into its own document so that STARTDATE and
                        // SEQUENCENUMBER can be added.
                        m_objSampleNode2 = m_objSampleNode1.SelectSingleNode("STARTDATE");

                        if (m_objSampleNode2 == null)
                        {
                            sb_params = new StringBuilder(125);
                            // The process start date is split into numbers without padding, so day
                            // 5 is written as 5, not 05.
                            sb_params.AppendFormat(@"<DAY>{0}</DAY>
									                                <MONTH>{1}</MONTH>
									                                <YEAR>{2}</YEAR>", ThrdPassedData.ProcessStartDate.Day.ToString(),
                                                ThrdPassedData.ProcessStartDate.Month.ToString(), ThrdPassedData.ProcessStartDate.Year.ToString());

                            m_objSampleNode2 = m_objActivityDoc.CreateElement("STARTDATE");
                            m_objSampleNode2.InnerXml = sb_params.ToString();
                            m_objSampleNode1.AppendChild(m_objSampleNode2);

                            // SEQUENCENUMBER is appended in both branches, so every input built
                            // from an input activity carries the one-based position.
                            m_objSampleNode = m_objActivityDoc.CreateElement("SEQUENCENUMBER");
                            m_objSampleNode.InnerText = ThrdPassedData.SequenceNumber.ToString();
                            m_objSampleNode1.AppendChild(m_objSampleNode);

                            xmlActivityInput = m_objActivityDoc.OuterXml;
                        }
                        else
                        {
                            m_objSampleNode = m_objActivityDoc.CreateElement("SEQUENCENUMBER");
                            m_objSampleNode.InnerText = ThrdPassedData.SequenceNumber.ToString();
                            m_objSampleNode1.AppendChild(m_objSampleNode);

                            xmlActivityInput = m_objActivityDoc.OuterXml;
                        }

                    }

                    // If no input activity matched, ValidateTransitionsAtTop is still true from
                    // its declaration, so creation goes ahead.
                    if (ValidateTransitionsAtTop)
                    {
                        if (m_objCurrNode == null)
                        {
                            // With no matching input activity, the input XML is built from the
                            // definition id, the start date and the sequence number alone.
                            xmlActivityInput = PrepareActivityInputXML(ThrdPassedData.ActivityDefinitionID, ThrdPassedData.ProcessStartDate, ThrdPassedData.SequenceNumber);
                        }
                        lock (ThrdPassedData)
                        {
                            ThrdPassedData.TestActivitiesToCreate.Add(ThrdPassedData.SequenceNumber, ThrdPassedData.ActivityDefinitionID);
                        }
                        // CreateActivity returns null on success and replaces xmlActivityInput
                        // through ref with the created activity XML, which must contain
                        // ACTIVITY/ACTIVITYID.
                        strOutput = CreateActivity(ThrdPassedData.PackageDefinitionID, ThrdPassedData.ProcessDefinitionID, ThrdPassedData.ActivityDefinitionID,
                                                ThrdPassedData.ProcessInstanceID, m_objNode, false, Str_SolutionName, ref xmlActivityInput);
                        if (strOutput == null)
                        {
                            sr = new System.IO.StringReader(xmlActivityInput);
                            m_objXMLDoc = new XPathDocument(sr);
                            m_objNavigator = m_objXMLDoc.CreateNavigator();
                            ThrdPassedData.ActivityInstanceID = m_objNavigator.SelectSingleNode("ACTIVITY/ACTIVITYID").Value;

                            // Start and end activities add nothing to the duration total.
                            if (StartActivity.ToUpper() == "FALSE" && EndActivity.ToUpper() == "FALSE")
                            {
                                ActivityDuration = GetActivityDuration(m_objNavigator);
                                if (ActivityDuration != null)
                                {
                                    // Convert.ToInt32 throws on a non-numeric duration, and the
                                    // exception reaches the caller's handler.
                                    SimulationDuration += Convert.ToInt32(ActivityDuration);
                                }
                            }
                            // The created XML, not the original input, is kept for
                            // ReplaceActivityIds.
                            ThrdPassedData.ActivityInstanceXML = xmlActivityInput;

                            /* Create Node for the activity come from Pulse  */
                            ReplaceActivityIds(ref ThrdPassedData);
                        }
                        else
                        {
                            return strOutput;
                        }
                    }
                }
                else
                {
                    // Any other instantiation value creates one instance for every matching input
                    // activity.
                    m_objCurrNodeList = m_objDupNode.Select(m_strXpathToIterate);
                    if (m_objCurrNodeList.Count > 0)
                    {
                        // Every matching input activity is processed in document order, each one
                        // reloaded into the same XmlDocument. All of them share one sequence
                        // number, and the first error stops the loop.
                        while (m_objCurrNodeList.MoveNext())
                        {
                            m_objCurrNode = m_objCurrNodeList.Current;
                            ActivityNode = m_objCurrNode.OuterXml;
                            ValidateTransitionsAtTop = ValidateActivityForTransitionRestrictions(ActivityNode, XPDLProcessNodeOuterXML, ThrdPassedData.ActivityDefinitionID);
                            m_objActivityDoc.LoadXml(ActivityNode);
                            m_objSampleNode1 = m_objActivityDoc.SelectSingleNode("ACTIVITY");
                            m_objSampleNode2 = m_objSampleNode1.SelectSingleNode("STARTDATE");
                            // As in the ONCE branch, a missing STARTDATE defaults to the process
                            // start date; SEQUENCENUMBER is always appended.
                            if (m_objSampleNode2 == null)
                            {
                                sb_params = new StringBuilder(125);
                                sb_params.AppendFormat(@"<DAY>{0}</DAY>
									                                <MONTH>{1}</MONTH>
									                                <YEAR>{2}</YEAR>", ThrdPassedData.ProcessStartDate.Day.ToString(),
                                                    ThrdPassedData.ProcessStartDate.Month.ToString(), ThrdPassedData.ProcessStartDate.Year.ToString());

                                m_objSampleNode2 = m_objActivityDoc.CreateElement("STARTDATE");
                                m_objSampleNode2.InnerXml = sb_params.ToString();
                                m_objSampleNode1.AppendChild(m_objSampleNode2);

                                m_objSampleNode = m_objActivityDoc.CreateElement("SEQUENCENUMBER");
                                m_objSampleNode.InnerText = ThrdPassedData.SequenceNumber.ToString();
                                m_objSampleNode1.AppendChild(m_objSampleNode);

                                xmlActivityInput = m_objActivityDoc.OuterXml;
                            }
                            else
                            {
                                m_objSampleNode = m_objActivityDoc.CreateElement("SEQUENCENUMBER");
                                m_objSampleNode.InnerText = ThrdPassedData.SequenceNumber.ToString();
                                m_objSampleNode1.AppendChild(m_objSampleNode);

                                xmlActivityInput = m_objActivityDoc.OuterXml;
                            }
                            if (ValidateTransitionsAtTop)
                            {
                                // m_objCurrNode is the current match here, so the input XML built
                                // from that match is the one used.
                                if (m_objCurrNode == null)
                                {
                                    xmlActivityInput = PrepareActivityInputXML(ThrdPassedData.ActivityDefinitionID, ThrdPassedData.ProcessStartDate, ThrdPassedData.SequenceNumber);
                                }
                                lock (ThrdPassedData)
                                {
                                    // Each pass uses the same sequence number key, so the entry is
                                    // set rather than added.
                                    ThrdPassedData.TestActivitiesToCreate[ThrdPassedData.SequenceNumber] = ThrdPassedData.ActivityDefinitionID;
                                }
                                // On success, ActivityInstanceID and ActivityInstanceXML are
                                // overwritten by each instance in turn, and each instance goes
                                // through ReplaceActivityIds on its own.
                                strOutput = CreateActivity(ThrdPassedData.PackageDefinitionID, ThrdPassedData.ProcessDefinitionID, ThrdPassedData.ActivityDefinitionID,
                                                        ThrdPassedData.ProcessInstanceID, m_objNode, false, Str_SolutionName, ref xmlActivityInput);
                                if (strOutput == null)
                                {
                                    sr = new System.IO.StringReader(xmlActivityInput);
                                    m_objXMLDoc = new XPathDocument(sr);
                                    m_objNavigator = m_objXMLDoc.CreateNavigator();
                                    ThrdPassedData.ActivityInstanceID = m_objNavigator.SelectSingleNode("ACTIVITY/ACTIVITYID").Value;

                                    if (StartActivity.ToUpper() == "FALSE" && EndActivity.ToUpper() == "FALSE")
                                    {
                                        ActivityDuration = GetActivityDuration(m_objNavigator);
                                        if (ActivityDuration != null)
                                        {
                                            SimulationDuration += Convert.ToInt32(ActivityDuration);
                                        }
                                    }

                                    ThrdPassedData.ActivityInstanceXML = xmlActivityInput;

                                    /* Create Node for the transition come from Pulse  */
                                    ReplaceActivityIds(ref ThrdPassedData);
                                }
                                else
                                {
                                    return strOutput;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No input activity matched, so m_objCurrNode is still null and one
                        // instance is created from the default input XML.
                        if (ValidateTransitionsAtTop)
                        {
                            if (m_objCurrNode == null)
                            {
                                xmlActivityInput = PrepareActivityInputXML(ThrdPassedData.ActivityDefinitionID, ThrdPassedData.ProcessStartDate, ThrdPassedData.SequenceNumber);
                            }
                            lock (ThrdPassedData)
                            {
                                // Add throws if this sequence number is already a key in the
                                // shared table.
                                ThrdPassedData.TestActivitiesToCreate.Add(ThrdPassedData.SequenceNumber, ThrdPassedData.ActivityDefinitionID);
                            }
                            strOutput = CreateActivity(ThrdPassedData.PackageDefinitionID, ThrdPassedData.ProcessDefinitionID, ThrdPassedData.ActivityDefinitionID,
                                                    ThrdPassedData.ProcessInstanceID, m_objNode, false, Str_SolutionName, ref xmlActivityInput);
                            if (strOutput == null)
                            {
                                sr = new System.IO.StringReader(xmlActivityInput);
                                m_objXMLDoc = new XPathDocument(sr);
                                m_objNavigator = m_objXMLDoc.CreateNavigator();
                                // The id comes from the XML that CreateActivity returned.
                                ThrdPassedData.ActivityInstanceID = m_objNavigator.SelectSingleNode("ACTIVITY/ACTIVITYID").Value;

                                if (StartActivity.ToUpper() == "FALSE" && EndActivity.ToUpper() == "FALSE")
                                {
                                    ActivityDuration = GetActivityDuration(m_objNavigator);
                                    if (ActivityDuration != null)
                                    {
                                        SimulationDuration += Convert.ToInt32(ActivityDuration);
                                    }
                                }

                                ThrdPassedData.ActivityInstanceXML = xmlActivityInput;

                                /* Create Node for the activity come from Pulse  */
                                ReplaceActivityIds(ref ThrdPassedData);
                            }
		 	                else
                            {
                                // The error is returned without touching the holder.
                                return strOutput;
                            }
                        }

                    }
                }
            }
            else // Do this when input document is absent
            {
                // Create the activities with the default settings.
                if (ValidateTransitionsAtTop)
                {
                    // The table entry is added before creation, so it is present even if
                    // CreateActivity then fails.
                    lock (ThrdPassedData)
                    {
                        ThrdPassedData.TestActivitiesToCreate.Add(ThrdPassedData.SequenceNumber, ThrdPassedData.ActivityDefinitionID);
                    }
                    // With no input document, every activity is created from the definition id,
                    // the process start date and its sequence number.
                    xmlActivityInput = PrepareActivityInputXML(ThrdPassedData.ActivityDefinitionID, ThrdPassedData.ProcessStartDate, ThrdPassedData.SequenceNumber);
                    strOutput = CreateActivity(ThrdPassedData.PackageDefinitionID, ThrdPassedData.ProcessDefinitionID, ThrdPassedData.ActivityDefinitionID,
                                          ThrdPassedData.ProcessInstanceID, m_objNode, false, Str_SolutionName, ref xmlActivityInput);

                    if (strOutput == null)
                    {
                        sr = new System.IO.StringReader(xmlActivityInput);
                        m_objXMLDoc = new XPathDocument(sr);
                        m_objNavigator = m_objXMLDoc.CreateNavigator();
                        // The created instance id is read the same way as in the other branches,
                        // and a missing ACTIVITYID throws to the caller's handler.
                        ThrdPassedData.ActivityInstanceID = m_objNavigator.SelectSingleNode("ACTIVITY/ACTIVITYID").Value;
                        if (StartActivity.ToUpper() == "FALSE" && EndActivity.ToUpper() == "FALSE")
                        {
                            ActivityDuration = GetActivityDuration(m_objNavigator);
                            if (ActivityDuration != null)
                            {
                                SimulationDuration += Convert.ToInt32(ActivityDuration);
                            }
                        }


                        // The holder keeps the created XML so that ReplaceActivityIds can add this
                        // instance to the shared output.
                        ThrdPassedData.ActivityInstanceXML = xmlActivityInput;

                        /* Create Node for the transition come from Pulse  */
                        ReplaceActivityIds(ref ThrdPassedData);
                    }
                    else
                    {
                        return strOutput;
                    }

                }

            }
            // Null after a successful creation, and also when the restriction check led to nothing
            // being created.
            return strOutput;
        }//End of function  BFS_ForCreateProcess


    }// End of Class	

}// End of namespace

//End of file;
