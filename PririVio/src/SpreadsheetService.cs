using System;
using System.Collections.Generic;
using System.Data;
using SpreadsheetGear;
using System.IO;

namespace PririVio
{
    /// <summary>
    /// Writes each DataTable of a package into a sheet named after the table, in one workbook file.
    /// </summary>
    public class SpreadsheetService
    {

        public enum ColDataType
        {
            Unknown, String, Int, Decimal
        };

        //Upload CommandDataPackage.DataSet to Spreadsheet.
        public void CreateSpreadsheetFile(CommandDataPackage CommandDataPackage,DateTime LoadDateTime)
        {
            string FileName = CommandDataPackage.JobCommand.FileName;
      
            IWorkbookSet wbSet;
            IWorkbook workbook;
            // CreateDirectory does nothing when the folder already exists. A file name without a
            // folder lands in the current directory.
            string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(FileName));
            System.IO.Directory.CreateDirectory(folder);

            if (File.Exists(FileName))
            {
                wbSet = SpreadsheetGear.Factory.GetWorkbookSet();
                workbook = wbSet.Workbooks.Open(FileName);
            }
            else
            {
                workbook = SpreadsheetGear.Factory.GetWorkbook();
            }

          
            IWorksheet currSheet;
            foreach (DataTable dt in CommandDataPackage.DataSet.Tables)
            {
                bool sheetExists = false;
                IWorksheet wsToDelete = null;
               
                //Loop through Worksheets, if table present delete and replace (preserve sheet order).
                foreach (IWorksheet w in workbook.Worksheets)
                {
                    if (w.Name == dt.TableName)
                    {
                        sheetExists = true;
                        wsToDelete = w;
                    }
                }

                if (sheetExists)
                {
                    // The new sheet is added before the old one is deleted, so the table's sheet
                    // keeps its position.
                    currSheet = workbook.Worksheets.AddBefore(wsToDelete);
                    wsToDelete.Delete();
                }
                else
                {
                    currSheet = workbook.Worksheets.Add();
                }
                currSheet.Name = dt.TableName;
                IRange cells = currSheet.Cells["A1"];
                // AllText stores every value as text, so numbers and dates are not typed in the
                // sheet.
                cells.CopyFromDataTable(dt, SpreadsheetGear.Data.SetDataFlags.AllText);

            }
            if (workbook.Sheets.Count > 0)
            {
                // Sheets are collected first and deleted afterwards, because deleting from
                // Worksheets while enumerating it would throw.
                List<IWorksheet> wsToDeleteList = new List<IWorksheet>();
                foreach(IWorksheet ws in workbook.Worksheets)
                {
                    //set row height;
                   for(int i = 0; i < ws.UsedRange.RowCount; i++)
                    { ws.Cells[i, 1].RowHeight = 15; }

                    for(int i = 0; i < ws.UsedRange.ColumnCount; i++)       
                    {
                        ws.Cells[1, i].ColumnWidth = 11;
                    }

                    // Sheets named with the default prefix are deleted, unless a table of this
                    // package was written to them.
                    if (ws.Name.StartsWith("Sheet") && !CommandDataPackage.DataSet.Tables.Contains(ws.Name))
                    {
                        wsToDeleteList.Add(ws); //remove sheets with default name
                    }
                }
                foreach (IWorksheet ws in wsToDeleteList)
                {
                    ws.Delete();
                }

                // Always saves in Open XML format whatever extension the file name has, and
                // replaces an existing file.
                workbook.SaveAs(FileName, FileFormat.OpenXMLWorkbook);



                    
            }

        }

    }
    
}
