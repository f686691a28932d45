using Teigha.DatabaseServices;

namespace DrawRack
{
    /// <summary>
    /// One rack view block in the drawing: its name, view, size in units, depth in millimetres,
    /// block reference, and whether the depth was given in inches.
    /// </summary>
    public class Rack
    {
        public string RackName { get; set; }

        public string View { get; set; }

        public int Size { get; set; }

        public double Depth { get; set; }

        public ObjectId Obj { get; set; }

        public bool Inches { get; set; }
    }
}
