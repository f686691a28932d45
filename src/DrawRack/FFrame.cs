/*
 * Runs an interactive command inside a BricsCAD drawing that places a selected device block into a
 * slot of a chassis frame. The constructor does the whole flow. It ensures three frame layers
 * exist, then asks the user to pick a block carrying SYSNAME and MODEL attributes. Next it shows
 * the FF dialog to choose frame, row and slot, reads the frame's dimensions and the card's slot
 * width from SQLite files, and checks that the card fits. Finally it erases earlier placed copies
 * with the same SYSNAME and builds a new BlockItself4. Most working values live in static fields,
 * so they persist between instances and are reset at the end.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace DrawRack
{
    class FFrame
    {
        private static BlockReference br;
        /// <summary>
        /// Instance fields filled by attrBR from the picked block's SYSNAME and MODEL attributes;
        /// FullModel is later split into manufacturer and device for the slot-width query.
        /// </summary>
        private String Sysname;
        private String FullModel;
        /// <summary>
        /// Set only by getBRbyName from the SIZE attribute of a rack or frame block whose name
        /// matched.
        /// </summary>
        private static Double SizeOfRack;
        private static String Frame;
        private static String FrameModel;
        private static String FrameSA;
        /// <summary>
        /// Frame choices copied from the FF dialog on each pass of the dialog loop; FrameSlots is
        /// the upper bound used in the fit check.
        /// </summary>
        private static int FrameSlots;
        private static int FrameRows;
        private static int NumbersOfUnits;
        private static int Slot;
        private static int Row;
        private static BlockReference BRforLocation;
        /// <summary>
        /// Number of slots the card occupies, read from the Parameters database; zero is treated as
        /// "not defined".
        /// </summary>
        private Double sSQLvalue;
        /// <summary>
        /// Frame dimensions from the Width?Height?Depth query; Depth falls back to 80 when it is
        /// zero.
        /// </summary>
        private static Double Width;
        private static Double Height;
        private static Double Depth;
        /// <summary>
        /// Geometric extents of the rack or frame block whose RACKVIEW matched, written by
        /// getBRbyName.
        /// </summary>
        private static Double MinX;
        private static Double MinY;
        private static Double MaxX;
        private static Double MaxY;
        /// <summary>
        /// Added to the unit number in setLocation when more than one block is in SelectedBR.
        /// </summary>
        private static Double Cycle_Change;
        private static Double Cycle_temp;
        /// <summary>
        /// Static attribute values from the picked block; cleared to null at the end of the
        /// constructor so a later run does not inherit them.
        /// </summary>
        private static String Ip_Address;
        private static String User;
        private static String Power;
        private static String FrameLocation;
        private List<String> TypeOfSignal = new List<string>();
        private List<BlockReference> SelectedBR = new List<BlockReference>();
        private List<ObjectId> SelectedBR_ID = new List<ObjectId>();
        private List<String> Sysnames = new List<string>();
        private List<String> TypeOfDrawing = new List<string>();
        Double currentUnit = 0;
        bool inches = false;

        /// <summary>
        /// Attribute texts from tags containing "HARD OPTION" and from tags containing "OPTION"
        /// without "HARD"; both are cleared before every attrBR call.
        /// </summary>
        List<string> _hard_options = new List<string>();
        List<string> _options = new List<string>();

        /// <summary>
        /// All work happens here. Each early return (cancelled prompt, cancelled dialog, missing
        /// dimensions or slot value) leaves the drawing unchanged apart from any layers just
        /// created.
        /// </summary>
        public FFrame()
        {

            SelectedBR_ID.Clear();

            // Each of these layers is created when the layer table lacks it. An existing layer is
            // left as it is.
            var layersToUnlock = new List<String>()
            {
                "FrameDeviceBorder",
                "FrameDeviceProperties",
                "FrameDeviceSysname"
            };

            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            int i = 0;
            // Each layer gets its own lock and transaction. The transaction is committed only
            // after a new layer is added. Otherwise it is disposed without commit, which discards
            // nothing because only a read was done.
            while (i < layersToUnlock.Count())
            {
                using (DocumentLock dl = doc.LockDocument()) //lock the document
                {
                    using (Transaction trans = db.TransactionManager.StartTransaction()) // start the transaction
                    {
                        LayerTable layerTbl = (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead);

                        if (layerTbl.Has(layersToUnlock.ElementAt(i)) == false)
                        {
                            LayerTableRecord layerTblRcd = new LayerTableRecord();

                            layerTblRcd.Name = layersToUnlock.ElementAt(i);

                            //upgrade the Layer table for write
                            layerTbl.UpgradeOpen();

                            //append the new layer to the layer table and the transaction
                            ObjectId layerId = layerTbl.Add(layerTblRcd);
                            // A new record has to be registered with the transaction, or it is not
                            // tied to the commit.
                            trans.AddNewlyCreatedDBObject(layerTblRcd, true);

                            //commit changes and dispose of the transaction
                            trans.Commit();
                        }
                    }
                }
                i++;
            }

            ObjectId blkRefObjectId;

            // Repeats the pick until the user selects a block reference with both SYSNAME and
            // MODEL attributes. Pressing Escape or otherwise cancelling the prompt exits the whole
            // command.
            while (true)
            {
                PromptEntityOptions peo = new PromptEntityOptions("\nSelect GALRIRIO's device to insert in chassis");
                PromptEntityResult per = ed.GetEntity(peo);

                if (per.Status != Bricscad.EditorInput.PromptStatus.OK)
                    return;

                blkRefObjectId = per.ObjectId;

                using (DocumentLock dl = doc.LockDocument())
                {

                    using (Transaction Trans = doc.TransactionManager.StartTransaction())
                    {

                        Entity ent = (Entity)Trans.GetObject(blkRefObjectId, OpenMode.ForRead);

                        // Set while the block's attributes are scanned; both must be true for the
                        // pick to be accepted.
                        Boolean SYS = false;
                        Boolean MOD = false;

                        if (ent is BlockReference) //check for the type of block reference
                        {
                            BlockReference br = (BlockReference)Trans.GetObject(ent.ObjectId, OpenMode.ForRead);

                            AttributeCollection attCol = br.AttributeCollection;

                            foreach (ObjectId objID in attCol)
                            {
                                DBObject dbObj = Trans.GetObject(objID, OpenMode.ForRead);
                                // A cast with "as" gives null for a non-attribute object. Reading
                                // Tag on that null would throw.
                                AttributeReference attRef = dbObj as AttributeReference;

                                if (attRef.Tag.Equals("SYSNAME"))
                                {
                                    SYS = true;
                                    String sysname = attRef.TextString;
                                }

                                if (attRef.Tag.Equals("MODEL"))
                                {
                                    MOD = true;
                                    String model = attRef.TextString;
                                }
                            }
                        }
                        else
                        {
                            // Entities that are not block references are rejected. The transaction
                            // is committed before continue, so the using block closes it cleanly
                            // and the prompt repeats.
                            MessageBox.Show("\nYou did not select GALRIRIO device.");
                            Trans.Commit();
                            continue;
                        }

                        // The empty branch is the accepted case; control falls through to the
                        // commit and break below.
                        if (SYS & MOD)
                        {

                        }
                        else
                        {
                            MessageBox.Show("\nYou did not select GALRIRIO device.");
                            Trans.Commit();
                            continue;
                        }
                        Trans.Commit();
                    }
                }
                break;
            }

            // Dialog loop. It repeats only when the chosen slot cannot hold the card, so the user
            // can pick another slot. Cancelling the dialog returns.
            while (true)
            {

                FF frame = new FF();
                frame.ShowDialog();

                if (frame.DialogResult != true)
                {
                    return;
                }

                Frame = frame.getSelectedFrame();
                FrameModel = frame.getFrameModel();
                FrameSlots = frame.getSelectedFrameSlots();
                FrameRows = frame.getSelectedFrameRows();
                FrameSA = frame.getSelectedFrameSA();
                Slot = frame.getSelectedSlot();
                Row = frame.getSelectedRow();

                // Clearing here stops option attributes from piling up when the loop repeats,
                // because attrBR appends to these lists every pass.
                _hard_options.Clear();
                _options.Clear();

                // Refreshes Sysname, FullModel, IP, user, power and option lists from the picked
                // block before they are used below.
                attrBR(blkRefObjectId);

                //--------------------------------Start - SQL comparison

                String[] subStr;

                // Splits the frame model at spaces. The first word becomes the manufacturer, and
                // the remaining words are rejoined with single spaces. For example "ABC DEF 12"
                // gives "ABC" and "DEF 12". A single word gives an empty rest.
                subStr = FrameModel.Split(' ');
                String char_for_sys = subStr[0];
                String this_word = "";
                for (int j = 1; j < subStr.Count(); j++)
                {
                    this_word += subStr[j];
                    if (j == subStr.Count() - 1)
                    {
                        break;
                    }
                    this_word += " ";
                }

                try
                {
                    // The manufacturer word also names the database file opened by getInfoSQLite.
                    // The query joins the three dimensions with '?', so one scalar carries all
                    // three values. If getInfoSQLite returns null, the Split call throws, the
                    // catch below shows the message, and the command ends.
                    String SelectBoxValue = getInfoSQLite(char_for_sys, "SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) =  @p0 AND upper(Model) = @p1", char_for_sys.ToUpper(), this_word.ToUpper());
                    subStr = SelectBoxValue.Split('?');
                }
                catch (Exception exc)
                {
                    MessageBox.Show(FrameModel + " dimensions do not exist in your database");
                    return;
                }


                // XmlConvert parses with the invariant format, so a decimal point is expected
                // whatever the Windows locale is.
                Width = XmlConvert.ToDouble(subStr[0]);
                Height = XmlConvert.ToDouble(subStr[1]);
                Depth = XmlConvert.ToDouble(subStr[2]);


                //Model

                String[] MODEL;

                // Same first-word split as for the frame model, applied to the device's MODEL
                // attribute.
                MODEL = FullModel.Split(' ');
                String manufacturer = MODEL[0];
                String device = "";
                for (int j = 1; j < MODEL.Count(); j++)
                {
                    device += MODEL[j];
                    if (j == MODEL.Count() - 1)
                    {
                        break;
                    }
                    device += " ";
                }

                //Get Slot for selected model
                try
                {
                    // Looks up the parameter named Slot for this manufacturer and model by joining
                    // Devices to Parameters on the parameter id. The comparison is
                    // case-insensitive because both sides are upper-cased.
                    string slotString = getValueSQLite("Parameters", "SELECT D.value FROM Devices as D,Parameters as P where upper(manufacturer) =  @p0 AND upper(model) = @p1 and D.parameter=P.id and P.parameter = 'Slot'", manufacturer.ToUpper(), device.ToUpper());

                    sSQLvalue = Convert.ToDouble(slotString);

                    if (sSQLvalue == 0)
                    {
                        MessageBox.Show("The value 'Slot' for " + FullModel + " doesn't exist in your database!\nUse Parameter 'Slot' in GALRIRIO Database Manager.");
                        return;
                    }

                }
                catch (Exception exc)
                {
                    MessageBox.Show("The value 'Slot' for " + FullModel + " doesn't exist in your database!\nUse Parameter 'Slot' in GALRIRIO Database Manager.");
                    return;
                }

                // The card occupies slots Slot through Slot - 1 + sSQLvalue. With 10 frame slots
                // and a 3-slot card, slot 8 gives 10 and fits. Slot 9 gives 11, so the dialog is
                // shown again.
                if (Slot - 1 + sSQLvalue > FrameSlots)
                {
                    MessageBox.Show("It's impossible to insert the card.\nTry another slot.");
                    continue;
                }
                break;
            }

            // A frame without a stored depth is given a depth of 80.
            if (Depth == 0)
            {
                Depth = 80;
            }

            // Erases existing placed blocks carrying the same SYSNAME together with a RACK or
            // FRAME attribute before the new one is built.
            RemoveBRbyName(Sysname);
            // Height and width are passed divided by ten, together with the device's attributes,
            // the chosen frame, row, slot, the card's slot count and the frame's slot and row
            // totals.
            BlockItself4 cl = new BlockItself4(Height / 10, Width / 10, Row, FullModel, Sysname, Ip_Address, Power, "FACE", Frame, "", sSQLvalue, Slot, "SIDE", "Device", inches, _options, _hard_options, FrameRows, FrameSlots, FrameSA);

            Sysnames.Add(Sysname);
            inches = false;
            currentUnit += (Height / 44);
            Depth = 0;
            currentUnit = 0;

            // The collections and the static values below are emptied after the block is built, so
            // nothing carries into the next use of this class.
            PurgeList(Sysnames);
            PurgeList(SelectedBR);
            PurgeList(SelectedBR_ID);
            PurgeList(_options);
            PurgeList(_hard_options);

            Depth = 0;

            Power = null;
            Ip_Address = null;
            FrameLocation = null;
        }

        String getInfoSQLite(String Database, String commandText, params String[] parameters)
        {
            try
            {
                string retVal;

                using (var conn = new System.Data.SQLite.SQLiteConnection(@"Data Source=C:\Users\Public\SharedLibrary\" + Database + ".xml;Version=3"))
                {
                    conn.Open();

                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = commandText;

                        command.CommandType = System.Data.CommandType.Text;

                        for (int p = 0; p < parameters.Length; p++)
                        {
                            // The placeholder names are built from the position, so the SQL must
                            // use @p0, @p1 and so on to match the order of the arguments.
                            command.Parameters.AddWithValue("@p" + p, parameters[p]);
                        }

                        retVal = command.ExecuteScalar().ToString();

                        command.ExecuteNonQuery();
                    }

                    conn.Close();
                }

                return retVal;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// Same as getInfoSQLite except that the file has a .sqlite3 extension. Callers receive
        /// null on any error or on an empty result.
        /// </summary>
        String getValueSQLite(String Database, String commandText, params String[] parameters)
        {
            try
            {
                string retVal;

                using (var conn = new System.Data.SQLite.SQLiteConnection(@"Data Source=C:\Users\Public\SharedLibrary\" + Database + ".sqlite3;Version=3"))
                {
                    conn.Open();

                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = commandText;

                        command.CommandType = System.Data.CommandType.Text;

                        for (int p = 0; p < parameters.Length; p++)
                        {
                            command.Parameters.AddWithValue("@p" + p, parameters[p]);
                        }

                        retVal = command.ExecuteScalar().ToString();

                        command.ExecuteNonQuery();
                    }

                    conn.Close();
                }

                return retVal;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the attributes of the given block into fields. SYSNAME, MODEL, IP, USER and POWER
        /// overwrite single values, while option tags are appended. A tag containing both "HARD"
        /// and "OPTION" goes only to _hard_options. It runs its own transaction without locking the
        /// document, because it only reads.
        /// </summary>
        void attrBR(ObjectId br_ObId)
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction Trans = db.TransactionManager.StartTransaction())
            {
                // get point from BlockRefrerence

                BlockReference br = (BlockReference)Trans.GetObject(br_ObId, OpenMode.ForRead);

                AttributeCollection attCol = br.AttributeCollection;

                // Loop through the attribute references till you find the right attribute
                foreach (ObjectId objID in attCol)
                {
                    // ObjectId.GetObject uses the top transaction, which here is the one started
                    // just above.
                    DBObject dbObj = objID.GetObject(OpenMode.ForRead);

                    AttributeReference attRef = dbObj as AttributeReference;

                    if (attRef.Tag.Equals("SYSNAME"))
                    {
                        Sysname = attRef.TextString;

                    }

                    if (attRef.Tag.Equals("MODEL"))
                    {
                        FullModel = attRef.TextString;

                    }

                    if (attRef.Tag.Equals("IP"))
                    {
                        Ip_Address = attRef.TextString;
                    }
                    if (attRef.Tag.Equals("USER"))
                    {
                        User = attRef.TextString;
                    }
                    if (attRef.Tag.Contains("HARD OPTION"))
                    {

                        _hard_options.Add(attRef.TextString);
                    }
                    if (attRef.Tag.Contains("OPTION") && !attRef.Tag.Contains("HARD"))
                    {
                        _options.Add(attRef.TextString);
                    }
                    if (attRef.Tag.Contains("POWER"))
                    {
                        Power = attRef.TextString;
                    }
                }

                Trans.Commit();

                return;
            }

        }

        /// <summary>
        /// Scans every block reference in every block table record for a rack or frame whose
        /// RACKNAME or FRAMENAME equals BlockName. From that block it reads SIZE into SizeOfRack
        /// and, when RACKVIEW equals View, the extents into MinX..MaxY.
        /// </summary>
        void getBRbyName(String BlockName, String View)
        {

            int count = 0;
            int cycle = 0;

            int count_bt = 0;

            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            HostApplicationServices hostApplicationServices = HostApplicationServices.Current;

            using (Transaction Trans = db.TransactionManager.StartTransaction())
            {
                // Open the Block table for read
                BlockTable docBlkTbl;
                docBlkTbl = Trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (ObjectId TbtRcd in docBlkTbl)
                {
                    BlockTableRecord BtbRcd = Trans.GetObject(TbtRcd, OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId EntityObjId in BtbRcd)
                    {
                        DBObject DBObj;
                        DBObj = Trans.GetObject(EntityObjId, OpenMode.ForRead);

                        if (DBObj is BlockReference)
                        {
                            try
                            {
                                BlockReference br = (BlockReference)(DBObj);
                                ObjectId brPosition = br.ObjectId;

                                AttributeCollection attCol = br.AttributeCollection;

                                // Loop through the attribute references till you find the right attribute
                                foreach (ObjectId objID in attCol)
                                {
                                    AttributeReference attRef = (AttributeReference)Trans.GetObject(objID, OpenMode.ForRead);

                                    // The counters are set as each attribute is visited. SIZE and
                                    // RACKVIEW are therefore only taken when they come after the
                                    // matching name tag in the block's attribute order.
                                    if (attRef.Tag.Equals("RACKNAME") || attRef.Tag.Equals("FRAMENAME"))
                                    {

                                        if (attRef.TextString.Equals(BlockName))
                                        { count_bt++; count++; }
                                    }

                                    if (attRef.Tag.Equals("SIZE") && count > 0)
                                    {
                                        SizeOfRack = Convert.ToDouble(attRef.TextString);
                                        count = 0;

                                    }

                                    if (attRef.Tag.Equals("RACKVIEW"))
                                    {

                                        if (attRef.TextString.Equals(View) && count_bt > 0)
                                        {

                                            MinX = br.GeometricExtents.MinPoint.X;
                                            MinY = br.GeometricExtents.MinPoint.Y;
                                            MaxX = br.GeometricExtents.MaxPoint.X;
                                            MaxY = br.GeometricExtents.MaxPoint.Y;

                                            count_bt = 0;
                                        }

                                    }


                                }

                                // Counters are reset per block, so a name match in one block never
                                // unlocks SIZE or RACKVIEW of the next block.
                                count = 0;
                                count_bt = 0;
                                cycle = 0;
                            }

                            catch (Teigha.Runtime.Exception e)
                            { }
                        }

                    }


                }

                Trans.Commit();
            }
        }

        /// <summary>
        /// Erases every block reference in any block table record that has a SYSNAME equal to
        /// BlockName and, after it in attribute order, a RACK or FRAME tag. The whole scan runs
        /// under a document lock in one transaction.
        /// </summary>
        void RemoveBRbyName(String BlockName)
        {
            int count = 0;
            int cycle = 0;

            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            HostApplicationServices hostApplicationServices = HostApplicationServices.Current;

            using (DocumentLock dl = doc.LockDocument()) //lock the document
            {

                using (Transaction Trans = db.TransactionManager.StartTransaction())
                {
                    // Open the Block table for read
                    BlockTable docBlkTbl;
                    docBlkTbl = Trans.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;

                    foreach (ObjectId TbtRcd in docBlkTbl)
                    {
                        BlockTableRecord BtbRcd = Trans.GetObject(TbtRcd, OpenMode.ForWrite) as BlockTableRecord;

                        foreach (ObjectId EntityObjId in BtbRcd)
                        {
                            DBObject DBObj;
                            DBObj = Trans.GetObject(EntityObjId, OpenMode.ForRead);

                            if (DBObj is BlockReference)
                            {
                                try
                                {
                                    BlockReference br = (BlockReference)(DBObj);
                                    ObjectId brPosition = br.ObjectId;

                                    AttributeCollection attCol = br.AttributeCollection;

                                    // Loop through the attribute references till you find the right attribute
                                    foreach (ObjectId objID in attCol)
                                    {
                                        AttributeReference attRef = (AttributeReference)Trans.GetObject(objID, OpenMode.ForWrite);

                                        if (attRef.Tag.Equals("SYSNAME"))
                                        {
                                            if (attRef.TextString.Equals(BlockName))
                                            { count++; }

                                        }

                                        if (attRef.Tag.Equals("RACK") && count > 0 || attRef.Tag.Equals("FRAME") && count > 0)
                                        {
                                            try
                                            {
                                                // The reference was opened ForRead, so it must be
                                                // upgraded before Erase.
                                                br.UpgradeOpen();
                                                br.Erase();
                                                count = 0;
                                            }
                                            catch (System.Exception exc)
                                            {
                                                // After this message the method returns before
                                                // Commit. The transaction is then disposed, and
                                                // erasures made earlier in this scan are rolled
                                                // back.
                                                MessageBox.Show(exc.Message + exc.Source + "\n");
                                                return;
                                            }
                                        }

                                    }

                                    count = 0;
                                    cycle = 0;
                                }
                                catch (Teigha.Runtime.Exception e)
                                { }
                            }

                        }


                    }

                    Trans.Commit();
                }
            }
        }

        /// <summary>
        /// Each overload empties its list in one step by removing the range from index 0 to Count.
        /// An empty list stays empty.
        /// </summary>
        void PurgeList(List<string> list)
        {

            list.RemoveRange(0, list.Count());
        }
        void PurgeList(List<BlockReference> list)
        {

            list.RemoveRange(0, list.Count());
        }

        void PurgeList(List<ObjectId> list)
        {

            list.RemoveRange(0, list.Count());
        }

        /// <summary>
        /// For each block reference whose SYSNAME equals BlockName, writes its LOCATION attribute
        /// through setLocation, using the current Frame and Slot within the same transaction.
        /// </summary>
        void findLocation(String BlockName, String View)
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            HostApplicationServices hostApplicationServices = HostApplicationServices.Current;

            using (Transaction Trans = db.TransactionManager.StartTransaction())
            {
                // Open the Block table for read
                BlockTable docBlkTbl;
                docBlkTbl = Trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (ObjectId TbtRcd in docBlkTbl)
                {
                    BlockTableRecord BtbRcd = Trans.GetObject(TbtRcd, OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId EntityObjId in BtbRcd)
                    {
                        DBObject DBObj;
                        DBObj = Trans.GetObject(EntityObjId, OpenMode.ForRead);

                        if (DBObj is BlockReference)
                        {
                            try
                            {
                                BlockReference br = (BlockReference)(DBObj);
                                ObjectId brPosition = br.ObjectId;

                                AttributeCollection attCol = br.AttributeCollection;

                                // Loop through the attribute references till you find the right attribute
                                foreach (ObjectId objID in attCol)
                                {
                                    AttributeReference attRef = (AttributeReference)Trans.GetObject(objID, OpenMode.ForRead);

                                    if (attRef.Tag.Equals("SYSNAME"))
                                    {
                                        if (attRef.TextString.Equals(BlockName))
                                        {
                                            BRforLocation = br;

                                            // The same transaction is passed so that setLocation
                                            // can open the attributes for write and have the
                                            // change committed here.
                                            setLocation(BRforLocation, Trans, Frame, Slot.ToString(), View);

                                        }

                                    }
                                }


                            }
                            catch (Teigha.Runtime.Exception e)
                            { }
                        }

                    }


                }

                Trans.Commit();
            }

            return;
        }

        /// <summary>
        /// Sets LOCATION to "RackName, Unit N, View" unless View is SIDE. With one entry in
        /// SelectedBR, N is Unit as given, for example "F1, Unit 3, FACE". With more than one
        /// entry, N is Cycle_Change plus Unit parsed as a 16-bit integer, so Cycle_Change 2 and
        /// Unit "3" give Unit 5. With an empty SelectedBR nothing is written.
        /// </summary>
        void setLocation(BlockReference BRforLocation, Transaction trans, String RackName, String Unit, String View)
        {
            AttributeCollection attCol = BRforLocation.AttributeCollection;

            // Loop through the attribute references till you find the right attribute
            foreach (ObjectId objID in attCol)
            {
                AttributeReference attRef = (AttributeReference)trans.GetObject(objID, OpenMode.ForWrite);

                if (attRef.Tag.Equals("LOCATION") && SelectedBR.Count() > 1)
                {
                    if (!View.Equals("SIDE")) attRef.TextString = RackName + ", Unit " + (Cycle_Change + Convert.ToInt16(Unit)).ToString() + ", " + View;

                }
                if (attRef.Tag.Equals("LOCATION") && SelectedBR.Count() == 1)
                {
                    if (!View.Equals("SIDE")) attRef.TextString = RackName + ", Unit " + Unit.ToString() + ", " + View;

                }
            }
        }
        /// <summary>
        /// Keeps only ASCII digits, ASCII letters, '.' and '_', and drops everything else. For
        /// example "Rack-01 A" becomes "Rack01A", and an empty input gives an empty string.
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
