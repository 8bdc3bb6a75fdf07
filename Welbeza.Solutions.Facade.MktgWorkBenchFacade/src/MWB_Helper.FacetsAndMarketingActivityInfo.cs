/*
 * Gathers relation lists for a workflow process and its task activities, and reshapes them into
 * RELATIONSHIP requests for a hierarchical search. It reads the tenant's SolutionConfiguration XML
 * for activity path separators, level names and access checks, and builds a read-only project
 * form. It also merges user and group selections into a USERGROUPCOLLECTION list and edits single
 * form field nodes. GetAssociatedAdditionalFacets produces the fragments that
 * ConvertRelatedFacetsToGetHierarchialData consumes. GetProjectInfo calls GetActivityNomenclature
 * and GetActivityPathSeparator while it decorates form fields. Every method works from the session
 * values inherited from BaseFacade and rethrows what it catches.
 */
using System;
using System.Web;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Specialized;

using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    /// <summary>
    /// Helper Class For MktgWorkBench Classes
    /// </summary>
    public partial class MWB_Helper : BaseFacade
    {
        #region Public Methods

        /// <summary>
        /// Returns null or empty when the process was read, or error XML otherwise, and fills the
        /// two out strings with relation fragments. The process fragment always starts with
        /// PROCESS_INFORMATION and WORKFLOWPROCESS_WORKFLOWINFORMATION. The activity fragment is
        /// built only when bool_ActivityFacetsReq is true and starts with ACTIVITY_INFORMATION and
        /// ACTIVITY_WEBSERVICE. Callers are expected to pass the process fragment on to
        /// ConvertRelatedFacetsToGetHierarchialData.
        /// </summary>
        public string GetAssociatedAdditionalFacets
        (
            string str_PackageDefinitionID,
            string str_ProcessDefinitionID,
            string str_ActivityDefinitionID,
            bool bool_ActivityFacetsReq,
            out string str_ProcessAssocatedFacets,
            out string str_ActivityAssociatedFacets
        )
        {
            string                  str_XML             = null;

            Welbeza.Solutions.Facade.PMFacade.PMFacadeClass objPMFacadeObject   = null;

            XPathDocument           xmldoc_Process      = null;
            XPathNavigator          xNav_Process        = null;

            XPathNavigator          xNav_Temp           = null;
            XPathNodeIterator       xNI_FacetsList      = null;
            XPathNodeIterator       xNI_Activities      = null;

            StringBuilder           sb_ProcessFacets    = null;
            StringBuilder           sb_ActivityFacets   = null;

            string                  str_ProcessNode     = null;
            XPathDocument           xmldoc_Process1     = null;
            XPathNavigator          xNav_ErrorNavigator = null;

            try
            {
                // Both out values must be assigned before any return; null tells the caller that
                // nothing was found for that level.
                str_ProcessAssocatedFacets = null;
                str_ActivityAssociatedFacets = null;

                sb_ActivityFacets = new StringBuilder(100);
                sb_ProcessFacets = new StringBuilder(100);

                //Process Level .. getting all related facets with relationship / output / secondary input attributes
                objPMFacadeObject = new PMFacade.PMFacadeClass(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                // Success is signalled by an empty return value, with the definition itself coming
                // back through str_ProcessNode; a non-empty return is error XML.
                str_XML = objPMFacadeObject.GetProcessDefinitionByID(str_PackageDefinitionID, str_ProcessDefinitionID, out str_ProcessNode);

                // The definition is parsed only when there is no error and a process node came
                // back; if both strings are empty, nothing is parsed and the method returns the
                // empty result with both outs still null.
                if (string.IsNullOrEmpty(str_XML) && !string.IsNullOrEmpty(str_ProcessNode))
                {
                    xmldoc_Process = new XPathDocument(new System.IO.StringReader(str_ProcessNode));
                    xNav_Process = xmldoc_Process.CreateNavigator();
                    // The navigator is moved onto the WORKFLOWPROCESS root, and both the process
                    // and activity queries below are relative to it; without that root the process
                    // fragment stays null.
                    xNav_Process = xNav_Process.SelectSingleNode("WORKFLOWPROCESS");

                    if (xNav_Process != null)
                    {
                        // The two fixed relations go in first, so even a process with no related
                        // facets yields a non-empty fragment.
                        sb_ProcessFacets.Append("<PROCESS_INFORMATION Type='RELATION' />\r\n                                                                <WORKFLOWPROCESS_WORKFLOWINFORMATION Type='RELATION' />");

                        // Each FACET under PROCESS_RELATEDFACETS supplies one relation name in
                        // document order.
                        xNI_FacetsList = xNav_Process.Select("PROCESS_RELATEDFACETS/FACET");

                        while (xNI_FacetsList.MoveNext())
                        {
                            // Facets with no RELATIONSHIPNAME child, or an empty one, are skipped,
                            // because an empty name would produce an element with no name that
                            // could not be parsed later.
                            if (xNI_FacetsList.Current.SelectSingleNode("RELATIONSHIPNAME") != null && !string.IsNullOrEmpty(xNI_FacetsList.Current.SelectSingleNode("RELATIONSHIPNAME").Value))
                            {
                                // The relation name becomes the element name itself; for example
                                // RELATIONSHIPNAME BUDGET yields <BUDGET Type='RELATION'
                                // GetAllFacets='FALSE' />, so names must be valid XML element
                                // names for the later parse.
                                sb_ProcessFacets.Append("<" + xNI_FacetsList.Current.SelectSingleNode("RELATIONSHIPNAME").Value + " Type='RELATION' GetAllFacets='FALSE' />");
                            }
                        }

                        str_ProcessAssocatedFacets = sb_ProcessFacets.ToString();
                    }

                    //Activity Level .. if its process load then get all the task activities information
                    if (bool_ActivityFacetsReq)
                    {
                        // These two fixed activity relations head the activity fragment whichever
                        // branch runs below.
                        sb_ActivityFacets.Append("<ACTIVITY_INFORMATION Type='RELATION' />\r\n                                                             <ACTIVITY_WEBSERVICE Type='RELATION' />");

                        // With an activity ID only that one activity is read; without one, the
                        // relations of every Task activity are merged.
                        if (!string.IsNullOrEmpty(str_ActivityDefinitionID))
                        {
                            // The ID is placed into the predicate without quotes, so XPath
                            // compares ACTIVITYID numerically; for example an ID of 7 also matches
                            // a stored value of 007.
                            xNav_Temp = xNav_Process.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID = " + str_ActivityDefinitionID + "]");

                            if (xNav_Temp != null)
                            {
                                // An activity that is not found leaves the fragment with just its
                                // two fixed relations.
                                xNI_Activities = xNav_Temp.Select("ACTIVITY_RELATEDFACETS/FACET");

                                while (xNI_Activities.MoveNext())
                                {
                                    // Each related facet of the chosen activity is appended in
                                    // document order; this branch checks for no duplicates.
                                    sb_ActivityFacets.Append("<" + xNI_Activities.Current.SelectSingleNode("RELATIONSHIPNAME").Value + " Type='RELATION' GetAllFacets='FALSE' />");
                                }
                            }
                        }
                        else
                        {
                            // Only activities whose IMPLEMENTATIONTYPE equals the string Task are
                            // read; other implementation types add nothing.
                            xNI_Activities = xNav_Process.Select("PROCESS_ACTIVITY/ACTIVITY[IMPLEMENTATIONTYPE = 'Task']");

                            while (xNI_Activities.MoveNext())
                            {
                                xNav_Temp = xNI_Activities.Current;
                                xNI_FacetsList = xNav_Temp.Select("ACTIVITY_RELATEDFACETS/FACET");

                                while (xNI_FacetsList.MoveNext())
                                {
                                    // The duplicate check is a text search on the builder for the
                                    // opening "<NAME Type='RELATION'". For example, a BUDGET
                                    // relation shared by two tasks is written once. A facet named
                                    // ACTIVITY_INFORMATION is skipped because the fixed header
                                    // already holds it.
                                    if (!sb_ActivityFacets.ToString().Contains("<" + xNI_FacetsList.Current.SelectSingleNode("RELATIONSHIPNAME").Value + " Type='RELATION'"))
                                    {
                                        sb_ActivityFacets.Append("<" + xNI_FacetsList.Current.SelectSingleNode("RELATIONSHIPNAME").Value + " Type='RELATION' GetAllFacets='FALSE' />");
                                    }
                                }
                            }
                        }

                        // This is assigned even when no activity was matched, so it then holds
                        // just the two fixed relations rather than null.
                        str_ActivityAssociatedFacets = sb_ActivityFacets.ToString();
                    }
                }
                else if (!string.IsNullOrEmpty(str_XML))
                {
                    // In this branch the return value is error XML, and it is parsed to read the
                    // ERROR/MESSAGE text.
                    xmldoc_Process1 = new XPathDocument(new System.IO.StringReader(str_XML));
                    xNav_ErrorNavigator = xmldoc_Process1.CreateNavigator().SelectSingleNode("ERROR/MESSAGE");

                    // Only this exact message text, compared case-sensitively, is cleared. The
                    // caller then sees success with both outs still null, while any other error is
                    // returned unchanged.
                    if (xNav_ErrorNavigator != null && xNav_ErrorNavigator.Value == "Process node with the given process id not found.")
                    {
                        //skip this error. its added explicitly to skip that error.
                        str_XML = null;
                    }
                }
                // On the success path this is the null or empty value that came back from
                // GetProcessDefinitionByID.
                return str_XML;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites a fragment of empty relation elements into RELATIONSHIP wrappers in place. For
        /// example, "&lt;BUDGET Type='RELATION' GetAllFacets='FALSE' /&gt;" becomes
        /// "&lt;RELATIONSHIP NAME='BUDGET'&gt;&lt;/RELATIONSHIP&gt;". The Type attribute is
        /// dropped, and only the element name and GetAllFacets are read.
        /// </summary>
        public void ConvertRelatedFacetsToGetHierarchialData(ref string str_ProcessAssociatedFacets)
        {
            XPathDocument xmldoc_PlanFacets = null;
            XPathNodeIterator xNI_PlanFacets = null;
            StringBuilder sb_BuiltXml = null;

            try
            {
                sb_BuiltXml = new StringBuilder(100);
                // The fragment has many top-level elements, so it is wrapped in one Root element
                // for XPathDocument to accept it. The ref string keeps this wrapper unless
                // something is built below. A null input gives "<Root></Root>", which parses with
                // no children.
                str_ProcessAssociatedFacets = "<Root>" + str_ProcessAssociatedFacets + "</Root>";
                xmldoc_PlanFacets = new XPathDocument(new System.IO.StringReader(str_ProcessAssociatedFacets));
                // Each child of Root becomes one RELATIONSHIP in the same order as the input.
                xNI_PlanFacets = xmldoc_PlanFacets.CreateNavigator().Select("Root/child::node()");
                
                //The new system pattern requires that the relationship names be passed as "RELATIONSHIP".

                while (xNI_PlanFacets.MoveNext())
                {
                    // The element's name is written straight into a single-quoted attribute.
                    sb_BuiltXml.Append("<RELATIONSHIP NAME='" + xNI_PlanFacets.Current.Name + "'>");

                    //Including the Nested tag <SEARCHALLFACETS> to get all hierarchy data
                    if (xNI_PlanFacets.Current.GetAttribute("GetAllFacets", "").Equals("TRUE"))
                    {
                        sb_BuiltXml.Append("<SEARCHALLFACETS>TRUE</SEARCHALLFACETS>\r\n                                                        </RELATIONSHIP>");
                    }
                    else
                    {
                        sb_BuiltXml.Append("</RELATIONSHIP>");
                    }
                }

                // When Root had no children, the caller gets back the wrapped "<Root>...</Root>"
                // text rather than an empty string.
                if (sb_BuiltXml.Length > 0)
                {
                    str_ProcessAssociatedFacets = sb_BuiltXml.ToString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This function will update state XML in case of Resource type of Activities
        /// </summary>
        /// <param name="StepResourceFileName">Name of resource file which is saved for Activity holding</param>
        /// <param name="ActivityID">Id of activity\Step to update resource in XML</param>
        public void UpdateStateXMLForResourceType(string StepResourceFileName, string ActivityID)
        {
            // The file is looked up in the session's temp folder, so the same file name points to
            // a different file for each session.
            string tempPath = null;
            XmlDocument xmldoc_StepResource = null;
            XmlNode xmlnode_ActivityNode = null;
            XmlNode xmlnode_ActivityResource = null;
            try
            {
                //Get existing saved steps resource file
                tempPath = ALSolutionCommon.GetTempPath(SessionID.ToString()) + StepResourceFileName;
                // A missing file is a silent no-op, and so are a missing activity and a missing
                // selected resource; the file is written back only when a selection was cleared.
                if (System.IO.File.Exists(tempPath))
                {
                    xmldoc_StepResource = new XmlDocument();
                    xmldoc_StepResource.Load(tempPath);

                    //If Activity node is found then get resource node for that activity and remove the attributes for Selection
                    xmlnode_ActivityNode = xmldoc_StepResource.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY[@ActivityID='" + ActivityID + "']");
                    if (xmlnode_ActivityNode != null)
                    {
                        // Only the first RESOURCE marked Selected='True' with that exact case is
                        // cleared; any later marked resources keep their marks.
                        xmlnode_ActivityResource = xmlnode_ActivityNode.SelectSingleNode("RESOURCE[@Selected='True']");
                        if (xmlnode_ActivityResource != null)
                        {
                            ((XmlElement)xmlnode_ActivityResource).RemoveAttribute("Selected");
                            ((XmlElement)xmlnode_ActivityResource).RemoveAttribute("SelectedGroupName");

                            //Save updated file
                            xmldoc_StepResource.Save(tempPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This function will Display Brief initiator with a link to User Details
        /// </summary>
        /// <param name="xmlNode_FieldNode">Field Node for which Label is set</param>
        /// <param name="str_BriefInitiator">Brief Initiator Name</param>
        /// <param name="str_BriefInitiatorID">Brief Initiator Id</param>
        public void ShowBriefInitiator(ref XmlNode xmlNode_FieldNode, string str_BriefInitiator, string str_BriefInitiatorID)
        {
            StringBuilder sb_Url = null;
            ALSolutionCommon common = null;
            try
            {
                if (xmlNode_FieldNode != null)
                {
                    common = new ALSolutionCommon();
                    // Show hyperlink to displayname of BriefInitiator
                    sb_Url = new StringBuilder(200);
                    // Only the requested user ID is URL-encoded here; the tenant, language, user
                    // and session values are placed into the query string as they are.
                    sb_Url.Append
                        ("/" +
                        base.TenantName +
                        "/Common/ASPX/ROUserDetails.aspx?Language=" +
                        base.CurrentLanguage +
                        "&TenantName=" +
                        base.TenantName +
                        "&UserID=" +
                        base.UserID +
                        "&SessionID=" +
                        base.SessionID +
                        "&RequestedUserID=" +
                        HttpUtility.UrlEncode(str_BriefInitiatorID));

                    // The whole URL goes through EncodeURLForResponseRedirects before being placed
                    // inside the JavaScript string. The display name goes through
                    // TrimAndReplaceSpecialChars before being set as InnerXml, which must parse as
                    // well-formed XML or it throws. The caller's node reference stays the same;
                    // only its content changes.
                    xmlNode_FieldNode.InnerXml = "<Value><a href='#' onclick=\"javascript:var windowtop = (window.parent.screen.height - 300)/2; var windowleft = (window.parent.screen.width - 700) /2; window.open('" + common.EncodeURLForResponseRedirects(sb_Url.ToString()) + "','_blank','menubar=0,toolbar=0,height=300,width=700,resizable=1,top=' + windowtop + ',left=' + windowleft);\" Class='TextLink'>" + ALSolutionCommon.TrimAndReplaceSpecialChars(str_BriefInitiator) + "</a></Value>";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The string is built from local time with no padding or separators, in the order day,
        /// month, year, hour, minute, second and millisecond. Because there is no padding, its
        /// length varies; for example, day 5 contributes "5" and day 15 contributes "15".
        /// </summary>
        public string GetTimeStamp()
        {
            string str_Timestamp = null;
            DateTime myDateTime = new DateTime();

            try
            {
                myDateTime = System.DateTime.Now;
                str_Timestamp = myDateTime.Day.ToString() + myDateTime.Month.ToString() + myDateTime.Year.ToString() + myDateTime.Hour.ToString() + myDateTime.Minute.ToString() + myDateTime.Second.ToString() + myDateTime.Millisecond.ToString();

                return str_Timestamp;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The configuration file is loaded again on every call. The SolutionConfiguration root
        /// must exist, because nav1 is used without a null check. Every $ALP$ token is replaced by
        /// the configured separator with a space on each side. For example, "Plan$ALP$Wave" with
        /// separator "/" becomes "Plan / Wave". With no SEPARATOR node the text " &gt;&gt; " is
        /// used. A null ActivityPath throws.
        /// </summary>
        public void GetActivityPathSeparator(ref string ActivityPath)
        {
            XPathDocument document = null;
            XPathNavigator nav = null, nav1 = null, activitypathnav = null;
            string separator = null, path = null;

            try
            {
                path = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "SolutionConfiguration");
                document = new XPathDocument(path);
                nav = document.CreateNavigator();
                nav1 = nav.SelectSingleNode("SolutionConfiguration");
                activitypathnav = nav1.SelectSingleNode("ACTIVITYPATHCONFIGURATION/SEPARATOR");

                if (activitypathnav != null)
                {
                    separator = activitypathnav.Value;
                    ActivityPath = ActivityPath.Replace("$ALP$", " " + separator + " ");
                }
                else
                    ActivityPath = ActivityPath.Replace("$ALP$", " >> ");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// There are three outcomes. With no ACTIVITYLEVEL_NOMENCLATURE section, the method returns
        /// "Marketing Activity". With the section but no entry for this level, it returns null.
        /// With a matching entry, it returns its SINGULARNAME text, which must be present or the
        /// call throws. The level is matched as attribute text, so "2" and "02" differ.
        /// </summary>
        public string GetActivityNomenclature(string ActivityLevel)
        {
            XPathDocument document = null;
            XPathNavigator nav = null, nav1 = null, activitylevelnav = null, levelnav = null;
            string ActivityNomenclature = null, path = null;

            try
            {
                path = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "SolutionConfiguration");
                document = new XPathDocument(path);
                nav = document.CreateNavigator();
                nav1 = nav.SelectSingleNode("SolutionConfiguration");
                activitylevelnav = nav1.SelectSingleNode("ACTIVITYLEVEL_NOMENCLATURE");
                if (activitylevelnav != null)
                {
                    levelnav = activitylevelnav.SelectSingleNode("ACTIVITYLEVEL[@Level='" + ActivityLevel + "']");
                    if (levelnav != null)
                        ActivityNomenclature = levelnav.SelectSingleNode("SINGULARNAME").Value;
                }
                else
                    ActivityNomenclature = "Marketing Activity";
                return ActivityNomenclature;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Combines the separator substitution and the level-name lookup of the two methods above,
        /// using one load of the configuration file. It also overwrites bAccessPresent with the
        /// CheckForMAAccess result for this activity. The return value follows the same three
        /// outcomes as GetActivityNomenclature. ActivityPath is rewritten in place.
        /// </summary>
        public string GetMarketingActivityInfo(string ActivityLevel, string ActivityID, ref string ActivityPath, ref bool bAccessPresent)
        {
            XPathDocument document = null;
            XPathNavigator nav = null, nav1 = null, activitylevelnav = null, levelnav = null, activitypathnav = null;
            string ActivityNomenclature = null, path = null, separator = null;

            try
            {
                path = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "SolutionConfiguration");
                document = new XPathDocument(path);
                nav = document.CreateNavigator();
                nav1 = nav.SelectSingleNode("SolutionConfiguration");

                activitypathnav = nav1.SelectSingleNode("ACTIVITYPATHCONFIGURATION/SEPARATOR");
                if (activitypathnav != null)
                {
                    separator = activitypathnav.Value;
                    ActivityPath = ActivityPath.Replace("$ALP$", " " + separator + " ");
                }
                else
                    ActivityPath = ActivityPath.Replace("$ALP$", " >> ");

                activitylevelnav = nav1.SelectSingleNode("ACTIVITYLEVEL_NOMENCLATURE");
                if (activitylevelnav != null)
                {
                    levelnav = activitylevelnav.SelectSingleNode("ACTIVITYLEVEL[@Level='" + ActivityLevel + "']");
                    if (levelnav != null)
                        ActivityNomenclature = levelnav.SelectSingleNode("SINGULARNAME").Value;
                }
                else
                    ActivityNomenclature = "Marketing Activity";

                // CheckForMAAccess receives the SolutionConfiguration navigator that is already
                // loaded, so it does not need to read the file again.
                bAccessPresent = CheckForMAAccess(ActivityID, nav1);
                return ActivityNomenclature;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Function to set FieldVisible attribute of a field to False 
        /// </summary>
        /// <param name="xmlNode_Field"></param>
        public void hideMarketingActivity(ref XmlNode xmlNode_Field)
        {
            // A non-null node must be an element, or the cast throws.
            if (xmlNode_Field != null)
            {
                ((XmlElement)xmlNode_Field).SetAttribute("FieldVisible", "False");
            }
        }
        /// <summary>
        /// This function will return form XML return by project portlet form viewer wrapper function call
        /// It basically first calls the search method and finds out if the given workflow XNode is present or 
        /// not. In the second step, the results corresponding to the above search query is processed to generate the 
        /// input XML for the form control.
        /// </summary>
        /// <param name="ObjectID">Id of the Workflow Process</param>
        /// <param name="ObjectType">Name of the facet</param>
        /// <returns>Empty on success, on error error code will be returned</returns>
        /// <remarks></remarks>
        public string GetProjectInfo(FormFacade FormFacadeObject, string ObjectID, string ObjectType, ref string ProjectFormConfigPath, ref string ProjectFormInputXML)
        {
            string FormType = null, FormConfigXML = null, FormName = null, HierarchicalSearchXML = null, ConfigFormName = null;
            string strProcessInfo = null, searchHierarchyResultXML = null, FormInputXML = null;
            string ProjectManager = null, ActProjectManager = null;
            string ProjectID = null, str = null, MarketingActivityNomenclature = null, ActivityLevel = null;
            StringBuilder sb_Expression = null, sb_XMLNodes = null;

            List<ObjectInfo> ObjectAssociations = null; // Use to store object association info : currently not in use
            XmlDocument xmldoc_HierarchicSearchOutput = null, xmldoc_FormInputXML = null;
            XmlNode xnode_Search = null, xnode_TargetEntity = null, xnode_Field = null;
            XPathDocument xmldoc_SearchHierarchyResultXML = null;
            XPathNavigator xnav_SearchHierarchicResultXML = null, xnav_Status = null, xnav_DueDate = null, xNav_ProjectManager = null, xNav_ActProjectManager = null;
            XPathNavigator xnav_MarketingActivityLevel = null, xnav_MarketingActivityName = null, xnav_MarketingActivityPath = null;
            String PercentDoneClass = null;
            DateTime DueDate;
            MktgWorkBenchFacadeClass objMWBFacade = null;
            SearchConfiguration objSearchConfigurationFacade = null;
            StringDictionary dictionary = null;
            try
            {
                //_____Code to return Form Config path and name_______

                FormType = "Project_Info";
                // The second output of getProjectID becomes the prefix of the form name; for
                // example "X" gives the form name "X_Project_Info".
                getProjectID(ObjectID, ObjectType, out ProjectID, out str);

                //Construct Form Name based on Object Type & Form Type
                FormName = str + "_" + FormType;

                //Get the form configuration xml
                FormConfigXML = GetFormConfigXMLPath(FormType, FormName, out ConfigFormName);
                FormFacadeObject.FormName = ConfigFormName;
                // The same configuration path is given to the form facade and returned to the
                // caller through the ref parameter.
                FormFacadeObject.ConfigurationXML = ProjectFormConfigPath = FormConfigXML;

                //____CODE TO RETURN FORM INPUT____
                //Using this code , we will create a search query first , pass it to
                // get hierarchical search method and ten get the form input xml 

                HierarchicalSearchXML = FormFacadeObject.GetHierarchicalSearchXML("READONLY", out FormType);

                if (string.IsNullOrEmpty(HierarchicalSearchXML))
                {
                    xmldoc_HierarchicSearchOutput = new XmlDocument();
                    xmldoc_HierarchicSearchOutput.LoadXml(FormType);
                    xnode_Search = xmldoc_HierarchicSearchOutput.SelectSingleNode("SEARCH");

                    if (xnode_Search != null)
                    {
                        //Appending Normal Nodes
                        sb_XMLNodes = new StringBuilder(50);
                        // The session identity and a disabled authorization flag are appended to
                        // SEARCH, so the search runs with the current user's session values.
                        sb_XMLNodes.Append("<AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>\r\n                                                    <SESSIONINFO UserID='" + UserID + "' Language='" + CurrentLanguage + "' TenantName='" + TenantName + "' SessionID='" + SessionID + "'/>");
                        xnode_Search.InnerXml += sb_XMLNodes.ToString();

                        xnode_TargetEntity = xnode_Search.SelectSingleNode("TARGETENTITY");
                        if (xnode_TargetEntity != null)
                        {
                            //Appending Nodes under TargetEntity
                            sb_Expression = new StringBuilder(100);
                            // The filter limits results to the process whose WORKFLOWPROCESSID
                            // equals ProjectID and asks for READ privilege. ProjectID is inserted
                            // as text, so it must not contain markup.
                            sb_Expression.Append("<FILTERLIST>\r\n\t\t\t\t\t                                    <FILTER>\r\n                                                            <FILTERID>1</FILTERID>\r\n\t\t\t\t\t\t                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n\t\t\t\t\t\t                                    <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t\t\t                                    <EXPRESSIONVALUE>" + ProjectID + "</EXPRESSIONVALUE>\r\n\t\t\t\t\t\t                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t\t\t                                    </FILTER>\r\n\t\t\t\t\t                                 </FILTERLIST>\r\n                                                     <PRIVILEGENAME>READ</PRIVILEGENAME>");
                            xnode_TargetEntity.InnerXml += sb_Expression.ToString();

                            // Last name, login, middle initial, e-mail and status are added to the
                            // acting manager's select list, so those fields come back on the
                            // ACTINGPROJECTMANAGER node later passed to getUserName.
                            xnode_Field = xnode_TargetEntity.SelectSingleNode("RELATIONSHIP[@NAME = 'ACTINGPROJECTMANAGER']/SELECTLIST");
                            if (xnode_Field != null)
                            {
                                xnode_Field.InnerXml += "<EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>LASTNAME</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>LASTNAME</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n\t\t\t\t                                                <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>LOGINNAME</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>LOGINNAME</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n                                                                <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>MIDDLEINITIAL</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>MIDDLEINITIAL</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n                                                                <EXPRESSION>\r\n\t\t\t\t\t                                            <FIELDNAME>EMAILID</FIELDNAME>\r\n\t\t\t\t\t                                            <ALIAS>EMAILID</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n                                                                <EXPRESSION>\r\n\t\t\t\t\t                                            <FIELDNAME>STATUS</FIELDNAME>\r\n\t\t\t\t\t                                            <ALIAS>STATUS</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>";
                            }

                            // The same five fields are requested for the project manager
                            // relationship.
                            xnode_Field = xnode_TargetEntity.SelectSingleNode("RELATIONSHIP[@NAME = 'PROJECTMANAGER']/SELECTLIST");
                            if (xnode_Field != null)
                            {
                                xnode_Field.InnerXml += "<EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>LASTNAME</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>LASTNAME</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n\t\t\t\t                                                <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>LOGINNAME</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>LOGINNAME</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n                                                                <EXPRESSION>\r\n\t\t\t\t\t                                                <FIELDNAME>MIDDLEINITIAL</FIELDNAME>\r\n\t\t\t\t\t                                                <ALIAS>MIDDLEINITIAL</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n                                                                <EXPRESSION>\r\n\t\t\t\t\t                                            <FIELDNAME>EMAILID</FIELDNAME>\r\n\t\t\t\t\t                                            <ALIAS>EMAILID</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>\r\n                                                                <EXPRESSION>\r\n\t\t\t\t\t                                            <FIELDNAME>STATUS</FIELDNAME>\r\n\t\t\t\t\t                                            <ALIAS>STATUS</ALIAS>\r\n\t\t\t\t                                                </EXPRESSION>";
                            }
                        }
                    }

                    // The edited template is serialised back to a string, because the search
                    // facade takes text.
                    HierarchicalSearchXML = xmldoc_HierarchicSearchOutput.OuterXml;
                    objSearchConfigurationFacade = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

                    // The search result comes back through searchHierarchyResultXML, which
                    // GetFormInputXML then turns into form input.
                    HierarchicalSearchXML = objSearchConfigurationFacade.GetHierarchialData(HierarchicalSearchXML, ref searchHierarchyResultXML);
                    HierarchicalSearchXML = FormFacadeObject.GetFormInputXML("READONLY", searchHierarchyResultXML, out FormInputXML, out ObjectAssociations);

                    // The result XML is post-processed only when form input was produced without
                    // error; otherwise that error text is what the method returns.
                    if (string.IsNullOrEmpty(HierarchicalSearchXML))
                    {
                        xmldoc_FormInputXML = new XmlDocument();
                        xmldoc_FormInputXML.LoadXml(FormInputXML);

                        xmldoc_SearchHierarchyResultXML = new XPathDocument(new System.IO.StringReader(searchHierarchyResultXML));
                        xnav_SearchHierarchicResultXML = xmldoc_SearchHierarchyResultXML.CreateNavigator();
                        if (xnav_SearchHierarchicResultXML != null)
                        {
                            // Status text drives both the percent-done class and the visibility of
                            // the actual end date below.
                            xnav_Status = xnav_SearchHierarchicResultXML.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/STATUS");
                            if (xnav_Status != null)
                                strProcessInfo = xnav_Status.InnerXml.ToString();

                            xnav_DueDate = xnav_SearchHierarchicResultXML.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DUEDATE");
                            // A percent-done class is set only when there is a status and the due
                            // date has child parts.
                            if (!string.IsNullOrEmpty(strProcessInfo) && xnav_DueDate != null && xnav_DueDate.HasChildren)
                            {
                                // The due date is built from the YEAR, MONTH and DAY children. A
                                // missing part or an out-of-range value, such as month 13, throws
                                // and ends the whole call.
                                DueDate = new DateTime(Convert.ToInt32(xnav_DueDate.SelectSingleNode("YEAR").Value), Convert.ToInt32(xnav_DueDate.SelectSingleNode("MONTH").Value), Convert.ToInt32(xnav_DueDate.SelectSingleNode("DAY").Value));
                                xnode_Field = xmldoc_FormInputXML.SelectSingleNode("FieldList/Field[@Name='WORKFLOWPROCESSINFO_PERCENTDONE_PROCESS_INFORMATION']");
                                if (xnode_Field != null)
                                {
                                    objMWBFacade = new MktgWorkBenchFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
                                    PercentDoneClass = objMWBFacade.GetPercentDoneClass(strProcessInfo, DueDate);
                                    ((XmlElement)xnode_Field).SetAttribute("PercentDoneClass", PercentDoneClass);
                                }

                            }
                            // The actual end date field is shown only for Completed or Cancelled,
                            // compared case-insensitively under the current culture.
                            if (!string.IsNullOrEmpty(strProcessInfo) && (strProcessInfo.Equals("Completed", StringComparison.CurrentCultureIgnoreCase) || strProcessInfo.Equals("Cancelled", StringComparison.CurrentCultureIgnoreCase)))
                            {
                                xnode_Field = xmldoc_FormInputXML.SelectSingleNode("FieldList/Field[@Name='WORKFLOWPROCESS_ACTUALENDDATE']");
                                if (xnode_Field != null)
                                    ((XmlElement)xnode_Field).SetAttribute("FieldVisible", "True");
                            }

                        //Setting Process Manager & Acting Process Manager
                            xNav_ProjectManager = xnav_SearchHierarchicResultXML.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROJECTMANAGER");
                            if (xNav_ProjectManager != null)
                            {
                                // The manager's display name is passed through
                                // TrimAndReplaceSpecialChars before going into InnerXml, so that
                                // the Value element can be parsed.
                                ProjectManager = ALSolutionCommon.TrimAndReplaceSpecialChars(getUserName(xNav_ProjectManager));
                                xnode_Field = xmldoc_FormInputXML.SelectSingleNode("FieldList/Field[@Name='USER_FIRSTNAME_PROJECTMANAGER']");
                                if (xnode_Field != null)
                                {
                                    xnode_Field.InnerXml = "<Value>" + ProjectManager  + "</Value>";
                                }
                            }

                            xNav_ActProjectManager = xnav_SearchHierarchicResultXML.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                            if (xNav_ActProjectManager != null)
                            {
                                ActProjectManager = ALSolutionCommon.TrimAndReplaceSpecialChars(getUserName(xNav_ActProjectManager));
                                xnode_Field = xmldoc_FormInputXML.SelectSingleNode("FieldList/Field[@Name='USER_FIRSTNAME_ACTINGPROJECTMANAGER']");
                                if (xnode_Field != null)
                                {
                                    xnode_Field.InnerXml = "<Value>" + ActProjectManager + "</Value>";
                                }
                            }

                            //Setting Marketing Activity and its nomenclature for project
                            xnav_MarketingActivityLevel = xnav_SearchHierarchicResultXML.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/MARKETINGACTIVITY_PROJECT/MARKETINGACTIVITY/ACTIVITYLEVEL");
                            // The level name found here becomes the MARKETINGACTIVITYNAME
                            // substitution for the localized labels below. When no name is found,
                            // the dictionary stays null and those labels are left as configured.
                            if (xnav_MarketingActivityLevel != null)
                            {
                                ActivityLevel = xnav_MarketingActivityLevel.InnerXml;
                                if (!string.IsNullOrEmpty(ActivityLevel))
                                {
                                    MarketingActivityNomenclature = GetActivityNomenclature(ActivityLevel);
                                    if (!string.IsNullOrEmpty(MarketingActivityNomenclature))
                                    {
                                        dictionary = new StringDictionary();
                                        dictionary.Add("MARKETINGACTIVITYNAME", MarketingActivityNomenclature);
                                    }
                                }
                            }
                            xnode_Field = xmldoc_FormInputXML.SelectSingleNode("FieldList/Field[@Name='MARKETINGACTIVITY_NAME_MARKETINGACTIVITY_PROJECT']");
                            if (xnode_Field != null)
                            {
                                xnav_MarketingActivityName = xnav_SearchHierarchicResultXML.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/MARKETINGACTIVITY_PROJECT/MARKETINGACTIVITY/NAME");
                                // A missing NAME node hides the field instead of showing an empty
                                // value.
                                if (xnav_MarketingActivityName == null)     //This means the current user does not have privilege to view the related Marketing Activity so, hide the field
                                {
                                    ((XmlElement)xnode_Field).SetAttribute("FieldVisible", "False");
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(MarketingActivityNomenclature))
                                        ((XmlElement)xnode_Field).SetAttribute("Label", Localization.GetString("ALResource", this.TenantName, "MWB_MarketingActivity_Shared", dictionary));
                                }
                            }
                            // The activity path field is hidden when the result has no
                            // ACTIVITYPATH, just like the name field above.
                            xnode_Field = xmldoc_FormInputXML.SelectSingleNode("FieldList/Field[@Name='MARKETINGACTIVITY_ACTIVITYPATH_MARKETINGACTIVITY_PROJECT']");
                            if (xnode_Field != null)
                            {
                                xnav_MarketingActivityPath = xnav_SearchHierarchicResultXML.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/MARKETINGACTIVITY_PROJECT/MARKETINGACTIVITY/ACTIVITYPATH");
                                //xnav_MarketingActivityPath does not exist so hide the field
                                if (xnav_MarketingActivityPath == null)
                                {
                                    ((XmlElement)xnode_Field).SetAttribute("FieldVisible", "False");
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(MarketingActivityNomenclature))
                                        ((XmlElement)xnode_Field).SetAttribute("Label", Localization.GetString("ALResource", this.TenantName, "MWB_ActivityPath_Shared", dictionary));
                                    // FormInputXML is reused here as a scratch string for the
                                    // field's inner XML, so it no longer holds the form input; the
                                    // output is taken from xmldoc_FormInputXML instead.
                                    FormInputXML = xnode_Field.InnerXml;
                                    // The $ALP$ tokens in the stored path are replaced with the
                                    // configured separator before the text is written back.
                                    GetActivityPathSeparator(ref FormInputXML);
                                    xnode_Field.InnerXml = FormInputXML;
                                }
                            }
                        }

                        // The caller gets the form input with every field change made above.
                        ProjectFormInputXML = xmldoc_FormInputXML.OuterXml;
                    }
                }

                return HierarchicalSearchXML;
                //______End CODE TO RETURN FORM INPUT_______
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Function to add Groups to the existing UserGroup XML list which will be later formatted by formfacade to send it to the Grid
        public void AddGroupsToUserGroupsListXML(string XML_GroupXML, ref string XML_ListDataXML)
        {
            XmlDocument xmldoc_ListDataXML = null;
            XmlNode xnode_UserGroupCollection = null;
            XmlNodeList xnodelist_UserGroups = null;
            XPathDocument xmldoc_GroupSelectionXML = null;
            XPathNodeIterator xnIter_GroupNodes = null;

            //One stringbuilder is used to append table for new group list to appended 
            //to the existing list. The second stringbuilder holds the overall new list xml
            StringBuilder sb_NewGrouptoUserGroupsListXML = null;
            StringBuilder sb_OverallNewGroupsXML = null;

            try
            {
                //Get a new instance of stringbuilder to save the section of table for <TD>
                //which corresponds to the lights on Group Row of User Group GRID
                sb_NewGrouptoUserGroupsListXML = new StringBuilder(100);
                sb_OverallNewGroupsXML = new StringBuilder(150);

                if (!string.IsNullOrEmpty(XML_GroupXML))
                {
                    xmldoc_GroupSelectionXML = new XPathDocument(new System.IO.StringReader(XML_GroupXML));
                    // Two input shapes are accepted: the GroupSelectionXML selected-groups form,
                    // and a plain GROUPCOLLECTION as the fallback.
                    xnIter_GroupNodes = xmldoc_GroupSelectionXML.CreateNavigator().Select("GroupSelectionXML/SelectedGroupsList/GROUP");
                    // Count evaluates the whole node set without moving the iterator, so the
                    // MoveNext loop below still starts at the first group.
                    if (xnIter_GroupNodes.Count == 0)
                    {
                        xnIter_GroupNodes = xmldoc_GroupSelectionXML.CreateNavigator().Select("GROUPCOLLECTION/GROUP");
                    }
                    while (xnIter_GroupNodes.MoveNext())
                    {
                        // Each group becomes one USERGROUP row; an ID or name child is written
                        // only when that child exists.
                        sb_NewGrouptoUserGroupsListXML.Append("<USERGROUP>");
                        if (xnIter_GroupNodes.Current.SelectSingleNode("GROUPID") != null)
                        {
                            sb_NewGrouptoUserGroupsListXML.Append("<USER_GROUP_ID>" + xnIter_GroupNodes.Current.SelectSingleNode("GROUPID").Value + "</USER_GROUP_ID>");
                        }
                        if (xnIter_GroupNodes.Current.SelectSingleNode("GROUPNAME") != null)
                        {
                            // The group name is passed through the special-character handler so
                            // that it can sit inside the list XML.
                            sb_NewGrouptoUserGroupsListXML.Append("<USER_GROUP_NAME>" + Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(xnIter_GroupNodes.Current.SelectSingleNode("GROUPNAME").Value) + "</USER_GROUP_NAME>");
                        }
                        sb_NewGrouptoUserGroupsListXML.Append("<USER_GROUP>Group</USER_GROUP>");
                        // The display column holds the localized Group_Shared text, while
                        // USER_GROUP keeps the fixed value Group that the removal query below
                        // matches on.
                        sb_NewGrouptoUserGroupsListXML.AppendFormat("<USER_GROUPDISPLAY>{0}</USER_GROUPDISPLAY></USERGROUP>", Localization.GetString("ALResource", this.TenantName, "Group_Shared"));
                    }

                    // With no existing list, a new USERGROUPCOLLECTION holding only the new group
                    // rows is created.
                    if (string.IsNullOrEmpty(XML_ListDataXML))
                    {
                        sb_OverallNewGroupsXML.Append("<USERGROUPCOLLECTION>" + sb_NewGrouptoUserGroupsListXML.ToString() + "</USERGROUPCOLLECTION>");
                        XML_ListDataXML = sb_OverallNewGroupsXML.ToString();
                    }
                    else
                    {
                        xmldoc_ListDataXML = new XmlDocument();
                        xmldoc_ListDataXML.LoadXml(XML_ListDataXML);
                        // A list whose root is not USERGROUPCOLLECTION is re-serialised without
                        // change.
                        xnode_UserGroupCollection = xmldoc_ListDataXML.SelectSingleNode("USERGROUPCOLLECTION");

                        if (xnode_UserGroupCollection != null)
                        {
                            // This selects every row with the fixed Group marker, so it matches
                            // rows from earlier calls whatever their names.
                            xnodelist_UserGroups = xnode_UserGroupCollection.SelectNodes("USERGROUP[USER_GROUP = 'Group']");
                            
                            // Every earlier Group row is removed, so calling the method again with
                            // the same groups replaces them rather than adding duplicates.
                            for (int i = xnodelist_UserGroups.Count - 1; i >= 0; i--)
                            {
                                // If a group node already exists the we have to Replace the node for Refresh as the new way of getting groups each time the configurator window is opened would be like
                                // Group Names would be same on different instances hence need to refresh the node in XML.
                                xnode_UserGroupCollection.RemoveChild(xnodelist_UserGroups[i]);
                            }

                            // Appending through InnerXml re-serialises and re-parses the whole
                            // collection, so the new rows must be well-formed.
                            xnode_UserGroupCollection.InnerXml += sb_NewGrouptoUserGroupsListXML.ToString();
                        }

                        XML_ListDataXML = xmldoc_ListDataXML.OuterXml;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Function to add Users to the existing UserGroup XML list which will be later formatted by formfacade to send it to the Grid
        public void AddUsersToUserGroupsListXML(string XML_UserXML, ref string XML_ListDataXML)
        {
            XmlDocument xmldoc_ListDataXML = null;
            XmlNode xnode_UserGroupCollection = null;
            XmlNodeList xnodelist_UserGroups = null;
            XPathDocument xmldoc_UserSelectionXML = null;
            XPathNodeIterator xnIter_UserNodes = null;
            string UserDisplayName = null;
            //One stringbuilder is used to append table for new user list to appended 
            //to the existing list. The second stringbuilder holds the overall new list xml
            StringBuilder sb_NewUsertoUserGroupsListXML = null;
            StringBuilder sb_OverallNewUsersXML = null;

            try
            {
                //Get a new instance of stringbuilder to save the section of table for <TD>
                //which corresponds to the lights on Group Row of User Group GRID
                sb_NewUsertoUserGroupsListXML = new StringBuilder(100);
                sb_OverallNewUsersXML = new StringBuilder(150);

                if (!string.IsNullOrEmpty(XML_UserXML))
                {
                    xmldoc_UserSelectionXML = new XPathDocument(new System.IO.StringReader(XML_UserXML));
                    xnIter_UserNodes = xmldoc_UserSelectionXML.CreateNavigator().Select("UserSelectionXML/SelectedUsersList/USER");
                    if (xnIter_UserNodes.Count == 0)
                    {
                        xnIter_UserNodes = xmldoc_UserSelectionXML.CreateNavigator().Select("USERCOLLECTION/USER");
                    }

                    while (xnIter_UserNodes.MoveNext())
                    {
                        sb_NewUsertoUserGroupsListXML.Append("<USERGROUP>");
                        // The ID is written only when a USERID child exists.
                        if (xnIter_UserNodes.Current.SelectSingleNode("USERID") != null)
                        {
                            sb_NewUsertoUserGroupsListXML.Append("<USER_GROUP_ID>" + xnIter_UserNodes.Current.SelectSingleNode("USERID").Value + "</USER_GROUP_ID>");
                        }
                        // A LOGINNAME child is required before a name is written, and the display
                        // name itself comes from getUserName on the whole user node.
                        if (xnIter_UserNodes.Current.SelectSingleNode("LOGINNAME") != null)
                        {
                            UserDisplayName = getUserName(xnIter_UserNodes.Current);
                            sb_NewUsertoUserGroupsListXML.Append("<USER_GROUP_NAME>" + Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(UserDisplayName) + "</USER_GROUP_NAME>");
                        }
                        // The fixed value User is what the removal query below matches on when the
                        // list is refreshed.
                        sb_NewUsertoUserGroupsListXML.Append("<USER_GROUP>User</USER_GROUP>");
                        sb_NewUsertoUserGroupsListXML.AppendFormat("@<USER_GROUPDISPLAY>{0}</USER_GROUPDISPLAY></USERGROUP>", Localization.GetString("ALResource", this.TenantName, "User_Shared"));
                    }

                    // With no existing list, the new user rows form the whole collection.
                    if (string.IsNullOrEmpty(XML_ListDataXML))   
                    {
                        sb_OverallNewUsersXML.Append("<USERGROUPCOLLECTION>" + sb_NewUsertoUserGroupsListXML.ToString() + "</USERGROUPCOLLECTION>");
                        XML_ListDataXML = sb_OverallNewUsersXML.ToString();
                    }
                    else
                    {
                        xmldoc_ListDataXML = new XmlDocument();
                        xmldoc_ListDataXML.LoadXml(XML_ListDataXML);
                        xnode_UserGroupCollection = xmldoc_ListDataXML.SelectSingleNode("USERGROUPCOLLECTION");

                        if (xnode_UserGroupCollection != null)
                        {
                            // Only rows marked User are selected, so the Group rows added by
                            // AddGroupsToUserGroupsListXML stay in place.
                            xnodelist_UserGroups = xnode_UserGroupCollection.SelectNodes("USERGROUP[USER_GROUP = 'User']");
                            for (int i = xnodelist_UserGroups.Count - 1; i >= 0; i--)
                            {
                                xnode_UserGroupCollection.RemoveChild(xnodelist_UserGroups[i]);   
                            }

                            // The new user rows go after any Group rows that remain in the
                            // collection.
                            xnode_UserGroupCollection.InnerXml += sb_NewUsertoUserGroupsListXML.ToString();
                        }
                        XML_ListDataXML = xmldoc_ListDataXML.OuterXml;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion


    }
}
