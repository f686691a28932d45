// Stand-in for the host's Teigha.DatabaseServices extended data: TypedValue, ResultBuffer, DxfCode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Teigha.DatabaseServices
{
    public enum DxfCode
    {
        Start = 0,
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001,
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IEnumerable, IDisposable
    {
        readonly List<TypedValue> values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public void Add(TypedValue value) => values.Add(value);
        public TypedValue[] AsArray() => values.ToArray();
        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(values);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class ResultBufferEnumerator : IEnumerator
    {
        readonly List<TypedValue> values;
        int index = -1;
        internal ResultBufferEnumerator(List<TypedValue> values) { this.values = values; }
        public TypedValue Current => values[index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++index < values.Count;
        public void Reset() => index = -1;
    }

    public abstract partial class DBObject
    {
        // All applications' data in one list, each group starting with its 1001 application name.
        internal List<TypedValue> xdata = new List<TypedValue>();

        static List<List<TypedValue>> Groups(IEnumerable<TypedValue> values)
        {
            var groups = new List<List<TypedValue>>();
            foreach (TypedValue v in values)
                if (v.TypeCode == (int)DxfCode.ExtendedDataRegAppName) groups.Add(new List<TypedValue> { v });
                else if (groups.Count > 0) groups.Last().Add(v);
            return groups;
        }

        // Setting replaces the data of each application named in the buffer; a name with nothing after it removes that application's data.
        public ResultBuffer XData
        {
            get => xdata.Count == 0 ? null : new ResultBuffer(xdata.ToArray());
            // This stub does not check the RegAppTable. The host throws when an application name
            // in the buffer is not registered.
            set
            {
                var groups = Groups(xdata);
                foreach (var g in Groups(value?.AsArray() ?? new TypedValue[0]))
                {
                    int i = groups.FindIndex(x => (string)x[0].Value == (string)g[0].Value);
                    if (i >= 0) groups.RemoveAt(i);
                    if (g.Count > 1) groups.Insert(i >= 0 ? i : groups.Count, g);
                }
                xdata = groups.SelectMany(g => g).ToList();
            }
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            var g = Groups(xdata).FirstOrDefault(x => string.Equals((string)x[0].Value, applicationName, StringComparison.OrdinalIgnoreCase));
            return g == null ? null : new ResultBuffer(g.ToArray());
        }
    }
}
