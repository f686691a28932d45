using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Scheme_Manager.Additional
{
    /// <summary>
    /// Drags an MText that the caller has already added to the drawing: its location follows the
    /// cursor and stays at the picked point. Any other answer leaves it where it was.
    /// </summary>
    public class TextPlacementJig : EntityJig
    {
        private Point3d _position;

        public TextPlacementJig(Transaction tr, Database db, MText mtext) : base(mtext)
        {
            _position = mtext.Location;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            PromptPointResult res = prompts.AcquirePoint(new JigPromptPointOptions("\nSpecify text location: "));
            if (res.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            if (res.Value.IsEqualTo(_position))
                return SamplerStatus.NoChange;
            _position = res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            ((MText)Entity).Location = _position;
            return true;
        }
    }
}
