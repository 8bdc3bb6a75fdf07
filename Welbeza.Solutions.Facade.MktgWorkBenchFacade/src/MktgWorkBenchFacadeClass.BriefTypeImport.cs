/*
 * Imports brief types from an XML collection, checking each one against the tenant's project
 * package, the brief facet schema and the user and group directory. ValidateAndImportBriefTypes
 * loads that reference data once and then calls ValidateBriefType for each imported BRIEFTYPE.
 * Validation returns pass or fail along with the reader users and groups that resolved. A brief
 * type that passes is rewritten and handed to UpdateBriefType when its BRIEFTYPEID already appears
 * in the existing collection, and to CreateBriefType otherwise. Both methods share
 * BriefImportStatus.xml in the session temp folder: validation replaces each type's entries there,
 * and the import afterwards appends one overall IMPORTSTATUS derived from those entries.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq;
using System.Collections.Specialized;
using System.Web;

using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.PMFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.InfrastructureFacade;

namespace  Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        #region Import Brief Types from an XML
        /// <summary>
        /// Returns at once with the first non-empty string from the package or facet-schema lookup,
        /// treating it as an error message. Otherwise it returns the first non-empty result from
        /// UpdateBriefType or CreateBriefType, or an empty or null string when every call returns
        /// nothing. ImportBriefTypesXML holds the types to import; BriefTypesXML holds the types
        /// already defined and drives the choice between update and create.
        /// </summary>
        private String ValidateAndImportBriefTypes(String ImportBriefTypesXML, string BriefTypesXML)
        {            
            XPathDocument xpDoc_ImportBriefTypes = null, xpDoc_BriefTypes = null, xpDoc_BriefFacets = null;
            XPathNodeIterator xpIter_ImportBriefType = null;
            XPathNodeIterator xpIter_BriefTypeGroup = null;
            XPathNavigator xpNav_BriefTypes = null, xpNav_ProjTypes = null, xpNav_BriefFacets = null, xpNav_BriefTypeGroup = null;
            XPathDocument xpDocGroups = null;
            String strTypeID = null;
            String BriefCompRuleIDs = null;
            String BriefFacetTypeIDs = null;
            String strReaders = null;
            String strReaderGroups = null;
            string strErrMessage = null;
            PMFacadeClass objProjMgmtFacade = null;
            string strProjTypesDet = null;
            TMFacade objToolMgmtFacade = null;            
            bool bBriefValidate = false;
            XElement Xele_ImportBriefType = null;
            XElement Xele_Modify = null;
            String modifiedXml;
            string stsFilePath;

            // Both facades are built with this instance's session, user, tenant and language, so
            // every lookup runs for the same tenant and user.
            objProjMgmtFacade = new PMFacadeClass(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
            objToolMgmtFacade = new TMFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

            StringBuilder sb_BriefImportLog = new StringBuilder(100);
            // The return value is treated as an error text, and the package XML arrives through
            // the out parameter. The package is parsed only when the return is empty, and its
            // PACKAGEDEFINITION node is later searched for default project types.
            strProjTypesDet = objProjMgmtFacade.GetPackageDefinitionByName("Project Package", out BriefCompRuleIDs);
            if (!String.IsNullOrEmpty(BriefCompRuleIDs) && String.IsNullOrEmpty(strProjTypesDet))
            {
                XPathDocument xpBriefCompRule = new XPathDocument(new StringReader(BriefCompRuleIDs));
                xpNav_ProjTypes = xpBriefCompRule.CreateNavigator().SelectSingleNode("PACKAGEDEFINITION");
            }
            if (!String.IsNullOrEmpty(strProjTypesDet)) return strProjTypesDet;
            // Same pattern for the brief facet schema: a non-empty return aborts the import. The
            // TYPEINFOCOLLECTION node is kept for facet checks, and when it is absent
            // ValidateBriefType reports every related facet as not found.
            strProjTypesDet = objToolMgmtFacade.GetAssociatedSchemaByName("ENTITY", "BRIEF", "FACET", "DESCENDENT", out BriefFacetTypeIDs);
            if (!String.IsNullOrEmpty(strProjTypesDet)) return strProjTypesDet;
            if (String.IsNullOrEmpty(strProjTypesDet) && !String.IsNullOrEmpty(BriefFacetTypeIDs))
            {
                XPathDocument xpBriefFacetTypeIDs = new XPathDocument(new StringReader(BriefFacetTypeIDs));
                xpNav_BriefFacets = xpBriefFacetTypeIDs.CreateNavigator().SelectSingleNode("TYPEINFOCOLLECTION");
            }
            // Without existing brief types xpNav_BriefTypes stays null, xpNav_BriefTypeGroup is
            // never set, and every imported type takes the create branch.
            if (!String.IsNullOrEmpty(BriefTypesXML))
            {
                XPathDocument xpBriefTypes = new XPathDocument(new StringReader(BriefTypesXML));
                xpNav_BriefTypes = xpBriefTypes.CreateNavigator().SelectSingleNode("BRIEFTYPECOLLECTION");
            }
            xpDoc_ImportBriefTypes = new XPathDocument(new StringReader(ImportBriefTypesXML));
            // Only BRIEFTYPE elements directly under a root BRIEFTYPECOLLECTION are imported;
            // other elements are ignored.
            xpIter_ImportBriefType = xpDoc_ImportBriefTypes.CreateNavigator().Select("BRIEFTYPECOLLECTION/BRIEFTYPE");

            sb_BriefImportLog.Append("<BRIEFTYPECOLLECTION>");
            while (xpIter_ImportBriefType.MoveNext())
            {
                // BRIEFTYPEID must be present on each imported type, because its value is read
                // without a null check and used to find the existing type.
                strTypeID = xpIter_ImportBriefType.Current.SelectSingleNode("BRIEFTYPEID").Value;
                // Validation also rewrites this type's entries in the status file. strReaders and
                // strReaderGroups come back as comma-joined lists holding only the IDs that
                // resolved.
                bBriefValidate = ValidateBriefType(xpIter_ImportBriefType.Current, xpNav_ProjTypes, xpNav_BriefFacets, out strErrMessage, out strReaders, out strReaderGroups);                 
                sb_BriefImportLog.Append(strErrMessage);                
                if (xpNav_BriefTypes != null)
                    xpNav_BriefTypeGroup = xpNav_BriefTypes.SelectSingleNode("BRIEFTYPE[BRIEFTYPEID/text() = '" + strTypeID + "']");
                if (xpNav_BriefTypeGroup != null)
                {  
                    // A type that fails validation is neither updated nor created; its status
                    // entries are the only record of why.
                    if (bBriefValidate)
                    {
                        Xele_ImportBriefType = XElement.Parse(xpIter_ImportBriefType.Current.OuterXml);
                        // MODIFIED="TRUE" on the root element marks the payload sent to
                        // UpdateBriefType as a change to an existing type.
                        Xele_ImportBriefType.SetAttributeValue("MODIFIED", "TRUE");
                        Xele_Modify = Xele_ImportBriefType.XPathSelectElement("BRIEFTYPEXML/BRIEFCONFIGURATION/BRIEFTYPE");
                        // USERSGROUPS and READERSFORPROCESS are created if absent, so the resolved
                        // reader lists can always be written below.
                        if (Xele_Modify.Element("USERSGROUPS") == null)
                        {
                            Xele_Modify.Add(new XElement("USERSGROUPS"));
                        }

                        if (Xele_Modify.XPathSelectElement("USERSGROUPS/READERSFORPROCESS") == null)
                        {
                            Xele_Modify.Element("USERSGROUPS").Add(new XElement("READERSFORPROCESS"));
                        }

                        // The imported reader lists are overwritten with only the resolved IDs, so
                        // readers reported as warnings are dropped. For example, USERS "5,7,9"
                        // with 7 unknown becomes "5,9"; an empty list becomes an empty element.
                        if (Xele_Modify.XPathSelectElement("USERSGROUPS/READERSFORPROCESS/USERS") != null)
                            Xele_Modify.XPathSelectElement("USERSGROUPS/READERSFORPROCESS/USERS").SetValue(strReaders);
                        else
                        {
                            Xele_Modify.XPathSelectElement("USERSGROUPS/READERSFORPROCESS").Add(new XElement("USERS"));
                            Xele_Modify.XPathSelectElement("USERSGROUPS/READERSFORPROCESS/USERS").SetValue(strReaders);
                        }
                        if (Xele_Modify.XPathSelectElement("USERSGROUPS/READERSFORPROCESS/GROUPS") != null)
                            Xele_Modify.XPathSelectElement("USERSGROUPS/READERSFORPROCESS/GROUPS").SetValue(strReaderGroups);
                        else
                        {
                            Xele_Modify.XPathSelectElement("USERSGROUPS/READERSFORPROCESS").Add(new XElement("GROUPS"));
                            Xele_Modify.XPathSelectElement("USERSGROUPS/READERSFORPROCESS/GROUPS").SetValue(strReaderGroups);
                        }
                        // When the import carries BRIEFTYPE_GROUP, every group now linked to the
                        // existing type is emitted first with TYPE=RELATION and DISASSOCIATE=TRUE.
                        // The imported groups are then added as plain relations, so the import's
                        // group set replaces the stored one.
                        if (Xele_ImportBriefType.XPathSelectElement("BRIEFTYPE_GROUP") != null)
                        {
                            xpIter_BriefTypeGroup = xpNav_BriefTypeGroup.Select("BRIEFTYPE_GROUP/GROUP/GROUPID");
                            while (xpIter_BriefTypeGroup.MoveNext())
                            {
                                XElement xe_TodisAssociateBriefType = new XElement("BRIEFTYPE_GROUP", xpIter_BriefTypeGroup.Current.Value);
                                xe_TodisAssociateBriefType.SetAttributeValue("TYPE", "RELATION");
                                xe_TodisAssociateBriefType.SetAttributeValue("DISASSOCIATE", "TRUE");
                                Xele_ImportBriefType.Add(xe_TodisAssociateBriefType);
                            }
                            // The disassociation elements share the name BRIEFTYPE_GROUP but were
                            // appended after the original, so Element returns the imported one,
                            // which comes first in document order. Moving this step before the
                            // loop above would change which element is removed.
                            XElement xeBriefTypeGrp = Xele_ImportBriefType.Element("BRIEFTYPE_GROUP");
                            Xele_ImportBriefType.Element("BRIEFTYPE_GROUP").Remove();

                            // Each GROUP contributes its GROUPID as one flat BRIEFTYPE_GROUP
                            // relation. For example, stored groups 3 and 4 with imported groups 4
                            // and 8 produce 3 and 4 disassociated, then 4 and 8 associated.
                            foreach (XElement xelement in xeBriefTypeGrp.Elements("GROUP"))
                            {
                                XElement xe_node = xelement;
                                XElement xe_TodisAssociateBriefType = new XElement("BRIEFTYPE_GROUP", xe_node.Element("GROUPID").Value);
                                xe_TodisAssociateBriefType.SetAttributeValue("TYPE", "RELATION");
                                Xele_ImportBriefType.Add(xe_TodisAssociateBriefType);
                            }
                        }
                        else if (xpIter_ImportBriefType.Current.SelectSingleNode("BRIEFTYPEXML/BRIEFCONFIGURATION/BRIEFTYPE/BRIEFASSIGNEDTO") != null)
                        {
                            String sBriefAssignedTo = xpIter_ImportBriefType.Current.SelectSingleNode("BRIEFTYPEXML/BRIEFCONFIGURATION/BRIEFTYPE/BRIEFASSIGNEDTO").Value;
                            if (sBriefAssignedTo.ToUpper() == "INDIVIDUAL")
                            {
                                xpIter_BriefTypeGroup = xpNav_BriefTypeGroup.Select("BRIEFTYPE_GROUP/GROUP/GROUPID");
                                while (xpIter_BriefTypeGroup.MoveNext())
                                {
                                    XElement xe_TodisAssociateBriefType = new XElement("BRIEFTYPE_GROUP", xpIter_BriefTypeGroup.Current.Value);
                                    xe_TodisAssociateBriefType.SetAttributeValue("TYPE", "RELATION");
                                    xe_TodisAssociateBriefType.SetAttributeValue("DISASSOCIATE", "TRUE");
                                    Xele_ImportBriefType.Add(xe_TodisAssociateBriefType);
                                }
                            }
                        }
                        // The rebuilt element is serialised and passed by reference, as
                        // UpdateBriefType's signature requires.
                        modifiedXml = Xele_ImportBriefType.ToString();
                        string strResult = UpdateBriefType(ref modifiedXml);
                        // strProjTypesDet is still empty here, so it keeps the first non-empty
                        // result across all types; later results are not returned.
                        if (String.IsNullOrEmpty(strProjTypesDet)) strProjTypesDet = strResult;
                    }
                }
                else
                {
                    if (bBriefValidate)
                    {
                        // New types get no MODIFIED flag and no reader rewrite, so their reader
                        // lists stay as imported. Only the group flattening is applied, with
                        // nothing to disassociate.
                        Xele_ImportBriefType = XElement.Parse(xpIter_ImportBriefType.Current.OuterXml);
                        if (Xele_ImportBriefType.XPathSelectElement("BRIEFTYPE_GROUP") != null)
                        {
                            XElement xeBriefTypeGrp = Xele_ImportBriefType.Element("BRIEFTYPE_GROUP");
                            Xele_ImportBriefType.Element("BRIEFTYPE_GROUP").Remove();
                            foreach (XElement xelement in xeBriefTypeGrp.Elements("GROUP"))
                            {
                                XElement xe_node = xelement;
                                XElement xe_TodisAssociateBriefType = new XElement("BRIEFTYPE_GROUP", xe_node.Element("GROUPID").Value);
                                xe_TodisAssociateBriefType.SetAttributeValue("TYPE", "RELATION");
                                Xele_ImportBriefType.Add(xe_TodisAssociateBriefType);
                            }
                        }
                        modifiedXml = Xele_ImportBriefType.ToString();
                        // The result is handled like the update result: only the first non-empty
                        // value across the loop is kept.
                        string strResult = CreateBriefType(ref modifiedXml);
                        if (String.IsNullOrEmpty(strProjTypesDet)) strProjTypesDet = strResult;
                    }
                }
            }
            // Same path ValidateBriefType writes to. The overall status is added only when the
            // file already exists; this method never creates it.
            stsFilePath = Path.Combine(ALSolutionCommon.GetTempPath(this.SessionID), "ExportBriefTypes_Temp", "BriefImportStatus.xml");
            if (File.Exists(stsFilePath))
            {
                XElement xeBriefStatus = XElement.Parse(File.ReadAllText(stsFilePath));

                XElement objBriefStatus;
                // Error takes precedence over Warning, which takes precedence over Success, so a
                // single Error entry for any type marks the whole import ERROR. The test reads the
                // fixed St attribute, not the localised STATUS text.
                if (xeBriefStatus.XPathSelectElement("BRIEFTYPE[@St='Error']") != null)
                    objBriefStatus = XElement.Parse("<IMPORTSTATUS>ERROR</IMPORTSTATUS>");
                else if (xeBriefStatus.XPathSelectElement("BRIEFTYPE[@St='Warning']") != null)
                    objBriefStatus = XElement.Parse("<IMPORTSTATUS>WARNING</IMPORTSTATUS>");
                else
                    objBriefStatus = XElement.Parse("<IMPORTSTATUS>SUCCESS</IMPORTSTATUS>");

                // The IMPORTSTATUS element is appended to the root and the file is saved back in
                // place.
                xeBriefStatus.Add(objBriefStatus);
                xeBriefStatus.Save(stsFilePath);
            }
            sb_BriefImportLog.Append("</BRIEFTYPECOLLECTION>");
            return strProjTypesDet;
        }

        /// <summary>
        /// Runs each check and records every failure rather than stopping at the first. It returns
        /// false when the default project type, a related facet, a facet relationship name or an
        /// associated group does not match, or when BRIEFTYPE_GROUP is present but empty. Unknown
        /// reader users or groups produce Warning entries and do not change the result.
        /// BriefErrorLog receives this type's entry strings; Readers and ReaderGroups receive the
        /// resolved reader IDs.
        /// </summary>
        private bool ValidateBriefType(XPathNavigator xpNav_ImportBriefType, XPathNavigator xpNav_ProjTypes, XPathNavigator xpNav_BriefFacets, out string BriefErrorLog, out string Readers, out string ReaderGroups)
        {
            XPathNavigator xpNav_Configuration = null, xpNav_DefaultProjectType = null, xpNav_Facet = null;
            XPathNavigator xpNav_User = null, xpNav_Group = null;
            XElement xeGroups = null, xeUserGroup = null;
            string sBriefTypeID = null;
            String strDefaultProjectType = null;
            String strCurrUserID = null;
            string[] str_Users = null;
            String strErrorMessage = null;
            string strGroupXML = null;
            string strUserXML = null;
            PMFacadeClass objProjMgmtFacade = null;
            UserFacade objUGMFacade = null;
            GroupFacade objGroupFacg = null;            
            XPathNodeIterator xpIter_Facet = null;
            bool bValidBrief = true;
            XPathNodeIterator xpIter_BriefTypeGroup = null;
            StringBuilder sb_BriefImportLog = new StringBuilder(100);            
            List<XElement> lstNewBrief = new List<XElement>();
            StringDictionary stParams = new StringDictionary();
            StringBuilder strGroupId = new StringBuilder(50);
            // These localised labels fill the visible STATUS element only; the caller relies on
            // the literal St attribute values instead.
            string Success = Welbeza.Localization.GetString("ALResource", this.TenantName, "BestPractice_Status_Success");
            string ErrorStatus = Welbeza.Localization.GetString("ALResource", this.TenantName, "Error_small_Shared");
            string WarningStatus = Welbeza.Localization.GetString("ALResource", this.TenantName, "Warning_Shared");
            XElement xe_StsFile = null;
            // The out values start empty, so the caller gets empty strings rather than null when
            // no readers are configured or a lookup fails.
            BriefErrorLog = string.Empty;
            ReaderGroups = string.Empty;
            Readers = string.Empty;
            objProjMgmtFacade = new PMFacadeClass(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
            objUGMFacade = new UserFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
            objGroupFacg = new GroupFacade(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
            // The status file is read once, edited in memory and saved at the end, so entries for
            // other types already in it are preserved.
            string stsFilePath = Path.Combine(ALSolutionCommon.GetTempPath(this.SessionID), "ExportBriefTypes_Temp", "BriefImportStatus.xml");
            if (File.Exists(stsFilePath))
            {
                xe_StsFile = XElement.Parse(File.ReadAllText(stsFilePath));
            }
            xpNav_Configuration = xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPEXML/BRIEFCONFIGURATION");
            strDefaultProjectType = xpNav_Configuration.SelectSingleNode("BRIEFTYPE/DEFAULTPROJECTTYPEID").Value;
            // A default project type of "0" skips both the lookup and the error. Any other value
            // must match a WORKFLOWPROCESSID under PACKAGE/PACKAGE_PROCESS in the project package.
            if(strDefaultProjectType != "0")
                xpNav_DefaultProjectType = xpNav_ProjTypes.SelectSingleNode("PACKAGE/PACKAGE_PROCESS/WORKFLOWPROCESS[WORKFLOWPROCESSID/text()='" + strDefaultProjectType + "']");
            if (xpNav_DefaultProjectType == null && strDefaultProjectType != "0")
            {
                sBriefTypeID = strDefaultProjectType;         
                stParams.Add("PROJECTTYPEID", sBriefTypeID);
                strErrorMessage = Welbeza.Localization.GetString("ALResource", this.TenantName, "MWB_ProjTypeNotFound", stParams);
                // Every status entry has this shape: names and messages pass through
                // TrimAndReplaceSpecialChars before being spliced into the markup, while
                // BRIEFTYPEID is inserted as read.
                string strStatusXml = 
                                          @"<BRIEFTYPE St='Error'>
                                            <BRIEFTYPEID>" + xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPEID").Value + @"</BRIEFTYPEID>
                                            <BRIEFTYPENAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars((xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPENAME").Value)) + @"</BRIEFTYPENAME>
                                            <STATUS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ErrorStatus) + @"</STATUS>
                                            <REASON>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strErrorMessage) + @"</REASON>
                                          </BRIEFTYPE>";
                sb_BriefImportLog.Append(strStatusXml);
                lstNewBrief.Add(XElement.Parse(strStatusXml));
                bValidBrief = false;
                // StringDictionary.Add throws when the key already exists, so the parameters are
                // cleared after each message before the next one adds its own key.
                stParams.Clear();
            }
            // Each related facet is checked separately, so one brief type can collect several
            // facet errors, one entry each.
            xpIter_Facet = xpNav_Configuration.Select("BRIEFTYPE/RELATEDFACETS/FACET");
            while (xpIter_Facet.MoveNext())
            {                
                string strFacetTypeID = xpIter_Facet.Current.SelectSingleNode("FACETTYPEID").Value;
                
                // A facet type must appear as a TYPE with a matching TYPEID in the facet schema;
                // otherwise an error names it by FACETTYPENAME.
                if (xpNav_BriefFacets != null)
                {
                    xpNav_Facet = xpNav_BriefFacets.SelectSingleNode("TYPE[TYPEID/text()='" + strFacetTypeID + "']");
                    if (xpNav_Facet == null)
                    {
                        sBriefTypeID = xpIter_Facet.Current.SelectSingleNode("FACETTYPENAME").Value;
                        stParams.Add("FACETTYPE", sBriefTypeID);
                        strErrorMessage = Welbeza.Localization.GetString("ALResource", this.TenantName, "MWB_FacetTypeNotFound", stParams);
                        string strStatusXml = 
                                          @"<BRIEFTYPE St='Error'>
                                                <BRIEFTYPEID>" + xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPEID").Value + @"</BRIEFTYPEID>
                                                <BRIEFTYPENAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars((xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPENAME").Value)) + @"</BRIEFTYPENAME>
                                                <STATUS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ErrorStatus) + @"</STATUS>
                                                <REASON>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strErrorMessage) + @"</REASON>
                                            </BRIEFTYPE>";
                        sb_BriefImportLog.Append(strStatusXml);
                        lstNewBrief.Add(XElement.Parse(strStatusXml));
                        bValidBrief = false; 
                        stParams.Clear();
                    }
                }
                else
                {
                    sBriefTypeID = xpIter_Facet.Current.SelectSingleNode("FACETTYPENAME").Value;
                    stParams.Add("FACETTYPE", sBriefTypeID);
                    strErrorMessage = Welbeza.Localization.GetString("ALResource", this.TenantName, "MWB_FacetTypeNotFound", stParams);
                    string strStatusXml = 
                                          @"<BRIEFTYPE St='Error'>
                                                <BRIEFTYPEID>" + xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPEID").Value + @"</BRIEFTYPEID>
                                                <BRIEFTYPENAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars((xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPENAME").Value)) + @"</BRIEFTYPENAME>
                                                <STATUS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ErrorStatus) + @"</STATUS>
                                                <REASON>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strErrorMessage) + @"</REASON>
                                            </BRIEFTYPE>";
                    sb_BriefImportLog.Append(strStatusXml);
                    lstNewBrief.Add(XElement.Parse(strStatusXml));
                    bValidBrief = false;                    
                    stParams.Clear();
                }

                // This runs only when the facet was found. The imported RELATIONSHIPNAME must
                // equal the schema's RelationshipName attribute exactly, case included.
                if (xpNav_Facet != null)
                {
                    string strFacetTypeName = xpIter_Facet.Current.SelectSingleNode("RELATIONSHIPNAME").Value;
                    if (strFacetTypeName != xpNav_Facet.GetAttribute("RelationshipName", ""))
                    {
                        stParams.Add("RELATIONNAME", strFacetTypeName);
                        strErrorMessage = Welbeza.Localization.GetString("ALResource", this.TenantName, "MWB_RelnNotFound", stParams);
                        string strStatusXml = 
                                          @"<BRIEFTYPE St='Error'>
                                                    <BRIEFTYPEID>" + xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPEID").Value + @"</BRIEFTYPEID>
                                                    <BRIEFTYPENAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars((xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPENAME").Value)) + @"</BRIEFTYPENAME>
                                                    <STATUS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ErrorStatus) + @"</STATUS>
                                                    <REASON>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strErrorMessage) + @"</REASON>
                                                </BRIEFTYPE>";
                        sb_BriefImportLog.Append(strStatusXml);
                        lstNewBrief.Add(XElement.Parse(strStatusXml));
                        bValidBrief = false; 
                        stParams.Clear();
                    }
                }
            }
            // BRIEFTYPE_GROUP present but with no children is an error. When the element is
            // absent, group associations are not checked at all.
            XPathNavigator BriefTypeXml = xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPE_GROUP");
            if (BriefTypeXml !=null && !BriefTypeXml.HasChildren)
            { 
                
                strErrorMessage = Welbeza.Localization.GetString("ALResource", this.TenantName, "MWB_GroupNotAssociated");
                string strStatusXml = 
                                          @"<BRIEFTYPE St='Error'>
                                            <BRIEFTYPEID>" + xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPEID").Value + @"</BRIEFTYPEID>
                                            <BRIEFTYPENAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars((xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPENAME").Value)) + @"</BRIEFTYPENAME>
                                            <STATUS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ErrorStatus) + @"</STATUS>
                                            <REASON>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strErrorMessage) + @"</REASON>
                                         </BRIEFTYPE>";
                sb_BriefImportLog.Append(strStatusXml);
                lstNewBrief.Add(XElement.Parse(strStatusXml));
                bValidBrief = false;                
            }
            else if (BriefTypeXml != null && BriefTypeXml.HasChildren)
            {
                // Builds a parenthesised ID list for GetGroups: groups 3 and 8 give "(3,8,)", and
                // replacing the comma in the last position only gives "(3,8)".
                xpIter_BriefTypeGroup = BriefTypeXml.Select("GROUP/GROUPID");
                strGroupId.Append("(");
                while(xpIter_BriefTypeGroup.MoveNext()){
                    strGroupId.Append(xpIter_BriefTypeGroup.Current.Value + ",");
                }
                strGroupId = strGroupId.Replace(",", ")", strGroupId.Length - 1, 1);
                // A non-empty return from GetGroups is treated as a lookup failure. It skips the
                // per-group check and adds no entry for it.
                strErrorMessage = GetGroups(strGroupId.ToString(), out strGroupXML);  
                if (string.IsNullOrEmpty(strErrorMessage))
                {                    
                    xeGroups = XElement.Parse(strGroupXML);
                    // ToString(1, Length - 2) strips the parentheses, turning "(3,8)" back into
                    // "3,8". Every ID absent from the returned GROUP list is an error.
                    foreach (var strVal in strGroupId.ToString(1, strGroupId.Length - 2).Split(','))
                    {
                        if (xeGroups.XPathSelectElement("GROUP[GROUPID='" + (strVal) + "']") == null)
                        {
                            sBriefTypeID = strVal;                            
                            stParams.Add("GROUPID", strVal);
                            strErrorMessage = Welbeza.Localization.GetString("ALResource", this.TenantName, "MWB_AssociatedGroupNotFound", stParams);
                            string strStatusXml = 
                                                      @"<BRIEFTYPE St='Error'>
                                            <BRIEFTYPEID>" + xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPEID").Value + @"</BRIEFTYPEID>
                                            <BRIEFTYPENAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars((xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPENAME").Value)) + @"</BRIEFTYPENAME>
                                            <STATUS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ErrorStatus) + @"</STATUS>
                                            <REASON>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strErrorMessage) + @"</REASON>
                                         </BRIEFTYPE>";
                            sb_BriefImportLog.Append(strStatusXml);
                            lstNewBrief.Add(XElement.Parse(strStatusXml));
                            bValidBrief = false;  
                            stParams.Clear();
                        }
                    }
                }
            }
            // Reader users are looked up in one call. Unknown IDs become Warning entries, while
            // found IDs are appended to Readers with a trailing comma.
            xpNav_User = xpNav_Configuration.SelectSingleNode("BRIEFTYPE/USERSGROUPS/READERSFORPROCESS/USERS");
            if (xpNav_User != null)
            {
                strCurrUserID = xpNav_User.Value;
                str_Users = strCurrUserID.Split(',');
                strErrorMessage = GetUsers("(" + strCurrUserID + ")", out strUserXML); 
                if (string.IsNullOrEmpty(strErrorMessage))
                {
                    xeUserGroup = XElement.Parse(strUserXML);
                    foreach (string strVal in str_Users)
                    {
                        XElement xeUGuser = xeUserGroup.XPathSelectElement("USER[USERID='" + strVal + "']");                        
                        if (xeUGuser == null)
                        {
                            sBriefTypeID = strVal;
                            stParams.Add("USERID", strVal);
                            strErrorMessage = Welbeza.Localization.GetString("ALResource", this.TenantName, "MWB_UserNotFound", stParams);
                            string strStatusXml = 
                                                      @"<BRIEFTYPE St='Warning'>
                                                            <BRIEFTYPEID>" + xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPEID").Value + @"</BRIEFTYPEID>
                                                            <BRIEFTYPENAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars((xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPENAME").Value)) + @"</BRIEFTYPENAME>
                                                            <STATUS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(WarningStatus) + @"</STATUS>
                                                            <REASON>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strErrorMessage) + @"</REASON>
                                                        </BRIEFTYPE>";
                            sb_BriefImportLog.Append(strStatusXml);
                            lstNewBrief.Add(XElement.Parse(strStatusXml));                            
                            stParams.Clear();
                        }
                        else
                        {
                            Readers = Readers + strVal + ",";
                        }
                    }
                    // Drops the final comma, turning "5,9," into "5,9"; an empty string is left
                    // alone.
                    if(Readers.Length > 0)
                        Readers = Readers.Remove(Readers.Length - 1, 1);
                }
            }
            // Reader groups follow the same steps as reader users: unknown IDs give warnings,
            // found IDs are joined into ReaderGroups.
            xpNav_Group = xpNav_Configuration.SelectSingleNode("BRIEFTYPE/USERSGROUPS/READERSFORPROCESS/GROUPS");
            if (xpNav_Group != null)
            {
                strCurrUserID = xpNav_Group.Value;
                str_Users = strCurrUserID.Split(',');
                strErrorMessage = GetGroups("(" + strCurrUserID + ")", out strGroupXML);
                if (string.IsNullOrEmpty(strErrorMessage))
                {
                    xeGroups = XElement.Parse(strGroupXML);
                    foreach (string strVal in str_Users)
                    {
                        XElement xeUGGroup =  xeGroups.XPathSelectElement("GROUP[GROUPID='" + strVal + "']");
                        if (xeUGGroup == null)
                        {
                            sBriefTypeID = strVal;
                            stParams.Add("GROUPID", strVal);
                            strErrorMessage = Welbeza.Localization.GetString("ALResource", this.TenantName, "MWB_GroupNotFound", stParams);
                            string strStatusXml = 
                                                      @"<BRIEFTYPE St='Warning'>
                                                    <BRIEFTYPEID>" + xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPEID").Value + @"</BRIEFTYPEID>
                                                    <BRIEFTYPENAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars((xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPENAME").Value)) + @"</BRIEFTYPENAME>
                                                    <STATUS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(WarningStatus) + @"</STATUS>
                                                    <REASON>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(strErrorMessage) + @"</REASON>
                                                 </BRIEFTYPE>";
                            sb_BriefImportLog.Append(strStatusXml);
                            lstNewBrief.Add(XElement.Parse(strStatusXml));
                            stParams.Clear();
                        }
                        else 
                        {
                            ReaderGroups = ReaderGroups + strVal + ",";
                        }
                    }
                    if(ReaderGroups.Length > 0)
                        ReaderGroups = ReaderGroups.Remove(ReaderGroups.Length - 1, 1);
                }
            }

            // A Success entry is added whenever no error occurred, even alongside warnings. The
            // caller's precedence then reports such an import as WARNING.
            if(bValidBrief)
            {
                string ImportMsg = Welbeza.Localization.GetString("ALResource", this.TenantName, "MWB_BriefTypeImport");
                string strStatusXml = @"<BRIEFTYPE St='Success'>
                                                <BRIEFTYPEID>" + xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPEID").Value + @"</BRIEFTYPEID>
                                                <BRIEFTYPENAME>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars((xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPENAME").Value)) + @"</BRIEFTYPENAME>
                                                <STATUS>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(Success) + @"</STATUS>
                                                <REASON>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ImportMsg) + @"</REASON>
                                            </BRIEFTYPE>";
                sb_BriefImportLog.Append(strStatusXml);
                lstNewBrief.Add(XElement.Parse(strStatusXml));
            }
            // BriefErrorLog is the concatenation of every entry built for this type, in the order
            // the checks ran.
            BriefErrorLog = sb_BriefImportLog.ToString();
            if (xe_StsFile != null)
            {
                // Removes any earlier entries for this BRIEFTYPEID anywhere in the file before
                // adding the new ones, so re-validating a type replaces its entries instead of
                // piling them up. Nothing is written when the file did not exist at the start.
                xe_StsFile.Descendants("BRIEFTYPE").Where(a => (a.Element("BRIEFTYPEID") != null && a.Element("BRIEFTYPEID").Value == xpNav_ImportBriefType.SelectSingleNode("BRIEFTYPEID").Value)).Remove();
                xe_StsFile.Add(lstNewBrief.ToArray());
                xe_StsFile.Save(stsFilePath);
            }        
            return bValidBrief;
        }



        #endregion
    }
}
