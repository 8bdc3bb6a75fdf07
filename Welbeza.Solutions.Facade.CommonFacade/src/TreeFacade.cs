/*
 * Turns XML configuration into TreeNodes XML for a tree control. GetTree loads a named
 * Configuration entry and substitutes the filters collected by AddFilter. By MethodType it then
 * either fetches a named hierarchy from the utility service and follows its PARENTID links, or
 * builds a search request, runs it on the search service and maps each result record through the
 * configured DisplayNodes. Both paths apply GroupingNodes entries through GroupTreeXML and keep
 * their raw inputs for SearchOutputResultXML and ConfigurationXML. Separate public methods build
 * search input and tree input from an entity facet configuration, or tree input straight from a
 * hierarchy id through the ALTMSWS service. Filters and the selection mode stay on the instance
 * and carry into later calls.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Text;
using System.Data;
using System.Globalization;
using System.Resources;
using System.Xml.Xsl;
using System.Xml.XPath;


using Welbeza;
using Welbeza.CustomControls.HelperClasses;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Builds tree XML from named hierarchies or search results
    /// </summary>
    public class TreeFacade : BaseFacade
    {
        /// <summary>
        /// Holds the filters collected by AddFilter, keyed by trimmed, upper-cased name. No code in
        /// this class removes entries, so every later GetTree call on the same instance substitutes
        /// all the filters added so far.
        /// </summary>
        private Hashtable FilterValues;
        /// <summary>
        /// Backs SearchOutputResultXML. The search path stores the raw service output here, and the
        /// named-hierarchy path stores the sorted hierarchy XML. It stays null until a build
        /// succeeds, and it keeps the earlier value when a later build throws before reaching its
        /// assignment.
        /// </summary>
        private string m_SearchOutputResultXML;
        /// <summary>
        /// Backs ConfigurationXML. GetTree passes the builders the configuration after filter
        /// substitution, so this holds the substituted text rather than the text read from the
        /// file.
        /// </summary>
        private string m_ConfigurationXML;
        /// <summary>
        /// Receives the culture name through the out parameter in the constructor and is read only
        /// to create CustomCulture.
        /// </summary>
        private string CultureInformation;
        /// <summary>
        /// Passed as the culture argument to every Formats call in both overloads of
        /// formatDataColumnValueUsingDataType.
        /// </summary>
        private CultureInfo CustomCulture;

        #region Public properties
        /// <summary>
        /// Read-only view of the stored output. It is null before any successful GetTree, and the
        /// GenerateTreeInputXml and hierarchy-id methods never change it.
        /// </summary>
        public string SearchOutputResultXML
        {
            get
            {
                return m_SearchOutputResultXML;
            }
        }

        /// <summary>
        /// Read-only view of the configuration used by the last successful tree build, with filter
        /// values already applied.
        /// </summary>
        public string ConfigurationXML
        {
            get
            {
                return m_ConfigurationXML;
            }
        }

        #endregion Public properties

        /// <summary>
        /// This defaults to true, so obsolete hierarchy values are included unless a caller turns
        /// them off.
        /// </summary>
        private bool m_GetObsoleteValues = true;

        /// <summary>
        /// Read by the named-hierarchy path of GetTree and by both
        /// GetTreeInputXMLByNamedHierarchyID methods, which pass it to their service calls. Set it
        /// before calling them, because the value stays in force for every later call on the
        /// instance.
        /// </summary>
        public bool GetObsoleteValues
        {
            get
            {
                return m_GetObsoleteValues;
            }
            set
            {
                m_GetObsoleteValues = value;
            }
        }

        /// <summary>
        /// The selection mode that PrepareTreeNode writes onto every node it makes.
        /// GenerateTreeInputXml overwrites it with any non-empty mode it is given, and nothing
        /// resets it, so a later call without a mode reuses the last one.
        /// </summary>
        private string str_SelectionMode = "MultiSelect";

        #region Constructor
        /// <summary>
        /// Constructor which takes the session id and user id
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID"></param>
        public TreeFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage) : base(SessionID, UserID, TenantName, CurrentLanguage)
        {

            // Created first so that AddFilter can be called right after construction, before any
            // tree is built.
            FilterValues = new Hashtable();
            // The culture name comes back through the out parameter. If it is not a name
            // CultureInfo recognises, the CultureInfo constructor throws and no instance is
            // created.
            ALCommon.GetFormatDetails(TenantName, out CultureInformation);
            // The culture name comes from the tenant's format details and is used for all date,
            // number and currency formatting.
            CustomCulture = new CultureInfo(CultureInformation);
        }
        #endregion Constructor

        /// <summary>
        /// Add Filter to Search Condition
        /// </summary>
        /// <param name="FilterName"></param>
        /// <param name="FilterValue"></param>
        /// <returns></returns>
        public string AddFilter(string FilterName, string FilterValue)
        {
            // Stays null on success and when the name or value is blank. Only a failed
            // Hashtable.Add sets it.
            string strErrorMessage = null;
            try
            {
                // Blank names or values are ignored silently, and null is still returned.
                if (FilterName != null && FilterName.Trim() != "")
                {
                    if (FilterValue != null && FilterValue.Trim() != "")
                    {
                        // Keys are trimmed and upper-cased, so names differing only in case or
                        // spacing collide. Adding the same name twice makes Hashtable throw, and
                        // the message is returned as the error.
                        FilterValues.Add(FilterName.Trim().ToUpper(), FilterValue.Trim());
                    }
                }
            }
            catch (Exception exp)
            {
                strErrorMessage = exp.Message.ToString();
            }

            return strErrorMessage;

        }

        /// <summary>
        /// Builds the tree XML for the configured tree
        /// </summary>
        /// <param Name="SolutionName"></param>
        /// <param Name="WidgetName"></param>
        /// <param Name="ConfigTreeName"></param>
        /// <param Name="OutputTreeXML"></param>
        /// <returns>Error message, or null on success</returns>
        public string GetTree(string SolutionName, string WidgetName, string ConfigTreeName, out string OutputTreeXML)
        {
            XmlDocument inputXML = null;
            XmlNode node_Configuration = null;
            string str_treeInputXML = null;
            string str_MethodType = null;
            string strErrorMessage = null;

            // Set before the try, so the out parameter has a value on every exit, the error paths
            // included.
            OutputTreeXML = null;

            try
            {

                // The configuration lookup runs inside the try, so a missing configuration file or
                // malformed XML in it also reaches the caller as the returned message rather than
                // as an exception.
                str_treeInputXML = GetConfigurationXML(SolutionName, WidgetName, ConfigTreeName);

                if (str_treeInputXML != null && str_treeInputXML.Length > 0)
                {
                    // FilterValues is created in the constructor and never reassigned. The count
                    // check skips the extra parse and rewrite when no filters were added.
                    if (FilterValues != null && FilterValues.Count > 0)
                    {
                        // Filters are substituted into the configuration text before it is parsed,
                        // so placeholders may sit in any attribute or element.
                        ReplaceFilterValues(ref str_treeInputXML);
                    }

                    // The substituted text must still be well-formed. A "$" filter value that
                    // carries an unescaped ampersand or angle bracket makes LoadXml throw, and its
                    // message is returned.
                    inputXML = new XmlDocument();
                    //Create InputXML
                    inputXML.LoadXml(str_treeInputXML);

                    // GetConfigurationXML returns a Configuration element's own OuterXml, so this
                    // finds the document root of the reparsed text.
                    node_Configuration = inputXML.SelectSingleNode("Configuration");
                    if (node_Configuration != null)
                    {
                        // GetAttribute returns an empty string when MethodType is absent, so a
                        // missing method type takes the search path.
                        str_MethodType = ((XmlElement)node_Configuration).GetAttribute("MethodType").Trim().ToUpper();
                        if(str_MethodType != null && str_MethodType.Trim().Length > 0)
                        {
                            // The comparison is case-insensitive, so "NamedHierarchy" and
                            // "NAMEDHIERARCHY" both take the hierarchy path. Every other non-empty
                            // value, whatever it says, builds the tree by search.
                            switch (str_MethodType.Trim().ToUpper())
                            {
                                case "NAMEDHIERARCHY":
                                    // Both builders take the substituted configuration text and
                                    // parse it again themselves. The inputXML parsed here is used
                                    // only to read MethodType.
                                    GenerateTreeByNamedHierarchy(ConfigTreeName, str_treeInputXML, out OutputTreeXML);
                                    break;
                                default:
                                    GenerateTreeBySearch(str_treeInputXML, out OutputTreeXML);
                                    break;
                            }
                        }
                        else
                        {
                            GenerateTreeBySearch(str_treeInputXML, out OutputTreeXML);
                        }
                    }

                }
                else
                {
                    // An empty result means either no configuration file entry with that Name or
                    // an empty one. The caller gets this generic text and a null tree.
                    strErrorMessage = "Error";
                }

            }
            catch (Exception exp)
            {
                // Exceptions from every path, including the throw at the end of
                // GenerateTreeByNamedHierarchy, reach the caller only as their message.
                strErrorMessage = exp.Message.ToString();
            }

            // Null means success. OutputTreeXML can still be null on success, when the search path
            // produced an empty search input.
            return strErrorMessage;
        }

        /// <summary>
        /// Merges every TreeNode that matches the level path and has the given NodeData into one
        /// new node built from the first match. Both GetTree builders call it once per
        /// GroupingNodes/GroupNode entry and pass the tree text by reference. On error the message
        /// is returned, and the XML is left as it was because it is reassigned only at the very
        /// end.
        /// </summary>
        public string GroupTreeXML(int AtLevel, string NodeData, ref string InputTreeXML)
        {
            XmlDocument inputXML = null;

            XmlNodeList TreeNodeList = null;
            XmlElement NewTreeNode = null;

            StringBuilder sTreePath = null;
            StringBuilder sMatchCriteria = null;
            StringBuilder sAppendElementPath = null;

            string strErrorMessage = null;

            try
            {
                sTreePath = new StringBuilder();
                sMatchCriteria = new StringBuilder();

                // The path starts with a single slash, and the loop adds "/TreeNode" once per
                // level. AtLevel 1 gives "//TreeNode" and AtLevel 2 gives "//TreeNode/TreeNode".
                // AtLevel must be 1 or more, because "/" alone followed by a predicate is not a
                // valid expression. NodeData is placed between single quotes, so it must not
                // contain an apostrophe.
                sTreePath.AppendFormat("/");
                for (int index = 0; index < AtLevel; index++)
                {
                    sTreePath.AppendFormat("/TreeNode");
                }
                // AtLevel counts TreeNode steps below the document node. For example AtLevel 2
                // matches //TreeNode/TreeNode[@NodeData='x'], a node at the second level.
                sMatchCriteria.AppendFormat("{0}[@NodeData='{1}']", sTreePath.ToString(),NodeData);

                inputXML = new XmlDocument();
                // With no resolver, external references in the tree XML, such as a DTD, are not
                // fetched while it loads.
                inputXML.XmlResolver = null;
                inputXML.LoadXml(InputTreeXML);
                // Although the call is made on the document element, a path that begins with a
                // slash is evaluated from the document root, so the match covers the whole tree.
                TreeNodeList = inputXML.DocumentElement.SelectNodes(sMatchCriteria.ToString());

                // With no match the input XML is left untouched and null is returned.
                if (TreeNodeList.Count > 0)
                {
                    // The parent path gets one "/TreeNode" fewer than the match path. For AtLevel
                    // 2 it is "//TreeNode", which selects the first TreeNode in document order:
                    // the root node directly under TreeNodes in the trees this class builds.
                    sAppendElementPath = new StringBuilder();

                    sAppendElementPath.Append("/");
                    // The new group node goes under the first node at depth AtLevel-1. The loop
                    // starts at 1 so that depth is one less than the match depth.
                    for (int index = 1; index < AtLevel; index++)
                    {
                        sAppendElementPath.AppendFormat("/TreeNode");
                    }

                    // The group node starts empty and gets its children only through the InnerXml
                    // concatenation in the loop below. It is appended to the parent before the
                    // matches are removed, so it ends up as that parent's last child rather than
                    // in the first match's position.
                    NewTreeNode = inputXML.CreateElement("TreeNode");

                    //take the attribute from the first node & add it to the new node created
                    foreach (XmlNode attribute in TreeNodeList[0].Attributes)
                    {
                        // The group node takes all attributes of the first match only, including
                        // its NodeData and any IDs.
                        NewTreeNode.SetAttribute(attribute.Name, attribute.InnerText);
                    }

                    // Add new element 
                    inputXML.DocumentElement.SelectSingleNode(sAppendElementPath.ToString()).AppendChild(NewTreeNode);

                    //Move All inner nodes to the newly created node 
                    foreach (XmlNode RemovableElement in TreeNodeList)
                    {
                        // The children of every match are merged as text into the group node
                        // before each match is removed. Matches with the same NodeData at this
                        // level thus become one node.
                        NewTreeNode.InnerXml = NewTreeNode.InnerXml + RemovableElement.InnerXml;

                        // Removal goes through the first parent at the level above. Matches under
                        // a different parent at that level are not children of that node.
                        inputXML.DocumentElement.SelectSingleNode(sAppendElementPath.ToString()).RemoveChild(RemovableElement); 
                    }

                    // The caller's XML is rewritten only when a group was formed. Grouping entries
                    // are applied in configuration order, each on the output of the last.
                    InputTreeXML = inputXML.OuterXml;
                }
            }
            catch (Exception exp)
            {
                strErrorMessage = exp.Message.ToString();
            }

            return strErrorMessage;
        }

        /// <summary>
        /// Builds the XML text for all value rows whose PARENTID equals NamedHierarchyID, with each
        /// row's descendants nested inside it. Both GetTreeInputXMLByNamedHierarchyID methods call
        /// it with the ROOT navigator, and it calls itself with that same navigator for deeper
        /// levels, so each level rescans the whole value collection.
        /// </summary>
        private string CreateTreeNode(XPathNavigator xpRoot, string NamedHierarchyID)
        {
            XPathNodeIterator xpNodeIterator = null;
            XPathNavigator xpNavigator = null;
            XPathNavigator xpTempNavigator = null;
            XPathNavigator xpTempNavigator1 = null;
            StringBuilder sNodeData = null;
            string str_DisplayTextID = null;
            int noofchildren = 0;

            try
            {
                sNodeData = new StringBuilder();
                // Only children of the given parent are taken. The recursion below builds
                // descendants to any depth, each subtree fetched by its own id.
                xpNodeIterator = xpRoot.Select("NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE[PARENTID/text() ='" + NamedHierarchyID + "']");
                while (xpNodeIterator.MoveNext())
                {
                    // NAME, NAMEDHIERARCHYID and NOOFCHILDREN may be missing on a row. A row
                    // without DISPLAYTEXTID, however, makes the next line throw.
                    xpTempNavigator = xpNodeIterator.Current.SelectSingleNode("NAME");
                    str_DisplayTextID = xpNodeIterator.Current.SelectSingleNode("DISPLAYTEXTID").InnerXml;

                    xpNavigator = xpNodeIterator.Current.SelectSingleNode("NAMEDHIERARCHYID");
                    xpTempNavigator1 = xpNodeIterator.Current.SelectSingleNode("NOOFCHILDREN");

                    // A row with a missing or empty name or id produces no node. Its descendants
                    // are not reached either, because the recursion starts only from inside this
                    // branch.
                    if (xpTempNavigator != null && xpNavigator != null && xpTempNavigator.InnerXml != "" && xpNavigator.InnerXml != "")
                    {
                        sNodeData.Append("<TreeNode ");
                        sNodeData.Append("NodeData=\"");
                        // The id is written as it stands. For example, id 42 with the name A"B
                        // gives <TreeNode NodeData="42" Text="A&quot;B" >.
                        sNodeData.Append(xpNavigator.InnerXml);
                        sNodeData.Append("\" Text=\"");
                        // Only double quotes in the name are escaped. NodeData and DisplayTextID
                        // are written into the attribute as they are.
                        sNodeData.Append(xpTempNavigator.InnerXml.Replace("\"", "&quot;"));

                        if (!string.IsNullOrEmpty(str_DisplayTextID))
                        {
                            // The attribute started here is closed by the quote appended right
                            // after, whether or not this branch ran.
                            sNodeData.Append("\" DisplayTextID=\"" + str_DisplayTextID);
                        }
                        sNodeData.Append("\" >");

                        try
                        {
                            // A missing or non-numeric NOOFCHILDREN counts as zero, so that node
                            // is emitted as a leaf.
                            noofchildren = Convert.ToInt32(xpTempNavigator1.InnerXml);
                        }
                        catch (Exception )
                        {
                            noofchildren = 0;
                        }
                        if (noofchildren > 0)
                        {
                            // Children are nested before the closing tag is appended, so the text
                            // stays balanced at every depth.
                            sNodeData.Append(CreateTreeNode(xpRoot, xpNavigator.InnerXml));
                            noofchildren--;
                        }

                        sNodeData.Append("</TreeNode>");
                    }
                }

                return sNodeData.ToString();
            }
            catch (Exception)
            {
                // Any failure inside the subtree yields an empty string, and the partly built
                // fragment is discarded.
                return "";
            }
        }

        #region GenerateTreeByNamedHierarchy
        /// <summary>
        /// GenerateTreeByNamedHierarchy
        /// </summary>
        /// <param name="ConfigXML"></param>
        /// <param name="TreeConfigXML"></param>
        private void GenerateTreeByNamedHierarchy(string ConfigTreeName, string ConfigXML, out string OutputTreeXML)
        {

            // Fetches the hierarchy named by the Tree element from the utility service and sorts
            // it with the tenant's stylesheet. It then builds a TreeNodes document whose root
            // comes from ParentNode and whose children follow the PARENTID links. Every failure is
            // thrown, and GetTree turns it into its returned message.
            Welbeza.WebServices.ALUtilityWS.ALServiceHeader refALServiceHeader;
            Welbeza.WebServices.ALUtilityWS.Utility objNamedHierarchy;
            XmlDocument NamedHierarchyDoc;
            XmlDocument refTreeConfigDoc;
            XmlDocument refSourceXmlDoc;
            XmlNodeList hms;
            XmlNodeList GroupNodeList;
            XmlNode DisplayLayoutNode;
            XmlNode NamedHierarchyIDNode;
            XmlElement el1;
            XmlElement el;
            string namedhierarchy = null;
            string strNamedHierarchyError = null;
            string tree = null;
            bool NodeDataTextDataSame = false;
            string SelectionModeType = null;
            XmlNode xmlChildNode;
            XmlNode xmlFirstChild;
            string strUrlRequired;
            OutputTreeXML = null;

            objNamedHierarchy = new Welbeza.WebServices.ALUtilityWS.Utility();
            // The service URL comes from ALCommon.GetWebServiceURL by service name, not from the
            // tree configuration.
            objNamedHierarchy.Url = ALCommon.GetWebServiceURL("ALUtilityWS");

            refALServiceHeader = new Welbeza.WebServices.ALUtilityWS.ALServiceHeader();
            // Session and user ids are parsed as unsigned 64-bit numbers. A non-numeric or
            // negative value throws before any service call.
            refALServiceHeader.SessionID = Convert.ToUInt64(SessionID);
            refALServiceHeader.UserID = Convert.ToUInt64(UserID);
            refALServiceHeader.TenantName = TenantName;
            refALServiceHeader.Language = CurrentLanguage;

            objNamedHierarchy.ALServiceHeaderValue = refALServiceHeader;

            refSourceXmlDoc = new XmlDocument();
            refSourceXmlDoc.LoadXml(ConfigXML);

            // DisplayLayout and its Tree must exist, and Tree needs a Name attribute. Otherwise
            // the dereferences below throw a NullReferenceException.
            DisplayLayoutNode = refSourceXmlDoc.SelectSingleNode("Configuration/DisplayLayout");
            NamedHierarchyIDNode = refSourceXmlDoc.SelectSingleNode("Configuration/DisplayLayout/Tree/NodeURL");

            // ParentNode is required as well, since its UrlRequired, Text and Selectionmode are
            // read without checks.
            XmlElement p_oXmlElement = (XmlElement)refSourceXmlDoc.SelectSingleNode("Configuration/DisplayLayout/Tree/ParentNode");

            // The trimmed Name is the hierarchy name passed to the service.
            tree = DisplayLayoutNode.SelectSingleNode("Tree").Attributes["Name"].Value.ToString().Trim();

            // With the default true the plain call is used. The Ex variant is called only when
            // obsolete values are turned off, and it passes false.
            if (GetObsoleteValues)
            {
                namedhierarchy = objNamedHierarchy.GetNamedHierarchyByName(tree, ref strNamedHierarchyError);
            }
            else
            {
                namedhierarchy = objNamedHierarchy.GetNamedHierarchyByNameEx(tree, GetObsoleteValues, ref strNamedHierarchyError);
            }

            // The hierarchy XML comes back through the ref parameter. An empty return value
            // together with a non-null ref value is the success path. Any other outcome falls
            // through to the exception at the end of the method.
            if (namedhierarchy == null || namedhierarchy.Trim().Length == 0)
            {
                if (strNamedHierarchyError != null)
                {
                    StringBuilder sXslPerlPath = new StringBuilder();
                    StringReader srt = new StringReader(strNamedHierarchyError);

                    // The installation directory and the tenant name are joined with no separator,
                    // so the directory text must end with a path separator. The stylesheet path
                    // then reads <directory><tenant>\XSLT\SortNamedHierarchy.xslt.
                    sXslPerlPath.AppendFormat("{0}{1}\\XSLT\\SortNamedHierarchy.xslt", ALSolutionCommon.GetInstallationDir(), TenantName);

                    XslCompiledTransform objp_oXslCompiledTransform = ALCommon.GetXslCompiledTransformObject(sXslPerlPath.ToString());

                    XPathDocument doc = new XPathDocument(srt);

                    XPathNavigator nav = doc.CreateNavigator();

                    // Transform the file.
                    System.IO.Stream s = new MemoryStream();
                    // No argument list is passed, so the stylesheet runs without parameters, and
                    // its output lands in the memory stream.
                    objp_oXslCompiledTransform.Transform(nav, null, s);

                    // rewind the memory stream before reading the transformed XML
                    s.Position = 0;
                    StreamReader rdrHandle = new StreamReader(s);
                    string strNS = rdrHandle.ReadToEnd();
                    // From here on the variable holds the sorted hierarchy XML, not an error text.
                    // It is later stored as SearchOutputResultXML.
                    strNamedHierarchyError = strNS;
                    refTreeConfigDoc = new XmlDocument();
                    NamedHierarchyDoc = new XmlDocument();
                    NamedHierarchyDoc.XmlResolver = null;

                    // Selectionmode is required on the first configured TreeNode and
                    // IsNodeDataTextDataSame is optional. The first is passed on, but each child
                    // only checks whether it equals MULTISELECT.
                    SelectionModeType = DisplayLayoutNode.SelectSingleNode("Tree/DisplayNodes/TreeNode").Attributes["Selectionmode"].Value;

                    if (DisplayLayoutNode.SelectSingleNode("Tree/DisplayNodes/TreeNode").Attributes["IsNodeDataTextDataSame"] != null)
                    {
                        // Convert.ToBoolean accepts only "true" or "false", in any case. Any other
                        // text throws a FormatException and fails the build.
                        NodeDataTextDataSame = Convert.ToBoolean(DisplayLayoutNode.SelectSingleNode("Tree/DisplayNodes/TreeNode").Attributes["IsNodeDataTextDataSame"].Value.Trim());
                    }

                    // The sorted text is parsed again as the document the nodes are read from.
                    // ROOT and ROOT/NAMEDHIERARCHYID must exist, or the lines that use them throw.
                    NamedHierarchyDoc.LoadXml(strNamedHierarchyError);
                    xmlFirstChild = NamedHierarchyDoc.SelectSingleNode("ROOT");
                    xmlChildNode = NamedHierarchyDoc.SelectSingleNode("ROOT/NAMEDHIERARCHYID");

                    el1 = refTreeConfigDoc.CreateElement("TreeNodes");
                    el = refTreeConfigDoc.CreateElement("TreeNode");
                    // The root node's Text comes from ParentNode, not from the hierarchy's own
                    // NAME.
                    el.SetAttribute("Text", DisplayLayoutNode.SelectSingleNode("Tree/ParentNode").Attributes["Text"].Value);
                    // The root node's NodeData is the named hierarchy id from ROOT, not a value of
                    // the configuration.
                    el.SetAttribute("NodeData", xmlChildNode.InnerText);
                    // Child nodes have their mode reduced to MultiSelect or SingleSelect, but the
                    // root copies ParentNode's Selectionmode exactly.
                    el.SetAttribute("Selectionmode", DisplayLayoutNode.SelectSingleNode("Tree/ParentNode").Attributes["Selectionmode"].Value);
                    el.SetAttribute("Selected", "False");

                    // GetAttribute returns an empty string when UrlRequired is absent, so the root
                    // gets a link only for YES in any case.
                    strUrlRequired = p_oXmlElement.GetAttribute("UrlRequired");
                    if (strUrlRequired.ToUpper() == "YES")
                    {
                        // The root link is built against the ROOT element, so non-static
                        // parameters read their ColumnName relative to ROOT.
                        setURL((XmlElement)NamedHierarchyIDNode, xmlFirstChild, xmlChildNode.InnerText, ref el);
                    }

                    // Top-level values are those whose PARENTID equals the hierarchy id itself.
                    hms = NamedHierarchyDoc.SelectNodes("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE[PARENTID=" + xmlChildNode.InnerText + "]");

                    // Child nodes get a NavigateUrl whenever a NodeURL element exists, without the
                    // UrlRequired check made for the root.
                    generateTreeFromNamedHierarchyXML((XmlElement)NamedHierarchyIDNode, xmlChildNode.InnerText, NodeDataTextDataSame, SelectionModeType, hms, el, NamedHierarchyDoc, ref refTreeConfigDoc);
                    // The root node is attached only after all its descendants have been added
                    // under it.
                    el1.AppendChild(el);
                    refTreeConfigDoc.AppendChild(el1);

                    // The output is taken before grouping. The loop below rewrites this same
                    // string in place, once per GroupNode.
                    OutputTreeXML = refTreeConfigDoc.OuterXml;

                    m_SearchOutputResultXML = strNamedHierarchyError;
                    m_ConfigurationXML = ConfigXML;

                    // Each GroupNode needs LevelValue and NodeDataValue, and LevelValue must be an
                    // integer, or Convert.ToInt32 throws and the whole build fails. A failure
                    // inside GroupTreeXML only returns a message, which is not read here, so the
                    // tree stays as it was and the build continues.
                    GroupNodeList = refSourceXmlDoc.SelectNodes("Configuration/GroupingNodes/GroupNode");
                    foreach (XmlNode FindMentionedGroups in GroupNodeList)
                    {
                        GroupTreeXML(Convert.ToInt32(FindMentionedGroups.SelectSingleNode("LevelValue").InnerText), FindMentionedGroups.SelectSingleNode("NodeDataValue").InnerText, ref OutputTreeXML);
                    }
                    // This return skips the throw below. Every path that does not reach it ends in
                    // an exception.
                    return;
                }
            }

            // The message shows the return value of the service call, which is null or blank
            // whenever this line is reached.
            throw new Exception("GetTree call fails \n ErrorXml : " + namedhierarchy);
        }

        /// <summary>
        ///     Sets URL in the tree node based on the URL parameters in the configuration
        /// </summary>
        /// <param name="UrlNameNode">XmlNode of the URL Column</param>
        /// <param name="xmlFirstChild"></param>
        /// <param name="NodeID"></param>
        /// <param name="TreeNode"></param>
        private void setURL(XmlElement URLNode, XmlNode NamedHierarchyNode, string NameHierarchyID, ref XmlElement TreeNode)
        {
            // Builds a NavigateUrl for a named-hierarchy node: the Url attribute, then the
            // encrypted query string, then AppendToURL. For example, a Param with isStatic="No",
            // Name="Code" and ColumnName="NAME" adds "&Code=" followed by the NAME text of the row
            // passed in.
            ALSolutionCommon objALNewS;
            StringBuilder sbTemp;
            StringBuilder sNavigationURL;
            XmlNodeList tNodeList;
            string strColumnValue;
            string strEncryptedURL;

            try
            {

                objALNewS = new ALSolutionCommon();
                sbTemp = new StringBuilder();
                sNavigationURL = new StringBuilder();

                sbTemp.Append(URLNode.GetAttribute("Url"));
                // Every link starts with the same five values: session, user, language, tenant and
                // the hierarchy id. Values that differ per node come only from Param entries.
                sNavigationURL.AppendFormat("SessionID={0}&UserID={1}&Language={2}&TenantName={3}&NamedHierarchyID={4}",
                                            this.SessionID, this.UserID, this.CurrentLanguage, this.TenantName, NameHierarchyID);

                tNodeList = URLNode.SelectNodes("UrlParam/Param");

                foreach (XmlNode nHierarchyupdate in tNodeList)
                {
                    // isStatic, Name and ColumnName (or Value) are required on every Param. A
                    // missing one throws, and the exception ends the whole tree build.
                    if (nHierarchyupdate.Attributes.GetNamedItem("isStatic").Value.ToUpper() == "NO")
                    {
                        // ColumnName is an XPath relative to the node passed in. If it selects
                        // nothing, InnerText is read from null and the call throws.
                        strColumnValue = nHierarchyupdate.Attributes.GetNamedItem("ColumnName").Value;
                        sNavigationURL.AppendFormat("&{0}={1}", nHierarchyupdate.Attributes.GetNamedItem("Name").Value,
                            NamedHierarchyNode.SelectSingleNode(strColumnValue).InnerText);
                    }
                    else
                    {
                        sNavigationURL.AppendFormat("&{0}={1}", nHierarchyupdate.Attributes.GetNamedItem("Name").Value,
                            nHierarchyupdate.Attributes.GetNamedItem("Value").Value);
                    }
                }

                // The whole parameter string, the fixed values included, is encrypted as one
                // piece. The parameters built here appear in the URL only in that encrypted form.
                strEncryptedURL = objALNewS.EncryptURL(sNavigationURL.ToString());
                // No separator is inserted, so the configured Url must already end with its own
                // query-string prefix.
                sbTemp.AppendFormat("{0}{1}", strEncryptedURL, URLNode.GetAttribute("AppendToURL"));

                TreeNode.SetAttribute("NavigateUrl", sbTemp.ToString());

            }
            catch (Exception exp)
            {
                // The exception goes on to the caller. Inside the named-hierarchy build it ends in
                // GetTree's catch and becomes the returned message.
                throw exp;
            }
        }

        /// <summary>
        ///     Generate tree from the Tree XML which is first generated from named hierarchy XML  
        /// </summary>
        /// <param name="URLNode"></param>
        /// <param name="xmlChildNodeValue">named hierarchy id - will get stored in node data and used while generating url </param>
        /// <param name="NodeDataTextDataSame"></param>
        /// <param name="SelectionModeType"></param>
        /// <param name="NamedHierarhyValueList"></param>
        /// <param name="AppendToElement"></param>
        /// <param name="NamedHierarchyDoc"></param>
        /// <param name="TreeInputDoc"></param>
        private void generateTreeFromNamedHierarchyXML(XmlElement URLNode, string NamedHierarchyID, bool NodeDataTextDataSame, string SelectionModeType, XmlNodeList NamedHierarhyValueList, XmlNode AppendToElement, XmlDocument NamedHierarchyDoc, ref XmlDocument TreeInputDoc)
        {
            // Walks value rows depth first. It creates one TreeNode per row under AppendToElement,
            // then recurses for the rows whose PARENTID equals that row's id. Nodes are created in
            // TreeInputDoc, which must be the document that owns AppendToElement, or AppendChild
            // throws.
            XmlElement tempNode;
            string strParentNodeData;
            string strCurrentNodeData;
            string strCurrentNodeText;
            string strCurrentNodeToolTip;

            XmlNodeList childNamedHierarhyValueNodeList;

            XmlNode xTempNode;
            // PARENTID, NAMEDHIERARCHYID, NAME and DESCRIPTION must all exist on each row. A
            // missing one throws and ends the whole build.
            foreach (XmlNode xNode in NamedHierarhyValueList)
            {
                //
                // get Current Node Data
                //
                strParentNodeData = xNode.SelectSingleNode("PARENTID").InnerText;
                // This id is later inserted unquoted into the child query, so it is compared as a
                // number. For example, "PARENTID=7" matches a PARENTID of "07" as well as "7".
                strCurrentNodeData = xNode.SelectSingleNode("NAMEDHIERARCHYID").InnerText;
                strCurrentNodeText = xNode.SelectSingleNode("NAME").InnerText;
                strCurrentNodeToolTip = xNode.SelectSingleNode("DESCRIPTION").InnerText;

                tempNode = TreeInputDoc.CreateElement("TreeNode");
                // ID holds the row's id in every case, so the id survives even when NodeData is
                // switched to the name.
                tempNode.SetAttribute("ID", strCurrentNodeData);

                if (NodeDataTextDataSame)
                {
                    // With IsNodeDataTextDataSame the NAME goes into NodeData. The numeric id
                    // stays available in the ID attribute.
                    tempNode.SetAttribute("NodeData", strCurrentNodeText);
                }
                else
                {
                    tempNode.SetAttribute("NodeData", strCurrentNodeData);
                }

                tempNode.SetAttribute("Text", strCurrentNodeText);
                // Any mode other than MULTISELECT, in any case, gives SingleSelect. The caller
                // reads the mode from an attribute that must be present, so it is not null here.
                if (SelectionModeType.ToUpper() == "MULTISELECT")
                    tempNode.SetAttribute("Selectionmode", "MultiSelect");
                else
                    tempNode.SetAttribute("Selectionmode", "SingleSelect");
                // DESCRIPTION is copied even when it is empty, so every row node carries a Tooltip
                // attribute.
                tempNode.SetAttribute("Tooltip", strCurrentNodeToolTip);

                tempNode.SetAttribute("Selected", "False");

                xTempNode = xNode.SelectSingleNode("DISPLAYTEXTID");
                if (xTempNode != null && !string.IsNullOrEmpty(xTempNode.InnerText))
                {
                    tempNode.SetAttribute("DisplayTextID", xTempNode.InnerText);
                }

                // URLNode is null when the Tree has no NodeURL element, and then no row node gets
                // a NavigateUrl.
                if (URLNode != null)
                {
                    // The link carries the hierarchy id shared by all nodes. Per-node data reaches
                    // the link only through non-static parameters read from this value row.
                    setURL(URLNode, xNode, NamedHierarchyID, ref tempNode);
                }

                //
                // Append Current Node To Output Xml Document
                //
                AppendToElement.AppendChild(tempNode);

                // Each row is looked up by its PARENTID, so a row that names itself as parent
                // would make this recursion endless.
                childNamedHierarhyValueNodeList = NamedHierarchyDoc.SelectNodes("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE[PARENTID=" + strCurrentNodeData + "]");

                //
                // If Child  Nodes Exists Repeat above process recursively
                //
                if (childNamedHierarhyValueNodeList.Count > 0)
                {
                    // The recursion depth follows the hierarchy depth. Each level passes the node
                    // it just created as the new parent.
                    generateTreeFromNamedHierarchyXML(URLNode, NamedHierarchyID, NodeDataTextDataSame, SelectionModeType, childNamedHierarhyValueNodeList, tempNode, NamedHierarchyDoc, ref TreeInputDoc);
                }
            }
        }
        #endregion GenerateTreeByNamedHierarchy

        #region GenerateTreeBySearch

        /// <summary>
        /// Turns the configuration into a search request, runs it on the search service, converts
        /// the results with PrepareTreeXml and then applies grouping. A failure reported by the
        /// service is thrown, and GetTree turns it into its returned message.
        /// </summary>
        private void GenerateTreeBySearch(string ConfigXML, out string OutputTreeXML)
        {
            Welbeza.WebServices.ALSearchWS.Search objSearch = null;
            XmlDocument SearchInputDoc = null;
            XmlDocument ConfigDoc = null;
            XmlNodeList GroupNodeList = null;
            XmlNode SessionInfoNode = null;
            XmlNode InputXmlNode = null;
            XmlAttribute SessionAttribute = null;
            string strSearchOutputXML = null;
            string strSearchInputXML = null;
            string strErrorMessage = null;

            OutputTreeXML = null;

            // An empty search input skips the service call and leaves OutputTreeXML null, which
            // GetTree still reports as success.
            strSearchInputXML = PrepareSearchInputXml(ConfigXML);

            if (strSearchInputXML != null && strSearchInputXML.Length > 0)
            {
                SearchInputDoc = new XmlDocument();
                // The request is wrapped in INPUTXML, with the SEARCHCOLLECTION built by
                // PrepareSearchInputXml first and SESSIONINFO after it.
                InputXmlNode = SearchInputDoc.CreateElement("INPUTXML");
                // Assigning InnerXml parses the text again, so the search input must be
                // well-formed on its own.
                InputXmlNode.InnerXml = strSearchInputXML;
                SearchInputDoc.AppendChild(InputXmlNode);

                //
                // Session information for the search
                //
                SessionInfoNode = SearchInputDoc.CreateNode(XmlNodeType.Element, "SESSIONINFO", "");

                SessionAttribute = SearchInputDoc.CreateAttribute("SessionID");
                // These values are sent as the strings the facade received. The service headers
                // elsewhere in this class parse them as numbers instead.
                SessionAttribute.Value = SessionID.ToString();
                SessionInfoNode.Attributes.Append(SessionAttribute);

                SessionAttribute = SearchInputDoc.CreateAttribute("UserID");
                SessionAttribute.Value = UserID.ToString();
                SessionInfoNode.Attributes.Append(SessionAttribute);

                SessionAttribute = SearchInputDoc.CreateAttribute("TenantName");
                SessionAttribute.Value = TenantName;
                SessionInfoNode.Attributes.Append(SessionAttribute);

                SessionAttribute = SearchInputDoc.CreateAttribute("Language");
                SessionAttribute.Value = CurrentLanguage;
                SessionInfoNode.Attributes.Append(SessionAttribute);

                InputXmlNode.AppendChild(SessionInfoNode);

                objSearch = new Welbeza.WebServices.ALSearchWS.Search();
                objSearch.Url = ALCommon.GetWebServiceURL("ALSearchWS");

                // A non-null message from the service means failure. The tree stays null, and the
                // message is passed back to the caller through an exception.
                strErrorMessage = objSearch.DoSearch(SearchInputDoc.OuterXml, ref strSearchOutputXML);

                if (strErrorMessage == null)
                {
                    // The raw search output and the configuration are kept only after a successful
                    // search.
                    m_SearchOutputResultXML = strSearchOutputXML;
                    m_ConfigurationXML = ConfigXML;

                    // The tree is converted before grouping, because GroupTreeXML works on the
                    // finished tree text.
                    PrepareTreeXml(ConfigXML, strSearchOutputXML, out OutputTreeXML);

                    ConfigDoc = new XmlDocument();
                    // The configuration is parsed again here only to read GroupingNodes.
                    ConfigDoc.LoadXml(ConfigXML);

                    GroupNodeList = ConfigDoc.SelectNodes("Configuration/GroupingNodes/GroupNode");
                    foreach (XmlNode GroupNode in GroupNodeList)
                    {
                        // The same rules apply as in the named-hierarchy build. LevelValue must be
                        // an integer, and a failure inside GroupTreeXML leaves the tree unchanged
                        // without stopping the build.
                        GroupTreeXML(Convert.ToInt32(GroupNode.SelectSingleNode("LevelValue").InnerText), GroupNode.SelectSingleNode("NodeDataValue").InnerText, ref OutputTreeXML);
                    }
                }
                else
                {
                    throw new Exception(strErrorMessage);
                }
            }
        }

        /// <summary>
        /// Gets the Configuration XML of the named tree
        /// </summary>
        /// <param name="SolutionName"></param>
        /// <param name="WidgetName"></param>
        /// <param name="ConfigTreeName"></param>
        /// <returns></returns>
        public string GetConfigurationXML(string SolutionName, string WidgetName, string ConfigTreeName)
        {
            // Reads the widget's tree configuration file and returns the OuterXml of the first
            // top-level Configuration whose Name equals ConfigTreeName, or null when none matches.
            // File and parse errors are not caught here. GetTree catches them.
            XmlDocument ConfigDoc = null;
            XmlNode RootNode = null;
            XmlNode ConfigNode = null;
            string strConfigXML = null;
            string strConfigPath = null;

            // The file path comes from GetConfigurationXMLPath for this solution and widget and
            // the fixed "TreeConfiguration" type.
            strConfigPath = GetConfigurationXMLPath(SolutionName, WidgetName, "TreeConfiguration");

            ConfigDoc = new XmlDocument();
            // The file is read on every call, and nothing is cached on the instance.
            ConfigDoc.Load(strConfigPath);

            RootNode = ConfigDoc.DocumentElement;
            // Only Configuration elements directly under the document element are searched. The
            // name is matched case-sensitively and sits between single quotes, so it must not
            // contain an apostrophe.
            ConfigNode = RootNode.SelectSingleNode("Configuration[@Name='" + ConfigTreeName + "']");

            if (ConfigNode != null && ConfigNode.OuterXml != null && ConfigNode.OuterXml.Length > 0)
            {
                strConfigXML = ConfigNode.OuterXml;
            }

            return strConfigXML;
        }

        /// <summary>
        /// Applies every stored filter to the configuration text in Hashtable enumeration order,
        /// which is not defined. ConfigXML and the parsed ConfigDoc are kept in step after each
        /// filter, and the caller gets the rewritten text through the reference.
        /// </summary>
        private void ReplaceFilterValues(ref string ConfigXML)
        {
            IDictionaryEnumerator FilterEnumerator = null;
            XmlDocument ConfigDoc = null;
            XmlNodeList FilterValueNodeList = null;
            string strFilterName = null;
            string strFilterValue = null;

            ConfigDoc = new XmlDocument();
            ConfigDoc.LoadXml(ConfigXML);

            FilterEnumerator = FilterValues.GetEnumerator();

            while (FilterEnumerator.MoveNext())
            {
                // Keys were trimmed and upper-cased by AddFilter, so placeholders and
                // ParamInputValue attributes must be written in upper case to match. For example,
                // AddFilter("$region", " North ") replaces each "$REGION" with "North".
                strFilterName = (string)FilterEnumerator.Key;
                strFilterValue = (string)FilterEnumerator.Value;

                // A key beginning with "$" is a raw text placeholder replaced anywhere in the
                // configuration. The document is reparsed so later non-$ filters see the
                // substituted text.
                if (strFilterName.StartsWith("$"))
                {
                    // The value goes in as raw text, so it can add markup. It must keep the XML
                    // well-formed for the reparse that follows.
                    ConfigXML = ConfigXML.Replace(strFilterName, strFilterValue);
                    ConfigDoc.LoadXml(ConfigXML);
                }
                else if (ConfigDoc != null)
                {
                    // Other keys fill every FilterValue whose ParamInputValue matches the
                    // upper-cased key exactly.
                    FilterValueNodeList = ConfigDoc.DocumentElement.SelectNodes("//FilterValue[@ParamInputValue='" + strFilterName + "']");
                    foreach (XmlNode FilterValueNode in FilterValueNodeList)
                    {
                        // Setting InnerText replaces any child elements of FilterValue with a
                        // single text node, which is then escaped when serialised.
                        FilterValueNode.InnerText = strFilterValue;
                    }
                    // Serialising back keeps the string in step with the document, so a later "$"
                    // filter works on text that already holds the earlier values.
                    ConfigXML = ConfigDoc.OuterXml;
                }
            }
        }

        /// <summary>
        /// Builds SEARCHCOLLECTION/SEARCH from Configuration/SearchTarget: target object and type,
        /// sort, case sensitivity, optional result size, search string, facet flag, filters and the
        /// field list. GenerateTreeBySearch wraps the returned text with the session data.
        /// </summary>
        private string PrepareSearchInputXml(string ConfigXML)
        {
            XmlDocument configurationDoc = null;
            XmlDocument searchInputXmlDoc = null;

            XmlNode NSearchFilterList = null;

            XmlNode configurationNode = null;
            XmlNode SearchTargetNode = null;
            XmlNode nswhereclause = null;
            XmlNode NSearchFilterValueNode = null;
            XmlNode ChildNodeOfErecord = null;

            XmlElement xmlSearchDoc = null;
            XmlElement TargetObject = null;
            XmlElement TargetObjectType = null;
            XmlElement SortColumn = null;
            XmlElement SortOrder = null;
            XmlElement IsCaseSensitive = null;
            XmlElement MaxResultsize = null;
            XmlElement SearchString = null;
            XmlElement SearchAllFacets = null;
            XmlElement FilterList = null;

            string str_IsCasesensitive = null;
            string refInputXmlString = null;

            //Load the Config XML
            configurationDoc = new XmlDocument();
            configurationDoc.LoadXml(ConfigXML);

            //Select the SearchTarget into XmlNode
            configurationNode = configurationDoc.SelectSingleNode("Configuration");
            // SearchTarget is required, and so is SearchFilters/TargetObject below, whose
            // NavigationPath is read without a null check.
            SearchTargetNode = configurationNode.SelectSingleNode("SearchTarget");

            // Every filter is sent with the target's IsCasesensitive value, not a per-filter
            // setting.
            str_IsCasesensitive = "False";

            //Create a XmlElement
            searchInputXmlDoc = new XmlDocument();
            xmlSearchDoc = searchInputXmlDoc.CreateElement("SEARCHCOLLECTION");

            NSearchFilterList = SearchTargetNode.SelectSingleNode("SearchFilters/TargetObject");

            TargetObject = searchInputXmlDoc.CreateElement("SEARCH");
            xmlSearchDoc.AppendChild(TargetObject);

            //appendchild for targetobject
            nswhereclause = searchInputXmlDoc.CreateElement("TARGETOBJECT");
            // GetAttribute returns an empty string for a missing attribute, so each of these
            // elements is emitted even when empty. Only MAXRESULTSIZE is left out when its
            // attribute is absent.
            nswhereclause.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("ObjectName");
            TargetObject.AppendChild(nswhereclause);

            //appendchild for targetobjecttype
            TargetObjectType = searchInputXmlDoc.CreateElement("TARGETOBJECTTYPE");
            TargetObjectType.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("ObjectType");
            TargetObject.AppendChild(TargetObjectType);

            //appendchild for sortlist
            SortColumn = searchInputXmlDoc.CreateElement("SORTCOLUMN");
            SortColumn.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("SortColumn");
            TargetObject.AppendChild(SortColumn);

            //appendchild for sortlist
            SortOrder = searchInputXmlDoc.CreateElement("SORTORDER");
            SortOrder.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("SortOrder");
            TargetObject.AppendChild(SortOrder);

            //appendchild for iscasesensitive
            IsCaseSensitive = searchInputXmlDoc.CreateElement("ISCASESENSITIVE");
            IsCaseSensitive.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("IsCasesensitive");
            str_IsCasesensitive = ((XmlElement)SearchTargetNode).GetAttribute("IsCasesensitive");
            TargetObject.AppendChild(IsCaseSensitive);

            // Max Search Result if present
            if ((ChildNodeOfErecord = SearchTargetNode.Attributes.GetNamedItem("MaxSearchResult")) != null)
            {
                MaxResultsize = searchInputXmlDoc.CreateElement("MAXRESULTSIZE");
                // The InnerText of an attribute node is its value, copied unchanged.
                MaxResultsize.InnerText = ChildNodeOfErecord.InnerText;
                TargetObject.AppendChild(MaxResultsize);
            }

            // Search string for full text search
            SearchString = searchInputXmlDoc.CreateElement("SEARCHSTRING");
            SearchString.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("SearchString");
            TargetObject.AppendChild(SearchString);

            //appendchild for searchallfacets
            SearchAllFacets = searchInputXmlDoc.CreateElement("SEARCHALLFACETS");
            SearchAllFacets.InnerText = ((XmlElement)SearchTargetNode).GetAttribute("SearchAllFacets");
            TargetObject.AppendChild(SearchAllFacets);

            //Create tag for filterlist
            FilterList = searchInputXmlDoc.CreateElement("FILTERLIST");


            // TargetObject filters carry its NavigationPath. Related filters each use their own
            // path, which replaces it in the loops below.
            string strNavigationPath = ((XmlElement)NSearchFilterList).GetAttribute("NavigationPath");


            // Filters under TargetObject come first in FILTERLIST, followed by those of each
            // RelatedFilter in document order.
            foreach (XmlNode NSearchFilterNode in NSearchFilterList.SelectNodes("Filter"))
            {
                NSearchFilterValueNode = NSearchFilterNode.SelectSingleNode("FilterValueList");
                PrepareSearchFilter(searchInputXmlDoc, FilterList, NSearchFilterNode, NSearchFilterValueNode, strNavigationPath, str_IsCasesensitive);
            }

            XmlNodeList NsearchRelationList = SearchTargetNode.SelectNodes("SearchFilters/RelatedFilter");
            foreach (XmlNode NSearchRelationNode in NsearchRelationList)
            {
                // A RelatedFilter without NavigationPath gives its filters an empty path.
                strNavigationPath = ((XmlElement)NSearchRelationNode).GetAttribute("NavigationPath");

                foreach (XmlNode NSearchFilterNode in NSearchRelationNode.SelectNodes("Filter"))
                {
                    NSearchFilterValueNode = NSearchFilterNode.SelectSingleNode("FilterValueList");
                    PrepareSearchFilter(searchInputXmlDoc, FilterList, NSearchFilterNode, NSearchFilterValueNode, strNavigationPath, str_IsCasesensitive);
                }
            }

            // Add the <FILTERLIST> tag to <SEARCH>
            TargetObject.AppendChild(FilterList);

            // Add <SEARCHCOLLECTION> to root
            searchInputXmlDoc.AppendChild(xmlSearchDoc);

            // The field list must come after SEARCHCOLLECTION is added to the document, because it
            // is appended through an XPath on that root.
            PrepareFieldCollectionColumns(searchInputXmlDoc, configurationNode.SelectSingleNode("DisplayLayout/Tree/DisplayNodes"));

            if (searchInputXmlDoc != null)
            {
                refInputXmlString = searchInputXmlDoc.OuterXml;
            }
            // The text is just the SEARCHCOLLECTION element, with no XML declaration.
            return refInputXmlString;
        }

        /// <summary>
        /// Appends one FILTER per FilterValue to FilterTreeNode. Each holds FIELDNAME, OPERATOR,
        /// FIELDVALUE, ISCASESENSITIVE and NAVIGATIONPATH, in that order. SelectedValueNodeTree
        /// must not be null, so every Filter needs a FilterValueList.
        /// </summary>
        private void PrepareSearchFilter(XmlDocument ParentDocumnet,
                                         XmlNode FilterTreeNode,
                                         XmlNode SearchFilterNode,
                                         XmlNode SelectedValueNodeTree,
                                         string NavigationPath,
                                         string IsCaseSensitive)
        {
            XmlNode tempStartDateNode = null;
            XmlNode tempEndDateNode = null;

            XmlElement SearchFilter = null;
            XmlElement FieldName = null;
            XmlElement FilterOperator = null;
            XmlElement FieldValue = null;
            XmlElement tempField2 = null;
            XmlElement FieldValuElement = null;
            XmlElement FilterIsCaseSensitive = null;
            XmlElement NavigationPathElement = null;

            string strValue1 = null;
            string strFilterName = null;
            string strOperator = null;
            string strUITYPE = null;

            #region Get a list of FilterValue element

            // One FILTER element is emitted per FilterValue, all sharing the filter's field name
            // and operator.
            foreach (XmlNode FilterValueNode in SelectedValueNodeTree.SelectNodes("FilterValue"))
            {
                SearchFilter = ParentDocumnet.CreateElement("FILTER");

                // Get Filter Name,Operator,UITYPE attribute value
                strFilterName = ((XmlElement)SearchFilterNode).GetAttribute("Name");
                strOperator = ((XmlElement)SearchFilterNode).GetAttribute("Operator");
                strUITYPE = ((XmlElement)SearchFilterNode).GetAttribute("UIType");

                // Create FIELDNAME element & append childs
                FieldName = ParentDocumnet.CreateElement("FIELDNAME");
                FieldName.InnerText = strFilterName;
                SearchFilter.AppendChild(FieldName);

                // Create OPERATOR element & append childs
                FilterOperator = ParentDocumnet.CreateElement("OPERATOR");
                FilterOperator.InnerText = strOperator;
                SearchFilter.AppendChild(FilterOperator);

                // Create FIELDVALUE element & append childs
                FieldValue = ParentDocumnet.CreateElement("FIELDVALUE");

                // The operator is matched case-sensitively. Values such as "equalto", and any
                // other operator, fall to the default branch and send the inner text of the
                // FilterValue.
                switch (strOperator)
                {
                    case "EQUALTO":
                    case "LIKE":
                        // These case labels are compared with the upper-cased UI type, so the
                        // mixed-case label never matches and that type goes to the default branch.
                        switch (strUITYPE.ToUpper())
                        {
                            case "DATE":

                                // Fill FIELDVALUE element in DATE format
                                tempStartDateNode = FilterValueNode.SelectSingleNode("Date");

                                // The Date child is required for a DATE filter. Its children are
                                // copied with upper-cased names, so Day, Month and Year become
                                // DAY, MONTH and YEAR.
                                foreach (XmlNode DateNode in tempStartDateNode.ChildNodes)
                                {
                                    FieldValuElement = ParentDocumnet.CreateElement(DateNode.Name.ToUpper());
                                    FieldValuElement.InnerText = DateNode.InnerText;
                                    FieldValue.AppendChild(FieldValuElement);
                                }
                                break;

                            case "TreeBOX":
                            case "NAMEDHIERARCHY":
                                // A Value child is required for these types, and only its text is
                                // sent.
                                tempEndDateNode = FilterValueNode.SelectSingleNode("Value");
                                FieldValue.InnerText = tempEndDateNode.InnerText;
                                break;

                            default:
                                // InnerText joins the text of all descendants, so nested markup
                                // inside FilterValue is flattened into one value.
                                strValue1 = ((XmlElement)FilterValueNode).InnerText;
                                FieldValue.InnerText = strValue1;
                                break;
                        }

                        break;

                    case "INRANGE":
                        // For example, a FilterValue holding StartDate and EndDate, each with Day,
                        // Month and Year, becomes a FIELDVALUE with two VALUE elements, each
                        // holding DAY, MONTH and YEAR. Other child names keep their upper-cased
                        // form.
                        foreach (XmlNode ChildNode in FilterValueNode.ChildNodes)
                        {
                            // STARTDATE and ENDDATE elements are sent as VALUE
                            strFilterName = ChildNode.Name.ToUpper();
                            if (strFilterName == "STARTDATE" || strFilterName == "ENDDATE")
                            {
                                strFilterName = "VALUE";
                            }
                            FieldValuElement = ParentDocumnet.CreateElement(strFilterName);
                            foreach (XmlNode Node in ChildNode.ChildNodes)
                            {
                                tempField2 = ParentDocumnet.CreateElement(Node.Name.ToUpper());
                                tempField2.InnerText = Node.InnerText;
                                FieldValuElement.AppendChild(tempField2);
                            }

                            FieldValue.AppendChild(FieldValuElement);
                        }

                        break;

                    default:

                        strValue1 = ((XmlElement)FilterValueNode).InnerText;
                        FieldValue.InnerText = strValue1;
                        break;
                }

                // Append FIELDVALUE element to SEARCHFILTER element
                SearchFilter.AppendChild(FieldValue);

                // Create ISCASESENSITIVE element & append childs
                FilterIsCaseSensitive = ParentDocumnet.CreateElement("ISCASESENSITIVE");

                // All filters of one request get the same case-sensitivity value, the one read
                // from SearchTarget.
                FilterIsCaseSensitive.InnerText = IsCaseSensitive;
                SearchFilter.AppendChild(FilterIsCaseSensitive);

                NavigationPathElement = ParentDocumnet.CreateElement("NAVIGATIONPATH");
                // NAVIGATIONPATH is written even when the path is empty.
                NavigationPathElement.InnerText = NavigationPath;
                SearchFilter.AppendChild(NavigationPathElement);


                // Append FILTER element to FilterTreeNode (FILTERLIST)
                FilterTreeNode.AppendChild(SearchFilter);
            }
            #endregion Get a list of FilterValue element
        }

        /// <summary>
        /// Adds FIELDCOLLECTION under SEARCH, listing the columns the tree needs. TargetObject
        /// nodes feed TARGETENTITYFIELDS, RelatedEntity nodes one RELATEDENTITYFIELDS per
        /// NavigationPath, and RelatedFacet nodes one RELATEDFACETFIELDS per path. All names are
        /// trimmed and upper-cased.
        /// </summary>
        private void PrepareFieldCollectionColumns(XmlDocument SearchInputDoc, XmlNode RootNode)
        {
            XmlNodeList FieldColumnNodeList = null;
            XmlNodeList Columns = null;

            XmlNode TargetEntityFields = null;
            XmlNode RelatedEntityFields = null;
            XmlNode RelatedFacetFields = null;
            XmlNode FieldCollection = null;

            XmlElement FieldElement = null;

            XmlAttribute newAttribute;
            string strNavigationPath;
            string strColumnName;

            FieldCollection = SearchInputDoc.CreateElement("FIELDCOLLECTION");
            SearchInputDoc.SelectSingleNode("SEARCHCOLLECTION/SEARCH").AppendChild(FieldCollection);

            TargetEntityFields = SearchInputDoc.CreateElement("TARGETENTITYFIELDS");

            // The leading // searches the whole configuration document that owns RootNode, not
            // only the DisplayNodes subtree.
            FieldColumnNodeList = RootNode.SelectNodes("//TreeNode[@ObjectType='TargetObject']");

            foreach (XmlNode FieldColumn in FieldColumnNodeList)
            {
                strColumnName = ((XmlElement)FieldColumn).GetAttribute("TextDataColumn").Trim().ToUpper();

                // A column already listed in TARGETENTITYFIELDS is not added again. Additional
                // columns are added without that check.
                if (SearchInputDoc.DocumentElement.SelectSingleNode("SEARCH/FIELDCOLLECTION/TARGETENTITYFIELDS[FIELD/text()='" + strColumnName + "']") == null)
                {
                    // For example, two TargetObject nodes that both use "CODE" as NodeDataColumn
                    // add a single CODE field.
                    FieldElement = SearchInputDoc.CreateElement("FIELD");
                    FieldElement.InnerText = ((XmlElement)FieldColumn).GetAttribute("TextDataColumn").Trim().ToUpper();
                    TargetEntityFields.AppendChild(FieldElement);
                    // The fields element is attached only when a field is added. Attaching it
                    // again just keeps it as the last child.
                    FieldCollection.AppendChild(TargetEntityFields);
                }

                strColumnName = ((XmlElement)FieldColumn).GetAttribute("NodeDataColumn").Trim().ToUpper();

                if (SearchInputDoc.DocumentElement.SelectSingleNode("SEARCH/FIELDCOLLECTION/TARGETENTITYFIELDS[FIELD/text()='" + strColumnName + "']") == null)
                {
                    FieldElement = SearchInputDoc.CreateElement("FIELD");
                    FieldElement.InnerText = ((XmlElement)FieldColumn).GetAttribute("NodeDataColumn").Trim().ToUpper();
                    TargetEntityFields.AppendChild(FieldElement);
                    FieldCollection.AppendChild(TargetEntityFields);
                }

                Columns = FieldColumn.SelectNodes("AdditionalColumns/Column");

                foreach (XmlNode moreFieldColumns in Columns)
                {
                    FieldElement = SearchInputDoc.CreateElement("FIELD");
                    FieldElement.InnerText = ((XmlElement)moreFieldColumns).GetAttribute("Name").Trim().ToUpper();
                    TargetEntityFields.AppendChild(FieldElement);
                    FieldCollection.AppendChild(TargetEntityFields);
                }
            }

            //
            //Handle Related Entity Node 
            //
            FieldColumnNodeList = null;
            FieldColumnNodeList = RootNode.SelectNodes("//TreeNode[@ObjectType='RelatedEntity']");

            //
            // Iterate The Related Entity Node List
            //
            foreach (XmlNode FieldColumn in FieldColumnNodeList)
            {
                // Get the Navigation Path
                strNavigationPath = ((XmlElement)FieldColumn).GetAttribute("NavigationPath").Trim().ToUpper();

                // Related entity nodes with the same NavigationPath share one RELATEDENTITYFIELDS
                // element.
                if (SearchInputDoc.DocumentElement.SelectSingleNode("SEARCH/FIELDCOLLECTION/RELATEDENTITYFIELDS[@NavigationPath='" + strNavigationPath + "']") == null)
                {
                    // A new element is not attached until the end of this iteration, so the
                    // lookups below do not see it yet.
                    RelatedEntityFields = SearchInputDoc.CreateElement("RELATEDENTITYFIELDS");
                    //create and set the NavigationPath Attribute
                    newAttribute = null;
                    // The attribute holds the upper-cased path, the same form used in the lookup
                    // above, so later nodes with that path find this element.
                    newAttribute = SearchInputDoc.CreateAttribute("NavigationPath");
                    newAttribute.Value = strNavigationPath;
                    RelatedEntityFields.Attributes.Append(newAttribute);
                }
                else
                {
                    RelatedEntityFields = SearchInputDoc.DocumentElement.SelectSingleNode("SEARCH/FIELDCOLLECTION/RELATEDENTITYFIELDS[@NavigationPath='" + strNavigationPath + "']");
                }

                strColumnName = ((XmlElement)FieldColumn).GetAttribute("TextDataColumn").Trim().ToUpper();

                // This duplicate check looks at every RELATEDENTITYFIELDS element, not only the
                // one for this path. A column already listed under another path is skipped here.
                if (SearchInputDoc.DocumentElement.SelectSingleNode("SEARCH/FIELDCOLLECTION/RELATEDENTITYFIELDS[FIELD/text()='" + strColumnName + "']") == null)
                {
                    FieldElement = SearchInputDoc.CreateElement("FIELD");
                    FieldElement.InnerText = ((XmlElement)FieldColumn).GetAttribute("TextDataColumn").Trim().ToUpper();
                    RelatedEntityFields.AppendChild(FieldElement);
                }

                strColumnName = ((XmlElement)FieldColumn).GetAttribute("NodeDataColumn").Trim().ToUpper();

                if (SearchInputDoc.DocumentElement.SelectSingleNode("SEARCH/FIELDCOLLECTION/RELATEDENTITYFIELDS[FIELD/text()='" + strColumnName + "']") == null)
                {
                    FieldElement = SearchInputDoc.CreateElement("FIELD");
                    FieldElement.InnerText = ((XmlElement)FieldColumn).GetAttribute("NodeDataColumn").Trim().ToUpper();
                    RelatedEntityFields.AppendChild(FieldElement);
                }

                // Appending an element that is already attached moves it to the end, so the
                // element for the most recent path is always last.
                FieldCollection.AppendChild(RelatedEntityFields);
            }

            //
            //  Handle Related Facet Column
            //

            FieldColumnNodeList = null;
            FieldColumnNodeList = RootNode.SelectNodes("//TreeNode[@ObjectType='RelatedFacet']");

            //
            // Iterate The Related Facet Node List
            //

            foreach (XmlNode FieldColumn in FieldColumnNodeList)
            {
                // Get the Navigation Path
                strNavigationPath = ((XmlElement)FieldColumn).GetAttribute("NavigationPath").Trim().ToUpper();

                if (SearchInputDoc.DocumentElement.SelectSingleNode("SEARCH/FIELDCOLLECTION/RELATEDFACETFIELDS[@NavigationPath='" + strNavigationPath + "']") == null)
                {
                    RelatedFacetFields = SearchInputDoc.CreateElement("RELATEDFACETFIELDS");
                    //create and set the NavigationPath Attribute
                    newAttribute = null;
                    newAttribute = SearchInputDoc.CreateAttribute("NavigationPath");
                    newAttribute.Value = strNavigationPath;
                    RelatedFacetFields.Attributes.Append(newAttribute);
                }
                else
                {
                    RelatedFacetFields = SearchInputDoc.DocumentElement.SelectSingleNode("SEARCH/FIELDCOLLECTION/RELATEDFACETFIELDS[@NavigationPath='" + strNavigationPath + "']");
                }

                strColumnName = ((XmlElement)FieldColumn).GetAttribute("TextDataColumn").Trim().ToUpper();

                // For facets the duplicate check is limited to the element with the same
                // NavigationPath.
                if (SearchInputDoc.DocumentElement.SelectSingleNode("SEARCH/FIELDCOLLECTION/RELATEDFACETFIELDS[@NavigationPath='" + strNavigationPath + "'][FIELD/text()='" + strColumnName + "']") == null)
                {
                    FieldElement = SearchInputDoc.CreateElement("FIELD");
                    FieldElement.InnerText = ((XmlElement)FieldColumn).GetAttribute("TextDataColumn").Trim().ToUpper();
                    RelatedFacetFields.AppendChild(FieldElement);
                }

                strColumnName = ((XmlElement)FieldColumn).GetAttribute("NodeDataColumn").Trim().ToUpper();

                if (SearchInputDoc.DocumentElement.SelectSingleNode("SEARCH/FIELDCOLLECTION/RELATEDFACETFIELDS[@NavigationPath='" + strNavigationPath + "'][FIELD/text()='" + strColumnName + "']") == null)
                {
                    FieldElement = SearchInputDoc.CreateElement("FIELD");
                    FieldElement.InnerText = ((XmlElement)FieldColumn).GetAttribute("NodeDataColumn").Trim().ToUpper();
                    RelatedFacetFields.AppendChild(FieldElement);
                }

                FieldCollection.AppendChild(RelatedFacetFields);
            }
        }

        /// <summary>
        /// Converts search output into TreeNodes: a root TreeNode built from ParentNode and, for
        /// each search record, the configured DisplayNodes evaluated against that record and
        /// appended under the root. Here SearchInputXML receives the search service output, not the
        /// request.
        /// </summary>
        public void PrepareTreeXml(string ConfigXML, string SearchInputXML, out string TreeConfigXML)
        {
            XmlDocument SearchInputXmlDoc = null;
            XmlDocument refSearchOutputDoc = null;
            XmlDocument refSourceXmlDoc = null;
            XmlDocument NestedNodeRecDoc = null;

            XmlNode ConfigNode = null;
            XmlNode DisplayLayoutNode = null;
            XmlNode ParentOfSearchRecord = null;
            XmlNode SearchRecord = null;

            XmlElement TreeNodesElement = null;
            XmlElement reTreeConfig = null;

            // The root TreeNode takes ID 1. PrepareTree increments the counter before assigning,
            // so the first result node gets 2.
            int NodeCountID = 1;

            XmlNode xmlAdditionalFieldInformationNode = null;

            refSearchOutputDoc = new XmlDocument();
            // This variable first holds the configuration. It is reloaded later to hold only the
            // DisplayLayout contents.
            refSearchOutputDoc.LoadXml(ConfigXML);
            ConfigNode = refSearchOutputDoc.SelectSingleNode("Configuration");
            DisplayLayoutNode = ConfigNode.SelectSingleNode("DisplayLayout");

            // AdditionalFieldInformation is optional. When it is absent, formatted column
            // templates come back without token substitution.
            xmlAdditionalFieldInformationNode = ConfigNode.SelectSingleNode("DisplayLayout/Tree/AdditionalFieldInformation");

            refSourceXmlDoc = new XmlDocument();
            TreeNodesElement = refSourceXmlDoc.CreateElement("TreeNodes");
            refSourceXmlDoc.AppendChild(TreeNodesElement);

            reTreeConfig = refSourceXmlDoc.CreateElement("TreeNode");
            // Set Parent And Current Node ID Attribute
            reTreeConfig.SetAttribute("ParentNodeID", "0");
            // The root takes CurrentNodeID 1 and ParentNodeID 0. Nodes built from records under it
            // point to it with ParentNodeID 1.
            reTreeConfig.SetAttribute("CurrentNodeID", NodeCountID.ToString());

            // ParentNode is required. Its attributes, apart from the column and ID attributes
            // listed below, become the root node's attributes.
            ParentOfSearchRecord = DisplayLayoutNode.SelectSingleNode("Tree/ParentNode");

            //
            // Set ParentNode.Attributes To TreeNode
            //
            foreach (XmlNode childAttribute in ParentOfSearchRecord.Attributes)
            {
                // Unlike the copy in PrepareTree, SELECTED is not excluded here, so a Selected
                // attribute on ParentNode reaches the root TreeNode.
                switch (childAttribute.Name.Trim().ToUpper())
                {
                    case "NODEDATACOLUMN":
                    case "TEXTDATACOLUMN":
                    case "OBJECTTYPE":
                    case "OBJECTNAME":
                    case "NAVIGATIONPATH":
                    case "DISPLAYSTATE":
                    case "CURRENTNODEID":
                    case "PARENTNODEID":
                        break;
                    default:
                        // Attributes are copied by name with their text, so Text or Selectionmode
                        // on ParentNode become the root's Text or Selectionmode.
                        reTreeConfig.SetAttribute(childAttribute.Name, childAttribute.InnerText);
                        break;

                }

            }

            TreeNodesElement.AppendChild(reTreeConfig);

            SearchInputXmlDoc = new XmlDocument();
            SearchInputXmlDoc.XmlResolver = null;
            // The search output is parsed with no resolver, so external references in it are not
            // fetched.
            SearchInputXmlDoc.LoadXml(SearchInputXML);
            refSearchOutputDoc = new XmlDocument();
            // Loading DisplayLayout's inner XML as a document needs exactly one element child, the
            // Tree. That child then becomes the document element that "Tree/DisplayNodes" starts
            // from.
            refSearchOutputDoc.LoadXml(DisplayLayoutNode.InnerXml);

            // The search output is expected to be root, then collection, then records. Only the
            // grandchildren of the document are treated as search records.
            if (SearchInputXmlDoc.FirstChild.FirstChild.ChildNodes.Count > 0)
            {
                //
                // Create Search Record Node
                //
                foreach (XmlNode refNode3 in SearchInputXmlDoc.FirstChild.FirstChild.ChildNodes)
                {
                    //
                    // Wrap the search record in a temporary node
                    //
                    SearchRecord = null;
                    // Records are handled in document order, and the CurrentNodeID numbering
                    // follows that order.
                    SearchRecord = refSourceXmlDoc.CreateElement("TempSearchRecNode");
                    // Wrapping the record in a temporary element gives PrepareTree a parent whose
                    // direct child is the record. ObjectName lookups and sibling removal work
                    // against that parent.
                    SearchRecord.InnerXml = ("<" + refNode3.Name + ">" + refNode3.InnerXml + "</" + refNode3.Name + ">");

                    //
                    // Set Parent Node
                    //
                    ParentOfSearchRecord = refSourceXmlDoc.DocumentElement.SelectSingleNode("TreeNode");

                    NestedNodeRecDoc = new XmlDocument();
                    // PrepareTree starts at DisplayNodes with no parent. When DisplayNodes has no
                    // ObjectName, it becomes a placeholder document element named DisplayNodes,
                    // and the configured TreeNodes for this record are built under it. The splice
                    // below takes that element's inner XML.
                    PrepareTree(refSearchOutputDoc.SelectSingleNode("Tree/DisplayNodes"), NestedNodeRecDoc, null, SearchRecord, ref NodeCountID, xmlAdditionalFieldInformationNode);

                    //
                    // Set Inner Xml Of This Resultant 
                    //
                    if (NestedNodeRecDoc != null && NestedNodeRecDoc.DocumentElement != null)
                    {
                        // Each record's nodes are built in a separate document and spliced into
                        // the first TreeNode as text. Node identity is not kept, but the
                        // CurrentNodeID values carry on from NodeCountID across records.
                        ParentOfSearchRecord.InnerXml = ParentOfSearchRecord.InnerXml + NestedNodeRecDoc.DocumentElement.InnerXml;
                    }
                }
            }
            // With no records the output is the TreeNodes element holding only the root node.
            TreeConfigXML = refSourceXmlDoc.OuterXml;
        }

        /// <summary>
        /// Fills the Tree
        /// </summary>
        /// <param Name="RootNode">Node</param>
        /// <param Name="TreeOutputDoc">XmlDocument</param>
        /// <param Name="ParentNodeOfRoot">XmlNode</param>
        /// <param Name="SearchRecord">XmlNode</param>
        /// <param Name="NodeCountID">int</param>
        /// <returns>void</returns>

        private void PrepareTree(XmlNode RootNode, XmlDocument TreeOutputDoc, XmlNode ParentNodeOfRoot, XmlNode SearchRecord, ref int NodeCountID, XmlNode AdditionalFieldInformationNode)
        {

            // Creates output nodes for one configured node against one search record, then
            // recurses into its configured child TreeNodes with the new node as their parent. Each
            // output element takes the configured element's name: TreeNode for configured nodes,
            // DisplayNodes for the first call from PrepareTreeXml.
            ALSolutionCommon refALNewS = null;

            XmlNode SearchResultNodeToUse = null;
            XmlNode SearchResultNodeToRemove = null;
            XmlNode templateTextNode = null;
            XmlNode refNodeTempText = null;

            XmlNodeList refURLXmlNodeList = null;
            XmlNodeList AdditionalColumnNodeList = null;

            XmlElement TempRootNode = null;

            string str_RootNodeDisplayState = null;
            string str_RootNodeObjectName = null;
            string str_RootNodeNodeDataColumn = null;
            string str_RootNodeTextDataColumn = null;
            string str_RootNodeToolTipDataColumn = null;
            string str_AdditionColumnName = null;

            string strUserTextData;
            string strUserToolTip;
            string strTreeNodeData;
            string strNavigationURL = null;
            string strEncryptURL = null;
            string strAlumnColumnName = null;
            StringBuilder refStrBldFull = null;
            StringBuilder sb = null;
            StringBuilder sbURL = null;
            bool bMoreChildExisted = false;

            // Get Root Node Attributes
            TempRootNode = TreeOutputDoc.CreateElement(RootNode.Name);
            str_RootNodeDisplayState = ((XmlElement)RootNode).GetAttribute("DisplayState").Trim().ToUpper();

            refALNewS = new ALSolutionCommon();

            // An empty or missing DisplayState counts as YES. Any other value drops this node
            // together with its whole configured subtree.
            if (str_RootNodeDisplayState == null || str_RootNodeDisplayState.Trim().Length == 0 || str_RootNodeDisplayState.Trim().ToUpper() == "YES")
            {
                // ObjectName is upper-cased before the lookup, so record element names must be
                // upper case to match.
                str_RootNodeObjectName = ((XmlElement)RootNode).GetAttribute("ObjectName").Trim().ToUpper();

                if (str_RootNodeObjectName != null && str_RootNodeObjectName.Trim() != "")
                {
                    // The return value is true only when the parent holding the match has more
                    // than one child with this ObjectName. The recursion below relies on that
                    // flag.
                    bMoreChildExisted = GetSearchResultNode(SearchRecord, str_RootNodeObjectName, ref SearchResultNodeToUse);
                    // The match is kept so it can be removed once processed, when more siblings
                    // with the same name exist.
                    SearchResultNodeToRemove = SearchResultNodeToUse;

                    //
                    // If This Nodes Result Exits Then Create This Node As Tree Node
                    //
                    if (SearchResultNodeToUse != null)
                    {
                        str_RootNodeTextDataColumn = ((XmlElement)RootNode).GetAttribute("TextDataColumn").Trim().ToUpper();
                        str_RootNodeNodeDataColumn = ((XmlElement)RootNode).GetAttribute("NodeDataColumn").Trim().ToUpper();

                        //Gets the ToolTipDataColumn Node
                        str_RootNodeToolTipDataColumn = ((XmlElement)RootNode).GetAttribute("ToolTipDataColumn").Trim().ToUpper();

                        refNodeTempText = null;
                        strUserTextData = null;
                        strTreeNodeData = null;
                        strUserToolTip = null;

                        if (!string.IsNullOrEmpty(str_RootNodeTextDataColumn))
                        {
                            // Column names are XPaths relative to the matched element and are
                            // upper-cased, so "name" reads its NAME child.
                            refNodeTempText = SearchResultNodeToUse.SelectSingleNode(str_RootNodeTextDataColumn);
                            if (refNodeTempText != null)
                            {
                                strUserTextData = refNodeTempText.InnerText;
                            }
                        }
                        else
                        {
                            // An empty TextDataColumn attribute switches to a TextDataColumn child
                            // element, whose text is a template that may contain $AL$ and $ALRS$
                            // tokens.
                            strUserTextData = GetFormattedDataColumnValue(RootNode, AdditionalFieldInformationNode, SearchResultNodeToUse, "TextDataColumn");
                        }

                        // When the text column yields nothing, the NodeData column value is used
                        // as the display text.
                        if (string.IsNullOrEmpty(strUserTextData))
                        {
                            // NodeDataColumn is read here and below without an emptiness check, so
                            // every configured node with an ObjectName needs it. An empty
                            // expression makes SelectSingleNode throw.
                            refNodeTempText = SearchResultNodeToUse.SelectSingleNode(str_RootNodeNodeDataColumn);
                            if (refNodeTempText != null)
                            {
                                strUserTextData = refNodeTempText.InnerText;
                            }
                        }

                        refNodeTempText = SearchResultNodeToUse.SelectSingleNode(str_RootNodeNodeDataColumn);
                        if (refNodeTempText != null)
                        {
                            // The NodeData value also travels as BFValueID in the navigation URL.
                            strTreeNodeData = refNodeTempText.InnerText;
                        }

                        if (!string.IsNullOrEmpty(str_RootNodeToolTipDataColumn))
                        {
                            refNodeTempText = SearchResultNodeToUse.SelectSingleNode(str_RootNodeToolTipDataColumn);
                            if (refNodeTempText != null)
                            {
                                strUserToolTip = refNodeTempText.InnerText;
                            }
                        }
                        else
                        {
                            strUserToolTip = GetFormattedDataColumnValue(RootNode, AdditionalFieldInformationNode, SearchResultNodeToUse, "ToolTipDataColumn");
                        }

                        // The counter is shared by reference across all recursion and records, so
                        // IDs stay unique within one PrepareTree call.
                        NodeCountID++;

                        TempRootNode.SetAttribute("Text", strUserTextData);
                        TempRootNode.SetAttribute("NodeData", strTreeNodeData);

                        if (!string.IsNullOrEmpty(strUserToolTip))
                        {
                            TempRootNode.SetAttribute("Tooltip", strUserToolTip);
                        }
                        else
                        {
                            // The tooltip falls back to the display text, so every generated node
                            // carries a Tooltip attribute.
                            TempRootNode.SetAttribute("Tooltip", strUserTextData);
                        }

                        TempRootNode.SetAttribute("Selected", "False");

                        //
                        // Handle Navigationn URL if Specified
                        //
                        sbURL = new StringBuilder();
                        XmlNode refNodeUrl;
                        refNodeUrl = RootNode.SelectSingleNode("NodeURL");

                        if (refNodeUrl != null)
                        {
                            strNavigationURL = ((XmlElement)refNodeUrl).GetAttribute("Url");

                            refStrBldFull = new StringBuilder();
                            // The node's own NodeData travels as BFValueID inside the encrypted
                            // query string.
                            refStrBldFull.AppendFormat("SessionID={0}&UserID={1}&Language={2}&BFValueID={3}&TenantName={4}",
                                                        SessionID, UserID, CurrentLanguage, strTreeNodeData, TenantName);

                            // Each Param needs isStatic, Name, and either ColumnName or Value. A
                            // missing attribute throws out of the whole tree build.
                            refURLXmlNodeList = refNodeUrl.SelectNodes("UrlParam/Param");

                            foreach (XmlNode xmlparm in refURLXmlNodeList)
                            {
                                if (xmlparm.Attributes.GetNamedItem("isStatic").Value.ToUpper() == "NO")
                                {
                                    // Possible to overwrite existence parameters
                                    strAlumnColumnName = xmlparm.Attributes.GetNamedItem("ColumnName").Value;
                                    // The leading // searches the whole owner document of the
                                    // record, not just this record. Parameters appended later with
                                    // an existing name are added again, not replaced.
                                    refStrBldFull.AppendFormat("&{0}={1}", xmlparm.Attributes.GetNamedItem("Name").Value, SearchRecord.SelectSingleNode("//" + strAlumnColumnName).InnerText);
                                }
                                else
                                {
                                    // Possible to overwrite existence parameters
                                    refStrBldFull.AppendFormat("&{0}={1}", xmlparm.Attributes.GetNamedItem("Name").Value, xmlparm.Attributes.GetNamedItem("Value").Value);
                                }
                            }

                            // For example, Url "Detail.aspx" with AppendToURL "&Tab=1" gives
                            // "Detail.aspx?Param=" followed by the encrypted text and then
                            // "&Tab=1".
                            strEncryptURL = refALNewS.EncryptURL(refStrBldFull.ToString());
                            // Unlike setURL, a ?Param= separator is inserted between the base URL
                            // and the encrypted query.
                            sbURL.AppendFormat("{0}?Param={1}{2}", strNavigationURL, strEncryptURL, ((XmlElement)refNodeUrl).GetAttribute("AppendToURL"));
                            TempRootNode.SetAttribute("NavigateUrl", sbURL.ToString());
                        }

                        AdditionalColumnNodeList = RootNode.SelectNodes("AdditionalColumns/Column");

                        if (AdditionalColumnNodeList != null)
                        {
                            foreach (XmlNode UseAdditionalColumns in AdditionalColumnNodeList)
                            {
                                str_AdditionColumnName = ((XmlElement)UseAdditionalColumns).GetAttribute("Name").Trim().ToUpper();
                                // The variable is reused here for the attribute name. From this
                                // point it no longer holds the NodeData column.
                                str_RootNodeNodeDataColumn = ((XmlElement)UseAdditionalColumns).GetAttribute("NodeAttributeName").Trim().ToUpper();

                                sb = new StringBuilder();
                                // The path starts at the record wrapper, not at the matched
                                // element. It therefore finds a value only where an element named
                                // ObjectName is a direct child of the wrapper, and then reads the
                                // first such element. For example, ObjectName ORDER and Name TOTAL
                                // read ORDER/TOTAL.
                                sb.AppendFormat("{0}/{1}", str_RootNodeObjectName, str_AdditionColumnName);
                                templateTextNode = SearchRecord.SelectSingleNode(sb.ToString());

                                if (templateTextNode != null)
                                {
                                    // The value goes into an attribute named by the upper-cased
                                    // NodeAttributeName, and a missing value adds no attribute.
                                    TempRootNode.SetAttribute(str_RootNodeNodeDataColumn, templateTextNode.InnerText);
                                }
                            }
                        }

                        //
                        // Copy All Attribute To Temporary Root Node
                        //
                        foreach (XmlNode copyAttributeNode in RootNode.Attributes)
                        {
                            // The configuration-only attributes are dropped. Everything else, such
                            // as Selectionmode, is copied verbatim onto the output node, and the
                            // copy runs after Text/NodeData, so a same-named attribute in the
                            // configuration overwrites them.
                            switch (copyAttributeNode.Name.Trim().ToUpper())
                            {
                                case "NODEDATACOLUMN":
                                case "TEXTDATACOLUMN":
                                case "OBJECTTYPE":
                                case "OBJECTNAME":
                                case "NAVIGATIONPATH":
                                case "DISPLAYSTATE":
                                case "SELECTED":
                                case "CURRENTNODEID":
                                case "PARENTNODEID":
                                    break;
                                default:
                                    TempRootNode.SetAttribute(copyAttributeNode.Name, copyAttributeNode.InnerText);
                                    break;

                            }
                        }

                        //
                        // Append Current Node Count ID To This Node
                        //
                        TempRootNode.SetAttribute("CurrentNodeID", NodeCountID.ToString());

                        //
                        // Append This Node To Parent
                        //

                        if (ParentNodeOfRoot == null)
                        {
                            // A node with no parent in the configuration tree hangs off the root
                            // TreeNode, whose CurrentNodeID is 1.
                            TempRootNode.SetAttribute("ParentNodeID", "1");
                            // An XmlDocument takes only one element, so this works once per
                            // document. A second node appended here would throw.
                            TreeOutputDoc.AppendChild(TempRootNode);
                        }
                        else
                        {
                            if (ParentNodeOfRoot.Attributes["CurrentNodeID"] != null)
                            {
                                // Children point to their parent's CurrentNodeID. A placeholder
                                // parent has none, so its record children point to the root ID 1.
                                TempRootNode.SetAttribute("ParentNodeID", ParentNodeOfRoot.Attributes["CurrentNodeID"].Value);
                            }
                            else
                            {
                                TempRootNode.SetAttribute("ParentNodeID", "1");
                            }

                            ParentNodeOfRoot.AppendChild(TempRootNode);
                        }
                    }

                    // 
                    // More Than One Search Result: remove the processed one and repeat for the next
                    // 
                    if (bMoreChildExisted)
                    {
                        // Removing the record already turned into a node is what moves the next
                        // recursive call on to the following sibling with the same ObjectName. The
                        // recursion ends once only one match is left, because GetSearchResultNode
                        // then returns false.
                        SearchResultNodeToRemove.ParentNode.RemoveChild(SearchResultNodeToRemove);
                        // The recursive call runs before this node's configured children below, so
                        // the node for the next match and its own children are built first.
                        PrepareTree(RootNode, TreeOutputDoc, ParentNodeOfRoot, SearchRecord, ref NodeCountID, AdditionalFieldInformationNode);
                    }
                }
                else if (ParentNodeOfRoot == null)
                {
                    // A configured node without ObjectName becomes a placeholder with no Text and
                    // no CurrentNodeID, and its children are built under it.
                    TempRootNode.SetAttribute("ParentNodeID", "1");
                    TreeOutputDoc.AppendChild(TempRootNode);
                }
                else
                {
                    if (ParentNodeOfRoot.Attributes["CurrentNodeID"] != null)
                    {
                        // This placeholder node takes its parent's ID. The parent passed in
                        // is a TempRootNode that may itself be only a placeholder.
                        TempRootNode.SetAttribute("ParentNodeID", ParentNodeOfRoot.Attributes["CurrentNodeID"].Value);
                    }
                    else
                    {
                        // Here a parent without an ID gives "0", whereas a node built from a
                        // record under such a parent gets "1".
                        TempRootNode.SetAttribute("ParentNodeID", "0");
                    }

                    ParentNodeOfRoot.AppendChild(TempRootNode);
                }

                //
                // Find Child Node And Add This Over To Output Document
                //
                foreach (XmlNode ChildNode in RootNode.SelectNodes("TreeNode"))
                {
                    // When an ObjectName was set but not found, TempRootNode was never attached,
                    // so the children built under it are dropped together with it.
                    PrepareTree(ChildNode, TreeOutputDoc, TempRootNode, SearchRecord, ref NodeCountID, AdditionalFieldInformationNode);
                }

            }
        }

        /// <summary>
        /// 
        /// This function returns formatted field value based on its fieldtype
        /// 
        /// </summary>
        /// <param name="FieldNode"></param>
        /// <param name="FieldValueNode"></param>
        /// <param name="str_FieldType"></param>
        /// <returns></returns>
        private string formatDataColumnValueUsingDataType(XmlNode FieldNode, XmlNode FieldValueNode, string str_FieldType)
        {
            // Formats one value by FieldType. DateTime and Date go through GetDateValue and the
            // date formatters, Float through the numeric formatter, and Currency through the
            // currency formatter with an optional currency code in front. Attributes on the Field
            // node override the Formats defaults for this call only.
            string strReturnValue = null;
            Formats objAlFormat = null;

            XmlNode objAmountNode = null;
            XmlNode objCurrencyNode = null;

            StringBuilder objStringBuilder = null;

            string strNumDecimalDigits = null;
            string strNumDecimalSeparator = null;
            string strNumGroupSeparator = null;

            string strCurrencyDecimalDigits = null;
            string strCurrencyDecimalSeparator = null;
            string strCurrencyGroupSeparator = null;
            string strAmountValue = null;

            objStringBuilder = new StringBuilder(20);
            
            // A new Formats object is loaded for each call, so column overrides set below never
            // leak into the next field.
            objAlFormat = new Formats(ALCommon.GetFormatXMLPath(TenantName));

            strReturnValue = FieldValueNode.InnerText;

            // The type names are matched case-sensitively. Any other value returns the raw inner
            // text unformatted.
            switch (str_FieldType)
            {
                case "DateTime":

                    // The date text is rebuilt from the DAY, MONTH and YEAR children before
                    // formatting. The raw inner text is not used.
                    strReturnValue = GetDateValue(FieldValueNode);

                    if (!string.IsNullOrEmpty(((XmlElement)FieldNode).GetAttribute("DateTimeFieldFormat")))
                    {
                        objAlFormat.ColumnDateTimeFieldFormat = ((XmlElement)FieldNode).GetAttribute("DateTimeFieldFormat");
                    }

                    strReturnValue = objAlFormat.FormatDateTimeField(strReturnValue, CustomCulture);

                    break;

                case "Date":

                    strReturnValue = GetDateValue(FieldValueNode);

                    if (!string.IsNullOrEmpty(((XmlElement)FieldNode).GetAttribute("DateFieldFormat")))
                    {
                        objAlFormat.ColumnDateFieldFormat = ((XmlElement)FieldNode).GetAttribute("DateFieldFormat");
                    }

                    strReturnValue = objAlFormat.FormatDateField(strReturnValue, CustomCulture);

                    break;

                case "Float":

                    strNumDecimalDigits = ((XmlElement)FieldNode).GetAttribute("NumberDecimalDigits");
                    strNumDecimalSeparator = ((XmlElement)FieldNode).GetAttribute("NumberDecimalSeparator");
                    strNumGroupSeparator = ((XmlElement)FieldNode).GetAttribute("NumberGroupSeparator");

                    if (!string.IsNullOrEmpty(strNumDecimalDigits))
                    {
                        objAlFormat.ColumnNumberDecimalDigits = strNumDecimalDigits;
                    }

                    if (!string.IsNullOrEmpty(strNumGroupSeparator))
                    {
                        objAlFormat.ColumnNumberGroupSeparator = strNumGroupSeparator;
                    }

                    if (!string.IsNullOrEmpty(strNumDecimalSeparator))
                    {
                        objAlFormat.ColumnNumberDecimalSeparator = strNumDecimalSeparator;
                    }

                    strReturnValue = objAlFormat.FormatNumericField(strReturnValue, CustomCulture);

                    break;

                case "Currency":

                    // AMOUNT and CURRENCY are children of the value element, not attributes.
                    objAmountNode = FieldValueNode.SelectSingleNode("AMOUNT");
                    objCurrencyNode = FieldValueNode.SelectSingleNode("CURRENCY");

                    if (objAmountNode != null)
                    {
                        strAmountValue = objAmountNode.InnerText;
                    }
                    else
                    {
                        // A missing AMOUNT is formatted as zero. The currency code, when present,
                        // is put in front with a space, for example "EUR 1,234.50".
                        strAmountValue = "0.00";
                    }

                    strCurrencyDecimalDigits = ((XmlElement)FieldNode).GetAttribute("NumberDecimalDigits");
                    strCurrencyDecimalSeparator = ((XmlElement)FieldNode).GetAttribute("NumberDecimalSeparator");
                    strCurrencyGroupSeparator = ((XmlElement)FieldNode).GetAttribute("NumberGroupSeparator");

                    if (!string.IsNullOrEmpty(strCurrencyDecimalDigits))
                    {
                        objAlFormat.ColumnCurrencyDecimalDigits = strCurrencyDecimalDigits;
                    }

                    if (!string.IsNullOrEmpty(strCurrencyDecimalSeparator))
                    {
                        objAlFormat.ColumnCurrencyDecimalSeparator = strCurrencyDecimalSeparator;
                    }

                    if (!string.IsNullOrEmpty(strCurrencyGroupSeparator))
                    {
                        objAlFormat.ColumnCurrencyGroupSeparator = strCurrencyGroupSeparator;
                    }

                    strReturnValue = objAlFormat.FormatCurrencyField(strAmountValue, CustomCulture);

                    if (objCurrencyNode != null)
                    {
                        objStringBuilder.AppendFormat("{0} {1}", objCurrencyNode.InnerText, strReturnValue);
                    }
                    else
                    {
                        objStringBuilder.Append(strReturnValue);
                    }

                    strReturnValue = objStringBuilder.ToString();
                    break;
                default:

                    break;
            }

            return strReturnValue;
        }

        /// <summary>
        ///      Returns the formatted value of the data column element of the tree node configuration
        /// </summary>
        /// <param name="RootNode"></param>
        /// <param name="AdditionalFieldInformationNode"></param>
        /// <param name="SearchResultNode"></param>
        /// <param name="AttributeName"></param>
        /// <returns></returns>
        private string GetFormattedDataColumnValue(XmlNode RootNode, XmlNode AdditionalFieldInformationNode, XmlNode SearchResultNode, string AttributeName)
        {
            // Reads the template from the child element named AttributeName and resolves it
            // through the public overload. A missing element or any exception gives an empty
            // string, which PrepareTree treats as no text.
            XmlNode DataColumnNode = null;
            string strDataColumnInfo = null;

            try
            {
                // The format text is the inner XML of a child element of the same name as the
                // attribute. It is used when the attribute itself is empty.
                DataColumnNode = RootNode.SelectSingleNode(AttributeName);

                if (DataColumnNode != null)
                {
                    // InnerXml keeps entity escapes such as &amp; in the template text.
                    strDataColumnInfo = DataColumnNode.InnerXml;
                    return GetFormattedDataColumnValue(strDataColumnInfo, AdditionalFieldInformationNode, SearchResultNode);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        ///      Returns the formatted display value using format, date and resource info
        /// </summary>
        /// <param name="str_TextDataColumnInfo"></param>
        /// <param name="AdditionalFieldInformationNode"></param>
        /// <param name="SearchResultNode"></param>
        /// <returns></returns>
        public string GetFormattedDataColumnValue(string str_TextDataColumnInfo, XmlNode AdditionalFieldInformationNode, XmlNode SearchResultNode)
        {
            // Resolves a template. Each $AL$name$AL$ token that names a configured Field is
            // replaced by that field's value from SearchResultNode, formatted by its FieldType.
            // Then each $ALRS$key$ALRS$ pair is replaced by a localised resource string.
            string[] strParts = null;

            StringBuilder ColNameXPath = null;
            StringBuilder TempValue = null;

            XmlNode adfield = null;

            string XPathToColumnValue = null;
            string str_FieldValue = null;
            string str_defaultvalue = null;
            string str_isDefaultFieldRequired = null;
            string str_FieldType = null;
            string str_DefaultValueFieldType = null;
            string str_DefaultValuenavigationpath = null;

            XmlNode tempnode = null;

            string strLocalizeDataTagInit = "$AL$";

            string strTempString = null;
            string strLocalizeMark = null;

            bool blnIsNULL = false;

            string[] strParms = { "$AL$" };

            try
            {
                ColNameXPath = new StringBuilder(100);
                TempValue = new StringBuilder(50);

                // Without field information the text is returned unchanged, $AL$ and $ALRS$
                // markers included.
                if (AdditionalFieldInformationNode != null)
                {
                    // For example "$AL$FIRST$AL$ $AL$LAST$AL$" splits into "FIRST", " " and
                    // "LAST". Parts that do not name a configured Field are skipped and left in
                    // the text as written.
                    strParts = str_TextDataColumnInfo.Split(strParms, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string colName in strParts)
                    {
                        str_FieldValue = null;
                        XPathToColumnValue = null;
                        ColNameXPath.Remove(0, ColNameXPath.Length);
                        TempValue.Remove(0, TempValue.Length);
                        // Every part is looked up, literal text between tokens included. A part
                        // that contains a double quote makes the expression invalid, and the
                        // exception is rethrown.
                        ColNameXPath.AppendFormat("Field[@Name=\"{0}\"]", colName);

                        adfield = AdditionalFieldInformationNode.SelectSingleNode(ColNameXPath.ToString());

                        if (adfield != null)
                        {
                            str_FieldType = ((XmlElement)adfield).GetAttribute("FieldType");
                            str_defaultvalue = ((XmlElement)adfield).GetAttribute("DefaultValue");
                            str_DefaultValuenavigationpath = ((XmlElement)adfield).GetAttribute("DefaultValueNavigationPath");
                            str_DefaultValueFieldType = ((XmlElement)adfield).GetAttribute("DefaultValueFieldType");
                            str_isDefaultFieldRequired = ((XmlElement)adfield).GetAttribute("UseTextDataAsDefault");

                            XPathToColumnValue = ((XmlElement)adfield).GetAttribute("NavigationPath");

                            // NavigationPath is an XPath relative to the search result element the
                            // template belongs to.
                            tempnode = SearchResultNode.SelectSingleNode(XPathToColumnValue);

                            if (tempnode != null)
                            {
                                str_FieldValue = tempnode.InnerText;

                                if (!string.IsNullOrEmpty(str_FieldValue))
                                {
                                    // Both the Field node and the value node go to the formatter,
                                    // so it can read per-field overrides.
                                    str_FieldValue = formatDataColumnValueUsingDataType(adfield, tempnode, str_FieldType);
                                }
                                else
                                {
                                    // With UseTextDataAsDefault set to true, one missing field
                                    // blanks the whole composed text. The caller then falls back
                                    // to the NodeData column value.
                                    if (string.Compare(str_isDefaultFieldRequired, "true", true) == 0)
                                    {
                                        return "";
                                    }
                                    else
                                    {
                                        blnIsNULL = true;
                                    }
                                }
                            }
                            else
                            {
                                if (string.Compare(str_isDefaultFieldRequired, "true", true) == 0)
                                {
                                    return "";
                                }
                                else
                                {
                                    blnIsNULL = true;
                                }
                            }

                            if (blnIsNULL)
                            {
                                // A default path is consulted only when the main value is missing
                                // or empty.
                                if (!string.IsNullOrEmpty(str_DefaultValuenavigationpath))
                                {
                                    tempnode = null;

                                    tempnode = SearchResultNode.SelectSingleNode(str_DefaultValuenavigationpath);

                                    if (tempnode != null)
                                    {
                                        str_defaultvalue = tempnode.InnerText;
                                        if (!string.IsNullOrEmpty(str_defaultvalue))
                                        {
                                            str_defaultvalue = formatDataColumnValueUsingDataType(adfield, tempnode, str_DefaultValueFieldType);
                                        }
                                    }
                                }
                                // DefaultValue is the fallback. A non-empty value found at
                                // DefaultValueNavigationPath overrides it and is formatted with
                                // DefaultValueFieldType.
                                str_FieldValue = str_defaultvalue;
                            }

                            // The flag is cleared so the next token starts fresh.
                            blnIsNULL = false;

                            // For the part FIRST the token is "$AL$FIRST$AL$".
                            TempValue.AppendFormat("{0}{1}{0}", strLocalizeDataTagInit, colName);

                            // Every occurrence of the $AL$name$AL$ token is replaced at once, so a
                            // column used twice is resolved only on its first pass.
                            str_TextDataColumnInfo = str_TextDataColumnInfo.Replace(TempValue.ToString(), str_FieldValue);
                        }
                    }

                    // Resource strings in the text to show
                    if (!string.IsNullOrEmpty(str_TextDataColumnInfo))
                    {
                        strLocalizeDataTagInit = "$ALRS$";
                        strTempString = str_TextDataColumnInfo;

                        // For each $ALRS$key$ALRS$ pair the key is looked up in the ALResource
                        // strings for the tenant. The scan then restarts on the rewritten text, so
                        // a stray single marker ends the loop without a replacement.
                        while (strTempString.IndexOf(strLocalizeDataTagInit) != -1)
                        {
                            strTempString = strTempString.Substring(strTempString.IndexOf(strLocalizeDataTagInit) + strLocalizeDataTagInit.Length);

                            if (strTempString.IndexOf(strLocalizeDataTagInit) != -1)
                            {
                                strLocalizeMark = strTempString.Substring(0, strTempString.IndexOf(strLocalizeDataTagInit));
                                TempValue.Remove(0, TempValue.Length);

                                TempValue.AppendFormat("{1}{0}{1}", strLocalizeMark, strLocalizeDataTagInit);
                                // One resource call replaces every copy of the same
                                // $ALRS$key$ALRS$.
                                str_TextDataColumnInfo = str_TextDataColumnInfo.Replace(TempValue.ToString(), Localization.GetString("ALResource", TenantName, strLocalizeMark));

                                strTempString = str_TextDataColumnInfo;
                            }
                        }
                    }
                }
            }
            catch (Exception Exception)
            {
                throw Exception;
            }

            return str_TextDataColumnInfo;
        }

        /// <summary>
        /// Builds "month day year" text, with " hour:minute:second" added when all three are
        /// present, from the children of the value node. MONTH and YEAR must exist once DAY does.
        /// </summary>
        private string GetDateValue(XmlNode FieldValueNode)
        {
            XmlNode dayNode = null;
            XmlNode monthNode = null;
            XmlNode yearNode = null;

            XmlNode hourNode = null;
            XmlNode minNode = null;
            XmlNode secNode = null;

            string strDate = null;
            string strMonth = null;
            string strYear = null;
            string strHour = null;
            string strMin = null;
            string strSec = null;

            StringBuilder objStringBuilder = null;

            objStringBuilder = new StringBuilder(50);

            dayNode = FieldValueNode.SelectSingleNode("DAY");

            // Without a DAY child the result is an empty string, which is then passed to the date
            // formatter.
            if (dayNode != null)
            {
                monthNode = FieldValueNode.SelectSingleNode("MONTH");
                yearNode = FieldValueNode.SelectSingleNode("YEAR");

                hourNode = FieldValueNode.SelectSingleNode("HOUR");
                minNode = FieldValueNode.SelectSingleNode("MINUTE");
                secNode = FieldValueNode.SelectSingleNode("SECOND");

                strDate = dayNode.InnerText;
                strMonth = monthNode.InnerText;
                strYear = yearNode.InnerText;

                if (hourNode != null)
                {
                    strHour = hourNode.InnerText;
                }

                if (minNode != null)
                {
                    strMin = minNode.InnerText;
                }

                if (secNode != null)
                {
                    strSec = secNode.InnerText;
                }
                //Add leading zeros if value is one digit because date format accept only two digits
                if (strDate.Trim().Length == 1)
                {
                    // Only single digits are padded. Longer values pass unchanged, and hour,
                    // minute and second are never padded.
                    strDate = "0" + strDate;
                }
                if (strMonth.Trim().Length == 1)
                {
                    strMonth = "0" + strMonth;
                }
                if (strYear.Trim().Length == 1)
                {
                    strYear = "0" + strYear;
                }
                if (string.IsNullOrEmpty(strHour) || string.IsNullOrEmpty(strMin) || string.IsNullOrEmpty(strSec))
                {
                    // The date comes out as "MM dd YY..." with single digits padded. For example
                    // DAY 5, MONTH 3, YEAR 2024 gives "03 05 2024". Time is added only when hour,
                    // minute and second are all present.
                    objStringBuilder.AppendFormat("{0} {1} {2}", strMonth, strDate, strYear);
                }
                else
                {
                    // The time parts are joined with colons as given, so 9, 5 and 0 give "9:5:0".
                    objStringBuilder.AppendFormat("{0} {1} {2} {3}:{4}:{5}", strMonth, strDate, strYear, strHour, strMin, strSec);
                }
            }

            return objStringBuilder.ToString();
        }

        #region GetSearchResultNode

        /// <summary>
        /// This method traverses and gets SearchResult Node for the ObjectName given
        /// </summary>
        /// <param name="tempSearchRecord"></param>
        /// <param name="ObjectName"></param>
        /// <returns></returns>
        private bool GetSearchResultNode(XmlNode SearchRecord, string ObjectName, ref XmlNode SearchResultElement)
        {
            // Returns, through the ref parameter, the first element named ObjectName found by
            // depth-first search under SearchRecord, or null. The return value says whether the
            // parent holding it has more than one such child.
            bool MoreChildExisted = false;
            //
            //Select All The Child Nodes Matching ObjectName
            //
            SearchResultElement = null;

            // A direct child is tried first. If none matches, the search goes depth first and
            // stops at the first subtree with a match, so matches in later subtrees are reached
            // only after the earlier ones have been removed.
            SearchResultElement = SearchRecord.SelectSingleNode(ObjectName);

            if (SearchResultElement == null)
            {
                foreach (XmlNode child in SearchRecord.ChildNodes)
                {
                    // The flag comes from the subtree that produced the match. If no child
                    // matches, it holds the last child's false.
                    MoreChildExisted = GetSearchResultNode(child, ObjectName, ref SearchResultElement);

                    if (SearchResultElement != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                // This counts siblings under the same parent only. Matches elsewhere in the record
                // do not set the flag.
                if (SearchRecord.SelectNodes(ObjectName).Count > 1)
                {
                    MoreChildExisted = true;
                }
            }

            return MoreChildExisted;
        }

        #endregion GetSearchResultNode

        #endregion GenerateTreeBySearch

        #region GenerateTreeInputXml

        /// <summary>
        /// Prepares the search input XML from the entity facet configuration
        /// </summary>
        /// <param name="ConfigurationXml"></param>
        /// <param name="SearchInputXml"></param>
        public void PrepareNSearchInputXml(ref XmlDocument ConfigurationXml, out XmlDocument SearchInputXml)
        {
            // Builds a SEARCH request from ENTITYFACETCONFIGURATION/SEARCHTARGET: target and type,
            // facet flag, session, authorisation, and a TARGETENTITY with a select list, optional
            // sort, filters and relationship select lists. Without SEARCHTARGET only SESSIONINFO
            // and AUTHORIZATIONREQUIRED are emitted.
            XmlNode SearchTargetInformation = null;
            XmlNode NodeTargetEntity = null;
            XmlNode NodeDisplayLayout = null;

            XmlElement NSearch = null;
            XmlElement TargetObject = null;
            XmlElement TargetObjectType = null;
            XmlElement NSessionInfo = null;
            XmlElement AuthorizationRequired = null;
            XmlElement TargetEntity = null;
            XmlElement PrivilegeName = null;
            XmlElement SelectList = null;
            XmlElement Expression = null;
            XmlElement FieldName = null;
            XmlElement tmp_Alias = null;
            XmlElement SortList = null;
            XmlElement SortExpression = null;
            XmlElement SortOrder = null;
            XmlElement ColumnName = null;
            XmlElement FilterList = null;
            XmlElement Relationship = null;
            XmlElement FilterCombination = null;
            XmlElement SearchAllFacets = null;

            int FilterCount = 0;

            SearchInputXml = new XmlDocument();

            //
            //Root Node - SEARCH
            //
            NSearch = SearchInputXml.CreateElement("SEARCH");
            SearchInputXml.AppendChild(NSearch);
            SearchTargetInformation = ConfigurationXml.SelectSingleNode("/ENTITYFACETCONFIGURATION/SEARCHTARGET");


            //
            //TargetObject - TARGETOBJECT Node
            //
            TargetObject = SearchInputXml.CreateElement("TARGETOBJECT");

            // TARGETOBJECT is created above but appended only when SEARCHTARGET exists.
            if (SearchTargetInformation != null)
            {
                if (SearchTargetInformation.Attributes.GetNamedItem("ObjectName") != null)
                {
                    // Object name, type and facet flag are upper-cased. A missing attribute leaves
                    // its element empty.
                    TargetObject.InnerText = (SearchTargetInformation.Attributes.GetNamedItem("ObjectName").Value).ToUpper();
                }

                NSearch.AppendChild(TargetObject);
                //
                //TargetObjectType - TARGETOBJECTTYPE Node
                //
                TargetObjectType = SearchInputXml.CreateElement("TARGETOBJECTTYPE");

                if (SearchTargetInformation.Attributes.GetNamedItem("ObjectType") != null)
                {
                    TargetObjectType.InnerText = (SearchTargetInformation.Attributes.GetNamedItem("ObjectType").Value).ToUpper();
                }

                NSearch.AppendChild(TargetObjectType);

                //
                //SEARCHALLFACETS Node
                //
                SearchAllFacets = SearchInputXml.CreateElement("SEARCHALLFACETS");

                if (SearchTargetInformation.Attributes.GetNamedItem("SearchAllFacets") != null)
                {
                    SearchAllFacets.InnerText = (SearchTargetInformation.Attributes.GetNamedItem("SearchAllFacets").Value).ToUpper();
                }

                NSearch.AppendChild(SearchAllFacets);
            }

            //
            //Session - SESSIONINFO Node
            //
            NSessionInfo = SearchInputXml.CreateElement("SESSIONINFO");

            NSessionInfo.SetAttribute("TenantName", TenantName);
            NSessionInfo.SetAttribute("UserID", UserID.ToString());
            NSessionInfo.SetAttribute("Language", CurrentLanguage);
            NSessionInfo.SetAttribute("SessionID", SessionID.ToString());

            NSearch.AppendChild(NSessionInfo);

            //
            //Authorization - AUTHORIZATIONREQUIRED
            //
            AuthorizationRequired = SearchInputXml.CreateElement("AUTHORIZATIONREQUIRED");
            // Authorization is always off, and the privilege is always READ.
            AuthorizationRequired.InnerText = "FALSE";

            NSearch.AppendChild(AuthorizationRequired);

            if (SearchTargetInformation != null)
            {
                NodeDisplayLayout = SearchTargetInformation.SelectSingleNode("DISPLAYLAYOUT");
                if (NodeDisplayLayout != null)
                {
                    //
                    //TargetEntity - TARGETENTITY Node
                    //
                    TargetEntity = SearchInputXml.CreateElement("TARGETENTITY");
                    PrivilegeName = SearchInputXml.CreateElement("PRIVILEGENAME");
                    PrivilegeName.InnerText = "READ";
                    SelectList = SearchInputXml.CreateElement("SELECTLIST");
                    // FIELD elements without a Name are skipped. Each kept field is sent with the
                    // same upper-cased text as both FIELDNAME and ALIAS.
                    foreach (XmlElement DisplayFields in NodeDisplayLayout.SelectNodes("TARGETOBJECT/FIELD"))
                    {
                        if (DisplayFields.Attributes.GetNamedItem("Name") != null)
                        {
                            Expression = SearchInputXml.CreateElement("EXPRESSION");
                            SelectList.AppendChild(Expression);
                            FieldName = SearchInputXml.CreateElement("FIELDNAME");
                            FieldName.InnerText = (DisplayFields.Attributes.GetNamedItem("Name").Value).ToUpper();
                            Expression.AppendChild(FieldName);
                            tmp_Alias = SearchInputXml.CreateElement("ALIAS");
                            tmp_Alias.InnerText = (DisplayFields.Attributes.GetNamedItem("Name").Value).ToUpper();
                            Expression.AppendChild(tmp_Alias);
                        }
                    }
                    TargetEntity.AppendChild(PrivilegeName);
                    TargetEntity.AppendChild(SelectList);
                    //
                    //SortColumn - SORTLIST Node
                    //
                    if (SearchTargetInformation.Attributes["IsSorted"] != null && SearchTargetInformation.Attributes["IsSorted"].Value.ToUpper() == "TRUE" && SearchTargetInformation.Attributes["SortColumn"] != null && SearchTargetInformation.Attributes["SortColumn"].Value != "")
                    {
                        // A SORTLIST is sent only when IsSorted is TRUE in any case and SortColumn
                        // is non-empty.
                        SortList = SearchInputXml.CreateElement("SORTLIST");
                        SortExpression = SearchInputXml.CreateElement("SORTEXPRESSION");
                        SortOrder = SearchInputXml.CreateElement("SORTORDER");
                        ColumnName = SearchInputXml.CreateElement("COLUMNNAME");
                        // The column name is sent as written, not upper-cased.
                        ColumnName.InnerText = (SearchTargetInformation.Attributes["SortColumn"].Value).ToString();
                        // The sort order is DESC unless SortOrder is exactly ASC, ignoring case.
                        if (SearchTargetInformation.Attributes["SortOrder"] == null || SearchTargetInformation.Attributes["SortOrder"].Value.ToUpper() != "ASC")
                        {
                            // The value is not trimmed, so "asc" gives ASC but "Asc " with a
                            // trailing space gives DESC.
                            SortOrder.InnerText = "DESC";
                        }
                        else
                        {
                            SortOrder.InnerText = "ASC";
                        }
                        SortExpression.AppendChild(ColumnName);
                        SortExpression.AppendChild(SortOrder);
                        SortList.AppendChild(SortExpression);
                        TargetEntity.AppendChild(SortList);
                    }

                    FilterList = SearchInputXml.CreateElement("FILTERLIST");
                    NodeTargetEntity = SearchTargetInformation.SelectSingleNode("SEARCHFILTERS/TARGETOBJECT");
                    if (NodeTargetEntity != null)
                    {
                        FilterCount = 0;
                        string Combination = null;
                        string RelationShip = null;
                        Combination = "(";
                        // The // axis collects FILTER elements anywhere in the document, not only
                        // under TARGETOBJECT. RelationShip keeps its last value for later filters
                        // whose parent has none.
                        foreach (XmlNode FilterNode in SearchTargetInformation.SelectNodes("//FILTER"))
                        {
                            // Only FILTER elements with a FILTERVALUE/VALUE child are sent. The
                            // count advances only for those, so FILTERID values stay consecutive.
                            if (FilterNode.SelectSingleNode("FILTERVALUE/VALUE") != null && FilterNode.SelectSingleNode("FILTERVALUE/VALUE").InnerText != null)
                            {
                                if (FilterNode.ParentNode.Attributes.GetNamedItem("RelationShipName") != null)
                                {
                                    RelationShip = FilterNode.ParentNode.Attributes.GetNamedItem("RelationShipName").Value.ToString();
                                }

                                // FilterCount becomes the FILTERID, so the IDs run 0, 1, 2 in the
                                // same order as the combination text.
                                PrepareFilterNode(FilterNode, ref SearchInputXml, FilterCount, RelationShip, out Expression);
                                FilterList.AppendChild(Expression);
                                if (FilterCount > 0)
                                {
                                    // For example three filters give "((0)and(1)and(2))". The
                                    // combination is added only when there are two or more
                                    // filters.
                                    Combination = Combination + "and(" + FilterCount + ")";
                                }
                                else
                                {
                                    Combination = Combination + "(" + FilterCount + ")";
                                }
                                FilterCount = FilterCount + 1;
                            }
                        }
                        Combination = Combination + ")";
                        FilterCombination = SearchInputXml.CreateElement("FILTERCOMBINATION");
                        FilterCombination.InnerText = Combination;
                        if (FilterCount > 1)
                        {
                            FilterList.AppendChild(FilterCombination);
                        }
                    }
                    // FILTERLIST is appended whenever DISPLAYLAYOUT exists. It is empty when
                    // SEARCHFILTERS/TARGETOBJECT is missing.
                    TargetEntity.AppendChild(FilterList);
                    NSearch.AppendChild(TargetEntity);

                    //
                    //Related Filter - Relationship Node
                    //
                    if (NodeDisplayLayout != null)
                    {
                        // RELATEDFILTERS are read from DISPLAYLAYOUT, not from SEARCHFILTERS, and
                        // entries without RelationShipName are skipped.
                        foreach (XmlNode ObjectInRelation in NodeDisplayLayout.SelectNodes("RELATEDFILTERS"))
                        {
                            if (ObjectInRelation.Attributes.GetNamedItem("RelationShipName") != null)
                            {
                                Relationship = SearchInputXml.CreateElement("RELATIONSHIP");
                                Relationship.SetAttribute("NAME", ObjectInRelation.Attributes.GetNamedItem("RelationShipName").Value);
                                SelectList = SearchInputXml.CreateElement("SELECTLIST");
                                foreach (XmlNode RelatedObject in ObjectInRelation.SelectNodes("FIELD"))
                                {
                                    Expression = SearchInputXml.CreateElement("EXPRESSION");
                                    SelectList.AppendChild(Expression);
                                    FieldName = SearchInputXml.CreateElement("FIELDNAME");
                                    // Here every FIELD must have a Name. A missing one throws.
                                    FieldName.InnerText = (RelatedObject.Attributes.GetNamedItem("Name").Value).ToUpper();
                                    Expression.AppendChild(FieldName);
                                    tmp_Alias = SearchInputXml.CreateElement("ALIAS");
                                    tmp_Alias.InnerText = (RelatedObject.Attributes.GetNamedItem("Name").Value).ToUpper();
                                    Expression.AppendChild(tmp_Alias);
                                }

                                Relationship.AppendChild(SelectList);
                                TargetEntity.AppendChild(Relationship);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a TreeNodes document from an entity facet configuration and a search result
        /// document. It holds a root node titled from the configuration, then either a flat list of
        /// results or a hierarchy built from mapping paths, plus optional related-entity nodes. A
        /// null input leaves TreeInputDoc empty.
        /// </summary>
        public void GenerateTreeInputXml(ref XmlDocument ConfigurationXml, ref XmlDocument SearchOutputDocument, out XmlDocument TreeInputDoc, string SelectionMode)
        {
            string Text = null;
            string Value = null;

            string strDisplayText = null;
            string strDisplayValue = null;
            string strTreeObject = null;
            string strHierarchyRelationShipType = null;
            string strHierarchyMappingPathField = null;
            string strRelatedMappingPath = null;
            string strHierarchySeperator = null;
            string strHierarchyTreeLevelField = null;
            string strHierarchyLevelRootValue = "0";

            string strHierarchyRelatedEntityName = null;
            string strTreeTitle = null;
            string strRelationShipName = null;
            string strIncludeRelatedEntityInHierarchy = "False";

            bool IsHierarchyEnabled = false;
            string strDisplayValuSource;
            XmlNode DisplayValueNode;
            XmlNode DisplayValue;
            XmlNode DisplayText;
            XmlNode DisplayValu;
            XmlNode HierarchyInfoNode;
            XmlElement treeInputElement;
            XmlElement treeInputNode;
            XmlElement treeInputChild;
            XPathNavigator HierarchyNavigator = null;

            // A new document is returned in every case. Callers must check for a missing document
            // element.
            TreeInputDoc = new XmlDocument();

            #region
            if (SearchOutputDocument != null)
            {
                if (ConfigurationXml != null)
                {
                    // The mode is stored on the instance and reused by later calls that pass none.
                    if (SelectionMode != null && SelectionMode != "")
                        str_SelectionMode = SelectionMode;

                    // SEARCHTARGET and its ObjectName are required. The name is used in XPaths as
                    // the record element name.
                    strTreeObject = ConfigurationXml.SelectSingleNode("/ENTITYFACETCONFIGURATION/SEARCHTARGET").Attributes.GetNamedItem("ObjectName").Value.ToString();
                    HierarchyInfoNode = ConfigurationXml.SelectSingleNode("//HIERARCHYINFO");
                    if (HierarchyInfoNode != null)
                    {
                        if (HierarchyInfoNode.Attributes.GetNamedItem("IsHierarchical") != null)
                        {
                            // Only "true" or "false" text is accepted here. Anything else throws a
                            // FormatException.
                            IsHierarchyEnabled = Convert.ToBoolean(HierarchyInfoNode.Attributes.GetNamedItem("IsHierarchical").Value);
                        }
                    }
                    DisplayValueNode = ConfigurationXml.SelectSingleNode("ENTITYFACETCONFIGURATION/HIERARCHYDETAILS/DISPLAYVALUES");

                    if (DisplayValueNode != null)
                    {
                        if (DisplayValueNode.Attributes.GetNamedItem("Source") != null)
                        {
                            strDisplayValuSource = DisplayValueNode.Attributes.GetNamedItem("Source").Value.ToString();
                            // Source names a child element after upper-casing, so Source="Target"
                            // selects TARGET. That child, with its DISPLAYTEXT and DISPLAYVALUE,
                            // must exist.
                            DisplayValue = DisplayValueNode.SelectSingleNode(strDisplayValuSource.ToUpper());
                            DisplayText = DisplayValue.SelectSingleNode("DISPLAYTEXT");
                            DisplayValu = DisplayValue.SelectSingleNode("DISPLAYVALUE");
                            if (DisplayText.Attributes.GetNamedItem("Name") != null && DisplayValu.Attributes.GetNamedItem("Name") != null)
                            {
                                // Both names are upper-cased. If either Name attribute is missing,
                                // both stay null.
                                strDisplayText = DisplayText.Attributes.GetNamedItem("Name").Value.ToUpper();
                                strDisplayValue = DisplayValu.Attributes.GetNamedItem("Name").Value.ToUpper();
                            }
                        }
                    }

                    treeInputElement = TreeInputDoc.CreateElement("TreeNodes");
                    TreeInputDoc.AppendChild(treeInputElement);

                    treeInputNode = TreeInputDoc.CreateElement("TreeNode");
                    // The root's NodeData is the ObjectName. PrepareRelatedEntityNodeInHierarchy
                    // relies on this to skip the root.
                    treeInputNode.SetAttribute("NodeData", ConfigurationXml.SelectSingleNode("//SEARCHTARGET").Attributes.GetNamedItem("ObjectName").Value);

                    if (!string.IsNullOrEmpty(ConfigurationXml.CreateNavigator().SelectSingleNode("//SEARCHTARGET").GetAttribute("TreeTitleID", "")))
                    {
                        // Title precedence: a TreeTitleID is looked up as a resource, otherwise
                        // TreeTitle is used as written, otherwise the ObjectName.
                        strHierarchyRelatedEntityName = ConfigurationXml.CreateNavigator().SelectSingleNode("//SEARCHTARGET").GetAttribute("TreeTitleID", "");
                        strTreeTitle = Localization.GetString("ALResource", TenantName, strHierarchyRelatedEntityName);
                        treeInputNode.SetAttribute("Text", strTreeTitle);
                    }
                    else if (!string.IsNullOrEmpty(ConfigurationXml.CreateNavigator().SelectSingleNode("//SEARCHTARGET").GetAttribute("TreeTitle", "")))
                    {
                        strTreeTitle = ConfigurationXml.CreateNavigator().SelectSingleNode("//SEARCHTARGET").GetAttribute("TreeTitle", "");
                        treeInputNode.SetAttribute("Text", strTreeTitle);
                    }
                    else
                    {
                        treeInputNode.SetAttribute("Text", ConfigurationXml.SelectSingleNode("//SEARCHTARGET").Attributes.GetNamedItem("ObjectName").Value);
                    }

                    // The root is marked to show expanded. Result nodes get only NodeData, Text
                    // and Selectionmode.
                    treeInputNode.SetAttribute("ShowExpanded", "true");
                    treeInputElement.AppendChild(treeInputNode);

                    //
                    // Non hierarchical results are listed directly under the root node
                    //
                    if (!IsHierarchyEnabled)
                    {
                        // strDisplayText is the source of NodeData and strDisplayValue the source
                        // of Text. The two names are swapped against their use.
                        foreach (XmlNode SOON in SearchOutputDocument.SelectNodes("//" + strDisplayText.ToUpper()))
                        {
                            treeInputChild = TreeInputDoc.CreateElement("TreeNode");

                            Value = SOON.InnerText;

                            // The shown value is read from a sibling of the matched element, named
                            // by the display value field.
                            Text = SOON.ParentNode.SelectSingleNode(strDisplayValue).InnerText;

                            // The local Text goes in as NodeData and Value as the shown text, so
                            // the DISPLAYVALUE field becomes NodeData and the DISPLAYTEXT field
                            // becomes Text, the same as in PrepareChildNodes.
                            PrepareTreeNode(Text, Value, ref TreeInputDoc, out treeInputChild);

                            treeInputNode.AppendChild(treeInputChild);
                        }
                    }
                    else
                    {
                        strHierarchyLevelRootValue = "0" ; //default value
                        if (HierarchyInfoNode != null)
                        {
                            if (HierarchyInfoNode.Attributes.GetNamedItem("RelationShipType") != null)
                            {
                                // Only SELFHIERARCHICAL and ENTITYFACET build children. Any other
                                // type, or none, leaves just the root node.
                                strHierarchyRelationShipType = HierarchyInfoNode.Attributes.GetNamedItem("RelationShipType").Value.ToUpper();
                            }
                            if (HierarchyInfoNode.Attributes.GetNamedItem("RootLevel") != null)
                            {
                                strHierarchyLevelRootValue = HierarchyInfoNode.Attributes.GetNamedItem("RootLevel").Value.ToUpper();
                            }
                        }
                        switch (strHierarchyRelationShipType)
                        {
                            case "SELFHIERARCHICAL":
                                if (HierarchyInfoNode.SelectSingleNode("MAPPINGPATHFIELDNAME") != null)
                                {
                                    strHierarchyMappingPathField = HierarchyInfoNode.SelectSingleNode("MAPPINGPATHFIELDNAME").InnerText;
                                }
                                if (HierarchyInfoNode.SelectSingleNode("TREELEVELFIELDNAME") != null)
                                {
                                    strHierarchyTreeLevelField = HierarchyInfoNode.SelectSingleNode("TREELEVELFIELDNAME").InnerText;
                                }
                                if (HierarchyInfoNode.SelectSingleNode("SEPERATOR") != null)
                                {
                                    strHierarchySeperator = HierarchyInfoNode.SelectSingleNode("SEPERATOR").InnerText;
                                }
                                else
                                {
                                    strHierarchySeperator = "$";
                                }

                                // The INCLUDERELATEDENTITYINHIERARCHY element must contain "true",
                                // in any case, to enable related nodes.
                                HierarchyNavigator = ConfigurationXml.CreateNavigator().SelectSingleNode("ENTITYFACETCONFIGURATION/HIERARCHYDETAILS/DISPLAYVALUES/INCLUDERELATEDENTITYINHIERARCHY");

                                if (HierarchyNavigator != null && HierarchyNavigator.Value.ToUpper() == "TRUE")
                                {
                                     strIncludeRelatedEntityInHierarchy = "True";
                                }

                                // Roots are records whose tree-level field equals RootLevel
                                // (default "0").
                                foreach (XmlNode RootNode in SearchOutputDocument.SelectNodes("//" + strTreeObject + "[" + strHierarchyTreeLevelField + "/text()='" + strHierarchyLevelRootValue + "']"))
                                {
                                    Text = "";
                                    Value = "";
                                    if (RootNode.SelectSingleNode(strDisplayText) != null)
                                    {
                                        Value = RootNode.SelectSingleNode(strDisplayText).InnerText;
                                    }
                                    if (RootNode.SelectSingleNode(strDisplayValue) != null)
                                    {
                                        Text = RootNode.SelectSingleNode(strDisplayValue).InnerText;
                                    }
                                    PrepareTreeNode(Text, Value, ref TreeInputDoc, out treeInputChild);

                                    treeInputNode.AppendChild(treeInputChild);

                                    // Children are attached under this record's node by matching
                                    // the mapping path field.
                                    PrepareChildNodes  (RootNode, treeInputChild, ref SearchOutputDocument, ref TreeInputDoc, strTreeObject, strDisplayText, strDisplayValue, strHierarchyMappingPathField, strHierarchySeperator);
                                }
                                if (strIncludeRelatedEntityInHierarchy == "True")
                                {
                                    // Related-entity nodes are added after the whole hierarchy is
                                    // built, under every node except the root.
                                    PrepareRelatedEntityNodeInHierarchy(ConfigurationXml, SearchOutputDocument, ref TreeInputDoc, strTreeObject, strDisplayValue);
                                }
                                break;
                            case "ENTITYFACET":
                                if (HierarchyInfoNode.SelectSingleNode("MAPPINGPATHFIELDNAME") != null)
                                {
                                    strHierarchyMappingPathField = HierarchyInfoNode.SelectSingleNode("MAPPINGPATHFIELDNAME").InnerText;
                                }
                                if (HierarchyInfoNode.SelectSingleNode("TREELEVELFIELDNAME") != null)
                                {
                                    strHierarchyTreeLevelField = HierarchyInfoNode.SelectSingleNode("TREELEVELFIELDNAME").InnerText;
                                }
                                if (HierarchyInfoNode.SelectSingleNode("SEPERATOR") != null)
                                {
                                    strHierarchySeperator = HierarchyInfoNode.SelectSingleNode("SEPERATOR").InnerText;
                                }
                                else
                                {
                                    // Only the first character of the separator is checked when
                                    // trimming below, while Split splits on each of its
                                    // characters.
                                    strHierarchySeperator = "$";
                                }

                                if (HierarchyInfoNode.SelectSingleNode("RELATIONSHIPNAME") != null)
                                {
                                    // The relationship name is upper-cased, while the mapping
                                    // field name is used as written.
                                    strRelationShipName = HierarchyInfoNode.SelectSingleNode("RELATIONSHIPNAME").InnerText.ToUpper();
                                }
                                // Calculate the depth of each hierarchy level
                                foreach (XmlNode DepthNode in SearchOutputDocument.SelectNodes("//" + strHierarchyMappingPathField))
                                {
                                    // The mapping path must not be empty. A leading or trailing
                                    // separator is removed before the depth is counted, for
                                    // example "$1$4$9$" becomes "1$4$9", which gives LEVEL 2.
                                    char c = DepthNode.InnerText[0];
                                    //To identify whether the first letter in Mapping path  is seperator character like $.If it is the case first letter will be removed
                                    if (c.Equals(strHierarchySeperator.ToCharArray().GetValue(0)))
                                    {
                                        // Mapping fields are found anywhere in the result document
                                        // and rewritten in place, so the trimmed paths are what
                                        // PrepareChildNodes compares later.
                                        DepthNode.InnerText = DepthNode.InnerText.Remove(0, 1);
                                    }
                                    // A path that was only a separator is empty at this point, and
                                    // reading its last character throws.
                                    char c1 = DepthNode.InnerText[DepthNode.InnerText.Length - 1];

                                    //To identify whether the last letter in Mapping path  is seperator character like $.if it is the case last  letter will be removed
                                    if (c1.Equals(strHierarchySeperator.ToCharArray().GetValue(0)))
                                    {
                                        DepthNode.InnerText = DepthNode.InnerText.Remove((DepthNode.InnerText.Length - 1), 1);
                                    }
                                    string[] strDepth = DepthNode.InnerText.Split(strHierarchySeperator.ToCharArray());
                                    // LEVEL is added to the grandparent of the mapping field, the
                                    // record that holds the relationship element.
                                    XmlElement xelDepth = (XmlElement)DepthNode.ParentNode.ParentNode;
                                    XmlElement elDepth = SearchOutputDocument.CreateElement("LEVEL");
                                    elDepth.InnerText = Convert.ToString(strDepth.Length - 1);
                                    xelDepth.AppendChild(elDepth);

                                }
                                // Roots are selected the same way as in the self-hierarchical
                                // case, after the LEVEL elements have been added.
                                foreach (XmlNode RootNode in SearchOutputDocument.SelectNodes("//" + strTreeObject + "[" + strHierarchyTreeLevelField + "/text()='" + strHierarchyLevelRootValue + "']"))
                                {
                                    Text = "";
                                    Value = "";
                                    if (RootNode.SelectSingleNode(strDisplayText) != null)
                                    {
                                        Value = RootNode.SelectSingleNode(strDisplayText).InnerText;
                                    }
                                    if (RootNode.SelectSingleNode(strDisplayValue) != null)
                                    {
                                        Text = RootNode.SelectSingleNode(strDisplayValue).InnerText;
                                    }
                                    PrepareTreeNode(Text, Value, ref TreeInputDoc, out treeInputChild);

                                    treeInputNode.AppendChild(treeInputChild);

                                    // For entity facets the mapping path is read through the
                                    // relationship element, for example "REL/PATH".
                                    strRelatedMappingPath = strRelationShipName + "/" + strHierarchyMappingPathField;

                                    PrepareChildNodes(RootNode, treeInputChild, ref SearchOutputDocument, ref TreeInputDoc, strTreeObject, strDisplayText, strDisplayValue, strRelatedMappingPath, strHierarchySeperator);
                                }
                                break;
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Creates a TreeNode with NodeData, Text and the instance selection mode, without
        /// attaching it. The caller appends it.
        /// </summary>
        private void PrepareTreeNode(string NodeData, string DisplayText, ref XmlDocument TreeXmlDocument, out XmlElement TreeNode)
        {
            TreeNode = TreeXmlDocument.CreateElement("TreeNode");
            TreeNode.SetAttribute("NodeData", NodeData);
            TreeNode.SetAttribute("Text", DisplayText);
            TreeNode.SetAttribute("Selectionmode", str_SelectionMode);
        }
        /// <summary>
        /// Recursively attaches child records under ParentTreeNode by mapping path. With separator
        /// "$" and parent path "1$4", the search text is "$1$4$". A child path "1$4$9" becomes
        /// "$1$4$9", which contains it, and has three segments against two, so it is a direct
        /// child. "1$4$9$12" also matches but is added when 9 is processed. The parent's own "$1$4"
        /// does not match.
        /// </summary>
        private void PrepareChildNodes(XmlNode ParentObjectNode, XmlNode ParentTreeNode, ref XmlDocument SearchOutputXmlDoc, ref XmlDocument TreeXmlDocument, string ObjectName, string DisplayText, string AssociatedValue, string MappingPath, string Seperator)
        {
            string strDisplayText = null;
            string strDisplayValue = null;
            string[] strChildNodeArr = null;
            string[] strParentNodeArr = null;

            XmlElement treeElement = null;
            // The concat puts a separator in front of each path, so containment of "$parent$" also
            // matches paths that begin with the parent.
            if (SearchOutputXmlDoc.SelectNodes("//" + ObjectName + "/" + MappingPath + "[contains(concat('" + Seperator + "',.) ," + ALXmlUtil.GetXpathValueString(Seperator + ParentObjectNode.SelectSingleNode(MappingPath).InnerText + Seperator) + ")]").Count>0)
            {
                // The parent record must have the mapping path element, or InnerText is read from
                // null and the call throws.
                strParentNodeArr = ParentObjectNode.SelectSingleNode(MappingPath).InnerText.Split(Seperator.ToCharArray());
                foreach (XmlNode ChildObjectNode in SearchOutputXmlDoc.SelectNodes("//" + ObjectName + "[" + MappingPath + "[contains(concat('" + Seperator + "',.) ," + ALXmlUtil.GetXpathValueString(Seperator + ParentObjectNode.SelectSingleNode(MappingPath).InnerText + Seperator) + ")]]"))
                {
                    strDisplayText = "";
                    strDisplayValue = "";
                    strChildNodeArr = ChildObjectNode.SelectSingleNode(MappingPath).InnerText.Split(Seperator.ToCharArray());
                    // Only paths with exactly one more segment than the parent are direct
                    // children. Deeper ones are added by the recursion.
                    if (strParentNodeArr.Length + 1 == strChildNodeArr.Length)
                    {
                        // Fields missing on a child record give empty strings rather than an
                        // error.
                        if (ChildObjectNode.SelectSingleNode(DisplayText) != null)
                        {
                            strDisplayText = ChildObjectNode.SelectSingleNode(DisplayText).InnerText;
                        }
                        if (ChildObjectNode.SelectSingleNode(AssociatedValue) != null)
                        {
                            strDisplayValue = ChildObjectNode.SelectSingleNode(AssociatedValue).InnerText;
                        }

                        PrepareTreeNode(strDisplayValue, strDisplayText, ref TreeXmlDocument, out treeElement);
                        ParentTreeNode.AppendChild(treeElement);
                        PrepareChildNodes(ChildObjectNode, treeElement, ref SearchOutputXmlDoc, ref TreeXmlDocument, ObjectName, DisplayText, AssociatedValue, MappingPath, Seperator);
                    }

                }
            }
        }

        /// <summary>
        /// Builds one FILTER from FILTERID, EXPRESSION from Name, OPERATOR upper-cased or EQUALTO,
        /// EXPRESSIONVALUE from FILTERVALUE/VALUE, the case flag, and RELATIONSHIPNAME when one is
        /// given. The Name attribute is required.
        /// </summary>
        private void PrepareFilterNode(XmlNode FilterNode, ref XmlDocument SearchInputXmlDoc, int FilterCount, string RelationShip, out XmlElement NSearchFilterNode)
        {
            XmlElement FilterID = null;
            XmlElement Expression = null;
            XmlElement Operator = null;
            XmlElement ExpressionValue = null;
            XmlElement IsCaseSensitive = null;
            XmlElement RelationShipName = null;


            NSearchFilterNode = SearchInputXmlDoc.CreateElement("FILTER");

            FilterID = SearchInputXmlDoc.CreateElement("FILTERID");

            FilterID.InnerText = FilterCount.ToString();
            NSearchFilterNode.AppendChild(FilterID);

            Expression = SearchInputXmlDoc.CreateElement("EXPRESSION");
            Expression.InnerText = FilterNode.Attributes.GetNamedItem("Name").Value.ToString();
            NSearchFilterNode.AppendChild(Expression);
            Operator = SearchInputXmlDoc.CreateElement("OPERATOR");
            if (FilterNode.Attributes.GetNamedItem("Operator") != null)
            {
                Operator.InnerText = FilterNode.Attributes.GetNamedItem("Operator").Value.ToString().ToUpper();
            }
            else
            {
                Operator.InnerText = "EQUALTO";
            }
            NSearchFilterNode.AppendChild(Operator);
            ExpressionValue = SearchInputXmlDoc.CreateElement("EXPRESSIONVALUE");
            // FILTERVALUE/VALUE is required. The caller passes only filters that have it.
            ExpressionValue.InnerText = FilterNode.SelectSingleNode("FILTERVALUE/VALUE").InnerText;
            NSearchFilterNode.AppendChild(ExpressionValue);

            // The element name is used as written, and the back end is expected to read it that
            // way.
            IsCaseSensitive = SearchInputXmlDoc.CreateElement("ISCASESNESATIVE");
            // The flag is FALSE for every filter built here.
            IsCaseSensitive.InnerText = "FALSE";
            NSearchFilterNode.AppendChild(IsCaseSensitive);
            if (!string.IsNullOrEmpty(RelationShip))
            {
                RelationShipName = SearchInputXmlDoc.CreateElement("RELATIONSHIPNAME");
                RelationShipName.InnerText = RelationShip;
                NSearchFilterNode.AppendChild(RelationShipName);
            }
        }

        /// <summary>
        /// Adds, under each non-root tree node, one node per related entity found for that node's
        /// record. The record is the one whose ObjectValueField equals the node's NodeData.
        /// </summary>
        private void PrepareRelatedEntityNodeInHierarchy(XmlDocument ConfigurationXmlDoc, XmlDocument SearchOutputDocument, ref XmlDocument TreeInputDoc, string ObjectName, string ObjectValueField)
        {
            string strDisplayText = null;
            string strDisplayValue = null;
            string strRelationshipName = null;
            string strRelatedEntityName = null;
            string XPathNodeDataVal = null;
            XPathNavigator DisplayTextValueNavigator = null;
            XmlElement treeInputChild = null;
            string value = null;
            string text = null;

            // RelationShipName and RelatedEntityName must both be non-empty, or nothing is added.
            // DISPLAYTEXT and DISPLAYVALUE are optional.
            XPathNavigator RelatedEntityNavigator = ConfigurationXmlDoc.CreateNavigator().SelectSingleNode("ENTITYFACETCONFIGURATION/HIERARCHYDETAILS/DISPLAYVALUES/RELATEDENTITY");
            if (RelatedEntityNavigator != null)
            {
                strRelationshipName = RelatedEntityNavigator.GetAttribute("RelationShipName", "");
                strRelatedEntityName = RelatedEntityNavigator.GetAttribute("RelatedEntityName", "");
                DisplayTextValueNavigator = RelatedEntityNavigator.SelectSingleNode("DISPLAYTEXT");
                if (DisplayTextValueNavigator != null)
                {
                    strDisplayText = DisplayTextValueNavigator.GetAttribute("Name", "");
                }

                DisplayTextValueNavigator = RelatedEntityNavigator.SelectSingleNode("DISPLAYVALUE");
                if (DisplayTextValueNavigator != null)
                {
                    strDisplayValue = DisplayTextValueNavigator.GetAttribute("Name", "");
                }
            }

            if (!string.IsNullOrEmpty(strRelationshipName) && !string.IsNullOrEmpty(strRelatedEntityName))
            {
                // The relation is applied to every node except the root, whose NodeData equals the
                // object name. The search itself is limited to the object's COLLECTION.
                foreach (XmlNode NodeForRelatedEntity in TreeInputDoc.SelectNodes("//TreeNode[@NodeData!='" + ObjectName + "']"))
                {
                    // Identify treenodeChild uuid
                    XPathNodeDataVal = NodeForRelatedEntity.CreateNavigator().GetAttribute("NodeData", "");
                    // For example, ObjectName ITEM, relation OWNER and entity PERSON give
                    // "ITEMCOLLECTION/ITEM[...]/OWNER/PERSON", evaluated from the document root,
                    // so the results must sit under an ITEMCOLLECTION root element.
                    foreach (XPathNavigator FinalRelatedEntitiyNode in SearchOutputDocument.CreateNavigator().Select(ObjectName + "COLLECTION/" + ObjectName + "[" + ObjectValueField + "/text()=" + ALXmlUtil.GetXpathValueString(XPathNodeDataVal) + "]/" + strRelationshipName + "/" + strRelatedEntityName))
                    {
                        if (!string.IsNullOrEmpty(strDisplayText))
                        {
                            DisplayTextValueNavigator = FinalRelatedEntitiyNode.SelectSingleNode(strDisplayText ?? "");
                            if (DisplayTextValueNavigator != null)
                            {
                                text = DisplayTextValueNavigator.Value;
                            }
                        }
                        if (!string.IsNullOrEmpty(strDisplayValue))
                        {
                            DisplayTextValueNavigator = FinalRelatedEntitiyNode.SelectSingleNode(strDisplayValue ?? "");
                            if (DisplayTextValueNavigator != null)
                            {
                                value = DisplayTextValueNavigator.Value;

                            }
                        }
                        // text and value keep their last values when a related record lacks either
                        // field.
                        PrepareTreeNode(value, text, ref TreeInputDoc, out treeInputChild);
                        // This attribute marks these nodes as related-entity nodes rather than
                        // hierarchy records.
                        treeInputChild.SetAttribute("RelatedEntityName", strRelatedEntityName);
                        NodeForRelatedEntity.AppendChild(treeInputChild);
                    }

                }
            }

        }

        #endregion GenerateTreeInputXml

        public void GenerateTreeInputXml(ref XmlDocument ConfigurationXml, ref XmlDocument SearchOutputDocument, out XmlDocument TreeInputDoc)
        {
            // This overload uses the instance selection mode, which starts as MultiSelect and is
            // changed by any earlier call that passed a non-empty mode.
            GenerateTreeInputXml(ref ConfigurationXml, ref SearchOutputDocument, out TreeInputDoc, str_SelectionMode);
        }
 

        /// <summary>
        ///      Returns the formatted display value using format, date and resource info
        /// </summary>
        /// <param name="AdditionalFieldInformationNode"></param>
        /// <param name="SearchResultNode"></param>
        /// <returns></returns>
        public string GetFormattedDataColumnValueEx(string str_TextDataColumnInfo, XPathNavigator AdditionalFieldInformationNode, XPathNavigator SearchResultNode)
        {
            string[] strParts = null;

            StringBuilder ColNameXPath = null;
            StringBuilder TempValue = null;

            XPathNavigator adfield = null;

            string XPathToColumnValue = null;
            string str_FieldValue = null;
            string str_defaultvalue = null;
            string str_isDefaultFieldRequired = null;
            string str_FieldType = null;
            string str_DefaultValueFieldType = null;
            string str_DefaultValuenavigationpath = null;

            XPathNavigator tempnode = null;

            string strLocalizeDataTagInit = "$AL$";

            string strTempString;
            string strLocalizeMark;

            bool blnIsNULL = false;

            string[] strParms = { "$AL$" };

            strLocalizeMark = null;
            strTempString = null;

            try
            {
                ColNameXPath = new StringBuilder(100);
                TempValue = new StringBuilder(50);

                if (AdditionalFieldInformationNode != null)
                {
                    // This runs the same token steps as the XmlNode overload, reading values
                    // through navigators.
                    strParts = str_TextDataColumnInfo.Split(strParms, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string colName in strParts)
                    {
                        str_FieldValue = null;
                        XPathToColumnValue = null;
                        ColNameXPath.Remove(0, ColNameXPath.Length);
                        TempValue.Remove(0, TempValue.Length);
                        ColNameXPath.AppendFormat("Field[@Name=\"{0}\"]", colName);

                        adfield = AdditionalFieldInformationNode.SelectSingleNode(ColNameXPath.ToString());

                        if (adfield != null)
                        {
                            str_FieldType = adfield.GetAttribute("FieldType", "");
                            str_defaultvalue = adfield.GetAttribute("DefaultValue", "");
                            str_DefaultValuenavigationpath = adfield.GetAttribute("DefaultValueNavigationPath", "");
                            str_DefaultValueFieldType = adfield.GetAttribute("DefaultValueFieldType", "");
                            str_isDefaultFieldRequired = adfield.GetAttribute("UseTextDataAsDefault", "");

                            XPathToColumnValue = adfield.GetAttribute("NavigationPath", "");

                            // A navigator evaluates NavigationPath relative to its current
                            // position, which must be the result element.
                            tempnode = SearchResultNode.SelectSingleNode(XPathToColumnValue);

                            if (tempnode != null)
                            {
                                // Value is the joined text of the node and all its descendants,
                                // like InnerText in the XmlNode version.
                                str_FieldValue = tempnode.Value;

                                if (!string.IsNullOrEmpty(str_FieldValue))
                                {
                                    // This calls the navigator overload of the formatter, which
                                    // reads the Field's overrides through GetAttribute.
                                    str_FieldValue = formatDataColumnValueUsingDataType(adfield, tempnode, str_FieldType);
                                }
                                else
                                {
                                    if (string.Compare(str_isDefaultFieldRequired, "true", true) == 0)
                                    {
                                        return "";
                                    }
                                    else
                                    {
                                        blnIsNULL = true;
                                    }
                                }
                            }
                            else
                            {
                                if (string.Compare(str_isDefaultFieldRequired, "true", true) == 0)
                                {
                                    return "";
                                }
                                else
                                {
                                    blnIsNULL = true;
                                }
                            }

                            if (blnIsNULL)
                            {
                                if (!string.IsNullOrEmpty(str_DefaultValuenavigationpath))
                                {
                                    tempnode = null;

                                    tempnode = SearchResultNode.SelectSingleNode(str_DefaultValuenavigationpath);

                                    if (tempnode != null)
                                    {
                                        str_defaultvalue = tempnode.Value;
                                        if (!string.IsNullOrEmpty(str_defaultvalue))
                                        {
                                            str_defaultvalue = formatDataColumnValueUsingDataType(adfield, tempnode, str_DefaultValueFieldType);
                                        }
                                    }
                                }
                                str_FieldValue = str_defaultvalue;
                            }

                            blnIsNULL = false;

                            TempValue.AppendFormat("{0}{1}{0}", strLocalizeDataTagInit, colName);

                            str_TextDataColumnInfo = str_TextDataColumnInfo.Replace(TempValue.ToString(), str_FieldValue);
                        }
                    }

                    // Resource strings in the text to show
                    if (!string.IsNullOrEmpty(str_TextDataColumnInfo))
                    {
                        strLocalizeDataTagInit = "$ALRS$";
                        strTempString = str_TextDataColumnInfo;

                        while (strTempString.IndexOf(strLocalizeDataTagInit) != -1)
                        {
                            strTempString = strTempString.Substring(strTempString.IndexOf(strLocalizeDataTagInit) + strLocalizeDataTagInit.Length);

                            if (strTempString.IndexOf(strLocalizeDataTagInit) != -1)
                            {
                                strLocalizeMark = strTempString.Substring(0, strTempString.IndexOf(strLocalizeDataTagInit));
                                TempValue.Remove(0, TempValue.Length);

                                TempValue.AppendFormat("{1}{0}{1}", strLocalizeMark, strLocalizeDataTagInit);
                                str_TextDataColumnInfo = str_TextDataColumnInfo.Replace(TempValue.ToString(), Localization.GetString("ALResource", TenantName, strLocalizeMark));

                                strTempString = str_TextDataColumnInfo;
                            }
                        }
                    }
                }
            }
            catch (Exception Exception)
            {
                throw Exception;
            }

            return str_TextDataColumnInfo;
        }

        /// <summary>
        /// Uses the same FieldType cases and overrides as the XmlNode formatter, reading attributes
        /// through GetAttribute with an empty namespace.
        /// </summary>
        private string formatDataColumnValueUsingDataType(XPathNavigator FieldNode, XPathNavigator FieldValueNode, string str_FieldType)
        {
            string strReturnValue = null;
            Formats objAlFormat = null;

           
            XPathNavigator objAmountNode = null;
            XPathNavigator objCurrencyNode = null;

            StringBuilder objStringBuilder = null;

            string strNumDecimalDigits = null;
            string strNumDecimalSeparator = null;
            string strNumGroupSeparator = null;

            string strCurrencyDecimalDigits = null;
            string strCurrencyDecimalSeparator = null;
            string strCurrencyGroupSeparator = null;
            string strAmountValue = null;

            objStringBuilder = new StringBuilder(20);

            objAlFormat = new Formats(ALCommon.GetFormatXMLPath(TenantName));

            // Any FieldType other than the four cases returns this joined text unchanged.
            strReturnValue = FieldValueNode.Value;

            switch (str_FieldType)
            {
                case "DateTime":

                    strReturnValue = GetDateValue(FieldValueNode);

                    if (!string.IsNullOrEmpty(FieldNode.GetAttribute("DateTimeFieldFormat", "")))
                    {
                        objAlFormat.ColumnDateTimeFieldFormat = FieldNode.GetAttribute("DateTimeFieldFormat", ""); ;
                    }

                    strReturnValue = objAlFormat.FormatDateTimeField(strReturnValue, CustomCulture);
                    break;

                case "Date":

                    strReturnValue = GetDateValue(FieldValueNode);

                    if (!string.IsNullOrEmpty(FieldNode.GetAttribute("DateFieldFormat", "")))
                    {
                        objAlFormat.ColumnDateFieldFormat = FieldNode.GetAttribute("DateFieldFormat", ""); ;
                    }

                    strReturnValue = objAlFormat.FormatDateField(strReturnValue, CustomCulture);
                    break;

                case "Float":

                    strNumDecimalDigits = FieldNode.GetAttribute("NumberDecimalDigits", "");
                    strNumDecimalSeparator = FieldNode.GetAttribute("NumberDecimalSeparator", "");
                    strNumGroupSeparator = FieldNode.GetAttribute("NumberGroupSeparator", "");

                    if (!string.IsNullOrEmpty(strNumDecimalDigits))
                    {
                        objAlFormat.ColumnNumberDecimalDigits = strNumDecimalDigits;
                    }

                    if (!string.IsNullOrEmpty(strNumGroupSeparator))
                    {
                        objAlFormat.ColumnNumberGroupSeparator = strNumGroupSeparator;
                    }

                    if (!string.IsNullOrEmpty(strNumDecimalSeparator))
                    {
                        objAlFormat.ColumnNumberDecimalSeparator = strNumDecimalSeparator;
                    }

                    strReturnValue = objAlFormat.FormatNumericField(strReturnValue, CustomCulture);

                    break;

                case "Currency":

                    objAmountNode = FieldValueNode.SelectSingleNode("AMOUNT");
                    objCurrencyNode = FieldValueNode.SelectSingleNode("CURRENCY");

                    if (objAmountNode != null)
                    {
                        strAmountValue = objAmountNode.Value;
                    }
                    else
                    {
                        strAmountValue = "0.00";
                    }
                    
                    strCurrencyDecimalDigits = FieldNode.GetAttribute("NumberDecimalDigits", "");
                    strCurrencyDecimalSeparator = FieldNode.GetAttribute("NumberDecimalSeparator", "");
                    strCurrencyGroupSeparator = FieldNode.GetAttribute("NumberGroupSeparator", "");

                    if (!string.IsNullOrEmpty(strCurrencyDecimalDigits))
                    {
                        objAlFormat.ColumnCurrencyDecimalDigits = strCurrencyDecimalDigits;
                    }

                    if (!string.IsNullOrEmpty(strCurrencyDecimalSeparator))
                    {
                        objAlFormat.ColumnCurrencyDecimalSeparator = strCurrencyDecimalSeparator;
                    }

                    if (!string.IsNullOrEmpty(strCurrencyGroupSeparator))
                    {
                        objAlFormat.ColumnCurrencyGroupSeparator = strCurrencyGroupSeparator;
                    }

                    strReturnValue = objAlFormat.FormatCurrencyField(strAmountValue, CustomCulture);

                    if (objCurrencyNode != null)
                    {
                        objStringBuilder.AppendFormat("{0} {1}", objCurrencyNode.Value, strReturnValue);
                    }
                    else
                    {
                        objStringBuilder.Append(strReturnValue);
                    }

                    strReturnValue = objStringBuilder.ToString();
                    break;
                default:

                    break;
            }

            return strReturnValue;
        }

        /// <summary>
        /// Navigator version of GetDateValue, with the same output format and padding.
        /// </summary>
        private string GetDateValue(XPathNavigator FieldValueNode)
        {
            XPathNavigator dayNode = null;
            XPathNavigator monthNode = null;
            XPathNavigator yearNode = null;

            XPathNavigator hourNode = null;
            XPathNavigator minNode = null;
            XPathNavigator secNode = null;

            string strDate = null;
            string strMonth = null;
            string strYear = null;
            string strHour = null;
            string strMin = null;
            string strSec = null;

            StringBuilder objStringBuilder = null;

            objStringBuilder = new StringBuilder(50);

            dayNode = FieldValueNode.SelectSingleNode("DAY");

            if (dayNode != null)
            {
                monthNode = FieldValueNode.SelectSingleNode("MONTH");
                yearNode = FieldValueNode.SelectSingleNode("YEAR");

                hourNode = FieldValueNode.SelectSingleNode("HOUR");
                minNode = FieldValueNode.SelectSingleNode("MINUTE");
                secNode = FieldValueNode.SelectSingleNode("SECOND");

                strDate = dayNode.Value;
                // MONTH and YEAR are required once DAY exists. A missing one throws here.
                strMonth = monthNode.Value;
                strYear = yearNode.Value;

                if (hourNode != null)
                {
                    strHour = hourNode.Value;
                }

                if (minNode != null)
                {
                    strMin = minNode.Value;
                }

                if (secNode != null)
                {
                    strSec = secNode.Value;
                }
                //Add leading zeros if value is one digit because date format accept only two digits
                if (strDate.Trim().Length == 1)
                {
                    strDate = "0" + strDate;
                }
                if (strMonth.Trim().Length == 1)
                {
                    strMonth = "0" + strMonth;
                }
                if (strYear.Trim().Length == 1)
                {
                    strYear = "0" + strYear;
                }
                if (string.IsNullOrEmpty(strHour) || string.IsNullOrEmpty(strMin) || string.IsNullOrEmpty(strSec))
                {
                    objStringBuilder.AppendFormat("{0} {1} {2}", strMonth, strDate, strYear);
                }
                else
                {
                    objStringBuilder.AppendFormat("{0} {1} {2} {3}:{4}:{5}", strMonth, strDate, strYear, strHour, strMin, strSec);
                }
            }

            return objStringBuilder.ToString();
        }

        #region NamedHierarchy

        /// <summary>
        /// Gets the TreeInputXML from the NamedHierarchyID
        /// </summary>
        /// <param name="NamedHierarchyID"></param>
        /// <param name="SelectionMode"></param>
        /// <param name="TreeInputXML"></param>
        /// <returns></returns>
        public string GetTreeInputXMLByNamedHierarchyID(string NamedHierarchyID, string SelectionMode, out string TreeInputXML)
        {
            // Fetches a named hierarchy's values by id from the ALTMSWS service and writes
            // TreeNodes text: one root node from ROOT with the given selection mode, and the
            // nested value rows from CreateTreeNode. It returns null on success and the message
            // otherwise.
            string strErrorMessage = null;
            Welbeza.WebServices.ALTMSWS.ALServiceHeader ALServiceHeader = null;
            Welbeza.WebServices.ALTMSWS.ALTMSWS objALTMSWS = null;
            string NamedHierarchyDisplayType = null;

            try
            {
                // An empty id returns an error message without calling the service.
                if (NamedHierarchyID == null || NamedHierarchyID == "")
                {
                    TreeInputXML = null;
                    strErrorMessage = "NamedHierarchy ID is not specified";
                    return strErrorMessage;
                }
                ALServiceHeader = new Welbeza.WebServices.ALTMSWS.ALServiceHeader();
                // A non-numeric session or user id throws here, and the catch returns the message
                // with a null tree.
                ALServiceHeader.SessionID = Convert.ToUInt64(SessionID);
                ALServiceHeader.UserID = Convert.ToUInt64(UserID);
                ALServiceHeader.Language = CurrentLanguage;
                ALServiceHeader.TenantName = TenantName;
                objALTMSWS = new Welbeza.WebServices.ALTMSWS.ALTMSWS();
                objALTMSWS.Url = ALCommon.GetWebServiceURL("ALTMSWS");
                objALTMSWS.ALServiceHeaderValue = ALServiceHeader;
                string strReturnXML = "";
                // The service reports failure through the return value and sends the XML back
                // through the ref argument.
                strErrorMessage = objALTMSWS.getNamedHierarchyValues(NamedHierarchyID, GetObsoleteValues , ref strReturnXML);  
                // Success needs a null message and non-empty XML. A null message with empty XML
                // ends with a null tree and a null return value, just as success does.
                if (strErrorMessage == null && strReturnXML != null && strReturnXML != "")
                {
                    StringReader srt = new StringReader(strReturnXML);
                    XPathDocument doc = new XPathDocument(srt);
                    XPathNavigator nav = doc.CreateNavigator();
                    // The navigator starts at the document, so ROOT must be the document element.
                    XPathNavigator rootNode = nav.SelectSingleNode("ROOT");
                    if (rootNode != null)
                    {
                        StringBuilder sbTreeInputDoc = new StringBuilder();
                        sbTreeInputDoc.Append("<TreeNodes>");
                        XPathNavigator NameNode = rootNode.SelectSingleNode("NAME");
                        XPathNavigator IDNode = rootNode.SelectSingleNode("NAMEDHIERARCHYID");
                        XPathNavigator xpNoOfChildren = rootNode.SelectSingleNode("NOOFCHILDREN");
                        // DISPLAYTEXTID is required under ROOT. A missing one throws, and the
                        // exception's message is returned.
                        NamedHierarchyDisplayType = rootNode.SelectSingleNode("DISPLAYTEXTID").Value;

                        // With an empty name or id no root node is written, and the result is an
                        // empty TreeNodes element.
                        if (NameNode != null && IDNode != null && NameNode.InnerXml != "" && IDNode.InnerXml != "")
                        {
                            sbTreeInputDoc.Append("<TreeNode ");
                            sbTreeInputDoc.Append("NodeData=\"");
                            sbTreeInputDoc.Append(IDNode.InnerXml);
                            sbTreeInputDoc.Append("\" Text=\"");
                            // The name is escaped with the special-character helper here, while
                            // CreateTreeNode escapes only quotes for children.
                            sbTreeInputDoc.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(NameNode.Value));
                            sbTreeInputDoc.Append("\" Selectionmode=\"");
                            if (SelectionMode != null && SelectionMode != "")
                            {
                                sbTreeInputDoc.Append(SelectionMode);
                            }
                            else
                            {
                                sbTreeInputDoc.Append("None");
                            }
                            // An empty SelectionMode becomes None, and the root node always has
                            // PostbackType None.
                            sbTreeInputDoc.Append("\" PostbackType=\"None\"");
                            if (!string.IsNullOrEmpty(NamedHierarchyDisplayType))
                            {
                                // DisplayTextID is written as the service returned it.
                                sbTreeInputDoc.Append(" DisplayTextID=\"" + NamedHierarchyDisplayType + "\"");
                            }
                            sbTreeInputDoc.Append(">");

                            int nNoOfChildren = 0;
                            try
                            {
                                // A missing NOOFCHILDREN makes this throw, and the catch treats
                                // the count as zero.
                                nNoOfChildren = Convert.ToInt32(xpNoOfChildren.InnerXml);
                            }
                            catch (Exception)
                            {
                                nNoOfChildren = 0;
                            }
                            // With a missing or zero NOOFCHILDREN the output is only the root
                            // node.
                            if (nNoOfChildren > 0)
                            {
                                // CreateTreeNode starts from ROOT, so the first-level children are
                                // the rows whose PARENTID equals the root id.
                                sbTreeInputDoc.Append(CreateTreeNode(rootNode, IDNode.InnerXml));
                            }
                            sbTreeInputDoc.Append("</TreeNode>");

                        }
                        sbTreeInputDoc.Append("</TreeNodes>");
                        TreeInputXML = sbTreeInputDoc.ToString();
                        // A successful call returns null along with the XML. If ROOT is missing,
                        // the XML is null and the message is also null.
                        return strErrorMessage;
                    }
                }
                TreeInputXML = null;
                return strErrorMessage;

            }
            catch (Exception exp)
            {
                TreeInputXML = null;
                strErrorMessage = exp.Message;
                return strErrorMessage;
            }
        }

        /// <summary>
        /// Gets the first level children of NamedHierarchyID in TreeInputXML
        /// </summary>
        /// <param name="NamedHierarchyID"></param>
        /// <param name="SelectionMode"></param>
        /// <param name="TreeInputXML"></param>
        /// <returns></returns>
        public string GetTreeInputXMLByNamedHierarchyIDForFirstLevel(string NamedHierarchyID, string SelectionMode, out string TreeInputXML)
        {
            string strErrorMessage = null;
            Welbeza.WebServices.ALTMSWS.ALServiceHeader ALServiceHeader = null;
            Welbeza.WebServices.ALTMSWS.ALTMSWS objALTMSWS = null;
            string NamedHierarchyDisplayType = null;

            try
            {

                // As in the full version, an empty id returns a message without calling the
                // service.
                if (NamedHierarchyID == null || NamedHierarchyID == "")
                {
                    TreeInputXML = null;
                    strErrorMessage = "NamedHierarchy ID is not specified";
                    return strErrorMessage;
                }
                ALServiceHeader = new Welbeza.WebServices.ALTMSWS.ALServiceHeader();
                ALServiceHeader.SessionID = Convert.ToUInt64(SessionID);
                ALServiceHeader.UserID = Convert.ToUInt64(UserID);
                ALServiceHeader.Language = CurrentLanguage;
                ALServiceHeader.TenantName = TenantName;
                objALTMSWS = new Welbeza.WebServices.ALTMSWS.ALTMSWS();
                objALTMSWS.Url = ALCommon.GetWebServiceURL("ALTMSWS");
                objALTMSWS.ALServiceHeaderValue = ALServiceHeader;
                string strReturnXML = "";

                // This differs from the full version only in the service call. The tree is then
                // built from whatever rows getChildvalues returns.
                strErrorMessage = objALTMSWS.getChildvalues(NamedHierarchyID, GetObsoleteValues, ref strReturnXML);
               
                if (strErrorMessage == null && strReturnXML != null && strReturnXML != "")
                {
                    StringReader srt = new StringReader(strReturnXML);
                    XPathDocument doc = new XPathDocument(srt);
                    XPathNavigator nav = doc.CreateNavigator();
                    XPathNavigator rootNode = nav.SelectSingleNode("ROOT");
                    if (rootNode != null)
                    {
                        StringBuilder sbTreeInputDoc = new StringBuilder();
                        sbTreeInputDoc.Append("<TreeNodes>");
                        XPathNavigator NameNode = rootNode.SelectSingleNode("NAME");
                        XPathNavigator IDNode = rootNode.SelectSingleNode("NAMEDHIERARCHYID");
                        XPathNavigator xpNoOfChildren = rootNode.SelectSingleNode("NOOFCHILDREN");
                        // DISPLAYTEXTID under ROOT is required here too. A missing one throws, and
                        // the catch returns the message.
                        NamedHierarchyDisplayType = rootNode.SelectSingleNode("DISPLAYTEXTID").Value;
                        if (NameNode != null && IDNode != null && NameNode.InnerXml != "" && IDNode.InnerXml != "")
                        {
                            sbTreeInputDoc.Append("<TreeNode ");
                            sbTreeInputDoc.Append("NodeData=\"");
                            sbTreeInputDoc.Append(IDNode.InnerXml);
                            sbTreeInputDoc.Append("\" Text=\"");
                            sbTreeInputDoc.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(NameNode.Value));
                            sbTreeInputDoc.Append("\" Selectionmode=\"");
                            if (SelectionMode != null && SelectionMode != "")
                            {
                                sbTreeInputDoc.Append(SelectionMode);
                            }
                            else
                            {
                                sbTreeInputDoc.Append("None");
                            }
                            sbTreeInputDoc.Append("\" PostbackType=\"None\"");
                            if (!string.IsNullOrEmpty(NamedHierarchyDisplayType))
                            {
                                sbTreeInputDoc.Append(" DisplayTextID=\"" + NamedHierarchyDisplayType + "\"");
                            }
                            sbTreeInputDoc.Append(">");

                            int nNoOfChildren = 0;
                            try
                            {
                                nNoOfChildren = Convert.ToInt32(xpNoOfChildren.InnerXml);
                            }
                            catch (Exception)
                            {
                                nNoOfChildren = 0;
                            }
                            if (nNoOfChildren > 0)
                            {
                                // The nesting depth depends only on the PARENTID links in the
                                // returned rows, because CreateTreeNode has no depth limit.
                                sbTreeInputDoc.Append(CreateTreeNode(rootNode, IDNode.InnerXml));
                            }
                            sbTreeInputDoc.Append("</TreeNode>");
                        }
                        sbTreeInputDoc.Append("</TreeNodes>");
                        TreeInputXML = sbTreeInputDoc.ToString();
                        return strErrorMessage;
                    }
                }
                TreeInputXML = null;
                return strErrorMessage;

            }
            catch (Exception exp)
            {
                // Any exception, including one from parsing the header ids, ends here with a null
                // tree and its message.
                TreeInputXML = null;
                strErrorMessage = exp.Message;
                return strErrorMessage;
            }
        }

        #endregion NamedHierarchy
    }
}
