using System.Windows;
using System.Windows.Controls;

namespace cysaria.GUI
{
    /// <summary>
    /// Interaction logic for TextLocation.xaml
    /// </summary>
    public partial class TextLocation : Window
    {
        /// <summary>
        /// Window with an empty layout.
        /// </summary>
        public TextLocation()
        {
            InitializeComponent();
        }
    }
}
