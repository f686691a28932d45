/*
 * Static helpers behind the project attributes editor. GetActiveFilePath gives a drawing's folder,
 * the kind of path the other methods append the database file name to.
 * CreateProjectAttributesDataBase creates the file, ChangeProjectAttributeSysname moves stored
 * values to a renamed device, DrawOnCanvas fills a Canvas with one Value row per parameter for the
 * device selected in a DataGrid, and SaveParameters writes those rows back. SaveParameters casts
 * every canvas child to Value, so the canvas must hold only rows like the ones DrawOnCanvas adds.
 */
using Scheme_Manager.Attributes.GUI;
using Scheme_Manager.Attributes.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Data.SQLite;

namespace Scheme_Manager.Attributes.Static
{
    /// <summary>
    /// Helpers for the per-drawing parameters database; every query targets
    /// GalririoParameters.sqlite3 in the folder of the active drawing.
    /// </summary>
    public static class ProjectAttributesMethods
    {
        public static string GetActiveFilePath(Database db)
        {
            // Path.GetDirectoryName strips the file name: a\b\plan.dwg gives a\b.
            return Path.GetDirectoryName(db.Filename);
        }

        public static void CreateProjectAttributesDataBase(string drawingFilepath)
        {
            string fileName = drawingFilepath + "\\GalririoParameters.sqlite3";
            // The file is created only when absent, so an existing database and its data are not
            // overwritten; a newly created file holds no tables.
            if (!File.Exists(fileName))
            {
                try
                {
                    // Only an access failure is reported to the user; other exceptions reach the
                    // caller.
                    SQLiteConnection.CreateFile(fileName);
                }
                catch (UnauthorizedAccessException e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        public static void ChangeProjectAttributeSysname(string oldSysname, string newSysname, string drawingFilepath)
        {
            // Renames the device in every Devices row, so its stored values follow it to the new
            // sysname.
            SoftDatabase.RunQuery("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", String.Format("UPDATE Devices SET sysname ='{0}' WHERE sysname = '{1}'", EscapeSql(newSysname), EscapeSql(oldSysname)));
        }

        public static void SaveParameters(Canvas MainCanvas, string drawingFilepath, ProjectAttributeItem selItem)
        {
            // Each Value row finds its parameter id and any existing device row, then inserts or
            // overwrites that row, taking the device identity from selItem.
            for (var i = 0; i < MainCanvas.Children.Count; i++)
            {
                Value parameterWithValue = (Value)MainCanvas.Children[i];

                string parameter = parameterWithValue.ParameterTextBlock.Text;
                string value = parameterWithValue.ValueTextBox.Text;

                // This is checked for each row; a missing file stops the loop after earlier rows
                // have already been written.
                if (!File.Exists(drawingFilepath + "\\GalririoParameters.sqlite3"))
                {
                    System.Windows.MessageBox.Show("There is no parameters database");
                    return;
                }

                string parameterId = SoftDatabase.ReturnValue("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", String.Format("SELECT ID FROM Parameters WHERE parameter='{0}'", EscapeSql(parameter)));
                string devicesId = SoftDatabase.ReturnValue("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", String.Format("SELECT ID FROM Devices WHERE sysname='{0}' and parameter={1}", EscapeSql(selItem.Sysname), parameterId));

                // With no existing row, AUTOINCREMENT assigns the id; otherwise REPLACE with the
                // old id overwrites that row, keeping one row per sysname and parameter.
                if (devicesId == "")
                {
                    SoftDatabase.RunQuery("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", String.Format("REPLACE INTO Devices(sysname, manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}','{4}')", EscapeSql(selItem.Sysname), EscapeSql(selItem.Manufacturer), EscapeSql(selItem.Model), EscapeSql(value), parameterId));
                }
                else
                {
                    SoftDatabase.RunQuery("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", String.Format("REPLACE INTO Devices(id, sysname, manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}', '{4}', '{5}')", devicesId, EscapeSql(selItem.Sysname), EscapeSql(selItem.Manufacturer), EscapeSql(selItem.Model), EscapeSql(value), parameterId));
                }

            }
        }

        public static void DrawOnCanvas(Canvas MainCanvas, Label ManufacturerLabel, string drawingFilepath, System.Windows.Controls.DataGrid ProjectAttributesDataGrid)
        {
            try
            {
                // Height restarts at 0 and ends at 30 per parameter plus 30 more, with a minimum
                // of 450: 5 parameters give 180, which is raised to 450, and 20 give 630.
                MainCanvas.Height = 0;
                // With no selection the cast yields null and item.Sysname throws; the catch below
                // swallows it and leaves the canvas at height 0.
                ProjectAttributeItem item = (ProjectAttributeItem)ProjectAttributesDataGrid.SelectedItem;
                ManufacturerLabel.Content = item.Sysname;

                // Makes sure Devices exists before it is queried; existing rows are kept.
                SoftDatabase.RunQuery("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", "CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, sysname STRING, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");
                List<ProjectAttribute> parametersWithValues = SoftDatabase.ReturnProjectAttributes("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", String.Format("SELECT * FROM Devices WHERE sysname='{0}'", EscapeSql(item.Sysname)));
                List<string> parameters = SoftDatabase.ReturnList("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", "SELECT * FROM Parameters", "parameter");
                int j = 0;

                foreach (var parameter in parameters)
                {
                    MainCanvas.Height = MainCanvas.Height + 30;

                    Value a = new Value(parameter, FindValue(parameter, parametersWithValues));
                    MainCanvas.Children.Add(a);
                    Canvas.SetLeft(a, 20);
                    Canvas.SetTop(a, j * 30);
                    j++;
                }

                MainCanvas.Height = MainCanvas.Height + 30;
                if (MainCanvas.Height < 450)
                {
                    MainCanvas.Height = 450;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Picks the stored value for a parameter, or "0" when none is stored.
        /// </summary>
        private static string FindValue(string parameter, List<ProjectAttribute> parameters)
        {
            string value = "0";

            ProjectAttribute textualParam = null;
            if (parameters.Count > 0)
            {
                // If several rows match the name, the first in query order wins.
                List<ProjectAttribute> resultList = parameters.Where(x => x.ParameterForeign == parameter).ToList();

                if (resultList.Count > 0)
                {
                    textualParam = resultList.First();
                }
            }

            //if null - return 0
            if (textualParam != null)
            {
                //if not empty, the value
                value = textualParam.Value;
            }
            return value;
        }

        private static string EscapeSql(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }
    }
}
