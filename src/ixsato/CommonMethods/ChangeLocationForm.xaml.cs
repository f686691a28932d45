/*
 * Modal WPF dialog that shows a caption and a text box; the caller reads the typed text through
 * ReturnValue after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixsato.CommonMethods
{
    /// <summary>
    /// Interaction logic for ChangeLocationForm.xaml
    /// </summary>
    public partial class ChangeLocationForm : Window
    {
        /// <summary>
        /// Stays empty unless Submit is clicked, so Cancel or closing the window gives an empty
        /// string.
        /// </summary>
        string _value = string.Empty;

        public ChangeLocationForm(string title, string description)
        {
            InitializeComponent();
            Title = title;
            DescriptionLabel.Content = description;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            _value = DescriptionTextBox.Text;
        }

        /// <summary>
        /// An empty result can mean a cancel or an empty submission; the dialog result tells them
        /// apart.
        /// </summary>
        public string ReturnValue()
        {
            return _value;
        }
    }
}
