// Stand-in for SpreadsheetLight's SLWorksheetStatistics: where the cells of a worksheet begin and end.
namespace SpreadsheetLight
{
    public class SLWorksheetStatistics
    {
        internal int StartRowIndex, StartColumnIndex;

        public int EndRowIndex { get; internal set; }
        public int EndColumnIndex { get; internal set; }
        public int NumberOfRows => EndRowIndex < 1 ? 0 : EndRowIndex - StartRowIndex + 1;
        public int NumberOfColumns => EndColumnIndex < 1 ? 0 : EndColumnIndex - StartColumnIndex + 1;
    }
}
