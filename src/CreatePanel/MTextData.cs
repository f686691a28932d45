/*
 * Holds one MText's text and X/Y location for position sorting.
 */
namespace CreatePanel
{
    public class MTextData
    {
        public string Text { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public MTextData()
        {
        }
    }
}
