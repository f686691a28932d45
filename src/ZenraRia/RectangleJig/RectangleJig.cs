/*
 * Drives the interactive drag of a closed four-vertex polyline, keeping vertex 0 at the base point
 * while each sampled cursor point becomes the opposite corner. Sampler reads the cursor with a
 * rubber band from the base point and offers a Rotation keyword. Update rebuilds vertices 1 to 3
 * through Rectangle, using the jig rotation plus the UCS X-axis angle so the sides follow the
 * current UCS.
 */
using Teigha.DatabaseServices;
using Bricscad.EditorInput;
using Teigha.Geometry;

namespace ZenraRia.RectangleJig
{
    public class RectangleJig : EntityJig
    {
        Polyline pline;
        double ucsRot;
        double rotation;
        Plane plane;
        Point3d dragPt;
        Point3d basePt;
        Point2d pt2D;
        Editor ed;
        CoordinateSystem3d ucs;

        public RectangleJig(
            Polyline pline,
            double rotation
        ) : base(pline)
        {
            this.pline = pline;
            this.rotation = rotation;

            // Plane through the world origin with the polyline's normal; both the UCS angle and
            // the dragged point are measured against it.
            plane = new Plane(Point3d.Origin, pline.Normal);

            basePt = pline.GetPoint3dAt(0);
            pt2D = pline.GetPoint2dAt(0);
            ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            ucs = ed.CurrentUserCoordinateSystem.CoordinateSystem3d;

            // "Flatten" UCS to plane, transform UCS axis vectors to 
            // flat UCS and calculate.
            var matrix = Matrix3d.WorldToPlane(plane);
            // Angle from world X to the UCS X axis after projecting that axis onto the plane,
            // measured about Z; with the world UCS it is 0.
            ucsRot = Vector3d.XAxis.GetAngleTo(ucs.Xaxis.TransformBy(matrix), Vector3d.ZAxis);
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            string otherCorner =
                "\nSpecify other corner point or [Rotation]: ";

            JigPromptPointOptions jigPromptPointOptions = new JigPromptPointOptions(
                otherCorner,
                "Rotation");

            jigPromptPointOptions.AppendKeywordsToMessage = true;
            jigPromptPointOptions.UseBasePoint = true;
            jigPromptPointOptions.BasePoint = basePt;
            jigPromptPointOptions.UserInputControls = UserInputControls.Accept3dCoordinates;
            PromptPointResult res = prompts.AcquirePoint(jigPromptPointOptions);
            if (res.Status == Bricscad.EditorInput.PromptStatus.Keyword)
            {
                pline.TransformBy(Matrix3d.Rotation(-rotation, pline.Normal, basePt));
                return SamplerStatus.OK;
            }
            // An unchanged cursor point returns NoChange, so Update and the redraw are skipped.
            if (res.Value.IsEqualTo(dragPt))
                return SamplerStatus.NoChange;

            dragPt = res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            // Vertex 0 is not rewritten, so only the three corners that depend on the cursor move.
            Rectangle rect = new Rectangle(pt2D, dragPt.Convert2d(plane), rotation + ucsRot);

            pline.SetPointAt(1, rect.Point1);
            pline.SetPointAt(2, rect.Point2);
            pline.SetPointAt(3, rect.Point3);
            return true;
        }
    }
}
