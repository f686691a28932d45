/*
 * Runs a dialog that edits a text size and a width factor, prefilled from application settings and
 * saved back to them, and hands the parsed pair to its caller in a GalririoTextProperty. Keyboard
 * handlers limit typed input to digits and dots, and GetDouble then parses leniently.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace DrawRack
{
    public partial class TextPropertiesWPF : Window
    {
        private GalririoTextProperty _avtp = new GalririoTextProperty();
        
        public TextPropertiesWPF()
        {
            InitializeComponent();
            // ToString uses the current culture, so the box may show a comma as decimal separator,
            // which GetDouble accepts.
            TextSizeTextBox.Text = ixsato.Properties.Settings.Default.TextSize.ToString();
            WidthFactorTextBox.Text = ixsato.Properties.Settings.Default.WidthFactor.ToString();

        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            _avtp.TextSize = GetDouble(TextSizeTextBox.Text, 0);
            ixsato.Properties.Settings.Default.TextSize = GetDouble(TextSizeTextBox.Text, 0);

            _avtp.WidthFactor = GetDouble(WidthFactorTextBox.Text, 0);
            ixsato.Properties.Settings.Default.WidthFactor = GetDouble(WidthFactorTextBox.Text, 0);
            
            ixsato.Properties.Settings.Default.Save();
            Close();
        }

        public GalririoTextProperty GetTextProperties()
        {
            return _avtp;
        }

        /// <summary>
        /// Commas become dots before parsing with a dot separator and NumberStyles.Any, so "2,5"
        /// gives 2.5 and "1,000" gives 1; text that still fails, such as "1.2.3", yields
        /// defaultValue.
        /// </summary>
        public double GetDouble(string value, double defaultValue)
        {
            double result;
            value = value.Replace(",", ".");
            if (!double.TryParse(value, NumberStyles.Any, new NumberFormatInfo() {NumberDecimalSeparator = "."}, out result))
            result = defaultValue;
            return result;
        }

        /// <summary>
        /// Space is blocked here because the text-input filter does not receive it.
        /// </summary>
        private void TextSizeTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void TextSizeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsDigitsAndDotAllowed(e.Text);
        }
        static bool IsDigitsAndDotAllowed(string text)
        {
            // Rejects any typed chunk containing a character other than a digit or dot; several
            // dots are still allowed.
            Regex regex = new Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }

        private void WidthFactorTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsDigitsAndDotAllowed(e.Text);
        }

        private void WidthFactorTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }
    }

    public class GalririoTextProperty
    {
        public double TextSize { get; set; }

        public double WidthFactor { get; set; }

        
    }
}
