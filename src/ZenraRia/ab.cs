/*
 * Runs an interactive BricsCAD command that joins connectors on two sides with polylines. The user
 * frames blocks with rectangles, first for one side and then the other. Each block reference in
 * the crossing selection is exploded and classified by its attribute tags as device, panel or
 * break line. It then gets a small circle marker at each connector point found, while framing an
 * already marked connector erases its marker instead. Once both sides end with "None", the user
 * draws a guide polyline with a jig; its vertices shape one new polyline per pair of markers,
 * paired top to bottom, and the guide and all markers are then erased. Marker ids and
 * classification flags live in instance fields that every method shares, and the constructor
 * drives the whole run.
 */
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;
using Bricscad.Internal;
using Teigha.Geometry;
using TColor = Teigha.Colors.Color;
using TApplication = Bricscad.ApplicationServices.Application;
using ZenraRia.RectangleJig;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using CoreUtilities;

namespace ZenraRia
{
    /// <summary>
    /// Creating an instance runs the command, because all the work starts in the constructor.
    /// </summary>
    class ab
    {
        public ab()
        {
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Teigha.DatabaseServices.Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            Matrix3d ucs2wcs = ed.CurrentUserCoordinateSystem;
            // First-side markers are drawn in RGB(0,255,255) and second-side markers in
            // RGB(255,0,255). Main returns true only when the user ends framing with "None";
            // Cancel or an empty selection returns false after markers are already erased.
            var pass = Main(acDoc, acCurDb, ed, ucs2wcs, 0, 255, _firstSide, "\nChoose connectors for the first side");
            if (pass == true)
            {
                var pass2 = Main(acDoc, acCurDb, ed, ucs2wcs, 255, 0, _secondSide, "\nChoose connectors for the second side");
                if (pass2 == true)
                {
                    // MyPolyJig returns true only after the guide polyline has been appended to
                    // model space, so the next call can pick it up as the last entity.
                    if (MyPolyJig())
                    {
                        // The id returned here is opened as a Polyline by AddLightweightPolyline,
                        // so it must be the guide just appended.
                        ObjectId entLast = Utils.EntLast();
                        AddLightweightPolyline(entLast);
                        // Markers are erased only after the connection polylines are built,
                        // because those polylines read the marker centers and layers.
                        RemoveCircles(_firstSide);
                        RemoveCircles(_secondSide);
                        _firstSide.Clear();
                        _firstSideCircles.Clear();
                        _secondSide.Clear();
                        _secondSideCircles.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a radius 2 marker coloured RGB(Red, Green, 255), placed on the layer named by the
        /// part of the line's layer before the first underscore. For example "CONN_PIN" gives
        /// "CONN", and a layer with no underscore is used whole. The id is added to the side list
        /// so the marker can later be toggled off or erased.
        /// </summary>
        private void DrawCircle(Point3d center, byte Red, byte Green, Transaction tr, BlockTableRecord ms, List<ObjectId> list, Line ln)
        {
            using (Teigha.DatabaseServices.Circle circleEnt = new Teigha.DatabaseServices.Circle())
            {
                circleEnt.Center = center;
                circleEnt.Radius = 2.0;
                circleEnt.Color = TColor.FromRgb(Red, Green, 255);
                circleEnt.Layer = ln.Layer.Split('_').ElementAt(0);
                ms.AppendEntity(circleEnt);
                tr.AddNewlyCreatedDBObject(circleEnt, true);
                list.Add(circleEnt.ObjectId);
            }
        }

        /// <summary>
        /// Sets a flag for each known tag found: SYSNAME marks a device, BL_UNIQUE_ID a break line,
        /// PATCHNAME or TERMNAME a panel. It only ever sets flags to true, so the caller resets
        /// them before each block, and several can be true at once.
        /// </summary>
        private void CheckType(BlockReference br, Transaction tr)
        {
            AttributeCollection attCol = br.AttributeCollection;
            foreach (ObjectId attId in attCol)
            {
                AttributeReference attRef =
                    tr.GetObject(attId, OpenMode.ForRead)
                    as AttributeReference;

                if (attRef.Tag == "SYSNAME")
                {
                    _device = true;
                }

                if(attRef.Tag == "BL_UNIQUE_ID")
                {
                    _breakline = true;
                }

                if(attRef.Tag == "PATCHNAME" || attRef.Tag == "TERMNAME")
                {
                    _panel = true;
                }
            }
        }

        /// <summary>
        /// Acts as a toggle. If a marker already sits where this line's connector point would be,
        /// that marker is erased, its id is dropped and false is returned so the caller places no
        /// new one. At most one marker is erased per branch. An exception while reading ends only
        /// the device search, and the panel search still runs.
        /// </summary>
        private bool CheckExistedCircles(SelectionSet selected, Transaction tr, Line ln, Matrix3d ucs2wcs, List<ObjectId> list)
        {
            bool pass = true;
            
            if (_device)
            {
                foreach (SelectedObject selOb in selected)
                {
                    // A marker erased for an earlier line of this device is passed over.
                    if (selOb.ObjectId.IsErased) continue;
                    try
                    {
                        Entity ent = tr.GetObject(selOb.ObjectId, OpenMode.ForRead) as Entity;
                        if (ent is Teigha.DatabaseServices.Circle)
                        {
                            Teigha.DatabaseServices.Circle cirle = (Teigha.DatabaseServices.Circle)ent;
                            // A device marker may sit on either end of the stub, so both ends are
                            // mapped by ucs2wcs and compared with the circle center.
                            if ((ln.EndPoint.TransformBy(ucs2wcs) == cirle.Center) || (ln.StartPoint.TransformBy(ucs2wcs) == cirle.Center))
                            {
                                cirle.UpgradeOpen();
                                cirle.Erase();
                                // The id is dropped from the side list as well.
                                list.Remove(cirle.ObjectId);
                                pass = false;
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }

            if(_panel)
            {
                foreach (SelectedObject selOb in selected)
                {
                    // A marker erased for an earlier line of this panel is passed over.
                    if (selOb.ObjectId.IsErased) continue;
                    Entity ent = tr.GetObject(selOb.ObjectId, OpenMode.ForRead) as Entity;
                    if (ent is Teigha.DatabaseServices.Circle)
                    {
                        Teigha.DatabaseServices.Circle cirle = (Teigha.DatabaseServices.Circle)ent;
                        // A panel marker sits at the line's midpoint, with X from the start and Z
                        // of 0. For example, a line from (4,10) to (4,16) gives (4,13,0).
                        Point3d pt = new Point3d(ln.StartPoint.X, (ln.StartPoint.Y + ln.EndPoint.Y) / 2, 0);
                        if(pt.TransformBy(ucs2wcs) == cirle.Center)
                        {
                            cirle.UpgradeOpen();
                            cirle.Erase();
                            list.Remove(cirle.ObjectId);
                            pass = false;
                            break;
                        }
                    }
                }
            }

            return pass;
        }

        /// <summary>
        /// Draws a marker for each flag that is set, at the point FindIntersection finds for that
        /// kind. The point must lie inside the framing rectangle's extents, so a block crossed only
        /// in part yields only the connectors inside the frame. When nothing is found the origin
        /// comes back, and it gets a marker only if the origin lies in the extents.
        /// </summary>
        private void CheckPlaceForCircle(Line ln, Matrix3d ucs2wcs, Extents3d ext, Transaction tr, BlockTableRecord ms, byte Red, byte Green, List<ObjectId> list, DBObjectCollection dbObjCol, BlockReference br)
        {
            Scale3d scale = br.ScaleFactors;
            // A device stub qualifies only when its length, rounded to two decimals, equals six
            // times the block's X scale. For example, a scale of 1.5 needs 9.00, so 9.004 passes
            // and 9.01 does not.
            double multiplierForCircle = 6 * scale.X;
            if (_device)
            {
                if (StaticGeometry.IsPointInsideExtends3d(FindIntersection(dbObjCol, ln, "Device").TransformBy(ucs2wcs), ext) && Math.Round(ln.Length,2) == Math.Round(multiplierForCircle,2))
                {
                    DrawCircle(FindIntersection(dbObjCol, ln, "Device").TransformBy(ucs2wcs), Red, Green, tr, ms, list, ln);
                }
            }
            if (_panel)
            {
                Point3d ptFound = FindIntersection(dbObjCol, ln, "Panel");
                if (StaticGeometry.IsPointInsideExtends3d(ptFound.TransformBy(ucs2wcs), ext))
                {
                    DrawCircle(ptFound.TransformBy(ucs2wcs), Red, Green, tr, ms, list, ln);
                }
            }
            if (_breakline)
            {
                Point3d ptFound = FindIntersection(dbObjCol, ln, "BreakLine");
                if (StaticGeometry.IsPointInsideExtends3d(ptFound.TransformBy(ucs2wcs), ext))
                {
                    DrawCircle(ptFound.TransformBy(ucs2wcs), Red, Green, tr, ms, list, ln);
                }
            }
        }

        /// <summary>
        /// Keeps asking for rectangles, so the user can add or toggle markers over several frames
        /// for the same side. It returns true only when ended by "None". Cancel and an empty
        /// selection both erase the markers of both sides and return false.
        /// </summary>
        private bool Main(Document acDoc, Database acCurDb, Editor ed, Matrix3d ucs2wcs, byte Red, byte Green, List<ObjectId> list, string message)
        {
            bool none = false;
            while (true)
            {
                RectangleDraw rect = new RectangleDraw();

                string result = rect.SelectRectangle(message);

                if (result == "Cancel")
                {
                    RemoveCircles(_firstSide);
                    RemoveCircles(_secondSide);
                    _firstSide.Clear();
                    _firstSideCircles.Clear();
                    _secondSide.Clear();
                    _secondSideCircles.Clear();
                    break;
                }
                else if (result == "None")
                {
                    none = true;
                    break;
                }

                _firstPoint = rect.GetFirstPoint();
                _secondPoint = rect.GetSecondPoint();

                // The crossing window picks up the blocks the rectangle touches and any markers
                // already inside it, which CheckExistedCircles searches.
                PromptSelectionResult psr = ed.SelectCrossingWindow(_firstPoint, _secondPoint);
                
                SelectionSet selectionSet = psr.Value;
                
                if (selectionSet == null || psr.Status == PromptStatus.Cancel)
                {
                    ed.WriteMessage("\nYou selected nothing. Operation breaks.");
                    RemoveCircles(_firstSide);
                    RemoveCircles(_secondSide);
                    _firstSide.Clear();
                    _firstSideCircles.Clear();
                    _secondSide.Clear();
                    _secondSideCircles.Clear();
                    break;
                }
                // Each frame commits its own markers, so they stay visible while the next
                // rectangle is chosen.
                using (Transaction tr = acDoc.TransactionManager.StartOpenCloseTransaction())
                {
                    BlockTable acBlkTbl = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord ms = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    foreach (SelectedObject selObj in selectionSet)
                    {
                        // A marker erased while unmarking a line of this frame is passed over.
                        if (selObj.ObjectId.IsErased) continue;
                        Entity ent = tr.GetObject(selObj.ObjectId, OpenMode.ForRead) as Entity;
                        if (ent is BlockReference)
                        {
                            // The flags describe only the current block, and CheckType never
                            // clears them, so they are reset here.
                            _panel = false;
                            _device = false;
                            _breakline = false;
                            BlockReference br = tr.GetObject(selObj.ObjectId, OpenMode.ForRead) as BlockReference;
                            CheckType(br, tr);
                            // Once any break-line block is seen, the flag stays set for the rest
                            // of this instance and switches AddLightweightPolyline to its
                            // break-line pairing.
                            if (_breakline)
                                _breakline_for_polyline = true;
                            DBObjectCollection dbObjCollection = new DBObjectCollection();
                            // Explode fills the collection with the block's parts as objects
                            // outside the database; they are used only for their geometry.
                            br.Explode(dbObjCollection);
                            Extents3d ext = StaticGeometry.GetExtents(_firstPoint, _secondPoint);
                            // The lines come back filtered by the flags just set, such as only
                            // horizontal ones for a device.
                            var lines = SortCollection(dbObjCollection);
                            foreach (Line ln in lines)
                            {
                                var pass = true;
                                // Break-line blocks skip the toggle check, so framing one again
                                // adds another marker instead of erasing the first.
                                if (!_breakline)
                                {
                                    pass = CheckExistedCircles(selectionSet, tr, ln, ucs2wcs, list);
                                    if (pass == false)
                                    { continue; }
                                }
                                CheckPlaceForCircle(ln, ucs2wcs, ext, tr, ms, Red, Green, list, dbObjCollection, br);
                            }
                        }
                    }
                    // The commit here keeps both new markers and toggle erasures before the loop
                    // asks for the next rectangle.
                    tr.Commit();
                }
            }

            return none;
        }

        /// <summary>
        /// Runs the polyline jig and returns true once its polyline has been added to model space.
        /// A status of Other adds the vertex and continues. A Keyword drops the last, still moving
        /// vertex and finishes. Any other status erases all markers and returns false.
        /// </summary>
        public bool MyPolyJig()
        {
            var pass = true;
            Document acDoc = TApplication.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;
            Matrix3d ucs = ed.CurrentUserCoordinateSystem;

            PlineJig jig = new PlineJig(ucs);

            bool cont = true;
            bool reset = false;
            do
            {
                PromptResult res = ed.Drag(jig);
                // Only Other keeps the loop going, so each picked point adds one vertex.
                cont = (res.Status == PromptStatus.Other);

                if (res.Status != PromptStatus.Other && res.Status != PromptStatus.Keyword)
                {
                    ed.WriteMessage("\nOperation was cancelled by user!");
                    RemoveCircles(_firstSide);
                    RemoveCircles(_secondSide);
                    _firstSide.Clear();
                    _firstSideCircles.Clear();
                    _secondSide.Clear();
                    _secondSideCircles.Clear();
                    pass = false;
                    return pass;
                }

                if (cont)
                    jig.AddLatestVertex();

                // A keyword ends drawing, and the trailing rubber-band vertex is removed so the
                // guide ends at the last picked point.
                reset = (res.Status == PromptStatus.Keyword);
                if (reset)
                    jig.RemoveLastVertex();
            }
            while (cont && !reset);

            if (reset)
            {
                Teigha.DatabaseServices.Database db = acDoc.Database;
                // A full transaction is used here, and the commit makes the guide the newest
                // entity for the caller.
                Teigha.DatabaseServices.Transaction acTrans = db.TransactionManager.StartTransaction();
                using (acTrans)
                {
                    Teigha.DatabaseServices.BlockTable acBlkTbl = acTrans.GetObject(db.BlockTableId,
                        Teigha.DatabaseServices.OpenMode.ForRead, false) as Teigha.DatabaseServices.BlockTable;

                    Teigha.DatabaseServices.BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[Teigha.DatabaseServices.BlockTableRecord.ModelSpace],
                        Teigha.DatabaseServices.OpenMode.ForWrite, false) as Teigha.DatabaseServices.BlockTableRecord;

                    acBlkTblRec.AppendEntity(jig.GetEntity());
                    acTrans.AddNewlyCreatedDBObject(jig.GetEntity(), true);

                    acTrans.Commit();
                }
            }
            else
            {
                RemoveCircles(_firstSide);
                RemoveCircles(_secondSide);
                _firstSide.Clear();
                _firstSideCircles.Clear();
                _secondSide.Clear();
                _secondSideCircles.Clear();
                pass = false;
                return pass;
            }

            return pass;
        }

        /// <summary>
        /// Builds one connection polyline per marker pair, shaped by the guide. Vertex 0 is the
        /// first marker's center and the last is the second marker's center. The guide's inner
        /// vertices are copied, except that the first inner one takes the first marker's Y and the
        /// last inner one takes the second marker's Y, which gives level legs at both ends.
        /// </summary>
        private void AddLightweightPolyline(ObjectId mainPlineId)
        {
            Document acDoc = TApplication.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Teigha.DatabaseServices.Database acCurDb = acDoc.Database;
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord msBtr = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                Polyline pline = (Polyline)tr.GetObject(mainPlineId, OpenMode.ForWrite);

                // Both marker lists are sorted top to bottom before pairing, so index i joins the
                // i-th highest marker on each side.
                SortCircles(tr);

                int numerOfElements = 0;
                if (_breakline_for_polyline == false)
                {
                    // Without break lines only full pairs are drawn. For example, first-side Ys of
                    // 30, 20 and 10 with second-side Ys of 25 and 15 give two polylines, (30,25)
                    // and (20,15), and the marker at 10 is left unjoined.
                    numerOfElements = _firstSideCircles.Count > _secondSideCircles.Count ? _secondSideCircles.Count : _firstSideCircles.Count;
                }
                else
                {
                    // With break lines the larger count is used, or none when a side has no
                    // markers. A missing index on the shorter
                    // side makes ElementAt throw, and the catch then reuses that side's top
                    // marker, so several lines fan out from it.
                    numerOfElements = (_firstSideCircles.Count == 0 || _secondSideCircles.Count == 0) ? 0 : (_firstSideCircles.Count > _secondSideCircles.Count ? _firstSideCircles.Count : _secondSideCircles.Count);
                }
                if (_breakline_for_polyline == false)
                {
                    for (int i = 0; i < numerOfElements; i++)
                    {
                        using (Teigha.DatabaseServices.Polyline line = new Teigha.DatabaseServices.Polyline())
                        {
                            Teigha.DatabaseServices.Circle cFirstElem = tr.GetObject(_firstSideCircles.ElementAt(i).ObjId, OpenMode.ForRead) as Teigha.DatabaseServices.Circle;
                            line.AddVertexAt(0, new Point2d(cFirstElem.Center.X, cFirstElem.Center.Y), 0.0, 0.0, 0.0);

                            Teigha.DatabaseServices.Circle cSecondElem = tr.GetObject(_secondSideCircles.ElementAt(i).ObjId, OpenMode.ForRead) as Teigha.DatabaseServices.Circle;

                            // For an open polyline EndParam is the vertex count minus one, so j
                            // runs over the inner vertices. For example, guide vertices (0,0),
                            // (10,0), (10,50) and (20,50) with markers at (0,5) and (25,40) give
                            // (0,5), (10,5), (10,40) and (25,40). With only three guide vertices,
                            // j is 1 alone and only the first-marker Y is applied.
                            for (int j = 1; j < pline.EndParam; j++)
                            {
                                Point3d pt = pline.GetPointAtParameter(j);
                                if (j == 1)
                                {
                                    line.AddVertexAt(j, new Point2d(pt.X, cFirstElem.Center.Y), 0.0, 0.0, 0.0);
                                    continue;
                                }
                                else if (j == (int)pline.EndParam - 1)
                                {
                                    line.AddVertexAt(j, new Point2d(pt.X, cSecondElem.Center.Y), 0.0, 0.0, 0.0);
                                    continue;
                                }
                                line.AddVertexAt(j, new Point2d(pt.X, pt.Y), 0.0, 0.0, 0.0);
                            }

                            // The end vertex goes at index EndParam, which replaces the guide's
                            // last vertex with the second marker's center.
                            line.AddVertexAt((int)pline.EndParam, new Point2d(cSecondElem.Center.X, cSecondElem.Center.Y), 0.0, 0.0, 0.0);

                            // Each connection takes the layer of its first-side marker.
                            line.Layer = cFirstElem.Layer;

                            msBtr.AppendEntity(line);
                            tr.AddNewlyCreatedDBObject(line, true);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < numerOfElements; i++)
                    {
                        using (Teigha.DatabaseServices.Polyline line = new Teigha.DatabaseServices.Polyline())
                        {
                            Teigha.DatabaseServices.Circle cFirstElem = new Teigha.DatabaseServices.Circle();
                            try
                            {
                                cFirstElem = tr.GetObject(_firstSideCircles.ElementAt(i).ObjId, OpenMode.ForRead) as Teigha.DatabaseServices.Circle;
                            }
                            catch (Exception)
                            {
                                cFirstElem = tr.GetObject(_firstSideCircles.ElementAt(0).ObjId, OpenMode.ForRead) as Teigha.DatabaseServices.Circle;
                            }
                            line.AddVertexAt(0, new Point2d(cFirstElem.Center.X, cFirstElem.Center.Y), 0.0, 0.0, 0.0);
                            Teigha.DatabaseServices.Circle cSecondElem = new Teigha.DatabaseServices.Circle();

                            try
                            {
                                cSecondElem = tr.GetObject(_secondSideCircles.ElementAt(i).ObjId, OpenMode.ForRead) as Teigha.DatabaseServices.Circle;
                            }
                            catch (Exception)
                            {
                                cSecondElem = tr.GetObject(_secondSideCircles.ElementAt(0).ObjId, OpenMode.ForRead) as Teigha.DatabaseServices.Circle;
                            }
                            for (int j = 1; j < pline.EndParam; j++)
                            {
                                Point3d pt = pline.GetPointAtParameter(j);
                                if (j == 1)
                                {
                                    line.AddVertexAt(j, new Point2d(pt.X, cFirstElem.Center.Y), 0.0, 0.0, 0.0);
                                    continue;
                                }
                                else if (j == (int)pline.EndParam - 1)
                                {
                                    line.AddVertexAt(j, new Point2d(pt.X, cSecondElem.Center.Y), 0.0, 0.0, 0.0);
                                    continue;
                                }
                                line.AddVertexAt(j, new Point2d(pt.X, pt.Y), 0.0, 0.0, 0.0);
                            }

                            line.AddVertexAt((int)pline.EndParam, new Point2d(cSecondElem.Center.X, cSecondElem.Center.Y), 0.0, 0.0, 0.0);

                            line.Layer = cFirstElem.Layer;

                            msBtr.AppendEntity(line);
                            tr.AddNewlyCreatedDBObject(line, true);
                        }
                    }    
                }

                // The guide is erased once every connection has copied its vertices.
                pline.Erase();
                pline.Dispose();

                tr.Commit();
            }
        }

        /// <summary>
        /// Erases each listed marker in a single transaction. If any id cannot be opened and
        /// erased, a message box is shown and the rest are skipped. The commit still keeps the
        /// erasures made before the failure.
        /// </summary>
        private void RemoveCircles(List<ObjectId> circles)
        {
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Teigha.DatabaseServices.Database acCurDb = acDoc.Database;
            using (Transaction tr = acCurDb.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId objId in circles)
                {
                    try
                    {
                        Teigha.DatabaseServices.Circle circle = tr.GetObject(objId, OpenMode.ForWrite) as Teigha.DatabaseServices.Circle;
                        circle.Erase();
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show("Incorrect selection. Operation stopped");
                        break;
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Finds the connector point on ln for the given kind, testing ln against the exploded
        /// parts of its block. If nothing matches, it returns the origin.
        /// </summary>
        private Point3d FindIntersection(DBObjectCollection dbCol, Line ln, string type)
        {
            if (type == "Device")
            {
                foreach (DBObject obj in dbCol)
                {
                    Entity ent = obj as Entity;
                    if (ent is Line)
                    {
                        Line line = (Line)ent;
                        Point3dCollection ptCollection = new Point3dCollection();
                        // Only crossings that lie on both lines count.
                        ln.IntersectWith(line, Intersect.OnBothOperands, ptCollection, IntPtr.Zero, IntPtr.Zero);
                        if (ptCollection.Count == 1)
                        {
                            // A device stub touching other geometry at exactly one end has its
                            // marker placed at the other, free end.
                            if(ptCollection[0] == ln.StartPoint)
                            {
                                return ln.EndPoint;
                            }
                            else if(ptCollection[0] == ln.EndPoint)
                            {
                                return ln.StartPoint;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
            if(type == "Panel")
            {
                int counter = 0;
                foreach (DBObject obj in dbCol)
                {
                    Entity ent = obj as Entity;
                    if (ent is Line)
                    {
                        Line line = (Line)ent;
                        Point3dCollection ptCollection = new Point3dCollection();
                        ln.IntersectWith(line, Intersect.OnBothOperands, ptCollection, IntPtr.Zero, IntPtr.Zero);
                        counter = counter + ptCollection.Count;
                    }
                }
                // A panel line crossed exactly twice by the block's lines gets its midpoint; any
                // other total yields no point.
                if(counter == 2)
                {
                    return new Point3d(ln.StartPoint.X, (ln.StartPoint.Y + ln.EndPoint.Y) / 2, 0);
                }
            }
            if(type == "BreakLine")
            {
                foreach (DBObject obj in dbCol)
                {
                    Entity ent = obj as Entity;
                    if (ent is Line)
                    {
                        // For break lines, any Line in the collection makes ln's end point the
                        // result. Since ln itself comes from the collection, this always holds for
                        // a break-line line.
                        return ln.EndPoint;
                    }
                }
            }

            return Point3d.Origin;
        }

        /// <summary>
        /// Holds a marker's center and id so the markers can be sorted by height and paired by
        /// index.
        /// </summary>
        private class MyCircle
        {
            public Point3d Center { get; set; }
            public ObjectId ObjId { get; set; }
            public string Layer { get; set; }
        }

        /// <summary>
        /// Keeps only the Line parts of an exploded block. For panels a line must be vertical, with
        /// equal X at both ends, and for devices it must be horizontal, with equal Y. When both
        /// flags are set, a line must pass both tests, and break lines keep every line.
        /// </summary>
        private List<Line> SortCollection(DBObjectCollection dbObjCol)
        {
            List<Line> linesCollection = new List<Line>();
            foreach (DBObject obj in dbObjCol)
            {
                Entity ent = obj as Entity;
                if (ent is Line)
                {
                    Line line = (Line)ent;
                    if(_panel)
                    {
                        if (line.StartPoint.X != line.EndPoint.X)
                        {
                            continue;
                        }
                    }
                    if(_device)
                    {
                        if (line.StartPoint.Y != line.EndPoint.Y)
                        {
                            continue;
                        }
                    }
                    linesCollection.Add(line);
                }
            }
            return linesCollection;
        }

        /// <summary>
        /// Builds the lists that are paired by index. A first-side marker that cannot be read is
        /// skipped.
        /// </summary>
        private void SortCircles(Transaction tr)
        {
            // First-side markers that cannot be read are skipped, so the list may be shorter than
            // _firstSide.
            foreach (ObjectId objId in _firstSide)
            {
                try
                {
                    Teigha.DatabaseServices.Circle c = tr.GetObject(objId, OpenMode.ForRead) as Teigha.DatabaseServices.Circle;
                    MyCircle cSecondSide = new MyCircle();
                    cSecondSide.Center = c.Center;
                    cSecondSide.ObjId = c.ObjectId;
                    _firstSideCircles.Add(cSecondSide);
                }
                catch
                {
                    continue;
                }
            }
            // Second-side markers are read without a guard, so an unreadable id here stops the
            // whole build.
            foreach (ObjectId objId in _secondSide)
            {
                Teigha.DatabaseServices.Circle c = tr.GetObject(objId, OpenMode.ForRead) as Teigha.DatabaseServices.Circle;
                MyCircle cSecondSide = new MyCircle();
                cSecondSide.Center = c.Center;
                cSecondSide.ObjId = c.ObjectId;
                _secondSideCircles.Add(cSecondSide);
            }
            // The lists are replaced with copies sorted by descending center Y, so index 0 is the
            // topmost marker, the one the break-line fallback reuses.
            _firstSideCircles = _firstSideCircles.OrderByDescending(x => x.Center.Y).ToList();
            _secondSideCircles = _secondSideCircles.OrderByDescending(x => x.Center.Y).ToList();
        }

        /// <summary>
        /// Corners of the last framing rectangle, used both for the crossing selection and for the
        /// extents that markers must lie within.
        /// </summary>
        private Point3d _firstPoint;

        private Point3d _secondPoint;

        /// <summary>
        /// Set by CheckType when the current block has a PATCHNAME or TERMNAME tag; it selects
        /// vertical lines and midpoint markers.
        /// </summary>
        private bool _panel = false;

        /// <summary>
        /// Set by CheckType when the current block has a SYSNAME tag; it selects horizontal stubs
        /// and free-end markers.
        /// </summary>
        private bool _device = false;

        /// <summary>
        /// Set by CheckType when the current block has a BL_UNIQUE_ID tag; it turns off the toggle
        /// check for that block.
        /// </summary>
        private bool _breakline = false;

        /// <summary>
        /// Latched true once any break-line block is processed, and never cleared by this class, so
        /// it decides the pairing mode for both sides.
        /// </summary>
        private bool _breakline_for_polyline = false;

        /// <summary>
        /// Ids of the first side's markers, in the order they were drawn; removal by
        /// CheckExistedCircles keeps it in step with erasures.
        /// </summary>
        private List<ObjectId> _firstSide = new List<ObjectId>();

        private List<ObjectId> _secondSide = new List<ObjectId>();

        /// <summary>
        /// Filled by SortCircles from the id lists, and cleared by the constructor and by every
        /// cancel path.
        /// </summary>
        private List<MyCircle> _firstSideCircles = new List<MyCircle>();

        private List<MyCircle> _secondSideCircles = new List<MyCircle>();
    }
}
