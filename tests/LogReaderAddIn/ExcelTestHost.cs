using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Threading.Tasks;
using LogReaderAddIn;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.LogReaderAddIn
{
    /// <summary>
    /// Plays Excel's part for the add-in tests as ExcelHost does, on the stand-in: ThisAddIn is loaded once
    /// (its generated Globals take one add-in), each test works in a new active workbook
    /// </summary>
    internal static class ExcelTestHost
    {
        /// <summary>
        /// These are static, so all tests share one application and one add-in. Every workbook a
        /// test adds stays open, and the newest one is the active one.
        /// </summary>
        private static readonly Application application = new Application();
        private static readonly ApplicationFactory factory = new ApplicationFactory();

        static ExcelTestHost()
        {
            // Added before Load, as in ExcelHost, so ActiveWorkbook is never null.
            application.Workbooks.Add();
            ServiceContainer services = new ServiceContainer();
            services.AddService(typeof(Application), application);
            new ThisAddIn(factory, services).Load();
        }

        internal static Workbook NewWorkbook()
        {
            return application.Workbooks.Add();
        }

        /// <summary>
        /// Presses a ribbon button; fails instead of waiting forever should the handler show a (modal) MessageBox
        /// </summary>
        internal static void Press(string label)
        {
            // On timeout the test fails, but the press keeps running on its pool thread.
            Task press = Task.Run(() => factory.GetRibbonFactory().PressButton(label));
            Assert.True(press.Wait(TimeSpan.FromSeconds(60)), label + " did not return: it shows a MessageBox");
        }

        /// <summary>
        /// The text of a row of a sheet in the column headed by this name
        /// </summary>
        internal static string Cell(Worksheet sheet, int row, string columnName)
        {
            // Headers are read from row 1, left to right from column A. The first match wins, and
            // a name not found throws KeyNotFoundException.
            for (int column = 1; column <= sheet.UsedRange.Columns.Count; column++)
            {
                if (sheet.Cells[1, column].Text.ToString() == columnName)
                    return sheet.Cells[row, column].Text.ToString();
            }
            throw new KeyNotFoundException(columnName);
        }

        internal static string DataFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "LogReaderAddIn", name);
        }
    }
}
