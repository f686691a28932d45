// Stand-in for SpreadsheetLight's SLStyle: the fill, border and alignment settings that the code
// sets, turned into the stylesheet elements of the .xlsx.
using DocumentFormat.OpenXml.Spreadsheet;

namespace SpreadsheetLight
{
    public class SLStyle
    {
        public SLFill Fill { get; } = new SLFill();
        public SLBorder Border { get; } = new SLBorder();
        public SLAlignment Alignment { get; } = new SLAlignment();
    }

    public class SLFill
    {
        PatternValues pattern = PatternValues.None;
        System.Drawing.Color foreground, background;

        public void SetPattern(PatternValues PatternType, System.Drawing.Color ForegroundColor, System.Drawing.Color BackgroundColor)
        {
            pattern = PatternType;
            foreground = ForegroundColor;
            background = BackgroundColor;
        }

        internal Fill ToFill()
        {
            var patternFill = new PatternFill { PatternType = pattern };
            if (pattern != PatternValues.None)
            {
                patternFill.Append(new ForegroundColor { Rgb = Argb(foreground) });
                patternFill.Append(new BackgroundColor { Rgb = Argb(background) });
            }
            return new Fill(patternFill);
        }

        static string Argb(System.Drawing.Color c) => $"{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}";
    }

    public class SLBorder
    {
        public SLBorderProperties LeftBorder { get; } = new SLBorderProperties();
        public SLBorderProperties RightBorder { get; } = new SLBorderProperties();
        public SLBorderProperties TopBorder { get; } = new SLBorderProperties();
        public SLBorderProperties BottomBorder { get; } = new SLBorderProperties();

        internal Border ToBorder()
        {
            return new Border(
                LeftBorder.Fill(new LeftBorder()),
                RightBorder.Fill(new RightBorder()),
                TopBorder.Fill(new TopBorder()),
                BottomBorder.Fill(new BottomBorder()),
                new DiagonalBorder());
        }
    }

    public class SLBorderProperties
    {
        public BorderStyleValues BorderStyle { get; set; } = BorderStyleValues.None;

        internal T Fill<T>(T side) where T : BorderPropertiesType
        {
            if (BorderStyle != BorderStyleValues.None)
            {
                side.Style = BorderStyle;
                // A drawn side always gets indexed colour 64, the automatic colour.
                // SpreadsheetLight's SLBorderProperties also lets a colour be set, which this stub
                // lacks.
                side.Append(new Color { Indexed = 64 });
            }
            return side;
        }
    }

    public class SLAlignment
    {
        public bool WrapText { get; set; }
    }
}
