// Stand-in for the host's Teigha.Runtime namespace: commands, extension applications, runtime classes and the host's exception.
using System;
using System.Collections.Generic;

namespace Teigha.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>
    /// The host's attribute also has constructors that take a group name, a localized name and
    /// command flags; only the global name is kept here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    // The runtime class of a database object: its AcDb class name and its DXF name (what selection filters name).
    public class RXClass
    {
        static readonly Dictionary<string, string[]> Names = new Dictionary<string, string[]>
        {
            ["DBText"] = new[] { "AcDbText", "TEXT" },
            ["AttributeReference"] = new[] { "AcDbAttribute", "ATTRIB" },
            ["AttributeDefinition"] = new[] { "AcDbAttributeDefinition", "ATTDEF" },
            ["Polyline"] = new[] { "AcDbPolyline", "LWPOLYLINE" },
            ["BlockReference"] = new[] { "AcDbBlockReference", "INSERT" },
            ["Table"] = new[] { "AcDbTable", "ACAD_TABLE" },
            ["RasterImage"] = new[] { "AcDbRasterImage", "IMAGE" },
        };
        static readonly Dictionary<Type, RXClass> Classes = new Dictionary<Type, RXClass>();

        RXClass(string name, string dxfName) { Name = name; DxfName = dxfName; }
        public string Name { get; }
        public string DxfName { get; }

        public static RXClass GetClass(Type type)
        {
            if (!Classes.TryGetValue(type, out RXClass c))
            {
                string[] n = Names.TryGetValue(type.Name, out string[] known) ? known : new[] { "AcDb" + type.Name, type.Name.ToUpperInvariant() };
                Classes[type] = c = new RXClass(n[0], n[1]);
            }
            return c;
        }
    }

    /// <summary>
    /// Only nine of the host's many statuses exist here.
    /// </summary>
    public enum ErrorStatus { InvalidInput, KeyNotFound, NullObjectId, WasErased, UnknownHandle, NullExtents, NotApplicable, NotTopTransaction, FilerError }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base("e" + errorStatus) { }
    }
}
