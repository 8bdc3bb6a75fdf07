/*
 * Draws reviewer markup into PDF pages with iTextSharp and holds helper members and small data
 * classes used by ProcessManagerClass. Four private methods each read one annotation's page, box,
 * colour and optional sub-rectangles from a Hashtable. Each maps the box through getBounds and
 * builds an anchor, rectangle, highlight or strikeout annotation carrying the first comment's
 * author, text and time. Each adds it to the stamper's page and hands it to AddComments; highlight
 * and strikeout do this only when sub-rectangles are given. OrderCommentsAccordingToDateTime
 * rewrites a POST XML so each comment's encoded JSON gets an orderIndex by time within its
 * annotation, quoting IDs for XPath with ToXPathLiteral. Other members send review status updates
 * and start next activities through Framework.OMInterface, format error XML, log and make unique
 * IDs, while the nested and top-level classes hold activity state and filter activities by ID.
 */
#region Namespaces

using System;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.Diagnostics;
using Procurios.Public;
using log4net;
using log4net.Core;
using System.Collections.Specialized;

using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.annotations;
using System.IO;
#endregion

namespace Welbeza.ProcessManager
{
    #region ProcessManagerClass
    /// <summary>
    /// Welbeza Process Manager for taking Care of the Process at Executing Terminal.
    /// This Component is only concern with Executing Terminal. All Meta-Data Information
    /// for this component should resides in Runtime Database under Meta-Database s Schema
    /// Format. As it is used at Client, it should not check for Security Aspect.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Static and shared by every instance; AppendLog writes through it at Info level under the
        /// logger name "ProcessManager", so where entries land depends on the log4net configuration
        /// for that name.
        /// </summary>
        private static readonly log4net.ILog ProcessManager_LogObj = log4net.LogManager.GetLogger("ProcessManager");

        /// <summary>
        /// Adjust PDF type of annotation with type of anchor
        /// </summary>
        /// <param name="o">Annotation object</param>
        /// <param name="comments">
        /// Comments hastable which is assciated with the annotation object
        /// </param>
        /// <param name="stamper">mposted Output File for PDF</param>
        /// <param name="reader"></param>
        private void AddAnchorAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
        {
            // o must hold PageNo, x, y, width, height and color, and comments must hold the first
            // comment under the integer key 0 with authorName, content and lastModified; a missing
            // key 0 makes the property reads below throw. PageNo goes through Convert.ToInt16, so
            // a value above 32767 throws OverflowException before the reader is touched.
            int pageNo = Convert.ToInt16(o["PageNo"]);

            // Page size is read from the reader's page dictionary rather than the stamper and is
            // passed to getBounds with every box that needs converting.
            Rectangle PageSize = PdfReader.GetPageSize(reader.GetPageNRelease(pageNo));

            float PageWidth = PageSize.Width;
            float PageHeight = PageSize.Height;

            // Input y fills the upper-right y slot and y + height the lower-left one; for x=10,
            // y=20, width=30, height=40 this gives Rectangle(10, 60, 40, 20). Every box handed to
            // getBounds in this code is built in this same shape.
            Rectangle rect = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));

            // mposition is the converted box used as the annotation rectangle and passed on to
            // AddComments.
            Rectangle mposition = getBounds(stamper, pageNo, PageWidth, PageHeight, rect);

            PdfContentByte cb = stamper.GetOverContent(pageNo);

            // color is one 32-bit ARGB integer; 16711680 (0xFF0000) gives R=255, G=0, B=0 with
            // alpha 0. The template fill below uses only R, G and B.
            System.Drawing.Color colour = System.Drawing.Color.FromArgb(Convert.ToInt32(o["color"]));

            PdfAnchorAnnotation annot = new PdfAnchorAnnotation(stamper.Writer);
            annot.Rectangle = mposition;
            annot.Color = new BaseColor(colour);
            // /T is written as a Unicode PdfString so author names outside Latin-1 are kept; for
            // markup annotations this is the label viewers show as the author.
            annot.Put(PdfName.T, new PdfString(Convert.ToString((comments[0] as Hashtable)["authorName"]), PdfObject.TEXT_UNICODE));
            annot.Contents = Convert.ToString((comments[0] as Hashtable)["content"]);
            // Open = true asks viewers to show the annotation's popup open rather than collapsed.
            annot.Open = true;

            // lastModified is expected as weekday, month, day, time, "GMT" plus offset, then year;
            // removing "GMT" leaves the offset where the zone specifier reads it. The null
            // provider makes ParseExact use the current culture's day and month names, and any
            // other layout throws FormatException.
            string strDateTime = Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");

            annot.DateTime = DateTime.ParseExact(strDateTime, "ddd MMM dd HH:mm:ss zzzz yyyy", null);

            // halfwidth and halfheight mark the centre of a template two units larger than the
            // box, leaving a one-unit margin; the circle radii come from width alone. For
            // width=20, height=20 the template is 22x22, the centre is (11,11), the outer radius
            // is 11 and the inner radius is 10.
            float halfwidth = float.Parse(o["width"].ToString()) / 2 + 1;
            float halfheight = float.Parse(o["height"].ToString()) / 2 + 1;
            float halfwidth1 = float.Parse(o["width"].ToString()) / 2;

            PdfTemplate tpl = iTextSharp.text.pdf.PdfTemplate.CreateTemplate(stamper.Writer, float.Parse(o["width"].ToString()) + 2, float.Parse(o["height"].ToString()) + 2);
            float x1, y1, x2, y2;
            x1 = halfwidth;
            y1 = halfheight;
            x2 = x1;
            y2 = y1;

            // Radial shading runs around one centre from radius halfwidth1 - 2 in light gray out
            // to halfwidth1 + 1 in white, so the gradient shows as a soft rim.
            PdfShadingPattern gradi = new PdfShadingPattern
            (
                 PdfShading.SimpleRadial
            (
                 stamper.Writer, x1, y1,
                  halfwidth1 - 2, x2, y2, halfwidth1 + 1, BaseColor.LightGray, BaseColor.White)
            );

            // Order matters: the shaded disc is filled first and the smaller coloured disc with
            // its white outline is painted over it, so only the outer ring of the gradient stays
            // visible.
            tpl.SetShadingFill(gradi);
            tpl.Circle(x1, y1, halfwidth1 + 1);
            tpl.Fill();

            tpl.SetRGBColorStroke(System.Drawing.Color.White.R, System.Drawing.Color.White.G, System.Drawing.Color.White.B);
            tpl.SetRGBColorFill(colour.R, colour.G, colour.B);

            tpl.Circle(x1, y1, halfwidth1);
            tpl.FillStroke();

            // The template becomes the normal appearance stream, so viewers draw these two discs
            // as the annotation's look.
            annot.SetAppearance(PdfAnnotation.AppearanceNormal, tpl);

            // The annotation is placed on the page before AddComments receives it together with
            // the same page number and mposition.
            stamper.AddAnnotation(annot, pageNo);

            AddComments(annot, mposition, comments, stamper, pageNo);
        }

        /// <summary>
        /// Adjust PDF type annotation with type Area
        /// </summary>
        /// <param name="o">Annotation object</param>
        /// <param name="comments">
        /// Comments hastable which is assciated with the annotation object
        /// </param>
        /// <param name="stamper">mposted Output File for PDF</param>
        /// <param name="reader"></param>
        private void AddAreaAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
        {
            // Reads the same keys from o and comments as AddAnchorAnnotation and converts the box
            // the same way; here the box is both stroked into the page content and added as a
            // rectangle annotation.
            int pageNo = Convert.ToInt16(o["PageNo"]);

            Rectangle PageSize = PdfReader.GetPageSize(reader.GetPageNRelease(pageNo));

            float PageWidth = PageSize.Width;
            float PageHeight = PageSize.Height;

            Rectangle rect = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));

            Rectangle mposition = getBounds(stamper, pageNo, PageWidth, PageHeight, rect);

            PdfContentByte cb = stamper.GetOverContent(pageNo);

            System.Drawing.Color colour = System.Drawing.Color.FromArgb(Convert.ToInt32(o["color"]));

            // Stroke colour is set on the over-content before the outline is drawn, so the outline
            // takes the annotation's colour.
            cb.SetRGBColorStroke(colour.R, colour.G, colour.B);

            //this is for rectangle annotation
            mposition.Border = Rectangle.BOX;
            // A full BOX border of width 1 in the annotation colour is set on mposition, which
            // cb.Rectangle uses when drawing it; the same object then serves as the annotation
            // rectangle.
            mposition.BorderWidth = 1;
            mposition.BorderColor = new BaseColor(colour);

            // The outline is painted into the page content itself, so it remains on the page
            // independently of the annotation object added below.
            cb.Rectangle(mposition);
            cb.Stroke();
            var annot = new PdfRectAnnotation(stamper.Writer);

            annot.Rectangle = mposition;

            annot.Color = new BaseColor(colour); ;
            annot.Put(PdfName.T, new PdfString(Convert.ToString((comments[0] as Hashtable)["authorName"]), PdfObject.TEXT_UNICODE));
            annot.Contents = Convert.ToString((comments[0] as Hashtable)["content"]);
            annot.Open = true;

            string strDateTime = Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");

            annot.DateTime = DateTime.ParseExact(strDateTime, "ddd MMM dd HH:mm:ss zzzz yyyy", null);

            // No appearance stream is set here, unlike the anchor; the visible box comes from the
            // outline drawn into the page content.
            stamper.AddAnnotation(annot, pageNo);

            AddComments(annot, mposition, comments, stamper, pageNo);
        }

        /// <summary>
        /// Adjust PDF type annotation with type Highlight
        /// </summary>
        /// <param name="o">Annotation object</param>
        /// <param name="comments">
        /// Comments hastable which is assciated with the annotation object
        /// </param>
        /// <param name="stamper">mposted Output File for PDF</param>
        /// <param name="reader"></param>
        private void AddHighlightAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
        {
            // Takes the same inputs as AddAnchorAnnotation plus o["rectangles"], a list of
            // Hashtables with x, y, width and height; the outer box becomes the annotation
            // rectangle and each listed box becomes one quad.
            int pageNo = Convert.ToInt16(o["PageNo"]);

            Rectangle PageSize = PdfReader.GetPageSize(reader.GetPageNRelease(pageNo));

            float PageWidth = PageSize.Width;
            float PageHeight = PageSize.Height;

            Rectangle rect = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));

            Rectangle mposition = getBounds(stamper, pageNo, PageWidth, PageHeight, rect);

            // A missing or non-ArrayList value becomes null through as; null or an empty list
            // skips the annotation entirely, so nothing is added and AddComments is not called.
            ArrayList rectangles = o["rectangles"] as ArrayList;

            PdfContentByte cb = stamper.GetOverContent(pageNo);

            System.Drawing.Color colour = System.Drawing.Color.FromArgb(Convert.ToInt32(o["color"]));
            PdfArray quadArr = new PdfArray();

            if (rectangles != null && rectangles.Count > 0)
            {
                var annot = new PdfHighlightAnnotation(stamper.Writer);
                annot.Rectangle = mposition;
                // The author name goes into both Subject and /T.
                annot.Subject = Convert.ToString((comments[0] as Hashtable)["authorName"]);
                annot.Put(PdfName.T, new PdfString(Convert.ToString((comments[0] as Hashtable)["authorName"]), PdfObject.TEXT_UNICODE));
                annot.Contents = Convert.ToString((comments[0] as Hashtable)["content"]);
                annot.Open = true;
                annot.Color = new BaseColor(colour);

                // Each item is cast to Hashtable by the foreach, so an item of another type throws
                // InvalidCastException. Each is built and converted like the outer box and
                // contributes eight numbers to the quad array.
                foreach (Hashtable rect1 in rectangles)
                {

                    Rectangle rect2 = new Rectangle(float.Parse(rect1["x"].ToString()), float.Parse(rect1["y"].ToString()) + float.Parse(rect1["height"].ToString()), float.Parse(rect1["x"].ToString()) + float.Parse(rect1["width"].ToString()), float.Parse(rect1["y"].ToString()));

                    Rectangle mposition1 = getBounds(stamper, pageNo, PageWidth, PageHeight, rect2);

                    // Points are written as left-top, right-top, left-bottom, right-bottom, read
                    // from the converted box with zero margin; two rectangles give a 16-number
                    // array.
                    quadArr.Add(new PdfNumber(mposition1.GetLeft(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetTop(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetRight(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetTop(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetLeft(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetBottom(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetRight(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetBottom(0)));
                }

                string strDateTime = Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");

                annot.DateTime = DateTime.ParseExact(strDateTime, "ddd MMM dd HH:mm:ss zzzz yyyy", null);

                // QuadPoints is put only after the loop so it holds every rectangle; the date
                // above is parsed exactly as in AddAnchorAnnotation.
                annot.Put(PdfName.Quadpoints, quadArr);

                stamper.AddAnnotation(annot, pageNo);

                AddComments(annot, mposition, comments, stamper, pageNo);
            }
        }

        /// <summary>
        /// Adjust PDF type annotation with type strikeout
        /// </summary>
        /// <param name="o">Annotation object</param>
        /// <param name="comments">
        /// Comments hastable which is assciated with the annotation object
        /// </param>
        /// <param name="stamper">mposted Output File for PDF</param>
        /// <param name="reader"></param>
        private void AddStrikeoutAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
        {
            // Works like AddHighlightAnnotation but with a strikeout annotation: the same keys,
            // the same eight-number order per rectangle, and nothing added when rectangles is null
            // or empty.
            int pageNo = Convert.ToInt16(o["PageNo"]);
            Rectangle PageSize = PdfReader.GetPageSize(reader.GetPageNRelease(pageNo));

            float PageWidth = PageSize.Width;
            float PageHeight = PageSize.Height;

            Rectangle rect = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));

            Rectangle mposition = getBounds(stamper, pageNo, PageWidth, PageHeight, rect);

            ArrayList rectangles = o["rectangles"] as ArrayList;

            PdfContentByte cb = stamper.GetOverContent(pageNo);

            System.Drawing.Color colour = System.Drawing.Color.FromArgb(Convert.ToInt32(o["color"]));

            PdfArray quadArr = new PdfArray();

            if (rectangles != null && rectangles.Count > 0)
            {
                var annot = new PdfStrikeoutAnnotation(stamper.Writer);
                annot.Rectangle = mposition;
                annot.Subject = Convert.ToString((comments[0] as Hashtable)["authorName"]);
                annot.Put(PdfName.T, new PdfString(Convert.ToString((comments[0] as Hashtable)["authorName"]), PdfObject.TEXT_UNICODE));
                annot.Contents = Convert.ToString((comments[0] as Hashtable)["content"]);
                annot.Open = true;
                annot.Color = new BaseColor(colour);

                // Three rectangles produce 24 numbers, eight per rectangle in the same corner
                // order as the highlight.
                foreach (Hashtable rect1 in rectangles)
                {

                    Rectangle rect2 = new Rectangle(float.Parse(rect1["x"].ToString()), float.Parse(rect1["y"].ToString()) + float.Parse(rect1["height"].ToString()), float.Parse(rect1["x"].ToString()) + float.Parse(rect1["width"].ToString()), float.Parse(rect1["y"].ToString()));

                    Rectangle mposition1 = getBounds(stamper, pageNo, PageWidth, PageHeight, rect2);

                    quadArr.Add(new PdfNumber(mposition1.GetLeft(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetTop(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetRight(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetTop(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetLeft(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetBottom(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetRight(0)));
                    quadArr.Add(new PdfNumber(mposition1.GetBottom(0)));
                }

                string strDateTime = Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");

                annot.DateTime = DateTime.ParseExact(strDateTime, "ddd MMM dd HH:mm:ss zzzz yyyy", null);


                annot.Put(PdfName.Quadpoints, quadArr);

                stamper.AddAnnotation(annot, pageNo);

                AddComments(annot, mposition, comments, stamper, pageNo);
            }
        }

        /// <summary>
        /// Sort Comments according to Date-Time.
        /// </summary>
        /// <param name="PostXml"></param>
        private void OrderCommentsAccordingToDateTime(ref string PostXml)
        {
            // Sorting Comments according to DateTime.
            if (!string.IsNullOrEmpty(PostXml))
            {
                // PostXml is read and replaced through ref, and a null or empty value is left
                // untouched. The first pass gives every element under POST/comments helper
                // attributes decoded from its data. The second pass, for each element under
                // POST/annotations, selects its comments, sorts them by time and renumbers them.
                XmlDocument PostXmlDoc = new XmlDocument();
                // This UTF8Encoding decodes every Base64 data attribute in both passes; the
                // rewrite below encodes with Encoding.UTF8.
                UTF8Encoding encoding = new UTF8Encoding();

                PostXmlDoc.LoadXml(PostXml);

                foreach (XmlNode commentsListNode in PostXmlDoc.SelectNodes("POST/comments/*"))
                {
                    XmlAttribute dataAttribute = commentsListNode.Attributes["data"];

                    // data holds Base64 of UTF-8 JSON; a comment element without data, or with
                    // invalid Base64, throws here.
                    string jsonText = encoding.GetString(System.Convert.FromBase64String(dataAttribute.Value));

                    Hashtable jsonAttrHashTable = (Hashtable)JSON.JsonDecode(jsonText);

                    XmlElement ele = (XmlElement)commentsListNode;

                    // Copying annoId, guid and the time into attributes lets the XPath below
                    // filter and sort on them; each key must exist in the JSON or ToString throws
                    // NullReferenceException.
                    ele.SetAttribute("annoId", jsonAttrHashTable["annoId"].ToString());
                    ele.SetAttribute("orderIndex", jsonAttrHashTable["orderIndex"].ToString());
                    ele.SetAttribute("guid", jsonAttrHashTable["guid"].ToString());
                    // lastModified is parsed as in the annotation methods and written with the "u"
                    // pattern, yyyy-MM-dd HH:mm:ssZ, which is the text the sort below compares.
                    ele.SetAttribute("DateTime", string.Format("{0:u}", DateTime.ParseExact(Convert.ToString(jsonAttrHashTable["lastModified"]).Replace("GMT", ""), "ddd MMM dd HH:mm:ss zzzz yyyy", null)));
                }

                XmlAttribute dataAttr;
                string text;
                Hashtable dataHashTable;
                string annotID;
                XPathNavigator navigator;
                XPathExpression expression;
                XPathExpression sortexpression;
                XPathNodeIterator nodeIterator;
                int orderIndex;

                foreach (XmlNode annotNode in PostXmlDoc.SelectNodes("POST/annotations/*"))
                {
                    dataAttr = annotNode.Attributes["data"];

                    text = encoding.GetString(System.Convert.FromBase64String(dataAttr.Value));

                    dataHashTable = (Hashtable)JSON.JsonDecode(text);

                    // The annotation's own guid is the value its comments carry as annoId.
                    annotID = dataHashTable["guid"].ToString();

                    navigator = PostXmlDoc.CreateNavigator();

                    // ToXPathLiteral quotes the guid so values containing quote characters still
                    // form a valid expression.
                    expression = navigator.Compile("POST/comments/*[@annoId=" + ToXPathLiteral(annotID) + "]");

                    sortexpression = navigator.Compile("@DateTime");

                    // AddSort makes the iterator return the matching comments ordered by their
                    // DateTime attribute, compared with DateTimeComparer.
                    expression.AddSort(sortexpression, new DateTimeComparer());

                    nodeIterator = navigator.Select(expression);

                    // Numbering restarts at 0 for each annotation; three comments on one
                    // annotation get orderIndex 0, 1 and 2 in sorted order.
                    orderIndex = 0;

                    while (nodeIterator.MoveNext())
                    {
                        // The element is found again in the XmlDocument by annoId and guid so it
                        // can be edited as an XmlElement; when nothing matches, it is skipped and
                        // the index does not advance.
                        XmlNode node = PostXmlDoc.SelectSingleNode("POST/comments/*[@annoId=" + ToXPathLiteral(annotID) + " and @guid=" + ToXPathLiteral(nodeIterator.Current.GetAttribute("guid", "")) + "]");

                        if (node != null)
                        {
                            XmlElement ele = (XmlElement)node;

                            // Helper attributes are removed so the returned XML carries only the
                            // original ones; comments whose annoId matches no annotation are never
                            // reached here and keep them.
                            ele.RemoveAttribute("orderIndex");
                            ele.RemoveAttribute("annoId");
                            ele.RemoveAttribute("guid");
                            ele.RemoveAttribute("DateTime");

                            XmlAttribute dataAttrib = node.Attributes["data"];

                            string jsonString = encoding.GetString(System.Convert.FromBase64String(dataAttrib.Value));

                            Hashtable jsonAttrHashTable = (Hashtable)JSON.JsonDecode(jsonString);

                            // Only orderIndex changes in the JSON; the object is re-encoded to
                            // JSON, then UTF-8, then Base64, and written back into data.
                            jsonAttrHashTable["orderIndex"] = orderIndex;

                            (node as XmlElement).SetAttribute("data", Convert.ToBase64String(Encoding.UTF8.GetBytes(JSON.JsonEncode(jsonAttrHashTable))));

                            orderIndex++;
                        }
                    }
                }

                // The whole document's OuterXml replaces the caller's string.
                PostXml = PostXmlDoc.OuterXml;
            }
        }

        /// <summary>
        /// Builds an XPath 1.0 string literal that matches the given value exactly.
        /// </summary>
        /// <param name="value">Value to compare against</param>
        /// <returns>XPath string literal expression</returns>
        private static string ToXPathLiteral(string value)
        {
            // XPath 1.0 string literals have no escape character, so the quote type is chosen to
            // avoid the value's own quotes. For example, it's is wrapped in double quotes. The
            // value a'b"c becomes concat('a',"'",'b"c'), with each single quote split out as a
            // double-quoted piece. Null is treated as empty and gives ''.
            if (value == null) value = string.Empty;
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Update the Workflow Process Review record based on the status
        /// of all the Reviews are available for that process.
        /// </summary>
        /// <param name="xpNodeIte_ReviewFiles">
        /// List of Process Reviews for that Process based on its ProcessID
        /// </param>
        /// <param name="ReviewFileStatus">Process Review Status</param>
        /// <returns>string</returns>
        private string UpdateProcessReviewDetails(XPathNodeIterator xpNodeIte_ReviewFiles,
                                                  string ReviewFileStatus)
        {
            // Builds one INPUTXML batch holding an UPDATE operation for each review file whose
            // STATUS is missing, empty or neither COMPLETED nor CANCELLED, each setting STATUS to
            // ReviewFileStatus. Returns null when there are no nodes, no file qualifies, or
            // Execute returns null; otherwise it returns error collection XML.
            Framework.OMInterface objZENVIVIA = new Framework.OMInterface(base.UserID,
                                                                     base.CurrentLanguage,
                                                                     base.TenantName);
            StringBuilder strBuilderInputXml = new StringBuilder(100);
            string strProcessReviewFilesUpdate = null;
            string ReviewFilesStatus = null;
            bool IsEditReviewFiles = false;  // Need Edit on the Review Files.
            bool ProcessReviewEdited = false; // Process Review Record has been Modified
            if (xpNodeIte_ReviewFiles.Count > 0)
            {
                strBuilderInputXml.Append("<INPUTXML>");
                foreach (XPathNavigator xPathNav in xpNodeIte_ReviewFiles)
                {
                    // Reset for each node so one file's decision never carries over to the next.
                    IsEditReviewFiles = false;

                    if (xPathNav.SelectSingleNode("STATUS") != null)
                    {
                        ReviewFilesStatus = xPathNav.SelectSingleNode("STATUS").Value;
                    }
                    else
                    {
                        ReviewFilesStatus = "";
                    }

                    // Comparison is done on the upper-cased status, so "completed" is treated as
                    // final and skipped, while "InProgress" or an empty status gets updated.
                    if (string.IsNullOrEmpty(ReviewFilesStatus))
                    {
                        IsEditReviewFiles = true;
                    }
                    else if (!string.IsNullOrEmpty(ReviewFilesStatus) &&
                             ReviewFilesStatus.ToUpper() != "COMPLETED" &&
                             ReviewFilesStatus.ToUpper() != "CANCELLED")
                    {
                        IsEditReviewFiles = true;
                    }

                    if (IsEditReviewFiles)
                    {
                        ProcessReviewEdited = true; // Status changed means. need to Update the Process Reviews.
                        // Each qualifying node must have a REVIEWFILEID child; without one, .Value
                        // throws NullReferenceException.
                        strBuilderInputXml.Append(@"<OPERATION>
                                                <OBJECTNAME>FACET</OBJECTNAME>
                                                <METHOD>UPDATE</METHOD>
                                                <PARAM Name='INPUTXML'>
                                                    <PROCESSREVIEWDETAILS MODIFIED='TRUE'>
                                                        <REVIEWFILEID>" + xPathNav.SelectSingleNode("REVIEWFILEID").Value + @"</REVIEWFILEID>
                                                        <STATUS>" + ReviewFileStatus + @"</STATUS>
                                                    </PROCESSREVIEWDETAILS>
                                                </PARAM>
                                            </OPERATION>");
                    }
                }

                // If ProcessReview Record has been edited. not all. means updated 
                // reviews will call the OM:Update
                if (ProcessReviewEdited)
                {
                    // TRANSACTION TRUE is appended after all operations and before INPUTXML is
                    // closed, so every update goes out in a single Execute call.
                    strBuilderInputXml.Append(@"<TRANSACTION>TRUE</TRANSACTION>
                                  </INPUTXML>");

                    string strInputXML = strBuilderInputXml.ToString();
                    // A null reply from Execute means success; any non-null reply is handled as a
                    // failure below.
                    strProcessReviewFilesUpdate = objZENVIVIA.Execute(ref strInputXML);

                    // Error Handler
                    if (strProcessReviewFilesUpdate != null)
                    {
                        // The exact XML sent and a message are added to the error context, so the
                        // error record shows what was attempted.
                        System.Collections.Specialized.StringDictionary dictionaryExceptions = new System.Collections.Specialized.StringDictionary();
                        dictionaryExceptions.Add("INPUTXML", strInputXML);
                        dictionaryExceptions.Add("MOREINFO", "Error while updating Process Review File Status.");

                        Services.Engines.ALEngineError objError = new Services.Engines.ALEngineError();
                        objError.AppendError("WORKFLOWPROCESS_REVIEWUPDATE_FAILED",
                                              this.GetType().ToString(),
                                              "UpdateProcessReviewDetails()",
                                              null,
                                              dictionaryExceptions,
                                              null,
                                              strProcessReviewFilesUpdate);

                        // The caller receives ALEngineError's collected error XML in place of the
                        // raw reply.
                        strProcessReviewFilesUpdate = objError.ErrorCollectionXML;
                        return strProcessReviewFilesUpdate;
                    }
                }
            }
            return strProcessReviewFilesUpdate;
        }

        /// <summary>
        /// Start Next chain of Activities for the Input Activity.
        /// </summary>
        /// <param name="str_ActivityID">Activity ID Whose Transition has to be fired</param>
        /// <returns>Output Target Activity XML or Error Info XML</returns>
        private string StartNextProcess(string str_ActivityID)
        {
            Framework.OMInterface objZENVIVIA = null;
            string strProcessName = null;
            string strSearchXML = null;
            string strProcessDetails = null;
            XPathDocument xpDoc_XPath = null;
            XPathNavigator xpNavigator = null;
            XPathNavigator xpNode_WorkProcess = null;

            // GetHierarchialData returns null on success and puts the activity XML in
            // strProcessName through ref; a non-null return is handed straight back.
            // StartNextActivities is called only when
            // ACTIVITYCOLLECTION/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS exists and has
            // children; otherwise null is returned.
            strSearchXML = getSearchXMLForActivity(str_ActivityID);

            objZENVIVIA = new Framework.OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);

            strProcessDetails = objZENVIVIA.GetHierarchialData(strSearchXML, ref strProcessName);

            if (strProcessDetails == null)
            {
                xpDoc_XPath = new XPathDocument(new StringReader(strProcessName));
                xpNavigator = xpDoc_XPath.CreateNavigator();
                xpNavigator = xpNavigator.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
                if (xpNavigator != null)
                {
                    xpNode_WorkProcess = xpNavigator.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
                    if (xpNode_WorkProcess != null)
                    {
                        // Reading WORKFLOWPROCESSID requires that child to exist; without it
                        // .Value throws NullReferenceException before the HasChildren check.
                        string ProcessDefinitionID = xpNode_WorkProcess.SelectSingleNode("WORKFLOWPROCESSID").Value;
                        if (xpNode_WorkProcess.HasChildren)
                        {
                            // The activity ID must parse as a UInt64; a negative or non-numeric
                            // string throws here.
                            strProcessDetails = StartNextActivities(Convert.ToUInt64(str_ActivityID), xpNode_WorkProcess);
                        }
                    }
                }
            }

            return strProcessDetails;
        }


        /// <summary>
        /// Logging information to Appender.This appender is configured to log information
        /// to daily rolling file.
        /// </summary>
        /// <param name="LogXML">XML containing Logging Information</param>
        private void AppendLog(string LogXML)
        {
            // Logged at Info level, so entries appear only when the "ProcessManager" logger is
            // enabled for Info.
            ProcessManager_LogObj.Info(LogXML);
        }// Function - AppendLog


        /// <summary>
        /// Prepare Error XML with Standard Format.
        /// </summary>
        /// <param name="InstanceID"></param>
        /// <param name="InstanceType"></param>
        /// <param name="ExcepObj"></param>
        /// <param name="ErrorXML"></param>
        /// <returns>String object</returns>
        private string PrepareErrorXML(string InstanceID,
                                       string InstanceType,
                                       Exception ExcepObj,
                                       string ErrorXML)
        {

            //Format The error XMl <ERRORINFO>
            //                              <TENANTNAME>MyTenant</TENANTNAME>
            //                              <ERRORTYPE>EXCEPTION/ERROR</ERRORTYPE>
            //                              <INSTANCETYPE>PROCESSINSTANCE/ACTIVITYINSTANCE</INSTANCETYPE>
            //                              <INSTANCEID>12NY777262</INSTANCEID>
            //                              <ADDITIONALINFO>
            //                              </ADDITIONALINFO>
            //                              <STACKTRACE></STACKTRACE>
            //                      </ERRORINFO>"

            StringBuilder errDescXML = new StringBuilder(200);
            string stackTrace = string.Empty;

            // A null exception marks the entry as ERROR with an empty stack trace. Any exception
            // marks EXCEPTION and supplies its StackTrace, which is null, and so formats as empty,
            // for an exception that was never thrown.
            string ErrorType = (ExcepObj == null) ? "ERROR" : "EXCEPTION";
            if (ExcepObj != null) stackTrace = ExcepObj.StackTrace;

            // Values are inserted as given, so XML passed in ErrorXML ends up as child markup
            // inside ADDITIONALINFO; TenantName comes from the base class.
            errDescXML.AppendFormat(@"<ERRORINFO>
                                        <TENANTNAME>{0}</TENANTNAME>
                                        <ERRORTYPE>{1}</ERRORTYPE>
                                        <INSTANCETYPE>{2}</INSTANCETYPE>
                                        <INSTANCEID>{3}</INSTANCEID>
                                        <ADDITIONALINFO>{4}</ADDITIONALINFO>                                        
                                        <STACKTRACE>{5}</STACKTRACE>
                                    </ERRORINFO>",
                                    this.TenantName,
                                    ErrorType,
                                    InstanceType,
                                    InstanceID,
                                    ErrorXML,
                                    stackTrace);

            return errDescXML.ToString();
        }// Function - PrepareErrorXML

        /// <summary>
        /// GenerateUniqueID fills the value through ref starting from 0, and the number is returned
        /// as a decimal string.
        /// </summary>
        private string GetUniqueId()
        {
            UInt64 uniqueId = 0;
            ALCommon.GenerateUniqueID(ref uniqueId);
            return uniqueId.ToString();
        }

        /// <summary>
        /// Class to invoke Activity Engine 1.Adavnced Call and
        /// Pass Context option to create and execute activity
        /// on new Thread.
        /// Context Info : ActivityDef ID,ProcessDef ID,PackageDef ID
        ///               Process Start Date
        ///                Process Instance ID
        /// </summary>
        public class CreateActivityOnThread
        {

            #region PrivateMembers
            /// <summary>
            /// Holds the context for creating one activity on a separate thread: definition IDs,
            /// instance IDs, input XML, the process navigator, a sequence number and the activity
            /// instance XML. Process and package definition IDs and the start date have no setters,
            /// so only a constructor can set them.
            /// </summary>
            private string m_ProcessDefinitionID;
            private string m_PackageDefinitionID;
            private string m_ProcessInstanceID;
            private string m_ActivityDefinitionID;
            private DateTime m_ProcessStartDate;

            private XPathDocument m_InputDocument;
            private XPathNavigator m_XPDLProcessNavigator;
            private int m_SequenceNumber;

            private string m_ActivityInstanceID;
            private string m_ActivityInstanceXML;

            /// <summary>
            /// The class itself never assigns these public fields, so each stays null until the
            /// code holding the instance sets it.
            /// </summary>
            public WaitHandle eventHandle;
            public Hashtable TestCreatedActivites;
            public Hashtable TestActivitiesToCreate;
            /// <summary>
            /// ProcessActivity Node Received
            /// </summary>
            public XmlNode ProcessActivityNode;
            /// <summary>
            /// OutPut XMl Document. This Document has to be combined
            /// too ActivityInstnaceXML String
            /// </summary>
            public XmlDocument ReturnOutputXMLDoc;
            public XmlDocument XPDLTransitionDocument;

            #endregion

            /// <summary>
            /// Sets all four IDs to "0" and SequenceNumber to 0; ProcessStartDate stays
            /// DateTime.MinValue and the instance ID, XML and navigator fields stay null.
            /// </summary>
            public CreateActivityOnThread()
            {
                m_ProcessDefinitionID = "0";
                m_PackageDefinitionID = "0";
                m_ProcessInstanceID = "0";
                m_ActivityDefinitionID = "0";
                m_SequenceNumber = 0;
            }

            /// <summary>
            /// Sets the definition IDs and start date only; ProcessInstanceID stays null here, not
            /// "0" as in the parameterless constructor, and SequenceNumber stays 0.
            /// </summary>
            public CreateActivityOnThread(string ProcessDefID,
                                          string PackageDefID,
                                          string ActDefID,
                                          DateTime ProcStDate)
            {
                m_ProcessDefinitionID = ProcessDefID;
                m_PackageDefinitionID = PackageDefID;
                m_ActivityDefinitionID = ActDefID;
                m_ProcessStartDate = ProcStDate;
            }

            #region Public Properties

            public string ProcessDefinitionID
            {
                get
                {
                    return m_ProcessDefinitionID;
                }
            }

            public string PackageDefinitionID
            {
                get
                {
                    return m_PackageDefinitionID;
                }
            }

            /// <summary>
            /// Unlike the process and package definition IDs, the activity definition ID can be
            /// replaced after construction.
            /// </summary>
            public string ActivityDefinitionID
            {
                get
                {
                    return m_ActivityDefinitionID;
                }
                set
                {
                    m_ActivityDefinitionID = value;
                }
            }

            public DateTime ProcessStartDate
            {
                get
                {
                    return m_ProcessStartDate;
                }
            }

            public XPathDocument InputDocument
            {
                get
                {
                    return m_InputDocument;
                }
                set
                {
                    m_InputDocument = value;
                }
            }

            public XPathNavigator XPDLProcessNavigator
            {
                get
                {
                    return m_XPDLProcessNavigator;
                }
                set
                {
                    m_XPDLProcessNavigator = value;
                }
            }

            public int SequenceNumber
            {
                get
                {
                    return m_SequenceNumber;
                }
                set
                {
                    m_SequenceNumber = value;
                }
            }

            public string ProcessInstanceID
            {
                get
                {
                    return m_ProcessInstanceID;
                }
                set
                {
                    m_ProcessInstanceID = value;
                }
            }

            public string ActivityInstanceID
            {
                get
                {
                    return m_ActivityInstanceID;
                }
                set
                {
                    m_ActivityInstanceID = value;
                }
            }
            /// <summary>
            /// Activity Instance for the Next Activity. We have to prepare again
            /// using CreateActivity()
            /// </summary>
            public string ActivityInstanceXML
            {
                get
                {
                    return m_ActivityInstanceXML;
                }
                set
                {
                    m_ActivityInstanceXML = value;
                }
            }
            #endregion
        }
    }
    #endregion

    #region TimeLine Status Classes.
    /// <summary>
    /// Subsidiary Time Line Class
    /// </summary>
    class ActivityTLStatus
    {
        /// <summary>
        /// Pairs one activity ID with a TimeLineStatus value; both can be replaced through the
        /// properties.
        /// </summary>
        private string m_ActivityID;
        private TimeLineStatus m_ActivityStatus;

        public string ActivityID
        {
            get
            {
                return m_ActivityID;
            }
            set
            {
                m_ActivityID = value;
            }

        }

        public TimeLineStatus Status
        {
            get
            {
                return m_ActivityStatus;
            }
            set
            {
                m_ActivityStatus = value;
            }
        }

        /// <summary>
        /// Leaves ActivityID null and Status at the default value of TimeLineStatus.
        /// </summary>
        public ActivityTLStatus()
        { }

        public ActivityTLStatus(string AID, TimeLineStatus Status)
        {
            m_ActivityID = AID;
            m_ActivityStatus = Status;
        }
    }
    #endregion

    #region Activity Creation Option Class
    /// <summary>
    /// Subsidiary Class for Activiy Engine.Used when we call
    /// the Activity Engine : 2 with Only Activity Definition ID
    /// </summary>
    public class Activity
    {
        /// <summary>
        /// Fields are protected so derived classes can set ActualEndDate and Status, which have no
        /// public setters; in this class only the constructors assign them. ActivityType and
        /// ResourceRequestID are never set by a constructor.
        /// </summary>
        protected string m_ActivityID;
        protected DateTime m_StartDate;
        protected DateTime m_DueDate;
        protected string m_ActivityInfoID;
        protected string m_Duration;
        protected bool m_Modified;
        protected DateTime m_ActualEndDate;
        protected string m_Status;
        protected string m_ActivityType;
        protected string m_ResourceRequestID;

        /// <summary>
        /// Leaves strings null, dates at DateTime.MinValue and Modified false.
        /// </summary>
        public Activity()
        { }

        /// <summary>
        /// This six-argument form leaves ActualEndDate at DateTime.MinValue; the seven-argument
        /// form below also sets it.
        /// </summary>
        public Activity(string ActivityID, DateTime StartDate, DateTime DueDate,
                        string ActivityInfoID, string Duration, string Status)
        {
            try
            {
                m_ActivityID = ActivityID;
                m_StartDate = StartDate;
                m_DueDate = DueDate;
                m_ActivityInfoID = ActivityInfoID;
                m_Duration = Duration;
                m_Status = Status;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public Activity(string ActivityID, DateTime StartDate, DateTime DueDate, DateTime ActEndDate,
                        string ActivityInfoID, string Duration, string Status)
        {
            try
            {
                m_ActivityID = ActivityID;
                m_StartDate = StartDate;
                m_DueDate = DueDate;
                m_ActivityInfoID = ActivityInfoID;
                m_Duration = Duration;
                m_ActualEndDate = ActEndDate;
                m_Status = Status;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #region Public Members

        public string ActivityID
        {
            get
            {
                return m_ActivityID;
            }
            set
            {
                m_ActivityID = value;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return m_StartDate;
            }
            set
            {
                m_StartDate = value;
            }
        }

        public DateTime DueDate
        {
            get
            {
                return m_DueDate;
            }
            set
            {
                m_DueDate = value;
            }
        }

        public string ActivityInfoID
        {
            get
            {
                return m_ActivityInfoID;
            }
            set
            {
                m_ActivityInfoID = value;
            }
        }

        public string Duration
        {
            get
            {
                return m_Duration;
            }
            set
            {
                m_Duration = value;
            }
        }

        /// <summary>
        /// No constructor sets Modified, so it starts false and changes only through this setter or
        /// a derived class.
        /// </summary>
        public bool Modified
        {
            get
            {
                return m_Modified;
            }
            set
            {
                m_Modified = value;
            }
        }

        /// <summary>
        /// Read-only: the value comes from the seven-argument constructor or a derived class,
        /// otherwise DateTime.MinValue.
        /// </summary>
        public DateTime ActualEndDate
        {
            get
            {
                return m_ActualEndDate;
            }
        }

        public string Status
        {
            get
            {
                return m_Status;
            }
        }

        public string ActivityType
        {
            get
            {
                return m_ActivityType;
            }
            set
            {
                m_ActivityType = value;
            }
        }

        public string ResourceRequestID
        {
            get
            {
                return m_ResourceRequestID;
            }
            set
            {
                m_ResourceRequestID = value;
            }
        }
        #endregion
    }
    #endregion

    #region Subside Class - Filter

    /// <summary>
    /// Internal Class Used by OnID Filtering
    /// </summary>
    class ActivityFilter
    {
        /// <summary>
        /// Holds the one ID to match; FilterByActivityID has the Predicate&lt;Activity&gt;
        /// signature, so it can be passed where such a predicate is taken.
        /// </summary>
        private string m_ActivityID;
        public ActivityFilter(string ActivityID)
        {
            m_ActivityID = ActivityID;
        }

        public bool FilterByActivityID(Activity AObj)
        {
            // String == compares ordinally and case-sensitively, so "A1" does not match "a1"; two
            // null IDs match, and a null AObj throws NullReferenceException.
            if (AObj.ActivityID == m_ActivityID)
                return true;
            return false;
        }
    }
    #endregion
}
