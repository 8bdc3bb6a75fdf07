/*
 * Renders a postback anchor whose click reaches RaisePostBackEvent and then any Click handlers
 * stored in the control's Events list under the EventClick key. AddAttributesToRender builds the
 * href: with no "href" attribute it is a script postback carrying CommandName as the argument,
 * otherwise the given href with "$CONTROLID$" replaced by UniqueID. RenderContents writes an
 * optional image and the encoded Text. The appearance settings live in view state, so they survive
 * postbacks.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// The product's link-styled button: renders an anchor that posts back (or runs the "href"
    /// attribute given to it, where "$CONTROLID$" stands for the button's postback ID) and raises Click.
    /// </summary>
    public class ALButton : WebControl, IPostBackEventHandler
    {
        public enum ALButtonType { ALButton, ALSmallButton, ALBigButton, ALImageButton }

        /// <summary>
        /// Key object for the Click handler list; one instance is shared by all buttons and
        /// compared by reference.
        /// </summary>
        private static readonly object EventClick = new object();

        #region Properties
        public ALButtonType UIType
        {
            // Unset means ALButton, which also becomes the default CSS class when none is given.
            get { object obj = ViewState["UIType"]; return obj == null ? ALButtonType.ALButton : (ALButtonType)obj; }
            set { ViewState["UIType"] = value; }
        }

        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public string ButtonToolTip
        {
            get { return (string)ViewState["ButtonToolTip"] ?? string.Empty; }
            set { ViewState["ButtonToolTip"] = value; }
        }

        public string ImageUrl
        {
            get { return (string)ViewState["ImageUrl"] ?? string.Empty; }
            set { ViewState["ImageUrl"] = value; }
        }

        public string CommandName
        {
            get { return (string)ViewState["CommandName"] ?? string.Empty; }
            set { ViewState["CommandName"] = value; }
        }
        #endregion

        public event EventHandler Click
        {
            add { Events.AddHandler(EventClick, value); }
            remove { Events.RemoveHandler(EventClick, value); }
        }

        /// <summary>
        /// The argument (CommandName, when the default href is used) is not passed on; handlers get
        /// EventArgs.Empty.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            EventHandler handler = (EventHandler)Events[EventClick];
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.A; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string str_Href = Attributes["href"];
            // Removed before the base call so the base does not write the raw href from Attributes
            // as a second href attribute.
            Attributes.Remove("href");
            if (string.IsNullOrEmpty(str_Href))
            {
                str_Href = "javascript:" + Page.ClientScript.GetPostBackEventReference(this, CommandName);
            }
            else
            {
                // Example: href "javascript:Go('$CONTROLID$')" on a button with UniqueID
                // "bar$save" renders "javascript:Go('bar$save')".
                str_Href = str_Href.Replace("$CONTROLID$", UniqueID);
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Href, str_Href);
            if (ButtonToolTip != "")
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Title, ButtonToolTip);
            }
            if (string.IsNullOrEmpty(CssClass))
            {
                // Example: no CssClass and UIType ALSmallButton gives class "ALSmallButton"; the
                // value is stored in CssClass, so it stays on later renders.
                CssClass = UIType.ToString();
            }
            base.AddAttributesToRender(writer);
            // The resolved href goes back into Attributes, so a later render treats it as a given
            // href.
            Attributes["href"] = str_Href;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (ImageUrl != "")
            {
                writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(ImageUrl) + "\" alt=\"\" border=\"0\"/>");
                // An image button shows only the image; the other types show the image followed by
                // the text.
                if (UIType == ALButtonType.ALImageButton)
                {
                    return;
                }
            }
            writer.Write(HttpUtility.HtmlEncode(Text));
        }
    }
}
