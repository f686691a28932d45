/*
 * Lets the user drag a table to an insertion point. Sampler reads the cursor point and reports
 * NoChange when it has moved 0.0001 units or less; Update then moves the table given to the
 * constructor to that point. GetEntity returns the dragged table.
 */
using Bricscad.EditorInput;
using System;
using System.Windows.Controls;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Scheme_Manager.TableJig
{
    public class TableJig : EntityJig
    {
        Point3d position;
        Table tableInner = new Table();
        public TableJig(Table tb) : base(tb) { }
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions options = new JigPromptPointOptions();
            options.UserInputControls =
                UserInputControls.Accept3dCoordinates;
            options.Message = "\nInsertion point: ";
            PromptPointResult ppr = prompts.AcquirePoint(options);
            Point3d p = ppr.Value;
            // Cancelling at the prompt ends the drag; the table keeps whatever position it last
            // had.
            if (ppr.Status == PromptStatus.Cancel)
                return SamplerStatus.Cancel;

            // The threshold stops redraws for tiny moves. position starts at the origin, so a
            // first sample at the origin returns NoChange.
            if (position.DistanceTo(p) > 0.0001)
                position = p;
            else
                return SamplerStatus.NoChange;

            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            try
            {
                var table = Entity as Table;

                // If Entity is not a Table, the cast gives null and the access throws. The catch
                // turns that into false, which means nothing is redrawn.
                if (table.Position.DistanceTo(position) > 0.0001)
                {

                    table.Position = position;
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        public Entity GetEntity()
        {
            return Entity;
        }
    }
}
