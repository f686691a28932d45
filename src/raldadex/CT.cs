/*
 * Builds a cable-route outline around a centerline polyline. The centerline is offset by half the
 * conduit width to each side, and the two offsets plus two end caps are joined into one polyline
 * on the route layer. The centerline's xdata then records that outline's handle, the model and the
 * rounded length, and the outline receives the list of additional components. The first
 * constructor prompts for a polyline and runs its own locked transaction. The second works on a
 * given polyline inside the caller's transaction and never commits it. When the centerline already
 * carries route xdata, the outline it points to is erased first, so a rerun replaces the old
 * outline.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.Windows;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using raldadex.Classes;
using raldadex.layers;
using raldadex.XData;
using raldadex.XML;
using System.Collections.ObjectModel;
using Application = Bricscad.ApplicationServices.Application;

namespace raldadex
{
    class CT
    {
        Document doc;
        Database db;
        Editor ed;

        /// <summary>
        /// Registered application name for the centerline's route xdata; it is also the name of the
        /// layer that outlines go on.
        /// </summary>
        static string _appName = "AVCADCableRoutes";
        /// <summary>
        /// Registered application name for the component list, which is stored on the outline
        /// rather than on the centerline.
        /// </summary>
        static string _additionalComponents = "AVCADAdditionalComponents";

        public CT(XMLItem xmlItem, List<AdditionalItem> components)
        {
            // Without an active document the constructor stops and does nothing.
            doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            db = doc.Database;
            ed = doc.Editor;
            // The layer must exist before pl1.Layer is set to it below.
            Layers.CreateLayerIfNotExists(doc, db, _appName);

            PromptEntityOptions optSelection = new PromptEntityOptions("\nSelect polyline");
            optSelection.SetRejectMessage("\nOnly polylines");
            optSelection.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult resSelection = ed.GetEntity(optSelection);

            if (resSelection.Status != PromptStatus.OK) return;

            // If the picked polyline matches the handle stored in an existing route, the route's
            // ObjectId is used instead of the pick. Otherwise the pick is kept.
            ObjectId plId = CheckTheRoutePolyline(resSelection.ObjectId);

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    Polyline pl = tr.GetObject(plId, OpenMode.ForWrite) as Polyline;
                    // If the centerline already has route xdata, it names an older outline, which
                    // is erased so the rebuild does not leave a second copy.
                    if (pl.GetXDataForApplication(_appName) != null)
                    {
                        CableRoute cr = XData.CableRoutes.GetXData(_appName, pl);
                        ErasePolylineByHandle(cr, tr, db, ed);
                    }
                    // Width is split to both sides. A width of 100 gives offsets of +50 and -50, a
                    // band 100 wide centered on the line.
                    ObjectId offsetPl1 = SetOffset(Convert.ToDouble(xmlItem.Width) / 2, pl, ms, tr);
                    ObjectId offsetPl2 = SetOffset(-Convert.ToDouble(xmlItem.Width) / 2, pl, ms, tr);
                    Polyline pl1 = tr.GetObject(offsetPl1, OpenMode.ForWrite) as Polyline;
                    Polyline pl2 = tr.GetObject(offsetPl2, OpenMode.ForWrite) as Polyline;

                    // After the join, pl1 holds the whole outline, and the helper pieces are
                    // erased inside ConnectPolylines.
                    ConnectPolylines(pl1, pl2, ms, tr);

                    pl1.Layer = _appName;

                    XData.CableRoutes.CheckRegApp(_appName, tr, db);
                    // The centerline gets three strings: the outline's handle, the model, and its
                    // length rounded up (1234.2 becomes "1235"). GetXData reads them back by
                    // position.
                    XData.CableRoutes.SetXData(_appName, pl1.ObjectId.Handle.ToString(), xmlItem.Model, Math.Ceiling(pl.Length).ToString(), pl);

                    // The app name must be registered before xdata using it is assigned;
                    // CheckRegApp adds it only when it is missing.
                    XData.CableRoutes.CheckRegApp(_additionalComponents, tr, db);
                    XData.CableRoutes.SetXDataList(_additionalComponents, components, pl1);

                    // Without this commit, every change is rolled back when the transaction is
                    // disposed.
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// This variant does the same steps as the prompting constructor but uses the caller's
        /// polyline and transaction. It neither locks the document nor commits.
        /// </summary>
        public CT(XMLItem xmlItem, List<AdditionalItem> components, Polyline pl, Transaction tr)
        {
            doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            db = doc.Database;
            ed = doc.Editor;
            Layers.CreateLayerIfNotExists(doc, db, _appName);

            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
            if (pl.GetXDataForApplication(_appName) != null)
            {
                CableRoute cr = XData.CableRoutes.GetXData(_appName, pl);
                ErasePolylineByHandle(cr, tr, db, ed);
            }
            ObjectId offsetPl1 = SetOffset(Convert.ToDouble(xmlItem.Width) / 2, pl, ms, tr);
            ObjectId offsetPl2 = SetOffset(-Convert.ToDouble(xmlItem.Width) / 2, pl, ms, tr);
            Polyline pl1 = tr.GetObject(offsetPl1, OpenMode.ForWrite) as Polyline;
            Polyline pl2 = tr.GetObject(offsetPl2, OpenMode.ForWrite) as Polyline;

            ConnectPolylines(pl1, pl2, ms, tr);

            pl1.Layer = _appName;

            XData.CableRoutes.CheckRegApp(_appName, tr, db);
            XData.CableRoutes.SetXData(_appName, pl1.ObjectId.Handle.ToString(), xmlItem.Model, Math.Ceiling(pl.Length).ToString(), pl);

            XData.CableRoutes.CheckRegApp(_additionalComponents, tr, db);
            XData.CableRoutes.SetXDataList(_additionalComponents, components, pl1);
        }

        /// <summary>
        /// Stored handles are hex strings, so "1A3" parses to 419. When several routes match, the
        /// last one wins. An empty route list leaves plId unchanged.
        /// </summary>
        private ObjectId CheckTheRoutePolyline(ObjectId plId)
        {
            ObjectId result = plId;

            ObservableCollection<CableRoute> routes = CableRoutesMethods.GetCableRoutes();

            foreach (CableRoute cr in routes)
            {
                long value = Convert.ToInt64(cr.UniqueId, 16);
                Handle h = new Handle(value);
                // Passing false means no new id is created for a handle that is not in the
                // database.
                ObjectId objId = db.GetObjectId(false, h, 0);

                if (objId == plId)
                {
                    result = cr.ObjectId;
                }
            }

            return result;
        }

        /// <summary>
        /// Any failure, such as an unparsable handle, is written to the command line instead of
        /// being thrown, so the rebuild carries on.
        /// </summary>
        private void ErasePolylineByHandle(CableRoute cr, Transaction tr, Database db, Editor ed)
        {
            try
            {
                long value = Convert.ToInt64(cr.UniqueId, 16);
                Handle h = new Handle(value);
                ObjectId objId = db.GetObjectId(false, h, 0);
                Polyline pl = tr.GetObject(objId, OpenMode.ForRead) as Polyline;
                pl.UpgradeOpen();
                pl.Erase(true);
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\n" + ex);
            }
        }

        //соединение двух линий и удаление первоначальных полилиний
        //для формирования одной полилинии для трассы
        private void ConnectPolylines(Polyline pl1, Polyline pl2, BlockTableRecord ms, Transaction tr)
        {
            // Each cap links the matching ends of the two offsets, giving a start cap and an end
            // cap that close the outline.
            ObjectId pl3 = CreatePolyline(pl1.StartPoint, pl2.StartPoint, ms, tr);
            ObjectId pl4 = CreatePolyline(pl1.EndPoint, pl2.EndPoint, ms, tr);

            Polyline polylineIn = tr.GetObject(pl3, OpenMode.ForRead) as Polyline;
            Polyline polylineOut = tr.GetObject(pl4, OpenMode.ForRead) as Polyline;

            // JoinEntities merges the other three pieces into pl1 and needs their endpoints to
            // meet. A failure only shows a message box.
            Entity[] objs = { pl2, polylineIn, polylineOut };
            try
            {
                pl1.JoinEntities(objs);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // The source pieces are erased whether or not the join succeeded, because pl1 has
            // already taken in their geometry.
            ErasePolyline(pl2.ObjectId, ms, tr);
            ErasePolyline(polylineIn.ObjectId, ms, tr);
            ErasePolyline(polylineOut.ObjectId, ms, tr);
        }

        /// <summary>
        /// Makes a straight two-vertex segment with zero bulge and width. Z is dropped because
        /// Polyline vertices are 2D.
        /// </summary>
        private ObjectId CreatePolyline(Point3d p1, Point3d p2, BlockTableRecord ms, Transaction tr)
        {
            ObjectId polylineId = new ObjectId();
            using (Polyline polyline = new Polyline())
            {
                polyline.AddVertexAt(0, new Point2d(p1.X, p1.Y), 0, 0, 0);
                polyline.AddVertexAt(1, new Point2d(p2.X, p2.Y), 0, 0, 0);

                ms.AppendEntity(polyline);
                tr.AddNewlyCreatedDBObject(polyline, true);

                polylineId = polyline.ObjectId;
            }

            return polylineId;
        }

        private void ErasePolyline(ObjectId plId, BlockTableRecord ms, Transaction tr)
        {
            Polyline pl = tr.GetObject(plId, OpenMode.ForRead) as Polyline;
            pl.UpgradeOpen();
            pl.Erase(true);
        }

        /// <summary>
        /// A positive or negative value picks the side. Every curve returned is added to model
        /// space, but only the first one's id is returned, so an empty result throws on [0].
        /// </summary>
        private ObjectId SetOffset(double value, Polyline pl, BlockTableRecord ms, Transaction tr)
        {
            DBObjectCollection offsetPolylines = pl.GetOffsetCurves(value);
            foreach (Entity offsetedLine in offsetPolylines)
            {
                // Offsets can carry the source's xdata, so the route data is stripped before they
                // are added.
                ClearXData(offsetedLine);
                ms.AppendEntity(offsetedLine);
                tr.AddNewlyCreatedDBObject(offsetedLine, true);
            }

            return offsetPolylines[0].ObjectId;
        }

        private void ClearXData(Entity ent)
        {
            ResultBuffer resbuff = ent.XData;
            if (resbuff != null)
            {
                ResultBufferEnumerator rbEnumVar = resbuff.GetEnumerator();
                while (rbEnumVar.MoveNext())
                {
                    TypedValue tvCurrent = rbEnumVar.Current;
                    // Assigning a buffer that holds only an app name removes that app's xdata.
                    // This happens for each app name found on the entity.
                    if (tvCurrent.TypeCode == (int)DxfCode.ExtendedDataRegAppName) ent.XData = new ResultBuffer(tvCurrent);
                }
            }
        }

        /// <summary>
        /// Opens model space read-only and commits without changing anything.
        /// </summary>
        public void Mockup()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                tr.Commit();
            }
        }
    }
}
