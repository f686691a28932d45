/*
 * Holds the data for one rack: its drawing object id, name, view label, size, depth and an inches
 * flag.
 */
using Teigha.DatabaseServices;

namespace Scheme_Manager.BELDAVIOLight.DrawFreeLight
{
    public class Rack
    {
        public ObjectId Obj { get; set; }

        public string RackName { get; set; }

        public string View { get; set; }

        public int Size { get; set; }

        public double Depth { get; set; }

        public bool Inches { get; set; }
    }
}
