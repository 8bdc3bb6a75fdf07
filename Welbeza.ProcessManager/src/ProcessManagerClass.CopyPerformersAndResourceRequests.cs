/*
 * Prepares process XML when performers and resource requests are copied. It checks whether a
 * sub-flow's files are media, rebuilds group and resource-category performer XML with fresh keys,
 * links steps to resource requests, and updates resource-request status and allocation relations.
 * The two Copy methods take three inputs: a stored performer node, an optional input activity
 * whose values override the stored ones, and an association template that marks which children are
 * relations. Each returns serialized error XML or null and hands the rebuilt XML out through an
 * out parameter. AssociateStepsWithResourceRequest edits a process node in place, while
 * UpdateProcessXMLForResourceRequest rewrites its ref string after searching for existing
 * requests. Every search is built with the instance's UserID, CurrentLanguage and TenantName.
 */
namespace Welbeza.ProcessManager
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Resources;
    using System.Xml;
    using System.Xml.XPath;
    using System.Text;

    using Welbeza.Services.Engines;
    using Welbeza.Services;
    using Welbeza.Framework;
    
    #endregion Using Directives

    public partial class ProcessManagerClass : WelbezaBase
    {
        
        #region Private Methods

        /// <summary>
        /// Returns true when the sub-flow process has at least one file that ALCommon.IsMediaFile
        /// accepts. Returns false when the search fails or returns nothing, when no file matches,
        /// or when the sub-category is neither Route nor Multi-FileRoute.
        /// </summary>
        private bool IsSubflowMediaProcess(string str_SubFlowProcessID, string str_SolutionName)
        {
            bool IsMediaInDraftProcess = false;
            StringBuilder stbSearchXML = null;
            WelbezaSearch objWelbezaSearch = null;
            string strSearchXMLOutput = null;
            string strErrorXML = null;
            string strProcessFileID = null;
            string strProcessFileName = null;
            string strWFSubCategory = null;
            string strDraftPath = null;
            bool isMedia = false;
            XPathDocument xpNavigatorDocument = null;
            XPathNavigator xpNavigator = null;
            XPathNavigator xpnodeFileName = null;
            XPathNavigator xpnodeRev = null;
            string strAnnotationMethod = null;
            stbSearchXML = new StringBuilder(50);
            // The search selects the process file plus two relationships: WORKFLOWINFORMATION for
            // the sub-category and annotation method, and PROCESSREVIEWDETAILS for each reviewed
            // file with its own annotation method. The process ID is XML-escaped before it goes
            // into the filter, so characters such as < or & cannot break the query document.
            stbSearchXML.Append(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + SessionID + @" ' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + CurrentLanguage + @"'/>
                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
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
                                                <FIELDNAME>PROCESSFILE</FIELDNAME>
                                                <ALIAS>PROCESSFILE</ALIAS>
                                            </EXPRESSION>                                                                                            
                                        </SELECTLIST>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>                                     
                                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_SubFlowProcessID) + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                            <SELECTLIST>					                                                                                               		                                                                
						                                                                                                                                <EXPRESSION>
		                                            <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
		                                            <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
	                                            </EXPRESSION>
                                                <EXPRESSION>
			                                         <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
			                                         <ALIAS>ANNOTATIONMETHOD</ALIAS>
		                                        </EXPRESSION>                                                                  
                                                                                                                            
                                            </SELECTLIST>
                                        </RELATIONSHIP>
                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_PROCESSREVIEWDETAILS'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>REVIEWFILEID</FIELDNAME>
                                                    <ALIAS>REVIEWFILEID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>FILEFORAPPROVAL</FIELDNAME>
                                                    <ALIAS>FILEFORAPPROVAL</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
			                                         <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
			                                         <ALIAS>ANNOTATIONMETHOD</ALIAS>
		                                        </EXPRESSION>
                                            </SELECTLIST>
                                        </RELATIONSHIP>
                                    </TARGETENTITY>
                                </SEARCH>");

            objWelbezaSearch = new WelbezaSearch(UserID, CurrentLanguage, TenantName);
            // GetHierarchialData fills strSearchXMLOutput through ref and returns error XML; an
            // empty return means the search succeeded.
            strErrorXML = objWelbezaSearch.GetHierarchialData(stbSearchXML.ToString(), ref strSearchXMLOutput);

            // Parsing is skipped on a search error or empty output, and the method then returns
            // false.
            if (string.IsNullOrEmpty(strErrorXML) && !string.IsNullOrEmpty(strSearchXMLOutput))
            {
                xpNavigatorDocument = new XPathDocument(new StringReader(strSearchXMLOutput));
                xpNavigator = xpNavigatorDocument.CreateNavigator();
                // Only the first WORKFLOWPROCESS in the result is examined; with none the method
                // returns false.
                xpNavigator = xpNavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                if (xpNavigator == null)
                {
                    return IsMediaInDraftProcess;
                }

                // A missing sub-category leaves strWFSubCategory null, which matches neither
                // branch below and yields false.
                XPathNavigator xpNavWFSubcategory = xpNavigator.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY");

                if (xpNavWFSubcategory != null)
                {
                    strWFSubCategory = xpNavWFSubcategory.Value;
                }

                // The sub-category comparison ignores case, so 'route' and 'ROUTE' both take this
                // branch. A single-file route checks only the file attached through the
                // PROCESSFILE field.
                if (!string.IsNullOrEmpty(strWFSubCategory) && string.Compare(strWFSubCategory, "Route", true) == 0)
                {

                    // Attachments come back under FILESYSTEM/FILE and are told apart by FIELDNAME.
                    // A process with no PROCESSFILE attachment is treated as not media.
                    xpnodeFileName = xpNavigator.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='PROCESSFILE']");

                    if (xpnodeFileName != null)
                    {
                        strProcessFileName = xpnodeFileName.SelectSingleNode("NAME").Value;
                        // In a single-file route the annotation method comes from the workflow
                        // information, and that element is expected to be present because its
                        // Value is read directly.
                        strAnnotationMethod = xpNavigator.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD").Value;

                        // IsMediaFile decides from the tenant, file name and annotation method;
                        // the draft path it returns through ref is not used further here.
                        isMedia = ALCommon.IsMediaFile(TenantName, strProcessFileName, strAnnotationMethod, ref strDraftPath);

                        if (isMedia)
                        {
                            IsMediaInDraftProcess = true;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(strWFSubCategory) && string.Compare(strWFSubCategory, "Multi-FileRoute", true) == 0)
                {
                    // A multi-file route has one PROCESSREVIEWDETAILS record per file, so each
                    // file is tested with the annotation method of its own record.
                    XPathNodeIterator xpNodeIterMultiFileRoute = xpNavigator.Select("WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS");

                    foreach (XPathNavigator xpMultiFileRoute in xpNodeIterMultiFileRoute)
                    {
                        xpnodeFileName = xpMultiFileRoute.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']");

                        // The annotation method is read before the attachment check, so every
                        // review record is expected to carry an ANNOTATIONMETHOD element.
                        strAnnotationMethod = xpMultiFileRoute.SelectSingleNode("ANNOTATIONMETHOD").Value;

                        if (xpnodeFileName != null)
                        {
                            strProcessFileName = xpnodeFileName.SelectSingleNode("NAME").Value;

                            isMedia = ALCommon.IsMediaFile(TenantName, strProcessFileName, strAnnotationMethod, ref strDraftPath);

                            if (isMedia)
                            {
                                IsMediaInDraftProcess = true;
                                // One media file is enough, so the loop stops at the first match;
                                // records without a FILEFORAPPROVAL attachment are skipped.
                                break;
                            }
                        }
                    }
                }

            }

            return IsMediaInDraftProcess;
        }
        /// <summary>
        /// Builds a GROUP element for a copied performer from the stored group in
        /// PGroup_ResourceNode. Plain fields are overridden from the input activity when that
        /// activity has a group performer type, and the group and each duplicated related record
        /// get a new key from GetUniqueId. FILESYSTEM elements are dropped. Root_AssociationXML
        /// marks which children under PERFORMERTYPE_GROUP are relations and gives each a PrimaryKey
        /// and an Operation attribute. Returns null with the XML in str_ResXML, or serialized
        /// ALError XML with str_ResXML left null.
        /// </summary>
        private string CopyPerformerTypeGroup(XmlNode PGroup_ResourceNode, XmlNode Input_ActivityNode, XmlNode Root_AssociationXML, out string str_ResXML)
        {
            XmlDocument xmlPrimary = null;
            string str_searchString = null;
            string strPkey = null;
            string strOperation = null;
            bool boolInputPfType = false;

            XmlNode PrimaryNode = null;
            XmlNode PrimaryNodeChild = null;
            XmlNode PrimaryNodeRes = null;
            XmlNode PrimaryNodeResChild = null;

            XmlNodeList PrimaryChildChildList = null;
            XmlNodeList AssociationList = null;
            XmlNode artificalNode = null;
            XmlNodeList childList = null;
            XmlNodeList childchildList = null;
            StringBuilder stb_innerXML = null;
            ALError ErrorObj = null;

            XmlNode childnode = null;
            StringBuilder stbResXML = null;
            string strErrorXML = null;

            xmlPrimary = new XmlDocument();
            stbResXML = new StringBuilder(100);
            stb_innerXML = new StringBuilder(10);

            str_ResXML = null;
            // The resource node's inner XML must form one element, the stored GROUP; LoadXml
            // throws otherwise. It is loaded into a separate document so the plain-field edits
            // below do not touch the caller's node.
            xmlPrimary.LoadXml(PGroup_ResourceNode.InnerXml);
            PrimaryNode = xmlPrimary.DocumentElement;

            if (Input_ActivityNode != null)
            {
                // boolInputPfType is set only when the input activity has a performer type
                // carrying a group. Without it the stored values are copied unchanged apart from
                // the new key and the removed FILESYSTEM.
                PrimaryNodeRes = Input_ActivityNode.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[PERFORMERTYPE_GROUP/GROUP]");
                if (PrimaryNodeRes != null) boolInputPfType = true;
            }

            str_searchString = null;

            str_searchString = "PROCESS_ACTIVITY/ACTIVITY_PERFORMERTYPE/PERFORMERTYPE_GROUP/child::node()[(@Type='RELATION')]";
            // Relation children are removed from the copy first because they are rebuilt below in
            // TYPE='RELATION' form; leaving them would put each relation in the output twice.
            // Names are upper-cased for the lookup, so the stored XML is expected to use
            // upper-case element names.
            AssociationList = Root_AssociationXML.SelectNodes(str_searchString);

            if (AssociationList.Count > 0)
            {
                foreach (XmlNode checknode in AssociationList)
                {
                    artificalNode = PrimaryNode.SelectSingleNode(checknode.Name.ToUpper());
                    if (artificalNode != null)
                    {
                        PrimaryNode.RemoveChild(artificalNode);
                    }
                }
            }

            if (boolInputPfType)
            {
                // Plain fields of the input group overwrite same-named fields of the copy:
                // elements with children get their inner XML replaced, leaf elements get their
                // text replaced. GROUPID and FILESYSTEM are skipped because the key is regenerated
                // and attachments are dropped. Each input field is expected to exist in the stored
                // group, since the value is written straight into the matching node.
                str_searchString = "ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/PERFORMERTYPE_GROUP/GROUP/child::node()[not(@TYPE='RELATION')]";
                childList = Input_ActivityNode.SelectNodes(str_searchString);
                if (childList.Count > 0)
                {
                    foreach (XmlNode tempChild in childList)
                    {
                        if (!(tempChild.Name.ToUpper() == "GROUPID" || tempChild.Name.ToUpper() == "FILESYSTEM"))
                        {
                            stb_innerXML.Remove(0, stb_innerXML.Length);
                            stb_innerXML.AppendFormat("{0}", tempChild.Name.ToUpper());
                            childnode = PrimaryNode.SelectSingleNode(stb_innerXML.ToString());

                            if (tempChild.HasChildNodes)
                            {
                                childnode.InnerXml = tempChild.InnerXml;
                            }
                            else
                            {
                                childnode.InnerText = tempChild.InnerText;
                            }
                        }
                    }
                }
            }

            artificalNode = PrimaryNode.SelectSingleNode("GROUPID");
            if (artificalNode != null)
            {
                // The copied group gets a fresh key, so the result describes a new group rather
                // than the stored one.
                artificalNode.InnerText = GetUniqueId();
            }
            artificalNode = PrimaryNode.SelectSingleNode("FILESYSTEM");
            if (artificalNode != null)
            {
                PrimaryNode.RemoveChild(artificalNode);
            }


            // At this point the output is <GROUP> followed by the copied plain fields. Relation
            // elements are appended after them, and the closing tag comes last.
            stbResXML.Append("<GROUP>");
            stbResXML.Append(PrimaryNode.InnerXml);
            str_searchString = null;

            // This second query keeps only relations with no nested relations of their own, so
            // just one level of related records is rebuilt.
            str_searchString = "PROCESS_ACTIVITY/ACTIVITY_PERFORMERTYPE/PERFORMERTYPE_GROUP/child::node()[(@Type='RELATION') and ((count(child::node()[(@Type='RELATION')])) = 0)]";
            AssociationList = Root_AssociationXML.SelectNodes(str_searchString);


            if (AssociationList.Count > 0)
            {
                foreach (XmlNode checknode in AssociationList)
                {
                    if (((XmlElement)checknode).HasAttribute("PrimaryKey"))
                    {
                        strPkey = ((XmlElement)checknode).GetAttribute("PrimaryKey");
                    }
                    else
                    {
                        // A relation without PrimaryKey or Operation stops the whole copy. The
                        // partly built XML is discarded and str_ResXML stays null.
                        ErrorObj = new ALError(ErrorCodes.ProcessMgrErrors, "Primary key not found.", ErrorObjectType.EntityType, "Entity", ErrorType.Other, null, PGroup_ResourceNode.OuterXml);
                        strErrorXML = ErrorObj.Serialize();
                        return strErrorXML;
                    }

                    if (((XmlElement)checknode).HasAttribute("Operation"))
                    {
                        strOperation = ((XmlElement)checknode).GetAttribute("Operation");
                    }
                    else
                    {
                        ErrorObj = new ALError(ErrorCodes.ProcessMgrErrors, "Operation not found for the current relationship.", ErrorObjectType.EntityType, "Entity", ErrorType.Other, null, PGroup_ResourceNode.OuterXml);
                        strErrorXML = ErrorObj.Serialize();
                        return strErrorXML;
                    }


                    str_searchString = null;
                    stb_innerXML.Remove(0, stb_innerXML.Length);
                    stb_innerXML.AppendFormat("GROUP/{0}", checknode.Name.ToUpper());
                    // The relation path is kept in its own string because stb_innerXML is reused
                    // for field names inside the inner loop. Related records are read from the
                    // caller's resource node, not from the copy, because the relations were
                    // removed from the copy.
                    string strRelationPath = stb_innerXML.ToString();
                    PrimaryNodeChild = PGroup_ResourceNode.SelectSingleNode(stb_innerXML.ToString());

                    if (PrimaryNodeChild != null)
                    {
                        PrimaryChildChildList = PrimaryNodeChild.ChildNodes;

                        if (PrimaryChildChildList.Count > 0)
                        {
                            foreach (XmlNode tempChild in PrimaryChildChildList)
                            {

                                // Operation is compared without regard to case. For anything other
                                // than ASSOCIATION, each related record is duplicated as a new
                                // record; for ASSOCIATION, only its existing key is written, so
                                // the copy links to the same record. Example: with
                                // PrimaryKey='MEMBERID' and Operation='Association', a related
                                // MEMBERS record whose MEMBERID is 7 becomes <MEMBERS
                                // TYPE='RELATION'>7</MEMBERS>.
                                if (strOperation.ToUpper() != "ASSOCIATION")
                                {
                                    if (boolInputPfType)
                                    {
                                        // The same relation path is looked up under the matched
                                        // input PERFORMERTYPE node. Only the first record found
                                        // there supplies override values, and those values are
                                        // applied to every stored related record.
                                        PrimaryNodeResChild = PrimaryNodeRes.SelectSingleNode(strRelationPath);
                                        if (PrimaryNodeResChild != null)
                                        {
                                            childchildList = PrimaryNodeResChild.FirstChild.ChildNodes;

                                            foreach (XmlNode tempChildInput in childchildList)
                                            {
                                                // The related record's key and FILESYSTEM are not
                                                // overridden; the key is regenerated just below.
                                                if (!(tempChildInput.Name.ToUpper() == strPkey.ToUpper() || tempChildInput.Name.ToUpper() == "FILESYSTEM"))
                                                {
                                                    stb_innerXML.Remove(0, stb_innerXML.Length);
                                                    stb_innerXML.AppendFormat("{0}", tempChildInput.Name.ToUpper());
                                                    childnode = tempChild.SelectSingleNode(stb_innerXML.ToString());

                                                    if (tempChildInput.HasChildNodes)
                                                    {
                                                        childnode.InnerXml = tempChildInput.InnerXml;
                                                    }
                                                    else
                                                    {
                                                        childnode.InnerText = tempChildInput.InnerText;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // These key and FILESYSTEM edits, like the overrides above,
                                    // act on nodes that belong to the caller's resource node, so
                                    // that node is changed in place as well.
                                    artificalNode = tempChild.SelectSingleNode(strPkey);
                                    if (artificalNode != null)
                                    {
                                        artificalNode.InnerText = GetUniqueId();
                                    }
                                    artificalNode = tempChild.SelectSingleNode("FILESYSTEM");
                                    if (artificalNode != null)
                                    {
                                        tempChild.RemoveChild(artificalNode);
                                    }


                                    // Each duplicated record gets its own wrapping relation
                                    // element, so three related records produce three sibling
                                    // relation elements.
                                    stbResXML.AppendFormat("<{0} TYPE='RELATION'>", PrimaryNodeChild.Name.ToUpper());
                                    stbResXML.Append(tempChild.OuterXml);
                                    stbResXML.AppendFormat("</{0}>", PrimaryNodeChild.Name.ToUpper());
                                }
                                else
                                {
                                    stbResXML.AppendFormat("<{0} TYPE='RELATION'>", PrimaryNodeChild.Name.ToUpper());
                                    // Each related record must contain its key element, because
                                    // the association form carries only that key's text.
                                    stbResXML.Append(tempChild.SelectSingleNode(strPkey).InnerText);
                                    stbResXML.AppendFormat("</{0}>", PrimaryNodeChild.Name.ToUpper());
                                }
                            }
                        }
                    }
                }
            }

            stbResXML.Append("</GROUP>");
            str_ResXML = stbResXML.ToString();

            return strErrorXML;
        }

        /// <summary>
        /// Builds a RESOURCECAT element for a copied performer the same way CopyPerformerTypeGroup
        /// builds GROUP. It reads relation templates from PERFORMERTYPE_RESCAT, gives RESOURCECATID
        /// a new GetUniqueId value, and takes overrides from the input activity's resource-category
        /// performer type. Returns null with the XML in str_ResXML, or serialized ALError XML with
        /// str_ResXML null when a relation lacks PrimaryKey or Operation.
        /// </summary>
        private string CopyPerformerTypeResCat(XmlNode PResCat_ResourceNode, XmlNode Input_ActivityNode, XmlNode Root_AssociationXML, out string str_ResXML)
        {
            XmlDocument xmlPrimary = null;
            string str_searchString = null;
            string strPkey = null;
            string strOperation = null;
            bool boolInputPfType = false;

            XmlNode PrimaryNode = null;
            XmlNode PrimaryNodeChild = null;
            XmlNode PrimaryNodeRes = null;
            XmlNode PrimaryNodeResChild = null;

            XmlNodeList PrimaryChildChildList = null;
            XmlNodeList AssociationList = null;
            XmlNode artificalNode = null;
            XmlNodeList childList = null;
            XmlNodeList childchildList = null;
            StringBuilder stb_innerXML = null;
            ALError ErrorObj = null;

            XmlNode childnode = null;
            StringBuilder stbResXML = null;
            string strErrorXML = null;

            xmlPrimary = new XmlDocument();
            stbResXML = new StringBuilder(100);
            stb_innerXML = new StringBuilder(10);

            str_ResXML = null;
            // The inner XML must be a single RESOURCECAT element; working on a loaded copy keeps
            // the plain-field edits off the caller's node.
            xmlPrimary.LoadXml(PResCat_ResourceNode.InnerXml);
            PrimaryNode = xmlPrimary.DocumentElement;

            if (Input_ActivityNode != null)
            {
                PrimaryNodeRes = Input_ActivityNode.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE[PERFORMERTYPE_RESCAT/RESOURCECAT]");
                if (PrimaryNodeRes != null) boolInputPfType = true;
            }

            str_searchString = null;

            str_searchString = "PROCESS_ACTIVITY/ACTIVITY_PERFORMERTYPE/PERFORMERTYPE_RESCAT/child::node()[(@Type='RELATION')]";
            // Relation children of the copy are dropped here and rebuilt later in TYPE='RELATION'
            // form, so each relation appears once.
            AssociationList = Root_AssociationXML.SelectNodes(str_searchString);

            if (AssociationList.Count > 0)
            {
                foreach (XmlNode checknode in AssociationList)
                {
                    artificalNode = PrimaryNode.SelectSingleNode(checknode.Name.ToUpper());
                    if (artificalNode != null)
                    {
                        PrimaryNode.RemoveChild(artificalNode);
                    }
                }
            }

            if (boolInputPfType)
            {
                // Input values override stored plain fields by name, except RESOURCECATID and
                // FILESYSTEM. Fields holding child elements take inner XML, and leaf fields take
                // text; each such field is expected to exist in the stored category.
                str_searchString = "ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/PERFORMERTYPE_RESCAT/RESOURCECAT/child::node()[not(@TYPE='RELATION')]";
                childList = Input_ActivityNode.SelectNodes(str_searchString);
                if (childList.Count > 0)
                {
                    foreach (XmlNode tempChild in childList)
                    {
                        if (!(tempChild.Name.ToUpper() == "RESOURCECATID" || tempChild.Name.ToUpper() == "FILESYSTEM"))
                        {
                            stb_innerXML.Remove(0, stb_innerXML.Length);
                            stb_innerXML.AppendFormat("{0}", tempChild.Name.ToUpper());
                            childnode = PrimaryNode.SelectSingleNode(stb_innerXML.ToString());

                            if (tempChild.HasChildNodes)
                            {
                                childnode.InnerXml = tempChild.InnerXml;
                            }
                            else
                            {
                                childnode.InnerText = tempChild.InnerText;
                            }
                        }
                    }
                }
            }

            artificalNode = PrimaryNode.SelectSingleNode("RESOURCECATID");
            if (artificalNode != null)
            {
                // A new key makes the result a separate resource category; FILESYSTEM is then
                // removed so attachments are not carried over.
                artificalNode.InnerText = GetUniqueId();
            }
            artificalNode = PrimaryNode.SelectSingleNode("FILESYSTEM");
            if (artificalNode != null)
            {
                PrimaryNode.RemoveChild(artificalNode);
            }


            stbResXML.Append("<RESOURCECAT>");
            stbResXML.Append(PrimaryNode.InnerXml);
            str_searchString = null;

            // Only leaf relations, those with no nested relation children in the template, are
            // rebuilt.
            str_searchString = "PROCESS_ACTIVITY/ACTIVITY_PERFORMERTYPE/PERFORMERTYPE_RESCAT/child::node()[(@Type='RELATION') and ((count(child::node()[(@Type='RELATION')])) = 0)]";
            AssociationList = Root_AssociationXML.SelectNodes(str_searchString);


            if (AssociationList.Count > 0)
            {
                foreach (XmlNode checknode in AssociationList)
                {
                    if (((XmlElement)checknode).HasAttribute("PrimaryKey"))
                    {
                        strPkey = ((XmlElement)checknode).GetAttribute("PrimaryKey");
                    }
                    else
                    {
                        ErrorObj = new ALError(ErrorCodes.ProcessMgrErrors, "Primary key not found.", ErrorObjectType.EntityType, "Entity", ErrorType.Other, null, PResCat_ResourceNode.OuterXml);
                        strErrorXML = ErrorObj.Serialize();
                        return strErrorXML;
                    }

                    if (((XmlElement)checknode).HasAttribute("Operation"))
                    {
                        strOperation = ((XmlElement)checknode).GetAttribute("Operation");
                    }
                    else
                    {
                        ErrorObj = new ALError(ErrorCodes.ProcessMgrErrors, "Operation not found for the current relationship.", ErrorObjectType.EntityType, "Entity", ErrorType.Other, null, PResCat_ResourceNode.OuterXml);
                        strErrorXML = ErrorObj.Serialize();
                        return strErrorXML;
                    }


                    str_searchString = null;
                    stb_innerXML.Remove(0, stb_innerXML.Length);
                    // Relation records come from the caller's node under RESOURCECAT; the path is
                    // saved before stb_innerXML is reused inside the loop.
                    stb_innerXML.AppendFormat("RESOURCECAT/{0}", checknode.Name.ToUpper());
                    string strRelationPath = stb_innerXML.ToString();
                    PrimaryNodeChild = PResCat_ResourceNode.SelectSingleNode(stb_innerXML.ToString());

                    if (PrimaryNodeChild != null)
                    {
                        PrimaryChildChildList = PrimaryNodeChild.ChildNodes;

                        if (PrimaryChildChildList.Count > 0)
                        {
                            foreach (XmlNode tempChild in PrimaryChildChildList)
                            {

                                // Non-ASSOCIATION operations duplicate each related record with a
                                // new key and without FILESYSTEM; ASSOCIATION writes only the
                                // existing key, so the copy points at the same record.
                                if (strOperation.ToUpper() != "ASSOCIATION")
                                {
                                    if (boolInputPfType)
                                    {
                                        PrimaryNodeResChild = PrimaryNodeRes.SelectSingleNode(strRelationPath);
                                        if (PrimaryNodeResChild != null)
                                        {
                                            // Only the first record of the input relation provides
                                            // override values for every stored related record.
                                            childchildList = PrimaryNodeResChild.FirstChild.ChildNodes;

                                            foreach (XmlNode tempChildInput in childchildList)
                                            {
                                                if (!(tempChildInput.Name.ToUpper() == strPkey.ToUpper() || tempChildInput.Name.ToUpper() == "FILESYSTEM"))
                                                {
                                                    stb_innerXML.Remove(0, stb_innerXML.Length);
                                                    stb_innerXML.AppendFormat("{0}", tempChildInput.Name.ToUpper());
                                                    childnode = tempChild.SelectSingleNode(stb_innerXML.ToString());

                                                    if (tempChildInput.HasChildNodes)
                                                    {
                                                        childnode.InnerXml = tempChildInput.InnerXml;
                                                    }
                                                    else
                                                    {
                                                        childnode.InnerText = tempChildInput.InnerText;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Key regeneration and FILESYSTEM removal change the record
                                    // inside the caller's resource node before its outer XML is
                                    // appended.
                                    artificalNode = tempChild.SelectSingleNode(strPkey);
                                    if (artificalNode != null)
                                    {
                                        artificalNode.InnerText = GetUniqueId();
                                    }
                                    artificalNode = tempChild.SelectSingleNode("FILESYSTEM");
                                    if (artificalNode != null)
                                    {
                                        tempChild.RemoveChild(artificalNode);
                                    }


                                    stbResXML.AppendFormat("<{0} TYPE='RELATION'>", PrimaryNodeChild.Name.ToUpper());
                                    stbResXML.Append(tempChild.OuterXml);
                                    stbResXML.AppendFormat("</{0}>", PrimaryNodeChild.Name.ToUpper());
                                }
                                else
                                {
                                    stbResXML.AppendFormat("<{0} TYPE='RELATION'>", PrimaryNodeChild.Name.ToUpper());
                                    stbResXML.Append(tempChild.SelectSingleNode(strPkey).InnerText);
                                    stbResXML.AppendFormat("</{0}>", PrimaryNodeChild.Name.ToUpper());
                                }
                            }
                        }
                    }
                }
            }

            stbResXML.Append("</RESOURCECAT>");
            str_ResXML = stbResXML.ToString();

            return strErrorXML;
        }

        /// <summary>
        /// Links each intermediate step of the process to the resource request carried by its
        /// performer type. It does this by appending an ACTIVITY_RESOURCEREQUEST relation that
        /// holds the request's RESOURCEREQUESTID. Steps that already have such a relation are left
        /// alone, so calling this again adds no duplicates.
        /// </summary>
        private void AssociateStepsWithResourceRequest(ref XmlNode ProcessNode)
        {
            XmlNodeList ActivityNodeList = null;
            XmlNode childnode = null;

            // Start and end steps are excluded. The XPath string comparison is case-sensitive, so
            // only the exact text 'False' in both fields marks a step as intermediate.
            ActivityNodeList = ProcessNode.SelectNodes("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY='False' and ENDACTIVITY='False']");

            foreach (XmlNode tempchild in ActivityNodeList)
            {
                childnode = tempchild.SelectSingleNode("ACTIVITY_PERFORMERTYPE/PERFORMERTYPE/PERFORMERTYPE_RESREQUEST/RESOURCEREQUEST");
                if (childnode != null)
                {
                    if (tempchild.SelectSingleNode("ACTIVITY_RESOURCEREQUEST") == null)
                    {
                        // Setting InnerXml re-parses all of the step's children and replaces them
                        // with new nodes. The request ID is read while the new string is built,
                        // before the assignment, and the resource request must contain
                        // RESOURCEREQUESTID.
                        tempchild.InnerXml = tempchild.InnerXml + "<ACTIVITY_RESOURCEREQUEST TYPE='RELATION'>" + childnode.SelectSingleNode("RESOURCEREQUESTID").InnerText + "</ACTIVITY_RESOURCEREQUEST>";
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the activity XML in InputXML in two passes. The first pass sets a STATUS on
        /// each associated resource request by comparing the allocations already stored for it with
        /// the allocation the activity requests. The second pass appends XML that disassociates the
        /// existing allocations of each request marked for disassociation. Returns the error XML of
        /// the last search that ran, or null when none ran.
        /// </summary>
        private string UpdateProcessXMLForResourceRequest(ref string InputXML)
        {
            String strSearchXml = null;
            String strOutputXml = null;
            String strErrorXml = null;

            String AndArgument = null;
            String AllocationID = null;
            String DefAllocationXML = null;

            XmlDocument xdocInputXML = null;
            XmlDocument xdocOutput = null;
            XmlNodeList xNodeListAR = null;
            XmlNodeList xNodeListAlloc = null;
            XmlNodeList xNodeListChild = null;
            XmlNode xNodeActivityAlloc = null;
            Welbeza.Framework.OMInterface objOMInterface = null;
            double dblAllocation = 0;
            Hashtable htTable = null;
            bool blnModified = false;
            string strStatus = null;
            bool blnAlloc = false;
            bool blnAllocCleared = false;

            xdocInputXML = new XmlDocument();
            xdocInputXML.LoadXml(InputXML);

            // Requests whose DISASSOCIATE attribute is TRUE in any letter case are excluded by
            // translating the value to upper case; a missing attribute counts as not
            // disassociated.
            xNodeListAR = xdocInputXML.DocumentElement.SelectNodes("ACTIVITY_RESOURCEREQUEST [not((translate(@DISASSOCIATE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE'))]");

            foreach (XmlNode tempchild in xNodeListAR)
            {
                XmlNode xNode = tempchild.SelectSingleNode("RESOURCEREQUEST");

                // Only entries with a nested RESOURCEREQUEST holding both an ID and an ALLOCATION
                // take part. The IDs are joined with commas for the search, and htTable maps each
                // ID to its requested allocation. Hashtable.Add throws if the same ID appears
                // twice, and Double.Parse throws on text that is not a number in the current
                // culture.
                if (xNode != null && xNode.SelectSingleNode("RESOURCEREQUESTID") != null && xNode.SelectSingleNode("ALLOCATION") != null)
                {
                    if (AndArgument == null)
                    {

                        AndArgument = xNode.SelectSingleNode("RESOURCEREQUESTID").InnerText;
                        htTable = new Hashtable();
                        htTable.Add(xNode.SelectSingleNode("RESOURCEREQUESTID").InnerText, Double.Parse(xNode.SelectSingleNode("ALLOCATION").InnerText));
                    }
                    else
                    {
                        AndArgument = AndArgument + "," + xNode.SelectSingleNode("RESOURCEREQUESTID").InnerText;
                        htTable.Add(xNode.SelectSingleNode("RESOURCEREQUESTID").InnerText, Double.Parse(xNode.SelectSingleNode("ALLOCATION").InnerText));
                    }
                }
            }

            if (!string.IsNullOrEmpty(AndArgument))
            {
                // GetSearchXMLForResourceRequests builds the query from the comma-separated IDs;
                // this pass passes false, and the disassociation pass passes true.
                strSearchXml = GetSearchXMLForResourceRequests(AndArgument, false);
                objOMInterface = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);
                strErrorXml = objOMInterface.GetHierarchialData(strSearchXml, ref strOutputXml);

                if (string.IsNullOrEmpty(strErrorXml))
                {
                    xdocOutput = new XmlDocument();
                    xdocOutput.LoadXml(strOutputXml);

                    xNodeListAR = xdocOutput.SelectNodes("RESOURCEREQUESTCOLLECTION/RESOURCEREQUEST");

                    foreach (XmlNode xNode in xNodeListAR)
                    {
                        // Draft requests and requests returned without STATUS keep the status they
                        // already have in the input; the DRAFT comparison ignores case.
                        if (xNode.SelectSingleNode("STATUS") != null && xNode.SelectSingleNode("STATUS").InnerText.ToUpper() != "DRAFT")
                        {
                            dblAllocation = 0;
                            blnAlloc = false;
                            xNodeListChild = xNode.SelectNodes("RESREQUEST_ALLOCATION/ALLOCATION");

                            foreach (XmlNode tempchild in xNodeListChild)
                            {
                                // The allocated amounts from all allocation rows are summed.
                                // blnAlloc records whether any row existed, so a request with no
                                // rows is left unchanged rather than marked REQUESTED.
                                dblAllocation = dblAllocation + Double.Parse(tempchild.SelectSingleNode("ALLOCATION").InnerText);
                                blnAlloc = true;
                            }

                            if (blnAlloc)
                            {
                                // Example with a requested allocation of 10: rows summing to 0
                                // give REQUESTED; rows of 4 and 3 sum to 7 and give PARTIALLY
                                // ALLOCATED; rows of 4 and 6 sum to 10 and give ALLOCATED, as does
                                // any sum above 10.
                                if (dblAllocation == (double)0)
                                {
                                    strStatus = "REQUESTED";
                                }
                                else if (dblAllocation < (double)htTable[xNode.SelectSingleNode("RESOURCEREQUESTID").InnerText])
                                {
                                    strStatus = "PARTIALLY ALLOCATED";
                                }
                                else if (dblAllocation >= (double)htTable[xNode.SelectSingleNode("RESOURCEREQUESTID").InnerText])
                                {
                                    strStatus = "ALLOCATED";
                                }

                                // The first input request with this ID gets the status. STATUS is
                                // overwritten if present; otherwise it is appended, which
                                // re-parses that request's children.
                                xNodeActivityAlloc = xdocInputXML.DocumentElement.SelectSingleNode("ACTIVITY_RESOURCEREQUEST/RESOURCEREQUEST[RESOURCEREQUESTID/text() = '" + xNode.SelectSingleNode("RESOURCEREQUESTID").InnerText + "']");

                                if (xNodeActivityAlloc != null)
                                {
                                    if (xNodeActivityAlloc.SelectSingleNode("STATUS") != null)
                                    {
                                        xNodeActivityAlloc.SelectSingleNode("STATUS").InnerText = strStatus;
                                    }
                                    else
                                    {
                                        xNodeActivityAlloc.InnerXml = xNodeActivityAlloc.InnerXml + "<STATUS>" + strStatus + "</STATUS>";
                                    }
                                }
                            }
                        }
                    }

                    // InputXML is replaced only when the search succeeded; on a search error it
                    // stays as it was.
                    InputXML = xdocInputXML.OuterXml;
                }
            }

            // The second pass reloads InputXML so it works on the statuses written by the first
            // pass.
            AndArgument = null;
            xdocInputXML = new XmlDocument();
            xdocInputXML.LoadXml(InputXML);

            // Only entries marked DISASSOCIATE in any case are collected here. The whole inner
            // text of each entry is taken as the request ID, so these entries are expected to hold
            // just the ID.
            xNodeListAR = xdocInputXML.DocumentElement.SelectNodes("ACTIVITY_RESOURCEREQUEST [(translate(@DISASSOCIATE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE')]");

            foreach (XmlNode tempchild in xNodeListAR)
            {
                if (AndArgument == null)
                {
                    AndArgument = tempchild.InnerText;
                }
                else
                {
                    AndArgument = AndArgument + "," + tempchild.InnerText;
                }
            }

            if (!string.IsNullOrEmpty(AndArgument))
            {
                strSearchXml = GetSearchXMLForResourceRequests(AndArgument, true);
                objOMInterface = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);
                strErrorXml = objOMInterface.GetHierarchialData(strSearchXml, ref strOutputXml);

                if (string.IsNullOrEmpty(strErrorXml))
                {
                    xdocOutput = new XmlDocument();
                    xdocOutput.LoadXml(strOutputXml);

                    xNodeListAR = xdocOutput.SelectNodes("RESOURCEREQUESTCOLLECTION/RESOURCEREQUEST");

                    foreach (XmlNode xNode in xNodeListAR)
                    {
                        blnModified = false;
                        AllocationID = null;
                        DefAllocationXML = null;
                        // For each returned request, two pieces of XML are built from its
                        // allocations. One is a single ACTIVITY_ALLOCATION wrapper whose
                        // ALLOCATION entries are marked MODIFIED and disassociate their resource
                        // definition. The other is one disassociating ACTIVITY_ALLOCATION per
                        // allocation ID. Example: allocations A1 and A2 give a wrapper with two
                        // ALLOCATION entries, followed by two disassociating elements.
                        xNodeListAlloc = xNode.SelectNodes("RESREQUEST_ALLOCATION/ALLOCATION");

                        DefAllocationXML = @"<ACTIVITY_ALLOCATION TYPE='RELATION'>";

                        foreach (XmlNode tempchild in xNodeListAlloc)
                        {
                            // AllocationID starts null, and in C# concatenating null with a string
                            // yields the string, so the first append needs no special case. Each
                            // allocation must carry ALLOCATIONID and
                            // RESOURCEDEFALLOCATION/RESOURCEDEF/RESOURCEDEFID.
                            AllocationID = AllocationID + @"<ACTIVITY_ALLOCATION TYPE='RELATION' DISASSOCIATE='True'>" + tempchild.SelectSingleNode("ALLOCATIONID").InnerText + @"</ACTIVITY_ALLOCATION>";

                            DefAllocationXML = DefAllocationXML + @"<ALLOCATION MODIFIED='True'><ALLOCATIONID>" + tempchild.SelectSingleNode("ALLOCATIONID").InnerText + @"</ALLOCATIONID><RESOURCEDEFALLOCATION TYPE='RELATION' DISASSOCIATE='True' PARENTID='True'>" + tempchild.SelectSingleNode("RESOURCEDEFALLOCATION/RESOURCEDEF/RESOURCEDEFID").InnerText + "</RESOURCEDEFALLOCATION></ALLOCATION>";

                            blnModified = true;
                        }

                        DefAllocationXML = DefAllocationXML + @"</ACTIVITY_ALLOCATION>";

                        // A request with no allocations adds nothing: its wrapper would be empty,
                        // and AllocationID stays null.
                        if (!blnModified)
                        {
                            DefAllocationXML = null;
                        }

                        xNodeListChild = null;
                        // The ACTIVITY_ALLOCATION children present before this loop are removed
                        // once, on the first request iteration.
                        xNodeListChild = xdocInputXML.DocumentElement.SelectNodes("ACTIVITY_ALLOCATION");

                        foreach (XmlNode tempchild in xNodeListChild)
                        {
                            if (!blnAllocCleared)
                            {
                                xdocInputXML.DocumentElement.RemoveChild(tempchild);
                            }
                        }
                        // If the search returns no requests, this outer loop never runs, so the
                        // existing ACTIVITY_ALLOCATION children stay in place.
                        blnAllocCleared = true;

                        if (!string.IsNullOrEmpty(DefAllocationXML))
                        {
                            // The new elements go after all existing children by re-parsing the
                            // root's inner XML. For each request, the wrapper is added before its
                            // per-allocation disassociate entries.
                            xdocInputXML.DocumentElement.InnerXml = xdocInputXML.DocumentElement.InnerXml + DefAllocationXML;
                        }

                        if (!string.IsNullOrEmpty(AllocationID))
                        {
                            xdocInputXML.DocumentElement.InnerXml = xdocInputXML.DocumentElement.InnerXml + AllocationID;
                        }
                    }

                    // InputXML receives the second pass's result only if this search succeeded.
                    InputXML = xdocInputXML.OuterXml;
                }
            }

            // When both passes run a search, the second search's error result replaces the
            // first's.
            return strErrorXml;
        }
        

        #endregion Private Methods
    }
}
