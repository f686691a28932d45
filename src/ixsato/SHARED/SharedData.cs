using ixsato.Properties;

using ITCC.ItemsFilter;


namespace ixsato.SHARED
{
    /// <summary>
    /// Values are read from settings once when the class is first used; later changes to the
    /// settings are not seen unless these fields are assigned.
    /// </summary>
    public static class SharedData
    {
        // Value of Length
        public static double Length = Settings.Default.BlockWidth;
        // Value of Height
        public static double Height = Settings.Default.SpaceHeight;
        // Value of first last space
        public static bool AddFLSpace = Settings.Default.AddFirstLastSpace;
        // Value of left side label
        public static double LSLabel = Settings.Default.LeftSideLabel;
        // Value of right side label
        public static double RSLabel = Settings.Default.RightSideLabel;
    }
}
