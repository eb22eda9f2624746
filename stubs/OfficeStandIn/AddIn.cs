// Stands in for the VSTO runtime (Microsoft.Office.Tools), part of the host program, which cannot run here:
// a plain in-memory stand-in holding only what ThisAddIn's generated part and ExcelHost call.
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// An add-in as the VSTO runtime loads it: Initialize, its ribbons, then FinishInitialization, which raises Startup
    /// </summary>
    public class AddInBase : Component
    {
        private readonly IServiceProvider serviceProvider;

        protected AddInBase(Excel.ApplicationFactory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>
        /// The host's object of this type (the Excel Application)
        /// </summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)serviceProvider.GetService(type);
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            if (Startup != null)
                Startup(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            if (Shutdown != null)
                Shutdown(this, EventArgs.Empty);
        }

        /// <summary>
        /// The host loads the add-in: Initialize, every ribbon of the add-in's assembly built and loaded, FinishInitialization
        /// </summary>
        public void Load()
        {
            Initialize();
            foreach (Type type in GetType().Assembly.GetTypes().Where(t => typeof(RibbonBase).IsAssignableFrom(t) && !t.IsAbstract))
                ((RibbonBase)Activator.CreateInstance(type)).OnLoad();
            FinishInitialization();
        }

        /// <summary>
        /// The host unloads the add-in: Shutdown is raised
        /// </summary>
        public void Unload()
        {
            OnShutdown();
        }
    }
}

namespace Microsoft.Office.Tools.Excel
{
    /// <summary>
    /// Gives the add-in the ribbon factory its ribbons are built on
    /// </summary>
    public class ApplicationFactory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory()
        {
            return ribbonFactory;
        }
    }
}
