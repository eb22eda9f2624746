using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;


namespace SOLRETOR.Data
{

    /// <summary>
    /// Defines mapping for position names from RML Schema and visually displayed position names
    /// </summary>
    [XmlRoot("RMLPositionNameMappingItem")]
    public class RMLPositionNameMappingItem
    {
        /// <summary>
        /// Position name from RML Schema (e.g. SomeRMLPositionName)
        /// </summary>
        [Category("Item Settings")]
        [Description("PositionNameFromRMLSchema")]
        [XmlAttribute("PositionNameFromRMLSchema")]
        public string ItemNameFromRMLSchema
        {
            get;
            set;
        }
        /// <summary>
        /// XmlAttribute names are what is stored, and several differ from the property names;
        /// renaming a property keeps files readable, changing an attribute name does not.
        /// </summary>
        [XmlAttribute("InternalPositionType")]
        [Category("Item Settings")]
        [Description("InternalPositionType")]
        public string PositionTypeName
        {
            get;
            set;
        }
        /// <summary>
        /// Position type id
        /// </summary>
        [Description("InternalPositionID")]
        [XmlAttribute("InternalPositionID")]
        [Category("Item Settings")]
        public int PositionTypeID
        {
            get;
            set;
        }

        /// <summary>
        /// Name to be displayed instead of SchemaName (e.g. Some RML Position Name)
        /// </summary>
        [Category("Item Settings")]
        [Description("DisplayedPositionName")]
        [XmlAttribute("DisplayedPositionName")]
        public string DisplayedPositionName
        {
            get;
            set;
        }

        /// <summary>
        /// Position name to be used during xslt transformation (e.g. => RMLGroup, Left Form, Store Data etc)
        /// </summary>
        [Description("OutputPositionName")]
        [Category("Item Settings")]
        [XmlAttribute("OutputPositionName")]
        public string OutputPositionName
        {
            get;
            set;
        }

        /// <summary>
        /// Position name is used in RML Tree
        /// If position disabled interator wont use it
        /// </summary>
        [XmlAttribute("Enabled")]
        [Category("Item Settings")]
        [Description("IsEnabled")]
        public bool Enabled
        {
            get;
            set;
        }
        [XmlAttribute("TechnicalNotesLink")]
        [Description("TechnicalNotesLink")]
        [Category("Item Settings")]
        /// <summary>
        /// Link to Technical Notes Web Page
        /// </summary>
        public string TechnicalNotesLink
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Defines RML Schema mapping configuration
    /// </summary>
    [XmlRoot("RMLSchemaConfiguration")]
    public class RMLSchemaConfiguration
    {

        /// <summary>
        /// List of all RMLPositionNameMappingItem that contains mapping rules form SchemaName (SomeRMLPositionName) to DisplayedName (Some RML Position Name)override
        /// </summary>
        [XmlArray("RMLPositionsMapping")]
        public List<RMLPositionNameMappingItem> NameMappingItemList
        {
            get; 
            private set;
        }
        public RMLSchemaConfiguration()
        {
            // Created here so the list is never null; with the private setter, items are added to
            // this instance rather than the list being replaced.
            NameMappingItemList = new List<RMLPositionNameMappingItem>();
        }

        /// <summary>
        /// Gets position name in the RMLSchemaConfiguration by given position type
        /// </summary>
        /// <param name="positionType"></param>
        /// <returns>position name in the RMLSchemaConfiguration</returns>
        public string GetPositionName(PositionType positionType)
        {
            // Shared by all lookups below: a null type or no item matching both TypeName and
            // TypeID gives string.Empty, and with several matches the first in list order wins. A
            // matching item whose field is null still returns null.
            var items = GetMappingItemByPostionType(positionType);
            if (items.Count() == 0)
            {
                return string.Empty;
            }
            return items.First().ItemNameFromRMLSchema;
        }
        /// <summary>
        /// Gets output position name in the RMLSchemaConfiguration by given position type
        /// </summary>
        /// <param name="positionType"></param>
        /// <returns>output position name in the RMLSchemaConfiguration</returns>
        public string GetOutputPositionName(PositionType positionType)
        {
            var items = GetMappingItemByPostionType(positionType);
            if (items.Count() == 0)
            {
                return string.Empty;
            }
            return items.First().OutputPositionName;
        }

        /// <summary>
        /// Gets technical notes link in the RMLSchemaConfiguration by given position type
        /// </summary>
        /// <param name="positionType"></param>
        /// <returns>technical notes link</returns>
        public string GetTechnicalNotesLink(PositionType positionType)
        {
            var items = GetMappingItemByPostionType(positionType);
            if (items.Count() == 0)
            {
                return string.Empty;
            }
            return items.First().TechnicalNotesLink;
        }

        /// <summary>
        /// Get internal output position name (Schema.PositionType) in the RMLSchemaConfiguration by given position type
        /// </summary>
        /// <param name="positionType"></param>
        /// <returns>internal position name (Schema.PositionType)</returns>
        public string GetInternalOutputPositionName(PositionType positionType)
        {
            var items = GetMappingItemByPostionType(positionType);
            if (items.Count() == 0)
            {
                return string.Empty;
            }
            return items.First().PositionTypeName;
        }

        /// <summary>
        /// Gets Position Name in the RMLSchemaConfiguration by given position type
        /// </summary>
        /// <param name="positionType"></param>
        /// <returns>position name in the RMLSchemaConfiguration</returns>
        public string GetPositionDisplayName(PositionType positionType)
        {
            var items = GetMappingItemByPostionType(positionType);
            if (items.Count() == 0)
            {
                return string.Empty;
            }
            return items.First().DisplayedPositionName;
        }

        /// <summary>
        /// Returns Available enabled positions
        /// </summary>
        /// <returns>Available enabled positions</returns>
        public List<RMLPositionNameMappingItem> GetAvailablePositions() 
        {
            var allItems = NameMappingItemList;
            var disabledItems = allItems.Where(item => !item.Enabled);
            // Except compares items by reference and also drops repeats, so an item listed twice
            // appears once; order follows NameMappingItemList.
            var enabledItems = allItems.Except(disabledItems);
            return enabledItems.ToList();
        }
        
        /// <summary>
        /// Returns alphabetically sorted list of available enabled postions
        /// </summary>
        /// <returns>alphabetically sorted list of available enabled postions</returns>
        public List<RMLPositionNameMappingItem> GetAvailablePositionsAlphabetically()
        {
            var availablePositions = GetAvailablePositions();
            // Sorts the new list from GetAvailablePositions, so NameMappingItemList keeps its
            // order. CompareTo is culture-sensitive, a null DisplayedPositionName on the left
            // throws NullReferenceException, and items with equal names may change places.
            availablePositions.Sort(delegate(RMLPositionNameMappingItem x, RMLPositionNameMappingItem y)
            {
                return x.DisplayedPositionName.CompareTo(y.DisplayedPositionName);
            });
            return availablePositions;
        }

        /// <summary>
        /// The query is deferred and runs again for each Count and First call.
        /// </summary>
        private IEnumerable<RMLPositionNameMappingItem> GetMappingItemByPostionType(PositionType positionType)
        {
            if (positionType == null)
            {
                return new List<RMLPositionNameMappingItem>();
            }
            // Both name and ID must match; an item with the right ID but another name is not
            // found.
            return from position in NameMappingItemList
                   where position.PositionTypeName == positionType.TypeName && position.PositionTypeID == positionType.TypeID
                   select position;
        }

    }
}
