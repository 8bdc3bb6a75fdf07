/*
 * Builds XML search requests for a hierarchical search service and returns that service's XML
 * result. getActivityResources asks for one activity by ID, with its resources and contributors.
 * When asked, it also pulls the parent workflow process, and for an active activity the task
 * initiator plus the deliverable and project managers. getResourceGroups asks for non-deleted
 * groups with their non-deleted subgroups and active member users, narrowed by a caller's group
 * list or, when that list mentions EVERYONE, by a list obtained from GroupFacade. Both methods use
 * the class's session values for the SearchConfiguration and for the SESSIONINFO element, and put
 * the service's error text in their out parameter when the result comes back null or empty.
 */
using System;
using System.Security;
using System.Text;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Web.Caching;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.UGMFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        /// <summary>
        /// Builds a SEARCH request rooted at the ACTIVITY entity and runs it through
        /// SearchConfiguration.GetHierarchialData. The request is assembled from fixed XML
        /// fragments appended in a strict order, so that every RELATIONSHIP, SELECTLIST and
        /// FILTERLIST opened by one fragment is closed by a later one. b_GetTask decides whether
        /// the workflow process branch is added. str_ActivityStatus decides which extra fields and
        /// relationships go into that branch. str_NewContributorID matters only on the branch where
        /// the status is not ACTIVE. The returned string is the raw XML from the service.
        /// </summary>
        private string getActivityResources(string str_ActivityID, out string str_ActivityResource, bool b_GetTask, string str_NewContributorID, string str_ActivityStatus)
        {
            string str_ResultXML = null;
            SearchConfiguration objSearch = null;
            // Filled by GetHierarchialData through its ref argument, and read only when the search
            // result is null or empty.
            string str_RetError = null;
            StringBuilder sbSerachXML = null;                      

            try
            {
                // The out parameter is assigned first, so it is definitely assigned on every path.
                // A successful search leaves it as an empty string.
                str_ActivityResource = "";
                // Built from the same four session values that are written into the SESSIONINFO
                // element below, so the search object and the request describe the same session.
                objSearch = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

                // 500 is only the starting capacity. The StringBuilder grows as the fragments
                // below are appended, so the final request can be many times longer.
                sbSerachXML = new StringBuilder(500);
                // The root fragment selects ACTIVITYID, STATUS and ACTIVITYNAME and filters on
                // ACTIVITYID equal to the given ID, case-insensitive. The session values are
                // concatenated as they are. The activity ID goes through SecurityElement.Escape,
                // which turns XML-special characters into entities, so "A&1" is written as
                // "A&amp;1" and cannot break the element. This fragment leaves TARGETENTITY open;
                // it is closed only by the last append.
                sbSerachXML.Append(@"<SEARCH>
                                                <SESSIONINFO SessionID='" + this.SessionID + "' UserID='" + this.UserID + "' TenantName='" + this.TenantName + "' Language='" + this.CurrentLanguage + @"'/>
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
			                                                <EXPRESSIONVALUE>" + SecurityElement.Escape(str_ActivityID) + @"</EXPRESSIONVALUE>
			                                                <FILTERID>1</FILTERID>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>
	                                                </FILTERLIST>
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
			                                                <FIELDNAME>ACTIVITYNAME</FIELDNAME>
			                                                <ALIAS>ACTIVITYNAME</ALIAS>
		                                                </EXPRESSION>
	                                                </SELECTLIST>");

                // When true, a bottom-up PROCESS_ACTIVITY relationship is opened here and closed
                // by the single closing tag at the end of this block. Every fragment appended in
                // between nests inside that relationship.
                if (b_GetTask)
                {
                    // Opens the relationship and its SELECTLIST without closing either one. The
                    // list stays open so the optional process fields can be added, and it is
                    // closed right after them.
                    sbSerachXML.Append(@"<RELATIONSHIP NAME='PROCESS_ACTIVITY' HIERARCHY='BOTTOMUP'>
	                                                            <SELECTLIST>
		                                                            <EXPRESSION>
			                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                                            </EXPRESSION>
	                                                            ");
                    // The status test is case-insensitive through ToUpper, so "active" and
                    // "Active" both match. A null or empty status counts as not active. The same
                    // test is repeated at each optional section below, and the sections must stay
                    // consistent with one another.
                    if (!string.IsNullOrEmpty(str_ActivityStatus) && str_ActivityStatus.ToUpper() == "ACTIVE")
                    {
                        // For an active activity the process row also returns its name,
                        // description, start date and due date, alongside WORKFLOWPROCESSID.
                        sbSerachXML.Append(@" <EXPRESSION>
			                                                            <FIELDNAME>PROCESSNAME</FIELDNAME>
			                                                            <ALIAS>PROCESSNAME</ALIAS>
		                                                            </EXPRESSION>
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>DESCRIPTION</FIELDNAME>
			                                                            <ALIAS>DESCRIPTION</ALIAS>
		                                                            </EXPRESSION>
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>STARTDATE</FIELDNAME>
			                                                            <ALIAS>STARTDATE</ALIAS>
		                                                            </EXPRESSION>
                                                                    <EXPRESSION>
			                                                            <FIELDNAME>DUEDATE</FIELDNAME>
			                                                            <ALIAS>DUEDATE</ALIAS>
		                                                            </EXPRESSION>");
                    }
                    // Closes the process SELECTLIST. It must come after the optional fields and
                    // before any nested RELATIONSHIP, because the nested relationships are
                    // siblings of the SELECTLIST, not children of it.
                    sbSerachXML.Append(@"</SELECTLIST>");

                    // Only for an active activity is the process's TASKINITIATOR relationship
                    // requested, with the initiator's login, name parts, email and status. The
                    // fragment is complete and closes its own tags.
                    if (!string.IsNullOrEmpty(str_ActivityStatus) && str_ActivityStatus.ToUpper() == "ACTIVE")
                    {
                        sbSerachXML.Append(@"<RELATIONSHIP NAME='TASKINITIATOR' HIERARCHY='BOTTOMUP'>
                                                                        <SELECTLIST>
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
                                                                    </RELATIONSHIP>");
                    }
                    // Adds a complete WORKFLOWPROCESS_WORKFLOWINFORMATION relationship returning
                    // WORKFLOWSUBCATEGORY and ROUTEMETHOD. It then opens a second PROCESS_ACTIVITY
                    // relationship under the process, returning STATUS and ACTIVITYNAME. That
                    // inner relationship's FILTERLIST is left open, so that exactly one of the two
                    // filters below can be placed inside it.
                    sbSerachXML.Append(@"<RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION' HIERARCHY='BOTTOMUP'>
	                                                                <SELECTLIST>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
			                                                                <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
		                                                                </EXPRESSION>
                                                                        <EXPRESSION>
			                                                                <FIELDNAME>ROUTEMETHOD</FIELDNAME>
			                                                                <ALIAS>ROUTEMETHOD</ALIAS>
		                                                                </EXPRESSION>
	                                                                </SELECTLIST>
                                                                </RELATIONSHIP>
                                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY' HIERARCHY='BOTTOMUP'>
                                                                    <SELECTLIST>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>STATUS</FIELDNAME>
                                                                            <ALIAS>STATUS</ALIAS>
                                                                        </EXPRESSION>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>ACTIVITYNAME</FIELDNAME>
                                                                            <ALIAS>ACTIVITYNAME</ALIAS>
                                                                        </EXPRESSION>
                                                                    </SELECTLIST>
                                                                    <FILTERLIST>");
                    // For an active activity, the inner activities are narrowed to the same
                    // activity ID. Otherwise, they are narrowed to activities whose
                    // ACTIVITY_CONTRIBUTOR has USERID equal to str_NewContributorID.
                    if (!string.IsNullOrEmpty(str_ActivityStatus) && str_ActivityStatus.ToUpper() == "ACTIVE")
                    {
                        // FILTERID 2 is used here, while the root filter on the same ACTIVITYID
                        // uses FILTERID 1. The ID is escaped in the same way as in the root
                        // fragment.
                        sbSerachXML.Append(@"<FILTER>
                                                                        <FILTERID>2</FILTERID>
		                                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
		                                                                <OPERATOR>EQUALTO</OPERATOR>
		                                                                <EXPRESSIONVALUE>" + SecurityElement.Escape(str_ActivityID) + @"</EXPRESSIONVALUE>
		                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                                </FILTER>");
                    }
                    else
                    {
                        // The filter reaches through the ACTIVITY_CONTRIBUTOR relationship named
                        // in RELATIONSHIPNAME, so it matches on the contributor's USERID rather
                        // than on a field of the activity itself. The contributor ID is escaped
                        // like the other inserted values.
                        sbSerachXML.Append(@"<FILTER>
                                                                        <FILTERID>1</FILTERID>
		                                                                <EXPRESSION>USERID</EXPRESSION>
		                                                                <OPERATOR>EQUALTO</OPERATOR>
		                                                                <EXPRESSIONVALUE>" + SecurityElement.Escape(str_NewContributorID) + @"</EXPRESSIONVALUE>
                                                                        <RELATIONSHIPNAME>ACTIVITY_CONTRIBUTOR</RELATIONSHIPNAME>
		                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                                </FILTER>");
                    }
                    // Closes the inner FILTERLIST, adds that inner activity's ACTIVITY_CONTRIBUTOR
                    // details, and closes the inner PROCESS_ACTIVITY. After this append, only the
                    // outer PROCESS_ACTIVITY opened earlier in this block is still open.
                    sbSerachXML.Append(@"</FILTERLIST>                                                                   
                                                                    <RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'>
                                                                            <SELECTLIST>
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
                                                            ");
                    // Only for an active activity, this fragment adds the bottom-up
                    // DELIVERABLE_TASK chain under the process. The chain holds the deliverable
                    // name and its DELIVERABLEMANAGER, then the PROJECT_DELIVERABLE with its
                    // PROJECTMANAGER and ACTINGPROJECTMANAGER. Each person returns the same six
                    // user fields. Both of its two trailing closing tags close relationships it
                    // opened itself, so the fragment is balanced on its own.
                    if (!string.IsNullOrEmpty(str_ActivityStatus) && str_ActivityStatus.ToUpper() == "ACTIVE")
                    {
                        sbSerachXML.Append(@"<RELATIONSHIP NAME='DELIVERABLE_TASK' HIERARCHY='BOTTOMUP'>
	                                                                <SELECTLIST>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>PROCESSNAME</FIELDNAME>
			                                                                <ALIAS>PROCESSNAME</ALIAS>
		                                                                </EXPRESSION>
                                                                    </SELECTLIST>
                                                                    <RELATIONSHIP NAME='DELIVERABLEMANAGER'>
                                                                        <SELECTLIST>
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
                                                                    <RELATIONSHIP NAME='PROJECT_DELIVERABLE' HIERARCHY='BOTTOMUP'>
	                                                                    <SELECTLIST>
		                                                                    <EXPRESSION>
			                                                                    <FIELDNAME>PROCESSNAME</FIELDNAME>
			                                                                    <ALIAS>PROCESSNAME</ALIAS>
		                                                                    </EXPRESSION>
                                                                        </SELECTLIST>
                                                                        <RELATIONSHIP NAME='PROJECTMANAGER'>
                                                                            <SELECTLIST>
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
                                                                        <RELATIONSHIP NAME='ACTINGPROJECTMANAGER'>
                                                                                <SELECTLIST>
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
                                                                </RELATIONSHIP>");
                    }
                    // Closes the outer PROCESS_ACTIVITY opened at the start of this block. For
                    // both status branches, all other tags opened inside the block have been
                    // closed by this point.
                    sbSerachXML.Append("</RELATIONSHIP>");
                }

                // Appended for every call, whatever the flags. It adds ACTIVITY_RESOURCE sorted by
                // RESOURCETYPE ascending, with its nested ACTUAL_RESOURCE, and the activity's own
                // ACTIVITY_CONTRIBUTOR list. It then closes TARGETENTITY and SEARCH. Since the
                // b_GetTask block closes everything it opens, the whole request is balanced for
                // all four combinations of b_GetTask and active or inactive status.
                sbSerachXML.Append(@" <RELATIONSHIP NAME='ACTIVITY_RESOURCE'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>RESOURCETYPE</FIELDNAME>
                                                                <ALIAS>RESOURCETYPE</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <SORTLIST>
                                                            <SORTEXPRESSION>
                                                                <SORTORDER>ASC</SORTORDER>
                                                                <COLUMNNAME>RESOURCETYPE</COLUMNNAME>
                                                            </SORTEXPRESSION>
                                                        </SORTLIST>
                                                        <RELATIONSHIP NAME='ACTUAL_RESOURCE'>
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>RESOURCETYPE</FIELDNAME>
                                                                    <ALIAS>RESOURCETYPE</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
	                                                    </RELATIONSHIP>
	                                                </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='ACTIVITY_CONTRIBUTOR'>
                                                            <SELECTLIST>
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
                                                </TARGETENTITY>
                                            </SEARCH>");



                // The whole request is sent in one call. Any error text comes back through
                // str_RetError, not as an exception.
                str_ResultXML = objSearch.GetHierarchialData(sbSerachXML.ToString(), ref str_RetError);

                // A null or empty result is the only failure signal checked here. In that case the
                // error text is copied to the out parameter. The return value is passed back
                // unchanged either way, so callers must check both values.
                if (string.IsNullOrEmpty(str_ResultXML))
                {
                    str_ActivityResource = str_RetError;
                }

                return str_ResultXML;

            }
            catch (Exception exp)
            {
                // Rethrows whatever was caught. The method adds no cleanup or translation of its
                // own.
                throw exp;
            }

        }

        /// <summary>
        /// Builds a SEARCH request rooted at the GROUP entity, sorted by GROUPNAME ascending, and
        /// returns the XML from GetHierarchialData. str_Groups picks the filter. Null or empty
        /// means no group filter. A value without EVERYONE becomes a GROUPNAME IN filter. A value
        /// containing EVERYONE is replaced by text obtained from GroupFacade, and that text becomes
        /// a GROUPID IN filter if it is non-empty, or no group filter if it is empty. Deleted
        /// groups are always excluded. The out parameter receives the service's error text when the
        /// result is null or empty.
        /// </summary>
        private string getResourceGroups(string str_Groups, out string str_ResourceGroup)
        {
            string str_ResultXML = null;
            SearchConfiguration objSearch = null;
            // Error text from the search call. It is separate from str_RetErrors, which receives
            // the text from the GroupFacade call.
            string str_RetError = null;
            StringBuilder sbSerachXML = null;  
            string str_FirstLevelgroupResultXML = null;
            GroupFacade objGroupFacade = null;
            string str_RetErrors = null;
            StringBuilder sbGroup = null;
            // Set only on the EVERYONE path. It switches the group filter below from GROUPNAME to
            // GROUPID.
            bool isEveryoneGroup = false;

            try
            {
                // Assigned first so the out parameter is set on every path. A successful search
                // leaves it empty.
                str_ResourceGroup = "";
                objSearch = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                // Created with the same session values as the search object, and used only on the
                // EVERYONE path.
                objGroupFacade = new GroupFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

                sbSerachXML = new StringBuilder(500);

                // string.Contains is an ordinal, case-sensitive substring test. "Sales,EVERYONE"
                // matches, but "everyone" does not. Any value holding the substring, such as
                // "EVERYONEX", also matches.
                if (!string.IsNullOrEmpty(str_Groups) && str_Groups.Contains("EVERYONE"))
                {
                    // Besides its return value, the call fills str_RetErrors through its ref
                    // argument. That ref text, not the return value, is what feeds the filter
                    // below.
                    str_FirstLevelgroupResultXML= objGroupFacade.GetFirstLevelgroups(ref str_RetErrors);
                    // A non-empty ref value is wrapped in parentheses and becomes the new
                    // str_Groups. For example, "a,b" becomes "(a,b)". The flag is also set, so the
                    // filter below compares GROUPID instead of GROUPNAME.
                    if (!string.IsNullOrEmpty(str_RetErrors))
                    {
                        sbGroup = new StringBuilder(100);
                        sbGroup.Append("(" + str_RetErrors + ")");
                        str_Groups = sbGroup.ToString();
                        isEveryoneGroup = true;
                    }
                    else
                    {
                        // Clearing str_Groups makes the next check skip the group filter. The
                        // search then returns every non-deleted group.
                        str_Groups = null;
                    }
                }

                // The fixed head selects GROUPID and GROUPNAME and sorts by GROUPNAME ascending.
                // It opens a FILTERLIST that stays open, so an optional group filter can go first
                // and the ISDELETED filter can follow in the same list.
                sbSerachXML.Append(@"<SEARCH>
                                                <SESSIONINFO SessionID='" + this.SessionID + "' UserID='" + this.UserID + "' TenantName='" + this.TenantName + "' Language='" + this.CurrentLanguage + @"'/>
                                                <TARGETOBJECT>GROUP</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                                <TARGETENTITY>
	                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>GROUPID</FIELDNAME>
	                                                        <ALIAS>GROUPID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
	                                                        <FIELDNAME>GROUPNAME</FIELDNAME>
	                                                        <ALIAS>GROUPNAME</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <SORTLIST>
                                                        <SORTEXPRESSION>
                                                            <SORTORDER>ASC</SORTORDER>
                                                            <COLUMNNAME>GROUPNAME</COLUMNNAME>
                                                        </SORTEXPRESSION>
                                                    </SORTLIST>                                                       
	                                                <FILTERLIST>");

                // With a null or empty list there is no group filter at all, and only the
                // ISDELETED filter below narrows the groups.
                if (!string.IsNullOrEmpty(str_Groups))
                {
                    if (!isEveryoneGroup)
                    {
                        // The caller's list goes in as a single IN value, after
                        // SecurityElement.Escape. For example, "R&D,Sales" is written as
                        // "R&amp;D,Sales". How the list is split into items is left to the search
                        // service.
                        sbSerachXML.Append(@"<FILTER>
			                                                <EXPRESSION>GROUPNAME</EXPRESSION>
			                                                <OPERATOR>IN</OPERATOR>
			                                                <EXPRESSIONVALUE>" + SecurityElement.Escape(str_Groups) + @"</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>");
                    }
                    else
                    {
                        // On the EVERYONE path the parenthesised ref text is matched against
                        // GROUPID. The parentheses are part of the value after escaping.
                        sbSerachXML.Append(@"<FILTER>
			                                                <EXPRESSION>GROUPID</EXPRESSION>
			                                                <OPERATOR>IN</OPERATOR>
			                                                <EXPRESSIONVALUE>" + SecurityElement.Escape(str_Groups) + @"</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>");
                    }
                }
                // The ISDELETED equal to 0 filter is appended on every call, so deleted groups are
                // never returned. This fragment also closes the FILTERLIST. It adds
                // GROUP_SUBGROUP, limited to non-deleted subgroups, and GROUP_MEMBERUSER, limited
                // to members whose STATUS equals ACTIVE case-insensitively, with six user fields
                // plus USERID. It then closes TARGETENTITY and SEARCH.
                sbSerachXML.Append(@"<FILTER>
										    <EXPRESSION>ISDELETED</EXPRESSION>
										    <OPERATOR>EQUALTO</OPERATOR>
										    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
										    <ISCASESENSITIVE>False</ISCASESENSITIVE>
									    </FILTER>
	                                                </FILTERLIST>
                                                    <RELATIONSHIP NAME='GROUP_SUBGROUP'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>GROUPID</FIELDNAME>
	                                                            <ALIAS>GROUPID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>GROUPNAME</FIELDNAME>
	                                                            <ALIAS>GROUPNAME</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <EXPRESSION>ISDELETED</EXPRESSION>
	                                                            <OPERATOR>EQUALTO</OPERATOR>
	                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
	                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>	                                                        
                                                            </FILTER>
                                                        </FILTERLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='GROUP_MEMBERUSER'>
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
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <EXPRESSION>STATUS</EXPRESSION>
	                                                            <OPERATOR>EQUALTO</OPERATOR>
	                                                            <EXPRESSIONVALUE>ACTIVE</EXPRESSIONVALUE>
	                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>		                                                        
                                                            </FILTER>
                                                        </FILTERLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                            </SEARCH>");



                // Runs the finished request. Errors come back through str_RetError rather than as
                // an exception.
                str_ResultXML = objSearch.GetHierarchialData(sbSerachXML.ToString(), ref str_RetError);

                // As in getActivityResources, only a null or empty result is treated as failure.
                // The error text is then copied to the out parameter.
                if (string.IsNullOrEmpty(str_ResultXML))
                {
                    str_ResourceGroup = str_RetError;
                }

                // The result is returned as it is, even when it is null or empty, so callers need
                // to read the out parameter to tell a failure apart.
                return str_ResultXML;

            }
            catch (Exception exp)
            {
                // Rethrows the caught exception. Nothing is handled or converted in this method.
                throw exp;
            }

        }

    }
}
