// Stand-in for the host's Teigha.Colors namespace: Color, of which the code makes true colours.
namespace Teigha.Colors
{
    public sealed class Color
    {
        Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }

        public static Color FromRgb(byte red, byte green, byte blue) => new Color(red, green, blue);
    }
}
