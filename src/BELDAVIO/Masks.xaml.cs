/*
 * Reads the mask type, size and connector option chosen in this dialog when its button is clicked,
 * closes the window and passes the three values to MasksClass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System;
using ixsato.BELDAVIO_ChF_ChK_BlockAlignment.BELDAVIO.Masks;

namespace BELDAVIO
{
    /// <summary>
    /// Interaction logic for Masks.xaml
    /// </summary>
    public partial class Masks : Window
    {
        public Masks()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Rectangle and Single stay as the defaults when none of the matching radio buttons is
            // checked.
            string MaskType = "Rectangle";
            string Size = "Single";

            // The buttons are tested in the order Rounded, Hexagon, Rectangle, so the first
            // checked one sets the type.
            if (RoundedRectangleRBTN.IsChecked == true)
            {
                MaskType = "Rounded";
            }
            else if (HexagonRBTN.IsChecked == true)
            {
                MaskType = "Hexagon";
            }
            else if (RectangleRBTN.IsChecked == true)
            {
                MaskType = "Rectangle";
            }

            bool AreConnectorsAllowed = ConnectorsBoxesCheckBox.IsChecked.Value;

            if (DoubleSizeRBTN.IsChecked == true)
            {
                Size = "Double";
            }

            this.Close();
            MasksClass mask = new MasksClass(MaskType, AreConnectorsAllowed, Size);
        }
    }
}
