using System.Collections.Generic;

namespace BELDAVIO
{
    /// <summary>
    /// Draws an imported device or panel in its rack view, as Fill Rack does: the item's face
    /// (Front, Rear or Side) names the view of the rack called location, and unit is the unit its
    /// bottom stands on.
    /// </summary>
    class BlockItself : DrawRack.BlockItself
    {
        public BlockItself(double h, double w, double d, GalririoItemCoordinates item, string location, double unit, string face,
            string type, List<string> options, List<string> hard_options)
            : base(h, w, d, item.Manufacturer + " " + item.Model, item.Sysname, item.IP, item.Power, face.ToUpper(), location, "",
                unit, 0, "", type == "Patch Panel" ? "Patch" : type == "Termination Panel" ? "Term" : type, false, options, hard_options)
        {
        }
    }
}
