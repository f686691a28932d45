/*
 * Dialog for picking a manufacturer and a model and returning them as one string. Manufacturers
 * come from .xml files in a shared folder. Each file is opened as a SQLite database, and its
 * Full_Table rows supply the model list. Picking a manufacturer reloads the models. Submit joins
 * both names with a space, sets DialogResult true and closes; Cancel closes without setting it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace raldadex.GUI
{
    public partial class ChangeModel : Window
    {
        private List<string> _models = new List<string>();
        private List<string> _manufacturers = new List<string>();
        /// <summary>
        /// Set only by a successful submit; stays empty if the dialog is cancelled.
        /// </summary>
        private string _fullModel = "";

        public ChangeModel()
        {
            InitializeComponent();

            // Manufacturers are the .xml file names in the shared folder, with dot-prefixed files
            // skipped. The combo box shows them without extension, and that name rebuilds the file
            // path below.
            _manufacturers = GetFilesFromFolder(@"C:\Users\Public\SharedLibrary").Where(x => x.EndsWith(".xml")).ToList();
            ManufacturerCombobox.ItemsSource = _manufacturers.Select(x => System.IO.Path.GetFileNameWithoutExtension(x)).ToList();
        }

        private void ManufacturerCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the typed model so a model from the previous manufacturer is not left
            // showing.
            ModelCombobox.Text = "";
			GetModelsFromDatabase();
            ModelCombobox.ItemsSource = _models;
        }

        /// <summary>
        /// Reloads _models for the selected manufacturer by reading the Model column of every row
        /// in Full_Table.
        /// </summary>
        private void GetModelsFromDatabase()
        {

            try
            {
                string command = "SELECT Model from Full_Table";
                // The .xml file is opened as a SQLite version 3 database; the path is rebuilt from
                // the extension-less name shown in the combo box.
                string connection = $@"Data Source = C:\Users\Public\SharedLibrary\{ManufacturerCombobox.SelectedItem.ToString()}.xml;Version=3";
                string whatToParse = "Model";

                _models = raldadex.SQLite.SQLiteMethods.ReturnList(connection, command, whatToParse);
            }
            catch (Exception)
            {
                // If the file cannot be opened or queried, the model list is emptied so the combo
                // box shows no models.
                _models.Clear();
                ModelCombobox.ItemsSource = _models;
            }
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            if (ManufacturerCombobox.SelectedItem == null || ModelCombobox.SelectedItem == null)
                return;
            // For example, manufacturer "A" and model "B1" give "A B1".
            _fullModel = $"{ManufacturerCombobox.SelectedItem.ToString()} {ModelCombobox.SelectedItem.ToString()}";
           
            DialogResult = true;
            this.Close();
        }

        private void CancelBTN_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public string GetFullModel()
        {
            return _fullModel;
        }

        private List<string> GetFilesFromFolder(string folder)
        {
            List<string> allFiles = new List<string>();
            // Only file names are kept, not full paths, and they are sorted before being returned.
            string[] fileEntries = Directory.GetFiles(folder);
            foreach (string dir in fileEntries)
            {
                if (Path.GetFileName(dir).StartsWith("."))
                {
                    continue;
                }
                allFiles.Add(Path.GetFileName(dir));
            }

            allFiles = allFiles.OrderBy(x => x).ToList();
            return allFiles;
        }
    }
}
