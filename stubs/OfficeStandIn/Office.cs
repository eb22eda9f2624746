// Stands in for Office (Microsoft.Office.Core), part of the host program, which cannot run here:
// a plain in-memory stand-in holding only the members that the add-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public enum RibbonControlSize
    {
        RibbonControlSizeRegular = 0,
        RibbonControlSizeLarge = 1
    }

    /// <summary>
    /// The custom XML parts stored in a workbook, or those of them that SelectByNamespace found
    /// </summary>
    public class CustomXMLParts
    {
        private readonly List<CustomXMLPart> store;
        private readonly List<CustomXMLPart> parts;

        internal CustomXMLParts()
        {
            store = new List<CustomXMLPart>();
            parts = store;
        }

        private CustomXMLParts(List<CustomXMLPart> store, List<CustomXMLPart> parts)
        {
            this.store = store;
            this.parts = parts;
        }

        public int Count
        {
            get { return parts.Count; }
        }

        /// <summary>
        /// The part at a 1-based index
        /// </summary>
        public CustomXMLPart this[object Index]
        {
            get { return parts[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>
        /// The stored parts whose root element is in this namespace
        /// </summary>
        public CustomXMLParts SelectByNamespace(string NamespaceURI)
        {
            return new CustomXMLParts(store, store.Where(p => p.NamespaceURI == NamespaceURI).ToList());
        }

        /// <summary>
        /// Stores the XML as given
        /// </summary>
        public CustomXMLPart Add(string XML)
        {
            CustomXMLPart part = new CustomXMLPart(store, XML);
            store.Add(part);
            return part;
        }
    }

    public class CustomXMLPart
    {
        private readonly List<CustomXMLPart> store;

        internal CustomXMLPart(List<CustomXMLPart> store, string xml)
        {
            this.store = store;
            NamespaceURI = XDocument.Parse(xml).Root.Name.NamespaceName;
            XML = xml;
        }

        internal string NamespaceURI { get; private set; }

        public string XML { get; private set; }

        public void Delete()
        {
            store.Remove(this);
        }
    }
}
