/*
 * Shows one parameter name in a text block beside its value in an editable text box, both set once
 * by the constructor.
 */
using System.Windows.Controls;

namespace Scheme_Manager.Attributes.GUI
{
    /// <summary>
    /// Interaction logic for ParameterValueSmall.xaml
    /// </summary>
    public partial class ParameterValueSmall : UserControl
    {

        public ParameterValueSmall(string parameter, string value)
        {
            InitializeComponent();
            this.ParameterTextBlock.Text = parameter;
            this.ValueTextBox.Text = value;
        }
    }
}
