using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace CoreUtilities
{
    /// <summary>
    /// Draws a lightweight polyline in the current UCS one vertex at a time. Each Drag asks for the
    /// next vertex, rubber-banding the last one, and returns OK for a picked point and None when the
    /// user presses Enter. The caller adds each picked vertex, drops the rubber-band vertex at the
    /// end and appends the polyline itself.
    /// </summary>
    public class PlineJig : EntityJig
    {
        private Point3d _tempPoint;
        private readonly Plane _plane;

        public PlineJig(Matrix3d ucs) : base(new Polyline())
        {
            Vector3d normal = Vector3d.ZAxis.TransformBy(ucs);
            _plane = new Plane(Point3d.Origin, normal);
            Polyline pline = (Polyline)Entity;
            pline.Normal = normal;
            pline.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            Polyline pline = (Polyline)Entity;
            JigPromptPointOptions options = new JigPromptPointOptions("\nSpecify next vertex or press Enter to finish: ");
            options.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted;
            if (pline.NumberOfVertices > 1)
            {
                options.UseBasePoint = true;
                options.BasePoint = pline.GetPoint3dAt(pline.NumberOfVertices - 2);
            }
            PromptPointResult res = prompts.AcquirePoint(options);
            if (res.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            _tempPoint = res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            Polyline pline = (Polyline)Entity;
            pline.SetPointAt(pline.NumberOfVertices - 1, _tempPoint.Convert2d(_plane));
            return true;
        }

        /// <summary>Keeps the vertex just picked and starts a new rubber-band vertex on it.</summary>
        public void AddLatestVertex()
        {
            Polyline pline = (Polyline)Entity;
            pline.AddVertexAt(pline.NumberOfVertices, pline.GetPoint2dAt(pline.NumberOfVertices - 1), 0, 0, 0);
        }

        /// <summary>Drops the rubber-band vertex.</summary>
        public void RemoveLastVertex()
        {
            Polyline pline = (Polyline)Entity;
            pline.RemoveVertexAt(pline.NumberOfVertices - 1);
        }

        public Entity GetEntity()
        {
            return Entity;
        }
    }
}
