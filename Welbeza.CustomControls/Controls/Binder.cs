/*
 * Keeps a binder's file list as XML in a temporary file named by SourceXMLPath, whose name view
 * state keeps across postbacks. Setting InputXML to a new value writes that file, wrapping text
 * that has no BINDER element. RaisePostBackEvent edits the file when a delete link is clicked, and
 * RenderContents reads it again to show the files still kept. Delete links carry the file's
 * position among all FILE nodes, the same list RaisePostBackEvent selects, so both sides agree on
 * which file is meant.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A binder: a set of files kept as BINDER XML (BINDERID, FILE nodes with FILENAME and an
    /// Operation CREATE/DELETE for pending changes) in the file SourceXMLPath. Shows the files
    /// (comma separated, or as a list); in Edit mode each file has a delete link (marks it
    /// Operation="DELETE" and raises DeleteClick) and the upload button opens UploadUrl.
    /// The hidden field Binder_Hidden_FileCount_&lt;ClientID&gt; holds the number of files kept.
    /// </summary>
    public class Binder : WebControl, IPostBackEventHandler
    {
        public enum Modes { Edit, Readonly }
        public enum LayoutType { Default, CommaSeparated, BinderList, List, TwoColumnsInARow, BinderOnly, TwoColumnsInARowBinderOnly }

        private static readonly object EventActionBarClick = new object();
        private static readonly object EventDeleteClick = new object();

        public Binder() : base(HtmlTextWriterTag.Div) { }

        #region Properties
        private string GetString(string Key) { return (string)ViewState[Key] ?? string.Empty; }
        /// <summary>
        /// Unset flags read as false, so descriptions, the upload link and error messages are all
        /// off by default.
        /// </summary>
        private bool GetBool(string Key) { object obj = ViewState[Key]; return obj != null && (bool)obj; }

        public string TenantName { get { return GetString("TenantName"); } set { ViewState["TenantName"] = value; } }
        public string SolutionName { get { return GetString("SolutionName"); } set { ViewState["SolutionName"] = value; } }
        public string ConfigName { get { return GetString("ConfigName"); } set { ViewState["ConfigName"] = value; } }
        public string ListConfigurationName { get { return GetString("ListConfigurationName"); } set { ViewState["ListConfigurationName"] = value; } }
        public string FieldName { get { return GetString("FieldName"); } set { ViewState["FieldName"] = value; } }
        public string DownloadUrl { get { return GetString("DownloadUrl"); } set { ViewState["DownloadUrl"] = value; } }
        public string UploadUrl { get { return GetString("UploadUrl"); } set { ViewState["UploadUrl"] = value; } }
        public string ErrorMessage { get { return GetString("ErrorMessage"); } set { ViewState["ErrorMessage"] = value; } }
        public bool ShowDescription { get { return GetBool("ShowDescription"); } set { ViewState["ShowDescription"] = value; } }
        public bool ShowUploadButton { get { return GetBool("ShowUploadButton"); } set { ViewState["ShowUploadButton"] = value; } }
        public bool ShowErrorMessage { get { return GetBool("ShowErrorMessage"); } set { ViewState["ShowErrorMessage"] = value; } }

        /// <summary>True drops the pending changes: the binder is read again from InputXML.</summary>
        public bool Reset { get { return GetBool("Reset"); } set { ViewState["Reset"] = value; } }

        public Modes Mode
        {
            // Unset means Readonly: no delete links and no upload link.
            get { object obj = ViewState["Mode"]; return obj == null ? Modes.Readonly : (Modes)obj; }
            set { ViewState["Mode"] = value; }
        }

        public LayoutType Layout
        {
            get { object obj = ViewState["Layout"]; return obj == null ? LayoutType.Default : (LayoutType)obj; }
            set { ViewState["Layout"] = value; }
        }

        /// <summary>The binder XML itself, or the path of a file holding it.</summary>
        public string InputXML
        {
            get { return GetString("InputXML"); }
            set
            {
                // The file is rewritten only when the value changes, Reset is set or the file does
                // not exist yet; otherwise setting the same InputXML again on a postback keeps the
                // pending changes in the file.
                if (value != GetString("InputXML") || Reset || !File.Exists(SourceXMLPath))
                {
                    ViewState["InputXML"] = value;
                    // The value is read as a file path when such a file exists, and is otherwise
                    // taken as the XML text.
                    string str_BinderXML = File.Exists(value) ? File.ReadAllText(value) : value;
                    if (string.IsNullOrEmpty(str_BinderXML) || str_BinderXML.IndexOf("<BINDER", StringComparison.Ordinal) < 0)
                    {
                        // Example: "<FILE><FILENAME>a.txt</FILENAME></FILE>" has no BINDER
                        // element, so it is saved as
                        // "<BINDER><BINDERID></BINDERID><FILE>...</FILE></BINDER>"; an empty value
                        // gives an empty binder.
                        str_BinderXML = "<BINDER><BINDERID></BINDERID>" + (str_BinderXML ?? "") + "</BINDER>";
                    }
                    File.WriteAllText(SourceXMLPath, str_BinderXML);
                }
            }
        }

        /// <summary>The file holding the binder XML with its pending changes.</summary>
        public string SourceXMLPath
        {
            get
            {
                if (ViewState["SourceXMLPath"] == null)
                {
                    // Created on first read and stored in view state, so later postbacks of the
                    // same control use the same temp file.
                    ViewState["SourceXMLPath"] = Path.Combine(Path.GetTempPath(), "Binder_" + Guid.NewGuid().ToString() + ".xml");
                }
                return (string)ViewState["SourceXMLPath"];
            }
        }
        #endregion

        #region Events
        public event EventHandler ActionBarClick
        {
            add { Events.AddHandler(EventActionBarClick, value); }
            remove { Events.RemoveHandler(EventActionBarClick, value); }
        }

        public event EventHandler DeleteClick
        {
            add { Events.AddHandler(EventDeleteClick, value); }
            remove { Events.RemoveHandler(EventDeleteClick, value); }
        }

        /// <summary>"DELETE:&lt;n&gt;" marks the n-th file deleted; any other argument is an action-bar click.</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (eventArgument != null && eventArgument.StartsWith("DELETE:"))
            {
                // The text after "DELETE:" is the index written by RenderContents.
                int iFile = int.Parse(eventArgument.Substring(7));
                XmlDocument XmlDoc_Binder = LoadBinder();
                XmlNodeList XmlNodes_Files = XmlDoc_Binder.SelectNodes("//BINDER/FILE");
                if (iFile >= 0 && iFile < XmlNodes_Files.Count)
                {
                    XmlElement XmlEle_File = (XmlElement)XmlNodes_Files[iFile];
                    // A file added in this session (CREATE) is dropped outright; an existing one
                    // is kept but marked DELETE, which hides it when rendering.
                    if (XmlEle_File.GetAttribute("Operation").ToUpper() == "CREATE")
                    {
                        // Removing a node shifts the later indices; the links are rebuilt from the
                        // saved file on the next render, so they match again.
                        XmlEle_File.ParentNode.RemoveChild(XmlEle_File);
                    }
                    else
                    {
                        XmlEle_File.SetAttribute("Operation", "DELETE");
                    }
                    XmlDoc_Binder.Save(SourceXMLPath);
                }
                // DeleteClick is raised even when the index is out of range and nothing changed.
                EventHandler handler = (EventHandler)Events[EventDeleteClick];
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            else
            {
                EventHandler handler = (EventHandler)Events[EventActionBarClick];
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        private XmlDocument LoadBinder()
        {
            XmlDocument XmlDoc_Binder = new XmlDocument();
            // With no resolver, external resources referenced by the file are not fetched while
            // loading.
            XmlDoc_Binder.XmlResolver = null;
            if (File.Exists(SourceXMLPath))
            {
                XmlDoc_Binder.Load(SourceXMLPath);
            }
            else
            {
                // With no file yet, an empty binder is used and nothing is written.
                XmlDoc_Binder.LoadXml("<BINDER><BINDERID></BINDERID></BINDER>");
            }
            return XmlDoc_Binder;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            XmlNodeList XmlNodes_Files = LoadBinder().SelectNodes("//BINDER/FILE");
            // List layouts put each file in its own div; every other layout uses spans separated
            // by ", ".
            bool bList = Layout == LayoutType.List || Layout == LayoutType.BinderList;
            int iKept = 0;
            StringBuilder sb_Files = new StringBuilder();
            for (int iFile = 0; iFile < XmlNodes_Files.Count; iFile++)
            {
                XmlElement XmlEle_File = (XmlElement)XmlNodes_Files[iFile];
                // Files marked DELETE are skipped but still counted by iFile, so each link keeps
                // its position in the full FILE list. Example: with three files where the second
                // is marked DELETE, the links carry DELETE:0 and DELETE:2 and the count written is
                // 2.
                if (XmlEle_File.GetAttribute("Operation").ToUpper() == "DELETE")
                {
                    continue;
                }
                XmlNode XmlNode_Name = XmlEle_File.SelectSingleNode("FILENAME");
                // A FILE with no FILENAME child shows all of its text instead.
                string str_Name = HttpUtility.HtmlEncode(XmlNode_Name == null ? XmlEle_File.InnerText : XmlNode_Name.InnerText);
                if (iKept > 0 && !bList)
                {
                    sb_Files.Append(", ");
                }
                sb_Files.Append(bList ? "<div class=\"Text\">" : "<span class=\"Text\">");
                sb_Files.Append(str_Name);
                if (ShowDescription && XmlEle_File.SelectSingleNode("DESCRIPTION") != null)
                {
                    sb_Files.Append(" (" + HttpUtility.HtmlEncode(XmlEle_File.SelectSingleNode("DESCRIPTION").InnerText) + ")");
                }
                if (Mode == Modes.Edit)
                {
                    sb_Files.Append(" <a class=\"TextLink\" href=\"javascript:" + Page.ClientScript.GetPostBackEventReference(this, "DELETE:" + iFile) + "\">[x]</a>");
                }
                sb_Files.Append(bList ? "</div>" : "</span>");
                iKept++;
            }
            writer.Write(sb_Files.ToString());
            if (Mode == Modes.Edit && UploadUrl != "")
            {
                // Opens UploadUrl in a 600 by 400 window through a client function OpenNewWindow;
                // this link causes no postback.
                writer.Write(" <a class=\"TextLink\" href=\"javascript:OpenNewWindow('" + HttpUtility.HtmlAttributeEncode(UploadUrl) + "','','width=600,height=400');\">+</a>");
            }
            if (ShowErrorMessage && ErrorMessage != "")
            {
                writer.Write("<div class=\"ErrorText\">" + HttpUtility.HtmlEncode(ErrorMessage) + "</div>");
            }
            // Holds iKept, the number of files shown, under an id built from ClientID.
            writer.Write("<input type=\"hidden\" id=\"Binder_Hidden_FileCount_" + ClientID + "\" value=\"" + iKept + "\"/>");
        }
    }
}
