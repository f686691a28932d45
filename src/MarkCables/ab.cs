/*
 * Marks cable connection points on blocks in two rounds and then draws one polyline for each pair
 * of marks, routed along a guide polyline. The constructor asks for window selections for a first
 * side and then a second side through Main. Each selected block reference is classed by its
 * attribute tags and exploded, and its lines are tested so that DrawCircle adds small coloured
 * circle markers or CheckExistedCircles erases a marker already there. The marker ids collect in
 * _firstSide and _secondSide. AddLightweightPolyline reads them through SortCircles, pairs them
 * from top to bottom and routes each new polyline along the guide, which comes from MyPolyJig or
 * from a picked polyline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Bricscad.EditorInput;
using Teigha.Geometry;
using Bricscad.Internal;
using System.Windows;

using Teigha.Colors;
using System.Windows.Forms;
using CoreUtilities;
using ZenraRia;
using Teigha.Runtime;

namespace MarkCables
{
    /// <summary>
    /// One instance runs the whole marking command from its constructor, and the fields carry state
    /// from the selection rounds to the polyline step.
    /// </summary>
    class ab
    {
        //Variables
        private Point3d _firstPoint;
        /// <summary>
        /// Corners of the latest selection rectangle, set in Main and used both for the crossing
        /// selection and for the extents that bound where markers may be placed.
        /// </summary>
        private Point3d _secondPoint;
        /// <summary>
        /// Kind of the block reference being processed. CheckType sets these from attribute tags,
        /// and Main resets them to false before each block; more than one can be true for one
        /// block.
        /// </summary>
        private bool _panel = false;
        private bool _device = false;
        private bool _breakline = false;
        /// <summary>
        /// Becomes true once any selected block has a BL_UNIQUE_ID tag and is not set back to false
        /// in this class. It makes AddLightweightPolyline pair markers by the larger side count
        /// instead of the smaller.
        /// </summary>
        private bool _breakline_for_polyline = false;
        /// <summary>
        /// Ids of each side's marker circles, in drawing order. The jig's Cancel, an empty
        /// selection and each ending of the constructor erase these circles and clear the lists.
        /// </summary>
        private List<ObjectId> _firstSide = new List<ObjectId>();
        private List<ObjectId> _secondSide = new List<ObjectId>();

        /// <summary>
        /// Snapshots of the markers sorted by descending Y, filled by SortCircles. Index j on the
        /// two sides forms the jth pair.
        /// </summary>
        private List<MyCircle> _firstSideCircles = new List<MyCircle>();
        private List<MyCircle> _secondSideCircles = new List<MyCircle>();
        //Methods
        public ab(string type)
        {
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Without an active document nothing is prompted and no refresh is done.
            if (acDoc == null) return;

            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            Matrix3d ucs2wcs = ed.CurrentUserCoordinateSystem;
            Matrix3d wcs2ucs = ed.CurrentUserCoordinateSystem.Inverse();


            // Both selection rounds and the drawing run under one document lock. The second side
            // is asked for only if the first round ended with Enter (Main returned true), and the
            // guide is needed only if both rounds did.
            using (acDoc.LockDocument())
            {
                // DrawCircle fixes blue at 255, so first-side markers come out RGB (0, 255, 255)
                // and second-side markers RGB (255, 0, 255).
                bool res = Main(acDoc, acCurDb, ed, ucs2wcs, 0, 255,_firstSide,"\nChoose connectors for the first side");
                if (res)
                {
                    bool res2 = Main(acDoc, acCurDb, ed, ucs2wcs, 255, 0,_secondSide, "\nChoose connectors for the second side");
                    if (res2)
                    {
                        // "Draw" lets the user sketch the guide; any other type asks for an
                        // existing polyline instead.
                        if (type == "Draw")
                        {
                            bool res3 = MyPolyJig();
                            if (res3)
                            {
                                // MyPolyJig appends its polyline as the newest entity, so the last
                                // entity in the drawing is taken as the guide.
                                ObjectId plineId = Utils.EntLast();
                                AddLightweightPolyline(plineId);
                                // Once the cable polylines exist, the markers are erased and all
                                // four lists are emptied so the instance keeps no stale ids.
                                RemoveCircles(_firstSide);
                                RemoveCircles(_secondSide);
                                _firstSide.Clear();
                                _firstSideCircles.Clear();
                                _secondSide.Clear();
                                _secondSideCircles.Clear();
                            }
                        }
                        else
                        {
                            PromptEntityOptions pEntOpts = new PromptEntityOptions("\nSelect main polyline");
                            pEntOpts.SetRejectMessage("\nOnly polyline");
                            pEntOpts.AddAllowedClass(typeof(Polyline), true);
                            PromptEntityResult entRes = ed.GetEntity(pEntOpts);
                            ObjectId id = entRes.ObjectId;
                            // If the pick is cancelled the id is null, and only the markers are
                            // removed.
                            if (!id.IsNull)
                            {
                                AddLightweightPolyline(id);
                            }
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
            // Refreshes the display so that erased markers and new polylines appear at once.
            ed.UpdateScreen();
            ed.Regen();
        }
        /// <summary>
        /// Adds a radius-2 marker with colour (Red, Green, 255) and records its id in list, which
        /// is the side list Main was given. The layer is the part of the exploded line's layer
        /// before the first underscore: a line on CABLE_A puts the marker on CABLE, and a layer
        /// name without an underscore is used whole.
        /// </summary>
        private void DrawCircle(Point3d center, byte Red, byte Green, Transaction tr, BlockTableRecord ms, List<ObjectId> list, Line ln)
        {
            using (Circle circ = new Circle())
            {
                circ.Center = center;
                circ.Radius = 2;
                circ.Color = Color.FromRgb( Red, Green,255);
                circ.Layer = ln.Layer.Split('_').ElementAt(0);
                ms.AppendEntity(circ);
                tr.AddNewlyCreatedDBObject(circ, true);
                list.Add(circ.ObjectId);
            }
        }
        /// <summary>
        /// Sets _device for a SYSNAME tag, _breakline for BL_UNIQUE_ID and _panel for PATCHNAME or
        /// TERMNAME. It only ever sets flags to true, which is why Main clears them before each
        /// block.
        /// </summary>
        private void CheckType(BlockReference br, Transaction tr)
        {
            //Check type
            AttributeCollection attCol1 = br.AttributeCollection;
            foreach (ObjectId attId in attCol1)
            {

                AttributeReference attRef = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;

                if(attRef.Tag=="SYSNAME")
                {
                    _device = true;
                }
                if(attRef.Tag =="BL_UNIQUE_ID")
                {
                    _breakline = true;
                }
                if(attRef.Tag=="PATCHNAME" || attRef.Tag=="TERMNAME")
                {
                    _panel = true;
                }
            }

        }
        /// <summary>
        /// Toggles a marker off. If a circle among the selected objects already sits where this
        /// line's marker would go, it is erased and dropped from list, and the false result tells
        /// Main not to add a new one. Device lines match at either end point transformed by
        /// ucs2wcs; panel lines match at the points FindIntersection gives for panels. True means
        /// no existing marker was found.
        /// </summary>
        private bool CheckExistedCircles(SelectionSet selected, Transaction tr, Line ln, Matrix3d ucs2wcs, List<ObjectId> list)
        {
            bool add = true;
            if (_device)
            {
                foreach (SelectedObject id in selected)
                {
                    // A marker erased for an earlier line of this device is passed over.
                    if (id.ObjectId.IsErased) continue;
                    // For devices, any failure while opening an object ends the search and leaves
                    // add true.
                    try
                    {
                        Entity ent = tr.GetObject(id.ObjectId, OpenMode.ForRead) as Entity;
                        if (ent is Circle)
                        {
                            Circle circ = (Circle)ent;
                            if (ln.EndPoint.TransformBy(ucs2wcs) == circ.Center || ln.StartPoint.TransformBy(ucs2wcs) == circ.Center)
                            {
                                // The circle was opened for read, so it is upgraded before Erase;
                                // the erase is committed with Main's transaction.
                                circ.UpgradeOpen();
                                circ.Erase();
                                // Dropping the id keeps the side list from holding an erased
                                // marker that RemoveCircles would later try to open for write.
                                list.Remove( circ.ObjectId);
                                add = false;
                                break;
                            }
                        }
                    }
                    catch (System.Exception )
                    {
                        break;
                    }

                }
            }
            if (_panel)
            {
                foreach (SelectedObject id in selected)
                {
                    // A marker erased for an earlier line of this panel is passed over.
                    if (id.ObjectId.IsErased) continue;
                    Entity ent = tr.GetObject(id.ObjectId, OpenMode.ForRead) as Entity;
                    if (ent is Circle)
                    {
                        Circle circ = (Circle)ent;
                        // For panels the marker sits at the midpoint of the line's Y values at its
                        // start X, or at the line's end point. These are the points FindIntersection
                        // returns for 20-entity and for 13- or 22-entity panels.
                        Point3d pnt = new Point3d(ln.StartPoint.X, (ln.StartPoint.Y + ln.EndPoint.Y) / 2, 0);
                        Point3d endPnt = new Point3d(ln.EndPoint.X, ln.EndPoint.Y, 0);
                        if (pnt.TransformBy(ucs2wcs) == circ.Center || endPnt.TransformBy(ucs2wcs) == circ.Center)
                        {
                            circ.UpgradeOpen();
                            circ.Erase();
                            list.Remove(circ.ObjectId);
                            add = false;
                            break;

                        }
                    }
                }
            }
            return (add);
        }
        /// <summary>
        /// Places at most one marker per block kind for this line. The computed point is moved into
        /// world coordinates and used only if it lies inside the selection rectangle's extents ext.
        /// </summary>
        private void CheckPlaceForCircle(Line ln, Matrix3d ucs2wcs, Extents3d ext, Transaction tr, BlockTableRecord ms, byte Red, byte Green, List<ObjectId> list, DBObjectCollection dbObjCol, BlockReference br)
        {
            Scale3d scale = br.ScaleFactors;
            // Device connector lines are recognised by length: 6 units times the block's X scale,
            // compared after rounding to two places. For example, an X scale of 1.5 needs a line
            // of length 9.00.
            double d = 6 * scale.X;
            if (_device)
            {
                // FindIntersection yields the origin when no point fits, so in that case a marker
                // is added only if the transformed origin lies inside the window.
                if (StaticGeometry.IsPointInsideExtends3d(FindIntersection(dbObjCol, ln, "Device").TransformBy(ucs2wcs), ext) 
                    && Math.Round(ln.Length,2) == Math.Round(d,2))
                {
                    DrawCircle(FindIntersection(dbObjCol, ln, "Device").TransformBy(ucs2wcs), Red, Green, tr, ms, list, ln);
                }
            }
            if (_panel)
            {
                Point3d point = FindIntersection(dbObjCol, ln, "Panel");
                if (StaticGeometry.IsPointInsideExtends3d(point.TransformBy(ucs2wcs), ext))
                {
                    DrawCircle(point.TransformBy(ucs2wcs), Red, Green, tr, ms, list, ln);
                }
            }
            // Break-line blocks get a marker at the end point of each of their lines. Main skips
            // the toggle check for them.
            if(_breakline)
            {
                Point3d point = FindIntersection(dbObjCol, ln, "BreakLine");
                if (StaticGeometry.IsPointInsideExtends3d(point.TransformBy(ucs2wcs), ext))
                {
                    DrawCircle(point.TransformBy(ucs2wcs), Red, Green, tr, ms, list, ln);
                }
            }

        }
        /// <summary>
        /// Runs one side's selection, asking for rectangles until the jig reports None, which
        /// returns true. Cancel, or an empty selection, erases the markers of both sides, clears
        /// all lists and returns false. Each rectangle is handled in its own transaction and
        /// committed before the next prompt, so markers from earlier rectangles already exist when
        /// later ones are checked.
        /// </summary>
        private bool Main(Document acDoc, Database acCurDb, Editor ed, Matrix3d ucs2wcs, byte Red, byte Green, List<ObjectId> list, string message)
        {
            bool add = false;

            while (true)
            {
                RectangleJig.RectangleDraw rectangleJig = new RectangleJig.RectangleDraw();
                // The string from SelectRectangle decides the flow: Cancel and None end the loop,
                // and any other value means the two corners are ready to read.
                string res = rectangleJig.SelectRectangle(message);
                if(res=="Cancel")
                {
                    RemoveCircles(_firstSide);
                    RemoveCircles(_secondSide);
                    _firstSide.Clear();
                    _firstSideCircles.Clear();
                    _secondSide.Clear();
                    _secondSideCircles.Clear();
                    break;
                }
                if(res=="None")
                {
                    add = true;
                    break;
                }
                _firstPoint = rectangleJig.GetFirstPoint();
                _secondPoint = rectangleJig.GetSecondPoint();

                // Set up the selection options 
                PromptSelectionOptions opts = new PromptSelectionOptions();

                // Ask the user to select entities 
                PromptSelectionResult selRes = ed.SelectCrossingWindow(_firstPoint,_secondPoint);
                // The selection is a crossing window, so blocks only partly inside the rectangle
                // are included; the extents built below still limit where markers go.
                SelectionSet selected = selRes.Value;

                // A selection that finds nothing ends the whole command for both sides, not just
                // this rectangle.
                if (selected == null || selRes.Status == PromptStatus.Cancel)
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
                using (Transaction tr = acDoc.TransactionManager.StartOpenCloseTransaction())
                {
                    BlockTable bt = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    // Model space is opened for write because markers are appended to it while the
                    // selection is walked.
                    BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    foreach (SelectedObject id in selected)
                    {
                        // A marker erased while unmarking a line of this frame is passed over.
                        if (id.ObjectId.IsErased) continue;
                        Entity entity = tr.GetObject(id.ObjectId, OpenMode.ForRead) as Entity;
                        if (entity is BlockReference)
                        {
                            // The kind flags describe one block, so they are cleared before
                            // CheckType reads this block's tags.
                            _panel = false;
                            _device = false;
                            _breakline = false;

                            BlockReference br = tr.GetObject(id.ObjectId, OpenMode.ForRead) as BlockReference;
                            CheckType(br, tr);
                            if (_breakline) _breakline_for_polyline = true;

                            DBObjectCollection dbObjCol = new DBObjectCollection();
                            // Explode gives in-memory entities that are never added to the
                            // drawing. Their count also identifies the panel layout in
                            // SortCollection and FindIntersection.
                            br.Explode(dbObjCol);

                            Extents3d ext = StaticGeometry.GetExtents(_firstPoint, _secondPoint);

                            // Only lines that can carry a connector are kept: vertical ones for
                            // 20-entity panels and horizontal ones for devices.
                            List<Line> lines = SortCollection(dbObjCol);

                            foreach (Line ln in lines)
                            {
                                bool add1 = true;
                                // For break-line blocks the toggle check is skipped, so selecting
                                // such a block again adds markers instead of removing them.
                                if (!_breakline)
                                {
                                    add1 = CheckExistedCircles(selected, tr, ln, ucs2wcs, list);
                                    if (add1 == false) continue;
                                }
                                CheckPlaceForCircle(ln, ucs2wcs, ext, tr, ms, Red, Green, list, dbObjCol, br);
                            }

                        }

                    }
                    tr.Commit();
                }
            }
            return add;
        }
        /// <summary>
        /// Lets the user draw the guide polyline vertex by vertex with PlineJig in the current UCS.
        /// Each accepted point adds a vertex and the drag starts again. Pressing Enter (status
        /// None) drops the last vertex through RemoveLastVertex, ends the loop, appends the
        /// polyline to model space and returns true. Any other status erases the markers of both
        /// sides, clears the lists and returns false.
        /// </summary>
        public bool MyPolyJig ()
        {
            bool ok = true;


            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Matrix3d ucs = ed.CurrentUserCoordinateSystem;
            PlineJig plineJig = new PlineJig(ucs);

            bool bAddVertex = true;
            bool bDeleteVertex = false;

            do
            {
                PromptResult res = ed.Drag(plineJig);

                bAddVertex = (res.Status == PromptStatus.OK);

                if (res.Status != PromptStatus.OK && res.Status != PromptStatus.None)
                {
                    ed.WriteMessage("\nOperation was cancelled by user!");
                    RemoveCircles(_firstSide);
                    RemoveCircles(_secondSide);
                    _firstSide.Clear();
                    _firstSideCircles.Clear();
                    _secondSide.Clear();
                    _secondSideCircles.Clear();
                    ok = false;
                    return ok;
                }
                if (bAddVertex) plineJig.AddLatestVertex();

                bDeleteVertex = (res.Status == PromptStatus.None);
                if (bDeleteVertex) plineJig.RemoveLastVertex();
            }
            while (bAddVertex && !bDeleteVertex);

            // The loop can only end here through Enter, which sets bDeleteVertex.
            if (bDeleteVertex)
            {
                Database db = doc.Database;
                using (Transaction acTrans = db.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl = acTrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                    // Open the Block table record Model space for write
                    BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    // The polyline is committed here so that the constructor can fetch it with
                    // EntLast as the newest entity.
                    acBlkTblRec.AppendEntity(plineJig.GetEntity());
                    acTrans.AddNewlyCreatedDBObject(plineJig.GetEntity(), true);

                    // Save the new object to the database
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
                ok = false;
                return ok;
            }
            return ok;


        } 
        /// <summary>
        /// Replaces the guide polyline with one polyline per marker pair. The jth-highest
        /// first-side marker is paired with the jth-highest second-side marker. Each new polyline
        /// starts at its first marker, follows the guide's interior vertices and ends at its second
        /// marker, and the guide is then erased in the same transaction.
        /// </summary>
        private void AddLightweightPolyline(ObjectId mainPlineId)
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl = acTrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                Polyline plineMain = (Polyline)acTrans.GetObject(mainPlineId, OpenMode.ForWrite);
                // SortCircles appends to the MyCircle lists, so those lists must be empty here;
                // the callers clear them after each run.
                SortCircles(acTrans);
                // With no marker on one side nothing can be paired, so only the guide is erased.
                if (_firstSideCircles.Count == 0 || _secondSideCircles.Count == 0)
                {
                    plineMain.Erase();
                    acTrans.Commit();
                    return;
                }
                // The main guide line is oriented so that it starts at the first side. Its start X
                // and end X are compared with the X of the topmost first-side marker, and when the
                // end is nearer the line is reversed before any vertex is read.
                Circle tmp = acTrans.GetObject(_firstSideCircles.ElementAt(0).ObjId, OpenMode.ForRead) as Circle;
                // Reversing changes the order of the guide's vertices, which the loops below read
                // by parameter.
                if (Math.Abs(plineMain.StartPoint.X - tmp.Center.X) > Math.Abs(plineMain.EndPoint.X - tmp.Center.X))
                {
                    PolylineReverse.ReversePolylineDirection(plineMain);
                }

                // Without break lines the count is that of the smaller side, so unmatched extra
                // markers get no polyline. With break lines it is that of the larger side: for
                // example, 3 first-side markers and 1 second-side marker give three polylines.
                int tmpCount = 0;
                if (_breakline_for_polyline == false)
                {
                    tmpCount = _firstSideCircles.Count > _secondSideCircles.Count == true ? _secondSideCircles.Count : _firstSideCircles.Count;
                }
                else
                {
                    tmpCount = _firstSideCircles.Count > _secondSideCircles.Count == true ? _firstSideCircles.Count : _secondSideCircles.Count;
                }

                if (_breakline_for_polyline == false)
                {
                    for (int j = 0; j < tmpCount; j++)
                    {
                        using (Polyline plineStructure = new Polyline())
                        {
                            Circle circ1 = acTrans.GetObject(_firstSideCircles.ElementAt(j).ObjId, OpenMode.ForRead) as Circle;
                            plineStructure.AddVertexAt(0, new Point2d(circ1.Center.X, circ1.Center.Y), 0, 0, 0);
                            Circle circ2 = acTrans.GetObject(_secondSideCircles.ElementAt(j).ObjId, OpenMode.ForRead) as Circle;
                            // Guide vertex i gives vertex i of the new polyline. The first
                            // interior vertex keeps the guide's X but takes the first marker's Y,
                            // the last interior vertex takes the second marker's Y, and the others
                            // are copied. A 4-vertex guide (EndParam 3) yields marker1, (p1.X,
                            // marker1.Y), (p2.X, marker2.Y), marker2. With 3 vertices the single
                            // interior vertex takes marker1's Y, and with 2 vertices the result is
                            // a straight line between the markers.
                            for (int i = 1; i < plineMain.EndParam; i++)
                            {
                                Point3d point1 = plineMain.GetPointAtParameter(i);
                                if (i == 1)
                                {
                                    plineStructure.AddVertexAt(i, new Point2d(point1.X, circ1.Center.Y), 0, 0, 0);
                                }
                                else if (i == (int)plineMain.EndParam - 1)
                                {
                                    plineStructure.AddVertexAt(i, new Point2d(point1.X, circ2.Center.Y), 0, 0, 0);

                                }
                                else
                                {
                                    plineStructure.AddVertexAt(i, new Point2d(point1.X, point1.Y), 0, 0, 0);
                                }

                            }
                            plineStructure.AddVertexAt((int)plineMain.EndParam, new Point2d(circ2.Center.X, circ2.Center.Y), 0, 0, 0);
                            // Each cable polyline goes on the layer of its first-side marker,
                            // which DrawCircle took from the connector line's layer.
                            plineStructure.Layer = circ1.Layer;
                            acBlkTblRec.AppendEntity(plineStructure);
                            acTrans.AddNewlyCreatedDBObject(plineStructure, true);
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < tmpCount; j++)
                    {
                        using (Polyline plineStructure = new Polyline())
                        {
                            // ElementAt throws once j passes the end of the shorter side. The
                            // catch then reuses that side's topmost marker, so the surplus markers
                            // on the longer side all connect to it.
                            Circle circ1 = new Circle();
                            try
                            {
                                circ1 = acTrans.GetObject(_firstSideCircles.ElementAt(j).ObjId, OpenMode.ForRead) as Circle;
                            }
                            catch (System.Exception)
                            {
                                circ1 = acTrans.GetObject(_firstSideCircles.ElementAt(0).ObjId, OpenMode.ForRead) as Circle;
                            }
                            plineStructure.AddVertexAt(0, new Point2d(circ1.Center.X, circ1.Center.Y), 0, 0, 0);

                            Circle circ2 = new Circle();
                            try
                            {
                                circ2 = acTrans.GetObject(_secondSideCircles.ElementAt(j).ObjId, OpenMode.ForRead) as Circle;
                            }
                            catch (System.Exception)
                            {
                                circ2 = acTrans.GetObject(_secondSideCircles.ElementAt(0).ObjId, OpenMode.ForRead) as Circle;
                            }

                            for (int i = 1; i < plineMain.EndParam; i++)
                            {
                                Point3d point1 = plineMain.GetPointAtParameter(i);
                                if (i == 1)
                                {
                                    plineStructure.AddVertexAt(i, new Point2d(point1.X, circ1.Center.Y), 0, 0, 0);
                                }
                                else if (i == (int)plineMain.EndParam - 1)
                                {
                                    plineStructure.AddVertexAt(i, new Point2d(point1.X, circ2.Center.Y), 0, 0, 0);

                                }
                                else
                                {
                                    plineStructure.AddVertexAt(i, new Point2d(point1.X, point1.Y), 0, 0, 0);
                                }

                            }
                            plineStructure.AddVertexAt((int)plineMain.EndParam, new Point2d(circ2.Center.X, circ2.Center.Y), 0, 0, 0);
                            plineStructure.Layer = circ1.Layer;
                            acBlkTblRec.AppendEntity(plineStructure);
                            acTrans.AddNewlyCreatedDBObject(plineStructure, true);
                        }
                    }
                }
                // The guide is erased in the same transaction as the new polylines are added, so
                // both changes are committed together.
                plineMain.Erase();
                plineMain.Dispose();
                acTrans.Commit();
            }
        }
        /// <summary>
        /// Erases each listed circle in one open-close transaction. The first id that fails to open
        /// or erase shows a message and stops the loop, but circles erased before it are still
        /// committed. The list itself is left unchanged, and the callers clear it afterwards.
        /// </summary>
        private void RemoveCircles(List<ObjectId> circles)
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;

            using (Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId id in circles)
                {
                    try
                    {
                        Circle circ = tr.GetObject(id, OpenMode.ForWrite) as Circle;
                        circ.Erase();
                    }
                    catch (System.Exception)
                    {
                        System.Windows.MessageBox.Show("Incorrect selection. Operation stopped");
                        break;
                    }


                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Returns the point on line ln where its marker belongs for the given block kind, or the
        /// origin when no rule fits.
        /// </summary>
        private Point3d FindIntersection(DBObjectCollection dbCol, Line ln, string type)
        {
            if (type == "Device")
            {
                // Device: the first exploded line that meets ln at exactly one point lying on one
                // of ln's ends decides the result, and the opposite, free end is returned. For
                // example, a line (0,0)-(6,0) met only at (0,0) yields (6,0).
                foreach (Entity ent in dbCol)
                {
                    if (ent is Line)
                    {
                        Line ln_dev = (Line)ent;
                        Point3dCollection p3Col = new Point3dCollection();
                        ln.IntersectWith(ln_dev, Intersect.OnBothOperands, p3Col, IntPtr.Zero, IntPtr.Zero);


                        if (p3Col.Count == 1)
                        {
                            if (p3Col[0] == ln.StartPoint)
                            {
                                return ln.EndPoint;
                            }
                            else if (p3Col[0] == ln.EndPoint)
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
            else if (type == "Panel")
            {
                // Panel: the intersections of ln with every exploded line, ln included, are
                // totalled and checked against the layout size. In 22- or 13-entity panels a total
                // of 1 puts the marker at ln's end point. In 20-entity panels a total of 2 puts it
                // at ln's start X and the mean of its Y values, so (5,0)-(5,10) gives (5,5,0).
                int count = 0;
                foreach (Entity ent in dbCol)
                {
                    if (ent is Line)
                    {
                        Line ln_panel = (Line)ent;
                        Point3dCollection p3Col = new Point3dCollection();
                        ln.IntersectWith(ln_panel, Intersect.OnBothOperands, p3Col, IntPtr.Zero, IntPtr.Zero);
                        count += p3Col.Count;
                    }
                }
                if (dbCol.Count == 22 || dbCol.Count == 13)
                {
                    if (count == 1)
                    {
                        return new Point3d(ln.EndPoint.X, ln.EndPoint.Y, 0);
                    }
                }
                if (dbCol.Count == 20)
                {
                    if (count == 2)
                    {
                        return new Point3d(ln.StartPoint.X, (ln.StartPoint.Y + ln.EndPoint.Y) / 2, 0);
                    }
                }
            }
            else if (type == "BreakLine")
            {
                // BreakLine: if the block has any line, the marker goes at ln's end point.
                foreach (Entity ent in dbCol)
                {
                    if (ent is Line)
                    {
                        return ln.EndPoint;
                    }

                }

            }
            // This is (0,0,0) when no rule matched, and callers still test it against the
            // selection extents.
            return new Point3d();
        }
        /// <summary>
        /// Keeps the exploded lines that may carry a marker, using exact coordinate equality. For
        /// panels that explode into 20 entities only vertical lines (equal X at both ends) are
        /// kept, and for devices only horizontal ones (equal Y). Other block kinds keep every line,
        /// and non-line entities are dropped.
        /// </summary>
        private List<Line> SortCollection(DBObjectCollection dbObjCol)
        {
            List<Line> lines = new List<Line>();

            foreach (Entity ent in dbObjCol)
            {
                if (ent is Line)
                {
                    Line ln = (Line)ent;
                    if (_panel)
                    {
                        if (dbObjCol.Count == 20)
                        {
                            if (ln.StartPoint.X != ln.EndPoint.X)
                            {
                                continue;
                            }
                        }
                        
                    }
                    if (_device)
                    {
                        if (ln.StartPoint.Y != ln.EndPoint.Y)
                        {
                            continue;
                        }
                    }
                    lines.Add(ln);
                }
            }           
            return lines;
        }
        /// <summary>
        /// Builds the MyCircle lists from the side id lists and orders each list by descending Y.
        /// Index 0 is then the topmost marker, and equal ranks on the two sides form a pair.
        /// </summary>
        private void SortCircles(Transaction tr)
        {
            foreach (ObjectId id in _firstSide)
            {
                // A first-side id that no longer opens as a Circle is skipped.
                try
                {
                    Circle circ = tr.GetObject(id, OpenMode.ForRead) as Circle;
                    MyCircle a = new MyCircle();
                    a.Center = circ.Center;
                    a.ObjId = circ.ObjectId;
                    _firstSideCircles.Add(a);
                }
                catch
                {
                    continue;
                }
            }
            foreach (ObjectId id in _secondSide)
            {
                Circle circ = tr.GetObject(id, OpenMode.ForRead) as Circle;
                MyCircle b = new MyCircle();
                b.Center = circ.Center;
                b.ObjId = circ.ObjectId;
                _secondSideCircles.Add(b);
            }


            // OrderByDescending is a stable sort, so markers with equal Y keep the order in which
            // they were drawn.
            _firstSideCircles = _firstSideCircles.
                OrderByDescending(x => x.Center.Y).
                ToList();
            _secondSideCircles = _secondSideCircles.
                OrderByDescending(x => x.Center.Y).
                ToList();
        }
        /// <summary>
        /// Holds a marker's centre and id so that markers can be sorted by position without
        /// reopening the circles.
        /// </summary>
        private class MyCircle
        {
            public Point3d Center { get; set; }
            public ObjectId ObjId { get; set; }
            public string Layer { get; set; }
        }

 
    }
}
