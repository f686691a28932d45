namespace GetRackInfoFinal
{
    partial class Form1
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
            this.ListOfRacks_Listbox = new System.Windows.Forms.ListBox();
            this.GetRackInfo = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.SelectEntitiesBTN = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // ListOfRacks_Listbox
            // 
            this.ListOfRacks_Listbox.FormattingEnabled = true;
            this.ListOfRacks_Listbox.Location = new System.Drawing.Point(21, 34);
            this.ListOfRacks_Listbox.Name = "ListOfRacks_Listbox";
            this.ListOfRacks_Listbox.Size = new System.Drawing.Size(244, 329);
            this.ListOfRacks_Listbox.TabIndex = 0;
            this.ListOfRacks_Listbox.SelectedIndexChanged += new System.EventHandler(this.ListOfRacks_Listbox_SelectedIndexChanged);
            // 
            // GetRackInfo
            // 
            this.GetRackInfo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.GetRackInfo.Location = new System.Drawing.Point(21, 380);
            this.GetRackInfo.Name = "GetRackInfo";
            this.GetRackInfo.Size = new System.Drawing.Size(244, 35);
            this.GetRackInfo.TabIndex = 1;
            this.GetRackInfo.Text = "Get Selected Rack Info";
            this.GetRackInfo.UseVisualStyleBackColor = true;
            this.GetRackInfo.Click += new System.EventHandler(this.GetRackInfo_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.ListOfRacks_Listbox);
            this.groupBox1.Controls.Add(this.GetRackInfo);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(286, 434);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Get Rack Info";
            // 
            // SelectEntitiesBTN
            // 
            this.SelectEntitiesBTN.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.SelectEntitiesBTN.Location = new System.Drawing.Point(21, 39);
            this.SelectEntitiesBTN.Name = "SelectEntitiesBTN";
            this.SelectEntitiesBTN.Size = new System.Drawing.Size(244, 35);
            this.SelectEntitiesBTN.TabIndex = 3;
            this.SelectEntitiesBTN.Text = "Select Devices";
            this.SelectEntitiesBTN.UseVisualStyleBackColor = true;
            this.SelectEntitiesBTN.Click += new System.EventHandler(this.SelectEntitiesBTN_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.SelectEntitiesBTN);
            this.groupBox2.Location = new System.Drawing.Point(12, 453);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(286, 96);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Get Info from Drawing";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(306, 561);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(322, 600);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(322, 600);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GALRIRIO. Get Rack Info / Get Info from Drawing";
            this.TopMost = true;
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.ListBox ListOfRacks_Listbox;
        private System.Windows.Forms.Button GetRackInfo;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button SelectEntitiesBTN;
        private System.Windows.Forms.GroupBox groupBox2;
    }
}
