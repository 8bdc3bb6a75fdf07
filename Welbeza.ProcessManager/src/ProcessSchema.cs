/*
 * Holds only string constants naming the nodes of the process XML: the WORKFLOWPROCESS root, the
 * process information with its DURATION, OFFSET and STARTDATELOCKED nodes, activities with
 * ACTIVITYID, STARTACTIVITY and ENDACTIVITY, subflow activities, transitions with FROMACTIVITY and
 * TOACTIVITY, and the STARTDATE, DUEDATE, DAY, MONTH and YEAR nodes.
 */
namespace Welbeza.ProcessManager
{
    /// <summary>Node names of the process XML (WORKFLOWPROCESS with its activities and transitions).</summary>
    public class ProcessSchema
    {
        /// <summary>
        /// Each value is an exact upper-case node name, and XML node names are case-sensitive, so a
        /// value must match the process XML letter for letter.
        /// </summary>
        public const string XN_WORKFLOWPROCESS = "WORKFLOWPROCESS";
        public const string XN_PROCESS_INFORMATION = "PROCESS_INFORMATION";
        public const string XN_WORKFLOWPROCESSINFO = "WORKFLOWPROCESSINFO";
        public const string XN_WORKFLOWPROCESSINFO_DURATION = "DURATION";
        public const string XN_WORKFLOWPROCESSINFO_OFFSET = "OFFSET";
        public const string XN_WORKFLOWPROCESSINFO_STARTDATELOCKED = "STARTDATELOCKED";
        public const string XN_PROCESS_ACTIVITY = "PROCESS_ACTIVITY";
        public const string XN_PROCESS_TRANSITION = "PROCESS_TRANSITION";
        public const string XN_ACTIVITY = "ACTIVITY";
        public const string XN_ACTIVITY_ACTIVITYID = "ACTIVITYID";
        public const string XN_ACTIVITY_STARTACTIVITY = "STARTACTIVITY";
        public const string XN_ACTIVITY_ENDACTIVITY = "ENDACTIVITY";
        public const string XN_ACTIVITY_INFORMATION = "ACTIVITY_INFORMATION";
        public const string XN_ACTIVITYINFORMATION = "ACTIVITYINFORMATION";
        public const string XN_SUBFLOWACTIVITY = "SUBFLOWACTIVITY";
        public const string XN_TRANSITION_FROMACTIVITY = "FROMACTIVITY";
        public const string XN_TRANSITION_TOACTIVITY = "TOACTIVITY";
        public const string XN_STARTDATE = "STARTDATE";
        public const string XN_DUEDATE = "DUEDATE";
        public const string XN_DAY = "DAY";
        public const string XN_MONTH = "MONTH";
        public const string XN_YEAR = "YEAR";
    }
}
