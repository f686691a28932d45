/*
 * Adds a right-aligned attribute definition to a block definition and a matching attribute
 * reference to one insert of it, doing all the work in the constructor; the instance itself keeps
 * no state.
 */
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace BELDAVIO.Visio
{
    public class AttributeAddFront
    {
        public AttributeAddFront(AttributeDefinition comm, double Height, string Tag, string textString, string Layer, Point3d position, bool Invisible
                                  , BlockTableRecord btr, Transaction tr, BlockReference insert)
        {
            comm.Tag = Tag;
            comm.Layer = Layer;
            Point3d p = position;

            // With TextRight alignment the AlignmentPoint, not Position, fixes the text, so
            // position marks the text's right end.
            comm.HorizontalMode = TextHorizontalMode.TextRight;
            comm.AlignmentPoint = p;
            comm.TextString = textString;
            comm.Invisible = Invisible;
            comm.LockPositionInBlock = true;
            comm.Height = Height;
            btr.AppendEntity(comm);
            tr.AddNewlyCreatedDBObject(comm, true);

            // The reference copies its tag, text and placement from the definition transformed by
            // the insert's BlockTransform, so it appears where the definition lies relative to
            // that insert.
            AttributeReference att = new AttributeReference();
            att.SetAttributeFromBlock(comm, insert.BlockTransform);
            insert.AttributeCollection.AppendAttribute(att);
            tr.AddNewlyCreatedDBObject(att, true);
        }
    }
}
