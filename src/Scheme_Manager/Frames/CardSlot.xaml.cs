/*
 * Code-behind for a card slot element that shows the slot number passed to its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Scheme_Manager.Frames
{
    /// <summary>
    /// Interaction logic for CardSlot.xaml
    /// </summary>
    public partial class CardSlot
    {
        public CardSlot(string slotNumber)
        {
            InitializeComponent();
            SlotNumber_TextBlock.Text = slotNumber;
        }

    }
}
