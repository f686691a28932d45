/*
 * Drives the rubber-band preview of a rectangle. Each sampled cursor point moves vertices 1 to 3
 * of the polyline passed in, while vertex 0 stays fixed as the base point. The side directions
 * come from the jig's rotation plus the angle of the current UCS X axis, so the rectangle lines up
 * with the UCS.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;


namespace RectangleJig
{
    public class RectangleJig : EntityJig
    {
        Polyline pline;
        double ucsRot;
        double rotation;
        Plane plane = null;
        Point3d dragPt;
        Point3d basePt;
        Point2d pt2D;
        Editor ed = null;
        CoordinateSystem3d ucs;
        public RectangleJig(Polyline pline, double rotation)
        : base(pline)
        {
            this.pline = pline;
            this.rotation = rotation;
            this.plane = new Plane(Point3d.Origin, pline.Normal);
            this.basePt = pline.GetPoint3dAt(0);
            this.pt2D = pline.GetPoint2dAt(0);
            this.ed = Application.DocumentManager.MdiActiveDocument.Editor;
            this.ucs = ed.CurrentUserCoordinateSystem.CoordinateSystem3d;

            Matrix3d m = Matrix3d.WorldToPlane(plane);
            // This is the angle from the world X axis to the UCS X axis after mapping into the
            // polyline's plane, measured about Z.
            this.ucsRot = Vector3d.XAxis.GetAngleTo(ucs.Xaxis.TransformBy(m), Vector3d.ZAxis);
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            string dispPrompt = "\nSpecify other corner point or [Rotation]: ";
            var options = new JigPromptPointOptions(dispPrompt, "Rotation");
            options.AppendKeywordsToMessage = true;
            options.UseBasePoint = true;
            options.BasePoint = basePt;
            options.UserInputControls = UserInputControls.Accept3dCoordinates;
            var pr = prompts.AcquirePoint(options);
            if (pr.Status == PromptStatus.Keyword)
            {
                // Choosing the Rotation keyword turns the polyline about vertex 0 by minus the
                // stored rotation.
                pline.TransformBy(Matrix3d.Rotation(-rotation, pline.Normal, basePt));
                return SamplerStatus.OK;
            }

            // An unchanged cursor point returns NoChange, so Update is skipped.
            if (pr.Value.IsEqualTo(dragPt))
                return SamplerStatus.NoChange;
            else
            {
                dragPt = pr.Value;
                return SamplerStatus.OK;
            }
        }

        protected override bool Update()
        {      
            // The drag point is converted into the plane so both corners are 2D values in the same
            // plane.
            Rectangle r = new Rectangle(pt2D, dragPt.Convert2d(plane), rotation + ucsRot);
            pline.SetPointAt(1, r.Point1);
            pline.SetPointAt(2, r.Point2);
            pline.SetPointAt(3, r.Point3);

            return true;
        }
    }
}
