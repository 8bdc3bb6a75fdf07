using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.Widgets.Base
{
    /// <summary>
    /// Base of the widgets: a server control that carries the session context (session, user, tenant, language),
    /// the screen it shows first, and finds its views (.ascx) under ~/Widgets/&lt;widget class&gt;/.
    /// </summary>
    public class WidgetsBase : CompositeControl
    {
        #region Properties

        public string SessionID
        {
            get { return ViewState["SessionID"] as string; }
            set { ViewState["SessionID"] = value; }
        }

        public string UserID
        {
            get { return ViewState["UserID"] as string; }
            set { ViewState["UserID"] = value; }
        }

        public string TenantName
        {
            get { return ViewState["TenantName"] as string; }
            set { ViewState["TenantName"] = value; }
        }

        public string Language
        {
            get { return ViewState["Language"] as string; }
            set { ViewState["Language"] = value; }
        }

        /// <summary>Name of the screen the widget shows first; empty when not set.</summary>
        public string DefaultScreenName
        {
            get { return (ViewState["DefaultScreenName"] as string) ?? string.Empty; }
            set { ViewState["DefaultScreenName"] = value; }
        }

        #endregion

        #region Methods

        /// <summary>Virtual path of one of the widget's views: ~/Widgets/&lt;widget class&gt;/&lt;control&gt;.</summary>
        public string GetWidgetVirtualPath(string str_ControlName)
        {
            return "~/Widgets/" + GetType().Name + "/" + str_ControlName;
        }

        #endregion
    }

    /// <summary>Event raised by a widget's view and re-raised by the widget to its page.</summary>
    public class SP_Widget_EventArgs : EventArgs
    {
        public string EventName { get; set; }
    }

    public delegate void SP_Widget_EventHandler(object sender, SP_Widget_EventArgs e);
}
