/*
 * Moves project attribute values between the drawing folder's SQLite parameters file and an Excel
 * workbook. The file holds a Parameters table of names and a Devices table of values keyed by
 * sysname and parameter id; both methods create the tables when they are missing. The export
 * writes Sysname, Manufacturer and Model columns, then one column per stored parameter, and fills
 * one row per given device before saving where the user picks. The import reads that layout back
 * through parameterized commands sent by Run.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Scheme_Manager.Attributes.Classes;
using SpreadsheetLight;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Windows;

namespace Scheme_Manager.Attributes.Excel
{
    public static class ProjectAttributesExcel
    {
        /// <summary>
        /// Nothing is written unless the save dialog is confirmed; pal supplies the rows, and the
        /// parameters file supplies the extra columns and their values.
        /// </summary>
        public static void ExportToExcelProjectAttributes(List<ProjectAttributeItem> pal, string drawingFilepath)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Excel file (*.xlsx)|*.xlsx";
            dlg.InitialDirectory = "C:\\";
            List<string> headers = new List<string>();
            headers.Add("Sysname");
            headers.Add("Manufacturer");
            headers.Add("Model");
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                using (SLDocument sl = new SLDocument())
                {
                    sl.AddWorksheet("Project Attributes");
                    // ind is the next free column; after the three fixed headers it is 4.
                    int ind = 1;
                    SLStyle style = sl.CreateStyle();
                    style.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.SkyBlue, System.Drawing.Color.DarkSalmon);
                    style.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                    style.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    style.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                    style.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;
                    foreach (string header in headers)
                    {
                        sl.SetCellValue(1, ind, header);
                        sl.SetCellStyle(1, ind, style);
                        ind++;
                    }
                    // The file and tables are created here, so the queries below also work for a
                    // drawing that has no stored parameters yet.
                    if (!File.Exists(drawingFilepath + "\\GalririoParameters.sqlite3"))
                    {
                        SQLiteConnection.CreateFile(drawingFilepath + "\\GalririoParameters.sqlite3");
                    }
                    SoftDatabase.RunQuery("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", "CREATE TABLE IF NOT EXISTS Parameters ( id INTEGER PRIMARY KEY AUTOINCREMENT, parameter VARCHAR(200))");
                    SoftDatabase.RunQuery("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", "CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, sysname STRING, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");


                    List<string> selectedParameters = SoftDatabase.ReturnList("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", "SELECT * FROM Parameters", "parameter");
                    Dictionary<string, int> make_enumerate = new Dictionary<string, int>();
                    foreach (string item in selectedParameters)
                    {
                        sl.SetCellValue(1, ind, item);
                        sl.SetCellStyle(1, ind, style);
                        // make_enumerate maps each parameter name to its column, and a name listed
                        // twice in Parameters makes Add throw. With two parameters they land in
                        // columns 4 and 5, and ind ends at 6.
                        make_enumerate.Add(item, ind);
                        ind++;
                    }
                    int lastItemIndex = 2;
                    var style1 = sl.CreateStyle();
                    style1.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                    style1.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    style1.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                    style1.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;
                    List<ProjectAttribute> selectedAtrs = new List<ProjectAttribute>();
                    if (File.Exists(drawingFilepath + "\\GalririoParameters.sqlite3"))
                    {
                        try
                        {
                            // Any error while reading Devices is swallowed, and the sheet is then
                            // written without values.
                            selectedAtrs = SoftDatabase.ReturnProjectAttributes("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", "SELECT * FROM Devices");
                        }
                        catch (Exception) { }
                    }
                    foreach (ProjectAttributeItem item in pal)
                    {
                        sl.SetCellValue(lastItemIndex, 1, item.Sysname);
                        sl.SetCellValue(lastItemIndex, 2, item.Manufacturer);
                        sl.SetCellValue(lastItemIndex, 3, item.Model);
                        foreach (ProjectAttribute x in selectedAtrs)
                        {
                            if (x.Sysname == item.Sysname)
                            {
                                // Every stored value for the row's sysname goes into its
                                // parameter's column; ParameterForeign must be one of the listed
                                // names, or the dictionary lookup throws.
                                sl.SetCellValue(lastItemIndex, make_enumerate[x.ParameterForeign], x.Value);
                            }
                        }
                        // ind is one past the last filled column, so the borders reach the last
                        // parameter column.
                        for (int i = 0; i < ind; i++)
                        {
                            sl.SetCellStyle(lastItemIndex, i, style1);
                        }
                        lastItemIndex++;
                    }
                    // Fits the widths of columns 1 through ind.
                    sl.AutoFitColumn(1, ind);
                    try
                    {
                        // Save errors, such as a file already open elsewhere, are shown in a
                        // message box instead of being thrown.
                        sl.SaveAs(dlg.FileName);
                        MessageBox.Show("File successfully saved!");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a sheet laid out as the export writes it (Sysname, Manufacturer, Model, then one
        /// column per parameter) into the parameters database: new parameter names are added,
        /// and each non-empty value replaces the device's stored value.
        /// </summary>
        public static void ImportFromExcelProjectAttributes(string xlsxPath, string drawingFilepath)
        {
            string connection = "Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3";
            SoftDatabase.RunQuery(connection, "CREATE TABLE IF NOT EXISTS Parameters ( id INTEGER PRIMARY KEY AUTOINCREMENT, parameter VARCHAR(200))");
            SoftDatabase.RunQuery(connection, "CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, sysname STRING, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");
            using (SLDocument sl = new SLDocument(xlsxPath))
            using (SQLiteConnection conn = new SQLiteConnection(connection))
            {
                // The sheet must carry the name the export gives it.
                sl.SelectWorksheet("Project Attributes");
                conn.Open();
                var stats = sl.GetWorksheetStatistics();
                // Columns 1 to 3 identify the device, so parameter columns run from 4 to the last
                // used column; a blank header skips the whole column.
                for (int col = 4; col <= stats.EndColumnIndex; col++)
                {
                    string parameter = sl.GetCellValueAsString(1, col);
                    if (parameter == "") continue;
                    // The row is inserted only when no parameter has that name, so importing the
                    // same sheet twice adds no duplicate parameters.
                    Run(conn, "INSERT INTO Parameters(parameter) SELECT @p WHERE NOT EXISTS (SELECT 1 FROM Parameters WHERE parameter=@p)", "", "", "", "", parameter);
                    for (int row = 2; row <= stats.EndRowIndex; row++)
                    {
                        string sysname = sl.GetCellValueAsString(row, 1), value = sl.GetCellValueAsString(row, col);
                        // Rows without a sysname, or with an empty cell, keep whatever value is
                        // already stored; a blank cell never clears one.
                        if (sysname == "" || value == "") continue;
                        // Deleting before inserting replaces the stored value instead of adding a
                        // second row for the same sysname and parameter; the parameter id is found
                        // by name through a subquery.
                        Run(conn, "DELETE FROM Devices WHERE sysname=@s AND parameter=(SELECT id FROM Parameters WHERE parameter=@p)", sysname, "", "", "", parameter);
                        // Manufacturer and model come from columns 2 and 3 of the same row.
                        Run(conn, "INSERT INTO Devices(sysname, manufacturer, model, value, parameter) VALUES (@s, @m, @mo, @v, (SELECT id FROM Parameters WHERE parameter=@p))",
                            sysname, sl.GetCellValueAsString(row, 2), sl.GetCellValueAsString(row, 3), value, parameter);
                    }
                }
            }
        }

        /// <summary>
        /// Binds all five names on every call, and callers pass empty strings for the ones a
        /// statement does not use; each command runs on the caller's already open connection.
        /// </summary>
        private static void Run(SQLiteConnection conn, string sql, string sysname, string manufacturer, string model, string value, string parameter)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@s", sysname);
                cmd.Parameters.AddWithValue("@m", manufacturer);
                cmd.Parameters.AddWithValue("@mo", model);
                cmd.Parameters.AddWithValue("@v", value);
                cmd.Parameters.AddWithValue("@p", parameter);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
