using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Connector = Scheme_Manager.BELDAVIOLight.Additional.Connector;

namespace ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Kits
{
    /// <summary>
    /// Reads and writes connector strings: "Layer:Quantity_Info(Description" entries joined by '\',
    /// where "No" means no connectors.
    /// </summary>
    public static class BlockCalculations
    {
        private static readonly Regex _connectorsRegex = new Regex(@"((.[^:]+)(:)(\d+)(_)((^$)|([^(]*))?([(])(.[^\\]*)?([\\])?)");

        /// <summary>
        /// Splits a connector string into connectors. An empty signal list keeps every entry,
        /// SPACE rows included; otherwise SPACE rows are dropped and only the listed layers stay.
        /// </summary>
        public static List<Connector> GetConnectors(string connectors, List<string> typeOfSignal)
        {
            List<Connector> list = new List<Connector>();
            foreach (Match match in _connectorsRegex.Matches(connectors))
            {
                Connector connector = new Connector
                {
                    Layer = match.Groups[2].Value,
                    Quantity = match.Groups[4].Value,
                    ConnectorInfo = match.Groups[6].Value,
                    Description = match.Groups[10].Value
                };
                if (typeOfSignal.Count == 0)
                    list.Add(connector);
                else if (!(connector.ConnectorInfo == "SPACE" && connector.Description == "SPACE") && typeOfSignal.Contains(connector.Layer))
                    list.Add(connector);
            }
            return list;
        }

        /// <summary>
        /// The inverse of GetConnectors: "No" for an empty list.
        /// </summary>
        public static string ToConnectorsString(List<Connector> connectors)
        {
            if (connectors.Count == 0)
                return "No";
            return string.Join("\\", connectors.Select(x => x.Layer + ":" + x.Quantity + "_" + x.ConnectorInfo + "(" + x.Description));
        }
    }
}
