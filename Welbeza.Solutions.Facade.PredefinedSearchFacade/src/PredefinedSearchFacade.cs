/*
 * Builds and reshapes the XML behind a configuration-driven search screen.
 * PreparePredefinedInputXml and PreparePredefineFilter turn search configuration into a
 * PredefinedSearch document of filter controls. PrepareSearchFilterXML merges a document of that
 * shape with the user's entries into a FILTERLIST string. PrepareSearchInputXml, helped by
 * PrepareSearchFilter and PrepareFieldCollectionColumns, turns configuration and selected filters
 * into a SEARCHCOLLECTION request. PrepareListXml converts search results into a List document:
 * the header is built first, then one or more rows per result record through PrepareListRow, which
 * uses IsObjectElementPresent, GetColumnNode, PrepareURL and GetParamValueForJavaScript, and
 * finally SetProperOrderAttribute numbers the rows. The private fields are shared state read by
 * the row and URL helpers, and the session, user, tenant and language from the base class are
 * written into generated URLs and passed to every facade created here.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Welbeza.Solutions.Facade.CommonFacade;
using System.Xml.XPath;
using Welbeza.Solutions.Facade.TMSFacade;
using System.IO;
using Welbeza;

namespace Welbeza.Solutions.Facade.PredefinedSearchFacade
{

    /// <summary>
    /// Provides services related to the Predefined Search.
    /// </summary>
    public class PredefinedSearchFacade:BaseFacade
    {
        /// <summary>
        /// Extra name/value pairs that PrepareURL appends as &amp;key=value to every generated
        /// query string before encryption, in the hashtable's own enumeration order. Keys and
        /// values are cast to string, so every entry must hold strings. A null table or an empty
        /// one adds nothing to the query.
        /// </summary>
        private  Hashtable ParamValues;
        /// <summary>
        /// Values that mark list rows as selected. When a row's value in the column named by
        /// m_SelectedColumnName equals one of these strings exactly (the match is case-sensitive),
        /// PrepareListRow writes Selected="True" on that row, and otherwise Selected="False". The
        /// list is consulted only when m_SelectedColumnName is non-empty.
        /// </summary>
        private List<string> m_SelectedValueList;
        
        /// <summary>
        /// Indicates whether the configured date format should be acquired.
        /// </summary>
        public bool GetConfiguredDateFormat;
        /// <summary>
        /// Specifies the column to be checked for Selection
        /// </summary>
        private string m_SelectedColumnName ;
        /// <summary>
        /// Local folder assigned to FileTransfer.GetFilePath when GetFile falls back to
        /// FileTransfer for FILE and BINDER columns.
        /// </summary>
        private String DownloadPath;
        /// <summary>
        /// Prefix that GetFile joins directly to the stored file NAME to form the text it returns,
        /// with no separator added between them.
        /// </summary>
        private String DownloadHttpPath;
        /// <summary>
        /// When non-empty, PrepareURL adds this as a SolutionName query parameter after the
        /// session, user, language and tenant parameters.
        /// </summary>
        private String m_SolutionName;
        /// <summary>
        /// Extra JavaScript arguments. After a column's own Param values,
        /// GetParamValueForJavaScript appends every entry whose ColumnName matches that column,
        /// ignoring case. Each entry is single-quoted unless its ParamDataType is DataType.Integer.
        /// </summary>
        private List<JavascriptParamInfo> JavascriptParamValues;

        /// <summary>
        ///Initlializes a new instance of the PredefinedSearchFacade class. 
        /// </summary>
		/// <param name="SessionID">Session id of the logged in user </param>
		/// <param name="UserID">User name of the logged in user </param>
		/// <param name="TenantName">Name of the tenant</param>
		/// <param name="CurrentLanguage">Current Language</param>
        public PredefinedSearchFacade(string SessionID,string UserID,string TenantName,string CurrentLanguage):base (SessionID,UserID,TenantName,CurrentLanguage)
        {
        }
        /// <summary>
        /// Generates an Xml for SearchLayer based on the  Xml provided.
        /// </summary>
		/// <param name="iConfigurationNode">Xml Node containing Search Configuration Data.</param>
        /// <param name="iSelectedFiltersNode">Xml Node for selected values of a Filter.</param>
		/// <param name="oSearchInputDoc">Xml Document receiving the Generated Xml For Search Layer.</param>
        /// <returns>Success / Failure</returns>
        public int   PrepareSearchInputXml(System.Xml.XmlNode iConfigurationNode, System.Xml.XmlNode iSelectedFiltersNode, System.Xml.XmlDocument oSearchInputDoc)
        {
            string isCaseSensitive ="False";
            // oSearchInputDoc must be empty on entry, because SEARCHCOLLECTION becomes its
            // document element and an XmlDocument throws when a second root element is appended.
            XmlElement SearchCollectionNode = oSearchInputDoc.CreateElement("SEARCHCOLLECTION");
            oSearchInputDoc.AppendChild(SearchCollectionNode);
            
            // The leading // makes XPath search the whole owner document of iConfigurationNode,
            // not only its subtree, and the first SearchTarget found there supplies every
            // attribute below. If no SearchTarget exists, the node is null and the first
            // GetAttribute call on it throws a NullReferenceException.
            XmlNode searchTargetNode = iConfigurationNode.SelectSingleNode("//SearchTarget");


            XmlElement SearchNode = oSearchInputDoc.CreateElement("SEARCH");
            SearchCollectionNode.AppendChild(SearchNode);

            XmlElement targetObject = oSearchInputDoc.CreateElement("TARGETOBJECT");
            // GetAttribute returns an empty string for a missing attribute, so for these elements
            // absent configuration produces elements with empty text rather than leaving the
            // elements out.
            targetObject.InnerText =((XmlElement)searchTargetNode).GetAttribute("ObjectName");
            SearchNode.AppendChild(targetObject);
			
            XmlElement targetobjectType = oSearchInputDoc.CreateElement("TARGETOBJECTTYPE");
            targetobjectType.InnerText = ((XmlElement)searchTargetNode).GetAttribute("ObjectType");
            SearchNode.AppendChild(targetobjectType);

            XmlElement sortCol = oSearchInputDoc.CreateElement("SORTCOLUMN"); 
            sortCol.InnerText = ((XmlElement)searchTargetNode).GetAttribute("SortColumn");
            SearchNode.AppendChild(sortCol);

            XmlElement sortOrder = oSearchInputDoc.CreateElement("SORTORDER"); 
            sortOrder.InnerText = ((XmlElement)searchTargetNode).GetAttribute("SortOrder");
            SearchNode.AppendChild(sortOrder);

            XmlElement authorisatinRequired = oSearchInputDoc.CreateElement("AUTHORIZATIONREQUIRED"); 
            // AUTHORIZATIONREQUIRED is the constant FALSE in every request built here and is not
            // read from configuration.
            authorisatinRequired.InnerText = "FALSE";
            SearchNode.AppendChild(authorisatinRequired);

            XmlElement isSensitiveCase = oSearchInputDoc.CreateElement("ISCASESENSITIVE"); 
            isSensitiveCase.InnerText = ((XmlElement)searchTargetNode).GetAttribute("IsCasesensitive");
            // The same attribute text is kept in isCaseSensitive so PrepareSearchFilter can copy
            // it into the ISCASESENSITIVE child of every FILTER it creates. A missing attribute
            // yields an empty flag everywhere.
            isCaseSensitive = ((XmlElement)searchTargetNode).GetAttribute("IsCasesensitive");
            SearchNode.AppendChild(isSensitiveCase);

            string MaxSearchResult =((XmlElement)searchTargetNode).GetAttribute("MaxSearchResult");
            // MAXRESULTSIZE is the one element omitted entirely when its attribute is missing or
            // empty. The neighbouring elements are always written, with empty text if need be.
            if(!string.IsNullOrEmpty(MaxSearchResult))
            {
                XmlElement maxResultSet = oSearchInputDoc.CreateElement("MAXRESULTSIZE"); 
                maxResultSet.InnerText = MaxSearchResult;
                SearchNode.AppendChild(maxResultSet);
            }
            // SEARCHSTRING must exist before the filter loops run. PrepareSearchFilter overwrites
            // its text through a //SEARCHSTRING query when a filter is marked
            // IsSimpleSearchField="Yes" in any case, and that query would find nothing if this
            // element were appended later.
            XmlElement searchStringNode = oSearchInputDoc.CreateElement("SEARCHSTRING"); 
            searchStringNode.InnerText = ((XmlElement)searchTargetNode).GetAttribute("SearchString");
            SearchNode.AppendChild(searchStringNode);

            XmlElement searchallFacets = oSearchInputDoc.CreateElement("SEARCHALLFACETS"); 
            searchallFacets.InnerText = ((XmlElement)searchTargetNode).GetAttribute("SearchAllFacets");
            SearchNode.AppendChild(searchallFacets);


            XmlElement filterMode = oSearchInputDoc.CreateElement("FILTERMODE"); 
            // The configuration attribute is named ApplyFilters, but it is written as the
            // ApplyFilter attribute of FILTERMODE.
            filterMode.SetAttribute("ApplyFilter", ((XmlElement)searchTargetNode).GetAttribute("ApplyFilters"));
            SearchNode.AppendChild(filterMode);

            // FILTERLIST is filled while detached and appended only after both branches finish, so
            // in the output it comes after FILTERMODE and before FIELDCOLLECTION.
            XmlElement filterListNode = oSearchInputDoc.CreateElement("FILTERLIST"); 
            // With no selected filters, meaning a null node or one with empty inner XML, the
            // filters and their default FilterValueList selections come from the configuration's
            // TargetObject and RelatedFilter elements. Otherwise only the caller's selected
            // filters are used and the configured ones are ignored.
            if (iSelectedFiltersNode == null || iSelectedFiltersNode.InnerXml=="")
            {
                XmlNode TargetFilterNode = searchTargetNode.SelectSingleNode("SearchFilters/TargetObject");
                // The TargetObject's NavigationPath is shared by all of its Filter children. A
                // SearchTarget without SearchFilters/TargetObject makes this GetAttribute call
                // throw.
                string navigationPath = ((XmlElement)TargetFilterNode).GetAttribute("NavigationPath");
                foreach (XmlNode searchFilter in TargetFilterNode.SelectNodes("Filter"))
                {
                    
                    XmlNode selValuesNode = searchFilter.SelectSingleNode("FilterValueList");
                    PrepareSearchFilter (oSearchInputDoc, filterListNode, searchFilter, selValuesNode, navigationPath, isCaseSensitive);    
                  
                }
                // Each RelatedFilter has its own NavigationPath, which is passed to
                // PrepareSearchFilter for every one of its Filters, so each generated FILTER
                // records the related object it applies to. Target filters are therefore emitted
                // before related ones.
                XmlNodeList RelatedFilterNodeList = searchTargetNode.SelectNodes("SearchFilters/RelatedFilter");
               
                foreach (XmlNode RelatedFilterNode in RelatedFilterNodeList)
                {
                    string sNavigationPath = ((XmlElement)RelatedFilterNode).GetAttribute("NavigationPath");
                    foreach (XmlNode searchFilter in RelatedFilterNode.SelectNodes("Filter"))
                    {
                        XmlNode selValuesNode = searchFilter.SelectSingleNode("FilterValueList");
                        PrepareSearchFilter (oSearchInputDoc, filterListNode, searchFilter, selValuesNode, sNavigationPath, isCaseSensitive);
                      
                    }
                }
            }
            else
            {
               
                // //Filter is evaluated from the owner document's root, so every Filter element in
                // the document holding iSelectedFiltersNode is processed, not only those under the
                // node. In this branch each Filter must carry its own NavigationPath attribute,
                // because no container supplies one.
                foreach (XmlNode searchFilter in iSelectedFiltersNode.SelectNodes("//Filter"))
                {
                    
                    XmlNode selValuesNode = searchFilter.SelectSingleNode("FilterValueList");
                    string sNavigationPath = ((XmlElement)searchFilter).GetAttribute("NavigationPath");
                    PrepareSearchFilter (oSearchInputDoc, filterListNode, searchFilter, selValuesNode, sNavigationPath, isCaseSensitive);
                    
                }

            }
            SearchNode.AppendChild(filterListNode); 

            // FIELDCOLLECTION is appended while still empty and filled afterwards. Nodes are live
            // references, so the fields added by the calls below still appear in the output.
            XmlElement FieldCollectionNode = oSearchInputDoc.CreateElement("FIELDCOLLECTION");
            SearchNode.AppendChild(FieldCollectionNode);

            // The path is relative, so iConfigurationNode must have a Configuration child. Target
            // columns become one TARGETENTITYFIELDS element with neither a NavigationPath nor an
            // ApplyFilter attribute, because empty strings are passed for both.
            XmlNodeList targetObjectColumns = iConfigurationNode.SelectNodes("Configuration/DisplayLayout/List/DisplayColumns/TargetObject/Column");
            if(targetObjectColumns!=null)
            {
                PrepareFieldCollectionColumns(oSearchInputDoc,FieldCollectionNode,targetObjectColumns,"TARGETENTITYFIELDS","","");
            }

            // Each RelatedEntity, in document order, becomes its own RELATEDENTITYFIELDS element
            // carrying that entity's NavigationPath and, when its attribute is YES,
            // ApplyFilter="Yes".
            XmlNodeList RelatedEntities = iConfigurationNode.SelectNodes("Configuration/DisplayLayout/List/DisplayColumns/RelatedEntities/RelatedEntity");
            if(RelatedEntities!=null)
            {
                foreach(XmlNode RelatedEntity in RelatedEntities)
                {
                    PrepareFieldCollectionColumns(oSearchInputDoc,FieldCollectionNode,RelatedEntity.SelectNodes("Column"),
                                                  "RELATEDENTITYFIELDS",((XmlElement)RelatedEntity).GetAttribute("NavigationPath"),
                                                  ((XmlElement)RelatedEntity).GetAttribute("ApplyFilter"));
                 
                }
            }


            // Related facets follow the same pattern as related entities and are written as
            // RELATEDFACETFIELDS elements after all the entity fields.
            XmlNodeList RelatedFacets = iConfigurationNode.SelectNodes("Configuration/DisplayLayout/List/DisplayColumns/RelatedFacets/RelatedFacet");
            if(RelatedFacets!=null)
            {
                foreach(XmlNode RelatedFacet in RelatedFacets)
                {
                    PrepareFieldCollectionColumns(oSearchInputDoc,FieldCollectionNode,RelatedFacet.SelectNodes("Column"),
                        "RELATEDFACETFIELDS",((XmlElement)RelatedFacet).GetAttribute("NavigationPath"), 
                        ((XmlElement)RelatedFacet).GetAttribute("ApplyFilter"));
                }
            }

            // The result is the constant 0. Malformed configuration shows up as exceptions from
            // the XML calls above instead of a return code.
            return 0;
        }

        /// <summary>
        /// Generates a Xml for Filter Section for SearchLayer based on the  Xml provided..
        /// </summary>
        private void PrepareSearchFilter(XmlDocument ParentDocumnet ,XmlNode oFilterListNode,XmlNode iSearchFilterNode,XmlNode iSelectedValueNodeList, string sNavigationPath, string sIsCaseSensitive)
        {
            XmlElement FilterNode;
            string sValue;
            string ObjectType = null;
            XmlElement FieldNameNode = null;
            XmlElement OperatorNode = null;
            XmlElement FilterValueNode = null;
            XmlElement CaseSensitive = null;
            XmlElement NavigationPath = null;
            StringBuilder sFilterValue = null;
            string sPrefix="";
            string sOperator = "";
            string sFieldType = null;
            bool bSearchField = false;
            
            // The method works in two phases. A multi-valued EDITBOX or TEXTAREA filter with an
            // equality or IN-style operator is folded into a single FILTER holding a parenthesised
            // list, and the method then returns. Any other filter falls through to the loop below,
            // which emits one FILTER per selected value or writes the value into SEARCHSTRING. The
            // text YES, in any case, marks a simple search field.
            if (((XmlElement)iSearchFilterNode).GetAttribute("IsSimpleSearchField").ToUpper()=="YES")
            {
                bSearchField=true;
            }
            string sFieldName = ((XmlElement)iSearchFilterNode).GetAttribute("Name");
            string sOpr = ((XmlElement)iSearchFilterNode).GetAttribute("Operator");
            string sUIType = ((XmlElement)iSearchFilterNode).GetAttribute("UIType");
            // ObjectType holds the filter's IsMultiValued flag, which is compared
            // case-insensitively with "yes" below.
            ObjectType = ((XmlElement)iSearchFilterNode).GetAttribute("IsMultiValued");
            sFieldType = ((XmlElement)iSearchFilterNode).GetAttribute("FieldType");
            
		 // string.Compare with ignoreCase set to true means "Yes", "YES" and "yes" all lead into
		 // the list branch.
		 if(string.Compare(ObjectType,"yes",true)==0)
		      {
				if((string.Compare(sUIType,"EDITBOX",true)==0) || (string.Compare(sUIType,"TEXTAREA",true)==0))
					{
					// Only these four operators qualify for the list form. A multi-valued edit box
					// using LIKE or any other operator falls through to the per-value loop
					// instead.
					if((string.Compare(sOpr,"IN",true)==0 ) || (string.Compare(sOpr,"NOTIN",true)==0) || (string.Compare(sOpr,"EQUALTO",true)==0 ) || (string.Compare(sOpr,"NOTEQUALTO",true)==0))
						{
							sFilterValue=new StringBuilder(100);

							// Equality is widened to set membership: EQUALTO becomes IN and
							// NOTEQUALTO becomes NOTIN. IN and NOTIN are kept as configured, so
							// their original letter case is preserved.
							if(string.Compare(sOpr,"EQUALTO",true)==0)
                                sOperator="IN";
							else if(string.Compare(sOpr,"NOTEQUALTO",true)==0)
                                sOperator="NOTIN";
							else
                                sOperator=sOpr;
					
							FilterNode = ParentDocumnet.CreateElement("FILTER"); 
							
                            FieldNameNode = ParentDocumnet.CreateElement("FIELDNAME"); 
                            FieldNameNode.InnerText = sFieldName;
                            FilterNode.AppendChild(FieldNameNode);

                            OperatorNode = ParentDocumnet.CreateElement("OPERATOR"); 
                            OperatorNode.InnerText = sOperator;
                            FilterNode.AppendChild(OperatorNode);

                            FilterValueNode = ParentDocumnet.CreateElement("FIELDVALUE"); 
								// The predicate keeps each FilterValue whose IsSelected is
								// anything other than the exact text False, including those with
								// no IsSelected at all. For example, values a (no attribute), b
								// (IsSelected='False') and c (IsSelected='True') keep a and c.
								// iSelectedValueNodeList must not be null here.
								foreach(XmlNode sNode in iSelectedValueNodeList.SelectNodes("FilterValue[((@IsSelected!='False') or not (@IsSelected))]"))
								{
										// STRING values are single-quoted and INTEGER or FLOAT
										// values are left bare, after TrimAndReplaceSpecialChars,
										// with the type test ignoring case. So a and c as STRING
										// build 'a','c', while 1 and 2 as INTEGER build 1,2. Any
										// other FieldType appends nothing.
										if(String.Compare(sFieldType,"STRING",true)==0)
										{
										    sFilterValue.AppendFormat("{0}'{1}'",sPrefix,ALSolutionCommon.TrimAndReplaceSpecialChars(sNode.InnerText));
										}
										
										if(String.Compare(sFieldType,"INTEGER",true)==0 || String.Compare(sFieldType,"FLOAT",true)==0)
									    sFilterValue.AppendFormat("{0}{1}",sPrefix,ALSolutionCommon.TrimAndReplaceSpecialChars(sNode.InnerText));
									
								           // Every value after the first is preceded by a comma,
								           // which is how 'a','c' is built before the list is
								           // wrapped in parentheses below.
								           sPrefix=",";
                                        
								}
							// An empty list, caused by no selected values or by an unlisted
							// FieldType, adds no FILTER at all. The method still returns, so the
							// per-value loop never runs for this filter.
							if(!string.IsNullOrEmpty(sFilterValue.ToString()))
							{
                                    FilterValueNode.InnerText = "("+sFilterValue.ToString()+")";
                                
                                    FilterNode.AppendChild(FilterValueNode);

								
                                    CaseSensitive= ParentDocumnet.CreateElement("ISCASESENSITIVE"); 
                                    CaseSensitive.InnerText = sIsCaseSensitive;
								    FilterNode.AppendChild(CaseSensitive);
								

								    NavigationPath = ParentDocumnet.CreateElement("NAVIGATIONPATH"); 
								    NavigationPath.InnerText = sNavigationPath;
								    FilterNode.AppendChild(NavigationPath);

								    oFilterListNode.AppendChild(FilterNode); 
							}
							// Returning here keeps the same selected values from also being
							// emitted one by one by the loop below.
							return;
						}
					}
					
				}

            // Each selected value with non-empty text is handled on its own, and values with empty
            // text are skipped.
            foreach(XmlNode selValue in iSelectedValueNodeList.SelectNodes("FilterValue[((@IsSelected!='False') or not (@IsSelected))]"))
            {
                if((((XmlElement)selValue).InnerText != "") )
                {
                    // A simple search field produces no FILTER. Its value replaces the request's
                    // SEARCHSTRING text, so when there are several such values the last one
                    // processed wins.
                    if(bSearchField==true)
                    {
                        XmlNode sSearchNode = ParentDocumnet.SelectSingleNode("//SEARCHSTRING");
                        sSearchNode.InnerText =selValue.InnerText;
                    }
                    else{
                        FilterNode = ParentDocumnet.CreateElement("FILTER"); 

                        FieldNameNode = ParentDocumnet.CreateElement("FIELDNAME"); 
                        FieldNameNode.InnerText = sFieldName;
                        FilterNode.AppendChild(FieldNameNode);

                        OperatorNode = ParentDocumnet.CreateElement("OPERATOR"); 
                        OperatorNode.InnerText = sOpr;
                        FilterNode.AppendChild(OperatorNode);

                        FilterValueNode = ParentDocumnet.CreateElement("FIELDVALUE"); 

                        // This switch on sOpr is case-sensitive, unlike the comparisons in the
                        // first phase. Only upper-case EQUALTO, LIKE, INRANGE and IN get special
                        // handling, and any other operator text takes the default branch, which
                        // copies the whole FilterValue text.
                        switch(sOpr)
                        {
                            case "EQUALTO":
                            case "LIKE":
                            switch(sUIType.ToUpper())
                            {
                                        // A DATE value is copied structurally. Each child of the
                                        // Value element is recreated with an upper-cased name (a
                                        // Day child becomes DAY) under a new VALUE element inside
                                        // FIELDVALUE. A FilterValue without a Value child makes
                                        // the loop throw.
                                        case "DATE":
                                            XmlNode sValNode  = selValue.SelectSingleNode("Value");
                                            XmlElement sValNodeEle = ParentDocumnet.CreateElement("VALUE"); 
                                            foreach(XmlNode year in sValNode.ChildNodes)
                                            {
                                                XmlElement eltotalChild = ParentDocumnet.CreateElement(year.Name.ToUpper());  
                                                eltotalChild.InnerText = year.InnerText;
                                                sValNodeEle.AppendChild(eltotalChild);
                                            }
                                            FilterValueNode.AppendChild(sValNodeEle); 
                                            break;

                                        // List-style controls use the Value child's text. An empty
                                        // Value ends the whole method, so this FILTER is never
                                        // appended and any remaining values of the filter are not
                                        // processed.
                                        case "LISTBOX":
                                        case "NAMEDHIERARCHY":
                                            XmlNode selValueNode  = selValue.SelectSingleNode("Value");
                                            if(selValueNode.InnerText=="")
                                            {
                                                return;
                                            }
                                            FilterValueNode.InnerText = selValueNode.InnerText;
                                            break;
                                        default:
                                            sValue = ((XmlElement)selValue).InnerText;
                                            FilterValueNode.InnerText = sValue;
                                            break;
                                    }/*END SWITCH*/

                                   
                                break;

                            // Each child of the range value, expected to be StartDate and/or
                            // EndDate, becomes one element whose Order attribute counts from 1. A
                            // time of day is added so the range covers whole days: the start gets
                            // 0:0:0 and the end gets 23:59:59.
                            case "INRANGE":
                                int i=1;
                                
                                foreach(XmlNode sSubRange in selValue.ChildNodes)
                                {
                                    XmlElement eltotalChild =null;
                                    XmlElement elHour =null;
                                    XmlElement elMin=null;
                                    XmlElement elSec=null;
                                    string ClildName=sSubRange.Name.ToUpper();
                                    if(ClildName.ToUpper()=="STARTDATE")
                                    {
                                        elHour = ParentDocumnet.CreateElement("HOUR"); 
                                        elHour.InnerText="0";
                                        elMin = ParentDocumnet.CreateElement("MINUTE"); 
                                        elMin.InnerText="0";
                                        elSec = ParentDocumnet.CreateElement("SECOND"); 
                                        elSec.InnerText="0";

                                    }
                                    if(ClildName.ToUpper()=="ENDDATE")
                                    {
                                        elHour = ParentDocumnet.CreateElement("HOUR"); 
                                        elHour.InnerText="23";
                                        elMin = ParentDocumnet.CreateElement("MINUTE"); 
                                        elMin.InnerText="59";
                                        elSec = ParentDocumnet.CreateElement("SECOND"); 
                                        elSec.InnerText="59";    
                                    }


                                    // The number of children decides the operator. With two bounds
                                    // the element is renamed VALUE and the operator stays INRANGE.
                                    // With only StartDate the operator becomes GREATERTHANEQUALTO,
                                    // and with only EndDate it becomes LESSTHANEQUALTO. For
                                    // example, a lone StartDate yields one VALUE with Order="1",
                                    // holding its date parts followed by HOUR 0, MINUTE 0 and
                                    // SECOND 0.
                                    if(selValue.ChildNodes.Count>=2)
                                    {
                                        OperatorNode.InnerText = "INRANGE";
                                        ClildName ="VALUE";
                                    }
                                    if(selValue.ChildNodes.Count<2 && ClildName=="STARTDATE")
                                    {
                                        OperatorNode.InnerText = "GREATERTHANEQUALTO";
                                        ClildName ="VALUE";
                                    }
                                    if(selValue.ChildNodes.Count<2 && ClildName=="ENDDATE")
                                    {
                                        OperatorNode.InnerText = "LESSTHANEQUALTO";
                                        ClildName ="VALUE";
                                    }



                                    eltotalChild = ParentDocumnet.CreateElement(ClildName);
                                    eltotalChild.SetAttribute("Order",i.ToString());    
                                    i++;
                                    // The date parts are copied with upper-cased element names
                                    // before HOUR, MINUTE and SECOND are appended, so inside each
                                    // VALUE the time follows the date.
                                    foreach(XmlNode year in sSubRange.ChildNodes)
                                    {
                                        XmlElement eltotalChild1 = ParentDocumnet.CreateElement(year.Name.ToUpper());  
                                        eltotalChild1.InnerText = year.InnerText;
                                        eltotalChild.AppendChild(eltotalChild1);
                                    }
                                       

                                    eltotalChild.AppendChild(elHour);
                                    eltotalChild.AppendChild(elMin);
                                    eltotalChild.AppendChild(elSec);
                                    FilterValueNode.AppendChild(eltotalChild);
                                }
                                break;

                            // IN gets special handling only for LISTBOX, which copies the Value
                            // child's inner XML when IsSelected is empty or TRUE in any case.
                            // Other UI types leave FIELDVALUE empty, but the FILTER is still
                            // emitted.
                            case "IN":
                                switch(sUIType.ToUpper())
                                {
                                    case "LISTBOX":
                                        if((((XmlElement)selValue).GetAttribute("IsSelected","")=="" || ((XmlElement)selValue).GetAttribute("IsSelected","").ToUpper()=="TRUE"))
                                        {
                                        XmlNode selValueNode  = selValue.SelectSingleNode("Value");
                                        FilterValueNode.InnerText = selValueNode.InnerXml;
                                        }
                                    break;
                                }
                                break;
                            default:
                                            sValue = ((XmlElement)selValue).InnerText;
                                            FilterValueNode.InnerText = sValue;
                                            break;
                                    }/*END SWITCH*/
                                   

                        // Every FILTER built in this loop ends the same way: the value, then the
                        // search-wide case sensitivity, then the navigation path of the filter's
                        // owning object.
                        FilterNode.AppendChild(FilterValueNode);

                        CaseSensitive= ParentDocumnet.CreateElement("ISCASESENSITIVE"); 
                        CaseSensitive.InnerText = sIsCaseSensitive;
                        FilterNode.AppendChild(CaseSensitive);
                        

                        NavigationPath = ParentDocumnet.CreateElement("NAVIGATIONPATH"); 
                        NavigationPath.InnerText = sNavigationPath;
                        FilterNode.AppendChild(NavigationPath);

                        oFilterListNode.AppendChild(FilterNode);  
                    }
                }
                           
            }
               
            /*END OF FOREACH Selected Values*/

        }


        /// <summary>
        /// Writes one container element, named by CollectionEntityName, into oFieldCollection, with
        /// a FIELD child per column holding that column's Name attribute, in list order.
        /// NavigationPath is added only when non-empty, and ApplyFilter="Yes" only when
        /// sApplyFilters is YES in any case. An empty column list still produces an empty
        /// container.
        /// </summary>
        private void PrepareFieldCollectionColumns(XmlDocument ParentDocumnet ,XmlNode oFieldCollection, XmlNodeList iColumnsList, string CollectionEntityName, string sNavigationPath,string sApplyFilters)
        {

            XmlElement Field = ParentDocumnet.CreateElement(CollectionEntityName);
            if(sNavigationPath!="")
                Field.SetAttribute("NavigationPath",sNavigationPath);
            // sApplyFilters must not be null, because ToUpper is called on it. GetAttribute
            // supplies an empty string for a missing attribute, which just leaves ApplyFilter out.
            if(sApplyFilters.ToUpper()=="YES")
                Field.SetAttribute("ApplyFilter","Yes");

               
            
            foreach(XmlNode sNode in iColumnsList)
            {
                XmlElement eltotalChild = ParentDocumnet.CreateElement("FIELD");  
                string sName = ((XmlElement)sNode).GetAttribute("Name");
                eltotalChild.InnerText = sName;
                Field.AppendChild(eltotalChild);
            }    
            oFieldCollection.AppendChild(Field);
        }

        /// <summary>
        /// Prepares the Filtered Values as an Xml
        /// </summary>
        /// <param name="DataSourceXML">The String containing Predefined Search Configuration Xml.</param>
        /// <param name="OutPutXML">The String containing Inputs from The User</param>
        /// <returns>The Filter List Xml</returns>
        public string PrepareSearchFilterXML(string DataSourceXML,string OutPutXML)
        {
            StringBuilder sFilterXML = null;
            System.Text.StringBuilder sbFilter = null;
            System.Text.StringBuilder sbActualValues =null;
            System.IO.StringReader oDsSR = null;
            System.IO.StringReader oOutXmlSR = null;
            XPathDocument oDsXPathDoc = null;
            XPathDocument oOutXmlXPathDoc = null;
            XPathNavigator oDsNavigator = null;
            XPathNavigator oOutXmlNavigator = null;
            XPathNavigator oFilterCntlNav =  null;
            XPathNavigator oFilterDatasourceNav =  null;
            XPathNavigator oFilterValue = null;
            XPathNavigator oStartDateNav = null;
            XPathNavigator oEndDateNav = null;
            XPathNavigator oActualValueNav = null;
            XPathNavigator oSelectedFilter = null;
            XPathNodeIterator iter = null;
            XPathNodeIterator filtercntrliter =null;
            XPathNodeIterator filterListIter=null;
            string sFilterCntrl = null;
            string sFilterID = null;
            string sOperator = null;
            string sExpression = null;
            string sStr = null;
            string sRelationShip = null;
            string sIsParent = null;
            string sIsCaseSensitive = null;
            string sSelectionMode = null;
            string sForOperator = null;
            string sFieldType = null;
            bool bSearchByID = false;
            string sMultiValueSeperator = null;//Not used,but required
            // Running filter number. It is seeded from an early FilterID, then used to renumber
            // later filters and to number the extra FILTERs written for multi-valued edit boxes.
            int iFilterCntr = 0;
            
            string sFilterListXML = null;

            try
            {
	            sFilterXML = new StringBuilder(); 
	            sbFilter = new StringBuilder();
	            sbActualValues = new System.Text.StringBuilder();
                // If either input string is null or empty, nothing is parsed and the method
                // returns null rather than an empty FILTERLIST.
                if (!string.IsNullOrEmpty(DataSourceXML) && !string.IsNullOrEmpty(OutPutXML))
                {
                    oDsSR = new System.IO.StringReader(DataSourceXML);
                    oOutXmlSR = new System.IO.StringReader(OutPutXML);
                    oDsXPathDoc = new XPathDocument(oDsSR);
                    oOutXmlXPathDoc = new XPathDocument(oOutXmlSR);
                    oDsNavigator = oDsXPathDoc.CreateNavigator();
                    oOutXmlNavigator = oOutXmlXPathDoc.CreateNavigator();
                    
                    // The result is assembled as text. PreareFilterNode returns each FILTER as a
                    // string, so expression values are inserted as raw markup, which the date
                    // branches use to embed VALUE elements.
                    sFilterXML.Append("<FILTERLIST>");


                    // The user's document decides which configured filters apply. A SelectedFilter
                    // attribute on its PredefinedSearch root limits the loop to the
                    // PredefinedFilter whose Value attribute matches it. A missing or empty
                    // attribute, or a missing root element, takes the Filters of every
                    // PredefinedFilter, in document order.
                    oSelectedFilter = oOutXmlNavigator.SelectSingleNode("PredefinedSearch");
                    if(oSelectedFilter!=null)
                    {
                        string sSelectedFilter=oSelectedFilter.GetAttribute("SelectedFilter","");
                        if(string.IsNullOrEmpty(sSelectedFilter))
                        {
                            iter = oDsNavigator.Select("PredefinedSearch/PredefinedFilters/PredefinedFilter/Filter");
                        }
                        else
                        {
                            iter = oDsNavigator.Select("PredefinedSearch/PredefinedFilters/PredefinedFilter[@Value=" + Welbeza.ALXmlUtil.GetXpathValueString(sSelectedFilter) + "]/Filter");
                        }
                    }
                    else
                    {
                        iter = oDsNavigator.Select("PredefinedSearch/PredefinedFilters/PredefinedFilter/Filter");
                    }

                    // Each configured Filter is read for its attributes. Missing attributes come
                    // back from GetAttribute as empty strings, which the checks below treat as
                    // absent.
                    while(iter.MoveNext())
                    {
                            oFilterCntlNav = iter.Current;
                            sFilterCntrl = oFilterCntlNav.GetAttribute("UIType","");
                            sOperator = oFilterCntlNav.GetAttribute("Operator","");
                            sSelectionMode = oFilterCntlNav.GetAttribute("SelectionMode", "");
	                        sFilterID = oFilterCntlNav.GetAttribute("FilterID", "");
                            sExpression = oFilterCntlNav.GetAttribute("Name","");
                            sIsCaseSensitive = oFilterCntlNav.GetAttribute("IsCaseSensitive","");
                            sRelationShip = oFilterCntlNav.GetAttribute("RelationShipName","");
                            sFieldType = oFilterCntlNav.GetAttribute("FieldType","");
                            sIsParent = oFilterCntlNav.GetAttribute("IsParent","");
                            string sIsMultiValueString=oFilterCntlNav.GetAttribute("IsMultiValued","");
                            sMultiValueSeperator=oFilterCntlNav.GetAttribute("MultiValueSeperator","");
                            // Renumbering works as follows. While the counter is 0, a FilterID
                            // different from "0" seeds it through TryParse, which leaves 0 for a
                            // non-numeric ID. Once the counter is non-zero, any FilterID different
                            // from it is replaced by the counter plus one, and the counter
                            // advances. For example, FilterIDs 3, 3, 7 become 3, 3, 4.
                            if(string.Compare(sFilterID,iFilterCntr.ToString(),true)!=0)
                            {
                                if(iFilterCntr==0)
                                    int.TryParse(sFilterID, out iFilterCntr);
                                else
                                {
                                    sFilterID = (iFilterCntr+1).ToString();
                                    iFilterCntr = iFilterCntr+1;
                                }
                            }
                            // SearchByID is false unless the attribute parses as a boolean, and
                            // bool.TryParse accepts True or False in any case.
                            if(!bool.TryParse(oFilterCntlNav.GetAttribute("SearchByID", ""), out bSearchByID))
				                 bSearchByID=false;
                            // HIDDEN filters, matched in any case, take their value from the
                            // configuration only and never from the user's document.
                            if(sFilterCntrl.ToUpper()=="HIDDEN")
                            {
                                // A hidden filter is emitted only when its first configured
                                // FilterValue has children and a non-empty Value child.
                                oFilterValue = oFilterCntlNav.SelectSingleNode("FilterValueList/FilterValue");
                                if(oFilterValue !=null && oFilterValue.HasChildren && !string.IsNullOrEmpty(oFilterValue.SelectSingleNode("Value").Value))
                                {
                                    // When ActualValues is present with children, it supplies the
                                    // stored value(s) in place of the displayed Value. The shared
                                    // sbActualValues builder is cleared first because it still
                                    // holds text from earlier filters.
                                    oActualValueNav = oFilterValue.SelectSingleNode("ActualValues");
                                    if(oActualValueNav!=null && oActualValueNav.HasChildren)
                                    {
                                        sbActualValues.Remove(0,sbActualValues.Length);
                                        // For IN, every ActualValues/Value is collected into one
                                        // parenthesised list. INTEGER values stay bare, and other
                                        // values are passed through EncodeSpecialCharacters and
                                        // single-quoted. For example, 4 and 9 as INTEGER give
                                        // (4,9), and A and B as text give ('A','B') after that
                                        // encoding.
                                        if(sOperator.ToUpper()=="IN")
                                        {
                                            filterListIter = oActualValueNav.Select("Value");
                                            if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                            {
                                                while(filterListIter.MoveNext())
                                                {
                                                    sStr = filterListIter.Current.Value;
                                                    if(sbActualValues.Length>0)
                                                        sbActualValues.AppendFormat(",{0}",sStr);
                                                    else
                                                        sbActualValues.AppendFormat("({0}",sStr);
                                                }
                                            }
                                            else
                                            {
                                                while(filterListIter.MoveNext())
                                                {
                                                    sStr = filterListIter.Current.Value;
						                            Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                    if(sbActualValues.Length>0)
                                                        sbActualValues.AppendFormat(",'{0}'",sStr);
                                                    else
                                                        sbActualValues.AppendFormat("('{0}'",sStr);
                                                }
                                            }
                                            if(sbActualValues.Length>0)
                                            {
                                                sbActualValues.Append(")");
                                                sStr = sbActualValues.ToString();
                                            }
                                        }
                                        else
                                        {
                                            // Any other operator uses only the first
                                            // ActualValues/Value and passes its inner XML to the
                                            // filter unquoted.
                                            sStr = oActualValueNav.SelectSingleNode("Value").InnerXml;
                                             if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                sbActualValues.Append(sStr);
                                             else
                                                sbActualValues.AppendFormat("'{0}'",sStr);
                                        }
                                    }
                                    else
                                    {
                                        // Without ActualValues, the configured Value text is used,
                                        // and the token $USERID$ (in any case) is replaced by the
                                        // base class UserID.
                                        sStr = oFilterValue.SelectSingleNode("Value").Value;
                                        if(sStr.ToUpper()=="$USERID$")
                                            sStr = base.UserID;
                                    }
      
	                                // Hidden filters keep their sFilterID, possibly renumbered
	                                // above, and their configured operator.
	                                sFilterXML.Append(PreareFilterNode(sFilterID
                                                                   ,sOperator
                                                                   ,sExpression
                                                                   ,sStr
	                                                               ,sIsCaseSensitive
	                                                               ,sRelationShip
	                                                               ,sIsParent));
                                }
                            }
                            else
                            {
                                // Non-hidden filters look up the user's entry whose Name attribute
                                // equals the configured Name. A filter the user did not submit
                                // produces no output.
                                oFilterDatasourceNav = oOutXmlNavigator.SelectSingleNode("PredefinedSearch/Filter[@Name = '" + sExpression + "']");
                                if(oFilterDatasourceNav != null)
                                {
                                        switch(sFilterCntrl.ToUpper())
                                        {
                                            // Date ranges: when both StartDate and EndDate exist,
                                            // the configured operator is used with two VALUE
                                            // elements ordered 1 and 2. When only one bound
                                            // exists, the operator becomes GREATERTHANEQUALTO or
                                            // LESSTHANEQUALTO with a single VALUE that has no
                                            // Order. The inner XML is upper-cased as a whole, so
                                            // child element names and their text both become upper
                                            // case.
                                            case "DATEMACRO":
                                            case "DATERANGE":
                                                oFilterValue = oFilterDatasourceNav.SelectSingleNode("FilterValueList/FilterValue");
                                                if(oFilterValue == null || !oFilterValue.HasChildren)
                                                    break;
                                                oStartDateNav = oFilterValue.SelectSingleNode("StartDate");
                                                oEndDateNav = oFilterValue.SelectSingleNode("EndDate");
                                                if(oStartDateNav != null && oEndDateNav != null)
                                                {
                                                    sbFilter.Remove(0,sbFilter.Length);
                                                    sbFilter.AppendFormat("<VALUE Order='1'>{0}</VALUE><VALUE Order='2'>{1}</VALUE>",oStartDateNav.InnerXml.ToUpper(),oEndDateNav.InnerXml.ToUpper());
                                                    sFilterXML.Append(PreareFilterNode(sFilterID
                                                                                        ,sOperator
                                                                                        ,sExpression
                                                                                        ,sbFilter.ToString()
		                                                                                ,sIsCaseSensitive
		                                                                                ,sRelationShip
		                                                                                ,sIsParent));
                                                }
                                                else if(oStartDateNav != null)
                                                {
                                                    sbFilter.Remove(0,sbFilter.Length);
                                                    sbFilter.AppendFormat("<VALUE>{0}</VALUE>",oStartDateNav.InnerXml.ToUpper());
                                                    sFilterXML.Append(PreareFilterNode(sFilterID
                                                                                        ,"GREATERTHANEQUALTO"
                                                                                        ,sExpression
                                                                                        ,sbFilter.ToString()
		                                                                                ,sIsCaseSensitive
		                                                                                ,sRelationShip
		                                                                                ,sIsParent));
                                                }
                                                else if(oEndDateNav != null)
                                                {
                                                    sbFilter.Remove(0,sbFilter.Length);
                                                    sbFilter.AppendFormat("<VALUE>{0}</VALUE>",oEndDateNav.InnerXml.ToUpper());
                                                    sFilterXML.Append(PreareFilterNode(sFilterID
                                                                                        ,"LESSTHANEQUALTO"
                                                                                        ,sExpression
                                                                                        ,sbFilter.ToString()
		                                                                                ,sIsCaseSensitive
		                                                                                ,sRelationShip
		                                                                                ,sIsParent));
                                                }
                                                break;
                                            // A single DATE needs a Value element that has
                                            // children. Its whole outer XML, upper-cased, becomes
                                            // the expression value, so a Value with Day, Month and
                                            // Year children turns into a VALUE element with DAY,
                                            // MONTH and YEAR children.
                                            case "DATE":
                                                    oFilterValue = oFilterDatasourceNav.SelectSingleNode("FilterValueList/FilterValue/Value");
                                                    if(oFilterValue == null || !oFilterValue.HasChildren)
                                                        break;
                                                    sFilterXML.Append(PreareFilterNode(sFilterID
                                                        ,sOperator
                                                        ,sExpression
                                                        ,oFilterValue.OuterXml.ToUpper()
	                                                    ,sIsCaseSensitive
	                                                    ,sRelationShip
	                                                    ,sIsParent));
                                                break;
                                            // For LISTBOX, the user's Value is looked up among the
                                            // configured FilterValues. A match that has
                                            // ActualValues expands into a list built the same way
                                            // as in the hidden case; otherwise the user's Value
                                            // itself is kept. For example, choosing Open,
                                            // configured with ActualValues 1 and 2 as INTEGER,
                                            // yields (1,2), which then passes through
                                            // TrimAndReplaceSpecialChars.
                                            case "LISTBOX":
                                                oFilterValue = oFilterDatasourceNav.SelectSingleNode("FilterValueList/FilterValue");
                                                if(oFilterValue == null || !oFilterValue.HasChildren || string.IsNullOrEmpty(oFilterValue.SelectSingleNode("Value").Value))
                                                    break;
                                                sStr = oFilterValue.SelectSingleNode("Value").Value;
                                                oFilterValue = oFilterCntlNav.SelectSingleNode("FilterValueList/FilterValue[Value= " + Welbeza.ALXmlUtil.GetXpathValueString(sStr) + "]");
                                                if(oFilterValue != null)
                                                {
                                                    oActualValueNav = oFilterValue.SelectSingleNode("ActualValues");
                                                    if(oActualValueNav !=null && oActualValueNav.HasChildren)
                                                    {
                                                        sbActualValues.Remove(0,sbActualValues.Length);
                                                        filterListIter = oActualValueNav.Select("Value");
                                                        if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                        {
                                                            while(filterListIter.MoveNext())
                                                            {
                                                                sStr = filterListIter.Current.Value;
                                                                if(sbActualValues.Length>0)
                                                                    sbActualValues.AppendFormat(",{0}",sStr);
                                                                else
                                                                    sbActualValues.AppendFormat("({0}",sStr);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            while(filterListIter.MoveNext())
                                                            {
                                                                sStr = filterListIter.Current.Value;
                                                                Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                if(sbActualValues.Length>0)
                                                                    sbActualValues.AppendFormat(",'{0}'",sStr);
                                                                else
                                                                    sbActualValues.AppendFormat("('{0}'",sStr);
                                                            }
                                                        }
                                                        if(sbActualValues.Length>0)
                                                        {
                                                            sbActualValues.Append(")");
                                                            sStr = sbActualValues.ToString();
                                                        }
                                                    }
                                                }
                                                // sStr is non-empty here whenever the user's Value
                                                // was, because either the built list or the raw
                                                // Value is left in it.
                                                if(!string.IsNullOrEmpty(sStr))
                                                    sFilterXML.Append(PreareFilterNode(sFilterID
                                                    ,sOperator
                                                    ,sExpression
                                                    ,Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sStr)
                                                    ,sIsCaseSensitive
                                                    ,sRelationShip
                                                    ,sIsParent));
                                                break;
                                            case "EDITBOX":
                                            case "TEXTAREA":
                                            // Multi-valued edit boxes read every submitted
                                            // FilterValue. sStr is reset to empty so that a
                                            // submission with no usable value leaves nothing to
                                            // emit.
                                            if(string.Compare(sIsMultiValueString,"yes",true)==0)
                                            {
                                              sbActualValues.Remove(0,sbActualValues.Length);
                                              sStr = "";

                                              XPathNodeIterator itr = oFilterDatasourceNav.Select("FilterValueList/FilterValue");
                                              switch(sOperator.ToUpper())
                                              {
                                                // Equality-style operators collapse all values into
                                                // a single list FILTER, skipping empty values.
                                                // INTEGER and FLOAT values stay bare. Values of
                                                // other or missing types have their single quotes
                                                // doubled, then go through EncodeSpecialCharacters
                                                // and are quoted. For example, text values it's and
                                                // x give ('it''s','x') before that encoding.
                                                case "EQUALTO":
                                                case "NOTEQUALTO":
                                                case "IN":
                                                case "NOTIN":
                                                     if(!String.IsNullOrEmpty(sFieldType) )
                                                    {
                                                        if(sFieldType.ToUpper()=="INTEGER" || sFieldType.ToUpper()=="FLOAT")
                                                        {
                                                            while(itr. MoveNext())
                                                            {
                                                                       
                                                                sStr = itr.Current.Value;
                                                                    
                                                                if (!String.IsNullOrEmpty(sStr))
                                                                {
                                                                    Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                    if (sbActualValues.Length>0)
                                                                        sbActualValues.AppendFormat(",{0}",sStr);
                                                                    else
                                                                        sbActualValues.AppendFormat("({0}",sStr);
                                                                }
                                                            }//END WHILE
                                                        }
                                                        else
                                                        {
                                                            while(itr. MoveNext())
                                                            {
                                                                       
                                                                sStr = itr.Current.Value;
                                                                sStr = sStr.Replace("'","''");
                                                                if (!String.IsNullOrEmpty(sStr))
                                                                {
                                                                    Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                    if(sbActualValues.Length>0)
                                                                        sbActualValues.AppendFormat(",'{0}'",sStr);
                                                                    else
                                                                        sbActualValues.AppendFormat("('{0}'",sStr);
                                                                }
                                                            }//END WHILE
                                                        }//END ELSE
                                                    }//END IF(!String.IsNullOrEmpty(sFieldType) )
                                                    else
                                                    {
                                                        while(itr. MoveNext())
                                                        {
                                                              
                                                            sStr = itr.Current.Value;
                                                            sStr = sStr.Replace("'","''");
                                                            if (!String.IsNullOrEmpty(sStr))
                                                            {
                                                                Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                if(sbActualValues.Length>0)
                                                                    sbActualValues.AppendFormat(",'{0}'",sStr);
                                                                else
                                                                    sbActualValues.AppendFormat("('{0}'",sStr);
                                                            }
                                                        }//END WHILE
                                                    }//END ELSE
                                                    
                                                    if(sbActualValues.Length>0)
                                                    {
                                                        sbActualValues.Append(")");
                                                       sStr = sbActualValues.ToString();
                                                    }

                                                    // Operators are normalised as in
                                                    // PrepareSearchFilter, ignoring case: IN or EQUALTO
                                                    // becomes IN, and NOTIN or NOTEQUALTO becomes NOTIN.
                                                    if(string.Compare(sOperator,"IN",true)==0 || string.Compare(sOperator,"EQUALTO",true)==0)
                                                        sForOperator = "IN";
                                                    else if(string.Compare(sOperator,"NOTIN",true)==0 || string.Compare(sOperator,"NOTEQUALTO",true)==0)
                                                        sForOperator = "NOTIN";
                                                    else
                                                        break;

                                                    // sStr is empty when no non-empty value was
                                                    // submitted, and in that case no filter is written.
                                                    if(string.IsNullOrEmpty(sStr))
                                                        break;
                                                      
                                                     // These FILTERs are numbered with the running
                                                     // counter instead of sFilterID, and the counter then
                                                     // advances by one. The next configured filter's
                                                     // FilterID is therefore compared against the
                                                     // advanced value.
                                                     sFilterXML.Append(PreareFilterNode(iFilterCntr.ToString()
		                                                ,sForOperator
		                                                ,sExpression
		                                                ,sStr
		                                                ,sIsCaseSensitive
		                                                ,sRelationShip
		                                                ,sIsParent));
                                                
                                                      iFilterCntr++;
                                                     break;

                                                     
                                                // Pattern operators write one FILTER per submitted
                                                // value, each taking the running counter, which
                                                // advances once per value. Empty values are not
                                                // skipped here. Nothing is emitted when FieldType is
                                                // missing, INTEGER or FLOAT. For example, with the
                                                // counter at 2 and values a and b, FILTERs 2 and 3
                                                // are written and the counter ends at 4.
                                                case "CONTAINS":
                                                case "LIKE":
                                                case "STARTSWITH":
                                                case "ENDSWITH":
                                                    if(string.IsNullOrEmpty(sFieldType))
                                                        break;
                                                    if(sFieldType.ToUpper()!="INTEGER" && sFieldType.ToUpper()!="FLOAT")
                                                    {
                                                        while(itr. MoveNext())
                                                        {
                                                               
                                                                sStr = itr.Current.Value;
                                                                sFilterXML.Append(PreareFilterNode(iFilterCntr.ToString()
                                                                ,sOperator
                                                                ,sExpression
                                                                ,Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(sStr)
                                                                ,sIsCaseSensitive
                                                                ,sRelationShip
                                                                ,sIsParent));
                                                            iFilterCntr++;
                                                        }
                                                    }
                                                    break;
                                              }//END OF SWITCH
                                            }
                                            else
                                            {
                                                    // A single-valued edit box takes the string value of
                                                    // the first FilterValue, which is all of its
                                                    // descendant text. An empty value produces nothing.
                                                    oFilterValue = oFilterDatasourceNav.SelectSingleNode("FilterValueList/FilterValue");
                                                    if(oFilterValue == null || string.IsNullOrEmpty(oFilterValue.Value))
                                                        break;
                                                    sFilterXML.Append(PreareFilterNode(sFilterID
                                                        ,sOperator
                                                        ,sExpression
                                                        ,Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(oFilterValue.Value)
	                                                    ,sIsCaseSensitive
	                                                    ,sRelationShip
	                                                    ,sIsParent));
                                            }
                                            break;
                                            // For radio buttons and check boxes, each submitted
                                            // Value that matches a configured FilterValue
                                            // contributes that entry's ActualValues, or the Value
                                            // itself when it has none. Everything is joined into
                                            // one list under sFilterID; INTEGER values stay bare,
                                            // and other values are encoded and quoted. For
                                            // example, Yes and No, both configured without
                                            // ActualValues, give ('Yes','No').
                                            case "RADIOBUTTON":
                                            case "CHECKBOX":
                                                oFilterValue = oFilterDatasourceNav.SelectSingleNode("FilterValueList");
                                                if(oFilterValue == null || !oFilterValue.HasChildren)
                                                    break;
                                                sbActualValues.Remove(0,sbActualValues.Length);
                                                filtercntrliter = oFilterValue.Select("FilterValue");
                                                while(filtercntrliter.MoveNext())
                                                {
                                                    sStr = filtercntrliter.Current.SelectSingleNode("Value").Value;
                                                    oFilterValue = oFilterCntlNav.SelectSingleNode("FilterValueList/FilterValue[Value= " + Welbeza.ALXmlUtil.GetXpathValueString(sStr) + "]");
                                                    if(oFilterValue != null)
                                                    {
                                                        oActualValueNav = oFilterValue.SelectSingleNode("ActualValues");
                                                        if(oActualValueNav != null && oActualValueNav.HasChildren)
                                                        {
                                                            filterListIter = oActualValueNav.Select("Value");
                                                            while(filterListIter.MoveNext())
                                                            {
                                                                sStr = filterListIter.Current.Value;
                                                                                                                            
                                                                if(sbActualValues.Length>0)
                                                                {
                                                                    if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                                        sbActualValues.AppendFormat(",{0}",sStr);
                                                                    else
                                                                    {
                                                                        Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                        sbActualValues.AppendFormat(",'{0}'",sStr);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                                        sbActualValues.AppendFormat("({0}",sStr);
                                                                    else
                                                                    {
                                                                        Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                        sbActualValues.AppendFormat("('{0}'",sStr);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if(sbActualValues.Length>0)
                                                            {
                                                                if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                                    sbActualValues.AppendFormat(",{0}",sStr);
                                                                else
                                                                {
                                                                    Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                    sbActualValues.AppendFormat(",'{0}'",sStr);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                                    sbActualValues.AppendFormat("({0}",sStr);
                                                                else
                                                                {
                                                                    Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                    sbActualValues.AppendFormat("('{0}'",sStr);
                                                                }
                                                            }
                                                        }

                                                    }
                                                }
                                                if(sbActualValues.Length>0)
                                                {
                                                    sbActualValues.Append(")");
                                                    sStr = sbActualValues.ToString();
                                                }
                                                if(!string.IsNullOrEmpty(sStr))
                                                    sFilterXML.Append(PreareFilterNode(sFilterID
                                                    ,sOperator
                                                    ,sExpression
                                                    ,sStr
                                                    ,sIsCaseSensitive
                                                    ,sRelationShip
                                                    ,sIsParent));
                                                break;
                                            case "NAMEDHIERARCHY":
                                                // sStr is cleared so that a value left over from an
                                                // earlier filter cannot be emitted when this filter
                                                // yields nothing.
                                                sStr=null;
                                                oFilterValue = oFilterDatasourceNav.SelectSingleNode("FilterValueList");
                                                if(oFilterValue == null || !oFilterValue.HasChildren)
                                                    break;
                                                sbActualValues.Remove(0,sbActualValues.Length);
                                                filtercntrliter = oFilterValue.Select("FilterValue");
                                                // MULTISELECT (in any case) writes a separate FILTER
                                                // for each submitted value, or for each
                                                // ActualValues/Value of a matched configured value.
                                                // All of them share sFilterID and the configured
                                                // operator, and each value is encoded but neither
                                                // quoted nor listed. A non-empty submitted value
                                                // with no configured match is still written on its
                                                // own.
                                                if(!string.IsNullOrEmpty(sSelectionMode) && sSelectionMode.ToUpper()=="MULTISELECT")
                                                {
                                                    while(filtercntrliter.MoveNext())
                                                    {
                                                        if(filtercntrliter.Current.HasChildren)
                                                        {
                                                            sStr = filtercntrliter.Current.SelectSingleNode("Value").Value;
                                                            oFilterValue = oFilterCntlNav.SelectSingleNode("FilterValueList/FilterValue[Value= " + Welbeza.ALXmlUtil.GetXpathValueString(sStr) + "]");
                                                            if(oFilterValue != null)
                                                            {
                                                                oActualValueNav = oFilterValue.SelectSingleNode("ActualValues");
                                                                if(oActualValueNav != null && oActualValueNav.HasChildren)
                                                                {
                                                                    filterListIter = oActualValueNav.Select("Value");
                                                                    while(filterListIter.MoveNext())
                                                                    {
                                                                        sStr = filterListIter.Current.Value;
                                                                        Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                        sFilterXML.Append(PreareFilterNode(sFilterID,sOperator,sExpression,sStr,sIsCaseSensitive,sRelationShip,sIsParent));
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                    sFilterXML.Append(PreareFilterNode(sFilterID,sOperator,sExpression,sStr,sIsCaseSensitive,sRelationShip,sIsParent));
                                                                }
                                                            }
                                                            else if(!string.IsNullOrEmpty(sStr))
                                                            {
                                                                Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                sFilterXML.Append(PreareFilterNode(sFilterID,sOperator,sExpression,sStr,sIsCaseSensitive,sRelationShip,sIsParent));
                                                            }
                                                        }
                                                    }
                                                    // This break leaves the outer switch, so the
                                                    // single-selection loop below never runs for
                                                    // multiselect filters.
                                                    break;
                                                }
                                                // Single selection builds one list in the same way
                                                // as the check-box branch, with three differences:
                                                // it skips FilterValues without children, it doubles
                                                // single quotes in the user's Value before the
                                                // configured lookup, and it includes unmatched
                                                // values instead of only matched ones.
                                                while(filtercntrliter.MoveNext())
                                                {
                                                    if(!filtercntrliter.Current.HasChildren)
                                                        continue;
                                                    sStr = filtercntrliter.Current.SelectSingleNode("Value").Value;
                                                    sStr = sStr.Replace("'","''");
                                                    oFilterValue = oFilterCntlNav.SelectSingleNode("FilterValueList/FilterValue[Value= " + Welbeza.ALXmlUtil.GetXpathValueString(sStr) + "]");
                                                    if(oFilterValue != null)
                                                    {
                                                        oActualValueNav = oFilterValue.SelectSingleNode("ActualValues");
                                                        if(oActualValueNav != null && oActualValueNav.HasChildren)
                                                        {
                                                            filterListIter = oActualValueNav.Select("Value");
                                                            while(filterListIter.MoveNext())
                                                            {
                                                                sStr = filterListIter.Current.Value;
                                                                if(sbActualValues.Length>0)
                                                                {
                                                                    if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                                        sbActualValues.AppendFormat(",{0}",sStr);
                                                                    else
                                                                    {
                                                                        Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                        sbActualValues.AppendFormat(",'{0}'",sStr);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                                        sbActualValues.AppendFormat("({0}",sStr);
                                                                    else
                                                                    {
                                                                        Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                        sbActualValues.AppendFormat("('{0}'",sStr);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // With SearchByID, the submitted FilterValue's ID
                                                            // attribute replaces its Value. For example, a value
                                                            // displayed as Sales with ID 12 contributes ('12')
                                                            // for a text field, or (12) for INTEGER.
                                                            if(bSearchByID)
                                                            {
                                                                sStr = filtercntrliter.Current.GetAttribute("ID","");
                                                                sStr = sStr.Replace("'","''");
                                                            }
                                                            if(sbActualValues.Length>0)
                                                            {
                                                                if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                                    sbActualValues.AppendFormat(",{0}",sStr);
                                                                else
                                                                {
                                                                    Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                    sbActualValues.AppendFormat(",'{0}'",sStr);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                                    sbActualValues.AppendFormat("({0}",sStr);
                                                                else
                                                                {
                                                                    Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                    sbActualValues.AppendFormat("('{0}'",sStr);
                                                                }
                                                            }
                                                        }

                                                    }
                                                    else
                                                    {
                                                        if(bSearchByID)
                                                        {
                                                            sStr = filtercntrliter.Current.GetAttribute("ID","");
                                                            sStr = sStr.Replace("'","''");
                                                        }
                                                        if(sbActualValues.Length>0)
                                                        {
                                                            if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                                sbActualValues.AppendFormat(",{0}",sStr);
                                                            else
                                                            {
                                                                Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                sbActualValues.AppendFormat(",'{0}'",sStr);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if(!string.IsNullOrEmpty(sFieldType) && sFieldType.ToUpper()=="INTEGER")
                                                                sbActualValues.AppendFormat("({0}",sStr);
                                                            else
                                                            {
                                                                Welbeza.ALSpecialCharHandling.EncodeSpecialCharacters(ref sStr);
                                                                sbActualValues.AppendFormat("('{0}'",sStr);
                                                            }
                                                        }

                                                    }
                                                }
                                                
                                                if(sbActualValues.Length>0)
                                                {
                                                    sbActualValues.Append(")");
                                                    sStr = sbActualValues.ToString();
                                                }
                                                if(!string.IsNullOrEmpty(sStr))
                                                    sFilterXML.Append(PreareFilterNode(sFilterID
                                                    ,sOperator
                                                    ,sExpression
                                                    ,sStr
                                                    ,sIsCaseSensitive
                                                    ,sRelationShip
                                                    ,sIsParent));
                                                break;
                                        }/*END OF SWITCH*/
                                }
                            }
                    }/*END OF WHILE*/
                    
                    

                    // The closing tag is added only on the parsed path, so the method returns
                    // either a complete FILTERLIST, possibly with no FILTER children, or null.
                    sFilterXML.Append("</FILTERLIST>");
                    sFilterListXML = sFilterXML.ToString();
                }
                return sFilterListXML;
            
            }
            catch(System.Exception ex)
            {
                throw ex;
            } 
        }

        /// <summary>
        /// Prepares a single Filter node as an Xml string
        /// </summary>
        /// <param name="FilterID">Identifier of the Filter</param>
        /// <param name="Operator">Operator of the Filter</param>
        /// <param name="Expression">Expression (field name) of the Filter</param>
        /// <param name="ExpressionValue">Value of the Expression</param>
        /// <param name="IsCaseSensitive">Case Sensitivity of the Filter</param>
        /// <param name="RelationShipName">Name of the Relationship</param>
        /// <param name="IsParent">Indicates whether the relationship is a parent one</param>
        /// <returns>The Filter Xml</returns>
        private string PreareFilterNode( string FilterID
            , string Operator
            , string Expression
            , string ExpressionValue
            , string IsCaseSensitive
            , string RelationShipName
            , string IsParent)
        {
            StringBuilder sbFilterNode = null;
            try
            {
	            sbFilterNode = new StringBuilder();
	            // The verbatim string keeps its line breaks and indentation, so that whitespace
	            // appears between the first four child elements of every FILTER. Values are
	            // substituted as raw text. For example, ID 1, operator IN, expression Status and
	            // value (1,2) give FILTERID 1, OPERATOR IN, EXPRESSION Status and EXPRESSIONVALUE
	            // (1,2).
	            sbFilterNode.AppendFormat(@"<FILTER>
	                                            <FILTERID>{0}</FILTERID>
	                                            <OPERATOR>{1}</OPERATOR>
	                                            <EXPRESSION>{2}</EXPRESSION>
	                                            <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>", FilterID, Operator, Expression, ExpressionValue);

                // Optional parts are left out rather than written empty. ISCASESENSITIVE needs a
                // non-empty flag, and RELATIONSHIPNAME needs a name; it gains an IsParent
                // attribute only when that value is also non-empty.
                if(!string.IsNullOrEmpty(IsCaseSensitive))
	                sbFilterNode.AppendFormat("<ISCASESENSITIVE>{0}</ISCASESENSITIVE>",IsCaseSensitive);
                if(!string.IsNullOrEmpty(RelationShipName))
                {
	                if(!string.IsNullOrEmpty(IsParent))
	                    sbFilterNode.AppendFormat("<RELATIONSHIPNAME IsParent='{1}'>{0}</RELATIONSHIPNAME>",RelationShipName,IsParent);
	                else
	                    sbFilterNode.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>",RelationShipName);
                }
                sbFilterNode.Append("</FILTER>");

                return sbFilterNode.ToString();
            }
            catch(System.Exception ex)
            {
                throw ex;
            }
        }

	    
	    
        /// <summary>
        /// Parses the Input Xml(Predefined Search Configuration Xml) and acquires values to be used in Predefined Search.
        /// </summary>
        /// <param name="iPredefinedConfigurationsNode">The XmlNode containing Predefined Search Configuration Xml.</param>
        /// <param name="oPredefineSearchInputXmlDoc">The XmlDoc containing required Predefined search attributes.</param>
        /// <returns>Success / Faliure</returns>
        public int PreparePredefinedInputXml ( XmlNode iPredefinedConfigurationsNode, XmlDocument oPredefineSearchInputXmlDoc)
        {
            // Each Configuration child of the input node becomes one PredefinedFilter, in document
            // order. The output has the PredefinedSearch/PredefinedFilters/PredefinedFilter/Filter
            // shape that PrepareSearchFilterXML selects from.
            XmlNodeList predefinedSearchNodeList = iPredefinedConfigurationsNode.SelectNodes("Configuration");

			// The root carries fixed style class names as attributes; these are constants and are
			// not read from configuration. oPredefineSearchInputXmlDoc must be empty, because this
			// element becomes its document element.
			XmlNode filterlistNode = oPredefineSearchInputXmlDoc.CreateElement("PredefinedSearch");
            //Added CSS values into the Document: Start
            ((XmlElement)filterlistNode).SetAttribute("CSSText","Text");

            ((XmlElement)filterlistNode).SetAttribute("CSSLabelText","LabelText");
            
            ((XmlElement)filterlistNode).SetAttribute("CSSSmallRedText","TextSmallRed");
            
            ((XmlElement)filterlistNode).SetAttribute("CSSTableColor","SectionBk");
            
            ((XmlElement)filterlistNode).SetAttribute("CSSValueText","FormInputArea");
            
            ((XmlElement)filterlistNode).SetAttribute("ButtonBackgroundCSS","");
            
            ((XmlElement)filterlistNode).SetAttribute("ButtonCSS","");
            
            ((XmlElement)filterlistNode).SetAttribute("ButtonSectionBarCSS","SectionBk");
            
            ((XmlElement)filterlistNode).SetAttribute("SmallButtonBackgroundCSS","ButtonMainSmall");
            
            ((XmlElement)filterlistNode).SetAttribute("SmallButtonCSS","ButtonTextMainSmall");
            //Added CSS values into the Document: End
			oPredefineSearchInputXmlDoc.AppendChild(filterlistNode);
			// The container's DisplayText and DisplayStatus are both the same fixed label.
			XmlNode Predefinedsearchlistnode = oPredefineSearchInputXmlDoc.CreateElement("PredefinedFilters");
			//Added CSS values into the Document: Start
            ((XmlElement)Predefinedsearchlistnode).SetAttribute("DisplayText","Predefined Filters");
            ((XmlElement)Predefinedsearchlistnode).SetAttribute("DisplayStatus","Predefined Filters");
            //Added CSS values into the Document: End
			filterlistNode.AppendChild(Predefinedsearchlistnode);
           int iFilterCntr=0;

            foreach(XmlNode thisNode in predefinedSearchNodeList)
            {
                iFilterCntr++;
                XmlElement parentFilterNode =oPredefineSearchInputXmlDoc.CreateElement("PredefinedFilter");

                // ID, Value and DisplayValue are copied from the Configuration element. Value is
                // the attribute that PrepareSearchFilterXML matches a SelectedFilter against.
                parentFilterNode.SetAttribute("ID",((XmlElement)thisNode).GetAttribute("ID"));

                parentFilterNode.SetAttribute("Value",((XmlElement)thisNode).GetAttribute("Value"));

                parentFilterNode.SetAttribute("DisplayValue",((XmlElement)thisNode).GetAttribute("DisplayValue"));

                parentFilterNode.SetAttribute("DisplayStatus","Yes");
				
                Predefinedsearchlistnode.AppendChild(parentFilterNode);

                // Target filters are written before related ones within each PredefinedFilter. A
                // Configuration without SearchTarget/SearchFilters/TargetObject passes a null
                // node, and PreparePredefineFilter throws on its first GetAttribute call.
                XmlNode sTargetFilterNode = thisNode.SelectSingleNode("SearchTarget/SearchFilters/TargetObject");
                PreparePredefineFilter( oPredefineSearchInputXmlDoc, parentFilterNode, sTargetFilterNode);
                XmlNodeList RelatedFilterNodeList;
                RelatedFilterNodeList=thisNode.SelectNodes("SearchTarget/SearchFilters/RelatedFilter");

                foreach(XmlNode RelatedFilterNode in RelatedFilterNodeList)
                {
                    PreparePredefineFilter(oPredefineSearchInputXmlDoc,parentFilterNode,RelatedFilterNode);
                }
                
            }
	
           return 0;
	}//end method

	/// <summary>
	/// Generates an Xml Document Representing the Search Layer.
	/// </summary>
	/// <param name="ParentDocumnet">Contains Xml Document Target</param>
	/// <param name="iPredefineFilterNode">Contains Filter Collection Node In Target Xml Document</param>
	/// <param name="iFilterNodeCollection">Contains Source Filter Collection Node</param>
	private void PreparePredefineFilter( XmlDocument ParentDocumnet, XmlElement iPredefineFilterNode, XmlNode iFilterNodeCollection)
	{
        //Added to Prepare FilterNode Name Atribute from Related Filter Attributes
        string sObjectName=((XmlElement)iFilterNodeCollection).GetAttribute("ObjectName");
        // The object name, object type and navigation path come from the container (TargetObject
        // or RelatedFilter) and are stamped on every Filter copied from it, so each output Filter
        // carries them without reference to its source group.
        string sObjectType=((XmlElement)iFilterNodeCollection).GetAttribute("ObjectType");
        
        foreach(XmlNode iNode in iFilterNodeCollection.SelectNodes("Filter"))
		{	
			XmlElement oFilterNode=ParentDocumnet.CreateElement("Filter");
			
			string sUIType="";
            
			//Duplicating the Attributes
			//Value is being assigned by default to retain the availability
			oFilterNode.SetAttribute("ObjectName", sObjectName);
            oFilterNode.SetAttribute("ObjectType", sObjectType);
                oFilterNode.SetAttribute("NavigationPath",((XmlElement)iFilterNodeCollection).GetAttribute("NavigationPath"));
			//End Of Duplicating Attributes 
			
			foreach (XmlNode attribute in ((XmlElement)iNode).Attributes)
			{
				// All of the source Filter's attributes are copied after the container attributes,
				// so a Filter attribute with the same name overrides them. The switch only records
				// UIType for the branch below; the DisplayText case writes the name DisplayText
				// whatever casing the source used.
				switch(attribute.Name.ToUpper())
				{
					case "DISPLAYTEXT":
						oFilterNode.SetAttribute("DisplayText",attribute.InnerText);
                        continue;
					case "UITYPE":
						 sUIType=attribute.InnerText;
						oFilterNode.SetAttribute(attribute.Name, attribute.InnerText);
                        continue;
					case "NAME":
						string sExpression=attribute.InnerText;
						oFilterNode.SetAttribute(attribute.Name,attribute.InnerText);
						continue;
				}
                oFilterNode.SetAttribute(attribute.Name,attribute.InnerText);
            }
			// The configured FilterValueList, if there is one, is imported unchanged at the end
			// unless the LISTBOX branch builds a replacement list.
			XmlNode iActualFilterValues=iNode.SelectSingleNode("FilterValueList");
			bool isFilterValues=false;
			XmlElement eFilterValueList=null;
			switch(sUIType.ToUpper())
			{
                // DATEMACRO copies the DateMacro child element, deep, into the output filter, and
                // does nothing when there is no such child.
                case "DATEMACRO":
                     XmlNode DateMacroNode = iNode.SelectSingleNode("DateMacro");
                    if(DateMacroNode != null)
                        oFilterNode.AppendChild(ParentDocumnet.ImportNode(DateMacroNode,true));
                    break;

				// NAMEDHIERARCHY sets a URL attribute. Its base is the configured
				// NamedHierarchyURL when present, or otherwise a tree page path under the tenant
				// name. In both cases a query follows carrying tenant, session, user, language,
				// the NamedHierarchyID attribute and multi-select mode. The configured
				// FilterValueList is still imported afterwards.
				case "NAMEDHIERARCHY":
					System.Text.StringBuilder sbNamedHierarchyUrl = new StringBuilder();
                    if(((XmlElement)iNode).GetAttribute("NamedHierarchyURL")!="")
                    {
                        sbNamedHierarchyUrl.Append(((XmlElement)iNode).GetAttribute("NamedHierarchyURL"));
                        sbNamedHierarchyUrl.AppendFormat("?TenantName={0}&SessionID={1}&SELECTIONMODE=MultiSelect&NamedHierarchyID={4}&UserID={2}&Language={3}&SelectedValueDisplayLayout=",base.TenantName,base.SessionID,base.UserID,base.CurrentLanguage, ((XmlElement)iNode).GetAttribute("NamedHierarchyID"), base.TenantName);
                        oFilterNode.SetAttribute("URL",sbNamedHierarchyUrl.ToString());
                        break;
                    }
                    sbNamedHierarchyUrl.AppendFormat("/{5}/Common/ASPX/tree.aspx?TenantName={0}&SessionID={1}&SELECTIONMODE=MultiSelect&NamedHierarchyID={4}&UserID={2}&Language={3}&SelectedValueDisplayLayout=",base.TenantName,base.SessionID,base.UserID,base.CurrentLanguage, ((XmlElement)iNode).GetAttribute("NamedHierarchyID"), base.TenantName);
                    oFilterNode.SetAttribute("URL",sbNamedHierarchyUrl.ToString());
                    break;
				// LISTBOX builds its own value list only when IsStaticValueList is exactly No (the
				// comparison is case-sensitive). Any other value, including a missing attribute,
				// keeps the configured list.
				case "LISTBOX":
					//Should display values in Dropdown to selected None
					if(!((XmlElement)iNode).GetAttribute("IsStaticValueList").Equals("No"))
						break;
				    string sNodeIDName = "NamedHierarchyID";
				    ALCommon oALCommon = new ALCommon();
                    string sNHID = null;
                    string sInputxml = null;
                    string sOutputXml = null;
                    String sError = "";
					eFilterValueList=ParentDocumnet.CreateElement("FilterValueList");
					XmlElement eFilterValue = ParentDocumnet.CreateElement("FilterValue");
					XmlElement eValue = ParentDocumnet.CreateElement("Value");

					// A leading None entry with ID 0 is prepared. Its Value comes from
					// FillNoneValue, or is empty when that is absent. Its display text comes from
					// FileNoneText and defaults to None; it is set as inner XML, so markup in it
					// is kept.
					string sFileNoneValue=((XmlElement)iNode).GetAttribute("FillNoneValue");
					if(string.IsNullOrEmpty(sFileNoneValue))
						eValue.InnerText="";
					else
						eValue.InnerText=sFileNoneValue;

					XmlElement eDisplayValue = ParentDocumnet.CreateElement("DisplayValue");
					string sFileNoneText=((XmlElement)iNode).GetAttribute("FileNoneText");
					if(string.IsNullOrEmpty(sFileNoneText))
						eDisplayValue.InnerText="None";
					else
						eDisplayValue.InnerXml=sFileNoneText;

					eFilterValue.AppendChild(eValue);
					eFilterValue.AppendChild(eDisplayValue);
					eFilterValue.SetAttribute("ID", "0");
					// The YES default is overwritten by GetAttribute, which yields an empty string
					// when FillNone is absent. The None entry is therefore added unless FillNone
					// is NO in any case.
					string sFillNone="YES";
					sFillNone=((XmlElement)iNode).GetAttribute("FillNone");
					if(sFillNone.ToUpper()!="NO")
                        eFilterValueList.AppendChild(eFilterValue);
                    // With a NamedHierarchyID attribute, the entries come from
                    // NHFacade.GetChildvalues, using the same session, user, tenant and language.
                    // A non-empty error text aborts with an exception. Each NAMEDHIERARCHYVALUE
                    // then adds a FilterValue whose ID is its NAMEDHIERARCHYID and whose Value and
                    // DisplayValue are both its NAME.
                    if (iNode.Attributes.GetNamedItem(sNodeIDName) != null)
                    {
                        sNHID = iNode.Attributes.GetNamedItem(sNodeIDName).Value;

                        NHFacade oNHFacade = new NHFacade(base.SessionID.ToString(), base.UserID.ToString(), base.TenantName, base.CurrentLanguage);
                        sError = oNHFacade.GetChildvalues(sNHID, false, ref sOutputXml);

                        if (sError != "" && sError != null)
                        {
                            throw (new Exception("GetNamedHierarchy call Failed \n InputXml : " + sInputxml + "\n ErrorMessage : " + sError));
                        }
                        XmlDocument oDocument = new XmlDocument();
                        oDocument.LoadXml(sOutputXml);
                        XmlNodeList NodeList = oDocument.SelectNodes("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");
                        XmlNode oFilterValuesNode = null;
                        string sFilterVal = "";
                        
                        // The first configured FilterValue/Value, if any, is the default
                        // selection: hierarchy entries whose NAME equals it exactly get
                        // IsSelected="True". If names repeat, every matching entry is marked.
                        if (iActualFilterValues != null)
                        {
                            oFilterValuesNode = iActualFilterValues.SelectSingleNode("FilterValue/Value");
                            if (oFilterValuesNode != null)
                            {
                                sFilterVal = oFilterValuesNode.InnerText;
                            }
                        }

                        foreach (XmlNode oNodes in NodeList)
                        {
                            XmlElement oFilValue = ParentDocumnet.CreateElement("FilterValue");
                            
                            string sID = oNodes.SelectSingleNode("NAMEDHIERARCHYID").InnerText;
                            string sNodeName = oNodes.SelectSingleNode("NAME").InnerText;
                            
                            oFilValue.SetAttribute("ID", sID);
                            XmlElement eValue1 = ParentDocumnet.CreateElement("Value");
                            eValue1.InnerText = sNodeName;
                            XmlElement eDisplayValue1 = ParentDocumnet.CreateElement("DisplayValue");
                            eDisplayValue1.InnerText = sNodeName;
                            oFilValue.AppendChild(eValue1);
                            oFilValue.AppendChild(eDisplayValue1);
                            if (sFilterVal == sNodeName)
                                oFilValue.SetAttribute("IsSelected", "True");

                            eFilterValueList.AppendChild(oFilValue);
                        }
                    }
                    // This flag is set even when there is no NamedHierarchyID, so the built list
                    // replaces the configured one even if it holds only the None entry or nothing
                    // at all.
                    isFilterValues=true;
                    break;
			}//end of switch

			//Preparing filter value list depending upon situation
			if(isFilterValues)
				oFilterNode.AppendChild(eFilterValueList);
			else if(iActualFilterValues!=null)
				oFilterNode.AppendChild(ParentDocumnet.ImportNode(iActualFilterValues,true));
        
            iPredefineFilterNode.AppendChild(oFilterNode);
			
		}//end of foreach
	}//end of method
	

	/// <summary>
	/// Generates the XML for List Node For the Master XML
	/// </summary>
	/// <param name="SearchInputXML">Search Intput XML</param>
	/// <param name="ConfigurationNode">Configuration Node</param>
	/// <param name="ListConfigXMLNode">List Configuration XML Node</param>
	public void  PrepareListXml(XmlNode ConfigurationNode, XmlNode SearchInputXML,out XmlNode ListConfigXMLNode)
	{
        XmlDocument ListDoc = null;//XMLList document to be prepared
        XmlNode DisplayLayout = null;//DisplayLayout node to access List sub node
        XmlNode HeaderNode = null;//Header Node to prepare Header Subdocument
        XmlNode DataNode = null;//Data Node to prepare Data Subdocument
        XmlNode GroupSubNode = null;//Group Node
        XmlNode RowSubNode1 = null;//to populate tags of TempSearchResult node from Search Record
        XmlNode RowSubNode = null;//Row Node
        XmlNode UrlParamNode = null;
        int RowIndex = 0;
        bool WithMantainanceChild = false;

        //RowIdentifierField Node
        XmlElement TempRowIdentifierField = null;
        XmlNode tempSortOrderClause = null;
        string SortColoum = null;
        string SortOrder = null;


        // ConfigurationNode must contain Configuration/DisplayLayout with a List child, and List
        // must contain a Header, because these are dereferenced without null checks here and in
        // PrepareListHeader.
        DisplayLayout = ConfigurationNode.SelectSingleNode("Configuration/DisplayLayout");

        // The first OrderClause/Column anywhere under List supplies the sort column and direction
        // for SetProperOrderAttribute, and it must have both Name and OrderType. Without an
        // OrderClause, both values stay null and rows are numbered in document order.
        if (DisplayLayout.SelectNodes("List/descendant::OrderClause").Count > 0)
        {
            tempSortOrderClause = DisplayLayout.SelectSingleNode("List/descendant::OrderClause/Column");
            SortColoum = tempSortOrderClause.Attributes.GetNamedItem("Name").Value;
            SortOrder = tempSortOrderClause.Attributes.GetNamedItem("OrderType").Value;
        }

        ListDoc = new XmlDocument();
        XmlElement ListNode = ListDoc.CreateElement("List");

        XmlNode ListSubNode = DisplayLayout.SelectSingleNode("List");
        // List attributes are copied, with Title (in any case) renamed to Name.
        foreach (XmlNode Attribute in ListSubNode.Attributes)
        {
            if (Attribute.Name.ToUpper() == "TITLE")
                ListNode.SetAttribute("Name", Attribute.InnerText);
            else
                ListNode.SetAttribute(Attribute.Name, Attribute.InnerText);
        }

        ListDoc.AppendChild(ListNode);

        //Preparing Header Tag
        HeaderNode = ListDoc.CreateElement("Header");

        // The header is built and attached to the List element before any row is built.
        // PrepareListRow reads the header's Column definitions, and it reads SelectionType through
        // a query from the document root, which can only find the Header once it is in the tree.
        PrepareListHeader(ListDoc, ConfigurationNode, HeaderNode);

        ListNode.AppendChild(HeaderNode);

        DataNode = ListDoc.CreateElement("Data");
        GroupSubNode = ListDoc.CreateElement("Group");


        //Adding to list node
        if (SearchInputXML != null)
        {

            // Search results are the children of SearchInputXML's first child, one record each. A
            // SearchInputXML with no child throws at this point.
            if (SearchInputXML.FirstChild.ChildNodes.Count > 0)
            {
                foreach (XmlNode SingleSearchRecord in SearchInputXML.FirstChild.ChildNodes)
                {
                    RowSubNode1 = null;
                    RowSubNode1 = ListDoc.CreateElement("TempSearchRecNode");
                    // Each record is rebuilt inside a TempSearchRecNode wrapper in ListDoc.
                    // Lookups therefore start one level above the record, and PrepareListRow can
                    // remove nodes from this copy without changing the caller's results.
                    RowSubNode1.InnerXml = "<" + SingleSearchRecord.Name + ">" + SingleSearchRecord.InnerXml + "</" + SingleSearchRecord.Name + ">";
                    // One record can yield several rows. PrepareListRow returns true after
                    // removing a repeated object element from the copy, so the loop runs again
                    // with the next occurrence. For example, a record with two CONTACT elements
                    // gives one row from the first, which is then removed, and a second row from
                    // the other, after which no repeat remains.
                    do
                    {

                        RowIndex++;

                        RowSubNode = null;
                        // Every row starts with Order="0", and SetProperOrderAttribute relies on
                        // that value to find rows it has not numbered yet.
                        RowSubNode = ListDoc.CreateElement("Row");

                        //Create row identifier Field for Genration of Search Keys
                        ((XmlElement)RowSubNode).SetAttribute("Order", "0");

                        WithMantainanceChild = PrepareListRow(ListDoc, RowSubNode1, HeaderNode, RowSubNode);
                        // A row with no columns, which happens only when the header has none, is
                        // dropped and the row count is rolled back.
                        if (RowSubNode.ChildNodes.Count != 0)
                            GroupSubNode.AppendChild(RowSubNode);
                        else
                            RowIndex--;
                    }
                    while (WithMantainanceChild == true);

                }
            }

            // Ordering runs only when results were supplied. With a null SearchInputXML the group
            // stays empty and NumberOfRows is 0.
            SetProperOrderAttribute(SortColoum, SortOrder, GroupSubNode);
        }

        ((XmlElement)GroupSubNode).SetAttribute("Value", "None");
        ((XmlElement)GroupSubNode).SetAttribute("EndRow", RowIndex.ToString());
        DataNode.AppendChild(GroupSubNode);
        ((XmlElement)DataNode).SetAttribute("GroupLevel", "1");
        // RowIndex counts only the rows kept, so NumberOfRows and the group's EndRow both equal
        // the number of Row elements in the single group, which has Value None and GroupLevel 1.
        ListNode.SetAttribute("NumberOfRows", RowIndex.ToString());
        ListNode.AppendChild(DataNode);


        // UrlParam children are removed from the header only after all rows are built, because
        // PrepareListRow reads them from these header columns to build each row's link.
        foreach (System.Xml.XmlNode ColumnNode in HeaderNode.SelectNodes("Column"))
        {
            UrlParamNode = ColumnNode.SelectSingleNode("UrlParam");
            if (UrlParamNode != null) UrlParamNode.ParentNode.RemoveChild(UrlParamNode);
        }


        // In the same way, USERNAME and USERNAMEWITHURL become Text and TextUrl only after the
        // rows have used the original types to format user names.
        foreach (XmlNode LookupCol in HeaderNode.SelectNodes("Column"))
        {
            string UIType = ((XmlElement)LookupCol).GetAttribute("UIType");
            switch (UIType.ToUpper())
            {
                case "USERNAME":
                    ((XmlElement)LookupCol).SetAttribute("UIType", "Text");
                    break;
                case "USERNAMEWITHURL":
                    ((XmlElement)LookupCol).SetAttribute("UIType", "TextUrl");
                    break;
            }
        }




        // The List element is returned while still owned by ListDoc, so a caller placing it in
        // another document has to import it there.
        ListConfigXMLNode = ListDoc.FirstChild;


    }

    /// <summary>
    /// Numbers a group's Row elements through their Order attribute. When a sort column and order
    /// are given and every row's value in that column parses as an unsigned 64-bit integer, rows
    /// are ranked by that value; otherwise they are numbered in document order.
    /// </summary>
    private void SetProperOrderAttribute( string SortColoum, string SortOrder ,XmlNode GroupNode)
    {
        //This funtion assigns proper Order attribute to the Row Nodes
        //after Sorting on the basis Defined in layout

        XmlNode TempNode = null;
        XmlNode parentNode = null;
        int NoOfChild = GroupNode.ChildNodes.Count;
        // There is one slot per row for the parsed sort values. Because the type is UInt64,
        // negative or fractional values fail to parse and lead to the document-order numbering.
        UInt64[] ValCol = new UInt64[NoOfChild];
        int i;
        XmlNodeList childnodelist = GroupNode.ChildNodes;
        int cnt = 0;
        StringBuilder XPATH = null;

        if (SortColoum != null && SortOrder != null)
        {
            XPATH = new StringBuilder();
            XPATH.AppendFormat("Column[@Name='{0}']", SortColoum);

            foreach (XmlNode ChildNode in childnodelist)
            {
                // Scanning stops at the first row that lacks the sort column or holds text that
                // does not parse, which leaves cnt below the row count.
                if (ChildNode.SelectSingleNode(XPATH.ToString()) == null) break;

                if (!UInt64.TryParse(ChildNode.SelectSingleNode(XPATH.ToString()).InnerText, out ValCol[cnt])) break;

                cnt++;
            }

            // When parsing stopped early, the rows get consecutive Order numbers in document
            // order, counting on from cnt.
            if (childnodelist.Count != cnt)
            {
                foreach (XmlNode ChildNode in childnodelist)
                {
                    cnt++;
                    ((XmlElement)ChildNode).SetAttribute("Order", cnt.ToString());
                }
                return;
            }

            // After sorting, each value is matched back to a row still at Order 0. Once a row is
            // renumbered it no longer matches, so duplicate values go to different rows. For
            // example, rows holding 30, 10 and 20 sort to 10, 20, 30, and ascending order gives
            // those rows Order 3, 1 and 2.
            Array.Sort(ValCol);

            if (SortOrder.ToUpper() == "ASCENDING")
            {
                for (i = 1; i <= NoOfChild; i++)
                {
                    XPATH.Remove(0, XPATH.Length);
                    XPATH.AppendFormat("Row[@Order='0']/Column[@Name='{0}' and text()='{1}']", SortColoum,ValCol[i - 1].ToString());
                    TempNode = GroupNode.SelectSingleNode(XPATH.ToString());
                    parentNode = TempNode.ParentNode;
                    parentNode.Attributes.GetNamedItem("Order").Value = i.ToString();
                }
            }
            else
            {
                // Any SortOrder other than ASCENDING (in any case) gives the largest value Order
                // 1. Walking the sorted array from its end, position i receives NoOfChild - i + 1,
                // so the rows holding 30, 10 and 20 get 1, 3 and 2.
                for (i = NoOfChild; i >= 1; i--)
                {

                    XPATH.Remove(0, XPATH.Length);
                    XPATH.AppendFormat("Row[@Order='0']/Column[@Name='{0}' and text()='{1}']", SortColoum, ValCol[i - 1].ToString());
                    TempNode = GroupNode.SelectSingleNode(XPATH.ToString());
                    parentNode = TempNode.ParentNode;
                    parentNode.Attributes.GetNamedItem("Order").Value = (NoOfChild - i + 1).ToString();

                }
            }
        }
        else
        {
            // Without a sort column or sort order, rows are numbered 1, 2, 3 and so on in document
            // order.
            foreach (XmlNode ChildNode in childnodelist)
            {
                cnt++;
                ((XmlElement)ChildNode).SetAttribute("Order", cnt.ToString());
            }
        }



    }

    /// <summary>
    /// Fills the Header element. It copies the configured Header attributes, then adds Column
    /// elements for the target object columns, then for each RelatedEntity, then for each
    /// RelatedFacet. Because PrepareListRow walks these columns in order, every row follows the
    /// same sequence.
    /// </summary>
    private void PrepareListHeader(XmlDocument ParentDocumnet, XmlNode ConfigurationNode, XmlNode ParamHeaderNode)
    {

        XmlNodeList RelatedEntityColumns = null;
        XmlNodeList RelatedFacetColumns = null;

        XmlNode DisplayColumns = null;

        XmlNode ColumnInformation = ConfigurationNode.SelectSingleNode("Configuration/DisplayLayout/List/Header");
        // Configuration/DisplayLayout/List/Header must exist. Its attributes, including any
        // SelectionType and SelectionColumnName that PrepareListRow reads, are copied as they are.
        foreach (XmlNode Attrib in ColumnInformation.Attributes)
        {
            ((XmlElement)ParamHeaderNode).SetAttribute(Attrib.Name, Attrib.InnerText);
        }

        DisplayColumns = ConfigurationNode.SelectSingleNode("Configuration/DisplayLayout/List/DisplayColumns/TargetObject");
        if (DisplayColumns != null)
        {
            PrepareHeaderColumns(ParentDocumnet, ParamHeaderNode, DisplayColumns.SelectNodes("Column"), ((XmlElement)DisplayColumns).GetAttribute("ObjectName"), ((XmlElement)DisplayColumns).GetAttribute("NavigationPath"));
        }



        RelatedEntityColumns = ConfigurationNode.SelectNodes("Configuration/DisplayLayout/List/DisplayColumns/RelatedEntities/RelatedEntity");
        if (RelatedEntityColumns != null)
        {
            foreach (XmlNode RelatedEntity in RelatedEntityColumns)
            {
                PrepareHeaderColumns(ParentDocumnet, ParamHeaderNode, RelatedEntity.SelectNodes("Column"), ((XmlElement)RelatedEntity).GetAttribute("ObjectName"), ((XmlElement)RelatedEntity).GetAttribute("NavigationPath"));
            }
        }

        RelatedFacetColumns = ConfigurationNode.SelectNodes("Configuration/DisplayLayout/List/DisplayColumns/RelatedFacets/RelatedFacet");
        if (RelatedFacetColumns != null)
        {
            foreach (XmlNode RelatedFacet in RelatedFacetColumns)
            {
                PrepareHeaderColumns(ParentDocumnet, ParamHeaderNode, RelatedFacet.SelectNodes("Column"), ((XmlElement)RelatedFacet).GetAttribute("ObjectName"), ((XmlElement)RelatedFacet).GetAttribute("NavigationPath"));
            }
        }

    }


	/// <summary>
	/// Copies each configured Column as a new element with all its attributes, a rebuilt UrlParam
	/// and an imported JavaScriptParam. It then stamps the ObjectName of the source group, which
	/// PrepareListRow uses to find the record element holding the column's value.
	/// </summary>
	private void PrepareHeaderColumns(XmlDocument ParentDocumnet, XmlNode HeaderNode, XmlNodeList ColumnsList, string ObjectName, string NavigationPath)
	{
	    
        XmlElement tempColumn = null;
        XmlElement tempUrlParamColumn = null;
        XmlElement tempParamNode = null;
        XmlNode ServerValidationNode = null;

        foreach (XmlNode SingleColumn in ColumnsList)
        {
            tempColumn = null;
            tempColumn = ParentDocumnet.CreateElement("Column");
            foreach (XmlNode Attrib in SingleColumn.Attributes)
            {
                tempColumn.SetAttribute(Attrib.Name, Attrib.InnerText);
            }

            // UrlParam is rebuilt to hold only Param elements and their attributes, which are the
            // parameter definitions PrepareURL reads.
            if (SingleColumn.SelectSingleNode("UrlParam") != null)
            {
                tempUrlParamColumn = null;
                tempUrlParamColumn = ParentDocumnet.CreateElement("UrlParam");

                foreach (XmlNode SingleParam in SingleColumn.SelectNodes("UrlParam/Param"))
                {
                    tempParamNode = null;
                    tempParamNode = ParentDocumnet.CreateElement("Param");
                    foreach (XmlNode Attrib in SingleParam.Attributes)
                    {
                        tempParamNode.SetAttribute(Attrib.Name, Attrib.InnerText);
                    }
                    tempUrlParamColumn.AppendChild(tempParamNode);
                }

                tempColumn.AppendChild(tempUrlParamColumn);
            }

            if (SingleColumn.SelectSingleNode("JavaScriptParam") != null)
            {
                // JavaScriptParam is imported deep into the header document, because a node from
                // the configuration document cannot be appended to another document directly.
                ServerValidationNode = ParentDocumnet.ImportNode(SingleColumn.SelectSingleNode("JavaScriptParam"), true);
                tempColumn.AppendChild(ServerValidationNode);
            }
            
            
            // ObjectName is set from the group after the attribute copy, so it overrides any
            // ObjectName the column itself carried.
            tempColumn.SetAttribute("ObjectName", ObjectName);
            //Moving Dropdown values to client a level up
            XmlNode AttributeNode =SingleColumn.Attributes.GetNamedItem("UIType");
            // For a UIType of exactly DropDownList, the column's inner XML is replaced with the
            // source column's whole inner XML. This discards the UrlParam and JavaScriptParam
            // children just added and carries the dropdown values up into the header.
            if(AttributeNode!=null && AttributeNode.Value.ToString()=="DropDownList")
            {
                tempColumn.InnerXml=SingleColumn.InnerXml;
            }
            HeaderNode.AppendChild(tempColumn);

        }


	}


    /// <summary>
    /// Builds one Row from one result record. For each header Column, it finds the record element
    /// named by the column's ObjectName, formats the field according to UIType, and sets
    /// SelectionValue or Selected on the row when the column is the selection column. It returns
    /// true when some column's object element occurs more than once at its level, after removing
    /// that element so that the next call sees the next occurrence.
    /// </summary>
    private bool PrepareListRow(XmlDocument ParentDocumnet, XmlNode SearchRecord, XmlNode ParamHeaderNode, XmlNode ListRow)
    {
        XmlNode Searchoption = null;
        XmlNode SearchResultElement = null;
        XmlNode SearchResultElementTemp = null;
        XmlNode SearchResultChildElement = null;
        XmlNode UrlParamNode = null;
        XmlElement tempColumn = null;

        XmlNode oJavaScriptParamNode = null;
        XmlAttribute oSelectionValueAttribute = null;
        XmlAttribute oSelectedAttribute=null;
        string SelectionColumnName = null;
        string UrlName = null;
        string JavaScriptParameters = null;

        string ColumnName = null;
        string Value = null;
        string UIType = null;
        string UIAppendToURL = null;
        string URLType = null;
        string Day = null;
        string Month = null;
        string Year = null;
        string Hours = null;//for Date time
        string Minutes = null;
        string Seconds = null;
        XmlNode DayNode = null;
        XmlNode MonthNode = null;
        XmlNode YearNode = null;
        XmlNode HourNode = null;
        XmlNode MinuteNode = null;
        XmlNode SecondNode = null;

        bool MultipleValuesEncountered = false;
        bool MultipleValuesPresentAtAnyLevel = false;

        // When GetConfiguredDateFormat is set, GetConfigurationXMLPath is called for the tenant's
        // Formats once for every row built.
        if (GetConfiguredDateFormat)
        {
            ALSolutionCommon.GetConfigurationXMLPath(base.TenantName, "", "", "Formats");

        }

        // A CheckBox header takes precedence over a RadioButton one. When either is found, its
        // SelectionColumnName attribute must exist; it is trimmed and upper-cased for comparison
        // with each column name below.
        Searchoption = ParentDocumnet.SelectSingleNode("List/Header[@SelectionType='CheckBox']");

        //if columns are configured with checkboxes then only select column will be present and not selection type.
        if (Searchoption == null)
            Searchoption = ParentDocumnet.SelectSingleNode("List/Header[@SelectionType='RadioButton']");


        if (Searchoption != null)
        {
            SelectionColumnName = Searchoption.Attributes["SelectionColumnName"].Value.Trim().ToUpper();
        }


        // Every header Column yields exactly one Column in the row, even when no data is found, so
        // rows stay aligned with the header. Only the Name attribute is certain to be set.
        foreach (XmlNode SingleNode in ParamHeaderNode.SelectNodes("Column"))
        {
            tempColumn = null;
            tempColumn = ParentDocumnet.CreateElement("Column");
            ColumnName = ((XmlElement)SingleNode).GetAttribute("Name");
            tempColumn.SetAttribute("Name", ColumnName);

            // The flag returned here applies only to this column's object. The any-level flag
            // records that some column found a repeat, and SearchResultElementTemp keeps the last
            // repeated element found, which is the one removed at the end.
            MultipleValuesEncountered =
            IsObjectElementPresent(SearchRecord, ((XmlElement)SingleNode).GetAttribute("ObjectName").ToString(), ref SearchResultElement);

            if (MultipleValuesEncountered)
            {
                MultipleValuesPresentAtAnyLevel = MultipleValuesEncountered;
                SearchResultElementTemp = SearchResultElement;
            }

            if (SearchResultElement != null)
            {
                // The field type is read from an attribute spelled FIELDTYPE in upper case. For
                // FILE or BINDER, the value comes from GetFile instead of a child element of the
                // record.
                SearchResultChildElement = GetColumnNode(SearchResultElement, ColumnName, ((XmlElement)SingleNode).GetAttribute("FIELDTYPE"));
                if (SearchResultChildElement != null)
                {
                    UIType = ((XmlElement)SingleNode).GetAttribute("UIType");
                    switch (UIType.ToUpper())
                    {
                        case "PERCENTDONE":
                            tempColumn.InnerText = SearchResultChildElement.InnerXml;
                            Value = SearchResultChildElement.InnerText;
                            break;
                        // Link columns: a non-empty StaticImagePath replaces the cell text with a
                        // tenant-rooted image path. A Url attribute or a JavaScript URLType then
                        // adds a Url attribute. JAVASCRIPT builds Javascript:Name(args).
                        // JAVASCRIPTWITHURL passes the arguments and then the quoted Url plus
                        // query plus AppendToURL. Any other type uses the Url, then the encrypted
                        // query from PrepareURL, then AppendToURL.
                        case "TEXTURL":
                        case "IMAGEURL":

                            UIAppendToURL = ((XmlElement)SingleNode).GetAttribute("AppendToURL");
                            URLType = ((XmlElement)SingleNode).GetAttribute("URLType");
                            if (((XmlElement)SingleNode).GetAttribute("StaticImagePath") != "")
                                tempColumn.InnerText = "/" + base.TenantName + "/" + ((XmlElement)SingleNode).GetAttribute("StaticImagePath").ToString();
                            else
                                tempColumn.InnerText = SearchResultChildElement.InnerXml;

                            if (((XmlElement)SingleNode).GetAttribute("Url") != "" || URLType.ToUpper() == "JAVASCRIPT" || URLType.ToUpper() == "JAVASCRIPTWITHURL")
                            {

                                UrlParamNode = null;

                                switch (URLType.ToUpper())
                                {
                                    case "JAVASCRIPT":
                                        oJavaScriptParamNode = SingleNode.SelectSingleNode("JavaScriptParam");
                                        if (oJavaScriptParamNode != null)
                                        {
                                            JavaScriptParameters = GetParamValueForJavaScript(ColumnName, oJavaScriptParamNode, SearchRecord);
                                        }
                                        else
                                        {
                                            JavaScriptParameters = "";
                                        }
                                        tempColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)SingleNode).GetAttribute("JavaScriptName") + "(" + JavaScriptParameters + ");");
                                        break;
                                    case "JAVASCRIPTWITHURL":
                                        oJavaScriptParamNode = SingleNode.SelectSingleNode("JavaScriptParam");
                                        if (oJavaScriptParamNode != null)
                                        {
                                            JavaScriptParameters = GetParamValueForJavaScript(ColumnName, oJavaScriptParamNode, SearchRecord);
                                        }
                                        else
                                        {
                                            JavaScriptParameters = "";
                                        }

                                        UrlParamNode = SingleNode.SelectSingleNode("UrlParam");
                                        if (UrlParamNode != null)
                                        {
                                            UrlName = PrepareURL(UrlParamNode, SearchRecord);
                                        }
                                        else
                                        {
                                            UrlName = "";
                                        }
                                        if (JavaScriptParameters == "")
                                            tempColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)SingleNode).GetAttribute("JavaScriptName") + "('" + ((XmlElement)SingleNode).GetAttribute("Url") + UrlName + UIAppendToURL + "');");
                                        else
                                            tempColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)SingleNode).GetAttribute("JavaScriptName") + "(" + JavaScriptParameters + ",'" + ((XmlElement)SingleNode).GetAttribute("Url") + UrlName + UIAppendToURL + "');");
                                        break;
                                    default:
                                        UrlParamNode = SingleNode.SelectSingleNode("UrlParam");
                                        if (UrlParamNode != null)
                                        {
                                            UrlName = PrepareURL(UrlParamNode, SearchRecord);
                                        }
                                        else
                                        {
                                            UrlName = "";
                                        }

                                        tempColumn.SetAttribute("Url", ((XmlElement)SingleNode).GetAttribute("Url") + UrlName + UIAppendToURL);

                                        break;

                                }

                                // The selection value of a link column is the Url followed by the
                                // encrypted query, without AppendToURL.
                                Value = ((XmlElement)SingleNode).GetAttribute("Url") + UrlName;
                            }
                            break;
                        // Once a DAY child exists, MONTH and YEAR are required. Single-digit parts
                        // are zero-padded and the month becomes its English name, so month 3 and
                        // day 7 give March/07/ followed by the year. H:M:S is added only when all
                        // three time parts are non-empty. Without a DAY child, the raw text is
                        // shown.
                        case "DATE":
                        case "ALDATE":
                            DayNode = SearchResultChildElement.SelectSingleNode("DAY");
                            if (DayNode != null)
                            {
                                MonthNode = SearchResultChildElement.SelectSingleNode("MONTH");
                                YearNode = SearchResultChildElement.SelectSingleNode("YEAR");
                                HourNode = SearchResultChildElement.SelectSingleNode("HOUR");
                                MinuteNode = SearchResultChildElement.SelectSingleNode("MINUTE");
                                SecondNode = SearchResultChildElement.SelectSingleNode("SECOND");
                                Day = DayNode.InnerText;
                                Month = MonthNode.InnerText;
                                Year = YearNode.InnerText;

                                Hours = Minutes = Seconds = null;
                                if (HourNode != null)
                                {
                                    Hours = HourNode.InnerText;
                                }
                                if (MinuteNode != null)
                                {
                                    Minutes = MinuteNode.InnerText;
                                }
                                if (SecondNode != null)
                                {
                                    Seconds = SecondNode.InnerText;
                                }
                                if (Day.Trim().Length == 1)
                                    Day = "0" + Day;
                                if (Month.Trim().Length == 1)
                                    Month = "0" + Month;
                                if (Year.Trim().Length == 1)
                                    Year = "0" + Year;
                                Month = GetMonthName(Month);
                                if (string.IsNullOrEmpty(Hours) || string.IsNullOrEmpty(Minutes) || string.IsNullOrEmpty(Seconds))
                                {
                                    Value = Month + "/" + Day + "/" + Year;
                                }
                                else
                                {
                                    Value = Month + "/" + Day + "/" + Year + " " + Hours + ":" + Minutes + ":" + Seconds;
                                }
                                tempColumn.InnerText = Value;
                                tempColumn.SetAttribute("Day", Day);
                                tempColumn.SetAttribute("Month", Month);
                                tempColumn.SetAttribute("Year", Year);

                                if (Hours != "")
                                {
                                    tempColumn.SetAttribute("Hours", Hours);
                                    tempColumn.SetAttribute("Minutes", Minutes);
                                    tempColumn.SetAttribute("Seconds", Seconds);
                                }

                            }
                            else
                            {
                                tempColumn.InnerText = SearchResultChildElement.InnerText;
                                Value = SearchResultChildElement.InnerText;
                            }
                            break;
                        // JCALENDAR stores the padded numeric parts as attributes before the month
                        // is converted, so the Month attribute stays numeric (03) while the text
                        // reads 07 March followed by the year. Without a DAY child, the cell is
                        // left empty.
                        case "JCALENDAR":
                            DayNode = SearchResultChildElement.SelectSingleNode("DAY");
                            if (DayNode == null)
                                break;
                            MonthNode = SearchResultChildElement.SelectSingleNode("MONTH");
                            YearNode = SearchResultChildElement.SelectSingleNode("YEAR");
                            Day = DayNode.InnerText;
                            Month = MonthNode.InnerText;
                            Year = YearNode.InnerText;

                            if (Day.Trim().Length == 1)
                                Day = "0" + Day;
                            if (Month.Trim().Length == 1)
                                Month = "0" + Month;
                            if (Year.Trim().Length == 1)
                                Year = "0" + Year;
                            tempColumn.SetAttribute("Day", Day);
                            tempColumn.SetAttribute("Month", Month);
                            tempColumn.SetAttribute("Year", Year);
                            Month = GetMonthName(Month);
                            tempColumn.InnerText = Day + " " + Month + " " + Year;


                            Value = Day + " " + Month + " " + Year;
                            break;
                        // Multi-select values are delimited by $AL$ markers, which
                        // GetFormatedStringForMultiselect turns into commas before trimming one
                        // character from each end.
                        case "MULTISELECT":
                            tempColumn.InnerText = GetFormatedStringForMultiselect(SearchResultChildElement.InnerText, ",");
                            Value = tempColumn.InnerText;
                            break;
                        case "DROPDOWNLIST":
                            tempColumn.InnerText = SearchResultChildElement.InnerXml;
                            tempColumn.SetAttribute("SelectedText", SearchResultChildElement.InnerXml);

                            // DropDownValueColumnName names a sibling field of the displayed one;
                            // that sibling supplies SelectedValue and must exist. Without the
                            // attribute, the displayed text is also used as the value.
                            if (SingleNode.Attributes["DropDownValueColumnName"] != null)
                            {
                                tempColumn.SetAttribute("SelectedValue", SearchResultChildElement.ParentNode.SelectSingleNode(SingleNode.Attributes["DropDownValueColumnName"].Value).InnerXml);
                            }
                            else
                            {
                                tempColumn.SetAttribute("SelectedValue", SearchResultChildElement.InnerXml);
                            }
                            Value = SearchResultChildElement.InnerXml;
                            break;

                        // Long text is shortened: inner XML longer than 75 characters is cut to
                        // its first 70 plus an ellipsis, so an 80-character value shows as 73
                        // characters. The selection value keeps the full text.
                        case "TEXTAREA":
                            if (SearchResultChildElement.InnerXml.Length > 75)
                            {
                                tempColumn.InnerText = SearchResultChildElement.InnerXml.Substring(0, 70) + "...";
                            }
                            else
                            {
                                tempColumn.InnerText = SearchResultChildElement.InnerXml;
                            }
                            Value = SearchResultChildElement.InnerText;
                            break;


                        // The cell text is replaced by the result of ALCommon.FormatUserName,
                        // which is given the whole object element's XML rather than just this
                        // field.
                        case "USERNAME":
                            tempColumn.InnerText = SearchResultChildElement.InnerXml;
                            string sUserName = ALCommon.FormatUserName(SearchResultElement.OuterXml, base.TenantName, base.CurrentLanguage);
                            tempColumn.InnerText = sUserName;
                            Value = sUserName;
                            break;
                        case "USERNAMEWITHURL":
                            UIAppendToURL = ((XmlElement)SingleNode).GetAttribute("AppendToURL");

                            string NameOfUser = ALCommon.FormatUserName(SearchResultElement.OuterXml, base.TenantName, base.CurrentLanguage);
                            tempColumn.InnerText = NameOfUser;
                            if (((XmlElement)SingleNode).GetAttribute("Url") != "")
                            {
                               UrlParamNode = SingleNode.SelectSingleNode("UrlParam");
                               UrlName = (UrlParamNode != null) ? PrepareURL(UrlParamNode, SearchRecord) : "";

                                tempColumn.SetAttribute("Url", ((XmlElement)SingleNode).GetAttribute("Url") + UrlName + UIAppendToURL);
                                Value = ((XmlElement)SingleNode).GetAttribute("Url") + UrlName;
                            }
                            break;

                        // CURRENCY sets InnerXml, so the field's inner markup stays markup; the
                        // default branch sets it as plain text instead.
                        case "CURRENCY":
                            tempColumn.InnerXml = SearchResultChildElement.InnerXml;
                            Value = SearchResultChildElement.InnerText;
                            break;

                        default:
                            tempColumn.InnerText = SearchResultChildElement.InnerXml;
                            Value = SearchResultChildElement.InnerText;
                            break;

                    }//switch end

                }//end if
                else
                {
                    // When the object element exists but the field does not, only IMAGEURL still
                    // produces output, so a static image or a link can appear without data. Every
                    // other type leaves the cell empty.
                    UIType = ((XmlElement)SingleNode).GetAttribute("UIType");
                    switch (UIType.ToUpper())
                    {
                        case "IMAGEURL":

                            UIAppendToURL = ((XmlElement)SingleNode).GetAttribute("AppendToURL");
                            URLType = ((XmlElement)SingleNode).GetAttribute("URLType");
                            if (((XmlElement)SingleNode).GetAttribute("StaticImagePath") != ""){
                                tempColumn.InnerText = "/" + base.TenantName + "/" + ((XmlElement)SingleNode).GetAttribute("StaticImagePath").ToString();
                            }

                            if (((XmlElement)SingleNode).GetAttribute("Url") != "" || URLType.ToUpper() == "JAVASCRIPT" || URLType.ToUpper() == "JAVASCRIPTWITHURL")
                            {

                                UrlParamNode = null;

                                switch (URLType.ToUpper())
                                {
                                    case "JAVASCRIPT":
                                        oJavaScriptParamNode = SingleNode.SelectSingleNode("JavaScriptParam");
                                        if (oJavaScriptParamNode != null)
                                        {
                                            JavaScriptParameters = GetParamValueForJavaScript(ColumnName, oJavaScriptParamNode, SearchRecord);
                                        }
                                        else
                                        {
                                            JavaScriptParameters = "";
                                        }
                                        tempColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)SingleNode).GetAttribute("JavaScriptName") + "(" + JavaScriptParameters + ");");
                                        break;
                                    case "JAVASCRIPTWITHURL":
                                        oJavaScriptParamNode = SingleNode.SelectSingleNode("JavaScriptParam");
                                        if (oJavaScriptParamNode != null)
                                        {
                                            JavaScriptParameters = GetParamValueForJavaScript(ColumnName, oJavaScriptParamNode, SearchRecord);
                                        }
                                        else
                                        {
                                            JavaScriptParameters = "";
                                        }

                                        UrlParamNode = SingleNode.SelectSingleNode("UrlParam");
                                        if (UrlParamNode != null)
                                        {
                                            UrlName = PrepareURL(UrlParamNode, SearchRecord);
                                        }
                                        else
                                        {
                                            UrlName = "";
                                        }
                                        if (JavaScriptParameters == "")
                                            tempColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)SingleNode).GetAttribute("JavaScriptName") + "('" + ((XmlElement)SingleNode).GetAttribute("Url") + UrlName + UIAppendToURL + "');");
                                        else
                                            tempColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)SingleNode).GetAttribute("JavaScriptName") + "(" + JavaScriptParameters + ",'" + ((XmlElement)SingleNode).GetAttribute("Url") + UrlName + UIAppendToURL + "');");
                                        break;
                                    default:
                                        UrlParamNode = SingleNode.SelectSingleNode("UrlParam");
                                        if (UrlParamNode != null)
                                        {
                                            UrlName = PrepareURL(UrlParamNode, SearchRecord);
                                        }
                                        else
                                        {
                                            UrlName = "";
                                        }

                                        tempColumn.SetAttribute("Url", ((XmlElement)SingleNode).GetAttribute("Url") + UrlName + UIAppendToURL);

                                        break;

                                }
                                Value = ((XmlElement)SingleNode).GetAttribute("Url") + UrlName;
                            }
                            break;

                    }
                }
            }//end parent if
            ListRow.AppendChild(tempColumn);

            // SelectionValue takes the value the column produced, such as the date text or the
            // link URL, and is set only when that value is non-empty. The column-name comparison
            // ignores case and surrounding spaces.
            if (SelectionColumnName != null && SelectionColumnName.Length > 0 && ColumnName.Trim().ToUpper() == SelectionColumnName && Value != null && Value.Length > 0)
            {
                oSelectionValueAttribute = ParentDocumnet.CreateAttribute("SelectionValue");
                oSelectionValueAttribute.Value = Value;
                ListRow.Attributes.Append(oSelectionValueAttribute);
            }

            // The trimmed, upper-cased column name is compared with m_SelectedColumnName, which
            // therefore must be upper case to match. The row's value is then looked up in
            // m_SelectedValueList by exact string equality.
            if (m_SelectedColumnName != null && m_SelectedColumnName.Length > 0 && ColumnName.Trim().ToUpper() == m_SelectedColumnName && Value != null && Value.Length > 0)
            {
                if (!m_SelectedValueList.Exists(Value.Equals))
                {
                    oSelectedAttribute = ParentDocumnet.CreateAttribute("Selected");
                    oSelectedAttribute.Value = "False";
                    ListRow.Attributes.Append(oSelectedAttribute);
                }
                else if (m_SelectedValueList.Exists(Value.Equals))
                {
                    oSelectedAttribute = ParentDocumnet.CreateAttribute("Selected");
                    oSelectedAttribute.Value = "True";
                    ListRow.Attributes.Append(oSelectedAttribute);
                }
            }

            // Value is cleared after each column, so one column's value never carries over into
            // the next column's selection checks.
            Value = null;
        }//end foreach

        // Removing the repeated element from the wrapper copy is what makes the caller's do-while
        // loop move on to the next occurrence and eventually stop.
        if (MultipleValuesPresentAtAnyLevel)
        {
            SearchResultElementTemp.ParentNode.RemoveChild(SearchResultElementTemp);
            
            return true;
        }
        else
        {
            return false;
        }

    }//end of methods

    /// <summary>
    /// Returns the node holding a column's value. For FILE and BINDER field types, this is a new
    /// detached element named after the column, whose text is GetFile's result, or which stays
    /// empty when that result is null. For other types it is the record element's child named after
    /// the column, or null if there is none. FieldType must not be null.
    /// </summary>
    private XmlNode GetColumnNode(XmlNode SearchResultNode, string ColumnName, string FieldType)
    {
        XmlNode FileNode = null;
        XmlDocument FileXMLDoc = null;
        string sFilename = null;
        switch (FieldType.ToUpper())
        {
            case "FILE":
            case "BINDER":
                FileXMLDoc = new XmlDocument();
                FileNode = FileXMLDoc.CreateElement(ColumnName);
                sFilename = GetFile(SearchResultNode.OuterXml, ColumnName, DownloadPath, DownloadHttpPath);
                if (sFilename != null)
                    FileNode.InnerText = sFilename;
                FileXMLDoc = null;
                break;
            default:
                FileNode = SearchResultNode.SelectSingleNode(ColumnName);
                break;
        }
        return FileNode;
    }

    /// <summary>
    /// For example, $AL$A$AL$B$AL$ becomes ,A,B, after the replace and then A,B once the first and
    /// last characters are dropped. A null input, or one too short for both removals such as an
    /// empty string, throws inside the try and the method returns null.
    /// </summary>
    private string GetFormatedStringForMultiselect(string StringToFormat, string StringToReplace)
    {

        string FormatedString = null;

        try
        {
            FormatedString = StringToFormat.Replace("$AL$", StringToReplace);
            FormatedString = FormatedString.Remove(0, 1);
            FormatedString = FormatedString.Remove(FormatedString.Length - 1, 1);
            return FormatedString;
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Builds the encrypted query for a link. Each Param contributes Name=value. When isStatic is
    /// exactly No, the value comes from the record field named by ColumnName under the Param's
    /// ObjectName; otherwise it comes from the Param's Value attribute. Session parameters, the
    /// optional SolutionName and the ParamValues entries are then appended, and the whole string is
    /// encrypted.
    /// </summary>
    private string PrepareURL(XmlNode URLNode, XmlNode SearchRecord)
    {
        ALSolutionCommon oEnryptDecrypt=null;
        XmlNode SearchResultElement = null;
        XmlNode SearchResultChildElement = null;
        string ParameterName = null;
        string EntityName = "";
        string Name = "";
        string ParameterValue = "";
        StringBuilder URLString = null;
        string EncyrptedString = "";
        
        foreach (XmlNode SingleParam in URLNode.SelectNodes("Param"))
        {
            Name = "";
            ParameterValue = "";
            EntityName = "";

            Name = ((XmlElement)SingleParam).GetAttribute("ColumnName");
            ParameterName = ((XmlElement)SingleParam).GetAttribute("Name");

            // This comparison is case-sensitive, unlike the one in GetParamValueForJavaScript, so
            // isStatic="no" is treated as static here.
            if (((XmlElement)SingleParam).GetAttribute("isStatic") == "No")
            {
                IsObjectElementPresent(SearchRecord, ((XmlElement)SingleParam).GetAttribute("ObjectName").ToString(), ref SearchResultElement);
                if (SearchResultElement != null)
                {
                    SearchResultChildElement = SearchResultElement.SelectSingleNode(Name);
                    if (SearchResultChildElement != null)
                    {
                        ParameterValue = SearchResultChildElement.InnerText;
                    }
                }
            }
            else
                ParameterValue = ((XmlElement)SingleParam).GetAttribute("Value");


            // For example, a static Param A with Value 5 and a dynamic Param B whose field holds
            // 42 give A=5&B=42. A missing field contributes B= with an empty value.
            if (EncyrptedString == null || EncyrptedString.Trim().Length == 0)
            {
                EncyrptedString = ParameterName + "=" + ParameterValue;
            }
            else
            {
                EncyrptedString = EncyrptedString + "&" + ParameterName + "=" + ParameterValue;
            }


        }//End Foreach



        // With no Param elements, the string is still empty at this point, so the text that gets
        // encrypted begins with the & of the session parameters.
        if (EncyrptedString.Trim() != "?")
        {

            URLString = new StringBuilder();
            if (string.IsNullOrEmpty(m_SolutionName))
            {
                URLString.AppendFormat("&SessionID={0}&UserID={1}&Language={2}&TenantName={3}", base.SessionID.ToString(), base.UserID.ToString(), base.CurrentLanguage, base.TenantName);
            }
            else
            {
                URLString.AppendFormat("&SessionID={0}&UserID={1}&Language={2}&TenantName={3}&SolutionName={4}", base.SessionID.ToString(), base.UserID.ToString(), base.CurrentLanguage, base.TenantName, m_SolutionName);
            }
            System.Collections.IDictionaryEnumerator enumDictionary = null;
            string sKeyName = null;
            string sKeyValue = null;
            if (ParamValues != null)
            {
                enumDictionary = ParamValues.GetEnumerator();
                
                if (ParamValues.Count > 0)
                {
                    while (enumDictionary.MoveNext())
                    {
                        sKeyName = (string)enumDictionary.Key;
                        sKeyValue = (string)enumDictionary.Value;
                        URLString.AppendFormat("&" + sKeyName + "=" + sKeyValue);
                    }
                }
            }

            EncyrptedString = EncyrptedString + URLString.ToString();

            oEnryptDecrypt = new ALSolutionCommon();
            // Only the encrypted form leaves this method. The plain string, including the session
            // and user values, is passed to EncryptURL and returned behind the ?Param= prefix.
            EncyrptedString = "?Param=" + oEnryptDecrypt.EncryptURL(EncyrptedString);
        }
        return EncyrptedString;

    }

    /// <summary>
    /// Builds a comma-separated JavaScript argument list. NUMBER params are left bare and all
    /// others are single-quoted. Dynamic text values go through EncodeSpecialCharactersForJS, while
    /// static Value attributes are quoted as written. Matching JavascriptParamValues entries are
    /// appended after that. For example, a dynamic NUMBER 7 and a static text x give 7,'x'. The
    /// result is null when nothing is collected.
    /// </summary>
    private string GetParamValueForJavaScript(string ColumnName, XmlNode URLNode, XmlNode SearchRecord)
    {
        XmlNode SearchResultElement = null;
        XmlNode SearchResultChildElement = null;
        string Name = "";
        string EntityName = "";
        string ParameterValue = "";
        string JSParams = null;

        foreach (XmlNode SingleParam in URLNode.SelectNodes("Param"))
        {
            Name = "";
            ParameterValue = "";


            Name = ((XmlElement)SingleParam).GetAttribute("ColumnName");

            EntityName = ((XmlElement)SingleParam).GetAttribute("Name");
            // isStatic is compared ignoring case here. A dynamic param whose field is missing adds
            // an empty argument, leaving a bare comma at that position.
            if (((XmlElement)SingleParam).GetAttribute("isStatic").ToUpper() == "NO")
            {
                IsObjectElementPresent(SearchRecord, ((XmlElement)SingleParam).GetAttribute("ObjectName").ToString(), ref SearchResultElement);
                if (SearchResultElement != null)
                {
                    SearchResultChildElement = SearchResultElement.SelectSingleNode(Name);
                    if (SearchResultChildElement != null)
                    {
                        ParameterValue = (((XmlElement)SingleParam).GetAttribute("DataType").ToUpper() == "NUMBER") ? SearchResultChildElement.InnerText : "'" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(SearchResultChildElement.InnerText) + "'";
                    }
                }
            }
            else
            {
                ParameterValue = (((XmlElement)SingleParam).GetAttribute("DataType").ToUpper() == "NUMBER") ? ((XmlElement)SingleParam).GetAttribute("Value") : "'" + ((XmlElement)SingleParam).GetAttribute("Value") + "'";
            }

            if (JSParams == null)
            {
                JSParams = ParameterValue;
            }
            else
            {
                JSParams = JSParams + "," + ParameterValue;
            }


        }//End Foreach
        if (JavascriptParamValues != null)
        {
            for(int i=0;i<JavascriptParamValues.Count;i++)
            {
                // ColumnName matching ignores case, and every matching entry is appended in list
                // order.
                if(JavascriptParamValues[i].ColumnName.ToUpper() == ColumnName.ToUpper())
                {
                    if(JavascriptParamValues[i].ParamDataType != DataType.Integer)
                    {
                        if(!string.IsNullOrEmpty(JSParams))
                        {
                            JSParams = JSParams+",'"+JavascriptParamValues[i].ParamValue+"'";
						}
						else
						{
							JSParams = "'"+JavascriptParamValues[i].ParamValue+"'";
						}
					}
					else
					{
						if(!string.IsNullOrEmpty(JSParams))
						{
							JSParams = JSParams+","+JavascriptParamValues[i].ParamValue;
						}
						else
						{
							JSParams = JavascriptParamValues[i].ParamValue;
						}
					}
				}
			}
        }
		return JSParams;
    }

    /// <summary>
    /// Finds the first element matching ObjectName as a relative XPath from SearchRecord, searching
    /// depth-first through the children when there is no direct match, and stores it in
    /// SearchResultElement, or null if none is found. It returns true when the level where the
    /// match was found holds more than one, such as two CONTACT children of the same parent. The
    /// recursion stops at the first child that finds a match, so that child's flag is the one
    /// returned.
    /// </summary>
    private bool IsObjectElementPresent(XmlNode SearchRecord, string ObjectName, ref XmlNode SearchResultElement)
    {
        bool IsMorethanOneValuePresent = false;

        SearchResultElement = SearchRecord.SelectSingleNode(ObjectName);

        if (SearchResultElement == null)
        {
            foreach (XmlNode ChildNode in SearchRecord.ChildNodes)
            {
                IsMorethanOneValuePresent = IsObjectElementPresent(ChildNode, ObjectName, ref SearchResultElement);
                if (SearchResultElement != null)
                {
                    break;
                }
            }
        }
        else
        {
            // SelectNodes counts matches only at this level; a repeat that exists deeper in a
            // different branch is not counted.
            if (SearchRecord.SelectNodes(ObjectName).Count > 1)
                IsMorethanOneValuePresent = true;
        }
        return IsMorethanOneValuePresent;
    }

    /// <summary>
    /// Maps the two-digit month texts 01 to 12 to English names. Any other text, including an
    /// unpadded 3 or the text 13, yields an empty string, which is why callers pad single digits
    /// first.
    /// </summary>
    private string GetMonthName(string sMonthNum)
    {
        string sMonthName = "";
        switch (sMonthNum)
        {
            case "01":
                sMonthName = "January";
                break;
            case "02":
                sMonthName = "February";
                break;
            case "03":
                sMonthName = "March";
                break;
            case "04":
                sMonthName = "April";
                break;
            case "05":
                sMonthName = "May";
                break;
            case "06":
                sMonthName = "June";
                break;
            case "07":
                sMonthName = "July";
                break;
            case "08":
                sMonthName = "August";
                break;
            case "09":
                sMonthName = "September";
                break;
            case "10":
                sMonthName = "October";
                break;
            case "11":
                sMonthName = "November";
                break;
            case "12":
                sMonthName = "December";
                break;
        }
        return sMonthName;
    }

    /// <summary>
    /// Looks up the FILE element whose FIELDNAME equals FieldName in the given result XML and
    /// extracts its OBJECTID. It then wraps the element in a FILESYSTEM request marked
    /// FileRequired="Yes" and asks FileFacade.GetFile, and then FileTransfer.GetFile, for it. When
    /// the returned text is set, it is DownloadHttpPath followed by the file's NAME.
    /// </summary>
    private string GetFile(string FileXML, string FieldName, string DownloadPath, string DownloadHttpPath)
    {

        XPathDocument oXpathDoc = null;
        StringReader oStringReader = null;
        XPathNavigator fileNavigator = null;
        XPathNavigator fileNode = null;
        XPathNodeIterator iter = null;
        string sFileName = null;
        FileFacade oFacade = null;
        FileTransfer oFileTransfer = null;
        string sFileXML = null;
        string sStatus = null;
        string sObjectID = null;
        string sOriginalFileName = null;

        oFacade = new FileFacade(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
        oFileTransfer = new FileTransfer(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);

        oStringReader = new StringReader(FileXML);
        oXpathDoc = new XPathDocument(oStringReader);
        fileNavigator = oXpathDoc.CreateNavigator();
        // FieldName is placed inside the quoted XPath literal as it is. For every FIELDNAME match,
        // the navigator moves to the parent, which is handled only when its outer XML starts with
        // the exact tag FILE without attributes.
        iter = fileNavigator.Select("//FIELDNAME[text()='" + FieldName + "']");

        if (iter.Count > 0)
        {
            while (iter.MoveNext())
            {
                fileNode = iter.Current;
                fileNode.MoveToParent();
                sFileXML = fileNode.OuterXml;
                if (sFileXML.StartsWith("<FILE>"))
                {
                    if(fileNode.SelectSingleNode("NAME")!=null)
                        sOriginalFileName = fileNode.SelectSingleNode("NAME").InnerXml;

                    // The OBJECTID tags are stripped to leave the element's text, which becomes
                    // the ObjectID attribute of the FILESYSTEM wrapper.
                    sObjectID = sFileXML.Substring(sFileXML.LastIndexOf("<OBJECTID>"), sFileXML.IndexOf("</OBJECTID>") - sFileXML.IndexOf("<OBJECTID>"));
                    sObjectID = sObjectID.Replace("<OBJECTID>", "");
                    sFileXML = sFileXML.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");
                    sFileXML = "<FILESYSTEM ObjectID=\"" + sObjectID + "\">" + sFileXML + "</FILESYSTEM>";


                    sFileName = oFacade.GetFile(ref sFileXML);
                    if (sFileName == null)
                    {
                        // For the FileTransfer fallback, PATH elements are renamed to SOURCEPATH
                        // and the transfer is pointed at DownloadPath.
                        sFileXML = sFileXML.Replace("<PATH>", "<SOURCEPATH>");
                        sFileXML = sFileXML.Replace("</PATH>", "</SOURCEPATH>");
                        oFileTransfer.GetFilePath = DownloadPath;
                        sFileName = oFileTransfer.GetFile(ref sFileXML);
                    }
                    if (sFileName == null && sStatus == null)
                    {
                        sStatus = DownloadHttpPath + sOriginalFileName;
                    }                    

                }
            }
        }

        return sStatus;

    }//end method
  }
}
