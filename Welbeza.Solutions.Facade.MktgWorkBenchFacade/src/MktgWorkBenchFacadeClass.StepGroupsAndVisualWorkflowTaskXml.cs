/*
 * Builds XML search requests for a hierarchical data service, runs them through
 * SearchConfiguration, and reads the results with XPath. It also composes the update XML for a
 * visual workflow's activities. Every query embeds the facade's SessionID, UserID, TenantName and
 * CurrentLanguage, both in its SESSIONINFO element and in the SearchConfiguration constructor.
 * GetHierarchialData returns an error message (null on success) and fills the output XML through a
 * ref argument. PrepareUpdateTaskXML_VisualWorkflow compares a stored workflow document with a
 * document of edited activity values and emits only the changes. GetTaskForRouteChange loads a
 * process in the PROCESS_ACTIVITY and PROCESS_TRANSITION shape that GetRouteMethod walks.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Collections;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.PMFacade;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
	public partial class MktgWorkBenchFacadeClass:BaseFacade
	{
		/// <summary>
		/// Looks up one activity by ID and follows ACTIVITY_PERFORMERTYPE to the resource
		/// categories and groups of its performer types. It fills two tables that map ID to name
		/// and returns the service's error message, which is null on success. Both tables are
		/// created before the query runs, so callers get empty tables rather than null when the
		/// query fails or finds nothing.
		/// </summary>
		private string GetStepResCat_Groups(string ActivityID, out Hashtable ht_ResCat, out Hashtable ht_Group)
		{
			StringBuilder sb_Query   = null;
			SearchConfiguration sc   = null;
			string ErrMessage        = null;
			string str_OutputXml     = null;
			XPathDocument xp_Doc     = null;
			XPathNavigator xpNav_Doc = null;
			XPathNodeIterator xpIter_ResCat = null;
			XPathNodeIterator xpIter_Group  = null;

			// The identity passed here matches the SESSIONINFO attributes built into the query
			// below.
			sc           = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
			// Ten is only an initial capacity; the builder grows to hold the whole query.
			sb_Query     = new StringBuilder(10);
			// Out parameters must be assigned on every path. Creating the tables here covers the
			// error and not-found paths.
			ht_ResCat    = new Hashtable(); 
			ht_Group     = new Hashtable();


			// Filters ACTIVITY on ACTIVITYID equal to ActivityID and nests PERFORMERTYPE_RESCAT
			// and PERFORMERTYPE_GROUP under ACTIVITY_PERFORMERTYPE. The relationship names become
			// element names in the output, which is why they appear as path steps in the XPath
			// below. ActivityID is inserted as the text of EXPRESSIONVALUE.
			sb_Query.Append(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + this.SessionID + "' UserID='" + this.UserID + "' TenantName='" + this.TenantName + "' Language='" + this.CurrentLanguage + @"'/>
                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + ActivityID + @"</EXPRESSIONVALUE>
                                                <FILTERID>1</FILTERID>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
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
                                                <FIELDNAME>ACTIVITYNAME</FIELDNAME>
                                                <ALIAS>ACTIVITYNAME</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>                                        
                                        <RELATIONSHIP NAME='ACTIVITY_PERFORMERTYPE'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>PERFORMERTYPE</FIELDNAME>
                                                    <ALIAS>PERFORMERTYPE</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <SORTLIST>
                                                <SORTEXPRESSION>
                                                    <SORTORDER>ASC</SORTORDER>
                                                    <COLUMNNAME>PERFORMERTYPE</COLUMNNAME>
                                                </SORTEXPRESSION>
                                            </SORTLIST>
                                            <RELATIONSHIP NAME='PERFORMERTYPE_RESCAT'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>RESOURCECATID</FIELDNAME>
                                                        <ALIAS>RESOURCECATID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>RESOURCECATNAME</FIELDNAME>
                                                        <ALIAS>RESOURCECATNAME</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='PERFORMERTYPE_GROUP'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>GROUPID</FIELDNAME>
                                                        <ALIAS>GROUPID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>GROUPNAME</FIELDNAME>
                                                        <ALIAS>GROUPNAME</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                            </RELATIONSHIP>
                                        </RELATIONSHIP>
                                    </TARGETENTITY>
                                  </SEARCH>");

			// The service writes the result into str_OutputXml and reports problems only through
			// the returned string.
			ErrMessage    = sc.GetHierarchialData(sb_Query.ToString(), ref str_OutputXml);

			// Parsing happens only when no error came back. On error the tables stay empty and the
			// message is returned unchanged.
			if (ErrMessage == null)
			{
				// Parsing relies on str_OutputXml holding well-formed XML whenever the error
				// message is null.
				xp_Doc = new XPathDocument(new System.IO.StringReader(str_OutputXml));
				// SelectSingleNode takes the first ACTIVITY under the collection root, so only
				// that activity's performer types are read.
				xpNav_Doc = xp_Doc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");

				// Null when the result has no ACTIVITY element, for example an unknown ID. The
				// tables then stay empty and the method still returns null.
				if (xpNav_Doc != null)
				{
					// Collects resource categories from every performer type of the activity in
					// one pass, in document order. That order is ascending by PERFORMERTYPE, as
					// the query's sort list requests.
					xpIter_ResCat = xpNav_Doc.Select("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/PERFORMERTYPE_RESCAT/RESOURCECAT");
					// Each RESOURCECAT is read through .Value on its RESOURCECATID and
					// RESOURCECATNAME children, so both children must be present in the output.
					while(xpIter_ResCat.MoveNext())
					{
						// The indexer keeps one entry per key. If two performer types share a
						// resource category ID, that category is stored once.
						ht_ResCat[xpIter_ResCat.Current.SelectSingleNode("RESOURCECATID").Value] = xpIter_ResCat.Current.SelectSingleNode("RESOURCECATNAME").Value;
					}

					// Same walk as above, for groups. Each GROUP needs GROUPID and GROUPNAME
					// children.
					xpIter_Group = xpNav_Doc.Select("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/PERFORMERTYPE_GROUP/GROUP");
					while(xpIter_Group.MoveNext())
					{
						// The same duplicate-key rule applies here. A group linked from two
						// performer types is stored once.
						ht_Group[xpIter_Group.Current.SelectSingleNode("GROUPID").Value] = xpIter_Group.Current.SelectSingleNode("GROUPNAME").Value;
					}
				}
			}

			// Null means success, even when the activity had no categories or groups.
			return ErrMessage;
		}

		
		/// <summary>
		/// This method is used to find the sub groups of the group
		/// </summary>
		private string GetGroupAndSubGroups(string str_GroupID, out string GroupOutputXML)
		{
			// Fetches one group by GROUPID, limited to rows whose ISDELETED is 0, together with
			// its GROUP_SUBGROUP children, which are also filtered to ISDELETED 0. The raw result
			// XML goes back through GroupOutputXML without parsing. The caller decides what to do
			// based on the returned error message.
			StringBuilder sbQuery      = null;
			SearchConfiguration sc     = null;
			string errMessage          = null;

			// Uses the same session identity as the SESSIONINFO element in the query.
			sc = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
			sbQuery = new StringBuilder(100);
			// A ref argument must be definitely assigned, so the out parameter is set here before
			// it is passed by ref to GetHierarchialData.
			GroupOutputXML = string.Empty;

			// The main filter list ANDs the group ID with the not-deleted check. The
			// relationship's own filter list applies the same check to subgroups. str_GroupID is
			// inserted as the text of EXPRESSIONVALUE.
			sbQuery.Append(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + this.SessionID + "' UserID='" + this.UserID + "' TenantName='" + this.TenantName + "' Language='" + this.CurrentLanguage + @"'/>
                                    <TARGETOBJECT>GROUP</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>GROUPID</FIELDNAME>
                                                <ALIAS>GROUPID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>GROUPNAME</FIELDNAME>
                                                <ALIAS>GROUPNAME</ALIAS>
                                            </EXPRESSION>
                                        </SELECTLIST>
                                        <SORTLIST>
                                            <SORTEXPRESSION>
                                                <SORTORDER>ASC</SORTORDER>
                                                <COLUMNNAME>GROUPNAME</COLUMNNAME>
                                            </SORTEXPRESSION>
                                        </SORTLIST>
                                        <FILTERLIST>
                                            <FILTER>
                                                <EXPRESSION>GROUPID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + str_GroupID + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                            <FILTER>
											    <EXPRESSION>ISDELETED</EXPRESSION>
											    <OPERATOR>EQUALTO</OPERATOR>
											    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
											    <ISCASESENSITIVE>False</ISCASESENSITIVE>
										    </FILTER>
                                        </FILTERLIST>
                                        <RELATIONSHIP NAME='GROUP_SUBGROUP'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>GROUPID</FIELDNAME>
                                                    <ALIAS>GROUPID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>GROUPNAME</FIELDNAME>
                                                    <ALIAS>GROUPNAME</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
											        <EXPRESSION>ISDELETED</EXPRESSION>
											        <OPERATOR>EQUALTO</OPERATOR>
											        <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
											        <ISCASESENSITIVE>False</ISCASESENSITIVE>
										        </FILTER>
                                            </FILTERLIST>
                                        </RELATIONSHIP>                                        
                                    </TARGETENTITY>
                                </SEARCH>");
			// The error string is passed straight back. GroupOutputXML holds whatever the service
			// wrote, or empty if it wrote nothing.
			errMessage = sc.GetHierarchialData(sbQuery.ToString(), ref GroupOutputXML);

			return errMessage;
		}

		/// <summary>
		/// This method is used for task updatation in Visual workflow
		/// </summary>
		public string PrepareUpdateTaskXML_VisualWorkflow(string str_TaskType, bool SubmitResReq, XPathDocument xpDoc_State, XPathDocument xpDoc_Task, out bool b_CalculateTimeline)
		{
			// xpDoc_Task holds the stored WORKFLOWPROCESSCOLLECTION. xpDoc_State holds an
			// ACTIVITYCOLLECTION of edited values keyed by ACTIVITYID: COMMENTS, INSTRUCTIONS,
			// DURATION, HOURS and RESCATID. For ASSIGNMENT or GATHERINFORMATION tasks, each middle
			// activity that has a state entry yields an ACTIVITY MODIFIED element. That element
			// carries changed activity information and resource-request changes. The result is
			// empty when the task document has no WORKFLOWPROCESS. b_CalculateTimeline is true
			// only if some activity's duration changed.
			XPathNavigator xpNav_Process         = null;
			XPathNodeIterator xpIter_Activity    = null;
			XPathNavigator xpNav_Activity        = null;
			XPathNavigator xpNav_Info            = null;
			XPathNavigator xpNav_PerfomerType    = null;
			XPathNavigator xpNav_ResRequest      = null;
			XPathNavigator xpNav_ResCat          = null;
			
			StringBuilder sbTaskXML              = null;
			string Duration                      = null;
			string Instructions                  = null;
			string Comments                      = null;
			string strResCat                     = null;
			string str_TaskResCat                = null;
			// These per-activity values are reset at the top of every loop pass, so nothing from
			// one activity leaks into the next.
			string ResReqID                      = string.Empty;
			bool b_ResCatChanged                 = false;
			bool b_ResReqDelete                  = false;
			string str_ResReqResCat              = string.Empty;
			string str_Stat      = null;
			string str_InfoID    = null;
			// Placeholders only; they are overwritten from STARTDATE and DUEDATE before any
			// request XML uses them.
			DateTime dtFromDate  = DateTime.Today;
			DateTime dtToDate    = DateTime.Today;
			string str_AllocTotalHours = null;
			PMFacadeClass pmf          = null;
			long lngActInfDur          = 0;
			// An out parameter must be assigned on every path. It is set to true only inside the
			// duration check below.
			b_CalculateTimeline          = false;

			sbTaskXML = new StringBuilder(100);
			pmf       = new PMFacadeClass(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

			// When this is null nothing is appended, and the method returns an empty string.
			xpNav_Process      = xpDoc_Task.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
			if(xpNav_Process != null)
			{
				// Opens the process wrapper. The matching closing tags are appended after the
				// switch, whatever the task type.
				sbTaskXML.Append("<WORKFLOWPROCESS MODIFIED='TRUE'>");
				sbTaskXML.Append("<WORKFLOWPROCESSID>" + xpNav_Process.SelectSingleNode("WORKFLOWPROCESSID").Value + "</WORKFLOWPROCESSID>");
				sbTaskXML.Append("<PROCESS_ACTIVITY TYPE='RELATION'>");

				// Declaring .NET object for new activity
				xpNav_Info = xpDoc_State.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION");

				// ToUpper makes the task-type match case-insensitive. Any other type skips all
				// activities and yields only the wrapper with an empty PROCESS_ACTIVITY.
				switch (str_TaskType.ToUpper())
				{
					case "ASSIGNMENT":
					case "GATHERINFORMATION":
						// XPath 1.0 has no upper-case function, so translate maps the
						// STARTACTIVITY and ENDACTIVITY flags to upper case. Values like "false"
						// and "False" then both match. Only activities where both flags are FALSE,
						// meaning neither the start nor the end activity, are selected.
						xpIter_Activity = xpNav_Process.Select("PROCESS_ACTIVITY/ACTIVITY[translate(STARTACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='FALSE' and translate(ENDACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='FALSE']");
						foreach(XPathNavigator xpNav_PointOnActivity in xpIter_Activity)
						{
							// Finds the edited entry for this activity by ACTIVITYID. A stored
							// activity with no entry in the state document produces no ACTIVITY
							// element.
							xpNav_Activity = xpNav_Info.SelectSingleNode("ACTIVITY[ACTIVITYID='" + xpNav_PointOnActivity.SelectSingleNode("ACTIVITYID").Value + "']");
							// Clears the previous activity's request data before this activity is
							// examined.
							ResReqID = string.Empty;
							str_ResReqResCat = string.Empty;
							b_ResCatChanged = false;
							xpNav_ResRequest = null;
							b_ResReqDelete = false;

							// Picks the resource category of the first performer type that has a
							// RESOURCEREQUEST attached. When none exists, str_ResReqResCat stays
							// empty, meaning the activity has no current request.
							xpNav_ResCat = xpNav_PointOnActivity.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[PERFORMERTYPE_RESREQUEST/RESOURCEREQUEST]/PERFORMERTYPE_RESCAT/RESOURCECAT");
							if(xpNav_ResCat != null)
							{
								str_ResReqResCat = xpNav_ResCat.SelectSingleNode("RESOURCECATID").Value;
								// Read only when a requested category was found. The path has no
								// predicate, so it returns the first RESOURCEREQUEST under any
								// performer type.
								xpNav_ResRequest = xpNav_PointOnActivity.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/PERFORMERTYPE_RESREQUEST/RESOURCEREQUEST");
							}

							// ResReqID stays empty when no request was found, and the checks below
							// test for that.
							if(xpNav_ResRequest != null)
							{
								ResReqID = xpNav_ResRequest.SelectSingleNode("RESOURCEREQUESTID").Value;
							}

							if(xpNav_Activity != null)
							{ 								
								// The stored information ID and dates come from the task document.
								// The dates are assembled from YEAR, MONTH and DAY children, so
								// Convert.ToInt32 or the DateTime constructor throws if any part
								// is missing or out of range.
								str_InfoID       = xpNav_PointOnActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
								dtFromDate       = new DateTime(Convert.ToInt32(xpNav_PointOnActivity.SelectSingleNode("STARTDATE/YEAR").Value), Convert.ToInt32(xpNav_PointOnActivity.SelectSingleNode("STARTDATE/MONTH").Value), Convert.ToInt32(xpNav_PointOnActivity.SelectSingleNode("STARTDATE/DAY").Value));
								dtToDate         = new DateTime(Convert.ToInt32(xpNav_PointOnActivity.SelectSingleNode("DUEDATE/YEAR").Value), Convert.ToInt32(xpNav_PointOnActivity.SelectSingleNode("DUEDATE/MONTH").Value), Convert.ToInt32(xpNav_PointOnActivity.SelectSingleNode("DUEDATE/DAY").Value));
								// Comments, instructions, duration, hours and the chosen category
								// come from the edited state document.
								Comments         = xpNav_Activity.SelectSingleNode("COMMENTS").Value;
								Instructions     = xpNav_Activity.SelectSingleNode("INSTRUCTIONS").Value;
								Duration         = xpNav_Activity.SelectSingleNode("DURATION").Value;
								str_AllocTotalHours        = xpNav_Activity.SelectSingleNode("HOURS").Value;
								// strResCat is the category chosen in the edited state. An empty
								// value means no category, which leads to the disassociate branch
								// further down.
								strResCat        = xpNav_Activity.SelectSingleNode("RESCATID").Value;	
								// str_Stat is the stored duration, used as the baseline for change
								// detection.
								str_Stat         = xpNav_PointOnActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
				
								// The ACTIVITY element is opened for every matched activity, even
								// if nothing inside it ends up changing.
								sbTaskXML.Append(@"<ACTIVITY MODIFIED='TRUE'>
                                                                    <ACTIVITYID>" + xpNav_PointOnActivity.SelectSingleNode("ACTIVITYID").Value + "</ACTIVITYID>");

								// Convert.ToInt64 returns 0 for a null string and throws
								// FormatException for non-numeric text.
								lngActInfDur = Convert.ToInt64(Duration);

								// Example: stored duration 5 and edited 7 emits the information
								// block with DURATION 7 and sets the timeline flag. With 5 and 5,
								// the block is skipped, so HOURS and INSTRUCTIONS are not written
								// through it either.
								if (lngActInfDur != Convert.ToInt64(str_Stat))
								{
									b_CalculateTimeline = true;
									// Instructions pass through TrimAndReplaceSpecialChars before
									// being placed in the element text. Hours are inserted as they
									// are.
									sbTaskXML.Append(@"<ACTIVITY_INFORMATION TYPE='RELATION'>
                                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                                    <ACTIVITYINFORMATIONID>" + str_InfoID + @"</ACTIVITYINFORMATIONID>
                                                                    <DURATION>" + lngActInfDur + @"</DURATION>
                                                                    <HOURS>" + str_AllocTotalHours + @"</HOURS>
                                                                     <INSTRUCTIONS>" + Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(Instructions) + @"</INSTRUCTIONS>
                                                                </ACTIVITYINFORMATION>
                                                            </ACTIVITY_INFORMATION>");
								}

								// Finds the performer type whose resource category equals the
								// edited category. Its PERFORMERTYPEID is the one selected if the
								// category changed.
								xpNav_PerfomerType = xpNav_PointOnActivity.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[PERFORMERTYPE_RESCAT/RESOURCECAT/RESOURCECATID='" + strResCat+ "']") ;
								if(xpNav_PerfomerType != null)
								{
									str_TaskResCat = xpNav_PerfomerType.SelectSingleNode("PERFORMERTYPEID").Value;
								}							

								// Example of the three cases. Request category A and edited B: the
								// old request is disassociated and a new one is built. No request
								// and edited B: only a new one is built. Request A and edited A:
								// the existing request is modified.
								if (!string.IsNullOrEmpty(strResCat))
								{
									// A delete needs both an existing request ID and a category
									// that differs from the edited one.
									if (!string.IsNullOrEmpty(ResReqID) && str_ResReqResCat != strResCat)
									{
										b_ResReqDelete = true;
									}
									// This is also true when there is no request at all, because
									// str_ResReqResCat is empty while strResCat is not.
									if (str_ResReqResCat != strResCat)
									{
										b_ResCatChanged = true;
									}
								
									// The old request is disassociated and its performer type
									// deselected (ISSELECTED 0) before the new performer type is
									// selected below.
									if (b_ResReqDelete)
									{
										// The request ID is the element's text, marked
										// DISASSOCIATE.
										sbTaskXML.Append("<ACTIVITY_RESOURCEREQUEST TYPE='RELATION' DISASSOCIATE='TRUE'>" + ResReqID + @"</ACTIVITY_RESOURCEREQUEST>");
										// Uses the same predicate as the category lookup, so it
										// targets the performer type that held the old request.
										XPathNavigator xpNav_OldPerfTypeID = xpNav_PointOnActivity.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[PERFORMERTYPE_RESREQUEST/RESOURCEREQUEST]/PERFORMERTYPEID");
										// The deselect block is written only when that performer
										// type has a non-empty ID.
										if (xpNav_OldPerfTypeID != null && !string.IsNullOrEmpty(xpNav_OldPerfTypeID.Value))
										{
											sbTaskXML.Append(@"<ACTIVITY_PERFORMERTYPE TYPE='RELATION'>");
											sbTaskXML.Append(@"<PERFORMERTYPE MODIFIED='TRUE'>
                                                                            <PERFORMERTYPEID>" + xpNav_OldPerfTypeID.Value + @"</PERFORMERTYPEID>
                                                                            <ISSELECTED>0</ISSELECTED>
                                                                          </PERFORMERTYPE>");
											sbTaskXML.Append(@"</ACTIVITY_PERFORMERTYPE>");
										}
									}
								
									if (b_ResCatChanged)
									{
										// If no performer type carries the edited category,
										// nothing new is written. An earlier disassociation in the
										// same pass still stands.
										if (xpNav_PerfomerType != null)
										{
											// The new performer type is marked ISSELECTED 1 in its
											// own ACTIVITY_PERFORMERTYPE block.
											str_TaskResCat = xpNav_PerfomerType.SelectSingleNode("PERFORMERTYPEID").Value;
											sbTaskXML.Append(@"<ACTIVITY_PERFORMERTYPE TYPE='RELATION'>");
											sbTaskXML.Append(@"<PERFORMERTYPE MODIFIED='TRUE'>
                                                                            <PERFORMERTYPEID>" + str_TaskResCat + @"</PERFORMERTYPEID>
                                                                            <ISSELECTED>1</ISSELECTED>
                                                                          </PERFORMERTYPE>");
											sbTaskXML.Append(@"</ACTIVITY_PERFORMERTYPE>");

											// The new request spans the activity's stored start
											// and due dates and allocates the edited HOURS value.
											// Its type is WORKBENCH_EXECUTION and its unit is
											// HOURS.
											sbTaskXML.Append(@"<ACTIVITY_RESOURCEREQUEST TYPE='RELATION'>
                                                                        <RESOURCEREQUEST>
                                                                        <FROMDATE>
                                                                            <DAY>" + dtFromDate.Day + @"</DAY>
                                                                            <MONTH>" + dtFromDate.Month + @"</MONTH>
                                                                            <YEAR>" + dtFromDate.Year + @"</YEAR>
                                                                        </FROMDATE>
                                                                        <TODATE>                                
                                                                            <DAY>" + dtToDate.Day + @"</DAY>
                                                                            <MONTH>" + dtToDate.Month + @"</MONTH>
                                                                            <YEAR>" + dtToDate.Year + @"</YEAR>
                                                                        </TODATE>
                                                                        <ALLOCATION>" + str_AllocTotalHours + @"</ALLOCATION>
                                                                        <REQUESTTYPE>WORKBENCH_EXECUTION</REQUESTTYPE>
                                                                        <UNITOFMEASURE>HOURS</UNITOFMEASURE>");
											// SubmitResReq chooses the request status: true gives
											// Requested, false gives Draft.
											if (SubmitResReq)
												sbTaskXML.Append("<STATUS>Requested</STATUS>");
											else
												sbTaskXML.Append("<STATUS>Draft</STATUS>");
											// PARENTID relations link the new request to the
											// edited category and the selected performer type.
											// Comments are cleaned the same way as instructions.
											sbTaskXML.Append(@"<COMMENTS>" + Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(Comments) + @"</COMMENTS>
                                                                        <RESCAT_RESREQUEST TYPE='RELATION' PARENTID='True'>" + strResCat + @"</RESCAT_RESREQUEST>
                                                                        <PERFORMERTYPE_RESREQUEST TYPE='RELATION' PARENTID='True'>" + str_TaskResCat + @"</PERFORMERTYPE_RESREQUEST>
                                                                    </RESOURCEREQUEST>
                                                                </ACTIVITY_RESOURCEREQUEST>");
										}
									}
									else
									{
										// Reached when the edited category equals the stored
										// request's category. That case requires a request to have
										// been found above, so ResReqID identifies the request
										// being modified.
										sbTaskXML.Append(@"<ACTIVITY_RESOURCEREQUEST TYPE='RELATION'>
                                                                    <RESOURCEREQUEST MODIFIED='TRUE'>
                                                                    <RESOURCEREQUESTID>" + ResReqID + @"</RESOURCEREQUESTID>
                                                                    <ALLOCATION>" + str_AllocTotalHours + @"</ALLOCATION>
                                                                    <UNITOFMEASURE>HOURS</UNITOFMEASURE>
                                                                    <COMMENTS>" + Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(Comments) + @"</COMMENTS>");
										// The status choice is the same as for a new request.
										if (SubmitResReq)
											sbTaskXML.Append("<STATUS>Requested</STATUS>");
										else
											sbTaskXML.Append("<STATUS>Draft</STATUS>");
										sbTaskXML.Append("</RESOURCEREQUEST></ACTIVITY_RESOURCEREQUEST>");
									}
								
								}
								else
								{
									// With no edited category, an existing request is
									// disassociated. Nothing is written when the activity had no
									// request.
									if (!string.IsNullOrEmpty(str_ResReqResCat))
										sbTaskXML.Append("<ACTIVITY_RESOURCEREQUEST TYPE='RELATION' DISASSOCIATE='TRUE'>" + ResReqID + @"</ACTIVITY_RESOURCEREQUEST>");
								}
								sbTaskXML.Append("</ACTIVITY>");
							}
						}
						// Only the two task types above build activity elements.
						break;
				} 
			// AppendFormat with a plain string and no arguments appends it unchanged, because it
			// contains no braces.
			sbTaskXML.AppendFormat("</PROCESS_ACTIVITY></WORKFLOWPROCESS>");
			}
			
			// An empty string when no WORKFLOWPROCESS was found; otherwise the full update XML.
			return sbTaskXML.ToString();
		}
		
		/// <summary>
		/// Get the WorkFlow Route Method
		/// </summary>
		/// <param name="xpNav_ProcessNav">Reference to WorkFlow XML</param>
		/// <param name="StartActivityID">Start Activity</param>
		private string GetRouteMethod(XPathNavigator xpNav_ProcessNav, string StartActivityID)
		{
			// Classifies routing by following transitions two steps from StartActivityID. Example:
			// S to A to B, where B is a middle activity, gives SEQUENTIAL. If B is a start or end
			// activity, the result is SIMULTANEOUS. If A has no outgoing transition, the result is
			// SIMULTANEOUS. If S has no outgoing transition, or B is not among the process
			// activities, the result is null.
			string RouteMethod     = null;
			string NextActivityID  = null;
			string strTempStart    = null;
			string strTempEnd      = null;

			XPathNavigator xpNav_Tran = null;
			XPathNavigator xpNav_NextActivity = null;
			XPathNavigator xpNav_TempActivity = null;
			
			// PROCESS_TRANSITION must exist under the process navigator; the next line calls into
			// it without a null check.
			xpNav_Tran = xpNav_ProcessNav.SelectSingleNode("PROCESS_TRANSITION");
			// Takes the first transition leaving the start activity. Any further outgoing
			// transitions are not examined.
			xpNav_NextActivity = xpNav_Tran.SelectSingleNode("TRANSITION[FROMACTIVITY/ACTIVITYID='" + StartActivityID + "']");
			if (xpNav_NextActivity != null)
			{
				// The first hop lands on the activity that follows the start.
				NextActivityID = xpNav_NextActivity.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value;

				// Second hop: the transition leaving that next activity.
				xpNav_NextActivity = xpNav_Tran.SelectSingleNode("TRANSITION[FROMACTIVITY/ACTIVITYID='" + NextActivityID + "']");
				if (xpNav_NextActivity != null)
				{
					NextActivityID = xpNav_NextActivity.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value;
					// Looks up the second-hop target among the process activities to read its
					// start and end flags.
					xpNav_TempActivity = xpNav_ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + NextActivityID + "']");
						
					if (xpNav_TempActivity != null)
					{
						strTempStart = xpNav_TempActivity.SelectSingleNode("STARTACTIVITY").Value;
						strTempEnd = xpNav_TempActivity.SelectSingleNode("ENDACTIVITY").Value;

						// Both flags are compared in upper case, so "false" and "FALSE" are
						// treated the same.
						if (strTempStart.ToUpper() == "FALSE" && strTempEnd.ToUpper() == "FALSE")
							RouteMethod = "SEQUENTIAL";
						else
							RouteMethod = "SIMULTANEOUS";
					}
				}
				else
				{
					// The first activity after the start has no outgoing transition.
					RouteMethod = "SIMULTANEOUS";
				}
			}
			// May be null when the start has no outgoing transition or the second-hop activity is
			// missing.
			return RouteMethod;
		}

		/// <summary>
		/// Get Task for Route Change
		/// </summary>
		/// <param name="str_TaskID">Task Id</param>
		private XPathNavigator GetTaskForRouteChange(string str_TaskID)
		{
			// Loads one WORKFLOWPROCESS whose WORKFLOWPROCESSID equals str_TaskID. It brings back
			// its activities with start, end and sequence data, its ROUTEMETHOD information, and
			// its transitions with their from and to activities. It returns a navigator on that
			// process, or null when the output is empty.
			XPathNavigator xpNav_Return = null;

			XPathDocument xpd_Swap = null;
			SearchConfiguration sc = null;
			StringBuilder sbAddXML = null;
			
			string errString = null;
			string str_OutputXML = null;

			sbAddXML = new StringBuilder();
			// The placeholders are ordered SessionID, Language, TenantName, UserID, then the ID,
			// which differs from the constructor's argument order. Any literal brace added to this
			// template would have to be doubled, or the format call fails.
			sbAddXML.AppendFormat(@"<SEARCH>
	                                        <SESSIONINFO SessionID='{0}' Language='{1}' TenantName='{2}' UserID='{3}'/>
	                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <TARGETENTITY>
		                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                        <FILTERLIST>
			                                        <FILTER>
				                                        <FILTERID>1</FILTERID>
				                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>
		                                        <SELECTLIST>
			                                        <EXPRESSION>
				                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                        </EXPRESSION>
                                                    <EXPRESSION>
				                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
				                                        <ALIAS>PROCESSNAME</ALIAS>
			                                        </EXPRESSION>
		                                        </SELECTLIST>
                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>                                                                                                                                     
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
		                                                    <ALIAS>ACTIVITYID</ALIAS>
	                                                    </EXPRESSION>
                                                        <EXPRESSION>
		                                                    <FIELDNAME>ACTIVITYNAME</FIELDNAME>
		                                                    <ALIAS>ACTIVITYNAME</ALIAS>
	                                                    </EXPRESSION>
	                                                    <EXPRESSION>
                                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
                                                            <ALIAS>ENDACTIVITY</ALIAS>
                                                        </EXPRESSION>
	                                                    <EXPRESSION>
                                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
                                                            <ALIAS>STARTACTIVITY</ALIAS>
                                                        </EXPRESSION>
	                                                    <EXPRESSION>
                                                            <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
                                                            <ALIAS>SEQUENCENUMBER</ALIAS>
                                                        </EXPRESSION>	                                                    
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ROUTEMETHOD</FIELDNAME>
                                                            <ALIAS>ROUTEMETHOD</ALIAS>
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
		                                                        <FIELDNAME>ACTIVITYNAME</FIELDNAME>
		                                                        <ALIAS>ACTIVITYNAME</ALIAS>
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
		                                                        <FIELDNAME>ACTIVITYNAME</FIELDNAME>
		                                                        <ALIAS>ACTIVITYNAME</ALIAS>
	                                                        </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                        </SEARCH>",this.SessionID,this.CurrentLanguage,this.TenantName,this.UserID,str_TaskID);

			// The same session identity as the formatted SESSIONINFO.
			sc = new SearchConfiguration(this.SessionID, this.UserID, this.TenantName,this.CurrentLanguage);
			// Whether the result is parsed depends only on str_OutputXML being non-empty below;
			// errString is not consulted.
			errString = sc.GetHierarchialData(sbAddXML.ToString(),ref str_OutputXML);

			if (!string.IsNullOrEmpty(str_OutputXML))
			{
				// Parsing assumes any non-empty output is well-formed XML.
				xpd_Swap = new XPathDocument(new System.IO.StringReader(str_OutputXML));
				xpNav_Return = xpd_Swap.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
			}

			// Null when no output came back or it had no WORKFLOWPROCESS element.
			return xpNav_Return;
		}
	}
}
