/*
 * Names an option with its manufacturer, plus the sysname and model of the equipment it belongs
 * to.
 */
namespace Scheme_Manager.EquipmentList
{
    public class Option
    {
        public string ParentSysName { get; set; }
        public string ParentModel { get; set; }
        public string OptionName { get; set; }
        public string Manufacturer { get; set; }
    }
}
