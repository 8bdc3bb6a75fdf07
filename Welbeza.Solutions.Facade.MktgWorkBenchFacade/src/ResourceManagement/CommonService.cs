/*
 * Builds XML search requests for projects, resource categories, standard holidays and weekends,
 * runs them through SearchConfiguration, and reshapes the result XML into TreeNode trees and flat
 * lists. It also reads, merges and saves per-control personalization filters. Every request and
 * facade is created from the session values the constructor copies into the instance, so an
 * instance needs no setup beyond construction and its methods can be called in any order. Tree
 * builders append to StringBuilders passed by ref, and trees are sorted on NodeData by
 * Helper.SortTree before being returned. Selected IDs are matched as substrings: project and
 * category IDs between commas, status IDs between STATUS_DELIMITOR.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using System.IO;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.InfrastructureFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
    /// <summary>
    /// Holds one session's identity and screen context and offers helpers that read it. No method
    /// other than the property setters changes the fields, so results depend only on the
    /// constructor's values and the arguments passed.
    /// </summary>
    class CommonService
    {
        /// <summary>
        /// Written into the SessionID attribute of every SESSIONINFO element and passed first to
        /// each facade constructor in this class.
        /// </summary>
        public string SessionID
        {
            get { return m_SessionID; }
            set { m_SessionID = value; }
        }

        /// <summary>
        /// Besides identifying the caller in searches, it is compared with the head and acting head
        /// USERID values in prepareResourceCatTreeNodes to decide which category nodes stay
        /// enabled.
        /// </summary>
        public string UserID
        {
            get { return m_UserID; }
            set { m_UserID = value; }
        }

        /// <summary>
        /// Also passed to Localization.GetString, so the All and Obsolete labels come from this
        /// tenant's resources.
        /// </summary>
        public string TenantName
        {
            get { return m_TenantName; }
            set { m_TenantName = value; }
        }

        public string Language
        {
            get { return m_Language; }
            set { m_Language = value; }
        }

        /// <summary>
        /// Mapped by Helper.GetColumnNameForSolution before being passed to the personalization
        /// read and update calls.
        /// </summary>
        public string SolutionName
        {
            get { return m_SolutionName; }
            set { m_SolutionName = value; }
        }

        /// <summary>
        /// Together with ControlID this keys the personalization record read in
        /// GetPersonalizationFilterXml and written in CreateUpdatePersonalizationFilters.
        /// </summary>
        public string ScreenName
        {
            get { return m_ScreenName; }
            set { m_ScreenName = value; }
        }

        public string ControlID
        {
            get { return m_ControlID; }
            set { m_ControlID = value; }
        }

        /// <summary>
        /// Read only by GetProjectStatusList, which looks for a direct root child Filter named
        /// PROJECTSTATUSLIST; a null or empty value leaves the status tree unmarked and unsorted.
        /// </summary>
        public string PersonalizationXML
        {
            get { return m_PersonalizationXML; }
            set { m_PersonalizationXML = value; }
        }
        /// <summary>
        /// Separates status IDs. GetProjects splits its status list on it, and SetSelectedAttribute
        /// looks for an ID with the delimiter on both sides, so $AL$A$AL$B$AL$ matches both A and B
        /// while A$AL$B matches neither.
        /// </summary>
        public const string STATUS_DELIMITOR = "$AL$";

        private string m_SessionID = null;
        private string m_UserID = null;
        private string m_TenantName = null;
        private string m_Language;
        /// <summary>
        /// This default is replaced in the constructor, which assigns the session's SolutionName
        /// without any check.
        /// </summary>
        private string m_SolutionName = "MarketingWorkBench";
        private string m_ScreenName;
        private string m_ControlID;
        private string m_PersonalizationXML;

        /// <summary>
        /// Copies every session value into the instance once. The fields are not read back from the
        /// session later, so changes made to the Session object after construction are not seen
        /// here.
        /// </summary>
        public CommonService(Session session)
        {
            SessionID = session.SessionID;
            UserID = session.UserID;
            Language = session.Language;
            TenantName = session.Tenant;
            SolutionName = session.SolutionName;
            ScreenName = session.ScreenName;
            ControlID = session.ControlID;
            PersonalizationXML = session.PersonalizationXML;
        }

        /// <summary>
        /// Turns a WORKFLOWPROCESSCOLLECTION document into a sorted TreeNodes tree and a
        /// ProjectList, both handed back through the out parameters; the return value is null on
        /// every path. It reads the same WORKFLOWPROCESS fields that GetProjects selects.
        /// SelectedProjectIDs is searched for each ID wrapped in commas, so it needs a comma before
        /// its first and after its last ID.
        /// </summary>
        public string GetProjectTreeXml(string ProjectXml, string SelectedProjectIDs, out string ProjectTreeXml, out string ProjectListXml)
        {
            string str_Return = null;
            XPathDocument xpdoc_Root = null;
            XPathNavigator xpnav_Root = null;
            StringBuilder sbr_Tree = null;
            StringBuilder sbr_ProjectList = null;

            ProjectTreeXml = null;
            ProjectListXml = null;

            // ProjectXml is loaded into a read-only XPathDocument. The queries below are relative
            // to the document node, so the root element must be WORKFLOWPROCESSCOLLECTION for any
            // project to be found.
            xpdoc_Root = new XPathDocument(new StringReader(ProjectXml));
            xpnav_Root = xpdoc_Root.CreateNavigator();
            // Both builders are opened here and closed below, so prepareProjectTreeNodes only
            // writes the nodes between the root tags.
            sbr_Tree = new StringBuilder("<TreeNodes>");
            sbr_ProjectList = new StringBuilder("<ProjectList>");

            // With no WORKFLOWPROCESS rows the All node is not written at all: the tree comes back
            // as <TreeNodes></TreeNodes> and the list as <ProjectList></ProjectList>.
            if (xpnav_Root.Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS").Count > 0)
            {
                prepareProjectTreeNodes(xpnav_Root, SelectedProjectIDs, ref sbr_Tree, ref sbr_ProjectList);
            }

            sbr_ProjectList.Append("</ProjectList>");
            sbr_Tree.Append("</TreeNodes>");
            string tempProjectTreeXml = sbr_Tree.ToString();
            // SortTree is given NodeData as the attribute to order on. The project list is not
            // passed through it and keeps the order of the search result.
            ProjectTreeXml = Helper.SortTree(tempProjectTreeXml, "NodeData");
            ProjectListXml = sbr_ProjectList.ToString();
            return str_Return;
        }

        /// <summary>
        /// Sets selected to true or false on every TreeNode below the top level of a TreeNodes
        /// document, then sorts on NodeData and returns the new XML. Top-level TreeNode elements
        /// are not touched, so they keep whatever selected value the input gave them.
        /// </summary>
        public string GetProjectStatusTreeXml(string ProjectStatusXml, string SelectedProjectStatusIDs)
        {
            XmlDocument xDoc_ProjectStatus = null;
            XmlNodeList xNList_TreeNode = null;

            xDoc_ProjectStatus = new XmlDocument();
            // With XmlResolver set to null, LoadXml does not fetch external DTDs or entities
            // referenced by the input.
            xDoc_ProjectStatus.XmlResolver = null;
            xDoc_ProjectStatus.LoadXml(ProjectStatusXml);

            // The path starts at the children of the top-level nodes; SetSelectedAttribute then
            // recurses into every deeper level from there.
            xNList_TreeNode = xDoc_ProjectStatus.SelectNodes("TreeNodes/TreeNode/TreeNode");
            foreach (XmlElement tn in xNList_TreeNode)
            {
                SetSelectedAttribute(SelectedProjectStatusIDs, tn);
            }

            // The parameter is reused to hold the serialised document before it is sorted.
            ProjectStatusXml = xDoc_ProjectStatus.OuterXml;
            ProjectStatusXml = Helper.SortTree(ProjectStatusXml, "NodeData");
            return ProjectStatusXml;
        }

        /// <summary>
        /// Marks one node and, recursively, every descendant TreeNode. A node is selected when its
        /// NodeData wrapped in STATUS_DELIMITOR occurs in the list; for example NodeData X is
        /// selected by $AL$X$AL$ but not by $AL$XY$AL$, because the closing delimiter must follow X
        /// directly. A null list throws NullReferenceException on IndexOf, while an empty list
        /// marks every node false.
        /// </summary>
        private void SetSelectedAttribute(string SelectedProjectStatusIDs, XmlElement TreeNode)
        {
            string str_ProjectStatusID = TreeNode.GetAttribute("NodeData");
            if (SelectedProjectStatusIDs.IndexOf(STATUS_DELIMITOR + str_ProjectStatusID + STATUS_DELIMITOR) >= 0)
            {
                TreeNode.SetAttribute("selected", "true");
            }
            else
            {
                TreeNode.SetAttribute("selected", "false");
            }
            // The relative path selects only direct TreeNode children, and each child's own call
            // reaches its children in turn.
            foreach (XmlElement trn in TreeNode.SelectNodes("TreeNode"))
            {
                SetSelectedAttribute(SelectedProjectStatusIDs, trn);
            }
        }

        /// <summary>
        /// Searches WORKFLOWPROCESS rows for projects whose status, type and manager match and
        /// whose dates overlap the window. The facade's status string is returned, and the result
        /// XML comes back through SearchResult. Both dates go through Helper.ConvertStringToDateXML
        /// before they are placed in the filters.
        /// </summary>
        public string GetProjects(string StartDate, string UptoDate, string ProjectStatuses, string ProjectTypeIDs, string ProjectPMAPMIDs, out string SearchResult)
        {
            SearchConfiguration sgfct_SearchConfiguration = null;
            StringBuilder sbr_Search = null;
            string str_DataOutput = null;
            string str_StartDate = Helper.ConvertStringToDateXML(StartDate);
            string str_UptoDate = Helper.ConvertStringToDateXML(UptoDate);
            // Splitting on a string array lets the multi-character delimiter be used as one
            // separator rather than as separate characters.
            string[] separatingStrings = { STATUS_DELIMITOR };
            StringBuilder sb_StatusIDs = new StringBuilder();
            // Empty entries are kept, so a leading, trailing or doubled delimiter yields an empty
            // value that becomes '' in the IN list. An empty ProjectStatuses produces ('') and a
            // null one throws NullReferenceException here.
            String[] str_arr_Stautus = ProjectStatuses.Split(separatingStrings, StringSplitOptions.None);

            // Produces a quoted IN list. Leaving aside what EncodeSpecialCharacters does to each
            // item, Open$AL$Won't Do becomes ('Open','Won''t Do').
            sb_StatusIDs.Append("(");
            foreach (string str_Status in str_arr_Stautus)
            {
                string str_TempStatus = str_Status;
                // Single quotes are doubled before encoding so a status containing one cannot
                // close the quoted literal early.
                if (str_TempStatus.Contains('\''))
                {
                    str_TempStatus = str_Status.Replace("'", "''");
                }
                ALSpecialCharHandling.EncodeSpecialCharacters(ref str_TempStatus);
                // A length above one means an item already follows the opening parenthesis, so
                // commas go only between items.
                if (sb_StatusIDs.Length > 1)
                {
                    sb_StatusIDs.Append(",");
                }
                sb_StatusIDs.Append("'").Append(str_TempStatus).Append("'");
            }
            sb_StatusIDs.Append(")");
            // An out parameter must be assigned before it can be passed on by ref to
            // GetHierarchialData below.
            SearchResult = null;

            // The initial capacity only presizes the builder; longer requests still grow it.
            sbr_Search = new StringBuilder(5000);
            sbr_Search.Append("<SEARCH>");
            sbr_Search.Append("<TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>");
            sbr_Search.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            sbr_Search.Append("<SEARCHALLFACETS>False</SEARCHALLFACETS>");
            sbr_Search.Append("<AUTHORIZATIONREQUIRED>True</AUTHORIZATIONREQUIRED>");
            // The session values go into single-quoted attributes of SESSIONINFO, ahead of
            // TARGETENTITY.
            sbr_Search.AppendFormat("<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>", SessionID, UserID, TenantName, Language);
            sbr_Search.Append("<TARGETENTITY>");
            // Format items: {0} is the quoted status list, {1} is ProjectTypeIDs as given with no
            // added parentheses, {2} is ProjectPMAPMIDs inside parentheses the template adds and
            // is used by both manager filters, and {3} and {4} are the converted dates used by all
            // four date filters. Because this text goes through AppendFormat, any literal brace
            // added to it must be doubled.
            sbr_Search.AppendFormat(@"<SELECTLIST>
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
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <FILTERID>1</FILTERID>
                                                    <EXPRESSION>WORKFLOWCATEGORY</EXPRESSION>
	                                                <OPERATOR>EQUALTO</OPERATOR>
	                                                <EXPRESSIONVALUE>PROJECT</EXPRESSIONVALUE>
	                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <RELATIONSHIPNAME>WORKFLOWPROCESS_WORKFLOWINFORMATION</RELATIONSHIPNAME>
                                                </FILTER>
                                                <FILTER>
                                                    <FILTERID>2</FILTERID>
                                                    <EXPRESSION>STATUS</EXPRESSION>
	                                                <OPERATOR>IN</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                        {0}
                                                    </EXPRESSIONVALUE>
	                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                                <FILTER>
                                                    <FILTERID>3</FILTERID>
                                                    <EXPRESSION>PROCESSDEFINITIONID</EXPRESSION>
	                                                <OPERATOR>IN</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                        {1}
                                                    </EXPRESSIONVALUE>
	                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <RELATIONSHIPNAME>PROCESS_INFORMATION</RELATIONSHIPNAME>
                                                </FILTER>
                                                <FILTER>
                                                    <FILTERID>4</FILTERID>
                                                    <EXPRESSION>USERID</EXPRESSION>
	                                                <OPERATOR>IN</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                        ({2})
                                                    </EXPRESSIONVALUE>
	                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <RELATIONSHIPNAME>PROJECTMANAGER</RELATIONSHIPNAME>
                                                </FILTER>
                                                <FILTER>
                                                    <FILTERID>5</FILTERID>
                                                    <EXPRESSION>USERID</EXPRESSION>
	                                                <OPERATOR>IN</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                        ({2})
                                                    </EXPRESSIONVALUE>
	                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <RELATIONSHIPNAME>ACTINGPROJECTMANAGER</RELATIONSHIPNAME>
                                                </FILTER>

                                               <FILTER>
                                                    <FILTERID>6</FILTERID>
                                                    <EXPRESSION>STARTDATE</EXPRESSION>
                                                    <OPERATOR>INRANGE</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                      <VALUE  Order='1'>{3}</VALUE>
                                                      <VALUE  Order='2'>{4}</VALUE>
                                                    </EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                                <FILTER>
                                                    <FILTERID>7</FILTERID>
                                                    <EXPRESSION>DUEDATE</EXPRESSION>
                                                    <OPERATOR>INRANGE</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                      <VALUE  Order='1'>{3}</VALUE>
                                                      <VALUE  Order='2'>{4}</VALUE>
                                                    </EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                                <FILTER>
                                                    <FILTERID>8</FILTERID>
                                                    <EXPRESSION>STARTDATE</EXPRESSION>
                                                    <OPERATOR>LESSTHANEQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                      <VALUE>
                                                        {3}
                                                      </VALUE>
                                                    </EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                                 <FILTER>
                                                    <FILTERID>9</FILTERID>
                                                    <EXPRESSION>DUEDATE</EXPRESSION>
                                                    <OPERATOR>GREATERTHANEQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                      <VALUE>
                                                        {4}
                                                      </VALUE>
                                                    </EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                               <FILTERCOMBINATION>((1)AND(2)AND(3)AND((4)OR(5))AND((6)OR(7)OR(((8)AND(9))) )</FILTERCOMBINATION>
                                            </FILTERLIST>
                                        </TARGETENTITY>
                                    </SEARCH>",
                                    sb_StatusIDs.ToString(),
                                    ProjectTypeIDs,
                                    ProjectPMAPMIDs,
                                    str_StartDate,
                                    str_UptoDate);
            // The FILTERCOMBINATION requires the PROJECT category, a listed status, a listed type
            // and a listed manager or acting manager. It also requires one of three date cases:
            // the start date lies in the window, the due date lies in it, or the project starts on
            // or before the window start and is due on or after its end. Together these keep
            // projects that start in the window, finish in it, or span it.
            sgfct_SearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, Language);
            //Perform Search
            str_DataOutput = sgfct_SearchConfiguration.GetHierarchialData(sbr_Search.ToString(), ref SearchResult);
            // The facade's status string is returned unchanged; elsewhere in this class an empty
            // value is treated as success.
            return str_DataOutput;
        }
        /// <summary>
        /// Searches all resource categories with level, path and obsolete flag, plus the
        /// RESOURCEDEFID of related resources whose ISUNKNOWNRESOURCE is 1. It returns one
        /// ResourceCategories element holding a sorted tree under an All node and a flat
        /// ResourceCategoryList. When isResCatHeadCheckReqd is true, head and acting head users are
        /// fetched too, and categories the current user heads in neither role are disabled and
        /// cannot be selected. A non-empty status from the search is returned instead of XML.
        /// </summary>
        public string GetAllResourceCategories(string SelResCatIDList, bool isResCatHeadCheckReqd)
        {
            SearchConfiguration sgfct_SearchConfiguration = null;
            StringBuilder stb_Search = null;
            string stb_SearchOut = null;
            string str_TreeDataOutput = null;
            XPathDocument xpDoc_ResourceCatSearchOP = null;
            XPathNavigator xpnav_SearchOPXml = null;
            StringBuilder sb_TreeXML = null;
            StringBuilder sb_ResCatXML = null;

            stb_Search = new StringBuilder(5000);
            stb_Search.Append("<SEARCH>");
            stb_Search.Append("<TARGETOBJECT>RESOURCECAT</TARGETOBJECT>");
            stb_Search.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            stb_Search.Append("<SEARCHALLFACETS>False</SEARCHALLFACETS>");
            stb_Search.Append("<AUTHORIZATIONREQUIRED>True</AUTHORIZATIONREQUIRED>");
            // Same SESSIONINFO layout as in GetProjects, built from this instance's session
            // values.
            stb_Search.AppendFormat("<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>", SessionID, UserID, TenantName, Language);

            stb_Search.Append("<TARGETENTITY>");
            // This template has no format items, but it still passes through AppendFormat, so any
            // brace added to it must be doubled.
            stb_Search.AppendFormat(@"<SELECTLIST>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>RESOURCECATID</FIELDNAME>
	                                                    <ALIAS>RESOURCECATID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>RESOURCECATNAME</FIELDNAME>
	                                                    <ALIAS>RESOURCECATNAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>RESCATLEVEL</FIELDNAME>
	                                                    <ALIAS>RESCATLEVEL</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>RESCATPATH</FIELDNAME>
	                                                    <ALIAS>RESCATPATH</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>ISOBSOLETE</FIELDNAME>
	                                                    <ALIAS>ISOBSOLETE</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='RESOURCECAT_RESOURCE'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>RESOURCEDEFID</FIELDNAME>
                                                            <ALIAS>RESOURCEDEFID</ALIAS>
                                                        </EXPRESSION>                                                        
                                                    </SELECTLIST>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>ISUNKNOWNRESOURCE</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>                                                    
                                                </RELATIONSHIP>");

            // prepareResourceCatTreeNodes reads RESOURCECATHEAD/USER/USERID and
            // ACTINGRESOURCECATHEAD/USER/USERID only when the same flag is true, so these
            // relationships are requested only in that case.
            if (isResCatHeadCheckReqd)
            {
                stb_Search.Append(@"<RELATIONSHIP NAME='RESOURCECATHEAD'>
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
                                            </RELATIONSHIP>");
            }
            // TARGETENTITY and SEARCH are closed after the optional relationships, so the request
            // is well formed with or without them.
            stb_Search.Append("</TARGETENTITY></SEARCH>");

            sgfct_SearchConfiguration = new Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration(SessionID, UserID, TenantName, Language);

            // The result XML is written into stb_SearchOut. The returned string is checked next:
            // null or empty is taken as success, anything else is returned to the caller.
            str_TreeDataOutput = sgfct_SearchConfiguration.GetHierarchialData(stb_Search.ToString(), ref stb_SearchOut);

            if (string.IsNullOrEmpty(str_TreeDataOutput))
            {
                // The result root is expected to contain RESOURCECATCOLLECTION, which the
                // recursive helper queries from this navigator.
                xpDoc_ResourceCatSearchOP = new XPathDocument(new StringReader(stb_SearchOut));
                xpnav_SearchOPXml = xpDoc_ResourceCatSearchOP.CreateNavigator();
                sb_TreeXML = new StringBuilder();
                sb_ResCatXML = new StringBuilder();

                sb_TreeXML.Append("<TreeNodes>");
                // The root All node uses a localized label, encoded before it goes into a
                // single-quoted attribute, and always has Value 0 and selected False.
                string str_Value = Localization.GetString("ALResource", TenantName, "All_Shared");
                ALSolutionCommon.EncodeSpecialCharacters(ref str_Value);
                sb_TreeXML.AppendFormat("<TreeNode NodeData='{0}' Value='{1}' selected='False' toggleChildsonChange='true'>", str_Value, "0");
                sb_ResCatXML.Append("<ResourceCategoryList>");
                // Recursion starts at level 0 with no parent path. Level-0 categories become
                // children of the All node and deeper ones nest under the category whose path they
                // extend.
                prepareResourceCatTreeNodes(xpnav_SearchOPXml, ref sb_TreeXML, ref sb_ResCatXML, 0, SelResCatIDList, null, isResCatHeadCheckReqd);
                sb_ResCatXML.Append("</ResourceCategoryList>");
                sb_TreeXML.Append("</TreeNode>");
                sb_TreeXML.Append("</TreeNodes>");
            }
            else
                return str_TreeDataOutput;

            // Only the tree is sorted. The category list keeps the order in which the recursion
            // placed categories, each parent followed by its whole subtree.
            string output = sb_TreeXML.ToString();
            output = Helper.SortTree(output, "NodeData");
            // Tree and list are joined inside one root so a caller gets both from a single string.
            return ("<ResourceCategories>" + output + sb_ResCatXML.ToString() + "</ResourceCategories>");
        }

        /// <summary>
        /// Loads the project status hierarchy as tree XML and, when that worked and personalization
        /// XML is present, marks the statuses saved under the PROJECTSTATUSLIST filter and sorts
        /// the tree. The status string from GetProjectStatusNH is not passed on: the caller
        /// receives ProjectStatusXml, holding whatever that call or the marking step left in it.
        /// </summary>
        public string GetProjectStatusList(out string ProjectStatusXml)
        {
            ProjectStatusXml = null;
            // GetProjectStatusNH assigns the out value itself, so the assignment above only
            // matters if that call throws.
            string str_Return = GetProjectStatusNH(out ProjectStatusXml);
            if (string.IsNullOrEmpty(str_Return))
            {
                if (!string.IsNullOrEmpty(this.PersonalizationXML))
                {
                    string personalisedStatus = "";
                    XDocument xdoc_PersonalisationXml = null;
                    // PersonalizationXML must be well-formed XML here, or XDocument.Parse throws.
                    xdoc_PersonalisationXml = XDocument.Parse(PersonalizationXML);
                    // The filter is looked up among the root's direct children by its Name
                    // attribute.
                    XElement x_Person = xdoc_PersonalisationXml.Root.XPathSelectElement("Filter[@Name='PROJECTSTATUSLIST']");
                    if (x_Person != null)
                    {
                        personalisedStatus = x_Person.Value;
                        Welbeza.ALSpecialCharHandling.DecodeSpecialCharacters(personalisedStatus);
                        // Wrapping the saved text in the delimiter lets its first and last status
                        // pass the delimiter-on-both-sides test in SetSelectedAttribute; for
                        // example A$AL$B becomes $AL$A$AL$B$AL$.
                        personalisedStatus = STATUS_DELIMITOR + personalisedStatus + STATUS_DELIMITOR;
                    }
                    // When no PROJECTSTATUSLIST filter exists the list stays empty, so every node
                    // below the top level is marked false, and the tree is still sorted.
                    ProjectStatusXml = this.GetProjectStatusTreeXml(ProjectStatusXml, personalisedStatus);
                }
            }
            return ProjectStatusXml;
        }

        /// <summary>
        /// Fetches one fixed hierarchy through GetNHByID, passing the ID literal as it stands; the
        /// tree XML comes back through the out parameter.
        /// </summary>
        public string GetProjectStatusNH(out string ProjectStatusXML)
        {
            ProjectStatusXML = null;
            return GetNHByID("17005503855357", out ProjectStatusXML);
        }

        /// <summary>
        /// Same pattern as GetProjectStatusNH with a different fixed ID, and with no selection
        /// marking or sorting afterwards.
        /// </summary>
        public string GetProjectFisCalYeaNH(out string ProjectFisCalYeaNH)
        {
            ProjectFisCalYeaNH = null;
            return GetNHByID("266306075813748", out ProjectFisCalYeaNH);
        }

        /// <summary>
        /// Reads the hierarchy with the given ID through NHFacade and, only when that read returns
        /// an empty status, converts its XML into tree XML with a second NHFacade call. NHXML is
        /// both the input and the output of that second call, so on success it holds the tree XML
        /// and on failure it holds whatever the first call left. The returned string is the status
        /// of whichever call ran last.
        /// </summary>
        public string GetNHByID(string NHID, out string NHXML)
        {
            NHXML = null;
            string tempStr = null;
            // One facade instance serves both calls, built from this instance's session values.
            NHFacade ola_NHFacade = new NHFacade(SessionID, UserID, TenantName, Language);
            tempStr = ola_NHFacade.GetNamedHierarchyValues(NHID, true, ref NHXML);
            if (string.IsNullOrEmpty(tempStr))
                tempStr = ola_NHFacade.prepareTreeXMLFromNamedHierarchy(NHXML, "", true, out NHXML);
            return tempStr;
        }

        /// <summary>
        /// Fetches one country's standard holidays for a year together with its weekend days in a
        /// single SEARCHCOLLECTION request. It returns a Holidays element whose every attribute
        /// lists the weekend days and whose Event children describe holidays, with events on
        /// identical dates merged. Unlike the other holiday methods, it throws a plain Exception
        /// carrying the status text when the search reports one.
        /// </summary>
        public string GetSTDHolidaysAndWeekends(string year, string Country)
        {
            StringBuilder sbr_Search = null;
            string str_DataOutput = null;
            SearchConfiguration sgfct_SearchConfiguration = null;
            string strHolidayOutput = null;
            XDocument xd_HolidayOutput = null;
            string F_startDate = null;
            string F_endDate = null;
            string F_desc = null;
            string F_weekEnd = "";
            string F_holidayID = "";
            string F_reason = "";
            StringBuilder sb_OutputXML = null;
            IEnumerable<XElement> ieXElement2 = null;
            IEnumerable<XElement> ieXElement1 = null;


            sbr_Search = new StringBuilder();
            sbr_Search.Append("<SEARCHCOLLECTION>");
            // SESSIONINFO is given once for the whole collection rather than inside each SEARCH.
            sbr_Search.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>", Language, TenantName, UserID, SessionID);
            /**********************STDHOLIDAYS************************/
            sbr_Search.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>STDHOLIDAYS</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>                                                
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                        <FIELDNAME>STDHOLIDAYSID</FIELDNAME>
		                                                        <ALIAS>STDHOLIDAYSID</ALIAS>
                                                        </EXPRESSION>
                                                            <EXPRESSION>
		                                                        <FIELDNAME>COUNTRY</FIELDNAME>
		                                                        <ALIAS>COUNTRY</ALIAS>
                                                        </EXPRESSION>                                                           
                                                        <EXPRESSION>	                            
                                                                <FIELDNAME>FROMDATE</FIELDNAME>
		                                                        <ALIAS>FROMDATE</ALIAS>
                                                        </EXPRESSION>	
                                                        <EXPRESSION>
                                                                <FIELDNAME>REASON</FIELDNAME>
		                                                        <ALIAS>REASON</ALIAS>
                                                        </EXPRESSION>	
                                                        <EXPRESSION>
                                                                <FIELDNAME>TODATE</FIELDNAME>
		                                                        <ALIAS>TODATE</ALIAS>
                                                        </EXPRESSION>	                                                                                                                                                                                                                                           	             
                                                    </SELECTLIST>
                                                    <FILTERLIST>                                       
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>COUNTRY</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                        <FILTER>
                                                            <FILTERID>2</FILTERID>
                                                            <EXPRESSION>FROMDATE</EXPRESSION>
                                                            <OPERATOR>GREATERTHANEQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>
                                                                <VALUE>
	                                                                <DAY>1</DAY>
                                                                    <MONTH>1</MONTH>
                                                                    <YEAR>{1}</YEAR>
                                                                </VALUE>
                                                            </EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                        </FILTER>
                                                        <FILTER>
                                                            <FILTERID>3</FILTERID>
                                                            <EXPRESSION>TODATE</EXPRESSION>
                                                            <OPERATOR>LESSTHANEQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>
                                                                <VALUE>
	                                                                <DAY>31</DAY>
                                                                    <MONTH>12</MONTH>
                                                                    <YEAR>{1}</YEAR>
                                                                </VALUE>
                                                            </EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                        </FILTER>   
                                                        <FILTERCOMBINATION>((1)AND((2)OR(3)))</FILTERCOMBINATION>
                                                    </FILTERLIST>                                                                                                                                                                                                                                                                                                         
                                                </TARGETENTITY>
                                                </SEARCH>",
                                        Country,
                                        year);
            /************************WEEKEND*******************************************/
            sbr_Search.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>WEEKENDS</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>                                                
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                        <FIELDNAME>WEEKENDSID</FIELDNAME>
		                                                        <ALIAS>WEEKENDSID</ALIAS>
                                                        </EXPRESSION>
                                                            <EXPRESSION>
		                                                        <FIELDNAME>COUNTRY</FIELDNAME>
		                                                        <ALIAS>COUNTRY</ALIAS>
                                                        </EXPRESSION>                                                           
                                                        <EXPRESSION>	                            
                                                                <FIELDNAME>WEEKENDDAY</FIELDNAME>
		                                                        <ALIAS>WEEKENDDAY</ALIAS>
                                                        </EXPRESSION>                                                                                                                                                                    	             
                                                    </SELECTLIST>
                                                    <FILTERLIST>
		                                                <FILTER>
			                                                <FILTERID>1</FILTERID>
			                                                <EXPRESSION>COUNTRY</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>
	                                                </FILTERLIST>                                                                                                                                                                                                                                                                                                         
                                                </TARGETENTITY>
                                                </SEARCH>", Country);
            /*****************************************************************************/
            sbr_Search.Append("</SEARCHCOLLECTION>");
            // The holiday search keeps rows for Country whose FROMDATE is on or after 1 January of
            // year or whose TODATE is on or before 31 December of it; the weekend search filters
            // on country only. Country and year are inserted as they are, and year goes into the
            // YEAR element of both date filters.
            sgfct_SearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, Language);
            //Perform Search
            str_DataOutput = sgfct_SearchConfiguration.GetHierarchialDataEx(sbr_Search.ToString(), ref strHolidayOutput);

            if (string.IsNullOrEmpty(str_DataOutput))
            {
                // Parsing happens only on the success path; a failing search goes straight to the
                // throw.
                xd_HolidayOutput = XDocument.Parse(strHolidayOutput);
                // Weekend days are joined with commas in result order; rows with days A and B give
                // A,B,.
                IEnumerable<XElement> ieXElement3 = xd_HolidayOutput.Root.XPathSelectElements("WEEKENDSCOLLECTION/WEEKENDS");
                foreach (XElement weekEnd in ieXElement3)
                {
                    F_weekEnd += weekEnd.Element("WEEKENDDAY").Value + ",";
                }
                // Drops the trailing comma. With no weekend rows the string stays empty and
                // Substring is not called, since a length of zero would give it a negative length.
                if (F_weekEnd.Length > 0)
                    F_weekEnd = F_weekEnd.Substring(0, F_weekEnd.Length - 1);

                // The every attribute carries the weekend days for the whole Holidays element
                // rather than one Event per weekend.
                sb_OutputXML = new StringBuilder();
                //All in that event which are part of Weekends
                sb_OutputXML.AppendFormat("<Holidays every='{0}'>", F_weekEnd);
                ieXElement2 = xd_HolidayOutput.Root.XPathSelectElements("STDHOLIDAYSCOLLECTION/STDHOLIDAYS");
                foreach (XElement stdHoliday in ieXElement2)
                {
                    F_reason = "";
                    // Helper.ConvertDateXMLToString turns each date element back into a string.
                    // The reason is encoded because it goes into a single-quoted attribute built
                    // by concatenation.
                    F_startDate = Helper.ConvertDateXMLToString(stdHoliday.Element("FROMDATE"));
                    F_endDate = Helper.ConvertDateXMLToString(stdHoliday.Element("TODATE"));
                    F_holidayID = stdHoliday.Element("STDHOLIDAYSID").Value;
                    F_reason = stdHoliday.Element("REASON").Value;
                    ALSolutionCommon.EncodeSpecialCharacters(ref F_reason);
                    // Events are first written one per holiday row; the pass below folds events
                    // that share both dates.
                    sb_OutputXML.Append("<Event id='" + F_holidayID + "' startdate='" + F_startDate + "' enddate='" + F_endDate + "' reason='" + F_reason + "'/>");
                }
                sb_OutputXML.Append("</Holidays>");

                XmlDocument xd_OutputXML = new XmlDocument();
                // Reloaded as an XmlDocument because its navigators are editable, which the merge
                // pass needs in order to add DeleteNode attributes and rewrite reasons.
                xd_OutputXML.LoadXml(sb_OutputXML.ToString());

                // Merge pass: each Event not yet marked is compared with every Event that has the
                // same startdate and enddate, itself included. Each match with a reason different
                // from the running text is appended to it and marked DeleteNode=Yes, and the
                // running text is then written back. With two events on one date, reasons X and Y,
                // the first ends with reason X,Y and the second is removed. When every event on a
                // date has the same reason, none is marked and all stay.
                XPathNodeIterator xpDocIter = xd_OutputXML.DocumentElement.CreateNavigator().Select("Event");
                XPathNodeIterator xpDocIter_Child = null;

                while (xpDocIter.MoveNext())
                {
                    string F_startDate_L = null, F_endDate_L = null;

                    // An event already folded into another is skipped. The successful
                    // MoveToAttribute left the navigator on the attribute, so MoveToParent returns
                    // it to the element before the iterator moves on.
                    if (xpDocIter.Current.MoveToAttribute("DeleteNode", ""))
                    {
                        xpDocIter.Current.MoveToParent();
                        continue;
                    }
                    
                    F_startDate_L = xpDocIter.Current.GetAttribute("startdate", "");
                    F_endDate_L = xpDocIter.Current.GetAttribute("enddate", "");

                    // The XPath is searched from the document root with the current event's dates,
                    // so it finds the current event itself; its own reason is equal and is skipped
                    // below.
                    xpDocIter_Child = xd_OutputXML.CreateNavigator().Select("Holidays/Event [@startdate='" + F_startDate_L + "' and @enddate='" + F_endDate_L + "']");
                    // The running reason starts as the current event's own reason and grows as
                    // matches are folded in.
                    string F_reason_L = xpDocIter.Current.GetAttribute("reason", "");
                    while (xpDocIter_Child.MoveNext())
                    {
                        string F_reason_inner = "";
                        F_reason_inner = xpDocIter_Child.Current.GetAttribute("reason", "");
                        // Equality uses the current culture. An equal reason is neither appended
                        // nor marked.
                        if (string.Equals(F_reason_L, F_reason_inner, StringComparison.CurrentCulture))
                        {
                            continue;
                        }


                        // Each differing reason is appended with a comma, in document order of the
                        // matches.
                        F_reason_L = F_reason_L + "," + F_reason_inner;
                        // A failed MoveToAttribute leaves the navigator on the element, so
                        // CreateAttribute in the else branch adds the marker to the event itself.
                        if (xpDocIter_Child.Current.MoveToAttribute("DeleteNode", ""))
                        {
                            xpDocIter_Child.Current.SetValue("Yes");
                        }
                        else
                        {
                            xpDocIter_Child.Current.CreateAttribute("", "DeleteNode", "", "Yes");
                        }

                    }
                    // Every Event was written with a reason attribute, so this move finds it; the
                    // merged text is written and the navigator is returned to the element.
                    if (xpDocIter.Current.MoveToAttribute("reason", ""))
                    {
                        xpDocIter.Current.SetValue(F_reason_L);
                        xpDocIter.Current.MoveToParent();
                    }
                }
                // Marked events are removed only after both loops, so the iterators above walk an
                // unchanged set of elements. The nodes are then detached from the Holidays root,
                // from the last match back to the first.
                XmlNodeList nodeList = xd_OutputXML.DocumentElement.SelectNodes("Event [@DeleteNode='Yes']");                                
                //delete marked nodes
                XmlNode nodeParent = xd_OutputXML.SelectSingleNode("Holidays");

                for (int i = nodeList.Count - 1; i >= 0; i--)
                {
                    nodeParent.RemoveChild(nodeList[i]);
                }
                // The document keeps the weekend list on the root and the surviving, merged events
                // beneath it.
                return xd_OutputXML.OuterXml;
            }
            else
                throw new Exception(str_DataOutput);
        }
        /// <summary>
        /// Fetches standard holidays and weekends for the listed countries within a date range and
        /// returns them grouped per country by PrepareHolidayAndWeekEndXml. The country names
        /// become one quoted IN list that both searches share.
        /// </summary>
        public string GetUserSTDHolidaysAndWeekends(string startDate, string endDate, List<string> CountryNamesList)
        {
            StringBuilder sbr_Search = null;
            string str_DataOutput = null;
            SearchConfiguration sgfct_SearchConfiguration = null;
            string strHolidayOutput = null;
            StringBuilder sb_CountryList = new StringBuilder();
            // Parentheses are added only for a non-empty list; an empty list leaves both IN
            // filters with an empty value.
            if (CountryNamesList.Count > 0)
                sb_CountryList.Append("(");
            foreach (string countryName in CountryNamesList)
            {
                string temp = countryName;
                // Each name is decoded, has its single quotes doubled, and is encoded again before
                // being quoted.
                ALSolutionCommon.DecodeSpecialCharacters(ref temp);
                if (temp.Contains('\''))
                {
                    temp = countryName.Replace("'", "''");
                }
                ALSolutionCommon.EncodeSpecialCharacters(ref temp);
                // As in GetProjects, a length above one means an item is already present, so
                // commas go only between items.
                if (sb_CountryList.Length > 1)
                    sb_CountryList.Append(",");
                sb_CountryList.Append("'").Append(temp).Append("'");
            }
            if (sb_CountryList.Length > 1)
                sb_CountryList.Append(")");
            // Both dates are converted to the date XML form, and the parameters are reused to hold
            // the converted values.
            startDate = Helper.ConvertStringToDateXML(startDate);
            endDate = Helper.ConvertStringToDateXML(endDate);
            // The filter list is built separately and inserted into the holiday search as a format
            // argument, so nothing in it is read as a format item. It keeps holidays in the listed
            // countries whose FROMDATE is on or after startDate or whose TODATE is before endDate.
            StringBuilder sbCond = new StringBuilder();
            sbCond.AppendFormat(@"<FILTERLIST>                                       
                                    <FILTER>
                                        <FILTERID>1</FILTERID>
                                        <EXPRESSION>COUNTRY</EXPRESSION>
                                        <OPERATOR>IN</OPERATOR>
                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                    </FILTER>	                                                
                                    <FILTER>
                                        <FILTERID>2</FILTERID>
                                        <EXPRESSION>FROMDATE</EXPRESSION>
                                        <OPERATOR>GREATERTHANEQUALTO</OPERATOR>
                                        <EXPRESSIONVALUE>
	                                        <VALUE>
		                                        {1}
	                                        </VALUE>
                                        </EXPRESSIONVALUE>
                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                    </FILTER>
                                    <FILTER>
                                        <FILTERID>3</FILTERID>
                                        <EXPRESSION>TODATE</EXPRESSION>
                                        <OPERATOR>LESSTHAN</OPERATOR>
                                        <EXPRESSIONVALUE>
	                                        <VALUE>
		                                        {2}                                                                   
	                                        </VALUE>
                                        </EXPRESSIONVALUE>
                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                    </FILTER>
                                    <FILTERCOMBINATION>((1)AND((2)OR(3)))</FILTERCOMBINATION>
                                </FILTERLIST>",
                                        sb_CountryList.ToString(),
                                        startDate,
                                        endDate);
            sbr_Search = new StringBuilder();
            sbr_Search.Append("<SEARCHCOLLECTION>");
            // One SESSIONINFO serves both searches in the collection.
            sbr_Search.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>", Language, TenantName, UserID, SessionID);
            /**********************STDHOLIDAYS************************/
            sbr_Search.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>STDHOLIDAYS</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>                                                
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
	                                                <EXPRESSION>
		                                                    <FIELDNAME>STDHOLIDAYSID</FIELDNAME>
		                                                    <ALIAS>STDHOLIDAYSID</ALIAS>
                                                    </EXPRESSION>
                                                        <EXPRESSION>
		                                                    <FIELDNAME>COUNTRY</FIELDNAME>
		                                                    <ALIAS>COUNTRY</ALIAS>
                                                    </EXPRESSION>                                                           
                                                    <EXPRESSION>	                            
                                                            <FIELDNAME>FROMDATE</FIELDNAME>
		                                                    <ALIAS>FROMDATE</ALIAS>
                                                    </EXPRESSION>	
                                                    <EXPRESSION>
                                                            <FIELDNAME>REASON</FIELDNAME>
		                                                    <ALIAS>REASON</ALIAS>
                                                    </EXPRESSION>	
                                                    <EXPRESSION>
                                                            <FIELDNAME>TODATE</FIELDNAME>
		                                                    <ALIAS>TODATE</ALIAS>
                                                    </EXPRESSION>	                                                                                                                                                                                                                                           	             
                                                </SELECTLIST>
                                                {0}                                                                                                                                                                                                                                                                                                            
                                            </TARGETENTITY>
                                            </SEARCH>",
                                        sbCond.ToString());
            /************************WEEKEND*******************************************/

            sbr_Search.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>WEEKENDS</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>                                                
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
	                                                <EXPRESSION>
		                                                    <FIELDNAME>WEEKENDSID</FIELDNAME>
		                                                    <ALIAS>WEEKENDSID</ALIAS>
                                                    </EXPRESSION>
                                                        <EXPRESSION>
		                                                    <FIELDNAME>COUNTRY</FIELDNAME>
		                                                    <ALIAS>COUNTRY</ALIAS>
                                                    </EXPRESSION>                                                           
                                                    <EXPRESSION>	                            
                                                            <FIELDNAME>WEEKENDDAY</FIELDNAME>
		                                                    <ALIAS>WEEKENDDAY</ALIAS>
                                                    </EXPRESSION>                                                                                                                                                                    	             
                                                </SELECTLIST>
                                                <FILTERLIST>
		                                            <FILTER>
			                                            <FILTERID>1</FILTERID>
			                                            <EXPRESSION>COUNTRY</EXPRESSION>
			                                            <OPERATOR>IN</OPERATOR>
			                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
			                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                            </FILTER>
	                                            </FILTERLIST>                                                                                                                                                                                                                                                                                                         
                                            </TARGETENTITY>
                                            </SEARCH>",
                                        sb_CountryList.ToString());
            /*****************************************************************************/
            sbr_Search.Append("</SEARCHCOLLECTION>");
            // Both searches go in one request; the combined result comes back through
            // strHolidayOutput.
            sgfct_SearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, Language);
            //Perform Search
            str_DataOutput = sgfct_SearchConfiguration.GetHierarchialDataEx(sbr_Search.ToString(), ref strHolidayOutput);
            // XDocument.Parse inside PrepareHolidayAndWeekEndXml throws if strHolidayOutput is
            // null or is not XML.
            return PrepareHolidayAndWeekEndXml(strHolidayOutput);
        }


        /// <summary>
        /// Works like GetUserSTDHolidaysAndWeekends without any country filter: holidays must start
        /// on or after startDate and end before endDate, and weekend rows are fetched for every
        /// country. The result is grouped per country by PrepareHolidayAndWeekEndXml.
        /// </summary>
        public string GetAllCountrySTDHolidaysAndWeekends(string startDate, string endDate)
        {
            StringBuilder sbr_Search = null;
            string str_DataOutput = null;
            SearchConfiguration sgfct_SearchConfiguration = null;
            string strHolidayOutput = null;

            // Both dates are converted to the date XML form expected inside the VALUE elements of
            // the filters.
            startDate = Helper.ConvertStringToDateXML(startDate);
            endDate = Helper.ConvertStringToDateXML(endDate);


            sbr_Search = new StringBuilder();
            sbr_Search.Append("<SEARCHCOLLECTION>");
            sbr_Search.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>", Language, TenantName, UserID, SessionID);
            /**********************STDHOLIDAYS************************/
            sbr_Search.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>STDHOLIDAYS</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>                                                
                                                <TARGETENTITY>
                                                   <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                        <FIELDNAME>STDHOLIDAYSID</FIELDNAME>
		                                                        <ALIAS>STDHOLIDAYSID</ALIAS>
                                                        </EXPRESSION>
                                                         <EXPRESSION>
		                                                        <FIELDNAME>COUNTRY</FIELDNAME>
		                                                        <ALIAS>COUNTRY</ALIAS>
                                                        </EXPRESSION>                                                           
                                                        <EXPRESSION>	                            
                                                                <FIELDNAME>FROMDATE</FIELDNAME>
		                                                        <ALIAS>FROMDATE</ALIAS>
                                                        </EXPRESSION>	
                                                        <EXPRESSION>
                                                                <FIELDNAME>REASON</FIELDNAME>
		                                                        <ALIAS>REASON</ALIAS>
                                                        </EXPRESSION>	
                                                        <EXPRESSION>
                                                                <FIELDNAME>TODATE</FIELDNAME>
		                                                        <ALIAS>TODATE</ALIAS>
                                                        </EXPRESSION>	                                                                                                                                                                                                                                           	             
                                                    </SELECTLIST>
                                                    <FILTERLIST>                                       
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>FROMDATE</EXPRESSION>
                                                            <OPERATOR>GREATERTHANEQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>
	                                                            <VALUE>
		                                                            {0}
	                                                            </VALUE>
                                                            </EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                        <FILTER>
                                                            <FILTERID>2</FILTERID>
                                                            <EXPRESSION>TODATE</EXPRESSION>
                                                            <OPERATOR>LESSTHAN</OPERATOR>
                                                            <EXPRESSIONVALUE>
	                                                            <VALUE>
		                                                            {1}                                                                   
	                                                            </VALUE>
                                                            </EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                        <FILTERCOMBINATION>((1)AND(2))</FILTERCOMBINATION>
                                                    </FILTERLIST>
                                               </TARGETENTITY>
                                             </SEARCH>",
                                        startDate,
                                        endDate);
            /************************WEEKEND*******************************************/
            sbr_Search.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>WEEKENDS</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>                                                
                                                <TARGETENTITY>
                                                   <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                        <FIELDNAME>WEEKENDSID</FIELDNAME>
		                                                        <ALIAS>WEEKENDSID</ALIAS>
                                                        </EXPRESSION>
                                                         <EXPRESSION>
		                                                        <FIELDNAME>COUNTRY</FIELDNAME>
		                                                        <ALIAS>COUNTRY</ALIAS>
                                                        </EXPRESSION>                                                           
                                                        <EXPRESSION>	                            
                                                                <FIELDNAME>WEEKENDDAY</FIELDNAME>
		                                                        <ALIAS>WEEKENDDAY</ALIAS>
                                                        </EXPRESSION>                                                                                                                                                                    	             
                                                    </SELECTLIST>
                                               </TARGETENTITY>
                                             </SEARCH>");
            /*****************************************************************************/
            sbr_Search.Append("</SEARCHCOLLECTION>");
            // Both searches go in one request, and the combined result is grouped per country
            // below.
            sgfct_SearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, Language);
            //Perform Search
            str_DataOutput = sgfct_SearchConfiguration.GetHierarchialDataEx(sbr_Search.ToString(), ref strHolidayOutput);
            return PrepareHolidayAndWeekEndXml(strHolidayOutput);

        }


        /// <summary>
        /// Returns the saved personalization XML for this screen and control. When nothing is saved
        /// and the read reported no error, DefaultFilter is passed to
        /// CreateUpdatePersonalizationFilters with an empty current filter: a non-empty default is
        /// rebuilt as a FILTERLIST of its Filter elements and saved, and an empty one becomes an
        /// empty FILTERLIST. After a read error, DefaultFilter is returned as given.
        /// </summary>
        public string GetPersonalizationFilterXml(string DefaultFilter)
        {
            InfrastructureFacadeClass ifs = new InfrastructureFacadeClass(SessionID, UserID, TenantName, Language);
            string sPersonalizationXml = null;
            string strResult = null;
            // The solution name is mapped by Helper.GetColumnNameForSolution, as it is for the
            // update call in CreateUpdatePersonalizationFilters.
            strResult = ifs.GetUserPersonalizationForControl(ScreenName, ControlID, Helper.GetColumnNameForSolution(SolutionName), out sPersonalizationXml);

            if (string.IsNullOrEmpty(sPersonalizationXml))
            {
                // Only a clean read that found no stored XML leads to the default being processed
                // and stored.
                if (string.IsNullOrEmpty(strResult))
                    CreateUpdatePersonalizationFilters("", ref DefaultFilter);
                // DefaultFilter was passed by ref, so on that path it now holds the rebuilt
                // FILTERLIST rather than the caller's text.
                sPersonalizationXml = DefaultFilter;
            }

            return sPersonalizationXml;
        }

        /// <summary>
        /// Merges the Filter elements of PersonalizationXml into the filter list from
        /// CurrentFilterXml, keyed by the Name attribute. Values from PersonalizationXml overwrite
        /// same-named filters: a current list with A=1 merged with A=2 and B=3 becomes A=2 and B=3.
        /// When PersonalizationXml had content the merged list is saved and the save status
        /// returned; otherwise nothing is saved, PersonalizationXml becomes the current filter
        /// root, and null is returned.
        /// </summary>
        public string CreateUpdatePersonalizationFilters(string CurrentFilterXml, ref string PersonalizationXml)
        {
            XDocument xdoc_FilterXml = null;
            XDocument xdoc_PersonalisationXml = null;
            String stb_Result = null;

            InfrastructureFacadeClass ifc = null;

            // An empty current filter starts from a bare FILTERLIST root.
            if (string.IsNullOrEmpty(CurrentFilterXml))
                xdoc_FilterXml = XDocument.Parse("<FILTERLIST/>");
            else
                xdoc_FilterXml = XDocument.Parse(CurrentFilterXml);


            // Content in PersonalizationXml leads to a merge and a save; an empty or null value
            // takes the else branch.
            if (!string.IsNullOrEmpty(PersonalizationXml))//Record Already existed
            {
                xdoc_PersonalisationXml = XDocument.Parse(PersonalizationXml);//Already existed Saved
                XElement xe_PersRoot = xdoc_PersonalisationXml.Root;
                XElement xe_FilterRoot = xdoc_FilterXml.Root;

                // Each Filter child must carry a Name attribute; a missing one throws
                // NullReferenceException on Value.
                foreach (XElement persFilter in xe_PersRoot.XPathSelectElements("Filter"))
                {
                    // The lookup is limited to direct Filter children of the current root.
                    XElement xe_TempFilter = xe_FilterRoot.XPathSelectElement("Filter[@Name='" + persFilter.Attribute("Name").Value + "']");
                    // A filter missing from the current list is appended as a new Filter element
                    // built from its name and text.
                    if (xe_TempFilter == null)
                        xe_FilterRoot.Add(System.Xml.Linq.XElement.Parse("<Filter Name='" + persFilter.Attribute("Name").Value + "'>" + persFilter.Value + "</Filter>"));
                    else
                        xe_TempFilter.SetValue(persFilter.Value);
                }

                // The merged root, not the whole document, becomes the new PersonalizationXml,
                // which is then passed by ref to the update call.
                PersonalizationXml = xe_FilterRoot.ToString();

                ifc = new InfrastructureFacadeClass(SessionID, UserID, TenantName, Language);
                stb_Result = ifc.UpdateUserPersonalizationForControl(ScreenName, ControlID, Helper.GetColumnNameForSolution(SolutionName), ref PersonalizationXml);

            }
            else //No history (first time save)
            {
                // With no earlier value, the current filters are handed back to the caller and not
                // stored here.
                PersonalizationXml = xdoc_FilterXml.Root.ToString();
            }
            return stb_Result;
        }

        /// <summary>
        /// Groups a combined WEEKENDS and STDHOLIDAYS result into a COUNTRYLIST with one COUNTRY
        /// element per upper-cased country name, each holding a single HOLIDAYS element. Weekend
        /// rows fill a comma-separated WeekEnds attribute, and holiday rows add HOLIDAY children
        /// with id, dates and reason. Country names that differ only in case land in one COUNTRY
        /// element named in upper case.
        /// </summary>
        private string PrepareHolidayAndWeekEndXml(string SearchResult)
        {
            XDocument xd_HolidayOutput = null;
            IEnumerable<XElement> ieXElement2 = null;
            IEnumerable<XElement> ieXElement1 = null;
            // Maps each upper-cased country name to its COUNTRY element so later rows for that
            // country find the same element.
            Hashtable htCountry = new Hashtable();
            xd_HolidayOutput = XDocument.Parse(SearchResult);
            ieXElement2 = xd_HolidayOutput.Root.XPathSelectElements("WEEKENDSCOLLECTION/WEEKENDS");
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement root = xmlDoc.CreateElement("COUNTRYLIST");
            XmlElement countryElement = null;
            XmlElement holidays = null;
            XmlElement holiday = null;
            string country = null;
            // COUNTRYLIST is the document's only child, so xmlDoc.FirstChild below always refers
            // to this root.
            xmlDoc.AppendChild(root);
            foreach (XElement weekEnd in ieXElement2)
            {
                // Upper-casing the key is what makes the grouping ignore case; string.ToUpper uses
                // the current culture.
                country = weekEnd.Element("COUNTRY").Value.ToUpper();
                if (!htCountry.ContainsKey(country))
                {
                    //create country node
                    countryElement = xmlDoc.CreateElement("COUNTRY");
                    countryElement.SetAttribute("Name", country);
                    xmlDoc.FirstChild.AppendChild(countryElement);
                    holidays = xmlDoc.CreateElement("HOLIDAYS");
                    countryElement.AppendChild(holidays);
                    // The first weekend row for a country sets WeekEnds to its day.
                    holidays.SetAttribute("WeekEnds", weekEnd.Element("WEEKENDDAY").Value);
                    htCountry.Add(country, countryElement);
                }
                else
                {
                    // Later rows for the same country append to the existing list; days A then B
                    // leave WeekEnds as A,B.
                    countryElement = (XmlElement)htCountry[country];
                    // HOLIDAYS is the only child ever added to a COUNTRY element, so FirstChild
                    // always reaches it.
                    holidays = (XmlElement)countryElement.FirstChild;
                    holidays.SetAttribute("Country", holidays.GetAttribute("Country") + "," + country);
                    holidays.SetAttribute("WeekEnds", holidays.GetAttribute("WeekEnds") + "," + weekEnd.Element("WEEKENDDAY").Value);
                }

            }

            // Holidays are handled after weekends, so a country with holidays but no weekend rows
            // gets a HOLIDAYS element without a WeekEnds attribute.
            ieXElement1 = xd_HolidayOutput.Root.XPathSelectElements("STDHOLIDAYSCOLLECTION/STDHOLIDAYS");
            foreach (XElement stdHoliday in ieXElement1)
            {
                country = stdHoliday.Element("COUNTRY").Value.ToUpper();
                if (!htCountry.ContainsKey(country))
                {
                    //create country node
                    countryElement = xmlDoc.CreateElement("COUNTRY");
                    countryElement.SetAttribute("Name", country);
                    xmlDoc.FirstChild.AppendChild(countryElement);
                    holidays = xmlDoc.CreateElement("HOLIDAYS");
                    countryElement.AppendChild(holidays);
                    htCountry.Add(country, countryElement);
                }
                else
                {
                    countryElement = (XmlElement)htCountry[country];
                    holidays = (XmlElement)countryElement.FirstChild;
                }
                // Each holiday row becomes a HOLIDAY child. XmlElement.SetAttribute values are
                // escaped when the document is serialised, so the reason is set without the manual
                // encoding used in GetSTDHolidaysAndWeekends.
                holiday = xmlDoc.CreateElement("HOLIDAY");
                holiday.SetAttribute("id", stdHoliday.Element("STDHOLIDAYSID").Value);
                holiday.SetAttribute("startdate", Helper.ConvertDateXMLToString(stdHoliday.Element("FROMDATE")));
                holiday.SetAttribute("enddate", Helper.ConvertDateXMLToString(stdHoliday.Element("TODATE")));
                holiday.SetAttribute("reason", stdHoliday.Element("REASON").Value);
                holidays.AppendChild(holiday);
            }
            // The whole COUNTRYLIST is returned as one string.
            return xmlDoc.OuterXml;
        }


        /// <summary>
        /// Places the categories of one level and recurses to build their children, appending a
        /// TreeNode to sb_TreeXML and a ResourceCategory entry to sb_ResCatXML for each category it
        /// places. Each call scans all rows at ResourceCatLevel and keeps those whose RESCATPATH
        /// extends str_ParentPath; recursion stops when no row at the next level matches. A
        /// category whose parent is never placed is never written.
        /// </summary>
        private void prepareResourceCatTreeNodes(XPathNavigator xpNav_SearchOPXml,
                                                   ref StringBuilder sb_TreeXML,
                                                   ref StringBuilder sb_ResCatXML,
                                                   int ResourceCatLevel,
                                                   string ResCatIDList, 
                                                   string str_ParentPath,
                                                   bool isResCatHeadCheckReqd)
        {
            string CURRRESCATPATH = null;
            string RESCATID = null;
            string RESCATNAME = null;
            int intResCatLevel =0 ;
            XPathNavigator XPNav_RsrcDefId = null;
            XPathNavigator XPNav_ResCatHeadID = null;
            bool bIsNodeDisabled = false;
            string ResCatHead = "";
            string ActingResCatHead = "";
            string isObsolete = "";
            XPathNavigator XPNav_ActResCatID = null;

            // The level filter compares RESCATLEVEL as XPath text with the integer level, so a row
            // at level 2 is found only by a call for level 2.
            foreach (XPathNavigator resourceCategory_XMLNav in xpNav_SearchOPXml.Select("RESOURCECATCOLLECTION/RESOURCECAT[RESCATLEVEL='" + ResourceCatLevel + "']"))
            {
                CURRRESCATPATH = resourceCategory_XMLNav.SelectSingleNode("RESCATPATH").Value;

                // At level 0 every row is taken. Deeper rows must start with the parent path plus
                // $, so under parent path 1 a row with path 1$5 is taken while 12$5 is not.
                if ((ResourceCatLevel == 0) || (CURRRESCATPATH.StartsWith(str_ParentPath + "$")))
                {
                    isObsolete = resourceCategory_XMLNav.SelectSingleNode("ISOBSOLETE").Value;
                    RESCATNAME = resourceCategory_XMLNav.SelectSingleNode("RESOURCECATNAME").Value;

                    // Obsolete categories get a localized suffix in parentheses; encoding comes
                    // afterwards so the suffix is encoded too.
                    if (isObsolete == "1")
                        RESCATNAME = RESCATNAME + " (" + Localization.GetString("ALResource", TenantName, "Obsolete_Shared") + ")";

                    // The encoded name is used in both the tree label and the flat list entry.
                    ALSpecialCharHandling.EncodeSpecialCharacters(ref RESCATNAME);
                    RESCATID = resourceCategory_XMLNav.SelectSingleNode("RESOURCECATID").Value;

                    XPNav_RsrcDefId = resourceCategory_XMLNav.SelectSingleNode("RESOURCECAT_RESOURCE");
                    if (XPNav_RsrcDefId != null)
                    {
                        XPNav_RsrcDefId = XPNav_RsrcDefId.SelectSingleNode("RESOURCEDEF");
                        XPNav_RsrcDefId = XPNav_RsrcDefId.SelectSingleNode("RESOURCEDEFID");
                    }

                    // Reset for each category so the previous category's result does not carry
                    // over.
                    bIsNodeDisabled = false;
                    // With the head check on, a node starts disabled and is enabled when UserID
                    // equals the head's or the acting head's USERID; with it off, every node is
                    // enabled.
                    if (isResCatHeadCheckReqd)
                    {
                        bIsNodeDisabled = true;
                        if (resourceCategory_XMLNav.SelectSingleNode("RESOURCECATHEAD/USER/USERID") != null)
                        {
                            XPNav_ResCatHeadID = resourceCategory_XMLNav.SelectSingleNode("RESOURCECATHEAD/USER/USERID");
                            ResCatHead = XPNav_ResCatHeadID.Value;                            
                            if (ResCatHead == UserID)
                                bIsNodeDisabled = false;
                        }

                        if (resourceCategory_XMLNav.SelectSingleNode("ACTINGRESOURCECATHEAD/USER/USERID") != null)
                        {
                            XPNav_ActResCatID = resourceCategory_XMLNav.SelectSingleNode("ACTINGRESOURCECATHEAD/USER/USERID");
                            ActingResCatHead = XPNav_ActResCatID.Value;                            
                            if (ActingResCatHead == UserID)
                                bIsNodeDisabled = false;
                        }
                    }

                    // The flat list gets every placed category, disabled or not, with
                    // unknownresourceid left empty.
                    sb_ResCatXML.AppendFormat("<ResourceCategory id='{0}' objectname='{1}' unknownresourceid='' isobsolete='{2}'/>", RESCATID, RESCATNAME, isObsolete);

                    bool selected = false;
                    // Selection needs the ID between commas in ResCatIDList; for example 7 is
                    // selected by ,3,7, but not by 3,7 without the trailing comma. A disabled node
                    // is never selected even if it is listed.
                    if (!string.IsNullOrEmpty(ResCatIDList))
                    {
                        if (ResCatIDList.IndexOf("," + RESCATID + ",") >= 0)
                        {
                            if (!bIsNodeDisabled)
                                selected = true;
                        }
                    }

                    // Children are one level deeper, and this category's path becomes their parent
                    // path.
                    intResCatLevel = ResourceCatLevel + 1;
                    // visible is the inverse of disabled, so disabled categories are hidden as
                    // well. The flags are written with bool.ToString, giving True or False.
                    sb_TreeXML.AppendFormat("<TreeNode NodeData='{0}' Value='{1}' selected='{2}' disabled='{3}' visible='{4}' isobsolete='{5}'>", RESCATNAME, RESCATID, selected.ToString(), bIsNodeDisabled.ToString(), (!bIsNodeDisabled).ToString(), isObsolete);
                    // Children are written between this node's opening tag and the closing tag
                    // appended next, which is what nests them in the tree.
                    prepareResourceCatTreeNodes(xpNav_SearchOPXml, ref sb_TreeXML, ref sb_ResCatXML, intResCatLevel, ResCatIDList, CURRRESCATPATH, isResCatHeadCheckReqd);
                    sb_TreeXML.Append("</TreeNode>");
                }
            }
        }

        /// <summary>
        /// Writes an All node with Value 0 and, as its children, one leaf TreeNode per
        /// WORKFLOWPROCESS, while adding a Project entry for each to the project list. The All node
        /// is always written with selected False, whatever the selected IDs.
        /// </summary>
        private void prepareProjectTreeNodes(XPathNavigator xpNav_SearchOPXml,
                                               string SelectedProjectIDList,
                                               ref StringBuilder sb_TreeXML,
                                               ref StringBuilder sb_ProjectList)
        {
            string PM_UserID = null;
            string ProjectID = null;
            string PROJECTUNIQUEID = null;
            string PROJECTNAME = null;
            bool isSelected = false;

            // The All label is localized for the tenant and encoded before it goes into a
            // single-quoted attribute.
            string value = Localization.GetString("ALResource", TenantName, "All_Shared");
            ALSolutionCommon.EncodeSpecialCharacters(ref value);
            sb_TreeXML.AppendFormat("<TreeNode NodeData='{0}' Value='{1}' selected='False' toggleChildsonChange='true' >", value, "0");


            // Projects are visited in result order; sorting is left to the caller.
            foreach (XPathNavigator WORKFLOWPROCESS_XMLNav in xpNav_SearchOPXml.Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS"))
            {
                PROJECTNAME = WORKFLOWPROCESS_XMLNav.SelectSingleNode("PROCESSNAME").Value;
                // The name is encoded once and used in both the tree label and the project list.
                ALSpecialCharHandling.EncodeSpecialCharacters(ref PROJECTNAME);
                ProjectID = WORKFLOWPROCESS_XMLNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
                PROJECTUNIQUEID = WORKFLOWPROCESS_XMLNav.SelectSingleNode("WORKFLOWPROCESSUNIQUEID").Value;
                // SelectedProjectIDList must not be null and must wrap IDs in commas; ,10,12,
                // selects 12 but not 2.
                if (SelectedProjectIDList.IndexOf("," + ProjectID + ",") >= 0)
                    isSelected = true;
                else isSelected = false;
                // Leaf labels put the unique ID before the name, so sorting on NodeData orders
                // projects by unique ID first.
                string nodeData = PROJECTUNIQUEID + " - " + PROJECTNAME;
                sb_TreeXML.AppendFormat("<TreeNode NodeData='{0}' Value='{1}' selected='{2}'/>", nodeData, ProjectID, isSelected.ToString());

                // The project list entry carries the same ID and encoded name as the tree leaf.
                sb_ProjectList.AppendFormat("<Project id='{0}' ProjectName='{1}'/>", ProjectID, PROJECTNAME);
            }//foreach End

            // Closes the All node after every project leaf has been written.
            sb_TreeXML.AppendFormat("</TreeNode>", ProjectID, PROJECTNAME);
        }

    }
}
