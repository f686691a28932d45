/*
 * Lets the user drag single attributes of a block to a new place, one pick at a time. Each
 * MoveSysname constructor loops: it prompts for a nested entity and, if that is an
 * AttributeReference with an accepted tag, opens it for write and runs a DisplacementJig from the
 * picked point. Each pick has its own document lock and transaction. The loop ends when a pick or
 * a drag is not confirmed.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace CreatePanel
{
    class MoveSysname
    {
        public MoveSysname()
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) { return; }
            Database db = doc.Database;
            Editor ed = doc.Editor;
            while (true)
            {
                doc.Window.Focus();
                PromptNestedEntityOptions pnr1 = new PromptNestedEntityOptions("\nSelect Panel's Sysname");
                // GetNestedEntity lets the user pick an entity inside a block reference, so an
                // attribute can be chosen directly.
                PromptNestedEntityResult acSSPrompt = ed.GetNestedEntity(pnr1);
                // Any non-OK status, such as Escape, ends the command.
                if (acSSPrompt.Status != PromptStatus.OK)
                    return;
                ObjectId id = acSSPrompt.ObjectId;
                using (doc.LockDocument())
                {
                    using (Transaction acTrans = doc.TransactionManager.StartTransaction())
                    {
                        // An identity matrix, so the TransformBy below leaves the entity where it
                        // is.
                        Matrix3d ucs = Matrix3d.Identity;
                        Entity ent = (Entity)acTrans.GetObject(id, OpenMode.ForRead);
                        if (ent is AttributeReference)
                        {
                            AttributeReference at = (AttributeReference)acTrans.GetObject(id, OpenMode.ForRead);
                            if (at.Tag.Equals("TERMNAME") || at.Tag.Equals("PATCHNAME"))
                            {
                                Entity ent2 = (Entity)acTrans.GetObject(id, OpenMode.ForWrite);
                                ent2.TransformBy(ucs);
                                DisplacementJig entJig = new DisplacementJig(ent2, acSSPrompt.PickedPoint);
                                // A drag that does not end with OK aborts the transaction, which
                                // undoes any displacement already applied by Update.
                                PromptResult pr = ed.Drag(entJig);
                                if (pr.Status != PromptStatus.OK)
                                {
                                    acTrans.Abort();
                                    return;
                                }
                            }
                        }
                        // Picks that are not accepted attributes still commit an empty
                        // transaction, and the loop prompts again.
                        acTrans.Commit();
                        acTrans.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Same loop, but with a prompt supplied by the caller and a different tag set: SYSNAME,
        /// LOCATION, POWER or IP.
        /// </summary>
        public MoveSysname(string text)
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) { return; }
            Database db = doc.Database;
            Editor ed = doc.Editor;
            while (true)
            {
                doc.Window.Focus();
                PromptNestedEntityOptions pnr1 = new PromptNestedEntityOptions("\n" + text);
                PromptNestedEntityResult acSSPrompt = ed.GetNestedEntity(pnr1);
                if (acSSPrompt.Status != PromptStatus.OK)
                    return;
                ObjectId id = acSSPrompt.ObjectId;
                using (doc.LockDocument())
                {
                    using (Transaction acTrans = doc.TransactionManager.StartTransaction())
                    {
                        Matrix3d ucs = Matrix3d.Identity;
                        Entity ent = (Entity)acTrans.GetObject(id, OpenMode.ForRead);
                        if (ent is AttributeReference)
                        {
                            AttributeReference at = (AttributeReference)acTrans.GetObject(id, OpenMode.ForRead);
                            if (at.Tag.Equals("SYSNAME") || at.Tag.Equals("LOCATION") || at.Tag.Equals("POWER") || at.Tag.Equals("IP"))
                            {
                                Entity ent2 = (Entity)acTrans.GetObject(id, OpenMode.ForWrite);
                                ent2.TransformBy(ucs);
                                DisplacementJig entJig = new DisplacementJig(ent2, acSSPrompt.PickedPoint);
                                PromptResult pr = ed.Drag(entJig);
                                if (pr.Status != PromptStatus.OK)
                                {
                                    acTrans.Abort();
                                    // Returning here ends the loop, so no further picks are
                                    // offered.
                                    return;
                                }
                            }
                        }
                        acTrans.Commit();
                        acTrans.Dispose();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves an entity with the cursor by applying each sampled step's displacement to it during
    /// the drag.
    /// </summary>
    public class DisplacementJig : EntityJig
    {
        //the current working point looked by the jig
        Point3d _pos;
        //the base point used to get the displacement
        Point3d _loc;
        /// <summary>
        /// _loc starts at the picked point, so the first Update moves the entity by the offset from
        /// where it was picked.
        /// </summary>
        public DisplacementJig(Entity ent, Point3d basePt) : base(ent)
        {
            _loc = basePt;
        }
        protected override bool Update()
        {
            // The displacement is incremental: only the change since the last Update is applied.
            // From base (0,0) to (5,0) moves by (5,0); then to (7,2) moves by (2,2), a total of
            // (7,2).
            Vector3d mv = _pos - _loc;
            _loc = _pos;
            Matrix3d mat = Matrix3d.Displacement(mv);
            Entity.TransformBy(mat);
            return true;
        }
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jo = new JigPromptPointOptions("\nMove");
            jo.BasePoint = _pos;
            // A zero response is not accepted as input.
            jo.UserInputControls = UserInputControls.NoZeroResponseAccepted;
            PromptPointResult ppr = prompts.AcquirePoint(jo);
            if (ppr.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            // Returning NoChange for a repeated point skips Update, so no zero-length transform is
            // applied.
            if (_pos == ppr.Value)
                return SamplerStatus.NoChange;
            else
            {
                _pos = ppr.Value;
                return SamplerStatus.OK;
            }
        }
    }
}
