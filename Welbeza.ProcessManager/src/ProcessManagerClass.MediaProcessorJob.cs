/*
 * Turns a workflow process's stored files into conversion jobs for an external media processor and
 * queues them. CreateMediaProcessorJob reads one process together with its file and related media
 * topic. It picks a converter from the file extension: PDFs always get a fixed converter, other
 * types are checked with the MediaRequestRouter, and the media topic is deleted when no conversion
 * applies. It then downloads the file into a new job folder, builds that converter's request XML
 * and sends it at high priority. GenerateFLVs handles processes with several files: it takes media
 * review rows from the caller or from GetMediaFiles, saves them to a temp XML file and passes each
 * row to CreateMediaProcessorJob_MultiFile. Both public methods return error XML on failure and
 * null or empty otherwise, using the inherited tenant, user, session and language.
 */
#region NameSpaces
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Linq;
using System.Collections.Specialized;
using log4net;
using ObjMgrInterface = Welbeza.Framework;
using Welbeza.Services.Engines;
using Welbeza.Services.Engines.MessageBoardEngine;

#endregion

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// This class has methods related to Process Manager 
    /// </summary>
    public partial class ProcessManagerClass: WelbezaBase
    {	

        /// <summary>
        /// This method is used to create media processor job to generate view files.
        /// </summary>
        /// <param name="str_ProcessID">process identifier.</param>
        /// <returns>error xml.</returns>
        public string CreateMediaProcessorJob(string str_ProcessID)
        {
            // The job id is used twice: as the name of the job's working folder and as the JOBID
            // in the additional data sent with the request. The transaction id is generated
            // separately to tag the queued message.
            ulong ul_JobID = 0;
            ulong ul_TransactionID = 0;
            string str_SourceFile = null;
            string str_DisplayName = null;
            string str_FileName = null;
            string str_SourceFileExt = null;
            string str_ProcessDetails = null;
            string str_JobPath = null;
            // Starts as an empty string rather than null. It is filled either by
            // IsMediaProcessorRequired through its ref parameter or by the fixed PDF assignment,
            // and is later upper-cased to pick the request layout in the switch.
            string str_MediaProcessor = string.Empty;
            string str_ProcessXml = null;
            string str_UserSessionID = null;
            StringBuilder sbFilePath = null;
            StringBuilder strB_OutputFile = null;
            StringBuilder sbAdditionalData = null;
            StringBuilder sbStringInput = null;
            StringBuilder sbufProcessAttributes = null;
            StringBuilder sbufProcessAssociation = null;
            MediaRequestRouter objMediaRequestRouter = null;
            XPathDocument xPathDoc = null;
            XPathNavigator xpathNav = null;
            XPathNavigator xpathNav_File = null;
            XPathNavigator xpathTopicNav = null;
            StringDictionary dictError = null;
            ALEngineError objALEngineError = null;
            string strTopicIn = null;
            MessageBoard objMessageBoard = null;
            StringBuilder strBTopicIn = null;
            string strTopicOut = null;
            MessageBoard objMessageBoardDel = null;
            StringBuilder strBTopicDel = null;

            // Any exception not caught by the inner block is converted into
            // PROCESS_MODIFICATION_FAILED error XML in the catch at the end. That includes
            // failures in id conversion, XML parsing, folder creation or sending. The catch logs
            // the error and returns it.
            try
            {
                // The numbers are only initial capacities; the builders grow as needed. sbFilePath
                // first holds the job folder and later has the output file name appended, so its
                // contents change during the method.
                sbFilePath = new StringBuilder(100);
                sbStringInput = new StringBuilder(100);

                // One router instance serves three steps: the extension check, the job path lookup
                // and the final send. It is built from the session context and the fixed module
                // name passed here.
                objMediaRequestRouter = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), CurrentLanguage, "Approvals");
                sbufProcessAttributes = new StringBuilder(210);
                // An attribute template with empty elements that tells GetProcess which parts of
                // the process to return: its id and its file. The FILESYSTEM/FILE/NAME read later
                // comes from this request.
                sbufProcessAttributes.Append("<WORKFLOWPROCESS>\r\n\t                                        " +
                                                        "<WORKFLOWPROCESSID/>\r\n                                                " +
                                                        "<PROCESSFILE/>\r\n                                            " +
                                            "</WORKFLOWPROCESS>");

                sbufProcessAssociation = new StringBuilder(320);
                // An association template that asks GetProcess to include the related media topic.
                // The TOPICID it returns is what the no-conversion path reads under
                // WORKFLOWPROCESS/WORKFLOWPROCESS_MEDIATOPIC/TOPIC/TOPICID when it deletes the
                // topic.
                sbufProcessAssociation.Append("<ASSOCIATION>\r\n                                                    " +
                                                    "<WORKFLOWPROCESS_MEDIATOPIC Type='RELATION'>\r\n                                                        " +
                                                        "<TOPICID/>\r\n                                                    " +
                                                    "</WORKFLOWPROCESS_MEDIATOPIC>\r\n                                                " +
                                                "</ASSOCIATION>");

                // GetProcess returns error text, non-empty on failure, and passes the process XML
                // out separately. Convert.ToUInt64 throws on a non-numeric id such as "12a", so
                // that case reaches the outer catch instead of this check.
                str_ProcessDetails = GetProcess(Convert.ToUInt64(str_ProcessID), 
                                        sbufProcessAssociation.ToString(),
                                        sbufProcessAttributes.ToString(),
                                        out str_ProcessXml);
                // A non-empty result means the read failed. The inputs are recorded in
                // PROCESS_READ_FAILED so the failing request can be rebuilt from the error alone.
                if (!String.IsNullOrEmpty(str_ProcessDetails))
                {
                    dictError = new StringDictionary();
                    dictError.Add("WORKFLOWPROCESSID", str_ProcessID);
                    dictError.Add("ASSOCIATIONXML", sbufProcessAssociation.ToString());
                    dictError.Add("ATTRIBUTESXML", sbufProcessAttributes.ToString());
                    dictError.Add("MOREINFO", "Error while getting process to create media processor job.");

                    objALEngineError = new ALEngineError();
                    objALEngineError.AppendError("PROCESS_READ_FAILED",this.GetType().ToString(), "CreateMediaProcessorJob()", null, dictError, null, str_ProcessDetails);
                    str_ProcessDetails = objALEngineError.ErrorCollectionXML;
                    return str_ProcessDetails;
                }

                // XPath queries on the root navigator are relative to the document, so every path
                // below starts at the WORKFLOWPROCESS element.
                xPathDoc = new XPathDocument(new StringReader(str_ProcessXml));
                xpathNav = xPathDoc.CreateNavigator();
                // Only the first matching FILE NAME is used. This navigator is kept because it is
                // later moved up to the FILESYSTEM element for the download.
                xpathNav_File = xpathNav.SelectSingleNode("WORKFLOWPROCESS/FILESYSTEM/FILE/NAME");
                if (xpathNav_File != null)
                {
                    str_SourceFile = xpathNav_File.Value;
                    // Takes everything after the last dot, so "report.final.tif" gives "tif". A
                    // name with no dot gives LastIndexOf -1, plus 1 is 0, so the whole name
                    // becomes the extension.
                    str_SourceFileExt = str_SourceFile.Substring(str_SourceFile.LastIndexOf(".") + 1);
                    // Aliases are collapsed so the router sees one name per format: JPE and JPG
                    // become JPEG, TIF becomes TIFF. Other extensions keep their original case.
                    // The result also names the downloaded copy, so "photo.jpg" is saved as
                    // "<processid>.JPEG".
                    if (str_SourceFileExt.ToUpper() == "JPE" || str_SourceFileExt.ToUpper() == "JPG")
                    {
                        str_SourceFileExt = "JPEG";
                    }
                    if (str_SourceFileExt.ToUpper() == "TIF")
                    {
                        str_SourceFileExt = "TIFF";
                    }
                    // The display name travels into the converter request XML as FILEDISPLAYNAME
                    // or INPUTFILDISPLAYENAME, depending on the layout.
                    str_DisplayName = xpathNav.SelectSingleNode("WORKFLOWPROCESS/FILESYSTEM/FILE/DISPLAYNAME").Value;
                }
                else
                {
                    // A process without a file yields null: no job is created and no error is
                    // reported.
                    return null;
                }

                // This inner try catches only ApplicationException from the router check. That
                // case gets the same handling as "no conversion needed": the media topic is
                // deleted and null is returned. Any other exception goes to the outer catch.
                try
                {
                    // The extension was already normalized above, so an upper-case comparison is
                    // enough. PDFs skip the router check entirely.
                    if (str_SourceFileExt.ToUpper() != "PDF")
                    {
                        // The router answers whether this extension needs conversion. Through ref
                        // parameters it also supplies the processor name, a user session id and a
                        // job path. A false answer ends the method.
                        if (!(objMediaRequestRouter.IsMediaProcessorRequired(str_SourceFileExt, ref str_MediaProcessor, ref str_UserSessionID, ref str_JobPath)))
                        {
                            // When no conversion applies, the process's related media topic, if
                            // one was returned, is deleted through the message board before the
                            // method ends.
                            xpathTopicNav = xpathNav.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESS_MEDIATOPIC/TOPIC/TOPICID");
                            if (xpathTopicNav != null)
                            {
                                strTopicIn = null;
                                objMessageBoardDel = new MessageBoard(UserID, CurrentLanguage, TenantName);
                                strBTopicIn = new StringBuilder(50);
                                strBTopicIn.AppendFormat("<TOPIC><TOPICID>{0}</TOPICID></TOPIC>", xpathTopicNav.Value);
                                strTopicIn = strBTopicIn.ToString();
                                // DeleteTopic returns non-empty text on failure. That text is
                                // wrapped as TOPIC_DELETE_FAILED together with the topic id and
                                // input XML.
                                strTopicOut = objMessageBoardDel.DeleteTopic(strTopicIn, null);

                                if (!String.IsNullOrEmpty(strTopicOut))
                                {
                                    dictError = new StringDictionary();
                                    dictError.Add("WORKFLOWPROCESSID", str_ProcessID);
                                    dictError.Add("TOPICID", xpathTopicNav.Value);
                                    dictError.Add("INPUTXML", strTopicIn);
                                    dictError.Add("MOREINFO", "Error while deleting topic.");

                                    objALEngineError = new ALEngineError();
                                    objALEngineError.AppendError("TOPIC_DELETE_FAILED", this.GetType().ToString(), "CreateMediaProcessorJob()", null, dictError, null, strTopicOut);
                                    strTopicOut = objALEngineError.ErrorCollectionXML;
                                    return strTopicOut;
                                }
                            }
                            // Null is returned both after a successful topic delete and when the
                            // process had no media topic; neither case queues a job.
                            return null;
                        }
                    }
                    else
                    {
                        // This value is upper-cased in the switch below and selects the PDF
                        // request layout that produces a .swf output.
                        str_MediaProcessor = "pdf2swf"; 
                    }
                }
                catch (ApplicationException aex)
                {
                    aex.ToString();
                    // Same topic cleanup as the no-conversion branch, run when the router check
                    // throws an ApplicationException.
                    xpathTopicNav = xpathNav.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESS_MEDIATOPIC/TOPIC/TOPICID");
                    if (xpathTopicNav != null)
                    {
                        strTopicIn = null;
                        objMessageBoard = new MessageBoard(UserID, CurrentLanguage, TenantName);
                        strBTopicDel = new StringBuilder(50);
                        strBTopicDel.AppendFormat("<TOPIC><TOPICID>{0}</TOPICID></TOPIC>", xpathTopicNav.Value);
                        strTopicIn = strBTopicDel.ToString();
                        strTopicOut = objMessageBoard.DeleteTopic(strTopicIn, null);

                        if (!String.IsNullOrEmpty(strTopicOut))
                        {
                            dictError = new StringDictionary();
                            dictError.Add("WORKFLOWPROCESSID", str_ProcessID);
                            dictError.Add("TOPICID", xpathTopicNav.Value);
                            dictError.Add("INPUTXML", strTopicIn);
                            dictError.Add("MOREINFO", "Error while deleting topic.");

                            objALEngineError = new ALEngineError();
                            objALEngineError.AppendError("TOPIC_DELETE_FAILED", this.GetType().ToString(), "CreateMediaProcessorJob()", null, dictError, null, strTopicOut);
                            strTopicOut = objALEngineError.ErrorCollectionXML;
                            return strTopicOut;
                        }
                    }
                    return null;
                }

                
                // Looks up the job path for the chosen processor. It overwrites any path the
                // router returned earlier and is the first path set on the PDF branch.
                objMediaRequestRouter.GetJobPath(str_MediaProcessor, ref str_JobPath);
                ALCommon.GenerateUniqueID(ref ul_JobID);

                // The folder layout is <jobpath>\<session>_<user>\<jobid>. For example, job path
                // "D:\Jobs", session "S1", user 7 and job 42 give "D:\Jobs\S1_7\42".
                // CreateDirectory also creates any missing parent folders and does not fail if the
                // folder already exists.
                sbFilePath.AppendFormat("{0}\\{1}_{2}\\{3}", str_JobPath, SessionID.ToString(), UserID.ToString(), ul_JobID);
                System.IO.Directory.CreateDirectory(sbFilePath.ToString());
                // From here str_JobPath is the job folder itself. The video layouts use it as both
                // JOBPATH and LOGPATH.
                str_JobPath = sbFilePath.ToString();

                // The download target is "<jobfolder>\<processid>.<ext>", for example
                // "D:\Jobs\S1_7\42\1001.JPEG". This path becomes the input file of the converter
                // request.
                sbStringInput.AppendFormat("{0}\\{1}.{2}", sbFilePath, str_ProcessID, str_SourceFileExt);
                // Two moves go from NAME to FILE and then to FILESYSTEM. GetFile then receives the
                // whole FILESYSTEM element as its file description.
                xpathNav_File.MoveToParent();
                xpathNav_File.MoveToParent();

                // Any non-null return from GetFile, even an empty string, is treated as a failed
                // download and wrapped as GET_FILE_FAILED.
                str_ProcessDetails = GetFile(xpathNav_File.OuterXml, "PROCESSFILE", sbStringInput.ToString(), "");

                if (str_ProcessDetails != null)
                {
                    dictError = new StringDictionary();
                    dictError.Add("WORKFLOWPROCESSID", str_ProcessID);
                    dictError.Add("FILEXML", xpathNav_File.OuterXml);
                    dictError.Add("DOWNLOADFILEPATH", sbStringInput.ToString());
                    dictError.Add("MOREINFO", "Error while getting process file.");
                    objALEngineError = new ALEngineError();
                    objALEngineError.AppendError("GET_FILE_FAILED", this.GetType().ToString(), "CreateMediaProcessorJob()", null, dictError, null, str_ProcessDetails);
                    str_ProcessDetails = objALEngineError.ErrorCollectionXML;
                    return str_ProcessDetails;
                }
                strB_OutputFile = new StringBuilder();
                // The output file is named after the process id, so its name matches the
                // downloaded input apart from the extension.
                str_FileName = str_ProcessID;

                // Each case appends the output file name to the job folder path and formats a
                // request for that processor. Every path and name passes through
                // TrimAndReplaceSpecialChars before it is embedded in the XML.
                switch (str_MediaProcessor.ToUpper())
                {
                    // Placeholder map for this layout: {0} downloaded input path, {2} output .swf
                    // path, {3} source file name, {4} display name.
                    case "PDF2SWF":
                        sbFilePath.AppendFormat("\\{0}.swf", str_FileName);
                        strB_OutputFile.AppendFormat(
                        "<FILECONVERTER>\r\n\t                                            " +
                            "<INPUT FILENAME='{0}' MEDIAGENERATOR='pdf2swf.exe'  EVENT='CONVERTPDFTOSWF' FILEDISPLAYNAME='{4}'/>\r\n                                                " +
                            "<INPUTFILENAME>{3}</INPUTFILENAME>\r\n                                                " +
                            "<INPUTFILDISPLAYENAME>{4}</INPUTFILDISPLAYENAME>\r\n\t                                            " +
                            "<OUTPUTLIST>"+
                            "<OUTPUT>\r\n\t                                            " +
                            "<FILEFORMAT FILENAME='{2}' DESTINATIONFILENAME='{2}' MEDIAGENERATORPARAM='-T9 -f -t' MEDIAGENERATOR='pdf2swf.exe' EVENT='CONVERTPDFTOSWF'>SWF</FILEFORMAT>\r\n                                                " +
                            "</OUTPUT>" +
                            "</OUTPUTLIST>\r\n                                          " +
                            "</FILECONVERTER>",
                           ALCommon.TrimAndReplaceSpecialChars(sbStringInput.ToString()),TenantName,
                            ALCommon.TrimAndReplaceSpecialChars(sbFilePath.ToString()),
                            ALCommon.TrimAndReplaceSpecialChars(str_SourceFile),
                            ALCommon.TrimAndReplaceSpecialChars(str_DisplayName));
                        break;
                    // Placeholder map for this layout: {0} input path, {1} tenant, {2} output .flv
                    // path, {3} and {4} both the job folder, so job and log path coincide.
                    case "FFMPEG":
                         sbFilePath.AppendFormat("\\{0}.flv", str_FileName);
                         strB_OutputFile.AppendFormat(
                                                        "<REQUEST>\r\n\t\t                                            " +
                                                            "<SOURCEFILE>{0}</SOURCEFILE>\r\n\t\t                                            " +
                                                            "<TENANTNAME>{1}</TENANTNAME>\r\n\t\t                                            " +
                                                            "<OUTPUTFILE>{2}</OUTPUTFILE>\r\n\t\t                                            " +
                                                            "<JOBPATH>{3}</JOBPATH>\r\n\t\t                                            " +
                                                            "<VIDEOWIDTH>0</VIDEOWIDTH>\r\n\t\t                                            " +
                                                            "<VIDEOHEIGHT>0</VIDEOHEIGHT>\r\n\t\t                                            " +
                                                            "<FLVGENERATOR>ffmpeg.exe</FLVGENERATOR>\r\n\t\t                                            " +
                                                            "<LOGPATH>{4}</LOGPATH>\r\n\t\t                                            " +
                                                            "<FLVGENERATORPARAM>-ab 64k -ac 2 -ar 11025 -f flv -deinterlace -nr 500 -s 360x270 -aspect 4:3 -r 25 -b 650k -me_range 25 -i_qfactor .71 -g 500</FLVGENERATORPARAM>\r\n\t                                          " +
                                                        "</REQUEST>",
                                                         ALCommon.TrimAndReplaceSpecialChars(sbStringInput.ToString()), TenantName, 
                                                         ALCommon.TrimAndReplaceSpecialChars(sbFilePath.ToString()),
                                                         ALCommon.TrimAndReplaceSpecialChars(str_JobPath), 
                                                         ALCommon.TrimAndReplaceSpecialChars(str_JobPath));
                        break;
                    // Uses the same REQUEST layout and placeholders as the previous case, but
                    // names a different generator and parameter string. It also produces a .flv
                    // output.
                    case "MENCODER":
                        sbFilePath.AppendFormat("\\{0}.flv", str_FileName);
                        strB_OutputFile.AppendFormat(
                                                       "<REQUEST>\r\n                                \t\t        " + 
                                                            "<SOURCEFILE>{0}</SOURCEFILE>\r\n                                \t\t        " +
                                                            "<TENANTNAME>{1}</TENANTNAME>\r\n                                \t\t        " +
                                                            "<OUTPUTFILE>{2}</OUTPUTFILE>\r\n                                \t\t        " +
                                                            "<JOBPATH>{3}</JOBPATH>\r\n                                \t\t        " +
                                                            "<VIDEOWIDTH>0</VIDEOWIDTH>\r\n                                \t\t        " +
                                                            "<VIDEOHEIGHT>0</VIDEOHEIGHT>\r\n                                \t\t        " +
                                                            "<FLVGENERATOR>MEncoder.exe</FLVGENERATOR>\r\n                                \t\t        " +
                                                            "<LOGPATH>{4}</LOGPATH>\r\n                                \t\t        " +
                                                            "<FLVGENERATORPARAM>-mc 0 -af volnorm -ofps 25 -srate 44100 -oac mp3lame -lameopts abr:br=64 -ovc lavc -of lavf -lavfopts format=flv -lavcopts vcodec=flv:vbitrate=512:mbd=2:mv0:trell:v4mv:o=mpv_flags=+cbp_rd:last_pred=3 -vf harddup</FLVGENERATORPARAM>\r\n                                \t        " +
                                                        "</REQUEST>",
                                                         ALCommon.TrimAndReplaceSpecialChars(sbStringInput.ToString()), TenantName,
                                                         ALCommon.TrimAndReplaceSpecialChars(sbFilePath.ToString()),
                                                         ALCommon.TrimAndReplaceSpecialChars(str_JobPath),
                                                         ALCommon.TrimAndReplaceSpecialChars(str_JobPath));
                        break;
                    // Produces a JPG preview in the job folder. The display name is carried as
                    // FILEDISPLAYNAME on the output FILEFORMAT element.
                    case "IMAGEPROCESSOR":
                         sbFilePath.AppendFormat("\\{0}.jpg", str_FileName);
                         strB_OutputFile.AppendFormat(
                                                       "<FILECONVERTER>\r\n\t                                            " +
                                                            "<INPUT FILENAME='{0}' EVENT='GENERATEPREVIEWFILE'/>\r\n\t                                            " +
                                                            "<OUTPUTLIST>"+
                                                            "<OUTPUT>\r\n\t                                            " +
                                                                "<FILEFORMAT FILENAME='{2}' FILEFORMAT='JPG' QUALITY='0' DPI='72' DEPTH='24' DESTINATIONFILENAME='{2}' EVENT='GeneratePreviewFile' FILEDISPLAYNAME='{3}'>JPG</FILEFORMAT>\r\n                                                " +
                                                            "</OUTPUT>" +
                                                            "</OUTPUTLIST>\r\n                                          " +
                                                        "</FILECONVERTER>",
                                                        ALCommon.TrimAndReplaceSpecialChars(sbStringInput.ToString()), TenantName,
                                                         ALCommon.TrimAndReplaceSpecialChars(sbFilePath.ToString()),
                                                         ALCommon.TrimAndReplaceSpecialChars(str_DisplayName));
                        break;

                    // Any processor name not matched above gets the same JPG preview request as
                    // the image case.
                    default:
                        sbFilePath.AppendFormat("\\{0}.jpg", str_FileName);
                        strB_OutputFile.AppendFormat(
                                                       "<FILECONVERTER>\r\n\t                                            " +
                                                            "<INPUT FILENAME='{0}' EVENT='GENERATEPREVIEWFILE'/>\r\n\t                                            " +
                                                            "<OUTPUTLIST>"+
                                                            "<OUTPUT>\r\n\t                                            " +
                                                                "<FILEFORMAT FILENAME='{2}' FILEFORMAT='JPG' QUALITY='0' DPI='72' DEPTH='24' DESTINATIONFILENAME='{2}' EVENT='GeneratePreviewFile' FILEDISPLAYNAME='{3}'>JPG</FILEFORMAT>\r\n                                                " +
                                                            "</OUTPUT>" +
                                                            "</OUTPUTLIST>\r\n                                          " +
                                                        "</FILECONVERTER>",
                                                        ALCommon.TrimAndReplaceSpecialChars(sbStringInput.ToString()), TenantName,
                                                         ALCommon.TrimAndReplaceSpecialChars(sbFilePath.ToString()),
                                                         ALCommon.TrimAndReplaceSpecialChars(str_DisplayName));
                        break;
                }

                // The additional data links the job back to the process, the initiating user and
                // the job id generated earlier. It is sent alongside the converter request.
                sbAdditionalData = new StringBuilder();
                sbAdditionalData.AppendFormat("<JOBDETAILS TYPE=\"MEDIA TOPIC CREATION\">\r\n\t\t                                                        " +
                                                        "<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>\r\n\t\t                                                        " +
                                                        "<JOBINITATORID>{1}</JOBINITATORID>\r\n                                                                " +
                                                        "<JOBID>{2}</JOBID>\r\n\t\t                                                        " +
                                                        "<JOBTYPE>MEDIA TOPIC CREATION</JOBTYPE>                                                                \r\n\t                                                        " +
                                                    "</JOBDETAILS>",
                                                    str_ProcessID, UserID.ToString(), ul_JobID.ToString());

                ALCommon.GenerateUniqueID(ref ul_TransactionID);        // Generated new transaction id

                // The request is queued with System.Messaging high priority. A non-null return is
                // error text and is returned unwrapped, unlike the other failure paths in this
                // method.
                str_ProcessDetails = objMediaRequestRouter.SendRequestToMediaProcessor(strB_OutputFile.ToString(), str_MediaProcessor, ul_TransactionID.ToString(), sbAdditionalData.ToString(), System.Messaging.MessagePriority.High);
                if (str_ProcessDetails != null)
                {
                    return str_ProcessDetails;
                }
            }
            catch (Exception x_Exception)
            {
                // Any unexpected exception ends here. Only this path writes to the exception trace
                // log; the earlier error returns are handed back without logging.
                dictError = new StringDictionary();
                dictError.Add("WORKFLOWPROCESSID", str_ProcessID);
                dictError.Add("MOREINFO", "Exception while creating media processor job.");

                objALEngineError = new ALEngineError();
                objALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "CreateMediaProcessorJob()", null, dictError, x_Exception, null);
                str_ProcessDetails = objALEngineError.ErrorCollectionXML;

                Welbeza.Diagnostic.ExceptionTracing.LogError(this.TenantName, str_ProcessDetails);
                return str_ProcessDetails;
            }
            // Null is returned once the request has been handed to the router without an error.
            return null;
        }

        /// <summary>
        /// This method is used create the flv files for the media files of a process.
        /// </summary>
        /// <param name="str_ProcessID">process identifier.</param>
        /// <param name="str_ProcessReviewDetails">process review details xml.</param>
        /// <returns>error xml.</returns>
        public string GenerateFLVs(String str_ProcessID, String str_ProcessReviewDetails)
        {
            // str_Return holds the error XML to report. Null or empty at the end means every step
            // succeeded or there was nothing to process.
            string str_Return = null;
            string str_JobResult = null;
            XElement detailsNode = null;
            ALError objError = null;
            StringBuilder sbFileSource = null;
            StringBuilder strB = null;
            ALEngineError objALEngineError = null;
            StringDictionary dictError = null;
            
            try
            {
                // When the caller supplies no review details, they are fetched here. GetMediaFiles
                // returns its own error text and passes the filtered XML out.
                if (String.IsNullOrEmpty(str_ProcessReviewDetails))
                {
                  str_Return = GetMediaFiles(str_ProcessID,out str_ProcessReviewDetails);  
                }

                // Jobs run only when there is no error and there is review XML. If both are empty,
                // the method falls through and returns the empty result.
                if (String.IsNullOrEmpty(str_Return) && !String.IsNullOrEmpty(str_ProcessReviewDetails))
                {

                    strB = new StringBuilder(50);
                    // Builds "<temp>\<processid>\MF_MediaFiles_<processid>.xml". For example,
                    // process 1001 gives "<temp>\1001\MF_MediaFiles_1001.xml".
                    strB.Append(ALCommon.GetTempPath() + "\\" + str_ProcessID + "\\" + "MF_MediaFiles_" + str_ProcessID + ".xml");

                    // The process id is embedded in the path, so the resolved path must stay under
                    // the temp folder. An id like "..\x" resolves outside it and throws an
                    // ArgumentException, which the catch below turns into a serialized ALError.
                    if (!IsPathUnderFolder(ALCommon.GetTempPath(), strB.ToString()))
                    {
                        throw new ArgumentException("Invalid process identifier.", "str_ProcessID");
                    }

                    // Any earlier copy of the details file is removed before the folder is created
                    // and the new XML is written.
                    if (File.Exists(strB.ToString()))
                    {
                        File.Delete(strB.ToString());
                    }

                    // The process folder must exist before WriteAllText, which does not create
                    // missing folders.
                    Directory.CreateDirectory(ALCommon.GetTempPath() + "\\" + str_ProcessID);
                    // The saved file path is passed to each per-file job together with that file's
                    // own node.
                    File.WriteAllText(strB.ToString(), str_ProcessReviewDetails);

                    // XPathSelectElements is evaluated from the root element, so only its direct
                    // PROCESSREVIEWDETAILS children are taken. GetMediaFiles produces that shape,
                    // and caller-supplied XML must match it.
                    detailsNode = XElement.Load(XmlReader.Create(new StringReader(str_ProcessReviewDetails)));
                    foreach (XElement node in detailsNode.XPathSelectElements("PROCESSREVIEWDETAILS"))
                    {
                        str_JobResult = CreateMediaProcessorJob_MultiFile(str_ProcessID, node, strB.ToString());
                        
                        // Every file gets its job. A failed file's error is kept in str_Return, so
                        // a later file that succeeds does not hide it.
                        if (!String.IsNullOrEmpty(str_JobResult))
                        {
                            // Each failing file replaces str_Return with a new wrapped error, so
                            // when several files fail, only the last failure's error is returned.
                            dictError = new StringDictionary();
                            dictError.Add("WORKFLOWPROCESSID", str_ProcessID);
                            dictError.Add("MOREINFO", "Error while creating media processor job for multi-file.");

                            objALEngineError = new ALEngineError();
                            objALEngineError.AppendError("GET_MEDIAFILES_FAILED", this.GetType().ToString(), "GenerateFLVs()", null, str_JobResult);
                            str_Return = objALEngineError.ErrorCollectionXML;
                        }
                    }
                }
                else if (!String.IsNullOrEmpty(str_Return))
                {
                    // The error from GetMediaFiles is wrapped as GET_MEDIAFILES_FAILED before it
                    // is returned.
                    dictError = new StringDictionary();
                    dictError.Add("WORKFLOWPROCESSID", str_ProcessID);
                    dictError.Add("MOREINFO", "Error while getting media files.");

                    objALEngineError = new ALEngineError();
                    objALEngineError.AppendError("GET_MEDIAFILES_FAILED", this.GetType().ToString(), "GenerateFLVs()", null, str_Return);
                    str_Return = objALEngineError.ErrorCollectionXML;
                }

                return str_Return;
            }
            catch (Exception ex)
            {
                // The process id is recorded as the source detail of the serialized ALError, which
                // is logged and returned as the method's error XML.
                sbFileSource = new StringBuilder(10);
                sbFileSource.Append("ProcessID = " + str_ProcessID);

                objError = new ALError(ErrorCodes.UnhandledError, "Exception while generating FLVs.", ErrorObjectType.Entity, "Entity", ErrorType.Internal,
                     ex, sbFileSource.ToString());

                str_Return = objError.Serialize();
                Welbeza.Diagnostic.ExceptionTracing.LogError(this.TenantName, str_Return);
               
                return str_Return;
            }
        }

        /// <summary>
        /// Checks whether a path resolves to a location inside the given folder.
        /// </summary>
        private static bool IsPathUnderFolder(string str_BaseFolder, string str_Path)
        {
            // Normalizes the base folder: null or empty becomes "\", which resolves to the root of
            // the current drive. Trailing separators are trimmed and exactly one is appended, so
            // "C:\Temp" does not match "C:\Temp2\a.xml". The base folder itself, with no file or
            // folder below it, is not counted as under it.
            string str_FullBase = Path.GetFullPath(String.IsNullOrEmpty(str_BaseFolder) ? "\\" : str_BaseFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            // Both paths are fully resolved, so ".." segments are applied before the
            // case-insensitive prefix comparison.
            return Path.GetFullPath(str_Path).StartsWith(str_FullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This method is used to get the media files.
        /// </summary>
        /// <param name="str_ProcessID">process identifier.</param>
        /// <param name="str_ProcessReviewDetails">process revie details xml.</param>
        /// <returns>error xml.</returns>
        private string GetMediaFiles(string str_ProcessID, out String str_ProcessReviewDetails)
        {
            // This holds the error text from GetHierarchialData and is the method's return value;
            // the data itself arrives through strOut.
            string str_MediaFiles = null;
            StringBuilder sbSearchCriteria = null;
            string strOut = null;
            ObjMgrInterface.OMInterface objOM = null;
            XElement fileReviewNodes = null;
            XElement fileMediaNodes = null;
            XElement MediaProcessReviewNode = null;
            string file_path = null;
            string annotationMethod = null;
            // The out value starts as null, so it stays null on every path where the search fails
            // or returns nothing.
            str_ProcessReviewDetails = null;

            // The search targets the WORKFLOWPROCESS entity without authorization checks. It
            // selects the process id and, through the review-details relationship, each row's
            // FILEFORAPPROVAL, STATUS and ANNOTATIONMETHOD, filtered on the process id.
            sbSearchCriteria = new StringBuilder(200);
            sbSearchCriteria.Append("<SEARCH>\r\n\t                                            " +
                                            "<TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>\r\n\t                                            " +
                                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t                                            " +
                                            "<SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n\t                                            " +
                                            "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t                                            " +
                                            "<TARGETENTITY>\r\n\t\t                                            " +
                                            "<PRIVILEGENAME>READ</PRIVILEGENAME>\r\n                                                    " +
                                                    "<SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    <EXPRESSION>\r\n\t\t\t                                                " +
                                                        "<FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n\t\t\t                                                " +
                                                        "<ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n\t\t                                                " +
                                                   "</EXPRESSION>\r\n\t                                                " +
                                                "</SELECTLIST>                                                    \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t" +
                                                "<RELATIONSHIP NAME='WORKFLOWPROCESS_PROCESSREVIEWDETAILS'>\r\n\t                                                    " +
                                                    "<SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t" +
                                                        "<EXPRESSION>\r\n\t\t\t                                                    " +
					                                        "<FIELDNAME>FILEFORAPPROVAL</FIELDNAME>\r\n\t\t\t                                                    " +
					                                        "<ALIAS>FILEFORAPPROVAL</ALIAS>\r\n\t\t                                                    " +
				                                        "</EXPRESSION>\t\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    " +
				                                        "<EXPRESSION>\r\n\t\t\t                                                    " +
					                                        "<FIELDNAME>STATUS</FIELDNAME>\r\n\t\t\t                                                    " +
					                                        "<ALIAS>STATUS</ALIAS>\r\n\t\t                                                    " +
				                                        "</EXPRESSION>\r\n                                                            " +
                                                        "<EXPRESSION>\r\n\t\t\t                                                    " +
					                                        "<FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>\r\n\t\t\t                                                    " +
					                                        "<ALIAS>ANNOTATIONMETHOD</ALIAS>\r\n\t\t                                                    " +
				                                        "</EXPRESSION>                                                            \r\n\t                                                    " +
                                                    "</SELECTLIST>\r\n\t\t                                            " +
                                                "</RELATIONSHIP>\t\t\t\t\t\t\t\t\t\t\t\t\t\r\n\t\t                                            " +
                                            "<FILTERLIST>\r\n\t\t\t                                            " +
			                                "<FILTER>\r\n\t\t\t\t                                            " +
				                                "<EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n\t\t\t\t                                            " +
				                                "<OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t                                            " +
				                                "<EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_ProcessID) + "</EXPRESSIONVALUE>\r\n\t\t\t\t                                            " +
				                                "<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t\t                                            " +
				                                "<FILTERID>1</FILTERID>\r\n\t\t\t                                            " +
			                                "</FILTER>\r\n\t\t                                            " +
		                                "</FILTERLIST>\r\n\t                                            " +
	                                        "</TARGETENTITY>\r\n                                            " +
                                    "</SEARCH>"
                                            );

            objOM = new Welbeza.Framework.OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            // Results come back through strOut; the return value is error text.
            str_MediaFiles = objOM.GetHierarchialData(sbSearchCriteria.ToString(), ref strOut);

            // The result is parsed only when there is no error and data was returned.
            if (String.IsNullOrEmpty(str_MediaFiles) && !String.IsNullOrEmpty(strOut))
            {
                fileReviewNodes = XElement.Load(XmlReader.Create(new StringReader(strOut)));
                // TotalFileCount counts every review row before filtering. For example, with three
                // rows of which one is a media file, the attribute is 3 but the element has one
                // child.
                MediaProcessReviewNode = new XElement("WORKFLOWPROCESS_PROCESSREVIEWDETAILS",
                                                        new XAttribute("TotalFileCount", fileReviewNodes.XPathSelectElements("WORKFLOWPROCESS/WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS").Count()));

                foreach (XElement node in fileReviewNodes.XPathSelectElements("WORKFLOWPROCESS/WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS"))
                {
                    // Picks the NAME of the file whose FIELDNAME is FILEFORAPPROVAL within this
                    // review row.
                    fileMediaNodes = node.XPathSelectElement("FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']/NAME");
                     
                    annotationMethod = node.XPathSelectElement("ANNOTATIONMETHOD").Value;

                    // IsMediaFile decides from the tenant, file name and annotation method.
                    // Because each matching node already belongs to the loaded tree, LINQ to XML
                    // adds a copy of it to the new root.
                    if (ALCommon.IsMediaFile(TenantName, fileMediaNodes.Value, annotationMethod, ref file_path))
                    {
                        MediaProcessReviewNode.Add(node);
                    }
                }

                // With no media files this is just the root element carrying its count attribute,
                // and GenerateFLVs then loops over no rows.
                str_ProcessReviewDetails = MediaProcessReviewNode.ToString();
            }
            
            // Returns the search error text; the filtered review XML reaches the caller only
            // through the out parameter.
            return str_MediaFiles;
        }
    }
}
