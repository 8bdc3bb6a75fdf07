/*
 * Rewrites the transition graph of a task's workflow when its route method changes, updates an ad
 * hoc task's instructions and duration, tests whether a user reads a process or brief directly or
 * through a group, and syncs a process's reader users and groups. Each writer builds a
 * WORKFLOWPROCESS change document as an XML string. Changed nodes are marked MODIFIED='TRUE' and
 * relations to drop are marked DISASSOCIATE='TRUE'. The document is then handed to UpdateTask or
 * PMFacadeClass.UpdateProcess to apply. The route and duration methods find activities by their
 * STARTACTIVITY, ENDACTIVITY and SEQUENCENUMBER elements, so every sequence number between the
 * start and end activities must be present. Both reader checks use getGroupHierarchyForUser, whose
 * returned readerIndex is spliced into an XPath query against the group relation.
 */
using System;
using System.IO;
using System.Xml.XPath;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;

using System.Data;
using FluorineFx;
using System.Collections.Generic;

using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.PMFacade;
using Welbeza.Solutions.Facade.InfrastructureFacade;
using Welbeza.Solutions.Facade.NotificationFacade;
using Welbeza.Solutions.Facade.TMSFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        /// <summary>
        /// Switches a task between two shapes. Simultaneous routing enters every middle activity
        /// from the start activity and leads each one to the end activity. Any other route method
        /// chains the middle activities in sequence order. Returns whatever UpdateTask returns for
        /// the built change document.
        /// </summary>
        public string RouteMethodForTaskChanged(string str_TaskID, string str_newRouteMethod)
        {
         
        XPathNodeIterator itr = null;
        string str = null;
        string str1 = null;
        string str2 = null;
        string str3 = null;
        string str4 = null;
        int intSeq = 0;
        int int1 = 0;
        string st1=null;
        string st2=null;
        int int2=0;
        StringBuilder taskDef = null;
        StringBuilder strBTask = new StringBuilder(100);
        string strRetVal = null;
        string workflowID = null;
        
        // GetTaskForRouteChange supplies the navigator that every query below runs against; a
        // missing WORKFLOWINFORMATIONID makes SelectSingleNode return null and .Value throw.
        XPathNavigator TaskNav = GetTaskForRouteChange(str_TaskID);//Get Task for Change
        workflowID = TaskNav.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWINFORMATIONID").Value;
        // Compared in upper case, so 'Simultaneous' or 'simultaneous' take this branch; every
        // other value, including an empty string, gets the sequential chain below, and a null
        // value throws here.
        if (str_newRouteMethod.ToUpper() == "SIMULTANEOUS")
        {

            itr = TaskNav.Select("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True']");
            // str is the start activity, str1 the end activity, str4 the end activity's sequence
            // number (the highest one used below), and st1 the activity at sequence 2, the first
            // one after the start.
            str = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text()='True']/ACTIVITYID").Value;
            str1 = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='True']/ACTIVITYID").Value;
            str4 = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='True']/SEQUENCENUMBER").Value;
            st1 = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='2']/ACTIVITYID").Value;

            // The new ROUTEMETHOD is written exactly as passed, not upper-cased, together with the
            // workflow information ID read above.
            strBTask.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                <WORKFLOWPROCESSID>" + str_TaskID + @"</WORKFLOWPROCESSID>
                                 <WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION MODIFIED='TRUE'><WORKFLOWINFORMATIONID>" + workflowID + @"</WORKFLOWINFORMATIONID>
                                    <ROUTEMETHOD>" + str_newRouteMethod + @"</ROUTEMETHOD></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION>");
            // With an end sequence of 2 or less there are no middle activities to rewire, so only
            // the route method is sent; a non-numeric SEQUENCENUMBER makes Convert.ToInt32 throw.
            if (Convert.ToInt32(str4) > 2)
            {
                intSeq = Convert.ToInt32(str4) - 1;
                taskDef = new StringBuilder();
                taskDef.AppendFormat("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='{0}']/ACTIVITYID", intSeq);
                // st2 is the last activity before the end; with an end sequence of 5 this looks up
                // SEQUENCENUMBER 4.
                st2 = TaskNav.SelectSingleNode(taskDef.ToString()).Value;
                taskDef.Remove(0, taskDef.Length);

                // Selects every transition except start→first-middle and last-middle→end. Those
                // two edges belong to both route shapes, so they are kept, and everything else is
                // listed for disassociation below.
                taskDef.AppendFormat("PROCESS_TRANSITION/TRANSITION[not(((FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = '{0}') and (TOACTIVITY/ACTIVITY/ACTIVITYID/text() = '{1}')) or ((FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = '{2}') and (TOACTIVITY/ACTIVITY/ACTIVITYID/text() = '{3}')))]", str, st1, st2, str1);
                itr = TaskNav.Select(taskDef.ToString());
                if (itr.Count > 0)
                {
                    while (itr.MoveNext())
                    {
                        // Each dropped transition is referenced by its TRANSITIONID in its own
                        // DISASSOCIATE relation element, written before the element that adds the
                        // new transitions.
                        str2 = itr.Current.SelectSingleNode("TRANSITIONID").Value;
                        strBTask.Append("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + str2 + "</PROCESS_TRANSITION>");
                    }
                }
                int2 = Convert.ToInt32(str4);
                strBTask.AppendFormat("<PROCESS_TRANSITION TYPE='RELATION'>");
                // Rebuilds the fan-out for middle sequences 2 to n-1. With n = 5 the loop adds
                // 2→end (i = 2), start→3 and 3→end (i = 3), and start→4 (i = 4). Together with the
                // kept start→2 and 4→end, each of 2, 3 and 4 then runs from the start to the end.
                for (int i = 2; i <= int2 - 1; i++)
                {
                    taskDef.Remove(0, taskDef.Length);
                    taskDef.Append("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER/text() = '" + i.ToString() + "']/ACTIVITYID");
                    // Each sequence number in the range must exist, or .Value on the null result
                    // throws.
                    str3 = TaskNav.SelectSingleNode(taskDef.ToString()).Value;

                    // The first middle activity already keeps its edge from the start, so only its
                    // edge to the end is added.
                    if (i == 2)
                    {
                        strBTask.Append(@"<TRANSITION>
                                                <FROMACTIVITY TYPE='RELATION'>" + str3 + "</FROMACTIVITY><TOACTIVITY TYPE='RELATION'>" + str1 + "</TOACTIVITY></TRANSITION>");
                    }
                    else if (i == (int2 - 1))
                    {
                        // The last middle activity already keeps its edge to the end, so only its
                        // edge from the start is added.
                        strBTask.Append(@"<TRANSITION>
                                                <FROMACTIVITY TYPE='RELATION'>" + str + "</FROMACTIVITY><TOACTIVITY TYPE='RELATION'>" + str3 + "</TOACTIVITY></TRANSITION>");

                    }
                    else
                    {
                        // An activity strictly between the first and last middle ones has neither
                        // kept edge and needs both.
                        strBTask.Append(@"<TRANSITION>
                                                <FROMACTIVITY TYPE='RELATION'>" + str + "</FROMACTIVITY><TOACTIVITY TYPE='RELATION'>" + str3 + "</TOACTIVITY></TRANSITION>\r\n                                            <TRANSITION>\r\n                                                <FROMACTIVITY TYPE='RELATION'>" + str3 + "</FROMACTIVITY><TOACTIVITY TYPE='RELATION'>" + str1 + "</TOACTIVITY></TRANSITION>");
                    }
                }
                strBTask.Append("</PROCESS_TRANSITION>");
            }
            strBTask.Append("</WORKFLOWPROCESS>");
            strRetVal = strBTask.ToString();
            // The document is passed by ref, and strRetVal is then replaced by UpdateTask's return
            // value, which is what the method returns.
            strRetVal = UpdateTask(str_TaskID, true, MWB_TimeLineEvents.Approve, false, ref strRetVal);
        }
        else
        {
            // Same lookups as the simultaneous branch; st1 is read after the header is built,
            // which does not change the result.
            str = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text()='True']/ACTIVITYID").Value;
            str1 = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='True']/ACTIVITYID").Value;
            str4 = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='True']/SEQUENCENUMBER").Value;

            strBTask.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                <WORKFLOWPROCESSID>" + str_TaskID + @"</WORKFLOWPROCESSID>
                                 <WORKFLOWPROCESS_WORKFLOWINFORMATION TYPE='RELATION'><WORKFLOWINFORMATION MODIFIED='TRUE'><WORKFLOWINFORMATIONID>" + workflowID + @"</WORKFLOWINFORMATIONID>
                                    <ROUTEMETHOD>" + str_newRouteMethod + @"</ROUTEMETHOD></WORKFLOWINFORMATION></WORKFLOWPROCESS_WORKFLOWINFORMATION>");
            st1=TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='2']/ACTIVITYID").Value; 
            if (Convert.ToInt32(str4) > 2)
            {
                intSeq = Convert.ToInt32(str4) - 1;
                taskDef = new StringBuilder();
                taskDef.AppendFormat("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='{0}']/ACTIVITYID", intSeq);
                st2 = TaskNav.SelectSingleNode(taskDef.ToString()).Value;
                taskDef.Remove(0, taskDef.Length);
                // Same filter as above: start→first-middle and last-middle→end stay, and every
                // other transition is disassociated.
                taskDef.AppendFormat("PROCESS_TRANSITION/TRANSITION[not(((FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = '{0}') and (TOACTIVITY/ACTIVITY/ACTIVITYID/text() = '{1}')) or ((FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = '{2}') and (TOACTIVITY/ACTIVITY/ACTIVITYID/text() = '{3}')))]", str, st1, st2, str1);
                itr = TaskNav.Select(taskDef.ToString());
                if (itr.Count > 0)
                {
                    while (itr.MoveNext())
                    {
                        str2 = itr.Current.SelectSingleNode("TRANSITIONID").Value;
                        strBTask.Append("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + str2 + "</PROCESS_TRANSITION>");
                    }
                }
                int2 = Convert.ToInt32(str4);
                strBTask.Append("<PROCESS_TRANSITION TYPE='RELATION'>");
                // Links each middle activity to the next for i from 2 to n-2. With n = 5 it adds
                // 2→3 and 3→4, which together with the kept edges gives start→2→3→4→end. With n =
                // 3 the loop does not run and start→2→end remains.
                for (int i = 2; i < int2 - 1; i++)
                {
                    // int1 is the next sequence number, whose activity becomes the target of this
                    // transition.
                    int1 = i + 1;
                    taskDef.Remove(0, taskDef.Length);
                    taskDef.Append("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER/text() = '" + i.ToString() + "']/ACTIVITYID");
                    strBTask.Append(@"<TRANSITION>
                                            <FROMACTIVITY TYPE='RELATION'>" + TaskNav.SelectSingleNode(taskDef.ToString()).Value + "</FROMACTIVITY>");
                    taskDef.Remove(0, taskDef.Length);
                    taskDef.Append("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER/text() = '" + int1.ToString() + "']/ACTIVITYID");
                    strBTask.Append("<TOACTIVITY TYPE='RELATION'>" + TaskNav.SelectSingleNode(taskDef.ToString()).Value + "</TOACTIVITY></TRANSITION>");
                }
                strBTask.Append("</PROCESS_TRANSITION>");
            }
            strBTask.Append("</WORKFLOWPROCESS>");
            strRetVal = strBTask.ToString();
            strRetVal = UpdateTask(str_TaskID, true, MWB_TimeLineEvents.Approve, false, ref strRetVal);
        } 
            return strRetVal;
        }

        #region Duration

        /// <summary>
        /// Method to update the instructions and duration for ad hoc tasks.
        /// If the duration is changed then the timeline will be recalculated.
        /// </summary>
        /// <param name="TaskNav">XPathNavigator containing the Task Details.</param>
        /// <param name="str_Duration">Duration for the Task.</param>
        /// <param name="str_Instructions">Instructions to be updated to the task.</param>
        /// <param name="TimelineCalculated">Out parameter identifying if Timeline got recalculated for the task.</param>
        /// <returns>string value.</returns>
        public string UpdateDiscussionTaskDuration_Instructions(XPathNavigator TaskNav, string str_Duration, string str_Instructions, out bool TimelineCalculated)
        {
            StringBuilder sbXML = new StringBuilder(100);
            XPathNodeIterator Nav_MainTask = null;
            string strRetVal = null;
            string str_MainTaskDuration = null;

            TimelineCalculated = false;
            PMFacadeClass pmFacade = new PMFacadeClass(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
            // The incoming duration is in days and must parse as Int64, or Convert throws. It is
            // replaced by the string form of ConvertDaysToMinutes' result, and that string is what
            // is compared and written below.
            str_Duration = pmFacade.ConvertDaysToMinutes(Convert.ToInt64(str_Duration)).ToString();

            // Middle activities are those flagged neither as start nor as end; these are the ones
            // whose durations get rewritten.
            Nav_MainTask = TaskNav.Select("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True']");
            // Only the first middle activity's DURATION is read, and it stands for all of them in
            // the change check; a task with no middle activity makes .Value throw here.
            str_MainTaskDuration = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True']/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;

            // The instructions are always written, after ALSpecialCharHandling trims them and
            // handles special characters, whether or not the duration changed.
            sbXML.Append(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                <WORKFLOWPROCESSID>" + TaskNav.SelectSingleNode("WORKFLOWPROCESSID").Value + @"</WORKFLOWPROCESSID>
                                <DESCRIPTION>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_Instructions) + "</DESCRIPTION>");

            // A plain string comparison, so any textual difference from the stored value counts as
            // a change and sets TimelineCalculated.
            if (str_MainTaskDuration != str_Duration)
            {
                TimelineCalculated = true;

                sbXML.Append("<PROCESS_ACTIVITY TYPE='RELATION'>");
                // Writes the new duration onto every middle activity, each addressed by its
                // ACTIVITYID and ACTIVITYINFORMATIONID.
                while (Nav_MainTask.MoveNext())
                {
                    sbXML.Append("<ACTIVITY MODIFIED='TRUE'>");
                    sbXML.AppendFormat(@"<ACTIVITYID>{0}</ACTIVITYID>
                                                            <ACTIVITY_INFORMATION TYPE='RELATION'>
                                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                                    <ACTIVITYINFORMATIONID>{1}</ACTIVITYINFORMATIONID>
                                                                    <DURATION>{2}</DURATION>
                                                                </ACTIVITYINFORMATION>
                                                           </ACTIVITY_INFORMATION>", Nav_MainTask.Current.SelectSingleNode("ACTIVITYID").Value, Nav_MainTask.Current.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value, str_Duration);
                    sbXML.Append("</ACTIVITY>");
                }
                sbXML.Append("</PROCESS_ACTIVITY>");
            }

            sbXML.Append("</WORKFLOWPROCESS>");

            strRetVal = sbXML.ToString();

            // TimelineCalculated is passed on to UpdateTask, so an edit that touches only the
            // instructions goes through with false.
            strRetVal = UpdateTask(TaskNav.SelectSingleNode("WORKFLOWPROCESSID").Value, TimelineCalculated, MWB_TimeLineEvents.Approve, false, ref strRetVal);

            return strRetVal;
        }
        #endregion
        #region Readers Extenstion
        /// <summary>
        /// Returns true when the user appears as a USER under any READERS element at any depth
        /// below the process, or when the user's group predicate matches a GROUP under any
        /// PROCESSREADER_GROUPS element; otherwise returns false.
        /// </summary>
        public bool isUserFromProcessReadersUserGroup(string str_UserID, XPathNavigator xpathNav_Process)
        {
            string readerIndex = null;
            XPathNodeIterator nodeList = null;
            XPathNodeIterator nodeList1 = null;
            string str_GroupXML = null;
            try
            {
                nodeList = xpathNav_Process.Select("descendant::READERS");
                if (nodeList.Count > 0)
                {
                    foreach (XPathNavigator xpathNav in nodeList)
                    {
                        // ToXPathLiteral turns the user ID into an XPath literal so it can sit
                        // inside the predicate; a direct match returns at once, before any group
                        // lookup.
                        if (xpathNav.Select("USER[USERID=" + ToXPathLiteral(str_UserID) + "]").Count > 0)
                            return true;
                    }
                }

                nodeList1 = xpathNav_Process.Select("descendant::PROCESSREADER_GROUPS");
                if (nodeList1.Count > 0)
                {
                    // The group lookup runs only when the process has a group relation. An empty
                    // returned string with a non-empty readerIndex is the usable case, and
                    // readerIndex is then spliced unchanged into GROUP[...] as a predicate.
                    str_GroupXML = getGroupHierarchyForUser(str_UserID, false, out readerIndex);
                    if (string.IsNullOrEmpty(str_GroupXML) && !string.IsNullOrEmpty(readerIndex))
                    {
                        foreach (XPathNavigator xpathNav in nodeList1)
                        {
                            if (xpathNav.Select("GROUP[" + readerIndex + "]").Count > 0)
                                return true;
                        }
                    }
                    else if (!string.IsNullOrEmpty(str_GroupXML))
                    {
                        // A non-empty return from getGroupHierarchyForUser is passed to
                        // DumpErrorInfo and the check falls through to false; an empty return with
                        // an empty readerIndex also ends in false.
                        ulong val = ALSolutionCommon.DumpErrorInfo("MktgWorkBenchFacadeClass_Ext2.cs", "isUserFromProcessReadersUserGroup", str_GroupXML);
                    }
                }

                return false;
            }
            catch (Exception ex)
            { throw ex; }

        }

        /// <summary>
        /// Same two-step check as the process version, except that only the first BRIEF_READERS and
        /// the first BRIEF_READER_GROUPS found anywhere in the document by '//' are examined.
        /// </summary>
        public bool isUserFromBriefReadersUserGroup(string str_UserID, XPathNavigator xpNav_Brief)
        {
            string readerIndex = null;
            XPathNavigator nodeList = null;
            XPathNavigator nodeList1 = null;
            string str_GroupXML = null;
            try
            {
                // SelectSingleNode returns null when the brief has no reader list, and that skips
                // the direct user check.
                nodeList = xpNav_Brief.SelectSingleNode("//BRIEF_READERS");
                if (nodeList != null)
                {
                    if (nodeList.Select("USER[USERID=" + ToXPathLiteral(str_UserID) + "]").Count > 0)
                        return true;
                }

                // The group predicate is tested against this one group list only; other
                // BRIEF_READER_GROUPS elements are not looked at.
                nodeList1 = xpNav_Brief.SelectSingleNode("//BRIEF_READER_GROUPS");
                if (nodeList1 != null)
                {
                    str_GroupXML = getGroupHierarchyForUser(str_UserID, false, out readerIndex);
                    if (string.IsNullOrEmpty(str_GroupXML) && !string.IsNullOrEmpty(readerIndex))
                    {
                        
                            if (nodeList1.Select("GROUP[" + readerIndex + "]").Count > 0)
                                return true;
                        
                    }
                    else if (!string.IsNullOrEmpty(str_GroupXML))
                    {
                        // As in the process check, a non-empty group result is passed to
                        // DumpErrorInfo and the method returns false.
                        ulong val = ALSolutionCommon.DumpErrorInfo("MktgWorkBenchFacadeClass_Ext2.cs", "isUserFromBriefReadersUserGroup", str_GroupXML);
                    }
                }
                return false;
            }
            catch (Exception ex)
            { throw ex; }

        }

        #endregion

        /// <summary>
        /// Sends reader user or group changes for a process to UpdateProcess, then either stamps
        /// project notifications or re-reads the process's readers. Returns the result of
        /// UpdateProcess or of the later call, and null when nothing was sent. xml_ProcessXML stays
        /// null unless the notification or search path fills it.
        /// </summary>
        public string UpdateReaders(string str_ProcessID, string str_ProcessDefID, string str_ReaderUserGroupFilePath, string str_UserGroupIDs, string xml_ListSourceXML, bool bool_SendNotification, string str_UserGroupSelectedFor, string str_UserOrGroupSelected, out string xml_ProcessXML)
        {
            string strRet = null;
            string strInput = null;
            string tmpID = null;
            StringBuilder sbInput = null;
            StringBuilder sbSearchinput = null;
            XPathDocument xpathDocReaders = null;
            XPathDocument xpathDocUserGroupList = null;
            XPathNodeIterator xpnodeListNew = null;
            PMFacadeClass pmFacade = null;

            bool bCheckInputToCreateRequest = false;
            bool bUserInput = false;
            try
            {


                sbInput = new StringBuilder(100);
                xml_ProcessXML = null;
                // When the selection file exists, the change set is the difference between the
                // rows in xml_ListSourceXML and the file's selected list, and str_UserGroupIDs is
                // ignored. Otherwise only str_UserGroupIDs is used and xml_ListSourceXML is never
                // parsed.
                if (System.IO.File.Exists(str_ReaderUserGroupFilePath))
                {
                    xpathDocUserGroupList = new XPathDocument(new StringReader(xml_ListSourceXML));
                    xpathDocReaders = new XPathDocument(str_ReaderUserGroupFilePath);
                    sbInput.Append("<WORKFLOWPROCESS>\r\n                                                            <WORKFLOWPROCESSID>" + SecurityElement.Escape(str_ProcessID) + "</WORKFLOWPROCESSID>");

                    //Working at Insertion
                    xpnodeListNew = xpathDocUserGroupList.CreateNavigator().Select("List/Data/Group/Row[Column[@Name='USERGROUPTYPE' and text()=" + ToXPathLiteral(str_UserOrGroupSelected) + "]]");
                    // Rows are matched on USERGROUPTYPE equal to str_UserOrGroupSelected exactly
                    // as passed, while the branch below compares it upper-cased, so a value cased
                    // differently from the list's rows selects none of them.
                    if (xpnodeListNew.Count > 0)
                    {
                        while (xpnodeListNew.MoveNext())
                        {
                            tmpID = xpnodeListNew.Current.SelectSingleNode("Column[@Name='USERGROUPID']").Value;
                            if (str_UserOrGroupSelected.ToUpper() == "GROUP")
                            {
                                // List IDs carry a '_G' suffix that is stripped before comparing,
                                // so '42_G' becomes '42'; Replace removes every '_G' in the ID,
                                // not only a trailing one.
                                tmpID = tmpID.Replace("_G", "");
                                // A group in the list but not in the file's SelectedGroupsList is
                                // emitted with DISASSOCIATE='TRUE' and sets
                                // bCheckInputToCreateRequest.
                                if (xpathDocReaders.CreateNavigator().SelectSingleNode("GroupSelectionXML/SelectedGroupsList/GROUP[GROUPID=" + ToXPathLiteral(tmpID) + "]") == null)
                                {
                                    sbInput.Append("<PROCESSREADER_GROUPS TYPE='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(tmpID) + "</PROCESSREADER_GROUPS>");
                                    bCheckInputToCreateRequest = true;

                                }
                            }
                            else
                            {
                                tmpID = xpnodeListNew.Current.SelectSingleNode("Column[@Name='USERGROUPID']").Value;
                                tmpID = tmpID.Replace("_U", "");
                                // Users follow the same rule with the '_U' suffix and the file's
                                // SelectedUsersList.
                                if (xpathDocReaders.CreateNavigator().SelectSingleNode("UserSelectionXML/SelectedUsersList/USER[USERID=" + ToXPathLiteral(tmpID) + "]") == null)
                                {
                                    sbInput.Append("<READERS TYPE='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(tmpID) + "</READERS>");
                                    bCheckInputToCreateRequest = true;
                                }
                            }
                        }
                    }

                    //For Deletion
                    xpnodeListNew = null;
                    // The reverse pass emits entries that are in the file's selected list but have
                    // no matching list row. These go out as plain relations without DISASSOCIATE
                    // and set bUserInput. Only the list type named by str_UserOrGroupSelected is
                    // examined.
                    if (str_UserOrGroupSelected.ToUpper() == "GROUP")
                    {
                        xpnodeListNew = xpathDocReaders.CreateNavigator().Select("GroupSelectionXML/SelectedGroupsList/GROUP");
                        if (xpnodeListNew.Count > 0)
                        {
                            while (xpnodeListNew.MoveNext())
                            {
                                // A list row matches when its USERGROUPID equals the GROUPID or
                                // starts with GROUPID + '_G'. For GROUPID '42', both '42' and
                                // '42_G' match. Only rows typed exactly 'Group' are searched.
                                if (xpathDocUserGroupList.CreateNavigator().SelectSingleNode("List/Data/Group/Row[Column[@Name='USERGROUPTYPE' and text()='Group']]/Column[@Name='USERGROUPID' and (text()=" + ToXPathLiteral(xpnodeListNew.Current.SelectSingleNode("GROUPID").Value) + " or starts-with(text()," + ToXPathLiteral(xpnodeListNew.Current.SelectSingleNode("GROUPID").Value + "_G") + "))]") == null)
                                {
                                    sbInput.Append("<PROCESSREADER_GROUPS TYPE='RELATION'>" + SecurityElement.Escape(xpnodeListNew.Current.SelectSingleNode("GROUPID").Value) + "</PROCESSREADER_GROUPS>");
                                    bUserInput = true;

                                }
                            }
                        }
                    }
                    else
                    {
                        xpnodeListNew = xpathDocReaders.CreateNavigator().Select("UserSelectionXML/SelectedUsersList/USER");
                        // No Count check is needed here; MoveNext returns false at once on an
                        // empty selection.
                        while (xpnodeListNew.MoveNext())
                        {
                            // The user pass uses the same match with USERID, the '_U' suffix and
                            // rows typed exactly 'User'.
                            if (xpathDocUserGroupList.CreateNavigator().SelectSingleNode("List/Data/Group/Row[Column[@Name='USERGROUPTYPE' and text()='User']]/Column[@Name='USERGROUPID' and (text()=" + ToXPathLiteral(xpnodeListNew.Current.SelectSingleNode("USERID").Value) + " or starts-with(text()," + ToXPathLiteral(xpnodeListNew.Current.SelectSingleNode("USERID").Value + "_U") + "))]") == null)
                            {
                                sbInput.Append("<READERS TYPE='RELATION'>" + SecurityElement.Escape(xpnodeListNew.Current.SelectSingleNode("USERID").Value) + "</READERS>");
                                bUserInput = true;
                            }
                        }
                    }
                    // The document is closed even when no relation was added; in that case the
                    // flags below stay false and nothing is sent.
                    sbInput.Append("</WORKFLOWPROCESS>");
                }
                else if (!string.IsNullOrEmpty(str_UserGroupIDs))
                {
                    // Fallback path: comma-separated IDs with empty entries dropped, so
                    // '7_U,,12_G' gives '7_U' and '12_G'. Every ID here is emitted for
                    // disassociation.
                    string[] IDs = str_UserGroupIDs.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (IDs.Length > 0)
                    {
                        sbInput.Append("<WORKFLOWPROCESS>\r\n                                                            <WORKFLOWPROCESSID>" + SecurityElement.Escape(str_ProcessID) + "</WORKFLOWPROCESSID>");
                        foreach (string id in IDs)
                        {
                            // '_U' is tested first, so an ID containing both suffixes is treated
                            // as a user; IDs with neither suffix are skipped and set no flag.
                            if (id.Contains("_U"))
                            {
                                tmpID = id.Replace("_U", "");
                                sbInput.Append("<READERS TYPE='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(tmpID) + "</READERS>");
                                // On this path a user sets bCheckInputToCreateRequest and a group
                                // sets bUserInput; StampNotificationForProjectReaders receives
                                // both flags.
                                bCheckInputToCreateRequest = true;
                            }
                            else if (id.Contains("_G"))
                            {
                                tmpID = id.Replace("_G", "");
                                sbInput.Append("<PROCESSREADER_GROUPS TYPE='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(tmpID) + "</PROCESSREADER_GROUPS>");
                                bUserInput = true;
                            }
                        }
                        sbInput.Append("</WORKFLOWPROCESS>");
                    }
                }

                // Nothing is sent when no relation element was emitted, so an unchanged selection
                // returns null without calling UpdateProcess.
                if (bCheckInputToCreateRequest || bUserInput)
                {
                    strInput = sbInput.ToString();
                    pmFacade = new PMFacadeClass(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                    strRet = pmFacade.UpdateProcess(false, false, ref strInput);

                    // An empty string from UpdateProcess is the gate for both follow-up paths. A
                    // non-empty one with notifications on is returned as is and leaves
                    // xml_ProcessXML null.
                    if (string.IsNullOrEmpty(strRet) && bool_SendNotification)
                    {
                        // Notifications are stamped only when the target is 'PROJECT' in any case.
                        // strInput is passed by ref, so xml_ProcessXML gets the document as it
                        // stands after that call; for any other target it gets the document that
                        // was sent.
                        if (!string.IsNullOrEmpty(str_UserGroupSelectedFor) && str_UserGroupSelectedFor.ToUpper() == "PROJECT")
                            strRet = StampNotificationForProjectReaders(ref strInput, str_ProcessID, str_ProcessDefID, str_UserOrGroupSelected.ToUpper(), str_UserGroupSelectedFor, bCheckInputToCreateRequest, bUserInput);
                        xml_ProcessXML = strInput;
                    }
                    else if (!bool_SendNotification)
                    {

                        // Without notifications, the process is searched by WORKFLOWPROCESSID to
                        // return its reader users' name, login, e-mail and status fields, and its
                        // reader groups whose ISDELETED is 0.
                        sbSearchinput = new StringBuilder(200);
                        sbSearchinput.Append(@"<SEARCH>
				                            <SESSIONINFO SessionID='" + base.SessionID + @"' UserID='" + base.UserID + @"' TenantName='" + base.TenantName + @"' Language='" + base.CurrentLanguage + @"'/>
				                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
				                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <SEARCHALLFACETS>False</SEARCHALLFACETS>
				                            <TARGETENTITY>
				                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
					                            <FILTER>
						                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
						                            <OPERATOR>EQUALTO</OPERATOR>
						                            <EXPRESSIONVALUE>" + SecurityElement.Escape(str_ProcessID) + @"</EXPRESSIONVALUE>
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

                        SearchConfiguration searchConfiguration = new SearchConfiguration(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                        // GetHierarchialData fills xml_ProcessXML by ref. When it returns empty,
                        // the WORKFLOWPROCESSCOLLECTION wrapper tags are removed so the caller
                        // receives the WORKFLOWPROCESS content without the collection element.
                        strRet = searchConfiguration.GetHierarchialData(sbSearchinput.ToString(), ref xml_ProcessXML);
                        if (string.IsNullOrEmpty(strRet))
                        {
                            xml_ProcessXML = xml_ProcessXML.Replace("<WORKFLOWPROCESSCOLLECTION>", string.Empty);
                            xml_ProcessXML = xml_ProcessXML.Replace("</WORKFLOWPROCESSCOLLECTION>", string.Empty);
                        }
                    }
                }
                // Returns null when nothing was sent. Otherwise it returns UpdateProcess's result,
                // replaced by the result of the notification or search call when that call ran.
                return strRet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
