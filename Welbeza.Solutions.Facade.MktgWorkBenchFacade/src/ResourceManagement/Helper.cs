using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml;
using System.Xml.XPath;


namespace Welbeza.Solutions.Facade.MktgWorkBenchFacade.ResourceManagement
{
    // Collection of static methods which may be used by our many classes withinrm
    // not much logic here outside of XML string escaping and manipulation
    // also some helper methods for treeview columns (dictionary xml/settings)
    internal class Helper
    {
        // converts date xml to a string, which is stored in output XML 
        public static string ConvertDateXMLToString(XElement date)
        {
            // An empty string comes back whenever the date is null or lacks any one of YEAR, MONTH
            // or DAY.
            string resultDate = "";

            if (date != null && date.Element("YEAR") != null && date.Element("MONTH") != null && date.Element("DAY") != null)
            {
                // Part values are joined as they stand, so YEAR 2014, MONTH 3, DAY 7 gives
                // "2014/3/7" with no zero padding.
                resultDate = date.Element("YEAR").Value + "/" + date.Element("MONTH").Value + "/" + date.Element("DAY").Value;
            }

            return resultDate;
        }

        /// <summary>
        /// Same rule as the XElement overload, for callers still working with an XmlDocument node.
        /// </summary>
        public static string ConvertDateXMLToString(System.Xml.XmlNode date)
        {
            string resultDate = "";

            if (date != null && date.SelectSingleNode("YEAR") != null && date.SelectSingleNode("MONTH") != null && date.SelectSingleNode("DAY") != null)
            {
                resultDate = date.SelectSingleNode("YEAR").InnerText + "/" + date.SelectSingleNode("MONTH").InnerText + "/" + date.SelectSingleNode("DAY").InnerText;
            }

            return resultDate;
        }

        /// <summary>
        /// Same rule again, for callers reading through an XPathNavigator.
        /// </summary>
        public static string ConvertDateXMLToString(XPathNavigator date)
        {
            string resultDate = "";

            if (date != null && date.SelectSingleNode("YEAR") != null && date.SelectSingleNode("MONTH") != null && date.SelectSingleNode("DAY") != null)
            {
                resultDate = date.SelectSingleNode("YEAR").Value + "/" + date.SelectSingleNode("MONTH").Value + "/" + date.SelectSingleNode("DAY").Value;
            }

            return resultDate;
        }
        // takes a date in the format "yyyy/MM/dd" and returns date xml format taken from standard datepicker
        public static string ConvertStringToDateXML(string dateStr)
        {
            // The input needs at least three parts split on "/", or reading dates[2] throws; parts
            // past the third are dropped.
            string[] dates = dateStr.Split(new string[] { "/" }, StringSplitOptions.None);

            StringBuilder sbDateHTML = new StringBuilder();
            // Parts are written in DAY, MONTH, YEAR order, so "2014/03/07" becomes DAY 07, MONTH
            // 03, YEAR 2014.
            sbDateHTML.AppendFormat("<DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR>", dates[2], dates[1], dates[0]);

            return sbDateHTML.ToString();
        }

        public static string GetColumnNameForSolution(string solutionName)
        {
            string colName = "";
            // The match ignores case, and any other name gives back an empty column name.
            switch (solutionName.ToUpper())
            {
                case "STRATEGICPLANNER":
                    colName = "PLANNERPERSONALIZATION";
                    break;
                case "MARKETINGWORKBENCH":
                    colName = "WORKBENCHPERSONALIZATION";
                    break;
            }

            return colName;
        }

        public static string GetDateFormatSeetings(string TenantName, string CultureName)
        {
            // A missing culture falls back to en-US, so a lookup always runs with some culture.
            if (string.IsNullOrEmpty(CultureName)) CultureName = "en-US";
            string VirtualFormatPath = ALCommon.GetFormatXMLPath(TenantName);

            // Get current format
            XPathDocument formatdoc = new XPathDocument(VirtualFormatPath);
            // When no Language entry matches the culture, the file's first entry is used, as for the
            // tenant's other formats; if there is none, an empty string comes back.
            var formatNode = formatdoc.CreateNavigator().SelectSingleNode("Formats/LanguageList/Language[@CultureName='" + CultureName + "']/SpecifiedFormat/DateField");
            if (formatNode == null)
                formatNode = formatdoc.CreateNavigator().SelectSingleNode("Formats/LanguageList/Language/SpecifiedFormat/DateField");
            return formatNode != null ? formatNode.OuterXml : "";
        }

        // description below
        private static Func<XElement, object> sortFunc = null;
        public static string SortTree(string TreeXML,string SortAttribute)
        {
            // Every TreeNode at every level needs the sort attribute, or reading its Value throws
            // during the sort.
            sortFunc = (xEle) => xEle.Attribute(SortAttribute).Value;

            XDocument xDoc = XDocument.Parse(TreeXML);
            IOrderedEnumerable<XElement> sortedElements = null;
            var nodes = xDoc.Root.Elements("TreeNode");
          
            sortedElements = SortChildNodes(nodes);

            // The root's children are swapped for only its TreeNode elements in sorted order, so
            // other child nodes of the root are dropped.
            if(sortedElements!= null)
                xDoc.Root.ReplaceNodes(sortedElements);

            return xDoc.Root.ToString();
        }

        // Recursive method to sort XML Treeview which is used across all our personalization dialogs
        // essentially requires the full treexml strings and an attribute to sort on, the sort is always ascending
        private static IOrderedEnumerable<XElement> SortChildNodes(IEnumerable<XElement> Nodes)
        {
            // The sort compares attribute values as text, so "10" comes before "9".
            var sortedElements = Nodes.OrderBy(sortFunc);

            foreach (XElement node in sortedElements)
            {
                var childNodes = node.Elements("TreeNode");
                IOrderedEnumerable<XElement> sortedChildNodes = null;
                if (childNodes != null && childNodes.Count() > 0)
                {
                    sortedChildNodes = SortChildNodes(childNodes);
                    // The order of each subtree is set while the parent list is walked, and this
                    // replaces that node's children with only its sorted TreeNode elements.
                    node.ReplaceNodes(sortedChildNodes);
                }
                
            }
            return sortedElements;
        }
    }
}
