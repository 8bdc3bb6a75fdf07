/*
 * Applies a caller's edits to one stored activity, given as an ACTIVITY XML fragment, by splitting
 * them into separate writes. After checking the fragment, it pulls out STATUS and any modified
 * inline sub process. When edited fields or CalculateTimeLineFlag call for it, it fetches the
 * stored activity to learn its parent process, its start or end role, its duration and start date,
 * and any instantiated sub process. From these it writes a derived due date, completed duration
 * and percent done into the fragment, or routes name, description, start date and lock edits into
 * a sub process relation. It then saves the trimmed fragment, changes the state, saves the inline
 * sub process and recalculates the parent's percent done and time line, in that order, stopping at
 * the first failure. Failures return serialized error XML and success returns null; when a
 * fragment is sent for saving, InputXML is replaced by it.
 */
using System;
using System.Xml;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using System.Text;
using System.Collections.Generic;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// This is the Process Manager helper class for all the Process Manager related functionalities in Welbeza Framework.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// This method updates an Activity's and ActivityInformation's ATTRIBUTES, END ATTRIBUTES and RELATIONSHIPS according to the given XML input
        /// </summary>
        /// <param name="InputXML">The input, to update process, must follow the DTD of the Activity entity</param>
        /// <param name="UpdateAll">if false, a DUEDATE given in InputXML is dropped and an instantiated sub process is updated along with the activity</param>
        /// <param name="CalculateTimeLineFlag">if true, CalculateTimeLineForParent will be called to calculate time line for the process  </param>
        ///<param name="Check_IsSubmissionValid">If false Activity State will be changed without applying any Validation, otherwise submission will be checked for all the constraints and various validations</param>
        ///<param name="CalculatePercentDone">If false percentdone will not be calculated</param>
        /// <returns>ErrorXML if error is thrown in some function else returns null</returns>
        public String UpdateActivity(ref String InputXML, bool UpdateAll, bool CalculateTimeLineFlag, bool Check_IsSubmissionValid, bool CalculatePercentDone)
        {
            //For returning Error
            string ReturnXML = null;
            // OutputXML receives the stored activity from the hierarchical search. objError is
            // built afresh on each failure path and serialized into ReturnXML, which is what every
            // early return hands back.
            string OutputXML = null;
            ALError objError = null;

            //Create dom
            XmlDocument objDom = new XmlDocument();
            // objDomOut receives the fetched activity. The percent-done and completed-duration
            // steps also read its DURATION when the fragment has none.
            XmlDocument objDomOut = new XmlDocument();

            // Set only when the fragment carries a non-empty WORKFLOWPROCESS under SUBFLOWACTIVITY
            // marked MODIFIED=TRUE. That node is edited, detached from the activity and saved on
            // its own through inlineProcessXML.
            XmlNode inlineSubProcess = null;
            // Id of a sub process that already exists in storage for this activity, read from the
            // fetched data. It is written into the sub process relation built after the fetch.
            String subflowProcessId = null;
            String inlineProcessXML = null;

            // Holds the STATUS nodes found inside an inline sub process so they can be removed
            // before that process is saved.
            XmlNodeList parentProcessList = null;

            // Scratch node reused for the parents of nodes being removed and for containers being
            // built. Each use assigns it first, so no value carries over between steps.
            XmlNode objNodeTempContext = null;

            // sb collects the search request and sbNewXML the process info fragment; each is
            // filled at most once per call.
            StringBuilder sb = new StringBuilder();
            StringBuilder sbNewXML = new StringBuilder();
            
            // Year-1 values are placeholders. dtStartDate is replaced by the stored start date,
            // the current time or the input start date before any GetDueDate call, and dtDueDate
            // is only read after GetDueDate has filled it.
            System.DateTime dtDueDate = new System.DateTime(1, 1, 1);
            System.DateTime dtStartDate = new System.DateTime(1, 1, 1);

            // Passed by reference to CalculateTimeLineForParent at the end; nothing earlier in
            // this method adds to it.
            List<ActivityInfo> lstTimeLineInfo = new List<ActivityInfo>();

            // True when the inline sub process path is taken. It decides how name and description
            // edits are routed, whether the new start date is copied into that process, and
            // whether UpdateProcess runs after the activity save.
            bool isInlineProcess = false;
            // True when a non-empty STATUS was taken out of the fragment, so the state change runs
            // separately through ChangeActivityState after the field save.
            bool isStatus = false;
            // Becomes true only when CalculatePercentDone is set, the activity is neither a start
            // nor an end activity, and a duration, percent done or completed duration edit was
            // applied to the activity itself.
            bool isPercentDoneCalculation = false;
            // Can only become true when UpdateAll is false and the search asked for
            // SUBFLOWACTIVITY, which happens only when a name, description, start date or lock
            // probe matched. When true, duration, percent done and completed duration edits are
            // dropped from the fragment.
            bool isSubFlowInstantiated = false;
            // Set only by an input STARTDATE, not by a DURATION edit. It decides whether the new
            // start date is copied into the inline or instantiated sub process.
            bool isDuedateModified = false;
            // Marks that a name, description, start date or lock edit should reach an instantiated
            // sub process. It has an effect only together with isSubFlowInstantiated.
            bool isSubProcessUpdateRequired = false;
            bool isStartActivity = false;
            bool isEndActivity = false;
            bool isDurationModified = false;
            // Set by the name, description, start date and lock probes. It adds the
            // SUBFLOWACTIVITY relation to the search so that an instantiated sub process can be
            // found.
            bool isChiledProcessRequired = false;
            // Cleared only when the fragment has shrunk to a single child, so a request with
            // nothing left to save skips the entity update.
            bool isActivityUpdateRequired = true;

            string StatusForActivity = null;
            string parentProcessIdForActivity = null;
            string actualDuration = null;
            string actualPercentDone = null;
            string ActivityName = null;
            string DescriptionName = null;
            string startDateLock = null;
            string subProcessInfoId = null;

            // Unsigned, so a negative COMPLETEDDURATION text makes Convert.ToUInt64 throw, and the
            // request ends in the catch block.
            UInt64 iActualCompletedDuration = 0;
            double dPercentDone = 0;

            // Every failure returns serialized error XML. Exceptions from parsing, from
            // conversions or from missing nodes are turned into such XML by the catch block, which
            // is also the only place that logs.
            try
            {
                // Only null is rejected here. An empty or malformed string reaches LoadXml, which
                // throws, and is reported through the catch block.
                if (InputXML != null)
                {
                    string strRollUpFromActivityID = null;
                    objDom.LoadXml(InputXML);

                    // The relative path from the document selects the root element, so the root
                    // itself must be ACTIVITY. Any other root gives null, and the request is
                    // rejected.
                    XmlNode objActivityNode = objDom.SelectSingleNode("ACTIVITY");

                    // Once found, the root is flagged MODIFIED=TRUE, the same marker this method
                    // later puts on the sub process and process info nodes it builds.
                    if (objActivityNode != null)
                    {
                        ((XmlElement)objActivityNode).SetAttribute("MODIFIED", "TRUE");

                        // ACTIVITYID must be a direct child of the root. A missing element and an
                        // empty value are reported with the same message, in two separate branches
                        // near the end.
                        XmlNode objActivityIdNode = objActivityNode.SelectSingleNode("ACTIVITYID");

                        if (objActivityIdNode != null)
                        {
                            // An element's InnerText is never null, so in effect only an empty id
                            // is rejected; an id made only of whitespace passes.
                            if (objActivityIdNode.InnerText != null && objActivityIdNode.InnerText != string.Empty)
                            {
                                // The id stays text. It is escaped into the search filter and,
                                // only when STATUS was given, converted to UInt64 for
                                // ChangeActivityState, where non-numeric text throws.
                                strRollUpFromActivityID = objActivityIdNode.InnerText;

                                // Because HasChildNodes is required, an empty WORKFLOWPROCESS
                                // element is ignored and treated as no inline sub process.
                                XmlNode inlineProcessIsModified = objActivityNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                                if (inlineProcessIsModified != null && inlineProcessIsModified.HasChildNodes)
                                {
                                    // The MODIFIED test ignores case. A missing attribute or any
                                    // other value rejects the whole request, so this method edits
                                    // an inline sub process but never creates one.
                                    XmlNode currentNode = inlineProcessIsModified.Attributes.GetNamedItem("MODIFIED");
                                    if (currentNode != null && currentNode.InnerText.ToUpper() == "TRUE")
                                    {
                                        inlineSubProcess = inlineProcessIsModified;
                                        isInlineProcess = true;
                                    }
                                    else
                                    {
                                        // This check runs before any storage call, so nothing has
                                        // been saved when it returns.
                                        objError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED,
                                               "SubProcess can not be created while updating Activity.",
                                               ErrorObjectType.TYP_ENTITY,
                                               "Entity",
                                               ErrorType.TYP_SYSTEM,
                                               null,
                                               InputXML);
                                        ReturnXML = objError.Serialize();
                                        return ReturnXML;
                                    }
                                }

                                // STATUS leaves the fragment so that it is not saved as an
                                // ordinary field. The stored state is changed later through
                                // ChangeActivityState, after the field save has succeeded.
                                XmlNode objStatusNode = objActivityNode.SelectSingleNode("STATUS");
                                if (objStatusNode != null && !string.IsNullOrEmpty(objStatusNode.InnerText))
                                {
                                    StatusForActivity = objStatusNode.InnerText;
                                    isStatus = true;
                                    objActivityNode.RemoveChild(objStatusNode);
                                    // STATUS nodes inside an inline sub process are stripped, both
                                    // at its root and in every nested ACTIVITY, so saving that
                                    // process changes no state. This runs only when the outer
                                    // activity itself carried a non-empty STATUS.
                                    if (isInlineProcess)
                                    {
                                        XmlNode statusNode = inlineSubProcess.SelectSingleNode("STATUS");
                                        if(statusNode!=null)
                                            inlineSubProcess.RemoveChild(statusNode);

                                        // descendant::ACTIVITY/STATUS matches the STATUS children
                                        // of ACTIVITY elements at any depth below the sub process.
                                        parentProcessList = inlineSubProcess.SelectNodes("descendant::ACTIVITY/STATUS");
                                        if (parentProcessList.Count > 0)
                                        {
                                            foreach (XmlNode objXMLNodeParentProc in parentProcessList)
                                            {
                                                objNodeTempContext = objXMLNodeParentProc.ParentNode;
                                                objNodeTempContext.RemoveChild(objXMLNodeParentProc);
                                            }
                                        }
                                    }
                                }

                                // Without UpdateAll, a caller's DUEDATE is dropped; an empty
                                // DUEDATE element has no children and stays. A STARTDATE or
                                // DURATION edit further down appends a computed DUEDATE.
                                XmlNode actualDueDate = objActivityNode.SelectSingleNode("DUEDATE");
                                if (actualDueDate != null && actualDueDate.HasChildNodes && !UpdateAll)
                                {
                                    objNodeTempContext = actualDueDate.ParentNode;
                                    objNodeTempContext.RemoveChild(actualDueDate);
                                }
                                
                                // IsInputForCalculatePercentDone records whether any probed field
                                // is present. Together with CalculateTimeLineFlag, it decides
                                // whether the stored activity is fetched.
                                XmlNode objTempNode = null;
                                bool IsInputForCalculatePercentDone = false;

                                // The probes run in a fixed order and each group stops at its first
                                // field found. ACTIVITYNAME, DESCRIPTION, STARTDATE and STARTDATELOCKED
                                // set isChiledProcessRequired, while DURATION, COMPLETEDDURATION
                                // and PERCENTDONE set isDurationModified, so the probes may set
                                // both of the two flags. If none of these fields is present,
                                // the activity is fetched only for the time line (to know its
                                // parent process), and none of the derived values below are
                                // computed.
                                objTempNode = objActivityNode.SelectSingleNode("ACTIVITYNAME");
                                // Presence alone counts, so an empty ACTIVITYNAME element still
                                // triggers the fetch, while the copy further down requires
                                // non-empty text.
                                if (objTempNode != null)
                                {
                                    isChiledProcessRequired = true;
                                    IsInputForCalculatePercentDone = true;
                                }
                                if (!IsInputForCalculatePercentDone)
                                {
                                    objTempNode = objActivityNode.SelectSingleNode("DESCRIPTION");
                                    if (objTempNode != null)
                                    {
                                        isChiledProcessRequired = true;
                                        IsInputForCalculatePercentDone = true;
                                    }
                                }
                                if (!IsInputForCalculatePercentDone)
                                {
                                    objTempNode = objActivityNode.SelectSingleNode("STARTDATE");
                                    // A STARTDATE only counts when it has child elements; an empty
                                    // element is neither probed here nor used later.
                                    if (objTempNode != null && objTempNode.HasChildNodes)
                                    {
                                        isChiledProcessRequired = true;
                                        IsInputForCalculatePercentDone = true;
                                    }
                                }
                                // isDurationModified is always false on this test, so DURATION is
                                // probed whatever matched above.
                                if (!isDurationModified)
                                {
                                    objTempNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                    if (objTempNode != null && objTempNode.HasChildNodes)
                                    {
                                        IsInputForCalculatePercentDone = true;
                                        isDurationModified = true;
                                    }
                                }
                                if (!isDurationModified)
                                {
                                    objTempNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/COMPLETEDDURATION");
                                    if (objTempNode != null && objTempNode.HasChildNodes)
                                    {
                                        IsInputForCalculatePercentDone = true;
                                        isDurationModified = true;
                                    }
                                }
                                if (!isDurationModified)
                                {
                                    objTempNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/PERCENTDONE");
                                    if (objTempNode != null && objTempNode.HasChildNodes)
                                    {
                                        IsInputForCalculatePercentDone = true;
                                        isDurationModified = true;
                                    }
                                }
                                // The lock is probed only if no name, description or start date
                                // matched. If one did, the flag this probe would set is already
                                // true, and the lock value is read again after the fetch in any
                                // case.
                                if (!isChiledProcessRequired)
                                {
                                    objTempNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED");
                                    if (objTempNode != null && objTempNode.HasChildNodes)
                                    {
                                        isChiledProcessRequired = true;
                                        IsInputForCalculatePercentDone = true;
                                    }
                                }

                                // The fetch condition is any probe hit or CalculateTimeLineFlag.
                                // Without either, the method goes straight on to detaching an
                                // inline sub process and saving the fragment.
                                if (IsInputForCalculatePercentDone || CalculateTimeLineFlag)
                                {
                                    // The base request reads the activity's id, its start and end
                                    // roles and its start date, with authorization off and only
                                    // the target entity searched. The relationship blocks appended
                                    // next follow the probe results.
                                    sb.Append(@"<SEARCH>
                                                                <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                                <TARGETENTITY>
	                                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
	                                                                <SELECTLIST>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
			                                                                <ALIAS>ACTIVITYID</ALIAS>
		                                                                </EXPRESSION>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>STARTACTIVITY</FIELDNAME>
			                                                                <ALIAS>STARTACTIVITY</ALIAS>
		                                                                </EXPRESSION>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>ENDACTIVITY</FIELDNAME>
			                                                                <ALIAS>ENDACTIVITY</ALIAS>
		                                                                </EXPRESSION>
                                                                        <EXPRESSION>
			                                                                <FIELDNAME>STARTDATE</FIELDNAME>
			                                                                <ALIAS>STARTDATE</ALIAS>
		                                                                </EXPRESSION>
	                                                                </SELECTLIST>");
                                    // The search shape depends on which probe matched. Every shape
                                    // asks for PROCESS_ACTIVITY, so the parent process id becomes
                                    // known. A duration field also asks for ACTIVITY_INFORMATION. A
                                    // name, description, start date or lock asks for
                                    // ACTIVITY_INFORMATION and SUBFLOWACTIVITY with its
                                    // PROCESS_INFORMATION, so an instantiated sub process can be
                                    // found.
                                    if ((isDurationModified) && isChiledProcessRequired != false)
                                    {
                                        sb.Append(@"<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
				                                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
			                                                            </EXPRESSION>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
				                                                            <ALIAS>COMPLETEDDURATION</ALIAS>
			                                                            </EXPRESSION>
                                                                        <EXPRESSION>
				                                                            <FIELDNAME>DURATION</FIELDNAME>
				                                                            <ALIAS>DURATION</ALIAS>
			                                                            </EXPRESSION>
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>
	                                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                                            </EXPRESSION>				                                                            
		                                                            </SELECTLIST>
		                                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
				                                                            <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
			                                                            </EXPRESSION>				                                                            
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>
	                                                            </RELATIONSHIP>
                                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                                            </EXPRESSION>				                                                            
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>");
                                    }
                                    else if ((isDurationModified) && isChiledProcessRequired == false)
                                    {
                                        sb.Append(@"<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
				                                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
			                                                            </EXPRESSION>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
				                                                            <ALIAS>COMPLETEDDURATION</ALIAS>
			                                                            </EXPRESSION>
                                                                        <EXPRESSION>
				                                                            <FIELDNAME>DURATION</FIELDNAME>
				                                                            <ALIAS>DURATION</ALIAS>
			                                                            </EXPRESSION>
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>
                                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                                            </EXPRESSION>				                                                            
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>");
                                    }
                                    else if (!isDurationModified)
                                    {
                                        // When only CalculateTimeLineFlag caused the fetch, no
                                        // probe matched and this branch adds just
                                        // PROCESS_ACTIVITY. The result then has no DURATION, and
                                        // actualDuration becomes 0.
                                        if (isChiledProcessRequired != false)
                                        {
                                            sb.Append(@"<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
				                                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
			                                                            </EXPRESSION>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
				                                                            <ALIAS>COMPLETEDDURATION</ALIAS>
			                                                            </EXPRESSION>
                                                                        <EXPRESSION>
				                                                            <FIELDNAME>DURATION</FIELDNAME>
				                                                            <ALIAS>DURATION</ALIAS>
			                                                            </EXPRESSION>
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>
	                                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                                            </EXPRESSION>				                                                            
		                                                            </SELECTLIST>
		                                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
				                                                            <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
			                                                            </EXPRESSION>				                                                            
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>
	                                                            </RELATIONSHIP>");
                                        }
                                        sb.Append(@"<RELATIONSHIP NAME='PROCESS_ACTIVITY'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                                            </EXPRESSION>				                                                            
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>");
                                    }
                                    

                                    // The filter matches ACTIVITYID exactly and ignores case.
                                    // SecurityElement.Escape turns ampersands, angle brackets and
                                    // quotes in the id into entities, so the id cannot break the
                                    // request XML.
                                    sb.AppendFormat(@"<FILTERLIST>
	                                                                <FILTER>
		                                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
		                                                                <OPERATOR>EQUALTO</OPERATOR>
		                                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
		                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                                <FILTERID>1</FILTERID>
	                                                                </FILTER>
                                                                </FILTERLIST>
                                                            </TARGETENTITY>
                                                        </SEARCH>", System.Security.SecurityElement.Escape(strRollUpFromActivityID));

                                    // The interface is built for the current user, language and
                                    // tenant. GetHierarchialData returns null on success and fills
                                    // OutputXML; any other return goes to the else branch as a
                                    // failed fetch.
                                    Framework.OMInterface OMInterface = new Framework.OMInterface(UserID, this.CurrentLanguage, this.TenantName);
                                    ReturnXML = OMInterface.GetHierarchialData(sb.ToString(), ref OutputXML);

                                    if (ReturnXML == null)
                                    {
                                        // objDomOut is replaced by a fresh document loaded from
                                        // the search result. LoadXml throws on malformed output,
                                        // which the catch block reports.
                                        objDomOut = null;
                                        objDomOut = new XmlDocument();
                                        objDomOut.LoadXml(OutputXML);
                                        //Get Activity Node From OutputXML
                                        XmlNode objActivity = objDomOut.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");

                                        // The parent process comes through the PROCESS_ACTIVITY
                                        // relation, which every search shape requests.
                                        XmlNode objParentProcess = objActivity.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
                                        if (objParentProcess != null)
                                        {
                                            if (objParentProcess.HasChildNodes)
                                            {
                                                // parentProcessIdForActivity is filled when the
                                                // activity was fetched and has a parent with
                                                // content. Otherwise it stays null when it is
                                                // passed to the parent percent-done and time line
                                                // calculations below.
                                                parentProcessIdForActivity = objParentProcess.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
                                            }
                                        }

                                        //DURATION
                                        XmlNode objDurationNode = objActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                        // A missing or empty stored DURATION becomes 0, and that
                                        // is what GetDueDate receives when the fragment changes
                                        // the start date but not the duration.
                                        if (objDurationNode != null && !string.IsNullOrEmpty(objDurationNode.InnerText))
                                            actualDuration = objDurationNode.InnerText;
                                        else
                                            actualDuration = "0";

                                        //STARTDATE
                                        XmlNode objStartDateNode = objActivity.SelectSingleNode("STARTDATE");
                                        // The stored start date is used with its full time of day,
                                        // and it is the base for a duration-only edit. Int32.Parse
                                        // throws on bad text, and the DateTime constructor throws
                                        // on an impossible date such as month 13.
                                        if (objStartDateNode != null && objStartDateNode.HasChildNodes)
                                        {
                                            int istartYear = Int32.Parse(objStartDateNode.SelectSingleNode("YEAR").InnerText);
                                            int istartMonth = Int32.Parse(objStartDateNode.SelectSingleNode("MONTH").InnerText);
                                            int istartDay = Int32.Parse(objStartDateNode.SelectSingleNode("DAY").InnerText);
                                            int istartHour = Int32.Parse(objStartDateNode.SelectSingleNode("HOUR").InnerText);
                                            int istartMinute = Int32.Parse(objStartDateNode.SelectSingleNode("MINUTE").InnerText);
                                            int istartSecond = Int32.Parse(objStartDateNode.SelectSingleNode("SECOND").InnerText);

                                            dtStartDate = new System.DateTime(istartYear, istartMonth, istartDay, istartHour, istartMinute, istartSecond);
                                        }
                                        else
                                        {
                                            // With no stored start date, the current local time
                                            // stands in, so a duration edit then counts its due
                                            // date from now.
                                            dtStartDate = System.DateTime.Now;
                                        }

                                        //STARTACTIVITY
                                        XmlNode objStartActivity = objActivity.SelectSingleNode("STARTACTIVITY");
                                        // STARTACTIVITY and ENDACTIVITY are always requested and
                                        // compared without regard to case. If either is TRUE,
                                        // edits on this activity never trigger the parent's
                                        // percent-done recalculation.
                                        if (objStartActivity.InnerText.ToUpper() == "TRUE")
                                            isStartActivity = true;

                                        //ENDACTIVITY
                                        XmlNode objEndActivity = objActivity.SelectSingleNode("ENDACTIVITY");
                                        if (objEndActivity.InnerText.ToUpper() == "TRUE")
                                            isEndActivity = true;

                                        // The instantiated sub process is read only without
                                        // UpdateAll. It appears in the result only when the search
                                        // asked for SUBFLOWACTIVITY, and it needs child content to
                                        // count.
                                        if (!UpdateAll)
                                        {
                                            XmlNode subflowProc = objActivity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                                            if (subflowProc != null)
                                            {
                                                if (subflowProc.HasChildNodes)
                                                {
                                                    subflowProcessId = subflowProc.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
                                                    isSubFlowInstantiated = true;
                                                    // The process info id is kept so that a
                                                    // STARTDATELOCKED edit can be addressed to the sub
                                                    // process's information record.
                                                    subProcessInfoId = subflowProc.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;
                                                }
                                            }
                                        }


                                        // A non-empty name goes into the inline sub process's
                                        // PROCESSNAME, which is created in objDom when absent, or
                                        // is kept for an instantiated sub process. ACTIVITYNAME
                                        // itself stays in the fragment, so the activity is renamed
                                        // in both cases.
                                        objTempNode = objActivityNode.SelectSingleNode("ACTIVITYNAME");
                                        if (objTempNode != null && !string.IsNullOrEmpty(objTempNode.InnerText))
                                        {
                                            if (isInlineProcess)
                                            {
                                                XmlNode ProcessName = inlineSubProcess.SelectSingleNode("PROCESSNAME");
                                                if (ProcessName != null)
                                                    ProcessName.InnerText = objTempNode.InnerText;
                                                else
                                                {
                                                    ProcessName = objDom.CreateElement("PROCESSNAME");
                                                    ProcessName.InnerText = objTempNode.InnerText;
                                                    inlineSubProcess.AppendChild(ProcessName);
                                                }
                                            }
                                            else
                                            {
                                                ActivityName = objTempNode.InnerText;
                                                // This flag only has an effect if
                                                // isSubFlowInstantiated is also true; with no sub
                                                // process, the name simply stays on the activity.
                                                isSubProcessUpdateRequired = true;
                                            }
                                        }

                                        // The description is handled like the name: it is copied
                                        // into an inline sub process or kept for an instantiated
                                        // one, while the activity keeps its own DESCRIPTION.
                                        objTempNode = objActivityNode.SelectSingleNode("DESCRIPTION");
                                        if (objTempNode != null && !string.IsNullOrEmpty(objTempNode.InnerText))
                                        {
                                            if (isInlineProcess)
                                            {
                                                XmlNode Description = inlineSubProcess.SelectSingleNode("DESCRIPTION");
                                                if (Description != null)
                                                    Description.InnerText = objTempNode.InnerText;
                                                else
                                                {
                                                    Description = objDom.CreateElement("DESCRIPTION");
                                                    Description.InnerText = objTempNode.InnerText;
                                                    inlineSubProcess.AppendChild(Description);
                                                }
                                            }
                                            else
                                            {
                                                DescriptionName = objTempNode.InnerText;
                                                isSubProcessUpdateRequired = true;
                                            }

                                        }

                                        objTempNode = objActivityNode.SelectSingleNode("STARTDATE");
                                        if (objTempNode != null && objTempNode.HasChildNodes)
                                        {
                                            // Only YEAR, MONTH and DAY are read, so the new start
                                            // date falls at midnight. It replaces dtStartDate,
                                            // which becomes the sub process start date and the
                                            // base of any duration edit below.
                                            dtStartDate = new System.DateTime(Convert.ToInt32(objTempNode.SelectSingleNode("YEAR").InnerText), Convert.ToInt32(objTempNode.SelectSingleNode("MONTH").InnerText), Convert.ToInt32(objTempNode.SelectSingleNode("DAY").InnerText));
                                            // The due date is computed from the new start date and
                                            // the stored duration. If DURATION is also given, the
                                            // step below recomputes it from the same start date
                                            // with the new duration, and that later value is the
                                            // one kept.
                                            GetDueDate(dtStartDate, actualDuration, out dtDueDate);
                                            // A DUEDATE with children can only remain here when
                                            // UpdateAll kept it. Its DAY, MONTH and YEAR are
                                            // overwritten, and any other children are left as they
                                            // were; otherwise a new DUEDATE with those three parts
                                            // is appended.
                                            XmlNode tempActDuedate = objActivityNode.SelectSingleNode("DUEDATE");
                                            if (tempActDuedate != null && tempActDuedate.HasChildNodes)
                                            {
                                                tempActDuedate.SelectSingleNode("DAY").InnerText = dtDueDate.Day.ToString();
                                                tempActDuedate.SelectSingleNode("MONTH").InnerText = dtDueDate.Month.ToString();
                                                tempActDuedate.SelectSingleNode("YEAR").InnerText = dtDueDate.Year.ToString();
                                            }
                                            else
                                            {
                                                XmlNode objDayNode = objDom.CreateElement("DAY");
                                                objDayNode.InnerText = dtDueDate.Day.ToString();
                                                XmlNode objMonthNode = objDom.CreateElement("MONTH");
                                                objMonthNode.InnerText = dtDueDate.Month.ToString();
                                                XmlNode objYearNode = objDom.CreateElement("YEAR");
                                                objYearNode.InnerText = dtDueDate.Year.ToString();
                                                tempActDuedate = objDom.CreateElement("DUEDATE");
                                                tempActDuedate.AppendChild(objDayNode);
                                                tempActDuedate.AppendChild(objMonthNode);
                                                tempActDuedate.AppendChild(objYearNode);
                                                objActivityNode.AppendChild(tempActDuedate);
                                            }
                                            // isDuedateModified now carries the start date to a
                                            // sub process, and isSubProcessUpdateRequired lets an
                                            // instantiated one receive it.
                                            isDuedateModified = true;
                                            isSubProcessUpdateRequired = true;
                                        }

                                        // For an activity with an instantiated sub process, a
                                        // DURATION edit is dropped so that the stored duration is
                                        // kept. Otherwise the edit becomes actualDuration and the
                                        // due date is recomputed.
                                        objTempNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                        if (objTempNode != null && !string.IsNullOrEmpty(objTempNode.InnerText))
                                        {
                                            if (isSubFlowInstantiated)
                                            {
                                                objNodeTempContext = objTempNode.ParentNode;
                                                objNodeTempContext.RemoveChild(objTempNode);
                                            }
                                            else
                                            {
                                                actualDuration = objTempNode.InnerText;
                                                // dtStartDate is the input start date if one was
                                                // given, else the stored start date with its time,
                                                // else the current time.
                                                GetDueDate(dtStartDate, actualDuration, out dtDueDate);
                                                XmlNode tempActDuedate = objActivityNode.SelectSingleNode("DUEDATE");
                                                if (tempActDuedate != null && tempActDuedate.HasChildNodes)
                                                {
                                                    tempActDuedate.SelectSingleNode("DAY").InnerText = dtDueDate.Day.ToString();
                                                    tempActDuedate.SelectSingleNode("MONTH").InnerText = dtDueDate.Month.ToString();
                                                    tempActDuedate.SelectSingleNode("YEAR").InnerText = dtDueDate.Year.ToString();
                                                }
                                                else
                                                {
                                                    XmlNode objDayNode = objDom.CreateElement("DAY");
                                                    objDayNode.InnerText = dtDueDate.Day.ToString();
                                                    XmlNode objMonthNode = objDom.CreateElement("MONTH");
                                                    objMonthNode.InnerText = dtDueDate.Month.ToString();
                                                    XmlNode objYearNode = objDom.CreateElement("YEAR");
                                                    objYearNode.InnerText = dtDueDate.Year.ToString();
                                                    tempActDuedate = objDom.CreateElement("DUEDATE");
                                                    tempActDuedate.AppendChild(objDayNode);
                                                    tempActDuedate.AppendChild(objMonthNode);
                                                    tempActDuedate.AppendChild(objYearNode);
                                                    objActivityNode.AppendChild(tempActDuedate);
                                                }
                                                // Start and end activities never request the parent
                                                // percent-done recalculation, and a false
                                                // CalculatePercentDone suppresses it for every
                                                // activity.
                                                if (!isStartActivity && !isEndActivity)
                                                {
                                                    if (CalculatePercentDone)
                                                    {
                                                        isPercentDoneCalculation = true;
                                                    }
                                                }
                                            }
                                        }
                                        // A PERCENTDONE edit is turned into a completed duration.
                                        // With an instantiated sub process, it is dropped from the
                                        // fragment instead.
                                        objTempNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/PERCENTDONE");
                                        if (objTempNode != null && !string.IsNullOrEmpty(objTempNode.InnerText))
                                        {
                                            if (isSubFlowInstantiated)
                                            {
                                                objNodeTempContext = objTempNode.ParentNode;
                                                objNodeTempContext.RemoveChild(objTempNode);
                                            }
                                            else
                                            {
                                                actualPercentDone = objTempNode.InnerText;
                                                // The duration comes from the fragment's DURATION
                                                // when that element exists, else from the fetched
                                                // activity. An input DURATION element that exists
                                                // but is empty gives 0 rather than the stored value.
                                                objTempNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                                if (objTempNode == null)
                                                {
                                                    objTempNode = objDomOut.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                                }
                                                if (objTempNode != null && !string.IsNullOrEmpty(objTempNode.InnerText))
                                                {
                                                    actualDuration = objTempNode.InnerText;
                                                }
                                                else
                                                {
                                                    actualDuration = "0";
                                                }
                                                // completed = duration * percent / 100, rounded by
                                                // Convert.ToUInt64 to the nearest whole number, with
                                                // halves going to the even one. Duration 8 at 50
                                                // percent gives 4; duration 10 at 25 percent gives
                                                // 2.5, which is stored as 2. A clearly negative
                                                // product such as -1 throws an OverflowException,
                                                // and non-numeric text throws a FormatException.
                                                UInt64 iTemp = Convert.ToUInt64((Convert.ToDouble(actualDuration) * Convert.ToDouble(actualPercentDone)) / 100);
                                                // A result of 0 writes nothing, so COMPLETEDDURATION
                                                // keeps whatever the fragment held. A positive
                                                // result overwrites it or is appended under
                                                // ACTIVITYINFORMATION, which exists because
                                                // PERCENTDONE was found inside it.
                                                if (iTemp > 0)
                                                {
                                                    XmlNode objTmpNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/COMPLETEDDURATION");
                                                    if (objTmpNode != null)
                                                    {
                                                        objTmpNode.InnerText = iTemp.ToString();
                                                    }
                                                    else
                                                    {
                                                        objTmpNode = objDom.CreateElement("COMPLETEDDURATION");
                                                        objTmpNode.InnerText = iTemp.ToString();
                                                        objNodeTempContext = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                                                        objNodeTempContext.AppendChild(objTmpNode);
                                                    }
                                                }
                                                if (!isStartActivity && !isEndActivity)
                                                {
                                                    if (CalculatePercentDone)
                                                    {
                                                        isPercentDoneCalculation = true;
                                                    }
                                                }
                                            }
                                        }
                                        // This step runs after the percent-done step, so it also
                                        // sees a COMPLETEDDURATION written there and rewrites
                                        // PERCENTDONE from it. Duration 10 at 33 percent gives
                                        // completed 3, and the percent stored becomes 30.
                                        objTempNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/COMPLETEDDURATION");
                                        if (objTempNode != null && !string.IsNullOrEmpty(objTempNode.InnerText))
                                        {
                                            if (isSubFlowInstantiated)
                                            {
                                                objNodeTempContext = objTempNode.ParentNode;
                                                objNodeTempContext.RemoveChild(objTempNode);
                                            }
                                            else
                                            {
                                                // Convert.ToUInt64 throws on negative or non-numeric
                                                // text, which ends the request in the catch block.
                                                iActualCompletedDuration = Convert.ToUInt64(objTempNode.InnerText);
                                                objTempNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                                if (objTempNode == null)
                                                {
                                                    objTempNode = objDomOut.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                                }
                                                if (objTempNode != null && !string.IsNullOrEmpty(objTempNode.InnerText))
                                                {
                                                    actualDuration = objTempNode.InnerText;
                                                }
                                                else
                                                {
                                                    actualDuration = "0";
                                                }
                                                // A completed duration above the duration rejects
                                                // the request before anything is saved. Completed 12
                                                // against duration 10 fails, and with duration 0 any
                                                // positive completed duration fails.
                                                if (iActualCompletedDuration > Convert.ToDouble(actualDuration))
                                                {
                                                    objError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED,
                                                       "Completed Duration is grater than Activity Duration.",
                                                       ErrorObjectType.TYP_ENTITY,
                                                       "Entity",
                                                       ErrorType.TYP_SYSTEM,
                                                       null,
                                                       InputXML);
                                                    ReturnXML = objError.Serialize();
                                                    return ReturnXML;
                                                }
                                                else
                                                {
                                                    // percent = completed * 100 / duration, so 3 of 12
                                                    // gives 25. A duration given exactly as the text 0
                                                    // leaves the percent at 0.
                                                    if (actualDuration != "0" && iActualCompletedDuration <= Convert.ToDouble(actualDuration))
                                                    {
                                                         dPercentDone = (iActualCompletedDuration * 100)/Convert.ToDouble(actualDuration);
                                                    }
                                                    else
                                                    {
                                                        dPercentDone = 0;
                                                    }
                                                   
                                                    // Only a positive percent is written. An existing
                                                    // PERCENTDONE gets the full double text, while a new
                                                    // one is rounded by Convert.ToInt32, so 1 of 3
                                                    // stores a repeating 33.33 in the first case and 33
                                                    // in the second.
                                                    if (dPercentDone > 0)
                                                    {
                                                        XmlNode objTmpNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/PERCENTDONE");
                                                        if (objTmpNode != null)
                                                        {
                                                            objTmpNode.InnerText = dPercentDone.ToString();
                                                        }
                                                        else
                                                        {
                                                            objTmpNode = objDom.CreateElement("PERCENTDONE");
                                                            objTmpNode.InnerText = Convert.ToInt32(dPercentDone).ToString();
                                                            objNodeTempContext = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                                                            objNodeTempContext.AppendChild(objTmpNode);
                                                        }
                                                    }
                                                    if (!isStartActivity && !isEndActivity)
                                                    {
                                                        if (CalculatePercentDone)
                                                        {
                                                            isPercentDoneCalculation = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // A non-empty STARTDATELOCKED is kept for an instantiated
                                        // sub process's information record, and the element also
                                        // stays in the fragment.
                                        XmlNode objStartDateLockNode = objActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED");
                                        if (objStartDateLockNode != null && !string.IsNullOrEmpty(objStartDateLockNode.InnerText))
                                        {
                                            startDateLock = objStartDateLockNode.InnerText;
                                            isSubProcessUpdateRequired = true;
                                        }

                                    }
                                    else
                                    {
                                        //Raise Error if Activity could not be fetched
                                        objError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED,
                                           "Error while getting Activity.",
                                           ErrorObjectType.TYP_ENTITY,
                                           "Entity",
                                           ErrorType.TYP_SYSTEM,
                                           null,
                                           InputXML);

                                        // A failed fetch stops the request before anything is
                                        // saved. The search's own error XML in ReturnXML is
                                        // replaced by this generic error.
                                        ReturnXML = objError.Serialize();
                                        return ReturnXML;
                                    }
                                }

                                // The inline sub process is finished and detached here, after
                                // every step that copies values into it.
                                if (isInlineProcess)
                                {
                                    if (isDuedateModified)
                                    {
                                        // The activity's new start date becomes the sub process's
                                        // STARTDATE, as day, month and year. An existing STARTDATE
                                        // with children has those three parts overwritten;
                                        // otherwise a new one is appended.
                                        XmlNode tempProcDuedate = inlineSubProcess.SelectSingleNode("STARTDATE");
                                        if (tempProcDuedate != null && tempProcDuedate.HasChildNodes)
                                        {
                                            tempProcDuedate.SelectSingleNode("DAY").InnerText = dtStartDate.Day.ToString();
                                            tempProcDuedate.SelectSingleNode("MONTH").InnerText = dtStartDate.Month.ToString();
                                            tempProcDuedate.SelectSingleNode("YEAR").InnerText = dtStartDate.Year.ToString();
                                        }
                                        else
                                        {
                                            XmlNode objDayNode = objDom.CreateElement("DAY");
                                            objDayNode.InnerText = dtStartDate.Day.ToString();
                                            XmlNode objMonthNode = objDom.CreateElement("MONTH");
                                            objMonthNode.InnerText = dtStartDate.Month.ToString();
                                            XmlNode objYearNode = objDom.CreateElement("YEAR");
                                            objYearNode.InnerText = dtStartDate.Year.ToString();
                                            tempProcDuedate = objDom.CreateElement("STARTDATE");
                                            tempProcDuedate.AppendChild(objDayNode);
                                            tempProcDuedate.AppendChild(objMonthNode);
                                            tempProcDuedate.AppendChild(objYearNode);
                                            inlineSubProcess.AppendChild(tempProcDuedate);
                                        }
                                    }

                                    // The process is serialized after the name, description, start
                                    // date and STATUS edits, so all of them reach UpdateProcess.
                                    inlineProcessXML = inlineSubProcess.OuterXml;

                                    // The WORKFLOWPROCESS sits under SUBFLOWACTIVITY, which is
                                    // itself a direct child of the activity. Removing both keeps
                                    // the sub process out of the entity save.
                                    XmlNode inlineProcessParent = inlineSubProcess.ParentNode;
                                    inlineProcessParent.RemoveChild(inlineSubProcess);
                                    objActivityNode.RemoveChild(inlineProcessParent);
                                }
                                else if (isSubFlowInstantiated)
                                {
                                    // With an instantiated sub process, the edits meant for it go
                                    // out in the same save, as a SUBFLOWACTIVITY relation. That
                                    // relation holds a WORKFLOWPROCESS marked MODIFIED and
                                    // identified by subflowProcessId.
                                    if (isSubProcessUpdateRequired)
                                    {
                                        objNodeTempContext = objDom.CreateElement("SUBFLOWACTIVITY");
                                        ((XmlElement)objNodeTempContext).SetAttribute("TYPE", "RELATION");
                                        XmlNode objWorkflowProcessNode = objDom.CreateElement("WORKFLOWPROCESS");
                                        ((XmlElement)objWorkflowProcessNode).SetAttribute("MODIFIED", "TRUE");
                                        objActivityNode.AppendChild(objNodeTempContext);
                                        objNodeTempContext.AppendChild(objWorkflowProcessNode);

                                        XmlNode objMyProcessId = objDom.CreateElement("WORKFLOWPROCESSID");
                                        objMyProcessId.InnerText = subflowProcessId;
                                        objWorkflowProcessNode.AppendChild(objMyProcessId);
                                        
                                        // The sub process receives the activity's new start date,
                                        // as day, month and year only, and only when the input
                                        // changed STARTDATE.
                                        if (isDuedateModified)
                                        {
                                            XmlNode objDayNode = objDom.CreateElement("DAY");
                                            objDayNode.InnerText = dtStartDate.Day.ToString();
                                            XmlNode objMonthNode = objDom.CreateElement("MONTH");
                                            objMonthNode.InnerText = dtStartDate.Month.ToString();
                                            XmlNode objYearNode = objDom.CreateElement("YEAR");
                                            objYearNode.InnerText = dtStartDate.Year.ToString();
                                            XmlNode objSprocessStartDate = objDom.CreateElement("STARTDATE");
                                            objSprocessStartDate.AppendChild(objDayNode);
                                            objSprocessStartDate.AppendChild(objMonthNode);
                                            objSprocessStartDate.AppendChild(objYearNode);
                                            objWorkflowProcessNode.AppendChild(objSprocessStartDate);
                                        }

                                        // The name and the description are each added only when
                                        // non-empty text was captured for them.
                                        if (!string.IsNullOrEmpty(ActivityName))
                                        {
                                            XmlNode objSubProcessName = objDom.CreateElement("PROCESSNAME");
                                            objSubProcessName.InnerText = ActivityName;
                                            objWorkflowProcessNode.AppendChild(objSubProcessName);
                                        }


                                        if (!string.IsNullOrEmpty(DescriptionName))
                                        {
                                            XmlNode objSubProcessDesc = objDom.CreateElement("DESCRIPTION");
                                            objSubProcessDesc.InnerText = DescriptionName;
                                            objWorkflowProcessNode.AppendChild(objSubProcessDesc);
                                        }
                                        // A lock edit adds a PROCESS_INFORMATION relation whose
                                        // WORKFLOWPROCESSINFO is addressed by the fetched info id.
                                        // The lock text is escaped, while the id is inserted as it
                                        // was read; assigning InnerXml parses the string into
                                        // elements of objDom.
                                        if (startDateLock != null)
                                        {
                                            objNodeTempContext = objDom.CreateElement("PROCESS_INFORMATION");
                                            ((XmlElement)objNodeTempContext).SetAttribute("TYPE", "RELATION");
                                            objWorkflowProcessNode.AppendChild(objNodeTempContext);

                                            sbNewXML.AppendFormat(@"<WORKFLOWPROCESSINFO MODIFIED='TRUE'>
							                                    <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
							                                    <STARTDATELOCKED>{1}</STARTDATELOCKED>
							                                 </WORKFLOWPROCESSINFO>", subProcessInfoId, System.Security.SecurityElement.Escape(startDateLock));
                                            objNodeTempContext.InnerXml = sbNewXML.ToString();
                                        }
                                    }
                                }

                                // ACTIVITYID is a required direct child that is never removed, so
                                // a single remaining child is the id itself. For example, a
                                // request that carried only an id and a STATUS is left with just
                                // the id, and the entity save is skipped.
                                if (objActivityNode.HasChildNodes && objActivityNode.ChildNodes.Count == 1)
                                {
                                    isActivityUpdateRequired = false;
                                }

                                if (isActivityUpdateRequired)
                                {
                                    // The caller's variable is replaced by the edited fragment
                                    // before saving, so it stays replaced whether or not the save
                                    // succeeds, except that a failed Execute sets it to null.
                                    InputXML = objActivityNode.OuterXml;

                                    //Update Process with XML input
                                    ReturnXML = UpdateProcessXMLForResourceRequest(ref InputXML);
                                    if (string.IsNullOrEmpty(ReturnXML))
                                    {

                                        //Prepare XMl for Update Operation
                                        ReturnXML = GetOperationXML(ref InputXML, true, "ENTITY", null);
                                        if (ReturnXML != null)
                                        {
                                            objError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED,
                                                       "Error while updating Activity.",
                                                       ErrorObjectType.TYP_ENTITY,
                                                       "Entity",
                                                       ErrorType.TYP_SYSTEM,
                                                       null,
                                                       InputXML);

                                            ReturnXML = objError.Serialize();
                                            return ReturnXML;
                                        }

                                        // Execute performs the save. A failure is wrapped by
                                        // PrepareErrorXML, and InputXML is set to null before
                                        // returning.
                                        Framework.OMInterface OMInterface = new Framework.OMInterface(UserID, this.CurrentLanguage, this.TenantName);
                                        ReturnXML = OMInterface.Execute(ref InputXML);
                                        if (ReturnXML != null)
                                        {
                                            ReturnXML = PrepareErrorXML(ReturnXML, ErrorCodes.PROCESS_MODIFICATION_FAILED, ErrorObjectType.TYP_ENTITY);
                                            InputXML = null;
                                            return ReturnXML;
                                        }
                                    }
                                    else
                                    {
                                        // A failure from UpdateProcessXMLForResourceRequest ends
                                        // the request with a generic error; the text that method
                                        // returned is not passed on.
                                        objError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED,
                                                      "Error while updating Activity.",
                                                      ErrorObjectType.TYP_ENTITY,
                                                      "Entity",
                                                      ErrorType.TYP_SYSTEM,
                                                      null,
                                                      InputXML);

                                        ReturnXML = objError.Serialize();
                                        return ReturnXML;
                                    }
                                }

                                // The state change runs only after the field save has succeeded or
                                // was skipped as empty, and it passes Check_IsSubmissionValid
                                // through. The id is converted to UInt64 here, so a non-numeric id
                                // throws and lands in the catch block.
                                if (isStatus)
                                {
                                    ReturnXML = ChangeActivityState(Convert.ToUInt64(strRollUpFromActivityID), StatusForActivity, Check_IsSubmissionValid, false);
                                    if (ReturnXML != null)
                                    {
                                        // A failure of the state change is wrapped in an engine
                                        // error collection that names ChangeActivityState and
                                        // attaches the returned text, instead of in an ALError.
                                        Welbeza.Services.Engines.ALEngineError engError = new Welbeza.Services.Engines.ALEngineError();
                                        engError.AppendError("PROCESS_MODIFICATION_FAILED",
                                        this.GetType().ToString(),
                                        "ChangeActivityState()",
                                        null,
                                        ReturnXML);


                                        ReturnXML = engError.ErrorCollectionXML;
                                        return ReturnXML;
                                    }
                                }
                                // The inline sub process is saved after the activity fields and
                                // state. Its failure message carries the activity fragment, not
                                // inlineProcessXML.
                                if (isInlineProcess)
                                {
                                    ReturnXML = UpdateProcess(false, true, ref inlineProcessXML);
                                    if (ReturnXML != null)
                                    {
                                        objError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED,
                                                     "Error while updating Activity SubProcess.",
                                                     ErrorObjectType.TYP_ENTITY,
                                                     "Entity",
                                                     ErrorType.TYP_SYSTEM,
                                                     null,
                                                     InputXML);

                                        ReturnXML = objError.Serialize();
                                        return ReturnXML;
                                    }
                                }

                                // The parent's percent done is recomputed only when a duration,
                                // percent or completed edit was applied to an activity that is
                                // neither a start nor an end activity.
                                if (isPercentDoneCalculation)
                                {
                                    if (CalculatePercentDone)
                                    {
                                        //Calculate PercentDone for the parent process
                                        ReturnXML = CalculatePercentDoneForParent(parentProcessIdForActivity, true);
                                        // Steps that already ran, including the activity save, are
                                        // not undone by this method when a later step fails.
                                        if (ReturnXML != null)
                                        {
                                            objError = new ALError(ErrorCodes.PROCESS_CALCULATION_FAILED,
                                                      "Error while updating Process PercentDone.",
                                                      ErrorObjectType.TYP_PROCESS,
                                                      "Entity",
                                                      ErrorType.TYP_APPLICATION,
                                                      null,
                                                      ReturnXML);

                                            ReturnXML = objError.Serialize();
                                            return ReturnXML;
                                        }
                                    }
                                }
                                // The time line runs whenever CalculateTimeLineFlag is set,
                                // whatever fields changed. The flag forces the fetch, so the
                                // parent id is known whenever the activity has a parent, and a
                                // returned failure text is passed into the new ALError.
                                if (CalculateTimeLineFlag)
                                {
                                    //Calculate Time Line for the parent process
                                    ReturnXML = CalculateTimeLineForParent(parentProcessIdForActivity, ref lstTimeLineInfo);
                                    if (ReturnXML != null)
                                    {
                                        objError = new ALError(ErrorCodes.PROCESS_CALCULATION_FAILED,
                                                  "Error while calculating time line for the process.",
                                                  ErrorObjectType.TYP_PROCESS,
                                                  "Entity",
                                                  ErrorType.TYP_SYSTEM,
                                                  null,
                                                  ReturnXML);

                                        ReturnXML = objError.Serialize();
                                        return ReturnXML;
                                    }
                                }
                            }
                            else
                            {
                                // Reached when ACTIVITYID exists but its text is empty.
                                objError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED,
                                          "Activity id not provided.",
                                          ErrorObjectType.TYP_ENTITY,
                                          "Entity",
                                          ErrorType.TYP_SYSTEM,
                                          null,
                                          InputXML);

                                ReturnXML = objError.Serialize();
                                return ReturnXML;
                            }
                        }
                        else
                        {
                            // Reached when the root has no ACTIVITYID child.
                            objError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED,
                                      "Activity id not provided.",
                                      ErrorObjectType.TYP_ENTITY,
                                      "Entity",
                                      ErrorType.TYP_SYSTEM,
                                      null,
                                      InputXML);

                            ReturnXML = objError.Serialize();
                            return ReturnXML;
                        }
                    }
                    else
                    {
                        // Reached when the document's root element is not ACTIVITY.
                        objError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED,
                                  "Activity node not provided.",
                                  ErrorObjectType.TYP_ENTITY,
                                  "Entity",
                                  ErrorType.TYP_SYSTEM,
                                  null,
                                  InputXML);

                        ReturnXML = objError.Serialize();
                        return ReturnXML;
                    }
                }
                else
                {
                    objError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED,
                              "InputXML is empty.",
                              ErrorObjectType.TYP_ENTITY,
                              "Entity",
                              ErrorType.TYP_SYSTEM,
                              null,
                              InputXML);

                    ReturnXML = objError.Serialize();
                    return ReturnXML;
                }
                // Every failure has already returned by this point, and each value ReturnXML held
                // on the way had to be null for the path to continue, so it is null here.
                return ReturnXML;
            }

            catch (Exception ex)
            {
                // Any exception ends up here, whether from XML parsing, from number or date
                // conversion or from a missing node. The error carries the exception and InputXML
                // as it stands, which may already be the edited fragment, and it is the only error
                // this method writes to the tenant's log.
                objError = new ALError(ErrorCodes.PROCESS_MODIFICATION_FAILED,
                                        "Exception while modifing activity",
                                        ErrorObjectType.TYP_ENTITY, "Entity",
                                        ErrorType.TYP_APPLICATION,
                                        ex,
                                        InputXML);

                ReturnXML = objError.Serialize();
                ExceptionTracing.LogError(this.TenantName, ReturnXML);
                return ReturnXML;
            }
        }
    }
}
