// Stand-in for the host's drawing files (Database.ReadDwgFile / SaveAs): not DWG but the stand-in's own line-based text format.
//
// The format: a first line "BRICSCAD-STANDIN-DRAWING 1"; lines "Textstyle<TAB>value" and "Tablestyle<TAB>value"; then every object
// (tables, records, block definitions, entities, attribute references, erased ones too) as a line "#<hex handle> <type name>" followed
// by one line "<field><TAB>value" per field of the object. A value is "~" (null), "'" + text (a string), a number, a name (an enum),
// a hex handle (an ObjectId, 0 = null), or "[" + its parts joined by TAB (lists, arrays, points, colours, typed values: each part
// escaped: \\ \t \n \r). A field declared as object holds [type name, value].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Teigha.DatabaseServices
{
    public enum DwgVersion { Current = 29 }

    public partial class Database
    {
        const string Magic = "BRICSCAD-STANDIN-DRAWING 1";

        /// <summary>
        /// The version argument is ignored. The host writes a DWG file of the version asked for.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            var lines = new List<string> { Magic, "Textstyle\t" + FileFormat.Encode(Textstyle, typeof(ObjectId)), "Tablestyle\t" + FileFormat.Encode(Tablestyle, typeof(ObjectId)) };
            foreach (DBObject obj in objects.Values.OrderBy(o => o.handle))
            {
                lines.Add("#" + obj.handle.ToString("X") + " " + obj.GetType().FullName);
                lines.AddRange(FileFormat.Fields(obj.GetType()).Where(f => f.Name != "handle").Select(f => f.Name + "\t" + FileFormat.Encode(f.GetValue(obj), f.FieldType)));
            }
            File.WriteAllLines(fileName, lines, Encoding.UTF8);
            Filename = fileName;
        }

        /// <summary>
        /// shareMode, allowCPConversion and password are ignored here. The host uses the password
        /// to open protected drawings.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare shareMode, bool allowCPConversion, string password)
        {
            string[] lines = File.ReadAllLines(fileName, Encoding.UTF8);
            if (lines.Length == 0 || lines[0] != Magic) throw new Runtime.Exception(Runtime.ErrorStatus.FilerError);
            objects.Clear();
            DBObject obj = null;
            Dictionary<string, FieldInfo> fields = null;
            foreach (string line in lines.Skip(1))
            {
                if (line.StartsWith("#"))
                {
                    string[] head = line.Substring(1).Split(' ');
                    obj = (DBObject)Activator.CreateInstance(Type.GetType(head[1], true), true);
                    obj.database = this;
                    obj.handle = Convert.ToInt64(head[0], 16);
                    objects[obj.handle] = obj;
                    fields = FileFormat.Fields(obj.GetType()).ToDictionary(f => f.Name);
                    continue;
                }
                int tab = line.IndexOf('\t');
                string name = line.Substring(0, tab), value = line.Substring(tab + 1);
                if (obj != null) fields[name].SetValue(obj, FileFormat.Decode(value, fields[name].FieldType, this));
                else if (name == "Textstyle") Textstyle = (ObjectId)FileFormat.Decode(value, typeof(ObjectId), this);
                else if (name == "Tablestyle") Tablestyle = (ObjectId)FileFormat.Decode(value, typeof(ObjectId), this);
            }
            nextHandle = objects.Keys.DefaultIfEmpty(0).Max() + 1;
            BlockTableId = objects.Values.OfType<BlockTable>().First().ObjectId;
            LayerTableId = objects.Values.OfType<LayerTable>().First().ObjectId;
            RegAppTableId = objects.Values.OfType<RegAppTable>().First().ObjectId;
            Filename = fileName;
        }
    }

    static class FileFormat
    {
        // The instance fields of a type and its bases (up to DBObject's base), base fields first.
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(GraphicsInterface.Drawable); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsNotSerialized);
        }

        static Type ItemType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        internal static string Encode(object value, Type type)
        {
            if (value == null) return "~";
            if (type == typeof(object)) return List(new[] { value.GetType().FullName, Encode(value, value.GetType()) });
            if (value is string s) return "'" + Escape(s);
            if (value is ObjectId id) return id.IsNull ? "0" : id.Handle.Value.ToString("X");
            if (value is double d) return d.ToString("R", CultureInfo.InvariantCulture);
            if (type.IsPrimitive || type.IsEnum) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is IList list) return List(list.Cast<object>().Select(x => Encode(x, ItemType(type))));
            return List(Fields(type).Select(f => Encode(f.GetValue(value), f.FieldType)));
        }

        internal static object Decode(string text, Type type, Database db)
        {
            if (text == "~") return null;
            if (type == typeof(object)) { var p = Parts(text); return Decode(p[1], Type.GetType(p[0], true), db); }
            if (type == typeof(string)) return Unescape(text.Substring(1));
            if (type == typeof(ObjectId)) { long h = Convert.ToInt64(text, 16); return h == 0 ? ObjectId.Null : new ObjectId(db, h); }
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            var parts = Parts(text);
            if (type.IsArray)
            {
                Array a = Array.CreateInstance(type.GetElementType(), parts.Count);
                for (int i = 0; i < parts.Count; i++) a.SetValue(Decode(parts[i], type.GetElementType(), db), i);
                return a;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (string part in parts) list.Add(Decode(part, ItemType(type), db));
                return list;
            }
            object obj = FormatterServices.GetUninitializedObject(type);
            foreach (var (f, part) in Fields(type).Zip(parts, (f, part) => (f, part))) f.SetValue(obj, Decode(part, f.FieldType, db));
            return obj;
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string List(IEnumerable<string> parts) => "[" + string.Join("\t", parts.Select(Escape));

        // An empty list is "[" alone; escaped parts hold no raw TAB.
        static List<string> Parts(string text) => text.Length == 1 ? new List<string>() : text.Substring(1).Split('\t').Select(Unescape).ToList();

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\') { c = s[++i]; c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c; }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
