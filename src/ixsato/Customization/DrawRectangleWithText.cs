using Bricscad.ApplicationServices;
using RectangleJig;
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ixsato.Customization
{
    /// <summary>
    /// The user drags a rectangle; it is drawn on the layer with the text centred inside it.
    /// </summary>
    public class DrawRectangleWithText
    {
        public DrawRectangleWithText(string text, string layer)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            RectangleDraw rectangle = new RectangleDraw();
            if (rectangle.SelectRectangle("\nPick the first corner of the rectangle") != "")
                return;
            Point3d first = rectangle.GetFirstPoint();
            Point3d second = rectangle.GetSecondPoint();

            using (doc.LockDocument())
            {
                ZenraRia.Layers.CreateLayerIfNotExists(db, layer);
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    Polyline frame = new Polyline(4);
                    frame.AddVertexAt(0, new Point2d(first.X, first.Y), 0, 0, 0);
                    frame.AddVertexAt(1, new Point2d(second.X, first.Y), 0, 0, 0);
                    frame.AddVertexAt(2, new Point2d(second.X, second.Y), 0, 0, 0);
                    frame.AddVertexAt(3, new Point2d(first.X, second.Y), 0, 0, 0);
                    frame.Closed = true;
                    frame.Layer = layer;
                    ms.AppendEntity(frame);
                    tr.AddNewlyCreatedDBObject(frame, true);

                    MText mtext = new MText();
                    mtext.Contents = text;
                    mtext.Attachment = AttachmentPoint.MiddleCenter;
                    mtext.Location = new Point3d((first.X + second.X) / 2, (first.Y + second.Y) / 2, first.Z);
                    mtext.TextHeight = Math.Abs(second.Y - first.Y) / 2;
                    mtext.Layer = layer;
                    ms.AppendEntity(mtext);
                    tr.AddNewlyCreatedDBObject(mtext, true);

                    tr.Commit();
                }
            }
        }
    }
}
