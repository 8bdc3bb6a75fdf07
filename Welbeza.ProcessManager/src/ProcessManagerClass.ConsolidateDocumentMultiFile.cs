/*
 * Merges reviewers' feedback on each review file of a workflow process into one consolidated file,
 * then writes that file back onto the file's PROCESSREVIEWDETAILS record. A hierarchical search,
 * built as XML, fetches the process, its review files, its non-start activities with their
 * responses and comment files, and the workflow settings. The annotation method and route method
 * from those settings choose the path for each review file. Non-video media under the proprietary
 * method go to CreateMediaConsolidatedDocument. Other files are either merged by the
 * office-processor web service from a fresh working folder (simultaneous routing) or taken from
 * the last uploaded file (sequential routing), and each is recorded with an UPDATEDATA operation
 * through OMInterface.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using System.IO;

using System.Xml;
using System.Xml.XPath;

using Welbeza.Framework;
using Welbeza.IOProxy;
using Welbeza.Services.Engines; 
using Welbeza.Diagnostic;
using System.Messaging;

namespace Welbeza.ProcessManager
{    
    public partial class ProcessManagerClass : WelbezaBase
    {

       
        /// <summary>
        /// Builds one consolidated file for each reviewed document of the workflow process TaskID
        /// and records it on that document's PROCESSREVIEWDETAILS as CONSOLIDATEDFILE. When
        /// ReviewFileID is null or empty, every review file of the process is handled; otherwise
        /// only that one is. Returns null on success, or an error collection XML string. The error
        /// of the first document that failed is returned, though later documents are still
        /// handled.
        /// </summary>
        public string ConsolidateDocument_MultiFile(string TaskID, string ReviewFileID)
        {
            // Holds the outcome of each step, where null or empty means success and anything else
            // is error XML. At the end it is also the fallback return value, after the first
            // document error.
            string strInputXML = null;
            string[] separator = null;
            // First receives the search result XML through the ref argument of GetHierarchialData.
            // Once that XML has been parsed, it is reused for each document to hold the approval
            // file's name, which becomes NAME and DISPLAYNAME of the consolidated file.
            string strOperationError = null;
            // Holds the approval file's path, then the path of each comment file, and later the
            // PROCESSREVIEWDETAILS update XML sent as INPUTXML.
            string strSourceFilePath = null;
            string strDocument = null;
            // Used only in the sequential path, where it holds the end activity's SEQUENCENUMBER
            // passed to GetLastFileUploadedForApprovals_MultiFile.
            string strSoftwareInstalled = null;
            // In the sequential path, holds the operation queue XML passed by ref to Execute and
            // reported as INPUTXML on failure.
            string strSourceUNCPath = null;
            string strTargetFilePath = null;
            StringBuilder sbProcessDetailsUpdateInput = null;
            StringReader stringReader = null;
            XPathDocument xPathDocument = null;
            XPathNavigator xPathNavigatorReviewDetails = null;
            XPathNavigator xPathNavigatorResponse = null;
            XPathNavigator xPathNavigatorRoot = null;
            XPathNodeIterator xPathIteratorResponse = null;
            XPathNavigator xPathNavigatorCommentsFile = null;
            StringBuilder sbResponseDocumentName = null;
            // Holds the ERRORTYPE text pulled from an Execute result; only values other than empty
            // or WARNING count as failure.
            string strRevisedFile = null;
            string strExtension = null;
            string strAnnotationMethod = null;
            string strLastFileUploaded = null;
            XPathNavigator xPathNavigatorLastResponse = null;
            XPathNavigator xpathNavigatorFileName = null;            
            string strRouteMethod = null;            
            OMInterface objOM = null;
            string strTemp = null;
            StringBuilder sbProcessContext = null;
            MediaRequestRouter objRouter = null;
            OperationQueue objOQ = null;
            Operation objOperation = null;
            OMInterface objOMInterface = null;
            // In the simultaneous path, holds the operation queue XML passed by ref to Execute and
            // reported as INPUTXML on failure.
            string strFilePath = null;
            StringDictionary sdErrorParameters = null;
            ALEngineError objALEngineError = null;
            string strMediaFile = null;
            string strMediaType = null;
            string strRevisedFileSize = null;
            bool bMediaFile = true;
            // UNC path of the per-document working folder, used for the file copies and the
            // cleanup. strLocalMoniker ends up with the local form of the same relative folder,
            // and only the local forms are passed to the web service.
            string strUNCToMediaServer = null;
            string strLocalMoniker = null;
            // UNC path of the SourceFiles subfolder where the response comment files are gathered.
            // strLocalHierarchicalPath is its local form and is the folder the merge service is
            // given.
            string strFolderStamp = null;
            string strLocalHierarchicalPath = null;
            string strSourceHierarchicalPath = null;
            // First non-empty document error of the loop. It is kept so that a later document
            // which succeeds and resets strInputXML cannot hide it.
            string strConsolidationError = null;
            WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS objMSOfficeProcessWSClient = null;

            // Created only when the search returns data, and used only by the folder cleanup in
            // the simultaneous path.
            Context objContext = null;


            try
            {

                // The search starts at the WORKFLOWPROCESS whose id equals TaskID, escaped for
                // XML. It then opens the WORKFLOWPROCESS_PROCESSREVIEWDETAILS relationship for
                // each review file's id, annotation method, status and approval file. This string
                // stops inside that open relationship after its TOPIC_REVIEWDETAILS child, so the
                // optional filter appended next lands in the review-details relationship.
                strTemp = "<SEARCH>\r\n                                        <SESSIONINFO UserID='" + UserID +
                                        "' TenantName='" +
                                        TenantName + "' Language='" +
                                        CurrentLanguage + "' SessionID='" + SessionID.ToString() +
                                        "'/>\r\n" + "                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>\r\n                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n                                        <TARGETENTITY>\r\n                                            <PRIVILEGENAME>READ</PRIVILEGENAME>\t                                                    \r\n                                            <SELECTLIST>\r\n                                                <EXPRESSION>\r\n                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n                                                </EXPRESSION>\r\n                                                <EXPRESSION>\r\n\t\t                                            <FIELDNAME>SOLUTIONNAME</FIELDNAME>\r\n\t\t                                            <ALIAS>SOLUTIONNAME</ALIAS>\r\n\t                                            </EXPRESSION>\r\n                                            </SELECTLIST>\r\n                                            <FILTERLIST>\r\n                                                <FILTER>\r\n                                                    <FILTERID>1</FILTERID>\r\n                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n                                                    <OPERATOR>EQUALTO</OPERATOR>\r\n" + "                                                    <EXPRESSIONVALUE>" +
                 System.Security.SecurityElement.Escape(TaskID) + "</EXPRESSIONVALUE>\r\n" +
                        "                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                \r\n                                                </FILTER>\r\n                                            </FILTERLIST>\r\n                                            <RELATIONSHIP NAME='WORKFLOWPROCESS_PROCESSREVIEWDETAILS'>\r\n                                                <SELECTLIST>\r\n                                                    <EXPRESSION>\r\n                                                        <FIELDNAME>REVIEWFILEID</FIELDNAME>\r\n                                                        <ALIAS>REVIEWFILEID</ALIAS>\r\n                                                    </EXPRESSION>\r\n                                                    <EXPRESSION>\r\n\t\t\t                                            <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>\r\n\t\t\t                                            <ALIAS>ANNOTATIONMETHOD</ALIAS>\r\n\t\t                                            </EXPRESSION>                                                     \r\n                                                    <EXPRESSION>\r\n\t\t\t                                            <FIELDNAME>STATUS</FIELDNAME>\r\n\t\t\t                                            <ALIAS>STATUS</ALIAS>\r\n\t\t                                            </EXPRESSION> \r\n                                                    <EXPRESSION>\r\n" +
                                                "                                                        <FIELDNAME FileRequired='YES'>FILEFORAPPROVAL</FIELDNAME>\r\n                                                        <ALIAS>FILEFORAPPROVAL</ALIAS>\r\n                                                    </EXPRESSION>                                                    \r\n                                                </SELECTLIST>\r\n                                                <RELATIONSHIP NAME='TOPIC_REVIEWDETAILS'>\r\n                                                    <SELECTLIST>\r\n                                                        <EXPRESSION>\r\n                                                            <FIELDNAME>TOPICID</FIELDNAME>\r\n                                                            <ALIAS>TOPICID</ALIAS>\r\n                                                        </EXPRESSION>\r\n                                                    </SELECTLIST>\r\n                                                 </RELATIONSHIP>";
                sbProcessContext = new StringBuilder(100);
                sbProcessContext.Append(strTemp);

                // With a ReviewFileID, the review-details relationship is limited to that one
                // file, so SourceList below holds at most that record. An empty or null ID adds
                // nothing and every review file is returned.
                if (!string.IsNullOrEmpty(ReviewFileID))
                {
                    sbProcessContext.Append("<FILTERLIST>\r\n" +
                    "                                            <FILTER>\r\n" +
                    "                                                <FILTERID>1</FILTERID>\r\n" +
                    "                                                <EXPRESSION>REVIEWFILEID</EXPRESSION>\r\n" +
                    "                                                <OPERATOR>EQUALTO</OPERATOR>\r\n" +
                    "                                                <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(ReviewFileID) + "</EXPRESSIONVALUE>\r\n" +
                    "                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                \r\n" +
                    "                                            </FILTER>\r\n" +
                    "                                        </FILTERLIST>");
                }


                // Closes the review-details relationship and adds the activities whose
                // STARTACTIVITY is False, each with its responses, their FILEWITHCOMMENTS file and
                // the review file each response belongs to. The string ends with ACTIVITY_RESPONSE
                // still open, which is where the second optional filter goes.
                sbProcessContext.Append("</RELATIONSHIP>\r\n                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>\r\n                                                <SELECTLIST>\r\n                                                    <EXPRESSION>\r\n                                                        <FIELDNAME>ACTIVITYID</FIELDNAME>\r\n                                                        <ALIAS>ACTIVITYID</ALIAS>\r\n                                                    </EXPRESSION>\r\n                                                    <EXPRESSION>\r\n                                                        <FIELDNAME>SEQUENCENUMBER</FIELDNAME>\r\n                                                        <ALIAS>SEQUENCENUMBER</ALIAS>\r\n                                                    </EXPRESSION>\r\n                                                    <EXPRESSION>\r\n                                                        <FIELDNAME>ENDACTIVITY</FIELDNAME>\r\n                                                        <ALIAS>ENDACTIVITY</ALIAS>\r\n                                                    </EXPRESSION>\r\n                                                </SELECTLIST>\r\n                                                <FILTERLIST>\r\n                                                    <FILTER>\r\n                                                        <FILTERID>2</FILTERID>\r\n                                                        <EXPRESSION>STARTACTIVITY</EXPRESSION>\r\n                                                        <OPERATOR>EQUALTO</OPERATOR>\r\n                                                        <EXPRESSIONVALUE>False</EXPRESSIONVALUE>\r\n                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                \r\n                                                    </FILTER>                                                        \r\n                                                </FILTERLIST>\r\n                                                <RELATIONSHIP NAME='ACTIVITY_RESPONSE'>\r\n                                                    <SELECTLIST>\r\n                                                        <EXPRESSION>\r\n                                                            <FIELDNAME>RESPONSEID</FIELDNAME>\r\n                                                            <ALIAS>RESPONSEID</ALIAS>\r\n                                                        </EXPRESSION>\r\n                                                    </SELECTLIST>\r\n                                                    <RELATIONSHIP NAME='RESPONSE_ACTIVITYREVIEWDETAILS'>\r\n                                                        <SELECTLIST>\r\n                                                            <EXPRESSION>\r\n                                                                <FIELDNAME>REVIEWDETAILSID</FIELDNAME>\r\n                                                                <ALIAS>REVIEWDETAILSID</ALIAS>\r\n                                                            </EXPRESSION>\r\n                                                            <EXPRESSION>\r\n                                                                <FIELDNAME FileRequired='YES'>FILEWITHCOMMENTS</FIELDNAME>\r\n" +
                                                  "                                                                <ALIAS>FILEWITHCOMMENTS</ALIAS>\r\n                                                            </EXPRESSION>\r\n                                                        </SELECTLIST>\r\n                                                    </RELATIONSHIP>\r\n                                                    <RELATIONSHIP NAME='RESPONSE_PROCESSREVIEWDETAILS'>\r\n                                                        <SELECTLIST>\r\n                                                            <EXPRESSION>\r\n                                                                <FIELDNAME>REVIEWFILEID</FIELDNAME>\r\n                                                                <ALIAS>REVIEWFILEID</ALIAS>\r\n                                                            </EXPRESSION>\r\n                                                        </SELECTLIST>                                                            \r\n"
                                                  +
                                                  "                                                    </RELATIONSHIP>");


                // This filter sits inside ACTIVITY_RESPONSE after the nested relationship has
                // closed, and it names RESPONSE_PROCESSREVIEWDETAILS through RELATIONSHIPNAME. The
                // same ReviewFileID value is used as in the first filter.
                if (!string.IsNullOrEmpty(ReviewFileID))
                {
                    sbProcessContext.Append("<FILTERLIST>\r\n" +
                "                                            <FILTER>\r\n" +
                "                                                <FILTERID>1</FILTERID>\r\n" +
                "                                                <EXPRESSION>REVIEWFILEID</EXPRESSION>\r\n" +
                "                                                <OPERATOR>EQUALTO</OPERATOR>\r\n" +
                "                                                <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(ReviewFileID) + "</EXPRESSIONVALUE>\r\n" +
                "                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                \r\n" +
                "\t\t\t\t\t\t                        <RELATIONSHIPNAME>RESPONSE_PROCESSREVIEWDETAILS</RELATIONSHIPNAME>                            \r\n" +
                                                                "                                            </FILTER>\r\n" +   "                                        </FILTERLIST>");
                }


                // Closes ACTIVITY_RESPONSE and PROCESS_ACTIVITY. It then adds WORKFLOWINFORMATION,
                // whose ANNOTATIONMETHOD and ROUTEMETHOD drive every later choice, and closes
                // TARGETENTITY and SEARCH so that the document is well formed.
                sbProcessContext.Append("</RELATIONSHIP>\r\n                                                </RELATIONSHIP>\r\n                                                <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>\r\n                                                    <SELECTLIST>\r\n                                                        <EXPRESSION>\r\n                                                            <FIELDNAME>WORKFLOWINFORMATIONID</FIELDNAME>\r\n                                                            <ALIAS>WORKFLOWINFORMATIONID</ALIAS>\r\n                                                        </EXPRESSION>\r\n                                                        <EXPRESSION>\r\n                                                            <FIELDNAME>WORKFLOWCATEGORY</FIELDNAME>\r\n                                                            <ALIAS>WORKFLOWCATEGORY</ALIAS>\r\n                                                        </EXPRESSION>\t\t\t                                            \r\n                                                         <EXPRESSION>\r\n\t\t\t\t                                            <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>\r\n\t\t\t\t                                            <ALIAS>ANNOTATIONMETHOD</ALIAS>\r\n\t\t\t                                            </EXPRESSION>       \r\n                                                        <EXPRESSION>\r\n                                                            <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>\r\n                                                            <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>\r\n                                                        </EXPRESSION>\r\n                                                        <EXPRESSION>\r\n                                                            <FIELDNAME>ROUTEMETHOD</FIELDNAME>\r\n                                                            <ALIAS>ROUTEMETHOD</ALIAS>\r\n                                                        </EXPRESSION>\r\n                                                    </SELECTLIST>\r\n                                                </RELATIONSHIP>\r\n                                            </TARGETENTITY>\r\n                                        </SEARCH>");



                objOM = new OMInterface(UserID, CurrentLanguage, TenantName);
                // The return value is treated as error XML, while the result data comes back
                // through the ref argument strOperationError.
                strInputXML = objOM.GetHierarchialData(sbProcessContext.ToString(), ref strOperationError);

                // A non-null return ends the method at once, with WORKFLOWPROCESS_READ_FAILED
                // wrapping the returned text as the inner error and the search XML kept as
                // INPUTXML.
                if (strInputXML != null)
                {
                    sdErrorParameters = new StringDictionary();
                    sdErrorParameters.Add("WORKFLOWPROCESSID", TaskID);
                    sdErrorParameters.Add("INPUTXML", sbProcessContext.ToString());
                    sdErrorParameters.Add("MOREINFO", "Error while reading process details for multifile consolidation.");

                    objALEngineError = new ALEngineError();
                    objALEngineError.AppendError("WORKFLOWPROCESS_READ_FAILED", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, sdErrorParameters, null, strInputXML);
                    strInputXML = objALEngineError.ErrorCollectionXML;
                    return (strInputXML);
                }
                else if (strOperationError != null)
                {
                    // The context carries the API name, the managed thread id and the raw search
                    // result. It is built before any file work so that the cleanup in the
                    // simultaneous path can use it.
                    StringBuilder sbAdditionalInfo = new StringBuilder(100);
                    sbAdditionalInfo.Append("<ADDITIONALINFO>\r\n" +
                                                        "                                                        <APINAME>ProcessManagerClass.ConsolidateDocument_MultiFile()</APINAME>\r\n" +
                                                        "                                                        <THREADID>" + Thread.CurrentThread.ManagedThreadId.ToString() + "</THREADID>" +
                                                        strOperationError +
                                                        "</ADDITIONALINFO>");


                    objContext = new Context(UserID, SessionID, TenantName, "ProcessManager", sbAdditionalInfo.ToString());

                    stringReader = new StringReader(strOperationError);
                    xPathDocument = new XPathDocument(stringReader);
                    xPathNavigatorRoot = xPathDocument.CreateNavigator();
                    // A result without WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS leaves this
                    // navigator null, so the next line throws and the catch block reports
                    // PROCESS_MODIFICATION_FAILED.
                    XPathNavigator xPathNavigatorProcess = xPathNavigatorRoot.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    string workflowprocessid = xPathNavigatorProcess.SelectSingleNode("SOLUTIONNAME").Value;
                    
                    // One node per review file returned by the search; this iterator drives both
                    // the status update and the loop below.
                    XPathNodeIterator SourceList = xPathNavigatorProcess.Select("WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS");

                    // Workflow-level defaults. A missing ANNOTATIONMETHOD or ROUTEMETHOD node
                    // makes .Value throw, which ends in the catch block.
                    strAnnotationMethod = xPathNavigatorProcess.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD").Value;
                    strRouteMethod = xPathNavigatorProcess.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD").Value;
                    // The review records are passed with "Completed" before any file work. A
                    // non-null result is returned at once, so no file is consolidated.
                    strInputXML = UpdateProcessReviewDetails(SourceList, "Completed");
                    if (strInputXML != null)
                        return strInputXML;

                    // Each review file is handled on its own. An error sets strInputXML but does
                    // not stop the loop, and the check at the end of the body keeps only the first
                    // one.
                    foreach (XPathNavigator xPathNavigatorRD in SourceList)
                    {
                        // The approval file of this review record. Its NAME decides media
                        // handling, and its PATH is the base document for office merges.
                        xPathNavigatorReviewDetails = xPathNavigatorRD.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']"); 
                        strDocument = xPathNavigatorReviewDetails.SelectSingleNode("NAME").Value;

                        // Reset on each pass so that one document's own annotation method does not
                        // carry over to the next document.
                        strAnnotationMethod = xPathNavigatorProcess.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD").Value;
                        // A non-empty ANNOTATIONMETHOD on the review record overrides the
                        // workflow's setting for this document only.
                        if (xPathNavigatorRD.SelectSingleNode("ANNOTATIONMETHOD") != null && !string.IsNullOrEmpty(xPathNavigatorRD.SelectSingleNode("ANNOTATIONMETHOD").Value))
                        {
                            strAnnotationMethod = xPathNavigatorRD.SelectSingleNode("ANNOTATIONMETHOD").Value;
                        }
                        // strMediaType is filled through the ref argument and is read only when
                        // this returns true.
                        bMediaFile = ALCommon.IsMediaFile(TenantName, strDocument, strAnnotationMethod, ref strMediaType);
                        // Only non-video media under the WELBEZA PROPRIETARY annotation method
                        // get the media merge. Everything else, including video, goes down the
                        // office-document path below.
                        if (bMediaFile && strMediaType != null && strMediaType.ToUpper() != "VIDEO" && (strAnnotationMethod.ToUpper() == "WELBEZA PROPRIETARY"))
                        {
                            // Media consolidation is delegated. A non-empty result is wrapped as
                            // ERROR_CREATING_CONSOLIDATED_MEDIA_FILE, with the route method
                            // recorded as APPROVALMODE.
                            strInputXML = CreateMediaConsolidatedDocument(TaskID, xPathNavigatorRD, xPathNavigatorReviewDetails, null, strMediaType, true);
                            if (!String.IsNullOrEmpty(strInputXML))
                            {
                                sdErrorParameters = new StringDictionary();
                                sdErrorParameters.Add("WORKFLOWPROCESSID", TaskID);
                                sdErrorParameters.Add("INPUTXML", null);
                                sdErrorParameters.Add("APPROVALMODE", strRouteMethod);
                                sdErrorParameters.Add("MOREINFO", "Error while creating consolidated media file.");

                                objALEngineError = new ALEngineError();
                                objALEngineError.AppendError("ERROR_CREATING_CONSOLIDATED_MEDIA_FILE", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, sdErrorParameters, null, strInputXML);
                                strInputXML = objALEngineError.ErrorCollectionXML;
                            }
                        }
                        else
                        {

                            // InnerXml is used as is, both in the response XPath predicate and in
                            // the REVIEWFILEID element of the update XML.
                            string reviewfileid = xPathNavigatorRD.SelectSingleNode("REVIEWFILEID").InnerXml;

                            // Example: a PATH of \\srv\docs\Plan.docx gives an extension of .docx
                            // and, after the split on backslashes, the name Plan.docx in
                            // strOperationError.
                            strSourceFilePath = xPathNavigatorReviewDetails.SelectSingleNode("PATH").Value;
                            strExtension = Path.GetExtension(strSourceFilePath);
                            separator = strSourceFilePath.Split('\\');
                            strOperationError = separator[separator.Length - 1];

                            // GetNetworkPath fills both refs for the MSOFFICEPROCESSOR share,
                            // giving a local root in strLocalMoniker and a UNC root in
                            // strUNCToMediaServer.
                            objRouter = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), CurrentLanguage, "WELBEZASYSTEM");
                            objRouter.GetNetworkPath("MSOFFICEPROCESSOR", ref strLocalMoniker, ref strUNCToMediaServer);
                            // A new GUID is used for each document, so no two documents share a
                            // working folder. Example: tenant T1 gives
                            // MSOfficeProcessor\T1\<guid>, which is appended to both roots so that
                            // the UNC and local paths name the same relative folder.
                            string strTemp2 = "MSOfficeProcessor\\" + TenantName + "\\" + System.Guid.NewGuid();                           
                            strUNCToMediaServer = strUNCToMediaServer + "\\" + strTemp2;
                            strFolderStamp = strUNCToMediaServer + "\\SourceFiles";

                            strLocalMoniker = strLocalMoniker + "\\" + strTemp2;
                            strLocalHierarchicalPath = strLocalMoniker + "\\SourceFiles";

                            // DirectoryInfo.Create also creates any missing parent folders, and it
                            // does nothing when the folder already exists.
                            DirectoryInfo objDirInfo = new DirectoryInfo(strUNCToMediaServer);
                            if (!objDirInfo.Exists)
                            {
                                objDirInfo.Create();
                            }

                            objDirInfo = new DirectoryInfo(strFolderStamp);
                            if (!objDirInfo.Exists)
                            {
                                objDirInfo.Create();
                            }

                            // Rebuilt for each document, starting at the UNC working folder. Each
                            // route method then appends exactly one file name to it.
                            sbResponseDocumentName = new StringBuilder();                           
                            sbResponseDocumentName.Append(strUNCToMediaServer);
                            // The route method is compared without regard to case. A value other
                            // than SIMULTANEOUS or SEQUENTIAL leaves this branch without recording
                            // a consolidated file.
                            if (strRouteMethod.ToUpper() == "SIMULTANEOUS")
                            {
                                // Example: with UNC root \\ms\share and the name Plan.docx, the
                                // target becomes \\ms\share\MSOfficeProcessor\T1\<guid>\Plan.docx.
                                // The local counterpart goes into strSourceHierarchicalPath.
                                sbResponseDocumentName.AppendFormat("\\{0}", strOperationError);
                                strTargetFilePath = sbResponseDocumentName.ToString();
                                strSourceHierarchicalPath = strLocalMoniker + "\\" + strOperationError;

                                // Selects the responses tied to this review file. Together with
                                // the search's STARTACTIVITY filter, responses of start and end
                                // activities are left out.
                                xPathIteratorResponse = xPathNavigatorProcess.Select("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY='False']/ACTIVITY_RESPONSE/RESPONSE[RESPONSE_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS/REVIEWFILEID='" + reviewfileid + "']");
                                // XPathNodeIterator.Count works on a clone, so the MoveNext loop
                                // below still starts at the first response. With no responses,
                                // nothing is copied, merged or recorded for this document.
                                if (xPathIteratorResponse.Count > 0)
                                {
                                    // The approval file is copied into the working folder root. The
                                    // merge service then uses the copy as the base document, and
                                    // the merged result is read back from strTargetFilePath.
                                    File.Copy(strSourceFilePath, sbResponseDocumentName.ToString());
                                    while (xPathIteratorResponse.MoveNext())
                                    {
                                        xPathNavigatorResponse = xPathIteratorResponse.Current;
                                        // Responses without a FILEWITHCOMMENTS file are skipped.
                                        xPathNavigatorCommentsFile = xPathNavigatorResponse.SelectSingleNode("RESPONSE_ACTIVITYREVIEWDETAILS/ACTIVITYREVIEWDETAILS/FILESYSTEM/FILE[FIELDNAME='FILEWITHCOMMENTS']");
                                        if (xPathNavigatorCommentsFile != null)
                                        {
                                            strSourceFilePath = xPathNavigatorCommentsFile.SelectSingleNode("PATH").Value;
                                            FileInfo fileInfo = new FileInfo(strSourceFilePath);

                                            // The branch is chosen by the approval file's
                                            // extension, not by the comment file's. Example:
                                            // comments file Plan.docx on RESPONSEID 42 is copied
                                            // as Plan42.docx, so several reviewers' copies do not
                                            // collide in SourceFiles.
                                            if (strExtension.ToUpper() == ".PDF" || strExtension.ToUpper() == ".DOC" || strExtension.ToUpper() == ".DOCX")
                                                File.Copy(strSourceFilePath, strFolderStamp + "\\" + fileInfo.Name.Replace(fileInfo.Extension, "") + xPathNavigatorResponse.SelectSingleNode("RESPONSEID").Value + fileInfo.Extension);
                                            else if (strExtension.ToUpper() == ".XLS" || strExtension.ToUpper() == ".XLSX")
                                            {
                                                StringBuilder sb = new StringBuilder();
                                                // Only the last path segment is used. It is trimmed
                                                // by the length of the approval file's extension,
                                                // not the comment file's.
                                                string[] separator2 = strSourceFilePath.Split('\\');
                                                strMediaFile = separator2[separator2.Length - 1];
                                                // Removing the extension's length strips the
                                                // extension with its dot. Example: Plan.xls with
                                                // RESPONSEID 42 becomes Plan_42.XLS.
                                                strMediaFile = strMediaFile.Substring(0, strMediaFile.Length - (strExtension.Length));

                                                // The Excel copy always ends with an upper-case
                                                // .XLSX or .XLS, whatever the case of the original
                                                // extension.
                                                if (strExtension.ToUpper() == ".XLSX")
                                                {
                                                    sb.AppendFormat("{0}\\{1}_{2}.XLSX", strFolderStamp, strMediaFile, xPathNavigatorResponse.SelectSingleNode("RESPONSEID").Value);
                                                }
                                                else
                                                {
                                                    sb.AppendFormat("{0}\\{1}_{2}.XLS", strFolderStamp, strMediaFile, xPathNavigatorResponse.SelectSingleNode("RESPONSEID").Value);
                                                }
                                                // File.Copy without overwrite throws if the name
                                                // already exists. Each response adds its own
                                                // RESPONSEID, which keeps the names apart within one
                                                // document's folder.
                                                File.Copy(strSourceFilePath, sb.ToString());
                                            }
                                        }
                                        xPathNavigatorCommentsFile = null;
                                    }

                                    // A fixed ten-second pause before the PDF merge, only when the
                                    // registry value SolutionsInstalled under SOFTWARE\WELBEZA
                                    // reads "1".
                                    if ((strExtension.ToUpper() == ".PDF") && ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "SolutionsInstalled") == "1")
                                    {
                                        Thread.Sleep(10000);
                                    }


                                    // The service URL is resolved from configuration for every
                                    // document. For extensions other than PDF, Word or Excel, no
                                    // merge is called and the approval file's copy is recorded as
                                    // the consolidated file, as in ConsolidateDocument.
                                    objMSOfficeProcessWSClient = new WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS();
                                    objMSOfficeProcessWSClient.Url = ALCommon.GetWebServiceURL("ALMSOfficeProcessorWS");
                                    // Clears any earlier document's result, so an extension
                                    // outside the switch leaves null here and is treated as a
                                    // successful merge.
                                    strInputXML = null;
                                    switch (strExtension.ToUpper())
                                    {
                                        case ".PDF":
                                            // Each merge call gets the local SourceFiles folder
                                            // holding the comment copies and the local path of the
                                            // approval file's copy. Success is an empty or null
                                            // return, and the merged result is then read from that
                                            // same file.
                                            strInputXML = objMSOfficeProcessWSClient.ConsolidatePDFDocument(strLocalHierarchicalPath, strSourceHierarchicalPath);
                                            break;
                                        case ".DOC":
                                        case ".DOCX":
                                            strInputXML = objMSOfficeProcessWSClient.ConsolidateWordDocument(strLocalHierarchicalPath, strSourceHierarchicalPath);
                                            break;
                                        case ".XLS":
                                        case ".XLSX":
                                            strInputXML = objMSOfficeProcessWSClient.ConsolidateExcelSpreadSheet(strLocalHierarchicalPath, strSourceHierarchicalPath);
                                            break;
                                    }

                                    if (string.IsNullOrEmpty(strInputXML))
                                    {
                                        // FileInfo.Length throws if the target file is missing,
                                        // which ends in the catch block.
                                        strRevisedFileSize = new FileInfo(strTargetFilePath).Length.ToString();
                                        sbProcessDetailsUpdateInput = new StringBuilder(50);
                                        // NAME and DISPLAYNAME take the approval file's name, and
                                        // PATH the working copy in the UNC folder. FILESIZE is the
                                        // size of the merged file, and values pass through
                                        // TrimAndReplaceSpecialChars.
                                        sbProcessDetailsUpdateInput.Append("<PROCESSREVIEWDETAILS MODIFIED='TRUE'>\r\n" +
                                            "                                                            <REVIEWFILEID>" + reviewfileid + "</REVIEWFILEID>\r\n" +
                                            "                                                            <FILESYSTEM>\r\n" +
                                            "                                                                <FILE Operation='CREATE'>\r\n" +
                                            "                                                                    <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>\r\n" +
                                            "                                                                    <NAME>" + ALCommon.TrimAndReplaceSpecialChars(strOperationError) + "</NAME>\r\n" +
                                            "                                                                    <DISPLAYNAME>" + ALCommon.TrimAndReplaceSpecialChars(strOperationError) + "</DISPLAYNAME>\r\n" +
                                            "                                                                    <PATH>" + ALCommon.TrimAndReplaceSpecialChars(strTargetFilePath) + "</PATH>\r\n" +
                                            "                                                                    <FILESIZE>" + strRevisedFileSize + "</FILESIZE>\r\n" +
                                            "                                                                </FILE>\r\n" +
                                            "                                                            </FILESYSTEM>\r\n" +
                                            "                                                        </PROCESSREVIEWDETAILS>");
                                        strSourceFilePath = sbProcessDetailsUpdateInput.ToString();

                                        objOMInterface = null;
                                        objOQ = null;
                                        objOperation = null;

                                        objOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);
                                        // A single FACET UPDATEDATA operation carries the update
                                        // XML. Execute returns null on success, or result XML
                                        // otherwise.
                                        objOQ = new OperationQueue(false);
                                        objOperation = new Operation("FACET", "UPDATEDATA");
                                        objOperation.AddParameter("INPUTXML", strSourceFilePath);
                                        objOQ.AddOperation(objOperation);
                                        strFilePath = objOQ.Xml;
                                        strInputXML = objOMInterface.Execute(ref strFilePath);
                                        if (strInputXML != null)
                                        {
                                            // Example: a result containing
                                            // <ERRORTYPE>Warning</ERRORTYPE> gives WARNING after
                                            // ToUpper, so strInputXML is reset to null and the
                                            // document counts as successful.
                                            strRevisedFile = ALCommon.GetInnerValue(ref strInputXML, "<ERRORTYPE>", "</ERRORTYPE>");
                                            if (!string.IsNullOrEmpty(strRevisedFile) && !strRevisedFile.ToUpper().Equals("WARNING"))
                                            {
                                                sdErrorParameters = new StringDictionary();
                                                sdErrorParameters.Add("WORKFLOWPROCESSID", TaskID);
                                                sdErrorParameters.Add("INPUTXML", strFilePath);
                                                sdErrorParameters.Add("APPROVALMODE", strRouteMethod);
                                                sdErrorParameters.Add("MOREINFO", "Error while updating Mulit-File Route Process for consolidation.");

                                                objALEngineError = new ALEngineError();
                                                objALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, sdErrorParameters, null, strInputXML);
                                                strInputXML = objALEngineError.ErrorCollectionXML;
                                            }
                                            else
                                            {
                                                strInputXML = null;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A non-empty return from the merge service skips the
                                        // update, and that text becomes the inner error of
                                        // PROCESS_MODIFICATION_FAILED.
                                        sdErrorParameters = new StringDictionary();
                                        sdErrorParameters.Add("WORKFLOWPROCESSID", TaskID);
                                        sdErrorParameters.Add("INPUTXML", null);
                                        sdErrorParameters.Add("APPROVALMODE", strRouteMethod);
                                        sdErrorParameters.Add("MOREINFO", "Error while invoking consolidation plugin.");

                                        objALEngineError = new ALEngineError();
                                        objALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, sdErrorParameters, null, strInputXML);
                                        strInputXML = objALEngineError.ErrorCollectionXML;
                                    }

                                    // clean up this folder :  strUNCToMediaServer
                                    SASMOMDirectory.DeleteFolder(strUNCToMediaServer, true, objContext);

                                }
                            }
                            else if (strRouteMethod.ToUpper() == "SEQUENTIAL")
                                {
                                // Only checks that the process has activities at all. An empty set
                                // leaves strInputXML unchanged for this document.
                                xPathIteratorResponse = xPathNavigatorProcess.Select("PROCESS_ACTIVITY/ACTIVITY");

                                if (xPathIteratorResponse.Count > 0)
                                {
                                    // Requires an activity with ENDACTIVITY='True' in the result;
                                    // without one, SelectSingleNode returns null and .Value throws
                                    // into the catch block.
                                    strSoftwareInstalled = xPathNavigatorProcess.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY='True']/SEQUENCENUMBER").Value;
                                    // Both outputs come back from the helper. The code below uses
                                    // the returned navigator only when it is non-null and the
                                    // field name is non-empty.
                                    GetLastFileUploadedForApprovals_MultiFile(xPathNavigatorProcess, reviewfileid, strSoftwareInstalled, out xPathNavigatorLastResponse, out strLastFileUploaded);
                                    if (xPathNavigatorLastResponse != null && !String.IsNullOrEmpty(strLastFileUploaded))
                                    {
                                        // FILE is looked up as a direct child of the returned
                                        // navigator, matched on the returned field name.
                                        xpathNavigatorFileName = xPathNavigatorLastResponse.SelectSingleNode("FILE[FIELDNAME='" + strLastFileUploaded + "']");
                                    }
                                    else
                                    {
                                        // Fallback when no later upload was found: the approval
                                        // file itself becomes the consolidated file.
                                        xpathNavigatorFileName = xPathNavigatorReviewDetails;        
                                        strLastFileUploaded = "FILEFORAPPROVAL";
                                    }

                                    // The chosen file keeps its own name in the working folder,
                                    // and overwrite is true. The update XML still uses the
                                    // approval file's name for NAME and DISPLAYNAME.
                                    strSourceFilePath = xpathNavigatorFileName.SelectSingleNode("PATH").Value;
                                    separator = strSourceFilePath.Split('\\');
                                    strMediaFile = separator[separator.Length - 1];
                                    sbResponseDocumentName.AppendFormat("\\{0}", strMediaFile);                                    
                                    strTargetFilePath = sbResponseDocumentName.ToString();
                                    File.Copy(strSourceFilePath, sbResponseDocumentName.ToString(), true);
                                        

                                    sbProcessDetailsUpdateInput = new StringBuilder(50);
                                    // Same record shape as the simultaneous path, but without
                                    // FILESIZE.
                                    sbProcessDetailsUpdateInput.Append("<PROCESSREVIEWDETAILS MODIFIED='TRUE'>\r\n" +
                                        "                                                        <REVIEWFILEID>" + reviewfileid + "</REVIEWFILEID>\r\n" +
                                        "                                                        <FILESYSTEM>\r\n" +
                                        "                                                            <FILE Operation='CREATE'>\r\n" +
                                        "                                                                <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>\r\n" +
                                        "                                                                <NAME>" + ALCommon.TrimAndReplaceSpecialChars(strOperationError) + "</NAME>\r\n" +
                                        "                                                                <DISPLAYNAME>" + ALCommon.TrimAndReplaceSpecialChars(strOperationError) + "</DISPLAYNAME>\r\n" +
                                        "                                                                <PATH>" + ALCommon.TrimAndReplaceSpecialChars(strTargetFilePath) + "</PATH>\r\n" +
                                        "                                                            </FILE>\r\n" +
                                        "                                                        </FILESYSTEM>\r\n" +
                                        "                                                    </PROCESSREVIEWDETAILS>");
                                    strSourceFilePath = sbProcessDetailsUpdateInput.ToString();

                                    objOMInterface = null;
                                    objOQ = null;
                                    objOperation = null;

                                    objOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);
                                    objOQ = new OperationQueue(false);
                                    objOperation = new Operation("FACET", "UPDATEDATA");
                                    objOperation.AddParameter("INPUTXML", strSourceFilePath);
                                    objOQ.AddOperation(objOperation);
                                    strSourceUNCPath = objOQ.Xml;
                                    strInputXML = objOMInterface.Execute(ref strSourceUNCPath);
                                    if (strInputXML != null)
                                    {
                                        strRevisedFile = ALCommon.GetInnerValue(ref strInputXML, "<ERRORTYPE>", "</ERRORTYPE>");
                                        // Empty or WARNING error types count as success and reset
                                        // strInputXML to null; any other type is wrapped as
                                        // PROCESS_MODIFICATION_FAILED.
                                        if (!string.IsNullOrEmpty(strRevisedFile) && !strRevisedFile.ToUpper().Equals("WARNING"))
                                        {
                                            sdErrorParameters = new StringDictionary();
                                            sdErrorParameters.Add("WORKFLOWPROCESSID", TaskID);
                                            sdErrorParameters.Add("INPUTXML", strSourceUNCPath);
                                            sdErrorParameters.Add("APPROVALMODE", strRouteMethod);
                                            sdErrorParameters.Add("MOREINFO", "Error while updating Mulit-File Route Process for consolidation.");

                                            objALEngineError = new ALEngineError();
                                            objALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, sdErrorParameters, null, strInputXML);
                                            strInputXML = objALEngineError.ErrorCollectionXML;
                                        }
                                        else
                                        {
                                            strInputXML = null;
                                        }
                                    }

                                    // The working copy is removed after the update call, whatever
                                    // its outcome.
                                    if (File.Exists(sbResponseDocumentName.ToString()))
                                    {
                                        File.Delete(sbResponseDocumentName.ToString());
                                    }
                                    
                                }


                            }// Sequential route method loop ends here

                        }
                        // A later document's success must not hide this document's failure.
                        if (strConsolidationError == null && !string.IsNullOrEmpty(strInputXML))
                            strConsolidationError = strInputXML;
                    }
                }

                // Returns the first document's error when there was one. Otherwise it returns the
                // last strInputXML, which is null after a successful loop; when the search returns
                // neither a result nor an error, the loop is skipped and null is returned.
                return strConsolidationError ?? strInputXML;

            }
            catch (Exception ex)
            {

                // Any exception becomes a PROCESS_MODIFICATION_FAILED error, which is logged and
                // returned. Copies already made for earlier documents are not removed.
                sdErrorParameters = new StringDictionary();
                // Unlike the other error paths, no INPUTXML or APPROVALMODE is added here; the
                // exception itself is passed to AppendError.
                sdErrorParameters.Add("WORKFLOWPROCESSID", TaskID);
                sdErrorParameters.Add("MOREINFO", "Exception while consolidating document");

                objALEngineError = new ALEngineError();
                objALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, sdErrorParameters, ex, null);
                strInputXML = objALEngineError.ErrorCollectionXML;

                // Only the exception path is logged here. Errors built inside the try block are
                // returned to the caller without this call.
                ExceptionTracing.LogError(TenantName, strInputXML);


                return strInputXML;
            }
        }



    }
}
