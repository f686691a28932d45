/*
 * Draws an outline ("mask") around each selected block reference whose exploded geometry holds
 * exactly two horizontal lines of the expected length. The mask's depth comes from the vertical
 * gap between those two lines, plus 3 more units unless "Single" is chosen. All polylines are
 * added to model space in one transaction. "Rounded" or "Hexagon" queues a FILLET or CHAMFER
 * command on each new polyline, and that command runs after this code finishes.
 */
using Bricscad.ApplicationServices;
using Bricscad.DatabaseServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;
using ixsato.SHARED;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Teigha.Transactions;

namespace ixsato.BELDAVIO_ChF_ChK_BlockAlignment.BELDAVIO.Masks
{
    class MasksClass
    {
        /// <summary>
        /// Reassigned in the constructor, so each run uses the SharedData.Length of that moment.
        /// </summary>
        private static double length = SharedData.Length;
        public MasksClass(string type, bool connectors, string spaces)
        {
            length = SharedData.Length;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            Database db = doc.Database;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction transaction = db.TransactionManager.StartTransaction())
                {
                    BlockTable blkTbl = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord blkMSpace = transaction.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    PromptSelectionResult prSel = doc.Editor.GetSelection();
                    if (prSel.Status == PromptStatus.OK)
                    {
                        SelectionSet selSet = prSel.Value;
                        foreach (SelectedObject idObj in selSet)
                        {
                            if (idObj == null)
                                continue;
                            // Each entity is opened for read, and any object that is not a block
                            // reference is skipped.
                            Entity ent = transaction.GetObject(idObj.ObjectId, OpenMode.ForRead) as Entity;
                            if (ent == null)
                                continue;
                            if (!(ent is BlockReference block))
                                continue;
                            // Explode gives in-memory copies of the block's parts; they are only
                            // inspected and never added to the database.
                            DBObjectCollection col = new DBObjectCollection();
                            block.Explode(col);
                            List<Line> straightLines = new List<Line>();
                            foreach (object item in col)
                            {
                                if (item is Line line)
                                {
                                    // Only exactly horizontal lines count; the Y values are
                                    // compared without tolerance.
                                    if (line.StartPoint.Y == line.EndPoint.Y)
                                    {
                                        // Length is rounded before the compare, e.g. with
                                        // SharedData.Length 10, a 19.6-unit line rounds to 20 and
                                        // matches.
                                        if (Math.Round(line.Length) == SharedData.Length * 2)
                                        {
                                            straightLines.Add(line);
                                        }
                                    }
                                }
                            }
                            // Blocks with fewer or more than two matching lines get no mask.
                            if (straightLines.Count() == 2)
                            {
                                double dist = Math.Abs(straightLines[0].StartPoint.Y - straightLines[1].StartPoint.Y);
                                Point3d point = block.Position;
                                using (Polyline polyline = new Polyline())
                                {
                                    // Trace: position (0,0), length 10, dist 30, "Single" gives
                                    // (0,6.5), (10,6.5), (10,-32), (-10,-32), (-10,6.5), (0,6.5).
                                    // Any other spaces value drops the bottom edge to -35.
                                    polyline.AddVertexAt(0, new Point2d(point.X, point.Y + 6.5), 0, 0, 0);
                                    polyline.AddVertexAt(1, new Point2d(point.X + length, point.Y + 6.5), 0, 0, 0);

                                    if (spaces == "Single")
                                    {
                                        polyline.AddVertexAt(2, new Point2d(point.X + length, point.Y + 6.5 - dist - 8.5), 0, 0, 0);
                                        polyline.AddVertexAt(3, new Point2d(point.X - length, point.Y + 6.5 - dist - 8.5), 0, 0, 0);
                                    }
                                    else
                                    {
                                        polyline.AddVertexAt(2, new Point2d(point.X + length, point.Y + 6.5 - dist - 8.5 - 3), 0, 0, 0);
                                        polyline.AddVertexAt(3, new Point2d(point.X - length, point.Y + 6.5 - dist - 8.5 - 3), 0, 0, 0);
                                    }

                                    // The last vertex repeats the first, so the outline looks
                                    // closed even though the Closed property is never set.
                                    polyline.AddVertexAt(4, new Point2d(point.X - length, point.Y + 6.5), 0, 0, 0);
                                    polyline.AddVertexAt(5, new Point2d(point.X, point.Y + 6.5), 0, 0, 0);
                                    blkMSpace.AppendEntity(polyline);
                                    transaction.AddNewlyCreatedDBObject(polyline, true);

                                    // here I know that for now min size of mask (that is TP2 and OV1 block has height of 40)
                                    // even if you choose  small mask type, long holes stick out farther then actual drawing frame
                                    if (type == "Rounded")
                                    {
                                        // With FILLET, radius 2 and the Polyline option applied to
                                        // the polyline found by its handle, all corners are
                                        // rounded. The handle exists because the polyline was
                                        // appended just above.
                                        string com = string.Format("{0} {1} {2} {3} {4}\n", "_.FILLET", "R", "2", "P", "(handent \"" + polyline.Handle.ToString() + "\")");
                                        // SendStringToExecute queues the command to run after this
                                        // code returns, so the transaction has committed and
                                        // handent can find the polyline.
                                        doc.SendStringToExecute(com, false, false, true);
                                    }
                                    if (type == "Hexagon")
                                    {
                                        // CHAMFER with both distances 2 and the Polyline option
                                        // cuts every corner, which gives the hexagon-like shape.
                                        string com = string.Format("{0} {1} {2} {3} {4} {5}\n", "_.CHAMFER", "D", "2", "2", "P", "(handent \"" + polyline.Handle.ToString() + "\")");
                                        doc.SendStringToExecute(com, false, false, true);
                                    }
                                }
                            }
                        }
                    }
                    // The commit also runs when the selection is cancelled, and in that case
                    // nothing was added.
                    transaction.Commit();
                    // need for updating view and see what happened (move regen to the end of command)
                }
            }
            // The regen comes after the commit and the lock release, so the new masks appear on
            // screen.
            doc.Editor.UpdateScreen();
            doc.Editor.Regen();
        }
    }
}
