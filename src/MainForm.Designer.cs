namespace FirmwareDownloadCOM
{
    partial class MainForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.buttonFWD = new System.Windows.Forms.Button();
            this.comboBoxPorts = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonFileSelect = new System.Windows.Forms.Button();
            this.labelFil = new System.Windows.Forms.Label();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // buttonFWD
            // 
            this.buttonFWD.Enabled = false;
            this.buttonFWD.Location = new System.Drawing.Point(74, 76);
            this.buttonFWD.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.buttonFWD.Name = "buttonFWD";
            this.buttonFWD.Size = new System.Drawing.Size(88, 27);
            this.buttonFWD.TabIndex = 2;
            this.buttonFWD.Text = "Upload";
            this.buttonFWD.Click += new System.EventHandler(this.buttonFWD_Click);
            // 
            // comboBoxPorts
            // 
            this.comboBoxPorts.FormattingEnabled = true;
            this.comboBoxPorts.Location = new System.Drawing.Point(74, 14);
            this.comboBoxPorts.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.comboBoxPorts.Name = "comboBoxPorts";
            this.comboBoxPorts.Size = new System.Drawing.Size(79, 23);
            this.comboBoxPorts.TabIndex = 1;
            this.comboBoxPorts.SelectedIndexChanged += new System.EventHandler(this.comboBoxPorts_SelectedIndexChanged);
            this.comboBoxPorts.Click += new System.EventHandler(this.PortClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 17);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 15);
            this.label1.TabIndex = 3;
            this.label1.Text = "Serialport";
            // 
            // buttonFileSelect
            // 
            this.buttonFileSelect.Enabled = false;
            this.buttonFileSelect.Location = new System.Drawing.Point(74, 43);
            this.buttonFileSelect.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.buttonFileSelect.Name = "buttonFileSelect";
            this.buttonFileSelect.Size = new System.Drawing.Size(88, 27);
            this.buttonFileSelect.TabIndex = 4;
            this.buttonFileSelect.Text = "Select File";
            this.buttonFileSelect.UseVisualStyleBackColor = true;
            this.buttonFileSelect.Click += new System.EventHandler(this.buttonFileSelect_Click);
            // 
            // labelFil
            // 
            this.labelFil.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelFil.Location = new System.Drawing.Point(170, 43);
            this.labelFil.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelFil.Name = "labelFil";
            this.labelFil.Size = new System.Drawing.Size(351, 27);
            this.labelFil.TabIndex = 5;
            // 
            // listBox1
            // 
            this.listBox1.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.ItemHeight = 15;
            this.listBox1.Location = new System.Drawing.Point(74, 109);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(102, 64);
            this.listBox1.TabIndex = 9;
            this.listBox1.TabStop = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(541, 201);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.labelFil);
            this.Controls.Add(this.buttonFileSelect);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxPorts);
            this.Controls.Add(this.buttonFWD);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "MainForm";
            this.Text = "SportFirmwareUpdater";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button buttonFWD;
        private System.Windows.Forms.ComboBox comboBoxPorts;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonFileSelect;
        private System.Windows.Forms.Label labelFil;
        private System.Windows.Forms.ListBox listBox1;
    }
}
