/*
 * Holds a date range as two text boxes posted under UniqueID$From and UniqueID$To. OnPreRender
 * registers the control for postback data because no posted key equals UniqueID. LoadPostData then
 * parses both boxes through JCalendar.ReadPostedDate into the shown texts and the "d MMMM yyyy"
 * hidden values. RenderContents writes both boxes back with their shown texts and a localized
 * separator between them.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A date range: two date boxes (ClientID_From, ClientID_To) inside a span with id ClientID,
    /// each read like a JCalendar into TextDateFrom/TextDateTo and HiddenTextFrom/HiddenTextTo ("d MMMM yyyy").
    /// </summary>
    public class JRangeCalendar : WebControl, IPostBackDataHandler
    {
        public JRangeCalendar() : base(HtmlTextWriterTag.Span) { }

        #region Properties
        public string TenantName
        {
            get { return (string)ViewState["TenantName"] ?? string.Empty; }
            set { ViewState["TenantName"] = value; }
        }

        public string DateFormat
        {
            get { return (string)ViewState["DateFormat"] ?? string.Empty; }
            set { ViewState["DateFormat"] = value; }
        }

        public string TextDateFrom
        {
            get { return (string)ViewState["TextDateFrom"] ?? string.Empty; }
            set { ViewState["TextDateFrom"] = value; }
        }

        public string TextDateTo
        {
            get { return (string)ViewState["TextDateTo"] ?? string.Empty; }
            set { ViewState["TextDateTo"] = value; }
        }

        public string HiddenTextFrom
        {
            get { return (string)ViewState["HiddenTextFrom"] ?? string.Empty; }
            set { ViewState["HiddenTextFrom"] = value; }
        }

        public string HiddenTextTo
        {
            get { return (string)ViewState["HiddenTextTo"] ?? string.Empty; }
            set { ViewState["HiddenTextTo"] = value; }
        }

        public string DisplayType
        {
            get { return (string)ViewState["DisplayType"] ?? string.Empty; }
            set { ViewState["DisplayType"] = value; }
        }
        #endregion

        #region IPostBackDataHandler
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // The stored range stays as it was only when neither box was posted. If either is
            // posted, both are read, and a missing box reads as null and is cleared.
            if (postCollection[UniqueID + "$From"] == null && postCollection[UniqueID + "$To"] == null)
            {
                return false;
            }
            string str_Text, str_Hidden;
            // A text that parses sets both values. Text that does not parse is kept as shown while
            // its hidden value becomes empty: "abc" gives TextDateFrom "abc" and HiddenTextFrom
            // "".
            JCalendar.ReadPostedDate(postCollection[UniqueID + "$From"], DateFormat, out str_Text, out str_Hidden);
            TextDateFrom = str_Text;
            HiddenTextFrom = str_Hidden;
            JCalendar.ReadPostedDate(postCollection[UniqueID + "$To"], DateFormat, out str_Text, out str_Hidden);
            TextDateTo = str_Text;
            HiddenTextTo = str_Hidden;
            // Always reports a change, so the empty RaisePostDataChangedEvent is called on every
            // post that includes a box.
            return true;
        }

        public void RaisePostDataChangedEvent() { }
        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
            {
                // The boxes' names carry the $From and $To suffixes, so the page calls
                // LoadPostData for this control only when it is registered here.
                Page.RegisterRequiresPostBack(this);
            }
        }

        private void RenderDateBox(HtmlTextWriter writer, string Suffix, string Text)
        {
            // The name UniqueID$Suffix must match the keys read in LoadPostData. The shown text is
            // attribute-encoded, and READONLY is matched whatever its case.
            writer.Write("<input type=\"text\" class=\"Text\" id=\"" + ClientID + "_" + Suffix + "\" name=\"" + UniqueID + "$" + Suffix + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Text) + "\" placeholder=\"" + HttpUtility.HtmlAttributeEncode(DateFormat) + "\"" + (DisplayType.ToUpper() == "READONLY" ? " readonly=\"readonly\"" : "") + "/>");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderDateBox(writer, "From", TextDateFrom);
            // The word between the boxes is looked up under the key To_Shared for TenantName and
            // then HTML-encoded.
            writer.Write("&nbsp;" + HttpUtility.HtmlEncode(Localization.GetString("ALResource", TenantName, "To_Shared")) + "&nbsp;");
            RenderDateBox(writer, "To", TextDateTo);
        }
    }
}
