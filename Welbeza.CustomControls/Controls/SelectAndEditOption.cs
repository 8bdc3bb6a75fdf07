/*
 * Builds a child text box that accepts free text and renders a datalist of Items after it. The
 * box's list attribute ties the two together, so browsers offer the items as suggestions. Value
 * reads and writes the box's text after EnsureChildControls has placed the box in the control
 * tree.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// An editable choice: a text box (ID + "_cmb_Tb") that takes any text, offered the listed
    /// options to pick from; Value is the text in the box.
    /// </summary>
    public class SelectAndEditOption : WebControl, INamingContainer
    {
        private TextBox m_SelectedValue;
        private ListItemCollection m_Items = new ListItemCollection();

        public SelectAndEditOption() : base(HtmlTextWriterTag.Span) { }

        public TextBox tb_SelectedValue
        {
            get
            {
                // Created on first access, so the same box is used whether a property or
                // CreateChildControls reaches it first.
                if (m_SelectedValue == null)
                {
                    m_SelectedValue = new TextBox();
                }
                return m_SelectedValue;
            }
        }

        public ListItemCollection Items
        {
            get { return m_Items; }
        }

        public string Value
        {
            get { EnsureChildControls(); return tb_SelectedValue.Text; }
            set { EnsureChildControls(); tb_SelectedValue.Text = value; }
        }

        protected override void CreateChildControls()
        {
            tb_SelectedValue.ID = ID + "_cmb_Tb";
            tb_SelectedValue.CssClass = "Text";
            // The check keeps a repeated call from adding the box twice.
            if (!Controls.Contains(tb_SelectedValue))
            {
                Controls.Add(tb_SelectedValue);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // The list attribute and the datalist id are built from the same string and must stay
            // equal for suggestions to appear.
            tb_SelectedValue.Attributes["list"] = ClientID + "_" + ID + "_cmb_List";
            base.RenderContents(writer);
            writer.Write("<datalist id=\"" + ClientID + "_" + ID + "_cmb_List\">");
            foreach (ListItem item in m_Items)
            {
                // Values and texts are encoded, so quotes or markup in an item cannot break the
                // option tag.
                writer.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(item.Value) + "\">" + HttpUtility.HtmlEncode(item.Text) + "</option>");
            }
            writer.Write("</datalist>");
        }
    }
}
