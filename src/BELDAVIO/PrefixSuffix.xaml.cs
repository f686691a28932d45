/*
 * Collects a prefix and a suffix in a dialog: submitting copies both text boxes into the public
 * fields and sets DialogResult, after which callers read them through the getters.
 */
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace BELDAVIO
{
    public partial class PrefixSuffix
    {
        /// <summary>
        /// Both stay empty unless the dialog is submitted, so cancelling yields empty strings.
        /// </summary>
        public string Prefix = string.Empty;
        public string Suffix = string.Empty;
        public PrefixSuffix()
        {
            InitializeComponent();
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            Prefix = PrefixTextBox.Text;
            Suffix = SuffixTextBox.Text;
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = true;
        }

        public string GetPrefix()
        {
            return Prefix;
        }
        public string GetSuffix()
        {
            return Suffix;
        }
    }
}
