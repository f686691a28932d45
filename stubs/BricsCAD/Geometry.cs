// Stand-in for the host's Teigha.Geometry namespace (points, vectors, matrices with real arithmetic), its Extents3d (which the host keeps in
// Teigha.DatabaseServices) and the Teigha.BoundaryRepresentation namespace that src names.
using System;
using System.Collections.Generic;

namespace Teigha.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public double GetDistanceTo(Point2d p) => (p - this).Length;
        public Vector2d GetVectorTo(Point2d p) => p - this;
        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public double DotProduct(Vector2d v) => X * v.X + Y * v.Y;
        public static Vector2d operator *(Vector2d a, double s) => new Vector2d(a.X * s, a.Y * s);
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double DistanceTo(Point3d p) => (p - this).Length;
        public Vector3d GetVectorTo(Point3d p) => p - this;
        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);
        public Point3d TransformBy(Matrix3d m) => m.Apply(this);
        // The point's coordinates in the plane's own system (the one Matrix3d.WorldToPlane gives).
        public Point2d Convert2d(Plane plane)
        {
            Point3d q = TransformBy(Matrix3d.WorldToPlane(plane));
            return new Point2d(q.X, q.Y);
        }
        public bool IsEqualTo(Point3d p) => DistanceTo(p) <= 1e-10;
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        /// <summary>
        /// == compares the coordinates exactly in this stub, unlike the host's Point3d, whose ==
        /// tests equality within the global tolerance as IsEqualTo does, so points that differ only
        /// by rounding are unequal here.
        /// </summary>
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object o) => o is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 961);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vector3d GetNormal() { double l = Length; return l == 0 ? this : this / l; }
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public double GetAngleTo(Vector3d v) => Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / (Length * v.Length))));
        // Counterclockwise about the reference vector, from 0 to 2 pi.
        public double GetAngleTo(Vector3d v, Vector3d reference)
        {
            double a = GetAngleTo(v);
            return CrossProduct(v).DotProduct(reference) < 0 ? 2 * Math.PI - a : a;
        }
        // The host's arbitrary axis rule.
        public Vector3d GetPerpendicularVector()
        {
            Vector3d n = GetNormal();
            Vector3d w = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? new Vector3d(0, 1, 0) : ZAxis;
            return w.CrossProduct(n).GetNormal();
        }
        public Vector3d TransformBy(Matrix3d m) => m.Apply(this);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
    }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class Point3dCollection : System.Collections.ObjectModel.Collection<Point3d>
    {
    }

    public class Plane
    {
        public Plane(Point3d origin, Vector3d normal) { PointOnPlane = origin; Normal = normal.GetNormal(); }
        internal Point3d PointOnPlane { get; }
        internal Vector3d Normal { get; }
    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis) { Origin = origin; Xaxis = xAxis; Yaxis = yAxis; }
        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
    }

    public struct Matrix3d
    {
        // Row-major 4x4, m[row * 4 + column]; the default value is the identity.
        readonly double[] m;
        public Matrix3d(double[] data) { m = data; }
        double[] E => m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public static Matrix3d Identity => new Matrix3d(null);

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        public static Matrix3d Scaling(double s, Point3d center) =>
            new Matrix3d(new double[] { s, 0, 0, center.X * (1 - s), 0, s, 0, center.Y * (1 - s), 0, 0, s, center.Z * (1 - s), 0, 0, 0, 1 });

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            var r = new Matrix3d(new double[] {
                t * x * x + c,     t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c,     t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c,     0,
                0, 0, 0, 1 });
            Vector3d o = center.GetAsVector();
            return Displacement(o) * r * Displacement(-o);
        }

        // The plane's system in world coordinates: its X axis by the arbitrary axis rule.
        public static Matrix3d PlaneToWorld(Vector3d normal) => PlaneToWorld(new Plane(Point3d.Origin, normal));

        public static Matrix3d WorldToPlane(Plane plane) => PlaneToWorld(plane).Inverse();

        static Matrix3d PlaneToWorld(Plane plane)
        {
            Vector3d z = plane.Normal, x = z.GetPerpendicularVector(), y = z.CrossProduct(x).GetNormal();
            Point3d o = plane.PointOnPlane;
            return new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
        }

        public CoordinateSystem3d CoordinateSystem3d
        {
            get { double[] e = E; return new CoordinateSystem3d(new Point3d(e[3], e[7], e[11]), new Vector3d(e[0], e[4], e[8]), new Vector3d(e[1], e[5], e[9])); }
        }

        internal Point3d Apply(Point3d p)
        {
            double[] e = E;
            return new Point3d(e[0] * p.X + e[1] * p.Y + e[2] * p.Z + e[3],
                               e[4] * p.X + e[5] * p.Y + e[6] * p.Z + e[7],
                               e[8] * p.X + e[9] * p.Y + e[10] * p.Z + e[11]);
        }

        internal Vector3d Apply(Vector3d v)
        {
            double[] e = E;
            return new Vector3d(e[0] * v.X + e[1] * v.Y + e[2] * v.Z,
                                e[4] * v.X + e[5] * v.Y + e[6] * v.Z,
                                e[8] * v.X + e[9] * v.Y + e[10] * v.Z);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] x = a.E, y = b.E, r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return new Matrix3d(r);
        }

        // Gauss-Jordan elimination with partial pivoting.
        public Matrix3d Inverse()
        {
            double[] a = (double[])E.Clone(), inv = Identity.E;
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
                if (a[p * 4 + c] == 0) throw new InvalidOperationException("Matrix is singular.");
                for (int k = 0; k < 4; k++)
                {
                    double t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
                    t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t;
                }
                double d = a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r * 4 + c];
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            return new Matrix3d(inv);
        }
    }

    // A straight line through a point along a direction: an infinite Line3d or a LineSegment3d.
    public abstract class LinearEntity3d
    {
        protected LinearEntity3d(Point3d point, Vector3d direction) { PointOnLine = point; Direction = direction; }
        internal Point3d PointOnLine { get; }
        internal Vector3d Direction { get; }
        internal virtual bool Bounded => false;
    }

    public class Line3d : LinearEntity3d
    {
        public Line3d(Point3d point, Vector3d direction) : base(point, direction) { }

        // The point where the two lines meet, or null when they are parallel or skew.
        public Point3d[] IntersectWith(Line3d line)
        {
            Vector3d d1 = Direction, d2 = line.Direction, n = d1.CrossProduct(d2);
            double nn = n.DotProduct(n);
            if (nn <= 1e-20 * d1.DotProduct(d1) * d2.DotProduct(d2)) return null;
            Vector3d w = line.PointOnLine - PointOnLine;
            Point3d q1 = PointOnLine + d1 * (w.CrossProduct(d2).DotProduct(n) / nn);
            Point3d q2 = line.PointOnLine + d2 * (w.CrossProduct(d1).DotProduct(n) / nn);
            return q1.DistanceTo(q2) <= 1e-8 ? new[] { q1 } : null;
        }
    }

    public class LineSegment3d : LinearEntity3d
    {
        public LineSegment3d(Point3d start, Point3d end) : base(start, end - start) { }
        internal override bool Bounded => true;
    }

    public class CircularArc3d
    {
        // A full circle.
        public CircularArc3d(Point3d center, Vector3d normal, double radius) { this.center = center; this.normal = normal.GetNormal(); this.radius = radius; }
        readonly Point3d center;
        readonly Vector3d normal;
        readonly double radius;
        public Point3d Center => center;
        public double Radius => radius;

        // The points where the line meets the circle, or null when there are none.
        public Point3d[] IntersectWith(LinearEntity3d line)
        {
            const double tol = 1e-8;
            Point3d a = line.PointOnLine;
            Vector3d d = line.Direction, ac = a - center;
            var ts = new List<double>();
            double dn = d.DotProduct(normal);
            if (Math.Abs(dn) <= tol * d.Length)
            {
                // In the circle's plane (or parallel to it): solve |a + t d - c| = r.
                if (Math.Abs(ac.DotProduct(normal)) > tol) return null;
                double qa = d.DotProduct(d), qb = 2 * d.DotProduct(ac), qc = ac.DotProduct(ac) - radius * radius;
                double disc = qb * qb - 4 * qa * qc;
                if (disc < -tol) return null;
                if (disc <= tol) ts.Add(-qb / (2 * qa));
                else { ts.Add((-qb - Math.Sqrt(disc)) / (2 * qa)); ts.Add((-qb + Math.Sqrt(disc)) / (2 * qa)); }
            }
            else
            {
                // Through the plane: one point, on the circle or not.
                double t = (center - a).DotProduct(normal) / dn;
                if (Math.Abs((a + d * t).DistanceTo(center) - radius) <= tol) ts.Add(t);
            }
            var result = new List<Point3d>();
            foreach (double t in ts)
                if (!line.Bounded || (t >= -tol && t <= 1 + tol)) result.Add(a + d * t);
            return result.Count == 0 ? null : result.ToArray();
        }
    }
}

namespace Teigha.DatabaseServices
{
    using Teigha.Geometry;

    // The host keeps Extents3d in DatabaseServices.
    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d p)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }

        // The box around the eight transformed corners.
        public void TransformBy(Matrix3d m)
        {
            Point3d a = MinPoint, b = MaxPoint;
            var e = new Extents3d(a.TransformBy(m), a.TransformBy(m));
            foreach (double x in new[] { a.X, b.X })
                foreach (double y in new[] { a.Y, b.Y })
                    foreach (double z in new[] { a.Z, b.Z })
                        e.AddPoint(new Point3d(x, y, z).TransformBy(m));
            this = e;
        }
    }
}

namespace Teigha.BoundaryRepresentation
{
    // Named by a using in src; nothing of it is used.
    class _Placeholder { }
}
