/*
 * Sends email notifications about a changed task contributor and builds two search-request XML
 * strings for a deliverable grid. The notification method parses the task XML and writes resolved
 * user names as attributes onto the manager and initiator elements. It then wraps the enriched
 * task element in subject and message envelopes for a NotificationHelper. When the helper returns
 * null but has filled its ref output, that output is passed to
 * NotificationFacadeClass.StampNotification. The two search builders splice the instance's session
 * values and a caller-supplied ID into fixed query templates: one selects workflow processes by an
 * ID list, the other selects the activities of one process.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using FluorineFx;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.NotificationFacade;
using System.Text;
using Welbeza;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        #region StampNotificationForChangedContributor
        /// <summary>
        /// This method is used to stamp notification messege for Deliveries and Emails.
        /// It stamps notification messege for changed contributor and old contributer.
        /// </summary>
        /// <param name="TaskXml"></param>
        /// <param name="str_NewContributorName"></param>
        /// <param name="str_NewContributorID"></param>
        private void StampNotificationForChangedContributor(string TaskXml, string str_NewContributorName, string str_NewContributorID)
        {
            // Every local starts as null. xn_Contributor, nHelper, chanEMAIL, sb_MessageString,
            // sb_SubjectString and both result strings are reused, first by the new-contributor
            // block and then by the old-contributor block.
            XmlDocument xd_task = null;
            XmlNode nav_task = null;
            XmlNode xn_Contributor = null;
            XmlNode xn_Activity = null;
            string str_WorkflowProcessID = null;
            string s_ActivityID = null;
            // str_XML holds what the helper and facade calls return, and whether it is empty
            // decides if the second notification runs. The next variable, str_Xml, differs only in
            // letter case and is the ref output that GetNotificationXML fills.
            string str_XML = null;
            string str_Xml = null;
            StringBuilder sb_MessageString = null;
            StringBuilder sb_SubjectString = null;
            MWB_Helper mwbHelper = null;
            NotificationHelper nHelper = null;
            NotificationFacadeClass nobjFacade = null;
            EmailChannel chanEMAIL = null;

            try
            {
                // Built with the same four session values as the other helpers here. It is used to
                // turn each USER node into a display name and to build the task screen link for
                // the first email.
                mwbHelper = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);
                xd_task = new XmlDocument();
                // Malformed task XML makes LoadXml throw, and the catch below hands that exception
                // back to the caller, so no notification is sent.
                xd_task.LoadXml(TaskXml);
                // All XPath queries below are relative to the root element. Its OuterXml, after
                // the attributes are stamped onto it, is the payload placed in every subject and
                // message.
                nav_task = xd_task.DocumentElement;

                //====================================================
                //Stamp user names of ProjectManager,Acting ProjectManager and Deliverable Manager
                //====================================================

                xn_Activity = nav_task.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY");
                // If the task has no PROCESS_ACTIVITY/ACTIVITY element, the method returns without
                // stamping names or sending anything.
                if (xn_Activity != null)
                {
                    // The root must contain WORKFLOWPROCESSID. SelectSingleNode returns null when
                    // it is missing, and reading InnerText on null throws.
                    str_WorkflowProcessID = nav_task.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
                    // The activity must contain ACTIVITYID. This ID and the process ID above are
                    // used only to build the task screen link in the first email.
                    s_ActivityID = xn_Activity.SelectSingleNode("ACTIVITYID").InnerText;


                    #region projectmanager

                    // Each name is written as an attribute on the XML node itself rather than kept
                    // in a variable. This is how the names reach the notification, because
                    // nav_task.OuterXml is read only after all four stamps. If the message is
                    // built before these steps, the names are missing from it. When PROJECTMANAGER
                    // is present it must have a USER child, or CreateNavigator is called on null.
                    xn_Contributor = nav_task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                    if (xn_Contributor != null)
                        ((XmlElement)xn_Contributor).SetAttribute("ProjectManager", mwbHelper.getUserName(xn_Contributor.SelectSingleNode("USER").CreateNavigator()));

                    #endregion

                    #region ActingProjectManager

                    // Follows the same deliverable-to-project path as above, but stamps the acting
                    // project manager under an attribute named after the element.
                    xn_Contributor = nav_task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                    if (xn_Contributor != null)
                        ((XmlElement)xn_Contributor).SetAttribute("ActingProjectManager", mwbHelper.getUserName(xn_Contributor.SelectSingleNode("USER").CreateNavigator()));

                    #endregion

                    #region DeliverableManager

                    // The deliverable manager is one level higher than the two project roles: it
                    // sits directly under the deliverable's own WORKFLOWPROCESS.
                    xn_Contributor = nav_task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                    if (xn_Contributor != null)
                        ((XmlElement)xn_Contributor).SetAttribute("DeliverableManager", mwbHelper.getUserName(xn_Contributor.SelectSingleNode("USER").CreateNavigator()));

                    #endregion

                    #region TaskInitiator

                    // TASKINITIATOR is read straight from the root, so it is stamped even when the
                    // deliverable path above is absent.
                    xn_Contributor = nav_task.SelectSingleNode("TASKINITIATOR");
                    if (xn_Contributor != null)
                        ((XmlElement)xn_Contributor).SetAttribute("TaskInitiator", mwbHelper.getUserName(xn_Contributor.SelectSingleNode("USER").CreateNavigator()));

                    #endregion

                    // A single facade instance is shared by both notification blocks. It is used
                    // only when a helper returns null from GetNotificationXML but has filled the
                    // ref output.
                    nobjFacade = new NotificationFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);

                    //If ChangedContributor is not the Current Login then 
                    //send notification to Changed Contributor.
                    //Else send Notification to Old Contributor(Current Login accepting his own deliverable).
                    if (str_NewContributorID != UserID)
                    {
                        // A separate helper is created for each notification. Convert.ToUInt64
                        // throws if UserID or SessionID is not a plain unsigned number, and that
                        // exception goes back to the caller.
                        nHelper = new NotificationHelper(Convert.ToUInt64(UserID), Convert.ToUInt64(SessionID), CurrentLanguage, TenantName);
                        // Init is called with a fixed code and the current user before any channel
                        // or content is added. The old-contributor block uses a different code,
                        // "5007".
                        nHelper.Init("5003", UserID);
                        // The channel uses the default PriorityType and false for its flag. The
                        // same arguments are used in the second block.
                        chanEMAIL = new EmailChannel(default(PriorityType), false);
                        // The "TO" recipient is the new contributor's ID as passed in, not an ID
                        // read from the task XML.
                        chanEMAIL.AddRecipient("TO", str_NewContributorID, false);
                        nHelper.AddChannel(chanEMAIL);

                        //Preparing Notification Information for Deliveries.
                        sb_MessageString = new StringBuilder(500);
                        // The message body is the whole enriched task element, unchanged. Unlike
                        // the old-contributor message, it carries no NewContributor attribute.
                        sb_MessageString.Append("<MESSAGE>" + nav_task.OuterXml + "</MESSAGE>");

                        sb_SubjectString = new StringBuilder(500);
                        // The subject envelope carries the same task XML as the message.
                        sb_SubjectString.Append("<SUBJECT>" + nav_task.OuterXml + "</SUBJECT>");

                        // Each Add call overwrites str_XML, so these return values are thrown
                        // away. Only the result of GetNotificationXML below decides what happens
                        // next.
                        str_XML = nHelper.AddSubject(sb_SubjectString.ToString());
                        str_XML = nHelper.AddMessage(sb_MessageString.ToString());
                        // Only this first email gets a link. The link is built from a fixed
                        // workbench name, the process ID, the fixed mode "RESPONSE" and the
                        // activity ID.
                        str_XML = nHelper.AddLink("TaskScreenURL", mwbHelper.GetEmailScreenURL("MarketingWorkbench", str_WorkflowProcessID, "RESPONSE", s_ActivityID));
                        // GetNotificationXML returns a value into str_XML and also fills str_Xml
                        // by reference. The two are checked together below.
                        str_XML = nHelper.GetNotificationXML(ref str_Xml);

                        // Stamping happens only when the helper returns null and has produced XML.
                        // Afterwards str_XML holds the facade's reply. A non-empty reply skips the
                        // old-contributor email below, and a null or empty reply lets it run as
                        // well.
                        if (str_XML == null && str_Xml != null)
                        {
                            str_XML = nobjFacade.StampNotification(str_Xml);
                        }
                    }

                    //=======================================================================================
                    //StampNotification for SOURCEOFCONTRIBUTOR
                    //=======================================================================================
                    if (string.IsNullOrEmpty(str_XML))
                    {
                        // This point is reached when the new contributor is the current user,
                        // because the block above was skipped and str_XML is still null. It is
                        // also reached when that block ended with a null or empty str_XML.
                        // Example: new ID "42" and UserID "42" means only this email is built. If
                        // the activity has no ACTIVITY_CONTRIBUTOR, nothing is sent here.
                        xn_Contributor = xn_Activity.SelectSingleNode("ACTIVITY_CONTRIBUTOR");
                        if (xn_Contributor != null)
                        {
                            // A new helper is built instead of reusing the first one, so no
                            // channel, recipient or content carries over from the other email.
                            nHelper = new NotificationHelper(Convert.ToUInt64(UserID), Convert.ToUInt64(SessionID), CurrentLanguage, TenantName);
                            nHelper.Init("5007", UserID);
                            chanEMAIL = new EmailChannel(default(PriorityType), false);
                            // The existing contributor's node must have USER/USERID, because its
                            // text becomes the "TO" recipient. A missing node throws.
                            chanEMAIL.AddRecipient("TO", xn_Contributor.SelectSingleNode("USER/USERID").InnerText, false);
                            nHelper.AddChannel(chanEMAIL);

                            sb_MessageString = new StringBuilder(500);
                            // The new contributor's name goes into a single-quoted NewContributor
                            // attribute after passing through
                            // ALSolutionCommon.TrimAndReplaceSpecialChars. The task XML follows it
                            // inside the MESSAGE element.
                            sb_MessageString.Append("<MESSAGE NewContributor='" + ALSolutionCommon.TrimAndReplaceSpecialChars(str_NewContributorName) + "'>" + nav_task.OuterXml + "</MESSAGE>");

                            sb_SubjectString = new StringBuilder(500);
                            // The subject is built the same way as in the first block and carries
                            // the task XML with no extra attribute.
                            sb_SubjectString.Append("<SUBJECT>" + nav_task.OuterXml + "</SUBJECT>");

                            // As above, only the value returned by GetNotificationXML matters.
                            // This email gets no TaskScreenURL link.
                            str_XML = nHelper.AddSubject(sb_SubjectString.ToString());
                            str_XML = nHelper.AddMessage(sb_MessageString.ToString());
                            str_XML = nHelper.GetNotificationXML(ref str_Xml);

                            // Uses the same null-return, filled-output test as the first block.
                            // The facade's reply is stored but not used after this point.
                            if (str_XML == null && str_Xml != null)
                            {
                                // This is the last step of the method. Nothing is returned, and
                                // the reply in str_XML is discarded when the method ends.
                                str_XML = nobjFacade.StampNotification(str_Xml);
                            }
                        }
                    }
                }
            }
            catch (Exception _Ex)
            {
                // Any exception, whether from parsing, missing nodes, number conversion or the
                // helpers, is rethrown to the caller. Nothing that was already sent is undone.
                throw _Ex;
            }

        }
        #endregion

        #region getSearchXMLForDeliverableGrid

        /// <summary>
        /// This method will prepare Search XML to fetch data for Deliverable Grid.
        /// </summary>
        /// <param name="str_DeliverableProcessIDs"></param>
        /// <returns></returns>
        private string getSearchXMLForDeliverableGrid_Deliverable(string str_DeliverableProcessIDs)
        {
            // The search request is built as one string. The session values and the caller's ID
            // list are concatenated straight into the template without escaping.
            StringBuilder sb_SearchXML = null;

            // The initial capacity of 1000 is only a hint. The template is larger, and the builder
            // grows as needed.
            sb_SearchXML = new StringBuilder(1000);
            // Targets WORKFLOWPROCESS with a WORKFLOWPROCESSID IN filter. The parentheses are
            // added here, so the caller passes the bare list: for example, 101,102 becomes
            // (101,102). The query pulls the process's activities sorted by STARTDATE and then
            // SEQUENCENUMBER. Below each activity it pulls its information, its subflow process,
            // and that subflow's initiator and workflow information. It also pulls the subflow's
            // own activities, keeping only those with STARTACTIVITY and ENDACTIVITY both FALSE,
            // sorted by SEQUENCENUMBER, each with its contributor. Because the string is verbatim,
            // its indentation and line breaks are kept in the output.
            sb_SearchXML.Append(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + SessionID + @"' UserID='" + UserID + @"' TenantName='" + TenantName + @"' Language='" + CurrentLanguage + @"'/>
                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
	                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
	                                            <OPERATOR>IN</OPERATOR>
	                                            <EXPRESSIONVALUE>(" + str_DeliverableProcessIDs + @")</EXPRESSIONVALUE>
	                                            <FILTERID>1</FILTERID>
	                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        <SELECTLIST>
                                            <EXPRESSION>
	                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
	                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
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
                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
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
                                                <RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                        <SELECTLIST>
				                                        <EXPRESSION>
					                                        <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
					                                        <ALIAS>PROCESSDEFINITIONID</ALIAS>
				                                        </EXPRESSION>
				                                        <EXPRESSION>
					                                        <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
					                                        <ALIAS>PACKAGEDEFINITIONID</ALIAS>
				                                        </EXPRESSION>
			                                        </SELECTLIST>
		                                        </RELATIONSHIP>
                                                <RELATIONSHIP NAME='TASKINITIATOR'>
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
                                                <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>WORKFLOWINFORMATIONID</FIELDNAME>
		                                                    <ALIAS>WORKFLOWINFORMATIONID</ALIAS>
	                                                    </EXPRESSION>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
		                                                    <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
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
		                                                    <FIELDNAME>REVIEWSTATUS</FIELDNAME>
		                                                    <ALIAS>REVIEWSTATUS</ALIAS>
	                                                    </EXPRESSION>                                           	                                                    
                                                    </SELECTLIST>                                                     
                                                    <SORTLIST>
					                                    <SORTEXPRESSION>
						                                    <SORTORDER>ASC</SORTORDER>
						                                    <COLUMNNAME>SEQUENCENUMBER</COLUMNNAME>
					                                    </SORTEXPRESSION>
				                                    </SORTLIST>                                                                                                       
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
                                                    </RELATIONSHIP>                                                    
                                                </RELATIONSHIP>                                                                               
                                            </RELATIONSHIP>
                                        </RELATIONSHIP>
                                    </TARGETENTITY>
                                </SEARCH>");

            // Returns the finished request unchanged. Nothing here checks that the ID list is
            // non-empty or well formed, so an empty argument yields the filter value ().
            return sb_SearchXML.ToString();
        }

        /// <summary>
        /// This method will prepare Search XML to fetch data for Deliverable Grid.
        /// </summary>
        /// <param name="str_ProjectID"></param>
        /// <returns></returns>
        private string getSearchXMLForDeliverableGrid_Project(string str_ProjectID)
        {
            // Builds the same kind of request string as the deliverable builder, with the session
            // values and project ID concatenated without escaping.
            StringBuilder sb_SearchXML = null;

            // Same 1000-character starting capacity. The builder grows to fit the larger template.
            sb_SearchXML = new StringBuilder(1000);
            // Targets ACTIVITY directly. The single ID is matched with EQUALTO through the
            // PROCESS_ACTIVITY relationship, so it is not wrapped in parentheses and must be one
            // value. The top-level sort and the eleven selected activity columns match the outer
            // PROCESS_ACTIVITY level of the deliverable query. Under each activity's subflow, it
            // pulls the deliverable manager's details. It also pulls denied-access users with
            // STATUS Active and denied-access groups with ISDELETED 0, returning only their IDs.
            sb_SearchXML.Append(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + SessionID + @"' UserID='" + UserID + @"' TenantName='" + TenantName + @"' Language='" + CurrentLanguage + @"'/>
                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
	                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
	                                            <OPERATOR>EQUALTO</OPERATOR>
	                                            <EXPRESSIONVALUE>" + str_ProjectID + @"</EXPRESSIONVALUE>
	                                            <FILTERID>1</FILTERID>
                                                <RELATIONSHIPNAME>PROCESS_ACTIVITY</RELATIONSHIPNAME>
	                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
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
                                        <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
                                            <SELECTLIST>
	                                            <EXPRESSION>
		                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
		                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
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
                                            <RELATIONSHIP NAME='PROCESSDENYACCESS_USER'>
								                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>USERID</FIELDNAME>
                                                        <ALIAS>USERID</ALIAS>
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
                                            <RELATIONSHIP NAME='PROCESSDENYACCESS_GROUP'>
								                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>GROUPID</FIELDNAME>
                                                        <ALIAS>GROUPID</ALIAS>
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
                                        </RELATIONSHIP>
                                    </TARGETENTITY>
                                </SEARCH>");

            // Returns the request as built. Passing several IDs or an empty string is not rejected
            // here; the text is simply placed in the EQUALTO filter as given.
            return sb_SearchXML.ToString();

        }
        #endregion        
    }
}
