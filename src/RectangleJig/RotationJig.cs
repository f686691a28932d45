/*
 * Previews an entity rotated about a base point and normal while the user picks an angle. Sampler
 * reads the angle and copies it to the public Rotation field. WorldDraw draws the entity under a
 * temporary rotation transform, so the entity itself is left unchanged.
 */
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;

namespace RectangleJig
{
    public class RotationJig : DrawJig
    {
        Entity entity;
        /// <summary>
        /// Starts at 0, so an angle of exactly 0 on the first sample returns NoChange.
        /// </summary>
        double rotation = 0;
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
            // Create a jig prompt for an angle
            JigPromptAngleOptions opts = new JigPromptAngleOptions("\nSpecify rotation angle: ");
            opts.BasePoint = basePoint;
            opts.UseBasePoint = true;
            opts.Cursor = CursorType.RubberBand;
            opts.UserInputControls = UserInputControls.Accept3dCoordinates;

            PromptDoubleResult pr = prompts.AcquireAngle(opts);

            // Check if the cursor has moved since the last draw
            // Dragging stops if NoChange is returned
            if (pr.Value == rotation)
            {
                return SamplerStatus.NoChange;
            }
            else
            {
                rotation = pr.Value;
                Rotation = rotation;
                return SamplerStatus.OK;
            }
        }

        protected override bool WorldDraw(Teigha.GraphicsInterface.WorldDraw draw)
        {
            Teigha.GraphicsInterface.WorldGeometry geom = draw.Geometry;
            if (geom != null)
            {
                // Push and Pop must stay paired so the rotation applies only to this entity's
                // drawing.
                geom.PushModelTransform(Matrix3d.Rotation(rotation, normal, basePoint));
                geom.Draw(entity);
                geom.PopModelTransform();
            }
            return true;
        }
    }
}
