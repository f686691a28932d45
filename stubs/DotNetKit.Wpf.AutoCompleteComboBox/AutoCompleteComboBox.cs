// Stand-in for the DotNetKit.Wpf.AutoCompleteComboBox control library: an editable ComboBox whose
// text the user types, which is all that the code uses of it.
using System.Windows.Controls;

namespace DotNetKit.Windows.Controls
{
    public class AutoCompleteComboBox : ComboBox
    {
        public AutoCompleteComboBox()
        {
            IsEditable = true;
        }
    }
}
