/*
 * Checks SpreadsheetService.CreateSpreadsheetFile. Each DataTable becomes a sheet of the same name
 * with a header row. An existing file is reused, and a second run replaces the contents of the
 * sheets it carries while keeping the others. Table builds tables with a long Id numbered from 1
 * and a Name column, and Package puts them in a DataSet with the target file name on the command.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using PririVio;
using Xunit;

namespace PririVio.Tests
{
    public class SpreadsheetTests : DataFolder
    {
        static DataTable Table(string name, params string[] values)
        {
            DataTable table = new DataTable(name);
            table.Columns.Add("Id", typeof(long));
            table.Columns.Add("Name");
            for (int i = 0; i < values.Length; i++) { table.Rows.Add(i + 1, values[i]); }
            return table;
        }

        static CommandDataPackage Package(string fileName, params DataTable[] tables)
        {
            DataSet dataSet = new DataSet();
            foreach (DataTable table in tables) { dataSet.Tables.Add(table); }
            return new CommandDataPackage { JobCommand = new JobCommand { FileName = fileName }, DataSet = dataSet };
        }

        [Fact]
        public void SheetsAreWrittenAndReplacedOnASecondRun()
        {
            // The out folder is never created by the test, so the service has to create it.
            string fileName = Path.Combine(Folder, "out", "Fortnox.xlsx");
            SpreadsheetService service = new SpreadsheetService();
            service.CreateSpreadsheetFile(Package(fileName, Table("Invoices", "a", "b"), Table("InvoiceRows", "r")), DateTime.Now);
            service.CreateSpreadsheetFile(Package(fileName, Table("Invoices", "c")), DateTime.Now);

            using (XLWorkbook workbook = new XLWorkbook(fileName))
            {
                Assert.Equal(new[] { "Invoices", "InvoiceRows" }, workbook.Worksheets.Select(w => w.Name).ToArray());
                IXLWorksheet invoices = workbook.Worksheet("Invoices");
                Assert.Equal("Name", invoices.Cell(1, 2).GetString());
                // The second Invoices table had one row, so row 2 now holds c with Id 1. Row 3,
                // which held b, is empty, which shows the old sheet was cleared rather than
                // overwritten in place.
                Assert.Equal("c", invoices.Cell(2, 2).GetString());
                Assert.Equal("1", invoices.Cell(2, 1).GetString());
                Assert.True(invoices.Cell(3, 2).IsEmpty());
                Assert.Equal("r", workbook.Worksheet("InvoiceRows").Cell(2, 2).GetString());
            }
        }

        [Fact]
        public void TableNamedLikeADefaultSheetIsKeptInAFileWithoutFolder()
        {
            string directory = Directory.GetCurrentDirectory();
            Directory.CreateDirectory(Folder);
            // The file name has no folder part, so the current directory is moved into the test
            // folder. The finally block restores it so later tests are not affected.
            Directory.SetCurrentDirectory(Folder);
            try
            {
                new SpreadsheetService().CreateSpreadsheetFile(Package("Fortnox.xlsx", Table("SheetMusic", "a")), DateTime.Now);
            }
            finally
            {
                Directory.SetCurrentDirectory(directory);
            }

            using (XLWorkbook workbook = new XLWorkbook(Path.Combine(Folder, "Fortnox.xlsx")))
            {
                Assert.Equal("a", Assert.Single(workbook.Worksheets).Cell(2, 2).GetString());
                // The workbook has exactly one sheet, named after the table, even though that name
                // begins like a default sheet's.
                Assert.Equal("SheetMusic", workbook.Worksheets.First().Name);
            }
        }
    }
}
