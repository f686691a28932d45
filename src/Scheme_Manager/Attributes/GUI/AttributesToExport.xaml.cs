/*
 * Shows every parameter name from the parameters database as a ticked checkbox and, on submit,
 * records the names still ticked so a caller can read them through GetSelectedParameters after the
 * dialog returns. Names come from getParameters, which yields an empty list when the database file
 * is absent or reading fails, so the dialog then opens with no checkboxes. The constructor binds
 * the checkbox list as the list box's items, which is why the submit handler can cast each item
 * straight back to CheckBox.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data.SQLite;

namespace Scheme_Manager.Attributes.GUI
{
    /// <summary>
    /// Interaction logic for AttributesToExport.xaml
    /// </summary>
    public partial class AttributesToExport : Window
    {
        string addressOfBases;
        /// <summary>
        /// Filled only by SubmitBTN_Click; if the window is closed any other way it stays empty, so
        /// GetSelectedParameters returns an empty list.
        /// </summary>
        List<string> _selectedProjectAttributes = new List<string>();

        public AttributesToExport(string addressOfBases)
        {
            this.InitializeComponent();
            this.addressOfBases = addressOfBases;

            List<string> parameters = this.getParameters();

            List<ProjectAttribute> projecParamters = new List<ProjectAttribute>();
            List<System.Windows.Controls.ListBoxItem> ListBoxItemParams = new List<System.Windows.Controls.ListBoxItem>();
            List<System.Windows.Controls.CheckBox> CheckboxParams = new List<System.Windows.Controls.CheckBox>();

            foreach (string param in parameters)
            {
                ProjectAttribute proj = new ProjectAttribute();
                proj.IsChecked = false;
                proj.Name = param;
                projecParamters.Add(proj);

                System.Windows.Controls.ListBoxItem ListBoxItemParam = new System.Windows.Controls.ListBoxItem();
                ListBoxItemParam.Content = param;
                ListBoxItemParams.Add(ListBoxItemParam);
                
                //create checkboxes
                System.Windows.Controls.CheckBox CheckboxParam = new System.Windows.Controls.CheckBox();
                CheckboxParam.Content = param;
                // Every parameter starts ticked, so submitting without changes selects all of
                // them.
                CheckboxParam.IsChecked = true;
                CheckboxParams.Add(CheckboxParam);
            }

            ProjectAttributesListBox.ItemsSource = CheckboxParams;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private List<string> getParameters()
        {
            List<string> listOfElements = new List<string>();

            // When the file is missing no query runs and the empty list is returned.
            if (System.IO.File.Exists(this.addressOfBases + "\\GalririoParameters.sqlite3"))
            {
                try
                {
                    // Any exception while reading is swallowed, leaving the empty list in place.
                    listOfElements = SoftDatabase.ReturnList("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", "SELECT * FROM Parameters", "parameter");
                }
                catch (Exception)
                {
                }

            }

            return listOfElements;
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            foreach (System.Windows.Controls.CheckBox item in ProjectAttributesListBox.Items)
            {
                // IsChecked is a nullable bool, so comparing with true also skips the
                // indeterminate (null) state.
                if (item.IsChecked == true)
                {
                    _selectedProjectAttributes.Add(item.Content.ToString());
                }
            }

            // Setting DialogResult tells a ShowDialog caller that the selection was confirmed.
            DialogResult = true;
            this.Close();
        }

        private class ProjectAttribute
        {
            public bool IsChecked { get; set; }
            public string Name { get; set; }
        }

        public List<string> GetSelectedParameters()
        {
            return _selectedProjectAttributes;
        }
    }
}
