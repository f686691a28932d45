/*
 * Drags an entity with the cursor. Sampler reads each new point and skips repeats, and Update
 * shifts the entity by the step since the last applied point.
 */
using Teigha.Geometry;
using Teigha.DatabaseServices;
using Bricscad.EditorInput;

namespace DrawRack
{
    public class DisplacementJig : EntityJig
    {
        private Point3d _pos;
        private Point3d _loc;

        public DisplacementJig(Entity ent, Point3d basePt) : base(ent)
        {
            _loc = basePt;
        }


        protected override bool Update()
        {
            // _loc tracks the last applied point, so the shifts add up: with base (0,0,0), samples
            // (5,2,0) then (6,2,0) move the entity by (5,2,0) then (1,0,0).
            Vector3d disp = _pos - _loc;
            _loc = _pos;
            var mat = Matrix3d.Displacement(disp);
            Entity.TransformBy(mat);
            return true;
        }


        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOpts = new JigPromptPointOptions("\nMove");

            jigOpts.BasePoint = _pos;
            jigOpts.UserInputControls = UserInputControls.NoZeroResponseAccepted;

            PromptPointResult res = prompts.AcquirePoint(jigOpts);
            if (res.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;

            if (_pos == res.Value)
                return SamplerStatus.NoChange;

            _pos = res.Value;
            return SamplerStatus.OK;
        }
    }
}
