/*
 * Computes the four corners of a rectangle whose sides follow a given rotation. It starts from two
 * opposite corners and projects the diagonal onto the rotated X and Y axes.
 */
using Teigha.Geometry;

using System;

namespace RectangleJig
{
    public class Rectangle
    {
        public Point2d Point0 { get; set; }
        public Point2d Point1 { get; set; }
        public Point2d Point2 { get; set; }
        public Point2d Point3 { get; set; }

        public Rectangle(Point2d firstCorner, Point2d oppositeCorner, double rotation)
        {
            Vector2d v1 = new Vector2d(Math.Cos(rotation), Math.Sin(rotation));
            Vector2d v2 = new Vector2d(-Math.Sin(rotation), Math.Cos(rotation));
            Vector2d v = firstCorner.GetVectorTo(oppositeCorner);
            Point0 = firstCorner;
            // For rotation 0, corners (0,0) and (3,2) give Point1 (3,0) and Point3 (0,2).
            Point1 = firstCorner + v1 * v1.DotProduct(v);
            Point2 = oppositeCorner;
            Point3 = firstCorner + v2 * v2.DotProduct(v);
        }
    }
}
