/*
 * Lets the user pick a nested attribute in a rack block and drag it to a new spot, over and over,
 * all inside the constructor. Only attributes tagged TERMNAME, SYSNAME, PATCHNAME or MODEL, on a
 * block reference that also carries a RACK attribute, are moved. Each pass locks the document and
 * runs its own transaction. DisplacementJig moves the attribute opened for write, and the commit
 * saves its new position.
 */
using System;

using Teigha.Geometry;
using Teigha.DatabaseServices;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System.Windows;
using System.Windows.Controls;

namespace DrawRack
{
    public class MoveAttInBlock
    {
        public MoveAttInBlock()
        {
            Document docActive = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (docActive == null) return;
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database database = acDoc.Database;
            Editor editor = acDoc.Editor;
            // Each pass handles one pick; the loop is left only through the return when the
            // nested-entity prompt isn't OK, for example on Esc.
            while (true)
            {
                acDoc.Window.Focus();//activate editor
                PromptNestedEntityOptions promptEntityOptions =
                    new PromptNestedEntityOptions("\nSelect attribute in RACK");
                PromptNestedEntityResult promptEntityResult
                  = editor.GetNestedEntity(promptEntityOptions);
                if (promptEntityResult.Status != PromptStatus.OK) return;
                ObjectId acEnRef = promptEntityResult.ObjectId;

                using (DocumentLock docLock = acDoc.LockDocument())
                {
                    using (Transaction transaction = acDoc.TransactionManager.StartTransaction())
                    {
                        Matrix3d matrix3D = Matrix3d.Identity;

                        Entity acEnt = (Entity)transaction.GetObject(acEnRef, OpenMode.ForRead);

                        //ตรวจสอบ Tag หากเป็น ATT ที่หาต้องการ ให้ผ่าน if ไปได้
                        bool SelectATTName = false;
                        bool SelectATTRack = false;
                        if (acEnt is AttributeReference)
                        {
                            AttributeReference atr = (AttributeReference)transaction.GetObject(acEnRef, OpenMode.ForRead);
                            // The pick qualifies only if its tag is one of these four and its
                            // owning block reference also has a RACK attribute; any other pick
                            // falls through to a commit that changes nothing.
                            if (atr.Tag.Equals("TERMNAME") || atr.Tag.Equals("SYSNAME") || atr.Tag.Equals("PATCHNAME") || atr.Tag.Equals("MODEL"))
                            {
                                SelectATTName = true;
                                //ตรวจสอบว่าเป็น ATT ของขอบ Rack หรือไม่
                                BlockReference block = transaction.GetObject(atr.OwnerId, OpenMode.ForRead) as BlockReference;
                                AttributeCollection attCol = block.AttributeCollection;
                                foreach (ObjectId attId in attCol)
                                {
                                    DBObject obj = transaction.GetObject(attId, OpenMode.ForRead);
                                    AttributeReference attRef = obj as AttributeReference;
                                    if (attRef.Tag.Equals("RACK"))
                                    {
                                        SelectATTRack = true;
                                    }
                                }
                            }
                        }

                        //หากเป็น ATT ที่หาต้องการ ให้ผ่าน if ไปได้
                        if (SelectATTName & SelectATTRack)
                        {
                            // The jig transforms the entity on each drag step, so it must be
                            // opened for write; the drag starts from the point where the user
                            // picked.
                            Entity wentity = (Entity)transaction.GetObject(acEnRef, OpenMode.ForWrite);
                            wentity.TransformBy(matrix3D);
                            DisplacementJig jig = new DisplacementJig(wentity, promptEntityResult.PickedPoint);
                            // A cancelled drag leaves without the commit, so the attribute stays
                            // where it was.
                            var res = editor.Drag(jig);
                            if (res.Status != PromptStatus.OK) continue;
                        }

                        // This is reached after a completed drag, which saves the new position, or
                        // after a pick that didn't qualify, which saves nothing.
                        transaction.Commit();
                    }
                }
            }
        }
    }
}
