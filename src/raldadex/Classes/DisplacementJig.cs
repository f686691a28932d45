/*
 * Moves an entity interactively as the cursor moves. Sampler reads a point and stores it in _pos,
 * and Update shifts the entity by the gap between _pos and _loc. Because _loc then takes the new
 * point, each Update applies only the step since the last update, not the whole offset from the
 * base point.
 */
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

using Bricscad.EditorInput;
using Bricscad.Runtime;

using APP = Bricscad.ApplicationServices.Application;
using DWGUTIL = Bricscad.ApplicationServices.DocumentCollection;
using DWG = Bricscad.ApplicationServices.Document;
using EDITOR = Bricscad.EditorInput.Editor;
using DBOBJECT = Teigha.DatabaseServices.DBObject;
using DWGDATABASE = Teigha.DatabaseServices.Database;
using XDATA = Teigha.DatabaseServices.ResultBuffer;

namespace raldadex.Classes {
    public class DisplacementJig : EntityJig {
        private Point3d _pos;
        private Point3d _loc;
        
        public DisplacementJig(Entity ent, Point3d basePt) : base(ent) {
            _loc = basePt;
        } // DisplacementJig
        
        protected override bool Update() {
            // Example: _loc (1,1,0) and _pos (4,5,0) give disp (3,4,0), so the entity moves by
            // that much and _loc becomes (4,5,0).
            Vector3d disp = this._pos - this._loc;

            // remember the new location
            this._loc = this._pos;

            // apply it to the entity
            Matrix3d dispMat = Matrix3d.Displacement(disp);

            this.Entity.TransformBy(dispMat);

            return true;
        } // Update

        protected override SamplerStatus Sampler(JigPrompts prompts) {
            JigPromptPointOptions opts = new JigPromptPointOptions("\nMove");
            // The rubber-band base is the last sampled point, so it starts at the default origin
            // until the first point is taken.
            opts.BasePoint = this._pos;
            opts.UserInputControls = UserInputControls.NoZeroResponseAccepted;

            //Pass the options to the prompt, get result
            PromptPointResult res = prompts.AcquirePoint(opts);
            // Any status other than OK, such as the user escaping, ends the drag with Cancel.
            if (res.Status != PromptStatus.OK) return SamplerStatus.Cancel;

            // no change since the last sampling?
            if (this._pos == res.Value) return SamplerStatus.NoChange;

            // change in position
            this._pos = res.Value;

            return SamplerStatus.OK;
        } // Sampler
    } // DisplacementJig
} // raldadex.Classes
