/*
 * Sends one review file to a media conversion service, and moves relationship data between a
 * parent workflow and a subflow in both directions. CreateMediaProcessorJob_MultiFile works out a
 * conversion type from the file extension and creates a folder for the job. It copies the source
 * file into that folder through GetFile, builds a converter request XML and a JOBDETAILS envelope,
 * and passes both to MediaRequestRouter. TransferAssetsOnInitialisation and
 * TransferDataOnProcessCompletion follow one pattern. Each fetches an activity or process XML,
 * binds formal to actual parameters by SEQUENCENUMBER, reads each matched data field's
 * NAVIGATIONPATH into ParameterMap objects grouped in EntityFacetCollection entries, fills the
 * values with GetDataFieldValues, and writes them to the other side. Every step reports problems
 * through a string return value, with null meaning no step returned an error string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;

using System.Messaging;
using System.Web;
using System.Security.Cryptography;

using System.IO;
using System.Xml.XPath;

using System.Web.Services;
using System.Web.Services.Protocols;

using log4net;
using log4net.Config;

using Welbeza.Diagnostic;



using System.Xml.Linq;
using System.Collections.Specialized;
using Welbeza.Services.Engines;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// This class manages all the functions related to process.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Function to create the media processor job for the multiple file creation
        /// </summary>
        /// <param name="str_ProcessID"></param>
        /// <param name="xEle_ProcessDetails"></param>
        /// <returns></returns>
        public string CreateMediaProcessorJob_MultiFile(string str_ProcessID, XElement xEle_ProcessDetails, string str_TempFilePath)
        {

            // Two separate unique IDs are generated. ui64_LocalJobID names the job folder and is
            // sent as JOBID in the job details, while ui64_JobID is passed to the router as the
            // request id.
            ulong ui64_LocalJobID = 0;
            ulong ui64_JobID = 0;

            string str_PreviewFileName = null;
            string str_PreviewFileDisplayName = null;
            string str_Extention = null;
            // Holds the source file's extension after JPE or JPG become JPEG and TIF becomes TIFF.
            // It selects the media processor and becomes the extension of the copied input file.
            string str_AdobeTypeReporterError = null;
            // IsMediaProcessorRequired and GetJobPath first fill this with a base folder. It is
            // then replaced by the full job folder, which the video requests use as both JOBPATH
            // and LOGPATH.
            string str_GroupPath = null;
            string str_RequestType = null;

            string str_Result = string.Empty;
            
            // Receives the REVIEWFILEID value, which becomes the base name of the output file.
            string str_SplitPath = null;
            // Holds the job folder path. After the switch appends a file name it holds the output
            // file path; str_GroupPath keeps the folder-only copy.
            StringBuilder sbProcessJobXML = null;

            StringBuilder sbJobXML = null;
            StringBuilder sbCompleteJobXML = null;
            
            // Created on each call with the tenant, user, session, language and the literal
            // "Approvals". The same router chooses the request type, supplies the job path and
            // sends the request.
            MediaRequestRouter objMediaRouter_ZBroker = null;

            //ProcessManager errorLog
            ALError objALError = null;
            StringBuilder sbErrorData = null;
            XElement xEleResult = null;

            #region To get values

            // Any exception below, including one from reading Value on a missing element, is
            // caught and returned as a serialized ALError string instead of propagating.
            try
            {
                //get and fill the request 
                objMediaRouter_ZBroker = new MediaRequestRouter(this.TenantName, this.UserID.ToString(), this.SessionID.ToString(), this.CurrentLanguage, "Approvals");

                
                // file format
                xEleResult = xEle_ProcessDetails.XPathSelectElement("FILESYSTEM/FILE/NAME");
                // Without a FILESYSTEM/FILE/NAME element there is nothing to convert. The method
                // then returns null, the same value it returns after a successful submission.
                if (xEleResult != null)
                {
                    str_PreviewFileName = xEleResult.Value;
                    // The extension is everything after the last dot, so "Poster.jpg" gives "jpg".
                    // A name with no dot makes LastIndexOf return -1, so Substring(0) keeps the
                    // whole name.
                    str_AdobeTypeReporterError = str_PreviewFileName.Substring(str_PreviewFileName.LastIndexOf(".") + 1);

                    // The comparisons ignore case, but only these aliases are rewritten. "jpg" and
                    // "JPE" both become "JPEG", while any other extension keeps its original case,
                    // so "png" stays "png".
                    if (str_AdobeTypeReporterError.ToUpper() == "JPE" || str_AdobeTypeReporterError.ToUpper() == "JPG")
                    {
                        str_AdobeTypeReporterError = "JPEG";
                    }
                    if (str_AdobeTypeReporterError.ToUpper() == "TIF")
                    {
                        str_AdobeTypeReporterError = "TIFF";
                    }

                    // The display name is read only when NAME exists. It is later written into the
                    // PDF and JPG templates as the file display name.
                    str_PreviewFileDisplayName = xEle_ProcessDetails.XPathSelectElement("FILESYSTEM/FILE/DISPLAYNAME").Value;
                }
                else
                {
                    return null;
                }

                //get the mediaprocessor required
                objMediaRouter_ZBroker.IsMediaProcessorRequired(str_AdobeTypeReporterError, ref str_RequestType, ref str_Extention, ref str_GroupPath);
                // IsMediaProcessorRequired has filled the request type, extension and group path
                // by reference for this file type. For PDF the request type is forced to pdf2swf
                // whatever the router chose, which sends the file to the PDF2SWF case.
                if (str_AdobeTypeReporterError.ToUpper() == "PDF")
                {
                    str_RequestType = "pdf2swf";
                }

                //get the job path
                objMediaRouter_ZBroker.GetJobPath(str_RequestType, ref str_GroupPath);

                //create a unique number
               
                ALCommon.GenerateUniqueID(ref ui64_LocalJobID);

                // GetJobPath has refreshed str_GroupPath for the final request type, and
                // GenerateUniqueID has filled ui64_LocalJobID. The job folder is "<group
                // path>\<SessionID>_<UserID>\<local job id>"; for example, base D:\Jobs, user 7
                // and job 123 give D:\Jobs\<session>_7\123.
                sbProcessJobXML = new StringBuilder(50);
                sbProcessJobXML.AppendFormat("{0}\\{1}_{2}\\{3}", str_GroupPath, this.SessionID, this.UserID, ui64_LocalJobID);
                // Directory.CreateDirectory creates every missing parent folder and does nothing
                // if the folder already exists.
                System.IO.Directory.CreateDirectory(sbProcessJobXML.ToString());
                // str_GroupPath takes the job folder before sbProcessJobXML has a file name
                // appended, so it keeps the folder-only path for JOBPATH and LOGPATH.
                str_GroupPath = sbProcessJobXML.ToString();

                //create the job file path in the specific location
                sbJobXML = new StringBuilder(50);
                // The input copy path is "<job folder>\<REVIEWFILEID>.<normalized extension>". For
                // example, review file 42 uploaded as "scan.tif" is copied to ...\123\42.TIFF, so
                // the converter never sees the uploaded name as the path.
                sbJobXML.AppendFormat("{0}\\{1}.{2}", sbProcessJobXML, xEle_ProcessDetails.Element("REVIEWFILEID").Value, str_AdobeTypeReporterError);


                //copy the file from the UNC path to the local position specified
                //copy the file to the job path
                //here i am pulling the file from the filesystem

                str_Result = GetFile(xEle_ProcessDetails.Element("FILESYSTEM").ToString(), "PROCESSFILE", sbJobXML.ToString(), "");

                // GetFile receives the FILESYSTEM element serialized as XML, plus the target path.
                // A non-null result is its error and is returned unchanged, so no conversion
                // request is sent when the copy fails.
                if (str_Result != null)
                {
                    return str_Result;
                }

                // Holds the converter request. The template is chosen only by the upper-cased
                // request type. Each template embeds the input copy path and the output path,
                // passed through ALCommon.TrimAndReplaceSpecialChars.
                StringBuilder sbMediaProcessor = new StringBuilder();
                
                str_SplitPath = xEle_ProcessDetails.Element("REVIEWFILEID").Value;

                // Each case first appends "\<REVIEWFILEID>.<output extension>" to sbProcessJobXML,
                // turning the job folder into the output path (for example ...\123\42.swf for
                // PDF2SWF). The template then reads that path as argument {2}.
                switch (str_RequestType.ToUpper())
                {
                    case "PDF2SWF":
                        // The PDF request names pdf2swf.exe and its parameters as the generator.
                        // It carries the uploaded file name as INPUTFILENAME and the display name
                        // both as an element and as the FILEDISPLAYNAME attribute.
                        sbProcessJobXML.AppendFormat("\\{0}.swf", str_SplitPath);
                        sbMediaProcessor.AppendFormat(@"<FILECONVERTER>
			                            	                <INPUT FILENAME='{0}' MEDIAGENERATOR='pdf2swf.exe' EVENT='CONVERTPDFTOSWF' FILEDISPLAYNAME='{4}'/>
                                                            <INPUTFILENAME>{3}</INPUTFILENAME>
                                                            <INPUTFILDISPLAYENAME>{4}</INPUTFILDISPLAYENAME>                                                
			                            	                <OUTPUTLIST><OUTPUT>
			                            	                <FILEFORMAT FILENAME='{2}' DESTINATIONFILENAME='{2}' MEDIAGENERATORPARAM='-T9 -f -t' MEDIAGENERATOR='pdf2swf.exe' EVENT='CONVERTPDFTOSWF'>SWF</FILEFORMAT>
                                                            </OUTPUT></OUTPUTLIST>
                                                        </FILECONVERTER>", ALCommon.TrimAndReplaceSpecialChars(sbJobXML.ToString()), this.TenantName, ALCommon.TrimAndReplaceSpecialChars(sbProcessJobXML.ToString()), ALCommon.TrimAndReplaceSpecialChars(str_PreviewFileName), ALCommon.TrimAndReplaceSpecialChars(str_PreviewFileDisplayName));


                        break;
                    // FFMPEG and MENCODER both produce an FLV file through a REQUEST document. The
                    // two differ only in the generator executable and its parameter string; width
                    // and height are sent as 0.
                    case "FFMPEG":
                        sbProcessJobXML.AppendFormat("\\{0}.flv", str_SplitPath);
                        // Arguments {3} and {4} are both the job folder, so the converter's job
                        // path and log path point at the same directory.
                        sbMediaProcessor.AppendFormat(@"<REQUEST>
		                                            <SOURCEFILE>{0}</SOURCEFILE>
		                                            <TENANTNAME>{1}</TENANTNAME>
		                                            <OUTPUTFILE>{2}</OUTPUTFILE>
		                                            <JOBPATH>{3}</JOBPATH>
		                                            <VIDEOWIDTH>0</VIDEOWIDTH>
		                                            <VIDEOHEIGHT>0</VIDEOHEIGHT>
		                                            <FLVGENERATOR>ffmpeg.exe</FLVGENERATOR>
		                                            <LOGPATH>{4}</LOGPATH>
		                                            <FLVGENERATORPARAM>-ab 64k -ac 2 -ar 11025 -f flv -deinterlace -nr 500 -s 360x270 -aspect 4:3 -r 25 -b 650k -me_range 25 -i_qfactor .71 -g 500</FLVGENERATORPARAM>
		                                          </REQUEST>", ALCommon.TrimAndReplaceSpecialChars(sbJobXML.ToString()), this.TenantName, ALCommon.TrimAndReplaceSpecialChars(sbProcessJobXML.ToString()), ALCommon.TrimAndReplaceSpecialChars(str_GroupPath), ALCommon.TrimAndReplaceSpecialChars(str_GroupPath));
                        break;
                    case "MENCODER":
                        // Same output name and REQUEST layout as FFMPEG; only MEncoder.exe and its
                        // encoding parameters change.
                        sbProcessJobXML.AppendFormat("\\{0}.flv", str_SplitPath);
                        sbMediaProcessor.AppendFormat(@"<REQUEST>
		                                            <SOURCEFILE>{0}</SOURCEFILE>
		                                            <TENANTNAME>{1}</TENANTNAME>
		                                            <OUTPUTFILE>{2}</OUTPUTFILE>
		                                            <JOBPATH>{3}</JOBPATH>
		                                            <VIDEOWIDTH>0</VIDEOWIDTH>
		                                            <VIDEOHEIGHT>0</VIDEOHEIGHT>
		                                            <FLVGENERATOR>MEncoder.exe</FLVGENERATOR>
		                                            <LOGPATH>{4}</LOGPATH>
		                                            <FLVGENERATORPARAM>-mc 0 -af volnorm -ofps 25 -srate 44100 -oac mp3lame -lameopts abr:br=64 -ovc lavc -of lavf -lavfopts format=flv -lavcopts vcodec=flv:vbitrate=512:mbd=2:mv0:trell:v4mv:o=mpv_flags=+cbp_rd:last_pred=3 -vf harddup</FLVGENERATORPARAM>
		                                          </REQUEST>", ALCommon.TrimAndReplaceSpecialChars(sbJobXML.ToString()), this.TenantName, ALCommon.TrimAndReplaceSpecialChars(sbProcessJobXML.ToString()), ALCommon.TrimAndReplaceSpecialChars(str_GroupPath), ALCommon.TrimAndReplaceSpecialChars(str_GroupPath));

                        break;
                    // Image files get a JPG preview request at 72 DPI, 24-bit depth and QUALITY 0,
                    // written as "<REVIEWFILEID>.jpg" in the job folder.
                    case "IMAGEPROCESSOR":
                        sbProcessJobXML.AppendFormat("\\{0}.jpg", str_SplitPath);

                        //convert to JPG 
                        sbMediaProcessor.AppendFormat(@"<FILECONVERTER>
			                                            <INPUT FILENAME='{0}' EVENT='GENERATEPREVIEWFILE'/>
			                                            <OUTPUTLIST><OUTPUT>
			                                            <FILEFORMAT FILENAME='{2}' FILEFORMAT='JPG' QUALITY='0' DPI='72' DEPTH='24' DESTINATIONFILENAME='{2}' EVENT='GeneratePreviewFile' FILEDISPLAYNAME='{3}'>JPG</FILEFORMAT>
                                                        </OUTPUT></OUTPUTLIST>
                                                  </FILECONVERTER>", ALCommon.TrimAndReplaceSpecialChars(sbJobXML.ToString()), this.TenantName, ALCommon.TrimAndReplaceSpecialChars(sbProcessJobXML.ToString()), ALCommon.TrimAndReplaceSpecialChars(str_PreviewFileDisplayName));
                        break;
                    // Any request type not matched above gets the same JPG preview request as
                    // IMAGEPROCESSOR, so an unrecognized type still produces a preview attempt.
                    default:
                        sbProcessJobXML.AppendFormat("\\{0}.jpg", str_SplitPath);

                        //convert to JPG as default
                        sbMediaProcessor.AppendFormat(@"<FILECONVERTER>
			                                            <INPUT FILENAME='{0}' EVENT='GENERATEPREVIEWFILE'/>
			                                            <OUTPUTLIST><OUTPUT>
			                                            <FILEFORMAT FILENAME='{2}' FILEFORMAT='JPG' QUALITY='0' DPI='72' DEPTH='24' DESTINATIONFILENAME='{2}' EVENT='GeneratePreviewFile' FILEDISPLAYNAME='{3}'>JPG</FILEFORMAT>
                                                        </OUTPUT></OUTPUTLIST>
                                                  </FILECONVERTER>", ALCommon.TrimAndReplaceSpecialChars(sbJobXML.ToString()), this.TenantName, ALCommon.TrimAndReplaceSpecialChars(sbProcessJobXML.ToString()), ALCommon.TrimAndReplaceSpecialChars(str_PreviewFileDisplayName));
                        break;
                }


                

                // The envelope carries the workflow process id, the review file id, the current
                // user as initiator, the local job id used for the folder, and str_TempFilePath.
                // It is sent together with the converter request in the same router call.
                sbCompleteJobXML = new StringBuilder();
                sbCompleteJobXML.AppendFormat(@"<JOBDETAILS TYPE=""MEDIA TOPIC CREATION MULTIFILE"">
		                                                        <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
		                                                        <REVIEWFILEID>{1}</REVIEWFILEID>
		                                                        <JOBINITATORID>{2}</JOBINITATORID>
                                                                <JOBID>{3}</JOBID>
		                                                        <JOBTYPE>MEDIA TOPIC CREATION MULTIFILE</JOBTYPE>
                                                                <FILEPATH>{4}</FILEPATH>
	                                                        </JOBDETAILS>", str_ProcessID, xEle_ProcessDetails.Element("REVIEWFILEID").Value, this.UserID.ToString(),ui64_LocalJobID.ToString(),str_TempFilePath);


                //assign unique request id
                ALCommon.GenerateUniqueID(ref ui64_JobID);

                // A fresh unique ID, separate from the folder's local job id, becomes the request
                // id, and the request goes out with System.Messaging's MessagePriority.High. A
                // non-null result is the router's error and is returned to the caller.
                str_Result = objMediaRouter_ZBroker.SendRequestToMediaProcessor(sbMediaProcessor.ToString(), str_RequestType, ui64_JobID.ToString(), sbCompleteJobXML.ToString(), System.Messaging.MessagePriority.High);

                if (str_Result != null)
                {
                    return str_Result;
                }

                #endregion

                // Null here means the file was copied and the request handed to the router without
                // either step returning an error.
                return null;
            }
            catch (Exception e)
            {
                //tracing errors
                sbErrorData = new StringBuilder(10);
                // The REVIEWFILEID value is recorded as extra error data under the label
                // "ProcessID".
                sbErrorData.Append("ProcessID = " + xEle_ProcessDetails.Element("REVIEWFILEID").Value);

                // The exception becomes an ALError with UnspecifiedProcessManagerError and is
                // serialized. That text is logged for the tenant through ExceptionTracing and also
                // returned, so callers see failures only as a non-null string.
                objALError = new ALError(ErrorCodes.UnspecifiedProcessManagerError, "Exception while creating Media Processor Job.", ErrorObjectType.System, "Entity", ErrorType.Other, e, sbErrorData.ToString());
                str_Result = objALError.Serialize();
                ExceptionTracing.LogError(this.TenantName, str_Result);

                return str_Result;
            }
            

        }

        /// <summary>
        /// Transfers the data from upper workflow to the Subflowminor at subflow initialization.
        /// </summary>
        /// <param name="SubflowActivityID"></param>
        /// <param name="str_Status"></param>
        /// <returns></returns>
        public string TransferAssetsOnInitialisation(string SubflowActivityID, string str_Status)
        {
            // Takes the first step's error and is overwritten by each later step. The value
            // returned is therefore the result of the last step that ran.
            string strError = null;
            string strActivityXml = null;

            XPathDocument xPathDocument = null;
            XPathNavigator xPathNavigator = null;
            XPathNavigator xPathNavigatorFormalParameter = null;
            XPathNavigator xPathNavigatorRelation = null;
            XPathNavigator xPathNavigatorDataField = null;
            XPathNavigator xPathNavigatorActualParameters = null;
            XPathNavigator xPathNavigatorActualParams = null;
            XPathNavigator xPathNavigatorRelevantDataFields = null;
            XPathNavigator xPathNavigatorFormalParams = null;
            XPathNavigator xPathNavigatorStorage = null;
            XPathNavigator xPathNavigatorRelationship = null;

            String strFormalParameterName = null;
            String strFormalParameterID = null;
            String strSequenceNumber = null;
            String strDataFieldID = null;
            String strActualParameterID = null;
            String strDataFieldName = null;
            String strPrimaryKeyName = null;
            String strPrimaryKeyValue = null;
            String strType = null;
            String strName = null;
            String subflowType = null;

            ParameterMap objParameterMap = null;

            // Index of an existing equal EntityFacetCollection in eFCList, used when a later
            // parameter points at an entity already collected.
            Int32 eFCIndex = -1;

            XPathNodeIterator xPathNodeIteratorFormalParams = null;
            EntityFacetCollection eFC = null;
            // Created only when the subflow has formal parameters. Each entry groups the
            // ParameterMap objects whose entity compares equal under EntityFacetCollection's
            // equality.
            List<EntityFacetCollection> eFCList = null;
            
            //begin the step for knocking of the assets at the create process activity
            strError = GetFormalParametersAndActualParametersForSubflow(SubflowActivityID, out strActivityXml);

            // A non-empty error from GetFormalParametersAndActualParametersForSubflow skips all
            // work and is returned unchanged. The method has no try/catch, so exceptions raised
            // while parsing reach the caller.
            if (string.IsNullOrEmpty(strError))
            {
                xPathDocument = new XPathDocument(new StringReader(strActivityXml));
                xPathNavigator = xPathDocument.CreateNavigator();
                // One activity XML holds three sources. Actual parameters come from the calling
                // activity, the data fields they name come from the parent process under
                // PROCESS_ACTIVITY, and the target data fields, subcategory and formal parameters
                // come from the subflow's process under SUBFLOWACTIVITY.
                xPathNavigator = xPathNavigator.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
                xPathNavigatorActualParams = xPathNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS");
                xPathNavigatorRelevantDataFields = xPathNavigator.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
                xPathNavigatorStorage = xPathNavigator.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
                // WORKFLOWSUBCATEGORY is read without a null check and later passed to
                // UpdateProcessDataFieldsOnProcessInitialization.
                subflowType = xPathNavigator.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").Value;
                xPathNavigatorFormalParams = xPathNavigator.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FORMALPARAMETERS");

                // When FORMALPARAMETERS is missing or empty, the method returns the first step's
                // result without touching any data field.
                if ((xPathNavigatorFormalParams != null) && (!String.IsNullOrEmpty(xPathNavigatorFormalParams.InnerXml)))
                {
                    eFCList = new List<EntityFacetCollection>();

                    // Only input-direction parameters (MODE IN or INOUT) whose declared type is
                    // RELATIONSHIP are considered. Output-direction parameters are handled by
                    // TransferDataOnProcessCompletion.
                    xPathNodeIteratorFormalParams = xPathNavigatorFormalParams.Select("PROCESS_FORMALPARAMETERS/FORMALPARAMETER[(MODE='IN' or MODE='INOUT') and DATATYPE/DECLAREDTYPE/text()='RELATIONSHIP']");

                    while (xPathNodeIteratorFormalParams.MoveNext())
                    {
                        xPathNavigatorFormalParameter = xPathNodeIteratorFormalParams.Current;
                        strFormalParameterName = xPathNavigatorFormalParameter.SelectSingleNode("FORMALPARAMETERNAME").Value;

                        // Of those, only ACTIVITY_ITEM and ACTIVITY_LINKEDITEM, matched without
                        // regard to case, are transferred; other relationship parameters are
                        // skipped.
                        if ((strFormalParameterName.ToUpper() == "ACTIVITY_ITEM") || (strFormalParameterName.ToUpper() == "ACTIVITY_LINKEDITEM"))
                        {
                            strFormalParameterID = xPathNavigatorFormalParameter.SelectSingleNode("FORMALPARAMETERID").Value;
                            strSequenceNumber = xPathNavigatorFormalParameter.SelectSingleNode("SEQUENCENUMBER").Value;

                            // Formal and actual parameters are bound by position. For example, a
                            // formal parameter with SEQUENCENUMBER 2 looks up
                            // ACTUALPARAMETERS/ACTUALPARAMETER[SEQUENCENUMBER='2'] on the calling
                            // activity.
                            xPathNavigatorActualParameters = xPathNavigatorActualParams.SelectSingleNode("ACTUALPARAMETERS/ACTUALPARAMETER[SEQUENCENUMBER='" + strSequenceNumber + "']");

                            // With no matching actual parameter, or no parent RELEVANTDATAFIELDS
                            // node, this formal parameter adds nothing and the loop moves on.
                            if (xPathNavigatorActualParameters != null)
                            {
                                if (xPathNavigatorRelevantDataFields != null)
                                {
                                    strActualParameterID = xPathNavigatorActualParameters.SelectSingleNode("ACTUALPARAMETERID").Value;
                                    // The actual parameter's ID is the DATAFIELDID of a data field
                                    // in the parent process. That field's NAVIGATIONPATH tells
                                    // where its value is stored.
                                    xPathNavigatorDataField = xPathNavigatorRelevantDataFields.SelectSingleNode("PROCESS_DATAFIELDS/DATAFIELD[DATAFIELDID='" + strActualParameterID + "']");

                                    if (xPathNavigatorDataField != null)
                                    {
                                        strDataFieldName = xPathNavigatorDataField.SelectSingleNode("DATAFIELDNAME").Value;

                                        // The map records the actual and formal parameter IDs, the
                                        // sequence number and the parent's data field name.
                                        // DataType is fixed to RELATIONSHIP because the query
                                        // already filtered on it.
                                        objParameterMap = new ParameterMap(strActualParameterID, strFormalParameterID, strSequenceNumber, strDataFieldName);

                                        objParameterMap.DataType = "RELATIONSHIP";

                                        xPathNavigatorRelationship = xPathNavigatorDataField.SelectSingleNode("STORAGE/NAVIGATIONPATH");

                                        if (xPathNavigatorRelationship != null)
                                        {
                                            // The relation node is looked for exactly two levels
                                            // below NAVIGATIONPATH, taking the first match in
                                            // document order. A path without such a node adds
                                            // nothing for this parameter.
                                            xPathNavigatorRelation = xPathNavigatorRelationship.SelectSingleNode("child::node()/child::node()[@Type='RELATION']");
                                            if (xPathNavigatorRelation != null)
                                            {
                                                objParameterMap.TypeName = xPathNavigatorRelation.GetAttribute("TypeName", "");
                                                objParameterMap.TypePrimaryKeyName = xPathNavigatorRelation.GetAttribute("PrimaryKeyName", "");

                                                // Going back to NAVIGATIONPATH's first child gives
                                                // the owning entity. Its element name and its
                                                // PrimaryKeyName, PrimaryKeyValue and Type
                                                // attributes identify the record whose value is
                                                // read.
                                                xPathNavigatorRelation = xPathNavigatorRelationship.SelectSingleNode("child::node()");

                                                strPrimaryKeyName = xPathNavigatorRelation.GetAttribute("PrimaryKeyName", "");
                                                strPrimaryKeyValue = xPathNavigatorRelation.GetAttribute("PrimaryKeyValue", "");
                                                strType = xPathNavigatorRelation.GetAttribute("Type", "");
                                                strName = xPathNavigatorRelation.Name;

                                                eFC = new EntityFacetCollection(strName, strPrimaryKeyName, strPrimaryKeyValue, strType);

                                                // Contains and IndexOf rely on
                                                // EntityFacetCollection's equality. The first
                                                // parameter for an entity creates the entry; later
                                                // ones add their ParameterMap to the stored
                                                // instance, and the newly built eFC is dropped.
                                                if (!eFCList.Contains(eFC))
                                                {
                                                    eFC.AddDataField(objParameterMap);
                                                    eFCList.Add(eFC);
                                                }
                                                else
                                                {
                                                    eFCIndex = eFCList.IndexOf(eFC);
                                                    eFCList[eFCIndex].AddDataField(objParameterMap);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // GetDataFieldValues runs even when no parameter matched and the list is
                    // empty. It fills the collected entries through the ref list, and a non-null
                    // result becomes the method's error.
                    strError = GetDataFieldValues(ref eFCList);

                    if (strError == null)
                    {
                        ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "After GetDataFieldValues() function.");

                        ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Before UpdateProcessDataFieldsOnProcessInitialization() function.");

                        // The subflow's data fields are updated only when the subflow has a
                        // RELEVANTDATAFIELDS node and at least one entity was collected.
                        // str_Status and subflowType are passed through, and the last argument is
                        // null.
                        if ((xPathNavigatorStorage != null) && (eFCList.Count > 0))
                        {
                            strError = UpdateProcessDataFieldsOnProcessInitialization(eFCList, xPathNavigatorStorage, subflowType,str_Status,null);
                        }
                    }
                }

            }

            // Returns null, or empty, when every step that ran succeeded; otherwise the error of
            // the step that failed.
            return strError;
        }

        /// <summary>
        /// This method transfers the data from sub flow to upper workflow.
        /// </summary>
        /// <param name="ProcessID"></param>
        /// <param name="SubflowActivityID"></param>
        /// <returns></returns>
        private string TransferDataOnProcessCompletion(string ProcessID, string SubflowActivityID)
        {
            // Holds each step's raw error. Before returning, it is replaced by an ALEngineError
            // XML that wraps the raw error.
            string strError = null;
            string strProcessxml = null;

            XPathDocument xPathDocument = null;
            XPathNavigator xPathNavigator = null;
            XPathNavigator xPathNavigatorFormalParam = null;
            XPathNavigator xPathNavigatorActualParam = null;
            XPathNavigator xPathNavigatorDataField = null;

            XPathNavigator xPathNavigatorFormalParams = null;
            XPathNavigator xPathNavigatorActualParams = null;
            XPathNavigator xPathNavigatorRelevantDataFields = null;
            XPathNavigator xPathNavigatorStorage = null;
            XPathNavigator xPathNavigatorRelationship = null;
            XPathNavigator xPathNavigatorRelation = null;

            XPathNodeIterator xPathNodeIterator = null;

            String strSequenceNumber = null;
            String strActualParameterID = null;
            String strFormalParameterID = null;
            String strDataFieldName = null;
            String strPrimaryKeyName = null;
            String strPrimaryKeyValue = null;
            String strType = null;
            String strName = null;
            String strDataType = null;
            ParameterMap objParameterMap = null;
            String sRelationshipName = null;
            EntityFacetCollection eFC = null;
            // Created up front, so later calls receive a non-null list even when no parameter
            // produced an entity.
            List<EntityFacetCollection> eFCList = null;

            //For TRANSFERTYPE='WEAK'
            String strTransferType = null;

            // Index of an already collected equal entity, used to append a ParameterMap to the
            // stored instance.
            Int32 eFCIndex = -1;

            // Each failure below is wrapped in a new ALEngineError with its own code and returned
            // as ErrorCollectionXML, naming this method and the failing step.
            ALEngineError objEngineError = null;
            StringDictionary sdErrorData = null;

            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Start TransferDataOnProcessCompletion() function.");

            eFCList = new List<EntityFacetCollection>();

            ALCommon.WriteLog(this.TenantName,"Process Manager", "ProcessManager", this.SessionID.ToString(), "Before GetFormalParametersAndActualParametersForProcess() function.");

            strError = GetFormalParametersAndActualParametersForProcess(ProcessID, SubflowActivityID, out strProcessxml);

            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "After GetFormalParametersAndActualParametersForProcess() function.");

            // Both conditions are needed. A null error with null XML skips the transfer entirely
            // and falls through to the final log and a null return.
            if (strError == null && strProcessxml != null)
            {
                xPathDocument = new XPathDocument(new StringReader(strProcessxml));
                xPathNavigator = xPathDocument.CreateNavigator();
                xPathNavigator = xPathNavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                xPathNavigatorFormalParams = xPathNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FORMALPARAMETERS");
                xPathNavigatorRelevantDataFields = xPathNavigator.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
                // The roles reverse from initialisation. Formal parameters and relevant data
                // fields belong to the finished subflow's process, while the parent's
                // SUBFLOWACTIVITY activity supplies the actual parameters that receive the values.
                xPathNavigatorStorage = xPathNavigator.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY");
                xPathNavigatorActualParams = xPathNavigatorStorage.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS");
                

                if ((xPathNavigatorFormalParams != null) && (!String.IsNullOrEmpty(xPathNavigatorFormalParams.InnerXml)))
                {
                    // Only output-direction parameters (MODE OUT or INOUT) are taken, of any data
                    // type rather than only RELATIONSHIP.
                    xPathNodeIterator = xPathNavigatorFormalParams.Select("PROCESS_FORMALPARAMETERS/FORMALPARAMETER[MODE='OUT' or MODE='INOUT']");

                    while (xPathNodeIterator.MoveNext())
                    {
                        // These three are reset for each parameter so that a relationship name,
                        // transfer type or entity cannot carry over from the previous one. An eFC
                        // still null after the branches means the parameter is not added.
                        sRelationshipName = null;
                        strTransferType = null;
                        eFC = null;
                        xPathNavigatorFormalParam = xPathNodeIterator.Current;
                        strFormalParameterID = xPathNavigatorFormalParam.SelectSingleNode("FORMALPARAMETERID").Value;
                        strSequenceNumber = xPathNavigatorFormalParam.SelectSingleNode("SEQUENCENUMBER").Value;

                        // The parent activity's actual parameter is matched by the formal
                        // parameter's SEQUENCENUMBER, the same positional binding used at
                        // initialisation.
                        xPathNavigatorActualParam = xPathNavigatorActualParams.SelectSingleNode("ACTUALPARAMETERS/ACTUALPARAMETER[SEQUENCENUMBER='" + strSequenceNumber + "']");

                        if (xPathNavigatorActualParam != null)
                        {
                            strActualParameterID = xPathNavigatorActualParam.SelectSingleNode("ACTUALPARAMETERID").Value;

                            // Inside the subflow the data field is looked up by the formal
                            // parameter's ID rather than the actual one. A subflow data field
                            // therefore shares its ID with its formal parameter.
                            xPathNavigatorDataField = xPathNavigatorRelevantDataFields.SelectSingleNode("PROCESS_DATAFIELDS/DATAFIELD[DATAFIELDID='" + strFormalParameterID + "']");

                            if (xPathNavigatorDataField != null)
                            {
                                strDataFieldName = xPathNavigatorDataField.SelectSingleNode("DATAFIELDNAME").Value;
                                // BASICTYPE takes precedence over DECLAREDTYPE when both are
                                // present.
                                if (xPathNavigatorDataField.SelectSingleNode("DATATYPE/BASICTYPE") != null)
                                {
                                    strDataType = xPathNavigatorDataField.SelectSingleNode("DATATYPE/BASICTYPE").Value;
                                }
                                else if (xPathNavigatorDataField.SelectSingleNode("DATATYPE/DECLAREDTYPE") != null)
                                {
                                    strDataType = xPathNavigatorDataField.SelectSingleNode("DATATYPE/DECLAREDTYPE").Value;
                                }
                                // TRANSFERTYPE is optional. It is copied into the map only in the
                                // two-level relation case further down.
                                if (xPathNavigatorDataField.SelectSingleNode("TRANSFERTYPE") != null)
                                {
                                    strTransferType = xPathNavigatorDataField.SelectSingleNode("TRANSFERTYPE").Value;
                                }

                                objParameterMap = new ParameterMap(strActualParameterID, strFormalParameterID, strSequenceNumber, strDataFieldName);
                                objParameterMap.DataType = strDataType;

                                // Without STORAGE/NAVIGATIONPATH no entity is built and the
                                // parameter is dropped. Otherwise the shape of the path decides
                                // which node identifies the entity and where the relation type
                                // comes from, across five branches.
                                xPathNavigatorRelationship = xPathNavigatorDataField.SelectSingleNode("STORAGE/NAVIGATIONPATH");
                                if (xPathNavigatorRelationship != null)
                                {
                                    // Checks whether a typed node sits three levels down, under a
                                    // second-level node whose Type is RELATION.
                                    xPathNavigatorRelation = xPathNavigatorRelationship.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
                                    if (xPathNavigatorRelation != null)
                                    {

                                        // First branch: the third-level node holds its own
                                        // RELATION child. The type name and primary key name come
                                        // from that deeper relation.
                                        xPathNavigatorRelation = xPathNavigatorRelation.SelectSingleNode("child::node()[@Type='RELATION']");
                                        if (xPathNavigatorRelation != null)
                                        {
                                            objParameterMap.TypeName = xPathNavigatorRelation.GetAttribute("TypeName", "");
                                            objParameterMap.TypePrimaryKeyName = xPathNavigatorRelation.GetAttribute("PrimaryKeyName", "");

                                            // MoveToParent moves this same navigator up one level,
                                            // so the attributes read next come from the
                                            // third-level node, which becomes the entity.
                                            xPathNavigatorRelation.MoveToParent();

                                            strPrimaryKeyName = xPathNavigatorRelation.GetAttribute("PrimaryKeyName", "");
                                            strPrimaryKeyValue = xPathNavigatorRelation.GetAttribute("PrimaryKeyValue", "");
                                            strType = xPathNavigatorRelation.GetAttribute("Type", "");
                                            strName = xPathNavigatorRelation.Name;


                                            eFC = new EntityFacetCollection(strName, strPrimaryKeyName, strPrimaryKeyValue, strType);
                                        }
                                        else
                                        {
                                            // No deeper relation exists, so the third-level typed
                                            // node is selected again and its element name decides
                                            // the branch.
                                            xPathNavigatorRelation = xPathNavigatorRelationship.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
                                            // A third-level node named RESPONSE (any case) means
                                            // the entity is the first-level owner of the relation.
                                            // The relation's upper-cased element name is stored as
                                            // the map's RelationshipName, and TypeName is not set.
                                            if (xPathNavigatorRelation.Name.ToUpper() == "RESPONSE")
                                            {

                                                xPathNavigatorRelation = xPathNavigatorRelationship.SelectSingleNode("child::node()/child::node()[@Type='RELATION']");
                                                sRelationshipName = xPathNavigatorRelation.Name.ToUpper();

                                                // Moves from the second-level relation node up to
                                                // its first-level parent, which supplies the entity
                                                // attributes.
                                                xPathNavigatorRelation.MoveToParent();

                                                strPrimaryKeyName = xPathNavigatorRelation.GetAttribute("PrimaryKeyName", "");
                                                strPrimaryKeyValue = xPathNavigatorRelation.GetAttribute("PrimaryKeyValue", "");
                                                strType = xPathNavigatorRelation.GetAttribute("Type", "");
                                                strName = xPathNavigatorRelation.Name;


                                                eFC = new EntityFacetCollection(strName, strPrimaryKeyName, strPrimaryKeyValue, strType);

                                                objParameterMap.RelationshipName = sRelationshipName;
                                            }
                                            else
                                            {
                                                // Any other third-level typed node is the entity
                                                // itself, with no type name or relationship name
                                                // placed on the map.
                                                strPrimaryKeyName = xPathNavigatorRelation.GetAttribute("PrimaryKeyName", "");
                                                strPrimaryKeyValue = xPathNavigatorRelation.GetAttribute("PrimaryKeyValue", "");
                                                strType = xPathNavigatorRelation.GetAttribute("Type", "");
                                                strName = xPathNavigatorRelation.Name;

                                                eFC = new EntityFacetCollection(strName, strPrimaryKeyName, strPrimaryKeyValue, strType);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No third-level typed node, but a second-level RELATION
                                        // node exists, the layout the initialisation path handles.
                                        // The relation supplies the type, the first-level owner is
                                        // the entity, and only this branch copies TransferType
                                        // into the map.
                                        xPathNavigatorRelation = xPathNavigatorRelationship.SelectSingleNode("child::node()/child::node()[@Type='RELATION']");
                                        if (xPathNavigatorRelation != null)
                                        {
                                            objParameterMap.TypeName = xPathNavigatorRelation.GetAttribute("TypeName", "");
                                            objParameterMap.TypePrimaryKeyName = xPathNavigatorRelation.GetAttribute("PrimaryKeyName", "");

                                            /*Check whether the transfer type is set or not*/
                                            if (strTransferType != null)
                                            {
                                                objParameterMap.TransferType = strTransferType;
                                            }

                                            xPathNavigatorRelation = xPathNavigatorRelationship.SelectSingleNode("child::node()");

                                            strPrimaryKeyName = xPathNavigatorRelation.GetAttribute("PrimaryKeyName", "");
                                            strPrimaryKeyValue = xPathNavigatorRelation.GetAttribute("PrimaryKeyValue", "");
                                            strType = xPathNavigatorRelation.GetAttribute("Type", "");
                                            strName = xPathNavigatorRelation.Name;


                                            eFC = new EntityFacetCollection(strName, strPrimaryKeyName, strPrimaryKeyValue, strType);
                                        }
                                        else
                                        {
                                            // No relation node at all: NAVIGATIONPATH's first
                                            // child, if present, is the entity on its own, with no
                                            // type details on the map.
                                            xPathNavigatorRelation = xPathNavigatorRelationship.SelectSingleNode("child::node()");
                                            if (xPathNavigatorRelation != null)
                                            {
                                                strPrimaryKeyName = xPathNavigatorRelation.GetAttribute("PrimaryKeyName", "");
                                                strPrimaryKeyValue = xPathNavigatorRelation.GetAttribute("PrimaryKeyValue", "");
                                                strType = xPathNavigatorRelation.GetAttribute("Type", "");
                                                strName = xPathNavigatorRelation.Name;

                                                eFC = new EntityFacetCollection(strName, strPrimaryKeyName, strPrimaryKeyValue, strType);
                                            }
                                        }
                                    }

                                    // Grouping follows the same rule as initialisation: parameters
                                    // whose entities compare equal share one
                                    // EntityFacetCollection.
                                    if (eFC != null)
                                    {
                                        if (!eFCList.Contains(eFC))
                                        {
                                            eFC.AddDataField(objParameterMap);
                                            eFCList.Add(eFC);
                                        }
                                        else
                                        {
                                            eFCIndex = eFCList.IndexOf(eFC);
                                            eFCList[eFCIndex].AddDataField(objParameterMap);
                                        }
                                    }

                                }
                            }
                        }
                    }

                    // Fills values for every collected entity. A failure is wrapped under
                    // GET_DATAFIELDS_FAILED with the raw error text and returned before any
                    // update.
                    strError = GetDataFieldValues(ref eFCList);

                    if (strError != null)
                    {
                        sdErrorData = new StringDictionary();
                        sdErrorData.Add("MOREINFO", "Error while getting data field values.");
                        objEngineError = new ALEngineError();
                        objEngineError.AppendError("GET_DATAFIELDS_FAILED", this.GetType().ToString(), "TransferDataOnProcessCompletion()", null, strError);
                        strError = objEngineError.ErrorCollectionXML;
                        return strError;
                    }

                    ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Before UpdateProcessDataFieldsOnCompletion() function.");

                    // Writes the collected values back for the parent's subflow activity. Unlike
                    // initialisation, this runs without checking for a storage node or a non-empty
                    // list.
                    strError = UpdateProcessDataFieldsOnCompletion(eFCList, SubflowActivityID);

                    // An update failure is wrapped under UPDATE_DATAFIELDS_FOR_PROCESS_FAILED with
                    // the raw error text and returned at once.
                    if (strError != null)
                    {
                        sdErrorData = new StringDictionary();
                        sdErrorData.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                        sdErrorData.Add("MOREINFO", "Error while updating data fields on process completion.");
                        objEngineError = new ALEngineError();
                        objEngineError.AppendError("UPDATE_DATAFIELDS_FOR_PROCESS_FAILED", this.GetType().ToString(), "TransferDataOnProcessCompletion()", null, strError);
                        strError = objEngineError.ErrorCollectionXML;
                        return strError;
                    }

                    ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "After UpdateProcessDataFieldsOnCompletion() function.");
                }

            }
            else if (strError != null)
            {
                // A failure while fetching the process XML is wrapped under
                // GET_FORMAL_ACTUAL_PARAMETERS_FOR_PROCESS_FAILED with the fetch error as inner
                // text.
                sdErrorData = new StringDictionary();
                sdErrorData.Add("WORKFLOWPROCESSID", ProcessID);
                sdErrorData.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                sdErrorData.Add("MOREINFO", "Error while getting formal and actual parameters for process.");
                objEngineError = new ALEngineError();
                objEngineError.AppendError("GET_FORMAL_ACTUAL_PARAMETERS_FOR_PROCESS_FAILED", this.GetType().ToString(), "TransferDataOnProcessCompletion()", null, strError);
                strError = objEngineError.ErrorCollectionXML;
                return strError;
            }

            // Reached when every step succeeded or when no formal parameters exist; strError is
            // null in both cases.
            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "End TransferDataOnProcessCompletion() function.");

            return strError;
        }


    }
}
