/*
 * Runs the add-in without Excel. It registers an in-memory Excel Application in a ServiceContainer
 * and loads ThisAddIn, which builds its ribbons on the factory. It then presses buttons by label
 * through that same factory and prints each worksheet as pipe-separated cell text.
 */
using System;
using System.ComponentModel.Design;
using LogReaderAddIn;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;

namespace ExcelHost
{
    /// <summary>
    /// Plays Excel's part for the add-in, on the stand-in: one workbook, ThisAddIn loaded (its Startup raised),
    /// the ribbon buttons whose labels are given on the command line pressed in order, then every worksheet printed
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            Application application = new Application();
            application.Workbooks.Add();

            ServiceContainer services = new ServiceContainer();
            // Registered under its own type, because the add-in asks the service provider for
            // typeof(Application) to reach its host.
            services.AddService(typeof(Application), application);
            // Kept in a variable because ribbons join this factory's RibbonFactory on Load, and
            // PressButton searches only those ribbons.
            ApplicationFactory factory = new ApplicationFactory();
            ThisAddIn addIn = new ThisAddIn(factory, services);
            addIn.Load();

            foreach (string label in args)
            {
                Console.WriteLine("Pressing " + label);
                try
                {
                    factory.GetRibbonFactory().PressButton(label);
                }
                catch (ArgumentException ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    return 1;
                }
            }

            foreach (Worksheet sheet in application.ActiveWorkbook.Worksheets)
            {
                Console.WriteLine("[" + sheet.Name + "]");
                // Indexes count from the used range's top-left cell, so a sheet filled from B2
                // prints from B2; an empty sheet prints one empty line for A1.
                Range usedRange = sheet.UsedRange;
                for (int row = 1; row <= usedRange.Rows.Count; row++)
                {
                    string[] texts = new string[usedRange.Columns.Count];
                    for (int column = 1; column <= texts.Length; column++)
                        texts[column - 1] = usedRange[row, column].Text.ToString();
                    Console.WriteLine(string.Join(" | ", texts));
                }
            }

            addIn.Unload();
            return 0;
        }
    }
}
