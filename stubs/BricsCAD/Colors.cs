// Stand-in for the host's Teigha.Colors namespace: Color (by layer, by block, index or true colour) and ColorMethod.
namespace Teigha.Colors
{
    public enum ColorMethod
    {
        ByLayer = 192,
        ByBlock = 193,
        ByColor = 194,
        ByAci = 195,
        ByPen = 196,
        Foreground = 197,
        LayerOff = 198,
        LayerFrozen = 199,
        None = 200,
    }

    public sealed class Color
    {
        Color(ColorMethod method, short index, byte red, byte green, byte blue)
        {
            ColorMethod = method; ColorIndex = index; Red = red; Green = green; Blue = blue;
        }

        public ColorMethod ColorMethod { get; }
        // 256 by layer, 0 by block, 1-255 an index colour; a true colour has none (-1).
        public short ColorIndex { get; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }

        public static Color FromColorIndex(ColorMethod method, short index)
        {
            if (method == ColorMethod.ByLayer || index == 256) return new Color(ColorMethod.ByLayer, 256, 0, 0, 0);
            if (method == ColorMethod.ByBlock || index == 0) return new Color(ColorMethod.ByBlock, 0, 0, 0, 0);
            // The standard colours 1-9 carry their RGB; the stand-in keeps no palette for the others.
            byte[][] standard = {
                new byte[] { 255, 0, 0 }, new byte[] { 255, 255, 0 }, new byte[] { 0, 255, 0 }, new byte[] { 0, 255, 255 },
                new byte[] { 0, 0, 255 }, new byte[] { 255, 0, 255 }, new byte[] { 255, 255, 255 }, new byte[] { 128, 128, 128 },
                new byte[] { 192, 192, 192 } };
            byte[] rgb = index >= 1 && index <= 9 ? standard[index - 1] : new byte[3];
            return new Color(ColorMethod.ByAci, index, rgb[0], rgb[1], rgb[2]);
        }

        public static Color FromRgb(byte red, byte green, byte blue) => new Color(ColorMethod.ByColor, -1, red, green, blue);
    }
}
