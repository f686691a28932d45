// Stand-in for the BetterDataGrid control library: a DataGrid whose ClearFilter() drops the filter
// of its items view, which is what the code calls it for.
using System.Windows.Controls;
using System.Windows.Data;

namespace BetterDataGrid
{
    public class AutoFilterDataGrid : DataGrid
    {
        public void ClearFilter()
        {
            if (ItemsSource != null)
                CollectionViewSource.GetDefaultView(ItemsSource).Filter = null;
        }
    }
}
