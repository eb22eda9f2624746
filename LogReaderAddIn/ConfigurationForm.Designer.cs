namespace LogReaderAddIn
{
    partial class ConfigurationForm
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
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.lblRawLogFilePath = new System.Windows.Forms.Label();
            this.txtRawLogFilePath = new System.Windows.Forms.TextBox();
            this.lblEnrichedLogFilePath = new System.Windows.Forms.Label();
            this.txtEnrichedLogFilePath = new System.Windows.Forms.TextBox();
            this.lblDrillDown1 = new System.Windows.Forms.Label();
            this.cmbDrillDown1 = new System.Windows.Forms.ComboBox();
            this.lblDrillDown2 = new System.Windows.Forms.Label();
            this.cmbDrillDown2 = new System.Windows.Forms.ComboBox();
            this.lblInstrumentType = new System.Windows.Forms.Label();
            this.cmbInstrumentType = new System.Windows.Forms.ComboBox();
            this.lblPositionName = new System.Windows.Forms.Label();
            this.cmbPositionName = new System.Windows.Forms.ComboBox();
            this.lblUserFields = new System.Windows.Forms.Label();
            this.clbUserFields = new System.Windows.Forms.CheckedListBox();
            this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 2;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.lblRawLogFilePath, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.txtRawLogFilePath, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.lblEnrichedLogFilePath, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.txtEnrichedLogFilePath, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.lblDrillDown1, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.cmbDrillDown1, 1, 2);
            this.tableLayoutPanel.Controls.Add(this.lblDrillDown2, 0, 3);
            this.tableLayoutPanel.Controls.Add(this.cmbDrillDown2, 1, 3);
            this.tableLayoutPanel.Controls.Add(this.lblInstrumentType, 0, 4);
            this.tableLayoutPanel.Controls.Add(this.cmbInstrumentType, 1, 4);
            this.tableLayoutPanel.Controls.Add(this.lblPositionName, 0, 5);
            this.tableLayoutPanel.Controls.Add(this.cmbPositionName, 1, 5);
            this.tableLayoutPanel.Controls.Add(this.lblUserFields, 0, 6);
            this.tableLayoutPanel.Controls.Add(this.clbUserFields, 1, 6);
            this.tableLayoutPanel.Controls.Add(this.buttonPanel, 1, 7);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.Padding = new System.Windows.Forms.Padding(6);
            this.tableLayoutPanel.RowCount = 8;
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // lblRawLogFilePath
            // 
            this.lblRawLogFilePath.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblRawLogFilePath.AutoSize = true;
            this.lblRawLogFilePath.Name = "lblRawLogFilePath";
            this.lblRawLogFilePath.Text = "Raw log file (.csv RM3, .xml RML4)";
            // 
            // txtRawLogFilePath
            // 
            this.txtRawLogFilePath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtRawLogFilePath.Name = "txtRawLogFilePath";
            this.txtRawLogFilePath.TabIndex = 0;
            // 
            // lblEnrichedLogFilePath
            // 
            this.lblEnrichedLogFilePath.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblEnrichedLogFilePath.AutoSize = true;
            this.lblEnrichedLogFilePath.Name = "lblEnrichedLogFilePath";
            this.lblEnrichedLogFilePath.Text = "Enriched log file (.csv)";
            // 
            // txtEnrichedLogFilePath
            // 
            this.txtEnrichedLogFilePath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtEnrichedLogFilePath.Name = "txtEnrichedLogFilePath";
            this.txtEnrichedLogFilePath.TabIndex = 1;
            // 
            // lblDrillDown1
            // 
            this.lblDrillDown1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblDrillDown1.AutoSize = true;
            this.lblDrillDown1.Name = "lblDrillDown1";
            this.lblDrillDown1.Text = "Drill-down 1";
            // 
            // cmbDrillDown1
            // 
            this.cmbDrillDown1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbDrillDown1.Name = "cmbDrillDown1";
            this.cmbDrillDown1.TabIndex = 2;
            // 
            // lblDrillDown2
            // 
            this.lblDrillDown2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblDrillDown2.AutoSize = true;
            this.lblDrillDown2.Name = "lblDrillDown2";
            this.lblDrillDown2.Text = "Drill-down 2";
            // 
            // cmbDrillDown2
            // 
            this.cmbDrillDown2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbDrillDown2.Name = "cmbDrillDown2";
            this.cmbDrillDown2.TabIndex = 3;
            // 
            // lblInstrumentType
            // 
            this.lblInstrumentType.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblInstrumentType.AutoSize = true;
            this.lblInstrumentType.Name = "lblInstrumentType";
            this.lblInstrumentType.Text = "Instrument type column";
            // 
            // cmbInstrumentType
            // 
            this.cmbInstrumentType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbInstrumentType.Name = "cmbInstrumentType";
            this.cmbInstrumentType.TabIndex = 4;
            // 
            // lblPositionName
            // 
            this.lblPositionName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblPositionName.AutoSize = true;
            this.lblPositionName.Name = "lblPositionName";
            this.lblPositionName.Text = "Position name column";
            // 
            // cmbPositionName
            // 
            this.cmbPositionName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbPositionName.Name = "cmbPositionName";
            this.cmbPositionName.TabIndex = 5;
            // 
            // lblUserFields
            // 
            this.lblUserFields.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblUserFields.AutoSize = true;
            this.lblUserFields.Name = "lblUserFields";
            this.lblUserFields.Text = "User fields";
            // 
            // clbUserFields
            // 
            this.clbUserFields.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clbUserFields.Name = "clbUserFields";
            this.clbUserFields.CheckOnClick = true;
            this.clbUserFields.Size = new System.Drawing.Size(360, 120);
            this.clbUserFields.TabIndex = 6;
            // 
            // buttonPanel
            // 
            this.buttonPanel.AutoSize = true;
            this.buttonPanel.Controls.Add(this.btnOK);
            this.buttonPanel.Controls.Add(this.btnCancel);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.TabIndex = 7;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            // 
            // ConfigurationForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(560, 360);
            this.Controls.Add(this.tableLayoutPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Log Reader Configuration";
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Label lblRawLogFilePath;
        private System.Windows.Forms.TextBox txtRawLogFilePath;
        private System.Windows.Forms.Label lblEnrichedLogFilePath;
        private System.Windows.Forms.TextBox txtEnrichedLogFilePath;
        private System.Windows.Forms.Label lblDrillDown1;
        private System.Windows.Forms.ComboBox cmbDrillDown1;
        private System.Windows.Forms.Label lblDrillDown2;
        private System.Windows.Forms.ComboBox cmbDrillDown2;
        private System.Windows.Forms.Label lblInstrumentType;
        private System.Windows.Forms.ComboBox cmbInstrumentType;
        private System.Windows.Forms.Label lblPositionName;
        private System.Windows.Forms.ComboBox cmbPositionName;
        private System.Windows.Forms.Label lblUserFields;
        private System.Windows.Forms.CheckedListBox clbUserFields;
        private System.Windows.Forms.FlowLayoutPanel buttonPanel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
