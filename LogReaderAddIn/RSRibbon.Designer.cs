namespace LogReaderAddIn
{
    partial class RSRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public RSRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainTab = this.Factory.CreateRibbonTab();
            this.RSRibbonGroup = this.Factory.CreateRibbonGroup();
            this.btnStart = this.Factory.CreateRibbonButton();
            this.btnConfiguration = this.Factory.CreateRibbonButton();
            this.group1 = this.Factory.CreateRibbonGroup();
            this.btnIssuesMap = this.Factory.CreateRibbonButton();
            this.btnSaveIssuesMap = this.Factory.CreateRibbonButton();
            this.mainTab.SuspendLayout();
            this.RSRibbonGroup.SuspendLayout();
            this.group1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainTab
            // 
            this.mainTab.Groups.Add(this.RSRibbonGroup);
            this.mainTab.Groups.Add(this.group1);
            this.mainTab.Label = "Log Data";
            this.mainTab.Name = "mainTab";
            // 
            // RSRibbonGroup
            // 
            this.RSRibbonGroup.Items.Add(this.btnStart);
            this.RSRibbonGroup.Items.Add(this.btnConfiguration);
            this.RSRibbonGroup.Label = "Log Reader";
            this.RSRibbonGroup.Name = "RSRibbonGroup";
            // 
            // btnStart
            // 
            this.btnStart.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnStart.Label = "Import Log File";
            this.btnStart.Name = "btnStart";
            this.btnStart.ShowImage = true;
            this.btnStart.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnMain_Click);
            // 
            // btnConfiguration
            // 
            this.btnConfiguration.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnConfiguration.Label = "Configuration";
            this.btnConfiguration.Name = "btnConfiguration";
            this.btnConfiguration.ShowImage = true;
            this.btnConfiguration.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnConfiguration_Click);
            // 
            // group1
            // 
            this.group1.Items.Add(this.btnIssuesMap);
            this.group1.Items.Add(this.btnSaveIssuesMap);
            this.group1.Label = "IssuesMap Actions";
            this.group1.Name = "group1";
            // 
            // btnIssuesMap
            // 
            this.btnIssuesMap.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnIssuesMap.Label = "Open IssuesMap";
            this.btnIssuesMap.Name = "btnIssuesMap";
            this.btnIssuesMap.ShowImage = true;
            this.btnIssuesMap.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnIssuesMap_Click);
            // 
            // btnSaveIssuesMap
            // 
            this.btnSaveIssuesMap.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSaveIssuesMap.Label = "Save IssuesMap";
            this.btnSaveIssuesMap.Name = "btnSaveIssuesMap";
            this.btnSaveIssuesMap.ShowImage = true;
            this.btnSaveIssuesMap.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSaveIssuesMap_Click);
            // 
            // RSRibbon
            // 
            this.Name = "RSRibbon";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(this.mainTab);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.RSRibbon_Load);
            this.mainTab.ResumeLayout(false);
            this.mainTab.PerformLayout();
            this.RSRibbonGroup.ResumeLayout(false);
            this.RSRibbonGroup.PerformLayout();
            this.group1.ResumeLayout(false);
            this.group1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonTab mainTab;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup RSRibbonGroup;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup group1;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnStart;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnConfiguration;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnIssuesMap;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSaveIssuesMap;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "15.0.0.0")]
    internal sealed partial class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal RSRibbon RSRibbon
        {
            get
            {
                return this.GetRibbon<RSRibbon>();
            }
        }
    }
}
