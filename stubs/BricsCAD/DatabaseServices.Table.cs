// Stand-in for the host's Teigha.DatabaseServices.Table entity: a grid of text cells hanging down and right from its Position.
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    public enum CellAlignment { TopLeft = 1, MiddleCenter = 5 }

    public class Table : Entity
    {
        // Cells row by row; merges as top, left, bottom, right quadruples.
        List<double> rowHeights = new List<double>(), columnWidths = new List<double>();
        List<string> texts = new List<string>();
        List<double> textHeights = new List<double>();
        List<CellAlignment> alignments = new List<CellAlignment>();
        internal List<int> merges = new List<int>();

        public Point3d Position { get; set; }
        public ObjectId TableStyle { get; set; }
        public double Height => rowHeights.Sum();
        public double Width => columnWidths.Sum();
        public CellRange Cells => CellRange.Create(this, 0, 0, NumRows - 1, NumColumns - 1);
        public List<Row> Rows => Enumerable.Range(0, NumRows).Select(r => new Row(this, r)).ToList();

        public int NumRows
        {
            get => rowHeights.Count;
            set { while (NumRows < value) InsertRows(NumRows, 1, 1); while (NumRows > value) RemoveRow(NumRows - 1); }
        }

        public int NumColumns
        {
            get => columnWidths.Count;
            set
            {
                while (NumColumns < value)
                {
                    for (int r = NumRows; r > 0; r--) { int i = r * NumColumns; texts.Insert(i, ""); textHeights.Insert(i, 1); alignments.Insert(i, CellAlignment.TopLeft); }
                    columnWidths.Add(10);
                }
                while (NumColumns > value)
                {
                    for (int r = NumRows; r > 0; r--) { int i = r * NumColumns - 1; texts.RemoveAt(i); textHeights.RemoveAt(i); alignments.RemoveAt(i); }
                    columnWidths.RemoveAt(NumColumns - 1);
                }
            }
        }

        int At(int row, int column) => row * NumColumns + column;
        internal string GetText(int row, int column) => texts[At(row, column)];
        internal void SetText(int row, int column, string text) => texts[At(row, column)] = text;

        public void InsertRows(int row, double height, int rows)
        {
            for (int k = 0; k < rows; k++)
            {
                rowHeights.Insert(row, height);
                for (int c = 0; c < NumColumns; c++) { texts.Insert(row * NumColumns, ""); textHeights.Insert(row * NumColumns, 1); alignments.Insert(row * NumColumns, CellAlignment.TopLeft); }
            }
            for (int i = 0; i < merges.Count; i += 4)
            {
                if (merges[i] >= row) merges[i] += rows;
                if (merges[i + 2] >= row) merges[i + 2] += rows;
            }
        }

        void RemoveRow(int row)
        {
            rowHeights.RemoveAt(row);
            texts.RemoveRange(row * NumColumns, NumColumns); textHeights.RemoveRange(row * NumColumns, NumColumns); alignments.RemoveRange(row * NumColumns, NumColumns);
        }

        public void SetRowHeight(double height) { for (int r = 0; r < NumRows; r++) rowHeights[r] = height; }
        public void SetColumnWidth(int column, double width) => columnWidths[column] = width;
        /// <summary>
        /// This stub ignores rowTypes and gives every cell the height, while the host's Table sets
        /// it only for the row types named in the mask.
        /// </summary>
        public void SetTextHeight(double height, int rowTypes) { for (int i = 0; i < textHeights.Count; i++) textHeights[i] = height; }
        public void SetTextHeight(int row, int column, double height) => textHeights[At(row, column)] = height;
        public void SetTextString(int row, int column, string text) => SetText(row, column, text);
        public void SetAlignment(int row, int column, CellAlignment alignment) => alignments[At(row, column)] = alignment;
        public void MergeCells(CellRange range) => merges.AddRange(new[] { range.TopRow, range.LeftColumn, range.BottomRow, range.RightColumn });
        public void UnmergeCells(CellRange range)
        {
            for (int i = merges.Count - 4; i >= 0; i -= 4)
                if (range.Meets(merges[i], merges[i + 1], merges[i + 2], merges[i + 3])) merges.RemoveRange(i, 4);
        }
        /// <summary>
        /// Does nothing in this stub. The host's Table lays out its cells here, but this stub's
        /// Height and Width are always the sums of its row and column lists.
        /// </summary>
        public void GenerateLayout() { }

        internal override IEnumerable<Point3d> ExtentPoints => new[] { Position, Position + new Vector3d(Width, -Height, 0) };
        /// <summary>
        /// Only Position moves in this stub. The host's Table scales and turns with the transform,
        /// so a scaling here leaves widths, heights and text sizes as they were.
        /// </summary>
        public override void TransformBy(Matrix3d transform) => Position = Position.TransformBy(transform);
    }

    public class CellRange
    {
        internal readonly Table table;
        internal CellRange(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            this.table = table; TopRow = topRow; LeftColumn = leftColumn; BottomRow = bottomRow; RightColumn = rightColumn;
        }
        public static CellRange Create(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn) => new CellRange(table, topRow, leftColumn, bottomRow, rightColumn);
        public int TopRow { get; }
        public int LeftColumn { get; }
        public int BottomRow { get; }
        public int RightColumn { get; }
        public Cell this[int row, int column] => new Cell(table, row, column);
        internal bool Meets(int top, int left, int bottom, int right) => top <= BottomRow && bottom >= TopRow && left <= RightColumn && right >= LeftColumn;
        public bool? IsMerged
        {
            get
            {
                for (int i = 0; i < table.merges.Count; i += 4)
                    if (Meets(table.merges[i], table.merges[i + 1], table.merges[i + 2], table.merges[i + 3])) return true;
                return false;
            }
        }
    }

    public class Cell : CellRange
    {
        internal Cell(Table table, int row, int column) : base(table, row, column, row, column) { }
        public string TextString { get => table.GetText(TopRow, LeftColumn); set => table.SetText(TopRow, LeftColumn, value); }
        public double TextHeight { set => table.SetTextHeight(TopRow, LeftColumn, value); }
    }

    public class Row : CellRange
    {
        internal Row(Table table, int row) : base(table, row, 0, row, table.NumColumns - 1) { }
    }
}
