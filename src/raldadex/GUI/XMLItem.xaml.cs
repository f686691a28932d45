using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace raldadex.GUI
{
    /// <summary>
    /// Interaction logic for XMLItem.xaml
    /// </summary>
    public partial class XMLItem : Window
    {
        /// <summary>
        /// Stays null unless Submit parses both sizes successfully, which is how callers tell a
        /// cancel apart from a submit.
        /// </summary>
        private XML.XMLItem xmlOut;

        /// <summary>
        /// Creates the window with empty textboxes
        /// </summary>
        public XMLItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds the information to the textboxes.
        /// </summary>
        /// <param name="xml"></param>
        public XMLItem(XML.XMLItem xml)
        {
            InitializeComponent();

            ModelTextBox.Text = xml.Model;
            TypeTextBox.Text = xml.Type;
            // Sizes are written in the current culture, the same one Submit uses when it reads
            // them back.
            WidthTextBox.Text = xml.Width.ToString();
            HeightTextBox.Text = xml.Height.ToString();
            SystemTextBox.Text = xml.System;
        }

        /// <summary>
        /// Closes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelBTN_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Fills the xmlOut item with the info that has been entered in the textboxes and closes the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            // If a size does not parse, xmlOut is set back to null, DialogResult is not set to
            // true, and the window still closes.
            try
            {
                xmlOut = new XML.XMLItem();
                xmlOut.Model = ModelTextBox.Text;
                xmlOut.Type = TypeTextBox.Text;
                xmlOut.Width = Convert.ToDouble(WidthTextBox.Text);
                xmlOut.Height = Convert.ToDouble(HeightTextBox.Text);
                xmlOut.System = SystemTextBox.Text;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                xmlOut = null;
            }

            Close();
        }

        /// <summary>
        /// If the window is closed, the result is null, otherwise the entered info is sent.
        /// </summary>
        /// <returns></returns>
        public XML.XMLItem GetXMLItem()
        {
            return xmlOut;
        }

        /// <summary>
        /// Only digits and dots can be typed. Pasted text bypasses this check, and several dots are
        /// not prevented.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9.]+"); //regex that matches disallowed text
        private static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }

        private void WidthTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void HeightTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }
    }
}
