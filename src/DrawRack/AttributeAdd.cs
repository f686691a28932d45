/*
 * Sets up the passed attribute definition as a centred attribute locked in place in the block,
 * adds it to the given block definition in the caller's transaction, then copies it onto one
 * existing block reference as an attribute reference. The caller must commit the transaction.
 */
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Teigha.Geometry;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;

namespace DrawRack
{
    public class AttributeAdd
    {
        public AttributeAdd(AttributeDefinition comm, double Height, string Tag, string textString, string Layer, Point3d position,
            bool Invisible, BlockTableRecord btr, Transaction tr, BlockReference insert)
        {
            comm.Tag = Tag;
            comm.Layer = Layer;
            Point3d point3d = position;
            comm.HorizontalMode = TextHorizontalMode.TextCenter;
            comm.AlignmentPoint = point3d;
            comm.TextString = textString;
            comm.Invisible = Invisible;
            comm.LockPositionInBlock = true;
            comm.Height = Height;

            btr.AppendEntity(comm);
            tr.AddNewlyCreatedDBObject(comm, true);

            AttributeReference attributeReference = new AttributeReference();

            // The reference takes the definition's tag, text and settings, placed through the
            // insert's block transform so it follows that reference's position, scale and
            // rotation.
            attributeReference.SetAttributeFromBlock(comm, insert.BlockTransform);

            insert.AttributeCollection.AppendAttribute(attributeReference);
            tr.AddNewlyCreatedDBObject(attributeReference, true);

        }
    }
}
