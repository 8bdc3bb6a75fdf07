/*
 * Handles contributor changes picked from a grid and rebuilds the XML behind the deliverable and
 * task grids after rows change. ContributorSelectedFromGrid splits a "$AL$"-delimited argument and
 * reads the activity's current resource, contributor and workflow settings through
 * getActivityResources. It then builds an ACTIVITY fragment that unlinks the old contributor and
 * links the new one, sends it to UpdateStep, and may stamp a notification. The two grid methods
 * turn a comma-separated row-ID list into a distinct, comma-joined ID list and fetch hierarchical
 * data through SearchConfiguration.GetHierarchialData. They then splice the returned
 * WORKFLOWPROCESS elements into the first result wherever WORKFLOWPROCESSID values match. Each
 * method returns null or empty on success, error-collection XML from ALErrorCommon on failure, and
 * hands its results back through out parameters that the catch block sets to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using System.Data;

using Welbeza.Solutions.Facade.CommonFacade;
using ACT = System.Collections.Generic;

using Welbeza.Solutions.Facade.TMSFacade;
using System.Security.AccessControl;
using Welbeza.Solutions.Facade.PMFacade;
using Welbeza.Solutions.Facade.NotificationFacade;
namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        /// <summary>
        /// Returns "NONE" when no change should be made, null or empty after a successful update or
        /// when the chosen contributor already holds the step, and error XML otherwise. On any
        /// early "NONE" return, the activity name and process type outputs hold empty strings.
        /// </summary>
        public string ContributorSelectedFromGrid(string str_EventArg, out string str_ActivityID, out string str_NewContributorName,
                                                  out string str_ActivityName, out string str_ProcessType)
        {
            string RetErr = null;
            string str_ContributorID = null;
            string str_ResourceType = null;
            string strUserNewContributorID = null;
            string strResIDNewContributor = null;
            string strResourceID = null;
            string strUserID = null;
            string strActResID = null;
            string strTenantID = null;
            string[] arr_Input = null;
            string otherContributorXML = null;
            string auditAttributes = null;
            string rs_var = null;

            StringBuilder str_ChangeContributor = null;
            XPathDocument ActivityCollectionDoc = null;
            XPathNodeIterator iterator = null;
            XPathNavigator navigator = null;

            // Stays true unless the current user, resource link and resource type all match the
            // new selection. Only that case skips the update.
            bool blnInsertMode = true;
            string userName = null;

            MWB_Helper MWBHelper = null;
            // StringSplitOptions.None keeps empty segments, so every field stays at a fixed
            // position even when a value between separators is blank.
            string[] chArrDash = new string[] { "$AL$" };
            ALErrorCommon objErrorCommon = new ALErrorCommon();

            try
            {

                // The argument must have at least ten segments. With fewer, reading index 9
                // throws, and the catch turns that into error XML with all outputs set to null.
                arr_Input = str_EventArg.Split(chArrDash, StringSplitOptions.None);

                // The positions used are 0 for the new user ID, 1 for the display name, 2 for the
                // contributor ID compared against the resource type, 3 for the new resource ID, 4
                // for the activity ID and 9 for the tenant ID. Positions 5 to 8 are not read here.
                strUserNewContributorID = arr_Input[0];
                str_NewContributorName = arr_Input[1];
                str_ContributorID = arr_Input[2];
                strResIDNewContributor = arr_Input[3];
                str_ActivityID = arr_Input[4];
                strTenantID = arr_Input[9];
                // These outputs are set before any lookup, so the "NONE" early returns still hand
                // back non-null strings.
                str_ActivityName = "";
                str_ProcessType = "";

                //Query the database for resource of the activity id

                RetErr = getActivityResources(str_ActivityID, out otherContributorXML, true, strUserNewContributorID, strTenantID);
                // Every later step needs the activity XML, so a lookup error skips straight to the
                // error wrapping below.
                if (string.IsNullOrEmpty(RetErr))
                {
                    ActivityCollectionDoc = new XPathDocument(new StringReader(otherContributorXML));
                    // The current assignment is read only when the activity has at least one
                    // RESOURCE under ACTIVITY_RESOURCE. Otherwise the four current values stay
                    // null and no unlink XML is built.
                    iterator = ActivityCollectionDoc.CreateNavigator().Select("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCE/RESOURCE");
                    if (iterator.Count > 0)
                    {
                        // The first actual resource gives the assigned resource's ID and its type,
                        // which is later compared with the contributor ID from position 2.
                        navigator = ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE");
                        if (navigator != null)
                        {
                            strResourceID = navigator.SelectSingleNode("RESOURCEID").Value;
                            str_ResourceType = navigator.SelectSingleNode("RESOURCETYPE").Value;
                        }

                        navigator = null;
                        // The predicate picks the outer RESOURCE that wraps an actual resource.
                        // Its RESOURCEID is the link that the unlink XML marks as modified.
                        navigator = ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCE/RESOURCE[ACTUAL_RESOURCE/RESOURCE]");
                        if (navigator != null)
                        {
                            strActResID = navigator.SelectSingleNode("RESOURCEID").Value;
                        }

                        navigator = null;
                        // The user ID of the current contributor is the one that gets
                        // disassociated if the assignment changes.
                        navigator = ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_CONTRIBUTOR");
                        if (navigator != null)
                        {
                            strUserID = navigator.SelectSingleNode("USER/USERID").Value;
                        }


                    }//if (iterator.Count > 0)

                    //Get the Process Type
                    if (ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY") != null)
                    {
                        // The process type stays "" when WORKFLOWSUBCATEGORY is absent, so none of
                        // the Route or Discussion branches below apply.
                        str_ProcessType = ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").Value;
                    }


                    //Get the Route method 
                    if (ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD") != null)
                    {
                        // rs_var stays null when ROUTEMETHOD is absent. string.Compare of null
                        // against "Simultaneous" is not 0, so the simultaneous check fails.
                        rs_var = ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD").Value;
                    }

                    // && binds tighter than ||, so this reads as ((Route or Multi-FileRoute) and
                    // Simultaneous) or Discussion. For example, Discussion with any route method
                    // enters, while Route with a sequential method does not.
                    if ((string.Compare(str_ProcessType, "Route", true) == 0
                            || string.Compare(str_ProcessType, "Multi-FileRoute", true) == 0)
                        && string.Compare(rs_var, "Simultaneous", true) == 0
                        || string.Compare(str_ProcessType, "Discussion", true) == 0)
                    {
                        // For those processes, a user who already contributes to any activity of
                        // the same workflow is not added again. "NONE" is returned with no update.
                        if (ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_CONTRIBUTOR/USER[USERID='"
                                                                                   + strUserNewContributorID + "']") != null)
                        {
                            return "NONE";
                        }

                    }

                    // In a Discussion, the current session user cannot be chosen as the new
                    // contributor.
                    if (string.Compare(str_ProcessType, "Discussion", true) == 0
                            && string.Compare(strUserNewContributorID, base.UserID, true) == 0)
                    {
                        return "NONE";
                    }

                    //Build XML for updating the CONTRIBUTOR
                    str_ChangeContributor = new StringBuilder(200);
                    // The fragment opens here and is closed only in the insert branch. When
                    // nothing changes, the builder is simply discarded.
                    str_ChangeContributor.Append("<ACTIVITY>\r\n                                            <ACTIVITYID>" + System.Security.SecurityElement.Escape(str_ActivityID) + "</ACTIVITYID>");
                    //Set the activity name to the new contributor name only in case of the Discussion process 
                    if (string.Compare(str_ProcessType, "Discussion", true) == 0)
                    {
                        // In a Discussion, the step is renamed to the new contributor's cleaned
                        // name, and that name is also returned through the out parameter.
                        str_ActivityName = ALSolutionCommon.TrimAndReplaceSpecialChars(str_NewContributorName);
                        str_ChangeContributor.Append("<ACTIVITYNAME>" + str_ActivityName + "</ACTIVITYNAME>");
                    }

                    //Set the Activity NAME change only in case of Route and Multi-Flow route
                    if (string.Compare(str_ProcessType, "Route", true) == 0
                           || string.Compare(str_ProcessType, "Multi-FileRoute", true) == 0)
                    {
                        MWBHelper = new MWB_Helper(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                        // For Route processes, the existing name is decoded first so that the old
                        // contributor's plain name can be found inside it as text.
                        str_ActivityName = ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITYNAME").Value;

                        str_ActivityName = ALSpecialCharHandling.DecodeSpecialCharacters(str_ActivityName);

                        if (ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_CONTRIBUTOR/USER") != null)
                        {
                            userName = MWBHelper.getUserName(ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_CONTRIBUTOR/USER"));
                            // Only names containing the old contributor's name are rewritten.
                            // Replace swaps every occurrence, so "Review by Ann" becomes "Review
                            // by Bob" when Ann is replaced by Bob. Names without it leave
                            // ACTIVITYNAME out of the update.
                            if (str_ActivityName.Contains(userName))
                            {
                                str_ActivityName = str_ActivityName.Replace(userName, str_NewContributorName);
                                str_ActivityName = ALSolutionCommon.TrimAndReplaceSpecialChars(str_ActivityName);
                                str_ChangeContributor.Append("<ACTIVITYNAME>" + str_ActivityName + "</ACTIVITYNAME>"); // Set whole string instead of contributor name
                            }
                        }
                    }

                    // All four current values must be present before the assignment is compared or
                    // unlinked. If any is missing, the new contributor is added without removing
                    // anything.
                    if (!string.IsNullOrEmpty(strUserID) && !string.IsNullOrEmpty(strResourceID) && !string.IsNullOrEmpty(strActResID) && !string.IsNullOrEmpty(str_ResourceType))
                    {
                        // The same user, resource link and resource type mean the selection
                        // matches what is already stored, so no update is sent.
                        if (string.Compare(strUserID, strUserNewContributorID, true) == 0 && string.Compare(strActResID, strResIDNewContributor, true) == 0 && string.Compare(str_ResourceType, str_ContributorID, true) == 0)
                        {
                            blnInsertMode = false;
                        }
                        else
                        {
                            // The old user, the old actual resource and the old contributor are
                            // each marked DISASSOCIATE='TRUE' inside the same ACTIVITY that then
                            // adds the new ones. UpdateStep therefore receives the removal and the
                            // insertion in one fragment.
                            str_ChangeContributor.Append("<ACTIVITY_RESOURCE TYPE='RELATION'>\r\n                                                    <RESOURCE MODIFIED='TRUE'>\r\n                                                        <RESOURCEID>"
                                                       + strActResID
                                                       + "</RESOURCEID>\r\n                                                        <ACTUAL_RESOURCE TYPE='RELATION'>\r\n                                                            <RESOURCE MODIFIED='TRUE'>\r\n                                                                <RESOURCEID>"
                                                       + strResourceID
                                                       + "</RESOURCEID>\r\n                                                                <RESOURCE_USER TYPE='RELATION' DISASSOCIATE='TRUE'>"
                                                       + strUserID
                                                       + "</RESOURCE_USER>\r\n                                                             </RESOURCE>\r\n                                                        </ACTUAL_RESOURCE>\r\n                                                        <ACTUAL_RESOURCE TYPE='RELATION' DISASSOCIATE='TRUE'>"
                                                       + strResourceID
                                                       + "</ACTUAL_RESOURCE>\r\n                                                    </RESOURCE>\r\n                                                 </ACTIVITY_RESOURCE>\r\n                                                 <ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>"
                                                       + strUserID
                                                       + "</ACTIVITY_CONTRIBUTOR>");
                        }
                    }

                    if (blnInsertMode)
                    {
                        // The new resource link ID and, below, the user ID are XML-escaped before
                        // being placed inside element text.
                        str_ChangeContributor.Append("<ACTIVITY_RESOURCE TYPE='RELATION'>\r\n                                                <RESOURCE MODIFIED='TRUE'>\r\n                                                    <RESOURCEID>"
                                                   + System.Security.SecurityElement.Escape(strResIDNewContributor)
                                                   + "</RESOURCEID>\r\n                                                    <ACTUAL_RESOURCE TYPE='RELATION'>\r\n                                                        <RESOURCE>");

                        // The resource type is EVERYONE for a Discussion, or for a Route or
                        // Multi-FileRoute step that was already EVERYONE. In every other case it
                        // is the cleaned contributor ID from position 2.
                        if (string.Compare(str_ProcessType, "Discussion", true) == 0)
                        {
                            str_ChangeContributor.Append("<RESOURCETYPE>EVERYONE");
                        }
                        else if ((string.Compare(str_ProcessType, "Route", true) == 0
                            || string.Compare(str_ProcessType, "Multi-FileRoute", true) == 0)
                            && string.Compare(str_ResourceType, "EVERYONE", true) == 0)
                        {
                            str_ChangeContributor.Append("<RESOURCETYPE>EVERYONE");
                        }
                        else
                        {
                            str_ChangeContributor.Append("<RESOURCETYPE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_ContributorID));
                        }

                        // The new user is attached both as the resource's assigned user and as the
                        // activity contributor, with USERASSIGNED set to True.
                        str_ChangeContributor.Append("</RESOURCETYPE>\r\n                                                            <USERASSIGNED>True</USERASSIGNED>\r\n                                                            <RESOURCE_USER TYPE='RELATION'>"
                                                   + System.Security.SecurityElement.Escape(strUserNewContributorID)
                                                   + "</RESOURCE_USER>\r\n                                                        </RESOURCE>\r\n                                                    </ACTUAL_RESOURCE>\r\n                                                </RESOURCE>\r\n                                            </ACTIVITY_RESOURCE>\r\n                                            <ACTIVITY_CONTRIBUTOR TYPE='RELATION'>"
                                                   + System.Security.SecurityElement.Escape(strUserNewContributorID)
                                                   + "</ACTIVITY_CONTRIBUTOR>");
                        str_ChangeContributor.Append("</ACTIVITY>");

                        // The finished fragment is passed by reference, so UpdateStep may rewrite
                        // it. It is not read again afterwards.
                        auditAttributes = str_ChangeContributor.ToString();

                        RetErr = UpdateStep(false, false, false, ref auditAttributes); //For change contributor at step level

                        if (string.IsNullOrEmpty(RetErr))
                        {
                            // A notification is stamped only after a successful update and only
                            // when position 9 equals "ACTIVE" in any letter case. It receives the
                            // whole WORKFLOWPROCESS subtree of the activity.
                            if (strTenantID.ToUpper() == "ACTIVE")
                            {
                                otherContributorXML = ActivityCollectionDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS").OuterXml;
                                StampNotificationForChangedContributor(otherContributorXML, str_NewContributorName, strUserNewContributorID);
                            }
                        }
                    }//End of If BLN_INSERT
                }//End of if String empty RetErr

                // Errors from getActivityResources or UpdateStep are wrapped in the same error
                // code, so callers always receive collection XML rather than the raw message.
                if (!string.IsNullOrEmpty(RetErr))
                {
                    objErrorCommon.AppendError("MWBFACADE_STEP_CONTRIBUTORSELCTIONFAILED", null, "ContributorSelectedFromGrid", null, RetErr);
                    RetErr = objErrorCommon.ErrorCollectionXML;
                }

                return RetErr;
            }//end of try
            catch (Exception ex)
            {
                // Any exception, including a short argument or a missing XML node read through
                // .Value, is reported under the same code, and all outputs are set to null.
                objErrorCommon.AppendError("MWBFACADE_STEP_CONTRIBUTORSELCTIONFAILED", null, "ContributorSelectedFromGrid", ex, ex.Message);
                RetErr = objErrorCommon.ErrorCollectionXML;

                str_ActivityID = null;
                str_ActivityName = null;
                str_NewContributorName = null;
                str_ProcessType = null;
                return RetErr;
            }
        }

        #region "RowID Operations"

        /// <summary>
        /// Builds a WORKFLOWPROCESS for the project whose PROCESS_ACTIVITY holds its activities.
        /// Activity rows get their sub-workflow filled in, and task rows get nested sub-workflows
        /// replaced with fresh data. Without subflows or row IDs, PROCESS_ACTIVITY holds nothing.
        /// </summary>
        public string getXmlForUpdateDeliverableGrid(string str_ProjectID, string str_RowIDList, out string str_ReturnXML)
        {
            SearchConfiguration objSearchConfiguration = null;
            XPathDocument xmlDocument = null;
            XPathNodeIterator iterator = null;

            string XMLDoc_SearchXML = null;
            string XMLDoc_SearchResult = null;
            string str_ARXML = null;
            string str_WrkPrcID = null;
            String[] arr_TempID = null;
            // Row IDs are split on the text "PA", and the piece before it is taken as the ID.
            string[] arr_TempRowID = { "PA" };
            string[] arr_RowIDList;
            string str_RetErr = null;

            StringBuilder lstr_ActivityIds = null;
            StringBuilder lstr_TaskIds = null;
            ALErrorCommon objErrorCommon = new ALErrorCommon();

            //XElement for managing the output objects
            XElement xml_Activity_Collection = null;
            XElement xml_SubFlowProcess = null;
            XElement xml_SubFlowProcess_Temp = null;
            XElement xml_ProcessInformation_Temp = null;

            try
            {
                //initiliaze the output variables
                str_ReturnXML = null;

                //Define and initialize the Environmental variables
                objSearchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);

                //Get the hierarchical data of the activities for the given project id
                XMLDoc_SearchXML = getSearchXMLForDeliverableGrid_Project(str_ProjectID);
                // The first query loads the project's activity hierarchy, and later steps splice
                // data into it.
                str_RetErr = objSearchConfiguration.GetHierarchialData(XMLDoc_SearchXML, ref XMLDoc_SearchResult);
                if (string.IsNullOrEmpty(str_RetErr) && !string.IsNullOrEmpty(XMLDoc_SearchResult))
                {
                    xmlDocument = new XPathDocument(new StringReader(XMLDoc_SearchResult));
                    iterator = xmlDocument.CreateNavigator().Select("ACTIVITYCOLLECTION/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS");

                    // Rows are processed only when the project has sub-workflow processes and a
                    // row list was given. Otherwise str_ARXML stays null and the output's
                    // PROCESS_ACTIVITY is empty, because concatenating null adds nothing.
                    if (iterator.Count > 0 && !string.IsNullOrEmpty(str_RowIDList))
                    {
                        lstr_ActivityIds = new StringBuilder(50);
                        lstr_TaskIds = new StringBuilder(50);

                        //Collect the activity ids and task ids from the given row ids
                        arr_RowIDList = str_RowIDList.Split(',');

                        foreach (string str_RowID in arr_RowIDList)
                        {
                            // A row ID containing "_1" counts as an activity row, and one
                            // containing "_2" as a task row. An ID containing both is treated as
                            // an activity, because this test runs first.
                            if (str_RowID.Contains("_1"))//Row id is for activity
                            {
                                // For a row ID such as "45PA7_1", the split gives "45" and "7_1",
                                // and "45" is kept. RemoveEmptyEntries means an ID starting with
                                // "PA" yields its next piece instead.
                                arr_TempID = str_RowID.Split(arr_TempRowID, StringSplitOptions.RemoveEmptyEntries);

                                // The builder is kept wrapped in commas, for example ",45,12,", so
                                // searching for ",id," finds only whole IDs and skips duplicates.
                                if (!lstr_ActivityIds.ToString().Contains(","
                                    + arr_TempID[0] + ","))
                                {
                                    // The first ID brings the leading comma, and later IDs add
                                    // only a trailing one. This keeps the ",a,b," shape that the
                                    // duplicate check relies on.
                                    if (lstr_ActivityIds.Length > 0)
                                        lstr_ActivityIds.Append(arr_TempID[0] + ",");
                                    else
                                        lstr_ActivityIds.Append("," + arr_TempID[0] + ",");
                                }
                            }
                            else if (str_RowID.Contains("_2"))//Row id is for Task
                            {
                                // Task IDs are taken and de-duplicated the same way as activity
                                // IDs, in their own builder.
                                arr_TempID = str_RowID.Split(arr_TempRowID, StringSplitOptions.RemoveEmptyEntries);

                                if (!lstr_TaskIds.ToString().Contains(","
                                   + arr_TempID[0] + ","))
                                {
                                    if (lstr_TaskIds.Length > 0)
                                        lstr_TaskIds.Append(arr_TempID[0] + ",");
                                    else
                                        lstr_TaskIds.Append("," + arr_TempID[0] + ",");
                                }
                            }

                        }//End of for

                        //Query the database for getting hieraricial data of activity ids
                        if (lstr_ActivityIds.Length > 0)
                        {
                            // The trailing and leading commas are dropped, turning ",45,12," into
                            // "45,12" for the search XML.
                            lstr_ActivityIds.Remove(lstr_ActivityIds.Length - 1, 1);
                            lstr_ActivityIds.Remove(0, 1);

                            XMLDoc_SearchXML = getSearchXMLForDeliverableGrid_Deliverable(lstr_ActivityIds.ToString());
                            str_RetErr = objSearchConfiguration.GetHierarchialData(XMLDoc_SearchXML, ref XMLDoc_SearchResult);
                            if (string.IsNullOrEmpty(str_RetErr) && !string.IsNullOrEmpty(XMLDoc_SearchResult))
                            {
                                // The project's activities are captured as text before xmlDocument
                                // is replaced by the new result.
                                str_ARXML = xmlDocument.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION").InnerXml;
                                xmlDocument = new XPathDocument(new StringReader(XMLDoc_SearchResult));

                                iterator = xmlDocument.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                                foreach (XPathNavigator nav_WorkflowProcess in iterator)
                                {
                                    // Each fetched process is matched by its exact
                                    // "<WORKFLOWPROCESSID>id</WORKFLOWPROCESSID>" text. Every such
                                    // occurrence is replaced with the process's full inner XML,
                                    // which itself still contains the ID element. A match needs
                                    // identical text, with no added whitespace.
                                    str_WrkPrcID = "<WORKFLOWPROCESSID>" + nav_WorkflowProcess.SelectSingleNode("WORKFLOWPROCESSID").Value + "</WORKFLOWPROCESSID>";
                                    str_ARXML = str_ARXML.Replace(str_WrkPrcID, nav_WorkflowProcess.InnerXml);
                                }

                                //Query the database for getting hierarichial data of Task ids
                                if (lstr_TaskIds.Length > 0)
                                {
                                    // The task list is trimmed the same way, and task data is
                                    // fetched only after the activity data merged successfully.
                                    lstr_TaskIds.Remove(lstr_TaskIds.Length - 1, 1);
                                    lstr_TaskIds.Remove(0, 1);

                                    XMLDoc_SearchXML = getSearchXMLForDeliverableGrid_Task(lstr_TaskIds.ToString());
                                    str_RetErr = objSearchConfiguration.GetHierarchialData(XMLDoc_SearchXML, ref XMLDoc_SearchResult);
                                    if (string.IsNullOrEmpty(str_RetErr) && !string.IsNullOrEmpty(XMLDoc_SearchResult))
                                    {
                                        // The spliced text may hold several ACTIVITY elements, so
                                        // it is wrapped in one root before loading it as an
                                        // XElement.
                                        xml_Activity_Collection = XElement.Load(System.Xml.XmlReader.Create(new StringReader("<ACTIVITYCOLLECTION>"
                                                + str_ARXML + "</ACTIVITYCOLLECTION>")));
                                        xmlDocument = new XPathDocument(new StringReader(XMLDoc_SearchResult));

                                        iterator = xmlDocument.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                                        foreach (XPathNavigator nav_SubFlowProces in iterator)
                                        {
                                            // The candidates are subflow activities nested one
                                            // workflow level below the project's own activities.
                                            IEnumerable<XElement> activityId_SubflowActivity = xml_Activity_Collection.XPathSelectElements("ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY");
                                            // The first candidate whose WORKFLOWPROCESSID equals
                                            // the fetched process's ID is chosen. A candidate
                                            // without that child makes .Value throw, which ends in
                                            // the catch.
                                            xml_SubFlowProcess_Temp = activityId_SubflowActivity.Where(ele =>
                                            {
                                                XPathNavigator nav_Iterator_RowId = ele.CreateNavigator();
                                                return nav_Iterator_RowId.SelectSingleNode(ALConstants.XML_WORKFLOWPROCESSID).Value.Equals
                                                (nav_SubFlowProces.SelectSingleNode(ALConstants.XML_WORKFLOWPROCESSID).Value);
                                            }
                                            ).FirstOrDefault();
                                            if (xml_SubFlowProcess_Temp != null)
                                            {
                                                // The old workflow information is taken before
                                                // removal so that it can be re-attached under the
                                                // replacement process. If it is absent, adding null
                                                // changes nothing.
                                                xml_ProcessInformation_Temp = xml_SubFlowProcess_Temp.XPathSelectElement("WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION");
                                                xml_SubFlowProcess_Temp.Element("WORKFLOWPROCESS").Remove();
                                                // The fetched process replaces the old one under the
                                                // same SUBFLOWACTIVITY. The old information is then
                                                // added to the new element, and because it still has
                                                // a parent, LINQ to XML adds a copy.
                                                xml_SubFlowProcess = XElement.Load(System.Xml.XmlReader.Create(new StringReader(nav_SubFlowProces.OuterXml)));
                                                xml_SubFlowProcess_Temp.Add(xml_SubFlowProcess);
                                                xml_SubFlowProcess_Temp.Element("WORKFLOWPROCESS").Add(xml_ProcessInformation_Temp);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When no activity rows were given, the project's activities are
                            // returned as loaded, and task rows are not fetched.
                            str_ARXML = xmlDocument.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION").InnerXml;
                        }
                    }

                    // The XElement exists only when the task step ran. In every other case the
                    // spliced or original activity text is used.
                    if (xml_Activity_Collection != null)
                    {
                        // The temporary root tags are removed by text replacement, leaving the
                        // formatted ACTIVITY elements inside PROCESS_ACTIVITY.
                        str_ReturnXML = "<WORKFLOWPROCESS>"
                                        + "<WORKFLOWPROCESSID>" + str_ProjectID + "</WORKFLOWPROCESSID>" 
                                        + "<PROCESS_ACTIVITY>"
                                        + xml_Activity_Collection.ToString().Replace("<ACTIVITYCOLLECTION>", "").Replace("</ACTIVITYCOLLECTION>", "")
                                        + "</PROCESS_ACTIVITY></WORKFLOWPROCESS>";
                    }
                    else
                    {
                        str_ReturnXML = "<WORKFLOWPROCESS>"
                                        + "<WORKFLOWPROCESSID>" + str_ProjectID + "</WORKFLOWPROCESSID>"
                                        + "<PROCESS_ACTIVITY>"
                                        + str_ARXML
                                        + "</PROCESS_ACTIVITY></WORKFLOWPROCESS>";
                    }
                    
                }

                // An error from any of the three queries is wrapped here. str_ReturnXML may still
                // have been built from the data gathered before that query.
                if (!string.IsNullOrEmpty(str_RetErr))
                {
                    objErrorCommon.AppendError("MWBFACADE_DELIVERABLE_UPDATEGRIDFAILED", null, "getXmlForUpdateDeliverableGrid", null, str_RetErr);
                    str_RetErr = objErrorCommon.ErrorCollectionXML;
                }

                return str_RetErr;
            }//end of try
            catch (Exception ex)
            {
                objErrorCommon.AppendError("MWBFACADE_DELIVERABLE_UPDATEGRIDFAILED", null, "getXmlForUpdateDeliverableGrid", ex, ex.Message);
                str_RetErr = objErrorCommon.ErrorCollectionXML;

                str_ReturnXML = null;
                return str_RetErr;
            }
        }

        /// <summary>
        /// Returns the deliverable's WORKFLOWPROCESSCOLLECTION with the subflow processes of the
        /// selected task rows replaced by freshly fetched ones. Without matching rows, the first
        /// search result is returned unchanged.
        /// </summary>
        public string getXmlForUpdateTaskGrid(string str_DeliverableID, string str_RowIDList, out string str_ReturnXML)
        {
            SearchConfiguration objSearchConfiguration = null;
            XPathDocument xmlDocument = null;
            XPathNodeIterator iterator = null;

            string XMLDoc_SearchXML = null;
            string XMLDoc_SearchResult = null;
            string str_ActivityIds = null;
            string[] arr_RowIDList;
            string str_RetErr = null;

            StringBuilder lstr_TaskIds = null;
            ALErrorCommon objErrorCommon = new ALErrorCommon();

            //XElement for managing the output objects
            XElement xml_Activity_Collection = null;
            XElement xml_SubFlowProcess = null;
            XElement xml_SubFlowProcess_Temp = null;
            XElement xml_ProcessInformation_Temp = null;
            XElement xml_ProcessInfo_Temp = null;

            try
            {
                //initiliaze the output variables
                str_ReturnXML = null;

                //Define and initialize the Environmental variables
                objSearchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);

                //Get the hierarchical data of the deliverable
                XMLDoc_SearchXML = getSearchXMLForTaskGrid_Deliverable(str_DeliverableID);
                str_RetErr = objSearchConfiguration.GetHierarchialData(XMLDoc_SearchXML, ref XMLDoc_SearchResult);
                if (string.IsNullOrEmpty(str_RetErr) && !string.IsNullOrEmpty(XMLDoc_SearchResult))
                {
                    xmlDocument = new XPathDocument(new StringReader(XMLDoc_SearchResult));
                    // The raw first result is kept as the fallback output in case no merge takes
                    // place.
                    str_ActivityIds = XMLDoc_SearchResult;

                    iterator = xmlDocument.CreateNavigator().Select
                        ("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS");

                    if (iterator.Count > 0 && !string.IsNullOrEmpty(str_RowIDList))
                    {
                        lstr_TaskIds = new StringBuilder(50);

                        //Collect the task ids from the given row ids
                        arr_RowIDList = str_RowIDList.Split(',');

                        foreach (string str_RowID in arr_RowIDList)
                        {
                            // Only IDs containing "_1" are used. The ID is the row ID minus its
                            // last two characters, so "88_1" gives "88".
                            if (str_RowID.Contains("_1"))
                            {
                                //Row id is for Task
                                if (!lstr_TaskIds.ToString().Contains("," + str_RowID.Substring(0, str_RowID.Length - 2) + ","))
                                {
                                    // The same ",a,b," wrapping as in the deliverable grid keeps
                                    // task IDs whole and distinct.
                                    if (lstr_TaskIds.Length > 0)
                                        lstr_TaskIds.Append(str_RowID.Substring(0, str_RowID.Length - 2) + ",");
                                    else
                                        lstr_TaskIds.Append("," + str_RowID.Substring(0, str_RowID.Length - 2) + ",");
                                }
                            }

                        }//End of for

                        if (lstr_TaskIds.Length > 0)
                        {
                            // Both wrapping commas are dropped before the comma-joined list goes
                            // into the task search XML.
                            lstr_TaskIds.Remove(lstr_TaskIds.Length - 1, 1);
                            lstr_TaskIds.Remove(0, 1);

                            XMLDoc_SearchXML = getSearchXMLForTaskGrid_Task(lstr_TaskIds.ToString());
                            str_RetErr = objSearchConfiguration.GetHierarchialData(XMLDoc_SearchXML, ref XMLDoc_SearchResult);
                            if (string.IsNullOrEmpty(str_RetErr) && !string.IsNullOrEmpty(XMLDoc_SearchResult))
                            {
                                // The first result is reloaded from the document's root element so
                                // that it can be edited as an XElement.
                                str_ActivityIds = xmlDocument.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION").OuterXml;
                                xml_Activity_Collection = XElement.Load(System.Xml.XmlReader.Create(new StringReader(str_ActivityIds)));
                                xmlDocument = new XPathDocument(new StringReader(XMLDoc_SearchResult));

                                iterator = xmlDocument.CreateNavigator().Select("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                                foreach (XPathNavigator nav_SubFlowProces in iterator)
                                {
                                    // Here the candidates are the subflow activities directly
                                    // under the deliverable's own activities, one level shallower
                                    // than in the deliverable grid.
                                    IEnumerable<XElement> activityId_SubflowActivity = xml_Activity_Collection.XPathSelectElements("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY");
                                    xml_SubFlowProcess_Temp = activityId_SubflowActivity.Where(ele =>
                                    {
                                        XPathNavigator nav_Iterator_RowId = ele.CreateNavigator();
                                        return nav_Iterator_RowId.SelectSingleNode(ALConstants.XML_WORKFLOWPROCESSID).Value.Equals
                                        (nav_SubFlowProces.SelectSingleNode(ALConstants.XML_WORKFLOWPROCESSID).Value);
                                    }
                                    ).FirstOrDefault();
                                    if (xml_SubFlowProcess_Temp != null)
                                    {
                                        // Both WORKFLOWPROCESS_WORKFLOWINFORMATION and
                                        // PROCESS_INFORMATION are kept and re-attached, as copies,
                                        // under the replacement process.
                                        xml_ProcessInformation_Temp = xml_SubFlowProcess_Temp.XPathSelectElement("WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION");
                                        xml_ProcessInfo_Temp = xml_SubFlowProcess_Temp.XPathSelectElement("WORKFLOWPROCESS/PROCESS_INFORMATION");
                                        xml_SubFlowProcess_Temp.Element("WORKFLOWPROCESS").Remove();
                                        xml_SubFlowProcess = XElement.Load(System.Xml.XmlReader.Create(new StringReader(nav_SubFlowProces.OuterXml)));
                                        xml_SubFlowProcess_Temp.Add(xml_SubFlowProcess);
                                        xml_SubFlowProcess_Temp.Element("WORKFLOWPROCESS").Add(xml_ProcessInformation_Temp);
                                        xml_SubFlowProcess_Temp.Element("WORKFLOWPROCESS").Add(xml_ProcessInfo_Temp);
                                    }
                                }
                            } //if (string.IsNullOrEmpty(str_RetErr))
                        }
                    }

                    // The output includes the collection root, unlike the deliverable grid, which
                    // strips its wrapper. If the task query failed, the first result is still
                    // returned here alongside the error.
                    if (xml_Activity_Collection != null)
                        str_ReturnXML = xml_Activity_Collection.ToString();
                    else
                        str_ReturnXML = str_ActivityIds;
                }//if (string.IsNullOrEmpty(str_RetErr))

                // A failure from either query is wrapped in the task-grid error code before
                // returning.
                if (!string.IsNullOrEmpty(str_RetErr))
                {
                    objErrorCommon.AppendError("MWBFACADE_TASK_UPDATEGRIDFAILED", null, "getXmlForUpdateTaskGrid", null, str_RetErr);
                    str_RetErr = objErrorCommon.ErrorCollectionXML;
                }

                return str_RetErr;
            }//end of try
            catch (Exception ex)
            {
                // Any exception is reported with the same code, and the returned XML is set to
                // null.
                objErrorCommon.AppendError("MWBFACADE_TASK_UPDATEGRIDFAILED", null, "getXmlForUpdateTaskGrid", ex, ex.Message);
                str_RetErr = objErrorCommon.ErrorCollectionXML;

                str_ReturnXML = null;
                return str_RetErr;
            }
        }


        #endregion
    }//End of Class MktgWorkBenchFacadeClass
}
