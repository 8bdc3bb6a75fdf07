/*
 * Builds XML fragments that describe an activity's performers, its sub-flow process and its join
 * and split restrictions, and stores contributor, resource and extra relation facets by wrapping
 * them in an ACTIVITY element and passing it to UpdateActivity. Values found in the caller's input
 * XML take precedence over values from the activity definition. Several methods delete the input
 * section they have read, such as ACTIVITY_PERFORMERTYPE, SUBFLOWACTIVITY,
 * TRANSITIONRESTRICTIONSFORACTIVITY or the copied relation nodes, so the navigators they receive
 * must be editable. Each method returns an error string, and callers treat null as success.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Welbeza.ProcessManager
{
    #region "ALProcessManager Class"
    /// <summary>
    /// this class handles all methods calls related to process manager 
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Updates Activity Contributor
        /// </summary>
        /// <param name="ActivityID">ActivityID.</param>
        /// <param name="nav_ActivityContributor">Activity Contributor Information.</param>
        /// <returns>string.</returns>
        private string UpdateActivityContributor(string ActivityID, XPathNavigator nav_ActivityContributor)
        {
            string sError = null;
            StringBuilder strQuery = null;
            string ActivityContributor = null;

            strQuery = new StringBuilder(100);

            // If the contributor has a USERID child, nothing is stored and null is returned. When
            // MoveToChild fails, the navigator stays on the contributor element, so the OuterXml
            // below is the contributor itself and not a child of it.
            if (nav_ActivityContributor.MoveToChild("USERID", "") == false)
            {
                // Only the activity ID is escaped. The contributor's outer XML is inserted as raw
                // markup, so it must already be well formed. The line breaks and spaces are layout
                // only.
                strQuery.Append("<ACTIVITY>  \r\n" +
                                            "                                            <ACTIVITYID>" + SecurityElement.Escape(ActivityID) + "</ACTIVITYID>" +
                                               nav_ActivityContributor.OuterXml +
                                            "\r\n" + "                                        </ACTIVITY>");

                ActivityContributor = strQuery.ToString();
                // The store is called in create mode with check-in and locking turned off.
                // UpdateActivity may rewrite ActivityContributor through the ref argument, but
                // only its error string is used here.
                sError = UpdateActivity(ref ActivityContributor, /* DoCreate */ true, /* DoCheckin */ false, /* DoLock */ false, /* DoDestroyLock */ false);                
            }
            return sError;
        }

        /// <summary>
        /// This method creates/updates the additional facets of the given Activity
        /// </summary>
        /// <param name="ActivityID">Activity ID</param>
        /// <param name="AdditionalFacetsNav">Navigator to the Additional Facets to be added to the Activity.</param>
        /// <returns></returns>
        private string UpdateAdditionalFacets(string ActivityID, XPathNavigator AdditionalFacetsNav, out string OutPutXML)
        {
            string sError = null;
            string ActivityString = null;
            XmlDocument objOutPutDoc = null;
            XPathDocument objOutPutXpathDoc = null;
            StringReader strQuery = null;
            XPathNavigator objNavigator = null;
            XPathNavigator navTemp = null;
            XPathNodeIterator NodesItr = null;
            XPathNodeIterator ActivityNodesItr = null;
            XmlNode nodeActivity = null;
            XmlNode nodeAdd = null;
            XmlNode nodeTemp = null;
            XmlAttribute nodeTempAtt = null;
            XPathNavigator ActivityIdNav = null;
            bool bAdditionalFacetsPresent = false;

            // The output document starts as an ACTIVITY root holding ACTIVITYID. InnerText escapes
            // the ID by itself, so no SecurityElement.Escape is needed.
            objOutPutDoc = new XmlDocument();
            nodeActivity = objOutPutDoc.CreateElement("ACTIVITY");
            objOutPutDoc.AppendChild(nodeActivity);

            nodeAdd = objOutPutDoc.CreateElement("ACTIVITYID");
            nodeAdd.InnerText = ActivityID;
            nodeActivity.AppendChild(nodeAdd);

            // Only the exact casings RELATION and Relation are matched, so a child with
            // TYPE='relation' is neither copied nor deleted.
            NodesItr = AdditionalFacetsNav.Select(@"child::node()[@TYPE='RELATION' or @TYPE='Relation']");

            while (NodesItr.MoveNext())
            {
                navTemp = NodesItr.Current;

                switch (navTemp.Name.ToUpper())
                {
                    // Relations with these names are left in place in the caller's input and are
                    // not stored by this method.
                    case "ACTIVITY_INFORMATION":
                    case "ACTIVITY_PERFORMERTYPE":
                    case "ACTIVITY_CONTRIBUTOR":
                    case "ACTIVITY_RESPONSE":
                    case "ACTIVITY_ITEM":
                    case "ACTIVITY_TOPIC":
                    case "ACTIVITY_WSDL":
                    case "SUBFLOWACTIVITY":
                    case "FROMACTIVITY":
                    case "PROCESS_ACTIVITY":
                    case "TOACTIVITY":
                    case "ACTIVITY_WEBSERVICE":
                    case "TRANSITIONRESTRICTIONSFORACTIVITY":
                        //Do NOTHING
                        break;

                    default:
                        // Any other relation marks the activity as having extra facets. It is
                        // copied into the output with TYPE set to upper-case RELATION, and then
                        // removed from the input.
                        bAdditionalFacetsPresent = true;

                        nodeTemp = objOutPutDoc.CreateElement(navTemp.Name);

                        nodeTempAtt = objOutPutDoc.CreateAttribute("TYPE");
                        nodeTempAtt.InnerText = "RELATION";

                        nodeTemp.Attributes.Append(nodeTempAtt);

                        // Only the child markup is copied. Attributes of the source element other
                        // than TYPE are lost.
                        nodeTemp.InnerXml = navTemp.InnerXml;
                        nodeActivity.AppendChild(nodeTemp);

                        // DeleteSelf needs an editable navigator, such as one created from an
                        // XmlDocument. A navigator over an XPathDocument throws
                        // NotSupportedException.
                        navTemp.DeleteSelf();

                        // The iterator is rebuilt after each deletion, and the scan restarts from
                        // the first relation child. For example, with children ACTIVITY_ITEM, NOTE
                        // and TAG, the first pass skips ACTIVITY_ITEM and moves NOTE. The second
                        // pass skips ACTIVITY_ITEM and moves TAG. The third pass finds only
                        // ACTIVITY_ITEM and ends. The loop ends because every restart has one
                        // fewer copyable node.
                        NodesItr = AdditionalFacetsNav.Select(@"child::node()[@TYPE='RELATION' or @TYPE='Relation']");

                        break;
                }//End of Switch
            }//end of while

            // When no extra facet was found, UpdateActivity is not called, OutPutXML is null and
            // the error is null.
            if (bAdditionalFacetsPresent)
            {
                ActivityString = objOutPutDoc.OuterXml;

                //Check in Activity
                sError = UpdateActivity(ref ActivityString, /* DoCreate */ true, /* DoCheckin */ false, /* DoLock */ false, /* DoDestroyLock */ false);
                if (sError == null)
                {
                    // RemoveAll also drops ACTIVITYID. The emptied ACTIVITY node is then reused as
                    // the container for the relations returned by the store.
                    nodeActivity.RemoveAll();

                    // ActivityString now holds the XML that UpdateActivity returned through the
                    // ref argument. That XML is parsed again to read the stored relations.
                    strQuery = new StringReader(ActivityString);
                    objOutPutXpathDoc = new XPathDocument(strQuery);

                    objNavigator = objOutPutXpathDoc.CreateNavigator();
                    ActivityIdNav = objNavigator.SelectSingleNode("descendant::ACTIVITY");
                    if (ActivityIdNav != null)
                    {
                        // Every relation child of the returned activity is collected, not only the
                        // ones sent in this call, with the same two casings accepted.
                        ActivityNodesItr = ActivityIdNav.Select(@"child::node()[@TYPE='RELATION' or @TYPE='Relation']");
                        if (ActivityNodesItr.Count > 0)
                        {
                            while (ActivityNodesItr.MoveNext())
                            {
                                navTemp = ActivityNodesItr.Current;

                                nodeTemp = objOutPutDoc.CreateElement(navTemp.Name);

                                nodeTempAtt = objOutPutDoc.CreateAttribute("TYPE");
                                nodeTempAtt.InnerText = "RELATION";

                                nodeTemp.Attributes.Append(nodeTempAtt);

                                nodeTemp.InnerXml = navTemp.InnerXml;
                                nodeActivity.AppendChild(nodeTemp);
                            }//End of while

                            // The result is an ACTIVITY element that holds only relation children,
                            // each with TYPE RELATION, and no ACTIVITYID.
                            OutPutXML = nodeActivity.OuterXml;
                        }
                        else
                        {
                            // A stored activity with no relation children gives a null OutPutXML,
                            // even though the error is null.
                            OutPutXML = null;
                        }
                    }
                    else
                    {
                        OutPutXML = null;
                    }// end of if condition
                }
                else
                {
                    OutPutXML = null;
                }//End of if condition
            }
            else
            {
                OutPutXML = null;
            }//End of if condition

            return sError;
        }

        private string CreateResources(string ActivityPerformer, string ActivityID, out string OutPutXML)
        {
            string sError = null;
            StringReader strQuery;
            string ActivityString = null;
            XPathDocument objOutPutXpathDoc = null;
            XPathNavigator objNavigator = null;
            XPathNavigator resourceNavNode = null;
            StringBuilder strQueryForHour = null;
            strQueryForHour = new StringBuilder();
            // ActivityPerformer is inserted as raw markup next to the escaped ID, so the caller
            // must pass well-formed XML.
            strQueryForHour.Append("<ACTIVITY>\r\n" +
                                        "                                        <ACTIVITYID>" + SecurityElement.Escape(ActivityID) + "</ACTIVITYID>" +
                                        ActivityPerformer +
                                    "\r\n" + "                                    </ACTIVITY>");

            ActivityString = strQueryForHour.ToString();

            // The activity is created or updated with check-in and locking off. On failure,
            // OutPutXML is null and the store's error is returned.
            sError = UpdateActivity(ref ActivityString, /* DoCreate */ true, /* DoCheckin */ false, /* DoLock */ false, /* DoDestroyLock */ false);
            if (sError == null)
            {
                strQuery = new StringReader(ActivityString);
                objOutPutXpathDoc = new XPathDocument(strQuery);
                objNavigator = objOutPutXpathDoc.CreateNavigator();
                // Only the first ACTIVITY_PERFORMERTYPE in the returned XML is used. Its InnerXml
                // holds the child markup without the wrapping element.
                resourceNavNode = objNavigator.SelectSingleNode("descendant::ACTIVITY_PERFORMERTYPE");
                if (resourceNavNode != null)
                {
                    OutPutXML = resourceNavNode.InnerXml;
                }
                else
                {
                    OutPutXML = null;
                }
            }
            else
            {
                OutPutXML = null;
            }//End of if condition
            return sError;
        }

        private string GetPerformerInformation(XPathNavigator ActivityDefNode, ref XPathNavigator InputXMLRootNode, out string TaskInformation)
        {
            XmlDocument objPerformerDoc = null;
            XmlNode nodePerformerTypeElement = null;

            string PerformerRefId = null;
            string PerformerTypeValue = null;
            XPathNavigator PerformerTypeNavigator = null;
            XPathNavigator PerformerNameNavigator = null;
            XPathNavigator PerformerTypeNavigator_Input = null;
            XPathNodeIterator Nodes = null;
            string sError = null;
            string PerformerTypeID = null;
            StringBuilder strQuery = null;
            string Comments = null;
            string Hours = null;
            string IsSelected = null;

            string PerformerResCatRel = null;
            XPathNodeIterator PerformerRelations = null;

            strQuery = new StringBuilder(100);

            objPerformerDoc = new XmlDocument();
            StringBuilder strExtendedAttribute = new StringBuilder();
            objPerformerDoc = new XmlDocument();

            nodePerformerTypeElement = objPerformerDoc.CreateElement("Root");
            objPerformerDoc.AppendChild(nodePerformerTypeElement);

            // Each PERFORMER under ACTIVITY_PERFORMER in the definition produces one PERFORMERTYPE
            // element in TaskInformation.
            Nodes = ActivityDefNode.Select("ACTIVITY_PERFORMER/PERFORMER");
            while (Nodes.MoveNext())
            {
                PerformerTypeNavigator = Nodes.Current;

                // PERFORMERTYPE, PERFORMERID, HOURS and COMMENTS must all be present in the
                // definition. If one is missing, SelectSingleNode returns null and reading Value
                // throws a NullReferenceException.
                PerformerTypeValue = PerformerTypeNavigator.SelectSingleNode("PERFORMERTYPE").Value;
                PerformerNameNavigator = PerformerTypeNavigator.SelectSingleNode("PERFORMERID");
                PerformerRefId = PerformerNameNavigator.Value;
                Hours = PerformerTypeNavigator.SelectSingleNode("HOURS").Value;
                //Capture the comments
                Comments = PerformerTypeNavigator.SelectSingleNode("COMMENTS").Value;

                PerformerTypeNavigator = Nodes.Current;
                // These values are reset for every performer, so an ISSELECTED, ID or relation set
                // from an earlier input match does not carry over to the next performer.
                IsSelected = "0";
                PerformerTypeID = string.Empty;
                PerformerRelations = null;
                if (InputXMLRootNode != null)
                {
                    PerformerTypeNavigator_Input = InputXMLRootNode.SelectSingleNode("ACTIVITY_PERFORMERTYPE");
                    if (PerformerTypeNavigator_Input != null)
                    {
                        // The input override is the PERFORMERTYPE whose ResourceDefinitionID
                        // attribute equals the definition's PERFORMERID, compared through the
                        // literal built by ToXPathLiteral.
                        XPathNavigator SpecfiedPerformer = PerformerTypeNavigator_Input.SelectSingleNode("PERFORMERTYPE[@ResourceDefinitionID = " + ToXPathLiteral(PerformerRefId) + "]");
                        if (SpecfiedPerformer != null)
                        {
                            // Each child present in the input replaces the definition value, and
                            // each absent child keeps it. ISSELECTED falls back to "0" and
                            // PERFORMERTYPEID falls back to empty.
                            if (SpecfiedPerformer.SelectSingleNode("TYPE") != null)
                            {
                                PerformerTypeValue = SpecfiedPerformer.SelectSingleNode("TYPE").Value;
                            }

                            if (SpecfiedPerformer.SelectSingleNode("HOURS") != null)
                            {
                                Hours = SpecfiedPerformer.SelectSingleNode("HOURS").Value;
                            }
                            if (SpecfiedPerformer.SelectSingleNode("COMMENTS") != null)
                            {
                                Comments = SpecfiedPerformer.SelectSingleNode("COMMENTS").Value;
                            }
                            if (SpecfiedPerformer.SelectSingleNode("ISSELECTED") != null)
                            {
                                IsSelected = SpecfiedPerformer.SelectSingleNode("ISSELECTED").Value;
                            }
                            if (SpecfiedPerformer.SelectSingleNode("PERFORMERTYPEID") != null)
                            {
                                PerformerTypeID = SpecfiedPerformer.SelectSingleNode("PERFORMERTYPEID").Value;
                            }
                            // Any relation children of the matched input performer are kept and
                            // later emitted in place of the default relation.
                            PerformerRelations = SpecfiedPerformer.Select("child::node()[@TYPE='RELATION']");
                        }
                    }
                }
                // The comparison ignores case. Any other type, including an empty one, gets the
                // group relation name.
                if (PerformerTypeValue.ToUpper() == "RESOURCECATEGORY")
                {
                    PerformerResCatRel = "PERFORMERTYPE_RESCAT";
                }
                else
                {
                    PerformerResCatRel = "PERFORMERTYPE_GROUP";
                }

                // Type, hours and selection are escaped. Comments go through
                // TrimAndReplaceSpecialChars instead of SecurityElement.Escape.
                strQuery.AppendFormat(@"<PERFORMERTYPE>
                                                <TYPE>{0}</TYPE>                                                
                                                <COMMENTS>{1}</COMMENTS>
                                                <HOURS>{2}</HOURS>
                                                <ISSELECTED>{3}</ISSELECTED>", SecurityElement.Escape(PerformerTypeValue), ALSpecialCharHandling.TrimAndReplaceSpecialChars(Comments), SecurityElement.Escape(Hours), SecurityElement.Escape(IsSelected));

                // An empty or missing PERFORMERTYPEID gets a fresh ID from GetUniqueId, so a
                // performer without an input ID gets a new ID on every call.
                if (string.IsNullOrEmpty(PerformerTypeID))
                {
                    PerformerTypeID = GetUniqueId();
                }

                strQuery.AppendFormat(@"<PERFORMERTYPEID>{0}</PERFORMERTYPEID>", SecurityElement.Escape(PerformerTypeID));

                //check whether it contains PROCESS_MODEL_DEVIATION RELATION 
                if (PerformerRelations != null && PerformerRelations.Count > 0)
                {
                    foreach (XPathNavigator modelDeviationVariables in PerformerRelations)
                    {
                        strQuery.Append(modelDeviationVariables.OuterXml);
                    }
                }
                else
                {
                    strQuery.AppendFormat(@"<{0} TYPE='RELATION'>{1}</{0}>", PerformerResCatRel, SecurityElement.Escape(PerformerRefId));
                }

                strQuery.Append("</PERFORMERTYPE>");
            }

            // The input ACTIVITY_PERFORMERTYPE section is deleted once, after all performers are
            // read. The navigator holds the lookup from the last iteration, so with no performers
            // it stays null and the input is left unchanged.
            if (InputXMLRootNode != null && PerformerTypeNavigator_Input != null)
            {
                PerformerTypeNavigator_Input.DeleteSelf();
            }

            // TaskInformation is a run of sibling PERFORMERTYPE elements with no wrapping root. It
            // is an empty string when the definition lists no performers.
            TaskInformation = strQuery.ToString();

            // sError is never assigned in this method, so null is always returned.
            return sError;
        }

        private string GetSubFlowInformation(XPathNavigator ActivityDefNode, XPathNavigator InputXMLRootNode, string ActStartDate, out string SubFlowPackageDefID, out string SubFlowProcessDefID, out string SubFlowProcess)
        {
            string ServerErrorMessage = null;
            string SubFlowpakageDefId = null;
            string SubFlowProcessDefId = null;
            string strProcessName = null;
            XPathNavigator SubFlowPackageTempNode = null;

            XmlDocument newXMLDoc;
            XmlNode newXMLDocRootNode;
            XmlNode SubFlow_StartTime;
            XmlNode SubFlow_ProcessName;

            string strSubFlowVariablesInputXML;
            XmlAttribute myAttr;

            newXMLDoc = new XmlDocument();

            // The package ID, the process ID and the activity name each come from the definition.
            // Each one stays null when its node is absent.
            SubFlowPackageTempNode = ActivityDefNode.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PACKAGEREFID");
            if (SubFlowPackageTempNode != null)
            {
                SubFlowpakageDefId = SubFlowPackageTempNode.Value;
            }

            SubFlowPackageTempNode = ActivityDefNode.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PROCESSREFID");
            if (SubFlowPackageTempNode != null)
            {
                SubFlowProcessDefId = SubFlowPackageTempNode.Value;
            }

            SubFlowPackageTempNode = ActivityDefNode.SelectSingleNode("ACTIVITYNAME");
            if (SubFlowPackageTempNode != null)
            {
                strProcessName = SubFlowPackageTempNode.Value;
                SubFlowPackageTempNode = null;
            }

            if (InputXMLRootNode != null)
            {
                // If the input has a SUBFLOWACTIVITY, its inner markup becomes the sub-flow
                // document, and the element is removed from the caller's input.
                XPathNavigator SupplierInputXMLRootNode = InputXMLRootNode.SelectSingleNode("SUBFLOWACTIVITY");
                if (SupplierInputXMLRootNode != null)
                {
                    strSubFlowVariablesInputXML = SupplierInputXMLRootNode.InnerXml;
                    SupplierInputXMLRootNode.DeleteSelf();
                    // LoadXml needs exactly one root element. The root must be named
                    // WORKFLOWPROCESS, because otherwise newXMLDocRootNode is null and the
                    // STARTDATE lookup throws.
                    newXMLDoc.LoadXml(strSubFlowVariablesInputXML);
                    newXMLDocRootNode = newXMLDoc.SelectSingleNode("WORKFLOWPROCESS");
                    SubFlow_StartTime = newXMLDocRootNode.SelectSingleNode("STARTDATE");
                    // Both branches set STARTDATE to ActStartDate, and the else branch first
                    // creates the element if it is missing. InnerXml parses ActStartDate as
                    // markup.
                    if (SubFlow_StartTime != null && SubFlow_StartTime.HasChildNodes)
                    {
                        SubFlow_StartTime.InnerXml = ActStartDate;
                    }
                    else
                    {
                        if (SubFlow_StartTime == null)
                        {
                            SubFlow_StartTime = newXMLDoc.CreateElement("STARTDATE");
                            newXMLDocRootNode.AppendChild(SubFlow_StartTime);
                        }
                        SubFlow_StartTime.InnerXml = ActStartDate;
                    }
                }
                else
                {
                    // Without an input sub-flow, a minimal WORKFLOWPROCESS is built, with
                    // ProcessDefinitionID taken from the definition and a STARTDATE. The input
                    // path does not add this attribute.
                    newXMLDocRootNode = newXMLDoc.CreateElement("WORKFLOWPROCESS");
                    myAttr = newXMLDoc.CreateAttribute("ProcessDefinitionID");
                    myAttr.InnerText = SubFlowProcessDefId;
                    newXMLDocRootNode.Attributes.Append(myAttr);
                    newXMLDoc.AppendChild(newXMLDocRootNode);

                    SubFlow_StartTime = newXMLDoc.CreateElement("STARTDATE");
                    SubFlow_StartTime.InnerXml = ActStartDate;
                    newXMLDocRootNode.AppendChild(SubFlow_StartTime);
                }
            }
            else
            {
                newXMLDocRootNode = newXMLDoc.CreateElement("WORKFLOWPROCESS");
                myAttr = newXMLDoc.CreateAttribute("ProcessDefinitionID");
                myAttr.InnerText = SubFlowProcessDefId;
                newXMLDocRootNode.Attributes.Append(myAttr);
                newXMLDoc.AppendChild(newXMLDocRootNode);

                SubFlow_StartTime = newXMLDoc.CreateElement("STARTDATE");
                SubFlow_StartTime.InnerXml = ActStartDate;
                newXMLDocRootNode.AppendChild(SubFlow_StartTime);
            }
            // The root is looked up again so that the code below works the same way for all three
            // branches.
            newXMLDocRootNode = newXMLDoc.SelectSingleNode("WORKFLOWPROCESS");
            SubFlow_ProcessName = newXMLDocRootNode.SelectSingleNode("PROCESSNAME");
            // A PROCESSNAME from the input is kept. Otherwise the activity's name from the
            // definition is used, and it is null when ACTIVITYNAME is absent.
            if (SubFlow_ProcessName == null)
            {
                //set process name to newXML from the activity name
                SubFlow_ProcessName = newXMLDoc.CreateElement("PROCESSNAME");
                SubFlow_ProcessName.InnerText = strProcessName;
                newXMLDocRootNode.AppendChild(SubFlow_ProcessName);
            }

            //set a WORKFLOWPROCESSID in input xml
            XmlNode CWFID_Node = newXMLDocRootNode.SelectSingleNode("WORKFLOWPROCESSID");
            // A WORKFLOWPROCESSID from the input is kept. Otherwise a new unique ID is added.
            if (CWFID_Node == null)
            {
                CWFID_Node = newXMLDoc.CreateElement("WORKFLOWPROCESSID");
                CWFID_Node.InnerText = GetUniqueId();
                newXMLDocRootNode.AppendChild(CWFID_Node);
            }

            // ServerErrorMessage is never assigned, so the IDs and the sub-flow XML are always
            // returned and the error is always null.
            if (ServerErrorMessage == null)
            {
                SubFlowPackageDefID = SubFlowpakageDefId;
                SubFlowProcessDefID = SubFlowProcessDefId;
                SubFlowProcess = newXMLDoc.OuterXml;
            }
            else
            {
                SubFlowPackageDefID = null;
                SubFlowProcessDefID = null;
                SubFlowProcess = null;
            }//End of if condition

            return ServerErrorMessage;
        }

        private string GetTransitionRestriction(XPathNavigator ActivityDefNode, XPathNavigator InputXMLRootNode, out string TransRestriction, ref bool IsParentID)
        {
            XPathNavigator TransRestrictionTempNode = null;
            XPathNavigator NavigatorTempNode = null;
            string ServerErrorMessage = null;

            StringBuilder strQuery = new StringBuilder();

            // When the input has child nodes, a JOIN under the input's
            // TRANSITIONRESTRICTIONSFORACTIVITY/TRANSITIONRESTRICTION takes precedence. The
            // definition's ACTIVITY_TRANSITIONRESTRICTIONS JOIN is used only when the input has
            // none.
            if (InputXMLRootNode != null && InputXMLRootNode.HasChildren == true)
            {
                TransRestrictionTempNode = InputXMLRootNode.SelectSingleNode("TRANSITIONRESTRICTIONSFORACTIVITY/TRANSITIONRESTRICTION/JOIN");
                if (TransRestrictionTempNode != null)
                {
                    strQuery.Append("<TRANSITIONRESTRICTION>");

                    // The type name is fixed. TYPE is optional, and without it the element carries
                    // only the type name.
                    strQuery.Append("<TRANSITIONRESTRICTIONTYPENAME>Join</TRANSITIONRESTRICTIONTYPENAME>");

                    NavigatorTempNode = TransRestrictionTempNode.SelectSingleNode("TYPE");
                    if (NavigatorTempNode != null)
                    {
                        strQuery.AppendFormat(@"<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", SecurityElement.Escape(NavigatorTempNode.Value));
                    }

                    strQuery.Append("</TRANSITIONRESTRICTION>");

                    NavigatorTempNode = null;
                    TransRestrictionTempNode = null;
                }
                else
                {
                    TransRestrictionTempNode = ActivityDefNode.SelectSingleNode("ACTIVITY_TRANSITIONRESTRICTIONS/TRANSITIONRESTRICTION/JOIN");
                    if (TransRestrictionTempNode != null)
                    {
                        strQuery.Append("<TRANSITIONRESTRICTION>");
                        strQuery.Append("<TRANSITIONRESTRICTIONTYPENAME>Join</TRANSITIONRESTRICTIONTYPENAME>");
                        NavigatorTempNode = TransRestrictionTempNode.SelectSingleNode("TYPE");
                        if (NavigatorTempNode != null)
                        {
                            strQuery.AppendFormat(@"<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", SecurityElement.Escape(NavigatorTempNode.Value));
                        }

                        strQuery.Append("</TRANSITIONRESTRICTION>");

                        NavigatorTempNode = null;
                        TransRestrictionTempNode = null;
                    }
                }

            }
            else
            {
                // With null or childless input, only the definition's JOIN is read.
                TransRestrictionTempNode = ActivityDefNode.SelectSingleNode("ACTIVITY_TRANSITIONRESTRICTIONS/TRANSITIONRESTRICTION/JOIN");
                if (TransRestrictionTempNode != null)
                {
                    strQuery.Append("<TRANSITIONRESTRICTION>");
                    strQuery.Append("<TRANSITIONRESTRICTIONTYPENAME>Join</TRANSITIONRESTRICTIONTYPENAME>");
                    NavigatorTempNode = TransRestrictionTempNode.SelectSingleNode("TYPE");
                    if (NavigatorTempNode != null)
                    {
                        strQuery.AppendFormat(@"<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", SecurityElement.Escape(NavigatorTempNode.Value));
                    }

                    strQuery.Append("</TRANSITIONRESTRICTION>");

                    NavigatorTempNode = null;
                    TransRestrictionTempNode = null;
                }
            }

            // Unlike the join, a SPLIT is read from the definition only when the input is null or
            // childless. A non-empty input without a SPLIT produces no split restriction.
            if (InputXMLRootNode != null && InputXMLRootNode.HasChildren == true)
            {
                TransRestrictionTempNode = InputXMLRootNode.SelectSingleNode("TRANSITIONRESTRICTIONSFORACTIVITY/TRANSITIONRESTRICTION/SPLIT");
                if (TransRestrictionTempNode != null)
                {
                    strQuery.Append("<TRANSITIONRESTRICTION>");

                    strQuery.Append("<TRANSITIONRESTRICTIONTYPENAME>Split</TRANSITIONRESTRICTIONTYPENAME>");

                    NavigatorTempNode = TransRestrictionTempNode.SelectSingleNode("TYPE");
                    if (NavigatorTempNode != null)
                    {
                        strQuery.AppendFormat(@"<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", SecurityElement.Escape(NavigatorTempNode.Value));
                    }

                    strQuery.Append("</TRANSITIONRESTRICTION>");

                    NavigatorTempNode = null;
                    TransRestrictionTempNode = null;
                }
            }
            else
            {
                // For example, a definition with JOIN TYPE AND and SPLIT TYPE XOR, and no input,
                // yields two TRANSITIONRESTRICTION elements, join first, with types AND and XOR.
                TransRestrictionTempNode = ActivityDefNode.SelectSingleNode("ACTIVITY_TRANSITIONRESTRICTIONS/TRANSITIONRESTRICTION/SPLIT");
                if (TransRestrictionTempNode != null)
                {
                    strQuery.Append("<TRANSITIONRESTRICTION>");

                    strQuery.Append("<TRANSITIONRESTRICTIONTYPENAME>Split</TRANSITIONRESTRICTIONTYPENAME>");

                    NavigatorTempNode = TransRestrictionTempNode.SelectSingleNode("TYPE");
                    if (NavigatorTempNode != null)
                    {
                        strQuery.AppendFormat(@"<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", SecurityElement.Escape(NavigatorTempNode.Value));
                    }

                    strQuery.Append("</TRANSITIONRESTRICTION>");

                    NavigatorTempNode = null;
                    TransRestrictionTempNode = null;
                }
            }

            if (InputXMLRootNode != null && InputXMLRootNode.HasChildren == true)
            {
                // The consumed TRANSITIONRESTRICTIONSFORACTIVITY section is removed from the
                // caller's input, which needs an editable navigator.
                TransRestrictionTempNode = InputXMLRootNode.SelectSingleNode("TRANSITIONRESTRICTIONSFORACTIVITY");
                if (TransRestrictionTempNode != null)
                {
                    TransRestrictionTempNode.DeleteSelf();
                }
            }

            // No error is ever set, so TransRestriction is always the built string. It may be
            // empty when neither the input nor the definition has a restriction.
            if (ServerErrorMessage == null)
            {
                TransRestriction = strQuery.ToString();
            }
            else
            {
                TransRestriction = null;
            }//End of if condition

            return ServerErrorMessage;
        }

    }

    #endregion ALProcessManager Class
}
