/*
 * Holds a family, a description and a quantity, all as text, with no logic.
 */
namespace Scheme_Manager.EquipmentList
{
    public class EquipmentAssignmentClass
    {
        public string Family { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
    }
}
