/*
 * Treats two connectors as equal when both the panel name and the connector list are equal, using
 * case-sensitive ordinal comparison. Separately built objects with the same text therefore merge
 * in hash sets and in Distinct. The hash XORs both fields, counting null as 0, which matches
 * Equals. Equals(object) is not overridden, so it still compares references.
 */
namespace Scheme_Manager.EquipmentList
{
    public class Connector : System.IEquatable<Connector>
    {
        public string PanelName { get; set; }
        public string ConnectorsList { get; set; }

        public bool Equals(Connector other)
        {
            if (other == null) return false;
            if (object.ReferenceEquals(this, other)) return true;
            return string.Equals(this.PanelName, other.PanelName) && string.Equals(this.ConnectorsList, other.ConnectorsList);
        }

        public override int GetHashCode()
        {
            int hashPanelName = PanelName == null ? 0 : PanelName.GetHashCode();
            int hashConnectorsList = ConnectorsList == null ? 0 : ConnectorsList.GetHashCode();
            return hashPanelName ^ hashConnectorsList;
        }
    }
}
