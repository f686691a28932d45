/*
 * Window that lists the periodic components stored under one conduit in an XML file, with buttons
 * to add, change and delete them. Each action works on a fresh load of the file. Add and change
 * open the PeriodicComponent dialog and reload the grid when it returns true, while delete removes
 * the matching elements itself and saves the file. GetListComponents reads the conduit's
 * PeriodicComponents element into PeriodicComponentClass rows, first creating and saving that
 * element if the conduit lacks it. The dialog calls FindConduit too, so both windows locate the
 * same conduit by its Model attribute.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace raldadex.GUI
{
    /// <summary>
    /// Логика взаимодействия для PeriodicComponents.xaml
    /// </summary>
    public partial class PeriodicComponents : Window
    {
        private string _path;
        private string _model;
        public PeriodicComponents(string xmlPath, string model)
        {
            InitializeComponent();

            this._path = xmlPath;
            this._model = model;

            // Loading the grid here also creates the PeriodicComponents element if it is missing,
            // and the dialog's submit depends on that element.
            PeriodicComponentsDataGrid.ItemsSource = GetListComponents(_path, _model);
        }

        /// <summary>
        /// Returns the first Conduit under the Conduits root whose Model attribute equals model, or
        /// null when none matches. Conduits without a Model attribute are skipped.
        /// </summary>
        internal static XmlNode FindConduit(XmlDocument doc, string model)
        {
            foreach (XmlNode node in doc.SelectNodes("/Conduits/Conduit"))
            {
                XmlAttribute attribute = node.Attributes["Model"];
                if (attribute != null && attribute.Value == model)
                {
                    return node;
                }
            }
            return null;
        }

        private void AddBTN_Click(object sender, RoutedEventArgs e)
        {
            List<string> existingModels = new List<string>();

            PeriodicComponent periodicComponentWindow = new PeriodicComponent(_path, _model, existingModels);
            periodicComponentWindow.ShowDialog();

            // DialogResult is true only when the dialog saved its changes; closing the dialog any
            // other way leaves the grid as it was.
            if (periodicComponentWindow.DialogResult == true)
            {
                PeriodicComponentsDataGrid.ItemsSource = GetListComponents(_path, _model);
            }
        }

        /// <summary>
        /// Builds one PeriodicComponentClass for each PeriodicComponent child. Fields missing from
        /// an element stay null, and children with other names are ignored.
        /// </summary>
        private List<PeriodicComponentClass> GetListComponents(string path, string model)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlNode xmlmodel = FindConduit(doc, model);

            bool flag = false;
            // Any child whose name contains "PeriodicComponents" counts as present, so a second
            // container is not added.
            foreach (XmlNode node in xmlmodel.ChildNodes)
            {
                if (node.Name.Contains("PeriodicComponents"))
                {
                    flag = true;
                }
            }

            // The new container is saved to the file at once, so the later loads in the dialog and
            // the delete handler find it.
            if (!flag)
            {
                XmlNode periodicComponents = doc.CreateElement("PeriodicComponents");
                xmlmodel.AppendChild(periodicComponents);
                doc.Save(path);
            }
            XmlElement root = (XmlElement)xmlmodel["PeriodicComponents"];
            List<PeriodicComponentClass> components = new List<PeriodicComponentClass>();
            // An exception while reading ends the loop quietly and returns the components read up
            // to that point.
            try
            {
                foreach (XmlNode node1 in root.ChildNodes)
                {
                    if (node1.Name == "PeriodicComponent")
                    {
                        PeriodicComponentClass component = new PeriodicComponentClass();

                        foreach (XmlNode node2 in node1.ChildNodes)
                        {
                            if (node2.Name == "Model")
                            {
                                component.Model = node2.InnerText;
                            }
                            if (node2.Name == "Period")
                            {
                                component.Period = node2.InnerText;
                            }
                            if (node2.Name == "Quantity")
                            {
                                component.Quantity = node2.InnerText;
                            }

                        }
                        components.Add(component);
                    }
                }
            }
            catch (Exception)
            {
            }


            return components;
        }

        private void ChangeComponent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedItem is null when no row is selected. Reading pcc.Model in the dialog
                // constructor then throws, and the catch below shows the error message.
                PeriodicComponentClass pcc = (PeriodicComponentClass)PeriodicComponentsDataGrid.SelectedItem;

                List<string> existingModels = new List<string>();

                PeriodicComponent periodicComponentWindow = new PeriodicComponent(pcc, _path, _model, existingModels);
                periodicComponentWindow.ShowDialog();

                if (periodicComponentWindow.DialogResult == true)
                {
                    PeriodicComponentsDataGrid.ItemsSource = GetListComponents(_path, _model);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void DeleteComponent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Collections.IList pcc = PeriodicComponentsDataGrid.SelectedItems;

                List<PeriodicComponentClass> deletedData = new List<PeriodicComponentClass>();

                foreach (PeriodicComponentClass cp in pcc)
                {
                    deletedData.Add(cp);
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(_path);
                XmlNode model = FindConduit(doc, _model);
                XmlElement periodicComponents = (XmlElement)model["PeriodicComponents"];
                // Rows are matched to elements by their Model text alone. An exception while
                // handling one row is ignored and the next row is processed.
                foreach (PeriodicComponentClass pc in deletedData)
                {
                    try
                    {
                        foreach (XmlNode node in periodicComponents.ChildNodes)
                        {
                            if (node.Name == "PeriodicComponent")
                            {
                                foreach (XmlNode node1 in node.ChildNodes)
                                {
                                    if (node1.Name == "Model")
                                    {
                                        if (node1.InnerText == pc.Model)
                                        {
                                            periodicComponents.RemoveChild(node);
                                            // Stops scanning the children of the element that was
                                            // just removed.
                                            break;
                                        }
                                    }

                                }
                            }

                        }
                    }
                    catch (Exception)
                    {

                    }

                }

                // The file is saved once after all rows are handled, and then the grid is rebuilt
                // from the saved file.
                doc.Save(_path);

                PeriodicComponentsDataGrid.ItemsSource = GetListComponents(_path, _model);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
    }

    /// <summary>
    /// Row type shared by the grid and the dialog. All three values keep the raw element text, so
    /// Period and Quantity are strings, not numbers.
    /// </summary>
    public class PeriodicComponentClass
    {
        public string Model { get; set; }
        public string Period { get; set; }
        public string Quantity { get; set; }
    }

}
