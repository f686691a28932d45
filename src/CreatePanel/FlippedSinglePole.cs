/*
 * Builds one terminal entry as a new block definition and inserts a reference to it in model
 * space, in one transaction on the active document. It follows the same steps as the patch
 * builder: pick a free name from the rack name plus a numeric suffix, and let MultipleConnector
 * fill a collection with one numbered box and one stub line. That geometry is appended to the
 * definition, then the reference is inserted and given attributes from column 1 of tagInfo. The
 * width is fixed at 14, and Direction decides which side the stub, TERMNAME and TYPE go to.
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
    internal class FlippedSinglePole
    {
        /// <summary>
        /// Private and only read in this class, so it keeps its default of 0 and k works out to the
        /// first list number minus one.
        /// </summary>
        private static int StartNumber;

        /// <summary>
        /// Only mtlist item 0 is read, and it must be digits within the 16-bit range. tagInfo needs
        /// at least seven rows, with row 6 going to FULL DESCRIPTION.
        /// </summary>
        public FlippedSinglePole(string[,] tagInfo, List<MTextData> mtlist, Point3d _blkRefPosition, double topLine, string Direction)
        {
            Document mDoc = Application.DocumentManager.MdiActiveDocument;
            if (mDoc == null)
                return;
            Database mDb = mDoc.Database;
            Editor mEd = mDoc.Editor;
            string RackName = tagInfo[0, 1];
            // With the width fixed at 14, the box spans x -8 to -5 relative to the insertion
            // point.
            double RackWidth = 14d;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {

                Transaction trans = mDb.TransactionManager.StartTransaction();

                // Same "_N" naming scheme as the patch panel.
                string NameOfBlockTable = RackName + "_1";
                BlockTable acBlkTbl = (BlockTable)trans.GetObject(mDb.BlockTableId, OpenMode.ForRead);
                String nameP = "";

                // The loop exits only once Has reports the name free, and nameP then holds that
                // name for the new definition.
                do
                {
                    SymbolUtilityServices.ValidateSymbolName(NameOfBlockTable, false);

                    // Only set the block name if it isn't in use
                    if (acBlkTbl.Has(NameOfBlockTable))
                    {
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

                // The table was opened for read and must be upgraded to write before Add.
                acBlkTbl.UpgradeOpen();
                Application.UpdateScreen();
                ObjectId btrId;
                btrId = acBlkTbl.Add(acBlkTblRec);
                trans.AddNewlyCreatedDBObject(acBlkTblRec, true);

                int startNumber = Convert.ToInt16(mtlist.ElementAt(0).Text);
                // With topLine 50 and an insertion Y of 40 this is 10.5, so the box's top edge at
                // position - 0.5 lands on the world top line.
                double shelfPosition = topLine - _blkRefPosition.Y + 0.5;
                DBObjectCollection dbObjCol = new DBObjectCollection();
                // The box shows k + 1, so its label equals the first list text.
                MultipleConnector(RackName, RackWidth, dbObjCol, shelfPosition, startNumber + FlippedSinglePole.StartNumber - 1, Direction);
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
                // For "F", TERMNAME goes through AttributeAddRear at x -4.2 and TYPE through
                // AttributeAddFront at x -8.7. Any other value swaps the helpers and sides,
                // putting TERMNAME at -8.7 and TYPE at -4.6.
                if (Direction.Equals("F"))
                {
                    AttributeDefinition attDef2 = new AttributeDefinition(); AttributeAddRear attADD2 = new AttributeAddRear(attDef2, 1.8, "TERMNAME", RackName, "TermName", new Point3d(-4.2, shelfPosition - 2.8, 0), false, acBlkTblRec, trans, acBlkRef);
                    AttributeDefinition attDef3 = new AttributeDefinition(); AttributeAdd attADD3 = new AttributeAdd(attDef3, 1.8, "LOCATION", "", "TermName", new Point3d(0, shelfPosition - 2, 0), true, acBlkTblRec, trans, acBlkRef);
                    AttributeDefinition attDef6 = new AttributeDefinition(); AttributeAddFront attADD6 = new AttributeAddFront(attDef6, 1.5, "TYPE", tagInfo[1, 1], "TermConn", new Point3d(-RackWidth / 2 - 1.7, shelfPosition - 4, 0), false, acBlkTblRec, trans, acBlkRef);

                }
                else
                {
                    AttributeDefinition attDef6 = new AttributeDefinition(); AttributeAddFront attADD6 = new AttributeAddFront(attDef6, 1.8, "TERMNAME", RackName, "TermName", new Point3d(-RackWidth / 2 - 1.7, shelfPosition - 2.8, 0), false, acBlkTblRec, trans, acBlkRef);
                    AttributeDefinition attDef3 = new AttributeDefinition(); AttributeAdd attADD3 = new AttributeAdd(attDef3, 1.8, "LOCATION", "", "TermName", new Point3d(0, shelfPosition - 2, 0), true, acBlkTblRec, trans, acBlkRef);
                    AttributeDefinition attDef2 = new AttributeDefinition(); AttributeAddRear attADD2 = new AttributeAddRear(attDef2, 1.5, "TYPE", tagInfo[1, 1], "TermConn", new Point3d(-4.6, shelfPosition - 4, 0), false, acBlkTblRec, trans, acBlkRef);

                }
                AttributeDefinition attDef7 = new AttributeDefinition(); AttributeAdd attADD7 = new AttributeAdd(attDef7, 1.8, "TERMHEIGHT", tagInfo[3, 1], "TermName", new Point3d(0, shelfPosition - 2, 0), true, acBlkTblRec, trans, acBlkRef);
                AttributeDefinition attDef8 = new AttributeDefinition(); AttributeAdd attADD8 = new AttributeAdd(attDef8, 1.8, "TERMWIDTH", tagInfo[2, 1], "TermName", new Point3d(0, shelfPosition - 2, 0), true, acBlkTblRec, trans, acBlkRef);
                AttributeDefinition attDef5 = new AttributeDefinition(); AttributeAdd attADD5 = new AttributeAdd(attDef5, 1.8, "FULL DESCRIPTION", tagInfo[6, 1], "TermName", new Point3d(-1, -1.8, 0), true, acBlkTblRec, trans, acBlkRef);
                AttributeDefinition attDef9 = new AttributeDefinition(); AttributeAdd attADD9 = new AttributeAdd(attDef9, 1.8, "TERMDEPTH", tagInfo[4, 1], "TermName", new Point3d(-1, -1.8, 0), true, acBlkTblRec, trans, acBlkRef);

                // Nothing created above is kept in the drawing unless this commit is reached.
                trans.Commit();


            }
        }

        /// <summary>
        /// Adds one 3 by 3 box, one stub line and one number to ents and returns that same
        /// collection; NameOfPatch is not read.
        /// </summary>
        private DBObjectCollection MultipleConnector(string NameOfPatch, double RackWidth, DBObjectCollection ents, double position, int k, string Direction)
        {

            Point3d[] acPts3d = new Point3d[4]
            {
           new Point3d(-RackWidth / 2 - 1, position - 0.5, 0),
           new Point3d(-RackWidth / 2 + 3 - 1, position - 0.5, 0),
           new Point3d(-RackWidth /2 + 3 - 1, position - 3.5, 0),
           new Point3d(-RackWidth / 2 - 1, position - 3.5, 0),
            };


            // j wraps from the last corner back to 0, closing the rectangle with four lines.
            int acPts3dLen = acPts3d.GetUpperBound(0);
            for (int i = 0; i <= acPts3dLen; i++)
            {
                int j = i == acPts3dLen ? 0 : i + 1;
                Line acLine = new Line(acPts3d[i], acPts3d[j]);
                acLine.Layer = "TermBorder";
                ents.Add(acLine);
            }

            // With width 14, "F" draws the stub from x -8 to -10 off the box's left edge. Any
            // other value draws it from x -5 to -3 off the right edge, since 14 / 2 - 1 - 11 = -5.
            if (Direction == "F")
            {
                Line acLine3 = new Line(new Point3d(-RackWidth / 2 - 1, position - 2, 0), new Point3d(-RackWidth / 2 - 3, position - 2, 0)); acLine3.Layer = "TermBorder"; ents.Add(acLine3);
            }
            else
            {
                Line acLine4 = new Line(new Point3d(RackWidth / 2 - 1 - 11, position - 2, 0), new Point3d(RackWidth / 2 + 1 - 11, position - 2, 0)); acLine4.Layer = "TermBorder"; ents.Add(acLine4);
            }


            // The label k + 1 moves left as its digits grow. From 100 up it is drawn at height 1.4
            // with the MText width code \W0.9; to narrow it.
            if (k < 9)
            {
                MText acText = new MText();
                acText.Location = new Point3d(-RackWidth / 2 + 1 - 1, position - 1, 0);
                acText.TextHeight = 1.5;
                acText.Layer = "TermNumber";
                acText.Contents = (k + 1).ToString();
                ents.Add(acText);
            }
            else if (k < 99)
            {
                MText acText = new MText();
                acText.Location = new Point3d(-RackWidth / 2 + 0.5 - 1, position - 1, 0);
                acText.TextHeight = 1.5;
                acText.Layer = "TermNumber";
                acText.Contents = (k + 1).ToString();
                ents.Add(acText);
            }
            else
            {
                MText acText = new MText();
                acText.Location = new Point3d(-RackWidth / 2 + 0.1 - 1, position - 1, 0);
                acText.TextHeight = 1.4;
                acText.Layer = "TermNumber";
                acText.Contents = "\\W0.9;" + (k + 1).ToString();
                ents.Add(acText);
            }


            return ents;
        }

        /// <summary>
        /// Returns the line with the greatest start Y, the earliest one on ties. First throws when
        /// the collection holds no Line.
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
