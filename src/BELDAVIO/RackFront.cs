using Teigha.DatabaseServices;

namespace BELDAVIO
{
    /// <summary>
    /// The front view of a rack, drawn inside the caller's transaction as RackSide draws the side.
    /// </summary>
    class RackFront : RackSide
    {
        public RackFront(Transaction tr, double NumberOfUnits, string NameOfRack, double UnitSize, double RackWidth, double DepthOfRack, bool? inches,
            string tempInches, double X, double Y) : base(tr, NumberOfUnits, NameOfRack, UnitSize, RackWidth, DepthOfRack, inches, tempInches, X, Y, "FRONT")
        {
        }
    }
}
