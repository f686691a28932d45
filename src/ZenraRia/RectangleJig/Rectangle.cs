/*
 * Builds the four corners of a rectangle from two opposite corners and a rotation in radians. It
 * projects the diagonal onto the rotated X and Y axes, so the sides stay parallel to those axes.
 */
using Teigha.Geometry;
using System;

namespace ZenraRia.RectangleJig
{
    public class Rectangle
    {
        public Point2d Point0 { get; set; }
        public Point2d Point1 { get; set; }
        public Point2d Point2 { get; set; }
        public Point2d Point3 { get; set; }

        public Rectangle(
            Point2d firstCorner,
            Point2d oppositeCorner,
            double rotation
        )
        {
            var angleX = new Vector2d(Math.Cos(rotation), Math.Sin(rotation));

            // Get perpendicular direction
            var angleY = new Vector2d(-Math.Sin(rotation), Math.Cos(rotation));

            // Get diagonal direction and length
            var l = firstCorner.GetVectorTo(oppositeCorner);

            // Project length to X axis
            Point0 = firstCorner;
            // Example: rotation 0, first (0,0), opposite (3,2) gives the diagonal (3,2), so Point1
            // is (3,0) and Point3 is (0,2).
            Point1 = firstCorner + angleX * angleX.DotProduct(l);
            Point2 = oppositeCorner;
            Point3 = firstCorner + angleY * angleY.DotProduct(l);
        }

    }
}
