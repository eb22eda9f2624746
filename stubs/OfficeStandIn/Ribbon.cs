// Stands in for the VSTO ribbon (Microsoft.Office.Tools.Ribbon), part of the host program, which cannot run here:
// a plain in-memory stand-in holding only the members that the add-in and ExcelHost call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
    }

    public class RibbonUIEventArgs : EventArgs
    {
    }

    /// <summary>
    /// What every ribbon part has: a name and the layout calls of the designer code (nothing to lay out in memory)
    /// </summary>
    public class RibbonComponent : Component
    {
        public string Name { get; set; }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    /// <summary>
    /// A ribbon; it joins the ribbons of the factory it is built on
    /// </summary>
    public class RibbonBase : RibbonComponent
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            Tabs = new List<RibbonTab>();
            factory.Ribbons.Add(this);
        }

        public event RibbonUIEventHandler Load;

        public RibbonFactory Factory { get; private set; }

        public IList<RibbonTab> Tabs { get; private set; }

        public string RibbonType { get; set; }

        internal void OnLoad()
        {
            if (Load != null)
                Load(this, new RibbonUIEventArgs());
        }
    }

    public class RibbonTab : RibbonComponent
    {
        internal RibbonTab()
        {
            Groups = new List<RibbonGroup>();
        }

        public IList<RibbonGroup> Groups { get; private set; }

        public string Label { get; set; }
    }

    public class RibbonGroup : RibbonComponent
    {
        internal RibbonGroup()
        {
            Items = new List<RibbonButton>();
        }

        public IList<RibbonButton> Items { get; private set; }

        public string Label { get; set; }
    }

    public class RibbonButton : RibbonComponent
    {
        internal RibbonButton()
        {
        }

        public event RibbonControlEventHandler Click;

        public Core.RibbonControlSize ControlSize { get; set; }

        public string Label { get; set; }

        public bool ShowImage { get; set; }

        /// <summary>
        /// Click is raised whatever the button's state. Unlike the VSTO RibbonButton, this stub has
        /// no Enabled or Visible, so a press is never refused.
        /// </summary>
        internal void PerformClick()
        {
            if (Click != null)
                Click(this, new RibbonControlEventArgs());
        }
    }

    public class RibbonFactory
    {
        internal RibbonFactory()
        {
            Ribbons = new List<RibbonBase>();
        }

        internal List<RibbonBase> Ribbons { get; private set; }

        public RibbonTab CreateRibbonTab()
        {
            return new RibbonTab();
        }

        public RibbonGroup CreateRibbonGroup()
        {
            return new RibbonGroup();
        }

        public RibbonButton CreateRibbonButton()
        {
            return new RibbonButton();
        }

        /// <summary>
        /// The host presses the button with this label on the ribbons built on this factory: its Click is raised
        /// </summary>
        public void PressButton(string label)
        {
            RibbonButton button = Ribbons.SelectMany(r => r.Tabs).SelectMany(t => t.Groups).SelectMany(g => g.Items).FirstOrDefault(b => b.Label == label);
            if (button == null)
                throw new ArgumentException("No ribbon button is labelled " + label);
            button.PerformClick();
        }
    }

    public class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            this.factory = factory;
        }

        protected T GetRibbon<T>() where T : RibbonBase
        {
            return factory.Ribbons.OfType<T>().FirstOrDefault();
        }
    }
}
