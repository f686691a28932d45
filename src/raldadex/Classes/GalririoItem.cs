/*
 * Two plain data holders: GalririoItem keeps eight string properties with no parsing or checks,
 * and GalririoItemHeader pairs a column position with its header text and a usage flag, all three
 * given through its constructor.
 */
using System;

namespace raldadex.Classes
{
    public class GalririoItem
    {
        public string Type { get; set; }
        public string Sysname { get; set; }
        public string Description { get; set; }
        public string Model { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Quantity is stored as text, so any arithmetic on it needs an explicit conversion first.
        /// </summary>
        public string Quantity { get; set; }
        public string IP { get; set; }
        public string Power { get; set; }
    }
    public class GalririoItemHeader
    {
        public int HeaderPosition { get; set; }
        public string HeaderText { get; set; }
        public bool HeaderUsage { get; set; }

        public GalririoItemHeader(int position, string header, bool usage)
        {
            this.HeaderPosition = position;
            this.HeaderText = header;
            this.HeaderUsage = usage;
        }
    }
}
