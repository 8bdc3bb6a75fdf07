/*
 * Renders a list channel by running the search stored in the channel definition against the
 * tenant's application server on every call and turning each result row into a table row. The
 * CONFIGURATION/COLUMNS/COLUMN list drives both the header, localized from each column's
 * DisplayTextID, and the cells of every row, read with each column's Field path. An empty result
 * shows the localized no-records text instead of a table. A server error comes back as error XML
 * for ChannelBase.Run to handle.
 */
#region Using
using System.Net;
using System.Text;
using System.Xml;
using Welbeza.AppServer;
#endregion

namespace Welbeza.Services.WindowsService.DashboardGenerator.ChannelGenerators
{
    /// <summary>
    /// Renderer of list channels: runs the definition's CONFIGURATION/SEARCH on the tenant's
    /// application server and shows the rows as a table with the CONFIGURATION/COLUMNS/COLUMN
    /// fields (@Field, header from the ALResource string @DisplayTextID).
    /// </summary>
    public class ListChannel : ChannelBase
    {
        protected override string GenerateContents(ChannelContextData Context, StringBuilder ContentsHTML)
        {
            string str_Output = null;
            XmlDocument XmlDoc_Output = null;
            // Read once and used for both the header and every row, so each row has exactly one
            // cell per header cell, in the same order.
            XmlNodeList XmlNodeList_Columns = ChannelDefinitionNode.SelectNodes("CONFIGURATION/COLUMNS/COLUMN");
            string TenantName = Context.InputData.Standardparameters.TenantName;
            string Language = Context.InputData.Standardparameters.Language;

            string ErrorXml = EntityStore.ForTenant(TenantName).GetHierarchialData(ChannelDefinitionNode.SelectSingleNode("CONFIGURATION/SEARCH").OuterXml, ref str_Output);
            if (ErrorXml != null)
            {
                // No exception exists here, so PrepareError only wraps and traces the server's
                // error XML.
                return PrepareError(Context, null, ErrorXml, "GenerateContents");
            }
            XmlDoc_Output = new XmlDocument();
            XmlDoc_Output.LoadXml(str_Output);

            // Every child of the result's root counts as one row; with none, only the no-records
            // text is written and no table.
            if (!XmlDoc_Output.DocumentElement.HasChildNodes)
            {
                ContentsHTML.Append("<span class=\"Text\">" + Localization.GetStringByPath("ALResource", TenantName, Language, "DB_ListChannel_NoRecords") + "</span>");
                return null;
            }
            ContentsHTML.Append("<table class=\"ListTable\" cellpadding=\"2\" cellspacing=\"0\" style=\"width: 100%\">");
            ContentsHTML.Append("<tr class=\"ListHeader\">");
            foreach (XmlElement XmlElement_Column in XmlNodeList_Columns)
            {
                ContentsHTML.Append("<td>" + WebUtility.HtmlEncode(Localization.GetStringByPath("ALResource", TenantName, Language, XmlElement_Column.GetAttribute("DisplayTextID"))) + "</td>");
            }
            ContentsHTML.Append("</tr>");
            foreach (XmlNode XmlNode_Row in XmlDoc_Output.DocumentElement.ChildNodes)
            {
                ContentsHTML.Append("<tr class=\"ListRow\">");
                foreach (XmlElement XmlElement_Column in XmlNodeList_Columns)
                {
                    // Field is evaluated as an XPath relative to the row, e.g. Field NAME on a row
                    // whose NAME text is A&B gives <td>A&amp;B</td>; a missing node leaves an
                    // empty cell.
                    XmlNode XmlNode_Value = XmlNode_Row.SelectSingleNode(XmlElement_Column.GetAttribute("Field"));
                    ContentsHTML.Append("<td>" + (XmlNode_Value == null ? "" : WebUtility.HtmlEncode(XmlNode_Value.InnerText)) + "</td>");
                }
                ContentsHTML.Append("</tr>");
            }
            ContentsHTML.Append("</table>");
            return null;
        }
    }
}
