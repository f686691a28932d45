namespace Scheme_Manager.EquipmentList
{
    public class Parameter
    {
        /// <summary>
        /// Sysname
        /// </summary>
        public string Sysname { get; set; }

        /// <summary>
        /// Manufacturer
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Model
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Foreign parameter
        /// </summary>
        public string ParameterForeign { get; set; }

        /// <summary>
        /// Only Sysname starts as an empty string; the other properties start null.
        /// </summary>
        public Parameter()
        {
            Sysname = "";
        }
    }
}
