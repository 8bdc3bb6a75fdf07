/*
 * Builds XML search requests and a stored-procedure parameter list for resource requests, and runs
 * them through CommonFacade's SearchConfiguration. A new SearchConfiguration is created on each
 * call from the class's SessionID, UserID, TenantName and Language. GetProjectActivityIDList calls
 * the GET_PROJECT_ACTIVITIES procedure and trims its text result into an activity ID list, falling
 * back to "0" when nothing comes back. The two search methods each take an activity ID list and a
 * resource category ID list, and place each list inside parentheses after an IN operator.
 * GetRequestsCountForResourceCategory parses its search result into a count and an earliest start
 * date, while GetRequestsForResourceCategory hands back the raw category, request and activity
 * hierarchy.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml.XPath;

using FluorineFx;
#endregion
namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
    public partial class ResourceAllocation_WBRemoteService
    {
        /// <summary>
        /// Counts the resource requests in REQUESTED or PARTIALLY ALLOCATED status, of type
        /// WORKBENCH_EXECUTION, that match the given activity and category lists, optionally
        /// limited by one or two dates. It also reports the FROMDATE of the earliest of them as
        /// text. The result string comes straight from the search facade, and the out values are
        /// filled only when that string is null or empty. When IsReadOnlyView is false, one more
        /// filter drops requests whose status through the activity relationship is COMPLETED or
        /// CANCELLED.
        /// </summary>
        private string GetRequestsCountForResourceCategory(string ProjectActivityIDList, string resCatIDList, string startDateStr, 
                                                          string endDateStr, bool IsReadOnlyView, out string FirstRequestStartDate, out int TotalRequestCount)
        {
            string strReturn = null;
            Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration SearchConfigurationObj = null;
            string StartDateXML = null;
            string EndDateXML = null;
            string SearchOutput = null;
            string FilterCombination = null;
            // Setting both outputs first gives the values the caller sees after a failed search or
            // an empty result: a count of 0 and a null date.
            TotalRequestCount = 0;
            FirstRequestStartDate = null;
            StringBuilder FilterListXML = new StringBuilder(1024);

            // The session attributes are formatted in from the class members as they stand. The
            // next append adds filters 1 to 4, and both ID lists go verbatim between parentheses,
            // so "12,15" becomes "(12,15)". Callers must therefore pass text already in the
            // comma-separated form the IN operator takes.
            FilterListXML.AppendFormat(@"<SEARCH>
                                              <TARGETOBJECT>RESOURCEREQUEST</TARGETOBJECT>
                                              <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                              <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                              <AUTHORIZATIONREQUIRED>True</AUTHORIZATIONREQUIRED>
                                              <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>", SessionID, UserID, TenantName, Language);
            //--------------------------------------
            // Form a Filter List for Search
            //--------------------------------------
            FilterListXML.AppendFormat(@"<TARGETENTITY>
                                                  <FILTERLIST>
                                                    <FILTER>
                                                      <FILTERID>1</FILTERID>
                                                      <EXPRESSION>STATUS</EXPRESSION>
                                                      <OPERATOR>IN</OPERATOR>
                                                      <EXPRESSIONVALUE>('REQUESTED','PARTIALLY ALLOCATED')</EXPRESSIONVALUE>
                                                      <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                      <FILTERID>2</FILTERID>
                                                      <EXPRESSION>REQUESTTYPE</EXPRESSION>
                                                      <OPERATOR>EQUALTO</OPERATOR>
                                                      <EXPRESSIONVALUE>WORKBENCH_EXECUTION</EXPRESSIONVALUE>
                                                      <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                        <FILTERID>3</FILTERID>
                                                        <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>ACTIVITY_RESOURCEREQUEST</RELATIONSHIPNAME>
                                                    </FILTER>
                                                    <FILTER>
                                                        <FILTERID>4</FILTERID>
                                                        <EXPRESSION>RESOURCECATID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({1})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>RESCAT_RESREQUEST</RELATIONSHIPNAME>
                                                    </FILTER>", ProjectActivityIDList, resCatIDList);
            // Every filter appended from here on carries an ID that FilterCombination, built
            // alongside it as a plain string, has to name. Adding or removing a filter means
            // changing the matching term in the combination in the same branch, or the two stop
            // agreeing.
            if (!IsReadOnlyView)
            {
                // Filter 5 names the ACTIVITY_RESOURCEREQUEST relationship, as filter 3 does,
                // while filter 1's STATUS test names no relationship. In the read-only view both
                // this filter and its "(5)" term are left out.
                FilterListXML.AppendFormat(@"<FILTER>
                                                        <FILTERID>5</FILTERID>
                                                        <EXPRESSION>STATUS</EXPRESSION>
                                                        <OPERATOR>NOTIN</OPERATOR>
                                                        <EXPRESSIONVALUE>('COMPLETED', 'CANCELLED')</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>ACTIVITY_RESOURCEREQUEST</RELATIONSHIPNAME>
                                                    </FILTER>");
                //---------------------
                // End Filter Condition
                //---------------------
                FilterCombination = "(1)AND(2)AND(3)AND(4)AND(5)";
            }
            else
                FilterCombination = "(1)AND(2)AND(3)AND(4)";

            // When both dates are present, a request is kept if its FROMDATE lies inside the
            // window (filters 6 and 7) or its TODATE does (filters 8 and 9). For an editable view,
            // the final combination reads
            // "((1)AND(2)AND(3)AND(4)AND(5)AND(((6)AND(7))OR((8)AND(9))))".
            if (!string.IsNullOrEmpty(startDateStr) && !string.IsNullOrEmpty(endDateStr))
            {
                StartDateXML = Helper.ConvertStringToDateXML(startDateStr);
                EndDateXML = Helper.ConvertStringToDateXML(endDateStr);
                // Each date is converted once and reused: {0} fills the lower bound of filters 6
                // and 8, and {1} fills the upper bound of filters 7 and 9.
                FilterListXML.AppendFormat(@"<FILTER>
                                                    <FILTERID>6</FILTERID>
                                                    <EXPRESSION>FROMDATE</EXPRESSION>
                                                    <OPERATOR>GREATERTHANEQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                    <VALUE>
                                                        {0}
                                                    </VALUE>
                                                    </EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                            <FILTER>
                                                    <FILTERID>7</FILTERID>
                                                    <EXPRESSION>FROMDATE</EXPRESSION>
                                                    <OPERATOR>LESSTHANEQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                    <VALUE>
                                                        {1}
                                                    </VALUE>
                                                    </EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                             </FILTER>
                                             <FILTER>
                                                    <FILTERID>8</FILTERID>
                                                    <EXPRESSION>TODATE</EXPRESSION>
                                                    <OPERATOR>GREATERTHANEQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                    <VALUE>
                                                        {0}
                                                    </VALUE>
                                                    </EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                            <FILTER>
                                                    <FILTERID>9</FILTERID>
                                                    <EXPRESSION>TODATE</EXPRESSION>
                                                    <OPERATOR>LESSTHANEQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>
                                                    <VALUE>
                                                        {1}
                                                    </VALUE>
                                                    </EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                              </FILTER>", StartDateXML, EndDateXML);
                //--------------------
                // END FILTER CONDITION
                //--------------------
                FilterCombination += "AND(((6)AND(7))OR((8)AND(9)))";

            }
            else
            {
                // At most one date can be non-empty in this branch, because the case with both
                // present was handled above. With neither date, no date filter is added and the
                // combination keeps four or five terms.
                if (!String.IsNullOrEmpty(startDateStr))
                {
                    StartDateXML = Helper.ConvertStringToDateXML(startDateStr);
                    // With only a start date, the single bound is a lower limit on FROMDATE under
                    // ID 6.
                    FilterListXML.AppendFormat(@"<FILTER>
                                                          <FILTERID>6</FILTERID>
                                                          <EXPRESSION>FROMDATE</EXPRESSION>
                                                          <OPERATOR>GREATERTHANEQUALTO</OPERATOR>
                                                          <EXPRESSIONVALUE>
                                                            <VALUE>
                                                              {0}
                                                            </VALUE>
                                                          </EXPRESSIONVALUE>
                                                          <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>", StartDateXML);
                    //--------------------
                    // END FILTER CONDITION
                    //--------------------
                    FilterCombination += "AND(6)";
                }

                // With only an end date, the bound is an upper limit on TODATE under ID 7, so here
                // ID 7 means something other than it does in the two-date branch; only one branch
                // runs per call. IDs need not be consecutive, so a read-only call with only an end
                // date yields "((1)AND(2)AND(3)AND(4)AND(7))".
                if (!String.IsNullOrEmpty(endDateStr))
                {
                    EndDateXML = Helper.ConvertStringToDateXML(endDateStr);
                    FilterListXML.AppendFormat(@"<FILTER>
                                                          <FILTERID>7</FILTERID>
                                                          <EXPRESSION>TODATE</EXPRESSION>
                                                          <OPERATOR>LESSTHANEQUALTO</OPERATOR>
                                                          <EXPRESSIONVALUE>
                                                            <VALUE>
                                                              {0}
                                                            </VALUE>
                                                          </EXPRESSIONVALUE>
                                                          <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>", EndDateXML);
                    //--------------------
                    // END FILTER CONDITION
                    //--------------------
                    FilterCombination += "AND(7)";
                }
            }
            // Closes the filter list with the whole combination in one more pair of parentheses,
            // asks for just RESOURCEREQUESTID and FROMDATE, and sorts ascending on FROMDATE. The
            // parsing below treats the first returned request as the earliest start because of
            // this sort order.
            FilterListXML.AppendFormat(@"<FILTERCOMBINATION>({0})</FILTERCOMBINATION>
                                                  </FILTERLIST>
                                                  <SELECTLIST>
                                                    <EXPRESSION>
                                                      <FIELDNAME>RESOURCEREQUESTID</FIELDNAME>
                                                      <ALIAS>RESOURCEREQUESTID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                      <FIELDNAME>FROMDATE</FIELDNAME>
                                                      <ALIAS>FROMDATE</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <SORTLIST>
                                                <SORTEXPRESSION>
			                                        <SORTORDER>ASC</SORTORDER>
			                                        <COLUMNNAME>FROMDATE</COLUMNNAME>
		                                        </SORTEXPRESSION>
                                                </SORTLIST>
                                            </TARGETENTITY>
                                         </SEARCH>", FilterCombination);
            //-----------------------
            // Invoke the Search class
            //-----------------------
            SearchConfigurationObj = new Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration(SessionID, UserID, TenantName, Language);
            // GetHierarchialData writes its XML into SearchOutput through the ref parameter. Its
            // own return value is kept as this method's result, and a null or empty value is read
            // below as success.
            strReturn = SearchConfigurationObj.GetHierarchialData(FilterListXML.ToString(), ref SearchOutput); 
            
            if (string.IsNullOrEmpty(strReturn))
            {
                XPathDocument MyXpathDoc;

                // The search output is parsed only on success. Its root element must be
                // RESOURCEREQUESTCOLLECTION for the relative path used below to find anything.
                MyXpathDoc = new XPathDocument(new StringReader(SearchOutput));
                XPathNavigator MyNavigator = MyXpathDoc.CreateNavigator();
                XPathNodeIterator MyXPathIterator;

                // If nothing matches this path, the iterator is empty, so the count stays 0 and
                // the date stays null, just as with an empty collection.
                MyXPathIterator = MyNavigator.Select(@"RESOURCEREQUESTCOLLECTION/RESOURCEREQUEST");
                // XPathNodeIterator.Count gives the size of the whole selection without moving the
                // iterator, so the following MoveNext still lands on the first request.
                TotalRequestCount = MyXPathIterator.Count;
                // MoveNext is false only when there are no requests, in which case the date stays
                // null and the count is 0.
                if (MyXPathIterator.MoveNext())
                {
                    // FROMDATE is read as an element holding YEAR, MONTH and DAY children rather
                    // than as one value. If the first request has no FROMDATE, the count is still
                    // reported but the date stays null.
                    XPathNavigator MyXPathNavigator = MyXPathIterator.Current.SelectSingleNode("FROMDATE");
                    // The parts are joined in YEAR/MONTH/DAY order with "/" exactly as their text
                    // appears in the output, with no padding or reformatting applied here.
                    if(MyXPathNavigator != null)
                        FirstRequestStartDate = MyXPathNavigator.SelectSingleNode("YEAR").Value + "/" +
                                                MyXPathNavigator.SelectSingleNode("MONTH").Value + "/" +
                                                MyXPathNavigator.SelectSingleNode("DAY").Value;
                }
            } 
            // Callers should read TotalRequestCount and FirstRequestStartDate only when this value
            // is null or empty.
            return strReturn;        
        }

        /// <summary>
        /// Sends the project IDs and resource category IDs as two STRING parameters to
        /// GET_PROJECT_ACTIVITIES, and turns the procedure's text result into an activity ID list.
        /// The parameter names, ResourceCategotyList included, are sent exactly as written, so
        /// renaming one changes what the procedure receives. The list stays "0" rather than empty
        /// when nothing is returned.
        /// </summary>
        private string GetProjectActivityIDList(string ProjectIDs, string resCatIDList,
                                            out string ActivityIDList)
        {
            string strReturn = null;
            ActivityIDList = null;
            //-------------------------
            // Parameter List of Stored Procedure
            //-------------------------
            StringBuilder ParameterListXML = new StringBuilder(50);
            // Both ID strings go into the VALUE elements unchanged.
            ParameterListXML.AppendFormat(@"<PARAMETERCOLLECTION>
                                                    <PARAMETER>
                                                        <NAME>ProjectList</NAME>
                                                        <TYPE>STRING</TYPE>
                                                        <VALUE>{0}</VALUE>
                                                    </PARAMETER>
                                                    <PARAMETER>
                                                        <NAME>ResourceCategotyList</NAME>
                                                        <TYPE>STRING</TYPE>
                                                        <VALUE>{1}</VALUE>
                                                    </PARAMETER>
                                                </PARAMETERCOLLECTION>", ProjectIDs, resCatIDList);
            Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration SearhConfigurationObj = new Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration(SessionID, UserID, TenantName, Language);
            // The procedure's text result arrives in ActivityIDList through the ref parameter,
            // replacing the null set above.
            strReturn = SearhConfigurationObj.GetDataUsingStoredProcedure("GET_PROJECT_ACTIVITIES", ParameterListXML.ToString(), ref ActivityIDList);
            // The trimming runs whatever strReturn holds. A non-empty result loses its first 15
            // and last 15 characters, so a 40-character result keeps the 10 characters at indexes
            // 15 to 24. A result must therefore be at least 30 characters long, and exactly 30
            // leaves an empty string.
            if (!string.IsNullOrEmpty(ActivityIDList))
                ActivityIDList = ActivityIDList.Substring(15, ActivityIDList.Length-30);
            else
                ActivityIDList = "0";
            // The facade's return value is passed back unchanged, whether or not the list was
            // trimmed.
            return strReturn;
        }

        /// <summary>
        /// Fetches the categories named in resCatIDList, each with its matching resource requests
        /// and each request's activity, and returns the search XML untouched in SearchOutputXML.
        /// Compared with the count method, it also admits ALLOCATED requests and keeps any request
        /// that overlaps the window. It also always applies both date bounds.
        /// </summary>
        private string GetRequestsForResourceCategory(string ProjectActivityIDList, string resCatIDList, string startDateStr, string endDateStr, bool IsReadOnlyView, out string SearchOutputXML)
        {
            string strReturn = null;
            Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration SearchConfigurationObj = null;
            string StartDateXML = null;
            string EndDateXML = null;
            SearchOutputXML = null;
            // Both dates are converted without the emptiness checks the count method makes, so
            // every request filter below always carries both a start and an end bound.
            StartDateXML = Helper.ConvertStringToDateXML(startDateStr);
            EndDateXML = Helper.ConvertStringToDateXML(endDateStr);
            // The caller sees this preset empty collection unless GetHierarchialData replaces it
            // through the ref parameter.
            SearchOutputXML = "<RESOURCECATCOLLECTION/>";
            StringBuilder FilterListXML = new StringBuilder(1024);

            // The search targets RESOURCECAT, so categories sit at the top of the result. In the
            // next append, the category level has one filter, on RESOURCECATID. The request
            // filters sit inside RELATIONSHIP RESCAT_RESREQUEST with IDs starting again at 1,
            // because each filter list numbers its own filters. Placeholder {0} is the category
            // list, {1} the start bound in filters 1 and 3, {2} the end bound in filters 2 and 4,
            // and {3} the activity list in filter 7.
            FilterListXML.AppendFormat(@"<SEARCH>
                                              <TARGETOBJECT>RESOURCECAT</TARGETOBJECT>
                                              <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                              <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                              <AUTHORIZATIONREQUIRED>True</AUTHORIZATIONREQUIRED>
                                              <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>", SessionID, UserID, TenantName, Language);
            //--------------------------------------
            // Create SELECT LIST
            //--------------------------------------
            FilterListXML.AppendFormat(@"<TARGETENTITY>
                                                <SELECTLIST>
                                                   <EXPRESSION>
	                                                    <FIELDNAME>RESOURCECATID</FIELDNAME>
	                                                    <ALIAS>RESOURCECATID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>RESOURCECATNAME</FIELDNAME>
	                                                    <ALIAS>RESOURCECATNAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ISOBSOLETE</FIELDNAME>
                                                        <ALIAS>ISOBSOLETE</ALIAS>
                                                    </EXPRESSION>  
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>RESOURCECATID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <RELATIONSHIP NAME='RESCAT_RESREQUEST'>
                                                  <FILTERLIST>
                                                    <FILTER>
                                                      <FILTERID>1</FILTERID>
                                                      <EXPRESSION>FROMDATE</EXPRESSION>
                                                      <OPERATOR>GREATERTHANEQUALTO</OPERATOR>
                                                      <EXPRESSIONVALUE>
                                                        <VALUE>
                                                          {1}
                                                        </VALUE>
                                                      </EXPRESSIONVALUE>
                                                      <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                      <FILTERID>2</FILTERID>
                                                      <EXPRESSION>FROMDATE</EXPRESSION>
                                                      <OPERATOR>LESSTHANEQUALTO</OPERATOR>
                                                      <EXPRESSIONVALUE>
                                                        <VALUE>
                                                          {2}
                                                        </VALUE>
                                                      </EXPRESSIONVALUE>
                                                      <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                      <FILTERID>3</FILTERID>
                                                      <EXPRESSION>TODATE</EXPRESSION>
                                                      <OPERATOR>GREATERTHANEQUALTO</OPERATOR>
                                                      <EXPRESSIONVALUE>
                                                        <VALUE>
                                                          {1}
                                                        </VALUE>
                                                      </EXPRESSIONVALUE>
                                                      <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                      <FILTERID>4</FILTERID>
                                                      <EXPRESSION>TODATE</EXPRESSION>
                                                      <OPERATOR>LESSTHANEQUALTO</OPERATOR>
                                                      <EXPRESSIONVALUE>
                                                        <VALUE>
                                                          {2}
                                                        </VALUE>
                                                      </EXPRESSIONVALUE>
                                                      <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                      <FILTERID>5</FILTERID>
                                                      <EXPRESSION>STATUS</EXPRESSION>
                                                      <OPERATOR>IN</OPERATOR>
                                                      <EXPRESSIONVALUE>('REQUESTED','PARTIALLY ALLOCATED','ALLOCATED')</EXPRESSIONVALUE>
                                                      <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                      <FILTERID>6</FILTERID>
                                                      <EXPRESSION>REQUESTTYPE</EXPRESSION>
                                                      <OPERATOR>EQUALTO</OPERATOR>
                                                      <EXPRESSIONVALUE>WORKBENCH_EXECUTION</EXPRESSIONVALUE>
                                                      <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                        <FILTERID>7</FILTERID>
                                                        <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({3})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>ACTIVITY_RESOURCEREQUEST</RELATIONSHIPNAME>
                                                    </FILTER>", resCatIDList, StartDateXML, EndDateXML, ProjectActivityIDList);
            // The request combination is ((1 AND 2) OR (3 AND 4) OR (2 AND 3)) AND 5 AND 6 AND 7,
            // plus AND 8 when editable. The (2 AND 3) term, FROMDATE up to the end and TODATE from
            // the start, admits requests that span the window. Example: for a window from day 10
            // to day 20, a request from day 5 to day 25 fails filter 1 (5 is below 10) and filter
            // 4 (25 is above 20), but passes 2 and 3, so it is kept.
            if (!IsReadOnlyView)
            {
                // Filter 8 and the FILTERCOMBINATION element are written in one append. The
                // read-only branch therefore has to write its own combination, identical except
                // that the AND(8) term is dropped, so that every ID it names exists in the list.
                FilterListXML.AppendFormat(@"<FILTER>
                                                        <FILTERID>8</FILTERID>
                                                        <EXPRESSION>STATUS</EXPRESSION>
                                                        <OPERATOR>NOTIN</OPERATOR>
                                                        <EXPRESSIONVALUE>('COMPLETED', 'CANCELLED')</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>ACTIVITY_RESOURCEREQUEST</RELATIONSHIPNAME>
                                                    </FILTER>
                                                    <FILTERCOMBINATION>(((((1)AND(2))OR((3)AND(4)))OR((2)AND(3)))AND(5)AND(6)AND(7)AND(8))</FILTERCOMBINATION>");
            }
            else
                FilterListXML.AppendFormat(@"<FILTERCOMBINATION>(((((1)AND(2))OR((3)AND(4)))OR((2)AND(3)))AND(5)AND(6)AND(7))</FILTERCOMBINATION>");

            // Closes the relationship's filter list and selects the request fields. It then nests
            // the ACTIVITY_RESOURCEREQUEST relationship to add ACTIVITYID and ACTIVITYNAME under
            // each request, and closes both relationships and the search. The result nests
            // category, then request, then activity.
            FilterListXML.AppendFormat(@"</FILTERLIST>
                                                  <SELECTLIST>
                                                    <EXPRESSION>
                                                      <FIELDNAME>RESOURCEREQUESTID</FIELDNAME>
                                                      <ALIAS>RESOURCEREQUESTID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                      <FIELDNAME>FROMDATE</FIELDNAME>
                                                      <ALIAS>FROMDATE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                      <FIELDNAME>TODATE</FIELDNAME>
                                                      <ALIAS>TODATE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                      <FIELDNAME>ALLOCATION</FIELDNAME>
                                                      <ALIAS>ALLOCATION</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                      <FIELDNAME>UNITOFMEASURE</FIELDNAME>
                                                      <ALIAS>UNITOFMEASURE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                      <FIELDNAME>COMMENTS</FIELDNAME>
                                                      <ALIAS>COMMENTS</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                      <FIELDNAME>STATUS</FIELDNAME>
                                                      <ALIAS>STATUS</ALIAS>
                                                    </EXPRESSION>
                                                  </SELECTLIST>
                                                  <RELATIONSHIP NAME='ACTIVITY_RESOURCEREQUEST'>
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
                                         </SEARCH>", resCatIDList, StartDateXML, EndDateXML, ProjectActivityIDList);
            //-----------------------
            // Invoke the Search class
            //-----------------------
            SearchConfigurationObj = new Welbeza.Solutions.Facade.CommonFacade.SearchConfiguration(
                                                                                         SessionID,
                                                                                         UserID,
                                                                                         TenantName,
                                                                                         Language);

            // The output is not parsed here. SearchOutputXML holds whatever the facade left in it,
            // so callers should check the returned string before using that XML.
            strReturn = SearchConfigurationObj.GetHierarchialData(FilterListXML.ToString(), ref SearchOutputXML);
            return strReturn;
        }
    }
}
