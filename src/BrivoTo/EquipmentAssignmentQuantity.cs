/*
 * Pairs an assignment class with an integer quantity, family and description.
 */
namespace BrivoTo
{
    public class EquipmentAssignmentQuantity
    {
        public EquipmentAssignmentClass Class { get; set; }
        public int Quantity { get; set; }
        public string Family { get; set; }
        public string Description { get; set; }
    }
}
