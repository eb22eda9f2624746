/*
 * Shows a configuration in the dialog's controls and reads the edits back as a new configuration.
 * The constructor loads the column names into the four pickers and the user field list, then sets
 * the texts. Configuration builds a fresh object from the controls on each read, and ThisAddIn
 * reads it once the dialog returns OK.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LogReaderAddIn
{
    /// <summary>
    /// Dialog editing a LogReaderConfiguration: the log paths, the drill-down, instrument type and position name columns
    /// and the user fields, chosen among the columns of the last imported log
    /// </summary>
    public partial class ConfigurationForm : Form
    {
        /// <summary>
        /// Private copy of the column names. The getter hands out a further copy, so the caller's
        /// list and the dialog's list never share changes.
        /// </summary>
        private readonly List<string> enrichedLogColumnNames;

        public ConfigurationForm(LogReaderConfiguration configuration)
        {
            InitializeComponent();

            // The List constructor throws ArgumentNullException if the configuration has no column
            // name list.
            enrichedLogColumnNames = new List<string>(configuration.EnrichedLogColumnNames);
            foreach (ComboBox columnBox in new[] { cmbDrillDown1, cmbDrillDown2, cmbInstrumentType, cmbPositionName })
                columnBox.Items.AddRange(enrichedLogColumnNames.ToArray());
            foreach (string columnName in enrichedLogColumnNames)
                clbUserFields.Items.Add(columnName, configuration.UserFields.Contains(columnName));

            txtRawLogFilePath.Text = configuration.RawLogFilePath;
            txtEnrichedLogFilePath.Text = configuration.EnrichedLogFilePath;
            // The items are added before these texts are set, so a saved name equal to a column
            // selects that item. A name that is not among the items stays as plain text.
            cmbDrillDown1.Text = configuration.DrillDown1;
            cmbDrillDown2.Text = configuration.DrillDown2;
            cmbInstrumentType.Text = configuration.InstrumentTypeFieldName;
            cmbPositionName.Text = configuration.PositionNameFieldName;
        }

        /// <summary>
        /// The configuration as the dialog holds it
        /// </summary>
        public LogReaderConfiguration Configuration
        {
            get
            {
                LogReaderConfiguration configuration = new LogReaderConfiguration();
                configuration.RawLogFilePath = txtRawLogFilePath.Text;
                configuration.EnrichedLogFilePath = txtEnrichedLogFilePath.Text;
                configuration.DrillDown1 = cmbDrillDown1.Text;
                configuration.DrillDown2 = cmbDrillDown2.Text;
                configuration.InstrumentTypeFieldName = cmbInstrumentType.Text;
                configuration.PositionNameFieldName = cmbPositionName.Text;
                // Keeps only the ticked names, in list order.
                configuration.UserFields = clbUserFields.CheckedItems.Cast<string>().ToList();
                configuration.EnrichedLogColumnNames = new List<string>(enrichedLogColumnNames);
                return configuration;
            }
        }
    }
}
