using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRETOR.Data
{
    /// <summary>
    /// Helps to compile RMLSchema Position Name with Postition Type (because position type id was not used in mapping earlier)
    /// </summary>
    public class PostionTypeProxy
    {
        private static PostionTypeProxy instance = null; 
        private static readonly object padlock = new object();
        Dictionary<int, string> positionTypeDic;
        /// <summary>
        /// Provides access to singleton instance
        /// </summary>
        public static PostionTypeProxy Instance
        {
            // Locks on every access, so concurrent first calls create a single instance.
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new PostionTypeProxy();
                    }
                    return instance;
                }
            }
        }
        private PostionTypeProxy()
        {
            positionTypeDic = new Dictionary<int, string>();
        }
        /// <summary>
        /// Fills local position type dictionary with values from existed RMLSchemaConfiguration
        /// </summary>
        /// <param name="itemList"> RMLSchemaConfiguration NameMappingItemList</param>
        public void FillWithRMLSchemaConfiguration(IEnumerable<RMLPositionNameMappingItem> itemList)
        {
            // Rules: an ID already stored under another name throws, and a name already stored
            // under another ID throws; repeating the same pair is accepted. With {3:"Pump"}, both
            // (3,"Valve") and (4,"Pump") throw. Entries accumulate across calls, and items before
            // a throwing one stay stored.
            foreach (var item in itemList)
            {
                if (positionTypeDic.Keys.Contains(item.PositionTypeID))
                {
                    if (positionTypeDic[item.PositionTypeID] != item.PositionTypeName)
                    {
                        throw new Exception(String.Format("Error. ID {0}({1}) is duplicated.", item.PositionTypeID, item.PositionTypeName));
                    }
                }
                if (positionTypeDic.Values.Contains(item.PositionTypeName))
                {
                    int id = GetPostionIDByName(item.PositionTypeName);
                    if (id != item.PositionTypeID)
                    {                        
                            throw new Exception(String.Format("Error. Name {0}({1}) is duplicated.", item.PositionTypeName, item.PositionTypeID));                        
                    }
                }
                // Reached only for a new or identical pair, which keeps IDs and names one-to-one.
                positionTypeDic[item.PositionTypeID] = item.PositionTypeName;
            }
        }

        /// <summary>
        /// Returns position type (type name) by id
        /// </summary>
        /// <param name="value">position type id</param>
        /// <returns>position type name</returns>        
        public PositionType GetPostionTypeByID(int value)
        {
            string postionName = GetPostionNameByID(value);
            // Unknown IDs come back as string.Empty, so both they and IDs mapped to an empty name
            // give null.
            if (string.IsNullOrEmpty(postionName))
            {
                return null;
            }
            return new PositionType(postionName, value);
        }

        /// <summary>
        /// Returns position type by name
        /// </summary>
        /// <param name="value">position type name</param>
        /// <returns>position type (id)</returns>
        public PositionType GetPostionTypeByName(string name)
        {
            int typeID = GetPostionIDByName(name);
            // -1 marks a name that is not stored.
            if (typeID == -1)
            {
                return null;
            }
            return new PositionType(name, typeID);
        }
        private int GetPostionIDByName(string name)
        {
            if (!positionTypeDic.Values.Contains(name))
            {
                return -1;
            }
            // Names are unique after filling, so First finds the only entry.
            var item = positionTypeDic.Where(e => e.Value == name).First();
            return item.Key;
        }

        private string GetPostionNameByID(int id)
        {
            if (!positionTypeDic.Keys.Contains(id))
            {
                return string.Empty;
            }
            return positionTypeDic[id];
        }
    }

}
