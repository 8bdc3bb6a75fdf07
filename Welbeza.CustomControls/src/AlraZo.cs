/*
 * Renders a file upload field built around an embedded Flash object, and handles the page
 * callbacks its generated script sends back. In single-file mode it shows a button with a progress
 * bar; in multiple-file mode it shows a table of queued files with start, select-more and
 * remove-all actions. Render writes JavaScript functions whose names end in ClientID, and passes
 * the object an upload URL made of Upload.axd plus a query string of the settings kept in
 * ViewState. On a callback, RaiseCallbackEvent picks a branch from markers in the argument; that
 * branch raises one of the four events or builds HTML, and leaves the reply in _CallbackArgs for
 * GetCallbackResult to return. Handlers must be attached before Render, because Render decides
 * from them whether a finished upload is reported to the server.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using Welbeza.Solutions;
using Welbeza;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// Implements ICallbackEventHandler, so ASP.NET calls RaiseCallbackEvent and then
    /// GetCallbackResult on the same instance within one callback request. The _CallbackArgs field
    /// carries the reply between those two calls. DefaultEvent names OnUploadComplete for
    /// designers.
    /// </summary>
    [
Description("File upload control that supports upload of multiple files at a time."),
DefaultEvent("OnUploadComplete")
]
    public class AlraZo : Control, ICallbackEventHandler
    {
        /// <summary>
        /// File name of the Flash movie, loaded from /{TenantName}/common/swf/ in both modes. The
        /// path passes through ALSolutionCommon.AppendLastModifiedOn before it is written into both
        /// the data attribute and the movie parameter.
        /// </summary>
        private const string FLASH_SWF = "FileUploadEx.swf";
        /// <summary>
        /// When set, Render does not write a deferred script element. Instead it hands the
        /// generated script to AjaxRef.AppendExecuteJavaScript, wrapped in a LoadDynamicJavascript
        /// call keyed by ClientID.
        /// </summary>
        public Welbeza.Solutions.Pages.AjaxData AjaxRef = null;
        public delegate void AfterUploadButtonRenderHandler(HtmlTextWriter writer);
        /// <summary>
        /// Optional hook called by Render in single-file mode only. It gets the same writer,
        /// positioned in the table cell right after the upload button, so a caller can write markup
        /// between the button and the progress bar. Multiple-file mode never calls it.
        /// </summary>
        public AfterUploadButtonRenderHandler AfterUploadButtonRender = null;
        /// <summary>
        /// Cache behind UploadedFile, filled at most once per control instance from the posted
        /// hidden fields. It stays null until the getter finds a non-empty posted display name.
        /// </summary>
        private FileUploadArgs _uploadedfile;

        /// <summary>
        /// TenantName is used in several places. It is the first segment of every theme image and
        /// swf path, and the tenant passed to Localization.GetString for each label. It is also
        /// sent in the upload URL and, together with SessionID, given to GetUploadFilePath to fill
        /// UploadedPath.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("Tenant Name")]
        public string TenantName
        {
            get
            {
                object o = ViewState["TenantName"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["TenantName"] = value;
            }
        }

        /// <summary>
        /// Only sent as the UserID value in the upload URL query string; when unset it goes as an
        /// empty value.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("User ID")]
        public string UserID
        {
            get
            {
                object o = ViewState["UserID"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["UserID"] = value;
            }
        }

        /// <summary>
        /// Sent to the Flash object as the ControlID variable. It is separate from the ASP.NET
        /// ClientID, which is sent as id and used in every element and function name.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("Control ID")]
        public string ControlID
        {
            get
            {
                object o = ViewState["ControlID"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["ControlID"] = value;
            }
        }
        /// <summary>
        /// Sent in the upload URL. It is also the second input, after TenantName, to
        /// GetUploadFilePath, which gives UploadedPath in UploadComplete, UploadComplete_Multiple
        /// and UploadedFile.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("Session ID")]
        public string SessionID
        {
            get
            {
                object o = ViewState["SessionID"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["SessionID"] = value;
            }
        }
        /// <summary>
        /// Sent as SolutionName in the upload URL, and used as the fallback value of
        /// SolutionDisplayName.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("Solution Name")]
        public string SolutionName
        {
            get
            {
                object o = ViewState["SolutionName"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["SolutionName"] = value;
            }
        }
        [DefaultValue(""), Category("Behavior"), Description("Solution Display Name")]
        public string SolutionDisplayName
        {
            get
            {
                object o = ViewState["SolutionDisplayName"];
                // Falls back to SolutionName both when unset and when set to an empty string, so
                // assigning "" brings the fallback back instead of an empty name.
                if (o == null || string.IsNullOrEmpty(o.ToString()))
                    return SolutionName;
                return o.ToString();
            }
            set
            {
                ViewState["SolutionDisplayName"] = value;
            }
        }
        [DefaultValue(""), Category("Behavior"), Description("Upload Path")]
        public string UploadPath
        {
            get
            {
                object o = ViewState["UploadPath"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                // The value is stored encoded: each backslash becomes $AL$ and each colon $COLON$,
                // and the getter returns this encoded form. Example: C:\Data\In is kept and later
                // sent as C$COLON$$AL$Data$AL$In. The value must not be null, since Replace is
                // called on it.
                ViewState["UploadPath"] = value.Replace("\\", "$AL$").Replace(":","$COLON$");
            }
        }

        /// <summary>
        /// Sent as UploadFileName in the upload URL query string, placed there as is.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("Upload File Name")]
        public string UploadFileName
        {
            get
            {
                object o = ViewState["UploadFileName"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["UploadFileName"] = value;
            }
        }

        /// <summary>
        /// Sent as Language in the upload URL query string; the labels in this control are looked
        /// up by tenant, not by this value.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("Language")]
        public string Language
        {
            get
            {
                object o = ViewState["Language"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["Language"] = value;
            }
        }

        /// <summary>
        /// Sent as FieldName in the upload URL query string.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("Field Name")]
        public string FieldName
        {
            get
            {
                object o = ViewState["FieldName"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["FieldName"] = value;
            }
        }
        /// <summary>
        /// Sent as OutputFileName in the upload URL query string.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("OutputFileName")]
        public string OutputFileName
        {
            get
            {
                object o = ViewState["OutputFileName"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["OutputFileName"] = value;
            }
        }
        [DefaultValue(""), Category("Behavior"), Description("Download FileName")]
        public string DownloadFileName
        {
            get
            {
                return ViewState["DownloadFileName"] == null ? "" : ViewState["DownloadFileName"].ToString();
            }
            set
            {
                ViewState["DownloadFileName"] = value;
            }
        }
        /// <summary>
        /// Names the theme folder for every image the control writes: the progress bar pair, the
        /// processing, completed and delete icons, and the Flash background. It is also sent in the
        /// upload URL.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("Theme Name")]
        public string ThemeName
        {
            get
            {
                object o = ViewState["ThemeName"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["ThemeName"] = value;
            }
        }
        [DefaultValue(""), Category("Behavior"), Description("Javascript function to call when all files are uploaded.")]
        public string CallbackHandler
        {
            get
            {
                object o = ViewState["CallbackHandler"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Stores a ready-made call rather than a name. The function name gets
                    // "(currentFileName_{ID},args,context);" appended, so OnFilesDone on a control
                    // with ID fu1 becomes OnFilesDone(currentFileName_fu1,args,context); and
                    // Render pastes it at the end of __fuexcallback_. A null or empty value is
                    // ignored, so any handler set earlier stays in place.
                    ViewState["CallbackHandler"] = value + "(currentFileName_" + this.ID + ",args,context);";
                }
            }
        }
        /// <summary>
        /// Written between single quotes into several generated functions as the callback context.
        /// In multiple-file mode, __fuexraiseevent_ sends it followed by $AL$ and ClientID.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("Context for callback handler")]
        public string CallbackContext
        {
            get
            {
                object o = ViewState["CallbackContext"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["CallbackContext"] = value;
            }
        }
        /// <summary>
        /// Label of the single-file upload button, and the fallback of ToggleText. It is kept under
        /// the ViewState key DisplayText.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("Display Text.")]
        public string Text
        {
            get
            {
                object o = ViewState["DisplayText"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["DisplayText"] = value;
            }
        }
        /// <summary>
        /// Text the single-file button label is set back to when the completion function runs. When
        /// empty, Render copies Text into it, so by default the button returns to its first label.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("Toggle Text.")]
        public string ToggleText
        {
            get
            {
                object o = ViewState["ToggleText"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["ToggleText"] = value;
            }
        }
        /// <summary>
        /// Sent to the Flash object as fileSizeLimit only when above zero; zero or an unset value
        /// adds no key at all.
        /// </summary>
        [Category("Behavior"), Description("The maximum file size that can be uploaded, in bytes (0 for no limit).")]
        public decimal UploadFileSizeLimit
        {
            get
            {
                object o = ViewState["UploadFileSizeLimit"];
                if (o == null)
                    return 0;
                return (decimal)o;
            }
            set
            {
                ViewState["UploadFileSizeLimit"] = value;
            }
        }
        /// <summary>
        /// Sent to the Flash object as totalUploadSize only when above zero; otherwise the key is
        /// left out.
        /// </summary>
        [Category("Behavior"), Description("The total number of bytes that can be uploaded (0 for no limit).")]
        public decimal TotalUploadSizeLimit
        {
            get
            {
                object o = ViewState["TotalUploadSizeLimit"];
                if (o == null)
                    return 0;
                return (decimal)o;
            }
            set
            {
                ViewState["TotalUploadSizeLimit"] = value;
            }
        }
        /// <summary>
        /// URL-encoded and sent to the Flash object as fileTypeDescription only when not empty.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("The description of file types that you want uploads restricted to (ex. Images (*.JPG;*.JPEG;*.JPE;*.GIF;*.PNG;))")]
        public string FileTypeDescription
        {
            get
            {
                object o = ViewState["FileTypeDescription"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["FileTypeDescription"] = value;
            }
        }
        /// <summary>
        /// URL-encoded and sent to the Flash object as fileTypes only when not empty; an empty
        /// value leaves the key out of the Flash variables.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("The file types to restrict uploads to (ex. *.jpg; *.jpeg; *.jpe; *.gif; *.png;)")]
        public string FileTypes
        {
            get
            {
                object o = ViewState["FileTypes"];
                if (o == null)
                    return "";
                return o.ToString();
            }
            set
            {
                ViewState["FileTypes"] = value;
            }
        }
        /// <summary>
        /// Script text pasted unchanged as the body of __fuexcustom_{ClientID}.
        /// __fuexfileuploadstart_ calls that function after storing the current file name and
        /// before hiding the upload button, so the text must be valid JavaScript statements.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("custom js code to be executed on file upload complete")]
        public string ExecuteJavascriptBeforeFileUpload
        {
            get
            {
                string str = "";
                object o = ViewState["ExecuteJavascriptBeforeFileUpload"];
                if (o != null)
                    str = o.ToString();
                return str;
            }
            set
            {
                ViewState["ExecuteJavascriptBeforeFileUpload"] = value;
            }
        }
        /// <summary>
        /// Script text appended unchanged at the end of __fuexcancelclick_. It runs after the idle
        /// controls are restored, the wrapper class is reset and cancelupload has been called on
        /// the Flash object.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("custom js code to be executed on upload canceled by user")]
        public string ExecuteJavascriptOnUploadCanceled
        {
            get
            {
                string str = "";
                object o = ViewState["ExecuteJavascriptOnUploadCanceled"];
                if (o != null)
                    str = o.ToString();
                return str;
            }
            set
            {
                ViewState["ExecuteJavascriptOnUploadCanceled"] = value;
            }
        }
        [Bindable(true), Category("Behavior"), DefaultValue(""), Localizable(true)]
        public bool OverWriteFile
        {
            get
            {
                object o = ViewState["OverWriteFile"];
                // False when unset. string.Format writes the value into the upload URL as True or
                // False.
                return (o != null) && ((bool)ViewState["OverWriteFile"]);
            }
            set
            {
                ViewState["OverWriteFile"] = value;
            }
        }
        /// <summary>
        /// Chooses pixel widths over percentages in multiple-file mode: a 500px table with columns
        /// from Helper.GetColumnWidths, the same widths the rows built by PrepareUploadStartHTML
        /// use. False when unset.
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue(""), Localizable(true)]
        public bool PixelWidth
        {
            get
            {
                object o = ViewState["PixelWidth"];
                return (o != null) && ((bool)ViewState["PixelWidth"]);
            }
            set
            {
                ViewState["PixelWidth"] = value;
            }
        }
        /// <summary>
        /// SINGLE when unset. It decides the markup Render writes, the client completion functions,
        /// and whether RaiseCallbackEvent parses a finished upload as FileUploadArgs or
        /// FileUploadArgs_Multiple. It must therefore hold the same value on the callback request
        /// as when the page was rendered.
        /// </summary>
        public FileUploadTypes FileUploadType
        {
            get
            {
                object o = ViewState["FileUploadType"];
                if (o == null)
                    return FileUploadTypes.SINGLE;
                else
                    return (FileUploadTypes)o;
            }
            set
            {
                ViewState["FileUploadType"] = value;
            }
        }
        public FileUploadArgs UploadedFile
        {
            // Rebuilds the file chosen in single-file mode from the hidden fields
            // __fuexdisplayname_{ClientID} and __fuexfilename_{ClientID}, which the client fills
            // when an upload completes. Only a non-empty display name counts. It returns null when
            // there is no Page or no posted display name.
            get
            {
                if (_uploadedfile == null)
                {
                    if (Page != null)
                    {
                        if (Page.Request["__fuexdisplayname_" + ClientID] != null && Page.Request["__fuexdisplayname_" + ClientID] != "")
                        {
                            // The two values are joined in the order FileUploadArgs expects:
                            // stored name, then display name. Example: a1b2.tmp and Report.pdf
                            // give a1b2.tmp__fuex__Report.pdf, which parses into FileName a1b2.tmp
                            // and DisplayName Report.pdf. An empty posted file name leaves a
                            // single part, and the constructor's second index then throws.
                            _uploadedfile = new FileUploadArgs(Page.Request["__fuexfilename_" + ClientID] + "__fuex__" + Page.Request["__fuexdisplayname_" + ClientID]);
                            // Uses the same tenant and session folder that the callback events
                            // receive, so code reading this on a postback gets the same
                            // UploadedPath an OnUploadComplete handler saw.
                            _uploadedfile.UploadedPath = ALSolutionCommon.GetUploadFilePath(TenantName, SessionID);
                        }
                    }
                }
                return _uploadedfile;
            }
        }

        /// <summary>
        /// Look of the single-file trigger. Button uses the SectionButton and SectionButtonText
        /// classes; Link uses an empty table class and TextLink. Multiple-file mode does not read
        /// it.
        /// </summary>
        public enum UploadDisplayType
        {
            Button = 0,
            Link = 1
        }


        /// <summary>
        /// Button when unset; read only by the single-file branch of Render.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("")]
        public UploadDisplayType DisplayType
        {
            get
            {
                object o = ViewState["DisplayType"];
                if (o == null)
                    return UploadDisplayType.Button;
                return (UploadDisplayType)o;
            }
            set
            {
                ViewState["DisplayType"] = value;
            }
        }
        /// <summary>
        /// Adds a description column and a text area for each queued file. Without it,
        /// Helper.GetColumnWidths gives that column no width and moves its share to the file name,
        /// and __fuexUpdateDescription_ finds no text areas to read.
        /// </summary>
        [DefaultValue(""), Category("Behavior"), Description("")]
        public bool ShowDescription
        {
            get
            {
                object o = ViewState["ShowDescription"];
                if (o == null)
                    return false;
                return (bool)o;
            }
            set
            {
                ViewState["ShowDescription"] = value;
            }
        }
        [DefaultValue(""), Category("Behavior"), Description("")]
        public string TargetFilePath
        {
            get
            {
                object o = ViewState["TargetFilePath"];
                if (o == null)
                    return string.Empty;
                return (string)o;

            }
            set
            {
                // Encoded like UploadPath (backslash to $AL$, colon to $COLON$) and sent as
                // TargetFilePath. Empty when unset; a null value cannot be assigned, because
                // Replace is called on it.
                ViewState["TargetFilePath"] = value.Replace("\\", "$AL$").Replace(":","$COLON$");
            }
        }
        /// <summary>
        /// Mode of the control, stored in ViewState through FileUploadType and sent in the upload
        /// URL and the Flash variables as its name.
        /// </summary>
        public enum FileUploadTypes
        {
            SINGLE = 0,
            MULTIPLE = 1
        }
        /// <summary>
        /// Keys into the control's Events list, one per event. Render tests the two upload keys to
        /// see whether any completion handler is attached.
        /// </summary>
        private static readonly object EventFileUpload = new object();
        private static readonly object EventFileUpload_Multiple = new object();
        private static readonly object EventRemoveAll = new object();
        private static readonly object EventUpdateDesc = new object();


        /// <summary>
        /// Event fired when file upload complete
        /// </summary>
        [
Description("Raised when file upload is complete"),
Category("InitDataAction")
]
        public event FileUploadHandler OnUploadComplete
        {
            add
            {
                // A handler added after Render has run does not change the script already written.
                // That script reports completion to the server only if an upload handler existed
                // at render time.
                Events.AddHandler(EventFileUpload, value);
            }
            remove
            {
                Events.RemoveHandler(EventFileUpload, value);
            }
        }
        /// <summary>
        /// Event fired when multiple file upload complete
        /// </summary>
        [
Description("Raised when file upload is complete"),
Category("InitDataAction")
]
        public event FileUploadHandler_Multiple OnUploadComplete_Multiple
        {
            add
            {
                // Raised by RaiseCallbackEvent for a completion callback while FileUploadType is
                // MULTIPLE. Like OnUploadComplete, it counts when Render decides to send
                // completions to the server.
                Events.AddHandler(EventFileUpload_Multiple, value);
            }
            remove
            {
                Events.RemoveHandler(EventFileUpload_Multiple, value);
            }
        }

        /// <summary>
        /// Event fired when remove all links are clicked on file upload
        /// </summary>
        public event RemoveAll_Handler OnRemoveAll
        {
            add
            {
                // Raised only for a callback argument equal to REMOVEALL, in any letter case. When
                // a handler exists, the reply becomes the no-files HTML.
                Events.AddHandler(EventRemoveAll, value);
            }
            remove
            {
                Events.RemoveHandler(EventRemoveAll, value);
            }
        }

        /// <summary>
        /// Event fired when the file descriptions are updated
        /// </summary>
        public event UpdateDesc_Handler OnUpdateDesc
        {
            add
            {
                // Raised for callbacks that carry $UPDATEDESC$. The reply is left as it was, and
                // the client function that receives it does nothing with it.
                Events.AddHandler(EventUpdateDesc, value);
            }
            remove
            {
                Events.RemoveHandler(EventUpdateDesc, value);
            }
        }

        /// <summary>
        /// Raises the OnUpdateDesc event with the file descriptions contained in the callback argument
        /// </summary>
        /// <param name="e">string</param>
        protected void UpdateDesc(string e)
        {
            // Expects $UPDATEDESC$ followed by entries of the form $DESCSEP${number}$AL${text}, as
            // built by __fuexUpdateDescription_. Example:
            // $UPDATEDESC$$DESCSEP$1$AL$Invoice$DESCSEP$2$AL$ gives the entries 1$AL$Invoice and
            // 2$AL$. The first becomes a FileDescription from 1 and Invoice; the second splits
            // into one part, since empty pieces are dropped.
            e = e.Replace("$UPDATEDESC$", "");
            UpdateDesc_Handler handler = (UpdateDesc_Handler)Events[EventUpdateDesc];
            string[] mainArgs, subArgs = { "$AL$" }, currentArgs = null;
            mainArgs = e.Split(new string[] { "$DESCSEP$" }, StringSplitOptions.RemoveEmptyEntries);
            List<FileDescription> fileDescList = new List<FileDescription>();
            foreach (string currentArg in mainArgs)
            {
                currentArgs = currentArg.Split(subArgs, StringSplitOptions.RemoveEmptyEntries);
                // Entries with fewer than two parts, such as a blank description, are left out of
                // the list. Parts after the second are ignored, so a text containing $AL$ is cut
                // at that point.
                if (currentArgs.Length >= 2)
                {
                    fileDescList.Add(new FileDescription(currentArgs[0], currentArgs[1]));
                }
            }            
            // The event is raised even when the list is empty. _CallbackArgs is not touched here,
            // so the reply stays whatever it already held.
            if (handler != null)
            {
                handler(this, fileDescList );
            }
        }

        /// <summary>
        /// Call this method when the file uplaod is complete to raise the OnUploadComplete event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void UploadComplete(FileUploadArgs e)
        {
            // Sets the upload folder before any handler runs, so handlers can use it. The folder
            // comes from tenant and session, not from the callback argument.
            e.UploadedPath = ALSolutionCommon.GetUploadFilePath(TenantName, SessionID);
            FileUploadHandler handler = (FileUploadHandler)Events[EventFileUpload];
            if (handler != null)
            {
                handler(this, e);

                // The reply is taken from e.ReturnValue after the handler returns, replacing
                // anything the handler put into CallbackArgs. With no handler attached, the reply
                // is left as it was. The client receives it as args in __fuexcallback_.
                _CallbackArgs = e.ReturnValue;
            }
        }
        /// <summary>
        /// Call this method when the multiple file uplaod is complete to raise the OnUploadComplete_Multiple event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void UploadComplete_Multiple(FileUploadArgs_Multiple e)
        {
            // Same as UploadComplete: the folder is set on the batch object before handlers run.
            // It is not copied into the FileUploadArgs entries of FileList.
            e.UploadedPath = ALSolutionCommon.GetUploadFilePath(TenantName, SessionID);
            FileUploadHandler_Multiple handler = (FileUploadHandler_Multiple)Events[EventFileUpload_Multiple];
            if (handler != null)
            {
                handler(this, e);

                // The batch handler's ReturnValue becomes the reply. Without a handler, nothing
                // changes.
                _CallbackArgs = e.ReturnValue;
            }
        }
        /// <summary>
        /// Reply for the current callback. It is not kept in ViewState, so it starts empty on each
        /// request. The branches of RaiseCallbackEvent write it, and GetCallbackResult reads it.
        /// </summary>
        string _CallbackArgs = "";
        [Description("gets or sets args value wich passes to client script")]
        public string CallbackArgs
        {
            get { return _CallbackArgs; }
            set { _CallbackArgs = value; }
        }

        /// <summary>
        /// ASP.NET calls this after RaiseCallbackEvent. The text returned is what the client
        /// function named in the callback reference receives as args.
        /// </summary>
        public string GetCallbackResult()
        {
            return _CallbackArgs;
        }

        /// <summary>
        /// Call this method when the remove all link is clicked to raise the OnRemoveAll event
        /// </summary>
        /// <param name="e"></param>
        protected void RemoveAll(string e)
        {
            // Without a handler, nothing changes, and the client still runs __fuex_RAcb with
            // whatever reply there is.
            AlraZo.RemoveAll_Handler handler = (AlraZo.RemoveAll_Handler)Events[EventRemoveAll];
            if (handler != null)
            {
                handler(this, e);
                // The reply is the localized no-files message in a Text span. __fuex_RAcb writes
                // it into the to-upload area before hiding that area.
                _CallbackArgs = PrepareRemoveAllHTML();
            }
        }

        /// <summary>
        /// Prepare html for removing all files from file upload
        /// </summary>
        /// <returns>String containing removed all files html</returns>
        private string PrepareRemoveAllHTML()
        {
            // Same message as the footer that multiple-file mode shows while nothing is selected.
            string strHTML = "<span class='Text'>"
                            + Localization.GetString("ALResource", TenantName, "NoFilesSelected_Shared")
                            + "</span>";
            return strHTML;
        }

        /// <summary>
        /// Raise callbackevent based on argument in a way that is compatible with both
        /// SmartView and FormView.  Public method that can be called from both the codebehind
        /// as well as part of the callback.
        /// </summary>
        /// <param name="eventArgument"></param>
        public void RaiseCallbackEvent(string eventArgument)
        {
            // Markers are tested in this order, and the first match wins. First comes $UPDATEDESC$
            // anywhere in any case, then the whole argument REMOVEALL in any case, then
            // $UPLOADSTART$ anywhere in exact case. Anything else is a finished upload, parsed
            // according to FileUploadType.
            if (eventArgument.ToUpper().Contains("$UPDATEDESC$"))
            {
                UpdateDesc(eventArgument);
            }
            else if (eventArgument.ToUpper().Equals("REMOVEALL"))
            {
                RemoveAll(eventArgument);
            }
            else if (eventArgument.Contains("$UPLOADSTART$"))
            {
                // Needs no handler: the HTML for the queued files is sent straight back as the
                // reply.
                _CallbackArgs = PrepareUploadStartHTML(eventArgument);
            }
            else if (FileUploadType == FileUploadTypes.SINGLE)
            {
                // Single mode: the argument is the stored name, __fuex__, then the display name,
                // as __fuexraiseevent_ builds it.
                FileUploadArgs e = new FileUploadArgs(eventArgument);
                UploadComplete(e);

            }
            else
            {
                // Multiple mode: the argument is what the client passed as encodedfilename, with
                // one file per part separated by _fileSep_.
                FileUploadArgs_Multiple e = new FileUploadArgs_Multiple(eventArgument);
                UploadComplete_Multiple(e);
            }
        }

        /// <summary>
        /// Prepare html for files selected for upload to be displayed
        /// </summary>
        /// <param name="eventArgument">Callback arguments</param>
        /// <returns>String containing html for files selected for upload</returns>
        private string PrepareUploadStartHTML(string eventArgument)
        {
            // Input after the marker holds one entry per file, joined by $FILESEP$. Each entry is
            // name$AL$size$AL$fieldId, optionally followed by $AL$description. Empty pieces are
            // dropped, so every entry needs at least three non-empty parts, or subArgs[2] throws.
            StringBuilder sbHTML = null;
            string[] mainArgs = null, subArgs = null;
            sbHTML = new StringBuilder(1000);
            string strFieldID = null, strWidth1 = null, strWidth2 = null, strWidth3 = null, strWidth4 = null, strWidth5 = null;
            sbHTML.Append("<table style='width:100%' cellpadding='0' cellspacing='0' border='0'>");
            eventArgument = eventArgument.Replace("$UPLOADSTART$", "");
            // Uses the same widths as the header row Render writes, so the queued rows line up
            // with it. In pixel mode with descriptions, 20+100+250+70+60 = 500px, which is the
            // table width Render sets; without descriptions, 20+170+250+0+60 also gives 500.
            Helper.GetColumnWidths(this.PixelWidth, this.ShowDescription, ref strWidth1, ref strWidth2, ref strWidth3, ref strWidth4, ref strWidth5);
            
            mainArgs = eventArgument.Split(new string[] { "$FILESEP$" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string currentArg in mainArgs)
            {
                subArgs = currentArg.Split(new string[] { "$AL$" }, StringSplitOptions.RemoveEmptyEntries);
                // The field id ties every element in the row to one file. Icon, progress and link
                // ids end in _{ClientID}_{fieldId}. The text area id ends in
                // _fuexFilesToUpload_{fieldId}, which __fuexUpdateDescription_ and
                // _fuex_UpdateLastAndFirstID read back.
                strFieldID = subArgs[2];
                // The status cell holds the processing, done and cancelled icons. All three start
                // hidden and are reached by their ids with the field id suffix.
                sbHTML.Append(@"<tr>
                                    <td class='BottomBorder' style='width:" + strWidth1 + @";'>&nbsp;
                                        <div id='__fuex_ImgProcess_" + ClientID + "_" + strFieldID +@"' style='display:none;'>
                                            <img alt='' src='/" + TenantName + @"/App_Themes/" + ThemeName + @"/Images/Processing_Ani_Transparent.gif'/> 
                                        </div>
                                        <div id='__fuex_done_" + ClientID + "_" + strFieldID + @"' style='display:none;'>
                                            <img alt='' src='/" + TenantName + @"/App_Themes/" + ThemeName + @"/Images/Completed.gif'/>
                                        </div>
                                        <div id='__fuex_cancelimg_" + ClientID + "_" + strFieldID + @"' style='display:none;'>
                                            <img alt='' src='/" + TenantName + @"/App_Themes/" + ThemeName + @"/Images/icon_DeleteOffer.png'/> 
                                        </div>
                                    </td>
                                    <td style='width:" + strWidth2 + @";' class='BottomBorder'>
                                        <span class='Text'>");

                // The file name passes through TrimAndReplaceSpecialChars before it is written
                // into the span.
                sbHTML.Append(ALSpecialCharHandling.TrimAndReplaceSpecialChars(subArgs[0]));
                // Size cell: GetFileSize formats the size part for the tenant. The progress block
                // beside it starts hidden.
                sbHTML.Append(@"</span></td>
                                <td class='BottomBorder' style='width:" + strWidth3 + @";'>
                                    <table border='0'>
                                        <tr>
                                            <td style='width:50%' class='TextRight'>
                                                <span>" + ALSolutionCommon.GetFileSize(ALSpecialCharHandling.TrimAndReplaceSpecialChars(subArgs[1]), TenantName) + @"</span>
                                            </td>
                                            <td style='width:50%'>
                                                <div id='__fuex_divprogress_" + ClientID + "_" + strFieldID + "' style='display:none;'>");

                // Progress bar: a 120px image whose background starts at -120px (empty), with the
                // percentage text laid over it by absolute positioning. It uses the same layout
                // and ids as the single-file bar, with the field id added.
                sbHTML.Append(@"<div id='__fuexpbstatus_" + ClientID + "_" + strFieldID + @"' style='position:absolute;width:120px;text-align:center;font-family:Arial;font-weight:bold;font-size:12px'>0%</div>
								<img id='__fuexpb_" + ClientID + "_" + strFieldID + @"'  alt='0%' src='/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/percentImage.png' style=' padding-right:0px; padding-left:0px; width: 120px;height: 15px; background-position: -120px 50%; background-image: url(/" + TenantName + @"/App_Themes/" + ThemeName + "/Images/percentImage_back.png); padding-bottom: 0px; margin: 0px; padding-top:0px'/>");
                sbHTML.Append(@"</div>
                                </td>
                            </tr>
                        </table></td>");

                if (ShowDescription)
                {
                    sbHTML.Append(@"
                                <td style='width:" + strWidth4 + @";' class='BottomBorder'>
                                    <textarea rows='3' cols='30' id='_fuex_desc_" + ClientID + "_fuexFilesToUpload_" + strFieldID + @"' class='FormInputArea'>");
                    // A description found in the entry is written back into the text area after
                    // DecodeSpecialCharactersForJS, so a list sent again keeps its descriptions.
                    // An entry with three parts gets an empty text area.
                    if (subArgs.Length > 3 && !string.IsNullOrEmpty(subArgs[3]))
                    {
                        sbHTML.Append(ALSpecialCharHandling.DecodeSpecialCharactersForJS(subArgs[3]));
                    }
                    sbHTML.Append(@"</textarea></td>");
                }

                       
                // Last cell: the Remove link shows first. The Cancel link and the cancelled and
                // done labels start hidden, each under an id ending in the field id.
                sbHTML.Append(@"<td style='width:" + strWidth5 + @";' class='BottomBorder'>&nbsp;
                                    <div id = '__fuex_remove_" + ClientID + "_" + strFieldID + @"' >
                                        <a id='" + ClientID + "_DeleteFile' title='" + ALSolutionCommon.TrimAndReplaceSpecialChars(Localization.GetString("ALResource", TenantName, "RemoveFile_Shared")) + @"' class='TextLink' href=""Javascript:DeleteFileBeforeUpload_MultipleFileUpload('" + strFieldID + @"','" + ClientID + @"')"">" + ALSolutionCommon.TrimAndReplaceSpecialChars(Localization.GetString("ALResource", TenantName, "Remove_Shared")) + @"</a>
                                    </div>
                                    <div id = '__fuex_cancel_" + ClientID + "_" + strFieldID + @"' style='display:none'>
                                        <a id='" + ClientID + "_CancelFile' title='" + ALSolutionCommon.TrimAndReplaceSpecialChars(Localization.GetString("ALResource", TenantName, "Cancel_Shared")) + @"' class='TextLink' href=""Javascript:CancelUpload_Multiple('" + strFieldID + @"','" + ClientID + @"')"">" + ALSolutionCommon.TrimAndReplaceSpecialChars(Localization.GetString("ALResource", TenantName, "Cancel_Shared")) + @"</a>
                                    </div>
                                    <div id = '__fuex_cancel_status_" + ClientID + "_" + strFieldID + @"' style='display: none;'>
                                        <span class='Text'>" + Localization.GetString("ALResource", TenantName, "Cancelled_Shared") + @"</span>                                        
                                    </div>
                                    <div id = '__fuex_done_status_" + ClientID + "_" + strFieldID + @"' style='display: none;'>
                                        <span class='Text'>" + Localization.GetString("ALResource", TenantName, "Done_Shared") + @"</span>                                        
                                    </div>
                                </td>");
                sbHTML.Append(@"</tr>");
            }
            sbHTML.Append(@"</table>");
            // The reply is the table, then $AL$, then the number of entries;
            // __fuexMultipleUploadStartCallback_ splits on $AL$ and reads parts 0 and 1. Example:
            // three files give ...</table>$AL$3. An argument with no entries gives an empty table
            // and 0, and the client then hides the queue.
            return sbHTML.ToString() + "$AL$" + mainArgs.Length;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Set on every load. The page must have a server form, since Page.Form is used without
            // a null check.
            Page.Form.Enctype = "multipart/form-data";
            ClientScriptManager csm = Page.ClientScript;
            // The returned reference is discarded. The call registers the client callback script
            // on the page during load; Render builds the references it actually embeds.
            csm.GetCallbackEventReference(this, "args", "__fuexcallback_" + ClientID, "context", true);
        }


        protected override void Render(HtmlTextWriter writer)
        {
            string strHTML = null;
            ALSolutionCommon objSolutionCommon = new ALSolutionCommon();
            string strLS = null, strPayload = null;

            // Written to ViewState during Render, which runs after view state has been saved, so
            // the copied value lasts only for this response.
            if (string.IsNullOrEmpty(ToggleText))
                ToggleText = Text;
            ClientScriptManager csm = Page.ClientScript;
            // strCSHandler is reassigned several times below, and each generated function embeds
            // the reference built just before it. This first one is asynchronous, returns to
            // __fuexcallback_{ClientID}, and is used by __fuexraiseevent_.
            string strCSHandler = csm.GetCallbackEventReference(this, "args", "__fuexcallback_" + ClientID, "context", true);
            // The outer div carries ClientID as its id; all script and markup below is written
            // inside it.
            writer.AddAttribute("id", ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            //Client script part.......
            StringBuilder sbClientScript = new StringBuilder();
            // Holds the name of the file being uploaded. It is named with ID, not ClientID, to
            // match the argument list that CallbackHandler appends.
            sbClientScript.Append("var currentFileName_" + ID + "='';");
            // Calls _fuexinit_ before its declaration in the same script. This works because
            // JavaScript hoists function declarations.
            sbClientScript.Append("_fuexinit_" + ClientID + "(); FU_SetObjectWidth('" + ClientID + "');");
            // Preloads the two progress bar images into an array stored on document under a name
            // ending in ClientID, when the browser exposes document.images.
            sbClientScript.Append("function _fuexinit_" + ClientID
                        + "(){var d=document; if(d.images) { if(!d._fuex_" + ClientID
                        + ")  d._fuex_" + ClientID
                        + "=new Array();  d._fuex_" + ClientID
                        + "[0]=new Image; d._fuex_" + ClientID
                        + "[0].src='/" + TenantName
                        + "/App_Themes/" + ThemeName
                        + "/Images/percentImage.png';"
                        + " d._fuex_" + ClientID
                        + "[1]=new Image; d._fuex_" + ClientID
                        + "[1].src='/" + TenantName
                        + "/App_Themes/" + ThemeName
                        + "/Images/percentImage_back.png';  }"
                        + "\t}");





            // Completion function that the callback reference returns to. Multiple mode passes
            // everything to FileUploadComplete_MultipleFiles. Single mode first restores the idle
            // controls and resets the button label to ToggleText. In both modes the
            // CallbackHandler call runs last.
            if (FileUploadType == FileUploadTypes.MULTIPLE)
            {
                sbClientScript.Append("function __fuexcallback_" + ClientID + "(args,context){FileUploadComplete_MultipleFiles(currentFileName_" + ID + ",args,context);"
                    + CallbackHandler
                    + ";}");
            }
            else
            {
                sbClientScript.Append("function __fuexcallback_" + ClientID + "(args,context){__fuexfilehidecontrols_"
                    + ClientID + "();var btntext = document.getElementById('btnText_" + ClientID + "'); btntext.innerHTML = '"
                    + ALSpecialCharHandling.TrimAndReplaceSpecialChars(ToggleText) + "'; FileUploadComponent_HandleFileUpload(currentFileName_" + ID + ",args,context);"
                    + CallbackHandler
                    + ";}");
            }
            // __fuexraiseevent_ sends a completion to the server. Single mode appends __fuex__ and
            // the current file name, giving the stored-name and display-name pair that
            // FileUploadArgs parses. Multiple mode sends the argument alone and extends the
            // context with $AL$ and ClientID.
            if (FileUploadType == FileUploadTypes.SINGLE)
            {
                sbClientScript.Append("function __fuexraiseevent_" + ClientID + "(encodedfilename){var args =encodedfilename"
                    + " + '__fuex__' + currentFileName_" + ID + "; context='" + this.CallbackContext + "'; "
                    + strCSHandler + ";}");

            }
            else
            {
                sbClientScript.Append("function __fuexraiseevent_" + ClientID + "(encodedfilename){ var args =encodedfilename; context='" + this.CallbackContext + "$AL$" + this.ClientID + "'; " + strCSHandler + ";}");

            }
            // Finds the Flash object by element id. The click and cancel functions below call
            // uploadControlSelected and cancelupload on it.
            sbClientScript.Append("function thisMovie_" + ClientID + "(movieName){ return document.getElementById(movieName)}");
            sbClientScript.Append("function __fuexuploadclick_" + ClientID + "(){ var obj = thisMovie('__fuexbk_" + ClientID + "'); obj.uploadControlSelected();}");
            // Cancel restores the idle view, puts the wrapper back to uploadbtn, calls
            // cancelupload on the object, then runs ExecuteJavascriptOnUploadCanceled.
            sbClientScript.Append("function __fuexcancelclick_" + ClientID + "(){ __fuexfilehidecontrols_" + ClientID
                + "(); var obj = thisMovie_" + ClientID + "('__fuexbk_" + ClientID + "'); document.getElementById('objectag"
                + ClientID + "').className= 'uploadbtn'; obj.cancelupload(); "
                + ExecuteJavascriptOnUploadCanceled + "}");

            if (FileUploadType == FileUploadTypes.SINGLE)
            {
                // Single-mode completion moves the bar to 98%. It then stores the encoded name and
                // the display name in the hidden fields that UploadedFile reads on the next
                // postback.
                sbClientScript.Append("function __fuexfileuploadcomplete_" + ClientID + "(encodedfilename){__fuexupdateprogressbar_" + ClientID + "(98);"
                                                                        + " document.getElementById('__fuexfilename_" + ClientID + "').value =encodedfilename;"
                                                                        + " document.getElementById('__fuexdisplayname_" + ClientID + "').value =currentFileName_" + ID + ";");
                // Decided at render time. With any upload handler attached, completion goes to the
                // server through __fuexraiseevent_, and the client gets the handler's ReturnValue.
                // Without one, __fuexcallback_ is called directly with the encoded name as args,
                // and the server is not contacted.
                if (Events[EventFileUpload_Multiple] != null || Events[EventFileUpload] != null)
                {
                    sbClientScript.Append(" __fuexraiseevent_" + ClientID + "(encodedfilename);");
                }
                else
                {
                    sbClientScript.Append(" __fuexcallback_" + ClientID + "(encodedfilename,'" + this.CallbackContext + "');");
                }
                // Switches the wrapper back from cancelbtn to uploadbtn once the completion has
                // been passed on.
                sbClientScript.Append("document.getElementById('objectag" + ClientID + "').className= 'uploadbtn';}");
            }
            else
            {
                // Multiple-mode completion does not touch the progress bar or hidden fields; it
                // only passes the name on and resets the wrapper class.
                sbClientScript.Append("function __fuexfileuploadcomplete_" + ClientID + "(encodedfilename){");
                if (Events[EventFileUpload_Multiple] != null || Events[EventFileUpload] != null)
                {
                    sbClientScript.Append(" __fuexraiseevent_" + ClientID + "(encodedfilename);");
                }
                else
                {
                    sbClientScript.Append(" __fuexcallback_" + ClientID + "(encodedfilename,'" + CallbackContext + "');");
                }
                sbClientScript.Append("document.getElementById('objectag" + ClientID + "').className= 'uploadbtn';}");
            }
            // __fuexfilehidecontrols_ restores the idle look. It sets the object back to full
            // width and 13 high, hides the progress and cancel blocks, and shows the upload button
            // again.
            sbClientScript.Append("function __fuexfilehidecontrols_" + ClientID + "(){ document.getElementById('__fuexbk_" + ClientID
                + "').width = '100%';document.getElementById('__fuexbk_" + ClientID + "').height = '13'; var pb = document.getElementById('__fuexpbsection_"
                + ClientID + "'); pb.style.display = 'none'; var cancelbtn = document.getElementById('__fuexcancelbtn_" + ClientID
                + "'); cancelbtn.style.display = 'none'; var filesect = document.getElementById('_fuexfilename_" + ClientID
                + "'); if(filesect!= null) filesect.style.display = 'none'; var upldBtn = document.getElementById('__fuexupldtbnwrap_"
                + ClientID + "'); upldBtn.style.display = '';}");
            // __fuexfileuploadstart_ builds the busy look. It shrinks the object to 1 by 1, marks
            // its wrapper cancelbtn, stores the file name, runs the before-upload script, and
            // swaps the button for the progress bar and cancel link. In single mode the file name
            // element sits inside an HTML comment, so getElementById returns null and the null
            // check skips it.
            sbClientScript.Append("function __fuexfileuploadstart_" + ClientID + "(filename,size){ "
                + "document.getElementById('__fuexbk_" + ClientID + "').width = '1';"
                + "document.getElementById('__fuexbk_" + ClientID + "').height = '1';"
                                            + "var objectFlex = document.getElementById('objectag" + ClientID + "'); objectFlex.className = 'cancelbtn'; "
                                            + "currentFileName_" + ID + " = filename; __fuexcustom_" + ClientID + "(); "
                                            + "var upldBtn = document.getElementById('__fuexupldtbnwrap_" + ClientID + "'); upldBtn.style.display = 'none'; "
                                            + "var pb = document.getElementById('__fuexpbsection_" + ClientID + "'); pb.style.display = ''; "
                                            + "var cancelbtn = document.getElementById('__fuexcancelbtn_" + ClientID + "'); cancelbtn.style.display = ''; "
                                            + "var file=document.getElementById('_fuexfilename_" + ClientID + "'); "
                                            + "if(file != null){ file.style.display = ''; file.innerHTML = '<b>File: </b>' + filename;}}");
            // Errors are shown to the user as a plain alert.
            sbClientScript.Append("function __fuexerror_" + ClientID + "(str){ alert(str);} ");
            // Progress reports are capped at 96%, so the bar only goes further when single-mode
            // completion sets 98.
            sbClientScript.Append("function __fuexupdateprogress_" + ClientID + "(val,strFileName){ if(val > 96){ val = 96; } "
                                            + " __fuexupdateprogressbar_" + ClientID + "(val,strFileName);}");
            // Shows the file name when one is given, otherwise the percentage. The background
            // moves from -120px by val/100 * 120: 50 gives -60px and 100 gives 0px, a full bar.
            sbClientScript.Append("function __fuexupdateprogressbar_" + ClientID + "(val,strFileName){ var pb =  document.getElementById('__fuexpb_" + ClientID +
                    "'); var status =  document.getElementById('__fuexpbstatus_" + ClientID + "'); if(strFileName!= '' && strFileName!= null)" +
                    "{status.innerHTML = strFileName; " +
                    " }else{status.innerHTML = val + '%'; " +
                    " }" +
                    "pb.alt = val + '%'; pb.title = val + '%'; pb.style.backgroundPosition = -120 +Number(val)/100 * 120 +'px 50%';}");
            // Wraps ExecuteJavascriptBeforeFileUpload in its own function so
            // __fuexfileuploadstart_ can call it by name.
            sbClientScript.Append("function __fuexcustom_" + ClientID + "(){" + ExecuteJavascriptBeforeFileUpload + "} ");
            // Synchronous reference that returns to __fuexMultipleUploadStartCallback_; it is used
            // by __fuexMultipleUploadStart_ below.
            strCSHandler = csm.GetCallbackEventReference(this, "args", "__fuexMultipleUploadStartCallback_" + ClientID, "context", false);
            // Handles the $UPLOADSTART$ reply. It puts the queued-file table into
            // _fuex_Div_ToUpload_, stores the count in _fuex_fc_bup_ and reads the uploaded count
            // from _fuex_fc_. When both counts are empty or 0, it shows the select button and
            // footer, hides the header, remove-all and select-more, and sets the object 120px
            // wide. Otherwise it does the reverse and sets 100px, then updates the first and last
            // ids.
            sbClientScript.Append("function __fuexMultipleUploadStartCallback_" + this.ClientID + "(args, context){var SelectedFileCount = null; var UploadedFileCount = null; var strDivID = '_fuex_Div_ToUpload_" + this.ClientID
                + "'; var agrsarray = args.split('$AL$');  var fileDiv = document.getElementById(strDivID); if(fileDiv != null){ fileDiv.style.display = 'block'; fileDiv.innerHTML = agrsarray[0];} strDivID = '_fuex_fc_bup_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); fileDiv.value = agrsarray[1]; SelectedFileCount = agrsarray[1]; strDivID = '_fuex_fc_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); UploadedFileCount = fileDiv.value; strDivID = '__fuex_StartUpload_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null) { if (SelectedFileCount == '' || SelectedFileCount == '0') { fileDiv.style.display = 'none'; } else { fileDiv.style.display = 'block';} } strDivID='_fuex_Div_ToUpload_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){ if (SelectedFileCount == '' || SelectedFileCount == '0') { fileDiv.style.display = 'none'; fileDiv.innerHTML = '';} else { fileDiv.style.display = 'block'; } } strDivID='_fuex_Div_Uploaded_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){ if (UploadedFileCount == '' || UploadedFileCount == '0') { fileDiv.style.display = 'none'; fileDiv.innerHTML = '';} else {fileDiv.style.display = 'block'; } }"
                + " if ((SelectedFileCount != '' && SelectedFileCount != '0') || (UploadedFileCount != '' && UploadedFileCount != '0')){ strDivID='_fuex_Div_Header_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null) { fileDiv.style.display = 'block'; } strDivID='_fuex_Div_Footer_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){ fileDiv.style.display = 'none'; }}"
                + " if ((SelectedFileCount == '' || SelectedFileCount == '0') && (UploadedFileCount == '' || UploadedFileCount == '0')) { strDivID = '__fuex_RA_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.style.display = 'none';} strDivID = '__fuex_SelectMoreFiles_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.style.display = 'none';} strDivID = '__fuex_SelectLink_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.style.display = 'block';} strDivID = '_fuex_Div_Header_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null) { fileDiv.style.display = 'none'; } strDivID = '_fuex_Div_Footer_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null) { fileDiv.style.display = 'block'; }  strObjID = '__fuexbk_" + this.ClientID
                + "'; objTest = document.getElementById(strObjID); objTest.style.width = '120px'; } else { strDivID = '_fuex_Div_Footer_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null) { fileDiv.style.display = 'none'; } strDivID = '_fuex_Div_Header_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null) { fileDiv.style.display = 'block'; } strDivID = '__fuex_RA_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.style.display = 'block';} strDivID = '__fuex_SelectMoreFiles_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.style.display = 'block';} strDivID = '__fuex_SelectLink_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.style.display = 'none';} strObjID = '__fuexbk_" + this.ClientID
                + "'; objTest = document.getElementById(strObjID); objTest.style.width = '100px'; } _fuex_UpdateLastAndFirstID" + this.ClientID + "(); }");
            // __fuexMultipleUploadStart_ sends whatever args it is given, with CallbackContext as
            // context. The server only builds the queue HTML when args contains $UPLOADSTART$.
            sbClientScript.Append("function __fuexMultipleUploadStart_" + this.ClientID + "(args, context){context = '" + this.CallbackContext + "';" + strCSHandler + ";} ");            
            // The reply to a description update is not used on the client.
            sbClientScript.Append("function __fuexUpdateDescriptionCallBack_" + this.ClientID + "(args, context){} ");
            strCSHandler = csm.GetCallbackEventReference(this, "args", "__fuexUpdateDescriptionCallBack_" + this.ClientID, "context", false);
            // Builds $UPDATEDESC$ followed by $DESCSEP${n}$AL${text} for each text area
            // _fuex_desc_{ClientID}_fuexFilesToUpload_{n}. n runs from 1 to the number in
            // _fuex_fc_, missing text areas are skipped, and each text passes through
            // EncodeSpecialCharactersForJS. UpdateDesc parses exactly this shape.
            sbClientScript.Append("function __fuexUpdateDescription_" + this.ClientID + "(args, context){context = '" + this.ClientID + "'; var strDesc = '$UPDATEDESC$';"
                + " var strFileCountID = '_fuex_fc_" + this.ClientID + "'; var objFileCount = document.getElementById(strFileCountID);"
                + " var strDTI = null; var objDT = null;"
                + " var iFileCount = parseInt(objFileCount.value);"
                + " for(var iIndex = 1;iIndex <= iFileCount;iIndex++){"
                + " strDTI = '_fuex_desc_" + this.ClientID + "_fuexFilesToUpload_' + String(iIndex); objDT = document.getElementById(strDTI);"
                + "if(objDT != null){strDesc = strDesc + '$DESCSEP$' + String(iIndex) + '$AL$' + EncodeSpecialCharactersForJS(objDT.value); } }args = strDesc; " + strCSHandler + ";} ");

            // Reference that returns to __fuex_RAcb; it is used by _fuex_RemoveAll.
            strCSHandler = csm.GetCallbackEventReference(this, "args", "__fuex_RAcb" + this.ClientID, "context", false);
            // __fuex_RAcb resets the multiple view. It writes the reply into the to-upload area
            // and hides it, empties the uploaded area, and zeroes both counters. It then hides
            // start, remove-all and select-more, shows the select button and footer, sets the
            // object to 120px, and calls RemoveAll on it.
            sbClientScript.Append("function __fuex_RAcb" + this.ClientID + "(args, context){  var iIndex = context.indexOf('$AL$'); var strDivID = '_fuex_Div_ToUpload_" + this.ClientID
                + "'; var fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.innerHTML =args; fileDiv.style.display = 'none';} strDivID = '_fuex_fc_bup_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); fileDiv.value = 0;  strDivID = '__fuex_RA_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.style.display = 'none';} strDivID = '_fuex_Div_Uploaded_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.innerHTML =''; fileDiv.style.display = 'none'; } strDivID = '_fuex_fc_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); fileDiv.value = 0; strDivID = '__fuex_StartUpload_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.style.display = 'none';} strDivID = '__fuex_SelectLink_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.style.display = 'block';} strDivID = '__fuex_SelectMoreFiles_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.style.display = 'none';} strDivID = '__fuexbk_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){fileDiv.style.width = '120px'; fileDiv.RemoveAll();} strDivID='_fuex_Div_Header_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){ fileDiv.style.display = 'none';} strDivID='_fuex_Div_Footer_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if(fileDiv != null){ fileDiv.style.display = 'block';}}");

            // Ignores the arguments it is called with and always sends REMOVEALL with
            // CallbackContext, which RaiseCallbackEvent matches as the whole argument.
            sbClientScript.Append(@"function _fuex_RemoveAll" + this.ClientID + @"(args, context){args = 'REMOVEALL'; context = '" + this.CallbackContext + @"';" + strCSHandler + ";} ");


            // Scans the first form for this control's description text areas. For ids containing
            // _fuexUploadedFiles_ it keeps the highest trailing number, and for
            // _fuexFilesToUpload_ the lowest. FirstToUploadID starts at 0, so the first positive
            // number is taken and later only smaller ones replace it: ids 4, 2, 7 give 2. The
            // results go into _fuex_LastUploadedID_ and _fuex_FirstToUploadID_.
            sbClientScript.Append("function _fuex_UpdateLastAndFirstID" + this.ClientID + "() { var item = null; var LastUploadedID = 0; var FirstToUploadID = 0; var strTextAreaID = '_fuex_desc_" + this.ClientID
                + "'; for(var iIndex = 0; iIndex < document.forms[0].elements.length; iIndex++) { item = document.forms[0].elements[iIndex];"
                + " if(item.id.indexOf(strTextAreaID) != -1) { if (item.id.indexOf('_fuexUploadedFiles_') != -1){"
                + " if (parseInt(item.id.substring(item.id.lastIndexOf('_') + 1)) > LastUploadedID) LastUploadedID = parseInt(item.id.substring(item.id.lastIndexOf('_') + 1));}"
                + " else { if (item.id.indexOf('_fuexFilesToUpload_') != -1) {"
                + " if (parseInt(item.id.substring(item.id.lastIndexOf('_') + 1)) < FirstToUploadID) FirstToUploadID = parseInt(item.id.substring(item.id.lastIndexOf('_') + 1));"
                + " else {if(FirstToUploadID == 0) FirstToUploadID = parseInt(item.id.substring(item.id.lastIndexOf('_') + 1));}}}}}"
                + " strDivID = '_fuex_LastUploadedID_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if (fileDiv != null) fileDiv.value = LastUploadedID; strDivID = '_fuex_FirstToUploadID_" + this.ClientID
                + "'; fileDiv = document.getElementById(strDivID); if (fileDiv != null) fileDiv.value = FirstToUploadID;}");
            // Without AjaxRef, the script is written inline in a script element marked defer.
            // Otherwise the same text is sent as a double-quoted string argument of
            // LoadDynamicJavascript.
            if (AjaxRef == null)
            {
                writer.AddAttribute("Language", "Javascript");
                writer.AddAttribute("type", "text/javascript");
                 writer.AddAttribute("defer", "defer");
                writer.RenderBeginTag(HtmlTextWriterTag.Script);
                writer.Write(sbClientScript.ToString());
                writer.RenderEndTag(); //script
            }
            else {
                AjaxRef.AppendExecuteJavaScript(@"javascript:LoadDynamicJavascript('"+this.ClientID+@"', '',""" + sbClientScript.ToString() + @""")");
            }
            //END - Client Script.................
            strLS = ALSpecialCharHandling.TrimAndReplaceSpecialChars(GetLocalizedStrings());
            // Query string for the upload handler. Values are placed without escaping; UploadPath
            // and TargetFilePath already carry $AL$ and $COLON$ in place of backslashes and
            // colons. OverWriteFile is written as True or False, and FileUploadType as SINGLE or
            // MULTIPLE.
            strPayload = string.Format("SessionID={0}&UserID={1}&TenantName={2}&SolutionName={3}&UploadPath={4}&OutputFileName={5}&FieldName={6}&Language={7}&ThemeName={8}&ClientID={9}&OverWriteFile={10}" +
                "&TargetFilePath={11}&FileUploadType={12}&UploadFileName={13}",
                                       SessionID, UserID, TenantName, SolutionName, UploadPath, OutputFileName, FieldName, Language, ThemeName, ClientID, OverWriteFile, TargetFilePath, FileUploadType.ToString(), UploadFileName);
            
            // The handler URL, resolved relative to the control, passes through
            // EncodeURLForResponseRedirects and is then URL-encoded. Its own & and = become %26
            // and %3d, so the whole URL travels as the single uploadPage value.
            string strReturnURL = HttpContext.Current.Server.UrlEncode(objSolutionCommon.EncodeURLForResponseRedirects(ResolveUrl("Upload.axd") + "?" + strPayload));

            // The Flash variables come in this order: imgback, ControlID, fileTypes,
            // fileTypeDescription, totalUploadSize, fileSizeLimit, id, UploadType, ls, with
            // uploadPage last. Optional keys appear only when set. With no type filter and no
            // limits the string is
            // &imgback=/{TenantName}/app_themes/{ThemeName}/images/fileuploadback.png&ControlID=..&id=..&UploadType=SINGLE&ls=..&uploadPage=...
            string strFlashVars = string.Format("&imgback={0}{3}{4}{5}{6}{7}{8}{9}{10}&uploadPage={1}",
                "/" + TenantName + "/app_themes/" + ThemeName + "/images/fileuploadback.png",
                strReturnURL,
                "",
                "&ControlID=" + ControlID,
                string.IsNullOrEmpty(FileTypes) ? "" : "&fileTypes=" + HttpContext.Current.Server.UrlEncode(FileTypes),
                string.IsNullOrEmpty(FileTypeDescription) ? "" : "&fileTypeDescription=" + HttpContext.Current.Server.UrlEncode(FileTypeDescription),
                TotalUploadSizeLimit > 0 ? "&totalUploadSize=" + TotalUploadSizeLimit : "",
                UploadFileSizeLimit > 0 ? "&fileSizeLimit=" + UploadFileSizeLimit : "",
                "&id=" + ClientID,
                FileUploadType == FileUploadTypes.MULTIPLE ? "&UploadType=MULTIPLE" : "&UploadType=SINGLE",
                "&ls=" + strLS
                );





            // Refilled from the posted hidden fields, so in single mode the chosen file is still
            // there after a postback.
            string strCurrFileName = "";
            string strCurrDispname = "";
            if (UploadedFile != null)
            {
                strCurrDispname = UploadedFile.DisplayName;
                strCurrFileName = UploadedFile.FileName;
                
            }
            string strButtonCSSClass = null, strButtonTextCSSClass = null;
            // Title text for the object wrapper, the button table and the link, passed through
            // EncodeSpecialCharacters before use in single-quoted attributes.
            string strTitle = Localization.GetString("ALResource", TenantName, "SelectFileForUpload_shared");
            ALSpecialCharHandling.EncodeSpecialCharacters(ref strTitle);
            if (FileUploadType == FileUploadTypes.SINGLE)
            {
                // Button and Link differ only in the CSS classes given to the button table and its
                // link.
                if (DisplayType == UploadDisplayType.Button)
                {
                    strButtonCSSClass = "SectionButton";
                    strButtonTextCSSClass = "SectionButtonText";
                }
                else
                {
                    strButtonCSSClass = "";
                    strButtonTextCSSClass = "TextLink";

                }
                // Single layout: the Flash object's div sits absolutely positioned at left 0 over
                // the visible button, inside a relatively positioned div. The cancel block and the
                // progress section start hidden and take the button's place during an upload.
                strHTML = "<input type='hidden' id='__fuexdisplayname_" + this.ClientID + "' name='__fuexdisplayname_" + this.ClientID + "' value=\"" + HttpUtility.HtmlAttributeEncode(strCurrDispname) + "\"/>" +
                          "<input type='hidden' id='__fuexfilename_" + this.ClientID + "' name='__fuexfilename_" + this.ClientID + "' value=\"" + HttpUtility.HtmlAttributeEncode(strCurrFileName) + "\"/>" +
                         "<table border='0' cellpadding='0' cellspacing='0'>" +
                         @"
                                   <tr>
                                    <td style='vertical-align:middle' >
                                        <div style='position:relative'>
                                             <div id='objectag" + this.ClientID + "' class='uploadbtn' style='position:absolute;left:0' title='" + strTitle + @"'>       
                                               <object  id='__fuexbk_" + this.ClientID + @"' type='application/x-shockwave-flash' width='100%' height='13px'  
                                                data='" + ALSolutionCommon.AppendLastModifiedOn("/" + TenantName + "/common/swf/" + FLASH_SWF) + @"'>
                                                <param name='allowscriptaccess' value='samedomain' />
                                                <param name='wmode' value='transparent' />
                                                <param name='movie' value='" + ALSolutionCommon.AppendLastModifiedOn("/" + TenantName + "/common/swf/" + FLASH_SWF) + @"' />
                                                <param name='flashvars' value='" + strFlashVars + @"'/>
                                                </object>           
                	                        </div>
                                            <div id='__fuexupldtbnwrap_" + this.ClientID + @"'>                        
                		                         <table border='0' cellpadding='0' cellspacing='0' class='" + strButtonCSSClass + @"' title='" + strTitle + @"'>
                                                    <tr>
                                                        <td align='center' valign='middle' style='white-space: nowrap;'>
                                                           <a id='btnText_" + this.ClientID + @"' title='" + strTitle + @"' class='" + strButtonTextCSSClass + "' href='Javascript:__fuexuploadclick_" + this.ClientID + @"();'>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(this.Text) + @"</a>
                                                        </td>
                                                    </tr>
                                                 </table>
                                            </div>
                                            <div id='__fuexcancelbtn_" + this.ClientID + @"' style='display:none;'>													
                                               <table border='0' cellpadding='0' cellspacing='0' class='" + strButtonCSSClass + @"' title='" + ALSolutionCommon.TrimAndReplaceSpecialChars(Localization.GetString("ALResource", TenantName, "CC_AlraZo_CancelFile")) + @"'>
                						            <tr>
                							            <td align='center' valign='middle' style='white-space: nowrap;'>
                								            <a id='A1' title='" + ALSolutionCommon.TrimAndReplaceSpecialChars(Localization.GetString("ALResource", TenantName, "CC_AlraZo_CancelFile")) + @"' class='" + strButtonTextCSSClass + @"' href='Javascript:__fuexcancelclick_" + this.ClientID + @"();'>" + Localization.GetString("ALResource", TenantName, "Cancel_Shared") + @"</a>
                    
                							            </td>
                						            </tr>
                					            </table>
                                            </div>
                                        </div>
                                    </td>
                                    <td>&nbsp;</td>
                                     <td>";
                // The markup is written in two parts so AfterUploadButtonRender can write into the
                // cell between them.
                writer.Write(strHTML);

                if (AfterUploadButtonRender != null)
                    AfterUploadButtonRender(writer);

                // Second part: the hidden progress section with the 120px bar. The file name row
                // is inside an HTML comment, so it never becomes a live element.
                strHTML = @"</td>
                                    <td>&nbsp;</td>
                					<td style='vertical-align:middle;'>
                						<div id='__fuexpbsection_" + this.ClientID + @"' style='display:none'>							
                							<table cellpadding='0' cellspacing='0' border='0'>
                								<tr>
                									<td>
                										<div id='__fuexpbstatus_" + this.ClientID + @"' style='position:absolute;width:120px;text-align:center;font-family:Arial;font-weight:bold;font-size:12px'>0%</div>
                										<img id='__fuexpb_" + this.ClientID + @"'  alt='0%' src='/" + TenantName + @"/App_Themes/" + this.ThemeName + @"/Images/percentImage.png' style=' padding-right:0px; padding-left:0px; width: 120px;height: 15px; background-position: -120px 50%; background-image: url(/" + TenantName + @"/App_Themes/" + this.ThemeName + @"/Images/percentImage_back.png); padding-bottom: 0px; margin: 0px; padding-top:0px'/>
                									</td>
                								</tr>
                							</table>
                						  </div>
                					</td>
                                    <td>&nbsp;</td>
                                   
                                   </tr>
                                   <!--  <tr>
                                         <td colspan='2'>&nbsp;</td>
                                         <td><div id='_fuexfilename_" + this.ClientID + @"' style='font-family:Arial;font-size:12px;width:245px;overflow:hidden;white-space:nowrap'></div></td>                           
                                     </tr>-->
                                   </table>";
            }
            else
            {
                // The table width equals the sum of the Helper column widths: 500px in pixel mode,
                // 100% otherwise.
                string strWidth = null;
                if (this.PixelWidth)
                {
                    strWidth = "500px";
                }
                else
                {
                    strWidth = "100%";
                }
                string strWidth1 = null, strWidth2 = null, strWidth3 = null, strWidth4 = null, strWidth5 = null;
                Helper.GetColumnWidths(this.PixelWidth, this.ShowDescription, ref strWidth1, ref strWidth2, ref strWidth3, ref strWidth4, ref strWidth5);
                // Labels pass through EncodeSpecialCharacters before they go into the
                // single-quoted title attributes and link texts below.
                string strStartUploadLabel = Localization.GetString("ALResource", TenantName, "StartUpload_Shared");
                ALSpecialCharHandling.EncodeSpecialCharacters(ref strStartUploadLabel);
                string strRemoveAllLabel = Localization.GetString("ALResource", TenantName, "RemoveAll_Shared");
                ALSpecialCharHandling.EncodeSpecialCharacters(ref strRemoveAllLabel);
                string strSelectMoreFilesLabel = Localization.GetString("ALResource", TenantName, "SelectMoreFiles_Shared");
                ALSpecialCharHandling.EncodeSpecialCharacters(ref strSelectMoreFilesLabel);
                string strSelectFilesLabel = Localization.GetString("ALResource", TenantName, "SelectFilesToUpload_Shared");
                ALSpecialCharHandling.EncodeSpecialCharacters(ref strSelectFilesLabel);
                // Reference to a client function __fuexRAcb with no ClientID suffix. It is only
                // written, JS-encoded, as the first argument of the remove-all link, whose
                // arguments _fuex_RemoveAll replaces.
                strCSHandler = csm.GetCallbackEventReference(this, "args", "__fuexRAcb", "context", false);
                // Multiple layout: a header row hidden until files exist, uploaded and to-upload
                // areas filled by callbacks, a footer with the no-files message, and an action bar
                // with start, select, select-more and remove-all. Hidden counters hold the
                // selected count (_fuex_fc_bup_), the uploaded count (_fuex_fc_) and the first and
                // last ids, all starting at 0.
                strHTML = @"<div id='Control" + this.ClientID + @"'>                    
                            <table style='width:" + strWidth + @";' border='0' class='SectionBK_WithBorder' cellpadding ='2'>                               
                                <tr style='height: 25px;'>
                                    <td style='width:100%;' class='BottomBorder' colspan='2'>
                                        <table style='width:100%;'>
                                            <tr>
                                                <td style='width:100%;'>
                                                    <div id = '_fuex_Div_Header_" + this.ClientID + @"' style='display:none;'>                                                                                                                
                                                        <table style='width:100%' cellpadding='0' cellspacing='0' border='0'>
                                                            <tr>
                                                                <td class='BottomBorder' style='width:" + strWidth1 + @";'>&nbsp;
                                                                </td>
                                                                <td style='width:" + strWidth2 + @"' class='BottomBorder'>
                                                                    <span class='TableHeaderText'>" + Localization.GetString("ALResource", TenantName, "FileName_Shared") + @"</span>
                                                                </td>
                                                                <td class='BottomBorder' style='width:" + strWidth3 + @";'>
                                                                    <span class='TableHeaderText'>" + Localization.GetString("ALResource", TenantName, "FileSize_Shared") + @"</span>
                                                                </td>";
                // The description header cell is added only with ShowDescription, matching the
                // optional column in the queued rows.
                if (ShowDescription)
                {
                    strHTML = strHTML + @"<td style='width:" + strWidth4 + @";' class='BottomBorder'>                                    
                                                                                        <span class='TableHeaderText'>" + Localization.GetString("ALResource", TenantName, "Description_Shared") + @"</span>
                                                                                     </td>";
                }
                strHTML = strHTML + @"<td style='width:" + strWidth5 + @";' class='BottomBorder'>&nbsp;                                                        
                                                                </td>
                                                            </tr>
                                                        </table>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td style='width:100%;'>
                                                    <div id = '_fuex_Div_Uploaded_" + this.ClientID + @"' style='display:none;'>                                                        
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td style='width:100%;'>
                                                    <div id='_fuex_Div_ToUpload_" + this.ClientID + @"' style='display:none;'>                                                                                                                
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td style='width:100%;'>
                                                    <div id='_fuex_Div_Footer_" + this.ClientID + @"' style='display:block;'>
                                                        <span class='Text'>" + Localization.GetString("ALResource", TenantName, "NoFilesSelected_Shared") + @"</span>
                                                    </div>
                                                </td>
                                            </tr>
                                        </table>                                                                                
                                    </td>
                                </tr>
                                <tr>                                    
                                    <td class = 'LeftPaneBK' style='width:100%;height:100%' colspan='2'>                                                                              
                                        <div id='Div_Actions'>
                                            <table class='LeftPaneBK' style='width:100%' border='0' cellspacing='1' cellpadding='0'>
                                                <tr>
                                                    <td style='width:1%' align='left'>
                                                       <div id='__fuex_StartUpload_" + ClientID + @"' style='display:none;'>
                                                            <table border='0' cellpadding='0' cellspacing='0' class='SectionButton' title='" + strStartUploadLabel + @"' align='right'>
                                                				<tr>
                                                                    <td align='center' valign='middle' style='white-space: nowrap;'>
                                                                       <a id='btnText_" + ClientID + @"' title='" + strStartUploadLabel + @"' class='SectionButtonText' href='Javascript:StartUpload_MultipleUpload(""" + ClientID + @""");'>" + strStartUploadLabel + @"</a>
                                                                    </td>
                                                                </tr>
                                                             </table>
                                                            <input type='hidden' id='_fuex_fc_bup_" + this.ClientID + @"' value='0'/>
                                                            <input type='hidden' id='_fuex_fc_" + this.ClientID + @"' value='0'/>
                                                            <input type='hidden' id='_fuex_LastUploadedID_" + this.ClientID + @"' value='0'/>
                                                            <input type='hidden' id='_fuex_FirstToUploadID_" + this.ClientID + @"' value='0'/>
                                                        </div>
                                                    </td>
                                                    <td style='width:96%'>&nbsp;                                                                                                                
                                                    </td>                                                                                                        
                                                    <td style='width:1%' align='left'>
                                                        <div id='objectag" + ClientID + @"' style='position:absolute' title='" + strSelectFilesLabel + @"'>       
                                                           <object  id='__fuexbk_" + ClientID + @"' type='application/x-shockwave-flash' width='120' height='20'  
                                                            data='" + ALSolutionCommon.AppendLastModifiedOn("/" + TenantName + "/common/swf/" + FLASH_SWF) + @"'>
                                                            <param name='allowscriptaccess' value='samedomain' />
                                                            <param name='wmode' value='transparent' />
                                                            <param name='movie' value='" + ALSolutionCommon.AppendLastModifiedOn("/" + TenantName + "/common/swf/" + FLASH_SWF) + @"' />
                                                            <param name='flashvars' value='" + strFlashVars + @"'/>
                                                            </object>           
                                                        </div>  
                                                        <div id='__fuex_Uploadingfiles_" + this.ClientID + @"' style='display:none'>
                                                            <span>" + Localization.GetString("ALResource", TenantName, "Uploading_Shared") + @"</span>
                                                        </div>
                                                        <div id='__fuex_SelectLink_" + this.ClientID + @"'>                                                            
                                                            <table border='0' cellpadding='0' cellspacing='0' class='SectionButton' title='" + strSelectFilesLabel + @"'>
                                                                <tr>
                                                                    <td align='center' valign='middle' style='white-space: nowrap;'>
                                                                        <a id='" + this.ClientID + @"_SelectFiles' title='" + strSelectFilesLabel + @"' class='SectionButtonText' href='Javascript:SelectFiles_MultipleUpload(""" + this.ClientID + @""");'>" + strSelectFilesLabel + @"</a>
                                                                    </td>
                                                                </tr>
                                                            </table>
                                                        </div>
                                                        <div id='__fuex_SelectMoreFiles_" + this.ClientID + @"' style='display:none'>
                                                            <table border='0' cellpadding='0' cellspacing='0' class='SectionButton' title='" + strSelectFilesLabel + @"'>
                                                                <tr>
                                                                    <td align='center' valign='middle' style='white-space: nowrap;'>
                                                                        <a id='" + ClientID + @"_SelectFiles' title='" + strSelectFilesLabel + @"' class='SectionButtonText' href='Javascript:SelectFiles_MultipleUpload(""" + ClientID + @""");'>" + strSelectMoreFilesLabel + @"</a>
                                                    </td>
                                                                </tr>
                                                            </table>                                                            
                                                        </div>
                                                    </td>
                                                    <td style='width:1%'>&nbsp;                                                                                                                
                                                    </td>     
                                                    <td style='width:1%' align='right'>
                                                        <div id='__fuex_RA_" + this.ClientID + @"' style='display:none'>                                                            
                                                            <table border='0' cellpadding='0' cellspacing='0' class='SectionButton' title='" + strRemoveAllLabel + @"'>
                                                                <tr>
                                                                    <td align='center' valign='middle' style='white-space: nowrap;'>
                                                                        <a id='" + ClientID + @"_SelectFiles' title='" + strRemoveAllLabel + @"' class='SectionButtonText' href='Javascript:_fuex_RemoveAll" + ClientID + @"(""" + ALSpecialCharHandling.EncodeSpecialCharactersForJS(strCSHandler) + @""",""" + CallbackContext + @""");'>" + strRemoveAllLabel + @"</a>
                                                                    </td>
                                                                </tr>
                                                             </table>
                                                        </div>
                                                    </td>
                                                </tr>
                                            </table>
                                        </div>                                         
                                    </td>
                                </tr>
                        </table>
                  </div>";
            }
            // Writes the second part in single mode, or the whole layout in multiple mode.
            writer.Write(strHTML);
            // Closes the outer div that was opened with ClientID as its id.
            writer.RenderEndTag(); //div
        }

        /// <summary>
        /// Get a string that contains semicolon separated localized strings used by Flash file upload control
        /// </summary>
        /// <returns></returns>
        private string GetLocalizedStrings()
        {
            // Two messages, each followed by a semicolon, for example A;B;. The fourth argument
            // gives GetString a default text. Render passes the result through
            // TrimAndReplaceSpecialChars and sends it as ls.
            StringBuilder strbFileUploadStrings = new StringBuilder();

            strbFileUploadStrings.Append(Localization.GetString("ALResource", TenantName, "FILE_UPLOAD_ERROR_SHARED", "Error in uploading file. Please try again.")
                + ";");
            strbFileUploadStrings.Append(Localization.GetString("ALResource", TenantName, "FILE_EMPTY_ERROR_SHARED", "Zero byte file cannot be uploaded.")
                + ";");
            return strbFileUploadStrings.ToString();
        }

        /// <summary>
        /// Handler for OnUploadComplete; set ReturnValue on the arguments to choose the reply sent
        /// to the client.
        /// </summary>
        public delegate void FileUploadHandler(object sender, FileUploadArgs e);
        public delegate void FileUploadHandler_Multiple(object sender, FileUploadArgs_Multiple e);
        public delegate void RemoveAll_Handler(object sender, string e);

        /// <summary>
        /// Gets one FileDescription per non-blank description sent from the client.
        /// </summary>
        public delegate void UpdateDesc_Handler(object sender, List<FileDescription> FileDecList);



        public class FileUploadArgs : EventArgs
        {
            /// <summary>
            /// Set by a handler. UploadComplete copies it into the callback reply after the handler
            /// returns.
            /// </summary>
            public string ReturnValue = "";
            public string DisplayName = "";
            public string FileName = "";
            public string UploadedPath = "";
            public string FileSize = "";
            public string FileNumber = "";
            public string Description = "";
            public FileUploadArgs(string args)
            {
                string strArgs = args;
                // Splits on __fuex__, dropping empty parts, into stored name, display name, then
                // optional size, number and description. Example:
                // a.tmp__fuex__Plan.pdf__fuex__1024 gives FileSize 1024, leaving FileNumber and
                // Description empty. Fewer than two non-empty parts make strArray[1] throw.
                string[] strArray = strArgs.Split(new string[] { "__fuex__" }, StringSplitOptions.RemoveEmptyEntries);
                FileName = strArray[0];
                DisplayName = strArray[1];
                if (strArray.Length >= 3)
                {
                    FileSize = strArray[2];
                    if (strArray.Length >= 4)
                    {
                        FileNumber = strArray[3];
                        if (strArray.Length >= 5)
                        {
                            Description = strArray[4];
                        }
                    }
                }
            }


        }
        public class FileUploadArgs_Multiple : EventArgs
        {

            public List<FileUploadArgs> FileList;
            public string ReturnValue = "";
            /// <summary>
            /// Set by UploadComplete_Multiple on this object only; the entries in FileList keep an
            /// empty UploadedPath.
            /// </summary>
            public string UploadedPath = "";
            public FileUploadArgs_Multiple(string args)
            {
                string[] strArray = { "_fileSep_" }, strMainArgs = null;

                // Splits on _fileSep_, dropping empty parts. Each part goes through the
                // FileUploadArgs parser, so each must hold at least the stored and display names.
                // Example: a.tmp__fuex__A.pdf_fileSep_b.tmp__fuex__B.doc gives two entries, and an
                // empty argument gives an empty list.
                strMainArgs = args.Split(strArray, StringSplitOptions.RemoveEmptyEntries);

                FileList = new List<FileUploadArgs>();
                foreach (string s in strMainArgs)
                {
                    FileList.Add(new FileUploadArgs(s));
                }
            }
        }
    }
}
