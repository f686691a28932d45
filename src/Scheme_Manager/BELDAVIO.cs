/*
 * Replaces device blocks in the active BricsCAD drawing with blocks generated from a device record
 * picked in an SQLite library. The user picks a library file, a group table and a model, and the
 * selection loads the device into a pixel preview on panel1 that the signal-type checkboxes
 * filter. On Add, each selected equipment item of type Device is found in model space by
 * attributes equal to its Sysname. Each match is labelled by the signal types on its definition's
 * layers, and CreateBlock builds a new definition from the device's IN and OUT connector strings,
 * inserts it at the old position and erases the old reference; a block labelled Rack is only
 * erased. Static fields such as height, length and full_power carry values from the geometry
 * builder to the attribute writer, while count_blocks and count_devices restrict the hard-options
 * dialog to the first block of the run. ToList, ChangeVariable and Change_In_Out carry the option
 * dialogs' choices back into this form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Scheme_Manager.BELDAVIOLight.Additional;
using Scheme_Manager.BELDAVIOLight.DrawFreeLight;
using ixsato.SHARED;

namespace Scheme_Manager
{
    /// <summary>
    /// A dialog that holds the whole replacement workflow: library browsing, preview drawing,
    /// filter selection, and writing the new blocks into the drawing inside one transaction per Add
    /// click.
    /// </summary>
    public class BELDAVIO : System.Windows.Forms.Form
    {
        private static string fullstring, Table, search;
        /// <summary>
        /// Static, so every instance of the form shares it. BlockHeight writes it from the
        /// connector counts, and BordersSquare and the attribute positions in CreateBlock read it,
        /// so BlockEntities must run before those attributes are placed.
        /// </summary>
        private static int height;
        /// <summary>
        /// length is the half-width of the generated block: the border spans x from -length to
        /// +length, and connector lines extend 6 units beyond it. It starts from SharedData.Length,
        /// and Add_Click reloads it before each block. full_power holds extra watts reported by the
        /// hard-options dialog until CreateBlock adds them to the device power once.
        /// </summary>
        private static double length = SharedData.Length, full_power = 0;
        /// <summary>
        /// Database holds the library file name without extension. comboBox2_SelectedIndexChanged
        /// also copies it into manufacturer, which is the value the device lookups and option
        /// dialogs receive.
        /// </summary>
        private static string fullname, Description, manufacturer, model, Database, comment;
        private static string man, m;
        private static int add_count = 0, temps, height_chosen;

        /// <summary>
        /// _allFilters is raised while ChB_All flips every filter box, so each box's CheckedChanged
        /// handler skips its own recompute and redraw during the bulk change.
        /// </summary>
        private bool _allFilters = false, _expandedView = false;

        /// <summary>
        /// Device being placed into the drawing. BlockEntities, CreateBlock and mod_manuf_attribute
        /// read its connectors, power and names, and BlockEntities and mod_manuf_attribute may
        /// overwrite its INs, OUTs and Model with dialog results.
        /// </summary>
        BELDAVIOLight.Additional.Device _dv = new BELDAVIOLight.Additional.Device();
        BELDAVIOLight.Additional.Device _dv_main_device = new BELDAVIOLight.Additional.Device();
        /// <summary>
        /// Device shown in the preview panel. It is loaded on list selection, read by
        /// DrawBlockOnCanvas and panel1_Paint, and kept apart from _dv.
        /// </summary>
        BELDAVIOLight.Additional.Device _previewDevice = new BELDAVIOLight.Additional.Device();
        /// <summary>
        /// Parses one connector entry per match from a device's IN or OUT string. Group 2 is the
        /// text before the colon (the layer), group 4 the digits after it (the quantity), group 6
        /// the text between the underscore and the opening parenthesis (connector info), and group
        /// 10 the text after the parenthesis up to the next backslash (description). For example,
        /// VideoD:2_SDI(Input\ gives VideoD, 2, SDI and Input.
        /// </summary>
        Regex _connectorsRegex = new Regex(@"((.[^:]+)(:)(\d+)(_)((^$)|([^(]*))?([(])(.[^\\]+)?([\\])?)");

        /// <summary>
        /// "Full" draws every connector, while "Chosen" keeps only connectors whose layer is in
        /// _typeOfSignal. The checkbox handlers switch it for the preview.
        /// </summary>
        string _filterType = "Full";
        /// <summary>
        /// Layer keywords of the signal types currently selected, filled either from the checkboxes
        /// or from an existing block's label. GetConnectors filters against it.
        /// </summary>
        List<string> _typeOfSignal = new List<string>();
        List<int> position_chosen = new List<int>(), height_list = new List<int>();
        /// <summary>
        /// count_blocks counts blocks created for the current device, and count_devices counts the
        /// devices processed so far in one Add click. Both being zero marks the very first block,
        /// the only one for which the hard-options dialog can open.
        /// </summary>
        int count_blocks = 0, count_devices = 0;
        System.Windows.Controls.ListBox lb_softOptions;
        /// <summary>
        /// Vertical offset subtracted from the attribute positions under the border. This file only
        /// ever assigns it 0.
        /// </summary>
        double _formConstant = 0;
        List<string> options_list;
        /// <summary>
        /// Pixel height of the preview rectangle, set by DrawBlockOnCanvas and read by
        /// panel1_Paint.
        /// </summary>
        int _canvasDeviceHeight = 0;

        BELDAVIOLight.Additional.SIforReplace sitem;

        /// <summary>
        /// Equipment items handed in by the caller. Add_Click iterates them as
        /// EquipmentList.EquipmentItems and acts only on those whose Type is "Device".
        /// </summary>
        System.Collections.IList sel_items;

        static Bricscad.ApplicationServices.Document acDoc;
        static Teigha.DatabaseServices.Database acCurDb;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button ExpandBTN;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox textBox4;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox ChB_All;
        private System.Windows.Forms.CheckBox Video;
        private System.Windows.Forms.CheckBox Audio;
        private System.Windows.Forms.CheckBox Network;
        private System.Windows.Forms.CheckBox PowerSupply;
        private System.Windows.Forms.CheckBox Intercom;
        private System.Windows.Forms.CheckBox Control;
        private System.Windows.Forms.CheckBox Hybrid;
        private System.Windows.Forms.CheckBox Sync;
        private System.Windows.Forms.CheckBox RF;
        private System.Windows.Forms.CheckBox Fiber;
        private System.Windows.Forms.CheckBox PoE;
        private System.Windows.Forms.CheckBox Data;
        private System.Windows.Forms.CheckBox AudioAnalog;
        private System.Windows.Forms.CheckBox VideoAnalog;
        private System.Windows.Forms.CheckBox SaveFilters_Checkbox;
        private System.Windows.Forms.Label Database_Selected;
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button Add;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel panel1;

        /// <summary>
        /// Builds the controls, then runs the SaveFilters action so the filter boxes start
        /// disabled, then lists the library files. Selecting index 0 raises
        /// comboBox2_SelectedIndexChanged, which loads that library's groups. The try block absorbs
        /// the ArgumentOutOfRangeException that an empty folder causes.
        /// </summary>
        public BELDAVIO(System.Collections.IList _sel_items)
        {
            InitializeComponent();
            Add.Enabled = false;

            // Checks existing filters flag by default
            SaveFilters_Checkbox.Checked = true;
            SaveFilters_CheckboxAction();

            // Each .xml file in the shared folder is a library that is later opened as an SQLite
            // database at the same path, so comboBox2 shows the file name without its extension.
            string[] filePaths = Directory.GetFiles(@"C:\\Users\\Public\\SharedLibrary", "*.xml");
            foreach (string t in filePaths)
            {
                // Skips a file whose name is only an extension, such as ".xml", which would give
                // an empty library name.
                if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(t)))
                {
                    continue;
                }
                comboBox2.Items.Add(Path.GetFileNameWithoutExtension(t));
            }
            try
            {
                comboBox2.SelectedIndex = 0;
            }
            catch (Exception)
            {
            }
            sel_items = _sel_items;
        }

        /// <summary>
        /// Binds comboBox1 to the library's table names in sorted order. SQLite's sequence table
        /// and the Options, backup and Full_Table tables are excluded, so only device groups
        /// appear. Binding a non-empty table selects its first row, which raises
        /// comboBox1_SelectedIndexChanged and loads that group's models.
        /// </summary>
        private void FillDataCombo(string Database)
        {
            using (SQLiteConnection myConnection = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3"))
            {
                myConnection.Open();

                string sqlCommand = "SELECT name  FROM sqlite_master WHERE type='table' AND name IS NOT 'sqlite_sequence' AND name IS NOT 'Options' AND name IS NOT 'Options_Hard' AND name IS NOT 'Full_Table' AND name IS NOT 'Options_Backup' AND name IS NOT 'OptionsHard_Backup' ORDER BY name";
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCommand, myConnection))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);

                    comboBox1.DisplayMember = "name";
                    comboBox1.DataSource = dt;
                }
                myConnection.Close();
            }
        }

        /// <summary>
        /// Returns every model-space block reference carrying a SYSNAME, TERMNAME, PATCHNAME or
        /// RACKNAME attribute whose text equals Sysname exactly and case-sensitively, keyed by
        /// ObjectId with its geometric extents. If one block matched on two of those tags,
        /// Dictionary.Add would throw for the repeated key. Nothing is modified; the transaction is
        /// committed to close it.
        /// </summary>
        private Dictionary<ObjectId, Extents3d> ScanDrawingToFindBlock(string Sysname)
        {
            Dictionary<ObjectId, Extents3d> dict = new Dictionary<ObjectId, Extents3d>();

            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database acCurDb = acDoc.Database;
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;

            using (Teigha.DatabaseServices.Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl;
                acBlkTbl = trans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord acBlkTblRec;
                acBlkTblRec = trans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                             OpenMode.ForRead) as BlockTableRecord;


                foreach (var id in acBlkTblRec)
                {
                    Entity ent = (Entity)trans.GetObject(id, OpenMode.ForRead);

                    if (ent is BlockReference)
                    {
                        BlockReference blkRef =
                            (BlockReference)ent;

                        AttributeCollection attCol = blkRef.AttributeCollection;

                        foreach (ObjectId attId in attCol)
                        {
                            AttributeReference attRef =
                                (AttributeReference)trans.GetObject(attId, OpenMode.ForRead);
                            if (attRef.Tag == "SYSNAME")
                            {
                                if (attRef.TextString.Equals(Sysname))
                                    dict.Add(blkRef.ObjectId, blkRef.GeometricExtents);
                            }
                            if (attRef.Tag == "TERMNAME")
                            {
                                if (attRef.TextString.Equals(Sysname))
                                    dict.Add(blkRef.ObjectId, blkRef.GeometricExtents);
                            }
                            if (attRef.Tag == "PATCHNAME")
                            {
                                if (attRef.TextString.Equals(Sysname))
                                    dict.Add(blkRef.ObjectId, blkRef.GeometricExtents);
                            }
                            if (attRef.Tag == "RACKNAME")
                            {
                                if (attRef.TextString.Equals(Sysname))
                                    dict.Add(blkRef.ObjectId, blkRef.GeometricExtents);
                            }
                        }
                    }
                }
                trans.Commit();
            }
            return dict;
        }

        /// <summary>
        /// Labels each found block by the signal types it contains. For each block, the layers of
        /// the entities inside its definition are reduced to a fixed set of keywords by substring
        /// match, deduplicated and joined with commas. A definition with none of the keywords is
        /// labelled "No Connectors". Equal labels are then numbered so that every block gets a
        /// distinct value, and the result is built in label order.
        /// </summary>
        private Dictionary<ObjectId, string> FindVersionsOfBlock(Dictionary<ObjectId, Extents3d> dict)
        {
            Dictionary<ObjectId, string> version_dict = new Dictionary<ObjectId, string>();
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database acCurDb = acDoc.Database;
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;

            using (Teigha.DatabaseServices.Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl;
                acBlkTbl = trans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (var item in dict)
                {
                    BlockReference insert = (BlockReference)trans.GetObject(item.Key, OpenMode.ForRead);

                    BlockTableRecord fullBlock;
                    // insert.Name names the definition behind the reference, so every copy of one
                    // definition scans the same entities.
                    fullBlock = trans.GetObject(acBlkTbl[insert.Name], OpenMode.ForRead) as BlockTableRecord;

                    List<string> layers = new List<string>();

                    foreach (var y in fullBlock)
                    {
                        Entity ent = (Entity)trans.GetObject(y, OpenMode.ForRead);
                        layers.Add(ent.Layer);
                    }
                    IEnumerable<string> distinctLayers = layers.Distinct();

                    
                    List<string> distinctLayersMod = new List<string> { };
                    // One layer name can match several keywords; a name holding both "LAN" and
                    // "Data" adds both. Keywords join the label in the order they are first found,
                    // entity by entity and then keyword by keyword in this list.
                    foreach (var x in distinctLayers)
                    {
                        if (x.Contains("VideoD")) distinctLayersMod.Add("VideoD");
                        if (x.Contains("VideoA")) distinctLayersMod.Add("VideoA");
                        if (x.Contains("AudioD")) distinctLayersMod.Add("AudioD");
                        if (x.Contains("AudioA")) distinctLayersMod.Add("AudioA");
                        if (x.Contains("LAN")) distinctLayersMod.Add("LAN");
                        if (x.Contains("CTRL")) distinctLayersMod.Add("CTRL");
                        if (x.Contains("Sync")) distinctLayersMod.Add("Sync");
                        if (x.Contains("Fibre")) distinctLayersMod.Add("Fibre");
                        if (x.Contains("Data")) distinctLayersMod.Add("Data");
                        if (x.Contains("PWR")) distinctLayersMod.Add("PWR");
                        if (x.Contains("PoE")) distinctLayersMod.Add("PoE");
                        if (x.Contains("RF")) distinctLayersMod.Add("RF");
                        if (x.Contains("Hybrid")) distinctLayersMod.Add("Hybrid");
                        if (x.Contains("Intercom")) distinctLayersMod.Add("Intercom");
                        if (x.Contains("Rack")) distinctLayersMod.Add("Rack");
                        if (x.Contains("Term")) distinctLayersMod.Add("Term");
                        if (x.Contains("Patch")) distinctLayersMod.Add("Patch");
                    }
                    IEnumerable<string> distinctLayersFinal = distinctLayersMod.Distinct();

                    string listOfDeviceTypes = "";

                    foreach (var a in distinctLayersFinal) {
                        listOfDeviceTypes = listOfDeviceTypes + a + ",";
                    }

                    // Drops the trailing comma, so "VideoD,LAN," becomes "VideoD,LAN".
                    if (listOfDeviceTypes == "") listOfDeviceTypes = "No Connectors"; else listOfDeviceTypes = listOfDeviceTypes.Remove(listOfDeviceTypes.Length - 1);

                    version_dict.Add(insert.ObjectId, listOfDeviceTypes);
                }
                trans.Commit();
            }

            // Numbers duplicate labels. Three blocks all labelled "VideoD,LAN" become "VideoD,LAN
            // 01", "VideoD,LAN 02" and "VideoD,LAN 03". Later passes no longer match those entries
            // because their suffixes now differ. Unique labels keep no number.
            for (int i_1 = 0; i_1 < version_dict.Count; i_1++)
            {
                int count_1 = 2;
                bool added_1 = false;
                for (int i_2 = i_1+1; i_2 < version_dict.Count; i_2++)
                {
                    if (version_dict.ElementAt(i_1).Value.Equals(version_dict.ElementAt(i_2).Value)) {
                        added_1 = true;
                        string tempStr_1 = version_dict.ElementAt(i_2).Value;
                        // Numbers below 10 get a leading zero, so suffixes stay two digits up to
                        // 99: 2 gives " 02" and 12 gives " 12".
                        if (count_1 < 10)
                        {
                            version_dict[version_dict.ElementAt(i_2).Key] = tempStr_1 + " 0" + count_1.ToString();
                        }
                        else
                        {
                            version_dict[version_dict.ElementAt(i_2).Key] = tempStr_1 + " " + count_1.ToString();
                        }
                        count_1++;
                    }
                    
                }
                // The first holder of a duplicated label is suffixed only after the inner loop, so
                // its value still equals the later entries while they are compared.
                if (added_1)
                {
                    version_dict[version_dict.ElementAt(i_1).Key] = version_dict.ElementAt(i_1).Value + " 01";
                    added_1 = false;
                }
            }
            

            // Add_Click walks the returned dictionary, whose pairs are inserted here in ascending
            // label order.
            Dictionary<ObjectId, string> version_dict_result = version_dict
                .OrderBy(x => x.Value)
                .ToDictionary(x => x.Key, x => x.Value);

            return version_dict_result;
        }

        /// <summary>
        /// Runs the replacement for every selected device. The chosen model is read from Full_Table
        /// once and shared through ToList.main_device. Then, in a single transaction, each selected
        /// item of type Device has its matching blocks found and labelled, its layers created, and
        /// each labelled block rebuilt by CreateBlock. The transaction commits once after all
        /// devices, and the shared static and ToList state is reset so the next run starts fresh.
        /// </summary>
        private void Add_Click(object sender, EventArgs e)
        {
            Close();
            SIforReplace sitem = new BELDAVIOLight.Additional.SIforReplace();

            Bricscad.ApplicationServices.Document acDoc;
            Teigha.DatabaseServices.Database acCurDb;

            if (Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument == null) return;

            acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            acCurDb = acDoc.Database;
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;

            count_devices = 0;

            System.Collections.IList SelAdevice = sel_items;

            // Getting main Device Information (From table)
            DataRowView rowSelected = (DataRowView)listBox1.SelectedItem;
            string model = rowSelected["Model"].ToString();
            // manufacturer holds the library name here, so the lookup key is library plus model.
            // The list must be bound to a table with a Model column, otherwise the indexer above
            // throws.
            _dv = SQLite.GetDeviceInfo(Database, "Full_Table", manufacturer, model);
            ToList.main_device = _dv;

            using (Teigha.DatabaseServices.Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                foreach (EquipmentList.EquipmentItems x in SelAdevice)
                {
                    // Each device starts again from the shared device record and then gets its own
                    // Sysname, Location and IP below.
                    _dv = ToList.main_device;

                    EquipmentList.EquipmentItems y = x;
                    if (y.Type != "Device") continue;

                    List<ObjectId> ids = new List<ObjectId> { };

                    sitem.siSysname = y.Sysname;
                    sitem.siLocation = y.Location;
                    sitem.siIP = y.IP;

                    string Sysname = x.Sysname;
                    // Blocks are found by their name attributes and then labelled by signal type.
                    // The labelled dictionary drives the replacement loop below.
                    Dictionary<ObjectId, Extents3d> scanned = ScanDrawingToFindBlock(Sysname);
                    Dictionary<ObjectId, string> dic = FindVersionsOfBlock(scanned);

                    sitem.siDic = dic;

                    BlockTable acBlkTbl;
                    acBlkTbl = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                    BlockTableRecord acBlkTblRec;
                    acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                    // Collects every model-space block reference with any attribute, of any tag,
                    // equal to the Sysname; a block with two such attributes is listed twice. In
                    // this method the list is only stored on sitem.
                    foreach (ObjectId acObjId in acBlkTblRec)
                    {
                        if (acObjId.ObjectClass.Name != "AcDbBlockReference")
                        {
                            continue;
                        }

                        BlockReference acBlkRef;
                        acBlkRef = (BlockReference)tr.GetObject(acObjId, OpenMode.ForRead);

                        AttributeCollection atc = acBlkRef.AttributeCollection;
                        foreach (ObjectId ati in atc)
                        {
                            AttributeReference acAtt = tr.GetObject(ati, OpenMode.ForRead) as AttributeReference;

                            if (acAtt.TextString == y.Sysname)
                            {
                                ids.Add(acBlkRef.ObjectId);
                            }
                            else { continue; }

                        }

                    }
                    sitem.ids = ids;

                    // Layer names are collected from the unfiltered connector lists, so every
                    // layer the device uses exists whatever filter a block is later drawn with.
                    AutoCADLayers.AddLayers();

                    List<BELDAVIOLight.Additional.Connector> layerConnectorsIn = GetConnectors(_dv.INs, "Full");
                    List<BELDAVIOLight.Additional.Connector> layerConnectorsOut = GetConnectors(_dv.OUTs, "Full");
                    List<string> layersToAdd = layerConnectorsIn.Select(conn => conn.Layer).Distinct().ToList();
                    layersToAdd.AddRange(layerConnectorsOut.Select(conn => conn.Layer).Distinct().ToList());
                    layersToAdd = layersToAdd.Distinct().ToList();
                    AutoCADLayers.AddLayers(layersToAdd);

                    _dv.Sysname = sitem.siSysname;
                    _dv.Location = sitem.siLocation;
                    _dv.IP = sitem.siIP;

                    // _formConstant is already 0 whenever this runs, so the attribute offsets in
                    // CreateBlock get no extra shift.
                    if (_dv.BlockForm.Contains("Square")) _formConstant = 0;

                    count_blocks = 0;

                    // One pass runs per found block, in label order. With Save Existing Filters
                    // checked, the filter comes from that block's label, so "VideoD,LAN 02" keeps
                    // only VideoD and LAN connectors; otherwise the filter comes from the
                    // checkboxes. The flag is reset to null after each block, so the stored list
                    // in ToList is used only when the flag is already set on entry.
                    foreach (var z in sitem.siDic)
                    {
                        if (ToList.SaveFilters_Checkbox_Checked == null)
                        {
                            if (SaveFilters_Checkbox.Checked)
                            {
                                GetSelectedTypesForReplace(z.Value);
                                ToList.SaveFilters_Checkbox_Checked = "Yes";
                            }
                            else
                            {
                                GetSelectedTypes();
                                ToList.SaveFilters_Checkbox_Checked = "No";
                            }
                                
                        }
                        else _typeOfSignal = ToList.typeOfSignal_stored;

                        // length is reloaded before each block because CreateBlock reads it for
                        // the border and connector positions.
                        length = SharedData.Length;

                        // An empty filter, for example from a "No Connectors" label, draws every
                        // connector; otherwise only the listed types are drawn.
                        if (_typeOfSignal.Count() == 0)
                        {
                            CreateBlock(_dv.FullName, "Full", z, tr, acCurDb);
                        }
                        else { 
                            CreateBlock(_dv.FullName, "Chosen", z, tr, acCurDb);
                        }
                        ToList.SaveFilters_Checkbox_Checked = null;

                    }

                    

                    // If any found block of this device is labelled Rack, DrawFreeLight is
                    // constructed with the device, the open transaction and the document. The
                    // break keeps it to one construction per device.
                    foreach (var textEnt in sitem.siDic)
                    {

                        if (textEnt.Value.Contains("Rack"))
                        {
                            DrawFreeLight drw = new DrawFreeLight(_dv, tr, acDoc);
                            break;
                        }

                    }
                    count_blocks = 0;
                    count_devices++;
                }
                tr.Commit();

                // options_list is assigned only inside CreateBlock, so it is null when no block
                // was rebuilt, and the empty catch absorbs that case.
                try
                {
                    options_list.RemoveRange(0, options_list.Count());
                }
                catch   {
                }
                

                ToList.purgeList();
                full_power = 0;
                
            }
            // Clears the filter, the cached soft-option list, the shared device and the filter
            // flag. A later Add click therefore derives filters again, and it opens the
            // soft-options dialog for its first block.
            _typeOfSignal.Clear();
            ToList.lb_so_temp = null;
            ToList.main_device = null;
            ToList.SaveFilters_Checkbox_Checked = null;
            DialogResult = DialogResult.OK;

        }

        

        /// <summary>
        /// Builds the filter from the checkboxes, mapping each box to the layer keyword used in
        /// connector strings (Fiber to "Fibre", Network to "LAN", PowerSupply to "PWR", Control to
        /// "CTRL"), and publishes it in ToList.
        /// </summary>
        private void GetSelectedTypes()
        {
            _typeOfSignal.Clear();
            if (Video.Checked == true) { _typeOfSignal.Add("VideoD"); }
            if (Audio.Checked == true) { _typeOfSignal.Add("AudioD"); }
            if (VideoAnalog.Checked == true) { _typeOfSignal.Add("VideoA"); }
            if (AudioAnalog.Checked == true) { _typeOfSignal.Add("AudioA"); }
            if (Network.Checked == true) { _typeOfSignal.Add("LAN"); }
            if (Control.Checked == true) { _typeOfSignal.Add("CTRL"); }
            if (Sync.Checked == true) { _typeOfSignal.Add("Sync"); }
            if (Fiber.Checked == true) { _typeOfSignal.Add("Fibre"); }
            if (PowerSupply.Checked == true) { _typeOfSignal.Add("PWR"); }
            if (Data.Checked == true) { _typeOfSignal.Add("Data"); }
            if (PoE.Checked == true) { _typeOfSignal.Add("PoE"); }
            if (RF.Checked == true) { _typeOfSignal.Add("RF"); }
            if (Hybrid.Checked == true) { _typeOfSignal.Add("Hybrid"); }
            if (Intercom.Checked == true) { _typeOfSignal.Add("Intercom"); }
            ToList.typeOfSignal_stored = _typeOfSignal;
        }
        /// <summary>
        /// Applies the same mapping to a block label, so "AudioA,PWR 01" yields AudioA and PWR.
        /// Matching is by substring, so the Rack, Term and Patch keywords of a label add nothing.
        /// </summary>
        private void GetSelectedTypesForReplace(string a)
        {
            _typeOfSignal.Clear();
            if (a.Contains("VideoD")) { _typeOfSignal.Add("VideoD"); }
            if (a.Contains("AudioD")) { _typeOfSignal.Add("AudioD"); }
            if (a.Contains("VideoA")) { _typeOfSignal.Add("VideoA"); }
            if (a.Contains("AudioA")) { _typeOfSignal.Add("AudioA"); }
            if (a.Contains("LAN")) { _typeOfSignal.Add("LAN"); }
            if (a.Contains("CTRL")) { _typeOfSignal.Add("CTRL"); }
            if (a.Contains("Sync")) { _typeOfSignal.Add("Sync"); }
            if (a.Contains("Fibre")) { _typeOfSignal.Add("Fibre"); }
            if (a.Contains("PWR")) { _typeOfSignal.Add("PWR"); }
            if (a.Contains("Data")) { _typeOfSignal.Add("Data"); }
            if (a.Contains("PoE")) { _typeOfSignal.Add("PoE"); }
            if (a.Contains("RF")) { _typeOfSignal.Add("RF"); }
            if (a.Contains("Hybrid")) { _typeOfSignal.Add("Hybrid"); }
            if (a.Contains("Intercom")) { _typeOfSignal.Add("Intercom"); }
            ToList.typeOfSignal_stored = _typeOfSignal;
        }

        /// <summary>
        /// Enables Add when the list has rows, then loads the selected model for the preview and
        /// shows its comment. Any failure, such as a row without a Model column or a failed lookup,
        /// disables Add. The finally block disables it again whenever nothing is selected.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox1.Items.Count == 0)
            {
                Add.Enabled = false;
            }
            else
            {
                Add.Enabled = true;
            }
            try
            {
                try
                {
                    DataRowView rowSelected = (DataRowView)listBox1.SelectedItem;
                    string model = rowSelected["Model"].ToString();

                    _previewDevice = SQLite.GetDeviceInfo(Database, "Full_Table", manufacturer, model);
                    textBox4.Text = _previewDevice.Comment;

                    DrawBlockOnCanvas();
                }
                catch (Exception) {
                    Add.Enabled = false;
                }
            }
            finally
            {
                if (listBox1.SelectedIndex == -1)
                {
                    Add.Enabled = false;
                }
            }
        }
        /// <summary>
        /// Re-reads the checkboxes, then recomputes the preview size under the current filter and
        /// forces a repaint.
        /// </summary>
        private void DrawBlockOnCanvas()
        {
            _typeOfSignal.Clear();
            GetSelectedTypes();

            List<BELDAVIOLight.Additional.Connector> _lstIns = GetConnectors(_previewDevice.INs, _filterType);
            List<BELDAVIOLight.Additional.Connector> _lstOuts = GetConnectors(_previewDevice.OUTs, _filterType);

            int _connectorsInQty = _lstIns.Sum(x => System.Convert.ToInt32(x.Quantity));
            int _connectorsOutQty = _lstOuts.Sum(x => System.Convert.ToInt32(x.Quantity));

            // The taller side sets the height, at 20 px per connector plus 80. For example, 3
            // inputs and 5 outputs give 5*20+80 = 180, and the panel grows to 280 to leave room
            // below the box.
            _canvasDeviceHeight = _connectorsInQty < _connectorsOutQty ? _connectorsOutQty * 20 + 80 : _connectorsInQty * 20 + 80;

            panel1.Height = _canvasDeviceHeight + 100;


            // Removing before adding keeps exactly one Paint and one Scroll handler attached
            // however often the preview is redrawn. Removing a handler that was never added has no
            // effect.
            panel1.Paint -= new PaintEventHandler(panel1_Paint);
            panel1.Scroll -= new ScrollEventHandler(panel1_Scroll);
            panel1.Paint += new PaintEventHandler(panel1_Paint);
            panel1.Scroll += new ScrollEventHandler(panel1_Scroll);
            panel1.Refresh();

        }
        /// <summary>
        /// Expands an IN or OUT string into Connector objects. With "Full" or an empty filter every
        /// match is kept. Otherwise, placeholder rows whose info and description are both SPACE are
        /// dropped, and the rest are kept only if their layer is in _typeOfSignal. For
        /// VideoD:2_SDI(In\LAN:1_RJ45(Net\ and filter [LAN], only the LAN connector remains. A
        /// string with no match gives an empty list.
        /// </summary>
        private List<BELDAVIOLight.Additional.Connector> GetConnectors(string connectors, string filterType)
        {
            List<BELDAVIOLight.Additional.Connector> _connectors = new List<BELDAVIOLight.Additional.Connector>();
            if (_connectorsRegex.IsMatch(connectors))
            {
                MatchCollection _matches = _connectorsRegex.Matches(connectors);
                foreach (Match _match in _matches)
                {
                    // Matching the matched text again yields the same groups that _match already
                    // holds.
                    Match _connector = _connectorsRegex.Match(_match.Value);

                    BELDAVIOLight.Additional.Connector _conn = new BELDAVIOLight.Additional.Connector();
                    _conn.Layer = _connector.Groups[2].Value;
                    _conn.Quantity = _connector.Groups[4].Value;
                    _conn.ConnectorInfo = _connector.Groups[6].Value;
                    _conn.Description = _connector.Groups[10].Value;
                    if (filterType == "Full" || _typeOfSignal.Count == 0)
                    {
                        _connectors.Add(_conn);
                    }
                    else
                    {
                        if (_conn.ConnectorInfo == "SPACE" && _conn.Description == "SPACE") { continue; }
                        else 
                        {
                            if (_typeOfSignal.Contains(_conn.Layer)) _connectors.Add(_conn);
                        }
                    }
                }
            }
            return _connectors;
        }

        /// <summary>
        /// An empty box lists every non-null model of the current group because the pattern becomes
        /// "%%". Any other text searches Full_Table case-insensitively, since both sides are
        /// upper-cased, so typing "sdi" matches "Router SDI 4". The designer also wires this
        /// handler to VisibleChanged, so showing the box fills the list. Errors are swallowed, for
        /// example when no group has been chosen yet.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(textBox1.Text))
            {
                try
                {
                    using (SQLiteConnection myConnection = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3"))
                    {
                        myConnection.Open();

                        // A table name cannot be a parameter, so it is spliced in single quotes
                        // with any apostrophe doubled, and SQLite reads a quoted string in FROM as
                        // a table name. The search text goes through @search.
                        string sqlCommand = "SELECT Model  FROM '" + Table.Replace("'", "''") + "' WHERE upper(Model) LIKE @search ORDER BY Model";
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCommand, myConnection))
                        {
                            adapter.SelectCommand.Parameters.AddWithValue("@search", "%" + textBox1.Text.ToUpper() + "%");
                            DataTable dt = new DataTable();
                            adapter.Fill(dt);

                            listBox1.DisplayMember = "Model";
                            listBox1.DataSource = dt;
                        }
                        myConnection.Close();
                    }
                }
                catch (Exception)
                {
                }
                // Clears the selection after the reload so that no model is preselected.
                listBox1.SelectedIndex = -1;
            }
            else
            {
                try
                {
                    using (SQLiteConnection myConnection = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3"))
                    {
                        myConnection.Open();
                        string sqlCommand = "SELECT Model  FROM Full_Table WHERE upper(Model) LIKE @search ORDER BY Model";
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCommand, myConnection))
                        {
                            adapter.SelectCommand.Parameters.AddWithValue("@search", "%" + textBox1.Text.ToUpper() + "%");
                            DataTable dt = new DataTable();
                            adapter.Fill(dt);
                            listBox1.DisplayMember = "Model";
                            listBox1.DataSource = dt;
                        }
                        myConnection.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
              
        }
        /// <summary>
        /// Lists every device of the current group as "Manufacturer Model" under a FullDevice
        /// column, ordered by manufacturer.
        /// </summary>
        private void ConnectToSQL_Click(object sender, EventArgs e)
        {
            Table = comboBox1.Text;

            using (SQLiteConnection myConnection = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3"))
            {
                myConnection.Open();
                // || concatenates the two columns around a space, so manufacturer "LibA" and model
                // "X10" give "LibA X10".
                string sqlCommand = "select Manufacturer || ' ' || Model as FullDevice from '" + Table.Replace("'", "''") + "' ORDER BY Manufacturer";
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCommand, myConnection))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    listBox1.DisplayMember = "FullDevice";
                    listBox1.DataSource = dt;
                }
                myConnection.Close();
            }

        }

        /// <summary>
        /// Loads the models of the chosen group into listBox1 and enables Add only when at least
        /// one exists.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            Table = comboBox1.Text;
            using (SQLiteConnection myConnection = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3"))
            {
                myConnection.Open();
                string sqlCommand = "select Model from '" + Table.Replace("'", "''") + "' ORDER BY Model";
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCommand, myConnection))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);

                    listBox1.DisplayMember = "Model";
                    listBox1.DataSource = dt;
                }
                myConnection.Close();
            }
            if (listBox1.Items.Count == 0)
            {
                Add.Enabled = false;
            }
            else
            {
                Add.Enabled = true;
            }
        }
        

        /// <summary>
        /// Searches Full_Table for models that contain the static search text, comparing
        /// case-insensitively.
        /// </summary>
        private void Find_Click(object sender, EventArgs e)
        {
            try
            {
                using (SQLiteConnection myConnection = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3"))
                {
                    myConnection.Open();
                    string sqlCommand = "SELECT Model from Full_Table WHERE upper(Model) LIKE @search ORDER BY Model";
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlCommand, myConnection))
                    {
                        adapter.SelectCommand.Parameters.AddWithValue("@search", "%" + search.ToUpper() + "%");
                        DataTable dt = new DataTable();
                        adapter.Fill(dt);

                        listBox1.DisplayMember = "Model";
                        listBox1.DataSource = dt;
                    }
                    myConnection.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a new block definition for one found block and swaps it in. The definition gets
        /// its geometry from BlockEntities. A block labelled Rack is then erased without
        /// replacement; any other gets a new reference at its old insertion point that carries the
        /// device attributes, and then the old reference is erased. Every object goes into the
        /// caller's transaction, which commits it. count_blocks grows in both cases, so later
        /// blocks skip the first-block dialogs.
        /// </summary>
        public void CreateBlock(string block_name, string filterType, KeyValuePair<ObjectId, string> _xx, Teigha.DatabaseServices.Transaction tr, Teigha.DatabaseServices.Database db)
        {

            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // The lock is held for the whole rebuild, including the modal option dialogs opened
            // from BlockEntities and Options_form.
            using (acDoc.LockDocument())
            {
                BlockTable acBlkTbl;
                acBlkTbl = tr.GetObject(db.BlockTableId,
                                      OpenMode.ForRead) as BlockTable;

                // NamesAndSymbols derives the name from the device full name and the block table,
                // and special characters are stripped before the name is set on the record.
                String blockName = NamesAndSymbols.GetBlockNameForInserting(acBlkTbl, block_name);



                BlockTableRecord acBlkTblRec = new BlockTableRecord();

                String nonSpecialBlockName = NamesAndSymbols.RemoveSpecialCharacters(blockName);

                acBlkTblRec.Name = nonSpecialBlockName;
                
                // The block table was opened for read, so it is upgraded before the new record is
                // added.
                acBlkTbl.UpgradeOpen();
                Bricscad.ApplicationServices.Application.UpdateScreen();

                // New objects must be registered with the transaction to be saved when Add_Click
                // commits.
                ObjectId btrId = acBlkTbl.Add(acBlkTblRec);
                tr.AddNewlyCreatedDBObject(acBlkTblRec, true);

                DBObjectCollection collecEnt = BlockEntities(length, btrId, filterType);

                foreach (Entity x in collecEnt)
                {
                    acBlkTblRec.AppendEntity(x);
                    acBlkTblRec.Explodable = true;
                    tr.AddNewlyCreatedDBObject(x, true);
                }


                // Delete Old block
                BlockReference insert = tr.GetObject(_xx.Key, OpenMode.ForWrite) as BlockReference;

                // The label alone decides. A label containing Rack removes the old block without a
                // replacement, although the new definition above still stays in the block table.
                if (_xx.Value.Contains("Rack"))
                {
                    insert.Erase();
                }
                else
                {
                    // The replacement keeps only the position of the old reference; the new one
                    // has the default rotation and scale.
                    Point3d newPoint = new Point3d(insert.Position.X, insert.Position.Y, insert.Position.Z);
                    BlockTableRecord acBlkTblRecR;
                    acBlkTblRecR = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    BlockReference acBlkRefR = new BlockReference(newPoint, btrId);
                    acBlkTblRecR.AppendEntity(acBlkRefR);

                    acBlkRefR.BlockUnit = Teigha.DatabaseServices.UnitsValue.Millimeters;

                    tr.AddNewlyCreatedDBObject(acBlkRefR, true);

                    // Attribute rows hang from the border height. With height 28, SYSNAME sits at
                    // y 3 above the top edge and POWER at y -25.5, just inside the bottom edge at
                    // -26. LOCATION sits at -29, USER at -30, IP at -32, and MODEL and the hard
                    // options at -39.
                    AttributeDefinition attSysname = new AttributeDefinition();
                    AttributeAdd addSysname = new AttributeAdd(attSysname, 2.5, "SYSNAME", _dv.Sysname, "Device_Sysname",
                        new Point3d(0, 0 + 3, 0), false, acBlkTblRec, tr, acBlkRefR);

                    AttributeDefinition attLocation = new AttributeDefinition();
                    AttributeAdd addLocation = new AttributeAdd(attLocation, 2, "LOCATION", _dv.Location, "Comment",
                        new Point3d(0, -height - 1 - _formConstant, 0), false, acBlkTblRec, tr, acBlkRefR);

                    AttributeDefinition attIP = new AttributeDefinition();
                    AttributeAdd addIP = new AttributeAdd(attIP, 2, "IP", _dv.IP, "Comment",
                        new Point3d(0, -height - 4 - _formConstant, 0), false, acBlkTblRec, tr, acBlkRefR);
                    
                    AttributeDefinition attModel = new AttributeDefinition();
                    // MODEL joins the library name from comboBox2 with the model, so library
                    // "LibA" and model "X10" give "LibA X10".
                    AttributeAdd addModel = new AttributeAdd(attModel, 2, "MODEL", comboBox2.SelectedItem.ToString() + " " + _dv.Model, "Comment",
                        new Point3d(0, -height - 11 - _formConstant, 0), true, acBlkTblRec, tr, acBlkRefR);


                    // Hard options come from ToList, filled by the hard-options dialog. Each one
                    // becomes HARD OPTION 1, 2 and so on at the same position.
                    options_list = ToList.getList();
                    for (int i = 0; i < options_list.Count; i++)
                    {
                        AttributeDefinition attOption = new AttributeDefinition();
                        AttributeAdd addOption = new AttributeAdd(attOption, 2, "HARD OPTION " + (i + 1).ToString(), options_list.ElementAt(i), "Comment",
                            new Point3d(0, -height - 11 - _formConstant, 0), true, acBlkTblRec, tr, acBlkRefR);
                    }

                    if (_dv.SoftOptions.Contains("Yes"))
                    {
                        // The soft-options dialog opens for the first block of the run, or when no
                        // option list is cached in ToList. Otherwise the cached list is copied
                        // into OPTION 1, 2 and so on at text size 1, 12 units below the height.
                        if ((count_blocks == 0 && count_devices == 0) || ToList.lb_so_temp == null)
                        {
                            Options_form(manufacturer, model, acBlkTblRec, tr, acBlkRefR, Database);
                        }
                        else
                        {
                            lb_softOptions = ToList.lb_so_temp;
                            for (int i = 0; i < lb_softOptions.Items.Count; i++)
                            {
                                var listOption = lb_softOptions.Items[i].ToString();
                                AttributeDefinition attOption = new AttributeDefinition();
                                AttributeAdd addOption = new AttributeAdd(attOption, 1, "OPTION " + (i + 1).ToString(), listOption, "Comment",
                                    new Point3d(0, -12 - height, 0), true, acBlkTblRec, tr, acBlkRefR);
                            }
                        }

                    }

                    AttributeDefinition attPower = new AttributeDefinition();

                    // The hard-options power delta is added and then cleared, so later blocks do
                    // not add it a second time.
                    if (full_power != 0)
                    {
                        _dv.Power = _dv.Power + full_power;
                        full_power = 0;
                    }

                    AttributeAdd addPower = new AttributeAdd(attPower, 2, "POWER", _dv.Power.ToString() + " W", "Comment",
                        new Point3d(0, -height + 2.5 - _formConstant, 0), false, acBlkTblRec, tr, acBlkRefR);

                    AttributeDefinition attUser = new AttributeDefinition();
                    AttributeAdd addUser = new AttributeAdd(attUser, 2, "USER", _dv.User, "Comment",
                        new Point3d(0, -height - 2 - _formConstant, 0), true, acBlkTblRec, tr, acBlkRefR);


                    
                    // The old reference is erased only after the new one and its attributes exist.
                    insert.Erase();

                }

            }
            count_blocks++;
        }

       /// <summary>
       /// Produces the entities of the new definition: border, connector attribute definitions,
       /// connector lines, and the manufacturer and model titles. For the first block of the run it
       /// first opens the hard-options dialog, whose chosen connectors and power delta replace
       /// _dv.INs, _dv.OUTs and full_power. Rows are 4 units apart starting at y -6, with inputs on
       /// the left and outputs on the right.
       /// </summary>
       private Teigha.DatabaseServices.DBObjectCollection BlockEntities(double length, ObjectId btrId, string filterType)
        {
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database acCurDb = acDoc.Database;

            Teigha.DatabaseServices.DBObjectCollection ents = new Teigha.DatabaseServices.DBObjectCollection();

            // HardOptions is modal, so the Change_In_Out and ChangeVariable values read next are
            // the ones set when it closed.
            if (_dv.HardOptions.Contains("Yes") && count_blocks == 0 && count_devices == 0)
            {
                Hard_Options(manufacturer, model, Database, _dv.INs, _dv.OUTs); // Dialog resulted form
                _dv.INs = Change_In_Out.getConn_In();
                _dv.OUTs = Change_In_Out.getConn_Out();
                full_power = ChangeVariable.getValueDouble();
            }

            List<BELDAVIOLight.Additional.Connector> lstConnectorsIn = GetConnectors(_dv.INs, filterType);
            List<BELDAVIOLight.Additional.Connector> lstConnectorsOut = GetConnectors(_dv.OUTs, filterType);

            // Must precede BordersSquare and the attribute placement in CreateBlock, because both
            // read height.
            BlockHeight(lstConnectorsIn, lstConnectorsOut);

            // Borders
            if (_dv.BlockForm.Contains("Square")) BordersSquare(ents);

            // count is the row index on one side. Each unit of a connector takes its own row, so a
            // quantity of 3 uses three rows.
            int count = 0;

            // Функция для обработки входов устройства
            foreach (BELDAVIOLight.Additional.Connector _it in lstConnectorsIn)
            {
                for (int i = 0; i < System.Convert.ToInt32(_it.Quantity); i++)
                {
                    // For row j the type text ends at x -length-1, 0.5 above the connector line at
                    // y -6-4j, and is right-aligned so it sits left of the line. The description
                    // starts at x -length+1, 0.6 below the line and inside the border.
                    AddAttributeDefinition(_it.Layer, 1.6, new Point3d(-length-1, -6-count*4 + 0.5, 0), "IN", _it.ConnectorInfo, _it.ConnectorInfo, "Type", ents);
                    
                    // Multi-unit connectors number their descriptions: quantity 2 with description
                    // "Input" gives "Input 01" and "Input 02" on two rows.
                    if (System.Convert.ToInt32(_it.Quantity) > 1)
                    {
                        AddAttributeDefinition(_it.Layer + "_Note", 1.8, new Point3d(-length+1, -6 - count * 4 - 0.6, 0), "IN", _it.Description, _it.Description + " " + (i + 1).ToString("D2"), "Description", ents);
                    }
                    else
                    {
                        AddAttributeDefinition(_it.Layer + "_Note", 1.8, new Point3d(-length + 1, -6 - count*4 - 0.6, 0), "IN", _it.Description, _it.Description, "Description", ents);
                    }
                    ConnectorLines(ents, _it.Layer, "IN", count);

                    count++;
                }
            }
            // Outputs restart at row 0, so the two sides share rows and the height follows the
            // longer side.
            count = 0;

            // Функция для обработки выходов устройства
            foreach (BELDAVIOLight.Additional.Connector _it in lstConnectorsOut)
            {
                for (int i = 0; i < System.Convert.ToInt32(_it.Quantity); i++)
                {
                    // Mirrors the input layout: the type text is left-aligned from x length+1
                    // outside the border, and the description is right-aligned at x length-1
                    // inside it.
                    AddAttributeDefinition(_it.Layer, 1.6, new Point3d(length+1, -6 - count * 4 + 0.5, 0), "OUT", _it.ConnectorInfo, _it.ConnectorInfo, "Type", ents);

                    if (System.Convert.ToInt32(_it.Quantity) > 1)
                    {
                        AddAttributeDefinition(_it.Layer + "_Note", 1.8, new Point3d(length-1, -6 - count * 4 - 0.6, 0), "OUT", _it.Description, _it.Description + " " + (i + 1).ToString("D2"), "Description", ents);
                    }
                    else
                    {
                        AddAttributeDefinition(_it.Layer + "_Note", 1.8, new Point3d(length - 1, -6 - count * 4 - 0.6, 0), "OUT", _it.Description, _it.Description, "Description", ents);
                    }
                    ConnectorLines(ents, _it.Layer, "OUT", count);

                    count++;
                }
            }

            mod_manuf_attribute(ents, acCurDb);

            return ents;
        }

       /// <summary>
       /// Creates one constant, verifiable attribute definition. Inputs right-align their type text
       /// and left-align their description, and outputs do the reverse, so both read outward from
       /// the border. Right alignment uses AlignmentPoint and left alignment uses Position. If the
       /// layer assignment throws, the definition stays on its default layer.
       /// </summary>
       private void AddAttributeDefinition(string layer, double textSize, Teigha.Geometry.Point3d position,
            string side, string tag, string textString, string type, Teigha.DatabaseServices.DBObjectCollection ents)
        {
            Teigha.DatabaseServices.AttributeDefinition attInfo = new Teigha.DatabaseServices.AttributeDefinition();
            attInfo.Tag = tag;

            try
            {
                attInfo.Layer = layer;
            }
            catch (Teigha.Runtime.Exception)
            {
            }

            attInfo.TextString = textString;
            attInfo.Height = textSize;

            if (side == "IN")
            {
                if (type == "Type")
                {
                    attInfo.HorizontalMode = Teigha.DatabaseServices.TextHorizontalMode.TextRight;
                    attInfo.AlignmentPoint = position;
                }
                else
                {
                    attInfo.Position = position;
                }
            }
            else
            {
                if (type == "Type")
                {
                    attInfo.Position = position;
                }
                else
                {
                    attInfo.HorizontalMode = Teigha.DatabaseServices.TextHorizontalMode.TextRight;
                    attInfo.AlignmentPoint = position;
                }
                
            }
            
            // Constant makes the value part of the definition, so inserted references carry no
            // editable copy of it.
            attInfo.Constant = true;
            attInfo.Verifiable = true;

            ents.Add(attInfo);

        }

       /// <summary>
       /// Draws the border as four lines around the rectangle from (-length, -height+2) to (length,
       /// 2). With height 28 the bottom edge is at y -26, 4 units below the last of five rows at
       /// -22.
       /// </summary>
       private void BordersSquare(DBObjectCollection ents)
       {
           Teigha.Geometry.Point3d[] CircleVertices = new Teigha.Geometry.Point3d[4] { 
                new Teigha.Geometry.Point3d(-length, -height+2, 0),
                new Teigha.Geometry.Point3d(length, -height+2, 0),
                new Teigha.Geometry.Point3d(length, 0+2, 0),
                new Teigha.Geometry.Point3d(-length, 0+2, 0)};
           int upperBound = CircleVertices.GetUpperBound(0);
           for (int index = 0; index <= upperBound; ++index)
           {
               // The last vertex links back to the first to close the rectangle.
               int sen = (index == upperBound) ? 0 : index + 1;
               Teigha.DatabaseServices.Line segment = new Teigha.DatabaseServices.Line(CircleVertices[index], CircleVertices[sen]);
               
               try
               {
                   segment.Layer = "Device_Border";
               }
               catch (Teigha.Runtime.Exception)
               {
               }

               segment.LineWeight = Teigha.DatabaseServices.LineWeight.ByLayer;

               ents.Add(segment);

           }
          
       }

        /// <summary>
        /// Adds the centred MANUFACTURER title at y -0.8 and the MODEL title at y -3.5, both
        /// between the top border at 2 and the first connector row at -6. Names longer than 15
        /// characters drop from text height 2 to 1.5, and the try blocks absorb a null name.
        /// </summary>
        private void mod_manuf_attribute(DBObjectCollection ents, Teigha.DatabaseServices.Database db)
        {
            Teigha.DatabaseServices.AttributeDefinition attTitle = new Teigha.DatabaseServices.AttributeDefinition();
            attTitle.Tag = "MANUFACTURER";

            try
            {
                attTitle.Layer = "Device_Manuf";
            }
            catch (Teigha.Runtime.Exception)
            {
            }

            Point3d point = new Point3d (0, -0.7999999999999998, 0);

            attTitle.HorizontalMode = Teigha.DatabaseServices.TextHorizontalMode.TextCenter;
            attTitle.AlignmentPoint = point;
            attTitle.TextString = _dv.Manufacturer;
            attTitle.Constant = true;
            attTitle.LockPositionInBlock = true;
            attTitle.Height = 2;
            attTitle.TextString = _dv.Manufacturer;

            try
            {
                if (_dv.Manufacturer.Length > 15) attTitle.Height = 1.5;
            }
            catch (Exception)
            {

            }
            
            ents.Add(attTitle);

            AttributeDefinition attSubTitle = new AttributeDefinition();
            attSubTitle.Tag = "MODEL";

            try
            {
                attSubTitle.Layer = "Device_Model";
            }
            catch (Teigha.Runtime.Exception)
            {
            }

            // A model of "No" is replaced by the string left in ChangeVariable, which is then
            // purged so that it is used once.
            if (_dv.Model.Equals("No")) { _dv.Model = ChangeVariable.getValueString(); ChangeVariable.purgeValueString(); }

            attSubTitle.TextString = _dv.Model;

            Point3d point2 = new Point3d(0, -3.5, 0);
            attSubTitle.HorizontalMode = Teigha.DatabaseServices.TextHorizontalMode.TextCenter;
            attSubTitle.AlignmentPoint = point2;
            // The model title uses the drawing's current text style.
            attSubTitle.TextStyleId = db.Textstyle;
            attSubTitle.LockPositionInBlock = true;
            attSubTitle.Constant = true;
            attSubTitle.Height = 2;
            try
            {
                if (_dv.Model.Length > 15) attSubTitle.Height = 1.5;
            }
            catch (Exception)
            {

            }

            ents.Add(attSubTitle);

        }



        /// <summary>
        /// Opens the soft-options dialog modally for the new reference. ControlBox is off, so the
        /// dialog has no title-bar close box.
        /// </summary>
        private void Options_form(string manufacturer, string model, Teigha.DatabaseServices.BlockTableRecord btr, Teigha.DatabaseServices.Transaction tr, Teigha.DatabaseServices.BlockReference insert, string Database)
        {
            SoftOptions frmAlter = new SoftOptions(_dv.Manufacturer, _dv.Model, btr, tr, insert, Height, Database);
            frmAlter.ControlBox = false;
            frmAlter.ShowDialog();
        }
        /// <summary>
        /// Opens the hard-options dialog modally with the device's current connector strings. It
        /// has no title-bar close box, and BlockEntities reads its results from shared state
        /// afterwards.
        /// </summary>
        private void Hard_Options(string manufacturer, string model, string Database, string Ins, string Outs)
        {
            HardOptions frmAlter = new HardOptions(_dv.Manufacturer, _dv.Model, Database, Ins, Outs);
            frmAlter.ControlBox = false;
            frmAlter.ShowDialog();

        }

        /// <summary>
        /// Draws a 6-unit stub on the connector's layer plus "_Conn". Inputs run from x -length out
        /// to -length-6 and outputs from length to length+6, at y -6-4j, the same row the text
        /// uses.
        /// </summary>
        private void ConnectorLines(Teigha.DatabaseServices.DBObjectCollection ents, string layer, string side, int j)
        {
            Teigha.DatabaseServices.Line connLine = null;

            if (side == "IN")
            {
                Teigha.Geometry.Point3d p1 = new Teigha.Geometry.Point3d(-length, -6-j*4, 0);
                Teigha.Geometry.Point3d p2 = new Teigha.Geometry.Point3d(-length - 6, -6-j*4, 0);

                connLine = new Teigha.DatabaseServices.Line(p1, p2);
                
            }
            else if (side == "OUT")
            {
                Teigha.Geometry.Point3d p1 = new Teigha.Geometry.Point3d(length, -6 - j * 4, 0);
                Teigha.Geometry.Point3d p2 = new Teigha.Geometry.Point3d(length+6, -6-j*4, 0);

                connLine = new Teigha.DatabaseServices.Line(p1, p2);
            }
            
            try
            {
                connLine.Layer = layer + "_Conn";
            }
            catch (Teigha.Runtime.Exception) {
            }

            ents.Add(connLine);

        }
        /// <summary>
        /// Block height is 4 units per row of the longer side plus 8, so 3 inputs and 5 outputs
        /// give 5*4+8 = 28. Rows start at y -6, and the border bottom sits at -height+2.
        /// </summary>
        private void BlockHeight(List<BELDAVIOLight.Additional.Connector> listIns, List<BELDAVIOLight.Additional.Connector> listOuts)
        {
            int _height_In, _height_Out;
            _height_In = listIns.Sum(x => System.Convert.ToInt32(x.Quantity));
            _height_Out = listOuts.Sum(x => System.Convert.ToInt32(x.Quantity));
            height = _height_In < _height_Out ? _height_Out * 4 + 8 : _height_In * 4 + 8;
        }
        /// <summary>
        /// Add is enabled once a library is selected, and the list handlers refine this as models
        /// load.
        /// </summary>
        private void SetButton()
        {
            Add.Enabled = comboBox2.SelectedItem != null ;
        }
        /// <summary>
        /// Selecting a library sets both Database and manufacturer to its file name, then loads its
        /// groups.
        /// </summary>
        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetButton();
            Database = comboBox2.SelectedItem.ToString();
            manufacturer = Database;
            FillDataCombo(Database);
        }
        /// <summary>
        /// Reloads the groups of the selected library without changing manufacturer.
        /// </summary>
        private void ConnectDB_Click(object sender, EventArgs e)
        {
            Database = comboBox2.SelectedItem.ToString();
            FillDataCombo(Database);
        }

        /// <summary>
        /// Connector strings of the device being placed, including any change made by the
        /// hard-options dialog.
        /// </summary>
        public string getIns()
        {
            return _dv.INs;
        }
        public string getOuts()
        {
            return _dv.OUTs;
        }

        /// <summary>
        /// Checks or clears all 14 filter boxes at once. _allFilters is set during the change so
        /// each box's handler skips its redraw, and _filterType ends as Chosen or Full to match.
        /// The preview is not redrawn here.
        /// </summary>
        private void ChB_All_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (ChB_All.Checked)
                {
                    _allFilters = true;
                    Video.Checked = true;
                    VideoAnalog.Checked = true;
                    Audio.Checked = true;
                    AudioAnalog.Checked = true;
                    Network.Checked = true;
                    Control.Checked = true;
                    Sync.Checked = true;
                    Fiber.Checked = true;
                    Data.Checked = true;
                    PowerSupply.Checked = true;
                    PoE.Checked = true;
                    RF.Checked = true;
                    Hybrid.Checked = true;
                    Intercom.Checked = true;
                    _filterType = "Chosen";
                    _allFilters = false;
                }
                else
                {
                    _allFilters = true;
                    Video.Checked = false;
                    VideoAnalog.Checked = false;
                    Audio.Checked = false;
                    AudioAnalog.Checked = false;
                    Network.Checked = false;
                    Control.Checked = false;
                    Sync.Checked = false;
                    Fiber.Checked = false;
                    Data.Checked = false;
                    PowerSupply.Checked = false;
                    PoE.Checked = false;
                    RF.Checked = false;
                    Hybrid.Checked = false;
                    Intercom.Checked = false;
                    _filterType = "Full";
                    _allFilters = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Enables the filter boxes only when Save Existing Filters is off, because replacement
        /// then takes its filter from them. When it is on, the filter comes from each old block's
        /// label.
        /// </summary>
        private void SaveFilters_CheckboxAction() {
            try
            {
                if(!SaveFilters_Checkbox.Checked)
                {
                    ChB_All.Enabled = true;
                    Video.Enabled = true;
                    VideoAnalog.Enabled = true;
                    Audio.Enabled = true;
                    AudioAnalog.Enabled = true;
                    Network.Enabled = true;
                    Control.Enabled = true;
                    Sync.Enabled = true;
                    Fiber.Enabled = true;
                    Data.Enabled = true;
                    PowerSupply.Enabled = true;
                    PoE.Enabled = true;
                    RF.Enabled = true;
                    Hybrid.Enabled = true;
                    Intercom.Enabled = true;
                }
                else
                {
                    ChB_All.Enabled = false;
                    Video.Enabled = false;
                    VideoAnalog.Enabled = false;
                    Audio.Enabled = false;
                    AudioAnalog.Enabled = false;
                    Network.Enabled = false;
                    Control.Enabled = false;
                    Sync.Enabled = false;
                    Fiber.Enabled = false;
                    Data.Enabled = false;
                    PowerSupply.Enabled = false;
                    PoE.Enabled = false;
                    RF.Enabled = false;
                    Hybrid.Enabled = false;
                    Intercom.Enabled = false;

                }
            }
            catch (Exception)
            {
            }
        }
        private void SaveFilters_CheckedChanged(object sender, EventArgs e)
        {
            SaveFilters_CheckboxAction();
        }
        /// <summary>
        /// Toggles the saved BlockPreview setting between Show and Hidden and resizes the form to
        /// match.
        /// </summary>
        private void ExpandBTN_Click(object sender, EventArgs e)
        {
            if (ixsato.Properties.Settings.Default.BlockPreview == "Show")
            {
                ixsato.Properties.Settings.Default.BlockPreview = "Hidden";
            }
            else
            {
                ixsato.Properties.Settings.Default.BlockPreview = "Show";
            }
            SetWidthOfBELDAVIO();

        }

        /// <summary>
        /// Show gives the 780-pixel form with the preview; any other value narrows it to 400, which
        /// cuts off the preview panel that starts at x 392. The setting is saved on each change.
        /// </summary>
        private void SetWidthOfBELDAVIO()
        {
            if (ixsato.Properties.Settings.Default.BlockPreview == "Show")
            {
                this.Width = 780;
                _expandedView = false;
                ExpandBTN.Text = "<";
            }
            else
            {
                this.Width = 400;
                _expandedView = true;
                ExpandBTN.Text = ">";
            }

            ixsato.Properties.Settings.Default.Save();
        }
        private void Canvas_Click(object sender, EventArgs e)
        {

        }
        private void Canvas_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Repaints the whole preview, children included, while it scrolls.
        /// </summary>
        private void panel1_Scroll(object sender, ScrollEventArgs e)
        {
            panel1.Invalidate(true);
            panel1.Refresh();
        }
        /// <summary>
        /// Paints the preview in pixels. The device box is 160 wide from (90, 50), with name,
        /// manufacturer and model centred on x 170. Each connector gets a 40-pixel stub at y 80+20i
        /// for i from 1. An input's type text is right-aligned at x 84 starting 15 px above its
        /// stub, and its description sits inside the box at x 98, 7 px above; outputs mirror this
        /// from x 250. Power is printed at y height+30, 20 px above the box's bottom edge.
        /// </summary>
        void panel1_Paint(object sender, PaintEventArgs e)
        {
            StringFormat stringFormat_TxtCenter = new StringFormat();
            stringFormat_TxtCenter.Alignment = StringAlignment.Center;

            StringFormat stringFormat_TxtRight = new StringFormat();
            stringFormat_TxtRight.Alignment = StringAlignment.Far;

            StringFormat stringFormat_TxtLeft = new StringFormat();
            stringFormat_TxtLeft.Alignment = StringAlignment.Near;

            System.Drawing.Font fntArial8 = new System.Drawing.Font("Arial", 8);

            using (System.Drawing.Pen _canvasPen = new System.Drawing.Pen(System.Drawing.Color.Black, 1))
            {
                Rectangle _canvasRect = new Rectangle(90, 50, 160, _canvasDeviceHeight);

                e.Graphics.DrawRectangle(_canvasPen, _canvasRect);

                e.Graphics.DrawString(_previewDevice.Sysname, fntArial8, Brushes.Black, 170, 35.0F, stringFormat_TxtCenter);
                e.Graphics.DrawString(_previewDevice.Manufacturer, fntArial8, Brushes.Black, 170, 55.0F, stringFormat_TxtCenter);
                e.Graphics.DrawString(_previewDevice.Model, fntArial8, Brushes.Black, 170, 70.0F, stringFormat_TxtCenter);

                List<BELDAVIOLight.Additional.Connector> _lstIns = GetConnectors(_previewDevice.INs, _filterType);
                List<BELDAVIOLight.Additional.Connector> _lstOuts = GetConnectors(_previewDevice.OUTs, _filterType);

                int _connectorsInQty = _lstIns.Sum(x => System.Convert.ToInt32(x.Quantity));
                int _connectorsOutQty = _lstOuts.Sum(x => System.Convert.ToInt32(x.Quantity));

                for (int i = 1; i < _connectorsInQty + 1; i++)
                {
                    e.Graphics.DrawLine(_canvasPen, 50, 80 + i * 20, 90, 80 + i * 20);
                }

                for (int i = 1; i < _connectorsOutQty + 1; i++)
                {
                    e.Graphics.DrawLine(_canvasPen, 250, 80 + i * 20, 290, 80 + i * 20);
                }

                int _currentConnectorIn = 0;
                foreach (BELDAVIOLight.Additional.Connector _item in _lstIns)
                {
                    for (int i = 0; i < System.Convert.ToInt32(_item.Quantity); i++)
                    {
                        e.Graphics.DrawString(_item.ConnectorInfo, fntArial8, Brushes.Black, 84, 85 + _currentConnectorIn * 20, stringFormat_TxtRight);
                        e.Graphics.DrawString(_item.Description, fntArial8, Brushes.Black, 98, 93 + _currentConnectorIn * 20);
                        _currentConnectorIn++;
                    }
                }

                int _currentConnectorOut = 0;
                foreach (BELDAVIOLight.Additional.Connector _item in _lstOuts)
                {
                    for (int i = 0; i < System.Convert.ToInt32(_item.Quantity); i++)
                    {
                        e.Graphics.DrawString(_item.ConnectorInfo, fntArial8, Brushes.Black, 258, 85 + _currentConnectorOut * 20);
                        e.Graphics.DrawString(_item.Description, fntArial8, Brushes.Black, 242, 93 + _currentConnectorOut * 20, stringFormat_TxtRight);
                        _currentConnectorOut++;
                    }
                }

                e.Graphics.DrawString(_previewDevice.Power.ToString() + "W", fntArial8, Brushes.Black, 170, _canvasDeviceHeight + 30, stringFormat_TxtCenter);
            }

        }

        /// <summary>
        /// Every filter box uses this same logic. Unless ChB_All is mid-update, it re-reads all
        /// boxes, uses Chosen when at least one is checked and Full otherwise, and redraws the
        /// preview. Any exception is swallowed.
        /// </summary>
        private void Video_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void VideoAnalog_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void Audio_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void AudioAnalog_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void Network_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void Control_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void Sync_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void Fiber_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void Data_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void PowerSupply_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void PoE_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void RF_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }

        private void Hybrid_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }
        
        private void Intercom_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_allFilters)
                {
                    GetSelectedTypes();
                    _filterType = _typeOfSignal.Count > 0 ? "Chosen" : "Full";
                    DrawBlockOnCanvas();
                }
            }
            catch (Exception ex) { };
        }
        private void textBox1_TextChanged_1(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Setup happens in the constructor instead.
        /// </summary>
        private void BELDAVIO_Load(object sender, EventArgs e)
        {

        }
        private void flowLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {

        }
        private void panel1_Paint_1(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Disposes the designer components together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. textBox1 is wired to both TextChanged and VisibleChanged, and panel1
        /// sits inside the auto-scrolling flowLayoutPanel1 at x 392. The 400 and 780 size limits
        /// match the two widths used by SetWidthOfBELDAVIO.
        /// </summary>
        private void InitializeComponent()
        {
            this.ExpandBTN = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.textBox4 = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ChB_All = new System.Windows.Forms.CheckBox();
            this.Video = new System.Windows.Forms.CheckBox();
            this.Audio = new System.Windows.Forms.CheckBox();
            this.SaveFilters_Checkbox = new System.Windows.Forms.CheckBox();
            this.Network = new System.Windows.Forms.CheckBox();
            this.PowerSupply = new System.Windows.Forms.CheckBox();
            this.Intercom = new System.Windows.Forms.CheckBox();
            this.Control = new System.Windows.Forms.CheckBox();
            this.Hybrid = new System.Windows.Forms.CheckBox();
            this.Sync = new System.Windows.Forms.CheckBox();
            this.RF = new System.Windows.Forms.CheckBox();
            this.Fiber = new System.Windows.Forms.CheckBox();
            this.PoE = new System.Windows.Forms.CheckBox();
            this.Data = new System.Windows.Forms.CheckBox();
            this.AudioAnalog = new System.Windows.Forms.CheckBox();
            this.VideoAnalog = new System.Windows.Forms.CheckBox();
            this.Database_Selected = new System.Windows.Forms.Label();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.Add = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ExpandBTN
            // 
            this.ExpandBTN.Location = new System.Drawing.Point(3, 3);
            this.ExpandBTN.Name = "ExpandBTN";
            this.ExpandBTN.Size = new System.Drawing.Size(75, 23);
            this.ExpandBTN.TabIndex = 1;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.textBox4);
            this.groupBox2.Location = new System.Drawing.Point(12, 537);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(315, 125);
            this.groupBox2.TabIndex = 68;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Device's description";
            // 
            // textBox4
            // 
            this.textBox4.BackColor = System.Drawing.Color.FromArgb(250, 250, 250);
            this.textBox4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox4.Location = new System.Drawing.Point(6, 27);
            this.textBox4.Multiline = true;
            this.textBox4.Name = "textBox4";
            this.textBox4.ReadOnly = true;
            this.textBox4.Size = new System.Drawing.Size(303, 92);
            this.textBox4.TabIndex = 23;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.ChB_All);
            this.groupBox1.Controls.Add(this.Video);
            this.groupBox1.Controls.Add(this.Audio);
            this.groupBox1.Controls.Add(this.SaveFilters_Checkbox);
            this.groupBox1.Controls.Add(this.Network);
            this.groupBox1.Controls.Add(this.PowerSupply);
            this.groupBox1.Controls.Add(this.Intercom);
            this.groupBox1.Controls.Add(this.Control);
            this.groupBox1.Controls.Add(this.Hybrid);
            this.groupBox1.Controls.Add(this.Sync);
            this.groupBox1.Controls.Add(this.RF);
            this.groupBox1.Controls.Add(this.Fiber);
            this.groupBox1.Controls.Add(this.PoE);
            this.groupBox1.Controls.Add(this.Data);
            this.groupBox1.Controls.Add(this.AudioAnalog);
            this.groupBox1.Controls.Add(this.VideoAnalog);
            this.groupBox1.ForeColor = System.Drawing.Color.Black;
            this.groupBox1.Location = new System.Drawing.Point(224, 109);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(103, 423);
            this.groupBox1.TabIndex = 67;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Filters";
            this.groupBox1.UseCompatibleTextRendering = true;
            // 
            // ChB_All
            // 
            this.ChB_All.AutoSize = true;
            this.ChB_All.Location = new System.Drawing.Point(7, 78);
            this.ChB_All.Name = "ChB_All";
            this.ChB_All.Size = new System.Drawing.Size(70, 17);
            this.ChB_All.TabIndex = 35;
            this.ChB_All.Text = "Select All";
            this.ChB_All.UseVisualStyleBackColor = true;
            this.ChB_All.CheckedChanged += new System.EventHandler(this.ChB_All_CheckedChanged);
            // 
            // Video
            // 
            this.Video.AutoSize = true;
            this.Video.Location = new System.Drawing.Point(7, 111);
            this.Video.Name = "Video";
            this.Video.Size = new System.Drawing.Size(85, 17);
            this.Video.TabIndex = 7;
            this.Video.Text = "Video Digital";
            this.Video.UseVisualStyleBackColor = true;
            this.Video.CheckedChanged += new System.EventHandler(this.Video_CheckedChanged);
            // 
            // Audio
            // 
            this.Audio.AutoSize = true;
            this.Audio.Location = new System.Drawing.Point(7, 155);
            this.Audio.Name = "Audio";
            this.Audio.Size = new System.Drawing.Size(85, 17);
            this.Audio.TabIndex = 8;
            this.Audio.Text = "Audio Digital";
            this.Audio.UseVisualStyleBackColor = true;
            this.Audio.CheckedChanged += new System.EventHandler(this.Audio_CheckedChanged);
            // 
            // SaveFilters_Checkbox
            // 
            this.SaveFilters_Checkbox.AutoSize = true;
            this.SaveFilters_Checkbox.Checked = true;
            this.SaveFilters_Checkbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SaveFilters_Checkbox.Location = new System.Drawing.Point(6, 26);
            this.SaveFilters_Checkbox.Name = "SaveFilters_Checkbox";
            this.SaveFilters_Checkbox.Size = new System.Drawing.Size(90, 30);
            this.SaveFilters_Checkbox.TabIndex = 63;
            this.SaveFilters_Checkbox.Text = "Save Existing\r\nFilters";
            this.SaveFilters_Checkbox.UseVisualStyleBackColor = true;
            this.SaveFilters_Checkbox.CheckedChanged += new System.EventHandler(this.SaveFilters_CheckedChanged);
            // 
            // Network
            // 
            this.Network.AutoSize = true;
            this.Network.Location = new System.Drawing.Point(7, 199);
            this.Network.Name = "Network";
            this.Network.Size = new System.Drawing.Size(66, 17);
            this.Network.TabIndex = 9;
            this.Network.Text = "Network";
            this.Network.UseVisualStyleBackColor = true;
            this.Network.CheckedChanged += new System.EventHandler(this.Network_CheckedChanged);
            // 
            // PowerSupply
            // 
            this.PowerSupply.AutoSize = true;
            this.PowerSupply.Location = new System.Drawing.Point(7, 309);
            this.PowerSupply.Name = "PowerSupply";
            this.PowerSupply.Size = new System.Drawing.Size(91, 17);
            this.PowerSupply.TabIndex = 10;
            this.PowerSupply.Text = "Power Supply";
            this.PowerSupply.UseVisualStyleBackColor = true;
            this.PowerSupply.CheckedChanged += new System.EventHandler(this.PowerSupply_CheckedChanged);
            // 
            // Intercom
            // 
            this.Intercom.AutoSize = true;
            this.Intercom.Location = new System.Drawing.Point(7, 397);
            this.Intercom.Name = "Intercom";
            this.Intercom.Size = new System.Drawing.Size(67, 17);
            this.Intercom.TabIndex = 34;
            this.Intercom.Text = "Intercom";
            this.Intercom.UseVisualStyleBackColor = true;
            this.Intercom.CheckedChanged += new System.EventHandler(this.Intercom_CheckedChanged);
            // 
            // Control
            // 
            this.Control.AutoSize = true;
            this.Control.Location = new System.Drawing.Point(7, 221);
            this.Control.Name = "Control";
            this.Control.Size = new System.Drawing.Size(59, 17);
            this.Control.TabIndex = 11;
            this.Control.Text = "Control";
            this.Control.UseVisualStyleBackColor = true;
            this.Control.CheckedChanged += new System.EventHandler(this.Control_CheckedChanged);
            // 
            // Hybrid
            // 
            this.Hybrid.AutoSize = true;
            this.Hybrid.Location = new System.Drawing.Point(7, 375);
            this.Hybrid.Name = "Hybrid";
            this.Hybrid.Size = new System.Drawing.Size(56, 17);
            this.Hybrid.TabIndex = 33;
            this.Hybrid.Text = "Hybrid";
            this.Hybrid.UseVisualStyleBackColor = true;
            this.Hybrid.CheckedChanged += new System.EventHandler(this.Hybrid_CheckedChanged);
            // 
            // Sync
            // 
            this.Sync.AutoSize = true;
            this.Sync.Location = new System.Drawing.Point(7, 243);
            this.Sync.Name = "Sync";
            this.Sync.Size = new System.Drawing.Size(50, 17);
            this.Sync.TabIndex = 15;
            this.Sync.Text = "Sync";
            this.Sync.UseVisualStyleBackColor = true;
            this.Sync.CheckedChanged += new System.EventHandler(this.Sync_CheckedChanged);
            // 
            // RF
            // 
            this.RF.AutoSize = true;
            this.RF.Location = new System.Drawing.Point(7, 353);
            this.RF.Name = "RF";
            this.RF.Size = new System.Drawing.Size(40, 17);
            this.RF.TabIndex = 32;
            this.RF.Text = "RF";
            this.RF.UseVisualStyleBackColor = true;
            this.RF.CheckedChanged += new System.EventHandler(this.RF_CheckedChanged);
            // 
            // Fiber
            // 
            this.Fiber.AutoSize = true;
            this.Fiber.Location = new System.Drawing.Point(7, 265);
            this.Fiber.Name = "Fiber";
            this.Fiber.Size = new System.Drawing.Size(49, 17);
            this.Fiber.TabIndex = 16;
            this.Fiber.Text = "Fibre";
            this.Fiber.UseVisualStyleBackColor = true;
            this.Fiber.CheckedChanged += new System.EventHandler(this.Fiber_CheckedChanged);
            // 
            // PoE
            // 
            this.PoE.AutoSize = true;
            this.PoE.Location = new System.Drawing.Point(7, 331);
            this.PoE.Name = "PoE";
            this.PoE.Size = new System.Drawing.Size(46, 17);
            this.PoE.TabIndex = 31;
            this.PoE.Text = "PoE";
            this.PoE.UseVisualStyleBackColor = true;
            this.PoE.CheckedChanged += new System.EventHandler(this.PoE_CheckedChanged);
            // 
            // Data
            // 
            this.Data.AutoSize = true;
            this.Data.Location = new System.Drawing.Point(7, 287);
            this.Data.Name = "Data";
            this.Data.Size = new System.Drawing.Size(49, 17);
            this.Data.TabIndex = 26;
            this.Data.Text = "Data";
            this.Data.UseVisualStyleBackColor = true;
            this.Data.CheckedChanged += new System.EventHandler(this.Data_CheckedChanged);
            // 
            // AudioAnalog
            // 
            this.AudioAnalog.AutoSize = true;
            this.AudioAnalog.Location = new System.Drawing.Point(7, 177);
            this.AudioAnalog.Name = "AudioAnalog";
            this.AudioAnalog.Size = new System.Drawing.Size(89, 17);
            this.AudioAnalog.TabIndex = 29;
            this.AudioAnalog.Text = "Audio Analog";
            this.AudioAnalog.UseVisualStyleBackColor = true;
            this.AudioAnalog.CheckedChanged += new System.EventHandler(this.AudioAnalog_CheckedChanged);
            // 
            // VideoAnalog
            // 
            this.VideoAnalog.AutoSize = true;
            this.VideoAnalog.Location = new System.Drawing.Point(7, 133);
            this.VideoAnalog.Name = "VideoAnalog";
            this.VideoAnalog.Size = new System.Drawing.Size(89, 17);
            this.VideoAnalog.TabIndex = 28;
            this.VideoAnalog.Text = "Video Analog";
            this.VideoAnalog.UseVisualStyleBackColor = true;
            this.VideoAnalog.CheckedChanged += new System.EventHandler(this.VideoAnalog_CheckedChanged);
            // 
            // Database_Selected
            // 
            this.Database_Selected.AutoSize = true;
            this.Database_Selected.Location = new System.Drawing.Point(12, 10);
            this.Database_Selected.Name = "Database_Selected";
            this.Database_Selected.Size = new System.Drawing.Size(78, 13);
            this.Database_Selected.TabIndex = 62;
            this.Database_Selected.Text = "Manufacturers:";
            // 
            // comboBox2
            // 
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Location = new System.Drawing.Point(12, 28);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(205, 21);
            this.comboBox2.TabIndex = 61;
            this.comboBox2.SelectedIndexChanged += new System.EventHandler(this.comboBox2_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(99, 13);
            this.label1.TabIndex = 60;
            this.label1.Text = "Groups of devices: ";
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(12, 74);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(205, 21);
            this.comboBox1.TabIndex = 59;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(12, 109);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(205, 20);
            this.textBox1.TabIndex = 57;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            this.textBox1.VisibleChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(12, 137);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(205, 394);
            this.listBox1.TabIndex = 56;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // Add
            // 
            this.Add.Location = new System.Drawing.Point(224, 28);
            this.Add.Name = "Add";
            this.Add.Size = new System.Drawing.Size(103, 67);
            this.Add.TabIndex = 55;
            this.Add.Text = "Add to drawing";
            this.Add.UseVisualStyleBackColor = true;
            this.Add.Click += new System.EventHandler(this.Add_Click);
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(345, 563);
            this.panel1.TabIndex = 0;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoScroll = true;
            this.flowLayoutPanel1.Controls.Add(this.panel1);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(392, 12);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(360, 644);
            this.flowLayoutPanel1.TabIndex = 0;
            this.flowLayoutPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.flowLayoutPanel1_Paint);
            // 
            // BELDAVIO
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(764, 722);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.Database_Selected);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.Add);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(780, 761);
            this.MinimumSize = new System.Drawing.Size(400, 761);
            this.Name = "BELDAVIO";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GALRIRIO. SchemeManager. Replace Device.";
            this.Load += new System.EventHandler(this.BELDAVIO_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
