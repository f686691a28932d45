/*
 * Dialog that either adds a new parameter name to the Parameters table or renames an existing one,
 * with the mode fixed by which constructor is used. The two-argument constructor sets create mode,
 * and the three-argument one remembers the old name and pre-fills the text box with it. On submit
 * the text is quoted with EscapeSql and sent as one statement, and then the window closes.
 */
using System;
using System.Windows;

namespace Scheme_Manager.Attributes.GUI
{
    /// <summary>
    /// Interaction logic for CreateEditParameter.xaml
    /// </summary>
    public partial class CreateEditParameter : Window
    {
        private string addressOfBases;
        private string baseName;
        private string oldName;
        private bool create = true;
        public CreateEditParameter(string addressOfBases, string baseName)
        {
            this.InitializeComponent();
            this.addressOfBases = addressOfBases;
            this.baseName = baseName;
            this.create = true;
        }

        public CreateEditParameter(string addressOfBases, string baseName, string oldName)
        {
            this.InitializeComponent();
            this.addressOfBases = addressOfBases;
            this.baseName = baseName;
            this.oldName = oldName;
            this.create = false;
            this.ParameterTitleTextBox.Text = oldName;
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            if (this.create)
            {
                // The NOT EXISTS guard makes adding a name that is already present a no-op, so no
                // second identical row is added.
                SoftDatabase.RunQuery("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", String.Format("INSERT INTO Parameters(parameter) SELECT '{0}' WHERE NOT EXISTS(SELECT 1 FROM Parameters WHERE parameter = '{0}');", EscapeSql(ParameterTitleTextBox.Text)));
            } else
            {
                // Renames every row whose name equals the old one.
                SoftDatabase.RunQuery("Data Source=" + this.addressOfBases + "\\GalririoParameters.sqlite3", String.Format("UPDATE Parameters SET parameter = '{0}' WHERE parameter = '{1}';", EscapeSql(ParameterTitleTextBox.Text), EscapeSql(oldName)));
            }
            this.Close();
        }

        private static string EscapeSql(string text)
        {
            // Doubles each single quote so the text fits inside a quoted SQL literal: it's becomes
            // it''s; null stays null.
            return text == null ? null : text.Replace("'", "''");
        }

    }
}
