/*
 * Turns the review posts of a media discussion topic into one annotated PDF and saves it as the
 * CONSOLIDATEDFILE of a workflow process or a review file; it also builds connector graphics XML
 * for a process transition. CreateMediaConsolidatedDocument reads the topic id and picks a temp
 * output path. It then calls GetMediaConsolidatedDocument to write the PDF there and hands the
 * file to StoreMediaConsolidatedDocument or its multi-file variant, each of which queues one
 * UPDATEDATA operation through OMInterface. GetMediaConsolidatedDocument merges the annotation and
 * comment XML of every post, renders an image into a PDF page when needed, and stamps commented
 * annotations onto the pages. It finishes by appending a $ALSEP$-delimited trailer holding the raw
 * post XML, which IsConsolidatedFile recognises on later runs. The media methods return null on
 * success and ALEngineError XML on failure.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.XPath;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Web.Services;
using System.Text;
using Welbeza.Framework;
using Welbeza.Services.Engines;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Messaging;
using System.Web;


namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /* Pdf Pages not rotated when added in workflow adding as attachment. */
        //This function created appropriate media consolidated file for all iamage and pdf files that has annotations.
        //It will call function to get appropriate xml of different review comments according to comments/feedback attached to that media file.
        public string CreateMediaConsolidatedDocument(string ObjectID, XPathNavigator ObjectNavigator, XPathNavigator xpNav_File, string tempFieldValue, string MediaType, bool isMultiFile)
        {
            string strReturn = null;
            ALEngineError ALEngineError = null;
            string str_DestinationPath = null;
            string str_DestinationFilePath = null;
            StringBuilder str_SourceFilePath = null;
            string str_SolutionName = null;
            XPathNavigator xPathNavigator_val = null;
            string str_DiscussionId = null;
            StringDictionary htInputParams = null;
            bool isPostAdded = false;

            try
            {
                // Single-file approval keeps the topic under WORKFLOWPROCESS_MEDIATOPIC and
                // multi-file approval under TOPIC_REVIEWDETAILS; both lead to the TOPICID whose
                // posts are consolidated.
                if (!isMultiFile)
                {
                    xPathNavigator_val = ObjectNavigator.SelectSingleNode("WORKFLOWPROCESS_MEDIATOPIC/TOPIC/TOPICID");
                }
                else
                {
                    xPathNavigator_val = ObjectNavigator.SelectSingleNode("TOPIC_REVIEWDETAILS/TOPIC/TOPICID");
                }

                // Without a topic id nothing is built or stored, and the method returns null,
                // exactly as it does on success.
                if (xPathNavigator_val != null)
                {
                    str_DiscussionId = xPathNavigator_val.Value;
                    str_DestinationPath = xpNav_File.SelectSingleNode("PATH").Value;

                    // The file's DISPLAYNAME becomes both the output file name inside the temp
                    // folder and the name stored with the consolidated file.
                    str_SolutionName = xpNav_File.SelectSingleNode("DISPLAYNAME").Value;
                    str_SourceFilePath = new StringBuilder();
                    // Output goes into a folder named after ObjectID under the shared temp path,
                    // created on demand; e.g. ObjectID 4711 and display name report.pdf give the
                    // temp path followed by 4711\report.pdf.
                    str_SourceFilePath.Append(ALCommon.GetTempPath() + ObjectID);

                    DirectoryInfo targetDir = new DirectoryInfo(str_SourceFilePath.ToString());
                    if (!targetDir.Exists)
                    {
                        targetDir.Create();
                    }

                    str_SourceFilePath.AppendFormat("\\{0}", str_SolutionName);
                    str_DestinationFilePath = str_SourceFilePath.ToString();

                    // The destination path is passed by ref because the callee may change it: to a
                    // .pdf name for images, or to the source file's own path when the topic has no
                    // posts. isPostAdded comes back true once any post was found.
                    strReturn = GetMediaConsolidatedDocument(str_DiscussionId, xpNav_File, MediaType, ref str_DestinationFilePath, ref isPostAdded);
                    if (string.IsNullOrEmpty(strReturn))
                    {
                        // The size is taken from the file at the possibly changed path and passed
                        // on as text.
                        string str_FileSize = new FileInfo(str_DestinationFilePath).Length.ToString();

                        if (!string.IsNullOrEmpty(MediaType) && MediaType.ToUpper() == "IMAGE")
                        {
                            if (isPostAdded)
                            {
                                // When an image topic had posts the output is a PDF, so the stored
                                // name gets the same extension swap as the file path, e.g.
                                // scan.png becomes scan.pdf. A name without a dot makes Substring
                                // throw, which lands in the catch below.
                                str_SolutionName = str_SolutionName.Substring(0, str_SolutionName.LastIndexOf(".")) + ".pdf";
                            }
                            
                        }
                        if (!isMultiFile)
                        {
                            // Arguments map to the callee's parameters in order, so tempFieldValue
                            // fills SOLUTIONNAME and the display name fills NAME and DISPLAYNAME.
                            strReturn = StoreMediaConsolidatedDocument(ObjectID, tempFieldValue, str_SolutionName, str_DestinationFilePath, str_FileSize);
                        }
                        else
                        {
                            //while getting multi file approval
                            ObjectID = ObjectNavigator.SelectSingleNode("REVIEWFILEID").InnerXml;
                            // ObjectID now holds the REVIEWFILEID text, so the row updated is the
                            // review file and not the id given by the caller; an exception from
                            // here on also logs the replaced id.
                            strReturn = StoreMediaConsolidatedDocument_MultiFile(ObjectID, str_SolutionName, str_DestinationFilePath, str_FileSize);
                        }
                    }
                    // Runs whether the store succeeded or returned error XML, removing whatever
                    // file the destination path names once it has been handed over.
                    if (File.Exists(str_DestinationFilePath))
                    {
                        File.Delete(str_DestinationFilePath);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a missing PATH or DISPLAYNAME node, is turned into error
                // XML that carries the object id and approval mode instead of propagating.
                strReturn = e.Message;
                htInputParams = new StringDictionary();
                htInputParams.Add("OBJECTID", ObjectID);
                htInputParams.Add("ISMULTIFILEAPPROVAL", isMultiFile.ToString());
                htInputParams.Add("MOREINFO", "Error while creating media consolidated file.");
                ALEngineError = new ALEngineError();
                ALEngineError.AppendError("CREATE_MEDIA_CONSOLIDATED_DOCUMENT_FAILED", this.GetType().ToString(), "CreateMediaConsolidatedDocument()", null, htInputParams, null, strReturn);
                strReturn = ALEngineError.ErrorCollectionXML;
            }
            return strReturn;
        }

        /// <summary>
        /// Queues one ENTITY UPDATEDATA operation that attaches the generated file as
        /// CONSOLIDATEDFILE of the workflow process ObjectID. A null result from
        /// OMInterface.Execute means success and is returned as is. Any other string is wrapped
        /// into PROCESS_MODIFICATION_FAILED error XML that also records the input XML.
        /// </summary>
        private string StoreMediaConsolidatedDocument(string ObjectID, string str_SolutionName, string DestFileName, string DestinationFilePath, string str_FileSize)
        {
            string strReturn = null;
            ALEngineError ALEngineError = null;
            OMInterface objOMInterface = null;
            OperationQueue ObjOpQueueExecute = null;
            Operation ObjOPExecute = null;
            string strQueueXml = null;
            StringBuilder sb_InputXML = null;
            StringDictionary htInputParams = null;

            sb_InputXML = new StringBuilder(50);

            // The XML is built by concatenation: the file name and path pass through
            // TrimAndReplaceSpecialChars, while ObjectID and the solution name are inserted as
            // given.
            sb_InputXML.Append(
                                        @"<WORKFLOWPROCESS>
                                            <WORKFLOWPROCESSID>" + ObjectID + @"</WORKFLOWPROCESSID>
                                            <SOLUTIONNAME>" + str_SolutionName + @"</SOLUTIONNAME>
                                            <FILESYSTEM>
                                                <FILE Operation='CREATE'>
                                                    <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>
                                                    <NAME>" + ALCommon.TrimAndReplaceSpecialChars(DestFileName) +
                                                    @"</NAME>
                                                    <DISPLAYNAME>" + ALCommon.TrimAndReplaceSpecialChars(DestFileName) +
                                                            @"</DISPLAYNAME>
                                                    <PATH>" + ALCommon.TrimAndReplaceSpecialChars(DestinationFilePath) + @"</PATH>
                                                    <FILESIZE>" + str_FileSize + @"</FILESIZE>
                                                </FILE>
                                            </FILESYSTEM>
                                        </WORKFLOWPROCESS>"
                                        );

            objOMInterface = null;
            ObjOpQueueExecute = null;
            ObjOPExecute = null;

            objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            // The queue is created with false and holds only this operation; its Xml is passed by
            // ref to Execute.
            ObjOpQueueExecute = new OperationQueue(false);
            ObjOPExecute = new Operation("ENTITY", "UPDATEDATA");
            ObjOPExecute.AddParameter("INPUTXML", sb_InputXML.ToString());
            ObjOpQueueExecute.AddOperation(ObjOPExecute);
            strQueueXml = ObjOpQueueExecute.Xml;
            strReturn = objOMInterface.Execute(ref strQueueXml);

            // Only a null return counts as success; any text is treated as an error message.
            if (strReturn != null)
            {
                htInputParams = new StringDictionary();
                htInputParams.Add("WORKFLOWPROCESSID", ObjectID);
                htInputParams.Add("INPUTXML", sb_InputXML.ToString());
                htInputParams.Add("MOREINFO", "Error while storing consolidated file in Database for Single File Approval.");
                ALEngineError = new ALEngineError();
                ALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "StoreMediaConsolidatedDocument()", null, htInputParams, null, strReturn);
                strReturn = ALEngineError.ErrorCollectionXML;
            }

            return strReturn;
        }

        /// <summary>
        /// Same pattern as the single-file store, but it updates the FACET record
        /// PROCESSREVIEWDETAILS keyed by REVIEWFILEID and flagged MODIFIED='TRUE', with no
        /// SOLUTIONNAME element. Failures are reported as PROCESSREVIEWDETAILS_MODIFICATION_FAILED.
        /// </summary>
        private string StoreMediaConsolidatedDocument_MultiFile(string ObjectID, string DestFileName, string DestinationFilePath, string str_FileSize)
        {
            string strReturn = null;
            ALEngineError ALEngineError = null;
            OMInterface objOMInterface = null;
            OperationQueue ObjOpQueueExecute = null;
            Operation ObjOPExecute = null;
            string strQueueXml = null;
            StringBuilder sb_InputXML = null;
            StringDictionary htInputParams = null;
            sb_InputXML = new StringBuilder(50);

            sb_InputXML.Append(
                                        @"<PROCESSREVIEWDETAILS MODIFIED='TRUE'>
                        <REVIEWFILEID>" + ObjectID + @"</REVIEWFILEID>
                        <FILESYSTEM>
                            <FILE Operation='CREATE'>
                                <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>
                                <NAME>" + ALCommon.TrimAndReplaceSpecialChars(DestFileName) +
                                                    @"</NAME>
                                <DISPLAYNAME>" + ALCommon.TrimAndReplaceSpecialChars(DestFileName) +
                                                            @"</DISPLAYNAME>
                                <PATH>" + ALCommon.TrimAndReplaceSpecialChars(DestinationFilePath) + @"</PATH>
                                <FILESIZE>" + str_FileSize + @"</FILESIZE>
                            </FILE>
                        </FILESYSTEM>
                    </PROCESSREVIEWDETAILS>"
                                        );

            objOMInterface = null;
            ObjOpQueueExecute = null;
            ObjOPExecute = null;
            objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            ObjOpQueueExecute = new OperationQueue(false);

            ObjOPExecute = new Operation("FACET", "UPDATEDATA");
            ObjOPExecute.AddParameter("INPUTXML", sb_InputXML.ToString());
            ObjOpQueueExecute.AddOperation(ObjOPExecute);
            strQueueXml = ObjOpQueueExecute.Xml;
            strReturn = objOMInterface.Execute(ref strQueueXml);

            if (strReturn != null)
            {
                htInputParams = new StringDictionary();
                htInputParams.Add("REVIEWFILEID", ObjectID);
                htInputParams.Add("INPUTXML", sb_InputXML.ToString());
                htInputParams.Add("MOREINFO", "Error while storing consolidated file in Database for Multi File Approval.");
                ALEngineError = new ALEngineError();
                ALEngineError.AppendError("PROCESSREVIEWDETAILS_MODIFICATION_FAILED", this.GetType().ToString(), "StoreMediaConsolidatedDocument_MultiFile()", null, htInputParams, null, strReturn);
                strReturn = ALEngineError.ErrorCollectionXML;
            }

            return strReturn;
        }
        /// <summary>
        /// Builds the consolidated PDF at DestinationFilePath for topic DiscussionId and returns
        /// null, or error XML on failure. The media source is the PATH of xpNav_File, except for
        /// images, where the topic's own attachment is used. PostAdded turns true as soon as the
        /// topic has a post. With no posts nothing is written and DestinationFilePath becomes the
        /// source path.
        /// </summary>
        public string GetMediaConsolidatedDocument(string DiscussionId, XPathNavigator xpNav_File, string MediaType, ref string DestinationFilePath, ref bool PostAdded)
        {
            string strReturn = null;
            string strOutput = null;
            StringBuilder sbInput = null;
            OMInterface objOMInterface = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNavDoc = null;
            string strStreamFilePath = null;
            bool isImage = false;
            XPathNodeIterator nodesPost = null;
            XPathNavigator nodePost = null;
            XPathNavigator nodePath = null;
            string strPostFile = null;
            string strTempFilePath = null;
            string strBinderPath = null;
            /* Pdf Pages not rotated when added in workflow adding as attachment. */
            ALEngineError ALEngineError = null;
            StringDictionary htInputParams = null;
            Hashtable TempAnnotationNodes = null;
            try
            {
                // MediaType is compared case-insensitively; only IMAGE triggers image-to-PDF
                // rendering, and every other value treats the source as an existing PDF.
                if (!string.IsNullOrEmpty(MediaType) && MediaType.ToUpper() == "IMAGE")
                {
                    isImage = true;
                }


                // The search fetches one topic by TOPICID, without authorization and
                // case-insensitively. It selects the topic id, the topic attachment files for
                // images, and through the TOPICPOST relationship each post's attachment file.
                sbInput = new StringBuilder();
                sbInput.Append("<SEARCH>");
                sbInput.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", this.TenantName, this.CurrentLanguage, this.UserID, this.SessionID);
                sbInput.Append("<TARGETOBJECT>TOPIC</TARGETOBJECT>\r\n                               <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n                               <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n                               <TARGETENTITY>\r\n                               <FILTERLIST>\r\n                               <FILTER>\r\n                                <FILTERID>1</FILTERID>\r\n                                <EXPRESSION>TOPICID</EXPRESSION>\r\n                                <OPERATOR>EQUALTO</OPERATOR>");
                sbInput.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", DiscussionId.ToString());
                sbInput.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n                               </FILTER>\r\n                               </FILTERLIST>\r\n                               <SELECTLIST>\r\n                                <EXPRESSION><FIELDNAME>TOPICID</FIELDNAME><ALIAS>TOPICID</ALIAS></EXPRESSION>");
                if (isImage)
                {
                    sbInput.Append("<EXPRESSION><FIELDNAME FileRequired='YES'>TOPICATTACHMENTS</FIELDNAME><ALIAS>TOPICATTACHMENTS</ALIAS></EXPRESSION>");
                }
                sbInput.Append("</SELECTLIST>\r\n                               <RELATIONSHIP NAME='TOPICPOST'>\r\n                                <SELECTLIST><EXPRESSION><FIELDNAME FileRequired='YES'>POSTATTACHMENTS</FIELDNAME><ALIAS>POSTATTACHMENTS</ALIAS></EXPRESSION>\r\n                                </SELECTLIST>\r\n                               </RELATIONSHIP>\r\n                               </TARGETENTITY>\r\n                               </SEARCH>");

                objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                // A non-null return from GetHierarchialData is kept in strReturn and wrapped as
                // error XML at the end; the result rows arrive in strOutput.
                strReturn = objOMInterface.GetHierarchialData(sbInput.ToString(), ref strOutput);

                xpDoc = new XPathDocument(new StringReader(strOutput));
                xpNavDoc = xpDoc.CreateNavigator();
                if (isImage)
                {
                    // For images the xpNav_File argument is replaced by the first file bound to
                    // the topic itself, so the image rendered is the topic attachment.
                    xpNav_File = xpNavDoc.SelectSingleNode("TOPICCOLLECTION/TOPIC/FILESYSTEM/BINDER/FILE");
                }
                strStreamFilePath = xpNav_File.SelectSingleNode("PATH").Value;
                // Every POST under the topic is visited; each post's attachment is an XML file
                // holding its annotations and comments.
                nodesPost = xpNavDoc.Select("TOPICCOLLECTION/TOPIC/TOPICPOST/POST");


                string str_PostXml = null;
                string str_PostAttachments = "";
                string POST = "";
                // These wrappers gather the annotation and comment elements of all posts into one
                // document.
                string str_Annotations = "<annotations>";
                string str_Comments = "<comments>";
                string strW = null;
                string strH = null;

                XPathDocument xPathDocument = null;
                XPathNavigator xPathNavigator = null;

                if (nodesPost != null && nodesPost.Count > 0)
                {
                    // PostAdded is set as soon as posts exist, even if none of them has a readable
                    // attachment file.
                    PostAdded = true;
                    while (nodesPost.MoveNext())
                    {
                        nodePost = nodesPost.Current;
                        nodePath = nodePost.SelectSingleNode("FILESYSTEM/BINDER/FILE/PATH");

                        if (nodePath != null)
                        {
                            strPostFile = nodePath.Value;
                        }

                        if (!string.IsNullOrEmpty(strPostFile))
                        {
                            // The attachment is parsed with DTD processing ignored and no resolver
                            // and must have a root POST element; otherwise reading from it below
                            // throws and the whole method reports an error.
                            xPathDocument = new XPathDocument(XmlReader.Create(new StreamReader(strPostFile), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                            xPathNavigator = xPathDocument.CreateNavigator();
                            xPathNavigator = xPathNavigator.SelectSingleNode("POST");

                            // Width and height come from the first post that defines them, e.g.
                            // posts with w=800 then w=1024 give 800.
                            if (string.IsNullOrEmpty(strW))
                                strW = xPathNavigator.GetAttribute("w", "");
                            if (string.IsNullOrEmpty(strH))
                                strH = xPathNavigator.GetAttribute("h", "");

                            // str_PostAttachments keeps each post's full XML for the trailer
                            // written at the end, while only the annotations and comments sections
                            // go into the merged POST.
                            str_PostAttachments += xPathNavigator.OuterXml;
                            POST = xPathNavigator.InnerXml;
                            // GetInnerValue receives each post's inner XML and a tag pair, and its
                            // results are appended to the running annotations and comments
                            // wrappers.
                            str_Annotations += ALCommon.GetInnerValue(ref POST, "<annotations>", "</annotations>");
                            str_Comments += ALCommon.GetInnerValue(ref POST, "<comments>", "</comments>");
                        }
                    }
                    str_Annotations += "</annotations>";
                    str_Comments += "</comments>";
                    // w and h are quoted with single quotes and become empty strings if no post
                    // had them, which makes float.Parse throw later for images.
                    str_PostXml = "<POST w='" + strW + "' h='" + strH + "'>" + str_Annotations + str_Comments + "</POST>";

                    // The merged XML is passed by ref, so this call may replace it before it is
                    // parsed below.
                    OrderCommentsAccordingToDateTime(ref str_PostXml);

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(str_PostXml);
                    // list holds the annotation elements and list2 the comment elements; each
                    // carries a data attribute of Base64-encoded UTF-8 JSON, decoded further down.
                    XmlNodeList list = xmlDoc.GetElementsByTagName("annotations")[0].ChildNodes;
                    XmlNodeList list2 = xmlDoc.GetElementsByTagName("comments")[0].ChildNodes;
                    Encoding encode = new UTF8Encoding();
                    string jsonText = "";

                    // Maps each annotation id to a table of its comments keyed by their order
                    // index.
                    TempAnnotationNodes = new Hashtable();

                    strTempFilePath = strStreamFilePath;
                    // For images the output path gets a .pdf extension, e.g. scan.png becomes
                    // scan.pdf, matching the rename the caller makes to the stored name.
                    if (isImage)
                    {
                        //generate pdf file
                        DestinationFilePath = DestinationFilePath.Substring(0, DestinationFilePath.LastIndexOf(".")) + ".pdf";
                    }

                    // add annotations
                    if (isImage)
                    {
                        // The page is 5 points larger than the post's w and h with 2.5-point
                        // margins on every side, so the content area is exactly w by h; e.g.
                        // w=800, h=600 give an 805 by 605 page.
                        float fWidth = float.Parse(xmlDoc.DocumentElement.Attributes["w"].Value);
                        float fHeight = float.Parse(xmlDoc.DocumentElement.Attributes["h"].Value);

                        Document document = new Document(new iTextSharp.text.Rectangle(fWidth + 5, fHeight + 5), 2.5f, 2.5f, 2.5f, 2.5f);

                        // The rendered image PDF goes to a temp file named by session and topic,
                        // which is deleted after stamping.
                        strBinderPath = ALCommon.GetTempPath() + this.SessionID.ToString() + "_" + DiscussionId + "_temp.pdf";
                        try
                        {
                            PdfWriter.GetInstance(document, new FileStream(strBinderPath, FileMode.Create));
                            document.Open();
                            using (FileStream FS = new FileStream(strTempFilePath, FileMode.Open))
                            {
                                // The image is decoded with System.Drawing, re-encoded as JPEG in
                                // memory, and added without a border as the page's only element.
                                MemoryStream MS_Jpeg = new MemoryStream(); System.Drawing.Image.FromStream(FS).Save(MS_Jpeg, ImageFormat.Jpeg); iTextSharp.text.Image jpg = iTextSharp.text.Image.GetInstance(MS_Jpeg.ToArray());
                                jpg.BorderWidth = 0.0f;
                                document.Add(jpg);
                            }
                        }
                        catch (DocumentException de)
                        {
                            // Rendering errors are recorded in strReturn but do not stop the
                            // method; stamping still runs on whatever was written, and the text is
                            // wrapped as error XML at the end.
                            strReturn = de.Message;
                        }
                        catch (IOException ioe)
                        {
                            strReturn = ioe.Message;
                        }
                        catch (Exception ex)
                        {
                            strReturn = ex.Message;
                        }
                        finally
                        {
                            // Closing the document in finally flushes the temp PDF, and from here
                            // on stamping reads that file instead of the image.
                            document.Close();
                            strTempFilePath = strBinderPath;
                        }
                    }
                    else
                    {
                        using (FileStream fs = new FileStream(strStreamFilePath, FileMode.Open, FileAccess.Read))
                        {
                            BinaryReader binaryReader = null;
                            binaryReader = new BinaryReader(fs);

                            // A source PDF that ends with the trailer this method appends is
                            // rewritten through PdfReader and PdfStamper into a _temp.pdf copy
                            // beside it, and that copy becomes the input for stamping.
                            if (IsConsolidatedFile(binaryReader))
                            {
                                strTempFilePath = strStreamFilePath.Substring(0, strStreamFilePath.LastIndexOf(".")) + "_temp.pdf";

                                using (FileStream src = new FileStream(strStreamFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                using (FileStream dest = new FileStream(strTempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                    var reader = new PdfReader(src);
                                    var stamper = new PdfStamper(reader, dest);
                                    stamper.Close();
                                }
                            }
                        }
                    }

                    Hashtable loopcheck = null;
                    // For PDFs, loopcheck records a fingerprint for each annotation already in the
                    // source: the string forms of all entries of the annotation dictionary,
                    // concatenated and hashed, keyed by a running index.
                    if (!isImage)
                    {

                        loopcheck = new Hashtable();
                        using (FileStream fs = new FileStream(strStreamFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {

                            PdfReader pdfReader = new PdfReader(fs);

                            // PdfReader numbers pages from 1, so the loop runs from 1 to
                            // NumberOfPages inclusive.
                            for (int i = 1; i <= pdfReader.NumberOfPages; i++)
                            {
                                PdfDictionary pageDict = pdfReader.GetPageN(i);

                                if (pageDict != null)
                                {
                                    PdfArray annots = pageDict.GetAsArray(PdfName.Annots);
                                    if (annots != null)
                                    {
                                        for (int j = 0; j < annots.Size; ++j)
                                        {
                                            PdfDictionary annot = annots.GetAsDict(j);
                                            String annotString = "";
                                            foreach (PdfName key in annot.Keys)
                                            {
                                                annotString = annotString + annot.Get(key).ToString();
                                            }

                                            if (!string.IsNullOrEmpty(annotString))
                                            {
                                                // An annotation whose entries concatenate to an
                                                // empty string gets no fingerprint.
                                                loopcheck.Add(loopcheck.Count, annotString.GetHashCode().ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // Stamping reads the rendered image PDF, the rewritten copy, or the original
                    // PDF, and writes the result to DestinationFilePath.
                    using (FileStream fs = new FileStream(strTempFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (FileStream dest = new FileStream(DestinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {

                        PdfReader pdfReader = new PdfReader(fs);
                        PdfStamper pdfStamper = new PdfStamper(pdfReader, dest);

                        // Comments are grouped first so each annotation below is drawn with its
                        // whole thread; e.g. two comments with annoId A and orderIndex 0 and 1
                        // give A mapped to {0: first, 1: second}, and a repeated orderIndex keeps
                        // the later comment.
                        foreach (System.Xml.XmlNode node in list2)
                        {
                            Hashtable annoJson = null;
                            XmlAttribute myAttribute = node.Attributes["data"];

                            // The decoded JSON must be an object carrying annoId and orderIndex;
                            // otherwise the cast or the conversion throws and the method reports
                            // an error.
                            jsonText = encode.GetString(Convert.FromBase64String(myAttribute.Value));
                            annoJson = (Hashtable)Procurios.Public.JSON.JsonDecode(jsonText);

                            if (TempAnnotationNodes[annoJson["annoId"]] == null)
                            {
                                TempAnnotationNodes[annoJson["annoId"]] = new Hashtable();
                            }
                            (TempAnnotationNodes[annoJson["annoId"]] as Hashtable)[Convert.ToInt32(annoJson["orderIndex"])] = annoJson;
                        }

                        foreach (System.Xml.XmlNode node in list)
                        {
                            string annotationHashcode = node.Attributes["hashcode"].Value;
                            // An annotation is skipped when its hashcode attribute matches a
                            // fingerprint from the source PDF; for images loopcheck is null, so
                            // none are skipped.
                            if (loopcheck == null || !loopcheck.ContainsValue(annotationHashcode))
                            {
                                Hashtable myValuesH = null;
                                XmlAttribute myAttribute = node.Attributes["data"];
                                jsonText = encode.GetString(Convert.FromBase64String(myAttribute.Value));
                                myValuesH = (Hashtable)Procurios.Public.JSON.JsonDecode(jsonText);

                                // Annotations with no comments under their guid are not drawn. The
                                // element name picks the drawing method, and names other than
                                // anchor, area, strikeout and highlight are ignored.
                                if (TempAnnotationNodes[myValuesH["guid"]] != null)
                                {
                                    if (node.Name == "anchor")
                                    {
                                        AddAnchorAnnotation(myValuesH, TempAnnotationNodes[myValuesH["guid"]] as Hashtable, pdfStamper, pdfReader);
                                    }
                                    if (node.Name == "area")
                                    {
                                        AddAreaAnnotation(myValuesH, TempAnnotationNodes[myValuesH["guid"]] as Hashtable, pdfStamper, pdfReader);
                                    }
                                    if (node.Name == "strikeout")
                                    {
                                        AddStrikeoutAnnotation(myValuesH, TempAnnotationNodes[myValuesH["guid"]] as Hashtable, pdfStamper, pdfReader);
                                    }
                                    if (node.Name == "highlight")
                                    {
                                        AddHighlightAnnotation(myValuesH, TempAnnotationNodes[myValuesH["guid"]] as Hashtable, pdfStamper, pdfReader);
                                    }
                                }
                            }
                        }
                        // Closing the stamper writes the finished PDF to the destination before
                        // the trailer is appended.
                        pdfStamper.Close();
                    }

                    if (!string.IsNullOrEmpty(strBinderPath) && File.Exists(strBinderPath))
                    {
                        File.Delete(strBinderPath);
                    }

                    BinaryWriter binaryWriter = null;
                    // The trailer is appended after the PDF so IsConsolidatedFile can spot it by
                    // the last seven bytes; BinaryWriter.Write(string) puts a length prefix before
                    // the UTF-8 text.
                    binaryWriter = new BinaryWriter(new FileStream(DestinationFilePath, FileMode.Append, FileAccess.Write));

                    var myOutput = "$ALSEP$" + str_PostAttachments + "$ALSEP$";
                    // The number is the character count of the first part, markers included; e.g.
                    // post XML of 7 characters gives 21, so the trailer ends in $ALSEP$21$ALSEP$.
                    myOutput = myOutput + myOutput.Length.ToString() + "$ALSEP$";
                    binaryWriter.Write(myOutput);

                    if (binaryWriter != null)
                    {
                        binaryWriter.Close();
                        binaryWriter = null;
                    }

                }
                else
                {
                    // With no posts there is nothing to stamp, so the caller receives the source
                    // file's path as the result.
                    DestinationFilePath = strStreamFilePath;
                }
            }
            catch (Exception e)
            {
                // An exception anywhere above ends here, and its message replaces any earlier
                // error text.
                strReturn = e.Message;
                /* Pdf Pages not rotated when added in workflow adding as attachment. */

            }
            // Any error text, whether from the search, rendering or an exception, is wrapped once
            // as CONSOLIDATION_DOCUMENT_GENERATION_FAILED with the topic id.
            if (strReturn != null)
            {
                htInputParams = new StringDictionary();
                htInputParams.Add("TOPICID", DiscussionId);
                htInputParams.Add("MOREINFO", "Error occurd while creating the consolidated document for Media file.");
                ALEngineError = new ALEngineError();
                ALEngineError.AppendError("CONSOLIDATION_DOCUMENT_GENERATION_FAILED", this.GetType().ToString(), "GetMediaConsolidatedDocument()", null, htInputParams, null, strReturn);
                strReturn = ALEngineError.ErrorCollectionXML;
            }
            return strReturn;
        }

        /// <summary>
        /// Returns true when the last seven bytes of the stream, read as UTF-8, equal the $ALSEP$
        /// marker that GetMediaConsolidatedDocument appends. The reader is left at the end of the
        /// stream. A stream shorter than seven bytes makes the seek before its start throw an
        /// IOException.
        /// </summary>
        private bool IsConsolidatedFile(BinaryReader binaryReader)
        {
            string readvalue = "$ALSEP$";
            int filesize = 7;
            binaryReader.BaseStream.Position = binaryReader.BaseStream.Seek(-(filesize), SeekOrigin.End);

            byte[] data = new byte[filesize];

            data = binaryReader.ReadBytes(filesize);

            string value = System.Text.Encoding.UTF8.GetString(data);

            return value == readvalue;
        }

        /// <summary>
        /// Returns GRAPHICSINFO XML for the connector between activities SA_DefinitionID and
        /// EA_DefinitionID. If a matching transition already has ConnectorGraphicsInfos, that node
        /// is wrapped as is. Otherwise two default points are taken from one of four two-by-two
        /// arrays, chosen by whether the source is a start activity and the target an end activity.
        /// </summary>
        public string GenerateGraphicInfoNodeForTransition(XPathNavigator XPDLProcessNavigator, string SA_DefinitionID, string EA_DefinitionID)
        {
            string xpath = null;
            XPathNavigator transitionNodeNavigator = null;
            XPathNavigator GraphicInfoNavigator = null;
            XPathNavigator ActivityNodeNavigator = null;
            bool isStartActivity = false;
            bool isEndActivity = false;
            string nodeXML = null;
            XPathNavigator StartActivityNavigator = null;
            XPathNavigator EndActivityNavigator = null;

            // The ids are inserted without quotes, so XPath compares them as numbers. The //
            // search looks anywhere in the document, while the activity lookups below are relative
            // to the navigator.
            xpath = "//PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITYID=" + SA_DefinitionID + " and TOACTIVITY/ACTIVITYID=" + EA_DefinitionID + "]";
            transitionNodeNavigator = XPDLProcessNavigator.SelectSingleNode(xpath);
            if (transitionNodeNavigator != null)
            {
                GraphicInfoNavigator = transitionNodeNavigator.SelectSingleNode("ConnectorGraphicsInfos");
                if (GraphicInfoNavigator != null)
                {
                    nodeXML = "<GRAPHICSINFO>" + GraphicInfoNavigator.OuterXml + "</GRAPHICSINFO>";
                }
            }
            // The default is built both when no transition matches and when the matching
            // transition lacks graphics info.
            if (GraphicInfoNavigator == null)
            {
                xpath = "PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + SA_DefinitionID + "]";
                ActivityNodeNavigator = XPDLProcessNavigator.SelectSingleNode(xpath);
                if (ActivityNodeNavigator != null)
                {
                    StartActivityNavigator = ActivityNodeNavigator.SelectSingleNode("STARTACTIVITY");
                    // Only a STARTACTIVITY value of TRUE, in any letter case, marks a start
                    // activity; a missing activity node leaves the flag false, and the same holds
                    // for ENDACTIVITY below.
                    if (StartActivityNavigator.Value.ToUpper() == "TRUE")
                    {
                        isStartActivity = true;
                    }
                }
                xpath = "PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + EA_DefinitionID + "]";
                ActivityNodeNavigator = XPDLProcessNavigator.SelectSingleNode(xpath);
                if (ActivityNodeNavigator != null)
                {
                    EndActivityNavigator = ActivityNodeNavigator.SelectSingleNode("ENDACTIVITY");
                    if (EndActivityNavigator.Value.ToUpper() == "TRUE")
                    {
                        isEndActivity = true;
                    }
                }


                nodeXML = @"<GRAPHICSINFO>
                                                <ConnectorGraphicsInfos>
                                                    <ConnectorGraphicsInfo>";
                // Row 0 of each array is the first point and row 1 the second, with column 0 as X
                // and column 1 as Y. A start source with a non-end target uses SA_IA_Tansition,
                // and a start source with an end target uses SA_EA_Transition.
                if (isStartActivity == true && isEndActivity == false)
                {
                    nodeXML = nodeXML + "<Coordinates XCoordinate='" + SA_IA_Tansition[0, 0] + "' YCoordinate='" + SA_IA_Tansition[0, 1] + "'/>" + @"
                                           <Coordinates XCoordinate='" + SA_IA_Tansition[1, 0] + "' YCoordinate='" + SA_IA_Tansition[1, 1] + "'/>";
                }
                else if (isStartActivity == true && isEndActivity == true)
                {
                    nodeXML = nodeXML + "<Coordinates XCoordinate='" + SA_EA_Transition[0, 0] + "' YCoordinate='" + SA_EA_Transition[0, 1] + "'/>" + @"
                                           <Coordinates XCoordinate='" + SA_EA_Transition[1, 0] + "' YCoordinate='" + SA_EA_Transition[1, 1] + "'/>";
                }
                else if (isStartActivity == false && isEndActivity == false)
                {
                    nodeXML = nodeXML + "<Coordinates XCoordinate='" + IA_IA_Tansition[0, 0] + "' YCoordinate='" + IA_IA_Tansition[0, 1] + "'/>" + @"
                                           <Coordinates XCoordinate='" + IA_IA_Tansition[1, 0] + "' YCoordinate='" + IA_IA_Tansition[1, 1] + "'/>";
                }
                else if (isStartActivity == false)
                {
                    // The four branches cover every combination of the two flags, so the default
                    // always gets exactly two points.
                    if (isEndActivity == true)
                    {
                        nodeXML = nodeXML + "<Coordinates XCoordinate='" + IA_EA_Tansition[0, 0] + "' YCoordinate='" + IA_EA_Tansition[0, 1] + "'/>" + @"
                                           <Coordinates XCoordinate='" + IA_EA_Tansition[1, 0] + "' YCoordinate='" + IA_EA_Tansition[1, 1] + "'/>";
                    }
                }
                nodeXML = nodeXML + @"        </ConnectorGraphicsInfo>
                                            </ConnectorGraphicsInfos>
                                        </GRAPHICSINFO>";
            }

            return nodeXML;
        }
    }
}
