/*
 * Builds the XML pieces used when an activity's resource is copied, works out timelines and start
 * rules for activities, and sends process status messages. PrepareNLevelCreateXML and
 * CopyActualResource read an association XML to decide, for each relationship, whether to write
 * out full record data (CREATE) or only a key reference (ASSOCIATION).
 * CalculateTimeLineForAutomaticActivity asks GetParentProcessDetails, which in turn uses
 * GetSearchXMLForParentProcess, whether the process runs as a subflow, and then seeds
 * CalculateTimeLine_Ex on either the parent process or its own process.
 * CheckSolutionSpecificConditions posts an AUTO_ACTIVE status message through
 * AddMessageToProcessQ, which reads the shared WFProcessID and resource-category fields.
 * GetMFApprovalFiles runs its own hierarchical search for a process's review files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Welbeza.Framework;
using System.Xml.XPath;
using System.IO;
using System.Messaging;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Recursively builds one relation fragment for CreateNLevelXML. The element of the same
        /// name found under AssociationNode supplies the Operation and PrimaryKey attributes.
        /// CREATE wraps the input relationship's data members in &lt;Name TYPE='RELATION'&gt; and
        /// then nests one fragment for each child relation of that association element. ASSOCIATION
        /// writes only the primary key value. When no element matches, or the operation is neither
        /// of these, the output is an empty string.
        /// </summary>
        private void PrepareNLevelCreateXML(XmlNode InputRelationshipNode, XmlNode AssociationNode, out string CreateNLevelXML)
        {
            string xstr_NewResOperation = null;
            string xstr_NewResPrimaryKey = null;
            XmlNodeList PropertyNodes = null;
            XmlNodeList PropertyNodes_level2 = null;
            XmlNodeList FilteredPropertyNodes = null;
            StringBuilder CreateXML = null;
            string ResXML1 = null;
            XmlNode xnode_RelationshipNode = null;

            CreateNLevelXML = String.Empty;
            CreateXML = new StringBuilder(100);
            // The descendant axis returns the first element with this name at any depth below
            // AssociationNode, in document order, so a name used at two levels resolves to the
            // shallower or earlier one.
            xnode_RelationshipNode = AssociationNode.SelectSingleNode("descendant::" + InputRelationshipNode.Name);

            if (xnode_RelationshipNode != null)
            {
                // GetAttribute returns an empty string when the attribute is missing, so a
                // relationship without Operation matches no case below and produces no output.
                xstr_NewResOperation = ((XmlElement)xnode_RelationshipNode).GetAttribute("Operation");
                xstr_NewResPrimaryKey = ((XmlElement)xnode_RelationshipNode).GetAttribute("PrimaryKey");


                // The operation is matched case-insensitively. For example, both "Create" and
                // "CREATE" take the first branch.
                switch (xstr_NewResOperation.ToUpper())
                {
                    case "CREATE":
                        CreateXML.Append("<" + InputRelationshipNode.Name + " TYPE='RELATION'>");
                        // Two levels are walked here: the input relationship's children are its
                        // records, and each record's children are the data members copied into the
                        // fragment.
                        FilteredPropertyNodes = InputRelationshipNode.SelectNodes("child::node()");
                        foreach (XmlNode node in FilteredPropertyNodes)
                        {
                            PropertyNodes_level2 = node.SelectNodes("child::node()");
                            foreach (XmlNode node_level2 in PropertyNodes_level2)
                            {
                                //Used to filter out the Datamembers which are not present in the XML
                                if (node_level2.Name.ToUpper() != xstr_NewResPrimaryKey.ToUpper() && !node_level2.HasChildNodes)
                                {
                                    // A member is copied only when its name differs from the
                                    // primary key (compared in upper case) and it has no child
                                    // nodes of its own. Text content counts as a child node.
                                    CreateXML.Append(node_level2.OuterXml);
                                }
                            }
                        }

                        // Nested relationships are taken from the association element, not from
                        // the input data. Each recursive call searches inside
                        // xnode_RelationshipNode, so the depth of the output follows the
                        // association tree.
                        PropertyNodes = xnode_RelationshipNode.SelectNodes("child::node()[@Type='RELATION']");
                        foreach (XmlNode node in PropertyNodes)
                        {
                            // The child's fragment is appended before the closing tag below, so
                            // nested relations end up inside their parent's element.
                            PrepareNLevelCreateXML(node, xnode_RelationshipNode, out ResXML1);
                            CreateXML.Append(ResXML1);
                        }
                        CreateXML.Append("</" + InputRelationshipNode.Name + ">");
                        break;
                    case "ASSOCIATION":
                        // In the ASSOCIATION form the element name is upper-cased, while the
                        // CREATE form keeps it as given. For example, relation "Owner" with
                        // PrimaryKey "OWNERID" whose value is 42 becomes <OWNER
                        // TYPE='RELATION'>42</OWNER>.
                        CreateXML.AppendFormat("<{0} TYPE='RELATION'>", InputRelationshipNode.Name.ToUpper());
                        // The PrimaryKey attribute value is used as a relative path, so the key
                        // element must exist under the association element. If it does not,
                        // reading InnerText fails.
                        CreateXML.Append(xnode_RelationshipNode.SelectSingleNode(xstr_NewResPrimaryKey).InnerText);
                        CreateXML.AppendFormat("</{0}>", InputRelationshipNode.Name.ToUpper());
                        break;
                }
            }

            // When no matching relationship was found, this is an empty string, because the
            // builder was never appended to.
            CreateNLevelXML = CreateXML.ToString();

        }

        /// <summary>
        /// Produces a copy of an actual resource with new ids. The copy's XML goes to str_ResXML,
        /// and the return value is serialized error XML, or null on success. On an error return,
        /// str_ResXML stays null and any partly built XML is discarded. Scalar members are edited
        /// on a detached copy, but relationship records are read and edited in place on
        /// Actual_ResourceNode. The new ids and FILESYSTEM removals made to them therefore also
        /// change the caller's node.
        /// </summary>
        private string CopyActualResource(XmlNode Actual_ResourceNode, XmlNode Input_ActivityNode, XmlNode Root_AssociationXML, out string str_ResXML)
        {
            XmlDocument objtempXMLdoc = null;
            string xstr_PrimaryKey = null;
            string xstr_Operation = null;
            string str_RelationPath = null;
            string str_ErrorXML = null;
            bool call_Code_for_tools = false;
            XmlNode ResNode = null;
            XmlNode Input_ToolResNode = null;
            XmlNode Input_ToolActResNode = null;
            XmlNodeList childList = null;
            XmlNodeList Childelements = null;
            XmlNode Node = null;
            XmlNodeList PropertyNodes = null;

            ALError objAlError = null;

            StringBuilder ResXML = new StringBuilder(100);
            StringBuilder sbFormat = new StringBuilder(10);

            objtempXMLdoc = new XmlDocument();

            str_ResXML = null;

            // Loading InnerXml into its own document detaches the scalar edits from the caller's
            // tree. LoadXml needs exactly one root element, so Actual_ResourceNode must wrap a
            // single RESOURCE element.
            objtempXMLdoc.LoadXml(Actual_ResourceNode.InnerXml);
            ResNode = objtempXMLdoc.DocumentElement;

            if (Input_ActivityNode != null)
            {
                // Tool mode applies when the activity has a performer type whose ACTUAL_RESOURCE
                // holds a RESOURCE. In that mode, values from the activity override the copied
                // values below.
                Input_ToolActResNode = Input_ActivityNode.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[ACTUAL_RESOURCE/RESOURCE]");
                if (Input_ToolActResNode != null)
                    call_Code_for_tools = true;
            }
            //Special block , if it is a tool the we need to remove additional nodes

            xstr_PrimaryKey = null;

            //Remove the nodes which are not present in the association xml from Actual_ResourceNode and are not PRIMARYKEY'S
            xstr_PrimaryKey = "ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/ACTUAL_RESOURCE/RESOURCE/child::node()[not(@TYPE='RELATION')]";
            // Every non-relation member that the association XML lists for the resource is removed
            // from the copy. Only the first element of each name is removed. The path here is
            // relative to Root_AssociationXML.
            childList = Root_AssociationXML.SelectNodes(xstr_PrimaryKey);
            if (childList.Count > 0)
            {
                foreach (XmlNode child in childList)
                {
                    // The name is upper-cased before the lookup, so the copy's member elements are
                    // expected in upper case.
                    Node = ResNode.SelectSingleNode(child.Name.ToUpper());
                    if (Node != null)
                    {
                        ResNode.RemoveChild(Node);
                    }
                }
            }

            if (call_Code_for_tools)
            {
                //normal attributes of the tools
                xstr_PrimaryKey = "ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/ACTUAL_RESOURCE/RESOURCE/child::node()[not(@TYPE='RELATION')]";
                // In tool mode, the activity's own resource values overwrite the copy's values.
                // RESOURCEID and FILESYSTEM are skipped because they are reset and removed further
                // down.
                childList = Input_ActivityNode.SelectNodes(xstr_PrimaryKey);
                if (childList.Count > 0)
                {
                    foreach (XmlNode child in childList)
                    {
                        if (child.Name.ToUpper() != "RESOURCEID" && child.Name.ToUpper() != "FILESYSTEM")
                        {
                            //Format messsage
                            sbFormat.Remove(0, sbFormat.Length);
                            sbFormat.AppendFormat("{0}", child.Name.ToUpper());

                            // Each overridden member must still exist in the copy, including after
                            // the removals above, because Node is used without a null check.
                            Node = ResNode.SelectSingleNode((sbFormat.ToString()));
                            // Members with child nodes have their markup copied, and others have
                            // their text copied. The original member's own attributes are left in
                            // place.
                            if (child.HasChildNodes)
                                Node.InnerXml = child.InnerXml;
                            else
                                Node.InnerText = child.InnerText;
                        }
                    }
                }
            }

            //Set a new  GUID to the resource
            Node = ResNode.SelectSingleNode("RESOURCEID");
            if (Node != null)
            {
                // The copy gets a new id from GetUniqueId, so it does not share a key with the
                // resource it was copied from.
                Node.InnerText = GetUniqueId();

            }

            // FILESYSTEM is never carried into the copy.
            Node = ResNode.SelectSingleNode("FILESYSTEM");
            if (Node != null)
                ResNode.RemoveChild(Node);

            // A fresh RESOURCE element wraps the copy's children, so the root element's attributes
            // from the source are not carried over.
            ResXML.Append("<RESOURCE>");

            ResXML.Append(ResNode.InnerXml);

            //Relationship blocks
            PropertyNodes = null;
            // Selects only leaf relationships: relation elements under the association's actual
            // resource that have no nested Type='RELATION' children. Deeper levels are not walked
            // here. The variable named for the primary key now holds this path and later holds
            // each relationship's key name.
            xstr_PrimaryKey = "PROCESS_ACTIVITY/ACTIVITY_PERFORMERTYPE/ACTUAL_RESOURCE/child::node()[(@Type='RELATION') and ((count(child::node()[(@Type='RELATION')])) = 0)]";
            childList = Root_AssociationXML.SelectNodes(xstr_PrimaryKey);

            if (childList.Count > 0)
            {
                foreach (XmlNode rel in childList)
                {
                    if (((XmlElement)rel).HasAttribute("PrimaryKey"))
                    {
                        xstr_PrimaryKey = ((XmlElement)rel).GetAttribute("PrimaryKey");
                    }
                    else
                    {
                        // A relationship without PrimaryKey stops the whole copy and returns the
                        // serialized error, and str_ResXML is left null.
                        objAlError = new ALError(ErrorCodes.PrimaryKeynotFound, "Primary key not found.", ErrorObjectType.rmsystem, "Entity", ErrorType.Error, null, Actual_ResourceNode.OuterXml);
                        str_ErrorXML = objAlError.Serialize();
                        return str_ErrorXML;
                    }

                    if (((XmlElement)rel).HasAttribute("Operation"))
                    {
                        xstr_Operation = ((XmlElement)rel).GetAttribute("Operation");
                    }
                    else
                    {
                        // A missing Operation is reported with the same error code as a missing
                        // primary key; only the message text differs.
                        objAlError = new ALError(ErrorCodes.PrimaryKeynotFound, "Operation not found for the current relationship.", ErrorObjectType.rmsystem, "Entity", ErrorType.Error, null, Actual_ResourceNode.OuterXml);
                        str_ErrorXML = objAlError.Serialize();
                        return str_ErrorXML;
                    }

                    sbFormat.Remove(0, sbFormat.Length);
                    // The path is relative to Actual_ResourceNode. For example, relation "owner"
                    // gives "RESOURCE/OWNER".
                    sbFormat.AppendFormat("RESOURCE/{0}", rel.Name.ToUpper());
                    str_RelationPath = sbFormat.ToString();

                    XmlNode XMLParentNode = Actual_ResourceNode.SelectSingleNode(str_RelationPath);
                    if (XMLParentNode != null)
                    {
                        // Each child of the relationship element is one related record and gets
                        // its own wrapper. For example, two owner records give two <OWNER
                        // TYPE='RELATION'> blocks.
                        Childelements = XMLParentNode.ChildNodes;
                        if (Childelements.Count > 0)
                        {
                            foreach (XmlNode elem in Childelements)
                            {
                                if (xstr_Operation.ToUpper() != "ASSOCIATION")
                                {
                                    if (call_Code_for_tools)
                                    {
                                        // The tool activity's resource is searched with the same
                                        // relative path, so it needs the same RESOURCE/relation
                                        // layout.
                                        Input_ToolResNode = Input_ToolActResNode.SelectSingleNode(str_RelationPath);

                                        //Resource node which does not have the ACL or any other datamembers and segment info
                                        if (Input_ToolResNode != null)
                                        {
                                            // Only the tool's first related record supplies
                                            // values, so every record in this relationship
                                            // receives the same overrides. Each overridden member
                                            // must exist in elem.
                                            PropertyNodes = Input_ToolResNode.FirstChild.ChildNodes;
                                            foreach (XmlNode node in PropertyNodes)
                                            {
                                                if (node.Name.ToUpper() != xstr_PrimaryKey.ToUpper() && node.Name.ToUpper() != "FILESYSTEM")
                                                {
                                                    //Format message
                                                    sbFormat.Remove(0, sbFormat.Length);
                                                    sbFormat.AppendFormat("{0}", node.Name.ToUpper());

                                                    Node = elem.SelectSingleNode((sbFormat.ToString()));
                                                    if (node.HasChildNodes)
                                                        Node.InnerXml = node.InnerXml;
                                                    else
                                                        Node.InnerText = node.InnerText;
                                                }
                                            }
                                        }
                                    }

                                    //Reset the GUID for every relationship (ASSOCIATION relationships excluded),Copy any other datamember values
                                    Node = elem.SelectSingleNode(xstr_PrimaryKey);
                                    if (Node != null)
                                    {
                                        // For CREATE-style relationships, each related record is
                                        // given a new key, so the copied records do not share keys
                                        // with the originals.
                                        Node.InnerText = this.GetUniqueId();
                                    }

                                    Node = elem.SelectSingleNode("FILESYSTEM");
                                    if (Node != null)
                                        elem.RemoveChild(Node);

                                    // The wrapper uses the relationship name in upper case and
                                    // contains the full record, including any members not
                                    // overridden above.
                                    ResXML.AppendFormat("<{0} TYPE='RELATION'>", XMLParentNode.Name.ToUpper());
                                    ResXML.Append(elem.OuterXml);
                                    ResXML.AppendFormat("</{0}>", XMLParentNode.Name.ToUpper());
                                }
                                else
                                {
                                    //Format message
                                    sbFormat.Remove(0, sbFormat.Length);
                                    // ASSOCIATION relationships keep pointing at the existing
                                    // record: only its current key value is written, and no new id
                                    // is made.
                                    sbFormat.AppendFormat("<{0} TYPE='RELATION'>", XMLParentNode.Name.ToUpper());
                                    ResXML.Append(sbFormat.ToString());
                                    // The record must contain its primary key element, because
                                    // InnerText is read without a null check.
                                    ResXML.Append(elem.SelectSingleNode(xstr_PrimaryKey).InnerText);
                                    //Format message
                                    sbFormat.Remove(0, sbFormat.Length);
                                    sbFormat.AppendFormat("</{0}>", XMLParentNode.Name.ToUpper());
                                    ResXML.Append(sbFormat.ToString());
                                }
                            }
                        }
                    }
                }
            }


            ResXML.Append("</RESOURCE>");

            str_ResXML = ResXML.ToString();
            // Reaching this point means no error was built, so null is returned as success.
            return str_ErrorXML;
        }

        /// <summary>
        /// Seeds a timeline calculation for one activity and returns the result of
        /// CalculateTimeLine_Ex. An empty ActivityID skips all work and returns an empty string.
        /// When GetParentProcessDetails finds both a parent activity and a parent process, the
        /// timeline is run on the parent process. In that case the parent activity is the first
        /// seed ("1") and this activity the second ("2"). Otherwise the process's own
        /// WORKFLOWPROCESSID is used and this activity is the only seed.
        /// </summary>
        private string CalculateTimeLineForAutomaticActivity(string ActivityID, string str_CurrentStatus, XPathNavigator ProcessNav)
        {
            List<ActivityInfo> objlist_ActivityInfo = null;
            ActivityInfo objActivityInfo = null;
            string str_Temp = "";
            string str_XMLdoc = null;
            string str_StartDate = null;
            DateTime dt_LatestDate;
            string str_ParentActivityProcessID;
            string str_ParentActivityID;
            bool b_isSubFlowActivity = false;
            // Year 1, January 1 is the smallest DateTime and is the starting value for the latest
            // date.
            dt_LatestDate = new DateTime(1, 1, 1);
            objlist_ActivityInfo = new List<ActivityInfo>();
            XPathNavigator TransitionNav = ProcessNav.SelectSingleNode("PROCESS_TRANSITION");

            if (!String.IsNullOrEmpty(ActivityID))
            {
                // The error string returned here is overwritten by the timeline call below, so
                // only the parent ids are used from this lookup.
                str_Temp = GetParentProcessDetails(ProcessNav, out str_ParentActivityID, out str_ParentActivityProcessID);
                //Assigning parent process id and parent activity id to In Activities
                if (!String.IsNullOrEmpty(str_ParentActivityID) && !String.IsNullOrEmpty(str_ParentActivityProcessID))
                {
                    str_XMLdoc = str_ParentActivityProcessID;
                    b_isSubFlowActivity = true;

                    objActivityInfo = new ActivityInfo(str_ParentActivityID, "1");
                    objlist_ActivityInfo.Add(objActivityInfo);
                }
                else
                {
                    str_XMLdoc = ProcessNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
                }

                //take curren status into consideration - Start
                if (!String.IsNullOrEmpty(str_CurrentStatus) && str_CurrentStatus.ToUpper() != "COMPLETED" && str_CurrentStatus.ToUpper() != "CANCELLED" && str_CurrentStatus.ToUpper() != "ACTIVE")
                {
                    //take curren status into consideration - End
                    if (b_isSubFlowActivity)
                    {
                        objActivityInfo = new ActivityInfo(ActivityID, "2", DateTime.Today);
                        objlist_ActivityInfo.Add(objActivityInfo);
                    }
                    else
                    {
                        objActivityInfo = new ActivityInfo(ActivityID, "1", DateTime.Today);
                        objlist_ActivityInfo.Add(objActivityInfo);
                    }
                }
                else
                {
                    // In the subflow case today's date is passed whatever the status, so both
                    // subflow branches build the same seed.
                    if (b_isSubFlowActivity)
                    {
                        objActivityInfo = new ActivityInfo(ActivityID, "2", DateTime.Today);
                        objlist_ActivityInfo.Add(objActivityInfo);
                    }
                    else
                    {
                        objActivityInfo = new ActivityInfo(ActivityID, "1");
                        objlist_ActivityInfo.Add(objActivityInfo);
                    }
                }
                // str_Temp is both an out argument and the assignment target. The return value is
                // assigned after the call, so the returned string is what remains in it.
                str_Temp = CalculateTimeLine_Ex(str_XMLdoc, dt_LatestDate, objlist_ActivityInfo, true, null, out str_StartDate, out str_Temp, out dt_LatestDate);
            }

            return str_Temp;
        }

        /// <summary>
        /// Finds the activity that runs this process as a subflow and the process that owns that
        /// activity. Both outputs stay null when the search fails, returns nothing, or finds no
        /// subflow activity. The return value is the error XML from the hierarchical data call.
        /// </summary>
        private string GetParentProcessDetails(XPathNavigator ProcessNav, out string str_ParentActivityID, out string str_ParentActivityProcessID)
        {

            string errorXML;
            string str_ProcessID;
            string str_SearchXML;
            string str_HierarchicalData = null;
            str_ParentActivityID = null;
            str_ParentActivityProcessID = null;

            XPathDocument xpdoc_TempNavigator = null;
            XPathNavigator xpnav_TempNavigator = null;
            XPathNavigator xpnav_ProcessNavigator = null;
            OMInterface objOM = null;

            // The OM interface is created with this instance's user, language and tenant, so the
            // search runs in the caller's context.
            objOM = new Welbeza.Framework.OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

            // WORKFLOWPROCESSID must be present under ProcessNav, because Value is read without a
            // null check.
            str_ProcessID = ProcessNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
            str_SearchXML = GetSearchXMLForParentProcess(str_ProcessID);
            errorXML = objOM.GetHierarchialData(str_SearchXML, ref str_HierarchicalData);
            // The result is parsed only when there is no error and the data is not empty;
            // otherwise the null outputs are returned with the error XML.
            if (String.IsNullOrEmpty(errorXML) && !String.IsNullOrEmpty(str_HierarchicalData))
            {
                xpdoc_TempNavigator = new XPathDocument(new StringReader(str_HierarchicalData));
                xpnav_TempNavigator = xpdoc_TempNavigator.CreateNavigator();

                // Only the first subflow activity is used, so a process referenced by several such
                // activities resolves to the first one returned.
                xpnav_ProcessNavigator = xpnav_TempNavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY");
                if (xpnav_ProcessNavigator != null)
                {
                    // The parent activity id can be set while the process id stays null. Callers
                    // that need both, such as CalculateTimeLineForAutomaticActivity, then treat
                    // the process as not a subflow.
                    str_ParentActivityID = xpnav_ProcessNavigator.SelectSingleNode("ACTIVITYID").Value;
                    xpnav_ProcessNavigator = xpnav_ProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
                    if (xpnav_ProcessNavigator != null)
                    {
                        str_ParentActivityProcessID = xpnav_ProcessNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value;
                    }
                }
            }

            return errorXML;
        }

        /// <summary>
        /// Builds the search request read by GetParentProcessDetails. It asks for the
        /// WORKFLOWPROCESS with this id, its SUBFLOWACTIVITY relation's ACTIVITYID, and that
        /// activity's PROCESS_ACTIVITY workflow process id. The nesting here matches the paths
        /// walked in the result. The id is inserted as raw text, so it must contain no XML markup
        /// characters.
        /// </summary>
        private string GetSearchXMLForParentProcess(string str_ProcessID)
        {
            StringBuilder objSB = null;
            objSB = new StringBuilder(250);
            objSB.Append(@"<SEARCH>
                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
	                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
			                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
		                                            </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
				                                            <ALIAS>ACTIVITYID</ALIAS>
			                                            </EXPRESSION>				                                            
		                                            </SELECTLIST>
                                                    <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
	                                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                            </EXPRESSION>				                                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
	                                            </RELATIONSHIP>
                                                <FILTERLIST>
		                                            <FILTER>
			                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
			                                            <OPERATOR>EQUALTO</OPERATOR>
			                                            <EXPRESSIONVALUE>"
                                                        + str_ProcessID + @"</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                            <FILTERID>1</FILTERID>
		                                            </FILTER>
	                                            </FILTERLIST>
                                            </TARGETENTITY>
                                        </SEARCH>");
            return objSB.ToString();
        }

        /// <summary>
        /// Sends a StatusModified message for one instance to the media processor and returns the
        /// router's error XML. The message is a run of sibling elements with no single root. The
        /// media XML carries resource-category heads only when the instance is the current process
        /// in WFProcessID; otherwise it is an empty string.
        /// </summary>
        private string AddMessageToProcessQ(string str_InstanceID, string str_InstanceType, string str_PrevStatus, string str_NewStatus
                                            , string str_PackageDefID, string str_ProcessDefID, string str_ActivityDefID, string str_SolutionName)
        {
            MediaRequestRouter mrr = null;
            StringBuilder sb_MessageXML = null;
            string errorXml = null;
            StringBuilder sb_MediaXML = null;
            ulong Dispatch_ID = 0;

            sb_MessageXML = new StringBuilder(100);
            sb_MediaXML = new StringBuilder(100);

            sb_MessageXML.AppendFormat(@"<INSTANCEID>" + str_InstanceID + @"</INSTANCEID><INSTANCETYPE>" + str_InstanceType
                                            + @"</INSTANCETYPE><PREVSTATUS>" + str_PrevStatus + @"</PREVSTATUS>"
                                            + @"<NEWSTATUS>" + str_NewStatus + @"</NEWSTATUS>"
                                            + @"<SOLUTIONNAME>" + str_SolutionName + @"</SOLUTIONNAME>"
                                            + @"<PACKAGEDEFINITIONID>" + str_PackageDefID + @"</PACKAGEDEFINITIONID>"
                                            + @"<PROCESSDEFINITIONID>" + str_ProcessDefID + @"</PROCESSDEFINITIONID>"
                                            + @"<ACTIVITYDEFINITIONID>" + str_ActivityDefID + @"</ACTIVITYDEFINITIONID>"
                                            + @"<METHODNAME>StatusModified</METHODNAME>");

            // str_InstanceID must be numeric, because Convert.ToUInt64 throws on other text.
            // ResourceCategoryHeads takes precedence: the cancelled-activity heads are sent only
            // when it is empty.
            if (WFProcessID == Convert.ToUInt64(str_InstanceID) && !String.IsNullOrEmpty(ResourceCategoryHeads))
            {
                sb_MediaXML.Append("<RESOURCECATEGORYHEAD>" + ResourceCategoryHeads + "</RESOURCECATEGORYHEAD>");
            }
            else if (WFProcessID == Convert.ToUInt64(str_InstanceID) && !String.IsNullOrEmpty(ResCatHeadIDs_Cancelled))
            {
                sb_MediaXML.Append("<RESOURCECATEGORYHEAD>" + ResCatHeadIDs_Cancelled + "</RESOURCECATEGORYHEAD>"); //Resource cats of Rejected/Cancelled Activities

                // Cancelled activity ids are only attached in the cancelled branch, and only when
                // some are recorded.
                if (!String.IsNullOrEmpty(CancelledActivityIds))
                    sb_MediaXML.Append("<CANCELLEDACTIVITIES>" + CancelledActivityIds + "</CANCELLEDACTIVITIES>");    //ActivityIDs of cancelled activities
            }

            // The router is given this instance's tenant, user, session and language, and
            // "PROCESSMANAGER" as the source.
            mrr = new MediaRequestRouter(this.TenantName, this.UserID.ToString(), this.SessionID.ToString(), this.CurrentLanguage, "PROCESSMANAGER");

            // The dispatch id filled in by UniqueID.Read is sent as text alongside the request.
            UniqueID.Read(ref Dispatch_ID);

            errorXml = mrr.SendRequestToMediaProcessor(sb_MessageXML.ToString(), "PROCESSMANAGER", Dispatch_ID.ToString(), sb_MediaXML.ToString());

            return errorXml;
        }

        /// <summary>
        /// Function to check for activity start conditions
        /// </summary>
        /// <param name="Root_InputProcessDoc"></param>
        /// <param name="NextActivityID"></param>
        /// <returns></returns>
        private bool CheckForActivityStartConditions(XPathNavigator Root_InputProcessDoc, string NextActivityID)
        {
            // Starts from true and returns false in only one case. The target must be a subflow
            // activity, reached from the process's start activity, with an AUTOMATIC start mode,
            // and its recorded STARTDATE must be neither today nor yesterday. When no STARTDATE
            // with YEAR, MONTH and DAY is found, today is assumed and the activity is allowed to
            // start.
            string str_StartMode = null;
            bool b_InitiateActivity = true;
            bool b_IsSubflowActivity = false;
            bool b_IsStartActivity = false;
            XPathNavigator xpnavTemp = null;
            XPathNavigator xpnavTempforToActivity = null;
            XPathNavigator xpnav_Trasition_To = null;
            XPathNavigator xpnavStartDate = null;
            DateTime startDate = DateTime.Today;

            // NextActivityID is inserted unquoted, so it is compared as a number, and only the
            // first matching transition is used. A transition into the activity must exist,
            // because the next line reads from the result without a null check.
            xpnav_Trasition_To = Root_InputProcessDoc.SelectSingleNode("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID/text() = " + NextActivityID + "]");

            // The start-activity flag is read from the transition's FROM activity, not from the
            // activity being started.
            xpnavTemp = xpnav_Trasition_To.SelectSingleNode("FROMACTIVITY/ACTIVITY/STARTACTIVITY");
            if (xpnavTemp != null && xpnavTemp.Value.ToUpper().Equals("TRUE"))
                b_IsStartActivity = true;

            xpnavTempforToActivity = xpnav_Trasition_To.SelectSingleNode("TOACTIVITY/ACTIVITY");
            if (xpnavTempforToActivity != null)
            {
                xpnavTemp = xpnavTempforToActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE");
                if (xpnavTemp != null)
                {
                    str_StartMode = xpnavTemp.Value.ToUpper();
                }
                else
                {
                    // "EMPTY" stands in for a missing start mode so that it can never equal
                    // AUTOMATIC below.
                    str_StartMode = "EMPTY";
                }

                xpnavTemp = xpnavTempforToActivity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");

                if (xpnavTemp != null)
                {
                    b_IsSubflowActivity = true;
                }
            }

            //Take actual start date(in acitve) of the activity and match with todays date - Start
            xpnavStartDate = Root_InputProcessDoc.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + NextActivityID + "]/STARTDATE");

            if (xpnavStartDate != null && xpnavStartDate.SelectSingleNode("YEAR") != null &&
            xpnavStartDate.SelectSingleNode("MONTH") != null && xpnavStartDate.SelectSingleNode("DAY") != null)
            {
                // Non-numeric parts or an impossible date, such as month 13, make this conversion
                // throw.
                startDate = new DateTime(Convert.ToInt32(xpnavStartDate.SelectSingleNode("YEAR").Value), Convert.ToInt32(xpnavStartDate.SelectSingleNode("MONTH").Value), Convert.ToInt32(xpnavStartDate.SelectSingleNode("DAY").Value));
            }

            //Take actual start date(in acitve) of the activity and match with todays date - End


            if (b_IsSubflowActivity)
            {
                if (b_IsStartActivity && str_StartMode == "AUTOMATIC")
                {
                    // Example with today being the 10th: a start date of the 10th or 9th leaves
                    // the activity allowed, while the 8th or the 11th blocks it.
                    if (startDate != DateTime.Today)
                    {
                        if (startDate != DateTime.Today.AddDays(-1))
                        {
                            b_InitiateActivity = false;
                        }
                    }
                }
            }
            return b_InitiateActivity;
        }

        /// <summary>
        /// Always sets b_InitiateActivity to true and returns str_SolutionName upper-cased, or ""
        /// when SOLUTIONNAME is missing or empty. Only the "MARKETING WORKBENCH" solution triggers
        /// an action. It posts an AUTO_ACTIVE status message for the activity through
        /// AddMessageToProcessQ and returns that call's error XML; every other solution returns
        /// null.
        /// </summary>
        private string CheckSolutionSpecificConditions(XPathNavigator xpNav_RootNav, string str_ActivityID, string str_CurrentToActivityStatus
                                                        , ref bool b_InitiateActivity, ref string str_SolutionName)
        {
            XPathNavigator xpnav_SolNav = null;
            string str_error = null;

            str_SolutionName = "";

            b_InitiateActivity = true;

            if (b_InitiateActivity)
            {
                xpnav_SolNav = xpNav_RootNav.SelectSingleNode("SOLUTIONNAME");
                if (xpnav_SolNav != null)
                {
                    str_SolutionName = xpnav_SolNav.Value;
                    if (!String.IsNullOrEmpty(str_SolutionName))
                    {
                        // The name is upper-cased because the switch below compares exact strings.
                        str_SolutionName = str_SolutionName.ToUpper();
                    }
                }
                switch (str_SolutionName)
                {
                    case ("MARKETING WORKBENCH"):
                        {
                            // The activity id is sent as the instance id, with empty package,
                            // process and activity definition ids.
                            str_error = AddMessageToProcessQ(str_ActivityID, "ACTIVITY", str_CurrentToActivityStatus, "AUTO_ACTIVE", "", "", "", str_SolutionName);
                            break;
                        }
                }
            }
            return str_error;
        }

        /// <summary>
        /// This method gets all the Marketing workbench files which are in 'Approved','Rejected'
        /// and in FilesForApproval state for the proccess represented by str_ProcessID
        /// </summary>
        /// <param name="str_ProcessID"></param>
        /// <returns></returns>
        private string GetMFApprovalFiles(string str_ProcessID, out string str_ProcessXML)
        {
            // Builds a search with session details embedded in it. The search selects the
            // process's APPROVEDFILES, REJECTEDFILES and FILESFORAPPROVAL file fields and its
            // review-detail records whose REVIEWSTATUS is Approved or Rejected. The result XML
            // goes to str_ProcessXML, and the search's error XML is returned. The process id is
            // inserted as raw text, like the other searches here.
            StringBuilder str_SearchXML = null;
            Welbeza.Services.Engines.WelbezaSearch asSearch = null;
            string errorXML = null;

            str_ProcessXML = null;
            str_SearchXML = new StringBuilder(50);

            str_SearchXML.Append(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + this.SessionID.ToString() + " ' UserID='" + this.UserID + "' TenantName='" + this.TenantName + "' Language='" + this.CurrentLanguage + "'/>" +
                                    @"<TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME FileRequired='YES'>APPROVEDFILES</FIELDNAME>
                                                <ALIAS>APPROVEDFILES</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME FileRequired='YES'>REJECTEDFILES</FIELDNAME>
                                                <ALIAS>REJECTEDFILES</ALIAS>
                                            </EXPRESSION>   
                                            <EXPRESSION>
                                                <FIELDNAME FileRequired='YES'>FILESFORAPPROVAL</FIELDNAME>
                                                <ALIAS>FILESFORAPPROVAL</ALIAS>
                                            </EXPRESSION>                                                
                                        </SELECTLIST>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>                                     
                                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + str_ProcessID + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_PROCESSREVIEWDETAILS'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>REVIEWFILEID</FIELDNAME>
                                                    <ALIAS>REVIEWFILEID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>REVIEWSTATUS</FIELDNAME>
                                                    <ALIAS>REVIEWSTATUS</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME FileRequired='YES'>FILEFORAPPROVAL</FIELDNAME>
                                                    <ALIAS>FILEFORAPPROVAL</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME FileRequired='YES'>CONSOLIDATEDFILE</FIELDNAME>
                                                    <ALIAS>CONSOLIDATEDFILE</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <FILTERID>1</FILTERID>                                     
                                                    <EXPRESSION>REVIEWSTATUS</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>Approved</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                                <FILTER>
                                                    <FILTERID>2</FILTERID>                                     
                                                    <EXPRESSION>REVIEWSTATUS</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>Rejected</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                        </RELATIONSHIP>
                                    </TARGETENTITY>
                                </SEARCH>");


            // This search goes through the WelbezaSearch engine with this instance's user,
            // language and tenant, not through the OM interface used by GetParentProcessDetails.
            asSearch = new Services.Engines.WelbezaSearch(this.UserID, this.CurrentLanguage, this.TenantName);

            // str_ProcessXML starts as null and is filled in by reference from the search result.
            errorXML = asSearch.GetHierarchialData(str_SearchXML.ToString(), ref str_ProcessXML);

            return errorXML;
        }
    }
}
