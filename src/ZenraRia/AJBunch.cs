/*
 * Builds helpers for a BricsCAD drawing: BL inserts a matched pair of break-line blocks, and ROU
 * and FAS round or chamfer the corners of chosen polylines. BL makes two new block definitions,
 * each a radius-4 circle with a short tail to the left or to the right. It lets the user drag each
 * one into model space and tags both references with the same BL_UNIQUE_ID, one above the highest
 * ID already there, plus hidden CABLES and SIDE attributes written through AttributeAdd. ROU and
 * FAS gather the selected polylines in a static list and read a radius or distance, kept in the
 * application settings, unless reverting to zero. They then queue one FILLET or CHAMFER command
 * per polyline, naming each polyline by its handle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Policy;
using AcAp = Bricscad.ApplicationServices.Application;
using BrxDb = Teigha.DatabaseServices;
using BrxGe = Teigha.Geometry;
namespace ZenraRia
{


    /// <summary>
    /// Holds a circle's center, object id and layer name as plain properties, with no behaviour of
    /// its own.
    /// </summary>
    public class MyCircle
    {
        public BrxGe.Point3d Center { get; set; }
        public BrxDb.ObjectId ObjId { get; set; }
        public string Layer { get; set; }
    }

    /// <summary>
    /// Pairs a line entity with a distance value; nothing here computes the distance.
    /// </summary>
    public class MyLine
    {
        public BrxDb.Line LN { get; set; }
        public double Distance { get; set; }
    }


    /// <summary>
    /// Groups an object id, a MyCircle and a second object id named BR; the class sets no rule on
    /// how they relate.
    /// </summary>
    public class AllObjectIds
    {
        public BrxDb.ObjectId ObjId { get; set; }
        public MyCircle MyCircle { get; set; }
        public BrxDb.ObjectId BR { get; set; }
    }


    /// <summary>
    /// All the work happens in the constructor and the object keeps no state, so callers create it
    /// only for its effect on the block definition and the block reference.
    /// </summary>
    public class AttributeAdd
    {
        /// <summary>
        /// Puts the attribute definition into the block definition btr and a matching attribute
        /// reference onto insert, both registered with tr. Both btr and insert must be writable in
        /// tr, as the objects BL has just created are.
        /// </summary>
        public AttributeAdd(BrxDb.AttributeDefinition comm, double Height, string Tag, string textString, string Layer, BrxGe.Point3d position, bool Invisible, BrxDb.BlockTableRecord btr, BrxDb.Transaction tr, BrxDb.BlockReference insert)
        {
            comm.Tag = Tag;
            comm.Layer = Layer;
            BrxGe.Point3d position1 = position;
            // With centered horizontal mode and middle-center justification the text is placed by
            // AlignmentPoint, so the position argument goes here; BL passes the block origin,
            // which centres the text on the circle.
            comm.HorizontalMode = BrxDb.TextHorizontalMode.TextCenter;
            comm.Justify = BrxDb.AttachmentPoint.MiddleCenter;
            comm.AlignmentPoint = position1;
            comm.TextString = textString;
            comm.Invisible = Invisible;
            // Keeps the attribute fixed relative to the block when the reference is edited.
            comm.LockPositionInBlock = true;
            comm.Height = Height;
            // Adding the definition to the block definition makes any later insertion of this
            // block carry the attribute as well.
            btr.AppendEntity(comm);
            tr.AddNewlyCreatedDBObject(comm, true);
            BrxDb.AttributeReference acAttRef2 = new BrxDb.AttributeReference();
            // Copies tag, text and placement from the definition and applies the reference's
            // transform, so the value sits at the inserted position, scale and rotation.
            acAttRef2.SetAttributeFromBlock(comm, insert.BlockTransform);
            // Appending to the reference before AddNewlyCreatedDBObject makes the reference the
            // owner of the new attribute.
            insert.AttributeCollection.AppendAttribute(acAttRef2);
            tr.AddNewlyCreatedDBObject(acAttRef2, true);
        }
    }

    class BL
    {
        /// <summary>
        /// Creating a BL runs one full insertion of the IN and OUT block pair with the user.
        /// </summary>
        public BL()
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Without an active document there is nothing to draw into, so the constructor does
            // nothing.
            if (doc == null) return;
            BrxDb.Database db = doc.Database;
            Bricscad.EditorInput.Editor ed = doc.Editor;


            string spaceName = ("BreakCableLinesBlocks");
            Layers.CreateLayerIfNotExists(db, spaceName);

            // Fetched once before the loop, so the IN block and the OUT block share one
            // BL_UNIQUE_ID and can be matched as a pair.
            string uniqueNumber = GetNextNumber();

            // Pass 0 builds the IN block with its tail to the left, and pass 1 builds the OUT
            // block with its tail to the right. Each pass has its own transaction, so the first
            // block is committed before the second one is dragged.
            for (int i = 0; i < 2; i++)
            {

                using (BrxDb.Transaction docTrans = doc.TransactionManager.StartOpenCloseTransaction())
                {
                    BrxDb.BlockTable blockTable = docTrans
                        .GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as BrxDb.BlockTable;

                    string blockName;
                    blockName = "BreakLine_1";
                    // The seed BreakLine_1 is bumped before any check, so the first name tried is
                    // BreakLine_02. If BreakLine_02 and BreakLine_03 exist, the loop moves 02 to
                    // 03 to 04 and stops at BreakLine_04.
                    do
                    {
                        BrxDb.SymbolUtilityServices.ValidateSymbolName(blockName, false);
                        // Parses the digits after the underscore and pads to at least two digits,
                        // so 9 plus 1 gives 10 and numbers past 99 simply grow to three digits.
                        blockName = string.Format("{0}_{1}", "BreakLine", (Convert.ToInt32(blockName.Split('_')[1]) + 1).ToString("00"));

                    } while (blockTable.Has(blockName));

                    BrxDb.BlockTableRecord blockBTR = new BrxDb.BlockTableRecord();
                    blockBTR.Name = blockName;
                    // The table was opened for read and must be upgraded to write before a record
                    // can be added.
                    blockTable.UpgradeOpen();
                    BrxDb.ObjectId blkRecId = blockTable.Add(blockBTR);
                    docTrans.AddNewlyCreatedDBObject(blockBTR, true);

                    BrxDb.DBObjectCollection entitySet = new BrxDb.DBObjectCollection();
                    // The empty collection made above is replaced by the one CreateCircle returns;
                    // its circle and tail line become the block's geometry.
                    entitySet = CreateCircle(i);
                    foreach (BrxDb.Entity ent in entitySet)
                    {
                        blockBTR.AppendEntity(ent);
                        docTrans.AddNewlyCreatedDBObject(ent, true);
                    }

                    // The jig needs the definition's ObjectId, which exists only because the
                    // record was added to the table above; it returns the picked point through
                    // point.
                    MyBlockJig myBlockJig = new MyBlockJig();
                    BrxGe.Point3d point;
                    Bricscad.EditorInput.PromptResult res = myBlockJig.DragMe(blockBTR.ObjectId, out point);
                    // If the drag is cancelled, no reference or attribute is made, but the block
                    // definition with its geometry is still committed below.
                    if (res.Status == Bricscad.EditorInput.PromptStatus.OK)
                    {
                        // Insert block to drawing
                        BrxDb.BlockTableRecord modelSpace = docTrans
                            .GetObject(blockTable[BrxDb.BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite) as BrxDb.BlockTableRecord;

                        // The picked point becomes the insertion point, so the block origin, the
                        // circle centre, lands there.
                        BrxDb.BlockReference blkRef = new BrxDb.BlockReference(point, blkRecId);
                        modelSpace.AppendEntity(blkRef);
                        blkRef.BlockUnit = BrxDb.UnitsValue.Millimeters;
                        docTrans.AddNewlyCreatedDBObject(blkRef, true);

                        // Attributes come after the reference because AttributeAdd writes each one
                        // into both the definition and this reference. The ID is the only visible
                        // attribute, at height 3.
                        BrxDb.AttributeDefinition attrDef2 = new BrxDb.AttributeDefinition();
                        new AttributeAdd(attrDef2, 3, "BL_UNIQUE_ID", uniqueNumber, "BreakCableLinesBlocks", new BrxGe.Point3d(0, 0, 0), false, blockBTR, docTrans, blkRef);

                        attrDef2 = new BrxDb.AttributeDefinition();
                        // CABLES starts empty and hidden, at height 2.
                        new AttributeAdd(attrDef2, 2, "CABLES", "", "BreakCableLinesBlocks", new BrxGe.Point3d(0, 0, 0), true, blockBTR, docTrans, blkRef);

                        // SIDE marks which member of the pair this is: IN for the left-tailed
                        // first block, OUT for the second.
                        if (i == 0)
                        {
                            attrDef2 = new BrxDb.AttributeDefinition();
                            new AttributeAdd(attrDef2, 2, "SIDE", "IN", "BreakCableLinesBlocks", new BrxGe.Point3d(0, 0, 0), true, blockBTR, docTrans, blkRef);
                        }
                        else
                        {
                            attrDef2 = new BrxDb.AttributeDefinition();
                            new AttributeAdd(attrDef2, 2, "SIDE", "OUT", "BreakCableLinesBlocks", new BrxGe.Point3d(0, 0, 0), true, blockBTR, docTrans, blkRef);
                        }
                    }
                    // Commits in both outcomes, so the new block definition stays in the drawing
                    // either way.
                    docTrans.Commit();
                }
            // Runs after each pass, so the first inserted block is drawn before the user drags the
            // second.
            ed.Regen();
            ed.UpdateScreen();
            }
        }

        /// <summary>
        /// Returns the largest BL_UNIQUE_ID in model space plus one, padded to two digits, or 01
        /// when none exist. With IDs 01, 01, 04 and 04 present it returns 05.
        /// </summary>
        private string GetNextNumber()
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            BrxDb.Database db = doc.Database;
            Bricscad.EditorInput.Editor ed = doc.Editor;




            string uniqueNumber = "01";
            List<string> uIDs = new List<string>();
            using (BrxDb.Transaction docTrans = doc.TransactionManager.StartOpenCloseTransaction())
            {



                BrxDb.BlockTable blockTable = docTrans
                    .GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as BrxDb.BlockTable;

                BrxDb.BlockTableRecord modelSpace = docTrans
                    .GetObject(blockTable[BrxDb.BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite) as BrxDb.BlockTableRecord;


                foreach (BrxDb.ObjectId objID in modelSpace)
                {
                    // Only entities whose runtime class name is exactly AcDbBlockReference are
                    // opened; the rest are skipped unopened.
                    if (objID.ObjectClass.Name == "AcDbBlockReference")
                    {
                        var blkRef = (BrxDb.BlockReference)docTrans.GetObject(objID, BrxDb.OpenMode.ForRead);

                        var attrCol = blkRef.AttributeCollection;
                        foreach (BrxDb.ObjectId attID in attrCol)
                        {
                            var attRef = (BrxDb.AttributeReference)docTrans.GetObject(attID, BrxDb.OpenMode.ForRead);

                            // Every matching attribute is gathered, so each placed pair adds its
                            // number twice; the duplicates don't change the maximum.
                            if (attRef.Tag == "BL_UNIQUE_ID")
                            {
                                uIDs.Add(attRef.TextString);
                            }
                        }
                    }
                }
                docTrans.Commit();
            }

            List<double> numbers = uIDs.Select(x =>
                    Convert.ToDouble(x)).ToList();

            if (uIDs.Count > 0)
            {
                // The 00 format pads single digits, so a maximum of 3 yields 04.
                uniqueNumber = (numbers.Max() + 1).ToString("00");
            }

            return uniqueNumber;
        }

        /// <summary>
        /// Builds one block's geometry around the origin: a circle of radius 4 and a 6-unit tail
        /// along X. For i 0 the tail runs from (-4,0) to (-10,0), and for i 1 from (4,0) to (10,0);
        /// any other value gives the circle alone. The entities belong to no database until the
        /// caller appends them.
        /// </summary>
        private BrxDb.DBObjectCollection CreateCircle(int i)
        {
            double len = 4.0;
            BrxDb.DBObjectCollection collection = new BrxDb.DBObjectCollection();

            BrxDb.Circle circle = new BrxDb.Circle();
            circle.Center = new BrxGe.Point3d(0, 0, 0);
            circle.Radius = len;
            collection.Add(circle);
            if (i == 0)
            {
                BrxDb.Line line2 = new BrxDb.Line
                {
                    EndPoint = new BrxGe.Point3d(0 - len - 6, 0, 0),
                    StartPoint = new BrxGe.Point3d(0 - len, 0, 0)
                };
                collection.Add(line2);

            }
            else if (i == 1)
            {
                BrxDb.Line line2 = new BrxDb.Line
                {
                    StartPoint = new BrxGe.Point3d(len, 0, 0),
                    EndPoint = new BrxGe.Point3d(len + 6, 0, 0)
                };
                collection.Add(line2);
            }

            return collection;
        }


    }

    /// <summary>
    /// Rounds polyline corners inside its constructor; with revert true it uses radius 0 and asks
    /// for nothing.
    /// </summary>
    class ROU
    {
        /// <summary>
        /// Static, so it is shared by every ROU instance; a run that finds polylines clears it at
        /// the end.
        /// </summary>
        static List<BrxDb.Polyline> listOfPlines = new List<BrxDb.Polyline>();

        public ROU(bool revert)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            BrxDb.Database db = doc.Database;
            Bricscad.EditorInput.Editor ed = doc.Editor;

            Bricscad.EditorInput.PromptSelectionOptions selectionOptions = new Bricscad.EditorInput.PromptSelectionOptions();
            selectionOptions.MessageForAdding = "Choose all polylines";
            Bricscad.EditorInput.PromptSelectionResult psr =
               doc.Editor.GetSelection(selectionOptions);

            // Any non-OK selection status ends the run here, before the document is locked.
            if (psr.Status != Bricscad.EditorInput.PromptStatus.OK)
            {
                ed.WriteMessage("Operation was cancelled by user\n");
                return;
            }

            BrxDb.DBObjectCollection blockCollection = new BrxDb.DBObjectCollection();
            // The lock covers this method's database access; the FILLET commands it queues run
            // later on the command line.
            using (doc.LockDocument())
            {
                using (BrxDb.Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    BrxDb.BlockTable blockTable = tr
                    .GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as BrxDb.BlockTable;

                    BrxDb.BlockTableRecord modelSpace = tr
                   .GetObject(blockTable[BrxDb.BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite) as BrxDb.BlockTableRecord;

                    if (psr.Status == Bricscad.EditorInput.PromptStatus.OK)
                    {
                        Bricscad.EditorInput.SelectionSet intSet = psr.Value;
                        foreach (Bricscad.EditorInput.SelectedObject so in intSet)
                        {
                            if (so != null)
                            {
                                BrxDb.Entity ent = (BrxDb.Entity)tr.GetObject(so.ObjectId,
                                                         BrxDb.OpenMode.ForWrite);

                                // Other entity types in the selection are opened but ignored; only
                                // Polyline objects are collected.
                                if (ent is BrxDb.Polyline)
                                {
                                    BrxDb.Polyline recBlockREF = (BrxDb.Polyline)ent;
                                    listOfPlines.Add(recBlockREF);
                                }
                            }
                        }
                    }
                    // Nothing is prompted when the selection held no polylines; the message for
                    // that case comes after the transaction.
                    if (listOfPlines.Count > 0)
                    {
                        Bricscad.EditorInput.PromptDoubleOptions pdo = new Bricscad.EditorInput.PromptDoubleOptions("\nEnter fillet radius");
                        // The prompt defaults to the last radius kept in the settings, so pressing
                        // Enter reuses it.
                        pdo.DefaultValue = ixsato.Properties.Settings.Default.rou;
                        // Clearing (revert) asks nothing and fillets with radius 0, which takes the
                        // arcs out again.
                        Bricscad.EditorInput.PromptDoubleResult pdr = revert ? null : ed.GetDouble(pdo);

                        if (revert || pdr.Status == Bricscad.EditorInput.PromptStatus.OK)
                        {
                            double radius = revert ? 0 : pdr.Value;
                            // Only a typed radius is remembered; a revert leaves the stored value
                            // as it was, though the settings are still saved.
                            if (!revert) ixsato.Properties.Settings.Default.rou = pdr.Value;
                            ixsato.Properties.Settings.Default.Save();
                            for (int i = 0; i < listOfPlines.Count; i++)
                            {
                                // Builds a line such as _.FILLET R 2.5 P (handent "2A"), which
                                // sets the radius and fillets every vertex of the polyline the
                                // LISP handent call finds by handle. InvariantCulture keeps the
                                // dot, so 2.5 is never written as 2,5.
                                string filletCommand = string.Format("{0} {1} {2} {3} {4}\n",
                                "_.FILLET",
                                "R",
                                radius.ToString(CultureInfo.InvariantCulture),
                                "P",
                                "(handent \"" + listOfPlines.ElementAt(i).ObjectId.Handle.ToString() + "\")");
                                // Queued rather than run at once, so each fillet happens after
                                // this code returns. That is why the polylines are named by handle
                                // text rather than passed as the open objects. The last argument
                                // echoes the command.
                                doc.SendStringToExecute(filletCommand, false, false, true);
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            if (listOfPlines.Count == 0)
            {
                ed.WriteMessage("\nYou selected nothing! Program stops");
            }
            else
            {
                // The queued commands already hold the handles as text, so emptying the shared
                // list here does not affect them.
                listOfPlines.Clear();
                ed.UpdateScreen();
            }
        }

    }

    /// <summary>
    /// Chamfers polyline corners the way ROU rounds them, with both chamfer distances equal; with
    /// revert true it uses distance 0.
    /// </summary>
    class FAS
    {
        /// <summary>
        /// A static list separate from ROU's, with the same fill-and-clear cycle.
        /// </summary>
        static List<BrxDb.Polyline> listOfPlines = new List<BrxDb.Polyline>();

        public FAS(bool revert)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            BrxDb.Database db = doc.Database;
            Bricscad.EditorInput.Editor ed = doc.Editor;

            Bricscad.EditorInput.PromptSelectionOptions selectionOptions = new Bricscad.EditorInput.PromptSelectionOptions();
            selectionOptions.MessageForAdding = "Choose all polylines";
            Bricscad.EditorInput.PromptSelectionResult psr =
               doc.Editor.GetSelection(selectionOptions);

            if (psr.Status != Bricscad.EditorInput.PromptStatus.OK)
            {
                ed.WriteMessage("Operation was cancelled by user\n");
                return;
            }

            BrxDb.DBObjectCollection blockCollection = new BrxDb.DBObjectCollection();
            using (doc.LockDocument())
            {
                // Unlike ROU, this uses an open-close transaction from the database's transaction
                // manager; the selection walk is otherwise the same.
                using (BrxDb.Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    BrxDb.BlockTable blockTable = tr
                    .GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as BrxDb.BlockTable;

                    BrxDb.BlockTableRecord modelSpace = tr
                   .GetObject(blockTable[BrxDb.BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite) as BrxDb.BlockTableRecord;

                    if (psr.Status == Bricscad.EditorInput.PromptStatus.OK)
                    {
                        Bricscad.EditorInput.SelectionSet intSet = psr.Value;
                        foreach (Bricscad.EditorInput.SelectedObject so in intSet)
                        {
                            if (so != null)
                            {
                                BrxDb.Entity ent = (BrxDb.Entity)tr.GetObject(so.ObjectId,
                                                         BrxDb.OpenMode.ForWrite);

                                if (ent is BrxDb.Polyline)
                                {
                                    BrxDb.Polyline recBlockREF = (BrxDb.Polyline)ent;
                                    listOfPlines.Add(recBlockREF);
                                }
                            }
                        }
                    }

                    if (listOfPlines.Count > 0)
                    {
                        Bricscad.EditorInput.PromptDoubleOptions pdo = new Bricscad.EditorInput.PromptDoubleOptions("\nEnter distance to chamfer");
                        // Defaults to the last chamfer distance kept in the settings.
                        pdo.DefaultValue = ixsato.Properties.Settings.Default.fas;
                        // Clearing (revert) asks nothing and chamfers with distance 0.
                        Bricscad.EditorInput.PromptDoubleResult pdr = revert ? null : ed.GetDouble(pdo);

                        if (revert || pdr.Status == Bricscad.EditorInput.PromptStatus.OK)
                        {
                            double distance = revert ? 0 : pdr.Value;
                            if (!revert) ixsato.Properties.Settings.Default.fas = pdr.Value;
                            ixsato.Properties.Settings.Default.Save();
                            for (int i = 0; i < listOfPlines.Count; i++)
                            {
                                string filletR = distance.ToString(CultureInfo.InvariantCulture);
                                // For distance 1.5 this yields _.CHAMFER D 1.5 1.5 P (handent
                                // "2A"), which sets both distances and then chamfers every vertex
                                // of that polyline.
                                string chamferCommand = string.Format("{0} {1} {2} {3} {4} {5}\n",
                                "_.CHAMFER",
                                "D",
                                distance.ToString(CultureInfo.InvariantCulture),
                                distance.ToString(CultureInfo.InvariantCulture),
                                "P",
                                "(handent \"" + listOfPlines.ElementAt(i).ObjectId.Handle.ToString() + "\")");
                                doc.SendStringToExecute(chamferCommand, false, false, true);
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            if (listOfPlines.Count == 0)
            {
                ed.WriteMessage("\nYou selected nothing! Program stops");
            }
            else
            {
                // The queued chamfer commands carry their handles as text, so clearing the list
                // leaves them intact.
                listOfPlines.Clear();
                ed.UpdateScreen();
            }
        }
    }
}
