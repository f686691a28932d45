using System;
namespace DrawRack
{
    partial class DrawRack
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.Side = new System.Windows.Forms.Button();
            this.Rear = new System.Windows.Forms.Button();
            this.Front = new System.Windows.Forms.Button();
            this.RackName_Textbox = new System.Windows.Forms.TextBox();
            this.RackName = new System.Windows.Forms.Label();
            this.Quantity_Textbox = new System.Windows.Forms.TextBox();
            this.Quantity = new System.Windows.Forms.Label();
            this.RackDepth = new System.Windows.Forms.Label();
            this.RackDepth_Textbox = new System.Windows.Forms.TextBox();
            this.FullRack_Radio = new System.Windows.Forms.RadioButton();
            this.HalfRack_Radio = new System.Windows.Forms.RadioButton();
            this.mm_RBTN = new System.Windows.Forms.RadioButton();
            this.inches_RBTN = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.RackName_CheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // Side
            // 
            this.Side.Location = new System.Drawing.Point(110, 30);
            this.Side.Name = "Side";
            this.Side.Size = new System.Drawing.Size(75, 23);
            this.Side.TabIndex = 20;
            this.Side.Text = "Side";
            this.Side.UseVisualStyleBackColor = true;
            this.Side.Click += new System.EventHandler(this.Side_Click);
            // 
            // Rear
            // 
            this.Rear.Location = new System.Drawing.Point(206, 30);
            this.Rear.Name = "Rear";
            this.Rear.Size = new System.Drawing.Size(75, 23);
            this.Rear.TabIndex = 19;
            this.Rear.Text = "Rear";
            this.Rear.UseVisualStyleBackColor = true;
            this.Rear.Click += new System.EventHandler(this.Rear_Click);
            // 
            // Front
            // 
            this.Front.Location = new System.Drawing.Point(15, 30);
            this.Front.Name = "Front";
            this.Front.Size = new System.Drawing.Size(75, 23);
            this.Front.TabIndex = 18;
            this.Front.Text = "Front";
            this.Front.UseVisualStyleBackColor = true;
            this.Front.Click += new System.EventHandler(this.Front_Click);
            // 
            // RackName_Textbox
            // 
            this.RackName_Textbox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.RackName_Textbox.Location = new System.Drawing.Point(110, 25);
            this.RackName_Textbox.Name = "RackName_Textbox";
            this.RackName_Textbox.Size = new System.Drawing.Size(117, 20);
            this.RackName_Textbox.TabIndex = 17;
            this.RackName_Textbox.TextChanged += new System.EventHandler(this.RackName_Textbox_TextChanged);
            this.RackName_Textbox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RackName_Textbox_KeyPress);
            // 
            // RackName
            // 
            this.RackName.AutoSize = true;
            this.RackName.Location = new System.Drawing.Point(19, 28);
            this.RackName.Name = "RackName";
            this.RackName.Size = new System.Drawing.Size(71, 13);
            this.RackName.TabIndex = 16;
            this.RackName.Text = "Rack\'s Name";
            // 
            // Quantity_Textbox
            // 
            this.Quantity_Textbox.Location = new System.Drawing.Point(110, 79);
            this.Quantity_Textbox.MaxLength = 3;
            this.Quantity_Textbox.Name = "Quantity_Textbox";
            this.Quantity_Textbox.Size = new System.Drawing.Size(59, 20);
            this.Quantity_Textbox.TabIndex = 15;
            this.Quantity_Textbox.TextChanged += new System.EventHandler(this.Quantity_Textbox_TextChanged);
            this.Quantity_Textbox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Quantity_Textbox_KeyPress);
            // 
            // Quantity
            // 
            this.Quantity.AutoSize = true;
            this.Quantity.Location = new System.Drawing.Point(12, 82);
            this.Quantity.Name = "Quantity";
            this.Quantity.Size = new System.Drawing.Size(83, 13);
            this.Quantity.TabIndex = 14;
            this.Quantity.Text = "Quantity of units";
            // 
            // RackDepth
            // 
            this.RackDepth.AutoSize = true;
            this.RackDepth.Location = new System.Drawing.Point(18, 113);
            this.RackDepth.Name = "RackDepth";
            this.RackDepth.Size = new System.Drawing.Size(77, 13);
            this.RackDepth.TabIndex = 21;
            this.RackDepth.Text = "Depth of Rack";
            // 
            // RackDepth_Textbox
            // 
            this.RackDepth_Textbox.Location = new System.Drawing.Point(110, 110);
            this.RackDepth_Textbox.MaxLength = 4;
            this.RackDepth_Textbox.Name = "RackDepth_Textbox";
            this.RackDepth_Textbox.Size = new System.Drawing.Size(59, 20);
            this.RackDepth_Textbox.TabIndex = 22;
            this.RackDepth_Textbox.TextChanged += new System.EventHandler(this.RackDepth_Textbox_TextChanged);
            this.RackDepth_Textbox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RackDepth_Textbox_KeyPress);
            // 
            // FullRack_Radio
            // 
            this.FullRack_Radio.AutoSize = true;
            this.FullRack_Radio.Location = new System.Drawing.Point(108, 147);
            this.FullRack_Radio.Name = "FullRack_Radio";
            this.FullRack_Radio.Size = new System.Drawing.Size(61, 17);
            this.FullRack_Radio.TabIndex = 25;
            this.FullRack_Radio.TabStop = true;
            this.FullRack_Radio.Text = "19-Inch";
            this.FullRack_Radio.UseVisualStyleBackColor = true;
            this.FullRack_Radio.CheckedChanged += new System.EventHandler(this.FullRack_Radio_CheckedChanged);
            // 
            // HalfRack_Radio
            // 
            this.HalfRack_Radio.AutoSize = true;
            this.HalfRack_Radio.Location = new System.Drawing.Point(178, 147);
            this.HalfRack_Radio.Name = "HalfRack_Radio";
            this.HalfRack_Radio.Size = new System.Drawing.Size(61, 17);
            this.HalfRack_Radio.TabIndex = 26;
            this.HalfRack_Radio.TabStop = true;
            this.HalfRack_Radio.Text = "10-Inch";
            this.HalfRack_Radio.UseVisualStyleBackColor = true;
            this.HalfRack_Radio.CheckedChanged += new System.EventHandler(this.HalfRack_Radio_CheckedChanged);
            // 
            // mm_RBTN
            // 
            this.mm_RBTN.AutoSize = true;
            this.mm_RBTN.Location = new System.Drawing.Point(3, 3);
            this.mm_RBTN.Name = "mm_RBTN";
            this.mm_RBTN.Size = new System.Drawing.Size(49, 17);
            this.mm_RBTN.TabIndex = 27;
            this.mm_RBTN.TabStop = true;
            this.mm_RBTN.Text = "mm /";
            this.mm_RBTN.UseVisualStyleBackColor = true;
            // 
            // inches_RBTN
            // 
            this.inches_RBTN.AutoSize = true;
            this.inches_RBTN.Location = new System.Drawing.Point(50, 3);
            this.inches_RBTN.Name = "inches_RBTN";
            this.inches_RBTN.Size = new System.Drawing.Size(56, 17);
            this.inches_RBTN.TabIndex = 28;
            this.inches_RBTN.TabStop = true;
            this.inches_RBTN.Text = "inches";
            this.inches_RBTN.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.inches_RBTN);
            this.panel1.Controls.Add(this.mm_RBTN);
            this.panel1.Location = new System.Drawing.Point(175, 108);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(107, 25);
            this.panel1.TabIndex = 29;
            // 
            // RackName_CheckBox
            // 
            this.RackName_CheckBox.AutoSize = true;
            this.RackName_CheckBox.Checked = true;
            this.RackName_CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.RackName_CheckBox.Location = new System.Drawing.Point(110, 51);
            this.RackName_CheckBox.Name = "RackName_CheckBox";
            this.RackName_CheckBox.Size = new System.Drawing.Size(159, 17);
            this.RackName_CheckBox.TabIndex = 30;
            this.RackName_CheckBox.Text = "Check unique Rack\'s Name";
            this.RackName_CheckBox.UseVisualStyleBackColor = true;
            this.RackName_CheckBox.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 149);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(76, 13);
            this.label1.TabIndex = 31;
            this.label1.Text = "Width of Rack";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.RackName);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.Quantity);
            this.groupBox1.Controls.Add(this.RackName_CheckBox);
            this.groupBox1.Controls.Add(this.Quantity_Textbox);
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.Controls.Add(this.RackName_Textbox);
            this.groupBox1.Controls.Add(this.HalfRack_Radio);
            this.groupBox1.Controls.Add(this.RackDepth);
            this.groupBox1.Controls.Add(this.FullRack_Radio);
            this.groupBox1.Controls.Add(this.RackDepth_Textbox);
            this.groupBox1.Location = new System.Drawing.Point(20, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(299, 187);
            this.groupBox1.TabIndex = 32;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Set properties";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.Front);
            this.groupBox2.Controls.Add(this.Rear);
            this.groupBox2.Controls.Add(this.Side);
            this.groupBox2.Location = new System.Drawing.Point(20, 210);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(299, 71);
            this.groupBox2.TabIndex = 33;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Draw views of rack";
            // 
            // DrawRack
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(337, 295);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(353, 334);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(353, 334);
            this.Name = "DrawRack";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GALRIRIO. DrawRack";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.DrawRack_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
        internal System.Windows.Forms.Button Side;
        internal System.Windows.Forms.Button Rear;
        internal System.Windows.Forms.Button Front;
        internal System.Windows.Forms.TextBox RackName_Textbox;
        internal System.Windows.Forms.Label RackName;
        internal System.Windows.Forms.TextBox Quantity_Textbox;
        internal System.Windows.Forms.Label Quantity;
        internal System.Windows.Forms.Label RackDepth;
        internal System.Windows.Forms.TextBox RackDepth_Textbox;
        private System.Windows.Forms.RadioButton FullRack_Radio;
        private System.Windows.Forms.RadioButton HalfRack_Radio;
        private System.Windows.Forms.RadioButton mm_RBTN;
        private System.Windows.Forms.RadioButton inches_RBTN;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox RackName_CheckBox;
        internal System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private static double RackWidth;
        private static double UnitSize = 4.4;
        private static string NameOfRack;
        private bool forFindExistedNames = false;
    }
}
