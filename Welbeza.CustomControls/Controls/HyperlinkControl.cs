/*
 * Renders an anchor whose href, chosen by DoEventHandling, either calls the page's postback script
 * with CommandName as the argument or points to NavigateUrl. On postback the page calls
 * RaisePostBackEvent, which invokes the Click handlers stored in the control's Events list.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A text link: with DoEventHandling it posts back and raises Click (CommandName as argument),
    /// otherwise it goes to NavigateUrl.
    /// </summary>
    public class HyperlinkControl : WebControl, IPostBackEventHandler
    {
        /// <summary>
        /// A shared key object that identifies Click handlers in the Events list; one instance
        /// serves all controls.
        /// </summary>
        private static readonly object EventClick = new object();

        public HyperlinkControl() : base(HtmlTextWriterTag.A) { }

        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public string NavigateUrl
        {
            get { return (string)ViewState["NavigateUrl"] ?? string.Empty; }
            set { ViewState["NavigateUrl"] = value; }
        }

        public string CommandName
        {
            get { return (string)ViewState["CommandName"] ?? string.Empty; }
            set { ViewState["CommandName"] = value; }
        }

        public bool DoEventHandling
        {
            get { object obj = ViewState["DoEventHandling"]; return obj != null && (bool)obj; }
            set { ViewState["DoEventHandling"] = value; }
        }

        public event EventHandler Click
        {
            add { Events.AddHandler(EventClick, value); }
            remove { Events.RemoveHandler(EventClick, value); }
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            // Handlers are called with EventArgs.Empty, and the posted argument is not passed on.
            // Nothing happens when no handler is attached.
            EventHandler handler = (EventHandler)Events[EventClick];
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (DoEventHandling)
            {
                // Needs Page to be set; GetPostBackEventReference also registers the postback
                // script that the href calls.
                writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + Page.ClientScript.GetPostBackEventReference(this, CommandName));
            }
            else
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Href, NavigateUrl);
            }
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // The text is encoded, so markup in it shows literally.
            writer.Write(HttpUtility.HtmlEncode(Text));
        }
    }
}
