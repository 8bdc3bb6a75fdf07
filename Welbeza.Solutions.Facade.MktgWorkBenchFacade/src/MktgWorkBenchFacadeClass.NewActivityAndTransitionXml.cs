/*
 * Builds XML fragments that change a workflow task's steps: an ACTIVITY element for a newly added
 * step, and PROCESS_TRANSITION elements that either add links between activities or detach
 * existing ones by transition id with DISASSOCIATE='TRUE'. Every builder reads the task's current
 * XML through XPathNavigators (PROCESS_ACTIVITY, PROCESS_TRANSITION, PROCESS_INFORMATION) and
 * returns plain strings for the caller to put together. GetNewActivityXML is meant to be called
 * once per new step, with a sequence counter and a notification table passed by ref and shared
 * across the calls. The transition builders then wire the new activity ids between the task's
 * start and end activities, as parallel branches for SIMULTANEOUS routing or as one chain
 * otherwise. A separate helper builds an email link URL that carries an encrypted project
 * parameter.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Xml.XPath;

using Welbeza;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.PMFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        /// <summary>
        /// Returns one ACTIVITY element for the step at CurrActNav inside the task at TaskNav. It
        /// also writes a small User/Name fragment for showing the contributor, advances
        /// ActivitySequenceNo by one, and may add an entry to ht_NotifyContr. Every .Value read on
        /// an XPath result throws NullReferenceException when the node is absent. So TaskNav must
        /// hold STATUS, STARTDATE with all six date parts, and the PROCESS_INFORMATION ids, and
        /// CurrActNav must hold ACTIVITYID, USERID and USERNAME.
        /// </summary>
        private string GetNewActivityXML(XPathNavigator CurrActNav, XPathNavigator TaskNav, string TaskType, string TaskDuration, ref int ActivitySequenceNo, ref Hashtable ht_NotifyContr, out string DisplayContributorXML)
        {
            StringBuilder StrBldr_ActivityAdd = null;
            string StrPrjStatus = null;
            string StrTaskRouteMethod = null;
            XPathNavigator XPNav_TaskStartDt = null;
            string StrActivityIns = null;
            PMFacadeClass objPMFacadeClass = null;

            // Default planned duration, kept only when no duration is found for a non-discussion
            // step. The literal is written as given and no unit conversion is applied to it.
            string StrActPlndEffort = "960";

            // Used only for ConvertDaysToMinutes when the duration is computed further down.
            objPMFacadeClass = new PMFacadeClass(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);

            // Compared case-insensitively below. Any value other than ACTIVE gives the step status
            // New.
            StrPrjStatus = TaskNav.SelectSingleNode("STATUS").Value;
            XPNav_TaskStartDt = TaskNav.SelectSingleNode("STARTDATE");

            StrBldr_ActivityAdd = new StringBuilder(100);
            // The activity id is inserted as it stands. Only the name, instructions and user name
            // further down go through a special-character routine.
            StrBldr_ActivityAdd.Append(@"<ACTIVITY>
                                    <ACTIVITYID>" + CurrActNav.SelectSingleNode("ACTIVITYID").Value + @"</ACTIVITYID><ACTIVITYTYPE>Implementation</ACTIVITYTYPE>
                                        <IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE>");


            //Display the Start date according to project status
            if (StrPrjStatus.ToUpper() == "ACTIVE")
            {
                // Route tasks take their status from the route method. Every other task type in an
                // active project starts Active straight away.
                if (TaskType.ToUpper() == "ROUTE" || TaskType.ToUpper() == "MULTI-FILEROUTE")
                {
                    // ROUTEMETHOD must exist for route tasks, or the ToUpper call below throws.
                    StrTaskRouteMethod = TaskNav.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD").Value;

                    // In a sequential route the new step waits its turn, so it is added as New and
                    // no contributor is notified yet. A route method that is neither SEQUENTIAL
                    // nor SIMULTANEOUS appends no STARTDATE or STATUS at all.
                    if (StrTaskRouteMethod.ToUpper() == "SEQUENTIAL")
                    {
                        StrBldr_ActivityAdd.Append(@"<STARTDATE>
                                               <DAY>" + XPNav_TaskStartDt.SelectSingleNode("DAY").Value + "</DAY><MONTH>" + XPNav_TaskStartDt.SelectSingleNode("MONTH").Value + "</MONTH><YEAR>" + XPNav_TaskStartDt.SelectSingleNode("YEAR").Value + "</YEAR><HOUR>" + XPNav_TaskStartDt.SelectSingleNode("HOUR").Value + "</HOUR><MINUTE>" + XPNav_TaskStartDt.SelectSingleNode("MINUTE").Value + "</MINUTE><SECOND>" + XPNav_TaskStartDt.SelectSingleNode("SECOND").Value + "</SECOND></STARTDATE>\r\n                                                <STATUS>New</STATUS>");
                    }
                    else if (StrTaskRouteMethod.ToUpper() == "SIMULTANEOUS")
                    {
                        // In a simultaneous route every step runs at once, so the step is Active
                        // and its user is queued for notification.
                        StrBldr_ActivityAdd.Append(@"<STARTDATE>
                                               <DAY>" + XPNav_TaskStartDt.SelectSingleNode("DAY").Value + "</DAY><MONTH>" + XPNav_TaskStartDt.SelectSingleNode("MONTH").Value + "</MONTH><YEAR>" + XPNav_TaskStartDt.SelectSingleNode("YEAR").Value + "</YEAR><HOUR>" + XPNav_TaskStartDt.SelectSingleNode("HOUR").Value + "</HOUR><MINUTE>" + XPNav_TaskStartDt.SelectSingleNode("MINUTE").Value + "</MINUTE><SECOND>" + XPNav_TaskStartDt.SelectSingleNode("SECOND").Value + "</SECOND></STARTDATE>\r\n                                                <STATUS>Active</STATUS>");
                        //Added to Notification Contributor Hashtable
                        ht_NotifyContr.Add(CurrActNav.SelectSingleNode("ACTIVITYID").Value, "0$AL$" + CurrActNav.SelectSingleNode("USERID").Value);
                    }
                }
                else
                {
                    // Non-route tasks in an active project behave like the simultaneous case:
                    // Active status plus a notification entry.
                    StrBldr_ActivityAdd.Append(@"<STARTDATE>
                                               <DAY>" + XPNav_TaskStartDt.SelectSingleNode("DAY").Value + "</DAY><MONTH>" + XPNav_TaskStartDt.SelectSingleNode("MONTH").Value + "</MONTH><YEAR>" + XPNav_TaskStartDt.SelectSingleNode("YEAR").Value + "</YEAR><HOUR>" + XPNav_TaskStartDt.SelectSingleNode("HOUR").Value + "</HOUR><MINUTE>" + XPNav_TaskStartDt.SelectSingleNode("MINUTE").Value + "</MINUTE><SECOND>" + XPNav_TaskStartDt.SelectSingleNode("SECOND").Value + "</SECOND></STARTDATE>\r\n                                                <STATUS>Active</STATUS>");
                    //Added to Notification Contributor Hashtable
                    ht_NotifyContr.Add(CurrActNav.SelectSingleNode("ACTIVITYID").Value, "0$AL$" + CurrActNav.SelectSingleNode("USERID").Value);
                }
            }
            else
            {
                // Inactive project: the date is still copied, but the step stays New and nobody is
                // notified.
                StrBldr_ActivityAdd.Append(@"<STARTDATE>
                                             <DAY>" + XPNav_TaskStartDt.SelectSingleNode("DAY").Value + "</DAY><MONTH>" + XPNav_TaskStartDt.SelectSingleNode("MONTH").Value + "</MONTH><YEAR>" + XPNav_TaskStartDt.SelectSingleNode("YEAR").Value + "</YEAR><HOUR>" + XPNav_TaskStartDt.SelectSingleNode("HOUR").Value + "</HOUR><MINUTE>" + XPNav_TaskStartDt.SelectSingleNode("MINUTE").Value + "</MINUTE><SECOND>" + XPNav_TaskStartDt.SelectSingleNode("SECOND").Value + "</SECOND></STARTDATE>\r\n                                                <STATUS>New</STATUS>");
            }

            // A step title takes priority over any name derived from the user.
            if (CurrActNav.SelectSingleNode("STEPTITLE") != null)
            {
                StrBldr_ActivityAdd.Append(@"<ACTIVITYNAME>" + ALCommon.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("STEPTITLE").Value) + "</ACTIVITYNAME>");
            }
            else
            {
                // Without a title, route steps are named "Approval by <user>" and discussion steps
                // just "<user>". Other task types get no ACTIVITYNAME element.
                if (TaskType.ToUpper() == "ROUTE" || TaskType.ToUpper() == "MULTI-FILEROUTE")
                    StrBldr_ActivityAdd.Append(@"<ACTIVITYNAME>Approval by " + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("USERNAME").Value) + "</ACTIVITYNAME>");
                else if (TaskType.ToUpper() == "DISCUSSION")
                {
                    StrBldr_ActivityAdd.Append(@"<ACTIVITYNAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("USERNAME").Value) + "</ACTIVITYNAME>");
                }
            }

            // Added steps are never marked as start or end activities. Those roles stay with the
            // task's existing boundary activities that the transition builders link to.
            StrBldr_ActivityAdd.Append(@"<ENDACTIVITY>False</ENDACTIVITY>
                                        <STARTACTIVITY>False</STARTACTIVITY>
                                        <TASKTYPE>TaskManual</TASKTYPE>");

            // INSTRUCTIONS is optional. When it is absent, the element is left out rather than
            // written empty.
            if (CurrActNav.SelectSingleNode("INSTRUCTIONS") != null)
            {
                StrActivityIns = CurrActNav.SelectSingleNode("INSTRUCTIONS").Value;
                StrBldr_ActivityAdd.Append(@"<INSTRUCTIONS>" + ALCommon.TrimAndReplaceSpecialChars(StrActivityIns) + "</INSTRUCTIONS>");
            }

            // The current counter value is written first and then incremented. With the counter at
            // 3, this step gets 3 and the next call gets 4.
            StrBldr_ActivityAdd.Append(@"<SEQUENCENUMBER>" + ActivitySequenceNo.ToString() + "</SEQUENCENUMBER>");
            ActivitySequenceNo = ActivitySequenceNo + 1;

            /////////////////////
            //Activity_Info
            /////////////////////

            if (TaskType.ToUpper() == "DISCUSSION")
            {
                //If task duration available, then use it, else take activity duration
                if (!String.IsNullOrEmpty(TaskDuration))
                    StrActPlndEffort = objPMFacadeClass.ConvertDaysToMinutes(Convert.ToInt64(TaskDuration)).ToString();
                else
                    StrActPlndEffort = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True']/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
            }
            else
            {
                // For non-discussion steps, a DURATION given in days is converted to minutes.
                // Without it, the default above is kept. Convert.ToInt64 throws on a non-numeric
                // value.
                if (CurrActNav.SelectSingleNode("DURATION") != null)
                    StrActPlndEffort = objPMFacadeClass.ConvertDaysToMinutes(Convert.ToInt64(CurrActNav.SelectSingleNode("DURATION").Value)).ToString();
            }
            
            // The package and process definition ids are copied from the task, so the new activity
            // belongs to the same process definition. ACTIVITYDEFINITIONID is fixed at 0.
            StrBldr_ActivityAdd.Append(@"<ACTIVITY_INFORMATION TYPE='RELATION'>
                                            <ACTIVITYINFORMATION>
			                                    <FINISHMODE>Manual</FINISHMODE>
                                                <DURATION>" + StrActPlndEffort + @"</DURATION><STARTMODE>Automatic</STARTMODE>
						                        <STARTDATELOCKED>0</STARTDATELOCKED>
						                        <PERCENTDONE>0</PERCENTDONE>                                                               
                                                <PACKAGEDEFINITIONID>" + TaskNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PACKAGEDEFINITIONID").Value + @"</PACKAGEDEFINITIONID>
                                                <PROCESSDEFINITIONID>" + TaskNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSDEFINITIONID").Value + @"</PROCESSDEFINITIONID>
                                                <ACTIVITYDEFINITIONID>0</ACTIVITYDEFINITIONID>");


            // Copied from the step when present and otherwise defaulted to 0. The value is
            // inserted unescaped.
            if (CurrActNav.SelectSingleNode("CANCELAPPROVALIFREJECTED") != null)
            {
                StrBldr_ActivityAdd.AppendFormat(@"<CANCELAPPROVALIFREJECTED>{0}</CANCELAPPROVALIFREJECTED>", CurrActNav.SelectSingleNode("CANCELAPPROVALIFREJECTED").Value);
            }
            else
                StrBldr_ActivityAdd.Append(@"<CANCELAPPROVALIFREJECTED>0</CANCELAPPROVALIFREJECTED>");

            StrBldr_ActivityAdd.Append(@"<RESPONSEBREADCRUMBS>0</RESPONSEBREADCRUMBS>");


            // The same USERID is used both as the actual resource user and as the activity
            // contributor.
            StrBldr_ActivityAdd.Append(@"</ACTIVITYINFORMATION>
	                                    </ACTIVITY_INFORMATION>
                                        <ACTIVITY_RESOURCE TYPE='RELATION'>
		                                    <RESOURCE>
			                                    <PLANNEDEFFORT>960</PLANNEDEFFORT>                                                
                                                <RESOURCETYPE>EVERYONE</RESOURCETYPE>
                                                <USERASSIGNED>False</USERASSIGNED>
                                                <ACTUAL_RESOURCE TYPE='RELATION'>
				                                    <RESOURCE>					                                    
                                                        <RESOURCETYPE>EVERYONE</RESOURCETYPE>
                                                        <USERASSIGNED>TRUE</USERASSIGNED>
                                                        <RESOURCE_USER TYPE='RELATION'>" + CurrActNav.SelectSingleNode("USERID").Value + @"</RESOURCE_USER></RESOURCE>
			                                    </ACTUAL_RESOURCE>
		                                    </RESOURCE>
	                                    </ACTIVITY_RESOURCE>
                                        <ACTIVITY_CONTRIBUTOR TYPE='RELATION'>" + CurrActNav.SelectSingleNode("USERID").Value + @"</ACTIVITY_CONTRIBUTOR></ACTIVITY>");

            // Output parameter for display. It is built separately from the activity XML, with the
            // user name passed through the special-character routine.
            DisplayContributorXML = "<User>";
            DisplayContributorXML = DisplayContributorXML + "<Name>"+ ALSpecialCharHandling.TrimAndReplaceSpecialChars(CurrActNav.SelectSingleNode("USERNAME").Value) +"</Name>";
            DisplayContributorXML = DisplayContributorXML + "</User>";

            // Returns the fragment without a root wrapper; the caller places it inside its own
            // update document.
            return StrBldr_ActivityAdd.ToString();
        }

        /// <summary>
        /// Builds the transition changes for a discussion task. Each non-empty new activity id gets
        /// its own start→step and step→end pair, so new steps sit in parallel. For each deleted
        /// activity, up to two existing links are detached: the first transition found leaving it
        /// and the first transition found entering it. Sets TransitionXML to an empty string when
        /// nothing applies.
        /// </summary>
        private void GetUpdateXMLForDiscussionTask(XPathNavigator TaskNav, string StartActID, string EndActID, string[] strArr_NewActID, string[] strArr_DelActID, bool NewActAdded, out string TransitionXML)
        {
            StringBuilder StrBldr_TransitionXML = new StringBuilder(10);
            XPathNavigator XPNav_Transitions = null;

            // Assigned up front because an out parameter must be set on every path.
            TransitionXML = string.Empty;

            // New links are written only when the caller reports that steps were actually added
            // and the array has entries. An array holding only empty ids still produces an empty
            // PROCESS_TRANSITION wrapper.
            if ((strArr_NewActID.Length > 0) && (NewActAdded == true))
            {
                StrBldr_TransitionXML.Append("<PROCESS_TRANSITION TYPE='RELATION'>");

                for (int i = 0; i < strArr_NewActID.Length; i++)
                {
                    // Empty slots in the id array are skipped, so the array may carry blanks.
                    if (String.IsNullOrEmpty(strArr_NewActID[i]) == false)
                    {
                        StrBldr_TransitionXML.Append("<TRANSITION>");
                        // Start → new step.
                        StrBldr_TransitionXML.AppendFormat("<FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>",StartActID);
                        StrBldr_TransitionXML.AppendFormat("<TOACTIVITY TYPE='RELATION'>{0}</TOACTIVITY>", strArr_NewActID[i]);
                        StrBldr_TransitionXML.Append("</TRANSITION>");

                        StrBldr_TransitionXML.Append("<TRANSITION>");
                        // New step → end. Together with the previous transition, this makes the
                        // step a parallel branch.
                        StrBldr_TransitionXML.AppendFormat("<FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>", strArr_NewActID[i]);
                        StrBldr_TransitionXML.AppendFormat("<TOACTIVITY TYPE='RELATION'>{0}</TOACTIVITY>", EndActID);
                        StrBldr_TransitionXML.Append("</TRANSITION>");
                    }
                }

                StrBldr_TransitionXML.Append("</PROCESS_TRANSITION>");
            }

            // Runs whether or not new steps were added, so deletions alone still produce output.
            for (int j = 0; j < strArr_DelActID.Length; j++)
            {
                // SelectSingleNode returns only the first match. If an activity has more than one
                // outgoing transition, only one is detached here.
                XPNav_Transitions = TaskNav.SelectSingleNode("PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + strArr_DelActID[j] + "']");
                if (XPNav_Transitions != null)
                {
                    // TRANSITIONID must exist under a matched transition, or .Value throws.
                    StrBldr_TransitionXML.Append("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + XPNav_Transitions.SelectSingleNode("TRANSITIONID").Value + "</PROCESS_TRANSITION>");
                }

                // Same lookup for a link that points into the deleted activity.
                XPNav_Transitions = TaskNav.SelectSingleNode("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + strArr_DelActID[j] + "']");
                if (XPNav_Transitions != null)
                {
                    StrBldr_TransitionXML.Append("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + XPNav_Transitions.SelectSingleNode("TRANSITIONID").Value + "</PROCESS_TRANSITION>");
                }
            }

            // Creation elements come before disassociation elements when both are present.
            TransitionXML = StrBldr_TransitionXML.ToString();
        }

        /// <summary>
        /// Builds the transition changes for a route task, based on the old route method
        /// (str_RouteMethod) and the requested one (str_NewRouteMethod). Existing steps are found
        /// by SEQUENCENUMBER: sequence 2 is the first step linked from the start, and the end
        /// activity's number minus one is the last step before the end. A target of SIMULTANEOUS
        /// gives parallel start→step→end links. Any other target gives a single chain from start
        /// through each step to end. New activity ids are linked in and links that no longer fit
        /// are detached.
        /// </summary>
        private string GetTransitionXML(XPathNavigator TaskNav, string TaskType, string StartActID, string EndActID, string str_RouteMethod, string str_NewRouteMethod, string[] strArr_NewActID, bool NewActAdded)
        {
            // Id of the activity at sequence 2; reused later as the id at each sequence while
            // rebuilding links.
            string StrActIDToChange = null;
            // Id of the activity just before the end activity, that is, at the end activity's
            // sequence number minus one.
            string StrActIDToModify = null;
            XPathNavigator XPNav_EndAct = null;
            // Stays 0 when no activity is flagged ENDACTIVITY='True'. The later sequence lookups
            // then find nothing, and .Value throws.
            int ActSeqNumEndAct = 0;
            StringBuilder StrBldr_TransitionXML = new StringBuilder(100);

            // One builder reused for every XPath query. It is cleared before each use so that
            // queries do not run together.
            StringBuilder XPathBuilder = new StringBuilder(10);

            XPNav_EndAct = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='True']");
            if (XPNav_EndAct != null)
            {
                ActSeqNumEndAct = Convert.ToInt32(XPNav_EndAct.SelectSingleNode("SEQUENCENUMBER").Value);
            }

            // The target route method decides between the parallel layout below and the chain
            // layout in the else branch. The comparison ignores case.
            if (str_NewRouteMethod.ToUpper() == "SIMULTANEOUS")
            {
                // Same parallel wiring as for discussion tasks: each non-empty new id gets
                // start→id and id→end.
                if ((strArr_NewActID.Length > 0) && (NewActAdded == true))
                {
                    StrBldr_TransitionXML.Append("<PROCESS_TRANSITION TYPE='RELATION'>");

                    for (int i = 0; i < strArr_NewActID.Length; i++)
                    {
                        if (String.IsNullOrEmpty(strArr_NewActID[i]) == false)
                        {
                            StrBldr_TransitionXML.Append("<TRANSITION>");
                            StrBldr_TransitionXML.AppendFormat("<FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>", StartActID);
                            StrBldr_TransitionXML.AppendFormat("<TOACTIVITY TYPE='RELATION'>{0}</TOACTIVITY>", strArr_NewActID[i]);
                            StrBldr_TransitionXML.Append("</TRANSITION>");

                            StrBldr_TransitionXML.Append("<TRANSITION>");
                            StrBldr_TransitionXML.AppendFormat("<FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>", strArr_NewActID[i]);
                            StrBldr_TransitionXML.AppendFormat("<TOACTIVITY TYPE='RELATION'>{0}</TOACTIVITY>", EndActID);
                            StrBldr_TransitionXML.Append("</TRANSITION>");
                        }
                    }

                    StrBldr_TransitionXML.Append("</PROCESS_TRANSITION>");

                    //Delete old link if needed
                    XPathBuilder.Remove(0, XPathBuilder.Length);
                    // A direct start→end link can exist when the route had no steps. Once branches
                    // are added it would let the flow skip them, so it is detached.
                    XPathBuilder.AppendFormat("PROCESS_TRANSITION/TRANSITION[(FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = '{0}') and (TOACTIVITY/ACTIVITY/ACTIVITYID/text() = '{1}')]", StartActID, EndActID);
                    XPathNavigator XPnav_RouteToDelete = TaskNav.SelectSingleNode(XPathBuilder.ToString());
                    if (XPnav_RouteToDelete != null)
                        StrBldr_TransitionXML.AppendFormat("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</PROCESS_TRANSITION>", XPnav_RouteToDelete.SelectSingleNode("TRANSITIONID").Value);


                }

                // Existing steps are only rearranged when the method actually changes. A
                // simultaneous route that stays simultaneous keeps its links.
                if (String.Compare(str_RouteMethod, str_NewRouteMethod, true) != 0)
                {
                    if (str_RouteMethod.ToUpper() == "SEQUENTIAL")
                    {
                        // Precondition: a step must exist at sequence 2, otherwise .Value throws.
                        StrActIDToChange = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='2']/ACTIVITYID").Value;

                        XPathBuilder.Remove(0, XPathBuilder.Length);
                        XPathBuilder.AppendFormat("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='{0}']/ACTIVITYID", ActSeqNumEndAct - 1);
                        StrActIDToModify = TaskNav.SelectSingleNode(XPathBuilder.ToString()).Value;

                        XPathBuilder.Remove(0, XPathBuilder.Length);
                        // Selects every transition except start→first step and last step→end.
                        // These two links are already valid in the parallel layout and are kept,
                        // while all the chain links between steps are detached.
                        XPathBuilder.AppendFormat("PROCESS_TRANSITION/TRANSITION[not(((FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = '{0}') and (TOACTIVITY/ACTIVITY/ACTIVITYID/text() = '{1}')) or ((FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = '{2}') and (TOACTIVITY/ACTIVITY/ACTIVITYID/text() = '{3}')))]", StartActID, StrActIDToChange, StrActIDToModify, EndActID);

                        XPathNodeIterator iter_Transitions = TaskNav.Select(XPathBuilder.ToString());

                        // Count evaluates the query on a clone, so the MoveNext loop below still
                        // starts from the beginning.
                        if (iter_Transitions.Count > 0)
                        {
                            while (iter_Transitions.MoveNext())
                            {
                                string str_TransitionID = iter_Transitions.Current.SelectSingleNode("TRANSITIONID").Value;
                                StrBldr_TransitionXML.Append("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + str_TransitionID + "</PROCESS_TRANSITION>");
                            }
                        }

                        // Collected in its own builder so that the wrapper element is written only
                        // when at least one link exists.
                        StringBuilder StrnBldr_AddTransitions = new StringBuilder(100);
                        // Walks each step from sequence 2 to the last one and adds only the links
                        // that the detach filter did not keep. Example with the end at sequence 5
                        // and steps A, B, C at 2, 3, 4: add A→end, start→B, B→end and start→C.
                        // Together with the kept start→A and C→end, every step then runs from
                        // start to end.
                        for (int i = 2; i <= ActSeqNumEndAct - 1; i++)
                        {
                            XPathBuilder.Remove(0, XPathBuilder.Length);
                            XPathBuilder.Append("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER/text() = '" + i + "']/ACTIVITYID");
                            StrActIDToChange = TaskNav.SelectSingleNode(XPathBuilder.ToString()).Value;
                            // The first step already has its start link, so only the link to the
                            // end is added.
                            if (i == 2)
                            {
                                StrnBldr_AddTransitions.Append(@"<TRANSITION>
                                                <FROMACTIVITY TYPE='RELATION'>" + StrActIDToChange + "</FROMACTIVITY>" +
                                                "<TOACTIVITY TYPE='RELATION'>" + EndActID + "</TOACTIVITY></TRANSITION>");
                            }
                            else if (i == (ActSeqNumEndAct - 1))
                            {
                                // The last step already has its end link, so only the link from
                                // the start is added.
                                StrnBldr_AddTransitions.Append(@"<TRANSITION>
                                                <FROMACTIVITY TYPE='RELATION'>" + StartActID + "</FROMACTIVITY>" +
                                                "<TOACTIVITY TYPE='RELATION'>" + StrActIDToChange + "</TOACTIVITY></TRANSITION>");
                            }
                            else
                            {
                                // Middle steps had neither link kept, so both are added.
                                StrnBldr_AddTransitions.Append(@"<TRANSITION>
                                                <FROMACTIVITY TYPE='RELATION'>" + StartActID + "</FROMACTIVITY>" +
                                                "<TOACTIVITY TYPE='RELATION'>" + StrActIDToChange + "</TOACTIVITY></TRANSITION>" +
                                            @"<TRANSITION>
                                                <FROMACTIVITY TYPE='RELATION'>" + StrActIDToChange + "</FROMACTIVITY>" +
                                                "<TOACTIVITY TYPE='RELATION'>" + EndActID + "</TOACTIVITY></TRANSITION>"
                                            );
                            }
                        }
                        // When the end sits at sequence 3 or lower, the loop adds nothing and no
                        // empty wrapper is written.
                        if (StrnBldr_AddTransitions.Length > 0)
                        {
                            StrBldr_TransitionXML.Append("<PROCESS_TRANSITION TYPE='RELATION'>");
                            StrBldr_TransitionXML.Append(StrnBldr_AddTransitions.ToString());
                            StrBldr_TransitionXML.Append("</PROCESS_TRANSITION>");
                        }


                    }
                }
            }
            else
            {
                // Same boundary lookups as the simultaneous branch. Steps at sequence 2 and at the
                // end's sequence minus one must exist, even if no branch below uses the iterator.
                StrActIDToChange = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='2']/ACTIVITYID").Value;

                XPathBuilder.Remove(0, XPathBuilder.Length);
                XPathBuilder.AppendFormat("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='{0}']/ACTIVITYID", ActSeqNumEndAct - 1);
                StrActIDToModify = TaskNav.SelectSingleNode(XPathBuilder.ToString()).Value;

                XPathBuilder.Remove(0, XPathBuilder.Length);
                // Keeps start→first step and last step→end and selects everything else. Only the
                // SIMULTANEOUS-to-chain switch below detaches these.
                XPathBuilder.AppendFormat("PROCESS_TRANSITION/TRANSITION[not(((FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = '{0}') and (TOACTIVITY/ACTIVITY/ACTIVITYID/text() = '{1}')) or ((FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = '{2}') and (TOACTIVITY/ACTIVITY/ACTIVITYID/text() = '{3}')))]", StartActID, StrActIDToChange, StrActIDToModify, EndActID);

                XPathNodeIterator iter_Transitions = TaskNav.Select(XPathBuilder.ToString());

                // Switching from parallel to chain: detach the parallel links, then link each step
                // to the next by sequence number.
                if (str_RouteMethod.ToUpper() == "SIMULTANEOUS")
                {
                    if (iter_Transitions.Count > 0)
                    {
                        while (iter_Transitions.MoveNext())
                        {
                            string str_TransitionID = iter_Transitions.Current.SelectSingleNode("TRANSITIONID").Value;
                            StrBldr_TransitionXML.Append("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + str_TransitionID + "</PROCESS_TRANSITION>");
                        }
                    }

                    int ActSeqNum = 0;
                    StringBuilder StrBldr_TransDefn = null;

                    StrBldr_TransDefn = new StringBuilder();
                    // Links sequence i to i+1 for i from 2 up to, but not including, the last
                    // step. Example with the end at 5: A(2)→B(3) and B(3)→C(4). With the kept
                    // start→A and C→end, this gives start→A→B→C→end.
                    for (int i = 2; i < (ActSeqNumEndAct - 1); i++)
                    {
                        // The next step in the chain is looked up by the following sequence
                        // number. A gap in the numbering makes .Value throw.
                        ActSeqNum = i + 1;
                        XPathBuilder.Remove(0, XPathBuilder.Length);
                        XPathBuilder.Append("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER/text() = '" + i + "']/ACTIVITYID");
                        StrBldr_TransDefn.Append(@"<TRANSITION>
                                                <FROMACTIVITY TYPE='RELATION'>" + TaskNav.SelectSingleNode(XPathBuilder.ToString()).Value + "</FROMACTIVITY>");
                        XPathBuilder.Remove(0, XPathBuilder.Length);
                        XPathBuilder.Append("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER/text() = '" + ActSeqNum + "']/ACTIVITYID");
                        StrBldr_TransDefn.Append("<TOACTIVITY TYPE='RELATION'>" + TaskNav.SelectSingleNode(XPathBuilder.ToString()).Value + "</TOACTIVITY></TRANSITION>");
                    }

                    if (StrBldr_TransDefn.Length > 0)
                    {
                        StrBldr_TransitionXML.Append("<PROCESS_TRANSITION TYPE='RELATION'>");
                        StrBldr_TransitionXML.Append(StrBldr_TransDefn.ToString());
                        StrBldr_TransitionXML.Append("</PROCESS_TRANSITION>");
                    }
                }
                else
                {
                    // When the route method changes or new steps are added, the last-step-to-end
                    // link is detached. New steps are then chained in after the last step, as follows.
                    if ((String.Compare(str_NewRouteMethod, str_RouteMethod, true) != 0) || ((strArr_NewActID.Length > 0) && (NewActAdded == true)))
                    {
                        //Delete old link
                        XPathBuilder.Remove(0, XPathBuilder.Length);
                        // The last step's link to the end is detached so that new steps can be
                        // inserted after it.
                        XPathBuilder.AppendFormat("PROCESS_TRANSITION/TRANSITION[((FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = '{0}') and (TOACTIVITY/ACTIVITY/ACTIVITYID/text() = '{1}'))]", StrActIDToModify, EndActID);
                        XPathNavigator XPnav_RouteToDelete = TaskNav.SelectSingleNode(XPathBuilder.ToString());
                        if (XPnav_RouteToDelete != null)
                        {
                            string str_TransitionID = XPnav_RouteToDelete.SelectSingleNode("TRANSITIONID").Value;
                            StrBldr_TransitionXML.Append("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + str_TransitionID + "</PROCESS_TRANSITION>");
                        }
                    }
                }

                // Appends new steps to the end of the chain, in array order.
                if ((strArr_NewActID.Length > 0) && (NewActAdded == true))
                {
                    //Delete old link if needed
                    XPathBuilder.Remove(0, XPathBuilder.Length);
                    // A direct start→end link, as in a route with no steps, would bypass the new
                    // chain, so it is detached when present.
                    XPathBuilder.AppendFormat("PROCESS_TRANSITION/TRANSITION[(FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = '{0}') and (TOACTIVITY/ACTIVITY/ACTIVITYID/text() = '{1}')]", StartActID, EndActID);
                    XPathNavigator XPnav_RouteToDelete = TaskNav.SelectSingleNode(XPathBuilder.ToString());
                    if (XPnav_RouteToDelete != null)
                        StrBldr_TransitionXML.AppendFormat("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</PROCESS_TRANSITION>", XPnav_RouteToDelete.SelectSingleNode("TRANSITIONID").Value);


                    StrBldr_TransitionXML.Append("<PROCESS_TRANSITION TYPE='RELATION'>");

                    // Links each new id to the next one. Unlike the parallel case, entries are not
                    // checked for empty ids here.
                    for (int i = 0; i < strArr_NewActID.Length - 1; i++)
                    {
                        StrBldr_TransitionXML.Append(@"<TRANSITION>
                                                <FROMACTIVITY TYPE='RELATION'>" + strArr_NewActID[i] + "</FROMACTIVITY>");
                        StrBldr_TransitionXML.Append("<TOACTIVITY TYPE='RELATION'>" + strArr_NewActID[i + 1] + "</TOACTIVITY></TRANSITION>");
                    }

                    // Joins the previous last step to the first new step. When the route had no
                    // steps, the sequence lookups above would already have thrown.
                    StrBldr_TransitionXML.Append(@"<TRANSITION>
                                                <FROMACTIVITY TYPE='RELATION'>" + StrActIDToModify + "</FROMACTIVITY>");
                    StrBldr_TransitionXML.Append("<TOACTIVITY TYPE='RELATION'>" + strArr_NewActID[0] + "</TOACTIVITY></TRANSITION>");

                    // The last new step becomes the one that leads into the end activity.
                    StrBldr_TransitionXML.Append(@"<TRANSITION>
                                                <FROMACTIVITY TYPE='RELATION'>" + strArr_NewActID[strArr_NewActID.Length - 1] + "</FROMACTIVITY>");
                    StrBldr_TransitionXML.Append("<TOACTIVITY TYPE='RELATION'>" + EndActID + "</TOACTIVITY></TRANSITION>");

                    StrBldr_TransitionXML.Append("</PROCESS_TRANSITION>");
                }
            }

            // Returns a bare sequence of PROCESS_TRANSITION elements with no common root, or an
            // empty string when nothing changes.
            return StrBldr_TransitionXML.ToString();
        }

        /// <summary>
        /// Builds an absolute link to the tenant's default.aspx for managing the given project from
        /// an email. The project-specific part is encrypted, and every ampersand in the result is
        /// encoded.
        /// </summary>
        private string GetEmailScreenURLForProject(string str_ProjectID)
        {
            string StrMode = null;
            string StrCommProt = null;
            string StrInternetAddr = null;
            StringBuilder StrBldr_Tenant = null;
            StringBuilder StrBldr_Param = null;
            StringBuilder StrBldr_ScreenLink = null;
            StringBuilder StrBldr_ScreenLink1 = null;

            StrMode = "EMAIL";

            // The protocol and internet address are joined with no separator between them, so the
            // protocol value has to carry whatever separator the URL needs.
            StrCommProt = ALCommon.GetCommunicationProtocol();
            StrInternetAddr = ALCommon.GetInternetAddress();
            StrBldr_Tenant = new StringBuilder();
            // The handler page path is passed as the SolutionPage parameter, unencrypted and with
            // the solution name in its path.
            StrBldr_Tenant.AppendFormat("{0}{1}/{2}/{3}/ASPX/WorkBenchLinkHandler.ashx", StrCommProt, StrInternetAddr, base.TenantName, base.SolutionName);

            StrBldr_ScreenLink1 = new StringBuilder();
            // Only this inner query (mode, project id and source type) is encrypted, through
            // ALCommon.Encrypt.
            StrBldr_ScreenLink1.AppendFormat("Mode=MANAGE&SourceID={0}&SourceType=PROJECT", str_ProjectID);

            StrBldr_ScreenLink = new StringBuilder();
            // Mode=EMAIL and the language are left in the clear next to the encrypted Param.
            StrBldr_ScreenLink.AppendFormat("Language={0}&Mode={1}&SolutionPage={2}&Param={3}", base.CurrentLanguage, StrMode, StrBldr_Tenant, ALCommon.Encrypt(StrBldr_ScreenLink1.ToString()));

            StrBldr_Param = new StringBuilder();
            StrBldr_Param.AppendFormat("{0}{1}/{2}/default.aspx?{3}", StrCommProt, StrInternetAddr, base.TenantName, StrBldr_ScreenLink.ToString());
            // Every '&' is replaced with %26, including those that separate the outer parameters
            // and any that appear in the encrypted value. The whole URL can then be embedded as a
            // single value in another query string or template.
            StrBldr_Param = StrBldr_Param.Replace("&", "%26");
            return StrBldr_Param.ToString();
        }


    }
}
