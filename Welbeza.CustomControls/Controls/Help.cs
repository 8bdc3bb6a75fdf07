/*
 * Renders a div with class Help holding an optional heading and a content block. Each is written
 * raw or HTML-encoded according to its own display mode, and all values are kept in view state.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>A help box: a heading and a content, each shown as text or as HTML.</summary>
    public class Help : WebControl
    {
        public enum DisplayModeEnum { Text, HTML }

        public Help() : base(HtmlTextWriterTag.Div) { }

        public string TenantName
        {
            get { return (string)ViewState["TenantName"] ?? string.Empty; }
            set { ViewState["TenantName"] = value; }
        }

        public string Heading
        {
            get { return (string)ViewState["Heading"] ?? string.Empty; }
            set { ViewState["Heading"] = value; }
        }

        public string Content
        {
            get { return (string)ViewState["Content"] ?? string.Empty; }
            set { ViewState["Content"] = value; }
        }

        public DisplayModeEnum HeadingDisplayMode
        {
            get { object obj = ViewState["HeadingDisplayMode"]; return obj == null ? DisplayModeEnum.Text : (DisplayModeEnum)obj; }
            set { ViewState["HeadingDisplayMode"] = value; }
        }

        public DisplayModeEnum ContentDisplayMode
        {
            get { object obj = ViewState["ContentDisplayMode"]; return obj == null ? DisplayModeEnum.Text : (DisplayModeEnum)obj; }
            set { ViewState["ContentDisplayMode"] = value; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // An empty heading writes no heading div; the content div is always written, even when
            // empty.
            if (Heading != "")
            {
                // HTML mode writes the text unchanged as markup; Text mode encodes it, so <b>
                // shows literally.
                writer.Write("<div class=\"HelpHeading\">" + (HeadingDisplayMode == DisplayModeEnum.HTML ? Heading : HttpUtility.HtmlEncode(Heading)) + "</div>");
            }
            writer.Write("<div class=\"HelpContent\">" + (ContentDisplayMode == DisplayModeEnum.HTML ? Content : HttpUtility.HtmlEncode(Content)) + "</div>");
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Every rendered box carries the class Help, whatever attributes the base call then
            // adds.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "Help");
            base.AddAttributesToRender(writer);
        }
    }
}
