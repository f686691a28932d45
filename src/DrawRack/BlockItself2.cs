using System.Collections.Generic;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace DrawRack
{
    /// <summary>
    /// Draws a free view of a device: its outline, x wide and y high, as a new block that the user
    /// places with the cursor, with the device's attributes. Cancelling the placement leaves the
    /// drawing as it was.
    /// </summary>
    class BlockItself2
    {
        public BlockItself2(double x, double y, double z, string model, string sysname, string ip, string power,
            List<string> options, List<string> hard_options)
            : this(x, y, z, model, sysname, ip, power, "", options, hard_options)
        {
        }

        public BlockItself2(double x, double y, double z, string model, string sysname, string ip, string power, string location,
            List<string> options, List<string> hard_options)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            using (doc.LockDocument())
            {
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr = BlockItself.NewDefinition(tr, doc.Database, model, x, y);
                    if (new MyBlockJig().DragMe(btr.ObjectId, out Point3d position).Status != PromptStatus.OK) return;
                    BlockReference br = BlockItself.Insert(tr, doc.Database, btr, position);
                    BlockItself.AddAttributes(tr, btr, br, "SYSNAME", sysname, model, ip, power, location, options, hard_options, x, y);
                    tr.Commit();
                }
            }
        }
    }
}
