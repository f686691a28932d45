/*
 * Lines up a user-selected set of block references one after another, either downward in a column
 * or rightward in a row, starting from a chosen main block. BlockAlignVertically asks for the main
 * block and then the set, sorts the set by an attribute-derived key through SortBlockReferences,
 * and places each block relative to the geometry of the block placed just before it. GetBottomLine
 * and GetRightLine measure that geometry by exploding a block into temporary entities, and
 * GetBlockType decides whether a block gets the smaller panel gap. Every read and write happens
 * inside one transaction under a document lock.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Scheme_Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using Application = Bricscad.ApplicationServices.Application;
using RadioButton = System.Windows.Controls.RadioButton;
using Teigha.DatabaseServices;
using Teigha.Geometry;


namespace BELDAVIO.BlocksAlign
{
    public static class BlocksAlign
    {
        /// <summary>
        /// Handles both directions: an alignmentType of "Vertical" stacks blocks downward, and any
        /// other value lines them up to the right. A fixed offset is added to distance before use.
        /// </summary>
        public static void BlockAlignVertically(string alignmentType, double distance, string units)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Database db = doc.Database;
            Editor ed = doc.Editor;

            List<ObjectId> blRefIds = new();

            // Ask the user to select a block
            PromptEntityOptions options = new PromptEntityOptions("\nPlease, select the main block");
            options.SetRejectMessage("Only blocks");
            options.AllowNone = true;
            options.AddAllowedClass(typeof(BlockReference), true);

            PromptEntityResult res = ed.GetEntity(options);
            PromptStatus pS = res.Status;

            // Stops before any lock or transaction when the user cancels or presses Enter without
            // picking; AllowNone makes the Enter case return None instead of prompting again.
            if (pS == PromptStatus.Cancel || pS == PromptStatus.None) return;

            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // This second prompt collects the blocks to align; the main block may be among
                    // them and is skipped later.
                    PromptSelectionResult selRes = doc.Editor.GetSelection();
                    if (selRes.Status == PromptStatus.OK)
                    {
                        SelectionSet sSet = selRes.Value;
                        foreach (SelectedObject sObj in sSet)
                        {
                            if (sObj != null)
                            {
                                Entity ent = tr.GetObject(sObj.ObjectId, OpenMode.ForRead) as Entity;
                                if (ent != null)
                                {
                                    try
                                    {
                                        // For a non-block entity the as-cast yields null, the
                                        // dereference throws, and the empty catch drops that
                                        // object, so only block references reach blRefIds.
                                        BlockReference entity = ent as BlockReference;
                                        blRefIds.Add(entity.ObjectId);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Nothing has been changed at this point, so committing only ends the
                        // transaction.
                        tr.Commit(); return;
                    }

                    BlockReference mainPreprationBlockReference = tr.GetObject(res.ObjectId, OpenMode.ForRead) as BlockReference;

                    if (alignmentType == "Vertical")
                    {
                        // The vertical gap grows by a fixed 2, and panels take 2.5 off it for
                        // their own placement only. Example: an entered 10 becomes 12 for devices
                        // and 9.5 for panels.
                        distance += 2;
                        Point3d previousBlockPosition = mainPreprationBlockReference.Position;
                        DBObjectCollection dbob = new();

                        // Explode fills the collection with transformed copies of the block's
                        // entities without adding them to the drawing; they are used only to find
                        // the lowest line.
                        mainPreprationBlockReference.Explode(dbob);

                        Point3d previousBottomLinePosition = GetBottomLine(dbob).StartPoint;

                        Point3d prevoiusBlockPosition = mainPreprationBlockReference.Position;

                        // Blocks without a SYSNAME, PATCHNAME or TERMNAME attribute are absent
                        // from the sorted list and so stay where they are.
                        blRefIds = SortBlockReferences(tr, blRefIds);
                        for (int i = 0; i < blRefIds.Count; i++)
                        {
                            // The main block may also be in the selection; it is never moved and
                            // stays the anchor.
                            if (mainPreprationBlockReference.ObjectId == blRefIds.ElementAt(i)) continue;

                            BlockReference br = tr.GetObject(blRefIds.ElementAt(i), OpenMode.ForWrite) as BlockReference;
                            string type = GetBlockType(tr, blRefIds.ElementAt(i));

                       if(type == "Panel")
                            {
                                distance -= 2.5;
                            }

                            AttributeCollection attCol = br.AttributeCollection;

                            string blockType = GetBlockType(tr, br.ObjectId);

                            // Each block keeps the X of the block placed before it, and its
                            // insertion point goes distance below that block's lowest line.
                            // Example: a previous bottom line at Y 100 and a device gap of 12 put
                            // the next block at Y 88.
                            Vector3d vector = br.Position.GetVectorTo(new Point3d(previousBlockPosition.X, previousBottomLinePosition.Y - distance, 0));
                            Matrix3d mt = Matrix3d.Displacement(vector);

                            // Attribute references are separate entities, so each is moved by the
                            // same displacement to stay with the block once Position changes.
                            foreach (ObjectId attId in attCol)
                            {
                                AttributeReference ar = tr.GetObject(attId, OpenMode.ForWrite) as AttributeReference;

                                if (ar != null)
                                {
                                    ar.TransformBy(mt);
                                }
                            }

                            br.Position = new Point3d(previousBlockPosition.X, previousBottomLinePosition.Y - distance, 0);
                            prevoiusBlockPosition = br.Position;
                            previousBlockPosition = br.Position;

                            dbob = new();
                            // Exploding after Position is set measures the block at its new
                            // location, which becomes the reference for the next block in the
                            // chain.
                            br.Explode(dbob);
                            previousBottomLinePosition = GetBottomLine(dbob).StartPoint;

                            // Restores the gap so the panel reduction never accumulates across
                            // blocks.
                            if (type == "Panel")
                            {
                                distance += 2.5;
                            }

                        }
                    }
                    else // Horizontal Alignment
                    {
                        // The horizontal gap adds 16, and panels take 8 off it. Example: an
                        // entered 10 gives 26 for devices and 18 for panels, so a right edge at X
                        // 50 puts the next device at X 76.
                        distance += 16;
                        DBObjectCollection dbob = new();

                        mainPreprationBlockReference.Explode(dbob);

                        // The starting edge is the maximum X of the rightmost vertical line in the
                        // exploded main block.
                        Point3d previousBlockPosition = GetRightLine(dbob).GeometricExtents.MaxPoint;

                        Point3d prevoiusBlockPosition = mainPreprationBlockReference.Position;
                        Point3d BlockPosition = mainPreprationBlockReference.Position;

                        blRefIds = SortBlockReferences(tr, blRefIds);
                        for (int i = 0; i < blRefIds.Count; i++)
                        {
                            if (mainPreprationBlockReference.ObjectId == blRefIds.ElementAt(i)) continue;
                            BlockReference br = tr.GetObject(blRefIds.ElementAt(i), OpenMode.ForWrite) as BlockReference;
                            string type = GetBlockType(tr, blRefIds.ElementAt(i));

                            if (type == "Panel")
                            {
                                distance -= 8;
                            }

                            AttributeCollection attCol = br.AttributeCollection;

                            string blockType = GetBlockType(tr, br.ObjectId);

                            // Every block keeps the main block's Y; its X is the previous block's
                            // right edge plus the gap.
                            Vector3d vector = br.Position.GetVectorTo(new Point3d(previousBlockPosition.X + distance, BlockPosition.Y, 0));
                            Matrix3d mt = Matrix3d.Displacement(vector);

                            foreach (ObjectId attId in attCol)
                            {
                                AttributeReference ar = tr.GetObject(attId, OpenMode.ForWrite) as AttributeReference;

                                if (ar != null)
                                {
                                    ar.TransformBy(mt);
                                }
                            }

                            br.Position = new Point3d(previousBlockPosition.X + distance, BlockPosition.Y, 0);
                            prevoiusBlockPosition = br.Position;
                            BlockPosition = br.Position;

                            dbob = new();
                            br.Explode(dbob);
                            // The moved block's right edge becomes the reference for the next
                            // block.
                            previousBlockPosition = GetRightLine(dbob).GeometricExtents.MaxPoint;

                            if (type == "Panel")
                            {
                                distance += 8;
                            }
                        }
                    }

                   
                    // All position and attribute changes are written together here; if an
                    // exception escapes earlier, the transaction is disposed uncommitted and none
                    // of the moves is kept.
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Builds a text key per block and returns the ids in ascending key order. Thanks to the
        /// break, only the first attribute with a recognized tag counts for each block.
        /// </summary>
        private static List<ObjectId> SortBlockReferences(Transaction tr, List<ObjectId> selectedBrIds)
        {
            List<SelectedBlockReference> list = new();

            foreach(ObjectId br in selectedBrIds)
            {
                BlockReference blRef = tr.GetObject(br, OpenMode.ForRead) as BlockReference;

                AttributeCollection attCol = blRef.AttributeCollection;

                foreach (ObjectId attId in attCol)
                {
                    AttributeReference ar = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);

                    if (ar.Tag == "SYSNAME")
                    {

                        SelectedBlockReference sbr = new SelectedBlockReference();
                        sbr.Sysname = ar.TextString;
                        sbr.ObjectId = blRef.ObjectId;
                        list.Add(sbr);
                        break;
                    }
                    else if (ar.Tag == "PATCHNAME" || ar.Tag == "TERMNAME")
                    {
                        // Panel and terminal keys get the connector number padded to three digits,
                        // e.g. 7 becomes "007", so a name plus "007" sorts before the same name
                        // plus "012" in string order.
                        string lastText = Convert.ToInt32(Scheme_Manager.StaticGeometry.GetConnectorNumber(blRef.ObjectId)).ToString("D3");

                        SelectedBlockReference sbr = new SelectedBlockReference();
                        sbr.Sysname = ar.TextString + lastText;
                        sbr.ObjectId = blRef.ObjectId;
                        list.Add(sbr);
                        break;
                    }
                }
            }

            // OrderBy is stable, so blocks with equal keys keep their selection order.
            var result = list.OrderBy(x => x.Sysname).Select(x => x.ObjectId).ToList();

            return result;
        }

        /// <summary>
        /// Returns "Device" for SYSNAME, "Panel" for PATCHNAME or TERMNAME, and an empty string
        /// when none is present. The loop does not stop at a match, so the last recognized tag in
        /// the collection decides.
        /// </summary>
        private static string GetBlockType(Transaction tr, ObjectId selectedBrId)
        {
            string result = "";
            BlockReference br = tr.GetObject(selectedBrId, OpenMode.ForRead) as BlockReference;
            AttributeCollection attCol = br.AttributeCollection;
            foreach (ObjectId attId in attCol)
            {
                AttributeReference ar = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);

                if (ar.Tag == "SYSNAME")
                {
                    result = "Device";
                }
                else if (ar.Tag == "PATCHNAME")
                {
                    result = "Panel";
                }
                else if (ar.Tag == "TERMNAME")
                {
                    result = "Panel";
                }
            }

            return result;
        }

        /// <summary>
        /// Picks the Line with the lowest start point; end points are not compared, so a sloped
        /// line counts by its start only. The exploded block needs at least one Line, or First
        /// throws.
        /// </summary>
        private static Line GetBottomLine(DBObjectCollection dbObjCol)
        {
            List<Line> lines = new();

            foreach (Entity ent in dbObjCol)
            {
                if (ent is Line)
                {
                    Line line = (Line)ent;
                    lines.Add(line);
                }
            }

            Line result = lines.OrderBy(x => x.StartPoint.Y).First();

            return result;
        }

        /// <summary>
        /// Mirrors GetBottomLine, returning the Line with the highest start Y.
        /// </summary>
        private static Line GetTopLine(DBObjectCollection dbObjCol)
        {
            List<Line> lines = new();

            foreach (Entity ent in dbObjCol)
            {
                if (ent is Line)
                {
                    Line line = (Line)ent;
                    lines.Add(line);
                }
            }

            Line result = lines.OrderByDescending(x => x.StartPoint.Y).First();

            return result;
        }

        /// <summary>
        /// Keeps only lines whose start and end X are exactly equal, i.e. vertical lines, and
        /// returns the one furthest right. First throws if the block has no such line.
        /// </summary>
        private static Line GetRightLine(DBObjectCollection dbObjCol)
        {
            List<Line> lines = new();

            foreach (Entity ent in dbObjCol)
            {
                if (ent is Line)
                {
                    Line line = (Line)ent;
                    lines.Add(line);
                }
            }

            Line result = lines.Where(x => x.StartPoint.X == x.EndPoint.X).OrderByDescending(x => x.EndPoint.X).First();

            return result;
        }

        /// <summary>
        /// Pairs the sort key built in SortBlockReferences with the block it came from.
        /// </summary>
        public class SelectedBlockReference
        {
            public string Sysname { get; set; } = null;
            public ObjectId ObjectId { get; set; } = ObjectId.Null;
        }
    }
}
