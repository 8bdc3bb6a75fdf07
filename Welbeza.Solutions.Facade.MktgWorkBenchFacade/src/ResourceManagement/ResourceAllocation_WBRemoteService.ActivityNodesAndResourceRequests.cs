/*
 * Builds XML fragments for a resource workbench from navigator data. These are ACTIVITY elements
 * for a workflow-process hierarchy, REQUEST and ALLOCATION elements from resource request and
 * allocation nodes, and LEAVE elements from unavailability records. Each fragment is either
 * appended to a caller-owned XDocument or returned as a string. Activity elements are built
 * recursively, parent first, so each child's ID and name paths extend its ancestors'. A Hashtable
 * passed by ref keeps one element per workflow process ID. The other members send resource
 * requests to be created or deleted, push activity contributor updates, search for requested and
 * allocated hours per request, and shift dates held as yyyy/MM/dd strings.
 */
using System;
using System.Web;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Security;

using Welbeza.Solutions.Facade.ResourceManagementFacade;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.InfrastructureFacade;
using FluorineFx;
namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
    public partial class ResourceAllocation_WBRemoteService
    {

        #region Private functions


        /// <summary>
        /// Adds an ACTIVITY element for WorkflowProcessNode to xDoc_ActivityList, but first
        /// recurses into its parent workflow process, so ancestors are added before descendants.
        /// The recursion also fills the out paths with the ancestor chain before this level appends
        /// its own ID and name. Type picks the level: "TASK" gives Level 3 with task and request
        /// fields, "DELIVERABLE" gives Level 2 with deliverable fields, and anything else gives
        /// Level 1. Type must be non-null because it is upper-cased. The return value is always
        /// null, so results come back only through the ref document, the ref Hashtable and the out
        /// paths.
        /// </summary>
        private string PrepareWorkflowProcessActivityNode(XPathNavigator WorkflowProcessNode, string Type, string ProjectID, string ProjectTitle,
           string ProjectManager, string ActingProjectManager, string DeliverableManager, string DeliverableId, string DeliverableTitle,
           string DeliverableStatus, string DeliverableStartDate, string DeliverableDueDate,
            string ReqHours, string AllocatedHours, string Instructions, string ReqComments,
           ref Hashtable ActivitiesPorcessed, ref XDocument xDoc_ActivityList,
           out string WorkflowProcessIDPath, out string WorkflowProcessNamePath)
        {

            string strAnyOutputXml = null;
            // Out parameters must be assigned on every path; starting them empty means a node
            // without a parent ends up with paths holding only its own ID and name.
            WorkflowProcessIDPath = "";
            WorkflowProcessNamePath = "";

            if (WorkflowProcessNode != null)
            {
                // Each of these child elements is required: if one is missing, SelectSingleNode
                // returns null and the .Value access throws a NullReferenceException.
                string WorkflowProcessID = WorkflowProcessNode.SelectSingleNode("WORKFLOWPROCESSID").Value;
                string WorkflowProcessUniqueID = WorkflowProcessNode.SelectSingleNode("WORKFLOWPROCESSUNIQUEID").Value;
                string ProcessName = WorkflowProcessNode.SelectSingleNode("PROCESSNAME").Value;
                string StartDate = Helper.ConvertDateXMLToString(WorkflowProcessNode.SelectSingleNode("STARTDATE"));
                string DueDate = Helper.ConvertDateXMLToString(WorkflowProcessNode.SelectSingleNode("DUEDATE"));
                string Status = WorkflowProcessNode.SelectSingleNode("STATUS").Value;
                // ownerName is never changed, so every element's nomenclature attribute is written
                // as a single space, because a space follows it inside the quotes.
                string ownerName = "";
                // A ParentID of "0" marks an activity whose workflow process has neither parent
                // link checked below.
                string ParentID = "0";

                // Only ProcessName and Status go through EncodeSpecialCharacters here; the other
                // string parameters are put into the attribute values as they were passed in.
                Welbeza.Solutions.ALSolutionCommon.EncodeSpecialCharacters(ref ProcessName);
                Welbeza.Solutions.ALSolutionCommon.EncodeSpecialCharacters(ref Status);

                XPathNavigator ParentActivityNode = null;
                string ParentActivityType = "";

                // The deliverable-task link is tried first, and the project-deliverable link is
                // tried only when the first finds nothing, so a node with both links gets the
                // deliverable parent.
                if (String.IsNullOrEmpty(ParentActivityType))
                {
                    ParentActivityNode = WorkflowProcessNode.SelectSingleNode("DELIVERABLE_TASK/WORKFLOWPROCESS");
                    if (ParentActivityNode != null) ParentActivityType = "Deliverable";
                }
                if (String.IsNullOrEmpty(ParentActivityType))
                {
                    // "Project" is assigned even when this lookup also finds nothing; that is
                    // harmless because the recursion below runs only for a non-null
                    // ParentActivityNode.
                    ParentActivityNode = WorkflowProcessNode.SelectSingleNode("PROJECT_DELIVERABLE/WORKFLOWPROCESS");
                    ParentActivityType = "Project";
                }

                // The parent is processed with ParentActivityType rather than this call's Type, so
                // it becomes Level 2 for "Deliverable" or Level 1 for "Project". It writes its own
                // finished ID and name paths into the out parameters, which this call then
                // extends. The recursion stops at a node with neither parent link.
                if (ParentActivityNode != null)
                {
                    PrepareWorkflowProcessActivityNode(ParentActivityNode, ParentActivityType,
                    ProjectID, ProjectTitle, ProjectManager, ActingProjectManager, DeliverableManager, DeliverableId, DeliverableTitle,
                    DeliverableStatus, DeliverableStartDate, DeliverableDueDate,
                    ReqHours, AllocatedHours, Instructions, ReqComments,
                    ref ActivitiesPorcessed, ref xDoc_ActivityList,
                     out WorkflowProcessIDPath, out WorkflowProcessNamePath);

                    // The parent's ID is read after the recursion and becomes this element's
                    // parentid, which links child elements to the parent element added earlier.
                    ParentID = ParentActivityNode.SelectSingleNode("WORKFLOWPROCESSID").Value;
                }

                // activityName keeps the name before any project prefix is applied, so the name
                // attribute stays unprefixed while objectname may carry the ProjectID prefix.
                string activityName = ProcessName;

                // Example: a parent ID path of "100" and this ID "200" give "100.200". At a root,
                // "" becomes ".100", and the trim below removes the leading dot.
                WorkflowProcessIDPath = WorkflowProcessIDPath + "." + WorkflowProcessID;
                WorkflowProcessNamePath = WorkflowProcessNamePath + " | " + ProcessName;


                WorkflowProcessIDPath = WorkflowProcessIDPath.Trim('.');
                // Trace for a root named Plan: " | Plan" becomes "| Plan" after Trim(' '), then "
                // Plan" after Trim('|'), so one leading space remains. A child named Design then
                // gets " Plan | Design", which trims to "Plan | Design".
                WorkflowProcessNamePath = WorkflowProcessNamePath.Trim(' ').Trim('|');


                // For a project, the object name and the name path are prefixed with the project ID

                if (Type.ToUpper() == "PROJECT")
                {
                    ProcessName = ProjectID + " - " + ProcessName;
                    WorkflowProcessNamePath = ProjectID + " - " + WorkflowProcessNamePath;
                }

                if (Type.ToUpper() == "TASK")
                {
                    // Task level: TaskID comes from WORKFLOWPROCESSUNIQUEID, not the ID used for
                    // id. All values are concatenated into single-quoted attributes, so any value
                    // that breaks the markup makes the later XElement.Parse throw.
                    strAnyOutputXml = "<ACTIVITY id='" + WorkflowProcessID + "' name='" + activityName +
                        "' objectname='" + ProcessName + "' parentid='" + ParentID +
                        "' inmarketdate='" + StartDate + "' startdate='" + StartDate + "' enddate='" + DueDate +
                        "' owner='' nomenclature='" + ownerName + " ' status='" + Status + "' IDPath ='" + WorkflowProcessIDPath + "' NamePath = '" + WorkflowProcessNamePath + "' Type='" + Type + "' ProjectID='" + ProjectID + "' ProjectTitle='" + ProjectTitle + "' ProjectManager='" + ProjectManager + "' ActingProjManager='" + ActingProjectManager + "' DeliverableManager='" + DeliverableManager + "' TaskID='" + WorkflowProcessUniqueID + "' TaskTitle='" + ProcessName + "' TaskStartDate='" + StartDate + "' TaskDueDate='" + DueDate + "' TaskStatus='" + Status + "' RequestedHours='" + ReqHours +
                        "' AllocatedHours='" + AllocatedHours + "' Instructions='" + Instructions + "' RequestComments='" + ReqComments + "' Level='3'></ACTIVITY>";
                }
                else if (Type.ToUpper() == "DELIVERABLE")
                {
                    // Deliverable level: the deliverable fields come from the parameters, not from
                    // the node. The DeliverableStatus attribute is written with a leading space
                    // before the status value.
                    strAnyOutputXml = "<ACTIVITY id='" + WorkflowProcessID + "' name='" + activityName +
                        "' objectname='" + ProcessName + "' parentid='" + ParentID +
                        "' inmarketdate='" + StartDate + "' startdate='" + StartDate + "' enddate='" + DueDate +
                        "' owner='' nomenclature='" + ownerName + " ' status='" + Status + "' IDPath ='" + WorkflowProcessIDPath + "' NamePath = '" + WorkflowProcessNamePath + "' Type='" + Type + "' ProjectID='" + ProjectID + "' ProjectTitle='" + ProjectTitle + "' ProjectManager='" + ProjectManager + "' ActingProjManager='" + ActingProjectManager + "' DeliverableManager='" + DeliverableManager + "' DeliverableId='" + DeliverableId + "' DeliverableTitle='" + DeliverableTitle + "' DeliverableStartDate='" + DeliverableStartDate + "' DeliverableDueDate='" + DeliverableDueDate + "' DeliverableStatus=' " + DeliverableStatus +
                        "' Level='2'></ACTIVITY>";
                }
                else
                {
                    // Project level: this element carries only the project and manager fields,
                    // with no deliverable, task or hours attributes.
                    strAnyOutputXml = "<ACTIVITY id='" + WorkflowProcessID + "' name='" + activityName +
                                            "' objectname='" + ProcessName + "' parentid='" + ParentID +
                                            "' inmarketdate='" + StartDate + "' startdate='" + StartDate + "' enddate='" + DueDate +
                                            "' owner='' nomenclature='" + ownerName + " ' status='" + Status + "' IDPath ='" + WorkflowProcessIDPath + "' NamePath = '" + WorkflowProcessNamePath + "' Type='" + Type + "' ProjectID='" + ProjectID + "' ProjectTitle='" + ProjectTitle + "' ProjectManager='" + ProjectManager + "' ActingProjManager='" + ActingProjectManager + "' DeliverableManager='" + DeliverableManager+ "' Level='1'></ACTIVITY>";
                }

                // The Hashtable is shared across calls that build one activity list. A process
                // reached again, for example a parent shared by several tasks, is added only the
                // first time, and the element built on later visits is dropped. The recursion to
                // its ancestors still runs on every visit.
                if (!ActivitiesPorcessed.ContainsKey(WorkflowProcessID))
                {
                    xDoc_ActivityList.Root.Add(XElement.Parse(strAnyOutputXml));
                    ActivitiesPorcessed.Add(WorkflowProcessID, "");
                }

            }

            return null;
        }

        /// <summary>
        /// Reads an optional resource-category filter from the session's personalization XML and
        /// passes it to the common service. The second argument is false for a read-only view and
        /// true otherwise. With no personalization XML or no filter, an empty string is passed.
        /// </summary>
        private string GetAllResourceCategories(Session session,CommonService serviceObj)
        {
            string strAnyOutputXml = null;
            string personalizationXml = session.PersonalizationXML;

            string resCatID = "";

            if (!String.IsNullOrEmpty(personalizationXml))
            {
                XDocument xDocPersonalization = XDocument.Parse(personalizationXml);
                // The filter is a Filter element directly under the root whose Name attribute is
                // RESCATID; a missing element leaves resCatID empty.
                XElement xnResCatID = xDocPersonalization.Root.XPathSelectElement("Filter[@Name='RESCATID']");

                if (xnResCatID != null)
                {
                    resCatID = xnResCatID.Value;
                    // The value is wrapped in commas, so "5" becomes ",5,", and a stored "5,7"
                    // becomes ",5,7,".
                    resCatID = "," + resCatID + ",";
                }
            }

            if (session.IsReadOnlyView == true)
            {
                strAnyOutputXml = serviceObj.GetAllResourceCategories(resCatID, false);
            }
            else
            {
                strAnyOutputXml = serviceObj.GetAllResourceCategories(resCatID, true);
            }

            return strAnyOutputXml;
        }

        /// <summary>
        /// Returns a REQUEST element string for one resource request and adds every activity linked
        /// to it to ActIDList. The percentcomplete attribute is always empty. If several activities
        /// are linked, activityid holds the last one iterated. With none, it is empty, because a
        /// null string concatenates as "".
        /// </summary>
        private string GetRequestNode(XPathNavigator RequestNode, string ResCatID, ref string ActIDList)
        {
            // These children are required, as a missing one throws on .Value.
            string RequestID = RequestNode.SelectSingleNode("RESOURCEREQUESTID").Value;
            string Allocation = RequestNode.SelectSingleNode("ALLOCATION").Value;
            string Comments = RequestNode.SelectSingleNode("COMMENTS").Value;
            string percentageAllocation = "";
            string ActID = null;
            ALSolutionCommon.EncodeSpecialCharacters(ref Comments);
            string StartDate = Helper.ConvertDateXMLToString(RequestNode.SelectSingleNode("FROMDATE"));
            string EndDate = Helper.ConvertDateXMLToString(RequestNode.SelectSingleNode("TODATE"));
            string unitofmeasure = RequestNode.SelectSingleNode("UNITOFMEASURE").Value;
            string requestStatus = RequestNode.SelectSingleNode("STATUS").Value;
            string requestString = null;

            XPathNodeIterator EDGE_ActivityNode = RequestNode.Select("ACTIVITY_RESOURCEREQUEST/ACTIVITY");

            while (EDGE_ActivityNode.MoveNext())
            {
                XPathNavigator ActivityNode = EDGE_ActivityNode.Current;
                ActID = ActivityNode.SelectSingleNode("ACTIVITYID").Value;
                // ActIDList holds entries as " id,". For example, "" becomes " 12," and then " 12,
                // 34,". The leading space and trailing comma stop 12 from matching an existing "
                // 112," entry, and a repeated ID is not appended again.
                if (ActIDList.IndexOf(" " + ActID + ",") < 0) ActIDList = ActIDList + " " + ActID + ",";
            }
            requestString = "<REQUEST id='" + RequestID + "' activityid='" + ActID +
                                        "' resourcecatid='" + ResCatID + "' percentcomplete='" + percentageAllocation +
                                        "' startdate='" + StartDate + "' enddate='" + EndDate + "' allocation='" + Allocation + "' comments='" + Comments + "' status='" +
                                        requestStatus + "' unitofmeasure='" + unitofmeasure + "'></REQUEST>";
            return requestString;
        }

        /// <summary>
        /// Returns an ALLOCATION element string for one allocation, or null in either of two cases:
        /// the allocation has no linked resource request, or no activity ID or request ID was
        /// found. Linked activity IDs are still added to ActIDList before that second check.
        /// </summary>
        private string GetAllocationNode(XPathNavigator AllocationNode, string ResDefID, ref string ActIDList)
        {
            // This returns before any required child is read, so allocations without a request
            // never throw here and never add activity IDs.
            if (AllocationNode.SelectSingleNode("RESREQUEST_ALLOCATION/RESOURCEREQUEST") == null) return null;

            string percentComplete = "";
            string requestID = "";
            string resCatID = null;
            string allocationString = null;

            string allocationID = AllocationNode.SelectSingleNode("ALLOCATIONID").Value;
            string Allocation = AllocationNode.SelectSingleNode("ALLOCATION").Value;
            string hrsPerDay = AllocationNode.SelectSingleNode("HOURSPERDAY").Value;
            string Comments = AllocationNode.SelectSingleNode("COMMENTS").Value;
            ALSolutionCommon.EncodeSpecialCharacters(ref Comments);

            // percentcomplete falls back to the ALLOCATION value. For example, ALLOCATION 8 with
            // no PERCENTAGEALLOCATION child gives percentcomplete='8'.
            percentComplete = Allocation;

            if (AllocationNode.SelectSingleNode("PERCENTAGEALLOCATION") != null)
                percentComplete = AllocationNode.SelectSingleNode("PERCENTAGEALLOCATION").Value;

            string StartDate = Helper.ConvertDateXMLToString(AllocationNode.SelectSingleNode("FROMDATE"));
            string EndDate = Helper.ConvertDateXMLToString(AllocationNode.SelectSingleNode("TODATE"));

            // This is the same accumulation as in GetRequestNode: every linked activity ID goes
            // into ActIDList, and ActID keeps the last one iterated.
            XPathNodeIterator EDGE_ActivityNode = AllocationNode.Select("ACTIVITY_ALLOCATION/ACTIVITY");
            string ActID = null;
            while (EDGE_ActivityNode.MoveNext())
            {
                XPathNavigator ActivityNode = EDGE_ActivityNode.Current;
                ActID = ActivityNode.SelectSingleNode("ACTIVITYID").Value;
                if (ActIDList.IndexOf(" " + ActID + ",") < 0) ActIDList = ActIDList + " " + ActID + ",";
            }

            // requestID stays "" when the request has no RESOURCEREQUESTID child, and that
            // suppresses the element below.
            if (AllocationNode.SelectSingleNode("RESREQUEST_ALLOCATION/RESOURCEREQUEST/RESOURCEREQUESTID") != null)
                requestID = AllocationNode.SelectSingleNode("RESREQUEST_ALLOCATION/RESOURCEREQUEST/RESOURCEREQUESTID").Value;

            // A missing category leaves resCatID null, which is written as an empty resourcecatid
            // attribute.
            if (AllocationNode.SelectSingleNode("RESREQUEST_ALLOCATION/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATID") != null)
                resCatID = AllocationNode.SelectSingleNode("RESREQUEST_ALLOCATION/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATID").Value;

            // Both an activity and a request ID are needed; otherwise allocationString stays null
            // and null is returned.
            if (!String.IsNullOrEmpty(ActID) && !String.IsNullOrEmpty(requestID))
            {
                allocationString = "<ALLOCATION id='" + allocationID +
                                            "' activityid='" + ActID +
                                            "' resourcecatid='" + resCatID +
                                            "' resourcedefid='" + ResDefID +
                                            "' percentcomplete='" + percentComplete +
                                            "' startdate='" + StartDate +
                                            "' enddate='" + EndDate +
                                            "' allocation='" + Allocation +
                                            "' comments='" + Comments +
                                            "' hoursperday='" + hrsPerDay +
                                            "' requestid='" + requestID + "'></ALLOCATION>";
            }
            return allocationString;
        }

       

        /// <summary>
        /// Appends one LEAVE element per UNAVAILABILITY linked to the resource definition onto the
        /// root of xDoc_Unavailibility, so that document must already have a root element. Every
        /// child read in the loop is required and throws if missing.
        /// </summary>
        private void AddResourceUnavailabilty(XPathNavigator ResourceDefNode, string ResDefID, ref XDocument xDoc_Unavailibility)
        {
            string unavailabilityID = null;
            string FromDate = null;
            string ToDate = null;
            string Reason = null;
            string IsPartial = null;
            string UnavailHrs = null;
            StringBuilder sbLeave = null;

            XPathNodeIterator RESDEF_UNAVAILABILITY_UNAVAILABILITY_NODE = ResourceDefNode.Select("RESOURCEDEF_UNAVAILABILITY/UNAVAILABILITY");

            while (RESDEF_UNAVAILABILITY_UNAVAILABILITY_NODE.MoveNext())
            {
                XPathNavigator UnavailabilityNode = RESDEF_UNAVAILABILITY_UNAVAILABILITY_NODE.Current;

                unavailabilityID = UnavailabilityNode.SelectSingleNode("UNAVAILABILITYID").Value;
                FromDate = Helper.ConvertDateXMLToString(UnavailabilityNode.SelectSingleNode("FROMDATE"));
                ToDate = Helper.ConvertDateXMLToString(UnavailabilityNode.SelectSingleNode("TODATE"));
                Reason = UnavailabilityNode.SelectSingleNode("REASON").Value;
                IsPartial = UnavailabilityNode.SelectSingleNode("ISPARTIAL").Value;
                UnavailHrs = UnavailabilityNode.SelectSingleNode("UNAVAILHRS").Value;
                // An empty UNAVAILHRS becomes "0", so the unavailhrs attribute is never empty.
                if (String.IsNullOrEmpty(UnavailHrs)) UnavailHrs = "0";
                ALSolutionCommon.EncodeSpecialCharacters(ref Reason);

                sbLeave = new StringBuilder();
                // Only Reason is passed through EncodeSpecialCharacters before formatting; the ID,
                // dates and IsPartial go into the single-quoted attributes as read.
                sbLeave.AppendFormat("<LEAVE id='{0}' resourcedefid='{1}' startdate='{2}' enddate='{3}' reason='{4}' ispartial='{5}' unavailhrs='{6}'></LEAVE>",
                                    unavailabilityID, ResDefID, FromDate, ToDate, Reason, IsPartial, UnavailHrs);

                xDoc_Unavailibility.Root.Add(XElement.Parse(sbLeave.ToString()));
            }

        }

        
        /// <summary>
        /// For each activity ID in ActivityContributor.ActivityContributorList, sends the
        /// contributor's XML through UpdateEntityInstance. A null result counts as success, and the
        /// matching ACTIVITY element in the passed list is then marked: NewPrimaryContributorID is
        /// removed and PrimaryContributorID is set. The list must hold an ACTIVITY element with
        /// each such id for the attribute calls to work.
        /// </summary>
        private void UpdateActivityContributor(ref XmlNode ActivityPrimaryContributorXmlList)
        {
            string activityContributorXml = null, updateResult = null;
            // One facade instance, built from this service's session, user, tenant and language,
            // is reused for every update in the loop.
            InfrastructureFacadeClass objInfraFacadeService = new InfrastructureFacadeClass(this.SessionID, this.UserID, this.TenantName, this.Language);

            foreach (string activityID in ActivityContributor.ActivityContributorList.Keys)
            {
                ActivityContributor currActivityContributor = ActivityContributor.GetActivityContributor(activityID);
                if (currActivityContributor != null)
                {
                    XmlElement ActXmlNode = (XmlElement)ActivityPrimaryContributorXmlList.SelectSingleNode("ACTIVITY[@id='" + activityID + "']");
                    activityContributorXml = currActivityContributor.GetActivityContributorXml();
                    if (!String.IsNullOrEmpty(activityContributorXml))
                        updateResult = objInfraFacadeService.UpdateEntityInstance(ref activityContributorXml);
                        
                    // A null result counts as success, so the element's pending
                    // NewPrimaryContributorID is replaced by the stored PrimaryContributorID.
                    if (updateResult == null)
                    {
                        if (ActXmlNode.HasAttribute("NewPrimaryContributorID")) ActXmlNode.RemoveAttribute("NewPrimaryContributorID");
                        ActXmlNode.SetAttribute("PrimaryContributorID", currActivityContributor.PrimaryContributor);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one resource request for an activity and resource category, with a freshly
        /// generated ID, and returns the service's output XML. Unit, comments, status and request
        /// type are fixed to HOUR, "comments", REQUESTED and WORKBENCH_EXECUTION. StartDate and
        /// EndDate are converted through Helper.ConvertStringToDateXML.
        /// </summary>
        public string CreatActitvityResourceRequest(string ActivityID, string ResourceCatID, string StartDate, string EndDate, string Allocation)
        {
            string strAnyOutputXml = null;

            ulong ResourceRequestId = 0;
            // GenerateUniqueID writes the new ID into ResourceRequestId through the ref parameter,
            // replacing the initial 0.
            Welbeza.ALCommon.GenerateUniqueID(ref ResourceRequestId);

            StringBuilder XMLBody = new StringBuilder(512);

            XMLBody.Append("<RESOURCEREQUESTCOLLECTION>");
            XMLBody.Append("<RESOURCEREQUEST>");

            XMLBody.AppendFormat("<RESOURCEREQUESTID>{0}</RESOURCEREQUESTID>", ResourceRequestId.ToString());

            XMLBody.AppendFormat("<FROMDATE>{0}</FROMDATE>", Helper.ConvertStringToDateXML(StartDate));
            XMLBody.AppendFormat("<TODATE>{0}</TODATE>", Helper.ConvertStringToDateXML(EndDate));
            // SecurityElement.Escape turns <, >, &, " and ' into entities, so caller text cannot
            // break the element structure.
            XMLBody.AppendFormat("<ALLOCATION>{0}</ALLOCATION>", SecurityElement.Escape(Allocation));
            XMLBody.Append("<UNITOFMEASURE>HOUR</UNITOFMEASURE>");
            XMLBody.AppendFormat("<COMMENTS>{0}</COMMENTS>", "comments");
            XMLBody.AppendFormat("<STATUS>{0}</STATUS>", "REQUESTED");
            XMLBody.AppendFormat("<REQUESTTYPE>{0}</REQUESTTYPE>", "WORKBENCH_EXECUTION");
            // The category and activity are linked only by writing their IDs as the text of these
            // relation elements.
            XMLBody.AppendFormat("<RESCAT_RESREQUEST TYPE='RELATION' PARENTID='True'>{0}</RESCAT_RESREQUEST>", SecurityElement.Escape(ResourceCatID));
            XMLBody.AppendFormat("<ACTIVITY_RESOURCEREQUEST TYPE='RELATION' PARENTID='True'>{0}</ACTIVITY_RESOURCEREQUEST>", SecurityElement.Escape(ActivityID));
            XMLBody.Append("</RESOURCEREQUEST>");
            XMLBody.Append("</RESOURCEREQUESTCOLLECTION>");

            string anyInputXml = XMLBody.ToString();

            ResourceRequest resReqService = new ResourceRequest(this.SessionID, this.UserID, this.TenantName, this.Language);

            strAnyOutputXml = resReqService.CreateResourceRequests(ref anyInputXml);

            return strAnyOutputXml;
        }

        /// <summary>
        /// Deletes one resource request by ID and returns the service's result. Here
        /// RESOURCEREQUESTID sits directly under the collection element, with no RESOURCEREQUEST
        /// wrapper as in the create message.
        /// </summary>
        public string DeleteActitiyResourceRequest(string ResourceRequestID)
        {
            StringBuilder XMLBody = new StringBuilder(512);

            XMLBody.Append("<RESOURCEREQUESTCOLLECTION>");
            XMLBody.AppendFormat("<RESOURCEREQUESTID>{0}</RESOURCEREQUESTID>", SecurityElement.Escape(ResourceRequestID));
            XMLBody.Append("</RESOURCEREQUESTCOLLECTION>");
                      
            string anyInputXml = XMLBody.ToString();
            ResourceRequest resReqService = new ResourceRequest(this.SessionID, this.UserID, this.TenantName, this.Language);
            return resReqService.DeleteResourceRequests(anyInputXml);
        }

       

        /// <summary>
        /// Parses startDateStr exactly as yyyy/MM/dd and moves it back toMonths months, where an
        /// empty toMonths means 0 and a non-numeric one throws. With MonthStart the result then
        /// snaps to day 1. Example: the 15th of month 3 with "2" gives the 15th of month 1, then
        /// the 1st. AddMonths clamps days, so the 31st of month 3 minus one month becomes the last
        /// day of month 2.
        /// </summary>
        private string GetStartDate(string startDateStr, string toMonths, bool MonthStart)
        {
            // In the format, '/' stands for the current culture's date separator, for both this
            // parse and the output string.
            DateTime currDateTime = DateTime.ParseExact(startDateStr, "yyyy/MM/dd", null);
            if (String.IsNullOrEmpty(toMonths)) toMonths = "0";

            DateTime startDate;
            if (MonthStart)
            {
                startDate = currDateTime.AddMonths(Int32.Parse(toMonths) * -1);
                startDate = new DateTime(startDate.Year, startDate.Month, 1);
            }
            else
                startDate = currDateTime.AddMonths(Int32.Parse(toMonths) * -1);

            return startDate.ToString("yyyy/MM/dd");
        }

        /// <summary>
        /// With MonthEnd, moves forward toMonths minus one months and snaps to that month's last
        /// day, so the range ends at the close of the toMonths-th month counting the start month.
        /// Example: the 10th of month 1 with "3" gives the last day of month 3, and "0" gives the
        /// last day of the previous month. Without MonthEnd, it adds the full toMonths months.
        /// </summary>
        private string GetEndDate(string startDateStr, string toMonths, bool MonthEnd)
        {
            DateTime currDateTime = DateTime.ParseExact(startDateStr, "yyyy/MM/dd", null);
            if (String.IsNullOrEmpty(toMonths)) toMonths = "0";

            DateTime endDate;
            if (MonthEnd)
            {
                endDate = currDateTime.AddMonths(Int32.Parse(toMonths) - 1);
                endDate = new DateTime(endDate.Year, endDate.Month, DateTime.DaysInMonth(endDate.Year, endDate.Month));
            }
            else
                endDate = currDateTime.AddMonths(Int32.Parse(toMonths));
            return endDate.ToString("yyyy/MM/dd");
        }

        /// <summary>
        /// Returns the day before; AddDays handles rolling back across month and year boundaries.
        /// </summary>
        private string GetPreviousDate(string startDateStr)
        {
            DateTime currDateTime = DateTime.ParseExact(startDateStr, "yyyy/MM/dd", null);
            return currDateTime.AddDays(-1).ToString("yyyy/MM/dd");
        }
        /// <summary>
        /// Returns the day after, rolling over month and year ends in the same way.
        /// </summary>
        private string GetNextDate(string startDateStr)
        {
            DateTime currDateTime = DateTime.ParseExact(startDateStr, "yyyy/MM/dd", null);
            return currDateTime.AddDays(1).ToString("yyyy/MM/dd");
        }


        /// <summary>
        /// Searches RESOURCEREQUEST entities whose IDs are in RequestList, selecting each request's
        /// ALLOCATION and, through RESREQUEST_ALLOCATION, each allocation's ID and ALLOCATION.
        /// Returns a dictionary keyed by request ID. The result is null when the search returns a
        /// non-empty string or when no request matches.
        /// </summary>
        private Dictionary<string, RequestAllocation> GetRequestedHoursForRequests(string RequestList)
        {
            // anyOutPutXML receives the method's return value; anyOutputXML receives the result
            // data through the ref parameter.
            string anyOutPutXML = null;
            string anyOutputXML = null;

            StringBuilder sbSearchXML = null;
            SearchConfiguration objSearchService = null;

            XPathDocument doc = null;
            XPathNodeIterator resRequstNodes = null;
            XPathNodeIterator allocationNodes = null;
            Dictionary<string, RequestAllocation> htRequestAllocation = null;
            RequestAllocation currRequestAllocation = null;

            sbSearchXML = new StringBuilder(500);

            sbSearchXML.Append("<SEARCH>\r\n" +
                                    "<TARGETOBJECT>RESOURCEREQUEST</TARGETOBJECT>\r\n" +
                                    "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
                                    "<AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>\r\n" +
                                    "<SEARCHALLFACETS>False</SEARCHALLFACETS>\r\n");

            sbSearchXML.Append("<SESSIONINFO SessionID='" + this.SessionID + "' UserID='" + this.UserID + "' TenantName='" + this.TenantName + "' Language='" + this.Language + "'/>\r\n");

            sbSearchXML.Append("<TARGETENTITY>\r\n" +
                                        "<SELECTLIST>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                                "<FIELDNAME>RESOURCEREQUESTID</FIELDNAME>\r\n" +
                                                "<ALIAS>RESOURCEREQUESTID</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                                "<FIELDNAME>ALLOCATION</FIELDNAME>\r\n" +
                                                "<ALIAS>ALLOCATION</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                        "</SELECTLIST>\r\n" +
                                        "<PRIVILEGENAME>READ</PRIVILEGENAME>\r\n");

            sbSearchXML.Append("<FILTERLIST>\r\n" +
                                               "<FILTER>\r\n" +
                                                    "<FILTERID>1</FILTERID>\r\n" +
                                                    "<EXPRESSION>RESOURCEREQUESTID</EXPRESSION>\r\n" +
                                                    "<OPERATOR>IN</OPERATOR>\r\n" +
                                                    "<EXPRESSIONVALUE>(" + SecurityElement.Escape(RequestList) + ")</EXPRESSIONVALUE>\r\n" +
                                                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                               "</FILTER>\r\n" +
                                        "</FILTERLIST>\r\n");

            sbSearchXML.Append("<RELATIONSHIP NAME='RESREQUEST_ALLOCATION'>\r\n" +
                                    "<SELECTLIST>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                                    "<FIELDNAME>ALLOCATIONID</FIELDNAME>\r\n" +
                                                    "<ALIAS>ALLOCATIONID</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                                    "<FIELDNAME>ALLOCATION</FIELDNAME>\r\n" +
                                                    "<ALIAS>ALLOCATION</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                    "</SELECTLIST>\r\n" +
                                "</RELATIONSHIP>\r\n");

            sbSearchXML.Append("</TARGETENTITY>\r\n" +
                                        "</SEARCH>");

            objSearchService = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.Language);
            // Only when the returned string is null or empty is the ref output parsed. Any other
            // return skips parsing and yields null.
            anyOutPutXML = objSearchService.GetHierarchialData(sbSearchXML.ToString(), ref anyOutputXML);



            if (String.IsNullOrEmpty(anyOutPutXML))
            {
                doc = new XPathDocument(new StringReader(anyOutputXML));
                resRequstNodes = doc.CreateNavigator().Select("RESOURCEREQUESTCOLLECTION/RESOURCEREQUEST");
                // The dictionary is created only when at least one request matched, so zero
                // matches also returns null rather than an empty dictionary.
                if (resRequstNodes.Count > 0) htRequestAllocation = new Dictionary<string, RequestAllocation>();
                while (resRequstNodes.MoveNext())
                {
                    allocationNodes = resRequstNodes.Current.Select("RESREQUEST_ALLOCATION/ALLOCATION");
                    // Each RequestAllocation starts from the request's own ALLOCATION value and
                    // then receives every linked allocation's ID and ALLOCATION value.
                    currRequestAllocation = new RequestAllocation(resRequstNodes.Current.SelectSingleNode("ALLOCATION").Value);
                    while (allocationNodes.MoveNext())
                    {
                        currRequestAllocation.AddAllocation(allocationNodes.Current.SelectSingleNode("ALLOCATIONID").Value, allocationNodes.Current.SelectSingleNode("ALLOCATION").Value);
                    }
                    // If a request ID occurs twice in the output, the first entry is kept and
                    // later ones are ignored.
                    if (!htRequestAllocation.ContainsKey(resRequstNodes.Current.SelectSingleNode("RESOURCEREQUESTID").Value))
                        htRequestAllocation.Add(resRequstNodes.Current.SelectSingleNode("RESOURCEREQUESTID").Value, currRequestAllocation);
                }
                return htRequestAllocation;
            }
            return null;

        }




        #endregion private functions


    }
}
