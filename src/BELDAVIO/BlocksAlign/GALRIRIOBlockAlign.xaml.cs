/*
 * Dialog that collects the gap distance, units and direction for block alignment, preloading the
 * last-used distance and units from application settings. On submit it validates the distance,
 * closes, saves the settings and passes the direction and distance to
 * BlocksAlign.BlockAlignVertically.
 */
using ixsato.Properties;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace BELDAVIO.BlocksAlign
{
    /// <summary>
    /// Interaction logic for GALRIRIOBlockAlign.xaml
    /// </summary>
    public partial class GALRIRIOBlockAlign : Window
    {
        public GALRIRIOBlockAlign()
        {
            InitializeComponent();

            DistanceTextBox.Text = Settings.Default.GalririoAlignDistance.ToString();

            if (Settings.Default.GalririoAlignUnitsInches)
            {
                InchesRadiobox.IsChecked = true;
            }
            else
            {
                MMRadiobox.IsChecked = true;
            }
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            double distance;
            if (!double.TryParse(DistanceTextBox.Text, out distance))
            {
                DistanceTextBox.Focus();
                return;
            }

            // The window is closed before the drawing is edited.
            Close();



            if (InchesRadiobox.IsChecked == true)
            {
                Settings.Default.GalririoAlignUnitsInches = true;

            }
            else
            {
                Settings.Default.GalririoAlignUnitsInches = false;
            }

            // The distance was parsed above; empty or non-numeric text keeps the window open.
            Settings.Default.GalririoAlignDistance = distance;
            Settings.Default.Save();

            // Any state other than the vertical option being checked maps to horizontal.
            string alignmentType = VerticalAlignmentRadiobox.IsChecked == true ? "Vertical" : "Horizontal";
            string units = InchesRadiobox.IsChecked == true ? "inches" : "mm";



            // Any exception from the alignment is caught here and does not propagate out of the
            // click handler.
            try
            {
                BlocksAlign.BlockAlignVertically(alignmentType, Convert.ToDouble(DistanceTextBox.Text), units);
            }
            catch (Exception)
            {

            }
        }

        private void DistanceTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits and control characters pass, so a decimal point or minus sign cannot be
            // typed into the box.
            if (!(char.IsDigit(e.Text, 0) || char.IsControl(e.Text, 0)))
            {
                e.Handled = true; // Disable input of non-digit characters
            }
        }

        private void DistanceTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space is filtered here because a WPF TextBox handles it without raising
            // PreviewTextInput.
            if (e.Key.Equals(Key.Space))
            {
                e.Handled = true; // Disable input of spaces
            }
        }
    }
}
