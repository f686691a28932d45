using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Scheme_Manager.Additional
{
    /// <summary>
    /// Drags an MText that is already in the drawing: its Location follows the cursor.
    /// </summary>
    public class TextPlacementJig : EntityJig
    {
        private readonly Transaction _tr;
        private readonly Database _db;
        private Point3d _location;

        public TextPlacementJig(Transaction tr, Database db, MText mtext) : base(mtext)
        {
            _tr = tr;
            _db = db;
            _location = mtext.Location;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions opts = new JigPromptPointOptions("\nPlace the text");
            opts.UserInputControls = UserInputControls.NoZeroResponseAccepted;
            PromptPointResult res = prompts.AcquirePoint(opts);
            if (res.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            if (_location == res.Value)
                return SamplerStatus.NoChange;
            _location = res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            ((MText)Entity).Location = _location;
            return true;
        }
    }
}
