/*
 * A WPF window that collects cabling options, keeps the hop size and hop shape choice in the
 * application settings, and starts drawing operations. Each action button hides the window,
 * constructs an operation object whose constructor does the work synchronously, and then shows the
 * window again; the object itself is never used afterwards. The constructor restores the saved
 * size and shape so the form reopens with the last choices.
 */
using System.Windows;
using System.Windows.Input;
using ZenraRia;

namespace MarkCables
{
    /// <summary>
    /// Interaction logic for ABOC.xaml
    /// </summary>
    public partial class ABOC : Window
    {
        public ABOC()
        {
            InitializeComponent();

            // The stored hop size is shown as text and is written back only after
            // SubmitHopsBTN_Click parses it successfully.
            HopSizeTextBox.Text = ixsato.Properties.Settings.Default.hopSize.ToString();
            // Any value other than 1 or 2, including 0, falls through to the circle button.
            if (ixsato.Properties.Settings.Default.KeepDefaultHop == 1) // 1 is triangle 
            {
                TriangleHopsRBTN.IsChecked = true;
            }
            else if (ixsato.Properties.Settings.Default.KeepDefaultHop == 2) // 2 is square
            {
                SquareHopsRBTN.IsChecked = true;
            }
            else // 3 is circle, the default anyway
            {
                CircleHopsRBTN.IsChecked = true;
            }
        }
        
        /// <summary>
        /// Threading in C# regarding unmanagaed code(civil3d API) is not recommended
        /// single-threaded would be better
        /// </summary>
        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            // A null IsChecked counts as false, so "Select" is passed unless the polyline button
            // is checked.
            string lineOption = DrawPolylineRBTN.IsChecked.GetValueOrDefault() ? "Draw" : "Select";

            // Show is not called until this constructor has returned.
            var newArrow = new ab(lineOption);
            Show();
        }

        private void SubmitHopsBTN_Click(object sender, RoutedEventArgs e)
        {
            // The shape is worked out in two steps: circle overrides the first choice, so with
            // circle checked "Triangle" becomes "Circle".
            string hopShape = SquareHopsRBTN.IsChecked.GetValueOrDefault() ? "Square" : "Triangle";
            if (CircleHopsRBTN.IsChecked.GetValueOrDefault())
            {
                hopShape = "Circle";
            }
            int hopSize;
            // If the text does not parse, the handler returns before hiding the window or saving
            // anything.
            if (!int.TryParse(HopSizeTextBox.Text, out hopSize))
                return;

            Hide();
            // The size is saved before the hops are built, so the next window opens with it.
            ixsato.Properties.Settings.Default.hopSize = hopSize;
            ixsato.Properties.Settings.Default.Save();
            var newHops = new ZenraRia.Hops(hopShape, hopSize);
            
            Show();
        }

        private void HopSizeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of each input is checked; control characters such as
            // backspace are let through.
            if (char.IsControl(e.Text[0]) == false && char.IsDigit(e.Text[0]) == false)
                e.Handled = true;
        }

        private void RemoveHopsBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            ixsato.Advanced_Cabling.RemoveHops newRemoveHops = new ixsato.Advanced_Cabling.RemoveHops();
            Show();
        }

        private void MultichamferBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            // This handler and MultichamferClearBTN_Click differ only in the flag passed to FAS:
            // false here, true there.
            var createMultichamfer = new ZenraRia.FAS(false);
            Show();
        }

        private void MultifilletsBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            // Passes false, where MultifilletsClearBTN_Click passes true.
            var createMultifillets = new ZenraRia.ROU(false);
            Show();
        }

        private void TriangleHopsRBTN_Click(object sender, RoutedEventArgs e)
        {
            // The shape choice is saved as soon as the button is clicked, whether or not the hops
            // are submitted.
            ixsato.Properties.Settings.Default.KeepDefaultHop = 1;
            ixsato.Properties.Settings.Default.Save();
        }

        private void SquareHopsRBTN_Click(object sender, RoutedEventArgs e)
        {
            ixsato.Properties.Settings.Default.KeepDefaultHop = 2;
            ixsato.Properties.Settings.Default.Save();
        }

        private void CircleHopsRBTN_Click(object sender, RoutedEventArgs e)
        {
            ixsato.Properties.Settings.Default.KeepDefaultHop = 3;
            ixsato.Properties.Settings.Default.Save();
        }

        private void MultichamferClearBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            var clearMultichamfer = new ZenraRia.FAS(true);
            Show();
        }

        private void MultifilletsClearBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            var clearMultifillets = new ZenraRia.ROU(true);
            Show();
        }

    }
}
