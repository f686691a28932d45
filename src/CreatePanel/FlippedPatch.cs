/*
 * Builds one patch-panel entry as a new block definition and inserts a reference to it in model
 * space, all inside one transaction on the active document. The constructor picks a free block
 * name from the rack name plus a numeric suffix. MultipleConnector then fills a collection with
 * border lines, number labels and direction texts, and those are appended to the new definition.
 * The reference is inserted at the given point, and its attributes are built from column 1 of
 * tagInfo. Direction decides which side the TYPE attribute sits on and which direction text goes
 * left or right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Application = Bricscad.ApplicationServices.Application;

namespace CreatePanel
{
    internal class FlippedPatch
    {
        /// <summary>
        /// Private and only read in this class, so it keeps its default of 0 and adds nothing to
        /// the number passed on as k.
        /// </summary>
        private static int StartNumber;

        /// <summary>
        /// Returns without drawing when no document is active. mtlist must hold at least three
        /// items. Item 0 must be digits that fit a 16-bit integer, and items 1 and 2 are the two
        /// direction texts.
        /// </summary>
        public FlippedPatch(string[,] tagInfo, List<MTextData> mtlist, Point3d _blkRefPosition, double topLine, string Direction)
        {
            Document mDoc = Application.DocumentManager.MdiActiveDocument;
            if (mDoc == null)
                return;
            Database mDb = mDoc.Database;
            Editor mEd = mDoc.Editor;
            string RackName = tagInfo[0, 1];
            // The geometry in MultipleConnector is laid out around x = 0, with half of this width
            // on each side.
            double RackWidth = ixsato.Properties.Settings.Default.PatchPanelWidth;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {

                Transaction trans = mDb.TransactionManager.StartTransaction();

                string NameOfBlockTable = RackName + "_1";
                BlockTable acBlkTbl = (BlockTable)trans.GetObject(mDb.BlockTableId, OpenMode.ForRead);
                String nameP = "";

                // Starting at RackName_1, each pass that finds the name taken raises the final
                // number by one, so with RackName_1 and RackName_2 present the loop ends on
                // RackName_3. ValidateSymbolName throws on a name the drawing cannot use, before
                // anything has been added.
                do
                {
                    SymbolUtilityServices.ValidateSymbolName(NameOfBlockTable, false);

                    // Only set the block name if it isn't in use
                    if (acBlkTbl.Has(NameOfBlockTable))
                    {
                        // The suffix is the part after the last underscore, so a rack name that
                        // contains '_' keeps it.
                        string[] value = NameOfBlockTable.Split('_');
                        int Ts = Convert.ToInt32(value[value.Length - 1]);
                        Ts++;
                        NameOfBlockTable = string.Join("_", value, 0, value.Length - 1) + "_" + Ts.ToString();
                        nameP = NameOfBlockTable;
                    }
                    else
                    {
                        nameP = NameOfBlockTable;
                    }
                }
                while (acBlkTbl.Has(NameOfBlockTable));

                BlockTableRecord acBlkTblRec = new BlockTableRecord();
                acBlkTblRec.Name = nameP;

                // The table was opened for read and must be upgraded to write before Add can
                // insert the new definition.
                acBlkTbl.UpgradeOpen();
                Application.UpdateScreen();
                ObjectId btrId;
                btrId = acBlkTbl.Add(acBlkTblRec);
                trans.AddNewlyCreatedDBObject(acBlkTblRec, true);

                // Convert.ToInt16 throws if the first text is not a whole number or lies outside
                // the 16-bit range.
                int startNumber = Convert.ToInt16(mtlist.ElementAt(0).Text);
                // Converts the world top line into block-local Y. With topLine 100 and an
                // insertion Y of 80 this gives 20.5. The boxes start 0.5 below it, so their top
                // edge lands at local 20, which is world 100, on the top line.
                double shelfPosition = topLine - _blkRefPosition.Y + 0.5;
                DBObjectCollection dbObjCol = new DBObjectCollection();
                // k is startNumber - 1 and the drawn label is k + 1, so a first text of "12" gives
                // the label 12.
                MultipleConnector(RackName, RackWidth, dbObjCol, shelfPosition, startNumber + FlippedPatch.StartNumber - 1, Direction, mtlist.ElementAt(1).Text, mtlist.ElementAt(2).Text);
                foreach (Entity entObj in dbObjCol)
                {
                    acBlkTblRec.AppendEntity(entObj);
                    acBlkTblRec.Explodable = true;
                    trans.AddNewlyCreatedDBObject(entObj, true);
                }
                BlockTableRecord acBlkTblRec1 = (BlockTableRecord)trans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                BlockReference acBlkRef = new BlockReference(_blkRefPosition, btrId);
                acBlkTblRec1.AppendEntity(acBlkRef);
                acBlkRef.BlockUnit = UnitsValue.Millimeters;
                trans.AddNewlyCreatedDBObject(acBlkRef, true);
                // Values come from column 1 of tagInfo, which therefore needs at least seven rows.
                // Row 0 is the name, row 1 TYPE, row 2 PATCHWIDTH, row 3 PATCHHEIGHT, row 4
                // PATCHDEPTH and row 6 QUANTITY, while LOCATION starts empty.
                AttributeDefinition attDef2 = new AttributeDefinition(); AttributeAdd attADD2 = new AttributeAdd(attDef2, 1.8, "PATCHNAME", RackName, "PatchName", new Point3d(-1, shelfPosition - 1.8, 0), false, acBlkTblRec, trans, acBlkRef);
                AttributeDefinition attDef3 = new AttributeDefinition(); AttributeAdd attADD3 = new AttributeAdd(attDef3, 1.8, "LOCATION", "", "PatchName", new Point3d(0, shelfPosition - 2, 0), true, acBlkTblRec, trans, acBlkRef);
                AttributeDefinition attDef5 = new AttributeDefinition(); AttributeAdd attADD5 = new AttributeAdd(attDef5, 1.8, "QUANTITY", tagInfo[6, 1], "PatchName", new Point3d(0, shelfPosition - 2, 0), true, acBlkTblRec, trans, acBlkRef);
                // Only "F" places TYPE left of the left box through AttributeAddFront. Every other
                // Direction value places it near the right box through AttributeAddRear.
                if (Direction.Equals("F"))
                {
                    AttributeDefinition attDef6 = new AttributeDefinition(); AttributeAddFront attADD6 = new AttributeAddFront(attDef6, 1.5, "TYPE", tagInfo[1, 1], "PatchConn", new Point3d(-RackWidth / 2 - 1.7, shelfPosition - 4, 0), false, acBlkTblRec, trans, acBlkRef);

                }
                else
                {
                    AttributeDefinition attDef6 = new AttributeDefinition(); AttributeAddRear attADD6 = new AttributeAddRear(attDef6, 1.5, "TYPE", tagInfo[1, 1], "PatchConn", new Point3d(RackWidth / 2 + 0.2 - 0.8, shelfPosition - 4, 0), false, acBlkTblRec, trans, acBlkRef);

                }
                AttributeDefinition attDef7 = new AttributeDefinition(); AttributeAdd attADD7 = new AttributeAdd(attDef7, 1.8, "PATCHHEIGHT", tagInfo[3, 1], "PatchName", new Point3d(0, shelfPosition - 2, 0), true, acBlkTblRec, trans, acBlkRef);
                AttributeDefinition attDef8 = new AttributeDefinition(); AttributeAdd attADD8 = new AttributeAdd(attDef8, 1.8, "PATCHWIDTH", tagInfo[2, 1], "PatchName", new Point3d(0, shelfPosition - 2, 0), true, acBlkTblRec, trans, acBlkRef);
                AttributeDefinition attDef9 = new AttributeDefinition(); AttributeAdd attADD9 = new AttributeAdd(attDef9, 1.8, "PATCHDEPTH", tagInfo[4, 1], "PatchName", new Point3d(-1, -1.8, 0), true, acBlkTblRec, trans, acBlkRef);

                // Nothing created above is kept in the drawing unless this commit is reached.
                trans.Commit();


            }
        }

        /// <summary>
        /// Adds the panel drawing to ents and returns that same collection; NameOfPatch is not
        /// read. Two 3 by 3 boxes sit at the outer edges, shifted 1 unit left. With RackWidth 20
        /// the left box spans x -11 to -8 and the right box x 6 to 9, both from position - 0.5 down
        /// to position - 3.5.
        /// </summary>
        private DBObjectCollection MultipleConnector(string NameOfPatch, double RackWidth, DBObjectCollection ents, double position, int k, string Direction, string _A, string _B)
        {

            Point3d[] acPts3d = new Point3d[4]
            {
           new Point3d(-RackWidth / 2 - 1, position - 0.5, 0),
           new Point3d(-RackWidth / 2 + 3 - 1, position - 0.5, 0),
           new Point3d(-RackWidth /2 + 3 - 1, position - 3.5, 0),
           new Point3d(-RackWidth / 2 - 1, position - 3.5, 0),
            };


            int acPts3dLen = acPts3d.GetUpperBound(0);
            // j wraps from the last corner back to 0, so the four lines close the rectangle.
            for (int i = 0; i <= acPts3dLen; i++)
            {
                int j = i == acPts3dLen ? 0 : i + 1;
                Line acLine = new Line(acPts3d[i], acPts3d[j]);
                acLine.Layer = "PatchBorder";
                ents.Add(acLine);
            }

            Point3d[] acPts3d2 = new Point3d[4]
                           {
           new Point3d(RackWidth / 2 - 3 - 1, position - 0.5, 0),
           new Point3d(RackWidth /2 - 1, position - 0.5, 0),
           new Point3d(RackWidth /2 - 1, position - 3.5, 0),
           new Point3d(RackWidth / 2 - 3 - 1, position - 3.5, 0),
                           };
            int acPts3dLen2 = acPts3d.GetUpperBound(0);
            for (int i = 0; i <= acPts3dLen2; i++)
            {
                int j = i == acPts3dLen2 ? 0 : i + 1;
                Line acLine = new Line(acPts3d2[i], acPts3d2[j]);
                acLine.Layer = "PatchBorder";
                ents.Add(acLine);
            }

            // At mid height (position - 2) one line joins the inner edges of the two boxes. Two
            // stubs of length 2 stick out from the outer edges, leftwards from the left box and
            // rightwards from the right box.
            Line acLine2 = new Line(new Point3d(RackWidth / 2 - 3 - 1, position - 2, 0), new Point3d(-RackWidth / 2 + 3 - 1, position - 2, 0)); acLine2.Layer = "PatchBorder"; ents.Add(acLine2);
            Line acLine3 = new Line(new Point3d(-RackWidth / 2 - 1, position - 2, 0), new Point3d(-RackWidth / 2 - 3, position - 2, 0)); acLine3.Layer = "PatchBorder"; ents.Add(acLine3);
            Line acLine4 = new Line(new Point3d(RackWidth / 2 - 1, position - 2, 0), new Point3d(RackWidth / 2 + 1, position - 2, 0)); acLine4.Layer = "PatchBorder"; ents.Add(acLine4);




            // Label k + 1 moves left as it grows: up to 9 it sits 1 unit in, and up to 99 it sits
            // 0.5 in. From 100 up it is drawn at height 1.4 with the MText width code \W0.9; to
            // narrow it, so k = 99 gives a narrowed "100".
            if (k < 9)
            {
                MText acText = new MText();
                acText.Location = new Point3d(-RackWidth / 2 + 1 - 1, position - 1, 0);
                acText.TextHeight = 1.5;
                acText.Layer = "PatchNumber";
                acText.Contents = (k + 1).ToString();
                ents.Add(acText);
            }
            else if (k < 99)
            {
                MText acText = new MText();
                acText.Location = new Point3d(-RackWidth / 2 + 0.5 - 1, position - 1, 0);
                acText.TextHeight = 1.5;
                acText.Layer = "PatchNumber";
                acText.Contents = (k + 1).ToString();
                ents.Add(acText);
            }
            else
            {
                MText acText = new MText();
                acText.Location = new Point3d(-RackWidth / 2 + 0.1 - 1, position - 1, 0);
                acText.TextHeight = 1.4;
                acText.Layer = "PatchNumber";
                acText.Contents = "\\W0.9;" + (k + 1).ToString();
                ents.Add(acText);
            }

            // The same number is repeated in the right box, moved further left as the digit count
            // grows so it stays inside the box.
            if (k < 9)
            {
                MText acText = new MText();
                acText.Location = new Point3d(RackWidth / 2 - 1.9 - 1, position - 1, 0);
                acText.TextHeight = 1.5;
                acText.Layer = "PatchNumber";
                acText.Contents = (k + 1).ToString();
                ents.Add(acText);
            }
            else if (k < 99)
            {
                MText acText = new MText();
                acText.Location = new Point3d(RackWidth / 2 - 2.4 - 1, position - 1, 0);
                acText.TextHeight = 1.5;
                acText.Layer = "PatchNumber";
                acText.Contents = (k + 1).ToString();
                ents.Add(acText);
            }
            else
            {
                MText acText = new MText();
                acText.Location = new Point3d(RackWidth / 2 - 2.9 - 1, position - 1, 0);
                acText.TextHeight = 1.4;
                acText.Layer = "PatchNumber";
                acText.Contents = "\\W0.9;" + (k + 1).ToString();
                ents.Add(acText);
            }

            // With "F" the first direction text goes left and the second right, and "R" swaps
            // them. Any other Direction value draws no direction text.
            if (Direction.Equals("F"))
            {
                var acTextA = new MText();
                acTextA.Location = new Point3d(-RackWidth / 2 + 3.5 - 1, position - 2.2, 0);
                acTextA.TextHeight = 1d;
                acTextA.Layer = "PatchDirection";
                acTextA.Contents = _A;
                ents.Add(acTextA);
                var acTextB = new MText();
                acTextB.Location = new Point3d(RackWidth / 2 - 4 - 1, position - 2.2, 0);
                acTextB.TextHeight = 1d;
                acTextB.Layer = "PatchDirection";
                acTextB.Contents = _B;
                ents.Add(acTextB);
            }
            else if (Direction.Equals("R"))
            {
                var acTextA = new MText();
                acTextA.Location = new Point3d(-RackWidth / 2 + 3.5 - 1, position - 2.2, 0);
                acTextA.TextHeight = 1d;
                acTextA.Layer = "PatchDirection";
                acTextA.Contents = _B;
                ents.Add(acTextA);
                var acTextB = new MText();
                acTextB.Location = new Point3d(RackWidth / 2 - 4 - 1, position - 2.2, 0);
                acTextB.TextHeight = 1d;
                acTextB.Layer = "PatchDirection";
                acTextB.Contents = _A;
                ents.Add(acTextB);
            }



            return ents;
        }

        /// <summary>
        /// Returns the line whose start point has the greatest Y. Among equal Y values the first in
        /// the collection wins, since OrderByDescending keeps input order. First throws when the
        /// collection holds no Line.
        /// </summary>
        private static Line GetTopLine(DBObjectCollection dbObjCol)
        {
            List<Line> lineList = new List<Line>();
            foreach (Entity entity in dbObjCol)
            {
                if (entity is Line)
                {
                    var l = (Line)entity;
                    lineList.Add(l);
                }
            }
            var rValue = lineList.OrderByDescending(x => x.StartPoint.Y).First();
            return rValue;
        }
    }
}
