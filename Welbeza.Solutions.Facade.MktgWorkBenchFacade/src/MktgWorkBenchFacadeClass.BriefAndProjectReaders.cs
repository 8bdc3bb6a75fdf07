/*
 * Keeps brief and workflow-process reader lists in step with a user's selection, emails readers
 * about those changes, and serves task-list searches, request submission and a
 * resource-category/group tree for the marketing workbench. Each method builds an XML request
 * string and passes it to a helper, search service or web service created with the base facade's
 * session, user, tenant and language. Each returns a response string that callers treat as success
 * when it is null or empty. Search results come back through
 * SearchConfiguration.GetHierarchialData with their collection wrapper stripped. Only the tree
 * builder turns exceptions into error XML; the other methods rethrow them.
 */
#region Import NameSpaces
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Web.UI.HtmlControls;
using System.Xml;
using Welbeza.WebServices.ALMarketingWorkBenchWS;
using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using System.Xml.XPath;
using System.IO;
using System.Collections.Generic;
using Welbeza.Solutions.Facade.NotificationFacade;
using Welbeza;
using System.Text;
#endregion Import NameSpaces
namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    /// <summary>
    /// Facade for the marketing workbench
    /// </summary>
    public partial class MktgWorkBenchFacadeClass : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {

        /// <summary>
        ///  Update Brief Readers / Reader Groups
        /// </summary>
        /// <param name="str_BriefID"></param>
        /// <param name="str_ReaderUserGroupFilePath"></param>
        /// <param name="str_UserGroupIDs"></param>
        /// <param name="xml_BriefXML"></param>
        public string UpdateBriefReaders(string str_BriefID, string str_ReaderUserGroupFilePath, string str_UserGroupIDs, string xml_ListSourceXML, string str_UserOrGroupSelected, out string xml_BriefXML)
        {
            // Compares the readers now linked to a brief with the user's new selection and sends
            // the differences as one update. On success it re-reads the brief's active readers and
            // non-deleted reader groups into xml_BriefXML. The return value is the last service
            // response. When no difference is found it stays null, and so does xml_BriefXML,
            // because neither service is called.
            string str_ErrResponse = null, str_UpdateXML = null, str_ColumnValue = null;
            System.Text.StringBuilder sb_Search = null;
            System.Text.StringBuilder sb_UpdateXML = null;
            XPathDocument xpathDoc_SelectedUsersGroups = null; 
            XPathDocument xpathDoc_Datagrid = null;
            XPathNodeIterator xmlnode_DataRowList = null;
            // Set once at least one association or disassociation element has been appended; while
            // both stay false, no update and no search is made.
            bool bool_DataToAdd = false,bool_DataToRemove = false;

            try
            {
                sb_UpdateXML = new StringBuilder(100);
                // The out parameter needs a value on every returning path, including those that
                // never reach the search.
                xml_BriefXML = null;
                //Process only of the user/group file exists
                if ( System.IO.File.Exists(str_ReaderUserGroupFilePath)) 
                {
                    // The list source holds the existing readers as List/Data/Group/Row entries
                    // with USERGROUPTYPE and USERGROUPID columns, while the file holds the new
                    // selection; comparing the two yields removals in the first pass and additions
                    // in the second.
                    xpathDoc_SelectedUsersGroups = new XPathDocument(new StringReader(xml_ListSourceXML));
                    xpathDoc_Datagrid = new XPathDocument(str_ReaderUserGroupFilePath);
                    // Only element values are escaped with SecurityElement.Escape; the BRIEF
                    // element stays open until both passes have appended their RELATION elements.
                    sb_UpdateXML.Append("<BRIEF>\r\n                                                    <BRIEFID>" + System.Security.SecurityElement.Escape(str_BriefID) + "</BRIEFID>");
 
                    //Identify the existing entries which were removed from the selection
                    xmlnode_DataRowList = xpathDoc_SelectedUsersGroups.CreateNavigator().Select("List/Data/Group/Row[Column[@Name='USERGROUPTYPE' and text()='" + str_UserOrGroupSelected + "']]");
                    // The removal pass keeps only rows whose USERGROUPTYPE text equals
                    // str_UserOrGroupSelected exactly, case included, whereas the branch below
                    // compares it upper-cased and the addition pass matches the literals Group and
                    // User.
                    if (xmlnode_DataRowList.Count > 0)
                    {
                        while (xmlnode_DataRowList.MoveNext())
                        {
                            // List IDs may carry a _G or _U suffix; Replace removes every
                            // occurrence of it, so 42_G becomes 42 before being looked up in the
                            // selection file.
                            str_ColumnValue = xmlnode_DataRowList.Current.SelectSingleNode("Column[@Name='USERGROUPID']").Value;
                            if (str_UserOrGroupSelected.ToUpper() == "GROUP")
                            {
                                str_ColumnValue = str_ColumnValue.Replace("_G", "");                            
                                // A listed group with no matching GROUPID under SelectedGroupsList
                                // has been deselected, so it is written with DISASSOCIATE='TRUE'.
                                if (xpathDoc_Datagrid.CreateNavigator().SelectSingleNode("GroupSelectionXML/SelectedGroupsList/GROUP[GROUPID='" + str_ColumnValue + "']") == null)
                                {
                                    sb_UpdateXML.Append("<BRIEF_READER_GROUPS TYPE='RELATION' DISASSOCIATE='TRUE'>" + System.Security.SecurityElement.Escape(str_ColumnValue) + "</BRIEF_READER_GROUPS>");
                                    bool_DataToRemove = true;                                
                                }
                            }
                            else //Verify Users second.
                            {                              
                                // Same removal check for users: 15_U becomes 15 and is looked up
                                // by USERID under SelectedUsersList; a miss means the user was
                                // deselected.
                                str_ColumnValue = xmlnode_DataRowList.Current.SelectSingleNode("Column[@Name='USERGROUPID']").Value;
                                str_ColumnValue = str_ColumnValue.Replace("_U", "");                         
                                if (xpathDoc_Datagrid.CreateNavigator().SelectSingleNode("UserSelectionXML/SelectedUsersList/USER[USERID='" + str_ColumnValue + "']") == null)
                                {
                                    sb_UpdateXML.Append("<BRIEF_READERS TYPE='RELATION' DISASSOCIATE='TRUE'>" + System.Security.SecurityElement.Escape(str_ColumnValue) + "</BRIEF_READERS>");
                                    bool_DataToRemove = true;
                                }
                            }
                        }
                    }
                    //Identify the new entries added by the user and create relationship xml for adding into DB
                    xmlnode_DataRowList = null;
                    if (str_UserOrGroupSelected.ToUpper() == "GROUP")
                    {
                        // Addition pass: every group in the selection file is checked against the
                        // list's Group rows.
                        xmlnode_DataRowList = xpathDoc_Datagrid.CreateNavigator().Select("GroupSelectionXML/SelectedGroupsList/GROUP");
                        if (xmlnode_DataRowList.Count > 0)
                        {
                            while (xmlnode_DataRowList.MoveNext())
                            {                                
                                // A selected group is new only if no Group row has a USERGROUPID
                                // equal to the bare ID or the ID plus _G; for selection 42, either
                                // 42 or 42_G in the list means it is already linked.
                                if (xpathDoc_SelectedUsersGroups.CreateNavigator().SelectSingleNode("List/Data/Group/Row[Column[@Name='USERGROUPTYPE' and text()='Group']]/Column[@Name='USERGROUPID' and (text()='" + xmlnode_DataRowList.Current.SelectSingleNode("GROUPID").Value + "' or text()='" + xmlnode_DataRowList.Current.SelectSingleNode("GROUPID").Value + "_G')]") == null)
                                {
                                    sb_UpdateXML.Append("<BRIEF_READER_GROUPS TYPE='RELATION'>" + System.Security.SecurityElement.Escape(xmlnode_DataRowList.Current.SelectSingleNode("GROUPID").Value) + "</BRIEF_READER_GROUPS>");
                                    bool_DataToAdd =true;
                                }
                            }
                        }
                    }
                    else //Verify for Users.
                    {
                        // Unlike the group branch there is no Count check here; an empty selection
                        // simply leaves the loop body unrun.
                        xmlnode_DataRowList = xpathDoc_Datagrid.CreateNavigator().Select("UserSelectionXML/SelectedUsersList/USER");
                        while (xmlnode_DataRowList.MoveNext())
                        {                            
                            // A selected user missing from the User rows under both 15 and 15_U is
                            // written as a plain RELATION element, without DISASSOCIATE, which
                            // adds the association.
                            if (xpathDoc_SelectedUsersGroups.CreateNavigator().SelectSingleNode("List/Data/Group/Row[Column[@Name='USERGROUPTYPE' and text()='User']]/Column[@Name='USERGROUPID' and (text()='" + xmlnode_DataRowList.Current.SelectSingleNode("USERID").Value + "' or text()='" + xmlnode_DataRowList.Current.SelectSingleNode("USERID").Value + "_U')]") == null)
                            {
                                sb_UpdateXML.Append("<BRIEF_READERS TYPE='RELATION'>" + System.Security.SecurityElement.Escape(xmlnode_DataRowList.Current.SelectSingleNode("USERID").Value) + "</BRIEF_READERS>");
                                bool_DataToAdd =true;
                            }
                        }
                    }    
                    
                    // The closing tag is appended even when neither pass added anything; the
                    // flags, not the builder's content, decide whether it is sent.
                    sb_UpdateXML.Append("\u003C/BRIEF>");
                }
                //Going forward Other solutions may not have this file implementation
                else
                {
                    // Without the selection file only removals can be expressed: str_UserGroupIDs
                    // is a comma list such as 15_U,7_G, which disassociates reader 15 and reader
                    // group 7.
                    if (!String.IsNullOrEmpty(str_UserGroupIDs))
                    {
                        // RemoveEmptyEntries drops the blanks left by doubled or trailing commas,
                        // so 15_U,,7_G, still yields two entries.
                        string[] arrayReaders = str_UserGroupIDs.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                        if (arrayReaders.Length > 0)
                        {
                            sb_UpdateXML.Append("<BRIEF>\r\n                                                            <BRIEFID>" + System.Security.SecurityElement.Escape(str_BriefID) + "</BRIEFID>");

                            foreach (string str_IDsList in arrayReaders)
                            {
                                // _U is tested before _G, so an ID containing both is handled as a
                                // user; an ID with neither suffix appends nothing and leaves both
                                // flags unchanged.
                                if (str_IDsList.Contains("_U"))
                                {
                                    str_ColumnValue = str_IDsList.Replace("_U", "");
                                    sb_UpdateXML.Append("<BRIEF_READERS TYPE='RELATION' DISASSOCIATE='TRUE'>" + System.Security.SecurityElement.Escape(str_ColumnValue) + "</BRIEF_READERS>");
                                    bool_DataToRemove = true;
                                }
                                else if (str_IDsList.Contains("_G"))
                                {
                                    str_ColumnValue = str_IDsList.Replace("_G", "");
                                    sb_UpdateXML.Append("<BRIEF_READER_GROUPS TYPE='RELATION' DISASSOCIATE='TRUE'>" + System.Security.SecurityElement.Escape(str_ColumnValue) + "</BRIEF_READER_GROUPS>");
                                    bool_DataToRemove = true;
                                }
                            }
                            // The BRIEF element is opened and closed only when at least one entry
                            // exists, so the builder holds either nothing or a complete element.
                            sb_UpdateXML.Append("\u003C/BRIEF>");
                        }
                    }
                }
                // Sends only when something changed; a BRIEF holding only its ID is never
                // submitted.
                if (bool_DataToAdd || bool_DataToRemove)
                {
                    str_UpdateXML = sb_UpdateXML.ToString();
                    // UpdateBrief receives the XML by reference; the follow-up search runs only
                    // when its response is null or empty.
                    str_ErrResponse = UpdateBrief(ref str_UpdateXML);

                    if (String.IsNullOrEmpty(str_ErrResponse))
                    {
                        sb_Search = new System.Text.StringBuilder(200);
                        // Requests the brief by BRIEFID without an authorization check, selecting
                        // name, login, email and status of reader users filtered to STATUS Active,
                        // and ID and name of reader groups filtered to ISDELETED 0, so the caller
                        // sees the links as stored after the update.
                        sb_Search.Append(@"<SEARCH>
				                                <SESSIONINFO SessionID='" + base.SessionID + "' UserID='" + base.UserID + @"' TenantName='" + base.TenantName + "' Language='" + base.CurrentLanguage + @"'/>
				                                <TARGETOBJECT>BRIEF</TARGETOBJECT>
				                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <SEARCHALLFACETS>False</SEARCHALLFACETS>
				                                <TARGETENTITY>
				                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <FILTERLIST>
					                                <FILTER>
						                                <EXPRESSION>BRIEFID</EXPRESSION>
						                                <OPERATOR>EQUALTO</OPERATOR>
						                                <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_BriefID) + @"</EXPRESSIONVALUE>
						                                <FILTERID>1</FILTERID>
						                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
					                                </FILTER>
				                                </FILTERLIST>
                                                <RELATIONSHIP NAME='BRIEF_READERS'>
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
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>STATUS</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>Active</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='BRIEF_READER_GROUPS'>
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
                                            </TARGETENTITY>
                                        </SEARCH>");

                        //To Fetch Relationships
                        SearchConfiguration objSearchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                        // GetHierarchialData fills xml_BriefXML by reference, and its response
                        // replaces the update's response as the method's return value.
                        str_ErrResponse = objSearchConfiguration.GetHierarchialData(sb_Search.ToString(), ref xml_BriefXML);

                        if (String.IsNullOrEmpty(str_ErrResponse)) {
                            // The BRIEFCOLLECTION tags are removed only after a successful search,
                            // leaving the brief element without its collection wrapper.
                            xml_BriefXML = xml_BriefXML.Replace("<BRIEFCOLLECTION>", string.Empty);
                            xml_BriefXML = xml_BriefXML.Replace("</BRIEFCOLLECTION>", string.Empty);
                        }

                    }
                }
                return str_ErrResponse;
            }
            catch (Exception ex)
            {
                // Exceptions go back to the caller instead of being converted into an error
                // response.
                throw ex;
            }
        }


        /// <summary>
        ///  Stamps Notifictions For Project Readers
        /// </summary>
        /// <param name="str_ProcessXML"></param>
        /// <param name="str_ProcessID"></param>
        /// <param name="str_ProcessDefinitionID"></param>
        /// <param name="str_SendNotificationFor"></param>
        /// <param name="str_EventFor"></param>
        public string StampNotificationForProjectReaders(ref string str_ProcessXML, string str_ProcessID, string str_ProcessDefinitionID, string str_SendNotificationFor, string str_EventFor, bool bool_ReadersAdded, bool bool_ReadersRemoved)
        {
            // Stamps email notifications for reader changes on a workflow process: event 5002 for
            // added readers and 5055 for removed ones. Recipients are read from the incoming
            // str_ProcessXML, where removed readers carry DISASSOCIATE='TRUE'. The subject and
            // message are built from the process as re-fetched by search, and that fetched XML
            // replaces str_ProcessXML for the caller.
            StringBuilder sbMessage = null;
            StringBuilder sbSubject = null;
            StringBuilder sb_Search = null;

            XmlDocument xmlDOM = null;
            XPathNavigator xpathnavigator_ProcessXML = null;
            XPathNavigator xpathnavigator_Node = null;
            XPathNavigator xpathnavigator_Readers = null;
            XPathNodeIterator xmlnodeIt_ProcessXML = null;
            XPathNodeIterator xmlnodeIt_Readers = null;
            XPathDocument xpathDoc_ProcessXML = null;

            NotificationHelper objNotification = null;
            EmailChannel objEmail = null;
            string str_UserGrp = null;
            string str_ScreenURL = null;
            string[] arrayEventCode = null;
            string str_ErrResponse = null;
            string strNotificationXML = null;

            string str_ProcessIDQuery = null;

            MWB_Helper obj_MWBHelper = null;
            NotificationFacadeClass objNotificationFacade = null;

            // Declared outside the event loop and never reset, so once one event code has found a
            // recipient, the stamping block also runs for each later event code in this call.
            bool bool_NotificationNeeded = false;

            try
            {
                obj_MWBHelper = new MWB_Helper(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                sb_Search = new System.Text.StringBuilder(50);
                // Parsed before the search overwrites str_ProcessXML, so recipient selection
                // further down still sees the caller's XML with its DISASSOCIATE markers.
                xpathDoc_ProcessXML = new XPathDocument(new StringReader(str_ProcessXML));

                //STEP1: Configure the FacetList
                if (bool_ReadersAdded && !bool_ReadersRemoved)
                {
                    //EVENT - 5002,  Mandatory Facets -->WORKFLOWPROCESSID
                    //ASSOCIATEDFACETS - ALTEMPLATEPARAMS.PROJECTID, WAITINGPERSONID

                    obj_MWBHelper.GetAssociatedFacetListForNotifications("5002", str_ProcessDefinitionID, base.SolutionName, out str_ProcessIDQuery);
                   
                    // The helper returns str_ProcessIDQuery as a fragment for the chosen event
                    // code, spliced verbatim into the search below; arrayEventCode drives one
                    // notification pass per code.
                    arrayEventCode = new string[] { "5002" };
                }

                //EVENT - 5055,  Mandatory Facets -->WORKFLOWPROCESSID
                //ASSOCIATEDFACETS - ALTEMPLATEPARAMS.PROJECTID, WAITINGPERSONID
                else if (!bool_ReadersAdded && bool_ReadersRemoved)
                {

                    // Removed-only case: the helper is asked about event 5055 and the loop runs
                    // once for 5055.
                    obj_MWBHelper.GetAssociatedFacetListForNotifications("5055", str_ProcessDefinitionID, base.SolutionName, out str_ProcessIDQuery);
                    

                    arrayEventCode = new string[] { "5055" };
                }

                //EVENT -5002|5055,  Mandatory Facets -->WORKFLOWPROCESSID
                //ASSOCIATEDFACETS - ALTEMPLATEPARAMS.PROJECTID, WAITINGPERSONID
                else if (bool_ReadersAdded && bool_ReadersRemoved)
                {
                    //EVENT - 5002 <AND> 5055
                    obj_MWBHelper.GetAssociatedFacetListForNotifications("5002, 5055", str_ProcessDefinitionID, base.SolutionName, out str_ProcessIDQuery);
                    
                    // Added-and-removed case: the helper gets both codes as one comma-separated
                    // string, while the loop gets them as separate entries, 5002 first. At least
                    // one flag must be true: with neither, str_ProcessIDQuery stays null, which
                    // concatenates as nothing, and arrayEventCode stays null for the loop below.
                    arrayEventCode = new string[] { "5002", "5055" };
                }

                //STEP2: Form Search Criteria to Fetch Data form the ProcessId
                sb_Search.Append(@"<SEARCH>
				                            <SESSIONINFO SessionID='" + base.SessionID + "' UserID='" + base.UserID + @"' TenantName='" + base.TenantName + "' Language='" + base.CurrentLanguage + @"'/>
				                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
				                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <SEARCHALLFACETS>False</SEARCHALLFACETS>
				                            <TARGETENTITY>
				                            <PRIVILEGENAME>READ</PRIVILEGENAME> " + str_ProcessIDQuery + @"
                                            <FILTERLIST>
					                            <FILTER>
						                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
						                            <OPERATOR>EQUALTO</OPERATOR>
						                            <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_ProcessID) + @"</EXPRESSIONVALUE>
						                            <FILTERID>1</FILTERID>
						                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
					                            </FILTER>
				                            </FILTERLIST>
                                            <RELATIONSHIP NAME='READERS'>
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
                                            <RELATIONSHIP NAME='PROCESSREADER_GROUPS'>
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
                                        </TARGETENTITY>
                                    </SEARCH>");

                //Requires Readers and/or Reader groups to be Linked By ProcessID and ProcessDefinitionID

                SearchConfiguration objSearchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                // Fetches the process by WORKFLOWPROCESSID with its READERS users and non-deleted
                // PROCESSREADER_GROUPS, without an authorization check. The result is written into
                // str_ProcessXML, so from here the caller's input survives only in
                // xpathDoc_ProcessXML.
                str_ErrResponse = objSearchConfiguration.GetHierarchialData(sb_Search.ToString(), ref str_ProcessXML);

                // Error XML Check
                if (String.IsNullOrEmpty(str_ErrResponse))
                {
                    //Remove the collection wrapper element
                    str_ProcessXML = str_ProcessXML.Replace("<WORKFLOWPROCESSCOLLECTION>", string.Empty);
                    // Both wrapper tags are removed so LoadXml below gets the process element as
                    // the single document root.
                    str_ProcessXML = str_ProcessXML.Replace("</WORKFLOWPROCESSCOLLECTION>", string.Empty);

                    xmlDOM = new XmlDocument();
                    xmlDOM.LoadXml(str_ProcessXML);

                    xpathnavigator_ProcessXML = xmlDOM.CreateNavigator();
                    // FILESYSTEM elements are removed from the fetched process before it is copied
                    // into the subject and message.
                    xmlnodeIt_ProcessXML = xpathnavigator_ProcessXML.Select("descendant::FILESYSTEM");

                    //Delete the filesystem elements one at a time, re-selecting after each deletion
                    while (xmlnodeIt_ProcessXML.MoveNext())
                    {
                        // DeleteSelf changes the document under the iterator, so a fresh iterator
                        // is selected after each deletion; the loop ends when a new selection
                        // finds none. With three FILESYSTEM elements it performs three deletions
                        // and stops on a fourth, empty selection.
                        xpathnavigator_Node = xmlnodeIt_ProcessXML.Current;
                        xpathnavigator_Node.DeleteSelf();
                        xmlnodeIt_ProcessXML = xpathnavigator_ProcessXML.Select("descendant::FILESYSTEM");
                    }

                    // Each event code gets its own helper and email channel, so the 5002 and 5055
                    // notifications are built and stamped separately.
                    foreach (string str_EventNotificationCode in arrayEventCode)
                    {
                        //Intialize the Stamping Helper by Event / Process Manager / Process Definition ID Combination
                        objNotification = new NotificationHelper(Convert.ToUInt64(base.UserID), Convert.ToUInt64(base.SessionID), base.CurrentLanguage, base.TenantName);
                        objNotification.Init(str_EventNotificationCode, base.UserID, str_ProcessDefinitionID);
                        objEmail = new EmailChannel(PriorityType.Normal, false);

                        //Readers are taken from the incoming process XML, which carries the DISASSOCIATE markers
                        xpathnavigator_Readers = xpathDoc_ProcessXML.CreateNavigator();

                        //Send a notification to of all type user as per the Attribute identfication of Users v/s Groups 
                        if (str_SendNotificationFor.ToUpper() == "USER")
                        {
                            // For 5002 the recipients are readers with no DISASSOCIATE attribute;
                            // for 5055, only readers marked DISASSOCIATE='TRUE'. A DISASSOCIATE
                            // attribute holding any other value matches neither.
                            if (str_EventNotificationCode == "5002")
                                xmlnodeIt_Readers = xpathnavigator_Readers.Select("WORKFLOWPROCESS/READERS[not(attribute::DISASSOCIATE)]");
                            else if (str_EventNotificationCode == "5055")
                                xmlnodeIt_Readers = xpathnavigator_Readers.Select("WORKFLOWPROCESS/READERS[@DISASSOCIATE='TRUE']");

                            // Each element's string value, its concatenated inner text, is passed
                            // as the recipient; user entries are added with false as the third
                            // AddRecipient argument.
                            while (xmlnodeIt_Readers.MoveNext())
                            {
                                str_UserGrp = xmlnodeIt_Readers.Current.Value;
                                objEmail.AddRecipient("TO", str_UserGrp, false);
                                bool_NotificationNeeded = true;
                            }
                        }

                        //Send a notification to of all type Groups as per the Attribute identfication of Users v/s Groups
                        else if (str_SendNotificationFor.ToUpper() == "GROUP")
                        {
                            // The same attribute rule applies to reader groups for the GROUP
                            // setting.
                            if (str_EventNotificationCode == "5002")
                                xmlnodeIt_Readers = xpathnavigator_Readers.Select("WORKFLOWPROCESS/PROCESSREADER_GROUPS[not(attribute::DISASSOCIATE)]");
                            else if (str_EventNotificationCode == "5055")
                                xmlnodeIt_Readers = xpathnavigator_Readers.Select("WORKFLOWPROCESS/PROCESSREADER_GROUPS[@DISASSOCIATE='TRUE']");

                            // Group entries are added with true as the third AddRecipient
                            // argument.
                            while (xmlnodeIt_Readers.MoveNext())
                            {
                                str_UserGrp = xmlnodeIt_Readers.Current.Value;
                                objEmail.AddRecipient("TO", str_UserGrp, true);
                                bool_NotificationNeeded = true;
                            }
                        }

                        //Send a notification to of all type user as per the Attribute identfication of Users v/s Groups ***MERGED***
                        else if (str_SendNotificationFor.ToUpper() == "USERGROUP")
                        {
                            //Merging User with Group sections 
                            if (str_EventNotificationCode == "5002")
                                xmlnodeIt_Readers = xpathnavigator_Readers.Select("WORKFLOWPROCESS/READERS[not(attribute::DISASSOCIATE)]");
                            else if (str_EventNotificationCode == "5055")
                                xmlnodeIt_Readers = xpathnavigator_Readers.Select("WORKFLOWPROCESS/READERS[@DISASSOCIATE='TRUE']");

                            // USERGROUP puts users and groups into the same channel, so both
                            // receive a single notification per event code.
                            while (xmlnodeIt_Readers.MoveNext())
                            {
                                str_UserGrp = xmlnodeIt_Readers.Current.Value;
                                objEmail.AddRecipient("TO", str_UserGrp, false);
                                bool_NotificationNeeded = true;
                            }

                            //Send a notification to of all type Groups as per the Attribute identfication of Users v/s Groups ***MERGED***
                            if (str_EventNotificationCode == "5002")
                                xmlnodeIt_Readers = xpathnavigator_Readers.Select("WORKFLOWPROCESS/PROCESSREADER_GROUPS[not(attribute::DISASSOCIATE)]");
                            else if (str_EventNotificationCode == "5055")
                                xmlnodeIt_Readers = xpathnavigator_Readers.Select("WORKFLOWPROCESS/PROCESSREADER_GROUPS[@DISASSOCIATE='TRUE']");

                            // Second half of the merged case: groups selected by the same
                            // DISASSOCIATE rule are appended to the channel already holding the
                            // users.
                            while (xmlnodeIt_Readers.MoveNext())
                            {
                                str_UserGrp = xmlnodeIt_Readers.Current.Value;
                                objEmail.AddRecipient("TO", str_UserGrp, true);
                                bool_NotificationNeeded = true;

                            }
                        }
                        //Creates the notification XML

                        //Checking only for notification neeeded logic
                        if (bool_NotificationNeeded)
                        {
                            // The channel is attached only once a recipient has been found; with a
                            // str_SendNotificationFor value other than USER, GROUP or USERGROUP
                            // (case ignored), nothing is added and, unless an earlier event set
                            // the flag, nothing is stamped.
                            objNotification.AddChannel(objEmail);

                            sbMessage = new StringBuilder(100);
                            // Message and subject both carry the whole trimmed process XML, the
                            // InnerXml of the document navigator, each wrapped in its own element.
                            sbMessage.Append(@"<MESSAGE>" + xpathnavigator_ProcessXML.InnerXml + "</MESSAGE>");

                            sbSubject = new StringBuilder(100);
                            sbSubject.Append(@"<SUBJECT>" + xpathnavigator_ProcessXML.InnerXml + "</SUBJECT>");

                            //Task GET URL with Query String
                            if (str_EventNotificationCode == "5002")
                            {
                                // Only the 5002 notification gets a read-only link: PROJECT uses
                                // the project screen URL and TASK the helper's READONLY screen URL
                                // for the process; str_EventFor is compared upper-cased, and null
                                // or any other value adds no link.
                                if (!String.IsNullOrEmpty(str_EventFor) && str_EventFor.ToUpper() == "PROJECT")
                                {
                                    str_ScreenURL = GetEmailScreenURLForProject(str_ProcessID);
                                    str_ErrResponse = objNotification.AddLink("RO_ProjectScreenURL", str_ScreenURL);
                                }
                                else if (!String.IsNullOrEmpty(str_EventFor) && str_EventFor.ToUpper() == "TASK")
                                {
                                    str_ScreenURL = obj_MWBHelper.GetEmailScreenURL(base.SolutionName, str_ProcessID, "READONLY", null);
                                    str_ErrResponse = objNotification.AddLink("RO_TaskScreenURL", str_ScreenURL);
                                }
                            }
                            // Each call overwrites the previous response, so a failure from
                            // AddLink, AddSubject or AddMessage does not stop the flow; only
                            // GetNotificationXML's response decides whether stamping happens.
                            str_ErrResponse = objNotification.AddSubject(sbSubject.ToString());
                            str_ErrResponse = objNotification.AddMessage(sbMessage.ToString());

                            //Get the notification XML from helper and stamp.
                            str_ErrResponse = objNotification.GetNotificationXML(ref strNotificationXML);

                            // Stamping requires a null response (an empty string does not qualify
                            // here) and a non-null notification XML.
                            if (str_ErrResponse == null && strNotificationXML != null)
                            {
                                objNotificationFacade = new NotificationFacadeClass(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                                str_ErrResponse = objNotificationFacade.StampNotification(strNotificationXML);
                            }
                        }
                    }
                }
                // Returns whichever response was assigned last; with both event codes, the 5055
                // pass can replace a 5002 result.
                return str_ErrResponse;
            }
            catch (Exception ex)
            {
                // Exceptions, including those from the conversions and XML parsing above, are
                // passed on to the caller.
                throw ex;
            }
        }


        /// <summary>
        ///  Gets all the tasks --Task
        /// </summary>
        /// <param name="Ps_InputXML"></param>
        /// <param name="str_TaskListXML"></param>
        /// <returns></returns>
        public string GetAllTasks(string Ps_InputXML, ref string str_TaskListXML)
        {
            // Runs a task-list search in which str_TaskListXML arrives as a search template
            // containing a $FILTERCOMBINATION$ placeholder and leaves holding the search result.
            string _strERRResponse = null;
            string str_OutputXML = null;
            SearchConfiguration objSearchConfiguration = null;
            MWB_Helper objMWBHelper = null;
            string str_MainKeyInputTS = "TASKLIST";
            try
            {
                objSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                objMWBHelper = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);

                // The helper rewrites Ps_InputXML in place, keyed by TASKLIST, into the text
                // substituted for the placeholder below.
                objMWBHelper.PrepareFilterCombination(ref Ps_InputXML, str_MainKeyInputTS);

                //Input contains Key Placeholder Mappings 
                if (!String.IsNullOrEmpty(str_TaskListXML))
                {
                    // String.Replace substitutes every occurrence: with a prepared filter F, each
                    // $FILTERCOMBINATION$ in the template becomes F, and an empty filter removes
                    // the placeholder.
                    if (!String.IsNullOrEmpty(Ps_InputXML))
                        str_OutputXML = str_TaskListXML.Replace("$FILTERCOMBINATION$", Ps_InputXML);
                    else
                        str_OutputXML = str_TaskListXML.Replace("$FILTERCOMBINATION$", "");
                }
                // If the template is null or empty, str_OutputXML is still null at this call. The
                // result overwrites str_TaskListXML by reference, so the caller's template is gone
                // afterwards.
                _strERRResponse = objSearchConfiguration.GetHierarchialData(str_OutputXML, ref str_TaskListXML);

                return _strERRResponse;
            }
            catch (Exception ex)
            {
                // Exceptions are rethrown rather than returned as error XML.
                throw ex;
            }

        }

        /// <summary>
        /// SubmitRequestsForActivities
        /// </summary>
        /// <param name="DeliverableIDList"></param>
        /// <param name="TaskIDList"></param>
        /// <param name="ActivityIDList"></param>
        /// <param name="RequestIDList"></param>
        /// <returns></returns>
        public string SubmitRequestsForActivities(string DeliverableIDList, string TaskIDList, string ActivityIDList, string RequestIDList, out string UpdatedActivityIdList, out string ObsoleteResCatSelectedActIdList)
        {
            string str_SearchResponse = null;
            string strWSURL = null;
            // Both out lists get null up front so they have a value on the path where the service
            // URL is missing.
            UpdatedActivityIdList = null;
            ObsoleteResCatSelectedActIdList = null;

            try
            {
                // The service URL is looked up by key on every call and assigned to the
                // ALMktWorkbenchWSObj proxy before each use.
                strWSURL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!String.IsNullOrEmpty(strWSURL))
                {
                    ALMktWorkbenchWSObj.Url = strWSURL;
                    // The four ID lists are passed through without parsing, and the web service
                    // fills both out lists directly.
                    str_SearchResponse = ALMktWorkbenchWSObj.SubmitRequestsForActivities(DeliverableIDList, TaskIDList, ActivityIDList, RequestIDList, out UpdatedActivityIdList, out ObsoleteResCatSelectedActIdList);
                }
                else
                    str_SearchResponse = ALSolutionCommon.PrepareErrorXML(Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));

                // Without a configured URL the response is a localized error XML and both out
                // lists remain null.
                return str_SearchResponse;
            }
            catch (Exception ex)
            {
                // Exceptions from the service call reach the caller unchanged.
                throw ex;
            }

        }

        /// <summary>
        /// InitializeGridTree
        /// </summary>
        /// <param name="str_ActivityID">ActivityID</param>
        public string InitializeGridTree(string str_ActivityID, out TreeNodeCollection obj_TreeNodeCollection)
        {
            // Builds a two-root tree for an activity: one root lists its resource categories, the
            // other its groups, each with its subgroups. Errors, including exceptions, come back
            // as error-collection XML, and obj_TreeNodeCollection is assigned on every path.
            string _strERRResponse = null;
            StringBuilder sb_TreeNodeValueID = null;
            XDocument xdoc_Groups = null;
            // Created before the try block so the catch handler can append to it.
            ALErrorCommon objError = new ALErrorCommon();
            string _ActivityIDWithOutPrefix = null;
            string[] strActivityIDSplitBuffer = null;
            string[] strActivityIDSplitCollection = new string[] { "PA" };

            Hashtable hashResCat = null;
            Hashtable hashGroup = null;
            TreeNode treenode_ResourceCategory = null;
            TreeNode treenode_Group = null;
            IDictionaryEnumerator enumHash = null;
            string groupXml = null;

            try
            {
                sb_TreeNodeValueID = new StringBuilder(10);
                obj_TreeNodeCollection = new TreeNodeCollection();

                // An ID containing PA is split on every PA and the second non-empty piece is kept:
                // 10PA55 gives 10 and 55, so 55 is used. Text must precede the first PA; otherwise
                // index 1 is missing and the catch returns error XML.
                if (str_ActivityID.Contains("PA"))//Form is added by the user for Activities
                {
                    strActivityIDSplitBuffer = str_ActivityID.Split(strActivityIDSplitCollection, StringSplitOptions.RemoveEmptyEntries);
                    _ActivityIDWithOutPrefix = strActivityIDSplitBuffer[1];
                }
                else //Task ID is added by the user so set it directly.
                {
                    // IDs without PA are used unchanged.
                    _ActivityIDWithOutPrefix = str_ActivityID;
                }

                //Get all the Resource Categories And Groups
                _strERRResponse = GetStepResCat_Groups(_ActivityIDWithOutPrefix, out hashResCat, out hashGroup);

                // Both hashtables are read only after a null or empty response; otherwise no tree
                // is built and the error is wrapped below.
                if (String.IsNullOrEmpty(_strERRResponse))
                {
                    //Form the TreeView
                    treenode_ResourceCategory = new TreeNode();
                    treenode_Group = new TreeNode();

                    // Root nodes carry the literal NavigateUrl disable and have all children
                    // filled now rather than on demand.
                    treenode_ResourceCategory.NavigateUrl = "disable";
                    treenode_ResourceCategory.PopulateOnDemand = false;

                    treenode_Group.NavigateUrl = "disable";
                    treenode_Group.PopulateOnDemand = false;

                    treenode_ResourceCategory.Text = Localization.GetString("ALResource", TenantName, "MWB_ResCat_shared");
                    treenode_ResourceCategory.ToolTip = Localization.GetString("ALResource", TenantName, "AvailableResourceCategoryList_Shared");
                    // Root values are the fixed strings ResourceCategory and Group, unlike child
                    // values, which encode IDs.
                    treenode_ResourceCategory.Value = "ResourceCategory";

                    treenode_Group.Text = Localization.GetString("ALResource", TenantName, "MWB_Groups_shared");
                    treenode_Group.ToolTip = Localization.GetString("ALResource", TenantName, "Available_Groups_shared");
                    treenode_Group.Value = "Group";

                    // Hashtable enumeration does not follow insertion order, so child nodes appear
                    // in no guaranteed sequence.
                    enumHash = hashResCat.GetEnumerator();
                    while (enumHash.MoveNext())
                    {
                        // Child values join a type tag, the hashtable key and the full activity
                        // ID, prefix included, with $AL$: key 7 under activity 10PA55 gives
                        // RESOURCECAT$AL$7$AL$10PA55, while the node text is the hashtable value.
                        sb_TreeNodeValueID.Append("RESOURCECAT" + "$AL$" + enumHash.Key.ToString() + "$AL$" + str_ActivityID);
                        TreeNode treenode_ChildResourceCategory = new TreeNode(enumHash.Value.ToString(), sb_TreeNodeValueID.ToString());
                        treenode_ResourceCategory.ChildNodes.Add(treenode_ChildResourceCategory);
                        treenode_ChildResourceCategory.PopulateOnDemand = false;
                        // The builder is cleared after each child so values do not accumulate; the
                        // group loop reuses it the same way.
                        sb_TreeNodeValueID.Remove(0, sb_TreeNodeValueID.Length);
                    }

                    enumHash = hashGroup.GetEnumerator();
                    while (enumHash.MoveNext())
                    {
                        // Group children use the same encoding with the GROUP tag, for example
                        // GROUP$AL$3$AL$10PA55.
                        sb_TreeNodeValueID.Append("GROUP" + "$AL$" + enumHash.Key.ToString() + "$AL$" + str_ActivityID);
                        TreeNode treenode_ChildGroup = new TreeNode(enumHash.Value.ToString(), sb_TreeNodeValueID.ToString());
                        treenode_ChildGroup.PopulateOnDemand = false;

                        // Subgroups are fetched per group, and _strERRResponse is overwritten each
                        // time, so only the last group's response survives the loop; a group whose
                        // lookup fails is still added, only without subgroups.
                        _strERRResponse = GetGroupAndSubGroups(enumHash.Key.ToString(), out groupXml);
                        if (String.IsNullOrEmpty(_strERRResponse) && !String.IsNullOrEmpty(groupXml))
                        {
                            xdoc_Groups = XDocument.Parse(groupXml);
                            // Expects GROUPCOLLECTION/GROUP/GROUP_SUBGROUP; if GROUPCOLLECTION or
                            // its first GROUP is missing, Element returns null and the chained
                            // call throws, ending in the catch.
                            if (xdoc_Groups.Element("GROUPCOLLECTION").Element("GROUP").Element("GROUP_SUBGROUP") != null)
                            {
                                IEnumerable<XElement> _ITR_GroupData = xdoc_Groups.Element("GROUPCOLLECTION").Element("GROUP").Element("GROUP_SUBGROUP").Elements("GROUP");
                                foreach (XElement _EL_Group in _ITR_GroupData)
                                {
                                    TreeNode treenode_Subchild = new TreeNode();
                                    treenode_Subchild.Text = _EL_Group.Element("GROUPNAME").Value;
                                    // Subgroup nodes store the bare GROUPID as value, without the
                                    // GROUP$AL$ encoding, and get no children of their own.
                                    treenode_Subchild.Value = _EL_Group.Element("GROUPID").Value;
                                    treenode_Subchild.PopulateOnDemand = false;
                                    treenode_ChildGroup.ChildNodes.Add(treenode_Subchild);
                                }
                            }
                        }
                        treenode_Group.ChildNodes.Add(treenode_ChildGroup);
                    }
                    // Both roots are added whenever categories and groups were read, even if the
                    // last subgroup lookup failed, so a tree and an error can be returned
                    // together.
                    obj_TreeNodeCollection.Add(treenode_ResourceCategory);
                    obj_TreeNodeCollection.Add(treenode_Group);
                }

                //Send the Response to Client.
                if (!String.IsNullOrEmpty(_strERRResponse))
                {
                    // An error from the category lookup or the last subgroup lookup is wrapped
                    // into the error collection under the InitializeDDTreeData context and
                    // returned as XML.
                    objError.AppendError("ERR_MWB_TASK_MWBFACADE_STEP_INITIALIZEDDTREEDATAFAILED", null, "InitializeDDTreeData", null, _strERRResponse);
                    _strERRResponse = objError.ErrorCollectionXML;
                }

                return _strERRResponse;
            }
            catch (Exception ex)
            {
                // Exceptions become error XML instead of being rethrown, and the collection is
                // replaced with an empty one so no partial tree reaches the caller.
                objError.AppendError("ERR_MWB_TASK_MWBFACADE_STEP_INITIALIZEDDTREEDATAFAILED", null, "InitializeDDTreeData", ex, ex.Message);
                _strERRResponse = objError.ErrorCollectionXML;
                obj_TreeNodeCollection = new TreeNodeCollection();
                return _strERRResponse;
            }
        }

    }
}
