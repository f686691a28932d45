/*
 * Holder for one drawn rack view, filled by FindRackVersions from a block reference and its
 * RACKNAME, RACKVIEW, SIZE and DEPTH attributes.
 */
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Scheme_Manager.Racks
{
    public class Rack
    {
        public string Name { get; set; }
        public string Depth { get; set; }
        public string Width { get; set; }
        public string View { get; set; }
        public string Size { get; set; }
        public ObjectId ObjId { get; set; }
        public Point3d InsertPoint { get; set; }
    }
}
