/*
 * Draws a bordered, single-column table inside a div, with an optional title row, an optional row
 * of filter tabs and three content rows. The header, item and footer rows hold three of the
 * placeholder containers; the start-tag and end-tag containers sit before and after the table.
 * Derived controls fill the containers before CreateChildControls puts them into the frame.
 * Settings are kept in view state, so they survive post backs, and an unset key falls back to a
 * default. The filter tabs are LinkButtons built from FilterList XML. A click goes through
 * FilterTab_Command, which updates CurrentFilterValue and PreviousFilterValue around raising
 * FilterChange.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.XPath;

namespace Welbeza.CustomControls.HelperClasses
{
    /// <summary>
    /// The framed section every custom control of the assembly is drawn in: an optional title bar
    /// (heading, image), optional filter tabs and five containers (start tag, header, items,
    /// footer, end tag) that the derived control fills before calling CreateChildControls.
    /// </summary>
    public class SquareBlankSection : WebControl, INamingContainer
    {
        #region Enums
        /// <summary>
        /// Only ImgAlignLeft and ImgAlignRight draw the section image in the title bar. IsImage,
        /// the default when nothing is stored, draws no image at all.
        /// </summary>
        public enum m_ImageAlignment
        {
            IsImage = 0,
            ImgAlignLeft = 1,
            ImgAlignRight = 2,
        }
        #endregion

        #region Containers
        /// <summary>
        /// The five containers are created with the control and exposed read-only, so callers add
        /// children to them and never replace them. CreateChildControls adds each of them exactly
        /// once, in start, header, item, footer, end order.
        /// </summary>
        private PlaceHolder m_StartTagContainer = new PlaceHolder();
        private PlaceHolder m_HeaderContainer = new PlaceHolder();
        private PlaceHolder m_ItemContainer = new PlaceHolder();
        private PlaceHolder m_FooterContainer = new PlaceHolder();
        private PlaceHolder m_EndTagContainer = new PlaceHolder();

        public PlaceHolder StartTagContainer { get { return m_StartTagContainer; } }
        public PlaceHolder HeaderContainer { get { return m_HeaderContainer; } }
        public PlaceHolder ItemContainer { get { return m_ItemContainer; } }
        public PlaceHolder FooterContainer { get { return m_FooterContainer; } }
        public PlaceHolder EndTagContainer { get { return m_EndTagContainer; } }
        #endregion

        #region Properties
        /// <summary>
        /// A key that was never set (null in view state) yields DefaultValue. A stored empty string
        /// is returned as it is, not replaced by the default.
        /// </summary>
        private string GetViewStateString(string Key, string DefaultValue)
        {
            object obj = ViewState[Key];
            return obj == null ? DefaultValue : (string)obj;
        }

        public string TenantName
        {
            get { return GetViewStateString("TenantName", string.Empty); }
            set { ViewState["TenantName"] = value; }
        }

        public string ThemeName
        {
            get { return GetViewStateString("ThemeName", "Default"); }
            set { ViewState["ThemeName"] = value; }
        }

        public string SectionHeading
        {
            get { return GetViewStateString("SectionHeading", "Square Blank Section Control"); }
            set { ViewState["SectionHeading"] = value; }
        }

        public bool DisplayBorder
        {
            // DisplayBorder and TitleBarVisible default to true when unset, while ShowFilter
            // defaults to false.
            get { object obj = ViewState["DisplayBorder"]; return obj == null || (bool)obj; }
            set { ViewState["DisplayBorder"] = value; }
        }

        public bool TitleBarVisible
        {
            get { object obj = ViewState["TitleBarVisible"]; return obj == null || (bool)obj; }
            set { ViewState["TitleBarVisible"] = value; }
        }

        public m_ImageAlignment ImageAlignment
        {
            get { object obj = ViewState["ImageAlignment"]; return obj == null ? m_ImageAlignment.IsImage : (m_ImageAlignment)obj; }
            set { ViewState["ImageAlignment"] = value; }
        }

        public string cssHeadingTitle
        {
            get { return GetViewStateString("cssHeadingTitle", "SectionHeadingTitle"); }
            set { ViewState["cssHeadingTitle"] = value; }
        }

        public string cssHeadingBackground
        {
            get { return GetViewStateString("cssHeadingBackground", "SectionHeadingBK"); }
            set { ViewState["cssHeadingBackground"] = value; }
        }

        public string cssBorderColor
        {
            get { return GetViewStateString("cssBorderColor", "SectionBorder"); }
            set { ViewState["cssBorderColor"] = value; }
        }

        public string cssSectionContentBK
        {
            get { return GetViewStateString("cssSectionContentBK", "SectionBK"); }
            set { ViewState["cssSectionContentBK"] = value; }
        }

        /// <summary>Placeholder values ($NAME$ tokens) put into localized headings and texts.</summary>
        public StringDictionary PlaceHoldersForLocalization
        {
            get
            {
                // Returns null, not an empty dictionary, when nothing was ever stored or the value
                // was cleared.
                if (ViewState["PlaceHoldersForLocalization"] == null)
                {
                    return null;
                }
                StringDictionary sd_PlaceHolders = new StringDictionary();
                // The stored form is one "key=value" line per entry. For example,
                // "NAME=Smith\nCOUNT=3\n" gives two entries, and the trailing empty line is
                // skipped.
                string[] arr_Pairs = ((string)ViewState["PlaceHoldersForLocalization"]).Split('\n');
                foreach (string str_Pair in arr_Pairs)
                {
                    int iPos = str_Pair.IndexOf('=');
                    // A line with no '=' or starting with '=' (iPos 0 or -1) is dropped. Only the
                    // first '=' splits a line, so a value such as "a=b=c" keeps "b=c".
                    if (iPos > 0)
                    {
                        sd_PlaceHolders[str_Pair.Substring(0, iPos)] = str_Pair.Substring(iPos + 1);
                    }
                }
                return sd_PlaceHolders;
            }
            set
            {
                if (value == null)
                {
                    ViewState["PlaceHoldersForLocalization"] = null;
                    return;
                }
                StringBuilder sb_Pairs = new StringBuilder();
                // StringDictionary keeps its keys in lower case, so a dictionary read back from
                // view state has lower-cased keys.
                foreach (string str_Key in value.Keys)
                {
                    sb_Pairs.Append(str_Key).Append('=').Append(value[str_Key]).Append('\n');
                }
                ViewState["PlaceHoldersForLocalization"] = sb_Pairs.ToString();
            }
        }
        #endregion

        #region Filter tabs
        /// <summary>
        /// A static key object lets the FilterChange handlers be stored in the control's shared
        /// Events list instead of a field.
        /// </summary>
        private static readonly object EventFilterChange = new object();

        /// <summary>Raised when another filter tab is chosen; PreviousFilterValue holds the tab left.</summary>
        public event EventHandler FilterChange
        {
            add { Events.AddHandler(EventFilterChange, value); }
            remove { Events.RemoveHandler(EventFilterChange, value); }
        }

        public bool ShowFilter
        {
            get { object obj = ViewState["ShowFilter"]; return obj != null && (bool)obj; }
            set { ViewState["ShowFilter"] = value; }
        }

        /// <summary>FilterList XML (Filter nodes with Value, DisplayText/DisplayTextID, Selected).</summary>
        public string Filter_InputXML
        {
            get { return GetViewStateString("Filter_InputXML", string.Empty); }
            set { ViewState["Filter_InputXML"] = value; }
        }

        /// <summary>"InnerXML" when Filter_InputXML holds the XML itself, otherwise a file path.</summary>
        public string Filter_InputXMLType
        {
            get { return GetViewStateString("Filter_InputXMLType", "InnerXML"); }
            set { ViewState["Filter_InputXMLType"] = value; }
        }

        /// <summary>The selected filter tab: the one chosen, else the Filter marked Selected="YES", else the first.</summary>
        public string CurrentFilterValue
        {
            get
            {
                object obj = ViewState["CurrentFilterValue"];
                // A value set earlier, including one stored by a tab click, wins over the XML. The
                // XML is only consulted when nothing is stored.
                if (obj != null)
                {
                    return (string)obj;
                }
                XPathNavigator XpNav_FilterList = GetFilterListNavigator();
                if (XpNav_FilterList == null)
                {
                    return string.Empty;
                }
                // translate upper-cases the letters y, e and s, so Selected="yes", "Yes" or "YES"
                // all mark the default tab.
                XPathNavigator XpNav_Filter = XpNav_FilterList.SelectSingleNode("Filter[translate(@Selected,'yes','YES')='YES']");
                if (XpNav_Filter == null)
                {
                    XpNav_Filter = XpNav_FilterList.SelectSingleNode("Filter");
                }
                // Returns "" when filters are off, no XML is set, or the list has no Filter node.
                // A Filter without a Value attribute also yields "".
                return XpNav_Filter == null ? string.Empty : XpNav_Filter.GetAttribute("Value", "");
            }
            set { ViewState["CurrentFilterValue"] = value; }
        }

        /// <summary>
        /// The filter whose fields are on the page: while FilterChange is raised, the one being
        /// left; otherwise the current one.
        /// </summary>
        public string PreviousFilterValue
        {
            // Falls back to CurrentFilterValue, so outside a FilterChange handler both properties
            // normally agree.
            get { return GetViewStateString("PreviousFilterValue", CurrentFilterValue); }
            set { ViewState["PreviousFilterValue"] = value; }
        }

        /// <summary>
        /// Parses the XML again on every call, from the string itself when the type is "InnerXML"
        /// and from the given path otherwise. Returns null when filters are hidden, the XML is
        /// empty, or the root element is not FilterList.
        /// </summary>
        private XPathNavigator GetFilterListNavigator()
        {
            if (!ShowFilter || string.IsNullOrEmpty(Filter_InputXML))
            {
                return null;
            }
            XPathDocument XpDoc_Filter = null;
            if (Filter_InputXMLType == "InnerXML")
            {
                XpDoc_Filter = new XPathDocument(new System.IO.StringReader(Filter_InputXML));
            }
            else
            {
                XpDoc_Filter = new XPathDocument(Filter_InputXML);
            }
            return XpDoc_Filter.CreateNavigator().SelectSingleNode("FilterList");
        }

        private void FilterTab_Command(object sender, CommandEventArgs e)
        {
            string str_NewValue = (string)e.CommandArgument;
            // Clicking the tab that is already selected raises nothing.
            if (str_NewValue == CurrentFilterValue)
            {
                return;
            }
            // Previous is stored before Current changes, so handlers can read both the tab being
            // left and the tab being entered.
            PreviousFilterValue = CurrentFilterValue;
            CurrentFilterValue = str_NewValue;
            EventHandler handler = (EventHandler)Events[EventFilterChange];
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            // Once the handlers have run, Previous is moved to the new tab. From then on the
            // fields on the page are treated as belonging to the current filter.
            PreviousFilterValue = str_NewValue;
        }

        private void AddFilterTabs(Control Container)
        {
            XPathNavigator XpNav_FilterList = GetFilterListNavigator();
            if (XpNav_FilterList == null)
            {
                return;
            }
            // Read once before the loop, so every tab is compared against the same selected value.
            string str_Current = CurrentFilterValue;
            Container.Controls.Add(new LiteralControl("<tr><td><table cellpadding=\"0\" cellspacing=\"0\" class=\"FilterTabs\"><tr>"));
            XPathNodeIterator XpIter_Filters = XpNav_FilterList.Select("Filter");
            int iTab = 0;
            while (XpIter_Filters.MoveNext())
            {
                string str_Value = XpIter_Filters.Current.GetAttribute("Value", "");
                // If no localized text is found, the Value attribute becomes the tab caption. For
                // example, a Filter with Value="Open" and no text is shown as "Open".
                string str_Text = Localization.GetString("ALResource", TenantName, "DisplayTextID", "DisplayText", null, XpIter_Filters.Current);
                if (string.IsNullOrEmpty(str_Text))
                {
                    str_Text = str_Value;
                }
                Container.Controls.Add(new LiteralControl("<td class=\"" + (str_Value == str_Current ? "FilterTabSelected" : "FilterTab") + "\">"));
                LinkButton lnk_Tab = new LinkButton();
                // The IDs depend only on the tab's position. The tabs must be rebuilt in the same
                // order on post back for the clicked LinkButton to receive its Command event.
                lnk_Tab.ID = "FilterTab_" + iTab;
                // LinkButton writes its Text without encoding, so the caption is HTML-encoded
                // here.
                lnk_Tab.Text = HttpUtility.HtmlEncode(str_Text);
                lnk_Tab.CommandArgument = str_Value;
                // Switching tabs does not trigger page validation, so half-filled fields do not
                // block the change of filter.
                lnk_Tab.CausesValidation = false;
                lnk_Tab.Command += new CommandEventHandler(FilterTab_Command);
                Container.Controls.Add(lnk_Tab);
                Container.Controls.Add(new LiteralControl("</td>"));
                iTab++;
            }
            Container.Controls.Add(new LiteralControl("</tr></table></td></tr>"));
        }
        #endregion

        #region Rendering
        protected override HtmlTextWriterTag TagKey
        {
            // The control's outer element is a div rather than the span a WebControl renders by
            // default.
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>Puts the filled containers together inside the section frame.</summary>
        protected override void CreateChildControls()
        {
            // With a border, the table gets the border CSS class and a 1px solid border. Without
            // one, only the full width is set.
            string str_Border = DisplayBorder ? " class=\"" + cssBorderColor + "\" style=\"border:1px solid;width:100%;\"" : " style=\"width:100%;\"";
            Controls.Add(StartTagContainer);
            Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\"" + str_Border + ">"));
            if (TitleBarVisible)
            {
                StringBuilder sb_Title = new StringBuilder();
                sb_Title.Append("<tr><td class=\"" + cssHeadingBackground + "\">");
                // The image path is built from the tenant and theme names. For example, TenantName
                // "T1" with the default theme gives
                // "/T1/App_Themes/Default/images/SectionImage.gif".
                string str_Image = "/" + TenantName + "/App_Themes/" + ThemeName + "/images/SectionImage.gif";
                if (ImageAlignment == m_ImageAlignment.ImgAlignLeft)
                {
                    sb_Title.Append("<img src=\"" + str_Image + "\" alt=\"\"/>&nbsp;");
                }
                // The heading is written as it is, so any markup in SectionHeading reaches the
                // page.
                sb_Title.Append("<span class=\"" + cssHeadingTitle + "\">" + SectionHeading + "</span>");
                if (ImageAlignment == m_ImageAlignment.ImgAlignRight)
                {
                    sb_Title.Append("&nbsp;<img src=\"" + str_Image + "\" alt=\"\"/>");
                }
                sb_Title.Append("</td></tr>");
                Controls.Add(new LiteralControl(sb_Title.ToString()));
            }
            // The tab row is added directly to the section, between the title row and the header
            // row of the same table.
            AddFilterTabs(this);
            Controls.Add(new LiteralControl("<tr><td>"));
            Controls.Add(HeaderContainer);
            Controls.Add(new LiteralControl("</td></tr><tr><td class=\"" + cssSectionContentBK + "\" style=\"width:100%;\" align=\"left\" valign=\"top\">"));
            Controls.Add(ItemContainer);
            Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            Controls.Add(FooterContainer);
            Controls.Add(new LiteralControl("</td></tr></table>"));
            Controls.Add(EndTagContainer);
        }
        #endregion
    }
}
