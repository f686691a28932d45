/*
 * Deletes recorded runs of "hop" vertices from selected lightweight polylines. The constructor
 * does all the work. It prompts for a selection. For each polyline carrying GALRIRIOHops XData, it
 * reads the hop type and starting vertex index, deletes that run of vertices and overwrites the
 * XData with just the application name. Each polyline is edited in its own transaction under a
 * single document lock, and the screen is refreshed once at the end.
 */
using System;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

namespace ixsato.Advanced_Cabling
{
    public class RemoveHops
    {
        public RemoveHops()
        {
            // Get the current document and database
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;

            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;

            // Request objects to be selected in the drawing area
            PromptSelectionOptions acSselOpts = new PromptSelectionOptions();
            acSselOpts.MessageForAdding = "\nSelect polylines to remove hops";
            // The selection prompt runs before the document lock is taken; the lock is then held
            // for all edits.
            PromptSelectionResult selectionRes = acDoc.Editor.GetSelection(acSselOpts);

            using (acDoc.LockDocument())
            {
                // If the prompt status is OK, objects were selected
                if (selectionRes.Status == PromptStatus.OK)
                {
                    SelectionSet set = selectionRes.Value;
                    foreach (SelectedObject selectedObject in set)
                    {
                        // Only lightweight polylines are processed; any other selected entity is
                        // skipped.
                        if (selectedObject.ObjectId.ObjectClass.Name == "AcDbPolyline")
                        {

                            // A separate transaction per polyline commits each one's edits
                            // independently.
                            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                            {

                                BlockTable acBlkTbl;
                                acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId,
                                                                OpenMode.ForWrite) as BlockTable;


                                // Open the Polyline with can read and write
                                Polyline poly = (Polyline)acTrans.GetObject(selectedObject.ObjectId, OpenMode.ForWrite);

                                if (poly.GetXDataForApplication("GALRIRIOHops") != null)
                                {

                                    ResultBuffer xDataPoly = poly.GetXDataForApplication("GALRIRIOHops");

                                    TypedValue[] xDataArray = xDataPoly.AsArray();

                                    // The XData layout expected here is element 0 the application
                                    // name, element 1 the hop type, and element 2 the index of the
                                    // hop's first vertex.
                                    string hopType = xDataArray[1].Value.ToString();
                                    int vertexNum = Convert.ToInt32(xDataArray[2].Value.ToString());

                                    if (hopType == "Triangle")
                                    {
                                        // Each removal shifts later vertices down by one, so
                                        // repeating the same index deletes a consecutive run; with
                                        // index 5, a Triangle removes the original vertices 5, 6
                                        // and 7.
                                        poly.RemoveVertexAt(vertexNum);
                                        poly.RemoveVertexAt(vertexNum);
                                        poly.RemoveVertexAt(vertexNum);

                                        // Rewriting the XData with only the application name drops
                                        // the stored type and index once the hop is gone.
                                        poly.XData = new ResultBuffer(
                                       new TypedValue(1001, "GALRIRIOHops")
                                       );
                                    }

                                    if (hopType == "Square")
                                    {
                                        poly.RemoveVertexAt(vertexNum);
                                        poly.RemoveVertexAt(vertexNum);
                                        poly.RemoveVertexAt(vertexNum);
                                        poly.RemoveVertexAt(vertexNum);

                                        poly.XData = new ResultBuffer(
                                      new TypedValue(1001, "GALRIRIOHops")
                                      );
                                    }

                                    if (hopType == "Circle")
                                    {
                                        // The loop runs for i = 0 through 181, so it deletes 182
                                        // consecutive vertices starting at vertexNum.
                                        for (int i = 0; i <= 181; i++)
                                        {
                                            poly.RemoveVertexAt(vertexNum);
                                        }

                                        poly.XData = new ResultBuffer(
                                      new TypedValue(1001, "GALRIRIOHops")
                                      );
                                    }

                                }
                                acTrans.Commit();
                            }
                        }
                    }
                }
            }
            // The redraw happens once, after every polyline's transaction has committed.
            ed.UpdateScreen();

        }
    }
}
