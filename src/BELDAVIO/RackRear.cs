using Teigha.DatabaseServices;

namespace BELDAVIO
{
    /// <summary>
    /// The rear view of a rack, drawn inside the caller's transaction as RackSide draws the side.
    /// </summary>
    class RackRear : RackSide
    {
        public RackRear(Transaction tr, double NumberOfUnits, string NameOfRack, double UnitSize, double RackWidth, double DepthOfRack, bool? inches,
            string tempInches, double X, double Y) : base(tr, NumberOfUnits, NameOfRack, UnitSize, RackWidth, DepthOfRack, inches, tempInches, X, Y, "REAR")
        {
        }
    }
}
