/*
 * Dialog for editing a drawing scale given as two numbers. The constructor fills both boxes,
 * typing is limited to digits and dots, and submit joins the boxes as "first:second". Cancel
 * closes without setting DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Text.RegularExpressions;

namespace raldadex.GUI
{
    public partial class ChangeScale : Window
    {
        private static readonly Regex _regex = new Regex("[^0-9.]+"); //regex that matches disallowed text
        private string _scale = "";
        
        public ChangeScale(string first, string second)
        {
            InitializeComponent();
            FirstScaleTextBox.Text = first;
            SecondScaleTextBox.Text = second;
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            // For example, 1 and 50 produce "1:50".
            _scale = $@"{FirstScaleTextBox.Text}:{SecondScaleTextBox.Text}";

            DialogResult = true;
            this.Close();
        }

        private void CancelBTN_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public string GetScale()
        {
            return _scale;
        }

        /// <summary>
        /// Text passes only if it has no character outside digits and the dot, so "1.5" passes and
        /// "1,5" or "-2" is rejected.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);  
        }

        private void FirstScaleTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true discards the typed text before it reaches the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void SecondScaleTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }
    }
}
