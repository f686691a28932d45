/*
 * Code-behind for a WPF window that only loads its XAML layout. No legend logic appears here.
 */
using System.Windows;
using System.Windows.Controls;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Scheme_Manager
{
    /// <summary>
    /// Логика взаимодействия для ColorLegend.xaml
    /// </summary>
    public partial class ColorLegend : Window
    {
        public ColorLegend()
        {
            InitializeComponent();
        }
    }


}
