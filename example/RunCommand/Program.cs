// The host's part, and no more: loads ixsato.dll, calls Initialize(), opens the stand-in's drawing,
// feeds the editor's input queue from standard input, runs the command named by the first argument
// and prints what the drawing then holds.
// Usage: RunCommand.exe [COMMAND [drawing-file]] < answers
//   an answer line is "x,y[,z]" (a point), "#<handle>" (an entity), "" (Enter), "^C" (Escape),
//   or any other text.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

static class Program
{
    static int Main(string[] args)
    {
        // The plugin is loaded from the executable's own directory, so the current working
        // directory does not affect which ixsato.dll is found.
        Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ixsato.dll"));
        Type[] types;
        // Types that derive from WPF classes, or hold WPF fields, do not load under Mono; the
        // host's part needs only the extension application and the command classes.
        try { types = plugin.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        // Only types that implement IExtensionApplication or have a public method carrying
        // CommandMethodAttribute are kept; a type whose methods cannot be reflected is dropped
        // instead of stopping the run.
        types = types.Where(t =>
        {
            try { return typeof(IExtensionApplication).IsAssignableFrom(t) || t.GetMethods().Any(m => m.IsDefined(typeof(CommandMethodAttribute))); }
            catch (System.Exception) { return false; }
        }).ToArray();
        // The first concrete extension application is used; First throws if the plugin has none,
        // and then no command runs.
        Type app = types.First(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract);
        var extension = (IExtensionApplication)Activator.CreateInstance(app);
        // Initialize runs before the arguments are checked, so it also runs when only the command
        // list is printed.
        extension.Initialize();

        var commands = types.SelectMany(t => t.GetMethods())
            .Select(m => new { Method = m, Attribute = m.GetCustomAttribute<CommandMethodAttribute>() })
            .Where(c => c.Attribute != null).ToList();
        // With no arguments, the command global names are printed in sorted order and the exit
        // code is 0.
        if (args.Length == 0)
        {
            foreach (var c in commands.OrderBy(c => c.Attribute.GlobalName))
                Console.WriteLine(c.Attribute.GlobalName);
            return 0;
        }
        // The match ignores case, so "line" finds a command registered as "LINE", and the first
        // match wins.
        var command = commands.FirstOrDefault(c => c.Attribute.GlobalName.Equals(args[0], StringComparison.OrdinalIgnoreCase));
        if (command == null)
        {
            Console.WriteLine("Unknown command: " + args[0]);
            return 1;
        }

        // The drawing is read before any answer is queued, so a "#handle" answer is resolved in
        // the loaded drawing and not in the empty one.
        Document doc = Application.DocumentManager.MdiActiveDocument;
        if (args.Length > 1)
            doc.Database.ReadDwgFile(args[1], FileShare.Read, true, null);
        if (!Console.IsInputRedirected)
            Console.WriteLine("(no answers on standard input: every prompt is cancelled)");
        else
        {
            string line;
            // Every answer is queued before the command starts, and the command's prompts take
            // them in the order they were read.
            while ((line = Console.In.ReadLine()) != null)
                doc.Editor.Queue(Answer(doc.Database, line.Trim()));
        }

        // A static command runs without an instance; otherwise a new instance is made with the
        // parameterless constructor, and the method is invoked with no arguments.
        object target = command.Method.IsStatic ? null : Activator.CreateInstance(command.Method.DeclaringType);
        command.Method.Invoke(target, null);
        Print(doc.Database);
        return 0;
    }

    /// <summary>
    /// The tests run in order: "" becomes None, "#1A" becomes the id of handle 0x1A (26), "3,4"
    /// becomes Point3d(3,4,0), and "3,4,5,6" stays plain text because it has four parts.
    /// </summary>
    static object Answer(Database db, string line)
    {
        if (line.Length == 0)
            return PromptStatus.None;
        if (line == "^C")
            return PromptStatus.Cancel;
        if (line.StartsWith("#"))
            return db.GetObjectId(false, new Handle(Convert.ToInt64(line.Substring(1), 16)), 0);
        string[] parts = line.Split(',');
        // TryParse and Parse both use the current culture, so they accept the same numbers.
        if ((parts.Length == 2 || parts.Length == 3) && parts.All(p => double.TryParse(p, out _)))
            return new Point3d(double.Parse(parts[0]), double.Parse(parts[1]), parts.Length == 3 ? double.Parse(parts[2]) : 0);
        return line;
    }

    static string Text(Point3d p) => $"({p.X},{p.Y},{p.Z})";

    /// <summary>
    /// One transaction reads the whole drawing: first the layer names, then each block with its
    /// entities, their attribute tags and values, and their XData values.
    /// </summary>
    static void Print(Database db)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            Console.WriteLine("Layers: " + string.Join(", ", layers.Cast<ObjectId>().Select(id => ((LayerTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name)));
            var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            foreach (ObjectId id in blocks)
            {
                var btr = (BlockTableRecord)tr.GetObject(id, OpenMode.ForRead);
                Console.WriteLine("Block " + btr.Name + ":");
                foreach (ObjectId entId in btr)
                {
                    var ent = (Entity)tr.GetObject(entId, OpenMode.ForRead);
                    Console.WriteLine($"  {ent.GetType().Name} #{ent.Handle} layer {ent.Layer} at {Text(ent.GeometricExtents.MinPoint)}-{Text(ent.GeometricExtents.MaxPoint)}");
                    if (ent is BlockReference br)
                        foreach (ObjectId attId in br.AttributeCollection)
                        {
                            var att = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                            Console.WriteLine($"    {att.Tag} = {att.TextString}");
                        }
                    if (ent.XData != null)
                        Console.WriteLine("    XData: " + string.Join(" | ", ent.XData.AsArray().Select(v => v.Value)));
                }
            }
            // The transaction is committed even though every object was opened only for reading.
            tr.Commit();
        }
    }
}
