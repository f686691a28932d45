/*
 * Pairs an EquipmentAssignmentClass with an integer count and its own family and description text.
 */
namespace Scheme_Manager.EquipmentList
{
    public class EquipmentAssignmentQuantity
    {
        public EquipmentAssignmentClass Class { get; set; }
        public int Quantity { get; set; } 
        public string Family { get; set; }
        public string Description { get; set; }
    }
}
