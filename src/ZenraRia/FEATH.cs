/*
 * Builds numbered cable labels between pairs of connector blocks in the active drawing. The
 * constructor reads a label prefix, start number and suffix from a dialog. It then runs two rounds
 * of rectangle picks: the first marks output stubs with cyan circles, the second marks input stubs
 * with magenta circles, and picking a marked stub again removes its marker. The markers on each
 * side are sorted top to bottom and paired by rank. Each pair gets flag-shaped polylines,
 * cable-label MText and xdata. The id lists must stay parallel by index, and CheckType must set
 * the per-block flags before lines are filtered or markers are placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Application1 = Bricscad.ApplicationServices.Application;
namespace ZenraRia
{
    /// <summary>
    /// All work runs from the constructor, so creating an instance runs the whole interactive
    /// command, and the instance's lists carry state between the two rounds of picks.
    /// </summary>
    class FEATH
    {
        /// <summary>
        /// Corners of the latest picked rectangle, overwritten on each pick in Main and used both
        /// for the crossing selection and for the extents that decide where markers may go.
        /// </summary>
        private Point3d _firstPoint = Point3d.Origin;
        private Point3d _secondPoint = Point3d.Origin;
        /// <summary>
        /// Per-block kind flags, reset before each block reference in Main and set by CheckType;
        /// SortCollection, CheckExistedCircles and CheckPlaceForCircle all branch on them, and a
        /// block can set both.
        /// </summary>
        private bool _panel = false;
        private bool _device = false;
        /// <summary>
        /// Marker circle ids per side; the matching BR list holds, at the same index, the block
        /// reference each marker was drawn for, so adds and removals must always touch both lists
        /// together.
        /// </summary>
        List<ObjectId> _firstSide = new List<ObjectId>();
        List<ObjectId> _secondSide = new List<ObjectId>();
        List<ObjectId> _firstSideBR = new List<ObjectId>();
        List<ObjectId> _secondSideBR = new List<ObjectId>();
        List<MyCircle> _firstSideCircles = new List<MyCircle>();
        List<MyCircle> _secondSideCircles = new List<MyCircle>();
        /// <summary>
        /// Filled by SortCircles from the id and BR lists, then reordered top to bottom; the
        /// constructor pairs index i of both lists.
        /// </summary>
        List<AllObjectIds> _allObjectsFirst = new List<AllObjectIds>();
        List<AllObjectIds> _allObjectsSecond = new List<AllObjectIds>();
        ObjectId _brId = ObjectId.Null;
        /// <summary>
        /// Horizontal probe distance in drawing units: a point this far right of a marker is tested
        /// against its block's extents to tell which edge of the block the connector sits on.
        /// </summary>
        int _blockWidth = 10;
        /// <summary>
        /// Returns silently when no drawing is open, when the dialog's first part is null, or when
        /// either round of picks ends by cancel or an empty selection; in those cases nothing is
        /// labelled.
        /// </summary>
        public FEATH()
        {
            Document acDoc = Application1.DocumentManager.MdiActiveDocument;
            if (acDoc == null)
                return;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;

            Matrix3d Ucs = ed.CurrentUserCoordinateSystem;
            Matrix3d Wcs = ed.CurrentUserCoordinateSystem.Inverse();
            MarkingProperties properties = new MarkingProperties();
            properties.ShowDialog();
            string q1 = properties.ReturnFirstPart();
            double q2 = Convert.ToDouble(properties.ReturnStartNumber());
            string q3 = properties.ReturnSuffix();
            if (q1 == null)
            {
                return;
            }
            // Red 0 and Green 255 with blue fixed at 255 in DrawCircle give cyan markers for the
            // output side; a false result means the picks were cancelled and every marker is
            // already erased.
            bool flag = Main(acDoc, acCurDb, ed, Ucs, 0, 255, _firstSide,_firstSideBR, "\nChoose OUTPUTs connectors");
            if (flag)
            {
                // The input round uses Red 255 and Green 0, giving magenta markers, and writes to
                // the second-side lists.
                bool flag1 = Main(acDoc, acCurDb, ed, Ucs, 255, 0, _secondSide, _secondSideBR, "\nChoose INPUTs connectors");
                if (flag1)
                {
                    using (Transaction tr = acDoc.TransactionManager.StartOpenCloseTransaction())
                    {
                        BlockTable bt = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        // Must run before pairing: it copies the ids into the combined lists and
                        // sorts them by descending Y.
                        SortCircles(tr);
                        // Only as many cables as the shorter side has markers are labelled. With 3
                        // outputs and 2 inputs, maxCircles is 2, and the lowest output gets no
                        // label, though its marker is still erased at the end.
                        int maxCircles = _firstSide.Count > _secondSide.Count ? _secondSide.Count : _firstSide.Count;
                        // A non-empty result is shown as the list of labels that already exist,
                        // and the run stops before any arrow or label is drawn.
                        string Duplicates = StaticGeometry.GetDuplicates(q1, q2, q3, maxCircles);
                        if (Duplicates != "")
                        {
                            System.Windows.MessageBox.Show($"Cable Labels {Duplicates} already exist(s). Operation stopped");
                            RemoveCircles(_firstSide);
                            RemoveCircles(_secondSide);
                            _firstSide.Clear();
                            _firstSideBR.Clear();
                            _firstSideCircles.Clear();
                            _secondSide.Clear();
                            _secondSideBR.Clear();
                            _secondSideCircles.Clear();
                            // The commit keeps the marker erasures made by RemoveCircles in this
                            // branch; no new entities have been added at this point.
                            tr.Commit();
                            return;
                        }

                        // Pair i joins the i-th highest output marker with the i-th highest input
                        // marker, and every pair shares one label number.
                        for (int i = 0; i < maxCircles; i++)
                        {
                            try
                            {
                                BlockReference br1 = tr.GetObject(_allObjectsFirst.ElementAt(i).BR, OpenMode.ForRead) as BlockReference;
                                Circle c1 = tr.GetObject(_allObjectsFirst.ElementAt(i).ObjId, OpenMode.ForRead) as Circle;
                                BlockReference br2 = tr.GetObject(_allObjectsSecond.ElementAt(i).BR, OpenMode.ForRead) as BlockReference;
                                Circle c2 = tr.GetObject(_allObjectsSecond.ElementAt(i).ObjId, OpenMode.ForRead) as Circle;
                                // If the point 10 units right of the marker lies inside the
                                // block's extents, the block lies to the right, and the flag and
                                // label are drawn on the left ("IN" layout, text at X-13);
                                // otherwise they go to the right ("OUT" layout, text at X+5).
                                bool isInside1 = StaticGeometry.IsPointInsideExtends3d(new Point3d(c1.Center.X + _blockWidth, c1.Center.Y, 0), br1.GeometricExtents);
                                bool isInside2 = StaticGeometry.IsPointInsideExtends3d(new Point3d(c2.Center.X + _blockWidth, c2.Center.Y, 0), br2.GeometricExtents);
                                // Numbers below 10 get a leading zero. With a start of 1: i=0
                                // gives "01" and i=9 gives "10". With prefix "W" and suffix "-A",
                                // the first label is "W01-A".
                                string number = q2 + i > 9 ? $"{(q2 + i).ToString()}" : $"{"0"}{(q2 + i).ToString()}";
                                // Both blocks lie right of their markers. Across all four cases,
                                // the flag at each marker is labelled with the system name and
                                // description of the block at the other end. The output flag
                                // points away from its marker and the input flag points toward its
                                // own.
                                if (isInside1 && isInside2)
                                {
                                    ConnectorInfo ciIn = StaticGeometry.GetConnectorInfo(br2, c2.Center);
                                    ConnectorInfo ciOut = StaticGeometry.GetConnectorInfo(br1, c1.Center);
                                    // CreateArrow's parameters are ciIn then ciOut. With "IN" and
                                    // mirror true, the flag text uses the ciIn argument, here
                                    // br2's data, so the output end names the input block.
                                    CreateArrow(c1.Center, tr, acCurDb, "IN", true, $"{q1}{number}{q3}", ciIn, ciOut);
                                    // The cable label sits 13 units left of and 2 units above the
                                    // marker, over the leader line of the left-hand flag.
                                    ObjectId ID1 = StaticGeometry.AddMText(new Point3d(c1.Center.X - 13, c1.Center.Y + 2, 0), $"{q1}{number}{q3}", tr, ms);
                                    CreateArrow(c2.Center, tr, acCurDb, "IN", false, $"{q1}{number}{q3}", ciIn, ciOut);

                                    ObjectId ID2 = StaticGeometry.AddMText(new Point3d(c2.Center.X - 13, c2.Center.Y + 2, 0), $"{q1}{number}{q3}", tr, ms);

                                    xDataClass xDC = new xDataClass();
                                    // Each xdata string is system name, connector, description, an
                                    // empty field, location and model, joined by '|'. Value1
                                    // always describes the first-side block and value2 the
                                    // second-side block.
                                    string xDataValue1 = $"{ciOut.Sysname}|{ciOut.Connector}|{ciOut.Description}||{ciOut.Location}|{ciOut.Model}";
                                    string xDataValue2 = $"{ciIn.Sysname}|{ciIn.Connector}|{ciIn.Description}||{ciIn.Location}|{ciIn.Model}";
                                    // The same label and both end descriptions go on each of the
                                    // two label MTexts, so either one identifies the whole cable.
                                    xDC.AttachXDataToSelectionSetObjects($"{q1}{number}{q3}", xDataValue1, xDataValue2, ID1);
                                    xDC.AttachXDataToSelectionSetObjects($"{q1}{number}{q3}", xDataValue1, xDataValue2, ID2);
                                }
                                else if (!isInside1 && !isInside2)
                                {
                                    ConnectorInfo ciOut = StaticGeometry.GetConnectorInfo(br1, c1.Center);
                                    ConnectorInfo ciIn = StaticGeometry.GetConnectorInfo(br2, c2.Center);
                                    CreateArrow(c1.Center, tr, acCurDb, "OUT", false, $"{q1}{number}{q3}", ciIn, ciOut);
                                    ObjectId ID1 = StaticGeometry.AddMText(new Point3d(c1.Center.X + 5, c1.Center.Y + 2, 0), $"{q1}{number}{q3}", tr, ms);
                                    CreateArrow(c2.Center, tr, acCurDb, "OUT", true, $"{q1}{number}{q3}", ciIn, ciOut);
                                    ObjectId ID2 = StaticGeometry.AddMText(new Point3d(c2.Center.X + 5, c2.Center.Y + 2, 0), $"{q1}{number}{q3}", tr, ms);

                                    xDataClass xDC = new xDataClass();
                                    string xDataValue1 = $"{ciOut.Sysname}|{ciOut.Connector}|{ciOut.Description}||{ciOut.Location}|{ciOut.Model}";
                                    string xDataValue2 = $"{ciIn.Sysname}|{ciIn.Connector}|{ciIn.Description}||{ciIn.Location}|{ciIn.Model}";
                                    xDC.AttachXDataToSelectionSetObjects($"{q1}{number}{q3}", xDataValue1, xDataValue2, ID1);
                                    xDC.AttachXDataToSelectionSetObjects($"{q1}{number}{q3}", xDataValue1, xDataValue2, ID2);
                                }
                                else if (isInside1 && !isInside2)
                                {
                                    ConnectorInfo ciIn = StaticGeometry.GetConnectorInfo(br1, c1.Center);
                                    ConnectorInfo ciOut = StaticGeometry.GetConnectorInfo(br2, c2.Center);
                                    CreateArrow(c1.Center, tr, acCurDb, "IN", true, $"{q1}{number}{q3}", ciOut, ciIn);
                                    ObjectId ID1 = StaticGeometry.AddMText(new Point3d(c1.Center.X - 13, c1.Center.Y + 2, 0), $"{q1}{number}{q3}", tr, ms);
                                    CreateArrow(c2.Center, tr, acCurDb, "OUT", true, $"{q1}{number}{q3}", ciOut, ciIn);
                                    ObjectId ID2 = StaticGeometry.AddMText(new Point3d(c2.Center.X + 5, c2.Center.Y + 2, 0), $"{q1}{number}{q3}", tr, ms);

                                    xDataClass xDC = new xDataClass();
                                    string xDataValue1 = $"{ciIn.Sysname}|{ciIn.Connector}|{ciIn.Description}||{ciIn.Location}|{ciIn.Model}";
                                    string xDataValue2 = $"{ciOut.Sysname}|{ciOut.Connector}|{ciOut.Description}||{ciOut.Location}|{ciOut.Model}";
                                    xDC.AttachXDataToSelectionSetObjects($"{q1}{number}{q3}", xDataValue1, xDataValue2,ID1);
                                    xDC.AttachXDataToSelectionSetObjects($"{q1}{number}{q3}", xDataValue1, xDataValue2, ID2);
                                }
                                else
                                {
                                    ConnectorInfo ciOut = StaticGeometry.GetConnectorInfo(br1, c1.Center);
                                    ConnectorInfo ciIn = StaticGeometry.GetConnectorInfo(br2, c2.Center);
                                    CreateArrow(c1.Center, tr, acCurDb, "OUT", false, $"{q1}{number}{q3}", ciIn, ciOut);
                                    ObjectId ID1 = StaticGeometry.AddMText(new Point3d(c1.Center.X + 5, c1.Center.Y + 2, 0), $"{q1}{number}{q3}", tr, ms);
                                    CreateArrow(c2.Center, tr, acCurDb, "IN", false, $"{q1}{number}{q3}", ciIn, ciOut);
                                    ObjectId ID2 = StaticGeometry.AddMText(new Point3d(c2.Center.X - 13, c2.Center.Y + 2, 0), $"{q1}{number}{q3}", tr, ms);

                                    xDataClass xDC = new xDataClass();
                                    string xDataValue1 = $"{ciOut.Sysname}|{ciOut.Connector}|{ciOut.Description}||{ciOut.Location}|{ciOut.Model}";
                                    string xDataValue2 = $"{ciIn.Sysname}|{ciIn.Connector}|{ciIn.Description}||{ciIn.Location}|{ciIn.Model}";
                                    xDC.AttachXDataToSelectionSetObjects($"{q1}{number}{q3}", xDataValue1, xDataValue2, ID1);
                                    xDC.AttachXDataToSelectionSetObjects($"{q1}{number}{q3}", xDataValue1, xDataValue2, ID2);
                                }
                            }
                            catch (Exception) { break; }
                        }
                        // The temporary markers are erased and every list is cleared whether or
                        // not all pairs were drawn, leaving only flags and labels in the drawing.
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
                        tr.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Adds a 2-unit-high MText one unit right of and one unit above the given point and tags
        /// it with the cable number, so flag text can be found by cable. The bool argument has no
        /// effect on placement here.
        /// </summary>
        private void CreateMText(Point3d closestPoint, Transaction tr, Database db, string content, bool mirror, string cableNumber)
        {
            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            using (MText mt = new MText())
            {
                mt.Contents = $"{content}";
                mt.Location = new Point3d(closestPoint.X+1, closestPoint.Y+1, 0);
                mt.TextHeight = 2;
                ms.AppendEntity(mt);
                tr.AddNewlyCreatedDBObject(mt, true);
                xDataClass xDC = new xDataClass();
                xDC.AttachXDataToSelectionSetObjects(cableNumber, mt.ObjectId);
            }
        }
        /// <summary>
        /// Same as CreateMText, except that the text starts exactly at the point's X with no
        /// one-unit shift to the right.
        /// </summary>
        private void CreateMTextLeft(Point3d closestPoint, Transaction tr, Database db, string content, bool mirror, string cableNumber)
        {
            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
            
            using (MText mt = new MText())
            {
                mt.Contents = $"{content}";
                mt.Location = new Point3d(closestPoint.X ,closestPoint.Y +1, 0);
                mt.TextHeight = 2;
                ms.AppendEntity(mt);
                tr.AddNewlyCreatedDBObject(mt, true);
                xDataClass xDC = new xDataClass();
                xDC.AttachXDataToSelectionSetObjects(cableNumber, mt.ObjectId);
            }
        }
        /// <summary>
        /// Draws a leader from the connector point and a flag-shaped polyline for one cable end.
        /// "OUT" builds the flag to the right of the point, and any other side value builds it to
        /// the left. The mirror flag chooses which end of the flag is pointed and whether ciIn or
        /// ciOut text labels it.
        /// </summary>
        private void CreateArrow(Point3d closestPoint, Transaction tr, Database db, string side, bool mirror, string cableNumber, ConnectorInfo ciIn, ConnectorInfo ciOut)
        {

            double width;
            // Half-height of the flag and depth of its point and notch; the flag is 3.2 units
            // tall.
            double directionX = 1.6; double directionY = 1.6;
            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
            // The leader runs 25 units right of the connector to p3, where the flag begins.
            if (side == "OUT")
            {
                Point3d p3 = new Point3d(closestPoint.X + 25, closestPoint.Y, 0);
                Point3d p4 = new Point3d(closestPoint.X + 10, closestPoint.Y, 0);
                using (Polyline pl = new Polyline())
                {
                    if (mirror)
                    {
                        // Flag length follows the label's character count. "PLC1 Main" has 9
                        // characters, giving 19. A 20-character label first gives 30, which
                        // exceeds 24, so it becomes 35. Any label over 14 characters gets the
                        // extra 5 units.
                        width = $"{ciOut.Sysname} {ciOut.Description}".Length + 10;
                        if (width > 24)
                        {
                            width = $"{ciOut.Sysname} {ciOut.Description}".Length + 15;
                        }
                        // Vertex 0 is the connector and 1 ends the leader. Vertices 1–7 trace the
                        // outline: a point on the near end (left tip at p3.X-1.6) and a V-notch on
                        // the far end, so the flag points back toward the connector.
                        pl.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        pl.AddVertexAt(1, new Point2d(p3.X - directionX, p3.Y), 0, 0, 0);
                        pl.AddVertexAt(2, new Point2d(p3.X, p3.Y - directionY), 0, 0, 0);
                        pl.AddVertexAt(3, new Point2d(p3.X + width, p3.Y - directionY), 0, 0, 0);
                        pl.AddVertexAt(4, new Point2d(p3.X + width - directionX, p3.Y), 0, 0, 0);
                        pl.AddVertexAt(5, new Point2d(p3.X + width, p3.Y + directionY), 0, 0, 0);
                        pl.AddVertexAt(6, new Point2d(p3.X, p3.Y + directionY), 0, 0, 0);
                        pl.AddVertexAt(7, new Point2d(p3.X - directionX, p3.Y), 0, 0, 0);
                        // The text starts just inside the near end of the flag, offset by
                        // CreateMText's one-unit shift.
                        CreateMText(p3, tr, db, $"{ciOut.Sysname} {ciOut.Description}", false, cableNumber);
                    }
                    else
                    {
                        width = $"{ciIn.Sysname} {ciIn.Description}".Length + 10;
                        if (width > 24)
                        {
                            width = $"{ciIn.Sysname} {ciIn.Description}".Length + 15;
                        }
                        // The non-mirrored outline has the notch at the near end (leader ends at
                        // p3) and the point at p3.X+width, so the flag points away from the
                        // connector.
                        pl.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        pl.AddVertexAt(1, new Point2d(p3.X, p3.Y), 0, 0, 0);
                        pl.AddVertexAt(2, new Point2d(p3.X - directionX, p3.Y - directionY), 0, 0, 0);
                        pl.AddVertexAt(3, new Point2d(p3.X + width - directionX, p3.Y - directionY), 0, 0, 0);
                        pl.AddVertexAt(4, new Point2d(p3.X + width, p3.Y), 0, 0, 0);
                        pl.AddVertexAt(5, new Point2d(p3.X + width - directionX, p3.Y + directionY), 0, 0, 0);
                        pl.AddVertexAt(6, new Point2d(p3.X - directionX, p3.Y + directionY), 0, 0, 0);
                        pl.AddVertexAt(7, new Point2d(p3.X, p3.Y), 0, 0, 0);
                        CreateMText(p3, tr, db, $"{ciIn.Sysname} {ciIn.Description}", false, cableNumber);
                    }
                    // The last vertex repeats vertex 1, so the outline looks closed without the
                    // polyline's Closed flag. Cable-number xdata lets the flag be found with its
                    // labels.
                    ms.AppendEntity(pl);
                    tr.AddNewlyCreatedDBObject(pl, true);
                    xDataClass xDC = new xDataClass();
                    xDC.AttachXDataToSelectionSetObjects(cableNumber,pl.ObjectId);
                }
            }
            else
            {
                // The left-hand version mirrors the right-hand shapes about the connector: p3 is
                // 25 units left of it and the flag runs toward smaller X.
                Point3d p3 = new Point3d(closestPoint.X - 25, closestPoint.Y, 0);
                Point3d p4 = new Point3d(closestPoint.X - 10, closestPoint.Y, 0);
                using (Polyline pl = new Polyline())
                {
                    if (mirror)
                    {
                        width = $"{ciIn.Sysname} {ciIn.Description}".Length + 10;
                        if (width > 24)
                        {
                            width = $"{ciIn.Sysname} {ciIn.Description}".Length + 15;
                        }
                        // The notch is at the near end and the point is at p3.X-width, so this
                        // mirrored flag points away from the connector.
                        pl.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        pl.AddVertexAt(1, new Point2d(p3.X, p3.Y), 0, 0, 0);
                        pl.AddVertexAt(2, new Point2d(p3.X + directionX, p3.Y - directionY), 0, 0, 0);
                        pl.AddVertexAt(3, new Point2d(p3.X - width + directionX, p3.Y - directionY), 0, 0, 0);
                        pl.AddVertexAt(4, new Point2d(p3.X - width, p3.Y), 0, 0, 0);
                        pl.AddVertexAt(5, new Point2d(p3.X - width + directionX, p3.Y + directionY), 0, 0, 0);
                        pl.AddVertexAt(6, new Point2d(p3.X + directionX, p3.Y + directionY), 0, 0, 0);
                        pl.AddVertexAt(7, new Point2d(p3.X, p3.Y), 0, 0, 0);
                        // Text placed at the far (left) end of the flag, plus CreateMText's
                        // one-unit offset, so it reads left to right inside the flag.
                        CreateMText(new Point3d(p3.X-width+directionX, p3.Y, 0), tr, db, $"{ciIn.Sysname} {ciIn.Description}", true, cableNumber);
                    }
                    else
                    {
                        width = $"{ciOut.Sysname} {ciOut.Description}".Length + 10;
                        if (width > 24)
                        {
                            width = $"{ciOut.Sysname} {ciOut.Description}".Length + 15;
                        }
                        // The point is at the near end (p3.X+1.6) and the notch is at the far end,
                        // so this flag points toward the connector.
                        pl.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        pl.AddVertexAt(1, new Point2d(p3.X + directionX, p3.Y), 0, 0, 0);
                        pl.AddVertexAt(2, new Point2d(p3.X, p3.Y - directionY), 0, 0, 0);
                        pl.AddVertexAt(3, new Point2d(p3.X - width, p3.Y - directionY), 0, 0, 0);
                        pl.AddVertexAt(4, new Point2d(p3.X - width + directionX, p3.Y), 0, 0, 0);
                        pl.AddVertexAt(5, new Point2d(p3.X - width, p3.Y + directionY), 0, 0, 0);
                        pl.AddVertexAt(6, new Point2d(p3.X, p3.Y + directionY), 0, 0, 0);
                        pl.AddVertexAt(7, new Point2d(p3.X + directionX, p3.Y), 0, 0, 0);
                        CreateMText(new Point3d(p3.X - width + directionX, p3.Y, 0), tr, db, $"{ciOut.Sysname} {ciOut.Description}", true, cableNumber);
                    }
                    ms.AppendEntity(pl);
                    tr.AddNewlyCreatedDBObject(pl, true);
                    xDataClass xDC = new xDataClass();
                    xDC.AttachXDataToSelectionSetObjects(cableNumber, pl.ObjectId);
                }
            }



        }
        /// <summary>
        /// Explodes the block and keeps the lines whose length matches the stub size. It returns
        /// the end point of the stub whose start point is closest to the given point.
        /// </summary>
        private Point3d GetClosestConnector(Database db, Transaction tr, Point3d closestPoint, ObjectId brId,Matrix3d ucs2wcs)
        {
            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
            BlockReference br = tr.GetObject(brId, OpenMode.ForWrite) as BlockReference;
            DBObjectCollection dbOC = new DBObjectCollection();
            br.Explode(dbOC);

            Scale3d scale = br.ScaleFactors;
            double checkScale = 6 * scale.X;
            List<MyLine> lines = new List<MyLine>();
            foreach (Entity ent in dbOC)
            {
                if (ent is Line)
                {
                    Line ln = (Line)ent;
                    // Both lengths are rounded to two decimals, so 11.996 and 12.004 both match
                    // 12.
                    if (Math.Round(ln.Length, 2) == Math.Round(checkScale, 2))
                    {
                        MyLine MLN = new MyLine();
                        MLN.LN = ln;
                        MLN.Distance = ln.StartPoint.DistanceTo(closestPoint);
                        lines.Add(MLN);
                    }
                }
            }
            lines = lines.OrderBy(x => x.Distance).ToList();
            // If no line has the stub length, the list is empty and ElementAt(0) throws.
            Point3d newPoint = lines.ElementAt(0).LN.EndPoint;
            return newPoint;
        }
        /// <summary>
        /// Adds a radius-2 marker in model space and records its id in the given side list. The
        /// caller must add the matching block id to the BR list to keep the two in step.
        /// </summary>
        private void DrawCircle(Point3d center, byte Red, byte Green, Transaction tr, BlockTableRecord ms, List<ObjectId> list, Line ln)
        {
            using (Circle c = new Circle())
            {
                c.Center = center;
                c.Radius = 2;
                // Blue is always 255; the caller's red and green values separate the two sides.
                c.Color = Color.FromRgb(Red, Green, 255);
                // The marker goes on the layer named by the stub's layer up to its first
                // underscore. For "CONN_OUT", that is layer "CONN". A name without an underscore
                // is used whole.
                c.Layer = ln.Layer.Split(new char[] { '_' }).ElementAt(0);
                ms.AppendEntity(c);
                tr.AddNewlyCreatedDBObject(c, true);

                list.Add(c.ObjectId);
            }
        }
        /// <summary>
        /// Sets _device when any attribute has tag SYSNAME, and _panel when any has PATCHNAME or
        /// TERMNAME. It never clears either flag, which is why Main resets both first.
        /// </summary>
        private void CheckType(BlockReference br, Transaction tr)
        {
            AttributeCollection attCol = br.AttributeCollection;
            foreach (ObjectId id in attCol)
            {
                AttributeReference attRef = tr.GetObject(id, OpenMode.ForRead) as AttributeReference;
                if (attRef.Tag == "SYSNAME")
                {
                    _device = true;
                }
                if (attRef.Tag == "PATCHNAME" || attRef.Tag == "TERMNAME")
                {
                    _panel = true;
                }
            }
        }
        /// <summary>
        /// Toggle check for one stub. If a marker from an earlier pick is found on it, the marker
        /// is erased, its id and parallel block id are dropped, and the method returns false. It
        /// returns true when no marker matched, so a new one may be drawn.
        /// </summary>
        private bool CheckExistedCircles(SelectionSet selected, Transaction tr, Line ln, Matrix3d ucs2wcs, List<ObjectId> list)
        {
            bool flag = true;
            if (_device)
            {
                foreach (SelectedObject so in selected)
                {
                    // A marker erased for an earlier stub of this block is passed over.
                    if (so.ObjectId.IsErased) continue;
                    try
                    {
                        Entity ent = tr.GetObject(so.ObjectId, OpenMode.ForRead) as Entity;
                        if (ent is Circle)
                        {
                            Circle c = (Circle)ent;
                            // For devices, a marker counts when its center equals either end of
                            // the stub after transformation; Point3d equality uses the library's
                            // default tolerance.
                            if (ln.EndPoint.TransformBy(ucs2wcs) == c.Center || ln.StartPoint.TransformBy(ucs2wcs) == c.Center)
                            {
                                c.UpgradeOpen();
                                c.Erase();
                                int index = list.IndexOf(c.ObjectId);
                                // The block id at the same index is removed before the id itself,
                                // so the BR list stays parallel. The list argument's reference
                                // identity picks which BR list to update.
                                if (index >= 0) (list == _firstSide ? _firstSideBR : _secondSideBR).RemoveAt(index);
                                list.Remove(c.ObjectId);
                                flag = false;
                                break;
                            }
                        }
                    }
                    catch (Exception e)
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
                        Entity ent = tr.GetObject(so.ObjectId, OpenMode.ForRead) as Entity;
                        if (ent is Circle)
                        {
                            Circle c = (Circle)ent;
                            // For panels, markers sit at the stub's midpoint: its start X and the
                            // mean of its end Ys, matching where CheckPlaceForCircle draws them.
                            if (new Point3d(ln.StartPoint.X, (ln.StartPoint.Y + ln.EndPoint.Y) / 2, 0).TransformBy(ucs2wcs) == c.Center)
                            {
                                c.UpgradeOpen();
                                c.Erase();
                                int index = list.IndexOf(c.ObjectId);
                                if (index >= 0) (list == _firstSide ? _firstSideBR : _secondSideBR).RemoveAt(index);
                                list.Remove(c.ObjectId);
                                flag = false;
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        break;
                    }
                }
            }
            return flag;
        }
        /// <summary>
        /// Places a marker for one stub when the stub's anchor point lies inside the picked
        /// rectangle. Device stubs must also be exactly 6 × X-scale long. A block flagged as both
        /// kinds can get two markers.
        /// </summary>
        private void CheckPlaceForCircle(Line ln, Matrix3d ucs2wcs, Extents3d ext, Transaction tr, BlockTableRecord ms, byte Red, byte Green, List<ObjectId> list, List<ObjectId> listBR, BlockReference br, DBObjectCollection dbObjCol)
        {
            Scale3d scale = br.ScaleFactors;
            double checkScale = 6 * scale.X;
            if (_device)
            {
                // Returns the end of the stub opposite the end that touches another line, or
                // Point3d.Origin when none is found. The origin passes only if the rectangle
                // covers it.
                Point3d intersection = FindIntersection(dbObjCol,ln,"Device");
                Point3d wcs = intersection.TransformBy(ucs2wcs);
                if (StaticGeometry.IsPointInsideExtends3d(wcs, ext))
                {
                    if (Math.Round(ln.Length, 2) == Math.Round(checkScale, 2))
                    {
                        // The marker is drawn at the stub's EndPoint, and the block id is appended
                        // right after it to keep the lists aligned.
                        DrawCircle(ln.EndPoint.TransformBy(ucs2wcs), Red, Green, tr, ms, list, ln);
                        listBR.Add(br.ObjectId);
                    }
                }
            }
            if (_panel)
            {
                // For a panel, the midpoint of a vertical line that crosses the block's lines at
                // exactly two points, or the origin when it does not.
                Point3d intersection = FindIntersection(dbObjCol, ln, "Panel");
                if (StaticGeometry.IsPointInsideExtends3d(intersection.TransformBy(ucs2wcs), ext))
                {
                    DrawCircle(intersection.TransformBy(ucs2wcs), Red, Green, tr, ms, list, ln);
                    listBR.Add(br.ObjectId);
                }
            }
        }
        /// <summary>
        /// Repeats rectangle picks until the user ends with "None", which returns true, or cancels
        /// or selects nothing, which returns false. Every pick adds to or toggles markers in list.
        /// listBR gets one block id per marker drawn, so the two lists stay the same length.
        /// </summary>
        private bool Main(Document acDoc, Database acCurDb, Editor ed, Matrix3d ucs2wcs, byte Red, byte Green, List<ObjectId> list, List<ObjectId> listBR, string message)
        {
            bool flag = false;
            while (true)
            {
                // Each pass asks for one rectangle. "Cancel" and "None" are the jig's only special
                // results checked here; anything else counts as a pick.
                RectangleJig.RectangleDraw rd = new RectangleJig.RectangleDraw();
                string rdTest = rd.SelectRectangle(message);
                // Cancel in either round erases the markers of both sides and empties every list,
                // so a cancelled input round also discards the output markers.
                if (rdTest == "Cancel")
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
                    break; }
                else if(rdTest == "None")
                {
                    flag = true;
                    break;
                }
                _firstPoint = rd.GetFirstPoint();
                _secondPoint = rd.GetSecondPoint();
                PromptSelectionOptions options = new PromptSelectionOptions();
                // A crossing window, so blocks partly inside the rectangle are found too. Only
                // stubs whose anchor lies inside the rectangle's own extents get markers.
                PromptSelectionResult result = ed.SelectCrossingWindow(_firstPoint, _secondPoint);
                SelectionSet selSet = result.Value;
                // An empty or cancelled selection aborts the whole command the same way as Cancel.
                if (selSet == null || result.Status == PromptStatus.Cancel)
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
                // One transaction per pick, committed at once, so new markers appear before the
                // next pick.
                using (Transaction tr = acDoc.TransactionManager.StartOpenCloseTransaction())
                {
                    BlockTable bt = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    foreach (SelectedObject selObj in selSet)
                    {
                        // A marker erased while unmarking a stub of this frame is passed over.
                        if (selObj.ObjectId.IsErased) continue;
                        Entity ent = tr.GetObject(selObj.ObjectId, OpenMode.ForRead) as Entity;
                        if (ent is BlockReference)
                        {
                            // The flags are reset for every block, so CheckType, and then the line
                            // filtering, see only this block's attributes.
                            _panel = false;
                            _device = false;
                            BlockReference br = tr.GetObject(selObj.ObjectId, OpenMode.ForRead) as BlockReference;
                            CheckType(br, tr);
                            _brId = br.ObjectId;
                            DBObjectCollection dbObjCol = new DBObjectCollection();
                            // Exploding creates loose copies of the block's entities in world
                            // geometry. It does not change the block.
                            br.Explode(dbObjCol);
                            // Built from the two picked corners. This is the region every marker
                            // anchor must fall inside.
                            Extents3d ext = StaticGeometry.GetExtents(_firstPoint, _secondPoint);
                            List<Line> ListLines = SortCollection(dbObjCol);
                            foreach (Line ln in ListLines)
                            {
                                bool flag1 = true;
                                // The stub is unmarked if it already had a marker, or marked if
                                // not. Markers drawn in this same pick are not in selSet, so they
                                // cannot be toggled off again within the pick.
                                flag1 = CheckExistedCircles(selSet, tr, ln, ucs2wcs, list);
                                if (!flag1) { continue; }
                                else CheckPlaceForCircle(ln, ucs2wcs, ext, tr, ms, Red, Green, list,listBR, br, dbObjCol);
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            return flag;
        }
        /// <summary>
        /// Erases each listed circle in its own transaction. On the first failure, such as an id
        /// that is no longer a live circle, it shows a message and skips the rest, but commits the
        /// erasures already made.
        /// </summary>
        private void RemoveCircles(List<ObjectId> Circles)
        {
            Document acDoc = Application1.DocumentManager.MdiActiveDocument;
            if (acDoc == null)
                return;
            Database acCurDb = acDoc.Database;
            using (Transaction tr = acCurDb.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId oid in Circles)
                {
                    try
                    {
                        Circle cir = tr.GetObject(oid, OpenMode.ForWrite) as Circle;
                        cir.Erase();
                    }
                    catch (Exception e)
                    {
                        System.Windows.MessageBox.Show("Incorrect selection. Operation stopped.");
                        break;
                    }
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Finds a stub's anchor point among the exploded lines: the free end for "Device", the
        /// midpoint for "Panel". It returns Point3d.Origin when no line meets the condition.
        /// </summary>
        private Point3d FindIntersection(DBObjectCollection dbCol, Line ln, string type)
        {
            if (type == "Device")
            {
                foreach (Entity ent in dbCol)
                {
                    if (ent is Line)
                    {
                        Line line = (Line)ent;
                        Point3dCollection coll = new Point3dCollection();
                        ln.IntersectWith(line, Intersect.OnBothOperands, coll, IntPtr.Zero, IntPtr.Zero);
                        // A line meeting the stub at exactly one point that equals one of the
                        // stub's ends marks that end as attached, so the other end is returned as
                        // the free tip.
                        if (coll.Count == 1)
                        {
                            if (coll[0] == ln.StartPoint)
                            {
                                return ln.EndPoint;
                            }
                            if (coll[0] == ln.EndPoint)
                            {
                                return ln.StartPoint;
                            }
                        }
                        else continue;
                    }
                }
            }
            // Intersection counts are summed over every exploded line, not per line.
            if (type == "Panel")
            {
                int count = 0;
                foreach (Entity ent in dbCol)
                {
                    if (ent is Line)
                    {
                        Line line = (Line)ent;
                        Point3dCollection coll = new Point3dCollection();
                        ln.IntersectWith(line, Intersect.OnBothOperands, coll, IntPtr.Zero, IntPtr.Zero);
                        count = count + coll.Count;
                    }
                }
                // Exactly two crossings give the stub's midpoint. Any other total falls through to
                // the origin.
                if (count == 2)
                {
                    return new Point3d(ln.StartPoint.X, (ln.StartPoint.Y + ln.EndPoint.Y) / 2, 0);
                }
            }
            return Point3d.Origin;
        }
        /// <summary>
        /// Keeps only Line entities. Panels keep vertical lines (equal X), devices keep horizontal
        /// ones (equal Y), and a block with neither flag keeps every line. Comparisons are exact
        /// with no tolerance.
        /// </summary>
        private List<Line> SortCollection(DBObjectCollection dbObjCol)
        {
            List<Line> listLn = new List<Line>();
            foreach (Entity ent in dbObjCol)
            {
                if (ent is Line)
                {
                    Line line = (Line)ent;
                    if (_panel)
                    {
                        if (line.StartPoint.X != line.EndPoint.X)
                        {
                            continue;
                        }
                    }
                    if (_device)
                    {
                        if (line.StartPoint.Y != line.EndPoint.Y)
                        {
                            continue;
                        }
                    }
                    listLn.Add(line);
                }
            }
            return listLn;
        }
        /// <summary>
        /// Pairs each marker id with the block id at the same index, then sorts each side by
        /// descending center Y. The constructor's index i then joins the i-th highest output with
        /// the i-th highest input.
        /// </summary>
        private void SortCircles(Transaction tr)
        {
            int index = 0;
            foreach (ObjectId oid in _firstSide)
            {
                AllObjectIds ao = new AllObjectIds();
                ao.ObjId = oid;
                try
                {
                    Circle cir = tr.GetObject(oid, OpenMode.ForRead) as Circle;
                    MyCircle myCircle = new MyCircle();
                    myCircle.Center = cir.Center;
                    myCircle.ObjId = cir.ObjectId;
                    ao.MyCircle = myCircle;
                    // The index advances only for markers read successfully, and BR entries are
                    // matched by position, so this depends on both lists being the same length and
                    // in the same order.
                    ao.BR = _firstSideBR.ElementAt(index);
                    index++;
                    _allObjectsFirst.Add(ao);
                }
                catch
                {
                    return;
                }

            }
            int index1 = 0;
            foreach (ObjectId oid in _secondSide)
            {
                AllObjectIds ao = new AllObjectIds();
                ao.ObjId = oid;
                try
                {
                    Circle cir = tr.GetObject(oid, OpenMode.ForRead) as Circle;
                    MyCircle myCircle = new MyCircle();
                    myCircle.Center = cir.Center;
                    myCircle.ObjId = cir.ObjectId;
                    ao.MyCircle = myCircle;
                    ao.BR = _secondSideBR.ElementAt(index1);
                    index1++;
                    _allObjectsSecond.Add(ao);
                }
                catch
                {
                    return;
                }
            }
            // Example: outputs at Y 50 and 30, inputs at Y 40 and 20. Output 50 pairs with input
            // 40, and output 30 with input 20.
            _allObjectsFirst = _allObjectsFirst.OrderByDescending(x => x.MyCircle.Center.Y).ToList();
            _allObjectsSecond = _allObjectsSecond.OrderByDescending(x => x.MyCircle.Center.Y).ToList();
        }

    }
}
