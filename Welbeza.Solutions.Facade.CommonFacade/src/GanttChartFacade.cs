/*
 * Runs a Gantt chart list search from a named configuration. GetList fetches the tenant's
 * GanttChartConfiguration.xml entry through GetConfigurationXML and replaces placeholder text with
 * the values registered through AddFilter. It then turns the result into a SEARCHCOLLECTION
 * request in PrepareSearchInputXml, which relies on PrepareSearchFilter and
 * PrepareFieldCollectionColumns. Finally it wraps the request with session attributes and sends it
 * to the search web service. FilterValues is the only state shared between calls: AddFilter must
 * run before GetList for its values to apply, and since nothing in the class clears the table,
 * filters persist into later GetList calls on the same instance.
 */
#region Namespaces
#region Using Directives
using System;
using System.Text;
using System.Xml;
using Welbeza.ALInfrastructure;
using System.Collections;
using System.Security;
#endregion
#endregion
namespace Welbeza.Solutions.Facade.CommonFacade
{
	public class GanttChartFacade : BaseFacade
	{
		/// <summary>
		/// Maps each trimmed, upper-cased filter name to its trimmed value; filled by AddFilter and
		/// read by ReplaceFilterValues.
		/// </summary>
		Hashtable FilterValues;

		public GanttChartFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage): base(SessionID, UserID, TenantName, CurrentLanguage)
		{
			FilterValues = new Hashtable();
		}

        /// <summary>
        /// Returns the OuterXml of the first GANTTCHART/DATASOURCE/Configuration element whose Name
        /// attribute equals ConfigGanttChartName exactly (ordinal, case-sensitive), or null if none
        /// matches. Load errors, such as a missing file, are not caught here; GetList catches them.
        /// </summary>
        public string GetConfigurationXML( string ConfigGanttChartName, string TenantName)
        {
            XmlDocument objXmlDoc = null;
            XmlNode objXmlNode = null;
            string targetQueryStr = null;
            StringBuilder SBInstallationDir = null;

            SBInstallationDir = new StringBuilder();
            // The tenant name is appended to the installation directory with no separator. With a
            // directory of D:\App\ and tenant T1, the file read is
            // D:\App\T1\Configuration\XML\GanttChartConfiguration.xml.
            SBInstallationDir.AppendFormat("{0}{1}\\Configuration\\XML\\GanttChartConfiguration.xml", ALSolutionCommon.GetInstallationDir(), TenantName);
            objXmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            objXmlDoc.XmlResolver = null;
            objXmlDoc.Load(SBInstallationDir.ToString());
            // The //GANTTCHART step matches that element anywhere in the document, not only at the
            // root.
            foreach (XmlNode configNode in objXmlDoc.SelectNodes("//GANTTCHART/DATASOURCE/Configuration"))
            {
                XmlAttribute nameAttribute = configNode.Attributes != null ? configNode.Attributes["Name"] : null;
                if (nameAttribute != null && string.Equals(nameAttribute.Value, ConfigGanttChartName, StringComparison.Ordinal))
                {
                    objXmlNode = configNode;
                    break;
                }
            }
            if (objXmlNode != null)
            {
                if (objXmlNode.OuterXml != null && objXmlNode.OuterXml.Length > 0)
                {
                    targetQueryStr = objXmlNode.OuterXml;
                }
            }
            return targetQueryStr;
        }
		/// <summary>
		/// Performs a plain, case-sensitive text replace over the whole configuration string, so a
		/// filter name is replaced wherever it occurs: in element names, attributes or text alike.
		/// Each value is XML-escaped first (A&amp;B is inserted as A&amp;amp;B), so the string
		/// still parses in PrepareSearchInputXml. Hashtable order is not defined, so when one
		/// filter's value contains another filter's name, whether that text is replaced again
		/// depends on enumeration order.
		/// </summary>
		private void ReplaceFilterValues(ref string ConfigXML)
        {
            IDictionaryEnumerator IDicEnum = null;
			string FilterName = null;
			string FilterValue = null;
			IDicEnum = FilterValues.GetEnumerator();
			while(IDicEnum.MoveNext())
			{
				FilterName = (string)IDicEnum.Key ;
				FilterValue = (string)IDicEnum.Value;
				ConfigXML = ConfigXML.Replace(FilterName, SecurityElement.Escape(FilterValue));
			}

        }
		/// <summary>
		/// A filter is stored only when both its name and value are non-blank after trimming;
		/// otherwise nothing is stored and null is returned. The name is upper-cased, so
		/// AddFilter(" region ", " North ") stores REGION with the value North, and the
		/// configuration placeholder must be written REGION. Adding a name already present makes
		/// Hashtable.Add throw, and its message is returned instead of null.
		/// </summary>
		public string AddFilter(string FilterName,string FilterValue)
		{
			string strReturnValue = null;
			try{

				if(FilterName != null && FilterName.Trim() != "" && FilterValue != null && FilterValue.Trim() != "" )
				{
					FilterValues.Add(FilterName.Trim().ToUpper(), FilterValue.Trim());
				}
			}
			catch(Exception ex){
				strReturnValue = ex.Message.ToString();
			}
			return strReturnValue;
		}
		/// <summary>
		/// Converts one Configuration element into a search request: a SEARCHCOLLECTION holding a
		/// single SEARCH. Its children are filled, in fixed order, from the SearchTarget
		/// attributes, followed by FILTERLIST and FIELDCOLLECTION. An absent attribute gives empty
		/// element text because GetAttribute returns an empty string. The root element must be
		/// named Configuration and must contain SearchTarget and
		/// SearchTarget/SearchFilters/TargetObject; a missing one leaves a null node that throws
		/// when used.
		/// </summary>
		public string PrepareSearchInputXml(string ConfigXML)
		{
			XmlDocument ConfigdocTemp = null;
			XmlDocument objDocument = null;

			XmlNodeList colNodeSearchFilter = null;
			XmlNodeList colNodeTargetEntityFields = null;
			XmlNodeList colNodeRelatedEntityFields = null;
			XmlNodeList colNodeRealtedFacetFields = null;
			XmlNode TempNode = null;
			XmlNode TempNode1 = null;
			XmlNode SearchTargetNode = null;
			XmlNode SelectedValueNode = null;
			XmlElement CollectionElement = null;
			XmlElement SearchElement = null;
			XmlElement TargetObjectElement = null;
			XmlElement TargetObjectTypeElement = null;
			XmlElement SortColumnElement = null; 
			XmlElement SortOrderElement = null; 
			XmlElement IsCasesensitiveElement = null; 
			XmlElement MaxResultSizeElement = null; 
			XmlElement SearchStringElement = null; 
			XmlElement SearchAllFacetsElement = null;
			XmlElement FilterListElement = null;
			XmlElement FieldCollectionElement = null; 
			string strIsCaseSensitive = null;
			string NavPath = null;
			string OuterXml = null;
			
			//load config XML
			ConfigdocTemp = new XmlDocument();
			ConfigdocTemp.XmlResolver = null;
			ConfigdocTemp.LoadXml(ConfigXML);
			TempNode = ConfigdocTemp.SelectSingleNode("Configuration");

			strIsCaseSensitive = "False";
			objDocument = new XmlDocument();
			CollectionElement = objDocument.CreateElement("SEARCHCOLLECTION");
            
            SearchTargetNode = TempNode.SelectSingleNode("SearchTarget");

            SearchElement = objDocument.CreateElement("SEARCH");
            CollectionElement.AppendChild(SearchElement);

            TargetObjectElement = objDocument.CreateElement("TARGETOBJECT");
            TargetObjectElement.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("ObjectName");
            SearchElement.AppendChild(TargetObjectElement);

            TargetObjectTypeElement = objDocument.CreateElement("TARGETOBJECTTYPE");
            TargetObjectTypeElement.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("ObjectType");
            SearchElement.AppendChild(TargetObjectTypeElement);

            SortColumnElement = objDocument.CreateElement("SORTCOLUMN");
            SortColumnElement.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("SortColumn");
            SearchElement.AppendChild(SortColumnElement);

            SortOrderElement = objDocument.CreateElement("SORTORDER");
            SortOrderElement.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("SortOrder");
            SearchElement.AppendChild(SortOrderElement);

            IsCasesensitiveElement = objDocument.CreateElement("ISCASESENSITIVE");
            IsCasesensitiveElement.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("IsCasesensitive");
			// This same text is handed to PrepareSearchFilter, so every FILTER repeats the
			// target's case-sensitivity setting.
			strIsCaseSensitive = ((XmlElement)SearchTargetNode).GetAttribute("IsCasesensitive");
            SearchElement.AppendChild(IsCasesensitiveElement);

            MaxResultSizeElement = objDocument.CreateElement("MAXRESULTSIZE");
            MaxResultSizeElement.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("MaxSearchResult");
            SearchElement.AppendChild(MaxResultSizeElement);

            SearchStringElement = objDocument.CreateElement("SEARCHSTRING");
            SearchStringElement.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("SearchString");
            SearchElement.AppendChild(SearchStringElement);

            SearchAllFacetsElement = objDocument.CreateElement("SEARCHALLFACETS");
            SearchAllFacetsElement.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("SearchAllFacets");
            SearchElement.AppendChild(SearchAllFacetsElement);

            FilterListElement = objDocument.CreateElement("FILTERLIST");
            TempNode1 = SearchTargetNode.SelectSingleNode("SearchFilters/TargetObject");			//single node for target node.
			NavPath = ((XmlElement)TempNode1).GetAttribute("NavigationPath");
			
			// Filters on the target object all share its NavigationPath; each RelatedFilter group
			// below supplies its own.
			foreach (XmlNode FilterNode in TempNode1.SelectNodes("Filter"))
            {
                SelectedValueNode = FilterNode.SelectSingleNode("FilterValueList");
                PrepareSearchFilter(objDocument, FilterListElement, FilterNode, SelectedValueNode,NavPath,strIsCaseSensitive);
            }

            colNodeSearchFilter = SearchTargetNode.SelectNodes("SearchFilters/RelatedFilter");
            foreach(XmlNode node1 in colNodeSearchFilter)
			{
				NavPath = ((XmlElement)node1).GetAttribute("NavigationPath");
                foreach (XmlNode FilterNode in node1.SelectNodes("Filter"))
                {
                    SelectedValueNode = FilterNode.SelectSingleNode("FilterValueList");
                    PrepareSearchFilter(objDocument, FilterListElement, FilterNode, SelectedValueNode, NavPath, strIsCaseSensitive);
                }
            }
            // FILTERLIST is attached only after all filters are built, so it follows
            // SEARCHALLFACETS and comes before FIELDCOLLECTION in the output.
            SearchElement.AppendChild(FilterListElement);
            FieldCollectionElement = objDocument.CreateElement("FIELDCOLLECTION");
            SearchElement.AppendChild(FieldCollectionElement);
            

            // Target columns get no NavigationPath or ApplyFilter attributes because empty strings
            // are passed for both.
            colNodeTargetEntityFields = TempNode.SelectNodes("DisplayLayout/List/DisplayColumns/TargetObject/Column");
            if (colNodeTargetEntityFields != null)
            {
                PrepareFieldCollectionColumns(objDocument, FieldCollectionElement, colNodeTargetEntityFields, "TARGETENTITYFIELDS", "", "");
            }

            // One RELATEDENTITYFIELDS element is added per RelatedEntity, carrying that entity's
            // NavigationPath and ApplyFilter.
            colNodeRelatedEntityFields = TempNode.SelectNodes("DisplayLayout/List/DisplayColumns/RelatedEntities/RelatedEntity");
            if (colNodeRelatedEntityFields != null)
            {
                foreach (XmlNode RelatedField in colNodeRelatedEntityFields)
                {
                    PrepareFieldCollectionColumns(objDocument, FieldCollectionElement, RelatedField.SelectNodes("Column"), "RELATEDENTITYFIELDS",
                        ((XmlElement)RelatedField).GetAttribute("NavigationPath"), ((XmlElement)RelatedField).GetAttribute("ApplyFilter"));
                }
            }

            // Same pattern for each RelatedFacet, producing RELATEDFACETFIELDS elements.
            colNodeRealtedFacetFields = TempNode.SelectNodes("DisplayLayout/List/DisplayColumns/RelatedFacets/RelatedFacet");
            if (colNodeRealtedFacetFields != null)
            {
                foreach (XmlNode RelatedField in colNodeRealtedFacetFields)
                {
                    PrepareFieldCollectionColumns(objDocument, FieldCollectionElement, RelatedField.SelectNodes("Column"), "RELATEDFACETFIELDS",
                        ((XmlElement)RelatedField).GetAttribute("NavigationPath"), ((XmlElement)RelatedField).GetAttribute("ApplyFilter"));
                }
            }

			// SEARCHCOLLECTION becomes the document root only here, after all its children are in
			// place.
			objDocument.AppendChild(CollectionElement);

			if(objDocument != null) 
				OuterXml = objDocument.OuterXml;
			return OuterXml;
		}



        /// <summary>
        /// Adds one FILTER to FilterListNode for each FilterValue under SelectedValueNodeList, so a
        /// filter with three FilterValue entries yields three FILTER elements with the same
        /// FIELDNAME and OPERATOR. A Filter with no FilterValueList passes null and throws. How
        /// FIELDVALUE is filled depends on the Operator attribute, matched case-sensitively, and,
        /// for EQUALTO and LIKE, on the UIType attribute, matched after upper-casing.
        /// </summary>
        private void PrepareSearchFilter(XmlDocument ParentDocumnet, XmlNode FilterListNode, XmlNode SearchFilterNode, XmlNode SelectedValueNodeList, string NavigationPath, string IsCaseSensitive)
        {
            XmlNode TempFilterValueNode = null;
            XmlNode TempFilterValueNode1 = null;
            XmlElement FilterElement = null;
            XmlElement FieldNameElement = null;
            XmlElement OperatorElement = null;
            XmlElement FieldValueElement = null;
            XmlElement FieldValueSubElement = null;
            XmlElement TempFieldValueSubElement = null;
			XmlElement IsCaseSensitiveElement = null;
            XmlElement NavigationPathElement = null;
            
			string InnertText = null,FieldName=null,OperatorValue=null,UIType=null,TempRange=null;

            

            foreach (XmlNode TempFilterValueNode2 in SelectedValueNodeList.SelectNodes("FilterValue"))
            {
                FieldName = ((XmlElement)SearchFilterNode).GetAttribute("Name");
                FilterElement = ParentDocumnet.CreateElement("FILTER");

                OperatorValue = ((XmlElement)SearchFilterNode).GetAttribute("Operator");
                UIType = ((XmlElement)SearchFilterNode).GetAttribute("UIType");

                FieldNameElement = ParentDocumnet.CreateElement("FIELDNAME");
                FieldNameElement.InnerText = FieldName;
                FilterElement.AppendChild(FieldNameElement);

                OperatorElement = ParentDocumnet.CreateElement("OPERATOR");
                OperatorElement.InnerText = OperatorValue;
                FilterElement.AppendChild(OperatorElement);

                FieldValueElement = ParentDocumnet.CreateElement("FIELDVALUE");
                switch (OperatorValue)
                {
                    case "EQUALTO":
                    case "LIKE":
                        switch (UIType.ToUpper())
                        {
                            case "DATE":		//business date , month only
                                // Each child of the Date element is copied with its name
                                // upper-cased: <Date><Month>3</Month></Date> becomes
                                // <FIELDVALUE><MONTH>3</MONTH></FIELDVALUE>. A FilterValue without
                                // a Date child throws here.
                                TempFilterValueNode = TempFilterValueNode2.SelectSingleNode("Date");            //Each filter can have multiple filers.
                                foreach (XmlNode TempFilterValueNode3 in TempFilterValueNode.ChildNodes)
                                {
                                    TempFieldValueSubElement = ParentDocumnet.CreateElement(TempFilterValueNode3.Name.ToUpper());
                                    TempFieldValueSubElement.InnerText = TempFilterValueNode3.InnerText;
                                    FieldValueElement.AppendChild(TempFieldValueSubElement);
                                }
                                break;
                            case "LISTBOX":
                            case "NAMEDHIERARCHY":
                                // Only the text of the Value child is used; any other content in
                                // the FilterValue is ignored.
                                TempFilterValueNode1 = TempFilterValueNode2.SelectSingleNode("Value");          //Each filter can have multiple filers.
                                FieldValueElement.InnerText = TempFilterValueNode1.InnerText;
                                break;
                            case "MULTILINE":
                            // Any other UIType, including a missing one (empty string), uses the
                            // whole FilterValue text.
                            default:
                                InnertText = ((XmlElement)TempFilterValueNode2).InnerText;                     
                                FieldValueElement.InnerText = InnertText;
                                break;
                        }
                        break;
                    case "INRANGE":
                        // Each child becomes a sub-element named after it in upper case, except
                        // StartDate and EndDate, which are both renamed VALUE; grandchildren are
                        // copied with upper-cased names. So
                        // <StartDate><Day>1</Day></StartDate><EndDate><Day>9</Day></EndDate> gives
                        // <FIELDVALUE><VALUE><DAY>1</DAY></VALUE><VALUE><DAY>9</DAY></VALUE></FIELDVALUE>,
                        // where only the order tells the two bounds apart.
                        foreach (XmlNode TempFilterValueNode3 in TempFilterValueNode2.ChildNodes)
                        {
                            TempRange = TempFilterValueNode3.Name.ToUpper();
                            if (TempRange == "STARTDATE" || TempRange == "ENDDATE")
                                TempRange = "VALUE";

                            TempFieldValueSubElement = ParentDocumnet.CreateElement(TempRange);
                            foreach (XmlNode TempFilterValueNode4 in TempFilterValueNode3.ChildNodes)
                            {
                                FieldValueSubElement = ParentDocumnet.CreateElement(TempFilterValueNode4.Name.ToUpper());
                                FieldValueSubElement.InnerText = TempFilterValueNode4.InnerText;
                                TempFieldValueSubElement.AppendChild(FieldValueSubElement);
                            }
                            FieldValueElement.AppendChild(TempFieldValueSubElement);
                        }
                        break;
                    // Operators other than EQUALTO, LIKE and INRANGE, including lower-case
                    // spellings of those three, take the whole FilterValue text.
                    default:
                        InnertText = ((XmlElement)TempFilterValueNode2).InnerText;
                        FieldValueElement.InnerText = InnertText;
                        break;
                }
                FilterElement.AppendChild(FieldValueElement);

                IsCaseSensitiveElement = ParentDocumnet.CreateElement("ISCASESENSITIVE");
                IsCaseSensitiveElement.InnerText = IsCaseSensitive;
                FilterElement.AppendChild(IsCaseSensitiveElement);

                NavigationPathElement = ParentDocumnet.CreateElement("NAVIGATIONPATH");
                NavigationPathElement.InnerText = NavigationPath;
                FilterElement.AppendChild(NavigationPathElement);

                FilterListNode.AppendChild(FilterElement);
            }
        }


        /// <summary>
        /// Builds one element named CollectionEntityName with a FIELD child per column, each
        /// holding that column's Name attribute. NavigationPath and ApplyFilter become attributes
        /// only when non-empty. The element is appended even when ColumnsList is empty.
        /// </summary>
        private void PrepareFieldCollectionColumns(XmlDocument ParentDocumnet, XmlNode FieldCollection, XmlNodeList ColumnsList, string CollectionEntityName, string NavigationPath, string ApplyFilter)
        {
            XmlElement InnerCollection = null;
            XmlElement element = null;
            string FieldName = null;

            InnerCollection = ParentDocumnet.CreateElement(CollectionEntityName);
            if (NavigationPath != "")
            {
                InnerCollection.SetAttribute("NavigationPath", NavigationPath);
            }
            if (ApplyFilter != "" && ApplyFilter != null)
            {
                InnerCollection.SetAttribute("ApplyFilter", ApplyFilter);
            }

            foreach (XmlNode fieldNode in ColumnsList)
            {
                element = ParentDocumnet.CreateElement("FIELD");
                FieldName = ((XmlElement)fieldNode).GetAttribute("Name");
                element.InnerText = FieldName;
                InnerCollection.AppendChild(element);
            }
            FieldCollection.AppendChild(InnerCollection);
        }
		#region "GetList Method"
		/// <summary>
		/// Returns the search service's DoSearch result and puts its ref message into
		/// OutputListXML. If no configuration matches the name, it returns the text Error and
		/// leaves OutputListXML null. If any step throws, it returns the exception message as plain
		/// text, not as error XML.
		/// </summary>
		public string GetList(string ConfigGanttChartName,out string OutputListXML)
		{
			Welbeza.WebServices.ALSearchWS.Search ALSearchWS = null;
			XmlDocument objInpArgsDoc = null;
            XmlNode objParentNode = null;
			XmlNode objOutputNode = null;
			XmlAttribute sessionattribute = null;
			string strResponse = null ;
			string strReturnMessage = null;
			string ConfigXML = null;
			string InputXML = null;
            OutputListXML = null;
			try
			{
                    // Passes the base TenantName, so the file read is always this facade's own
                    // tenant.
                    ConfigXML = GetConfigurationXML(ConfigGanttChartName, TenantName);
                    if (ConfigXML != null && ConfigXML.Length > 0)
                    {
                        if (FilterValues != null && FilterValues.Count > 0)
                        {
                            ReplaceFilterValues(ref ConfigXML);
                        }
                        InputXML = PrepareSearchInputXml(ConfigXML);
                        if (InputXML != null && InputXML.Length > 0)
                        {
                            objInpArgsDoc = new XmlDocument();
                            objOutputNode = objInpArgsDoc.CreateElement("INPUTXML");
                            // Assigning InnerXml parses the request, making SEARCHCOLLECTION a
                            // child element rather than escaped text.
                            objOutputNode.InnerXml = InputXML;
                            objInpArgsDoc.AppendChild(objOutputNode);
                            // SESSIONINFO is appended after the request, giving
                            // <INPUTXML><SEARCHCOLLECTION>…</SEARCHCOLLECTION><SESSIONINFO
                            // SessionID UserID TenantName Language/></INPUTXML>.
                            objParentNode = objInpArgsDoc.CreateNode(XmlNodeType.Element, "SESSIONINFO", "");
                            sessionattribute = objInpArgsDoc.CreateAttribute("SessionID");
                            sessionattribute.Value = SessionID.ToString();
                            objParentNode.Attributes.Append(sessionattribute);

                            sessionattribute = objInpArgsDoc.CreateAttribute("UserID");
                            sessionattribute.Value = UserID.ToString();
                            objParentNode.Attributes.Append(sessionattribute);
                            sessionattribute = objInpArgsDoc.CreateAttribute("TenantName");
                            sessionattribute.Value = TenantName;
                            objParentNode.Attributes.Append(sessionattribute);
                            sessionattribute = objInpArgsDoc.CreateAttribute("Language");
                            sessionattribute.Value = CurrentLanguage;
                            objParentNode.Attributes.Append(sessionattribute);
                            objOutputNode.AppendChild(objParentNode);
                            ALSearchWS = new Welbeza.WebServices.ALSearchWS.Search();
                            strResponse = ALSearchWS.DoSearch(objInpArgsDoc.OuterXml, ref strReturnMessage);
                            OutputListXML = strReturnMessage;
                        }
                    }
                    else
                    {
                        strResponse = "Error";
                    }
			}
			catch(Exception ex)
			{
				strResponse = ex.Message.ToString();
			   
			}
			return strResponse;
		}
		#endregion
	}
}
