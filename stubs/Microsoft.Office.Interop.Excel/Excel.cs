// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program that cannot run here): a
// workbook keeps its cells in memory and SaveAs writes them as a SpreadsheetML (XML) workbook.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlExcel8 = 56 }
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public class Range
    {
        public object Value2;
        public string Comment;
        public void AddComment(object Text) { Comment = Text == null ? null : Text.ToString(); }
    }

    public class CellCollection
    {
        private readonly SortedDictionary<long, Range> m_Cells = new SortedDictionary<long, Range>();
        public object this[object Row, object Column]
        {
            get
            {
                long lng_Key = Convert.ToInt64(Row) * 100000 + Convert.ToInt64(Column);
                Range obj_Range;
                if (!m_Cells.TryGetValue(lng_Key, out obj_Range)) m_Cells[lng_Key] = obj_Range = new Range();
                return obj_Range;
            }
        }
        internal SortedDictionary<long, Range> Items { get { return m_Cells; } }
    }

    public class Worksheet
    {
        public string Name;
        public readonly CellCollection Cells = new CellCollection();
    }

    public class Sheets
    {
        internal readonly List<Worksheet> Items = new List<Worksheet>();
        /// <summary>
        /// Before, After, Count and Type are ignored here, so the new sheet always goes first;
        /// Excel uses them to place and count the new sheets.
        /// </summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            Worksheet obj_Sheet = new Worksheet();
            obj_Sheet.Name = "Sheet" + (Items.Count + 1);
            Items.Insert(0, obj_Sheet);
            return obj_Sheet;
        }
    }

    public class WorkbookClass
    {
        public readonly Sheets Sheets = new Sheets();

        /// <summary>
        /// Only Filename is used: this stub always writes SpreadsheetML XML, with every value as a
        /// string, while Excel writes binary .xls for xlExcel8 and applies the password and other
        /// options.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup,
            XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            StringBuilder sb_Book = new StringBuilder();
            sb_Book.Append("<?xml version=\"1.0\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">");
            foreach (Worksheet obj_Sheet in Sheets.Items)
            {
                sb_Book.AppendFormat("<Worksheet ss:Name=\"{0}\"><Table>", System.Security.SecurityElement.Escape(obj_Sheet.Name));
                long lng_Row = -1;
                foreach (KeyValuePair<long, Range> obj_Cell in obj_Sheet.Cells.Items)
                {
                    long lng_CellRow = obj_Cell.Key / 100000;
                    if (lng_CellRow != lng_Row)
                    {
                        if (lng_Row >= 0) sb_Book.Append("</Row>");
                        sb_Book.AppendFormat("<Row ss:Index=\"{0}\">", lng_CellRow);
                        lng_Row = lng_CellRow;
                    }
                    sb_Book.AppendFormat("<Cell ss:Index=\"{0}\"><Data ss:Type=\"String\">{1}</Data>", obj_Cell.Key % 100000, System.Security.SecurityElement.Escape(Convert.ToString(obj_Cell.Value.Value2)));
                    if (obj_Cell.Value.Comment != null) sb_Book.AppendFormat("<Comment><Data>{0}</Data></Comment>", System.Security.SecurityElement.Escape(obj_Cell.Value.Comment));
                    sb_Book.Append("</Cell>");
                }
                if (lng_Row >= 0) sb_Book.Append("</Row>");
                sb_Book.Append("</Table></Worksheet>");
            }
            sb_Book.Append("</Workbook>");
            File.WriteAllText(Convert.ToString(Filename), sb_Book.ToString());
        }
    }

    public class Workbooks
    {
        /// <summary>A new workbook (the template's contents are not read by the stand-in).</summary>
        public object Add(object Template)
        {
            return new WorkbookClass();
        }
    }

    public class ApplicationClass
    {
        public readonly Workbooks Workbooks = new Workbooks();
        /// <summary>
        /// Empty here; Excel's Quit closes the application.
        /// </summary>
        public void Quit() { }
    }
}
