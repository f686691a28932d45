/*
 * Dialog that lists the software options for one manufacturer and model, read from a SQLite file
 * in a fixed shared folder. Picking an option in the left list shows its comment and the options
 * it conflicts with. Add copies it into the chosen list unless a conflicting option is already
 * there. The handlers share state through static fields: the constructor stores the model and
 * database name, and selecting in either list sets the current option name that Add uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Data.SQLite;

namespace Scheme_Manager
{
    /// <summary>
    /// Most fields are static, so opening a second instance overwrites the model, database name and
    /// current option of the first.
    /// </summary>
    public class SoftOptions : Form
    {
        static string OptName;
        static string model_opt;
        /// <summary>
        /// The last option name selected in either list; Add_Click reads it.
        /// </summary>
        static string fullstring;
        static Teigha.DatabaseServices.BlockTableRecord btr1;
        static Teigha.DatabaseServices.Transaction tr1;
        Teigha.DatabaseServices.BlockReference insert1;
        static double height;
        static string Database1;


        /// <summary>
        /// InitializeComponent must run first because it creates the controls that the rest of the
        /// constructor and FillDataCombo use.
        /// </summary>
        public SoftOptions(string manufacturer, string model, Teigha.DatabaseServices.BlockTableRecord btr, Teigha.DatabaseServices.Transaction tr, Teigha.DatabaseServices.BlockReference insert, double Height1, string Database)
        {
            InitializeComponent();

            // Stays disabled until CheckRemoveBTN sees a selected chosen item.
            Remove.Enabled = false;

            model_opt = model;

            btr1 = btr;
            tr1 = tr;
            insert1 = insert;
            height = Height1;
            Database1 = Database;

            FillDataCombo(manufacturer, model, Database1);

            listBox2.Items.Clear();


        }

        private void FillDataCombo(string manufacturer, string model, string Database1)
        {
            // The database is the file named Database1 plus ".xml" in that folder, opened as a
            // SQLite version 3 file.
            using (var con = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database1 + ".xml;Version=3"))
            {
                //Opening Connection  
                con.Open();


                // Both sides are upper-cased, so manufacturer and model match regardless of case.
                using (var da = new SQLiteDataAdapter("select OptName from Options WHERE upper(Manufacturer) =  @manufacturer AND upper(Model) = @model ORDER BY Manufacturer", con))
                {
                    da.SelectCommand.Parameters.AddWithValue("@manufacturer", manufacturer.ToUpper());
                    da.SelectCommand.Parameters.AddWithValue("@model", model.ToUpper());

                    var table = new DataTable();
                    da.Fill(table);

                    OptName = "OptName";

                    // DisplayMember is set before binding, so each row shows its OptName text.
                    listBox1.DisplayMember = "OptName";
                    listBox1.DataSource = table;
                    textBox1.Text = manufacturer + " " + model;

                }
                con.Close();

            }
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With one selected row this loop runs once; with several, the last one wins.
            foreach (System.Data.DataRowView item in listBox1.SelectedItems)
            {
                fullstring = item["OptName"].ToString();
            }


            using (var con = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database1 + ".xml;Version=3"))
            {
                //Opening Connection  
                con.Open();


                using (var cmd = con.CreateCommand())
                {

                    // Comment and Counter_Options come back as one string joined by '?', and it is
                    // split at the last '?', so a '?' inside Comment stays in the comment.
                    cmd.CommandText = "select ifnull(Comment, '') || '?' || ifnull(Counter_Options, '') from Options WHERE upper(OptName) =  @optName AND upper(Model) = @model";
                    cmd.Parameters.AddWithValue("@optName", fullstring.ToUpper());
                    cmd.Parameters.AddWithValue("@model", model_opt.ToUpper());

                    cmd.CommandType = CommandType.Text;

                    // A NULL column is read as empty text, and when no row matches the option and
                    // model both pieces are empty.
                    string combine = (cmd.ExecuteScalar() ?? "?").ToString();

                    cmd.ExecuteNonQuery();


                    // Splitting at the last '?': "Needs X? yes?A,B" gives the comment "Needs X?
                    // yes" and the conflict list "A,B".
                    string[] words = { combine.Substring(0, combine.LastIndexOf('?')), combine.Substring(combine.LastIndexOf('?') + 1) };

                    Option_info.Text = words[0];
                    textBox2.Text = words[1];
                }
                con.Close();
            }
        
        }

        private void Option_info_TextChanged(object sender, EventArgs e)
        {

        }

        private void Add_Chosen_Click(object sender, EventArgs e)
        {

        }

        private void listBox2_SelectedIndexChanged(object sender, EventArgs e)
        {

            // Runs before the lookup, so the Remove button state is updated even if the lookup
            // fails.
            CheckRemoveBTN();

            

            // When nothing is selected, SelectedItem is null and the exception is swallowed, so
            // fullstring keeps its previous value.
            try
            {


                fullstring = listBox2.SelectedItem.ToString();
                 
               

            }

            catch (Exception) { }                   

            using (var con = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database1 + ".xml;Version=3"))
            {
                //Opening Connection  
                con.Open();


                using (var cmd = con.CreateCommand())
                {

                    cmd.CommandText = "select Comment from Options WHERE upper(OptName) =  @optName AND upper(Model) = @model";
                    cmd.Parameters.AddWithValue("@optName", fullstring.ToUpper());
                    cmd.Parameters.AddWithValue("@model", model_opt.ToUpper());

                    cmd.CommandType = CommandType.Text;

                    string comment = cmd.ExecuteScalar().ToString();

                    cmd.ExecuteNonQuery();

                    // Only the comment is shown here; textBox2 keeps the conflict list from the
                    // last left-list selection.
                    Option_info.Text = comment;

                }
                con.Close();
            }

        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void Add_Click(object sender, EventArgs e)
        {
            string[] counter_options;
            List<string> counter_options_list = null;
            bool flag_can_not_be_together = false;

            // Nothing is added until an option has been picked in the left list.
            if (listBox1.SelectedItem == null || fullstring == null)
            {
                return;
            }


            using (var con = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database1 + ".xml;Version=3"))
            {
                //Opening Connection  
                con.Open();


                using (var cmd = con.CreateCommand())
                {

                    cmd.CommandText = "SELECT Counter_Options FROM Options WHERE upper(OptName) =  @optName AND upper(Model) = @model";
                    cmd.Parameters.AddWithValue("@optName", fullstring.ToUpper());
                    cmd.Parameters.AddWithValue("@model", model_opt.ToUpper());

                    cmd.CommandType = CommandType.Text;

                    string counters = cmd.ExecuteScalar().ToString();

                    cmd.ExecuteNonQuery();

                    // Entries are compared exactly as stored, so " B" from "A, B" does not match a
                    // chosen item "B".
                    counter_options = counters.Split(',');

                    counter_options_list = counter_options.ToList();
                }

                con.Close();
            }


            // One message is shown for each conflicting option already chosen.
            foreach (string item in counter_options_list)
            {
                if (listBox2.Items.Contains(item))
                {
                    MessageBox.Show("Option " + fullstring + " is not enabled by " + item);
                    flag_can_not_be_together = true;
                }

                
                else {

                }
                
            }

            // The option is added only if there was no conflict; this check does not stop the same
            // option being added again.
            if (flag_can_not_be_together == false)
            {
                listBox2.Items.Add(fullstring);
            }
        }

        private void Remove_Click(object sender, EventArgs e)
        {
            // Relies on CheckRemoveBTN enabling this button only while a chosen item is selected;
            // otherwise SelectedIndex is -1.
            listBox2.Items.RemoveAt(listBox2.SelectedIndex);
        }



        
        private void Save_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Enables Remove only when the chosen list is non-empty and has a selection.
        /// </summary>
        private void CheckRemoveBTN()
        {

            if ((listBox2.Items.Count != 0) && (listBox2.SelectedIndex != -1))
            {
                Remove.Enabled = true;
            }

            else
            {
                Remove.Enabled = false;
            }
        }

        /// <summary>
        /// listBox1 holds the available options, listBox2 the chosen ones, Option_info the comment,
        /// textBox1 the manufacturer and model, and textBox2 the conflicting options.
        /// </summary>
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.TextBox Option_info;
        private System.Windows.Forms.ListBox listBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button Add;
        private System.Windows.Forms.Button Remove;
        private System.Windows.Forms.Button Save;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label2;

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Disposes the designer component container, if any, then lets the base form release its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.Option_info = new System.Windows.Forms.TextBox();
            this.listBox2 = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Add = new System.Windows.Forms.Button();
            this.Remove = new System.Windows.Forms.Button();
            this.Save = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(12, 12);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(294, 290);
            this.listBox1.TabIndex = 0;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // Option_info
            // 
            this.Option_info.BackColor = System.Drawing.SystemColors.MenuBar;
            this.Option_info.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Option_info.Location = new System.Drawing.Point(312, 72);
            this.Option_info.Multiline = true;
            this.Option_info.Name = "Option_info";
            this.Option_info.Size = new System.Drawing.Size(285, 90);
            this.Option_info.TabIndex = 2;
            this.Option_info.TextChanged += new System.EventHandler(this.Option_info_TextChanged);
            // 
            // listBox2
            // 
            this.listBox2.FormattingEnabled = true;
            this.listBox2.Location = new System.Drawing.Point(312, 168);
            this.listBox2.Name = "listBox2";
            this.listBox2.Size = new System.Drawing.Size(285, 134);
            this.listBox2.TabIndex = 3;
            this.listBox2.SelectedIndexChanged += new System.EventHandler(this.listBox2_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
            ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(384, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(135, 29);
            this.label1.TabIndex = 4;
            this.label1.Text = "Description";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // Add
            // 
            this.Add.Location = new System.Drawing.Point(12, 308);
            this.Add.Name = "Add";
            this.Add.Size = new System.Drawing.Size(119, 43);
            this.Add.TabIndex = 5;
            this.Add.Text = "Add";
            this.Add.UseVisualStyleBackColor = true;
            this.Add.Click += new System.EventHandler(this.Add_Click);
            // 
            // Remove
            // 
            this.Remove.Location = new System.Drawing.Point(247, 308);
            this.Remove.Name = "Remove";
            this.Remove.Size = new System.Drawing.Size(119, 43);
            this.Remove.TabIndex = 6;
            this.Remove.Text = "Remove";
            this.Remove.UseVisualStyleBackColor = true;
            this.Remove.Click += new System.EventHandler(this.Remove_Click);
            // 
            // Save
            // 
            this.Save.Location = new System.Drawing.Point(478, 308);
            this.Save.Name = "Save";
            this.Save.Size = new System.Drawing.Size(119, 43);
            this.Save.TabIndex = 7;
            this.Save.Text = "Save";
            this.Save.UseVisualStyleBackColor = true;
            this.Save.Click += new System.EventHandler(this.Save_Click);
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(312, 44);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(285, 13);
            this.textBox1.TabIndex = 8;
            // 
            // textBox2
            // 
            this.textBox2.BackColor = System.Drawing.SystemColors.Menu;
            this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox2.Location = new System.Drawing.Point(129, 357);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(468, 44);
            this.textBox2.TabIndex = 12;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 357);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(110, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Can not be used with:";
            // 
            // Options
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(609, 406);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.Save);
            this.Controls.Add(this.Remove);
            this.Controls.Add(this.Add);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listBox2);
            this.Controls.Add(this.Option_info);
            this.Controls.Add(this.listBox1);
            this.Name = "Options";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Options";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion



    }
}
