/*
 * Builds a rack-frame block in the active CAD drawing: a rectangle split into rows and slots, with
 * row and slot number labels and a set of text attributes. Both constructors first make sure the
 * drawing layers exist. They then pick an unused block name and fill a new block definition with
 * geometry from RowNumbers and SlotNumbers. Finally they insert one reference into model space,
 * either where the user drags it or at given X/Y coordinates. Attribute creation is handed to
 * AttributeAdd, and after commit the placed block's location is updated through a shared helper.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace DrawRack
{
    /// <summary>
    /// All work happens inside the constructors, which act as commands: making an instance draws
    /// one frame block. The private helpers build entities into a shared DBObjectCollection, which
    /// the constructor later appends to the block definition inside its own transaction.
    /// </summary>
    class BlockItself3
    {
        //###########################################################################################
        public BlockItself3(double firstSide, double secondSide, double thirdSide, string model, string sysname, string ip, string power, List<string> options, List<string> hard_option, int slots, int rows, string slot_arrangement, string location)
        {
            // Layers the frame's entities and attributes are placed on; they must exist before any
            // entity is assigned to them.
            List<string> layers = new List<string>();
            layers.Add("FrameBorder");
            layers.Add("FrameProperties");
            layers.Add("FrameSysname");
            layers.Add("FrameBorder");
            layers.Add("FrameBorderInner");
            layers.Add("FrameRowNumber");
            layers.Add("FrameSlotNumber");

            // Runs before the document lock and transaction below, because it opens and commits
            // its own transaction per layer.
            AddLayersToDrawing(layers);

            layers.Clear();

            Document doc = Application.DocumentManager.MdiActiveDocument;

            using (doc.LockDocument())
            {
                //New Block
                string Newblockname = model + "_" + "1";
                // Block names keep only ASCII letters, digits, '.' and '_', so a model "XC-200
                // Pro" yields "XC200Pro_1"; the trailing "_1" is the counter the loop below
                // increments.
                Newblockname = RemoveSpecialCharacters(Newblockname);

                Document acDoc = Application.DocumentManager.MdiActiveDocument;
                if (acDoc == null) return;

                Database acCurDb = acDoc.Database;
                Editor acEd = acDoc.Editor;


                // Everything from the block definition to the inserted reference is created in
                // this one transaction and only becomes part of the drawing at Commit.
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    // Get the block table from the drawing
                    BlockTable acBlkTbl;
                    acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                    //Set the variable for the name of the block
                    string blkname = "";

                    BlockTableRecord acBlkTblRec;

                    // check to see if block exists
                    do
                    {
                        // Throws if the candidate is not a legal symbol name; false means a
                        // vertical bar is not accepted.
                        SymbolUtilityServices.ValidateSymbolName(Newblockname, false);
                        if (acBlkTbl.Has(Newblockname) == true)
                        {
                            string temp = "";
                            // On a clash, the text after the last '_' is read as a number and
                            // incremented while the earlier parts are rejoined. For example
                            // "XC200_1" becomes "XC200_2", and "A_B_1" becomes "A_B_2". The loop
                            // repeats until the block table has no entry with that name.
                            string[] last = Newblockname.Split('_');
                            int i = last.Length;
                            int lastname = Convert.ToInt32(last[i - 1]);
                            lastname++;
                            for (int j = 0; j < i - 1; j++)
                            {
                                temp = temp + last[j] + "_";
                            }
                            Newblockname = temp + lastname.ToString();
                            blkname = Newblockname;
                        }
                        else
                        {
                            blkname = Newblockname;
                        }

                    } while (acBlkTbl.Has(Newblockname) == true);
                    // A fresh, empty definition under the chosen name; it gets its entities only
                    // after all geometry has been collected.
                    acBlkTblRec = new BlockTableRecord();

                    acBlkTblRec.Name = blkname;
                    // The block table was opened for read, so it must be upgraded to write before
                    // Add can insert the new record.
                    acBlkTbl.UpgradeOpen();

                    Application.UpdateScreen();
                    ObjectId acBlkTblRecId = acBlkTbl.Add(acBlkTblRec);
                    acTrans.AddNewlyCreatedDBObject(acBlkTblRec, true);


                    // Draw the polyline itself
                    DBObjectCollection ents = new DBObjectCollection();
                    // Outer frame: a rectangle firstSide wide and secondSide high with its corner
                    // at the block origin. The fifth vertex repeats the first to close the
                    // outline, so for 40 x 30 it runs (0,0), (0,30), (40,30), (40,0), (0,0).
                    Polyline p = new Polyline();
                    p.AddVertexAt(0, new Point2d(0 + 0 * 1, 0 + 0 * 1), 0, 0, 0);
                    p.AddVertexAt(1, new Point2d(0 + 0 * 1, 0 + secondSide * 1), 0, 0, 0);
                    p.AddVertexAt(2, new Point2d(0 + firstSide * 1, 0 + secondSide * 1), 0, 0, 0);
                    p.AddVertexAt(3, new Point2d(0 + firstSide * 1, 0 + 0 * 1), 0, 0, 0);
                    p.AddVertexAt(4, new Point2d(0 + 0 * 1, 0 + 0 * 1), 0, 0, 0);

                    p.Layer = "FrameBorder";


                    ents.Add(p);

                    double numbers = Convert.ToDouble(slots);
                    double numbers2 = Convert.ToDouble(rows);

                    // "V" lays rows out bottom to top with slots side by side inside each row; any
                    // other value takes the second branch, where rows become columns and slots
                    // stack vertically.
                    if (slot_arrangement == "V")
                    {
                        // Cell size and tick length. For width 40, height 30, 4 slots and 3 rows:
                        // slots are 10 wide, rows are 10 high, and slot ticks are 2 long (20% of a
                        // row height).
                        double tmp = firstSide / slots;
                        double tmp2 = secondSide / rows;
                        double tmp3 = (secondSide / rows) * 0.2;

                        for (int j = 0; j < rows; j++)
                        {

                            // Row 0's bottom edge is already the outer rectangle, so separator
                            // lines start at j = 1. In the example these are at y = 10 and y = 20,
                            // spanning the full width.
                            if (j != 0)
                            {
                                Polyline pla = new Polyline();

                                pla.AddVertexAt(0, new Point2d(0 + 0 * 1, 0 + tmp2 * j), 0, 0, 0);
                                pla.AddVertexAt(1, new Point2d(0 + firstSide * 1, 0 + tmp2 * j), 0, 0, 0);

                                pla.Layer = "FrameBorderInner";


                                ents.Add(pla);
                            }
                            // Adds the label for this row once per row, before its slots.
                            RowNumbers(ents, secondSide, firstSide, rows, j, slot_arrangement);

                            for (int i = 0; i < slots; i++)
                            {

                                // Slot dividers are not full lines but two short ticks. One rises
                                // from the row's bottom and one hangs from its top, skipping slot
                                // 0, whose left side is the frame edge. For i = 1, j = 1 in the
                                // example they run from (10,10) to (10,12) and from (10,20) to
                                // (10,18).
                                if (i != 0)
                                {
                                    Polyline pl = new Polyline();
                                    pl.AddVertexAt(0, new Point2d(0 + tmp * i, 0 + tmp2 * j), 0, 0, 0);
                                    pl.AddVertexAt(1, new Point2d(0 + tmp * i, 0 + tmp2 * j + tmp3), 0, 0, 0);
                                    pl.Layer = "FrameBorderInner";
                                    ents.Add(pl);

                                    Polyline pl2 = new Polyline();
                                    pl2.AddVertexAt(0, new Point2d(0 + tmp * i, 0 + tmp2 * (j + 1)), 0, 0, 0);
                                    pl2.AddVertexAt(1, new Point2d(0 + tmp * i, 0 + tmp2 * (j + 1) - tmp3), 0, 0, 0);
                                    pl2.Layer = "FrameBorderInner";
                                    ents.Add(pl2);
                                }
                                // One slot label per slot per row, so rows × slots labels in
                                // total.
                                SlotNumbers(ents, firstSide, slots, i, secondSide, rows, j, slot_arrangement);

                            }



                        }
                    }
                    else
                    {
                        // Rows become vertical columns across the width and slots split each
                        // column's height. The sizes are recomputed on every pass but do not
                        // change between passes.
                        for (int j = 0; j < rows; j++) //Horizontal
                        {
                            // For width 40, height 30, 4 rows and 3 slots: columns are 10 wide,
                            // slots are 10 high, and ticks are 2 long (20% of a column width).
                            double tmp = firstSide / rows;
                            double tmp2 = secondSide / slots;
                            double tmp3 = (firstSide / rows) * 0.2;

                            if (j != 0)
                            {
                                Polyline pla = new Polyline();

                                // Column separators at x = tmp × j from j = 1, running the full
                                // height, so at x = 10, 20 and 30 in the example.
                                pla.AddVertexAt(0, new Point2d(0 + tmp * j, 0 + 0 * 1), 0, 0, 0);
                                pla.AddVertexAt(1, new Point2d(0 + tmp * j, 0 + secondSide * 1), 0, 0, 0);

                                pla.Layer = "FrameBorderInner";


                                ents.Add(pla);
                            }
                            RowNumbers(ents, secondSide, firstSide, rows, j, slot_arrangement);

                            for (int i = 0; i < slots; i++) //Vertical
                            {

                                if (i != 0)
                                {
                                    Polyline pl = new Polyline();
                                    // Slot dividers here are horizontal ticks at y = tmp2 × i. One
                                    // reaches in from the column's left edge and one from its
                                    // right. For j = 1, i = 1 they run from (10,10) to (12,10) and
                                    // from (18,10) to (20,10).
                                    pl.AddVertexAt(0, new Point2d(0 + tmp * j, 0 + tmp2 * i), 0, 0, 0);
                                    pl.AddVertexAt(1, new Point2d(0 + tmp * j + tmp3, 0 + tmp2 * i), 0, 0, 0);
                                    pl.Layer = "FrameBorderInner";
                                    ents.Add(pl);

                                    Polyline pl2 = new Polyline();
                                    pl2.AddVertexAt(0, new Point2d(0 + tmp * (j + 1) - tmp3, 0 + tmp2 * i), 0, 0, 0);
                                    pl2.AddVertexAt(1, new Point2d(0 + tmp * (j + 1), 0 + tmp2 * i), 0, 0, 0);
                                    pl2.Layer = "FrameBorderInner";
                                    ents.Add(pl2);
                                }
                                SlotNumbers(ents, firstSide, slots, i, secondSide, rows, j, slot_arrangement);

                            }



                        }
                    }

                    // Moves every collected entity into the block definition; each must be
                    // appended before it is registered with the transaction.
                    foreach (Entity ent in ents)
                    {
                        acBlkTblRec.AppendEntity(ent);
                        acBlkTblRec.Explodable = true;
                        acTrans.AddNewlyCreatedDBObject(ent, true);
                    }




                    // MyBlockJig lets the user drag the new definition; the returned status and
                    // position decide whether and where a reference is inserted.
                    MyBlockJig PromptForMyEntityTransform = new MyBlockJig();
                    PromptResult dragresult = PromptForMyEntityTransform.DragMe(acBlkTblRec.ObjectId, out Point3d draggedPosition);

                    // Only an accepted drag inserts a reference and its attributes; otherwise the
                    // definition is kept without any reference (see the else branch).
                    if (dragresult.Status == PromptStatus.OK)
                    {
                        // Model space is opened for write here because the only change to it is
                        // appending the new reference.
                        BlockTableRecord btr = (BlockTableRecord)acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        BlockReference acBlkRef = new BlockReference(draggedPosition, acBlkTblRecId);
                        btr.AppendEntity(acBlkRef);
                        acBlkRef.BlockUnit = UnitsValue.Millimeters;
                        acTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                        // Frame-name text shrinks from 2.5 to 1.8 when the frame is narrower than
                        // 12 units.
                        double SysnameHeight = 2.5;
                        if (firstSide < 12)
                        {
                            SysnameHeight = 1.8;
                        }

                        // The frame name is centred 1 unit above the top edge. MODEL sits 2 units
                        // below the top inside the frame, LOCATION 3 units below the bottom edge,
                        // and every later attribute at y = -6.
                        Point3d sysname_position = new Point3d(firstSide / 2, secondSide + 1, 0);
                        AttributeDefinition Attribute_sysname = new AttributeDefinition();
                        // FRAMENAME is the only attribute passed false in this argument; all the
                        // others pass true. Each call adds the definition to acBlkTblRec and
                        // relates it to acBlkRef within this transaction.
                        AttributeAdd AttributeAdded_sysname = new AttributeAdd(Attribute_sysname, SysnameHeight, "FRAMENAME", sysname, "FrameSysname", sysname_position, false, acBlkTblRec, acTrans, acBlkRef);

                        AttributeDefinition Attribute_0 = new AttributeDefinition();
                        AttributeAdd AttributeAdded_0 = new AttributeAdd(Attribute_0, 2, "MODEL", model, "FrameProperties", new Point3d(firstSide / 2, secondSide - 2, 0), true, acBlkTblRec, acTrans, acBlkRef);
                        AttributeDefinition Attribute_2 = new AttributeDefinition();
                        AttributeAdd AttributeAdded_2 = new AttributeAdd(Attribute_2, 2, "LOCATION", location, "FrameProperties", new Point3d(firstSide / 2, -3, 0), true, acBlkTblRec, acTrans, acBlkRef);

                        AttributeDefinition Attribute_4 = new AttributeDefinition();
                        // From here on, SA, IP, USER, POWER, options, SLOTS, ROWS and FRAMEVIEW
                        // all share the same anchor point (firstSide / 2, -6).
                        AttributeAdd AttributeAdded_4 = new AttributeAdd(Attribute_4, 2, "SA", slot_arrangement, "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);


                        AttributeDefinition Attribute_5 = new AttributeDefinition();
                        AttributeAdd AttributeAdded_5 = new AttributeAdd(Attribute_5, 2, "IP", ip, "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);


                        AttributeDefinition Attribute_5_2 = new AttributeDefinition();
                        // USER is always written as "Yes" and FRAMEVIEW below as "FACE"; neither
                        // depends on the arguments.
                        AttributeAdd AttributeAdded_5_2 = new AttributeAdd(Attribute_5_2, 2, "USER", "Yes", "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);


                        AttributeDefinition Attribute_5_3 = new AttributeDefinition();
                        AttributeAdd AttributeAdded_5_3 = new AttributeAdd(Attribute_5_3, 2, "POWER", power, "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);

                        // Tags are numbered from 1 in list order, so hard_option ["X", "Y"] yields
                        // HARD OPTION 1 = X and HARD OPTION 2 = Y. An empty list adds none.
                        for (int j = 0; j < hard_option.Count; j++)
                        {
                            AttributeDefinition Attribute_2_1 = new AttributeDefinition();
                            AttributeAdd AttributeAdded_2_1 = new AttributeAdd(Attribute_2_1, 2, "HARD OPTION " + (j + 1).ToString(), hard_option.ElementAt(j), "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);
                        }

                        // Same numbering for options; its tags start with "OPTION", so they stay
                        // distinct from the HARD OPTION ones.
                        for (int j = 0; j < options.Count; j++)
                        {
                            AttributeDefinition Attribute_2_2 = new AttributeDefinition();
                            AttributeAdd AttributeAdded_2_2 = new AttributeAdd(Attribute_2_2, 2, "OPTION " + (j + 1).ToString(), options.ElementAt(j), "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);
                        }
                        
                        AttributeDefinition Attribute_6 = new AttributeDefinition();
                        AttributeAdd AttributeAdded_6 = new AttributeAdd(Attribute_6, 2, "SLOTS", Convert.ToString(slots), "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);
                        AttributeDefinition Attribute_7 = new AttributeDefinition();
                        AttributeAdd AttributeAdded_7 = new AttributeAdd(Attribute_7, 2, "ROWS", Convert.ToString(rows), "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);

                        AttributeDefinition Attribute_8 = new AttributeDefinition();
                        AttributeAdd AttributeAdded_8 = new AttributeAdd(Attribute_8, 2, "FRAMEVIEW", "FACE", "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);

                        // ChangeLocationOfBlock is called only after Commit, with the frame name
                        // and location just written into the drawing.
                        acTrans.Commit();
                        ixsato.CommonMethods.CommonMethods.ChangeLocationOfBlock(sysname, location);
                    }
                    else
                    {
                        // On a cancelled drag the transaction is still committed. The new block
                        // definition and its geometry therefore remain in the block table, and the
                        // next run picks the next numbered name.
                        acTrans.Commit();                        
                    }
                }
            }
        }
        //###########################################################################################
        public BlockItself3(double firstSide, double secondSide, double thirdSide, string model, string sysname, string ip, string power, List<string> options, List<string> hard_option, int slots, int rows, string slot_arrangement, string location, double X, double Y)
        {
            // Same sequence as the constructor above, except that no jig is used. The reference is
            // always inserted at (X, Y), and the attributes, Commit and ChangeLocationOfBlock
            // always run.
            List<string> layers = new List<string>();
            layers.Add("FrameBorder");
            layers.Add("FrameProperties");
            layers.Add("FrameSysname");
            layers.Add("FrameBorder");
            layers.Add("FrameBorderInner");
            layers.Add("FrameRowNumber");
            layers.Add("FrameSlotNumber");

            AddLayersToDrawing(layers);

            layers.Clear();

            Document doc = Application.DocumentManager.MdiActiveDocument;

            using (doc.LockDocument())
            {
                if (doc == null) return;

                Database acCurDb = doc.Database;
                Editor acEd = doc.Editor;

                //New Block
                string Newblockname = model + "_" + "1";
                // Same sanitising and "_1" counter as above; the loop below increments the counter
                // until the name is free.
                Newblockname = RemoveSpecialCharacters(Newblockname);

                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    // Get the block table from the drawing
                    BlockTable acBlkTbl;
                    acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                    //Set the variable for the name of the block
                    string blkname = "";

                    BlockTableRecord acBlkTblRec;

                    // check to see if block exists
                    do
                    {
                        SymbolUtilityServices.ValidateSymbolName(Newblockname, false);
                        if (acBlkTbl.Has(Newblockname) == true)
                        {
                            string temp = "";
                            string[] last = Newblockname.Split('_');
                            int i = last.Length;
                            int lastname = Convert.ToInt32(last[i - 1]);
                            lastname++;
                            for (int j = 0; j < i - 1; j++)
                            {
                                temp = temp + last[j] + "_";
                            }
                            Newblockname = temp + lastname.ToString();
                            blkname = Newblockname;
                        }
                        else
                        {
                            blkname = Newblockname;
                        }

                    } while (acBlkTbl.Has(Newblockname) == true);
                    acBlkTblRec = new BlockTableRecord();

                    acBlkTblRec.Name = blkname;
                    acBlkTbl.UpgradeOpen();

                    Application.UpdateScreen();
                    ObjectId acBlkTblRecId = acBlkTbl.Add(acBlkTblRec);
                    acTrans.AddNewlyCreatedDBObject(acBlkTblRec, true);


                    // Draw the polyline itself
                    DBObjectCollection ents = new DBObjectCollection();
                    Polyline p = new Polyline();
                    p.AddVertexAt(0, new Point2d(0 + 0 * 1, 0 + 0 * 1), 0, 0, 0);
                    p.AddVertexAt(1, new Point2d(0 + 0 * 1, 0 + secondSide * 1), 0, 0, 0);
                    p.AddVertexAt(2, new Point2d(0 + firstSide * 1, 0 + secondSide * 1), 0, 0, 0);
                    p.AddVertexAt(3, new Point2d(0 + firstSide * 1, 0 + 0 * 1), 0, 0, 0);
                    p.AddVertexAt(4, new Point2d(0 + 0 * 1, 0 + 0 * 1), 0, 0, 0);

                    p.Layer = "FrameBorder";


                    ents.Add(p);

                    double numbers = Convert.ToDouble(slots);
                    double numbers2 = Convert.ToDouble(rows);
                    // Same two layouts and the same geometry formulas as the first constructor;
                    // see the worked numbers there.
                    if (slot_arrangement == "V")
                    {
                        double tmp = firstSide / slots;
                        double tmp2 = secondSide / rows;
                        double tmp3 = (secondSide / rows) * 0.2;

                        for (int j = 0; j < rows; j++)
                        {

                            if (j != 0)
                            {
                                Polyline pla = new Polyline();

                                pla.AddVertexAt(0, new Point2d(0 + 0 * 1, 0 + tmp2 * j), 0, 0, 0);
                                pla.AddVertexAt(1, new Point2d(0 + firstSide * 1, 0 + tmp2 * j), 0, 0, 0);

                                pla.Layer = "FrameBorderInner";


                                ents.Add(pla);
                            }
                            RowNumbers(ents, secondSide, firstSide, rows, j, slot_arrangement);

                            for (int i = 0; i < slots; i++)
                            {

                                if (i != 0)
                                {
                                    Polyline pl = new Polyline();
                                    pl.AddVertexAt(0, new Point2d(0 + tmp * i, 0 + tmp2 * j), 0, 0, 0);
                                    pl.AddVertexAt(1, new Point2d(0 + tmp * i, 0 + tmp2 * j + tmp3), 0, 0, 0);
                                    pl.Layer = "FrameBorderInner";
                                    ents.Add(pl);

                                    Polyline pl2 = new Polyline();
                                    pl2.AddVertexAt(0, new Point2d(0 + tmp * i, 0 + tmp2 * (j + 1)), 0, 0, 0);
                                    pl2.AddVertexAt(1, new Point2d(0 + tmp * i, 0 + tmp2 * (j + 1) - tmp3), 0, 0, 0);
                                    pl2.Layer = "FrameBorderInner";
                                    ents.Add(pl2);
                                }
                                SlotNumbers(ents, firstSide, slots, i, secondSide, rows, j, slot_arrangement);

                            }



                        }
                    }
                    else
                    {
                        for (int j = 0; j < rows; j++) //Horizontal
                        {
                            double tmp = firstSide / rows;
                            double tmp2 = secondSide / slots;
                            double tmp3 = (firstSide / rows) * 0.2;

                            if (j != 0)
                            {
                                Polyline pla = new Polyline();

                                pla.AddVertexAt(0, new Point2d(0 + tmp * j, 0 + 0 * 1), 0, 0, 0);
                                pla.AddVertexAt(1, new Point2d(0 + tmp * j, 0 + secondSide * 1), 0, 0, 0);

                                pla.Layer = "FrameBorderInner";


                                ents.Add(pla);
                            }
                            RowNumbers(ents, secondSide, firstSide, rows, j, slot_arrangement);

                            for (int i = 0; i < slots; i++) //Vertical
                            {

                                if (i != 0)
                                {
                                    Polyline pl = new Polyline();
                                    pl.AddVertexAt(0, new Point2d(0 + tmp * j, 0 + tmp2 * i), 0, 0, 0);
                                    pl.AddVertexAt(1, new Point2d(0 + tmp * j + tmp3, 0 + tmp2 * i), 0, 0, 0);
                                    pl.Layer = "FrameBorderInner";
                                    ents.Add(pl);

                                    Polyline pl2 = new Polyline();
                                    pl2.AddVertexAt(0, new Point2d(0 + tmp * (j + 1) - tmp3, 0 + tmp2 * i), 0, 0, 0);
                                    pl2.AddVertexAt(1, new Point2d(0 + tmp * (j + 1), 0 + tmp2 * i), 0, 0, 0);
                                    pl2.Layer = "FrameBorderInner";
                                    ents.Add(pl2);
                                }
                                SlotNumbers(ents, firstSide, slots, i, secondSide, rows, j, slot_arrangement);

                            }



                        }
                    }

                    foreach (Entity ent in ents)
                    {
                        acBlkTblRec.AppendEntity(ent);
                        acBlkTblRec.Explodable = true;
                        acTrans.AddNewlyCreatedDBObject(ent, true);
                    }


                    // Insertion point supplied by the caller instead of a drag; Z is always 0.
                    Point3d P = new Point3d(X, Y, 0);
                    BlockTableRecord btr = (BlockTableRecord)acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                    BlockReference acBlkRef = new BlockReference(P, acBlkTblRecId);
                    btr.AppendEntity(acBlkRef);
                    acBlkRef.BlockUnit = UnitsValue.Millimeters;
                    acTrans.AddNewlyCreatedDBObject(acBlkRef, true);

                    double SysnameHeight = 2.5;
                    if (firstSide < 12)
                    {
                        SysnameHeight = 1.8;
                    }

                    Point3d sysname_position = new Point3d(firstSide / 2, secondSide + 1, 0);
                    AttributeDefinition Attribute_sysname = new AttributeDefinition();
                    AttributeAdd AttributeAdded_sysname = new AttributeAdd(Attribute_sysname, SysnameHeight, "FRAMENAME", sysname, "FrameSysname", sysname_position, false, acBlkTblRec, acTrans, acBlkRef);

                    AttributeDefinition Attribute_0 = new AttributeDefinition();
                    AttributeAdd AttributeAdded_0 = new AttributeAdd(Attribute_0, 2, "MODEL", model, "FrameProperties", new Point3d(firstSide / 2, secondSide - 2, 0), true, acBlkTblRec, acTrans, acBlkRef);
                    AttributeDefinition Attribute_2 = new AttributeDefinition();
                    AttributeAdd AttributeAdded_2 = new AttributeAdd(Attribute_2, 2, "LOCATION", location, "FrameProperties", new Point3d(firstSide / 2, -3, 0), true, acBlkTblRec, acTrans, acBlkRef);

                    AttributeDefinition Attribute_4 = new AttributeDefinition();
                    AttributeAdd AttributeAdded_4 = new AttributeAdd(Attribute_4, 2, "SA", slot_arrangement, "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);


                    AttributeDefinition Attribute_5 = new AttributeDefinition();
                    AttributeAdd AttributeAdded_5 = new AttributeAdd(Attribute_5, 2, "IP", ip, "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);


                    AttributeDefinition Attribute_5_2 = new AttributeDefinition();
                    AttributeAdd AttributeAdded_5_2 = new AttributeAdd(Attribute_5_2, 2, "USER", "Yes", "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);


                    AttributeDefinition Attribute_5_3 = new AttributeDefinition();
                    AttributeAdd AttributeAdded_5_3 = new AttributeAdd(Attribute_5_3, 2, "POWER", power, "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);

                    for (int j = 0; j < hard_option.Count; j++)
                    {
                        AttributeDefinition Attribute_2_1 = new AttributeDefinition();
                        AttributeAdd AttributeAdded_2_1 = new AttributeAdd(Attribute_2_1, 2, "HARD OPTION " + (j + 1).ToString(), hard_option.ElementAt(j), "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);
                    }

                    for (int j = 0; j < options.Count; j++)
                    {
                        AttributeDefinition Attribute_2_2 = new AttributeDefinition();
                        AttributeAdd AttributeAdded_2_2 = new AttributeAdd(Attribute_2_2, 2, "OPTION " + (j + 1).ToString(), options.ElementAt(j), "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);
                    }
                    
                    AttributeDefinition Attribute_6 = new AttributeDefinition();
                    AttributeAdd AttributeAdded_6 = new AttributeAdd(Attribute_6, 2, "SLOTS", Convert.ToString(slots), "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);
                    AttributeDefinition Attribute_7 = new AttributeDefinition();
                    AttributeAdd AttributeAdded_7 = new AttributeAdd(Attribute_7, 2, "ROWS", Convert.ToString(rows), "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);

                    AttributeDefinition Attribute_8 = new AttributeDefinition();
                    AttributeAdd AttributeAdded_8 = new AttributeAdd(Attribute_8, 2, "FRAMEVIEW", "FACE", "FrameProperties", new Point3d(firstSide / 2, -6, 0), true, acBlkTblRec, acTrans, acBlkRef);

                    // There is no cancel path here, so Commit is reached whenever no exception
                    // occurs earlier.
                    acTrans.Commit();
                    ixsato.CommonMethods.CommonMethods.ChangeLocationOfBlock(sysname, location);
                }
            }
        }
        //###########################################################################################
        private void DeleteBlockFromDrawing(ObjectId obj)
        {
            // Erases the given block reference in its own locked transaction. Any exception thrown
            // inside, including a failed cast, is caught and discarded, and the method returns
            // normally either way.
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null) return;

                Database acCurDb = doc.Database;
                Editor acEd = doc.Editor;

                using (doc.LockDocument())
                {
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        // The 'as' cast yields null when the id is not a block reference; Erase
                        // then throws and lands in the catch below.
                        BlockReference acBlkRef = acTrans.GetObject(obj, OpenMode.ForWrite) as BlockReference;
                        acBlkRef.Erase(true);
                        acTrans.Commit();
                    }
                }
            }

            catch (System.Exception) { }
        }
        //###########################################################################################

        //###########################################################################################
        private List<ObjectId> SearchBlock(string Sysname, bool Rack)
        {
            // Get the current document & database, and me
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Collects ids of model-space block references whose SYSNAME attribute equals Sysname.
            // When Rack is true, the reference must also carry an attribute tagged RACK. Tag and
            // value comparisons are exact and case-sensitive.
            Database acCurDb = doc.Database;
            Editor ed = doc.Editor;

            List<ObjectId> objid = new List<ObjectId>();

            using (doc.LockDocument())
            {

                // Start our transaction
                using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
                {
                    // Open the block table
                    BlockTable bt =
                      tr.GetObject(acCurDb.BlockTableId,
                                   OpenMode.ForRead) as BlockTable;

                    // Open the model-space for read
                    BlockTableRecord cs = bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead) as BlockTableRecord;

                    // Let's iterate trough the objects:
                    foreach (ObjectId item in cs)
                    {
                        // Only block references are inspected; every other entity type in model
                        // space is skipped by class name.
                        if (item.ObjectClass.Name != "AcDbBlockReference")
                        {
                            continue;
                        }
                        else
                        {
                            BlockReference br = (BlockReference)tr.GetObject(item, OpenMode.ForRead);
                            AttributeCollection attcol = br.AttributeCollection;
                            // Both flags are reset per reference and set while its attributes are
                            // walked, so a match depends on all tags seen so far on that
                            // reference.
                            bool sysname = false;
                            bool findrack = false;
                            foreach (ObjectId att in attcol)
                            {
                                AttributeReference attz = (AttributeReference)tr.GetObject(att, OpenMode.ForRead);

                                if (attz.Tag.Equals("SYSNAME"))
                                {
                                    if (attz.TextString.Equals(Sysname))
                                    {
                                        sysname = true;
                                    }

                                }

                                // With Rack true both flags must be set. For example, a reference
                                // with SYSNAME = the searched name but no RACK tag is not
                                // collected.
                                if (Rack)
                                {
                                    if (attz.Tag.Equals("RACK"))
                                    {
                                        findrack = true;
                                    }

                                    if (sysname & findrack)
                                    {
                                        objid.Add(br.ObjectId);
                                    }
                                }
                                else
                                {
                                    if (sysname)
                                    {
                                        objid.Add(br.ObjectId);
                                    }
                                }
                            }
                        }
                    }

                    // Nothing is modified, so Commit only ends the read transaction.
                    tr.Commit();
                }
            }
            return objid;
        }
        //###########################################################################################
        public string RemoveSpecialCharacters(string str)
        {
            // Keeps ASCII digits, letters, '.' and '_' and drops everything else, including spaces
            // and non-ASCII letters. "Rack-1 (A)" becomes "Rack1A", and an empty input returns an
            // empty string.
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
        //###########################################################################################
        private void AddLayersToDrawing(List<string> Layers)
        {


            // Creates each named layer that the layer table lacks, leaving existing layers
            // unchanged. Each name gets its own lock and transaction, so layers added earlier stay
            // even if a later one fails.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Database acCurDb = doc.Database;
            Editor acEd = doc.Editor;
            for (int i = 0; i < Layers.Count(); i++)
            {
                using (doc.LockDocument())
                {
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {

                        LayerTable acLyrTbl;
                        acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;

                        // A layer that already exists is left as is, so repeated names in the list
                        // add nothing.
                        if (acLyrTbl.Has(Layers.ElementAt(i)) == false)
                        {
                            LayerTableRecord acLyrTblRec = new LayerTableRecord();

                            acLyrTblRec.Name = Layers.ElementAt(i);

                            acLyrTbl.UpgradeOpen();

                            ObjectId acObjId = acLyrTbl.Add(acLyrTblRec);
                            acTrans.AddNewlyCreatedDBObject(acLyrTblRec, true);
                            // Commit only happens when a layer was added; otherwise the
                            // transaction is disposed unchanged.
                            acTrans.Commit();
                        }
                    }
                }
            }
        }
        //###########################################################################################
        private DBObjectCollection RowNumbers(DBObjectCollection ents, double frameheight, double framewidth, int rows, int row, string slot_arrangement)
        {
            // Appends one constant row label (row + 1) to ents and returns the same collection.
            // Callers rely on the mutation and ignore the return value.
            AttributeDefinition Number = new AttributeDefinition();
            Number.Tag = "Row";
            Number.Layer = "FrameRowNumber";
            Number.TextString = Convert.ToString(row + 1);
            Number.Height = 1.8;
            Number.WidthFactor = 0.85;
            if (slot_arrangement == "V")
            {
                // In "V" layout labels sit at the left edge, just under the top of their row,
                // counting down from the top. For height 30 with 3 rows: row 0 gives y = 30 - 0 -
                // 1.8 - 0.2 = 28, and row 1 gives 18. The topmost row is labelled 1 even though
                // the separator lines are indexed from the bottom.
                Number.Position = new Point3d(0, frameheight - (frameheight / rows) * row - Number.Height - 0.2, 0);
            }
            else
            {
                // In the other layout the label sits at the top-left of its column. For width 40
                // with 4 rows, row 2 starts at x = 20 and y = height - 2.0.
                Number.Position = new Point3d((framewidth / rows) * row, frameheight - Number.Height - 0.2, 0);
            }
            // Constant stores the number in the block definition itself, so every reference of
            // this block shows the same fixed label.
            Number.Constant = true;
            Number.Verifiable = true;
            ents.Add(Number);

            return ents;
        }
        //###########################################################################################
        private DBObjectCollection SlotNumbers(DBObjectCollection ents, double framewidth, int slots, int slot, double frameheight, int rows, int row, string slot_arrangement)
        {
            // Appends one constant, right-aligned slot label (slot + 1) to ents. Because of the
            // right alignment, the alignment point marks the right end of the text.
            AttributeDefinition Number = new AttributeDefinition();
            Number.Tag = "Slot";
            Number.Layer = "FrameSlotNumber";
            Number.TextString = Convert.ToString(slot + 1);
            Number.Height = 1.6;
            Number.WidthFactor = 0.85;
            Number.HorizontalMode = TextHorizontalMode.TextRight;
            if (slot_arrangement == "V")
            {
                // "V" layout: the label ends at the right edge of its slot, 0.2 above its row's
                // bottom. For width 40, 4 slots and rows 10 high: slot 0 in row 1 ends at (10,
                // 10.2).
                Number.AlignmentPoint = new Point3d((framewidth / slots) * (slot + 1), ((frameheight / rows) * row) + 0.2, 0);
            }
            else
            {
                // Other layout: the label ends at the right edge of its column, and slots count
                // downward from the top. For height 30 with 3 slots: slot 0 sits at y = 20.2 and
                // slot 2 at y = 0.2.
                Number.AlignmentPoint = new Point3d((framewidth / rows) * (row + 1), ((frameheight / slots) * (slots - slot - 1)) + 0.2, 0);
            }
            Number.Constant = true;
            Number.Verifiable = true;
            ents.Add(Number);

            return ents;
        }
        //###########################################################################################
    }
}
