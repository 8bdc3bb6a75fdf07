/*
 * Follows a predefined search for the demo tenant from configuration to display list, using
 * PredefinedSearchFacade and SearchConfiguration over the seed store. PreparePredefinedInputXml
 * turns the configuration into a data source of predefined filters. PrepareSearchFilterXML merges
 * that data source with a user selection into a FILTERLIST. GetHierarchialData or DoSearch answers
 * the search from the store, and PrepareListXml lays the answer out as numbered rows. Helpers
 * build the facade for session "1" and user 10101, load XML, and flatten filters and node texts
 * into string arrays, so a whole result compares in one assertion. Expected ids and texts depend
 * on the seed store being restored before each test.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using Welbeza.Solutions;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.PredefinedSearchFacade;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 010 PredefinedSearchFacade against install/DemoTenant: the configuration
    /// DemoSolution/Configuration/XML/PredefinedSearch.xml, seed entities in Store/PredefinedSearch.xml
    /// (promotions 10201-10205, users 10101-10102, named hierarchies Market 10301 and ProductLine 10311).
    /// </summary>
    public class PredefinedSearchTests
    {
        private const string Tenant = "DemoTenant";

        /// <summary>
        /// The arguments are session "1", user "10101", the tenant and the locale. User 10101 is
        /// also the value that replaces $UserID$ in filters.
        /// </summary>
        private static PredefinedSearchFacade Facade()
        {
            return new PredefinedSearchFacade("1", "10101", Tenant, "en-US");
        }

        private static XmlDocument Xml(string str_Xml)
        {
            XmlDocument objDoc = new XmlDocument();
            objDoc.LoadXml(str_Xml);
            return objDoc;
        }

        private static XmlElement Config()
        {
            XmlDocument objDoc = new XmlDocument();
            // GetConfigurationXMLPath locates the tenant's PredefinedSearch configuration, and its
            // root element is what the facade methods take.
            objDoc.Load(ALSolutionCommon.GetConfigurationXMLPath(Tenant, "DemoSolution", "", "PredefinedSearch"));
            return objDoc.DocumentElement;
        }

        private static string DataSource()
        {
            XmlDocument objDoc = new XmlDocument();
            // A return of 0 is the success result. The data source is returned as a string because
            // PrepareSearchFilterXML takes strings.
            Assert.Equal(0, Facade().PreparePredefinedInputXml(Config(), objDoc));
            return objDoc.OuterXml;
        }

        /// <summary>Each FILTER as "EXPRESSION OPERATOR value" (value XML without white space between tags).</summary>
        private static string[] Filters(string FilterListXml)
        {
            XmlNodeList objFilters = Xml(FilterListXml).SelectNodes("FILTERLIST/FILTER");
            string[] arr_Filters = new string[objFilters.Count];
            // The value part uses InnerXml, so nested VALUE elements keep their markup and white
            // space between tags is removed. For example, an indented date value becomes
            // <VALUE><DAY>1</DAY>...</VALUE> on one line.
            for (int i = 0; i < objFilters.Count; i++)
                arr_Filters[i] = objFilters[i]["EXPRESSION"].InnerText + " " + objFilters[i]["OPERATOR"].InnerText + " " +
                                 Regex.Replace(objFilters[i]["EXPRESSIONVALUE"].InnerXml, @">\s+<", "><").Trim();
            return arr_Filters;
        }

        private static string[] Texts(XmlNode Node, string XPath)
        {
            XmlNodeList objNodes = Node.SelectNodes(XPath);
            string[] arr_Texts = new string[objNodes.Count];
            // For attribute XPaths such as Header/Column/@Name, InnerText is the attribute value,
            // so the same helper reads both elements and attributes.
            for (int i = 0; i < objNodes.Count; i++) arr_Texts[i] = objNodes[i].InnerText;
            return arr_Texts;
        }

        private static XmlDocument Promotions(string FilterListXml)
        {
            string str_Result = null;
            // The filter list is wrapped in a PROMOTION search with the PROMOTION_OWNER
            // relationship. A null return means success, and the answer arrives through the ref
            // string.
            Assert.Null(new SearchConfiguration("1", "10101", Tenant, "en-US").GetHierarchialData(
                "<SEARCH><TARGETOBJECT>PROMOTION</TARGETOBJECT><TARGETENTITY>" + FilterListXml +
                "<RELATIONSHIP NAME='PROMOTION_OWNER'/></TARGETENTITY></SEARCH>", ref str_Result));
            return Xml(str_Result);
        }

        /// <summary>
        /// Picks the OpenPromotions predefined filter. STATUS Open stands for configured actual
        /// values, STARTDATE gives a range from 1 January to 30 June 2026, CHANNEL offers two
        /// choices, PROMOCODE is bare text, and PRODUCTLINE carries hierarchy node IDs.
        /// </summary>
        private const string Selection =
            "<PredefinedSearch SelectedFilter='OpenPromotions'>" +
            "<Filter Name='STATUS'><FilterValueList><FilterValue><Value>Open</Value></FilterValue></FilterValueList></Filter>" +
            "<Filter Name='STARTDATE'><FilterValueList><FilterValue><StartDate><Day>1</Day><Month>1</Month><Year>2026</Year></StartDate>" +
            "<EndDate><Day>30</Day><Month>6</Month><Year>2026</Year></EndDate></FilterValue></FilterValueList></Filter>" +
            "<Filter Name='CHANNEL'><FilterValueList><FilterValue><Value>Print</Value></FilterValue><FilterValue><Value>Online</Value></FilterValue></FilterValueList></Filter>" +
            "<Filter Name='PROMOCODE'><FilterValueList><FilterValue>PC-103</FilterValue></FilterValueList></Filter>" +
            "<Filter Name='PRODUCTLINE'><FilterValueList><FilterValue ID='10312'><Value>Beverages</Value></FilterValue>" +
            "<FilterValue ID='10313'><Value>Snacks</Value></FilterValue></FilterValueList></Filter></PredefinedSearch>";

        #region Main paths
        [Fact]
        public void ConfiguredSearchBecomesSearchInputTheStoreAnswers()
        {
            XmlDocument objInput = new XmlDocument();
            // With a null selection, only the configuration's defaults apply.
            Assert.Equal(0, Facade().PrepareSearchInputXml(Config(), null, objInput));
            XmlNode objSearch = objInput.SelectSingleNode("SEARCHCOLLECTION/SEARCH");
            Assert.Equal("PROMOTION", objSearch["TARGETOBJECT"].InnerText);
            // Only the configured default values apply; choices marked IsSelected='False' do not.
            Assert.Equal(new[] { "ISARCHIVED" }, Texts(objSearch, "FILTERLIST/FILTER/FIELDNAME"));
            Assert.Equal(7, objSearch.SelectNodes("FIELDCOLLECTION/TARGETENTITYFIELDS/FIELD").Count);
            // Related-entity fields carry the path from PROMOTION to its owner, which is how owner
            // columns such as LOGINNAME reach the list.
            Assert.Equal("PROMOTION.PROMOTION_OWNER", ((XmlElement)objSearch.SelectSingleNode("FIELDCOLLECTION/RELATEDENTITYFIELDS")).GetAttribute("NavigationPath"));

            string str_Result = null;
            Assert.Null(new SearchConfiguration("1", "10101", Tenant, "en-US").DoSearch(objInput.OuterXml, ref str_Result));
            // The ids are expected in the order the store returns them, not sorted.
            Assert.Equal(new[] { "10202", "10201", "10203", "10204" }, Texts(Xml(str_Result), "SEARCHOUTPUTXML/PROMOTIONCOLLECTION/PROMOTION/PROMOTIONID"));
        }

        [Fact]
        public void ConfigurationsBecomePredefinedFiltersWithNamedHierarchyValues()
        {
            XmlDocument objDs = Xml(DataSource());
            XmlElement objFilter = (XmlElement)objDs.SelectSingleNode("PredefinedSearch/PredefinedFilters/PredefinedFilter[@Value='OpenPromotions']");
            Assert.Equal("Open promotions", objFilter.GetAttribute("DisplayValue"));
            // All nine filters of OpenPromotions target PROMOTION on the navigation path
            // PROMOTION.
            Assert.Equal(9, objFilter.SelectNodes("Filter[@ObjectName='PROMOTION' and @NavigationPath='PROMOTION']").Count);
            // A list box with IsStaticValueList='No' lists the hierarchy's children after "None".
            Assert.Equal(new[] { "None", "Americas", "EMEA", "APAC" }, Texts(objFilter, "Filter[@Name='MARKET']/FilterValueList/FilterValue/DisplayValue"));
            // Each hierarchy child keeps its node id in the ID attribute; EMEA is node 10303.
            Assert.Equal("10303", ((XmlElement)objFilter.SelectSingleNode("Filter[@Name='MARKET']/FilterValueList/FilterValue[Value='EMEA']")).GetAttribute("ID"));
            // The displayed choice Open maps to two actual values, which become STATUS IN
            // ('Planned','Active') when selected.
            Assert.Equal(new[] { "Planned", "Active" }, Texts(objFilter, "Filter[@Name='STATUS']/FilterValueList/FilterValue[Value='Open']/ActualValues/Value"));
            // A named-hierarchy filter gets a tree picker URL carrying the tenant, session,
            // selection mode and hierarchy id 10311.
            Assert.Contains("/DemoTenant/Common/ASPX/tree.aspx?TenantName=DemoTenant&SessionID=1&SELECTIONMODE=MultiSelect&NamedHierarchyID=10311",
                            ((XmlElement)objFilter.SelectSingleNode("Filter[@Name='PRODUCTLINE']")).GetAttribute("URL"));
        }

        [Fact]
        public void UserSelectionBecomesFilterListTheStoreAnswers()
        {
            string str_FilterList = Facade().PrepareSearchFilterXML(DataSource(), Selection);
            // The filters come out in data-source order after the hidden ISARCHIVED, not in the
            // selection's order. PROMOCODE takes its NOTIN operator from the configuration rather
            // than the selection, and the choice Online expands to its actual values Web and
            // Social.
            Assert.Equal(new[] {
                "ISARCHIVED EQUALTO No",
                "STARTDATE INRANGE <VALUE Order=\"1\"><DAY>1</DAY><MONTH>1</MONTH><YEAR>2026</YEAR></VALUE><VALUE Order=\"2\"><DAY>30</DAY><MONTH>6</MONTH><YEAR>2026</YEAR></VALUE>",
                "STATUS IN ('Planned','Active')",
                "PROMOCODE NOTIN ('PC-103')",
                "CHANNEL IN ('Print','Web','Social')",
                "PRODUCTLINE IN ('Beverages','Snacks')" }, Filters(str_FilterList));
            // Of the seed promotions, only 10201 and 10202 satisfy all six filters together.
            Assert.Equal(new[] { "10201", "10202" }, Texts(Promotions(str_FilterList), "PROMOTIONCOLLECTION/PROMOTION/PROMOTIONID"));
        }

        [Fact]
        public void StoreAnswerBecomesListWithConfiguredColumnsAndFormats()
        {
            XmlNode objList;
            // An empty selection keeps only the default filters, so the list shows the same
            // promotions as the configured default search.
            Facade().PrepareListXml(Config(), Promotions(Facade().PrepareSearchFilterXML(DataSource(), "<PredefinedSearch/>")), out objList);
            Assert.Equal("Open promotions", ((XmlElement)objList).GetAttribute("Name"));
            Assert.Equal(new[] { "NAME", "STATUS", "STARTDATE", "BUDGET", "TAGS", "DESCRIPTION", "PRIORITY", "LOGINNAME" },
                         Texts(objList, "Header/Column/@Name"));
            // LOGINNAME comes from the related owner entity and is shown as plain Text.
            Assert.Equal("Text", ((XmlElement)objList.SelectSingleNode("Header/Column[@Name='LOGINNAME']")).GetAttribute("UIType"));
            // The two owners of 10203 give two rows.
            Assert.Equal("5", ((XmlElement)objList).GetAttribute("NumberOfRows"));

            XmlElement objRow = (XmlElement)objList.SelectSingleNode("Data/Group/Row[Column[@Name='PRIORITY']='2']");
            // The row with PRIORITY 2 is promotion 10201, whose id fills the configured script
            // call.
            Assert.Equal("Javascript:OpenPromotion(10201);", ((XmlElement)objRow.SelectSingleNode("Column[@Name='NAME']")).GetAttribute("Url"));
            // STARTDATE is formatted as March/01/2026, TAGS are joined with a comma, and
            // DESCRIPTION is cut off and ends in "...".
            Assert.Equal(new[] { "Spring Coffee Days", "Active", "March/01/2026", "15000", "Coffee,Spring",
                                 "In-store tasting of the new roasts with printed coupons in every regio...", "2", "Carla Diaz" },
                         Texts(objRow, "Column"));
            // Rows numbered by the order clause (PRIORITY ascending).
            Assert.Equal(new[] { "2", "1", "3", "4", "5" }, Texts(objList, "Data/Group/Row/@Order"));
            // Each owner's row of a promotion with two owners formats the same search record.
            Assert.Equal(new[] { "Summer", "Carla Diaz", "Summer", "Dev Patel" },
                         Texts(objList, "Data/Group/Row[Column[@Name='PRIORITY']='3']/Column[@Name='LOGINNAME' or @Name='TAGS']"));
        }
        #endregion

        #region Filter rules
        /// <summary>
        /// A StartDate alone gives GREATERTHANEQUALTO, an EndDate alone gives LESSTHANEQUALTO, and
        /// a single date Value gives EQUALTO. A list box passes its value through, and an edit box
        /// is trimmed with its entity kept escaped.
        /// </summary>
        [Theory]
        [InlineData("STARTDATE", "<StartDate><Day>1</Day><Month>4</Month><Year>2026</Year></StartDate>", "STARTDATE GREATERTHANEQUALTO <VALUE><DAY>1</DAY><MONTH>4</MONTH><YEAR>2026</YEAR></VALUE>")]
        [InlineData("STARTDATE", "<EndDate><Day>1</Day><Month>4</Month><Year>2026</Year></EndDate>", "STARTDATE LESSTHANEQUALTO <VALUE><DAY>1</DAY><MONTH>4</MONTH><YEAR>2026</YEAR></VALUE>")]
        [InlineData("LAUNCHDATE", "<Value><Day>5</Day><Month>3</Month><Year>2026</Year></Value>", "LAUNCHDATE EQUALTO <VALUE><DAY>5</DAY><MONTH>3</MONTH><YEAR>2026</YEAR></VALUE>")]
        [InlineData("MARKET", "<Value>EMEA</Value>", "MARKET EQUALTO EMEA")]
        [InlineData("NAME", " R&amp;D Days ", "NAME LIKE R&amp;D Days")]
        public void EachUITypeGivesItsFilter(string Name, string Value, string Expected)
        {
            // Sends a selection with only one filter, so the result holds that filter after the
            // hidden one.
            string str_FilterList = Facade().PrepareSearchFilterXML(DataSource(),
                "<PredefinedSearch><Filter Name='" + Name + "'><FilterValueList><FilterValue>" + Value + "</FilterValue></FilterValueList></Filter></PredefinedSearch>");
            // The hidden filter always comes first.
            Assert.Equal(new[] { "ISARCHIVED EQUALTO No", Expected }, Filters(str_FilterList));
        }

        /// <summary>
        /// With a multi-valued edit box, EQUALTO becomes an IN list and NOTIN keeps one list.
        /// STRING values are quoted and INTEGER values are not, while LIKE gives one filter per
        /// value.
        /// </summary>
        [Theory]
        [InlineData("EQUALTO", "STRING", "CODE IN ('a','b')")]
        [InlineData("NOTIN", "INTEGER", "CODE NOTIN (1,2)")]
        [InlineData("LIKE", "STRING", "CODE LIKE a|CODE LIKE b")]
        public void MultiValuedEditBoxGivesValueListOrOneFilterPerValue(string Operator, string FieldType, string Expected)
        {
            string str_Values = FieldType == "INTEGER" ? "<FilterValue>1</FilterValue><FilterValue>2</FilterValue>" : "<FilterValue>a</FilterValue><FilterValue>b</FilterValue>";
            // A minimal inline data source with one filter isolates the operator and field-type
            // rules from the tenant configuration.
            string str_FilterList = Facade().PrepareSearchFilterXML(
                "<PredefinedSearch><PredefinedFilters><PredefinedFilter><Filter FilterID='1' Name='CODE' UIType='EDITBOX' IsMultiValued='Yes' Operator='" + Operator +
                "' FieldType='" + FieldType + "'/></PredefinedFilter></PredefinedFilters></PredefinedSearch>",
                "<PredefinedSearch><Filter Name='CODE'><FilterValueList>" + str_Values + "</FilterValueList></Filter></PredefinedSearch>");
            // '|' separates the expected filters, since LIKE gives two.
            Assert.Equal(Expected.Split('|'), Filters(str_FilterList));
        }

        [Fact]
        public void SearchByIDMultiSelectAndUserPlaceholder()
        {
            // $UserID$ becomes the facade's user 10101. SearchByID='true' filters on the node IDs
            // rather than the values. A multi-select EQUALTO hierarchy gives one filter per chosen
            // value.
            string str_Ds = "<PredefinedSearch><PredefinedFilters><PredefinedFilter>" +
                "<Filter FilterID='1' Name='OWNERID' UIType='HIDDEN' Operator='EQUALTO'><FilterValueList><FilterValue><Value>$UserID$</Value></FilterValue></FilterValueList></Filter>" +
                "<Filter FilterID='2' Name='LINEID' UIType='NAMEDHIERARCHY' Operator='IN' FieldType='INTEGER' SearchByID='true'/>" +
                "<Filter FilterID='3' Name='LINE' UIType='NAMEDHIERARCHY' Operator='EQUALTO' SelectionMode='MultiSelect'/>" +
                "</PredefinedFilter></PredefinedFilters></PredefinedSearch>";
            string str_Values = "<FilterValueList><FilterValue ID='10312'><Value>Beverages</Value></FilterValue><FilterValue ID='10313'><Value>Snacks</Value></FilterValue></FilterValueList>";
            string str_FilterList = Facade().PrepareSearchFilterXML(str_Ds,
                "<PredefinedSearch><Filter Name='LINEID'>" + str_Values + "</Filter><Filter Name='LINE'>" + str_Values + "</Filter></PredefinedSearch>");
            Assert.Equal(new[] { "OWNERID EQUALTO 10101", "LINEID IN (10312,10313)", "LINE EQUALTO Beverages", "LINE EQUALTO Snacks" }, Filters(str_FilterList));
        }

        [Fact]
        public void EmptyInputsGiveNullAndEmptyChoicesNoFilter()
        {
            // An empty data source or a null selection gives null rather than an empty filter
            // list.
            Assert.Null(Facade().PrepareSearchFilterXML("", Selection));
            Assert.Null(Facade().PrepareSearchFilterXML(DataSource(), null));
            // "None" in a list box and an empty edit box add nothing.
            string str_FilterList = Facade().PrepareSearchFilterXML(DataSource(),
                "<PredefinedSearch><Filter Name='MARKET'><FilterValueList><FilterValue ID='0'><Value></Value></FilterValue></FilterValueList></Filter>" +
                "<Filter Name='NAME'><FilterValueList><FilterValue></FilterValue></FilterValueList></Filter></PredefinedSearch>");
            Assert.Equal(new[] { "ISARCHIVED EQUALTO No" }, Filters(str_FilterList));
        }

        [Fact]
        public void SelectedFiltersGiveDayBoundRangesValueListsAndSearchString()
        {
            XmlDocument objInput = new XmlDocument();
            // Here the selection element itself serves as the filters. The IsSimpleSearchField
            // filter becomes SEARCHSTRING instead of a FILTER, and the value marked
            // IsSelected='False' is left out.
            Facade().PrepareSearchInputXml(Config(), Xml("<PredefinedSearch>" +
                "<Filter Name='STARTDATE' UIType='DATERANGE' Operator='INRANGE' NavigationPath='PROMOTION'><FilterValueList><FilterValue>" +
                "<StartDate><Day>1</Day><Month>1</Month><Year>2026</Year></StartDate><EndDate><Day>30</Day><Month>6</Month><Year>2026</Year></EndDate></FilterValue></FilterValueList></Filter>" +
                "<Filter Name='LAUNCHDATE' UIType='DATERANGE' Operator='INRANGE' NavigationPath='PROMOTION'><FilterValueList><FilterValue>" +
                "<StartDate><Day>1</Day><Month>3</Month><Year>2026</Year></StartDate></FilterValue></FilterValueList></Filter>" +
                "<Filter Name='PROMOCODE' UIType='TEXTAREA' Operator='EQUALTO' IsMultiValued='Yes' FieldType='STRING' NavigationPath='PROMOTION'><FilterValueList>" +
                "<FilterValue>PC-101</FilterValue><FilterValue IsSelected='False'>PC-102</FilterValue><FilterValue>PC-103</FilterValue></FilterValueList></Filter>" +
                "<Filter Name='NAME' UIType='EDITBOX' Operator='LIKE' IsSimpleSearchField='Yes'><FilterValueList><FilterValue>Coffee</FilterValue></FilterValueList></Filter>" +
                "</PredefinedSearch>").DocumentElement, objInput);
            XmlNode objSearch = objInput.SelectSingleNode("SEARCHCOLLECTION/SEARCH");
            Assert.Equal("Coffee", objSearch["SEARCHSTRING"].InnerText);
            // Four filters give three operators because NAME became the search string. A start
            // date alone gives GREATERTHANEQUALTO, and a multi-valued EQUALTO gives IN.
            Assert.Equal(new[] { "INRANGE", "GREATERTHANEQUALTO", "IN" }, Texts(objSearch, "FILTERLIST/FILTER/OPERATOR"));
            // A range covers whole days: 00:00:00 of the first, 23:59:59 of the last.
            Assert.Equal(new[] { "<DAY>1</DAY><MONTH>1</MONTH><YEAR>2026</YEAR><HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>",
                                 "<DAY>30</DAY><MONTH>6</MONTH><YEAR>2026</YEAR><HOUR>23</HOUR><MINUTE>59</MINUTE><SECOND>59</SECOND>" },
                         new[] { objSearch.SelectSingleNode("FILTERLIST/FILTER[1]/FIELDVALUE/VALUE[@Order='1']").InnerXml,
                                 objSearch.SelectSingleNode("FILTERLIST/FILTER[1]/FIELDVALUE/VALUE[@Order='2']").InnerXml });
            // FILTER[3] is PROMOCODE, with PC-102 dropped because it is marked IsSelected='False'.
            Assert.Equal("('PC-101','PC-103')", objSearch.SelectSingleNode("FILTERLIST/FILTER[3]/FIELDVALUE").InnerText);

            string str_Result = null;
            Assert.Null(new SearchConfiguration("1", "10101", Tenant, "en-US").DoSearch(objInput.OuterXml, ref str_Result));
            // Among the seed promotions, only 10201 matches the dates, codes and "Coffee"
            // together.
            Assert.Equal(new[] { "10201" }, Texts(Xml(str_Result), "//PROMOTION/PROMOTIONID"));
        }
        #endregion

        #region Predefined filters and list
        [Fact]
        public void ListBoxWithoutNoneAndUnknownHierarchyFails()
        {
            XmlDocument objDs = new XmlDocument();
            // With FillNone='No', the hierarchy's children are listed without a leading None.
            Facade().PreparePredefinedInputXml(Xml("<C><Configuration Value='V'><SearchTarget><SearchFilters><TargetObject ObjectName='PROMOTION'>" +
                "<Filter Name='MARKET' UIType='LISTBOX' IsStaticValueList='No' FillNone='No' NamedHierarchyID='10301'/></TargetObject></SearchFilters></SearchTarget></Configuration></C>").DocumentElement, objDs);
            Assert.Equal(new[] { "Americas", "EMEA", "APAC" }, Texts(objDs, "//Filter/FilterValueList/FilterValue/Value"));

            // An unknown hierarchy id makes the facade throw rather than return an error code.
            Exception objError = Assert.ThrowsAny<Exception>(() => Facade().PreparePredefinedInputXml(Xml("<C><Configuration><SearchTarget><SearchFilters><TargetObject>" +
                "<Filter Name='MARKET' UIType='LISTBOX' IsStaticValueList='No' NamedHierarchyID='99999'/></TargetObject></SearchFilters></SearchTarget></Configuration></C>").DocumentElement, new XmlDocument()));
            Assert.StartsWith("GetNamedHierarchy call Failed", objError.Message);
        }

        [Fact]
        public void OrderClauseSortsNumericallyAndNoAnswerGivesNoRows()
        {
            // The values 2, 10 and 1, sorted numerically descending, rank 10 first, 2 second and 1
            // third. Each row keeps its place and gets rank 2, 1 and 3; a text sort would have
            // given 1, 2, 3.
            XmlElement objConfig = Xml("<C><Configuration><DisplayLayout><List Title='L'><Header/><DisplayColumns><TargetObject ObjectName='T'>" +
                "<Column Name='N' UIType='Text'/></TargetObject></DisplayColumns><OrderClause><Column Name='N' OrderType='Descending'/></OrderClause>" +
                "</List></DisplayLayout></Configuration></C>").DocumentElement;
            XmlNode objList;
            Facade().PrepareListXml(objConfig, Xml("<TCOLLECTION><T><N>2</N></T><T><N>10</N></T><T><N>1</N></T></TCOLLECTION>"), out objList);
            Assert.Equal(new[] { "2", "1", "3" }, Texts(objList, "Data/Group/Row/@Order"));

            // With a null answer, the list is still built, with NumberOfRows "0" and no rows.
            Facade().PrepareListXml(objConfig, null, out objList);
            Assert.Equal("0", ((XmlElement)objList).GetAttribute("NumberOfRows"));
            Assert.Empty(objList.SelectNodes("Data/Group/Row"));
        }

        [Fact]
        public void TextOrderColumnKeepsRowOrderAndTextScriptParamIsQuoted()
        {
            // A Text param is passed to the script as a single-quoted string.
            XmlElement objConfig = Xml("<C><Configuration><DisplayLayout><List Title='L'><Header/><DisplayColumns><TargetObject ObjectName='T'>" +
                "<Column Name='N' UIType='TextUrl' URLType='JavaScript' JavaScriptName='Open'><JavaScriptParam>" +
                "<Param Name='N' ColumnName='N' ObjectName='T' isStatic='No' DataType='Text'/></JavaScriptParam></Column>" +
                "</TargetObject></DisplayColumns><OrderClause><Column Name='N' OrderType='Ascending'/></OrderClause>" +
                "</List></DisplayLayout></Configuration></C>").DocumentElement;
            XmlNode objList;
            Facade().PrepareListXml(objConfig, Xml("<TCOLLECTION><T><N>Ann</N></T><T><N>O'Brien</N></T></TCOLLECTION>"), out objList);
            // Ann sorts before O'Brien, so the ranks match the input order.
            Assert.Equal(new[] { "1", "2" }, Texts(objList, "Data/Group/Row/@Order"));
            // The apostrophe in O'Brien is written as \x27 inside the quotes, so it cannot end the
            // script string.
            Assert.Equal("Javascript:Open('O\\x27Brien');", ((XmlElement)objList.SelectSingleNode("Data/Group/Row[@Order='2']/Column")).GetAttribute("Url"));
        }
        #endregion
    }
}
