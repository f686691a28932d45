/*
 * Dialog that collects a cable-number pattern (prefix, start number, suffix, quantity, step) and
 * can propose the next free number from the existing cable list. Submitting copies the five boxes
 * into static fields, sets DialogResult to true and closes the window, and the caller reads the
 * values back through the Return methods.
 */
namespace ZenraRia.GUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using Scheme_Manager.CableList;
    using System.Linq;


    /// <summary>
    /// Interaction logic for MarkCables.xaml
    /// </summary>
    public partial class MarkCables : Window
    {
        /// <summary>
        /// Static, so the values outlive the window and every instance shares them; they are empty
        /// strings until the first submit.
        /// </summary>
        private static string _prefix = "";
        private static string _startNumber = "";
        private static string _suffix = "";
        private static string _quantity = "";
        private static string _step = "";

        public MarkCables()
        {
            InitializeComponent();
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            _prefix = PrefixTextBox.Text;
            _startNumber = NumberTextBox.Text;
            _suffix = SuffixTextBox.Text;
            _quantity = QuantityTextBox.Text;
            _step = StepTextBox.Text;
            base.DialogResult = true;
            base.Close();
        }

        public string ReturnPrefix()
        {
            return _prefix;
        }

        public string ReturnStartNumber()
        {
            return _startNumber;
        }

        public string ReturnSuffix()
        {
            return _suffix;
        }

        public string ReturnQuantity()
        {
            return _quantity;
        }

        public string ReturnStep()
        {
            return _step;
        }

        private void QuantityTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true blocks the input, so typed text containing any non-digit
            // never reaches the box.
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
        }

        private void StepTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
        }

        private void NumberTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
        }

        private void GetFirstAvailbaleButton_Click(object sender, RoutedEventArgs e)
        {
            // Errors are shown in a message box and leave the number box unchanged, for example
            // when a name is too short to hold both prefix and suffix and Substring fails.
            try
            {
                string prefix = PrefixTextBox.Text;
                string StartNumber = NumberTextBox.Text;
                string suffix = SuffixTextBox.Text;

                CableListViewModel cableListViewModel = new CableListViewModel();

                var names = cableListViewModel.CableListsItems.Select(x => x.CableNumber);

                // With prefix W and suffix -A, the names W12-A, W7-A and WX-A give 12, 7 and
                // nothing, so the box becomes 13; when no name matches, 0 gives 1.
                int maxNumericValue = names
    .Where(s => s.StartsWith(prefix) && s.EndsWith(suffix))
    .Select(s => s.Substring(prefix.Length, s.Length - prefix.Length - suffix.Length)) // Extract middle part
    .Where(m => int.TryParse(m, out _)) // Pick only middle parts which can be parsed as int
    .Select(m => int.Parse(m)) // Parse middle parts to int
    .DefaultIfEmpty(0) // If there are no matching numbers, default to 0
    .Max(); // Find the maximum numeric value

                NumberTextBox.Text = (maxNumericValue + 1).ToString();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }



        }
    }
}
