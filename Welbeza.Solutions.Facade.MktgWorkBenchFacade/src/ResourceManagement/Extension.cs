/*
 * Keeps pending contributor changes for each activity in a static table and turns them into an XML
 * fragment. It also works out a request's allocation status from allocated hours, and carries
 * notification targets. Callers must run Init first. They then record adds, removals and primary
 * changes through the static helpers, which create an activity's entry on first use. Finally they
 * call GetActivityContributorXml on that entry. Init replaces the table, which every caller in the
 * process shares.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
    class ActivityContributor
    {
        public string ActivityID = null;
        public string PrimaryContributorID = null;
        public string NewPrimaryContributorID = null;
        public string RemovePrimaryContributorID = null;
        public List<string> ToRemoveContributorIDs;
        public List<string> ContributorIDs;
        /// <summary>
        /// Maps activity ID to ActivityContributor. It is null until Init runs, so any helper
        /// called before Init throws NullReferenceException.
        /// </summary>
        static private System.Collections.Hashtable m_ActivityContributorList;
        static public System.Collections.Hashtable ActivityContributorList
        {
            get { return m_ActivityContributorList; }
        }

        /// <summary>
        /// A pending new primary wins over the current one, and a null or empty new ID falls back
        /// to the current ID.
        /// </summary>
        public string PrimaryContributor
        {
            get
            {
                if (!String.IsNullOrEmpty(NewPrimaryContributorID))
                    return NewPrimaryContributorID;
                else
                    return PrimaryContributorID;
            }
        }
        /// <summary>
        /// Wraps the activity ID and the contributor elements in ACTIVITY, or returns null when
        /// there is nothing to send. It removes entries from ToRemoveContributorIDs, so calling it
        /// again on the same entry can give a different result.
        /// </summary>
        public string GetActivityContributorXml()
        {
            StringBuilder sb = new StringBuilder(1024);
            string ConID;
            foreach (string ContributorID in ContributorIDs)
            {
                ConID = ContributorID;
                // An ID that is both added and removed cancels out: one occurrence leaves the
                // removal list and nothing is written. Example: ContributorIDs [A, B] and ToRemove
                // [B, C] give a relation for A, a disassociation for C, and nothing for B.
                if (ToRemoveContributorIDs.Contains(ConID))
                    ToRemoveContributorIDs.Remove(ConID);
                else
                    sb.AppendFormat("<ACTIVITY_CONTRIBUTOR TYPE='RELATION'>{0}</ACTIVITY_CONTRIBUTOR>", ConID);
            }
            foreach (string ContributorID in ToRemoveContributorIDs)
            {
                ConID = ContributorID;
                sb.AppendFormat("<ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE' >{0}</ACTIVITY_CONTRIBUTOR>", ConID);
            }

            // A primary change is written only when the new ID is set and differs from the current
            // one, and the old primary, if any, is disassociated with it. A pending removal is
            // written only when no such change applies.
            if (!String.IsNullOrEmpty(NewPrimaryContributorID) && NewPrimaryContributorID != PrimaryContributorID)
            {
                if (!String.IsNullOrEmpty(NewPrimaryContributorID))
                    sb.AppendFormat("<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>{0}</ACTIVITY_PRIMARYCONTRIBUTOR>", NewPrimaryContributorID);

                if (!String.IsNullOrEmpty(PrimaryContributorID))
                    sb.AppendFormat("<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE' >{0}</ACTIVITY_PRIMARYCONTRIBUTOR>", PrimaryContributorID);
            }
            else if (!String.IsNullOrEmpty(RemovePrimaryContributorID))
            {
                sb.AppendFormat("<ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE' >{0}</ACTIVITY_PRIMARYCONTRIBUTOR>", RemovePrimaryContributorID);
            }

            // An empty builder means no changes, so the caller gets null instead of an activity
            // that holds only its ID.
            if (sb.Length > 0)
                return "<ACTIVITY><ACTIVITYID>" + ActivityID + "</ACTIVITYID>" + sb.ToString() + "</ACTIVITY>";
            else
                return null;
        }
        static public void Init()
        {
            m_ActivityContributorList = new System.Collections.Hashtable();
        }
        static public ActivityContributor GetActivityContributor(string ActivityID)
        {
            // The entry is created with empty lists on first use, so the add and remove helpers
            // never see null lists.
            if (!ActivityContributorList.ContainsKey(ActivityID))
            {
                ActivityContributor AC = new ActivityContributor();
                AC.ActivityID = ActivityID;
                AC.ToRemoveContributorIDs = new List<String>();
                AC.ContributorIDs = new List<String>();
                ActivityContributorList.Add(ActivityID, AC);
            }

            return (ActivityContributor)ActivityContributorList[ActivityID];
        }
        /// <summary>
        /// Null or empty IDs are ignored, while repeated IDs are kept.
        /// </summary>
        static public void AddContributor(string ActivityID, string ContributorID)
        {
            if (String.IsNullOrEmpty(ContributorID))
                return;
            ActivityContributor AC = GetActivityContributor(ActivityID);
            AC.ContributorIDs.Add(ContributorID);
        }
        /// <summary>
        /// Null or empty IDs are ignored, and each call queues one removal.
        /// </summary>
        static public void RemoveContributor(string ActivityID, string ContributorID)
        {
            if (String.IsNullOrEmpty(ContributorID))
                return;
            ActivityContributor AC = GetActivityContributor(ActivityID);
            AC.ToRemoveContributorIDs.Add(ContributorID);
        }
        static public void SetCurrentPrimaryContributor(string ActivityID, string ContributorID)
        {
            ActivityContributor AC = GetActivityContributor(ActivityID);
            AC.PrimaryContributorID = ContributorID;
            // Making the ID marked for removal the current primary cancels that removal.
            if (AC.PrimaryContributorID == AC.RemovePrimaryContributorID)
                AC.RemovePrimaryContributorID = null;
        }
        static public void SetNewPrimaryContributor(string ActivityID, string ContributorID)
        {
            ActivityContributor AC = GetActivityContributor(ActivityID);
            AC.NewPrimaryContributorID = ContributorID;
            if (AC.NewPrimaryContributorID == AC.RemovePrimaryContributorID)
                AC.RemovePrimaryContributorID = null;
        }
        static public void RemovePrimaryContributor(string ActivityID, string ContributorID)
        {
            ActivityContributor AC = GetActivityContributor(ActivityID);
            // The removal is recorded unless the ID equals both the current and the new primary.
            if (AC.NewPrimaryContributorID != ContributorID ||
                AC.PrimaryContributorID != ContributorID)
                AC.RemovePrimaryContributorID = ContributorID;
        }
    }

    class RequestAllocation
    {
        private double RequestedHours;
        // hold resource->allocationhours pairs
        private Dictionary<string, double> Allocations;

        /// <summary>
        /// Double.Parse uses the current culture and throws on null or non-numeric text.
        /// </summary>
        public RequestAllocation(string ReqHours)
        {
            RequestedHours = Double.Parse(ReqHours);
            Allocations = new Dictionary<string, double>();
        }

        public void AddAllocation(string AllocationId, string AllocationHours)
        {
            // Adding an allocation ID again replaces its hours instead of summing them.
            if (Allocations.ContainsKey(AllocationId))
                Allocations[AllocationId] = Double.Parse(AllocationHours);
            else
                Allocations.Add(AllocationId, Double.Parse(AllocationHours));
        }

        //computing the hours alloted to a request.
        private double GetTotalAllocationsForRequest()
        {
            double total = 0;
            foreach (string allocationId in Allocations.Keys)
            {
                total += Allocations[allocationId];
            }
            return total;
        }

        public string GetRequestStatus()
        {
            double requestedHours = 0;
            string requestStatus = null;
            requestedHours = Convert.ToDouble(RequestedHours);

            // A total of zero gives REQUESTED, a total below the request gives PARTIALLY
            // ALLOCATED, and anything else gives ALLOCATED. Example: 40 hours requested with
            // allocations of 10 and 20 totals 30, so the status is PARTIALLY ALLOCATED. One more
            // allocation of 10 makes it ALLOCATED.
            if (GetTotalAllocationsForRequest() == 0)
                requestStatus = "REQUESTED";
            else if (GetTotalAllocationsForRequest() < requestedHours)
                requestStatus = "PARTIALLY ALLOCATED";
            else if (GetTotalAllocationsForRequest() >= requestedHours)
                requestStatus = "ALLOCATED";

            return requestStatus;
        }
    }

    /// <summary>
    /// Carries the task and activity IDs plus the user IDs to notify, and the constructor makes the
    /// list empty rather than null.
    /// </summary>
    class NotificationData
    {
        public string TaskID;
        public string ActivityID;
        public List<string> ResourceDefUserIDs;

        public NotificationData()
        {
            ResourceDefUserIDs = new List<string>();
        }
    }
}
