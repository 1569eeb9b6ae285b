using System;
using System.IO;

namespace Sage.Configuration
{
    /// <summary>
    /// Locations of the Sage libraries' configuration.
    /// </summary>
    public static class LibraryManager
    {
        /// <summary>
        /// Gets the folder that holds the current user's Sage configuration.
        /// </summary>
        public static string UserConfigLocation
        {
            get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Sage"); }
        }
    }

    /// <summary>
    /// Paths of the files that the Sage products share.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// Gets the path of an item in the Sage shared folder.
        /// </summary>
        /// <param name="name">The item's file name.</param>
        public static string SharedFolderItem(string name)
        {
            return Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Sage"), name);
        }
    }
}
