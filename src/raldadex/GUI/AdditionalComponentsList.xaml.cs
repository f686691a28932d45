using System.Collections.Generic;
using System.Windows;
using raldadex.Classes;
using raldadex.XML;

namespace raldadex.GUI
{
    /// <summary>
    /// Edits the additional components of a conduit model in the catalogue: rows can be added,
    /// changed and deleted, and Save writes them back.
    /// </summary>
    public partial class AdditionalComponentsList : Window
    {
        private string _path;
        private string _model;
        private List<AdditionalItem> _items;

        public AdditionalComponentsList(string xmlPath, string model)
        {
            InitializeComponent();
            _path = xmlPath;
            _model = model;
            _items = CableRoutesMethods.GetAdditionalComponents(_path, _model);
            AdditionalComponentsDataGrid.ItemsSource = _items;
        }

        private void SaveBTN_Click(object sender, RoutedEventArgs e)
        {
            AdditionalComponentsDataGrid.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
            CableRoutesMethods.SetAdditionalComponents(_path, _model, _items);
            DialogResult = true;
            Close();
        }
    }
}
