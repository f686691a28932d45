/*
 * Asks the user for a first corner, then drags a rectangle preview with a jig until the opposite
 * corner is picked, and stores both corners. SelectRectangle returns "None" on an empty reply,
 * "Cancel" on cancel or on any drag result other than OK or Keyword, and an empty string on
 * success. GetFirstPoint and GetSecondPoint only hold picked values after that empty-string
 * return.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace ZenraRia.RectangleJig
{
    public class RectangleDraw
    {
        private Point3d _firstPoint;
        private Point3d _secondPoint;
        public string SelectRectangle(string message)
        {
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;

            PromptPointOptions locationOptions = new PromptPointOptions(message);
            locationOptions.AllowNone = true;
            PromptPointResult locationPoint = acEd.GetPoint(locationOptions);
    
            if (locationPoint.Status == Bricscad.EditorInput.PromptStatus.None)
            {
                return "None";
            }
            else if (locationPoint.Status == Bricscad.EditorInput.PromptStatus.Cancel)
            {
                return "Cancel";
            }
            else
            {
                var p0 = locationPoint.Value;
                // The polyline only serves as the drag preview. It is never appended to a block
                // table record and is disposed when the using block ends.
                using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
                using (Polyline pline = new Polyline(4))
                {
                    // The first corner seeds a 1 by 1 square in UCS values; the jig later moves
                    // vertices 1 to 3 and leaves vertex 0 fixed.
                    pline.AddVertexAt(0, new Point2d(p0.X, p0.Y), 0, 0, 0);
                    pline.AddVertexAt(1, new Point2d(p0.X + 1, p0.Y), 0, 0, 0);
                    pline.AddVertexAt(2, new Point2d(p0.X + 1, p0.Y + 1), 0, 0, 0);
                    pline.AddVertexAt(3, new Point2d(p0.X, p0.Y + 1), 0, 0, 0);
                    pline.Closed = true;
                    pline.Elevation = p0.Z;

                    Matrix3d ucs = acEd.CurrentUserCoordinateSystem;
                    // Transforming by the UCS matrix moves the square from UCS values into world
                    // coordinates, so the jig reads its normal and vertex 0 in world terms.
                    pline.TransformBy(ucs);
                    RectangleJig jig = new RectangleJig(pline, 0.0);

                    // A Keyword result (the Rotation option) loops back into another drag, OK ends
                    // the loop, and anything else returns "Cancel".
                    while (true)
                    {
                        PromptResult status = acEd.Drag(jig);
                        if (status.Status == Bricscad.EditorInput.PromptStatus.OK)
                        {
                            // Vertices 0 and 2 are opposite corners.
                            _firstPoint = pline.GetPoint3dAt(0);
                            _secondPoint = pline.GetPoint3dAt(2);
                            break;
                        }
                        if (status.Status != PromptStatus.Keyword) return "Cancel";
                    }
                    tr.Commit();
                }
                return "";
            }
        }
        public Point3d GetFirstPoint()
        {
            return _firstPoint;
        }
        public Point3d GetSecondPoint()
        {
            return _secondPoint;
        }
    }
}
