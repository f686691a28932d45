using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace DrawRack
{
    /// <summary>
    /// AttributeAdd with a rotate flag: when it is set, the attribute is turned 90° so that it reads
    /// along a tall cell.
    /// </summary>
    public class Attribute_Add : AttributeAdd
    {
        public Attribute_Add(AttributeDefinition comm, double Height, string Tag, string textString, string Layer, Point3d position,
            bool Invisible, BlockTableRecord btr, Transaction tr, BlockReference insert, bool rotate = false)
            : base(Rotated(comm, rotate), Height, Tag, textString, Layer, position, Invisible, btr, tr, insert)
        {
        }

        // The definition is turned before AttributeAdd copies it to the reference.
        private static AttributeDefinition Rotated(AttributeDefinition comm, bool rotate)
        {
            if (rotate)
                comm.Rotation = Math.PI / 2;
            return comm;
        }
    }
}
