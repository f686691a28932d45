/*
 * Dialog that collects a prefix, a start number and a suffix for renaming cables. Submitting
 * stores the three text values, which the Return methods then expose; they stay null if the dialog
 * is closed another way. A helper button fills the start number with one more than the highest
 * number already used with that prefix and suffix.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Scheme_Manager.CableList;


namespace Scheme_Manager.GUI
{
    /// <summary>
    /// Interaction logic for CableRename.xaml
    /// </summary>
    public partial class CableRename
    {
        private string _firstLetter;
        private string _startNumber;
        private string _suffix;
        
        public CableRename()
        {
            InitializeComponent();
        }
        
        private void StartNumberTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            // Rejects any typed text that contains a non-digit, so keystrokes into the start
            // number box are limited to digits.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            _firstLetter = FirstLetterTextBox.Text;
            _startNumber = StartNumberTextBox.Text;
            _suffix = SuffixTextBox.Text;
            DialogResult = true;
            Close();
        }

        public string ReturnLetter()
        {
            return _firstLetter;
        }

        public string ReturnNumber()
        {
            return _startNumber;
        }

        public string ReturnSuffix()
        {
            return _suffix;
        }

        /// <summary>
        /// Takes existing cable numbers that start with the prefix and end with the suffix, cuts
        /// out the middle, and keeps parts that parse as integers. Example: prefix "C", suffix "-A"
        /// and numbers "C12-A", "C7-A", "CX-A" give 12, so 13 is shown. With no match the box shows
        /// 1. Errors, such as a prefix and suffix overlapping in a short number, are shown as a
        /// message.
        /// </summary>
        private void GetFirstAvailbaleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var prefix = FirstLetterTextBox.Text;
                var startNumber = StartNumberTextBox.Text;
                var suffix = SuffixTextBox.Text;
                var cableList = new CableListViewModel();
                var cableNumbers = cableList.CableListsItems.Select(x => x.CableNumber);
                var highestNumber = cableNumbers
                    .Where(s => s.StartsWith(prefix) && s.EndsWith(suffix))
                    .Select(s => s.Substring(prefix.Length, s.Length - prefix.Length - suffix.Length))
                    .Where(m => int.TryParse(m, out _))
                    .Select(m => int.Parse(m))
                    .DefaultIfEmpty(0)
                    .Max();
                StartNumberTextBox.Text = (highestNumber + 1).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
