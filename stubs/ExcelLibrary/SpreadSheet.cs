// Stand-in for ExcelLibrary (ExcelLibrary.SpreadSheet), which no package registry serves.
// It holds only the members that LocalizerData calls; Save and Open hand the .xls work to NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace ExcelLibrary.SpreadSheet
{
    public class Workbook
    {
        public List<Worksheet> Worksheets = new List<Worksheet>();

        public void Save(string file)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            foreach (Worksheet worksheet in Worksheets)
            {
                ISheet sheet = workbook.CreateSheet(worksheet.Name);
                foreach (KeyValuePair<int, Row> row in worksheet.Cells.Rows)
                {
                    IRow sheetRow = sheet.CreateRow(row.Key);
                    foreach (KeyValuePair<int, Cell> cell in row.Value.Cells)
                    {
                        if (cell.Value.IsEmpty)
                            continue;
                        if (cell.Value.Value is string)
                            sheetRow.CreateCell(cell.Key).SetCellValue((string)cell.Value.Value);
                        else
                            sheetRow.CreateCell(cell.Key).SetCellValue(Convert.ToDouble(cell.Value.Value));
                    }
                }
            }
            using (FileStream stream = File.Create(file))
                workbook.Write(stream);
        }

        public static Workbook Open(string file)
        {
            Workbook result = new Workbook();
            HSSFWorkbook workbook;
            using (FileStream stream = File.OpenRead(file))
                workbook = new HSSFWorkbook(stream);
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                ISheet sheet = workbook.GetSheetAt(i);
                Worksheet worksheet = new Worksheet(sheet.SheetName);
                foreach (IRow row in sheet)
                {
                    foreach (ICell cell in row.Cells)
                    {
                        CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                        if (type == CellType.String)
                            worksheet.Cells[row.RowNum, cell.ColumnIndex] = new Cell(cell.StringCellValue);
                        else if (type == CellType.Numeric)
                            worksheet.Cells[row.RowNum, cell.ColumnIndex] = new Cell(cell.NumericCellValue);
                        else if (type == CellType.Boolean)
                            worksheet.Cells[row.RowNum, cell.ColumnIndex] = new Cell(cell.BooleanCellValue);
                    }
                }
                result.Worksheets.Add(worksheet);
            }
            return result;
        }
    }

    public class Worksheet
    {
        public string Name;
        public CellCollection Cells = new CellCollection();

        public Worksheet(string name)
        {
            this.Name = name;
        }
    }

    public class CellCollection
    {
        public SortedDictionary<int, Row> Rows = new SortedDictionary<int, Row>();

        public Cell this[int row, int column]
        {
            set
            {
                if (!Rows.ContainsKey(row))
                    Rows.Add(row, new Row());
                Rows[row].Cells[column] = value;
            }
        }

        public int LastRowIndex
        {
            get
            {
                int last = -1;
                foreach (int row in Rows.Keys)
                    last = row;
                return last;
            }
        }
    }

    public class Row
    {
        public SortedDictionary<int, Cell> Cells = new SortedDictionary<int, Cell>();

        public Cell GetCell(int column)
        {
            return Cells.ContainsKey(column) ? Cells[column] : new Cell(null);
        }
    }

    public class Cell
    {
        public object Value;

        public Cell(object value)
        {
            this.Value = value;
        }

        public bool IsEmpty
        {
            get
            {
                return Value == null;
            }
        }
    }
}
