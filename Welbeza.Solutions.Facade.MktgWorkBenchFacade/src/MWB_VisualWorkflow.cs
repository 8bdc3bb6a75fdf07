/*
 * Loads a workflow diagram for a visual editor and writes the user's edits back as a change
 * document. GetDiagram produces diagram XML in one of two ways: it reads a temp file named in
 * customData, or it transforms a cached process definition with XSLT. It then deserializes the
 * diagram and its stencil library and returns both with a config string of disabled stencils and
 * initial data. SaveDiagram serializes the edited model, rejects cycles and unconnected objects,
 * and converts the diagram to object-model XML. It then diffs that XML against the session's
 * cached workflow details to produce updates. Both methods depend on per-session files
 * (_Pack_ProcessDef.xml, _TaskTypesForDeliverable.xml, _WorkflowProcessDtls.xml) already sitting
 * in the temp folder, keyed by session and diagram id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Threading;
using System.Collections;
using System.Resources;

using Welbeza.Solutions.Facade.MktgWorkBenchFacade;
using FluorineFx;
using FluorineFx.AMF3;
using ALVisualEditor;
using ALVisualWorkflow;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    /// <summary>
    /// The attribute exposes the public methods of this class as remoting calls. Their parameter
    /// lists and the shapes of their return values are what the client depends on, so change them
    /// together with the client.
    /// </summary>
    [RemotingService()]
    public class MWB_VisualWorkflow
    {
        private const string SharedDriveRoot = "SHAREDDRIVEROOT";

        /// <summary>
        /// Returns three items in a fixed order: index 0 is the deserialized DiagramVO, index 1 is
        /// the localized Library, and index 2 is a config XML string. diagrmaID doubles as the
        /// workflow process id and as the prefix of the session temp files that get read. The
        /// solution name picks the source of the diagram XML; in the non-workbench branch it is
        /// replaced with ProcessDesigner.
        /// </summary>
        public List<object> GetDiagram(string diagrmaID, string tenantName, string solutionName, string sessionID, string userID
                                                             ,string Language, string customData)
        {
            // Despite its name, this holds the full path to the XSLT file, not a directory.
            string installDir = null;
            // Not used for errors here; it serves as a path buffer, first for the task types file
            // and then, after being cleared, for the workflow details file.
            StringBuilder errMsg = new StringBuilder(10);
            // Collects the ACTIVITYCOLLECTION XML for task mode. It stays empty when the task
            // types file is missing, so InitialData then carries only the localized text, or
            // nothing.
            StringBuilder popUpMessage = new StringBuilder(10);
            XmlDocument xslDoc = null;
            XmlNode xmlNodeSpecificDiagram = null;
            MemoryStream memStream = null;
            StreamReader reader = null;
            XsltArgumentList xsltArgList = null;
            string inputFilePath = null;

            Hashtable htTestCustomData = null;
            string activityID = null;
            string activityName = null;
            string subFlowID = null;
            string procType = null;
            XPathExpression xpa = null;

            XPathDocument document = null;
            XPathNavigator packageNavigator = null;
            XPathNavigator xpOneNode = null;
            XPathNavigator oneNode = null;
            XPathNavigator processTypeNode = null;
            XPathNodeIterator nodeIter = null;
            string[] arrCustomData = null;
            string[] arrTemp = null;
            // customData takes the form key=value pairs joined by '&'. These two arrays split
            // first into pairs and then each pair into key and value.
            char[] delimiter = new char[] { '&' };
            char[] delimiter1 = new char[] { '=' };

            // A comma-separated list of stencil names to disable. It comes from customData and may
            // later gain SubflowActivity when the process is closed.
            string strDisableStences = null;
            string input = null;
            string localizedNode = null;
            string inputXMLPath = null;
            string output = null;


            MWB_Helper objMWBHelper = null;
            XslCompiledTransform xslcTransform = null;

            // Used only to fetch the tenant's custom toolbar XML further down.
            objMWBHelper = new MWB_Helper(sessionID, userID, tenantName, Language);

            /* ****************************************************************************************
            /* Check for either of the following combination: 
             * 1. solutionName = 'MARKETINGWORKBENCH' and customData contains 'INPUTXMLPATH=' tag, to render diagram based on the file supplied (a file in the temporary folder)
             * ****************************************************************************************
             */

            if (!string.IsNullOrEmpty(solutionName) && solutionName.ToUpper() == "MARKETINGWORKBENCH")
            {
                // Keys are upper-cased and values keep their case. For example,
                // "InputXmlPath=a.xml&DisableStencils=TaskActivity" gives INPUTXMLPATH=a.xml and
                // DISABLESTENCILS=TaskActivity.
                htTestCustomData = new System.Collections.Hashtable();

                // RemoveEmptyEntries drops the blanks that doubled or trailing '&' separators
                // would produce.
                arrCustomData = customData.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in arrCustomData)
                {
                    // A pair that does not split into exactly two parts, such as "flag" or
                    // "a=b=c", is silently ignored. A repeated key makes Hashtable.Add throw.
                    arrTemp = str.Split(delimiter1);
                    if (arrTemp.Length == 2)
                        htTestCustomData.Add(arrTemp[0].ToUpper(), arrTemp[1]);
                }

                // The supplied file name is resolved against the temp folder through
                // EnsurePathInFolder before anything is read. Without this key, output is never
                // assigned in this branch.
                if (htTestCustomData.Contains("INPUTXMLPATH"))
                {
                    // The helper receives the temp folder and the raw value together, so the final
                    // path comes from that helper and not from the client string alone.
                    inputXMLPath = MktgWorkBenchFacadeClass.EnsurePathInFolder(ALCommon.GetTempPath(), htTestCustomData["INPUTXMLPATH"] as string);
                    // The localized Messages node is built before the file is read, so it is ready
                    // to substitute into the file text.
                    localizedNode = GetLocalizedMessageNode(tenantName, Language);
                    output = File.ReadAllText(inputXMLPath);
                    // The file carries a placeholder token that is swapped for the localized error
                    // messages before the text is deserialized as a diagram.
                    output = output.Replace("$AL$Messages$AL$", localizedNode);
                }

                // In this branch the stencil list comes from the parsed pair, unlike the marker
                // split used in the other branch.
                if (htTestCustomData.Contains("DISABLESTENCILS"))
                {
                    strDisableStences = htTestCustomData["DISABLESTENCILS"] as string;
                }


            }// if solution = 'MARKETINGWORKBENCH'
            else
            {
                // Overwriting solutionName here also changes which library configuration is looked
                // up at the library step below.
                solutionName = "ProcessDesigner";

                // The transform is taken from the tenant's ProcessDesigner XSLT folder under the
                // installation directory.
                installDir = ALCommon.GetInstallationDir() + tenantName + "\\" + solutionName + "\\XSLT\\ConvertToWorkflow.xslt";
                // The compiled transform object comes from a shared helper. Later code uses it
                // only to transform the selected process node.
                xslcTransform = ALCommon.GetXslCompiledTransformObject(installDir);

                /*
                 * diagrmaID is actually WORKFLOWPROCESSID
                 */
                xslDoc = new XmlDocument();
                // The stylesheet receives two parameters: id, set to the process id, and library,
                // set to WorkbenchStencil. The library parameter is what later selects the library
                // configuration through deserializedDiagram.library.
                xsltArgList = new XsltArgumentList();
                // Parameters have an empty namespace URI, so the stylesheet must declare them as
                // plain top-level params with these names.
                xsltArgList.AddParam("id", "", diagrmaID);
                // Fixed library name passed to the stylesheet for every process.
                xsltArgList.AddParam("library", "", "WorkbenchStencil");

                // The package definition must already be cached as
                // <temp><sessionID>\<id>_Pack_ProcessDef.xml; Load throws if the file is absent.
                inputFilePath = ALCommon.GetTempPath() + sessionID + "\\" + diagrmaID + "_Pack_ProcessDef.xml";
              
                
                // The whole package is loaded, but only the one matching process is transformed.
                xslDoc.Load(inputFilePath);
                // The process id is compared as a string inside the predicate, so the first
                // WORKFLOWPROCESS whose WORKFLOWPROCESSID text equals diagrmaID is chosen.
                xmlNodeSpecificDiagram = xslDoc.SelectSingleNode("PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS/WORKFLOWPROCESS[WORKFLOWPROCESSID='" + diagrmaID + "']");

                // If no process matches, output stays null and nothing is transformed.
                if (xmlNodeSpecificDiagram != null)
                {
                    memStream = new MemoryStream();
                    // Transforming only the selected node keeps other processes in the package out
                    // of the diagram.
                    xslcTransform.Transform(xmlNodeSpecificDiagram, xsltArgList, memStream);

                    // The stream has to be rewound after the transform, otherwise ReadToEnd would
                    // start at the end and return an empty string.
                    memStream.Position = 0;
                    reader = new StreamReader(memStream);
                    output = reader.ReadToEnd();

                    memStream.Flush();
                    memStream.Close();
                    reader.Close();
                }

                // Here the stencil list is taken by splitting on the literal, case-sensitive text
                // "&DisableStencils=". For example, "Mode=1&DisableStencils=TaskActivity" gives
                // TaskActivity. The value is the text between the first marker and any second one.
                if (!string.IsNullOrEmpty(customData))
                {
                    arrTemp = customData.Split(new string[] { "&DisableStencils=" }, StringSplitOptions.None);
                    if (arrTemp.Length > 1)
                        strDisableStences = arrTemp[1];
                }

            }
            // Items are added in a fixed order (diagram, library, config) that the client reads by
            // position.
            List<object> retVal = new List<object>();

            string toolBarXML = null;
            // The toolbar XML is only put into the config when stencils are disabled; see the
            // branch below.
            toolBarXML = objMWBHelper.GetCustomToolBar(tenantName);
            /* *************************************/
            /* Diagram and library serialization */
            DiagramVO deserializedDiagram = VisualEditorHelper.DeserializeDiagram(output);

            // The variable holds the file contents, not a path. The file is chosen by tenant,
            // solution (possibly replaced above) and the library name carried inside the
            // deserialized diagram, so the diagram must deserialize first.
            string listLibraryXMLPath = File.ReadAllText(ALCommon.GetSolutionConfigurationXMLPath(tenantName, solutionName, deserializedDiagram.library));

            XmlDocument xmlDocLibrary = new XmlDocument();
            xmlDocLibrary.LoadXml(listLibraryXMLPath);

            // Each SODefinition that has a DisplayTextID attribute gets a displayvalue attribute
            // holding the localized text for that ID. Definitions without the ID are left
            // unchanged.
            XmlNodeList soDefinitionNodes = xmlDocLibrary.SelectNodes("Library/SODefinition");
            string resourceDisplayValue = null;
            foreach (XmlNode node in soDefinitionNodes)
            {
                if (node.Attributes.GetNamedItem("DisplayTextID") != null)
                {
                    // The resource is looked up in ALResource for this tenant and language.
                    resourceDisplayValue = Localization.GetStringByPath("ALResource", tenantName, Language, node.Attributes.GetNamedItem("DisplayTextID").InnerText);
                    ((XmlElement)node).SetAttribute("displayvalue", resourceDisplayValue);

                }

            }
            // The document is serialized again so the localized displayvalue attributes are part
            // of the text handed to DeserializeLibrary.
            listLibraryXMLPath = xmlDocLibrary.OuterXml;
            Library deserializedLibrary = VisualEditorHelper.DeserializeLibrary(listLibraryXMLPath);

            // The diagram goes in first and the library second; the client depends on this order.
            retVal.Add(deserializedDiagram);
            retVal.Add(deserializedLibrary);

            /* **********************************/


            /* Task Mode requirement specific code*/
            errMsg.AppendFormat("{0}{1}", ALSolutionCommon.GetTempPath(sessionID), (diagrmaID + "_TaskTypesForDeliverable.xml"));

            // The task types file is optional and its path is built with
            // ALSolutionCommon.GetTempPath(sessionID). When it is absent, popUpMessage stays empty
            // and only Start and End stencils plus localized data are configured.
            if (File.Exists(errMsg.ToString()))
            {
                document = new XPathDocument(errMsg.ToString());
                packageNavigator = document.CreateNavigator();

                // The package definition id is copied straight into the opening of the collection
                // the client receives.
                popUpMessage.AppendFormat("<ACTIVITYCOLLECTION><PACKAGEDEFINITIONID>{0}</PACKAGEDEFINITIONID>", packageNavigator.SelectSingleNode("ACTIVITYCOLLECTION/PACKAGEDEFINITIONID").Value);

                // Activities are sorted by name in ascending text order using the current UI
                // culture, so the popup lists them alphabetically for the user's locale.
                xpa = System.Xml.XPath.XPathExpression.Compile("ACTIVITYCOLLECTION/ACTIVITY");
                xpa.AddSort("ACTIVITYNAME", XmlSortOrder.Ascending, XmlCaseOrder.None, Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Text);

                nodeIter = packageNavigator.Select(xpa);
                while (nodeIter.MoveNext())
                {
                    // Each activity's id and name are read as plain text.
                    oneNode = nodeIter.Current;

                    activityID = oneNode.SelectSingleNode("ACTIVITYID").Value;
                    activityName = oneNode.SelectSingleNode("ACTIVITYNAME").Value;

                    // Only activities that contain a subflow WORKFLOWPROCESS are emitted; plain
                    // activities are left out of the popup collection.
                    xpOneNode = oneNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");

                    if (xpOneNode != null)
                    {
                        subFlowID = xpOneNode.SelectSingleNode("WORKFLOWPROCESSID").Value;

                        // The process type is read from the extended attribute whose name is
                        // ProcessType, and its VALUE becomes PROCESSTYPE.
                        processTypeNode = xpOneNode.SelectSingleNode("PROCESS_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ProcessType']");

                        if (processTypeNode != null)
                        {
                            procType = processTypeNode.SelectSingleNode("VALUE").Value;
                        }

                        // The activity name goes through TrimAndReplaceSpecialChars before it is
                        // embedded in the XML, while ids and process type are inserted as read.
                        popUpMessage.AppendFormat(@"<ACTIVITY>
                                                        <ACTIVITYID>{0}</ACTIVITYID>
                                                        <ACTIVITYNAME>{1}</ACTIVITYNAME>
                                                        <SUBFLOWPROCESSID>{2}</SUBFLOWPROCESSID>
                                                        <PROCESSTYPE>{3}</PROCESSTYPE>
                                                    </ACTIVITY>", activityID, ALSpecialCharHandling.TrimAndReplaceSpecialChars(activityName), subFlowID, procType);
                    }
                }

                // The collection is closed only inside this branch, so popUpMessage is either a
                // complete element or empty.
                popUpMessage.Append("</ACTIVITYCOLLECTION>");
            }

            // The navigator document is released before the variable is reused for the workflow
            // details file.
            document = null;

            // localizedNode is reused here; it now holds LOCALIZED_TEXT (month names, button
            // texts) rather than the Messages node.
            localizedNode = GetLocalizedValues(tenantName, Language);

            /*
                * WorkflowCustomData
                * DisableStencils &
                * InitialData (ACTIVITY_COLLECTION + LOCALIZED_TEXT)
                */
            errMsg.Remove(0, errMsg.Length);
            // The workflow details file must exist at
            // <temp><sessionID>\<id>_WorkflowProcessDtls.xml, because its STATUS decides whether
            // subflows can still be added.
            errMsg.Append(ALCommon.GetTempPath() + sessionID + "\\" + diagrmaID + "_WorkflowProcessDtls.xml");
            document = new XPathDocument(errMsg.ToString());
            // Reads the process STATUS from the details file.
            XPathNavigator subflowStatus = document.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/STATUS");

            // output is reused to hold the status text.
            output = subflowStatus.Value;
            // For COMPLETED, CANCELLED or ONHOLD (case-insensitive), SubflowActivity is appended
            // to the disabled list so no new subflows can be placed on a closed process.
            if (output.ToUpper() == "COMPLETED" || output.ToUpper() == "CANCELLED" || output.ToUpper() == "ONHOLD")
            {
                strDisableStences += ",SubflowActivity";
            }

            // Disabled stencils that are present and not "NONE" (case-insensitive) produce the
            // full config with extra names, localized text and toolbar. For example, TaskActivity
            // gives names="StartActivity,EndActivity,TaskActivity". Otherwise only Start and End
            // are disabled and localized text and toolbar are left out.
            if (!string.IsNullOrEmpty(strDisableStences) && strDisableStences.ToUpper() != "NONE")
            {
                input = "<config><disablestencils names=\"StartActivity,EndActivity," + strDisableStences + "\"/><InitialData>" + popUpMessage + localizedNode
                                + "</InitialData>"
                                + toolBarXML
                                + "</config>";
                // The config string goes third in the returned list.
                retVal.Add(input);
            }
            else
            {
                // In this shape InitialData holds only the activity collection, with no localized
                // text or toolbar.
                input = "<config><disablestencils names=\"StartActivity,EndActivity\"/><InitialData>" + popUpMessage
                                + "</InitialData></config>";
                retVal.Add(input);
            }

            return retVal;
        }


        /// <summary>
        /// Returns one of three kinds of string. On a cycle it returns comma-joined edge ids ending
        /// in CYCLECONN. On unconnected objects it returns comma-joined object ids ending in
        /// EMPTYOBJECTS. Otherwise it returns the object-model XML of the diagram. Only in that
        /// last case, and only for an open process, is an update sent through
        /// UpdateDeliverableForVisualWorkflow.
        /// </summary>
        public string SaveDiagram(DiagramVO model, FluorineFx.AMF3.ByteArray imageBytes, string tenantName, string sessionID, string userID, string customData)
        {
            MemoryStream memStream = null;
            StreamReader reader = null;

            // status holds the stored process STATUS, which gates whether any changes are written.
            string installDir = null, processID = null, status = null;
            // The graph helper and graph are used only for the cycle check and its error report.
            Helper graphHelper = null;
            Graph graph = null;
            // Collects the ids of objects that are missing a required connection.
            StringBuilder sbVertexes = new StringBuilder(10);
            // Used as a buffer for XPath expressions, and in the cycle branch for edge ids.
            StringBuilder errMsg = new StringBuilder(10);
            XPathNodeIterator rootIterator = null, xpNI_Act = null;
            string workflowProcessDetails = null;
            XPathDocument document = null;
            XPathNavigator rootXPnav = null;
            // Accumulates the WORKFLOWPROCESS change document that is passed to the update call.
            StringBuilder WPDetailsSB = new StringBuilder(100);
            XPathNavigator gInfo = null;

            XPathNavigator subflowAct = null, startDate = null, dueDate = null, packageNav = null;
            XPathDocument packageDef = null;
            XPathNodeIterator workflowIterator = null, linkIterator = null;
            // Diagram dates are split on '/' into year, month and day. The stored XML writes them
            // as DAY, MONTH and YEAR, so indexes 2, 1 and 0 are used in that order.
            string[] dates ;

            DateTime actDate, wfDate;
            string  activityID = null, sDate = null, sDateArray = null, returnvalue = null, wfID = null;
            StringBuilder modifiedActData = new StringBuilder(10);
            XslCompiledTransform xslcTransform = null;
            // The sum of every activity's DURATION; it is written to the process info only when
            // non-zero.
            ulong Wfduration = 0;
            XPathNavigator xpOneNode = null, oneNode = null;

            /*-------------------------------------------------------*/
            /* MODIFICATION FLAGS NEEDED FOR NODES */
            bool activityDateModified = false, wfDateModified = false;

            // Set when an activity, transition or relation differs from the stored details, and
            // passed to the update call.
            bool recordModified = false;

            // Collects the due date of each activity found in the stored details. After sorting,
            // the last entry is the latest date and becomes the due date of the process and of its
            // parent subflow.
            List<DateTime> dueDateSorter = null;
            // This starting value is overwritten per activity at the start of the activity loop.
            activityDateModified = true;
            /*-------------------------------------------------------*/


            sbVertexes = new StringBuilder(10);
            errMsg = new StringBuilder(10);
            WPDetailsSB = new StringBuilder(10);
            dueDateSorter = new List<DateTime>();


            // The model is serialized once and the same XML feeds both the graph check and the
            // XPath queries.
            string xmlDiagram = VisualEditorHelper.SerializeDiagram(model);

            /*-------------------------------------------------------*/
            graphHelper = new Helper();
            // The graph is built from the same diagram XML so its vertex and edge ids match the
            // SObject and SConnection ids.
            graph = graphHelper.CreateGraph(xmlDiagram);

            XPathDocument diagramDocument = new XPathDocument(new StringReader(xmlDiagram));
            // All object and connection queries are relative to the Diagram root.
            XPathNavigator xPNdiagramModelData = diagramDocument.CreateNavigator().SelectSingleNode("Diagram");
            string strObjectDefId = null;
            string strObjectId = null;

            /*-------------------------------------------------------
             * Denotes if an activity is not connected to start/end/
             * or to some other activity
             * ------------------------------------------------------*/
            if (!graph.ContainsCycle(graph))
            {

                // Connection rules: StartActivity needs an outgoing connection, EndActivity an
                // incoming one, and every other object both. An object is listed once for each
                // missing direction, so a task with no links at all appears twice.
                rootIterator = xPNdiagramModelData.Select("SObjects/SObject");
                while (rootIterator.MoveNext())
                {
                    strObjectDefId = rootIterator.Current.GetAttribute("defid", "");
                    strObjectId = rootIterator.Current.GetAttribute("id", "");
                    // defid is compared upper-cased, so the casing of the stencil name does not
                    // matter.
                    if (strObjectDefId.ToUpper() == "STARTACTIVITY")
                    {
                        // Counts connections whose From attribute is this start object.
                        xpNI_Act = xPNdiagramModelData.Select("SConnections/SConnection[@From='" + strObjectId + "']");
                        if (xpNI_Act.Count == 0)
                        {
                            sbVertexes.AppendFormat("{0},", strObjectId);
                        }
                    }
                    else if (strObjectDefId.ToUpper() == "ENDACTIVITY")
                    {
                        // Counts connections whose To attribute is this end object.
                        xpNI_Act = xPNdiagramModelData.Select("SConnections/SConnection[@To='" + strObjectId + "']");
                        if (xpNI_Act.Count == 0)
                        {
                            sbVertexes.AppendFormat("{0},", strObjectId);
                        }
                    }

                    else
                    {
                        // Objects with an empty id are skipped from the check.
                        strObjectId = rootIterator.Current.GetAttribute("id", "");
                        if (!string.IsNullOrEmpty(strObjectId))
                        {
                            xpNI_Act = xPNdiagramModelData.Select("SConnections/SConnection[@From='" + strObjectId + "']");
                            if (xpNI_Act.Count == 0)
                            {
                                sbVertexes.AppendFormat("{0},", strObjectId);
                            }

                            xpNI_Act = xPNdiagramModelData.Select("SConnections/SConnection[@To='" + strObjectId + "']");
                            if (xpNI_Act.Count == 0)
                            {
                                sbVertexes.AppendFormat("{0},", strObjectId);
                            }
                        }
                    }

                }// while

                // The trailing comma is swapped for the suffix. For example, "t1,t2," becomes
                // "t1,t2EMPTYOBJECTS". The method returns before anything is transformed or saved.
                if (sbVertexes.Length > 0)
                {
                    sbVertexes.Remove(sbVertexes.Length - 1, 1);
                    sbVertexes.Append("EMPTYOBJECTS");

                    return sbVertexes.ToString();
                }

                /*-------------------------------------------------------*/
                memStream = new MemoryStream();
                xslcTransform = null;
                // The object-model transform always comes from the tenant's MarketingWorkbench
                // XSLT folder.
                installDir = ALCommon.GetInstallationDir() + tenantName + "\\MarketingWorkbench\\XSLT\\ConvertToOM.xslt";
                xslcTransform = ALCommon.GetXslCompiledTransformObject(installDir);
                // The Diagram id is the workflow process id, which names the cached details file
                // read below.
                processID = xPNdiagramModelData.GetAttribute("id", "");
                // The output has a WORKFLOWPROCESS root containing PROCESS_ACTIVITY and
                // PROCESS_TRANSITION. It is both diffed below and returned to the caller.
                xslcTransform.Transform(xPNdiagramModelData, null, memStream);

                // Rewind before reading, for the same reason as in GetDiagram.
                memStream.Position = 0;
                reader = new StreamReader(memStream);
                xmlDiagram = reader.ReadToEnd();

                memStream.Flush();
                memStream.Close();
                reader.Close();
                WPDetailsSB = new StringBuilder(100);
                // The stored state to diff against is the session's _WorkflowProcessDtls.xml for
                // this process.
                workflowProcessDetails = ALCommon.GetTempPath() + sessionID + "\\" + processID + "_WorkflowProcessDtls.xml";
                packageDef = new XPathDocument(workflowProcessDetails);

                document = new XPathDocument(new StringReader(xmlDiagram));
                XPathNavigator rootWfNav = document.CreateNavigator();
                packageNav = packageDef.CreateNavigator();

                // The change document uses WORKFLOWPROCESS as its root. Child elements marked
                // MODIFIED or DISASSOCIATE describe edits to existing records, and elements
                // without an id describe new ones.
                WPDetailsSB.Append("<WORKFLOWPROCESS>");
                WPDetailsSB.Append("<WORKFLOWPROCESSID>" + processID + "</WORKFLOWPROCESSID>");

                // This iterator is consumed by the deleted-activity scan and has to be selected
                // again before the activity loop.
                workflowIterator = rootWfNav.Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");

                subflowAct = packageNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESSNAME");
                // The process name is copied from the stored details after special-character
                // handling.
                WPDetailsSB.Append("<PROCESSNAME>" + ALCommon.TrimAndReplaceSpecialChars(subflowAct.Value) + "</PROCESSNAME>");

                status = packageNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/STATUS").Value;
                // Only a process whose status is not COMPLETED, CANCELLED or ONHOLD gets a change
                // document and an update. Otherwise the transformed XML is returned with nothing
                // saved.
                if (status.ToUpper() != "COMPLETED" && status.ToUpper() != "CANCELLED" && status.ToUpper() != "ONHOLD")
                {
                    /*
                     * Delete Activities
                     */
                    if (workflowIterator.Count > 0)
                    {
                        // Builds a predicate that keeps stored activities whose ids are not in the
                        // diagram. For example, ids 5 and 7 give ACTIVITY[ACTIVITYID/text()!='5'
                        // and ACTIVITYID/text()!='7' ].
                        errMsg.AppendFormat("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[");

                        while (workflowIterator.MoveNext())
                        {
                            errMsg.AppendFormat("ACTIVITYID/text()!='" + workflowIterator.Current.SelectSingleNode("ACTIVITYID").Value + "' and ");
                        }

                        // The last "and" is replaced by "]" to close the predicate that was left
                        // open with a trailing " and ".
                        errMsg.Replace("and", "]", errMsg.ToString().LastIndexOf("and"), 3);

                        // Every stored activity that is no longer on the diagram is disassociated
                        // by id.
                        xpNI_Act = packageNav.Select(errMsg.ToString());
                        if (xpNI_Act.Count > 0)
                        {
                            recordModified = true;
                            while (xpNI_Act.MoveNext())
                            {
                                WPDetailsSB.Append("<PROCESS_ACTIVITY TYPE=\"RELATION\" DISASSOCIATE=\"TRUE\">");
                                WPDetailsSB.Append(xpNI_Act.Current.SelectSingleNode("ACTIVITYID").Value);
                                WPDetailsSB.Append("</PROCESS_ACTIVITY>");
                            }
                        }
                    }
                    WPDetailsSB.Append("<PROCESS_ACTIVITY TYPE=\"RELATION\">");


                    // The same selection is made again because the earlier loop consumed the
                    // iterator.
                    workflowIterator = rootWfNav.Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");
                    if (workflowIterator.Count > 0)
                    {
                        while (workflowIterator.MoveNext())
                        {
                            activityID = workflowIterator.Current.SelectSingleNode("ACTIVITYID").Value;
                            gInfo = workflowIterator.Current.SelectSingleNode("GRAPHICSINFO");
                            // Reset per activity so each activity opens exactly one ACTIVITY
                            // element, either MODIFIED TRUE or FALSE.
                            activityDateModified = false;

                            // Convert.ToUInt64 parses each DURATION as a whole non-negative number
                            // before it is added to the total.
                            if (workflowIterator.Current.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION") != null)
                            {
                                Wfduration += Convert.ToUInt64(workflowIterator.Current.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION").Value);
                            }

                            // Activities without GRAPHICSINFO add nothing to the change document.
                            if (gInfo != null)
                            {
                                // The id sits unquoted in the predicate, so XPath compares the
                                // stored ACTIVITYID as a number.
                                subflowAct = packageNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + activityID + "]");
                                if (subflowAct != null)
                                {
                                    startDate = subflowAct.SelectSingleNode("STARTDATE");
                                    rootXPnav = workflowIterator.Current.SelectSingleNode("STARTDATE");

                                    // Dates are compared only when both the stored and the diagram
                                    // STARTDATE have content. Stored dates use YEAR/MONTH/DAY
                                    // elements, while the diagram value is "year/month/day" text.
                                    if (startDate != null && rootXPnav != null && startDate.HasChildren && rootXPnav.HasChildren)
                                    {
                                        actDate = new DateTime(Convert.ToInt32(startDate.SelectSingleNode("YEAR").Value), Convert.ToInt32(startDate.SelectSingleNode("MONTH").Value), Convert.ToInt32(startDate.SelectSingleNode("DAY").Value));

                                        dates = rootXPnav.Value.Split(new char[] { '/' });
                                        wfDate = new DateTime(Convert.ToInt32(dates[0]), Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                                        // A changed start date marks the record modified and
                                        // replaces the activity fields with GetSubflowXML's
                                        // fragment. That fragment holds the new start, the due
                                        // date, and any subflow dates.
                                        if (actDate != wfDate)
                                        {
                                            recordModified = true;
                                            modifiedActData.Remove(0, modifiedActData.Length);
                                            modifiedActData.Append(GetSubflowXML(wfDate, workflowIterator.Current, subflowAct));

                                            // If the fragment is empty the activity falls through
                                            // to the MODIFIED FALSE opening below.
                                            if (!string.IsNullOrEmpty(modifiedActData.ToString()))
                                            {
                                                WPDetailsSB.Append("<ACTIVITY  MODIFIED=\"TRUE\">");
                                                WPDetailsSB.Append("<ACTIVITYID>" + activityID + "</ACTIVITYID>");
                                                activityDateModified = true;
                                                WPDetailsSB.Append(modifiedActData);
                                            }
                                        }
                                        else
                                            activityDateModified = false;
                                    }

                                    // The due date is collected for every matched activity,
                                    // whether or not its start date changed.
                                    dueDate = workflowIterator.Current.SelectSingleNode("DUEDATE");
                                    if (dueDate != null)
                                    {
                                        dates = dueDate.Value.Split(new char[] { '/' });
                                        wfDate = new DateTime(Convert.ToInt32(dates[0]), Convert.ToInt32(dates[1]), Convert.ToInt32(dates[2]));
                                        dueDateSorter.Add(wfDate);
                                    }
                                }

                                // The stored ACTIVITYINFORMATIONID is needed to attach the
                                // diagram's graphics info to the existing info record.
                                subflowAct = packageNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + activityID + "]/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID");
                                // Activities without a date change still get an ACTIVITY element,
                                // so their graphics info can be updated.
                                if (!activityDateModified)
                                {
                                    WPDetailsSB.Append("<ACTIVITY  MODIFIED=\"FALSE\">");
                                    WPDetailsSB.Append("<ACTIVITYID>" + activityID + "</ACTIVITYID>");
                                }
                                if (subflowAct != null)
                                {


                                    WPDetailsSB.Append("<ACTIVITY_INFORMATION TYPE=\"RELATION\">");
                                    WPDetailsSB.Append("<ACTIVITYINFORMATION  MODIFIED=\"TRUE\">");
                                    WPDetailsSB.Append("<ACTIVITYINFORMATIONID>" + subflowAct.Value + "</ACTIVITYINFORMATIONID>");
                                    // The diagram's GRAPHICSINFO element is copied in whole,
                                    // carrying layout changes such as moves.
                                    WPDetailsSB.Append(gInfo.OuterXml);
                                    WPDetailsSB.Append("</ACTIVITYINFORMATION>");
                                    WPDetailsSB.Append("</ACTIVITY_INFORMATION>");
                                }

                                // Closes whichever ACTIVITY opening was written above.
                                WPDetailsSB.Append("</ACTIVITY>");//end of activity node
                            }
                        }//while
                        WPDetailsSB.Append("</PROCESS_ACTIVITY>");
                    }//if


                    /*
                     * Transition
                     */
                    workflowIterator = rootWfNav.Select("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION");
                    // A diagram transition with no stored match is written as a new TRANSITION
                    // with no id, with its graphics and endpoints. A matched one is written as
                    // MODIFIED, and only changed endpoints are included.
                    if (workflowIterator.Count > 0)
                    {
                        WPDetailsSB.Append("<PROCESS_TRANSITION TYPE=\"RELATION\">");
                        while (workflowIterator.MoveNext())
                        {
                            activityID = workflowIterator.Current.SelectSingleNode("TRANSITIONID").Value;
                            // The transition id is compared as a number, as with activity ids.
                            xpOneNode = packageNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION[TRANSITIONID=" + activityID + "]");

                            if (xpOneNode == null)
                            {
                                //New Transition
                                WPDetailsSB.Append("<TRANSITION>");

                                oneNode = workflowIterator.Current.SelectSingleNode("GRAPHICSINFO");

                                WPDetailsSB.Append(oneNode.OuterXml);

                                WPDetailsSB.AppendFormat("<FROMACTIVITY TYPE=\"RELATION\">" + workflowIterator.Current.SelectSingleNode("FROMACTIVITY/ACTIVITYID").Value + "</FROMACTIVITY>");

                                WPDetailsSB.AppendFormat("<TOACTIVITY TYPE=\"RELATION\">" + workflowIterator.Current.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value + "</TOACTIVITY>");

                                WPDetailsSB.Append("</TRANSITION>");
                            }
                            else
                            {
                                WPDetailsSB.Append("<TRANSITION  MODIFIED=\"TRUE\">");
                                WPDetailsSB.Append("<TRANSITIONID>" + activityID + "</TRANSITIONID>");

                                // A changed endpoint emits two elements: a DISASSOCIATE for the
                                // old activity and a plain relation for the new one.
                                if (xpOneNode.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").Value != workflowIterator.Current.SelectSingleNode("FROMACTIVITY/ACTIVITYID").Value)
                                {
                                    recordModified = true;

                                    WPDetailsSB.Append("<FROMACTIVITY TYPE=\"RELATION\"  DISASSOCIATE=\"TRUE\">" + xpOneNode.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").Value);
                                    WPDetailsSB.Append("</FROMACTIVITY>");

                                    WPDetailsSB.Append("<FROMACTIVITY TYPE=\"RELATION\">" + workflowIterator.Current.SelectSingleNode("FROMACTIVITY/ACTIVITYID").Value);
                                    WPDetailsSB.Append("</FROMACTIVITY>");
                                }

                                if (xpOneNode.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value != workflowIterator.Current.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value)
                                {
                                    recordModified = true;

                                    WPDetailsSB.Append("<TOACTIVITY TYPE=\"RELATION\"  DISASSOCIATE=\"TRUE\">" + xpOneNode.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value);
                                    WPDetailsSB.Append("</TOACTIVITY>");

                                    WPDetailsSB.Append("<TOACTIVITY TYPE=\"RELATION\">" + workflowIterator.Current.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value);
                                    WPDetailsSB.Append("</TOACTIVITY>");
                                }

                                // Graphics info is written for existing transitions so that edited
                                // routing is kept even when endpoints are unchanged.
                                oneNode = workflowIterator.Current.SelectSingleNode("GRAPHICSINFO");
                                if (oneNode != null)
                                {
                                    WPDetailsSB.Append(oneNode.OuterXml);
                                    WPDetailsSB.Append("</TRANSITION>");
                                }
                            }
                        }//while
                        WPDetailsSB.Append("</PROCESS_TRANSITION>");
                    }//if

                    // Check if Transition deleted

                    errMsg.Remove(0, errMsg.Length);
                    // Built the same way as the deleted-activity predicate: stored transitions
                    // whose ids no longer appear on the diagram are disassociated.
                    errMsg.Append("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION[");

                    linkIterator = rootWfNav.Select("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION");
                    while (linkIterator.MoveNext())
                    {
                        errMsg.AppendFormat("TRANSITIONID/text()!='" + linkIterator.Current.SelectSingleNode("TRANSITIONID").Value + "' and ");
                    }

                    // As above, the last "and" becomes the closing bracket of the predicate.
                    errMsg.Replace("and", "]", errMsg.ToString().LastIndexOf("and"), 3);

                    linkIterator = packageNav.Select(errMsg.ToString());
                    if (linkIterator.Count > 0)
                    {
                        recordModified = true;

                        while (linkIterator.MoveNext())
                        {
                            WPDetailsSB.Append("<PROCESS_TRANSITION TYPE=\"RELATION\" DISASSOCIATE=\"TRUE\">" + linkIterator.Current.SelectSingleNode("TRANSITIONID").Value);
                            WPDetailsSB.Append("</PROCESS_TRANSITION>");
                        }
                    }

                    /*
                     * Need to relate the PLan Start date to the Plan Act and Subflow Act
                     */
                    dueDateSorter.Sort();

                    // The process start date comes from the activity whose STARTACTIVITY is
                    // 'True'. Its "year/month/day" value is rewritten as DAY, MONTH, YEAR.
                    oneNode = rootWfNav.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text()='True']");
                    startDate = oneNode.SelectSingleNode("STARTDATE");
                    sDate = startDate.Value;

                    sDateArray = sDate;
                    dates = sDateArray.Split(new char[] { '/' });
                    WPDetailsSB.AppendFormat(@"<STARTDATE>
                                                            <DAY>{0}</DAY>
                                                            <MONTH>{1}</MONTH>
                                                            <YEAR>{2}</YEAR></STARTDATE>",
                                            dates[2], dates[1], dates[0]);

                    // After sorting, the last entry is the latest due date. With no collected due
                    // dates, no DUEDATE is written.
                    if (dueDateSorter.Count > 0)
                    {
                        WPDetailsSB.AppendFormat(@"<DUEDATE>
                                                            <DAY>{0}</DAY>
                                                            <MONTH>{1}</MONTH>
                                                            <YEAR>{2}</YEAR>
                                                        </DUEDATE>", dueDateSorter[dueDateSorter.Count - 1].Day.ToString(), dueDateSorter[dueDateSorter.Count - 1].Month.ToString(), dueDateSorter[dueDateSorter.Count - 1].Year.ToString());
                    }

                    // The parent subflow activity gets the same start and due dates, so its span
                    // matches the process.
                    WPDetailsSB.Append("<SUBFLOWACTIVITY TYPE=\"RELATION\">");
                    WPDetailsSB.Append("<ACTIVITY MODIFIED=\"TRUE\">");
                    // The parent subflow activity id is read from the stored details.
                    WPDetailsSB.Append("<ACTIVITYID>" + packageNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value + "</ACTIVITYID>");

                    WPDetailsSB.AppendFormat(@"<STARTDATE>
                                                            <DAY>{0}</DAY>
                                                            <MONTH>{1}</MONTH>
                                                            <YEAR>{2}</YEAR></STARTDATE>",
                                                dates[2], dates[1], dates[0]);

                    if (dueDateSorter.Count > 0)
                    {
                        WPDetailsSB.AppendFormat(@"<DUEDATE>
                                                            <DAY>{0}</DAY>
                                                            <MONTH>{1}</MONTH>
                                                            <YEAR>{2}</YEAR>
                                                        </DUEDATE>", dueDateSorter[dueDateSorter.Count - 1].Day.ToString(), dueDateSorter[dueDateSorter.Count - 1].Month.ToString(), dueDateSorter[dueDateSorter.Count - 1].Year.ToString());
                    }

                    WPDetailsSB.Append("</ACTIVITY></SUBFLOWACTIVITY>");

                    // Process info is updated only when a stored WORKFLOWPROCESSINFOID exists. It
                    // carries the process graphics and the summed duration.
                    subflowAct = packageNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID");
                    if (subflowAct != null)
                    {
                        WPDetailsSB.Append("<PROCESS_INFORMATION TYPE=\"RELATION\">");
                        WPDetailsSB.Append("<WORKFLOWPROCESSINFO  MODIFIED=\"TRUE\">");
                        WPDetailsSB.Append("<WORKFLOWPROCESSINFOID>" + subflowAct.Value + "</WORKFLOWPROCESSINFOID>");
                        subflowAct = rootWfNav.SelectSingleNode("WORKFLOWPROCESS/GRAPHICSINFO");
                        if (subflowAct != null)
                            WPDetailsSB.Append(subflowAct.OuterXml);
                        // A zero total, meaning no durations or all zero, leaves DURATION out.
                        if (Wfduration != 0)
                        {
                            WPDetailsSB.Append("<DURATION>" + Wfduration.ToString() + "</DURATION>");
                        }
                        WPDetailsSB.Append("</WORKFLOWPROCESSINFO>");
                        WPDetailsSB.Append("</PROCESS_INFORMATION>");
                    }
                    WPDetailsSB.Append("</WORKFLOWPROCESS>");

                    returnvalue = WPDetailsSB.ToString();

                    // The facade is always created with ENGLISH as its language, whatever the
                    // caller's language.
                    MktgWorkBenchFacadeClass mwbFac = new MktgWorkBenchFacadeClass(sessionID, userID, tenantName, "ENGLISH");
                    
                    // Receives the process id, the parent subflow activity id, the modified flag
                    // and the change document. The document is passed by ref, so the facade may
                    // replace it.
                    wfID = mwbFac.UpdateDeliverableForVisualWorkflow(processID
                                                                      , packageNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value
                                                                      , recordModified
                                                                      , ref returnvalue);
                    // The caller gets the object-model XML of the diagram, not the change
                    // document.
                    return xmlDiagram;

                }// if status is not completed, cancelled or on hold

                return xmlDiagram;
            }
            else
            {
                // In the cycle case, each edge whose target vertex ContainsCycle left GRAY is
                // reported.
                IDictionary idic = graph.AdjancencyMap;

                IDictionaryEnumerator enumerator = idic.GetEnumerator();
                List<Edge> lstEdge = null;

                while (enumerator.MoveNext())
                {
                    lstEdge = (List<Edge>)enumerator.Value;
                    foreach (Edge edge in lstEdge)
                    {
                        if (edge.ToVertex.VertexColor == COLOR.GRAY)
                        {
                            // Edge ids are joined with commas.
                            errMsg.AppendFormat("{0},", edge.EdgeID);
                        }
                    }
                }

                // The trailing comma is swapped for the suffix. For example, "e3,e9," becomes
                // "e3,e9CYCLECONN".
                errMsg.Remove(errMsg.Length - 1, 1);
                errMsg.Append("CYCLECONN");

                return errMsg.ToString();
            }
        }


        /// <summary>
        /// Builds a LOCALIZED_TEXT fragment for the editor's InitialData from ALResource strings
        /// for the tenant and language. It holds short month names, the Go button text and tooltip,
        /// and labels for new task, task type selection and automatic task mode.
        /// </summary>
        private string GetLocalizedValues(string TenantName, string Language)
        {
            StringBuilder sbOutput = null;
            sbOutput = new StringBuilder();

            sbOutput.Append("<LOCALIZED_TEXT>");

            sbOutput.Append("<MONTH_NAMES>");
            // Twelve short month names in calendar order, joined with '$'. The eleven separators
            // sit between names, with none after December.
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "January_Short_Shared") + "$");
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "Febuary_Short_Shared") + "$");
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "March_Short_Shared") + "$");
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "April_Short_Shared") + "$");
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "May_Short_Shared") + "$");
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "June_Short_Shared") + "$");
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "July_Short_Shared") + "$");
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "August_Short_Shared") + "$");
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "September_Short_Shared") + "$");
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "October_Short_Shared") + "$");
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "November_Short_Shared") + "$");
            sbOutput.Append(Localization.GetStringByPath("ALResource", TenantName, Language, "December_Short_Shared"));

            sbOutput.Append("</MONTH_NAMES>");

            // The Go button text and tooltip go into single-quoted attributes, so both are passed
            // through EncodeSpecialCharacters first.
            string goText = Localization.GetStringByPath("ALResource", TenantName, Language, "Create_Shared");
            ALSpecialCharHandling.EncodeSpecialCharacters(ref goText);
            string goTooltip = Localization.GetStringByPath("ALResource", TenantName, Language, "MWB_CreateTask_ToolTip");
            ALSpecialCharHandling.EncodeSpecialCharacters(ref goTooltip);
            sbOutput.Append("<GO_BUTTON Text='" + goText + "' ToolTip='" + goTooltip + "' />");

            sbOutput.Append("<NEWTASK>" + Localization.GetStringByPath("ALResource", TenantName, Language, "MWB_VWF_NewTask") + "</NEWTASK>");

            sbOutput.Append("<SELECTTASKTYPE>" + Localization.GetStringByPath("ALResource", TenantName, Language, "MWB_Manage_RODeliverableDetails_Task_SelectTaskType") + "</SELECTTASKTYPE>");

            sbOutput.Append("<TASKMODE_AUTO>" + Localization.GetStringByPath("ALResource", TenantName, Language, "MWB_TaskMode_Auto_Shared") + "</TASKMODE_AUTO>");

            sbOutput.Append("</LOCALIZED_TEXT>");

            return sbOutput.ToString();
        }

        /// <summary>
        /// Builds the Messages node that GetDiagram swaps in for the placeholder in a supplied
        /// input file. It carries the header and the single- and multiple-object texts shown when
        /// task deletion is disabled, all from ALErrorResource.
        /// </summary>
        private string GetLocalizedMessageNode(string TenantName, string Language)
        {
            StringBuilder output = null;
            output = new StringBuilder();
            output.Append("<Messages>");
            output.Append("<SObject_ErrorMessage>");
            output.Append("<DeleteMsg_Header>" + Localization.GetStringByPath("ALErrorResource", TenantName, Language, "ERR_MWB_VWF_TaskDeleteDisabled_PopupHeader") + "</DeleteMsg_Header>");
            output.Append("<SingleObjectDeleteMsg>" + Localization.GetStringByPath("ALErrorResource", TenantName, Language, "ERR_MWB_VWF_TaskDeleteDisabled_SingleTask") + "</SingleObjectDeleteMsg>");
            output.Append("<MultipleObjectDeleteMsg>" + Localization.GetStringByPath("ALErrorResource", TenantName, Language, "ERR_MWB_VWF_TaskDeleteDisabled_MultipleTask") + "</MultipleObjectDeleteMsg>");
            output.Append("</SObject_ErrorMessage>");
            output.Append("</Messages>");
            return output.ToString();
        }
         /// <summary>
         /// Builds the inner fields of a modified ACTIVITY. ActNav is the diagram's activity and
         /// xpNav_Act is the stored one. It writes StartDate and the diagram due date, and for a
         /// subflow it adds the subflow's dates and each child activity's dates. Resource request
         /// dates are added where the stored child has a request.
         /// </summary>
         private string GetSubflowXML(DateTime StartDate, XPathNavigator ActNav, XPathNavigator xpNav_Act)
        {

            StringBuilder XMLBuilder = null;
            string ddate = null;
            string sDate = null;
            string[] dates;
            XPathNavigator wfProcess = null;
            XPathNodeIterator actIterator = null;
            string actID = null;
            XPathNavigator resReq = null;
            XPathNavigator targetAct = null;

            XMLBuilder = new StringBuilder(100);

            // The new start date is written from the DateTime parts, without leading zeros.
            XMLBuilder.AppendFormat("<STARTDATE><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR></STARTDATE>", StartDate.Day.ToString(), StartDate.Month.ToString(), StartDate.Year.ToString());

            // The diagram DUEDATE is "year/month/day" text and is written back as DAY, MONTH,
            // YEAR.
            ddate = ActNav.SelectSingleNode("DUEDATE").Value;

            dates = ddate.Split(new char[] { '/' });
            XMLBuilder.AppendFormat("<DUEDATE><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR></DUEDATE>", dates[2], dates[1], dates[0]);


            // Only activities that contain a subflow process get the nested SUBFLOWACTIVITY
            // section.
            wfProcess = ActNav.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");

            if (wfProcess != null)
            {
                // The subflow's own start date, in the same year/month/day layout.
                ddate = wfProcess.SelectSingleNode("STARTDATE").Value;
                dates = ddate.Split(new char[] { '/' });

                XMLBuilder.Append("<SUBFLOWACTIVITY TYPE=\"RELATION\">");
                XMLBuilder.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                                <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                    <STARTDATE>
                                                        <DAY>{1}</DAY>
                                                        <MONTH>{2}</MONTH>
                                                        <YEAR>{3}</YEAR>
                                                    </STARTDATE>",
                                                    wfProcess.SelectSingleNode("WORKFLOWPROCESSID").Value, dates[2], dates[1], dates[0]);

                // The subflow due date is written the same way.
                ddate = wfProcess.SelectSingleNode("DUEDATE").Value;

                dates = ddate.Split(new char[] { '/' });
                XMLBuilder.AppendFormat(@"<DUEDATE>
                                            <DAY>{0}</DAY>
                                            <MONTH>{1}</MONTH>
                                            <YEAR>{2}</YEAR>   
                                         </DUEDATE>", dates[2], dates[1], dates[0]);

                // Child activities are listed only when the subflow has any.
                if (wfProcess.Select("PROCESS_ACTIVITY/ACTIVITY").Count > 0)
                {
                    XMLBuilder.Append("<PROCESS_ACTIVITY TYPE=\"RELATION\">");
                    actIterator = wfProcess.Select("PROCESS_ACTIVITY/ACTIVITY");

                    while (actIterator.MoveNext())
                    {
                        actID = actIterator.Current.SelectSingleNode("ACTIVITYID").Value;
                        // Each child is matched to the stored subflow child with the same numeric
                        // ACTIVITYID, which is where its resource request is found.
                        targetAct = xpNav_Act.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID/text() =" + actID + "]");
                        // sDate is kept because the resource request FROMDATE reuses it after
                        // dates has been overwritten.
                        sDate = actIterator.Current.SelectSingleNode("STARTDATE").Value;
                        dates = sDate.Split(new char[] { '/' });

                        XMLBuilder.Append("<ACTIVITY MODIFIED=\"TRUE\">");
                        XMLBuilder.AppendFormat(@"<ACTIVITYID>{0}</ACTIVITYID>
                                                    <STARTDATE>
                                                        <DAY>{1}</DAY>
                                                        <MONTH>{2}</MONTH>
                                                        <YEAR>{3}</YEAR>
                                                    </STARTDATE>",
                                                    actIterator.Current.SelectSingleNode("ACTIVITYID").Value, dates[2], dates[1], dates[0]);

                        // After this split, dates holds the child's due date, which the resource
                        // request TODATE uses next.
                        ddate = actIterator.Current.SelectSingleNode("DUEDATE").Value;

                        dates = ddate.Split(new char[] { '/' });
                        XMLBuilder.AppendFormat(@"<DUEDATE>
                                            <DAY>{0}</DAY>
                                            <MONTH>{1}</MONTH>
                                            <YEAR>{2}</YEAR>   
                                         </DUEDATE>", dates[2], dates[1], dates[0]);

                        /* Need to modify due date for Resource Request if due date has been modified.*/
                        resReq = null;
                        // Only children that match a stored child with an ACTIVITY_RESOURCEREQUEST
                        // get request dates.
                        if (targetAct != null)
                        {
                            resReq = targetAct.SelectSingleNode("ACTIVITY_RESOURCEREQUEST");

                            if (resReq != null)
                            {
                                XMLBuilder.Append("<ACTIVITY_RESOURCEREQUEST TYPE=\"RELATION\">");
                                // TODATE has to be written before the split below, because it uses
                                // the due date still held in dates.
                                XMLBuilder.AppendFormat(@"<RESOURCEREQUEST MODIFIED='TRUE'>
                                                            <RESOURCEREQUESTID>{0}</RESOURCEREQUESTID>
                                                                <TODATE>
                                                                    <DAY>{1}</DAY>
                                                                    <MONTH>{2}</MONTH>
                                                                    <YEAR>{3}</YEAR>
                                                                </TODATE>",
                                                     targetAct.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESOURCEREQUESTID").Value, dates[2], dates[1], dates[0]);

                                // dates is split again from the start date so that FROMDATE gets
                                // the child's start.
                                dates = sDate.Split(new char[] { '/' });
                                XMLBuilder.AppendFormat(@"<FROMDATE>
                                                            <DAY>{0}</DAY>
                                                            <MONTH>{1}</MONTH>
                                                            <YEAR>{2}</YEAR>
                                                        </FROMDATE>",
                                                    dates[2], dates[1], dates[0]);

                                XMLBuilder.Append("</RESOURCEREQUEST></ACTIVITY_RESOURCEREQUEST>");
                            }

                        }

                        // Closes the child ACTIVITY whether or not a resource request was added.
                        XMLBuilder.Append("</ACTIVITY>");
                    }

                    XMLBuilder.Append("</PROCESS_ACTIVITY>");
                }
                XMLBuilder.Append(@"</WORKFLOWPROCESS>
                                    </SUBFLOWACTIVITY>");
            }

            // Without a subflow, the fragment contains only STARTDATE and DUEDATE.
            return XMLBuilder.ToString();
        }
    }
}
