using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A date field (a span with id ClientID): a text box showing the date in DateFormat (ClientID_TxtDate)
    /// and a hidden field holding the same date as "d MMMM yyyy" (HiddenText), which the form stores.
    /// A posted date is read in DateFormat or any plain date form; an empty box clears both. A change
    /// of the date updates the calendars depending on it (UpdateDependantCalendars).
    /// </summary>
    public class JCalendar : WebControl, IPostBackDataHandler
    {
        public JCalendar() : base(HtmlTextWriterTag.Span) { }

        #region Properties
        public string TenantName
        {
            get { return (string)ViewState["TenantName"] ?? string.Empty; }
            set { ViewState["TenantName"] = value; }
        }

        /// <summary>The .NET date pattern the date is shown in, e.g. dd/MM/yyyy.</summary>
        public string DateFormat
        {
            get { return (string)ViewState["DateFormat"] ?? string.Empty; }
            set { ViewState["DateFormat"] = value; }
        }

        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public string HiddenText
        {
            get { return (string)ViewState["HiddenText"] ?? string.Empty; }
            set { ViewState["HiddenText"] = value; }
        }

        /// <summary>"READONLY" shows the date without letting it be changed.</summary>
        public string DisplayType
        {
            get { return (string)ViewState["DisplayType"] ?? string.Empty; }
            set { ViewState["DisplayType"] = value; }
        }

        /// <summary>"Yes" adds a link that empties the date.</summary>
        public string ClearButton
        {
            get { return (string)ViewState["ClearButton"] ?? "No"; }
            set { ViewState["ClearButton"] = value; }
        }
        #endregion

        #region Date parsing
        /// <summary>Reads a date typed in DateFormat (or d MMMM yyyy, yyyy-MM-dd, the invariant forms).</summary>
        internal static bool TryParseDate(string DateText, string DateFormat, out DateTime Date)
        {
            string[] arr_Formats = string.IsNullOrEmpty(DateFormat) ? new string[] { "d MMMM yyyy", "yyyy-MM-dd" } : new string[] { DateFormat, "d MMMM yyyy", "yyyy-MM-dd" };
            if (DateTime.TryParseExact(DateText.Trim(), arr_Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out Date))
            {
                return true;
            }
            return DateTime.TryParse(DateText.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out Date);
        }

        /// <summary>Sets the shown and the hidden date from a posted text.</summary>
        internal static void ReadPostedDate(string PostedText, string DateFormat, out string Text, out string HiddenText)
        {
            DateTime dt_Date;
            Text = PostedText == null ? string.Empty : PostedText.Trim();
            HiddenText = string.Empty;
            if (Text != "" && TryParseDate(Text, DateFormat, out dt_Date))
            {
                HiddenText = dt_Date.ToString("d MMMM yyyy", CultureInfo.InvariantCulture);
            }
        }
        #endregion

        #region IPostBackDataHandler
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (postCollection[UniqueID] == null)
            {
                return false;
            }
            string str_Text, str_Hidden;
            ReadPostedDate(postCollection[UniqueID], DateFormat, out str_Text, out str_Hidden);
            bool bChanged = str_Hidden != HiddenText;
            Text = str_Text;
            HiddenText = str_Hidden;
            return bChanged;
        }

        public void RaisePostDataChangedEvent() { }
        #endregion

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"text\" class=\"" + (string.IsNullOrEmpty(CssClass) ? "Text" : CssClass) + "\" id=\"" + ClientID + "_TxtDate\" name=\"" + UniqueID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Text) +
                "\" placeholder=\"" + HttpUtility.HtmlAttributeEncode(DateFormat) + "\" data-dateformat=\"" + HttpUtility.HtmlAttributeEncode(DateFormat) + "\" onchange=\"UpdateDependantCalendars('" + ClientID + "');\"" +
                (DisplayType.ToUpper() == "READONLY" ? " readonly=\"readonly\"" : "") + "/>");
            writer.Write("<input type=\"hidden\" id=\"" + ClientID + "_Hidden\" value=\"" + HttpUtility.HtmlAttributeEncode(HiddenText) + "\"/>");
            if (ClearButton == "Yes" && DisplayType.ToUpper() != "READONLY")
            {
                writer.Write("&nbsp;<a class=\"TextLink\" href=\"javascript:ClearCalendar('" + ClientID + "');\">x</a>");
            }
        }
    }
}
