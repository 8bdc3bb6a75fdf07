/*
 * Sends an email notification to each selected contributor of one task activity. It also builds
 * links that open a task from an email. StampNotificationForActiveSteps builds an XML hierarchical
 * search for one workflow process, covering the activity, its filtered contributors, the
 * deliverable and project chain with their managers, and the task initiator. It runs the search
 * through SearchConfiguration and reshapes the result document. Then, for each contributor, it
 * builds an email through NotificationHelper and EmailChannel and stamps it through
 * NotificationFacadeClass. GetTaskUrl copies session values onto the instance and builds an
 * encrypted WorkBenchLinkHandler.ashx link for one activity node.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Security;
using NotificationHelper = Welbeza.NotificationHelper;
using EmailChannel = Welbeza.EmailChannel;
using FluorineFx;
using System.Linq;

using Welbeza.Solutions.Facade.CommonFacade;
using ALCommon = Welbeza.ALCommon;


using Welbeza.Solutions.Facade.NotificationFacade;


namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
    public partial class ResourceAllocation_WBRemoteService
    {
        /// <summary>
        /// Backing field for the session ID. It starts null, and GetTaskUrl overwrites the session
        /// values on each call through the instance properties.
        /// </summary>
        private string m_SessionID = null;
        /// <summary>
        /// Backing field for the user ID. The notification code passes the user ID to
        /// Convert.ToUInt64, so a non-numeric value makes that call throw.
        /// </summary>
        private string m_UserID = null;
        /// <summary>
        /// Backing field for the tenant name. It is used in search session info, in helper
        /// constructors and as a path segment of task URLs.
        /// </summary>
        private string m_TenantName = null;
        /// <summary>
        /// Defaults to "MarketingWorkBench". GetTaskUrl replaces it with the value from the
        /// caller's session.
        /// </summary>
        private string m_SolutionName = "MarketingWorkBench";

        /// <summary>
        /// Returns null on success, including the case where no matching activity or contributor
        /// was found. Otherwise it returns the first non-null result string from the search or,
        /// when stamping runs, from the last contributor's stamp call. ResourceDefUserIDs is a
        /// comma-separated user ID list that goes into an SQL-style IN filter, so only those
        /// contributors of the activity are notified.
        /// </summary>
        private String StampNotificationForActiveSteps(string TaskID, string ActivityID, string ResourceDefUserIDs) // Added for Contributor Change
        {
            String rtnXML = null;
            String rsltXMLStr = null;
            String varEmailURL = null;
            String notificationImpactID = null;
            StringBuilder sbSearch = null;
            StringBuilder urlParams = null;
            StringBuilder urlBuilder = null;
            MktgWorkBenchFacadeClass mktgWBClass = null;
            MWB_Helper mktgHelper = null;
            XmlDocument xml = null;
            XPathNavigator ResultNavigator = null;
            XPathNavigator navTasks = null;
            XPathNavigator NodeToDelete = null;
            XPathNodeIterator NodesToDelete = null;
            NotificationHelper notificationHelperObj = null;
            EmailChannel emailChannelObj = null;
            NotificationFacadeClass notificationfacade = null;
            XmlNode node;
            string relationshipsList;
            string assocFacetID;

            SearchConfiguration hierarchSearchConfig = null;

            try
            {
                // All three helpers are built from the same session values, so the search, the
                // facet lookup and the user-name formatting run under the current user and tenant.
                mktgWBClass = new MktgWorkBenchFacadeClass(SessionID, UserID, TenantName, Language);
                mktgHelper = new MWB_Helper(SessionID, UserID, TenantName, Language);
                hierarchSearchConfig = new SearchConfiguration(SessionID, UserID, TenantName, Language);
                // sbSearch first holds the search request. Later, inside the contributor loop, it
                // is reused for the email subject.
                sbSearch = new StringBuilder(50);
                // The same ID is passed to the facet lookup here and later to
                // NotificationHelper.Init, so the extra relationships and the notification setup
                // belong together.
                assocFacetID = "5003";
                // relationshipsList comes back through the out parameter as extra markup. It is
                // appended just before the closing TARGETENTITY tag below, so it has to be
                // well-formed RELATIONSHIP fragments, or be null or empty to add nothing.
                mktgHelper.GetAssociatedFacetListForNotifications(assocFacetID, null, SolutionName, out relationshipsList);
                // The request filters WORKFLOWPROCESS by TaskID, narrows PROCESS_ACTIVITY to
                // ActivityID, and narrows ACTIVITY_CONTRIBUTOR to the users in ResourceDefUserIDs.
                // It walks DELIVERABLE_TASK and then PROJECT_DELIVERABLE bottom-up to collect the
                // deliverable manager, the project manager and the acting project manager, and it
                // adds TASKINITIATOR. Caller values pass through SecurityElement.Escape so they
                // cannot break the XML. For example, IDs "101,102" become the expression value
                // "(101,102)".
                sbSearch.Append(@"<SEARCH>
                                                    <SESSIONINFO SessionID='" + SessionID + "' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + Language + @"'/>
                                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                    <TARGETENTITY>
	                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
	                                                    <FILTERLIST>
		                                                    <FILTER>
			                                                    <FILTERID>1</FILTERID>
			                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
			                                                    <OPERATOR>EQUALTO</OPERATOR>
			                                                    <EXPRESSIONVALUE>" + SecurityElement.Escape(TaskID) + @"</EXPRESSIONVALUE>
			                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                    </FILTER>
	                                                    </FILTERLIST>
                                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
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
			                                                        <FIELDNAME>INSTRUCTIONS</FIELDNAME>
			                                                        <ALIAS>INSTRUCTIONS</ALIAS>
			                                                    </EXPRESSION>
			                                                </SELECTLIST>
                                                            <FILTERLIST>
                                                                  <FILTER>
                                                                   <FILTERID>1</FILTERID>
                                                                   <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                                   <OPERATOR>EQUALTO</OPERATOR>
                                                                   <EXPRESSIONVALUE>" + SecurityElement.Escape(ActivityID) + @"</EXPRESSIONVALUE>
                                                                   <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                  </FILTER>
                                                            </FILTERLIST>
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
			                                                        <EXPRESSION>
				                                                        <FIELDNAME>USERID</FIELDNAME>
                                                                        <ALIAS>USERID</ALIAS>
			                                                        </EXPRESSION>
		                                                        </SELECTLIST>
                                                                <FILTERLIST>
                                                                  <FILTER>
                                                                   <FILTERID>1</FILTERID>
                                                                   <EXPRESSION>USERID</EXPRESSION>
                                                                   <OPERATOR>IN</OPERATOR>
                                                                   <EXPRESSIONVALUE>(" + SecurityElement.Escape(ResourceDefUserIDs) + @")</EXPRESSIONVALUE>
                                                                   <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                                  </FILTER>
                                                                 </FILTERLIST>
                                                            </RELATIONSHIP>
                                                        </RELATIONSHIP>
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
                                                                </RELATIONSHIP><!-- PM -->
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
                                                                </RELATIONSHIP><!-- APM -->    
                                                            </RELATIONSHIP> <!-- PD -->
                                                        </RELATIONSHIP><!-- DELIVERABLE_TASK -->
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
                                                        </RELATIONSHIP>");
                // The extra relationships must sit inside TARGETENTITY next to the fixed ones. An
                // empty list is skipped rather than adding empty text.
                if (!String.IsNullOrEmpty(relationshipsList))
                    sbSearch.Append(relationshipsList);
                // Closes TARGETENTITY and SEARCH. The elements opened in the fixed part above are
                // left open until this point.
                sbSearch.Append("</TARGETENTITY>\r\n                                                </SEARCH>");
                // The code treats a null return as success and then reads the result document from
                // rtnXML. A non-null return skips all the notification work and is returned as it
                // is.
                rsltXMLStr = hierarchSearchConfig.GetHierarchialData(sbSearch.ToString(), ref rtnXML);

                if (rsltXMLStr == null)
                {
                    // Removing the collection wrapper makes a single WORKFLOWPROCESS the document
                    // element. Every path below starts with "WORKFLOWPROCESS/" from the document
                    // root, so they depend on this. LoadXml also needs one root, so the search has
                    // to yield exactly one process.
                    rtnXML = rtnXML.Replace("<WORKFLOWPROCESSCOLLECTION>", string.Empty);
                    rtnXML = rtnXML.Replace("</WORKFLOWPROCESSCOLLECTION>", string.Empty);

                    xml = new XmlDocument();
                    // The XmlDocument and ResultNavigator share one tree. Edits made through
                    // either one show up in the other, and so in the message markup built later.
                    xml.LoadXml(rtnXML);
                    ResultNavigator = xml.CreateNavigator();
                    // Removes every FILESYSTEM element at any depth, so they do not appear in the
                    // markup copied into the email message and subject.
                    NodesToDelete = ResultNavigator.Select("//FILESYSTEM");
                    while (NodesToDelete.MoveNext())
                    {
                        // Deleting the current node disturbs the live iterator, so after each
                        // delete the selection is run again from the root. The loop ends when a
                        // fresh selection finds no FILESYSTEM node left.
                        NodeToDelete = NodesToDelete.Current;
                        NodeToDelete.DeleteSelf();
                        NodesToDelete = ResultNavigator.Select("//FILESYSTEM");
                    }

                    // Stays null unless an activity with exactly ActivityID is found. A null value
                    // skips all notification work and the method returns null.
                    navTasks = null;
                    // The search already filters on ActivityID without case sensitivity. This scan
                    // still checks each returned activity with an exact, case-sensitive string
                    // match.
                    XPathNodeIterator activityNodes = ResultNavigator.Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");
                    while (activityNodes.MoveNext())
                    {
                        XPathNavigator activityIdNode = activityNodes.Current.SelectSingleNode("ACTIVITYID");
                        if (activityIdNode != null && activityIdNode.Value == ActivityID)
                        {
                            // Clone keeps a navigator fixed on the matched ACTIVITY element,
                            // because the iterator's Current moves on when MoveNext is called.
                            navTasks = activityNodes.Current.Clone();
                            break;
                        }
                    }

                    if (navTasks != null)
                    {
                        // Each USER under the matched activity's ACTIVITY_CONTRIBUTOR gets its own
                        // notification. These are the contributors left after the IN filter on
                        // ResourceDefUserIDs.
                        XPathNodeIterator ChildNodes = navTasks.Select("ACTIVITY_CONTRIBUTOR/USER");
                        while (ChildNodes.MoveNext())
                        {
                            XPathNavigator currentNode = ChildNodes.Current;
                            // A new helper and email channel are built for each contributor, so
                            // each email has exactly one TO recipient. Convert.ToUInt64 throws
                            // when UserID or SessionID is not an unsigned number, and the catch
                            // rethrows the exception.
                            notificationHelperObj = new NotificationHelper(Convert.ToUInt64(UserID), Convert.ToUInt64(SessionID), Language, TenantName);
                            notificationHelperObj.Init("5003", UserID, null);
                            emailChannelObj = new EmailChannel(Welbeza.PriorityType.Normal, false);
                            // The recipient is the contributor's USERID value, not an email
                            // address. If the USER element has no USERID child, SelectSingleNode
                            // returns null and reading Value throws.
                            emailChannelObj.AddRecipient("TO", currentNode.SelectSingleNode("USERID").Value, false);
                            // When the project manager element exists, its formatted user name is
                            // stamped as an attribute so the message markup carries a display
                            // name. This runs on every pass, so each pass writes the same
                            // attribute again.
                            node = xml.SelectSingleNode("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                            if (node != null)
                                ((XmlElement)node).SetAttribute("ProjectManager", (mktgHelper.getUserName(node.SelectSingleNode("USER").CreateNavigator())));
                            node = null;
                            // Same stamping for the deliverable manager, one level higher in the
                            // hierarchy under DELIVERABLE_TASK.
                            node = xml.SelectSingleNode("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                            if (node != null)
                                ((XmlElement)node).SetAttribute("DeliverableManager", (mktgHelper.getUserName(node.SelectSingleNode("USER").CreateNavigator())));
                            node = null;
                            // Same stamping for the acting project manager, which sits beside
                            // PROJECTMANAGER under PROJECT_DELIVERABLE.
                            node = xml.SelectSingleNode("WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                            if (node != null)
                                ((XmlElement)node).SetAttribute("ActingProjectManager", (mktgHelper.getUserName(node.SelectSingleNode("USER").CreateNavigator())));
                            node = null;
                            // Same stamping for the task initiator, which is a direct child of the
                            // root process.
                            node = xml.SelectSingleNode("WORKFLOWPROCESS/TASKINITIATOR");
                            if (node != null)
                                ((XmlElement)node).SetAttribute("TaskInitiator", (mktgHelper.getUserName(node.SelectSingleNode("USER").CreateNavigator())));

                            // On the first pass the element does not exist yet, so the else branch
                            // adds it. On later passes it is updated in place, which keeps a
                            // single copy instead of adding one per contributor.
                            if (ResultNavigator.SelectSingleNode("WORKFLOWPROCESS/CHANGEDCONTRIBUTORACTIVITYNAME") != null)
                                ResultNavigator.SelectSingleNode("WORKFLOWPROCESS/CHANGEDCONTRIBUTORACTIVITYNAME").SetValue(navTasks.SelectSingleNode("ACTIVITYNAME").Value);

                            else
                            {
                                XPathNavigator tempNavi;
                                tempNavi = ResultNavigator.SelectSingleNode("WORKFLOWPROCESS");
                                // Appending to InnerXml parses the text as markup. That is why the
                                // activity name is escaped with SecurityElement.Escape here, while
                                // SetValue above takes plain text without escaping.
                                tempNavi.InnerXml = tempNavi.InnerXml + "<CHANGEDCONTRIBUTORACTIVITYNAME>" + SecurityElement.Escape(navTasks.SelectSingleNode("ACTIVITYNAME").Value) + "</CHANGEDCONTRIBUTORACTIVITYNAME>";
                            }

                            // Works the same way as the activity name block: it is created once
                            // and then overwritten with the matched activity's INSTRUCTIONS.
                            if (ResultNavigator.SelectSingleNode("WORKFLOWPROCESS/INSTRUCTIONS") != null)
                                ResultNavigator.SelectSingleNode("WORKFLOWPROCESS/INSTRUCTIONS").SetValue(navTasks.SelectSingleNode("INSTRUCTIONS").Value);

                            else
                            {
                                XPathNavigator tempNavi;
                                tempNavi = ResultNavigator.SelectSingleNode("WORKFLOWPROCESS");
                                // Here the instructions go through
                                // ALSpecialCharHandling.TrimAndReplaceSpecialChars before being
                                // spliced into InnerXml, instead of through SecurityElement.Escape
                                // as with the activity name.
                                tempNavi.InnerXml = tempNavi.InnerXml + "<INSTRUCTIONS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(navTasks.SelectSingleNode("INSTRUCTIONS").Value) + "</INSTRUCTIONS>";
                            }

                            // The channel holding this contributor's single recipient is attached
                            // before the subject, message and link are added.
                            notificationHelperObj.AddChannel(emailChannelObj);
                            urlParams = new StringBuilder();
                            // The message body is the full markup of the root WORKFLOWPROCESS
                            // element, including the attributes and elements added above, wrapped
                            // in a MESSAGE element.
                            urlParams.AppendFormat("<MESSAGE >{0}</MESSAGE>", ResultNavigator.InnerXml);
                            sbSearch = new StringBuilder();
                            // sbSearch is reused to hold the subject. The subject carries the same
                            // process markup as the message.
                            sbSearch.AppendFormat("<SUBJECT>{0}</SUBJECT>", ResultNavigator.InnerXml);
                            // Because the match used exact equality, this reassignment keeps
                            // ActivityID at the same value. The link below uses it together with
                            // TaskID and "RESPONSE".
                            ActivityID = navTasks.SelectSingleNode("ACTIVITYID").Value;
                            varEmailURL = mktgHelper.GetEmailScreenURL(SolutionName, TaskID, "RESPONSE", ActivityID);
                            // The results of AddSubject, AddMessage and AddLink are each
                            // overwritten before they are checked. Only the result of
                            // GetNotificationXML decides whether stamping happens.
                            rsltXMLStr = notificationHelperObj.AddSubject(sbSearch.ToString());
                            rsltXMLStr = notificationHelperObj.AddMessage(urlParams.ToString());
                            rsltXMLStr = notificationHelperObj.AddLink("TaskScreenURL", varEmailURL);
                            // On return, notificationImpactID holds the ID of the built
                            // notification. It is declared outside the loop, so an ID left from an
                            // earlier pass can remain if a later call does not set it.
                            rsltXMLStr = notificationHelperObj.GetNotificationXML(ref notificationImpactID);

                            // Stamping runs only when building the notification returned null and
                            // an impact ID is present. Its result becomes the value returned for
                            // this pass, and a later contributor's pass overwrites it.
                            if (rsltXMLStr == null && notificationImpactID != null)
                            {
                                notificationfacade = new NotificationFacadeClass(SessionID, UserID, TenantName, Language);
                                rsltXMLStr = notificationfacade.StampNotification(notificationImpactID);
                            }


                        }
                    }
                }
                // Only one value comes back for the whole batch. Results from earlier contributors
                // are lost, so a failure on one contributor that a later pass overwrites does not
                // reach the caller.
                return rsltXMLStr;
            }
            catch (Exception err)
            {
                throw (err);
            }
        }
       

        /// <summary>
        /// ActivityNode must have an ACTIVITY child element, and View chooses which attribute
        /// identifies the task. Before anything else, the method overwrites the instance's session,
        /// user, tenant, language and solution values from session, so calls made later on the same
        /// instance use them too.
        /// </summary>
        public string GetTaskUrl(XmlNode ActivityNode, string View, Session session)
        {
            SessionID = session.SessionID;
            Language = session.Language;
            TenantName = session.Tenant;
            UserID = session.UserID;
            SolutionName = session.SolutionName;
            string rType = null;
            string communicationType = null;
            string primaryURLStr = null;
            StringBuilder thirdparamStr = null;
            StringBuilder urlBuilder = null;
            StringBuilder urlParams = null;


            try
            {
                // Moves down to the ACTIVITY child. If there is no such child, the attribute reads
                // below throw a NullReferenceException, which the catch rethrows.
                ActivityNode = ActivityNode.SelectSingleNode("ACTIVITY");

                // For "ResourceView" the task ID comes from the parentid attribute. For any other
                // View it comes from id. A missing attribute makes the indexer return null, and
                // reading Value then throws.
                if ("ResourceView" == View)
                    rType = ActivityNode.Attributes["parentid"].Value;

                else
                    rType = ActivityNode.Attributes["id"].Value;


                // The URL starts with the configured protocol and internet address, followed by
                // tenant and solution path segments, in the form
                // {protocol}{address}/{tenant}/{solution}/ASPX/WorkBenchLinkHandler.ashx.
                communicationType = ALCommon.GetCommunicationProtocol();
                primaryURLStr = ALCommon.GetInternetAddress();
                urlBuilder = new StringBuilder();
                urlBuilder.AppendFormat("{0}{1}/{2}/{3}/ASPX/WorkBenchLinkHandler.ashx", communicationType, primaryURLStr, this.TenantName, this.SolutionName);
                thirdparamStr = new StringBuilder();
                // The query pairs carry the session credentials plus fixed access settings.
                // SolutionName is always the literal "MarketingWorkBench" here, while the path
                // segment uses this.SolutionName.
                thirdparamStr.AppendFormat("TenantName={0}&Language={1}&SessionID={2}&UserID={3}&Access=WRITE&SourceType=TASK&Mode=MANAGE&FromEmail=YES", this.TenantName, this.Language, this.SessionID, this.UserID);
                thirdparamStr.AppendFormat("&SourceID={0}&SolutionName=MarketingWorkBench", rType);
                urlParams = new StringBuilder();
                // The whole query string is encrypted and sent as one Param value, so the handler
                // gets a single opaque parameter instead of readable pairs.
                urlParams.AppendFormat("?Param={0}", ALCommon.Encrypt(thirdparamStr.ToString()));
                urlBuilder.Append(urlParams.ToString());

                // Runs after encryption, so the only ampersands still present are ones in the
                // address parts or in the encrypted text. Each one becomes %26 so that it does not
                // split the query string.
                urlBuilder = urlBuilder.Replace("&", "%26");

                return urlBuilder.ToString();
            }

            catch (Exception err)
            {
                throw (err);
            }
        }
    }
}
