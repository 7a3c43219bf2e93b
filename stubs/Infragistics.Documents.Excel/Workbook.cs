// Stand-in for Infragistics.Documents.Excel, written from the SmartDispo client's calls (the table
// export): a workbook of cell values saved as an Excel 2007 .xlsx package, or for Excel97To2003 as an
// Excel 2003 XML spreadsheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Infragistics.Documents.Excel
{
    public enum WorkbookFormat
    {
        Excel97To2003,
        Excel2007
    }

    public enum ExcelDefaultableBoolean
    {
        Default,
        True
    }

    public enum HorizontalCellAlignment
    {
        Default
    }

    public enum VerticalCellAlignment
    {
        Default,
        Center
    }

    public class Workbook
    {
        private WorkbookFormat _format = WorkbookFormat.Excel97To2003;

        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();

        public void SetCurrentFormat(WorkbookFormat format)
        {
            _format = format;
        }

        /// <summary>
        /// Writes the workbook in the current format; the stream stays open.
        /// </summary>
        public void Save(Stream stream)
        {
            if (_format == WorkbookFormat.Excel2007)
            {
                XlsxWriter.Write(this, stream);
            }
            else
            {
                SpreadsheetXmlWriter.Write(this, stream);
            }
        }
    }

    public class WorksheetCollection
    {
        internal List<Worksheet> Items { get; } = new List<Worksheet>();

        public Worksheet Add(string name)
        {
            var sheet = new Worksheet(name);
            Items.Add(sheet);
            return sheet;
        }
    }

    public class Worksheet
    {
        internal Worksheet(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public WorksheetItemCollection<WorksheetRow> Rows { get; } = new WorksheetItemCollection<WorksheetRow>(i => new WorksheetRow(i));
        public WorksheetDisplayOptions DisplayOptions { get; } = new WorksheetDisplayOptions();

        /// <summary>
        /// Column width in 256ths of a character width; 0 leaves Excel's default.
        /// </summary>
        public int DefaultColumnWidth { get; set; }
    }

    public class WorksheetDisplayOptions
    {
        public bool PanesAreFrozen { get; set; }
        public FrozenPaneSettings FrozenPaneSettings { get; } = new FrozenPaneSettings();
    }

    public class FrozenPaneSettings
    {
        public int FrozenRows { get; set; }
    }

    /// <summary>
    /// Rows or cells by zero-based index; an item is made when first asked for.
    /// </summary>
    public class WorksheetItemCollection<T>
    {
        private readonly SortedDictionary<int, T> _items = new SortedDictionary<int, T>();
        private readonly Func<int, T> _make;

        internal WorksheetItemCollection(Func<int, T> make)
        {
            _make = make;
        }

        public T this[int index]
        {
            get
            {
                if (!_items.TryGetValue(index, out var item))
                {
                    _items[index] = item = _make(index);
                }
                return item;
            }
        }

        internal IEnumerable<T> Items => _items.Values;
    }

    public class WorksheetRow
    {
        internal WorksheetRow(int index)
        {
            Index = index;
        }

        internal int Index { get; }

        public WorksheetItemCollection<WorksheetCell> Cells { get; } = new WorksheetItemCollection<WorksheetCell>(i => new WorksheetCell(i));
    }

    public class WorksheetCell
    {
        internal WorksheetCell(int index)
        {
            Index = index;
        }

        internal int Index { get; }

        /// <summary>
        /// Numbers, booleans and dates are stored as such, null and DBNull leave the cell empty,
        /// anything else is stored as its text.
        /// </summary>
        public object Value { get; set; }

        public WorksheetCellFormat CellFormat { get; } = new WorksheetCellFormat();

        internal bool IsEmpty => Value == null || Value is DBNull;
        internal bool IsNumber => Value is byte || Value is sbyte || Value is short || Value is ushort || Value is int || Value is uint
                                  || Value is long || Value is ulong || Value is float || Value is double || Value is decimal;

        internal string NumberText => Convert.ToString(Value, CultureInfo.InvariantCulture);
        internal string Text => Convert.ToString(Value, CultureInfo.CurrentCulture);

        /// <summary>
        /// The key of the cell's look: its format and whether it holds a date (with or without time).
        /// </summary>
        internal string StyleKey => string.Join("|", CellFormat.ShrinkToFit, CellFormat.VerticalAlignment, CellFormat.Alignment,
            Value is DateTime d ? (d.TimeOfDay == TimeSpan.Zero ? "date" : "datetime") : "");
    }

    public class WorksheetCellFormat
    {
        public ExcelDefaultableBoolean ShrinkToFit { get; set; }
        public VerticalCellAlignment VerticalAlignment { get; set; }
        public HorizontalCellAlignment Alignment { get; set; }
    }

    internal static class CellStyles
    {
        /// <summary>
        /// The distinct cell looks of a workbook, in order of first use; index 0 is the plain look.
        /// </summary>
        public static List<WorksheetCell> Collect(Workbook workbook)
        {
            var samples = new List<WorksheetCell> { new WorksheetCell(0) };
            foreach (var cell in workbook.Worksheets.Items.SelectMany(s => s.Rows.Items).SelectMany(r => r.Cells.Items))
            {
                if (!cell.IsEmpty && samples.All(c => c.StyleKey != cell.StyleKey))
                {
                    samples.Add(cell);
                }
            }
            return samples;
        }

        public static int IndexOf(List<WorksheetCell> samples, WorksheetCell cell)
        {
            return samples.FindIndex(c => c.StyleKey == cell.StyleKey);
        }
    }
}
