/*
 * Editing window for the stored values of one device, keyed by its sysname. The constructor makes
 * sure the Devices table exists, loads that device's stored rows, and adds one Value row to the
 * canvas for every name in the Parameters table, showing the stored value or "0". On submit each
 * Value row is read back and written to Devices as one row per device and parameter, inserting or
 * overwriting as needed, and then the window closes.
 */
using Scheme_Manager.Attributes.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Scheme_Manager.Attributes.GUI
{
    /// <summary>
    /// Interaction logic for ParameterValues.xaml
    /// </summary>
    public partial class ParameterValues : Window
    {
        private string addressOfBases;
        private string manufacturer;
        private string model;
        private string sysname;
        public ParameterValues(string addressOfBases, string Sysname, string Manufacturer, string Model)
        {
            InitializeComponent();
            this.addressOfBases = addressOfBases;
            manufacturer = Manufacturer;
            model = Model;
            sysname = Sysname;

            ManufacturerLabel.Content = Manufacturer + " " + Model;

            // IF NOT EXISTS leaves an existing Devices table and its rows untouched; it runs first
            // so the SELECT on Devices below has a table to read.
            SoftDatabase.RunQuery("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", "CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, sysname STRING, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");
            List<ProjectAttribute> parametersWithValues = SoftDatabase.ReturnProjectAttributes("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", String.Format("SELECT * FROM Devices WHERE sysname='{0}'", EscapeSql(Sysname)));
            List<string> parameters = SoftDatabase.ReturnList("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", "SELECT * FROM Parameters", "parameter");
            int j = 0;
            foreach (var parameter in parameters)
            {
                // Height grows by 30 per row on top of the canvas's starting height, matching the
                // 30-pixel spacing from SetTop: three parameters sit at 0, 30 and 60, and the
                // canvas gains 90.
                MainCanvas.Height = MainCanvas.Height + 30;

                Value a = new Value(parameter, FindValue(parameter, parametersWithValues));
                MainCanvas.Children.Add(a);
                Canvas.SetLeft(a, 20);
                Canvas.SetTop(a, j * 30);
                j++;
            }

        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            // Every canvas child is a Value added by the constructor, so the cast holds for each
            // index.
            for (var i = 0; i < this.MainCanvas.Children.Count; i++)
            {
                Value parameterWithValue = (Value)this.MainCanvas.Children[i];

                string parameter = parameterWithValue.ParameterTextBlock.Text;
                string value = parameterWithValue.ValueTextBox.Text;

                // The file is checked inside the loop; if it is missing, rows written by earlier
                // iterations stay written and the window stays open.
                if (!System.IO.File.Exists(this.addressOfBases + "\\GalririoParameters.sqlite3"))
                {
                    MessageBox.Show("There is no parameters database");
                    return;
                }

                string parameterId = SoftDatabase.ReturnValue("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", String.Format("SELECT ID FROM Parameters WHERE parameter='{0}'", EscapeSql(parameter)));
                // Looks up any existing row for this device and parameter; its id decides whether
                // to insert or overwrite.
                string devicesId = SoftDatabase.ReturnValue("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", String.Format("SELECT ID FROM Devices WHERE sysname='{0}' and parameter={1}", EscapeSql(sysname), parameterId));

                // An empty result means there is no row yet, so the insert omits id and
                // AUTOINCREMENT assigns one.
                if (devicesId == "")
                {
                    SoftDatabase.RunQuery("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", String.Format("REPLACE INTO Devices(sysname, manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}','{4}')", EscapeSql(sysname), EscapeSql(manufacturer), EscapeSql(model), EscapeSql(value), parameterId));
                }
                else
                {
                    // Passing the existing id makes REPLACE overwrite that row instead of adding
                    // another, which keeps one row per device and parameter.
                    SoftDatabase.RunQuery("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", String.Format("REPLACE INTO Devices(id, sysname, manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}', '{4}', '{5}')", devicesId, EscapeSql(sysname), EscapeSql(manufacturer), EscapeSql(model), EscapeSql(value), parameterId));
                }

            }

            this.Close();
        }

        /// <summary>
        /// Stored value for the parameter, or "0" when none is stored.
        /// </summary>
        private string FindValue (string parameter, List<ProjectAttribute> parameters)
        {
            string value = "0";

            ProjectAttribute textualParam = null;
            if (parameters.Count > 0)
            {
                // Matches ParameterForeign against the displayed name; when several rows match,
                // the first in query order wins.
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
