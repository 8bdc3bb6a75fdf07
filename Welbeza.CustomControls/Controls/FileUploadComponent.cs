/*
 * Saves each posted file under UploadFolder with a GUID prefix and records it in an XML listing at
 * SourceXMLPath, whose name persists in view state so successive postbacks share it. OnPreRender
 * registers the control for postback data and sets the form to multipart, so LoadPostData runs and
 * finds the file in Request.Files under UniqueID. LoadPostData either starts a new listing or, in
 * MULTIPLE mode, appends to the existing one. RenderContents then reads the same listing to show
 * the file names and set the hidden flag.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A file field: a file input whose posted file is saved in UploadFolder and listed in the XML
    /// file SourceXMLPath (FILESYSTEM/FILE with FILENAME, FILEPATH, DESCRIPTION and Operation="CREATE").
    /// SYNCHRONOUS keeps one file (a new one replaces it), MULTIPLE adds each posted file.
    /// The hidden field FileUpload_Hidden_IsFileUploaded_&lt;ClientID&gt; says YES when a file is held.
    /// </summary>
    public class FileUploadComponent : WebControl, IPostBackDataHandler
    {
        public enum FileUploadTypes { SYNCHRONOUS, MULTIPLE }

        public FileUploadComponent() : base(HtmlTextWriterTag.Span) { }

        #region Properties
        public FileUploadTypes FileUploadType
        {
            // Defaults to SYNCHRONOUS when nothing is stored; view state keeps the choice across
            // postbacks.
            get { object obj = ViewState["FileUploadType"]; return obj == null ? FileUploadTypes.SYNCHRONOUS : (FileUploadTypes)obj; }
            set { ViewState["FileUploadType"] = value; }
        }

        public bool ShowDescription
        {
            get { object obj = ViewState["ShowDescription"]; return obj != null && (bool)obj; }
            set { ViewState["ShowDescription"] = value; }
        }

        /// <summary>Folder the posted files are saved in (the system temp folder when not set).</summary>
        public string UploadFolder
        {
            // Read on every call, so a later setting changes where the next saved files go; the
            // default is the server's temp folder.
            get { return (string)ViewState["UploadFolder"] ?? Path.GetTempPath(); }
            set { ViewState["UploadFolder"] = value; }
        }

        /// <summary>The XML file listing the held files; made in UploadFolder on first use.</summary>
        public string SourceXMLPath
        {
            get
            {
                // The name is generated once and stored in view state, so later reads and
                // postbacks reuse the same listing. It is built from UploadFolder at the first
                // read, so setting UploadFolder after that does not move the listing.
                if (ViewState["SourceXMLPath"] == null)
                {
                    ViewState["SourceXMLPath"] = Path.Combine(UploadFolder, "FileUpload_" + Guid.NewGuid().ToString() + ".xml");
                }
                return (string)ViewState["SourceXMLPath"];
            }
            set { ViewState["SourceXMLPath"] = value; }
        }

        /// <summary>Client function copying the typed description into the posted fields.</summary>
        public string JavascriptFunctionName
        {
            get { return "UpdateFileDescription_" + ClientID; }
        }
        #endregion

        #region IPostBackDataHandler
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // The key UniqueID matches the name of the file input written in RenderContents, and
            // the description key matches the name of the text input.
            HttpPostedFile objPostedFile = Page == null ? null : Page.Request.Files[UniqueID];
            string str_Description = postCollection[UniqueID + "$Description"];
            // A missing or empty upload returns false with nothing saved and the listing
            // untouched, so a postback without a new file keeps the files already held.
            if (objPostedFile == null || objPostedFile.ContentLength == 0 || string.IsNullOrEmpty(objPostedFile.FileName))
            {
                return false;
            }
            // Turning backslashes into slashes lets Path.GetFileName drop any directory part the
            // browser sent: C:\docs\a.txt becomes a.txt.
            string str_FileName = Path.GetFileName(objPostedFile.FileName.Replace('\\', '/'));
            // The GUID prefix keeps two uploads with the same name from overwriting each other in
            // the folder.
            string str_SavedPath = Path.Combine(UploadFolder, Guid.NewGuid().ToString() + "_" + str_FileName);
            objPostedFile.SaveAs(str_SavedPath);

            XmlDocument XmlDoc_Files = new XmlDocument();
            XmlDoc_Files.XmlResolver = null;
            // Only MULTIPLE adds to an existing listing; SYNCHRONOUS, or a first upload, starts an
            // empty FILESYSTEM root, so the listing then holds just the new file.
            if (File.Exists(SourceXMLPath) && FileUploadType == FileUploadTypes.MULTIPLE)
            {
                XmlDoc_Files.Load(SourceXMLPath);
            }
            else
            {
                XmlDoc_Files.LoadXml("<FILESYSTEM/>");
            }
            XmlElement XmlEle_File = XmlDoc_Files.CreateElement("FILE");
            XmlEle_File.SetAttribute("Operation", "CREATE");
            XmlEle_File.AppendChild(XmlDoc_Files.CreateElement("FILENAME")).InnerText = str_FileName;
            XmlEle_File.AppendChild(XmlDoc_Files.CreateElement("FILEPATH")).InnerText = str_SavedPath;
            XmlEle_File.AppendChild(XmlDoc_Files.CreateElement("DESCRIPTION")).InnerText = str_Description ?? string.Empty;
            XmlDoc_Files.DocumentElement.AppendChild(XmlEle_File);
            XmlDoc_Files.Save(SourceXMLPath);
            // Returning true makes the page call RaisePostDataChangedEvent, which does nothing
            // here.
            return true;
        }

        public void RaisePostDataChangedEvent() { }
        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
            {
                // The file arrives in Request.Files rather than under a form key equal to
                // UniqueID, so without this registration the page would not call LoadPostData.
                Page.RegisterRequiresPostBack(this);
                if (Page.Form != null)
                {
                    // Without multipart encoding the browser posts only the file name, and
                    // Request.Files stays empty.
                    Page.Form.Enctype = "multipart/form-data";
                }
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            StringBuilder sb_Files = new StringBuilder();
            int iFiles = 0;
            // With no listing file yet, nothing is listed and the hidden flag below is NO.
            if (File.Exists(SourceXMLPath))
            {
                XmlDocument XmlDoc_Files = new XmlDocument();
                XmlDoc_Files.XmlResolver = null;
                XmlDoc_Files.Load(SourceXMLPath);
                foreach (XmlNode XmlNode_File in XmlDoc_Files.SelectNodes("FILESYSTEM/FILE"))
                {
                    XmlNode XmlNode_Name = XmlNode_File.SelectSingleNode("FILENAME");
                    sb_Files.Append("<div class=\"Text\">" + HttpUtility.HtmlEncode(XmlNode_Name == null ? "" : XmlNode_Name.InnerText) + "</div>");
                    iFiles++;
                }
            }
            writer.Write(sb_Files.ToString());
            // A disabled control still lists its files but offers no inputs to add more.
            if (Enabled)
            {
                writer.Write("<input type=\"file\" class=\"Text\" id=\"" + ClientID + "_File\" name=\"" + UniqueID + "\"/>");
                if (ShowDescription)
                {
                    writer.Write("<input type=\"text\" class=\"Text\" id=\"" + ClientID + "_Description\" name=\"" + UniqueID + "$Description\"/>");
                }
            }
            writer.Write("<input type=\"hidden\" id=\"FileUpload_Hidden_IsFileUploaded_" + ClientID + "\" value=\"" + (iFiles > 0 ? "YES" : "NO") + "\"/>");
            // The emitted function sets the hidden flag to YES once a file is chosen in the
            // browser, so client script can see a pending upload before posting.
            writer.Write("<script type=\"text/javascript\">function " + JavascriptFunctionName + "(){var f=document.getElementById('" + ClientID + "_File');var h=document.getElementById('FileUpload_Hidden_IsFileUploaded_" + ClientID + "');if(f&&h&&f.value!=''){h.value='YES';}}</script>");
        }
    }
}
