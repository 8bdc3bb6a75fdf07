/*
 * Builds search requests for a hierarchical search service and turns some of the returned XML into
 * values for a task grid and a workflow diagram. Each request is an XML document whose SESSIONINFO
 * element carries the session, user, tenant and language inherited from BaseFacade.
 * Caller-supplied activity ids pass through SecurityElement.Escape before they are inserted.
 * GetParentContributors and GetProcessIDforActivity each create a fresh SearchConfiguration from
 * the same four session values and call GetHierarchialData; only when that call returns no output
 * do they read data from the text handed back through its ref message parameter.
 * UpdateGraphicsInfoBasedOnTransitionChanges edits an XmlNode in place, adding connector
 * coordinates to newly created transitions from the positions and sizes of the two activities they
 * join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Welbeza.Solutions.Facade.CommonFacade;

#region ALCommon NameSpaces
#endregion

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        #region GetProjectPlanSearchXml

        /// <summary>
        /// Returns the task grid search request: workflow processes that contain any activity whose
        /// ACTIVITYID is in the caller's list, with process id, name, status and review status. The
        /// list is escaped and then wrapped in parentheses, so the caller must already supply it in
        /// the separated form the IN operator expects. For example, an input of 11,12 becomes the
        /// expression value (11,12). Nothing is executed here; the string is only built and
        /// returned.
        /// </summary>
        private string getSearchXMLForTaskGrid_Task(string str_TaskActivityIDs)
        {
            StringBuilder sbSearch_XML = null;
            // A capacity of 1000 is only the initial size; the builder grows to hold the much
            // longer literal appended below.
            sbSearch_XML = new StringBuilder(1000);
            // Under the PROCESS_ACTIVITY relationship, each process's activities are sorted by
            // STARTDATE and then SEQUENCENUMBER, both ascending. Each activity brings nested data:
            // percent done and start mode, performer types with their selection flag, contributors
            // with their resource definition name and obsolete flag, the primary contributor, and
            // resource requests with their status. Apart from the session values, only the filter
            // value varies. In every SELECTLIST entry the ALIAS repeats the FIELDNAME, so a new
            // field needs both elements added.
            sbSearch_XML.Append(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + base.SessionID +
                                    @"' UserID='" + base.UserID +
                                    @"' TenantName='" + base.TenantName +
                                    @"' Language='" + base.CurrentLanguage + @"'/>
                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
	                                            <EXPRESSION>ACTIVITYID</EXPRESSION>
	                                            <OPERATOR>IN</OPERATOR>
	                                            <EXPRESSIONVALUE>("
                                            + System.Security.SecurityElement.Escape(str_TaskActivityIDs)
                                            + @")</EXPRESSIONVALUE>
	                                            <FILTERID>1</FILTERID>
                                                <RELATIONSHIPNAME>PROCESS_ACTIVITY</RELATIONSHIPNAME>
	                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        <SELECTLIST>
                                            <EXPRESSION>
	                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
	                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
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
	                                            <FIELDNAME>REVIEWSTATUS</FIELDNAME>
	                                            <ALIAS>REVIEWSTATUS</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>                                        	
                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                            <SORTLIST>
	                                            <SORTEXPRESSION>
		                                            <SORTORDER>ASC</SORTORDER>
		                                            <COLUMNNAME>STARTDATE</COLUMNNAME>
	                                            </SORTEXPRESSION>
	                                            <SORTEXPRESSION>
		                                            <SORTORDER>ASC</SORTORDER>
		                                            <COLUMNNAME>SEQUENCENUMBER</COLUMNNAME>
	                                            </SORTEXPRESSION>
                                            </SORTLIST>
                                            <SELECTLIST>
	                                            <EXPRESSION>
		                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
		                                            <ALIAS>STARTACTIVITY</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
		                                            <ALIAS>ENDACTIVITY</ALIAS>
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
		                                            <FIELDNAME>BASESTARTDATE</FIELDNAME>
		                                            <ALIAS>BASESTARTDATE</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>BASEENDDATE</FIELDNAME>
		                                            <ALIAS>BASEENDDATE</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
		                                            <ALIAS>SEQUENCENUMBER</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>ACTUALENDDATE</FIELDNAME>
		                                            <ALIAS>ACTUALENDDATE</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>ACTIVITYNAME</FIELDNAME>
		                                            <ALIAS>ACTIVITYNAME</ALIAS>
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
	                                                <FIELDNAME>REVIEWSTATUS</FIELDNAME>
	                                                <ALIAS>REVIEWSTATUS</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>PERCENTDONE</FIELDNAME>
			                                            <ALIAS>PERCENTDONE</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>STARTMODE</FIELDNAME>
			                                            <ALIAS>STARTMODE</ALIAS>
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

                                            <RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>FIRSTNAME</FIELDNAME>
                                                            <ALIAS>FIRSTNAME</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
		                                                    <FIELDNAME>LASTNAME</FIELDNAME>
		                                                    <ALIAS>LASTNAME</ALIAS>
	                                                    </EXPRESSION>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
		                                                    <ALIAS>MIDDLEINITIAL</ALIAS>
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
                                                    <RELATIONSHIP NAME='RESOURCEDEF_USER'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
		                                                        <FIELDNAME>RESDEFNAME</FIELDNAME>
		                                                        <ALIAS>RESDEFNAME</ALIAS>
	                                                        </EXPRESSION>
                                                            <EXPRESSION>
		                                                        <FIELDNAME>ISOBSOLETE</FIELDNAME>
		                                                        <ALIAS>ISOBSOLETE</ALIAS>
	                                                        </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='ACTIVITY_PRIMARYCONTRIBUTOR'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>FIRSTNAME</FIELDNAME>
                                                        <ALIAS>FIRSTNAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
							                            <FIELDNAME>LASTNAME</FIELDNAME>
							                            <ALIAS>LASTNAME</ALIAS>
						                            </EXPRESSION>
						                            <EXPRESSION>
							                            <FIELDNAME>MIDDLEINITIAL</FIELDNAME>
							                            <ALIAS>MIDDLEINITIAL</ALIAS>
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
                                            </RELATIONSHIP>
                                        </RELATIONSHIP>
                                    </TARGETENTITY>
                                </SEARCH>");

            // The whole request comes from a single Append, so the returned string is the literal
            // with the session values and the escaped id list spliced in.
            return sbSearch_XML.ToString();
        }

        #endregion GetProjectPlanSearchXml

        #region GetParentContributors

        /// <summary>
        /// Finds the workflow process that owns str_ActivityID and, from it, the activity reached
        /// through the SUBFLOWACTIVITY relationship and the contributors of the process's other
        /// activities. Parsed values come back through the two ref parameters. The return value is
        /// the raw search output, which is null exactly on the path where those ref values get
        /// filled. A non-null return means both ref parameters still hold what the caller passed
        /// in.
        /// </summary>
        public string GetParentContributors(string str_ActivityID, ref string str_ParentContributors,
            ref string str_ParentActivityID)
        {
            string str_SearchXml = null;
            string str_SearchOutput = null;
            SearchConfiguration objSearchConfiguration = null;
            string str_ErrorMsg = null;
            // objProcessInfoRoot holds the parsed response; both XPath lookups below are evaluated
            // relative to this root element.
            System.Xml.Linq.XElement objProcessInfoRoot = null;
            System.Xml.Linq.XElement objParentActivityID = null;

            // The request targets one ACTIVITY by exact, case-insensitive id, then goes through
            // PROCESS_ACTIVITY to its workflow process. Inside that process it asks for two
            // things. The first is the SUBFLOWACTIVITY relationship, whose activity id becomes the
            // parent activity id. The second is the process's own PROCESS_ACTIVITY list, filtered
            // to drop start and end activities (ENDACTIVITY and STARTACTIVITY must both equal
            // FALSE), sorted by SEQUENCENUMBER, with each activity's contributors. The XPath
            // expressions below mirror this nesting, so renaming a relationship here means
            // changing the matching path segment too.
            str_SearchXml = @"<SEARCH>
                                    <SESSIONINFO SessionID='" + base.SessionID +
                                    @"' UserID='" + base.UserID +
                                    @"' TenantName='" + base.TenantName +
                                    @"' Language='" + base.CurrentLanguage + @"'/>
                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_ActivityID) + @"</EXPRESSIONVALUE>
                                                <FILTERID>1</FILTERID>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>                            
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                <ALIAS>ACTIVITYID</ALIAS>
                                            </EXPRESSION>                                            
                                        </SELECTLIST>
                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>  
                                            <SELECTLIST>
                                                <EXPRESSION>
	                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
	                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                </EXPRESSION>		                                            
                                            </SELECTLIST>  
                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
                                                <SELECTLIST>
	                                                <EXPRESSION>
		                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
		                                                <ALIAS>ACTIVITYID</ALIAS>
	                                                </EXPRESSION>		                                            
                                                </SELECTLIST>    
                                            </RELATIONSHIP>                                      
                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>  
                                                <FILTERLIST>
                                                    <FILTER>
	                                                    <FILTERID>1</FILTERID>
	                                                    <EXPRESSION>ENDACTIVITY</EXPRESSION>
	                                                    <OPERATOR>EQUALTO</OPERATOR>
	                                                    <EXPRESSIONVALUE>FALSE</EXPRESSIONVALUE>
	                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
	                                                    <FILTERID>2</FILTERID>
	                                                    <EXPRESSION>STARTACTIVITY</EXPRESSION>
	                                                    <OPERATOR>EQUALTO</OPERATOR>
	                                                    <EXPRESSIONVALUE>FALSE</EXPRESSIONVALUE>
	                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST> 
                                                <SORTLIST>
						                            <SORTEXPRESSION>
							                            <SORTORDER>ASC</SORTORDER>
							                            <COLUMNNAME>SEQUENCENUMBER</COLUMNNAME>
						                            </SORTEXPRESSION>
					                            </SORTLIST>                                                            
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                        <ALIAS>ACTIVITYID</ALIAS>
                                                    </EXPRESSION>                                                    
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>USERID</FIELDNAME>
                                                            <ALIAS>USERID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>LOGINNAME</FIELDNAME>
                                                            <ALIAS>LOGINNAME</ALIAS>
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
                                    </TARGETENTITY>
                                </SEARCH>";

            // The SearchConfiguration is built per call from the same four values embedded in
            // SESSIONINFO, so the configuration object and the request describe the same session.
            objSearchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName,
                base.CurrentLanguage);
            // str_ErrorMsg is passed by reference; when no output string comes back, the code
            // below parses it as the response body.
            str_SearchOutput = objSearchConfiguration.GetHierarchialData(str_SearchXml, ref str_ErrorMsg);
            // Only a null output takes the parsing path; an empty string is returned as is without
            // parsing. GetProcessIDforActivity differs here, since it also parses on an empty
            // result.
            if (str_SearchOutput == null)
            {
                // The text is parsed into an XElement through an XmlReader over a StringReader.
                // Malformed XML makes Load throw, nothing here catches it, and the exception
                // reaches the caller with neither ref parameter changed.
                objProcessInfoRoot = System.Xml.Linq.XElement.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(str_ErrorMsg)));
                // The path runs from the root element's ACTIVITY child through its process
                // relationship, the WORKFLOWPROCESS, the SUBFLOWACTIVITY relationship and the
                // activity found there. XPathSelectElement returns the first match, so if several
                // activities come back through SUBFLOWACTIVITY, only the first one's id is used.
                objParentActivityID =
                    System.Xml.XPath.Extensions.XPathSelectElement(objProcessInfoRoot,
                        @"ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID");

                // A missing element gives null rather than an exception, so this check is what
                // lets the method work when the process has no SUBFLOWACTIVITY entry.
                if (objParentActivityID != null)
                {
                    // Value is the element's text content, so the parent id is returned exactly as
                    // the string found in the response.
                    str_ParentActivityID = objParentActivityID.Value;
                }

                // Select yields an XPathNodeIterator over every PROCESS_ACTIVITY relationship node
                // under the process, which the request limited to non-start, non-end activities
                // sorted by sequence number. GetTaskContributors turns that iterator into the
                // string stored in str_ParentContributors. This assignment runs whether or not a
                // parent activity id was found, so the contributors value is overwritten whenever
                // this branch completes.
                str_ParentContributors =
                    GetTaskContributors(
                        System.Xml.XPath.Extensions.CreateNavigator(objProcessInfoRoot)
                            .Select(
                                @"ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY"));
            }

            return str_SearchOutput;
        }

        #endregion

        #region GetProcessIDforActivity

        /// <summary>
        /// Returns the WORKFLOWPROCESSID reached from str_ActivityID through its SUBFLOWACTIVITY
        /// relationship, or null when the search returns a non-empty output string. The response is
        /// not parsed as XML. Instead, str_ErrorMsg is passed by reference to
        /// ALCommon.GetInnerValue along with the opening and closing WORKFLOWPROCESSID tags, and
        /// that call's result is returned unchanged.
        /// </summary>
        private string GetProcessIDforActivity(string str_ActivityID)
        {
            string str_SearchXml = null;
            string str_ErrorMsg = null;
            string str_SearchOutput = null;
            // str_ProcessID is assigned only when the search output is null or empty; on every
            // other path it stays null and null is returned.
            string str_ProcessID = null;
            SearchConfiguration objSearchConfiguration = null;

            // The filter matches a single activity by exact, case-insensitive id, and the only
            // related data requested is WORKFLOWPROCESSID across SUBFLOWACTIVITY. Unlike the other
            // two requests, this one has no SEARCHALLFACETS element.
            str_SearchXml = @"<SEARCH>
                                <SESSIONINFO SessionID='" + base.SessionID +
                                @"' UserID='" + base.UserID +
                                @"' TenantName='" + base.TenantName +
                                @"' Language='" + base.CurrentLanguage + @"'/>
                                <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                <TARGETENTITY>
                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                    <FILTERLIST>
                                        <FILTER>
                                            <FILTERID>1</FILTERID>
                                            <EXPRESSION>ACTIVITYID</EXPRESSION>
                                            <OPERATOR>EQUALTO</OPERATOR>
                                            <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_ActivityID) + @"</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                        </FILTER>
                                    </FILTERLIST>
                                    <SELECTLIST>
                                        <EXPRESSION>
                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
                                            <ALIAS>ACTIVITYID</ALIAS>
                                        </EXPRESSION>
                                    </SELECTLIST>
                                    <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                    </RELATIONSHIP>
                                </TARGETENTITY>
                            </SEARCH>";

            // Built from the same four session values that fill SESSIONINFO in the request above.
            objSearchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName,
                base.CurrentLanguage);
            str_SearchOutput = objSearchConfiguration.GetHierarchialData(str_SearchXml, ref str_ErrorMsg);
            // IsNullOrEmpty treats both null and empty output as the signal to read str_ErrorMsg;
            // any other output is discarded and the method returns null.
            if (string.IsNullOrEmpty(str_SearchOutput))
                str_ProcessID = ALCommon.GetInnerValue(ref str_ErrorMsg, @"<WORKFLOWPROCESSID>", @"</WORKFLOWPROCESSID>");

            return str_ProcessID;
        }

        #endregion

        #region UpdateGraphicsInfoBasedOnTransitionChanges

        /// <summary>
        /// For each transition marked Operation='New' under the given node, appends a GRAPHICSINFO
        /// child holding one ConnectorGraphicsInfo with two points computed from the source and
        /// target activity boxes. The tree is changed in place through the node's OwnerDocument.
        /// The ref parameter is never reassigned and the only return is null, so callers see the
        /// result only in the XML they passed in.
        /// </summary>
        private string UpdateGraphicsInfoBasedOnTransitionChanges(ref System.Xml.XmlNode Process_TransitionNode)
        {
            System.Xml.XmlNodeList ObjTransitionNodeList = null;
            System.Xml.XmlNode ObjStartActivity = null;
            System.Xml.XmlNode ObjEndActivity = null;
            System.Xml.XmlNode ObjStartActGrp = null;
            System.Xml.XmlNode ObjEndActGrp = null;
            StringBuilder StrBldr = null;

            System.Xml.XmlNode ObjStartActCoordinates = null;
            System.Xml.XmlNode ObjEndActCoordinates = null;

            // Coordinates and sizes are held as int, so every value read from the XML must be an
            // integer string; Convert.ToInt32 throws FormatException on text such as 12.5.
            int intStartActXCoordinate = 0;
            int intStartActYCoordinate = 0;
            int intEndActXCoordinate = 0;
            int intEndActYCoordinate = 0;

            System.Xml.XmlNode ObjStartActNodeGraphicsInfo = null;
            System.Xml.XmlNode ObjEndActNodeGraphicsInfo = null;

            int intStartActWidth = 0;
            int intStartActHeight = 0;
            int intEndActWidth = 0;
            int intEndActHeight = 0;

            System.Xml.XmlNode ObjNewTransitionGraphicsInfos = null;

            // One builder serves every transition; its capacity of 50 is only a starting size and
            // grows with the formatted markup.
            StrBldr = new StringBuilder(50);

            // A null node means there is nothing to update, and the method returns null without
            // touching anything.
            if (Process_TransitionNode != null)
            {
                // Only direct TRANSITION children whose Operation attribute is exactly 'New' are
                // selected; other transitions are not modified by this method.
                ObjTransitionNodeList = Process_TransitionNode.SelectNodes(@"TRANSITION[@Operation='New']");

                foreach (System.Xml.XmlNode objTransitionNode in ObjTransitionNodeList)
                {
                    // Each new transition is expected to carry FROMACTIVITY/ACTIVITY and
                    // TOACTIVITY/ACTIVITY. Only the GRAPHICSINFO lookups are null-checked below,
                    // so the activity nodes themselves must be present.
                    ObjStartActivity = objTransitionNode.SelectSingleNode(@"FROMACTIVITY/ACTIVITY");
                    ObjStartActGrp = ObjStartActivity.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");
                    ObjEndActivity = objTransitionNode.SelectSingleNode(@"TOACTIVITY/ACTIVITY");
                    ObjEndActGrp = ObjEndActivity.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");

                    // A transition is skipped entirely, with no GRAPHICSINFO child added, when
                    // either the source or the target has no GRAPHICSINFO element or has one with
                    // no child nodes.
                    if ((ObjStartActGrp != null) && (ObjEndActGrp != null))
                    {
                        if (ObjStartActGrp.HasChildNodes && ObjEndActGrp.HasChildNodes)
                        {
                            // The element is created from the container's owner document so it can
                            // join the same tree. It is attached before its content is filled, so
                            // if a coordinate read below throws, the transition is left with an
                            // empty GRAPHICSINFO.
                            ObjNewTransitionGraphicsInfos = Process_TransitionNode.OwnerDocument.CreateElement("GRAPHICSINFO");
                            objTransitionNode.AppendChild(ObjNewTransitionGraphicsInfos);

                            // Each lookup takes the first NodeGraphicsInfo under
                            // NodeGraphicsInfos. Its Coordinates child must carry XCoordinate and
                            // YCoordinate, and the NodeGraphicsInfo itself must carry Width and
                            // Height, because the GetNamedItem results are used without checks.
                            ObjStartActNodeGraphicsInfo = ObjStartActGrp.SelectSingleNode(@"NodeGraphicsInfos/NodeGraphicsInfo");
                            ObjStartActCoordinates = ObjStartActGrp.SelectSingleNode(@"NodeGraphicsInfos/NodeGraphicsInfo/Coordinates");
                            ObjEndActCoordinates = ObjEndActGrp.SelectSingleNode(@"NodeGraphicsInfos/NodeGraphicsInfo/Coordinates");
                            ObjEndActNodeGraphicsInfo = ObjEndActGrp.SelectSingleNode(@"NodeGraphicsInfos/NodeGraphicsInfo");

                            // The arithmetic below treats XCoordinate and YCoordinate as the box's
                            // top-left corner. Width and Height extend from that corner.
                            intStartActXCoordinate = Convert.ToInt32(ObjStartActCoordinates.Attributes.GetNamedItem("XCoordinate").InnerText);
                            intStartActYCoordinate = Convert.ToInt32(ObjStartActCoordinates.Attributes.GetNamedItem("YCoordinate").InnerText);

                            intStartActWidth = Convert.ToInt32(ObjStartActNodeGraphicsInfo.Attributes.GetNamedItem("Width").InnerText);
                            intStartActHeight = Convert.ToInt32(ObjStartActNodeGraphicsInfo.Attributes.GetNamedItem("Height").InnerText);

                            intEndActXCoordinate = Convert.ToInt32(ObjEndActCoordinates.Attributes.GetNamedItem("XCoordinate").InnerText);
                            intEndActYCoordinate = Convert.ToInt32(ObjEndActCoordinates.Attributes.GetNamedItem("YCoordinate").InnerText);

                            intEndActWidth = Convert.ToInt32(ObjEndActNodeGraphicsInfo.Attributes.GetNamedItem("Width").InnerText);
                            intEndActHeight = Convert.ToInt32(ObjEndActNodeGraphicsInfo.Attributes.GetNamedItem("Height").InnerText);

                            // The start point shifts by the source's full width in X and half its
                            // height in Y, giving the middle of its right edge. Example:
                            // XCoordinate 100, YCoordinate 40, Width 120, Height 60 give the point
                            // (220, 70).
                            intStartActXCoordinate += intStartActWidth;
                            // Height / 2 is integer division, so an odd height rounds down: a
                            // Height of 61 adds 30.
                            intStartActYCoordinate += intStartActHeight / 2;

                            // The end point keeps its XCoordinate and moves down by half the
                            // target's height, giving the middle of its left edge. Example:
                            // XCoordinate 300, YCoordinate 50, Height 80 give (300, 90).
                            intEndActYCoordinate += intEndActHeight / 2;

                            // The shared builder is emptied before each transition so the previous
                            // transition's markup is never prefixed to this one.
                            StrBldr.Remove(0, StrBldr.Length);
                            // The start point is written first and the end point second, inside a
                            // single ConnectorGraphicsInfo. With the examples above, the block
                            // holds Coordinates 220,70 followed by 300,90.
                            StrBldr.AppendFormat(@"<ConnectorGraphicsInfos>
                                                            <ConnectorGraphicsInfo>
                                                                <Coordinates XCoordinate='{0}' YCoordinate='{1}'/>
	                                                            <Coordinates XCoordinate='{2}' YCoordinate='{3}'/>
                                                            </ConnectorGraphicsInfo>
                                                        </ConnectorGraphicsInfos>
                                                      ", intStartActXCoordinate, intStartActYCoordinate, intEndActXCoordinate, intEndActYCoordinate);

                            // Setting InnerXml parses the string as child markup of the new
                            // GRAPHICSINFO element. Since the element was just created, it
                            // receives only this one ConnectorGraphicsInfos block.
                            ObjNewTransitionGraphicsInfos.InnerXml = StrBldr.ToString();
                        }
                    }
                }
            }
            return null;
        }

        #endregion UpdateGraphicsInfoBasedOnTransitionChanges
    }
}
