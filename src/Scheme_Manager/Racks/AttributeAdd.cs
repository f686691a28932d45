/*
 * Builds an attribute on a block from the constructor alone: it sets up the definition centred on
 * the given point and adds it to the block table record in the caller's transaction, then attaches
 * a matching attribute reference to the given insert.
 */
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Scheme_Manager.Racks
{
    public class AttributeAdd
    {
        public AttributeAdd(AttributeDefinition comm, double Height, string Tag, string textString, string Layer, Point3d position, bool Invisible, BlockTableRecord btr, Transaction tr, BlockReference insert)
        {
            comm.Tag = Tag;
            comm.Layer = Layer;
            Point3d pnt = position;
            comm.HorizontalMode = TextHorizontalMode.TextCenter;
            comm.AlignmentPoint = pnt;
            comm.TextString = textString;
            comm.Invisible = Invisible;
            comm.LockPositionInBlock = true;
            comm.Height = Height;
            // The block record and the insert must be open for write in tr; the definition joins
            // the database before the reference is copied from it.
            btr.AppendEntity(comm);
            tr.AddNewlyCreatedDBObject(comm, true);
            AttributeReference arf = new AttributeReference();
            // The reference takes the definition's tag, text and settings, placed through the
            // insert's block transform.
            arf.SetAttributeFromBlock(comm, insert.BlockTransform);
            insert.AttributeCollection.AppendAttribute(arf);
            tr.AddNewlyCreatedDBObject(arf, true);
        }
    }
}
