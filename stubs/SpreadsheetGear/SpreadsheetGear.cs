// Stand-in for the SpreadsheetGear library (not served here): only the members this product calls,
// over ClosedXML. Row and column indexes are zero-based; a new workbook holds one sheet "Sheet1".
using System.Collections;
using System.Data;
using System.IO;
using ClosedXML.Excel;

namespace SpreadsheetGear.Data
{
    public enum SetDataFlags
    {
        /// <summary>Every value is written as text.</summary>
        AllText
    }
}

namespace SpreadsheetGear
{
    using SpreadsheetGear.Data;

    public enum FileFormat
    {
        OpenXMLWorkbook
    }

    public static class Factory
    {
        public static IWorkbookSet GetWorkbookSet()
        {
            return new WorkbookSet();
        }

        public static IWorkbook GetWorkbook()
        {
            Workbook workbook = new Workbook(new XLWorkbook());
            workbook.Worksheets.Add();
            return workbook;
        }
    }

    public interface IWorkbookSet { IWorkbooks Workbooks { get; } }

    public interface IWorkbooks { IWorkbook Open(string fileName); }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        ISheets Sheets { get; }
        void SaveAs(string fileName, FileFormat fileFormat);
    }

    public interface ISheets { int Count { get; } }

    public interface IWorksheets : ISheets, IEnumerable
    {
        IWorksheet Add();
        IWorksheet AddBefore(IWorksheet before);
    }

    public interface IWorksheet
    {
        string Name { get; set; }
        IRange Cells { get; }
        IRange UsedRange { get; }
        void Delete();
    }

    public interface IRange
    {
        IRange this[string address] { get; }
        IRange this[int row, int column] { get; }
        int RowCount { get; }
        int ColumnCount { get; }
        double RowHeight { set; }
        double ColumnWidth { set; }
        void CopyFromDataTable(DataTable dataTable, SetDataFlags flags);
    }

    class WorkbookSet : IWorkbookSet, IWorkbooks
    {
        public IWorkbooks Workbooks => this;

        public IWorkbook Open(string fileName)
        {
            return new Workbook(new XLWorkbook(fileName));
        }
    }

    class Workbook : IWorkbook, IWorksheets
    {
        readonly XLWorkbook book;

        public Workbook(XLWorkbook book)
        {
            this.book = book;
        }

        public IWorksheets Worksheets => this;
        public ISheets Sheets => this;
        public int Count => book.Worksheets.Count;

        public IWorksheet Add()
        {
            return AddAt(book.Worksheets.Count + 1);
        }

        public IWorksheet AddBefore(IWorksheet before)
        {
            return AddAt(((Worksheet)before).Sheet.Position);
        }

        IWorksheet AddAt(int position)
        {
            int n = 1;
            while (book.Worksheets.Contains("Sheet" + n)) { n++; }
            return new Worksheet(book.Worksheets.Add("Sheet" + n, position));
        }

        // Enumerates the workbook's own sheets, so deleting one while they are enumerated throws.
        public IEnumerator GetEnumerator()
        {
            foreach (IXLWorksheet sheet in book.Worksheets) { yield return new Worksheet(sheet); }
        }

        // Saved through memory, since a workbook opened from the file reads that file again on saving.
        public void SaveAs(string fileName, FileFormat fileFormat)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                book.SaveAs(stream);
                File.WriteAllBytes(fileName, stream.ToArray());
            }
        }
    }

    class Worksheet : IWorksheet
    {
        public readonly IXLWorksheet Sheet;

        public Worksheet(IXLWorksheet sheet)
        {
            Sheet = sheet;
        }

        public string Name { get => Sheet.Name; set => Sheet.Name = value; }
        /// <summary>
        /// Cells here reports 0 rows and 0 columns, while SpreadsheetGear's Cells spans the whole
        /// sheet; only indexing from A1 behaves the same.
        /// </summary>
        public IRange Cells => new Range(Sheet, 1, 1, 0, 0);

        public IRange UsedRange
        {
            get
            {
                IXLRange used = Sheet.RangeUsed();
                // An empty sheet gives a 0 by 0 range here, while SpreadsheetGear gives cell A1 as
                // the used range.
                if (used == null) { return new Range(Sheet, 1, 1, 0, 0); }
                return new Range(Sheet, used.FirstRow().RowNumber(), used.FirstColumn().ColumnNumber(), used.RowCount(), used.ColumnCount());
            }
        }

        public void Delete()
        {
            Sheet.Delete();
        }
    }

    class Range : IRange
    {
        readonly IXLWorksheet sheet;
        readonly int row, column, rows, columns;

        public Range(IXLWorksheet sheet, int row, int column, int rows, int columns)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            this.rows = rows;
            this.columns = columns;
        }

        public IRange this[string address]
        {
            get
            {
                IXLAddress cell = sheet.Cell(address).Address;
                return new Range(sheet, cell.RowNumber, cell.ColumnNumber, 1, 1);
            }
        }

        public IRange this[int row, int column] => new Range(sheet, this.row + row, this.column + column, 1, 1);
        public int RowCount => rows;
        public int ColumnCount => columns;
        /// <summary>
        /// Only the range's first row or column is sized here, while SpreadsheetGear sets the
        /// height or width of every row or column in the range.
        /// </summary>
        public double RowHeight { set => sheet.Row(row).Height = value; }
        public double ColumnWidth { set => sheet.Column(column).Width = value; }

        /// <summary>
        /// A header row of column names, then one row per data row; DBNull leaves the cell empty.
        /// </summary>
        public void CopyFromDataTable(DataTable dataTable, SetDataFlags flags)
        {
            for (int c = 0; c < dataTable.Columns.Count; c++)
            {
                sheet.Cell(row, column + c).Value = dataTable.Columns[c].ColumnName;
                for (int r = 0; r < dataTable.Rows.Count; r++)
                {
                    object value = dataTable.Rows[r][c];
                    if (value != System.DBNull.Value)
                    {
                        sheet.Cell(row + 1 + r, column + c).Value = value.ToString();
                    }
                }
            }
        }
    }
}
