/*
 * Mirrors the left-side row control for the right-side list RS. The row's index in its parent
 * canvas selects the entry, and UpdateRightSide edits RS in place. It then writes the joined
 * string to the device's OUTs and has the enclosing AddSpaceWpf redraw the OUT block. The
 * right-to-left button removes the entry through UpdateRightSide, appends it to the end of LS,
 * then joins LS and redraws the IN block. Both lists are shared with the caller, so every row
 * built from them sees the changes.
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
    /// Interaction logic for UcAddsBtnRight.xaml
    /// </summary>
    public partial class UcAddsBtnRight : UserControl
    {
        Device DV = new Device();
		List<string> RS = new List<string>();
		List<string> LS = new List<string>();
		public UcAddsBtnRight(Device dv, List<string> RS, int i, List<string> LS)
        {
            this.RS = RS;
            DV = dv;
            this.LS = LS;
            InitializeComponent();

            try
            {
            // An i equal to RS.Count marks a row with no entry, so every move button is disabled.
            // The ElementAt call below then throws into the empty catch.
            if (i == this.RS.Count)
            {
                AddsRghtBtnRtoL.IsEnabled = false;
            }

            if (i == 0 || i == this.RS.Count)
            {
                AddsBtnRightUp.IsEnabled = false;
            }

            if (i == this.RS.Count || i == (this.RS.Count - 1))
            {
                AddsBtnRightDown.IsEnabled = false;
            }

            // Space-marker rows keep only the minus button enabled.
            if (RS.ElementAt(i) == "AudioA:1_SPACE(SPACE\\")
            {
                AddSRightBTNMinus.IsEnabled = true;

                AddsBtnRightUp.IsEnabled = false;
                AddsBtnRightDown.IsEnabled = false;
                AddsRghtBtnRtoL.IsEnabled = false;
            }
            }
            catch { }
        }
        private void AddSRightBTNPlus_Click(object sender, RoutedEventArgs e)
        {
            UpdateRightSide("Add");
        }
        private void AddSRightBTNMinus_Click(object sender, RoutedEventArgs e)
        {
            UpdateRightSide("Remove");
        }
        private void AddsBtnRightUp_Click(object sender, RoutedEventArgs e)
        {
            UpdateRightSide("Up");
        }
        private void AddsBtnRightDown_Click(object sender, RoutedEventArgs e)
        {
            UpdateRightSide("Down");
        }

		void UpdateRightSide(string command)
        {
			var panel1 = (Canvas)Parent;

			//Get index from canvas
			Canvas panel = (Canvas)this.Parent;
            int index = panel.Children.IndexOf(this);
            // DV is the object passed to the constructor, so setting OUTs through this alias
            // changes the caller's device.
            Device dv = DV;
            string i = null;
			if (command == "Add")
			{
				i = "AudioA:1_SPACE(SPACE\\";
				RS.Insert(index, i);
			}
			else if (command == "Remove")
				RS.RemoveAt(index);
			else if (command == "Up")
			{
				i = RS.ElementAt(index);
				RS.RemoveAt(index);
				// Moving up at row 0 would insert at -1, and moving down at the last row would
				// insert past the end. The constructor disables both cases.
				RS.Insert(index - 1, i);
			}
			else if (command == "Down")
			{
				i = RS.ElementAt(index);
				RS.RemoveAt(index);
				RS.Insert(index + 1, i);
			}

			//Get String out
			string OUT = null;
			// Uses the same join rule as the left side: entries are concatenated, the last
			// character is removed, and the result is "No" when RS is empty.
			for (int j = 0; j < RS.Count(); j++)
            {
                OUT += RS.ElementAt(j);
            }
            if (OUT != null)
                OUT = OUT.Substring(0, OUT.Length - 1);
            else
                OUT = "No";
            dv.OUTs = OUT;

			//Refresh in main window
			var g = (Grid)panel1.Parent;
			var sv = (ScrollViewer)g.Parent;
			var sp = (StackPanel)sv.Parent;
			var swpf = (AddSpaceWpf)sp.Parent;
			swpf.RefreshBlock(OUT, RS, "OUT");
		}

        private void AddsRghtBtnRtoL_Click(object sender, RoutedEventArgs e)
        {
			var panel1 = (Canvas)Parent;

			//Get index from canvas
			Canvas panel = (Canvas)this.Parent;
            int index = panel.Children.IndexOf(this);
            string i = RS.ElementAt(index);
            UpdateRightSide("Remove");
            LS.Add(i);
            // Despite its name, this string is built from LS and refreshes the IN block.
            string OUT = null;
            for (int j = 0; j < LS.Count(); j++)
            {
                OUT += LS.ElementAt(j);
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
			swpf.RefreshBlock(OUT, LS, "IN");
		}
    }
}
