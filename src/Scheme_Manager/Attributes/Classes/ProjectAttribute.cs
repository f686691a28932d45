/*
 * Plain data holders: a device's stored parameter value, a device identity row used for export,
 * and a frame with slot and row counts.
 */
namespace Scheme_Manager.Attributes.Classes
{
    public class ProjectAttribute
    {
        public string Sysname { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Compared with parameter names when values are placed in the exported sheet and in the
        /// drawn table.
        /// </summary>
        public string ParameterForeign { get; set; }
    }
    public class ProjectAttributeItem
    {
        public string Sysname { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public ProjectAttributeItem() { }
    }
    public class CheckFrame
    {
        public string Check_FrameName { get; set; }
        public string Check_FrameModel { get; set; }
        public string SA { get; set; }
        public int Slots { get; set; }
        public int Rows { get; set; }
        public CheckFrame() { }
    }
}
