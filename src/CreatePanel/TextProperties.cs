/*
 * Shows the text properties dialog and, only on OK, passes its size and width factor to
 * SetPanelNames, which changes the picked blocks in one transaction under a document lock and then
 * redraws the screen.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using DrawRack;

namespace CreatePanel
{
    /// <summary>
    /// Asks for a text size and width factor, then sets them on the TERMNAME/PATCHNAME attribute
    /// of each selected panel block; blocks without one are passed over.
    /// </summary>
    class TextProperties
    {
        public TextProperties()
        {
            TextPropertiesWPF form = new TextPropertiesWPF();
            // Closing the dialog without OK counts as a cancel.
            if (!form.ShowDialog().GetValueOrDefault()) return;
            SetPanelNames(form.GetTextProperties());
        }

        /// <summary>
        /// Can also be called directly with a property set, without the dialog; it returns with no
        /// change when no document is open or the selection is not OK.
        /// </summary>
        public static void SetPanelNames(GalririoTextProperty tproperty)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            // The filter lets only block references be picked, so each id read below is a
            // BlockReference.
            SelectionFilter sf = new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, "INSERT") });
            PromptSelectionResult acPSR = doc.Editor.GetSelection(sf);
            if (acPSR.Status != PromptStatus.OK) return;
            using (doc.LockDocument())
            using (Transaction trns = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in acPSR.Value.GetObjectIds())
                {
                    BlockReference br = trns.GetObject(id, OpenMode.ForRead) as BlockReference;
                    foreach (ObjectId attId in br.AttributeCollection)
                    {
                        // Every attribute is opened for write, but only the two name tags get the
                        // new height and width factor.
                        AttributeReference attRef = (AttributeReference)trns.GetObject(attId, OpenMode.ForWrite);
                        if (attRef.Tag.Equals("TERMNAME") || attRef.Tag.Equals("PATCHNAME"))
                        {
                            attRef.Height = tproperty.TextSize;
                            attRef.WidthFactor = tproperty.WidthFactor;
                        }
                    }
                }
                // Without Commit the changes are discarded when the transaction is disposed.
                trns.Commit();
            }
            doc.Editor.UpdateScreen();
        }
    }
}
