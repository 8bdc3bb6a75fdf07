/*
 * Decides from a task's workflow XML whether the task must be re-initiated, and forwards
 * re-initiation requests to the ALMarketingWorkBenchWS web service. ReInitiateRequired parses the
 * XML and reads the process status. Only for an active process does it count manual activities, in
 * a status chosen by task type and route method. ReInitiateTask sets the service proxy's URL, then
 * passes the task ID and type through. The two methods share no state.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALMarketingWorkBenchWS;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    /// <summary>
    /// Summary description for MktgWorkBenchFacadeClass.
    /// </summary>
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        #region Custom Ref. No - 19.05.2009
        // 19.05.2009 - Custom Ref. No.
        #endregion
        #region X.ReInitiateRequired
        public bool ReInitiateRequired(string TaskXML, string TaskType)
        {
            // False stays the answer for inactive processes and for task types the switch does not
            // list.
            bool reInitRequired = false;
            XPathDocument Doc = null;
            XPathNavigator workFlowProcessNav;
            XPathNodeIterator InitiateIterator;
            string strTaskStatus = null;
            string strRouteMethod = null;
            Doc = new XPathDocument(new StringReader(TaskXML));
            // The root must be WORKFLOWPROCESS with a STATUS child; if either is absent,
            // SelectSingleNode returns null and reading Value throws a NullReferenceException.
            workFlowProcessNav = Doc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS");
            strTaskStatus = workFlowProcessNav.SelectSingleNode("STATUS").Value;
            // ToUpper makes the check case-insensitive, so "Active" and "ACTIVE" both pass.
            if (strTaskStatus.ToUpper() == "ACTIVE")
            {
                switch (TaskType.ToUpper())
                {
                    case "ASSIGNMENT":
                        // An assignment needs re-initiating when no manual activity is still
                        // Active; for example, three manual activities with none Active gives
                        // true.
                        InitiateIterator = workFlowProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY[TASKTYPE='TaskManual' and STATUS='Active']");
                        if (InitiateIterator.Count == 0)
                            reInitRequired = true;
                        break;
                    case "GATHERINFORMATION":
                    case "DISCUSSION":
                    case "TRACKING":
                        // These types need it as soon as one or more manual activities are still
                        // New.
                        InitiateIterator = workFlowProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY[TASKTYPE='TaskManual' and STATUS='New']");
                        if (InitiateIterator.Count >= 1)
                            reInitRequired = true;
                        break;
                    case "ROUTE":
                    case "MULTI-FILEROUTE":
                        // Simultaneous routes use the New test above, while any other route method
                        // uses the assignment's Active test; a missing ROUTEMETHOD node throws.
                        strRouteMethod = workFlowProcessNav.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD").Value;
                        if (strRouteMethod.ToUpper() == "SIMULTANEOUS")
                        {
                            InitiateIterator = workFlowProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY[TASKTYPE='TaskManual' and STATUS='New']");
                            if (InitiateIterator.Count >= 1)
                                reInitRequired = true;
                        }
                        else
                        {
                            InitiateIterator = workFlowProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY[TASKTYPE='TaskManual' and STATUS='Active']");
                            if (InitiateIterator.Count == 0)
                                reInitRequired = true;
                        }
                        break;
                    case "WEBSERVICE":
                        // 19.05.2009 - Custom Ref. No.
                        break;
                }
            }
            return reInitRequired;
        }
        #endregion

        #region Custom Ref. No - 19.05.2009
        // 19.05.2009 - Custom Ref. No.
        /// <summary>
        /// ReInitiateTask: Calls ReInitiateTask() method of the ALMarketingWorkBenchWS web service
        /// </summary>
        public string ReInitiateTask(string TaskID, string TaskType)
        {
            string RtnValue = null;
            // The URL is set before each call, so the proxy targets whatever address the base
            // class returns at that moment.
            ALMktWorkbenchWSObj.Url = base.GetWebServiceURL("ALMarketingWorkBenchWS");
            RtnValue = ALMktWorkbenchWSObj.ReInitiateTask(TaskID, TaskType);
            return RtnValue;
        }
        #endregion
    }
}
