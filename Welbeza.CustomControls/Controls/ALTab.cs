/*
 * Treats ALPanel children as tabs: Tabs collects the visible ones sorted by Order, SelectedTab
 * picks one by SelectedTabName, and RenderContents writes a list of captions followed by a div
 * holding only the selected panel. A caption either links to its panel's NavigateUrl or posts back
 * with the panel ID as argument; RaisePostBackEvent stores that ID in SelectedTabName, which view
 * state keeps, and raises TabChanged. The selection is worked out from the stored name on every
 * read, so hiding the selected panel falls back to the first visible tab.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// The product's tab control: its ALPanel children are the tabs. Renders the strip of visible
    /// tab captions (by Order) and the body of the selected tab; a tab caption posts back to select
    /// its tab (AutoPostback) or links to the panel's NavigateUrl.
    /// </summary>
    [ParseChildren(false), PersistChildren(true)]
    public class ALTab : WebControl, INamingContainer, IPostBackEventHandler
    {
        public enum TabLayout { PlainText, RoundedCorners, Strip }
        public enum TabSize { Big, Medium, Small }

        #region Properties
        public TabLayout Layout
        {
            // An unset layout is RoundedCorners and an unset size is Medium; both become CSS class
            // suffixes such as "ALTabRoundedCorners".
            get { object obj = ViewState["Layout"]; return obj == null ? TabLayout.RoundedCorners : (TabLayout)obj; }
            set { ViewState["Layout"] = value; }
        }

        public new TabSize Size
        {
            get { object obj = ViewState["Size"]; return obj == null ? TabSize.Medium : (TabSize)obj; }
            set { ViewState["Size"] = value; }
        }

        public bool ShowbodyBorder
        {
            // Unset means true, so the body gets CssTabBoxBorder unless this is turned off.
            get { object obj = ViewState["ShowbodyBorder"]; return obj == null || (bool)obj; }
            set { ViewState["ShowbodyBorder"] = value; }
        }

        public string SelectedTabName
        {
            get { return (string)ViewState["SelectedTabName"] ?? string.Empty; }
            set { ViewState["SelectedTabName"] = value; }
        }

        public string TabAlignment { get { return Get("TabAlignment"); } set { ViewState["TabAlignment"] = value; } }
        public string CssTabDivider { get { return Get("CssTabDivider"); } set { ViewState["CssTabDivider"] = value; } }
        public string CssTabBoxBorder { get { return Get("CssTabBoxBorder"); } set { ViewState["CssTabBoxBorder"] = value; } }
        public string CssTabBK { get { return Get("CssTabBK"); } set { ViewState["CssTabBK"] = value; } }
        public string CssTabDarkBk { get { return Get("CssTabDarkBk"); } set { ViewState["CssTabDarkBk"] = value; } }
        public string CssTabDarkLeft { get { return Get("CssTabDarkLeft"); } set { ViewState["CssTabDarkLeft"] = value; } }
        public string CssTabDarkRight { get { return Get("CssTabDarkRight"); } set { ViewState["CssTabDarkRight"] = value; } }
        public string CssTabDarkText { get { return Get("CssTabDarkText"); } set { ViewState["CssTabDarkText"] = value; } }
        public string CssTabLightBk { get { return Get("CssTabLightBk"); } set { ViewState["CssTabLightBk"] = value; } }
        public string CssTabLightLeft { get { return Get("CssTabLightLeft"); } set { ViewState["CssTabLightLeft"] = value; } }
        public string CssTabLightRight { get { return Get("CssTabLightRight"); } set { ViewState["CssTabLightRight"] = value; } }

        private string Get(string Name)
        {
            return (string)ViewState[Name] ?? string.Empty;
        }

        /// <summary>The visible tabs in Order (then declaration) order.</summary>
        public List<ALPanel> Tabs
        {
            get
            {
                List<ALPanel> lst_Tabs = new List<ALPanel>();
                // Only direct children are scanned; an ALPanel nested inside another control is
                // not a tab.
                foreach (Control obj_Control in Controls)
                {
                    ALPanel obj_Panel = obj_Control as ALPanel;
                    if (obj_Panel != null && obj_Panel.Visible) lst_Tabs.Add(obj_Panel);
                }
                // Sorting a copy keeps lst_Tabs in declaration order for the tie-break lookups.
                List<ALPanel> lst_Sorted = new List<ALPanel>(lst_Tabs);
                lst_Sorted.Sort(delegate (ALPanel a, ALPanel b)
                {
                    int int_Result = a.Order.CompareTo(b.Order);
                    // List.Sort is not stable, so ties on Order fall back to the declaration
                    // position. Example: panels A (Order 1), B (0), C (1) in that order sort to B,
                    // A, C.
                    return int_Result != 0 ? int_Result : lst_Tabs.IndexOf(a).CompareTo(lst_Tabs.IndexOf(b));
                });
                return lst_Sorted;
            }
        }

        /// <summary>The selected tab: SelectedTabName (panel ID), else the first visible tab.</summary>
        public ALPanel SelectedTab
        {
            get
            {
                List<ALPanel> lst_Tabs = Tabs;
                foreach (ALPanel obj_Panel in lst_Tabs)
                {
                    // The match ignores case: a stored name "details" matches a panel with ID
                    // "Details".
                    if (string.Equals(obj_Panel.ID, SelectedTabName, StringComparison.OrdinalIgnoreCase)) return obj_Panel;
                }
                // With no visible tabs there is no selection, and RenderContents writes an empty
                // body.
                return lst_Tabs.Count > 0 ? lst_Tabs[0] : null;
            }
        }
        #endregion

        #region Events
        public event EventHandler TabChanged;

        public void RaisePostBackEvent(string eventArgument)
        {
            // The argument is the panel ID that RenderContents put into the caption's postback
            // link.
            SelectedTabName = eventArgument;
            if (TabChanged != null) TabChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Rendering
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            ALPanel obj_Selected = SelectedTab;
            // Example: CssTabBK "TabBk", Layout Strip and Size Small give class "TabBk ALTabStrip
            // ALTabSmall".
            writer.AddAttribute(HtmlTextWriterAttribute.Class, CssTabBK + " ALTab" + Layout + " ALTab" + Size);
            if (TabAlignment != "") writer.AddAttribute(HtmlTextWriterAttribute.Align, TabAlignment);
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (ALPanel obj_Panel in Tabs)
            {
                bool bln_Selected = obj_Panel == obj_Selected;
                // Attributes added before RenderBeginTag apply to the tag that call opens, so each
                // class is added right before its tag.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, bln_Selected ? CssTabDarkBk : CssTabLightBk);
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                string str_Image = bln_Selected ? obj_Panel.TabonImage : obj_Panel.TaboffImage;
                if (!string.IsNullOrEmpty(str_Image))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(str_Image));
                    writer.AddAttribute(HtmlTextWriterAttribute.Alt, obj_Panel.DisplayText);
                    writer.RenderBeginTag(HtmlTextWriterTag.Img);
                    writer.RenderEndTag();
                }
                // NavigateUrl wins only when it is set and AutoPostback is off; otherwise the
                // caption posts back to this control with the panel ID, or is "#" when there is no
                // page to build the script from.
                string str_Href = !string.IsNullOrEmpty(obj_Panel.NavigateUrl) && !obj_Panel.AutoPostback
                    ? ResolveClientUrl(obj_Panel.NavigateUrl)
                    : (Page != null ? Page.ClientScript.GetPostBackClientHyperlink(this, obj_Panel.ID) : "#");
                writer.AddAttribute(HtmlTextWriterAttribute.Href, str_Href);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, bln_Selected ? obj_Panel.CssTexton : obj_Panel.CssTextoff);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(obj_Panel.DisplayText ?? obj_Panel.ID ?? "");
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, ShowbodyBorder ? CssTabBoxBorder : "");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            // Only the selected panel is rendered; the others produce no markup because this
            // override replaces the default rendering of children.
            if (obj_Selected != null) obj_Selected.RenderControl(writer);
            writer.RenderEndTag();
        }
        #endregion
    }
}
