/*
 * Lets the user choose a top-to-bottom order for four block attributes (SYSNAME, POWER, LOCATION,
 * IP) and applies that order to the selected block references. Radio groups Comm0, Comm1 and Comm2
 * fill the first three slots, and slot 3 takes whichever attribute is left. Each click disables
 * options that are already taken, preselects a default in the later groups, and calls
 * OrderOfComments to show the chosen order in the preview boxes TB_COMM0..TB_COMM3; the Hidden
 * checkboxes dim those boxes. When the move button is pressed, each block's four attribute Y
 * positions are collected and sorted, and SetNewComm hands them out again in the chosen order. The
 * optional visibility and corner steps then edit block definitions in their own transactions
 * before the window closes. The fields _Xtemp, _Ytemp, attRef_* and rvs*_temp carry one block's
 * data from the scan in the move loop to SetNewComm and hold meaning only within one pass of that
 * loop.
 */
using System;
using System.Windows;

namespace BELDAVIO
{
    public partial class MoveCommGUI : Window
    {
        /// <summary>
        /// Selection passed in by the caller. The move loop casts every id to BlockReference, while
        /// SetVisibleAttribute and RoundCorners first skip ids whose runtime class name is not
        /// AcDbBlockReference.
        /// </summary>
        private Teigha.DatabaseServices.ObjectIdCollection _acObjIdColl;
        /// <summary>
        /// Preview labels that OrderOfComments writes into the four text boxes. They are display
        /// text only: the move loop compares tags against its own literals, so the IP attribute is
        /// found by the tag "IP" and not by this "IP-address" label.
        /// </summary>
        private string _sys = "SYSNAME";
        private string _pow = "POWER";
        private string _loc = "LOCATION";
        private string _ip = "IP-address";
        /// <summary>
        /// Opacity given to a preview text box while its Hidden checkbox is ticked; unticking the
        /// box restores 1.0. The value only affects the preview and never the drawing.
        /// </summary>
        private double _opacity = 0.4;
        /// <summary>
        /// Y values of the current block's attribute alignment points. They are first stored by tag
        /// (0 SYSNAME, 1 POWER, 2 LOCATION, 3 IP) and then sorted ascending in place. After the
        /// sort, index 3 holds the highest value and index 0 the lowest, and the indexes no longer
        /// match the tags.
        /// </summary>
        private double[] _Ytemp = new double[4];
        /// <summary>
        /// Per-block tag flags, reset before each attribute scan. rvs1 to rvs3 record that POWER,
        /// LOCATION and IP were found, rvs4 records a RACK tag and rvs5 any tag containing FRAME.
        /// Together they decide whether a block is rearranged.
        /// </summary>
        private bool rvs1_temp;
        private bool rvs2_temp;
        private bool rvs3_temp;
        private bool rvs4_temp;
        private bool rvs5_temp;
        /// <summary>
        /// References to the attributes of the block being processed. Only attRef_SYS is set to
        /// null per block. The POWER, LOCATION and IP references are used only when their rvs flag
        /// was set in the same pass, so a value left over from an earlier block is never passed on.
        /// </summary>
        private Teigha.DatabaseServices.AttributeReference attRef_SYS;
        private Teigha.DatabaseServices.AttributeReference attRef_POW;
        private Teigha.DatabaseServices.AttributeReference attRef_LOC;
        private Teigha.DatabaseServices.AttributeReference attRef_IP;
        /// <summary>
        /// X of the current block's insertion point. SetNewComm places all four alignment points at
        /// this X, which lines the attributes up vertically.
        /// </summary>
        private double _Xtemp;

        /// <summary>
        /// Stores the selection as given. It is not read until the move button or one of the
        /// visibility checkboxes is clicked.
        /// </summary>
        public MoveCommGUI(Teigha.DatabaseServices.ObjectIdCollection acObjIdColl)
        {
            this.InitializeComponent();
            this._acObjIdColl = acObjIdColl;
        }

        /// <summary>
        /// SYSNAME in slot 0 disables SYSNAME in group 1, and SYSNAME and POWER in group 2, then
        /// preselects POWER and LOCATION. The default order shown is therefore SYSNAME, POWER,
        /// LOCATION, IP.
        /// </summary>
        private void RB_Comm0_Sysname_click(object sender, RoutedEventArgs e)
        {
            this.RB_Comm1_Sysname.IsEnabled = false;
            this.RB_Comm1_Power.IsEnabled = true;
            this.RB_Comm1_Location.IsEnabled = true;
            this.RB_Comm1_IP.IsEnabled = true;
            this.RB_Comm1_Power.IsChecked = new bool?(true);
            // Group 2's SYSNAME is disabled in all four slot-0 handlers. In this one SYSNAME
            // already holds slot 0, and in the other three group 1 is preset to SYSNAME.
            this.RB_Comm2_Sysname.IsEnabled = false;
            this.RB_Comm2_Power.IsEnabled = false;
            this.RB_Comm2_Location.IsEnabled = true;
            this.RB_Comm2_IP.IsEnabled = true;
            this.RB_Comm2_Location.IsChecked = new bool?(true);
            this.OrderOfComments();
        }

        /// <summary>
        /// POWER in slot 0 presets group 1 to SYSNAME and group 2 to LOCATION, with SYSNAME and
        /// POWER disabled in group 2. The default order is POWER, SYSNAME, LOCATION, IP.
        /// </summary>
        private void RB_Comm0_Power_click(object sender, RoutedEventArgs e)
        {
            this.RB_Comm1_Sysname.IsEnabled = true;
            this.RB_Comm1_Power.IsEnabled = false;
            this.RB_Comm1_Location.IsEnabled = true;
            this.RB_Comm1_IP.IsEnabled = true;
            this.RB_Comm1_Sysname.IsChecked = new bool?(true);
            this.RB_Comm2_Sysname.IsEnabled = false;
            this.RB_Comm2_Power.IsEnabled = false;
            this.RB_Comm2_Location.IsEnabled = true;
            this.RB_Comm2_IP.IsEnabled = true;
            this.RB_Comm2_Location.IsChecked = new bool?(true);
            this.OrderOfComments();
        }

        /// <summary>
        /// LOCATION in slot 0 presets group 1 to SYSNAME and group 2 to POWER, with only POWER and
        /// IP enabled in group 2. The default order is LOCATION, SYSNAME, POWER, IP.
        /// </summary>
        private void RB_Comm0_Location_click(object sender, RoutedEventArgs e)
        {
            this.RB_Comm1_Sysname.IsEnabled = true;
            this.RB_Comm1_Power.IsEnabled = true;
            this.RB_Comm1_Location.IsEnabled = false;
            this.RB_Comm1_IP.IsEnabled = true;
            this.RB_Comm1_Sysname.IsChecked = new bool?(true);
            this.RB_Comm2_Sysname.IsEnabled = false;
            this.RB_Comm2_Power.IsEnabled = true;
            this.RB_Comm2_Location.IsEnabled = false;
            this.RB_Comm2_IP.IsEnabled = true;
            this.RB_Comm2_Power.IsChecked = new bool?(true);
            this.OrderOfComments();
        }

        /// <summary>
        /// IP in slot 0 presets group 1 to SYSNAME and group 2 to POWER, with only POWER and
        /// LOCATION enabled in group 2. The default order is IP, SYSNAME, POWER, LOCATION.
        /// </summary>
        private void RB_Comm0_IP_click(object sender, RoutedEventArgs e)
        {
            this.RB_Comm1_Sysname.IsEnabled = true;
            this.RB_Comm1_Power.IsEnabled = true;
            this.RB_Comm1_Location.IsEnabled = true;
            this.RB_Comm1_IP.IsEnabled = false;
            this.RB_Comm1_Sysname.IsChecked = new bool?(true);
            this.RB_Comm2_Sysname.IsEnabled = false;
            this.RB_Comm2_Power.IsEnabled = true;
            this.RB_Comm2_Location.IsEnabled = true;
            this.RB_Comm2_IP.IsEnabled = false;
            this.RB_Comm2_Power.IsChecked = new bool?(true);
            this.OrderOfComments();
        }

        /// <summary>
        /// Only the preview box is dimmed here; the drawing is untouched until SetNewComm copies
        /// this checkbox into the Invisible flag of the slot-0 attribute. GetValueOrDefault treats
        /// an unset checkbox as unchecked.
        /// </summary>
        private void ChB_Comm0_Hidden_click(object sender, RoutedEventArgs e)
        {
            if (this.ChB_Comm0_Hidden.IsChecked.GetValueOrDefault())
                this.TB_COMM0.Opacity = this._opacity;
            else
                this.TB_COMM0.Opacity = 1.0;
        }

        /// <summary>
        /// Chooses a group 2 default that differs from both slot 0 and SYSNAME, and disables the
        /// options already used. Each branch tests a different slot-0 choice. When SYSNAME holds
        /// slot 0 no branch runs, but RB_Comm0_Sysname_click disables this button in that case.
        /// </summary>
        private void RB_Comm1_Sysname_click(object sender, RoutedEventArgs e)
        {
            if (this.RB_Comm0_Power.IsChecked.GetValueOrDefault())
            {
                // Slot 0 POWER and slot 1 SYSNAME leave LOCATION and IP for slot 2. LOCATION is
                // preselected, so the preview reads POWER, SYSNAME, LOCATION, IP.
                this.RB_Comm2_Location.IsChecked = new bool?(true);
                this.RB_Comm2_Sysname.IsEnabled = false;
                this.RB_Comm2_Power.IsEnabled = false;
                this.RB_Comm2_Location.IsEnabled = true;
                this.RB_Comm2_IP.IsEnabled = true;
                this.OrderOfComments();
            }
            if (this.RB_Comm0_Location.IsChecked.GetValueOrDefault())
            {
                // Slot 0 LOCATION and slot 1 SYSNAME leave POWER and IP. POWER is preselected, so
                // IP ends in slot 3.
                this.RB_Comm2_Power.IsChecked = new bool?(true);
                this.RB_Comm2_Sysname.IsEnabled = false;
                this.RB_Comm2_Power.IsEnabled = true;
                this.RB_Comm2_Location.IsEnabled = false;
                this.RB_Comm2_IP.IsEnabled = true;
                this.OrderOfComments();
            }
            if (!this.RB_Comm0_IP.IsChecked.GetValueOrDefault())
                return;

            // Slot 0 IP and slot 1 SYSNAME leave POWER and LOCATION. POWER is preselected, which
            // gives IP, SYSNAME, POWER, LOCATION.
            this.RB_Comm2_Power.IsChecked = new bool?(true);
            this.RB_Comm2_Sysname.IsEnabled = false;
            this.RB_Comm2_Power.IsEnabled = true;
            this.RB_Comm2_Location.IsEnabled = true;
            this.RB_Comm2_IP.IsEnabled = false;
            this.OrderOfComments();
        }

        /// <summary>
        /// Same pattern with POWER fixed in slot 1. For example, slot 0 LOCATION selects SYSNAME in
        /// group 2 and leaves only SYSNAME and IP enabled, so the preview reads LOCATION, POWER,
        /// SYSNAME, IP. No branch covers slot 0 POWER, because RB_Comm0_Power_click disables this
        /// button then.
        /// </summary>
        private void RB_Comm1_Power_click(object sender, RoutedEventArgs e)
        {
            if (this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault())
            {
                // Slot 0 SYSNAME and slot 1 POWER leave LOCATION and IP, and LOCATION is
                // preselected.
                this.RB_Comm2_Location.IsChecked = new bool?(true);
                this.RB_Comm2_Sysname.IsEnabled = false;
                this.RB_Comm2_Power.IsEnabled = false;
                this.RB_Comm2_Location.IsEnabled = true;
                this.RB_Comm2_IP.IsEnabled = true;
                this.OrderOfComments();
            }
            if (this.RB_Comm0_Location.IsChecked.GetValueOrDefault())
            {
                this.RB_Comm2_Sysname.IsChecked = new bool?(true);
                this.RB_Comm2_Sysname.IsEnabled = true;
                this.RB_Comm2_Power.IsEnabled = false;
                this.RB_Comm2_Location.IsEnabled = false;
                this.RB_Comm2_IP.IsEnabled = true;
                this.OrderOfComments();
            }
            if (!this.RB_Comm0_IP.IsChecked.GetValueOrDefault())
                return;

            // Slot 0 IP and slot 1 POWER leave SYSNAME and LOCATION. SYSNAME is preselected, so
            // LOCATION goes to slot 3.
            this.RB_Comm2_Sysname.IsChecked = new bool?(true);
            this.RB_Comm2_Sysname.IsEnabled = true;
            this.RB_Comm2_Power.IsEnabled = false;
            this.RB_Comm2_Location.IsEnabled = true;
            this.RB_Comm2_IP.IsEnabled = false;
            this.OrderOfComments();
        }

        /// <summary>
        /// Same pattern with LOCATION fixed in slot 1. Slot 0 SYSNAME selects POWER in group 2, and
        /// slot 0 POWER or IP selects SYSNAME. In each case the two attributes already used are
        /// disabled in group 2.
        /// </summary>
        private void RB_Comm1_Location_click(object sender, RoutedEventArgs e)
        {
            if (this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault())
            {
                this.RB_Comm2_Power.IsChecked = new bool?(true);
                this.RB_Comm2_Sysname.IsEnabled = false;
                this.RB_Comm2_Power.IsEnabled = true;
                this.RB_Comm2_Location.IsEnabled = false;
                this.RB_Comm2_IP.IsEnabled = true;
                this.OrderOfComments();
            }
            if (this.RB_Comm0_Power.IsChecked.GetValueOrDefault())
            {
                this.RB_Comm2_Sysname.IsChecked = new bool?(true);
                this.RB_Comm2_Sysname.IsEnabled = true;
                this.RB_Comm2_Power.IsEnabled = false;
                this.RB_Comm2_Location.IsEnabled = false;
                this.RB_Comm2_IP.IsEnabled = true;
                this.OrderOfComments();
            }
            if (!this.RB_Comm0_IP.IsChecked.GetValueOrDefault())
                return;
            // Slot 0 IP and slot 1 LOCATION leave SYSNAME and POWER for slot 2. SYSNAME is
            // preselected, so POWER ends in slot 3.
            this.RB_Comm2_Sysname.IsChecked = new bool?(true);
            this.RB_Comm2_Sysname.IsEnabled = true;
            this.RB_Comm2_Power.IsEnabled = true;
            this.RB_Comm2_Location.IsEnabled = false;
            this.RB_Comm2_IP.IsEnabled = false;
            this.OrderOfComments();
        }

        /// <summary>
        /// Same pattern with IP fixed in slot 1. Slot 0 SYSNAME selects POWER in group 2, and slot
        /// 0 POWER or LOCATION selects SYSNAME. This button is disabled when IP holds slot 0, so
        /// that case has no branch.
        /// </summary>
        private void RB_Comm1_IP_click(object sender, RoutedEventArgs e)
        {
            if (this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault())
            {
                this.RB_Comm2_Power.IsChecked = new bool?(true);
                this.RB_Comm2_Sysname.IsEnabled = false;
                this.RB_Comm2_Power.IsEnabled = true;
                this.RB_Comm2_Location.IsEnabled = true;
                this.RB_Comm2_IP.IsEnabled = false;
                this.OrderOfComments();
            }
            if (this.RB_Comm0_Power.IsChecked.GetValueOrDefault())
            {
                this.RB_Comm2_Sysname.IsChecked = new bool?(true);
                this.RB_Comm2_Sysname.IsEnabled = true;
                this.RB_Comm2_Power.IsEnabled = false;
                this.RB_Comm2_Location.IsEnabled = true;
                this.RB_Comm2_IP.IsEnabled = false;
                this.OrderOfComments();
            }
            if (!this.RB_Comm0_Location.IsChecked.GetValueOrDefault())
                return;
            // Slot 0 LOCATION and slot 1 IP leave SYSNAME and POWER. SYSNAME is preselected,
            // giving LOCATION, IP, SYSNAME, POWER.
            this.RB_Comm2_Sysname.IsChecked = new bool?(true);
            this.RB_Comm2_Sysname.IsEnabled = true;
            this.RB_Comm2_Power.IsEnabled = true;
            this.RB_Comm2_Location.IsEnabled = false;
            this.RB_Comm2_IP.IsEnabled = false;
            this.OrderOfComments();
        }

        private void ChB_Comm1_Hidden_click(object sender, RoutedEventArgs e)
        {
            if (this.ChB_Comm1_Hidden.IsChecked.GetValueOrDefault())
                this.TB_COMM1.Opacity = this._opacity;
            else
                this.TB_COMM1.Opacity = 1.0;
        }

        /// <summary>
        /// A group 2 choice constrains nothing further, because slot 3 is simply the attribute left
        /// over, so these handlers only refresh the preview.
        /// </summary>
        private void RB_Comm2_Sysname_click(object sender, RoutedEventArgs e) => this.OrderOfComments();

        private void RB_Comm2_Power_click(object sender, RoutedEventArgs e) => this.OrderOfComments();

        private void RB_Comm2_Location_click(object sender, RoutedEventArgs e) => this.OrderOfComments();

        private void RB_Comm2_IP_click(object sender, RoutedEventArgs e) => this.OrderOfComments();

        private void ChB_Comm2_Hidden_click(object sender, RoutedEventArgs e)
        {
            if (this.ChB_Comm2_Hidden.IsChecked.GetValueOrDefault())
                this.TB_COMM2.Opacity = this._opacity;
            else
                this.TB_COMM2.Opacity = 1.0;
        }

        /// <summary>
        /// Slot 3 has no radio group but does have its own Hidden checkbox. SetNewComm reads it for
        /// the fourth reference.
        /// </summary>
        private void ChB_Comm3_Hidden_click(object sender, RoutedEventArgs e)
        {
            if (this.ChB_Comm3_Hidden.IsChecked.GetValueOrDefault())
                this.TB_COMM3.Opacity = this._opacity;
            else
                this.TB_COMM3.Opacity = 1.0;
        }

        /// <summary>
        /// Checks the 24 orderings of the four attributes one by one and writes the labels of the
        /// matching one into TB_COMM0..TB_COMM3 from the top slot down. Each condition is a plain
        /// AND of three IsChecked values, written as a conditional that yields 1 or 0 and is
        /// compared with 0. If nothing matches, for example while a group has no checked button,
        /// the boxes keep their previous text.
        /// </summary>
        private void OrderOfComments()
        {
            // Slot 3 is implied. With SYSNAME, POWER and LOCATION chosen, the remaining IP label
            // goes to TB_COMM3.
            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._sys;
                this.TB_COMM1.Text = this._pow;
                this.TB_COMM2.Text = this._loc;
                this.TB_COMM3.Text = this._ip;
            }
            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._sys;
                this.TB_COMM1.Text = this._pow;
                this.TB_COMM2.Text = this._ip;
                this.TB_COMM3.Text = this._loc;
            }
            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._sys;
                this.TB_COMM1.Text = this._loc;
                this.TB_COMM2.Text = this._pow;
                this.TB_COMM3.Text = this._ip;
            }
            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._sys;
                this.TB_COMM1.Text = this._loc;
                this.TB_COMM2.Text = this._ip;
                this.TB_COMM3.Text = this._pow;
            }
            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._sys;
                this.TB_COMM1.Text = this._ip;
                this.TB_COMM2.Text = this._pow;
                this.TB_COMM3.Text = this._loc;
            }
            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._sys;
                this.TB_COMM1.Text = this._ip;
                this.TB_COMM2.Text = this._loc;
                this.TB_COMM3.Text = this._pow;
            }
            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._pow;
                this.TB_COMM1.Text = this._sys;
                this.TB_COMM2.Text = this._loc;
                this.TB_COMM3.Text = this._ip;
            }
            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._pow;
                this.TB_COMM1.Text = this._sys;
                this.TB_COMM2.Text = this._ip;
                this.TB_COMM3.Text = this._loc;
            }
            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._pow;
                this.TB_COMM1.Text = this._loc;
                this.TB_COMM2.Text = this._sys;
                this.TB_COMM3.Text = this._ip;
            }
            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._pow;
                this.TB_COMM1.Text = this._loc;
                this.TB_COMM2.Text = this._ip;
                this.TB_COMM3.Text = this._sys;
            }
            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._pow;
                this.TB_COMM1.Text = this._ip;
                this.TB_COMM2.Text = this._sys;
                this.TB_COMM3.Text = this._loc;
            }
            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._pow;
                this.TB_COMM1.Text = this._ip;
                this.TB_COMM2.Text = this._loc;
                this.TB_COMM3.Text = this._sys;
            }
            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._loc;
                this.TB_COMM1.Text = this._sys;
                this.TB_COMM2.Text = this._pow;
                this.TB_COMM3.Text = this._ip;
            }
            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._loc;
                this.TB_COMM1.Text = this._sys;
                this.TB_COMM2.Text = this._ip;
                this.TB_COMM3.Text = this._pow;
            }
            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._loc;
                this.TB_COMM1.Text = this._pow;
                this.TB_COMM2.Text = this._sys;
                this.TB_COMM3.Text = this._ip;
            }
            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._loc;
                this.TB_COMM1.Text = this._pow;
                this.TB_COMM2.Text = this._ip;
                this.TB_COMM3.Text = this._sys;
            }
            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._loc;
                this.TB_COMM1.Text = this._ip;
                this.TB_COMM2.Text = this._sys;
                this.TB_COMM3.Text = this._pow;
            }
            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._loc;
                this.TB_COMM1.Text = this._ip;
                this.TB_COMM2.Text = this._pow;
                this.TB_COMM3.Text = this._sys;
            }
            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._ip;
                this.TB_COMM1.Text = this._sys;
                this.TB_COMM2.Text = this._pow;
                this.TB_COMM3.Text = this._loc;
            }
            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._ip;
                this.TB_COMM1.Text = this._sys;
                this.TB_COMM2.Text = this._loc;
                this.TB_COMM3.Text = this._pow;
            }
            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._ip;
                this.TB_COMM1.Text = this._pow;
                this.TB_COMM2.Text = this._sys;
                this.TB_COMM3.Text = this._loc;
            }
            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._ip;
                this.TB_COMM1.Text = this._pow;
                this.TB_COMM2.Text = this._loc;
                this.TB_COMM3.Text = this._sys;
            }
            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
            {
                this.TB_COMM0.Text = this._ip;
                this.TB_COMM1.Text = this._loc;
                this.TB_COMM2.Text = this._sys;
                this.TB_COMM3.Text = this._pow;
            }
            // The last ordering is written as an inverted test with an early return. It matches
            // IP, LOCATION, POWER and leaves SYSNAME for slot 3.
            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) == 0)
                return;
            this.TB_COMM0.Text = this._ip;
            this.TB_COMM1.Text = this._loc;
            this.TB_COMM2.Text = this._pow;
            this.TB_COMM3.Text = this._sys;
        }

        /// <summary>
        /// Rearranges the attributes of every qualifying selected block in a single transaction. It
        /// then runs the optional definition-level steps chosen by the checkboxes, closes the
        /// window and regenerates the drawing.
        /// </summary>
        private void BTN_Move_Comments_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden before the drawing is accessed. If there is no active document,
            // the method returns at this point without closing the window.
            this.Hide();
            Bricscad.ApplicationServices.Document mdiActiveDocument = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (mdiActiveDocument == null)
                return;
            Teigha.DatabaseServices.Database database = mdiActiveDocument.Database;
            Bricscad.EditorInput.Editor editor = mdiActiveDocument.Editor;
            // The document lock covers both the move transaction and the optional steps that
            // follow. Those steps lock the same document again and start their own transactions
            // after this one has committed.
            using (mdiActiveDocument.LockDocument())
            {
                using (Teigha.DatabaseServices.Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    foreach (Teigha.DatabaseServices.ObjectId acObjId in this._acObjIdColl)
                    {
                        // The block reference is opened for write because SetNewComm changes its
                        // attribute references, which are opened ForWrite through the same
                        // transaction.
                        Teigha.DatabaseServices.BlockReference blockReference = transaction.GetObject(acObjId, Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.BlockReference;
                        this._Xtemp = blockReference.Position.X;
                        Teigha.DatabaseServices.AttributeCollection attributeCollection = blockReference.AttributeCollection;
                        // Clearing the flags and attRef_SYS for each block means that tags found
                        // on the previous block cannot satisfy the check after the scan.
                        this.rvs1_temp = false;
                        this.rvs2_temp = false;
                        this.rvs3_temp = false;
                        this.rvs4_temp = false;
                        this.rvs5_temp = false;
                        this.attRef_SYS = null;
                        // Tags are compared case-sensitively. If a tag occurs twice, the later
                        // attribute overwrites the stored reference and Y value. RACK must match
                        // exactly, but FRAME may appear anywhere in the tag, so a tag such as
                        // FRAME2 also sets rvs5_temp.
                        foreach (Teigha.DatabaseServices.ObjectId objectId in attributeCollection)
                        {
                            if (transaction.GetObject(objectId, Teigha.DatabaseServices.OpenMode.ForWrite) is Teigha.DatabaseServices.AttributeReference attributeReference)
                            {
                                if (attributeReference.Tag.Equals("POWER"))
                                {
                                    this.rvs1_temp = true;
                                    this._Ytemp[1] = attributeReference.AlignmentPoint.Y;
                                    this.attRef_POW = attributeReference;
                                }
                                if (attributeReference.Tag.Equals("LOCATION"))
                                {
                                    this.rvs2_temp = true;
                                    this._Ytemp[2] = attributeReference.AlignmentPoint.Y;
                                    this.attRef_LOC = attributeReference;
                                }
                                if (attributeReference.Tag.Equals("IP"))
                                {
                                    this.rvs3_temp = true;
                                    this._Ytemp[3] = attributeReference.AlignmentPoint.Y;
                                    this.attRef_IP = attributeReference;
                                }
                                if (attributeReference.Tag.Equals("SYSNAME"))
                                {
                                    this._Ytemp[0] = attributeReference.AlignmentPoint.Y;
                                    this.attRef_SYS = attributeReference;
                                }
                                if (attributeReference.Tag.Equals("RACK"))
                                    this.rvs4_temp = true;
                                if (attributeReference.Tag.Contains("FRAME"))
                                    this.rvs5_temp = true;
                            }
                        }
                        // Only symbols that have SYSNAME, POWER, LOCATION and IP, and have neither
                        // RACK nor any FRAME tag, are rearranged. Other selected symbols are still
                        // opened but are left unchanged.
                        if (this.attRef_SYS != null && this.rvs1_temp && this.rvs2_temp && this.rvs3_temp && !this.rvs4_temp && !this.rvs5_temp)
                        {
                            // The sort is valid because the check above guarantees that all four
                            // entries were written in this pass. Example: SYSNAME 10, POWER 6,
                            // LOCATION 2, IP -2 sorts to [-2, 2, 6, 10]. With the order IP,
                            // SYSNAME, POWER, LOCATION, IP moves to 10, SYSNAME to 6, POWER to 2
                            // and LOCATION to -2. The existing positions are reused; only their
                            // assignment changes.
                            Array.Sort<double>(this._Ytemp);
                            // These are the same 24 tests as in OrderOfComments, passing the
                            // references in slot order. The argument order must stay in step with
                            // the labels written there, or the preview and the drawing would
                            // disagree.
                            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_SYS, this.attRef_POW, this.attRef_LOC, this.attRef_IP);
                            }
                            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_SYS, this.attRef_POW, this.attRef_IP, this.attRef_LOC);
                            }
                            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_SYS, this.attRef_LOC, this.attRef_POW, this.attRef_IP);
                            }
                            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_SYS, this.attRef_LOC, this.attRef_IP, this.attRef_POW);
                            }
                            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_SYS, this.attRef_IP, this.attRef_POW, this.attRef_LOC);
                            }
                            if ((this.RB_Comm0_Sysname.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_SYS, this.attRef_IP, this.attRef_LOC, this.attRef_POW);
                            }
                            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_POW, this.attRef_SYS, this.attRef_LOC, this.attRef_IP);
                            }
                            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_POW, this.attRef_SYS, this.attRef_IP, this.attRef_LOC);
                            }
                            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_POW, this.attRef_LOC, this.attRef_SYS, this.attRef_IP);
                            }
                            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_POW, this.attRef_LOC, this.attRef_IP, this.attRef_SYS);
                            }
                            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_POW, this.attRef_IP, this.attRef_SYS, this.attRef_LOC);
                            }
                            if ((this.RB_Comm0_Power.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_POW, this.attRef_IP, this.attRef_LOC, this.attRef_SYS);
                            }
                            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_LOC, this.attRef_SYS, this.attRef_POW, this.attRef_IP);
                            }
                            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_LOC, this.attRef_SYS, this.attRef_IP, this.attRef_POW);
                            }
                            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_LOC, this.attRef_POW, this.attRef_SYS, this.attRef_IP);
                            }
                            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_IP.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_LOC, this.attRef_POW, this.attRef_IP, this.attRef_SYS);
                            }
                            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_LOC, this.attRef_IP, this.attRef_SYS, this.attRef_POW);
                            }
                            if ((this.RB_Comm0_Location.IsChecked.GetValueOrDefault() && this.RB_Comm1_IP.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_LOC, this.attRef_IP, this.attRef_POW, this.attRef_SYS);
                            }
                            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_IP, this.attRef_SYS, this.attRef_POW, this.attRef_LOC);
                            }
                            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Sysname.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_IP, this.attRef_SYS, this.attRef_LOC, this.attRef_POW);
                            }
                            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Location.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_IP, this.attRef_POW, this.attRef_LOC, this.attRef_SYS);
                            }
                            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Power.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_IP, this.attRef_POW, this.attRef_SYS, this.attRef_LOC);
                            }
                            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Sysname.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_IP, this.attRef_LOC, this.attRef_SYS, this.attRef_POW);
                            }
                            if ((this.RB_Comm0_IP.IsChecked.GetValueOrDefault() && this.RB_Comm1_Location.IsChecked.GetValueOrDefault() ? (this.RB_Comm2_Power.IsChecked.GetValueOrDefault() ? 1 : 0) : 0) != 0)
                            {
                                this.SetNewComm(this.attRef_IP, this.attRef_LOC, this.attRef_POW, this.attRef_SYS);
                            }
                        }
                    }
                    // One commit covers every block in the loop. If an exception leaves the using
                    // block before this line, disposing the uncommitted transaction discards all
                    // the attribute moves.
                    transaction.Commit();
                }
                // These steps run after the commit and see its changes. SetVisibleAttribute flips
                // a flag rather than setting it, and the checkbox click handlers also call it, so
                // each call reverses the state left by the previous one.
                if (this.ManufacturerVisibilityCheckBox.IsChecked.GetValueOrDefault())
                    this.SetVisibleAttribute("MANUFACTURER");
                if (this.ModelVisibilityCheckBox.IsChecked.GetValueOrDefault())
                    this.SetVisibleAttribute("MODEL");
                if (this.CornersVisibilityCheckBox.IsChecked.GetValueOrDefault())
                    this.RoundCorners();
                // Close runs while the document is still locked. The regeneration below runs after
                // the lock has been released.
                this.Close();
            }
            // Regen, UpdateScreen and Regen again redraw the drawing so the moved attributes and
            // any edited block definitions are shown.
            editor.Regen();
            editor.UpdateScreen();
            editor.Regen();
        }

        /// <summary>
        /// Places the four references from top to bottom at the sorted Y values, all at _Xtemp and
        /// Z 0. The top slot gets text height 2.5 and the others 2.0. Each reference's Invisible
        /// flag is copied from its slot's Hidden checkbox, so unticking a box makes that attribute
        /// visible again. The method depends on _Xtemp and on _Ytemp having been sorted in the
        /// caller's current pass.
        /// </summary>
        private void SetNewComm(
            Teigha.DatabaseServices.AttributeReference commREF0,
            Teigha.DatabaseServices.AttributeReference commREF1,
            Teigha.DatabaseServices.AttributeReference commREF2,
            Teigha.DatabaseServices.AttributeReference commREF3)
        {
            commREF0.AlignmentPoint = new Teigha.Geometry.Point3d(this._Xtemp, this._Ytemp[3], 0.0);
            commREF0.Height = 2.5;
            commREF1.AlignmentPoint = new Teigha.Geometry.Point3d(this._Xtemp, this._Ytemp[2], 0.0);
            commREF1.Height = 2.0;
            commREF2.AlignmentPoint = new Teigha.Geometry.Point3d(this._Xtemp, this._Ytemp[1], 0.0);
            commREF2.Height = 2.0;
            commREF3.AlignmentPoint = new Teigha.Geometry.Point3d(this._Xtemp, this._Ytemp[0], 0.0);
            commREF3.Height = 2.0;
            if (this.ChB_Comm0_Hidden.IsChecked.GetValueOrDefault())
                commREF0.Invisible = true;
            else
                commREF0.Invisible = false;
            if (this.ChB_Comm1_Hidden.IsChecked.GetValueOrDefault())
                commREF1.Invisible = true;
            else
                commREF1.Invisible = false;
            if (this.ChB_Comm2_Hidden.IsChecked.GetValueOrDefault())
                commREF2.Invisible = true;
            else
                commREF2.Invisible = false;
            if (this.ChB_Comm3_Hidden.IsChecked.GetValueOrDefault())
                commREF3.Invisible = true;
            else
                commREF3.Invisible = false;
        }

        /// <summary>
        /// Flips MANUFACTURER in the block definitions on every click, whichever way the checkbox
        /// changes, without waiting for the move button.
        /// </summary>
        private void ManufacturerVisibilityCheckBox_Click(object sender, RoutedEventArgs e) => this.SetVisibleAttribute("MANUFACTURER");

        /// <summary>
        /// Flips the Invisible flag of the named attribute definition in the block definition, not
        /// on the reference. Every insertion of that block is affected. Each block definition is
        /// flipped once, however many of its references are selected.
        /// </summary>
        private void SetVisibleAttribute(string Tag)
        {
            Bricscad.ApplicationServices.Document mdiActiveDocument = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (mdiActiveDocument == null)
                return;
            Teigha.DatabaseServices.Database database = mdiActiveDocument.Database;
            using (mdiActiveDocument.LockDocument())
            {
                using (Teigha.DatabaseServices.Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    System.Collections.Generic.HashSet<Teigha.DatabaseServices.ObjectId> flippedBlocks = new System.Collections.Generic.HashSet<Teigha.DatabaseServices.ObjectId>();
                    foreach (Teigha.DatabaseServices.ObjectId acObjId in this._acObjIdColl)
                    {
                        // Ids whose runtime class name is not AcDbBlockReference are skipped. The
                        // double negation is equivalent to a plain equality test.
                        if (!(acObjId.ObjectClass.Name != "AcDbBlockReference"))
                        {
                            Teigha.DatabaseServices.BlockReference blockReference = (Teigha.DatabaseServices.BlockReference)transaction.GetObject(acObjId, Teigha.DatabaseServices.OpenMode.ForRead);
                            Teigha.DatabaseServices.ObjectId blockTableRecord1 = blockReference.BlockTableRecord;
                            // The definition is opened for write before the set test, so it is
                            // opened this way even for a definition that was already handled.
                            Teigha.DatabaseServices.BlockTableRecord blockTableRecord2 = (Teigha.DatabaseServices.BlockTableRecord)transaction.GetObject(blockTableRecord1, Teigha.DatabaseServices.OpenMode.ForWrite);
                            // HashSet.Add returns false for a definition already seen, so a second
                            // reference to the same block cannot flip the flag back. Blocks
                            // without attribute definitions are never added to the set.
                            if (blockTableRecord2.HasAttributeDefinitions && flippedBlocks.Add(blockTableRecord1))
                            {
                                foreach (Teigha.DatabaseServices.ObjectId objectId2 in blockTableRecord2)
                                {
                                    // The tag comparison is case-sensitive. The break stops at the
                                    // first matching attribute definition, so a duplicate tag in
                                    // the same block is left unchanged.
                                    if (transaction.GetObject(objectId2, Teigha.DatabaseServices.OpenMode.ForWrite) is Teigha.DatabaseServices.AttributeDefinition attributeDefinition && attributeDefinition.Tag == Tag)
                                    {
                                        if (attributeDefinition.Invisible)
                                            attributeDefinition.Invisible = false;
                                        else
                                            attributeDefinition.Invisible = true;
                                        break;
                                    }
                                }
                            }
                            // Every block reference is marked as graphically modified, including
                            // repeat references to a definition already handled, so that each one
                            // redraws with the changed definition.
                            blockReference.RecordGraphicsModified(true);
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Flips MODEL in the block definitions on every click, the same way the manufacturer
        /// checkbox does.
        /// </summary>
        private void ModelVisibilityCheckBox_Click(object sender, RoutedEventArgs e) => this.SetVisibleAttribute("MODEL");

        /// <summary>
        /// Fillets pairs of lines inside each selected block's definition with radius 2.0. Because
        /// the definition is edited, every insertion of the same block changes. Each definition is
        /// filleted once, however many of its references are selected. Blocks without attribute
        /// definitions are skipped.
        /// </summary>
        private void RoundCorners()
        {
            Bricscad.ApplicationServices.Document mdiActiveDocument = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (mdiActiveDocument == null)
                return;
            Teigha.DatabaseServices.Database database = mdiActiveDocument.Database;
            using (mdiActiveDocument.LockDocument())
            {
                using (Teigha.DatabaseServices.Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    System.Collections.Generic.HashSet<Teigha.DatabaseServices.ObjectId> filletedBlocks = new System.Collections.Generic.HashSet<Teigha.DatabaseServices.ObjectId>();
                    foreach (Teigha.DatabaseServices.ObjectId acObjId in this._acObjIdColl)
                    {
                        if (!(acObjId.ObjectClass.Name != "AcDbBlockReference"))
                        {
                            Teigha.DatabaseServices.BlockReference blockReference = (Teigha.DatabaseServices.BlockReference)transaction.GetObject(acObjId, Teigha.DatabaseServices.OpenMode.ForRead);
                            Teigha.DatabaseServices.ObjectId blockTableRecord1 = blockReference.BlockTableRecord;
                            if (transaction.GetObject(blockTableRecord1, Teigha.DatabaseServices.OpenMode.ForWrite) is Teigha.DatabaseServices.BlockTableRecord blockTableRecord2 && blockTableRecord2.HasAttributeDefinitions && filletedBlocks.Add(blockTableRecord1))
                            {
                                // Lines of exactly length 6.0 are left out of the fillet set. The
                                // comparison is exact, so a line measuring 6.0000001 is still
                                // included.
                                System.Collections.Generic.List<Teigha.DatabaseServices.Line> lineList = new System.Collections.Generic.List<Teigha.DatabaseServices.Line>();
                                // The lines are gathered into a list first, and the pair loops
                                // then run over this fixed list instead of over the definition's
                                // live contents.
                                foreach (Teigha.DatabaseServices.ObjectId objectId2 in blockTableRecord2)
                                {
                                    if (transaction.GetObject(objectId2, Teigha.DatabaseServices.OpenMode.ForWrite) is Teigha.DatabaseServices.Line line && line.Length != 6.0)
                                        lineList.Add(line);
                                }
                                // Every pair of lines is filleted once.
                                for (int index1 = 0; index1 < lineList.Count; ++index1)
                                {
                                    // j starts after i, so each unordered pair is passed once.
                                    // With 4 lines the calls are (0,1), (0,2), (0,3), (1,2), (1,3)
                                    // and (2,3): six in all, or n(n-1)/2 in general.
                                    for (int index2 = index1 + 1; index2 < lineList.Count; ++index2)
                                    {
                                        Teigha.DatabaseServices.Line firstLine = lineList[index1];
                                        Teigha.DatabaseServices.Line secondLine = lineList[index2];
                                        // The definition record, database and this open
                                        // transaction are passed along, and the radius of 2.0 is
                                        // fixed here.
                                        SurroundingClass.FilletTwoLines(firstLine, secondLine, 2.0, database, blockTableRecord2, transaction);
                                    }
                                }
                            }
                            // Every reference is marked as modified, including repeats of a
                            // definition that was already filleted, so each one redraws.
                            blockReference.RecordGraphicsModified(true);
                        }
                    }
                    // A single commit applies the fillets of every definition touched in this
                    // pass.
                    transaction.Commit();
                }
            }
        }
    }
}
