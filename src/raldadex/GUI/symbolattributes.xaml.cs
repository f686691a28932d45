/*
 * Dialog that collects a height, a rotation angle and a text narrowness as raw strings. The values
 * are copied from the text boxes only on submit, and the caller reads them through the three
 * getters after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace raldadex.GUI
{
    /// <summary>
    /// Логика взаимодействия для SymbolAttributes.xaml
    /// </summary>
    public partial class SymbolAttributes : Window
    {
        private string _height;
        private string _angle;
        private string _narrowness;
        public SymbolAttributes()
        {
            InitializeComponent();
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            this._height = HeightTextBox.Text;
            this._angle = RotateAngleTextBox.Text;
            this._narrowness = TextNarrownessTextBox.Text;

            this.DialogResult = true;

            this.Close();
        }
        /// <summary>
        /// Each getter returns null if the window closed without a submit, because the fields are
        /// set only in SubmitBTN_Click.
        /// </summary>
        public string GetHeight()
        {
            return _height;
        }
        public string GetAngle()
        {
            return _angle;
        }
        public string GetNarrowness()
        {
            return _narrowness;
        }
    }
}
