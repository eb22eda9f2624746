/*
 * Re-raises the ribbon buttons' clicks as parameterless events, so subscribers need no Office
 * ribbon types.
 */
using System;
using Microsoft.Office.Tools.Ribbon;

namespace LogReaderAddIn
{
    public partial class RSRibbon
    {
        public event Action StartButtonClicked;

        public event Action ConfigurationButtonClicked;

        public event Action OpenIssuesButtonClicked;

        public event Action SaveIssuesButtonClicked;

        private void RSRibbon_Load(object sender, RibbonUIEventArgs e)
        {
        }

        private void btnMain_Click(object sender, RibbonControlEventArgs e)
        {
            // With no subscriber the event field is null, and the click does nothing.
            if (StartButtonClicked != null)
                StartButtonClicked();
        }

        private void btnIssuesMap_Click(object sender, RibbonControlEventArgs e)
        {
            if (OpenIssuesButtonClicked != null)
                OpenIssuesButtonClicked();
        }

        private void btnSaveIssuesMap_Click(object sender, RibbonControlEventArgs e)
        {
            if (SaveIssuesButtonClicked != null)
                SaveIssuesButtonClicked();
        }

        private void btnConfiguration_Click(object sender, RibbonControlEventArgs e)
        {
            if (ConfigurationButtonClicked != null)
                ConfigurationButtonClicked();
        }
    }
}
