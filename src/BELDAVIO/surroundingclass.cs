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
        /// Computes a fillet between two lines by trimming each back by the tangent distance and
        /// locating the arc centre. Both lines are modified in place, yet nothing is appended to
        /// the drawing.
        /// </summary>
        public static bool FilletTwoLines(Line oLine1, Line oLine2, double oFilletRadius, Database oDataBase, BlockTableRecord btr, Transaction tr)
        {
            // Find intersection point between the two lines
            Point3dCollection intersectCollection = new Point3dCollection();
            oLine1.IntersectWith(oLine2, Intersect.ExtendBoth, intersectCollection, IntPtr.Zero, IntPtr.Zero);
            if (intersectCollection.Count > 0)
            {
                Point3d intersectPt = intersectCollection[0];
                Vector3d oLine1Delta = oLine1.Delta;
                Vector3d oLine2Delta = oLine2.Delta;
                double angBetween = oLine1Delta.GetAngleTo(oLine2Delta);
                // Tangent length from the corner is r / tan(θ/2); for r = 2 and θ = 90°, tan(45°)
                // = 1, so each line is trimmed 2 units.
                double distTan = oFilletRadius / Math.Tan(angBetween / 2);
                // The distance is measured from the start point, so the start point is assumed to
                // be the end nearest the corner.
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
            }

            // Returns true even when the lines never intersect and nothing was changed.
            return true;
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
