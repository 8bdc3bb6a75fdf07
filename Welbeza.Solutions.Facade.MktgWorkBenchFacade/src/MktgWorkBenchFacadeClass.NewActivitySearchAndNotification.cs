/*
 * Two private helpers for the marketing workbench facade. The first builds the XML search request
 * that fetches a single activity by its ID, together with a nested tree of related workflow,
 * people, transition and activity data. The second takes a task node and a list of selected users,
 * adds readable names for the managers and initiator to that node, and then sends one email
 * notification per user through the notification helper and facade. The element names the second
 * method reads, such as PROCESS_ACTIVITY, PROCESS_TRANSITION and TASKINITIATOR, match relationship
 * names requested in the first method's search. Both methods use the session values SessionID,
 * UserID, TenantName and CurrentLanguage inherited from the base facade.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Collections;
using Welbeza;
using Welbeza.Solutions.Facade.NotificationFacade;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using System.Web.Services;
using System.Web.Services.Protocols;
using Welbeza.Solutions.Facade.ResourceManagementFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        /// <summary>
        /// Returns a search request string for one ACTIVITY entity, filtered on ACTIVITYID equal to
        /// str_ActivityID. The request is assembled by plain string concatenation and is not parsed
        /// or validated here, so the caller receives whatever text results. The only variable parts
        /// are the four session values and the activity ID; everything else, including the full
        /// relationship tree and select lists, is fixed text.
        /// </summary>
        private string getTaskSearchInputXmlForNewActivity(string str_ActivityID)
        {
            StringBuilder m_str_Search = null;
            // 500 is only the starting capacity; the builder grows as needed, and the literal
            // below is far longer than that.
            m_str_Search = new StringBuilder(500);
            // The request turns authorization off and searches only the target entity's facets. It
            // filters on one case-insensitive ACTIVITYID match and returns the activity ID and
            // name. Under SUBFLOWACTIVITY it walks the workflow process, its workflow and process
            // information, the task initiator, the deliverable and project chain (both marked
            // HIERARCHY BOTTOMUP) with their managers, the process transitions with their from and
            // to activities, and the process activities sorted ascending by SEQUENCENUMBER with
            // their information and resources. The session values go into SESSIONINFO attributes
            // and the activity ID goes into EXPRESSIONVALUE, both exactly as given.
            m_str_Search.Append
                (
                        @"<SEARCH>
                                        <SESSIONINFO SessionID='" + SessionID + @"' UserID='" + UserID + @"' TenantName='" + TenantName + @"' Language='" + CurrentLanguage + @"' />
                                        <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                        <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
	                                            <FILTER>
		                                            <EXPRESSION>ACTIVITYID</EXPRESSION>
		                                            <OPERATOR>EQUALTO</OPERATOR>
		                                            <EXPRESSIONVALUE>" + str_ActivityID + @"</EXPRESSIONVALUE>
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
		                                            <FIELDNAME>ACTIVITYNAME</FIELDNAME>
		                                            <ALIAS>ACTIVITYNAME</ALIAS>
	                                            </EXPRESSION>
                                            </SELECTLIST>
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
	                                                </EXPRESSION>
	                                            </SELECTLIST>
                                                <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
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
                                                <RELATIONSHIP NAME='PROCESS_INFORMATION'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>DURATION</FIELDNAME>
				                                            <ALIAS>DURATION</ALIAS>
			                                            </EXPRESSION>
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
                                                <RELATIONSHIP NAME='TASKINITIATOR'>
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
                                                <RELATIONSHIP NAME='DELIVERABLE_TASK' HIERARCHY='BOTTOMUP'>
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
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESS_TRANSITION'>
                                                    <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>TRANSITIONID</FIELDNAME>
				                                            <ALIAS>TRANSITIONID</ALIAS>
			                                            </EXPRESSION>
			                                        </SELECTLIST>
		                                            <RELATIONSHIP NAME='FROMACTIVITY'>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
				                                        </SELECTLIST>
	                                                </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='TOACTIVITY'>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
				                                        </SELECTLIST>
	                                                </RELATIONSHIP>
		                                        </RELATIONSHIP>
	                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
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
                                                        <EXPRESSION>
				                                            <FIELDNAME>ACTIVITYNAME</FIELDNAME>
				                                            <ALIAS>ACTIVITYNAME</ALIAS>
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
				                                            <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
				                                            <ALIAS>SEQUENCENUMBER</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
		                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
			                                            <SELECTLIST>				                                            
                                                            <EXPRESSION>
					                                            <FIELDNAME>DURATION</FIELDNAME>
					                                            <ALIAS>DURATION</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>RESPONSEBREADCRUMBS</FIELDNAME>
					                                            <ALIAS>RESPONSEBREADCRUMBS</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
		                                            </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='ACTIVITY_RESOURCE'>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>RESOURCEID</FIELDNAME>
					                                            <ALIAS>RESOURCEID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
		                                                <RELATIONSHIP NAME='ACTUAL_RESOURCE'>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>RESOURCEID</FIELDNAME>
					                                                <ALIAS>RESOURCEID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                            <RELATIONSHIP NAME='RESOURCE_USER'>
                                                                 <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>USERID</FIELDNAME>
					                                                    <ALIAS>USERID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
	                                                        </RELATIONSHIP>
	                                                    </RELATIONSHIP>
		                                            </RELATIONSHIP>
	                                            </RELATIONSHIP>
                                            </RELATIONSHIP>
                                        </TARGETENTITY>
                                    </SEARCH>"
                );
            // The caller receives the finished request as one string, including all the whitespace
            // and indentation from the verbatim literal.
            return m_str_Search.ToString();
        }
        
        /// <summary>
        /// Sends a new-activity email to each user listed in xmlDoc_Reviewers and returns the last
        /// status string produced. obj_NewActivityHash maps each user ID to an activity reference.
        /// That value is either a plain activity ID or a string containing "PA", in which case the
        /// part after "PA" is used. The method changes xmlNode_Task in place: it strips the
        /// transition and activity lists and adds name attributes. The caller's node therefore
        /// differs afterwards.
        /// </summary>
        private String stampNotificationForNewContributor(String str_TaskID, XmlNode xmlNode_Task, XmlDocument xmlDoc_Reviewers, Hashtable obj_NewActivityHash)
        {
            XmlNode m_xmlNd_PMNode = null;
            String m_str_Activity = null;
            String m_str_ReceipientID = null;
            String m_str_Subject = null;
            String m_str_Subject_XML = null;
            StringBuilder m_str_TaskText = null, m_strB_Subject = null;
            MWB_Helper mWB_Helper = null;
            NotificationHelper m_notify = null;
            NotificationFacadeClass notificationFacadeClass = null;
            EmailChannel emailChannel = null;
            String m_strAllContributors_XML = null;
            XmlNodeList m_xmlNdlist_NewContributors = null;
            // Both "PA" and the delimiter array serve one purpose: to detect and split the
            // composite hash values handled in the loop below.
            String[] m_str_userid = null; string[] delimiter = { ("PA") };
            try
            {
                // The helper carries the current session context. It is used both to format user
                // names and to build the email link.
                mWB_Helper = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);

                // The clone is taken before PROCESS_TRANSITION and PROCESS_ACTIVITY are removed.
                // The activity-name lookup in the loop depends on the clone, because after the
                // removals the original node no longer holds those lists.
                XmlNode xmlNode_ModifiedTask = xmlNode_Task.Clone();
                // Removing the transition list keeps it out of the task XML that is copied into
                // every subject and message.
                if (xmlNode_Task.SelectSingleNode("PROCESS_TRANSITION") != null)
                {
                    xmlNode_Task.SelectSingleNode("PROCESS_TRANSITION").ParentNode.RemoveChild(xmlNode_Task.SelectSingleNode("PROCESS_TRANSITION"));
                }
                // PROCESS_ACTIVITY is removed for the same reason. Its data stays available
                // through xmlNode_ModifiedTask.
                if (xmlNode_Task.SelectSingleNode("PROCESS_ACTIVITY") != null)
                {
                    xmlNode_Task.SelectSingleNode("PROCESS_ACTIVITY").ParentNode.RemoveChild(xmlNode_Task.SelectSingleNode("PROCESS_ACTIVITY"));
                }

                //Adding the Name of the PA & Delivery Manager
                m_xmlNd_PMNode = xmlNode_Task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                // When the project manager node is present, its USER child is turned into a
                // display name and stored as a ProjectManager attribute. That name then travels
                // inside the task XML placed in the subject and message.
                if (m_xmlNd_PMNode != null)
                    ((XmlElement)m_xmlNd_PMNode).SetAttribute("ProjectManager", mWB_Helper.getUserName(m_xmlNd_PMNode.SelectSingleNode("USER").CreateNavigator()));

                m_xmlNd_PMNode = null;
                // The deliverable manager sits one level higher than the project manager, directly
                // under the deliverable's WORKFLOWPROCESS, so it uses a shorter path.
                m_xmlNd_PMNode = xmlNode_Task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                if (m_xmlNd_PMNode != null)
                    ((XmlElement)m_xmlNd_PMNode).SetAttribute("DeliverableManager", mWB_Helper.getUserName(m_xmlNd_PMNode.SelectSingleNode("USER").CreateNavigator()));

                m_xmlNd_PMNode = null;
                // The acting project manager shares the project manager's parent path. Its name is
                // stored under its own attribute, so both can appear side by side.
                m_xmlNd_PMNode = xmlNode_Task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                if (m_xmlNd_PMNode != null)
                    ((XmlElement)m_xmlNd_PMNode).SetAttribute("ActingProjectManager", mWB_Helper.getUserName(m_xmlNd_PMNode.SelectSingleNode("USER").CreateNavigator()));

                //Adding the TaskInitiator Name
                m_xmlNd_PMNode = null;
                // TASKINITIATOR is a direct child of the task node. Its name is added the same way
                // as the manager names.
                m_xmlNd_PMNode = xmlNode_Task.SelectSingleNode("TASKINITIATOR");
                if (m_xmlNd_PMNode != null)
                    ((XmlElement)m_xmlNd_PMNode).SetAttribute("TaskInitiator", mWB_Helper.getUserName(m_xmlNd_PMNode.SelectSingleNode("USER").CreateNavigator()));

                // A single notification facade instance is created before the loop and reused to
                // stamp every recipient's notification.
                notificationFacadeClass = new NotificationFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
                // Only USER elements under UserSelectionXML/SelectedUsersList are notified. With
                // no such elements the loop does not run and the method returns null.
                m_xmlNdlist_NewContributors = xmlDoc_Reviewers.SelectNodes("UserSelectionXML/SelectedUsersList/USER");
                foreach (XmlNode User in m_xmlNdlist_NewContributors)
                {
                    // The same USERID text serves as the key into obj_NewActivityHash and, further
                    // down, as the email recipient.
                    m_str_ReceipientID = User.SelectSingleNode("USERID").InnerText;
                    m_strAllContributors_XML = obj_NewActivityHash[m_str_ReceipientID].ToString();
                    // A value containing "PA" is split on that delimiter, with empty parts
                    // dropped, and the second part becomes the activity ID. For example, "12PA34"
                    // splits into "12" and "34", so the activity is "34".
                    if (m_strAllContributors_XML.Contains("PA"))
                    {
                        m_str_userid = m_strAllContributors_XML.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                        m_str_Activity = m_str_userid[1];
                    }
                    else
                    {
                        // Without "PA" the whole value is the activity ID, so "34" is used as is.
                        m_str_Activity = m_strAllContributors_XML;
                    }
                    // Creation of notify object
                    m_notify = new NotificationHelper(Convert.ToUInt64(UserID), Convert.ToUInt64(SessionID), CurrentLanguage, TenantName);
                    // Init takes a fixed code and the current user, and is called before any
                    // channel, subject, message or link is added.
                    m_notify.Init("5003", UserID);
                    // Every notification goes out by email at normal priority. The recipient is
                    // added with its flag set to false.
                    emailChannel = new EmailChannel(PriorityType.Normal, false);
                    emailChannel.AddRecipient("TO", User.SelectSingleNode("USERID").InnerText, false);
                    m_notify.AddChannel(emailChannel);

                        // The activity name is looked up in the clone by matching ACTIVITYID text
                        // to the activity chosen above. The name is returned as inner XML.
                        m_str_Subject = xmlNode_ModifiedTask.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID/text() ='" + m_str_Activity + "']/ACTIVITYNAME").InnerXml;
                    String m_str_Message = null;
                    // The message body wraps the activity name, passed through
                    // ALSpecialCharHandling.TrimAndReplaceSpecialChars, together with the task's
                    // inner XML. By this point that XML lacks the transition and activity lists
                    // but carries the added name attributes.
                    m_str_Message = "<WORKFLOWPROCESS>" + "<ACTIVITYNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(m_str_Subject) + "</ACTIVITYNAME>" + xmlNode_Task.InnerXml + "</WORKFLOWPROCESS>";

                    m_str_TaskText = new StringBuilder(500);
                    // The MESSAGE element is the wrapper that AddMessage receives. The content
                    // built above is placed inside it unchanged.
                    m_str_TaskText.Append(@"<MESSAGE>" + m_str_Message + "</MESSAGE>");

                    m_strB_Subject = new StringBuilder(500);
                    // The subject carries the whole task element, including its outer tag and
                    // attributes, not just a title.
                    m_strB_Subject.Append(@"<SUBJECT>" + xmlNode_Task.OuterXml + "</SUBJECT>");
                    // m_str_Subject is reused to hold the return value of each Add call. Each
                    // value overwrites the previous one, and none of them is checked.
                    m_str_Subject = m_notify.AddSubject(m_strB_Subject.ToString());
                    m_str_Subject = m_notify.AddMessage(m_str_TaskText.ToString());
                    // The link points the recipient to the MarketingWorkbench screen for this task
                    // in RESPONSE mode, for the specific activity resolved for that user.
                    m_str_Subject = m_notify.AddLink("TaskScreenURL", mWB_Helper.GetEmailScreenURL("MarketingWorkbench", str_TaskID,"RESPONSE",m_str_Activity));
                    //Get the Notification XML
                    m_str_Subject = m_notify.GetNotificationXML(ref m_str_Subject_XML);
                    // GetNotificationXML reports status through its return value and the XML
                    // through the ref argument. Stamping happens only when the return value is
                    // null and XML was produced; otherwise that user is skipped and the loop
                    // continues.
                    if (m_str_Subject == null && m_str_Subject_XML != null)
                    {
                        // The stamped result replaces m_str_Subject. A non-empty result ends the
                        // loop at once and becomes the method's return value, so any users after
                        // it receive no notification.
                        m_str_Subject = notificationFacadeClass.StampNotification(m_str_Subject_XML);
                        if (!string.IsNullOrEmpty(m_str_Subject))
                            break;
                    }
                    // The ref target is cleared so that XML left over from this user cannot be
                    // stamped for the next one.
                    m_str_Subject_XML = null;
                }
                // After a full pass this is the value from the last user's stamp or
                // GetNotificationXML call. When the list is empty it is null.
                return m_str_Subject;
            }
            catch (Exception e)
            {
                // The catch adds no handling of its own and passes every exception on to the
                // caller.
                throw e;
            }
        }
    }
}
