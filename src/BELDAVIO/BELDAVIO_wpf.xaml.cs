/*
 * Builds device blocks in the active Bricscad drawing from manufacturer libraries, which are
 * SQLite files kept as .xml in the shared library folder. Choosing a manufacturer lists its
 * tables, and choosing a table or typing a search lists models. Choosing a model loads it into _dv
 * and draws a preview. Submitting parses the device's connector strings with GetConnectors, sizes
 * the block with BlockHeight, builds the entities in BlockEntities, drags the new block into place
 * with a jig and adds its attributes. The static height, the static manufacturer, model and
 * Database, and _typeOfSignal are shared by these steps, so GetSelectedTypes and BlockHeight must
 * run before the values they set are read. The import tabs pass each unplaced row or symbol to
 * KitList.Place with that tab's own signal types.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using ChangeFilters;
using Scheme_Manager.BELDAVIOLight.Additional;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Change_In_Out = Scheme_Manager.Change_In_Out;
using ChangeVariable = Scheme_Manager.ChangeVariable;

namespace BELDAVIO
{
    public partial class BELDAVIO_wpf : System.Windows.Window
    {
        /// <summary>
        /// The device now chosen. Its INs stay null until a library record loads, and Preview and
        /// SubmitBTN_Click test for that. Its hard and soft option counters carry over between
        /// CreateBlock calls for the same record.
        /// </summary>
        private Device _dv = new Device();
        /// <summary>
        /// The signal codes and custom layers ticked on the main tab, rebuilt by GetSelectedTypes.
        /// GetConnectors reads it under the "Chosen" filter, so it must be refreshed before a block
        /// is built.
        /// </summary>
        private List<string> _typeOfSignal = new List<string>();
        /// <summary>
        /// Table names of the chosen library, shown in TablesComboBox. It is cleared and shown
        /// empty when the query fails.
        /// </summary>
        private List<string> _tables = new List<string>();
        /// <summary>
        /// Model names from the latest table or search query, shown in DevicesListBox.
        /// </summary>
        private List<string> _models = new List<string>();
        /// <summary>
        /// Model to manufacturer, filled by the search through every library file.
        /// </summary>
        private Dictionary<string, string> _searchEverywhere = new Dictionary<string, string>();
        /// <summary>
        /// Group 2 is the layer, 4 the quantity, 6 the connector info and 10 the description.
        /// </summary>
        private readonly Regex _connectorsRegex = new Regex(@"((.[^:]+)(:)(\d+)(_)((^$)|([^(]*))?([(])(.[^\\]*)?([\\])?)");
        /// <summary>
        /// Static, so every instance of the window shares it. BlockHeight or the Many path sets it,
        /// and the attribute offsets, BordersSquare and the soft options dialog read it.
        /// </summary>
        private static int height;
        /// <summary>
        /// Zero, so each attribute offset below depends on height alone.
        /// </summary>
        private readonly double _formConstant = 0;
        private readonly double blockWidthConstant = 22;
        /// <summary>
        /// Recreated for each drag in CreateBlock.
        /// </summary>
        private MyBlockJig blockJig;
        /// <summary>
        /// Static and shared by every instance. Database names the library file, without extension,
        /// from which the device record is read, and it is assigned together with manufacturer.
        /// </summary>
        private static string manufacturer, model, Database;
        /// <summary>
        /// Opacity of a comment text on the Edit tab whose Hidden box is ticked.
        /// </summary>
        private readonly double _opacity = 0.4;
        /// <summary>
        /// Display names for the codes "sys", "pow", "loc" and "ip" stored in the comment order
        /// setting.
        /// </summary>
        private readonly string _sys = "SYSNAME", _pow = "POWER", _loc = "LOCATION", _ip = "IP-address";
        /// <summary>
        /// The Scheme Manager's selected equipment when the window replaces devices; null when it
        /// places new ones.
        /// </summary>
        private readonly System.Collections.IList _selectedItems;
        /// <summary>
        /// Kept so that the Check buttons and the refresh after a submit can reread the same files.
        /// </summary>
        private string _excelPath, _excelSMPath;
        /// <summary>
        /// Set only when the drawing picker is confirmed, so cancelling it keeps the earlier list.
        /// </summary>
        private string[] _dwgPaths;

        public BELDAVIO_wpf(System.Collections.IList selectedItems)
        {
            InitializeComponent();
            // A copy: replacing a device rescans the Scheme Manager's list, which clears its selection.
            _selectedItems = selectedItems?.Cast<object>().ToList();

            // Every .xml file in the shared library folder is a manufacturer's SQLite library.
            if (System.IO.Directory.Exists(@"C:\Users\Public\SharedLibrary"))
                foreach (string file in System.IO.Directory.GetFiles(@"C:\Users\Public\SharedLibrary", "*.xml"))
                    ManufacturerComboBox.Items.Add(System.IO.Path.GetFileNameWithoutExtension(file));

            // The custom layers are the lines of the layers file, one list per tab.
            if (System.IO.File.Exists(_layersPath))
                foreach (string line in System.IO.File.ReadAllLines(_layersPath).Where(x => x.Trim() != ""))
                    foreach (ComboBox combo in new[] { CustomLayerComboBox, CustomLayerComboBox1, CustomLayerComboBox2, CustomLayerComboBox3 })
                        combo.Items.Add(new CustomLayer { Layer = line.Trim() });

            // SharedData.Length holds half the block width, and the text box shows it doubled: a
            // saved value of 20 shows as 40.
            ixsato.SHARED.SharedData.Length = ixsato.Properties.Settings.Default.BlockWidth;
            ixsato.SHARED.SharedData.Height = ixsato.Properties.Settings.Default.SpaceHeight;
            ixsato.SHARED.SharedData.AddFLSpace = ixsato.Properties.Settings.Default.AddFirstLastSpace;
            BlockWidthTextBox.Text = (ixsato.Properties.Settings.Default.BlockWidth * 2).ToString();
            SpaceHeightTextBox.Text = ixsato.Properties.Settings.Default.SpaceHeight.ToString();
            AddFirstLastSpaceCheckBox.IsChecked = ixsato.Properties.Settings.Default.AddFirstLastSpace;

            // The saved comment order and hidden flags are shown on the Edit tab.
            var order = ixsato.Properties.Settings.Default.GalririoBlockConfiguration;
            // A saved code that is not in this map is shown exactly as stored.
            var names = new Dictionary<string, string> { { "sys", _sys }, { "pow", _pow }, { "loc", _loc }, { "ip", _ip } };
            TextBlock[] texts = { TB_COMM0, TB_COMM1, TB_COMM2, TB_COMM3 };
            CheckBox[] hidden = { ChB_Comm0_Hidden, ChB_Comm1_Hidden, ChB_Comm2_Hidden, ChB_Comm3_Hidden };
            // The order and hidden settings must each hold at least four entries. A hidden value
            // of "0" ticks the Hidden box and dims the text to _opacity, and any other value
            // leaves it at full opacity.
            for (int i = 0; i < 4; i++)
            {
                texts[i].Text = names.ContainsKey(order[i]) ? names[order[i]] : order[i];
                hidden[i].IsChecked = ixsato.Properties.Settings.Default.GalririoBlockHidden[i] == "0";
                texts[i].Opacity = hidden[i].IsChecked == true ? _opacity : 1;
            }

            // Shows the version of the running assembly.
            VersionLabel.Content = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        //Block helpers
        #region
        private void BordersSquare(DBObjectCollection ents)
        {
            // Draws with the half width in length and the static height, so BlockHeight or the
            // Many path must set both first.
            LinesAndText.BordersSquare(ents, length, height);
        }

        private void AddAttributeDefinition(string layer, double textSize, Point3d position, string side, string tag, string textString, string type, DBObjectCollection ents)
        {
            // Passes everything through to BlockCreator, which adds the result to ents.
            BlockCreator.AddAttributeDefinition(layer, textSize, position, side, tag, textString, type, ents);
        }

        /// <summary>
        /// A 6-unit stub on row j of the ordinary block, shifted down by the first/last space as
        /// the row's texts are.
        /// </summary>
        private void ConnectorLines(DBObjectCollection ents, string layer, string side, int j, int spaceH)
        {
            // With a row pitch of 5 and the box ticked, space is 1, so row 2 sits at 6 + 10 + 1 =
            // 17 below the origin. That is the same row as its type text at -16.5 and its
            // description at -17.6.
            double space = AddFirstLastSpaceCheckBox.IsChecked.GetValueOrDefault() ? spaceH - 4 : 0;
            ConnectorLines(ents, layer, side, 6 + j * spaceH + space, length);
        }

        /// <summary>
        /// A 6-unit stub at the given distance below the block's origin, outside a border of the
        /// given half width.
        /// </summary>
        private void ConnectorLines(DBObjectCollection ents, string layer, string side, double distance, double halfWidth)
        {
            // IN stubs leave the left border at -halfWidth and run 6 units further left. OUT stubs
            // leave the right border and run 6 units right.
            double x = side == "IN" ? -halfWidth : halfWidth;
            // The stub is horizontal at y = -distance. For example, a half width of 20 gives an IN
            // stub from (-20, -17) to (-26, -17).
            Line connLine = new Line(new Point3d(x, -distance, 0), new Point3d(side == "IN" ? x - 6 : x + 6, -distance, 0));
            // If the "_Conn" layer name is rejected, the exception is swallowed and the line keeps
            // the layer it was created with.
            try
            {
                connLine.Layer = layer + "_Conn";
            }
            catch (Teigha.Runtime.Exception)
            {
            }
            // The stub joins the same collection as the texts, so it is appended to the block
            // record along with them.
            ents.Add(connLine);
        }

        private void mod_manuf_attribute(DBObjectCollection ents, Teigha.DatabaseServices.Database db)
        {
            // Uses the loaded device's model and manufacturer, not the static fields, to add the
            // manufacturer attribute definitions.
            LinesAndText.ModManufAttribute(ents, db, _dv.Model, _dv.Manufacturer);
        }

        private void Hard_Options_wpf(string manufacturer, string model, string Database, string Ins, string Outs)
        {
            // The dialog leaves the chosen connectors in Change_In_Out and their power in
            // ChangeVariable.
            new HardOptions_wpf(manufacturer, model, Database, Ins, Outs).ShowDialog();
        }

        private void Options_form(string manufacturer, string model, BlockTableRecord btr, Transaction tr, BlockReference insert, string Database)
        {
            // Passes _dv's manufacturer and model and the static height to the dialog, which works
            // on the inserted reference inside the caller's transaction.
            new SoftOptions_wpf(_dv.Manufacturer, _dv.Model, btr, tr, insert, height, Database).ShowDialog();
        }
        #endregion

        //Event handlers
        #region
        private void ManufacturerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the list fires this with no selection, and in that case nothing is loaded.
            if (ManufacturerComboBox.SelectedItem == null) return;
            // The library file is named after the manufacturer.
            Database = manufacturer = ManufacturerComboBox.SelectedItem.ToString();
            // Refills the tables list. The models already listed stay until a table or search
            // replaces them.
            GetTablesFromDatabase();
        }

        private void TablesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A table is chosen only after a manufacturer, whose library GetModelsFromDatabase
            // reads.
            if (TablesComboBox.SelectedItem != null) GetModelsFromDatabase();
        }

        private void SearchDeviceTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs a query on every keystroke. With Search everywhere ticked it scans every
            // library, otherwise only the chosen library's Full_Table. With neither condition met
            // the list is left as it was.
            if (SearchEverywhereCheckBox.IsChecked == true) GetModelsFromAllDatabases(SearchDeviceTextBox.Text);
            else if (ManufacturerComboBox.SelectedItem != null) GetModelsFromFull(SearchDeviceTextBox.Text);
        }

        private void DevicesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DevicesListBox.SelectedItem == null) return;
            // Read before the lookup below, which needs it as the key into _searchEverywhere.
            model = DevicesListBox.SelectedItem.ToString();
            // The hard options chosen for the previous device are not this one's.
            ToList.purgeList();
            // A model found by the search everywhere comes from its own manufacturer's library.
            if (SearchEverywhereCheckBox.IsChecked == true && _searchEverywhere.ContainsKey(model))
                Database = manufacturer = _searchEverywhere[model];
            try
            {
                // Reads the model's row from the library's Full_Table. A failure here leaves _dv
                // empty, so Submit does nothing.
                _dv = Additional.SQLite.GetDeviceInfo(Database, "Full_Table", manufacturer, model);
                DescriptionTextBox.Text = _dv.Comment;
                // The preview is drawn only after a record has loaded.
                Preview();
            }
            catch (Exception)
            {
                // A model left in the list from the previous manufacturer is not in this library:
                // nothing is placed until a model of it is chosen.
                _dv = new Device();
            }
        }

        /// <summary>
        /// Redraws the preview of the chosen device with the checked signal types.
        /// </summary>
        private void Preview()
        {
            // Refreshes the ticked types first, so the canvas shows only the connectors of the
            // boxes ticked now.
            GetSelectedTypes();
            if (_dv.INs != null) CanvasClass.CanvasDraw(_dv, BlockCanvas, _typeOfSignal);
        }

        /// <summary>
        /// Places the chosen device: the new devices get the sysname, numbering and location of
        /// the unique-name dialog; the Scheme Manager's selected devices are replaced one by one.
        /// </summary>
        private void SubmitBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // No record has loaded yet, so there is nothing to place.
            if (_dv.INs == null) return;
            // The layers are added before any block is built. The second call takes the layers of
            // every connector, whatever the filter, so each layer the block uses exists.
            AutoCADLayers.AddLayers();
            AutoCADLayers.AddLayers(GetConnectors(_dv.INs, "Full").Concat(GetConnectors(_dv.OUTs, "Full")).Select(x => x.Layer).Distinct().ToList());
            GetSelectedTypes();
            // With nothing ticked the whole device is drawn, SPACE rows included. Otherwise
            // GetConnectors keeps only the ticked layers and drops the SPACE rows.
            string filterType = _typeOfSignal.Count == 0 ? "Full" : "Chosen";
            // BlockEntities and ConnectorLines read the half width from length, so it is taken
            // from the shared value saved from the Block width box.
            length = ixsato.SHARED.SharedData.Length;
            if (_selectedItems != null)
            {
                // The dialog closes first, as its WinForms twin does, so the picks go to the drawing.
                DialogResult = true;
                // Replaces every selected device, taking each one's sysname, location and IP,
                // instead of asking the unique-name dialog.
                ReplaceDevices(filterType);
                return;
            }
            // The window is hidden while the dialog and the block drags run, and shown again
            // afterwards.
            Hide();
            CheckUniqueNameMultiple dialog = new CheckUniqueNameMultiple(_dv.Sysname, Unique_Checkbox.IsChecked == true);
            if (dialog.ShowDialog() == true)
            {
                // The number is the start of a count. For sysname "DEV", number "7" and quantity
                // 3, the devices are named DEV7, DEV8 and DEV9. With an empty number each copy
                // gets the bare sysname.
                string number = dialog.ReturnNumber();
                // The quantity text must parse as an integer, and a quantity of 0 places nothing.
                for (int i = 0; i < Convert.ToInt32(dialog.ReturnQuantity()); i++)
                {
                    _dv.Sysname = dialog.ReturnSysname() + (string.IsNullOrEmpty(number) ? "" : (Convert.ToInt32(number) + i).ToString());
                    _dv.Location = dialog.ReturnLocation();
                    // Each pass drags one block. Only the first pass can open the hard and soft
                    // option dialogs, because CreateBlock advances _dv's counters and later passes
                    // reuse the stored answers.
                    CreateBlock(_dv.FullName, filterType);
                }
            }
            Show();
        }

        /// <summary>
        /// Each selected device is placed anew with its sysname, location and IP, and its old
        /// blocks (those with its SYSNAME) are erased.
        /// </summary>
        private void ReplaceDevices(string filterType)
        {
            // Every pass works on the same active document.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            foreach (Scheme_Manager.EquipmentList.EquipmentItems item in _selectedItems)
            {
                // Only entries of type "Device" are replaced, and the other entries of the
                // selection are passed over.
                if (item.Type != "Device") continue;
                // The blocks to erase are gathered before the new block exists, so the new block,
                // which gets the same SYSNAME, is not among them.
                List<ObjectId> old = new List<ObjectId>();
                using (doc.LockDocument())
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTable bt = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                    // Looks at every entity in model space and keeps the block references that
                    // have a SYSNAME attribute equal to the item's sysname.
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                        if (tr.GetObject(id, OpenMode.ForRead) is BlockReference br && br.AttributeCollection.Cast<ObjectId>()
                            .Any(a => tr.GetObject(a, OpenMode.ForRead) is AttributeReference ar && ar.Tag == "SYSNAME" && ar.TextString == item.Sysname))
                            old.Add(id);
                    // Committing a transaction that only read objects changes nothing in the
                    // drawing.
                    tr.Commit();
                }
                _dv.Sysname = item.Sysname;
                _dv.Location = item.Location;
                _dv.IP = item.IP;
                // CreateBlock takes its own lock and transaction and asks for an insertion point,
                // which is why the gathering transaction has already closed.
                CreateBlock(_dv.FullName, filterType);
                using (doc.LockDocument())
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    // The old blocks are erased only after the new one has been built.
                    foreach (ObjectId id in old)
                        tr.GetObject(id, OpenMode.ForWrite).Erase();
                    tr.Commit();
                }
            }
        }

        private void SelectAllCheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An indeterminate state counts as unticked.
            bool all = SelectAllCheckBox.IsChecked == true;
            foreach (CheckBox box in new[] { VideoDigitalCheckBox, AudioDigitalCheckBox, VideoAnalogCheckBox, AudioAnalogCheckBox, NetworkCheckBox,
                ControlCheckBox, FibreCheckBox, SyncCheckBox, PowerSupplyCheckBox, DataCheckBox, PoeCheckBox, RfCheckBox, HybridCheckBox, IntercomCheckBox })
                box.IsChecked = all;
            // Only the main tab's custom layers follow Select all.
            foreach (CustomLayer customLayer in CustomLayerComboBox.Items)
                customLayer.IsSelected = all;
            // Each box that changes fires its own Preview, and this final call also covers the
            // custom layers.
            Preview();
        }

        private void VideoDigitalCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void VideoDigitalCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void VideoAnalogCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void VideoAnalogCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void AudioDigitalCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void AudioDigitalCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void AudioAnalogCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void AudioAnalogCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void NetworkCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void NetworkCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void ControlCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void ControlCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void SyncCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void SyncCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void FibreCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void FibreCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void DataCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void DataCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void PowerSupplyCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void PowerSupplyCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void PoeCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void PoeCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void RfCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void RfCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void HybridCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void HybridCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void IntercomCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) => Preview();
        private void IntercomCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) => Preview();

        private void Rename_BTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hidden so that the dialog can work on the drawing without this window on top.
            Hide();
            new RenameSysnameAndIP_wpf().ShowDialog();
            Show();
        }

        private void Move_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
            // The window stays hidden while the constructor runs.
            new MoveComm();
            Show();
        }

        private void ChangeFiltersBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
            // The filters change to the types ticked now, so the list is refreshed first.
            GetSelectedTypes();
            new ChangeDeviceFilters(_typeOfSignal);
            Show();
        }

        /// <summary>
        /// Rebuilds the picked devices from their library records with every connector.
        /// </summary>
        private void ChangeConnectorsBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
            new ChangeDeviceFilters(new List<string>());
            Show();
        }

        private void GalririoBmBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
            // Hidden while the align dialog is open, and shown again when it closes.
            new BlocksAlign.GALRIRIOBlockAlign().ShowDialog();
            Show();
        }

        private static string OpenFile(string filter)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = filter };
            // Returns null when the picker is cancelled, and callers then leave their grid
            // unchanged.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// The signal codes of an import tab's check boxes, given in the order VideoDigital,
        /// VideoAnalog, AudioDigital, AudioAnalog, Network, Control, Sync, Fibre, Data,
        /// PowerSupply, PoE, RF, Hybrid, Intercom, and its ticked custom layers.
        /// </summary>
        private static List<string> GetImportTypes(ComboBox layers, params CheckBox[] boxes)
        {
            // codes[i] belongs to boxes[i], so callers must pass the boxes in the order given in
            // the summary. Passing more than fourteen boxes would index past the end.
            string[] codes = { "VideoD", "VideoA", "AudioD", "AudioA", "LAN", "CTRL", "Sync", "Fibre", "Data", "PWR", "PoE", "RF", "Hybrid", "Intercom" };
            List<string> types = new List<string>();
            for (int i = 0; i < boxes.Length; i++)
                if (boxes[i].IsChecked == true) types.Add(codes[i]);
            // The ticked custom layers of the tab's own combo box follow the fixed codes.
            foreach (CustomLayer layer in layers.Items)
                if (layer.IsSelected) types.Add(layer.Layer);
            return types;
        }

        private void ExternalSourcesExcelTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _excelPath = OpenFile("Excel (*.xlsx)|*.xlsx");
            // Reloads the grid right away. A cancelled pick leaves _excelPath null and the grid
            // unchanged.
            ExternalSourcesCheckExcelBTN_Click(sender, e);
        }

        private void ExternalSourcesCheckExcelBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each load builds the rows afresh from the workbook, with their states checked again.
            if (_excelPath != null) ImportExcelDevicesDataGrid.ItemsSource = global::BELDAVIO.BELDAVIO.Excel.ExcelItemViewModel.GetExcelItems(_excelPath);
        }

        /// <summary>
        /// The models of the rows that the library holds and the drawing lacks (no state) are
        /// placed, as many of each as the drawing lacks.
        /// </summary>
        private void SubmitImportExcelBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The types come from the Excel tab's own boxes and custom layers, not the main tab's.
            List<string> types = GetImportTypes(CustomLayerComboBox1, VideoDigitalImportExcelCheckBox, VideoAnalogImportExcelCheckBox, AudioDigitalImportExcelCheckBox,
                AudioAnalogImportExcelCheckBox, NetworkImportExcelCheckBox, ControlImportExcelCheckBox, SyncImportExcelCheckBox, FibreImportExcelCheckBox, DataImportExcelCheckBox,
                PowerSupplyImportExcelCheckBox, PoeImportExcelCheckBox, RfImportExcelCheckBox, HybridImportExcelCheckBox, IntercomImportExcelCheckBox);
            // The rows counted against the drawing, and the devices that it holds.
            var rows = ImportExcelDevicesDataGrid.Items.OfType<global::BELDAVIO.BELDAVIO.Excel.ExcelItem>().Where(x => x.State == null || x.State == "OK").ToList();
            // Rows with State "OK" count toward the total but are never placed themselves. For
            // example, rows of one model with quantities 3 and 2 give 5; if the drawing holds
            // blocks with 2 distinct SYSNAMEs whose manufacturer and model join to that name, 3
            // are placed.
            var inDrawing = global::Scheme_Manager.AvcadItemsMethods.GetAllItems().Where(x => x.Type == "Device").ToList();
            // Hidden while KitList.Place asks for insertion points.
            Hide();
            // The sheet's quantity of the model less the devices of it that the drawing holds.
            foreach (string fullModel in rows.Where(x => x.State == null).Select(x => x.Model).Distinct())
                KitList.Place(fullModel, null, null, null, (rows.Where(x => x.Model == fullModel).Sum(x => Convert.ToInt32(x.Quantity))
                    - inDrawing.Where(x => x.Manufacturer + " " + x.Model == fullModel).Select(x => x.Sysname).Distinct().Count()).ToString(), types, UniqueImportExcel_Checkbox.IsChecked == true);
            Show();
            // Rereads the sheet, so the states reflect the devices just placed.
            ExternalSourcesCheckExcelBTN_Click(sender, e);
        }

        private void ExternalSourcesDWGBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Drawings (*.dwg)|*.dwg", Multiselect = true };
            // A cancelled picker keeps the earlier drawings, which are checked again below.
            if (dialog.ShowDialog() == true) _dwgPaths = dialog.FileNames;
            ExternalSourcesCheckDWGsBTN_Click(sender, e);
        }

        /// <summary>
        /// Lists the floor-plan symbols of the chosen drawings, each checked against the library
        /// and the active drawing.
        /// </summary>
        private void ExternalSourcesCheckDWGsBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each symbol's State is set by GetAllFpSymbols, and only symbols with no state are
            // placed on submit.
            if (_dwgPaths != null) ImportDWGsDevicesDataGrid.ItemsSource = global::BELDAVIO.BELDAVIO.Floorplans.Floorplans.GetAllFpSymbols(_dwgPaths.ToList());
        }

        private void SubmitImportDWGsBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<string> types = GetImportTypes(CustomLayerComboBox2, VideoDigitalImportDWGsCheckBox, VideoAnalogImportDWGsCheckBox, AudioDigitalImportDWGsCheckBox,
                AudioAnalogImportDWGsCheckBox, NetworkImportDWGsCheckBox, ControlImportDWGsCheckBox, SyncImportDWGsCheckBox, FibreImportDWGsCheckBox, DataImportDWGsCheckBox,
                PowerSupplyImportDWGsCheckBox, PoeImportDWGsCheckBox, RfImportDWGsCheckBox, HybridImportDWGsCheckBox, IntercomImportDWGsCheckBox);
            Hide();
            // Each symbol that has no state is placed once, with its own sysname and location and
            // an empty IP.
            foreach (var item in ImportDWGsDevicesDataGrid.Items.OfType<global::BELDAVIO.BELDAVIO.Floorplans.Symbol>().Where(x => x.State == null).ToList())
                KitList.Place(item.Model, item.Sysname, item.Location, "", "1", types, UniqueImportDWGs_Checkbox.IsChecked == true);
            Show();
            // Rebuilds the grid so that the symbols just placed show their new state.
            ExternalSourcesCheckDWGsBTN_Click(sender, e);
        }

        private void ExternalSourcesExcelSMTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _excelSMPath = OpenFile("Excel (*.xlsx)|*.xlsx");
            // Only a confirmed pick replaces the grid.
            if (_excelSMPath != null) ImportExcelSMDevicesDataGrid.ItemsSource = global::BELDAVIO.BELDAVIO.Excel.SMExcelItemViewModel.GetSMExcelItems(_excelSMPath);
        }

        private void SubmitImportExcelSMBTN_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<string> types = GetImportTypes(CustomLayerComboBox3, VideoDigitalImportExcelSMCheckBox, VideoAnalogImportExcelSMCheckBox, AudioDigitalImportExcelSMCheckBox,
                AudioAnalogImportExcelSMCheckBox, NetworkImportExcelSMCheckBox, ControlImportExcelSMCheckBox, SyncImportExcelSMCheckBox, FibreImportExcelSMCheckBox, DataImportExcelSMCheckBox,
                PowerSupplyImportExcelSMCheckBox, PoeImportExcelSMCheckBox, RfImportExcelSMCheckBox, HybridImportExcelSMCheckBox, IntercomImportExcelSMCheckBox);
            Hide();
            // Each row that has no state is placed as many times as its Quantity, with its
            // sysname, location and IP.
            foreach (var item in ImportExcelSMDevicesDataGrid.Items.OfType<global::BELDAVIO.BELDAVIO.Excel.SMExcelItem>().Where(x => x.State == null).ToList())
                KitList.Place(item.Model, item.Sysname, item.Location, item.IP, item.Quantity.ToString(), types, UniqueImportExcelSM_Checkbox.IsChecked == true);
            Show();
            // Reloads from the same file so that the placed rows show their new state.
            if (_excelSMPath != null) ImportExcelSMDevicesDataGrid.ItemsSource = global::BELDAVIO.BELDAVIO.Excel.SMExcelItemViewModel.GetSMExcelItems(_excelSMPath);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link with the shell and marks the event handled.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
        #endregion

        //Start functions
        #region
        //Function imports table names from database project
        private void GetTablesFromDatabase()
            {
                try
                {
                    // Lists the tables of the library minus the listed service tables, sorted by
                    // name. Each remaining table is a category whose Model column
                    // GetModelsFromDatabase reads.
                    string selectQuery = "SELECT name " +
                                   " FROM sqlite_master " + 
                                   "WHERE type='table' " +
                                   "AND name IS NOT 'sqlite_sequence' " +
                                   "AND name IS NOT 'Options' " +
                                   "AND name IS NOT 'Options_Hard' " +
                                   "AND name IS NOT 'Full_Table' " +
                                   "AND name IS NOT 'Options_Backup' " +
                                   "AND name IS NOT 'Parameters' " +
                                   "AND name IS NOT 'OptionsHard_Backup' " + 
                                   "ORDER BY name";
                    // The library path is the fixed shared folder, the manufacturer's name and
                    // ".xml"; the constructor filled the combo box from those same files.
                    string connect = @"Data Source = C:\Users\Public\SharedLibrary\" + 
                               ManufacturerComboBox.SelectedItem.ToString() + 
                               ".xml;Version=3";
                    string name = "name";
                    // Reads the "name" column of each row returned.
                    _tables = Additional.SQLite.ReturnList(connect, selectQuery, name);
                    TablesComboBox.ItemsSource = _tables;
                }
                catch (Exception error)
                {
                    // for debugging
                    ixsato.Logger.Instance.Log("Error: " + error.Message + "\nStackTrace:\n" + error.StackTrace);
                    // On failure the error is logged and the tables list is shown empty.
                    _tables.Clear();
                    TablesComboBox.ItemsSource = _tables;
                }
            }

            //Imports models from selected table
            private void GetModelsFromDatabase()
            {
                try
                {
                    // The table name sits in single quotes with every inner quote doubled, so a
                    // table called A'B is queried as 'A''B'.
                    string selectQuery = $"SELECT Model from '{TablesComboBox.SelectedItem.ToString().Replace("'", "''")}'";
                    string connect = @"Data Source = C:\Users\Public\SharedLibrary\" + 
                                ManufacturerComboBox.SelectedItem.ToString() + 
                                ".xml;Version=3";
                    string name = "Model";
                    _models = Additional.SQLite.ReturnList(connect, selectQuery, name);
                    // Sorted here because the query has no ORDER BY.
                    DevicesListBox.ItemsSource = _models.OrderBy(x => x);
                }
                catch (Exception)
                {
                    // A missing table or column leaves the model list empty.
                    _models.Clear();
                    DevicesListBox.ItemsSource = _models;
                }
            }

            //Imports Model from DB "Full_Table" if possible        
            private void GetModelsFromFull(string searchPattern)
            {
                try
                {
                    // Matches case-insensitively by uppercasing both sides, with any inner quote
                    // doubled. An empty search matches every model.
                    string selectQuery = $"SELECT Model FROM Full_Table WHERE upper(Model) LIKE '%{searchPattern.ToUpper().Replace("'", "''")}%' ORDER BY Model";
                    string connect = @"Data Source = C:\Users\Public\SharedLibrary\" + 
                                ManufacturerComboBox.SelectedItem.ToString() + 
                                ".xml;Version=3";
                    string name = "Model";
                    // Already sorted by the query.
                    _models = Additional.SQLite.ReturnList(connect, selectQuery, name);
                    DevicesListBox.ItemsSource = _models;
                }
                catch (Exception)
                {
                    _models.Clear();
                    DevicesListBox.ItemsSource = _models;
                }
            }

            // Imports Models from Full_Tables of every DB
            private void GetModelsFromAllDatabases(string searchPattern)
            {
                List<string> allResultFromDatabases = new List<string>();
                // The map is rebuilt on each search, so it holds only the models of the latest
                // search.
                _searchEverywhere.Clear();
                try
                {
                    ItemCollection items = ManufacturerComboBox.Items;
                    foreach (object manufacturerName in items)
                    {
                        // A library file named "Parameters" is not searched.
                        if (manufacturerName.ToString() == "Parameters")
                            continue;
                        try
                        {
                            // The same case-insensitive search as GetModelsFromFull, run against
                            // this library's Full_Table.
                            string selectQuery = $"SELECT Model FROM Full_Table WHERE upper(Model) LIKE '%{searchPattern.ToUpper().Replace("'", "''")}%' ORDER BY Model";
                            string connect = @"Data Source = C:\Users\Public\SharedLibrary\" + 
                                        manufacturerName + 
                                        ".xml;Version=3";
                            string name = "Model";
                            // The file name comes from the combo box entry, so every library
                            // listed at start-up is searched.
                            List<string> resultFromDatabase = Additional.SQLite.ReturnList(connect, selectQuery, name);
                            foreach (string model in resultFromDatabase)
                            {
                                try
                                {
                                    // Dictionary.Add throws on a key already present, so a model
                                    // found in several libraries maps to the first library in
                                    // combo box order. The list below still shows it once per
                                    // library.
                                    _searchEverywhere.Add(model, manufacturerName.ToString());
                                }
                                catch (Exception)
                                {
                                    continue;
                                }

                            }
                            // Results are joined in library order, and each library's results are
                            // sorted by its own query.
                            allResultFromDatabases.AddRange(resultFromDatabase);
                        }
                        catch (System.Data.SQLite.SQLiteException)
                        {
                           // A library that has no Full_Table, or that fails to open, is skipped
                           // and the search goes on.
                           continue;
                        }
                    }
                    // The results are shown as one joined list.
                    DevicesListBox.ItemsSource = allResultFromDatabases;
                }
                catch (Exception)
                {
                    // Any other failure shows an empty list.
                    _models.Clear();
                    DevicesListBox.ItemsSource = _models;
                }
            }

            //Checks which checkboxes are checked and adds theirs string parameters to list.
            private void GetSelectedTypes()
            {
                // Rebuilt from scratch each time, so a box unticked since the last call drops out.
                _typeOfSignal.Clear();
                if (VideoDigitalCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("VideoD");
                }
                if (AudioDigitalCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("AudioD");
                }
                if (VideoAnalogCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("VideoA");
                }
                if (AudioAnalogCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("AudioA");
                }
                if (NetworkCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("LAN");
                }
                if (ControlCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("CTRL");
                }
                if (SyncCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("Sync");
                }
                if (FibreCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("Fibre");
                }
                if (PowerSupplyCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("PWR");
                }
                if (DataCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("Data");
                }
                if (PoeCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("PoE");
                }
                if (RfCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("RF");
                }
                if (HybridCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("Hybrid");
                }
                if (IntercomCheckBox.IsChecked == true)
                {
                    _typeOfSignal.Add("Intercom");
                }
                // The custom layers of the main tab follow the fixed codes, added by their layer
                // name.
                foreach (CustomLayer layer in CustomLayerComboBox.Items)
                {
                    if (layer.IsSelected)
                    {
                        _typeOfSignal.Add(layer.Layer);
                    }
                }
            }

            //Creates block of Many type at the given point inside a running transaction
            public void CreateBlock(Transaction tr, string block_name, double X, double Y, GalririoItemCoordinates avc, Device dv, List<string> hoList, List<string> soList)
            {
                // Builds and inserts a block at (X, Y) inside the caller's transaction, without a
                // drag. The connector layout comes from avc, and the hard and soft option values
                // are given as lists.
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null) return;
                Database db = doc.Database;

                BlockTable acBlkTbl;
                acBlkTbl = (BlockTable)tr.GetObject(db.BlockTableId,
                                                    OpenMode.ForRead);
                // Derives a block name not yet in the table from block_name, then strips special
                // characters from it.
                string block_name_true = ChangeFilters.NamesAndSymbols.GetBlockNameForInserting(acBlkTbl, block_name);
                BlockTableRecord AcBlkTblRec = new BlockTableRecord();
                AcBlkTblRec.Name = ChangeFilters.NamesAndSymbols.RemoveSpecialCharacters(block_name_true);

                // The table is opened for read, so it is upgraded before the new record is added
                // to it.
                acBlkTbl.UpgradeOpen();
                Application.UpdateScreen();

                // The record is added before its entities, so that Id_true can be passed to
                // BlockEntities.
                ObjectId Id_true = acBlkTbl.Add(AcBlkTblRec);

                // The transaction takes over the new record, and it is written when the caller
                // commits.
                tr.AddNewlyCreatedDBObject(AcBlkTblRec, true);

                // The avc overload also sets length and the static height, which the attribute
                // offsets below read.
                DBObjectCollection ents = BlockEntities(avc, Id_true, "Full");

                foreach (Entity entity in ents)
                {
                    AcBlkTblRec.AppendEntity(entity);
                    AcBlkTblRec.Explodable = true;
                    tr.AddNewlyCreatedDBObject(entity, true);
                }

                // The point given is the insertion point in model space.
                Point3d pointT = new Point3d(X, Y, 0);
                BlockTableRecord acBlkTblRecPoint = (BlockTableRecord)tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                // Insert point block
                BlockReference acBlkRef = new BlockReference(pointT, Id_true);
                // The reference goes into model space before AddNewlyCreatedDBObject registers it
                // with the transaction.
                acBlkTblRecPoint.AppendEntity(acBlkRef);
                // Change unit scale for block to millimeters:
                acBlkRef.BlockUnit = UnitsValue.Millimeters;

                // The transaction must know the reference before attributes are added to it.
                tr.AddNewlyCreatedDBObject(acBlkRef, true);

                AttributeDefinition ad = new AttributeDefinition();
                // The sysname, model, power and user come from the window's _dv, while the
                // location and IP come from dv.
                AttributeAdd ad1 = new AttributeAdd(ad, 2.5, "SYSNAME", _dv.Sysname, "Device_Sysname", new Point3d(0, 3, 0), false, AcBlkTblRec, tr, acBlkRef);

                AttributeDefinition ad2 = new AttributeDefinition();
                // With height 34, LOCATION sits at y = -35, USER at -36, IP at -38, MODEL and the
                // options at -45, and POWER at -31.5.
                AttributeAdd ad3 = new AttributeAdd(ad2, 2, "LOCATION", dv.Location, "Comment", new Point3d(0, -height - 1 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);

                AttributeDefinition ad4 = new AttributeDefinition();
                AttributeAdd ad5 = new AttributeAdd(ad4, 2, "IP", dv.IP, "Comment", new Point3d(0, -height - 4 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);

                AttributeDefinition ad6 = new AttributeDefinition();
                AttributeAdd ad7 = new AttributeAdd(ad6, 2, "MODEL", _dv.Manufacturer + " " + _dv.Model, "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);

                // Hard options are numbered from 1, in list order.
                for (int i = 0; i < hoList.Count; i++)
                {
                    AttributeDefinition ad8 = new AttributeDefinition();
                    AttributeAdd ad9 = new AttributeAdd(ad8, 2, "HARD OPTION " + (i + 1).ToString(), hoList.ElementAt(i), "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);
                }

                for (int i = 0; i < soList.Count; i++)
                {
                    AttributeDefinition ad10 = new AttributeDefinition();
                    AttributeAdd ad11 = new AttributeAdd(ad10, 2, "OPTION " + (i + 1).ToString(), soList.ElementAt(i), "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);
                }

                AttributeDefinition ad12 = new AttributeDefinition();
                // The power is the device's own power plus the hard options' added power, followed
                // by " W".
                AttributeAdd ad13 = new AttributeAdd(ad12, 2, "POWER", (_dv.Power + full_power) + " W", "Comment", new Point3d(0, -height + 2.5 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);
                // Reset so the next block does not add this block's option power again.
                full_power = 0;

                AttributeDefinition ad14 = new AttributeDefinition();
                AttributeAdd ad15 = new AttributeAdd(ad14, 2, "USER", _dv.User, "Comment", new Point3d(0, -height - 2 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);

                // Clears the hard option list for the next block.
                ToList.purgeList();
            }

            //Crates block for inserting in drawing
            public void CreateBlock(string block_name, string filterType)
            {
                // The document is locked before the transaction starts, and the lock is released
                // when the using block ends.
                DocumentLock loc = Application.DocumentManager.MdiActiveDocument.LockDocument();
                using (loc)
                {
                    Document doc = Application.DocumentManager.MdiActiveDocument;
                    // The lock above has already read MdiActiveDocument, so this check only guards
                    // the rest of the method.
                    if (doc == null) return;
                    Database db = doc.Database;
                    Editor ed = doc.Editor;


                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        BlockTable acBlkTbl;
                        acBlkTbl = (BlockTable)tr.GetObject(db.BlockTableId,
                                                            OpenMode.ForRead);
                        // Gets a name that does not collide with the block table's existing names,
                        // as in the other overload.
                        string block_name_true = ChangeFilters.NamesAndSymbols.GetBlockNameForInserting(acBlkTbl, block_name);
                        BlockTableRecord AcBlkTblRec = new BlockTableRecord();
                        AcBlkTblRec.Name = ChangeFilters.NamesAndSymbols.RemoveSpecialCharacters(block_name_true);

                        acBlkTbl.UpgradeOpen();
                        Application.UpdateScreen();

                        ObjectId Id_true = new ObjectId();
                        Id_true = acBlkTbl.Add(AcBlkTblRec);

                        tr.AddNewlyCreatedDBObject(AcBlkTblRec, true);

                        // May open the hard options dialog while this transaction is open. It also
                        // sets the static height through BlockHeight.
                        DBObjectCollection ents = BlockEntities(length, Id_true, filterType);

                        foreach (Entity entity in ents)
                        {
                            AcBlkTblRec.AppendEntity(entity);
                            AcBlkTblRec.Explodable = true;
                            tr.AddNewlyCreatedDBObject(entity, true);
                        }

                        blockJig = new MyBlockJig();
                        Point3d pointT;
                        // Drags the block record under the cursor and returns the picked point in
                        // pointT.
                        var _dragResult = blockJig.DragMe(AcBlkTblRec.ObjectId, out pointT);
                        // A device with no location is labelled "COMM1".
                        if (string.IsNullOrEmpty(_dv.Location))
                        {
                            _dv.Location = "COMM1";
                        }
                        // A null IP becomes an empty string.
                        if (string.IsNullOrEmpty(_dv.IP))
                        {
                            _dv.IP = "";
                        }
                        // The reference and its attributes are added only when the drag ends with
                        // OK. Commit runs either way, so the new block definition stays in the
                        // drawing.
                        if (_dragResult.Status == Bricscad.EditorInput.PromptStatus.OK)
                        {
                            BlockTableRecord acBlkTblRecPoint = (BlockTableRecord)tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                            // Insert point block
                            BlockReference acBlkRef = new BlockReference(pointT, Id_true);
                            acBlkTblRecPoint.AppendEntity(acBlkRef);
                            // Change unit scale for dragging block to millimeters:
                            acBlkRef.BlockUnit = UnitsValue.Millimeters;

                            tr.AddNewlyCreatedDBObject(acBlkRef, true);

                            AttributeDefinition ad = new AttributeDefinition();
                            AttributeAdd ad1 = new AttributeAdd(ad, 2.5, "SYSNAME", _dv.Sysname, "Device_Sysname", new Point3d(0, 3, 0), false, AcBlkTblRec, tr, acBlkRef);

                            AttributeDefinition ad2 = new AttributeDefinition();
                            AttributeAdd ad3 = new AttributeAdd(ad2, 2, "LOCATION", _dv.Location, "Comment", new Point3d(0, -height - 1 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);

                            AttributeDefinition ad4 = new AttributeDefinition();
                            AttributeAdd ad5 = new AttributeAdd(ad4, 2, "IP", _dv.IP, "Comment", new Point3d(0, -height - 4 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);

                            AttributeDefinition ad6 = new AttributeDefinition();
                            AttributeAdd ad7 = new AttributeAdd(ad6, 2, "MODEL", _dv.Manufacturer + " " + _dv.Model, "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);

                            // Counter value 1 marks the first block after the hard options dialog:
                            // it writes the chosen options and moves to 2. Both branches write the
                            // same attributes from the current ToList list.
                            if (_dv.NumberOfDevicesMoreThanOneHO == 1)
                            {
                                for (int i = 0; i < ToList.getList().Count; i++)
                                {
                                    AttributeDefinition ad8 = new AttributeDefinition();
                                    AttributeAdd ad9 = new AttributeAdd(ad8, 2, "HARD OPTION " + (i + 1).ToString(), ToList.getList().ElementAt(i), "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);
                                }
                                // The later copies then read the stored connectors and power
                                // without asking again.
                                _dv.NumberOfDevicesMoreThanOneHO = 2;
                            }
                            else
                            {
                                for (int i = 0; i < ToList.getList().Count; i++)
                                {
                                    AttributeDefinition ad8 = new AttributeDefinition();
                                    AttributeAdd ad9 = new AttributeAdd(ad8, 2, "HARD OPTION " + (i + 1).ToString(), ToList.getList().ElementAt(i), "Comment", new Point3d(0, -height - 11 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);
                                }
                            }

                            // Soft option counter: 0 opens the options form when the record lists
                            // soft options and moves to 1; 1 writes the values that ChangeVariable
                            // stored instead of asking again.
                            if (_dv.NumberOfDevicesMoreThanOneSO == 0)
                            {
                                if (_dv.SoftOptions.Contains("Yes"))
                                {
                                    // Passes the window's static manufacturer, model and Database,
                                    // with the open record, transaction and reference.
                                    Options_form(manufacturer, model, AcBlkTblRec, tr, acBlkRef, Database);
                                }
                                // Set to 1 even when the record has no soft options, so later
                                // copies go to the stored-values branch.
                                _dv.NumberOfDevicesMoreThanOneSO = 1;
                            }
                            else if (_dv.NumberOfDevicesMoreThanOneSO == 1)
                            {
                                try
                                {
                                    // The soft option values chosen for an earlier copy.
                                    List<string> valuesSO = ChangeVariable.getValueSO();
                                    for (int i = 0; i < valuesSO.Count; i++)
                                    {
                                        string valueSO = valuesSO[i].ToString();
                                        AttributeDefinition ad10 = new AttributeDefinition();
                                        // Unlike the other attributes, these use text size 1 and
                                        // sit at -12 - height.
                                        AttributeAdd ad11 = new AttributeAdd(ad10, 1, "OPTION " + (i + 1).ToString(), valueSO, "Comment", new Point3d(0, -12 - height, 0), true, AcBlkTblRec, tr, acBlkRef);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }



                            AttributeDefinition ad12 = new AttributeDefinition();
                            // The device's power plus the hard option power.
                            AttributeAdd ad13 = new AttributeAdd(ad12, 2, "POWER", (_dv.Power + full_power) + " W", "Comment", new Point3d(0, -height + 2.5 - _formConstant, 0), false, AcBlkTblRec, tr, acBlkRef);
                            // Reset so the added power is counted only for this block.
                            full_power = 0;

                            AttributeDefinition ad14 = new AttributeDefinition();
                            AttributeAdd ad15 = new AttributeAdd(ad14, 2, "USER", _dv.User, "Comment", new Point3d(0, -height - 2 - _formConstant, 0), true, AcBlkTblRec, tr, acBlkRef);
                        }
                        // Commits the definition and, when placed, the reference and its
                        // attributes.
                        tr.Commit();
                    }
                }
            }

            //Block entities collection for ordinary block type
            private DBObjectCollection BlockEntities(double length, ObjectId btrId, string filterType)
            {
                // Works on the active document's database for the manufacturer attribute.
                Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

                Database acCurDb = acDoc.Database;
                DBObjectCollection entColOut = new DBObjectCollection();

                // Counter 0 means no hard options have been chosen for this record yet: the dialog
                // opens, and its connectors and power replace _dv's.
                if (_dv.HardOptions.Contains("Yes") && _dv.NumberOfDevicesMoreThanOneHO == 0)
                {
                    Hard_Options_wpf(_dv.Manufacturer, _dv.Model, Database, _dv.INs, _dv.OUTs);
                    _dv.INs = Change_In_Out.getConn_In();
                    _dv.OUTs = Change_In_Out.getConn_Out();
                    full_power = ChangeVariable.getValueDouble();
                    _dv.NumberOfDevicesMoreThanOneHO = 1;
                }
                else if (_dv.HardOptions.Contains("Yes") && _dv.NumberOfDevicesMoreThanOneHO > 0)
                {
                    // A later copy reuses the connectors and power left in Change_In_Out and
                    // ChangeVariable by the dialog.
                    _dv.INs = Change_In_Out.getConn_In();
                    _dv.OUTs = Change_In_Out.getConn_Out();
                    full_power = ChangeVariable.getValueDouble();
                }

                // Parses both connector strings, keeping everything under "Full" or only the
                // ticked layers otherwise.
                List<Connector> toInList = GetConnectors(_dv.INs, filterType);
                List<Connector> toOutList = GetConnectors(_dv.OUTs, filterType);
                // The row pitch is the one the Space height box saved, never below 4.
                var spaceH = Convert.ToInt32(ixsato.SHARED.SharedData.Height);
                // The same offset that ConnectorLines adds, so the texts and the stubs stay on the
                // same rows.
                var space = AddFirstLastSpaceCheckBox.IsChecked.GetValueOrDefault() ? spaceH - 4 : 0;

                // Sets the static height before BordersSquare uses it.
                BlockHeight(toInList, toOutList);
                // Only a block form containing "Square" gets a border.
                if (_dv.BlockForm.Contains("Square"))
                    BordersSquare(entColOut);
                // Row index down the IN side. Each copy of a connector, and each SPACE entry,
                // takes one row.
                int iIn = 0;
                foreach (var itIn in toInList) // IN 
                {
                    // A SPACE entry leaves its row empty. It reaches here only under "Full",
                    // because the "Chosen" filter drops it.
                    if (itIn.ConnectorInfo == "SPACE" && itIn.Description == "SPACE")
                    {
                        iIn++;
                    }
                    else
                    {
                        // One row per unit of the quantity, which must parse as an integer.
                        for (int i = 0; i < Convert.ToInt32(itIn.Quantity); i++)
                        {
                            // The type text sits outside the left border at -length - 1, half a
                            // unit above the row. The description sits inside at -length + 1, 0.6
                            // below.
                            AddAttributeDefinition(itIn.Layer, 1.6, new Point3d(-length - 1, -6 - iIn * spaceH + .5 - space, 0), "IN", itIn.ConnectorInfo, itIn.ConnectorInfo, "Type", entColOut);
                            // When the quantity is above one, each copy's description gets a
                            // two-digit number, such as "Out 01" and "Out 02".
                            if (Convert.ToInt32(itIn.Quantity) > 1)
                                AddAttributeDefinition(itIn.Layer + "_Note", 1.8, new Point3d(-length + 1, -6 - iIn * spaceH - .6 - space, 0), "IN", itIn.Description, itIn.Description + " " + (i + 1).ToString("D2"), "Description", entColOut);
                            else
                                AddAttributeDefinition(itIn.Layer + "_Note", 1.8, new Point3d(-length + 1, -6 - iIn * spaceH - .6 - space, 0), "IN", itIn.Description, itIn.Description, "Description", entColOut);
                            // Draws the stub of this row on the connector's "_Conn" layer.
                            ConnectorLines(entColOut, itIn.Layer, "IN", iIn, spaceH);
                            iIn++;
                        }
                    }
                }
                // The OUT side counts its rows separately and mirrors the IN side about x = 0.
                int iOut = 0;
                foreach (var itOut in toOutList) // OUT
                {
                    if (itOut.ConnectorInfo == "SPACE" && itOut.Description == "SPACE")
                    {
                        iOut++;
                    }
                    else
                    {
                        for (int i = 0; i < Convert.ToInt32(itOut.Quantity); i++)
                        {
                            AddAttributeDefinition(itOut.Layer, 1.6, new Point3d(length + 1, -6 - iOut * spaceH + .5 - space, 0), "OUT", itOut.ConnectorInfo, itOut.ConnectorInfo, "Type", entColOut);
                            if (Convert.ToInt32(itOut.Quantity) > 1)
                                AddAttributeDefinition(itOut.Layer + "_Note", 1.8, new Point3d(length - 1, -6 - iOut * spaceH - .6 - space, 0), "OUT", itOut.Description, itOut.Description + " " + (i + 1).ToString("D2"), "Description", entColOut);
                            else
                                AddAttributeDefinition(itOut.Layer + "_Note", 1.8, new Point3d(length - 1, -6 - iOut * spaceH - .6 - space, 0), "OUT", itOut.Description, itOut.Description, "Description", entColOut);
                            ConnectorLines(entColOut, itOut.Layer, "OUT", iOut, spaceH);
                            iOut++;
                        }
                    }
                }
                // Adds the manufacturer and model attribute definitions last, after all the
                // connectors.
                mod_manuf_attribute(entColOut, acCurDb); // Add "manufacturer" attribute definition to Block
                return entColOut;
            }

            //Block entities collection for Many block type
            private DBObjectCollection BlockEntities(GalririoItemCoordinates avc, ObjectId btrId, string filterType)
            {
                Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

                Database acCurDb = acDoc.Database;
                DBObjectCollection entColOut = new DBObjectCollection();

                if (_dv.HardOptions.Contains("Yes") && _dv.NumberOfDevicesMoreThanOneHO == 0)
                {
                    Hard_Options_wpf(_dv.Manufacturer, _dv.Model, Database, _dv.INs, _dv.OUTs);
                    _dv.INs = Change_In_Out.getConn_In();
                    _dv.OUTs = Change_In_Out.getConn_Out();
                    full_power = ChangeVariable.getValueDouble();
                    _dv.NumberOfDevicesMoreThanOneHO = 1;
                }
                else if (_dv.HardOptions.Contains("Yes") && _dv.NumberOfDevicesMoreThanOneHO > 0)
                {
                    _dv.INs = Change_In_Out.getConn_In();
                    _dv.OUTs = Change_In_Out.getConn_Out();
                    full_power = ChangeVariable.getValueDouble();
                }
                // The Many layout sets the shared half width from its own block width.
                length = avc.BlockWidth / 2;
                // The Many layout keeps every connector. The given filter type is not used here.
                List<Connector> toInList = GetConnectors(string.Join("", avc.ConnectorsIn), "Full");
                List<Connector> toOutList = GetConnectors(string.Join("", avc.ConnectorsOut), "Full");
                // The block height comes from the layout, not from BlockHeight.
                height = Convert.ToInt32(avc.BlockHeight);
                
                // Only a block form containing "Square" gets a border, as in the ordinary
                // overload.
                if (_dv.BlockForm.Contains("Square"))
                    BordersSquare(entColOut);
                for (int i = 0; i < toInList.Count; i++) // IN 
                {
                    var itIn = toInList[i];
                    // Each connector's distance comes from the layout list at the same index,
                    // raised 2 units. The distance list must be at least as long as the connector
                    // list.
                    double distIn = avc.ConnectorsInDistances[i]-2;
                    for (int j = 0; j < Convert.ToInt32(itIn.Quantity); j++)
                    {
                        AddAttributeDefinition(itIn.Layer, 1.6, new Point3d(-length - 1, -distIn + .5, 0), "IN", itIn.ConnectorInfo, itIn.ConnectorInfo, "Type", entColOut);
                        if (Convert.ToInt32(itIn.Quantity) > 1)
                            AddAttributeDefinition(itIn.Layer + "_Note", 1.8, new Point3d(-length + 1, -distIn - .6, 0), "IN", itIn.Description, itIn.Description + " " + (j + 1).ToString("D2"), "Description", entColOut);
                        else
                            AddAttributeDefinition(itIn.Layer + "_Note", 1.8, new Point3d(-length + 1, -distIn - .6, 0), "IN", itIn.Description, itIn.Description, "Description", entColOut);
                        // The stub is drawn at the same distance as this connector's texts.
                        ConnectorLines(entColOut, itIn.Layer, "IN", distIn, avc.BlockWidth / 2);
                    }
                }
                for (int i = 0; i < toOutList.Count; i++) // OUT
                {
                    var itOut = toOutList[i];
                    double distOut = avc.ConnectorsOutDistances[i]-2;
                    for (int j = 0; j < Convert.ToInt32(itOut.Quantity); j++)
                    {
                        AddAttributeDefinition(itOut.Layer, 1.6, new Point3d(length + 1, -distOut + .5, 0), "OUT", itOut.ConnectorInfo, itOut.ConnectorInfo, "Type", entColOut);
                        if (Convert.ToInt32(itOut.Quantity) > 1)
                            AddAttributeDefinition(itOut.Layer + "_Note", 1.8, new Point3d(length - 1, -distOut - .6, 0), "OUT", itOut.Description, itOut.Description + " " + (j + 1).ToString("D2"), "Description", entColOut);
                        else
                            AddAttributeDefinition(itOut.Layer + "_Note", 1.8, new Point3d(length - 1, -distOut - .6, 0), "OUT", itOut.Description, itOut.Description, "Description", entColOut);
                        ConnectorLines(entColOut, itOut.Layer, "OUT", distOut, avc.BlockWidth / 2);
                    }
                }
                mod_manuf_attribute(entColOut, acCurDb); // Add "manufacturer" attribute definition to Block
                return entColOut;
            }
        
            //Imports connectors from DB to a list
            private List<Connector> GetConnectors(string connectors, string filterType)
            {
                // Returns an empty list when the string holds no connector.
                var connectorsList = new List<Connector>();
                // The string must not be null, because Regex.IsMatch throws on a null input.
                if (_connectorsRegex.IsMatch(connectors))
                {
                    var connectorsMatches = _connectorsRegex.Matches(connectors);
                    foreach (Match match in connectorsMatches)
                    {
                        // Matches the text of this match again, so that the groups named in the
                        // regex comment can be read.
                        var matches = _connectorsRegex.Match(match.Value);

                        var connector = new Connector();

                        // The layer is what the "Chosen" filter compares with _typeOfSignal.
                        connector.Layer = matches.Groups[2].Value;
                        connector.Quantity = matches.Groups[4].Value;
                        connector.ConnectorInfo = matches.Groups[6].Value;
                        connector.Description = matches.Groups[10].Value;

                        // "Full" keeps every entry, SPACE rows included, in the order of the
                        // string.
                        if (filterType == "Full")
                        {
                            connectorsList.Add(connector);
                        }
                        else
                        {
                            // Other filters drop SPACE rows, so the filtered block has no empty
                            // rows.
                            if (connector.ConnectorInfo == "SPACE" && connector.Description == "SPACE")
                            {
                                continue;
                            }
                            else
                                if (_typeOfSignal.Contains(connector.Layer))
                                connectorsList.Add(connector);
                        }
                    }
                }
                return connectorsList;
            }

            //Calculates block height for ordinary block type
            private void BlockHeight(List<Connector> listIns, List<Connector> listOuts)
            {
                // The same row pitch that BlockEntities uses.
                var spaceH = Convert.ToInt32(ixsato.SHARED.SharedData.Height);
                // With the box ticked the height grows by spaceH - 4, and otherwise it shrinks by
                // the same amount.
                var space = AddFirstLastSpaceCheckBox.IsChecked.GetValueOrDefault() ? spaceH - 4 : -spaceH + 4;
                // Every connector counts by its quantity, SPACE entries included when they are in
                // the list.
                int countIn = listIns.Sum(x => Convert.ToInt32(x.Quantity));//number of total inputs
                int countOut = listOuts.Sum(x => Convert.ToInt32(x.Quantity));//number of total outputs

                // The taller side sets the height. With a pitch of 5, 3 inputs and 5 outputs, it
                // is 5 × 5 + 8 + 1 = 34 when ticked and 32 when not.
                height = countIn < countOut ? countOut * spaceH + 8 + space : countIn * spaceH + 8 + space;
            }
            #endregion
        //End functions

    }
}
