#region Using
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines;
#endregion

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// File reads of the media-processor jobs and document consolidation, and the PDF placement
    /// of review annotations and their comment threads, that the pieces call.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Files
        /// <summary>
        /// Copies the stored file of field FieldName (FILESYSTEM/FILE[FIELDNAME]) to
        /// DestinationFilePath. FileID, when given, picks that FILEID instead. The file's PATH is
        /// the stored file itself; a relative PATH lies under the tenant's UploadedFiles folder.
        /// Returns null on success, else error collection XML.
        /// </summary>
        private string GetFile(string FileSystemXML, string FieldName, string DestinationFilePath, string FileID)
        {
            XPathNavigator XpNav_File = null;
            string str_SourcePath = null;
            StringDictionary sd_Parameters = null;
            ALEngineError objEngineError = null;

            try
            {
                XpNav_File = new XPathDocument(new StringReader(FileSystemXML)).CreateNavigator();
                if (!string.IsNullOrEmpty(FileID))
                    XpNav_File = XpNav_File.SelectSingleNode("descendant-or-self::FILESYSTEM/FILE[FILEID='" + FileID + "']");
                else
                    XpNav_File = XpNav_File.SelectSingleNode("descendant-or-self::FILESYSTEM/FILE[FIELDNAME='" + FieldName + "']");

                if (XpNav_File == null || XpNav_File.SelectSingleNode("PATH") == null)
                {
                    sd_Parameters = new StringDictionary();
                    sd_Parameters.Add("FIELDNAME", FieldName);
                    sd_Parameters.Add("MOREINFO", "No stored file for the field.");
                    objEngineError = new ALEngineError();
                    objEngineError.AppendError("GET_FILE_FAILED", this.GetType().ToString(), "GetFile()", null, sd_Parameters, null, null);
                    return objEngineError.ErrorCollectionXML;
                }

                str_SourcePath = XpNav_File.SelectSingleNode("PATH").Value;
                if (!Path.IsPathRooted(str_SourcePath.Replace('\\', '/')))
                {
                    str_SourcePath = ALCommon.GetInstallationDir() + this.TenantName + "\\UploadedFiles\\" + str_SourcePath;
                }
                File.Copy(str_SourcePath, DestinationFilePath, true);
                return null;
            }
            catch (Exception ex)
            {
                sd_Parameters = new StringDictionary();
                sd_Parameters.Add("FIELDNAME", FieldName);
                sd_Parameters.Add("DESTINATIONPATH", DestinationFilePath);
                objEngineError = new ALEngineError();
                objEngineError.AppendError("GET_FILE_FAILED", this.GetType().ToString(), "GetFile()", null, sd_Parameters, ex, null);
                return objEngineError.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// The last upload of a review file on a sequential route: walks the route's activities
        /// from the one just before the end activity (EndSequenceNumber) back to the first, and
        /// takes the first that has a response for ReviewFileID with a FILEWITHCOMMENTS file.
        /// LastResponseFiles is that response's FILESYSTEM and LastFileField "FILEWITHCOMMENTS";
        /// both null when nobody uploaded.
        /// </summary>
        private void GetLastFileUploadedForApprovals_MultiFile(XPathNavigator ProcessNavigator, string ReviewFileID, string EndSequenceNumber,
            out XPathNavigator LastResponseFiles, out string LastFileField)
        {
            int int_EndSequence = 0;
            int int_Sequence = 0;
            XPathNavigator XpNav_Activity = null;
            XPathNavigator XpNav_Files = null;
            XPathNodeIterator XpIter_Responses = null;

            LastResponseFiles = null;
            LastFileField = null;
            int.TryParse(EndSequenceNumber, out int_EndSequence);

            for (int_Sequence = int_EndSequence - 1; int_Sequence > 0; int_Sequence--)
            {
                XpNav_Activity = ProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[SEQUENCENUMBER='" + int_Sequence + "']");
                if (XpNav_Activity == null)
                    continue;
                XpIter_Responses = XpNav_Activity.Select("ACTIVITY_RESPONSE/RESPONSE[RESPONSE_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS/REVIEWFILEID='" + ReviewFileID + "']");
                while (XpIter_Responses.MoveNext())
                {
                    XpNav_Files = XpIter_Responses.Current.SelectSingleNode("RESPONSE_ACTIVITYREVIEWDETAILS/ACTIVITYREVIEWDETAILS/FILESYSTEM[FILE/FIELDNAME='FILEWITHCOMMENTS']");
                    if (XpNav_Files != null)
                    {
                        LastResponseFiles = XpNav_Files;
                        LastFileField = "FILEWITHCOMMENTS";
                        return;
                    }
                }
            }
        }
        #endregion

        #region PDF annotation placement
        /// <summary>
        /// The PDF rectangle of an annotation box given in viewer coordinates (origin top left, y
        /// downwards; Rect from (x, y + height) to (x + width, y)) on a page of PageWidth by
        /// PageHeight, turned with the page's rotation so the box sits where the reviewer drew it.
        /// </summary>
        private Rectangle getBounds(PdfStamper Stamper, int PageNo, float PageWidth, float PageHeight, Rectangle Rect)
        {
            float flt_Left = Math.Min(Rect.Left, Rect.Right);
            float flt_Right = Math.Max(Rect.Left, Rect.Right);
            float flt_Top = Math.Min(Rect.Top, Rect.Bottom);
            float flt_Bottom = Math.Max(Rect.Top, Rect.Bottom);
            int int_Rotation = Stamper.Reader.GetPageRotation(PageNo) % 360;

            switch (int_Rotation)
            {
                case 90:
                    return new Rectangle(flt_Top, flt_Left, flt_Bottom, flt_Right);
                case 180:
                    return new Rectangle(PageWidth - flt_Right, flt_Top, PageWidth - flt_Left, flt_Bottom);
                case 270:
                    return new Rectangle(PageWidth - flt_Bottom, PageHeight - flt_Right, PageWidth - flt_Top, PageHeight - flt_Left);
                default:
                    return new Rectangle(flt_Left, PageHeight - flt_Bottom, flt_Right, PageHeight - flt_Top);
            }
        }

        /// <summary>
        /// Writes an annotation's comment thread: comment 0 (the annotation's own text) gets a
        /// popup beside the annotation, and every further comment (keys 1, 2, ... in order) is a
        /// text annotation replying to it (/IRT) with its author, text and date.
        /// </summary>
        private void AddComments(PdfAnnotation Annotation, Rectangle Position, Hashtable Comments, PdfStamper Stamper, int PageNo)
        {
            PdfAnnotation objPopup = null;
            PdfAnnotation objReply = null;
            Hashtable objComment = null;
            Rectangle objPopupRect = null;
            string str_DateTime = null;

            objPopupRect = new Rectangle(Position.Right, Position.Top - 100, Position.Right + 200, Position.Top);
            objPopup = PdfAnnotation.CreatePopup(Stamper.Writer, objPopupRect, null, false);
            Annotation.Popup = objPopup;
            Stamper.AddAnnotation(objPopup, PageNo);

            for (int int_Index = 1; Comments[int_Index] != null; int_Index++)
            {
                objComment = Comments[int_Index] as Hashtable;
                objReply = PdfAnnotation.CreateText(Stamper.Writer, Position, Convert.ToString(objComment["authorName"]), Convert.ToString(objComment["content"]), false, "Comment");
                objReply.Put(PdfName.Irt, Annotation.IndirectReference);
                objReply.Put(new PdfName("RT"), new PdfName("R"));
                str_DateTime = Convert.ToString(objComment["lastModified"]).Replace("GMT", "");
                objReply.Put(PdfName.M, new PdfDate(DateTime.ParseExact(str_DateTime, "ddd MMM dd HH:mm:ss zzzz yyyy", null)));
                Stamper.AddAnnotation(objReply, PageNo);
            }
        }
        #endregion
    }
}
