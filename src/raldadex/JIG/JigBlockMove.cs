/*
 * Jig that lets the user drag a block reference to a new insertion point. Sampler takes the cursor
 * point, and Update moves the block there. When LockZ is set, Update keeps the block at the fixed
 * height Z and takes only X and Y from the cursor. SelectedPoint returns the last acquired cursor
 * point.
 */
using Bricscad.EditorInput;
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace raldadex.JIG
{
    class JigBlockMove : EntityJig
    {
        private Point3d _CenterPt, _ActualPoint;
        private bool _LockZ;
        private double _Z;

        public Point3d SelectedPoint
        {
            // This is the raw cursor point; with LockZ its Z can differ from the block's final
            // position.
            get { return _ActualPoint; }
        }

        public JigBlockMove(BlockReference BlockRef, bool LockZ, double Z) : base(BlockRef)
        {
            this._CenterPt = BlockRef.Position;
            this._LockZ = LockZ;
            this._Z = Z;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOptions = new JigPromptPointOptions();
            jigOptions.UserInputControls = (UserInputControls.Accept3dCoordinates |
                    UserInputControls.NoNegativeResponseAccepted |
                    UserInputControls.NoZeroResponseAccepted);
            jigOptions.Message = "\nEnter insert point: ";
            PromptPointResult res = prompts.AcquirePoint(jigOptions);
            if (res.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            // An unchanged point returns NoChange so the editor skips redrawing.
            if (_ActualPoint == res.Value)
                return SamplerStatus.NoChange;
            _ActualPoint = res.Value;

            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            if (_LockZ)
                _CenterPt = new Point3d(_ActualPoint.X, _ActualPoint.Y, _Z);
            else
                _CenterPt = _ActualPoint;

            try
            {
                BlockReference br = base.Entity as BlockReference;
                br.Position = _CenterPt;
            }
            catch (Exception)
            {
                // A failed cast or position update reports that the entity was not changed.
                return false;
            }
            return true;
        }

        public Entity GetEntity()
        {
            return base.Entity;
        }
    }
}
