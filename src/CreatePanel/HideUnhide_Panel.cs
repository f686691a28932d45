/*
 * Toggles the visibility of the name attribute on each selected block reference. The user picks
 * INSERT entities, and in one transaction each block's attributes are scanned for the first
 * TERMNAME or PATCHNAME tag. That attribute is opened for write and switched between visible and
 * hidden. Blocks without either tag are left unchanged, and everything is committed together.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

namespace CreatePanel
{
    class HideUnhide_Panel
    {
        public HideUnhide_Panel()
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) { return; }
            Database db = doc.Database;
            Editor ed = doc.Editor;
            TypedValue[] tvs = new TypedValue[]
                            {
                                new TypedValue((int)DxfCode.Start, "INSERT")
                            };
            SelectionFilter sf = new SelectionFilter(tvs);
            PromptSelectionResult acPSR = ed.GetSelection(sf);
            // Cancelling the selection leaves the drawing untouched.
            if (acPSR.Status == PromptStatus.OK)
            {
                SelectionSet selSet = acPSR.Value;
                ObjectIdCollection acObjIdColl = new ObjectIdCollection(selSet.GetObjectIds());
                DocumentLock docLock = doc.LockDocument();
                using (docLock)
                {
                    //Lock the Database     
                    using (Transaction trns = db.TransactionManager.StartTransaction())
                    {
                        foreach (ObjectId ent in acObjIdColl)
                        {
                            AttributeReference attRef_temp = null;
                            BlockReference ent2 = trns.GetObject(ent, OpenMode.ForRead) as BlockReference;
                            AttributeCollection attributeCollection = ent2.AttributeCollection;
                            foreach (ObjectId attributeId in attributeCollection)
                            {
                                DBObject obj = trns.GetObject(attributeId, OpenMode.ForRead);
                                attRef_temp = obj as AttributeReference;
                                // The break after the toggle means only the first matching
                                // attribute per block changes, even if a block holds both tags.
                                if (attRef_temp.Tag.Equals("TERMNAME") || attRef_temp.Tag.Equals("PATCHNAME"))
                                {
                                    // Only the matched attribute is upgraded to write; the others
                                    // stay read-only.
                                    attRef_temp.UpgradeOpen();
                                    if (attRef_temp.Visible)
                                    {
                                        attRef_temp.Visible = false;
                                    }
                                    else
                                    {
                                        attRef_temp.Visible = true;
                                    }
                                    break;
                                }
                            }
                        }
                        trns.Commit();
                    }
                }
            }
            else
            { }
        }
    }
}
