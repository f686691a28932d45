/*
 * Lets the user pick one corner and drag the opposite one to define a rectangle. SelectRectangle
 * prompts for a point, builds a closed four-vertex polyline at it and moves it into the current
 * UCS. It then runs RectangleJig until a point is accepted, and keeps vertices 0 and 2 for
 * GetFirstPoint and GetSecondPoint. The polyline is never added to the database here and is
 * disposed at the end of the using block.
 */
using Bricscad.ApplicationServices;

using Bricscad.EditorInput;

using Bricscad.Runtime;

using Teigha.DatabaseServices;

using Teigha.Geometry;

using Teigha.Runtime;


namespace RectangleJig
{
    public class RectangleDraw
    {
        private Point3d _firstPoint;
        private Point3d _secondPoint;

        /// <summary>
        /// Returns "None" or "Cancel" for the first point, "Cancel" when the drag is cancelled, or ""
        /// once the other corner is picked.
        /// </summary>
        public string SelectRectangle(string message)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            var pl = new Bricscad.EditorInput.PromptPointOptions(message);
            pl.AllowNone = true;

            var pr = ed.GetPoint(pl);
            switch (pr.Status)
            {
                case PromptStatus.None:
                    return "None";
                case PromptStatus.Cancel:
                    return "Cancel";
            }

            Point3d center = pr.Value;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                using (var pline = new Polyline(4))
                {
                    // The unit square is only a starting shape: the jig overwrites vertices 1 to
                    // 3, while vertex 0 stays at the picked point.
                    pline.AddVertexAt(0, new Point2d(center.X, center.Y), 0, 0, 0);
                    pline.AddVertexAt(1, new Point2d(center.X + 1, center.Y), 0, 0, 0);
                    pline.AddVertexAt(2, new Point2d(center.X + 1, center.Y + 1), 0, 0, 0);
                    pline.AddVertexAt(3, new Point2d(center.X, center.Y + 1), 0, 0, 0);
                    pline.Closed = true;
                    pline.Elevation = center.Z;

                    // Get current UCS and transform the pline to this UCS
                    Matrix3d ucs = ed.CurrentUserCoordinateSystem;
                    pline.TransformBy(ucs);

                    var pj = new RectangleJig(pline, 0.0);
                    while (true)
                    {
                        // A keyword result from the Rotation option starts another drag. Any other
                        // non-OK status returns "Cancel" before Commit, so the transaction is
                        // disposed uncommitted.
                        var res = ed.Drag(pj);
                        if (res.Status == PromptStatus.OK)
                        {
                            // These fields are set only on an accepted drag, so the getters are
                            // meaningful only after SelectRectangle returns "".
                            this._firstPoint = pline.GetPoint3dAt(0);
                            this._secondPoint = pline.GetPoint3dAt(2);
                            break;
                        }
                        if (res.Status != PromptStatus.Keyword) return "Cancel";
                    } 
                    tr.Commit();
                }                
            }

            return "";
        }

		public Point3d GetFirstPoint()
		{
            return this._firstPoint;
		}

        public Point3d GetSecondPoint()
        {
            return this._secondPoint;
        }
    }
}
