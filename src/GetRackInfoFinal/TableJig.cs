/*
 * Drags a table in the editor. Sampler reads the cursor point and keeps it only when it has moved,
 * and Update then moves the table to that point. The preview follows the cursor until the user
 * picks a point, enters a blank or cancels.
 */
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Bricscad.EditorInput;

namespace GetRackInfoFinal
{
    public class TableJig : EntityJig
    {
        Point3d position = new Point3d();
        Table tableInner = new Table();

        public TableJig(Table tb)
                    : base(tb)
        { }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOpts = new JigPromptPointOptions();
            // A blank entry ends the prompt instead of asking again.
            jigOpts.UserInputControls = UserInputControls.AnyBlankTerminatesInput;
            jigOpts.Message = "\nInsertion point: ";
            PromptPointResult pr2 = prompts.AcquirePoint(jigOpts);
            Point3d acPtTemp = pr2.Value;
            if (pr2.Status == PromptStatus.Cancel)
                return SamplerStatus.Cancel;
            // Moves under 0.0001 report NoChange, so tiny jitter does not trigger a redraw.
            if (position.DistanceTo(acPtTemp) > 0.0001)
                position = acPtTemp;
            else return SamplerStatus.NoChange;

            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            try
            {
                Table tb = Entity as Table;

                // Uses the same tolerance. Returning false tells the jig that nothing changed, and
                // any exception also ends in false.
                if (tb.Position.DistanceTo(position) > 0.0001)
                {
                    tb.Position = position;
                    return true;
                }
                else return false;
            }
            catch (System.Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Returns the dragged entity, which holds the last position that Update applied.
        /// </summary>
        public Entity GetEntity()
        {
            return Entity;
        }
    }

}
