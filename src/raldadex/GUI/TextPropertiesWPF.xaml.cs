using System.Globalization;
using System.Windows;

namespace raldadex.GUI
{
    /// <summary>
    /// Asks for text size, width factor and rotation (degrees), and for which attributes they go
    /// to: the name attributes (Sysname) and/or FULL MODEL (Connector).
    /// </summary>
    public partial class TextPropertiesWPF : Window
    {
        private AvcadTextProperty _avtp = new AvcadTextProperty();

        public TextPropertiesWPF(bool sysname, bool connector)
        {
            InitializeComponent();
            SysnameCheckBox.IsChecked = sysname;
            ConnectorCheckBox.IsChecked = connector;
            TextSizeTextBox.Text = ixsato.Properties.Settings.Default.TextSize.ToString();
            WidthFactorTextBox.Text = ixsato.Properties.Settings.Default.WidthFactor.ToString();
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            _avtp.Sysname = SysnameCheckBox.IsChecked == true;
            _avtp.Connector = ConnectorCheckBox.IsChecked == true;
            _avtp.TextSize = AvcadTextProperty.GetDouble(TextSizeTextBox.Text, 0);
            _avtp.WidthFactor = AvcadTextProperty.GetDouble(WidthFactorTextBox.Text, 1);
            _avtp.Rotation = AvcadTextProperty.GetDouble(RotationTextBox.Text, 0);
            DialogResult = true;
            Close();
        }

        public AvcadTextProperty GetTextProperties()
        {
            return _avtp;
        }
    }

    public class AvcadTextProperty : DrawRack.GalririoTextProperty
    {
        public bool Sysname { get; set; }
        public bool Connector { get; set; }
        public double Rotation { get; set; }

        /// <summary>
        /// Reads "2,5" and "2.5" alike; text that does not parse gives defaultValue.
        /// </summary>
        public static double GetDouble(string value, double defaultValue)
        {
            double result;
            if (!double.TryParse(value.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                result = defaultValue;
            return result;
        }
    }
}
