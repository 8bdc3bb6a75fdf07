/*
 * Builds XML requests for the ALSearchWS search service and forwards them. PrepareSearchInputXml
 * reads a search configuration, made of a SearchTarget element plus SearchFields column lists, and
 * writes an INPUTXML document. That document holds session attributes and one SEARCH element with
 * target, sort, size, file and facet options. It also holds a FILTERLIST filled by
 * PrepareSearchFilter and PrepareDateFilterNode, and a FIELDCOLLECTION filled by
 * PrepareFieldCollectionColumns. The other public methods wrap single service calls, each
 * resolving the service URL from the base facade on every call. UpdateUserDataXML also writes user
 * and tenant XML files to disk through SaveXML.
 */
using System;
using System.Security;
using System.Text;
using System.Xml;
#region Web Services Namespaces
using Welbeza.WebServices.ALSearchWS;
#endregion

namespace Welbeza.Solutions.Facade.CommonFacade
{
    public class SearchConfiguration : BaseFacade
    {
        /// <summary>
        /// Holds the message of the last exception caught in PrepareDateFilterNode, or null after a
        /// call that succeeded; each call resets it.
        /// </summary>
        public string ErrorXML;

        public SearchConfiguration(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage) { }

        /// <summary>
        /// oSearchInputDoc must be empty, because the INPUTXML root is appended directly and a
        /// document accepts only one root element. iConfigurationNode must contain a SearchTarget
        /// child, which is cast to XmlElement and read without a null check. The return value is 0
        /// on every path that finishes; failures surface as exceptions.
        /// </summary>
        public int PrepareSearchInputXml(XmlNode iConfigurationNode, XmlNode iSelectedFiltersNode, XmlDocument oSearchInputDoc)
        {
           // Receives the SearchTarget's IsCasesensitive attribute below and is copied into every
           // FILTER built by PrepareSearchFilter. An absent attribute yields an empty string,
           // since GetAttribute returns empty rather than null.
           string noChange = "False";

            XmlNode mplCustomNode = null;
            XmlNode node = null;

            XmlElement oInput = oSearchInputDoc.CreateElement("INPUTXML");
            oSearchInputDoc.AppendChild(oInput);


            // Session values come from the base facade and are stored as attributes, so the XML
            // writer escapes them when the document is serialized.
            XmlElement oSession = oSearchInputDoc.CreateElement("SESSIONINFO");
            oSession.SetAttribute("UserID", UserID);
            oSession.SetAttribute("TenantName", TenantName);
            oSession.SetAttribute("Language", CurrentLanguage);
            oSession.SetAttribute("SessionID", SessionID);
            oInput.AppendChild(oSession);

            XmlElement oSearchCollection = oSearchInputDoc.CreateElement("SEARCHCOLLECTION");
            oInput.AppendChild(oSearchCollection);



            XmlNode oSearchTarget = iConfigurationNode.SelectSingleNode("SearchTarget");

            XmlElement oSearch = oSearchInputDoc.CreateElement("SEARCH");
            oSearchCollection.AppendChild(oSearch);

            XmlElement TargetObject = oSearchInputDoc.CreateElement("TARGETOBJECT");
            // GetAttribute returns an empty string for a missing attribute, so TARGETOBJECT and
            // TARGETOBJECTTYPE are always emitted, possibly empty. The optional elements below are
            // added only when their attribute exists and is non-empty.
            TargetObject.InnerText = ((XmlElement)oSearchTarget).GetAttribute("ObjectName");
            oSearch.AppendChild(TargetObject);


            XmlElement TargetObjectType = oSearchInputDoc.CreateElement("TARGETOBJECTTYPE");
            TargetObjectType.InnerText = ((XmlElement)oSearchTarget).GetAttribute("ObjectType");
            oSearch.AppendChild(TargetObjectType);



            XmlNode oAttribute = oSearchTarget.Attributes.GetNamedItem("SortColumn");
            mplCustomNode = oAttribute;

            if (oAttribute != null && !string.IsNullOrEmpty(mplCustomNode.InnerText))
            {
                XmlElement SortColumn = oSearchInputDoc.CreateElement("SORTCOLUMN");
                SortColumn.InnerText = mplCustomNode.InnerText;
                oSearch.AppendChild(SortColumn);
            }

            oAttribute = oSearchTarget.Attributes.GetNamedItem("SortOrder");
            mplCustomNode = oAttribute;

            if (oAttribute != null && !string.IsNullOrEmpty(mplCustomNode.InnerText))
            {
                XmlElement SortOrder = oSearchInputDoc.CreateElement("SORTORDER");
                SortOrder.InnerText = mplCustomNode.InnerText;
                oSearch.AppendChild(SortOrder);
            }

            // ISCASESENSITIVE is emitted unconditionally, unlike the sort options above, and the
            // same value is kept in noChange for the filters.
            XmlElement IsCasesensitive = oSearchInputDoc.CreateElement("ISCASESENSITIVE");
            IsCasesensitive.InnerText = ((XmlElement)oSearchTarget).GetAttribute("IsCasesensitive");
           
            noChange = ((XmlElement)oSearchTarget).GetAttribute("IsCasesensitive");

            oSearch.AppendChild(IsCasesensitive);




            XmlNode oAttributeMaxSearchResult = oSearchTarget.Attributes.GetNamedItem("MaxSearchResult");
            node = oAttributeMaxSearchResult;

            if (oAttributeMaxSearchResult != null && !string.IsNullOrEmpty(node.InnerText))
            {
                XmlElement MaxResultSize = oSearchInputDoc.CreateElement("MAXRESULTSIZE");
                MaxResultSize.InnerText = node.InnerText;
                oSearch.AppendChild(MaxResultSize);
            }

            // SEARCHSTRING must exist before the filters are processed. A filter marked as a
            // simple search field writes its value into this element through a document-wide
            // //SEARCHSTRING lookup, and that lookup finds nothing when this attribute is absent
            // or empty.
            XmlNode oSearchString = oSearchTarget.Attributes.GetNamedItem("SearchString");
            mplCustomNode = oSearchString;

            if (oSearchString != null && !string.IsNullOrEmpty(mplCustomNode.InnerText))
            {
                XmlElement SearchString = oSearchInputDoc.CreateElement("SEARCHSTRING");
                SearchString.InnerText = mplCustomNode.InnerText;
                oSearch.AppendChild(SearchString);
            }

            XmlNode oSearchInFiles = oSearchTarget.Attributes.GetNamedItem("SearchInFiles");
            mplCustomNode = oSearchInFiles;

            if (oSearchInFiles != null && !string.IsNullOrEmpty(mplCustomNode.InnerText))
            {
                XmlElement SearchInFiles = oSearchInputDoc.CreateElement("SEARCHINFILES");
                SearchInFiles.InnerText = mplCustomNode.InnerText;
                oSearch.AppendChild(SearchInFiles);
                // SearchPaths is read only when SearchInFiles is present and non-empty.
                XmlNode oPath = oSearchTarget.Attributes.GetNamedItem("SearchPaths");
               

                

                mplCustomNode = oPath;

                if (oPath != null && !string.IsNullOrEmpty(mplCustomNode.InnerText))
                {

                    string paths = mplCustomNode.InnerText;
                    // The list is split on commas without trimming, and each piece gets its own
                    // SEARCHPATHS wrapper holding one SEARCHPATH/PATH. So "a,b" yields two
                    // SEARCHPATHS elements with PATH texts "a" and "b". "a, b" keeps the leading
                    // space in " b", and "a,,b" yields an empty PATH in between.
                    string[] arrayPaths = paths.Split(',');

                    foreach (string path in arrayPaths)
                    {
                        XmlElement SearchPaths = oSearchInputDoc.CreateElement("SEARCHPATHS");
                        XmlElement SearchPath = oSearchInputDoc.CreateElement("SEARCHPATH");
                        XmlElement PathElem = oSearchInputDoc.CreateElement("PATH");
                        PathElem.InnerText = path;
                        SearchPath.AppendChild(PathElem);
                        SearchPaths.AppendChild(SearchPath);
                        oSearch.AppendChild(SearchPaths);
                    }

                }

                
            }
                         


            XmlNode oSearchSearchAllFacets = oSearchTarget.Attributes.GetNamedItem("SearchAllFacets");
            mplCustomNode = oSearchSearchAllFacets;

            if (oSearchSearchAllFacets != null && !string.IsNullOrEmpty(mplCustomNode.InnerText))
            {
                XmlElement SearchAllFacets = oSearchInputDoc.CreateElement("SEARCHALLFACETS");
                SearchAllFacets.InnerText = mplCustomNode.InnerText;
                oSearch.AppendChild(SearchAllFacets);
            }

            XmlNode oSearchGetAllFacets = oSearchTarget.Attributes.GetNamedItem("GetAllFacets");
            mplCustomNode = oSearchGetAllFacets;

            if (oSearchGetAllFacets != null && !string.IsNullOrEmpty(mplCustomNode.InnerText))
            {
                XmlElement GetAllFacets = oSearchInputDoc.CreateElement("GETALLFACETS");
                GetAllFacets.InnerText = mplCustomNode.InnerText;
                oSearch.AppendChild(GetAllFacets);
            }



            // FILTERMODE is always added, and the ApplyFilters configuration attribute is copied,
            // possibly empty, into its ApplyFilter attribute.
            XmlElement ApplyFilterMode = oSearchInputDoc.CreateElement("FILTERMODE");
            ApplyFilterMode.SetAttribute("ApplyFilter", ((XmlElement)oSearchTarget).GetAttribute("ApplyFilters"));
            oSearch.AppendChild(ApplyFilterMode);



            XmlNode oSearchAuthorizationRequired = oSearchTarget.Attributes.GetNamedItem("AuthorizationRequired");
            mplCustomNode = oSearchAuthorizationRequired;

            if (oSearchAuthorizationRequired != null && !string.IsNullOrEmpty(mplCustomNode.InnerText))
            {
                XmlElement AuthorizationRequired = oSearchInputDoc.CreateElement("AUTHORIZATIONREQUIRED");
                AuthorizationRequired.InnerText = mplCustomNode.InnerText;
                oSearch.AppendChild(AuthorizationRequired);

            }

            // FILTERLIST is appended before it is filled, so filters added to it later appear
            // inside SEARCH. It is written even when no filter produces a FILTER entry.
            XmlElement oSearchFilterList = oSearchInputDoc.CreateElement("FILTERLIST");
            oSearch.AppendChild(oSearchFilterList);

            // With no selection, or a selection whose inner XML is empty, the configured default
            // filters are used. These are first those under SearchFilters/TargetObject, sharing
            // that element's NavigationPath, and then each RelatedFilter group with its own
            // NavigationPath. Otherwise only the selected filters are used, and each supplies its
            // own NavigationPath.
            if (iSelectedFiltersNode == null || iSelectedFiltersNode.InnerXml=="")
            {
                // A SearchFilters/TargetObject element is required on this path; it is cast and
                // read without a null check.
                XmlNode oSearchFilters = oSearchTarget.SelectSingleNode("SearchFilters/TargetObject");
                string navigationPath = ((XmlElement)oSearchFilters).GetAttribute("NavigationPath");

                foreach (XmlNode FilterNode in oSearchFilters.SelectNodes("Filter"))
                {
                    XmlNode FilterValueNode = FilterNode.SelectSingleNode("FilterValueList");
                    PrepareSearchFilter(oSearchInputDoc, oSearchFilterList, FilterNode, FilterValueNode, navigationPath, noChange);
                }

                XmlNodeList oSearchRelatedFilters = oSearchTarget.SelectNodes("SearchFilters/RelatedFilter");
                foreach (XmlNode oSearchRelatedFilter in oSearchRelatedFilters)
                {
                    navigationPath = ((XmlElement)oSearchRelatedFilter).GetAttribute("NavigationPath");

                    foreach (XmlNode FilterNode in oSearchRelatedFilter.SelectNodes("Filter"))
                    {
                        XmlNode FilterValueNode = FilterNode.SelectSingleNode("FilterValueList");
                        PrepareSearchFilter(oSearchInputDoc, oSearchFilterList, FilterNode, FilterValueNode, navigationPath, noChange);
                    }
                }
            }
			else
            {

           foreach (XmlNode FilterNode in iSelectedFiltersNode.SelectNodes("Filter"))
                    {
                        // A selected Filter must carry a FilterValueList child, since
                        // PrepareSearchFilter iterates it without checking for null.
                        XmlNode FilterValueNode = FilterNode.SelectSingleNode("FilterValueList");
                        String navpath= ((XmlElement)FilterNode).GetAttribute("NavigationPath");
                        PrepareSearchFilter(oSearchInputDoc, oSearchFilterList, FilterNode, FilterValueNode, navpath, noChange);
                    }

            }
			


            // Appending a node that is already a child moves it to the end. Nothing has been added
            // to SEARCH since FILTERLIST was appended, so its position does not change.
            oSearch.AppendChild(oSearchFilterList);

            XmlElement oResultFieldCollection = oSearchInputDoc.CreateElement("FIELDCOLLECTION");
            oSearch.AppendChild(oResultFieldCollection);

            // Result columns come from the configuration node, not from SearchTarget.
            // TARGETENTITYFIELDS is passed empty navigation-path and apply-filter values, so it
            // gets neither attribute.
            XmlNodeList oSearchResultFields = iConfigurationNode.SelectNodes("SearchFields/TargetObject/Column");
            if (oSearchResultFields != null)
            {
                PrepareFieldCollectionColumns(oSearchInputDoc, oResultFieldCollection, oSearchResultFields, "TARGETENTITYFIELDS", "", "");
            }

            // Each RelatedEntity becomes its own RELATEDENTITYFIELDS element carrying that
            // entity's NavigationPath and ApplyFilter settings. RelatedFacet entries below follow
            // the same pattern as RELATEDFACETFIELDS.
            XmlNodeList oSearchResultRelatedEntityFields = iConfigurationNode.SelectNodes("SearchFields/RelatedEntities/RelatedEntity");
            if (oSearchResultRelatedEntityFields != null)
            {
                foreach (XmlNode oSearchResultRelatedEntityField in oSearchResultRelatedEntityFields)
                {
                    PrepareFieldCollectionColumns(oSearchInputDoc, oResultFieldCollection, oSearchResultRelatedEntityField.SelectNodes("Column"), "RELATEDENTITYFIELDS", ((XmlElement)oSearchResultRelatedEntityField).GetAttribute("NavigationPath"),((XmlElement)oSearchResultRelatedEntityField).GetAttribute("ApplyFilter"));
                }
            }

            XmlNodeList oSearchResultRelatedFacetFields = iConfigurationNode.SelectNodes("SearchFields/RelatedFacets/RelatedFacet");
            if (oSearchResultRelatedFacetFields != null)
            {
                foreach (XmlNode oSearchResultRelatedFacetField in oSearchResultRelatedFacetFields)
                {
                    PrepareFieldCollectionColumns(oSearchInputDoc, oResultFieldCollection, oSearchResultRelatedFacetField.SelectNodes("Column"), "RELATEDFACETFIELDS", ((XmlElement)oSearchResultRelatedFacetField).GetAttribute("NavigationPath"),((XmlElement)oSearchResultRelatedFacetField).GetAttribute("ApplyFilter"));
                }
            }
            return 0;
            

        }



        /// <summary>
        /// Turns each FilterValue under iSelectedValueNodeList into a FILTER element appended to
        /// oFilterListNode. For a simple search field, the value instead becomes the text of the
        /// existing SEARCHSTRING element. Each FILTER holds FIELDNAME, OPERATOR, FIELDVALUE,
        /// ISCASESENSITIVE and NAVIGATIONPATH in that order. iSelectedValueNodeList must not be
        /// null.
        /// </summary>
        private void PrepareSearchFilter(XmlDocument ParentDocumnet, XmlNode oFilterListNode, XmlNode iSearchFilterNode, XmlNode iSelectedValueNodeList, string sNavigationPath, string sIsCaseSensitive)
        {

            string strFilterValue;
            bool bIsSimpleSearch = false;
            // The IsSimpleSearchField flag is compared case-insensitively, so "yes", "Yes" and
            // "YES" all select the simple-search path.
            if (((XmlElement)iSearchFilterNode).GetAttribute("IsSimpleSearchField").ToUpper() == "YES")
            {
                bIsSimpleSearch = true;
            }
            foreach (XmlNode oSelectedValue in iSelectedValueNodeList.SelectNodes("FilterValue"))
            {
                // InnerText joins the text of all descendants, so a FilterValue made only of child
                // elements is skipped only if none of them holds text.
                if (((XmlElement)oSelectedValue).InnerText == "")
                    continue;

                if (bIsSimpleSearch)
                {

                    // Every non-empty value overwrites SEARCHSTRING, so with several values only
                    // the last one remains, and no FILTER is added for this field.
                    XmlNode oSearchString = ParentDocumnet.SelectSingleNode("//SEARCHSTRING");
                    oSearchString.InnerText = oSelectedValue.InnerText;

                }
                else
                {
                    XmlElement oFilterElem = ParentDocumnet.CreateElement("FILTER");
                    string strFieldName = ((XmlElement)iSearchFilterNode).GetAttribute("Name");
                    string strOperator = ((XmlElement)iSearchFilterNode).GetAttribute("Operator");
                    string strUIType = ((XmlElement)iSearchFilterNode).GetAttribute("UIType");
                    XmlElement oFileNameNode = ParentDocumnet.CreateElement("FIELDNAME");
                    oFileNameNode.InnerText = strFieldName;
                    oFilterElem.AppendChild(oFileNameNode);
                    XmlElement oOperatorNode = ParentDocumnet.CreateElement("OPERATOR");
                    oOperatorNode.InnerText = strOperator;
                    oFilterElem.AppendChild(oOperatorNode);
                    XmlElement oValueNode = ParentDocumnet.CreateElement("FIELDVALUE");

                    // Operators are matched case-sensitively, unlike UIType, which is upper-cased
                    // before matching. An operator outside the listed names takes the default
                    // branch and uses the FilterValue's whole text.
                    switch (strOperator)
                    {
                        case "INRANGE":
                            {
                                // INRANGE copies each child of the FilterValue in document order,
                                // with an Order attribute counting from 1. For a non-date field,
                                // <FilterValue><From>5</From><To>10</To></FilterValue> yields
                                // <VALUE Order="1">5</VALUE><VALUE Order="2">10</VALUE>. For a
                                // DATE field, STARTDATE and ENDDATE children become VALUE
                                // elements, any other child keeps its upper-cased name, and the
                                // date parts are copied by PrepareDateFilterNode.
                                int i = 1;
                                foreach (XmlNode oValueChildNode in oSelectedValue.ChildNodes)
                                {
                                    string temp = oValueChildNode.Name.ToUpper();
                                    switch (strUIType.ToUpper())
                                    {
                                        case "DATE":
                                            {

                                                if (temp == "STARTDATE" || temp == "ENDDATE")
                                                {
                                                    temp = "VALUE";
                                                }
                                                XmlElement oFilterValueNode = ParentDocumnet.CreateElement(temp);
                                                oFilterValueNode.SetAttribute("Order", i.ToString());
                                                i++;
                                                PrepareDateFilterNode(oValueChildNode, ParentDocumnet, ref oFilterValueNode);
                                                oValueNode.AppendChild(oFilterValueNode);

                                            }
                                            break;
                                        default:
                                            {
                                                temp = "VALUE";
                                                XmlElement oFilterValueNode = ParentDocumnet.CreateElement(temp);
                                                oFilterValueNode.SetAttribute("Order", i.ToString());
                                                i++;
                                                strFilterValue = ((XmlElement)oValueChildNode).InnerText;
                                                oFilterValueNode.InnerText = strFilterValue;
                                                oValueNode.AppendChild(oFilterValueNode);
                                            }
                                            break;
                                    }

                                }

                            }
                            break;
                        case "LESSTHANEQUALTO":
                        case "GREATERTHANEQUALTO":
                        case "NOTEQUALTO":
                        case "LESSTHAN":
                        case "GREATERTHAN":
                        case "EQUALTO":
                        case "LIKE":
                            {
                                switch (strUIType.ToUpper())
                                {
                                    case "DATE":
                                        {
                                            // For comparison operators on a DATE field, the value
                                            // is read from the FilterValue's Date child, and its
                                            // parts are copied into one VALUE element inside
                                            // FIELDVALUE. A failure while copying is recorded only
                                            // in ErrorXML.
                                            XmlNode oDateNode = oSelectedValue.SelectSingleNode("Date");
                                            XmlElement oFilterValueNode = ParentDocumnet.CreateElement("VALUE");
                                            PrepareDateFilterNode(oDateNode, ParentDocumnet, ref oFilterValueNode);
                                            oValueNode.AppendChild(oFilterValueNode);

                                        }
                                        break;
                                    case "LISTBOX":
                                    case "NAMEDHIERARCHY":
                                        {
                                            // List and hierarchy fields take the text of the Value
                                            // child. An empty Value ends the whole method, not
                                            // just this value, so this filter gets no FILTER
                                            // element and any later FilterValue entries of the
                                            // same filter are not processed.
                                            XmlNode oValNode = oSelectedValue.SelectSingleNode("Value");
                                            if (oValNode.InnerText == "")
                                            {
                                                return;
                                            }
                                            oValueNode.InnerText = oValNode.InnerText;
                                        }
                                        break;
                                    default:

                                        strFilterValue = ((XmlElement)oSelectedValue).InnerText;
                                        oValueNode.InnerText = strFilterValue;
                                        break;
                                }

                            }
                            break;
                        default:
                            strFilterValue = ((XmlElement)oSelectedValue).InnerText;
                            oValueNode.InnerText = strFilterValue;
                            break;
                    }
                    oFilterElem.AppendChild(oValueNode);
                    // Every FILTER carries the search-level case-sensitivity setting passed in,
                    // not a per-filter one.
                    XmlElement oIsCaseSensitive = ParentDocumnet.CreateElement("ISCASESENSITIVE");
                    oIsCaseSensitive.InnerText = sIsCaseSensitive;
                    oFilterElem.AppendChild(oIsCaseSensitive);

                    XmlElement oNavigationPath = ParentDocumnet.CreateElement("NAVIGATIONPATH");
                    oNavigationPath.InnerText = sNavigationPath;
                    oFilterElem.AppendChild(oNavigationPath);
                    oFilterListNode.AppendChild(oFilterElem);
                }
            }
        }



        /// <summary>
        /// Adds one element named CollectionEntityName to oFieldCollection, holding a FIELD element
        /// per column whose text is the column's Name. The element is appended even when
        /// iColumnsList is empty. NavigationPath is set only for a non-empty path. ApplyFilter is
        /// written as "Yes" when sApplyFilters is yes in any letter case, and any other value,
        /// including empty, adds nothing. sApplyFilters must not be null.
        /// </summary>
        private void PrepareFieldCollectionColumns(XmlDocument ParentDocumnet, XmlNode oFieldCollection, XmlNodeList iColumnsList, string CollectionEntityName, string sNavigationPath, string sApplyFilters)
        {
            string Name = null;
            XmlElement oEntityFields = ParentDocumnet.CreateElement(CollectionEntityName);
            if (sNavigationPath != "")
            {
                oEntityFields.SetAttribute("NavigationPath", sNavigationPath);
            }
            if (sApplyFilters.ToUpper() == "YES")
            {
                oEntityFields.SetAttribute("ApplyFilter", "Yes");
            }
            foreach (XmlNode oField in iColumnsList)
            {
                Name = null;
                XmlElement oFilterElem = ParentDocumnet.CreateElement("FIELD");
                string sFieldName = ((XmlElement)oField).GetAttribute("Name");
                oFilterElem.InnerText = sFieldName;
                oEntityFields.AppendChild(oFilterElem);
                // FileRequired is copied onto the FIELD only when the column has it with a
                // non-empty value.
                Name = ((XmlElement)oField).GetAttribute("FileRequired");
                if (!string.IsNullOrEmpty(Name))
                {
                    oFilterElem.SetAttribute("FileRequired", Name);
                }
            }
            oFieldCollection.AppendChild(oEntityFields);
        }

        /// <summary>
        /// Sends an already prepared search request to ALSearchWS, with the search output written
        /// into SearchResultXML and the service's string returned. No timeout is set here, so the
        /// proxy keeps its default. Exceptions propagate, and a missing URL returns the plain
        /// message without a call.
        /// </summary>
        public string DoSearch(string SearchInputXml, ref string SearchResultXML)
        {
            string WebServiceUrl = GetWebServiceURL("ALSearchWS");
            string Error = "";
            if (!string.IsNullOrEmpty(WebServiceUrl))
            {
                Search oSearch = new Search();
                oSearch.Url = WebServiceUrl;
                Error = oSearch.DoSearch(SearchInputXml, ref SearchResultXML);
            }
            else
            {
                return "Search Webservice not found";
            }
            return Error;

        }
        /// <summary>
        /// Unlike DoSearch, this sets the proxy's Timeout from GetWebServiceTimeout before the
        /// call. Exceptions from the lookup or the call are rethrown to the caller.
        /// </summary>
        public string GetHierarchialData(string InputXML, ref string OutputSearchResult)
        {
            Search oSearch = null;
            string WebServiceUrl = null;
            string Error = null;
            try
            {
                WebServiceUrl = GetWebServiceURL("ALSearchWS");
                if (!string.IsNullOrEmpty(WebServiceUrl))
                {
                    oSearch = new Search();
                    oSearch.Url = WebServiceUrl;
                    oSearch.Timeout = GetWebServiceTimeout();
                    Error = oSearch.GetHierarchialData(InputXML, ref OutputSearchResult);
                }
                else
                {
                    return "Search Webservice not found";
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }

            return Error;
        }
        /// <summary>
        /// Fetches one user record by ID and saves it as "&lt;user ID&gt;.xml" in the user's data
        /// folder. It also copies the tenant's PASSWORDPOLICIES to
        /// "&lt;tenant&gt;_PasswordPolicies.xml". Returns null on success. On any exception it
        /// returns the service call's error text, or the exception message when that is empty.
        /// </summary>
        public string UpdateUserDataXML(string str_UserID)
        {
            string WebServiceUrl = GetWebServiceURL("ALSearchWS");
            StringBuilder oSearchInputXml = null;

            oSearchInputXml = new StringBuilder();

            string SearchOutXML = null;
             string Error = null;

            Welbeza.WebServices.ALSearchWS.Search oSearch = new Welbeza.WebServices.ALSearchWS.Search();
            string UserFolderPath = null;

            XmlDocument doc = new XmlDocument();
             XmlNode oUserCollection =null;
             XmlDocument TenantConfig = null;
             XmlNode oPasswordPolicies = null;
             StringBuilder NodeData = null;

            try
            {
                oSearch.Url = WebServiceUrl;
                // Every interpolated value passes through SecurityElement.Escape, so characters
                // such as <, & or quotes in the session values or the user ID cannot break the
                // request XML. MAXRESULTSIZE 1 with an EQUALTO filter on USERID asks for at most
                // one user.
                oSearchInputXml.AppendFormat(@"<SEARCH>
	        <TARGETOBJECT>USER</TARGETOBJECT>
	        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	        <MAXRESULTSIZE>1</MAXRESULTSIZE>
	        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'/>
	        <TARGETENTITY>
                <FILTERLIST>
                    <FILTER>
				        <FILTERID>1</FILTERID>
				            <EXPRESSION>USERID</EXPRESSION>
				            <OPERATOR>EQUALTO</OPERATOR>
				            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			            </FILTER>
                    </FILTERLIST>
	            </TARGETENTITY>
            </SEARCH>", SecurityElement.Escape(CurrentLanguage), SecurityElement.Escape(TenantName), SecurityElement.Escape(UserID), SecurityElement.Escape(SessionID), SecurityElement.Escape(str_UserID));

                // The returned error is kept in Error so that, if any later step throws, the catch
                // block reports the service's message in preference to the exception's.
                Error = oSearch.GetHierarchialData(oSearchInputXml.ToString(), ref SearchOutXML);

                // The folder is created before the response is parsed, so it can exist even when
                // the user lookup later fails.
                UserFolderPath = ALSolutionCommon.GetDataFolderPath(TenantName, str_UserID);

                if (!System.IO.Directory.Exists(UserFolderPath))
                {
                    System.IO.Directory.CreateDirectory(UserFolderPath);
                }
                // A null or malformed response makes LoadXml throw. A response without
                // USERCOLLECTION/USER leaves oUserCollection null, and the next line throws. Both
                // cases end in the catch block.
                doc.LoadXml(SearchOutXML);
                oUserCollection = doc.SelectSingleNode("USERCOLLECTION/USER");

                SaveXML(oUserCollection.OuterXml.ToString(), UserFolderPath,str_UserID+".xml");


                NodeData = new StringBuilder();
                // The StringBuilder only carries the tenant configuration path from
                // GetTenantXMLPath, which XmlDocument.Load then reads as a file path or URI.
                NodeData.AppendFormat("{0}",Welbeza.ALCommon.GetTenantXMLPath(TenantName));
                TenantConfig = new XmlDocument();
                TenantConfig.Load(NodeData.ToString());
                // A tenant file without CONFIGURATION/PASSWORDPOLICIES makes the next line throw,
                // so the method returns an error even though the user file has already been
                // written.
                oPasswordPolicies = TenantConfig.SelectSingleNode("CONFIGURATION/PASSWORDPOLICIES");

                SaveXML(oPasswordPolicies.OuterXml.ToString(), UserFolderPath, TenantName + "_PasswordPolicies.xml");


                return null;
            }
            catch (Exception exc)
            {
                return string.IsNullOrEmpty(Error) ? exc.Message : Error;
            }
        }
        
        /// <summary>
        /// Parses UserXML and writes it to FolderPath followed directly by FileName, with no
        /// separator added, so FolderPath must end with a directory separator: "data\" and "7.xml"
        /// give "data\7.xml". Any parse or write failure returns false instead of throwing, and
        /// true means the file was saved. An existing file with the same name is overwritten.
        /// </summary>
        public bool SaveXML(string UserXML,string FolderPath, string FileName)
        {
            XmlDocument Doc = new XmlDocument();
            try
            {
                Doc.LoadXml(UserXML);
                FolderPath += FileName;

                Doc.Save(FolderPath);

                return true;
            }
            catch
            {
                return false;
            }
        }



        /// <summary>
        /// Copies DAY, MONTH and YEAR from iDateNode into oFilterValueNode as new elements of
        /// ParentDocumnet. HOUR, MINUTE and SECOND are copied only when all three exist, so a Date
        /// with HOUR and MINUTE but no SECOND gets no time parts at all. Child names are matched
        /// exactly in upper case. Returns null on success. On an exception it stores the message in
        /// ErrorXML and returns it, and any parts appended before the failure stay in
        /// oFilterValueNode.
        /// </summary>
        public string PrepareDateFilterNode(XmlNode iDateNode, XmlDocument ParentDocumnet, ref XmlElement oFilterValueNode)
        {
            ErrorXML = null;
            XmlNode oDayNode = null;
            XmlNode oMonthNode = null;
            XmlNode oYearNode = null;
            XmlNode oHourNode = null;
            XmlNode oMinuteNode = null;
            XmlNode oSecondNode = null;

            try
            {

                // A null iDateNode, or a missing DAY, MONTH or YEAR child, throws a
                // NullReferenceException here or below. The exception is caught and turned into
                // the returned message.
                oDayNode = iDateNode.SelectSingleNode("DAY");
                oMonthNode = iDateNode.SelectSingleNode("MONTH");
                oYearNode = iDateNode.SelectSingleNode("YEAR");
                oHourNode = iDateNode.SelectSingleNode("HOUR");
                oMinuteNode = iDateNode.SelectSingleNode("MINUTE");
                oSecondNode = iDateNode.SelectSingleNode("SECOND");


                XmlElement oDayNodeNew = ParentDocumnet.CreateElement("DAY");
                oDayNodeNew.InnerText = oDayNode.InnerText;
                oFilterValueNode.AppendChild(oDayNodeNew);

                XmlElement oMonthNodeNew = ParentDocumnet.CreateElement("MONTH");
                oMonthNodeNew.InnerText = oMonthNode.InnerText;
                oFilterValueNode.AppendChild(oMonthNodeNew);

                XmlElement oYearNodeNew = ParentDocumnet.CreateElement("YEAR");
                oYearNodeNew.InnerText = oYearNode.InnerText;
                oFilterValueNode.AppendChild(oYearNodeNew);


                if (oHourNode != null && oMinuteNode != null && oSecondNode != null)
                {

                    XmlElement oHourNodeNew = ParentDocumnet.CreateElement("HOUR");
                    oHourNodeNew.InnerText = oHourNode.InnerText;
                    oFilterValueNode.AppendChild(oHourNodeNew);

                    XmlElement oMinuteNodeNew = ParentDocumnet.CreateElement("MINUTE");
                    oMinuteNodeNew.InnerText = oMinuteNode.InnerText;
                    oFilterValueNode.AppendChild(oMinuteNodeNew);

                    XmlElement oSecondNodeNew = ParentDocumnet.CreateElement("SECOND");
                    oSecondNodeNew.InnerText = oSecondNode.InnerText;
                    oFilterValueNode.AppendChild(oSecondNodeNew);
                }


            }
            catch (Exception exc)
            {
                ErrorXML = exc.Message;
            }
            return ErrorXML;
        }




        /// <summary>
        /// Follows the same call pattern as DoSearch. The missing-URL message is wrapped by
        /// ALSolutionCommon.PrepareErrorXML, so callers of this method receive it in error-XML form
        /// rather than as plain text.
        /// </summary>
        public string GetHierarchialDataEx(string InputXML, ref string OutputSearchResult)
        {
            string WebServiceUrl = GetWebServiceURL("ALSearchWS");
            string Error = "";
            if (!string.IsNullOrEmpty(WebServiceUrl))
            {
                Search oSearch = new Search();
                oSearch.Url = WebServiceUrl;
                Error = oSearch.GetHierarchialDataEx(InputXML, ref OutputSearchResult);
            }
            else
            {
                return ALSolutionCommon.PrepareErrorXML("Search Webservice not found");
            }
            return Error;
        }


        /// <summary>
        /// Wraps ParameterCollectionXML with a SESSIONINFO element inside an INPUTXML root and
        /// passes it with the procedure name to the service. Session values are escaped with
        /// SecurityElement.Escape, but ParameterCollectionXML is inserted as raw markup, so it must
        /// already be a well-formed XML fragment or empty. The result is written to
        /// ObjectCollectionXML. The returned string comes from the service, or is the plain
        /// missing-URL message.
        /// </summary>
        public string GetDataUsingStoredProcedure(string StoredProcedureName ,string ParameterCollectionXML, ref string ObjectCollectionXML)
        {
            string WebServiceUrl = GetWebServiceURL("ALSearchWS");
            string Error = null;
            StringBuilder sbSearchInputXml = null;

            if (!string.IsNullOrEmpty(WebServiceUrl))
            {
                Search oSearch = new Search();
                oSearch.Url = WebServiceUrl;

                // The capacity of 50 is only a starting size; the StringBuilder grows as the
                // formatted request needs.
                sbSearchInputXml = new StringBuilder(50);
                sbSearchInputXml.AppendFormat(@"<INPUTXML>
                                            {4}
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>
                                         </INPUTXML>", SecurityElement.Escape(CurrentLanguage), SecurityElement.Escape(TenantName), SecurityElement.Escape(UserID), SecurityElement.Escape(SessionID),ParameterCollectionXML);


                Error = oSearch.GetDataUsingStoredProcedure(StoredProcedureName, sbSearchInputXml.ToString(), ref ObjectCollectionXML);
            }
            else
            {
                return "Search Webservice not found";
            }
            return Error;
        }

    }
}
