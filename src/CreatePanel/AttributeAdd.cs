/*
 * Each of the three classes does all its work in its constructor and keeps no state. It configures
 * the given AttributeDefinition, appends it to btr and registers it with tr. It then builds an
 * AttributeReference from that definition and adds it to insert. The caller must supply btr and
 * insert open for write inside the running transaction tr. The classes differ only in how the text
 * is anchored: centred, right-aligned, or placed at Position.
 */
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace CreatePanel
{
    public class AttributeAdd
    {
        public AttributeAdd(AttributeDefinition comm, double Height, string Tag, string textString, string Layer, Point3d position, bool Invisible, BlockTableRecord btr, Transaction tr, BlockReference insert)
        {
            comm.Tag = Tag;
            comm.Layer = Layer;
            comm.HorizontalMode = TextHorizontalMode.TextCenter;
            Point3d newPosition = position;
            // With a non-left horizontal mode, AlignmentPoint rather than Position is the point
            // that places the text.
            comm.AlignmentPoint = newPosition;
            comm.TextString = textString;
            comm.Invisible = Invisible;
            comm.LockPositionInBlock = true;
            comm.Height = Height;
            btr.AppendEntity(comm);
            tr.AddNewlyCreatedDBObject(comm, true);
            AttributeReference attref = new AttributeReference();
            // SetAttributeFromBlock copies the definition's tag, text and style and applies the
            // insert's BlockTransform, so the reference lands where the definition sits relative
            // to the inserted block.
            attref.SetAttributeFromBlock(comm, insert.BlockTransform);
            insert.AttributeCollection.AppendAttribute(attref);
            tr.AddNewlyCreatedDBObject(attref, true);
        }
    }
    public class AttributeAddFront
    {
        public AttributeAddFront(AttributeDefinition comm, double Height, string Tag, string textString, string Layer, Point3d position, bool Invisible, BlockTableRecord btr, Transaction tr, BlockReference insert)
        {
            comm.Tag = Tag;
            comm.Layer = Layer;
            comm.HorizontalMode = TextHorizontalMode.TextRight;
            Point3d newPosition = position;
            comm.AlignmentPoint = newPosition;
            comm.TextString = textString;
            comm.Invisible = Invisible;
            comm.LockPositionInBlock = true;
            comm.Height = Height;
            btr.AppendEntity(comm);
            tr.AddNewlyCreatedDBObject(comm, true);
            AttributeReference attref = new AttributeReference();
            attref.SetAttributeFromBlock(comm, insert.BlockTransform);
            insert.AttributeCollection.AppendAttribute(attref);
            tr.AddNewlyCreatedDBObject(attref, true);
        }
    }
    public class AttributeAddRear
    {
        public AttributeAddRear(AttributeDefinition comm, double Height, string Tag, string textString, string Layer, Point3d position, bool Invisible, BlockTableRecord btr, Transaction tr, BlockReference insert)
        {
            comm.Tag = Tag;
            comm.Height = Height;
            comm.Layer = Layer;
            // No horizontal mode is set here, so the default left alignment applies and Position
            // is the anchor.
            comm.Position = position;
            comm.TextString = textString;
            comm.Invisible = Invisible;
            comm.LockPositionInBlock = true;
            comm.Height = Height;
            btr.AppendEntity(comm);
            tr.AddNewlyCreatedDBObject(comm, true);
            AttributeReference attref = new AttributeReference();
            attref.SetAttributeFromBlock(comm, insert.BlockTransform);
            insert.AttributeCollection.AppendAttribute(attref);
            tr.AddNewlyCreatedDBObject(attref, true);
        }
    }
}
