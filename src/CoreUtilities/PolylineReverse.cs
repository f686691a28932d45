using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace CoreUtilities
{
    public static class PolylineReverse
    {
        /// <summary>
        /// Reverses the vertex order of a lightweight polyline open for write, in place. Each
        /// segment keeps its shape: its bulge changes sign and its start and end widths swap.
        /// </summary>
        public static bool ReversePolylineDirection(Polyline pline)
        {
            int n = pline.NumberOfVertices;
            List<(Point2d Point, double Bulge, double StartWidth, double EndWidth)> vertices = new List<(Point2d, double, double, double)>();
            for (int i = 0; i < n; i++)
            {
                // Segment i of the reversed polyline is segment n-2-i of the old one, run backwards
                // (for a closed polyline the closing segment n-1 wraps round).
                int j = (2 * n - 2 - i) % n;
                vertices.Add((pline.GetPoint2dAt(n - 1 - i), -pline.GetBulgeAt(j), pline.GetEndWidthAt(j), pline.GetStartWidthAt(j)));
            }
            for (int i = 0; i < n; i++)
                pline.AddVertexAt(n + i, vertices[i].Point, vertices[i].Bulge, vertices[i].StartWidth, vertices[i].EndWidth);
            for (int i = 0; i < n; i++)
                pline.RemoveVertexAt(0);
            return true;
        }
    }
}
