/*
 * Lists the rack names found in the active drawing's block attributes and builds a table of the
 * devices in the chosen rack, which the user drags into model space. The constructor fills the
 * list box from RACKNAME and FRAMENAME attributes. When the button is clicked, SelectAllBR gathers
 * every block reference, DistinctBR keeps one reference per device name whose LOCATION names the
 * rack, SortListOfDevice orders them, and attrBR reads each one into the static string fields.
 * Each device becomes one entry in four parallel row lists, which become table rows and are
 * emptied afterwards. Callers must reset the static fields before calling attrBR, because attrBR
 * only assigns the fields whose tags it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Application = Bricscad.ApplicationServices.Application;

namespace GetRackInfoFinal
{
    public  partial class Form1 : Form
    {
        /// <summary>
        /// Filled by attrBR from one block's attributes and read right after the call by
        /// GetRackInfo_Click and DistinctBR; being static, they are shared by every Form1 instance.
        /// </summary>
        private static string Sysname;
        private static string FullModel;
        private static string Power;
        private static string Location;
        private static string Rackname;
        private static string RackSize;
        private static string Patchname;
        private static string Patchsize;
        private static string Termname;
        private static string Termsize;
        private static string TermType = "";
        private static string PatchType;
        private static string IP_addr;
        private static string WidthOfRack = "";
        private static string DepthOfRack;
        private static string User;
        /// <summary>
        /// Filled by SelectAllBR together with SelectedBR_ID, one entry per block reference.
        /// </summary>
        private List<BlockReference> SelectedBR = new List<BlockReference>();
        /// <summary>
        /// Device names DistinctBR has already accepted; a later block with a name already here is
        /// left out of the rack.
        /// </summary>
        private List<string> Sysnames = new List<string>();
        /// <summary>
        /// Position, System_names, Full_Model and Quantity are parallel: index i in each describes
        /// the same table row. GetRackInfo_Click empties all four when it finishes.
        /// </summary>
        private List<string> Position = new List<string>();
        private List<string> Full_Model = new List<string>();
        private List<string> System_names = new List<string>();
        private List<string> Quantity = new List<string>();
        /// <summary>
        /// Raw rack names, duplicates included; the constructor removes the duplicates.
        /// </summary>
        private List<string> RackList = new List<string>();
        /// <summary>
        /// attrBR appends the text of every tag containing HARD here, and of every tag containing
        /// OPTION but not HARD to Options, on every call.
        /// </summary>
        private List<string> HardOptions = new List<string>();
        private List<string> Options = new List<string>();
        private List<string> List_Of_Connectors = new List<string>();
        private List<string> List_Of_Connectors_Num = new List<string>();
        private List<int> Connectors_Num = new List<int>();
        /// <summary>
        /// DistinctBR returns this field itself, so SortListOfDevice reorders this same list in
        /// place.
        /// </summary>
        private List<ObjectId> DistinctedBR_ID = new List<ObjectId>();
        private List<ObjectId> SelectedBR_ID = new List<ObjectId>();

        public Form1()
        {
            InitializeComponent();
            // Stays disabled until the list box raises SelectedIndexChanged, when SetButton
            // enables it if the list has items.
            GetRackInfo.Enabled = false;
            getListOfRacks();
            // Sort uses the default string comparer, so "R10" sorts before "R2".
            List<string> SortRackList = RackList.Distinct().ToList();
            SortRackList.Sort();
            for (int i = 0; i < SortRackList.Count(); i++)
            {
                // The binding sits inside the loop, so when no rack names were found the list box
                // gets no data source at all.
                ListOfRacks_Listbox.DataSource = SortRackList;
            }
        }

        private void GetRackInfo_Click(object sender, EventArgs e)
        {
            // The form is TopMost; hiding it keeps it from covering the drawing while the table is
            // dragged.
            this.Hide();

            SelectAllBR();

            string SelectedRack = "";
            // This text is matched against the part of LOCATION before the first comma and becomes
            // the table title.
            SelectedRack = ListOfRacks_Listbox.SelectedItem.ToString();
            List<ObjectId> DistinctList = DistinctBR(SelectedBR_ID, SelectedRack);

            SortListOfDevice(DistinctList);


            try
            {
                for (int i = 0; i < DistinctList.Count(); i++)
                {
                    // attrBR leaves a field untouched when its tag is missing, so without this
                    // reset a block would inherit the previous block's name, position or model.
                    Sysname = "";
                    Termname = "";
                    Patchname = "";
                    Location = "";
                    FullModel = "";

                    attrBR(DistinctList.ElementAt(i));

                    // A block with a PATCHNAME is shown as a patch panel even if it also has a
                    // TERMNAME, because that check runs second. For example, TERMNAME "T1" and no
                    // PATCHNAME gives name "T1" and model "Termination Panel".
                    if (!Termname.Equals(""))
                    {
                        Sysname = Termname;
                        FullModel = "Termination Panel";
                    }
                    if (!Patchname.Equals(""))
                    {
                        Sysname = Patchname;
                        FullModel = "Patch Panel";
                    }

                    Position.Add(Location);
                    System_names.Add(Sysname);
                    // Each row stands for a single device.
                    Quantity.Add("1");
                    Full_Model.Add(FullModel);

                }
                // Returns before any table is built, so nothing is added to the drawing.
                if (Position.Count == 0) 
                {
                    Information info = new Information("This Rack does not contain any devices");
                    info.ShowDialog();
                    return;
                }
            }
            catch(System.ArgumentNullException)
            {
            }


            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // One row per device and four columns: position, name, model, quantity. The widths
            // below are in drawing units.
            Teigha.DatabaseServices.Table tb = new Teigha.DatabaseServices.Table();
            tb.TableStyle = db.Tablestyle;
            tb.NumRows = Position.Count;
            tb.NumColumns = 4;

            tb.SetRowHeight(3);
            tb.SetTextHeight(2, 1);
            tb.SetColumnWidth(0, 65);
            tb.SetColumnWidth(1, 35);
            tb.SetColumnWidth(2, 100);
            tb.SetColumnWidth(3, 10);

            // The row lists are copied into a grid so each cell can be set by row and column.
            string[,] data = new string[Position.Count, 4];

            for (int i = 0; i < Position.Count; i++)
            {
                data[i, 0] = Position.ElementAt(i).ToString();
                data[i, 1] = System_names.ElementAt(i).ToString();
                data[i, 2] = Full_Model.ElementAt(i).ToString();
                data[i, 3] = Quantity.ElementAt(i).ToString();
            }
            for (int row = 0; row < Position.Count; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    tb.SetTextHeight(row, col, 2.5);
                    tb.SetTextString(row, col, data[row, col]);
                    tb.SetAlignment(row, col, CellAlignment.MiddleCenter);
                }
            }
            // Inserts one row of height 3 at index 0, moving every device row down by one; this
            // header row holds the rack name and is merged across all four columns.
            tb.InsertRows(0, 3, 1);
            tb.Cells[0, 0].TextString = SelectedRack;
            tb.Cells[0, 0].TextHeight = 2.5;
            CellRange mergeRange = CellRange.Create(tb, 0, 0, 0, 3);
            tb.MergeCells(mergeRange);

            // Row 1 is now the first device row; it is unmerged if flagged as merged so its four
            // values stay in separate cells.
            var cell1 = tb.Rows[1];
            if (cell1.IsMerged.HasValue && cell1.IsMerged.Value)
            {
                tb.UnmergeCells(cell1);
            }
            
            // Recomputes the layout after the edits above, before the jig draws it.
            tb.GenerateLayout();


            // The form is not a command, so the document must be locked before it can be changed.
            using (doc.LockDocument())
            {
                TableJig jigTable = new TableJig(tb);
                // Only a completed drag adds the table; if the drag is cancelled, the drawing
                // stays unchanged.
                PromptResult res = ed.Drag(jigTable);
                if (res.Status == PromptStatus.OK)
                {
                    using (Transaction ts = doc.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = (BlockTable)ts.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                        BlockTableRecord btr = (BlockTableRecord)ts.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                        // The table is appended to model space and registered with the
                        // transaction, then committed.
                        btr.AppendEntity(jigTable.GetEntity());
                        ts.AddNewlyCreatedDBObject(jigTable.GetEntity(), true);
                        ts.Commit();
                    }
                }
            }
            // Empties the row lists so the next click starts with no rows.
            PurgeList(Position);
            PurgeList(System_names);
            PurgeList(Quantity);
            PurgeList(Full_Model);

        }
        /// <summary>
        /// Walks every block table record, which means layouts as well as block definitions, so
        /// references nested inside definitions also add names. Each RACKNAME or FRAMENAME value is
        /// added, duplicates included; a runtime exception on one reference skips its remaining
        /// attributes.
        /// </summary>
        private void getListOfRacks()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Teigha.DatabaseServices.HostApplicationServices ha = Teigha.DatabaseServices.HostApplicationServices.Current;

            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = ts.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                foreach (ObjectId OId in bt)
                {
                    BlockTableRecord btr = ts.GetObject(OId, OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId OId1 in btr)
                    {
                        DBObject Dbo = ts.GetObject(OId1, OpenMode.ForRead);
                        if (Dbo is BlockReference)
                        {
                            try
                            {
                                BlockReference br = (BlockReference)Dbo;
                                ObjectId brId = br.ObjectId;
                                AttributeCollection attrs = br.AttributeCollection;
                                foreach (ObjectId attrId in attrs)
                                {
                                    AttributeReference attr = (AttributeReference)ts.GetObject(attrId, OpenMode.ForRead);

                                    if (attr.Tag.Equals("RACKNAME") || attr.Tag.Equals("FRAMENAME"))
                                    {
                                        RackList.Add((attr).TextString);
                                    }

                                }
                            }
                            catch (Teigha.Runtime.Exception) { }
                        }
                    }
                }
                ts.Commit();
            }
        }
        /// <summary>
        /// Sorts in place by the position number in LOCATION, highest first. Each outer pass swaps
        /// a smaller key into index j, so that slot ends up holding the smallest key of 0..j. For
        /// example, positions 7, 12 and 3 give keys "07", "12" and "03" and the order 12, 7, 3.
        /// </summary>
        private void SortListOfDevice(List<ObjectId> DistinctList)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            string Location1 = "";
            string Location2 = "";
            // Every comparison opens two fresh transactions to reread LOCATION, so the cost is
            // quadratic in database reads. A block without a LOCATION attribute keeps "" and then
            // sorts with an empty position.
            for (int j = DistinctList.Count() - 1; j >= 0; j--)
            {
                for (int i = 0; i <= j; i++)
                {
                    Location1 = "";
                    Location2 = "";
                    using (Transaction ts = db.TransactionManager.StartTransaction())
                    {

                        BlockReference br = (BlockReference)ts.GetObject(DistinctList.ElementAt(j), OpenMode.ForRead);
                        AttributeCollection atrs = br.AttributeCollection;
                        foreach (ObjectId ObId in atrs)
                        {
                            AttributeReference atr = (AttributeReference)ts.GetObject(ObId, OpenMode.ForRead);
                            if (atr.Tag.Equals("LOCATION"))
                            {
                                Location1 = atr.TextString;
                            }
                        }

                    }
                    using (Transaction ts = db.TransactionManager.StartTransaction())
                    {

                        BlockReference br = (BlockReference)ts.GetObject(DistinctList.ElementAt(i), OpenMode.ForRead);
                        AttributeCollection atrs = br.AttributeCollection;
                        foreach (ObjectId ObId in atrs)
                        {
                            AttributeReference atr = (AttributeReference)ts.GetObject(ObId, OpenMode.ForRead);
                            if (atr.Tag.Equals("LOCATION"))
                            {
                                Location2 = atr.TextString;
                            }
                        }

                    }

                    string[] LocationSplit1 = Location1.Split(',');
                    string[] LocationSplit2 = Location2.Split(',');

                    string LocationSecondPart1 = LocationSplit1.Length > 1 ? LocationSplit1[1] : "";
                    string LocationSecondPart2 = LocationSplit2.Length > 1 ? LocationSplit2[1] : "";

                    string[] LocationSecondPartSplit1 = LocationSecondPart1.Split(' ');
                    string[] LocationSecondPartSplit2 = LocationSecondPart2.Split(' ');

                    string LocationThirdPart1 = LocationSecondPartSplit1.Length > 2 ? LocationSecondPartSplit1[2] : "";
                    string LocationThirdPart2 = LocationSecondPartSplit2.Length > 2 ? LocationSecondPartSplit2[2] : "";
                    // Padding makes "7" compare as "07", so it sorts below "12"; as plain strings
                    // "7" would compare above "12".
                    if (LocationThirdPart1.Length == 1) LocationThirdPart1 = "0" + LocationThirdPart1;
                    if (LocationThirdPart2.Length == 1) LocationThirdPart2 = "0" + LocationThirdPart2;
                    // The text before the first comma is the rack ID (see DistinctBR); only the
                    // part after it is used here. Splitting that part on spaces gives a leading
                    // empty entry when it starts with a space, so index 2 is its third token. For
                    // example, "R1, U 7" gives " U 7", then ["", "U", "7"], then "7". Any LOCATION
                    // without a comma, or with fewer than three space-separated tokens after it,
                    // gets an empty position.
                    int compare = string.Compare(LocationThirdPart1, 0, LocationThirdPart2, 0, 20);

                    // compare > 0 means element j's key is larger than element i's, so the two
                    // swap. Trace with [a, b, c], i = 0, j = 2: remove c, insert a at 2 giving [a,
                    // b, a], remove index 0 giving [b, a], insert c at 0 giving [c, b, a].
                    if (compare > 0)
                    {
                        ObjectId tmp = DistinctList.ElementAt(j);
                        DistinctList.RemoveAt(j);
                        DistinctList.Insert(j, DistinctList.ElementAt(i));
                        DistinctList.RemoveAt(i);
                        DistinctList.Insert(i, tmp);
                    }
                }
            }
        }
        /// <summary>
        /// Collects every block reference in every block table record, layouts and definitions
        /// alike, appending to both field lists.
        /// </summary>
        private void SelectAllBR()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Teigha.DatabaseServices.HostApplicationServices ha = Teigha.DatabaseServices.HostApplicationServices.Current;

            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = ts.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                foreach (ObjectId OId in bt)
                {
                    BlockTableRecord btr = ts.GetObject(OId, OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId OId1 in btr)
                    {
                        DBObject Dbo = ts.GetObject(OId1, OpenMode.ForRead);
                        if (Dbo is BlockReference)
                        {
                            try
                            {
                                BlockReference br = (BlockReference)Dbo;
                                SelectedBR.Add(br);
                                SelectedBR_ID.Add(br.ObjectId);
                            }
                            catch (Teigha.Runtime.Exception) { }
                        }
                    }
                }
                ts.Commit();
            }
        }
        /// <summary>
        /// For each reference, works out the device name the same way GetRackInfo_Click does, then
        /// reads LOCATION again. The text before the first comma must equal the rack name exactly,
        /// with case counted, and the name must not be in Sysnames. For example, LOCATION "R1, U 7"
        /// gives rack "R1". Blocks without a name all share "", so only the first of them is kept.
        /// </summary>
        private List<ObjectId> DistinctBR(List<ObjectId> SelectedBR_ID, string SelectedRack)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            List<BlockReference> TermPanel = new List<BlockReference>();
            List<string> TermType = new List<string>();

            string Term = "";
            string Type = "";


            for (int i = 0; i < SelectedBR_ID.Count(); i++)
            {
                Termname = "";
                Patchname = "";
                Sysname = "";

                attrBR(SelectedBR_ID.ElementAt(i));

                if (!Termname.Equals(""))
                {
                    Sysname = Termname;
                }

                if (!Patchname.Equals(""))
                {
                    Sysname = Patchname;
                }

                string tableRackId = "";

                using (Transaction ts = db.TransactionManager.StartTransaction())
                {

                    BlockReference br = (BlockReference)ts.GetObject(SelectedBR_ID.ElementAt(i), OpenMode.ForRead);
                    AttributeCollection atrs = br.AttributeCollection;
                    foreach (ObjectId ObId in atrs)
                    {
                        AttributeReference atr = (AttributeReference)ts.GetObject(ObId, OpenMode.ForRead);

                        if (atr.Tag.Equals("LOCATION"))
                        {
                            Location = atr.TextString;
                            string[] LocationSplit = Location.Split(',');
                            string RackID = LocationSplit[0];
                            
                            if (RackID.Equals(SelectedRack) && !Sysnames.Contains(Sysname))
                            {
                                DistinctedBR_ID.Add(SelectedBR_ID.ElementAt(i));
                                Sysnames.Add(Sysname);                            
                            }


                        }


                    }
                    ts.Commit();
                }

            }
            return DistinctedBR_ID;
        }
        /// <summary>
        /// Needs an item to be selected; with none, SelectedItem is null and ToString throws.
        /// </summary>
        public string getSelectedRack()
        {
            string SelectedRack = ListOfRacks_Listbox.SelectedItem.ToString();
            return SelectedRack;
        }
        private string TermConnectors(BlockReference Block)
        {
            string Num_Of_Connectors = "";


            return Num_Of_Connectors;


        }
        /// <summary>
        /// Returns, in input order, the first block for each distinct PATCHNAME text; blocks
        /// without that tag are left out. It also writes the static Sysname as a side effect.
        /// </summary>
        private List<BlockReference> DistinctPatch(List<BlockReference> SelectedBR)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            List<BlockReference> PatchPanel = new List<BlockReference>();
            List<string> PatchName = new List<string>();

            string Term = "";
            string Type = "";


            for (int i = 0; i < SelectedBR.Count(); i++)
            {
                using (Transaction ts = db.TransactionManager.StartTransaction())
                {
                    AttributeCollection atrs = SelectedBR.ElementAt(i).AttributeCollection;
                    foreach (ObjectId ObId in atrs)
                    {
                        AttributeReference atr = (AttributeReference)ts.GetObject(ObId, OpenMode.ForRead);

                        if (atr.Tag.Equals("PATCHNAME"))
                        {
                            Sysname = atr.TextString;
                            if (!PatchName.Contains(Sysname))
                            {
                                PatchName.Add(Sysname);
                                PatchPanel.Add(SelectedBR.ElementAt(i));
                            }                                                      
                        }

                    }
                    ts.Commit();

                }

            }
            return PatchPanel;
        }
        /// <summary>
        /// Works like DistinctPatch, but keyed on TERMNAME.
        /// </summary>
        private List<BlockReference>DistinctTerm(List<BlockReference> SelectedBR)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            List<BlockReference> TermPanel = new List<BlockReference>();
            List<string> TermName = new List<string>();

            string Term = "";
            string Type = "";


            for (int i = 1, count = 0; count < SelectedBR.Count(); count++)
            {
                using (Transaction ts = db.TransactionManager.StartTransaction())
                {
                    AttributeCollection atrs = SelectedBR.ElementAt(count).AttributeCollection;
                    foreach (ObjectId ObId in atrs)
                    {
                        AttributeReference atr = (AttributeReference)ts.GetObject(ObId, OpenMode.ForRead);

                        if (atr.Tag.Equals("TERMNAME"))
                        {
                            Sysname = atr.TextString;
                            if (!TermName.Contains(Sysname))
                            {
                                TermName.Add(Sysname);
                                TermPanel.Add(SelectedBR.ElementAt(count));
                            }
                        }

                    }
                    ts.Commit();

                }

            }
            return TermPanel;
        }
        /// <summary>
        /// Returns the FULL DESCRIPTION text, the last one if several match, or TypeString
        /// unchanged when the block has no such tag.
        /// </summary>
        private string TermTypeString(BlockReference TermPanel, string TypeString)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                AttributeCollection TermAtrs = TermPanel.AttributeCollection;
                foreach (ObjectId TermId in TermAtrs)
                {
                    AttributeReference TermAtr = (AttributeReference)ts.GetObject(TermId, OpenMode.ForRead);

                    if (TermAtr.Tag.Equals("FULL DESCRIPTION"))
                    {
                        TypeString = (TermAtr).TextString;
                    }

                }
                ts.Commit();

            }
            return TypeString;
        }
        /// <summary>
        /// Apart from SYSNAME and MODEL, tags are matched by substring, so one tag can set several
        /// fields. Fields are overwritten in attribute order, so the last matching attribute wins.
        /// Widths of 483 and 254 are rewritten as 19 and 10 inches, and any other width is kept as
        /// it is.
        /// </summary>
        private void attrBR(ObjectId br_ObId)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                BlockReference br = (BlockReference)ts.GetObject(br_ObId, OpenMode.ForRead);
                AttributeCollection atrs = br.AttributeCollection;
                foreach (ObjectId ObId in atrs)
                {
                    AttributeReference atr = (AttributeReference)ts.GetObject(ObId, OpenMode.ForRead);

                    if (atr.Tag.Equals("SYSNAME"))
                    {
                        Sysname = (atr).TextString;
                    }
                    if (atr.Tag.Equals("MODEL"))
                    {
                        FullModel = (atr).TextString;
                    }
                    if (atr.Tag.Contains("HARD"))
                    {
                        HardOptions.Add((atr).TextString);
                    }
                    if (atr.Tag.Contains("OPTION") && !atr.Tag.Contains("HARD"))
                    {
                        Options.Add((atr).TextString);
                    }
                    if (atr.Tag.Contains("POWER"))
                    {
                        Power = (atr).TextString;
                    }
                    if (atr.Tag.Contains("LOCATION"))
                    {
                        Location = (atr).TextString;
                    }
                    if (atr.Tag.Contains("IP"))
                    {
                        IP_addr = (atr).TextString;
                    }
                    if (atr.Tag.Contains("RACKNAME"))
                    {
                        Rackname = (atr).TextString;
                    }
                    if (atr.Tag.Contains("SIZE"))
                    {
                        RackSize = (atr).TextString;
                    }
                    if (atr.Tag.Contains("DEPTH"))
                    {
                        DepthOfRack = (atr).TextString;
                    }
                    if (atr.Tag.Contains("TERMNAME"))
                    {
                        Termname = (atr).TextString;
                    }
                    if (atr.Tag.Contains("TYPE"))
                    {
                        PatchType = (atr).TextString;
                    }
                    if (atr.Tag.Contains("PATCHNAME"))
                    {
                        Patchname = (atr).TextString;
                    }
                    if (atr.Tag.Contains("QUANTITY"))
                    {
                        Patchsize = (atr).TextString;
                    }
                    if (atr.Tag.Contains("USER"))
                    {
                        User = (atr).TextString;
                    }
                    if (atr.Tag.Contains("WIDTH"))
                    {
                        WidthOfRack = (atr).TextString;
                        if (WidthOfRack.Equals("483")) WidthOfRack = "19 inches";
                        if (WidthOfRack.Equals("254")) WidthOfRack = "10 inches";
                    }

                }  
                ts.Commit();               
            }          
        }
        /// <summary>
        /// Removes every item but keeps the same list object, so other references to it see it
        /// empty.
        /// </summary>
        private void PurgeList (List <string> list)
        {
            list.RemoveRange(0, list.Count());
        }
        /// <summary>
        /// Erases each block definition that is not a layout and has no references; model and paper
        /// space are layouts and so are kept. The erasures take effect only on Commit.
        /// </summary>
        public void ClearUnrefedBlocks()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor Ed = doc.Editor;
            Database db = doc.Database;

            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)ts.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                
                    
                foreach (ObjectId oid in bt)
                {
                    
                        BlockTableRecord btr = (BlockTableRecord)ts.GetObject(oid, OpenMode.ForWrite) as BlockTableRecord;

                        if (btr.GetBlockReferenceIds(false, false).Count == 0 && !btr.IsLayout)
                        btr.Erase();                    
                }
                ts.Commit();
            }
        }
        

        /// <summary>
        /// Re-checks the button each time the selection changes.
        /// </summary>
        private void ListOfRacks_Listbox_SelectedIndexChanged(object sender, EventArgs e)
        {
             SetButton();
            
        }
        /// <summary>
        /// Enables the button whenever the list has items, whether or not one is selected.
        /// </summary>
        private void SetButton()
        {
            GetRackInfo.Enabled = ListOfRacks_Listbox.Items.Count > 0;

        }

        /// <summary>
        /// Closes this form and then opens a new raldadex.GUI.Table with Show, which returns
        /// without waiting for it.
        /// </summary>
        private void SelectEntitiesBTN_Click(object sender, EventArgs e)
        {
            this.Close();
            raldadex.GUI.Table t = new raldadex.GUI.Table();
            t.Show();

        }
    }
} 
