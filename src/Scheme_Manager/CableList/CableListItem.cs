/*
 * A cable list row: a cable number and two ends (out and in), each with sysname, connector, port,
 * location and model, plus type, length and a colour that defaults to White. The port setters
 * strip a leading prefix matched by the pattern in r before storing the value. The string indexer
 * reads any public property by name through reflection, for grid code that works through
 * IDatagridItem.
 */
namespace Scheme_Manager.CableList
{
    public class CableListItem : Interfaces.IDatagridItem
    {
        private string portOut;

        private string portIn;

        public string CableNumber { get; set; }

        public string SysnameOut { get; set; }
        public string ConnectorOut { get; set; }
        public string PortOut {
            get {
                return portOut;
            }
            set {
                string input = value;
                // Removes a prefix made of a non-word character, a run without spaces, a digit and
                // a semicolon. "#A1;Port3" becomes "Port3", and input without such a prefix is
                // kept as it is. A null value makes Replace throw.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(r);
                portOut = regex.Replace(input, "");
            } }
        public string LocationOut { get; set; }
        public string ModelOut { get; set; }
        public string SysnameIn { get; set; }
        public string ConnectorIn { get; set; }
        public string PortIn {
            get {
                return portIn;
            }
            set {
                string input = value;
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(r);
                portIn = regex.Replace(input, "");
            }
        }
        public string LocationIn { get; set; }
        public string ModelIn { get; set; }
        public string CableType { get; set; }
        public string CableLength { get; set; }
        public string CableColor { get; set; }

        /// <summary>
        /// Field initializers run before any constructor or object-initializer code, so r is
        /// already set when a port setter first runs.
        /// </summary>
        readonly string r = @"^(\W)\S*\d;";

        public CableListItem()
        {
            CableColor = "White";
        }

        public object this[string propertyName]
        {
            get
            {
                System.Type myType = typeof(CableListItem);
                // Names are case-sensitive, and only public properties are found. An unknown name
                // returns null, so the GetValue call throws.
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                return myPropInfo.GetValue(this, null);
            }
        }
    }
}
