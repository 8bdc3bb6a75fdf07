/*
 * Checks the performer assignments of discussion tasks posted from a grid page, looks up localized
 * and display text, exports and imports brief types, and builds the XML that updates deliverables
 * and their predecessor transitions. Most lookups follow one pattern: build a SEARCH request
 * stamped with the inherited SessionID, UserID, TenantName and CurrentLanguage, pass it to
 * SearchConfiguration.GetHierarchialData, and read the result XML from the ref argument only when
 * the returned response string is null or empty. The methods share no state of their own between
 * calls. The only chaining is that getDeliverable takes its association facets from
 * getAssociatedAdditionalFacets.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices.ComTypes;
using System.Resources;
using System.Web.UI;
using System.Web.Services.Protocols;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Web.Security;


using System.Linq;

// Welbeza References
using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;


using System.Data.SqlClient;
using FluorineFx;
using IOProxy = Welbeza.IOProxy;

namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade
{
    public partial class MktgWorkBenchFacadeClass : BaseFacade
    {
        /// <summary>
        /// The ValidateUserRoles function is used for validating the disscsion Assigned with user group or system users if there are multiple disscussions based. 
        /// </summary>
        /// <param name="PageClientID"></param>
        /// <param name="xpDocTaskDef"></param>
        /// <param name="xpDoc_GridDataXml"></param>
        /// <param name="xpDoc_GridStateXml"></param>
        /// <param name="HttpReqObj"></param>

        /// <returns>string [eg: True/False]</returns>

        public bool ValidateUserRoles(XPathDocument xpDocTaskDef, XPathDocument xpDoc_GridDataXml, XPathDocument xpDoc_GridStateXml, string PageClientID, HttpRequest HttpReqObj, Dictionary<string, string> dic_Stepmapping) 
        {
            string xpath = null;//0
            XPathNavigator xPathNavDepLog = null; //1
            System.Xml.XPath.XPathNavigator oXPathNav = null; //6
            System.Xml.XPath.XPathNavigator oXPathNavGridData = null;//7
            System.Xml.XPath.XPathNavigator oXPathNavGridState = null; //8
            System.Xml.XPath.XPathNavigator oXPathNavActivity = null; //9
            System.Xml.XPath.XPathNavigator oXPathNavPredecisor = null; //10
            System.Xml.XPath.XPathNavigator oXPathNavDepLog = null;
            System.Xml.XPath.XPathNodeIterator oXPathNodeEnum = null; //11
            System.Xml.XPath.XPathNodeIterator oXPathNodeEnumGridState = null; //12
            String str_PerformerType = null; //13
            string[] sprSeperator = null; //14
            string[] sprSeperatorActivity = null; //15
            String str_SplitedValue = null; //16
            string str_GrporUserType = null; //17
            string str_GroupName = null; //19
            string str_AutomaticUpdatePredecessor = null; //21
            string str_PreActvityID=null;//22
            string str_ActvitityID=null;//23
            string str_GrpLoginName=null;//24
            
            // Set when a caption and group pair or a system user repeats across discussion tasks.
            // Despite its name, a true value makes the method return false.
            bool b_IsValid = false;
            // Maps a caption to a comma-joined list of the group names seen for it. Both passes
            // use the same table, so names added in the first pass are compared in the second.
            Hashtable hstGrpUserGrp = null;
            string str_Caption= string.Empty;
            string str_UsergroupName = null;
            //retrive activities from process gris defn. 
            oXPathNav = xpDocTaskDef.CreateNavigator();
            oXPathNavGridData = xpDoc_GridDataXml.CreateNavigator();
            oXPathNavGridState = xpDoc_GridStateXml.CreateNavigator();
            hstGrpUserGrp = new Hashtable();

          
            // First pass: walk every grid state row, find its activity in the task definition, and
            // keep only rows whose process type is DISCUSSION.
            oXPathNodeEnumGridState = oXPathNavGridState.Select("ROWCOLLECTION/ROW");
            while (oXPathNodeEnumGridState.MoveNext())
            {
                
                oXPathNavDepLog = oXPathNodeEnumGridState.Current;
                str_ActvitityID = oXPathNodeEnumGridState.Current.GetAttribute("Id", "");
                // When the row id is a key in dic_Stepmapping, the activity is looked up by the
                // mapped id, but the form field below still uses the row's own id. For example,
                // row 12 mapped to 7 looks up ACTIVITYID 7 and reads Value_{PageClientID}_12.
                if (dic_Stepmapping != null)
                {  
                    if (dic_Stepmapping.ContainsKey(str_ActvitityID))
                    {
                        dic_Stepmapping.TryGetValue(str_ActvitityID,out str_PreActvityID);
                        // The id is inserted unquoted, so XPath compares the ACTIVITYID text as a
                        // number. For example, id 42 gives
                        // descendant::ACTIVITY[ACTIVITYID/text()=42].
                        oXPathNavActivity = oXPathNav.SelectSingleNode("descendant::ACTIVITY[ACTIVITYID/text()=" + str_PreActvityID + "]");
                    }
                    else
                        oXPathNavActivity = oXPathNav.SelectSingleNode("descendant::ACTIVITY[ACTIVITYID/text()=" + str_ActvitityID + "]");
                }
                else
                    oXPathNavActivity = oXPathNav.SelectSingleNode("descendant::ACTIVITY[ACTIVITYID/text()=" + str_ActvitityID + "]");
                
                if (oXPathNavActivity != null)
                {

                    // The process type is read from the activity's grandparent. If either step up
                    // fails, the row is skipped without a check.
                    if (oXPathNavActivity.MoveToParent())
                    {
                        if (oXPathNavActivity.MoveToParent())
                        {
                            string str_TaskType = getProcessType(oXPathNavActivity);
                            // The comparison is made in upper case, so any casing of "discussion"
                            // matches.
                            if (str_TaskType.ToUpper() == "DISCUSSION")
                            {
                                oXPathNavPredecisor = oXPathNavDepLog.SelectSingleNode("COLUMN[@Name='PERFORMERTYPE']");
                                if (oXPathNavPredecisor != null)
                                {
                                    str_PerformerType = oXPathNavPredecisor.GetAttribute("Value", "");
                                    // Only the text after the first $DDTREE$ is used, and a value
                                    // without that marker skips the row. That text is then split
                                    // on $AL$, and its first part names the performer kind.
                                    sprSeperator = str_PerformerType.Split(new string[] { "$DDTREE$" }, StringSplitOptions.None);
                                    if (sprSeperator.Length < 2)
                                        continue;
                                    str_SplitedValue = sprSeperator[1];
                                    sprSeperatorActivity = str_SplitedValue.Split(new string[] { "$AL$" }, StringSplitOptions.None);
                                    str_GrporUserType = sprSeperatorActivity[0];
                                    switch (str_GrporUserType.ToUpper())
                                    {
                                        // Expects at least four $AL$ parts. Part 1 is the caption
                                        // used as the table key and part 3 is read as the group
                                        // name; fewer parts throw IndexOutOfRangeException.
                                        case "GROUP":
                                            str_GroupName = sprSeperatorActivity[3];//get group name                           
                                            str_Caption=sprSeperatorActivity[1];//get caption name
                                            // The posted field name joins the page client id and
                                            // the row id. For example, PageClientID "pg1" and row
                                            // "42" read Value_pg1_42, and the group name is the
                                            // text before the first $ALGRP$.
                                            str_GrpLoginName = HttpReqObj.Form["Value_" + PageClientID + "_" + str_ActvitityID];
                                            str_UsergroupName = null;
                                            if (!string.IsNullOrEmpty(str_GrpLoginName))
                                            {
                                                string[] groupTxt = str_GrpLoginName.Split(new string[] { "$ALGRP$" }, StringSplitOptions.None);
                                                // str_UsergroupName is reset per row in this
                                                // pass, so a row with an empty form field adds no
                                                // group name.
                                                str_UsergroupName = groupTxt[0];
                                            }                                           
                                            // A row needs both a caption and a posted group name
                                            // to take part; otherwise it neither adds to nor
                                            // matches the table.
                                            if (!string.IsNullOrEmpty(str_Caption)&&!string.IsNullOrEmpty(str_UsergroupName))
                                            {
                                                if (hstGrpUserGrp.ContainsKey(str_Caption))
                                                {
                                                    // This is a substring test on the comma-joined list.
                                                    // For example, if "Reviewers" holds "Sales", another
                                                    // row with "Sales" sets the flag, while "Legal"
                                                    // turns the entry into "Sales,Legal".
                                                    if (hstGrpUserGrp[str_Caption].ToString().Contains(str_UsergroupName))
                                                    {
                                                        b_IsValid = true;
                                                    }
                                                    else
                                                    {
                                                        str_AutomaticUpdatePredecessor = hstGrpUserGrp[str_Caption] + "," + str_UsergroupName;
                                                        hstGrpUserGrp[str_Caption] = str_AutomaticUpdatePredecessor;
                                                    }
                                                }
                                                else
                                                    hstGrpUserGrp.Add(str_Caption, str_UsergroupName);
                                            }
                                            break;                                        
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A repeat found in the first pass returns false at once, and the second pass does not
            // run.
            if (b_IsValid == true)
                return false;
            else
            {
                //TO validate based on entire deliverable in case of system users
                string str_userTxt = string.Empty;
                // Second pass: walk the DISCUSSION nodes of the grid data itself and pair each one
                // with its grid state row by id.
                xpath = "descendant::gridnode[@TaskType='DISCUSSION']";                
                oXPathNodeEnum = oXPathNavGridData.Select(xpath);
                while (oXPathNodeEnum.MoveNext())
                {                                        
                    str_ActvitityID = oXPathNodeEnum.Current.GetAttribute("id", "");                    
                    // These fields are reset per node so one task's caption or group cannot carry
                    // into the next. str_GrporUserType is also reset, so a value with neither
                    // $DDTREE$ nor "ALL USERS" matches no type and is skipped.
                    str_GrporUserType = string.Empty;
                    str_Caption = string.Empty;
                    str_UsergroupName = string.Empty;
                    str_GroupName = string.Empty;
                    str_GrpLoginName = string.Empty;
                    //retrive performer type from grid data 
                    oXPathNavDepLog = oXPathNavGridState.SelectSingleNode("ROWCOLLECTION/ROW[@Id=" + str_ActvitityID + "]");          
                    if (oXPathNavDepLog != null)
                    {                        
                        oXPathNavPredecisor = oXPathNavDepLog.SelectSingleNode("COLUMN[@Name='PERFORMERTYPE']");
                        if (oXPathNavPredecisor != null)
                        {
                            str_PerformerType = oXPathNavPredecisor.GetAttribute("Value", "");
                            sprSeperator = str_PerformerType.Split(new string[] { "$DDTREE$" }, StringSplitOptions.None);
                            // With $DDTREE$ present, the kind comes from the first $AL$ part as in
                            // the first pass. Otherwise only a whole value of "ALL USERS", in any
                            // case, is treated as system users.
                            if (sprSeperator.Length > 1)
                            {
                               str_SplitedValue = sprSeperator[1];
                               sprSeperatorActivity = str_SplitedValue.Split(new string[] { "$AL$" }, StringSplitOptions.None);
                               str_GrporUserType = sprSeperatorActivity[0];
                            }
                            else if (sprSeperator[0].ToUpper()=="ALL USERS")
                            {
                                str_GrporUserType = "SYSTEMUSERS";
                            }                                                        
                            switch (str_GrporUserType.ToUpper())
                            {
                                // Unlike the first pass, a posted value of "0" counts as no
                                // selection. The caption is not checked for emptiness, so only a
                                // non-empty group name decides whether the table is used.
                                case "GROUP":
                                    str_Caption = sprSeperatorActivity[1];
                                    str_GrpLoginName = HttpReqObj.Form["Value_" + PageClientID + "_" + str_ActvitityID];
                                    if (!string.IsNullOrEmpty(str_GrpLoginName)&&(str_GrpLoginName!="0"))
                                    {                                        
                                        string[] groupTxt = str_GrpLoginName.Split(new string[] { "$ALGRP$" }, StringSplitOptions.None);
                                        str_UsergroupName = groupTxt[0];
                                    }
                                    //Validate Based on Group names
                                    if (!string.IsNullOrEmpty(str_UsergroupName))
                                    {
                                        if (hstGrpUserGrp.ContainsKey(str_Caption))
                                        {
                                            if (hstGrpUserGrp[str_Caption].ToString().Contains(str_UsergroupName))
                                            {
                                                b_IsValid = true;
                                                // This break leaves only the switch, not the while
                                                // loop. Later nodes are still processed, but the
                                                // flag stays true.
                                                break;
                                            }
                                            else
                                            {
                                                str_AutomaticUpdatePredecessor = hstGrpUserGrp[str_Caption] + "," + str_UsergroupName;
                                                hstGrpUserGrp[str_Caption] = str_AutomaticUpdatePredecessor;
                                            }
                                        }
                                        else
                                            hstGrpUserGrp.Add(str_Caption, str_UsergroupName);
                                    }
                                    break;
                                // System users are compared across the whole deliverable instead
                                // of per caption. Each posted name is added to one running text
                                // for this pass.
                                case "SYSTEMUSERS":                                    
                                    str_GrpLoginName = HttpReqObj.Form["Value_" + PageClientID + "_" + str_ActvitityID];
                                    if (!string.IsNullOrEmpty(str_GrpLoginName)&&(str_GrpLoginName!="0"))
                                    {
                                        string[] groupTxt = str_GrpLoginName.Split(new string[] { "$ALGRP$" }, StringSplitOptions.None);
                                        str_UsergroupName = groupTxt[0];
                                    }
                                    if (!string.IsNullOrEmpty(str_UsergroupName))
                                    {
                                        // A name already present anywhere in the running text, as
                                        // a substring, counts as a repeat and sets the flag.
                                        if (!str_userTxt.Contains(str_UsergroupName))
                                        {
                                            str_userTxt = str_userTxt + str_userTxt + "," + str_UsergroupName;
                                        }
                                        else
                                        {
                                            b_IsValid = true;
                                            break;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
                // Returns true only when neither pass found a repeat.
                if (b_IsValid == true)
                    return false;
                else
                    return true;
            }
        }

       

        /// <summary>
        /// Returns the localized label for a request status by mapping the status name to a display
        /// text id in a named hierarchy, then resolving that id in the ALResource set. Returns null
        /// when the hierarchy is empty or the status is not listed.
        /// </summary>
        public string GetLocalizedValueForResourceRequest(string NHID, string RequestStatus)
        {
            string strXSD = null;
            string retVal = null;
            TMSFacade.NHFacade nHFacade = null;
            XPathDocument valuesdoc = null;
            XPathNavigator navigator = null;
            XPathNodeIterator iterator = null;
            Dictionary<string, string> DictNamedHierarchyValues = null;
            string localizedStatus = null;
            try
            {
                DictNamedHierarchyValues = new Dictionary<string, string>();
                nHFacade = new TMSFacade.NHFacade(SessionID, UserID, TenantName, CurrentLanguage);
                // The value list comes back through the ref argument, and that text is what gets
                // parsed. The returned retVal is not consulted.
                retVal = nHFacade.GetNamedHierarchyValues(NHID, true, ref strXSD);
                if (!string.IsNullOrEmpty(strXSD))
                {
                    valuesdoc = new XPathDocument(new StringReader(strXSD));
                    navigator = valuesdoc.CreateNavigator();
                    iterator = navigator.Select("ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE");

                    while (iterator.MoveNext())
                    {
                        // Each NAMEDHIERARCHYVALUE must have DISPLAYTEXTID and NAME children, or
                        // the Value access throws NullReferenceException. Entries whose display
                        // text id is empty are left out.
                        if (!string.IsNullOrEmpty(iterator.Current.SelectSingleNode("DISPLAYTEXTID").Value))
                        {
                            // When two entries share a NAME, the first one kept wins and later
                            // ones are ignored.
                            if (!DictNamedHierarchyValues.ContainsKey(iterator.Current.SelectSingleNode("NAME").Value))
                                DictNamedHierarchyValues.Add(iterator.Current.SelectSingleNode("NAME").Value, iterator.Current.SelectSingleNode("DISPLAYTEXTID").Value);
                        }
                    }
                }
                if (DictNamedHierarchyValues != null && DictNamedHierarchyValues.Count > 0)
                {
                    // The status must match a NAME exactly, including case, since a default
                    // Dictionary comparer is used.
                    if (DictNamedHierarchyValues.ContainsKey(RequestStatus))
                        localizedStatus = Localization.GetString("ALResource", TenantName, DictNamedHierarchyValues[RequestStatus], (string)null).ToString();

                }
                return localizedStatus;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Looks up one activity's name by id through the search service and returns it with
        /// special characters handled. Returns null when the service reports an error or the
        /// activity is not found.
        /// </summary>
        public string GetActivityName(string str_ActivityID)
        {
            string str_SearchResults = null;
            string str_SearchConfigXml = null;
            string strResponse = null;
            SearchConfiguration oSearchConfiguration = null;
            string str_ActivityName = null;
            XElement node1 = null;
            XElement node2 = null;


            try
            {
                // Reads only ACTIVITYNAME, with no authorization check, filtered on ACTIVITYID
                // equal to the escaped id.
                str_SearchConfigXml = @"<SEARCH>
                                    <SESSIONINFO SessionID='" + SessionID + "' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + CurrentLanguage + @"'/>
                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <SEARCHALLFACETS>False</SEARCHALLFACETS>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <FILTERLIST>
                                            <FILTER>
                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_ActivityID) + @"</EXPRESSIONVALUE>
                                                <FILTERID>1</FILTERID>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>                            
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>ACTIVITYNAME</FIELDNAME>
                                                <ALIAS>ACTIVITYNAME</ALIAS>
                                            </EXPRESSION>                                            
                                        </SELECTLIST>                                        
                                    </TARGETENTITY>
                                </SEARCH>";
                oSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                strResponse = oSearchConfiguration.GetHierarchialData(str_SearchConfigXml, ref str_SearchResults);
                // For this call, a null response means success. Any other value leaves the name
                // null and returns it without reading the results.
                if (strResponse == null)
                {
                    node1 = XElement.Load(System.Xml.XmlReader.Create(new StringReader(str_SearchResults)));
                    node2 = node1.XPathSelectElement("ACTIVITY/ACTIVITYNAME");
                    if (node2 != null)
                    {
                        // Only the first ACTIVITY/ACTIVITYNAME under the result root is used.
                        str_ActivityName = ALSpecialCharHandling.TrimAndReplaceSpecialChars(node2.Value);
                    }
                }
                return str_ActivityName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the requested brief types with their group ids, writes them as BriefTypes.xml
        /// into a temporary folder, and zips that folder into the download path. Returns the search
        /// response, which is empty on success.
        /// </summary>
        public string ExportBriefTypes(string BriefTypeIDList,out string ZipFileName)
        {
            SearchConfiguration objSearchConfiguration = null;
            StringBuilder strBufferSearchConfiguration = null;
            string strResults = null;
            string strResponse = null;
            string sDownloadFilePath = null;
            string sPath = null;
            string strfilepath = null;

            StringDictionary stringDict = null;
            DirectoryInfo tempFldr = null;
            ZipWrapper zw = null;
            string str_BriefTypesXml = string.Empty;

            IOProxy.Context oContext;


            try
            {
                // Generate the ZipFileName
                stringDict = new StringDictionary();
                // The zip name comes from the localized PD_BRIEF_ExportJobName template, filled
                // with the upper-cased tenant name and a 14-digit yyyyMMddHHmmss stamp. The name
                // is set before the search, so it is assigned even when the export fails.
                stringDict.Add("TENANTNAME", TenantName.ToUpper());
                stringDict.Add("TIMESTAMP", System.DateTime.Now.ToString("yyyyMMddHHmmss"));
                ZipFileName = Localization.GetString("ALResource", TenantName, "PD_BRIEF_ExportJobName", stringDict);
                

                strBufferSearchConfiguration = new StringBuilder(100);
                objSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                
                // BriefTypeIDList is escaped and passed as the value of an IN filter. The
                // BRIEFTYPE_GROUP relationship adds each type's GROUPID to the exported XML.
                strBufferSearchConfiguration.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>BRIEFTYPE</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>
                                            <TARGETENTITY>                                                
                                                <FILTERLIST>
		                                            <FILTER>
			                                            <FILTERID>1</FILTERID>
			                                            <EXPRESSION>BRIEFTYPEID</EXPRESSION>
			                                            <OPERATOR>IN</OPERATOR>
			                                            <EXPRESSIONVALUE>"+ System.Security.SecurityElement.Escape(BriefTypeIDList)  +@"</EXPRESSIONVALUE>
			                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                            </FILTER>
	                                            </FILTERLIST>
                                                <RELATIONSHIP NAME='BRIEFTYPE_GROUP'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
					                                            <FIELDNAME>GROUPID</FIELDNAME>
					                                            <ALIAS>GROUPID</ALIAS>
				                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                    </SEARCH>",CurrentLanguage, TenantName, UserID, SessionID);

                strResponse = objSearchConfiguration.GetHierarchialData(strBufferSearchConfiguration.ToString(), ref str_BriefTypesXml);
                // On a non-empty response, nothing is written and ZipFileName keeps the name
                // without the .zip suffix.
                if (string.IsNullOrEmpty(strResponse))
                {
                    //Base Path of attachment folder.
                    sDownloadFilePath = ALCommon.GetDownloadFilePath(TenantName, SessionID);                    
                    // The temporary folder has a fixed name under the download path. Any existing
                    // copy is removed first so only this export's file is zipped.
                    sPath = Path.Combine(sDownloadFilePath, "ExportBriefTypes_Temp");
                   //Delete the folder if it already exists.
                    if (Directory.Exists(sPath))
                    {
                        // The deletion goes through IOProxy with a context built from UserID and
                        // SessionID. Both are parsed as ulong, so non-numeric values throw
                        // FormatException here.
                        oContext = new IOProxy.Context(ulong.Parse(UserID),
                                                        ulong.Parse(SessionID),
                                                        TenantName,
                                                        SolutionName);

                        IOProxy.SASMOMDirectory.DeleteFolder(sPath, true, oContext);
                    }


                    //Create a folder to copy the xmlfile.
                    tempFldr = Directory.CreateDirectory(sPath);


                    // The XML is written exactly as returned by the search, with no further
                    // parsing.
                    strfilepath = Path.Combine(tempFldr.FullName, "BriefTypes.xml");
                    File.WriteAllText(strfilepath, str_BriefTypesXml);

                    //Create zip file.
                   

                    zw = new ZipWrapper();                        
                    // Zips the whole temporary folder into the download path under the generated
                    // name, using ZipPassword.
                    zw.ZipFiles(tempFldr.FullName, sDownloadFilePath, ZipFileName, ZipPassword);

                    // The suffix is added only after zipping, so callers get the file name as it
                    // exists on disk.
                    ZipFileName = ZipFileName + ".zip";

                }
                return strResponse;
            }
            catch (Exception ex)
            {
                throw ex;
            }
           
        }


        /// <summary>
        /// Reads every existing brief type id with its groups, then passes that list and the
        /// uploaded XML to ValidateAndImportBriefTypes. Returns null without any search when the
        /// uploaded XML is null or empty.
        /// </summary>
        public string ImportBriefTypes(string ImportBriefTypesXML, out string ImportStatusXML)
        {
            string strResponse = null;
            string str_ImportBriteTypeXml = null;
            SearchConfiguration objSearchConfiguration = null;
            StringBuilder strBufferSearchConfiguration = null;
            
            strBufferSearchConfiguration = new StringBuilder(100);
            // The out value is set to empty here and not changed later in this method. Import
            // results come back through the returned string.
            ImportStatusXML = string.Empty;

            objSearchConfiguration = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);

            if (!string.IsNullOrEmpty(ImportBriefTypesXML))
            {

                // This search has no filter, so it lists all brief types visible to the session
                // for comparison with the upload.
                strBufferSearchConfiguration.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>BRIEFTYPE</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>
                                            <TARGETENTITY>                                                
                                                <SELECTLIST>
                                                   <EXPRESSION>
					                                    <FIELDNAME>BRIEFTYPEID</FIELDNAME>
					                                        <ALIAS>BRIEFTYPEID</ALIAS>
				                                   </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='BRIEFTYPE_GROUP'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
					                                            <FIELDNAME>GROUPID</FIELDNAME>
					                                            <ALIAS>GROUPID</ALIAS>
				                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                         </SEARCH>",CurrentLanguage,TenantName,UserID,SessionID);

                strResponse = objSearchConfiguration.GetHierarchialData(strBufferSearchConfiguration.ToString(), ref str_ImportBriteTypeXml);
                // Import runs only when the search succeeded and returned some XML. Otherwise the
                // search response, or null, is returned as is.
                if (!string.IsNullOrEmpty(str_ImportBriteTypeXml) && string.IsNullOrEmpty(strResponse))
                {
                    strResponse = ValidateAndImportBriefTypes(ImportBriefTypesXML, str_ImportBriteTypeXml);
                }

            }

            return strResponse;
        }

        /// <summary>
        /// Rewrites each row's ACTIVITYPATH in a list XML into readable form, in place through the
        /// ref argument. The separator comes from the StrategicPlanner solution configuration.
        /// </summary>
        public void GetActivityPathWithSeprator(ref string ListComponmentXml)
        {
            XmlDocument xdoc_ActivityPath = null;
            XmlNodeList xNodes_Activityidpath = null;
            XmlNode xmlnode = null;
            string str_activityName = null;
            string str_ActivityPath = null;
            XPathDocument xpdoc_Activityconfig = null;
            XPathNavigator xpnav_Activityconfig = null;
            XPathNavigator xpnav_ActivityroleGroup = null;
            XPathNavigator xpnav_seprate = null;
            String sActionItemTypeXML = null;
            string str_Seprator = null;
            try
            {
                xdoc_ActivityPath = new XmlDocument();

                xdoc_ActivityPath.LoadXml(ListComponmentXml);

                // The configuration file must have a SolutionConfiguration root, or the next
                // lookup returns null and reading the separator throws.
                sActionItemTypeXML = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "StrategicPlanner", "", "SolutionConfiguration");

                xpdoc_Activityconfig = new XPathDocument(sActionItemTypeXML);

                xpnav_Activityconfig = xpdoc_Activityconfig.CreateNavigator();
                xpnav_ActivityroleGroup = xpnav_Activityconfig.SelectSingleNode("SolutionConfiguration");
                xpnav_seprate = xpnav_ActivityroleGroup.SelectSingleNode("ACTIVITYPATHCONFIGURATION/SEPARATOR");

                // Falls back to ">>" when no SEPARATOR is configured.
                if (xpnav_seprate != null)
                { str_Seprator = xpnav_seprate.Value; }
                else
                { str_Seprator = ">>"; }
                //Getting activity id path node

                xmlnode = xdoc_ActivityPath.SelectSingleNode("List");
                // The input must have a List root element, or xmlnode is null and this call throws
                // NullReferenceException.
                xNodes_Activityidpath = xmlnode.SelectNodes("Data/Group/Row");

                foreach (XmlNode xmlnode_Activityidpath in xNodes_Activityidpath)
                {
                    // Rows with no ACTIVITYPATH column or an empty path are left untouched.
                    if (xmlnode_Activityidpath.SelectSingleNode("Column[@Name = 'ACTIVITYPATH']") != null)
                    {
                        str_ActivityPath = xmlnode_Activityidpath.SelectSingleNode("Column[@Name = 'ACTIVITYPATH']").InnerText.ToString();
                        if (!string.IsNullOrEmpty(str_ActivityPath))
                        {
                            if (xmlnode_Activityidpath.SelectSingleNode("Column[@Name = 'NAME']") != null)
                            {
                                str_activityName = xmlnode_Activityidpath.SelectSingleNode("Column[@Name = 'NAME']").InnerText.ToString();
                                if (!string.IsNullOrEmpty(str_activityName))
                                {
                                    // Each $ALP$ marker becomes the separator with a space on each
                                    // side, and a non-empty NAME is appended as the last step. For
                                    // example, "A$ALP$B" with name "C" and ">>" gives "A >> B >>
                                    // C".
                                    xmlnode_Activityidpath.SelectSingleNode("Column[@Name = 'ACTIVITYPATH']").InnerText = xmlnode_Activityidpath.SelectSingleNode("Column[@Name = 'ACTIVITYPATH']").InnerText.ToString().Replace("$ALP$", " " + str_Seprator + " ") + " " + str_Seprator + " " + str_activityName;
                                }
                                else
                                {
                                    xmlnode_Activityidpath.SelectSingleNode("Column[@Name = 'ACTIVITYPATH']").InnerText = xmlnode_Activityidpath.SelectSingleNode("Column[@Name = 'ACTIVITYPATH']").InnerText.ToString().Replace("$ALP$", " " + str_Seprator + " ");
                                }

                            }
                            else
                            {
                                xmlnode_Activityidpath.SelectSingleNode("Column[@Name = 'ACTIVITYPATH']").InnerText = xmlnode_Activityidpath.SelectSingleNode("Column[@Name = 'ACTIVITYPATH']").InnerText.ToString().Replace("$ALP$", " " + str_Seprator + " ");
                            }
                        }

                    }
                }
                // The whole rewritten document replaces the caller's string, including rows that
                // were not changed.
                ListComponmentXml = xdoc_ActivityPath.InnerXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Function used to get deliverable details
        /// </summary>
        /// <param name="str_PackageDefID"></param>
        /// <param name="str_ProcessDefID"></param>
        /// <param name="str_DeliverableID"></param>
        /// <returns></returns>

        private string getDeliverable(string str_PackageDefID, string str_ProcessDefID, string str_DeliverableID)
        {
            string strReturn = null;
            string strResponse = null;
            StringBuilder sbInput = null;
            StringBuilder sbLinkInput = null;
            string strConfigxml = null;

            try
            {
                // Builds an ASSOCIATION element from the process's extra facets, then fetches the
                // deliverable with an empty WORKFLOWPROCESSID link request. Only the XML from the
                // out argument is returned.
                sbInput = new StringBuilder(200);

                strConfigxml = getAssociatedAdditionalFacets(str_PackageDefID, str_ProcessDefID);

                // For example, facets "<F/>" give "<ASSOCIATION><F/></ASSOCIATION>".
                if (!string.IsNullOrEmpty(strConfigxml)) //retreive the information for associatetion
                {
                    sbInput.Append("<ASSOCIATION>" + strConfigxml);
                }
                else
                {
                    // Without configured facets, the request asks for all facets instead.
                    sbInput.Append("<ASSOCIATION GetAllFacets='TRUE'>");
                }
                sbInput.Append("</ASSOCIATION>");

                sbLinkInput = new StringBuilder(100);
                sbLinkInput.Append(@"<WORKFLOWPROCESS>
                                            <WORKFLOWPROCESSID/>
                                         </WORKFLOWPROCESS>");

                // The response code from GetDeliverable is not checked. A failed call returns
                // whatever strReturn was set to.
                strResponse = GetDeliverable(str_DeliverableID, sbLinkInput.ToString(), sbInput.ToString(), out strReturn);

                return strReturn;

            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the additional facet XML for a package and process pair from MWB_Helper. Returns
        /// null when either id is null or empty.
        /// </summary>
        private string getAssociatedAdditionalFacets(string str_PackageDefID, string str_ProcessDefID)
        {
            string strResponse = null;
            string strRet = null;
            string strGSIXmlDoc = null;
            MWB_Helper oMB_Helper = null;

            try
            {
                if (!string.IsNullOrEmpty(str_PackageDefID) && !string.IsNullOrEmpty(str_ProcessDefID))
                {
                    oMB_Helper = new MWB_Helper(SessionID, UserID, TenantName, CurrentLanguage);

                    string str1 = str_PackageDefID;
                    string str2 = str_ProcessDefID;
                    bool b = new bool();


                    b = false;
                    // Called with a null third argument and false. The response and the second out
                    // value are not used, so only strRet reaches the caller.
                    strResponse = oMB_Helper.GetAssociatedAdditionalFacets(str1, str2, null, b, out strRet, out strGSIXmlDoc);
                }

                return strRet;

            }

            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Method used to update the predecessors
        /// </summary>
        /// <param name="b_IsTaskPredecessor"></param>
        /// <param name="str_DeliverableID"></param>
        /// <param name="xmlNode_DeliverableProcess"></param>
        /// <param name="xmlNode_ProcessTransition"></param>
        /// <param name="str_ChanageActivitySDLock"></param>
        /// <param name="str_DeliverableInputXml"></param>
        /// <param name="str_InputFileModified"></param>
        /// <returns></returns>
        private string updatePredecessors(bool b_IsTaskPredecessor,
                                           string str_DeliverableID,
                                           XmlNode xmlNode_DeliverableProcess,
                                           XmlNode xmlNode_ProcessTransition,
                                           string str_ChanageActivitySDLock,
                                           out string str_DeliverableInputXml,
                                           out string str_InputFileModified)
        {
            string str_RetValue = null;
            XmlNodeList xmlList_ProcessTransition = null;
            XmlNode forEachItem = null;
            bool b_AllPredecessorDeleted = false;
            bool b_PredecessorChanged = false;
            bool b_FirstTimeReplaceString = true;
            StringBuilder sb_Input = null;
            StringBuilder sb_ReplaceString = null;
            string str_disassociatePredecessor = null;
            string str_disassociateSuccessor = null;
            XmlNode xmlnode_GraphicsInfo = null;
            string strGraphicsInfo = null;
            XmlNode xmlNode_Operation = null;
            XmlNode xmlNode_PredecessorDeleted = null;
            try
            {
                str_InputFileModified = null;
                //Update graphics info
                UpdateGraphicsInfoBasedOnTransitionChanges(ref xmlNode_ProcessTransition);

                // Only transitions marked Deleted or New are acted on, read from the node as left
                // by the graphics-info call above, which takes it by ref. With none, the method
                // returns null and both out values stay null.
                xmlList_ProcessTransition = xmlNode_ProcessTransition.SelectNodes("TRANSITION[@Operation='Deleted' or @Operation='New']");
                str_DeliverableInputXml = null;
                if (xmlList_ProcessTransition.Count > 0)
                {
                    sb_Input = new StringBuilder(250);
                    // Every change is gathered into one WORKFLOWPROCESS request for this
                    // deliverable, which is sent in a single update call at the end.
                    sb_Input.Append("<WORKFLOWPROCESS><WORKFLOWPROCESSID>" + System.Security.SecurityElement.Escape(str_DeliverableID) + "</WORKFLOWPROCESSID>");

                    foreach (XmlNode forEachItem_loopVariable in xmlList_ProcessTransition)
                    {
                        forEachItem = forEachItem_loopVariable;
                        str_disassociatePredecessor = null;
                        str_disassociateSuccessor = null;
                        xmlNode_Operation = forEachItem.Attributes.GetNamedItem("Operation", "");
                        if (xmlNode_Operation != null && xmlNode_Operation.InnerText.ToUpper().Equals("DELETED"))
                        {

                            xmlNode_PredecessorDeleted = forEachItem.Attributes.GetNamedItem("PredecessorDeleted", "");
                            // The all-predecessors-removed flag is set only by a Deleted
                            // transition that carries PredecessorDeleted="TRUE", compared in any
                            // case.
                            if (xmlNode_PredecessorDeleted != null && xmlNode_PredecessorDeleted.InnerText.ToUpper().Equals("TRUE"))
                            {
                                b_AllPredecessorDeleted = true;
                            }
                            //Disassociate
                            sb_Input.Append("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" + System.Security.SecurityElement.Escape(forEachItem.SelectSingleNode("TRANSITIONID").InnerText) + "</PROCESS_TRANSITION>");
                            //Successors to be disassociated
                            str_RetValue = ensureValidTransition(xmlNode_DeliverableProcess, forEachItem, out str_disassociateSuccessor, out str_disassociatePredecessor, ref str_InputFileModified);
                            // A non-empty result from ensureValidTransition stops processing at
                            // once. In that case str_DeliverableInputXml is still null and nothing
                            // is updated.
                            if (!string.IsNullOrEmpty(str_RetValue))
                            {
                                return str_RetValue;
                            }
                            if (!string.IsNullOrEmpty(str_disassociateSuccessor))
                            {
                                // The first fragment opens one PROCESS_TRANSITION element and
                                // leaves a <$PROCESSTRANSITION$> placeholder after it. Later
                                // fragments replace the placeholder with themselves plus a new
                                // placeholder, so they all stay inside that one element in order,
                                // even when other text is appended after it.
                                if (b_FirstTimeReplaceString)
                                {
                                    sb_Input.Append("<PROCESS_TRANSITION TYPE='RELATION'>");
                                    sb_Input.Append(str_disassociateSuccessor + "<$PROCESSTRANSITION$>");
                                    b_FirstTimeReplaceString = false;
                                }
                                else
                                {
                                    sb_Input.Replace("<$PROCESSTRANSITION$>", str_disassociateSuccessor + "<$PROCESSTRANSITION$>");
                                }
                            }

                            //Predecessors to be disassociated
                            if (!string.IsNullOrEmpty(str_disassociatePredecessor))
                            {
                                if (b_FirstTimeReplaceString)
                                {
                                    sb_Input.Append("<PROCESS_TRANSITION TYPE='RELATION'>");
                                    sb_Input.Append(str_disassociatePredecessor + "<$PROCESSTRANSITION$>");
                                    b_FirstTimeReplaceString = false;
                                }
                                else
                                {
                                    sb_Input.Replace("<$PROCESSTRANSITION$>", str_disassociatePredecessor + "<$PROCESSTRANSITION$>");
                                }
                            }
                        }

                        else if (xmlNode_Operation != null && xmlNode_Operation.InnerText.ToUpper().Equals("NEW"))
                        {
                            // Any New transition marks the predecessors as changed, whatever else
                            // is in the list.
                            b_PredecessorChanged = true;
                            xmlnode_GraphicsInfo = forEachItem.SelectSingleNode("GRAPHICSINFO");

                            if (xmlnode_GraphicsInfo != null)
                                strGraphicsInfo = xmlnode_GraphicsInfo.OuterXml;

                            sb_ReplaceString = new StringBuilder(50);
                            // Needs TRANSITIONID, TRANSITIONNAME and both FROMACTIVITY and
                            // TOACTIVITY ACTIVITY/ACTIVITYID children, or a NullReferenceException
                            // is thrown. Ids are escaped, while the name goes through
                            // TrimAndReplaceSpecialChars.
                            sb_ReplaceString.Append("<TRANSITION><TRANSITIONID>" + System.Security.SecurityElement.Escape(forEachItem.SelectSingleNode("TRANSITIONID").InnerText) + "</TRANSITIONID>" +
                                "<TRANSITIONNAME>" + ALSolutionCommon.TrimAndReplaceSpecialChars(forEachItem.SelectSingleNode("TRANSITIONNAME").InnerText) +
                                                    "</TRANSITIONNAME>" + strGraphicsInfo +
                                "<FROMACTIVITY TYPE='RELATION' >" + System.Security.SecurityElement.Escape(forEachItem.SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").InnerText) + "</FROMACTIVITY>" +
                                "<TOACTIVITY TYPE='RELATION' >" + System.Security.SecurityElement.Escape(forEachItem.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").InnerText) + "</TOACTIVITY>" +
                                "</TRANSITION><$PROCESSTRANSITION$>");
                            if (b_FirstTimeReplaceString)
                            {
                                sb_Input.Append("<PROCESS_TRANSITION TYPE='RELATION'>");
                                sb_Input.Append(sb_ReplaceString.ToString());
                                b_FirstTimeReplaceString = false;
                            }
                            else
                            {
                                sb_Input.Replace("<$PROCESSTRANSITION$>", sb_ReplaceString.ToString());
                            }
                        }
                    }
                    // The activity lock XML is appended as given, with no escaping, after the
                    // transition content.
                    if (!string.IsNullOrEmpty(str_ChanageActivitySDLock) && str_ChanageActivitySDLock.Length > 0)
                    {
                        sb_Input.Append("<PROCESS_ACTIVITY TYPE='RELATION' >" + str_ChanageActivitySDLock + "</PROCESS_ACTIVITY>");
                    }
                    //Remove string <$PROCESSTRANSITION$> if there is no new predecessor
                    if (!(sb_Input.ToString().IndexOf("<$PROCESSTRANSITION$>") == -1))
                    {
                        // The last placeholder becomes the closing tag. For example, one deletion
                        // gives a disassociate element, then PROCESS_TRANSITION holding its
                        // fragments, then the closing tag.
                        sb_Input.Replace("<$PROCESSTRANSITION$>", "</PROCESS_TRANSITION>");
                    }
                    sb_Input.Append("</WORKFLOWPROCESS>");
                    // Strings are immutable, so this out value keeps the XML as built, whatever
                    // the update call below does with its ref copy.
                    str_DeliverableInputXml = sb_Input.ToString();
                    string str_inputXML = sb_Input.ToString();

                    //Check the operation
                    if (b_IsTaskPredecessor)
                    {
                        // Both flags select PredecessorAdded_StartOnEntry, added only selects
                        // PredecessorAdded, all removed only selects
                        // PredecessorRemoved_StartOnEntry, and neither selects None. A task
                        // predecessor updates the deliverable.
                        if (b_PredecessorChanged && b_AllPredecessorDeleted)
                        {
                            str_RetValue = UpdateDeliverable(true, MWB_TimeLineEvents.PredecessorAdded_StartOnEntry, ref str_inputXML);
                        }
                        else if (b_PredecessorChanged)
                        {
                            str_RetValue = UpdateDeliverable(true, MWB_TimeLineEvents.PredecessorAdded, ref str_inputXML);
                        }
                        else if (b_AllPredecessorDeleted)
                        {
                            str_RetValue = UpdateDeliverable(true, MWB_TimeLineEvents.PredecessorRemoved_StartOnEntry, ref str_inputXML);
                        }
                        else
                        {
                            str_RetValue = UpdateDeliverable(true, MWB_TimeLineEvents.None, ref str_inputXML);
                        }
                    }
                    else
                    {
                        // Same choice of timeline event as above, but sent as a project update
                        // when the predecessor is not a task.
                        if (b_PredecessorChanged && b_AllPredecessorDeleted)
                        {
                            str_RetValue = UpdateProject(true, MWB_TimeLineEvents.PredecessorAdded_StartOnEntry, ref str_inputXML);
                        }
                        else if (b_PredecessorChanged)
                        {
                            str_RetValue = UpdateProject(true, MWB_TimeLineEvents.PredecessorAdded, ref str_inputXML);
                        }
                        else if (b_AllPredecessorDeleted)
                        {
                            str_RetValue = UpdateProject(true, MWB_TimeLineEvents.PredecessorRemoved_StartOnEntry, ref str_inputXML);
                        }
                        else
                        {
                            str_RetValue = UpdateProject(true, MWB_TimeLineEvents.None, ref str_inputXML);
                        }
                    }
                }

                return str_RetValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
       

    }
}
