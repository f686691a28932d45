/*
 * Keeps a conduit catalog in an XML file and mirrors it in a WPF TreeView. The root is Conduits,
 * and each Conduit has a Model attribute and Type, Width, Height and System children. LoadXML
 * builds the tree through BuildNodes. GetXMLItem turns the selected tree node back into an XMLItem
 * by parsing the header text that BuildNodes wrote, so changing that header format means changing
 * both. AddNodeToXML and RemoveNode edit the file at Default.PathToXMLRoutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using static ixsato.Properties.Settings;

namespace raldadex.XML
{
    public class XMLItem
    {
        public string Model { get; set; }
        public string Type { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string System { get; set; }
    }
    public class AdditionalItem
    {
        public string Model { get; set; }
        public int Quantity { get; set; }
    }
    public static class XML
    {
        public static XMLItem GetXMLItem(TreeView treeView)
        {
            XMLItem conduit = new XMLItem();

            // Matches the header that BuildNodes writes. For "Conduit Model = CT-100", group 2 is
            // "CT-100". The greedy .+ also captures any attributes that follow.
            Regex conduitExpression = new Regex("(Conduit Model = )(.+)", RegexOptions.None);
            // A null selection throws on Header. A selected node that is not a conduit leaves
            // every field at its default.
            TreeViewItem nodeConduitItem = (TreeViewItem)treeView.SelectedItem;
            if (conduitExpression.IsMatch(nodeConduitItem.Header.ToString()))
            {
                string model = conduitExpression.Match(nodeConduitItem.Header.ToString()).Groups[2].Value;
                conduit.Model = model;

                ItemCollection tags = nodeConduitItem.Items;
                foreach (TreeViewItem tagConduitItem in tags)
                {
                    if (tagConduitItem.Header.ToString() == "Type")
                    {
                        // Each tag node's first child is the leaf that BuildNodes creates, and
                        // that leaf's header holds the element's text.
                        TreeViewItem item = (TreeViewItem)tagConduitItem.Items[0];
                        conduit.Type = item.Header.ToString();
                    }
                    if (tagConduitItem.Header.ToString() == "Width")
                    {
                        TreeViewItem item = (TreeViewItem)tagConduitItem.Items[0];
                        // Invariant culture matches the way XElement writes doubles, so a value
                        // saved as "12.5" reads back the same under any UI culture.
                        conduit.Width = Convert.ToDouble(item.Header, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (tagConduitItem.Header.ToString() == "Height")
                    {
                        TreeViewItem item = (TreeViewItem)tagConduitItem.Items[0];
                        conduit.Height = Convert.ToDouble(item.Header, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if(tagConduitItem.Header.ToString() == "System")
                    {
                        TreeViewItem item = (TreeViewItem)tagConduitItem.Items[0];
                        conduit.System = item.Header.ToString();
                    }
                }
            }

            return conduit;
        }
        public static void AddNodeToXML(XMLItem conduit)
        {
            try
            {
                // Any failure, such as a missing file or a missing Conduits root, is swallowed,
                // and nothing is saved.
                XDocument xDoc = XDocument.Load(Default.PathToXMLRoutes);

                XElement conduitElem = new XElement("Conduit");
                conduitElem.SetAttributeValue("Model", conduit.Model);
                conduitElem.Add(new XElement("Type", conduit.Type));
                conduitElem.Add(new XElement("Width", conduit.Width));
                conduitElem.Add(new XElement("Height", conduit.Height));
                conduitElem.Add(new XElement("System", conduit.System));

                // Element("Conduits") finds the root element, so the new conduit is appended as
                // its last child.
                xDoc.Element("Conduits").Add(conduitElem);

                xDoc.Save(Default.PathToXMLRoutes);
            }
            catch (Exception)
            {
            }
        }
        private static void BuildNodes(TreeViewItem treeNode, XElement element)
        {
            string attributes = "";

            // Each attribute adds " Name = Value", so Model="CT1" produces the header "Conduit
            // Model = CT1".
            if (element.HasAttributes)
                foreach (XAttribute attr in element.Attributes())
                {
                    attributes += " " + attr.Name + " = " + attr.Value;
                }

            TreeViewItem newTreeNode = new TreeViewItem
            {
                Header = element.Name.LocalName + attributes,
                IsExpanded = (element.Name.LocalName == "Conduit") ? false : true
            };

            // Elements with children recurse. A leaf gets one child node that shows its text, and
            // any text on an element that also has children is not shown.
            if (element.HasElements)
            {
                foreach (XElement element2 in element.Elements())
                {
                    BuildNodes(newTreeNode, element2);
                }
            }
            else
            {
                TreeViewItem newTreeNode2 = new TreeViewItem
                {
                    Header = element.Value,
                    IsExpanded = false
                };
                newTreeNode.Items.Add(newTreeNode2);
            }

            treeNode.Items.Add(newTreeNode);
        }
        /// <summary>
        /// Removes every Conduit whose Model matches, so duplicates all go. Load and save errors
        /// propagate here instead of being caught.
        /// </summary>
        public static void RemoveNode(XMLItem xmlItem)
        {
            XDocument doc = XDocument.Load(Default.PathToXMLRoutes);

            var nodes = doc.Descendants("Conduit")
                .Select(node => new { node, attr = node.Attribute("Model") })
                .Where(a => a.attr != null && a.attr.Value == xmlItem.Model)
                .Select(a => a.node); // анонимный тип с xml node и атрибутом

            // ToList materializes the query first, so removing nodes does not disturb the lazy
            // enumeration.
            nodes.ToList().ForEach(x => x.Remove());

            doc.Save(Default.PathToXMLRoutes);
        }
        /// <summary>
        /// Writes a document with only an empty Conduits root, replacing any file already at that
        /// path.
        /// </summary>
        public static void CreateXMLFile(string filePath)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode rootNode = doc.CreateElement("Conduits");
            doc.AppendChild(rootNode);
            doc.Save(filePath);
        }
        public static void LoadXML(TreeView treeView, string sourceXmlFile)
        {
            // The tree is cleared first, so after any failure it stays empty, because every
            // exception below is caught silently.
            treeView.Items.Clear();
            try
            {
                if (sourceXmlFile != null)
                {
                    XDocument xDoc = XDocument.Load(sourceXmlFile, LoadOptions.None);

                    if (xDoc == null)
                    {
                        throw new XmlException("Cannot load Xml document from file : " + sourceXmlFile);
                    }

                    // The top node shows the file path, and the document's root element is built
                    // beneath it.
                    TreeViewItem treeViewItem = new TreeViewItem()
                    {
                        Header = sourceXmlFile,
                        IsExpanded = true
                    };
                    BuildNodes(treeViewItem, xDoc.Root);
                    treeView.Items.Add(treeViewItem);
                }
                else
                {
                    // A null path reaches the IOException catch below, which leaves the tree
                    // empty.
                    throw new System.IO.IOException("Xml file is not set correctly.");
                }
            }
            catch (System.IO.IOException)
            {
            }
            catch (XmlException)
            {
            }
            catch (Exception)
            {
            }
        }
    }
}
