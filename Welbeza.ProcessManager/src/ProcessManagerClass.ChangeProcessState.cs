/*
 * Moves one workflow process from its stored status to a requested one and returns engine error
 * XML, or null when every checked step succeeds. A single hierarchical search reads the process
 * with its definition IDs, first subflow activity, activities, performers, resource requests,
 * contributors and allocations, and that parsed snapshot feeds every later step. A nested switch
 * on the stored and requested status, both upper-cased, picks a branch. Depending on the move, the
 * branch writes the status through ModifyProcessState, transfers data, cancels, completes, holds
 * or resumes activities, consolidates documents, queues messages and starts following processes.
 * The OnHold path may call this method again.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using Welbeza.Framework;
using Welbeza.Services;
using Welbeza.Services.Engines;
using System.Xml;
using System.Xml.Xsl ;
using System.Xml.XPath;
using System.Collections.Specialized;
using Diagnostic = Welbeza.Diagnostic;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing.Imaging;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Changes the state of a workflow process.
        /// </summary>
        /// <param name="WorkflowProcessID">Process ID</param>
        /// <param name="ProcessStatus">Process Status</param>
        /// <param name="Check_IsSubmissionValid">Check whether Process submission is valid or not</param>
        /// <param name="TransferData">Transfer Data</param>
        public string ChangeProcessState(UInt64 WorkflowProcessID, string ProcessStatus, bool Check_IsSubmissionValid, bool TransferData)
        {
            // The method returns null when the move succeeds and an ALEngineError collection XML
            // when it fails; the catch block turns exceptions into that XML, so callers must test
            // the string. Handled moves are New to Draft, Active, Cancelled or Submission In
            // Progress, and Draft to Active, Cancelled or Submission In Progress. Also handled are
            // Submission In Progress to Active or Cancelled, Active to Cancelled, Completed or
            // OnHold, and OnHold to Active or Cancelled. szRetXML carries results from step to
            // step, so a skipped step leaves the previous value in place, which is null after a
            // successful read.
            string szRetXML = null;
            // Filled by reference from GetHierarchialData with the search result. It is parsed
            // only when that call returns null, so its content is never read after a failed
            // search.
            string szXMLOut = null;

            // Holds the stored status exactly as read from STATUS. The outer switch compares it
            // upper-cased, but the exact inequality test before that switch decides whether the
            // switch runs at all.
            string szProcessCurrentStatus = null;
            // Stays null until the subflow check sets it either to the requested status or to
            // "None". Its only use is the case-insensitive comparison with ProcessStatus that
            // guards Step 2.
            string szActivityCurrentStatus = null;
            // ACTIVITYID of the first subflow activity, set only for flow activities. It is passed
            // to both data transfers and to StartNextProcess. For other processes it reaches the
            // error parameters as null, which StringDictionary accepts as a value.
            string szSubflowActivityId = null;

            // Package and process definition IDs from PROCESS_INFORMATION. Here they serve only as
            // arguments to AddMessageToProcessQ and AddErrorMessageToProcessQ, which receive null
            // for both when WORKFLOWPROCESSINFO is absent from the search result.
            string szPackageId = null;
            string szProcessId = null;		

            // Receives the CheckActivieActivities result in the OnHold branch and in the
            // same-status branch. In both places it only decides whether OnHoldActivities runs.
            bool isSub = false;
            // Set only when the first SUBFLOWACTIVITY/ACTIVITY node has children. It gates the
            // media rerouting, both data transfers and StartNextProcess. A process without such a
            // node therefore changes only its own status, activities and queue messages.
            bool isProcessOfTypeFlowActivty = false;

            // The solution name is read on every call and passed to the queue calls and
            // IsSubflowMediaProcess. Category and subcategory are read only when completing, and
            // they choose the consolidation branch.
            string szSolutionName = null;
            string szWorkflowCategory = null;
            string szWorkflowSubCategory = null;

            // The builder holds the whole search request. The reader, the document and the root
            // navigator hold its parsed result, and every node lookup later in the method goes
            // through them.
            System.Text.StringBuilder sb = null;
            System.IO.StringReader oSr = null;
            System.Xml.XPath.XPathDocument oXPathDoc = null;
            System.Xml.XPath.XPathNavigator oXPathNav = null;

            // oWFNavigator points at the WORKFLOWPROCESS node and is handed to the activity
            // helpers and to media consolidation. The other three navigators are single lookups
            // under it for the process status, the subflow activity and that activity's status.
            System.Xml.XPath.XPathNavigator oWFNavigator = null;
            System.Xml.XPath.XPathNavigator oStatusNavigator = null;
            System.Xml.XPath.XPathNavigator oSubFlowNavigator = null;
            System.Xml.XPath.XPathNavigator oPRNavigator = null;

            // oOm runs the search. oEngErr is replaced by a fresh ALEngineError for every error
            // built below, so each returned collection holds one error, and the XML of the failing
            // step is carried inside it as inner XML.
            Welbeza.Framework.OMInterface oOm = null;
            ALEngineError oEngErr = null;

            // pdNav first reads the optional workflow-information fields. It is then reused for
            // the PROCESS_INFORMATION node, and the presence of that node later permits document
            // consolidation.
            System.Xml.XPath.XPathNavigator pdNav = null;
            // Starts as the empty string, not null, so the ToUpper call in the media test cannot
            // throw when ANNOTATIONMETHOD is absent. Example: no annotation method keeps "", which
            // never equals "WELBEZA PROPRIETARY", so a media file falls through to document
            // consolidation.
            string szAnnotationMethod = "";
            // Default annotation mode passed to IsMediaFile. A non-empty annotation method from
            // the workflow information replaces it just before that call; otherwise "Manual" is
            // what IsMediaFile receives.
            string szAnnotationMode = "Manual";

            // subFileNav is the PROCESSFILE node, which exists only in a completion search.
            // szFileName is its NAME, and that name is what IsMediaFile classifies.
            XPathNavigator subFileNav = null;
            string szFileName = null;

            // bStatus starts true, but IsMediaFile overwrites it before it is tested. szMediaType
            // is filled by reference in the same call, and the media test needs both a true status
            // and a non-null type.
            bool bStatus = true;
            string szMediaType = null;
            // A new dictionary is built for every error because StringDictionary.Add throws on a
            // duplicate key, and each error adds WORKFLOWPROCESSID again. szErrors keeps the
            // latest PrepareErrorXML output so it can be passed to AppendLog.
            StringDictionary sdbParameters = null;
            string szErrors = "";

            // Any exception raised in this block ends the method through the catch block. That
            // includes a lookup on a node the search did not return, so a missing node and a
            // failed update reach the caller under the same error code.
            try
            {
                // One builder collects the single search request in several fragments. The order
                // of the appends is the order of the elements in the request XML, so the optional
                // completion fragments must stay between the fixed ones.
                sb = new StringBuilder();

                // This is built per call from UserID, CurrentLanguage and TenantName, so the
                // search runs for the current user and tenant.
                oOm = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);

                // WFProcessID is set only while it is zero, so the recursive call in the OnHold
                // case keeps the value set by the outer call.
                if (WFProcessID == 0)
                    WFProcessID = WorkflowProcessID;

                /// Step 1: Get Information about Given Process Status for the process.
                sb.AppendFormat(@"<SEARCH>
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
				                                            <FIELDNAME>STATUS</FIELDNAME>
				                                            <ALIAS>STATUS</ALIAS>
			                                            </EXPRESSION>");
                // A null ProcessStatus throws here, and the catch block reports it as
                // PROCESS_MODIFICATION_FAILED. The comparison ignores case, so "completed" also
                // adds the completion fields.
                if (ProcessStatus.ToUpper() == "COMPLETED")
                {
                    // FileRequired='YES' makes the process file come back under FILESYSTEM/FILE,
                    // where the completion branch looks it up by FIELDNAME 'PROCESSFILE'. For
                    // other target states the file is not fetched and that node is absent.
                    sb.AppendFormat(@"<EXPRESSION>
																			<FIELDNAME FileRequired='YES'>PROCESSFILE</FIELDNAME>
																			<ALIAS>PROCESSFILE</ALIAS>
			                                                            </EXPRESSION>");
                }

                // This fragment closes the top-level SELECTLIST. The optional PROCESSFILE
                // expression must be appended before it and the optional completion relationships
                // after it; otherwise the request nests them inside the wrong element.
                sb.AppendFormat(@"<EXPRESSION>
				                                            <FIELDNAME>SOLUTIONNAME</FIELDNAME>
				                                            <ALIAS>SOLUTIONNAME</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>");
                // Both completion tests see the same unchanged ProcessStatus, so the PROCESSFILE
                // expression and the two workflow relationships are always added together or not
                // at all. The relationships sit beside PROCESS_INFORMATION and the others under
                // TARGETENTITY.
                if (ProcessStatus.ToUpper() == "COMPLETED")
                {
                    // Workflow category, subcategory and annotation method are fetched only when
                    // completing, because they choose the consolidation path. TOPICID is fetched
                    // too, but nothing in this method reads it.
                    sb.AppendFormat(@"<RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
			                                                            <SELECTLIST>					                                            
                                                                             <EXPRESSION>
					                                                            <FIELDNAME>WORKFLOWCATEGORY</FIELDNAME>
					                                                            <ALIAS>WORKFLOWCATEGORY</ALIAS>
				                                                            </EXPRESSION>  		                                            
                                                                             <EXPRESSION>
					                                                            <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
					                                                            <ALIAS>ANNOTATIONMETHOD</ALIAS>
				                                                            </EXPRESSION>                                                                     
                                                                             <EXPRESSION>
					                                                            <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
					                                                            <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
				                                                            </EXPRESSION>                                                                 
			                                                            </SELECTLIST>
			                                                        </RELATIONSHIP>
                                                                                    <RELATIONSHIP NAME='WORKFLOWPROCESS_MEDIATOPIC'>
			                                                            <SELECTLIST>					                                            
                                                                             <EXPRESSION>
					                                                            <FIELDNAME>TOPICID</FIELDNAME>
					                                                            <ALIAS>TOPICID</ALIAS>
				                                                            </EXPRESSION>                                                            
			                                                            </SELECTLIST>
			                                                        </RELATIONSHIP>");
                }


                // This fragment is the only one with a {0} item, which is filled with
                // WorkflowProcessID. Every fragment passes through AppendFormat, so any literal
                // brace added to one of them must be doubled, or AppendFormat throws a
                // FormatException.
                sb.AppendFormat(@"<RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                            <SELECTLIST>					                                            
                                                            <EXPRESSION>
					                                            <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
					                                            <ALIAS>PACKAGEDEFINITIONID</ALIAS>
				                                            </EXPRESSION>
                                                             <EXPRESSION>
					                                            <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
					                                            <ALIAS>PROCESSDEFINITIONID</ALIAS>
				                                            </EXPRESSION>      
			                                            </SELECTLIST>
			                                        </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STATUS</FIELDNAME>
					                                            <ALIAS>STATUS</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
					                                            <ALIAS>ACTUALSTARTDATE</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTUALENDDATE</FIELDNAME>
					                                            <ALIAS>ACTUALENDDATE</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
                                                        <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>STARTMODE</FIELDNAME>
						                                            <ALIAS>STARTMODE</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
						                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
					                                            </EXPRESSION>                                                                
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
		                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STATUS</FIELDNAME>
					                                            <ALIAS>STATUS</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
					                                            <ALIAS>STARTACTIVITY</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
					                                            <ALIAS>ENDACTIVITY</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>
					                                            <ALIAS>IMPLEMENTATIONTYPE</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>TASKTYPE</FIELDNAME>
					                                            <ALIAS>TASKTYPE</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>STARTMODE</FIELDNAME>
						                                            <ALIAS>STARTMODE</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
						                                            <ALIAS>PACKAGEDEFINITIONID</ALIAS>
					                                            </EXPRESSION>
                                                                 <EXPRESSION>
						                                            <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
						                                            <ALIAS>PROCESSDEFINITIONID</ALIAS>
					                                            </EXPRESSION>
                                                                 <EXPRESSION>
						                                            <FIELDNAME>ACTIVITYDEFINITIONID</FIELDNAME>
						                                            <ALIAS>ACTIVITYDEFINITIONID</ALIAS>
					                                            </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>FINISHMODE</FIELDNAME>
				                                                    <ALIAS>FINISHMODE</ALIAS>
			                                                    </EXPRESSION>
                                                                 <EXPRESSION>
						                                            <FIELDNAME>DURATION</FIELDNAME>
						                                            <ALIAS>DURATION</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
			                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
						                                            <ALIAS>ACTIVITYID</ALIAS>
					                                            </EXPRESSION>
					                                            <EXPRESSION>
						                                            <FIELDNAME>STATUS</FIELDNAME>
						                                            <ALIAS>STATUS</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='ACTIVITY_PERFORMERTYPE'>                                                                
                                                            <SELECTLIST>
						                                        <EXPRESSION>
							                                        <FIELDNAME>PERFORMERTYPEID</FIELDNAME>
							                                        <ALIAS>PERFORMERTYPEID</ALIAS>
						                                        </EXPRESSION>
						                                        <EXPRESSION>
							                                        <FIELDNAME>TYPE</FIELDNAME>
							                                        <ALIAS>TYPE</ALIAS>
						                                        </EXPRESSION>
                                                                <EXPRESSION>
							                                        <FIELDNAME>ISSELECTED</FIELDNAME>
							                                        <ALIAS>ISSELECTED</ALIAS>
						                                        </EXPRESSION>
					                                       </SELECTLIST>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
                                                            <SELECTLIST>
                                                                  <EXPRESSION>
                                                                       <FIELDNAME>RESOURCEREQUESTID</FIELDNAME>
                                                                       <ALIAS>RESOURCEREQUESTID</ALIAS>
                                                                  </EXPRESSION>
                                                                  <EXPRESSION>
                                                                       <FIELDNAME>STATUS</FIELDNAME>
                                                                       <ALIAS>STATUS</ALIAS>
                                                                  </EXPRESSION>                                                                            
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='RESCAT_RESREQUEST'>
				                                                        <SELECTLIST>
					                                                        <EXPRESSION>
						                                                        <FIELDNAME>RESOURCECATID</FIELDNAME>
						                                                        <ALIAS>RESOURCECATID</ALIAS>
					                                                        </EXPRESSION>
				                                                        </SELECTLIST>
                                                                        <RELATIONSHIP NAME='RESOURCECATHEAD'>
                                                                           <SELECTLIST>
                                                                               <EXPRESSION>
                                                                                   <FIELDNAME>USERID</FIELDNAME>
                                                                                    <ALIAS>USERID</ALIAS>
                                                                               </EXPRESSION>
                                                                           </SELECTLIST>
                                                                        </RELATIONSHIP>
                                                                        <RELATIONSHIP NAME='ACTINGRESOURCECATHEAD'>
                                                                           <SELECTLIST>
                                                                               <EXPRESSION>
                                                                                   <FIELDNAME>USERID</FIELDNAME>
                                                                                    <ALIAS>USERID</ALIAS>
                                                                               </EXPRESSION>
                                                                           </SELECTLIST>
                                                                        </RELATIONSHIP>
		                                                      </RELATIONSHIP>
	                                                     </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'>
                                                           <SELECTLIST>
                                                               <EXPRESSION>
			                                                        <FIELDNAME>USERID</FIELDNAME>
                                                                    <ALIAS>USERID</ALIAS>
		                                                        </EXPRESSION>
                                                           </SELECTLIST>
                                                       </RELATIONSHIP>
                                                       <RELATIONSHIP NAME='ACTIVITY_PRIMARYCONTRIBUTOR'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                   <FIELDNAME>USERID</FIELDNAME>
                                                                   <ALIAS>USERID</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                       </RELATIONSHIP>	
                                                       <RELATIONSHIP NAME='ACTIVITY_ALLOCATION'>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>ALLOCATIONID</FIELDNAME>
					                                                <ALIAS>ALLOCATIONID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                            <RELATIONSHIP NAME='RESOURCEDEFALLOCATION' HIERARCHY='BOTTOMUP'>
				                                                <SELECTLIST>
					                                                <EXPRESSION>
						                                                <FIELDNAME>RESOURCEDEFID</FIELDNAME>
						                                                <ALIAS>RESOURCEDEFID</ALIAS>
					                                                </EXPRESSION>
					                                                <EXPRESSION>
						                                                <FIELDNAME>RESDEFNAME</FIELDNAME>
						                                                <ALIAS>RESDEFNAME</ALIAS>
					                                                </EXPRESSION>
				                                                </SELECTLIST>
			                                                </RELATIONSHIP>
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
                                            </SEARCH>", WorkflowProcessID);

                // GetHierarchialData returns null on success and writes the result into szXMLOut.
                // A non-null return is error XML, which becomes the inner error of
                // PROCESS_READ_FAILED below.
                szRetXML = oOm.GetHierarchialData(sb.ToString(), ref szXMLOut);

                // The parse below runs only on a successful search. A non-null return skips to the
                // final else branch, which wraps that return as PROCESS_READ_FAILED and performs
                // no change.
                if (szRetXML == null)
                {

                    // The response is parsed once into a read-only XPathDocument. All later
                    // lookups, including those inside the activity helpers and the recursive
                    // OnHold call's caller, work on this snapshot; the method never reads the
                    // process again after a status update.
                    oSr = new StringReader(szXMLOut);
                    oXPathDoc = new XPathDocument(oSr);
                    oXPathNav = oXPathDoc.CreateNavigator();

                    // An unknown ID yields no WORKFLOWPROCESS node, so oWFNavigator is null and
                    // the next dereference throws. That case is then reported by the catch block
                    // as PROCESS_MODIFICATION_FAILED, not as a read failure.
                    oWFNavigator = oXPathNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                    // Fetch PackageDefId and ProcessDefId
                    // This is required for rendering request
                    /// for consolidating process documents.
                    if (ProcessStatus.ToUpper() == "COMPLETED")
                    {
                        // All three workflow information values are optional. If their nodes are
                        // missing, subcategory and category stay null and the annotation method
                        // stays the empty string.
                        pdNav = oWFNavigator.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY");
                        // Each of the three lookups is independent, so a missing subcategory does
                        // not stop the category or the annotation method from being read. Values
                        // are kept as stored, and the later tests compare them without regard to
                        // case.
                        if (pdNav != null)
                        {
                            szWorkflowSubCategory = pdNav.Value;
                        }
                        // Example: category "ApprovalsJob" with no WORKFLOWSUBCATEGORY node leaves
                        // szWorkflowSubCategory null and szWorkflowCategory "ApprovalsJob". The
                        // completion branch then treats the process as a single-file route.
                        pdNav = oWFNavigator.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWCATEGORY");
                        if (pdNav != null)
                        {
                            szWorkflowCategory = pdNav.Value;
                        }

                        // The annotation method feeds two places: the mode given to IsMediaFile,
                        // and the exact upper-case test that allows media consolidation.
                        pdNav = oWFNavigator.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD");
                        if (pdNav != null)
                        {
                            szAnnotationMethod = pdNav.Value;
                        }
                    }
                    // From here on, pdNav holds the PROCESS_INFORMATION node, not workflow
                    // information. The completion branch tests pdNav before calling
                    // ConsolidateDocument, so this assignment decides whether that call can run.
                    pdNav = null;
                    pdNav = oWFNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");

                    if (pdNav != null)
                    {
                        // When WORKFLOWPROCESSINFO exists, both definition IDs must be present, or
                        // this throws into the catch block. When the node is absent, both IDs stay
                        // null and are passed to the queue calls as null.
                        szPackageId = pdNav.SelectSingleNode("PACKAGEDEFINITIONID").Value;
                        // PROCESSDEFINITIONID is read after PACKAGEDEFINITIONID. If it is missing,
                        // the exception leaves szPackageId set, but the catch block ends the
                        // method before either ID is used.
                        szProcessId = pdNav.SelectSingleNode("PROCESSDEFINITIONID").Value;
                    }

                    // SOLUTIONNAME is required; if it is missing, the call throws.
                    szSolutionName = oWFNavigator.SelectSingleNode("SOLUTIONNAME").Value;

                    // A missing or empty STATUS takes the else branch and fails before any change
                    // is made.
                    oStatusNavigator = oWFNavigator.SelectSingleNode("STATUS");

                    // consolidating process documents - End

                    //Confirming Processs State.
                    if (oStatusNavigator != null && !string.IsNullOrEmpty(oStatusNavigator.Value))
                    {
                        // The stored status is kept in its stored case. Step 2 compares it exactly
                        // with ProcessStatus and then upper-cases it for the outer switch.
                        szProcessCurrentStatus = oStatusNavigator.Value;

                        // szActivityCurrentStatus is still null at this point, so this block
                        // always runs.
                        if (szActivityCurrentStatus == null)
                        {
                            // Only the first SUBFLOWACTIVITY/ACTIVITY node is used. If it has
                            // children, the process counts as a flow activity, which enables the
                            // data transfers and StartNextProcess further down.
                            oSubFlowNavigator = oWFNavigator.SelectSingleNode(@"SUBFLOWACTIVITY/ACTIVITY");
                            // HasChildren separates an activity element with content from an empty
                            // one. Example: an ACTIVITY node holding ACTIVITYID and STATUS makes
                            // the process a flow activity, while an ACTIVITY node with no children
                            // is handled like no subflow at all.
                            if (oSubFlowNavigator != null && oSubFlowNavigator.HasChildren)
                            {
                                // The subflow activity's STATUS is tested only for presence and
                                // non-emptiness. Its value, for example "Active" or "Completed",
                                // is never compared with anything in this method.
                                oPRNavigator = oSubFlowNavigator.SelectSingleNode("STATUS");
                                if (oPRNavigator != null && !string.IsNullOrEmpty(oPRNavigator.Value))
                                {
                                    // The activity status is set to the requested status rather
                                    // than read from the node. The node's STATUS only decides
                                    // whether the equality check after this block passes.
                                    szActivityCurrentStatus = ProcessStatus;
                                }
                                else
                                {
                                    // "None" never equals a real requested status, so the move is
                                    // rejected with PROCESS_READ_FAILED before anything changes.
                                    // Example: requested "Active" with an empty subflow STATUS
                                    // compares "NONE" against "ACTIVE" and fails.
                                    szActivityCurrentStatus = "None"; // When status is not found
                                }
                                // ACTIVITYID must be present on a subflow activity that has
                                // children; if it is missing, this throws.
                                szSubflowActivityId = oSubFlowNavigator.SelectSingleNode("ACTIVITYID").Value;
                                // The flag is set after ACTIVITYID is read. A process counted as a
                                // flow activity therefore always has a subflow activity ID for the
                                // transfers and StartNextProcess.
                                isProcessOfTypeFlowActivty = true;
                            }
                            else
                            {
                                // Without a subflow activity, the equality check that follows
                                // always passes. oSubFlowNavigator is then null or a node without
                                // children and is passed to ModifyProcessState as it is.
                                // szSubflowActivityId stays null and isProcessOfTypeFlowActivty
                                // stays false.
                                szActivityCurrentStatus = ProcessStatus;
                            }
                        }
                    }
                    else
                    {
                        // Nothing has been changed yet, so this return leaves the process
                        // untouched.
                        sdbParameters = new StringDictionary();
                        // This read failure carries only the process ID and a message. szRetXML is
                        // null here because the search succeeded, so the error has no inner XML.
                        sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                        sdbParameters.Add("MOREINFO", "Error while reading Process Current Status.");
                        oEngErr = new ALEngineError();
                        // Every error in this method uses the same call shape: an error code, the
                        // runtime class name, a method name, the parameter dictionary and, last,
                        // the error XML of the step that failed.
                        oEngErr.AppendError("PROCESS_READ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                        // ErrorCollectionXML is read after the single AppendError call, so the
                        // returned string holds exactly that one error together with whatever
                        // inner XML it was given.
                        szRetXML = oEngErr.ErrorCollectionXML;
                        return szRetXML;
                    }

                    //Step 2: Change Process state based on Requested State.
                    if (szActivityCurrentStatus.ToUpper() == ProcessStatus.ToUpper())
                    {
                        // Both the states are equal. Can be moved to next states
                        if (szProcessCurrentStatus != ProcessStatus)
                        {
                            // The inequality test just above compares exactly, but the switches
                            // compare in upper case. Example: current "Active" and requested
                            // "ACTIVE" differ exactly, so the request comes here and fails in the
                            // Active default with "Process already in Active state." A request for
                            // "Active" instead takes the else branch at the end, which only puts
                            // activities on hold.
                            switch (szProcessCurrentStatus.ToUpper())
                            {
                                // Moves out of New handle Draft, Active, Cancelled and Submission
                                // In Progress. Each passes the literal "New" as the third argument
                                // to ModifyProcessState, not szProcessCurrentStatus.
                                case "NEW":
                                    // The requested status is upper-cased for the inner switch, so
                                    // "draft", "Draft" and "DRAFT" all reach the same case.
                                    switch (ProcessStatus.ToUpper())
                                    {
                                        // New to Draft only writes the status. It runs no data
                                        // transfer, cancels nothing and sends no queue message, so
                                        // a successful update returns null through the final
                                        // return.
                                        case "DRAFT":
                                            // update status of Workflow process
                                            // update status of Subflowactivity
                                            szRetXML = ModifyProcessState(WorkflowProcessID, "Draft", "New", oSubFlowNavigator);

                                            // Non-null is the failure test here. An empty string
                                            // from ModifyProcessState would also count as failure,
                                            // unlike the IsNullOrEmpty tests used for queue
                                            // results further down.
                                            if (szRetXML != null)
                                            {
                                                // The parameters record the subflow activity ID,
                                                // which is null for a process that is not a flow
                                                // activity, together with the stored and requested
                                                // status.
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("SUBFLOWACTIVITYID", szSubflowActivityId);
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while modifying process status.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                // The collection built here becomes both the log
                                                // input and the return value, so the log entry and
                                                // the caller see the same error.
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                // Only some failure paths call PrepareErrorXML and
                                                // AppendLog. Paths that return without them leave no
                                                // log entry from this method.
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                // AppendLog receives the XML that PrepareErrorXML
                                                // builds from the process ID, the entity name
                                                // WORKFLOWPROCESS and the error collection. The
                                                // third PrepareErrorXML argument is null on every
                                                // call in this method.
                                                AppendLog(szErrors);

                                                // The process keeps its New status after this
                                                // return, so the same request can be made again.
                                                return szRetXML;
                                            }

                                            // Reached only after a successful status update.
                                            // szRetXML is null here, and the final return passes
                                            // that on.
                                            break;
                                        // New to Active runs the rerouting check, the optional
                                        // data transfer, the status update, the process-queue
                                        // message and the infrastructure-queue message, in that
                                        // order. The transfer, the status update and the
                                        // infrastructure message return early on failure.
                                        case "ACTIVE":
                                            // A flow activity for which IsSubflowMediaProcess is
                                            // true goes to Submission In Progress instead of
                                            // Active. Because ProcessStatus is reassigned, the
                                            // status update, the queue messages and the error
                                            // details below all carry "Submission In Progress".
                                            if (isProcessOfTypeFlowActivty && IsSubflowMediaProcess(WorkflowProcessID.ToString(), szSolutionName))
                                            {
                                                // Example: a flow activity for which
                                                // IsSubflowMediaProcess is true is written as
                                                // Submission In Progress. A later request for Active
                                                // then goes through the Submission In Progress case,
                                                // which performs the data transfer.
                                                ProcessStatus = "Submission In Progress";
                                            }

                                            // No data is transferred on the rerouted move. Those
                                            // processes get their transfer on the later Submission
                                            // In Progress to Active move, which tests only
                                            // TransferData.
                                            if (TransferData && ProcessStatus.ToUpper()!="SUBMISSION IN PROGRESS")
                                            {
                                                // transfering data from WIP -> Current Version
                                                if (isProcessOfTypeFlowActivty)
                                                {
                                                    // For a process that is not a flow activity, no
                                                    // transfer runs and szRetXML is still null from the
                                                    // read, so the check below passes.
                                                    szRetXML = TransferDataOnProcessInitialisation(szSubflowActivityId, ProcessStatus);
                                                }

                                                // The transfer runs before the status update, so a
                                                // failed transfer returns with the process still
                                                // New.
                                                if (szRetXML != null)
                                                {
                                                    // szRetXML can only be non-null here after
                                                    // TransferDataOnProcessInitialisation returned an
                                                    // error, because without a transfer it still holds
                                                    // the null left by the read.
                                                    sdbParameters = new StringDictionary();
                                                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                    sdbParameters.Add("SUBFLOWACTIVITYID", szSubflowActivityId);
                                                    sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                    sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                    // DATA_TRANSFER_FAILED is used for the
                                                    // initialisation transfers in New, Draft and
                                                    // Submission In Progress and for the completion
                                                    // transfer; MOREINFO is what tells them apart.
                                                    sdbParameters.Add("MOREINFO", "Error while transferring data.");
                                                    oEngErr = new ALEngineError();
                                                    oEngErr.AppendError("DATA_TRANSFER_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                    szRetXML = oEngErr.ErrorCollectionXML;

                                                    szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                        "WORKFLOWPROCESS",null, szRetXML);
				                                    // The failure is logged before the error message is
				                                    // queued. The return value of
				                                    // AddErrorMessageToProcessQ is not kept, so a
				                                    // failure to queue that message is not reported to
				                                    // the caller.
				                                    AppendLog(szErrors);
                                                    // The error message is queued with "NEW" as the
                                                    // previous status and the possibly rerouted target
                                                    // status.
                                                    AddErrorMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", "NEW", ProcessStatus.ToUpper(), szPackageId, szProcessId, "", szSolutionName);


                                                    // This return comes before ModifyProcessState, so
                                                    // the stored status is still New and the request can
                                                    // be repeated once the transfer problem is resolved.
                                                    return szRetXML;
                                                }

                                            }

                                            // update status of Workflow process
                                            // update status of Subflowactivity
                                            // New->Active
                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "New", oSubFlowNavigator);
                                            // At this point ProcessStatus is either the requested
                                            // Active or the rerouted "Submission In Progress".
                                            // That value is what gets written, queued and
                                            // reported.
                                            if (szRetXML != null)
                                            {
                                                // A failure here can follow a successful data
                                                // transfer. This method makes no attempt to undo the
                                                // transfer, and the stored status stays New.
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("SUBFLOWACTIVITYID", szSubflowActivityId);
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while updating Process and Parent Activity status.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                                return szRetXML;
                                            }


                                            // A failure here is only logged. The
                                            // infrastructure-queue call overwrites szRetXML, so
                                            // the caller never sees this error when that call
                                            // succeeds.
                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            // IsNullOrEmpty treats an empty queue result as
                                            // success. A failure is logged and kept in szRetXML
                                            // only until the infrastructure-queue call replaces
                                            // it.
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                // Queue errors carry no SUBFLOWACTIVITYID; the
                                                // process ID and the two statuses identify the
                                                // failure.
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                            }

                                            //Add message to Process-Infra Q
                                            szRetXML = AddMessageToProcessInfrastructureQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szSolutionName,
                                                                                            "PROCESS_STATUS_CHANGED",false);
                                            // Here any non-null result, even an empty string,
                                            // counts as failure.
                                            if (szRetXML != null)
                                            {
                                                // Unlike the process-queue failure just above, this
                                                // failure is returned, so the caller learns that the
                                                // status changed but the infrastructure message was
                                                // not queued.
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while adding message to process infrastructure Q.");
                                                oEngErr = new ALEngineError();
                                                // The last argument to
                                                // AddMessageToProcessInfrastructureQ is false on all
                                                // three of its calls in this method, and the event
                                                // name is PROCESS_STATUS_CHANGED on all three.
                                                oEngErr.AppendError("ADD_MSGTO_PINFRAQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                                return szRetXML;
                                            }
											
                                            // szRetXML is null at this break, so the method
                                            // returns null.
                                            break;
                                        // Cancelling from New involves no data transfer, no
                                        // infrastructure message and no start of following
                                        // processes. It runs the status update, activity
                                        // cancellation and process-queue message.
                                        case "CANCELLED":
                                            // update status of Workflow process
                                            // update status of Subflowactivity
                                                // New->Cancel
                                            //---Cancel Activities.
                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "New", oSubFlowNavigator);
                                            // The process status changes before the activities are
                                            // cancelled. If cancelling fails below, this method
                                            // does not undo the status change.
                                            if (szRetXML != null)
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("SUBFLOWACTIVITYID", szSubflowActivityId);
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                // Error parameters match those of New to Draft apart
                                                // from MOREINFO, which names both the process and
                                                // the subflow activity update.
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while updating Process and SubflowActivity status.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);

                                                // The stored status is still New after this return,
                                                // because the activities have not been touched yet.
                                                return szRetXML;
                                            }

                                            // CancellActivities gets the navigator read before
                                            // this call, so it sees the activity statuses as they
                                            // were before the status change.
                                            szRetXML = CancellActivities(oWFNavigator);
                                            if (szRetXML != null)
                                            {
                                                // The activity-cancellation error has no subflow
                                                // activity ID; the process ID locates it.
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while cancelling activities.");
                                                oEngErr = new ALEngineError();
                                                // ACTIVITY_MODIFICATION_FAILED is the code used
                                                // whenever an activity helper fails:
                                                // CancellActivities, CompleteActivies or
                                                // ActivateOnHoldActivities.
                                                oEngErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);

                                                // This return leaves the process status Cancelled
                                                // while the cancellation helper reported an error.
                                                return szRetXML;
                                            }
                                    

                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            // On failure this path logs and breaks instead of
                                            // returning. The error XML still reaches the caller
                                            // through the final return.
                                            if (string.IsNullOrEmpty(szRetXML))
                                                break;
                                            // These parameters are built only when the queue
                                            // result is neither null nor empty, because the
                                            // IsNullOrEmpty test above breaks out first.
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                            sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            szRetXML = oEngErr.ErrorCollectionXML;

                                            szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                "WORKFLOWPROCESS",null, szRetXML);
                                            AppendLog(szErrors);

                                            // szRetXML holds the queue error collection at this
                                            // break, so the caller receives it although the
                                            // process status and activities are already Cancelled.
                                            break;

                                        case "SUBMISSION IN PROGRESS":
                                            // New->Submission In Progress
                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "New", oSubFlowNavigator);
                                            // Unlike the moves into Active, this move sends no
                                            // infrastructure-queue message.
                                            if (szRetXML != null)
                                            {
                                                // This error omits SUBFLOWACTIVITYID, unlike the
                                                // other ModifyProcessState failures in the New
                                                // branch.
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while modifying process status.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);

                                                // Nothing has changed when this returns, since the
                                                // status update is the first step of this move.
                                                return szRetXML;
                                            }

                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            // Example: if the queue call returns "", the break
                                            // passes "" on and the method returns the empty
                                            // string, not null. The same holds for every other
                                            // break taken after an IsNullOrEmpty test.
                                            if (string.IsNullOrEmpty(szRetXML))
                                                break;
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                            sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            // The error is logged and then returned at once, where
                                            // the Cancelled case reaches the same result through a
                                            // break.
                                            szRetXML = oEngErr.ErrorCollectionXML;

                                            szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                "WORKFLOWPROCESS",null, szRetXML);
                                            AppendLog(szErrors);

                                            // This line is reached only after the queue call
                                            // failed, and the status change is already made.
                                            return szRetXML;

                                        // Any target not handled above, such as Completed or
                                        // OnHold, lands here. The message says the process is
                                        // already New whatever was requested.
                                        default:
                                            //Invalid Request
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                            // Rejections in the default cases are returned without
                                            // logging. szRetXML is null here because nothing ran
                                            // after the read, so the error has no inner XML.
                                            sdbParameters.Add("MOREINFO", "Process already in New state.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            szRetXML = oEngErr.ErrorCollectionXML;

                                            // Example: a request for "Completed" or "OnHold" from
                                            // New returns this error, and the stored status stays
                                            // New.
                                            return szRetXML;
                                    }
                                    // Reached only when an inner case ends with break. The inner
                                    // default always returns, so every rejected request leaves the
                                    // method before this point.
                                    break;
                                // Moves out of Draft handle Active, Cancelled and Submission In
                                // Progress. Each passes the literal "Draft" to ModifyProcessState.
                                case "DRAFT":
                                    switch (ProcessStatus.ToUpper())
                                    {
                                        case "ACTIVE":
                                            // update status of Workflow process
                                            // update status of Subflowactivity
                                            // Draft->Active
                                            if (isProcessOfTypeFlowActivty && IsSubflowMediaProcess(WorkflowProcessID.ToString(), szSolutionName))
                                            {
                                                // This is the same rerouting as in the New case:
                                                // ProcessStatus becomes "Submission In Progress" and
                                                // the transfer below is skipped.
                                                ProcessStatus = "Submission In Progress";
                                            }

                                            // This uses the same guard as New. A rerouted process
                                            // skips the transfer, and a process that is not a flow
                                            // activity enters the block but transfers nothing, so
                                            // szRetXML stays null.
                                            if (TransferData && ProcessStatus.ToUpper() != "SUBMISSION IN PROGRESS")
                                            {
                                                if (isProcessOfTypeFlowActivty)
                                                {
                                                    szRetXML = TransferDataOnProcessInitialisation(szSubflowActivityId, ProcessStatus);
                                                }
                                                if (szRetXML != null)
                                                {
                                                    sdbParameters = new StringDictionary();
                                                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                    sdbParameters.Add("SUBFLOWACTIVITYID", szSubflowActivityId);
                                                    sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                    sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                    // The message says "on process initialisation", but
                                                    // the code is the same DATA_TRANSFER_FAILED used by
                                                    // the New branch.
                                                    sdbParameters.Add("MOREINFO", "Error while transfering data on process initialisation.");
                                                    oEngErr = new ALEngineError();
                                                    oEngErr.AppendError("DATA_TRANSFER_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                    szRetXML = oEngErr.ErrorCollectionXML;

                                                    szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                    AppendLog(szErrors);                                                    
                                                
                                                    // Unlike the New branch, this transfer failure
                                                    // queues no error message. Only the status-update
                                                    // failure below calls AddErrorMessageToProcessQ.
                                                    return szRetXML;
                                                }
                                            }

                                            // Draft->Active
                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Draft", oSubFlowNavigator);
                                            if (szRetXML != null)
                                            {
                                                // A failure here can follow a successful transfer.
                                                // The stored status stays Draft, and this method
                                                // does not undo the transfer.
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("SUBFLOWACTIVITYID", szSubflowActivityId);
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while updating WorkflowProcess and Subflow Activity status.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                                // The queued error names the literal "NEW" as the
                                                // previous status, as in the New branch, rather than
                                                // szProcessCurrentStatus. Its return value is not
                                                // kept.
                                                AddErrorMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", "NEW", ProcessStatus.ToUpper(), szPackageId, szProcessId, "", szSolutionName);

                                                return szRetXML;
                                            }

                                            // As in New to Active, a process-queue failure here is
                                            // logged and then replaced in szRetXML by the
                                            // infrastructure-queue result.
                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                            }

                                            //Add message to Process-Infra Q
                                            szRetXML = AddMessageToProcessInfrastructureQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szSolutionName,
                                                "PROCESS_STATUS_CHANGED",false);
                                            // Here an empty infrastructure result counts as
                                            // success, while New to Active treats any non-null
                                            // result, even "", as failure.
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while adding message to process infrastructure Q.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ADD_MSGTO_PINFRAQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                                // The caller receives the infrastructure-queue error
                                                // with the process already Active or Submission In
                                                // Progress.
                                                return szRetXML;
                                            }
											
                                            // szRetXML is null or "" at this break, and the final
                                            // return passes that value to the caller.
                                            break;
                                        // Cancelling from Draft runs the same three steps as
                                        // cancelling from New: status update, activity
                                        // cancellation from the snapshot, and process-queue
                                        // message.
                                        case "CANCELLED":
                                            // update status of Workflow process
                                            // update status of Subflowactivity
                                            // Draft->Cancel
                                            //---Cancel Activities.
                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Draft", oSubFlowNavigator);
                                            if (szRetXML != null)
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("SUBFLOWACTIVITYID", szSubflowActivityId);
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                // Error parameters name the subflow activity, which
                                                // is null when the process is not a flow activity.
                                                sdbParameters.Add("MOREINFO", "Error while updating Workflowprocess and Subflow activity status.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);

                                                return szRetXML;
                                            }

                                            szRetXML = CancellActivities(oWFNavigator);
                                            if (szRetXML != null)
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while cancelling activities.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);

                                                // This return comes after the status write, so the
                                                // process reads Cancelled while the cancellation
                                                // helper reported an error.
                                                return szRetXML;
                                            }

                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            if (string.IsNullOrEmpty(szRetXML))
                                                break;
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                            sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            szRetXML = oEngErr.ErrorCollectionXML;
                                            szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                "WORKFLOWPROCESS",null, szRetXML);
                                            AppendLog(szErrors);
                                            // The logged queue error stays in szRetXML and is
                                            // returned by the final return, with the status
                                            // already Cancelled.
                                            break;

                                        // Draft to Submission In Progress writes the status and
                                        // queues one message. It runs no transfer and sends no
                                        // infrastructure message.
                                        case "SUBMISSION IN PROGRESS":
                                            // Draft->Submission In Progress
                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Draft", oSubFlowNavigator);
                                            if (szRetXML != null)
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("SUBFLOWACTIVITYID", szSubflowActivityId);
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while updating parent activity status.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                // The error wraps the ModifyProcessState result as
                                                // its inner XML, and nothing else has changed.
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                // This path and the queue failure below return
                                                // without writing to the log.
                                                return szRetXML;
                                            }

                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            if (string.IsNullOrEmpty(szRetXML))
                                                break;
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                            sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            // This error is returned without logging, while the
                                            // same queue failure in Draft to Cancelled is logged.
                                            szRetXML = oEngErr.ErrorCollectionXML;

                                            // This line is reached only after a queue failure,
                                            // when the status change has already been made.
                                            return szRetXML;

                                        // Example: a request for "DRAFT" when the stored status is
                                        // "Draft" differs exactly, so it reaches the switch, finds
                                        // no DRAFT case here and lands in this default. A
                                        // "Completed" request from Draft lands here too.
                                        default:
                                            //Invalid Request
                                            //Construct Error messgae.
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                            sdbParameters.Add("MOREINFO", "Process already in Draft state.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            szRetXML = oEngErr.ErrorCollectionXML;

                                            // No step has run, so the returned error has no inner
                                            // XML and the process stays Draft.
                                            return szRetXML;

                                    }
                                    break;
                                // Moves out of Submission In Progress handle Active and Cancelled,
                                // passing the literal "Submission In Progress" to
                                // ModifyProcessState.
                                case "SUBMISSION IN PROGRESS":
                                    switch (ProcessStatus.ToUpper())
                                    {
                                        case "ACTIVE":
                                            // update status of Workflow process
                                            // update status of Subflowactivity
                                            // Submission In Progress -> Active

                                            if (TransferData)
                                            {
                                                // This transfer has no Submission In Progress guard.
                                                // Processes rerouted by the New and Draft cases
                                                // therefore get their data transferred here, if
                                                // TransferData is true.
                                                if (isProcessOfTypeFlowActivty)
                                                {
                                                    szRetXML = TransferDataOnProcessInitialisation(szSubflowActivityId, ProcessStatus);
                                                }
                                                // IsNullOrEmpty is the test here, where New and
                                                // Draft use != null. When no transfer ran, szRetXML
                                                // is null from the read and the check passes.
                                                if (!string.IsNullOrEmpty(szRetXML))
                                                {
                                                    sdbParameters = new StringDictionary();
                                                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                    sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                    sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                    sdbParameters.Add("MOREINFO", "Error while transfering data on process initialisation.");
                                                    oEngErr = new ALEngineError();
                                                    oEngErr.AppendError("DATA_TRANSFER_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                    szRetXML = oEngErr.ErrorCollectionXML;

                                                    szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                        "WORKFLOWPROCESS",null, szRetXML);
                                                    AppendLog(szErrors);

                                                    // This failure returns before the status update, so
                                                    // the process stays Submission In Progress and the
                                                    // move can be requested again.
                                                    return szRetXML;
                                                }
                                            }

                                            // The transfer above runs first, so a failed transfer
                                            // leaves the status as it was.
                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Submission In Progress", oSubFlowNavigator);
                                            // A status-update failure here can follow a successful
                                            // transfer. This method does not undo that transfer.
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                // The subflow activity ID is recorded under
                                                // SUBFLOWACTIVITYID here; the Cancelled case below
                                                // uses a different key.
                                                sdbParameters.Add("SUBFLOWACTIVITYID", szSubflowActivityId);
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while updating Workflowprocess and parent activity status.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);

                                                return szRetXML;
                                            }

                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            // A queue failure is logged and then replaced by the
                                            // infrastructure-queue result, the same as in the
                                            // Draft to Active move.
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                            }

                                            //Add message to Process-Infra Q
                                            szRetXML = AddMessageToProcessInfrastructureQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szSolutionName,
                                                "PROCESS_STATUS_CHANGED",false);
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while adding message to process infrastructure Q.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ADD_MSGTO_PINFRAQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                                // The process is already Active when this error is
                                                // returned.
                                                return szRetXML;
                                            }
											
                                            // szRetXML is null or "" at this break.
                                            break;
                                        // Cancelling from Submission In Progress runs status
                                        // update, activity cancellation and process-queue message,
                                        // and returns every failure at once without logging.
                                        case "CANCELLED":
                                            // update status of Workflow process
                                            // update status of Subflowactivity
                                            // Submission In Progress->Cancel
                                            //---Cancel Activities.
                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Submission In Progress", oSubFlowNavigator);
                                            if (szRetXML != null)
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                // This error names the subflow activity ID under the
                                                // key ACTIVITYID, while the other status-update
                                                // errors use SUBFLOWACTIVITYID.
                                                sdbParameters.Add("ACTIVITYID", szSubflowActivityId);
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while updating WorkflowProcess and parent Activity status.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                // The Cancelled branch of this state returns its
                                                // errors without logging them.
                                                return szRetXML;
                                            }

                                            szRetXML = CancellActivities(oWFNavigator);
                                            // Cancellation failures are tested with IsNullOrEmpty
                                            // here, while New and Draft use != null.
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while cancelling activities.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                return szRetXML;
                                            }

                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            // A queue failure returns at once instead of breaking;
                                            // the caller receives the same error either way, with
                                            // the process already Cancelled.
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                return szRetXML;
                                            }

                                            break;
                                        // Example: a Completed or OnHold request from Submission
                                        // In Progress lands here, unlogged and with no inner XML.
                                        default:
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                            sdbParameters.Add("MOREINFO", "Process already in Submission In Progress state.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            szRetXML = oEngErr.ErrorCollectionXML;

                                            return szRetXML;
                                    }
                                    break;
                                // Moves out of Active handle Cancelled, Completed and OnHold. All
                                // three pass the literal "Active" to ModifyProcessState, and
                                // OnHold may turn into a cancellation.
                                case "ACTIVE":
                                    switch (ProcessStatus.ToUpper())
                                    {
                                        case "CANCELLED":
                                            // update status of Workflow process
                                            // update status of Subflowactivity
                                            // Active->Cancel
                                            //---Cancel Activities.
                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Active", oSubFlowNavigator);
                                            if (szRetXML != null)
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("SUBFLOWACTIVITYID", szSubflowActivityId);
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while updating parent activity status.");
                                                oEngErr = new ALEngineError();
                                                // This error records "ModifyProcessState()" as the
                                                // method name, while the other errors in this method
                                                // record "ChangeProcessState()".
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ModifyProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                // Nothing else has changed yet, since the status
                                                // update is the first step of Active to Cancelled.
                                                AppendLog(szErrors);

                                                return szRetXML;
                                            }

                                            szRetXML = CancellActivities(oWFNavigator);
                                            // Activities are cancelled from the snapshot after the
                                            // status is already Cancelled. A failure returns
                                            // before the queue message and before following
                                            // processes start.
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while cancelling activities.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                                return szRetXML;
                                            }

                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                                oEngErr = new ALEngineError();
                                                // The queue error is logged but not returned while
                                                // the process is a flow activity; StartNextProcess
                                                // then replaces it.
                                                oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                        "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                            }

                                            // Next processes are started even though this process
                                            // was cancelled. This call's result replaces the
                                            // processQ result logged above.
                                            if (isProcessOfTypeFlowActivty)
                                            {
                                                szRetXML = StartNextProcess(szSubflowActivityId);
                                                // A failure to start the following processes returns
                                                // with this process already Cancelled and its
                                                // activities cancelled.
                                                if (!string.IsNullOrEmpty(szRetXML))
                                                {
                                                    sdbParameters = new StringDictionary();
                                                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                    sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                    sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                    sdbParameters.Add("MOREINFO", "Error while starting next processes.");
                                                    oEngErr = new ALEngineError();
                                                    oEngErr.AppendError("PROCESS_INITIATE_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                    szRetXML = oEngErr.ErrorCollectionXML;
                                                    szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                        "WORKFLOWPROCESS",null, szRetXML);
                                                    AppendLog(szErrors);
                                                    // This is the only path out of Active to Cancelled
                                                    // that returns early after the queue message.
                                                    return szRetXML;
                                                }
                                            }
                                            // For a process that is not a flow activity, szRetXML
                                            // still holds the processQ result. A queue failure
                                            // logged above is therefore returned by the final
                                            // return.
                                            break;
                                        // Completion runs the status update, activity completion,
                                        // consolidation chosen by category and subcategory, the
                                        // completion transfer for flow activities, the
                                        // process-queue message and the start of following
                                        // processes. Failures of the status update, activity
                                        // completion, transfer and StartNextProcess return early;
                                        // consolidation and queue failures are logged.
                                        case "COMPLETED":
                                            // update status of Workflow process
                                            // update status of Subflowactivity
                                            // Active->Complete
                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Active", oSubFlowNavigator);
                                            if (szRetXML != null)
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("SUBFLOWACTIVITYID", szSubflowActivityId);
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while updating WorkflowProcess and parent Activity status.");
                                                oEngErr = new ALEngineError();
                                                // A status-update failure returns with the
                                                // activities and documents untouched.
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);

                                                return szRetXML;
                                            }

                                            // Activities are completed after the process status is
                                            // set. A failure here returns with the process status
                                            // already changed.
                                            szRetXML = CompleteActivies(oWFNavigator);
                                            if (szRetXML != null)
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                // CompleteActivies works from the snapshot, so it
                                                // sees the activity statuses from before this
                                                // completion.
                                                sdbParameters.Add("MOREINFO", "Error while completing activities.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);

                                                // The process is already Completed when this error
                                                // is returned, and no consolidation or transfer has
                                                // run.
                                                return szRetXML;
                                            }

                                            // string.Compare with ignoreCase orders null before
                                            // any string, so a null subcategory never matches and
                                            // never throws. Examples: category "ApprovalsJob" with
                                            // no subcategory, or subcategory "route", takes this
                                            // branch. Subcategory "Multi-FileRoute" takes the next
                                            // branch. Category "APPROVALSJOB" with subcategory
                                            // "Other" takes neither.
                                            if ((string.IsNullOrEmpty(szWorkflowSubCategory) && string.Compare(szWorkflowCategory, "APPROVALSJOB", true) == 0) || string.Compare(szWorkflowSubCategory, "Route", true) == 0)
                                            {
                                                // The process file is present only because the
                                                // COMPLETED search asked for PROCESSFILE with
                                                // FileRequired. Without a file, no consolidation
                                                // runs in this branch.
                                                subFileNav = oWFNavigator.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='PROCESSFILE']");
                                                if (subFileNav != null)
                                                {
                                                    // NAME must exist under the file node; if it is
                                                    // missing, this throws.
                                                    szFileName = subFileNav.SelectSingleNode("NAME").Value;
                                                    // Without an annotation method in the workflow
                                                    // information the "Manual" default is kept.
                                                    if (!string.IsNullOrEmpty(szAnnotationMethod))
                                                        szAnnotationMode = szAnnotationMethod;
                                                    // IsMediaFile fills szMediaType by reference. If it
                                                    // sets nothing, szMediaType stays null and the media
                                                    // branch is skipped.
                                                    bStatus = ALCommon.IsMediaFile(TenantName, szFileName, szAnnotationMode, ref szMediaType);

                                                    // Video files, and annotation methods other than the
                                                    // one tested here (in any case), fall through to
                                                    // document consolidation.
                                                    if (bStatus && szMediaType != null && szMediaType.ToUpper() != "VIDEO" && szAnnotationMethod.ToUpper() == "WELBEZA PROPRIETARY")
                                                    {
                                                        // Consolidated file for media
                                                        szRetXML = CreateMediaConsolidatedDocument(WorkflowProcessID.ToString(), oWFNavigator, subFileNav, szSolutionName, szMediaType, false);
                                                        // Consolidation errors are logged, not returned, and
                                                        // completion carries on.
                                                        if (szRetXML != null)
                                                        {
                                                            // MEDIATYPE is added only here. szMediaType cannot
                                                            // be null in this block, because the media test
                                                            // required a non-null type.
                                                            sdbParameters = new StringDictionary();
                                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                            sdbParameters.Add("MEDIATYPE", szMediaType);
                                                            sdbParameters.Add("MOREINFO", "Error while creating consolidated file for media.");
                                                            oEngErr = new ALEngineError();
                                                            oEngErr.AppendError("PROCESS_CONSOLIDATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                            // The consolidation error is logged and kept in
                                                            // szRetXML only until the completion transfer or the
                                                            // queue call replaces it.
                                                            szRetXML = oEngErr.ErrorCollectionXML;
                                                            szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                                "WORKFLOWPROCESS",null, szRetXML);
                                                            AppendLog(szErrors);
                                                        }
                                                    }
                                                    else if (pdNav != null)
                                                    {
                                                        // This runs only when the PROCESS_INFORMATION node
                                                        // was found, because pdNav was reassigned to that
                                                        // node after the workflow information was read.
                                                        szRetXML = ConsolidateDocument(WorkflowProcessID.ToString());
                                                        // ConsolidateDocument receives only the process ID.
                                                        // The definition IDs read from PROCESS_INFORMATION
                                                        // are not passed; the node only has to exist.
                                                        if (!string.IsNullOrEmpty(szRetXML))
                                                        {
                                                            sdbParameters = new StringDictionary();
                                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                            sdbParameters.Add("MOREINFO", "Error while consolidating documents.");
                                                            oEngErr = new ALEngineError();
                                                            oEngErr.AppendError("PROCESS_CONSOLIDATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                            // As with media, this consolidation error is logged,
                                                            // and completion continues with the transfer.
                                                            szRetXML = oEngErr.ErrorCollectionXML;
                                                            szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                                "WORKFLOWPROCESS",null, szRetXML);
                                                            AppendLog(szErrors);
                                                        }
                                                    }
                                                }
                                            }
                                            
                                            else if (!string.IsNullOrEmpty(szWorkflowSubCategory) && string.Compare(szWorkflowSubCategory, "Multi-FileRoute", true) == 0)
                                            {
                                                // This runs for subcategory "Multi-FileRoute" in any
                                                // case, and it needs no process file.
                                                szRetXML = ConsolidateDocument_MultiFile(WorkflowProcessID.ToString(), null);
                                                if (!string.IsNullOrEmpty(szRetXML))
                                                {
                                                    sdbParameters = new StringDictionary();
                                                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                    sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                    sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                    sdbParameters.Add("MOREINFO", "Error while consolidating documents for multifile approval.");
                                                    oEngErr = new ALEngineError();
                                                    // MULTIFILE_PROCESS_CONSOLIDATION_FAILED is used
                                                    // only for multi-file consolidation; single-file
                                                    // failures use PROCESS_CONSOLIDATION_FAILED.
                                                    oEngErr.AppendError("MULTIFILE_PROCESS_CONSOLIDATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                    szRetXML = oEngErr.ErrorCollectionXML;
                                                    szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                        "WORKFLOWPROCESS",null, szRetXML);
                                                    AppendLog(szErrors);
                                                }

                                                // This runs whether or not the consolidation above
                                                // failed. Its result replaces that consolidation
                                                // result in szRetXML.
                                                szRetXML = UpdateFilesForMFApprovals(WorkflowProcessID.ToString());
                                                // A failure here is logged and its error XML stays
                                                // in szRetXML. For a process that is not a flow
                                                // activity, the queue call below replaces it.
                                                if (!string.IsNullOrEmpty(szRetXML))
                                                {
                                                    sdbParameters = new StringDictionary();
                                                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                    sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                    sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                    sdbParameters.Add("MOREINFO", "Error while updating files for multifile approval.");
                                                    oEngErr = new ALEngineError();
                                                    oEngErr.AppendError("PROCESS_UPDATEFILES_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                    szRetXML = oEngErr.ErrorCollectionXML;
                                                    szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                        "WORKFLOWPROCESS",null, szRetXML);
                                                    AppendLog(szErrors);
                                                }
                                            }

                                            // The completion transfer runs for every flow
                                            // activity, whatever TransferData says.
                                            if (isProcessOfTypeFlowActivty)
                                            {
                                                szRetXML = TransferDataOnProcessCompletion(WorkflowProcessID.ToString(), szSubflowActivityId);
                                            }

                                            // Only the completion transfer of a flow activity is
                                            // checked here; consolidation errors were logged above.
                                            if (isProcessOfTypeFlowActivty && szRetXML != null)
                                            {
                                                // This return comes after the status, the activities
                                                // and any consolidation are done, and before the
                                                // queue message and the following processes.
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while transfering data on process completion.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("DATA_TRANSFER_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                                return szRetXML;
                                            }

                                            // A queue failure here is only logged. For flow
                                            // activities, StartNextProcess overwrites it below.
                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            // For a process that is not a flow activity, the queue
                                            // result replaces whatever consolidation left in
                                            // szRetXML. Such a process therefore returns null
                                            // after completion unless this queue call failed.
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);
                                            }

                                            // Next processes start only after the completion
                                            // transfer and the queue message.
                                            if (isProcessOfTypeFlowActivty)
                                            {
                                                szRetXML = StartNextProcess(szSubflowActivityId);
                                                // A failure to start the following processes is
                                                // returned with this process already Completed and
                                                // its data transferred.
                                                if (!string.IsNullOrEmpty(szRetXML))
                                                {
                                                    sdbParameters = new StringDictionary();
                                                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                    sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                    sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                    sdbParameters.Add("MOREINFO", "Error while starting next processes.");
                                                    oEngErr = new ALEngineError();
                                                    oEngErr.AppendError("PROCESS_INITIATE_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                    szRetXML = oEngErr.ErrorCollectionXML;
                                                    szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                        "WORKFLOWPROCESS",null, szRetXML);
                                                    AppendLog(szErrors);
                                                    return szRetXML;
                                                }
                                                
                                            }
                                            
                                            
                                            // For flow activities szRetXML is null or "" here; for
                                            // other processes it holds the queue result.
                                            break;
                                        case "ONHOLD":
                                            // Put Process on Hold.
                                            //---Modify Activities.
                                            XPathNodeIterator oANodeIterator;
                                            // If any Active or New activity has a selected
                                            // performer type of 'ResourceCategory' (ISSELECTED
                                            // '1'), the process is not put on hold; it is
                                            // cancelled through the call below. This XPath relies
                                            // on STATUS, ISSELECTED and TYPE being fetched by the
                                            // search above.
                                            oANodeIterator = oWFNavigator.Select("PROCESS_ACTIVITY/ACTIVITY[STATUS/text() = 'Active' or STATUS/text() = 'New']/ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text() = '1' and TYPE/text() = 'ResourceCategory' ]");

                                            if (oANodeIterator.Count > 0)
                                            {
                                                // This is a recursive call. It reads the process
                                                // again, finds it still Active and runs the
                                                // Active-to-Cancelled path, which includes
                                                // StartNextProcess for flow activities. That path
                                                // returns null on success, so the caller sees
                                                // success even though the process ended Cancelled
                                                // rather than OnHold.
                                                szRetXML = ChangeProcessState(WorkflowProcessID, "Cancelled", true, false);
                                                // The nested call returns its own error collection,
                                                // which becomes the inner XML here. A failed
                                                // redirect therefore reaches the caller as a
                                                // PROCESS_MODIFICATION_FAILED wrapping another
                                                // PROCESS_MODIFICATION_FAILED.
                                                if (szRetXML != null)
                                                {
                                                    sdbParameters = new StringDictionary();
                                                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                    sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                    sdbParameters.Add("NEW_STATUS", "Cancelled");
                                                    // NEW_STATUS is fixed to "Cancelled" because the
                                                    // nested call targeted that status, not the OnHold
                                                    // that was requested.
                                                    sdbParameters.Add("MOREINFO", "Error while modifying process status. Moving the Task from New Status to Cancel through Onhold");
                                                    oEngErr = new ALEngineError();
                                                    oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                    szRetXML = oEngErr.ErrorCollectionXML;
                                                }
                                                // An error from the nested call is wrapped but not
                                                // logged here. It reaches the caller through the
                                                // final return after this break.
                                                break;
                                            }

                                            // When no activity needs holding, szRetXML is still
                                            // null from the read, and the process goes straight to
                                            // OnHold.
                                            isSub = CheckActivieActivities(oWFNavigator);

                                            // When CheckActivieActivities returns false, no
                                            // activity is touched and szRetXML stays null, so the
                                            // status update below still runs.
                                            if (isSub == true)
                                            {
                                                szRetXML = OnHoldActivities(oWFNavigator);
                                            }

                                            // szRetXML is non-null only when OnHoldActivities
                                            // failed. In that case the process status is left as
                                            // it was and the error below is returned.
                                            if (szRetXML == null)
                                            {
                                                // This is the only move into OnHold. The stored
                                                // status must be Active, and the literal "Active" is
                                                // passed as the previous status.
                                                szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Active", oSubFlowNavigator);
                                                if (szRetXML != null)
                                                {
                                                    sdbParameters = new StringDictionary();
                                                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                    sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                    sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                    sdbParameters.Add("MOREINFO", "Error while modifying process status.");
                                                    oEngErr = new ALEngineError();
                                                    oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                    szRetXML = oEngErr.ErrorCollectionXML;
                                                    // This failure is returned without logging.
                                                    // Activities that OnHoldActivities put on hold just
                                                    // before are not restored here.
                                                    return szRetXML;
                                                }

                                                szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                                if (string.IsNullOrEmpty(szRetXML))
                                                    break;
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                // A queue failure returns without logging, after the
                                                // process is already OnHold.
                                                return szRetXML;
                                            }
                                            // Activities that OnHoldActivities changed before
                                            // failing are not restored in this method.
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                            sdbParameters.Add("MOREINFO", "Error while puting Active activities to OnHold.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            // szRetXML here is the OnHoldActivities error, which
                                            // becomes the inner XML of this one.
                                            szRetXML = oEngErr.ErrorCollectionXML;
                                            return szRetXML;

                                        // Example: a request for New, Draft or Submission In
                                        // Progress from Active lands here, unlogged and with no
                                        // inner XML.
                                        default:
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                            sdbParameters.Add("MOREINFO", "Process already in Active state.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            szRetXML = oEngErr.ErrorCollectionXML;

                                            return szRetXML;

                                    }
                                    break;
                                // Moves out of OnHold handle Active and Cancelled, passing the
                                // literal "OnHold" to ModifyProcessState. Neither runs a data
                                // transfer or sends an infrastructure message.
                                case "ONHOLD":
                                    switch (ProcessStatus.ToUpper())
                                    {
                                        case "ACTIVE":
                                            // Resume Process from Hold.
                                            //---Modify Activities.

                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "OnHold", oSubFlowNavigator);
                                            // The process status changes before the activities are
                                            // reactivated. A reactivation failure returns with the
                                            // process already Active.
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while modifying WorkflowProcess and Parent Activity status.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);

                                                return szRetXML;
                                            }

                                            // This uses the navigator read before the status
                                            // change, so activity statuses are as they were before
                                            // this call.
                                            szRetXML = ActivateOnHoldActivities(oWFNavigator);
                                            if (szRetXML != null)
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while activating OnHold activities.");
                                                oEngErr = new ALEngineError();
                                                // The activity reactivation failure is logged and
                                                // returned. Its inner XML is the
                                                // ActivateOnHoldActivities result.
                                                oEngErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;
                                                szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                                AppendLog(szErrors);

                                                return szRetXML;
                                            }

                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            if (string.IsNullOrEmpty(szRetXML))
                                                break;
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                            sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            szRetXML = oEngErr.ErrorCollectionXML;
                                            szErrors = PrepareErrorXML(WorkflowProcessID.ToString(),
                                                    "WORKFLOWPROCESS",null, szRetXML);
                                            // Unlike the Cancelled case below, this logs the queue
                                            // failure and breaks; the caller receives the same
                                            // error XML either way.
                                            AppendLog(szErrors);
                                            // A queue failure logged above is returned through the
                                            // final return.
                                            break;
                                        // Cancelling from OnHold changes the status, cancels
                                        // activities from the snapshot and queues the message. It
                                        // does not start following processes, unlike Active to
                                        // Cancelled.
                                        case "CANCELLED":
                                            // Espeonse to user was to move the task from Onhold to Cancel.

                                            szRetXML = ModifyProcessState(WorkflowProcessID, ProcessStatus, "OnHold", oSubFlowNavigator);
                                            // The Cancelled branch of this state returns its
                                            // errors without logging them.
                                            if (!string.IsNullOrEmpty(szRetXML))
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while modifying WorkflowProcess and parent Activity status.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                return szRetXML;
                                            }

                                            szRetXML = CancellActivities(oWFNavigator);
                                            if (szRetXML != null)
                                            {
                                                sdbParameters = new StringDictionary();
                                                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                                sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                                sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                                sdbParameters.Add("MOREINFO", "Error while cancelling activities from process.");
                                                oEngErr = new ALEngineError();
                                                oEngErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                                szRetXML = oEngErr.ErrorCollectionXML;

                                                // The process status is already Cancelled when this
                                                // unlogged error is returned.
                                                return szRetXML;
                                            }

                                            szRetXML = AddMessageToProcessQ(WorkflowProcessID.ToString(), "WORKFLOWPROCESS", szProcessCurrentStatus, ProcessStatus, szPackageId, szProcessId, string.Empty, szSolutionName);
                                            if (string.IsNullOrEmpty(szRetXML))
                                                break;
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                                            sdbParameters.Add("MOREINFO", "Error while adding message to processQ.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("ADD_MSGTO_PROCESSQ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            szRetXML = oEngErr.ErrorCollectionXML;

                                            // This line is reached only after a queue failure.
                                            return szRetXML;
                                        default:
                                            sdbParameters = new StringDictionary();
                                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                            // The reported new status is always "OnHold", whatever
                                            // was requested.
                                            sdbParameters.Add("NEW_STATUS", "OnHold");
                                            // Example: a request for Completed from OnHold reports
                                            // NEW_STATUS "OnHold", not "Completed".
                                            sdbParameters.Add("MOREINFO", "Process already in OnHold state.");
                                            oEngErr = new ALEngineError();
                                            oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                            szRetXML = oEngErr.ErrorCollectionXML;

                                            return szRetXML;
                                    }
                                    break;
                                // Cancelled and Completed accept no move. Every request is
                                // rejected, with the current final state given as NEW_STATUS.
                                case "CANCELLED":
                                    sdbParameters = new StringDictionary();
                                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                    sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                    sdbParameters.Add("NEW_STATUS", "Cancelled");
                                    // szRetXML is null here, so the rejection carries no inner XML
                                    // and writes no log.
                                    sdbParameters.Add("MOREINFO", "Process already in Cancelled state.");
                                    oEngErr = new ALEngineError();
                                    oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                    szRetXML = oEngErr.ErrorCollectionXML;

                                    return szRetXML;
                                case "COMPLETED":
                                    sdbParameters = new StringDictionary();
                                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                                    sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                                    sdbParameters.Add("NEW_STATUS", "Completed");
                                    // Completed processes are rejected the same way as Cancelled
                                    // ones, with the final state reported as the new status.
                                    sdbParameters.Add("MOREINFO", "Process already in Completed state.");
                                    oEngErr = new ALEngineError();
                                    oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                                    szRetXML = oEngErr.ErrorCollectionXML;

                                    return szRetXML;

                                // For a current status not listed above, nothing changes and the
                                // method returns null.
                                default:
                                    break;
                            }

                        }
                        else
                        {
                            // Here the requested status equals the current one exactly. No status
                            // is written. Any activities that CheckActivieActivities reports are
                            // put on hold, and null is returned unless OnHoldActivities fails.
                            isSub = CheckActivieActivities(oWFNavigator);

                            // Running OnHoldActivities only when isSub is true means that a
                            // same-status request with no qualifying activities changes nothing
                            // and returns null.
                            if (isSub == true)
                            {
                                szRetXML = OnHoldActivities(oWFNavigator);
                            }

                            // szRetXML is still null from the read unless OnHoldActivities
                            // returned an error.
                            if (szRetXML == null)
                                return szRetXML;
                            
                            // The error has an empty MOREINFO; the OnHoldActivities error inside
                            // it is the only detail.
                            sdbParameters = new StringDictionary();
                            sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                            sdbParameters.Add("PREVIOUS_STATUS", szProcessCurrentStatus);
                            sdbParameters.Add("NEW_STATUS", ProcessStatus);
                            sdbParameters.Add("MOREINFO", "");
                            oEngErr = new ALEngineError();
                            oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                            szRetXML = oEngErr.ErrorCollectionXML;

                            return szRetXML; 
                        }
                    }
                    else
                    {
                        // States are different, receiving state failed.
                        //--Construct Error
                        sdbParameters = new StringDictionary();
                        // This error records only the process ID, not the two statuses that
                        // disagreed, and it is not logged.
                        sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());       
                        sdbParameters.Add("MOREINFO", "Reffering Activity State is different than new Process State.");
                        oEngErr = new ALEngineError();
                        oEngErr.AppendError("PROCESS_READ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                        szRetXML = oEngErr.ErrorCollectionXML;

                        return szRetXML;
                    }

                }
                else
                {
                    // szRetXML here is the error XML returned by GetHierarchialData.
                    sdbParameters = new StringDictionary();
                    // Both read failures use PROCESS_READ_FAILED and differ only in MOREINFO and
                    // inner XML. Here the inner XML is the search error, and there it is null.
                    sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                    sdbParameters.Add("MOREINFO", "Error while getting process details.");
                    oEngErr = new ALEngineError();
                    oEngErr.AppendError("PROCESS_READ_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, null, szRetXML);
                    szRetXML = oEngErr.ErrorCollectionXML;

                    return szRetXML;
                }

                // This is reached after a break. szRetXML is null when the last checked step
                // succeeded; otherwise it is error XML from a step that was only logged, so those
                // failures still reach the caller.
                return szRetXML;
            }
            catch (Exception eObj)
            {
                // ProcessStatus holds whatever it was when the exception occurred. After a reroute
                // it already reads "Submission In Progress", not the requested status.
                sdbParameters = new StringDictionary();
                sdbParameters.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                // A null ProcessStatus is stored as a null value. StringDictionary accepts null
                // values; only its keys must be non-null.
                sdbParameters.Add("PROCESSSTATUS", ProcessStatus);
                sdbParameters.Add("MOREINFO", "Exception while changing Process status.");
                oEngErr = new ALEngineError();
                // The exception object is attached to the error, and no inner XML is passed.
                oEngErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeProcessState()", null, sdbParameters, eObj, null);
                // The exception is attached to the error object, and the collection is serialized
                // before it is traced, so the trace and the returned XML are the same string.
                szRetXML = oEngErr.ErrorCollectionXML;

                // Only this catch path writes through ExceptionTracing. Other failures use
                // AppendLog or write nothing.
                Diagnostic.ExceptionTracing.LogError(TenantName, szRetXML);

                // The error is returned, not rethrown, so no exception escapes this method.
                return szRetXML;
            }
        }
    }
}
