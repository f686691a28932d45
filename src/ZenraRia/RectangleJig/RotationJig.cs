/*
 * Lets the user pick a rotation angle interactively while previewing an entity turned about a base
 * point, around the axis given by the normal vector. Each Sampler call reads the angle from the
 * cursor relative to the base point and stores it. WorldDraw then redraws the entity under that
 * rotation.
 */
using Bricscad.EditorInput;
using Teigha.GraphicsInterface;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ZenraRia.RectangleJig
{
    public class RotationJig : DrawJig
    {
        Entity entity;
        double rotation;
        Point3d basePoint;
        Vector3d normal;
        public double Rotation;
        public RotationJig(Entity entity, Point3d basePoint, Vector3d normal)
        {
            this.entity = entity;
            this.basePoint = basePoint;
            this.normal = normal;
        }
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptAngleOptions jigPromptAngleOptions = new JigPromptAngleOptions("\nSpecify rotation angle: ");
            jigPromptAngleOptions.BasePoint = basePoint;
            jigPromptAngleOptions.UseBasePoint = true;
            jigPromptAngleOptions.Cursor = CursorType.RubberBand;
            jigPromptAngleOptions.UserInputControls = UserInputControls.Accept3dCoordinates;
            PromptDoubleResult promptDoubleResult = prompts.AcquireAngle(jigPromptAngleOptions);
            // An angle equal to the stored one returns NoChange, so the preview is not redrawn.
            if (promptDoubleResult.Value == rotation)
                return SamplerStatus.NoChange;
            else
            {
                rotation = promptDoubleResult.Value;
                // The public copy lets the caller read the last sampled angle after the jig ends.
                Rotation = rotation;
                return SamplerStatus.OK;
            }
        }
        protected override bool WorldDraw(WorldDraw draw)
        {
            WorldGeometry geometry = draw.Geometry;
            if (geometry != null)
            {
                // The rotation applies only while drawing and is popped right after, so the entity
                // itself is never transformed here.
                geometry.PushModelTransform(Matrix3d.Rotation(rotation, normal, basePoint));
                geometry.Draw(entity);
                geometry.PopModelTransform();
            }
            return true;
        }
    }
}
