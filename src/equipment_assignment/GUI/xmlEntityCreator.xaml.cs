/*
 * Dialog that collects a family, description and quantity, copies them into one
 * EquipmentAssignmentClass on submit, and passes it to XML.WriteToXML at the location held in the
 * application settings.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace equipment_assignment.GUI {
    /// <summary>
    /// Interaction logic for xmlEntityCreator.xaml
    /// </summary>
    public partial class xmlEntityCreator : Window {
        private EquipmentAssignmentClass _eac = new EquipmentAssignmentClass();

        public xmlEntityCreator() {
            InitializeComponent();
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();

            _eac.Family = FamilyTextBox.Text;
            _eac.Description = DescriptionTextBox.Text;
            _eac.Quantity = QuantityTextBox.Text;

            XML.WriteToXML(ixsato.Properties.Settings.Default.xmlLocation, _eac);
        }

        private void QuantityTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            Regex regex = new Regex("[^0-9]+");
            // Input containing any non-digit, such as "3a", is marked handled and never reaches
            // the box, while "42" passes through.
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
