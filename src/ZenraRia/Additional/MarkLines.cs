/*
 * Labels a cable, drawn as a polyline, at both of its ends and records on each label which device
 * connectors the cable joins. MarkCables asks for two polylines and passes each one to
 * GetNearestBlocks. That method scans model-space block references, keeps those that
 * GetBlockReferenceProperties accepts by attribute tag, and tests whether a polyline end lies on
 * the left or right edge of the block's line work. The matched point and edge code (A to D) place
 * one MText label per end, and connector details from both blocks are attached to both labels in
 * one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using MP = Teigha.Geometry;

using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.Geometry;
using Teigha.Runtime;
using ZenraRia.Additional;

namespace ZenraRia.Additional
{
    public static class MarkLines
    {

        /// <summary>
        /// Returns quietly if there is no active document or the user cancels either pick, and with
        /// a message when either end lies at no device block; nothing is written to the drawing in
        /// those cases.
        /// </summary>
        public static void MarkCables(string cableName, string side)
        {



            Document doc
                = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            if (doc == null)
                return;

            Database db = doc.Database;
            Editor ed = doc.Editor;

            //и зададим параметры для выбора объектов

            //также создаём выбор полилинии
            string message1 = string.Format("{0}-{1}", "\nSelect polyline from block", cableName);
            // The first pick is treated as the "from" cable and the second as the "to" cable, and
            // this order decides which end's connector info comes first in the extended data.
            PromptEntityOptions peo = new PromptEntityOptions(message1);
            peo.SetRejectMessage("\nOnly Polyline!");
            peo.AddAllowedClass(typeof(Teigha.DatabaseServices.Polyline), true);

            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status == PromptStatus.Cancel) return;


            string message2 = string.Format("{0}-{1}", "\nSelect polyline to block", cableName);
            PromptEntityOptions peo2 = new PromptEntityOptions(message2);
            peo2.SetRejectMessage("\nOnly Polyline!");
            peo2.AddAllowedClass(typeof(Teigha.DatabaseServices.Polyline), true);

            PromptEntityResult per2 = ed.GetEntity(peo2);
            if (per2.Status == PromptStatus.Cancel)
            {
                return;
            }


            // A single transaction covers reading the picks, adding both labels and attaching
            // extended data, so they are committed together at the end.
            using (var ts = doc.TransactionManager.StartOpenCloseTransaction())
            {
                BlockTable bt = ts.GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as BlockTable; ;
                BlockTableRecord btr = ts.GetObject(bt[BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite) as BlockTableRecord;




                Teigha.DatabaseServices.Polyline pl = new Teigha.DatabaseServices.Polyline();
                Teigha.DatabaseServices.Polyline pl2 = new Teigha.DatabaseServices.Polyline();

                // The picks are opened only to read their end points; if opening either one
                // throws, the transaction is committed with nothing added and the command ends.
                try
                {
                    pl = ts.GetObject(per.ObjectId, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.Polyline;
                    pl2 = ts.GetObject(per2.ObjectId, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.Polyline;
                }
                catch (System.Exception)
                {
                    ts.Commit();
                    return;
                }

                Point3d point1 = new Point3d();
                Point3d point2 = new Point3d();

                string config1 = "";
                string config2 = "";

                ObjectId m_BlockRef1ObjId = new ObjectId();
                ObjectId m_BlockRef2ObjId = new ObjectId();

                // Each call runs its own transaction and hands back the matched end point, edge
                // code and block id; the returned BlockReference was opened in that ended
                // transaction, so the ids are what is used later.
                BlockReference big1 = GetNearestBlocks(pl, out point1, out config1, out m_BlockRef1ObjId);
                BlockReference big2 = GetNearestBlocks(pl2, out point2, out config2, out m_BlockRef2ObjId);

                // A null id means no accepted block had either end of that polyline on one of its
                // edges, so the command stops before any label is added.
                if (m_BlockRef1ObjId.IsNull || m_BlockRef2ObjId.IsNull)
                {
                    ed.WriteMessage("\nNo device block found at a cable end.");
                    return;
                }


                // The label goes 2 units above the cable end, and 5 units right of it for ends A
                // and D or 13 units left for B and C. For an end at X=100
                // this gives X=105 or X=87.
                int offset = 0;
                int offsety = 2;

                if (config1 == "A" || config1 == "D")
                {
                    offset = 5;
                }
                else
                {
                    offset = -13;
                }
                ObjectId textid1 = StaticGeometry.AddMText(new Point3d(point1.X + offset, point1.Y + offsety, 0), cableName, ts, btr);

                // offset must be recomputed from config2, since the first end may have chosen the
                // other side.
                if (config2 == "A" || config2 == "D")
                {
                    offset = 5;
                }
                else
                {
                    offset = -13;
                }


                ObjectId textid2 = StaticGeometry.AddMText(new Point3d(point2.X + offset, point2.Y + offsety, 0), cableName, ts, btr);


                // These are reopened ForWrite from the returned ids.
                big1 = ts.GetObject(m_BlockRef1ObjId, Teigha.DatabaseServices.OpenMode.ForWrite) as BlockReference;
                big2 = ts.GetObject(m_BlockRef2ObjId, Teigha.DatabaseServices.OpenMode.ForWrite) as BlockReference;


                // Each block is paired with the point that matched it in GetNearestBlocks.
                ConnectorInfo info1 = StaticGeometry.GetConnectorInfo(big1, point1);
                ConnectorInfo info2 = StaticGeometry.GetConnectorInfo(big2, point2);


                ed.WriteMessage("5");


                xDataClass xd = new xDataClass();

                // Each end is packed as Sysname|Connector|Description||Location|Model, with an
                // empty field between Description and Location; fields S1, X2, Feed, Room1, M3
                // give "S1|X2|Feed||Room1|M3".
                string info = string.Format("{0}|{1}|{2}||{3}|{4}", info1.Sysname, info1.Connector, info1.Description, info1.Location, info1.Model);
                string info22 = string.Format("{0}|{1}|{2}||{3}|{4}", info2.Sysname, info2.Connector, info2.Description, info2.Location, info2.Model);

                // Both labels receive the same record: the cable name, then the first pick's end,
                // then the second's, so either label identifies both ends.
                xd.AttachXDataToSelectionSetObjects(cableName, info, info22, textid1);
                xd.AttachXDataToSelectionSetObjects(cableName, info, info22, textid2);




                ts.Commit();
            }


        }




        /// <summary>
        /// Reports the accepted block touched by one end of pl, which end that is, and which edge.
        /// Every block reference in model space is tested and a later match overwrites an earlier
        /// one, so with several candidates the last in iteration order wins. With no match, br is
        /// null, brId is null and configuration stays empty.
        /// </summary>
        private static Teigha.DatabaseServices.BlockReference GetNearestBlocks(Teigha.DatabaseServices.Polyline pl, out Teigha.Geometry.Point3d point, out string configuration, out ObjectId brId)
        {

            //доступ к текущему open документу
            Document doc
                = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;
            Editor ed = doc.Editor;


            BlockReference br = null;
            point = new Point3d();
            brId = new ObjectId();
            configuration = "";

            using (Transaction ts = doc.TransactionManager.StartOpenCloseTransaction())
            {
                BlockTable bt = ts.GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = ts.GetObject(bt[BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite) as BlockTableRecord;

                foreach (ObjectId var in btr)
                {
                    if (var.ObjectClass.Name == "AcDbBlockReference")
                    {
                        BlockReference bre = (BlockReference)ts.GetObject(var, Teigha.DatabaseServices.OpenMode.ForRead);

                        // Blocks lacking a SYSNAME, PATCHNAME or TERMNAME attribute are skipped.
                        if (!GetBlockReferenceProperties(var))
                        {
                            continue;
                        }


                        Matrix3d currentws = ed.CurrentUserCoordinateSystem;

                        Matrix3d reversews = ed.CurrentUserCoordinateSystem;
                        reversews = ed.CurrentUserCoordinateSystem.Inverse();

                        DBObjectCollection DBCollection = new DBObjectCollection();
                        // Exploding yields the block's entities as separate in-memory objects
                        // without changing the block; only their Line objects define the edges
                        // tested below.
                        bre.Explode(DBCollection);

                        List<Teigha.DatabaseServices.Line> LineList = new List<Teigha.DatabaseServices.Line>();

                        foreach (Entity e in DBCollection)
                        {
                            if (e is Teigha.DatabaseServices.Line)
                            {
                                Teigha.DatabaseServices.Line line = (Teigha.DatabaseServices.Line)e;
                                LineList.Add(line);
                            }
                        }



                        if (LineList.Count > 0)
                        {
                            // lineXMax is the largest right X and lineXMin the smallest left X
                            // over all lines, giving the horizontal span of the line work.
                            double lineXMax = LineList.Select(x => x.GeometricExtents.MaxPoint.X).OrderByDescending(x => x).ToList().ElementAt(0);
                            double lineXMin = LineList.Select(x => x.GeometricExtents.MinPoint.X).OrderBy(x => x).ToList().ElementAt(0);

                            // An end matches an edge when its X is less than 2 units from it and
                            // its Y is strictly inside the block's extents. For lines spanning X
                            // 10 to 50 and a start at X 51.5, |51.5 - 50| = 1.5 < 2, which gives
                            // configuration A.
                            int lineDif = 2;

                            // The start point is tested against the right edge (A) and then the
                            // left edge (B) before the end point is tested against the left (C)
                            // and right (D), so when both ends touch one block the start point
                            // wins.
                            if (System.Math.Abs(pl.StartPoint.X - lineXMax) < lineDif && (pl.StartPoint.Y < bre.GeometricExtents.MaxPoint.Y && pl.StartPoint.Y > bre.GeometricExtents.MinPoint.Y))
                            {


                                br = bre;
                                brId = bre.ObjectId;
                                point = pl.StartPoint;
                                configuration = "A";
                            }
                            else if (System.Math.Abs(pl.StartPoint.X - lineXMin) < lineDif && (pl.StartPoint.Y < bre.GeometricExtents.MaxPoint.Y && pl.StartPoint.Y > bre.GeometricExtents.MinPoint.Y))
                            {



                                br = bre;
                                brId = bre.ObjectId;
                                point = pl.StartPoint;
                                configuration = "B";
                            }

                            else if (System.Math.Abs(pl.EndPoint.X - lineXMin) < lineDif && (pl.EndPoint.Y < bre.GeometricExtents.MaxPoint.Y && pl.EndPoint.Y > bre.GeometricExtents.MinPoint.Y))
                            {



                                br = bre;
                                brId = bre.ObjectId;
                                point = pl.EndPoint;
                                configuration = "C";
                            }

                            else if (System.Math.Abs(pl.EndPoint.X - lineXMax) < lineDif && (pl.EndPoint.Y < bre.GeometricExtents.MaxPoint.Y && pl.EndPoint.Y > bre.GeometricExtents.MinPoint.Y))
                            {


                                br = bre;
                                brId = bre.ObjectId;
                                point = pl.EndPoint;
                                configuration = "D";
                            }
                        }
                    }
                }

                ts.Commit();
            }

            return br;
        }


        /// <summary>
        /// Treats a block reference as a device when its tags include SYSNAME, PATCHNAME or
        /// TERMNAME. The flag follows the last relevant tag in attribute order: BL_UNIQUE_ID clears
        /// it and a later device tag sets it again. A block with no attributes returns false.
        /// </summary>
        static bool GetBlockReferenceProperties(ObjectId obj)
        {

            //доступ к текущему open документу
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            Editor ed = doc.Editor;
            //доступ к транзакциям и таблицам документа
            Database db = doc.Database;
            bool IsIsolate = false;

            // соберём данные об объектах чертежа в транзакции

            using (Transaction tr = doc.TransactionManager.StartOpenCloseTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;


                BlockReference bre = (BlockReference)tr.GetObject(obj, Teigha.DatabaseServices.OpenMode.ForRead);


                AttributeCollection attColl = bre.AttributeCollection;

                foreach (ObjectId attObjId in attColl)
                {
                    AttributeReference attRef = tr.GetObject(attObjId, OpenMode.ForRead) as AttributeReference;

                    if (attRef.Tag == "BL_UNIQUE_ID")
                        IsIsolate = false;

                    if (attRef.Tag == "SYSNAME" || attRef.Tag == "PATCHNAME" || attRef.Tag == "TERMNAME")
                        IsIsolate = true;
                }



                tr.Commit();
            }

            return IsIsolate;
        }
    }



}
