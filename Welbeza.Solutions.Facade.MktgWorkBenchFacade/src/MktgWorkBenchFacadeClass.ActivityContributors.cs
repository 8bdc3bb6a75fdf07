/*
 * Turns a posted set of step assignments into workflow update XML, stores it, sends the related
 * notices, and also builds contributor and grid markup for route screens. The first
 * GetUpdateXMLForContributors compares each posted ACTIVITY with the current workflow process and
 * collects modified or new activity XML, contributor summary entries and, in ResourceEmaillist,
 * address pairs for each activity. Depending on the task type it wraps these in a WORKFLOWPROCESS
 * update, calls UpdateTask, and only on a null status sends email notices. The subflow overload
 * copies posted assignments onto diagram nodes. GetGridDataXMLFromSelectedRoute converts route
 * members into grid rows and matching ACTIVITY XML that share one generated ID per member.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Web;

using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.NotificationFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.PMFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        #region Activity Contributor Related Functionality
        /// <summary>
        /// xpDoc_State must have an ACTIVITYCOLLECTION root and xpDoc_TaskDetails a
        /// WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS with a WORKFLOWPROCESSID and a
        /// WORKFLOWSUBCATEGORY; either one missing throws. Returns the update XML that was sent to
        /// UpdateTask, or null when nothing changed. ContributorXML is filled in both cases.
        /// xpDoc_TaskDetails is changed in place when notices are sent.
        /// </summary>
        public string GetUpdateXMLForContributors(XPathDocument xpDoc_State, XmlDocument xpDoc_TaskDetails, string TaskType, string str_NewRouteMethod, string TaskDuration, string TaskInstructions, out string ContributorXML, out bool CalculateTimeLine)
        {
            XPathNavigator navigator_Activities = null;
            XPathNavigator navigator_WorkflowProcess = null;
            XPathNavigator navigator_sTempNavigator = null;
            XPathNavigator navigator_CurrActivity = null;
            XPathNavigator navigator_Activity = null;
            XmlNode sXmlNode = null;

            XPathNodeIterator iterator_Activities = null;
            String ActivityId_I = null;
            String ActivityId;
            String Email = null;
            String Email1 = null;
            String Resource;
            String Resource1;
            String GOT_CA_Res = null;
            String GOT_NKA_Res = null;
            StringBuilder x_WHERE = new StringBuilder(100);

            StringBuilder x_ContributorName = new StringBuilder(100);
            String x_RoutedUsers = null;
            StringBuilder x_ModifiedActivity = new StringBuilder(100);
            Hashtable ResourceEmaillist = null;
            String m_EmailId;
            String m_Resource;

           
            String WorkflowProcessId = null;
            String startId = null;
            String Email_Id;
            String RouteMethod = null;

            Welbeza.EmailChannel x_EmailChannel = null;
            String strMessages = null;
            String[] ResourceName;

            XPathNavigator nxtnavi = null, receivenavi = null;
            int epNum = 0;
            int seqNum = 0;
            String toId = null;
            String itttid = null;

            MWB_Helper HelpObj = null;
            Welbeza.NotificationHelper HelperObject = null;
            String Str_RetXml_Status = null;
            String Link = null;
            String Subject = null;

            String sUpdateXml = null;
            XPathNavigator navi_ = null;
            StringBuilder XWHERECondition = null;

            String[] Resnameslit;
            int JCount = 0;
            String WFSubCategory;
            String[] sNewMembers;
            String[] sAtIndex2;
            String XmlList = null;
            bool blnSendMail = false;
            String startXML;
            // An out parameter must be assigned before use. It stays false unless an existing step
            // reports a timeline change or a new step with a user is added. It later picks between
            // the ActivityStepUpdated and DiscussionEnded events.
            CalculateTimeLine = false;
            bool isSelectedContributorRemoved = false;

            x_ModifiedActivity = new StringBuilder(100);
            XWHERECondition = new StringBuilder(10);
            navigator_Activities = xpDoc_State.CreateNavigator();
            navigator_Activities = navigator_Activities.SelectSingleNode("ACTIVITYCOLLECTION");

            navigator_WorkflowProcess = xpDoc_TaskDetails.CreateNavigator();
            navigator_WorkflowProcess = navigator_WorkflowProcess.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
            ResourceEmaillist = new Hashtable();

            WorkflowProcessId = navigator_WorkflowProcess.SelectSingleNode("WORKFLOWPROCESSID").Value;

            x_ContributorName.Append("<Contributors>");
            // A separate facade instance with the same session, user, tenant and language. It is
            // used only for the UpdateTask calls below.
            MktgWorkBenchFacadeClass MktgWorkBenchObject = new MktgWorkBenchFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);

            PMFacade.PMFacadeClass pmFacadeObject = new PMFacade.PMFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
            iterator_Activities = navigator_Activities.Select("ACTIVITY");

            // Opens an XPath predicate. The loop adds one ACTIVITYID!='…' clause for each posted
            // activity, so the finished path selects the process steps the post did not mention.
            x_WHERE.Append("PROCESS_ACTIVITY/ACTIVITY[");


            if (navigator_WorkflowProcess.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD") != null)
                RouteMethod = navigator_WorkflowProcess.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD").Value;

            WFSubCategory = navigator_WorkflowProcess.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").Value;



            // The end step supplies toId and the starting value of epNum. epNum is later written
            // as the end step's SEQUENCENUMBER when new route members are added.
            navigator_sTempNavigator = navigator_WorkflowProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='True']");
            if (navigator_sTempNavigator != null)
            {
                epNum = Convert.ToInt32(navigator_sTempNavigator.SelectSingleNode("SEQUENCENUMBER").Value);
                seqNum = Convert.ToInt32(navigator_sTempNavigator.SelectSingleNode("SEQUENCENUMBER").Value);
                toId = navigator_sTempNavigator.SelectSingleNode("ACTIVITYID").Value;
                //for Route only
                if (!string.IsNullOrEmpty(RouteMethod) && RouteMethod.ToUpper() == "SEQUENTIAL")
                {
                    XWHERECondition.AppendFormat("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='{0}']", toId);
                    receivenavi = navigator_WorkflowProcess.SelectSingleNode(XWHERECondition.ToString());
                    itttid = receivenavi.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").Value;
                    sUpdateXml = receivenavi.SelectSingleNode("TRANSITIONID").Value;
                }
            }

            // startId stays null if no step is flagged as the start. It is passed on to
            // GetTransitionXML and GetUpdateXMLForDiscussionTask.
            nxtnavi = navigator_WorkflowProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text()='True']");
            if (nxtnavi != null)
            {
                startId = nxtnavi.SelectSingleNode("ACTIVITYID").Value;
            }

            int iCount = 0;
            JCount = 0;
            var uAssignedUsersOnRoute = new System.Collections.Generic.List<string>();
            // Sized to the number of posted activities, so there is room even if every posted step
            // has its contributor removed. JCount is the next free slot.
            sAtIndex2 = new string[iterator_Activities.Count];
            while (iterator_Activities.MoveNext())
            {
                Email = String.Empty;
                Email1 = String.Empty;
                Resource = String.Empty;
                Resource1 = String.Empty;
                GOT_NKA_Res = String.Empty;
                GOT_CA_Res = String.Empty;

                navigator_Activity = iterator_Activities.Current;
                ActivityId_I = navigator_Activity.SelectSingleNode("ACTIVITYID").Value;

                // Added for every posted activity, even one that is skipped below for having no
                // USERID. Such a step is therefore also left out of the contributor listing built
                // after the loop.
                x_WHERE.Append("ACTIVITYID!='" + ActivityId_I + "' and ");

                navigator_CurrActivity = navigator_WorkflowProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ActivityId_I + "']");
                if (navigator_CurrActivity != null)
                {
                    bool bActivityTimeLine;
                    // ResourceEmaillist is shared by reference across all calls. It is later read
                    // with activity IDs as keys and "$AL$"-joined address pairs as values. Any
                    // step that reports a timeline change makes CalculateTimeLine true for the
                    // whole update.
                    GetContributorXML(ActivityId_I, navigator_Activity, navigator_CurrActivity, WFSubCategory, ref ResourceEmaillist, out m_Resource, out m_EmailId, out bActivityTimeLine, out isSelectedContributorRemoved);
                    if (bActivityTimeLine)
                        CalculateTimeLine = true;
                    // A removed contributor is recorded twice: by ID in sAtIndex2 for the
                    // discussion transition logic, and as a DISASSOCIATE relation in XmlList.
                    // XmlList is only added to the update in the discussion branch.
                    if (isSelectedContributorRemoved)
                    {
                        sAtIndex2[JCount] = ActivityId_I;
                        JCount++;
                        XmlList += "<PROCESS_ACTIVITY TYPE='RELATION' DISASSOCIATE='TRUE'>" + ActivityId_I + "</PROCESS_ACTIVITY>";
                    }
                    x_ContributorName.Append(m_EmailId);
                    x_ModifiedActivity.Append(m_Resource);
                }
                else
                {
                    // A posted activity with no matching process step counts as a new step only if
                    // it carries a non-empty USERID. Otherwise it adds nothing to the update.
                    if (navigator_Activity.SelectSingleNode("USERID") != null && !String.IsNullOrEmpty(navigator_Activity.SelectSingleNode("USERID").Value))
                    {
                        //Calculating Timeline for New Tasks
                        CalculateTimeLine = true;

                        // epNum is passed by reference. The end step's sequence number written
                        // later is whatever value it holds after all new steps are processed.
                        m_Resource = GetNewActivityXML(navigator_Activity, navigator_WorkflowProcess, TaskType, TaskDuration, ref epNum, ref ResourceEmaillist, out m_EmailId);
                        x_ContributorName.Append(m_EmailId);
                        x_ModifiedActivity.Append(m_Resource);
                        // Collects the IDs of newly added steps. A non-empty list also makes the
                        // route branch re-sequence the end step.
                        uAssignedUsersOnRoute.Add(navigator_Activity.SelectSingleNode("ACTIVITYID").Value);
                        blnSendMail = true;
                        iCount += 1;
                    }

                }
            }
            sNewMembers = uAssignedUsersOnRoute.ToArray();
            // Replaces the trailing "and " of the last clause with "]". For posted IDs A and B the
            // path becomes PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID!='A' and ACTIVITYID!='B' ].
            x_WHERE.Replace("and ", "]", x_WHERE.Length - 4, 4);
            iterator_Activities = navigator_WorkflowProcess.Select(x_WHERE.ToString());

            while (iterator_Activities.MoveNext())
            {
                navigator_sTempNavigator = iterator_Activities.Current;
                // Unchanged steps are listed only when they have an ACTIVITY_CONTRIBUTOR/USER. The
                // step name and the formatted user name both go through TrimAndReplaceSpecialChars
                // before being embedded.
                if (navigator_sTempNavigator.SelectSingleNode("ACTIVITY_CONTRIBUTOR/USER") != null)
                {
                    x_ContributorName.Append("<User>");

                    x_ContributorName.Append("<StepTitle>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(navigator_sTempNavigator.SelectSingleNode("ACTIVITYNAME").Value) + "</StepTitle>");
                    x_ContributorName.Append("<Name>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ALCommon.FormatUserName(navigator_sTempNavigator.SelectSingleNode("ACTIVITY_CONTRIBUTOR/USER").OuterXml, TenantName, CurrentLanguage)) + "</Name>");

                    x_ContributorName.Append("</User>");

                }
            }
            x_ContributorName.Append("</Contributors>");

            ContributorXML = x_ContributorName.ToString();

            // Nothing is stored or sent unless at least one step was modified, added or had its
            // contributor removed. Otherwise x_RoutedUsers stays null and null is returned.
            if (x_ModifiedActivity.Length > 0 || !string.IsNullOrEmpty(XmlList))
            {
                // Task types are matched without regard to case because both sides are
                // upper-cased. When new members were added, the end step is re-sequenced to the
                // final epNum.
                if (TaskType.ToUpper() == "ROUTE" || TaskType.ToUpper() == "MULTI-FILEROUTE")
                {
                    if (sNewMembers.Length > 0)
                        x_ModifiedActivity.Append("<ACTIVITY MODIFIED='TRUE'><ACTIVITYID>" + toId + "</ACTIVITYID><SEQUENCENUMBER>" + epNum.ToString() + "</SEQUENCENUMBER></ACTIVITY>");
                }


                if (TaskType.ToUpper() == "ROUTE" || TaskType.ToUpper() == "MULTI-FILEROUTE")
                {
                    // The route update holds the modified steps, then any transition XML from
                    // GetTransitionXML, then an optional route method change, before the closing
                    // tag.
                    x_RoutedUsers = "<WORKFLOWPROCESS MODIFIED='TRUE'>\r\n                                <WORKFLOWPROCESSID>" + navigator_WorkflowProcess.SelectSingleNode("WORKFLOWPROCESSID").Value + "</WORKFLOWPROCESSID>\r\n                                <PROCESS_ACTIVITY TYPE='RELATION'>" + x_ModifiedActivity.ToString() + "</PROCESS_ACTIVITY>";
                    startXML = GetTransitionXML(navigator_WorkflowProcess, TaskType, startId, toId, RouteMethod, str_NewRouteMethod, sNewMembers, blnSendMail);
                    if (!string.IsNullOrEmpty(startXML))
                        x_RoutedUsers += startXML;
                    // The comparison ignores case. A method that differs only in letter case
                    // therefore produces no WORKFLOWINFORMATION change.
                    if (string.Compare(RouteMethod, str_NewRouteMethod, true) != 0)
                    {
                        var sWFInformation_Id = navigator_WorkflowProcess.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWINFORMATIONID").Value;
                        x_RoutedUsers += "<WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION MODIFIED='TRUE'><WORKFLOWINFORMATIONID>" + sWFInformation_Id + "</WORKFLOWINFORMATIONID>";
                        x_RoutedUsers += "<ROUTEMETHOD>" + str_NewRouteMethod + "</ROUTEMETHOD>";
                        x_RoutedUsers += "</WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION>";
                        
                    }
                    x_RoutedUsers += "</WORKFLOWPROCESS>";

                    // x_RoutedUsers is passed by reference. The string parsed later for notices is
                    // the one after UpdateTask has returned.
                    if (CalculateTimeLine)
                        Str_RetXml_Status = MktgWorkBenchObject.UpdateTask(WorkflowProcessId, true, MWB_TimeLineEvents.ActivityStepUpdated, false, ref x_RoutedUsers);//< -- Start TimeLine
                    else
                        Str_RetXml_Status = MktgWorkBenchObject.UpdateTask(WorkflowProcessId, false, MWB_TimeLineEvents.DiscussionEnded, false, ref x_RoutedUsers); //<-- Stop TimeLine

                }
                else if (TaskType.ToUpper() == "DISCUSSION")
                {
                    String curDur;
                    curDur = null;
                    // The current duration is read from the first step that is neither the start
                    // nor the end step. If there is none, reading Value throws.
                    curDur = navigator_WorkflowProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True']/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
                    if (!String.IsNullOrEmpty(TaskDuration))
                    {
                        // The incoming duration is converted with ConvertDaysToMinutes. The result
                        // is compared as a string with the stored value. Only a difference
                        // rewrites DURATION on every middle step.
                        TaskDuration = pmFacadeObject.ConvertDaysToMinutes(Convert.ToInt64(TaskDuration)).ToString();
                        if (TaskDuration != curDur)
                        {
                            XWHERECondition.Remove(0, XWHERECondition.Length);
                            XWHERECondition.Append("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True']");
                            iterator_Activities = navigator_WorkflowProcess.Select(XWHERECondition.ToString());
                            while (iterator_Activities.MoveNext())
                            {
                                x_ModifiedActivity.Append("<ACTIVITY MODIFIED='TRUE'>");
                                x_ModifiedActivity.AppendFormat("<ACTIVITYID>{0}</ACTIVITYID>\r\n                                                            <ACTIVITY_INFORMATION TYPE='RELATION'>\r\n                                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n                                                                    <ACTIVITYINFORMATIONID>{1}</ACTIVITYINFORMATIONID>\r\n                                                                    <DURATION>{2}</DURATION>\r\n                                                                </ACTIVITYINFORMATION>\r\n                                                           </ACTIVITY_INFORMATION>", iterator_Activities.Current.SelectSingleNode("ACTIVITYID").Value, iterator_Activities.Current.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value, TaskDuration);
                                x_ModifiedActivity.Append("</ACTIVITY>");
                            }
                        }
                    }

                    // The discussion update always carries the description, even when no step
                    // changed. The instructions are passed through TrimAndReplaceSpecialChars
                    // first.
                    x_RoutedUsers = "<WORKFLOWPROCESS MODIFIED='TRUE'>\r\n                                <WORKFLOWPROCESSID>" + navigator_WorkflowProcess.SelectSingleNode("WORKFLOWPROCESSID").Value + "</WORKFLOWPROCESSID>\r\n                                <DESCRIPTION>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(TaskInstructions) + "</DESCRIPTION>";


                    if (x_ModifiedActivity.Length > 0)
                    {                      
                        x_RoutedUsers += "<PROCESS_ACTIVITY TYPE='RELATION'>" + x_ModifiedActivity.ToString() + "</PROCESS_ACTIVITY>";                        
                    }

                    if (!string.IsNullOrEmpty(XmlList)) 
                        x_RoutedUsers += XmlList;
                    //Route calculations
                    GetUpdateXMLForDiscussionTask(navigator_WorkflowProcess, startId, toId, sNewMembers, sAtIndex2,blnSendMail, out startXML);
                    if (!string.IsNullOrEmpty(startXML))
                        x_RoutedUsers += startXML;
                    
                    x_RoutedUsers += "</WORKFLOWPROCESS>";
                    //UpdateTask
                    if (CalculateTimeLine)
                        Str_RetXml_Status = MktgWorkBenchObject.UpdateTask(WorkflowProcessId, true, MWB_TimeLineEvents.ActivityStepUpdated, false, ref x_RoutedUsers);  //< -- Start TimeLine
                    else
                        Str_RetXml_Status = MktgWorkBenchObject.UpdateTask(WorkflowProcessId, false, MWB_TimeLineEvents.DiscussionEnded, false, ref x_RoutedUsers); //<-- Stop TimeLine
                }
                else
                {
                    // Any other task type gets a plain update of the modified steps only, with no
                    // transition or route method handling.
                    x_RoutedUsers = "<WORKFLOWPROCESS MODIFIED='TRUE'>\r\n                                <WORKFLOWPROCESSID>" + navigator_WorkflowProcess.SelectSingleNode("WORKFLOWPROCESSID").Value + "</WORKFLOWPROCESSID>\r\n                                <PROCESS_ACTIVITY TYPE='RELATION'>" + x_ModifiedActivity.ToString() + "</PROCESS_ACTIVITY>\r\n                              </WORKFLOWPROCESS>";
                    if (CalculateTimeLine)
                        Str_RetXml_Status = MktgWorkBenchObject.UpdateTask(WorkflowProcessId, true, MWB_TimeLineEvents.ActivityStepUpdated, false, ref x_RoutedUsers);//< -- Start TimeLine
                    else
                        Str_RetXml_Status = MktgWorkBenchObject.UpdateTask(WorkflowProcessId, false, MWB_TimeLineEvents.DiscussionEnded, false, ref x_RoutedUsers); //<-- Stop TimeLine
                }

                // The code treats a null status from UpdateTask as success. Notices go out only
                // then.
                if (Str_RetXml_Status == null)
                {
                    // The process definition ID is the third argument to each
                    // NotificationHelper.Init call below.
                    Email_Id = navigator_WorkflowProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").Value;
                    //for workflow Steps purpose


                    if (ResourceEmaillist.Count > 0)
                    {
                        ResourceName = new String[] { "$AL$" };
                        HelpObj = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);
                        IDictionaryEnumerator enmr_ResMs_Emails = ResourceEmaillist.GetEnumerator();

                        while (enmr_ResMs_Emails.MoveNext())
                        {
                            // Each value is split on the "$AL$" marker. When the split gives
                            // exactly two parts, the first is the address for the "5007" notice
                            // and the second for the "5003" notice. A part equal to "0" counts as
                            // no address.
                            Resnameslit = enmr_ResMs_Emails.Value.ToString().Split(ResourceName, StringSplitOptions.RemoveEmptyEntries);
                            if (Resnameslit.Length == 2)
                            {
                                Email = Resnameslit[0];
                                Email1 = Resnameslit[1];
                            }
                            if (Email == "0")
                                Email = String.Empty;
                            if (Email1 == "0")
                                Email1 = String.Empty;
                            if (!String.IsNullOrEmpty(Email1))
                            {
                                HelperObject = new Welbeza.NotificationHelper(Convert.ToUInt64(UserID), Convert.ToUInt64(SessionID), CurrentLanguage, TenantName);
                                HelperObject.Init("5003", UserID, Email_Id);
                                x_EmailChannel = new Welbeza.EmailChannel(Welbeza.PriorityType.Normal, false);
                                x_EmailChannel.AddRecipient("TO", Email1, false);

                                // These attributes are set on the caller's XmlDocument.
                                // navigator_WorkflowProcess reads the same document, so the added
                                // manager and initiator names appear in the InnerXml and OuterXml
                                // embedded in the message and subject below.
                                sXmlNode = xpDoc_TaskDetails.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                                if (sXmlNode != null)
                                    ((System.Xml.XmlElement)sXmlNode).SetAttribute("ProjectManager", HelpObj.getUserName(sXmlNode.SelectSingleNode("USER").CreateNavigator()));

                                sXmlNode = null;
                                sXmlNode = xpDoc_TaskDetails.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                                if (sXmlNode != null)
                                    ((System.Xml.XmlElement)sXmlNode).SetAttribute("DeliverableManager", HelpObj.getUserName(sXmlNode.SelectSingleNode("USER").CreateNavigator()));

                                sXmlNode = null;
                                sXmlNode = xpDoc_TaskDetails.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                                if (sXmlNode != null)
                                    ((System.Xml.XmlElement)sXmlNode).SetAttribute("ActingProjectManager", HelpObj.getUserName(sXmlNode.SelectSingleNode("USER").CreateNavigator()));

                                sXmlNode = null;
                                sXmlNode = xpDoc_TaskDetails.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/TASKINITIATOR");
                                if (sXmlNode != null)
                                    ((System.Xml.XmlElement)sXmlNode).SetAttribute("TaskInitiator", HelpObj.getUserName(sXmlNode.SelectSingleNode("USER").CreateNavigator()));


                                HelperObject.AddChannel(x_EmailChannel);
                                StringBuilder builder_AssignMessage = new StringBuilder();
                                XmlDocument doc_TempTaskDetails = new XmlDocument();
                                // Clearing the resolver stops external resources from being
                                // fetched while the update string is parsed.
                                doc_TempTaskDetails.XmlResolver = null;

                                doc_TempTaskDetails.LoadXml(x_RoutedUsers);

                                // The step name is taken from the update being sent first, then
                                // from the stored process. If neither has it, the name is empty.
                                XmlNode node_ActivityName = doc_TempTaskDetails.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID/text() ='" + enmr_ResMs_Emails.Key.ToString() + "']/ACTIVITYNAME");
                                XPathNavigator navi_ActivityName = navigator_WorkflowProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + enmr_ResMs_Emails.Key.ToString() + "']/ACTIVITYNAME");
                                String ActivityName = node_ActivityName != null ? node_ActivityName.InnerXml : (navi_ActivityName != null ? navi_ActivityName.InnerXml : String.Empty);
                                String AssignMessage = null;
                                AssignMessage = "<WORKFLOWPROCESS><ACTIVITYNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ActivityName) + "</ACTIVITYNAME>" + navigator_WorkflowProcess.InnerXml + "</WORKFLOWPROCESS>";
                                builder_AssignMessage.AppendFormat("<MESSAGE >{0}</MESSAGE>", AssignMessage);
                                StringBuilder XmlSubject = new StringBuilder();
                                XmlSubject.AppendFormat("<SUBJECT>{0}</SUBJECT>", navigator_WorkflowProcess.OuterXml);
                                ActivityId = enmr_ResMs_Emails.Key.ToString();
                                // The link opens the response screen for this workflow process and
                                // this activity, and is added under the TaskScreenURL name.
                                Link = HelpObj.GetEmailScreenURL("MarketingWorkbench", WorkflowProcessId, "RESPONSE", ActivityId);
                                // Each Add call overwrites the status. Only the result of
                                // GetNotificationXML, together with a non-null message, decides
                                // whether the notice is stamped.
                                Str_RetXml_Status = HelperObject.AddSubject(XmlSubject.ToString());
                                Str_RetXml_Status = HelperObject.AddMessage(builder_AssignMessage.ToString());
                                Str_RetXml_Status = HelperObject.AddLink("TaskScreenURL", Link);
                                Str_RetXml_Status = HelperObject.GetNotificationXML(ref strMessages);
                                if (Str_RetXml_Status == null && strMessages != null)
                                {
                                    NotificationFacade.NotificationFacadeClass NotificationObject = new NotificationFacade.NotificationFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
                                    Str_RetXml_Status = NotificationObject.StampNotification(strMessages);
                                }
                            }
                            if (!String.IsNullOrEmpty(Email))
                            {
                                HelperObject = new Welbeza.NotificationHelper(Convert.ToUInt64(UserID), Convert.ToUInt64(SessionID), CurrentLanguage, TenantName);
                                HelperObject.Init("5007", UserID, Email_Id);
                                x_EmailChannel = new Welbeza.EmailChannel(Welbeza.PriorityType.Normal, false);
                                x_EmailChannel.AddRecipient("TO", Email, false);
                                ActivityId = enmr_ResMs_Emails.Key.ToString();
                                // The new contributor's name comes from the posted USERNAME of
                                // this activity. Subject is cleared after use so a later entry
                                // with no posted activity gets an empty NewContributor attribute.
                                navi_ = navigator_Activities.SelectSingleNode("ACTIVITY[ACTIVITYID='" + ActivityId + "']");
                                if (navi_ != null)
                                {
                                    Subject = navi_.SelectSingleNode("USERNAME").Value;
                                }
                                HelperObject.AddChannel(x_EmailChannel);
                                StringBuilder StringBuilder_ReassignMessage = new StringBuilder();
                                StringBuilder_ReassignMessage.AppendFormat("<MESSAGE NewContributor='{0}'>{1}</MESSAGE>", Subject, navigator_WorkflowProcess.OuterXml);
                                Subject = null;
                                StringBuilder XmlSubject = new StringBuilder();
                                XmlSubject.AppendFormat("<SUBJECT>{0}</SUBJECT>", navigator_WorkflowProcess.OuterXml);
                                Str_RetXml_Status = HelperObject.AddSubject(XmlSubject.ToString());
                                Str_RetXml_Status = HelperObject.AddMessage(StringBuilder_ReassignMessage.ToString());
                                Str_RetXml_Status = HelperObject.GetNotificationXML(ref strMessages);
                                if (Str_RetXml_Status == null && strMessages != null)
                                {
                                    NotificationFacade.NotificationFacadeClass NotificationObject = new NotificationFacade.NotificationFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);
                                    Str_RetXml_Status = NotificationObject.StampNotification(strMessages);
                                }
                            }
                        }
                    }
                }
            }
            // Null when the change check above found nothing. Otherwise this is the update string
            // after UpdateTask, even if notices failed.
            return x_RoutedUsers;
        }

        /// <summary>
        /// Does not store anything. It finds the subflow SObject by ID, walks the task SObjects of
        /// its nested process, and for each task found in the posted state with a USERID adds a
        /// contributor entry. It then stamps ResType, ActResID and CID on that diagram node,
        /// changing the caller's document.
        /// </summary>
        public string GetUpdateXMLForContributors(String str_SubflowActID, XPathDocument xpDoc_State, ref XmlDocument Doc_VWTaskDetails)
        {
            XPathNavigator navigator_Activities = null;
            XPathNavigator navigator_Activity = null;
            String ActivityId;
            String ActivityStatus;
            String UserId;
            String ResourceId;
            String ResourceType;
            XmlNode sSubflowObject = null;
            XmlNode sProcessObject = null;
            XmlNodeList ActNodesList = null;
            StringBuilder x_ContributorName = new StringBuilder(100);

            x_ContributorName = new StringBuilder(100);

            navigator_Activities = xpDoc_State.CreateNavigator();
            navigator_Activities = navigator_Activities.SelectSingleNode("ACTIVITYCOLLECTION");


            //Select Subflow and take tasks as actvities and update it.
            sSubflowObject = Doc_VWTaskDetails.SelectSingleNode("Diagram/SObjects/SObject[@id='" + str_SubflowActID + "']");
            // The subflow must exist and contain a Data/SObject process. Otherwise a null
            // reference is thrown.
            sProcessObject = sSubflowObject.SelectSingleNode("Data/SObject");
            ActNodesList = sProcessObject.SelectNodes("Data/SObjects/SObject");

            x_ContributorName.Append("<Contributors>");

            foreach (XmlNode Activity in ActNodesList)
            {
                ActivityId = Activity.Attributes["id"].Value;

                navigator_Activity = navigator_Activities.SelectSingleNode("ACTIVITY[ACTIVITYID='" + ActivityId + "']");
                if (navigator_Activity != null)
                {
                    // Every matched task node must have a Data child with a status attribute. The
                    // read throws otherwise.
                    ActivityStatus = Activity.SelectSingleNode("Data").Attributes["status"].Value;

                    // Only the presence of USERID is checked. RESOURCEID, RESOURCETYPE and
                    // USERNAME are then assumed to exist.
                    if (navigator_Activity.SelectSingleNode("USERID") != null)
                    {
                        UserId = navigator_Activity.SelectSingleNode("USERID").Value;
                        ResourceId = navigator_Activity.SelectSingleNode("RESOURCEID").Value;
                        ResourceType = navigator_Activity.SelectSingleNode("RESOURCETYPE").Value;
                        x_ContributorName.Append("<User>");
                        // The step title comes from the diagram node's name attribute, not from
                        // the posted state.
                        x_ContributorName.Append("<StepTitle>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(Activity.SelectSingleNode("Data").Attributes["name"].Value) + "</StepTitle>");
                        x_ContributorName.Append("<Name>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(navigator_Activity.SelectSingleNode("USERNAME").Value) + "</Name>");
                        x_ContributorName.Append("</User>");

                        ((System.Xml.XmlElement)Activity).SetAttribute("ResType", ResourceType);
                        ((System.Xml.XmlElement)Activity).SetAttribute("ActResID", ResourceId);
                        ((System.Xml.XmlElement)Activity).SetAttribute("CID", UserId);
                    }
                }

            }

            x_ContributorName.Append("</Contributors>");
            return x_ContributorName.ToString();
        }

        //convert routexml to grid xml
        public String GetGridDataXMLFromSelectedRoute(string RouteXML, String TaskStatus, String ApprovalsMode, out string ActivityXML)
        {
            XPathDocument RouteXMLDoc;
            XPathNavigator navigator_RouteXML;
            XPathNavigator history_ACTIVITY;
            XPathNodeIterator iterator_History_Activities;
            UInt64 _TempUi64 = 0;
            StringBuilder sGridXML;
            StringBuilder StringBuilder_RouteActivity;
            System.Text.StringBuilder XmlBuilder;
            string UserDisplayName;
            String CancelApprovalIfRejected="0";

            // The route XML is read with DTD parsing on and no resolver, so external references
            // are not fetched.
            RouteXMLDoc = new XPathDocument(XmlReader.Create(new System.IO.StringReader(RouteXML), new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }));
            sGridXML = new StringBuilder(100);
            StringBuilder_RouteActivity = new StringBuilder(100);
            navigator_RouteXML = RouteXMLDoc.CreateNavigator();
            iterator_History_Activities = navigator_RouteXML.Select("ROUTECOLLECTION/ROUTE/ROUTE_MEMBER/USERONROUTE");
            while (iterator_History_Activities.MoveNext())
            {
                history_ACTIVITY = iterator_History_Activities.Current.SelectSingleNode("USER_ON_ROUTE/USER");
                UserDisplayName = Welbeza.ALCommon.FormatUserName(history_ACTIVITY.OuterXml, TenantName, CurrentLanguage);
                
                // A member without this element keeps the value from the previous member. The
                // value starts as "0".
                if(iterator_History_Activities.Current.SelectSingleNode("CANCELAPPROVALIFREJECTED")!=null)
                    CancelApprovalIfRejected=iterator_History_Activities.Current.SelectSingleNode("CANCELAPPROVALIFREJECTED").Value;
                // One new ID is drawn for each member, so two members on a route never share an
                // ACTIVITYID.
                UniqueID.Read(ref _TempUi64);
                // Every generated activity is given resource type EVERYONE and an empty resource
                // ID. The user ID and formatted display name come from the member's
                // USER_ON_ROUTE/USER.
                StringBuilder_RouteActivity.AppendFormat("<ACTIVITY>\r\n                                                <ACTIVITYID>{0}</ACTIVITYID>\r\n                                                <INSTRUCTIONS>{1}</INSTRUCTIONS>\r\n                                                <RESOURCETYPE>EVERYONE</RESOURCETYPE>\r\n                                                <RESOURCEID></RESOURCEID>\r\n                                                <USERID>{2}</USERID>\r\n                                                <USERNAME>{3}</USERNAME>\r\n                                                <CANCELAPPROVALIFREJECTED>{4}</CANCELAPPROVALIFREJECTED>\r\n                                            </ACTIVITY>", _TempUi64.ToString(), ALSpecialCharHandling.TrimAndReplaceSpecialChars(iterator_History_Activities.Current.SelectSingleNode("INSTRUCTIONS").Value), history_ACTIVITY.SelectSingleNode("USERID").Value, ALSpecialCharHandling.TrimAndReplaceSpecialChars(UserDisplayName),CancelApprovalIfRejected);

                sGridXML.AppendFormat("<gridnode depth=\"0\" id=\"{0}\"><data><datafield name=\"ACTIVITYNAME\">", _TempUi64.ToString());
                //Code to read activity name
                sGridXML.Append("<name text=\"$ACTIVITYNAME\">");
                sGridXML.Append("<row><value id=\"STEP_" + _TempUi64.ToString() + "\" text=\"\"/>");
                sGridXML.Append("</row></name></datafield>");
   
                //Code to read status
                sGridXML.Append("<datafield name=\"STATUS\">");
                sGridXML.Append("<name text=\"$STATUS\">");
                // The localized active-status label is used only for an active task in
                // simultaneous approval mode, with case ignored on both. Every other combination
                // gets the new-status label.
                if (TaskStatus.ToUpper() == "ACTIVE" && ApprovalsMode.ToUpper() == "SIMULTANEOUS")
                {
                    sGridXML.Append("<row><value text=\"" + Welbeza.Localization.GetString("ALResource", TenantName, "MWB_StatusActive_Shared") + "\"/></row></name></datafield>");
                }
                else
                {
                    sGridXML.Append("<row><value text=\"" + Welbeza.Localization.GetString("ALResource", TenantName, "MWB_Status_New_Shared") + "\"/></row></name></datafield>");
                }

                //Code to read STEP DURATION
                sGridXML.Append("<datafield name=\"DURATION\"><name text=\"$DURATION\">");
                // The duration is copied as it is from the member's DURATION element. A missing
                // element throws here.
                sGridXML.Append("<row><value id=\"DURATION_" + _TempUi64.ToString() + "\" text=\"" + iterator_History_Activities.Current.SelectSingleNode("DURATION").Value + "\"/></row>");
                sGridXML.Append("</name></datafield>");
                //Code to read instructions
                sGridXML.Append("<datafield name=\"INSTRUCTIONS\"><name text=\"$INSTRUCTIONS\">");
                sGridXML.Append("<row>");
                sGridXML.Append("<value id=\"INSTRUCTIONS_" + _TempUi64.ToString() + "\"  text=\"" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(iterator_History_Activities.Current.SelectSingleNode("INSTRUCTIONS").Value) + "\"" + "/>");
                sGridXML.Append("</row>");
                sGridXML.Append("</name>");
                sGridXML.Append("</datafield>");

                //Code to read contributor and attributes
                sGridXML.Append("<datafield name=\"CONTRIBUTOR\">");
                sGridXML.Append("<name text=\"$CONTRIBUTOR\">");
                sGridXML.Append("<row>");
                // The contributor cell holds HTML. It is escaped as a whole after being built, so
                // it can sit inside the text attribute.
                sGridXML.Append("<value text=\"");
                XmlBuilder = new StringBuilder(50);

                XmlBuilder.Append("<div><table><tr><td>");
                XmlBuilder.AppendFormat("<div style=\"overflow: hidden;\" class=\"Text\" id=\"TD_{0}\">", _TempUi64.ToString());
                XmlBuilder.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(UserDisplayName));
                XmlBuilder.Append("</div></td><td><div style=\"width:20px;\">");
                // The edit icon passes the grid name, the resource selector name and the row's ID
                // to the client-side showtreeview function. The remove icon passes only the ID to
                // RemoveResource.
                XmlBuilder.Append("<img src=\"../../App_Themes/Default/Images/Edit_Contributor.png\" alt=\"\" onclick=\"showtreeview('ALGridContributors','SelectResourceVW',this,'" + _TempUi64.ToString() + "')\" />");
                XmlBuilder.Append("</div></td>");
                XmlBuilder.Append("<td><div style=\"width:20px;\">");
                XmlBuilder.Append("<img src=\"../../App_Themes/Default/Images/Remove_Contributor.png\" alt=\"\" onclick=\"RemoveResource('" + _TempUi64.ToString() + "')\" />");
                XmlBuilder.Append("</div></td>");
                XmlBuilder.Append("</tr></table></div>"); 

                sGridXML.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(XmlBuilder.ToString()));
                sGridXML.Append("\"></value></row></name></datafield></data></gridnode>");
            }


            // Set even when the route has no members, in which case both this and the returned
            // grid XML are empty strings.
            ActivityXML = StringBuilder_RouteActivity.ToString();

            return sGridXML.ToString();

        }
        #endregion

    }

}
