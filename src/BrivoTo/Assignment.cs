/*
 * Holds a family, description and text quantity tied to a drawing database object id.
 */
using Teigha.DatabaseServices;

namespace BrivoTo
{
    public class Assignment
    {
        public string Family { get; set; }

        public string Description { get; set; }

        public string Quantity { get; set; }

        public ObjectId ID { get; set; }
    }
}
