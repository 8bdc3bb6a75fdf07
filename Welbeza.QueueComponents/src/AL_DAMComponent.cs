/*
 * Handles one media processor response message for the DAM queue. ProcessMessage passes the XML
 * through MediaRequestRouter.TransformResponseXML, reads the REQUEST header and job details into
 * fields, and picks one handler from the job handler and the request generator. Two writers turn
 * the OUTPUTXML into a FILECONVERTEROUTPUT.XML file in the job's output folder, adding the request
 * token and any error text. When the media processor is flagged as not on the same network, they
 * first pull the output files through FileTransferInfrastructure. Cataloger responses are instead
 * forwarded to the UPDATEASSETPROCESSOR through SendResponseToUpdateAssetProcess, or, for
 * intermediate files, turned into a JPG thumbnail request through CatalogerGenericQWrapper. The
 * helpers are reached only through ProcessMessage's dispatch and read the fields it fills, and
 * each step logs through AppendToClientLog when the registry switch allows it.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.XPath;
using System.Configuration;
using Welbeza.Services.MediaProcessor;
namespace Welbeza.QueueComponents
{
    /// <summary>
    /// Header and job values live in fields that each ProcessMessage call overwrites and that the
    /// helper methods read, so two calls on one instance are not independent of each other; a value
    /// left by one message can still be seen by the next if a read fails.
    /// </summary>
    public class AL_DAMComponent : ALQueueComponent
    {
        #region Variable declaration
        /// <summary>
        /// Numeric forms of the header's USERID and SESSIONID, parsed with ulong.Parse in
        /// ProcessMessage; they are used only for the session info of the thumbnail request.
        /// </summary>
        private ulong ul_UserID;
        private ulong ul_SessionID;
        /// <summary>
        /// Header values kept as strings; ProcessMessage overwrites them for each message, and they
        /// are passed to MediaRequestRouter and FileTransferInfrastructure. Before the first
        /// message has been read they are null.
        /// </summary>
        private string str_TenantName;
        private string str_UserID;
        private string str_Language;

        private string str_SessionID;
        /// <summary>
        /// Set by each output method from REQUESTHEADER/REQUESTSTATUS before it decides whether to
        /// act; ProcessCatalogerRequest also passes it on as the status of the forwarded response.
        /// </summary>
        private string str_JobStatus;
        /// <summary>
        /// Return value of FileTransferInfrastructure.GetFile, where a non-empty value marks the
        /// transfer as failed. GenrateOutputXML and GenrateOutputXMLForIllustratorCS3 clear it when
        /// they start.
        /// </summary>
        private string ErrorXML;
        /// <summary>
        /// The JOBHANDLER value exactly as read; ProcessMessage upper-cases a copy for the
        /// dispatch, while the raw value names the log file.
        /// </summary>
        private string str_JobHandler;
        /// <summary>
        /// Starts as DAM and is replaced by each header's SOLUTIONNAME, so the first router built
        /// in ProcessMessage, before any header has been read, gets DAM.
        /// </summary>
        private string str_SolutionName = "DAM";
        /// <summary>
        /// JOBTYPE from the job details; a value of GETINFO, compared without case, skips the file
        /// transfer in GenrateOutputXML and ProcessCatalogerRequest.
        /// </summary>
        private string JobType;
        /// <summary>
        /// Inserted as the REQUESTTOKEN element wherever a FILECONVERTEROUTPUT result is rebuilt
        /// here; when it is null it concatenates as empty text, giving an empty REQUESTTOKEN
        /// element.
        /// </summary>
        private string RequestToken;
        /// <summary>
        /// Header REQUESTID, used in log lines and passed with the UPDATEASSETPROCESSOR request; if
        /// ProcessMessage fails before reading it, the end log line shows the previous message's
        /// ID.
        /// </summary>
        private string RequestID;
        /// <summary>
        /// Full path of the log file, set in ProcessMessage from the installation folder and the
        /// job handler. AppendToClientLog writes here, so log lines written before it is set go to
        /// the previous message's file, or are dropped while it is still null.
        /// </summary>
        private string str_LogFilePath;
        private string MediaProcessorOnSameNetwork;
        /// <summary>
        /// Set by SetExtraInformation from JOBDETAILS/DESTINATIONFILEPATH and used as the
        /// thumbnail's DstName; a failed read leaves the previous message's value in place.
        /// </summary>
        private string DestinationName;
        #endregion "Variable declaration class level"

        #region Public Methods
        /// <summary>
        /// Handles one response: the header and job fields are refreshed from the message, then the
        /// handler and the generator select at most one output method. Exceptions from the steps in
        /// the try, including those the helpers let through, are logged here and not rethrown.
        /// </summary>
        public override void ProcessMessage(string MediaResponseXML)
        {
            XPathDocument XpathDoc_Response = null;
            XPathNavigator XpNav_Response = null;
            string str_RequesteGenerator = null;
            string str_IsIntermediateFile = null;
            try
            {
                // The router is built from the field values left by the previous message, or null
                // and DAM on the first call, because the header of this message is parsed only
                // after the transform.
                MediaRequestRouter objMediaRequestRouter = new MediaRequestRouter(str_TenantName, str_UserID, str_SessionID, str_Language, str_SolutionName);
                // TransformResponseXML receives the text by reference, and only the text it leaves
                // behind is parsed below.
                objMediaRequestRouter.TransformResponseXML(ref MediaResponseXML);

                XpathDoc_Response = new XPathDocument(new StringReader(MediaResponseXML));
                // All later paths are relative to the REQUEST root; if that root is missing, the
                // navigator is null and the first read below throws into the catch.
                XpNav_Response = XpathDoc_Response.CreateNavigator().SelectSingleNode("/REQUEST");

                // These header and job nodes are required: a missing one gives a
                // NullReferenceException on .Value, which ends processing in the catch before any
                // dispatch.
                str_TenantName = XpNav_Response.SelectSingleNode("REQUESTHEADER/TENANTNAME").Value;
                
                str_UserID = XpNav_Response.SelectSingleNode("REQUESTHEADER/USERID").Value;
                // ulong.Parse accepts only an unsigned decimal such as 1024; a negative, empty or
                // too-large ID throws and stops the message here.
                ul_UserID = ulong.Parse(str_UserID);
                
                str_SessionID = XpNav_Response.SelectSingleNode("REQUESTHEADER/SESSIONID").Value;
                ul_SessionID = ulong.Parse(str_SessionID);

                str_Language = XpNav_Response.SelectSingleNode("REQUESTHEADER/LANGUAGE").Value;
                
                str_SolutionName = XpNav_Response.SelectSingleNode("REQUESTHEADER/SOLUTIONNAME").Value;

                str_JobHandler = XpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBHANDLER").Value;

                str_RequesteGenerator = XpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/REQUESTGENERATOR").Value;
                // Upper-casing here lets the generator cases below match input in any case, so
                // both cataloger and CATALOGER reach the cataloger branch.
                str_RequesteGenerator = str_RequesteGenerator.ToUpper();

                JobType = XpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBTYPE").Value;


                // REQUESTTOKEN is optional; the field is reset first, so a message without it
                // gets an empty token and not the previous message's.
                RequestToken = null;
                if (XpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/REQUESTTOKEN") != null)
                {
                    RequestToken = XpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/REQUESTTOKEN").Value;
                }

                RequestID = XpNav_Response.SelectSingleNode("REQUESTHEADER/REQUESTID").Value;

                // ISINTERMIDIATEFILE is optional; when it is absent, the local stays null and the
                // CATALOGER case below treats it as not TRUE.
                if (XpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/ISINTERMIDIATEFILE") != null)
                {
                    str_IsIntermediateFile = XpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/ISINTERMIDIATEFILE").Value;
                }

                // The log folder is created when it does not exist yet, so the appends in
                // AppendToClientLog do not fail for a missing folder.
                str_LogFilePath = ALCommon.GetInstallationDir() + @"Logs\QueueComponents";
                if (!Directory.Exists(str_LogFilePath))
                {
                    Directory.CreateDirectory(str_LogFilePath);
                }
                // For a handler of ImageProcessor this gives
                // ...\Logs\QueueComponents\ImageProcessor_Response_Log.txt; the handler is used as
                // read, not upper-cased.
                str_LogFilePath = str_LogFilePath + @"\" + str_JobHandler + "_Response_Log.txt";

                // This is the first log line that can reach this message's file, since
                // AppendToClientLog depends on the path set just above.
                AppendToClientLog("Start ProcessMessage. RequestID: " + RequestID);
                // For example, a handler of ImageProcessor with a generator of cataloger becomes
                // IMAGEPROCESSOR and CATALOGER and goes to GenrateOutputXMLForIllustratorCS3,
                // while any other handler with CATALOGER goes to the cataloger branch of the
                // default case.
                switch (str_JobHandler.ToUpper())
                {
                    case "ILLUSTRATOR":
                    case "MSOFFICEPROCESSOR":
                    case "IMAGEPROCESSOR":
                        {
                            // With these three handlers only CATALOGER, OTHER and DYNAMICRENDERING
                            // are handled; UPLOADRENDITION and any other generator leave the
                            // switch with no output.
                            switch (str_RequesteGenerator)
                            {
                                case "CATALOGER":
                                case "OTHER":
                                case "DYNAMICRENDERING":
                                    this.GenrateOutputXMLForIllustratorCS3(XpNav_Response, str_RequesteGenerator);
                                    break;
                            }
                            break;
                        }

                    // Every other handler value, including an empty one, comes here.
                    default:
                        {
                            switch (str_RequesteGenerator)
                            {
                                case "UPLOADRENDITION":
                                case "OTHER":
                                case "DYNAMICRENDERING":
                                    this.GenrateOutputXML(XpNav_Response, str_RequesteGenerator);
                                    break;
                                // A CATALOGER response goes to the thumbnail path when
                                // ISINTERMIDIATEFILE is TRUE in any case, and otherwise to
                                // ProcessCatalogerRequest, which forwards the response instead of
                                // writing a file.
                                case "CATALOGER":

                                    if (string.Compare(str_IsIntermediateFile, "TRUE", true) == 0)
                                    {
                                        this.GenerareThumbnailFromIntermediateFile(XpNav_Response);
                                    }
                                    else
                                    {
                                        this.ProcessCatalogerRequest(XpNav_Response, str_RequesteGenerator);
                                    }
                                    break;
                            }

                            break;
                        }
                }

                // Set only when every step above finished without an exception; a failed message
                // leaves the base class flag as it was.
                IntitializationRequired = false;
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is not rethrown, so control reaches
                // the end log line below.
                this.AppendToClientLog("ProcessMessage. Exception: " + ex.Message);
            }
            finally
            {
            }
            this.AppendToClientLog("End ProcessMessage. RequestID: " + RequestID);
        }


        /// <summary>
        /// Writes FILECONVERTEROUTPUT.XML for a finished or failed job. For DONE it may first pull
        /// the output files through MTOM transfer, then writes the OUTPUTXML content with the
        /// request token and any transfer error; for ERROR it writes the response's own error text.
        /// </summary>
        private void GenrateOutputXML(XPathNavigator xpNav_Response, string str_RequesteGenerator)
        {
            XPathNavigator XpNav_OutputXML = null;
            string str_JobPath = null;
            string ResultFilePath = null;
            XPathNavigator xpNav_ISMEDIAPROCESSORONSAMENETWORK = null;
            bool UseMTOMForFileTransfer = false;
            string str_NETWORKPATH = null;
            string str_ReplacablePath = null;
            string str_FilePath = null;
            string tempOutPutDestFilePath = null;
            XPathNodeIterator XPathNodeIterator_Output = null;
            FileTransferInfrastructure objFileTransferInfrastructure = null;
            // Status text that ends up in ERRORXML; it stays Success unless the transfer reports
            // an error or the ERROR branch copies the response's ERRORXML.
            string MTOM_TFS_ERR = "Success";
            String OutputFolderPath;
            String OutputXML;
            ErrorXML = null;

            try
            {
                this.str_JobStatus = xpNav_Response.SelectSingleNode("REQUESTHEADER/REQUESTSTATUS").Value;
                this.AppendToClientLog("GenrateOutputXML. JobStatus: " + str_JobStatus);

                // Only IN PROGRESS returns early here; any other status that is not DONE, such as
                // ERROR, goes on to the steps below.
                if (string.Compare(str_JobStatus, "DONE", true) != 0)
                {
                    if (string.Compare(str_JobStatus, "IN PROGRESS", true) == 0)
                    {
                        return;
                    }
                }

                // MTOM transfer is used only when ISMEDIAPROCESSORONSAMENETWORK is present and
                // equals FALSE in any case; a missing flag or any other value leaves the files
                // where they are.
                xpNav_ISMEDIAPROCESSORONSAMENETWORK = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/ISMEDIAPROCESSORONSAMENETWORK");
                if (xpNav_ISMEDIAPROCESSORONSAMENETWORK != null)
                {
                    if (string.Compare(xpNav_ISMEDIAPROCESSORONSAMENETWORK.Value, "FALSE", true) == 0)
                    {
                        UseMTOMForFileTransfer = true;
                    }
                }
                this.AppendToClientLog("GenrateOutputXML UseMTOMForFileTransfer: " + UseMTOMForFileTransfer.ToString());

                // JOBPATH and both FILEPATH nodes are required even when no transfer happens; a
                // missing one throws before OUTPUTXML is looked up, so the catch then neither logs
                // nor writes.
                str_JobPath = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPATH").Value;
                str_ReplacablePath = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/FILEPATH/REPLACEABLEPATH").Value;
                str_NETWORKPATH = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/FILEPATH/NETWORKPATH").Value;

                // OUTPUTFOLDERPATH, when present, takes the place of JOBPATH as the folder for the
                // result, so D:\out gives D:\out\FILECONVERTEROUTPUT.XML.
                if (xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/OUTPUTFOLDERPATH") != null)
                {
                    OutputFolderPath = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/OUTPUTFOLDERPATH").Value;
                }
                else
                {
                    OutputFolderPath = str_JobPath;
                }

                ResultFilePath = OutputFolderPath + @"\FILECONVERTEROUTPUT.XML";

                // ResultFilePath is always set before this lookup, so wherever XpNav_OutputXML is
                // non-null, including in the catch, a result path exists.
                XpNav_OutputXML = xpNav_Response.SelectSingleNode("OUTPUTXML");

                // The switch matches only the exact texts DONE and ERROR; any other status writes
                // no result file.
                switch (str_JobStatus)
                {
                    case "DONE":

                        if (XpNav_OutputXML != null)
                        {
                            if (UseMTOMForFileTransfer)
                            {
                                // GETINFO jobs skip the transfer, as do responses on the same
                                // network; for them only the OUTPUTXML text is rewritten.
                                if (string.Compare(JobType, "GETINFO", true) != 0)
                                {
                                    StringBuilder stbFileCollection = new StringBuilder(500);
                                    // Each OUTPUT element becomes one FILE entry, with its path,
                                    // name and destination, in the FILECOLLECTION passed to
                                    // GetFile.
                                    XPathNodeIterator_Output = XpNav_OutputXML.Select("FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT");
                                    stbFileCollection.AppendFormat("{0}", "<FILECOLLECTION>");
                                    foreach (XPathNavigator navOutput in XPathNodeIterator_Output)
                                    {
                                        str_FilePath = navOutput.GetAttribute("FILENAME", "");
                                        // The network prefix is swapped for the replaceable one;
                                        // with NETWORKPATH \\srv\share and REPLACEABLEPATH
                                        // D:\share, \\srv\share\job\a.jpg becomes
                                        // D:\share\job\a.jpg and NAME becomes a.jpg. An empty
                                        // NETWORKPATH makes String.Replace throw.
                                        str_FilePath = str_FilePath.Replace(str_NETWORKPATH, str_ReplacablePath);
                                        // The destination comes from the DESTINATIONFILENAME
                                        // attribute; GetAttribute returns an empty string when
                                        // that attribute is absent.
                                        tempOutPutDestFilePath = navOutput.GetAttribute("DESTINATIONFILENAME", "");
                                        // Each value passes through
                                        // ALCommon.TrimAndReplaceSpecialChars before being placed
                                        // in the markup; the tabs, spaces and line breaks are only
                                        // whitespace inside the FILE element.
                                        stbFileCollection.AppendFormat("<FILE>\t\t                                            \r\n\t" +
                                                "                                                            <PATH>{0}</PATH>\t" +
                                                "\r\n                                                                <NAME>{1}</NAME>\t" +
                                                "                                            \r\n\t" +
                                                "                                                            <DESTINATIONPATH>{2}</DESTINATIONPATH>\r\n" +
                                                "                                                            </FILE>",
                                            ALCommon.TrimAndReplaceSpecialChars(str_FilePath), ALCommon.TrimAndReplaceSpecialChars(Path.GetFileName(str_FilePath)), ALCommon.TrimAndReplaceSpecialChars(tempOutPutDestFilePath));
                                    }
                                    stbFileCollection.AppendFormat("{0}", "</FILECOLLECTION>");

                                    string strFileCollection;
                                    strFileCollection = stbFileCollection.ToString();

                                    objFileTransferInfrastructure = new FileTransferInfrastructure(str_SessionID, str_UserID, str_TenantName, str_Language);

                                    // The transfer service name comes from the ALMTOMWS app
                                    // setting, which ConfigurationManager returns as null when the
                                    // key is missing.
                                    objFileTransferInfrastructure.FileTransferServiceName = ConfigurationManager.AppSettings["ALMTOMWS"];

                                    // GetFile takes the collection by reference; a null or empty
                                    // return counts as success, and anything else as a transfer
                                    // error.
                                    ErrorXML = objFileTransferInfrastructure.GetFile(ref strFileCollection);



                                    if (string.IsNullOrEmpty(ErrorXML) == false)
                                    {
                                        MTOM_TFS_ERR = "Error in transfering files to output folder";

                                    }

                                    this.AppendToClientLog("GenrateOutputXML GetFile - ErrorXML: " + ErrorXML);
                                }

                                this.AppendToClientLog("GenrateOutputXML Success");

                            }

                            // ErrorXML is cleared at the start of this method, so only a transfer
                            // error of this message marks the job as failed.
                            if (string.IsNullOrEmpty(ErrorXML) == false)
                            {
                                // With a token of T1, the text
                                // <FILECONVERTEROUTPUT><OUTPUTLIST/></FILECONVERTEROUTPUT> becomes
                                // <FILECONVERTEROUTPUT><REQUESTTOKEN>T1</REQUESTTOKEN><ERRORXML>…</ERRORXML><OUTPUTLIST/></FILECONVERTEROUTPUT>;
                                // only a start tag with no attributes matches the Replace.
                                OutputXML = XpNav_OutputXML.InnerXml.Replace("<FILECONVERTEROUTPUT>",
                                    "<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken +
                                    "</REQUESTTOKEN><ERRORXML>" + ALCommon.TrimAndReplaceSpecialChars(MTOM_TFS_ERR) + "</ERRORXML>");
                            }
                            else
                            {
                                // Without a transfer error only the token is added, so the example
                                // above becomes
                                // <FILECONVERTEROUTPUT><REQUESTTOKEN>T1</REQUESTTOKEN><OUTPUTLIST/></FILECONVERTEROUTPUT>.
                                OutputXML = XpNav_OutputXML.InnerXml.Replace("<FILECONVERTEROUTPUT>",
                                    "<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken + "</REQUESTTOKEN>");
                            }

                            // WriteAllText creates or overwrites the file; the folder must already
                            // exist, or the write throws into the catch.
                            File.WriteAllText(ResultFilePath, OutputXML);
                        }


                        break;
                    // For a failed job the response's ERRORXML replaces the Success text, and a
                    // result file is written even when the response has no OUTPUTXML.
                    case "ERROR":
                        if (xpNav_Response.SelectSingleNode("ERRORXML") != null)
                        {
                            // InnerXml keeps any markup inside ERRORXML; it then goes through
                            // TrimAndReplaceSpecialChars like the other error texts.
                            MTOM_TFS_ERR = xpNav_Response.SelectSingleNode("ERRORXML").InnerXml;
                        }

                        // When a FILECONVERTEROUTPUT is present, which also means XpNav_OutputXML
                        // is non-null, the error is inserted into it; otherwise a minimal
                        // FILECONVERTEROUTPUT holding only the token and the error is written.
                        if (xpNav_Response.SelectSingleNode("OUTPUTXML/FILECONVERTEROUTPUT") != null)
                        {
                            OutputXML = XpNav_OutputXML.InnerXml.Replace("<FILECONVERTEROUTPUT>",
                                "<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken +
                                "</REQUESTTOKEN><ERRORXML>" + ALCommon.TrimAndReplaceSpecialChars(MTOM_TFS_ERR) + "</ERRORXML>");
                        }
                        else
                        {
                            OutputXML = "<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken +
                                "</REQUESTTOKEN><ERRORXML>" + ALCommon.TrimAndReplaceSpecialChars(MTOM_TFS_ERR) + "</ERRORXML></FILECONVERTEROUTPUT>";
                        }

                        File.WriteAllText(ResultFilePath, OutputXML);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Nothing is logged or written when the exception came before OUTPUTXML was looked
                // up or when the response has no OUTPUTXML; otherwise the exception message takes
                // the place of any status text.
                if (XpNav_OutputXML != null)
                {
                    this.AppendToClientLog("GenrateOutputXML.Exception: " + ex.Message);

                    if (xpNav_Response.SelectSingleNode("OUTPUTXML/FILECONVERTEROUTPUT") != null)
                    {
                        OutputXML = XpNav_OutputXML.InnerXml.Replace("<FILECONVERTEROUTPUT>",
                            "<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken +
                            "</REQUESTTOKEN><ERRORXML>" + ALCommon.TrimAndReplaceSpecialChars(ex.Message) + "</ERRORXML>");
                    }
                    else
                    {
                        OutputXML = "<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken +
                            "</REQUESTTOKEN><ERRORXML>" + ALCommon.TrimAndReplaceSpecialChars(ex.Message) + "</ERRORXML></FILECONVERTEROUTPUT>";
                    }

                    File.WriteAllText(ResultFilePath, OutputXML);
                }
            }
            finally
            {
                if (objFileTransferInfrastructure != null)
                {
                    objFileTransferInfrastructure = null;
                }
            }

            this.AppendToClientLog("End GenrateOutputXML. RequestID: " + RequestID);

        }

        /// <summary>
        /// Reads the EnableLog value under SOFTWARE\WELBEZA on every call and appends a line only
        /// when it is exactly 1. A line reads Date: D/M/YYYY Time: H:M:S:ms :- text, with no zero
        /// padding, so 9:05:07 appears as 9:5:7.
        /// </summary>
        private void AppendToClientLog(string LogContent)
        {
            string EnableLog; 
            EnableLog= ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "EnableLog");
            if (!string.IsNullOrEmpty(EnableLog) && string.Compare(EnableLog, "1") == 0)
            {
                
                StringBuilder stbLogContent = new StringBuilder(200);
                stbLogContent.AppendFormat("Date: {0}/{1}/{2} Time: {3}:{4}:{5}:{6} :-  {7} \r\n",
                    DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute,
                    DateTime.Now.Second, DateTime.Now.Millisecond, LogContent);

                // Write failures, including a null log path, are swallowed, so a logging problem
                // does not stop message processing.
                try
                {
                    File.AppendAllText(str_LogFilePath, stbLogContent.ToString());
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Writes FILECONVERTEROUTPUT.XML for the ILLUSTRATOR, MSOFFICEPROCESSOR and IMAGEPROCESSOR
        /// handlers, and only for DONE jobs. It reads its flags and file paths from other nodes
        /// than GenrateOutputXML, and with transfer it builds each destination from the output
        /// folder instead of a DESTINATIONFILENAME attribute.
        /// </summary>
        private void GenrateOutputXMLForIllustratorCS3(XPathNavigator xpNav_Response, string str_RequesteGenerator)
        {
            XPathNavigator XpNav_OutputXML = null;
            string str_JobPath = null;
            string ResultFilePath = null;
            XPathNavigator xpNav_ISMEDIAPROCESSORONSAMENETWORK = null;
            bool UseMTOMForFileTransfer = false;
            string str_NETWORKPATH = null;
            string str_ReplacablePath = null;
            string str_FilePath = null;
            string tempOutPutDestFilePath = null;
            XPathNodeIterator XPathNodeIterator_Output = null;
            FileTransferInfrastructure objFileTransferInfrastructure = null;
            string MTOM_TFS_ERR = "Success";
            // ErrorXML is cleared here, as in GenrateOutputXML, so the error branch below
            // reflects only this call.
            ErrorXML = null;
            string OutputFolderPath;
            string OutputXML;

            try
            {
                this.str_JobStatus = xpNav_Response.SelectSingleNode("REQUESTHEADER/REQUESTSTATUS").Value;
                // Unlike GenrateOutputXML, this method returns without writing for every status
                // other than DONE, ERROR included.
                if (string.Compare(str_JobStatus, "DONE", true) == 0)
                {
                    this.AppendToClientLog("GenrateOutputXML Jobstatus: Done");
                }

                else
                {
                    return;
                }

                // The network flag and OUTPUTFOLDERPATH are read under
                // JOBDETAILS/EXTRAINFORMATION, and FILEPATH under JOBDETAILS, not at the paths
                // GenrateOutputXML uses.
                xpNav_ISMEDIAPROCESSORONSAMENETWORK = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/EXTRAINFORMATION/ISMEDIAPROCESSORONSAMENETWORK");
                if (xpNav_ISMEDIAPROCESSORONSAMENETWORK != null)
                {
                    // The flag must equal FALSE exactly, in upper case; a lower-case false leaves
                    // the files where they are.
                    if (xpNav_ISMEDIAPROCESSORONSAMENETWORK.Value == "FALSE")
                    {
                        UseMTOMForFileTransfer = true;
                    }
                }
                this.AppendToClientLog("GenrateOutputXML UseMTOMForFileTransfer: " + UseMTOMForFileTransfer.ToString());

                str_JobPath = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPATH").Value;
                str_ReplacablePath = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/FILEPATH/REPLACEABLEPATH").Value;
                str_NETWORKPATH = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/FILEPATH/NETWORKPATH").Value;

                if (xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/EXTRAINFORMATION/OUTPUTFOLDERPATH") != null)
                {
                    OutputFolderPath = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/EXTRAINFORMATION/OUTPUTFOLDERPATH").Value;
                }

                else
                {
                    OutputFolderPath = str_JobPath;
                }

                ResultFilePath = OutputFolderPath + @"\FILECONVERTEROUTPUT.XML";

                XpNav_OutputXML = xpNav_Response.SelectSingleNode("OUTPUTXML");

                if (XpNav_OutputXML != null)
                {
                    // Without transfer, the OUTPUTXML is written with only the token added, since
                    // ErrorXML is still null from the start of this method.
                    if (UseMTOMForFileTransfer == false)
                    {
                        AppendStatustoOutputXml(XpNav_OutputXML.InnerXml, MTOM_TFS_ERR);

                        if (string.IsNullOrEmpty(ErrorXML) == false)
                        {
                            OutputXML = XpNav_OutputXML.InnerXml.Replace(@"<FILECONVERTEROUTPUT>",
                               @"<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken +
                               @"</REQUESTTOKEN><ERRORXML>" + ALCommon.TrimAndReplaceSpecialChars(MTOM_TFS_ERR) + @"</ERRORXML>");
                        }
                        else
                        {
                            OutputXML = XpNav_OutputXML.InnerXml.Replace(@"<FILECONVERTEROUTPUT>",
                                    "<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken + "</REQUESTTOKEN>");
                        }

                        File.WriteAllText(ResultFilePath, OutputXML);
                    }
                  else
                  { 
                        // With transfer there is no GETINFO exception here: every OUTPUT file goes
                        // into the collection.
                        StringBuilder stbFileCollection = new StringBuilder(500);
                         XPathNodeIterator_Output = XpNav_OutputXML.Select("FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT");
                         stbFileCollection.AppendFormat("{0}", "<FILECOLLECTION>");

                        foreach (XPathNavigator navOutput in XPathNodeIterator_Output)
                        {
                            str_FilePath = navOutput.GetAttribute("FILENAME", "");
                            str_FilePath = str_FilePath.Replace(str_NETWORKPATH, str_ReplacablePath);

                            // The destination is the output folder plus the source file name, so
                            // D:\share\job\a.jpg with the folder D:\out gives D:\out\a.jpg.
                            tempOutPutDestFilePath = OutputFolderPath + @"\" + System.IO.Path.GetFileName(str_FilePath);
                            
                            
                            
                            stbFileCollection.AppendFormat("<FILE>\t\t                                            \r\n\t" +
                                            "                                                            <PATH>{0}</PATH>\t" +
                                            "\r\n                                                                <NAME>{1}</NAME>\t" +
                                            "                                            \r\n\t" +
                                            "                                                            <DESTINATIONPATH>{2}</DESTINATIONPATH>\r\n" +
                                            "                                                            </FILE>",
                                            ALCommon.TrimAndReplaceSpecialChars(str_FilePath), ALCommon.TrimAndReplaceSpecialChars(Path.GetFileName(str_FilePath)), ALCommon.TrimAndReplaceSpecialChars(tempOutPutDestFilePath));


                        }
                        stbFileCollection.AppendFormat("{0}", "</FILECOLLECTION>");

                        string strFileCollection;
                        strFileCollection = stbFileCollection.ToString();

                        objFileTransferInfrastructure = new FileTransferInfrastructure(str_SessionID, str_UserID, str_TenantName, str_Language);

                        objFileTransferInfrastructure.FileTransferServiceName = ConfigurationManager.AppSettings["ALMTOMWS"];

                        this.AppendToClientLog("GenrateOutputXML FileTransferServiceName: " + objFileTransferInfrastructure.FileTransferServiceName);

                        // As in GenrateOutputXML, a null or empty return means the files were
                        // transferred.
                        ErrorXML = objFileTransferInfrastructure.GetFile(ref strFileCollection);

                        if (string.IsNullOrEmpty(ErrorXML) == false)
                        {
                            MTOM_TFS_ERR = "Error in transfering files to output folder";
                        }

                        this.AppendToClientLog("GenrateOutputXML GetFile - ErrorXML: " + ErrorXML);

                        if (string.IsNullOrEmpty(ErrorXML) == false)
                        {
                            OutputXML = XpNav_OutputXML.InnerXml.Replace(@"<FILECONVERTEROUTPUT>",
                             @"<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken +
                             @"</REQUESTTOKEN><ERRORXML>" + ALCommon.TrimAndReplaceSpecialChars(MTOM_TFS_ERR) + @"</ERRORXML>");
                        }
                        else
                        {
                            OutputXML = XpNav_OutputXML.InnerXml.Replace(@"<FILECONVERTEROUTPUT>",
                                    "<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken + "</REQUESTTOKEN>");
                        }

                        // The result is written whether or not the transfer failed; a failure
                        // shows only as the ERRORXML element inside it.
                        File.WriteAllText(ResultFilePath, OutputXML);


                        this.AppendToClientLog("GenrateOutputXML Success");
                    }
                }

            }
            catch (Exception ex)
            {

                // As in GenrateOutputXML, an exception raised before OUTPUTXML was found is
                // neither logged nor written.
                if (XpNav_OutputXML != null)
                {
                    this.AppendToClientLog("GenrateOutputXML Exception occured:" + ex.Message);

                    AppendStatustoOutputXml(XpNav_OutputXML.InnerXml, "Exception occured: " + ex.Message);

                    // ErrorXML is non-empty for any exception message, so the error branch is
                    // taken and writes the exception text.
                    ErrorXML = Convert.ToString(ex.Message);

                    if (string.IsNullOrEmpty(ErrorXML) == false)
                    {
                        OutputXML = XpNav_OutputXML.InnerXml.Replace(@"<FILECONVERTEROUTPUT>",
                        @"<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken +
                        @"</REQUESTTOKEN><ERRORXML>" + ALCommon.TrimAndReplaceSpecialChars(ErrorXML) + @"</ERRORXML>");
                    }
                    else
                    {
                        OutputXML = XpNav_OutputXML.InnerXml.Replace(@"<FILECONVERTEROUTPUT>",
                                    "<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken + "</REQUESTTOKEN>");
                    }

                    File.WriteAllText(ResultFilePath, OutputXML);

                }

            }
            finally
            {
                if (objFileTransferInfrastructure != null)
                {
                    objFileTransferInfrastructure = null;
                }
            }
        }

        /// <summary>
        /// Inserts an ErrorMessage attribute before the first "&gt;" in the text; for
        /// "&lt;A&gt;&lt;B/&gt;&lt;/A&gt;" and "x" the result is "&lt;A
        /// ErrorMessage=\"x\"&gt;&lt;B/&gt;&lt;/A&gt;". A text without "&gt;" is returned as it is,
        /// and quotes in the message are not escaped.
        /// </summary>
        private string AppendStatustoOutputXml(string OutputXml,string ErrorMessage)
        {
            string tempModifiedOutputXml = null;
            // The message is placed between double quotes as it stands.
            string strErrorMessage = " ErrorMessage=\"" + ErrorMessage + "\"";

            tempModifiedOutputXml = OutputXml;
            // Only the first > counts, so the attribute always lands in the first tag of the text.
            if (tempModifiedOutputXml.IndexOf(">") >= 0)
            {
                tempModifiedOutputXml = tempModifiedOutputXml.Insert(tempModifiedOutputXml.IndexOf(">"), strErrorMessage);
            }
            return tempModifiedOutputXml;

        }

        /// <summary>
        /// Handles a cataloger response that is not an intermediate file. After the same status,
        /// flag and transfer steps as GenrateOutputXML, it forwards the response to
        /// SendResponseToUpdateAssetProcess instead of writing a result file.
        /// </summary>
        private void ProcessCatalogerRequest(XPathNavigator xpNav_Response, string str_RequesteGenerator)
        {
            XPathNavigator XpNav_OutputXML = null;
            string str_JobPath = null;
            string ResultFilePath = null;
            XPathNavigator xpNav_ISMEDIAPROCESSORONSAMENETWORK = null;
            bool UseMTOMForFileTransfer = false;
            string str_NETWORKPATH = null;
            string str_ReplacablePath = null;
            string str_FilePath = null;
            string tempOutPutDestFilePath = null;
            XPathNodeIterator XPathNodeIterator_Output = null;
            FileTransferInfrastructure objFileTransferInfrastructure = null;
            string MTOM_TFS_ERR = "Success";
            string ActualResponse = null;
            string _outputFolderPath;
            XPathNavigator _xpNavExtraInformation = null;


            try
            {
                this.str_JobStatus = xpNav_Response.SelectSingleNode("REQUESTHEADER/REQUESTSTATUS").Value;

                this.AppendToClientLog("ProcessCatalogerRequest. JobStatus: " + str_JobStatus);

                // As in GenrateOutputXML, only IN PROGRESS returns early; other statuses continue.
                if (string.Compare(str_JobStatus, "DONE", true) != 0)
                {
                    if (string.Compare(str_JobStatus, "IN PROGRESS", true) == 0)
                    {
                        return;
                    }
                }

                // Same rule as GenrateOutputXML: a present flag equal to FALSE in any case turns
                // on the transfer.
                xpNav_ISMEDIAPROCESSORONSAMENETWORK = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/ISMEDIAPROCESSORONSAMENETWORK");
                if (xpNav_ISMEDIAPROCESSORONSAMENETWORK != null)
                {
                    if (string.Compare(xpNav_ISMEDIAPROCESSORONSAMENETWORK.Value, "FALSE", true) == 0)
                    {
                        UseMTOMForFileTransfer = true;
                    }
                }
                this.AppendToClientLog("ProcessCatalogerRequest UseMTOMForFileTransfer: " + UseMTOMForFileTransfer.ToString());

                // These required nodes throw when missing, before OUTPUTXML is looked up, so the
                // catch then neither logs nor sends.
                str_JobPath = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPATH").Value;
                str_ReplacablePath = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/FILEPATH/REPLACEABLEPATH").Value;
                str_NETWORKPATH = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/FILEPATH/NETWORKPATH").Value;

                if (xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/OUTPUTFOLDERPATH") != null)
                {
                    _outputFolderPath = xpNav_Response.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/OUTPUTFOLDERPATH").Value;
                }

                else
                {
                    _outputFolderPath = str_JobPath;
                }

                ResultFilePath = _outputFolderPath + @"\FILECONVERTEROUTPUT.XML";

                XpNav_OutputXML = xpNav_Response.SelectSingleNode("OUTPUTXML");

                // Only DONE and ERROR, in exact upper case, set ActualResponse; other statuses,
                // and DONE without OUTPUTXML, leave it null so that nothing is sent.
                switch (str_JobStatus)
                {
                    case "DONE":

                        if (XpNav_OutputXML != null)
                        {
                            if (UseMTOMForFileTransfer)
                            {
                                // GETINFO jobs and same-network responses skip the transfer, and
                                // the response is forwarded as received.
                                if (string.Compare(JobType, "GETINFO", true) != 0)
                                {
                                    StringBuilder stbFileCollection = new StringBuilder(500);
                                    XPathNodeIterator_Output = XpNav_OutputXML.Select("FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT");
                                    stbFileCollection.AppendFormat("{0}", "<FILECOLLECTION>");
                                    foreach (XPathNavigator navOutput in XPathNodeIterator_Output)
                                    {
                                        str_FilePath = navOutput.GetAttribute("FILENAME", "");
                                        str_FilePath = str_FilePath.Replace(str_NETWORKPATH, str_ReplacablePath);
                                        tempOutPutDestFilePath = navOutput.GetAttribute("DESTINATIONFILENAME", "");
                                        stbFileCollection.AppendFormat("<FILE>\t\t                                            \r\n\t" +
                                                "                                                            <PATH>{0}</PATH>\t" +
                                                "\r\n                                                                <NAME>{1}</NAME>\t" +
                                                "                                            \r\n\t" +
                                                "                                                            <DESTINATIONPATH>{2}</DESTINATIONPATH>\r\n" +
                                                "                                                            </FILE>",
                                            ALCommon.TrimAndReplaceSpecialChars(str_FilePath), ALCommon.TrimAndReplaceSpecialChars(Path.GetFileName(str_FilePath)), ALCommon.TrimAndReplaceSpecialChars(tempOutPutDestFilePath));
                                    }
                                    stbFileCollection.AppendFormat("{0}", "</FILECOLLECTION>");

                                    string strFileCollection;
                                    strFileCollection = stbFileCollection.ToString();

                                    objFileTransferInfrastructure = new FileTransferInfrastructure(str_SessionID, str_UserID, str_TenantName, str_Language);

                                    objFileTransferInfrastructure.FileTransferServiceName = ConfigurationManager.AppSettings["ALMTOMWS"];

                                    // A null or empty return means success; otherwise MTOM_TFS_ERR
                                    // switches to the transfer error text, which decides what is
                                    // forwarded below.
                                    ErrorXML = objFileTransferInfrastructure.GetFile(ref strFileCollection);

                                    if (string.IsNullOrEmpty(ErrorXML) == false)
                                    {
                                        MTOM_TFS_ERR = "Error in transfering files to output folder";
                                    }

                                    this.AppendToClientLog("ProcessCatalogerRequest GetFile - ErrorXML: " + ErrorXML);
                                }

                                this.AppendToClientLog("ProcessCatalogerRequest Success");

                            }
                            // The whole response is forwarded, not just the output, so the router
                            // can read the EXTRAINFORMATION from it; after a failed transfer the
                            // transfer error is forwarded in place of the output.
                            ActualResponse = xpNav_Response.OuterXml;
                            if (MTOM_TFS_ERR != "Success")
                            {
                                // After a failed transfer the forwarded text becomes
                                // <ERRORXML>…</ERRORXML> followed by the response's
                                // <EXTRAINFORMATION> element, with no OUTPUTXML, so the send step
                                // falls back to the error.
                                ActualResponse = "<ERRORXML>" + ALCommon.TrimAndReplaceSpecialChars(MTOM_TFS_ERR) + "</ERRORXML>" + xpNav_Response.SelectSingleNode("EXTRAINFORMATION").OuterXml;
                            }

                        }

                        break;
                    case "ERROR":
                        if (xpNav_Response.SelectSingleNode("ERRORXML") != null)
                        {
                            MTOM_TFS_ERR = xpNav_Response.SelectSingleNode("ERRORXML").InnerXml;
                        }

                        // For ERROR the full response, its own ERRORXML included, is forwarded
                        // unchanged.
                        ActualResponse = xpNav_Response.OuterXml;
                        break;
                }

                // A null or empty response means nothing matched above, and no request is sent.
                if (!string.IsNullOrEmpty(ActualResponse))
                {
                    SendResponseToUpdateAssetProcess(str_JobStatus, ActualResponse);
                }
            }
            catch (Exception ex)
            {
                // After an exception, once OUTPUTXML was found, a FILECONVERTEROUTPUT carrying the
                // exception message is built and sent, so the update asset step still receives the
                // failure.
                if (XpNav_OutputXML != null)
                {
                    this.AppendToClientLog("ProcessCatalogerRequest.Exception: " + ex.Message);
                    this.AppendToClientLog("ProcessCatalogerRequest.Exception Stack Trace: " + ex.StackTrace);

                    if (xpNav_Response.SelectSingleNode("OUTPUTXML/FILECONVERTEROUTPUT") != null)
                    {
                        ActualResponse = XpNav_OutputXML.InnerXml.Replace(@"<FILECONVERTEROUTPUT>",
                            @"<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken +
                            @"</REQUESTTOKEN><ERRORXML>" + ALCommon.TrimAndReplaceSpecialChars(ex.Message) + @"</ERRORXML>");
                    }
                    else
                    {
                        ActualResponse = @"<FILECONVERTEROUTPUT><REQUESTTOKEN>" + RequestToken +
                           @"</REQUESTTOKEN><ERRORXML>" + ALCommon.TrimAndReplaceSpecialChars(ex.Message.ToString()) +
                           @"</ERRORXML></FILECONVERTEROUTPUT>";
                    }
                    // The EXTRAINFORMATION element is placed inside FILECONVERTEROUTPUT, only when
                    // it has content, so it travels in the same string.
                    _xpNavExtraInformation = xpNav_Response.SelectSingleNode("EXTRAINFORMATION");
                    if (_xpNavExtraInformation != null)
                    {
                        if (!string.IsNullOrEmpty(_xpNavExtraInformation.InnerXml))
                        {
                            ActualResponse = ActualResponse.Replace(@"</FILECONVERTEROUTPUT>", _xpNavExtraInformation.OuterXml + @"</FILECONVERTEROUTPUT>");
                        }

                    }
                    // The router calls in SendResponseToUpdateAssetProcess run inside its own try
                    // and catch, so a send failure there is logged and not thrown back out of this
                    // catch.
                    SendResponseToUpdateAssetProcess(str_JobStatus, ActualResponse);
                }
            }
            finally
            {
                if (objFileTransferInfrastructure != null)
                {
                    objFileTransferInfrastructure = null;
                }
            }

            this.AppendToClientLog("End ProcessCatalogerRequest. RequestID: " + RequestID);

        }
        /// <summary>
        /// After generating thumbnails/proxies, 
        /// this method sends the response generated by cataloger to enable downstream solutions like AssetManagement,
        /// to update the asset with metadata, so that it is indexed.
        /// </summary>
        private void SendResponseToUpdateAssetProcess(string JobStatus, string ResponseXML)
        {
            MediaRequestRouter objMediaRequestRouter = null;
            string ProcessStatus = null;
            string _extraInformation = null;
            string _outputXml = null;
            this.AppendToClientLog("Send Response to Update Asset Process Started. RequestID: " + RequestID);

            try
            {
                // Built after ProcessMessage has read the header, so this router gets the current
                // message's tenant, user, session, language and solution.
                objMediaRequestRouter = new MediaRequestRouter(str_TenantName, str_UserID, str_SessionID, str_Language, str_SolutionName);
                // The OUTPUTXML tags are passed to ALCommon.GetInnerValue; when it returns null or
                // empty, the value it gives for the ERRORXML tags is wrapped in a new ERRORXML
                // element and sent instead.
                _outputXml = ALCommon.GetInnerValue(ref ResponseXML, "<OUTPUTXML>", "</OUTPUTXML>");
                if (string.IsNullOrEmpty(_outputXml))
                {
                    _outputXml = String.Format("<ERRORXML>{0}</ERRORXML>", ALCommon.GetInnerValue(ref ResponseXML, "<ERRORXML>", "</ERRORXML>"));
                }
                // The EXTRAINFORMATION value is passed on separately, as the last argument of
                // SendRequestToMediaProcessor.
                _extraInformation = ALCommon.GetInnerValue(ref ResponseXML, "<EXTRAINFORMATION>", "</EXTRAINFORMATION>");
                // The UPDATEASSETPROCESSOR handler name selects the target of this request; a
                // non-empty return is treated as an error and is only logged.
                ProcessStatus = objMediaRequestRouter.SendRequestToMediaProcessor(_outputXml, "UPDATEASSETPROCESSOR", RequestID, _extraInformation);
                
                if (string.IsNullOrEmpty(ProcessStatus) == false)
                {
                    this.AppendToClientLog("SendResponseToUpdateAssetProcess: Error occured while SendRequestToMediaProcessor (UPDATEASSETPROCESSOR) " + ProcessStatus);
                }
            }
            catch (Exception ex)
            {
                this.AppendToClientLog("SendResponseToUpdateAssetProcess.Exception: " + ex.Message);
                this.AppendToClientLog("SendResponseToUpdateAssetProcess.Exception Stack Trace: " + ex.StackTrace);
            }
            this.AppendToClientLog("Send Response to Update Asset Process Completed. RequestID: " + RequestID);
        }

        /// <summary>
        /// Turns an intermediate cataloger file into a JPG thumbnail request. It takes the source
        /// file from the response, takes the size, DPI, depth and quality from the input file
        /// format, and rewrites the extra information so the follow-up request counts as an
        /// IMAGEPROCESSOR job that is not an intermediate file.
        /// </summary>
        private void GenerareThumbnailFromIntermediateFile(XPathNavigator xpNav_Response)
        {
            CatalogerGenericQWrapper objCatalogerGenericQWrapper = null;
            XPathNavigator xpNavRoot_ExtraInformation = null;
            string str_SourceFileName = null;
            Welbeza.Services.MediaProcessor.MediaProcessorHelper.FileAttributes objFileAttributes = null;
            XPathNavigator xpNav_GenerateIMCWithThumbnailFile = null;
            int DPI = 0;
            int depth = 0;
            int Height = 0;
            int Quality = 0;
            int Width = 0;
            string str_attribValue = null;

            // This method has no try block; exceptions here, such as a missing REQUESTSTATUS,
            // propagate to ProcessMessage's catch.
            this.str_JobStatus = xpNav_Response.SelectSingleNode("REQUESTHEADER/REQUESTSTATUS").Value;

            this.AppendToClientLog("GenerareThumbnailFromIntermediateFile. JobStatus: " + str_JobStatus);

            // DONE and ERROR, compared without case, go on; IN PROGRESS and any other status
            // return without a request.
            if (string.Compare(str_JobStatus, "DONE", true) != 0)
            {
                if (string.Compare(str_JobStatus, "IN PROGRESS", true) == 0)
                {
                    return;
                }

                if (string.Compare(str_JobStatus, "ERROR", true) != 0)
                {
                    return;
                }
            }

            StringBuilder stbErrorMessage = new StringBuilder(100);

            xpNavRoot_ExtraInformation = xpNav_Response.SelectSingleNode("EXTRAINFORMATION");

            // The destination is read before the optional network flag, so a message without the
            // flag still gets its own DestinationName; a message without a destination gets no
            // thumbnail.
            stbErrorMessage.Append(this.SetExtraInformation(xpNavRoot_ExtraInformation));
            // When EXTRAINFORMATION itself is missing, this check throws, and ProcessMessage's
            // catch logs the error.
            if (stbErrorMessage.Length > 0 && xpNavRoot_ExtraInformation.SelectSingleNode("JOBDETAILS/DESTINATIONFILEPATH") == null)
            {
                this.AppendToClientLog("GenerareThumbnailFromIntermediateFile. " + stbErrorMessage.ToString());
                return;
            }

            // The first OUTPUT of the output list names the source file; without one, the
            // FILEFORMAT of the input list is used, and that node must then exist or the call
            // throws.
            if (xpNav_Response.SelectSingleNode("OUTPUTXML/FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT") != null)
            {
                str_SourceFileName = xpNav_Response.SelectSingleNode("OUTPUTXML/FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT").GetAttribute("FILENAME", "");
            }
            else
            {
                str_SourceFileName = xpNav_Response.SelectSingleNode("INPUTXML/FILECONVERTER/OUTPUTLIST/OUTPUT/FILEFORMAT").GetAttribute("FILENAME", "");
            }

            // All five attributes are optional, and the node as a whole may be missing, leaving
            // every value at 0.
            xpNav_GenerateIMCWithThumbnailFile = xpNav_Response.SelectSingleNode("INPUTXML/FILECONVERTER/OUTPUTLIST/OUTPUT/FILEFORMAT");
            if (xpNav_GenerateIMCWithThumbnailFile != null)
            {
                str_attribValue = xpNav_GenerateIMCWithThumbnailFile.GetAttribute("DPI", "");
                // TryParse sets the value to 0 when it fails, so 72 gives 72, while an empty or
                // absent attribute gives 0.
                int.TryParse(str_attribValue, out DPI);

                str_attribValue = xpNav_GenerateIMCWithThumbnailFile.GetAttribute("HEIGHT", "");
                int.TryParse(str_attribValue, out Height);

                str_attribValue = xpNav_GenerateIMCWithThumbnailFile.GetAttribute("WIDTH", "");
                int.TryParse(str_attribValue, out Width);

                str_attribValue = xpNav_GenerateIMCWithThumbnailFile.GetAttribute("QUALITY", "");
                int.TryParse(str_attribValue, out Quality);

                str_attribValue = xpNav_GenerateIMCWithThumbnailFile.GetAttribute("DEPTH", "");
                int.TryParse(str_attribValue, out depth);
            }

            objFileAttributes = new Welbeza.Services.MediaProcessor.MediaProcessorHelper.FileAttributes();
            objFileAttributes.ActualFileName = str_SourceFileName;
            objFileAttributes.CurrentFileName = str_SourceFileName;
            objFileAttributes.DataForkName = "";
            // The thumbnail is always requested as JPG, named by the DESTINATIONFILEPATH that
            // SetExtraInformation stored.
            objFileAttributes.DstFormat = "JPG";
            objFileAttributes.DstName = DestinationName;
            objFileAttributes.DstDPI = DPI;
            objFileAttributes.DstDepth = depth;
            objFileAttributes.DstHeight = Height;
            objFileAttributes.DstQuality = Quality;
            objFileAttributes.DstWidth = Width;

            objFileAttributes.ExtraInformation = xpNavRoot_ExtraInformation.OuterXml;
            // DESTINATIONFILEPATH was found under EXTRAINFORMATION to get this far, so the element
            // has content and its closing tag exists for LastIndexOf.
            objFileAttributes.ExtraInformation = objFileAttributes.ExtraInformation.Insert(objFileAttributes.ExtraInformation.LastIndexOf("</EXTRAINFORMATION>"), "<APPLICATIONTYPE>IMAGEPROCESSOR</APPLICATIONTYPE>");
            // The match is on the exact upper-case TRUE; once it is flipped, a response carrying
            // this text back takes ProcessMessage's ProcessCatalogerRequest branch and not this
            // one.
            objFileAttributes.ExtraInformation = objFileAttributes.ExtraInformation.Replace("<ISINTERMIDIATEFILE>TRUE</ISINTERMIDIATEFILE>", "<ISINTERMIDIATEFILE>FALSE</ISINTERMIDIATEFILE>");
            // Dropping the JOBDETAILS tags lifts their children up one level, so
            // <EXTRAINFORMATION><JOBDETAILS><A/></JOBDETAILS></EXTRAINFORMATION> becomes
            // <EXTRAINFORMATION><A/><APPLICATIONTYPE>IMAGEPROCESSOR</APPLICATIONTYPE></EXTRAINFORMATION>.
            objFileAttributes.ExtraInformation = objFileAttributes.ExtraInformation.Replace("<JOBDETAILS>", "");
            objFileAttributes.ExtraInformation = objFileAttributes.ExtraInformation.Replace("</JOBDETAILS>", "");


            // The session uses the numeric IDs parsed in ProcessMessage, so this method relies on
            // that parse having run for the same message.
            Welbeza.Services.MediaProcessor.MediaProcessorHelper.SessionInfo objSessionInfo = new Welbeza.Services.MediaProcessor.MediaProcessorHelper.SessionInfo();
            objSessionInfo.SessionID = ul_SessionID;
            objSessionInfo.UserID = ul_UserID;
            objSessionInfo.TenantName = str_TenantName;
            objSessionInfo.Language = str_Language;

            objFileAttributes.SessionInfoObj = objSessionInfo;

            objCatalogerGenericQWrapper = new CatalogerGenericQWrapper();
            // The wrapper receives the finished attributes; this method returns nothing and writes
            // no result file of its own.
            objCatalogerGenericQWrapper.GenerateThumbnailFile(objFileAttributes);
        }


        /// <summary>
        /// Reads the media processor network flag and the destination file path from the extra information.
        /// </summary>
        /// <param name="xpNavRoot_ExtraInformation"></param>
        /// <returns>Error message</returns>
        private string SetExtraInformation(XPathNavigator xpNavRoot_ExtraInformation)
        {
            StringBuilder stbErrorMessage = new StringBuilder(100);

            try
            {
                // DestinationName is assigned first, so it keeps its new value when only the
                // network flag is missing; a missing node throws a NullReferenceException whose
                // message is returned.
                DestinationName = xpNavRoot_ExtraInformation.SelectSingleNode("JOBDETAILS/DESTINATIONFILEPATH").Value;
                MediaProcessorOnSameNetwork = xpNavRoot_ExtraInformation.SelectSingleNode("JOBDETAILS/ISMEDIAPROCESSORONSAMENETWORK").Value;

            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            // Null means both values were read from this message.
            return null;
        }

        #endregion "Public Methods"
    }
}
