/*
 * Search window whose constructor loads its XAML layout through InitializeComponent and whose
 * select button is wired to SelectBTN_Click.
 */
using BELDAVIO.Additional;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using System.Windows;
using System.Windows.Controls;
using DotNetKit.Windows.Controls;
using BELDAVIO;

namespace BELDAVIO
{
    /// <summary>
    /// Логика взаимодействия для Search.xaml
    /// </summary>
    public partial class Search : Window
    {
        public Search(string searchRequest)
        {
            InitializeComponent();
        }

        void SelectBTN_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
