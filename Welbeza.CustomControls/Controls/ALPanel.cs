/*
 * Holds one tab's settings in view state, which ALTab reads when it draws the caption strip and
 * picks the body to show. String settings that were never set read as empty, and Order reads as 0.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>One tab of an ALTab: its caption settings and the content shown when it is selected.</summary>
    public class ALPanel : Panel
    {
        public bool AutoPostback
        {
            // Unset means false, so the caption uses NavigateUrl when one is set.
            get { object obj = ViewState["AutoPostback"]; return obj != null && (bool)obj; }
            set { ViewState["AutoPostback"] = value; }
        }

        public bool AllowBrowserCahing
        {
            // Unset means true, unlike AutoPostback.
            get { object obj = ViewState["AllowBrowserCahing"]; return obj == null || (bool)obj; }
            set { ViewState["AllowBrowserCahing"] = value; }
        }

        public string NavigateUrl { get { return Get("NavigateUrl"); } set { ViewState["NavigateUrl"] = value; } }
        public string CssTexton { get { return Get("CssTexton"); } set { ViewState["CssTexton"] = value; } }
        public string CssTextoff { get { return Get("CssTextoff"); } set { ViewState["CssTextoff"] = value; } }
        public string TabonImage { get { return Get("TabonImage"); } set { ViewState["TabonImage"] = value; } }
        public string TaboffImage { get { return Get("TaboffImage"); } set { ViewState["TaboffImage"] = value; } }
        public string DisplayText { get { return Get("DisplayText"); } set { ViewState["DisplayText"] = value; } }

        /// <summary>
        /// Sort key for ALTab.Tabs; equal values keep the declared order.
        /// </summary>
        public short Order
        {
            get { object obj = ViewState["Order"]; return obj == null ? (short)0 : (short)obj; }
            set { ViewState["Order"] = value; }
        }

        /// <summary>
        /// Shared reader for the string settings; an unset key yields an empty string, never null.
        /// </summary>
        private string Get(string Name)
        {
            return (string)ViewState[Name] ?? string.Empty;
        }
    }
}
