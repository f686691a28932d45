// Stand-in for the host's Teigha.DatabaseServices drawing database: Database, ObjectId/Handle, the symbol tables and collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1 }
    public enum UnitsValue { Millimeters = 4, Centimeters = 5 }
    public enum LineWeight { LineWeight030 = 30, ByLayer = -1 }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);
    public delegate void ObjectErasedEventHandler(object sender, ObjectErasedEventArgs e);

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject obj) { DBObject = obj; }
        public DBObject DBObject { get; }
    }

    public class ObjectErasedEventArgs : EventArgs
    {
        public ObjectErasedEventArgs(DBObject obj) { DBObject = obj; }
        public DBObject DBObject { get; }
    }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString("X");
    }

    // An object's id: its database and handle.
    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(Database db, long handle) { Database = db; handle_ = handle; }
        readonly long handle_;
        public static ObjectId Null => default;
        public Database Database { get; }
        public Handle Handle => new Handle(handle_);
        public bool IsNull => Database == null || handle_ == 0;
        public bool IsValid => !IsNull && Database.objects.ContainsKey(handle_);
        public bool IsErased => IsValid && Database.objects[handle_].IsErased;
        public RXClass ObjectClass => IsValid ? Database.objects[handle_].GetRXClass() : null;
        internal DBObject Object => IsValid ? Database.objects[handle_] : throw new Runtime.Exception(Runtime.ErrorStatus.NullObjectId);
        public DBObject GetObject(OpenMode mode) => Database.TransactionManager.GetObject(this, mode, false);
        public bool Equals(ObjectId o) => o.Database == Database && o.handle_ == handle_ || o.IsNull && IsNull;
        public override bool Equals(object o) => o is ObjectId id && Equals(id);
        public override int GetHashCode() => IsNull ? 0 : handle_.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => "(" + handle_ + ")";
    }

    public partial class Database : IDisposable
    {
        internal readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        long nextHandle = 1;

        // buildDefaultDrawing makes the tables of an empty drawing; a database for ReadDwgFile gets them from the file.
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            if (!buildDefaultDrawing) return;
            var bt = new BlockTable(); Add(bt, null); BlockTableId = bt.ObjectId;
            bt.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            bt.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            var lt = new LayerTable(); Add(lt, null); LayerTableId = lt.ObjectId;
            lt.Add(new LayerTableRecord { Name = "0" });
            var rt = new RegAppTable(); Add(rt, null); RegAppTableId = rt.ObjectId;
            rt.Add(new RegAppTableRecord { Name = "ACAD" });
            var st = new TextStyleTable(); Add(st, null);
            Textstyle = st.Add(new TextStyleTableRecord { Name = "Standard" });
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId RegAppTableId { get; private set; }
        public ObjectId Textstyle { get; set; }
        public ObjectId Tablestyle { get; set; }
        public ObjectId CurrentSpaceId => ((BlockTable)BlockTableId.Object)[BlockTableRecord.ModelSpace];
        public string Filename { get; private set; } = "";

        public event ObjectEventHandler ObjectAppended;
        public event ObjectEventHandler ObjectModified;
        public event ObjectErasedEventHandler ObjectErased;

        /// <summary>
        /// createIfNotFound and identifier are ignored here, so an unknown handle always throws.
        /// The host makes an id for it when createIfNotFound is true.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (!objects.ContainsKey(objHandle.Value)) throw new Runtime.Exception(Runtime.ErrorStatus.UnknownHandle);
            return new ObjectId(this, objHandle.Value);
        }

        // Makes obj resident under owner; the open transaction drops it again unless it is committed.
        internal ObjectId Add(DBObject obj, DBObject owner)
        {
            obj.database = this;
            obj.handle = nextHandle++;
            obj.ownerHandle = owner?.handle ?? 0;
            objects[obj.handle] = obj;
            TransactionManager.TopTransaction?.added.Add(obj);
            ObjectAppended?.Invoke(this, new ObjectEventArgs(obj));
            return obj.ObjectId;
        }

        internal void Drop(DBObject obj)
        {
            objects.Remove(obj.handle);
            if (objects.TryGetValue(obj.ownerHandle, out DBObject owner)) owner.RemoveOwned(obj.ObjectId);
            obj.database = null;
        }

        internal void RaiseModified(DBObject obj) => ObjectModified?.Invoke(this, new ObjectEventArgs(obj));
        internal void RaiseErased(DBObject obj) => ObjectErased?.Invoke(this, new ObjectErasedEventArgs(obj));

        // Copies block sourceBlockName of source in as a new definition named destinationBlockName (blocks it uses come along).
        public ObjectId Insert(string sourceBlockName, string destinationBlockName, Database source, bool preserveSourceDatabase)
        {
            var srcBt = (BlockTable)source.BlockTableId.Object;
            var src = (BlockTableRecord)srcBt[sourceBlockName].Object;
            var bt = (BlockTable)BlockTableId.Object;
            var btr = (BlockTableRecord)src.Clone();
            btr.Name = destinationBlockName;
            btr.entities.Clear();
            ObjectId id = bt.Add(btr);
            foreach (ObjectId entId in src)
            {
                var ent = (Entity)entId.Object.Clone();
                if (ent is BlockReference br)
                {
                    string name = ((BlockTableRecord)br.BlockTableRecord.Object).Name;
                    br.BlockTableRecord = bt.Has(name) ? bt[name] : Insert(name, name, source, true);
                    // Nested references lose their attributes in this stub, while the host's
                    // insert copies them along.
                    br.attributes.Clear();
                }
                btr.AppendEntity(ent);
            }
            InsertEnded?.Invoke(this, EventArgs.Empty);
            return id;
        }

        public event EventHandler InsertEnded;

        /// <summary>
        /// Does nothing in this stub, while the host frees the database here.
        /// </summary>
        public void Dispose() { }
    }

    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
    }

    public static class SymbolUtilityServices
    {
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny("<>/\\\":;?*,=`".ToCharArray()) >= 0 || !allowVerticalBar && name.Contains("|"))
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
        }
    }

    // Named records; names compare without case, as the host's do.
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal List<ObjectId> records = new List<ObjectId>();
        IEnumerable<ObjectId> Live => records.Where(id => !id.IsErased);
        ObjectId Find(string name) => Live.FirstOrDefault(id => string.Equals(((SymbolTableRecord)id.Object).Name, name, StringComparison.OrdinalIgnoreCase));
        public ObjectId this[string name] => Find(name) is var id && !id.IsNull ? id : throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound);
        public bool Has(string name) => !Find(name).IsNull;
        /// <summary>
        /// This stub accepts a name already in the table. The host throws for a duplicate record
        /// name.
        /// </summary>
        public ObjectId Add(SymbolTableRecord record)
        {
            ObjectId id = database.Add(record, this);
            records.Add(id);
            return id;
        }
        internal override void RemoveOwned(ObjectId id) => records.Remove(id);
        public IEnumerator<ObjectId> GetEnumerator() => Live.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = "";
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class LayerTableRecord : SymbolTableRecord { }
    public class RegAppTable : SymbolTable { }
    public class RegAppTableRecord : SymbolTableRecord { }
    public class TextStyleTable : SymbolTable { }
    public class TextStyleTableRecord : SymbolTableRecord { }

    // A block definition (or model / paper space): its entities, in the order appended.
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal List<ObjectId> entities = new List<ObjectId>();
        public bool Explodable { get; set; } = true;
        public bool IsLayout => Name == ModelSpace || Name == PaperSpace;
        public bool HasAttributeDefinitions => this.Any(id => id.Object is AttributeDefinition);
        /// <summary>
        /// Always a new blank 32 by 32 bitmap in this stub, not the block's stored preview.
        /// </summary>
        public System.Drawing.Bitmap PreviewIcon => new System.Drawing.Bitmap(32, 32);

        public ObjectId AppendEntity(Entity entity)
        {
            ObjectId id = database.Add(entity, this);
            entities.Add(id);
            return id;
        }

        /// <summary>
        /// directOnly and forceValidity are ignored, so only references naming this block itself
        /// come back. The host, with directOnly false, also gives references of blocks that nest
        /// it.
        /// </summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity) =>
            new ObjectIdCollection(database.objects.Values.OfType<BlockReference>().Where(b => !b.IsErased && b.BlockTableRecord == ObjectId).Select(b => b.ObjectId).ToArray());

        internal override void RemoveOwned(ObjectId id) => entities.Remove(id);
        public IEnumerator<ObjectId> GetEnumerator() => entities.Where(id => !id.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // The view that the editor shows.
    public class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public Point3d Target { get; }
        public Vector3d ViewDirection { get; } = Vector3d.ZAxis;
        public double ViewTwist { get; }
    }

    public class DBObjectCollection : IEnumerable
    {
        readonly List<DBObject> items = new List<DBObject>();
        public int Count => items.Count;
        public DBObject this[int index] => items[index];
        public int Add(DBObject obj) { items.Add(obj); return items.Count - 1; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>
    {
        readonly List<ObjectId> items = new List<ObjectId>();
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { items.AddRange(ids); }
        public int Count => items.Count;
        public int Add(ObjectId id) { items.Add(id); return items.Count - 1; }
        public IEnumerator<ObjectId> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class IdMapping { }
}

// Named by usings in src; nothing of them is used.
namespace Teigha.LayerManager { class _Placeholder { } }
namespace Bricscad.DatabaseServices { class _Placeholder { } }
