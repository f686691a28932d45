/*
 * Pairs a display string with a WPF media background color.
 */
using System.Windows.Media;

namespace ZenraRia.VM
{
    public class ItemVM
    {
        public string Text { get; set; }
        public Color BackgroundColor { get; set; }
    }
}
