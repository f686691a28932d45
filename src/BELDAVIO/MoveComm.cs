/*
 * Prompts for a selection filtered to block references (DXF type INSERT) and, if the prompt
 * succeeds, opens MoveCommGUI modally with the selected object ids; otherwise it shows an alert
 * saying that no blocks were selected.
 */
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;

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
            // DXF group code 0 filters on entity type, so only INSERT entities can be picked.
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
                // Every status other than OK leads here, including a cancelled prompt, so the
                // alert also appears when the user presses Escape.
                Application.ShowAlertDialog("The number of selected blocks: 0");
            }
        }


    }
}
