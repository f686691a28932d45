// Stand-in for the host's Teigha.DatabaseServices objects and entities: DBObject, Entity, Line, Polyline, Circle, Arc, texts, block references and attributes, raster images.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Teigha.Colors;
using Teigha.Geometry;
using Teigha.Runtime;
using Teigha.GraphicsInterface;

namespace Teigha.DatabaseServices
{
    public enum Intersect { OnBothOperands = 0, ExtendBoth = 3 }
    public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2 }
    public enum AttachmentPoint { TopLeft = 1, MiddleCenter = 5, BottomLeft = 7 }

    public abstract partial class DBObject : Drawable, IDisposable
    {
        [NonSerialized] internal Database database;
        internal long handle, ownerHandle;
        bool erased;

        public Database Database => database;
        public ObjectId ObjectId => database == null ? ObjectId.Null : new ObjectId(database, handle);
        public ObjectId Id => ObjectId;
        public Handle Handle => new Handle(handle);
        public ObjectId OwnerId => database == null || ownerHandle == 0 ? ObjectId.Null : new ObjectId(database, ownerHandle);
        public bool IsErased => erased;
        public RXClass GetRXClass() => RXClass.GetClass(GetType());
        public void UpgradeOpen() => database?.TransactionManager.TopTransaction?.written.Add(this);
        /// <summary>
        /// This does nothing here. In the host it turns an object opened for write back to read.
        /// </summary>
        public void DowngradeOpen() { }
        public void Erase() => Erase(true);
        public virtual void Erase(bool erasing)
        {
            erased = erasing;
            if (erasing) database?.RaiseErased(this);
        }
        internal virtual void RemoveOwned(ObjectId id) { }

        // A copy that belongs to no database; its lists are copied too.
        public object Clone()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.database = null;
            copy.handle = copy.ownerHandle = 0;
            copy.erased = false;
            foreach (var f in FileFormat.Fields(GetType()))
                if (f.GetValue(copy) is IList list && !f.FieldType.IsArray) f.SetValue(copy, Activator.CreateInstance(f.FieldType, list));
            if (copy is BlockReference b) b.attributes.Clear();
            return copy;
        }

        /// <summary>
        /// This does nothing here. In the host, Dispose releases the native object behind the
        /// wrapper, and deletes it when it belongs to no database.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        public Color Color { get; set; } // null: by layer
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        public bool Visible { get; set; } = true;
        // The name of the block (or space) that holds the entity.
        public string BlockName => database != null && database.objects.TryGetValue(ownerHandle, out DBObject o) && o is BlockTableRecord b ? b.Name : "";
        /// <summary>
        /// This does nothing here, so Layer stays "0" and Color stays null. The host copies the
        /// database's current layer, colour and other settings onto the entity.
        /// </summary>
        public void SetDatabaseDefaults(Database db) { }

        internal virtual IEnumerable<Point3d> ExtentPoints => Enumerable.Empty<Point3d>();
        public virtual Extents3d GeometricExtents
        {
            get
            {
                var pts = ExtentPoints.ToList();
                if (pts.Count == 0) throw new Runtime.Exception(Runtime.ErrorStatus.NullExtents);
                var e = new Extents3d(pts[0], pts[0]);
                foreach (Point3d p in pts) e.AddPoint(p);
                return e;
            }
        }

        public virtual void TransformBy(Matrix3d transform) { }

        // Segments of lines and polylines, met in the XY plane.
        internal virtual List<Point3d> Chain => new List<Point3d>();
        /// <summary>
        /// Only straight segments meet here, and only in the XY plane. Circles and arcs have an
        /// empty chain and give no points, and Z and both graphic system markers are ignored. The
        /// host also intersects arcs and circles.
        /// </summary>
        public void IntersectWith(Entity entity, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            List<Point3d> a = Chain, b = entity.Chain;
            bool extend = intersectType == Intersect.ExtendBoth;
            for (int i = 0; i + 1 < a.Count; i++)
                for (int j = 0; j + 1 < b.Count; j++)
                {
                    Point3d p = a[i], q = b[j];
                    Vector3d r = a[i + 1] - p, s = b[j + 1] - q, pq = q - p;
                    double d = r.X * s.Y - r.Y * s.X;
                    if (Math.Abs(d) < 1e-12) continue;
                    double t = (pq.X * s.Y - pq.Y * s.X) / d, u = (pq.X * r.Y - pq.Y * r.X) / d, eps = 1e-9;
                    bool inA = (t >= -eps || extend && i == 0) && (t <= 1 + eps || extend && i == a.Count - 2);
                    bool inB = (u >= -eps || extend && j == 0) && (u <= 1 + eps || extend && j == b.Count - 2);
                    Point3d x = p + r * t;
                    if (inA && inB && !points.Any(y => y.IsEqualTo(x))) points.Add(x);
                }
        }
    }

    // Lines and polylines: a chain of straight segments.
    public abstract class Curve : Entity
    {
        /// <summary>
        /// Circles and arcs have an empty chain here. On them StartPoint, EndPoint and
        /// GetPointAtDist throw and Length is 0, while in the host their end points lie on the
        /// curve.
        /// </summary>
        public virtual Point3d StartPoint { get => Chain[0]; set => throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable); }
        public virtual Point3d EndPoint { get => Chain.Last(); set => throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable); }
        public double Length { get { var c = Chain; double l = 0; for (int i = 0; i + 1 < c.Count; i++) l += c[i].DistanceTo(c[i + 1]); return l; } }
        internal override IEnumerable<Point3d> ExtentPoints => Chain;

        public Point3d GetPointAtDist(double distance)
        {
            var c = Chain;
            for (int i = 0; i + 1 < c.Count; i++)
            {
                double l = c[i].DistanceTo(c[i + 1]);
                if (distance <= l || i + 2 == c.Count) return c[i] + (c[i + 1] - c[i]) * (l == 0 ? 0 : distance / l);
                distance -= l;
            }
            return c[0];
        }
    }

    public class Line : Curve
    {
        Point3d start, end;
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { start = pointer1; end = pointer2; }
        public override Point3d StartPoint { get => start; set => start = value; }
        public override Point3d EndPoint { get => end; set => end = value; }
        public Vector3d Delta => end - start;
        public void ReverseCurve() { Point3d s = start; start = end; end = s; }
        internal override List<Point3d> Chain => new List<Point3d> { start, end };
        public override void TransformBy(Matrix3d transform) { start = start.TransformBy(transform); end = end.TransformBy(transform); }
    }

    // A lightweight polyline; its segments are straight (bulges are kept, as src only makes straight ones).
    public class Polyline : Curve
    {
        List<Point2d> points = new List<Point2d>();
        List<double> bulges = new List<double>(), startWidths = new List<double>(), endWidths = new List<double>();
        public Polyline() { }
        public Polyline(int vertices) { }
        public bool Closed { get; set; }
        public double Elevation { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public int NumberOfVertices => points.Count;
        // Parameter i is vertex i.
        public double EndParam => Closed ? points.Count : points.Count - 1;

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            points.Insert(index, pt); bulges.Insert(index, bulge); startWidths.Insert(index, startWidth); endWidths.Insert(index, endWidth);
        }
        public void RemoveVertexAt(int index)
        {
            points.RemoveAt(index); bulges.RemoveAt(index); startWidths.RemoveAt(index); endWidths.RemoveAt(index);
        }
        public Point2d GetPoint2dAt(int index) => points[index];
        public Point3d GetPoint3dAt(int index) => new Point3d(points[index].X, points[index].Y, Elevation);
        public void SetPointAt(int index, Point2d pt) => points[index] = pt;
        public double GetBulgeAt(int index) => bulges[index];
        public double GetStartWidthAt(int index) => startWidths[index];
        public double GetEndWidthAt(int index) => endWidths[index];
        internal override List<Point3d> Chain
        {
            get
            {
                var c = Enumerable.Range(0, points.Count).Select(GetPoint3dAt).ToList();
                if (Closed && c.Count > 1) c.Add(c[0]);
                return c;
            }
        }

        public Point3d GetPointAtParameter(double value)
        {
            var c = Chain;
            int i = Math.Min((int)Math.Floor(value), c.Count - 2);
            return i < 0 ? c[0] : c[i] + (c[i + 1] - c[i]) * (value - i);
        }

        public override void TransformBy(Matrix3d transform)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Point3d p = GetPoint3dAt(i).TransformBy(transform);
                points[i] = new Point2d(p.X, p.Y);
            }
            Elevation = new Point3d(0, 0, Elevation).TransformBy(transform).Z;
        }

        // One polyline offset by offsetDist to the right of its direction (outwards of a counter-clockwise outline), corners mitred.
        public DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var c = Chain;
            int n = c.Count - 1;
            var lines = new List<(Point3d p, Vector3d d)>();
            for (int i = 0; i < n; i++)
            {
                Vector3d d = (c[i + 1] - c[i]).GetNormal();
                lines.Add((c[i] + new Vector3d(d.Y, -d.X, 0) * offsetDist, d));
            }
            var copy = (Polyline)Clone();
            for (int v = 0; v < points.Count; v++)
            {
                int before = v - 1 < 0 ? (Closed ? n - 1 : -1) : v - 1, after = v < n ? v : -1;
                Point3d q;
                if (before < 0) q = lines[after].p;
                else if (after < 0) q = lines[before].p + lines[before].d * c[before].DistanceTo(c[before + 1]);
                else
                {
                    var (p1, d1) = lines[before];
                    var (p2, d2) = lines[after];
                    double den = d1.X * d2.Y - d1.Y * d2.X;
                    q = Math.Abs(den) < 1e-12 ? p2 : p1 + d1 * (((p2 - p1).X * d2.Y - (p2 - p1).Y * d2.X) / den);
                }
                copy.points[v] = new Point2d(q.X, q.Y);
            }
            var result = new DBObjectCollection();
            result.Add(copy);
            return result;
        }

        // Adds lines and polylines that meet this one's ends, in whatever order they link up.
        public void JoinEntities(Entity[] otherEntities)
        {
            // An arc or circle has no chain here, so any one in the list ends the search and
            // throws NotApplicable. The host joins arcs as bulged segments.
            var rest = otherEntities.ToList();
            while (rest.Count > 0)
            {
                Entity found = null;
                foreach (Entity e in rest)
                {
                    List<Point3d> c = e.Chain;
                    if (c.Count < 2) continue;
                    Point3d s = StartPoint, end = EndPoint;
                    if (c[0].IsEqualTo(end)) Append(c.Skip(1));
                    else if (c.Last().IsEqualTo(end)) Append(Enumerable.Reverse(c).Skip(1));
                    else if (c.Last().IsEqualTo(s)) Prepend(c.Take(c.Count - 1));
                    else if (c[0].IsEqualTo(s)) Prepend(Enumerable.Reverse(c).Take(c.Count - 1));
                    else continue;
                    found = e;
                    break;
                }
                if (found == null) throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable);
                rest.Remove(found);
            }
        }
        void Append(IEnumerable<Point3d> pts) { foreach (Point3d p in pts) AddVertexAt(points.Count, new Point2d(p.X, p.Y), 0, 0, 0); }
        void Prepend(IEnumerable<Point3d> pts) { int i = 0; foreach (Point3d p in pts) AddVertexAt(i++, new Point2d(p.X, p.Y), 0, 0, 0); }
    }

    public class Circle : Curve
    {
        public Circle() { }
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Normal = normal; Radius = radius; }
        public Point3d Center { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double Radius { get; set; }
        /// <summary>
        /// The box is taken in the XY plane whatever Normal is. The host works out extents in the
        /// circle's own plane.
        /// </summary>
        internal override IEnumerable<Point3d> ExtentPoints => new[] { Center - new Vector3d(Radius, Radius, 0), Center + new Vector3d(Radius, Radius, 0) };
        public override void TransformBy(Matrix3d transform)
        {
            // Normal is left as it is, and the radius scales by the transformed X axis alone. The
            // host turns the normal with the circle.
            Radius *= new Vector3d(1, 0, 0).TransformBy(transform).Length;
            Center = Center.TransformBy(transform);
        }
    }

    public class Arc : Curve
    {
        public Arc() { }
        public Arc(Point3d center, double radius, double startAngle, double endAngle) { Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        // Counterclockwise from the start angle to the end angle.
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        double Sweep => ((EndAngle - StartAngle) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
        /// <summary>
        /// The extents come from 65 points sampled along the arc in XY, so they can fall a little
        /// short of the exact box the host gives.
        /// </summary>
        internal override IEnumerable<Point3d> ExtentPoints => Enumerable.Range(0, 65).Select(i => Center + new Vector3d(Math.Cos(StartAngle + Sweep * i / 64), Math.Sin(StartAngle + Sweep * i / 64), 0) * Radius);
        public override void TransformBy(Matrix3d transform)
        {
            double turn = Vector3d.XAxis.GetAngleTo(Vector3d.XAxis.TransformBy(transform), Vector3d.ZAxis);
            Radius *= Vector3d.XAxis.TransformBy(transform).Length;
            Center = Center.TransformBy(transform);
            StartAngle += turn;
            EndAngle += turn;
        }
    }

    static class TextBox
    {
        // A character is taken as 0.6 of the text height wide.
        internal static double Width(string text, double height, double widthFactor) => (text?.Length ?? 0) * height * 0.6 * widthFactor;

        // The corners of a w by h box whose anchor sits at fraction (fx, fy) of it, turned by rotation about the anchor.
        internal static IEnumerable<Point3d> Corners(Point3d anchor, double w, double h, double fx, double fy, double rotation)
        {
            Matrix3d m = Matrix3d.Rotation(rotation, Vector3d.ZAxis, anchor);
            foreach (double x in new[] { -fx * w, (1 - fx) * w })
                foreach (double y in new[] { -fy * h, (1 - fy) * h })
                    yield return new Point3d(anchor.X + x, anchor.Y + y, anchor.Z).TransformBy(m);
        }

        // The turn and scale that transform gives a text's direction.
        internal static (double angle, double scale) Turn(Matrix3d transform, double rotation)
        {
            Vector3d d = new Vector3d(Math.Cos(rotation), Math.Sin(rotation), 0).TransformBy(transform);
            return (Math.Atan2(d.Y, d.X), d.Length);
        }
    }

    public class DBText : Entity
    {
        internal int verticalMode; // 0 base, 1 bottom, 2 middle, 3 top
        Point3d position;
        // Text aligned other than left on the base line sits at AlignmentPoint; Position is then
        // its lower left corner, as the CAD works it out.
        public Point3d Position
        {
            get => HorizontalMode == TextHorizontalMode.TextLeft && verticalMode == 0 ? position : ExtentPoints.First();
            set => position = value;
        }
        public Point3d AlignmentPoint { get; set; }
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        public double WidthFactor { get; set; } = 1;
        public string TextString { get; set; } = "";
        public ObjectId TextStyleId { get; set; }
        public TextHorizontalMode HorizontalMode { get; set; }
        /// <summary>
        /// This property is write-only here. In the host, Justify can also be read.
        /// </summary>
        public AttachmentPoint Justify
        {
            set { int v = (int)value - 1; HorizontalMode = (TextHorizontalMode)(v % 3); verticalMode = 3 - v / 3; }
        }

        // Left-aligned text on the base line hangs from Position, any other from AlignmentPoint.
        internal override IEnumerable<Point3d> ExtentPoints =>
            TextBox.Corners(HorizontalMode == TextHorizontalMode.TextLeft && verticalMode == 0 ? Position : AlignmentPoint,
                TextBox.Width(TextString, Height, WidthFactor), Height, (int)HorizontalMode / 2.0, verticalMode == 2 ? 0.5 : verticalMode == 3 ? 1 : 0, Rotation);

        public override void TransformBy(Matrix3d transform)
        {
            var (angle, scale) = TextBox.Turn(transform, Rotation);
            Position = Position.TransformBy(transform);
            AlignmentPoint = AlignmentPoint.TransformBy(transform);
            Rotation = angle;
            Height *= scale;
        }
    }

    public class AttributeDefinition : DBText
    {
        public string Tag { get; set; } = "";
        public bool Constant { get; set; }
        public bool Invisible { get; set; }
        public bool Verifiable { get; set; }
        public bool LockPositionInBlock { get; set; }
    }

    public class AttributeReference : DBText
    {
        public string Tag { get; set; } = "";
        public bool Invisible { get; set; }

        // Takes the definition's text, tag and settings, placed by the block reference's transform.
        public void SetAttributeFromBlock(AttributeDefinition attributeDefinition, Matrix3d blockTransform)
        {
            AttributeDefinition d = attributeDefinition;
            Position = d.Position; AlignmentPoint = d.AlignmentPoint; Height = d.Height; Rotation = d.Rotation; WidthFactor = d.WidthFactor;
            TextString = d.TextString; TextStyleId = d.TextStyleId; HorizontalMode = d.HorizontalMode; verticalMode = d.verticalMode;
            Layer = d.Layer; Color = d.Color; LineWeight = d.LineWeight; Tag = d.Tag; Invisible = d.Invisible;
            TransformBy(blockTransform);
        }
    }

    public class MText : Entity
    {
        public string Contents { get; set; } = "";
        // The contents without formatting codes; paragraphs end in a line break.
        public string Text => Regex.Replace(Contents.Replace("\\P", "\r\n").Replace("\\~", " "), @"\\[ACFHQTWfchqtwp][^;]*;|\\[LlOoKk]|[{}]", "");
        public Point3d Location { get; set; }
        public double TextHeight { get; set; } = 2.5;
        public double Width { get; set; }
        public double Rotation { get; set; }
        public AttachmentPoint Attachment { get; set; } = AttachmentPoint.TopLeft;

        internal override IEnumerable<Point3d> ExtentPoints
        {
            get
            {
                string[] lines = Text.Split(new[] { "\r\n" }, StringSplitOptions.None);
                double w = Width > 0 ? Width : lines.Max(l => TextBox.Width(l, TextHeight, 1));
                double h = TextHeight * (lines.Length * 5 - 2) / 3.0; // lines 5/3 of the height apart
                int a = (int)Attachment - 1;
                return TextBox.Corners(Location, w, h, a % 3 / 2.0, 1 - a / 3 / 2.0, Rotation);
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            var (angle, scale) = TextBox.Turn(transform, Rotation);
            Location = Location.TransformBy(transform);
            Rotation = angle;
            TextHeight *= scale;
            Width *= scale;
        }
    }

    public class BlockReference : Entity
    {
        internal List<ObjectId> attributes = new List<ObjectId>();
        internal BlockReference() { }
        public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; BlockTableRecord = blockTableRecord; }

        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        /// <summary>
        /// This is fixed to the Z axis and read-only here. In the host the normal can be set.
        /// </summary>
        public Vector3d Normal { get; } = Vector3d.ZAxis;
        public ObjectId BlockTableRecord { get; set; }
        public UnitsValue BlockUnit { get; set; }
        public string Name => ((BlockTableRecord)BlockTableRecord.Object).Name;
        public AttributeCollection AttributeCollection => new AttributeCollection(this);
        public Matrix3d BlockTransform =>
            Matrix3d.Displacement(Position.GetAsVector()) * Matrix3d.Rotation(Rotation, Normal, Point3d.Origin)
            * new Matrix3d(new[] { ScaleFactors.X, 0, 0, 0, 0, ScaleFactors.Y, 0, 0, 0, 0, ScaleFactors.Z, 0, 0, 0, 0, 1 });
        /// <summary>
        /// This does nothing here. The host marks the reference's graphics for redraw.
        /// </summary>
        public void RecordGraphicsModified(bool setModified) { }

        // The definition's entities (attribute definitions too), transformed into place.
        public void Explode(DBObjectCollection entitySet)
        {
            foreach (ObjectId id in (BlockTableRecord)BlockTableRecord.Object)
            {
                var e = (Entity)((Entity)id.Object).Clone();
                e.TransformBy(BlockTransform);
                entitySet.Add(e);
            }
        }

        internal override IEnumerable<Point3d> ExtentPoints
        {
            get
            {
                var parts = new DBObjectCollection();
                Explode(parts);
                var shown = parts.Cast<Entity>().Where(e => !(e is AttributeDefinition d) || d.Constant)
                    .Concat(AttributeCollection.Select(id => (Entity)id.Object).Where(a => !((AttributeReference)a).Invisible));
                return shown.Where(e => e.Visible).SelectMany(e => e.ExtentPoints);
            }
        }

        // The attribute references move with their block reference.
        public override void TransformBy(Matrix3d transform)
        {
            var (angle, scale) = TextBox.Turn(transform, Rotation);
            Position = Position.TransformBy(transform);
            Rotation = angle;
            ScaleFactors = new Scale3d(ScaleFactors.X * scale, ScaleFactors.Y * scale, ScaleFactors.Z * scale);
            foreach (ObjectId id in attributes) ((Entity)id.Object).TransformBy(transform);
        }

        public override void Erase(bool erasing)
        {
            foreach (ObjectId id in attributes) id.Object.Erase(erasing);
            base.Erase(erasing);
        }

        internal override void RemoveOwned(ObjectId id) => attributes.Remove(id);
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        readonly BlockReference owner;
        internal AttributeCollection(BlockReference blockReference) { owner = blockReference; }
        List<ObjectId> Live => owner.attributes.Where(id => !id.IsErased).ToList();
        public int Count => Live.Count;
        public ObjectId this[int index] => Live[index];
        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            ObjectId id = owner.database.Add(attribute, owner);
            owner.attributes.Add(id);
            return id;
        }
        public IEnumerator<ObjectId> GetEnumerator() => Live.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // A picture placed in the drawing: its definition, and its lower-left corner and sides (Orientation).
    public class RasterImage : Entity
    {
        public ObjectId ImageDefId { get; set; }
        public CoordinateSystem3d Orientation { get; set; }
        public bool ShowImage { get; set; }
        public void AssociateRasterDef(RasterImageDef imageDef) => ImageDefId = imageDef.ObjectId;
        internal override IEnumerable<Point3d> ExtentPoints
        {
            get { var o = Orientation; return new[] { o.Origin, o.Origin + o.Xaxis, o.Origin + o.Yaxis, o.Origin + o.Xaxis + o.Yaxis }; }
        }
        public override void TransformBy(Matrix3d transform)
        {
            var o = Orientation;
            Orientation = new CoordinateSystem3d(o.Origin.TransformBy(transform), o.Xaxis.TransformBy(transform), o.Yaxis.TransformBy(transform));
        }
    }

    // The picture file behind raster images, kept in the drawing's image dictionary.
    public class RasterImageDef : DBObject
    {
        public string SourceFileName { get; set; } = "";
        public static ObjectId GetImageDictionary(Database database) =>
            database.objects.Values.OfType<DBDictionary>().FirstOrDefault(d => d.isImageDictionary && !d.IsErased)?.ObjectId ?? ObjectId.Null;
        public static ObjectId CreateImageDictionary(Database database) => database.Add(new DBDictionary { isImageDictionary = true }, null);
    }

    // Named entries, each an object owned by the dictionary.
    public class DBDictionary : DBObject
    {
        internal bool isImageDictionary;
        internal List<string> names = new List<string>();
        internal List<ObjectId> ids = new List<ObjectId>();
        int Find(string name)
        {
            for (int i = names.Count - 1; i >= 0; i--)
                if (string.Equals(names[i], name, StringComparison.OrdinalIgnoreCase) && !ids[i].IsErased) return i;
            return -1;
        }
        public bool Contains(string entryName) => Find(entryName) >= 0;
        public ObjectId GetAt(string entryName) => Find(entryName) is int i && i >= 0 ? ids[i] : throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound);
        /// <summary>
        /// A key that is already present is not replaced here. A new entry is added, and Find,
        /// which searches from the end, returns it, while the old object stays in the database. The
        /// host's SetAt replaces the entry.
        /// </summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            ObjectId id = database.Add(newValue, this);
            names.Add(searchKey); ids.Add(id);
            return id;
        }
    }
}
