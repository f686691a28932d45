/*
 * Supplies the buttons for one row of the left-side list; the row's position in its parent canvas
 * is its index into the caller's list LS. Add, remove, up and down edit LS in place through
 * UpdateLeftSide. That method joins the entries, stores the result in the device's INs and has the
 * enclosing AddSpaceWpf redraw the IN block. The left-to-right button moves the entry to the end
 * of RS and redraws both blocks.
 */
using BELDAVIO;
using BELDAVIO.Additional;
using Scheme_Manager.BELDAVIOLight.Additional;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AddSpace
{
    /// <summary>
    /// Interaction logic for UC_AddS_BTN.xaml
    /// </summary>
    public partial class UC_AddS_BTN : UserControl
    {
        Device DV = new Device();
		List<string> LS = new List<string>();
        List<string> RS = new List<string>();
        public UC_AddS_BTN(Device dv, List<string> LS, int i, List<string> RS)
        {
            this.LS = LS;
            DV = dv;
            this.RS = RS;
            InitializeComponent();
            try
            {
            if (i == this.LS.Count)
            {
                AddsBtnLtoR.IsEnabled = false;
            }
            if (i == 0 || i == this.LS.Count)
            {
                AddsBtnLeftUp.IsEnabled = false;
            }
            // With three entries, row 0 loses Up and row 2 loses Down.
            if (i == this.LS.Count || i == (this.LS.Count - 1))
            {
                AddsBtnLeftDown.IsEnabled = false;
            }

            // Rows holding the space marker can only be removed. For i equal to LS.Count this call
            // throws, and the empty catch leaves only the disables made above.
            if (LS.ElementAt(i) == "AudioA:1_SPACE(SPACE\\")
            {
                AddS_BTNMinus.IsEnabled = true;

                AddsBtnLeftUp.IsEnabled = false;
                AddsBtnLeftDown.IsEnabled = false;
                AddsBtnLtoR.IsEnabled = false;
            }
            }
            catch { }
        }
        private void AddS_BTN_Click(object sender, RoutedEventArgs e)
        {
            UpdateLeftSide("Add");
        }
        private void AddS_BTNMinus_Click(object sender, RoutedEventArgs e)
        {
            UpdateLeftSide("Remove");
        }
        private void AddsBtnLeftUp_Click(object sender, RoutedEventArgs e)
        {
            UpdateLeftSide("Up");
        }
        private void AddsBtnLeftDown_Click(object sender, RoutedEventArgs e)
        {
            UpdateLeftSide("Down");
        }


        void UpdateLeftSide(string command)
		{
			var panel1 = (Canvas)Parent;

			//Get index from canvas
			Canvas panel = (Canvas)this.Parent;
			// This index is used directly as the list position, so the canvas children must follow
			// the order of LS. The disabled buttons keep Up and Down from inserting at -1 or past
			// the end.
			int index = panel.Children.IndexOf(this);
			string i = null;
			if (command == "Add")
			{
				i = "AudioA:1_SPACE(SPACE\\";
				LS.Insert(index, i);
			}
			else if (command == "Remove")
				LS.RemoveAt(index);
			else if (command == "Up")
			{
				i = LS.ElementAt(index);
				LS.RemoveAt(index);
				LS.Insert(index - 1, i);
			}
			else if (command == "Down")
			{
				i = LS.ElementAt(index);
				LS.RemoveAt(index);
				LS.Insert(index + 1, i);
			}

			//Get String out
			string IN = null;
			// Entries are joined with no separator and the last character is dropped, so "ab" and
			// "cd" give "abc". An empty list gives "No".
			for (int j = 0; j < LS.Count(); j++)
			{
				IN += LS.ElementAt(j);
			}
			if (IN != null)
				IN = IN.Substring(0, IN.Length - 1);
			else
				IN = "No";
			DV.INs = IN;

			//Refresh in main window
			var g = (Grid)panel1.Parent;
			// The casts need the nesting Canvas, Grid, ScrollViewer, StackPanel, AddSpaceWpf; any
			// other layout throws InvalidCastException.
			var sv = (ScrollViewer)g.Parent;
			var sp = (StackPanel)sv.Parent;
			var swpf = (AddSpaceWpf)sp.Parent;
			swpf.RefreshBlock(IN, LS, "IN");
		}

        private void AddsBtnLtoR_Click(object sender, RoutedEventArgs e)
        {
			var panel1 = (Canvas)Parent;

			//Get index from canvas
			Canvas panel = (Canvas)this.Parent;
			int index = panel.Children.IndexOf(this);
			// The entry is read here because the removal below shifts the list.
			string i = LS.ElementAt(index);
			UpdateLeftSide("Remove");
			RS.Add(i);
			string OUT = null;
			for (int j = 0; j < RS.Count(); j++)
			{
				OUT += RS.ElementAt(j);
			}
			if (OUT != null)
				OUT = OUT.Substring(0, OUT.Length - 1);
			else
				OUT = "No";

			//Refresh in main window
			var g = (Grid)panel1.Parent;
			var sv = (ScrollViewer)g.Parent;
			var sp = (StackPanel)sv.Parent;
			var swpf = (AddSpaceWpf)sp.Parent;
			swpf.RefreshBlock(OUT, RS, "OUT");
		}
    }
}
