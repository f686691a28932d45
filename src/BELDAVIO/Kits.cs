using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BELDAVIO.BELDAVIO.Excel;
using ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Kits;
using Device = Scheme_Manager.BELDAVIOLight.Additional.Device;

namespace BELDAVIO
{
    /// <summary>
    /// The kits window that the BELDAVIO window's "Submit kit" opens: the kits of an Excel sheet
    /// (laid out as the Excel tab reads it) are listed, and the chosen kit's devices are placed
    /// from the library.
    /// </summary>
    public class Kits : Window
    {
        private readonly ListBox _kitsListBox = new ListBox { Height = 200, Margin = new Thickness(2) };
        private readonly CheckBox _uniqueCheckBox = new CheckBox { Content = "Unique", Margin = new Thickness(2) };
        private Dictionary<string, List<ExcelItem>> _kits = new Dictionary<string, List<ExcelItem>>();

        public Kits()
        {
            Title = "Kits";
            Width = 300;
            SizeToContent = SizeToContent.Height;
            Button open = new Button { Content = "Open Excel", Margin = new Thickness(2) };
            open.Click += (s, e) =>
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
                if (dialog.ShowDialog() != true) return;
                _kits = KitList.Read(dialog.FileName);
                _kitsListBox.ItemsSource = _kits.Keys.ToList();
            };
            Button submit = new Button { Content = "Submit", Margin = new Thickness(2) };
            submit.Click += (s, e) =>
            {
                if (_kitsListBox.SelectedItem == null) return;
                Hide();
                KitList.Place(_kits[_kitsListBox.SelectedItem.ToString()], _uniqueCheckBox.IsChecked == true);
                Close();
            };
            StackPanel panel = new StackPanel();
            panel.Children.Add(open);
            panel.Children.Add(_kitsListBox);
            panel.Children.Add(_uniqueCheckBox);
            panel.Children.Add(submit);
            Content = panel;
        }
    }

    /// <summary>
    /// Kits in an Excel sheet, from row 2: a row with only column 1 names a kit; the rows after it
    /// are its devices, column 1 the manufacturer, column 2 the model and column 3 the quantity;
    /// a row with no model and a quantity is an addition to the kit, "Manufacturer Model" in
    /// column 1.
    /// </summary>
    public static class KitList
    {
        public static Dictionary<string, List<ExcelItem>> Read(string file)
        {
            Dictionary<string, List<ExcelItem>> kits = new Dictionary<string, List<ExcelItem>>();
            SpreadsheetLight.SLDocument sheet = new SpreadsheetLight.SLDocument(file);
            List<ExcelItem> kit = null;
            for (int row = 2; row <= sheet.GetWorksheetStatistics().EndRowIndex; row++)
            {
                string first = sheet.GetCellValueAsString(row, 1), model = sheet.GetCellValueAsString(row, 2), quantity = sheet.GetCellValueAsString(row, 3);
                if (model == "" && quantity == "")
                {
                    if (first != "") kits[first] = kit = new List<ExcelItem>();
                }
                else if (kit != null)
                    kit.Add(new ExcelItem { Model = model == "" ? first : first + " " + model, Quantity = quantity, State = model == "" ? "Additional to Kit" : "Kit" });
            }
            return kits;
        }

        /// <summary>
        /// Places each device of the kit that the library holds, with all its connectors and no
        /// options.
        /// </summary>
        public static void Place(List<ExcelItem> kit, bool checkUnique)
        {
            foreach (ExcelItem item in kit)
                Place(item.Model, null, null, null, item.Quantity, new List<string>(), checkUnique);
        }

        /// <summary>
        /// Places a device named "Manufacturer Model" from its library, quantity times, with the
        /// connectors of the given types and no options; a model the library lacks is passed over.
        /// </summary>
        public static void Place(string fullModel, string sysname, string location, string ip, string quantity, List<string> types, bool checkUnique)
        {
            string manufacturer = fullModel.Split(' ')[0];
            Device dv;
            try
            {
                dv = Additional.SQLite.GetDeviceInfo(manufacturer, "Full_Table", manufacturer, string.Join(" ", fullModel.Split(' ').Skip(1)));
            }
            catch (NullReferenceException)
            {
                return; // the library does not hold the model
            }
            if (dv.INs == null) return;
            if (!string.IsNullOrEmpty(sysname)) dv.Sysname = sysname;
            if (location != null)
            {
                dv.Location = location;
                dv.IP = ip;
            }
            dv.HardOptionsList = new List<string>();
            dv.SoftOptionsList = new List<string>();
            AutoCADLayers.AddLayers();
            new DrawDevice(types, dv, quantity, checkUnique);
        }
    }
}
