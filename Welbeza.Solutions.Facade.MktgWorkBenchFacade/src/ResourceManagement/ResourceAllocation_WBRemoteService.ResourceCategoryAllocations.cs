/*
 * Builds XML search requests over resource definitions and hands them to
 * CommonFacade.SearchConfiguration.GetHierarchialData. It returns that call's string result and
 * passes its XML output back through a ref or out parameter. One method finds internal, known
 * resources in given categories, together with their allocations, requests, categories and
 * activities in a date window. The other fetches the weekday availability, linked user and
 * unavailability periods of given resource definitions. Both methods read this partial class's
 * session, user, tenant and language members, convert date strings with
 * Helper.ConvertStringToDateXML and pass ID lists through SecurityElement.Escape before formatting
 * them into the templates.
 */
using System.Linq;
using System.Security;
using System.Text;

using FluorineFx;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
    public partial class ResourceAllocation_WBRemoteService
    {
        #region private methods

        /// <summary>
        /// Returns the hierarchical search result for resources in the categories listed in
        /// resCatIDList, each with the allocations that relate to the window from startDateStr to
        /// endDateStr or that belong to the requests in RequestIds. The request text is fully built
        /// before any search object is created, and the search runs once per call.
        /// </summary>
        private string GetAllocationsForResourceCategory(string ProjectIDs, string resCatIDList, string startDateStr, string endDateStr, string RequestIds, ref string str_SearchOutputXML)
        {
            string strOutput = null;
            // Created only after the request text is finished, using the same four session values
            // that are written into the SESSIONINFO element.
            CommonFacade.SearchConfiguration oSearchConfiguration;
            string startDate = null;
            string endDate = null;

            // Both dates are converted once and then reused: startDate fills placeholder {1} and
            // endDate fills {2}, and each appears twice in the allocation filters. Unlike the two
            // ID lists, they are inserted without XML escaping.
            startDate = Helper.ConvertStringToDateXML(startDateStr);
            endDate = Helper.ConvertStringToDateXML(endDateStr);

            // The request is built from two AppendFormat calls, the header with session values and
            // then the TARGETENTITY body. The body keeps RESOURCEDEF rows where ISUNKNOWNRESOURCE
            // is 0, ISEXTERNAL is No and the category, reached through RESOURCECAT_RESOURCE, is in
            // resCatIDList, and it sorts them by RESDEFNAME ascending. The 1024 is only a starting
            // capacity; the appended text is longer, so the builder grows.
            StringBuilder stringBuilder = new StringBuilder(1024);
            // The header searches RESOURCEDEF entities, does not search all facets and requests
            // authorization. The four session values go into single-quoted attributes as they are.
            // Any edit to these verbatim templates must keep literal braces doubled, because
            // AppendFormat reads single braces as placeholders and throws FormatException on one
            // it cannot match.
            stringBuilder.AppendFormat(@"<SEARCH>
                                              <TARGETOBJECT>RESOURCEDEF</TARGETOBJECT>
                                              <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                              <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                              <AUTHORIZATIONREQUIRED>True</AUTHORIZATIONREQUIRED>
                                              <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>",
                                              SessionID, UserID, TenantName, Language);
            // Inside RESOURCEDEFALLOCATION, filters 1 to 4 test FROMDATE and TODATE against {1}
            // and {2}. An allocation is kept when ((1 and 2) or (3 and 4) or (2 and 3)) holds and
            // its type is WORKBENCH_EXECUTION, or when filter 6 matches its request ID. Take a
            // window of day 10 to day 20. An allocation from day 5 to day 25 fails 1 and 4 but
            // passes 2 and 3, so it is kept. One from day 21 to day 25 fails 2 and 4, so only
            // filter 6 can keep it, and that path skips the type check.
            stringBuilder.AppendFormat(@"<TARGETENTITY>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                      <FIELDNAME>RESOURCEDEFID</FIELDNAME>
                                                      <ALIAS>RESOURCEDEFID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                      <FIELDNAME>RESDEFNAME</FIELDNAME>
                                                      <ALIAS>RESDEFNAME</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <SORTLIST>
                                                    <SORTEXPRESSION>
			                                            <SORTORDER>ASC</SORTORDER>
			                                            <COLUMNNAME>RESDEFNAME</COLUMNNAME>
		                                            </SORTEXPRESSION>
                                                 </SORTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>ISUNKNOWNRESOURCE</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                        <FILTERID>2</FILTERID>
                                                        <EXPRESSION>ISEXTERNAL</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>No</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                        <FILTERID>3</FILTERID>
                                                        <EXPRESSION>RESOURCECATID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>RESOURCECAT_RESOURCE</RELATIONSHIPNAME>
                                                    </FILTER>
                                                    <FILTERCOMBINATION>((1)AND(2)AND(3))</FILTERCOMBINATION> 
                                                </FILTERLIST>
                                                <RELATIONSHIP NAME='RESOURCECAT_RESOURCE'>
                                                    <SELECTLIST>
                                                      <EXPRESSION>
                                                        <FIELDNAME>RESOURCECATID</FIELDNAME>
                                                        <ALIAS>RESOURCECATID</ALIAS>
                                                      </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP> 
                                                  <RELATIONSHIP NAME='RESOURCEDEFALLOCATION'>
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
                                                        <EXPRESSION>ALLOCATIONTYPE</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>WORKBENCH_EXECUTION</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                      </FILTER>
                                                        <FILTER>
                                                            <FILTERID>6</FILTERID>
                                                            <EXPRESSION>RESOURCEREQUESTID</EXPRESSION>
                                                            <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            <RELATIONSHIPNAME>RESREQUEST_ALLOCATION</RELATIONSHIPNAME>
                                                        </FILTER>
                                                        <FILTERCOMBINATION>((((((1)AND(2))OR((3)AND(4)))OR((2)AND(3)))AND(5))OR(6))</FILTERCOMBINATION>
                                                    </FILTERLIST>

                                                    <SELECTLIST>
                                                      <EXPRESSION>
                                                        <FIELDNAME>ALLOCATIONID</FIELDNAME>
                                                        <ALIAS>ALLOCATIONID</ALIAS>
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
                                                        <FIELDNAME>COMMENTS</FIELDNAME>
                                                        <ALIAS>COMMENTS</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>HOURSPERDAY</FIELDNAME>
                                                        <ALIAS>HOURSPERDAY</ALIAS>
                                                      </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='RESREQUEST_ALLOCATION'>
                                                      <SELECTLIST>
                                                        <EXPRESSION>
                                                          <FIELDNAME>RESOURCEREQUESTID</FIELDNAME>
                                                          <ALIAS>RESOURCEREQUESTID</ALIAS>
                                                        </EXPRESSION>
                                                      </SELECTLIST>
                                                      <RELATIONSHIP NAME='RESCAT_RESREQUEST'>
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
                                                      </RELATIONSHIP>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='ACTIVITY_ALLOCATION'>
                                                      <SELECTLIST>
                                                        <EXPRESSION>
                                                          <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                          <ALIAS>ACTIVITYID</ALIAS>
                                                        </EXPRESSION>
                                                      </SELECTLIST>
                                                    </RELATIONSHIP>
                                                  </RELATIONSHIP>
                                                </TARGETENTITY>
                                            </SEARCH>", SecurityElement.Escape(resCatIDList), startDate, endDate, SecurityElement.Escape(RequestIds));
            // The session values are passed again here, besides being embedded in the XML.
            // RequestIds was inserted without the parentheses that wrap resCatIDList, so it
            // reaches the IN filter exactly as passed, apart from escaping.
            oSearchConfiguration = new CommonFacade.SearchConfiguration(SessionID, UserID, TenantName, Language);
            // The finished XML nests, under each resource, its allocation fields, each
            // allocation's request, that request's category with ISOBSOLETE, and the allocation's
            // activity. str_SearchOutputXML is handed on by reference, so any value this call
            // assigns reaches the caller.
            strOutput = oSearchConfiguration.GetHierarchialData(stringBuilder.ToString(), ref str_SearchOutputXML);
            // The string from GetHierarchialData is returned unchanged; this method does no
            // parsing or checking of it.
            return strOutput;
        }

        /// <summary>
        /// Fetches the listed resource definitions with their seven weekday availability flags,
        /// ISOBSOLETE, COUNTRY, RESOURCETYPE, linked user ID and the unavailability periods inside
        /// the window from StartDate to EndDate. Unlike GetAllocationsForResourceCategory, it
        /// filters on resource definition IDs rather than categories. It applies no
        /// unknown-resource or external-resource filter and no sort order.
        /// </summary>
        private string GetResourceDefDetails(string RedourceDefDetails, string StartDate, string EndDate, out string ResourceDefSearchResultXml)
        {
            string strOutput = null;
            StringBuilder stringBuilder = null;
            string startDate = null;
            string endDate = null;
            CommonFacade.SearchConfiguration oSearchConfiguration;
            // An out parameter starts unassigned, and C# does not allow it to be passed by ref
            // until it has been assigned. This null is therefore needed before the
            // GetHierarchialData call below, which takes it by ref.
            ResourceDefSearchResultXml = null;

            // Converted the same way as in GetAllocationsForResourceCategory; startDate fills {1}
            // and endDate fills {2}, each used once, in the unavailability filters.
            startDate = Helper.ConvertStringToDateXML(StartDate);
            endDate = Helper.ConvertStringToDateXML(EndDate);

            // 5000 is only an initial capacity. The header here is written with separate Append
            // calls rather than one verbatim template, but it produces the same elements as the
            // allocation search header.
            stringBuilder = new StringBuilder(5000);
            stringBuilder.Append("<SEARCH>");
            stringBuilder.Append("<TARGETOBJECT>RESOURCEDEF</TARGETOBJECT>");
            stringBuilder.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            stringBuilder.Append("<SEARCHALLFACETS>False</SEARCHALLFACETS>");
            stringBuilder.Append("<AUTHORIZATIONREQUIRED>True</AUTHORIZATIONREQUIRED>");

            // Only this Append of the header is formatted. The session values go into
            // single-quoted attributes as they are, and only the ID list in the body passes
            // through SecurityElement.Escape.
            stringBuilder.AppendFormat("<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>",
                                        SessionID, UserID, TenantName, Language);

            // TARGETENTITY is opened here but closed, along with SEARCH, at the end of the next
            // template. The two appends only form well-formed XML together, so neither may be
            // moved or dropped alone.
            stringBuilder.Append("<TARGETENTITY>");
            // Keeps RESOURCEDEF rows whose RESOURCEDEFID is in the escaped RedourceDefDetails
            // text, which goes between the template's parentheses as passed. RESOURCEDEF_USER adds
            // USERID without any filter. Under RESOURCEDEF_UNAVAILABILITY, filters 1 and 2 are
            // joined by AND, so only periods lying wholly inside the window come back. With a
            // window of day 10 to day 20, a period from day 12 to day 15 is kept. One from day 8
            // to day 12 fails FROMDATE >= start and is dropped even though it overlaps the window,
            // unlike the overlap logic in the allocation search.
            stringBuilder.AppendFormat(@"<SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>RESOURCEDEFID</FIELDNAME>
                                                    <ALIAS>RESOURCEDEFID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>RESDEFNAME</FIELDNAME>
                                                    <ALIAS>RESDEFNAME</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>AVAIL_ON_SUNDAY</FIELDNAME>
                                                    <ALIAS>AVAIL_ON_SUNDAY</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>AVAIL_ON_MONDAY</FIELDNAME>
                                                    <ALIAS>AVAIL_ON_MONDAY</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>AVAIL_ON_TUESDAY</FIELDNAME>
                                                    <ALIAS>AVAIL_ON_TUESDAY</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>AVAIL_ON_WEDNESDAY</FIELDNAME>
                                                    <ALIAS>AVAIL_ON_WEDNESDAY</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>AVAIL_ON_THURSDAY</FIELDNAME>
                                                    <ALIAS>AVAIL_ON_THURSDAY</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>AVAIL_ON_FRIDAY</FIELDNAME>
                                                    <ALIAS>AVAIL_ON_FRIDAY</ALIAS>
                                                </EXPRESSION>                            
                                                <EXPRESSION>
                                                    <FIELDNAME>AVAIL_ON_SATURDAY</FIELDNAME>
                                                    <ALIAS>AVAIL_ON_SATURDAY</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>ISOBSOLETE</FIELDNAME>
                                                    <ALIAS>ISOBSOLETE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>COUNTRY</FIELDNAME>
                                                    <ALIAS>COUNTRY</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>RESOURCETYPE</FIELDNAME>
                                                    <ALIAS>RESOURCETYPE</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                 <FILTER>
	                                                <FILTERID>1</FILTERID>
	                                                <EXPRESSION>RESOURCEDEFID</EXPRESSION>
	                                                <OPERATOR>IN</OPERATOR>
	                                                <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
	                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                            <RELATIONSHIP NAME='RESOURCEDEF_USER'>
                                                    <SELECTLIST>
                                                      <EXPRESSION>
                                                        <FIELDNAME>USERID</FIELDNAME>
                                                        <ALIAS>USERID</ALIAS>
                                                      </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP> 
                                            <RELATIONSHIP NAME='RESOURCEDEF_UNAVAILABILITY'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>UNAVAILABILITYID</FIELDNAME>
                                                        <ALIAS>UNAVAILABILITYID</ALIAS>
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
                                                        <FIELDNAME>REASON</FIELDNAME>
                                                        <ALIAS>REASON</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ISPARTIAL</FIELDNAME>
                                                        <ALIAS>ISPARTIAL</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>UNAVAILHRS</FIELDNAME>
                                                        <ALIAS>UNAVAILHRS</ALIAS>
                                                    </EXPRESSION>                                                                        			                                           			                                           			                                           			                                           
                                                </SELECTLIST>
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
                                                        <EXPRESSION>TODATE</EXPRESSION>
                                                        <OPERATOR>LESSTHANEQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>
                                                            <VALUE>
                                                            {2}
                                                            </VALUE>
                                                        </EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                    </FILTER>
                                                    <FILTERCOMBINATION>((1)AND(2))</FILTERCOMBINATION>
                                                </FILTERLIST>   
                                            </RELATIONSHIP>
                                        </TARGETENTITY>
                                    </SEARCH>", SecurityElement.Escape(RedourceDefDetails), startDate, endDate);

            // Constructed with the same four session values written into SESSIONINFO, and only
            // once the request text is complete.
            oSearchConfiguration = new CommonFacade.SearchConfiguration(SessionID, UserID, TenantName, Language);
            // ResourceDefSearchResultXml, already set to null, is passed by reference, so the
            // caller receives whatever GetHierarchialData assigns, or null if that call leaves it
            // alone.
            strOutput = oSearchConfiguration.GetHierarchialData(stringBuilder.ToString(), ref ResourceDefSearchResultXml);
            // The result is returned as GetHierarchialData produced it, with no parsing here,
            // matching the way GetAllocationsForResourceCategory returns its search result.
            return strOutput;
        }

        #endregion
    }
}
