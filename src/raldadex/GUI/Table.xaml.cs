/*
 * A WPF window lets the user choose which item categories and grid columns go into a drawing
 * table, keeps those choices in application settings, and then builds a Teigha Table entity that
 * the user drags into model space. The constructor restores the saved column display order and
 * category checkboxes. Each column checkbox handler saves its on/off flag as soon as it is
 * clicked. The table button saves the current order and choices, collects headers sorted by
 * on-screen position and calls DrawTable, which fills a string grid, sizes and scales the table,
 * runs the jig and commits the entity. Two binding converters in the same file scale a number by
 * 0.8 and invert a boolean.
 */
using Bricscad.ApplicationServices;
using raldadex.Classes;
using raldadex.JIG;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Properties = ixsato.Properties;

namespace raldadex.GUI
{
    /// <summary>
    /// Interaction logic for Table.xaml
    /// </summary>
    public partial class Table : Window
    {
        private double _entityHeight;
        BrivoTo vm;
        /// <summary>
        /// Cleared and refilled by TableBTN_Click on each run, sorted by display position, then
        /// read by DrawTable.
        /// </summary>
        List<GalririoItemHeader> _headers = new List<GalririoItemHeader>();
        /// <summary>
        /// Set once in the constructor. DrawTable scales the finished table so that its height
        /// becomes a quarter of this value.
        /// </summary>
        private double _maxHeight = 0;


        public Table()
        {
            InitializeComponent();

            vm = new BrivoTo();
            SelectedItemsDataGrid.DataContext = vm;
            // Each recognised column gets its saved DisplayIndex before the category boxes are set
            // from their saved flags.
            LoadColumnOrder();
            LoadExportCheckboxes();
            ExportColumnNamesCheckBox.IsChecked = Properties.Settings.Default._exportColumnHeaders;

            _maxHeight = vm.getHeight();
        }

        /// <summary>
        /// The same six flags are written back by SaveExportCheckboxes. GetWhatToExport reads these
        /// boxes when the table is drawn.
        /// </summary>
        private void LoadExportCheckboxes()
        {
            RacksShowCheckBoxes.IsChecked = Properties.Settings.Default._rackExport;
            DevicesShowCheckBoxes.IsChecked = Properties.Settings.Default._deviceExport;
            PatchPanelsShowCheckBoxes.IsChecked = Properties.Settings.Default._patchExport;
            TerminationPanelsShowCheckBoxes.IsChecked = Properties.Settings.Default._termExport;
            HardOptionsShowCheckBoxes.IsChecked = Properties.Settings.Default._hardExport;
            SoftOptionsShowCheckBoxes.IsChecked = Properties.Settings.Default._softExport;

        }

        /// <summary>
        /// Sets the data grid col order to what is saved in properties
        /// </summary>
        private void LoadColumnOrder()
        {
            // Columns are matched by header text, so a header renamed in the XAML must also be
            // renamed here, in SaveColumnOrder and in TableBTN_Click. Setting DisplayIndex outside
            // 0 to Columns.Count - 1 throws in WPF, and a null Header throws on ToString. The
            // catch skips that column, which keeps its current place.
            for (int i = 0; i < SelectedItemsDataGrid.Columns.Count; i++)
            {
                try
                {
                    string d = SelectedItemsDataGrid.Columns[i].Header.ToString();
                    if (d == "Type") SelectedItemsDataGrid.Columns[i].DisplayIndex = Properties.Settings.Default._typePosition;
                    else if (d == "Sysname") SelectedItemsDataGrid.Columns[i].DisplayIndex = Properties.Settings.Default._sysnamePosition;
                    else if (d == "Model") SelectedItemsDataGrid.Columns[i].DisplayIndex = Properties.Settings.Default._modelPosition;
                    else if (d == "Location") SelectedItemsDataGrid.Columns[i].DisplayIndex = Properties.Settings.Default._locationPosition;
                    else if (d == "IP") SelectedItemsDataGrid.Columns[i].DisplayIndex = Properties.Settings.Default._ipPosition;
                    else if (d == "Power") SelectedItemsDataGrid.Columns[i].DisplayIndex = Properties.Settings.Default._powerPosition;
                    else if (d == "Description") SelectedItemsDataGrid.Columns[i].DisplayIndex = Properties.Settings.Default._descriptionPosition;
                    else if (d == "Quantity") SelectedItemsDataGrid.Columns[i].DisplayIndex = Properties.Settings.Default._quantityPosition;
                }
                catch (Exception e)
                {

                }
            }
        }

        /// <summary>
        /// Saves the checkboxes for export in the properties
        /// </summary>
        private void SaveExportCheckboxes()
        {
            // Reads .Value, so each box must hold true or false here; a null (indeterminate) state
            // would throw.
            Properties.Settings.Default._rackExport = RacksShowCheckBoxes.IsChecked.Value;
            Properties.Settings.Default._deviceExport = DevicesShowCheckBoxes.IsChecked.Value;
            Properties.Settings.Default._patchExport = PatchPanelsShowCheckBoxes.IsChecked.Value;
            Properties.Settings.Default._termExport = TerminationPanelsShowCheckBoxes.IsChecked.Value;
            Properties.Settings.Default._hardExport = HardOptionsShowCheckBoxes.IsChecked.Value;
            Properties.Settings.Default._softExport = SoftOptionsShowCheckBoxes.IsChecked.Value;

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Saves the order of the datagrid columns in the properties
        /// </summary>
        private void SaveColumnOrder()
        {
            // Stores each known column's current on-screen DisplayIndex, which is what
            // LoadColumnOrder reads back on the next opening.
            for (int i = 0; i < SelectedItemsDataGrid.Columns.Count; i++)
            {
                string d = SelectedItemsDataGrid.Columns[i].Header.ToString();
                if (d == "Type") Properties.Settings.Default._typePosition = SelectedItemsDataGrid.Columns[i].DisplayIndex;
                else if (d == "Sysname") Properties.Settings.Default._sysnamePosition = SelectedItemsDataGrid.Columns[i].DisplayIndex;
                else if (d == "Model") Properties.Settings.Default._modelPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex;
                else if (d == "Location") Properties.Settings.Default._locationPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex;
                else if (d == "IP") Properties.Settings.Default._ipPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex;
                else if (d == "Power") Properties.Settings.Default._powerPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex;
                else if (d == "Description") Properties.Settings.Default._descriptionPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex;
                else if (d == "Quantity") Properties.Settings.Default._quantityPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex;
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The returned strings must equal GalririoItem.Type values exactly, because DrawTable
        /// filters with categories.Contains(x.Type). For example, ticking Racks and Devices gives
        /// ["Rack", "Device"].
        /// </summary>
        private List<string> GetWhatToExport()
        {
            List<string> l = new List<string>();
            // Returns the type names of the ticked categories.
            if (RacksShowCheckBoxes.IsChecked.GetValueOrDefault()) l.Add("Rack");
            if (DevicesShowCheckBoxes.IsChecked.GetValueOrDefault()) l.Add("Device");
            if (PatchPanelsShowCheckBoxes.IsChecked.GetValueOrDefault()) l.Add("Patch Panel");
            if (TerminationPanelsShowCheckBoxes.IsChecked.GetValueOrDefault()) l.Add("Termination Panel");
            if (HardOptionsShowCheckBoxes.IsChecked.GetValueOrDefault()) l.Add("Hard Option");
            if (SoftOptionsShowCheckBoxes.IsChecked.GetValueOrDefault()) l.Add("Soft Option");


            return l;
        }

        /// <summary>
        /// Saves the settings, collects the headers from the datagrid columns ordered by their position, draws the table and closes down.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TableBTN_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden before drawing and closed only after DrawTable returns. The
            // drag in the drawing therefore runs with the window out of view, while its controls
            // can still be read.
            Hide();
            SaveColumnOrder();
            SaveExportCheckboxes();
            Properties.Settings.Default._exportColumnHeaders = ExportColumnNamesCheckBox.IsChecked.Value;
            Properties.Settings.Default.Save();
            // Cleared so that a second click does not append a second set of headers.
            _headers.Clear();
            for (int i = 0; i < SelectedItemsDataGrid.Columns.Count; i++)
            {
                // DisplayIndex is the on-screen order after any user dragging, not the column's
                // index in Columns.
                int position = SelectedItemsDataGrid.Columns[i].DisplayIndex;
                string header = SelectedItemsDataGrid.Columns[i].Header.ToString();

                // The third argument is the saved per-column flag that the *HeaderCheckbox_Click
                // handlers write. DrawTable keeps only the headers whose HeaderUsage is true.
                if (header == "Type") _headers.Add(new GalririoItemHeader(position, header, Properties.Settings.Default._type));
                else if (header == "Sysname") _headers.Add(new GalririoItemHeader(position, header, Properties.Settings.Default._sysname));
                else if (header == "Model") _headers.Add(new GalririoItemHeader(position, header, Properties.Settings.Default._model));
                else if (header == "Location") _headers.Add(new GalririoItemHeader(position, header, Properties.Settings.Default._location));
                else if (header == "IP") _headers.Add(new GalririoItemHeader(position, header, Properties.Settings.Default._ip));
                else if (header == "Power") _headers.Add(new GalririoItemHeader(position, header, Properties.Settings.Default._power));
                else if (header == "Description") _headers.Add(new GalririoItemHeader(position, header, Properties.Settings.Default._description));
                else if (header == "Quantity") _headers.Add(new GalririoItemHeader(position, header, Properties.Settings.Default._quantity));

            }
            // Sorting by position makes the table columns follow the screen order. For example,
            // Model at 0, Quantity at 1 and Type at 2 gives Model, Quantity, Type.
            _headers = _headers.OrderBy(x => x.HeaderPosition).ToList();
            DrawTable();
            Close();
        }

        /// <summary>
        /// Returns the longest text length in one column over every row, the header row included.
        /// DrawTable turns it into a width of 1.7 × length + 10, so a longest entry of 12
        /// characters gives 30.4.
        /// </summary>
        private double GetWidth(int column, string[,] str)
        {
            int l = 0;

            for (int i = 0; i < str.GetLength(0); i++)
            {
                string a = str[i, column];
                if (a.Length > l) l = a.Length;
            }

            return l;
        }

        /// <summary>
        /// Only the text before the first space is parsed, with invariant culture and thousands
        /// separators allowed. "1,200 W" gives 1200. Null or unparsable text gives 0, so one bad
        /// entry adds nothing to a sum instead of throwing.
        /// </summary>
        private static double ParsePower(string power)
        {
            double value;
            if (power != null && double.TryParse(power.Split(' ')[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value)) return value;
            return 0;
        }

        /// <summary>
        /// Creates a table and fills it with the data from vm. Drags the table into dwg and adds it to modelspace
        /// </summary>
        private void DrawTable()
        {
            // With no active drawing, the method returns without drawing, and the caller still
            // closes the window.
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Database db = doc.Database;
            var ed = doc.Editor;

            // Only columns switched on are output, in the order set by the sort in TableBTN_Click.
            List<GalririoItemHeader> headers = _headers.Where(x => x.HeaderUsage).ToList();
            List<string> categories = GetWhatToExport();
            ObservableCollection<GalririoItem> itemsToExport = new ObservableCollection<GalririoItem>(vm.GalririoItems.Where(x => categories.Contains(x.Type)));

            Teigha.DatabaseServices.Table tab = new Teigha.DatabaseServices.Table();
            tab.TableStyle = db.Tablestyle;


            // extraRows sizes the table. extraRows2 starts with the same value and then serves as
            // the running row index while filling strings. Data therefore begins on row 1 when a
            // header row is written and on row 0 otherwise.
            int extraRows = ExportColumnNamesCheckBox.IsChecked.GetValueOrDefault() ? 1 : 0;
            int extraRows2 = ExportColumnNamesCheckBox.IsChecked.GetValueOrDefault() ? 1 : 0;

            ObservableCollection<GalririoItem> c;

            // Only an explicit false lists items one per row; true or an indeterminate null goes
            // to the summed branch.
            if (SumCheckBox.IsChecked == false) c = itemsToExport;
            else
            {
                // Items are grouped by Model, one row per group, even when items of different Type
                // share a model. Type and Description come from the first item, and Sysname, IP
                // and Location are blanked. Quantity values are converted with Convert.ToInt32 and
                // summed, and non-numeric text throws out of DrawTable. Power is summed only for
                // Device groups, so "100 W" and "150 W" give "250 W". Groups with an empty model
                // move to the end; OrderBy is stable, so the others keep first-seen order.
                var cc = itemsToExport.GroupBy(x => x.Model)
                    .Select(cl => new GalririoItem
                    {
                        Type = cl.First().Type,
                        Sysname = "",
                        IP = "",
                        Power = cl.First().Type == "Device" ? cl.Sum(it => ParsePower(it.Power)).ToString() + " W" : "",
                        Location = "",
                        Model = cl.First().Model,
                        Quantity = cl.Sum(it => Convert.ToInt32(it.Quantity)).ToString(),
                        Description = cl.First().Description

                    }).OrderBy(x => string.IsNullOrEmpty(x.Model)).ToList();
                c = new ObservableCollection<GalririoItem>(cc);
            }

            // Table rows are the item rows plus the optional header row.
            tab.NumRows = c.Count + extraRows;
            tab.NumColumns = headers.Count;
            tab.SetRowHeight(3);
            tab.SetTextHeight(2, 1);

            // Mirrors the table cell grid: one row per table row and one column per kept header.
            string[,] strings = new string[c.Count + extraRows2, headers.Count];

            if (ExportColumnNamesCheckBox.IsChecked.GetValueOrDefault())
            {
                for (int i = 0; i < headers.Count; i++)
                {
                    // HeaderText serves both as the header cell text and, below, as the
                    // GalririoItem property name.
                    strings[0, i] = headers[i].HeaderText;
                }
            }

            foreach (var item in c)
            {
                for (int g = 0; g < headers.Count; g++)
                {
                    Type type = typeof(GalririoItem);
                    // Each header text is used as a property name of GalririoItem. A header with
                    // no matching property, or a null value, throws, and the catch leaves that
                    // cell empty.
                    PropertyInfo propertyInfo = type.GetProperty(headers[g].HeaderText);
                    try
                    {
                        strings[extraRows2, g] = propertyInfo.GetValue(item, null).ToString(); ;
                    }
                    catch (Exception e)
                    {
                        strings[extraRows2, g] = "";
                    }
                }
                // Advances to the next output row after each item.
                extraRows2++;
            }

            // Every cell gets its text, a text height of 2.5 and centred alignment. Each column's
            // width comes from GetWidth over the whole grid, so it fits the longest text in that
            // column, header included.
            for (int g = 0; g < c.Count + extraRows; g++)
            {
                for (int h = 0; h < headers.Count; h++)
                {
                    tab.SetColumnWidth(h, 1.7 * GetWidth(h, strings) + 10); ;
                    tab.SetTextHeight(g, h, 2.5);
                    tab.SetTextString(g, h, strings[g, h]);
                    tab.SetAlignment(g, h, CellAlignment.MiddleCenter);
                }
            }

            // Row 0 can come out merged across all columns from the table style's title row.
            // Unmerging keeps one cell per column there, so the header or first item row shows as
            // separate cells.
            var row0 = tab.Rows[0];
            if (row0.IsMerged.HasValue && row0.IsMerged.Value)
            {
                tab.UnmergeCells(row0);
            }

            // For example, _maxHeight 400 and a table height of 50 give a scale of 2, which makes
            // the table 100 high.
            double scale = _maxHeight / (4 * tab.Height);

            // Scaling about tab.Position keeps the table's insertion point fixed.
            tab.TransformBy(Matrix3d.Scaling(scale, tab.Position));
            // Recomputes the table layout after the text, size and scale changes.
            tab.GenerateLayout();

            // The document is locked for both the drag and the write to model space.
            using (doc.LockDocument())
            {
                TableJig tableJig = new TableJig(tab);
                // Any status other than OK, such as a cancel, leaves the table out of the drawing.
                var res = ed.Drag(tableJig);

                if (res.Status == Bricscad.EditorInput.PromptStatus.OK)
                {
                    using (Transaction tx = doc.TransactionManager.StartTransaction())
                    {
                        BlockTable bt;
                        // The block table is opened for read only to look up the model space
                        // record, which is opened for write.
                        bt = (BlockTable)tx.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);

                        BlockTableRecord btr;
                        btr = (BlockTableRecord)tx.GetObject(bt[BlockTableRecord.ModelSpace],
                            OpenMode.ForWrite);

                        // The entity appended and the one registered with the transaction must be
                        // the same object, so GetEntity has to return the same instance on each
                        // call.
                        btr.AppendEntity(tableJig.GetEntity());
                        tx.AddNewlyCreatedDBObject(tableJig.GetEntity(), true);
                        // Without Commit, disposing the transaction would roll back the append.
                        tx.Commit();
                    }

                }
            }
        }

        /// <summary>
        /// Each column handler writes its flag and saves at once, so the choice persists even if
        /// the window closes without drawing. TableBTN_Click reads these flags into the headers.
        /// </summary>
        private void TypeHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            // The cast requires the handler to be wired only to CheckBox controls.
            CheckBox ch = (CheckBox)sender;
            if (ch.IsChecked.GetValueOrDefault()) Properties.Settings.Default._type = true;
            else Properties.Settings.Default._type = false;
            Properties.Settings.Default.Save();

        }

        /// <summary>
        /// Same pattern as the Type handler, for the Sysname flag.
        /// </summary>
        private void SysnameHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox ch = (CheckBox)sender;
            if (ch.IsChecked.GetValueOrDefault()) Properties.Settings.Default._sysname = true;
            else Properties.Settings.Default._sysname = false;
            Properties.Settings.Default.Save();
        }

        private void ModelHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox ch = (CheckBox)sender;
            if (ch.IsChecked.GetValueOrDefault()) Properties.Settings.Default._model = true;
            else Properties.Settings.Default._model = false;
            Properties.Settings.Default.Save();
        }

        private void LocationHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox ch = (CheckBox)sender;
            if (ch.IsChecked.GetValueOrDefault()) Properties.Settings.Default._location = true;
            else Properties.Settings.Default._location = false;
            Properties.Settings.Default.Save();
        }

        private void IPHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox ch = (CheckBox)sender;
            if (ch.IsChecked.GetValueOrDefault()) Properties.Settings.Default._ip = true;
            else Properties.Settings.Default._ip = false;
            Properties.Settings.Default.Save();
        }

        private void PowerHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox ch = (CheckBox)sender;
            if (ch.IsChecked.GetValueOrDefault()) Properties.Settings.Default._power = true;
            else Properties.Settings.Default._power = false;
            Properties.Settings.Default.Save();
        }

        private void DescriptionHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox ch = (CheckBox)sender;
            if (ch.IsChecked.GetValueOrDefault()) Properties.Settings.Default._description = true;
            else Properties.Settings.Default._description = false;
            Properties.Settings.Default.Save();
        }

        private void QuantityHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox ch = (CheckBox)sender;
            if (ch.IsChecked.GetValueOrDefault()) Properties.Settings.Default._quantity = true;
            else Properties.Settings.Default._quantity = false;
            Properties.Settings.Default.Save();
        }
    }
    /// <summary>
    /// For bindings, Convert gives 80 % of the value rounded to an int, and ConvertBack divides by
    /// 0.8.
    /// </summary>
    public class PercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives 0 without parsing.
            if (value == null)
                return 0;

            string s = value.ToString();

            double h;
            int i = 0;
            try
            {
                h = System.Convert.ToDouble(s);
                // Convert.ToInt32 rounds half to even, so 12.5 gives 12 and 13.5 gives 14.
                i = System.Convert.ToInt32(h);
            }
            catch
            {
                s = s.Replace(".", ",");
                h = System.Convert.ToDouble(s);
                i = System.Convert.ToInt32(h);
            }

            // The cast truncates: 13 becomes 10.4 and then 10.
            int ii = (int)(i * 0.8);
            
            return ii;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parses integer text with invariant culture, divides by 0.8 and truncates, so 10
            // gives 12. A round trip is therefore not exact: 13 → 10 → 12.
            var convertedValue = (int)(Int32.Parse(value.ToString(), CultureInfo.InvariantCulture) / 0.8);
            return convertedValue;
        }
    }

    /// <summary>
    /// Flips a bool in both directions. A null or non-bool value throws on the cast.
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
