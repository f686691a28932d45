/*
 * Toggles whether the Slot and Row attribute definitions in the definitions behind the user's
 * selected block references are invisible, then regenerates the view. The whole command runs in
 * the constructor. It prompts for block references and locks the document. It then opens each
 * reference and its definition for write, flips the flags once per definition, marks the
 * reference's graphics modified and commits. Regen and UpdateScreen run even when the selection is
 * cancelled.
 */
using System;
using System.Collections.Generic;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Application = Bricscad.ApplicationServices.Application;

namespace DrawRack
{
    class HUH_Slots
    {
        public HUH_Slots()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
            

            // Ask the user to select blocks in the drawing
            TypedValue[] filList = new TypedValue[1] {
                new TypedValue((int)DxfCode.Start, "INSERT")};

            // Assign the filter to the SelectionFilter object
            SelectionFilter filter = new SelectionFilter(filList);

            // A cancelled or failed selection skips every edit.
            PromptSelectionResult selRes = acEd.GetSelection(filter);
            if (selRes.Status == PromptStatus.OK)
            {
                // Get the selected blocks
                SelectionSet acSSet = selRes.Value;
                ObjectIdCollection acObjIdColl = new ObjectIdCollection(acSSet.GetObjectIds());

                // Start a transaction
                using (acDoc.LockDocument())
                {
                    using (Transaction acTrans = acDoc.TransactionManager.StartTransaction())
                    {
                        // Tracks definitions already flipped; without it, two references to the
                        // same block would flip the flags twice and leave them unchanged, and
                        // three would flip them once.
                        HashSet<ObjectId> toggledDefs = new HashSet<ObjectId>();
                        // Cycle through the objects in the collection
                        foreach (ObjectId acObjId in acObjIdColl)
                        {
                            
                                // Ensure we only process for block references
                                if (acObjId.ObjectClass.Name != "AcDbBlockReference")
                                {
                                    // The class name is compared exactly, so objects of other
                                    // classes that pass the INSERT filter are skipped before being
                                    // opened.
                                    continue;
                                }


                                BlockReference blockReference = acTrans.GetObject(acObjId, OpenMode.ForWrite) as BlockReference;
                                AttributeCollection attCol = blockReference.AttributeCollection;
                                ObjectId blockTableRecordId = blockReference.BlockTableRecord;
                                BlockTableRecord blkTblRec = (BlockTableRecord)acTrans.GetObject(blockTableRecordId, OpenMode.ForWrite); // grab block


                                // Toggle the visibility of the Slot and Row attribute definitions



                                List<AttributeDefinition> attributeDefinitionList = new List<AttributeDefinition>();
                                int attributeCount = 0; // count of Slot and Row attributes in the block 
                                // A block picked through several references is toggled only once.
                                bool firstVisit = toggledDefs.Add(blockTableRecordId);
                                foreach (var attDefId in blkTblRec)
                                {


                                    // On repeat visits the loop still walks the definition but
                                    // changes nothing.
                                    if (firstVisit && attDefId.ObjectClass.Name == "AcDbAttributeDefinition")
                                    {
                                        AttributeDefinition attribute = acTrans.GetObject(attDefId, OpenMode.ForWrite) as AttributeDefinition;

                                        // Tags are compared case-sensitively, so only exactly
                                        // "Slot" and "Row" are flipped; each match is inverted on
                                        // its own, so a block with one visible and one invisible
                                        // keeps them mixed.
                                        if (attribute.Tag.Equals("Slot") || attribute.Tag.Equals("Row"))
                                        {
                                            attributeCount = attributeCount + 1;
                                            if (attribute.Invisible == false)
                                            {
                                                attribute.Invisible = true;

                                            }
                                            else
                                            {
                                                attribute.Invisible = false;
                                            }

                                        }


                                    }

                                }
                                // Flags the reference for redraw so the changed definition shows
                                // on it after the commit.
                                blockReference.RecordGraphicsModified(true);
                               
                            }
                        
                        acTrans.Commit();
                    }
                    

                }

                


            }
            // Rebuilds the display from the committed definitions; UpdateScreen then repaints.
            acEd.Regen();
            acEd.UpdateScreen();
        }

    }
}
