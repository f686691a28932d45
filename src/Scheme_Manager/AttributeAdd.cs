/*
 * Adds one attribute to a block in two steps. The given definition is set up, appended to the
 * block definition record and registered with the caller's transaction, and then a matching
 * reference is created on the given insert. The caller must commit the transaction.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Runtime;
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Bricscad.Windows;

namespace Scheme_Manager
{
    public class AttributeAdd
    {
        public AttributeAdd(AttributeDefinition comm, double Height, string Tag, string textString, string Layer, Teigha.Geometry.Point3d position, bool Invisible, BlockTableRecord btr, Transaction tr, BlockReference insert)
        {
            comm.Tag = Tag;
            comm.Layer = Layer;
            Teigha.Geometry.Point3d point = position;
            comm.HorizontalMode = Teigha.DatabaseServices.TextHorizontalMode.TextLeft;
            comm.AlignmentPoint = point;
            comm.Position = point;
            comm.TextString = textString;
            comm.Invisible = Invisible;
            comm.LockPositionInBlock = true;
            comm.Height = Height;
            btr.AppendEntity((Entity)comm);
            tr.AddNewlyCreatedDBObject(comm, true);
            // The reference takes its tag, text and settings from the definition and is placed
            // through the insert's BlockTransform, so it lands where the definition sits inside
            // the inserted block.
            AttributeReference attribute = (AttributeReference)new AttributeReference();
            attribute.SetAttributeFromBlock(comm, insert.BlockTransform);
            insert.AttributeCollection.AppendAttribute(attribute);
            tr.AddNewlyCreatedDBObject(attribute, true);
        }
    }
}
