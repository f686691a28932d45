/*
 * Adds hops to selected polylines where they cross one picked polyline, and tags each changed
 * polyline with extended data. The constructor does all the work. The user picks the polyline to
 * hop over, then selects the polylines to change. For each crossing point it finds a segment that
 * spans the point in X and inserts a square, triangle or semicircle of vertices rising hopSize
 * above it. Before each insertion, AttachXDataToSelectionSetObjects records the hop type and
 * vertex index on the polyline.
 */
using System;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ZenraRia
{
    public class Hops
    {
        /// <summary>
        /// type must be exactly "Square", "Triangle" or "Circle"; any other value inserts nothing,
        /// though each polyline's transaction is still committed. hopSize is both the hop's half
        /// width and its height.
        /// </summary>
        public Hops(string type, int hopSize)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;

            if (doc == null)
            {
                return;
            }

            Database db = doc.Database;
            Editor ed = doc.Editor;

            PromptEntityOptions peOptions = new PromptEntityOptions("\nSelect polyline to hop over");
            peOptions.SetRejectMessage("Only polyline");
            // Exact match is true, so only Polyline itself can be picked, not derived classes.
            peOptions.AddAllowedClass(typeof(Polyline), true);

            PromptEntityResult peResult = ed.GetEntity(peOptions);
            // Cancelling this pick leaves the drawing untouched and skips the screen update.
            if (peResult.Status != PromptStatus.OK) return;
            using (doc.LockDocument())
            {
                PromptSelectionOptions psOptions = new PromptSelectionOptions();
                psOptions.MessageForAdding = "\nSelect polylines to hop";
                PromptSelectionResult selResult = doc.Editor.GetSelection(psOptions);

                // If this selection does not return OK, no polyline changes, but the screen is
                // still updated below.
                if (selResult.Status == PromptStatus.OK)
                {
                    SelectionSet selSet = selResult.Value;
                    foreach (SelectedObject selobj in selSet)
                    {
                        // Only lightweight polylines (class AcDbPolyline) are changed; other
                        // selected objects are skipped silently.
                        if (selobj.ObjectId.ObjectClass.Name == "AcDbPolyline")
                        {
                            // Each selected polyline gets its own transaction, so hops committed
                            // on earlier polylines stay even if a later one fails.
                            using (Transaction tr = db.TransactionManager.StartTransaction())
                            {
                                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                                Polyline cPoly = (Polyline)tr.GetObject(peResult.ObjectId, OpenMode.ForRead);
                                Polyline selPoly = (Polyline)tr.GetObject(selobj.ObjectId, OpenMode.ForWrite);

                                Point3dCollection intersectPoints = new Point3dCollection();
                                // Crossings are computed once, from the geometry before any hop is
                                // inserted; OnBothOperands keeps only points lying on both
                                // polylines, not on their extensions.
                                selPoly.IntersectWith(cPoly, Intersect.OnBothOperands, intersectPoints, IntPtr.Zero, IntPtr.Zero);

                                // Each crossing gets at most one hop, and each search restarts at
                                // the first vertex, including vertices inserted for earlier
                                // crossings.
                                foreach (Point3d i in intersectPoints)
                                {
                                    if (type == "Square")
                                    {
                                        // Example: a crossing at (10,5) with hopSize 2 gives p1
                                        // (8,5), p2 (8,7), p3 (12,7) and p4 (12,5), a box that is
                                        // open at the bottom and always rises in +Y.
                                        Point2d p1 = new Point2d(i.X - hopSize, i.Y); // left ^ down
                                        Point2d p2 = new Point2d(i.X - hopSize, i.Y + hopSize); // left ^ up
                                        Point2d p3 = new Point2d(i.X + hopSize, i.Y + hopSize); // right ^ up
                                        Point2d p4 = new Point2d(i.X + hopSize, i.Y); // right ^ down

                                        // Looks for the first segment from vertex j-1 to j that
                                        // holds the crossing; j = 0 is skipped because it has no
                                        // previous vertex.
                                        for (var j = 0; j < selPoly.NumberOfVertices; j++)
                                        {
                                            if (j > 0)
                                            {
                                                Point3d p_prev = selPoly.GetPoint3dAt(j - 1);
                                                Point3d p_curr = selPoly.GetPoint3dAt(j);

                                                
                                                // Matches a left-to-right segment whose X range
                                                // strictly contains the crossing and whose end
                                                // vertex has the same Y once rounded to whole units,
                                                // e.g. 5.4 and 4.6 both round to 5. A vertical
                                                // segment never matches.
                                                if (p_prev.X < i.X &&  i.X < p_curr.X && Math.Round(i.Y) == Math.Round( p_curr.Y))
                                                {
                                                    // The tag is written before the vertices are added;
                                                    // j is the index that the hop's first vertex will
                                                    // take.
                                                    AttachXDataToSelectionSetObjects( "GALRIRIOHops", type, j.ToString(), selPoly.ObjectId);

                                                    // Each insert at j pushes earlier ones forward, so
                                                    // adding p4, p3, p2, p1 leaves prev, p1, p2, p3, p4,
                                                    // curr. On a segment from (0,5) to (20,5) that gives
                                                    // (0,5), (8,5), (8,7), (12,7), (12,5), (20,5). New
                                                    // vertices get bulge 0 and the widths of segment 0.
                                                    selPoly.AddVertexAt(j, p4, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    selPoly.AddVertexAt(j, p3, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    selPoly.AddVertexAt(j, p2, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    selPoly.AddVertexAt(j, p1, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    // Ends the search after one hop, since the vertex
                                                    // count has just grown and the loop would go on into
                                                    // the new vertices.
                                                    break;
                                                }

                                                if (p_curr.X < i.X &&  i.X < p_prev.X && Math.Round(i.Y) == Math.Round( p_curr.Y))
                                                {
                                                   
                                                    AttachXDataToSelectionSetObjects( "GALRIRIOHops", type, j.ToString(), selPoly.ObjectId);

                                    

                                                    // Inserting p1 first and p4 last leaves prev, p4,
                                                    // p3, p2, p1, curr, so the hop follows the
                                                    // right-to-left direction.
                                                    selPoly.AddVertexAt(j, p1, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    selPoly.AddVertexAt(j, p2, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    selPoly.AddVertexAt(j, p3, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    selPoly.AddVertexAt(j, p4, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    break;
                                                }
                                            }

                                        }
                                    }

                                    if (type == "Triangle")
                                    {
                                        // Example: a crossing at (10,5) with hopSize 2 gives
                                        // (8,5), (10,7), (12,5), a peak hopSize above the
                                        // crossing.
                                        Point2d p1 = new Point2d(i.X - hopSize, i.Y); // left ^ down
                                        Point2d p2 = new Point2d(i.X, i.Y + hopSize); //  center / up
                                        Point2d p3 = new Point2d(i.X + hopSize, i.Y); // right ^ down

                                        for (var j = 0; j < selPoly.NumberOfVertices; j++)
                                        {
                                            if (j > 0)
                                            {
                                                Point3d p_prev = selPoly.GetPoint3dAt(j - 1);
                                                Point3d p_curr = selPoly.GetPoint3dAt(j);


                                                if (p_prev.X < i.X && i.X < p_curr.X && Math.Round(i.Y) == Math.Round(p_curr.Y))
                                                {
                                                    
                                                    AttachXDataToSelectionSetObjects("GALRIRIOHops", type, j.ToString(), selPoly.ObjectId);



                                                    // Inserting in reverse leaves prev, p1, p2, p3, curr
                                                    // on a left-to-right segment.
                                                    selPoly.AddVertexAt(j, p3, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    selPoly.AddVertexAt(j, p2, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    selPoly.AddVertexAt(j, p1, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                    
                                                    break;
                                                }

                                                if (p_curr.X < i.X && i.X < p_prev.X && Math.Round(i.Y) == Math.Round(p_curr.Y))
                                                {
                                                  
                                                    AttachXDataToSelectionSetObjects("GALRIRIOHops", type, j.ToString(), selPoly.ObjectId);


                                                    selPoly.AddVertexAt(j, p1, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    selPoly.AddVertexAt(j, p2, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    selPoly.AddVertexAt(j, p3, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    break;
                                                }
                                            }

                                        }
                                    }

                                    if (type == "Circle")
                                    {
                                        for (var j = 0; j < selPoly.NumberOfVertices; j++)
                                        {
                                            if (j > 0)
                                            {
                                                Point3d p_prev = selPoly.GetPoint3dAt(j - 1);
                                                Point3d p_curr = selPoly.GetPoint3dAt(j);

                                                if (p_prev.X < i.X && i.X < p_curr.X && Math.Round(i.Y) == Math.Round(p_curr.Y))
                                                {
                                                 
                                                    AttachXDataToSelectionSetObjects("GALRIRIOHops", type, j.ToString(), selPoly.ObjectId);


                                                    // Each degree k from 90 down to 0 gives a point of
                                                    // the upper right quarter circle of radius hopSize
                                                    // around the crossing. k = 90 is (i.X + hopSize,
                                                    // i.Y) and k = 0 is the top; since every point goes
                                                    // in at j, the quarter ends up ordered top to right.
                                                    for (var k = 90; k >= 0; k--)
                                                    {
                                                        Point2d halfCircleCoords = new Point2d(i.X + (hopSize * Math.Sin((k * Math.PI) / 180)), i.Y + (hopSize * Math.Cos((k * Math.PI) / 180)));
                                                        selPoly.AddVertexAt(j, halfCircleCoords, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    }

                                                    // With the signs negated, k from 180 down to 90
                                                    // gives the upper left quarter, from the top to (i.X
                                                    // - hopSize, i.Y). Placed ahead of the right
                                                    // quarter, this runs left, top, right over 182
                                                    // vertices, with the top point added by both loops.
                                                    for (var k = 180; k >= 90; k--)
                                                    {
                                                        Point2d halfCircleCoords = new Point2d(i.X - (hopSize * Math.Sin((k * Math.PI) / 180)), i.Y - (hopSize * Math.Cos((k * Math.PI) / 180)));
                                                        selPoly.AddVertexAt(j, halfCircleCoords, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    }
                                                    break;
                                                }

                                                if (p_curr.X < i.X && i.X < p_prev.X && Math.Round(i.Y) == Math.Round(p_curr.Y))
                                                {

                                                    AttachXDataToSelectionSetObjects("GALRIRIOHops", type, j.ToString(), selPoly.ObjectId);

                                                    // For a right-to-left segment the loops run the
                                                    // other way, so the vertices go from (i.X + hopSize,
                                                    // i.Y) over the top to (i.X - hopSize, i.Y).
                                                    for (var k = 90; k <= 180; k++)
                                                    {
                                                        Point2d halfCircleCoords = new Point2d(i.X - (hopSize * Math.Sin((k * Math.PI) / 180)), i.Y - (hopSize * Math.Cos((k * Math.PI) / 180)));
                                                        selPoly.AddVertexAt(j, halfCircleCoords, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    }

                                                    for (var k = 0; k <= 90; k++)
                                                    {
                                                        Point2d halfCircleCoords = new Point2d(i.X + (hopSize * Math.Sin((k * Math.PI) / 180)), i.Y + (hopSize * Math.Cos((k * Math.PI) / 180)));
                                                        selPoly.AddVertexAt(j, halfCircleCoords, 0, selPoly.GetStartWidthAt(0), selPoly.GetEndWidthAt(0));
                                                    }

                                                    break;
                                                }
                                            }

                                        }
                                    }

                                }
                                // Commits this polyline's hops together with the XData written in
                                // nested transactions.
                                tr.Commit();
                            }

                        }
                    }
                }
            }
            // Redraws so the new vertices show; this also runs when the selection was cancelled.
            ed.UpdateScreen();
        }

        /// <summary>
        /// Tags one entity with XData under appname: the type, then the index string. Called from
        /// the constructor, its transaction is nested in the one editing the polyline, so it lasts
        /// only once that one commits.
        /// </summary>
        public static void AttachXDataToSelectionSetObjects(string appname, string type, string number, ObjectId obj)
        {
            Database acCurDb = Application.DocumentManager.MdiActiveDocument.Database;

            var doc = Application.DocumentManager.MdiActiveDocument;

            if (doc == null)
            {
                return;
            }

            string regAppName = appname;
            string number2 = number;

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                RegAppTable rat = tr.GetObject(acCurDb.RegAppTableId, OpenMode.ForRead) as RegAppTable;

                // XData can only use a registered app name, so it is added on first use after
                // upgrading the table to write.
                if (!rat.Has(regAppName))
                {
                    using (RegAppTableRecord ratr = new RegAppTableRecord())
                    {
                        ratr.Name = regAppName;
                        rat.UpgradeOpen();
                        rat.Add(ratr);
                        tr.AddNewlyCreatedDBObject(ratr, true);
                    }
                }

                using (ResultBuffer rb = new ResultBuffer())
                {
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, regAppName));
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, type));
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, number2));
                    Entity ent = tr.GetObject(obj, OpenMode.ForWrite) as Entity;
                    // Assigning XData under this app name replaces what the entity already holds
                    // for it, so after several hops only the last type and index remain.
                    ent.XData = rb;
                }

                tr.Commit();
            }
        }
    }
}
