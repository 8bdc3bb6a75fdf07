using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A suggestion box (user names, entities): a text box (id = ClientID) for the shown text and a
    /// hidden field (ClientID_Value) for the chosen value. A text typed over the shown one becomes
    /// both the value and the text.
    /// </summary>
    public class ALSuggestionBox : WebControl, IPostBackDataHandler
    {
        public ALSuggestionBox() : base(HtmlTextWriterTag.Span) { }

        public string SelectedValue
        {
            get { return (string)ViewState["SelectedValue"] ?? string.Empty; }
            set { ViewState["SelectedValue"] = value; }
        }

        public string SelectedText
        {
            get { return (string)ViewState["SelectedText"] ?? string.Empty; }
            set { ViewState["SelectedText"] = value; }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string str_Text = postCollection[UniqueID];
            if (str_Text == null)
            {
                return false;
            }
            str_Text = str_Text.Trim();
            string str_Value = postCollection[UniqueID + "$Value"] ?? string.Empty;
            if (str_Text != SelectedText || str_Value == "")
            {
                str_Value = str_Text;
            }
            bool bChanged = str_Value != SelectedValue;
            SelectedText = str_Text;
            SelectedValue = str_Value;
            return bChanged;
        }

        public void RaisePostDataChangedEvent() { }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"text\" class=\"Text\" id=\"" + ClientID + "\" name=\"" + UniqueID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(SelectedText) + "\"" + (Enabled ? "" : " disabled=\"disabled\"") + "/>");
            writer.Write("<input type=\"hidden\" id=\"" + ClientID + "_Value\" name=\"" + UniqueID + "$Value\" value=\"" + HttpUtility.HtmlAttributeEncode(SelectedValue) + "\"/>");
        }
    }
}
