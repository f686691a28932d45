using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace equipment_assignment
{
    /// <summary>
    /// The equipment catalogue file: &lt;Equipment&gt; holding one &lt;Item&gt; per entry with
    /// Family, Description and Quantity elements.
    /// </summary>
    public static class XML
    {
        /// <summary>
        /// The entries of the file; a file that does not exist yet gives none.
        /// </summary>
        public static List<EquipmentAssignmentClass> ReadFromXML(string path)
        {
            if (!File.Exists(path)) return new List<EquipmentAssignmentClass>();
            return XDocument.Load(path).Root.Elements("Item").Select(x => new EquipmentAssignmentClass
            {
                Family = (string)x.Element("Family"),
                Description = (string)x.Element("Description"),
                Quantity = (string)x.Element("Quantity")
            }).ToList();
        }

        /// <summary>
        /// Appends the entry, creating the file when it does not exist yet.
        /// </summary>
        public static void WriteToXML(string path, EquipmentAssignmentClass eac)
        {
            XDocument xDoc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("Equipment"));
            xDoc.Root.Add(new XElement("Item",
                new XElement("Family", eac.Family),
                new XElement("Description", eac.Description),
                new XElement("Quantity", eac.Quantity)));
            xDoc.Save(path);
        }

        /// <summary>
        /// Removes every entry whose Family, Description and Quantity all equal the given ones.
        /// </summary>
        public static void RemoveFromXML(string path, EquipmentAssignmentClass eac)
        {
            XDocument xDoc = XDocument.Load(path);
            xDoc.Root.Elements("Item").Where(x => (string)x.Element("Family") == eac.Family
                && (string)x.Element("Description") == eac.Description
                && (string)x.Element("Quantity") == eac.Quantity).Remove();
            xDoc.Save(path);
        }
    }
}
