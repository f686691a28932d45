using System.Collections.Generic;
using System.Linq;
using System.Windows;
using raldadex.Classes;
using raldadex.XML;

namespace raldadex.GUI
{
    /// <summary>
    /// Lists the additional components of a conduit model from the catalogue; the rows selected
    /// on OK are the parts given to the route. Closing without OK gives none.
    /// </summary>
    public partial class AdditionalComponentsSelection : Window
    {
        private List<AdditionalItem> _selected = new List<AdditionalItem>();

        public AdditionalComponentsSelection(string xmlPath, string model)
        {
            InitializeComponent();
            AdditionalComponentsDataGrid.ItemsSource = CableRoutesMethods.GetAdditionalComponents(xmlPath, model);
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            AdditionalComponentsDataGrid.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
            _selected = AdditionalComponentsDataGrid.SelectedItems.OfType<AdditionalItem>().ToList();
            DialogResult = true;
            Close();
        }

        public List<AdditionalItem> ReturnList()
        {
            return _selected;
        }
    }
}
