/*
 * Window listing every parameter name from the parameters database, with buttons to add, rename
 * and delete. Add and rename open CreateEditParameter modally, and that dialog writes to the
 * database itself, so each handler reloads the list from disk after the dialog returns. Every
 * handler swallows exceptions, so with nothing selected the Edit and Delete buttons do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Scheme_Manager.Attributes.GUI
{
    /// <summary>
    /// Interaction logic for ParametersList.xaml
    /// </summary>
    public partial class ParametersList : Window
    {
        private string addressOfBases;
        private string baseName;
        public ParametersList(string addressOfBases, string baseName)
        {
            this.InitializeComponent();
            this.addressOfBases = addressOfBases;
            this.baseName = baseName;

            this.ParametersListBox.ItemsSource = getParameters();
        }

        private void AddParameterBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateEditParameter createEditParameter = new CreateEditParameter(this.addressOfBases, this.baseName);
                createEditParameter.ShowDialog();

                this.ParametersListBox.ItemsSource = getParameters();
            }
            catch
            {}
        }

        private void EditParameterBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedItem is null when no row is selected; the resulting
                // NullReferenceException is caught below and the click is ignored.
                var parameterName = this.ParametersListBox.SelectedItem.ToString();

                CreateEditParameter createEditParameter = new CreateEditParameter(this.addressOfBases, this.baseName, parameterName);
                createEditParameter.ShowDialog();

                this.ParametersListBox.ItemsSource = getParameters();
            }
            catch
            {
            }
        }

        private void DeleteParameterBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var parameterName = this.ParametersListBox.SelectedItem.ToString();

                var result = MessageBox.Show("Do you really want to delete this Parameter?", "Warning", MessageBoxButton.YesNo);

                if (result == MessageBoxResult.Yes)
                {
                    // The id is read before anything is deleted, because Devices rows refer to the
                    // parameter by id, not by name.
                    string id = SoftDatabase.ReturnValue("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", String.Format("SELECT id FROM Parameters WHERE parameter = '{0}';", EscapeSql(parameterName)));

                    // Removing the device values first means no Devices row points at the id once
                    // the Parameters row is gone.
                    SoftDatabase.RunQuery("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", String.Format("DELETE FROM Devices WHERE parameter = '{0}';", id));

                    SoftDatabase.RunQuery("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", String.Format("DELETE FROM Parameters WHERE parameter = '{0}';", EscapeSql(parameterName)));
                }

                // Runs for both answers; after No the list simply reloads unchanged.
                this.ParametersListBox.ItemsSource = getParameters();
            }
            catch
            {
            }
        }

        private List<string> getParameters()
        {
            List<string> listOfElements = new List<string>();

            // With no file no query runs and an empty list is shown; a failed read also yields the
            // empty list.
            if (File.Exists(this.addressOfBases + "\\GalririoParameters.sqlite3"))
            {
                try
                {
                    listOfElements = SoftDatabase.ReturnList("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", "SELECT * FROM Parameters", "parameter");
                }
                catch (Exception)
                {
                }
            }

            return listOfElements;
        }

        private static string EscapeSql(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }
    }
}
