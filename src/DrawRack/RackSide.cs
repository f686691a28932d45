namespace DrawRack
{
	// The side view of a rack, drawn as RackFront draws the front; its width is the rack depth.
	internal class RackSide : RackFront
	{
		public RackSide(double NumberOfUnits, string NameOfRack, double UnitSize, double RackWidth, double DepthOfRack,
			bool? inches, string tempInches) : base(NumberOfUnits, NameOfRack, UnitSize, RackWidth, DepthOfRack, inches, tempInches, "SIDE")
		{
		}
	}
}
