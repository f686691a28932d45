/*
 * A WPF window for choosing software options for a manufacturer and model.
 * SoftDatabase.GetSoftOptions supplies the list, and each option's comment is looked up from the
 * stored results. The drawing objects and height given to the constructor are kept in static
 * fields. Save uses them to build one attribute per chosen option, then passes all chosen names to
 * ChangeVariable.setValueSO and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Scheme_Manager.BELDAVIOLight;
using Scheme_Manager.BELDAVIOLight.Additional;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Scheme_Manager
{
    public partial class SoftOptions_wpf
    {
        private static string OptName;
        private static string model_opt;
        private static string fullstring;
        /// <summary>
        /// These drawing objects come from the constructor and are read back in SaveBTN_Click.
        /// Being static, they are shared by every window of this class.
        /// </summary>
        private static BlockTableRecord btr1;
        private static Transaction tr1;
        private BlockReference insert1;
        private static double height;
        private static string Database1;

        private List<SoftOption> _sol;
        private List<SoftOption> _solSel;

        public SoftOptions_wpf(string manufacturer, string model, BlockTableRecord btr, Transaction tr, BlockReference insert, double Height1, string Database)
        {
            InitializeComponent();

            model_opt = model;
            btr1 = btr;
            tr1 = tr;
            insert1 = insert;
            height = Height1;
            Database1 = Database;

            FillDataCombo(manufacturer, model, Database1);
            SelectedOptionsTextBox.Items.Clear();
        }

        /// <summary>
        /// Fills the list box with option names and keeps the full records in _sol for looking up
        /// comments. Database1 is not used here.
        /// </summary>
        private void FillDataCombo(string manufacturer, string model, string Database1)
        {
            var allOptions = SoftDatabase.GetSoftOptions(manufacturer, model);
            PossibleOptionsListBox.ItemsSource = allOptions.Select(x => x.OptName).ToList();
            ManufModel.Text = manufacturer + " " + model;

            _sol = allOptions;
        }

        /// <summary>
        /// Shows the Comment of the first option whose name exactly matches the selection, or null
        /// if none matches.
        /// </summary>
        private void PossibleOptionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PossibleOptionsListBox.SelectedItem == null) { DescriptionTextBox.Text = string.Empty; return; }
            DescriptionTextBox.Text = _sol.Where(x => x.OptName == PossibleOptionsListBox.SelectedItem.ToString())
                                                                    .Select(x => x.Comment).FirstOrDefault();
        }

        private void AddBTN_Click(object sender, RoutedEventArgs e)
        {
            if (PossibleOptionsListBox.SelectedItem == null)
                return;
            SelectedOptionsTextBox.Items.Add(PossibleOptionsListBox.SelectedItem.ToString());
        }

        private void RemoveBTN_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedOptionsTextBox.SelectedIndex < 0)
                return;
            SelectedOptionsTextBox.Items.RemoveAt(SelectedOptionsTextBox.SelectedIndex);
        }

        /// <summary>
        /// Builds one AttributeAdd per chosen name, tagged "OPTION 1", "OPTION 2" and so on in list
        /// order, then passes all the names at once.
        /// </summary>
        private void SaveBTN_Click(object sender, RoutedEventArgs e)
        {
            var names = new List<String>();

            for (var i = 0; i < SelectedOptionsTextBox.Items.Count; i++)
            {
                var value = SelectedOptionsTextBox.Items[i].ToString();
                names.Add(value);
                var text1 = new AttributeDefinition();
                // Each attribute gets the point (0, -12 - height, 0), so with height 5 it is y =
                // -17. The point is the same for every option.
                var Attribute_add1 = new AttributeAdd(text1, 1.00, "OPTION " + (i + 1), value, "Comment", new Point3d(0.0, -12.00 - height, 0.0),
                                                        true, btr1, tr1, insert1);
            }
            ChangeVariable.setValueSO(names);
            Close();
        }

        private void SelectedOptionsTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
