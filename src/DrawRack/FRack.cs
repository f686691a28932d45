/*
 * Draws rack views for block references that the user selects in the active BricsCAD drawing, and
 * does all of this inside the constructor. It first makes sure three layers exist, then collects
 * the selected block references and shows the FR dialog to get the rack, the starting unit and the
 * views to draw. For each device it reads the attributes (attrBR), works out the type and size
 * from attributes or from a SQLite file named after the manufacturer (checkTypeOfDevice,
 * getInfoSQLite), erases earlier drawn copies (RemoveBRbyName) and builds one BlockItself per
 * requested view. Values pass between these helpers through fields, many of them static, so the
 * helpers must run in that order and the shared values are reset for each device and again after
 * the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Teigha.Runtime;
using Bricscad.EditorInput;
using System.Data.SQLite;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using Teigha.DatabaseServices;
using GP = Teigha.Geometry.Point3d;
using V = Teigha.Geometry.Vector3d;
using Bricscad.ApplicationServices;
using System.Windows.Media.Media3D;
using Teigha.GraphicsSystem;




namespace DrawRack
{
    /// <summary>
    /// Creating an instance runs the whole interactive command from the constructor. The static
    /// fields are shared by every instance, so values left over from one run can still be present
    /// in the next.
    /// </summary>
    class FRack
    {
        List<String> TypeOfSignal = new List<String>();
     
        List<BlockReference> SelectedBR = new List<BlockReference>();
        List<ObjectId> SelectedBR_ID = new List<ObjectId>();
        List<String> Sysnames = new List<String>();
        static BlockReference br;
        String Sysname;
        String FullModel;
        /// <summary>
        /// Set by getBRbyName from the SIZE attribute of the rack block it finds.
        /// </summary>
        static double SizeOfRack;
        static String Rack;
        static int NumbersOfUnits;
        static int Unit;
        static BlockReference BRforLocation;
        static double Width;
        static double Height;
        static double Depth;
        /// <summary>
        /// The extents of the rack block found by getBRbyName. The same method writes all four
        /// together.
        /// </summary>
        static double MinX;
        static double MinY;
        static double MaxX;
        static double MaxY;
        /// <summary>
        /// Added to the unit number in setLocation, but only when more than one block was selected.
        /// </summary>
        static double Cycle_Change = 0;
        static double Cycle_temp;
        /// <summary>
        /// The running unit offset passed to BlockItself so that each device stacks above the one
        /// before. It goes up by Height / 44 for each device and is set back to 0 after the loop.
        /// </summary>
        double currentUnit = 0;
       
        /// <summary>
        /// Set by checkTypeOfDevice when a depth attribute ends in a double quote. It is passed to
        /// BlockItself and cleared after each device.
        /// </summary>
        bool inches = false;
        static String Ip_Address;
        static String User;
        List<String> TypeOfDrawing = new List<String>();
        List<String> _hard_options = new List<string>();
        List<String> _options = new List<string>();
        static String Power;

        /// <summary>
        /// Does the whole job: layers, selection, dialog, then one drawing pass for each selected
        /// block. If the dialog is not confirmed, the method returns with nothing drawn, but any
        /// layers already created stay.
        /// </summary>
        public FRack()
        {
            SelectedBR_ID.Clear();

            List<String> layersBase = new List<String>()
            {
                "RackDeviceBorder",
                "RackDeviceProperties",
                "RackDeviceSysname"
            };
            

            // Each layer gets its own transaction, which is committed only when a layer is added.
            // When the layer already exists, the transaction is disposed without a commit, which
            // aborts it, and nothing has changed.
            for (int i = 0; i < layersBase.Count(); i++)
            {
                Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;

                using (doc.LockDocument())
                {
                    Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction();
                    using (tr)

                    {

                        LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                        if (!lt.Has(layersBase.ElementAt(i)))
                        {

                            LayerTableRecord ltr = new LayerTableRecord();

                            ltr.Name = layersBase.ElementAt(i);
                            lt.UpgradeOpen();
                            ObjectId acObjIdLayer = lt.Add(ltr);
                            tr.AddNewlyCreatedDBObject(ltr, true);
                            tr.Commit();

                        }
                    }
                }
            }
            Bricscad.ApplicationServices.Document docs = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db2 = docs.Database;
            using (Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Teigha.DatabaseServices.Transaction trX = db2.TransactionManager.StartTransaction())
                {
                    // The user's selection can hold any kind of entity. If the prompt is
                    // cancelled, the lists stay empty, and the dialog still opens.
                    Bricscad.EditorInput.PromptSelectionResult psr = docs.Editor.GetSelection();

                    if (psr.Status == Bricscad.EditorInput.PromptStatus.OK)
                    {
                        Bricscad.EditorInput.SelectionSet acSSet = psr.Value;

                        foreach (Bricscad.EditorInput.SelectedObject acSSObj in acSSet)
                        {
                            if (acSSObj != null)
                            {
                                Entity WALL = trX.GetObject(acSSObj.ObjectId, OpenMode.ForWrite) as Entity;
                                if (WALL != null)
                                {
                                    try
                                    {
                                        // The cast throws for entities that are not block
                                        // references. The empty catch drops those, so only block
                                        // references reach the lists. This local br hides the
                                        // static field of the same name.
                                        BlockReference br = (BlockReference)WALL;
                                        SelectedBR_ID.Add(br.ObjectId);
                                        SelectedBR.Add(br);
                                    }

                                    catch (System.Exception) { }
                                }
                            }
                        }
                    }
                    trX.Commit();
                }


            }
            FR frack = new FR();

            frack.ShowDialog();
            if (frack.DialogResult != true) { return; }
            Rack = frack.getSelectedRack();
            Unit = frack.getSelectedUnit();
            TypeOfDrawing = frack.getChecked();
            // Joins the checked view codes in the order the dialog returns them, for example "F"
            // and "S" give "FS". This string is what picks the drawing branch below.
            String viewCodes = "";
            for (int i = 0; i < TypeOfDrawing.Count(); i++)
            {
                viewCodes += TypeOfDrawing.ElementAt(i);
            }


            for (int i = 0; i < SelectedBR_ID.Count(); i++)
            {
                // These values are reset for each device because attrBR appends to the option
                // lists, and checkTypeOfDevice sets Power only when a POWER attribute is present.
                _hard_options.Clear();
                _options.Clear();
                Power = null;
                Ip_Address = null;
                attrBR(SelectedBR_ID.ElementAt(i));
                // Sysnames collects every name drawn in this run, so a second block with the same
                // name is skipped.
                if (Sysnames.Contains(Sysname)) { continue; }
                String type = checkTypeOfDevice(SelectedBR_ID.ElementAt(i));
               
                if (type.Equals("Device"))
                {
                    // The first space-separated word of the MODEL attribute is the manufacturer
                    // and the rest, joined with single spaces, is the model. For example, "Vendor
                    // Unit 12 B" gives manufacturer "Vendor" and model "Unit 12 B".
                    String[] Newmodel = FullModel.Split(' ');
                    String manufakture = Newmodel[0];
                    String TempModelName = "";
                    for (int r = 1; r < Newmodel.Count(); r++)
                    {
                        TempModelName += Newmodel[r];
                        if (r == Newmodel.Count() - 1) break;
                        TempModelName += " ";
                    }
                    String FullModelName = TempModelName;
                    try
                    {
                        // The manufacturer selects the database file and also filters the rows.
                        // Both sides are upper-cased, so the match ignores case. The query returns
                        // one string with Width, Height and Depth joined by '?'.
                        String info = getInfoSQLite(manufakture, "SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) =  @manufacturer AND upper(Model) = @model",
                            new SQLiteParameter("@manufacturer", manufakture.ToUpper()), new SQLiteParameter("@model", FullModelName.ToUpper()));
                        Newmodel = info.Split('?');
                        // Power is looked up here only when checkTypeOfDevice did not already set
                        // it from this device's POWER attribute; it is cleared for every device.
                        if (Power == null)
                        {
                            String power = getInfoSQLite(manufakture, "SELECT Power from Full_Table WHERE upper(Manufacturer) =  @manufacturer AND upper(Model) = @model",
                                new SQLiteParameter("@manufacturer", manufakture.ToUpper()), new SQLiteParameter("@model", FullModelName.ToUpper()));
                            Power = power.ToString() + " W";
                        }


                    }
                    catch (System.Exception)
                    {
                        // Reached when the file or the row is missing, because getInfoSQLite then
                        // returns null and Split or ToString throws. The break stops the whole
                        // loop, so later devices are not drawn, but the cleanup after the loop
                        // still runs.
                        System.Windows.MessageBox.Show("\nThe device doesn't exist in your database");
                        break;
                    }
                    // XmlConvert parses in an invariant format with '.' as the decimal point.
                    // These lines are outside the try, so text that does not parse throws out of
                    // the constructor.
                    Width = XmlConvert.ToDouble(Newmodel[0]);
                    Height = XmlConvert.ToDouble(Newmodel[1]);
                    Depth = XmlConvert.ToDouble(Newmodel[2]);
                }
                // A depth of zero becomes 80. Depth is set back to 0 after each device, so a
                // device that gives no depth always gets 80 here.
                if (Depth == 0) { Depth = 80; }

                // Earlier copies with this name are erased before the new views are drawn. This
                // happens even when viewCodes matches none of the view combinations below, in which case
                // the device is only removed.
                RemoveBRbyName(Sysname);
                // viewCodes joins the dialog's checked view codes in the order getChecked returns them.
                // Only "F", "FS", "R" and "SR" draw anything.
                if (viewCodes.Equals("F"))
                {
                    // Every size is divided by 10 before drawing, for example a Height of 88 is
                    // passed as 8.8. The first view string is the view drawn and the later one
                    // names the paired view.
                    BlockItself br = new BlockItself(Height / 10, Width / 10, Depth / 10, FullModel, Sysname, Ip_Address, Power, "FRONT", Rack, "", currentUnit, Unit, "SIDE", type, inches, _options, _hard_options);
                }
                else if (viewCodes.Equals("FS"))
                {
                    BlockItself br = new BlockItself(Height / 10, Width / 10, Depth / 10, FullModel, Sysname, Ip_Address, Power, "FRONT", Rack, "", currentUnit, Unit, "SIDE", type, inches, _options, _hard_options);
                    // For "FS" the front and side views are built one after the other. The second
                    // construction replaces the local, and only the objects' constructors act on
                    // the drawing.
                    br = new BlockItself(Height / 10, Width / 10, Depth / 10, FullModel, Sysname, Ip_Address, Power, "SIDE", Rack, "", currentUnit, Unit, "FRONT", type, inches, _options, _hard_options);

                }
                else if (viewCodes.Equals("R"))
                {
                    BlockItself br = new BlockItself(Height / 10, Width / 10, Depth / 10, FullModel, Sysname, Ip_Address, Power, "REAR", Rack, "", currentUnit, Unit, "SIDE", type, inches, _options, _hard_options);
                }
                else if (viewCodes.Equals("SR"))
                {
                    BlockItself br = new BlockItself(Height / 10, Width / 10, Depth / 10, FullModel, Sysname, Ip_Address, Power, "REAR", Rack, "", currentUnit, Unit, "SIDE", type, inches, _options, _hard_options);
                    br = new BlockItself(Height / 10, Width / 10, Depth / 10, FullModel, Sysname, Ip_Address, Power, "SIDE", Rack, "", currentUnit, Unit, "REAR", type, inches, _options, _hard_options);
                }
                Sysnames.Add(Sysname);
                inches = false;
                // Height is 44 per unit, so a patch with PATCHHEIGHT "2" has a Height of 88 and
                // moves the next device up 2 units.
                currentUnit += (Height / 44);
                Depth = 0;
            }
            currentUnit = 0;
            // Empties the lists and resets Depth and Power. The statics are shared, so this stops
            // the next FRack instance from starting with this run's depth or power. Width, Height
            // and Sysname are not reset here.
            PurgeList(Sysnames);
            PurgeList(SelectedBR);
            PurgeList(SelectedBR_ID);
            PurgeList(_options);
            PurgeList(_hard_options);
            Depth = 0;
            Power = null;
        }

        /// <summary>
        /// Opens a SQLite version 3 file in a shared folder whose name is the Database argument
        /// with an .xml extension. It runs the query with the given parameters and returns the
        /// first column of the first row as text. Any exception, including a missing row, gives
        /// null.
        /// </summary>
        private String getInfoSQLite(String Database, String commandText, params SQLiteParameter[] parameters)
        {
            try
            {
                String ReturnValue;
                using (SQLiteConnection conn0 = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3"))
                {
                    conn0.Open();
                    using (SQLiteCommand command = conn0.CreateCommand())
                    {
                        command.CommandText = commandText;
                        command.CommandType = CommandType.Text;
                        command.Parameters.AddRange(parameters);
                        // ExecuteScalar returns null when no row matches, and ToString on that
                        // throws, which the outer catch turns into a null return.
                        ReturnValue = command.ExecuteScalar().ToString();
                        command.ExecuteNonQuery();
                    }
                    conn0.Close();
                }
                return ReturnValue;
            }
            catch (System.Exception) { return null; }
        }

        /// <summary>
        /// Copies this block's attributes into the shared fields the constructor uses next. It runs
        /// in a read-only transaction with no document lock.
        /// </summary>
        private void attrBR (ObjectId br_ObId)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {



                BlockReference brefe = (BlockReference)trans.GetObject(br_ObId, OpenMode.ForRead, false);

                AttributeCollection attcoll = brefe.AttributeCollection;

                foreach (ObjectId id in attcoll)

                {

                    AttributeReference attref = (AttributeReference)id.GetObject(OpenMode.ForRead);

                    // Any of these four tags names the device. If a block has more than one, the
                    // last one in attribute order wins.
                    if (attref.Tag.Equals("SYSNAME") || attref.Tag.Equals("PATCHNAME") || attref.Tag.Equals("TERMNAME") || attref.Tag.Equals("FRAMENAME")) 
                    {
                        Sysname = attref.TextString;
                    }
                    if (attref.Tag.Equals("MODEL"))
                    {
                        FullModel = attref.TextString;
                    }
                    if (attref.Tag.Equals("IP"))
                    {
                        Ip_Address = attref.TextString;
                    }
                    if (attref.Tag.Equals("USER"))
                    {
                        User = attref.TextString;
                    }
                    // A tag containing "HARD OPTION" goes only to the hard options, because the
                    // next test excludes tags containing "HARD". Any other tag containing "OPTION"
                    // goes to _options.
                    if (attref.Tag.Contains("HARD OPTION"))
                    {
                        _hard_options.Add(attref.TextString);
                    }
                    if (attref.Tag.Contains("OPTION")&&!attref.Tag.Contains("HARD"))
                    {
                        _options.Add(attref.TextString);
                    }
                }
                trans.Commit();
            }



        }

        /// <summary>
        /// Searches every block table record in the drawing, including layouts and block
        /// definitions, for rack blocks whose RACKNAME or FRAMENAME equals BlockName. It stores the
        /// SIZE of such a block in SizeOfRack, and the extents of one whose RACKVIEW equals View in
        /// MinX to MaxY.
        /// </summary>
        private void getBRbyName(String BlockName, String View)
        {
            int count = 0;
            int count1 = 0;
            int count2 = 0;
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            HostApplicationServices har = Teigha.DatabaseServices.HostApplicationServices.Current;



            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                // Cycle at each block in dwg
                foreach (ObjectId blockId in bt)
                {
                    BlockTableRecord space = trans.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord;
                    // Cycle at each BR or other object in block            
                    foreach (ObjectId ids in space)
                    {
                        DBObject dbObz = trans.GetObject(ids, OpenMode.ForRead);
                        if (dbObz is BlockReference)
                        {

                            try
                            {
                                BlockReference brefe = (BlockReference)dbObz;
                                ObjectId br_ObId = brefe.ObjectId;

                                AttributeCollection attcoll = brefe.AttributeCollection;

                                foreach (ObjectId id in attcoll)

                                {

                                    AttributeReference attref = (AttributeReference)trans.GetObject(id, OpenMode.ForRead);
                                    // Finding the name only arms the counters. A SIZE or RACKVIEW
                                    // attribute counts only if it comes later in the same
                                    // reference's attribute order.
                                    if ((attref.Tag.Equals("RACKNAME") || attref.Tag.Equals("FRAMENAME")))
                                    {
                                        if (attref.TextString.Equals(BlockName))
                                        { count++; count1++; }
                                    }
                                    if (attref.Tag.Equals("SIZE"))
                                    {
                                        if (count > 0)
                                        {
                                            SizeOfRack = Convert.ToDouble(attref.TextString);
                                            count = 0;
                                        }
                                    }
                                    if (attref.Tag.Equals("RACKVIEW"))
                                    {
                                        if (attref.TextString.Equals(View))
                                        {
                                            if (count1 > 0)
                                            {
                                                MinX = brefe.GeometricExtents.MinPoint.X;
                                                MinY = brefe.GeometricExtents.MinPoint.Y;
                                                MaxX = brefe.GeometricExtents.MaxPoint.X;
                                                MaxY = brefe.GeometricExtents.MaxPoint.Y;
                                                count1 = 0;
                                            }
                                        }
                                    }
                                }
                                // The counters are cleared for each reference, so a name match
                                // never carries over to a different block.
                                count = 0;
                                count1 = 0;
                                count2 = 0;
                            }
                            catch (Teigha.Runtime.Exception)
                            { continue; }
                        }
                    }
                }
                trans.Commit();
            }

        }

        /// <summary>
        /// Returns "Device", "Patch" or "Term" from the naming tag, with the last one found
        /// winning, or an empty string if none is present. For patch and terminal blocks it also
        /// sets Height, Width, Depth, inches and Power directly in the static fields. The
        /// attributes are opened for write under a document lock, but this method does not change
        /// them.
        /// </summary>
        private String checkTypeOfDevice(ObjectId br_ObId)
        {
           
            String TypeOfSignalResult = "";
            int count1 = 0;
            int count2 = 0;
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            HostApplicationServices har = Teigha.DatabaseServices.HostApplicationServices.Current;
            using (Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {

                    BlockReference brefe = (BlockReference)trans.GetObject(br_ObId, OpenMode.ForRead);

                    AttributeCollection attcoll = brefe.AttributeCollection;

                    {

                        foreach (ObjectId id in attcoll)

                        {

                            AttributeReference attref = (AttributeReference)trans.GetObject(id, OpenMode.ForWrite);
                            if (attref.Tag.Equals("SYSNAME") || attref.Tag.Equals("FRAMENAME"))
                            {
                                TypeOfSignalResult = "Device";
                            }
                            if (attref.Tag.Equals("PATCHNAME"))
                            {
                                TypeOfSignalResult = "Patch";
                                count1++;
                            }
                            if (attref.Tag.Equals("PATCHHEIGHT"))
                            {
                                // Height is given in units and stored at 44 per unit, for example
                                // "3" gives 132.
                                Height = Convert.ToDouble(attref.TextString) * 44;
                                count1++;
                            }
                            if (attref.Tag.Equals("PATCHWIDTH"))
                            {
                                Width = Convert.ToDouble(attref.TextString);
                            }
                            if (attref.Tag.Equals("PATCHDEPTH"))
                            {
                                String PatchDepth = attref.TextString;
                                // A trailing double quote marks the depth as inches. The quote is
                                // removed and the number converted at 25.4 per inch, so "30\""
                                // gives 762. Any other text is taken as the value itself, and text
                                // that is not a number throws a FormatException out of the
                                // constructor.
                                if (attref.TextString.Contains("\""))
                                {
                                    PatchDepth = PatchDepth.Remove(PatchDepth.Length - 1);
                                    Depth = Convert.ToDouble(PatchDepth) * 25.4;
                                    inches = true;
                                }
                                else
                                {
                                    Depth = Convert.ToDouble(PatchDepth);
                                }

                                
                            }

                            if (attref.Tag.Equals("TERMNAME"))
                            {
                                TypeOfSignalResult = "Term";
                                count2++;
                            }
                            if (attref.Tag.Equals("TERMHEIGHT"))
                            {
                                Height = Convert.ToDouble(attref.TextString) * 44;
                                count1++;
                            }
                            if (attref.Tag.Equals("TERMWIDTH"))
                            {
                                Width = Convert.ToDouble(attref.TextString);
                            }
                            if (attref.Tag.Equals("TERMDEPTH"))
                            {
                                String TermDepth = attref.TextString;
                                if (attref.TextString.Contains("\""))
                                {
                                    TermDepth = TermDepth.Remove(TermDepth.Length - 1);
                                    Depth = Convert.ToDouble(TermDepth) * 25.4;
                                    inches = true;
                                }
                                else
                                {
                                    Depth = Convert.ToDouble(TermDepth);
                                }

                            }
                            if (attref.Tag.Equals("USER"))
                            {
                                User = attref.TextString;
                            }
                            // A POWER attribute here stops the constructor from looking power up
                            // in the database.
                            if (attref.Tag.Equals("POWER"))
                            {
                                Power = attref.TextString;
                            }
                        }
                        count1 = 0;
                        count2 = 0;
                    }
                    trans.Commit();
                }
            }
            return TypeOfSignalResult;
        }
        /// <summary>
        /// Erases every block reference anywhere in the drawing whose SYSNAME, PATCHNAME or
        /// TERMNAME equals BlockName, provided a RACK or FRAME attribute follows that name tag in
        /// the same reference. Blocks matching the name but carrying neither tag are kept.
        /// </summary>
        private void RemoveBRbyName(String BlockName)
        {

            int countF = 0;
            int count1 = 0;
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            HostApplicationServices har = Teigha.DatabaseServices.HostApplicationServices.Current;
            using (Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;

                    // Cycle at each block in dwg
                    foreach (ObjectId blockId in bt)
                    {

                        BlockTableRecord space = trans.GetObject(blockId, OpenMode.ForWrite) as BlockTableRecord;
                        // Cycle at each BR or other object in block            
                        foreach (ObjectId ids in space)
                        {
                            DBObject dbObz = trans.GetObject(ids, OpenMode.ForRead);
                            if (dbObz is BlockReference)
                            {

                                try
                                {
                                    BlockReference brefe = (BlockReference)dbObz;
                                    ObjectId br_ObId = brefe.ObjectId;



                                    AttributeCollection attcoll = brefe.AttributeCollection;

                                    foreach (ObjectId id in attcoll)

                                    {

                                        AttributeReference attref = (AttributeReference)trans.GetObject(id, OpenMode.ForWrite);
                                        if (attref.Tag.Equals("SYSNAME") || attref.Tag.Equals("PATCHNAME") || attref.Tag.Equals("TERMNAME"))
                                        {
                                            if (attref.TextString.Equals(BlockName))
                                            { countF++; }
                                        }
                                        // The RACK or FRAME test only passes after a name match,
                                        // because countF is cleared for each reference and again
                                        // after each erase.
                                        if ((attref.Tag.Equals("RACK") && countF > 0) || (attref.Tag.Equals("FRAME") && countF > 0))
                                        {
                                            try
                                            {
                                                brefe.UpgradeOpen();


                                                brefe.Erase();
                                                countF = 0;
                                            }
                                            catch (System.Exception exe)
                                            {
                                                System.Windows.MessageBox.Show(exe.Message + exe.Source + "\n");
                                                // Returning here skips the Commit, so disposing the
                                                // transaction rolls back every erase already made in
                                                // this call.
                                                return;
                                            }
                                        }


                                    }
                                    countF = 0;
                                    count1 = 0;

                                }
                                catch (Teigha.Runtime.Exception)
                                { continue; }
                            }
                        }
                    }
                    trans.Commit();
                }

            }

        }



        /// <summary>
        /// RemoveRange from 0 over the whole count empties the list, just as Clear would. The
        /// overloads cover the three list types the constructor empties.
        /// </summary>
        private void PurgeList(List<String> list)
        {
            list.RemoveRange(0, list.Count());
        }

        private void PurgeList(List<BlockReference> list)
        {
            list.RemoveRange(0, list.Count());
        }

        private void PurgeList(List<ObjectId> list)
        {
            list.RemoveRange(0, list.Count());
        }

        /// <summary>
        /// Finds every block reference whose name tag equals BlockName and passes each one to
        /// setLocation in the same transaction. It uses the static Rack and Unit set from the
        /// dialog.
        /// </summary>
        private void findLocation(String BlockName, String View)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            HostApplicationServices har = Teigha.DatabaseServices.HostApplicationServices.Current;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                // Cycle at each block in dwg
                foreach (ObjectId blockId in bt)
                {
                    BlockTableRecord space = trans.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord;
                    // Cycle at each BR or other object in block            
                    foreach (ObjectId ids in space)
                    {
                        DBObject dbObz = trans.GetObject(ids, OpenMode.ForRead);
                        if (dbObz is BlockReference)
                        {

                            try
                            {
                                BlockReference brefe = (BlockReference)dbObz;
                                ObjectId br_ObId = brefe.ObjectId;



                                AttributeCollection attcoll = brefe.AttributeCollection;

                                foreach (ObjectId id in attcoll)

                                {

                                    AttributeReference attref = (AttributeReference)trans.GetObject(id, OpenMode.ForRead);
                                    if (attref.Tag.Equals("SYSNAME") || attref.Tag.Equals("PATCHNAME") || attref.Tag.Equals("TERMNAME") || attref.Tag.Equals("FRAMENAME"))
                                    {
                                        if (attref.TextString.Equals(BlockName))
                                        { BRforLocation = brefe;
                                            setLocation(BRforLocation, trans,Rack, Unit.ToString(), View);
                                        }
                                    }
                                }
                            }
                            catch (Teigha.Runtime.Exception)
                            { continue; }
                        }
                    }
                }
                trans.Commit();
            }

        }

        /// <summary>
        /// Writes the LOCATION attribute as "rack, Unit n, view" and leaves it unchanged for the
        /// SIDE view. With more than one selected block, n is Unit plus Cycle_Change, so "R1", "5",
        /// a Cycle_Change of 3 and FRONT give "R1, Unit 8, FRONT". With exactly one block, n is
        /// Unit as given. With no selected blocks nothing is written.
        /// </summary>
        private void setLocation(BlockReference BRforLocation, Transaction trans, String RackName, String Unit, String View)
        {

            AttributeCollection attcoll = BRforLocation.AttributeCollection;


            foreach (ObjectId id in attcoll)

            {

                AttributeReference attref = (AttributeReference)trans.GetObject(id, OpenMode.ForWrite);

                if (attref.Tag.Equals("LOCATION"))
                {
                    if (SelectedBR.Count() > 1)
                    {
                        if (View.Equals("SIDE")) continue;

                        // Convert.ToInt16 throws if Unit is not a whole number in the short range.
                        attref.TextString = RackName + ", Unit " + (Cycle_Change + Convert.ToInt16(Unit)).ToString() + ", " + View;
                       
                    }
                    else if (SelectedBR.Count() == 1)
                    {
                        if (View.Equals("SIDE")) continue;

                        attref.TextString = RackName + ", Unit " + Unit.ToString() + ", " + View;
                      
                    }
                }
            }
        }
        /// <summary>
        /// Keeps only ASCII digits, ASCII letters, '.' and '_', so "AB-12 x.y" becomes "AB12x.y". A
        /// null argument makes the foreach throw.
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
