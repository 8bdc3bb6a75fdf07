/*
 * Turns a named XML list configuration into a search request, sends it to the ALSearchWS search
 * service and reshapes the returned records into a List document of Header, Data, Group and Row
 * elements. Callers register filters, URL parameters, JavaScript arguments and skipped filters,
 * then call GetList. GetList runs ReplaceFilterValues, PrepareSearchInputXml and, unless the
 * configuration turns it off, PrepareListXml, and it empties the filter and skip stores after the
 * search. GetHierarchicalSearchXML builds another request form by appending text to shared
 * StringBuilders, selected by the GetNSearchInputXML flag that the filter, field and date helpers
 * read. Further entry points build list-control pages, sandbox rows and column groupings.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Linq;


using Welbeza.CustomControls.HelperClasses;
using Welbeza.ALSandbox;

using Welbeza.WebServices.ALSearchWS;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Keeps request state in fields between calls: registered filters and parameters, the
    /// GetNSearchInputXML and IsTargetFilters switches, the shared StringBuilders, the status-key
    /// dictionary and the last row count. Because of this, the order of calls made on one instance
    /// affects what later calls produce.
    /// </summary>
    public class ListFacade : BaseFacade
    {
        /// <summary>
        /// Keys are trimmed, upper-cased filter names and values are trimmed text.
        /// ReplaceFilterValues substitutes each key wherever its text occurs in the configuration
        /// XML, so a placeholder in the configuration must be written in upper case to be replaced.
        /// GetList empties the table after each service call.
        /// </summary>
        private Hashtable FilterValues;
        /// <summary>
        /// Name/value pairs that PrepareURL appends, after the session fields, to every URL it
        /// encrypts. Nothing in this class clears them, so they apply to every link built by this
        /// instance.
        /// </summary>
        private Hashtable ParamValues;
        /// <summary>
        /// Upper-cased filter names that PrepareSearchFilter leaves out of the request.
        /// StringCollection.Contains compares exactly, so a configured filter is skipped only when
        /// its Name attribute matches this upper-case text. GetList clears the collection after
        /// each service call.
        /// </summary>
        private StringCollection AvoidFilters;

        /// <summary>
        /// Raw search service output from the last GetList call that went on to build list XML. It
        /// is left unchanged when the configuration disables list generation or the search fails.
        /// </summary>
        private string m_SearchOutputResultXML;
        /// <summary>
        /// Configuration text, after filter substitution, that produced SearchOutputResultXML; it
        /// is updated together with it.
        /// </summary>
        private string m_ConfigurationXML;

        public string SearchOutputResultXML
        {
            get { return m_SearchOutputResultXML; }
        }
        public string ConfigurationXML
        {
            get { return m_ConfigurationXML; }
        }

       
        /// <summary>
        /// Session-specific folder for file fields. PrepareFileCollectionXML writes it into each
        /// DESTINATIONPATH, and GetColumnNode reads images from it to measure them.
        /// </summary>
        private String DownloadPath;
        /// <summary>
        /// URL prefix matching DownloadPath; the first file of a file column is returned as this
        /// prefix plus its encoded file name.
        /// </summary>
        private String DownloadHttpPath;
        
        /// <summary>
        /// Row count of the last list built or grouped. PrepareListXml counts rows actually emitted
        /// on the page and GroupXML counts rows placed into groups, so split records and dropped
        /// rows both change it.
        /// </summary>
        private ulong m_NumberOfRows;
        /// <summary>
        /// Title attribute of DisplayLayout/List from the last configuration found by
        /// GetConfigurationXML. It is empty when the attribute is missing and kept unchanged when
        /// no configuration matches.
        /// </summary>
        private string m_ListTitle;

      
        public string ListTitle
        {
            get { return m_ListTitle; }
        }
        public ulong NumberOfRows
        {
            get { return m_NumberOfRows; }
        }
       
        /// <summary>
        /// Caller-supplied arguments added by AddJavascriptParameter. GetParamValueForJavaScript
        /// appends every entry whose column matches, ignoring case, after the configured
        /// JavaScriptParam values.
        /// </summary>
        private List<JavascriptParamInfo> JavascriptParamValues;

        /// <summary>
        /// Values set by AddSelectedValueList. A row gets Selected=True when the text gathered for
        /// the selected column equals one of these exactly.
        /// </summary>
        private List<string> m_SelectedValueList;
        /// <summary>
        /// Compared with each column name after that name is trimmed and upper-cased, so it only
        /// matches when stored in upper case.
        /// </summary>
        private string m_SelectedColumnName;

        /// <summary>
        /// Date formatter built from the tenant's format file at the start of each list build. It
        /// keeps its previous value when the format path comes back empty, and CheckForFormatting
        /// depends on it.
        /// </summary>
        private Formats objFormat;

        /// <summary>
        /// Path and culture name from ALCommon.GetFormatDetails, refreshed at each list build.
        /// CustomCulture is built from the culture name and handed to the formatter.
        /// </summary>
        private string FormatXMLPath;
        private string CultureInformation;
        private string FormattedDate;
        private CultureInfo CustomCulture;
        /// <summary>
        /// Created on first use by PrepareFileCollectionXML, together with FileTransferObj.
        /// PrepareListXml calls both only when the collection holds FILESYSTEM entries, and only
        /// PrepareFileCollectionXML adds those, so both objects exist by then.
        /// </summary>
        private FileFacade FileFacadeObj = null;
        private FileTransfer FileTransferObj = null;
        /// <summary>
        /// Reset to an opening FILESYSTEMCOLLECTION tag at the start of each PrepareListXml run.
        /// PrepareFileCollectionXML appends one FILESYSTEM entry per file while rows are built, and
        /// the closing tag is added afterwards.
        /// </summary>
        private StringBuilder sbFileSystemCollection = null;
        /// <summary>
        /// When true, PrepareListRow asks for the Formats configuration path before building each
        /// row.
        /// </summary>
        public bool GetConfiguredDateFormat = false;
        //for the GetHierarchicalSearchXML()
        private bool GetNSearchInputXML = false;
        /// <summary>
        /// Fragment buffers for the hierarchical request: select-list expressions, filter
        /// expressions and sort expressions. PrepareGetHierarchicalSearchInputXml parses each
        /// buffer into an element and then empties it, so one section's output does not leak into
        /// the next.
        /// </summary>
        StringBuilder sb_FieldSelectList = null;
        StringBuilder sb_FilterList = null;
        StringBuilder sb_SortSelectList = null;
        /// <summary>
        /// True only while the target object's own filters are processed, which makes
        /// PrepareSearchFilter omit RELATIONSHIPNAME for them. Related filters are processed with
        /// it false.
        /// </summary>
        private bool IsTargetFilters = false;
        /// <summary>
        /// Tenant-wide download folder and URL without the session part; digital-asset thumbnails
        /// are looked up here rather than in the session folder.
        /// </summary>
        private string DownloadPathWithoutSessionID;
        private string DownloadHttpPathWithoutSessionID;
        /// <summary>
        /// Set during each search-based list build to whether any header column's named hierarchy
        /// supplied a display text ID. When false, PrepareListRow skips the dicStatusKey lookups.
        /// </summary>
        public bool IsStatusField = false;
        /// <summary>
        /// Set by PrepareSearchInputXml from the configuration's GenerateList attribute. When it is
        /// false, GetList returns the raw search output instead of list XML.
        /// </summary>
        private bool PrepareListXML = true;
        /// <summary>
        /// When false, IsObjectElementPresent always returns false, so each search record produces
        /// at most one row even if a related object occurs several times.
        /// </summary>
        public bool SeperateRowForRelatedObject = true;
        /// <summary>
        /// Maps 'ColumnName_Value' to a display text ID and is filled by GetNameHierarchyStatusKey.
        /// Entries accumulate across builds and nothing here removes them; an existing key keeps
        /// its first ID.
        /// </summary>
        public Dictionary<string, string> dicStatusKey = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// All three constructors set up the same state: empty filter and parameter stores, plus
        /// download folders and URLs both for this session and for the tenant alone. Only the base
        /// constructor call differs, passing the optional solution and theme names on.
        /// </summary>
        public ListFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            FilterValues = new Hashtable();
            ParamValues = new Hashtable();
            JavascriptParamValues = new List<JavascriptParamInfo>();
            AvoidFilters = new StringCollection();
            // The session-specific folder and URL serve file downloads for this session; the
            // versions without the session ID serve cached digital-asset thumbnails.
            DownloadPath = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID);
            DownloadHttpPath = ALSolutionCommon.GetHTTPDownloadFilePath(TenantName, SessionID);
            DownloadPathWithoutSessionID = ALSolutionCommon.GetDownloadFilePath(TenantName);
            DownloadHttpPathWithoutSessionID = ALSolutionCommon.GetHTTPDownloadFilePath(TenantName);
        }
        /// <summary>
        /// Same setup as the first constructor, with SolutionName passed to the base. PrepareURL
        /// adds SolutionName to each URL only when it is non-empty.
        /// </summary>
        public ListFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName)
        {
            FilterValues = new Hashtable();
            ParamValues = new Hashtable();
            JavascriptParamValues = new List<JavascriptParamInfo>();
            AvoidFilters = new StringCollection();
            DownloadPath = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID);
            DownloadHttpPath = ALSolutionCommon.GetHTTPDownloadFilePath(TenantName, SessionID);
            DownloadPathWithoutSessionID = ALSolutionCommon.GetDownloadFilePath(TenantName);
            DownloadHttpPathWithoutSessionID = ALSolutionCommon.GetHTTPDownloadFilePath(TenantName);
        }
        /// <summary>
        /// Same setup again, with a theme name. ThemeName is used in thumbnail image paths and is
        /// appended to every encrypted URL.
        /// </summary>
        public ListFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName, string ThemeName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName, ThemeName)
        {
            FilterValues = new Hashtable();
            ParamValues = new Hashtable();
            JavascriptParamValues = new List<JavascriptParamInfo>();
            AvoidFilters = new StringCollection();
            DownloadPath = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID);
            DownloadHttpPath = ALSolutionCommon.GetHTTPDownloadFilePath(TenantName, SessionID);
            DownloadPathWithoutSessionID = ALSolutionCommon.GetDownloadFilePath(TenantName);
            DownloadHttpPathWithoutSessionID = ALSolutionCommon.GetHTTPDownloadFilePath(TenantName);
        }
        /// <summary>
        /// Returns null on success or the exception text on failure. Blank names or values are
        /// ignored without error. Hashtable.Add rejects an existing key, so registering the same
        /// filter name twice, in any letter case, returns the error message and keeps the first
        /// value.
        /// </summary>
        public string AddFilter(string FilterName, string FilterValue)
        {
            string ReturnValue = null;
            try
            {
                if (FilterName != null && FilterName.Trim() != "" && FilterValue != null && FilterValue.Trim() != "")
                {
                    FilterValues.Add(FilterName.Trim().ToUpper(), FilterValue.Trim());
                }
            }
            catch (Exception e)
            {
                ReturnValue = e.Message.ToString();
            }
            return ReturnValue;
        }
        /// <summary>
        /// Same contract as AddFilter, but the name keeps its case, so 'Id' and 'ID' are separate
        /// parameters. A repeated identical name returns the Hashtable error text.
        /// </summary>
        public string AddParameter(string ParamName, string ParamValue)
        {
            string ReturnValue = null;
            try
            {
                if (ParamName != null && ParamName.Trim() != "" && ParamValue != null && ParamValue.Trim() != "")
                {
                    ParamValues.Add(ParamName.Trim(), ParamValue.Trim());
                }
            }
            catch (Exception e)
            {
                ReturnValue = e.Message.ToString();
            }
            return ReturnValue;
        }
        /// <summary>
        /// Entries go to a list, so the same column may receive several values, and they are passed
        /// to the JavaScript call in the order added. Blank column names or values are ignored.
        /// </summary>
        public string AddJavascriptParameter(string ColumnName, string ParamValue, DataType ParamDataType)
        {
            string ReturnValue = null;
            try
            {
                if (ColumnName != null && ColumnName.Trim() != "" && ParamValue != null && ParamValue.Trim() != "")
                {
                    JavascriptParamValues.Add(new JavascriptParamInfo(ColumnName.Trim(), ParamValue.Trim(), ParamDataType));
                }
            }
            catch (Exception e)
            {
                ReturnValue = e.Message.ToString();
            }
            return ReturnValue;
        }
        /// <summary>
        /// Adds the trimmed, upper-cased name. A duplicate is stored again and has no further
        /// effect.
        /// </summary>
        public string AddFilterToAvoid(string FilterName)
        {
            string ReturnValue = null;
            try
            {
                if (FilterName != null && FilterName.Trim() != "")
                {
                    AvoidFilters.Add(FilterName.Trim().ToUpper());
                }
            }
            catch (Exception e)
            {
                ReturnValue = e.Message.ToString();
            }
            return ReturnValue;
        }
        /// <summary>
        /// Runs one full list build: load the named configuration, substitute registered filter
        /// values, build the search request, call the search service, then build list XML. Returns
        /// null on success. Otherwise it returns 'Error' when the configuration is not found, the
        /// service's non-null reply, or an exception message, and OutputListXML stays null in every
        /// failure case.
        /// </summary>
        public string GetList(string SolutionName, string WidgetName, string ConfigListName, out string OutputListXML)
        {
            Welbeza.WebServices.ALSearchWS.Search objWebService = null;
            XmlDocument InputXmlDoc = null;
            XmlNode SearchCollection = null;
            XmlNode InputXmlNode = null;
            XmlAttribute SessionAttribute = null;
            string SearchOutputResultXMLString = null;
            string ReturnValue = null;
            string ConfigXML = null;
            string InputXml = null;
            OutputListXML = null;

            try
            {
                // Returns null when the file has no Configuration with this name, which leads to
                // the 'Error' result below; it also sets ListTitle.
                ConfigXML = GetConfigurationXML(SolutionName, WidgetName, ConfigListName);

                if (ConfigXML != null && ConfigXML.Length > 0)
                {
                    // Substitution works on the raw text before it is parsed, so a filter value
                    // can change any element or attribute that contains the placeholder.
                    if (FilterValues != null && FilterValues.Count > 0)
                    {
                        ReplaceFilterValues(ref ConfigXML);
                    }

                    //Prepare inputXML from config xml
                    InputXml = PrepareSearchInputXml(ConfigXML);

                    // The request is wrapped under an INPUTXML root and followed by a SESSIONINFO
                    // element whose attributes carry session, user, tenant and language, giving
                    // <INPUTXML><SEARCHCOLLECTION>…</SEARCHCOLLECTION><SESSIONINFO SessionID=…
                    // UserID=… TenantName=… Language=…/></INPUTXML>.
                    if (InputXml != null && InputXml.Length > 0)
                    {
                        InputXmlDoc = new XmlDocument();
                        InputXmlNode = InputXmlDoc.CreateElement("INPUTXML");
                        // InnerXml parses the request text, so the string from
                        // PrepareSearchInputXml must be well formed.
                        InputXmlNode.InnerXml = InputXml;
                        InputXmlDoc.AppendChild(InputXmlNode);

                        SearchCollection = InputXmlDoc.CreateNode(XmlNodeType.Element, "SESSIONINFO", "");

                        SessionAttribute = InputXmlDoc.CreateAttribute("SessionID");
                        SessionAttribute.Value = SessionID.ToString();
                        SearchCollection.Attributes.Append(SessionAttribute);

                        SessionAttribute = InputXmlDoc.CreateAttribute("UserID");
                        SessionAttribute.Value = UserID.ToString();
                        SearchCollection.Attributes.Append(SessionAttribute);

                        SessionAttribute = InputXmlDoc.CreateAttribute("TenantName");
                        SessionAttribute.Value = TenantName;
                        SearchCollection.Attributes.Append(SessionAttribute);

                        SessionAttribute = InputXmlDoc.CreateAttribute("Language");
                        SessionAttribute.Value = CurrentLanguage;
                        SearchCollection.Attributes.Append(SessionAttribute);

                        InputXmlNode.AppendChild(SearchCollection);

                        objWebService = new Welbeza.WebServices.ALSearchWS.Search();

                        // The service address is resolved by name on every call.
                        objWebService.Url = Welbeza.ALCommon.GetWebServiceURL("ALSearchWS");
                        // A null return is treated as success; the result XML comes back through
                        // the ref argument.
                        ReturnValue = objWebService.DoSearch(InputXmlDoc.OuterXml, ref SearchOutputResultXMLString);

                        // Filters and skipped filters are one-shot: they are emptied here whatever
                        // the service returned. An exception thrown before this point leaves them
                        // in place for the next call.
                        AvoidFilters.Clear();
                        FilterValues.Clear();

                        // PrepareListXML was just set by PrepareSearchInputXml from the
                        // configuration's GenerateList attribute. Only the list-building branch
                        // updates the stored result and configuration properties.
                        if (ReturnValue == null && PrepareListXML)
                        {
                            m_SearchOutputResultXML = SearchOutputResultXMLString;
                            m_ConfigurationXML = ConfigXML;

                            PrepareListXml(ConfigXML, SearchOutputResultXMLString, out OutputListXML);
                        }
                        else if (ReturnValue == null)
                        {
                            OutputListXML = SearchOutputResultXMLString;
                        }
                    }
                }
                else
                {
                    ReturnValue = "Error";
                }
            }
            catch (Exception e)
            {
                ReturnValue = e.Message.ToString();
            }
            return ReturnValue;
        }
        /// <summary>
        /// Builds a list holding a header and an empty group for the named configuration. A
        /// separate ListFacade does the work, so this instance's filters, parameters, flags and row
        /// count are neither used nor changed. With no search output the result has a Group with
        /// Value None and EndRow 0, and NumberOfRows 0. HeaderListXML stays as passed in when the
        /// configuration is not found, and exceptions are rethrown.
        /// </summary>
        public void ReturnHeaderForEmptyList(string SolutionName, string WidgetName, string ListConfigName, ref string HeaderListXML)
        {
            string strConfigXML = null;
            ListFacade objListFacade = null;
            try
            {
                objListFacade = new ListFacade(SessionID, UserID, TenantName, CurrentLanguage);
                strConfigXML = objListFacade.GetConfigurationXML(SolutionName, WidgetName, ListConfigName);

                if (strConfigXML != null && strConfigXML.Length > 0)
                {
                    objListFacade.PrepareListXml(strConfigXML, null, out HeaderListXML);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }
        /// <summary>
        /// Regroups a finished list by the text of one column. The source first runs through the
        /// tenant's SortListXSLT stylesheet and is then loaded into two documents. One is only read
        /// for its rows; the other has its first Group removed and receives the new groups. Groups
        /// appear in the order their values first occur in the sorted rows, and rows lacking the
        /// column are dropped. Returns true; parse, stylesheet and missing-node errors propagate as
        /// exceptions.
        /// </summary>
        public bool GroupXML(string SourceXML, ref string GroupedXML, string ColumnName)
        {
            XmlDocument xmldoc = null;
            XmlDocument clonedXmldoc = null;
            XmlNode newNode = null;
            XmlNode oldNode = null;
            XmlNodeList nodes = null;
            XmlNode childOldNode = null;
            string nodeValue = null;
            string xPathExpression = null;
            XmlNode currentNode = null;
            XmlNodeList groups = null;
            StringBuilder sb = new StringBuilder();
            XslCompiledTransform myXslTransform = null;
            StringReader reader = new StringReader(SourceXML);
            // Stylesheet path: installation directory, then tenant name, then
            // \XSLT\SortListXSLT.xslt.
            sb.AppendFormat(@"{0}{1}\XSLT\SortListXSLT.xslt", ALSolutionCommon.GetInstallationDir(), this.TenantName);
            myXslTransform = Welbeza.ALCommon.GetXslCompiledTransformObject(sb.ToString());

            XPathDocument myXPathDoc = new XPathDocument(reader);

            XPathNavigator myNavigator = myXPathDoc.CreateNavigator();
            Stream transformedStream = new MemoryStream();
            // The transform writes into a memory stream, which is rewound and read back as the new
            // source text.
            myXslTransform.Transform(myNavigator, null, transformedStream);

            transformedStream.Position = 0;
            StreamReader sr = new StreamReader(transformedStream);

            SourceXML = sr.ReadToEnd();
            
            
            xmldoc = new XmlDocument();
            clonedXmldoc = new XmlDocument();
            
            xmldoc.LoadXml(SourceXML);
            clonedXmldoc.LoadXml(SourceXML);

            
            // The source must contain List/Data/Group. Only the first such Group is removed, and
            // new groups are appended under the same Data element.
            currentNode = clonedXmldoc.SelectSingleNode("List/Data");
            oldNode = clonedXmldoc.SelectSingleNode("List/Data/Group");
            childOldNode = oldNode.ParentNode;

            
            childOldNode.RemoveChild(oldNode);
            // Rows are read from the untouched copy, so removing the Group from the other document
            // does not disturb this iteration.
            nodes = xmldoc.SelectNodes("List/Data/Group/Row");
            foreach (XmlNode xNode in nodes)
            {
                // The column name goes into the XPath between single quotes and is matched against
                // the Column Name attribute.
                xPathExpression = "Column[@Name='" + ColumnName + "']";
                childOldNode = xNode.SelectSingleNode(xPathExpression);

                if (childOldNode != null)
                {
                    nodeValue = childOldNode.InnerText;
                    // Groups are matched by their Value attribute; the helper builds the XPath
                    // literal from the row's column text.
                    xPathExpression = "List/Data/Group[@Value=" + Welbeza.ALXmlUtil.GetXpathValueString(nodeValue) + "]";
                    oldNode = null;
                    oldNode = clonedXmldoc.SelectSingleNode(xPathExpression);

                    // For the first row with a new value, the code creates the Group, sets Value
                    // and then copies every attribute of the matching column onto it. As a result,
                    // a column attribute named Value would replace the text value.
                    if (oldNode == null)
                    {
                        oldNode = clonedXmldoc.CreateElement("Group");
                        ((XmlElement)oldNode).SetAttribute("Value", nodeValue);

                        foreach (XmlAttribute eachAttribute in childOldNode.Attributes)
                        {
                            ((XmlElement)oldNode).SetAttribute(eachAttribute.Name, eachAttribute.Value);
                        }

                        // ImportNode with a deep copy brings the whole row, including its Column
                        // children, into the rebuilt document.
                        oldNode.AppendChild(clonedXmldoc.ImportNode(xNode, true));
                        currentNode.AppendChild(oldNode);
                    }
                    else
                    {
                        oldNode.AppendChild(clonedXmldoc.ImportNode(xNode, true));
                    }
                }
            }

            {
                // Order numbers run on across groups, and each EndRow holds the running total.
                // Example: groups with 2 and 3 rows get Orders 1–2 and 3–5, EndRow 2 and 5, and
                // NumberOfRows 5.
                long lcounter = 0;
                // '//Group' selects every Group in document order, including any Groups other than
                // the first that were left over from the source.
                groups = clonedXmldoc.SelectNodes("//Group");
                
                foreach (XmlNode groupNode in groups)
                {
                    nodes = groupNode.SelectNodes("Row");
                    foreach (XmlNode xNode in nodes)
                    {
                        lcounter++;
                        ((XmlElement)xNode).SetAttribute("Order", lcounter.ToString());
                    }
                    ((XmlElement)groupNode).SetAttribute("EndRow", lcounter.ToString());
                }

                
                oldNode = null;
                oldNode = clonedXmldoc.SelectSingleNode("List");
                ((XmlElement)oldNode).SetAttribute("NumberOfRows", lcounter.ToString());
                // Also exposed through NumberOfRows.
                m_NumberOfRows = Convert.ToUInt64(lcounter); 

                // Returns the markup of the rebuilt document.
                GroupedXML = clonedXmldoc.InnerXml;
                return true;
            }
        }
        //Grouping of Metering requests by JFN#/Meter Read Timestamp displayed the JFN# rather than the Job Description: This is a new method specifically for grouping job forms for displaying meter reading group by column value
        public bool GroupXML_Ex(string SourceXML, ref string GroupedXML, string ColumnName, string DisplayColumnName)
        {
            XmlDocument xmldoc = null;
            XmlDocument clonedXmldoc = null;
            XmlNode newNode = null;
            XmlNode oldNode = null;
            XmlNodeList nodes = null;
            XmlNode childOldNode = null;
            string nodeValue = null;
            string xPathExpression = null;
            XmlNode currentNode = null;
            XmlNodeList groups = null;
            StringBuilder sb = new StringBuilder();
            XslCompiledTransform myXslTransform = null;
            StringReader reader = new StringReader(SourceXML);
            sb.AppendFormat(@"{0}{1}\XSLT\SortListXSLT.xslt", ALSolutionCommon.GetInstallationDir(), this.TenantName);
            myXslTransform = Welbeza.ALCommon.GetXslCompiledTransformObject(sb.ToString());

            XPathDocument myXPathDoc = new XPathDocument(reader);

            XPathNavigator myNavigator = myXPathDoc.CreateNavigator();
            Stream transformedStream = new MemoryStream();
            myXslTransform.Transform(myNavigator, null, transformedStream);

            transformedStream.Position = 0;
            StreamReader sr = new StreamReader(transformedStream);

            SourceXML = sr.ReadToEnd();


            xmldoc = new XmlDocument();
            clonedXmldoc = new XmlDocument();

            xmldoc.LoadXml(SourceXML);
            clonedXmldoc.LoadXml(SourceXML);


            currentNode = clonedXmldoc.SelectSingleNode("List/Data");
            oldNode = clonedXmldoc.SelectSingleNode("List/Data/Group");
            childOldNode = oldNode.ParentNode;


            childOldNode.RemoveChild(oldNode);
            nodes = xmldoc.SelectNodes("List/Data/Group/Row");
            foreach (XmlNode xNode in nodes)
            {
                xPathExpression = "Column[@Name='" + ColumnName + "']";
                childOldNode = xNode.SelectSingleNode(xPathExpression);

                if (childOldNode != null)
                {
                    nodeValue = childOldNode.InnerText;
                    // The lookup uses GroupByValue, so two groups may show the same Value text yet
                    // stay separate when their grouping values differ.
                    xPathExpression = "List/Data/Group[@GroupByValue=" + Welbeza.ALXmlUtil.GetXpathValueString(nodeValue) + "]";
                    oldNode = null;
                    oldNode = clonedXmldoc.SelectSingleNode(xPathExpression);

                    if (oldNode == null)
                    {
                        oldNode = clonedXmldoc.CreateElement("Group");

                        //For Displayvalue
                        string DisplayValue = null;
                        // The display column must exist in every row that starts a new group.
                        // Otherwise SelectSingleNode returns null and reading InnerText throws.
                        xPathExpression = "Column[@Name='" + DisplayColumnName + "']";
                        DisplayValue = xNode.SelectSingleNode(xPathExpression).InnerText;
                        ((XmlElement)oldNode).SetAttribute("Value", DisplayValue);
                        //For GroupByValue

                        ((XmlElement)oldNode).SetAttribute("GroupByValue", nodeValue);

                        // Attributes of the grouping column are copied after Value and
                        // GroupByValue are set, so column attributes with either name overwrite
                        // them.
                        foreach (XmlAttribute eachAttribute in childOldNode.Attributes)
                        {
                            ((XmlElement)oldNode).SetAttribute(eachAttribute.Name, eachAttribute.Value);
                        }

                        oldNode.AppendChild(clonedXmldoc.ImportNode(xNode, true));
                        currentNode.AppendChild(oldNode);
                    }
                    else
                    {
                        oldNode.AppendChild(clonedXmldoc.ImportNode(xNode, true));
                    }
                }
            }

            {
                // Numbering pass identical to GroupXML: Order runs across groups, EndRow is the
                // running total, and NumberOfRows is the grand total.
                long lcounter = 0;
                groups = clonedXmldoc.SelectNodes("//Group");

                foreach (XmlNode groupNode in groups)
                {
                    nodes = groupNode.SelectNodes("Row");
                    foreach (XmlNode xNode in nodes)
                    {
                        lcounter++;
                        ((XmlElement)xNode).SetAttribute("Order", lcounter.ToString());
                    }
                    ((XmlElement)groupNode).SetAttribute("EndRow", lcounter.ToString());
                }


                oldNode = null;
                oldNode = clonedXmldoc.SelectSingleNode("List");
                ((XmlElement)oldNode).SetAttribute("NumberOfRows", lcounter.ToString());
                m_NumberOfRows = Convert.ToUInt64(lcounter);

                GroupedXML = clonedXmldoc.InnerXml;
                return true;
            }
        }
       
        /// <summary>
        /// Stores the list reference itself, not a copy. PrepareListRow reads it for every row of
        /// later builds until it is replaced.
        /// </summary>
        public void AddSelectedValueList(List<string> SelectedValueList, string ColumnName)
        {
            m_SelectedValueList = SelectedValueList;
            m_SelectedColumnName = ColumnName;
        }
        /// <summary>
        /// Reads the ListConfiguration file for the solution and widget and returns the OuterXml of
        /// the Configuration element whose Name equals ConfigListName, or null when none matches. A
        /// missing file makes XPathDocument throw. The name is placed inside single quotes in the
        /// XPath.
        /// </summary>
        public string GetConfigurationXML(string SolutionName, string WidgetName, string ConfigListName)
        {
            String sFileChacheConfigParam, sXPathQuery, ConfigString;
            System.Xml.XPath.XPathDocument doc_NameList;
            System.Xml.XPath.XPathNavigator nav_NameList;
            System.Xml.XPath.XPathNavigator nav_ConfigListName;
            System.Xml.XPath.XPathNavigator node;
            StringBuilder stbrBuilderExpr;

            ConfigString = null;
            sFileChacheConfigParam = GetConfigurationXMLPath(SolutionName, WidgetName, "ListConfiguration");
            doc_NameList = new XPathDocument(sFileChacheConfigParam);
            nav_NameList = doc_NameList.CreateNavigator();
            stbrBuilderExpr = new StringBuilder();
            stbrBuilderExpr.AppendFormat("ListConfiguration/Configuration[@Name='{0}']", ConfigListName);
            nav_ConfigListName = nav_NameList.SelectSingleNode(stbrBuilderExpr.ToString());
            // A matched configuration must contain DisplayLayout/List, because its Title is read
            // without a null check.
            if ((nav_ConfigListName != null) && (nav_ConfigListName.OuterXml != null) && (nav_ConfigListName.OuterXml.Length > 0))
            {
                ConfigString = nav_ConfigListName.OuterXml;
                node = nav_ConfigListName.SelectSingleNode("DisplayLayout/List");
                // XPathNavigator.GetAttribute returns an empty string when the attribute is
                // missing.
                m_ListTitle = node.GetAttribute("Title", "");
            }
            return ConfigString;
        }
        /// <summary>
        /// Replaces every occurrence of each key's text in the whole configuration string, in
        /// element names and attribute values alike. Example: key 'STATUSKEY' with value 'Open'
        /// turns Value="STATUSKEY" into Value="Open". Hashtable order is not defined. When one key
        /// is part of another, or a value contains another key, the result therefore depends on
        /// which key is replaced first.
        /// </summary>
        private void ReplaceFilterValues(ref string ConfigXML)
        {
            IDictionaryEnumerator ioIDictionaryEnumerator = null;
            string strKEY = null;
            string strValue = null;

            ioIDictionaryEnumerator = FilterValues.GetEnumerator();
            while (ioIDictionaryEnumerator.MoveNext())
            {
                strKEY = (string)ioIDictionaryEnumerator.Key;
                strValue = (string)ioIDictionaryEnumerator.Value;
                ConfigXML = ConfigXML.Replace(strKEY, strValue);
            }
        }
        /// <summary>
        /// Builds the flat search request: a SEARCHCOLLECTION root holding one SEARCH with the
        /// target object's type, sort, case and result settings, followed by a FILTERLIST and a
        /// FIELDCOLLECTION. The configuration must have a Configuration root with SearchTarget and
        /// SearchTarget/SearchFilters/TargetObject, since these are cast and read without checks.
        /// It also sets PrepareListXML, which GetList reads afterwards.
        /// </summary>
        public string PrepareSearchInputXml(string ConfigXML)
        {
            XmlDocument ConfigXmlDoc = null;
            XmlDocument InputXmlDoc = null;
            XmlNodeList SearchFilter = null;
            XmlNodeList TargetEntityColumns = null;
            XmlNodeList RelatedEntityColumns = null;
            XmlNodeList RelatedFacetColumns = null;
            XmlNode ConfigXmlNode = null;
            XmlNode TargetEntityNode = null;
            XmlNode SearchFilterNode = null;
            XmlNode SearchFilterValueList = null;
            XmlElement SearchCollection = null;
            XmlElement Search = null;
            XmlElement TargetObject = null;
            XmlElement TargetObjectType = null;
            XmlElement SortColumn = null;
            XmlElement SortOrder = null;
            XmlElement IsCaseSensitive = null;
            XmlElement MaxResultSize = null;
            XmlElement SearchString = null;
            XmlElement SearchAllFacets = null;
            XmlElement FilterList = null;
            XmlElement FieldCollection = null;
            string IsCaseSensitiveString = null;
            string FilterNavigationPath = null;
            string InputXmlString = null;
            XmlNode NodeToChk = null, ColumnNode = null;

            ConfigXmlDoc = new XmlDocument();
            ConfigXmlDoc.LoadXml(ConfigXML);

            ConfigXmlNode = ConfigXmlDoc.SelectSingleNode("Configuration");

            NodeToChk = ConfigXmlNode.Attributes.GetNamedItem("GenerateList");
            // Reset on every call, so only the current configuration's GenerateList decides. Only
            // the value FALSE, in any case, disables list generation.
            PrepareListXML = true;

            if (NodeToChk != null && NodeToChk.InnerText.ToUpper() == "FALSE")
            {
                PrepareListXML = false;
            }
            
            IsCaseSensitiveString = "False";
            InputXmlDoc = new XmlDocument();
            //create root element SearchCollection and append inputxml
            SearchCollection = InputXmlDoc.CreateElement("SEARCHCOLLECTION");

            TargetEntityNode = ConfigXmlNode.SelectSingleNode("SearchTarget");

            //prepare the target filter
            Search = InputXmlDoc.CreateElement("SEARCH");
            SearchCollection.AppendChild(Search);

            TargetObject = InputXmlDoc.CreateElement("TARGETOBJECT");
            TargetObject.InnerText = ((XmlElement)TargetEntityNode).GetAttribute("ObjectName");
            Search.AppendChild(TargetObject);

            TargetObjectType = InputXmlDoc.CreateElement("TARGETOBJECTTYPE");
            TargetObjectType.InnerText = ((XmlElement)TargetEntityNode).GetAttribute("ObjectType");
            Search.AppendChild(TargetObjectType);

            SortColumn = InputXmlDoc.CreateElement("SORTCOLUMN");
            SortColumn.InnerText = ((XmlElement)TargetEntityNode).GetAttribute("SortColumn");
            Search.AppendChild(SortColumn);

            SortOrder = InputXmlDoc.CreateElement("SORTORDER");
            SortOrder.InnerText = ((XmlElement)TargetEntityNode).GetAttribute("SortOrder");
            Search.AppendChild(SortOrder);

            IsCaseSensitive = InputXmlDoc.CreateElement("ISCASESENSITIVE");
            IsCaseSensitive.InnerText = ((XmlElement)TargetEntityNode).GetAttribute("IsCasesensitive");
            // The same attribute text goes into every FILTER's ISCASESENSITIVE.
            // XmlElement.GetAttribute yields an empty string when the attribute is absent, and
            // that replaces the earlier False.
            IsCaseSensitiveString = ((XmlElement)TargetEntityNode).GetAttribute("IsCasesensitive");
            Search.AppendChild(IsCaseSensitive);

            // MAXRESULTSIZE is emitted only when MaxSearchResult is present. The other SEARCH
            // children are always emitted, with empty text when their attribute is missing.
            NodeToChk = TargetEntityNode.Attributes.GetNamedItem("MaxSearchResult");

            if (NodeToChk != null)
            {
                MaxResultSize = InputXmlDoc.CreateElement("MAXRESULTSIZE");
                MaxResultSize.InnerText = NodeToChk.InnerText;
                Search.AppendChild(MaxResultSize);
            }

            SearchString = InputXmlDoc.CreateElement("SEARCHSTRING");
            SearchString.InnerText = ((XmlElement)TargetEntityNode).GetAttribute("SearchString");
            Search.AppendChild(SearchString);

            SearchAllFacets = InputXmlDoc.CreateElement("SEARCHALLFACETS");
            SearchAllFacets.InnerText = ((XmlElement)TargetEntityNode).GetAttribute("SearchAllFacets");
            Search.AppendChild(SearchAllFacets);

            //prepare target filter list

            FilterList = InputXmlDoc.CreateElement("FILTERLIST");

            //Prepare Target Entity filters
            SearchFilter = null;
            SearchFilterNode = null;
            SearchFilterValueList = null;

            // Target-object filters are added first, all using the TargetObject element's
            // NavigationPath. Related filters follow, each group with its own path.
            // PrepareSearchFilter appends one FILTER per selected value.
            SearchFilterNode = TargetEntityNode.SelectSingleNode("SearchFilters/TargetObject");

            FilterNavigationPath = ((XmlElement)SearchFilterNode).GetAttribute("NavigationPath");
            foreach (XmlNode eachTargetObjectFilter in SearchFilterNode.SelectNodes("Filter"))
            {
                SearchFilterValueList = eachTargetObjectFilter.SelectSingleNode("FilterValueList");
                PrepareSearchFilter(InputXmlDoc, FilterList, eachTargetObjectFilter, SearchFilterValueList, FilterNavigationPath, IsCaseSensitiveString);
            }


            SearchFilterValueList = null;
            SearchFilterNode = null;

            SearchFilter = TargetEntityNode.SelectNodes("SearchFilters/RelatedFilter");
            //Prepare Related Entity Filters
            foreach (XmlNode EachRelatedEntityFilter in SearchFilter)
            {
                FilterNavigationPath = ((XmlElement)EachRelatedEntityFilter).GetAttribute("NavigationPath");
                foreach (XmlNode EachFilterValue in EachRelatedEntityFilter.SelectNodes("Filter"))
                {
                    SearchFilterValueList = EachFilterValue.SelectSingleNode("FilterValueList");
                    PrepareSearchFilter(InputXmlDoc, FilterList, EachFilterValue, SearchFilterValueList, FilterNavigationPath, IsCaseSensitiveString);
                }

            }

            // FILTERLIST is appended once it has been filled, and FIELDCOLLECTION follows it,
            // fixing their order within SEARCH.
            Search.AppendChild(FilterList);

            FieldCollection = InputXmlDoc.CreateElement("FIELDCOLLECTION");
            Search.AppendChild(FieldCollection);

            //prepare TargetEntity Fields
            TargetEntityColumns = null;
            // Target columns become one TARGETENTITYFIELDS element, created even when the column
            // list is empty. Each RelatedEntity and RelatedFacet then gets its own
            // RELATEDENTITYFIELDS or RELATEDFACETFIELDS element carrying its NavigationPath,
            // ApplyFilter and Hierarchy.
            TargetEntityColumns = ConfigXmlNode.SelectNodes("DisplayLayout/List/DisplayColumns/TargetObject/Column");
            if (TargetEntityColumns != null)
            {
                PrepareFieldCollectionColumns(InputXmlDoc, FieldCollection, TargetEntityColumns, "TARGETENTITYFIELDS", "", "", "");
            }

            RelatedEntityColumns = null;
            RelatedEntityColumns = ConfigXmlNode.SelectNodes("DisplayLayout/List/DisplayColumns/RelatedEntities/RelatedEntity");

            if (RelatedEntityColumns != null)
            {
                foreach (XmlNode eachRelatedEntity in RelatedEntityColumns)
                {
                    PrepareFieldCollectionColumns(InputXmlDoc, FieldCollection, eachRelatedEntity.SelectNodes("Column"), "RELATEDENTITYFIELDS", ((XmlElement)eachRelatedEntity).GetAttribute("NavigationPath"), ((XmlElement)eachRelatedEntity).GetAttribute("ApplyFilter"), ((XmlElement)eachRelatedEntity).GetAttribute("Hierarchy"));
                }
            }

            RelatedFacetColumns = null;
            RelatedFacetColumns = ConfigXmlNode.SelectNodes("DisplayLayout/List/DisplayColumns/RelatedFacets/RelatedFacet");

            //Prepare Related Facet Fields
            if (RelatedFacetColumns != null)
            {
                foreach (XmlNode eachRelatedEntity in RelatedFacetColumns)
                {
                    PrepareFieldCollectionColumns(InputXmlDoc, FieldCollection, eachRelatedEntity.SelectNodes("Column"), "RELATEDFACETFIELDS", ((XmlElement)eachRelatedEntity).GetAttribute("NavigationPath"), ((XmlElement)eachRelatedEntity).GetAttribute("ApplyFilter"), ((XmlElement)eachRelatedEntity).GetAttribute("Hierarchy"));
                }
            }

            //Append elements and return result
            InputXmlDoc.AppendChild(SearchCollection);
            if (InputXmlDoc != null)
            {
                InputXmlString = InputXmlDoc.OuterXml;
            }
            return InputXmlString;
        }
        /// <summary>
        /// Builds the request used by GetHierarchicalSearchXML: a SEARCH root with target object,
        /// type, AUTHORIZATIONREQUIRED fixed to TRUE, and a TARGETENTITY. TARGETENTITY holds
        /// SORTLIST, FILTERLIST, SELECTLIST and one RELATIONSHIP per related entity or facet that
        /// has columns. Filters and columns are gathered as text in the shared StringBuilders, so
        /// GetHierarchicalSearchXML must create them first. It assumes the same configuration shape
        /// as PrepareSearchInputXml.
        /// </summary>
        private string PrepareGetHierarchicalSearchInputXml(string ConfigXML)
        {
            XmlDocument InputXmlDoc = null;
            XmlElement SearchCollection = null;
            XmlDocument ConfigXmlDoc = null;
            XmlNodeList RelatedFilter = null;
            XmlNodeList TargetEntityColumns = null;
            XmlNodeList RelatedEntityColumns = null;
            XmlNodeList RelatedFacetColumns = null;
            XmlNode ConfigXmlNode = null;
            XmlNode TargetEntityNode = null;
            XmlNode SearchFilterValueList = null;
            string FilterNavigationPath = null;
            string IsCaseSensitiveString = null;
            string InputXmlString = null;

            ConfigXmlDoc = new XmlDocument();
            ConfigXmlDoc.LoadXml(ConfigXML);

            ConfigXmlNode = ConfigXmlDoc.SelectSingleNode("Configuration");
            TargetEntityNode = ConfigXmlNode.SelectSingleNode("SearchTarget");

            //create xml document and root element SearchCollection 
            InputXmlDoc = new XmlDocument();

            //prepare the search element
            SearchCollection = InputXmlDoc.CreateElement("SEARCH");

            XmlElement Node = InputXmlDoc.CreateElement("TARGETOBJECT");
            Node.InnerText = ((XmlElement)TargetEntityNode).GetAttribute("ObjectName");
            SearchCollection.AppendChild(Node);

            Node = InputXmlDoc.CreateElement("TARGETOBJECTTYPE");
            Node.InnerText = ((XmlElement)TargetEntityNode).GetAttribute("ObjectType");
            SearchCollection.AppendChild(Node);

            Node = InputXmlDoc.CreateElement("AUTHORIZATIONREQUIRED");
            Node.InnerText = "TRUE";
            SearchCollection.AppendChild(Node);

            // TARGETENTITY is appended before the optional MAXRESULTSIZE, SEARCHSTRING and
            // SEARCHALLFACETS, so those follow it inside SEARCH.
            XmlElement TargetObject = InputXmlDoc.CreateElement("TARGETENTITY");
            SearchCollection.AppendChild(TargetObject);

            // Here a missing IsCasesensitive attribute falls back to False, and that text is
            // passed to every filter fragment.
            IsCaseSensitiveString = ((XmlElement)TargetEntityNode).GetAttribute("IsCasesensitive");
            if (string.IsNullOrEmpty(IsCaseSensitiveString))
            {
                IsCaseSensitiveString = "False";
            }

            //prepare sortexpression
            if (!string.IsNullOrEmpty(((XmlElement)TargetEntityNode).GetAttribute("SortColumn")))
            {
                XmlElement SortListEle = InputXmlDoc.CreateElement("SORTLIST");
                // A configured SortColumn becomes the first SORTEXPRESSION, without a
                // SORTSEQUENCE. Column-level sort expressions are appended after it further down.
                SortListEle.InnerXml = "<SORTEXPRESSION>\r\n\t\t\t\t\t<SORTORDER>"
                                        + ((XmlElement)TargetEntityNode).GetAttribute("SortOrder")
                                        + "</SORTORDER>\r\n\t\t\t\t\t<COLUMNNAME>"
                                        + ((XmlElement)TargetEntityNode).GetAttribute("SortColumn")
                                        + "</COLUMNNAME></SORTEXPRESSION>";
                TargetObject.AppendChild(SortListEle);
            }

            //prepare maxresultsize
            XmlNode NodeToChk = TargetEntityNode.Attributes.GetNamedItem("MaxSearchResult");
            if (NodeToChk != null)
            {
                Node = InputXmlDoc.CreateElement("MAXRESULTSIZE");
                Node.InnerText = NodeToChk.InnerText;
                SearchCollection.AppendChild(Node);
            }

            Node = InputXmlDoc.CreateElement("SEARCHSTRING");
            Node.InnerText = ((XmlElement)TargetEntityNode).GetAttribute("SearchString");
            SearchCollection.AppendChild(Node);

            if (!string.IsNullOrEmpty(((XmlElement)TargetEntityNode).GetAttribute("SearchAllFacets")))
            {
                Node = InputXmlDoc.CreateElement("SEARCHALLFACETS");
                Node.InnerText = ((XmlElement)TargetEntityNode).GetAttribute("SearchAllFacets");
                SearchCollection.AppendChild(Node);
            }

            //Prepare Target Entity filters
            XmlNode SearchFilterNode = null;

            // Set only around the target object's filters, so their fragments carry no
            // RELATIONSHIPNAME.
            IsTargetFilters = true;

            SearchFilterNode = TargetEntityNode.SelectSingleNode("SearchFilters/TargetObject");
            FilterNavigationPath = ((XmlElement)SearchFilterNode).GetAttribute("NavigationPath");

            // Passing a null document and parent node works here because GetNSearchInputXML is
            // true, so PrepareSearchFilter writes only to sb_FilterList.
            foreach (XmlNode eachTargetObjectFilter in SearchFilterNode.SelectNodes("Filter"))
            {
                SearchFilterValueList = eachTargetObjectFilter.SelectSingleNode("FilterValueList");
                PrepareSearchFilter(null, null, eachTargetObjectFilter, SearchFilterValueList, FilterNavigationPath, IsCaseSensitiveString);
            }

            IsTargetFilters = false;

            //Prepare Related Entity Filters

            RelatedFilter = TargetEntityNode.SelectNodes("SearchFilters/RelatedFilter");

            foreach (XmlNode EachRelatedEntityFilter1 in RelatedFilter)
            {
                FilterNavigationPath = ((XmlElement)EachRelatedEntityFilter1).GetAttribute("NavigationPath");
                foreach (XmlNode EachFilterValue in EachRelatedEntityFilter1.SelectNodes("Filter"))
                {
                    SearchFilterValueList = EachFilterValue.SelectSingleNode("FilterValueList");
                    PrepareSearchFilter(null, null, EachFilterValue, SearchFilterValueList, FilterNavigationPath, IsCaseSensitiveString);
                }

            }

            // All filter fragments, target and related, are parsed together into one FILTERLIST,
            // and then the buffer is emptied.
            XmlElement FilterListEle = InputXmlDoc.CreateElement("FILTERLIST");
            FilterListEle.InnerXml = sb_FilterList.ToString();
            TargetObject.AppendChild(FilterListEle);
            sb_FilterList.Remove(0, sb_FilterList.Length);

            //prepare TargetEntity Fields for SELECTLIST
            TargetEntityColumns = ConfigXmlNode.SelectNodes("DisplayLayout/List/DisplayColumns/TargetObject/Column");
            if (TargetEntityColumns != null)
            {
                PrepareFieldCollectionColumns(null, null, TargetEntityColumns, "TARGETENTITYFIELDS", "", "", "");
            }

            // A SELECTLIST is added only when target columns produced expressions. Sort
            // expressions gathered from those columns are merged into SORTLIST, which is created
            // if the configuration had no SortColumn. The sort buffer is not read again after this
            // block, so sort flags on related columns do not reach the request.
            if (sb_FieldSelectList.Length > 0)
            {
                XmlElement FieldSelectList = InputXmlDoc.CreateElement("SELECTLIST");
                FieldSelectList.InnerXml = sb_FieldSelectList.ToString();
                TargetObject.AppendChild(FieldSelectList);
                sb_FieldSelectList.Remove(0, sb_FieldSelectList.Length);

                if (sb_SortSelectList.Length > 0)
                {
                    if (TargetObject.SelectSingleNode("SORTLIST") == null)
                    {
                        XmlElement SortListEle = InputXmlDoc.CreateElement("SORTLIST");
                        TargetObject.AppendChild(SortListEle);
                    }
                    TargetObject.SelectSingleNode("SORTLIST").InnerXml = TargetObject.SelectSingleNode("SORTLIST").InnerXml + sb_SortSelectList.ToString();
                }
                sb_SortSelectList.Remove(0, sb_SortSelectList.Length);
            }

            RelatedEntityColumns = ConfigXmlNode.SelectNodes("DisplayLayout/List/DisplayColumns/RelatedEntities/RelatedEntity");

            if (RelatedEntityColumns != null)
            {
                foreach (XmlNode eachRelatedEntity in RelatedEntityColumns)
                {
                    PrepareFieldCollectionColumns(null, null, eachRelatedEntity.SelectNodes("Column"), "RELATEDENTITYFIELDS", ((XmlElement)eachRelatedEntity).GetAttribute("NavigationPath"), ((XmlElement)eachRelatedEntity).GetAttribute("ApplyFilter"), ((XmlElement)eachRelatedEntity).GetAttribute("Hierarchy"));
                    // Each related entity that produced select expressions becomes a RELATIONSHIP
                    // whose NAME is its NavigationPath after the first dot, e.g. 'Order.Customer'
                    // gives 'Customer'. A path without a dot is used whole, because IndexOf
                    // returns -1.
                    if (sb_FieldSelectList.Length > 0)
                    {
                        XmlElement RelationShip = InputXmlDoc.CreateElement("RELATIONSHIP");
                        RelationShip.SetAttribute("NAME", ((XmlElement)eachRelatedEntity).GetAttribute("NavigationPath").Substring(((XmlElement)eachRelatedEntity).GetAttribute("NavigationPath").IndexOf(".") + 1));

                        XmlElement FieldSelectList = InputXmlDoc.CreateElement("SELECTLIST");
                        FieldSelectList.InnerXml = sb_FieldSelectList.ToString();
                        RelationShip.AppendChild(FieldSelectList);
                        TargetObject.AppendChild(RelationShip);
                        sb_FieldSelectList.Remove(0, sb_FieldSelectList.Length);
                    }
                }
            }

            RelatedFacetColumns = ConfigXmlNode.SelectNodes("DisplayLayout/List/DisplayColumns/RelatedFacets/RelatedFacet");

            //Prepare Related Facet Fields
            if (RelatedFacetColumns != null)
            {
                foreach (XmlNode eachRelatedEntity in RelatedFacetColumns)
                {
                    // Related facets are handled exactly like related entities, each adding its
                    // own RELATIONSHIP after theirs.
                    PrepareFieldCollectionColumns(null, null, eachRelatedEntity.SelectNodes("Column"), "RELATEDFACETFIELDS", ((XmlElement)eachRelatedEntity).GetAttribute("NavigationPath"), ((XmlElement)eachRelatedEntity).GetAttribute("ApplyFilter"), ((XmlElement)eachRelatedEntity).GetAttribute("Hierarchy"));
                    if (sb_FieldSelectList.Length > 0)
                    {
                        XmlElement RelationShip = InputXmlDoc.CreateElement("RELATIONSHIP");
                        RelationShip.SetAttribute("NAME", ((XmlElement)eachRelatedEntity).GetAttribute("NavigationPath").Substring(((XmlElement)eachRelatedEntity).GetAttribute("NavigationPath").IndexOf(".") + 1));

                        XmlElement FieldSelectList = InputXmlDoc.CreateElement("SELECTLIST");
                        FieldSelectList.InnerXml = sb_FieldSelectList.ToString();
                        RelationShip.AppendChild(FieldSelectList);
                        TargetObject.AppendChild(RelationShip);
                        sb_FieldSelectList.Remove(0, sb_FieldSelectList.Length);
                    }
                }
            }

            //Append elements and return result 
            InputXmlDoc.AppendChild(SearchCollection);
            if (InputXmlDoc != null)
            {
                InputXmlString = InputXmlDoc.OuterXml;
            }
            return InputXmlString;
        }
        /// <summary>
        /// Entry point for the hierarchical request. It switches this instance into fragment mode
        /// and gives it fresh buffers, discarding anything left from an earlier call, before
        /// building the request text.
        /// </summary>
        public string GetHierarchicalSearchXML(string ConfigXML)
        {
            string InputXml = null;
            GetNSearchInputXML = true;
            sb_SortSelectList = new StringBuilder(50);
            sb_FieldSelectList = new StringBuilder(100);
            sb_FilterList = new StringBuilder(100);
            InputXml = PrepareGetHierarchicalSearchInputXml(ConfigXML);
            return InputXml;
        }

        /// <summary>
        /// Turns one configured Filter into request filters, one per FilterValue under its
        /// FilterValueList, unless its Name is in AvoidFilters. In document mode, each value
        /// becomes a FILTER with FIELDNAME, OPERATOR, FIELDVALUE, ISCASESENSITIVE and
        /// NAVIGATIONPATH, appended to FilterListNode. In fragment mode, text goes to
        /// sb_FilterList, with RELATIONSHIPNAME for related filters. SelectedValueNodeList must not
        /// be null.
        /// </summary>
        private void PrepareSearchFilter(XmlDocument ParentDocumnet, XmlNode FilterListNode, XmlNode SearchFilterNode, XmlNode SelectedValueNodeList, string NavigationPath, string IsCaseSensitive)
        {
            XmlNode dateNode = null;
            XmlNode SelectedValueNode = null;
            XmlElement FilterNode = null;
            XmlElement FieldNameElement = null;
            XmlElement OperatorElement = null;
            XmlElement FieldValueElement = null;
            XmlElement IsCaseSensitiveElement = null;
            XmlElement NavigationPathElement = null;
            // Separator token between the two parts of a currency filter value.
            string[] CurrencyContaint = { "$AL$" };
            string FieldValueElementValue = null;
            string SearchFilterName = null;
            string Operator = null;
            string UIType = null;
            string DataType = null;
            StringBuilder SbNodeValue = null;

            // Order numbers for range VALUE elements run on across all FilterValues of this
            // filter: the first range gets 1 and 2, the next gets 3 and 4.
            int order = 1;

            foreach (XmlNode EachSelectValue in SelectedValueNodeList.SelectNodes("FilterValue"))
            {
                SearchFilterName = ((XmlElement)SearchFilterNode).GetAttribute("Name");
                if (!AvoidFilters.Contains(SearchFilterName))
                {
                    Operator = ((XmlElement)SearchFilterNode).GetAttribute("Operator");
                    UIType = ((XmlElement)SearchFilterNode).GetAttribute("UIType");
                    DataType = ((XmlElement)SearchFilterNode).GetAttribute("DataType");

                    //this condition executes only when the inputXML preparation is used
                    if (!GetNSearchInputXML)
                    {
                        // In document mode the FILTER skeleton is built before the operator
                        // switch, so the date branch can still rewrite OPERATOR. FIELDVALUE is
                        // filled by the switch and appended afterwards.
                        FilterNode = ParentDocumnet.CreateElement("FILTER");
                        FieldNameElement = ParentDocumnet.CreateElement("FIELDNAME");
                        FieldNameElement.InnerText = SearchFilterName;
                        FilterNode.AppendChild(FieldNameElement);

                        OperatorElement = ParentDocumnet.CreateElement("OPERATOR");
                        OperatorElement.InnerText = Operator;
                        FilterNode.AppendChild(OperatorElement);

                        FieldValueElement = ParentDocumnet.CreateElement("FIELDVALUE");
                    }
                    // Comparison operators are refined by UI type. INRANGE reads the FilterValue's
                    // StartDate/EndDate-style children, and any other operator passes the value
                    // text through.
                    switch (Operator)
                    {
                        case "EQUALTO":
                        case "LIKE":
                        case "GREATERTHANEQUALTO":
                        case "GREATERTHAN":
                        case "LESSTHANEQUALTO":
                        case "LESSTHAN":
                            switch (UIType.ToUpper())
                            {
                                case "DATE":
                                case "ALDATE":
                                    SelectedValueNode = EachSelectValue;
                                    dateNode = SelectedValueNode.SelectSingleNode("Date");
                                    // An EQUALTO on a date without Hour becomes a whole-day range.
                                    // StartDate and EndDate both copy the date, and
                                    // prepareDateFilter then adds 0:0:0 to the start and 23:59:59
                                    // to the end, numbering each VALUE by order.
                                    if (Operator == "EQUALTO" && dateNode.SelectSingleNode("Hour") == null)
                                    {
                                        SbNodeValue = new StringBuilder();
                                        Operator = "INRANGE";
                                        //Added "if" condition only when inputxml preparation is used
                                        if (!GetNSearchInputXML)
                                        {
                                            // Rewrites both the OPERATOR already written and the
                                            // configuration filter's Operator attribute to
                                            // INRANGE.
                                            FilterNode.SelectSingleNode("//OPERATOR").InnerText = Operator;  // For Equals becoming INRANGE
                                            ((XmlElement)SearchFilterNode).SetAttribute("Operator", "INRANGE");
                                        }
                                        else //executed when GetNHierarchicalSearch configXML preparation is used
                                        {
                                            sb_FilterList.AppendFormat(@"<FILTER>
				                                                        <EXPRESSION>{0}</EXPRESSION>
				                                                        <OPERATOR>{1}</OPERATOR>
				                                                        <EXPRESSIONVALUE>", SearchFilterName, Operator);
                                        }

                                        SbNodeValue.AppendFormat("<FilterValueList><FilterValue>");
                                        SbNodeValue.AppendFormat("<StartDate>{0}</StartDate><EndDate>{0}</EndDate>", dateNode.InnerXml);
                                        SbNodeValue.AppendFormat("</FilterValue></FilterValueList>");
                                        // Replaces the configured filter's children with a
                                        // generated FilterValueList, so the configuration node
                                        // itself now carries the range.
                                        SearchFilterNode.InnerXml = SbNodeValue.ToString();

                                        foreach (XmlNode dateValNode in SearchFilterNode.SelectSingleNode("FilterValueList/FilterValue").ChildNodes)
                                        {
                                            string nodeValue = dateValNode.Name.ToUpper();
                                            prepareDateFilter(ref ParentDocumnet, dateValNode, ref FieldValueElement, Operator, order);
                                            order = order + 1;
                                        }
                                        if (GetNSearchInputXML)
                                        {
                                            sb_FilterList.Append(@"</EXPRESSIONVALUE></FILTER>");
                                        }
                                    }
                                    else
                                    {
                                        //Added "if" condition only when inputxml preparation is used
                                        if (GetNSearchInputXML)
                                        {
                                            sb_FilterList.AppendFormat(@"<FILTER>
				                                                        <EXPRESSION>{0}</EXPRESSION>
				                                                        <OPERATOR>{1}</OPERATOR>
				                                                        <EXPRESSIONVALUE>", SearchFilterName, Operator);
                                        }
                                        // Other date comparisons, and dates with an Hour, produce
                                        // one VALUE. The order argument 0 has no effect, because
                                        // only INRANGE writes Order.
                                        prepareDateFilter(ref ParentDocumnet, dateNode, ref FieldValueElement, Operator, 0);
                                        if (GetNSearchInputXML)
                                        {
                                            sb_FilterList.Append(@"</EXPRESSIONVALUE></FILTER>");
                                        }
                                    }
                                    break;

                                // List and named-hierarchy filters take the text of the selected
                                // value's Value child rather than the whole FilterValue.
                                case "LISTBOX":
                                case "NAMEDHIERARCHY":
                                    if (!GetNSearchInputXML)
                                    {
                                        SelectedValueNode = EachSelectValue.SelectSingleNode("Value");
                                        FieldValueElement.InnerText = SelectedValueNode.InnerText;
                                    }
                                    else if (GetNSearchInputXML)
                                    {
                                        sb_FilterList.AppendFormat(@"<FILTER>
				                                                    <EXPRESSION>{0}</EXPRESSION>
				                                                    <OPERATOR>{1}</OPERATOR>
				                                                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>{3}</ISCASESENSITIVE>", SearchFilterName, Operator, EachSelectValue.SelectSingleNode("Value").InnerText, IsCaseSensitive);
                                        if (!IsTargetFilters)
                                        {
                                            sb_FilterList.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", NavigationPath.Substring(NavigationPath.IndexOf(".") + 1));
                                        }
                                        sb_FilterList.Append(@"</FILTER>");
                                    }
                                    break;
                                // Other UI types use the full text of the FilterValue.
                                default:
                                    //else of the switch
                                    SelectedValueNode = EachSelectValue;
                                    FieldValueElementValue = ((XmlElement)SelectedValueNode).InnerText;
                                    if (!GetNSearchInputXML)
                                    {
                                        FieldValueElement.InnerText = FieldValueElementValue;
                                    }
                                    else if (GetNSearchInputXML)
                                    {
                                        if (String.IsNullOrEmpty(DataType))
                                        {
                                            DataType = "";
                                        }
                                        if (!(DataType.Equals("CURRENCY")))
                                        {
                                            sb_FilterList.AppendFormat(@"<FILTER>
				                                                    <EXPRESSION>{0}</EXPRESSION>
				                                                    <OPERATOR>{1}</OPERATOR>
				                                                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>{3}</ISCASESENSITIVE>", SearchFilterName, Operator, FieldValueElementValue, IsCaseSensitive);
                                            if (!IsTargetFilters)
                                            {
                                                sb_FilterList.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", NavigationPath.Substring(NavigationPath.IndexOf(".") + 1));
                                            }
                                            sb_FilterList.Append(@"</FILTER>");
                                        }
                                        else
                                        {
                                            // Currency values are split on the token. With at
                                            // least two parts, one fragment compares part 0 with
                                            // EQUALTO as TYPE CURRENCY, and a second compares part
                                            // 1 with the configured operator as TYPE
                                            // CURRENCY_AMOUNT. Example: 'A$AL$100' gives 'A' and
                                            // '100'. A value without the token emits no fragment
                                            // in this mode.
                                            string[] FieldValueElementValueSplit = FieldValueElementValue.Split(CurrencyContaint, StringSplitOptions.None);
                                            if (FieldValueElementValueSplit.Length > 1)
                                            {
                                                sb_FilterList.AppendFormat(@"<FILTER>
				                                                    <EXPRESSION>{0}</EXPRESSION>
				                                                    <OPERATOR>EQUALTO</OPERATOR>
				                                                    <EXPRESSIONVALUE><VALUE>{1}</VALUE><TYPE>CURRENCY</TYPE></EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>{2}</ISCASESENSITIVE>", SearchFilterName, FieldValueElementValueSplit[0].ToString(), IsCaseSensitive);

                                                if (!IsTargetFilters)
                                                {
                                                    sb_FilterList.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", NavigationPath.Substring(NavigationPath.IndexOf(".") + 1));
                                                }
                                                sb_FilterList.Append(@"</FILTER>");

                                                sb_FilterList.AppendFormat(@"<FILTER>
				                                                    <EXPRESSION>{0}</EXPRESSION>
				                                                    <OPERATOR>{1}</OPERATOR>
				                                                    <EXPRESSIONVALUE><VALUE>{2}</VALUE><TYPE>CURRENCY_AMOUNT</TYPE></EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>{3}</ISCASESENSITIVE>", SearchFilterName, Operator, FieldValueElementValueSplit[1].ToString(), IsCaseSensitive);

                                                if (!IsTargetFilters)
                                                {
                                                    sb_FilterList.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", NavigationPath.Substring(NavigationPath.IndexOf(".") + 1));
                                                }
                                                sb_FilterList.Append(@"</FILTER>");
                                            }
                                        }
                                    }
                                    break;
                            }//inner switch	
                            break;

                        // Every child of the FilterValue becomes a VALUE passed to
                        // prepareDateFilter with the next order number. In fragment mode they
                        // share one FILTER wrapper; in document mode they share one FIELDVALUE.
                        case "INRANGE":
                            if (GetNSearchInputXML)
                            {
                                sb_FilterList.AppendFormat(@"<FILTER>
				                                                        <EXPRESSION>{0}</EXPRESSION>
				                                                        <OPERATOR>{1}</OPERATOR>
				                                                        <EXPRESSIONVALUE>", SearchFilterName, Operator);
                            }
                            foreach (XmlNode dateValNode in EachSelectValue.ChildNodes)
                            {
                                string nodeValue = dateValNode.Name.ToUpper();
                                prepareDateFilter(ref ParentDocumnet, dateValNode, ref FieldValueElement, Operator, order);
                                order = order + 1;
                            }
                            if (GetNSearchInputXML)
                            {
                                sb_FilterList.Append(@"</EXPRESSIONVALUE></FILTER>");
                            }
                            break;

                        default:
                            SelectedValueNode = EachSelectValue;
                            FieldValueElementValue = ((XmlElement)SelectedValueNode).InnerText;
                            if (!GetNSearchInputXML)
                            {
                                FieldValueElement.InnerText = FieldValueElementValue;
                            }
                            else if (GetNSearchInputXML)
                            {

                                sb_FilterList.AppendFormat(@"<FILTER>
				                                                    <EXPRESSION>{0}</EXPRESSION>
				                                                    <OPERATOR>{1}</OPERATOR>
				                                                    <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>{3}</ISCASESENSITIVE>", SearchFilterName, Operator, FieldValueElementValue, IsCaseSensitive);
                                if (!IsTargetFilters)
                                {
                                    sb_FilterList.AppendFormat("<RELATIONSHIPNAME>{0}</RELATIONSHIPNAME>", NavigationPath.Substring(NavigationPath.IndexOf(".") + 1));
                                }
                                sb_FilterList.Append(@"</FILTER>");
                            }
                            break;
                    }//outer switch

                    //executed only when the input xml preparation is used.
                    if (!GetNSearchInputXML)
                    {

                        // Document mode only: completes the FILTER with FIELDVALUE, case
                        // sensitivity and navigation path, in that order, and adds it to the
                        // FILTERLIST.
                        FilterNode.AppendChild(FieldValueElement);

                        IsCaseSensitiveElement = ParentDocumnet.CreateElement("ISCASESENSITIVE");
                        IsCaseSensitiveElement.InnerText = IsCaseSensitive;
                        FilterNode.AppendChild(IsCaseSensitiveElement);

                        NavigationPathElement = ParentDocumnet.CreateElement("NAVIGATIONPATH");
                        NavigationPathElement.InnerText = NavigationPath;
                        FilterNode.AppendChild(NavigationPathElement);

                        FilterListNode.AppendChild(FilterNode);
                    }
                }//if Avoidfilters end loop
            }
        }

        /// <summary>
        /// Lists the Name of each configured column for the request. In document mode it builds one
        /// CollectionEntityName element with optional NavigationPath, ApplyFilter and Hierarchy
        /// attributes, adds one FIELD per distinct name and appends the element to FieldCollection.
        /// In fragment mode each column adds an EXPRESSION with FIELDNAME and ALIAS set to the
        /// name. Columns with SortOn exactly 'Yes' also add a SORTEXPRESSION with their SortNumber
        /// and SortOrder.
        /// </summary>
        private void PrepareFieldCollectionColumns(XmlDocument ParentDocumnet, XmlNode FieldCollection, XmlNodeList ColumnsList, string CollectionEntityName, string NavigationPath, string ApplyFilter, string Hierarchy)
        {
            XmlElement CollectEntityElement = null;
            XmlElement FieldElement = null;
            string FieldValue = null;
            if (!GetNSearchInputXML)
            {

                CollectEntityElement = ParentDocumnet.CreateElement(CollectionEntityName);

                if (NavigationPath != "")
                {
                    CollectEntityElement.SetAttribute("NavigationPath", NavigationPath);
                }

                if ((ApplyFilter != "") && (ApplyFilter != null))
                {
                    CollectEntityElement.SetAttribute("ApplyFilter", ApplyFilter);
                }

                if (!string.IsNullOrEmpty(Hierarchy))
                {
                    CollectEntityElement.SetAttribute("Hierarchy", Hierarchy);
                }
            }

            foreach (XmlNode eachColumn in ColumnsList)
            {
                FieldValue = ((XmlElement)eachColumn).GetAttribute("Name");

                if (!GetNSearchInputXML)
                {
                    // translate upper-cases the ASCII letters of each existing FIELD, which is
                    // then compared with the upper-cased new name. 'Name' and 'NAME' therefore
                    // produce one FIELD, and the first spelling is kept.
                    if (CollectEntityElement.SelectSingleNode("FIELD[(translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'))='" + FieldValue.ToUpper() + "']") == null)
                    {
                        FieldElement = ParentDocumnet.CreateElement("FIELD");
                        FieldElement.InnerText = FieldValue;
                        CollectEntityElement.AppendChild(FieldElement);
                    }
                }
                else
                {
                    sb_FieldSelectList.AppendFormat(@"<EXPRESSION>
				                                        <FIELDNAME>{0}</FIELDNAME>
				                                        <ALIAS>{0}</ALIAS>", FieldValue);
                    sb_FieldSelectList.AppendFormat("</EXPRESSION>");

                    if (((XmlElement)eachColumn).GetAttribute("SortOn").Equals("Yes"))
                    {
                        sb_SortSelectList.AppendFormat(@"<SORTEXPRESSION>
                                                            <SORTSEQUENCE>{0}</SORTSEQUENCE>
				                                            <SORTORDER>{1}</SORTORDER>
				                                            <COLUMNNAME>{2}</COLUMNNAME>
			                                            </SORTEXPRESSION>", ((XmlElement)eachColumn).GetAttribute("SortNumber"), ((XmlElement)eachColumn).GetAttribute("SortOrder"), FieldValue);
                    }
                }
            }
            if (!GetNSearchInputXML)
            {
                FieldCollection.AppendChild(CollectEntityElement);
            }
        }
        /// <summary>
        /// Prepare the list xml
        /// </summary>
        /// <param name="ListConfigXML">Output parameter - Prepared ListXML</param>
        public void PrepareListXml(string ListConfigurationXml, string SearchInputXML, out string ListConfigXML)
        {
            XmlDocument SearchOutputDoc = null;
            XmlDocument ConfigurationXmlDoc = null;
            XmlNode ConfigurationNode = null;
            XmlDocument listDoc = null;
            int TotalNumberOfRecords, PageSize;

            // Public wrapper: parses both strings and builds the whole list as one page with no
            // paging attributes. ListConfigurationXml must be non-empty, because a null
            // ConfigurationNode makes the builder throw. A null or empty search result gives a
            // list with only the header and an empty group.
            if (!string.IsNullOrEmpty(ListConfigurationXml))
            {
                ConfigurationXmlDoc = new XmlDocument();
                ConfigurationXmlDoc.LoadXml(ListConfigurationXml);
                ConfigurationNode = ConfigurationXmlDoc.SelectSingleNode("Configuration");
            }

            if (!string.IsNullOrEmpty(SearchInputXML))
            {
                SearchOutputDoc = new XmlDocument();
                SearchOutputDoc.LoadXml(SearchInputXML);
            }
            else
            {
                SearchOutputDoc = null;
            }

            //Prepare List XML - CurrentPageNumber will be always 1 as paging feature will be implemented only with ListControl and this API will be kept only for API compatibility
            PrepareListXml(ConfigurationNode, 1, true, SearchOutputDoc, out ListConfigXML, out listDoc, out TotalNumberOfRecords, out PageSize);

        }

        /// <summary>
        /// For List Control: Combines the PrepareListXml and PrepareListPageXml function to expose methods ofr internal development use only
        /// </summary>
        /// <param name="ConfigurationNode">Configuration node</param>
        /// <param name="CurrentPageNumber">Current page number, set CurrentPageNumber = 1 when GenerateCompleteDataXml is true for full list generation</param>
        /// <param name="ListConfigXML">Output parameter - Prepared ListXML</param>
        /// <param name="ListInputXmlDoc">Output parameter - FreshListXML as per SearchOutputDoc and ConfigurationNode</param>
        /// <param name="TotalNumberOfRecords">Output parameter - Total number of records as per SearchOutputDoc</param>
        /// <param name="PageSize">Output parameter - Page size as per SearchOutputDoc and ConfigurationNode</param>
        private void PrepareListXml(XmlNode ConfigurationNode, int CurrentPageNumber, bool GenerateCompleteDataXml,
            XmlDocument SearchOutputDoc, out string ListConfigXML, out XmlDocument ListInputXmlDoc,
            out int TotalNumberOfRecords, out int PageSize)
        {
            // Core list builder. It reads format settings and the configured sort column, copies
            // List attributes, builds the Header, then turns the selected range of search records
            // into Row elements in one Group. A record is split into several rows when a related
            // object repeats. Finally it reorders rows by the sort column, strips UrlParam from
            // header columns, renames user-name UI types and fetches any files gathered.
            XmlDocument ListInputXML = null;
            XmlNode DisplayLayout, ListNode;
            XmlNode ListHeader, ListData, ListGroup, ListRow;
            XmlNode TempSearchRecordNode;
            XmlNode SortColumn;
            XmlNode UrlParamNode;
            XmlElement ListElement;
            int RowCounter = 0;
            bool IsUnassignedRowExist = false;
            string strSortColumn = null;
            string strSortOrder = null;
            string UIType;
            int nCurrentPageRecordCounter;
            string strFilePath = "";
            string strThumbnailPath = "";

            //Declare output parameter types
            TotalNumberOfRecords = 0;
            PageSize = 0;
            ListInputXmlDoc = null;
            ListConfigXML = null;

            // Format settings are refreshed at every build; the CultureInfo constructor throws for
            // an unknown culture name.
            FormatXMLPath = ALCommon.GetFormatDetails(TenantName, out CultureInformation);
            CustomCulture = new CultureInfo(CultureInformation);

            if (FormatXMLPath != "")
            {
                objFormat = new Formats(FormatXMLPath);
            }

            //Load Configuration 
            DisplayLayout = ConfigurationNode.SelectSingleNode("DisplayLayout");

            // Only the first OrderClause/Column is used, and it must carry both Name and OrderType
            // attributes.
            if (DisplayLayout.SelectNodes("List/descendant::OrderClause").Count > 0)
            {
                SortColumn = DisplayLayout.SelectSingleNode("List/descendant::OrderClause/Column");
                strSortColumn = (string)SortColumn.Attributes.GetNamedItem("Name").Value;
                strSortOrder = (string)SortColumn.Attributes.GetNamedItem("OrderType").Value;
            }

            //Prepare ListInput XML
            ListInputXML = new XmlDocument();

            //List element and Attributes
            ListElement = ListInputXML.CreateElement("List");
            ListNode = DisplayLayout.SelectSingleNode("List");
            //Calculate total number of rows based on PageSize and provided SearchOutputDoc
            if (SearchOutputDoc != null)
            {
                // Records are the children of the search output's first node's first child, e.g.
                // <R><S><Rec/><Rec/></S></R> gives 2. PageSize starts as that total and is
                // replaced if the configuration has a PageSize attribute.
                TotalNumberOfRecords = SearchOutputDoc.FirstChild.FirstChild.ChildNodes.Count;
                PageSize = TotalNumberOfRecords; //This will be replaced by the PageSize attribute defined in the Config XML
            }

            // List attributes are copied onto the output List. Title is renamed to Name, and
            // PageSize, which must be an integer, also sets the page size.
            foreach (XmlNode eachAttribute in ListNode.Attributes)
            {
                //Handle PageSize attribute to calculate total number of rows to display from given search output based on PageSize
                switch (eachAttribute.Name.ToUpper())
                {
                    case "TITLE":
                        ListElement.SetAttribute("Name", eachAttribute.InnerText);
                        break;
                    case "PAGESIZE":
                        PageSize = Convert.ToInt32(eachAttribute.InnerText);
                        ListElement.SetAttribute(eachAttribute.Name, eachAttribute.InnerText);
                        break;
                    default:
                        ListElement.SetAttribute(eachAttribute.Name, eachAttribute.InnerText);
                        break;
                }
            }

            //For List Control - Set CurrentPageNumber attribute
            if (GenerateCompleteDataXml == false)
            {
                ListElement.SetAttribute("CurrentPageNumber", CurrentPageNumber.ToString());
            }

            ListInputXML.AppendChild(ListElement);

            //Header
            ListHeader = ListInputXML.CreateElement("Header");
            // The header is built first because each row's columns are created from the header's
            // Column elements.
            PrepareListHeader(ListInputXML, ConfigurationNode, ListHeader);
            ListElement.AppendChild(ListHeader);

            //Data
            ListData = ListInputXML.CreateElement("Data");
            //Group
            ListGroup = ListInputXML.CreateElement("Group");
            //Row

            sbFileSystemCollection = new StringBuilder(16);
            sbFileSystemCollection.Append("<FILESYSTEMCOLLECTION>");

            if (SearchOutputDoc != null) //No need to proceed if SearchOutputDoc is null
            {
                // First record index of the page: page 3 with PageSize 20 starts at index 40. The
                // start is computed before a complete build widens PageSize to the total, so
                // complete builds should use page 1.
                nCurrentPageRecordCounter = (CurrentPageNumber - 1) * PageSize;

                // For a complete build the slice end becomes the page number times the full count,
                // so page 1 covers every record.
                if (GenerateCompleteDataXml == true)
                {
                    PageSize = TotalNumberOfRecords; //Do not do paging when generating the complete output - to be used for excel export etc.,
                }

                //added for namedhierarchy
                IsStatusField = GetNameHierarchyStatusKey(ListHeader);

                // An empty search result still gets the sort call and the empty Group; rows are
                // built only when records exist.
                if (SearchOutputDoc.FirstChild.FirstChild.ChildNodes.Count > 0)
                {
                    // The loop stops at the page end, 60 in the example above, or as soon as
                    // XmlNodeList's indexer returns null past the last record.
                    for (int nCounter = nCurrentPageRecordCounter; nCounter < (CurrentPageNumber * PageSize) && SearchOutputDoc.FirstChild.FirstChild.ChildNodes[nCounter] != null; nCounter++)
                    {
                        //For Each Search Record (Row)
                        XmlNode SearchRecord = SearchOutputDoc.FirstChild.FirstChild.ChildNodes[nCounter];

                        TempSearchRecordNode = null;
                        TempSearchRecordNode = ListInputXML.CreateElement("TempSearchRecNode");
                        // Each record is copied into a wrapper in the list document, so
                        // PrepareListRow can remove consumed related-object instances without
                        // touching the search output. Only the record's name and content are
                        // copied; its attributes, such as Status, are read from the original.
                        TempSearchRecordNode.InnerXml = "<" + SearchRecord.Name + ">" + SearchRecord.InnerXml + "</" + SearchRecord.Name + ">";

                        //For Each Row with all its column
                        //Create another Search Rec node here and loop until the no new occurence is found except for the first time when the if condition returns true

                        do
                        {
                            // The loop runs again while PrepareListRow reports a repeated related
                            // object. Example: a record with three instances yields three rows.
                            // The first pass uses and removes the first instance, the second pass
                            // the next one, and the third pass finds only one left and stops.
                            RowCounter++;
                            ListRow = null;
                            ListRow = ListInputXML.CreateElement("Row");
                            // A record-level Status marks every row built from that record as
                            // changed, split rows included.
                            if (SearchRecord.Attributes["Status"] != null && !string.IsNullOrEmpty(SearchRecord.Attributes["Status"].Value))
                            {
                                ((XmlElement)ListRow).SetAttribute("IsChanged", "True");
                                ((XmlElement)ListRow).SetAttribute("StatusValue", SearchRecord.Attributes["Status"].Value);
                            }
                            ((XmlElement)ListRow).SetAttribute("Order", RowCounter.ToString());

                            IsUnassignedRowExist = PrepareListRow(ListInputXML, TempSearchRecordNode, ListHeader, ListRow);

                            // A row with no columns is dropped and its number given back, so Order
                            // values stay consecutive.
                            if (ListRow.ChildNodes.Count != 0)
                            {
                                ListGroup.AppendChild(ListRow);
                            }
                            else
                            {
                                RowCounter--;
                            }

                        } while (IsUnassignedRowExist);
                    }
                }
                // Renumbers rows by the configured sort column when every row holds an
                // unsigned-integer value in it; otherwise the build order stays.
                SetProperOrderAttribute(strSortColumn, strSortOrder, ListGroup);
            }

            {
                ((XmlElement)ListGroup).SetAttribute("Value", "None");
                ((XmlElement)ListGroup).SetAttribute("EndRow", RowCounter.ToString());
            }

            // The build produces a single Group with Value None, whose EndRow equals the number of
            // rows emitted.
            ListData.AppendChild(ListGroup);
            ((XmlElement)ListData).SetAttribute("GroupLevel", "1");

            //Set attribute that define total search records
            if (GenerateCompleteDataXml == false)
            {
                ListElement.SetAttribute("TotalSearchRecords", TotalNumberOfRecords.ToString());
            }

            //Set attribute that define total rows based on paging in case of LIST Control
            ListElement.SetAttribute("NumberOfRows", RowCounter.ToString());
            // NumberOfRows counts emitted rows. It can exceed the record count when records split,
            // and fall below it when rows are dropped.
            this.m_NumberOfRows = Convert.ToUInt64(RowCounter);

            ListElement.AppendChild(ListData);

            //XPATH Processing
            foreach (XmlNode eachColumn in ListHeader.SelectNodes("Column"))
            {
                // UrlParam is removed from header columns only now, after rows have used it to
                // build their URLs. Only the first UrlParam of each column is selected and
                // removed.
                UrlParamNode = eachColumn.SelectSingleNode("UrlParam");
                if (UrlParamNode != null)
                {
                    UrlParamNode.ParentNode.RemoveChild(UrlParamNode);
                }
            }

            // User-name UI types are renamed only after the rows, which were built from the
            // original types. The output header then shows Text, TextUrl or SuggestionBox.
            foreach (XmlNode eachColumn in ListHeader.SelectNodes("Column"))
            {
                //Change Any UserName Type To Corresponding Text Type
                UIType = ((XmlElement)eachColumn).GetAttribute("UIType");

                switch (UIType.ToUpper())
                {
                    case "USERNAME":
                        ((XmlElement)eachColumn).SetAttribute("UIType", "Text");
                        break;
                    case "USERNAMEWITHURL":
                        ((XmlElement)eachColumn).SetAttribute("UIType", "TextUrl");
                        break;
                    case "USERNAMESUGGESTIONBOX":
                        ((XmlElement)eachColumn).SetAttribute("UIType", "SuggestionBox");
                        break;
                }
            }
            sbFileSystemCollection.Append("</FILESYSTEMCOLLECTION>");

            // File entries collected while rows were built are fetched in one request. When the
            // FileFacade call returns null, the PATH tags are renamed to SOURCEPATH and
            // FileTransfer is tried instead.
            if (sbFileSystemCollection.ToString().Contains("</FILESYSTEM>"))
            {
                strFilePath = sbFileSystemCollection.ToString();
                strThumbnailPath = FileFacadeObj.GetFile(ref strFilePath);
                if (strThumbnailPath == null)
                {
                    strFilePath = strFilePath.Replace("<PATH>", "<SOURCEPATH>");
                    strFilePath = strFilePath.Replace("</PATH>", "</SOURCEPATH>");
                    strThumbnailPath = FileTransferObj.GetFile(ref strFilePath);
                }
            }
            ListConfigXML = ListInputXML.OuterXml;
            ListInputXmlDoc = ListInputXML;
        }
        /// <summary>
        /// For Use by List Control - Generates the XML (formatted with List info) as per the provided parameters
        /// </summary>
        /// <param name="ListConfigurationXml">XML configuration that specifies the list display rules</param>
        /// <param name="CurrentPageNumber">Current page number, set CurrentPageNumber = 1 when GenerateCompleteDataXml is true for full list generation</param>
        /// <param name="SearchOutputDoc">Search output as XML document applicable for the given ListConfigurationXml</param>
        /// <param name="ListInputXmlDoc">Output parameter - FreshListXML as per SearchOutputDoc and ConfigurationNode</param>
        /// <param name="TotalNumberOfRecords">Output parameter - Total number of records in the provided SearchOutputDoc</param>
        /// <param name="PageSize">Output parameter - Page size defined in the ListConfigurationXML</param>
        public void PrepareListPageXml(string ListConfigurationXml, int CurrentPageNumber,
            XmlDocument SearchOutputDoc, out XmlDocument ListInputXmlDoc,
            out int TotalNumberOfRecords, out int PageSize)
        {
            // Paged build from configuration text. An empty string leaves ConfigurationNode null
            // and the builder throws. The list string output is dropped and only the document is
            // returned.
            XmlDocument ConfigurationXmlDoc = null;
            XmlNode ConfigurationNode = null;
            string strListConfigXML = null;

            if (!string.IsNullOrEmpty(ListConfigurationXml))
            {
                ConfigurationXmlDoc = new XmlDocument();
                ConfigurationXmlDoc.LoadXml(ListConfigurationXml);
                ConfigurationNode = ConfigurationXmlDoc.SelectSingleNode("Configuration");
            }

            PrepareListXml(ConfigurationNode, CurrentPageNumber, false, SearchOutputDoc,
                out strListConfigXML, out ListInputXmlDoc,
                out TotalNumberOfRecords, out PageSize);
        }
        /// <summary>
        /// For Use by List Control - Generates the XML (formatted with List info) as per the provided parameters
        /// </summary>
        /// <param name="ConfigurationNode">XML configuration node that specifies the list display rules</param>
        /// <param name="CurrentPageNumber">Current page number, set CurrentPageNumber = 1 when GenerateCompleteDataXml is true for full list generation</param>
        /// <param name="SearchOutputDoc">Search output as XML document applicable for the given ListConfigurationXml</param>
        /// <param name="ListInputXmlDoc">Output parameter - FreshListXML as per SearchOutputDoc and ConfigurationNode</param>
        /// <param name="TotalNumberOfRecords">Output parameter - Total number of records in the provided SearchOutputDoc</param>
        /// <param name="PageSize">Output parameter - Page size defined in the ListConfigurationXML</param>
        public void PrepareListPageXml(XmlNode ConfigurationNode, int CurrentPageNumber,
            XmlDocument SearchOutputDoc, out XmlDocument ListInputXmlDoc,
            out int TotalNumberOfRecords, out int PageSize)
        {
            string strListConfigXML = null;

            PrepareListXml(ConfigurationNode, CurrentPageNumber, false, SearchOutputDoc,
                out strListConfigXML, out ListInputXmlDoc,
                out TotalNumberOfRecords, out PageSize);
        }
        /// <summary>
        /// For Use by List Control - Generates the XML (formatted with List info) as per the provided parameters
        /// </summary>
        /// <param name="ConfigurationNode">XML configuration node that specifies the list display rules</param>
        /// <param name="CurrentPageNumber">Current page number, set CurrentPageNumber = 1 when GenerateCompleteDataXml is true for full list generation</param>
        /// <param name="SearchOutputDoc">Search output as XML document applicable for the given ListConfigurationXml</param>
        /// <param name="ListInputXmlDoc">Output parameter - FreshListXML as per SearchOutputDoc and ConfigurationNode</param>
        public void PrepareListPageXml(XmlNode ConfigurationNode, int CurrentPageNumber,
            XmlDocument SearchOutputDoc, out XmlDocument ListInputXmlDoc)
        {
            // Variant for callers that need only the page document; the total and page size are
            // computed and then dropped.
            string strListConfigXML = null;
            int TotalNumberOfRecords, PageSize;
            PrepareListXml(ConfigurationNode, CurrentPageNumber, false, SearchOutputDoc,
                out strListConfigXML, out ListInputXmlDoc,
                out TotalNumberOfRecords, out PageSize);
        }
        /// <summary>
        /// Builds the same List, Header, Data and Group shape from in-memory UpdatedData rows
        /// instead of search output, one row per item in list order. Unlike the search-based
        /// builder, it does no paging, sorting, record splitting, status lookup or file fetching.
        /// It sets NumberOfRows and renames user-name UI types in the same way.
        /// </summary>
        public void PrepareListXmlFromSandBox(string ConfigXML, List<UpdatedData> objDataSet, out string ListConfigXML)
        {
            XmlDocument ListInputXML = null;
            XmlDocument ConfigXmlDoc = null;
            XmlNode ConfigurationNode, DisplayLayout, ListNode;
            XmlNode ListHeader, ListData, ListGroup, ListRow;
            XmlNode SortColumn;
            XmlNode UrlParamNode;
            XmlElement ListElement;
            UpdatedData objUpdatedData = null;
            int RowCounter = 0;
            string strSortColumn = null;
            string strSortOrder = null;
            string UIType;

            // Format settings are loaded as in PrepareListXml. The configuration text must parse
            // and contain Configuration/DisplayLayout/List.
            FormatXMLPath = ALCommon.GetFormatDetails(TenantName, out CultureInformation);
            CustomCulture = new CultureInfo(CultureInformation);

            if (FormatXMLPath != "")
            {
                objFormat = new Formats(FormatXMLPath);
            }

            ConfigXmlDoc = new XmlDocument();
            ConfigXmlDoc.LoadXml(ConfigXML);
            ConfigurationNode = ConfigXmlDoc.SelectSingleNode("Configuration");

            //Load Configuration parameters
            DisplayLayout = ConfigurationNode.SelectSingleNode("DisplayLayout");
            if (DisplayLayout.SelectNodes("List/descendant::OrderClause").Count > 0)
            {
                SortColumn = DisplayLayout.SelectSingleNode("List/descendant::OrderClause/Column");
                strSortColumn = (string)SortColumn.Attributes.GetNamedItem("Name").Value;
                strSortOrder = (string)SortColumn.Attributes.GetNamedItem("OrderType").Value;
            }

            //Prepare ListInput XML
            ListInputXML = new XmlDocument();

            //List element and Attributes
            ListElement = ListInputXML.CreateElement("List");
            ListNode = DisplayLayout.SelectSingleNode("List");
            foreach (XmlNode eachAttribute in ListNode.Attributes)
            {
                if (eachAttribute.Name.ToUpper() == "TITLE")
                {
                    ListElement.SetAttribute("Name", eachAttribute.InnerText);
                }
                else
                {
                    ListElement.SetAttribute(eachAttribute.Name, eachAttribute.InnerText);
                }
            }
            ListInputXML.AppendChild(ListElement);

            //Header
            ListHeader = ListInputXML.CreateElement("Header");
            PrepareListHeader(ListInputXML, ConfigurationNode, ListHeader);
            ListElement.AppendChild(ListHeader);

            //Data
            ListData = ListInputXML.CreateElement("Data");
            //Group
            ListGroup = ListInputXML.CreateElement("Group");
            // RowCounter serves both as the 1-based Order value and, minus one, as the index into
            // objDataSet.
            if (objDataSet.Count > 0)
            {
                //For Each Search Record (Row)
                while (RowCounter < objDataSet.Count)
                {
                    RowCounter++;
                    ListRow = null;
                    ListRow = ListInputXML.CreateElement("Row");
                    ((XmlElement)ListRow).SetAttribute("Order", RowCounter.ToString());
                    objUpdatedData = objDataSet[RowCounter - 1];
                    PrepareListRowFromSandBox(ref ListInputXML, objUpdatedData, ListHeader, ListRow);
                    if (ListRow.ChildNodes.Count != 0)
                    {
                        ListGroup.AppendChild(ListRow);
                    }
                    else
                    {
                        RowCounter--;
                    }
                }
            }
            ((XmlElement)ListGroup).SetAttribute("Value", "None");
            ((XmlElement)ListGroup).SetAttribute("EndRow", RowCounter.ToString());
            ListData.AppendChild(ListGroup);
            ((XmlElement)ListData).SetAttribute("GroupLevel", "1");

            // Rows built here also become this instance's NumberOfRows.
            ListElement.SetAttribute("NumberOfRows", RowCounter.ToString());
            this.m_NumberOfRows = Convert.ToUInt64(RowCounter);

            ListElement.AppendChild(ListData);

            //XPATH Processing
            foreach (XmlNode eachColumn in ListHeader.SelectNodes("Column"))
            {
                UrlParamNode = eachColumn.SelectSingleNode("UrlParam");
                if (UrlParamNode != null)
                {
                    UrlParamNode.ParentNode.RemoveChild(UrlParamNode);
                }
            }

            foreach (XmlNode eachColumn in ListHeader.SelectNodes("Column"))
            {
                //Change Any UserName Type To Corresponding Text Type
                UIType = ((XmlElement)eachColumn).GetAttribute("UIType");

                switch (UIType.ToUpper())
                {
                    case "USERNAME":
                        ((XmlElement)eachColumn).SetAttribute("UIType", "Text");
                        break;
                    case "USERNAMEWITHURL":
                        ((XmlElement)eachColumn).SetAttribute("UIType", "TextUrl");
                        break;
                    case "USERNAMESUGGESTIONBOX":
                        ((XmlElement)eachColumn).SetAttribute("UIType", "SUGGESTIONBOX");
                        break;
                }
            }
            ListConfigXML = ListInputXML.OuterXml;
        }

        /// <summary>
        /// Creates one Column per header column, named after it, holding the value stored under
        /// that name in ColumnValueList. CURRENCY values go into an AMOUNT child, EDITBOX values
        /// appear only when IsShowDefaultValue is TRUE, and other types use the value's text. When
        /// SelectionType is CheckBox or RadioButton, the row gets SelectionValue from the column
        /// named by SelectionColumnName, compared ignoring case.
        /// </summary>
        private void PrepareListRowFromSandBox(ref XmlDocument ParentDocumnet, UpdatedData DataRow, XmlNode ParamHeaderNode, XmlNode ListRow)
        {
            XmlElement objColumn = null;
            XmlElement objAmount = null;
            string strSelectionTypeColumnName = null;
            string strColumnName = null;
            string strUIType = null;
            string strIsShowDefaultValue = null;

            if (((XmlElement)ParamHeaderNode).GetAttribute("SelectionType").ToUpper().Equals("CHECKBOX") || ((XmlElement)ParamHeaderNode).GetAttribute("SelectionType").ToUpper().Equals("RADIOBUTTON"))
            {
                strSelectionTypeColumnName = ((XmlElement)ParamHeaderNode).GetAttribute("SelectionColumnName");
            }

            foreach (XmlNode Column in ParamHeaderNode.SelectNodes("Column"))
            {
                objColumn = null;
                objColumn = ParentDocumnet.CreateElement("Column");
                strColumnName = ((XmlElement)Column).GetAttribute("Name");

                objColumn.SetAttribute("Name", strColumnName);

                // A column without a stored value still gets an empty Column element, so each row
                // has one Column per header column.
                if (DataRow.ColumnValueList[strColumnName] != null)
                {
                    strUIType = ((XmlElement)Column).GetAttribute("UIType");

                    switch (strUIType.ToUpper())
                    {
                        case "TEXT":
                            objColumn.InnerText = DataRow.ColumnValueList[strColumnName].ToString();
                            break;
                        case "CURRENCY":
                            objAmount = ParentDocumnet.CreateElement("AMOUNT");
                            objAmount.InnerText = DataRow.ColumnValueList[strColumnName].ToString();
                            objColumn.AppendChild(objAmount);
                            break;
                        case "EDITBOX":
                            strIsShowDefaultValue = ((XmlElement)Column).GetAttribute("IsShowDefaultValue");
                            if (!string.IsNullOrEmpty(strIsShowDefaultValue) && strIsShowDefaultValue.ToUpper() == "TRUE")
                            {
                                objColumn.InnerText = DataRow.ColumnValueList[strColumnName].ToString();
                            }
                            break;
                        default:
                            objColumn.InnerText = DataRow.ColumnValueList[strColumnName].ToString();
                            break;
                    }
                }

                if (!string.IsNullOrEmpty(strSelectionTypeColumnName) && strSelectionTypeColumnName.ToUpper().Equals(strColumnName.ToUpper()))
                {
                    ((XmlElement)ListRow).SetAttribute("SelectionValue", objColumn.InnerText);
                }
                ListRow.AppendChild(objColumn);
            }
        }

        /// <summary>
        /// Sets the order attribute of the grouped xml in case of set sort order.
        /// </summary>
        /// <param name="SortColoum">Sort Column</param>
        /// <param name="SortOrder">Sort Order</param>
		/// <param name="GroupNode">Group Node</param>
        private void SetProperOrderAttribute(string SortColoum, string SortOrder, XmlNode GroupNode)
        {
            // Rows are reordered by the numeric value of SortColoum. Values are collected and
            // sorted, and every Order is reset to 0 to mark rows not yet placed. Each sorted value
            // is then matched to the first unplaced row with that text. Example: values 30, 10, 20
            // in ascending order get Orders 3, 1, 2, and in descending order 1, 3, 2. Equal values
            // go to distinct rows, because a placed row no longer has Order 0.
            int NumberOfNodes = GroupNode.ChildNodes.Count;
            ulong[] ColChildNodeValues = new ulong[NumberOfNodes];
            XmlNodeList SortData = GroupNode.ChildNodes;
            //Counter to pass to sort method
            XmlNode tempXmlNode = null;
            XmlNode tempXmlNode1 = null;
            int counter = 0;
            StringBuilder strXpath = null;
            // Reordering needs both a sort column and an order. Every row must hold the sort column
            // and its value must parse as an unsigned integer, or the rows keep their order.
            if (SortColoum != null && SortOrder != null)
            {
                strXpath = new StringBuilder();
                strXpath.AppendFormat("Column[@Name='{0}']", SortColoum);
                foreach (XmlNode data in SortData)
                {
                    //INITIALLY CHECK IF SORT COLUMN IS PRESENT IN THE ROW
                    if (data.SelectSingleNode(strXpath.ToString()) == null)
                    {
                        return;
                    }

                    if (!UInt64.TryParse(data.SelectSingleNode(strXpath.ToString()).InnerText, out ColChildNodeValues[counter])) return;
                    counter++;
                }
                foreach (XmlNode data in SortData)
                {
                    data.Attributes.GetNamedItem("Order").Value = "0";
                }

                Array.Sort(ColChildNodeValues);

                // Only ASCENDING, in any case, sorts upward; any other order text sorts downward.
                if (SortOrder.ToUpper() == "ASCENDING")
                {
                    for (int nCounter = 1; nCounter <= NumberOfNodes; nCounter++)
                    {
                        strXpath.Remove(0, strXpath.Length);
                        strXpath.AppendFormat("Row[@Order='0']/Column[@Name='{0}' and text()='{1}']", SortColoum, ColChildNodeValues[nCounter - 1].ToString());
                        tempXmlNode1 = GroupNode.SelectSingleNode(strXpath.ToString());
                        tempXmlNode = tempXmlNode1.ParentNode;
                        tempXmlNode.Attributes.GetNamedItem("Order").Value = nCounter.ToString();
                    }
                }
                else
                {
                    for (int nCounter = NumberOfNodes; nCounter >= 1; nCounter--)
                    {
                        strXpath.Remove(0, strXpath.Length);
                        strXpath.AppendFormat("Row[@Order='0']/Column[@Name='{0}' and text()='{1}']", SortColoum, ColChildNodeValues[nCounter - 1].ToString());
                        tempXmlNode1 = GroupNode.SelectSingleNode(strXpath.ToString());
                        tempXmlNode = tempXmlNode1.ParentNode;
                        tempXmlNode.Attributes.GetNamedItem("Order").Value = (NumberOfNodes - nCounter + 1).ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Copies the configured Header attributes, such as SelectionType, onto the output Header.
        /// It then adds columns in a fixed order: target object columns, related entity columns,
        /// then related facet columns. DisplayLayout/List/Header must exist.
        /// </summary>
        private void PrepareListHeader(XmlDocument ParentDocumnet, XmlNode ConfigurationNode, XmlNode ParamHeaderNode)
        {
            XmlNodeList Facets = null;
            XmlNodeList Facets_PartPlace = null;
            XmlNode FacetsHeader = null;
            XmlNode FacetHeader = null;
            FacetsHeader = ConfigurationNode.SelectSingleNode("DisplayLayout/List/Header");

            foreach (XmlNode AttributeNode in FacetsHeader.Attributes)
            {
                ((XmlElement)ParamHeaderNode).SetAttribute(AttributeNode.Name, AttributeNode.InnerText);
            }

            // A missing TargetObject block adds no target columns; related entities and facets are
            // still processed.
            FacetHeader = ConfigurationNode.SelectSingleNode("DisplayLayout/List/DisplayColumns/TargetObject");

            //Add sort expression capability to targetObject columns as well.
            if (FacetHeader != null)
            {
                PrepareHeaderColumns(ParentDocumnet, ParamHeaderNode, FacetHeader.SelectNodes("Column"),
                ((XmlElement)FacetHeader).GetAttribute("ObjectName"), ((XmlElement)FacetHeader).GetAttribute("NavigationPath"), "TARGETOBJECT");

            }
            Facets = ConfigurationNode.SelectNodes("DisplayLayout/List/DisplayColumns/RelatedEntities/RelatedEntity");
            if (Facets != null)
            {
                foreach (XmlNode Facet in Facets)
                {
                    PrepareHeaderColumns(ParentDocumnet, ParamHeaderNode, Facet.SelectNodes("Column"),
                    ((XmlElement)Facet).GetAttribute("ObjectName"), ((XmlElement)Facet).GetAttribute("NavigationPath"), "RELATEDENTITY");

                }
            }
            //Display Related Facet Columns also
            Facets_PartPlace = ConfigurationNode.SelectNodes("DisplayLayout/List/DisplayColumns/RelatedFacets/RelatedFacet");
            if (Facets_PartPlace != null)
            {
                foreach (XmlNode Facet in Facets_PartPlace)
                {
                    PrepareHeaderColumns(ParentDocumnet, ParamHeaderNode, Facet.SelectNodes("Column"),
                    ((XmlElement)Facet).GetAttribute("ObjectName"), ((XmlElement)Facet).GetAttribute("NavigationPath"), "RELATEDFACET");

                }
            }
        }
        /// <summary>
        /// Copies each configured column into the output header with its content and attributes,
        /// then fills in derived data. That covers a SortExpression for related columns, UrlParam
        /// and JavaScriptParam children, a default named-hierarchy ID for currency, list items for
        /// named-hierarchy drop-downs, and suggestion handler URLs. ObjectName and NavigationPath
        /// are set last and override any configured attributes with those names.
        /// </summary>
        private void PrepareHeaderColumns(XmlDocument ParentDocumnet, XmlNode HeaderNode, XmlNodeList ColumnsList, string ObjectName, string NavigationPath, string ObjectType)
        {
            XmlElement ColumnElement = null;
            XmlElement UrlParamGroup = null;
            XmlElement UrlParamElement = null;
            XmlNode JavaScriptParamElement = null;
            XmlNode UrlParamNode = null;
            string strNamedHeirarchyID = null;
            string strNamedHierarchyXml, strOutputXML, strOutHTML;
            XmlNode Node;

            string RootNavPath = null;
            string RelatedEntityPath = null;

            //Added to support linked data navigation in a dropDown list
            string StrTxtCat, escapedHTML = "";

            foreach (XmlNode Column in ColumnsList)
            {
                ColumnElement = null;
                ColumnElement = ParentDocumnet.CreateElement("Column");
                ColumnElement.InnerXml = Column.InnerXml;

                // Related columns sort by a slash path: NavigationPath with dots turned into
                // slashes, plus ObjectName, minus the root object's prefix. Example: path
                // 'Order.Customer', object 'Address' and list TARGETOBJECTNAME 'Order' give
                // 'Customer/Address'.
                if (ObjectType == "RELATEDENTITY" || ObjectType == "RELATEDFACET")
                {

                    if (ParentDocumnet.SelectSingleNode("List") != null)
                    {
                        // The List element already exists because PrepareListXml appends it before
                        // building the header. A missing TARGETOBJECTNAME reads as empty, and then
                        // only a path starting with '/' would be trimmed.
                        RootNavPath = ((XmlElement)ParentDocumnet.SelectSingleNode("List")).GetAttribute("TARGETOBJECTNAME", "");
                    }

                    RelatedEntityPath = NavigationPath.Replace(".", "/");
                    RelatedEntityPath = RelatedEntityPath + "/" + ObjectName;

                    //When searching on forms both search parameters are returned, need to trim back the displayed search value
                    if (RelatedEntityPath.StartsWith(RootNavPath + "/"))
                    {
                        RelatedEntityPath = RelatedEntityPath.Substring(RootNavPath.Length + 1);
                    }

                    ColumnElement.SetAttribute("SortExpression", RelatedEntityPath);

                }

                // Configured attributes are copied after SortExpression is set, so a configured
                // SortExpression wins.
                foreach (XmlNode eachAttribute in Column.Attributes)
                {
                    ColumnElement.SetAttribute(eachAttribute.Name, eachAttribute.InnerText);
                }

                // A fresh UrlParam holding copies of each Param's attributes is appended after the
                // content copied above.
                if (Column.SelectSingleNode("UrlParam") != null)
                {
                    UrlParamGroup = null;
                    UrlParamGroup = ParentDocumnet.CreateElement("UrlParam");
                    foreach (XmlNode UrlParam in Column.SelectNodes("UrlParam/Param"))
                    {
                        UrlParamElement = null;
                        UrlParamElement = ParentDocumnet.CreateElement("Param");
                        foreach (XmlNode UrlParamAttribute in UrlParam.Attributes)
                        {
                            UrlParamElement.SetAttribute(UrlParamAttribute.Name, UrlParamAttribute.InnerText);
                        }
                        UrlParamGroup.AppendChild(UrlParamElement);
                    }
                    ColumnElement.AppendChild(UrlParamGroup);
                }

                if (Column.SelectSingleNode("JavaScriptParam") != null)
                {
                    JavaScriptParamElement = ParentDocumnet.ImportNode(Column.SelectSingleNode("JavaScriptParam"), true);
                    ColumnElement.AppendChild(JavaScriptParamElement);

                }

                Node = Column.Attributes.GetNamedItem("UIType");
                if (Node != null)
                {
                    switch (Node.Value.ToString().ToUpper())
                    {
                        //check for NamedHierarchyID attribute empty or not
                        case "CURRENCY":
                            strNamedHeirarchyID = ((XmlElement)Column).GetAttribute("NAMEDHIERARCHYID");
                            if (string.IsNullOrEmpty(strNamedHeirarchyID))
                            {
                                // A currency column without NAMEDHIERARCHYID is given a fixed
                                // default ID.
                                ColumnElement.SetAttribute("NAMEDHIERARCHYID", "1170781974");
                            }
                            break;

                        // A drop-down with a named hierarchy replaces its copied content with
                        // items. The hierarchy XML, cached per session, goes through the tenant's
                        // NamedHeirarchyToListItems stylesheet, and everything from the first
                        // '<Item ' onwards becomes the column content. When there is no Item, or
                        // the lookup reports a failure, the copied content stays.
                        case "DROPDOWNLIST":
                            strNamedHeirarchyID = ((XmlElement)Column).GetAttribute("NAMEDHIERARCHYID");
                            if (!string.IsNullOrEmpty(strNamedHeirarchyID))
                            {
                                strNamedHierarchyXml = null;
                                strOutputXML = GetNamedHierarchyValues(strNamedHeirarchyID, false, ref strNamedHierarchyXml);
                                if (strOutputXML == null)
                                {
                                    strOutHTML = ALCommon.GetInstallationDir() + TenantName + "\\XSLT\\FormBuilder\\NamedHeirarchyToListItems.xslt";
                                    StringReader reader = new StringReader(strNamedHierarchyXml);

                                    XPathDocument myXPathDoc = new XPathDocument(reader);

                                    XPathNavigator myNavigator = myXPathDoc.CreateNavigator();
                                    Stream transformedStream = new MemoryStream();

                                    XslCompiledTransform myXslTransform = null;
                                    XsltArgumentList args = new XsltArgumentList();
                                    // The stylesheet's MODE parameter, in the empty namespace, is
                                    // set to LIST.
                                    args.AddParam("MODE", "", "LIST");
                                    myXslTransform = ALCommon.GetXslCompiledTransformObject(strOutHTML);
                                    myXslTransform.Transform(myNavigator, args, transformedStream);

                                    transformedStream.Position = 0;
                                    StreamReader sr = new StreamReader(transformedStream);

                                    string DropDownListItems = sr.ReadToEnd();
                                    int Index = DropDownListItems.IndexOf("<Item ", 0);
                                    if (Index == -1) //The DropDown Items are not valid. So we will consider the DropDown to be normal editBox
                                    {
                                        break;
                                    }
                                    DropDownListItems = DropDownListItems.Substring(Index);
                                    ColumnElement.InnerXml = DropDownListItems;
                                }
                            }
                            else
                            {
                                ColumnElement.InnerXml = Column.InnerXml;
                            }
                            break;
                        // A configured SuggestionHandlerURL is kept. Otherwise the URL is '/' plus
                        // tenant plus the column's Url, or the tenant's GetUsetList.ashx handler,
                        // followed by PrepareURL's encrypted query. With no search record, dynamic
                        // parameters get empty values.
                        case "USERNAMESUGGESTIONBOX":
                            if (ColumnElement.Attributes["SuggestionHandlerURL"] != null)
                                break;
                            // A missing UrlParam is added to the configuration column itself,
                            // which changes the configuration document.
                            if (Column.SelectSingleNode("UrlParam") == null)
                            {
                                UrlParamNode = Column.OwnerDocument.CreateElement("UrlParam");
                                Column.AppendChild(UrlParamNode);
                            }
                            else
                                UrlParamNode = Column.SelectSingleNode("UrlParam");
                            if (Column.Attributes["Url"] != null)
                            {
                                StrTxtCat = "/" + TenantName + Column.Attributes["Url"].Value;
                            }
                            else
                            {
                                StrTxtCat = "/" + TenantName + "/Common/Aspx/GetUsetList.ashx";
                            }

                            // Example: tenant T with no Url attribute gives
                            // /T/Common/Aspx/GetUsetList.ashx?Param= followed by the encrypted
                            // query.
                            ColumnElement.SetAttribute("SuggestionHandlerURL", StrTxtCat + PrepareURL(UrlParamNode, null));
                            break;
                        // A plain suggestion box without SuggestionHandlerURL needs a Url
                        // attribute, because it is read without a check.
                        case "SUGGESTIONBOX":
                            if (Column.Attributes["SuggestionHandlerURL"] == null)
                            {
                                UrlParamNode = Column.SelectSingleNode("UrlParam");
                                StrTxtCat = "/" + TenantName + Column.Attributes["Url"].Value;
                                ColumnElement.SetAttribute("SuggestionHandlerURL", StrTxtCat + PrepareURL(UrlParamNode, null));
                            }
                            break;
                    }
                }

                ColumnElement.SetAttribute("ObjectName", ObjectName);
                ColumnElement.SetAttribute("NavigationPath", NavigationPath);
                HeaderNode.AppendChild(ColumnElement);
            }
        }
        /// <summary>
        /// This method is used to get all the child values of the named hierarchy.
        /// </summary>
        /// <param name="NamedHierarchyID">The ID of the named hierarchy for which the hierarchical view needs to be retrieved</param>
        /// <param name="IsObsolete">True - To Get Obsolete Values, False - To Get Non-Obsolete Values</param>
        /// <param name="NamedHierarchyXML">The parameter that returns the entire xml</param>
        /// <returns>string : Fail/OK</returns>
        private string GetNamedHierarchyValues(string NamedHierarchyID, bool IsObsolete, ref string NamedHierarchyXML)
        {
            // Session and user IDs must parse as unsigned integers; a failure is caught and its
            // message returned.
            Welbeza.WebServices.ALTMSWS.ALServiceHeader objALServiceHeader = null;
            string strFailReason = null;
            Welbeza.WebServices.ALTMSWS.ALTMSWS objTMSWS = null;

            try
            {
                objALServiceHeader = new Welbeza.WebServices.ALTMSWS.ALServiceHeader();
                objALServiceHeader.SessionID = Convert.ToUInt64(this.SessionID);
                objALServiceHeader.UserID = Convert.ToUInt64(this.UserID);
                objALServiceHeader.Language = this.CurrentLanguage;
                objALServiceHeader.TenantName = this.TenantName;


                // The child values are cached per tenant and session under 'NH_CHILD_' plus the
                // ID. A cache hit returns null, meaning success, with the cached XML. A miss calls
                // the service and caches whatever it returned, even when a failure reason comes
                // back.
                if ((NamedHierarchyXML = ALPersistentCache.Get(TenantName, SessionID, "NH_CHILD_" + NamedHierarchyID)) == null)
                {
                    objTMSWS = new Welbeza.WebServices.ALTMSWS.ALTMSWS();
                    objTMSWS.ALServiceHeaderValue = objALServiceHeader;
                    objTMSWS.Url = GetWebServiceURL("ALTMSWS");
                    strFailReason = objTMSWS.getChildvalues(NamedHierarchyID, IsObsolete, ref NamedHierarchyXML);
                    ALPersistentCache.Add(TenantName, SessionID, "NH_CHILD_" + NamedHierarchyID, NamedHierarchyXML);
                    return strFailReason;
                }
                return null;
            }
            catch (Exception ex)
            {
                objTMSWS = null;
                strFailReason = ex.Message;
                return strFailReason;
            }
        }

        /// <summary>
        /// Fills ListRow with one Column per header column whose object is found in the record,
        /// formatting the value by UI type, and sets the row-level SelectionValue and Selected
        /// attributes. It returns true when a related object repeated in the record. In that case
        /// it removes the instance it used from the working copy, so the caller can build the next
        /// row from the remainder.
        /// </summary>
        private bool PrepareListRow(XmlDocument ParentDocumnet, XmlNode SearchRecord, XmlNode ParamHeaderNode, XmlNode ListRow)
        {
            XmlNode RecordsColumn = null;
            XmlNode DataValueDoc = null;
            XmlNode ColumnValue = null;
            XmlNode DayNode = null;
            XmlNode MonthNode = null;
            XmlNode YearNode = null;
            XmlNode HourNode = null;
            XmlNode MinuteNode = null;
            XmlNode SecondNode = null;
            XmlNode UrlParamDoc = null;
            XmlNode SearchRecNode = null;
            XmlElement ListColumn = null;
            XmlAttribute attSelect = null;
            XmlAttribute attSelected = null;
            string SearchColumnName = null;
            string ColumnName = null;
            string ExpressionValue = null;
            string SelectionColumnValue = null;
            string UIType = null;
            string Day = null, Month = null, Year = null, Hour = null, Minutes = null, Seconds = null;
            string[] value = null;
            string strDisplayDate = null;
            bool bUnassignedRowDataExist = false;
            bool boolTemp = false;
            bool boolShowMultipleInstancesInOneRow = false;

            string strColText = null;
            string strFormattedData = null;
            string strStatusAttributeValue = null;
            string strIsDisabled = null;
            string strUserNameFormat = null;
            XmlAttribute objXmlAttribute_StatusTemp = null;
            string strParamValue = null;
            string strFilePath = null;
            string ImageSourceFile = null;
            Image objImage = null;
            int ActualHeight = 0;
            int ActualWidth = 0;
            int MaxHeight = 0;
            int MaxWidth = 0;
            int _maxHeight = 0;
            int _maxWidth = 0;

            string strUrlParam = null;

            if (GetConfiguredDateFormat)
            {
                ALSolutionCommon.GetConfigurationXMLPath(TenantName, "", "", "Formats");
            }

            //If Selection Type is CheckBox or RadioButton, take the selection column name
            XmlNode NodeToChk;

            // The selection column comes from a Header whose SelectionType is exactly CheckBox, or
            // else exactly RadioButton. Such a header must also have SelectionColumnName.
            NodeToChk = ParentDocumnet.SelectSingleNode("List/Header[@SelectionType='CheckBox']");
            if (NodeToChk == null)
            {
                NodeToChk = ParentDocumnet.SelectSingleNode("List/Header[@SelectionType='RadioButton']");
            }

            if (NodeToChk != null)
            {
                // Trimmed and upper-cased here, because column names are trimmed and upper-cased
                // before they are compared with it.
                SearchColumnName = NodeToChk.Attributes["SelectionColumnName"].Value.Trim().ToUpper();
            }


            foreach (XmlNode Column in ParamHeaderNode.SelectNodes("Column"))
            {
                ListColumn = null;
                ListColumn = ParentDocumnet.CreateElement("Column");

                ColumnName = ((XmlElement)Column).GetAttribute("Name");
                ListColumn.SetAttribute("Name", ColumnName);
                boolShowMultipleInstancesInOneRow = false;
                // A missing or non-boolean ShowMultipleInstancesInOneRow leaves false.
                Boolean.TryParse(((XmlElement)Column).GetAttribute("ShowMultipleInstancesInOneRow").ToString(), out boolShowMultipleInstancesInOneRow);
                // Finds the column's object element anywhere in the record. A true result marks
                // the row as one of several and remembers the instance in DataValueDoc. When
                // several columns hit repeated objects, the last one found is the one removed.
                boolTemp = IsObjectElementPresent(SearchRecord, ((XmlElement)Column).GetAttribute("ObjectName").ToString(), boolShowMultipleInstancesInOneRow, ref RecordsColumn);
                if (boolTemp)
                {
                    bUnassignedRowDataExist = boolTemp;
                    DataValueDoc = RecordsColumn;
                }

                // RecordsColumn is null when the object is absent. Then only DIGITALASSET columns
                // get an empty Column element, and the other columns are left out.
                if (RecordsColumn != null)
                {
                    // GetColumnNode picks the value node by FIELDTYPE and UI type. It may return
                    // null, which leads to the static-content branch below.
                    ColumnValue = GetColumnNode(RecordsColumn, ColumnName, Column);
                    if (ColumnValue != null)
                    {
                        UIType = ((XmlElement)Column).GetAttribute("UIType");
                        strUserNameFormat = ((XmlElement)Column).GetAttribute("UserNameFormat");
                        //Mark the column as changed when the record carries a status
                        strStatusAttributeValue = null;
                        objXmlAttribute_StatusTemp = null;

                        // A Status on the value node marks this column IsChanged=True with
                        // StatusValue; a non-empty IsDisabled on it is copied as well.
                        objXmlAttribute_StatusTemp = ColumnValue.Attributes["Status"];
                        if (objXmlAttribute_StatusTemp != null)
                        {
                            strStatusAttributeValue = objXmlAttribute_StatusTemp.Value;
                            if (!string.IsNullOrEmpty(strStatusAttributeValue))
                            {
                                ListColumn.SetAttributeNode("IsChanged", "");
                                ListColumn.SetAttribute("IsChanged", "", "True");
                                ListColumn.SetAttributeNode("StatusValue", "");
                                ListColumn.SetAttribute("StatusValue", strStatusAttributeValue);
                            }
                        }

                        //For Disabled Case
                        strIsDisabled = null;
                        objXmlAttribute_StatusTemp = null;

                        objXmlAttribute_StatusTemp = ColumnValue.Attributes["IsDisabled"];

                        if (objXmlAttribute_StatusTemp != null)
                        {

                            strIsDisabled = objXmlAttribute_StatusTemp.Value;
                            if (!string.IsNullOrEmpty(strIsDisabled))
                            {
                                ListColumn.SetAttributeNode("IsDisabled", "");
                                ListColumn.SetAttribute("IsDisabled", strIsDisabled);
                            }
                        }



                        switch (UIType.ToUpper())
                        {
                            case "TEXT":
                                {
                                    // When TooltipRequired is TRUE, TooltipText comes from the
                                    // record node named by TooltipColumnName with special
                                    // characters trimmed. Failing that it uses the localized
                                    // TooltipTextID resource, and otherwise it is empty.
                                    if (!string.IsNullOrEmpty(((XmlElement)Column).GetAttribute("TooltipRequired")) && ((XmlElement)Column).GetAttribute("TooltipRequired").ToUpper() == "TRUE" )
                                    {
                                        if (!string.IsNullOrEmpty(((XmlElement)Column).GetAttribute("TooltipColumnName")))
                                        {
                                            string strTooltip = SearchRecord.SelectSingleNode(((XmlElement)Column).GetAttribute("TooltipColumnName")??"").InnerText;
                                             strTooltip = ALSpecialCharHandling.TrimAndReplaceSpecialChars(strTooltip);
                                            if (!string.IsNullOrEmpty(strTooltip))
                                                ListColumn.SetAttribute("TooltipText", strTooltip  );
                                            else
                                                ListColumn.SetAttribute("TooltipText", "");
                                        }
                                        else if (!string.IsNullOrEmpty(((XmlElement)Column).GetAttribute("TooltipTextID")))
                                        {
                                            string strTooltip = Localization.GetString("ALResource", TenantName, ((XmlElement)Column).GetAttribute("TooltipTextID"));
                                            if (!string.IsNullOrEmpty(strTooltip))
                                                ListColumn.SetAttribute("TooltipText", strTooltip);
                                            else
                                                ListColumn.SetAttribute("TooltipText", "");
                                        }
                                        else
                                        {
                                            
                                            ListColumn.SetAttribute("TooltipText", "");
                                        }
                                    }
                                    ListColumn.InnerXml = ColumnValue.InnerXml;
                                    strColText = ColumnValue.InnerText;
                                    //Namedhierarchy
                                    if (IsStatusField && dicStatusKey.ContainsKey(ColumnName + "_" + strColText))
                                    {
                                        // Named-hierarchy status values get the DisplayTextID
                                        // stored under 'ColumnName_Value' in dicStatusKey.
                                        ListColumn.SetAttribute("DisplayTextID", dicStatusKey[ColumnName + "_" + strColText]);
                                    }
                                    break;
                                }
                            case "PERCENTDONE":
                                ListColumn.InnerXml = ColumnValue.InnerXml;
                                strColText = ColumnValue.InnerText;
                                break;

                            case "IMAGE":
                                // IMAGE shows StaticImagePath as a tenant-rooted path when
                                // configured, otherwise the value. ControlHeight and ControlWidth
                                // come from the value node, where GetColumnNode may have set
                                // scaled sizes.
                                if (((XmlElement)Column).GetAttribute("StaticImagePath") == "")
                                {
                                    ListColumn.InnerXml = ColumnValue.InnerXml;


                                }

                                else
                                {
                                    ListColumn.InnerText = "/" + TenantName + "/" + ((XmlElement)Column).GetAttribute("StaticImagePath").ToString();
                                }

                                if (!string.IsNullOrEmpty(((XmlElement)ColumnValue).GetAttribute("ControlHeight")))
                                {
                                    ListColumn.SetAttribute("ControlHeight", ((XmlElement)ColumnValue).GetAttribute("ControlHeight"));
                                }
                                if (!string.IsNullOrEmpty(((XmlElement)ColumnValue).GetAttribute("ControlWidth")))
                                {
                                    ListColumn.SetAttribute("ControlWidth", ((XmlElement)ColumnValue).GetAttribute("ControlWidth"));
                                }



                                break;
                            case "DIGITALASSET":
                                ListColumn.InnerXml = ColumnValue.InnerXml;
                                if (!string.IsNullOrEmpty(((XmlElement)ColumnValue).GetAttribute("ControlHeight")))
                                {
                                    ListColumn.SetAttribute("ControlHeight", ((XmlElement)ColumnValue).GetAttribute("ControlHeight"));
                                }
                                if (!string.IsNullOrEmpty(((XmlElement)ColumnValue).GetAttribute("ControlWidth")))
                                {
                                    ListColumn.SetAttribute("ControlWidth", ((XmlElement)ColumnValue).GetAttribute("ControlWidth"));
                                }
                                // AssetExpired is taken from an ASSETEXPIRED element two levels
                                // above the object element, when one is present.
                                if (RecordsColumn.ParentNode != null && RecordsColumn.ParentNode.ParentNode != null && RecordsColumn.ParentNode.ParentNode.SelectSingleNode("ASSETEXPIRED") != null)	//ALM-3LWBJ2 - Get Expired Status in case of DA
                                {
                                    ListColumn.SetAttribute("AssetExpired", RecordsColumn.ParentNode.ParentNode.SelectSingleNode("ASSETEXPIRED").InnerText);
                                }
                                break;

                            case "ALBUTTON":
                            case "TEXTURL":
                            case "IMAGEURL":
                                {
                                    // URL columns show the value or a static image, then build a
                                    // Url attribute when the column has a Url or a JavaScript
                                    // URLType. AppendToURL text is added after the encrypted
                                    // query.
                                    ExpressionValue = ((XmlElement)Column).GetAttribute("AppendToURL");
                                    string UrlType = ((XmlElement)Column).GetAttribute("URLType");

                                    if (((XmlElement)Column).GetAttribute("StaticImagePath") == "")
                                    {
                                        ListColumn.InnerXml = ColumnValue.InnerXml;
                                        if (IsStatusField &&
                                            dicStatusKey.ContainsKey(ColumnName + "_" + ColumnValue.InnerXml))
                                        {
                                            ListColumn.SetAttribute("DisplayTextID",
                                                                    dicStatusKey[ColumnName + "_" + ColumnValue.InnerXml]);
                                        }
                                    }
                                    else
                                    {
                                        ListColumn.InnerText = "/" + TenantName + "/" +
                                                               ((XmlElement) Column).GetAttribute("StaticImagePath").
                                                                   ToString();
                                    }
                                    if (!string.IsNullOrEmpty(((XmlElement) ColumnValue).GetAttribute("ControlHeight")))
                                    {
                                        ListColumn.SetAttribute("ControlHeight",
                                                                ((XmlElement) ColumnValue).GetAttribute("ControlHeight"));
                                    }
                                    if (!string.IsNullOrEmpty(((XmlElement) ColumnValue).GetAttribute("ControlWidth")))
                                    {
                                        ListColumn.SetAttribute("ControlWidth",
                                                                ((XmlElement) ColumnValue).GetAttribute("ControlWidth"));
                                    }

                                    if (((XmlElement)Column).GetAttribute("Url") != "" || UrlType.ToUpper() == "JAVASCRIPT" || UrlType.ToUpper() == "JAVASCRIPTWITHURL")
                                    {
                                        //javascript URLType
                                        // an attribute is added in the configuration XML.
                                        //Javascript- has only the javascript function
                                        //JavascriptWithURL- has javascript URL with the placeholders
                                        UrlParamDoc = null;
                                        switch (UrlType.ToUpper())
                                        {
                                            case "JAVASCRIPT":
                                                XmlNode JavaScriptParamDoc = Column.SelectSingleNode("JavaScriptParam");
                                                if (JavaScriptParamDoc != null)
                                                {
                                                    strParamValue = GetParamValueForJavaScript(ColumnName, JavaScriptParamDoc, SearchRecord);
                                                }
                                                else
                                                    strParamValue = "";

                                                // JAVASCRIPT gives 'Javascript:' plus the function
                                                // name and argument list, e.g. JavaScriptName Open
                                                // with arguments 7,'a' gives
                                                // Javascript:Open(7,'a');.
                                                ListColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)Column).GetAttribute("JavaScriptName") + "(" + strParamValue + ");");

                                                break;

                                            case "JAVASCRIPTWITHURL":
                                                XmlNode JavaScriptParamDoc1 = Column.SelectSingleNode("JavaScriptParam");
                                                if (JavaScriptParamDoc1 != null)
                                                {
                                                    strParamValue = GetParamValueForJavaScript(ColumnName, JavaScriptParamDoc1, SearchRecord);
                                                }
                                                else
                                                    strParamValue = "";

                                                UrlParamDoc = Column.SelectSingleNode("UrlParam");

                                                if (UrlParamDoc != null)
                                                    strUrlParam = PrepareURL(UrlParamDoc, SearchRecord);
                                                else
                                                    strUrlParam = "";

                                                // JAVASCRIPTWITHURL passes the Url with its
                                                // encrypted query and AppendToURL as a quoted final
                                                // argument, after any parameter values.
                                                if (strParamValue == "")
                                                {
                                                    ListColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)Column).GetAttribute("JavaScriptName") + "('" + ((XmlElement)Column).GetAttribute("Url") + strUrlParam + ExpressionValue + "');");
                                                }
                                                else
                                                    ListColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)Column).GetAttribute("JavaScriptName") + "(" + strParamValue + ",'" + ((XmlElement)Column).GetAttribute("Url") + strUrlParam + ExpressionValue + "');");

                                                break;
                                            // Any other URLType links to Url plus the encrypted
                                            // query plus AppendToURL.
                                            default:
                                                UrlParamDoc = Column.SelectSingleNode("UrlParam");

                                                strUrlParam = PrepareURL(UrlParamDoc, SearchRecord);
                                                ListColumn.SetAttribute("Url", ((XmlElement)Column).GetAttribute("Url") + strUrlParam + ExpressionValue);

                                                break;
                                        }


                                        // The selection text for this column is the Url and query,
                                        // without AppendToURL.
                                        strColText = ((XmlElement)Column).GetAttribute("Url") + strUrlParam;
                                    }

                                    break;
                                }
                            case "DATE":
                            case "ALDATE":
                                // Dates with DAY, MONTH and YEAR children are shown as day, month
                                // name and year, plus H:M:S when all three time parts are
                                // non-empty. The Day, Month and Year attributes keep the padded
                                // numbers.
                                DayNode = ColumnValue.SelectSingleNode("DAY");
                                if (DayNode != null)
                                {
                                    MonthNode = ColumnValue.SelectSingleNode("MONTH");
                                    YearNode = ColumnValue.SelectSingleNode("YEAR");
                                    HourNode = ColumnValue.SelectSingleNode("HOUR");
                                    MinuteNode = ColumnValue.SelectSingleNode("MINUTE");
                                    SecondNode = ColumnValue.SelectSingleNode("SECOND");

                                    Day = DayNode.InnerText;
                                    Month = MonthNode.InnerText;
                                    Year = YearNode.InnerText;
                                    Hour = Minutes = Seconds = null;
                                    if (HourNode != null)
                                    {
                                        Hour = HourNode.InnerText;
                                    }
                                    if (MinuteNode != null)
                                    {
                                        Minutes = MinuteNode.InnerText;
                                    }
                                    if (SecondNode != null)
                                    {
                                        Seconds = SecondNode.InnerText;
                                    }

                                    //Display the Date with '0' appended if Month or Day does not have atleast two digits
                                    if (Day.Trim().Length == 1)
                                    {
                                        // Single-character parts are padded, so Day 5 and Month 3
                                        // become 05 and 03, and GetMonthName then maps 03 to
                                        // March. Longer values pass unchanged.
                                        Day = "0" + Day;
                                    }

                                    if (Month.Trim().Length == 1)
                                    {
                                        Month = "0" + Month;
                                    }

                                    if (Year.Trim().Length == 1)
                                    {
                                        Year = "0" + Year;
                                    }

                                    ListColumn.SetAttribute("Day", Day);
                                    ListColumn.SetAttribute("Month", Month);
                                    ListColumn.SetAttribute("Year", Year);

                                    Month = GetMonthName(Month);
                                    if (string.IsNullOrEmpty(Hour) || string.IsNullOrEmpty(Minutes) || string.IsNullOrEmpty(Seconds))
                                    {
                                        strDisplayDate = Day + " " + Month + " " + Year;
                                    }
                                    else
                                    {
                                        strDisplayDate = Day + " " + Month + " " + Year + " " + Hour + ":" + Minutes + ":" + Seconds;
                                    }
                                    ListColumn.InnerText = strDisplayDate;

                                    if (Hour != "")
                                    {
                                        ListColumn.SetAttribute("Hours", Hour);
                                        ListColumn.SetAttribute("Minutes", Minutes);
                                        ListColumn.SetAttribute("Seconds", Seconds);
                                    }
                                }
                                else
                                {
                                    // Without a DAY child the value's text is shown as it is and
                                    // becomes the selection text; structured dates set no
                                    // selection text.
                                    ListColumn.InnerText = ColumnValue.InnerText;
                                    strColText = ColumnValue.InnerText;
                                }
                                break;

                            case "JCALENDAR":
                                // JCALENDAR builds the same display text as DATE, sets the time
                                // attributes before the month is renamed, and uses the display
                                // text as the selection text. Without DAY it leaves the column
                                // empty.
                                DayNode = ColumnValue.SelectSingleNode("DAY");


                                if (DayNode != null)
                                {

                                    MonthNode = ColumnValue.SelectSingleNode("MONTH");
                                    YearNode = ColumnValue.SelectSingleNode("YEAR");
                                    HourNode = ColumnValue.SelectSingleNode("HOUR");
                                    MinuteNode = ColumnValue.SelectSingleNode("MINUTE");
                                    SecondNode = ColumnValue.SelectSingleNode("SECOND");

                                    Day = DayNode.InnerText;
                                    Month = MonthNode.InnerText;
                                    Year = YearNode.InnerText;
                                    Hour = Minutes = Seconds = null;
                                    if (HourNode != null)
                                    {
                                        Hour = HourNode.InnerText;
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
                                    {
                                        Day = "0" + Day;
                                    }

                                    if (Month.Trim().Length == 1)
                                    {
                                        Month = "0" + Month;
                                    }

                                    if (Year.Trim().Length == 1)
                                    {
                                        Year = "0" + Year;
                                    }


                                    ListColumn.SetAttribute("Day", Day);
                                    ListColumn.SetAttribute("Month", Month);
                                    ListColumn.SetAttribute("Year", Year);
                                    if (Hour != "")
                                    {
                                        ListColumn.SetAttribute("Hours", Hour);
                                        ListColumn.SetAttribute("Minutes", Minutes);
                                        ListColumn.SetAttribute("Seconds", Seconds);
                                    }



                                    Month = GetMonthName(Month);

                                    if (string.IsNullOrEmpty(Hour) || string.IsNullOrEmpty(Minutes) || string.IsNullOrEmpty(Seconds))
                                    {
                                        strDisplayDate = Day + " " + Month + " " + Year;
                                    }
                                    else
                                    {
                                        strDisplayDate = Day + " " + Month + " " + Year + " " + Hour + ":" + Minutes + ":" + Seconds;
                                    }
                                    ListColumn.InnerText = strDisplayDate;
                                    strColText = strDisplayDate;
                                }
                                break;

                            case "MULTISELECT":
                                // Multi-select and tree-view values are converted by
                                // ConvertDelimiterSeparatorToSeparator, with ', ' and the token
                                // respectively. Their selection text is cleared, so they never set
                                // SelectionValue or Selected.
                                strColText = ColumnValue.InnerText;
                                ConvertDelimiterSeparatorToSeparator(strColText, ", ", out strColText, out value, false);
                                ListColumn.InnerText = strColText;
                                strColText = null;
                                break;

                            case "TREEVIEW":
                                strColText = ColumnValue.InnerText;
                                ConvertDelimiterSeparatorToSeparator(strColText, "$AL$", out strColText, out value, false);
                                ListColumn.InnerText = strColText;
                                strColText = null;
                                break;


                            case "DROPDOWNLIST":
                                ListColumn.InnerXml = ColumnValue.InnerXml;
                                ListColumn.SetAttribute("SelectedText", ColumnValue.InnerText);

                                // SelectedValue is read from the sibling node named by
                                // DropDownValueColumnName when that is configured, and otherwise
                                // equals the shown text. IsDisabled is always written, empty when
                                // absent.
                                if (Column.Attributes["DropDownValueColumnName"] != null)
                                {
                                    ListColumn.SetAttribute("SelectedValue", ColumnValue.ParentNode.SelectSingleNode(Column.Attributes["DropDownValueColumnName"].Value).InnerText);
                                }
                                else
                                {
                                    ListColumn.SetAttribute("SelectedValue", ColumnValue.InnerText);
                                }
                                ListColumn.SetAttribute("IsDisabled", ((XmlElement)ColumnValue).GetAttribute("IsDisabled"));
                                strColText = ColumnValue.InnerXml;
                                break;

                            case "CHECKBOX":
                                // Selected is TRUE for TRUE in any case or exactly 1, and FALSE
                                // for anything else.
                                ListColumn.InnerXml = ColumnValue.InnerXml;
                                //Checkbox does not return 1 as per the result xml.
                                if (string.Compare(ColumnValue.InnerText, "TRUE", true) == 0 || string.Compare(ColumnValue.InnerText, "1", false) == 0)
                                {
                                    ListColumn.SetAttribute("Selected", "TRUE");
                                }
                                else
                                {
                                    ListColumn.SetAttribute("Selected", "FALSE");
                                }
                                if (((XmlElement)ColumnValue).HasAttribute("IsDisabled"))
                                {
                                    ListColumn.SetAttribute("IsDisabled", ((XmlElement)ColumnValue).GetAttribute("IsDisabled"));
                                }
                                strColText = ColumnValue.InnerXml;
                                break;

                            case "EDITBOX":
                            case "TEXTAREA":
                                ListColumn.InnerXml = ColumnValue.InnerXml;
                                strColText = ColumnValue.InnerText;
                                break;

                            case "USERNAME":
                                //Method call includes the UserNameFormat
                                strFormattedData = "";
                                // ColumnValue here is the parent of the object element, as
                                // GetColumnNode returns for user-name columns. Each USER child is
                                // formatted, and the results are joined with ', '.
                                foreach (XmlNode userNode in ColumnValue.SelectNodes("USER"))
                                {
                                    if (!string.IsNullOrEmpty(strFormattedData))
                                    {
                                        strFormattedData += ", ";
                                    }
                                    strFormattedData += GetFormattedUserName(userNode, strUserNameFormat);
                                }
                                ListColumn.InnerText = strFormattedData;
                                strColText = strFormattedData;
                                break;

                            case "USERNAMEWITHURL":

                                //Url attribute for user name with url type missing if iseditor true
                                ExpressionValue = ((XmlElement)Column).GetAttribute("AppendToURL");

                                //Method call includes the UserNameFormat
                                strFormattedData = GetFormattedUserName(RecordsColumn, strUserNameFormat);
                                // USERNAMEWITHURL formats the object element itself and adds a Url
                                // only when the column has one.
                                ListColumn.InnerText = strFormattedData;

                                if (((XmlElement)Column).GetAttribute("Url") != "")
                                {
                                    UrlParamDoc = Column.SelectSingleNode("UrlParam");
                                    strUrlParam = PrepareURL(UrlParamDoc, SearchRecord);
                                    ListColumn.SetAttribute("Url", ((XmlElement)Column).GetAttribute("Url") + strUrlParam + ExpressionValue);

                                    strColText = ((XmlElement)Column).GetAttribute("Url") + strUrlParam;
                                }
                                break;

                            case "USERNAMESUGGESTIONBOX":
                                // The suggestion box item carries the formatted name as
                                // DisplayValue and USERID, or 0 when absent, as Value. The name is
                                // set through InnerText, so it is escaped rather than parsed.
                                strFormattedData = GetFormattedUserName(RecordsColumn, strUserNameFormat);
                                if (RecordsColumn.SelectSingleNode("USERID") != null)
                                    SelectionColumnValue = RecordsColumn.SelectSingleNode("USERID").InnerText;
                                else
                                    SelectionColumnValue = "0";
                                strColText = SelectionColumnValue;
                                ListColumn.InnerXml = "<Item><DisplayValue></DisplayValue><Value>" + SelectionColumnValue + "</Value></Item>";

                                ListColumn.SelectSingleNode("Item/DisplayValue").InnerText = strFormattedData;

                                if (((XmlElement)Column).GetAttribute("Url") != "")
                                {
                                    UrlParamDoc = Column.SelectSingleNode("UrlParam");
                                    strUrlParam = PrepareURL(UrlParamDoc, SearchRecord);
                                    string strSuggestionUrl = "/" + TenantName + ((XmlElement)Column).GetAttribute("Url") + strUrlParam;
                                    ListColumn.SetAttribute("Url", strSuggestionUrl);
                                }
                                // A PrimaryKey attribute is read from the record along
                                // PrimaryKeyPath, with dots treated as slashes.
                                if (((XmlElement)Column).GetAttribute("PrimaryKeyPath") != null)
                                {
                                    string strPrimaryKey = GetPrimaryKeyValue(SearchRecord, ((XmlElement)Column).GetAttribute("PrimaryKeyPath"));
                                    ListColumn.SetAttribute("PrimaryKey", strPrimaryKey);
                                }
                                break;

                            case "SUGGESTIONBOX":
                                {
                                    SelectionColumnValue = "0";
                                    // Value comes from the child named by
                                    // SelectionValueColumnName, or else 0. DisplayValue is
                                    // composed from the column's DISPLAYLAYOUT when present, or
                                    // else taken from the value text.
                                    if (Column.Attributes["SelectionValueColumnName"] != null)
                                    {
                                        if (RecordsColumn.SelectSingleNode(Column.Attributes["SelectionValueColumnName"].Value) != null)
                                            SelectionColumnValue = RecordsColumn.SelectSingleNode(Column.Attributes["SelectionValueColumnName"].Value).InnerText;
                                    }
                                    strColText = SelectionColumnValue;
                                    ListColumn.InnerXml = "<Item><DisplayValue></DisplayValue><Value>" + SelectionColumnValue + "</Value></Item>";

                                    XmlNode Docxml = Column.SelectSingleNode("DISPLAYLAYOUT");

                                    string ColumnDisplayValue;

                                    if (Docxml != null)
                                    {
                                        ColumnDisplayValue = PrepareValueUsingDisplayLayout(Docxml, SearchRecord);
                                    }
                                    else
                                    {
                                        ColumnDisplayValue = ColumnValue.InnerText;
                                    }

                                    ListColumn.SelectSingleNode("Item/DisplayValue").InnerText = ColumnDisplayValue;
                                    break;
                                }

                            case "CURRENCY":
                                ListColumn.InnerXml = ColumnValue.InnerXml;
                                strColText = ColumnValue.InnerText;
                                break;

                            case "FILEUPLOAD":

                                // FILEUPLOAD keeps the whole FILESYSTEM node inside the column and
                                // uses its FILEID as the selection text.
                                ListColumn.InnerXml = ColumnValue.OuterXml;
                                strColText = ColumnValue.SelectSingleNode("FILE/FILEID").InnerText;
                                break;
                            //default case is when there is ColumnValue provided for this column.
                            default:
                                ListColumn.InnerXml = ColumnValue.InnerXml;
                                strColText = ColumnValue.InnerText;

                                //Namedhierarchy
                                if (IsStatusField && dicStatusKey.ContainsKey(ColumnName + "_" + strColText))
                                {
                                    ListColumn.SetAttribute("DisplayTextID", dicStatusKey[ColumnName + "_" + strColText]);
                                }

                                break;
                        }
                    }
                    else
                    {
                        //ColumnValue Doesnot exist

                        UIType = ((XmlElement)Column).GetAttribute("UIType");
                        // No value node: only DIGITALASSET and URL-type columns get content here,
                        // and other types leave an empty Column.
                        switch (UIType.ToUpper())
                        {
                            case "DIGITALASSET":
                                {
                                    SearchRecNode = RecordsColumn.SelectSingleNode("FILEFORMAT");
                                    if (SearchRecNode != null)
                                    {
                                        // A default thumbnail is chosen from FILEFORMAT. When both
                                        // configured control sizes and the image size are
                                        // positive, the icon's pixel size goes to GetAspectRatio
                                        // as the actual size and the configured sizes as the
                                        // bound.
                                        strFilePath = GetDefaultThumbnailAccordingToFileFormat(SearchRecNode.InnerText);
                                        ListColumn.InnerXml = strFilePath;

                                        if (!string.IsNullOrEmpty(((XmlElement)Column).GetAttribute("ControlHeight")))
                                            ActualHeight = int.Parse(((XmlElement)Column).GetAttribute("ControlHeight"));
                                        if (!string.IsNullOrEmpty(((XmlElement)Column).GetAttribute("ControlWidth")))
                                            ActualWidth = int.Parse(((XmlElement)Column).GetAttribute("ControlWidth"));

                                        // The icon file name is the part of the thumbnail path
                                        // after the last '/', looked up in the theme's Images
                                        // folder on disk. A load failure leaves the size at 0,
                                        // which skips scaling.
                                        ImageSourceFile = Welbeza.ALCommon.GetInstallationDir() + TenantName + @"\App_Themes\" + ThemeName + @"\Images\" + strFilePath.Substring(strFilePath.LastIndexOf('/') + 1);
                                        try
                                        {
                                            objImage = Image.FromFile(ImageSourceFile);
                                            MaxHeight = objImage.Height;
                                            MaxWidth = objImage.Width;
                                        }
                                        catch (Exception)
                                        {
                                            MaxHeight = 0;
                                            MaxWidth = 0;
                                        }
                                        if (ActualHeight > 0 && ActualWidth > 0 && MaxHeight > 0 && MaxWidth > 0)
                                        {
                                            GetAspectRatio(MaxHeight, MaxWidth, ActualHeight, ActualWidth, out _maxHeight, out _maxWidth);
                                            if (_maxHeight > 0)
                                                ListColumn.SetAttribute("ControlHeight", _maxHeight.ToString());
                                            if (_maxWidth > 0)
                                                ListColumn.SetAttribute("ControlWidth", _maxWidth.ToString());
                                            if (RecordsColumn.ParentNode != null && RecordsColumn.ParentNode.ParentNode != null && RecordsColumn.ParentNode.ParentNode.SelectSingleNode("ASSETEXPIRED") != null)	//ALM-3LWBJ2 - Get Expired Status in case of DA
                                            {
                                                ListColumn.SetAttribute("AssetExpired", RecordsColumn.ParentNode.ParentNode.SelectSingleNode("ASSETEXPIRED").InnerText);
                                            }
                                        }
                                    }
                                    break;
                                }
                            case "ALBUTTON":
                            case "TEXTURL":
                            case "IMAGEURL":
                                {
                                    // logic for static text and static image
                                    ExpressionValue = ((XmlElement)Column).GetAttribute("AppendToURL");
                                    string UrlType = ((XmlElement)Column).GetAttribute("URLType");


                                    // Without a value, IMAGEURL shows StaticImagePath and
                                    // TooltipID, and TEXTURL shows the localized StaticTextID or
                                    // else StaticText. ALBUTTON gets no static content.
                                    if (UIType.ToUpper() == "IMAGEURL")
                                    {
                                        if (((XmlElement)Column).GetAttribute("StaticImagePath") != "")
                                        {
                                            ListColumn.InnerText = "/" + TenantName + "/" + ((XmlElement)Column).GetAttribute("StaticImagePath").ToString();
                                        }

                                        if (!string.IsNullOrEmpty(((XmlElement)Column).GetAttribute("TooltipID")))
                                        {
                                            ListColumn.SetAttribute("TooltipID", "", ((XmlElement)Column).GetAttribute("TooltipID"));
                                        }
                                    }
                                    else if (UIType.ToUpper() == "TEXTURL")
                                    {
                                        if (((XmlElement)Column).GetAttribute("StaticTextID") != "")
                                        {

                                            ListColumn.InnerText = Localization.GetString("ALResource", TenantName, ((XmlElement)Column).GetAttribute("StaticTextID"));
                                        }
                                        else
                                        {
                                            if (((XmlElement)Column).GetAttribute("StaticText") != "")
                                            {
                                                ListColumn.InnerText = ((XmlElement)Column).GetAttribute("StaticText");
                                            }
                                        }

                                    }
                                    //done with static text and static image logic
                                    if (((XmlElement)Column).GetAttribute("Url") != "" || UrlType.ToUpper() == "JAVASCRIPT" || UrlType.ToUpper() == "JAVASCRIPTWITHURL")

                                    {
                                        //javascript URLType
                                        // an attribute is added in the configuration XML.
                                        //Javascript- has only the javascript function
                                        //JavascriptWithURL- has javascript URL with the placeholders
                                        UrlParamDoc = null;
                                        // URL building then follows the same three URLType rules
                                        // as when a value exists.
                                        switch (UrlType.ToUpper())
                                        {
                                            case "JAVASCRIPT":
                                                XmlNode JavaScriptParamDoc = Column.SelectSingleNode("JavaScriptParam");
                                                if (JavaScriptParamDoc != null)
                                                {
                                                    strParamValue = GetParamValueForJavaScript(ColumnName, JavaScriptParamDoc, SearchRecord);
                                                }
                                                else
                                                    strParamValue = "";

                                                ListColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)Column).GetAttribute("JavaScriptName") + "(" + strParamValue + ");");

                                                break;

                                            case "JAVASCRIPTWITHURL":
                                                XmlNode JavaScriptParamDoc1 = Column.SelectSingleNode("JavaScriptParam");
                                                if (JavaScriptParamDoc1 != null)
                                                {
                                                    strParamValue = GetParamValueForJavaScript(ColumnName, JavaScriptParamDoc1, SearchRecord);
                                                }
                                                else
                                                    strParamValue = "";

                                                UrlParamDoc = Column.SelectSingleNode("UrlParam");

                                                if (UrlParamDoc != null)
                                                    strUrlParam = PrepareURL(UrlParamDoc, SearchRecord);
                                                else
                                                    strUrlParam = "";

                                                if (strParamValue == "")
                                                {
                                                    ListColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)Column).GetAttribute("JavaScriptName") + "('" + ((XmlElement)Column).GetAttribute("Url") + strUrlParam + ExpressionValue + "');");
                                                }
                                                else
                                                    ListColumn.SetAttribute("Url", "Javascript:" + ((XmlElement)Column).GetAttribute("JavaScriptName") + "(" + strParamValue + ",'" + ((XmlElement)Column).GetAttribute("Url") + strUrlParam + ExpressionValue + "');");

                                                break;
                                            default:
                                                UrlParamDoc = Column.SelectSingleNode("UrlParam");

                                                strUrlParam = PrepareURL(UrlParamDoc, SearchRecord);
                                                ListColumn.SetAttribute("Url", ((XmlElement)Column).GetAttribute("Url") + strUrlParam + ExpressionValue);

                                                break;
                                        }
                                        strColText = ((XmlElement)Column).GetAttribute("Url") + strUrlParam;
                                    }
                                    break;
                                }
                        }
                    }

                    //add the attribute "Selected" if the when search is performed with the selection column names(Query being returning value for the column containing selected value) 

                    if (SearchColumnName != null)
                    {
                        // SelectionValue is set from this column's selection text when the
                        // column's trimmed, upper-cased name equals the header's selection column
                        // and the text is non-empty.
                        if (SearchColumnName.Length != 0)
                        {
                            if (ColumnName.Trim().ToUpper() == SearchColumnName)
                            {
                                if (strColText != null)
                                {
                                    if (strColText.Length != 0)
                                    {
                                        attSelect = ParentDocumnet.CreateAttribute("SelectionValue");
                                        attSelect.Value = strColText;
                                        ListRow.Attributes.Append(attSelect);
                                    }
                                }
                            }
                        }
                    }


                    // Selected=True is added when this is the column given to AddSelectedValueList
                    // and its selection text equals one of the stored values exactly.
                    if (m_SelectedColumnName != null)
                    {
                        if (m_SelectedColumnName.Length != 0)
                        {
                            if (ColumnName.Trim().ToUpper() == m_SelectedColumnName)
                            {
                                if (strColText != null)
                                {
                                    if (strColText.Length != 0)
                                    {
                                        if (m_SelectedValueList.Exists(new Predicate<String>(strColText.Equals)))
                                        {
                                            attSelected = ParentDocumnet.CreateAttribute("Selected");
                                            attSelected.Value = "True";
                                            ListRow.Attributes.Append(attSelected);
                                        }
                                    }
                                }
                            }
                        }
                    }




                    // The selection text is reset so it cannot carry over into the next column.
                    strColText = null;
                    ListRow.AppendChild(ListColumn);
                }

                else//recordsColumn null
                {
                    UIType = ((XmlElement)Column).GetAttribute("UIType");

                    switch (UIType.ToUpper())
                    {
                        case "DIGITALASSET":
                            ListRow.AppendChild(ListColumn);
                            break;
                    }
                }
            }

            // Removing the consumed instance from the working copy makes the next call see the
            // next instance.
            if (bUnassignedRowDataExist)
            {
                DataValueDoc.ParentNode.RemoveChild(DataValueDoc);
                return true;
            }

            return false;
        }
        /// <summary>
        /// To prepare the value which can be displayed using displaylayout configured in search filter value
        /// </summary>
        /// <returns>string ColumnDisplayValue</returns>
        private string PrepareValueUsingDisplayLayout(XmlNode DisplayLayoutNode, XmlNode SearchRecord)
        {
            // Composes a display text from the layout's VALUE attribute, split on the token with
            // empty parts dropped. A part that matches a Field's UNIQUENAME under ADDITIONALINFO
            // is replaced by that field's value from record object OBJECTTYPENAME; multi-select
            // values are converted to ', '-separated text. Example: VALUE 'F1$AL$ - $AL$F2', with
            // both fields found as x and y, gives 'x - y'.
            XmlNode searchRecNode = null;
            XmlNode dataValNode = null;
            StringBuilder SBViewValue = new StringBuilder();
            string strObjectTypeName = null;
            XmlNode SearchResNode = null;
            string strDataValueNode = null;
            string strValue = null;


            string[] strSplit = { "$AL$" };
            string[] strSplitArray;
            string UIType = ((XmlElement)DisplayLayoutNode).GetAttribute("VALUE", "");

            strSplitArray = UIType.Split(strSplit, StringSplitOptions.RemoveEmptyEntries);


            foreach (string str in strSplitArray)
            {
                SearchResNode = null;
                searchRecNode = DisplayLayoutNode.SelectSingleNode("ADDITIONALINFO/Field [@UNIQUENAME='" + str + "']");
                if (searchRecNode != null)
                {
                    strObjectTypeName = ((XmlElement)searchRecNode).GetAttribute("OBJECTTYPENAME");
                    // The field's object is located anywhere in the record, and the child named by
                    // its FIELDNAME supplies the value.
                    IsObjectElementPresent(SearchRecord, strObjectTypeName, false, ref SearchResNode);
                    if (SearchResNode != null)
                    {
                        dataValNode = SearchResNode.SelectSingleNode(((XmlElement)searchRecNode).GetAttribute("FIELDNAME", ""));

                        if (dataValNode != null)
                        {
                            strDataValueNode = dataValNode.InnerText;
                        }
                    }

                    strValue = ((XmlElement)searchRecNode).GetAttribute("UIType");
                    if (!string.IsNullOrEmpty(strValue) && strValue.ToUpper() == "MULTISELECT")
                    {
                        string[] temp = null;
                        ConvertDelimiterSeparatorToSeparator(strDataValueNode, ", ", out strDataValueNode, out temp, false);
                        SBViewValue.Append(strDataValueNode);
                    }
                    else
                        SBViewValue.Append(strDataValueNode);
                }
                else
                {
                    // Parts with no matching Field, such as separators, are copied as they are.
                    SBViewValue.Append(str);
                }
            }
            return SBViewValue.ToString();
        }

        /// <summary>
        /// Reads the text at a dotted path below the record, searching the record depth-first for
        /// the path's first match. Returns null when the path is empty, the record is null or
        /// nothing matches.
        /// </summary>
        private string GetPrimaryKeyValue(XmlNode SearchRecord, string str_PrimaryKeyPath)
        {
            string strPrimaryKeyValue = null;
            XmlNode xmlNode_PrimaryKeyValue = null;

            try
            {
                if ((!string.IsNullOrEmpty(str_PrimaryKeyPath)) && null != SearchRecord)
                {

                    str_PrimaryKeyPath = str_PrimaryKeyPath.Replace('.', '/');

                    IsObjectElementPresent(SearchRecord, str_PrimaryKeyPath, false, ref xmlNode_PrimaryKeyValue);
                    if (xmlNode_PrimaryKeyValue != null)
                    {
                        strPrimaryKeyValue = xmlNode_PrimaryKeyValue.InnerText;
                    }

                }

                return strPrimaryKeyValue;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Maps a file extension, ignoring case, to a theme icon path; unknown or empty formats get
        /// the default thumbnail. Example: 'jpg' with tenant T and theme X gives
        /// /T/App_Themes/X/Images/PShopJPG.gif.
        /// </summary>
        private string GetDefaultThumbnailAccordingToFileFormat(string FileFormat)
        {
            string strFilePath = "";

            if (!string.IsNullOrEmpty(FileFormat))

                switch (FileFormat.ToUpper())
                {
                    case "DOC":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/WinWord.gif";
                        break;
                    case "EPS":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/PShopEPS.gif";
                        break;
                    case "XLS":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/XLS.gif";
                        break;
                    case "MPG":
                    case "AVI":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/Mplayer.gif";
                        break;
                    case "PDF":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/AcroExch.gif";
                        break;
                    case "TIFF":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/PShopTIFF.gif";
                        break;
                    case "JPEG":
                    case "JPG":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/PShopJPG.gif";
                        break;
                    case "TXT":
                    case "TEXT":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/NotePad.gif";
                        break;
                    case "PPT":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/ppt.gif";
                        break;
                    case "HTM":
                    case "HTML":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/Iexplore.gif";
                        break;
                    case "BMP":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/Pbrush.gif";
                        break;
                    case "GIF":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/PShopGIF.gif";
                        break;
                    case "PSD":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/PShopPHOTO.gif";
                        break;
                    case "PICT":
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/PShopPICT.gif";
                        break;
                    default:
                        strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/Default_AssetThumbnail.gif";
                        break;
                }
            else
                strFilePath = "/" + TenantName + "/App_Themes/" + ThemeName + "/Images/Default_AssetThumbnail.gif";
            return strFilePath;
        }

        /// <summary>
        /// Finds the node that holds a column's value in a record object. FILE and BINDER fields
        /// get a new detached node named after the column, whose text is a URL: a cached thumbnail
        /// for digital assets, otherwise the first file's download URL. For other fields it returns
        /// the parent element for USERNAME, the matching FILESYSTEM for FILEUPLOAD, or else the
        /// child named after the column. Null means no value.
        /// </summary>
        private XmlNode GetColumnNode(XmlNode SearchResultNode, string ColumnName, XmlNode Column)
        {
            XmlNode ColumnValue = null;
            XmlDocument ParentDocumnet = null;
            string strContent = null;

            string strFIELDTYPE = null;
            string strUIType = null;

            int MaxHeightAttr, MaxWidthAttr;
            string actHeightAttr, actWidthAttr;
            int ActualHeight, ActualWidth;
            string ImageSourceFile;
            Image objImage;
            int _maxHeight, _maxWidth;

            strFIELDTYPE = ((XmlElement)Column).GetAttribute("FIELDTYPE");
            strUIType = ((XmlElement)Column).GetAttribute("UIType");

            // FIELDTYPE decides first; the UI type only matters inside the FILE/BINDER case and
            // for USERNAME and FILEUPLOAD.
            switch (strFIELDTYPE.ToUpper())
            {
                case "FILE":
                case "BINDER":

                    if (strUIType.ToUpper() == "DIGITALASSET")
                    {
                        // An uncached thumbnail gives an empty string, not null, so the column is
                        // still created with empty text.
                        strContent = GetCacheThumbnailURL(SearchResultNode, DownloadPathWithoutSessionID, DownloadHttpPathWithoutSessionID);
                    }
                    else
                    {
                        // Returns null when no FILE in the record names this field, which leaves
                        // the column without a value.
                        strContent = PrepareFileCollectionXML(SearchResultNode.OuterXml, ColumnName, DownloadPath, DownloadHttpPath);
                    }

                    if (strContent != null)
                    {
                        ParentDocumnet = new XmlDocument();
                        ColumnValue = ParentDocumnet.CreateElement(ColumnName);
                        ColumnValue.InnerText = strContent;

                        // With CalculateAspectRatio YES, the configured ControlHeight and
                        // ControlWidth act as the bound. The real size comes from the record nodes
                        // named by ActualHeight and ActualWidth. If nothing yields a positive
                        // size, no scaled attributes are set.
                        if (!string.IsNullOrEmpty(((XmlElement)Column).GetAttribute("CalculateAspectRatio")) && ((XmlElement)Column).GetAttribute("CalculateAspectRatio").ToUpper() == "YES")
                        {
                            MaxHeightAttr = 0;
                            if (!string.IsNullOrEmpty(((XmlElement)Column).GetAttribute("ControlHeight")))
                                MaxHeightAttr = int.Parse(((XmlElement)Column).GetAttribute("ControlHeight"));

                            MaxWidthAttr = 0;
                            if (!string.IsNullOrEmpty(((XmlElement)Column).GetAttribute("ControlWidth")))
                                MaxWidthAttr = int.Parse(((XmlElement)Column).GetAttribute("ControlWidth"));

                            actHeightAttr = ((XmlElement)Column).GetAttribute("ActualHeight");
                            actWidthAttr = ((XmlElement)Column).GetAttribute("ActualWidth");

                            ActualHeight = 0;
                            ActualWidth = 0;

                            if (!string.IsNullOrEmpty(actHeightAttr) && (SearchResultNode.SelectSingleNode(actHeightAttr) != null) && (!string.IsNullOrEmpty(SearchResultNode.SelectSingleNode(actHeightAttr).InnerText)))
                                ActualHeight = int.Parse(SearchResultNode.SelectSingleNode(actHeightAttr).InnerText);

                            if (!string.IsNullOrEmpty(actWidthAttr) && (SearchResultNode.SelectSingleNode(actWidthAttr) != null) && (!string.IsNullOrEmpty(SearchResultNode.SelectSingleNode(actWidthAttr).InnerText)))
                                ActualWidth = int.Parse(SearchResultNode.SelectSingleNode(actWidthAttr).InnerText);

                            // When either record size is missing or not positive, the image file
                            // named after the URL's last segment is read from the session download
                            // folder instead.
                            if (ActualWidth <= 0 || ActualHeight <= 0)
                            {
                                ImageSourceFile = DownloadPath + strContent.Substring(strContent.LastIndexOf('/') + 1);
                                try
                                {
                                    objImage = Image.FromFile(ImageSourceFile);
                                    ActualHeight = objImage.Height;
                                    ActualWidth = objImage.Width;
                                }
                                catch (Exception)
                                {
                                    ActualHeight = 0;
                                    ActualWidth = 0;
                                }
                            }

                            if ((MaxHeightAttr > 0) && (MaxWidthAttr > 0) && (ActualHeight > 0) && (ActualWidth > 0))
                            {
                                _maxHeight = 0;
                                _maxWidth = 0;
                                GetAspectRatio(ActualHeight, ActualWidth, MaxHeightAttr, MaxWidthAttr, out _maxHeight, out _maxWidth);
                                if (_maxHeight > 0)
                                    ((XmlElement)ColumnValue).SetAttribute("ControlHeight", _maxHeight.ToString());
                                if (_maxWidth > 0)
                                    ((XmlElement)ColumnValue).SetAttribute("ControlWidth", _maxWidth.ToString());
                            }
                        }
                    }
                    ParentDocumnet = null;
                    break;
                default:
                    //special condition to be checked here. If it finds Element "User" it should be prepared as XML here itself


                    if (IsUITypeUserName(Column))
                    {
                        // For user names the parent is returned, so PrepareListRow can read all
                        // USER children together.
                        ColumnValue = SearchResultNode.ParentNode;
                        //signals that it has find the element "user" but this instance is not needed and the selectlist need to be bulit

                    }
                    else
                    {

                        // File-upload values are the FILESYSTEM entry whose FILE/FIELDNAME equals
                        // the column name, with the name inside single quotes in the XPath.
                        if (((XmlElement)Column).GetAttribute("UIType").ToUpper() == "FILEUPLOAD")
                        {
                            //Find the FILESYSTEM node inside FILESYSTEMCOLLECTION
                            ColumnValue = SearchResultNode.SelectSingleNode("FILESYSTEM[FILE/FIELDNAME/text()='" + ColumnName + "']");
                        }
                        else
                        {
                            ColumnValue = SearchResultNode.SelectSingleNode(ColumnName);
                        }
                    }

                    break;
            }

            return ColumnValue;
        }

        /// <summary>
        /// Builds a cached file name as OBJECTID, underscore, NAME, so 42 and a.jpg give 42_a.jpg.
        /// Returns the HTTP path for it only when that file exists in the folder, otherwise an
        /// empty string. A FILE element must contain OBJECTID and NAME.
        /// </summary>
        private string GetCacheThumbnailURL(XmlNode AssetRenditionNode, string DownloadPath, string DownloadHttpPath)
        {
            string strID = null;
            string strName = null;
            string ImageFileName = null;
            XmlNode FileNameNode = null;
            if (AssetRenditionNode != null)
            {
                FileNameNode = AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE");
                if (FileNameNode != null)
                {
                    strID = FileNameNode.SelectSingleNode("OBJECTID").InnerText;
                    strName = FileNameNode.SelectSingleNode("NAME").InnerText;
                    strName = strID + "_" + strName;

                    ImageFileName = DownloadPath + strName;
                    // Only an existing file yields a URL, so thumbnails not yet on disk show as
                    // empty columns.
                    if (File.Exists(ImageFileName))
                    {
                        return DownloadHttpPath + strName;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Scales a size so its longer side equals the larger of MaxHeight and MaxWidth, keeping
        /// proportions. Example: actual height 400 and width 200 with a 100 by 100 bound give
        /// height 100, a percentage of 25 and width 50. Both outputs stay 0 when an actual side is
        /// not positive, and callers then skip the size attributes.
        /// </summary>
        private void GetAspectRatio(int ActualHeight, int ActualWidth, int MaxHeight, int MaxWidth, out int DestHeight, out int DestWidth)
        {
            DestHeight = 0;
            DestWidth = 0;
            if (ActualHeight > 0 && ActualWidth > 0)
            {
                double dMax = 0;
                double dAspectRatio = 0;
                if (MaxHeight > MaxWidth)
                {
                    dMax = MaxHeight;
                }
                else if (MaxHeight < MaxWidth)
                {
                    dMax = MaxWidth;
                }
                else
                {
                    dMax = MaxHeight;
                }
                // A square image takes the height branch and scales its width by the same factor.
                if (ActualHeight > ActualWidth)
                {
                    dAspectRatio = ActualHeight;
                    DestHeight = Convert.ToInt32(dMax);
                }
                else if (ActualHeight < ActualWidth)
                {
                    dAspectRatio = ActualWidth;
                    DestWidth = Convert.ToInt32(dMax);
                }
                else
                {
                    dAspectRatio = ActualHeight;
                    DestHeight = Convert.ToInt32(dMax);
                }

                // AspectRatio is the scale as a percentage, so side * AspectRatio / 100 applies
                // it. Convert.ToInt32 rounds to the nearest integer, with ties going to even.
                double AspectRatio = dMax / dAspectRatio * 100;
                if (DestHeight > 0)
                {
                    DestWidth = Convert.ToInt32(ActualWidth * AspectRatio / 100);
                }
                else
                {
                    DestHeight = Convert.ToInt32(ActualHeight * AspectRatio / 100);
                }
            }
        }

        /// <summary>
        /// Replaces each token with StringToReplace and strips the first and last characters, e.g.
        /// '$AL$a$AL$b$AL$' with '|' becomes '|a|b|' and then 'a|b'. Any exception, such as one
        /// from text too short to strip, yields null.
        /// </summary>
        private string GetFormatedStringForMultiselect(string StringToFormat, string StringToReplace)
        {
            string FormattedString = null;
            try
            {
                FormattedString = StringToFormat.Replace("$AL$", StringToReplace);
                FormattedString = FormattedString.Remove(0, 1);
                FormattedString = FormattedString.Remove(FormattedString.Length - 1, 1);
                return FormattedString;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Builds the encrypted query for a link. Each Param becomes Name=Value. With isStatic
        /// exactly No, the value is the child named ColumnName of record object ObjectName, empty
        /// when it is not found or no record is given; otherwise it is the Value attribute. Pairs
        /// are joined with &amp;, followed by session, user, language, tenant, optional solution
        /// and theme, then every registered parameter. The whole text is encrypted and returned as
        /// '?Param=' plus the result.
        /// </summary>
        private string PrepareURL(XmlNode URLNode, XmlNode SearchRecord)
        {
            ALSolutionCommon s_ALSolutionCommon = null;

            XmlNode strPathConfigXmlNode = null;
            XmlNode ParamValueNode = null;

            string pathQry = "";
            string param_ColumnName = "";
            string param_Name = "";
            string param_Value = "";
            StringBuilder p_objLocalParamValue = null;

            if (URLNode != null)
            {
                foreach (XmlNode URLParamNode in URLNode.SelectNodes("Param"))
                {
                    param_ColumnName = "";
                    param_Value = "";
                    param_Name = "";

                    param_ColumnName = ((XmlElement)URLParamNode).GetAttribute("ColumnName");
                    param_Name = ((XmlElement)URLParamNode).GetAttribute("Name");

                    //First check if static or dynamic, if static take the value from the config file and not from the search rec
                    if (((XmlElement)URLParamNode).GetAttribute("isStatic") == "No")
                    {
                        if (SearchRecord != null)
                        {
                            IsObjectElementPresent(SearchRecord, ((XmlElement)URLParamNode).GetAttribute("ObjectName").ToString(), false, ref strPathConfigXmlNode);
                            if (strPathConfigXmlNode != null)
                            {
                                ParamValueNode = strPathConfigXmlNode.SelectSingleNode(param_ColumnName);

                                if (ParamValueNode != null)
                                {
                                    param_Value = ParamValueNode.InnerText;
                                }
                            }
                        }

                    }
                    else
                    {
                        // Static values are copied as written, not read from the record.
                        param_Value = ((XmlElement)URLParamNode).GetAttribute("Value");
                    }

                    //If path is empty...just assign the parameter.
                    if (null == pathQry || pathQry.Trim().Length == 0)
                    {
                        // Example: a dynamic id of 7 and a static mode of view give
                        // 'id=7&mode=view'. With no Params, the session part starts the text with
                        // '&'.
                        pathQry = param_Name + "=" + param_Value;
                    }
                    else
                    {
                        pathQry = pathQry + "&" + param_Name + "=" + param_Value;
                    }

                }
            }

            if (pathQry.Trim() != "?")
            {
                p_objLocalParamValue = new StringBuilder();
                // SolutionName is included only when non-empty.
                if (string.IsNullOrEmpty(SolutionName))
                {
                    p_objLocalParamValue.AppendFormat("&SessionID={0}&UserID={1}&Language={2}&TenantName={3}&ThemeName={4}",
                                            SessionID.ToString(), UserID.ToString(), CurrentLanguage, TenantName, ThemeName);
                }
                else
                {
                    p_objLocalParamValue.AppendFormat("&SessionID={0}&UserID={1}&Language={2}&TenantName={3}&SolutionName={4}&ThemeName={5}",
                                           SessionID.ToString(), UserID.ToString(), CurrentLanguage, TenantName, SolutionName, ThemeName);
                }

                string strParamName;
                string strParamValue;

                IDictionaryEnumerator ioIDictionaryEnumerator = null;
                // Registered parameters are appended in Hashtable enumeration order, which is not
                // defined.
                if (ParamValues != null)
                {
                    ioIDictionaryEnumerator = ParamValues.GetEnumerator();
                    if (ParamValues.Count > 0)
                    {
                        while (ioIDictionaryEnumerator.MoveNext())
                        {
                            strParamName = (string)ioIDictionaryEnumerator.Key;
                            strParamValue = (string)ioIDictionaryEnumerator.Value;
                            p_objLocalParamValue.Append("&" + strParamName + "=" + strParamValue);
                        }
                    }
                }

                pathQry = pathQry + p_objLocalParamValue.ToString();
                s_ALSolutionCommon = new ALSolutionCommon();
                // EncryptURL receives the whole query, session identity included, so the link
                // carries only the single Param argument.
                pathQry = "?Param=" + s_ALSolutionCommon.EncryptURL(pathQry);
            }

            return pathQry;
        }


        /// <summary>
        /// Builds a comma-separated JavaScript argument list. Params with DataType NUMBER are
        /// inserted as raw text; others are quoted after special-character encoding. Values come
        /// from the record when isStatic is NO in any case, and from the Value attribute otherwise.
        /// Every caller value registered for this column, matched ignoring case, is then appended.
        /// Example: id 7 as NUMBER and name a give 7,'a'. Returns null when there are neither
        /// Params nor registered values.
        /// </summary>
        private string GetParamValueForJavaScript(string ColumnName, XmlNode URLNode, XmlNode SearchRecord)
        {
            XmlNode strPathConfigXmlNode = null;
            XmlNode ParamValueNode = null;

            string param_ColumnName = "";
            string param_Value = "";
            String paramExtractedFromFacade = null;

            foreach (XmlNode URLParamNode in URLNode.SelectNodes("Param"))
            {
                param_ColumnName = "";
                param_Value = "";

                param_ColumnName = ((XmlElement)URLParamNode).GetAttribute("ColumnName");

                //First check if static or dynamic, if static take the value from the config file and not from the search rec
                if (((XmlElement)URLParamNode).GetAttribute("isStatic").ToUpper() == "NO")
                {
                    IsObjectElementPresent(SearchRecord, ((XmlElement)URLParamNode).GetAttribute("ObjectName").ToString(), false, ref strPathConfigXmlNode);
                    if (strPathConfigXmlNode != null)
                    {
                        ParamValueNode = strPathConfigXmlNode.SelectSingleNode(param_ColumnName);

                        if (ParamValueNode != null)
                        {
                            if (((XmlElement)URLParamNode).GetAttribute("DataType").ToUpper() == "NUMBER")
                            {
                                param_Value = ParamValueNode.InnerText;
                            }
                            else
                            {
                                param_Value = "'" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(ParamValueNode.InnerText) + "'"; //Apostrophe
                            }
                        }
                    }

                }
                else
                {
                    if (((XmlElement)URLParamNode).GetAttribute("DataType").ToUpper() == "NUMBER")
                    {
                        param_Value = ((XmlElement)URLParamNode).GetAttribute("Value");
                    }
                    else
                    {
                        param_Value = "'" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(((XmlElement)URLParamNode).GetAttribute("Value")) + "'"; //Apostrophe
                    }


                }

                if (null == paramExtractedFromFacade)
                {
                    paramExtractedFromFacade = param_Value;
                }
                else
                {
                    paramExtractedFromFacade = paramExtractedFromFacade + "," + param_Value;
                }

            }

            if (null != JavascriptParamValues)
            {
                for (int i = 0; i < JavascriptParamValues.Count; i++)
                {
                    if (JavascriptParamValues[i].ColumnName.ToUpper() == ColumnName.ToUpper())
                    {
                        // Registered values whose data type lies outside the range from 0 to
                        // Integer, or equals String, are quoted; the rest are inserted raw.
                        if (JavascriptParamValues[i].ParamDataType < 0 || JavascriptParamValues[i].ParamDataType > DataType.Integer)
                        {
                            if (!string.IsNullOrEmpty(paramExtractedFromFacade))
                            {
                                paramExtractedFromFacade = paramExtractedFromFacade + ",'" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(JavascriptParamValues[i].ParamValue) + "'";  //Apostrophe
                            }
                            else
                            {
                                paramExtractedFromFacade = "'" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(JavascriptParamValues[i].ParamValue) + "'"; //Apostrophe
                            }
                        }
                        else if (JavascriptParamValues[i].ParamDataType == DataType.String)
                        {
                            if (!string.IsNullOrEmpty(paramExtractedFromFacade))
                            {
                                paramExtractedFromFacade = paramExtractedFromFacade + ",'" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(JavascriptParamValues[i].ParamValue) + "'"; //Apostrophe
                            }
                            else
                            {
                                paramExtractedFromFacade = "'" + Welbeza.ALSpecialCharHandling.EncodeSpecialCharactersForJS(JavascriptParamValues[i].ParamValue) + "'"; //Apostrophe
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(paramExtractedFromFacade))
                            {
                                paramExtractedFromFacade = paramExtractedFromFacade + "," + JavascriptParamValues[i].ParamValue;
                            }
                            else
                            {
                                paramExtractedFromFacade = JavascriptParamValues[i].ParamValue;
                            }
                        }
                    }
                }
            }
            return paramExtractedFromFacade;
        }

        /// <summary>
        /// Depth-first search for the first node matching ObjectName: a direct match under
        /// SearchRecord, otherwise each child in turn, stopping at the first hit. The result is
        /// true only when SeperateRowForRelatedObject is on, the caller did not ask to show all
        /// instances in one row, and the level where the match was found holds more than one match.
        /// </summary>
        private bool IsObjectElementPresent(XmlNode SearchRecord, string ObjectName, bool ShowMultipleInstancesInOneRow, ref XmlNode SearchResultElement)
        {
            bool bShowMultipleInstancesInOneRow = false;
            // ObjectName is evaluated as an XPath relative to the current node, so a dotted path
            // must already be in slash form.
            SearchResultElement = SearchRecord.SelectSingleNode(ObjectName);

            // Each child subtree is searched fully before the next one, and the search stops as
            // soon as a match is set.
            if (SearchResultElement == null)//NOT FOUND
            {
                foreach (XmlNode ChildNode in SearchRecord.ChildNodes)
                {
                    bShowMultipleInstancesInOneRow = IsObjectElementPresent(ChildNode, ObjectName, ShowMultipleInstancesInOneRow, ref SearchResultElement);
                    if (SearchResultElement != null) //because Recursion caused the 1,2,3,1,2,3,1,2,3 undesired sequence
                        break;
                }
            }
            else if (SearchRecord.SelectNodes(ObjectName).Count > 1)
            {
                bShowMultipleInstancesInOneRow = true;
            }

            // With splitting disabled, rows are never repeated for related objects.
            if (SeperateRowForRelatedObject)
            {
                if (ShowMultipleInstancesInOneRow == true)
                {
                    return false;
                }
                else
                {
                    return bShowMultipleInstancesInOneRow;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Writes one VALUE holding an uppercase copy of each child of the date node, so Day
        /// becomes DAY, followed by HOUR, MINUTE and SECOND when the node has no Hour child. In
        /// document mode the VALUE is added to fieldValueElement; in fragment mode the same markup
        /// goes into sb_FilterList. Only INRANGE writes the Order attribute.
        /// </summary>
        private void prepareDateFilter(ref XmlDocument parentDocument, XmlNode dateNode, ref XmlElement fieldValueElement, string operatorString, int order)
        {
            XmlElement valueEle = null;
            XmlElement dateEle = null;
            XmlElement hourEle = null;
            XmlElement minEle = null;
            XmlElement secEle = null;
            string hourValue = "";
            string minuteValue = "";
            string secondValue = "";

            if (!GetNSearchInputXML)
            {
                valueEle = parentDocument.CreateElement("VALUE");
            }
            else //for Inrange date values
                if (operatorString.Equals("INRANGE"))
                {
                    sb_FilterList.AppendFormat(@"<VALUE Order=""{0}"">", order.ToString());
                }
                else
                {
                    sb_FilterList.Append(@"<VALUE>");
                }

            foreach (XmlNode eachDateVal in dateNode.ChildNodes)
            {
                if (!GetNSearchInputXML)
                {
                    dateEle = parentDocument.CreateElement(eachDateVal.Name.ToUpper());
                    dateEle.InnerText = eachDateVal.InnerText;
                    valueEle.AppendChild(dateEle);
                }
                else
                {
                    sb_FilterList.AppendFormat(@"<{0}>{1}</{0}>", eachDateVal.Name.ToUpper(), eachDateVal.InnerText);
                }
            }

            //This is to support old formats of date without time
            if (dateNode.SelectSingleNode("Hour") == null)
            {
                if (!GetNSearchInputXML)
                {
                    hourEle = parentDocument.CreateElement("HOUR");
                    minEle = parentDocument.CreateElement("MINUTE");
                    secEle = parentDocument.CreateElement("SECOND");
                }

                // Missing times are set so that comparisons cover whole days. GREATERTHAN and
                // LESSTHANEQUALTO use 23:59:59, and EQUALTO, GREATERTHANEQUALTO and LESSTHAN use
                // 0:0:0. INRANGE uses 0:0:0 for StartDate and 23:59:59 for EndDate. Other
                // operators, such as LIKE, get empty time parts.
                switch (operatorString)
                {
                    case "GREATERTHAN":
                    case "LESSTHANEQUALTO":
                        hourValue = "23";
                        minuteValue = "59";
                        secondValue = "59";
                        break;
                    case "EQUALTO":
                    case "GREATERTHANEQUALTO":
                    case "LESSTHAN":
                        hourValue = "0";
                        minuteValue = "0";
                        secondValue = "0";
                        break;
                    case "INRANGE":
                        if (!GetNSearchInputXML)
                        {
                            valueEle.SetAttribute("Order", order.ToString());
                        }
                        if (dateNode.Name.ToString().ToUpper() == "STARTDATE")
                        {
                            hourValue = "0";
                            minuteValue = "0";
                            secondValue = "0";
                        }
                        else if (dateNode.Name.ToString().ToUpper() == "ENDDATE")
                        {
                            hourValue = "23";
                            minuteValue = "59";
                            secondValue = "59";
                        }
                        break;

                }


                if (!GetNSearchInputXML)
                {
                    hourEle.InnerText = hourValue;
                    minEle.InnerText = minuteValue;
                    secEle.InnerText = secondValue;

                    valueEle.AppendChild(hourEle);
                    valueEle.AppendChild(minEle);
                    valueEle.AppendChild(secEle);
                }
                else
                {
                    sb_FilterList.AppendFormat(@"<HOUR>{0}</HOUR>", hourValue);
                    sb_FilterList.AppendFormat(@"<MINUTE>{0}</MINUTE>", minuteValue);
                    sb_FilterList.AppendFormat(@"<SECOND>{0}</SECOND>", secondValue);
                }
            }

            if (!GetNSearchInputXML)
            {
                fieldValueElement.AppendChild(valueEle);
            }
            else
            {
                sb_FilterList.Append(@"</VALUE>");
            }
        }
        /// <summary>
        /// Finds every FIELDNAME equal to FieldName in the record and handles its parent when that
        /// parent is written exactly as &lt;FILE&gt; with no attributes. Each such file becomes a
        /// FILESYSTEM entry with ObjectID, FileRequired="Yes" and a DESTINATIONPATH in the download
        /// folder. The entry goes into sbFileSystemCollection for PrepareListXml to fetch. Returns
        /// the download URL of the first such file, or null when there is none.
        /// </summary>
        private string PrepareFileCollectionXML(string FileXML, string FieldName, string DownloadPath, string DownloadHttpPath)
        {
            XPathDocument Doc1 = null;
            StringReader sReader = null;
            XPathNavigator nav;
            XPathNavigator nav1 = null;
            XPathNodeIterator it;
            string FileSystemText = null;
            string FileSystem = null;
            string DownloadHttpFilePath = null;
            String ObjectID = null;
            String fileName = null;
            String onMediaServerRef = null;

            if (FileFacadeObj == null)
            {
                FileFacadeObj = new FileFacade(SessionID, UserID, TenantName, CurrentLanguage);
            }
            if (FileTransferObj == null)
            {
                FileTransferObj = new FileTransfer(SessionID, UserID, TenantName, CurrentLanguage);
            }

            sReader = new StringReader(FileXML);
            Doc1 = new XPathDocument(sReader);

            nav = Doc1.CreateNavigator();
            it = nav.Select("//FIELDNAME[text()='" + FieldName + "']");

            if (it.Count > 0)
            {
                while (it.MoveNext())
                {
                    nav1 = it.Current;
                    nav1.MoveToParent();

                    FileSystemText = nav1.OuterXml;

                    // A FILE element that carries attributes does not start with '<FILE>' and is
                    // skipped.
                    if (FileSystemText.StartsWith("<FILE>"))
                    {
                        // Takes the text from the last <OBJECTID> tag, with the first tag's
                        // content length, then removes the tag; <OBJECTID>9</OBJECTID> gives 9.
                        ObjectID = FileSystemText.Substring(FileSystemText.LastIndexOf("<OBJECTID>"), FileSystemText.IndexOf("</OBJECTID>") - FileSystemText.IndexOf("<OBJECTID>"));
                        ObjectID = ObjectID.Replace("<OBJECTID>", "");


                        FileSystemText = FileSystemText.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");
                        string strFileID = Welbeza.ALCommon.GetInnerValue(ref FileSystemText, "<FILEID>", "</FILEID>");
                        string strFileName = Welbeza.ALCommon.GetInnerValue(ref FileSystemText, "<DISPLAYNAME>", "</DISPLAYNAME>");
                        if (string.IsNullOrEmpty(strFileName))
                        {
                            //If no display name then override with the storage name (*3KNSM5)
                            if (nav1.SelectSingleNode("NAME") != null)
                            {
                                strFileName = nav1.SelectSingleNode("NAME").InnerXml;
                            }
                        }
                        // The downloaded file is named by FILEID plus the extension of
                        // DISPLAYNAME, or of NAME when the display name is empty; FILEID 15 and
                        // report.pdf give 15.pdf.
                        fileName = strFileID;

                        //Display name extension is added at the end
                        if (strFileName.LastIndexOf('.') > -1)
                        {
                            fileName += strFileName.Substring(strFileName.LastIndexOf('.'));
                        }
                        // DESTINATIONPATH is inserted just before the closing </FILE> and joined
                        // to the folder with a backslash.
                        string sFilePath = "<DESTINATIONPATH>" + DownloadPath + @"\" + fileName + "</DESTINATIONPATH>";

                        FileSystemText = FileSystemText.Insert(FileSystemText.IndexOf("</FILE>"), sFilePath);

                        FileSystemText = "<FILESYSTEM ObjectID=\"" + ObjectID + "\">" + FileSystemText + "</FILESYSTEM>";

                        // The shared FileTransfer takes this folder and the ONMEDIASERVER flag,
                        // TRUE in any case. With several files, the last file's flag remains.
                        FileTransferObj.GetFilePath = DownloadPath;


                        onMediaServerRef = Welbeza.ALCommon.GetInnerValue(ref FileSystemText, "<ONMEDIASERVER>", "</ONMEDIASERVER>");
                        if (string.Compare(onMediaServerRef, "TRUE", true) == 0)
                        {
                            FileTransferObj.UseMediaServer = true;
                        }
                        else
                            FileTransferObj.UseMediaServer = false;

                        if (!string.IsNullOrEmpty(FileSystemText))
                        {
                            sbFileSystemCollection.Append(FileSystemText);
                        }
                        //Decoding special characters of the file name
                        strFileName = Welbeza.ALSpecialCharHandling.DecodeSpecialCharacters(fileName);

                        // Only the first file sets the returned URL: its name is decoded, then
                        // URL-encoded, and '+' is turned back into spaces.
                        if (FileSystem == null && DownloadHttpFilePath == null)
                        {
                            DownloadHttpFilePath = DownloadHttpPath + System.Web.HttpUtility.UrlEncode(strFileName).Replace("+", " ");
                        }
                    }
                }
            }
            return DownloadHttpFilePath;
        }

        /// <summary>
        /// Expects a two-digit month from 01 to 12 and returns its English name. Any other text
        /// gives an empty string, so callers pad single digits first.
        /// </summary>
        private string GetMonthName(string sMonthNum)
        {
            string sMonthName = "";

            switch (sMonthNum)
            {
                case "01":
                    {
                        sMonthName = "January";
                        break;
                    }
                case "02":
                    {
                        sMonthName = "February";
                        break;
                    }
                case "03":
                    {
                        sMonthName = "March";
                        break;
                    }
                case "04":
                    {
                        sMonthName = "April";
                        break;
                    }
                case "05":
                    {
                        sMonthName = "May";
                        break;
                    }
                case "06":
                    {
                        sMonthName = "June";
                        break;
                    }
                case "07":
                    {
                        sMonthName = "July";
                        break;
                    }
                case "08":
                    {
                        sMonthName = "August";
                        break;
                    }
                case "09":
                    {
                        sMonthName = "September";
                        break;
                    }
                case "10":
                    {
                        sMonthName = "October";
                        break;
                    }
                case "11":
                    {
                        sMonthName = "November";
                        break;
                    }
                case "12":
                    {
                        sMonthName = "December";
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return sMonthName;
        }

        /// <summary>
        /// Reformats a date only when the formatter's ColumnDateFieldFormat is DD MMMM YYYY or DD
        /// MMM YYYY, in any case, using CustomCulture; otherwise returns the input. It needs
        /// objFormat, which a list build sets when a format path exists.
        /// </summary>
        private string CheckForFormatting(string DateValue)
        {
            if (objFormat.ColumnDateFieldFormat.ToUpper() == "DD MMMM YYYY" || objFormat.ColumnDateFieldFormat.ToUpper() == "DD MMM YYYY")
            {
                FormattedDate = objFormat.FormatDateField(DateValue, CustomCulture);
                return FormattedDate;
            }
            else return DateValue;
        }

        /// <summary>
        /// Formats a user from the node's outer XML with ALCommon.FormatUserName, passing the
        /// column's UserNameFormat only when one is configured.
        /// </summary>
        private string GetFormattedUserName(XmlNode UserNode, string str_UserNameFormat)
        {
            if (string.IsNullOrEmpty(str_UserNameFormat))
            {
                return ALCommon.FormatUserName(UserNode.OuterXml, TenantName, CurrentLanguage);
            }
            else
            {
                return ALCommon.FormatUserName(UserNode.OuterXml, TenantName, CurrentLanguage, str_UserNameFormat);
            }
        }

        /// <summary>
        /// True only for UIType USERNAME in any case. GetColumnNode therefore returns the parent
        /// node for plain user-name columns, but not for the URL or suggestion-box variants.
        /// </summary>
        private bool IsUITypeUserName(XmlNode xmlNode_Column)
        {
            string UIType = null;

            if (xmlNode_Column != null)
            {
                UIType = ((XmlElement)xmlNode_Column).GetAttribute("UIType");

                if (!string.IsNullOrEmpty(UIType) && UIType.ToUpper() == "USERNAME")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For each header column with a non-empty NAMEDHIERARCHYID, loads the TMSFacade assembly,
        /// creates its NHFacade through reflection with this session's identity and calls
        /// GetNamedHierarchyValues. Each returned NAMEDHIERARCHYVALUE with a non-empty
        /// DISPLAYTEXTID adds 'ColumnName_NAME' to dicStatusKey. Returns true when any value of any
        /// column had such an ID.
        /// </summary>
        private bool GetNameHierarchyStatusKey(XmlNode ParamHeaderNode)
        {

            string strNamedHeirarchyID;
            string strOutput = "";
            string strColumnName;
            bool blnVal = false;
            strNamedHeirarchyID = "";

            foreach (XmlNode Column in ParamHeaderNode.SelectNodes("Column"))
            {
                strColumnName = ((XmlElement)Column).GetAttribute("Name");
                if (Column.Attributes["NAMEDHIERARCHYID"] != null)
                {
                    strNamedHeirarchyID = Column.Attributes["NAMEDHIERARCHYID"].Value;
                    if (!string.IsNullOrEmpty(strNamedHeirarchyID))
                    {
                        // The assembly and type are resolved by name at run time for every such
                        // column.
                        Assembly MyDLL = Assembly.Load("TMSFacade");

                        object[] obj = new object[] { SessionID, UserID, TenantName, CurrentLanguage };
                        Type MyClass = MyDLL.GetType("Welbeza.Solutions.Facade.TMSFacade.NHFacade");
                        object newobj = System.Activator.CreateInstance(MyClass, obj);

                        MethodInfo metInfo2 = MyClass.GetMethod("GetNamedHierarchyValues", (BindingFlags.Public | BindingFlags.Instance), null, new Type[] { typeof(string), typeof(bool), typeof(string).MakeByRefType() }, null);
                        // The third argument is passed by reference; after Invoke, the array slot
                        // holds the XML the method wrote back.
                        object[] parameters1 = new object[] { strNamedHeirarchyID, true, strOutput };
                        metInfo2.Invoke(newobj, parameters1);
                        strOutput = parameters1[2].ToString();
                        if (!string.IsNullOrEmpty(strOutput))
                        {
                            XPathDocument oDoc = new XPathDocument(new StringReader(strOutput));
                            XPathNavigator Nav = oDoc.CreateNavigator();
                            XPathNodeIterator NodeIt;

                            NodeIt = Nav.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");

                            // When the collection path matches nothing, the ROOT element itself is
                            // read as a single value.
                            if (NodeIt == null || NodeIt.Count == 0)
                            {
                                NodeIt = Nav.Select("ROOT");
                            }
                            while (NodeIt.MoveNext())
                            {
                                if (!string.IsNullOrEmpty(NodeIt.Current.SelectSingleNode("DISPLAYTEXTID").Value))
                                {
                                    // An existing key keeps its first ID, so duplicates across
                                    // columns or builds do not throw. Example: column Status with
                                    // NAME Open and DISPLAYTEXTID ID1 adds key Status_Open with
                                    // value ID1.
                                    if (!dicStatusKey.ContainsKey(strColumnName + "_" + NodeIt.Current.SelectSingleNode("NAME").Value))
                                    {
                                        dicStatusKey.Add(strColumnName + "_" + NodeIt.Current.SelectSingleNode("NAME").Value, NodeIt.Current.SelectSingleNode("DISPLAYTEXTID").Value);
                                    }
                                    blnVal = true;
                                }
                            }
                        }
                    }
                }


            }


            return blnVal;
        }
    }
}
