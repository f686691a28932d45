/*
 * Runs an interactive BricsCAD command that labels cables between two sets of connector blocks. A
 * dialog supplies a label prefix, start number and suffix. The user then frames blocks for the
 * output side and then the input side, and Main marks each qualifying stub with a small coloured
 * circle. Framing an already marked stub erases its marker instead. The markers on each side are
 * sorted top to bottom and paired by index, and each pair gets arrow polylines and MText labels
 * that carry xdata about both connectors. The _panel and _device flags are set per block by
 * CheckType and read by SortCollection, CheckExistedCircles and CheckPlaceForCircle, while each
 * marker list and its block list must stay in step index by index.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using ZenraRia.RectangleJig;

namespace ZenraRia
{
    
    /// <summary>
    /// The whole workflow runs inside the constructor, so creating an instance runs the command
    /// once against the active document, from start to end.
    /// </summary>
    class ARR
    {
        /// <summary>
        /// Corners of the most recent rectangle framed in Main; both the crossing selection and the
        /// extents test for new markers use them.
        /// </summary>
        private Point3d _firstPoint;
        private Point3d _secondPoint;


        /// <summary>
        /// Classification of the block reference being scanned, set by CheckType from its attribute
        /// tags and reset to false by Main before each block; a block can set both.
        /// </summary>
        private bool _panel = false;
        private bool _device = false;

        /// <summary>
        /// Marker circle ids per side; _firstSideBR and _secondSideBR hold, at the same index, the
        /// block reference each marker was found on, which SortCircles relies on when it pairs
        /// them.
        /// </summary>
        private List<ObjectId> _firstSide = new List<ObjectId>();
        private List<ObjectId> _secondSide = new List<ObjectId>();
        private List<ObjectId> _firstSideBR = new List<ObjectId>();
        private List<ObjectId> _secondSideBR = new List<ObjectId>();

        private List<MyCircle> _firstSideCircles = new List<MyCircle>();
        private List<MyCircle> _secondSideCircles = new List<MyCircle>();
        /// <summary>
        /// Filled by SortCircles with one entry per marker (circle id, centre and owning block) and
        /// sorted by descending Y, so entry i of each list forms cable i.
        /// </summary>
        private List<AllObjectIds> _allObjectsFirst = new List<AllObjectIds>();
        private List<AllObjectIds> _allObjectsSecond = new List<AllObjectIds>();
        
        /// <summary>
        /// Id of the block reference Main is currently scanning.
        /// </summary>
        private ObjectId _brId = new ObjectId();
        /// <summary>
        /// Horizontal probe distance for the inside test: for a marker centred at X=100 the point
        /// (110, Y) is checked against the block's extents.
        /// </summary>
        private int _blockWidth = 10;


        /// <summary>
        /// Collects the label parts, gathers markers for both sides, checks the label range against
        /// existing labels, draws the labels for each pair, then erases every marker; any early
        /// return leaves the drawing without new labels.
        /// </summary>
        public ARR()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            // With no active document the command does nothing.
            if (acDoc == null)
                return;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            // The editor's current UCS matrix is what Main receives as its ucs2wcs parameter; its
            // inverse is computed but not passed on.
            Matrix3d wcs2ucs = ed.CurrentUserCoordinateSystem;
            Matrix3d ucs2wcs = ed.CurrentUserCoordinateSystem.Inverse();

            MarkingProperties markProp = new MarkingProperties();
            // The dialog is modal, so the three values below are read only after it closes.
            markProp.ShowDialog();

            string FirstPart = markProp.ReturnFirstPart();
            // The start number is held as a double because the loop adds the pair index to it,
            // e.g. 7 + 2 gives 9.
            double StartNumber = Convert.ToDouble(markProp.ReturnStartNumber());
            string Suffix = markProp.ReturnSuffix();

            // A null prefix is taken to mean the dialog gave no result, so the command stops
            // before any selection starts.
            if (FirstPart == null)
                return;

            // First-side markers are drawn with RGB(0,255,255) and second-side markers with
            // RGB(255,0,255). Main returns false after a cancel or an empty selection, and in both
            // cases it has already erased the markers.
            bool firstSideChosen = Main(acDoc, acCurDb, ed, wcs2ucs, 0, 255, _firstSide, _firstSideBR, "\nChoose OUTPUTs connectors");
            if (!firstSideChosen)
                return;

            bool secondSideChosen = Main(acDoc, acCurDb, ed, wcs2ucs, 255, 0, _secondSide, _secondSideBR, "\nChoose INPUTs connectors");
            if (!secondSideChosen)
                return;
            // One open-close transaction covers sorting, the duplicate check, all labels and the
            // final cleanup.
            using (Transaction acTrans = acDoc.TransactionManager.StartOpenCloseTransaction())
            {
                BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                // Builds and sorts _allObjectsFirst and _allObjectsSecond, which the loop below
                // indexes.
                SortCircles(acTrans);

                // Only as many cables as the smaller side has markers: 5 outputs and 3 inputs give
                // 3 cables, and the 2 unpaired output markers are simply erased at the end.
                int count = _firstSide.Count > _secondSide.Count ? _secondSide.Count : _firstSide.Count;
                // GetDuplicates returns a non-empty list of clashing labels when any label in the
                // planned range already exists.
                string duplicates = StaticGeometry.GetDuplicates(FirstPart, StartNumber, Suffix, count);

                // On a clash the markers are erased and the lists cleared before the commit, so no
                // label is drawn at all.
                if (duplicates != "")
                {
                    System.Windows.MessageBox.Show($"Cable Labels {duplicates} already exist(s). Operation stopped"); 
                    RemoveCircles(_firstSide);
                    RemoveCircles(_secondSide);
                    _firstSide.Clear();
                    _firstSideBR.Clear();
                    _firstSideCircles.Clear();
                    _secondSide.Clear();
                    _secondSideBR.Clear();
                    _secondSideCircles.Clear();
                    acTrans.Commit();
                    return;
                }
                // Pair i joins the i-th highest marker on the first side with the i-th highest on
                // the second side.
                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        BlockReference firstPointBlock = acTrans.GetObject(_allObjectsFirst.ElementAt(i).BR, OpenMode.ForRead) as BlockReference;
                        Circle firstPointCircle = acTrans.GetObject(_allObjectsFirst.ElementAt(i).ObjId, OpenMode.ForRead) as Circle;
                        BlockReference secondPointBlock = acTrans.GetObject(_allObjectsSecond.ElementAt(i).BR, OpenMode.ForRead) as BlockReference;
                        Circle secondPointCircle = acTrans.GetObject(_allObjectsSecond.ElementAt(i).ObjId, OpenMode.ForRead) as Circle;

                        // True when the probe point to the right of the marker lies within the
                        // block's extents, i.e. the block continues to the right; such a marker
                        // then gets an IN arrow drawn 25 units to the left and its text at X-13.
                        // Otherwise it gets an OUT arrow to the right and its text at X+5.
                        bool IsFirstPointBlockInside = StaticGeometry.IsPointInsideExtends3d(new Point3d(firstPointCircle.Center.X + _blockWidth, firstPointCircle.Center.Y, 0), firstPointBlock.GeometricExtents);
                        bool IsSecondPointBlockInside = StaticGeometry.IsPointInsideExtends3d(new Point3d(secondPointCircle.Center.X + _blockWidth, secondPointCircle.Center.Y, 0), secondPointBlock.GeometricExtents);

                        // Pads numbers below 10 with one leading zero: 7 gives "07" and 12 gives
                        // "12". The full label is the prefix, this mark and the suffix.
                        string cableMark = (StartNumber + i) > 9 ? $"{(StartNumber + i).ToString()}" : $"0{(StartNumber + i).ToString()}";

                        // Each of the four inside/outside combinations fixes the arrow side and
                        // the mirror flag for both ends. Here both are IN, with the first end
                        // mirrored and the second end not.
                        if (IsFirstPointBlockInside && IsSecondPointBlockInside)
                        {
                            CreateArrow(firstPointCircle.Center, acTrans, acCurDb, "IN", true, $"{FirstPart}{cableMark}{Suffix}");
                            ObjectId mtext1Id = StaticGeometry.AddMText(new Point3d(firstPointCircle.Center.X - 13, firstPointCircle.Center.Y + 2, 0), $"{FirstPart}{cableMark}{Suffix}", acTrans, acBlkTblRec);
                            ConnectorInfo point1Info = StaticGeometry.GetConnectorInfo(firstPointBlock, firstPointCircle.Center);

                            CreateArrow(secondPointCircle.Center, acTrans, acCurDb, "IN", false, $"{FirstPart}{cableMark}{Suffix}");
                            ObjectId mtext2Id = StaticGeometry.AddMText(new Point3d(secondPointCircle.Center.X - 13, secondPointCircle.Center.Y + 2, 0), $"{FirstPart}{cableMark}{Suffix}", acTrans, acBlkTblRec);
                            ConnectorInfo point2Info = StaticGeometry.GetConnectorInfo(secondPointBlock, secondPointCircle.Center);

                            xDataClass xFirstClass = new xDataClass();
                            // Pipe-separated connector record (Sysname, Connector, Description, an
                            // empty field, Location, Model). Both labels receive both records, so
                            // either label identifies the cable's two ends.
                            string point1InfoString = $"{point1Info.Sysname}|{point1Info.Connector}|{point1Info.Description}||{point1Info.Location}|{point1Info.Model}";
                            string point2InfoString = $"{point2Info.Sysname}|{point2Info.Connector}|{point2Info.Description}||{point2Info.Location}|{point2Info.Model}";
                            xFirstClass.AttachXDataToSelectionSetObjects($"{FirstPart}{cableMark}{Suffix}", point1InfoString, point2InfoString, mtext1Id);
                            xFirstClass.AttachXDataToSelectionSetObjects($"{FirstPart}{cableMark}{Suffix}", point1InfoString, point2InfoString, mtext2Id);
                        }
                        else if (!IsFirstPointBlockInside && !IsSecondPointBlockInside)
                        {
                            CreateArrow(firstPointCircle.Center, acTrans, acCurDb, "OUT", false, $"{FirstPart}{cableMark}{Suffix}");
                            ObjectId mtext1Id = StaticGeometry.AddMText(new Point3d(firstPointCircle.Center.X + 5, firstPointCircle.Center.Y + 2, 0), $"{FirstPart}{cableMark}{Suffix}", acTrans, acBlkTblRec);
                            ConnectorInfo point1Info = StaticGeometry.GetConnectorInfo(firstPointBlock, firstPointCircle.Center);

                            CreateArrow(secondPointCircle.Center, acTrans, acCurDb, "OUT", true, $"{FirstPart}{cableMark}{Suffix}");
                            ObjectId mtext2Id = StaticGeometry.AddMText(new Point3d(secondPointCircle.Center.X + 5, secondPointCircle.Center.Y + 2, 0), $"{FirstPart}{cableMark}{Suffix}", acTrans, acBlkTblRec);
                            ConnectorInfo point2Info = StaticGeometry.GetConnectorInfo(secondPointBlock, secondPointCircle.Center);

                            xDataClass xSecondClass = new xDataClass();
                            string point1InfoString = $"{point1Info.Sysname}|{point1Info.Connector}|{point1Info.Description}||{point1Info.Location}|{point1Info.Model}";
                            string point2InfoString = $"{point2Info.Sysname}|{point2Info.Connector}|{point2Info.Description}||{point2Info.Location}|{point2Info.Model}";
                            xSecondClass.AttachXDataToSelectionSetObjects($"{FirstPart}{cableMark}{Suffix}", point1InfoString, point2InfoString, mtext1Id);
                            xSecondClass.AttachXDataToSelectionSetObjects($"{FirstPart}{cableMark}{Suffix}", point1InfoString, point2InfoString, mtext2Id);
                        }
                        else if (IsFirstPointBlockInside && !IsSecondPointBlockInside)
                        {
                            CreateArrow(firstPointCircle.Center, acTrans, acCurDb, "IN", true, $"{FirstPart}{cableMark}{Suffix}");
                            ObjectId mtext1Id = StaticGeometry.AddMText(new Point3d(firstPointCircle.Center.X - 13, firstPointCircle.Center.Y + 2, 0), $"{FirstPart}{cableMark}{Suffix}", acTrans, acBlkTblRec);
                            ConnectorInfo point1Info = StaticGeometry.GetConnectorInfo(firstPointBlock, firstPointCircle.Center);

                            CreateArrow(secondPointCircle.Center, acTrans, acCurDb, "OUT", true, $"{FirstPart}{cableMark}{Suffix}");
                            ObjectId mtext2Id = StaticGeometry.AddMText(new Point3d(secondPointCircle.Center.X + 5, secondPointCircle.Center.Y + 2, 0), $"{FirstPart}{cableMark}{Suffix}", acTrans, acBlkTblRec);
                            ConnectorInfo point2Info = StaticGeometry.GetConnectorInfo(secondPointBlock, secondPointCircle.Center);

                            xDataClass xThirdClass = new xDataClass();
                            string point1InfoString = $"{point1Info.Sysname}|{point1Info.Connector}|{point1Info.Description}||{point1Info.Location}|{point1Info.Model}";
                            string point2InfoString = $"{point2Info.Sysname}|{point2Info.Connector}|{point2Info.Description}||{point2Info.Location}|{point2Info.Model}";
                            xThirdClass.AttachXDataToSelectionSetObjects($"{FirstPart}{cableMark}{Suffix}", point1InfoString, point2InfoString, mtext1Id);
                            xThirdClass.AttachXDataToSelectionSetObjects($"{FirstPart}{cableMark}{Suffix}", point1InfoString, point2InfoString, mtext2Id);
                        }
                        else
                        {
                            CreateArrow(firstPointCircle.Center, acTrans, acCurDb, "OUT", false, $"{FirstPart}{cableMark}{Suffix}");
                            ObjectId mtext1Id = StaticGeometry.AddMText(new Point3d(firstPointCircle.Center.X + 5, firstPointCircle.Center.Y + 2, 0), $"{FirstPart}{cableMark}{Suffix}", acTrans, acBlkTblRec);
                            ConnectorInfo point1Info = StaticGeometry.GetConnectorInfo(firstPointBlock, firstPointCircle.Center);

                            CreateArrow(secondPointCircle.Center, acTrans, acCurDb, "IN", false, $"{FirstPart}{cableMark}{Suffix}");
                            ObjectId mtext2Id = StaticGeometry.AddMText(new Point3d(secondPointCircle.Center.X - 13, secondPointCircle.Center.Y + 2, 0), $"{FirstPart}{cableMark}{Suffix}", acTrans, acBlkTblRec);
                            ConnectorInfo point2Info = StaticGeometry.GetConnectorInfo(secondPointBlock, secondPointCircle.Center);

                            xDataClass xFourthClass = new xDataClass();
                            string point1InfoString = $"{point1Info.Sysname}|{point1Info.Connector}|{point1Info.Description}||{point1Info.Location}|{point1Info.Model}";
                            string point2InfoString = $"{point2Info.Sysname}|{point2Info.Connector}|{point2Info.Description}||{point2Info.Location}|{point2Info.Model}";
                            xFourthClass.AttachXDataToSelectionSetObjects($"{FirstPart}{cableMark}{Suffix}", point1InfoString, point2InfoString, mtext1Id);
                            xFourthClass.AttachXDataToSelectionSetObjects($"{FirstPart}{cableMark}{Suffix}", point1InfoString, point2InfoString, mtext2Id);
                        }
                    }
                    catch (Exception)
                    {
                        break;
                    }                    
                }
                // The markers only served selection, so they are erased once the labels exist.
                // RemoveCircles does this in its own transaction.
                RemoveCircles(_firstSide);
                RemoveCircles(_secondSide);
                _firstSide.Clear();
                _firstSideBR.Clear();
                _firstSideCircles.Clear();
                _secondSide.Clear();
                _secondSideBR.Clear();
                _secondSideCircles.Clear();
                _allObjectsFirst.Clear();
                _allObjectsSecond.Clear();
                acTrans.Commit();
            }
        }

        /// <summary>
        /// Draws one open eight-vertex polyline: a straight lead from the marker centre to finishP,
        /// 25 units along X, ending in a chevron head of width s=1.5, depth hs=1.6 and half-height
        /// hh=1.6. OUT leads run to +X and IN leads run to -X. For an OUT lead from (0,0) without
        /// mirroring, the vertices are (0,0), (25,0), (23.4,-1.6), (24.9,-1.6), (26.5,0),
        /// (24.9,1.6), (23.4,1.6), (25,0), so the tip points away from the marker. Mirroring moves
        /// the tip back to 23.4, so the head points toward the marker.
        /// </summary>
        private void CreateArrow(Point3d closestPoint, Transaction tr, Database db, string side, bool mirror, string cableNumber)
        {
            double s = 1.5;
            double hs = 1.6;
            double hh = 1.6;

            BlockTable acBlkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            // Any side string other than "OUT" takes the IN branch.
            if (side == "OUT")
            {
                Point3d finishP = new Point3d(closestPoint.X + 25, closestPoint.Y, 0);
                Point3d startP = new Point3d(closestPoint.X + 10, closestPoint.Y, 0);
                using (Polyline myPolyLine = new Polyline())
                {
                    // The mirrored OUT head starts 1.6 short of finishP, and its tip points back
                    // toward the marker.
                    if (mirror == true)
                    {
                        myPolyLine.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(1, new Point2d(finishP.X - hs, finishP.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(2, new Point2d(finishP.X, finishP.Y - hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(3, new Point2d(finishP.X + s, finishP.Y - hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(4, new Point2d(finishP.X + s - hs, finishP.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(5, new Point2d(finishP.X + s, finishP.Y + hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(6, new Point2d(finishP.X, finishP.Y + hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(7, new Point2d(finishP.X - hs, finishP.Y), 0, 0, 0);
                    }
                    else
                    {
                        myPolyLine.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(1, new Point2d(finishP.X, finishP.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(2, new Point2d(finishP.X - hs, finishP.Y - hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(3, new Point2d(finishP.X + s - hs, finishP.Y - hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(4, new Point2d(finishP.X + s, finishP.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(5, new Point2d(finishP.X + s - hs, finishP.Y + hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(6, new Point2d(finishP.X - hs, finishP.Y + hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(7, new Point2d(finishP.X, finishP.Y), 0, 0, 0);
                    }
                    // The polyline is appended and registered before its ObjectId is used, because
                    // the xdata is attached through that id.
                    acBlkTblRec.AppendEntity(myPolyLine);
                    tr.AddNewlyCreatedDBObject(myPolyLine, true);
                    xDataClass xPoly = new xDataClass();
                    xPoly.AttachXDataToSelectionSetObjects(cableNumber, myPolyLine.ObjectId);
                }

            }
            else
            {
                Point3d finishP = new Point3d(closestPoint.X - 25, closestPoint.Y, 0);
                Point3d startP = new Point3d(closestPoint.X - 10, closestPoint.Y, 0);
                using (Polyline myPolyLine = new Polyline())
                {
                    // For IN leads the roles are swapped: the mirrored head's tip is at
                    // finishP.X-1.5, pointing away from the marker, and the unmirrored tip sits at
                    // finishP.X+1.6, pointing toward it.
                    if (mirror == true)
                    {
                        myPolyLine.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(1, new Point2d(finishP.X, finishP.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(2, new Point2d(finishP.X + hs, finishP.Y - hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(3, new Point2d(finishP.X - s + hs, finishP.Y - hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(4, new Point2d(finishP.X - s, finishP.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(5, new Point2d(finishP.X - s + hs, finishP.Y + hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(6, new Point2d(finishP.X + hs, finishP.Y + hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(7, new Point2d(finishP.X, finishP.Y), 0, 0, 0);
                    }
                    else
                    {
                        myPolyLine.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(1, new Point2d(finishP.X + hs, finishP.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(2, new Point2d(finishP.X, finishP.Y - hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(3, new Point2d(finishP.X - s, finishP.Y - hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(4, new Point2d(finishP.X - s + hs, finishP.Y), 0, 0, 0);
                        myPolyLine.AddVertexAt(5, new Point2d(finishP.X - s, finishP.Y + hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(6, new Point2d(finishP.X, finishP.Y + hh), 0, 0, 0);
                        myPolyLine.AddVertexAt(7, new Point2d(finishP.X + hs, finishP.Y), 0, 0, 0);
                    }
                    acBlkTblRec.AppendEntity(myPolyLine);
                    tr.AddNewlyCreatedDBObject(myPolyLine, true);
                    xDataClass xPoly = new xDataClass();
                    xPoly.AttachXDataToSelectionSetObjects(cableNumber, myPolyLine.ObjectId);
                }
            }
        }

        /// <summary>
        /// Explodes the block and keeps the lines whose length, rounded to two decimals, equals 6
        /// times the block's X scale (for example 3 at scale 0.5). It returns the end point of the
        /// line whose start point is nearest the given point. When no line matches, ElementAt(0)
        /// throws.
        /// </summary>
        private Point3d GetClosestConnector(Database db, Transaction tr, Point3d closestPoint, ObjectId brId, Matrix3d ucs2wcs)
        {
            BlockTable acBlkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            BlockReference br = tr.GetObject(brId, OpenMode.ForWrite) as BlockReference;
            DBObjectCollection dbObjCol = new DBObjectCollection();
            
            br.Explode(dbObjCol);

            Scale3d scales = br.ScaleFactors;

            double CircleSize = 6 * scales.X; 

            List<MyLine> LineArr = new List<MyLine>();

            foreach (Entity ent in dbObjCol)
            {
                if (ent is Line)
                {
                    Line ln = (Line)ent;
                    if (Math.Round(ln.Length, 2) == Math.Round(CircleSize, 2))
                    {
                        MyLine myLn = new MyLine();
                        myLn.LN = ln;
                        myLn.Distance = ln.StartPoint.DistanceTo(closestPoint);
                        LineArr.Add(myLn);
                    }                    
                }
            }
            LineArr = LineArr.OrderBy(x => x.Distance).ToList();
            Point3d closest = LineArr.ElementAt(0).LN.EndPoint;
            return closest;
        }

        /// <summary>
        /// Adds a radius-2 marker at the given centre, coloured RGB(Red, Green, 255). The marker
        /// goes on the layer named by the stub's layer up to its first underscore, so "A_B" gives
        /// "A", and a name without an underscore is used whole. The caller appends the block id to
        /// the matching block list right after this call, which keeps the two lists parallel.
        /// </summary>
        private void DrawCircle(Point3d center, byte Red, byte Green, Transaction tr, BlockTableRecord ms, List<ObjectId> list, Line ln)
        {
            using (Circle acaCir = new Circle())
            {
                acaCir.Center = center;
                acaCir.Radius = 2;
                acaCir.Color = Color.FromRgb(Red, Green, 255);
                acaCir.Layer = ln.Layer.Split('_').ElementAt(0);
                ms.AppendEntity(acaCir);
                tr.AddNewlyCreatedDBObject(acaCir, true);
                list.Add(acaCir.ObjectId);
            }
        }

        /// <summary>
        /// Sets the flags only to true, for exact, case-sensitive tag matches, so the caller must
        /// reset them for each block.
        /// </summary>
        private void CheckType(BlockReference br, Transaction tr)
        {
            AttributeCollection attCol = br.AttributeCollection;
            foreach (ObjectId id in attCol)
            {
                AttributeReference obj = tr.GetObject(id, OpenMode.ForRead) as AttributeReference;
                if (obj.Tag == "SYSNAME")
                {
                    _device = true;
                }

                if (obj.Tag == "PATCHNAME" || obj.Tag == "TERMNAME")
                {
                    _panel = true;
                }
            }
        }

        /// <summary>
        /// Toggles a marker off: when a circle in the same crossing selection sits at this stub's
        /// marker position, that circle is erased and removed from the marker list and its block
        /// list. In that case the method returns false, so Main places no new marker. Only the
        /// first match is handled, and an exception ends the search early.
        /// </summary>
        private Boolean CheckExistedCircles(SelectionSet selected, Transaction tr, Line ln, Matrix3d ucs2wcs, List<ObjectId> list)
        {
            bool noExistingMarker = true;
            if (_device)
            {
                foreach (SelectedObject so in selected)
                {
                    // A marker erased for an earlier stub of this block is passed over.
                    if (so.ObjectId.IsErased) continue;
                    try
                    {
                        Entity entity = tr.GetObject(so.ObjectId, OpenMode.ForRead) as Entity;
                        if (entity is Circle)
                        {
                            Circle existedCircle = (Circle)entity;
                            // Device markers may sit at either end of the stub, so both ends are
                            // compared with the circle's centre after the transform.
                            if ((ln.EndPoint.TransformBy(ucs2wcs) == existedCircle.Center) || (ln.StartPoint.TransformBy(ucs2wcs) == existedCircle.Center))
                            {
                                existedCircle.UpgradeOpen();
                                existedCircle.Erase();
                                // The matching block entry in listBR goes too, keeping the lists
                                // parallel.
                                int index = list.IndexOf(existedCircle.ObjectId);
                                // The list is compared by reference to choose which block list to
                                // trim, so list must be one of the two side fields.
                                if (index >= 0) (list == _firstSide ? _firstSideBR : _secondSideBR).RemoveAt(index);
                                list.Remove(existedCircle.ObjectId);
                                noExistingMarker = false;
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

            if (_panel)
            {
                foreach (SelectedObject so in selected)
                {
                    // A marker erased for an earlier stub of this block is passed over.
                    if (so.ObjectId.IsErased) continue;
                    try
                    {
                        Entity entity = tr.GetObject(so.ObjectId, OpenMode.ForRead) as Entity;
                        if (entity is Circle)
                        {
                            Circle existedCircle = (Circle)entity;
                            // Panel markers sit at the midpoint of a vertical stub: for a stub
                            // from (10,0) to (10,4) this gives (10,2), matching FindIntersection.
                            Point3d center = new Point3d(ln.StartPoint.X, (ln.StartPoint.Y + ln.EndPoint.Y) / 2, 0);
                            if (center.TransformBy(ucs2wcs) == existedCircle.Center)
                            {
                                existedCircle.UpgradeOpen();
                                existedCircle.Erase();
                                int index = list.IndexOf(existedCircle.ObjectId);
                                if (index >= 0) (list == _firstSide ? _firstSideBR : _secondSideBR).RemoveAt(index);
                                list.Remove(existedCircle.ObjectId);
                                noExistingMarker = false;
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
            return noExistingMarker;
        }

        /// <summary>
        /// Places a marker when the stub qualifies for the block's type; a block that has both tag
        /// kinds runs both checks.
        /// </summary>
        private void CheckPlaceForCircle(Line ln, Matrix3d ucs2wcs, Extents3d ext, Transaction tr, BlockTableRecord ms, byte Red, byte Green, List<ObjectId> list, List<ObjectId> listBR, BlockReference br, DBObjectCollection dbObjCol)
        {
            Scale3d scales = br.ScaleFactors;
            double CircleSize = 6 * scales.X;
            if (_device)
            {
                // A device stub qualifies when the end that FindIntersection returns lies within
                // the framed rectangle and its length is 6 times the X scale, compared at two
                // decimals (5.999 rounds to 6.00 and passes at scale 1). The marker then goes on
                // the stub's EndPoint.
                if ((StaticGeometry.IsPointInsideExtends3d(FindIntersection(dbObjCol, ln, "Device").TransformBy(ucs2wcs), ext)) && (Math.Round(ln.Length, 2) == Math.Round(CircleSize, 2)))
                {
                    DrawCircle(ln.EndPoint.TransformBy(ucs2wcs), Red, Green, tr, ms, list, ln);
                    listBR.Add(br.ObjectId);
                }
            }
            if (_panel)
            {
                // For panels, FindIntersection returns the stub's midpoint only when the stub
                // crosses the exploded lines at exactly two points in total; otherwise it returns
                // the origin.
                Point3d intersect = FindIntersection(dbObjCol, ln, "Panel");
                if (StaticGeometry.IsPointInsideExtends3d(intersect.TransformBy(ucs2wcs), ext))
                {
                    DrawCircle(intersect.TransformBy(ucs2wcs), Red, Green, tr, ms, list, ln);
                    listBR.Add(br.ObjectId);
                }
            }
        }

        /// <summary>
        /// Repeats rectangle framing until the user finishes or cancels, and returns true only when
        /// finished ("None"). Each frame is processed and committed in its own transaction, so
        /// markers appear before the next prompt. A cancel or an empty selection erases the markers
        /// of both sides, not just the side being chosen.
        /// </summary>
        private Boolean Main(Document acDoc, Database acCurDb,Editor ed, Matrix3d ucs2wcs, byte Red, byte Green, List<ObjectId> list, List<ObjectId> listBR, string message)
        {
            bool framingFinished = false;
            while (true)
            {
                RectangleDraw rectangle = new RectangleDraw();
                // SelectRectangle reports its result as a string; any value other than "Cancel" or
                // "None" is followed by reading the two corners.
                string resultSelect = rectangle.SelectRectangle(message);
                if (resultSelect == "Cancel")
                {
                    RemoveCircles(_firstSide);
                    RemoveCircles(_secondSide);
                    _firstSide.Clear();
                    _firstSideBR.Clear();
                    _firstSideCircles.Clear();
                    _secondSide.Clear();
                    _secondSideBR.Clear();
                    _secondSideCircles.Clear();
                    _allObjectsFirst.Clear();
                    _allObjectsSecond.Clear();
                    break;
                }

                if (resultSelect == "None")
                {
                    framingFinished = true;
                    break;
                }

                _firstPoint = rectangle.GetFirstPoint();
                _secondPoint = rectangle.GetSecondPoint();

                PromptSelectionOptions pso = new PromptSelectionOptions();
                // A crossing window also picks up marker circles already drawn, which is what lets
                // CheckExistedCircles find them for toggling.
                PromptSelectionResult psr = ed.SelectCrossingWindow(_firstPoint, _secondPoint);
                SelectionSet ss = psr.Value;

                if (ss == null || psr.Status == PromptStatus.Error)
                {
                    ed.WriteMessage("\nYou selected nothing. Operation breaks.");
                    RemoveCircles(_firstSide);
                    RemoveCircles(_secondSide);
                    _firstSide.Clear();
                    _firstSideBR.Clear();
                    _firstSideCircles.Clear();
                    _secondSide.Clear();
                    _secondSideBR.Clear();
                    _secondSideCircles.Clear();
                    _allObjectsFirst.Clear();
                    _allObjectsSecond.Clear();
                    break;
                }

                using (Transaction acTrans = acDoc.TransactionManager.StartOpenCloseTransaction())
                {

                    BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    foreach (SelectedObject so in ss)
                    {
                        // A marker erased while unmarking a stub of this frame is passed over.
                        if (so.ObjectId.IsErased) continue;
                        Entity entity = acTrans.GetObject(so.ObjectId, OpenMode.ForRead) as Entity;
                        // Only block references are scanned; other selected entities, including
                        // markers, are reached only through the selection set passed to
                        // CheckExistedCircles.
                        if (entity is BlockReference)
                        {
                            _panel = false;
                            _device = false;

                            BlockReference br = acTrans.GetObject(so.ObjectId, OpenMode.ForRead) as BlockReference;

                            CheckType(br, acTrans);
                            _brId = br.ObjectId;

                            DBObjectCollection dbObjCol = new DBObjectCollection();
                            // The exploded entities are not added to the database; they serve only
                            // as geometry for filtering and intersection tests.
                            br.Explode(dbObjCol);

                            // The extents come from the rectangle, not from the block, so a stub
                            // is marked only when its test point falls inside the frame.
                            Extents3d ext = StaticGeometry.GetExtents(_firstPoint, _secondPoint);

                            List<Line> myList = SortCollection(dbObjCol);

                            foreach (Line ln in myList)
                            {
                                bool checkExist = true;
                                try
                                {
                                    // Starts as true so that a thrown exception breaks out of this
                                    // block's line loop before any placement for that line.
                                    checkExist = CheckExistedCircles(ss, acTrans, ln, ucs2wcs, list);
                                }
                                catch
                                {
                                    break;
                                }
                                if (!checkExist)
                                {
                                    continue;
                                }
                                CheckPlaceForCircle(ln, ucs2wcs, ext, acTrans, acBlkTblRec, Red, Green, list, listBR, br, dbObjCol);
                            }
                        }
                    }
                    acTrans.Commit();
                }
            }
            return framingFinished;
        }

        /// <summary>
        /// Erases each listed circle in its own transaction. On the first failure it shows a
        /// message and stops, and the commit keeps the erasures made so far. Ids erased by toggling
        /// have already been taken out of the lists by CheckExistedCircles.
        /// </summary>
        private void RemoveCircles(List<ObjectId> Circles)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null)
                return;
            Database acCurDb = acDoc.Database;
            using (Transaction acTrans = acCurDb.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId id in Circles)
                {
                    try
                    {
                        Circle circl = acTrans.GetObject(id, OpenMode.ForWrite) as Circle;
                        circl.Erase();
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show("Incorrect selection. Operation stopped.");
                        break;
                    }
                }
                acTrans.Commit();
            }
        }

        /// <summary>
        /// Returns a test point for a stub, or Point3d.Origin when no case applies. For "Device",
        /// it takes the first exploded line that meets the stub at exactly one point lying on one
        /// of its ends, and returns the opposite end: a stub from (0,0) to (6,0) touched at (0,0)
        /// yields (6,0). For "Panel", it totals the crossing points over all exploded lines and
        /// returns the midpoint when the total is exactly 2.
        /// </summary>
        private Point3d FindIntersection(DBObjectCollection dbCol, Line ln, string type)
        {
            if (type == "Device")
            {
                foreach (Entity ent in dbCol)
                {
                    if (ent is Line)
                    {
                        Line lineInside = (Line)ent;
                        Point3dCollection interPts = new Point3dCollection();
                        ln.IntersectWith(lineInside, Intersect.OnBothOperands, interPts, IntPtr.Zero, IntPtr.Zero);
                        // Lines with zero or several intersection points, and single points not at
                        // an end of the stub, are skipped and the scan goes on.
                        if (interPts.Count == 1)
                        {
                            if (interPts[0] == ln.StartPoint)
                            {
                                return ln.EndPoint;
                            }
                            else if (interPts[0] == ln.EndPoint)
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
                int numberOfIntersectionPoints = 0;
                foreach (Entity ent in dbCol)
                {
                    if (ent is Line)
                    {
                        Line lineInside = (Line)ent;
                        Point3dCollection interPts = new Point3dCollection();
                        ln.IntersectWith(lineInside, Intersect.OnBothOperands, interPts, IntPtr.Zero, IntPtr.Zero);
                        numberOfIntersectionPoints += interPts.Count;
                    }
                }
                if (numberOfIntersectionPoints == 2)
                {
                    // The X comes from the start point alone, which suits the vertical lines that
                    // SortCollection keeps for panels.
                    return new Point3d(ln.StartPoint.X, (ln.StartPoint.Y + ln.EndPoint.Y) / 2,0);
                }
            }
            return Point3d.Origin;
        }

        /// <summary>
        /// Keeps only candidate stub lines: vertical lines (equal X) for panels and horizontal
        /// lines (equal Y) for devices. When neither flag is set, every line is kept.
        /// </summary>
        private List<Line> SortCollection(DBObjectCollection dbObjCol)
        {
            List<Line> myList = new List<Line>();
            foreach (Entity ent in dbObjCol)
            {
                if (ent is Line)
                {
                    Line ln = (Line)ent;
                    if (_panel)
                    {
                        if (ln.StartPoint.X != ln.EndPoint.X)
                        {
                            continue;
                        }
                    }
                    if (_device)
                    {
                        if (ln.StartPoint.Y != ln.EndPoint.Y)
                        {
                            continue;
                        }
                    }
                    myList.Add(ln);
                }
            }
            return myList;
        }

        /// <summary>
        /// Pairs each marker with the block at the same index in its block list, then sorts both
        /// sides by descending centre Y. For example, first-side centres at Y 50, 30, 10 and
        /// second-side centres at 40, 20 produce the cables (50,40) and (30,20). A failure while
        /// reading a first-side circle returns early, before the second side is built or anything
        /// is sorted.
        /// </summary>
        private void SortCircles(Transaction tr)
        {
            int index = 0;
            int indexR = 0;
            foreach (ObjectId obj in _firstSide)
            {
                AllObjectIds myAll = new AllObjectIds();
                myAll.ObjId = obj;
                try
                {
                    Circle firstCircle = tr.GetObject(obj, OpenMode.ForRead) as Circle;
                    MyCircle firstMy = new MyCircle();
                    firstMy.Center = firstCircle.Center;
                    firstMy.ObjId = firstCircle.ObjectId;
                    myAll.MyCircle = firstMy;
                    myAll.BR = _firstSideBR.ElementAt(index);
                    index++;
                    _allObjectsFirst.Add(myAll);
                }
                catch
                {
                    return;
                }
            }

            foreach (ObjectId obj in _secondSide)
            {
                AllObjectIds myAll = new AllObjectIds();
                myAll.ObjId = obj;
                Circle secondCircle = tr.GetObject(obj, OpenMode.ForRead) as Circle;
                MyCircle secondMy = new MyCircle();
                secondMy.Center = secondCircle.Center;
                secondMy.ObjId = secondCircle.ObjectId;
                myAll.MyCircle = secondMy;
                myAll.BR = _secondSideBR.ElementAt(indexR);
                indexR++;
                _allObjectsSecond.Add(myAll);
            }
            _allObjectsFirst = _allObjectsFirst.OrderByDescending(x => x.MyCircle.Center.Y).ToList();
            _allObjectsSecond = _allObjectsSecond.OrderByDescending(x => x.MyCircle.Center.Y).ToList();
        }
    }
}
