/*
 * Keeps a process's activity and transition XML consistent after edits, and dispatches the reverse
 * timeline calculation. GetUpdatedSequenceNumber works on a copy of the activity list: it drops
 * the selected activities and renumbers the remaining ones from 1. CheckForStartEndLink adds
 * pending and disassociated transition changes to a copy of the transitions, then appends a
 * start-to-successor transition to the caller's builder for each start successor that has no
 * incoming transition. CheckForStartToEndLink and ReachesEndActivity walk transitions by activity
 * ID to decide whether the end activity can be reached. CalculateReverseTimeLine picks the create
 * or edit routine by mode and turns any exception into a serialized error result.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Xml.XPath;
using IO = System.IO;  
using Welbeza.Diagnostic;

namespace Welbeza.ProcessManager
{
    /// --------------------------------------------------------------------------
    /// <summary>
    /// 
    /// This class will manage the Process which is calling the process manager
    /// 
    /// The process can be either a Inspection Process ( OR ) a Work Process
    /// 
    /// This class is a complete Tool Kit for these two process.  It takes care
    /// to manage each and every aspect that is required to run a process.
    /// 
    /// </summary>
    /// --------------------------------------------------------------------------
    public partial class ProcessManagerClass : WelbezaBase
    {

        #region "Private Methods"

        /// <summary>
        /// Produces a fragment of ACTIVITY elements with MODIFIED='TRUE' for each remaining
        /// activity whose sequence number changes once the selected IDs are removed; the out value
        /// stays null when nothing changes.
        /// </summary>
        private void GetUpdatedSequenceNumber(string[] strA_SelectedActivityIDs, XPathNavigator nav_ProcessActivity, out string XML_Updated_Activities)
        {
            XmlDocument xmldoc_Updated_ProcessActivities = null;
            XmlDocument xmldoc = null;
            XmlNode node_ProcessActivities = null;
            XmlNode node = null;
            XmlNodeList nList_ProcessActivities = null;
            XPathExpression expression = null;
            XPathNodeIterator iterator = null;
            string str_Updated_ProcessActivities = null;
            string str_Activity_Seq = null;
            string str_Activity_ID = null;
            StringBuilder sb_UpdatedActivities = null;
            int int_sequence = 0;

            XML_Updated_Activities = null;

            sb_UpdatedActivities = new StringBuilder(200);

            // Load all the process activities to get the node.
            xmldoc = new XmlDocument();
            // The activities are reparsed into a new document, so the removals below change only
            // this copy and not the caller's navigator.
            xmldoc.LoadXml(nav_ProcessActivity.OuterXml);
            node_ProcessActivities = xmldoc.DocumentElement;

            // Remove the activities which needs to be deleted from
            // the ProcessActivities.
            foreach (String item in strA_SelectedActivityIDs)
            {
                // Only the first ACTIVITY with a matching ACTIVITYID is removed for each selected
                // ID, and IDs that match nothing are ignored.
                node = node_ProcessActivities.SelectSingleNode("ACTIVITY[ACTIVITYID = '" + item + "']");
                if (node != null)
                {
                    node_ProcessActivities.RemoveChild(node);
                }
            }

            expression = XPathExpression.Compile("ACTIVITY");
            // The sort is numeric, so "10" comes after "9"; a text sort would put "10" before "2"
            // and renumber activities in the wrong order.
            expression.AddSort("SEQUENCENUMBER", XmlSortOrder.Ascending, XmlCaseOrder.None, ALCommon.GetCurrentCulture(), XmlDataType.Number);

            iterator = node_ProcessActivities.CreateNavigator().Select(expression);

            while (iterator.MoveNext())
            {
                // The sorted ACTIVITY elements are joined as text and reparsed below, because
                // SelectNodes returns nodes in document order and would lose the sort.
                str_Updated_ProcessActivities += iterator.Current.OuterXml;
            }

            str_Updated_ProcessActivities = "<PROCESS_ACTIVITY>" + str_Updated_ProcessActivities + "</PROCESS_ACTIVITY>";

            xmldoc_Updated_ProcessActivities = new XmlDocument();
            xmldoc_Updated_ProcessActivities.LoadXml(str_Updated_ProcessActivities);
            nList_ProcessActivities = xmldoc_Updated_ProcessActivities.SelectNodes("PROCESS_ACTIVITY/ACTIVITY");

            // Numbering restarts at 1 and rises by one for every remaining activity. For example,
            // with 1, 3 and 4 left, 1 is kept, 3 becomes 2 and 4 becomes 3, so two entries are
            // written.
            int_sequence = 1;
            foreach (XmlNode node_Activity in nList_ProcessActivities)
            {
                str_Activity_ID = node_Activity.SelectSingleNode("ACTIVITYID").InnerText;
                str_Activity_Seq = node_Activity.SelectSingleNode("SEQUENCENUMBER").InnerText;
                // The comparison is on text, so a stored value such as "01" counts as changed even
                // though it equals 1.
                if (str_Activity_Seq != int_sequence.ToString())
                {
                    sb_UpdatedActivities.Append(@"<ACTIVITY MODIFIED='TRUE'>
                                                    <ACTIVITYID>" + str_Activity_ID + "</ACTIVITYID><SEQUENCENUMBER>" + int_sequence + "</SEQUENCENUMBER></ACTIVITY>");

                    xmldoc_Updated_ProcessActivities.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID ='" + str_Activity_ID
                        + "']/SEQUENCENUMBER").InnerText = int_sequence.ToString();
                }
                int_sequence = int_sequence + 1;
            }

            // An empty builder means every sequence number already matched its position.
            if (sb_UpdatedActivities.Length > 0)
            {
                XML_Updated_Activities = sb_UpdatedActivities.ToString();
            }
        }


        /// <summary>
        /// Nodes can be added from start to middle activity to
        /// middle from middle to end activity, start to end 
        /// also possible but is not valid - must revert back
        /// to the end before start is completely done.  This method
        /// shall check for the sufficient set of start and end links
        /// and shall add them if they do not exist.
        /// </summary>
        private void CheckForStartEndLink(XPathNavigator nav_ProcessActivity, XPathNavigator nav_ProcessTransition,
            string str_UpdateProcessXML,
            Hashtable HT_StartActivitySuccessors, ref System.Text.StringBuilder sb_NewTransitionsXML)
        {
            // The transitions are handled in a reparsed copy, so deletions and additions here
            // never reach the caller's transition navigator. Only sb_NewTransitionsXML carries
            // results back.
            XmlDocument xmldoc_ProcessTransitions = null;
            XmlNode node_ProcessTransition = null;
            XmlNode trans_node = null;
            XmlNodeList nodelist_Transitions = null;
            XPathNavigator nav_StartActivity = null;
            XPathNavigator nav_EndActivity = null;
            XPathDocument docNav_ProcessTransition = null;
            XPathNodeIterator iterator = null;
            string XML_Updated_Transitions = null;
            System.Collections.IDictionaryEnumerator enumerator = null;
            string str_Start_Activity = null;
            StringBuilder sb_TransitionXML = null;
            string str_End_Activity = null;
            string str_Destination_ActivityName = null;
            XPathNavigator nav_GraphicsInfo_Temp1 = null;
            XPathNavigator nav_GraphicsInfo_Temp2 = null;

            sb_TransitionXML = new StringBuilder(100);

            nav_StartActivity = nav_ProcessActivity.SelectSingleNode("ACTIVITY[STARTACTIVITY='True']");
            if (nav_StartActivity != null)
                str_Start_Activity = nav_StartActivity.SelectSingleNode("ACTIVITYID").Value;
            nav_EndActivity = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ENDACTIVITY='True']");
            if (nav_EndActivity != null)
                str_End_Activity = nav_EndActivity.SelectSingleNode("ACTIVITYID").Value;


            xmldoc_ProcessTransitions = new XmlDocument();
            xmldoc_ProcessTransitions.LoadXml(nav_ProcessTransition.OuterXml);
            
            node_ProcessTransition = xmldoc_ProcessTransitions.DocumentElement;

            if (!string.IsNullOrEmpty(str_UpdateProcessXML))
            {
                // The update XML arrives without its closing WORKFLOWPROCESS tag, and the tag is
                // added here so it parses as a complete document.
                str_UpdateProcessXML = str_UpdateProcessXML + "</WORKFLOWPROCESS>";
                docNav_ProcessTransition = new XPathDocument(new IO.StringReader(str_UpdateProcessXML));
                // The text of each PROCESS_TRANSITION flagged DISASSOCIATE='TRUE' is used as the
                // TRANSITIONID to remove from the copy.
                iterator = docNav_ProcessTransition.CreateNavigator().Select("WORKFLOWPROCESS/PROCESS_TRANSITION[@DISASSOCIATE='TRUE']");

                // Delete the Disassociated transitions.
                foreach (XPathNavigator trans in iterator)
                {
                    trans_node = node_ProcessTransition.SelectSingleNode("TRANSITION[TRANSITIONID = '" + trans.Value + "']");
                    if (trans_node != null)
                    {
                        node_ProcessTransition.RemoveChild(trans_node);
                    }
                }
            }

            // Transitions already in the caller's builder are added to the copy first, so a
            // successor that one of them targets is not linked a second time.
            if (sb_NewTransitionsXML.Length > 0)
            {
                XML_Updated_Transitions = "<PROCESS_TRANSITIONS>" + sb_NewTransitionsXML.ToString() + "</PROCESS_TRANSITIONS>";

                docNav_ProcessTransition = new XPathDocument(new IO.StringReader(XML_Updated_Transitions));
                iterator = docNav_ProcessTransition.CreateNavigator().Select("PROCESS_TRANSITIONS/TRANSITION");

                // Add the newly added transition.
                foreach (XPathNavigator trans in iterator)
                {
                    sb_TransitionXML.Remove(0, sb_TransitionXML.Length);
                    // Each pending transition holds its activity IDs as plain text. Here it is
                    // rewritten in the nested FROMACTIVITY/ACTIVITY/ACTIVITYID form used by stored
                    // transitions, so the TOACTIVITY/ACTIVITY/ACTIVITYID query below matches it.
                    sb_TransitionXML.Append(@"<TRANSITION>
                                                           <TRANSITIONID>NEW</TRANSITIONID>     
                                                        <FROMACTIVITY>
                                                            <ACTIVITY>
                                                                <ACTIVITYID>"
                                                                + trans.SelectSingleNode("FROMACTIVITY").Value
                                                              + @"</ACTIVITYID>
                                                            </ACTIVITY>
                                                        </FROMACTIVITY>
                                                        <TOACTIVITY>
                                                            <ACTIVITY>
                                                                <ACTIVITYID>" + trans.SelectSingleNode("TOACTIVITY").Value
                                                              + @"</ACTIVITYID>
                                                            </ACTIVITY>
                                                        </TOACTIVITY>
                                                      </TRANSITION>");
                    //Build a node to Transititons XML and save it back to Process Transition.
                    node_ProcessTransition.InnerXml += sb_TransitionXML.ToString();
                }
            }

            // Check for any other successors of Start Activity which are not linked.
            enumerator = HT_StartActivitySuccessors.GetEnumerator();

            // Only the keys of the table are read, as activity IDs. A successor counts as linked
            // if any transition ends at it, whatever its source. For example, with start A,
            // successors B and C, and an existing A→B, only A→C is appended.
            while (enumerator.MoveNext())
            {
                nodelist_Transitions = node_ProcessTransition.SelectNodes("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID = '" + enumerator.Key + "']");
                if (nodelist_Transitions.Count == 0)
                {
                    str_Destination_ActivityName = GetActivityName(enumerator.Key.ToString(), nav_ProcessActivity);
                    nav_GraphicsInfo_Temp1 = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID=" + str_Start_Activity + "]/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");
                    nav_GraphicsInfo_Temp2 = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID=" + enumerator.Key + "]/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");
                    // New transitions use the flat form, with activity IDs as text of FROMACTIVITY
                    // and TOACTIVITY. The graphics info is built from the start activity's and the
                    // successor's GRAPHICSINFO nodes.
                    sb_NewTransitionsXML.Append(@"<TRANSITION>
                                                        <TRANSITIONNAME>From Start Activity To " + str_Destination_ActivityName + @"</TRANSITIONNAME>
                                                        <FROMACTIVITY TYPE='RELATION'>" + str_Start_Activity + @"</FROMACTIVITY>
                                                        <TOACTIVITY TYPE='RELATION'>" + enumerator.Key.ToString() + @"</TOACTIVITY><GRAPHICSINFO>"
                                                        + GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(nav_GraphicsInfo_Temp1, nav_GraphicsInfo_Temp2) +
                                                        @"</GRAPHICSINFO>
                                                     </TRANSITION>");
                }
            }
        }


        /// <summary>
        /// Some paths may not reach the end actiity from start activity. In this case,make those end to start
        /// </summary>
        /// <param name="nodeList_Transitions">Transitions</param>
        /// <param name="node_ProcessTransition">Transitions Node</param>
        /// <param name="str_EndActivityID">End Activity ID</param>
        /// <param name="IsStart_End_Linked">boolean true/false returns</param>
        private void CheckForStartToEndLink(XmlNodeList nodeList_Transitions, XmlNode node_ProcessTransition,
            string str_EndActivityID, ref bool IsStart_End_Linked)
        {
            // The flag is never reset here: once true it stays true, because a later non-end
            // transition breaks out before overwriting it. An empty list leaves the flag as passed
            // in. A flag that is true on entry stays true.
            string str_ActivityID = null;
            XmlNodeList nodelist_Transitions_Child = null;
            foreach (XmlNode node_Transition in nodeList_Transitions)
            {
                str_ActivityID = node_Transition.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").InnerText;
                if (str_ActivityID == str_EndActivityID)
                {
                    IsStart_End_Linked = true;
                    break;
                }
                else
                {
                    if (IsStart_End_Linked)
                        break;
                    // Outgoing transitions of the target activity are checked by
                    // ReachesEndActivity. A target with none sets the flag false, and a later
                    // transition may still set it true.
                    nodelist_Transitions_Child = node_ProcessTransition.SelectNodes("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID = '" + str_ActivityID + "']");
                    if (nodelist_Transitions_Child.Count > 0)
                    {
                        IsStart_End_Linked = ReachesEndActivity(nodelist_Transitions_Child, node_ProcessTransition, str_EndActivityID);
                    }
                    else
                    {
                        IsStart_End_Linked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when any path from the given transitions reaches the end activity.
        /// Each activity is expanded only once.
        /// </summary>
        private bool ReachesEndActivity(XmlNodeList nodeList_Transitions, XmlNode node_ProcessTransition, string str_EndActivityID)
        {
            // This is a depth-first search with a stack of transition lists. The visited table
            // stops cycles: with A→B, B→A and B→E, starting from [A→B], B is expanded, then A is
            // expanded once, and B→E returns true. A second visit to B is never expanded.
            Dictionary<string, bool> visited = new Dictionary<string, bool>();
            Stack<XmlNodeList> pending = new Stack<XmlNodeList>();
            pending.Push(nodeList_Transitions);
            while (pending.Count > 0)
            {
                foreach (XmlNode node_Transition in pending.Pop())
                {
                    string str_ActivityID = node_Transition.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").InnerText;
                    // The end activity is tested before the visited check, so reaching it by any
                    // transition succeeds at once.
                    if (str_ActivityID == str_EndActivityID)
                        return true;
                    if (!visited.ContainsKey(str_ActivityID))
                    {
                        visited[str_ActivityID] = true;
                        pending.Push(node_ProcessTransition.SelectNodes("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID = '" + str_ActivityID + "']"));
                    }
                }
            }
            // The stack empties only after every reachable activity has been expanded without
            // finding the end activity.
            return false;
        }

        #endregion

        #region "Reverse Time Line"

        /// <summary>
        /// Calculate the reverse time line for the given process.
        /// </summary>
        /// <param name="InputXML">Data Requested in the format specified<a href="#Comment1">Click Here</a>.</param>
        /// <param name="Mode">Create or Edit.</param>
        /// <param name="ProcessDueDate">Process Due Date based on which the schedule will be caluculated.</param>
        /// <param name="d_ProcessDuration">Out parameter for Process Duration.</param>
        /// <param name="ProcessStartDate">Out Parameter for Process Start Date.</param>
        /// <returns>Result in the form of XML.</returns>

        public string CalculateReverseTimeLine(ref string InputXML, string Mode, DateTime ProcessDueDate,
            out double d_ProcessDuration, out DateTime ProcessStartDate, out string UpdatedDateXML)
        {
            // On success the result string comes from the create or edit routine. On any exception
            // it is the serialized error, so callers get a string result rather than an exception
            // and must inspect it.
            string tValue = null;
            ALError errorObj = null;
            StringBuilder InputDetails = null;
            int actualProcessDuration;

            try
            {
                // The create routine does not produce updated date XML, so the out value is set to
                // empty first to cover that branch.
                UpdatedDateXML = String.Empty;
                // Mode is upper-cased, so "Create" and "create" also select creation. Every other
                // value goes to the edit routine. A null Mode throws inside the try and ends in
                // the error path.
                if (Mode.ToUpper() == "CREATE")
                {
                    // The create routine also reports an actual duration, which is not passed back
                    // to the caller.
                    tValue = CalculateReverseTimeLine_Create(ref InputXML, ProcessDueDate, out d_ProcessDuration,
                        out ProcessStartDate, out actualProcessDuration);
                }
                else
                {
                    tValue = CalculateReverseTimeLine_Edit(InputXML, ProcessDueDate, out UpdatedDateXML, out d_ProcessDuration, out ProcessStartDate);
                }

                return tValue;
            }
            catch (Exception ex)
            {
                InputDetails = new StringBuilder(10);
                // The input XML and mode are recorded with the error so the logged entry shows the
                // request that failed.
                InputDetails.Append("InputXML = " + InputXML + " Mode = " + Mode);

                errorObj = new ALError(ErrorCodes.ExceptionError, "Exception in Calculate Reverse TimeLine.",
                    ErrorObjectType.Entity, "Entity", ErrorType.ExceptionError, ex, InputDetails.ToString());

                tValue = errorObj.Serialize();
                // The error is logged under the current tenant before being returned.
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, tValue);
                // Out parameters must be assigned on every path, so the error path sets duration
                // 0, a default DateTime and null updated dates.
                d_ProcessDuration = 0;
                ProcessStartDate = new DateTime();
                UpdatedDateXML = null;
                return tValue;
            }
        }
        #endregion
    }
}
