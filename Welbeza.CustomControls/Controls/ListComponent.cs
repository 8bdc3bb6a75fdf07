using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Welbeza.CustomControls
{
    /// <summary>
    /// The list component of a LISTCONTROL field (not in this repository; the Form reaches it by reflection
    /// only). Its rows are the child elements of the root of the file SearchResultXmlDocPath (e.g.
    /// CONTACTLIST/CONTACT), a row's first child being its key. Shows them as a table; when Editable each
    /// row has a delete link that marks it Operation="DELETE". The hidden field {ID}_ListRows holds the
    /// number of rows kept.
    /// </summary>
    public class ListComponent : WebControl, IPostBackEventHandler
    {
        public ListComponent() : base(HtmlTextWriterTag.Div) { }

        #region Properties
        public string SearchResultXmlDocPath { get; set; }
        public bool Editable { get; set; }

        /// <summary>The keys of the deleted rows, comma separated.</summary>
        public string DeletedRecords
        {
            get
            {
                List<string> lst_Keys = new List<string>();
                foreach (XmlNode XmlNode_Row in LoadRows().DocumentElement.SelectNodes("*[@Operation='DELETE']"))
                {
                    lst_Keys.Add(XmlNode_Row.FirstChild == null ? "" : XmlNode_Row.FirstChild.InnerText);
                }
                return string.Join(",", lst_Keys.ToArray());
            }
        }
        #endregion

        #region Values
        /// <summary>The rows kept (the deleted ones left out).</summary>
        public XmlDocument GetUpdateSearchResultXmlDoc()
        {
            XmlDocument XmlDoc_Rows = LoadRows();
            foreach (XmlNode XmlNode_Row in XmlDoc_Rows.DocumentElement.SelectNodes("*[@Operation='DELETE']"))
            {
                XmlDoc_Rows.DocumentElement.RemoveChild(XmlNode_Row);
            }
            return XmlDoc_Rows;
        }

        /// <summary>The pending operations: OPERATION holding the deleted rows with Operation="DELETE".</summary>
        public XmlDocument GetOMOperationXmlDoc()
        {
            StringBuilder sb_Operation = new StringBuilder("<OPERATION>");
            foreach (XmlNode XmlNode_Row in LoadRows().DocumentElement.SelectNodes("*[@Operation='DELETE']"))
            {
                sb_Operation.Append(XmlNode_Row.OuterXml);
            }
            XmlDocument XmlDoc_Operation = new XmlDocument();
            XmlDoc_Operation.LoadXml(sb_Operation.Append("</OPERATION>").ToString());
            return XmlDoc_Operation;
        }
        #endregion

        /// <summary>"DELETE:&lt;n&gt;" marks the n-th row deleted.</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            int iRow;
            if (eventArgument != null && eventArgument.StartsWith("DELETE:") && int.TryParse(eventArgument.Substring(7), out iRow))
            {
                XmlDocument XmlDoc_Rows = LoadRows();
                XmlNodeList XmlNodes_Rows = XmlDoc_Rows.DocumentElement.SelectNodes("*");
                if (iRow >= 0 && iRow < XmlNodes_Rows.Count)
                {
                    ((XmlElement)XmlNodes_Rows[iRow]).SetAttribute("Operation", "DELETE");
                    File.WriteAllText(SearchResultXmlDocPath, XmlDoc_Rows.OuterXml);
                }
            }
        }

        private XmlDocument LoadRows()
        {
            XmlDocument XmlDoc_Rows = new XmlDocument();
            XmlDoc_Rows.XmlResolver = null;
            XmlDoc_Rows.Load(SearchResultXmlDocPath);
            return XmlDoc_Rows;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            XmlNodeList XmlNodes_Rows = LoadRows().DocumentElement.SelectNodes("*");
            StringBuilder sb_Rows = new StringBuilder("<table class=\"CalendarDateBK\" cellspacing=\"1\" cellpadding=\"2\">");
            int iKept = 0;
            for (int iRow = 0; iRow < XmlNodes_Rows.Count; iRow++)
            {
                if (((XmlElement)XmlNodes_Rows[iRow]).GetAttribute("Operation") == "DELETE")
                {
                    continue;
                }
                sb_Rows.Append("<tr class=\"SectionBK\">");
                foreach (XmlNode XmlNode_Cell in XmlNodes_Rows[iRow].SelectNodes("*"))
                {
                    sb_Rows.Append("<td class=\"Text\">" + HttpUtility.HtmlEncode(XmlNode_Cell.InnerText) + "</td>");
                }
                if (Editable)
                {
                    sb_Rows.Append("<td><a class=\"TextLink\" href=\"javascript:" + Page.ClientScript.GetPostBackEventReference(this, "DELETE:" + iRow) + "\">[x]</a></td>");
                }
                sb_Rows.Append("</tr>");
                iKept++;
            }
            writer.Write(sb_Rows.Append("</table>").ToString());
            writer.Write("<input type=\"hidden\" id=\"" + ID + "_ListRows\" value=\"" + iKept + "\"/>");
        }
    }
}
