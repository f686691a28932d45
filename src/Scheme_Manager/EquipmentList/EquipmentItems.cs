/*
 * An equipment list row with a name-based indexer. Equality and the hash cover only Type, Sysname,
 * Manufacturer, Model, Power, Location and IP. Number, Description and Quantity are ignored, so
 * rows that differ only in those fields count as duplicates in hash sets and in Distinct.
 */
namespace Scheme_Manager.EquipmentList
{
    public class EquipmentItems : System.IEquatable<EquipmentItems>, Interfaces.IDatagridItem
    {
        public string Type { get; set; }
        public string Number { get; set; }
        public string Sysname { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public string Power { get; set; }
        public string Location { get; set; }
        public string IP { get; set; }

        public bool Equals(EquipmentItems other)
        {
            if (other == null) return false;
            if (object.ReferenceEquals(this, other)) return true;
            // Two rows that are identical except for Quantity "1" and "2" compare equal.
            return string.Equals(Type, other.Type) && string.Equals(Sysname, other.Sysname) && string.Equals(Manufacturer, other.Manufacturer) && string.Equals(Model, other.Model) && string.Equals(Power, other.Power) && string.Equals(Location, other.Location) && string.Equals(IP, other.IP);
        }

        public override int GetHashCode()
        {
            int hashType = Type == null ? 0 : Type.GetHashCode();
            int hashSysname = Sysname == null ? 0 : Sysname.GetHashCode();
            int hashManufacturer = Manufacturer == null ? 0 : Manufacturer.GetHashCode();
            int hashModel = Model == null ? 0 : Model.GetHashCode();
            int hashPower = Power == null ? 0 : Power.GetHashCode();
            int hashLocation = Location == null ? 0 : Location.GetHashCode();
            int hashIP = IP == null ? 0 : IP.GetHashCode();
            // Uses the same seven fields as Equals, with null counting as 0, so equal rows always
            // get equal hashes.
            return hashType ^ hashSysname ^ hashManufacturer ^ hashModel ^ hashPower ^ hashLocation ^ hashIP;
        }

        /// <summary>
        /// Property expression, allows to use string as property of EquipmentItems class to reference it and to get it's value
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                System.Type myType = typeof(EquipmentItems);
                // Names are case-sensitive. An unknown name gives a null PropertyInfo, and the
                // next line then throws.
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                return myPropInfo.GetValue(this, null);
            }
        }
    }
}
