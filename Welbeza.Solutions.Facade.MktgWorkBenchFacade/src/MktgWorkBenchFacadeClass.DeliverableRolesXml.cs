/*
 * Builds and applies group and contributor assignments for the subflow activities of a
 * deliverable, working on XML strings and on XML files kept in the session's temporary folder.
 * PrepareRolesXMLForDeliverable merges the package definition, a task definition file, a
 * selected-resource file and the list XML into one relation-shaped WORKFLOWPROCESS fragment.
 * PrepareListXMLForAssignContributorBasicMode_Edit reads an existing deliverable, gathers each
 * group's selected group and user from NEW or DRAFT subflows, returns the list XML and writes a
 * groups file under GroupsFileName. PrepareRolesXMLToUpdateDeliverable later reads that same file
 * with the edited list XML, writes only the changed assignments as MODIFIED and DISASSOCIATE
 * markup, and sends them to the workbench web service. Every temporary-file path goes through
 * EnsurePathInFolder before it is opened or written.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Welbeza.Solutions.Facade.CommonFacade;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Data;


namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        /// <summary>
        /// Returns the message from GetDeliverableType, where null or empty means success, and sets
        /// ReturnXML to the built fragment. ReturnXML is an empty string when that call reports an
        /// error, when the task definition file is missing, or when no subflow has a GROUP
        /// performer.
        /// </summary>
        public string PrepareRolesXMLForDeliverable(string PackageDefinitionID, string ProcessDefinitionID, string TaskDefinitionFileName,
                                                    string SelectedResourceFileName,
                                                    string ListXML, out string ReturnXML)
        {
            string ProcessType = null, ReturnValue = null, DeliverableXML = null, RoleActivityDefnId = null, AssignedPerformerId = null, SelectedGroupId = null, SelectedContributor = null;
            StringBuilder sbRoleDetails = null;
            StringBuilder sbTasksFilePath = null;
            StringReader sr = null, sr1 = null;
            XPathDocument xmlDoc = null, xmlDoc1 = null, xmlDoc2 = null;
            XPathNavigator navigator = null, listnavigator = null, navigator1 = null, navigator1_1 = null, navigator2 = null, navigator3 = null,
                           parentnavigator1 = null, empnavigator1 = null, rolenavigator1 = null, grpnavigator = null, contribnavigator = null, selgrpnavigator = null;
            XPathNodeIterator iterator = null, iterator1 = null, iterator2 = null;
            string xmlpath = null;
            string routeMethod = null;
            XPathDocument xmlDoc3 = null;
            StringBuilder sbParentActivity = null;
            string UserActivtyXML = null;
            StringBuilder sbSimultaneoucNodes = null;
            // The tenant's date-calculation settings supply the fallbacks below: WORKINGHOURS for
            // activities with no hours and DEFAULTSTEPDURATION for activities with no duration.
            // Either stays null when its node is missing or empty.
            XmlNode dateCalcNode = null;
            XPathNavigator tempNav = null;
            string sWorkingHrsPerDay = null;
            string sStepDuration = null;
            string sHours = null;
            string sDuration = null;
            try
            {
                ReturnXML = null;
                sbRoleDetails = new StringBuilder();
                sbParentActivity = new StringBuilder(50);
                ALCommon.GetTenantSettingNode(TenantName, "CONFIGURATION/DATECALCULATION", out dateCalcNode);
                tempNav = dateCalcNode.CreateNavigator().SelectSingleNode("WORKINGHOURS");
                if (tempNav != null && !string.IsNullOrEmpty(tempNav.Value))
                    sWorkingHrsPerDay = tempNav.Value;
                tempNav = dateCalcNode.CreateNavigator().SelectSingleNode("DEFAULTSTEPDURATION");
                if (tempNav != null && !string.IsNullOrEmpty(tempNav.Value))
                    sStepDuration = tempNav.Value;
                // The deliverable's definition comes back in DeliverableXML. All later work runs
                // only when the returned message is empty, so an error message is passed straight
                // back to the caller.
                ReturnValue = GetDeliverableType(PackageDefinitionID, ProcessDefinitionID, out DeliverableXML);
                if (string.IsNullOrEmpty(ReturnValue))
                {
                    sr = new StringReader(DeliverableXML);
                    xmlDoc = new XPathDocument(sr);
                    navigator = xmlDoc.CreateNavigator();//Package Definition
                    // The temp folder is tied to SessionID. The file name is joined to it by plain
                    // concatenation, so any separator must already be on one of the two parts.
                    // EnsurePathInFolder throws if the combined path resolves outside that folder.
                    xmlpath = ALSolutionCommon.GetTempPath(SessionID);
                    sbTasksFilePath = new StringBuilder();
                    sbTasksFilePath.AppendFormat("{0}{1}", xmlpath, TaskDefinitionFileName);
                    EnsurePathInFolder(xmlpath, sbTasksFilePath.ToString());
                    sr1 = new StringReader(ListXML);
                    // The list XML holds one Group row per group, with GROUPID and CONTRIBUTOR
                    // columns. It is searched below to find the contributor picked for each
                    // performer group.
                    xmlDoc3 = new XPathDocument(sr1);//ListXML
                    listnavigator = xmlDoc3.CreateNavigator();
                    // When the task definition file is missing, nothing further is built and
                    // ReturnXML stays empty.
                    if (File.Exists(sbTasksFilePath.ToString()))
                    {
                        //Activities XML
                        xmlDoc1 = new XPathDocument(sbTasksFilePath.ToString());
                        navigator1 = xmlDoc1.CreateNavigator();
                        // The same builder is cleared and reused to build the selected-resource
                        // file path.
                        sbTasksFilePath.Remove(0, sbTasksFilePath.Length);
                        sbTasksFilePath.AppendFormat("{0}{1}", xmlpath, SelectedResourceFileName);
                        EnsurePathInFolder(xmlpath, sbTasksFilePath.ToString());
                        if (File.Exists(sbTasksFilePath.ToString()))
                        {
                            // This file supplies the SelectedGroupID attribute for each group.
                            // xmlDoc2 is assigned only when the file exists.
                            xmlDoc2 = new XPathDocument(sbTasksFilePath.ToString());
                        }
                        // translate upper-cases PERFORMERTYPE before the comparison, so "Group"
                        // and "group" both match. Only subflows that have at least one such
                        // performer are selected.
                        iterator = navigator1.Select("ACTIVITYCOLLECTION/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS[PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_PERFORMER/PERFORMER[translate(PERFORMERTYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='GROUP']]");
                        if (iterator.Count > 0)
                        {
                            // The outer wrapper is written only when at least one group subflow
                            // exists. It is closed after the loop.
                            sbRoleDetails.Append(@"<WORKFLOWPROCESS>
                                                    <PROCESS_ACTIVITY TYPE='RELATION'>");
                            while (iterator.MoveNext())
                            {
                                navigator1_1 = iterator.Current;
                                // This overwrites the ProcessDefinitionID parameter with the id of
                                // the current subflow. The parameter's own value was needed only
                                // by GetDeliverableType.
                                ProcessDefinitionID = navigator1_1.SelectSingleNode("WORKFLOWPROCESSID").Value;
                                ProcessType = getProcessType(navigator1_1);
                                // routeMethod is set only for ROUTE processes. It is read later
                                // only when ProcessType is ROUTE.
                                if (!string.IsNullOrEmpty(ProcessType) && ProcessType.ToUpper() == "ROUTE")
                                    routeMethod = GetRouteMethodAndActivityInputXML(navigator1_1, false, out UserActivtyXML);
                                // The ProcessID of the subflow will match with the refID of one of the activities inside this package
                                iterator2 = navigator.Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PROCESSREFID = '" + ProcessDefinitionID + "']");
                                // Each package activity whose PROCESSREFID names this subflow
                                // receives its own copy of the subflow's role rows.
                                while (iterator2.MoveNext())
                                {
                                    parentnavigator1 = iterator2.Current;
                                    if (parentnavigator1 != null)
                                    {
                                        RoleActivityDefnId = parentnavigator1.SelectSingleNode("ACTIVITYID").Value;
                                        //Below check is because if the flow is used in 2 Or> parallel activities
                                        if ((sbParentActivity.ToString().Contains("," + RoleActivityDefnId + ",")))
                                            continue;
                                        sbParentActivity.Append("," + RoleActivityDefnId + ",");
                                        // These four opening tags are closed together after the
                                        // performer loop. They are written even when no performer
                                        // row qualifies, which leaves an empty nested wrapper.
                                        sbRoleDetails.AppendFormat("<ACTIVITY ActivityDefinitionID='{0}'>", RoleActivityDefnId);
                                        sbRoleDetails.Append("<SUBFLOWACTIVITY TYPE='RELATION'>");
                                        sbRoleDetails.AppendFormat("<WORKFLOWPROCESS ProcessDefinitionID='{0}'>", ProcessDefinitionID);
                                        sbRoleDetails.Append("<PROCESS_ACTIVITY TYPE='RELATION'>");

                                        // Without a PROCESS_PARTICIPANT node, no performer rows
                                        // are added for this parent activity.
                                        empnavigator1 = navigator1_1.SelectSingleNode("PROCESS_PARTICIPANT");
                                        if (empnavigator1 != null)
                                        {
                                            iterator1 = navigator1_1.Select("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_PERFORMER/PERFORMER]");
                                            if (iterator1.Count > 0)
                                            {
                                                // Tokens of the form $contributor$ are collected
                                                // here for ROUTE processes whose route method is
                                                // SIMULTANEOUS. The builder is fresh for each parent
                                                // activity.
                                                sbSimultaneoucNodes = new StringBuilder(50);
                                                while (iterator1.MoveNext())
                                                {
                                                    navigator2 = iterator1.Current;
                                                    // A duration that is empty or "0" falls back to the
                                                    // tenant default. For example, "0" becomes the
                                                    // DEFAULTSTEPDURATION value. It stays null if that
                                                    // setting is absent too.
                                                    sDuration = navigator2.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION").Value;
                                                    if (string.IsNullOrEmpty(sDuration) || sDuration == "0")
                                                    {
                                                        sDuration = sStepDuration;
                                                    }
                                                    navigator3 = navigator2.SelectSingleNode("ACTIVITY_PERFORMER");
                                                    if (navigator3 != null)
                                                    {
                                                        // The navigator moves to the first child of
                                                        // ACTIVITY_PERFORMER, so HOURS and PERFORMERID are
                                                        // read from the first performer only.
                                                        navigator3.MoveToFirstChild();
                                                        // Only empty hours fall back to WORKINGHOURS. Unlike
                                                        // the duration, a value of "0" is kept as it is.
                                                        sHours = navigator3.SelectSingleNode("HOURS").Value;
                                                        if (string.IsNullOrEmpty(sHours))
                                                        {
                                                            sHours = sWorkingHrsPerDay;
                                                        }
                                                        AssignedPerformerId = navigator3.SelectSingleNode("PERFORMERID").Value;
                                                        // The selected group defaults to the assigned group
                                                        // itself. It is replaced only by a SelectedGroupID
                                                        // found in the resource file.
                                                        SelectedGroupId = AssignedPerformerId;
                                                        rolenavigator1 = empnavigator1.SelectSingleNode("PARTICIPANT[PARTICIPANTID = '" + AssignedPerformerId + "']");
                                                        // The performer id is placed unquoted in the XPath,
                                                        // so the GROUPID column is compared as a number. For
                                                        // example, id 42 matches a column whose text is
                                                        // "42". An activity whose group has no list row is
                                                        // left out.
                                                        grpnavigator = listnavigator.SelectSingleNode("List/Data/Group/Row[Column[@Name = 'GROUPID'] = " + AssignedPerformerId + "]");
                                                        if (grpnavigator != null)
                                                        {
                                                            contribnavigator = grpnavigator.SelectSingleNode("Column[@Name='CONTRIBUTOR']");
                                                            // The CONTRIBUTOR column keeps the user's choice in
                                                            // its SelectedValue attribute.
                                                            SelectedContributor = contribnavigator.GetAttribute("SelectedValue", contribnavigator.NamespaceURI);
                                                            // "NONE", in any letter case, means no contributor
                                                            // was chosen. No activity row is written in that
                                                            // case.
                                                            if (SelectedContributor.ToUpper() != "NONE")
                                                            {
                                                                // The resource file's GROUP element for this
                                                                // performer may carry a SelectedGroupID. An empty or
                                                                // missing attribute falls back to the assigned
                                                                // performer id.
                                                                selgrpnavigator = xmlDoc2.CreateNavigator().SelectSingleNode("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP[GROUPID=" + AssignedPerformerId + "]");
                                                                if (selgrpnavigator != null)
                                                                {
                                                                    SelectedGroupId = selgrpnavigator.GetAttribute("SelectedGroupID", selgrpnavigator.NamespaceURI);
                                                                }
                                                                if (string.IsNullOrEmpty(SelectedGroupId))
                                                                    SelectedGroupId = AssignedPerformerId;
                                                                if (!string.IsNullOrEmpty(AssignedPerformerId) && !string.IsNullOrEmpty(SelectedContributor))
                                                                {
                                                                    // GenerateUniqueID fills infoID. It becomes the
                                                                    // ACTIVITYINFORMATIONID of the new information row
                                                                    // written below.
                                                                    ulong infoID = 0;
                                                                    ALCommon.GenerateUniqueID(ref infoID);
                                                                    // ActivityDefinitionID is the inner activity's id,
                                                                    // not the parent's. The group and the selected group
                                                                    // go into separate relations, and the contributor
                                                                    // fills both the contributor and the primary
                                                                    // contributor relations. The same hours value is
                                                                    // written on the performer type and on the activity
                                                                    // information.
                                                                    sbRoleDetails.AppendFormat(@"<ACTIVITY ActivityDefinitionID='{0}'>
                                                                                                                <ACTIVITY_PERFORMERTYPE TYPE='RELATION'>
			                                                                                                <PERFORMERTYPE ResourceDefinitionID='{1}'>                                                                                                                    
                                                                                                                    <TYPE>GROUP</TYPE>
                                                                                                                    <HOURS>{2}</HOURS>
                                                                                                                    <COMMENTS></COMMENTS>
                                                                                                                    <ISSELECTED>1</ISSELECTED>
                                                                                                                    <PERFORMERTYPE_GROUP TYPE='RELATION'>{3}</PERFORMERTYPE_GROUP>
                                                                                                                    <PERFORMERTYPE_SELECTEDGROUP TYPE='RELATION'>{4}</PERFORMERTYPE_SELECTEDGROUP>
                                                                                                                </PERFORMERTYPE>                                                                                                                
			                                                                                            </ACTIVITY_PERFORMERTYPE>
                                                                                                            <ACTIVITY_CONTRIBUTOR TYPE='RELATION'>{5}</ACTIVITY_CONTRIBUTOR>
                                                                                                            <ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>{5}</ACTIVITY_PRIMARYCONTRIBUTOR>
                                                                                                            <ACTIVITY_INFORMATION TYPE='RELATION'>
                                                                                                                <ACTIVITYINFORMATION><ACTIVITYINFORMATIONID>{6}</ACTIVITYINFORMATIONID>
                                                                                                                <HOURS>{7}</HOURS>
                                                                                                                <DURATION>{8}</DURATION>
                                                                                                                </ACTIVITYINFORMATION>
                                                                                                             </ACTIVITY_INFORMATION> 
                                                                                                        </ACTIVITY>"
                                                                                                        , navigator2.SelectSingleNode("ACTIVITYID").Value
                                                                                                        , AssignedPerformerId
                                                                                                        , sHours
                                                                                                        , AssignedPerformerId
                                                                                                        , SelectedGroupId
                                                                                                        , SelectedContributor
                                                                                                        , infoID
                                                                                                        , sHours
                                                                                                        , sDuration);
                                                                    // This records the contributor for simultaneous
                                                                    // routing.
                                                                    if (ProcessType.ToUpper() == "ROUTE" && routeMethod.ToUpper() == "SIMULTANEOUS")
                                                                        sbSimultaneoucNodes.Append("$" + SelectedContributor + "$");
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // This closes the wrapper opened for this parent activity,
                                        // so the nesting stays balanced for the next parent.
                                        sbRoleDetails.Append(@"</PROCESS_ACTIVITY>
                                                                </WORKFLOWPROCESS>
                                                            </SUBFLOWACTIVITY>
                                                        </ACTIVITY>");

                                    }
                                }
                            }
                            // This closes the outer wrapper opened before the subflow loop.
                            sbRoleDetails.Append(@"</PROCESS_ACTIVITY>
                                            </WORKFLOWPROCESS>");
                        }
                    }
                }
                // When a step above was skipped, this is the empty builder, so callers receive an
                // empty string rather than null.
                ReturnXML = sbRoleDetails.ToString();
                return ReturnValue;
            }
            catch (Exception ex)
            {
                // Any exception, including a missing XML node read through .Value, goes back to
                // the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Returns null on success, or the message from GetGroupsAndUsersForRoles. ReturnXML stays
        /// empty when no NEW or DRAFT subflow has a group activity. Otherwise it holds the list XML
        /// with users added, and the groups file is rewritten in the temp folder.
        /// </summary>
        public string PrepareListXMLForAssignContributorBasicMode_Edit(string DeliverableXML, string HiddenBtnID, string GroupsFileName, out string ReturnXML)
        {
            string ReturnValue = null, processStatus = null;
            StringReader sr = null;
            XPathDocument xmlDoc = null;
            XPathNavigator navigator = null, navigator1 = null, navigator_grp = null, navigator_empGroup = null, navigator_rescatgory = null;
            XPathNodeIterator iterator = null, iterator1 = null;
            string selectGroupQuery = null, SelectedGroupId = null;
            List<string> lstGroupIds = null;
            Hashtable htGroupAndSelGroup = null;
            XmlDocument xmlGroupDoc = null;
            Welbeza.Solutions.Facade.CommonFacade.ListFacade listFacadeObj = null;
            string sGroupXMLFile = null, sGroupConfigXML = null, sGroupValuesNodeSet = null, selectUsersQuery = null;
            List<string> lstUserGroupIds = null;
            try
            {
                ReturnXML = string.Empty;
                lstGroupIds = new List<string>();
                lstUserGroupIds = new List<string>();
                // The list facade shares this facade's session, user, tenant and language, so it
                // reads the same tenant configuration.
                listFacadeObj = new Welbeza.Solutions.Facade.CommonFacade.ListFacade(SessionID, UserID, TenantName, CurrentLanguage);
                sr = new StringReader(DeliverableXML);
                xmlDoc = new XPathDocument(sr);
                navigator = xmlDoc.CreateNavigator();
                // Maps each group id to its stored choice, either "selectedGroup" or
                // "selectedGroup$AL$userId". The first activity seen for a group decides the
                // value.
                htGroupAndSelGroup = new Hashtable();
                // The path starts at the deliverable's root WORKFLOWPROCESS and keeps only the
                // subflows that have a GROUP performer type, matched case-insensitively.
                iterator = navigator.Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS[PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[translate(TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='GROUP']]");
                if (iterator.Count > 0)
                {
                    while (iterator.MoveNext())
                    {
                        navigator1 = iterator.Current;
                        processStatus = navigator1.SelectSingleNode("STATUS").Value;
                        // Only subflows with status NEW or DRAFT are read. Subflows in any other
                        // status add nothing, which leaves their groups out of the list.
                        if (processStatus.ToUpper() == "NEW" || processStatus.ToUpper() == "DRAFT")
                        {
                            iterator1 = navigator1.Select("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[translate(TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='GROUP']]");
                            if (iterator1.Count > 0)
                            {
                                while (iterator1.MoveNext())
                                {
                                    // These are reset for each activity, so an activity with no
                                    // group or user does not inherit the previous activity's ids.
                                    selectGroupQuery = string.Empty;
                                    SelectedGroupId = string.Empty;
                                    selectUsersQuery = string.Empty;
                                    navigator_grp = iterator1.Current;
                                    //Priority will always be given to Group Resource type compared to the Resource Category 
                                    navigator_rescatgory = navigator_grp.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[translate(TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='GROUP' and ISSELECTED='1']");
                                    if (navigator_rescatgory == null)
                                    {
                                        // When no selected GROUP exists, a selected
                                        // RESOURCECATEGORY is used next, and after that the first
                                        // GROUP entry. Because iterator1 only returns activities
                                        // that have a GROUP performer type, this last query always
                                        // finds a node.
                                        navigator_rescatgory = navigator_grp.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[translate(TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='RESOURCECATEGORY' and ISSELECTED='1']");
                                        if (navigator_rescatgory == null)
                                        {
                                            navigator_rescatgory = navigator_grp.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[translate(TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='GROUP']");
                                        }
                                    }
                                    if (navigator_rescatgory != null)
                                    {
                                        // The assigned group and the selected group each come from
                                        // their GROUPID. Either stays empty when its relation
                                        // holds no GROUP.
                                        navigator_empGroup = navigator_rescatgory.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP");
                                        if (navigator_empGroup != null)
                                        {
                                            selectGroupQuery = navigator_empGroup.SelectSingleNode("GROUPID").Value;
                                        }
                                        navigator_empGroup = navigator_rescatgory.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP/GROUP");
                                        if (navigator_empGroup != null)
                                        {
                                            SelectedGroupId = navigator_empGroup.SelectSingleNode("GROUPID").Value;
                                        }
                                    }
                                    navigator_empGroup = navigator_grp.SelectSingleNode("ACTIVITY_CONTRIBUTOR/USER");
                                    if (navigator_empGroup != null)
                                    {
                                        selectUsersQuery = navigator_empGroup.SelectSingleNode("USERID").Value;
                                        if (!(htGroupAndSelGroup.ContainsKey(selectGroupQuery)))
                                        {
                                            // For example, group "12" with selected group "15" and
                                            // user "7" is stored as "15$AL$7". A group that is
                                            // already a key keeps its first value, and later
                                            // activities are ignored.
                                            htGroupAndSelGroup.Add(selectGroupQuery, SelectedGroupId + "$AL$" + selectUsersQuery);
                                            lstGroupIds.Add(selectGroupQuery);
                                            // A selected group that differs from the assigned
                                            // group is added once to lstUserGroupIds. Find returns
                                            // the matching string, so an empty result means it is
                                            // not yet in the list.
                                            if (selectGroupQuery != SelectedGroupId)
                                            {
                                                string sAlreadyExistsGrpId = string.Empty;
                                                sAlreadyExistsGrpId = lstUserGroupIds.Find(delegate(string element) { return element == SelectedGroupId; });
                                                if (string.IsNullOrEmpty(sAlreadyExistsGrpId))
                                                    lstUserGroupIds.Add(SelectedGroupId);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!(htGroupAndSelGroup.ContainsKey(selectGroupQuery)))
                                        {
                                            // Without a contributor, only the selected group id is
                                            // stored, and it may be empty. An empty selected group
                                            // is not added to lstUserGroupIds.
                                            htGroupAndSelGroup.Add(selectGroupQuery, SelectedGroupId);
                                            lstGroupIds.Add(selectGroupQuery);
                                            if (!string.IsNullOrEmpty(SelectedGroupId))
                                            {
                                                if (selectGroupQuery != SelectedGroupId)
                                                {
                                                    string sAlreadyExistsGrpId = string.Empty;
                                                    sAlreadyExistsGrpId = lstUserGroupIds.Find(delegate(string element) { return element == SelectedGroupId; });
                                                    if (string.IsNullOrEmpty(sAlreadyExistsGrpId))
                                                        lstUserGroupIds.Add(SelectedGroupId);
                                                }

                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                    if (lstGroupIds.Count > 0)
                    {
                        // This call returns the path of a groups XML file and a values node set
                        // for the listed group ids. An empty return means success, and only then
                        // is the list built.
                        ReturnValue = GetGroupsAndUsersForRoles(lstGroupIds, lstUserGroupIds, out sGroupXMLFile, out sGroupValuesNodeSet);
                        if (string.IsNullOrEmpty(ReturnValue))
                        {
                            // The "AssignContributorsList" configuration under
                            // "MarketingWorkBench" drives the list layout. PrepareListXml fills it
                            // with the group values.
                            sGroupConfigXML = listFacadeObj.GetConfigurationXML("MarketingWorkBench", null, "AssignContributorsList");
                            listFacadeObj.PrepareListXml(sGroupConfigXML, sGroupValuesNodeSet, out ReturnXML);
                            // This merges the stored selected-group and user choices into the
                            // groups file, and the result comes back as an XmlDocument.
                            UpdateGroupXMLWithSelectedGroups(sGroupXMLFile, htGroupAndSelGroup, out xmlGroupDoc);
                            // ReturnXML is passed in as input and replaced with the list XML that
                            // has users added for each group.
                            AddUsersForRoles(ReturnXML, xmlGroupDoc.OuterXml, HiddenBtnID, out ReturnXML);
                            string sTempFolder = ALSolutionCommon.GetTempPath(SessionID);
                            // The groups document is written under GroupsFileName in the session
                            // temp folder, replacing any earlier file.
                            // PrepareRolesXMLToUpdateDeliverable reads that file back.
                            File.WriteAllText(EnsurePathInFolder(sTempFolder, Path.Combine(sTempFolder, GroupsFileName)), xmlGroupDoc.OuterXml);
                        }
                    }
                }
                return ReturnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the result of UpdateRolesForTasks, or error XML when no web service URL is
        /// configured. Only activities whose group appears in the list XML, and whose subflow is
        /// NEW or DRAFT, are sent.
        /// </summary>
        public string PrepareRolesXMLToUpdateDeliverable(string ListXML, string DeliverableXML, string GroupsFileName)
        {
            string ReturnValue = null, ProcessWSURL = null, sProcessStatus = null, sContributor = null, sTemp = null, sSelGroupXpath = null, sSelectedGroupId = null, sGroupId = null, sUserId = null;
            StringBuilder sbRoles = null;
            XmlNodeList selectNodes = null, selectNodes1 = null;
            StringBuilder sbStartTags = null;
            StringReader sr = null;
            XPathDocument xmlDoc = null, selGroupsXMLDoc = null;
            string xmlPath = null;
            XmlDocument indoc = null;
            XmlNode reportingXML = null, NavigatorNew = null;
            XPathNavigator navigator = null, navigator1 = null, selGroupNavigator = null, contributorNavigator = null;
            XPathNodeIterator iterator = null;
            try
            {
                sbRoles = new StringBuilder();
                sbStartTags = new StringBuilder();
                indoc = new XmlDocument();
                // The deliverable is loaded as an XmlDocument so SelectNodes can search with the
                // descendant axis across the whole tree.
                indoc.LoadXml(DeliverableXML);
                reportingXML = indoc.DocumentElement;
                xmlPath = ALSolutionCommon.GetTempPath(SessionID);
                sr = new StringReader(ListXML);
                xmlDoc = new XPathDocument(sr);
                navigator1 = xmlDoc.CreateNavigator();
                // The groups file written by the edit method is read from the temp folder.
                // EnsurePathInFolder throws if the name resolves outside that folder.
                selGroupsXMLDoc = new XPathDocument(EnsurePathInFolder(xmlPath, Path.Combine(xmlPath, GroupsFileName)));
                iterator = navigator1.Select("List/Data/Group/Row");
                sbRoles.Append("<ROOT>");
                foreach (XPathNavigator nav in iterator)
                {
                    // Each list row names one group. Its contributor choice and selected group are
                    // then compared with every matching activity in the deliverable.
                    navigator = nav.SelectSingleNode("Column[@Name='GROUPID']");
                    sGroupId = navigator.Value;
                    // Here the group id is quoted, so it is compared as a string. For example,
                    // "042" does not match "42".
                    selGroupNavigator = selGroupsXMLDoc.CreateNavigator().SelectSingleNode("SEARCHOUTPUTXML/GROUPCOLLECTION/GROUP[GROUPID='" + sGroupId + "']");
                    if (selGroupNavigator != null)
                    {
                        sSelectedGroupId = selGroupNavigator.GetAttribute("SelectedGroupID", "");
                        // A group with no SelectedGroupID attribute keeps its own id as the
                        // selected group.
                        if (string.IsNullOrEmpty(sSelectedGroupId))
                        {
                            sSelectedGroupId = sGroupId;
                        }
                        contributorNavigator = nav.SelectSingleNode("Column[@Name='CONTRIBUTOR']");
                        sContributor = contributorNavigator.GetAttribute("SelectedValue", contributorNavigator.NamespaceURI);
                    }
                    // This finds the subflows, at any depth, that have a GROUP performer type
                    // assigned to this group id.
                    selectNodes = reportingXML.SelectNodes("descendant::SUBFLOWACTIVITY/WORKFLOWPROCESS[PROCESS_ACTIVITY/ACTIVITY/ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[translate(TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='GROUP']/PERFORMERTYPE_GROUP/GROUP/GROUPID='" + sGroupId + "']");
                    if (selectNodes.Count > 0)
                    {
                        foreach (XmlNode Roleactivity in selectNodes)
                        {
                            sSelGroupXpath = string.Empty;
                            sTemp = string.Empty;
                            sProcessStatus = Roleactivity.SelectSingleNode("STATUS").InnerText;
                            // Only NEW or DRAFT subflows are changed, matching the filter used
                            // when the list was built.
                            if (sProcessStatus.ToUpper() == "NEW" || sProcessStatus.ToUpper() == "DRAFT")
                            {
                                selectNodes1 = Roleactivity.SelectNodes("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[translate(TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='GROUP']/PERFORMERTYPE_GROUP/GROUP/GROUPID='" + sGroupId + "']");
                                if (selectNodes1.Count > 0)
                                {
                                    foreach (XmlNode roles in selectNodes1)
                                    {
                                        sUserId = string.Empty;
                                        // The current contributor's user id stays empty when the
                                        // activity has no contributor, which counts as a change if
                                        // one is now chosen.
                                        NavigatorNew = roles.SelectSingleNode("ACTIVITY_CONTRIBUTOR/USER");
                                        if (NavigatorNew != null)
                                        {
                                            sUserId = NavigatorNew.SelectSingleNode("USERID").InnerText;
                                        }
                                        //Priority will always be given to Group Resource type compared to the Resource Category 
                                        NavigatorNew = roles.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[translate(TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='GROUP' and ISSELECTED='1']");
                                        if (NavigatorNew == null)
                                        {
                                            NavigatorNew = roles.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[translate(TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='RESOURCECATEGORY' and ISSELECTED='1']");
                                            if (NavigatorNew == null)
                                            {
                                                // This uses the same three-step choice as the edit
                                                // method: selected GROUP, then selected
                                                // RESOURCECATEGORY, then the first GROUP.
                                                NavigatorNew = roles.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[translate(TYPE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='GROUP']");
                                            }
                                        }
                                        if (NavigatorNew != null)
                                        {
                                            if (NavigatorNew.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP") != null)
                                            {
                                                sSelGroupXpath = NavigatorNew.SelectSingleNode("PERFORMERTYPE_GROUP/GROUP/GROUPID").InnerText;
                                                // The activity is written only when the chosen
                                                // performer type points to this row's group. An
                                                // activity matched through another GROUP entry while
                                                // a resource category is selected is skipped.
                                                if (sSelGroupXpath == sGroupId)
                                                {
                                                    // sTemp takes the activity's current selected group
                                                    // id and is compared with the new choice below.
                                                    if (NavigatorNew.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP/GROUP") != null)
                                                        sTemp = NavigatorNew.SelectSingleNode("PERFORMERTYPE_SELECTEDGROUP/GROUP/GROUPID").InnerText;
                                                    // Every matched activity gets a MODIFIED element,
                                                    // even when neither its group nor its contributor
                                                    // changes.
                                                    sbRoles.AppendFormat(@"<ACTIVITY MODIFIED='TRUE'>
                                                                                        <ACTIVITYID>{0}</ACTIVITYID>"
                                                                        , roles.SelectSingleNode("ACTIVITYID").InnerText);
                                                    // Hours are filled only when the HOURS node exists
                                                    // and is empty or "0". For example, "0" with
                                                    // performer HOURS "8" writes 8.
                                                    if (roles.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/HOURS") != null
                                                        && (string.IsNullOrEmpty(roles.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/HOURS").InnerText)
                                                            || roles.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/HOURS").InnerText == "0"))
                                                    {
                                                        sbRoles.AppendFormat(@"<ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID><HOURS>{1}</HOURS></ACTIVITYINFORMATION></ACTIVITY_INFORMATION>"
                                                            , roles.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText
                                                            , NavigatorNew.SelectSingleNode("HOURS").InnerText);
                                                    }
                                                    // A changed selected group rewrites the performer
                                                    // type. For example, current "15" and new "20" gives
                                                    // a disassociate for 15 followed by an associate for
                                                    // 20. When there is no current group, only the
                                                    // associate is written.
                                                    if (sTemp != sSelectedGroupId)
                                                    {
                                                        sbRoles.AppendFormat(@"<ACTIVITY_PERFORMERTYPE  TYPE='RELATION'>
                                                                                            <PERFORMERTYPE MODIFIED='TRUE'>
                                                                                                <PERFORMERTYPEID>{0}</PERFORMERTYPEID>
                                                                                                <ISSELECTED>1</ISSELECTED>"
                                                                                , NavigatorNew.SelectSingleNode("PERFORMERTYPEID").InnerText);
                                                        if (!string.IsNullOrEmpty(sTemp))
                                                        {
                                                            sbRoles.AppendFormat(@"<PERFORMERTYPE_SELECTEDGROUP TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</PERFORMERTYPE_SELECTEDGROUP>
                                                                                        <PERFORMERTYPE_SELECTEDGROUP TYPE='RELATION'>{1}</PERFORMERTYPE_SELECTEDGROUP>"
                                                                                                  , sTemp, sSelectedGroupId);
                                                        }
                                                        else
                                                        {
                                                            sbRoles.AppendFormat(@"<PERFORMERTYPE_SELECTEDGROUP TYPE='RELATION'>{0}</PERFORMERTYPE_SELECTEDGROUP>"
                                                                                                   , sSelectedGroupId);
                                                        }
                                                        sbRoles.Append(@"</PERFORMERTYPE>
                                                                              </ACTIVITY_PERFORMERTYPE>");
                                                    }
                                                    // A changed contributor first disassociates the old
                                                    // user from both contributor relations. A new user
                                                    // is associated only when one was chosen and it is
                                                    // not "NONE", so choosing "NONE" just removes the
                                                    // old user.
                                                    if (sUserId != sContributor)
                                                    {
                                                        if (!string.IsNullOrEmpty(sUserId))
                                                            sbRoles.AppendFormat(@"<ACTIVITY_CONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</ACTIVITY_CONTRIBUTOR><ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</ACTIVITY_PRIMARYCONTRIBUTOR>"
                                                                                              , sUserId);
                                                        if (!string.IsNullOrEmpty(sContributor) && sContributor.ToUpper() != "NONE")
                                                            sbRoles.AppendFormat(@"<ACTIVITY_CONTRIBUTOR TYPE='RELATION'>{0}</ACTIVITY_CONTRIBUTOR><ACTIVITY_PRIMARYCONTRIBUTOR TYPE='RELATION'>{0}</ACTIVITY_PRIMARYCONTRIBUTOR>"
                                                                                            , sContributor);
                                                    }
                                                    sbRoles.Append("</ACTIVITY>");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The whole set of changes goes to the service as one ROOT document. An empty ROOT
                // is sent when nothing matched.
                sbRoles.Append("</ROOT>");
                sTemp = sbRoles.ToString();
                // The service URL is looked up by name. When none is configured, a localized error
                // XML is returned instead of calling the service.
                ProcessWSURL = GetWebServiceURL("ALMarketingWorkBenchWS");
                if (!string.IsNullOrEmpty(ProcessWSURL))
                {
                    ALMktWorkbenchWSObj.Url = ProcessWSURL;
                    ReturnValue = ALMktWorkbenchWSObj.UpdateRolesForTasks(sTemp);
                }
                else ReturnValue = ALSolutionCommon.PrepareErrorXML(Welbeza.Localization.GetString("ALErrorResource", TenantName, "ERR_MWB_Facade_WorkbenchServiceNotFound_Shared"));
                return ReturnValue;
            }
            catch (Exception Ex)
            {
                // Any exception goes back to the caller.
                throw Ex;
            }
        }

        // Backslashes count as separators in the check, as the file calls treat them (MONO_IOMAP).
        internal static string EnsurePathInFolder(string folder, string filePath)
        {
            // An empty folder is treated as the current directory.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder.Replace('\\', Path.DirectorySeparatorChar));
            // The trailing separator makes the prefix check match whole folder names. For example,
            // "/tmp/s1/" does not match "/tmp/s10/a.xml", while "/tmp/s1/../x.xml" resolves to
            // "/tmp/x.xml" and fails.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(filePath.Replace('\\', Path.DirectorySeparatorChar));
            // The comparison ignores letter case, so paths that differ only in case are accepted.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The file must be located in the temporary folder.", "filePath");
            // The original string is returned, not the normalised full path, so callers open
            // exactly the path they passed in.
            return filePath;
        }
    }
}
