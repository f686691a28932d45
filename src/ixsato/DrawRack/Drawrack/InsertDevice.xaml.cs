/*
 * Fills the rack and view lists, then on Insert looks up the typed device's width, height, depth
 * and power in the library database and builds a BlockItself from them with the chosen rack, view
 * and unit. A lookup that throws shows a message and leaves the window open.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Xml;
using DrawRack;
using Scheme_Manager.BELDAVIOLight.DrawFreeLight;
using BlockItself = DrawRack.BlockItself;

namespace ixsato.DrawRack.Drawrack
{
    /// <summary>
    /// The palette's Insert Device window: one device from the library, by its sysname and its
    /// "Manufacturer Model", drawn in a view of a rack from the given unit upwards.
    /// </summary>
    public partial class InsertDevice : Window
    {
        public InsertDevice()
        {
            InitializeComponent();
            // Distinct runs before sorting, so a rack name that FindRacks returns several times is
            // listed once.
            CB_Rack.ItemsSource = ixsato.CommonMethods.CommonMethods.FindRacks().Select(x => x.RackName).Distinct().OrderBy(x => x).ToList();
            CB_View.ItemsSource = new List<string> { "FRONT", "REAR" };
            CB_View.SelectedIndex = 0;
        }

        private void BTN_Insert_Click(object sender, RoutedEventArgs e)
        {
            // If no rack is chosen, or the unit is not a whole number, the click ends silently.
            if (CB_Rack.SelectedItem == null || !int.TryParse(TB_Unit.Text, out int unit)) return;
            var model = ixsato.CommonMethods.CommonMethods.DivideFullModel(TB_Model.Text);
            string[] sizes;
            string power;
            try
            {
                // Both sides are upper-cased, so the match ignores case. The three sizes come back
                // as one text joined by '?', so "482?44?300" splits into three parts.
                sizes = DatabaseMethods.getInfoSQLite(model.Item1, "SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) = @manufacturer AND upper(Model) = @model",
                    new SQLiteParameter("@manufacturer", model.Item1.ToUpper()), new SQLiteParameter("@model", model.Item2.ToUpper())).Split('?');
                // The power value gets " W" appended, so "150" becomes "150 W".
                power = DatabaseMethods.getInfoSQLite(model.Item1, "SELECT Power from Full_Table WHERE upper(Manufacturer) = @manufacturer AND upper(Model) = @model",
                    new SQLiteParameter("@manufacturer", model.Item1.ToUpper()), new SQLiteParameter("@model", model.Item2.ToUpper())) + " W";
            }
            catch (Exception)
            {
                MessageBox.Show("\nThe device doesn't exist in your database");
                return;
            }
            Close();
            // The parts are passed height first, then width, then depth, each divided by ten: with
            // the example above this gives 4.4, 48.2 and 30.
            new BlockItself(XmlConvert.ToDouble(sizes[1]) / 10, XmlConvert.ToDouble(sizes[0]) / 10, XmlConvert.ToDouble(sizes[2]) / 10,
                TB_Model.Text, TB_Sysname.Text, "", power, CB_View.SelectedItem.ToString(), CB_Rack.SelectedItem.ToString(), "",
                0, unit, "SIDE", "Device", false, new List<string>(), new List<string>());
        }
    }
}
