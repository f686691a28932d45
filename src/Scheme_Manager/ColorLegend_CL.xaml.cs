/*
 * Code-behind for another WPF legend window that only loads its XAML layout when constructed.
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
    /// Логика взаимодействия для ColorLegend_CL.xaml
    /// </summary>
    public partial class ColorLegend_CL : Window
    {
        public ColorLegend_CL()
        {
            InitializeComponent();
        }
    }
}
