/*
 * Works on cable report labels in the active document's model space. It finds labels by their
 * XData application, places device-info and cable-type texts next to them, and draws or removes
 * outlines around them. It can also zoom to a label, find the label nearest a device block, and
 * rename a cable across every entity linked to it. Labels and the entities added for them are tied
 * together by XData whose entry [1] holds the cable number; DeleteBoundingBoxes and RenameCable
 * both read that position. The writing methods lock the document, create their layer if it is
 * missing, work inside one transaction, and commit before refreshing the screen.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Scheme_Manager.Additional;
using Layers = ZenraRia.Layers;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using XDATA;

namespace Scheme_Manager.CableList
{
    public static class CableLinesMethods
    {
        /// <summary>
        /// These values are in drawing units. The OFFSET values are the margin between a label's
        /// extents and its outline; the ANGLE values are how far the slanted or pointed vertices
        /// reach sideways. The fields are static and writable, so changing one affects every
        /// outline drawn afterwards.
        /// </summary>
        static double RECTANGLE_OFFSET_VARIABLE = 0.2;
        static double CUBOID_OFFSET_VARIABLE = 0.2;
        static double CUBOID_ANGLE = 1;
        static double HEXAGON_OFFSET_VARIABLE = 0.2;
        static double HEXAGON_ANGLE = 1;

        /// <summary>
        /// Getting Cable labels IDs ( used to get cable data)
        /// </summary>
        public static List<ObjectId> GetAllCableLabels(string application)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // The filter matches only entities that are MTEXT and also carry XData registered
            // under the given application name.
            var CableMarkData = new Teigha.DatabaseServices.TypedValue[2]
            {
                   new Teigha.DatabaseServices.TypedValue(
                   (int)Teigha.DatabaseServices.DxfCode.Start,
                   "MTEXT"),
                   new Teigha.DatabaseServices.TypedValue(
                   (int)Teigha.DatabaseServices.DxfCode.ExtendedDataRegAppName,
                       application
                   )
            };
            var selectionFilter = new SelectionFilter(CableMarkData);
            var res = ed.SelectAll(selectionFilter);
            var ids = new List<ObjectId>();
            // If nothing matches, the status is not OK and an empty list is returned instead of
            // null.
            if (res.Status == Bricscad.EditorInput.PromptStatus.OK)
            {
                foreach (var item in res.Value)
                {
                    ids.Add(item.ObjectId);
                }
            }
            return ids;
        }

        /// <summary>
        /// Writing additional information about sysname near cable tag
        /// </summary>
        public static void AddDeviceInfo(string cableName, ObjectId obj, string sysname, string type)
        {
            var doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            using (doc.LockDocument())
            {
                Layers.CreateLayerIfNotExists(db, "GALRIRIODeviceInfo");

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    MText label = (MText)tr.GetObject(obj, OpenMode.ForRead);

                    Extents3d ext = label.GeometricExtents;

                    using (MText entity = new MText())
                    {
                        // Only "IN" puts the text to the left; any other type puts it to the
                        // right. For a label at X=100, "IN" gives X=87 and anything else gives
                        // X=106. Y is kept and Z is forced to 0.
                        if (type == "IN")
                        {
                            entity.Location = new Point3d(label.Location.X - 13, label.Location.Y, 0);
                        }
                        else
                        {
                            entity.Location = new Point3d(label.Location.X + 6, label.Location.Y, 0);
                        }
                        entity.Contents = sysname;
                        entity.TextHeight = 1.5;
                        entity.Layer = "GALRIRIODeviceInfo";
                        ms.AppendEntity(entity);
                        tr.AddNewlyCreatedDBObject(entity, true);

                        XDataClass xDataClass = new XDataClass();
                        // This runs after AppendEntity, because the text has no ObjectId until it
                        // is in the database. The cable name stored under BELDAVIOAdvancedCabling
                        // is what RenameCable later matches.
                        xDataClass.SetXData("BELDAVIOAdvancedCabling", cableName, entity.ObjectId);
                    }
                    tr.Commit();
                }
                ed.UpdateScreen();
            }
        }

        /// <summary>
        /// Draws one outline of the requested shape around every report label (an MText with
        /// BELDAVIOMarkCablesReport XData) whose text exactly equals cableName. Before drawing, it
        /// erases that cable's outlines of other shapes. "None" only erases, and any other boxType
        /// string changes nothing.
        /// </summary>
        public static void SetBoundingBox(string boxType, string cableName)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            using (doc.LockDocument())
            {
                Layers.CreateLayerIfNotExists(db, "GALRIRIOLabelsBoundingBox");

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    foreach (ObjectId id in ms)
                    {
                        // Checking the class name from the id avoids opening entities that are not
                        // MText.
                        if (id.ObjectClass.Name != "AcDbMText")
                            continue;
                        MText textMultiline = (MText)tr.GetObject(id, OpenMode.ForRead);

                        if (textMultiline.GetXDataForApplication("BELDAVIOMarkCablesReport") == null)
                            continue;
                        if (textMultiline.Contents != cableName)
                            continue;
                        Extents3d ext = textMultiline.GeometricExtents;
                        // The fifth vertex repeats the first to close the shape. For extents
                        // (10,5)-(20,7) with an offset of 0.2, the corners are (9.8,4.8),
                        // (9.8,7.2), (20.2,7.2) and (20.2,4.8).
                        if (boxType == "Rectangle")
                        {
                            // Passing the same boxType means only this cable's outlines of a
                            // different shape are erased; an existing outline of the same shape is
                            // kept.
                            DeleteBoundingBoxes(cableName, "GALRIRIOLabelsBoundingBox", boxType, tr, ms);
                            using (Polyline polyline = new Polyline())
                            {
                                polyline.AddVertexAt(0, new Point2d(ext.MinPoint.X - RECTANGLE_OFFSET_VARIABLE, ext.MinPoint.Y - RECTANGLE_OFFSET_VARIABLE), 0, 0, 0);
                                polyline.AddVertexAt(1, new Point2d(ext.MinPoint.X - RECTANGLE_OFFSET_VARIABLE, ext.MaxPoint.Y + RECTANGLE_OFFSET_VARIABLE), 0, 0, 0);
                                polyline.AddVertexAt(2, new Point2d(ext.MaxPoint.X + RECTANGLE_OFFSET_VARIABLE, ext.MaxPoint.Y + RECTANGLE_OFFSET_VARIABLE), 0, 0, 0);
                                polyline.AddVertexAt(3, new Point2d(ext.MaxPoint.X + RECTANGLE_OFFSET_VARIABLE, ext.MinPoint.Y - RECTANGLE_OFFSET_VARIABLE), 0, 0, 0);
                                polyline.AddVertexAt(4, new Point2d(ext.MinPoint.X - RECTANGLE_OFFSET_VARIABLE, ext.MinPoint.Y - RECTANGLE_OFFSET_VARIABLE), 0, 0, 0);

                                polyline.Layer = "GALRIRIOLabelsBoundingBox";
                                ms.AppendEntity(polyline);
                                tr.AddNewlyCreatedDBObject(polyline, true);

                                XDataClass xDataClass = new XDataClass();
                                // DeleteBoundingBoxes expects the cable name at entry [1] and the
                                // shape name at entry [2] of this application's XData.
                                xDataClass.SetXData("GALRIRIOLabelsBoundingBox", textMultiline.Contents, boxType, polyline.ObjectId);
                            }
                        }
                        else if (boxType == "Parallelogram")
                        {
                            DeleteBoundingBoxes(cableName, "GALRIRIOLabelsBoundingBox", boxType, tr, ms);
                            using (Polyline polyline = new Polyline())
                            {
                                // The bottom-left and top-right corners reach CUBOID_ANGLE out,
                                // while the other two reach only the offset, so both sides lean
                                // the same way. For extents (10,5)-(20,7) the corners are (9,4.8),
                                // (9.8,7.2), (21,7.2) and (20.2,4.8).
                                polyline.AddVertexAt(0, new Point2d(ext.MinPoint.X - CUBOID_ANGLE, ext.MinPoint.Y - CUBOID_OFFSET_VARIABLE), 0, 0, 0);
                                polyline.AddVertexAt(1, new Point2d(ext.MinPoint.X - CUBOID_OFFSET_VARIABLE, ext.MaxPoint.Y + CUBOID_OFFSET_VARIABLE), 0, 0, 0);
                                polyline.AddVertexAt(2, new Point2d(ext.MaxPoint.X + CUBOID_ANGLE, ext.MaxPoint.Y + CUBOID_OFFSET_VARIABLE), 0, 0, 0);
                                polyline.AddVertexAt(3, new Point2d(ext.MaxPoint.X + CUBOID_OFFSET_VARIABLE, ext.MinPoint.Y - CUBOID_OFFSET_VARIABLE), 0, 0, 0);
                                polyline.AddVertexAt(4, new Point2d(ext.MinPoint.X - CUBOID_ANGLE, ext.MinPoint.Y - CUBOID_OFFSET_VARIABLE), 0, 0, 0);

                                polyline.Layer = "GALRIRIOLabelsBoundingBox";
                                ms.AppendEntity(polyline);
                                tr.AddNewlyCreatedDBObject(polyline, true);

                                XDataClass xDataClass = new XDataClass();
                                xDataClass.SetXData("GALRIRIOLabelsBoundingBox", textMultiline.Contents, boxType, polyline.ObjectId);
                            }
                        }
                        else if (boxType == "Hexagon")
                        {
                            DeleteBoundingBoxes(cableName, "GALRIRIOLabelsBoundingBox", boxType, tr, ms);
                            using (Polyline polyline = new Polyline())
                            {
                                polyline.AddVertexAt(0, new Point2d(ext.MinPoint.X - HEXAGON_OFFSET_VARIABLE, ext.MinPoint.Y - HEXAGON_OFFSET_VARIABLE), 0, 0, 0);
                                // The two side points sit at mid-height, HEXAGON_ANGLE beyond the
                                // extents. For extents (10,5)-(20,7) they are (9,6) and (21,6);
                                // the other four corners sit 0.2 outside the extents.
                                polyline.AddVertexAt(1, new Point2d(ext.MinPoint.X - HEXAGON_ANGLE, (ext.MaxPoint.Y + ext.MinPoint.Y) / 2), 0, 0, 0);
                                polyline.AddVertexAt(2, new Point2d(ext.MinPoint.X - HEXAGON_OFFSET_VARIABLE, ext.MaxPoint.Y + HEXAGON_OFFSET_VARIABLE), 0, 0, 0);
                                polyline.AddVertexAt(3, new Point2d(ext.MaxPoint.X + HEXAGON_OFFSET_VARIABLE, ext.MaxPoint.Y + HEXAGON_OFFSET_VARIABLE), 0, 0, 0);
                                polyline.AddVertexAt(4, new Point2d(ext.MaxPoint.X + HEXAGON_ANGLE, (ext.MaxPoint.Y + ext.MinPoint.Y) / 2), 0, 0, 0);
                                polyline.AddVertexAt(5, new Point2d(ext.MaxPoint.X + HEXAGON_OFFSET_VARIABLE, ext.MinPoint.Y - HEXAGON_OFFSET_VARIABLE), 0, 0, 0);
                                polyline.AddVertexAt(6, new Point2d(ext.MinPoint.X - HEXAGON_OFFSET_VARIABLE, ext.MinPoint.Y - HEXAGON_OFFSET_VARIABLE), 0, 0, 0);

                                polyline.Layer = "GALRIRIOLabelsBoundingBox";
                                ms.AppendEntity(polyline);
                                tr.AddNewlyCreatedDBObject(polyline, true);

                                XDataClass xDataClass = new XDataClass();
                                xDataClass.SetXData("GALRIRIOLabelsBoundingBox", textMultiline.Contents, boxType, polyline.ObjectId);
                            }
                        }
                        else if (boxType == "None")
                        {
                            // With "None", DeleteBoundingBoxes erases every outline of this cable,
                            // whatever its shape.
                            DeleteBoundingBoxes(cableName, "GALRIRIOLabelsBoundingBox", boxType, tr, ms);
                        }
                    }
                    tr.Commit();
                }

                ed.UpdateScreen();
            }
        }

        /// <summary>
        /// Runs inside the caller's transaction, on a model space record the caller has opened.
        /// Erasures take effect only when the caller commits. Polylines without appName XData are
        /// never touched.
        /// </summary>
        public static void DeleteBoundingBoxes(string cableName, string appName, string boxType, Transaction tr, BlockTableRecord ms)
        {
            foreach (ObjectId id in ms)
            {
                // "AcDbPolyline" is the runtime class of the lightweight Polyline type drawn by
                // SetBoundingBox.
                if (id.ObjectClass.Name != "AcDbPolyline")
                    continue;
                Polyline polyline = tr.GetObject(id, OpenMode.ForRead) as Polyline;
                if (polyline.GetXDataForApplication(appName) != null)
                {
                    // Entry [0] is the registered application name. Entries [1] and [2] are read
                    // without a length check, so this data must hold at least three entries.
                    TypedValue[] xdata = polyline.GetXDataForApplication(appName).AsArray();

                    if (xdata[1].Value.ToString() == cableName && boxType == "None")
                    {
                        // The polyline was opened ForRead and must be upgraded before it can be
                        // erased.
                        polyline.UpgradeOpen();
                        polyline.Erase(true);
                    }
                    else if (xdata[1].Value.ToString() == cableName && xdata[2].Value.ToString() != boxType)
                    {
                        polyline.UpgradeOpen();
                        polyline.Erase(true);
                    }
                }
            }
        }

        /// <summary>
        /// Writing cable types to drawing
        /// </summary>
        public static void AddCableTypeToDrawing(CableListItem cable, string appName)
        {
            // Every model-space MText whose text equals the cable number gets its own type text,
            // not only report labels. With several matches, the user places one text per label, in
            // turn.
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (doc.LockDocument())
            {
                Layers.CreateLayerIfNotExists(db, "GALRIRIOCableTypes");

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    foreach (ObjectId id in ms)
                    {
                        if (id.ObjectClass.Name == "AcDbMText")
                        {
                            MText label = (MText)tr.GetObject(id, OpenMode.ForRead);

                            if (label.Contents == cable.CableNumber)
                            {
                                // The view zooms to the label and selects it before the drag, so
                                // the user can see where the text belongs. GoToCableLabel opens
                                // its own transaction, nested inside this one.
                                GoToCableLabel(label.Id);
                                using (MText entity = new MText())
                                {
                                    // The text starts at the origin and is added to the database
                                    // before the drag, so the jig moves a text that already exists
                                    // in the drawing.
                                    entity.Location = new Point3d(0, 0, 0);
                                    entity.Contents = cable.CableType;
                                    entity.TextHeight = 1.5;
                                    entity.Layer = "GALRIRIOCableTypes";
                                    ms.AppendEntity(entity);
                                    tr.AddNewlyCreatedDBObject(entity, true);

                                    TextPlacementJig jigBlock = new TextPlacementJig(tr, db, entity);
                                    PromptResult promptResErase = ed.Drag(jigBlock);

                                    // Only Cancel erases the text, and an erased text gets no
                                    // extended data.
                                    if (promptResErase.Status == PromptStatus.Cancel)
                                        entity.Erase();
                                    else {
                                    XDataClass xDataClass = new XDataClass();
                                    xDataClass.SetXData(appName, cable.CableNumber, entity.ObjectId);
                                    }
                                }
                            }
                        }
                    }
                    tr.Commit();
                }
                ed.UpdateScreen();
            }
        }

        /// <summary>
        /// Moving viewport to cable label location.
        /// </summary>
        public static void GoToCableLabel(ObjectId cableLabelId)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Entity entity = tr.GetObject(cableLabelId, OpenMode.ForRead) as Entity;

                    Extents3d e = entity.GeometricExtents;

                    // e is a copy of the extents, so transforming it does not move the entity.
                    using (ViewTableRecord vtr = ed.GetCurrentView())
                    {
                        Matrix3d matWCS2DCS;
                        // This product maps display coordinates to world coordinates (plane to
                        // world, shift to the target, undo the twist). Its inverse takes the
                        // label's world extents into the view's display coordinates, where Width,
                        // Height and CenterPoint are measured.
                        matWCS2DCS = Matrix3d.Rotation(-vtr.ViewTwist, vtr.ViewDirection, vtr.Target)
                            * Matrix3d.Displacement(vtr.Target - Point3d.Origin)
                            * Matrix3d.PlaneToWorld(vtr.ViewDirection);

                        Matrix3d matDCS2WCS = matWCS2DCS.Inverse();
                        e.TransformBy(matDCS2WCS);

                        // The view is 12 times the label's size in each direction, centred on it.
                        // A label 10 wide and 2 tall gives a 120 by 24 view.
                        vtr.Width = (e.MaxPoint.X - e.MinPoint.X) * 12;
                        vtr.Height = (e.MaxPoint.Y - e.MinPoint.Y) * 12;
                        vtr.CenterPoint = new Point2d(
                            (e.MaxPoint.X + e.MinPoint.X) / 2.0,
                            (e.MaxPoint.Y + e.MinPoint.Y) / 2.0
                        );

                        ed.SetCurrentView(vtr);
                    }

                    List<ObjectId> ids = new List<ObjectId>
                    {
                        cableLabelId
                    };
                    SelectionSet acSSet = SelectionSet.FromObjectIds(ids.ToArray());
                    // Leaves the label as the editor's implied selection, so it stays selected
                    // after the zoom.
                    ed.SetImpliedSelection(ids.ToArray());

                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// The report label of the cable that lies nearest to a block named sysname (SYSNAME,
        /// FRAMENAME, PATCHNAME, TERMNAME or RACKNAME): the label at that device's end.
        /// </summary>
        public static ObjectId FindLabel(string cableName, string sysname)
        {
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId result = ObjectId.Null;
            double best = double.MaxValue;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Collects the extents of every model-space block reference that has an attribute
                // whose tag ends in "NAME" with text equal to sysname. The first matching
                // attribute is enough for each block.
                var devices = new List<Extents3d>();
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId id in ms)
                {
                    if (!(tr.GetObject(id, OpenMode.ForRead) is BlockReference br)) continue;
                    foreach (ObjectId attId in br.AttributeCollection)
                    {
                        var att = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                        if (att.Tag.EndsWith("NAME") && att.TextString == sysname) { devices.Add(br.GeometricExtents); break; }
                    }
                }
                // Among report labels whose text equals cableName, the label whose insertion point
                // lies closest to any device box wins. ObjectId.Null is returned when there is no
                // such block or no such label.
                foreach (ObjectId id in GetAllCableLabels("BELDAVIOMarkCablesReport"))
                {
                    MText label = (MText)tr.GetObject(id, OpenMode.ForRead);
                    if (label.Contents != cableName) continue;
                    foreach (Extents3d e in devices)
                    {
                        // dx and dy are the gaps outside the box, or 0 inside it. For a box
                        // spanning X 10 to 20, a label at X=25 gives dx=5 and one at X=15 gives
                        // dx=0.
                        double dx = System.Math.Max(0, System.Math.Max(e.MinPoint.X - label.Location.X, label.Location.X - e.MaxPoint.X));
                        double dy = System.Math.Max(0, System.Math.Max(e.MinPoint.Y - label.Location.Y, label.Location.Y - e.MaxPoint.Y));
                        // Squared distances order the same way as real ones, so no square root is
                        // needed. The strict comparison keeps the first label found when two are
                        // equally close.
                        if (dx * dx + dy * dy < best) { best = dx * dx + dy * dy; result = id; }
                    }
                }
                tr.Commit();
            }
            return result;
        }

        /// <summary>
        /// Gives a cable a new number: the text of its report labels and the number entry [1] of
        /// the XData that tie labels, device info, types and boxes to it.
        /// </summary>
        public static void RenameCable(string oldName, string newName)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            string[] apps = { "BELDAVIOMarkCablesReport", "BELDAVIOAdvancedCabling", "GALRIRIOCableTypes", "GALRIRIOLabelsBoundingBox" };
            using (doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId id in ms)
                {
                    // Every entity is opened for write, because any of them may carry one of the
                    // four applications' data.
                    Entity ent = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                    foreach (string app in apps)
                    {
                        ResultBuffer rb = ent.GetXDataForApplication(app);
                        // The length check protects index [1], and the null-conditional handles an
                        // entry with a null value.
                        if (rb == null || rb.AsArray().Length < 2 || rb.AsArray()[1].Value?.ToString() != oldName) continue;
                        TypedValue[] values = rb.AsArray();
                        // The type code is kept and only the value changes. Renaming "C12" to
                        // "C13" changes entry [1] from "C12" to "C13".
                        values[1] = new TypedValue(values[1].TypeCode, newName);
                        // The buffer starts with the application name, so assigning it replaces
                        // only that application's data on the entity.
                        ent.XData = new ResultBuffer(values);
                        // Only report labels have their visible text changed. Device-info texts
                        // keep their sysname, and type texts keep their cable type.
                        if (app == "BELDAVIOMarkCablesReport" && ent is MText label && label.Contents == oldName) label.Contents = newName;
                    }
                }
                tr.Commit();
            }
        }
    }
}
