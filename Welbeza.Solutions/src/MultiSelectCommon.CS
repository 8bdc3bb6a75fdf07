using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.XPath;
using System.Xml;
using System.Text;

namespace Welbeza.Solutions
{
    public class MultiSelectCommon
    {
        public static string PrepareCheckBoxListHTML(System.Web.UI.WebControls.ListItem[] objListItems,
      string m_CheckBoxListID, string m_SelectionMode, bool DisplayBorder)
        {
            CheckBoxList objCheckBoxList;
            StringWriter objStringWriter;
            string sCheckBoxHTML;
            XmlDocument objXMLDoc;
            XmlNodeList objInputList;
            int i;

            objStringWriter = new StringWriter();
            objCheckBoxList = new CheckBoxList();
            objXMLDoc = new XmlDocument();

            if ((objListItems == null) || (objListItems.Length == 0))
            {
                return "";
            }

            objCheckBoxList.Items.AddRange(objListItems);

            if (string.IsNullOrEmpty(m_CheckBoxListID))
                objCheckBoxList.ID = "CheckBoxList_FieldName";
            else
                objCheckBoxList.ID = m_CheckBoxListID;

            objCheckBoxList.Width = Unit.Percentage(100);
            objCheckBoxList.CellPadding = 1;
            objCheckBoxList.CellSpacing = 0;
            objCheckBoxList.RepeatColumns = 2;
            objCheckBoxList.RepeatDirection = System.Web.UI.WebControls.RepeatDirection.Horizontal;
            objCheckBoxList.RepeatLayout = RepeatLayout.Table;
            objCheckBoxList.Style.Add(System.Web.UI.HtmlTextWriterStyle.TextAlign, "left");


            objCheckBoxList.RenderControl(new System.Web.UI.HtmlTextWriter(objStringWriter));

            sCheckBoxHTML = objStringWriter.ToString();

            if (m_SelectionMode == "SingleSelect")
                sCheckBoxHTML = sCheckBoxHTML.Replace("type=\"checkbox\"", "type=\"hidden\"");

            objXMLDoc.LoadXml(sCheckBoxHTML);

            objInputList = objXMLDoc.SelectNodes("table/tr/td/input");

            i = 0;
            foreach (XmlNode objNode in objInputList)
            {
                string[] strDelimiter = new string[] { "$COLON$" };
                string[] m_SplitArray = objListItems[i].Value.Split(strDelimiter, StringSplitOptions.RemoveEmptyEntries);

                if (m_SplitArray.Length > 1)
                {
                    ((XmlElement)objNode).SetAttribute("text", m_SplitArray[1]);
                    ((XmlElement)objNode).SetAttribute("title", ALSpecialCharHandling.DecodeSpecialCharacters(objListItems[i].Text));
                    ((XmlElement)objNode).SetAttribute("value", m_SplitArray[0]);
                }
                else
                {
                    ((XmlElement)objNode).SetAttribute("text", objListItems[i].Text);
                    ((XmlElement)objNode).SetAttribute("title", ALSpecialCharHandling.DecodeSpecialCharacters(objListItems[i].Text));
                    ((XmlElement)objNode).SetAttribute("value", objListItems[i].Value);
                }
                i++;

            }

            if (DisplayBorder && m_SelectionMode != "SingleSelect")
                objXMLDoc.InnerXml = objXMLDoc.InnerXml.Replace("<td><input ", "<td class=\"ChannelBorder\"><input ");
            else
                objXMLDoc.InnerXml = objXMLDoc.InnerXml.Replace("<td><input ", "<td class=\"Text\"><input ");

            return objXMLDoc.OuterXml;
        }

        public static void RemoveSelectedValuesFromXML(string SelectedValuesXMLPath, string EventArguments)
        {
            string sTargetColumnName = null;
            string[] strArray;
            XmlDocument objXmlDoc = new XmlDocument();
            string[] strDelimiter = new string[] { "$AL$" };

            string strMetaID, strDescription;
            XmlNode objMetaIDNode, objDescriptionNode;
            strMetaID = null;
            strDescription = null;
            objMetaIDNode = objDescriptionNode = null;

            if ((System.IO.File.Exists(SelectedValuesXMLPath)) && (EventArguments != null))
            {
                if (EventArguments.IndexOf("$AL$FIELDNAME$AL$") > 0)
                {
                    sTargetColumnName = EventArguments.Substring(0, (EventArguments.IndexOf("$AL$FIELDNAME$AL$")));
                }
                EventArguments = EventArguments.Replace(sTargetColumnName + "$AL$FIELDNAME$AL$", "");
                objXmlDoc.Load(SelectedValuesXMLPath);
                strArray = EventArguments.Split(strDelimiter, StringSplitOptions.RemoveEmptyEntries);

                foreach (string strValue in strArray)
                {
                    objMetaIDNode = null;
                    strMetaID = strValue.Substring(0, strValue.IndexOf("$COLON$"));
                    strDescription = strValue.Substring(strValue.IndexOf("$COLON$") + "$COLON$".Length);
                    ALSpecialCharHandling.DecodeSpecialCharacters(ref strDescription);


                    if (!string.IsNullOrEmpty(strMetaID))
                        objMetaIDNode = objXmlDoc.SelectSingleNode("ValueList/Value[@ID=" + ALXmlUtil.GetXpathValueString(strMetaID) + "]");

                    if (objMetaIDNode == null)
                        objMetaIDNode = objXmlDoc.SelectSingleNode("ValueList/Value[@Data=" + ALXmlUtil.GetXpathValueString(strMetaID) + "]");
                    
                   objDescriptionNode = objXmlDoc.SelectSingleNode("ValueList/Value[@Data=" + ALXmlUtil.GetXpathValueString(strDescription) + "]");
                    if (objDescriptionNode == null)
                        objDescriptionNode = objXmlDoc.SelectSingleNode("ValueList/Value[@Text=" + ALXmlUtil.GetXpathValueString(strDescription) + "]");

                    if (objMetaIDNode != null)                    
                        objXmlDoc.DocumentElement.RemoveChild(objMetaIDNode);
                    else if (objDescriptionNode != null)
                        objXmlDoc.DocumentElement.RemoveChild(objDescriptionNode);
                }
                objXmlDoc.Save(SelectedValuesXMLPath);



            }
        }

        public static void RemoveAllValuesFromXML(string SelectedValuesXMLPath, string EventArguments)
        {
            XmlDocument objXmlDoc = new XmlDocument();

            if ((System.IO.File.Exists(SelectedValuesXMLPath)))
            {
                System.IO.File.WriteAllText(SelectedValuesXMLPath, "<ValueList></ValueList>");
            }
        }
        
        public static string GetSelectedValuesFromXML(ref System.Web.UI.WebControls.ListItem[] objListItems, string SelectedValuesXMLPath)
        {
            XPathDocument objXMLDomDoc = new XPathDocument(SelectedValuesXMLPath);
            XPathNavigator objXMLNavigator = objXMLDomDoc.CreateNavigator();
            XPathNodeIterator xnValues = objXMLNavigator.Select("ValueList/Value");
            int i = 0;
            StringBuilder sOutputXML = new StringBuilder(50);
            objListItems = new System.Web.UI.WebControls.ListItem[xnValues.Count];

            while (xnValues.MoveNext())
            {
                if (string.IsNullOrEmpty(xnValues.Current.GetAttribute("Data", "")))
                    objListItems[i] = new System.Web.UI.WebControls.ListItem(ALSpecialCharHandling.TrimAndReplaceSpecialChars(xnValues.Current.GetAttribute("Text", "")), xnValues.Current.GetAttribute("ID", ""));
                else
                    objListItems[i] = new System.Web.UI.WebControls.ListItem(ALSpecialCharHandling.TrimAndReplaceSpecialChars(xnValues.Current.GetAttribute("Text", "")), xnValues.Current.GetAttribute("ID", "") + "$COLON$" + xnValues.Current.GetAttribute("Data", ""));

                i += 1;
                sOutputXML.AppendFormat("{0}$COLON${1}$AL$", xnValues.Current.GetAttribute("ID", ""), xnValues.Current.GetAttribute("Text", ""));
            }
            return sOutputXML.ToString();
        }

        public static string PrepareHiddenFieldValue(System.Web.UI.WebControls.ListItem[] objListItems, string TenantName)
        {
            string strHiddenValues = "";
            string strSeparatorValue = null;
            ALCommon objCommon = null;

            objCommon = new ALCommon();

            strSeparatorValue = objCommon.MultiSelectSeparator(TenantName);

            for (int i = 0; i < objListItems.Length; i++)
            {
                if (strHiddenValues == "")
                {
                    strHiddenValues = objListItems[i].Value + "$COLON$" + objListItems[i].Text;
                }
                else
                {
                    strHiddenValues = strHiddenValues + strSeparatorValue + objListItems[i].Value + "$COLON$" + objListItems[i].Text;
                }
            }

            return strHiddenValues;
        }
    }
}
