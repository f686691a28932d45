using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System.Linq;

namespace BELDAVIO
{
    class MoveComm
    {
        public MoveComm()
        {
          
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // DXF group code 0 is the entity type, so only block references (INSERT) can be
            // selected.
            TypedValue[] filterlist = new TypedValue[1] { new TypedValue(0, "INSERT") };
            SelectionFilter filter = new SelectionFilter(filterlist);
            // Start by selecting the block references
            PromptSelectionResult psr = ed.GetSelection(filter);
            if (psr.Status == PromptStatus.OK)
            {
                SelectionSet sel = psr.Value;
                ObjectIdCollection ids = new ObjectIdCollection(sel.GetObjectIds());
                MoveCommGUI client = new MoveCommGUI(ids);
                client.ShowDialog();
            }
            else
            {
                // Any status other than OK, including a cancel, shows this count of zero.
                Application.ShowAlertDialog("The number of selected blocks: 0");
            }
        }



        /// <summary>
        /// Realigns the comments of the selected devices as MoveCommGUI does, in the order and
        /// with the hidden flags that the BELDAVIO window saves ("sys", "pow", "loc", "ip"; "0"
        /// hides): the first comment takes the topmost of the four rows at the block's X, at
        /// height 2.5, the others follow at 2. Racks, chassis and blocks without the four comments
        /// are left as they are.
        /// </summary>
        public static void MoveComments(System.Collections.Generic.IList<string> order, System.Collections.Generic.IList<string> hidden)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            PromptSelectionResult psr = doc.Editor.GetSelection(new SelectionFilter(new TypedValue[] { new TypedValue(0, "INSERT") }));
            if (psr.Status != PromptStatus.OK)
                return;
            var tags = new System.Collections.Generic.Dictionary<string, string> { { "sys", "SYSNAME" }, { "pow", "POWER" }, { "loc", "LOCATION" }, { "ip", "IP" } };
            using (doc.LockDocument())
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in psr.Value.GetObjectIds())
                {
                    BlockReference br = tr.GetObject(id, OpenMode.ForWrite) as BlockReference;
                    if (br == null) continue;
                    var atts = new System.Collections.Generic.Dictionary<string, AttributeReference>();
                    bool excluded = false;
                    foreach (ObjectId attId in br.AttributeCollection)
                    {
                        AttributeReference ar = (AttributeReference)tr.GetObject(attId, OpenMode.ForWrite);
                        atts[ar.Tag] = ar;
                        excluded |= ar.Tag == "RACK" || ar.Tag.Contains("FRAME");
                    }
                    if (excluded || !tags.Values.All(atts.ContainsKey)) continue;
                    double[] ys = tags.Values.Select(t => atts[t].AlignmentPoint.Y).OrderBy(y => y).ToArray();
                    for (int i = 0; i < 4; i++)
                    {
                        AttributeReference ar = atts[tags[order[i]]];
                        ar.AlignmentPoint = new Point3d(br.Position.X, ys[3 - i], 0);
                        ar.Height = i == 0 ? 2.5 : 2;
                        ar.Invisible = hidden[i] == "0";
                    }
                }
                tr.Commit();
            }
        }
    }
}
