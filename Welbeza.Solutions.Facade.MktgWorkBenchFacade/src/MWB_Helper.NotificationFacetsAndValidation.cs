/*
 * Builds and checks XML fragments for workflow, resource and grid data. It reads a tenant's
 * notification configuration to collect related facet fragments and filters an activity's facet
 * list. It assembles disassociation XML for resources and allocations, builds a sorted user and
 * group search input, and swaps named hierarchy names in grid XML for localised text. It also
 * finds the active step of an assignment task, checks a topic's status through a search, and
 * validates numeric input. The methods do not call one another, except that the topic check uses
 * its private search builder; the rest share only the instance's TenantName, SessionID, UserID and
 * CurrentLanguage, which they pass on to other facades, localisation and the tenant settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Linq;
using System.Xml.XPath;
using System.IO;
using System.Collections;
using System.Web;
using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.PMFacade;



namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{

    public partial class MWB_Helper : BaseFacade
    {

        /// <summary>
        /// For each comma-separated notification type ID, finds the WFType element for
        /// WorkflowTypeID in the tenant's notification configuration file and appends every child
        /// of its RELATEDFACETS element as serialised XML. It then appends two fixed RELATIONSHIP
        /// blocks. The result is a run of sibling fragments with no root element; when the file
        /// does not exist it holds only the two fixed blocks.
        /// </summary>
        public void GetAssociatedFacetListForNotifications(string NotificationTypeIDs, string WorkflowTypeID, string SolutionName, out string AssociatedFacetList)
        {
            string solutionNotificationConfigurationXMLPath = null;
            // The out parameter starts empty so the Contains test and the concatenation below have
            // a string to work on.
            AssociatedFacetList = string.Empty;
            solutionNotificationConfigurationXMLPath = Welbeza.ALCommon.GetSolutionConfigurationXMLPath(this.TenantName, SolutionName, "NotificationConfiguration");
            // Split does not trim, so "3, 7" yields "3" and " 7", and the second matches only an
            // attribute holding that leading space. A null NotificationTypeIDs throws a
            // NullReferenceException here.
            foreach (string NotificationTypeID in NotificationTypeIDs.Split(','))
            {
                if (File.Exists(solutionNotificationConfigurationXMLPath))
                {
                    XDocument Doc_NotCon = XDocument.Load(solutionNotificationConfigurationXMLPath);
                    // Both IDs are placed inside single-quoted XPath literals. XPathSelectElement
                    // returns only the first matching WFType, so a duplicate WFType entry for the
                    // same pair is never read.
                    XElement relatedfacets = Doc_NotCon.XPathSelectElement("NOTIFICATIONCONFIGURATION/NotificationType[@NotificationTypeID='" + NotificationTypeID + "']/WFType[@WFTypeID='" + WorkflowTypeID + "']");
                    if (relatedfacets != null)
                    {
                        // A matched WFType is expected to have a RELATEDFACETS child; Element
                        // returns null without one, and calling Elements on that throws.
                        IEnumerable<XElement> relFacetList = relatedfacets.Element("RELATEDFACETS").Elements();

                        foreach (XElement act in relFacetList)
                        {
                            // Duplicates are detected by a substring test on the serialised text.
                            // If IDs "3,7" both list the same RELATIONSHIP element, it is added
                            // once. A copy that differs in attribute order or whitespace is added
                            // again.
                            if (!AssociatedFacetList.Contains(act.ToString()))
                                AssociatedFacetList = AssociatedFacetList + act.ToString();
                        }

                    }
                }
            }

            // These two blocks are appended whether or not any configured facet was found, so the
            // process and workflow-information fields are always part of the returned list.
            AssociatedFacetList = AssociatedFacetList + @"<RELATIONSHIP NAME='PROCESS_INFORMATION'>
                                        <SELECTLIST>
							                <EXPRESSION>
								                <FIELDNAME>PERCENTDONE</FIELDNAME>
								                <ALIAS>PERCENTDONE</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>FINISHMODE</FIELDNAME>
								                <ALIAS>FINISHMODE</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>NOTIFYCONTRIBUTORSONRESPONSE</FIELDNAME>
								                <ALIAS>NOTIFYCONTRIBUTORSONRESPONSE</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>LASTREMINDERSENT</FIELDNAME>
								                <ALIAS>LASTREMINDERSENT</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>DURATIONUNIT</FIELDNAME>
								                <ALIAS>DURATIONUNIT</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
								                <ALIAS>PROCESSDEFINITIONID</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>NOTIFYONRESPONSE</FIELDNAME>
								                <ALIAS>NOTIFYONRESPONSE</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>PROCESSCOST</FIELDNAME>
								                <ALIAS>PROCESSCOST</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
								                <ALIAS>PACKAGEDEFINITIONID</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>DURATION</FIELDNAME>
								                <ALIAS>DURATION</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
								                <ALIAS>COMPLETEDDURATION</ALIAS>
							                </EXPRESSION>
                                        </SELECTLIST>
                                    </RELATIONSHIP>
                                    <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                        <SELECTLIST>
							                <EXPRESSION>
								                <FIELDNAME>ROUTEMETHOD</FIELDNAME>
								                <ALIAS>ROUTEMETHOD</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
								                <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>REVISIONNUMBER</FIELDNAME>
								                <ALIAS>REVISIONNUMBER</ALIAS>
							                </EXPRESSION>
							                <EXPRESSION>
								                <FIELDNAME>REMINDERFREQUENCY</FIELDNAME>
								                <ALIAS>REMINDERFREQUENCY</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>NOTIFYINADVANCE</FIELDNAME>
								                <ALIAS>NOTIFYINADVANCE</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>NOTIFYNOOFDAYS</FIELDNAME>
								                <ALIAS>NOTIFYNOOFDAYS</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>APPROVALSJOBID</FIELDNAME>
								                <ALIAS>APPROVALSJOBID</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>NOTIFYIFJOBDELAYED</FIELDNAME>
								                <ALIAS>NOTIFYIFJOBDELAYED</ALIAS>
							                </EXPRESSION>
                                            <EXPRESSION>
								                <FIELDNAME>WORKFLOWCATEGORY</FIELDNAME>
								                <ALIAS>WORKFLOWCATEGORY</ALIAS>
							                </EXPRESSION>
                                        </SELECTLIST>
                                    </RELATIONSHIP>";



        }

        /// <summary>
        /// Performs the same lookup and substring deduplication as
        /// GetAssociatedFacetListForNotifications but appends no fixed blocks. The result stays
        /// empty when the file is missing or no WFType matches.
        /// </summary>
        public void GetAssociatedFacetListForNotifications_Brief(string NotificationTypeIDs, string WorkflowTypeID, string SolutionName, out string AssociatedFacetList)
        {
            string solutionNotificationConfigurationXMLPath = null;
            AssociatedFacetList = string.Empty;
            solutionNotificationConfigurationXMLPath = Welbeza.ALCommon.GetSolutionConfigurationXMLPath(this.TenantName, SolutionName, "NotificationConfiguration");
            foreach (string NotificationTypeID in NotificationTypeIDs.Split(','))
            {
                if (File.Exists(solutionNotificationConfigurationXMLPath))
                {
                    XDocument Doc_NotCon = XDocument.Load(solutionNotificationConfigurationXMLPath);
                    XElement relatedfacets = Doc_NotCon.XPathSelectElement("NOTIFICATIONCONFIGURATION/NotificationType[@NotificationTypeID='" + NotificationTypeID + "']/WFType[@WFTypeID='" + WorkflowTypeID + "']");
                    if (relatedfacets != null)
                    {
                        IEnumerable<XElement> relFacetList = relatedfacets.Element("RELATEDFACETS").Elements();

                        foreach (XElement act in relFacetList)
                        {
                            if (!AssociatedFacetList.Contains(act.ToString()))
                                AssociatedFacetList = AssociatedFacetList + act.ToString();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Removes from a semicolon-separated facet list the entry that equals the RELATIONSHIPNAME
        /// of the activity's component facet. For example, "Alpha;Beta;Gamma" with RELATIONSHIPNAME
        /// "BETA" returns "Alpha;Gamma". The list is returned unchanged when the activity has no
        /// ACTIVITY_COMPONENTFACET or no FACET under it.
        /// </summary>
        public string GetActivityAssociatedFacets(XElement xEleProcess, string ActivityDefID, string ActAssociatedFacets)
        {
            StringBuilder sb_FactesToAssociate = null;
            XElement xEleActivity = null;
            XElement xEleFacet = null;
            string[] AssociatedFacetArray;
            string FacetArray;

            sb_FactesToAssociate = new StringBuilder(100);

            // Single throws InvalidOperationException when no ACTIVITY, or more than one, has this
            // ACTIVITYDEFID. The caller must therefore pass an ID that occurs exactly once under
            // PROCESS_ACTIVITY.
            xEleActivity = xEleProcess.Element("PROCESS_ACTIVITY").Elements("ACTIVITY").Single(act => act.Element("ACTIVITYDEFID").Value == ActivityDefID);

            if (xEleActivity != null && xEleActivity.Element("ACTIVITY_COMPONENTFACET") != null)
            {
                xEleFacet = xEleActivity.Element("ACTIVITY_COMPONENTFACET").Element("FACET");
                if (xEleFacet != null)
                {
                    AssociatedFacetArray = ActAssociatedFacets.Split(';');
                    foreach (string Elem in AssociatedFacetArray)
                    {
                        // Only the list entry is upper-cased. An entry is therefore dropped only
                        // when RELATIONSHIPNAME is itself stored in upper case; "beta" is removed
                        // against "BETA" but not against "Beta".
                        if (Elem.ToUpper() != xEleFacet.Element("RELATIONSHIPNAME").Value)
                        {
                            sb_FactesToAssociate.Append(Elem + ";");
                        }
                    }
                }
                else
                {
                    return ActAssociatedFacets;
                }

            }
            else
            {
                return ActAssociatedFacets;
            }

            // Strips the trailing separator that each kept entry carries. When every entry is
            // removed the builder is empty and "" is returned. An empty input splits into one
            // empty entry that is kept as ";"; with length 1 it is not trimmed, so ";" is
            // returned.
            if (sb_FactesToAssociate.Length > 1)
            {
                sb_FactesToAssociate.Remove(sb_FactesToAssociate.Length - 1, 1);
            }

            return sb_FactesToAssociate.ToString();
        }

        /// <summary>
        /// Returns true only when the ACTIVITY whose ActivityID attribute matches has more than one
        /// RESOURCE child marked Selected as true in any letter case. It returns false when that
        /// activity is absent or has zero or one selected resource.
        /// </summary>
        public bool CheckIfMultipleResourcesAreAssociated(XPathDocument xpResDoc, string ActivityID)
        {
            XPathNodeIterator xpResNodeIter = null;
            XPathNavigator xpResNav = null;

            xpResNav = xpResDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY [@ActivityID='" + ActivityID + "']");

            if (xpResNav != null)
            {
                // XPath 1.0 has no upper-case function, so translate maps a to z onto A to Z;
                // "true", "True" and "TRUE" all match.
                xpResNodeIter = xpResNav.Select("RESOURCE [(translate(@Selected,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE')]");

                if (xpResNodeIter != null)
                {
                    if (xpResNodeIter.Count > 1)
                        return true;
                }
            }

            return false;
        }

        //Assemble xml to disassociate the old resources
        public string ProcessActivityResourceXML(XPathDocument xpResDoc, XmlNode ActivityNode, string ActivityID, string SelectedGroupID)
        {
            XPathNodeIterator xpResNodeIter = null;
            XPathNavigator xpResNav = null;
            StringBuilder sb_ResourceXML = null;

            string ActivityResourceDisassociation = null;
            XmlNode xNode = null;

            // Looks up the same activity in the resource document as
            // CheckIfMultipleResourcesAreAssociated. A disassociation fragment is emitted for each
            // selected resource other than SelectedGroupID that also appears in ActivityNode's
            // ACTIVITY_RESOURCE and has an actual resource ID. The return value is null when the
            // activity is absent or no fragment is produced.
            xpResNav = xpResDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY [@ActivityID='" + ActivityID + "']");

            if (xpResNav != null)
            {
                //bring all the resources where user has selected
                xpResNodeIter = xpResNav.Select("RESOURCE [(translate(@Selected,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE')]");

                while (xpResNodeIter.MoveNext())
                {
                    // The resource equal to SelectedGroupID gets no disassociation entry, so it
                    // stays associated while the other selected resources are detached.
                    if (xpResNodeIter.Current.GetAttribute("ResourceID", "") == SelectedGroupID)
                    {
                        continue;
                    }
                    else if (ActivityNode.SelectSingleNode("ACTIVITY_RESOURCE/RESOURCE[RESOURCEID='" + xpResNodeIter.Current.GetAttribute("ResourceID", "") + "']") != null)
                    {
                        //Select ActualResource(Group/User) ID
                        xNode = ActivityNode.SelectSingleNode("ACTIVITY_RESOURCE/RESOURCE[RESOURCEID='" + xpResNodeIter.Current.GetAttribute("ResourceID", "") + "']/ACTUAL_RESOURCE/RESOURCE/RESOURCEID");

                        // The ACTUAL_RESOURCE content is the nested actual resource ID, not the
                        // outer one. For example, resource R1 whose actual resource is G9 yields
                        // RESOURCEID R1 with ACTUAL_RESOURCE G9 marked DISASSOCIATE='TRUE'.
                        if (xNode != null)
                        {
                            sb_ResourceXML = new StringBuilder(200);
                            sb_ResourceXML.Append("<RESOURCE MODIFIED='TRUE'>");
                            sb_ResourceXML.AppendFormat("<RESOURCEID>{0}</RESOURCEID>", xpResNodeIter.Current.GetAttribute("ResourceID", ""));
                            sb_ResourceXML.AppendFormat("<ACTUAL_RESOURCE TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</ACTUAL_RESOURCE>", xNode.InnerText);
                            sb_ResourceXML.Append("</RESOURCE>");

                            // The accumulator starts as null. Concatenating null with a string
                            // gives that string, so the first fragment needs no special case, and
                            // null remains when nothing is appended.
                            ActivityResourceDisassociation += sb_ResourceXML.ToString();
                        }
                    }
                }
            }

            return ActivityResourceDisassociation;
        }


        /// <summary>
        /// Builds a SEARCHINPUTXML USERGROUPCOLLECTION that lists groups first, sorted by
        /// GROUPNAME, then users sorted by display name. Either navigator may be null. IDs get a
        /// "_G" or "_U" suffix, so group 5 and user 5 become "5_G" and "5_U" and do not collide.
        /// </summary>
        public string PrepareUserGroupListSearchXml(XPathNavigator xpathNav_ProcessGroup, XPathNavigator xpathNav_ProcessUser)
        {
            StringBuilder SearchXmlToReturn = null;
            XPathNodeIterator xpNavIter = null;

            XPathExpression xPathExpression;
            XPathDocument xpath_Doc;

            MWB_Helper MWBHelperObj = null;


            SearchXmlToReturn = new StringBuilder(200);
            SearchXmlToReturn.Append("<SEARCHINPUTXML><USERGROUPCOLLECTION>");

            if (xpathNav_ProcessGroup != null)
            {
                xPathExpression = System.Xml.XPath.XPathExpression.Compile("GROUP");
                // This is an ascending text sort on the raw GROUPNAME values, applied before
                // TrimAndReplaceSpecialChars cleans them for output.
                xPathExpression.AddSort("GROUPNAME", System.Xml.XPath.XmlSortOrder.Ascending, System.Xml.XPath.XmlCaseOrder.None, "", System.Xml.XPath.XmlDataType.Text);
                xpNavIter = xpathNav_ProcessGroup.Select(xPathExpression);

                while (xpNavIter.MoveNext())
                {
                    // Only the group name is passed through TrimAndReplaceSpecialChars. GROUPID
                    // and the localised "Group_Shared" label are inserted as they are.
                    SearchXmlToReturn.Append(@"<USERGROUP>
                                                <USERGROUPID>" + xpNavIter.Current.SelectSingleNode("GROUPID").Value + @"_G</USERGROUPID>
                                                <USERGROUPNAME>" + ALSolutionCommon.TrimAndReplaceSpecialChars(xpNavIter.Current.SelectSingleNode("GROUPNAME").Value) + @"</USERGROUPNAME>
                                                <USERGROUPTYPE>Group</USERGROUPTYPE>
                                                <USERGROUPTYPEDISPLAY>" + Localization.GetString("ALResource", this.TenantName, "Group_Shared") + @"</USERGROUPTYPEDISPLAY>
                                              </USERGROUP>");
                }
            }
            xpNavIter = null;

            if (xpathNav_ProcessUser != null)
            {
                //get User Name
                MWBHelperObj = new MWB_Helper(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                // User names come from getUserName rather than from a stored field, so they cannot
                // be sorted in this select. Users are first written to a temporary
                // USERGROUPCOLLECTION, which is re-parsed and sorted below.
                xpNavIter = xpathNav_ProcessUser.Select("USER");
                StringBuilder temp_String = new StringBuilder(150);

                if (xpNavIter.Count >= 1)
                {
                    temp_String.Append("<USERGROUPCOLLECTION>");

                    while (xpNavIter.MoveNext())
                    {
                        temp_String.Append(@"<USERGROUP>
                                            <USERGROUPID>" + xpNavIter.Current.SelectSingleNode("USERID").Value + @"_U</USERGROUPID>
                                            <USERGROUPNAME>" + ALSolutionCommon.TrimAndReplaceSpecialChars(MWBHelperObj.getUserName(xpNavIter.Current)) + @"</USERGROUPNAME>
                                            <USERGROUPTYPE>User</USERGROUPTYPE>
                                            <USERGROUPTYPEDISPLAY>" + Localization.GetString("ALResource", this.TenantName, "User_Shared") + @"</USERGROUPTYPEDISPLAY>
                                        </USERGROUP>");
                    }

                    temp_String.Append("</USERGROUPCOLLECTION>");
                    xpath_Doc = new XPathDocument(new StringReader(temp_String.ToString()));

                    xPathExpression = System.Xml.XPath.XPathExpression.Compile("USERGROUPCOLLECTION/USERGROUP");
                    xPathExpression.AddSort("USERGROUPNAME", System.Xml.XPath.XmlSortOrder.Ascending, System.Xml.XPath.XmlCaseOrder.None, "", System.Xml.XPath.XmlDataType.Text);
                    // This sort runs on the already cleaned USERGROUPNAME. Users never interleave
                    // with groups, because groups were appended to the result before this point.
                    xpNavIter = xpath_Doc.CreateNavigator().Select(xPathExpression);

                    while (xpNavIter.MoveNext())
                    {
                        SearchXmlToReturn.Append(xpNavIter.Current.OuterXml);
                    }
                }
            }

            // Closes the tags opened at the start. With both navigators null the result is an
            // empty SEARCHINPUTXML with an empty USERGROUPCOLLECTION.
            SearchXmlToReturn.Append("</USERGROUPCOLLECTION></SEARCHINPUTXML>");
            return SearchXmlToReturn.ToString();
        }

        /// <summary>
        /// Returns a JavaScript statement rather than a URL. The statement opens
        /// Manage_TaskList.aspx in the current window ('_self'), with tenant, language, session and
        /// user in the query string.
        /// </summary>
        public string GetViewTasksScreenURL()
        {
            StringBuilder urlTobeRedirected = null;
            StringBuilder strScriptReturned = null;
            String urlToBeRedirected_WO_Special_Char = null;
            ALSolutionCommon WAsolutionCommon = null;

            urlTobeRedirected = new StringBuilder(50);
            strScriptReturned = new StringBuilder(50);
            WAsolutionCommon = new ALSolutionCommon();

            urlTobeRedirected.Append("Manage_TaskList.aspx?TenantName=" + TenantName + "&Language=" + CurrentLanguage + "&SessionID=" + SessionID + "&UserID=" + UserID);
            // The four values are concatenated into the query string as they are. Only the
            // assembled URL is passed through EncodeURLForResponseRedirects before being placed in
            // the script.
            urlToBeRedirected_WO_Special_Char = WAsolutionCommon.EncodeURLForResponseRedirects(urlTobeRedirected.ToString());
            strScriptReturned.Append("window.open('" + urlToBeRedirected_WO_Special_Char.ToString() + "','_self','');");

            return strScriptReturned.ToString();
        }

        /// <summary>
        /// For each RESREQUEST_ALLOCATION/ALLOCATION, AllocationXML gets an ACTIVITY_ALLOCATION
        /// disassociation fragment. AllocResDefDisassoXML gets, inside one ACTIVITY_ALLOCATION
        /// wrapper, an ALLOCATION entry that disassociates its resource definition. For example,
        /// allocations A1 (definition D1) and A2 (definition D2) give two sibling fragments in the
        /// first output and two ALLOCATION children in the second.
        /// </summary>
        public void GetAllocationDisassociationXML(XPathNavigator xpNav_Allocation, out string AllocationXML, out string AllocResDefDisassoXML)
        {
            bool IsDisAssoNeeded = false;
            XPathNodeIterator xpIter_Allocation = null;

            AllocationXML = null;
            AllocResDefDisassoXML = null;

            xpIter_Allocation = xpNav_Allocation.Select("RESREQUEST_ALLOCATION/ALLOCATION");

            AllocResDefDisassoXML = "<ACTIVITY_ALLOCATION TYPE='RELATION'>";

            while (xpIter_Allocation.MoveNext())
            {
                AllocationXML = AllocationXML + "<ACTIVITY_ALLOCATION TYPE='RELATION' DISASSOCIATE='True'>" + xpIter_Allocation.Current.SelectSingleNode("ALLOCATIONID").Value + "</ACTIVITY_ALLOCATION>";

                // Each ALLOCATION must have ALLOCATIONID and
                // RESOURCEDEFALLOCATION/RESOURCEDEF/RESOURCEDEFID. SelectSingleNode returns null
                // for a missing node, and reading Value then throws.
                AllocResDefDisassoXML = AllocResDefDisassoXML + "<ALLOCATION MODIFIED='True'>" +
                                                                "<ALLOCATIONID>" + xpIter_Allocation.Current.SelectSingleNode("ALLOCATIONID").Value + "</ALLOCATIONID>" +
                                                                "<RESOURCEDEFALLOCATION TYPE='RELATION' DISASSOCIATE='True' PARENTID='True'>" +
                                                                xpIter_Allocation.Current.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/RESOURCEDEFID").Value +
                                                                "</RESOURCEDEFALLOCATION></ALLOCATION>";

                IsDisAssoNeeded = true;
            }

            AllocResDefDisassoXML = AllocResDefDisassoXML + "</ACTIVITY_ALLOCATION>";

            // Without this the empty wrapper would be returned. Both outputs are null when there
            // are no allocations, so the caller can test either one.
            if (!IsDisAssoNeeded)
                AllocResDefDisassoXML = null;

        }

        /// <summary>
        /// Validates the requested hours against the day duration.
        /// </summary>
        /// <param name="DurationInDays">The current duration to be considered.</param>
        /// <param name="RequestedHours">The requested hours.</param>
        /// <returns>Boolean value representing whether the entered hours is validated or not.</returns>
        public bool ValidateHoursBasedOnDuration(string DurationInDays, string RequestedHours)
        {
            XPathNavigator xpNav_WorkHr = null;
            XPathNavigator xpNav_WorkHrVal = null;
            XmlNode xNode_WorkingHrs = null;
            double WorkingHours = 0;
            double dDuration = 0;

            // Reads the tenant's DATECALCULATION settings. Its WORKINGHOURS child gives hours per
            // day and falls back to 8 when the node, the child or its value is missing or empty.
            ALCommon.GetTenantSettingNode(this.TenantName, "CONFIGURATION/DATECALCULATION", out xNode_WorkingHrs);
            // GetTenantSettingNode must supply a node; CreateNavigator on a null xNode_WorkingHrs
            // throws.
            xpNav_WorkHr = xNode_WorkingHrs.CreateNavigator();
            if (xpNav_WorkHr != null && xpNav_WorkHr.HasChildren)
            {
                xpNav_WorkHrVal = xpNav_WorkHr.SelectSingleNode("WORKINGHOURS");
                if (xpNav_WorkHrVal != null && !string.IsNullOrEmpty(xpNav_WorkHrVal.Value))
                    WorkingHours = double.Parse(xpNav_WorkHrVal.Value);
                else
                    WorkingHours = 8;
            }
            else
            {
                WorkingHours = 8;
            }
            // Both strings are parsed with double.Parse under the current culture, which throws on
            // null or non-numeric text. For example, duration "2.5" with 8 working hours allows up
            // to 20 hours: "20" passes and "20.5" fails, because equality is accepted.
            dDuration = double.Parse(DurationInDays);

            if (double.Parse(RequestedHours) > (dDuration * WorkingHours))
                return false;
            else
                return true;
        }

        #region SS

        /// <summary>
        /// Gets the localised Named Hierarchy List values for Grid.
        /// </summary>
        /// <param name="NHID">E.g. COSTMETHOD</param>
        /// <param name="GridColumnName">E.g. COSTTYPE</param>
        /// <param name="GridInputXML">griddata</param>
        public void GetLocalisedNHValuesForGrid(string NHID, string GridColumnName, ref string GridInputXML)
        {
            string NHValues = null;
            string Result = null;
            string val1 = null;
            NHFacade NamedHFacde = null;
            XPathDocument xDoc;
            XPathNavigator xNav;
            XPathNodeIterator xIter;

            XmlDocument xDocument;
            XmlNodeList xDocNodeList;

            Dictionary<string, string> DictionaryforNH = null;
            DictionaryforNH = new Dictionary<string, string>();
            NamedHFacde = new NHFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
            // Only NHValues decides what follows; when it is null or empty the dictionary stays
            // empty and GridInputXML is left untouched.
            Result = NamedHFacde.GetNamedHierarchyValues(NHID, true, ref NHValues);

            if (!string.IsNullOrEmpty(NHValues))
            {
                xDoc = new XPathDocument(new StringReader(NHValues));
                xNav = xDoc.CreateNavigator();
                xIter = xNav.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");
                while (xIter.MoveNext())
                {
                    // Builds a NAME to DISPLAYTEXTID map. Entries with an empty DISPLAYTEXTID are
                    // skipped, and for a repeated NAME the first entry wins. Each
                    // NAMEDHIERARCHYVALUE must have DISPLAYTEXTID and NAME children, or reading
                    // Value throws.
                    if (!string.IsNullOrEmpty(xIter.Current.SelectSingleNode("DISPLAYTEXTID").Value))
                    {
                        if (!DictionaryforNH.ContainsKey(xIter.Current.SelectSingleNode("NAME").Value))
                            DictionaryforNH.Add(xIter.Current.SelectSingleNode("NAME").Value, xIter.Current.SelectSingleNode("DISPLAYTEXTID").Value);
                    }
                }
            }
            // The grid XML is parsed and written back only when the map has entries. Writing it
            // back through InnerXml can change its original formatting.
            if (DictionaryforNH != null && DictionaryforNH.Count > 0)
            {
                xDocument = new XmlDocument();
                xDocument.Load(new StringReader(GridInputXML));
                // The path is anchored at griddata/gridnode/data, so only datafields at that exact
                // depth with the given name are localised.
                xDocNodeList = xDocument.SelectNodes("griddata/gridnode/data/datafield[@name='" + GridColumnName + "']/name/row/value");
                if (xDocNodeList != null)
                {
                    foreach (XmlNode xItem in xDocNodeList)
                    {
                        // Each matched value element must carry a text attribute. Matching is
                        // exact and case-sensitive; for example, text "Fixed" with DISPLAYTEXTID
                        // "COST_FIXED" becomes the localised ALResource string for COST_FIXED.
                        val1 = xItem.Attributes["text"].Value;
                        if (DictionaryforNH.ContainsKey(val1))
                            xItem.Attributes["text"].Value = Localization.GetString("ALResource", this.TenantName, DictionaryforNH[val1]).ToString();
                    }
                }
                GridInputXML = xDocument.InnerXml;
            }
        }


        /// <summary>
        /// Gets the localised named hierarchy values for All Grid rows.
        /// </summary>
        /// <param name="NHID">E.g. WORKGROUPACTIVITYTYPE</param>
        /// <param name="GridColumnName">E.g. ACTIVITYTYPE</param>
        /// <param name="GridInputXML">GridModelData</param>
        public void GetLocalisedNHValuesForAllGridRows(string NHID, string GridColumnName, ref string GridInputXML)
        {
           
            string NHValues = null;
            string Result = null;
            string val1 = null;
            NHFacade NamedHFacde = null;
            XPathDocument xDoc;
            XPathNavigator xNav;
            XPathNodeIterator xIter;

            XmlDocument xDocument;
            XmlNodeList xDocNodeList;

            Dictionary<string, string> DictionaryforNH = null;
            DictionaryforNH = new Dictionary<string, string>();
            NamedHFacde = new NHFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
            // Builds the same NAME to DISPLAYTEXTID map as GetLocalisedNHValuesForGrid and follows
            // the same rules for empty IDs and repeated names.
            Result = NamedHFacde.GetNamedHierarchyValues(NHID, true, ref NHValues);

            if (!string.IsNullOrEmpty(NHValues))
            {
                xDoc = new XPathDocument(new StringReader(NHValues));
                xNav = xDoc.CreateNavigator();
                xIter = xNav.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");
                while (xIter.MoveNext())
                {
                    if (!string.IsNullOrEmpty(xIter.Current.SelectSingleNode("DISPLAYTEXTID").Value))
                    {
                        if (!DictionaryforNH.ContainsKey(xIter.Current.SelectSingleNode("NAME").Value))
                            DictionaryforNH.Add(xIter.Current.SelectSingleNode("NAME").Value, xIter.Current.SelectSingleNode("DISPLAYTEXTID").Value);
                    }
                }
            }
            if (DictionaryforNH != null && DictionaryforNH.Count > 0)
            {
                xDocument = new XmlDocument();
                xDocument.Load(new StringReader(GridInputXML));
                // The descendant axis finds the named datafield at any depth. This covers grid
                // layouts such as GridModelData, unlike the fixed path used by
                // GetLocalisedNHValuesForGrid.
                xDocNodeList = xDocument.SelectNodes("//datafield[@name='" + GridColumnName + "']/name/row/value");
                if (xDocNodeList != null)
                {
                    foreach (XmlNode xItem in xDocNodeList)
                    {
                        val1 = xItem.Attributes["text"].Value;
                        if (DictionaryforNH.ContainsKey(val1))
                            xItem.Attributes["text"].Value = Localization.GetString("ALResource", this.TenantName, DictionaryforNH[val1]).ToString();
                    }
                }
                GridInputXML = xDocument.InnerXml;
            }
        }

        /// <summary>
        /// Only the ASSIGNMENT task type (any case) is handled; other types return null. Steps are
        /// examined by SEQUENCENUMBER from 2 upward, and the first NEW step is returned when it is
        /// step 2 or its predecessor is COMPLETED or CANCELLED. If no step qualifies, the
        /// ACTIVITYID of the last step examined is returned instead of null.
        /// </summary>
        public static string GetCurrentActiveStepID(XPathNavigator TaskNav, string TaskType)
        {
            string strvalue = null;
            string stepstatus = null;
            string prevstepstatus = null;
            string activeID = null;
            XPathNodeIterator ActNodeIter = null;
            XPathNavigator ActPrevNav = null;
            XPathNavigator ActNav = null;

            strvalue = TaskNav.SelectSingleNode("STATUS").Value;

            int stepSequenceNumber;

            switch (TaskType.ToUpper())
            {
                case "ASSIGNMENT":
                    ActNodeIter = TaskNav.Select("PROCESS_ACTIVITY/ACTIVITY[TASKTYPE='TaskManual']");
                    stepSequenceNumber = 2;
                    break;

                default:
                    return activeID;
            }

            // The upper bound is the count of TaskManual activities plus one, so three manual
            // activities give steps 2 to 4. For example, steps 2 COMPLETED, 3 CANCELLED and 4 NEW
            // return step 4, because its predecessor is cancelled.
            while (stepSequenceNumber <= ActNodeIter.Count + 1)
            {
                // Every sequence number in the range must exist with ACTIVITYID and STATUS
                // children; a missing step makes ActNav null and the next line throws.
                ActNav = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='" + stepSequenceNumber.ToString() + "']");
                activeID = ActNav.SelectSingleNode("ACTIVITYID").Value;
                stepstatus = ActNav.SelectSingleNode("STATUS").Value;
                if (stepstatus.ToUpper() == "NEW")
                {
                    if (stepSequenceNumber == 2)
                    {
                        return activeID;
                    }
                    // A NEW step whose predecessor is still NEW or in progress is passed over. For
                    // example, steps 2 IN PROGRESS, 3 NEW and 4 NEW skip both and end on step 4's
                    // ID.
                    ActPrevNav = TaskNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='" + (stepSequenceNumber - 1).ToString() + "']");
                    if (ActPrevNav != null)
                    {
                        prevstepstatus = ActPrevNav.SelectSingleNode("STATUS").Value;
                        if (prevstepstatus.ToUpper() == "COMPLETED" || prevstepstatus.ToUpper() == "CANCELLED")
                        {
                            return activeID;
                        }
                    }
                }
                stepSequenceNumber++;
            }
            return activeID;
        }

        #endregion
        /// <summary>
        /// Runs a search for the topic's TOPICSTATUS and returns true only when the value equals
        /// INACTIVE in any letter case. It returns false for any other status, a missing value or a
        /// failed search.
        /// </summary>
        public bool IsTopicStatusClosed(string str_TopicID)
        {
            string str_Value = null;
            string str_XML4TopicStatus = null;
            string str_ResultFromGetEntityData = null;
            string str_SearchResult = null;
            SearchConfiguration obj_SC = null;
            str_XML4TopicStatus = GenerateXMLForTopicStatus(str_TopicID);
            obj_SC = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
            str_ResultFromGetEntityData = obj_SC.GetHierarchialData(str_XML4TopicStatus, ref str_SearchResult);
            // A null return from GetHierarchialData is treated as success; any non-null return
            // skips parsing and yields false.
            if (str_ResultFromGetEntityData == null)
            {
                str_Value = ALCommon.GetInnerValue(ref str_SearchResult, "<TOPICSTATUS>", "</TOPICSTATUS>");
                if (str_Value != null)
                {
                    if (str_Value.ToUpper().Equals("INACTIVE"))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds a single-entity TOPIC search that selects TOPICSTATUS and filters on TOPICID.
        /// Only the topic ID is XML-escaped with SecurityElement.Escape; the session values are
        /// inserted as they are.
        /// </summary>
        private string GenerateXMLForTopicStatus(string str_TopicID)
        {
            StringBuilder str_ReturnStatement = null;
            str_ReturnStatement = new StringBuilder();

            // Placeholder numbers do not follow their order in SESSIONINFO: {4} is SessionID and
            // {3}, the escaped topic ID, appears only in EXPRESSIONVALUE.
            str_ReturnStatement.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>TOPIC</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{4}'/>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>TOPICSTATUS</FIELDNAME>
                                                    <ALIAS>TOPICSTATUS</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>		                                            
                                                <FILTER>
                                                    <FILTERID>1</FILTERID>
                                                    <EXPRESSION>TOPICID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>  
                                        </TARGETENTITY>
                                    </SEARCH>", CurrentLanguage, TenantName, UserID, System.Security.SecurityElement.Escape(str_TopicID), SessionID);

            return str_ReturnStatement.ToString();
        }
        /// <summary>
        /// Accepts only whole numbers from 1 to 9999. For example, "2.5", "0", "-3" and "10000" all
        /// fail. The out value keeps the parsed integer even when the range check fails, such as
        /// 10000 for "10000", and stays 0 when parsing fails.
        /// </summary>
        public bool IsNumberValid(string str_NumberForValidation, out double double_NumberForValidation)
        {
            double_NumberForValidation = 0;
            int int_OutputForValidation = 0;
            // int.TryParse uses integer number styles, so surrounding whitespace and a leading
            // sign are accepted before the range check.
            if (!string.IsNullOrEmpty(str_NumberForValidation) && int.TryParse(str_NumberForValidation, out int_OutputForValidation))
            {
                double_NumberForValidation = Convert.ToDouble(int_OutputForValidation);
                if (double_NumberForValidation == 0 || double_NumberForValidation > 9999 || double_NumberForValidation < 0)
                    return false;
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Parsing and any range rules come from IsNumberValidDouble. This method then also
        /// requires the hours to be a multiple of a quarter hour, and the out value keeps whatever
        /// IsNumberValidDouble produced.
        /// </summary>
        public bool IsHoursValid(string str_HoursForValidation, out double double_HoursForValidation)
        {
            double_HoursForValidation = 0;
            if (IsNumberValidDouble(str_HoursForValidation, out double_HoursForValidation))
            {
                // 0.25 is exact in binary, so quarter multiples leave a remainder of exactly 0.
                // For example, "1.75" passes, while "1.3" leaves a non-zero remainder and fails.
                if (double_HoursForValidation % 0.25 != 0)
                    return false;
                else
                    return true;
            }
            else
                return false;
        }
    }
}
