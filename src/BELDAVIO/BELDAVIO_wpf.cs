/*
 * Draws cable labels into model space. Each method takes a leader start point, an open Transaction
 * on the given Database, and a side ("OUT" or anything else) that puts the label 25 units to the
 * right or to the left of that point. Each appends a polyline outline and, for the text variants,
 * an MText entity, then passes the cable number and the new entity's ObjectId to
 * ZenraRia.xDataClass. GetStringLength supplies the estimated text width that sets how long each
 * outline is. CreateRoundedRectangle also queues a FILLET command string on the document, which
 * rounds the polyline only after this code returns.
 */
using Bricscad.ApplicationServices;
using Exception = System.Exception;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using System;
using System.Data.SQLite;
using System.Windows;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Controls;
using Newtonsoft.Json.Serialization;
using System.ComponentModel;
using System.Windows.Markup;
using System.Runtime.InteropServices;
using Application = Bricscad.ApplicationServices.Application;
using System.Xml.Linq;

namespace BELDAVIO
{
    public partial class BELDAVIO_wpf : Window
    {
        #region Variables
        /// <summary>
        /// Estimates how wide a string will be drawn by summing a fixed width per character: 2.2
        /// for uppercase and 1.5 for everything else. For example, "AB cd" gives 2.2 + 2.2 + 1.5 +
        /// 1.5 + 1.5 = 8.9. An empty string gives 0, so the outline collapses to zero length, and a
        /// null string throws when the foreach starts.
        /// </summary>
        private static double GetStringLength(string str)
        {
            double length = 0;

            foreach (char c in str)
            {
                // Lowercase letters and the fallback case below both add 1.5, so only uppercase
                // letters widen the estimate beyond the base rate.
                if (char.IsLower(c))
                {
                    length += 1.5;
                }
                else if (char.IsUpper(c))
                {
                    length += 2.2;
                }
                else
                {
                    length += 1.5;
                }
            }
            return length;
        }
        #endregion

        #region createArrow PS2 PS3 PS7
        /// <summary>
        /// Creates a height-2 MText in model space through the caller's transaction and tags it
        /// with the cable number. The entity goes into the drawing only when the caller commits the
        /// transaction. The text is offset by (+1, +1) from the given point, so callers pass the
        /// left end of the label box rather than the text's own anchor.
        /// </summary>
        private static void CreateMText(Point3d closestPoint, Transaction tr, Database db, string content, bool mirror, string cableNumber)
        {
            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            using (MText mtext = new MText())
            {
                mtext.Contents = content;
                // The +1 on both axes lifts the text start just inside and above the box edge that
                // callers pass as closestPoint.
                mtext.Location = new Point3d(closestPoint.X + 1, closestPoint.Y + 1, 0);
                mtext.TextHeight = 2;

                // AppendEntity must come before AddNewlyCreatedDBObject and before the xdata call,
                // because the MText has no valid ObjectId until it is in model space.
                btr.AppendEntity(mtext);
                tr.AddNewlyCreatedDBObject(mtext, true);

                ZenraRia.xDataClass xData = new ZenraRia.xDataClass();
                xData.AttachXDataToSelectionSetObjects(cableNumber, mtext.ObjectId);

            }
        }

        /// <summary>
        /// Draws a banner-shaped label outline whose width follows the estimated width of "Sysname
        /// Description", and writes that text over it. Which ConnectorInfo supplies the text
        /// depends on both side and direction: on the "OUT" side, "Left" uses ciOut and any other
        /// direction uses ciIn. On the other side this is reversed, so "Left" uses ciIn and any
        /// other direction uses ciOut.
        /// </summary>
        public static void CreateFeather(Point3d closestPoint, Transaction tr, Database db, string side, string direction, string cableNumber, ConnectorInfo ciIn, ConnectorInfo ciOut)
        {


            double length;

            // Both offsets are 1.6, so each pointed or notched end spans 1.6 units along x, and
            // the outline is 3.2 units tall (y ± 1.6).
            double filletRadiusX = 1.6;
            double filletRadiusY = 1.6;

            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
            // The comparison is an exact, case-sensitive match. Any side other than "OUT" takes
            // the left-hand branch below.
            if (side == "OUT")
            {
                // The label's near end sits 25 units right of the leader start. For example,
                // closestPoint (100, 50) gives a start of (125, 50).
                Point3d rectStartPoint = new Point3d(closestPoint.X + 25, closestPoint.Y, 0);
                Point3d rectEndPoint = new Point3d(closestPoint.X + 10, closestPoint.Y, 0);


                using (Polyline polyRect = new Polyline())
                {
                    // Vertex 0 is the leader start and vertex 1 is the tip. The near end comes to
                    // a point at start.X − 1.6, while the far end at start.X + length has a V
                    // notch cut back to start.X + length − 1.6. Vertex 7 repeats vertex 1, so the
                    // outline looks closed without setting the Closed flag.
                    if (direction == "Left")
                    {
                        // For text "AB cd" the length is 8.9. With start (125, 50), the body then
                        // runs from x 125 to 133.9, the tip is at 123.4, and the notch is at
                        // 132.3.
                        length = GetStringLength(string.Format("{0} {1}", ciOut.Sysname, ciOut.Description));
                        polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X - filletRadiusX, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X + length, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X + length - filletRadiusX, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X + length, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X - filletRadiusX, rectStartPoint.Y), 0, 0, 0);
                        // The text anchor is the box's near edge. CreateMText adds (1, 1), so the
                        // text starts at (start.X + 1, start.Y + 1).
                        CreateMText(rectStartPoint, tr, db, string.Format("{0} {1}", ciOut.Sysname, ciOut.Description), false, cableNumber);
                    }
                    else
                    {
                        // This branch mirrors the left-pointing shape: the near end at start.X is
                        // notched back, with its corners at start.X − 1.6. The far end comes to a
                        // point at start.X + length.
                        length = GetStringLength(string.Format("{0} {1}", ciIn.Sysname, ciIn.Description));
                        polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X - filletRadiusX, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X + length - filletRadiusX, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X + length, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X + length - filletRadiusX, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X - filletRadiusX, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                        CreateMText(rectStartPoint, tr, db, string.Format("{0} {1}", ciIn.Sysname, ciIn.Description), false, cableNumber);
                    }

                    // The outline is added after CreateMText has already added the text, so both
                    // entities end up in the same transaction and carry the same cable number.
                    btr.AppendEntity(polyRect);
                    tr.AddNewlyCreatedDBObject(polyRect, true);

                    // Passes the cable number with the polyline's ObjectId, which exists only
                    // after the append above.
                    ZenraRia.xDataClass xData = new ZenraRia.xDataClass();
                    xData.AttachXDataToSelectionSetObjects(cableNumber, polyRect.ObjectId);
                }
            }
            else
            {
                // On the left-hand side, the near end is 25 units left of the leader start and the
                // label grows toward smaller x by the estimated length.
                Point3d rectStartPoint = new Point3d(closestPoint.X - 25, closestPoint.Y, 0);
                Point3d rectEndPoint = new Point3d(closestPoint.X - 10, closestPoint.Y, 0);


                using (Polyline polyRect = new Polyline())
                {
                    // The near edge at start.X is notched, with its corners at start.X + 1.6. The
                    // far end comes to a point at start.X − length, so the shape points away from
                    // the leader.
                    if (direction == "Left")
                    {
                        length = GetStringLength(string.Format("{0} {1}", ciIn.Sysname, ciIn.Description));
                        polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X + filletRadiusX, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X - length + filletRadiusX, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X - length, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X - length + filletRadiusX, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X + filletRadiusX, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                        // The text anchor is moved to the far end plus 1.6, so the text starts
                        // near the pointed end. For example, with start.X = 75 and length 8.9, the
                        // anchor is at x 67.7 and the text at x 68.7.
                        CreateMText(new Point3d(rectStartPoint.X - length + filletRadiusX, rectStartPoint.Y, 0), tr, db, string.Format("{0} {1}", ciIn.Sysname, ciIn.Description), true, cableNumber);
                    }
                    else
                    {
                        // Here the near end at start.X + 1.6 is the point, and the far end is
                        // notched back to start.X − length + 1.6.
                        length = GetStringLength(string.Format("{0} {1}", ciOut.Sysname, ciOut.Description));

                        polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X + filletRadiusX, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X - length, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X - length + filletRadiusX, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X - length, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X + filletRadiusX, rectStartPoint.Y), 0, 0, 0);
                        // The text anchor uses the same far-end-plus-1.6 placement as the other
                        // left-hand branch.
                        CreateMText(new Point3d(rectStartPoint.X - length + filletRadiusX, rectStartPoint.Y, 0), tr, db, string.Format("{0} {1}", ciOut.Sysname, ciOut.Description), true, cableNumber);
                    }

                    btr.AppendEntity(polyRect);
                    tr.AddNewlyCreatedDBObject(polyRect, true);

                    ZenraRia.xDataClass xData = new ZenraRia.xDataClass();
                    xData.AttachXDataToSelectionSetObjects(cableNumber, polyRect.ObjectId);
                }
            }

        }

        /// <summary>
        /// Draws the same outlines as CreateFeather, but with a fixed length of 1.5 and no text, so
        /// only the pointed or notched head remains. It still needs a transaction on db, and it
        /// tags the polyline with the cable number.
        /// </summary>
        private void CreateArrow(Point3d closestPoint, Transaction tr, Database db, string side, string direction, string cableNumber)
        {

            // Because 1.5 is less than the 1.6 end offset, the notch vertex passes the start line
            // by 0.1. In the first branch, for example, vertex 4 is at start.X − 0.1, so the
            // outline forms a small arrowhead instead of a banner.
            double length = 1.5;

            double filletRadiusX = 1.6;
            double filletRadiusY = 1.6;

            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
            // Side handling matches CreateFeather: an exact "OUT" match places the head 25 units
            // right, and anything else places it 25 units left.
            if (side == "OUT")
            {
                Point3d rectStartPoint = new Point3d(closestPoint.X + 25, closestPoint.Y, 0);
                Point3d rectEndPoint = new Point3d(closestPoint.X + 10, closestPoint.Y, 0);

                using (Polyline polyRect = new Polyline())
                {
                    // This branch points the head toward the leader, with its tip at start.X −
                    // 1.6.
                    if (direction == "Left")
                    {

                        polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X - filletRadiusX, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X + length, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X + length - filletRadiusX, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X + length, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X - filletRadiusX, rectStartPoint.Y), 0, 0, 0);


                    }
                    else
                    {

                        // Any direction other than "Left" reverses the head, so its point lies at
                        // start.X + 1.5.
                        polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X - filletRadiusX, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X + length - filletRadiusX, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X + length, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X + length - filletRadiusX, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X - filletRadiusX, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);

                    }
                    btr.AppendEntity(polyRect);
                    tr.AddNewlyCreatedDBObject(polyRect, true);

                    ZenraRia.xDataClass xData = new ZenraRia.xDataClass();
                    xData.AttachXDataToSelectionSetObjects(cableNumber, polyRect.ObjectId);
                }
            }
            else
            {
                Point3d rectStartPoint = new Point3d(closestPoint.X - 25, closestPoint.Y, 0);
                Point3d rectEndPoint = new Point3d(closestPoint.X - 10, closestPoint.Y, 0);


                using (Polyline polyRect = new Polyline())
                {
                    if (direction == "Left")
                    {

                        // The same shapes are mirrored about the left-hand start point, reaching
                        // 1.5 units further left.
                        polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X + filletRadiusX, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X - length + filletRadiusX, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X - length, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X - length + filletRadiusX, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X + filletRadiusX, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);

                    }
                    else
                    {

                        polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X + filletRadiusX, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X - length, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X - length + filletRadiusX, rectStartPoint.Y), 0, 0, 0);
                        polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X - length, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                        polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X + filletRadiusX, rectStartPoint.Y), 0, 0, 0);


                    }
                    btr.AppendEntity(polyRect);
                    tr.AddNewlyCreatedDBObject(polyRect, true);

                    ZenraRia.xDataClass xData = new ZenraRia.xDataClass();
                    xData.AttachXDataToSelectionSetObjects(cableNumber, polyRect.ObjectId);
                }
            }

        }
        #endregion

        #region CreateRectangle PS4
        /// <summary>
        /// Draws a flat-ended box 3.2 units tall around the caller-supplied text and places that
        /// text inside it. Unlike CreateFeather, the label text comes from the text parameter, and
        /// only side affects the geometry.
        /// </summary>
        public void CreateRectangle(Point3d closestPoint, Transaction tr, Database db, string direction, string side, string cableNumber, ConnectorInfo ciIn,
            ConnectorInfo ciOut, string text
          )
        {

            double length;

            double filletRadiusX = 1.6;
            double filletRadiusY = 1.6;

            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;


            if (side == "OUT")
            {


                // This is the same 25-unit offset to the right of the leader start that the other
                // label shapes use.
                Point3d rectStartPoint = new Point3d(closestPoint.X + 25, closestPoint.Y, 0);
                Point3d rectEndPoint = new Point3d(closestPoint.X + 10, closestPoint.Y, 0);


                using (Polyline polyRect = new Polyline())
                {
                    // The box length is the estimated width of text. For example, "AB cd" gives a
                    // box from start.X to start.X + 8.9.
                    length = GetStringLength(text);
                    // The vertices run leader start, near edge midpoint, bottom-near, bottom-far,
                    // far midpoint, top-far, top-near, and back to the near midpoint. That traces
                    // a rectangle whose ends are straight lines.
                    polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X + length, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X + length, rectStartPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X + length, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                    // The text is anchored at the near edge, giving a start of (start.X + 1,
                    // start.Y + 1).
                    CreateMText(rectStartPoint, tr, db, text, false, cableNumber);




                    btr.AppendEntity(polyRect);
                    tr.AddNewlyCreatedDBObject(polyRect, true);

                    ZenraRia.xDataClass xData = new ZenraRia.xDataClass();
                    xData.AttachXDataToSelectionSetObjects(cableNumber, polyRect.ObjectId);

                }
            }
            else
            {
                Point3d rectStartPoint = new Point3d(closestPoint.X - 25, closestPoint.Y, 0);
                Point3d rectEndPoint = new Point3d(closestPoint.X - 10, closestPoint.Y, 0);


                using (Polyline polyRect = new Polyline())
                {
                    // On the left-hand side the box extends from start.X toward smaller x by the
                    // estimated width.
                    length = GetStringLength(text);
                    polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X - length, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X - length, rectStartPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X - length, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                    // The anchor is the box's far-left edge, so the text reads left to right
                    // inside the box, starting 1 unit in from that edge.
                    CreateMText(new Point3d(rectStartPoint.X - length, rectStartPoint.Y, 0), tr, db, text, true, cableNumber);





                    btr.AppendEntity(polyRect);
                    tr.AddNewlyCreatedDBObject(polyRect, true);

                    ZenraRia.xDataClass xData = new ZenraRia.xDataClass();
                    xData.AttachXDataToSelectionSetObjects(cableNumber, polyRect.ObjectId);

                }
            }

        }
        #endregion

        #region CreateRoundedRectangle PS5 PS6
        /// <summary>
        /// Draws the same text box as CreateRectangle, with an extra 1-unit leader stub before the
        /// near edge, and then queues FILLET with radius 0.7 in polyline mode on the new outline.
        /// Because it needs the Document to send the command, callers must pass the document that
        /// owns db.
        /// </summary>
        public void CreateRoundedRectangle(Point3d closestPoint, Document doc, Transaction tr, Database db, string direction, string side, string cableNumber, ConnectorInfo ciIn,
            ConnectorInfo ciOut, string text)
        {


            double length;


            double filletRadiusX = 1.6;
            double filletRadiusY = 1.6;

            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            // This is the fillet radius, kept as a string because it is written straight into the
            // command text.
            string r = "0.7";

            if (side == "OUT")
            {
                Point3d rectStartPoint = new Point3d(closestPoint.X + 25, closestPoint.Y, 0);
                Point3d rectEndPoint = new Point3d(closestPoint.X + 10, closestPoint.Y, 0);

                using (Polyline polyRect = new Polyline())
                {
                    length = GetStringLength(text);
                    // There are nine vertices here. Vertices 1 and 8 sit on the leader 1 unit
                    // before the box, and vertices 2 and 7 both sit at the near edge midpoint. The
                    // box corners are at (start.X, y ± 1.6) and (start.X + length, y ± 1.6).
                    polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X - 1, rectStartPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X + length, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X + length, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(8, new Point2d(rectStartPoint.X - 1, rectStartPoint.Y), 0, 0, 0);

                    // The text goes at the near edge of the box, as in CreateRectangle.
                    CreateMText(rectStartPoint, tr, db, text, false, cableNumber);

                    btr.AppendEntity(polyRect);
                    tr.AddNewlyCreatedDBObject(polyRect, true);

                    ZenraRia.xDataClass xData = new ZenraRia.xDataClass();
                    xData.AttachXDataToSelectionSetObjects(cableNumber, polyRect.ObjectId);


                    //Handle fillet
                    string action = $"{("_.FILLET")} {("R")} {(r)} {("P")} {("(handent \"" + polyRect.Handle.ToString() + "\")")}\n";

                    // SendStringToExecute only queues the string, so FILLET runs after this method
                    // and the caller's code return. handent finds the polyline through its handle
                    // only if the caller's transaction has committed it. The last argument echoes
                    // the command on the command line.
                    doc.SendStringToExecute(action, false, false, true);
                }
            }
            else
            {
                Point3d rectStartPoint = new Point3d(closestPoint.X - 25, closestPoint.Y, 0);
                Point3d rectEndPoint = new Point3d(closestPoint.X - 10, closestPoint.Y, 0);


                using (Polyline polyRect = new Polyline())
                {
                    length = GetStringLength(text);
                    // This is the mirror of the right-hand layout: the stub vertices sit at
                    // start.X + 1, and the box extends to start.X − length.
                    polyRect.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(1, new Point2d(rectStartPoint.X + 1, rectStartPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(2, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(3, new Point2d(rectStartPoint.X, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(4, new Point2d(rectStartPoint.X - length, rectStartPoint.Y - filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(5, new Point2d(rectStartPoint.X - length, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(6, new Point2d(rectStartPoint.X, rectStartPoint.Y + filletRadiusY), 0, 0, 0);
                    polyRect.AddVertexAt(7, new Point2d(rectStartPoint.X, rectStartPoint.Y), 0, 0, 0);
                    polyRect.AddVertexAt(8, new Point2d(rectStartPoint.X + 1, rectStartPoint.Y), 0, 0, 0);

                    // The text is anchored at the far-left box edge, as in CreateRectangle's
                    // left-hand branch.
                    CreateMText(new Point3d(rectStartPoint.X - length, rectStartPoint.Y, 0), tr, db, text, true, cableNumber);

                    btr.AppendEntity(polyRect);
                    tr.AddNewlyCreatedDBObject(polyRect, true);

                    ZenraRia.xDataClass xData = new ZenraRia.xDataClass();
                    xData.AttachXDataToSelectionSetObjects(cableNumber, polyRect.ObjectId);

                    //Handle fillet
                    string action = $"{("_.FILLET")} {("R")} {(r)} {("P")} {("(handent \"" + polyRect.Handle.ToString() + "\")")}\n";



                    // As on the right-hand side, the fillet is queued rather than run, so it acts
                    // on the committed polyline after control returns to the command line.
                    doc.SendStringToExecute(action, false, false, true);

                }
            }

        }
        #endregion
    }
}
