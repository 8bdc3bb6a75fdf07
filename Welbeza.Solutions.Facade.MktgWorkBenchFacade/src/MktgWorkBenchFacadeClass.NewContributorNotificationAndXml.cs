/*
 * Works out what has to change when an activity's contributor is reassigned, and emails the newly
 * named contributors. GetContributorXML compares the activity's stored contributor and resources
 * (TaskActNav) with the requested values (CurrActNav). From that it builds an ACTIVITY update
 * fragment with relation and DISASSOCIATE markup, plus a User display fragment. For active
 * activities it also records "old$AL$new" entries in a caller-owned hashtable.
 * stampNotificationForNewContributor walks a hashtable of that value shape and stamps one email
 * per entry through NotificationFacadeClass. Both methods build their helpers from the inherited
 * SessionID, UserID, TenantName and CurrentLanguage.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Security;
using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.NotificationFacade;
using Welbeza.Solutions.Facade.PMFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        #region Stamp Notification for New Contributor
        /// <summary>
        /// Returns the result of the last notification call made: null for an empty hashtable,
        /// otherwise the value from GetNotificationXML or StampNotification. The task node passed
        /// in is changed in place: process nodes are removed and manager-name attributes are added.
        /// The caller therefore sees those changes afterwards.
        /// </summary>
        private string stampNotificationForNewContributor(string str_TaskID, XmlNode xmlNode_Task, Hashtable obj_NewActivityHash)
        {
            XmlNode xn_Node;
            string[] str_TokenValArr, str_ContrValArr;
            string str_UserList = null, str_Contributor = null, str_LoginID = null;
            System.Text.StringBuilder str_MessageString = null, str_SubjectString = null;
            MWB_Helper obj_MWB = null;
            NotificationHelper obj_NotiHelper = null;
            NotificationFacadeClass obj_NotiFacade = null;
            EmailChannel obj_EmailChannel = null;            
            string str_Subject = null;
            string str_UserXML = null;
            string[] delArr_PA = { "PA" };

            try
            {
                obj_MWB = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);

                //Remove Process Transition and Activity Nodes
                if (xmlNode_Task.SelectSingleNode("PROCESS_TRANSITION") != null)
                {
                    // Only the first PROCESS_TRANSITION and PROCESS_ACTIVITY children are removed.
                    // This happens before OuterXml is read, so they do not appear in the subject
                    // or message built below.
                    xmlNode_Task.SelectSingleNode("PROCESS_TRANSITION").ParentNode.RemoveChild(xmlNode_Task.SelectSingleNode("PROCESS_TRANSITION"));
                }
                if (xmlNode_Task.SelectSingleNode("PROCESS_ACTIVITY") != null)
                {
                    xmlNode_Task.SelectSingleNode("PROCESS_ACTIVITY").ParentNode.RemoveChild(xmlNode_Task.SelectSingleNode("PROCESS_ACTIVITY"));
                }

                //Get the Project Manager user name		
                xn_Node = xmlNode_Task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/PROJECTMANAGER");
                // Each manager-style node must have a USER child whenever the node itself exists,
                // otherwise SelectSingleNode returns null and CreateNavigator throws. The resolved
                // name is stored as an attribute so it travels inside the task XML sent in the
                // email.
                if (xn_Node != null)
                    ((XmlElement)xn_Node).SetAttribute("ProjectManager", obj_MWB.getUserName(xn_Node.SelectSingleNode("USER").CreateNavigator()));

                //Get the Deliverable Manager user name		
                xn_Node = null;
                // The deliverable manager is looked up one workflow level higher than the project
                // manager path above.
                xn_Node = xmlNode_Task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/DELIVERABLEMANAGER");
                if (xn_Node != null)
                    ((XmlElement)xn_Node).SetAttribute("DeliverableManager", obj_MWB.getUserName(xn_Node.SelectSingleNode("USER").CreateNavigator()));

                //Get the Acting Project Manager user name		
                xn_Node = null;
                xn_Node = xmlNode_Task.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS/PROJECT_DELIVERABLE/WORKFLOWPROCESS/ACTINGPROJECTMANAGER");
                if (xn_Node != null)
                    ((XmlElement)xn_Node).SetAttribute("ActingProjectManager", obj_MWB.getUserName(xn_Node.SelectSingleNode("USER").CreateNavigator()));

                //Get Task Initiator`s user name		
                xn_Node = null;
                // TASKINITIATOR is a direct child of the task node, unlike the manager nodes,
                // which sit under DELIVERABLE_TASK.
                xn_Node = xmlNode_Task.SelectSingleNode("TASKINITIATOR");
                if (xn_Node != null)
                    ((XmlElement)xn_Node).SetAttribute("TaskInitiator", obj_MWB.getUserName(xn_Node.SelectSingleNode("USER").CreateNavigator()));

                // One notification facade serves every hashtable entry, while a fresh
                // NotificationHelper and EmailChannel are built per entry, so each email carries
                // only its own recipient and link.
                obj_NotiFacade = new NotificationFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);

                foreach (DictionaryEntry de_NotifyCont in obj_NewActivityHash)
                {
                    // The value is split on "$AL$" with empty parts dropped, and index 1 is used
                    // as the recipient list. For example, "u1$AL$u2" becomes ["u1","u2"], so "u2"
                    // is the recipient; a value with only one non-empty part makes the index
                    // throw.
                    str_TokenValArr = de_NotifyCont.Value.ToString().Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);
                    str_UserList = str_TokenValArr[1];

                    str_Contributor = de_NotifyCont.Key.ToString();
                    // Any key containing "PA" anywhere is split on "PA", and the second non-empty
                    // part becomes the login ID. For example, "12PA34" becomes ["12","34"], giving
                    // "34". Keys without "PA" are used whole.
                    if (str_Contributor.Contains("PA"))
                    {
                        str_ContrValArr = str_Contributor.Split(delArr_PA, StringSplitOptions.RemoveEmptyEntries);
                        str_LoginID = str_ContrValArr[1];
                    }
                    else
                    {
                        str_LoginID = str_Contributor;
                    }
                    //Email Construction
                    obj_NotiHelper = new NotificationHelper(Convert.ToUInt64(UserID), Convert.ToUInt64(SessionID), CurrentLanguage, TenantName);
                    // The helper is initialised with a fixed code and the current user before any
                    // channel, subject or message is added.
                    obj_NotiHelper.Init("5003", UserID);

                    obj_EmailChannel = new EmailChannel(PriorityType.Normal, false);
                    // The whole recipient string from the hashtable value is passed as the TO list
                    // in a single call.
                    obj_EmailChannel.AddRecipient("TO", str_UserList, false);
                    obj_NotiHelper.AddChannel(obj_EmailChannel);

                    str_MessageString = new StringBuilder(500);
                    // Both the message and the subject wrap the full task XML, including the
                    // attributes added above; only the wrapper element differs.
                    str_MessageString.Append("<MESSAGE>" + xmlNode_Task.OuterXml + "</MESSAGE>");

                    str_SubjectString = new StringBuilder(500);
                    str_SubjectString.Append("<SUBJECT>" + xmlNode_Task.OuterXml + "</SUBJECT>");
                    // str_Subject is reused to hold each helper call's return value; every call
                    // overwrites it, so only GetNotificationXML's value decides the check that
                    // follows.
                    str_Subject = obj_NotiHelper.AddSubject(str_SubjectString.ToString());

                    str_Subject = obj_NotiHelper.AddMessage(str_MessageString.ToString());
                    // The screen link is built per entry with the "RESPONSE" mode and the login ID
                    // taken from the key, so each recipient gets a link for their own login.
                    str_Subject = obj_NotiHelper.AddLink("TaskScreenURL", obj_MWB.GetEmailScreenURL("MarketingWorkbench", str_TaskID, "RESPONSE", str_LoginID));
                    // GetNotificationXML fills str_UserXML by reference; a null return with
                    // non-null XML is the only case that goes on to stamping.
                    str_Subject = obj_NotiHelper.GetNotificationXML(ref str_UserXML);
                    if (str_Subject == null && str_UserXML != null)
                    {
                        str_Subject = obj_NotiFacade.StampNotification(str_UserXML);
                        // The loop stops at the first non-empty value from StampNotification, and
                        // that value is returned. Entries not yet visited get no email.
                        if (!string.IsNullOrEmpty(str_Subject))
                        {
                            break;
                        }
                    }
                    // Cleared so the next entry's check cannot stamp XML left over from this one.
                    str_UserXML = null; 
                }

                return str_Subject;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Get Current Contributor XML
        /// <summary>
        /// Decides one activity's contributor change. TaskActNav holds the stored activity, and
        /// CurrActNav holds the requested USERID, RESOURCEID, RESOURCETYPE, USERNAME and optional
        /// INSTRUCTIONS, STEPTITLE and DURATION. UpdateActXML receives an ACTIVITY element, or an
        /// empty string when nothing changes. DisplayContXML receives at most one User element.
        /// Entries are added to ht_NotifyContr with Hashtable.Add, which throws if str_ActID is
        /// already a key.
        /// </summary>
        private void GetContributorXML(string str_ActID, XPathNavigator CurrActNav, XPathNavigator TaskActNav, string str_TaskType, ref Hashtable ht_NotifyContr, out string UpdateActXML, out string DisplayContXML, out Boolean CalculateTimeline, out Boolean ActDeleted)
        {
            string str_ContrLoginID = string.Empty;
            string str_LoginID = null, str_ResID = null, str_ActivityLoginID = string.Empty, str_ActivityDuration = string.Empty, str_TempActivityResID = string.Empty;
            string str_ActivityCompanyID = null, str_ActReID = null, str_ResType = null, str_TaxActivityResID = null, str_InCompActivityStatus = string.Empty;
            System.Text.StringBuilder str_UpActXML;
            System.Text.StringBuilder str_DispContXML;

            PMFacadeClass obj_PMHelper = null;
            
            str_UpActXML = new System.Text.StringBuilder(10);
            str_DispContXML = new System.Text.StringBuilder(10);

            str_ContrLoginID = string.Empty;
            str_LoginID = string.Empty;
            str_ResID = string.Empty;
            str_TempActivityResID = string.Empty;
            str_TaxActivityResID = string.Empty;
            str_ActivityLoginID = string.Empty;
            str_ActReID = string.Empty;
            str_ResType = string.Empty;
            str_ActivityCompanyID = string.Empty;
            str_InCompActivityStatus = string.Empty;
            str_ActivityDuration = string.Empty;
            // The out flags are set up front so every path leaves them assigned; later branches
            // only ever raise them to true.
            CalculateTimeline = false;
            ActDeleted = false;

            obj_PMHelper = new PMFacadeClass(SessionID, UserID, TenantName, CurrentLanguage);

            // STATUS must exist on the stored activity, or Value is read on null. It is compared
            // upper-cased against "ACTIVE" to decide whether a notification entry is recorded.
            str_InCompActivityStatus = TaskActNav.SelectSingleNode("STATUS").Value;

            //Get Contributor`s Login ID		
            if (TaskActNav.SelectSingleNode("ACTIVITY_CONTRIBUTOR/USER") != null)
            {
                // str_ContrLoginID stays empty when the activity has no contributor user yet; that
                // emptiness selects the first-assignment branch below.
                str_ContrLoginID = TaskActNav.SelectSingleNode("ACTIVITY_CONTRIBUTOR/USER/USERID").Value;
            }
            if (CurrActNav.SelectSingleNode("USERID") != null)
                str_LoginID = CurrActNav.SelectSingleNode("USERID").Value;

            //Set the new Contributor				
            if (string.IsNullOrEmpty(str_ContrLoginID) && !string.IsNullOrEmpty(str_LoginID))
            {
                // First assignment: there is no stored contributor and a new login ID is
                // requested. RESOURCEID, RESOURCETYPE, USERNAME and the stored ACTIVITYNAME must
                // all be present. This branch records no notification entry.
                str_ResID = CurrActNav.SelectSingleNode("RESOURCEID").Value;
                str_ResType = CurrActNav.SelectSingleNode("RESOURCETYPE").Value;
                str_UpActXML.Append("<ACTIVITY MODIFIED='TRUE'>\r\n                                                <ACTIVITYID>" + str_ActID + "</ACTIVITYID>");
                str_DispContXML.Append("<User>");
                // The display entry pairs the stored activity name with the requested user's name;
                // both pass through TrimAndReplaceSpecialChars before being embedded.
                str_DispContXML.Append("<StepTitle>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(TaskActNav.SelectSingleNode("ACTIVITYNAME").Value) + "</StepTitle>");
                str_DispContXML.Append("<Name>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("USERNAME").Value) + "</Name>");
                str_DispContXML.Append("</User>");
                if (CurrActNav.SelectSingleNode("INSTRUCTIONS") != null)
                {
                    str_UpActXML.Append("<INSTRUCTIONS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("INSTRUCTIONS").Value) + "</INSTRUCTIONS>");
                }
                if (CurrActNav.SelectSingleNode("STEPTITLE") != null)
                {
                    str_UpActXML.Append("<ACTIVITYNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("STEPTITLE").Value) + "</ACTIVITYNAME>");
                }
                if (CurrActNav.SelectSingleNode("DURATION") != null)
                {
                    // A requested DURATION needs the stored ACTIVITYINFORMATIONID so the new
                    // duration can be written to that record, and it always triggers timeline
                    // recalculation.
                    str_ActivityDuration = CurrActNav.SelectSingleNode("DURATION").Value;
                    str_ActivityLoginID = TaskActNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                    CalculateTimeline = true;
                }
                // With no previous contributor there is nothing to disassociate. A new RESOURCE is
                // attached under the requested resource ID with USERASSIGNED True, and the new
                // user is linked both as RESOURCE_USER and as ACTIVITY_CONTRIBUTOR.
                str_UpActXML.Append("<ACTIVITY_RESOURCE TYPE='RELATION'>\r\n                                                    <RESOURCE MODIFIED='TRUE'>\r\n                                                        <RESOURCEID>" + SecurityElement.Escape(str_ResID) + "</RESOURCEID>\r\n                                                        <ACTUAL_RESOURCE TYPE='RELATION'>\r\n                                                            <RESOURCE>                                                                \r\n                                                                <RESOURCETYPE>" + SecurityElement.Escape(str_ResType) + "</RESOURCETYPE>\r\n                                                                <USERASSIGNED>True</USERASSIGNED>\r\n                                                                <RESOURCE_USER TYPE='RELATION'>" + SecurityElement.Escape(str_LoginID) + "</RESOURCE_USER>\r\n                                                            </RESOURCE>\r\n                                                        </ACTUAL_RESOURCE>\r\n                                                    </RESOURCE>\r\n                                                </ACTIVITY_RESOURCE>\r\n                                                <ACTIVITY_CONTRIBUTOR TYPE='RELATION'>" + SecurityElement.Escape(str_LoginID) + "</ACTIVITY_CONTRIBUTOR>");
                if (!string.IsNullOrEmpty(str_ActivityDuration) && !string.IsNullOrEmpty(str_ActivityLoginID))
                {
                    // DURATION must parse as a whole number for Convert.ToInt64, otherwise it
                    // throws. The value is stored after ConvertDaysToMinutes, so the request is in
                    // days and the stored value is in minutes.
                    str_UpActXML.AppendFormat("<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n                                                    <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>\r\n                                                    <DURATION>{1}</DURATION>\r\n                                                </ACTIVITYINFORMATION>\r\n                                            </ACTIVITY_INFORMATION>", str_ActivityLoginID, obj_PMHelper.ConvertDaysToMinutes(Convert.ToInt64(str_ActivityDuration)));
                }
                str_UpActXML.Append("</ACTIVITY>");
            }
            else
            {

                //Get the Company ID and its resource ID	
                if (TaskActNav.SelectSingleNode("ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE") != null)
                {
                    // str_ResID is the resource slot that currently holds an actual resource, and
                    // str_TempActivityResID is that inner actual resource. Both stay empty when no
                    // actual resource is attached.
                    str_ResID = TaskActNav.SelectSingleNode("ACTIVITY_RESOURCE/RESOURCE[ACTUAL_RESOURCE/RESOURCE]/RESOURCEID").Value;
                    str_TempActivityResID = TaskActNav.SelectSingleNode("ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE/RESOURCEID").Value;
                }

                //Check User is Different or Not		
                if (CurrActNav.SelectSingleNode("RESOURCEID") != null)
                {
                    // A requested RESOURCEID means a reassignment or removal is wanted; without
                    // it, only field edits are applied in the final else branch.
                    str_ActReID = CurrActNav.SelectSingleNode("RESOURCEID").Value;
                    str_ResType = CurrActNav.SelectSingleNode("RESOURCETYPE").Value;

                    // str_ActivityCompanyID holds the RESOURCETYPE of the slot currently in use,
                    // so it can be compared with the requested type.
                    if (TaskActNav.SelectSingleNode("ACTIVITY_RESOURCE/RESOURCE[ACTUAL_RESOURCE/RESOURCE]/RESOURCETYPE") != null)
                        str_ActivityCompanyID = TaskActNav.SelectSingleNode("ACTIVITY_RESOURCE/RESOURCE[ACTUAL_RESOURCE/RESOURCE]/RESOURCETYPE").Value;

                    //Check Contributor with LoginID				
                    if (!string.IsNullOrEmpty(str_LoginID))
                    {
                        // Contributor will not be notified when an activity is not active.
                        if (str_InCompActivityStatus.ToUpper() == "ACTIVE")
                        {
                            // The value keeps the old login before "$AL$" and the new one after
                            // it. For example, old "u1" and new "u2" give "u1$AL$u2".
                            ht_NotifyContr.Add(str_ActID, str_ContrLoginID + "$AL$" + str_LoginID);
                        }
                        //User is Different Update				
                        str_DispContXML.Append("<User>");
                        str_DispContXML.Append("<StepTitle>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(TaskActNav.SelectSingleNode("ACTIVITYNAME").Value) + "</StepTitle>");
                        str_DispContXML.Append("<Name>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("USERNAME").Value) + "</Name>");
                        str_DispContXML.Append("</User>");

                        str_UpActXML.Append("<ACTIVITY MODIFIED='TRUE'>\r\n                                                <ACTIVITYID>" + str_ActID + "</ACTIVITYID>");
                        if (CurrActNav.SelectSingleNode("INSTRUCTIONS") != null)
                        {
                            str_UpActXML.Append("<INSTRUCTIONS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("INSTRUCTIONS").Value) + "</INSTRUCTIONS>");
                        }
                        if (CurrActNav.SelectSingleNode("STEPTITLE") != null)
                        {
                            str_UpActXML.Append("<ACTIVITYNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("STEPTITLE").Value) + "</ACTIVITYNAME>");
                        }
                        if (CurrActNav.SelectSingleNode("DURATION") != null)
                        {
                            str_ActivityDuration = CurrActNav.SelectSingleNode("DURATION").Value;
                            str_ActivityLoginID = TaskActNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                            CalculateTimeline = true;
                        }
                        // When either resource type is unknown, the code cannot tell whether the
                        // slot changes, so only the contributor relation is swapped in the else
                        // branch.
                        if (!string.IsNullOrEmpty(str_ActivityCompanyID) && !string.IsNullOrEmpty(str_ResType))
                        {
                            //Check whether existing company id and new company id are same or different				
                            if (string.Compare(str_ActivityCompanyID, str_ResType, true) == 0)
                            {
                                str_UpActXML.Append("<ACTIVITY_RESOURCE TYPE='RELATION'>\r\n                                                    <RESOURCE MODIFIED='TRUE'>\r\n                                                        <RESOURCEID>" + SecurityElement.Escape(str_ResID) + "</RESOURCEID>\r\n                                                        <ACTUAL_RESOURCE TYPE='RELATION'>\r\n                                                            <RESOURCE MODIFIED='FALSE'>\r\n                                                                <RESOURCEID>" + SecurityElement.Escape(str_TempActivityResID) + "</RESOURCEID>                                                                            \r\n                                                                <RESOURCE_USER TYPE='RELATION'>" + SecurityElement.Escape(str_LoginID) + "</RESOURCE_USER>\r\n                                                                <RESOURCE_USER TYPE='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(str_ContrLoginID) + "</RESOURCE_USER>\r\n                                                            </RESOURCE>\r\n                                                        </ACTUAL_RESOURCE>\r\n                                                    </RESOURCE>                                                                \r\n                                                </ACTIVITY_RESOURCE>                                                            \r\n                                                <ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(str_ContrLoginID) + "</ACTIVITY_CONTRIBUTOR>\r\n                                                <ACTIVITY_CONTRIBUTOR TYPE='RELATION'>" + SecurityElement.Escape(str_LoginID) + "</ACTIVITY_CONTRIBUTOR>");
                                if (!string.IsNullOrEmpty(str_ActivityDuration) && !string.IsNullOrEmpty(str_ActivityLoginID))
                                {
                                    str_UpActXML.AppendFormat("<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n                                                    <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>\r\n                                                    <DURATION>{1}</DURATION>\r\n                                                </ACTIVITYINFORMATION>\r\n                                            </ACTIVITY_INFORMATION>", str_ActivityLoginID, obj_PMHelper.ConvertDaysToMinutes(Convert.ToInt64(str_ActivityDuration)));
                                }
                                str_UpActXML.Append("</ACTIVITY>");
                            }
                            else
                            {
                                // For a different type, the old user is disassociated from the
                                // current actual resource, and that actual resource is then
                                // disassociated from its slot. The RESOURCE element is left open
                                // here and ACTIVITY_RESOURCE is closed by the next append.
                                str_UpActXML.Append("<ACTIVITY_RESOURCE TYPE='RELATION'>\r\n                                                    <RESOURCE MODIFIED='TRUE'>\r\n                                                        <RESOURCEID>" + str_ResID + "</RESOURCEID>\r\n                                                        <ACTUAL_RESOURCE TYPE='RELATION'>\r\n                                                            <RESOURCE MODIFIED='FALSE'>\r\n                                                            <RESOURCEID>" + str_TempActivityResID + "</RESOURCEID>                                                                            \r\n                                                                <RESOURCE_USER TYPE='RELATION' DISASSOCIATE='TRUE'>" + str_ContrLoginID + "</RESOURCE_USER>                                                                            \r\n                                                            </RESOURCE>\r\n                                                        </ACTUAL_RESOURCE>\r\n                                                        <ACTUAL_RESOURCE TYPE='RELATION' DISASSOCIATE='TRUE'>" + str_TempActivityResID + "</ACTUAL_RESOURCE>\r\n                                                    </RESOURCE> ");
                                // The slot whose RESOURCETYPE equals the requested type must exist
                                // on the stored activity, otherwise Value is read on null. Its
                                // RESOURCEID replaces str_ResID for the new resource block.
                                str_ResID = TaskActNav.SelectSingleNode("ACTIVITY_RESOURCE/RESOURCE[RESOURCETYPE=" + ToXPathLiteral(str_ResType) + "]/RESOURCEID").Value;
                                // A new actual resource of the requested type, carrying the new
                                // user, is attached to that slot, and the contributor relation
                                // moves from the old login to the new one.
                                str_UpActXML.Append("<RESOURCE MODIFIED='TRUE'>\r\n                                                        <RESOURCEID>" + SecurityElement.Escape(str_ResID) + "</RESOURCEID>\r\n                                                        <ACTUAL_RESOURCE TYPE='RELATION'>\r\n                                                            <RESOURCE>                                                                \r\n                                                                <RESOURCETYPE>" + SecurityElement.Escape(str_ResType) + "</RESOURCETYPE>\r\n                                                                <USERASSIGNED>True</USERASSIGNED>\r\n                                                                <RESOURCE_USER TYPE='RELATION'>" + SecurityElement.Escape(str_LoginID) + "</RESOURCE_USER>                                                                            \r\n                                                            </RESOURCE>\r\n                                                        </ACTUAL_RESOURCE>\r\n                                                    </RESOURCE> \r\n                                                </ACTIVITY_RESOURCE>                                                            \r\n                                                <ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(str_ContrLoginID) + "</ACTIVITY_CONTRIBUTOR>\r\n                                                <ACTIVITY_CONTRIBUTOR TYPE='RELATION'>" + SecurityElement.Escape(str_LoginID) + "</ACTIVITY_CONTRIBUTOR>");
                                if (!string.IsNullOrEmpty(str_ActivityDuration) && !string.IsNullOrEmpty(str_ActivityLoginID))
                                {
                                    str_UpActXML.AppendFormat("<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n                                                    <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>\r\n                                                    <DURATION>{1}</DURATION>\r\n                                                </ACTIVITYINFORMATION>\r\n                                            </ACTIVITY_INFORMATION>", str_ActivityLoginID, obj_PMHelper.ConvertDaysToMinutes(Convert.ToInt64(str_ActivityDuration)));
                                }
                                str_UpActXML.Append("</ACTIVITY>");
                            }
                        }
                        else
                        {
                            // No resource change is written on this path; only the contributor
                            // swap and an optional duration update go inside the already opened
                            // ACTIVITY.
                            str_UpActXML.Append("<ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(str_ContrLoginID) + "</ACTIVITY_CONTRIBUTOR>\r\n                                                <ACTIVITY_CONTRIBUTOR TYPE='RELATION'>" + SecurityElement.Escape(str_LoginID) + "</ACTIVITY_CONTRIBUTOR>");
                            if (!string.IsNullOrEmpty(str_ActivityDuration) && !string.IsNullOrEmpty(str_ActivityLoginID))
                            {
                                str_UpActXML.AppendFormat("<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n                                                    <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>\r\n                                                    <DURATION>{1}</DURATION>\r\n                                                </ACTIVITYINFORMATION>\r\n                                            </ACTIVITY_INFORMATION>", str_ActivityLoginID, obj_PMHelper.ConvertDaysToMinutes(Convert.ToInt64(str_ActivityDuration)));
                            }
                            str_UpActXML.Append("</ACTIVITY>");
                        }
                    }
                    else
                    {
                        // No new login but a RESOURCEID was given, so the contributor is being
                        // removed. For discussion tasks no XML is produced; instead ActDeleted is
                        // set and a timeline recalculation is requested.
                        if (str_TaskType.ToUpper() == "DISCUSSION")
                        {
                            ActDeleted = true;
                            CalculateTimeline = true;
                        }
                        else
                        {
                            //User is Different Update					
                            if (str_InCompActivityStatus.ToUpper() == "ACTIVE")
                            {
                                // A removal is recorded with "0" after the separator in place of a
                                // new login, for example "u1$AL$0".
                                ht_NotifyContr.Add(str_ActID, str_ContrLoginID + "$AL$0");
                            }
                            str_UpActXML.Append("<ACTIVITY MODIFIED='TRUE'>\r\n                                                <ACTIVITYID>" + str_ActID + "</ACTIVITYID>");
                            if (CurrActNav.SelectSingleNode("INSTRUCTIONS") != null)
                            {
                                str_UpActXML.Append("<INSTRUCTIONS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("INSTRUCTIONS").Value) + "</INSTRUCTIONS>");
                            }
                            if (CurrActNav.SelectSingleNode("STEPTITLE") != null)
                            {
                                str_UpActXML.Append("<ACTIVITYNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("STEPTITLE").Value) + "</ACTIVITYNAME>");
                            }
                            if (CurrActNav.SelectSingleNode("DURATION") != null)
                            {
                                str_ActivityDuration = CurrActNav.SelectSingleNode("DURATION").Value;
                                str_ActivityLoginID = TaskActNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                                CalculateTimeline = true;
                            }
                            // Removal disassociates the old user from the actual resource, then
                            // that actual resource from its slot, then the contributor relation.
                            // No replacement contributor is linked.
                            str_UpActXML.Append("<ACTIVITY_RESOURCE TYPE='RELATION'>\r\n                                                    <RESOURCE MODIFIED='TRUE'>\r\n                                                        <RESOURCEID>" + str_ResID + "</RESOURCEID>\r\n                                                        <ACTUAL_RESOURCE TYPE='RELATION'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <RESOURCE MODIFIED='TRUE'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <RESOURCEID>" + str_TempActivityResID + "</RESOURCEID>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<RESOURCE_USER TYPE='RELATION' DISASSOCIATE='TRUE'>" + str_ContrLoginID + "</RESOURCE_USER>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</RESOURCE>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t</ACTUAL_RESOURCE>\r\n                                                        <ACTUAL_RESOURCE TYPE='RELATION' DISASSOCIATE='TRUE'>" + str_TempActivityResID + "</ACTUAL_RESOURCE>\r\n                                                    </RESOURCE>\r\n                                                </ACTIVITY_RESOURCE>\r\n                                                <ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>" + str_ContrLoginID + "</ACTIVITY_CONTRIBUTOR>");
                            if (!string.IsNullOrEmpty(str_ActivityDuration) && !string.IsNullOrEmpty(str_ActivityLoginID))
                            {
                                str_UpActXML.AppendFormat("<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n                                                    <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>\r\n                                                    <DURATION>{1}</DURATION>\r\n                                                </ACTIVITYINFORMATION>\r\n                                            </ACTIVITY_INFORMATION>", str_ActivityLoginID, obj_PMHelper.ConvertDaysToMinutes(Convert.ToInt64(str_ActivityDuration)));
                            }
                            str_UpActXML.Append("</ACTIVITY>");
                        }
                    }
                }
                else
                {
                    // An ACTIVITY element is written only when at least one editable field was
                    // sent; otherwise UpdateActXML stays empty.
                    if (CurrActNav.SelectSingleNode("INSTRUCTIONS") != null || CurrActNav.SelectSingleNode("STEPTITLE") != null || CurrActNav.SelectSingleNode("DURATION") != null)
                    {
                        str_UpActXML.Append("<ACTIVITY MODIFIED='TRUE'>\r\n                                                <ACTIVITYID>" + str_ActID + "</ACTIVITYID>");
                        if (CurrActNav.SelectSingleNode("INSTRUCTIONS") != null) str_UpActXML.Append("<INSTRUCTIONS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("INSTRUCTIONS").Value) + "</INSTRUCTIONS>");
                        if (CurrActNav.SelectSingleNode("STEPTITLE") != null)
                        {
                            str_UpActXML.Append("<ACTIVITYNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("STEPTITLE").Value) + "</ACTIVITYNAME>");
                        }
                        if (CurrActNav.SelectSingleNode("DURATION") != null)
                        {
                            str_ActivityDuration = CurrActNav.SelectSingleNode("DURATION").Value;
                            str_ActivityLoginID = TaskActNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                            // Unlike the other branches, the duration block is appended as soon as
                            // DURATION exists, without checking the two values for emptiness
                            // first.
                            str_UpActXML.AppendFormat("<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n                                                    <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>\r\n                                                    <DURATION>{1}</DURATION>\r\n                                                </ACTIVITYINFORMATION>\r\n                                            </ACTIVITY_INFORMATION>", str_ActivityLoginID, obj_PMHelper.ConvertDaysToMinutes(Convert.ToInt64(str_ActivityDuration)));
                            CalculateTimeline = true;
                        }
                        str_UpActXML.Append("</ACTIVITY>");
                    }
                    // The display entry names the stored contributor, formatted from that user's
                    // XML by FormatUserName, because no new contributor was requested.
                    if (TaskActNav.SelectSingleNode("ACTIVITY_CONTRIBUTOR/USER") != null)
                    {
                        str_DispContXML.Append("<User>");
                        str_DispContXML.Append("<StepTitle>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(TaskActNav.SelectSingleNode("ACTIVITYNAME").Value) + "</StepTitle>");
                        str_DispContXML.Append("<Name>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ALCommon.FormatUserName(TaskActNav.SelectSingleNode("ACTIVITY_CONTRIBUTOR/USER").OuterXml, TenantName, CurrentLanguage)) + "</Name>");
                        str_DispContXML.Append("</User>");
                    }
                }
            }

            // Both outputs come from builders that may never have been appended to, in which case
            // the caller receives empty strings rather than null.
            UpdateActXML = str_UpActXML.ToString();
            DisplayContXML = str_DispContXML.ToString();
        }
        #endregion
    }
}
