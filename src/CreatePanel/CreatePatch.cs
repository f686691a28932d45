/*
 * Builds a patch-panel drawing in the active BricsCAD document. The constructor makes sure five
 * layers exist, creates one uniquely named block definition per connector row, lets the user drag
 * the first row into place and stacks the other rows below it in model space at 4-unit steps.
 * OneConnector and MultipleConnector fill a DBObjectCollection with the lines and MText of one
 * row, and the constructor appends these to the new definition before inserting a reference and
 * attaching attributes through the AttributeAdd classes. findQuantity then rewrites the QUANTITY
 * attribute of every reference whose PATCHNAME matches. Values pass from the constructor to the
 * drawing code through static fields, so the constructor must set them before any drawing call.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CreatePanel
{
    /// <summary>
    /// The static fields at the bottom are shared by every instance, so each new patch built in the
    /// same session overwrites the values left by the previous one.
    /// </summary>
    class CreatePatch
    {
        private string nameOfPatch;
        /// <summary>
        /// Goes only into the PATCHWIDTH attribute; the drawn geometry takes its width from the
        /// PatchPanelWidth setting instead.
        /// </summary>
        private double rackInfo;
        private int quantity;
        /// <summary>
        /// Number shown on the first row; later rows count up from it, so quantity 3 from 5 gives
        /// rows 5, 6 and 7.
        /// </summary>
        private int startNumber;
        private string type;
        private string direction;
        private string pdirection_A;
        private string pdirection_B;
        private double panelLineLength = 20;
        private int units;
        private string patchDepth;

        /// <summary>
        /// The constructor does the whole job, including the interactive drag, so creating an
        /// instance is the call that draws. Without an active document it returns before setting
        /// the statics or drawing anything.
        /// </summary>
        public CreatePatch(string _NameOfPatch, int _StartNumber, string _Type, int _Quantity, double _RackInfo, string _Direction, int _Units, string _PatchDepth, string _pDirection_A, string _pDirection_B)
        {
            this.nameOfPatch = _NameOfPatch;
            this.startNumber = _StartNumber;
            this.type = _Type;
            this.rackInfo = _RackInfo;
            this.quantity = _Quantity;
            this.pdirection_A = _pDirection_A;
            this.pdirection_B = _pDirection_B;
            this.direction = _Direction;
            this.units = _Units;
            this.patchDepth = _PatchDepth;

            // Every Line and MText below is put on one of these layers, and the attribute code
            // names some of them too, so they are created before any drawing.
            List<string> layers = new List<string>();
            layers.Add("PatchName");
            layers.Add("PatchNumber");
            layers.Add("PatchConn");
            layers.Add("PatchBorder");
            layers.Add("PatchDirection");
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null){ return; }
            Teigha.DatabaseServices.Database db = doc.Database;
            Editor ed = doc.Editor;

            for (int i = 0; i < layers.Count(); i++)
            {
                // Each layer gets its own lock and transaction; when the layer already exists the
                // transaction is disposed without a commit, which only ends the read.
                using (doc.LockDocument())
                {
                    using (Teigha.DatabaseServices.Transaction myT = db.TransactionManager.StartTransaction())
                    {
                        LayerTable layers1 = myT.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                        if (!layers1.Has(layers.ElementAt(i)))
                        {
                            LayerTableRecord layer = new LayerTableRecord();
                            layer.Name = layers.ElementAt(i);

                            // The layer table is opened for read above and must be upgraded before
                            // Add will accept a record.
                            layers1.UpgradeOpen();
                            Teigha.DatabaseServices.ObjectId oId = layers1.Add((SymbolTableRecord)layer);
                            myT.AddNewlyCreatedDBObject(layer, true);
                            myT.Commit();
                        }
                    }
                }
            }

            // The lock covers the whole build, including the user's drag, so the document stays
            // writable until the final commit.
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                double RackWidth = rackInfo; 
                int RackNumber = quantity;
                // These copies into statics are needed because OneConnector reads StartNumber and
                // the attribute calls read Type, Direction and Units from the static fields rather
                // than from the instance.
                StartNumber = startNumber;
                CreatePatch.Type = type;
                CreatePatch.Direction = direction;
                CreatePatch.Units = units;

                // The unique-name search always starts at suffix 1, so a first patch named P
                // becomes block P_1.
                string NameOfPatch = nameOfPatch + "_1";
                double panelWidth = ixsato.Properties.Settings.Default.PatchPanelWidth;
                string patchInfo = patchDepth;
                using (Teigha.DatabaseServices.Transaction myT = db.TransactionManager.StartTransaction())
                {
                    BlockTable blkTable = myT.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    string actualName = "";
                    // Walks the suffix up until the table has no such block: with P_1 and P_2
                    // present, P_1 becomes P_2, then P_3, which is free and becomes actualName.
                    do
                    {
                        // Throws for a name that is not a valid symbol name, which ends the
                        // constructor before anything is added.
                        SymbolUtilityServices.ValidateSymbolName(NameOfPatch, false);
                        if (blkTable.Has(NameOfPatch))
                        {
                            //changing name
                            string[] splitOne = NameOfPatch.Split('_');
                            // The number after the last underscore is the suffix, so a Sysname
                            // holding '_' keeps its own parts.
                            int increment = Convert.ToInt32(splitOne[splitOne.Length - 1]);
                            increment = increment + 1;
                            NameOfPatch = string.Join("_", splitOne, 0, splitOne.Length - 1) + "_" + increment.ToString();
                            actualName = NameOfPatch;
                        }
                        else
                        {
                            actualName = NameOfPatch;
                        }
                    }
                    while (blkTable.Has(NameOfPatch));

                    // The definition is added to the block table and the transaction before it has
                    // entities, so it has an ObjectId that the drag and the reference can use.
                    BlockTableRecord btr = new BlockTableRecord();
                    btr.Name = actualName;

                    blkTable.UpgradeOpen();
                    Application.UpdateScreen();
                    Teigha.DatabaseServices.ObjectId btrId = blkTable.Add(btr);
                    myT.AddNewlyCreatedDBObject(btr, true);

                    //drawing one connector
                    DBObjectCollection entitySet = new DBObjectCollection();
                    // panelWidth from the settings is passed as the RackWidth parameter, so it
                    // sets the distance between the two connector boxes.
                    OneConnector(nameOfPatch, panelWidth, entitySet, Direction, pdirection_A, pdirection_B);

                    //Draw the entities.
                    foreach (Entity ent in entitySet)
                    {
                        btr.AppendEntity(ent);
                        btr.Explodable = true;
                        myT.AddNewlyCreatedDBObject(ent, true);
                    }

                    //drag one connector on screen
                    MyBlockJig myBlockJig = new MyBlockJig();
                    // The entities are already appended, so the definition handed over by id holds
                    // the full row when the user drags it.
                    PromptResult pr = myBlockJig.DragMe(btr.ObjectId, out Point3d pos);

                    // Stored in the static so that each stacked row below can be placed relative
                    // to the dragged point.
                    Position = pos;

                    if (pr.Status == PromptStatus.OK)
                    {
                        BlockTableRecord ms = myT.GetObject(blkTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        // The first row's reference goes exactly where the drag ended, in model
                        // space.
                        BlockReference br = new BlockReference(pos, btrId);
                        ms.AppendEntity(br);
                        br.BlockUnit = UnitsValue.Millimeters;
                        myT.AddNewlyCreatedDBObject(br, true);


                        AttributeDefinition _attDef = new AttributeDefinition();
                        // PATCHNAME carries the name without the numeric suffix; findQuantity
                        // matches on it, so every row of this patch shares one value.
                        AttributeAdd PatchName = new AttributeAdd(_attDef, 1.8, "PATCHNAME", nameOfPatch, "PatchName", new Point3d(-1, -1.8, 0), false, btr, myT, br);
                        AttributeDefinition _attDef2 = new AttributeDefinition();
                        AttributeAdd PatchNumber = new AttributeAdd(_attDef2, 1.8, "LOCATION", "", "PatchName", new Point3d(-1, -1.8, 0), true, btr, myT, br);
                        AttributeDefinition _attDef3 = new AttributeDefinition();
                        // QUANTITY starts as the row count but is overwritten by findQuantity
                        // before the commit.
                        AttributeAdd PatchConn = new AttributeAdd(_attDef3, 1.8, "QUANTITY", RackNumber.ToString(), "PatchName", new Point3d(-1, -1.8, 0), true, btr, myT, br);

                        // Front and rear TYPE labels sit on opposite sides: with a width of 20 the
                        // front label is at x -11.7, left of the left box, and the rear label is
                        // at x 9.4, near the right box.
                        if (Direction.Equals("F"))
                        {
                            AttributeDefinition _attDef251 = new AttributeDefinition();
                            AttributeAddFront TypePatch = new AttributeAddFront(_attDef251, 1.5, "TYPE", Type, "PatchConn", new Point3d(-(panelWidth / 2) - 1.7, -4, 0), false, btr, myT, br);
                        }
                        else
                        {
                            AttributeDefinition _attDef25 = new AttributeDefinition();
                            AttributeAddRear TypePatch= new AttributeAddRear(_attDef25, 1.5, "TYPE", Type, "PatchConn", new Point3d((panelWidth / 2) + .2 - .8, -4, 0), false, btr, myT, br);
                        }

                        AttributeDefinition _attDef20P = new AttributeDefinition();
                        AttributeAdd PatchUnit = new AttributeAdd(_attDef20P, 1.8, "PATCHHEIGHT", Units.ToString(), "PatchName", new Point3d(-1, -1.8, 0), true, btr, myT, br);
                        AttributeDefinition _attDef1P = new AttributeDefinition();
                        AttributeAdd Width = new AttributeAdd(_attDef1P, 1.8, "PATCHWIDTH", RackWidth.ToString(), "PatchName", new Point3d(-1, -1.8, 0), true, btr, myT, br);
                        AttributeDefinition _attDefPdepth = new AttributeDefinition();
                        AttributeAdd depth = new AttributeAdd(_attDefPdepth, 1.8, "PATCHDEPTH", patchInfo, "PatchName", new Point3d(-1, -1.8, 0), true, btr, myT, br);
                    }
                    // A cancelled drag draws nothing: the transaction is dropped uncommitted.
                    if (pr.Status != PromptStatus.OK) return;
                    // Adds one row per remaining connector; with a quantity of 1 or less the loop
                    // does not run and only the dragged row exists.
                    for (int i = 1; i < RackNumber; i++)
                    {
                        // Each pass restarts the name search at suffix 1 and climbs past every
                        // name in use, including those added earlier in this same transaction, so
                        // rows 2, 3 and so on get P_2, P_3 and so on when nothing else exists.
                        string NameOfPatch1 = nameOfPatch + "_1";
                        BlockTable blkTable1 = myT.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        string actualName1 = "";
                        do
                        {
                            SymbolUtilityServices.ValidateSymbolName(NameOfPatch, false);
                            if (blkTable1.Has(NameOfPatch1))
                            {
                                //changing name
                                string[] splitOne = NameOfPatch1.Split('_');
                                int increment = Convert.ToInt32(splitOne[splitOne.Length - 1]);
                                increment = increment + 1;
                                NameOfPatch1 = string.Join("_", splitOne, 0, splitOne.Length - 1) + "_" + increment.ToString();
                                actualName1 = NameOfPatch1;
                            }
                            else
                            {
                                actualName1 = NameOfPatch1;
                            }
                        }
                        while (blkTable1.Has(NameOfPatch1));

                        BlockTableRecord btr1 = new BlockTableRecord();
                        btr1.Name = actualName1;

                        blkTable1.UpgradeOpen();
                        Application.UpdateScreen();
                        Teigha.DatabaseServices.ObjectId btrId1 = blkTable1.Add(btr1);
                        myT.AddNewlyCreatedDBObject(btr1, true);

                        DBObjectCollection entitySet1 = new DBObjectCollection();
                        // k = i + StartNumber - 1 and the row shows k + 1, so with StartNumber 5
                        // the row for i = 2 is labelled 7; position 0 keeps the geometry at the
                        // block origin because the reference itself is moved.
                        MultipleConnector(nameOfPatch, panelWidth, entitySet1, 0, i + StartNumber - 1, Direction, pdirection_A, pdirection_B);

                        //Draw the entities.
                        foreach (Entity ent in entitySet1)
                        {
                            btr1.AppendEntity(ent);
                            btr1.Explodable = true;
                            myT.AddNewlyCreatedDBObject(ent, true);
                        }

                        BlockTableRecord ms1 = myT.GetObject(blkTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        // Each row is 4 units lower than the previous one, matching the box height
                        // plus margin: with a dragged Y of 100, row i = 2 sits at Y 92.
                        BlockReference br1 = new BlockReference(new Point3d(Position.X, Position.Y - (i * 4), 0), btrId1);
                        ms1.AppendEntity(br1);
                        br1.BlockUnit = UnitsValue.Millimeters;
                        myT.AddNewlyCreatedDBObject(br1, true);

                        AttributeDefinition _attDef = new AttributeDefinition();
                        // These attributes are attached to this row's own definition and
                        // reference, so each row carries its own PATCHNAME and QUANTITY.
                        AttributeAdd PatchName = new AttributeAdd(_attDef, 1.8, "PATCHNAME", nameOfPatch, "PatchName", new Point3d(-1, -1.8, 0), false, btr1, myT, br1);
                        AttributeDefinition _attDef2 = new AttributeDefinition();
                        AttributeAdd PatchNumber = new AttributeAdd(_attDef2, 1.8, "LOCATION", "", "PatchName", new Point3d(0, -2, 0), true, btr1, myT, br1);
                        AttributeDefinition _attDef3 = new AttributeDefinition();
                        AttributeAdd PatchConn = new AttributeAdd(_attDef3, 1.8, "QUANTITY", RackNumber.ToString(), "PatchName", new Point3d(0, -2, 0), true, btr1, myT, br1);

                        if (Direction.Equals("F"))
                        {
                            AttributeDefinition _attDef25 = new AttributeDefinition();
                            AttributeAddFront TypePatch = new AttributeAddFront(_attDef25, 1.5, "TYPE", Type, "PatchConn", new Point3d(-(panelWidth / 2) - 1.7, -4, 0), false, btr1, myT, br1);
                        }
                        else
                        {
                            AttributeDefinition _attDef25 = new AttributeDefinition();
                            AttributeAddRear TypePatch= new AttributeAddRear(_attDef25, 1.5, "TYPE", Type, "PatchConn", new Point3d((panelWidth / 2) + .2 - .8, -4, 0), false, btr1, myT, br1);
                        }

                        AttributeDefinition _attDef20P = new AttributeDefinition();
                        AttributeAdd PatchUnit = new AttributeAdd(_attDef20P, 1.8, "PATCHHEIGHT", Units.ToString(), "PatchName", new Point3d(0, -2, 0), true, btr1, myT, br1);
                        AttributeDefinition _attDef1P = new AttributeDefinition();
                        AttributeAdd Width = new AttributeAdd(_attDef1P, 1.8, "PATCHWIDTH", RackWidth.ToString(), "PatchName", new Point3d(0, -2, 0), true, btr1, myT, br1);
                        AttributeDefinition _attDefPdepth = new AttributeDefinition();
                        AttributeAdd depth = new AttributeAdd(_attDefPdepth, 1.8, "PATCHDEPTH", patchInfo, "PatchName", new Point3d(-1, -1.8, 0), true, btr1, myT, br1);
                    }
                    // The last row number is StartNumber + RackNumber - 1, so rows 5 to 7 give 7;
                    // this becomes QUANTITY on every reference whose PATCHNAME matches, including
                    // those of an earlier patch with the same name.
                    findQuantity(nameOfPatch, StartNumber + RackNumber - 1);
                    // Only this commit keeps the block definitions, references and attributes; any
                    // exception before it leaves the drawing without the new rows.
                    myT.Commit();
                }
            }
        }

        /// <summary>
        /// Returns the same collection it was given after adding the row's border lines, number
        /// texts and, for direction F or R, the direction letters. The row number comes from the
        /// static StartNumber, not from a parameter.
        /// </summary>
        private DBObjectCollection OneConnector(string NameOfPatch, double RackWidth, DBObjectCollection ents, string Direction, string _A, string _B)
        {

            // Left connector box, 3 by 3 units: with a width of 20 it spans x -11 to -8 and y -0.5
            // to -3.5.
            Point3d[] pts1 =
                   {
               new Point3d(-(RackWidth/2)-1, -0.5, 0),
               new Point3d(-(RackWidth/2)+3-1, -0.5, 0),
               new Point3d(-(RackWidth/2)+3-1, -3.5, 0),
               new Point3d(-(RackWidth/2)-1, -3.5, 0)
               };

            int maxVal1 = pts1.GetUpperBound(0);

            //Drawing lines box
            for (int i = 0; i <= maxVal1; i++)
            {
                // Wraps the last corner back to the first so the four lines close the box.
                int j = (i == maxVal1 ? 0 : i + 1);
                Line ln = new Line(pts1[i], pts1[j]);
                ln.Layer = "PatchBorder";
                ents.Add(ln);
            }

            // Right connector box, also 3 units wide, ending 1 unit left of half the width: with a
            // width of 20 it spans x 6 to 9.
            Point3d[] pts2 =
                   {
               new Point3d((RackWidth/2)-3-1, -0.5, 0),
               new Point3d((RackWidth/2)-1, -0.5, 0),
               new Point3d((RackWidth/2)-1, -3.5, 0),
               new Point3d((RackWidth/2)-3-1, -3.5, 0)
               };

            int maxVal2 = pts1.GetUpperBound(0);


            //Drawing side two
            for (int i = 0; i <= maxVal2; i++)
            {
                int j = (i == maxVal1 ? 0 : i + 1);
                Line ln = new Line(pts2[i], pts2[j]);
                ln.Layer = "PatchBorder";
                ents.Add(ln);
            }

            //ital lines
            Line _line = new Line(new Point3d((RackWidth / 2) - 3 - 1, -2, 0), new Point3d(-(RackWidth / 2) + 3 - 1, -2, 0));
            // This line joins the inner edges of the two boxes at mid-height y -2.
            _line.Layer = "PatchBorder";
            ents.Add(_line);
            // A 2-unit stub pointing left out of the left box, from x -11 to -13 for a width of
            // 20.
            Line _line2 = new Line(new Point3d(-(RackWidth / 2) - 1, -2, 0), new Point3d(-(RackWidth / 2) - 3, -2, 0));
            _line2.Layer = "PatchBorder";
            ents.Add(_line2);
            // A matching 2-unit stub pointing right out of the right box.
            Line _line3 = new Line(new Point3d((RackWidth / 2) - 1, -2, 0), new Point3d((RackWidth / 2) + 1, -2, 0));
            _line3.Layer = "PatchBorder";
            ents.Add(_line3);

            //left number insert
            MText mtext = new MText();
            mtext.Layer = "PatchNumber";
            // The number's position and size depend on its digit count: one digit sits 1 unit
            // inside the box, two digits 0.5, and three digits 0.1 at height 1.4, so wider numbers
            // still fit in the 3-unit box.
            if (StartNumber > 99)
            {
                mtext.Location = new Point3d(-(RackWidth / 2) + 0.1 - 1, -1, 0);
                mtext.TextHeight = 1.4;
                // \W0.9; is an MText width-factor code that narrows the three digits to 90
                // percent.
                mtext.Contents = @"\W0.9;" + StartNumber.ToString();
            }
            else if (StartNumber > 9)
            {
                mtext.Location = new Point3d(-(RackWidth / 2) + 0.5 - 1, -1, 0);
                mtext.TextHeight = 1.5;
                mtext.Contents = StartNumber.ToString();
            }
            else
            {
                mtext.Location = new Point3d(-(RackWidth / 2) + 1 - 1, -1, 0);
                mtext.TextHeight = 1.5;
                mtext.Contents = StartNumber.ToString();
            }
            
            ents.Add(mtext);

            //right number insert
            MText mtextR = new MText();
            mtextR.Layer = "PatchNumber";
            // Same three cases for the right box, each offset from its right edge; for example a
            // single digit starts at x 6.1 when the width is 20.
            if (StartNumber > 99)
            {
                mtextR.Location = new Point3d((RackWidth / 2) - 2.9 - 1, -1, 0);
                mtextR.TextHeight = 1.4;
                mtextR.Contents = @"\W0.9;" + StartNumber.ToString();
            }
            else if (StartNumber > 9)
            {
                mtextR.Location = new Point3d((RackWidth / 2) - 2.4 - 1, -1, 0);
                mtextR.TextHeight = 1.5;
                mtextR.Contents = StartNumber.ToString();
            }
            else
            {
                mtextR.Location = new Point3d((RackWidth / 2) - 1.9 - 1, -1, 0);
                mtextR.TextHeight = 1.5;
                mtextR.Contents = StartNumber.ToString();
            }

            ents.Add(mtextR);

            // For front rows the caller's A and B labels go just inside the gap between the boxes:
            // x -7.5 and x 5 for a width of 20.
            if (Direction.Equals("F"))
            {
                //left
                MText mtext_A = new MText();
                mtext_A.Location = new Point3d(-(RackWidth / 2) + 3.5 - 1, -2.2, 0);
                mtext_A.TextHeight = 1;
                mtext_A.Layer = "PatchDirection";
                mtext_A.Contents = _A;

                ents.Add(mtext_A);

                //Right
                MText mtext_B = new MText();
                mtext_B.Location = new Point3d((RackWidth / 2) - 4 - 1, -2.2, 0);
                mtext_B.TextHeight = 1;
                mtext_B.Layer = "PatchDirection";
                mtext_B.Contents = _B;

                ents.Add(mtext_B);
            }

            else if (Direction.Equals("R"))
            {
                //left
                MText mtext_A = new MText();
                // Rear rows ignore the A and B arguments and always show the letters B on the left
                // and A on the right; any other direction string adds no letters at all.
                mtext_A.Location = new Point3d(-(RackWidth / 2) + 3.5 - 1, -2.2, 0);
                mtext_A.TextHeight = 1;
                mtext_A.Layer = "PatchDirection";
                mtext_A.Contents = "B";

                ents.Add(mtext_A);

                //Right
                MText mtext_B = new MText();
                mtext_B.Location = new Point3d((RackWidth / 2) - 4 - 1, -2.2, 0);
                mtext_B.TextHeight = 1;
                mtext_B.Layer = "PatchDirection";
                mtext_B.Contents = "A";

                ents.Add(mtext_B);
            }

            return ents;
        }

        /// <summary>
        /// Draws the same row as OneConnector with every Y shifted by position, and takes the
        /// number as k, showing k + 1. It is static and reads no instance state, so it can be
        /// called on its own.
        /// </summary>
        internal static DBObjectCollection MultipleConnector(string NameOfPatch, double RackWidth, DBObjectCollection ents, double position, int k, string Direction, string _A, string _B)
        {
            // position is subtracted from each Y; the constructor passes 0 and moves the whole
            // reference instead.
            Point3d[] pts1 =
                 {
               new Point3d(-(RackWidth/2)-1, position-0.5, 0),
               new Point3d(-(RackWidth/2)+3-1, position-0.5, 0),
               new Point3d(-(RackWidth/2)+3-1,  position-3.5, 0),
               new Point3d(-(RackWidth/2)-1,  position-3.5, 0)
               };

            int maxVal1 = pts1.GetUpperBound(0);

            //Drawing lines box
            for (int i = 0; i <= maxVal1; i++)
            {
                int j = (i == maxVal1 ? 0 : i + 1);
                Line ln = new Line(pts1[i], pts1[j]);
                ln.Layer = "PatchBorder";
                ents.Add(ln);
            }

            Point3d[] pts2 =
                   {
               new Point3d((RackWidth/2)-3-1, position-0.5, 0),
               new Point3d((RackWidth/2)-1,  position-0.5,0),
               new Point3d((RackWidth/2)-1, position-3.5, 0),
               new Point3d((RackWidth/2)-3-1, position-3.5, 0)
               };

            int maxVal2 = pts2.GetUpperBound(0);


            //Drawing side two
            for (int i = 0; i <= maxVal2; i++)
            {
                int j = (i == maxVal2 ? 0 : i + 1);
                Line ln = new Line(pts2[i], pts2[j]);
                ln.Layer = "PatchBorder";
                ents.Add(ln);
            }

            //ital lines
            Line _line = new Line(new Point3d((RackWidth / 2) - 3 - 1, position - 2, 0), new Point3d(-(RackWidth / 2) + 3 - 1, position - 2, 0));
            _line.Layer = "PatchBorder";
            ents.Add(_line);
            Line _line2 = new Line(new Point3d(-(RackWidth / 2) - 1, position - 2, 0), new Point3d(-(RackWidth / 2) - 3, position - 2, 0));
            _line2.Layer = "PatchBorder";
            ents.Add(_line2);
            Line _line3 = new Line(new Point3d((RackWidth / 2) - 1, position - 2, 0), new Point3d((RackWidth / 2) + 1, position - 2, 0));
            _line3.Layer = "PatchBorder";
            ents.Add(_line3);

            //case checks number length to insert at correct location.

            if (k < 9)
            {
                // k < 9 means the label k + 1 is at most 9; k < 99 means at most 99; the last
                // branch handles three digits, which keeps the same digit-count cases as
                // OneConnector.
                MText n = new MText();
                n.TextHeight = 1.5f;
                n.Layer = "PatchNumber";
                n.Location = new Point3d(-(RackWidth / 2) + 1 - 1, position - 1, 0);
                n.Contents = (k + 1).ToString();
                ents.Add(n);
            }
            else if (k < 99)
            {
                MText n = new MText();
                n.Location = new Point3d(-(RackWidth / 2) + 0.5 - 1, position - 1, 0);
                n.TextHeight = 1.5;
                n.Layer = "PatchNumber";
                n.Contents = (k + 1).ToString();
                ents.Add(n);
            }
            else
            {
                MText n = new MText();
                n.Location = new Point3d(-(RackWidth / 2) + 0.1 - 1, position - 1, 0);
                n.TextHeight = 1.4;
                n.Layer = "PatchNumber";
                // Three-digit labels use the narrower 0.9 width factor, as in OneConnector.
                n.Contents = @"\W0.9;" + (k + 1).ToString();
                ents.Add(n);
            }

            //right number
            if (k < 9)
            {
                // Right-box label, using the same digit-count thresholds and offsets as
                // OneConnector's right number.
                MText nr = new MText();
                nr.Location = new Point3d((RackWidth / 2) - 1.9 - 1, position - 1, 0);
                nr.TextHeight = 1.5;
                nr.Layer = "PatchNumber";
                nr.Contents = (k + 1).ToString();
                ents.Add(nr);
            }
            else if (k < 99)
            {
                MText nr = new MText();
                nr.Location = new Point3d((RackWidth / 2) - 2.4 - 1, position - 1, 0);
                nr.Layer = "PatchNumber";
                nr.TextHeight = 1.5;
                nr.Contents = (k + 1).ToString();
                ents.Add(nr);
            }
            else
            {
                MText nr = new MText();
                nr.Location = new Point3d((RackWidth / 2) - 2.9 - 1, position - 1, 0);
                nr.TextHeight = 1.4;
                nr.Layer = "PatchNumber";
                nr.Contents = @"\W0.9;" + (k + 1).ToString();
                ents.Add(nr);
            }


            // Direction letters follow the same rule as in OneConnector: caller-supplied for F, a
            // fixed B and A for R, none otherwise.
            if (Direction.Equals("F"))
            {
                //left
                MText mtext_A = new MText();
                mtext_A.Location = new Point3d(-(RackWidth / 2) + 3.5 - 1, position - 2.2, 0);
                mtext_A.TextHeight = 1;
                mtext_A.Layer = "PatchDirection";
                mtext_A.Contents = _A;

                ents.Add(mtext_A);

                //Right
                MText mtext_B = new MText();
                mtext_B.Location = new Point3d((RackWidth / 2) - 4 - 1, position - 2.2, 0);
                mtext_B.TextHeight = 1;
                mtext_B.Layer = "PatchDirection";
                mtext_B.Contents = _B;

                ents.Add(mtext_B);
            }

            else if (Direction.Equals("R"))
            {
                //left
                MText mtext_A = new MText();
                mtext_A.Location = new Point3d(-(RackWidth / 2) + 3.5 - 1, position - 2.2, 0);
                mtext_A.TextHeight = 1;
                mtext_A.Layer = "PatchDirection";
                mtext_A.Contents = "B";

                ents.Add(mtext_A);

                //Right
                MText mtext_B = new MText();
                mtext_B.Location = new Point3d((RackWidth / 2) - 4 - 1, position - 2.2, 0);
                mtext_B.TextHeight = 1;
                mtext_B.Layer = "PatchDirection";
                mtext_B.Contents = "A";

                ents.Add(mtext_B);
            }
            return ents;
        }

        /// <summary>
        /// Scans every entity in every block table record, not just model space, and sets QUANTITY
        /// on each block reference whose PATCHNAME text equals BlockName. The double is turned into
        /// text, so 7 becomes "7".
        /// </summary>
        private void findQuantity(string BlockName, double Quantity)
        {            
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) { return; }
            Teigha.DatabaseServices.Database db = doc.Database;

            HostApplicationServices hs = HostApplicationServices.Current;
            // It runs while the constructor's transaction is still open, so the references created
            // there are among those scanned.
            using (Transaction myTrans = db.TransactionManager.StartTransaction())
            {
                BlockTable blockTable =
                    myTrans.GetObject(
                        db.BlockTableId,
                        OpenMode.ForRead
                    ) as BlockTable;
                // Layouts and plain block definitions are all visited; only the block references
                // among their entities are changed.
                foreach (ObjectId blockId in blockTable)
                {
                    BlockTableRecord blockTableRecord =
                        myTrans.GetObject(
                            blockId,
                            OpenMode.ForRead
                        ) as BlockTableRecord;

                    foreach (ObjectId entityId in blockTableRecord)
                    {                            
                        DBObject databaseObject =
                                myTrans.GetObject(
                                    entityId,
                                    OpenMode.ForRead, false
                                );
                        

                        if (databaseObject is BlockReference)
                        {
                            // A Teigha exception on one reference ends that reference's attribute
                            // loop silently, and the scan carries on with the next entity.
                            try
                            {
                                BlockReference blockReference = (BlockReference)databaseObject;
                                var ID = blockReference.ObjectId;
                                var attColl = blockReference.AttributeCollection;

                                foreach (ObjectId arId in attColl)
                                {
                                    AttributeReference ar = (AttributeReference)myTrans.GetObject(arId, OpenMode.ForRead);
                                    // The match needs both the tag and the exact, case-sensitive
                                    // text of the patch name.
                                    if (ar.Tag.Equals("PATCHNAME"))
                                    {
                                        if (ar.TextString.Equals(BlockName))
                                        {
                                            BlockReference br = blockReference;
                                            // Passes the transaction so that setLocation opens the
                                            // attributes inside the same one that commits here.
                                            setLocation(br, myTrans, Quantity.ToString());
                                        }
                                    }
                                }
                            }
                            catch(Teigha.Runtime.Exception)
                            {

                            }
                            
                        }
                    }
                }

                myTrans.Commit();
            } 
        }

        /// <summary>
        /// Writes the given text into every attribute tagged QUANTITY on the reference; the
        /// caller's transaction must be open and is left for the caller to commit.
        /// </summary>
        private void setLocation(BlockReference BRforLocation, Transaction trans, string Unit)
        {
            AttributeCollection attCol = BRforLocation.AttributeCollection;

            foreach (ObjectId arId in attCol)
            {
                // Each attribute is opened for write before its tag is checked, including those
                // that are not changed.
                AttributeReference ar = (AttributeReference)trans.GetObject(arId, OpenMode.ForWrite);

                if (ar.Tag.Equals("QUANTITY"))
                {
                    ar.TextString = Unit;
                }
            }
        }

        /// <summary>
        /// Direction and Units keep these defaults only until the first constructor run assigns
        /// them.
        /// </summary>
        static string Direction = "F";
        static int Units = 1;

        static double MinY;
        static string PatchName;
        static string Type;
        /// <summary>
        /// Set from the drag result and read by the stacking loop for every row after the first.
        /// </summary>
        static Point3d Position;
        /// <summary>
        /// Read by OneConnector for the first row's label and by the constructor for the later row
        /// numbers and the final QUANTITY.
        /// </summary>
        static int StartNumber;
    }
}
