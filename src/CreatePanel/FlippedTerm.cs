/*
 * Builds one terminal block in the active drawing. It picks a free block name from the tag data
 * and fills a new block definition with two 3 by 3 connector squares, a joining line, terminal
 * numbers and side labels. It then inserts a reference at the given point and attaches attribute
 * definitions. The constructor does all of this under a document lock and a single transaction,
 * calling MultipleConnector for the geometry before it creates the reference and the attributes.
 * The Direction string decides which helper places the TYPE attribute and, inside
 * MultipleConnector, which side shows which label text. GetTopLine is a separate static helper
 * that returns the line with the highest start point.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.Geometry;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Teigha.Colors;
using Teigha.BoundaryRepresentation;
using Teigha.GraphicsInterface;
using System.Collections.Generic;
using System.Linq;

namespace CreatePanel
{
    class FlippedTerm
    {
        /// <summary>
        /// Shared by every instance; it is added to the number parsed from the first text to form
        /// the terminal index k passed to MultipleConnector.
        /// </summary>
        static int StartNumber;

        /// <summary>
        /// Expects tagInfo to hold values in column 1 of rows 0 to 4 and row 6 (name, type, width,
        /// height, depth, description), mtlist to have at least three entries with the first
        /// parseable as a 16-bit integer, and Direction to be non-null; otherwise an exception is
        /// thrown.
        /// </summary>
        public FlippedTerm(string[,] tagInfo, List<MTextData> mtlist, Point3d _blkRefPosition, double topLine, string Direction)
        {
            //Bricscad Variables
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // With no active document the constructor returns before touching any database, so
            // nothing is created.
            if (doc == null)
                return;
            Database db = doc.Database;
            Editor acEd = doc.Editor;
            string BlockName;
            // Every x coordinate in the block is measured from this panel width, centred on the
            // block's origin.
            double _RackWidth = ixsato.Properties.Settings.Default.TerminationPanelWidth;

            BlockName = tagInfo[0, 1];

            // The document stays locked for the whole edit, and the lock is released when the
            // using block ends.
            using (Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // All objects below belong to this one transaction and are only kept once Commit
                // runs at the end.
                Transaction tran = db.TransactionManager.StartTransaction();

                // The first candidate always ends in "_1", so the part after the last underscore
                // is numeric when the loop parses it.
                string seqname = BlockName + "_1";
                // Get the block table from the drawing
                BlockTable blkTbl = (BlockTable)tran.GetObject(db.BlockTableId, OpenMode.ForRead);
                // Check the block name, to see whether it's
                // already in use
                string blkName = "";
                // Bumps the numeric suffix until the name is unused; if "X_1" and "X_2" exist, the
                // block becomes "X_3". The counter is the part after the last '_'.
                do
                {
                    // Each candidate is checked as a symbol name with the vertical bar disallowed;
                    // an invalid name throws before the table is changed.
                    Teigha.DatabaseServices.SymbolUtilityServices.ValidateSymbolName(
                                                seqname,
                                                false
                                             );
                    if (blkTbl.Has(seqname))
                    {
                        var parts = seqname.Split('_');
                        var num = System.Convert.ToInt32(parts[parts.Length - 1]);
                        num++;
                        seqname = (string.Join("_", parts, 0, parts.Length - 1) + "_" + num.ToString());
                        blkName = seqname;
                    }
                    else
                    {
                        blkName = seqname;
                    }
                } while (blkTbl.Has(seqname) == true);


                // Create our new block table record...
                BlockTableRecord blkTblRec = new BlockTableRecord();
                // ... and set its properties
                blkTblRec.Name = blkName;
                // Add the new block to the block table
                blkTbl.UpgradeOpen();
                Bricscad.ApplicationServices.Application.UpdateScreen();

                // The returned id is what the block reference later points at; registering the
                // record with the transaction ties it to the same commit.
                ObjectId blkDefId = blkTbl.Add(blkTblRec);
                tran.AddNewlyCreatedDBObject(blkTblRec, true);

                //Get Centerline Details for Multiple Connectors

                int StartNumberForCLine = (System.Convert.ToInt16(mtlist.ElementAt(0).Text));

                DBObjectCollection clineCol = new DBObjectCollection();

                // Converts the top line's world Y into block-local Y, raised by 0.5; for example
                // topLine 100 and insertion Y 90 give 10.5, so the squares' top edge at position -
                // 0.5 lands at local 10, which is world Y 100.
                double position = topLine - _blkRefPosition.Y + 0.5;
                // The third and fourth arguments are the second and third texts, used as the two
                // side labels; the shown number is k + 1, which equals the first text's number
                // plus StartNumber.
                clineCol = MultipleConnector(BlockName, _RackWidth, clineCol, position, StartNumberForCLine + StartNumber - 1, Direction, mtlist.ElementAt(1).Text, mtlist.ElementAt(2).Text);


                // The geometry goes into the block definition, not model space, so it is drawn
                // relative to the reference's insertion point.
                foreach (Entity ppi in clineCol)
                {

                    blkTblRec.AppendEntity(ppi);
                    // Marks the definition as explodable so the reference can be broken back into
                    // these entities.
                    blkTblRec.Explodable = true;
                    tran.AddNewlyCreatedDBObject(ppi, true);

                }
                // Add the block's new drawing entity to the model space

                BlockTableRecord btr = (BlockTableRecord)tran.GetObject(blkTbl[BlockTableRecord.ModelSpace],
                                              OpenMode.ForWrite);

                // Inserted at the given point, so the local offsets built above place the
                // connector squares hanging down from topLine.
                BlockReference blkRef = new BlockReference(_blkRefPosition, blkDefId);
                btr.AppendEntity(blkRef);
                // Millimetres are recorded as the block's unit on the reference.
                blkRef.BlockUnit = UnitsValue.Millimeters;
                tran.AddNewlyCreatedDBObject(blkRef, true);

                // Both branches add the same attributes at the same places except TYPE, which uses
                // a front helper on the left here and a rear helper on the right in the other
                // branch.
                if (Direction.Equals("F"))
                {
                    AttributeDefinition attDef = new AttributeDefinition();
                    // TERMNAME holds BlockName without the numeric suffix, so several numbered
                    // blocks can share one terminal name.
                    AttributeAdd AttDef = new AttributeAdd(attDef, 1.8, "TERMNAME", BlockName, "TermName", new Point3d(-1, position - 1.8, 0), false, blkTblRec, tran, blkRef);

                    AttributeDefinition attDef1 = new AttributeDefinition();
                    AttributeAdd AttDef1 = new AttributeAdd(attDef1, 1.8, "LOCATION", "", "TermName", new Point3d(0, (position - 2), 0), true, blkTblRec, tran, blkRef);



                    AttributeDefinition attDef6 = new AttributeDefinition();
                    // TYPE sits left of the left square, 0.5 below its bottom edge: with width 50
                    // and position 10.5, x = -26.7 and y = 6.5.
                    AttributeAddFront AttDef6 = new AttributeAddFront(attDef6, 1.5, "TYPE", tagInfo[1, 1], "TermConn", new Point3d(-_RackWidth / 2 - 1.7, (position - 2) - 2, 0), false, blkTblRec, tran, blkRef);

                    AttributeDefinition attDef7 = new AttributeDefinition();
                    AttributeAdd AttDef7 = new AttributeAdd(attDef7, 1.8, "TERMHEIGHT", tagInfo[3, 1], "TermName", new Point3d(0, (position - 2), 0), true, blkTblRec, tran, blkRef);


                    AttributeDefinition attDef8 = new AttributeDefinition();
                    AttributeAdd AttDef8 = new AttributeAdd(attDef8, 1.8, "TERMWIDTH", tagInfo[2, 1], "TermName", new Point3d(0, (position - 2), 0), true, blkTblRec, tran, blkRef);

                    AttributeDefinition attDef9 = new AttributeDefinition();
                    // FULL DESCRIPTION and TERMDEPTH use a fixed local point just below the
                    // insertion point, independent of position.
                    AttributeAdd AttDef9 = new AttributeAdd(attDef9, 1.8, "FULL DESCRIPTION", tagInfo[6, 1], "TermName", new Point3d(-1, -1.8, 0), true, blkTblRec, tran, blkRef);

                    AttributeDefinition attDef10 = new AttributeDefinition();
                    AttributeAdd AttDef10 = new AttributeAdd(attDef10, 1.8, "TERMDEPTH", tagInfo[4, 1], "TermName", new Point3d(-1, -1.8, 0), true, blkTblRec, tran, blkRef);
                }
                else
                {
                    AttributeDefinition attDef2 = new AttributeDefinition();
                    AttributeAdd AttDef2 = new AttributeAdd(attDef2, 1.8, "TERMNAME", BlockName, "TermName", new Point3d(-1, position - 1.8, 0), false, blkTblRec, tran, blkRef);

                    AttributeDefinition attDef3 = new AttributeDefinition();
                    AttributeAdd AttDef3 = new AttributeAdd(attDef3, 1.8, "LOCATION", "", "TermName", new Point3d(0, (position - 2), 0), true, blkTblRec, tran, blkRef);



                    AttributeDefinition attDef4 = new AttributeDefinition();
                    // Here TYPE sits at x = width/2 - 0.6, for example 24.4 with width 50, just
                    // right of the right square's edge at 24.
                    AttributeAddRear AttDef4 = new AttributeAddRear(attDef4, 1.5, "TYPE", tagInfo[1, 1], "TermConn", new Point3d(_RackWidth / 2 + .2 - .8, (position - 2) - 2, 0), false, blkTblRec, tran, blkRef);

                    AttributeDefinition attDef7 = new AttributeDefinition();
                    AttributeAdd AttDef7 = new AttributeAdd(attDef7, 1.8, "TERMHEIGHT", tagInfo[3, 1], "TermName", new Point3d(0, (position - 2), 0), true, blkTblRec, tran, blkRef);


                    AttributeDefinition attDef8 = new AttributeDefinition();
                    AttributeAdd AttDef8 = new AttributeAdd(attDef8, 1.8, "TERMWIDTH", tagInfo[2, 1], "TermName", new Point3d(0, (position - 2), 0), true, blkTblRec, tran, blkRef);

                    AttributeDefinition attDef9 = new AttributeDefinition();
                    AttributeAdd AttDef9 = new AttributeAdd(attDef9, 1.8, "FULL DESCRIPTION", tagInfo[6, 1], "TermName", new Point3d(-1, -1.8, 0), true, blkTblRec, tran, blkRef);

                    AttributeDefinition attDef10 = new AttributeDefinition();
                    AttributeAdd AttDef10 = new AttributeAdd(attDef10, 1.8, "TERMDEPTH", tagInfo[4, 1], "TermName", new Point3d(-1, -1.8, 0), true, blkTblRec, tran, blkRef);
                }

                // Nothing from the name search onward is kept until this commit.
                tran.Commit();
            }
        }

        /// <summary>
        /// Appends lines and text to ents in block-local coordinates and returns that same
        /// collection; position is the local Y that sits 0.5 above the squares' top edge.
        /// </summary>
        private DBObjectCollection MultipleConnector(string NameOfPatch, double RackWidth, DBObjectCollection ents, double position, int k, string Direction, string _A, string _B)
        {
            // The left square runs from x = -width/2 - 1 to -width/2 + 2 and from y = position -
            // 0.5 to position - 3.5, giving 3 by 3 units.
            Point3d[] ptsArr = new Point3d[]{
						new Point3d(-(RackWidth /2) - 1,position -.5,0),
						new Point3d(-(RackWidth /2) +3-1,position -.5,0),
                        new Point3d(-(RackWidth /2) +3-1,position -3.5,0),
                        new Point3d(-(RackWidth /2) - 1,position -3.5,0)};

            int num = ptsArr.GetUpperBound(0);
            for (int i = 0; i <= num; i++)
            {
                // At the last corner the index wraps to 0, so four lines close the square.
                int j = (i == num ? 0 : i + 1);
                Teigha.DatabaseServices.Line ppl1 = new Teigha.DatabaseServices.Line(ptsArr[i], ptsArr[j]);
                ppl1.Layer = "TermBorder";
                ents.Add(ppl1);
            }

            // The right square mirrors the left at x = width/2 - 4 to width/2 - 1; with width 50
            // the squares span -26 to -23 and 21 to 24.
            Point3d[] ptsArr2 = new Point3d[]{
						new Point3d(RackWidth /2 - 3-1,position -.5,0),
						new Point3d(RackWidth /2-1,position -.5,0),
                        new Point3d(RackWidth /2-1,position -3.5,0),
                        new Point3d(RackWidth /2 - 3-1,position -3.5,0)};

            int num2 = ptsArr.GetUpperBound(0);
            for (int l = 0; l <= num2; l++)
            {
                int m = (l == num2 ? 0 : l + 1);
                Teigha.DatabaseServices.Line ppl2 = new Teigha.DatabaseServices.Line(ptsArr2[l], ptsArr2[m]);
                ppl2.Layer = "TermBorder";
                ents.Add(ppl2);
            }

            // Joins the inner edges of the two squares at their mid height, position - 2; with
            // width 50 it runs from 21 to -23.
            Teigha.DatabaseServices.Line ppl5 = new Teigha.DatabaseServices.Line(new Point3d(RackWidth / 2 - 3-1, position - 2, 0), new Point3d(-RackWidth / 2 + 3-1, position - 2, 0));
            ppl5.Layer = "TermBorder";
            ents.Add(ppl5);
            // A 2-unit stub leaving the left square's outer edge to the left, from -width/2 - 1 to
            // -width/2 - 3.
            Teigha.DatabaseServices.Line ppl6 = new Teigha.DatabaseServices.Line(new Point3d(-RackWidth / 2 - 1, position - 2, 0), new Point3d(-RackWidth / 2 - 3, position - 2, 0));
            ppl6.Layer = "TermBorder";
            ents.Add(ppl6);
            // The matching 2-unit stub leaving the right square's outer edge, from width/2 - 1 to
            // width/2 + 1.
            Teigha.DatabaseServices.Line ppl7 = new Teigha.DatabaseServices.Line(new Point3d(RackWidth / 2 - 1, position - 2, 0), new Point3d(RackWidth / 2 + 1, position - 2, 0));
            ppl7.Layer = "TermBorder";
            ents.Add(ppl7);


            // The thresholds follow the digit count of k + 1: k below 9 shows 1 to 9, k from 9 to
            // 98 shows 10 to 99, and k from 99 up shows three or more digits.
            if (k < 9)
            {
                Teigha.DatabaseServices.MText mText5 = new Teigha.DatabaseServices.MText();
                mText5.Location = new Point3d((-RackWidth/2 + 1)-1, (position - 1), 0);
                mText5.TextHeight = 1.5;
                mText5.Layer = "TermNumber";
                mText5.Contents = (k + 1).ToString();
                ents.Add(mText5);
            }
            if (k >= 9 && k < 99)
            {
                Teigha.DatabaseServices.MText mText5 = new Teigha.DatabaseServices.MText();
                // Two digits start 0.5 further left than one digit, so the wider number stays
                // inside the left square.
                mText5.Location = new Point3d((-RackWidth / 2 + .5) - 1, (position - 1), 0);
                mText5.TextHeight = 1.5;
                mText5.Layer = "TermNumber";
                mText5.Contents = (k + 1).ToString();
                ents.Add(mText5);
            }
            // Three digits drop to height 1.4, and the \W0.9; MText code narrows the characters to
            // 0.9 width so they fit the 3-unit square.
            if (k >= 99)
            {
                Teigha.DatabaseServices.MText mText5 = new Teigha.DatabaseServices.MText();
                mText5.Location = new Point3d((-RackWidth / 2 + .1) - 1, (position - 1), 0);
                mText5.TextHeight = 1.4;
                mText5.Layer = "TermNumber";
                mText5.Contents = "\\W0.9;" + (k + 1).ToString();
                ents.Add(mText5);
            }

            // The right square shows the same number; its start x moves left as the digits grow
            // (1.9, 2.4, 2.9 from width/2, minus 1) so the text ends before the square's right
            // edge.
            if (k < 9)
            {
                Teigha.DatabaseServices.MText mText6 = new Teigha.DatabaseServices.MText();
                mText6.Location = new Point3d((RackWidth / 2 - 1.9) - 1, (position - 1), 0);
                mText6.TextHeight = 1.5;
                mText6.Layer = "TermNumber";
                mText6.Contents = (k + 1).ToString();
                ents.Add(mText6);
            }
            if (k >= 9 && k < 99)
            {
                Teigha.DatabaseServices.MText mText6 = new Teigha.DatabaseServices.MText();
                mText6.Location = new Point3d((RackWidth / 2 - 2.4) - 1, (position - 1), 0);
                mText6.TextHeight = 1.5;
                mText6.Layer = "TermNumber";
                mText6.Contents = (k + 1).ToString();
                ents.Add(mText6);
            }
            if (k >= 99)
            {
                Teigha.DatabaseServices.MText mText6 = new Teigha.DatabaseServices.MText();
                mText6.Location = new Point3d((RackWidth / 2 - 2.9) - 1, (position - 1), 0);
                mText6.TextHeight = 1.4;
                mText6.Layer = "TermNumber";
                mText6.Contents = "\\W0.9;" + (k + 1).ToString();
                ents.Add(mText6);
            }


            // For "F" the first label text goes on the left and the second on the right; "R" swaps
            // them.
            if (Direction.Equals("F"))//Front Targets
            {
                Teigha.DatabaseServices.MText FrontLabel = new Teigha.DatabaseServices.MText();
                // The label starts 1.5 right of the left square's inner edge and 0.2 below the
                // joining line, so it sits along that line.
                FrontLabel.Location = new Point3d((-RackWidth / 2 + 3.5)-1, (position - 2.2), 0);
                FrontLabel.TextHeight = 1;
                FrontLabel.Layer = "TermDirection";
                FrontLabel.Contents = _A;
                ents.Add(FrontLabel);

                Teigha.DatabaseServices.MText RearLabel = new Teigha.DatabaseServices.MText();
                RearLabel.Location = new Point3d((RackWidth / 2 - 4)-1, (position - 2.2), 0);
                RearLabel.TextHeight = 1;
                RearLabel.Layer = "TermDirection";
                RearLabel.Contents = _B;
                ents.Add(RearLabel);
            }
            else if (Direction.Equals("R"))//Rear Targets
            {
                Teigha.DatabaseServices.MText FrontLabel = new Teigha.DatabaseServices.MText();
                FrontLabel.Location = new Point3d((-RackWidth / 2 + 3.5)-1, (position - 2.2), 0);
                FrontLabel.TextHeight = 1;
                FrontLabel.Layer = "TermDirection";
                FrontLabel.Contents = _B;
                ents.Add(FrontLabel);

                Teigha.DatabaseServices.MText RearLabel = new Teigha.DatabaseServices.MText();
                RearLabel.Location = new Point3d((RackWidth / 2 - 4)-1, (position - 2.2), 0);
                RearLabel.TextHeight = 1;
                RearLabel.Layer = "TermDirection";
                RearLabel.Contents = _A;
                ents.Add(RearLabel);
            }

            // When Direction is neither "F" nor "R", the returned collection has no side labels.
            return ents;
        }
        //Get the topmost line
        static Teigha.DatabaseServices.Line GetTopLine(DBObjectCollection dbObjCol)
        {
            // Only Line entities are kept; every other entity in the collection is ignored.
            List<Teigha.DatabaseServices.Line> lineLst = new List<Teigha.DatabaseServices.Line>();

            foreach (Entity ent in dbObjCol)
            {
                if (ent is Teigha.DatabaseServices.Line)
                {
                    Teigha.DatabaseServices.Line _line = (Teigha.DatabaseServices.Line)ent;
                    lineLst.Add(_line);
                }
            }

            // Ranks lines by start point Y alone, so a line whose end point is higher may not be
            // chosen; an empty list makes First throw, and among equal heights the first one found
            // wins.
            Teigha.DatabaseServices.Line topLine = lineLst.OrderByDescending(x => x.StartPoint.Y).First();
            return topLine;
        }


    }
}
