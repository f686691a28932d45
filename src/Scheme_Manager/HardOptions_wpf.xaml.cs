/*
 * A WPF window for choosing hardware options for a manufacturer and model.
 * SoftDatabase.GetHardOptions supplies the option list, which is kept in _hol so the list box and
 * the description box can use it. Add and Remove move names into and out of SelectedOptionsTextBox
 * without any conflict check. Save reads each chosen option's connectors, mode and power from the
 * SQLite file, passes the results to Change_In_Out, ChangeVariable and ToList, and closes the
 * window. Callers read the final connectors through getIns and getOuts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.SQLite;
using System.Xml;
using Scheme_Manager.BELDAVIOLight;
using Scheme_Manager.BELDAVIOLight.Additional;
using Teigha.DatabaseServices;

namespace Scheme_Manager
{
    public partial class HardOptions_wpf
    {
        private static string OptName;
        private static string manuf;
        private static string model_opt;
        private static string fullstring;
        private static string fullstring1;
        private static BlockTableRecord btr1;
        private static Transaction tr1;
        private BlockReference insert1;
        private static double height;
        /// <summary>
        /// Statics like these are shared by every window of this class. The Save path reads
        /// Database1, model_opt and the connectors from here.
        /// </summary>
        private static string Database1;
        private static string Connectors_In1;
        private static string Connectors_Out1;
        private static string mod;
        private static double power;
        private static double fullpower;
        private static string sysname;
        private List<string> list_hard_options = new List<string>();

        private List<HardOption> _hol;
        private List<HardOption> _holSel;

        public HardOptions_wpf(string manufacturer, string model, string Database, string Connectors_In, string Connectors_Out)
        {
            InitializeComponent();

            manuf = manufacturer;
            model_opt = model;
            // The SQLite file name used in SaveBTN_Click comes from the manufacturer argument, not
            // from the Database argument.
            Database1 = manufacturer;
            Connectors_In1 = Connectors_In;
            Connectors_Out1 = Connectors_Out;
            SelectedOptionsTextBox.Items.Clear();
            FillDataCombo(manufacturer, model, Database1);


        }

        /// <summary>
        /// Shows every option name for the model and keeps the full records in _hol so their
        /// comments can be looked up. Database1 is not used here.
        /// </summary>
        private void FillDataCombo(string manufacturer, string model, string Database1)
        {
            var allOptions = SoftDatabase.GetHardOptions(manufacturer, model);
            PossibleOptionsListBox.ItemsSource = allOptions.Select(x => x.OptName).ToList();
            ManufModel.Text = manufacturer + " " + model;
            _hol = allOptions;
                              
        }

        /// <summary>
        /// Shows the Comment of the first record in _hol whose name exactly matches the selection,
        /// case included. If nothing matches, FirstOrDefault returns null.
        /// </summary>
        private void PossibleOptionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PossibleOptionsListBox.SelectedItem == null) { DescriptionTextBox.Text = string.Empty; return; }
            DescriptionTextBox.Text = _hol.Where(x => x.OptName == PossibleOptionsListBox.SelectedItem.ToString())
                                                                                .Select(x => x.Comment).FirstOrDefault();
        }

        /// <summary>
        /// Names are added as they are, so choosing the same option twice puts it in the list
        /// twice.
        /// </summary>
        private void AddBTN_Click(object sender, RoutedEventArgs e)
        {
            if (PossibleOptionsListBox.SelectedItem == null)
                return;
            SelectedOptionsTextBox.Items.Add(PossibleOptionsListBox.SelectedItem.ToString());
        }

        /// <summary>
        /// Without a selection, SelectedIndex is -1, and the early return avoids calling RemoveAt
        /// with it.
        /// </summary>
        private void RemoveBTN_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedOptionsTextBox.SelectedIndex < 0)
                return;
            SelectedOptionsTextBox.Items.RemoveAt(SelectedOptionsTextBox.SelectedIndex);
        }

        /// <summary>
        /// Applies the chosen options in order, passes each one's connectors on to the next, totals
        /// their power and closes the window.
        /// </summary>
        private void SaveBTN_Click(object sender, RoutedEventArgs e)
        {
            var powerOptions = new List<Double>();

            // With nothing chosen, Change_In_Out gets "No" for both inputs and outputs, and the
            // stored connectors stay as they were.
            if (SelectedOptionsTextBox.Items.Count == 0)
            {
                var In = "No";
                var Out = "No";
                Change_In_Out.setConn(Connectors_In1, Connectors_Out1, In, Out);
            }

            for (var i = 0; i < SelectedOptionsTextBox.Items.Count; i++)
            {
                var value = SelectedOptionsTextBox.Items[i].ToString();
                using (var DBcon1 = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database1 + ".xml;Version=3"))
                {
                    DBcon1.Open();
                    using (var DBcmd = DBcon1.CreateCommand())
                    {
                        DBcmd.CommandText = "select INs || '?' || OUTs || '?' || Mod || '?' || Power  from Options_Hard WHERE upper(Model) =  @model AND upper(OptName) = @optName ORDER BY Manufacturer";
                        DBcmd.CommandType = CommandType.Text;
                        DBcmd.Parameters.AddWithValue("@model", model_opt.ToUpper());
                        DBcmd.Parameters.AddWithValue("@optName", value.ToUpper());
                        var valueHardOptions = DBcmd.ExecuteScalar().ToString();
                        DBcmd.ExecuteNonQuery();
                        // Splitting on '?' gives In, Out, Mod and Power, in the order the query
                        // joins them.
                        var str_net = valueHardOptions.Split('?');
                        var In = str_net[0];
                        var Out = str_net[1];
                        // Commas are turned into dots before parsing, so "15,5" and "15.5" both
                        // give 15.5 under XmlConvert's invariant format.
                        power = XmlConvert.ToDouble((str_net[3]).Replace(",", "."));

                        powerOptions.Add(power);

                        mod = str_net[2];

                        // Only a mode other than "No" goes to ChangeVariable.setValueString. Both
                        // branches chain the connectors the same way.
                        if (!mod.Equals("No"))
                        {
                            ChangeVariable.setValueString(mod);
                            Change_In_Out.setConn(Connectors_In1, Connectors_Out1, In, Out);
                            (Connectors_In1) = Change_In_Out.getConn_In();
                            (Connectors_Out1) = Change_In_Out.getConn_Out();
                        }
                        else
                        {
                            Change_In_Out.setConn(Connectors_In1, Connectors_Out1, In, Out);
                            (Connectors_In1) = Change_In_Out.getConn_In();
                            (Connectors_Out1) = Change_In_Out.getConn_Out();
                        }
                    }
                    DBcon1.Close();

                }

                ChangeVariable.setValueSysname(sysname);
                fullpower = 0;
                ToList.setList(value);
            }

            // The published total is the sum of all collected powers. For 10 and 2.5 it is 12.5,
            // and with no options chosen it is 0.
            fullpower = powerOptions.Sum();
            ChangeVariable.setValueDouble(fullpower);
            Close();
        }

        public string getIns()
        {
            return Connectors_In1;
        }

        public string getOuts()
        {
            return Connectors_Out1;
        }

        private void SelectedOptionsTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
