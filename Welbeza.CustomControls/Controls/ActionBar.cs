/*
 * Builds its child controls from ActionControlList XML, given as text or as a file path, and
 * renders them inside a div of class "ActionBar". CreateChildControls selects the visible
 * ActionControl nodes sorted by numeric Order and turns each into a separator, an auto-posting
 * drop-down list or an ALButton. It applies attributes from the XML first and then any added
 * through AddAttributes. Button clicks and list changes are passed on through the bar's Click and
 * SelectionChanged events with the child control as sender. Changing InputXML or adding attributes
 * clears ChildControlsCreated, so the children are built again when next needed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.XPath;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// A bar of action controls read from ActionControlList XML: buttons (ALButton, ALSmallButton,
    /// ALImageButton) raising Click with the clicked ALButton as sender, list boxes raising
    /// SelectionChanged, and separators.
    /// </summary>
    public class ActionBar : WebControl, INamingContainer
    {
        public enum XMLType { Path, Content }

        private static readonly object EventClick = new object();
        private static readonly object EventSelectionChanged = new object();
        /// <summary>
        /// Extra attributes by action control name, applied on top of the XML ones; being a plain
        /// field, it is not kept across postbacks.
        /// </summary>
        private Dictionary<string, List<KeyValuePair<string, string>>> m_Attributes = new Dictionary<string, List<KeyValuePair<string, string>>>();

        public ActionBar() : base(HtmlTextWriterTag.Div) { }

        #region Properties
        public string TenantName
        {
            get { return (string)ViewState["TenantName"] ?? string.Empty; }
            set { ViewState["TenantName"] = value; }
        }

        public XMLType InputXMLType
        {
            // Unset means the XML text itself rather than a path.
            get { object obj = ViewState["InputXMLType"]; return obj == null ? XMLType.Content : (XMLType)obj; }
            set { ViewState["InputXMLType"] = value; }
        }

        public string InputXML
        {
            get { return (string)ViewState["InputXML"] ?? string.Empty; }
            // Forces the children to be rebuilt from the new XML on next use.
            set { ViewState["InputXML"] = value; ChildControlsCreated = false; }
        }
        #endregion

        #region Events
        public event EventHandler Click
        {
            add { Events.AddHandler(EventClick, value); }
            remove { Events.RemoveHandler(EventClick, value); }
        }

        public event EventHandler SelectionChanged
        {
            add { Events.AddHandler(EventSelectionChanged, value); }
            remove { Events.RemoveHandler(EventSelectionChanged, value); }
        }

        /// <summary>
        /// The sender passed on is the ALButton that was clicked, so handlers can read its ID or
        /// CommandName.
        /// </summary>
        private void Button_Click(object sender, EventArgs e)
        {
            EventHandler handler = (EventHandler)Events[EventClick];
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void List_SelectedIndexChanged(object sender, EventArgs e)
        {
            EventHandler handler = (EventHandler)Events[EventSelectionChanged];
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        #endregion

        /// <summary>Adds an HTML attribute to the action control of the given name.</summary>
        public void AddAttributes(string ActionControlName, string AttributeName, string AttributeValue)
        {
            if (!m_Attributes.ContainsKey(ActionControlName))
            {
                m_Attributes[ActionControlName] = new List<KeyValuePair<string, string>>();
            }
            // A repeated attribute name for the same control is stored twice; the later entry is
            // applied last and so wins.
            m_Attributes[ActionControlName].Add(new KeyValuePair<string, string>(AttributeName, AttributeValue));
            ChildControlsCreated = false;
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            // With no XML the bar stays empty; the clear above still removes children left from
            // any earlier build.
            if (InputXML == "")
            {
                return;
            }
            // The text is wrapped in an ActionBar root so that a fragment with several top-level
            // elements parses; a path is loaded as a URI by XPathDocument.
            XPathDocument XpDoc_Bar = InputXMLType == XMLType.Content ? new XPathDocument(new System.IO.StringReader("<ActionBar>" + InputXML + "</ActionBar>")) : new XPathDocument(InputXML);
            // translate upper-cases t, r, u and e, so "True", "TRUE" and "true" all count as
            // visible; a control with no Visible attribute is visible too.
            XPathExpression XpExpr_Controls = XPathExpression.Compile("//ActionControlList/ActionControl[not(@Visible) or translate(@Visible,'true','TRUE')='TRUE']");
            // The sort is numeric, so Order "10" comes after "9".
            XpExpr_Controls.AddSort("@Order", XmlSortOrder.Ascending, XmlCaseOrder.None, "", XmlDataType.Number);
            XPathNodeIterator XpIter_Controls = XpDoc_Bar.CreateNavigator().Select(XpExpr_Controls);
            while (XpIter_Controls.MoveNext())
            {
                XPathNavigator XpNav_Control = XpIter_Controls.Current;
                string str_Name = XpNav_Control.GetAttribute("Name", "");
                // Upper-cased so type names match in any case; an unknown or missing type becomes
                // a plain ALButton.
                string str_UIType = XpNav_Control.GetAttribute("UIType", "").ToUpper();
                WebControl ctl_Action = null;
                if (str_UIType == "SEPARATOR")
                {
                    Controls.Add(new LiteralControl("<span class=\"ActionBarSeparator\">|</span>"));
                    // Separators take no attributes and no wrapping span.
                    continue;
                }
                else if (str_UIType == "LISTBOX")
                {
                    DropDownList ddl_List = new DropDownList();
                    // The ID comes from the Name attribute so that the posted value and events
                    // reach this child after a rebuild.
                    ddl_List.ID = str_Name;
                    ddl_List.AutoPostBack = true;
                    XPathNodeIterator XpIter_Items = XpNav_Control.Select("Item");
                    while (XpIter_Items.MoveNext())
                    {
                        ListItem item = new ListItem(XpIter_Items.Current.GetAttribute("Text", ""), XpIter_Items.Current.GetAttribute("Value", ""));
                        item.Selected = XpIter_Items.Current.GetAttribute("Selected", "").ToUpper() == "TRUE";
                        ddl_List.Items.Add(item);
                    }
                    ddl_List.SelectedIndexChanged += new EventHandler(List_SelectedIndexChanged);
                    ctl_Action = ddl_List;
                }
                else
                {
                    ALButton btn_Action = new ALButton();
                    btn_Action.ID = str_Name;
                    btn_Action.Text = Localization.GetString("ALResource", TenantName, "DisplayTextID", null, "DisplayText", XpNav_Control);
                    btn_Action.ButtonToolTip = XpNav_Control.GetAttribute("Tooltip", "");
                    btn_Action.CommandName = XpNav_Control.GetAttribute("EventArgument", "");
                    // Example: UIType "alImageButton" upper-cases to "ALIMAGEBUTTON" and gives
                    // ALImageButton; "ALButton" or any other value gives the default type.
                    btn_Action.UIType = str_UIType == "ALSMALLBUTTON" ? ALButton.ALButtonType.ALSmallButton : (str_UIType == "ALIMAGEBUTTON" ? ALButton.ALButtonType.ALImageButton : ALButton.ALButtonType.ALButton);
                    // Example: with TenantName "north", ImageURL "/img/$TENANTNAME$/save.png"
                    // becomes "/img/north/save.png".
                    btn_Action.ImageUrl = XpNav_Control.GetAttribute("ImageURL", "").Replace("$TENANTNAME$", TenantName);
                    btn_Action.Click += new EventHandler(Button_Click);
                    ctl_Action = btn_Action;
                }
                XPathNodeIterator XpIter_Attributes = XpNav_Control.Select("Attributes/Attribute");
                while (XpIter_Attributes.MoveNext())
                {
                    ctl_Action.Attributes[XpIter_Attributes.Current.GetAttribute("Name", "")] = XpIter_Attributes.Current.GetAttribute("Value", "");
                }
                if (m_Attributes.ContainsKey(str_Name))
                {
                    foreach (KeyValuePair<string, string> kvp in m_Attributes[str_Name])
                    {
                        // Runs after the XML attributes, so a value added in code replaces an XML
                        // value of the same name.
                        ctl_Action.Attributes[kvp.Key] = kvp.Value;
                    }
                }
                Controls.Add(new LiteralControl("<span class=\"ActionBarItem\">"));
                Controls.Add(ctl_Action);
                Controls.Add(new LiteralControl("</span>"));
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ActionBar");
            base.AddAttributesToRender(writer);
        }
    }
}
