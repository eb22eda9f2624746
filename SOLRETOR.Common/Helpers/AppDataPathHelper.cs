using System;
using System.IO;

namespace SOLRETOR.Common.Helpers
{
    public static class AppDataPathHelper
    {
        /// <summary>
        /// Puts the given settings path under the common application data folder
        /// </summary>
        /// <param name="settingsPath">Settings path relative to the application data folder</param>
        /// <returns>Full path of the settings</returns>
        public static string AttachCommonAppDataFolderToSettings(string settingsPath)
        {
            // If settingsPath is rooted, Path.Combine returns it as is and the common data folder
            // is not used.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), settingsPath);
        }
    }
}
