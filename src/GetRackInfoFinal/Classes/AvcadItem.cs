/*
 * Plain data holders. AvcadItem keeps one item's fields as strings, including quantity, IP and
 * power. AvcadItemHeader pairs a column position and header text with a usage flag, all three set
 * together by its constructor.
 */
using Teigha.Geometry;

namespace GetRackInfoFinal.Classes
{
    public class AvcadItem
    {
        public string Type { get; set; }
        public string Sysname { get; set; }
        public string Description { get; set; }
        public string Model { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Quantity is held as text, so any arithmetic on it has to parse it first.
        /// </summary>
        public string Quantity { get; set; }
        public string IP { get; set; }
        public string Power { get; set; }
    }

    public class AvcadItemHeader
    {
        public int HeaderPosition { get; set; }
        public string HeaderText { get; set; }
        public bool HeaderUsage { get; set; }

        public AvcadItemHeader(int position, string header, bool usage)
        {
            HeaderPosition = position;
            HeaderText = header;
            HeaderUsage = usage;
        }
    }
}
