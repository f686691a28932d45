// Stand-in for SpreadsheetLight's SLDocument: an .xlsx workbook held in memory, read from a file
// and written to one with DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace SpreadsheetLight
{
    public class SLDocument : IDisposable
    {
        class SLCell
        {
            public CellValues Type = CellValues.Number;
            public string Value = "";
            public uint Style;
        }

        class SLSheet
        {
            public string Name;
            public SortedDictionary<(int Row, int Column), SLCell> Cells = new SortedDictionary<(int, int), SLCell>();
            public SortedDictionary<int, double> ColumnWidths = new SortedDictionary<int, double>();
            public SortedDictionary<int, double> RowHeights = new SortedDictionary<int, double>();
        }

        readonly List<SLSheet> sheets = new List<SLSheet>();
        SLSheet current;

        // Stylesheet parts; the first entries are the ones every workbook has.
        readonly List<OpenXmlElement> fills = new List<OpenXmlElement>
        {
            new Fill(new PatternFill { PatternType = PatternValues.None }),
            new Fill(new PatternFill { PatternType = PatternValues.Gray125 }),
        };
        readonly List<OpenXmlElement> borders = new List<OpenXmlElement> { new SLBorder().ToBorder() };
        readonly List<OpenXmlElement> cellFormats = new List<OpenXmlElement>
        {
            new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 },
        };

        public SLDocument()
        {
            current = new SLSheet { Name = "Sheet1" };
            sheets.Add(current);
        }

        /// <summary>
        /// Only each cell's text and type are read. Styles, column widths and row heights in the
        /// file are dropped, so a file opened and saved again loses its formatting, where
        /// SpreadsheetLight keeps it.
        /// </summary>
        public SLDocument(string SpreadsheetFileName)
        {
            using (var document = SpreadsheetDocument.Open(SpreadsheetFileName, false))
            {
                var workbookPart = document.WorkbookPart;
                var shared = workbookPart.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().ToList();
                foreach (Sheet sheet in workbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    var slSheet = new SLSheet { Name = sheet.Name };
                    var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    foreach (Cell cell in worksheetPart.Worksheet.Descendants<Cell>())
                    {
                        var slCell = new SLCell { Value = cell.CellValue?.Text ?? "" };
                        if (cell.DataType != null)
                            slCell.Type = cell.DataType.Value;
                        if (slCell.Type == CellValues.SharedString)
                            slCell.Value = slCell.Value == "" ? "" : TextOf(shared[int.Parse(slCell.Value)]);
                        else if (slCell.Type == CellValues.InlineString)
                        {
                            slCell.Type = CellValues.SharedString;
                            slCell.Value = cell.InlineString == null ? "" : TextOf(cell.InlineString);
                        }
                        slSheet.Cells[ParseReference(cell.CellReference)] = slCell;
                    }
                    sheets.Add(slSheet);
                }
            }
            current = sheets[0];
        }

        public bool AddWorksheet(string WorksheetName)
        {
            if (sheets.Any(s => string.Equals(s.Name, WorksheetName, StringComparison.OrdinalIgnoreCase)))
                return false;
            current = new SLSheet { Name = WorksheetName };
            sheets.Add(current);
            return true;
        }

        public bool SelectWorksheet(string WorksheetName)
        {
            var sheet = sheets.FirstOrDefault(s => string.Equals(s.Name, WorksheetName, StringComparison.OrdinalIgnoreCase));
            if (sheet == null)
                return false;
            current = sheet;
            return true;
        }

        public SLStyle CreateStyle() => new SLStyle();

        public bool SetCellValue(int RowIndex, int ColumnIndex, string Data) =>
            Set(RowIndex, ColumnIndex, CellValues.SharedString, Data ?? "");

        public bool SetCellValue(int RowIndex, int ColumnIndex, int Data) =>
            Set(RowIndex, ColumnIndex, CellValues.Number, Data.ToString(CultureInfo.InvariantCulture));

        public bool SetCellValue(int RowIndex, int ColumnIndex, long Data) =>
            Set(RowIndex, ColumnIndex, CellValues.Number, Data.ToString(CultureInfo.InvariantCulture));

        public bool SetCellValue(int RowIndex, int ColumnIndex, double Data) =>
            Set(RowIndex, ColumnIndex, CellValues.Number, Data.ToString("R", CultureInfo.InvariantCulture));

        public string GetCellValueAsString(int RowIndex, int ColumnIndex) =>
            current.Cells.TryGetValue((RowIndex, ColumnIndex), out var cell) ? cell.Value : "";

        public bool SetCellStyle(int RowIndex, int ColumnIndex, SLStyle Style)
        {
            if (!IsValid(RowIndex, ColumnIndex))
                return false;
            // Only the fill, the borders and wrap text reach the cell. SpreadsheetLight's
            // SetCellStyle also applies the style's font, number format and other alignment
            // settings, which this stub's SLStyle does not have.
            var format = new CellFormat
            {
                NumberFormatId = 0, FontId = 0, FormatId = 0,
                FillId = (uint)IndexOf(fills, Style.Fill.ToFill()),
                BorderId = (uint)IndexOf(borders, Style.Border.ToBorder()),
            };
            if (format.FillId.Value != 0) format.ApplyFill = true;
            if (format.BorderId.Value != 0) format.ApplyBorder = true;
            if (Style.Alignment.WrapText)
            {
                format.ApplyAlignment = true;
                format.Append(new Alignment { WrapText = true });
            }
            CellAt(RowIndex, ColumnIndex).Style = (uint)IndexOf(cellFormats, format);
            return true;
        }

        public SLWorksheetStatistics GetWorksheetStatistics()
        {
            var statistics = new SLWorksheetStatistics();
            if (current.Cells.Count > 0)
            {
                statistics.StartRowIndex = current.Cells.Keys.Min(k => k.Row);
                statistics.EndRowIndex = current.Cells.Keys.Max(k => k.Row);
                statistics.StartColumnIndex = current.Cells.Keys.Min(k => k.Column);
                statistics.EndColumnIndex = current.Cells.Keys.Max(k => k.Column);
            }
            return statistics;
        }

        // Widths follow the longest line of text in each column, in characters.
        public void AutoFitColumn(int StartColumnIndex, int EndColumnIndex)
        {
            for (int column = StartColumnIndex; column <= EndColumnIndex; column++)
            {
                var lengths = current.Cells.Where(c => c.Key.Column == column)
                    .SelectMany(c => c.Value.Value.Split('\n')).Select(line => line.TrimEnd('\r').Length).ToList();
                // Characters are counted instead of the text being measured in its font, as
                // SpreadsheetLight does. A 10-character line gives 10 × 1.1 + 2 = 13. Anything
                // under 8.43 is raised to 8.43, and 255 is the cap.
                if (lengths.Count > 0)
                    current.ColumnWidths[column] = Math.Round(Math.Min(255, Math.Max(lengths.Max() * 1.1 + 2, 8.43)), 2);
            }
        }

        // Heights follow the number of lines in the tallest cell of each row.
        public void AutoFitRow(int StartRowIndex, int EndRowIndex)
        {
            for (int row = StartRowIndex; row <= EndRowIndex; row++)
            {
                var lines = current.Cells.Where(c => c.Key.Row == row).Select(c => c.Value.Value.Split('\n').Length).DefaultIfEmpty(0).Max();
                // Each line counts as 15 points instead of a height measured from the font, so a
                // three-line cell gives 45. A row holding only single lines loses any height set
                // before.
                if (lines > 1)
                    current.RowHeights[row] = lines * 15;
                else
                    current.RowHeights.Remove(row);
            }
        }

        public void SaveAs(string FileName)
        {
            using (var document = SpreadsheetDocument.Create(FileName, SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                var sharedStrings = new List<string>();
                var sheetsElement = new Sheets();
                int selected = sheets.IndexOf(current);
                for (int i = 0; i < sheets.Count; i++)
                {
                    var worksheetPart = workbookPart.AddNewPart<WorksheetPart>("rId" + (i + 1));
                    worksheetPart.Worksheet = WorksheetOf(sheets[i], i == selected, sharedStrings);
                    sheetsElement.Append(new Sheet { Name = sheets[i].Name, SheetId = (uint)(i + 1), Id = "rId" + (i + 1) });
                }
                workbookPart.Workbook = new Workbook(
                    new BookViews(new WorkbookView { ActiveTab = (uint)selected }),
                    sheetsElement);

                var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>("rId" + (sheets.Count + 1));
                stylesPart.Stylesheet = new Stylesheet(
                    new Fonts(new Font(new FontSize { Val = 11 }, new FontName { Val = "Calibri" })),
                    new Fills(fills.Select(f => f.CloneNode(true))),
                    new Borders(borders.Select(b => b.CloneNode(true))),
                    new CellStyleFormats(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 }),
                    new CellFormats(cellFormats.Select(f => f.CloneNode(true))),
                    new CellStyles(new CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 }));

                var sharedPart = workbookPart.AddNewPart<SharedStringTablePart>("rId" + (sheets.Count + 2));
                sharedPart.SharedStringTable = new SharedStringTable(sharedStrings.Select(s => new SharedStringItem(TextElement(s))));
            }
        }

        /// <summary>
        /// Nothing is released, since the workbook lives only in the collections above;
        /// SpreadsheetLight's Dispose closes the streams it holds.
        /// </summary>
        public void Dispose()
        {
        }

        Worksheet WorksheetOf(SLSheet sheet, bool selected, List<string> sharedStrings)
        {
            var sheetData = new SheetData();
            Row row = null;
            foreach (var entry in sheet.Cells)
            {
                if (row == null || row.RowIndex.Value != (uint)entry.Key.Row)
                {
                    row = new Row { RowIndex = (uint)entry.Key.Row };
                    if (sheet.RowHeights.TryGetValue(entry.Key.Row, out var height))
                    {
                        row.Height = height;
                        row.CustomHeight = true;
                    }
                    sheetData.Append(row);
                }
                var cell = new Cell { CellReference = Reference(entry.Key.Row, entry.Key.Column) };
                if (entry.Value.Style != 0)
                    cell.StyleIndex = entry.Value.Style;
                if (entry.Value.Type == CellValues.SharedString)
                {
                    int index = sharedStrings.IndexOf(entry.Value.Value);
                    if (index < 0)
                    {
                        sharedStrings.Add(entry.Value.Value);
                        index = sharedStrings.Count - 1;
                    }
                    cell.DataType = CellValues.SharedString;
                    cell.CellValue = new CellValue(index.ToString(CultureInfo.InvariantCulture));
                }
                else if (entry.Value.Value != "")
                {
                    if (entry.Value.Type != CellValues.Number)
                        cell.DataType = entry.Value.Type;
                    cell.CellValue = new CellValue(entry.Value.Value);
                }
                row.Append(cell);
            }

            var worksheet = new Worksheet(new SheetViews(new SheetView { TabSelected = selected, WorkbookViewId = 0 }));
            if (sheet.ColumnWidths.Count > 0)
                worksheet.Append(new Columns(sheet.ColumnWidths.Select(w =>
                    new Column { Min = (uint)w.Key, Max = (uint)w.Key, Width = w.Value, CustomWidth = true })));
            worksheet.Append(sheetData);
            return worksheet;
        }

        bool Set(int row, int column, CellValues type, string value)
        {
            if (!IsValid(row, column))
                return false;
            var cell = CellAt(row, column);
            cell.Type = type;
            cell.Value = value;
            return true;
        }

        SLCell CellAt(int row, int column)
        {
            if (!current.Cells.TryGetValue((row, column), out var cell))
                current.Cells[(row, column)] = cell = new SLCell();
            return cell;
        }

        static bool IsValid(int row, int column) => row >= 1 && row <= 1048576 && column >= 1 && column <= 16384;

        static int IndexOf(List<OpenXmlElement> list, OpenXmlElement element)
        {
            int index = list.FindIndex(e => e.OuterXml == element.OuterXml);
            if (index < 0)
            {
                list.Add(element);
                index = list.Count - 1;
            }
            return index;
        }

        static Text TextElement(string s)
        {
            var text = new Text(s);
            if (s.Trim() != s)
                text.Space = SpaceProcessingModeValues.Preserve;
            return text;
        }

        static string TextOf(OpenXmlElement item)
        {
            var text = item.GetFirstChild<Text>();
            return text != null ? text.Text : string.Concat(item.Elements<Run>().Select(r => r.Text?.Text));
        }

        static string Reference(int row, int column)
        {
            string letters = "";
            for (; column > 0; column = (column - 1) / 26)
                letters = (char)('A' + (column - 1) % 26) + letters;
            return letters + row.ToString(CultureInfo.InvariantCulture);
        }

        static (int, int) ParseReference(string reference)
        {
            int column = 0, i = 0;
            for (; i < reference.Length && char.IsLetter(reference[i]); i++)
                column = column * 26 + (char.ToUpperInvariant(reference[i]) - 'A' + 1);
            return (int.Parse(reference.Substring(i), CultureInfo.InvariantCulture), column);
        }
    }
}
