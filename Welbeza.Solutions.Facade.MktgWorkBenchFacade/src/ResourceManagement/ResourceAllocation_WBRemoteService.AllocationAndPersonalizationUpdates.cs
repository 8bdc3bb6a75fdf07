/*
 * Turns client XML into the update XML the resource request and resource definition layers accept,
 * saves it, and reports the generated IDs back. UpdateAllocations groups ALLOCATION elements by
 * request and writes one RESOURCEREQUEST per group with create, update and delete entries.
 * Alongside, it records contributor changes in ActivityContributor and notification data, and it
 * also saves an optional request comment. Contributor updates and step notifications run only when
 * every save returned null. PersonalizeCurrentView and PersonalizeSliderDates wrap values in a
 * FILTERLIST for CommonService, and UpdateUnAvailabilityForResource builds a RESOURCEDEF with
 * unavailability entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.IO;
using System.Security;
using Welbeza;
using FluorineFx;
using Welbeza.Solutions.Facade.ResourceManagementFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
    public partial class ResourceAllocation_WBRemoteService
    {
        /// <summary>
        /// Expects a DATA root with ALLOCATIONLIST, ACTIVITYPRIMARYCONTRIBUTORLIST and REQUESTLIST
        /// children. On success it returns RESULT holding an ALLOCATIONLIST that maps each client
        /// id to its new OMID, plus the updated activity list. On any failure it returns
        /// RESULT/ERROR.
        /// </summary>
        public string UpdateAllocations(string AllocationXML, Session session)
        {
            // These class fields must be filled first, because the ResourceRequest and
            // ResourceAllocation objects created below are built from them rather than from the
            // session.
            SessionID = session.SessionID;
            UserID = session.UserID;
            Language = session.Language;
            TenantName = session.Tenant;
            SolutionName = session.SolutionName;

            string strResult = null;
            string sOMID = null;
            string strModifiedXML = null;
            ResourceRequest objResourceRequest = null;
            ResourceAllocation objResourceAllocation = null;
            Hashtable htOMIDs = null;
            UInt64 uiOMID = 0;
            string allocIDList = null;
            string sRequestID = null;
            string strOpn = null;
            string sDisassociatedAllocationsXml = null;
            Dictionary<string, RequestAllocation> reqAllocs = null;
            XmlNode oActivityList = null;
            // Keyed by activity id. It collects the task id and resource-def user ids of
            // allocations created on ACTIVE activities, and it is read only after the saves
            // succeed.
            Dictionary<string, NotificationData> notifData = new Dictionary<string, NotificationData>();

            #region "Update Resource Allocation"

            try
            {
                //Initialising the activity contributor hash
                ActivityContributor.Init();
                //POST ActivityList XML. Need to convert this XML to something which the TMS layer accepts.
                if (!string.IsNullOrEmpty(AllocationXML))
                {
                    #region "Updation of Allocations and getting the Omids"

                    XmlDocument oActivityListXML = new XmlDocument();
                    // Malformed XML makes LoadXml throw, and the catch at the end turns that into
                    // a RESULT/ERROR holding the exception message.
                    oActivityListXML.LoadXml(AllocationXML);
                    // This is a live node of oActivityListXML. ACTIVITY elements appended to it
                    // below show up in the OuterXml returned to the caller.
                    oActivityList = oActivityListXML.SelectSingleNode("DATA/ACTIVITYPRIMARYCONTRIBUTORLIST");
                    objResourceRequest = new ResourceRequest(SessionID, UserID, TenantName, Language);
                    objResourceAllocation = new ResourceAllocation(SessionID, UserID, TenantName, Language);

                    // ALLOCATIONLIST is re-parsed as an XDocument so LINQ grouping can be used. If
                    // the element is missing, SelectSingleNode gives null and OuterXml throws,
                    // which lands in the catch.
                    XDocument oParsedAllocationXML = XDocument.Parse(oActivityListXML.SelectSingleNode("DATA/ALLOCATIONLIST").OuterXml);

                    // Distinct here compares XAttribute objects by reference, so equal request ids
                    // are not merged by it. The Split/Contains check in the loop below does that
                    // instead: requestid values 7, 7, 9 give allocIDList "7,9".
                    var reqData = (from reqid in oParsedAllocationXML.Root.XPathSelectElements("ALLOCATION")
                                   select reqid.Attribute("requestid")).Distinct();

                    // To get demarcation allocation hours.
                    foreach (XAttribute reqid in reqData)
                    {
                        // An ALLOCATION without a requestid attribute yields null and is skipped
                        // when building the id list.
                        if (reqid!=null)
                        {
                            if(string.IsNullOrEmpty(allocIDList))
                                allocIDList = reqid.Value;
                            else if (!allocIDList.Split(',').Contains(reqid.Value))
                                allocIDList = allocIDList + "," + reqid.Value;
                        }
                    }
                    
                    // reqAllocs stays null when no request id was found. Each branch below indexes
                    // it by sRequestID, which throws KeyNotFoundException for an id the dictionary
                    // lacks.
                    if (!string.IsNullOrEmpty(allocIDList))
                        reqAllocs = GetRequestedHoursForRequests(allocIDList);

                    IEnumerable<XElement> strCompanyQuery = oParsedAllocationXML.Root.XPathSelectElements("ALLOCATION");

                    // Unlike the id loop above, an ALLOCATION lacking requestid makes .Value throw
                    // here, once the query is enumerated. The catch reports it as an error.
                    var reqResult = from item in strCompanyQuery
                                    group item by item.Attribute("requestid").Value
                                        into groupData
                                        select new GroupByQueryResult
                                        {
                                            GroupByColumnValue = groupData.Key,
                                            groupData = groupData
                                        };

                    StringBuilder rooXML = new StringBuilder(); ;

                    // A LINQ query is never null. The length check runs the grouping, and when
                    // ALLOCATIONLIST has no ALLOCATION children, nothing is saved and strResult
                    // stays null.
                    if (reqResult != null)
                    {
                        if (reqResult.ToArray().Length > 0)
                        {
                            // Maps the client's temporary id to the generated OMID for created
                            // allocations. Hashtable.Add throws if the same client id is created
                            // twice.
                            htOMIDs = new Hashtable();
                            rooXML.Append("<RESOURCEREQUESTCOLLECTION>");
                            foreach (GroupByQueryResult tasklistmodel in reqResult)
                            {
                                // Reset per request group so one request's disassociation XML is
                                // not appended to the next request.
                                strOpn = null;
                                sOMID = null;
                                sDisassociatedAllocationsXml = null;

                                // The cleaned id is used both as RESOURCEREQUESTID content and as
                                // the key into reqAllocs.
                                sRequestID = Welbeza.ALCommon.TrimAndReplaceSpecialChars(tasklistmodel.GroupByColumnValue);

                                rooXML.AppendFormat("<RESOURCEREQUEST><RESOURCEREQUESTID>{0}</RESOURCEREQUESTID>", sRequestID);
                                rooXML.Append("<RESREQUEST_ALLOCATION TYPE='RELATION'>");
                                foreach (XElement allocDet in tasklistmodel.groupData)
                                {

                                    // The operation attribute is required, and upper-casing lets
                                    // "create" match. Any other value writes no allocation XML,
                                    // but the ACTIVITY element is still looked up or created.
                                    strOpn = allocDet.Attribute("operation").Value.ToUpper();
                                    
                                    // A new allocation gets a fresh id from GenerateUniqueID.
                                    // Updates and deletes reuse the client's id as the existing
                                    // OMID.
                                    if (strOpn == "CREATE")
                                    {
                                        ALCommon.GenerateUniqueID(ref uiOMID);
                                        htOMIDs.Add(allocDet.Attribute("id").Value, uiOMID);
                                        sOMID = uiOMID.ToString();
                                    }
                                    else
                                        sOMID = allocDet.Attribute("id").Value;


                                    // Missing optional attributes become empty strings, so the XML
                                    // below gets empty elements rather than failing.
                                    string sActivityID = allocDet.Attribute("activityid") == null ? "" : allocDet.Attribute("activityid").Value;
                                    string sPercentage = allocDet.Attribute("percentcomplete") == null ? "" : allocDet.Attribute("percentcomplete").Value;
                                    string sStartDate = allocDet.Attribute("startdate") == null ? "" : allocDet.Attribute("startdate").Value;
                                    string sEndDate = allocDet.Attribute("enddate") == null ? "" : allocDet.Attribute("enddate").Value;
                                    string sResourceDefID = allocDet.Attribute("resourcedefid") == null ? "" : allocDet.Attribute("resourcedefid").Value;
                                    string sRescatID = allocDet.Attribute("rescatid") == null ? "" : allocDet.Attribute("rescatid").Value;
                                    string sAllocation = allocDet.Attribute("allocation") == null ? "" : allocDet.Attribute("allocation").Value;
                                    string sComments = allocDet.Attribute("comments") == null ? "" : allocDet.Attribute("comments").Value;
                                    string sHoursPerDay = allocDet.Attribute("hoursperday") == null ? "" : allocDet.Attribute("hoursperday").Value;
                                    string IsRequest = allocDet.Attribute("isrequest") == null ? "" : allocDet.Attribute("isrequest").Value;
                                    string sAllocThisResource = allocDet.Attribute("RDefUserID") == null ? "" : allocDet.Attribute("RDefUserID").Value;
                                    string sActivityStatus = allocDet.Attribute("activitystatus") == null ? "" : allocDet.Attribute("activitystatus").Value;

                                    string stepTaskID = allocDet.Attribute("taskId") == null ? "" : allocDet.Attribute("taskId").Value;

                                    // Finds this activity's entry in
                                    // ACTIVITYPRIMARYCONTRIBUTORLIST. The second switch reads
                                    // contributor attributes from it, and the entry is echoed back
                                    // in the result.
                                    XmlElement contributorElement = (XmlElement)oActivityList.SelectSingleNode("ACTIVITY[@id='" + sActivityID + "']");
                                    if (contributorElement == null)
                                    {
                                        // A newly added ACTIVITY carries only its id. It has no
                                        // contributor attributes, so the second switch makes no
                                        // contributor calls for it.
                                        contributorElement = oActivityList.OwnerDocument.CreateElement("ACTIVITY");
                                        contributorElement.SetAttribute("id", sActivityID);
                                        oActivityList.AppendChild(contributorElement);
                                    }
                                    switch (strOpn)
                                    {
                                        // A create writes a full allocation linked to the resource
                                        // definition and the activity through PARENTID relations.
                                        // The type is fixed to WORKBENCH_EXECUTION and the unit to
                                        // HOUR.
                                        case "CREATE":
                                            rooXML.Append("<ALLOCATION>");
                                            rooXML.AppendFormat("<ALLOCATIONID>{0}</ALLOCATIONID>", SecurityElement.Escape(sOMID));
                                            rooXML.AppendFormat("<RESOURCEDEFALLOCATION TYPE='RELATION' PARENTID='True'>{0}</RESOURCEDEFALLOCATION>", SecurityElement.Escape(sResourceDefID));
                                            rooXML.AppendFormat("<ACTIVITY_ALLOCATION TYPE='RELATION' PARENTID='True'>{0}</ACTIVITY_ALLOCATION>", SecurityElement.Escape(sActivityID));
                                            rooXML.Append("<ALLOCATIONTYPE>WORKBENCH_EXECUTION</ALLOCATIONTYPE>");
                                            rooXML.AppendFormat("<FROMDATE>{0}</FROMDATE>", Helper.ConvertStringToDateXML(sStartDate));
                                            rooXML.AppendFormat("<TODATE>{0}</TODATE>", Helper.ConvertStringToDateXML(sEndDate));
                                            rooXML.AppendFormat("<ALLOCATION>{0}</ALLOCATION>", SecurityElement.Escape(sAllocation));
                                            rooXML.Append("<UNITOFMEASURE>HOUR</UNITOFMEASURE>");
                                            // Comments go through TrimAndReplaceSpecialChars,
                                            // while the other values use SecurityElement.Escape.
                                            rooXML.AppendFormat("<COMMENTS>{0}</COMMENTS>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(sComments));
                                            rooXML.AppendFormat("<PERCENTAGEALLOCATION>{0}</PERCENTAGEALLOCATION>", SecurityElement.Escape(sPercentage));
                                            rooXML.AppendFormat("<HOURSPERDAY>{0}</HOURSPERDAY>", SecurityElement.Escape(sHoursPerDay));
                                            rooXML.Append("</ALLOCATION>");                                            
                                            // Records the RDefUserID value as a contributor of the
                                            // activity.
                                            ActivityContributor.AddContributor(sActivityID, sAllocThisResource);

                                            // Adds this allocation's hours to the request's tally,
                                            // which GetRequestStatus reads once the group is done.
                                            reqAllocs[sRequestID].AddAllocation(sOMID, sAllocation);

                                            // Only allocations on ACTIVE activities are notified.
                                            // Several creates on one activity share one entry:
                                            // their user ids accumulate, and TaskID ends up as the
                                            // last one seen.
                                            if (sActivityStatus.ToUpper() == "ACTIVE")
                                            {
                                                notifData.TryGetValue(sActivityID, out NotificationData nDataObj);
                                                if (nDataObj == null)
                                                {
                                                    nDataObj = new NotificationData();
                                                    notifData.Add(sActivityID, nDataObj); 
                                                }
                                                
                                                nDataObj.TaskID = stepTaskID;
                                                nDataObj.ActivityID = sActivityID;
                                                nDataObj.ResourceDefUserIDs.Add(sAllocThisResource);
                                            }

                                            break;
                                        // An update is flagged MODIFIED and carries only dates,
                                        // hours, comments, percentage and hours per day. Its
                                        // relations and contributors are left as they were.
                                        case "UPDATE":
                                            rooXML.Append("<ALLOCATION MODIFIED='True'>");
                                            rooXML.AppendFormat("<ALLOCATIONID>{0}</ALLOCATIONID>", SecurityElement.Escape(sOMID));
                                            rooXML.AppendFormat("<FROMDATE>{0}</FROMDATE>", Helper.ConvertStringToDateXML(sStartDate));
                                            rooXML.AppendFormat("<TODATE>{0}</TODATE>", Helper.ConvertStringToDateXML(sEndDate));
                                            rooXML.AppendFormat("<ALLOCATION>{0}</ALLOCATION>", SecurityElement.Escape(sAllocation));
                                            rooXML.AppendFormat("<COMMENTS>{0}</COMMENTS>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(sComments));
                                            rooXML.AppendFormat("<PERCENTAGEALLOCATION>{0}</PERCENTAGEALLOCATION>", SecurityElement.Escape(sPercentage));
                                            rooXML.AppendFormat("<HOURSPERDAY>{0}</HOURSPERDAY>", SecurityElement.Escape(sHoursPerDay));
                                            rooXML.Append("</ALLOCATION>");

                                            reqAllocs[sRequestID].AddAllocation(sOMID, sAllocation);

                                            break;
                                        // A delete disassociates the allocation from its resource
                                        // definition and activity.
                                        case "DELETE":
                                            rooXML.Append("<ALLOCATION MODIFIED='True'>");
                                            rooXML.AppendFormat("<ALLOCATIONID>{0}</ALLOCATIONID>", SecurityElement.Escape(sOMID));
                                            rooXML.AppendFormat("<RESOURCEDEFALLOCATION TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</RESOURCEDEFALLOCATION>", SecurityElement.Escape(sResourceDefID));
                                            rooXML.AppendFormat("<ACTIVITY_ALLOCATION TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</ACTIVITY_ALLOCATION>", SecurityElement.Escape(sActivityID));
                                            rooXML.Append("</ALLOCATION>");
                                            // Zero hours are recorded for a deleted allocation, so
                                            // it no longer counts toward the request's status.
                                            sAllocation = "0";
                                            ActivityContributor.RemoveContributor(sActivityID, sAllocThisResource);

                                            // Collected per request and appended after
                                            // RESREQUEST_ALLOCATION closes, so the request also
                                            // drops its link to each deleted allocation.
                                            sDisassociatedAllocationsXml = sDisassociatedAllocationsXml + "<RESREQUEST_ALLOCATION TYPE='RELATION' DISASSOCIATE='TRUE'>" + SecurityElement.Escape(sOMID) +
                                                        "</RESREQUEST_ALLOCATION>";
                                            reqAllocs[sRequestID].AddAllocation(sOMID, sAllocation);

                                            break;
                                    }

                                    // Applies primary-contributor data from the ACTIVITY entry.
                                    // Creates and updates set the current and new primary
                                    // contributor when present, while deletes remove the current
                                    // one.
                                    switch (strOpn)
                                    {
                                        case "CREATE":
                                            if (contributorElement.HasAttribute("PrimaryContributorID"))
                                                ActivityContributor.SetCurrentPrimaryContributor(sActivityID, contributorElement.GetAttribute("PrimaryContributorID"));
                                            if (contributorElement.HasAttribute("NewPrimaryContributorID"))
                                                ActivityContributor.SetNewPrimaryContributor(sActivityID, contributorElement.GetAttribute("NewPrimaryContributorID"));
                                            break;
                                        case "UPDATE":
                                            if (contributorElement.HasAttribute("PrimaryContributorID"))
                                                ActivityContributor.SetCurrentPrimaryContributor(sActivityID, contributorElement.GetAttribute("PrimaryContributorID"));
                                            if (contributorElement.HasAttribute("NewPrimaryContributorID"))
                                                ActivityContributor.SetNewPrimaryContributor(sActivityID, contributorElement.GetAttribute("NewPrimaryContributorID"));
                                            break;
                                        case "DELETE":
                                            if (contributorElement.HasAttribute("PrimaryContributorID"))
                                                ActivityContributor.RemovePrimaryContributor(sActivityID, contributorElement.GetAttribute("PrimaryContributorID"));
                                            break;
                                    }
                                }
                                rooXML.Append("</RESREQUEST_ALLOCATION>");
                                // The status is computed only after every allocation of this
                                // request has been added to its tally.
                                rooXML.AppendFormat("<STATUS>{0}</STATUS>", reqAllocs[sRequestID].GetRequestStatus());

                                if (!string.IsNullOrEmpty(sDisassociatedAllocationsXml))
                                    rooXML.Append(sDisassociatedAllocationsXml);

                                rooXML.Append("</RESOURCEREQUEST>");
                            }
                            rooXML.Append("</RESOURCEREQUESTCOLLECTION>");

                            strModifiedXML = rooXML.ToString();

                            // The code treats a null return as success. A non-null return makes
                            // the method skip contributor updates and notifications and return it
                            // inside ERROR.
                            strResult = objResourceRequest.UpdateResourceRequests(ref strModifiedXML);

                            
                        }
                    }

                    #endregion

                    // REQUESTLIST is read even when no allocations were sent. If it is missing,
                    // oRequestList is null and the next line throws into the catch.
                    XmlNode oRequestList = oActivityListXML.SelectSingleNode("DATA/REQUESTLIST");

                    // Only the first REQUEST element is used. Its AllocationComments and RequestId
                    // attributes must exist, or indexing them throws.
                    XmlNode oRequestObj = oRequestList.SelectSingleNode("REQUEST");
                    if (oRequestObj != null)
                    {
                        StringBuilder ResourceReqXML = new StringBuilder();

                        string sMessage = oRequestObj.Attributes["AllocationComments"].Value;
                        // The comment text is encoded with ALSpecialCharHandling rather than
                        // SecurityElement.Escape before being placed in ALLOCATIONCOMMENTS.
                        ALSpecialCharHandling.EncodeSpecialCharacters(ref sMessage);

                        ResourceReqXML.Append("<RESOURCEREQUESTCOLLECTION>");
                        ResourceReqXML.Append("<RESOURCEREQUEST>");
                        ResourceReqXML.AppendFormat("<RESOURCEREQUESTID>{0}</RESOURCEREQUESTID>", SecurityElement.Escape(oRequestObj.Attributes["RequestId"].Value));
                        ResourceReqXML.AppendFormat("<ALLOCATIONCOMMENTS>{0}</ALLOCATIONCOMMENTS>", sMessage);
                        ResourceReqXML.Append("</RESOURCEREQUEST>");
                        ResourceReqXML.Append("</RESOURCEREQUESTCOLLECTION>");
                        string strRequestXML = ResourceReqXML.ToString();
                        ResourceRequest objCommentRequest = new ResourceRequest(SessionID, UserID, TenantName, Language);
                        string strCommentResult = objCommentRequest.UpdateResourceRequests(ref strRequestXML);
                        // The comment save's result is kept only when the allocation save returned
                        // null, so an allocation error takes precedence.
                        if (strResult == null)
                            strResult = strCommentResult;
                    }

                }
                //Saving Resource Allocations and Request Allocations
                if (strResult == null)
                {
                    // Runs only when every save returned null, and applies the contributor changes
                    // tracked above. If AllocationXML was empty, oActivityList is still null here.
                    UpdateActivityContributor(ref oActivityList);

                    // Sends one notification per active activity. Two creates on activity A for
                    // users u1 and u2 produce the single call with "u1,u2".
                    foreach (string actKey in notifData.Keys)
                    {
                        StampNotificationForActiveSteps(notifData[actKey].TaskID, notifData[actKey].ActivityID, string.Join(",", notifData[actKey].ResourceDefUserIDs.ToArray(), 0, notifData[actKey].ResourceDefUserIDs.Count));
                    }

                    StringBuilder strBldrOut = new StringBuilder(1024);
                    strBldrOut.Append("<RESULT>");

                    // The ALLOCATIONLIST appears only when allocations were created, so the client
                    // can swap its temporary ids for the OMIDs. Hashtable gives no fixed key
                    // order.
                    if (htOMIDs != null && htOMIDs.Count > 0)
                    {
                        StringBuilder sbrPartial1 = new StringBuilder(1024);
                        sbrPartial1.Append("<ALLOCATIONLIST>");

                        foreach (object key in htOMIDs.Keys)
                        {
                            sbrPartial1.AppendFormat("<ALLOCATION id='{0}' OMID='{1}'></ALLOCATION>", SecurityElement.Escape((string)key), htOMIDs[key].ToString());
                        }
                        sbrPartial1.Append("</ALLOCATIONLIST>");
                        strBldrOut.Append(sbrPartial1.ToString());
                    }

                    if(oActivityList!=null)
                        strBldrOut.Append(oActivityList.OuterXml);

                    strBldrOut.Append("</RESULT>");
                    return strBldrOut.ToString();
                }
                else
                {
                    // An empty-string result skips logging but still yields an ERROR element with
                    // no text.
                    if (!string.IsNullOrEmpty(strResult))
                        ALSolutionCommon.DumpErrorInfo("ResourcePlanner_DefaultPage.aspx", System.Reflection.MethodBase.GetCurrentMethod().Name, strResult);
                    return "<RESULT><ERROR>" + strResult + "</ERROR></RESULT>";
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as malformed XML, a missing required attribute or an unknown
                // request key, ends up here and is logged and returned as RESULT/ERROR/MESSAGE.
                strResult = "<MESSAGE>" + ex.Message + "</MESSAGE>";

                if (!string.IsNullOrEmpty(strResult))
                    ALSolutionCommon.DumpErrorInfo("ResourcePlanner_DefaultPage.aspx", System.Reflection.MethodBase.GetCurrentMethod().Name, strResult);
                return "<RESULT><ERROR>" + strResult + "</ERROR></RESULT>";
            }

            #endregion
        }

        /// <summary>
        /// Wraps the view name in a FILTERLIST with one CURRENTVIEW filter and passes it, with the
        /// session's personalization XML, to CreateUpdatePersonalizationFilters. It returns
        /// sFilterInfo as that call leaves it, since the call takes it by ref.
        /// </summary>
        public string PersonalizeCurrentView(string currView, Session session)
        {
            string sUserPersonalization = session.PersonalizationXML;
            string strResult = null;
            StringBuilder sbrPartial1 = new StringBuilder(1024);
            string sFilterInfo = null;
            CommonService objcommserv = new CommonService(session);

            //appending <FILTERLIST> Tag.
            sbrPartial1.Append("<FILTERLIST>");

            // Escaped so that characters like < or & in the view name do not break the filter XML.
            sbrPartial1.Append("<Filter Name='CURRENTVIEW'>" + SecurityElement.Escape(currView) + "</Filter>");

            sbrPartial1.Append("</FILTERLIST>");
            sFilterInfo = sbrPartial1.ToString();

            strResult = objcommserv.CreateUpdatePersonalizationFilters(sUserPersonalization, ref sFilterInfo);

            return sFilterInfo;
        }

        /// <summary>
        /// Works like PersonalizeCurrentView but stores two filters, SLIDERACTIVESTART and
        /// SLIDERACTIVEEND, in one FILTERLIST and one call.
        /// </summary>
        public string PersonalizeSliderDates(string SliderActiveStart, string SliderActiveEnd, Session session)
        {

            string sUserPersonalization = session.PersonalizationXML;
            string strResult = null;
            StringBuilder sbrPartial1 = new StringBuilder(1024);
            string sFilterInfo = null;
            CommonService objcommserv = new CommonService(session);

            //appending <FILTERLIST> Tag.
            sbrPartial1.Append("<FILTERLIST>");

            sbrPartial1.Append("<Filter Name='SLIDERACTIVESTART'>" + SecurityElement.Escape(SliderActiveStart) + "</Filter>");
            sbrPartial1.Append("<Filter Name='SLIDERACTIVEEND'>" + SecurityElement.Escape(SliderActiveEnd) + "</Filter>");

            sbrPartial1.Append("</FILTERLIST>");
            sFilterInfo = sbrPartial1.ToString();

            strResult = objcommserv.CreateUpdatePersonalizationFilters(sUserPersonalization, ref sFilterInfo);

            return sFilterInfo;

        }

        /// <summary>
        /// Expects an EVENTLIST fragment with a resourceid attribute and Event children. It returns
        /// RESULT with id-to-OMID pairs for created events, an empty RESULT, or RESULT/ERROR.
        /// Nothing here catches exceptions, so parse or index errors reach the caller.
        /// </summary>
        public string UpdateUnAvailabilityForResource(string UnAvailabilityList, Session Sessionobj)
        {
            // These fields must be set before the ResourceDefinition below is built from them.
            SessionID = Sessionobj.SessionID;
            UserID = Sessionobj.UserID;
            Language = Sessionobj.Language;
            TenantName = Sessionobj.Tenant;
            SolutionName = Sessionobj.SolutionName;

            ResourceDefinition objRDef = null;
            XPathDocument eventItems = null;
            XPathNodeIterator eventIter = null;
            StringBuilder sbrPartial1 = null;
            StringBuilder childUnavailableCreate = null;
            StringBuilder childUnavailableUpdateDelete = null;
            string strResourceID = null;
            string sMessage = null;
            Hashtable omidHash = null;
            string evtResult = null;
            string strModifiedXML = null;
            UInt64 uiOMID = 0;
            string splitChars = null;
            string sIsPartial = null;
            string sUnAvailableHrs = null;

            if (!string.IsNullOrEmpty(UnAvailabilityList))
            {
                // The input is wrapped in a root element, so it may be a fragment and the XPath
                // paths below start at UNAVAILABILITYLIST.
                eventItems = new XPathDocument(new StringReader("<UNAVAILABILITYLIST>" + UnAvailabilityList + "</UNAVAILABILITYLIST>"));

                eventIter = eventItems.CreateNavigator().Select("UNAVAILABILITYLIST/EVENTLIST/Event");

                omidHash = new Hashtable();

                // All events are saved against the single resource named on EVENTLIST. If
                // EVENTLIST is missing, SelectSingleNode returns null and this call throws.
                strResourceID = eventItems.CreateNavigator().SelectSingleNode("UNAVAILABILITYLIST/EVENTLIST").GetAttribute("resourceid", "");

                // childUnavailableCreate receives both create and update entries, which go under
                // one relation element. childUnavailableUpdateDelete receives only the delete
                // disassociations.
                childUnavailableCreate = new StringBuilder(400);
                childUnavailableUpdateDelete = new StringBuilder(400);

                sbrPartial1 = new StringBuilder(400);
                sbrPartial1.Append("<RESOURCEDEF>");
                sbrPartial1.AppendFormat("<RESOURCEDEFID>{0}</RESOURCEDEFID>", SecurityElement.Escape(strResourceID));

                while (eventIter.MoveNext())
                {

                    // Events without an operation attribute are skipped entirely.
                    if (!string.IsNullOrEmpty(eventIter.Current.GetAttribute("operation", "")))
                    {
                        if (eventIter.Current.GetAttribute("operation", "").ToUpper() == "CREATE")
                        {
                            ALCommon.GenerateUniqueID(ref uiOMID);
                            // Maps the client's event id to its new id. A repeated id among
                            // created events makes Hashtable.Add throw.
                            omidHash.Add(eventIter.Current.GetAttribute("id", ""), uiOMID);

                            string startdate = eventIter.Current.GetAttribute("startdate", "");
                            splitChars = "/";
                            // The date is split on "/" and read as year/month/day: part [0] is the
                            // year, [1] the month and [2] the day. A value with fewer than three
                            // parts throws IndexOutOfRangeException.
                            string[] strResult = startdate.Split(splitChars.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                            childUnavailableCreate.Append("<UNAVAILABILITY>");
                            childUnavailableCreate.AppendFormat("<UNAVAILABILITYID>{0}</UNAVAILABILITYID>", uiOMID);
                            childUnavailableCreate.Append("<FROMDATE>");
                            childUnavailableCreate.AppendFormat("<DAY>{0}</DAY>", SecurityElement.Escape(strResult[2]));
                            childUnavailableCreate.AppendFormat("<MONTH>{0}</MONTH>", SecurityElement.Escape(strResult[1]));
                            childUnavailableCreate.AppendFormat("<YEAR>{0}</YEAR>", SecurityElement.Escape(strResult[0]));

                            childUnavailableCreate.Append("</FROMDATE>");
                            string sEndDateStr = eventIter.Current.GetAttribute("enddate", "");
                            splitChars = "/";
                            strResult = sEndDateStr.Split(splitChars.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            childUnavailableCreate.Append("<TODATE>");
                            childUnavailableCreate.AppendFormat("<DAY>{0}</DAY>", SecurityElement.Escape(strResult[2]));
                            childUnavailableCreate.AppendFormat("<MONTH>{0}</MONTH>", SecurityElement.Escape(strResult[1]));
                            childUnavailableCreate.AppendFormat("<YEAR>{0}</YEAR>", SecurityElement.Escape(strResult[0]));
                            childUnavailableCreate.Append("</TODATE>");
                            sMessage = eventIter.Current.GetAttribute("reason", "");
                            // The reason is encoded with ALSolutionCommon.EncodeSpecialCharacters
                            // rather than SecurityElement.Escape.
                            ALSolutionCommon.EncodeSpecialCharacters(ref sMessage);
                            childUnavailableCreate.AppendFormat("<REASON>{0}</REASON>", sMessage);
                            //Partial Availability
                            sIsPartial = eventIter.Current.GetAttribute("ispartial", "");
                            childUnavailableCreate.AppendFormat("<ISPARTIAL>{0}</ISPARTIAL>", SecurityElement.Escape(sIsPartial));
                            sUnAvailableHrs = eventIter.Current.GetAttribute("unavailhrs", "");
                            childUnavailableCreate.AppendFormat("<UNAVAILHRS>{0}</UNAVAILHRS>", SecurityElement.Escape(sUnAvailableHrs));
                            childUnavailableCreate.Append("</UNAVAILABILITY>");
                        }
                        // An update changes only the reason, the partial flag and the unavailable
                        // hours. Its dates are not sent.
                        if (eventIter.Current.GetAttribute("operation", "").ToUpper() == "UPDATE")
                        {
                            childUnavailableCreate.Append("<UNAVAILABILITY MODIFIED='TRUE'>");
                            childUnavailableCreate.AppendFormat("<UNAVAILABILITYID>{0}</UNAVAILABILITYID>", SecurityElement.Escape(eventIter.Current.GetAttribute("id", "")));
                            sMessage = eventIter.Current.GetAttribute("reason", "");
                            ALSolutionCommon.EncodeSpecialCharacters(ref sMessage);
                            childUnavailableCreate.AppendFormat("<REASON>{0}</REASON>", sMessage);
                            //Partial Availability
                            sIsPartial = eventIter.Current.GetAttribute("ispartial", "");
                            childUnavailableCreate.AppendFormat("<ISPARTIAL>{0}</ISPARTIAL>", SecurityElement.Escape(sIsPartial));
                            sUnAvailableHrs = eventIter.Current.GetAttribute("unavailhrs", "");
                            childUnavailableCreate.AppendFormat("<UNAVAILHRS>{0}</UNAVAILHRS>", SecurityElement.Escape(sUnAvailableHrs));
                            childUnavailableCreate.Append("</UNAVAILABILITY>");
                        }
                        // A delete only unlinks the unavailability from the resource definition by
                        // its existing id.
                        if (eventIter.Current.GetAttribute("operation", "").ToUpper() == "DELETE")
                        {
                            childUnavailableUpdateDelete.AppendFormat("<RESOURCEDEF_UNAVAILABILITY TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</RESOURCEDEF_UNAVAILABILITY>", SecurityElement.Escape(eventIter.Current.GetAttribute("id", "")));
                        }
                    }

                }
                // The relation wrapper is written only when at least one create or update entry
                // exists.
                if (!string.IsNullOrEmpty(childUnavailableCreate.ToString()))
                {
                    sbrPartial1.Append("<RESOURCEDEF_UNAVAILABILITY TYPE='RELATION'>");
                    sbrPartial1.Append(childUnavailableCreate.ToString());
                    sbrPartial1.Append("</RESOURCEDEF_UNAVAILABILITY>");

                }

                if (!string.IsNullOrEmpty(childUnavailableUpdateDelete.ToString()))
                    sbrPartial1.Append(childUnavailableUpdateDelete.ToString());

                sbrPartial1.Append("</RESOURCEDEF>");
                strModifiedXML = sbrPartial1.ToString();

                objRDef = new ResourceDefinition(SessionID, UserID, TenantName, Language);
                // An empty or null result is treated as success. Anything else is returned inside
                // ERROR.
                evtResult = objRDef.UpdateResource(ref strModifiedXML);

                if (string.IsNullOrEmpty(evtResult))
                {
                    // Pairs are returned only for created events, so the client can replace its
                    // temporary ids. Updates and deletes alone give an empty RESULT.
                    if (omidHash != null && omidHash.Count > 0)
                    {
                        StringBuilder sbrPartialOut = new StringBuilder(1024);
                        sbrPartialOut.Append("<UNAVAILABILITYLIST>");

                        foreach (object key in omidHash.Keys)
                        {
                            sbrPartialOut.AppendFormat("<Event id='{0}' OMID='{1}'></Event>", SecurityElement.Escape((string)key), omidHash[key].ToString());
                        }
                        sbrPartialOut.Append("</UNAVAILABILITYLIST>");

                        return "<RESULT>" + sbrPartialOut.ToString() + "</RESULT>";
                    }
                    else
                        return "<RESULT></RESULT>";
                }
                else
                {
                    return "<RESULT><ERROR>" + evtResult + "</ERROR></RESULT>";
                }
            }

            // Empty input returns an empty RESULT without calling ResourceDefinition.
            return "<RESULT></RESULT>";
        }

    }

}
