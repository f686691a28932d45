/*
 * Lets the user pick attributes nested in block references, one after another, and drag each one
 * to a new position. The constructor of MoveAttInBlock runs the whole command. It loops on a
 * nested-entity prompt and checks that the picked attribute has one of four tags and that its
 * owning block also carries a RACK attribute. It then opens the attribute for write and hands it
 * to DisplacementJig, which moves it step by step to follow the cursor. Each pick runs under its
 * own document lock and transaction, and the loop ends only when the pick prompt returns a status
 * other than OK.
 */
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;

namespace BELDAVIO
{
    /// <summary>
    /// Displacement Jig for Attribute Move operations
    /// </summary>
    public class DisplacementJig : EntityJig
    {
        /// <summary>
        /// Latest point sampled from the cursor, which starts at the origin until the first sample.
        /// </summary>
        private Point3d _pos;
        /// <summary>
        /// Position the entity was last moved to, seeded with the pick point so the first update
        /// moves the entity by the offset from there.
        /// </summary>
        private Point3d _loc;

        public DisplacementJig(Entity ent, Point3d basePt) : base(ent)
        {
            _loc = basePt;
        }

        protected override bool Update()
        {
            // Moves by the offset from the previous position rather than from the base point,
            // because the entity has already been moved by the earlier updates; for example, pick
            // (10,5) and cursor (12,5) give a move of (2,0), and _loc becomes (12,5).
            Vector3d move = _pos - _loc;
            _loc = _pos;
            Matrix3d displacement = Matrix3d.Displacement(move);
            Entity.TransformBy(displacement);
            return true;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions opts = new JigPromptPointOptions("\nMove");
            opts.BasePoint = _pos;
            opts.UserInputControls = UserInputControls.NoZeroResponseAccepted;
            PromptPointResult res = prompts.AcquirePoint(opts);
            if (res.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            // Returning NoChange for an unchanged point keeps Update from running with a zero
            // move.
            if (_pos == res.Value)
                return SamplerStatus.NoChange;
            _pos = res.Value;
            return SamplerStatus.OK;
        }
    }

    /// <summary>
    /// Interactive Attribute Move command for RACKs
    /// </summary>
    public class MoveAttInBlock
    {
        public MoveAttInBlock()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // Runs until the nested selection is cancelled or otherwise not OK, so several
            // attributes can be moved in one run.
            while (true)
            {
                doc.Window.Focus();
                PromptNestedEntityOptions optEnt = new PromptNestedEntityOptions("\nSelect attribute in RACK");
                PromptNestedEntityResult insEnt = ed.GetNestedEntity(optEnt);
                if (insEnt.Status != PromptStatus.OK)
                    return;
                ObjectId insId = insEnt.ObjectId;
                using (doc.LockDocument())
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        Matrix3d ucs = Matrix3d.Identity;
                        Entity ent = (Entity)tr.GetObject(insId, OpenMode.ForRead);
                        bool isAttRef = false;
                        bool isRack = false;
                        // Only attributes tagged TERMNAME, SYSNAME, PATCHNAME or MODEL are
                        // eligible, and then only if a sibling attribute in the same block
                        // reference is tagged RACK.
                        if (ent is AttributeReference)
                        {
                            AttributeReference att = (AttributeReference)tr.GetObject(insId, OpenMode.ForRead);
                            if (att.Tag.Equals("TERMNAME") || att.Tag.Equals("SYSNAME") || att.Tag.Equals("PATCHNAME") || 
                                att.Tag.Equals("MODEL"))
                            {
                                isAttRef = true;
                                BlockReference ownBr = tr.GetObject(att.OwnerId, OpenMode.ForRead) as BlockReference;
                                AttributeCollection attCol = ownBr.AttributeCollection;
                                foreach (ObjectId attId in attCol)
                                {
                                    DBObject dbObj = tr.GetObject(attId, OpenMode.ForRead);
                                    AttributeReference attRef = dbObj as AttributeReference;
                                    if (attRef.Tag.Equals("RACK"))
                                    {
                                        isRack = true;
                                    }
                                }
                            }
                        }
                        if (isAttRef && isRack)
                        {
                            Entity ent2 = (Entity)tr.GetObject(insId, OpenMode.ForWrite);
                            ent2.TransformBy(ucs);
                            // The picked point serves as the jig's starting location, so the
                            // attribute keeps its offset from the cursor while it is dragged.
                            DisplacementJig jigger = new DisplacementJig(ent2, insEnt.PickedPoint);
                            PromptResult res = ed.Drag(jigger);
                            if (res.Status != PromptStatus.OK)
                            {
                                // Aborting discards the partial jig transforms, and continue
                                // leaves both using blocks, releasing the transaction and the lock
                                // before the next prompt.
                                tr.Abort();
                                continue;
                            }
                        }
                        // Commits the completed move; a cancelled drag is aborted above, so the
                        // attribute returns to its original position.
                        tr.Commit();
                        tr.Dispose();
                    }
                }
            }
        }
    }
}
