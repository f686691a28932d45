/*
 * Applies a text height and width factor, taken from a dialog, to the SYSNAME attribute of
 * selected frame blocks. The constructor does everything: it shows TextPropertiesWPF and stops
 * unless that is confirmed, then prompts for block references. Inside a document lock and one
 * transaction it writes the two values only on references that carry both a SYSNAME and a FRAME
 * attribute. Other references in the selection are left untouched.
 */
using System;
using System.Collections.Generic;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Application = Bricscad.ApplicationServices.Application;

namespace DrawRack
{
    class TextProperties
    {
        public TextProperties()
        {
            TextPropertiesWPF form = new TextPropertiesWPF();
            var result = form.ShowDialog();
            // GetValueOrDefault treats a null result like Cancel, so the drawing is not prompted.
            if (!result.GetValueOrDefault()) return;
            GalririoTextProperty Tproperty = form.GetTextProperties();

            List<ObjectId> containerIDs = new List<ObjectId>();
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            // This check comes after the dialog, so with no document the entered values are still
            // saved to settings by the dialog but applied nowhere.
            if (acDoc == null) return;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
            

            // Ask the user to select blocks in the drawing
            TypedValue[] filList = new TypedValue[1] {
                new TypedValue((int)DxfCode.Start, "INSERT")};

            // Assign the filter to the SelectionFilter object
            SelectionFilter filter = new SelectionFilter(filList);

            PromptSelectionResult selRes = acEd.GetSelection(filter);
            if (selRes.Status == PromptStatus.OK)
            {
                // Get the selected blocks
                SelectionSet acSSet = selRes.Value;
                ObjectIdCollection acObjIdColl = new ObjectIdCollection(acSSet.GetObjectIds());

                // Start a transaction
                using (acDoc.LockDocument())
                {
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        // Cycle through the objects in the collection
                        foreach (ObjectId acObjId in acObjIdColl)
                        {
                           

                                // Ensure we only process for block references
                                if (acObjId.ObjectClass.Name != "AcDbBlockReference")
                                {
                                    continue;
                                }

                                //Get block,attributescollection, attributes etc.
                                BlockReference blockReference = acTrans.GetObject(acObjId, OpenMode.ForWrite) as BlockReference;
                                AttributeCollection attCol = blockReference.AttributeCollection;

                                // Look for the SYSNAME attribute on frame blocks

                                bool isText = false;
                                bool isFrame = false;
                                AttributeReference attRef = new AttributeReference();
                                ObjectId attRefId = new ObjectId();
                                // Attributes are only read here; if several carry SYSNAME, the
                                // last one is changed, and FRAME only marks the block as a frame,
                                // its value unused.
                                foreach (ObjectId attId in attCol)
                                {
                                    AttributeReference attribute = acTrans.GetObject(attId, OpenMode.ForRead) as AttributeReference;

                                    if (attribute.Tag.Equals("SYSNAME"))
                                    {
                                        isText = true;
                                        attRef = attribute;
                                        attRefId = attId;
                                    }
                                    if (attribute.Tag.Equals("FRAME"))
                                    {
                                        isFrame = true;
                                    }

                                    
                                }
                                if (isText && isFrame)
                                {
                                    // Reopened by id for write so only the attribute actually
                                    // changed is upgraded from read.
                                    attRef = acTrans.GetObject(attRefId, OpenMode.ForWrite) as AttributeReference;

                                    attRef.Height = Tproperty.TextSize;

                                    attRef.WidthFactor = Tproperty.WidthFactor;

                                }
                            }
                        
                        acTrans.Commit();
                    }
                    // Repaints after the commit so the new text sizes show; it is skipped when the
                    // selection is cancelled.
                    acEd.UpdateScreen();

                }

            }



        }
    }
}
