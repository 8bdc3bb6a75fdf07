/*
 * Builds the input XML for a step-instruction update, and fills ASP.NET TreeView nodes with the
 * groups, subgroups and users tied to an activity's resources. InitializeDDTreeData reads the
 * activity's resources through getActivityResources and resolves them to groups with
 * getResourceGroups. It then builds one top-level node per group, with child nodes for subgroups
 * and for users sorted by name. Subgroup children are marked PopulateOnDemand, and their
 * "$AL$"-joined Value strings feed InitializeExpandCollapseTreeData, which splits them by position
 * to load that subgroup's own children. Every method returns error XML from ALErrorCommon, where
 * null or empty means success.
 */
#region TypeStatements
using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Xml.XPath;

using System.Resources;

using System.Web.UI.WebControls;

#endregion


namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    #region ClassStatements

    public partial class MktgWorkBenchFacadeClass : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        #region ExposedMethods

        /// <summary>
        /// Sends new instructions text for one activity to UpdateStep and returns null or empty on
        /// success, or an error collection XML naming this method.
        /// </summary>
        public string UpdateStepInstructionsFromGrid(string str_ActivityID, string str_Instructions)
        {
            string str_IPXML = null;
            string str_ErrorXml = null;
            System.Text.StringBuilder objTempBuilder = null;
            string[] strActivityID = null;
            string[] param = { "PA" };
            string strActID = null;
            ALErrorCommon objErrorCommon = new ALErrorCommon();

            try
            {
                objTempBuilder = new System.Text.StringBuilder(200);
                // An ID containing "PA" holds the real activity ID after it: for example "ABCPA12"
                // splits into ["ABC", "12"] and index 1 gives "12". An ID with nothing before
                // "PA", such as "PA12", splits to the single piece ["12"], so the index throws and
                // the catch block returns the error.
                if (str_ActivityID.Contains("PA"))
                {
                    strActivityID = str_ActivityID.Split(param, StringSplitOptions.RemoveEmptyEntries);
                    strActID = strActivityID[1];
                }
                else
                {
                    strActID = str_ActivityID;
                }
                // Only the instructions pass through TrimAndReplaceSpecialChars before being
                // placed in the element; the activity ID is inserted as it stands.
                objTempBuilder.Append("<ACTIVITY>\r\n                                        <ACTIVITYID>" + strActID + "</ACTIVITYID>\r\n                                        <INSTRUCTIONS>" + ALSolutionCommon.TrimAndReplaceSpecialChars(str_Instructions) + "</INSTRUCTIONS>\r\n                                    </ACTIVITY>");

                str_IPXML = objTempBuilder.ToString();

                // str_IPXML is passed by ref, so UpdateStep can replace the XML text, but the
                // value is not read again after the call.
                str_ErrorXml = UpdateStep(false, false, false, ref str_IPXML);

                // A non-empty result from UpdateStep is treated as failure and wrapped as the
                // inner detail of a new error entry, so callers get one error collection XML
                // either way.
                if (!string.IsNullOrEmpty(str_ErrorXml))
                {

                    objErrorCommon.AppendError("MWBFACADE_STEP_UPDATEINSTRUCTIONSFAILED", null, "UpdateStepInstructionsFromGrid", null, str_ErrorXml);
                    str_ErrorXml = objErrorCommon.ErrorCollectionXML;
                }
                return str_ErrorXml;
            }
            catch (Exception ex)
            {
                // Any exception, including the index error from the "PA" split, is turned into the
                // same error code, with the exception attached.
                objErrorCommon.AppendError("MWBFACADE_STEP_UPDATEINSTRUCTIONSFAILED", null, "UpdateStepInstructionsFromGrid", ex, ex.Message);
                str_ErrorXml = objErrorCommon.ErrorCollectionXML;
                return str_ErrorXml;
            }
        }
        /// <summary>
        /// Returns null or empty with the top-level group nodes in obj_TreeNodeCollection, or error
        /// XML. If getActivityResources succeeds but returns no XML, the result is an empty
        /// collection and no error.
        /// </summary>
        public string InitializeDDTreeData(string str_ActivityID, out TreeNodeCollection obj_TreeNodeCollection)
        {
            string str_ErrorXml = null;
            TreeNode obj_TreeNode = null;
            TreeNode obj_TreeNodeTemp = null;
            string str_OutputXml = null;
            string str_FilterValue = null;
            string str_GroupId = null;
            string str_GroupName = null;
            string str_GroupPath = null;
            string str_TaskResourceIDs = null;
            string str_TaskResourceTypes = null;
            string str_ActualResourceID = null;
            string str_ActualResourceType = null;
            string str_ContributorID = null;
            string str_TaskStatus = null;
            StringBuilder obj_StrBuild = null;
            XPathDocument c_XmlDoc = null;
            XPathDocument c_XmlDoc2 = null;
            XPathNavigator c_XPathNavigator = null;
            XPathNodeIterator c_XmlNodeList = null;
            XPathNodeIterator c_XmlNodeList2 = null;
            XPathNodeIterator c_XmlNodeList3 = null;
            bool usrExists = false;
            Hashtable RIDAndResourceIDTableInLocale = null;
            MWB_Helper c_objHelper = null;
            string str_TaskResourceIDs_in = null;
            int count = 0;
            string str_TaskActorResource = null;
            string[] strResourceIDS = null;
            ALErrorCommon objErrorCommon = new ALErrorCommon();

            try
            {

                string[] param = { "PA" };
                string strActId = null;
                string[] strActivityId = null;

                obj_TreeNodeCollection = new TreeNodeCollection();
                // The same "PA" split rule as in UpdateStepInstructionsFromGrid: the part after
                // "PA" becomes the activity ID that is also written into every child node's Value.
                if (str_ActivityID.Contains("PA"))
                {
                    strActivityId = str_ActivityID.Split(param, StringSplitOptions.RemoveEmptyEntries);
                    strActId = strActivityId[1];
                }
                else
                {
                    strActId = str_ActivityID;
                }
                // On error the whole tree building is skipped and the error text falls through to
                // the wrap-up at the end of the method.
                str_ErrorXml = getActivityResources(strActId, out str_OutputXml, false, "", "");
                if (string.IsNullOrEmpty(str_ErrorXml))
                {
                    if (!string.IsNullOrEmpty(str_OutputXml))
                    {
                        // The activity XML is parsed here, before str_OutputXml is reused as the
                        // out parameter of getResourceGroups, so c_XmlDoc still holds the activity
                        // data when STATUS and the actual resource are read later.
                        c_XmlDoc = new XPathDocument(new StringReader(str_OutputXml));
                        c_XmlNodeList = c_XmlDoc.CreateNavigator().Select(@"ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCE/RESOURCE");
                        // Count does not advance the iterator, so the MoveNext loop below still
                        // starts before the first RESOURCE node. With no RESOURCE nodes, the else
                        // branch loads the "EVERYONE" group instead.
                        if (c_XmlNodeList.Count > 0)
                        {
                            // Maps each RESOURCETYPE to its RESOURCEID; group nodes later use it
                            // to find the resource ID to write into their children's Value
                            // strings.
                            RIDAndResourceIDTableInLocale = new Hashtable();

                            //call the getresourcegroups to get resource group name based on the resourceids.
                            strResourceIDS = new string[c_XmlNodeList.Count];
                            // strResourceIDS is sized to all RESOURCE nodes, but only the first
                            // count slots are filled when the loop breaks early; the rest stay
                            // null. A RESOURCE without a RESOURCETYPE or RESOURCEID child makes
                            // SelectSingleNode return null, so .Value throws.
                            while (c_XmlNodeList.MoveNext())
                            {
                                str_TaskResourceTypes = c_XmlNodeList.Current.SelectSingleNode("RESOURCETYPE").Value;
                                str_TaskResourceIDs = c_XmlNodeList.Current.SelectSingleNode("RESOURCEID").Value;
                                // The comparison ignores case, so "everyone" or "EVERYONE" also
                                // take the else branch. Two resources with the same RESOURCETYPE
                                // make Hashtable.Add throw, which ends in the catch block.
                                if (string.Compare(str_TaskResourceTypes, "Everyone", true) != 0)
                                {
                                    usrExists = true;
                                    // The array collects RESOURCETYPE values, not RESOURCEID
                                    // values; these are the names passed to getResourceGroups.
                                    strResourceIDS[count++] = str_TaskResourceTypes;
                                    RIDAndResourceIDTableInLocale.Add(str_TaskResourceTypes, str_TaskResourceIDs);
                                }
                                else
                                {
                                    // Reaching an "Everyone" resource stops the scan, so resources
                                    // after it are ignored and usrExists ends false. If the loop
                                    // finishes without one, usrExists stays true from the last
                                    // resource.
                                    strResourceIDS[count++] = str_TaskResourceTypes;
                                    usrExists = false;
                                    RIDAndResourceIDTableInLocale.Add(str_TaskResourceTypes, str_TaskResourceIDs);
                                    break;
                                }
                            }
                            // The collected resource types become one IN-clause filter, so a
                            // single getResourceGroups call returns all matching groups in one
                            // GROUPCOLLECTION.
                            str_TaskResourceIDs_in = ALCommon.PrepareFilterValueForINClause(strResourceIDS);
                            str_ErrorXml = getResourceGroups(str_TaskResourceIDs_in, out str_OutputXml);
                            if (string.IsNullOrEmpty(str_ErrorXml))
                            {
                                // STATUS is optional. When it is absent, str_TaskStatus stays null
                                // and becomes an empty last field in every child Value.
                                if (c_XmlDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/STATUS") != null)
                                {
                                    str_TaskStatus = c_XmlDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/STATUS").Value;
                                }


                                // Takes the first nested ACTUAL_RESOURCE/RESOURCE anywhere under
                                // the activity's resources. Its ID and type fill fields 7 and 9 of
                                // each child Value.
                                c_XPathNavigator = c_XmlDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE");

                                if (c_XPathNavigator != null)
                                {
                                    str_ActualResourceID = c_XPathNavigator.SelectSingleNode("RESOURCEID").Value;
                                    str_ActualResourceType = c_XPathNavigator.SelectSingleNode("RESOURCETYPE").Value;
                                }
                                c_XPathNavigator = null;

                                // The predicate selects the outer RESOURCE that owns an
                                // ACTUAL_RESOURCE, and its own RESOURCEID becomes the actor
                                // resource field (index 6).
                                c_XPathNavigator = c_XmlDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_RESOURCE/RESOURCE[ACTUAL_RESOURCE/RESOURCE]");
                                if (c_XPathNavigator != null)
                                {
                                    str_TaskActorResource = c_XPathNavigator.SelectSingleNode("RESOURCEID").Value;
                                }
                                c_XPathNavigator = null;
                                // Only the first contributor's USER/USERID is used. A contributor
                                // element without USER/USERID makes .Value throw.
                                c_XPathNavigator = c_XmlDoc.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/ACTIVITY_CONTRIBUTOR");
                                if (c_XPathNavigator != null)
                                {
                                    str_ContributorID = c_XPathNavigator.SelectSingleNode("USER/USERID").Value;
                                }

                                // One builder is shared by every child node and cleared after each
                                // use, so each Value is built from an empty buffer.
                                obj_StrBuild = new System.Text.StringBuilder(50);
                                c_objHelper = new MWB_Helper(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                                // str_OutputXml now holds the GROUPCOLLECTION returned by
                                // getResourceGroups, not the activity XML.
                                c_XmlDoc2 = new XPathDocument(new StringReader(str_OutputXml));
                                c_XmlNodeList = c_XmlDoc2.CreateNavigator().Select(@"GROUPCOLLECTION/GROUP");
                                while (c_XmlNodeList.MoveNext())
                                {

                                    str_GroupPath = null;
                                    str_FilterValue = null;
                                    str_GroupId = c_XmlNodeList.Current.SelectSingleNode("GROUPID").Value;
                                    str_GroupName = c_XmlNodeList.Current.SelectSingleNode("GROUPNAME").Value;
                                    //each group into a node.

                                    obj_TreeNode = new TreeNode();

                                    // Top-level group nodes carry the plain Value "Resource", and
                                    // their children are added here rather than loaded on demand.
                                    obj_TreeNode.Text = str_GroupName;
                                    obj_TreeNode.Value = "Resource";
                                    obj_TreeNode.PopulateOnDemand = false;
                                    obj_TreeNode.NavigateUrl = "disable";

                                    // When usrExists is true, the group is looked up by its
                                    // GROUPNAME in a table keyed by RESOURCETYPE, so each group
                                    // name must equal one of the collected types. A missing key
                                    // returns null, and ToString throws into the catch block.
                                    if (usrExists == true)
                                    {
                                        str_TaskResourceIDs = RIDAndResourceIDTableInLocale[str_GroupName].ToString();
                                    }
                                    else
                                    {
                                        // Hashtable keys are case-sensitive by default, so this
                                        // lookup finds the entry only when the stored RESOURCETYPE
                                        // is exactly "EVERYONE".
                                        str_TaskResourceIDs = RIDAndResourceIDTableInLocale["EVERYONE"].ToString();
                                    }

                                    //each member into a node.
                                    c_XmlNodeList2 = c_XmlNodeList.Current.Select(@"GROUP_SUBGROUP/GROUP");
                                    // Subgroups become children that load their own contents later
                                    // through InitializeExpandCollapseTreeData, which reads their
                                    // Value by position.
                                    while (c_XmlNodeList2.MoveNext())
                                    {
                                        obj_TreeNodeTemp = new TreeNode();
                                        obj_TreeNodeTemp.Text = c_XmlNodeList2.Current.SelectSingleNode("GROUPNAME").Value;
                                        // Value layout, split on "$AL$": 0 "Resource", 1 subgroup
                                        // ID, 2 subgroup name, 3 parent group name, 4 task
                                        // resource ID, 5 activity ID, 6 actor resource, 7 actual
                                        // resource ID, 8 contributor ID, 9 actual resource type,
                                        // 10 status. Null fields concatenate as empty, so
                                        // "Resource$AL$7$AL$Sub$AL$Grp$AL$$AL$..." still keeps 11
                                        // positions.
                                        obj_StrBuild.Append("Resource$AL$"
                                                            + c_XmlNodeList2.Current.SelectSingleNode("GROUPID").Value + "$AL$"
                                                            + obj_TreeNodeTemp.Text + "$AL$"
                                                            + str_GroupName + "$AL$"
                                                            + str_TaskResourceIDs + "$AL$"
                                                            + strActId + "$AL$"
                                                            + str_TaskActorResource + "$AL$"
                                                            + str_ActualResourceID + "$AL$"
                                                            + str_ContributorID + "$AL$"
                                                            + str_ActualResourceType + "$AL$"
                                                            + str_TaskStatus);

                                        obj_TreeNodeTemp.Value = obj_StrBuild.ToString();
                                        // PopulateOnDemand makes the TreeView ask for this node's
                                        // children on expand instead of expecting them now.
                                        obj_TreeNodeTemp.PopulateOnDemand = true;
                                        obj_TreeNodeTemp.NavigateUrl = "disable";
                                        obj_TreeNode.ChildNodes.Add(obj_TreeNodeTemp);
                                        obj_StrBuild.Remove(0, obj_StrBuild.Length);
                                    }

                                    //each group user into a node.
                                    c_XmlNodeList3 = null;
                                    // Users are first copied into a temporary GROUPUSERCOLLECTION
                                    // document so they can be sorted by display name before
                                    // becoming nodes.
                                    c_XmlNodeList3 = c_XmlNodeList.Current.Select(@"GROUP_MEMBERUSER/USER");
                                    StringBuilder objXmlBuilder = new StringBuilder();
                                    objXmlBuilder.Append("<GROUPUSERCOLLECTION>");
                                    while (c_XmlNodeList3.MoveNext())
                                    {
                                        string usrname = c_objHelper.getUserName(c_XmlNodeList3.Current);
                                        // The display name from getUserName is encoded before
                                        // being embedded in XML text, since LoadXml below must
                                        // parse it. USERID is appended as it is.
                                        ALSpecialCharHandling.EncodeSpecialCharacters(ref usrname);
                                        objXmlBuilder.Append("<USER><USERNAME>" + usrname + "</USERNAME>");
                                        objXmlBuilder.Append("<USERID>" + c_XmlNodeList3.Current.SelectSingleNode("USERID").Value + "</USERID></USER>");
                                    } objXmlBuilder.Append("</GROUPUSERCOLLECTION>");

                                    XmlDocument objXmlDoc = new XmlDocument();
                                    objXmlDoc.LoadXml(objXmlBuilder.ToString());
                                    // AddSort orders USER nodes by USERNAME as ascending text,
                                    // with XmlCaseOrder.None leaving case ordering to the default
                                    // comparison.
                                    XPathExpression xp = XPathExpression.Compile("GROUPUSERCOLLECTION/USER");
                                    xp.AddSort("USERNAME", System.Xml.XPath.XmlSortOrder.Ascending
                                        , System.Xml.XPath.XmlCaseOrder.None, "", System.Xml.XPath.XmlDataType.Text);

                                    c_XmlNodeList3 = objXmlDoc.CreateNavigator().Select(xp);


                                    // The sorted iterator yields users in name order, so user
                                    // children follow the subgroup children in alphabetical order.
                                    while (c_XmlNodeList3.MoveNext())
                                    {

                                        obj_TreeNodeTemp = new TreeNode();
                                        obj_TreeNodeTemp.Text = c_XmlNodeList3.Current.SelectSingleNode("USERNAME").Value;
                                        // User Values have ten fields and start with the user ID,
                                        // not "Resource"; index 0 is the user ID and index 9 is
                                        // the status. These nodes are leaves, with
                                        // PopulateOnDemand false.
                                        obj_StrBuild.Append(c_XmlNodeList3.Current.SelectSingleNode("USERID").Value + "$AL$"
                                                            + obj_TreeNodeTemp.Text + "$AL$"
                                                            + str_GroupName + "$AL$"
                                                            + str_TaskResourceIDs + "$AL$"
                                                            + strActId + "$AL$"
                                                            + str_TaskActorResource + "$AL$"
                                                            + str_ActualResourceID + "$AL$"
                                                            + str_ContributorID + "$AL$"
                                                            + str_ActualResourceType + "$AL$"
                                                            + str_TaskStatus);
                                        obj_TreeNodeTemp.Value = obj_StrBuild.ToString();
                                        obj_TreeNodeTemp.PopulateOnDemand = false;
                                        //add the node to the required groups childnodes.
                                        obj_TreeNode.ChildNodes.Add(obj_TreeNodeTemp);
                                        obj_StrBuild.Remove(0, obj_StrBuild.Length);
                                    }
                                    //add teh complete node under the groupcollection.
                                    obj_TreeNodeCollection.Add(obj_TreeNode);
                                    // The temporary user XML builder is declared inside the loop,
                                    // so clearing it here only empties a buffer that the next
                                    // group replaces anyway.
                                    objXmlBuilder.Remove(0, objXmlBuilder.Length);
                                }
                            }
                        }
                        else
                        {
                            // With no RESOURCE nodes, the tree is built from the "EVERYONE" group
                            // alone. No resource table, actor, actual resource, contributor or
                            // status is read, so those Value fields are all empty.
                            strResourceIDS = new string[1];
                            strResourceIDS[0] = "EVERYONE";

                            //call the getresourcegroups to get resource group name based on the resourceids.
                            str_TaskResourceIDs_in = ALCommon.PrepareFilterValueForINClause(strResourceIDS);
                            str_ErrorXml = getResourceGroups(str_TaskResourceIDs_in, out str_OutputXml);
                            if (string.IsNullOrEmpty(str_ErrorXml))
                            {
                                // This branch builds nodes exactly as the branch above, except
                                // that str_TaskResourceIDs is never assigned and stays null, which
                                // leaves field 4 empty.
                                obj_StrBuild = new System.Text.StringBuilder(50);
                                c_objHelper = new MWB_Helper(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                                c_XmlDoc2 = new XPathDocument(new StringReader(str_OutputXml));
                                c_XmlNodeList = c_XmlDoc2.CreateNavigator().Select(@"GROUPCOLLECTION/GROUP");
                                while (c_XmlNodeList.MoveNext())
                                {

                                    str_GroupPath = null;
                                    str_FilterValue = null;
                                    str_GroupId = c_XmlNodeList.Current.SelectSingleNode("GROUPID").Value;
                                    str_GroupName = c_XmlNodeList.Current.SelectSingleNode("GROUPNAME").Value;
                                    //each group into a node.

                                    obj_TreeNode = new TreeNode();

                                    obj_TreeNode.Text = str_GroupName;
                                    obj_TreeNode.Value = "Resource";
                                    obj_TreeNode.PopulateOnDemand = false;
                                    obj_TreeNode.NavigateUrl = "disable";

                                    //each member into a node.
                                    c_XmlNodeList2 = c_XmlNodeList.Current.Select(@"GROUP_SUBGROUP/GROUP");
                                    // Subgroup children here use the same 11-field Value layout,
                                    // so InitializeExpandCollapseTreeData can expand them in the
                                    // same way.
                                    while (c_XmlNodeList2.MoveNext())
                                    {
                                        obj_TreeNodeTemp = new TreeNode();
                                        obj_TreeNodeTemp.Text = c_XmlNodeList2.Current.SelectSingleNode("GROUPNAME").Value;
                                        obj_StrBuild.Append("Resource$AL$"
                                                            + c_XmlNodeList2.Current.SelectSingleNode("GROUPID").Value + "$AL$"
                                                            + obj_TreeNodeTemp.Text + "$AL$"
                                                            + str_GroupName + "$AL$"
                                                            + str_TaskResourceIDs + "$AL$"
                                                            + strActId + "$AL$"
                                                            + str_TaskActorResource + "$AL$"
                                                            + str_ActualResourceID + "$AL$"
                                                            + str_ContributorID + "$AL$"
                                                            + str_ActualResourceType + "$AL$"
                                                            + str_TaskStatus);
                                        obj_TreeNodeTemp.Value = obj_StrBuild.ToString();
                                        obj_TreeNodeTemp.PopulateOnDemand = true;
                                        obj_TreeNodeTemp.NavigateUrl = "disable";
                                        obj_TreeNode.ChildNodes.Add(obj_TreeNodeTemp);
                                        obj_StrBuild.Remove(0, obj_StrBuild.Length);
                                    }

                                    //each group user into a node.
                                    c_XmlNodeList3 = null;
                                    c_XmlNodeList3 = c_XmlNodeList.Current.Select(@"GROUP_MEMBERUSER/USER");
                                    StringBuilder objXmlBuilder = new StringBuilder();
                                    objXmlBuilder.Append("<GROUPUSERCOLLECTION>");
                                    // As above, user names are encoded for the temporary XML and
                                    // then sorted by USERNAME before becoming leaf nodes.
                                    while (c_XmlNodeList3.MoveNext())
                                    {
                                        string usrname = c_objHelper.getUserName(c_XmlNodeList3.Current);
                                        ALSpecialCharHandling.EncodeSpecialCharacters(ref usrname);

                                        objXmlBuilder.Append("<USER><USERNAME>" + usrname + "</USERNAME>");
                                        objXmlBuilder.Append("<USERID>" + c_XmlNodeList3.Current.SelectSingleNode("USERID").Value + "</USERID></USER>");
                                    }
                                    objXmlBuilder.Append("</GROUPUSERCOLLECTION>");

                                    XmlDocument objXmlDoc = new XmlDocument();
                                    objXmlDoc.LoadXml(objXmlBuilder.ToString());
                                    XPathExpression xp = XPathExpression.Compile("GROUPUSERCOLLECTION/USER");
                                    xp.AddSort("USERNAME", System.Xml.XPath.XmlSortOrder.Ascending
                                        , System.Xml.XPath.XmlCaseOrder.None, "", System.Xml.XPath.XmlDataType.Text);

                                    c_XmlNodeList3 = objXmlDoc.CreateNavigator().Select(xp);

                                    while (c_XmlNodeList3.MoveNext())
                                    {

                                        obj_TreeNodeTemp = new TreeNode();
                                        obj_TreeNodeTemp.Text = c_XmlNodeList3.Current.SelectSingleNode("USERNAME").Value;
                                        obj_StrBuild.Append(c_XmlNodeList3.Current.SelectSingleNode("USERID").Value + "$AL$"
                                                            + obj_TreeNodeTemp.Text + "$AL$"
                                                            + str_GroupName + "$AL$"
                                                            + str_TaskResourceIDs + "$AL$"
                                                            + strActId + "$AL$"
                                                            + str_TaskActorResource + "$AL$"
                                                            + str_ActualResourceID + "$AL$"
                                                            + str_ContributorID + "$AL$"
                                                            + str_ActualResourceType + "$AL$"
                                                            + str_TaskStatus);
                                        obj_TreeNodeTemp.Value = obj_StrBuild.ToString();
                                        obj_TreeNodeTemp.PopulateOnDemand = false;
                                        //add the node to the required groups childnodes.
                                        obj_TreeNode.ChildNodes.Add(obj_TreeNodeTemp);
                                        obj_StrBuild.Remove(0, obj_StrBuild.Length);
                                    }
                                    //add teh complete node under the groupcollection.
                                    obj_TreeNodeCollection.Add(obj_TreeNode);
                                    objXmlBuilder.Remove(0, objXmlBuilder.Length);
                                }
                            }
                        }
                    }

                }
                // Errors from either getActivityResources or getResourceGroups end here and are
                // wrapped once with this method's error code.
                if (!string.IsNullOrEmpty(str_ErrorXml))
                {

                    objErrorCommon.AppendError("ERR_MWB_TASK_MWBFACADE_STEP_INITIALIZEDDTREEDATAFAILED", null, "InitializeDDTreeData", null, str_ErrorXml);
                    str_ErrorXml = objErrorCommon.ErrorCollectionXML;
                }
                return str_ErrorXml;
            }
            catch (Exception ex)
            {

                // The out collection is replaced with an empty one, so nodes added before the
                // exception are not returned to the caller.
                objErrorCommon.AppendError("ERR_MWB_TASK_MWBFACADE_STEP_INITIALIZEDDTREEDATAFAILED", null, "InitializeDDTreeData", ex, ex.Message);
                str_ErrorXml = objErrorCommon.ErrorCollectionXML;
                obj_TreeNodeCollection = new TreeNodeCollection();
                return str_ErrorXml;
            }
        }

        /// <summary>
        /// Loads one group's children when a PopulateOnDemand node is expanded. str_GroupName names
        /// the group, and str_ParentValue must use the 11-field "$AL$" layout written for subgroup
        /// nodes.
        /// </summary>
        public string InitializeExpandCollapseTreeData(string str_GroupName, string str_ParentValue, out TreeNode obj_TreeNode)
        {

            string str_ErrorXml = null;
            string str_OutputXml = null;
            TreeNode obj_TreeNodeTemp = null;
            string str_TaskResourceIDs = null;
            string str_ActivityID = null;
            string str_ActualResourceID = null;
            string str_GroupName1 = null;
            string str_GroupPath = null;
            string str_ContributorID = null;
            string str_TaskStatus = null;
            string str_TaskActorResource = null;
            string str_TaskActorResourceType = null;
            string[] str_ArrayOfTaskResourceID = null;
            string[] param = { "$AL$" };
            StringBuilder obj_StrBuild = null;
            XPathDocument c_XmlDoc = null;
            XPathNodeIterator c_XmlNodeList = null;
            XPathNodeIterator c_XmlNodeList2 = null;
            XPathNodeIterator c_XmlNodeList3 = null;
            MWB_Helper c_objHelper = null;
            ALErrorCommon objErrorCommon = new ALErrorCommon();
            try
            {
                // obj_TreeNode stays null if getResourceGroups fails or returns no GROUP elements.
                obj_TreeNode = null;

                //call the getresourcegroups to get resource group name based on the resourceids.

                ALSolutionCommon.DecodeSpecialCharacters(ref str_GroupName);
                // The decoded group name becomes a one-value IN-clause filter, so the lookup goes
                // through the same getResourceGroups call used for resource types.
                str_GroupName = ALCommon.PrepareFilterValueForINClause(new string[1] { (str_GroupName) });
                str_ErrorXml = getResourceGroups(str_GroupName, out str_OutputXml);
                if (string.IsNullOrEmpty(str_ErrorXml))
                {
                    // StringSplitOptions.None keeps empty fields, so positions still line up when
                    // null values were written as empty strings. A ten-field user Value has no
                    // index 10 and would throw here.
                    str_ArrayOfTaskResourceID = str_ParentValue.Split(param, StringSplitOptions.None);
                    // Indexes 1 and 3 are read but not used later. Indexes 4 to 10 are copied
                    // forward unchanged into every new child Value, so the activity context
                    // travels down each level of the tree.
                    str_GroupPath = str_ArrayOfTaskResourceID[1];
                    str_GroupName1 = str_ArrayOfTaskResourceID[3];
                    str_TaskResourceIDs = str_ArrayOfTaskResourceID[4];
                    str_ActivityID = str_ArrayOfTaskResourceID[5];
                    str_TaskActorResource = str_ArrayOfTaskResourceID[6];
                    str_ActualResourceID = str_ArrayOfTaskResourceID[7];
                    str_ContributorID = str_ArrayOfTaskResourceID[8];
                    str_TaskActorResourceType = str_ArrayOfTaskResourceID[9];
                    str_TaskStatus = str_ArrayOfTaskResourceID[10];


                    obj_StrBuild = new System.Text.StringBuilder(50);
                    c_objHelper = new MWB_Helper(base.SessionID, base.UserID, base.TenantName, base.CurrentLanguage);
                    c_XmlDoc = new XPathDocument(new StringReader(str_OutputXml));
                    c_XmlNodeList = c_XmlDoc.CreateNavigator().Select(@"GROUPCOLLECTION/GROUP");
                    // Each GROUP replaces obj_TreeNode, so when several groups match, only the
                    // last one is returned to the caller.
                    while (c_XmlNodeList.MoveNext())
                    {

                        obj_TreeNode = new TreeNode();

                        obj_TreeNode.Text = c_XmlNodeList.Current.SelectSingleNode("GROUPNAME").Value;
                        obj_TreeNode.Value = "Resource";
                        // The group starts as expandable and is switched off below when it turns
                        // out to have no users and no subgroups.
                        obj_TreeNode.PopulateOnDemand = true;
                        obj_TreeNode.NavigateUrl = "disable";

                        c_XmlNodeList2 = c_XmlNodeList.Current.Select(@"GROUP_SUBGROUP/GROUP");
                        while (c_XmlNodeList2.MoveNext())
                        {


                            obj_TreeNodeTemp = new TreeNode();
                            obj_TreeNodeTemp.Text = c_XmlNodeList2.Current.SelectSingleNode("GROUPNAME").Value;
                            // Same 11-field layout as in InitializeDDTreeData, with the returned
                            // group's own name as field 3, so these subgroups can in turn be
                            // expanded by this method.
                            obj_StrBuild.Append("Resource$AL$"
                                                + c_XmlNodeList2.Current.SelectSingleNode("GROUPID").Value + "$AL$"
                                                + obj_TreeNodeTemp.Text + "$AL$"
                                                + obj_TreeNode.Text + "$AL$"
                                                + str_TaskResourceIDs + "$AL$"
                                                + str_ActivityID + "$AL$"
                                                + str_TaskActorResource + "$AL$"
                                                + str_ActualResourceID + "$AL$"
                                                + str_ContributorID + "$AL$"
                                                + str_TaskActorResourceType + "$AL$"
                                                + str_TaskStatus);
                            obj_TreeNodeTemp.Value = obj_StrBuild.ToString();
                            obj_TreeNodeTemp.PopulateOnDemand = true;
                            obj_TreeNodeTemp.NavigateUrl = "disable";
                            obj_TreeNode.ChildNodes.Add(obj_TreeNodeTemp);
                            obj_StrBuild.Remove(0, obj_StrBuild.Length);
                        }
                        c_XmlNodeList3 = c_XmlNodeList.Current.Select(@"GROUP_MEMBERUSER/USER");
                        // Users here keep their order from the group XML and their names are not
                        // encoded, since no intermediate XML is built.
                        while (c_XmlNodeList3.MoveNext())
                        {

                            obj_TreeNodeTemp = new TreeNode();
                            obj_TreeNodeTemp.Text = c_objHelper.getUserName(c_XmlNodeList3.Current);
                            // User leaf Value, ten fields: user ID, display name, group name, then
                            // the copied resource, activity, actor, actual resource, contributor,
                            // type and status fields.
                            obj_StrBuild.Append(c_XmlNodeList3.Current.SelectSingleNode("USERID").Value + "$AL$"
                                                + obj_TreeNodeTemp.Text + "$AL$"
                                                + obj_TreeNode.Text + "$AL$"
                                                + str_TaskResourceIDs + "$AL$"
                                                + str_ActivityID + "$AL$"
                                                + str_TaskActorResource + "$AL$"
                                                + str_ActualResourceID + "$AL$"
                                                + str_ContributorID + "$AL$"
                                                + str_TaskActorResourceType + "$AL$"
                                                + str_TaskStatus);
                            obj_TreeNodeTemp.Value = obj_StrBuild.ToString();
                            obj_TreeNodeTemp.PopulateOnDemand = false;
                            obj_TreeNode.ChildNodes.Add(obj_TreeNodeTemp);
                            obj_StrBuild.Remove(0, obj_StrBuild.Length);
                        }
                        // checking whether there are users or sub groups under current group or not. if not populate on demand false
                        if ((c_XmlNodeList.Current.Select(@"GROUP_MEMBERUSER/USER").Count == 0) && (c_XmlNodeList.Current.Select(@"GROUP_SUBGROUP/GROUP").Count == 0))
                        {
                            // Both Count calls run on fresh Select iterators, so the loops above
                            // do not affect the result. A group with no subgroups and no users is
                            // shown without an expand option.
                            obj_TreeNode.PopulateOnDemand = false;

                        }
                    }
                }
                // Only a getResourceGroups error can reach here. It is wrapped with this method's
                // name under the same error code that InitializeDDTreeData uses.
                if (!string.IsNullOrEmpty(str_ErrorXml))
                {

                    objErrorCommon.AppendError("ERR_MWB_TASK_MWBFACADE_STEP_INITIALIZEDDTREEDATAFAILED", null, "InitializeExpandCollapseTreeData", null, str_ErrorXml);
                    str_ErrorXml = objErrorCommon.ErrorCollectionXML;
                }
                return str_ErrorXml;
            }
            catch (Exception ex)
            {
                // On an exception the returned node is reset to null, so a partly built group is
                // not passed back with the error XML.
                objErrorCommon.AppendError("ERR_MWB_TASK_MWBFACADE_STEP_INITIALIZEDDTREEDATAFAILED", null, "InitializeExpandCollapseTreeData", ex, ex.Message);
                str_ErrorXml = objErrorCommon.ErrorCollectionXML;
                obj_TreeNode = null;
                return str_ErrorXml;
            }

        }

        #endregion
    }
    #endregion

 
}
