/*
 * Builds .xlsx reports with SpreadsheetLight after the user picks a path in a save dialog. One
 * overload writes cable routes. Each route row is followed by the periodic components found for it
 * in every XML source, and totals of the additional items come after all routes. The other
 * overload writes one row per symbol. Both overloads create a filled, bordered header style and a
 * border-only body style. They write headers in row 1 and data from row 2, auto-fit the columns,
 * then save and report the outcome in a message box.
 */
using raldadex.Classes;
using raldadex.XML;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace raldadex.Excel
{
    public static class Excel
    {
        /// <summary>
        /// A single row counter runs through the routes, their component rows and the final totals,
        /// so all three kinds of line stack under one header without gaps.
        /// </summary>
        public static void SaveExcel(List<CableRoute> crs, List<string> xmls, List<AdditionalItem> components)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
            saveFileDialog.InitialDirectory = @"C:\";

            // ShowDialog returns a nullable bool, and only true continues. Cancelling or closing
            // the dialog returns without creating or writing anything.
            if (saveFileDialog.ShowDialog() == true)
            {
                var path = saveFileDialog.FileName;
                var report = new SpreadsheetLight.SLDocument();

                report.AddWorksheet("CableRoutes");

                // The solid fill shows SkyBlue behind the header cells, and thin borders on all
                // four sides match the body style below.
                var headerstyle = report.CreateStyle();
                headerstyle.Fill.SetPattern(DocumentFormat.OpenXml.Spreadsheet.PatternValues.Solid,
                    System.Drawing.Color.SkyBlue, System.Drawing.Color.DarkSalmon);
                headerstyle.Border.LeftBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                headerstyle.Border.RightBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                headerstyle.Border.TopBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                headerstyle.Border.BottomBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;

                report.SetCellValue(1, 1, "UniqueId");
                report.SetCellStyle(1, 1, headerstyle);
                report.SetCellValue(1, 2, "Model");
                report.SetCellStyle(1, 2, headerstyle);
                report.SetCellValue(1, 3, "Quantity");
                report.SetCellStyle(1, 3, headerstyle);

                // Body cells get the same thin borders as the headers but no fill, which keeps
                // data rows plain.
                var style = report.CreateStyle();
                style.Border.LeftBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                style.Border.RightBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                style.Border.TopBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                style.Border.BottomBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;

                int row = 2;
                foreach (var cr in crs)
                {
                    report.SetCellValue(row, 1, cr.UniqueId);
                    report.SetCellStyle(row, 1, style);
                    report.SetCellValue(row, 2, cr.Model);
                    report.SetCellStyle(row, 2, style);
                    // If Length is a fractional number, Convert.ToInt64 rounds it to the nearest
                    // whole number with halves going to even, so 12.5 becomes 12 and 13.5 becomes
                    // 14.
                    report.SetCellValue(row, 3, Convert.ToInt64(cr.Length));
                    report.SetCellStyle(row, 3, style);

                    row++;

                    // Every XML source is queried for every route, so components from several
                    // sources are all listed. A route with no matches gets no extra rows.
                    foreach (var xml in xmls)
                    {
                        var comps = CableRoutesMethods.GetPeriodicComponents(xml, cr);

                        if (comps.Count > 0)
                        {
                            foreach (var c in comps)
                            {
                                // Gives the number of units needed along the route, rounded up:
                                // length 25, period 10 and quantity 2 gives 25/10*2 = 5, while
                                // quantity 1 gives 2.5, which becomes 3.
                                var q = Math.Ceiling(Convert.ToDouble(cr.Length) / Convert.ToDouble(c.Period) * Convert.ToDouble(c.Quantity));

                                // Column 1 stays empty on component rows, so each one reads as
                                // belonging to the route row above it.
                                report.SetCellValue(row, 2, c.Model);
                                report.SetCellStyle(row, 2, style);
                                report.SetCellValue(row, 3, q);
                                report.SetCellStyle(row, 3, style);

                                row++;
                            }
                        }
                    }
                }

                // Additional items are merged by Model and their quantities summed: two items of
                // the same model with quantities 3 and 4 give a single row with total 7.
                var qs = components.GroupBy(
                    t => t.Model, (key, t) => new { Model = key, Total = t.Sum(item => item.Quantity) });

                foreach (var q in qs)
                {
                    // Models whose summed quantity is zero, for example a lone item with Quantity
                    // 0, produce no row.
                    if (q.Total != 0)
                    {
                        report.SetCellValue(row, 2, q.Model);
                        report.SetCellStyle(row, 2, style);
                        report.SetCellValue(row, 3, q.Total);
                        report.SetCellStyle(row, 3, style);

                        row++;
                    }
                }

                // Runs after every value is written so the widths take all rows into account.
                report.AutoFitColumn(1, 3);

                // Save errors are caught and shown as the exception message rather than thrown, so
                // the caller cannot tell whether the file was written.
                try
                {
                    report.SaveAs(path);

                    MessageBox.Show("File has been saved");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes a flat symbol list with six columns per symbol and no grouping or derived values.
        /// </summary>
        public static void SaveExcel(List<Symbol> crs)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
            saveFileDialog.InitialDirectory = @"C:\";

            if (saveFileDialog.ShowDialog() == true)
            {
                var path = saveFileDialog.FileName;
                var report = new SpreadsheetLight.SLDocument();

                report.AddWorksheet("Symbols");

                var headerstyle = report.CreateStyle();
                headerstyle.Fill.SetPattern(DocumentFormat.OpenXml.Spreadsheet.PatternValues.Solid,
                    System.Drawing.Color.SkyBlue, System.Drawing.Color.DarkSalmon);
                headerstyle.Border.LeftBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                headerstyle.Border.RightBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                headerstyle.Border.TopBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                headerstyle.Border.BottomBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;

                report.SetCellValue(1, 1, "Block Name");
                report.SetCellStyle(1, 1, headerstyle);
                report.SetCellValue(1, 2, "Sysname");
                report.SetCellStyle(1, 2, headerstyle);
                report.SetCellValue(1, 3, "Model");
                report.SetCellStyle(1, 3, headerstyle);
                report.SetCellValue(1, 4, "Note");
                report.SetCellStyle(1, 4, headerstyle);
                report.SetCellValue(1, 5, "Location");
                report.SetCellStyle(1, 5, headerstyle);
                report.SetCellValue(1, 6, "Scale");
                report.SetCellStyle(1, 6, headerstyle);

                var style = report.CreateStyle();
                style.Border.LeftBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                style.Border.RightBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                style.Border.TopBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;
                style.Border.BottomBorder.BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin;

                // Row 1 holds the headers, and each symbol takes the next row.
                int row = 2;
                foreach (var cr in crs)
                {
                    report.SetCellValue(row, 1, cr.DWGName);
                    report.SetCellStyle(row, 1, style);
                    report.SetCellValue(row, 2, cr.Sysname);
                    report.SetCellStyle(row, 2, style);
                    report.SetCellValue(row, 3, cr.Model);
                    report.SetCellStyle(row, 3, style);
                    report.SetCellValue(row, 4, cr.Note);
                    report.SetCellStyle(row, 4, style);
                    report.SetCellValue(row, 5, cr.Location);
                    report.SetCellStyle(row, 5, style);
                    report.SetCellValue(row, 6, cr.Scale);
                    report.SetCellStyle(row, 6, style);

                    row++;
                }

                // Fitting runs after all rows are written so the widths account for the longest
                // values.
                report.AutoFitColumn(1, 4);

                // As in the cable route report, a failed save shows the exception text and returns
                // normally.
                try
                {
                    report.SaveAs(path);

                    MessageBox.Show("File has been saved");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
