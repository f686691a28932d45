using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CreatePanel.NumericUpDown
{
    /// <summary>
    /// Whole-number box with up and down buttons. tbValue holds the number as text and starts at
    /// 1; the buttons step it by one and never below 1.
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        public NumericUpDown()
        {
            InitializeComponent();
        }

        private void cmdUp_Click(object sender, RoutedEventArgs e)
        {
            int.TryParse(tbValue.Text, out int value);
            tbValue.Text = (value + 1).ToString();
        }

        private void cmdDown_Click(object sender, RoutedEventArgs e)
        {
            int.TryParse(tbValue.Text, out int value);
            tbValue.Text = (value > 1 ? value - 1 : 1).ToString();
        }

        private void tbValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !char.IsDigit(e.Text[0]);
        }
    }
}
