/*
 * Dialog that collects a first part, a start number and a suffix as text. OK copies the three
 * boxes into fields and closes the window, and the Return methods then hand those values back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ZenraRia
{
    /// <summary>
    /// Interaction logic for MarkingProperties.xaml
    /// </summary>
    public partial class MarkingProperties : Window
    {
        string _firstPart;
        string _startNumber;

        string _suffix;
        public MarkingProperties()
        {
            InitializeComponent();
        }

        private void OK_BTN_Click(object sender, RoutedEventArgs e)
        {
            _firstPart = FirstPart_TextBox.Text;
            _startNumber = StartNumber_TextBox.Text;

            _suffix = Suffix_TextBox.Text;

            this.Close();
        }

        /// <summary>
        /// The getters return null if the window was closed without pressing OK.
        /// </summary>
        public string ReturnFirstPart()
        {
            return _firstPart;
        }
        public string ReturnStartNumber()
        {
            return _startNumber;
        }

        public string ReturnSuffix()
        {
            return _suffix;
        }

        private void StartNumber_TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text containing any non-digit is marked handled and never reaches the start
            // number box.
            e.Handled = Regex.IsMatch(e.Text, "[^0-9]+");
        }
    }
}
