/*
 * Looks up a set of activities through the search configuration service and turns each hit into a
 * flat ACTIVITY element for the resource allocation client. GetWorkBenchActivities builds one
 * hierarchical search request that pulls each activity with its primary contributor, its resource
 * request, its PROCESS_ACTIVITY process, the DELIVERABLE_TASK level above that with a
 * DELIVERABLEMANAGER user, and the PROJECT_DELIVERABLE level above that with PROJECTMANAGER and
 * ACTINGPROJECTMANAGER users. When the search returns null, the XML it writes into the message
 * argument is walked one activity at a time. The owning process of each activity goes to
 * PrepareWorkflowProcessActivityNode, which shares a hashtable and the activity document with this
 * method. Each activity then gets ID and name paths and is appended to the activity list at most
 * once, while a second document records its primary contributor; GetOptionalUserName supplies
 * manager names that may be absent.
 */
namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
    #region Import NameSpace

    using System;
    using System.Collections;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    using System.Xml.Linq;

    using FluorineFx;

    using ALCommon = Welbeza.ALCommon;
    using ALSolutionCommon = Welbeza.Solutions.ALSolutionCommon;
    using SearchConfiguration = Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration;

        
    #endregion Import NameSpace

    /// <summary>
    /// Provides Instances of Server-side methods for performing the client-side's 
    /// Resource Allocation requests.
    /// </summary>
    /// <remarks>
    /// Namespace : Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement<br/>
    /// Class     : ResourceAllocation_WBRemoteService<br/>
    /// </remarks>
    public partial class ResourceAllocation_WBRemoteService
    {
        #region Private Methods

        /// <summary>
        /// The ID list is XML-escaped and placed as-is inside the parentheses of an IN filter, so
        /// "101,102" becomes "(101,102)". Both documents are passed by ref but are only appended to
        /// through Root, never replaced, so the caller must supply documents that already have a
        /// root element. The return value is the search output itself. When it is non-null, nothing
        /// is parsed and neither document changes. When it is null, the results are parsed from the
        /// message and null is returned.
        /// </summary>
        private string GetWorkBenchActivities(string ActivityIDList, ref XDocument xDoc_ActivityList, ref XDocument xDoc_ActivityPrimaryContributorList)
        {
            // The search service is built from the same session, user, tenant and language values
            // that are written into the SESSIONINFO element of the request.
            SearchConfiguration objSearchConfiguration;
            StringBuilder sbSearchXML;
            string strSearchOutput;
            // Starts as null and is filled by the search call through ref. On the null-output path
            // its text is parsed as the result XML.
            string strMessage = null;
            XPathDocument xPathDoc;
            XPathNavigator xPathNavigator;
            XPathNodeIterator xPathNodeIterator;

            // Tracks activity IDs already written to xDoc_ActivityList. It is passed by ref to
            // PrepareWorkflowProcessActivityNode, so entries that method adds also count here.
            System.Collections.Hashtable htblActivities;


            // The request is assembled in order: the target ACTIVITY entity, the flags, the
            // session info, then the TARGETENTITY block with its filter, select lists and nested
            // relationships.
            sbSearchXML = new System.Text.StringBuilder();
            sbSearchXML.Append("<SEARCH>");
            sbSearchXML.Append("<TARGETOBJECT>ACTIVITY</TARGETOBJECT>");
            sbSearchXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");

            sbSearchXML.Append("<SEARCHALLFACETS>False</SEARCHALLFACETS>");
            sbSearchXML.Append("<AUTHORIZATIONREQUIRED>True</AUTHORIZATIONREQUIRED>");

            // Session values are written unescaped into single-quoted attributes, so they must not
            // contain quotes or markup for the request to stay well-formed XML.
            sbSearchXML.AppendFormat("<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>", this.SessionID, this.UserID, this.TenantName, this.Language);

            sbSearchXML.Append("<TARGETENTITY>");

            // Argument 0 is the only placeholder in this literal. Because AppendFormat treats
            // braces as format items, any literal brace added to the XML would have to be doubled.
            // The nesting of RELATIONSHIP elements here decides the element paths read later,
            // where each relationship shows up as NAME/WORKFLOWPROCESS or NAME/USER. If a
            // relationship is moved or renamed, the XPath strings in the loop below must change
            // with it.
            sbSearchXML.AppendFormat(@"   <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                    </FILTER>                                                                                                                                                                                                        
                                                </FILTERLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                        <ALIAS>ACTIVITYID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ACTIVITYNAME</FIELDNAME>
                                                        <ALIAS>ACTIVITYNAME</ALIAS>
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
                                                        <FIELDNAME>STATUS</FIELDNAME>
                                                        <ALIAS>STATUS</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>INSTRUCTIONS</FIELDNAME>
                                                        <ALIAS>INSTRUCTIONS</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
                                                        <ALIAS>SEQUENCENUMBER</ALIAS>
                                                    </EXPRESSION>                                                
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='ACTIVITY_PRIMARYCONTRIBUTOR'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>USERID</FIELDNAME>
                                                            <ALIAS>USERID</ALIAS>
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
                                                            <FIELDNAME>ALLOCATION</FIELDNAME>
                                                            <ALIAS>ALLOCATION</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                          <FIELDNAME>ALLOCATIONCOMMENTS</FIELDNAME>
                                                          <ALIAS>ALLOCATIONCOMMENTS</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>COMMENTS</FIELDNAME>
                                                            <ALIAS>COMMENTS</ALIAS>
                                                        </EXPRESSION> 
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                        <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                                </EXPRESSION> 
                                                                <EXPRESSION>
                                                                    <FIELDNAME>WORKFLOWPROCESSUNIQUEID</FIELDNAME>
                                                                    <ALIAS>WORKFLOWPROCESSUNIQUEID</ALIAS>
                                                                </EXPRESSION> 
                                                                <EXPRESSION>
                                                                    <FIELDNAME>PROCESSNAME</FIELDNAME>
                                                                    <ALIAS>PROCESSNAME</ALIAS>
                                                                </EXPRESSION> 
                                                                <EXPRESSION>
                                                                    <FIELDNAME>STATUS</FIELDNAME>
                                                                    <ALIAS>STATUS</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>STARTDATE</FIELDNAME>
                                                                    <ALIAS>STARTDATE</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>DUEDATE</FIELDNAME>
                                                                    <ALIAS>DUEDATE</ALIAS>
                                                                </EXPRESSION>                                                      
                                                            </SELECTLIST>    
                                                        <RELATIONSHIP NAME='DELIVERABLE_TASK' HIERARCHY='BOTTOMUP'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                                </EXPRESSION> 
                                                                <EXPRESSION>
                                                                    <FIELDNAME>WORKFLOWPROCESSUNIQUEID</FIELDNAME>
                                                                    <ALIAS>WORKFLOWPROCESSUNIQUEID</ALIAS>
                                                                </EXPRESSION> 
                                                                <EXPRESSION>
                                                                    <FIELDNAME>PROCESSNAME</FIELDNAME>
                                                                    <ALIAS>PROCESSNAME</ALIAS>
                                                                </EXPRESSION> 
                                                                <EXPRESSION>
                                                                    <FIELDNAME>STATUS</FIELDNAME>
                                                                    <ALIAS>STATUS</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>STARTDATE</FIELDNAME>
                                                                    <ALIAS>STARTDATE</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>DUEDATE</FIELDNAME>
                                                                    <ALIAS>DUEDATE</ALIAS>
                                                                </EXPRESSION>                                                      
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='DELIVERABLEMANAGER'>
                                                                 <SELECTLIST>
	                                				                <EXPRESSION>
			                                                            <FIELDNAME>USERID</FIELDNAME>
			                                                            <ALIAS>USERID</ALIAS>
		                                                            </EXPRESSION>
		                                                            <EXPRESSION>
			                                                            <FIELDNAME>FIRSTNAME</FIELDNAME>
			                                                            <ALIAS>FIRSTNAME</ALIAS>
		                                                            </EXPRESSION>
                                                                    <EXPRESSION>
											                            <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
											                            <ALIAS>MIDDLEINITIAL</ALIAS>
										                            </EXPRESSION>
		                                                            <EXPRESSION>
			                                                            <FIELDNAME>LASTNAME</FIELDNAME>
			                                                            <ALIAS>LASTNAME</ALIAS>
		                                                            </EXPRESSION>
		                                                            <EXPRESSION>
			                                                            <FIELDNAME>LOGINNAME</FIELDNAME>
			                                                            <ALIAS>LOGINNAME</ALIAS>
		                                                            </EXPRESSION>
                                                                    <EXPRESSION>
											                            <FIELDNAME>EMAILID</FIELDNAME>
											                            <ALIAS>EMAILID</ALIAS>
										                            </EXPRESSION>
                                                                    <EXPRESSION>
											                            <FIELDNAME>STATUS</FIELDNAME>
											                            <ALIAS>STATUS</ALIAS>
										                            </EXPRESSION>
                                                                </SELECTLIST>
                                                            </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='PROJECT_DELIVERABLE' HIERARCHY='BOTTOMUP'>
                                                                <SELECTLIST>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                                    </EXPRESSION> 
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>WORKFLOWPROCESSUNIQUEID</FIELDNAME>
                                                                        <ALIAS>WORKFLOWPROCESSUNIQUEID</ALIAS>
                                                                    </EXPRESSION> 
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
                                                                        <ALIAS>PROCESSNAME</ALIAS>
                                                                    </EXPRESSION> 
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>STATUS</FIELDNAME>
                                                                        <ALIAS>STATUS</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>STARTDATE</FIELDNAME>
                                                                        <ALIAS>STARTDATE</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
                                                                        <FIELDNAME>DUEDATE</FIELDNAME>
                                                                        <ALIAS>DUEDATE</ALIAS>
                                                                    </EXPRESSION>                                                      
                                                                </SELECTLIST>
                                                                <RELATIONSHIP NAME='PROJECTMANAGER'>
                                                                     <SELECTLIST>
	                                				                    <EXPRESSION>
			                                                                <FIELDNAME>USERID</FIELDNAME>
			                                                                <ALIAS>USERID</ALIAS>
		                                                                </EXPRESSION>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>FIRSTNAME</FIELDNAME>
			                                                                <ALIAS>FIRSTNAME</ALIAS>
		                                                                </EXPRESSION>
                                                                        <EXPRESSION>
											                                <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
											                                <ALIAS>MIDDLEINITIAL</ALIAS>
										                                </EXPRESSION>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>LASTNAME</FIELDNAME>
			                                                                <ALIAS>LASTNAME</ALIAS>
		                                                                </EXPRESSION>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>LOGINNAME</FIELDNAME>
			                                                                <ALIAS>LOGINNAME</ALIAS>
		                                                                </EXPRESSION>
                                                                        <EXPRESSION>
											                                <FIELDNAME>EMAILID</FIELDNAME>
											                                <ALIAS>EMAILID</ALIAS>
										                                </EXPRESSION>
                                                                        <EXPRESSION>
											                                <FIELDNAME>STATUS</FIELDNAME>
											                                <ALIAS>STATUS</ALIAS>
										                                </EXPRESSION>
                                                                    </SELECTLIST>
                                                                </RELATIONSHIP>
                                                                <RELATIONSHIP NAME='ACTINGPROJECTMANAGER'>
                                                                      <SELECTLIST>
	                                				                    <EXPRESSION>
			                                                                <FIELDNAME>USERID</FIELDNAME>
			                                                                <ALIAS>USERID</ALIAS>
		                                                                </EXPRESSION>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>FIRSTNAME</FIELDNAME>
			                                                                <ALIAS>FIRSTNAME</ALIAS>
		                                                                </EXPRESSION>
                                                                        <EXPRESSION>
											                                <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
											                                <ALIAS>MIDDLEINITIAL</ALIAS>
										                                </EXPRESSION>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>LASTNAME</FIELDNAME>
			                                                                <ALIAS>LASTNAME</ALIAS>
		                                                                </EXPRESSION>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>LOGINNAME</FIELDNAME>
			                                                                <ALIAS>LOGINNAME</ALIAS>
		                                                                </EXPRESSION>
                                                                        <EXPRESSION>
											                                <FIELDNAME>EMAILID</FIELDNAME>
											                                <ALIAS>EMAILID</ALIAS>
										                                </EXPRESSION>
                                                                        <EXPRESSION>
											                                <FIELDNAME>STATUS</FIELDNAME>
											                                <ALIAS>STATUS</ALIAS>
										                                </EXPRESSION>
                                                                    </SELECTLIST>
                                                                </RELATIONSHIP>    
                                                            </RELATIONSHIP>    
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>    
                                            </TARGETENTITY>
                                        </SEARCH>", System.Security.SecurityElement.Escape(ActivityIDList));
            // A new search object is created for each call. No instance is kept between calls.
            objSearchConfiguration = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.Language);
            // The result XML comes back through the ref message argument rather than the return
            // value. The return value is null on the path this method parses.
            strSearchOutput = objSearchConfiguration.GetHierarchialData(sbSearchXML.ToString(), ref strMessage);
            // Only a null output leads to parsing. Any other value skips the whole block and is
            // returned unchanged, with both documents left as they were.
            if (strSearchOutput == null)
            {

                // The message is expected to be XML whose root is ACTIVITYCOLLECTION. Text that is
                // not well-formed XML makes XPathDocument throw here.
                xPathDoc = new XPathDocument(new StringReader(strMessage));

                xPathNavigator = xPathDoc.CreateNavigator();
                // The relative path selects every ACTIVITY child of the ACTIVITYCOLLECTION root.
                // If there are none, the loop does not run, and the method returns null with both
                // documents unchanged.
                xPathNodeIterator = xPathNavigator.Select("ACTIVITYCOLLECTION/ACTIVITY");



                // Created fresh for each search, so duplicate detection only applies within one
                // call and not against elements a caller had already put in xDoc_ActivityList.
                htblActivities = new System.Collections.Hashtable();

                // Fetch the Activities returned by the search

                while (xPathNodeIterator.MoveNext())
                {
                    // All paths below are relative to this ACTIVITY node, so each iteration reads
                    // only the data nested under one activity.
                    System.Xml.XPath.XPathNavigator nodeVal = xPathNodeIterator.Current;
                    string strActivityID, strActivityName;
                    string strStartDate, strEndDate;
                    string strNomenclature;
                    string strStatus;
                    string strSeqNumber, strParentID;
                    string strProcessID;
                    string strProcessName;
                    string strProcessStartDate, strProcessDueDate;
                    string strProcessStatus;
                    string strOwner, strOwnerPath;
                    string strParentNamePath;
                    string strActivityXML;

                    string strProjectID, strProjectTitle;
                    string strProjManager, strActingProjManager;
                    string strDeliverableManager;

                    string strTaskTitle;
                    string strTaskStartDate, strTaskDueDate;
                    string strTaskUniqueID;
                    string strTaskStatus;

                    string strRequestedHours, strAllocatedHours,
                    strInstructions, strResCoordinatorComments, strRequestorAllocationComments;

                    string strPrimaryContributorID;

                    // Fetch the Activity
                    strActivityID = nodeVal.SelectSingleNode("ACTIVITYID").Value;
                    // Each SelectSingleNode(...).Value call here requires the node to be present
                    // in every returned activity. A missing node yields null, and reading Value on
                    // it throws, which aborts the whole call. The process, project and manager
                    // nodes and the primary contributor are looked up with a null check.
                    strActivityName = nodeVal.SelectSingleNode("ACTIVITYNAME").Value;
                    // The dates pass through the helper as navigator nodes rather than strings.
                    // The same start date is later used for both the inmarketdate and startdate
                    // attributes.
                    strStartDate = Helper.ConvertDateXMLToString(nodeVal.SelectSingleNode("STARTDATE"));
                    strEndDate = Helper.ConvertDateXMLToString(nodeVal.SelectSingleNode("DUEDATE"));

                    // Status and sequence number are required in the same way as the name. The
                    // sequence number is copied into SequenceNumber without encoding.
                    strStatus = nodeVal.SelectSingleNode("STATUS").Value;
                    strSeqNumber = nodeVal.SelectSingleNode("SEQUENCENUMBER").Value;
                    // Nomenclature is always empty here, and the parent ID falls back to "0" when
                    // the activity has no PROCESS_ACTIVITY process.
                    strNomenclature = "";
                    strParentID = "0";

                    // These paths go up three levels: the activity's process, then
                    // DELIVERABLE_TASK, then PROJECT_DELIVERABLE. The project's unique ID and name
                    // become the ProjectID and ProjectTitle attributes, and they are also passed
                    // to PrepareWorkflowProcessActivityNode.
                    strProjectID = MktgWorkBenchFacadeClass.Value(nodeVal, "PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/WORKFLOWPROCESSUNIQUEID");
                    strProjectTitle = MktgWorkBenchFacadeClass.Value(nodeVal, "PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROCESSNAME");
                    // Manager users are optional. GetOptionalUserName gives an empty string when
                    // the USER node is missing instead of failing the whole activity.
                    strProjManager = GetOptionalUserName(nodeVal, "PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER/USER");
                    strActingProjManager = GetOptionalUserName(nodeVal, "PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER/USER");
                    strDeliverableManager = GetOptionalUserName(nodeVal, "PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER/USER");
                    // The DELIVERABLE_TASK level fills the Deliverable* attributes of the activity
                    // element, and the same values are passed to
                    // PrepareWorkflowProcessActivityNode as its task arguments.
                    strTaskUniqueID = MktgWorkBenchFacadeClass.Value(nodeVal, "PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/WORKFLOWPROCESSUNIQUEID");
                    strTaskTitle = MktgWorkBenchFacadeClass.Value(nodeVal, "PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROCESSNAME");
                    strTaskStartDate = Helper.ConvertDateXMLToString(nodeVal.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/STARTDATE"));
                    strTaskDueDate = Helper.ConvertDateXMLToString(nodeVal.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DUEDATE"));
                    strTaskStatus = MktgWorkBenchFacadeClass.Value(nodeVal, "PROCESS_ACTIVITY/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/STATUS");

                    // The activity's own process fills the Task* attributes: TaskID takes the
                    // process's unique ID, not its numeric WORKFLOWPROCESSID.
                    strProcessID = MktgWorkBenchFacadeClass.Value(nodeVal, "PROCESS_ACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSUNIQUEID");
                    strProcessName = MktgWorkBenchFacadeClass.Value(nodeVal, "PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESSNAME");
                    strProcessStartDate = Helper.ConvertDateXMLToString(nodeVal.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/STARTDATE"));
                    strProcessDueDate = Helper.ConvertDateXMLToString(nodeVal.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/DUEDATE"));
                    strProcessStatus = MktgWorkBenchFacadeClass.Value(nodeVal, "PROCESS_ACTIVITY/WORKFLOWPROCESS/STATUS");

                    // Requested hours come from the ALLOCATION field of the resource request.
                    // Reading them requires a RESOURCEREQUEST under ACTIVITY_RESOURCEREQUEST.
                    // Otherwise the Value access throws, just as for the other required nodes.
                    strRequestedHours = nodeVal.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/ALLOCATION").Value;
                    // The value "0" is used only as the allocated-hours argument to
                    // PrepareWorkflowProcessActivityNode. The activity element itself writes
                    // AllocatedHours as an empty attribute.
                    strAllocatedHours = "0";
                    // Instructions and both comment fields are required nodes and are read with a
                    // direct Value access.
                    strInstructions = nodeVal.SelectSingleNode("INSTRUCTIONS").Value;
                    strResCoordinatorComments = nodeVal.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/COMMENTS").Value;
                    strRequestorAllocationComments = nodeVal.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/ALLOCATIONCOMMENTS").Value;


                    // Encoding is done in place through ref, and it must come before the
                    // PrepareWorkflowProcessActivityNode call, because that call receives these
                    // same encoded strings. The ID, date, sequence number, requested hours and
                    // parent ID values are not run through it.
                    ALSolutionCommon.EncodeSpecialCharacters(ref strActivityName);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strStatus);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strProjectTitle);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strProjManager);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strActingProjManager);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strDeliverableManager);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strTaskTitle);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strTaskStatus);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strProcessName);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strProcessStatus);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strInstructions);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strResCoordinatorComments);
                    ALSolutionCommon.EncodeSpecialCharacters(ref strRequestorAllocationComments);

                    // If there is no ACTIVITY_PRIMARYCONTRIBUTOR user, the contributor ID stays
                    // empty, so every activity still gets an entry in the contributor document.
                    strPrimaryContributorID = "";
                    if ((nodeVal.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR/USER/USERID")) != null)
                        strPrimaryContributorID = nodeVal.SelectSingleNode("ACTIVITY_PRIMARYCONTRIBUTOR/USER/USERID").Value;

                    // This append happens before the duplicate check below. If the search repeats
                    // an activity ID, the contributor document gets one entry for each occurrence,
                    // while the activity list gets only one.
                    xDoc_ActivityPrimaryContributorList.Root.Add(XElement.Parse("<ACTIVITY id='" + strActivityID + "' PrimaryContributorID ='" + strPrimaryContributorID + "' />"));

                    strOwner = "";
                    strOwnerPath = "";
                    // When the activity has a process, that process supplies the parent ID and the
                    // starting ID and name paths. When it has none, both paths start empty.
                    System.Xml.XPath.XPathNavigator nodeProcess = nodeVal.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
                    if (nodeProcess != null)
                    {
                        // The numeric WORKFLOWPROCESSID, not the unique ID, becomes the activity's
                        // parentid. It is required whenever the process node exists.
                        strParentID = nodeProcess.SelectSingleNode("WORKFLOWPROCESSID").Value;
                        // The helper works with the process node and the project, manager and
                        // deliverable values gathered above. It shares the hashtable and the
                        // activity document by ref and gives back the process's ID path and name
                        // path as out values, which the activity then extends.
                        PrepareWorkflowProcessActivityNode(nodeProcess, "Task", strProjectID, strProjectTitle,
                            strProjManager, strActingProjManager, strDeliverableManager,
                            strTaskUniqueID, strTaskTitle, strTaskStatus, strTaskStartDate, strTaskDueDate,
                            strRequestedHours, strAllocatedHours, strInstructions,
                            strResCoordinatorComments, ref htblActivities, ref xDoc_ActivityList,
                            out strOwner, out strOwnerPath);
                    }

                    // Build the ID and name paths of the Activity
                    strParentNamePath = strOwnerPath;
                    // The ID path joins with dots. For example, an owner of "10.20" and activity
                    // 42 gives "10.20.42". With no process, ".42" is trimmed to "42".
                    strOwner = strOwner + "." + strActivityID;
                    // The name path joins with " | ". For example, a parent path "P | T" with
                    // activity "Design" gives "P | T | Design". With an empty parent path the
                    // result is " | Design", and the trims below leave it unchanged because its
                    // first and last characters are not '.' or '|'.
                    strOwnerPath = strOwnerPath + " | " + strActivityName;
                    strOwner = strOwner.Trim('.');
                    strOwnerPath = strOwnerPath.Trim('.');
                    strOwnerPath = strOwnerPath.Trim('|');

                    // Values are joined into single-quoted attributes, and XElement.Parse then
                    // checks the result. A stray quote or markup character in a value that was not
                    // encoded makes the parse throw. Type is fixed as Activity and Level as 4.
                    strActivityXML = "<ACTIVITY id='" + strActivityID +
                        "' name='" + strParentNamePath +
                        "' objectname='" + strActivityName +
                        "' parentid='" + strParentID +
                        "' inmarketdate='" + strStartDate +
                        "' startdate='" + strStartDate +
                        "' enddate='" + strEndDate +
                        "' owner='' nomenclature='" + strNomenclature +
                        " ' status='" + strStatus +
                        "' IDPath ='" + strOwner +
                        "' NamePath = '" + strOwnerPath +
                        "' Type='Activity' ProjectID='" + strProjectID +
                        "' ProjectTitle='" + strProjectTitle +
                        "' ProjectManager='" + strProjManager +
                        "' ActingProjManager='" + strActingProjManager +
                        "' DeliverableManager='" + strDeliverableManager +
                        "' TaskID='" + strProcessID +
                        "' TaskTitle='" + strProcessName +
                        "' TaskStartDate='" + strProcessStartDate +
                        "' TaskDueDate='" + strProcessDueDate +
                        "' TaskStatus='" + strProcessStatus +
                        "' RequestedHours='" + strRequestedHours +
                        "' AllocatedHours='' Instructions='" + strInstructions +
                        "' RequestComments='" + strResCoordinatorComments +
                        "' AllocationComments='" + strRequestorAllocationComments +
                        "' DeliverableId='" + strTaskUniqueID +
                        "' DeliverableTitle='" + strTaskTitle +
                        "' DeliverableStartDate='" + strTaskStartDate +
                        "' DeliverableDueDate='" + strTaskDueDate +
                        "' DeliverableStatus='" + strTaskStatus +
                        "' SequenceNumber='" + strSeqNumber +
                        "' Level='4'></ACTIVITY>";

                    // If the Hashtable does not contain any existing activity under the process tree
                    // add this activity to the ActivityXML
                    if (!htblActivities.ContainsKey(strActivityID))
                    {
                        // This is the only point in this method where an activity element is added
                        // to the list. It happens only when the ID is not yet in the hashtable,
                        // whether the ID came from an earlier activity in this loop or was
                        // recorded by PrepareWorkflowProcessActivityNode.
                        xDoc_ActivityList.Root.Add(XElement.Parse(strActivityXML));

                        // The ID is recorded right after the element is added, so a later activity
                        // with the same ID in the same result is skipped.
                        htblActivities.Add(strActivityID, "");
                    }

                }


            }

            // After a successful parse this is still the null search output. Callers can tell
            // whether the documents were filled by checking for null.
            return strSearchOutput;
        }

        /// <summary>
        /// Returns an empty string when the path matches nothing. Otherwise it passes the whole
        /// matched USER element, as outer XML, to FormatUserName along with this service's tenant
        /// and language.
        /// </summary>
        private string GetOptionalUserName(XPathNavigator nav, string path)
        {
            XPathNavigator node = nav.SelectSingleNode(path);
            return node == null ? "" : Welbeza.ALCommon.FormatUserName(node.OuterXml, this.TenantName, this.Language);
        }

        #endregion
    }
}
