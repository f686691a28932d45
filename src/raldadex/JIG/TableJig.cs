/*
 * Jig that places a table by following the cursor: Sampler records each new point and Update moves
 * the table's position to it. Both use a tolerance of 0.0001 drawing units so tiny movements do
 * not cause redraws.
 */
using Bricscad.EditorInput;
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace raldadex.JIG
{
    public class TableJig : EntityJig
    {
        /// <summary>
        /// Starts at the origin, so a first cursor point at the origin returns NoChange.
        /// </summary>
        private Point3d position;

        public TableJig(Table tb) : base(tb)
        {
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOptions = new JigPromptPointOptions();
            jigOptions.UserInputControls = UserInputControls.Accept3dCoordinates;
            jigOptions.Message = "\nInsertion point: ";
            PromptPointResult res = prompts.AcquirePoint(jigOptions);
            Point3d point = res.Value;
            // Only Cancel ends the jig; other statuses still use the returned point.
            if (res.Status == PromptStatus.Cancel)
                return SamplerStatus.Cancel;

            if (position.DistanceTo(point) > 0.0001)
                position = point;
            else
                return SamplerStatus.NoChange;

            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            try
            {
                Table table = base.Entity as Table;
                // Returns true only when the table really moves; a move within tolerance or a
                // failed cast returns false.
                if (table.Position.DistanceTo(position) > 0.0001)
                {
                    table.Position = position;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public Entity GetEntity()
        {
            return base.Entity;
        }
    }
}
