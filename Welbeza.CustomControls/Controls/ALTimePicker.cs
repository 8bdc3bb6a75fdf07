/*
 * Renders a select of 48 half-hour times plus a blank first option and keeps the chosen value in
 * view state. LoadPostData reads the value posted under UniqueID and reports whether it changed.
 * RenderContents marks the matching option selected and adds an extra option when the stored value
 * matches none of the generated ones.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A time list in half-hour steps: SelectedValue is the 24-hour time "HH:mm:00", SelectedText
    /// the shown "HH:mm". A value off the steps given by the form is kept as an extra entry.
    /// </summary>
    public class ALTimePicker : WebControl, IPostBackDataHandler
    {
        public ALTimePicker() : base(HtmlTextWriterTag.Select) { }

        public string SelectedValue
        {
            get { return (string)ViewState["SelectedValue"] ?? string.Empty; }
            set { ViewState["SelectedValue"] = value; }
        }

        public string SelectedText
        {
            get
            {
                string str_Value = SelectedValue;
                // Drops the seconds: "14:30:00" gives "14:30"; values shorter than five characters
                // are returned whole.
                return str_Value.Length >= 5 ? str_Value.Substring(0, 5) : str_Value;
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // Null means the field was not posted, so the stored value is kept.
            string str_Value = postCollection[UniqueID];
            if (str_Value == null)
            {
                return false;
            }
            bool bChanged = str_Value != SelectedValue;
            SelectedValue = str_Value;
            return bChanged;
        }

        public void RaisePostDataChangedEvent() { }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // The name must be UniqueID so the posted value comes back under the key LoadPostData
            // reads.
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (string.IsNullOrEmpty(CssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "Text");
            }
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            string str_Selected = SelectedValue;
            // An empty selection counts as found because the blank option covers it.
            bool bFound = str_Selected == "";
            writer.Write("<option value=\"\"></option>");
            for (int iMinutes = 0; iMinutes < 24 * 60; iMinutes += 30)
            {
                // Example: iMinutes 570 gives "09" and "30", so the value is "09:30:00", shown as
                // "09:30".
                string str_Value = (iMinutes / 60).ToString("00") + ":" + (iMinutes % 60).ToString("00") + ":00";
                bFound = bFound || str_Value == str_Selected;
                writer.Write("<option value=\"" + str_Value + "\"" + (str_Value == str_Selected ? " selected=\"selected\"" : "") + ">" + str_Value.Substring(0, 5) + "</option>");
            }
            // Example: a stored "09:15:00" matches no half-hour step, so it is written last,
            // selected, and shown as "09:15".
            if (!bFound)
            {
                writer.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(str_Selected) + "\" selected=\"selected\">" + HttpUtility.HtmlEncode(SelectedText) + "</option>");
            }
        }
    }
}
