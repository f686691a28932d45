/*
 * Groups a family, description and quantity, all kept as strings.
 */
namespace BrivoTo
{
    public class EquipmentAssignmentClass
    {
        public string Family { get; set; }

        public string Description { get; set; }

        public string Quantity { get; set; }
    }
}
