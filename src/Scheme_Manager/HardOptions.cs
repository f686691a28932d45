/*
 * A WinForms dialog for choosing hardware options for one manufacturer and model, using the
 * Options_Hard table of a SQLite file whose path is built from the database name. listBox1 is
 * bound to every option name for the model. Selecting one shows its comment and conflicting
 * options, Add copies it into listBox2 unless a conflicting option is already there, and Remove
 * takes an entry back out. Save looks up each chosen option's connector counts, mode and power,
 * and passes them to Change_In_Out, ChangeVariable and ToList. It then closes the form, and
 * callers read the updated connectors back through getIns and getOuts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using System.Xml;

namespace Scheme_Manager
{
    public partial class HardOptions : Form
    {
        private static string OptName;
        private static string manuf;
        private static string model_opt;
        /// <summary>
        /// Name of the option last selected in listBox1. Add_btn_Click uses it as the option to
        /// add.
        /// </summary>
        private static string fullstring;
        private static string fullstring1;
        private static BlockTableRecord btr1;
        private static Transaction tr1;
        private BlockReference insert1;
        private static double height;
        private static string Database1;
        /// <summary>
        /// The connector values are static, so every instance of the form shares them.
        /// Save_btn_Click replaces them with each result from Change_In_Out.
        /// </summary>
        private static string Connectors_In1;
        private static string Connectors_Out1;
        private static string mod;
        private static double power;
        private static double fullpower;
        private static string sysname;
        private List<string> list_hard_options = new List<string>();

        /// <summary>
        /// Every static is assigned before FillDataCombo runs, because binding listBox1 can raise
        /// listBox1_SelectedIndexChanged, and that handler queries with Database1 and model_opt.
        /// </summary>
        public HardOptions(string manufacturer, string model, string Database, string Connectors_In, string Connectors_Out)
        {
            InitializeComponent();
            // Remove stays disabled until CheckRemoveBTN sees a selected item in listBox2.
            Remove_btn.Enabled = false;
            manuf = manufacturer;
            model_opt = model;
            Database1 = Database;
            Connectors_In1 = Connectors_In;
            Connectors_Out1 = Connectors_Out;

            listBox2.Items.Clear();

            FillDataCombo(manufacturer, model, Database1);


        }

        /// <summary>
        /// Fills listBox1 with the option names that match the manufacturer and model, and shows
        /// "manufacturer model" in textBox3.
        /// </summary>
        private void FillDataCombo(string manufacturer, string model, string Database1)
        {
            using (var con = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database1 + ".xml;Version=3"))
            {
                con.Open();

                // Both sides of the WHERE clause are upper-cased, so "acme" matches a stored
                // "Acme".
                using (var da = new SQLiteDataAdapter("select OptName from Options_Hard WHERE upper(Manufacturer) =  @manufacturer AND upper(Model) = @model ORDER BY Manufacturer", con))
                {
                    da.SelectCommand.Parameters.AddWithValue("@manufacturer", manufacturer.ToUpper());
                    da.SelectCommand.Parameters.AddWithValue("@model", model.ToUpper());
                    var ds = new System.Data.DataTable();
                    da.Fill(ds);
                    OptName = "OptName";
                    // DisplayMember is set before DataSource, so the list shows the OptName column
                    // rather than the row objects.
                    listBox1.DisplayMember = "OptName";
                    listBox1.DataSource = ds;
                    textBox3.Text = manufacturer + " " + model;

                }
                con.Close();
            }
        }

        /// <summary>
        /// Remembers the selected option name in fullstring, then shows that option's comment in
        /// textBox1 and its conflicting options in textBox2.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The items are DataRowView rows from the bound DataTable. With an empty selection the
            // loop does nothing, and fullstring keeps its previous value.
            foreach (System.Data.DataRowView row in listBox1.SelectedItems)
            {
                fullstring = row["OptName"].ToString();
            }
            using (var con = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database1 + ".xml;Version=3"))
            {
                con.Open();

                using (var cmd = con.CreateCommand())
                {
                    // Joins Comment and Counter_Options into one string with '?' as the separator.
                    // ifnull turns a missing column into an empty part, so the separator is always
                    // there.
                    cmd.CommandText = "select ifnull(Comment, '') || '?' || ifnull(Counter_Options, '') from Options_Hard WHERE upper(OptName) =  @optName AND upper(Model) = @model";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@optName", fullstring.ToUpper());
                    cmd.Parameters.AddWithValue("@model", model_opt.ToUpper());
                    string str_net = cmd.ExecuteScalar().ToString();
                    cmd.ExecuteNonQuery();
                    // The split is at the last '?'. For "Needs rack?OPT2,OPT3", textBox1 gets
                    // "Needs rack" and textBox2 gets "OPT2,OPT3", and any '?' inside the comment
                    // stays in textBox1.
                    string[] str_net1 = { str_net.Substring(0, str_net.LastIndexOf('?')), str_net.Substring(str_net.LastIndexOf('?') + 1) };
                    textBox1.Text = str_net1[0];
                    textBox2.Text = str_net1[1];
                }

                con.Close();
            }


        }

        /// <summary>
        /// Updates the Remove button first, then shows the comment of the option selected in
        /// listBox2.
        /// </summary>
        private void listBox2_SelectedIndexChanged(object sender, EventArgs e)
        {

            CheckRemoveBTN();

            // If nothing is selected, the exception is caught and fullstring1 keeps the name that
            // was selected before.
            try { fullstring1 = listBox2.SelectedItem.ToString(); }
            catch (Exception) { }

            using (var con = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database1 + ".xml;Version=3"))
            {
                con.Open();

                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = "select Comment from Options_Hard WHERE upper(OptName) =  @optName AND upper(Model) = @model";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@optName", fullstring1.ToUpper());
                    cmd.Parameters.AddWithValue("@model", model_opt.ToUpper());
                    string str_net1 = cmd.ExecuteScalar().ToString();
                    cmd.ExecuteNonQuery();
                    textBox1.Text = str_net1;
                }

                con.Close();
            }
        }

        private void listBox1_DoubleClick(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem != null)
            {
                MessageBox.Show("Double Click");
            }
        }

        /// <summary>
        /// Adds the current listBox1 option to listBox2, unless one of the options in its
        /// Counter_Options list is already in listBox2.
        /// </summary>
        private void Add_btn_Click(object sender, EventArgs e)
        {
            bool addORno = false;
            List<string> list_parts;
            // Nothing happens until an option has been both selected and recorded in fullstring.
            if (listBox1.SelectedItem == null || fullstring == null)
            {
                return;
            }
            using (var DBcon1 = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database1 + ".xml;Version=3"))
            {
                DBcon1.Open();
                using (var DBcmd = DBcon1.CreateCommand())
                {
                    DBcmd.CommandText = "SELECT Counter_Options FROM Options_Hard WHERE upper(OptName) =  @optName AND upper(Model) = @model";
                    DBcmd.CommandType = CommandType.Text;
                    DBcmd.Parameters.AddWithValue("@optName", fullstring.ToUpper());
                    DBcmd.Parameters.AddWithValue("@model", model_opt.ToUpper());
                    var str_net = DBcmd.ExecuteScalar().ToString();
                    DBcmd.ExecuteNonQuery();
                    // Counter_Options is split on commas only. Each part is compared exactly as it
                    // stands, so "A, B" gives "A" and " B" with the leading space.
                    var parts = str_net.Split(',');
                    list_parts = parts.ToList();
                }
                DBcon1.Close();
            }

            // Every conflicting entry shows its own message. A single conflict is enough to block
            // the add. An option whose list contains none of the entries can be added more than
            // once.
            foreach (var counte_optin in list_parts)
            {
                if (listBox2.Items.Contains(counte_optin))
                {
                    MessageBox.Show("Option " + fullstring + " is not enabled by " + counte_optin);
                    addORno = true;
                }
            }

            if (addORno == false)
            {
                listBox2.Items.Add(fullstring);
            }
        }

        /// <summary>
        /// Relies on CheckRemoveBTN having enabled the button only while an item in listBox2 is
        /// selected.
        /// </summary>
        private void Remove_btn_Click(object sender, EventArgs e)
        {
            listBox2.Items.RemoveAt(listBox2.SelectedIndex);
        }

        /// <summary>
        /// Applies the chosen options in listBox2 order, passing each one's inputs and outputs on
        /// to Change_In_Out. It then publishes the total power and closes the form.
        /// </summary>
        private void Save_btn_Click(object sender, EventArgs e)
        {
            var powerOptions = new List<Double>();

            // With no options chosen, Change_In_Out gets "No" for both inputs and outputs, and the
            // stored connectors are left unchanged.
            if (listBox2.Items.Count == 0)
            {
                var In = "No";
                var Out = "No";
                Change_In_Out.setConn(Connectors_In1, Connectors_Out1, In, Out);
            }

            // The calls are chained, so each option's setConn starts from the connectors returned
            // by the previous option.
            for (var i = 0; i < listBox2.Items.Count; i++)
            {
                var value = listBox2.Items[i].ToString();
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
                        // For "2?1?No?15.5", In is "2", Out is "1", mod is "No" and power is 15.5.
                        var str_net = valueHardOptions.Split('?');
                        var In = str_net[0];
                        var Out = str_net[1];
                        // XmlConvert reads numbers in invariant format, so Power has to use '.' as
                        // its decimal separator.
                        power = XmlConvert.ToDouble(str_net[3]);

                        powerOptions.Add(power);

                        mod = str_net[2];

                        // Only a mode other than "No" is passed on to
                        // ChangeVariable.setValueString. The connectors are updated either way.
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
                // Each chosen option name is passed to ToList.setList separately, in list order.
                ToList.setList(value);
            }

            // With powers of 15.5 and 4.5, setValueDouble gets 20. With no options chosen, it gets
            // 0.
            fullpower = powerOptions.Sum();
            ChangeVariable.setValueDouble(fullpower);
            // This closes whichever form is active at that moment, not necessarily this one.
            Form.ActiveForm.Close();
        }

        /// <summary>
        /// Returns the shared input connectors after the changes from the last Save.
        /// </summary>
        public string getIns()
        {
            return Connectors_In1;
        }

        public string getOuts()
        {
            return Connectors_Out1;
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {

        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void textBox2_TextChanged(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Enables Remove only when listBox2 has items and one of them is selected.
        /// </summary>
        private void CheckRemoveBTN()
        {
            Remove_btn.Enabled = listBox2.Items.Count == 0 || listBox2.SelectedIndex == -1 ? false : true;
        }
    }
}
