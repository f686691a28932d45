/*
 * Dialog for choosing software options for one manufacturer and model. It fills a list from
 * SQLite.GetSoftOptions and shows an option's comment when that option is selected. The user can
 * add options to a second list and remove them again. On save, each chosen option becomes an
 * "OPTION n" attribute through AttributeAdd, using the block record, transaction and block
 * reference passed to the constructor. The names are then passed to ChangeVariable.setValueSO and
 * the window closes.
 */
using BELDAVIO.Additional;
using Scheme_Manager;
using SoftOption = Scheme_Manager.BELDAVIOLight.Additional.SoftOption;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DotNetKit.Windows.Controls;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace BELDAVIO
{
    /// <summary>
    /// Логика взаимодействия для SoftOptions_wpf.xaml
    /// </summary>
    public partial class SoftOptions_wpf : Window
    {
        private static String OptName;
        private static String model_opt;
        private static string fullstring;
        /// <summary>
        /// These static fields are shared by every instance of the dialog. Creating a new one
        /// replaces the values that SaveBTN_Click uses in any dialog still open.
        /// </summary>
        private static BlockTableRecord btr1;
        private static Transaction tr1;
        private BlockReference insert1;
        private static double height;
        private static String Database1;
        /// <summary>
        /// Holds the full option records for the current model, so a description can be looked up
        /// from the displayed name.
        /// </summary>
        private List<SoftOption> _sol;
        private List<SoftOption> _solSel;

        public SoftOptions_wpf(String manufacturer, String model, BlockTableRecord btr, Transaction tr, BlockReference insert, double Height1, String Database)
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

        private void FillDataCombo(string manufacturer, string model, string Database1)
        {
            List<SoftOption> l_s = SQLite.GetSoftOptions(manufacturer, model);
            
            // Only names are shown, so the lookup at selection time matches by name. If two
            // options share a name, the first one's comment is shown.
            PossibleOptionsListBox.ItemsSource = l_s.Select(x => x.OptName).ToList();            
            ManufModel.Text = manufacturer + ' ' + model;

            _sol = l_s;
        }

        private void PossibleOptionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PossibleOptionsListBox.SelectedItem == null) { DescriptionTextBox.Text = string.Empty; return; }
            DescriptionTextBox.Text = _sol.Where(x => x.OptName == PossibleOptionsListBox.SelectedItem.ToString()).Select(x => x.Comment).FirstOrDefault();
        }   

        void AddBTN_Click(object sender, RoutedEventArgs e)
        {
            if (PossibleOptionsListBox.SelectedItem == null) return;
            // Duplicates are not filtered out, so adding the same option twice produces two
            // attributes on save.
            SelectedOptionsTextBox.Items.Add(PossibleOptionsListBox.SelectedItem.ToString());
        }

        void RemoveBTN_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so there is nothing to remove.
            if (SelectedOptionsTextBox.SelectedIndex < 0) return;
            SelectedOptionsTextBox.Items.RemoveAt(SelectedOptionsTextBox.SelectedIndex);
        }

        void SaveBTN_Click(object sender, RoutedEventArgs e)
        {
            List<string> oplist = new List<string>();
            for (int i = 0; i < SelectedOptionsTextBox.Items.Count; i++)
            {   
                 string _str = SelectedOptionsTextBox.Items[i].ToString();
                 oplist.Add(_str);
                 AttributeDefinition atPos_Man_Mod = new AttributeDefinition();
                 // Tags run "OPTION 1", "OPTION 2" and so on, in list order. Every attribute is
                 // placed at y = -12 - height; for example, height 20 gives (0, -32, 0).
                 AttributeAdd setOption = new AttributeAdd(atPos_Man_Mod, 1, "OPTION " + (i + 1).ToString(), _str, "Comment", new Point3d(0, -12 - height, 0), true, btr1, tr1, insert1);
            }
            ChangeVariable.setValueSO(oplist);
            Close();
        }

        private void SelectedOptionsTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        { }

    }
}
