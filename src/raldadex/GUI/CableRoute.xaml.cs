/*
 * Dialog that asks for a cable route title, stores the text box contents on submit, and exposes
 * them through GetTitle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;


namespace raldadex.GUI
{
    public partial class CableRoute : Window
    {
        private string _title;

        public CableRoute()
        {
            InitializeComponent();
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // The title is stored only on submit; if the dialog is closed another way GetTitle
            // returns null.
            _title = TitleTextBox.Text;
            this.Close();
        }

        public string GetTitle()
        {
            return _title;
        }

        private void TitleTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"[^,]"); //regex that matches allowed text
            // A typed comma is the only single character this pattern fails to match, so commas
            // cannot be typed into the title.
            if (!regex.IsMatch(e.Text.ToString()))
            {
                e.Handled = true;
            }
        }
    }
}
