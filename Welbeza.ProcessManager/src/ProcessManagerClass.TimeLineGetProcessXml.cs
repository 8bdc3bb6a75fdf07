/*
 * Builds the XML search requests that read one or more WORKFLOWPROCESS records together with their
 * activities, transitions, process information and subflow processes, and provides three small
 * helpers over lists of ActivityInfo. Each builder appends one verbatim literal, inserts the
 * caller's ID text into the filter, and returns the result without parsing or checking it. The
 * multi-process builder follows subflows one level deeper than the single-process builder. The
 * list helpers select activities by level, move a set of activities down one level, and find an
 * activity by ID. They read and write only the lists passed to them and keep no state of their
 * own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Remoting;

// Type definitions related to application
using System.Resources;

using System.Messaging;
using log4net;


namespace Welbeza.ProcessManager
{
    #region PROCESSMANAGERCLASS
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// This method prepares XML to get details of all WORKFLOWPROCESS,WORKFLOWPROCESSINFO, PROCESS-ACTIVITY, ACTIVITY_INFORMATION..of one level 2
        /// </summary>
        /// <param name="ProcessIDs">Ids of requested processes, | separated</param>
        private string PrepareXMLForTimeLineGetProcess2Level(string ProcessIDs)
        {
            // The builder is declared here and created in the next statement. Only one Append
            // follows, so the builder only ever holds this one request, and its ToString result is
            // exactly the literal with the IDs inserted.
            StringBuilder xmlStr = null;
            // The 1000-character capacity is only a starting size. The literal appended below is
            // many times longer, and StringBuilder grows its buffer as needed, so this number does
            // not limit the length of the request.
            xmlStr = new StringBuilder(1000);

            // Reads six fields of each matching WORKFLOWPROCESS and nests three branches:
            // PROCESS_ACTIVITY, PROCESS_TRANSITION and PROCESS_INFORMATION. Under
            // PROCESS_ACTIVITY, SUBFLOWACTIVITY reads the child process's own fields, its
            // information, its transitions and its activities, and those child activities add
            // ACTIVITY_RESOURCEREQUEST dates. The child activities' own SUBFLOWACTIVITY returns
            // only WORKFLOWPROCESSID, so a grandchild process is named but not expanded. For
            // example, if P1 has an activity calling subflow P2, and P2 calls P3, the result holds
            // P2's activities and transitions in full but only P3's ID.
            xmlStr.Append(@"<SEARCH>
                                      <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                      <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                      <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                      <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                      <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <SELECTLIST>
                                          <EXPRESSION>
                                            <FIELDNAME>STARTDATE</FIELDNAME>
                                            <ALIAS>STARTDATE</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME>DUEDATE</FIELDNAME>
                                            <ALIAS>DUEDATE</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
                                            <ALIAS>ACTUALSTARTDATE</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                            <ALIAS>ACTUALENDDATE</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME>STATUS</FIELDNAME>
                                            <ALIAS>STATUS</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME>PROCESSNAME</FIELDNAME>
                                            <ALIAS>PROCESSNAME</ALIAS>
                                          </EXPRESSION>
                                        </SELECTLIST>
                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                          <SELECTLIST>
                                            <EXPRESSION>
                                              <FIELDNAME>ACTIVITYNAME</FIELDNAME>
                                              <ALIAS>ACTIVITYNAME</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>STARTDATE</FIELDNAME>
                                              <ALIAS>STARTDATE</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>DUEDATE</FIELDNAME>
                                              <ALIAS>DUEDATE</ALIAS>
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
                                            <EXPRESSION>
                                              <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                              <ALIAS>ACTUALENDDATE</ALIAS>
                                            </EXPRESSION>
                                          </SELECTLIST>
                                          <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                            <SELECTLIST>
                                              <EXPRESSION>
                                                <FIELDNAME>DURATION</FIELDNAME>
                                                <ALIAS>DURATION</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>STARTDATELOCKED</FIELDNAME>
                                                <ALIAS>STARTDATELOCKED</ALIAS>
                                              </EXPRESSION>
                                            </SELECTLIST>
                                          </RELATIONSHIP>
                                          <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
                                            <SELECTLIST>
                                              <EXPRESSION>
                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>STARTDATE</FIELDNAME>
                                                <ALIAS>STARTDATE</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>DUEDATE</FIELDNAME>
                                                <ALIAS>DUEDATE</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
                                                <ALIAS>ACTUALSTARTDATE</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                                <ALIAS>ACTUALENDDATE</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>STATUS</FIELDNAME>
                                                <ALIAS>STATUS</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>PROCESSNAME</FIELDNAME>
                                                <ALIAS>PROCESSNAME</ALIAS>
                                              </EXPRESSION>
                                            </SELECTLIST>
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
                                                  <FIELDNAME>STARTDATELOCKED</FIELDNAME>
                                                  <ALIAS>STARTDATELOCKED</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
                                                  <ALIAS>PROCESSDEFINITIONID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
                                                  <ALIAS>PACKAGEDEFINITIONID</ALIAS>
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
                                                </SELECTLIST>
                                              </RELATIONSHIP>
                                              <RELATIONSHIP NAME='TOACTIVITY'>
                                                <SELECTLIST>
                                                  <EXPRESSION>
                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                    <ALIAS>ACTIVITYID</ALIAS>
                                                  </EXPRESSION>
                                                </SELECTLIST>
                                              </RELATIONSHIP>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                              <SELECTLIST>
                                                <EXPRESSION>
                                                  <FIELDNAME>ACTIVITYNAME</FIELDNAME>
                                                  <ALIAS>ACTIVITYNAME</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>STARTDATE</FIELDNAME>
                                                  <ALIAS>STARTDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>DUEDATE</FIELDNAME>
                                                  <ALIAS>DUEDATE</ALIAS>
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
                                                <EXPRESSION>
                                                  <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                                  <ALIAS>ACTUALENDDATE</ALIAS>
                                                </EXPRESSION>
                                              </SELECTLIST>

                                                <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
                                                    <SELECTLIST>
                                                      <EXPRESSION>
                                                        <FIELDNAME>FROMDATE</FIELDNAME>
                                                        <ALIAS>FROMDATE</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>TODATE</FIELDNAME>
                                                        <ALIAS>TODATE</ALIAS>
                                                      </EXPRESSION>
                                                    </SELECTLIST>        
                                                </RELATIONSHIP>

                                              <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                                <SELECTLIST>
                                                  <EXPRESSION>
                                                    <FIELDNAME>DURATION</FIELDNAME>
                                                    <ALIAS>DURATION</ALIAS>
                                                  </EXPRESSION>
                                                  <EXPRESSION>
                                                    <FIELDNAME>STARTDATELOCKED</FIELDNAME>
                                                    <ALIAS>STARTDATELOCKED</ALIAS>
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
                                              </RELATIONSHIP>
                                            </RELATIONSHIP>
                                          </RELATIONSHIP>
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
                                            </SELECTLIST>
                                          </RELATIONSHIP>
                                          <RELATIONSHIP NAME='TOACTIVITY'>
                                            <SELECTLIST>
                                              <EXPRESSION>
                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                <ALIAS>ACTIVITYID</ALIAS>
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
                                              <FIELDNAME>STARTDATELOCKED</FIELDNAME>
                                              <ALIAS>STARTDATELOCKED</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
                                              <ALIAS>PROCESSDEFINITIONID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
                                              <ALIAS>PACKAGEDEFINITIONID</ALIAS>
                                            </EXPRESSION>
                                          </SELECTLIST>
                                        </RELATIONSHIP>
                                        <FILTERLIST>
                                          <FILTER>
                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                            <OPERATOR>IN</OPERATOR>
                                            <EXPRESSIONVALUE>" + ProcessIDs + @"</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            <FILTERID>1</FILTERID>
                                          </FILTER>
                                        </FILTERLIST>
                                      </TARGETENTITY>
                                    </SEARCH>");

            // ProcessIDs is placed unchanged inside the EXPRESSIONVALUE of an IN filter on
            // WORKFLOWPROCESSID. This method never splits, trims or escapes it, so the separator
            // and ID format must be whatever the search consumer accepts, and the text must
            // already be legal XML element content. An empty string gives an IN filter with an
            // empty value. A null argument is concatenated as empty text, which gives the same
            // result.
            return xmlStr.ToString();
        }
        /// <summary>
        /// This method prepares XML to get details of WORKFLOWPROCESS,WORKFLOWPROCESSINFO, PROCESS-ACTIVITY, ACTIVITY_INFORMATION..
        /// </summary>
        /// <param name="ProcessID">ID of the requested process</param>
        private string PrepareXMLForTimeLineGetProcess(string ProcessID)
        {
            // This builder follows the same single-append pattern as the multi-process builder
            // above. The 1000-character capacity only sizes the first buffer, and the builder
            // grows past it while appending the literal.
            StringBuilder xmlStr = null;
            xmlStr = new StringBuilder(1000);

            // Compared with the multi-process request, the top-level select list has no
            // PROCESSNAME. PROCESS_INFORMATION asks only for the info ID, duration and lock flag.
            // SUBFLOWACTIVITY stops at the child's WORKFLOWPROCESSID and its
            // WORKFLOWPROCESSINFOID, so no child activities, transitions or resource requests are
            // read. For example, an activity calling subflow P2 yields P2's ID and info ID but
            // none of P2's activities. The activity fields, ACTIVITY_INFORMATION, and the
            // transitions with FROMACTIVITY and TOACTIVITY IDs match the other request.
            xmlStr.Append(@"<SEARCH>
                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <SELECTLIST>
							                    <EXPRESSION>
                                                    <FIELDNAME>STARTDATE</FIELDNAME>
                                                    <ALIAS>STARTDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>DUEDATE</FIELDNAME>
                                                    <ALIAS>DUEDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
                                                    <ALIAS>ACTUALSTARTDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                                    <ALIAS>ACTUALENDDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>STATUS</FIELDNAME>
                                                    <ALIAS>STATUS</ALIAS>
                                                </EXPRESSION>
	                                        </SELECTLIST>
                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
	                                            <SELECTLIST>
								                <EXPRESSION>
		                                            <FIELDNAME>ACTIVITYNAME</FIELDNAME>
		                                            <ALIAS>ACTIVITYNAME</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>STARTDATE</FIELDNAME>
		                                            <ALIAS>STARTDATE</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>DUEDATE</FIELDNAME>
		                                            <ALIAS>DUEDATE</ALIAS>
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
								                <EXPRESSION>
		                                            <FIELDNAME>ACTUALENDDATE</FIELDNAME>
		                                            <ALIAS>ACTUALENDDATE</ALIAS>
	                                            </EXPRESSION>
	                                            </SELECTLIST>
	                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                                    <SELECTLIST>
									                <EXPRESSION>
		                                            <FIELDNAME>DURATION</FIELDNAME>
		                                            <ALIAS>DURATION</ALIAS>
	                                            </EXPRESSION>
	                                            <EXPRESSION>
		                                            <FIELDNAME>STARTDATELOCKED</FIELDNAME>
		                                            <ALIAS>STARTDATELOCKED</ALIAS>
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
		                                            </SELECTLIST>
	                                            </RELATIONSHIP>
	                                            <RELATIONSHIP NAME='TOACTIVITY'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
				                                            <ALIAS>ACTIVITYID</ALIAS>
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
			                                            <FIELDNAME>STARTDATELOCKED</FIELDNAME>
			                                            <ALIAS>STARTDATELOCKED</ALIAS>
		                                            </EXPRESSION>				                                           
			                                    </SELECTLIST>
		                                    </RELATIONSHIP>
		                                    <FILTERLIST>
	                                            <FILTER>
		                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
		                                            <OPERATOR>EQUALTO</OPERATOR>
		                                            <EXPRESSIONVALUE>" + ProcessID + @"</EXPRESSIONVALUE>
		                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                            <FILTERID>1</FILTERID>
	                                            </FILTER>
                                            </FILTERLIST>
	                                    </TARGETENTITY>
                                    </SEARCH>");

            // ProcessID is inserted as is into an EQUALTO filter on WORKFLOWPROCESSID. The request
            // therefore targets the one process whose ID equals that text, while the other builder
            // takes a set of IDs through IN. A null ID is concatenated as empty text. Nothing here
            // checks that the value is a well-formed ID or legal XML content.
            return xmlStr.ToString();
        }
        #region SPECIAL PROCEDURES REQUIRED BY VB

        /// <summary>
        /// Return the Activity information for the specified level
        /// </summary>
        /// <param name="TempActivityInfoList">ActivityInfoList</param>
        /// <param name="Level">LevelID</param>
        private List<ActivityInfo> GetActivityInfoList(List<ActivityInfo> TempActivityInfoList, string Level)
        {
            // Holds the result as a new list, so the caller gets a separate collection. The loop
            // below only reads the input list and does not add to, remove from or reorder it.
            List<ActivityInfo> ActivityInfoList = null;
            // Reused on each pass of the loop and always replaced before it is added. It is left
            // null only when nothing matches.
            ActivityInfo CloneActivityInfoObj = null;

            // The list is created before the loop, so an empty input or a level that no entry has
            // returns an empty list rather than null.
            ActivityInfoList = new List<ActivityInfo>();

            // A null input list throws NullReferenceException when Count is read. The index order
            // keeps the matches in the same order as the input.
            for (int i = 0; i < TempActivityInfoList.Count; i++)
            {
                // String == compares ordinally and is case-sensitive, with no trimming or number
                // parsing. So a Level of "2" matches "2" but not "02" or " 2". A null Level
                // matches only entries whose LevelID is also null.
                if (TempActivityInfoList[i].LevelID == Level)
                {
                    // Each match is turned into a new ActivityInfo through the constructor that
                    // takes an ActivityInfo. The returned entries are therefore different objects
                    // from those in the input list, and what they still share with their sources
                    // depends on that constructor.
                    CloneActivityInfoObj = new ActivityInfo(TempActivityInfoList[i]);
                    // Entries are appended as they are found, so the output keeps the input's
                    // relative order.
                    ActivityInfoList.Add(CloneActivityInfoObj);
                }
            }

            // For example, input levels "1", "2", "2", "3" with Level "2" give a two-entry list
            // built from the second and third items, in that order. With Level "4", the same input
            // gives an empty list.
            return ActivityInfoList;
        }

        /// <summary>
        /// Change Activity Level Id
        /// </summary>
        /// <param name="ActivityInfoObjList">List of Activity</param>
        /// <returns>List of activity with changed level id</returns>
        private List<ActivityInfo> ChangeActivityLevel(List<ActivityInfo> ActivityInfoObjList)
        {
            // Holds the new level as a number. It starts at 0 and is overwritten before it is
            // used.
            int LevelID = 0;

            // The new level is taken from the first entry alone, so an empty list throws
            // ArgumentOutOfRangeException here. Non-numeric text throws FormatException. A null
            // LevelID converts to 0, which makes the new level -1.
            LevelID = Convert.ToInt32(ActivityInfoObjList[0].LevelID);
            // Lowers the level by one with no lower bound. For example, "3" becomes 2, "1" becomes
            // 0, and "0" becomes -1. In the default unchecked context, int.MinValue would wrap to
            // int.MaxValue.
            LevelID--;

            // Every entry gets the same value, including entries whose own LevelID differed from
            // the first entry's. For example, entries at "3" and "5" both become "2".
            for (int i = 0; i < ActivityInfoObjList.Count; i++)
            {
                // The new level is written into the existing objects, so the change is visible
                // through every reference the caller holds to them.
                ActivityInfoObjList[i].LevelID = LevelID.ToString();
            }

            // Returns the same list instance it was given, now changed in place. Ignoring the
            // return value loses nothing, and reassigning it does not create a copy.
            return ActivityInfoObjList;
        }


        /// <summary>
        /// This method accepts a GUID of activity and return activityobj from the list based on the activity  id.
        /// </summary>
        private ActivityInfo GetActivtiyInfoObj(List<ActivityInfo> ActivityInfoList, string SuccessorActivityID)
        {
            // Linear scan in list order, so lookup time grows with the list's length. A null list
            // throws NullReferenceException when Count is read.
            for (int i = 0; i < ActivityInfoList.Count; i++)
            {
                // Ordinal, case-sensitive string comparison. An ID whose text differs only in
                // letter case, or that is written in another format, does not match.
                if (ActivityInfoList[i].ActivityID == SuccessorActivityID)
                {
                    // The first match wins, so later entries with the same ActivityID are never
                    // returned. The object returned is the list's own entry, so changes made
                    // through it show up in the list.
                    return ActivityInfoList[i];
                }
            }
            // Returned when the list is empty or no entry has the ID, so callers must check for
            // null before using the result.
            return null;
        }

        #endregion
    }
    #endregion
}
