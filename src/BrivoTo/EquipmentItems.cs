/*
 * Holds one equipment record as ten string properties. Equality and hashing use the same seven
 * fields and leave out Number, Description and Quantity, so a HashSet or Distinct treats records
 * that match on those seven as duplicates. The indexer reads any public property by name through
 * reflection.
 */
using System;
using System.Reflection;

namespace BrivoTo
{
    public class EquipmentItems : IEquatable<EquipmentItems>, IDatagridItem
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
            if (other == null)
                return false;

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, other))
                return true;

            // Comparison is ordinal and case-sensitive, and two null values count as equal.
            return (string.Equals(Type, other.Type)) && (string.Equals(Sysname, other.Sysname))
                && (string.Equals(Manufacturer, other.Manufacturer)) && (string.Equals(Model, other.Model)) && (string.Equals(Power, other.Power))
                && (string.Equals(Location, other.Location)) && (string.Equals(IP, other.IP));
        }

        /// <summary>
        /// XORs the hashes of exactly the fields Equals compares, with null as 0, so equal records
        /// hash alike; swapping values between two fields, such as Model "A" and Power "B" against
        /// Model "B" and Power "A", gives the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            //Get hash code for the Type field if it is not null.
            int hashProductModel = Type == null ? 0 : Type.GetHashCode();
            //Get hash code for the Sysname field.
            int hashProductCode = Sysname == null ? 0 : Sysname.GetHashCode();
            int manu = Manufacturer == null ? 0 : Manufacturer.GetHashCode();
            int model = Model == null ? 0 : Model.GetHashCode();
            int power = Power == null ? 0 : Power.GetHashCode();
            int location = Location == null ? 0 : Location.GetHashCode();
            int ip = IP == null ? 0 : IP.GetHashCode();

            //Calculate the hash code for the product.
            return hashProductModel ^ hashProductCode ^ manu ^ model ^ power ^ location ^ ip;
        }

        public object this[string propertyName]
        {
            get
            {
                Type myType = typeof(EquipmentItems);
                // GetProperty is case-sensitive and returns null when no public property has that
                // name, so GetValue then throws NullReferenceException.
                PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                return myPropInfo.GetValue(this, null);
            }
        }
    }
}
