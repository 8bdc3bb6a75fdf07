/*
 * Computes a reverse schedule for a workflow process held as XML. It starts from the due date,
 * dates the end activity, and walks transitions backward to each predecessor. Each activity gets a
 * due date taken from its already-dated successors and a start date derived from its duration
 * through GetStartDate. CalculateReverseTimeLine_Create drives the walk with a queue and with
 * VisitedVertices, a table of activity id to start-date text;
 * GetActivityIDWithMinimumStartDate_Create decides whether all successors of an activity are
 * dated, and activities that are not yet ready are dated afterwards by
 * UpdateDependantActivities_Create. Subflow activities are scheduled by calling
 * CalculateReverseTimeLine_Create recursively on the embedded process and writing the result back.
 * Processes with exactly two activities, or of subcategory WEBPROCESS, skip the walk and get
 * uniform dates from PrepareProcessDateXML_Create.
 */
using System;
using System.Collections.Generic;
using System.Text;


using System.Collections;
using System.Xml;
namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Process Manager class
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {

        #region For Reverse Time Line

        /// <summary>
        /// Reverse-schedules the process in InputXML back from ProcessDueDate and replaces InputXML
        /// with the updated process element's OuterXml. d_ProcessDuration is the sum of the
        /// durations of activities that are neither start nor end activities. ProcessStartDate is
        /// the derived process start, and int_ProcessOffset is the offset read from the process
        /// information, or 0 when that is absent. The return value is either the non-null result of
        /// UpdateDependantActivities_Create or strXMLBlank, which this method leaves null.
        /// </summary>
        private string CalculateReverseTimeLine_Create(ref string InputXML, DateTime ProcessDueDate, out double d_ProcessDuration, out DateTime ProcessStartDate, out int int_ProcessOffset)
        {
            string strDueDatePiece = null;

            XmlDocument objProcessXmlDoc = null;
            XmlNode PROCESS_NODE = null;

            XmlNode StartDate_Node = null;
            XmlNode DueDate_Node = null;

            XmlNode ACT_NODE = null;
            XmlNode Activity_Node = null;
            XmlNode Next_Activity_Node = null;
            XmlNode Subflow_Node = null;

            XmlNode TRANSITION_NODE = null;

            XmlNode ProcessInfo_Node = null;
            XmlNode Duration_Node = null;
            XmlNode Activity_Info_Node = null;

            XmlNodeList objNodeList = null;

            string FromActivityID = null;
            string ProcessDefinitionID = null;
            string NextActivityID = null;
            string str_ProcessDuration = null;

            // QueueDependantActivity holds activity ids waiting to be dated. VisitedVertices maps
            // each dated activity id to its start date stored as DateTime.ToString() text, which
            // is read back with Convert.ToDateTime, so both sides use the current culture.
            Queue QueueDependantActivity = null;
            double dblDuration = 0;
            Hashtable VisitedVertices = null;
            bool bln_isEnd = false;
            bool bln_isStart = false;
            DateTime dt_MinDate, dt_TempDate;
            // sArr_DependantAct collects ids whose successors were not all dated when they were
            // dequeued; intArrayIndx counts how many slots are filled.
            string[] sArr_DependantAct = null;
            int intArrayIndx = 0;
            string strToAct = null;
            string strXMLBlank = null;
            string strXMLSubflow = null;

            XmlNode ACT_DUR_NODE = null;

            int int_DependantMaxOffset = 0;
            // int_MaxOffset keeps the largest offset reported by any subflow scheduled from this
            // process.
            int int_MaxOffset = 0;

            d_ProcessDuration = 0;
            int_ProcessOffset = 0;
            objProcessXmlDoc = new XmlDocument();
            // LoadXml throws on malformed XML, so nothing below runs for bad input.
            objProcessXmlDoc.LoadXml(InputXML);
            PROCESS_NODE = objProcessXmlDoc.SelectSingleNode(ProcessSchema.XN_WORKFLOWPROCESS);
            ProcessDefinitionID = ((XmlElement)PROCESS_NODE).GetAttribute("ProcessDefinitionID");
            QueueDependantActivity = new Queue();
            VisitedVertices = new Hashtable();
            // This gives the out parameter a value up front; both return paths replace it before
            // returning.
            ProcessStartDate = DateTime.Today;


           
            // The subcategory defaults to "Generic" when the element is missing or empty. Only
            // "WEBPROCESS", compared after ToUpper, changes the behaviour below.
            XmlNode wfSubCategory = PROCESS_NODE.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY");
            string proctype;
            if (wfSubCategory != null && !string.IsNullOrEmpty(wfSubCategory.InnerText))
            {
                proctype = wfSubCategory.InnerText;
            }
            else
            {
                proctype = "Generic";
            }
            XmlNode procInfo = PROCESS_NODE.SelectSingleNode(ProcessSchema.XN_PROCESS_INFORMATION + "/" + ProcessSchema.XN_WORKFLOWPROCESSINFO + "/" + ProcessSchema.XN_WORKFLOWPROCESSINFO_OFFSET);

            if (procInfo != null && !string.IsNullOrEmpty(procInfo.InnerText))
            {
                // Convert.ToInt32 throws if the offset text is not an integer. A positive offset
                // sets the start-date-locked element to "1" only when that element already exists;
                // none is created.
                int_ProcessOffset = Convert.ToInt32(procInfo.InnerText);
                if (int_ProcessOffset > 0)
                {
                    XmlNode DateLock_Node = PROCESS_NODE.SelectSingleNode(ProcessSchema.XN_PROCESS_INFORMATION + "/" + ProcessSchema.XN_WORKFLOWPROCESSINFO + "/" + ProcessSchema.XN_WORKFLOWPROCESSINFO_STARTDATELOCKED);
                    if (DateLock_Node != null)
                    {
                        DateLock_Node.InnerText = "1";
                    }
                }
            }

            ProcessInfo_Node = PROCESS_NODE.SelectSingleNode(ProcessSchema.XN_PROCESS_INFORMATION);
            // A missing process-information block is appended through InnerXml +=, which reparses
            // every child of the process node, so node references taken earlier no longer belong
            // to the document. The lock flag set above survives because it is serialized before
            // the rebuild, and the inner info node is selected again afterwards.
            if (ProcessInfo_Node == null)
            {
                StringBuilder Duration = new StringBuilder(100);
                Duration.Append("<" + ProcessSchema.XN_PROCESS_INFORMATION + " TYPE='RELATION'>" +
                                                "<" + ProcessSchema.XN_WORKFLOWPROCESSINFO + ">" +
                                                    "<" + ProcessSchema.XN_WORKFLOWPROCESSINFO_DURATION + ">0</" + ProcessSchema.XN_WORKFLOWPROCESSINFO_DURATION + ">" +
                                                "</" + ProcessSchema.XN_WORKFLOWPROCESSINFO + ">" +
                                             "</" + ProcessSchema.XN_PROCESS_INFORMATION + ">");
                PROCESS_NODE.InnerXml += Duration.ToString();
                ProcessInfo_Node = PROCESS_NODE.SelectSingleNode(ProcessSchema.XN_PROCESS_INFORMATION + "/" + ProcessSchema.XN_WORKFLOWPROCESSINFO);   
                                
            }
            else
            {
                ProcessInfo_Node = PROCESS_NODE.SelectSingleNode(ProcessSchema.XN_PROCESS_INFORMATION + "/" + ProcessSchema.XN_WORKFLOWPROCESSINFO);   
            }

            // The duration node must exist because it is overwritten at the end of the walk, and
            // because PrepareProcessDateXML_Create reads it without a null check.
            Duration_Node = ProcessInfo_Node.SelectSingleNode(ProcessSchema.XN_WORKFLOWPROCESSINFO_DURATION);
            if (Duration_Node == null)
            {
                Duration_Node = objProcessXmlDoc.CreateElement(ProcessSchema.XN_WORKFLOWPROCESSINFO_DURATION);
                Duration_Node.InnerText = "0";     
                ProcessInfo_Node.AppendChild(Duration_Node);
            }

            DueDate_Node = PROCESS_NODE.SelectSingleNode(ProcessSchema.XN_DUEDATE);

            // Both containers are used below without null checks, so the process must contain an
            // activity container and a transition container.
            ACT_NODE = PROCESS_NODE.SelectSingleNode(ProcessSchema.XN_PROCESS_ACTIVITY);
            TRANSITION_NODE = PROCESS_NODE.SelectSingleNode(ProcessSchema.XN_PROCESS_TRANSITION);

            // With exactly two activity elements, or a WEBPROCESS subcategory, no backward walk is
            // done. Every node gets the same start and due dates, and the process duration comes
            // back as text and is converted here.
            if (ACT_NODE.SelectNodes(ProcessSchema.XN_ACTIVITY).Count == 2 || (!string.IsNullOrEmpty(proctype) && proctype.ToUpper() == "WEBPROCESS"))
            {
                PrepareProcessDateXML_Create(ref PROCESS_NODE, proctype, ProcessDueDate, out ProcessStartDate, out str_ProcessDuration);
                d_ProcessDuration = Convert.ToDouble(str_ProcessDuration);
                InputXML = PROCESS_NODE.OuterXml;
                return strXMLBlank;
            }

            // There is one slot per activity, because each activity that cannot yet be dated is
            // parked here.
            sArr_DependantAct = new string[ACT_NODE.SelectNodes(ProcessSchema.XN_ACTIVITY).Count];

            // The end activity is the first one whose end flag reads TRUE in any letter case;
            // translate upper-cases the text because XPath 1.0 has no case-insensitive compare.
            // This is the root of the backward walk.
            Activity_Node = ACT_NODE.SelectSingleNode(ProcessSchema.XN_ACTIVITY + "[translate(" + ProcessSchema.XN_ACTIVITY_ENDACTIVITY + ",'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE']");
            FromActivityID = ((XmlElement)Activity_Node).GetAttribute("ActivityDefinitionID");

            StartDate_Node = Activity_Node.SelectSingleNode(ProcessSchema.XN_STARTDATE);

            if (StartDate_Node == null)
            {
                StartDate_Node = objProcessXmlDoc.CreateElement(ProcessSchema.XN_STARTDATE);
                Activity_Node.AppendChild(StartDate_Node);
            }

            // Dates are stored as separate day, month and year child elements. The end activity
            // gets ProcessDueDate as both its start date and its due date.
            strDueDatePiece = "<" + ProcessSchema.XN_DAY + ">" + ProcessDueDate.Day +
            "</" + ProcessSchema.XN_DAY + "><" + ProcessSchema.XN_MONTH + ">" + ProcessDueDate.Month +
            "</" + ProcessSchema.XN_MONTH + "><" + ProcessSchema.XN_YEAR + ">" + ProcessDueDate.Year +
            "</" + ProcessSchema.XN_YEAR + ">";

            StartDate_Node.InnerXml = strDueDatePiece;
            DueDate_Node = Activity_Node.SelectSingleNode(ProcessSchema.XN_DUEDATE);
            if (DueDate_Node == null)
            {
                DueDate_Node = objProcessXmlDoc.CreateElement(ProcessSchema.XN_DUEDATE);
                Activity_Node.AppendChild(DueDate_Node);

            }
            DueDate_Node.InnerXml = strDueDatePiece;


            // Recording the end activity as visited with the due date lets its predecessors take
            // that date as their own due date.
            VisitedVertices.Add(FromActivityID, ProcessDueDate.ToString());

            // Predecessors are transitions that point to this id, written in two shapes: a
            // to-activity holding an ACTIVITYID child, or one holding the id as direct text. The
            // from-activity ids from both shapes are joined into one comma-separated list.
            objNodeList = TRANSITION_NODE.SelectNodes("TRANSITION[" + ProcessSchema.XN_TRANSITION_TOACTIVITY + "/ACTIVITYID/text()='" + FromActivityID + "']/" + ProcessSchema.XN_TRANSITION_FROMACTIVITY + "/ACTIVITYID");

            foreach (XmlNode node in objNodeList)
            {
                strToAct = strToAct + node.InnerText + ",";
            }
            objNodeList = TRANSITION_NODE.SelectNodes("TRANSITION[" + ProcessSchema.XN_TRANSITION_TOACTIVITY + "/text() =" + "'" + FromActivityID + "']/" + ProcessSchema.XN_TRANSITION_FROMACTIVITY);
            foreach (XmlNode node in objNodeList)
            {
                strToAct = strToAct + node.InnerText + ",";
            }
            if (strToAct != null)
            {
                // The trailing comma is cut before splitting. With no incoming transitions,
                // strToAct stays null and the queue stays empty, so the walk below is skipped.
                strToAct = strToAct.Substring(0, strToAct.Length - 1);
                string[] sArr = strToAct.Split(',');
                foreach (string s in sArr)
                {
                    QueueDependantActivity.Enqueue(s);
                }
            }
            while (QueueDependantActivity.Count > 0)
            {
                FromActivityID = QueueDependantActivity.Dequeue().ToString();
                // An id is looked up first by the activity-id element and then by the
                // ActivityDefinitionID attribute. Ids that match neither are dropped without being
                // dated.
                Activity_Node = ACT_NODE.SelectSingleNode(ProcessSchema.XN_ACTIVITY + "[" + ProcessSchema.XN_ACTIVITY_ACTIVITYID + "='" + FromActivityID + "']");
                if (Activity_Node == null)
                {
                    Activity_Node = ACT_NODE.SelectSingleNode(ProcessSchema.XN_ACTIVITY + "[@ActivityDefinitionID='" + FromActivityID + "']");
                }

                if (Activity_Node != null)
                {
                    Activity_Info_Node = Activity_Node.SelectSingleNode(ProcessSchema.XN_ACTIVITY_INFORMATION);
                    
                    // A missing information block is appended with InnerXml +=, which rebuilds the
                    // activity's children, so every later node taken from the activity is selected
                    // afresh. This also guarantees the duration node exists before any deferral,
                    // which UpdateDependantActivities_Create relies on when it reads the duration
                    // without a null check.
                    if(Activity_Info_Node == null)
                    {
                        StringBuilder duration = new StringBuilder(100);
                        duration.Append("<" + ProcessSchema.XN_ACTIVITY_INFORMATION + " TYPE='RELATION'>" +
                                                "<" + ProcessSchema.XN_ACTIVITYINFORMATION + ">" +
                                                    "<" + ProcessSchema.XN_WORKFLOWPROCESSINFO_DURATION + ">0</" + ProcessSchema.XN_WORKFLOWPROCESSINFO_DURATION + ">" +
                                                "</" + ProcessSchema.XN_ACTIVITYINFORMATION + ">" +
                                             "</" + ProcessSchema.XN_ACTIVITY_INFORMATION + ">");
                        Activity_Node.InnerXml += duration.ToString();

                        Activity_Info_Node = Activity_Node.SelectSingleNode(ProcessSchema.XN_ACTIVITY_INFORMATION + "/" + ProcessSchema.XN_ACTIVITYINFORMATION);
                    }
                    else
                    {
                        Activity_Info_Node = Activity_Info_Node.SelectSingleNode(ProcessSchema.XN_ACTIVITYINFORMATION);
                    }

                    ACT_DUR_NODE = Activity_Info_Node.SelectSingleNode(ProcessSchema.XN_WORKFLOWPROCESSINFO_DURATION);
                    if (ACT_DUR_NODE == null)
                    {
                        ACT_DUR_NODE = objProcessXmlDoc.CreateElement(ProcessSchema.XN_WORKFLOWPROCESSINFO_DURATION);
                        ACT_DUR_NODE.InnerText = "0";
                        Activity_Info_Node.AppendChild(ACT_DUR_NODE);
                        str_ProcessDuration = ACT_DUR_NODE.InnerText;
                    }
                    else
                    {
                        str_ProcessDuration = Activity_Node.SelectSingleNode(ProcessSchema.XN_ACTIVITY_INFORMATION + "/" + ProcessSchema.XN_ACTIVITYINFORMATION + "/" + ProcessSchema.XN_WORKFLOWPROCESSINFO_DURATION).InnerText;
                    }

                    // An empty NextActivityID means at least one successor is not yet in
                    // VisitedVertices. Otherwise dt_MinDate is the due date taken from the dated
                    // successors.
                    GetActivityIDWithMinimumStartDate_Create(VisitedVertices, TRANSITION_NODE, FromActivityID, out NextActivityID, out dt_MinDate);

                    if (!string.IsNullOrEmpty(NextActivityID))
                    {
                        Next_Activity_Node = ACT_NODE.SelectSingleNode(ProcessSchema.XN_ACTIVITY + "[" + ProcessSchema.XN_ACTIVITY_ACTIVITYID + "='" + NextActivityID + "']");
                        if (Next_Activity_Node == null)
                        {
                            Next_Activity_Node = ACT_NODE.SelectSingleNode(ProcessSchema.XN_ACTIVITY + "[@ActivityDefinitionID='" + NextActivityID + "']");
                        }

                        // bln_isEnd describes the chosen successor, while bln_isStart and
                        // blnProcessEndActivity describe the current activity. Convert.ToBoolean
                        // accepts "true" or "false" in any letter case but throws on other text
                        // such as "1".
                        bln_isEnd = Convert.ToBoolean(Next_Activity_Node.SelectSingleNode(ProcessSchema.XN_ACTIVITY_ENDACTIVITY).InnerText);
                        bln_isStart = Convert.ToBoolean(Activity_Node.SelectSingleNode(ProcessSchema.XN_ACTIVITY_STARTACTIVITY).InnerText);
                        bool blnProcessEndActivity = Convert.ToBoolean(Activity_Node.SelectSingleNode(ProcessSchema.XN_ACTIVITY_ENDACTIVITY).InnerText);

                        Subflow_Node = Activity_Node.SelectSingleNode(ProcessSchema.XN_SUBFLOWACTIVITY + "/" + "WORKFLOWPROCESS");

                        if (Subflow_Node != null)
                        {
                            // Unless the successor is the end activity or this is the start
                            // activity, dt_MinDate is first replaced by the date GetStartDate
                            // derives from it and ConvertDaysToMinutes(2).
                            if (!bln_isEnd && !bln_isStart)
                            {
                                long durationNumber = 0;
                                durationNumber = ConvertDaysToMinutes(2);
                                GetStartDate(durationNumber.ToString(), dt_MinDate, out dt_MinDate);
                            }
                        
                            //// Subflow Handling logic

                            strXMLSubflow = Subflow_Node.OuterXml;   //Get XML of Subflow
                            // The subflow's XML is scheduled as a process of its own, with
                            // dt_MinDate as its due date. Its start date becomes this activity's
                            // start date, its total duration becomes this activity's duration, and
                            // its configured offset competes for int_MaxOffset. ProcessStartDate
                            // is overwritten here but recomputed after the walk.
                            CalculateReverseTimeLine_Create(ref strXMLSubflow, dt_MinDate, out dblDuration, out ProcessStartDate, out int_DependantMaxOffset);

                            if (int_DependantMaxOffset > int_MaxOffset)
                            {
                                int_MaxOffset = int_DependantMaxOffset;
                            }


                            dt_TempDate = ProcessStartDate;
                            str_ProcessDuration = dblDuration.ToString();
                        }
                        else
                        {
                            // The same two-day adjustment rule as in the subflow branch applies to
                            // an ordinary activity.
                            if (!bln_isEnd && !bln_isStart)
                            {
                                long durationNumber = 0;
                                durationNumber = ConvertDaysToMinutes(2);
                                GetStartDate(durationNumber.ToString(), dt_MinDate, out dt_MinDate);
                            }

                            // An ordinary activity's start date is derived from its own duration
                            // text and its due date.
                            GetStartDate(str_ProcessDuration, dt_MinDate, out dt_TempDate);
                        }


                        // Only activities that are neither start nor end count toward the process
                        // total. For example, two middle activities with durations 60 and 120 add
                        // 180.
                        if (!blnProcessEndActivity && !bln_isStart)
                        {
                            d_ProcessDuration = d_ProcessDuration + Convert.ToDouble(str_ProcessDuration);
                        }

                        // The first date recorded for an id is kept. If the id is reached again
                        // its XML dates are rewritten, but its VisitedVertices entry, which its
                        // predecessors use, does not change.
                        if (!VisitedVertices.ContainsKey(FromActivityID))
                        {
                            VisitedVertices.Add(FromActivityID, dt_TempDate.ToString());
                        }


                        StartDate_Node = Activity_Node.SelectSingleNode(ProcessSchema.XN_STARTDATE);
                        if (StartDate_Node == null)
                        {
                            StartDate_Node = objProcessXmlDoc.CreateElement(ProcessSchema.XN_STARTDATE);
                            Activity_Node.AppendChild(StartDate_Node);
                        }

                        DueDate_Node = Activity_Node.SelectSingleNode(ProcessSchema.XN_DUEDATE);
                        if (DueDate_Node == null)
                        {
                            DueDate_Node = objProcessXmlDoc.CreateElement(ProcessSchema.XN_DUEDATE);
                            Activity_Node.AppendChild(DueDate_Node);

                        }


                        // The activity's start date is dt_TempDate and its due date is dt_MinDate.
                        strDueDatePiece = "<" + ProcessSchema.XN_DAY + ">" + dt_TempDate.Day +
                        "</" + ProcessSchema.XN_DAY + "><" + ProcessSchema.XN_MONTH + ">" + dt_TempDate.Month +
                        "</" + ProcessSchema.XN_MONTH + "><" + ProcessSchema.XN_YEAR + ">" + dt_TempDate.Year +
                        "</" + ProcessSchema.XN_YEAR + ">";


                        StartDate_Node.InnerXml = strDueDatePiece;

                        strDueDatePiece = "<" + ProcessSchema.XN_DAY + ">" + dt_MinDate.Day +
                        "</" + ProcessSchema.XN_DAY + "><" + ProcessSchema.XN_MONTH + ">" + dt_MinDate.Month +
                        "</" + ProcessSchema.XN_MONTH + "><" + ProcessSchema.XN_YEAR + ">" + dt_MinDate.Year +
                        "</" + ProcessSchema.XN_YEAR + ">";
                        DueDate_Node.InnerXml = strDueDatePiece;

                        // Everything inside the subflow's parent element is replaced with the
                        // recalculated subflow XML, so the subflow's dates persist in this
                        // document. Subflow_Node is selected again on each iteration, so subflow
                        // text left from an earlier activity is not written into a plain activity.
                        if (strXMLSubflow != null && Subflow_Node != null)
                        {
                            Subflow_Node.ParentNode.InnerXml = strXMLSubflow;
                        }

                        // The duration written back is the subflow's total when the activity is a
                        // subflow.
                        ACT_DUR_NODE.InnerText = str_ProcessDuration;
                        // strToAct is reset so the predecessor list is built only from this
                        // activity's incoming transitions.
                        strToAct = null;
                        objNodeList = TRANSITION_NODE.SelectNodes("TRANSITION[" + ProcessSchema.XN_TRANSITION_TOACTIVITY + "/ACTIVITYID/text()='" + FromActivityID + "']/" + ProcessSchema.XN_TRANSITION_FROMACTIVITY + "/ACTIVITYID");

                        foreach (XmlNode node in objNodeList)
                        {
                            strToAct = strToAct + node.InnerText + ",";
                        }
                        objNodeList = TRANSITION_NODE.SelectNodes("TRANSITION[" + ProcessSchema.XN_TRANSITION_TOACTIVITY + "/text() =" + "'" + FromActivityID + "']/" + ProcessSchema.XN_TRANSITION_FROMACTIVITY);
                        foreach (XmlNode node in objNodeList)
                        {
                            strToAct = strToAct + node.InnerText + ",";
                        }
                        if (strToAct != null)
                        {
                            strToAct = strToAct.Substring(0, strToAct.Length - 1);
                            string[] sArr = strToAct.Split(',');
                            foreach (string s in sArr)
                            {
                                // Queue.Contains only prevents duplicates among pending ids;
                                // VisitedVertices is not checked, so an id that is already dated
                                // can be queued again.
                                if (!QueueDependantActivity.Contains(s))
                                {
                                    QueueDependantActivity.Enqueue(s);
                                }
                            }
                        }
                    }
                    else
                    {
                        // This activity waits until the queue is empty, and is then dated by
                        // UpdateDependantActivities_Create.
                        sArr_DependantAct[intArrayIndx++] = FromActivityID;
                    }


                }
            }

            if (sArr_DependantAct.Length > 0)
            {
                if (intArrayIndx > 0)
                {
                    // Deferred activities are handed over once, after the queue is drained,
                    // together with the VisitedVertices filled by the walk.
                    strXMLBlank = UpdateDependantActivities_Create(sArr_DependantAct, ref ACT_NODE, TRANSITION_NODE, VisitedVertices, out int_DependantMaxOffset);
                    // The helper returns its str_SkipSLA, which it never assigns, so execution
                    // continues to the process start date.
                    if (strXMLBlank != null)
                    {
                        return strXMLBlank;
                    }

                    if (int_DependantMaxOffset > int_MaxOffset)
                    {
                        int_MaxOffset = int_DependantMaxOffset;
                    }
                }
            }

            // GetProcessStartDate derives the process start from the dates collected in
            // VisitedVertices.
            ProcessStartDate = GetProcessStartDate(VisitedVertices);

            // For example, if subflows report offsets 2 and 4, int_MaxOffset is 4, and 5 is passed
            // to GetStartDate together with ProcessStartDate.
            if (int_MaxOffset > 0)
            {
                //Calculating one day delay in one process if any activity in this process is breaching SLA
                int_MaxOffset = int_MaxOffset + 1;
                GetStartDate(int_MaxOffset.ToString(), ProcessStartDate, out ProcessStartDate);
            }

            // The process-level start date element is created if missing. The process's own due
            // date element is not written on this path.
            StartDate_Node = PROCESS_NODE.SelectSingleNode(ProcessSchema.XN_STARTDATE);
            if (StartDate_Node == null)
            {
                StartDate_Node = objProcessXmlDoc.CreateElement(ProcessSchema.XN_STARTDATE);
                PROCESS_NODE.AppendChild(StartDate_Node);
            }

            strDueDatePiece = "<" + ProcessSchema.XN_DAY + ">" + ProcessStartDate.Day +
            "</" + ProcessSchema.XN_DAY + "><" + ProcessSchema.XN_MONTH + ">" + ProcessStartDate.Month +
            "</" + ProcessSchema.XN_MONTH + "><" + ProcessSchema.XN_YEAR + ">" + ProcessStartDate.Year +
            "</" + ProcessSchema.XN_YEAR + ">";

            StartDate_Node.InnerXml = strDueDatePiece;


            // The total is written with the current culture's number format.
            Duration_Node.InnerText = d_ProcessDuration.ToString();
            InputXML = PROCESS_NODE.OuterXml;
            return strXMLBlank;
        }

        /// <summary>
        /// Finds the activities that str_ActivityID leads to, using both transition shapes, and
        /// checks them against VisitedVertices. If any successor is not visited, the loop stops
        /// with str_MinActID empty, which makes the caller defer the activity; MinDate may still
        /// hold a date from an earlier successor. Otherwise a successor id and a due date are
        /// returned. The activity must have at least one outgoing transition, because sArr is
        /// iterated directly.
        /// </summary>
        private void GetActivityIDWithMinimumStartDate_Create(Hashtable VisitedVertices, XmlNode ProcessTrNode, string str_ActivityID, out string str_MinActID, out DateTime MinDate)
        {
            XmlNodeList objNodeList = null;
            // 0001-01-01 marks "no date taken yet", so a stored date equal to it would be treated
            // as unset.
            DateTime dtMinTemp = new DateTime(1, 1, 1);
            string strDependentActivities = null;

            string[] sArr = null;

            objNodeList = ProcessTrNode.SelectNodes("TRANSITION[" + ProcessSchema.XN_TRANSITION_FROMACTIVITY + "/ACTIVITYID/text()='" + str_ActivityID + "']/" + ProcessSchema.XN_TRANSITION_TOACTIVITY + "/ACTIVITYID");

            foreach (XmlNode node in objNodeList)
            {
                strDependentActivities = strDependentActivities + node.InnerText + ",";
            }
            objNodeList = ProcessTrNode.SelectNodes("TRANSITION[" + ProcessSchema.XN_TRANSITION_FROMACTIVITY + "/text() ='" + str_ActivityID + "']/" + ProcessSchema.XN_TRANSITION_TOACTIVITY);
            foreach (XmlNode node in objNodeList)
            {
                strDependentActivities = strDependentActivities + node.InnerText + ",";
            }

            if (strDependentActivities != null)
            {
                strDependentActivities = strDependentActivities.Substring(0, strDependentActivities.Length - 1);
                sArr = strDependentActivities.Split(',');
            }

            MinDate = new DateTime(1, 1, 1);
            str_MinActID = string.Empty;



            // dtMinTemp keeps only the first visited date, so MinDate ends as the earlier of the
            // first and last successor dates. With A on 10 March and B on 8 March, the result is 8
            // March with id A. With A on 8 March and B on 10 March, it is 8 March with id B.
            foreach (string str in sArr)
            {
                if (VisitedVertices.ContainsKey(str))
                {

                    MinDate = Convert.ToDateTime(VisitedVertices[str]);

                    if (dtMinTemp.Equals(new DateTime(1, 1, 1)))
                    {

                        dtMinTemp = MinDate;
                        str_MinActID = str;

                    }
                    else if (dtMinTemp < MinDate)
                    {
                        MinDate = dtMinTemp;
                        str_MinActID = str;
                    }
                }
                else
                {
                    str_MinActID = string.Empty;
                    break;
                }
            }
        }


        /// <summary>
        /// Gives the process and each of its activities the same pair of dates: the due date is
        /// ProcessDueDate and the start date is GetStartDate applied to the duration and that due
        /// date. The duration is "1" for WEBPROCESS, strDefaultStepDuration when the process
        /// duration is empty or 0, and otherwise the process duration. That duration is returned in
        /// str_Duration. The process-information and duration nodes must already exist, which the
        /// caller ensures.
        /// </summary>
        private void PrepareProcessDateXML_Create(ref XmlNode ProcessNode, string str_ProcessType, DateTime ProcessDueDate, out DateTime ProcessStartDate, out string str_Duration)
        {
            XmlNodeList ProcessActivityNodeList = null;
            XmlNode Duration_Node = null;
            XmlNode Activity_Date_Node = null;
            XmlNode DueDate_Node = null;

            string strDueDatePiece = null;

            Duration_Node = ProcessNode.SelectSingleNode(ProcessSchema.XN_PROCESS_INFORMATION + "/" + ProcessSchema.XN_WORKFLOWPROCESSINFO);
            str_Duration = Duration_Node.SelectSingleNode(ProcessSchema.XN_WORKFLOWPROCESSINFO_DURATION).InnerText;

            if (!string.IsNullOrEmpty(str_ProcessType) && str_ProcessType.ToUpper() == "WEBPROCESS")
            {
                str_Duration = "1";
            }
            else if (string.IsNullOrEmpty(str_Duration))
            {
                str_Duration = strDefaultStepDuration;

            }
            else if (!string.IsNullOrEmpty(str_Duration) && (Convert.ToInt64(str_Duration) == 0))
            {
                str_Duration = strDefaultStepDuration;
            }

            Activity_Date_Node = ProcessNode.SelectSingleNode(ProcessSchema.XN_STARTDATE);
            if (Activity_Date_Node == null)
            {
                Activity_Date_Node = ProcessNode.OwnerDocument.CreateElement(ProcessSchema.XN_STARTDATE);
                ProcessNode.AppendChild(Activity_Date_Node);
            }

            DueDate_Node = ProcessNode.SelectSingleNode(ProcessSchema.XN_DUEDATE);
            if (DueDate_Node == null)
            {
                DueDate_Node = ProcessNode.OwnerDocument.CreateElement(ProcessSchema.XN_DUEDATE);
                ProcessNode.AppendChild(DueDate_Node);
                
            }

            GetStartDate(str_Duration, ProcessDueDate, out ProcessStartDate);

            strDueDatePiece = "<" + ProcessSchema.XN_DAY + ">" + ProcessStartDate.Day +
            "</" + ProcessSchema.XN_DAY + "><" + ProcessSchema.XN_MONTH + ">" + ProcessStartDate.Month +
            "</" + ProcessSchema.XN_MONTH + "><" + ProcessSchema.XN_YEAR + ">" + ProcessStartDate.Year +
            "</" + ProcessSchema.XN_YEAR + ">";

            Activity_Date_Node.InnerXml = strDueDatePiece;


            strDueDatePiece = "<" + ProcessSchema.XN_DAY + ">" + ProcessDueDate.Day +
            "</" + ProcessSchema.XN_DAY + "><" + ProcessSchema.XN_MONTH + ">" + ProcessDueDate.Month +
            "</" + ProcessSchema.XN_MONTH + "><" + ProcessSchema.XN_YEAR + ">" + ProcessDueDate.Year +
            "</" + ProcessSchema.XN_YEAR + ">";

            DueDate_Node.InnerXml = strDueDatePiece;

            // Every activity is overwritten with the process dates, whatever its start or end
            // flags.
            ProcessActivityNodeList = ProcessNode.SelectNodes(ProcessSchema.XN_PROCESS_ACTIVITY + "/" + ProcessSchema.XN_ACTIVITY);

            foreach (XmlNode Activity_Node in ProcessActivityNodeList)
            {
                Activity_Date_Node = Activity_Node.SelectSingleNode(ProcessSchema.XN_STARTDATE);
                if (Activity_Date_Node == null)
                {
                    Activity_Date_Node = ProcessNode.OwnerDocument.CreateElement(ProcessSchema.XN_STARTDATE);
                    Activity_Node.AppendChild(Activity_Date_Node);
                }

                DueDate_Node = Activity_Node.SelectSingleNode(ProcessSchema.XN_DUEDATE);
                if (DueDate_Node == null)
                {
                    DueDate_Node = ProcessNode.OwnerDocument.CreateElement(ProcessSchema.XN_DUEDATE);
                    Activity_Node.AppendChild(DueDate_Node);
                }

                strDueDatePiece = "<" + ProcessSchema.XN_DAY + ">" + ProcessStartDate.Day +
                "</" + ProcessSchema.XN_DAY + "><" + ProcessSchema.XN_MONTH + ">" + ProcessStartDate.Month +
                "</" + ProcessSchema.XN_MONTH + "><" + ProcessSchema.XN_YEAR + ">" + ProcessStartDate.Year +
                "</" + ProcessSchema.XN_YEAR + ">";

                Activity_Date_Node.InnerXml = strDueDatePiece;

                strDueDatePiece = "<" + ProcessSchema.XN_DAY + ">" + ProcessDueDate.Day +
                "</" + ProcessSchema.XN_DAY + "><" + ProcessSchema.XN_MONTH + ">" + ProcessDueDate.Month +
                "</" + ProcessSchema.XN_MONTH + "><" + ProcessSchema.XN_YEAR + ">" + ProcessDueDate.Year +
                "</" + ProcessSchema.XN_YEAR + ">";

                DueDate_Node.InnerXml = strDueDatePiece;

            }

        }

        /// <summary>
        /// Dates the deferred activities in a single pass in array order, using the same rules as
        /// the main walk. Unlike the main walk, it does not add durations to the process total and
        /// does not queue predecessors. An entry whose successors are still not all dated when it
        /// is reached stays undated. int_MaxOffset returns the largest subflow offset found, and
        /// the return value is str_SkipSLA, which stays null.
        /// </summary>
        private string UpdateDependantActivities_Create(string[] sArr_DependantAct, ref XmlNode ProcessActNode, XmlNode PrTrNode, Hashtable VisitedVertices, out int int_MaxOffset)
        {
            string strToAct = null;
            string str_ProcessDuration = null;
            string strDueDatePiece = null;
            XmlNode ToActivity_Node = null;
            XmlNode StartDate_Node = null;
            XmlNode DueDate_Node = null;

            XmlNode Temp_Node = null;

            DateTime dt_MinDate, dt_TempDate, processStartDate;
            string str_SkipSLA = null;
            bool bln_isEnd = false;
            bool bln_isStart = false;
            string strToAct_ActivityNode = null;
            double dblDuration = 0;
            string strXMLSubflow = null;
            int int_DependantMaxOffset = 0;
            int_MaxOffset = 0;

            // The loop covers the whole array. Unfilled slots are null, and a null id concatenates
            // as an empty string in the XPath, so those lookups normally find no activity and are
            // skipped.
            for (int i = 0; i < sArr_DependantAct.Length; i++)
            {
                strToAct = sArr_DependantAct[i];
                // Deferred ids are resolved first by the activity id element and then by the
                // ActivityDefinitionID attribute.
                ToActivity_Node = ProcessActNode.SelectSingleNode(ProcessSchema.XN_ACTIVITY + "[" + ProcessSchema.XN_ACTIVITY_ACTIVITYID + "='" + strToAct + "']");
                if (ToActivity_Node == null)
                {
                    ToActivity_Node = ProcessActNode.SelectSingleNode(ProcessSchema.XN_ACTIVITY + "[@ActivityDefinitionID='" + strToAct + "']");
                }
                if (ToActivity_Node != null)
                {
                    // Date elements are created before it is known whether the activity can be
                    // dated, so an activity skipped below still ends up with empty start and due
                    // elements.
                    StartDate_Node = ToActivity_Node.SelectSingleNode(ProcessSchema.XN_STARTDATE);
                    if (StartDate_Node == null)
                    {
                        StartDate_Node = ProcessActNode.OwnerDocument.CreateElement(ProcessSchema.XN_STARTDATE);
                        ToActivity_Node.AppendChild(StartDate_Node);
                    }

                    DueDate_Node = ToActivity_Node.SelectSingleNode(ProcessSchema.XN_DUEDATE);
                    if (DueDate_Node == null)
                    {
                        DueDate_Node = ProcessActNode.OwnerDocument.CreateElement(ProcessSchema.XN_DUEDATE);
                        ToActivity_Node.AppendChild(DueDate_Node);
                    }


                    // Successors dated earlier in this same pass count as visited, because each
                    // dated entry is added to VisitedVertices below; this is why the array order
                    // affects which entries get dated.
                    GetActivityIDWithMinimumStartDate_Create(VisitedVertices, PrTrNode, strToAct, out strToAct_ActivityNode, out dt_MinDate);

                    if (!string.IsNullOrEmpty(strToAct_ActivityNode))
                    {

                        Temp_Node = ProcessActNode.SelectSingleNode(ProcessSchema.XN_ACTIVITY + "[" + ProcessSchema.XN_ACTIVITY_ACTIVITYID + "='" + strToAct_ActivityNode + "']");
                        if (Temp_Node == null)
                        {
                            Temp_Node = ProcessActNode.SelectSingleNode(ProcessSchema.XN_ACTIVITY + "[@ActivityDefinitionID='" + strToAct_ActivityNode + "']");
                        }

                        // Temp_Node first holds the chosen successor, to read its end flag, and is
                        // then reused for the subflow lookup.
                        bln_isEnd = Convert.ToBoolean(Temp_Node.SelectSingleNode(ProcessSchema.XN_ACTIVITY_ENDACTIVITY).InnerText);
                        bln_isStart = Convert.ToBoolean(ToActivity_Node.SelectSingleNode(ProcessSchema.XN_ACTIVITY_STARTACTIVITY).InnerText);
                        bool blnProcessEndActivity = Convert.ToBoolean(ToActivity_Node.SelectSingleNode(ProcessSchema.XN_ACTIVITY_ENDACTIVITY).InnerText);

                        Temp_Node = ToActivity_Node.SelectSingleNode(ProcessSchema.XN_SUBFLOWACTIVITY + "/" + "WORKFLOWPROCESS");

                        if (Temp_Node != null)
                        {
                            // The two-day adjustment applies unless the successor is the end
                            // activity or this is the start activity, as in the main walk.
                            if (!bln_isEnd && !bln_isStart)
                            {
                                long durationNumber = 0;
                                durationNumber = ConvertDaysToMinutes(2);
                                GetStartDate(durationNumber.ToString(), dt_MinDate, out dt_MinDate);
                            }
                            // Subflow Handling
                            strXMLSubflow = Temp_Node.OuterXml;  //Get XML of Subflow
                            // The subflow is scheduled recursively from dt_MinDate. Its start date
                            // and total duration become this activity's start date and duration,
                            // and its offset competes for int_MaxOffset.
                            CalculateReverseTimeLine_Create(ref strXMLSubflow, dt_MinDate, out dblDuration, out processStartDate, out int_DependantMaxOffset);
                            if (int_DependantMaxOffset > int_MaxOffset)
                            {
                                int_MaxOffset = int_DependantMaxOffset;
                            }
                           
                            dt_TempDate = processStartDate;
                            str_ProcessDuration = dblDuration.ToString();
                        }
                        else
                        {
                            if (!bln_isEnd && !bln_isStart)
                            {
                                long durationNumber = 0;
                                durationNumber = ConvertDaysToMinutes(2);
                                GetStartDate(durationNumber.ToString(), dt_MinDate, out dt_MinDate);
                            }

                            // The duration is read without a null check; the main walk created
                            // this node before deferring the activity.
                            str_ProcessDuration = ToActivity_Node.SelectSingleNode(ProcessSchema.XN_ACTIVITY_INFORMATION + "/" + ProcessSchema.XN_ACTIVITYINFORMATION + "/" + ProcessSchema.XN_WORKFLOWPROCESSINFO_DURATION).InnerText;
                            GetStartDate(str_ProcessDuration, dt_MinDate, out dt_TempDate);
                        }

                        // Recording the start date here lets later entries in the array use it as
                        // their due date.
                        if (!VisitedVertices.ContainsKey(strToAct))
                        {
                            VisitedVertices.Add(strToAct, dt_TempDate.ToString());
                        }

                        strDueDatePiece = "<" + ProcessSchema.XN_DAY + ">" + dt_TempDate.Day +
                        "</" + ProcessSchema.XN_DAY + "><" + ProcessSchema.XN_MONTH + ">" + dt_TempDate.Month +
                        "</" + ProcessSchema.XN_MONTH + "><" + ProcessSchema.XN_YEAR + ">" + dt_TempDate.Year +
                        "</" + ProcessSchema.XN_YEAR + ">";

                        StartDate_Node.InnerXml = strDueDatePiece;

                        strDueDatePiece = "<" + ProcessSchema.XN_DAY + ">" + dt_MinDate.Day +
                        "</" + ProcessSchema.XN_DAY + "><" + ProcessSchema.XN_MONTH + ">" + dt_MinDate.Month +
                        "</" + ProcessSchema.XN_MONTH + "><" + ProcessSchema.XN_YEAR + ">" + dt_MinDate.Year +
                        "</" + ProcessSchema.XN_YEAR + ">";

                        DueDate_Node.InnerXml = strDueDatePiece;

                        if (strXMLSubflow != null && Temp_Node != null)
                        {
                            // Everything inside the subflow's parent element is replaced with the
                            // recalculated subflow, so its dates persist in the caller's document.
                            Temp_Node.ParentNode.InnerXml = strXMLSubflow;
                        }

                    }
                }
            }

            return str_SkipSLA;
        }

        #endregion

    }
}
