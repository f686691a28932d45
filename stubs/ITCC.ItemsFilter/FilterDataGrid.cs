// Stand-in for the ITCC.ItemsFilter control library: the one control that the code names, a plain
// DataGrid (the filter pop-ups of the original are not rebuilt).
using System.Windows.Controls;

namespace ITCC.ItemsFilter
{
    public class FilterDataGrid : DataGrid
    {
    }
}
