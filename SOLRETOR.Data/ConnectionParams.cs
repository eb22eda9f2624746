using System.Collections.Generic;
using SOLRETOR.Data.Enums;

namespace SOLRETOR.Data
{
    /// <summary>
    /// Describes parameters used for creating connection 
    /// </summary>
    public class ConnectionParams
    {
        /// <summary>
        /// Both lookups read this map. The Unknown entry must stay, because GetConnectionTypeName
        /// falls back to it and would throw KeyNotFoundException without it.
        /// </summary>
        private static readonly Dictionary<DBConnectionType, string> connectionTypesMap = new Dictionary<DBConnectionType,string>()
        {
            {DBConnectionType.CSV,"CSV"},
            {DBConnectionType.OLEDB,"OLEDB"},
            {DBConnectionType.Unknown,"Unknown"}                                                                                 
        };
        /// <summary>
        /// Connection string
        /// </summary>
        public string ConnectionString
        {
            get;
            private set;
        }

        /// <summary>
        /// Connection type
        /// </summary>
        public DBConnectionType ConnectionType
        {
            get;
            private set;
        }

        /// <summary>
        /// Nothing is validated here, so a null or empty connection string is stored as given.
        /// </summary>
        public ConnectionParams(string connectionString,DBConnectionType connectionType)
        {
            ConnectionString = connectionString;
            ConnectionType = connectionType;

        }
        /// <summary>
        /// Returns connection type name by type
        /// </summary>
        /// <param name="connectionType">connection type whose name is to be got</param>
        /// <returns>connection type name</returns>
        public static string GetConnectionTypeName(DBConnectionType connectionType)
        {
            if (connectionTypesMap.ContainsKey(connectionType))
            {
                return connectionTypesMap[connectionType];
            }
            else
            {                
                // An enum value that is not listed in the map gets the name "Unknown" instead of
                // an exception.
                return connectionTypesMap[DBConnectionType.Unknown];                
            }
        }
        /// <summary>
        /// Returns connection type by name
        /// </summary>
        /// <param name="connectionTypeName">connection type to be got</param>
        /// <returns>connection type by name</returns>
        public static DBConnectionType GetConnectionType(string connectionTypeName)
        {
            // Names are compared ignoring case, so "csv" and "Csv" both give CSV. An unmatched
            // name gives Unknown, and a null name throws NullReferenceException.
            foreach (var item in connectionTypesMap)
            {
                if (item.Value.ToLower() == connectionTypeName.ToLower())
                {
                    return item.Key;
                }
            }

            return DBConnectionType.Unknown;
        }

    }
}
