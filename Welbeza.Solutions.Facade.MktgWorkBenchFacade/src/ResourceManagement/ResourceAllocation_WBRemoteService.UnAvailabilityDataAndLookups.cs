/*
 * Builds XML strings for a resource allocation screen served through FluorineFx-style remote
 * calls. GetUnAvailabilityDataForUnAvailabilityScreen is the public entry point. It copies the
 * caller's session into instance fields, sends one hierarchical search for a single resource, and
 * flattens the resource, its categories and its yearly unavailability rows into attribute-based
 * XML. It then appends the holiday and weekend dates from CommonService. The private helpers wrap
 * lookup lists or turn personalization XML plus search results into TreeNodes trees, marking which
 * entries are selected. Two of the helpers are thin overloads that forward to a fuller counting
 * overload.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text;

using FluorineFx;

using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.ResourceManagementFacade;
using Welbeza.Solutions.Facade.PMFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.UGMFacade;

using System.Data;
using System.Collections.Generic;

using Welbeza.Solutions.Facade.NotificationFacade;


namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
    public partial class ResourceAllocation_WBRemoteService
    {      
        /// <summary>
        /// Returns a ROOT/Chart/Data document holding RESOURCEDETAILS, RESOURCEUNAVAILABILITYLIST
        /// and the holiday/weekend XML, or ROOT/ERROR when the search fails or finds no matching
        /// resource. A null or empty year falls back to the current calendar year. resourceID and
        /// year are XML-escaped before they are placed in the request.
        /// </summary>
        public string GetUnAvailabilityDataForUnAvailabilityScreen(string resourceID, string year, Session Sessionobj)
        {       
            // These are instance fields, not locals, so later members of this partial class can
            // read them. They must be set before the request is built because the SESSIONINFO
            // element and SearchConfiguration both read them.
            SessionID = Sessionobj.SessionID;
        UserID = Sessionobj.UserID;
        Language = Sessionobj.Language;
        TenantName = Sessionobj.Tenant;
        SolutionName = Sessionobj.SolutionName;        

            CommonService commonService = null;
            SearchConfiguration objSearchConfiguration = null;
            XPathDocument objDataDOM = null;
            XPathNavigator objData = null;
            XPathNodeIterator objAvailabilityData = null;
            XPathNodeIterator objResourceCategory = null;
            StringBuilder objRequiredXml = null;

            string strResourceDetailsXml = null;
            string strAvailabilityDataXml = null;
            string strRequest = null;
            string strResult = null;
            string strResourceCategoryList = null;
            string strXmlData = null;
            string strFormatting = null;
            string strRate = null;
            string strResourceCategoryIDList = null;
            string strResourceIsObsolete = null;
            string strIsObsolete = null;
            string strStartDate = null;
            string strEndDate = null;
            string strReason = null;
         
            //default values
            if (string.IsNullOrEmpty(year))
                year = System.DateTime.Now.Year.ToString();

            //Get culture
            ALCommon.GetFormatDetails(TenantName, out strFormatting);
            // The culture name comes from the tenant's formatting settings and is used only to
            // format the rate amount. CultureInfo throws if the name returned is not a valid
            // culture.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(strFormatting);

            //Getting The List of Resource Categories
            //Formation of the Request XML

            objRequiredXml = new StringBuilder(500);
            // Placeholders are {0}-{3} for session values, {4} for the year and {5} for the
            // resource id. The unavailability filter keeps only rows with FROMDATE on or after 1
            // Jan and TODATE on or before 31 Dec of that year. A period running from 28 Dec to 3
            // Jan therefore fails both years' filters and never appears. The search also pulls
            // each linked resource category with its own ISOBSOLETE flag.
            objRequiredXml.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>RESOURCEDEF</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                                <AUTHORIZATIONREQUIRED>True</AUTHORIZATIONREQUIRED>
                                                <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                                <TARGETENTITY>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>RESOURCEDEFID</FIELDNAME>
                                                        <ALIAS>RESOURCEDEFID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>RESDEFNAME</FIELDNAME>
                                                        <ALIAS>RESDEFNAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DESCRIPTION</FIELDNAME>
                                                        <ALIAS>DESCRIPTION</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>UNITSOFMEASURE</FIELDNAME>
                                                        <ALIAS>UNITSOFMEASURE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>RATE</FIELDNAME>
				                                        <ALIAS>RATE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                            <FIELDNAME>SKILLLEVEL</FIELDNAME>
		                                                    <ALIAS>SKILLLEVEL</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                            <FIELDNAME>COUNTRY</FIELDNAME>
		                                                    <ALIAS>COUNTRY</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                            <FIELDNAME>ISEXTERNAL</FIELDNAME>
		                                                    <ALIAS>ISEXTERNAL</ALIAS>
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
                                                        <EXPRESSION>ISUNKNOWNRESOURCE</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTER>
                                                        <FILTERID>2</FILTERID>
                                                        <EXPRESSION>RESOURCEDEFID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                     <FILTER>
                                                        <FILTERID>3</FILTERID>
                                                        <EXPRESSION>ISEXTERNAL</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>No</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                    <FILTERCOMBINATION>((1) AND (2) AND (3))</FILTERCOMBINATION>
                                                </FILTERLIST>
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
	                                                                <DAY>1</DAY>
                                                                    <MONTH>1</MONTH>
                                                                    <YEAR>{4}</YEAR>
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
	                                                                <DAY>31</DAY>
                                                                    <MONTH>12</MONTH>
                                                                    <YEAR>{4}</YEAR>
                                                                </VALUE>
                                                            </EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                        </FILTER>   
                                                        <FILTERCOMBINATION>((1)AND(2))</FILTERCOMBINATION>
                                                    </FILTERLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='RESOURCECAT_RESOURCE'>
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
                                            </TARGETENTITY>
                                        </SEARCH>", SessionID, UserID, TenantName, Language,
                                        System.Security.SecurityElement.Escape(year), System.Security.SecurityElement.Escape(resourceID));

            // GetHierarchialData signals success with an empty return string and delivers the
            // result XML through the ref argument. strResourceCategoryList is reused here only as
            // that output buffer, before it is reset to hold category names.
            strRequest = objRequiredXml.ToString();
            objSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, Language);
            strResult = objSearchConfiguration.GetHierarchialData(strRequest, ref strResourceCategoryList);

            // Any non-empty result is treated as an error message and wrapped in ROOT/ERROR by the
            // else branch.
            if (string.IsNullOrEmpty(strResult))
            {
                // XPathDocument gives a read-only navigator; every later read is a
                // SelectSingleNode on it. A field that is absent from the result would make .Value
                // throw on a null node.
                objDataDOM = new XPathDocument(new System.IO.StringReader(strResourceCategoryList));
                objData = objDataDOM.CreateNavigator();
                // The search is filtered by one RESOURCEDEFID plus ISUNKNOWNRESOURCE = 0 and
                // ISEXTERNAL = No, so only the first match is read here. If nothing matches,
                // an error result is returned.
                objData = objData.SelectSingleNode("RESOURCEDEFCOLLECTION/RESOURCEDEF");
                // The error is returned directly, so no holiday lookup is made for an unknown,
                // unknown-flagged or external resource.
                if (objData == null)
                    return "<ROOT><ERROR>Resource not found</ERROR></ROOT>";

                // The rate stays empty unless both RATE/CURRENCY and RATE/AMOUNT exist and are
                // non-empty. The result is the currency text, a space, then the amount formatted
                // with the tenant's format file and culture.
                strRate = "";
                if (objData.SelectSingleNode("RATE/CURRENCY") != null && objData.SelectSingleNode("RATE/AMOUNT") != null)
                {
                    if (!string.IsNullOrEmpty(objData.SelectSingleNode("RATE/CURRENCY").Value) && !string.IsNullOrEmpty(objData.SelectSingleNode("RATE/AMOUNT").Value))
                        strRate = objData.SelectSingleNode("RATE/CURRENCY").Value + " " + ALCommon.FormatCurrencyField(ALCommon.GetFormatXMLPath(TenantName), objData.SelectSingleNode("RATE/AMOUNT").Value, culture);
                }

                // Reset from search output to an accumulator of category names that is parallel to
                // the id list.
                strResourceCategoryList = "";
                strResourceCategoryIDList = "";
                strIsObsolete = "";

                // Each category adds its id and its name, each followed by the $AL$ separator, so
                // both lists stay in the same order. For categories A (obsolete) and B, the names
                // list becomes "A (<localized obsolete label>)$AL$B$AL$".
                objResourceCategory = objData.Select("RESOURCECAT_RESOURCE/RESOURCECAT");
                while (objResourceCategory.MoveNext())
                {
                    // Cleared per category so one category's flag cannot carry into the next; only
                    // the exact string "1" marks it obsolete.
                    strIsObsolete = "";
                    strResourceCategoryIDList = strResourceCategoryIDList + objResourceCategory.Current.SelectSingleNode("RESOURCECATID").Value + "$AL$";
                    strIsObsolete = objResourceCategory.Current.SelectSingleNode("ISOBSOLETE").Value;
                    if (strIsObsolete == "1")
                        strResourceCategoryList = strResourceCategoryList + objResourceCategory.Current.SelectSingleNode("RESOURCECATNAME").Value + " (" + Localization.GetString("ALResource", TenantName, "Obsolete_Shared") + ")" + "$AL$";
                    else
                        strResourceCategoryList = strResourceCategoryList + objResourceCategory.Current.SelectSingleNode("RESOURCECATNAME").Value + "$AL$";
                }

                // The trailing separator is cut off at its last occurrence, so "1$AL$2$AL$"
                // becomes "1$AL$2". An empty list is left empty because LastIndexOf would return
                // -1 and Substring would throw.
                if (!string.IsNullOrEmpty(strResourceCategoryIDList))
                    strResourceCategoryIDList = strResourceCategoryIDList.Substring(0, strResourceCategoryIDList.LastIndexOf("$AL$"));

                // The name list is trimmed the same way, then encoded because it goes into a
                // single-quoted attribute. The id list is not encoded.
                if (!string.IsNullOrEmpty(strResourceCategoryList))
                {
                    strResourceCategoryList = strResourceCategoryList.Substring(0, strResourceCategoryList.LastIndexOf("$AL$"));
                    ALSolutionCommon.EncodeSpecialCharacters(ref strResourceCategoryList);
                }

                // The resource name is always encoded. The description below is encoded only when
                // it has text, so an empty description stays empty.
                string objectName = objData.SelectSingleNode("RESDEFNAME").Value;
                ALSolutionCommon.EncodeSpecialCharacters(ref objectName);

                string Description = objData.SelectSingleNode("DESCRIPTION").Value;
                if (!string.IsNullOrEmpty(Description))
                    ALSolutionCommon.EncodeSpecialCharacters(ref Description);
                strResourceIsObsolete = "";
                strResourceIsObsolete = objData.SelectSingleNode("ISOBSOLETE").Value;
                // Resource type, skill level, unit of measure and country are each passed through
                // GetLocalizedNHValues with a fixed lookup key and the raw stored value. Each
                // result is then trimmed and special-character-handled before it goes into an
                // attribute.
                NHFacade objNH = new NHFacade(SessionID, UserID, TenantName, Language);
                string strResType = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objNH.GetLocalizedNHValues("210882290712443", objData.SelectSingleNode("RESOURCETYPE").Value));

                string skillLevel;
                // The skill level is left empty when the raw value is empty or when the localized
                // lookup returns nothing. The lookup runs a second time to fetch the value once
                // the check passes.
                if (!string.IsNullOrEmpty(objData.SelectSingleNode("SKILLLEVEL").Value) && !string.IsNullOrEmpty(objNH.GetLocalizedNHValues("167605361205456", objData.SelectSingleNode("SKILLLEVEL").Value)))
                    skillLevel = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objNH.GetLocalizedNHValues("167605361205456", objData.SelectSingleNode("SKILLLEVEL").Value));
                else
                    skillLevel = "";
                string strUOM = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objNH.GetLocalizedNHValues("36567074824143", objData.SelectSingleNode("UNITSOFMEASURE").Value));
                string strCountry = ALSpecialCharHandling.TrimAndReplaceSpecialChars(objNH.GetLocalizedNHValues("26781416878868", objData.SelectSingleNode("COUNTRY").Value));
                // The ISEXTERNAL value (for example "No") selects a "No_Shared" entry in the
                // ALResource strings. The raw value is passed as the extra argument.
                string strTrade = ALSpecialCharHandling.TrimAndReplaceSpecialChars(Localization.GetString("ALResource", TenantName, objData.SelectSingleNode("ISEXTERNAL").Value + "_Shared", objData.SelectSingleNode("ISEXTERNAL").Value));
                // The raw country value is kept next to the localized name. It is the key later
                // passed to the holiday and weekend lookup.
                string countrykey = objData.SelectSingleNode("COUNTRY").Value;

                // strResourceDetailsXml starts as null, and concatenating null with a string in C#
                // yields just that string, so this produces exactly one RESOURCEDETAILS element.
                // Weekday availability flags and the resource id go in unchanged.
                strResourceDetailsXml = strResourceDetailsXml + "<RESOURCEDETAILS id='" + objData.SelectSingleNode("RESOURCEDEFID").Value +
                    "' objectname='" + objectName +
                    "' availsunday='" + objData.SelectSingleNode("AVAIL_ON_SUNDAY").Value +
                    "' availmonday='" + objData.SelectSingleNode("AVAIL_ON_MONDAY").Value +
                    "' availtuesday='" + objData.SelectSingleNode("AVAIL_ON_TUESDAY").Value +
                    "' availwednesday='" + objData.SelectSingleNode("AVAIL_ON_WEDNESDAY").Value +
                    "' availthursday='" + objData.SelectSingleNode("AVAIL_ON_THURSDAY").Value +
                    "' availfriday='" + objData.SelectSingleNode("AVAIL_ON_FRIDAY").Value +
                    "' availsaturday='" + objData.SelectSingleNode("AVAIL_ON_SATURDAY").Value +
                    "' description='" + Description +
                    "' unitofmeasure='" + strUOM +
                    "' skilllevel='" + skillLevel +
                    "' country='" + strCountry +
                    "' countryKey='" + countrykey +
                    "' isexternal='" + strTrade +
                    "' rate='" + strRate +
                    "' resourcecatid='" + strResourceCategoryIDList +
                    "' resourcecatname='" + strResourceCategoryList +
                    "' isobsolete='" + strResourceIsObsolete +
                    "' resourcetype='" + strResType +
                    "'></RESOURCEDETAILS>";

                // The list wrapper is always written, so a resource with no unavailability in the
                // year gives an empty RESOURCEUNAVAILABILITYLIST instead of a missing element.
                strAvailabilityDataXml = "<RESOURCEUNAVAILABILITYLIST>";
                objAvailabilityData = objData.Select("RESOURCEDEF_UNAVAILABILITY/UNAVAILABILITY");
                while (objAvailabilityData.MoveNext())
                {
                    // Dates are joined as year/month/day exactly as the search returns the parts.
                    // For example, YEAR 2024, MONTH 3 and DAY 5 give "2024/3/5"; the code adds no
                    // zero padding.
                    strStartDate = objAvailabilityData.Current.SelectSingleNode("FROMDATE/YEAR").Value + "/" + objAvailabilityData.Current.SelectSingleNode("FROMDATE/MONTH").Value + "/" +
                        objAvailabilityData.Current.SelectSingleNode("FROMDATE/DAY").Value;
                    strEndDate = objAvailabilityData.Current.SelectSingleNode("TODATE/YEAR").Value + "/" + objAvailabilityData.Current.SelectSingleNode("TODATE/MONTH").Value + "/" +
                        objAvailabilityData.Current.SelectSingleNode("TODATE/DAY").Value;
                    // Reset per row, then encoded only when non-empty, because the reason goes
                    // into a single-quoted attribute.
                    strReason = "";
                    strReason = objAvailabilityData.Current.SelectSingleNode("REASON").Value;
                    if (!string.IsNullOrEmpty(strReason))
                        ALSolutionCommon.EncodeSpecialCharacters(ref strReason);
                    string strIsPartial = objAvailabilityData.Current.SelectSingleNode("ISPARTIAL").Value;
                    string strUnAvailableHrs = objAvailabilityData.Current.SelectSingleNode("UNAVAILHRS").Value;
                    // An empty hours value becomes "0" so the attribute always carries a
                    // number-like string. ISPARTIAL is passed through unchanged.
                    if (string.IsNullOrEmpty(strUnAvailableHrs))
                        strUnAvailableHrs = "0";

                    strAvailabilityDataXml = strAvailabilityDataXml + "<LEAVE id='" + objAvailabilityData.Current.SelectSingleNode("UNAVAILABILITYID").Value +
                                "' startdate='" + strStartDate +
                                "' enddate='" + strEndDate +
                                "' reason='" + strReason +
                                "' ispartial='" + strIsPartial +
                                "' unavailhrs='" + strUnAvailableHrs + "' />";
                }
                strAvailabilityDataXml = strAvailabilityDataXml + "</RESOURCEUNAVAILABILITYLIST>";

                //get holiday & weekend dates
                commonService = new CommonService(Sessionobj);
                // Holidays and weekends are fetched for the same year used in the search filter
                // and for the resource's raw country key. The returned XML is appended as-is after
                // the unavailability list.
                strXmlData = commonService.GetSTDHolidaysAndWeekends(year, objData.SelectSingleNode("COUNTRY").Value);

            }
            else
                return "<ROOT><ERROR>" + strResult + "</ERROR></ROOT>";

            // The order inside Data is resource details, then unavailability list, then holiday
            // and weekend data.
            return "<ROOT><Chart><Data>" + strResourceDetailsXml + strAvailabilityDataXml + strXmlData + "</Data></Chart></ROOT>";
        }

        /// <summary>
        /// Wraps whatever GetProjectStatusList returns in a ProjectStatusList element. A null
        /// result appends nothing, giving an empty element.
        /// </summary>
        private string GetProjectStatusNH(Session session)
        {
            StringBuilder strXml = null;
            string result = null;
            CommonService objCommonService = new CommonService(session);
            objCommonService.GetProjectStatusList(out result);
            strXml = new StringBuilder("<ProjectStatusList>");

            strXml.Append(result);
            strXml.Append("</ProjectStatusList>");
            return strXml.ToString();
        }

        /// <summary>
        /// Same wrapping as the status list but for project years. A null result from
        /// GetProjectFisCalYeaNH yields an empty ProjectYears element.
        /// </summary>
        private string GetProjectFiscalYeadNH(Session session)
        {
            StringBuilder strXml = null;
            string result = null;
            CommonService objCommonService = new CommonService(session);
            objCommonService.GetProjectFisCalYeaNH(out result);
            strXml = new StringBuilder("<ProjectYears>");

            strXml.Append(result);
            strXml.Append("</ProjectYears>");
            return strXml.ToString();
        }

        /// <summary>
        /// Builds the default filter set used when no personalization is stored. The window starts
        /// on the first of the current month and its end date comes from GetEndDate with the
        /// class's TOMONTHS value. The project status list uses the same $AL$ separator as the
        /// category lists.
        /// </summary>
        private string PrepreDefaultPersonalizationFilter()
        {
            DateTime currentDate = DateTime.Now;
            StringBuilder strBufFilter = new StringBuilder(1024);
            strBufFilter.Append("<FILTERLIST>");
            // In a custom DateTime format, "/" is the current culture's date separator, not a
            // literal slash. On 17 May 2024 this gives "2024/05/01" under a culture using "/", but
            // "2024.05.01" under one using ".".
            strBufFilter.Append("<Filter Name='FROMDATE'>" + currentDate.ToString("yyyy/MM/01") + "</Filter>");
            strBufFilter.Append("<Filter Name='TODATE'>" + GetEndDate(currentDate.ToString("yyyy/MM/01"), TOMONTHS, true) + "</Filter>");
            strBufFilter.Append("<Filter Name='TOMONTHS'>" + TOMONTHS + "</Filter>");
            strBufFilter.Append("<Filter Name='PROJECTYEAR'>" + System.DateTime.Now.Year.ToString() + "</Filter>");
            strBufFilter.Append("<Filter Name='CURRENTVIEW'>ResourceView</Filter>");
            strBufFilter.Append("<Filter Name='PROJECTSTATUSLIST'>Draft$AL$New$AL$Active</Filter>");
            strBufFilter.Append("<Filter Name='SEARCHOPTION'>EARLIESTPENDINGREQUEST</Filter>");
            strBufFilter.Append("</FILTERLIST>");
            return strBufFilter.ToString();
        }

        /// <summary>
        /// Returns a tree with one root node (Value 0) and one child per active user from the
        /// GET_ALL_PROJECT_PMAPM procedure. Each child's selected flag reflects the PROJECTPMAPMIDS
        /// personalization filter. Any exception, such as unparsable personalization XML, is
        /// swallowed. The root is still closed and sorted, so the caller gets a tree with no user
        /// nodes rather than an error.
        /// </summary>
        private string GetALLProjectPMAPM(Session session)
        {
            string strResult = null;
            StringBuilder strTreeNodeNew = new StringBuilder(1024);
            string selectedProjectPMAPMIDs = null;
            
            strTreeNodeNew.Append("<TreeNodes><TreeNode NodeData='Project Managers'  Value='0' >");
            try
            {
                XDocument xDocProject = XDocument.Parse(session.PersonalizationXML);
                // The filter is looked up by the Name attribute under the personalization root
                // element.
                XElement xElmFilter = xDocProject.Root.XPathSelectElement("Filter[@Name='PROJECTPMAPMIDS']");
                if (xElmFilter != null)
                {
                    selectedProjectPMAPMIDs = xElmFilter.Value;
                    // Commas are added at both ends so that matching uses ",id,". With "12,45"
                    // stored, user 4 searches ",4," in ",12,45," and is not selected, while 45 is.
                    // A simple substring test would match 4 inside 45.
                    selectedProjectPMAPMIDs = "," + selectedProjectPMAPMIDs + ",";
                }

                StringBuilder sbParam = new StringBuilder(50);
                sbParam.AppendFormat(@"<PARAMETERCOLLECTION>
                                                        <PARAMETER>
                                                            <NAME>USERSTATUS</NAME>
                                                            <TYPE>STRING</TYPE>
                                                            <VALUE>{0}</VALUE>
                                                        </PARAMETER>
                                                     </PARAMETERCOLLECTION>", "ACTIVE");

                // Unlike the search call above, success here is judged by the ref output strResult
                // being non-empty; the method's return string is not checked.
                SearchConfiguration objSearchConfiguration = new SearchConfiguration(session.SessionID, session.UserID,
                    session.Tenant, session.Language);
                string result = objSearchConfiguration.GetDataUsingStoredProcedure("GET_ALL_PROJECT_PMAPM", sbParam.ToString(), ref strResult);
                if (!string.IsNullOrEmpty(strResult))
                {
                    // XmlResolver is set to null so that loading the procedure's output resolves
                    // no external resources.
                    XmlDocument objUsers = new XmlDocument();
                    objUsers.XmlResolver = null;
                    objUsers.LoadXml(strResult);

                    foreach (XPathNavigator user in objUsers.CreateNavigator().Select("USERCOLLECTION/USER"))
                    {
                        // The display name is built from the whole USER element by
                        // ALCommon.FormatUserName and encoded before it goes into the
                        // single-quoted NodeData attribute. The user id is inserted as-is.
                        string strUserName = ALCommon.FormatUserName(user.OuterXml, session.Tenant, session.Language);
                        string strUserId = user.SelectSingleNode("USERID").Value;
                        ALSpecialCharHandling.EncodeSpecialCharacters(ref strUserName);
                        // With no PROJECTPMAPMIDS filter, every user is marked selected. Otherwise
                        // only users whose id appears in the comma-wrapped list are selected.
                        strTreeNodeNew.AppendFormat(@"<TreeNode NodeData='{0}'  Value='{1}' selected='{2}'/>",
                           strUserName, strUserId,
                            string.IsNullOrEmpty(selectedProjectPMAPMIDs) ? "True" : ((selectedProjectPMAPMIDs.IndexOf("," + strUserId + ",")) >= 0 ? "True" : "False"));
                    }
                }
            }
            catch
            {
            }
            strTreeNodeNew.Append("</TreeNode></TreeNodes>");
            string strXMLNew = strTreeNodeNew.ToString();

            // The finished tree is passed to Helper.SortTree keyed on the NodeData attribute, so
            // nodes are ordered by the display text rather than by id.
            strXMLNew = ResourceManagement.Helper.SortTree(strXMLNew, "NodeData");
            return strXMLNew;
        }

        /// <summary>
        /// Builds the project-type tree the same way as the project-manager tree. The types are the
        /// WORKFLOWPROCESS entries from GetProjectTypes, and the selection comes from the
        /// PROJECTTYPEIDS personalization filter. Exceptions are swallowed the same way, leaving
        /// only the root node.
        /// </summary>
        private string GetAllProjectTypes(Session session)
        {
            MktgWorkBenchFacadeClass mktgClass = null;
            string strResult = null;
            StringBuilder strTreeNodeNew = new StringBuilder(1024);
            string selectedProjectTypeIDs = null;

            strTreeNodeNew.Append("<TreeNodes><TreeNode NodeData='Project Types' Value='0' >");
            try
            {
                XDocument xDocProject = XDocument.Parse(session.PersonalizationXML);
                XElement xElmFilter = xDocProject.Root.XPathSelectElement("Filter[@Name='PROJECTTYPEIDS']");
                if (xElmFilter != null)
                {
                    selectedProjectTypeIDs = xElmFilter.Value;
                    selectedProjectTypeIDs = "," + selectedProjectTypeIDs + ",";
                }
                mktgClass = new MktgWorkBenchFacadeClass(session.SessionID, session.UserID,
                    session.Tenant, session.Language);
                // Here an empty return value means success and the data arrives in the out
                // parameter. This is the reverse of the check in GetALLProjectPMAPM.
                string result = mktgClass.GetProjectTypes(out strResult);
                if (string.IsNullOrEmpty(result))
                {
                    XmlDocument objProjectType = new XmlDocument();
                    objProjectType.XmlResolver = null;
                    objProjectType.LoadXml(strResult);
                    // The compiled expression is sorted by PROCESSNAME as text, ascending, in the
                    // current UI culture. The whole tree is sorted again by NodeData after it is
                    // built.
                    XPathExpression xPathExp1 = XPathExpression.Compile("PACKAGEDEFINITION/PACKAGE/PACKAGE_PROCESS/WORKFLOWPROCESS");

                    xPathExp1.AddSort("PROCESSNAME", XmlSortOrder.Ascending, XmlCaseOrder.None,
                        System.Threading.Thread.CurrentThread.CurrentUICulture.ToString(), XmlDataType.Text);

                    XPathNodeIterator processes = objProjectType.CreateNavigator().Select(xPathExp1);
                    foreach (XPathNavigator project in processes)
                    {
                        // The process name is encoded for the attribute. The workflow id is used
                        // both as the node value and as the key for the comma-wrapped selection
                        // check, which works as in the project-manager tree.
                        string proceesname = project.SelectSingleNode("PROCESSNAME").Value;
                        string workflowId = project.SelectSingleNode("WORKFLOWPROCESSID").Value;
                        ALSpecialCharHandling.EncodeSpecialCharacters(ref proceesname);
                        strTreeNodeNew.AppendFormat(@"<TreeNode NodeData='{0}'  Value='{1}' selected='{2}'/>",
                        proceesname, workflowId, string.IsNullOrEmpty(selectedProjectTypeIDs) ? "True" :
                        ((selectedProjectTypeIDs.IndexOf("," + workflowId + ",")) >= 0 ? "True" : "False"));
                    }
                }
            }
            catch
            {
            }
            strTreeNodeNew.Append("</TreeNode></TreeNodes>");

            string strXMLNew = strTreeNodeNew.ToString();
            strXMLNew = ResourceManagement.Helper.SortTree(strXMLNew, "NodeData");
            return strXMLNew;
        }
        
        /// <summary>
        /// Overload for callers that need only the first request start date. The total count is
        /// received into a local and discarded.
        /// </summary>
        private string GetRequestsCountForResourceCategory(string ProjectIDs, string resCatIDList, string startDateStr, string endDateStr, bool IsReadOnlyView, out string FirstRequestStartDate)
        {
            int TotalRequestCount=0;
            return GetRequestsCountForResourceCategory(ProjectIDs, resCatIDList, startDateStr, endDateStr, IsReadOnlyView, out FirstRequestStartDate,out TotalRequestCount);                      
        }

        /// <summary>
        /// Overload for callers that need only the total count. The first request start date is
        /// received into a local and discarded.
        /// </summary>
        private string GetRequestsCountForResourceCategory(string ProjectIDs, string resCatIDList, string startDateStr, string endDateStr, bool IsReadOnlyView, out int TotalRequestCount)
        {
            string FirstRequestStartDate=null;
            return GetRequestsCountForResourceCategory(ProjectIDs, resCatIDList, startDateStr, endDateStr, IsReadOnlyView, out FirstRequestStartDate, out TotalRequestCount);
        }
    }
}
