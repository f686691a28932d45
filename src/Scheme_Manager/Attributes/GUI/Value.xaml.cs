/*
 * One row of a parameter editor: a parameter name, an editable value, and a button that hands the
 * current value to DrawRectangleWithText.
 */
using System.Windows.Controls;
using System.Windows;
using ixsato.Customization;

namespace Scheme_Manager.Attributes.GUI
{
    /// <summary>
    /// Interaction logic for Value.xaml
    /// </summary>
    public partial class Value : UserControl
    {

        public Value(string parameter, string value)
        {
            InitializeComponent();
            ParameterTextBlock.Text = parameter;
            ValueTextBox.Text = value;
        }

        /// <summary>
        /// The host window is hidden while DrawRectangleWithText runs and is shown again after its
        /// constructor returns. The text box is read at click time, so unsaved edits are used.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string value = this.ValueTextBox.Text;
            Window window = Window.GetWindow(this);
            window.Hide();
            new DrawRectangleWithText(value, "ProjectAttributeLayer");
            window.Show();
        }
    }

}
