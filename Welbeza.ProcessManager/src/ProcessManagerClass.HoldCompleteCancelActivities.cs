/*
 * Applies process-level state changes (hold, cancel, complete) to the activities of one workflow
 * process node and releases the resources those activities hold. Each worker method selects
 * activities by status with XPath and handles subflow activities by changing the state of their
 * subflow process through ChangeProcessState. All other activities are gathered into Hashtables
 * and passed to UpdateActivityStatus, or to ModifyAcvityState for a single activity. Each of these
 * methods returns null on success or an ALEngineError collection XML string, and most stop at the
 * first failure. ReleaseResources and CancellActivities also append comma-separated user IDs to
 * the instance fields ResourceCategoryHeads, ResCatHeadIDs_Cancelled and CancelledActivityIds, so
 * these fields grow across activities and across calls.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using log4net;

using Welbeza.Framework;
using Welbeza.Services.Engines;


using Diagnostic = System.Diagnostics;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Puts a process's open activities on hold and returns null or error XML. A subflow
        /// activity moves its subflow process to OnHold, New or Draft, matching the activity's
        /// status. Other Active activities go on hold, or are cancelled when their performer type
        /// is a resource category. New or Draft resource-category activities with a live request
        /// have their resources released. The three batches run in that order after the loop.
        /// </summary>
        private string OnHoldActivities(XPathNavigator WFProcessNode)
        {
            string errStr = null;
            XPathNodeIterator activityNodes = null;
            XPathNavigator activity = null;
            XPathNavigator filledActivity = null;
            string activityId = null;
            Hashtable activitiesToOnhold = null;
            StringDictionary args = null;
            ALEngineError engineErr = null;
            string processId = null;
            bool tempCheck = false;
            string subFlowProcessID = null;
            string subFlowProcessStatus = null;
            string activityStatus = null;
            XPathNavigator activityPrimaryPerformerTypeNode = null;
            // Keyed by activity ID. The value is the activity ID again because ReleaseResources
            // reads each value with Value.ToString and looks the node up itself.
            Hashtable activityOnhold = null;
            // Active resource-category activities are cancelled rather than put on hold.
            Hashtable activityCancelled = null;
            string newState = null;
            string primaryPerformerType = null;
            string requestStatus = null;
            XPathNavigator resRequestStatusNode = null;
            // SelectSingleNode returns null when WORKFLOWPROCESSID is missing, so reading Value
            // then throws a NullReferenceException.
            processId = WFProcessNode.SelectSingleNode(@"WORKFLOWPROCESSID").Value;
            // XPath text comparison is case-sensitive, so only the exact strings Active, Draft and
            // New match. Activities already OnHold are not visited again.
            activityNodes = WFProcessNode.Select(@"PROCESS_ACTIVITY/ACTIVITY[STATUS/text() = 'Active' or STATUS/text() = 'Draft' or STATUS/text() = 'New']");
            // The node count is only a capacity hint. Each table may end up with fewer entries.
            activitiesToOnhold = new Hashtable(activityNodes.Count);
            activityOnhold = new Hashtable(activityNodes.Count);
            activityCancelled = new Hashtable(activityNodes.Count);
            while (activityNodes.MoveNext())
            {
                activity = activityNodes.Current;
                activityId = activity.SelectSingleNode(@"ACTIVITYID").Value;
                activityStatus = activity.SelectSingleNode(@"STATUS").Value;
                // Looks the activity up again by ID in the same process node. This gives the first
                // activity with that ID, which is the current one unless IDs repeat.
                filledActivity = WFProcessNode.SelectSingleNode(@"PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + activityId + "']");
                tempCheck = this.CheckWhetherSubflowActivity(filledActivity, out subFlowProcessID, out subFlowProcessStatus);
                // The performer type marked with ISSELECTED = 1 counts as the primary one. Without
                // it, primaryPerformerType stays null for this activity.
                activityPrimaryPerformerTypeNode = activity.SelectSingleNode(@"ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text() = '1']");
                if (activityPrimaryPerformerTypeNode != null && activityPrimaryPerformerTypeNode.SelectSingleNode(@"TYPE") != null)
                    primaryPerformerType = activityPrimaryPerformerTypeNode.SelectSingleNode(@"TYPE").Value;
                // requestStatus is only set when the activity has a resource request STATUS node.
                resRequestStatusNode = activity.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS");
                if (resRequestStatusNode != null)
                    requestStatus = activity.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS").Value;
                // The XPath filter ensures the status is one of the three strings, so newState is
                // set on every iteration. Example: Active gives OnHold, while New and Draft keep
                // their own status for the subflow.
                if (activityStatus.ToUpper().Equals("ACTIVE"))
                    newState = "OnHold";
                else if (activityStatus.ToUpper().Equals("NEW"))
                    newState = "New";
                else if (activityStatus.ToUpper().Equals("DRAFT"))
                    newState = "Draft";
                // A subflow activity only changes its subflow process here. It is never put in any
                // of the three tables, so its own status is left unchanged by this method.
                if (tempCheck && subFlowProcessID != null)
                {
                    // Convert.ToUInt64 throws a FormatException when the subflow ID is not a
                    // non-negative integer.
                    errStr = this.ChangeProcessState(Convert.ToUInt64(subFlowProcessID), newState, true, false);
                    if (errStr != null)
                    {
                        args = new StringDictionary();
                        args.Add("ACTIVITYID", activityId);
                        args.Add("SUBFLOWPROCESSID", subFlowProcessID);
                        args.Add("PREVIOUS_STATUS", subFlowProcessStatus);
                        args.Add("NEW_STATUS", "Cancelled");
                        args.Add("MOREINFO", "Error while updating SubProcess status to cancelled.");
                        engineErr = new ALEngineError();
                        engineErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "OnHoldActivities()", null, args, null, errStr);
                        errStr = engineErr.ErrorCollectionXML;
                        return errStr;
                    }
                }
                else
                {
                    // Example: an Active activity whose selected type is resourcecategory, in any
                    // case, is cancelled. One with type User, or with no selected type, is put on
                    // hold.
                    if (activityStatus.ToUpper().Equals("ACTIVE"))
                    {
                        if (!string.IsNullOrEmpty(primaryPerformerType))
                        {
                            if (primaryPerformerType.ToUpper().Equals("RESOURCECATEGORY"))
                            {
                                // Hashtable.Add throws ArgumentException if the same activity ID
                                // is added twice.
                                activityCancelled.Add(activityId, filledActivity);
                            }
                            else
                            {
                                activitiesToOnhold.Add(activityId, filledActivity);
                            }
                        }
                        else
                        {
                            activitiesToOnhold.Add(activityId, filledActivity);
                        }
                    }
                    else
                    {
                        // New and Draft activities are queued only if they are resource-category
                        // activities whose request is Requested, Allocated or Partially Allocated.
                        // All other New or Draft activities stay as they are.
                        if (!string.IsNullOrEmpty(primaryPerformerType))
                        {
                            if (primaryPerformerType.ToUpper().Equals("RESOURCECATEGORY"))
                            {
                                // requestStatus is null when the activity has no resource request.
                                // In that case nothing is queued for release.
                                if (requestStatus != null && (requestStatus.ToUpper().Equals("REQUESTED") || requestStatus.ToUpper().Equals("ALLOCATED")
                                    || requestStatus.ToUpper().Equals("PARTIALLY ALLOCATED")))
                                {
                                    activityOnhold.Add(activityId, activityId);
                                }
                            }
                        }
                    }
                }
                // These two values are only assigned when their nodes exist, so they must be
                // cleared here. Otherwise the next activity would inherit them. Example: after a
                // ResourceCategory activity, an Active activity with no selected performer type
                // would be cancelled instead of put on hold.
                primaryPerformerType = null;
                requestStatus = null;
            }
            // UpdateActivityStatus is skipped when the table is empty. In that case errStr is
            // still null, because a subflow failure returns from inside the loop.
            if (activitiesToOnhold.Count > 0)
            {
                errStr = this.UpdateActivityStatus(activitiesToOnhold, "OnHold", WFProcessNode.SelectSingleNode(@"SOLUTIONNAME").Value, processId);
            }
            // A failure here returns before the cancel and release steps, so the activities queued
            // for those steps are left untouched.
            if (errStr != null)
            {
                args = new StringDictionary();
                args.Add("WORKFLOWPROCESSID", processId);
                args.Add("PREVIOUS_STATUS", "Active");
                args.Add("NEW_STATUS", "OnHold");
                args.Add("MOREINFO", "Error while updating the status of activities to OnHold.");
                engineErr = new ALEngineError();
                engineErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "OnHoldActivities()", null, args, null, errStr);
                errStr = engineErr.ErrorCollectionXML;
                return errStr;
            }
            // The cancel batch runs only after the hold batch has succeeded.
            if (activityCancelled.Count > 0)
            {
                errStr = this.UpdateActivityStatus(activityCancelled, "Cancelled", WFProcessNode.SelectSingleNode(@"SOLUTIONNAME").Value, processId);
            }
            if (errStr != null)
            {
                args = new StringDictionary();
                args.Add("WORKFLOWPROCESSID", processId);
                args.Add("PREVIOUS_STATUS", "Active");
                args.Add("NEW_STATUS", "Cancelled");
                args.Add("MOREINFO", "Error while updating the status of activities to cancelled.");
                engineErr = new ALEngineError();
                engineErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "OnHoldActivities()", null, args, null, errStr);
                errStr = engineErr.ErrorCollectionXML;
                return errStr;
            }
            // Resources are released last. Its error XML, if any, is already wrapped by
            // ReleaseResources and is returned unchanged.
            if (activityOnhold.Count > 0)
            {
                errStr = this.ReleaseResources(activityOnhold, WFProcessNode);
            }
            return errStr;
        }

        /// <summary>
        /// Takes a Hashtable whose values are activity IDs and builds one UPDATEDATA operation per
        /// activity. Each operation resets the resource request to DRAFT and detaches the
        /// activity's allocations, contributors and primary contributor. All operations run in a
        /// single OMInterface.Execute call. The resource-category heads gathered along the way are
        /// appended to ResourceCategoryHeads only when that call succeeds.
        /// </summary>
        private string ReleaseResources(Hashtable ht_DeleteResourceRequest, XPathNavigator xNav_Processes)
        {
            string errStr = null;
            string actPrimaryContriUserId = null;
            string allocationNodes = null;
            XPathNodeIterator allocations = null;
            string resRequestId = null;
            string deAllocateRequest = null;
            OMInterface omInstance = null;
            OperationQueue operationQueue = null;
            Operation operation = null;
            string OperQueueXML = null;
            string resCatHeads = null;
            XPathNodeIterator resCatHeadUsers = null;
            XPathNodeIterator resCatActingHeadUsers = null;
            string actId = null;
            XPathNavigator actNode = null;
            StringBuilder strUpdate = null;
            string requestStatus = null;
            StringDictionary args = null;
            ALEngineError engineErr = null;
            // One builder is reused for every activity and emptied at the end of each iteration.
            strUpdate = new StringBuilder(500);
            omInstance = new OMInterface(UserID, CurrentLanguage, TenantName);
            // Operations are queued here and sent together after the loop, so nothing reaches the
            // OMInterface until every activity has been processed.
            operationQueue = new OperationQueue(true);
            IDictionaryEnumerator enumerator = ht_DeleteResourceRequest.GetEnumerator();
            while (enumerator.MoveNext())
            {
                actId = enumerator.Value.ToString();
                // Throws a NullReferenceException if no activity with this ID exists under the
                // process node.
                actNode = xNav_Processes.SelectSingleNode(@"PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID/text() = '" + actId + "']");
                if (actNode.SelectSingleNode(@"ACTIVITY_PRIMARYCONTRIBUTOR/USER") != null)
                {
                    // Only assigned when a primary contributor exists. It is cleared at the end of
                    // each iteration so the value does not carry over to the next activity.
                    actPrimaryContriUserId = actNode.SelectSingleNode(@"ACTIVITY_PRIMARYCONTRIBUTOR/USER/USERID").Value; ;
                }
                // Both request nodes must exist, or Value throws. OnHoldActivities only queues
                // activities whose request STATUS it has seen.
                resRequestId = actNode.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESOURCEREQUESTID").Value;
                requestStatus = actNode.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS").Value;
                allocations = actNode.Select(@"ACTIVITY_ALLOCATION/ALLOCATION");
                // Opens the per-activity update element. The elements appended after this one are
                // its children.
                strUpdate.AppendFormat("<ACTIVITY MODIFIED='TRUE'><ACTIVITYID>{0}</ACTIVITYID>",actNode.SelectSingleNode(@"ACTIVITYID").Value);
                if (!string.IsNullOrEmpty(resRequestId))
                {
                        // The request element is added only when an ID is present, and it sets the
                        // request STATUS to DRAFT.
                        strUpdate.AppendFormat(@"<ACTIVITY_RESOURCEREQUEST TYPE='RELATION'>
                                                                                <RESOURCEREQUEST MODIFIED='TRUE'>
                                                                                     <RESOURCEREQUESTID>{0}</RESOURCEREQUESTID>
                                                                                    <STATUS>DRAFT</STATUS>
                                                                                </RESOURCEREQUEST>
                                                                            </ACTIVITY_RESOURCEREQUEST>",resRequestId);
                }
                if (allocations.Count > 0)
                {
                    // Wraps every allocation of this activity in one relation element. Each
                    // allocation is marked modified and drops its resource definition and request
                    // links.
                    allocationNodes = "<ACTIVITY_ALLOCATION TYPE='RELATION'>";
                    foreach (XPathNavigator allocationNode in allocations)
                    {
                        // deAllocateRequest starts as null for each activity, and null
                        // concatenates as an empty string. Example: allocations 7 and 9 give two
                        // DISASSOCIATE elements holding 7 and 9.
                        deAllocateRequest = deAllocateRequest + "<ACTIVITY_ALLOCATION TYPE='RELATION' DISASSOCIATE='True'>" + allocationNode.SelectSingleNode(@"ALLOCATIONID").Value + "</ACTIVITY_ALLOCATION>";
                        // Throws a NullReferenceException if an allocation has no resource
                        // definition ID.
                        allocationNodes = allocationNodes + @"<ALLOCATION MODIFIED='True'><ALLOCATIONID>" + allocationNode.SelectSingleNode(@"ALLOCATIONID").Value
                        + @"</ALLOCATIONID><RESOURCEDEFALLOCATION TYPE='RELATION' DISASSOCIATE='True' PARENTID='True'>"
                        + allocationNode.SelectSingleNode(@"RESOURCEDEFALLOCATION/RESOURCEDEF/RESOURCEDEFID").Value 
                        + @"</RESOURCEDEFALLOCATION><RESREQUEST_ALLOCATION TYPE='RELATION' DISASSOCIATE='True'>" 
                        + resRequestId 
                        + " </RESREQUEST_ALLOCATION></ALLOCATION>";
                    }
                    allocationNodes = allocationNodes + @"</ACTIVITY_ALLOCATION>";
                    if (!string.IsNullOrEmpty(allocationNodes))
                    {
                        strUpdate.Append(allocationNodes);
                    }
                    if (!string.IsNullOrEmpty(deAllocateRequest))
                    {
                        strUpdate.Append(deAllocateRequest);
                    }
                }
                // The allocations variable is reused here to hold the contributor users. Each
                // contributor is detached by USERID.
                allocations = actNode.Select(@"ACTIVITY_CONTRIBUTOR/USER");
                foreach (XPathNavigator allocation in allocations)
                {
                    strUpdate.AppendFormat(@"<ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE' >{0}</ACTIVITY_CONTRIBUTOR>",
                        allocation.SelectSingleNode(@"USERID").Value);
                }
                if (!string.IsNullOrEmpty(actPrimaryContriUserId))
                {
                    strUpdate.AppendFormat(@"<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='True'>{0}</ACTIVITY_PRIMARYCONTRIBUTOR>",
                        actPrimaryContriUserId);
                }
                // Closes the activity element before the builder is turned into the operation's
                // INPUTXML.
                strUpdate.Append("</ACTIVITY>");
                resCatHeadUsers = actNode.Select(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATHEAD/USER");
                if (actNode.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/ACTINGRESOURCECATHEAD") != null)
                {
                    // Acting heads are optional, and the variable stays null when the node is
                    // absent.
                    resCatActingHeadUsers = actNode.Select(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/ACTINGRESOURCECATHEAD/USER");
                }
                // Heads are collected only when resources were actually allocated. A request that
                // is merely Requested adds no heads.
                if (requestStatus.ToUpper().Equals("PARTIALLY ALLOCATED") || requestStatus.ToUpper().Equals("ALLOCATED"))
                {
                    foreach (XPathNavigator resCatHead in resCatHeadUsers)
                    {
                        // resCatHeads is not reset per activity, so it builds one list across the
                        // whole batch. The Contains check skips IDs already present. Example:
                        // heads 5, 8 and then 5 give "5,8".
                        if (string.IsNullOrEmpty(resCatHeads))
                        {
                            resCatHeads = resCatHead.SelectSingleNode(@"USERID").Value;
                        }
                        else if (!resCatHeads.Contains(resCatHead.SelectSingleNode(@"USERID").Value))
                        {
                            resCatHeads = resCatHeads + "," + resCatHead.SelectSingleNode(@"USERID").Value;
                        }
                    }
                    // Acting heads go into the same list with the same duplicate check.
                    if (resCatActingHeadUsers != null)
                    {
                        foreach (XPathNavigator resCatHead in resCatActingHeadUsers)
                        {
                            if (string.IsNullOrEmpty(resCatHeads))
                            {
                                resCatHeads = resCatHead.SelectSingleNode(@"USERID").Value;
                            }
                            else if (!resCatHeads.Contains(resCatHead.SelectSingleNode(@"USERID").Value))
                            {
                                resCatHeads = resCatHeads + "," + resCatHead.SelectSingleNode(@"USERID").Value;
                            }
                        }
                    }
                }
                // One UPDATEDATA operation per activity, carrying that activity's XML as INPUTXML.
                operation = new Operation("ENTITY", "UPDATEDATA");
                operation.AddParameter("INPUTXML", strUpdate.ToString());
                operationQueue.AddOperation(operation);
                operation = null;
                allocationNodes = null;
                deAllocateRequest = null;            
                actPrimaryContriUserId = null;                
                actNode = null;
                allocations = null;
                resCatHeadUsers = null;            
                resCatActingHeadUsers = null;            
                resRequestId = null;
                requestStatus = null;
                actId = null;
                // Clears the builder so the next activity starts with an empty fragment.
                strUpdate.Remove(0, strUpdate.Length);
            }
            OperQueueXML = operationQueue.Xml;
            // Sends the whole queue at once. Its result is the only error this method can return.
            errStr = omInstance.Execute(ref OperQueueXML);
            // On failure the method returns before updating ResourceCategoryHeads, so heads are
            // recorded only after a successful execute.
            if (errStr != null)
            {
                args = new StringDictionary();
                args.Add("WORKFLOWPROCESSID", "");
                args.Add("PREVIOUS_STATUS", "New/Draft");
                args.Add("NEW_STATUS", "New/Draft");
                args.Add("MOREINFO", "Error while updating the Resource Request status and deleting the resource allocations.");
                engineErr = new ALEngineError();
                engineErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "OnHoldActivities()", null, args, null, errStr);
                errStr = engineErr.ErrorCollectionXML;
                return errStr;
            }
            // ResourceCategoryHeads is a shared field. New heads are appended after a comma, so
            // successive calls accumulate into one list.
            if (string.IsNullOrEmpty(ResourceCategoryHeads))
            {
                ResourceCategoryHeads = resCatHeads;
            }
            else
            {
                ResourceCategoryHeads = ResourceCategoryHeads + "," + resCatHeads;
            }
            return errStr;
        }

        /// <summary>
        /// Cancels every open activity of a process and returns null or error XML. Subflow
        /// activities whose subflow is not yet cancelled have their subflow process cancelled
        /// instead. All other matched activities are batched and set to Cancelled in one
        /// UpdateActivityStatus call.
        /// </summary>
        private string CompleteActivies(XPathNavigator WFProcessNode)
        {
            XPathNodeIterator activityNodes = null;
            XPathNavigator activity = null;
            string errStr = null;
            string prevState = null;
            XPathNavigator endActivity = null;
            XPathNavigator filledActivity = null;
            StringDictionary args = null;
            ALEngineError engineErr = null;
            string activityId = null;
            string processID = null;
            Hashtable completedActivities = null;
            string subFlowProcessID = null;
            string subFlowProcessStatus = null;
            bool isSubFlowActivity = true;
            processID = WFProcessNode.SelectSingleNode(@"WORKFLOWPROCESSID").Value;
            // Unlike the hold filter, this one also includes OnHold activities.
            activityNodes = WFProcessNode.Select(@"PROCESS_ACTIVITY/ACTIVITY[STATUS/text() = 'New' or STATUS/text()='Draft' or STATUS/text()='OnHold' or STATUS/text()='Active']");
            // When no activity matches, no update is made and null is returned.
            if (activityNodes.Count > 0)
            {
                completedActivities = new Hashtable();
                while (activityNodes.MoveNext())
                {
                    activity = activityNodes.Current;
                    activityId = activity.SelectSingleNode(@"ACTIVITYID").Value;
                    filledActivity = WFProcessNode.SelectSingleNode(@"PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + activityId + "']");
                    endActivity = activity.SelectSingleNode(@"ENDACTIVITY");
                    // Passes the activity from the iterator. It is the same node that
                    // filledActivity finds by ID.
                    isSubFlowActivity = this.CheckWhetherSubflowActivity(activity, out subFlowProcessID, out subFlowProcessStatus);
                    // A subflow already in Cancelled state falls through to the next branch, so
                    // its own activity is then queued. subFlowProcessStatus must be non-null
                    // whenever a subflow ID is returned, or ToUpper throws.
                    if (isSubFlowActivity && subFlowProcessID != null && subFlowProcessStatus.ToUpper() != "CANCELLED")
                    {
                        errStr = this.ChangeProcessState(Convert.ToUInt64(subFlowProcessID), "Cancelled", true, false);
                        if (errStr != null)
                        {
                            args = new StringDictionary();
                            args.Add("ACTIVITYID", activityId);
                            args.Add("SUBFLOWPROCESSID", subFlowProcessID);
                            args.Add("PREVIOUS_STATUS", subFlowProcessStatus);
                            args.Add("NEW_STATUS", "Cancelled");
                            args.Add("MOREINFO", "Error while updating SubProcess status to cancelled.");
                            engineErr = new ALEngineError();
                            engineErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "CompleteActivies()", null, args, null, errStr);
                            errStr = engineErr.ErrorCollectionXML;
                            return errStr;
                        }
                    }
                    else if (filledActivity != null)
                    {
                        // Both branches add the activity, so every queued activity is set to the
                        // same status whether or not it is an end activity.
                        if (endActivity != null && (!string.IsNullOrEmpty(endActivity.Value)) && endActivity.Value.ToUpper() == "TRUE")
                        {
                            completedActivities.Add(activityId, filledActivity);
                        }
                        else
                        {
                            completedActivities.Add(activityId, filledActivity);
                        }
                    }
                }
                // Runs even when every activity was a subflow and the table is empty.
                errStr = this.UpdateActivityStatus(completedActivities, "Cancelled", WFProcessNode.SelectSingleNode(@"SOLUTIONNAME").Value, processID);
                if (errStr != null)
                {
                    args = new StringDictionary();
                    args.Add("WORKFLOWPROCESS", processID);
                    args.Add("PREVIOUS_STATUS", prevState);
                    args.Add("NEW_STATUS", "Completed");
                    args.Add("MOREINFO", "Error while completeting activities for Process.");
                    engineErr = new ALEngineError();
                    engineErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "CompleteActivies()", null, args, null, errStr);
                    errStr = engineErr.ErrorCollectionXML;
                    return errStr;
                }
            }
            return errStr;
        }

        /// <summary>
        /// Cancels a single activity and returns null or error XML. A subflow activity whose
        /// subflow is not yet cancelled has its subflow process cancelled. Otherwise the activity
        /// itself is changed through ModifyAcvityState, using its current STATUS as the previous
        /// state.
        /// </summary>
        private string CancellActivity(XPathNavigator Activity, string ActivityStatus, XPathNavigator WFProcessNode)
        {
            string errStr = null;
            string activityID = null;
            string prevState = null;
            bool isSubFlowActivity = false;
            string subFlowProcessID = null;
            string subFlowProcessStatus = null;
            StringDictionary args = null;
            ALEngineError engineErr = null;
            activityID = Activity.SelectSingleNode(@"ACTIVITYID").Value;
            // The current status is passed to ModifyAcvityState as the previous state and also
            // used in the error details.
            prevState = Activity.SelectSingleNode(@"STATUS").Value;
            isSubFlowActivity = this.CheckWhetherSubflowActivity(Activity, out subFlowProcessID, out subFlowProcessStatus);
            // An activity whose subflow is already Cancelled, and any activity that is not a
            // subflow, takes the ModifyAcvityState branch.
            if (isSubFlowActivity && subFlowProcessID != null && subFlowProcessStatus.ToUpper() != "CANCELLED")
            {
                errStr = this.ChangeProcessState(Convert.ToUInt64(subFlowProcessID), "Cancelled", true, false);
                if (errStr != null)
                {
                    args = new StringDictionary();
                    args.Add("ACTIVITYID", activityID);
                    args.Add("SUBFLOWPROCESSID", subFlowProcessID);
                    args.Add("PREVIOUS_STATUS", prevState);
                    args.Add("NEW_STATUS", "Cancelled");
                    args.Add("MOREINFO", "Error while updating SubProcess status to cancelled.");
                    engineErr = new ALEngineError();
                    engineErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "CancellActivity()", null, args, null, errStr);
                    errStr = engineErr.ErrorCollectionXML;
                    return errStr;
                }
            }
            else
            {
                errStr = this.ModifyAcvityState(Activity, "Cancelled", prevState, false, false);
                if (errStr != null)
                {
                    args = new StringDictionary();
                    args.Add("ACTIVITYID", activityID);
                    args.Add("PREVIOUS_STATUS", prevState);
                    args.Add("NEW_STATUS", "Cancelled");
                    args.Add("MOREINFO", "Error while modifying activity status to cancelled.");
                    engineErr = new ALEngineError();
                    engineErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "CancellActivity()", null, args, null, errStr);
                    errStr = engineErr.ErrorCollectionXML;
                    return errStr;
                }
            }
            return errStr;
        }

        /// <summary>
        /// Returns true when at least one activity is Active, Draft or New, in exact case. A
        /// process whose only remaining activities are OnHold gives false.
        /// </summary>
        private bool CheckActivieActivities(XPathNavigator WorkflowProcessNode)
        {
            XPathNodeIterator iterator = null;
            iterator = WorkflowProcessNode.Select(@"PROCESS_ACTIVITY/ACTIVITY[STATUS/text() = 'Active' or STATUS/text() = 'Draft' or STATUS/text() = 'New']");
            if (iterator.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cancels all New, Draft, Active and OnHold activities of a process in one batch,
        /// cancelling subflow processes instead where needed. For resource-category activities
        /// whose request is allocated, it records the category heads in ResCatHeadIDs_Cancelled. If
        /// such an activity is New or Draft, it also adds an ACTIVITY fragment to
        /// CancelledActivityIds. Returns null or error XML.
        /// </summary>
        private string CancellActivities(XPathNavigator WFProcessNode)
        {
            XPathNodeIterator activityNodes = null;
            XPathNavigator activity = null;
            XPathNavigator filledActivity = null;
            string activityId = null;
            string errStr = null;
            string subFlowProcessID = null;
            string subFlowProcessStatus = null;
            bool tempCheck = false;
            Hashtable cancelActivites = null;
            string solutionName = null;
            string activityStatus = null;
            StringDictionary args = null;
            ALEngineError engineErr = null;
            string resourceCatHead = null;
            string resourceActingCatHead = null;
            // Read once because the same solution name is used for the whole batch.
            solutionName = WFProcessNode.SelectSingleNode(@"SOLUTIONNAME").Value;
            activityNodes = WFProcessNode.Select(@"PROCESS_ACTIVITY/ACTIVITY[STATUS/text() = 'New' or STATUS/text()='Draft' or STATUS/text()='Active' or STATUS/text()='OnHold']");
            if (activityNodes.Count > 0)
            {
                cancelActivites = new Hashtable();
                while (activityNodes.MoveNext())
                {
                    // Cleared at the top of each iteration because it is only assigned when an
                    // acting head exists. resourceCatHead is cleared inside the resource-category
                    // branch for the same reason.
                    resourceActingCatHead = null;
                    activity = activityNodes.Current;
                    activityId = activity.SelectSingleNode(@"ACTIVITYID").Value;
                    filledActivity = WFProcessNode.SelectSingleNode(@"PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + activityId + "']");
                    // The status is read before anything is cancelled. It is used both in the
                    // error details and in the New or Draft check below.
                    activityStatus = filledActivity.SelectSingleNode(@"STATUS").Value;
                    tempCheck = this.CheckWhetherSubflowActivity(filledActivity, out subFlowProcessID, out subFlowProcessStatus);
                    // Same subflow rule as CompleteActivies: a subflow already Cancelled falls
                    // through and its activity is queued.
                    if (tempCheck && subFlowProcessID != null && subFlowProcessStatus.ToUpper() != "CANCELLED")
                    {
                        errStr = this.ChangeProcessState(Convert.ToUInt64(subFlowProcessID), "Cancelled", true, false);
                        if (errStr != null)
                        {
                            args = new StringDictionary();
                            args.Add("ACTIVITYID", activityId);
                            args.Add("SUBFLOWPROCESSID", subFlowProcessID);
                            args.Add("PREVIOUS_STATUS", activityStatus);
                            args.Add("NEW_STATUS", "Cancelled");
                            args.Add("MOREINFO", "Error while updating SubProcess status to cancelled.");
                            engineErr = new ALEngineError();
                            engineErr.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "CancellActivity()", null, args, null, errStr);
                            errStr = engineErr.ErrorCollectionXML;
                            return errStr;
                        }
                    }
                    else
                    {
                        // The activity is queued before the resource-category checks, so those
                        // checks only feed the head and fragment fields. They never decide whether
                        // the activity is cancelled.
                        cancelActivites.Add(activityId, filledActivity);
                        // This comparison is case-sensitive ("ResourceCategory"), while
                        // OnHoldActivities compares the upper-cased type.
                        if (filledActivity.SelectSingleNode(@"ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text()='1']") != null 
                            && filledActivity.SelectSingleNode(@"ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text()='1']").SelectSingleNode("TYPE") != null 
                            && filledActivity.SelectSingleNode(@"ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ISSELECTED/text()='1']").SelectSingleNode("TYPE").Value.Equals("ResourceCategory"))
                        {
                            // A resource-category activity may have no request or category head
                            // yet. resourceCatHead is then null.
                            resourceCatHead = null;
                            if (filledActivity.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATHEAD/USER/USERID") != null)
                            {
                                resourceCatHead = filledActivity.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/RESOURCECATHEAD/USER/USERID").Value;
                            }
                            if (filledActivity.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/ACTINGRESOURCECATHEAD/USER/USERID") != null)
                            {
                                resourceActingCatHead = filledActivity.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/RESCAT_RESREQUEST/RESOURCECAT/ACTINGRESOURCECATHEAD/USER/USERID").Value;
                            }
                            if (filledActivity.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS") != null)
                            {
                                // Heads are recorded only for Allocated or Partially Allocated
                                // requests, so a Requested one adds nothing.
                                if (filledActivity.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS").Value.ToUpper().Equals("PARTIALLY ALLOCATED")
                                    || filledActivity.SelectSingleNode(@"ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST/STATUS").Value.ToUpper().Equals("ALLOCATED"))
                                {
                                    // ResCatHeadIDs_Cancelled persists across activities and
                                    // calls. When it is empty it takes resourceCatHead as is,
                                    // which may be null. Later IDs are appended after a comma
                                    // unless the list already contains them.
                                    if (string.IsNullOrEmpty(ResCatHeadIDs_Cancelled))
                                    {
                                        ResCatHeadIDs_Cancelled = resourceCatHead;
                                    }
                                    else if (!string.IsNullOrEmpty(resourceCatHead) && !ResCatHeadIDs_Cancelled.Contains(resourceCatHead))
                                    {
                                        ResCatHeadIDs_Cancelled = ResCatHeadIDs_Cancelled + "," + resourceCatHead;
                                    }
                                    // The acting head is added with the same rule, even when the
                                    // regular head was null.
                                    if (!string.IsNullOrEmpty(resourceActingCatHead))
                                    {
                                        if (string.IsNullOrEmpty(ResCatHeadIDs_Cancelled))
                                        {
                                            ResCatHeadIDs_Cancelled = resourceActingCatHead;
                                        }
                                        else if (!ResCatHeadIDs_Cancelled.Contains(resourceActingCatHead))
                                        {
                                            ResCatHeadIDs_Cancelled = ResCatHeadIDs_Cancelled + "," + resourceActingCatHead;
                                        }
                                    }
                                    // Example: activity 42 with head 7 appends <ACTIVITY
                                    // ID='42'>7</ACTIVITY>. Fragments are joined with no separator
                                    // and no root element.
                                    if (activityStatus.ToUpper() == "NEW" || activityStatus.ToUpper() == "DRAFT")
                                    {
                                        CancelledActivityIds = CancelledActivityIds + @"<ACTIVITY ID='" + activityId + @"'>" + resourceCatHead + "</ACTIVITY>";
                                    }
                                }
                            }
                        }
                    }
                }
                // The batch is sent only if at least one activity was queued. Otherwise errStr
                // stays null.
                if (cancelActivites.Count > 0)
                {
                    errStr = this.UpdateActivityStatus(cancelActivites, "Cancelled", solutionName, WFProcessNode.SelectSingleNode(@"WORKFLOWPROCESSID").Value);
                }
                // The error is wrapped but execution falls through to the single return below,
                // which gives the same result.
                if (errStr != null)
                {
                    args = new StringDictionary();
                    args.Add("MOREINFO", "Error while cancelling activity.");
                    engineErr = new ALEngineError();
                    engineErr.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "CancellActivities()", null, args, null, errStr);
                    errStr = engineErr.ErrorCollectionXML;
                }
            }
            return errStr;
        }

        /// <summary>
        /// Reports whether an activity starts on its own. ModeValue is set to the STARTMODE text
        /// whenever that text is non-empty. The method returns true only for AUTOMATIC or
        /// AUTOMANUAL, in any case. Example: "AutoManual" gives true, while "Manual" gives false
        /// with ModeValue "Manual".
        /// </summary>
        private bool CheckActivityStartMode(XPathNavigator ActivityNode, out string ModeValue)
        {
            XPathNavigator infoNode = null;
            XPathNavigator mode = null;
            // Preset so the out parameter holds an empty string on every false path where no mode
            // was found.
            ModeValue = string.Empty;
            infoNode = ActivityNode.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
           
            // An information node with no children is treated the same as a missing one.
            if (infoNode != null && infoNode.HasChildren)
            {
                mode = infoNode.SelectSingleNode(@"STARTMODE");
                if (mode != null && (!string.IsNullOrEmpty(mode.Value)))
                {
                    ModeValue = mode.Value;
                    if (mode.Value.ToUpper() == "AUTOMATIC" || mode.Value.ToUpper() == "AUTOMANUAL")
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Sets StartActivityNode to the first activity whose STARTACTIVITY text is exactly True
        /// and reports whether one was found. When none matches, the ref argument is overwritten
        /// with null.
        /// </summary>
        private bool GetStartActivity(XPathNavigator WFProcessNode,ref XPathNavigator StartActivityNode)
        {
            // The comparison is case-sensitive, so an activity with STARTACTIVITY set to true or
            // TRUE is not found.
            StartActivityNode = WFProcessNode.SelectSingleNode(@"PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() = 'True']");
            if( StartActivityNode != null)
            {
                return true;
            }
            return false;
        }
    }
}
