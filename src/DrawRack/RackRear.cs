namespace DrawRack
{
	// The rear view of a rack, drawn as RackFront draws the front.
	internal class RackRear : RackFront
	{
		public RackRear(double NumberOfUnits, string NameOfRack, double UnitSize, double RackWidth, double DepthOfRack,
			bool? inches, string tempInches) : base(NumberOfUnits, NameOfRack, UnitSize, RackWidth, DepthOfRack, inches, tempInches, "REAR")
		{
		}
	}
}
