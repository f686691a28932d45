/*
 * Places, removes and locates equipment assignments on the active drawing. AddTextToDrawing and
 * AddModelTextToDrawing first zoom to the host entity through GoToAssignment. They then let the
 * user drag a new MText label showing the assignment's description and tag it with XData holding
 * the host's handle. DeleteAssignment rewrites the host's XData without the chosen Family,
 * Description and Quantity triple, then erases the labels tagged with that host that show the same
 * description. Each method locks the active document and does its database work in its own
 * transaction.
 */
using Bricscad.ApplicationServices;
using Scheme_Manager.Additional;
using Layers = ZenraRia.Layers;
using Scheme_Manager.Assignment;
using Scheme_Manager.EquipmentList;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Scheme_Manager.Assignments
{
    public static class AssignmentMethods
    {
        
        /// <summary>
        /// Zooms to and selects the host, puts the description into an MText of height 1.5 on the
        /// label layer, and lets the user drag it into place; the label is kept on any drag result
        /// other than Cancel.
        /// </summary>
        public static void AddTextToDrawing(Scheme_Manager.Assignment.Assignment assign, string appName)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Bricscad.EditorInput.Editor editor = doc.Editor;
            using (doc.LockDocument())
            {
                // The label layer is created before the transaction starts, so the MText can be
                // given that layer by name.
                Layers.CreateLayerIfNotExists(db, "GALRIRIOAssignmentText");
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl = tr.GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as BlockTable;
                    BlockTableRecord acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite) as BlockTableRecord;
                    Teigha.DatabaseServices.Entity ent = tr.GetObject(assign.ID, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.Entity;
                    
                    // GoToAssignment takes its own lock and transaction, nested inside this one,
                    // and commits before the jig runs.
                    Scheme_Manager.Assignments.AssignmentMethods.GoToAssignment(assign);
                    // The text starts at the origin; the jig supplies its final location.
                    using (MText mtext = new MText { Location = new Point3d(), Contents = assign.Description, TextHeight = 1.5, Layer = "GALRIRIOAssignmentText" })
                    {
                        acBlkTblRec.AppendEntity(mtext);
                        tr.AddNewlyCreatedDBObject(mtext, true);
                        TextPlacementJig tpj = new TextPlacementJig(tr, db, mtext);
                        var pr = editor.Drag(tpj);
                        // The text is added before the drag, so the jig can show it. On cancel it
                        // is erased and gets no XData.
                        if (pr.Status == Bricscad.EditorInput.PromptStatus.Cancel) mtext.Erase();
                        else {
                        XDATA.XDataClass xclass = new XDATA.XDataClass();
                        // Stores the host's handle as text. DeleteAssignment compares entry 1 of
                        // this XData to find the labels it should remove.
                        xclass.SetXData("GALRIRIOAssignmentText", assign.ID.Handle.ToString(), mtext.ObjectId);
                        }
                    }
                    // Commit keeps the placed label; after a cancel the label was added and erased
                    // in this same transaction.
                    tr.Commit();
                }
                // Redraws so the new label shows at once.
                editor.UpdateScreen();
            }
        }
        /// <summary>
        /// Same steps as AddTextToDrawing: zoom to the host, drag a new description label, and on
        /// any result other than Cancel tag it with the host's handle.
        /// </summary>
        public static void AddModelTextToDrawing(Scheme_Manager.Assignment.Assignment assign, string appName)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Bricscad.EditorInput.Editor editor = doc.Editor;
            using (doc.LockDocument())
            {
                Layers.CreateLayerIfNotExists(db, "GALRIRIOAssignmentText");
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl = tr.GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as BlockTable;
                    BlockTableRecord acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite) as BlockTableRecord;
                    
                    Scheme_Manager.Assignments.AssignmentMethods.GoToAssignment(assign);
                    using (MText mtext = new MText { Location = new Point3d(), Contents = assign.Description, TextHeight = 1.5, Layer = "GALRIRIOAssignmentText" })
                    {
                        acBlkTblRec.AppendEntity(mtext);
                        tr.AddNewlyCreatedDBObject(mtext, true);
                        TextPlacementJig tpj = new TextPlacementJig(tr, db, mtext);
                        var pr = editor.Drag(tpj);
                        if (pr.Status == Bricscad.EditorInput.PromptStatus.Cancel) mtext.Erase();
                        else {
                        XDATA.XDataClass xclass = new XDATA.XDataClass();
                        xclass.SetXData("GALRIRIOAssignmentText", assign.ID.Handle.ToString(), mtext.ObjectId);
                        }
                    }
                    tr.Commit();
                }
                editor.UpdateScreen();
            }
        }
        
        
        /// <summary>
        /// Removes one assignment from the host's XData and erases that assignment's labels.
        /// </summary>
        public static void DeleteAssignment(Scheme_Manager.Assignment.Assignment assign, string appName)
        {
            // Copies the three strings that identify the triple to remove; the ObjectId is not
            // part of the match.
            EquipmentAssignmentClass neededAssign = new EquipmentAssignmentClass();
            neededAssign.Family = assign.Family;
            neededAssign.Description = assign.Description;
            neededAssign.Quantity = assign.Quantity;
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Bricscad.EditorInput.Editor editor = doc.Editor;
            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl = tr.GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as BlockTable;
                    BlockTableRecord acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite) as BlockTableRecord;
                    Teigha.DatabaseServices.Entity ent = tr.GetObject(assign.ID, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.Entity;

                    var array = ent.XData.AsArray();
                    var appXData = ent.GetXDataForApplication(appName);
                    // A host with no XData for this application is left as it is, and the
                    // transaction is just committed.
                    if (appXData != null)
                    {
                        var existingBuffer = ent.XData;
                        if (existingBuffer == null) { tr.Commit();return; }
                        using (ResultBuffer buffer = new ResultBuffer())
                        {
                            // write is reset at every 1001 application-name entry and is true only
                            // inside this application's group, so groups of other applications are
                            // copied into buffer and this application's group is dropped.
                            bool write = false;
                            foreach (TypedValue tv in existingBuffer)
                            {
                                if (tv.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
                                {
                                    write = (tv.Value as string) == appName;
                                    if (!write) buffer.Add(tv);
                                }
                                else
                                {
                                    if (!write) buffer.Add(tv);
                                }
                            }
                            // The application's triples are decoded the same way as in
                            // AssignmentVM.GetAssignments: from index 1, Length / 3 groups.
                            List<EquipmentAssignmentClass> list = new List<EquipmentAssignmentClass>();
                            var array1 = appXData.AsArray();
                            int count = array1.Length / 3;
                            int i = 1;
                            for (int j = 0; j < count; j++)
                            {
                                EquipmentAssignmentClass assignment = new EquipmentAssignmentClass();
                                assignment.Family = array1[i].Value.ToString();
                                assignment.Description = array1[i + 1].Value.ToString();
                                assignment.Quantity = array1[i + 2].Value.ToString();
                                list.Add(assignment);
                                i = i + 3;
                            }
                            // Only the first entry that matches all three strings is removed, so
                            // of two identical triples one stays. A matching entry must exist;
                            // otherwise FindIndex returns -1 and RemoveAt throws.
                            list.RemoveAt(list.FindIndex(x => x.Family == neededAssign.Family && x.Description == neededAssign.Description && x.Quantity == neededAssign.Quantity));
                            // The host is opened for write only now, after every read of its old
                            // XData.
                            ent.UpgradeOpen();
                            // This application's group is appended after the other groups and
                            // rebuilt from the remaining list; if none remain, only the 1001 name
                            // is written.
                            buffer.Add(new TypedValue(1001, appName));
                            foreach(EquipmentAssignmentClass assignment in list)
                            {
                                buffer.Add(new TypedValue(1000, assignment.Family));
                                buffer.Add(new TypedValue(1000, assignment.Description));
                                buffer.Add(new TypedValue(1000, assignment.Quantity));
                            }
                            ent.XData = buffer;

                            // Only the labels linked to this host that show this assignment's
                            // description are erased.
                            foreach (Teigha.DatabaseServices.ObjectId item in acBlkTblRec)
                            {
                                // The class-name test skips other entities before they are opened,
                                // so the cast below only sees MText.
                                if (item.ObjectClass.Name != "AcDbMText")
                                    continue;
                                Teigha.DatabaseServices.MText text = (Teigha.DatabaseServices.MText)tr.GetObject(item, Teigha.DatabaseServices.OpenMode.ForRead);
                                if (text.GetXDataForApplication("GALRIRIOAssignmentText") != null)
                                {
                                    // Entry 1 of a label's XData is the host handle stored at
                                    // placement; both it and the text contents must match for the
                                    // label to be erased.
                                    if(text.GetXDataForApplication("GALRIRIOAssignmentText").AsArray()[1].Value.ToString() == assign.ID.Handle.ToString() && text.Contents == assign.Description)
                                    {
                                        text.UpgradeOpen();
                                        // Every matching label is erased, not just the first one
                                        // found.
                                        text.Erase(true);
                                    }
                                }
                            }
 
                        }
                    }
                    
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// Zooms the current view onto the assignment's host entity and makes it the implied
        /// selection. Any exception, for example from an entity without geometric extents, is
        /// written to the command line instead of being thrown.
        /// </summary>
        public static void GoToAssignment(Scheme_Manager.Assignment.Assignment assign)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Bricscad.EditorInput.Editor editor = doc.Editor;
            try
            {
                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        Entity ent = tr.GetObject(assign.ID, OpenMode.ForRead) as Entity;
                        Extents3d extents = ent.GeometricExtents;
                        using (ViewTableRecord view = editor.GetCurrentView())
                        {
                            Matrix3d matWCS2DCS;
                            // The product maps display coordinates to world coordinates for this
                            // view: the plane of the view direction, moved to the target and
                            // turned by the twist. Its inverse carries the extents into the view's
                            // own 2D frame.
                            matWCS2DCS = Matrix3d.Rotation(-view.ViewTwist,
                                                            view.ViewDirection,
                                                            view.Target)
                                                            * Matrix3d.Displacement(view.Target - Point3d.Origin)
                                                            * Matrix3d.PlaneToWorld(view.ViewDirection);
                            matWCS2DCS = matWCS2DCS.Inverse();
                            extents.TransformBy(matWCS2DCS);
                            // Width and height are twice the extents, so the entity fills about
                            // half the view each way; extents from X 10 to 30 give a width of 40
                            // and a center X of 20.
                            view.Width = (extents.MaxPoint.X - extents.MinPoint.X) * 2;
                            view.Height = (extents.MaxPoint.Y - extents.MinPoint.Y) * 2;
                            view.CenterPoint = new Point2d((extents.MaxPoint.X + extents.MinPoint.X)
                                                        / 2.0,
                                                        (extents.MaxPoint.Y + extents.MinPoint.Y)
                                                        / 2.0);
                            editor.SetCurrentView(view);
                        }
                        tr.Commit();
                    }

                    List<Teigha.DatabaseServices.ObjectId> equipmentsIDs = new List<Teigha.DatabaseServices.ObjectId>();
                    
                    equipmentsIDs.Add(assign.ID);
                    var ss = Bricscad.EditorInput.SelectionSet.FromObjectIds(equipmentsIDs.ToArray());
                    // The implied selection leaves the host picked in the editor after the zoom.
                    editor.SetImpliedSelection(equipmentsIDs.ToArray());
                }
            }
            catch(Exception ex)
            {
                editor.WriteMessage("Error: "+ex.Message +"\nStackTrace:\n"+ ex.StackTrace);
            }
        }
    }
}
