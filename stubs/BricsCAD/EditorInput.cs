// Stand-in for Bricscad.EditorInput (the host's command line: prompts, selections and jigs).
//
// The input queue (the stand-in's own API, for tests and the example):
// - Editor.Queue(params object[] answers) appends answers; Editor.Answers is the Queue<object> under it.
//   Every prompt takes the next answer. An empty queue answers Cancel, so nothing ever waits.
// - An answer is a Point3d (a pick), a string (typed text: GetDouble parses it, GetPoint parses
//   "x,y" or "x,y,z"), a double or an int, an ObjectId (a picked
//   entity), an ObjectId[] (a picked selection), PromptStatus.None (Enter) or PromptStatus.Cancel
//   (Escape); a PromptStatus answer comes back as that status. An answer that the prompt cannot use is
//   passed over, as the host asks again, and the next one is taken.
// - GetEntity / GetNestedEntity: a Point3d picks the topmost (last drawn) entity of the current space
//   whose GeometricExtents contain it in X and Y, and PickedPoint is the point; GetNestedEntity takes an
//   attribute of the block reference found there when the point is in the attribute's extents. An
//   ObjectId is taken as it is. An entity of a class that the options do not allow is rejected (the
//   reject message is written) and the next answer is taken.
// - GetSelection: an ObjectId[] is taken; two Point3d in a row make a crossing window (one alone picks
//   as GetEntity does); Enter gives Error (nothing selected). The filter is then applied.
//   SelectCrossingWindow / SelectAll / SelectLast evaluate the drawing by extents and
//   SelectionFilter: DxfCode 0 type name (INSERT, LINE, LWPOLYLINE, MTEXT, TEXT, CIRCLE, ARC, HATCH,
//   IMAGE, ...), 8 layer, 2 block name, 1001 xdata application, 1000 xdata text (of the application
//   named before it in the filter); patterns take * and comma lists, in any case. SelectAll covers
//   model and paper space, the others the current space. An empty selection has status Error and Value
//   null.
// - Drag(jig): the next answer goes to the jig's Sampler through JigPrompts.AcquirePoint (a Point3d or
//   "x,y") or AcquireAngle (a Point3d seen from the base point, or a number in degrees); then Update
//   (EntityJig) or WorldDraw (DrawJig) runs and the result is OK with the value. None, Cancel and
//   Keyword come back as that status.
// - Keywords (of a jig's point prompt): a string answer matching a keyword (any case) gives StringResult =
//   the keyword and status Keyword.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.EditorInput
{
    public enum PromptStatus { None = 5000, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public enum SamplerStatus { OK, NoChange, Cancel }

    [Flags]
    public enum UserInputControls
    {
        NullResponseAccepted = 1,
        Accept3dCoordinates = 2,
        NoZeroResponseAccepted = 8,
        NoNegativeResponseAccepted = 16,
        AnyBlankTerminatesInput = 512,
    }

    public enum CursorType { RubberBand = 2 }

    public class Editor
    {
        readonly Document document;

        internal Editor(Document document) => this.document = document;

        // The input queue: see the top of this file.
        public Queue<object> Answers { get; } = new Queue<object>();

        public void Queue(params object[] answers)
        {
            foreach (object answer in answers) Answers.Enqueue(answer);
        }

        public Matrix3d CurrentUserCoordinateSystem { get; } = Matrix3d.Identity;

        public void WriteMessage(string message, params object[] parameter) =>
            Console.Write(parameter.Length == 0 ? message : string.Format(message, parameter));

        // There is no screen: these change nothing.
        public void Regen() { }
        public void UpdateScreen() { }
        public ViewTableRecord GetCurrentView() => new ViewTableRecord();
        public void SetCurrentView(ViewTableRecord value) { }

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            Point3d point = default;
            PromptStatus status = Ask(null, a => ReadPoint(a, out point), out string keyword);
            return new PromptPointResult(status, keyword, point);
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            string text = null;
            PromptStatus status = Ask(null, a => (text = a as string) != null, out _);
            return new PromptResult(status, text);
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            double value = 0;
            PromptStatus status = Ask(null, a => ReadNumber(a, out value), out string keyword);
            return new PromptDoubleResult(status, keyword, value);
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            ObjectId id = ObjectId.Null;
            Point3d picked = default;
            PromptStatus status = Ask(null, a => ReadEntity(a, false, options, out id, out picked), out string keyword);
            return new PromptEntityResult(status, keyword, id, picked);
        }

        public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions options)
        {
            ObjectId id = ObjectId.Null;
            Point3d picked = default;
            PromptStatus status = Ask(null, a => ReadEntity(a, true, null, out id, out picked), out string keyword);
            return new PromptNestedEntityResult(status, keyword, id, picked);
        }

        public PromptSelectionResult GetSelection() => AskSelection(null);
        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => AskSelection(null);
        public PromptSelectionResult GetSelection(SelectionFilter filter) => AskSelection(filter);

        PromptSelectionResult AskSelection(SelectionFilter filter)
        {
            while (true)
            {
                object answer = Next();
                if (answer is PromptStatus status)
                    return status == PromptStatus.None ? Selected(new ObjectId[0]) : new PromptSelectionResult(status, null);
                if (answer is ObjectId[] ids)
                    return Selected(Read(tr => ids.Where(id => Matches((Entity)tr.GetObject(id, OpenMode.ForRead), filter)).ToArray()));
                if (answer is Point3d p)
                {
                    if (Answers.Count > 0 && Answers.Peek() is Point3d)
                        return SelectCrossingWindow(p, (Point3d)Answers.Dequeue(), filter);
                    ObjectId id = Pick(p, false);
                    return Selected(id.IsNull ? new ObjectId[0]
                        : Read(tr => Matches((Entity)tr.GetObject(id, OpenMode.ForRead), filter)) ? new[] { id } : new ObjectId[0]);
                }
            }
        }

        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2) => SelectCrossingWindow(pt1, pt2, null);
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2, SelectionFilter filter) => Selected(InWindow(pt1, pt2, true, filter));
        public PromptSelectionResult SelectAll(SelectionFilter filter) => Selected(Entities(true, e => Matches(e, filter)).ToArray());

        public PromptSelectionResult SelectLast()
        {
            ObjectId id = LastEntity();
            return Selected(id.IsNull ? new ObjectId[0] : new[] { id });
        }


        public void SetImpliedSelection(ObjectId[] selectedObjects) { } // shown only, like a highlight

        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts(this);
            SamplerStatus sampled = jig.Sample(prompts);
            if (prompts.Result != null && prompts.Result.Status != PromptStatus.OK) return prompts.Result;
            if (sampled == SamplerStatus.Cancel) return new PromptResult(PromptStatus.Cancel, null);
            if (sampled == SamplerStatus.OK) jig.Apply();
            return prompts.Result ?? new PromptResult(PromptStatus.OK, null);
        }

        // The last entity of the current space, ObjectId.Null when there is none (Utils.EntLast).
        internal ObjectId LastEntity() => Entities(false, e => true).LastOrDefault();

        object Next() => Answers.Count > 0 ? Answers.Dequeue() : PromptStatus.Cancel;

        // Takes answers until one that the prompt can use: a status, a keyword, or one that read accepts.
        internal PromptStatus Ask(KeywordCollection keywords, Func<object, bool> read, out string keyword)
        {
            keyword = null;
            while (true)
            {
                object answer = Next();
                if (answer is PromptStatus status) return status;
                if (keywords != null && (keyword = keywords.Match(answer as string)) != null) return PromptStatus.Keyword;
                if (read(answer)) return PromptStatus.OK;
            }
        }

        internal static bool ReadPoint(object answer, out Point3d point)
        {
            point = default;
            if (answer is Point3d p) { point = p; return true; }
            if (!(answer is string text)) return false;
            var values = new List<double>();
            foreach (string part in text.Split(','))
            {
                if (!double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)) return false;
                values.Add(value);
            }
            if (values.Count < 2 || values.Count > 3) return false;
            point = new Point3d(values[0], values[1], values.Count == 3 ? values[2] : 0);
            return true;
        }

        internal static bool ReadNumber(object answer, out double value)
        {
            value = 0;
            switch (answer)
            {
                case double d: value = d; return true;
                case int i: value = i; return true;
                case string text: return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                default: return false;
            }
        }

        bool ReadEntity(object answer, bool nested, PromptEntityOptions options, out ObjectId id, out Point3d picked)
        {
            picked = answer is Point3d p ? p : default;
            id = answer is ObjectId given ? given : answer is Point3d ? Pick(picked, nested) : ObjectId.Null;
            if (id.IsNull || options == null) return !id.IsNull;
            ObjectId chosen = id;
            if (Read(tr => options.Allows((Entity)tr.GetObject(chosen, OpenMode.ForRead)))) return true;
            WriteMessage(options.RejectMessage ?? "");
            return false;
        }

        // The topmost entity of the current space whose extents contain the point in X and Y; when nested,
        // an attribute of a block reference found there whose extents contain the point.
        ObjectId Pick(Point3d point, bool nested)
        {
            ObjectId id = Entities(false, e => Contains(e, point)).LastOrDefault();
            if (!nested || id.IsNull) return id;
            return Read(tr =>
            {
                if (tr.GetObject(id, OpenMode.ForRead) is BlockReference reference)
                    foreach (ObjectId attributeId in reference.AttributeCollection)
                        if (Contains((Entity)tr.GetObject(attributeId, OpenMode.ForRead), point)) return attributeId;
                return id;
            });
        }

        ObjectId[] InWindow(Point3d a, Point3d b, bool crossing, SelectionFilter filter)
        {
            double x0 = Math.Min(a.X, b.X), x1 = Math.Max(a.X, b.X), y0 = Math.Min(a.Y, b.Y), y1 = Math.Max(a.Y, b.Y);
            return Entities(false, e => Extents(e, out Extents3d x) && Matches(e, filter) && (crossing
                ? x.MinPoint.X <= x1 && x.MaxPoint.X >= x0 && x.MinPoint.Y <= y1 && x.MaxPoint.Y >= y0
                : x.MinPoint.X >= x0 && x.MaxPoint.X <= x1 && x.MinPoint.Y >= y0 && x.MaxPoint.Y <= y1)).ToArray();
        }

        static PromptSelectionResult Selected(ObjectId[] ids) => ids.Length == 0
            ? new PromptSelectionResult(PromptStatus.Error, null)
            : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));

        // The entities of the current space (or of model and paper space), in drawing order, that keep accepts.
        List<ObjectId> Entities(bool allSpaces, Func<Entity, bool> keep) => Read(tr =>
        {
            Database db = document.Database;
            var spaces = new List<ObjectId> { db.CurrentSpaceId };
            if (allSpaces)
            {
                var table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                spaces = new List<ObjectId> { table[BlockTableRecord.ModelSpace], table[BlockTableRecord.PaperSpace] };
            }
            var ids = new List<ObjectId>();
            foreach (ObjectId spaceId in spaces)
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForRead))
                    if (tr.GetObject(id, OpenMode.ForRead) is Entity e && keep(e)) ids.Add(id);
            return ids;
        });

        T Read<T>(Func<Transaction, T> read)
        {
            using (Transaction tr = document.Database.TransactionManager.StartTransaction())
            {
                T value = read(tr);
                tr.Commit();
                return value;
            }
        }

        // Entities without extents (an empty text, ...) are not found by points or windows.
        static bool Extents(Entity e, out Extents3d extents)
        {
            try { extents = e.GeometricExtents; return true; }
            catch (Teigha.Runtime.Exception) { extents = default; return false; }
        }

        static bool Contains(Entity e, Point3d p) => Extents(e, out Extents3d x)
            && x.MinPoint.X <= p.X && p.X <= x.MaxPoint.X && x.MinPoint.Y <= p.Y && p.Y <= x.MaxPoint.Y;

        static bool Matches(Entity e, SelectionFilter filter)
        {
            if (filter == null) return true;
            string application = null;
            foreach (TypedValue item in filter.GetFilter())
            {
                string pattern = Convert.ToString(item.Value, CultureInfo.InvariantCulture);
                switch ((int)item.TypeCode)
                {
                    case 0: if (!WcMatch(e.GetRXClass().DxfName, pattern)) return false; break;
                    case 8: if (!WcMatch(e.Layer, pattern)) return false; break;
                    case 2: if (!(e is BlockReference reference && WcMatch(reference.Name, pattern))) return false; break;
                    case 1001:
                        application = pattern;
                        if (XData(e, application).Count == 0) return false;
                        break;
                    case 1000: if (!XData(e, application).Any(v => v.TypeCode == 1000 && WcMatch(v.Value as string, pattern))) return false; break;
                    default: throw new NotSupportedException("The stand-in's SelectionFilter does not take DXF code " + item.TypeCode + ".");
                }
            }
            return true;
        }

        // The xdata items of the applications whose names match (all when null), each from its 1001 item on.
        static List<TypedValue> XData(Entity e, string application)
        {
            var items = new List<TypedValue>();
            bool take = false;
            ResultBuffer xdata = e.XData;
            if (xdata == null) return items;
            foreach (TypedValue item in xdata)
            {
                if (item.TypeCode == 1001) take = application == null || WcMatch(item.Value as string, application);
                if (take) items.Add(item);
            }
            return items;
        }


        // The host's wildcard match as the filters use it: * for any text, commas between alternatives, any case.
        internal static bool WcMatch(string value, string pattern) => value != null && pattern.Split(',').Any(p =>
            Regex.IsMatch(value, "^" + Regex.Escape(p).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline));
    }

    class KeywordCollection
    {
        readonly List<string> keywords = new List<string>();

        internal void Add(string globalName) => keywords.Add(globalName);

        // The keyword that the text names (any case), else null.
        internal string Match(string text) => keywords.FirstOrDefault(k => string.Equals(k, text, StringComparison.OrdinalIgnoreCase));
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) => Message = message;

        public string Message { get; set; }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }

        public bool AllowNone { get; set; }
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
    }

    public class PromptDoubleOptions : PromptOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }

        // As at the host, it is offered only with UseDefaultValue, which src does not set: Enter gives None.
        public double DefaultValue { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        readonly List<(Type type, bool exactMatch)> allowed = new List<(Type, bool)>();

        public PromptEntityOptions(string message) : base(message) { }

        public bool AllowNone { get; set; }
        public bool AllowObjectOnLockedLayer { get; set; }
        internal string RejectMessage { get; private set; }

        public void SetRejectMessage(string message) => RejectMessage = message;

        public void AddAllowedClass(Type type, bool exactMatch) => allowed.Add((type, exactMatch));

        internal bool Allows(Entity e) => allowed.Count == 0 || allowed.Any(a => a.exactMatch ? e.GetType() == a.type : a.type.IsInstanceOfType(e));
    }

    public class PromptNestedEntityOptions : PromptOptions
    {
        public PromptNestedEntityOptions(string message) : base(message) { }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult) => Value = value;

        public Point3d Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string stringResult, double value) : base(status, stringResult) => Value = value;

        public double Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, string stringResult, ObjectId objectId, Point3d pickedPoint) : base(status, stringResult)
        {
            ObjectId = objectId;
            PickedPoint = pickedPoint;
        }

        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    public class PromptNestedEntityResult : PromptEntityResult
    {
        internal PromptNestedEntityResult(PromptStatus status, string stringResult, ObjectId objectId, Point3d pickedPoint)
            : base(status, stringResult, objectId, pickedPoint) { }
    }

    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status, null) => Value = value;

        public SelectionSet Value { get; }
    }

    public class SelectionFilter
    {
        readonly TypedValue[] value;

        public SelectionFilter(TypedValue[] value) => this.value = value;

        public TypedValue[] GetFilter() => value;
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        readonly ObjectId[] ids;

        internal SelectionSet(ObjectId[] ids) => this.ids = ids;

        public static SelectionSet FromObjectIds(ObjectId[] ids) => new SelectionSet(ids);

        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
        public IEnumerator<SelectedObject> GetEnumerator() => ids.Select(id => new SelectedObject(id)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId objectId) => ObjectId = objectId;

        public ObjectId ObjectId { get; }
    }

    public abstract class Jig
    {
        internal Jig() { }

        protected abstract SamplerStatus Sampler(JigPrompts prompts);

        internal SamplerStatus Sample(JigPrompts prompts) => Sampler(prompts);

        internal abstract void Apply();
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) => Entity = entity;

        protected Entity Entity { get; }

        protected abstract bool Update();

        internal override void Apply() => Update();
    }

    public abstract class DrawJig : Jig
    {
        protected abstract bool WorldDraw(Teigha.GraphicsInterface.WorldDraw draw);

        internal override void Apply() => WorldDraw(new Teigha.GraphicsInterface.WorldDraw());
    }

    // What a jig's Sampler asks with; each Acquire takes the next answer of the editor's queue.
    public class JigPrompts
    {
        readonly Editor editor;

        internal JigPrompts(Editor editor) => this.editor = editor;

        // The result of the last Acquire, which Drag returns.
        internal PromptResult Result { get; private set; }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            Point3d point = default;
            PromptStatus status = editor.Ask(options.Keywords, a => Editor.ReadPoint(a, out point), out string keyword);
            var result = new PromptPointResult(status, keyword, point);
            Result = result;
            return result;
        }

        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options)
        {
            double angle = 0;
            PromptStatus status = editor.Ask(options.Keywords, a =>
            {
                if (a is Point3d p)
                {
                    angle = Math.Atan2(p.Y - options.BasePoint.Y, p.X - options.BasePoint.X);
                    if (angle < 0) angle += 2 * Math.PI;
                    return true;
                }
                if (!Editor.ReadNumber(a, out double degrees)) return false;
                angle = degrees * Math.PI / 180;
                return true;
            }, out string keyword);
            var result = new PromptDoubleResult(status, keyword, angle);
            Result = result;
            return result;
        }
    }

    public abstract class JigPromptOptions
    {
        internal JigPromptOptions() { }

        public string Message { get; set; }
        internal KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; }
        public UserInputControls UserInputControls { get; set; }
        public CursorType Cursor { get; set; }
    }

    public abstract class JigPromptGeometryOptions : JigPromptOptions
    {
        internal JigPromptGeometryOptions() { }

        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class JigPromptPointOptions : JigPromptGeometryOptions
    {
        public JigPromptPointOptions() { }

        public JigPromptPointOptions(string message) => Message = message;

        // The global keywords are separated by spaces.
        public JigPromptPointOptions(string messageAndKeywords, string globalKeywords) : this(messageAndKeywords)
        {
            foreach (string keyword in globalKeywords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Keywords.Add(keyword);
        }
    }

    public class JigPromptAngleOptions : JigPromptGeometryOptions
    {
        public JigPromptAngleOptions(string message) => Message = message;
    }
}
