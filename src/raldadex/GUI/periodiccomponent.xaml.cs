/*
 * Dialog that adds a new periodic component to a conduit's XML record or edits an existing one,
 * writing straight to the XML file. The constructor chosen sets the mode: the three-argument one
 * adds, and the one taking a PeriodicComponentClass edits and pre-fills the fields. On submit the
 * file is reloaded, changed and saved, and DialogResult is set to true so the calling list window
 * reloads its grid. The period and quantity fields accept only typed digits.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace raldadex.GUI
{
    /// <summary>
    /// Логика взаимодействия для PeriodicComponent.xaml
    /// </summary>
    public partial class PeriodicComponent : Window
    {
        /// <summary>
        /// Matches any run of non-digit characters, so a match anywhere in the typed text means it
        /// is rejected.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9]+");

        private string _path;
        private string _model;
        /// <summary>
        /// Chooses the branch in SubmitBTN_Click: false appends a new element, and true rewrites
        /// the element whose Model matches _pcc.
        /// </summary>
        bool _edit = false;

        /// <summary>
        /// Holds the values as they were when the dialog opened. Its Model is the key used to find
        /// the element to rewrite, so renaming a component still finds the old entry.
        /// </summary>
        private PeriodicComponentClass _pcc;
        public PeriodicComponent(string xmlPath, string model, List<string> existingModels)
        {
            InitializeComponent();

            _path = xmlPath;
            _model = model;
        }

        public PeriodicComponent(PeriodicComponentClass pcc, string xmlPath, string model, List<string> existingModels)
        {
            InitializeComponent();

            _edit = true;

            _path = xmlPath;
            _model = model;

            _pcc = pcc;

            ModelTextBox.Text = pcc.Model;
            PeriodTextBox.Text = pcc.Period;
            QuantityTextBox.Text = pcc.Quantity;
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            XmlDocument doc = new XmlDocument();
            // The file is reloaded on each submit, so changes saved by the list window since this
            // dialog opened are kept.
            doc.Load(_path);
            XmlNode model = PeriodicComponents.FindConduit(doc, _model);

            // Assumes the PeriodicComponents element already exists under the conduit, because the
            // list window creates it when it loads.
            XmlElement periodicComponents = (XmlElement)model["PeriodicComponents"];

            if (_edit)
            {
                bool editFlag = false;
                bool periodicFlag = false;

                // Only the first PeriodicComponent whose Model text equals the original model is
                // changed, because periodicFlag stops the search after that match.
                foreach (XmlNode node in periodicComponents.ChildNodes)
                {
                    if (!periodicFlag)
                    {
                        if (node.Name == "PeriodicComponent")
                        {
                            foreach (XmlNode attribute in node.ChildNodes)
                            {
                                if (attribute.Name == "Model")
                                {
                                    if (attribute.InnerText == _pcc.Model)
                                    {
                                        attribute.InnerText = ModelTextBox.Text;
                                        editFlag = true;
                                        periodicFlag = true;
                                    }
                                }

                                // Period and Quantity are written only after Model in the same
                                // element has matched, so they are updated only when they come
                                // after Model in document order.
                                if (attribute.Name == "Period" & editFlag)
                                {
                                    attribute.InnerText = PeriodTextBox.Text;
                                }

                                if (attribute.Name == "Quantity" & editFlag)
                                {
                                    attribute.InnerText = QuantityTextBox.Text;
                                    // Quantity is the last field written, so the child loop ends
                                    // here.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // The new element gets Model, Period and Quantity children in that order, which is
                // the order the edit branch relies on.
                XmlNode periodicComponent = doc.CreateElement("PeriodicComponent");

                XmlNode modelNode = doc.CreateElement("Model");
                modelNode.InnerText = ModelTextBox.Text;
                periodicComponent.AppendChild(modelNode);

                XmlNode periodNode = doc.CreateElement("Period");
                periodNode.InnerText = PeriodTextBox.Text;
                periodicComponent.AppendChild(periodNode);

                XmlNode quantity = doc.CreateElement("Quantity");
                quantity.InnerText = QuantityTextBox.Text;
                periodicComponent.AppendChild(quantity);

                periodicComponents.AppendChild(periodicComponent);
            }


            doc.Save(_path);

            // The list window checks this value and reloads its grid only when it is true.
            this.DialogResult = true;

            this.Close();
        }
        private static bool IsTextAllowed(string text)
        {
            // True when the text has no non-digit characters: "42" passes, "4a" and "-" fail, and
            // an empty string passes.
            return !_regex.IsMatch(text);
        }

        /// <summary>
        /// Setting Handled to true drops the typed characters before they reach the text box.
        /// </summary>
        private void PeriodTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void QuantityTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }
    }
}
