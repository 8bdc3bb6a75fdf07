/*
 * Works out how far a workflow process has progressed and saves that figure back to the process
 * record, and decides whether a process may be submitted by checking its subflow chain.
 * CalculatePercentDone starts from duration totals passed in by the caller. When the ratio is over
 * 100 or every activity is requested, it re-reads the process's activities through
 * OMInterface.GetHierarchialData and re-sums their durations. It then sends an edited copy of the
 * process XML, carrying a PERCENTDONE element, back through OMInterface.Execute. IsSubmitValid
 * searches for the first subflow of a process, applies CheckTRCondition to it, and calls itself on
 * that subflow while the subflow is still NEW or DRAFT.
 */
using System;
using System.Xml;
using Welbeza.Framework;
using System.Data;
using System.Text;
using System.IO;
using Welbeza.Diagnostic;
using System.Linq;
using System.Xml.XPath;


namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Returns null on success, or a serialized error string when the search fails, the update
        /// fails or an exception is thrown. PercentDone and the two out totals always get a value,
        /// because they are set before any branch. The caller's WFProcessNode must hold a
        /// WORKFLOWPROCESSID child and a PROCESS_INFORMATION/WORKFLOWPROCESSINFO element. The
        /// DURATION and COMPLETEDDURATION children of that element are needed too, but only on the
        /// search paths. If any of these is missing, the null dereference lands in the catch block
        /// and an error string is returned.
        /// </summary>
        public string CalculatePercentDone(XmlNode WFProcessNode, ulong ProcessDuration, ulong CompletedDuration, bool GetAllActivities, out double PercentDone, out ulong Out_CompletedDuration, out ulong Out_Duration)
        {
            string errorResult = null;
            ALError error = null;
            StringReader strReader = null;
            XPathDocument xpathdoc = null;
            XmlDocument xmldoc = null;
            XmlNode WFProcessInfoNode = null;
            XmlNode durationNode = null;
            XmlNode percentDoneNode = null;
            XmlNode completedDurationNode = null;
            string replyXml = null;
            ulong duration = 0;
            ulong completedDuration = 0;
            double calculatedPercent = 0;
            bool blnModified = false;
            string strWFProcessID = null;
            string strprocess = null;
            string strWFProcessStatus = null;
            StringBuilder insertionXML = null;
            StringBuilder wfprocessSearch = null;


            OMInterface omObj = null;

            try
            {
                xmldoc = new XmlDocument();
                // One OMInterface serves both the read and the update below, scoped to the current
                // user, language and tenant.
                omObj = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);

                //As cumulative duration of all the activities is already calculated, there is no need to calculate
                //here again
                Out_CompletedDuration = CompletedDuration;
                // These out values stand only when no re-summing takes place. The active-activity
                // and completed/cancelled branches further down replace them.
                Out_Duration = ProcessDuration;


                // Calculate percent done from cumulative duration and cumulative completed duration as there may be 
                // subflows and their duration may not have been added to the process duration

                if (ProcessDuration == 0)
                {
                    // A zero total gives 0 rather than a division by zero. With GetAllActivities
                    // false, the else branch below then saves 0 as PERCENTDONE.
                    PercentDone = 0;
                }
                else
                {
                    // For example, CompletedDuration 30 and ProcessDuration 120 give 30 / 120 *
                    // 100 = 25. Both values are converted to double first, so the division keeps
                    // its fraction instead of truncating as ulong division would.
                    PercentDone = Convert.ToDouble(CompletedDuration) / Convert.ToDouble(ProcessDuration) * 100;
                }

                // A ratio above 100 means the cumulative totals disagree, so the activity
                // durations are fetched and summed again. GetAllActivities forces the same re-read
                // even when the ratio looks valid.
                if ((PercentDone > 100) || GetAllActivities)
                {
                    wfprocessSearch = new StringBuilder();

                    strWFProcessID = WFProcessNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;

                    // The process id is escaped with SecurityElement.Escape before it goes into
                    // EXPRESSIONVALUE, so characters such as < or & cannot break the search XML.
                    // The search returns the process status, the subcategory, each activity with
                    // its start/end flags, activity durations and performer type, and the process
                    // information record.
                    wfprocessSearch.AppendFormat(@"<SEARCH>
	                                                <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
		                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>STATUS</FIELDNAME>
				                                                <ALIAS>STATUS</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
                                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
			                                                <SELECTLIST>					                                            
                                                                <EXPRESSION>
					                                                <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
					                                                <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
			                                            </RELATIONSHIP>
		                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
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
					                                                <FIELDNAME>STATUS</FIELDNAME>
					                                                <ALIAS>STATUS</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
			                                                <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
				                                                <SELECTLIST>
					                                                <EXPRESSION>
						                                                <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
						                                                <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
					                                                </EXPRESSION>
					                                                <EXPRESSION>
						                                                <FIELDNAME>DURATION</FIELDNAME>
						                                                <ALIAS>DURATION</ALIAS>
					                                                </EXPRESSION>
					                                                <EXPRESSION>
						                                                <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
						                                                <ALIAS>COMPLETEDDURATION</ALIAS>
					                                                </EXPRESSION>
				                                                </SELECTLIST>
			                                                </RELATIONSHIP>
                                                            <RELATIONSHIP NAME='ACTIVITY_PERFORMERTYPE'>
			                                                    <SELECTLIST>					                                            
                                                                    <EXPRESSION>
					                                                    <FIELDNAME>TYPE</FIELDNAME>
					                                                    <ALIAS>TYPE</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
			                                                </RELATIONSHIP>
		                                                </RELATIONSHIP>
		                                                <RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
					                                                <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
				                                                </EXPRESSION>
				                                                <EXPRESSION>
					                                                <FIELDNAME>DURATION</FIELDNAME>
					                                                <ALIAS>DURATION</ALIAS>
				                                                </EXPRESSION>
				                                                <EXPRESSION>
					                                                <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
					                                                <ALIAS>COMPLETEDDURATION</ALIAS>
				                                                </EXPRESSION>
				                                                <EXPRESSION>
					                                                <FIELDNAME>PERCENTDONE</FIELDNAME>
					                                                <ALIAS>PERCENTDONE</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                <FILTERID>1</FILTERID>
			                                                </FILTER>
		                                                </FILTERLIST>
	                                                </TARGETENTITY>
                                                </SEARCH>", System.Security.SecurityElement.Escape(strWFProcessID));

                    // GetHierarchialData fills replyXml through the ref argument and returns null
                    // on success. Any non-null return is treated as an error text.
                    errorResult = omObj.GetHierarchialData(wfprocessSearch.ToString(), ref replyXml);

                    if (errorResult == null)
                    {
                        strReader = new StringReader(replyXml);
                        xpathdoc = new XPathDocument(strReader);
                        XPathNavigator wfpnavigator = xpathdoc.CreateNavigator();


                        // Only the first WORKFLOWPROCESS in the reply is used. The filter is on a
                        // single id, so at most one is expected.
                        XPathNavigator wfpnavnode = wfpnavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                        // If the reply has no WORKFLOWSUBCATEGORY, the subcategory is taken as
                        // empty.
                        XPathNavigator subcategoryNode = wfpnavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY");
                        strWFProcessStatus = (subcategoryNode != null) ? subcategoryNode.Value : "";

                        // If the reply has no process, or an empty one, nothing is changed and
                        // blnModified stays false. The method then returns null, and PercentDone
                        // keeps the ratio from the caller's totals, which may be above 100.
                        if (wfpnavnode != null && wfpnavnode.HasChildren)
                        {
                            XPathNavigator processStatusNode = wfpnavnode.SelectSingleNode("STATUS");

                            if (processStatusNode != null)
                            {
                                strprocess = processStatusNode.Value;
                            }

                            // The caller's node is loaded into a new XmlDocument, and
                            // WFProcessNode is pointed at that copy. All later edits go to the
                            // copy, which becomes the body of the update, and the caller's XML is
                            // left as it was.
                            xmldoc.LoadXml(WFProcessNode.OuterXml);

                            WFProcessNode = xmldoc.SelectSingleNode("WORKFLOWPROCESS");
                            ((XmlElement)WFProcessNode).SetAttribute("MODIFIED", "TRUE");


                            // The DURATION and COMPLETEDDURATION nodes are taken from the caller's
                            // XML, not from the search reply. Both branches below overwrite or
                            // read them.
                            WFProcessInfoNode = WFProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                            durationNode = WFProcessInfoNode.SelectSingleNode("DURATION");
                            completedDurationNode = WFProcessInfoNode.SelectSingleNode("COMPLETEDDURATION");


                            // Start and end activities are left out of the sums. Under XPath's
                            // node-set comparison, an activity that lacks a STARTACTIVITY or
                            // ENDACTIVITY value also fails the != test, so it is left out as well.
                            XPathNodeIterator xnReplyList = wfpnavnode.Select("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True']");
                            // If no middle activities match, the completed/cancelled branch is
                            // tried instead. If that branch does not apply either, nothing is
                            // saved.
                            if (xnReplyList.Count > 0)
                            {
                                while (xnReplyList.MoveNext())
                                {

                                    // Each selected activity adds its DURATION and
                                    // COMPLETEDDURATION to the running totals, unless the skip
                                    // rule below applies.
                                    XPathNavigator tempNode = xnReplyList.Current;

                                    // Added condition to handle subflow meeting type activities
                                    XPathNavigator xndefaultPerformerTypeNode = tempNode.SelectSingleNode("ACTIVITY_PERFORMERTYPE[PERFORMERTYPE/TYPE/text() = 'DEFAULT']");

                                    // An activity is skipped only when it has a DEFAULT performer
                                    // type and the process subcategory is DISCUSSION; every other
                                    // activity adds its time to the totals. strWFProcessStatus
                                    // is never null here, as a missing value is read as empty
                                    // above.
                                    if ((xndefaultPerformerTypeNode == null) || !((strWFProcessStatus.ToUpper() == "DISCUSSION")))
                                    {

                                        // A missing or empty DURATION adds nothing. A non-numeric
                                        // or negative value makes Convert.ToUInt64 throw, which is
                                        // handled by the catch block.
                                        XPathNavigator durationNd = tempNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                        if (durationNd != null)
                                        {
                                            if (durationNd.Value != "")
                                                duration = duration + Convert.ToUInt64(durationNd.Value);
                                        }

                                        // COMPLETEDDURATION follows the same rule as DURATION: a
                                        // missing or empty value is skipped, and any other value
                                        // must parse as an unsigned 64-bit number.
                                        XPathNavigator completedDurationNd = tempNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/COMPLETEDDURATION");
                                        if (completedDurationNd != null)
                                        {
                                            if (completedDurationNd.Value != "")
                                                completedDuration = completedDuration + Convert.ToUInt64(completedDurationNd.Value);
                                        }
                                    }
                                }

                                // For example, activities with durations 60 and 40 and completed
                                // durations 60 and 10 give 70 / 100 * 100 = 70. When all durations
                                // are zero or missing, the result is 0 rather than a division by
                                // zero.
                                if (duration != 0)
                                {
                                    calculatedPercent = Convert.ToDouble(completedDuration) / Convert.ToDouble(duration) * 100;
                                }
                                else
                                {
                                    calculatedPercent = 0;
                                }
                                // The recomputed figure is capped at 100, so an activity reporting
                                // more completed time than planned cannot push the result past
                                // 100.
                                if (calculatedPercent > 100)
                                {
                                    PercentDone = 100;
                                }
                                else
                                {
                                    PercentDone = calculatedPercent;
                                }

                                // The process-level totals in the copy are replaced by the freshly
                                // summed activity totals, so the saved record agrees with the
                                // saved percentage.
                                durationNode.InnerText = duration.ToString();
                                completedDurationNode.InnerText = completedDuration.ToString();

                                // PERCENTDONE is added as a new child element. Convert.ToInt32
                                // rounds to the nearest integer, with halves going to the even
                                // neighbour, so 66.67 is saved as 67 and 62.5 as 62.
                                percentDoneNode = xmldoc.CreateElement("PERCENTDONE");
                                percentDoneNode.InnerText = Convert.ToInt32(PercentDone).ToString();
                                WFProcessInfoNode.AppendChild(percentDoneNode);

                                blnModified = true;

                                // The caller gets the recomputed totals in place of the ones it
                                // passed in.
                                Out_CompletedDuration = completedDuration;
                                Out_Duration = duration;
                            }
                            else if ((strprocess + "" != "") && ((strprocess.ToUpper() == "COMPLETED") || (strprocess.ToUpper() == "CANCELLED")))
                            {
                                // For a finished or cancelled process without middle activities,
                                // the completed duration is set equal to the existing DURATION.
                                // The record is then fully complete at 100, whatever
                                // COMPLETEDDURATION held before.
                                completedDuration = Convert.ToUInt64(durationNode.InnerText);

                                completedDurationNode.InnerText = completedDuration.ToString();

                                percentDoneNode = xmldoc.CreateElement("PERCENTDONE");
                                PercentDone = 100;
                                // PercentDone is exactly 100 here, so ToString gives "100" and
                                // matches the integer form written by the other branches.
                                percentDoneNode.InnerText = PercentDone.ToString();
                                WFProcessInfoNode.AppendChild(percentDoneNode);

                                blnModified = true;

                                Out_CompletedDuration = completedDuration;
                                Out_Duration = Convert.ToUInt64(durationNode.InnerText);


                            }
                        }
                    }
                    else
                    {
                        // The search error is wrapped in an ALError with ConnectFailed, and the
                        // text returned by the failed call is attached. blnModified stays false,
                        // so no update is sent, and this serialized error is what the method
                        // returns.
                        error = new ALError(ErrorCodes.ConnectFailed,
                                            "Error while getting process",
                                            ErrorObjectType.Entity, "Entity", ErrorType.Other, null, errorResult);
                        errorResult = error.Serialize();

                    }

                }
                else
                {

                    // This path runs when the ratio is 100 or less and GetAllActivities is false.
                    // No search is made; the ratio from the caller's totals is simply stored.
                    strWFProcessID = WFProcessNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;


                    // As in the search path, the changes go to a copy of the caller's node, marked
                    // with MODIFIED="TRUE".
                    xmldoc.LoadXml(WFProcessNode.OuterXml);

                    WFProcessNode = xmldoc.SelectSingleNode("WORKFLOWPROCESS");
                    ((XmlElement)WFProcessNode).SetAttribute("MODIFIED", "TRUE");


                    WFProcessInfoNode = WFProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");

                    percentDoneNode = xmldoc.CreateElement("PERCENTDONE");
                    // The same rounding applies here: a ratio of 25 is stored as "25", and 99.5
                    // becomes "100".
                    percentDoneNode.InnerText = Convert.ToInt32(PercentDone).ToString();
                    WFProcessInfoNode.AppendChild(percentDoneNode);

                    blnModified = true;
                }

                if (blnModified == true)
                {
                    insertionXML = new StringBuilder(100);
                    // The edited copy is inserted into the PARAM as raw markup, not as escaped
                    // text, so the update receives the WORKFLOWPROCESS element itself. TRANSACTION
                    // is set to TRUE.
                    insertionXML.Append(@"<INPUTXML>
                                                <OPERATION>
                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
                                                    <METHOD>UPDATEDATA</METHOD>
                                                    <PARAM Name='INPUTXML'>" + xmldoc.OuterXml + @"</PARAM>
                                                </OPERATION>
                                                <TRANSACTION>TRUE</TRANSACTION>
                                            </INPUTXML>");
                    replyXml = insertionXML.ToString();

                    // Execute takes the request through replyXml and may overwrite it with its
                    // reply. Only the returned error string is checked.
                    errorResult = omObj.Execute(ref replyXml);

                    if (errorResult != null)
                    {
                        // An update failure is passed through PrepareErrorXML with DBExecuteError
                        // and returned at once. PercentDone and the out totals still hold the
                        // values computed above.
                        errorResult = PrepareErrorXML(errorResult, ErrorCodes.DBExecuteError, ErrorObjectType.Entity);
                        return errorResult;
                    }
                }

                // This is null when everything succeeded. It holds the serialized search error
                // when the search failed and nothing was updated.
                return errorResult;
            }
            catch (Exception e)
            {

                // Any exception, whether from parsing, a missing node or a number conversion, is
                // logged for the tenant. The out values are then reset to zero, so the caller does
                // not act on half-computed figures.
                error = new ALError(ErrorCodes.DBExecuteError,
                                    "Exception while Calculating PercentDone for process .",
                                    ErrorObjectType.Entity, "Entity", ErrorType.Other, e, WFProcessNode.ToString());
                errorResult = error.Serialize();

                ExceptionTracing.LogError(base.TenantName, errorResult);
                PercentDone = 0;
                Out_CompletedDuration = 0;
                Out_Duration = 0;

                return errorResult;
            }

        }

        public long ConvertDaysToMinutes(long NoOfDays)
        {
            // This function is reutrning NoOfDays as it is received as it is as NoOfDays
            return NoOfDays;
        }

        /// <summary>
        /// Returns true unless CheckTRCondition rejects a subflow somewhere in the chain. It also
        /// returns true when the process has no subflow, or when GetHierarchialData returns an
        /// error, since blnSubmitValid starts as true and no branch changes it in those cases. It
        /// returns false after logging if an exception is thrown.
        /// </summary>
        public bool IsSubmitValid(string WFProcessID)
        {
            string errorResult = null;
            string replyXml = null;
            bool blnSubmitValid = true;
            string strWFProcessID = null;
            string strRDFRelationshipName = null;
            StringBuilder wfprocessSearch = null;

            StringReader strReader = null;
            XPathDocument xpathdoc = null;
            XPathNavigator primaryPathNavigator = null;
            XPathNavigator subflowActivityNavigator = null;
            XPathNavigator processActivityNavigator = null;
            XPathNavigator processDetailNavigator = null;

            OMInterface omObj = null;
            ALError error = null;
            StringBuilder errorMsg = null;

            try
            {
                wfprocessSearch = new StringBuilder();
                omObj = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);

                // The search walks the process into its subflow activity, then into that
                // activity's linked process with its status, transitions, from/to activities and
                // transition conditions. It also asks for the transition restrictions of the
                // subflow activity. The process id is escaped before it is inserted into the
                // filter.
                wfprocessSearch.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
		                                                <EXPRESSION>
			                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                                </EXPRESSION>
	                                                </SELECTLIST>
		                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>STATUS</FIELDNAME>
						                                            <ALIAS>STATUS</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
				                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
					                                            <SELECTLIST>
						                                            <EXPRESSION>
							                                            <FIELDNAME>RDFRELATIONSHIPNAME</FIELDNAME>
							                                            <ALIAS>RDFRELATIONSHIPNAME</ALIAS>
						                                            </EXPRESSION>
					                                            </SELECTLIST>
				                                            </RELATIONSHIP>
				                                            <RELATIONSHIP NAME='PROCESS_TRANSITION'>
					                                            <SELECTLIST>
						                                            <EXPRESSION>
							                                            <FIELDNAME>TRANSITIONID</FIELDNAME>
							                                            <ALIAS>TRANSITIONID</ALIAS>
						                                            </EXPRESSION>
					                                            </SELECTLIST>
					                                            <RELATIONSHIP NAME='FROMACTIVITY'>
						                                            <SELECTLIST>
							                                            <EXPRESSION>
								                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
								                                            <ALIAS>ACTIVITYID</ALIAS>
							                                            </EXPRESSION>
							                                            <EXPRESSION>
								                                            <FIELDNAME>STATUS</FIELDNAME>
								                                            <ALIAS>STATUS</ALIAS>
							                                            </EXPRESSION>
							                                            <EXPRESSION>
								                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
								                                            <ALIAS>STARTACTIVITY</ALIAS>
							                                            </EXPRESSION>
							                                            <EXPRESSION>
								                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
								                                            <ALIAS>ENDACTIVITY</ALIAS>
							                                            </EXPRESSION>
						                                            </SELECTLIST>
					                                            </RELATIONSHIP>
					                                            <RELATIONSHIP NAME='TOACTIVITY'>
						                                            <SELECTLIST>
							                                            <EXPRESSION>
								                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
								                                            <ALIAS>ACTIVITYID</ALIAS>
							                                            </EXPRESSION>
							                                            <EXPRESSION>
								                                            <FIELDNAME>STATUS</FIELDNAME>
								                                            <ALIAS>STATUS</ALIAS>
							                                            </EXPRESSION>
							                                            <EXPRESSION>
								                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
								                                            <ALIAS>STARTACTIVITY</ALIAS>
							                                            </EXPRESSION>
							                                            <EXPRESSION>
								                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
								                                            <ALIAS>ENDACTIVITY</ALIAS>
							                                            </EXPRESSION>
						                                            </SELECTLIST>
					                                            </RELATIONSHIP>
					                                            <RELATIONSHIP NAME='TRANSITION_CONDITION'/>
				                                            </RELATIONSHIP>
			                                            </RELATIONSHIP>
			                                            <RELATIONSHIP NAME='TRANSITIONRESTRICTIONSFORACTIVITY'/>
		                                            </RELATIONSHIP>		
		                                            <FILTERLIST>
			                                            <FILTER>
				                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            <FILTERID>1</FILTERID>
			                                            </FILTER>
		                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>", System.Security.SecurityElement.Escape(WFProcessID));

                errorResult = omObj.GetHierarchialData(wfprocessSearch.ToString(), ref replyXml);

                if (errorResult == null)
                {
                    strReader = new StringReader(replyXml);
                    xpathdoc = new XPathDocument(strReader);
                    primaryPathNavigator = xpathdoc.CreateNavigator();

                    // descendant:: with SelectSingleNode returns only the first subflow activity
                    // in document order. Any further subflow activities in the reply are not
                    // examined.
                    subflowActivityNavigator = primaryPathNavigator.SelectSingleNode("descendant::SUBFLOWACTIVITY/ACTIVITY");

                    if (subflowActivityNavigator != null && subflowActivityNavigator.HasChildren)
                    {
                        processActivityNavigator = subflowActivityNavigator.SelectSingleNode("descendant::PROCESS_ACTIVITY");

                        if (processActivityNavigator != null && processActivityNavigator.HasChildren)
                        {
                            // The first WORKFLOWPROCESS below PROCESS_ACTIVITY is the process
                            // linked to the subflow. Its id and status drive the next step.
                            processDetailNavigator = processActivityNavigator.SelectSingleNode("descendant::WORKFLOWPROCESS");

                            if (processDetailNavigator != null && processDetailNavigator.HasChildren)
                            {
                                strWFProcessID = processDetailNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value;
                                // The value stored in strRDFRelationshipName is the linked
                                // process's STATUS field, not the relationship name field
                                // requested in the search.
                                strRDFRelationshipName = processDetailNavigator.SelectSingleNode("STATUS").Value;

                                // The result of CheckTRCondition replaces the default true. For a
                                // subflow that is not NEW or DRAFT, this result alone is returned.
                                blnSubmitValid = CheckTRCondition(subflowActivityNavigator, processDetailNavigator);

                                // A NEW or DRAFT subflow that passed the check is itself checked
                                // by a recursive call, with one more search for each level. The
                                // recursion stops at the first level that has no subflow, is in
                                // another status, or fails the check.
                                if ((strRDFRelationshipName.ToUpper() == "NEW") || (strRDFRelationshipName.ToUpper() == "DRAFT"))
                                {
                                    if (blnSubmitValid)
                                    {
                                        blnSubmitValid = IsSubmitValid(strWFProcessID);
                                    }
                                }
                            }
                        }
                    }
                }

                return blnSubmitValid;
            }
            catch (Exception e)
            {
                // The failing process id is added to the error so the log shows which process in a
                // recursive chain threw. The caller then receives false, and submission is treated
                // as invalid.
                errorMsg = new StringBuilder(10);
                errorMsg.Append("ProcessID  = " + WFProcessID);

                error = new ALError(ErrorCodes.DBExecuteError,
                                    "Exception in IsSubmitValid().",
                                    ErrorObjectType.Entity, "Entity", ErrorType.Other, e, errorMsg.ToString());
                errorResult = error.Serialize();

                ExceptionTracing.LogError(base.TenantName, errorResult);

                return false;
            }
        }
    }
}
