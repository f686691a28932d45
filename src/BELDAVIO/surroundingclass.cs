using System;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using ITCC.ItemsFilter;
using System.Net.Mail;
using System.Data.Common;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Teigha.Colors;
using Teigha.GraphicsInterface;

namespace BELDAVIO
{
    public static class SurroundingClass
    {
        /// <summary>
        /// Fillets two lines: each is trimmed back from the corner by the tangent distance and the
        /// arc between the two tangent points is appended to btr.
        /// </summary>
        public static bool FilletTwoLines(Line oLine1, Line oLine2, double oFilletRadius, Database oDataBase, BlockTableRecord btr, Transaction tr)
        {
            // Find intersection point between the two lines
            Point3dCollection intersectCollection = new Point3dCollection();
            oLine1.IntersectWith(oLine2, Intersect.ExtendBoth, intersectCollection, IntPtr.Zero, IntPtr.Zero);
            if (intersectCollection.Count > 0)
            {
                Point3d intersectPt = intersectCollection[0];
                // A line whose end point meets the corner is turned round, so that its start point does.
                if (oLine1.EndPoint.DistanceTo(intersectPt) < oLine1.StartPoint.DistanceTo(intersectPt)) oLine1.ReverseCurve();
                if (oLine2.EndPoint.DistanceTo(intersectPt) < oLine2.StartPoint.DistanceTo(intersectPt)) oLine2.ReverseCurve();
                Vector3d oLine1Delta = oLine1.Delta;
                Vector3d oLine2Delta = oLine2.Delta;
                double angBetween = oLine1Delta.GetAngleTo(oLine2Delta);
                // Tangent length from the corner is r / tan(θ/2); for r = 2 and θ = 90°, tan(45°)
                // = 1, so each line is trimmed 2 units.
                double distTan = oFilletRadius / Math.Tan(angBetween / 2);
                // The distance is measured from the start point, the end nearest the corner.
                Point3d pt1On1 = oLine1.GetPointAtDist(distTan);
                oLine1.StartPoint = pt1On1;
                Point3d pt1On2 = oLine2.GetPointAtDist(distTan);
                oLine2.StartPoint = pt1On2;
                Line3d l1 = new Line3d(pt1On1, oLine1Delta.GetPerpendicularVector());
                Line3d l2 = new Line3d(pt1On2, oLine2Delta.GetPerpendicularVector());
                var intersectionbetweenPerpendicular = l1.IntersectWith(l2);
                // The arc normal is fixed to +Z, so the construction assumes both lines lie in a
                // plane parallel to XY.
                CircularArc3d cArc = new CircularArc3d(intersectionbetweenPerpendicular[0], new Vector3d(0, 0, 1), oFilletRadius);
                var pt1OnArc = cArc.IntersectWith(new LineSegment3d(intersectPt, intersectionbetweenPerpendicular[0]));
                // The arc runs counterclockwise the short way round, from the tangent point that lies clockwise of the other.
                double angle1 = Vector3d.XAxis.GetAngleTo(pt1On1 - cArc.Center, Vector3d.ZAxis), angle2 = Vector3d.XAxis.GetAngleTo(pt1On2 - cArc.Center, Vector3d.ZAxis);
                bool firstIsClockwise = (pt1On1 - cArc.Center).CrossProduct(pt1On2 - cArc.Center).Z > 0;
                AddToBtr(btr, tr, new Arc(cArc.Center, cArc.Radius, firstIsClockwise ? angle1 : angle2, firstIsClockwise ? angle2 : angle1));
            }

            // Returns false when the lines never intersect and nothing was changed.
            return intersectCollection.Count > 0;
        }

        /// <summary>
        /// Appending must come before AddNewlyCreatedDBObject so the transaction tracks an object
        /// already owned by the block.
        /// </summary>
        private static void AddToBtr(BlockTableRecord btr, Transaction tr, Entity EntityIn)
        {
            btr.AppendEntity(EntityIn);
            tr.AddNewlyCreatedDBObject(EntityIn, true);
        }


    }
}
