/*
 * Connects the add-in's ribbon buttons to their work in Excel: importing a log into a new sheet,
 * editing the configuration stored in the active workbook, and showing and saving the issue map.
 * The issue map is kept as CSV text in a user setting and is edited through a sheet named
 * IssuesMap, which Open must create before Save can read it. Each handler turns any exception into
 * a message box with the shared caption.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace LogReaderAddIn
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// This one value is the issue map's sheet name, table name and title, so Open and Save
        /// find the same sheet.
        /// </summary>
        private const string ISSUES_MAP = "IssuesMap";
        private const string MESSAGE_CAPTION = "Log Reader";

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            Globals.Ribbons.RSRibbon.StartButtonClicked += RSRibbon_StartButtonClicked;
            Globals.Ribbons.RSRibbon.ConfigurationButtonClicked += RSRibbon_ConfigurationButtonClicked;
            Globals.Ribbons.RSRibbon.OpenIssuesButtonClicked += RSRibbon_OpenIssuesButtonClicked;
            Globals.Ribbons.RSRibbon.SaveIssuesButtonClicked += RSRibbon_SaveIssuesButtonClicked;
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Imports the log file of the workbook's configuration into a new worksheet
        /// </summary>
        private void RSRibbon_StartButtonClicked()
        {
            try
            {
                LogReaderConfiguration configuration = DataProcessingHelper.ReadConfigurationFromWorkbook() ?? LogReaderConfiguration.GetDefaultConfiguration();
                LogReaderController controller = new LogReaderController(configuration);
                // An empty raw path means the enriched log is imported directly; otherwise the raw
                // log is imported. The returned message, if any, is shown only after the sheet is
                // filled.
                string message = string.IsNullOrEmpty(configuration.RawLogFilePath) ? controller.ImportEnrichedLog() : controller.ImportRawLog();
                // The configuration is saved before the table is built, so it stays in the
                // workbook even if building or writing the sheet fails afterwards.
                DataProcessingHelper.SaveConfigurationToWorkBook(configuration);

                System.Data.DataTable logTable = controller.BuildLogDataMainTable();
                // The name is made unique first, since Excel rejects a duplicate sheet name.
                string sheetName = GetFreeSheetName(Path.GetFileName(controller.LoadedLogFilePath));
                Worksheet sheet = (Worksheet)Application.ActiveWorkbook.Worksheets.Add();
                sheet.Name = sheetName;
                DataProcessingHelper.FillWorksheetWithData(logTable, sheet, Path.GetFileNameWithoutExtension(controller.LoadedLogFilePath));

                if (!string.IsNullOrEmpty(message))
                    MessageBox.Show(message, MESSAGE_CAPTION);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, MESSAGE_CAPTION);
            }
        }

        /// <summary>
        /// The name cut to the 31 characters of a sheet name, ending in " (2)", " (3)"... while a sheet of the workbook has it
        /// </summary>
        private string GetFreeSheetName(string name)
        {
            string freeName = name.Length > 31 ? name.Substring(0, 31) : name;
            // Example: a 40-character name becomes its first 31 characters. If that is taken, i =
            // 2 gives the 4-character suffix " (2)", so the name is cut to 27 characters and the
            // result is 31 again. A short name such as "run.csv" goes to "run.csv (2)", then
            // "run.csv (3)". Case is ignored, as Excel does for sheet names.
            for (int i = 2; Application.ActiveWorkbook.Worksheets.Cast<Worksheet>().Any(s => string.Equals(s.Name, freeName, StringComparison.OrdinalIgnoreCase)); i++)
            {
                string suffix = " (" + i + ")";
                // Each cut is taken from the original name, not from the last candidate, so
                // suffixes never pile up.
                freeName = (name.Length > 31 - suffix.Length ? name.Substring(0, 31 - suffix.Length) : name) + suffix;
            }
            return freeName;
        }

        /// <summary>
        /// Edits the workbook's configuration in a dialog; OK stores it in the workbook
        /// </summary>
        private void RSRibbon_ConfigurationButtonClicked()
        {
            try
            {
                LogReaderConfiguration configuration = DataProcessingHelper.ReadConfigurationFromWorkbook() ?? LogReaderConfiguration.GetDefaultConfiguration();
                // Cancel leaves the stored configuration unchanged. The dialog's configuration is
                // read before the using block disposes the form.
                using (ConfigurationForm form = new ConfigurationForm(configuration))
                {
                    if (form.ShowDialog() == DialogResult.OK)
                        DataProcessingHelper.SaveConfigurationToWorkBook(form.Configuration);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, MESSAGE_CAPTION);
            }
        }

        /// <summary>
        /// Shows the IssuesMap setting as a table in the IssuesMap sheet, unless that sheet is there already
        /// </summary>
        private void RSRibbon_OpenIssuesButtonClicked()
        {
            try
            {
                // An existing IssuesMap sheet is left as it is, so edits on it are not replaced by
                // the stored setting.
                if (DataProcessingHelper.GetWorksheetByName(ISSUES_MAP) != null)
                    return;

                string outputMsg;
                System.Data.DataTable issuesMap;
                // The setting is CSV text. Wrapping its UTF-8 bytes in a stream lets the
                // stream-based CSV converter parse it.
                using (MemoryStream issueStream = new MemoryStream(Encoding.UTF8.GetBytes(Properties.Settings.Default.IssuesMap)))
                {
                    issuesMap = DataProcessingHelper.ConvertCSVStreamToDataTable(issueStream, ISSUES_MAP, out outputMsg);
                }
                Worksheet sheet = (Worksheet)Application.ActiveWorkbook.Worksheets.Add();
                sheet.Name = ISSUES_MAP;
                DataProcessingHelper.FillWorksheetWithData(issuesMap, sheet, ISSUES_MAP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, MESSAGE_CAPTION);
            }
        }

        /// <summary>
        /// Stores the IssuesMap sheet, as edited, as the IssuesMap setting
        /// </summary>
        private void RSRibbon_SaveIssuesButtonClicked()
        {
            try
            {
                // The sheet's current contents, as edited, replace the whole setting.
                Worksheet sheet = DataProcessingHelper.GetWorksheetByName(ISSUES_MAP);
                if (sheet == null)
                {
                    MessageBox.Show("There is no IssuesMap sheet: open the IssuesMap first.", MESSAGE_CAPTION);
                    return;
                }

                Properties.Settings.Default.IssuesMap = DataProcessingHelper.ConvertDataTableToCSVString(DataProcessingHelper.FillDataTableWithData(sheet));
                // Save persists the changed user setting; without it, the new map lasts only for
                // this session.
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, MESSAGE_CAPTION);
            }
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            // VSTO calls this method to wire Startup and Shutdown, and Startup is where the ribbon
            // handlers are attached.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
