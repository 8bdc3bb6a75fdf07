/*
 * Reads type definitions by name, and merges the approval files of a workflow process into one
 * consolidated document. GetTypeInfobyName sends one read-by-name operation for each
 * comma-separated name, in the order entity, facet, relationship. It concatenates each returned
 * schema fragment into a TYPEINFOCOLLECTION element that goes back through its ref argument.
 * ConsolidateDocument fetches the process, its non-start activities and its route method in one
 * hierarchical search, then takes one of two paths before recording the result through
 * UpdateProcess. For SIMULTANEOUS it merges files through the office processor web service; for
 * SEQUENTIAL it picks the latest uploaded file via GetLastFileUploadedForApprovals. Both public
 * methods return null on success and an error collection XML string on failure.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web.Services;
using System.Web.Services.Protocols;

using Welbeza.Diagnostic;
using Welbeza.Services.Engines;
using Welbeza.WebServices.ALMSOfficeProcessorWS;
using Welbeza.IOProxy;
using Welbeza.Framework;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Returns null on success and leaves the whole collection in SchemaInfoDetails. On the
        /// first failed read it returns error XML at once, and the fragments gathered so far are
        /// dropped. Example: EntityTypeXML "A,B" with the other two arguments empty makes two
        /// calls, and SchemaInfoDetails becomes the opening tag, fragment A, fragment B and the
        /// closing tag. A null or empty argument skips that kind of type entirely.
        /// </summary>
        public string GetTypeInfobyName(string EntityTypeXML, string FacetTypeXML, string RelationshipTypeXML, ref string SchemaInfoDetails)
        {
            /******************************************************************************
             * ENTRY
             ******************************************************************************/

            OperationQueue olOperationQueue = null;
            Operation olOperation = null;
            OMInterface loOMInterface = null;
            string sOperationQueueXml = null;
            string sResultXml = null;
            string[] arrEntityTypeName;
            string[] arrFacetTypeName;
            string[] arrRelTypeName;
            string sEntityTypeName = null;
            string sFacetTypeName = null;
            string sRelationshipTypeName = null;
            StringBuilder strXml = null;
            ALEngineError loALEngineErrors = null;

            /******************************************************************************
             * CREATE OPERATION QUEUE
             ******************************************************************************/

            strXml = new StringBuilder(400);
            // The root element is opened before any call so that each successful fragment can be
            // appended in order. It is closed and published only after all three lists have been
            // read without error.
            strXml.Append("<TYPEINFOCOLLECTION>");

            if (!string.IsNullOrEmpty(EntityTypeXML))
            {
                // Names are split on commas only and are not trimmed. "A, B" sends " B" as the
                // second name, and "A,,B" sends an empty name.
                foreach (string sEntityName in EntityTypeXML.Split(','))
                {
                    sEntityTypeName = sEntityName;
                    // A fresh queue for each name holds exactly one operation, so each service
                    // call returns the schema of one type.
                    olOperationQueue = new OperationQueue(false);

                    /******************************************************************************
                     * CREATE THE OPERATION AND ADD PARAMETERS
                     ******************************************************************************/

                    olOperation = new Operation("ENTITYTYPE", "READBYNAME");
                    olOperation.AddParameter("ENTITYTYPENAME", sEntityTypeName);

                    /******************************************************************************
                     * ADD THE OPERATION TO THE OPERATION QUEUE
                     ******************************************************************************/

                    olOperationQueue.AddOperation(olOperation);

                    /******************************************************************************
                     * GET THE XML FROM THE OPERATION QUEUE
                     ******************************************************************************/

                    sOperationQueueXml = olOperationQueue.Xml;

                    /******************************************************************************
                     * INVOKE OPERATION MANAGER WEB SERVICE
                     ******************************************************************************/

                    loOMInterface = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                    // GetTypeData reports failure through its return value and writes the type's
                    // schema into SchemaInfoDetails by reference. Because of the ref argument, the
                    // first call receives whatever value the caller passed in.
                    sResultXml = loOMInterface.GetTypeData(sOperationQueueXml, ref SchemaInfoDetails);

                    //Check for the result xml

                    if (sResultXml != null)
                    {
                        // A non-null result is taken as the service's error text and wrapped into
                        // an error collection. The method's return value carries it, not
                        // SchemaInfoDetails.
                        loALEngineErrors = new ALEngineError();
                        loALEngineErrors.AppendError("GET_ENTITYTYPEINFO_FAILED", this.GetType().ToString(), "GetTypeInfobyName()", (Exception)null, sResultXml);
                        sResultXml = loALEngineErrors.ErrorCollectionXML;
                        return sResultXml;
                    }

                    // Appending only after the null check keeps the output of a failed read out of
                    // the collection.
                    strXml.Append(SchemaInfoDetails);
                }
            }

            if (!string.IsNullOrEmpty(FacetTypeXML))
            {
                // Facet names follow the same split, the same single operation per queue and the
                // same stop at the first failure as entity names, with their own error code.
                foreach (string sFacetName in FacetTypeXML.Split(','))
                {
                    sFacetTypeName = sFacetName;
                    olOperationQueue = new OperationQueue(false);

                    /******************************************************************************
                     * CREATE THE OPERATION AND ADD PARAMETERS
                     ******************************************************************************/

                    olOperation = new Operation("FACETTYPE", "READBYNAME");
                    olOperation.AddParameter("FACETTYPENAME", sFacetTypeName);

                    /******************************************************************************
                     * ADD THE OPERATION TO THE OPERATION QUEUE
                     ******************************************************************************/

                    olOperationQueue.AddOperation(olOperation);

                    /******************************************************************************
                     * GET THE XML FROM THE OPERATION QUEUE
                     ******************************************************************************/

                    sOperationQueueXml = olOperationQueue.Xml;

                    /******************************************************************************
                     * INVOKE OPERATION MANAGER WEB SERVICE
                     ******************************************************************************/

                    loOMInterface = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                    sResultXml = loOMInterface.GetTypeData(sOperationQueueXml, ref SchemaInfoDetails);

                    //Check for the result xml

                    if (sResultXml != null)
                    {
                        loALEngineErrors = new ALEngineError();
                        loALEngineErrors.AppendError("GET_FACETTYPEINFO_FAILED", this.GetType().ToString(), "GetTypeInfobyName()", (Exception)null, sResultXml);
                        sResultXml = loALEngineErrors.ErrorCollectionXML;
                        return sResultXml;
                    }

                    strXml.Append(SchemaInfoDetails);
                }
            }

            if (!string.IsNullOrEmpty(RelationshipTypeXML))
            {
                foreach (string sRelName in RelationshipTypeXML.Split(','))
                {
                    sRelationshipTypeName = sRelName;
                    /******************************************************************************
                    * CREATE OPERATION QUEUE
                    ******************************************************************************/

                    olOperationQueue = new OperationQueue(false);
                    /******************************************************************************
                     * CREATE THE OPERATION AND ADD PARAMETERS
                     ******************************************************************************/

                    olOperation = new Operation("RELATION", "READRELATIONSHIPBYNAME");
                    // Relationship reads use a different operation name and parameter key from the
                    // other two kinds.
                    olOperation.AddParameter("RELATIONSHIPNAME", sRelationshipTypeName);

                    /******************************************************************************
                     * ADD THE OPERATION TO THE OPERATION QUEUE
                     ******************************************************************************/

                    olOperationQueue.AddOperation(olOperation);

                    /******************************************************************************
                     * GET THE XML FROM THE OPERATION QUEUE
                     ******************************************************************************/

                    sOperationQueueXml = olOperationQueue.Xml;

                    /******************************************************************************
                     * INVOKE OPERATION MANAGER WEB SERVICE
                     ******************************************************************************/

                    loOMInterface = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                    sResultXml = loOMInterface.GetTypeData(sOperationQueueXml, ref SchemaInfoDetails);

                    //Check for the result xml

                    if (sResultXml != null)
                    {
                        loALEngineErrors = new ALEngineError();
                        loALEngineErrors.AppendError("GET_RELATIONSHIPTYPEINFO_FAILED", this.GetType().ToString(), "GetTypeInfobyName()", (Exception)null, sResultXml);
                        sResultXml = loALEngineErrors.ErrorCollectionXML;
                        return sResultXml;
                    }

                    strXml.Append(SchemaInfoDetails);
                }
            }

            strXml.Append("</TYPEINFOCOLLECTION>");

            // SchemaInfoDetails is overwritten only here. On success it therefore holds the whole
            // collection rather than the last fragment written by GetTypeData.
            SchemaInfoDetails = strXml.ToString();

            /******************************************************************************
             * EXIT
             ******************************************************************************/

            return null;
        }

        /// <summary>
        /// Takes the workflow process ID. It returns null in four cases: consolidation and the
        /// process update both succeed, the search returns no XML, the route method is neither
        /// SIMULTANEOUS nor SEQUENTIAL, or no qualifying activities are found. Otherwise it returns
        /// error collection XML.
        /// </summary>
        public string ConsolidateDocument(string TaskID)
        {
            //declare variables
            string sInputXML = null;

            string[] sFilePath = null;
            string sFileName = null;

            string sErrorMsg = null;
            string sNewPath = null;
            string sFileType = null;
            string sRouteMethod = null;
            string sActivitySequence = null;
            string sConsolidatedFilePath = null;
            string sTempPath = null;
            string sFieldName = null;

            StringReader oStringReader = null;
            XPathDocument xpdInput = null;

            XPathNavigator xnBase = null;
            XPathNavigator xnProcess = null;
            XPathNodeIterator xniNode = null;
            XPathNavigator xnActivityNav = null;

            StringBuilder sbOuput = null;
            string sOutputXML = null;

            string sSourceFileName = null;
            string sSourceFilePath = null;

            string ConsolidatedFileName = null;
            string FileNameWOExtn = null;

            XPathNavigator xnFileMeta = null;
            XPathNavigator xnTableMeta = null;

            StringBuilder sbQueryString = new StringBuilder(100);

            OMInterface Interface = null;
            StringBuilder sbTempFilePath = null;

            StringBuilder SelectStringBuilder = null;

            string MSOfficeSourceDataPath = null;
            string MSOfficeSourceFilesPath = null;
            string MSOfficeSourceDataPath_BE = null;
            string MSOfficeSaveDataPath = null;
            string MSOfficeSaveFilesPath = null;
            string MSOfficeSaveDataPath_BE = null;

            string[] FileName = null;
            string fileName = null;

            StringDictionary AdditionalParameters = null;
            ALEngineError loALEngineErrors = null;

            Context loContext = null;
            MediaRequestRouter loMediaRequestRouter = null;

            StringBuilder sbAdditionalInfo = null;

            try
            {
                //query string which will fetch attached file paths

                sbAdditionalInfo = new StringBuilder(100);
                // The search asks for four things: the process whose WORKFLOWPROCESSID equals
                // TaskID; its PROCESSFILE with file metadata; every related activity whose
                // STARTACTIVITY is False, with its sequence number, end flag and ACTIVITYFILE; and
                // the route method from the workflow information. TaskID is escaped with
                // SecurityElement.Escape because it is placed inside element text, where a value
                // such as a<b would break the XML.
                sbQueryString.AppendFormat(@"<SEARCH>
                                            <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}' SessionID='{3}'/>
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
                                                        <FIELDNAME FileRequired='YES'>PROCESSFILE</FIELDNAME>
                                                        <ALIAS>PROCESSFILE</ALIAS>
                                                    </EXPRESSION>		                                                    
                                                </SELECTLIST>	                                                    		                                                    
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                
                                                    </FILTER>
                                                </FILTERLIST>
                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                            <ALIAS>ACTIVITYID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
                                                            <ALIAS>SEQUENCENUMBER</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
                                                            <ALIAS>ENDACTIVITY</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME FileRequired='YES'>ACTIVITYFILE</FIELDNAME>
                                                            <ALIAS>ACTIVITYFILE</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <FILTERID>2</FILTERID>
                                                            <EXPRESSION>STARTACTIVITY</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>False</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                
                                                        </FILTER>                                                        
                                                    </FILTERLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WORKFLOWINFORMATIONID</FIELDNAME>
                                                            <ALIAS>WORKFLOWINFORMATIONID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WORKFLOWCATEGORY</FIELDNAME>
                                                            <ALIAS>WORKFLOWCATEGORY</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
                                                            <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ROUTEMETHOD</FIELDNAME>
                                                            <ALIAS>ROUTEMETHOD</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                        </SEARCH>", base.UserID.ToString(),
                                        base.TenantName,
                                        base.CurrentLanguage,
                                        base.SessionID.ToString(),
                                        System.Security.SecurityElement.Escape(TaskID));

                //get the process details with all the activites
                Interface = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                // GetHierarchialData returns error text on failure and otherwise fills sInputXML
                // by reference.
                sErrorMsg = Interface.GetHierarchialData(sbQueryString.ToString(), ref sInputXML);

                // A failed read returns straight away, before any folder is created or any file is
                // copied.
                if (sErrorMsg != null)
                {
                    AdditionalParameters = new StringDictionary();
                    AdditionalParameters.Add("WORKFLOWPROCESSID", TaskID);
                    AdditionalParameters.Add("MOREINFO", "Error while reading process details for consolidation.");
                    loALEngineErrors = new ALEngineError();
                    loALEngineErrors.AppendError("WORKFLOWPROCESS_READ_FAILED", this.GetType().ToString(), "ConsolidateDocument()", (XmlNode)null, AdditionalParameters, (Exception)null, sErrorMsg);
                    sErrorMsg = loALEngineErrors.ErrorCollectionXML;
                    return sErrorMsg;
                }

                // A null result skips all the work below and returns sErrorMsg, which is still
                // null.
                if (sInputXML != null)
                {
                    // The context built from this text carries the API name, the managed thread ID
                    // and the whole search result. It is used only when the run folder is deleted
                    // after a SIMULTANEOUS merge.
                    sbAdditionalInfo.Append("<ADDITIONALINFO>\r\n                                                        <APINAME>ProcessManagerClass.ConsolidateDocument()</APINAME>\r\n                                                        <THREADID>");
                    sbAdditionalInfo.Append(Thread.CurrentThread.ManagedThreadId);
                    sbAdditionalInfo.Append("</THREADID>");
                    sbAdditionalInfo.Append(sInputXML);
                    sbAdditionalInfo.Append("</ADDITIONALINFO>");

                    loContext = new Context(base.UserID, base.SessionID, base.TenantName, "ProcessManager", sbAdditionalInfo.ToString());

                    oStringReader = new System.IO.StringReader(sInputXML);
                    xpdInput = new XPathDocument(oStringReader);

                    xnBase = xpdInput.CreateNavigator();

                    //get the process node
                    xnProcess = xnBase.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                    // Only the first WORKFLOWPROCESS node is used. If that node or its PROCESSFILE
                    // entry is absent, SelectSingleNode yields null and the .Value access on the
                    // next line throws a NullReferenceException.
                    xnFileMeta = xnProcess.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='PROCESSFILE']");
                    sSourceFilePath = xnFileMeta.SelectSingleNode("PATH").Value;
                    // The process file's DISPLAYNAME becomes the consolidated file's display name
                    // when it is non-empty.
                    ConsolidatedFileName = xnFileMeta.SelectSingleNode("DISPLAYNAME").Value;

                    // The process file's extension, including its dot (for example .docx), decides
                    // how every activity file is copied and which merge call is made. The activity
                    // files' own extensions are not checked.
                    sFileType = System.IO.Path.GetExtension(sSourceFilePath);

                    // The file name is the last backslash-separated part of the path, so a path
                    // ending in \Docs\Plan.docx gives Plan.docx. A path written with forward
                    // slashes would yield the whole path.
                    sFilePath = sSourceFilePath.Split('\\');
                    sSourceFileName = sFilePath[sFilePath.Length - 1];

                    //get the network path of the Router
                    loMediaRequestRouter = new MediaRequestRouter(base.TenantName, base.UserID.ToString(), base.SessionID.ToString(), base.CurrentLanguage, "WELBEZASYSTEM");

                    //get the network path of the MSOfficeProcessor component
                    loMediaRequestRouter.GetNetworkPath("MSOFFICEPROCESSOR", ref MSOfficeSaveDataPath_BE, ref MSOfficeSourceDataPath_BE);

                    //create the folder structure
                    fileName = "MSOfficeProcessor\\" + base.TenantName + "\\" + System.Guid.NewGuid();
                    // GetNetworkPath fills the save root first and the source root second. Both
                    // roots get the same relative folder, MSOfficeProcessor\<tenant>\<new GUID>.
                    // The SourceFiles folder filled below and MSOfficeSaveFilesPath, which is
                    // passed to the service, therefore end in the same relative path. The new GUID
                    // gives each call its own folder.
                    MSOfficeSourceDataPath = MSOfficeSourceDataPath_BE + "\\" + fileName;
                    MSOfficeSourceFilesPath = MSOfficeSourceDataPath + "\\SourceFiles";
                    MSOfficeSaveDataPath = MSOfficeSaveDataPath_BE + "\\" + fileName;
                    MSOfficeSaveFilesPath = MSOfficeSaveDataPath + "\\SourceFiles";

                    // The run folder and its SourceFiles subfolder are created if absent. The
                    // merge base goes directly in the run folder, and the activity copies go in
                    // SourceFiles.
                    System.IO.DirectoryInfo diFolder = new System.IO.DirectoryInfo(MSOfficeSourceDataPath);
                    if (!diFolder.Exists)
                    {
                        diFolder.Create();
                    }
                    diFolder = new System.IO.DirectoryInfo(MSOfficeSourceFilesPath);
                    if (!diFolder.Exists)
                    {
                        diFolder.Create();
                    }

                    // sbTempFilePath starts as the run folder, and each route branch appends one
                    // file name to form the consolidated path.
                    sbTempFilePath = new StringBuilder();
                    sbTempFilePath.Append(MSOfficeSourceDataPath);

                    // If the process has no ROUTEMETHOD node this line throws. The comparisons
                    // below ignore case, and any value other than the two handled ones does
                    // nothing further and returns null.
                    sRouteMethod = xnProcess.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD").Value;

                    if (sRouteMethod.ToUpper() == "SIMULTANEOUS")
                    {
                        //copy the original process file to the consolidated path
                        sbTempFilePath.AppendFormat("\\{0}", sSourceFileName);
                        // sConsolidatedFilePath is the path later recorded as the consolidated
                        // file's PATH. The copy below does not overwrite, and it is made into a
                        // freshly created GUID folder.
                        sConsolidatedFilePath = sbTempFilePath.ToString();
                        sTempPath = MSOfficeSaveDataPath + "\\" + sSourceFileName;
                        // The copy leaves the process file at its original path, and the copy
                        // inside the run folder is the one merged. sTempPath names the same
                        // file as the service sees it, and the service is handed that path as the
                        // base document.
                        System.IO.File.Copy(sSourceFilePath, sbTempFilePath.ToString());

                        //loop through each activity to collect the files for consolidation
                        xniNode = xnProcess.Select("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY='False']");

                        // End activities are excluded here, and start activities were already
                        // filtered out by the search, so only intermediate activities supply
                        // files. When there are none, the service is not called, the process is
                        // not updated and the method returns null.
                        if (xniNode.Count > 0)
                        {
                            while (xniNode.MoveNext())
                            {
                                xnActivityNav = xniNode.Current;
                                // Activities without an ACTIVITYFILE entry are skipped and
                                // contribute nothing to the merge.
                                xnFileMeta = xnActivityNav.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTIVITYFILE']");

                                if (xnFileMeta != null)
                                {
                                    sSourceFilePath = xnFileMeta.SelectSingleNode("PATH").Value; ;
                                    System.IO.FileInfo fi = new System.IO.FileInfo(sSourceFilePath);

                                    // The copy rule is chosen from the process file's type. Types
                                    // other than PDF, Word and Excel copy nothing into
                                    // SourceFiles.
                                    if ((sFileType.ToUpper() == ".PDF") || (sFileType.ToUpper() == ".DOC") || (sFileType.ToUpper() == ".DOCX"))
                                    {
                                        // Word and PDF copies keep their own extension and get the
                                        // activity ID appended to the base name. For example,
                                        // Report.docx from activity 42 becomes
                                        // SourceFiles\Report42.docx.
                                        System.IO.File.Copy(sSourceFilePath, MSOfficeSourceFilesPath + "\\" + fi.Name.Replace(fi.Extension, "") + xnActivityNav.SelectSingleNode("ACTIVITYID").Value + fi.Extension);
                                    }
                                    else if ((sFileType.ToUpper() == ".XLS") || (sFileType.ToUpper() == ".XLSX"))
                                    {
                                        // Excel copies get an underscore before the activity ID
                                        // and an upper-case extension taken from the process
                                        // file's type.
                                        SelectStringBuilder = new StringBuilder();
                                        FileName = sSourceFilePath.Split('\\');
                                        fileName = FileName[FileName.Length - 1];
                                        // Four characters are cut from the name. Book.xlsx becomes
                                        // "Book." and TrimEnd drops the dot, giving Book_42.XLSX,
                                        // while Book.xls becomes Book, giving Book_42.XLS. A name
                                        // shorter than four characters makes Substring throw.
                                        string UploadedFilePath = sSourceFilePath.Substring(0, sSourceFilePath.Length - (fileName.Length));
                                        //strip the extension
                                        fileName = fileName.Substring(0, fileName.Length - 4);

                                        //append activity id
                                        if (sFileType.ToUpper() == ".XLSX")
                                        {
                                            SelectStringBuilder.AppendFormat("{0}\\{1}_{2}.XLSX", MSOfficeSourceFilesPath, fileName.TrimEnd('.'), xnActivityNav.SelectSingleNode("ACTIVITYID").Value);
                                        }
                                        else
                                        {
                                            SelectStringBuilder.AppendFormat("{0}\\{1}_{2}.XLS", MSOfficeSourceFilesPath, fileName, xnActivityNav.SelectSingleNode("ACTIVITYID").Value);
                                        }
                                        System.IO.File.Copy(sSourceFilePath, SelectStringBuilder.ToString());
                                    }
                                }
                                xnFileMeta = null;
                            }

                            ALMSOfficeProcessorWS loALMSOfficeProcessorWS = new ALMSOfficeProcessorWS();
                            // The service URL is set from ALCommon.GetWebServiceURL before the
                            // merge call is made.
                            loALMSOfficeProcessorWS.Url = ALCommon.GetWebServiceURL("ALMSOfficeProcessorWS");

                            // There is no default case. Any other extension leaves sErrorMsg null,
                            // so the update below still runs with the base file as it was copied.
                            switch (sFileType.ToUpper())
                            {
                                // Each merge call gets the SourceFiles folder of activity copies
                                // and the base document path. A non-empty return is treated as
                                // failure below.
                                case ".PDF":
                                    sErrorMsg = loALMSOfficeProcessorWS.ConsolidatePDFDocument(MSOfficeSaveFilesPath, sTempPath);
                                    break;

                                case ".DOCX":
                                case ".DOC":
                                    sErrorMsg = loALMSOfficeProcessorWS.ConsolidateWordDocument(MSOfficeSaveFilesPath, sTempPath);
                                    break;

                                case ".XLSX":
                                case ".XLS":
                                    sErrorMsg = loALMSOfficeProcessorWS.ConsolidateExcelSpreadSheet(MSOfficeSaveFilesPath, sTempPath);
                                    break;
                            }

                            // On success the process gets a new CONSOLIDATEDFILE entry whose PATH
                            // is the file in the run folder. After either outcome the whole run
                            // folder is deleted, and this happens only after UpdateProcess has
                            // been given that PATH. Deleting earlier would remove the file the
                            // update names.
                            if (string.IsNullOrEmpty(sErrorMsg))
                            {
                                StringBuilder sbOutputXML = new StringBuilder(50);
                                // NAME is the process file's name, and DISPLAYNAME falls back to
                                // that name when the process file has no display name. All three
                                // values pass through ALCommon.TrimAndReplaceSpecialChars, while
                                // TaskID is XML-escaped.
                                sbOutputXML.Append(@"<WORKFLOWPROCESS>
                                                            <WORKFLOWPROCESSID>" + System.Security.SecurityElement.Escape(TaskID) + @"</WORKFLOWPROCESSID><FILESYSTEM>
                                                                <FILE Operation='CREATE'>
                                                                <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>
                                                                <NAME>" + ALCommon.TrimAndReplaceSpecialChars(sSourceFileName) +
                                                                "</NAME><DISPLAYNAME>" + ((!string.IsNullOrEmpty(ConsolidatedFileName)) ? (ALCommon.TrimAndReplaceSpecialChars(ConsolidatedFileName)) : (ALCommon.TrimAndReplaceSpecialChars(sSourceFileName))) +
                                                                "</DISPLAYNAME><PATH>" + ALCommon.TrimAndReplaceSpecialChars(sConsolidatedFilePath) + "</PATH></FILE></FILESYSTEM></WORKFLOWPROCESS>");

                                sOutputXML = sbOutputXML.ToString();

                                // UpdateProcess receives sOutputXML by reference, so the INPUTXML
                                // recorded on failure is the value as it stands after the call.
                                sErrorMsg = UpdateProcess(false, false, ref sOutputXML);

                                if (sErrorMsg != null)
                                {
                                    AdditionalParameters = new StringDictionary();
                                    AdditionalParameters.Add("WORKFLOWPROCESSID", TaskID);
                                    AdditionalParameters.Add("APPROVALMODE", sRouteMethod);
                                    AdditionalParameters.Add("INPUTXML", sOutputXML);
                                    AdditionalParameters.Add("MOREINFO", "Error while updating Route Process for consolidation."); loALEngineErrors = new ALEngineError();
                                    loALEngineErrors.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument()", (XmlNode)null, AdditionalParameters, (Exception)null, sErrorMsg);
                                    sErrorMsg = loALEngineErrors.ErrorCollectionXML;
                                }
                            }
                            else
                            {
                                // Here sErrorMsg holds the service's text. It is wrapped with the
                                // same PROCESS_MODIFICATION_FAILED code used for update failures,
                                // and only MOREINFO tells the two cases apart.
                                AdditionalParameters = new StringDictionary();
                                AdditionalParameters.Add("WORKFLOWPROCESSID", TaskID);
                                AdditionalParameters.Add("APPROVALMODE", sRouteMethod);
                                AdditionalParameters.Add("INPUTXML", sOutputXML);
                                AdditionalParameters.Add("MOREINFO", "Error while invoking consolidation plugin.");
                                loALEngineErrors = new ALEngineError();
                                loALEngineErrors.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument()", (XmlNode)null, AdditionalParameters, (Exception)null, sErrorMsg);
                                sErrorMsg = loALEngineErrors.ErrorCollectionXML;
                            }
                            // delete all the temp files
                            IOProxy.SASMOMDirectory.DeleteFolder(MSOfficeSourceDataPath, true, loContext);
                        }
                    }
                    else if (sRouteMethod.ToUpper() == "SEQUENTIAL")
                    {//find the last file uploaded for approval
                        // SEQUENTIAL does no merging. It copies the most recently uploaded file
                        // into the run folder and records it as the consolidated file. All
                        // non-start activities are selected here, and when there are none the
                        // method returns null.
                        xniNode = xnProcess.Select("PROCESS_ACTIVITY/ACTIVITY");

                        if (xniNode.Count > 0)
                        {
                            // The end activity's sequence number bounds the backward search.
                            // Without an activity whose ENDACTIVITY is 'True', this line throws
                            // and control goes to the catch.
                            sActivitySequence = xnProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY='True']/SEQUENCENUMBER").Value;
                            GetLastFileUploadedForApprovals(xnProcess, sActivitySequence, out xnFileMeta, out sFieldName);
                            // The chosen FILESYSTEM node belongs either to an activity or to the
                            // process itself, and sFieldName names the FILE entry inside it to
                            // read.
                            xnTableMeta = xnFileMeta.SelectSingleNode("FILE[FIELDNAME='" + sFieldName + "']");
                            sNewPath = xnTableMeta.SelectSingleNode("PATH").Value;

                            FileName = sNewPath.Split('\\');
                            sFileName = FileName[FileName.Length - 1];

                            // The copy goes into the run folder and, unlike the SIMULTANEOUS
                            // branch, overwrites any existing file of that name.
                            sbTempFilePath.AppendFormat("\\{0}", sFileName);
                            sConsolidatedFilePath = sbTempFilePath.ToString();
                            System.IO.File.Copy(sNewPath, sbTempFilePath.ToString(), true);

                            sbOuput = new StringBuilder(50);

                            // NAME and the DISPLAYNAME fallback still use the process file's name,
                            // not the name of the file that was copied.
                            sbOuput.Append(@"<WORKFLOWPROCESS>
                                                    <WORKFLOWPROCESSID>" + System.Security.SecurityElement.Escape(TaskID) + @"</WORKFLOWPROCESSID><FILESYSTEM>
                                                        <FILE Operation='CREATE'>
                                                        <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>
                                                        <NAME>" + ALCommon.TrimAndReplaceSpecialChars(sSourceFileName) +
                                                        "</NAME><DISPLAYNAME>" + ((!string.IsNullOrEmpty(ConsolidatedFileName)) ? (ALCommon.TrimAndReplaceSpecialChars(ConsolidatedFileName)) : (ALCommon.TrimAndReplaceSpecialChars(sSourceFileName))) +
                                                        "</DISPLAYNAME><PATH>" + ALCommon.TrimAndReplaceSpecialChars(sConsolidatedFilePath) + "</PATH></FILE></FILESYSTEM></WORKFLOWPROCESS>");

                            sOutputXML = sbOuput.ToString();
                            sErrorMsg = UpdateProcess(false, false, ref sOutputXML);

                            if (sErrorMsg != null)
                            {
                                AdditionalParameters = new StringDictionary();
                                AdditionalParameters.Add("WORKFLOWPROCESSID", TaskID);
                                AdditionalParameters.Add("APPROVALMODE", sRouteMethod);
                                AdditionalParameters.Add("INPUTXML", sOutputXML);
                                AdditionalParameters.Add("MOREINFO", "Error while updating Route Process for consolidation.");
                                loALEngineErrors = new ALEngineError();
                                loALEngineErrors.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument()", (XmlNode)null, AdditionalParameters, (Exception)null, sErrorMsg);
                                sErrorMsg = loALEngineErrors.ErrorCollectionXML;
                            }
                            // The copy is deleted after the update call, whether or not the update
                            // failed. The run folder itself is not removed in this branch.
                            if (System.IO.File.Exists(sbTempFilePath.ToString()))
                            {
                                System.IO.File.Delete(sbTempFilePath.ToString());
                            }
                        }
                    }
                }

                return sErrorMsg;
            }
            catch (Exception GeneralException)
            {
                // This covers IO errors from the copies and folder creation, as well as
                // missing nodes. Copies already made are not removed.
                AdditionalParameters = new StringDictionary();
                AdditionalParameters.Add("WORKFLOWPROCESSID", TaskID);
                AdditionalParameters.Add("MOREINFO", "Exception while consolidating document");
                loALEngineErrors = new ALEngineError();
                loALEngineErrors.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument()", (XmlNode)null, AdditionalParameters, GeneralException, (string)null);
                sErrorMsg = loALEngineErrors.ErrorCollectionXML;
                // Unlike the other error returns, this path also writes the error XML through
                // ExceptionTracing.LogError.
                ExceptionTracing.LogError(base.TenantName, sErrorMsg);
                return sErrorMsg;
            }
        }

        /// <summary>
        /// Walks back from the activity before the given sequence number to find the latest
        /// intermediate activity that has files. When none has any, it falls back to the process's
        /// FILESYSTEM and PROCESSFILE. Example: ActivitySeqNo 5 checks sequences 4, 3 and 2 in that
        /// order; if 4 has an empty FILESYSTEM and 3 has files, the result is 3's FILESYSTEM with
        /// ACTIVITYFILE. For 2 or less the loop never runs, and sequence 1 is never checked.
        /// </summary>
        private void GetLastFileUploadedForApprovals(XPathNavigator WorkflowProcessNav, string ActivitySeqNo, out XPathNavigator FileSystemNav, out string FieldName)
        {
            XPathNavigator xnProcessActivityMeta = null;
            XPathNavigator xnActivityMeta = null;
            XPathNavigator xnTableMeta = null;
            StringBuilder sbQueryString = null;
            // The defaults are set first so both out parameters are assigned on every path,
            // including when no activity matches.
            FileSystemNav = WorkflowProcessNav.SelectSingleNode("FILESYSTEM");
            FieldName = "PROCESSFILE";
            xnProcessActivityMeta = WorkflowProcessNav.SelectSingleNode("PROCESS_ACTIVITY");
            sbQueryString = new StringBuilder();

            // Convert.ToInt16 throws on a non-numeric value or on one outside the Int16 range.
            for (int i = Convert.ToInt16(ActivitySeqNo) - 1; i > 1; i--)
            {
                // The predicate compares text, so SEQUENCENUMBER must be written exactly as the
                // integer, for example 4 and not 04.
                sbQueryString.AppendFormat("ACTIVITY[SEQUENCENUMBER='{0}']", i);
                xnActivityMeta = xnProcessActivityMeta.SelectSingleNode(sbQueryString.ToString());

                if (xnActivityMeta != null)
                {
                    xnTableMeta = xnActivityMeta.SelectSingleNode("FILESYSTEM");

                    // An activity counts only when its FILESYSTEM element exists and has child
                    // nodes.
                    if (xnTableMeta != null && xnTableMeta.HasChildren)
                    {
                        FileSystemNav = xnTableMeta;
                        FieldName = "ACTIVITYFILE";
                        break;
                    }
                }
                // Clearing is needed because AppendFormat adds to the builder. Without it, the
                // second pass would query
                // ACTIVITY[SEQUENCENUMBER='4']ACTIVITY[SEQUENCENUMBER='3'], which is not a valid
                // expression.
                sbQueryString.Remove(0, sbQueryString.Length);
            }
        }
    }
}
