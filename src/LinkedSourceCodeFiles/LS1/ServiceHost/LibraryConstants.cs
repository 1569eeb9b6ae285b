using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Permissions;

namespace Sage.LinkedSourceCodeFiles.LS1.ServiceHost
{
    /// <summary>
    /// Names and paths derived from set "LS1", library "ServiceHost" and version "1.0".
    /// </summary>
    static class LibraryConstants
    {
        /// <summary>
        /// gets the library set Id.
        /// </summary>
        public static string LibrarySetId
        {
            get { return "LS1"; }
        }

        /// <summary>
        /// gets the library name.
        /// </summary>
        public static string LibraryName
        {
            get { return "ServiceHost"; }
        }

        /// <summary>
        /// gets the library version.
        /// </summary>
        public static string LibraryVersion
        {
            get { return "1.0"; }
        }

        /// <summary>
        /// gets the location of the library's application data folder.
        /// </summary>
        /// <param name="sharedConfigLocation">the location of where the library's configuration information is stored.</param>
        /// <returns>the location of the library's application data folder.</returns>
        public static string LibraryApplicationDataFolder(string sharedConfigLocation)
        {
            // For example, "C:\Data" gives "C:\Data\LS1\ServiceHost\1.0".
            return Path.Combine(sharedConfigLocation, VersionSpecificLibraryRelativePath);
        }

        /// <summary>
        /// gets the registry key for the library.
        /// </summary>
        public static string LibraryRegistryKeyName
        {
            get
            {
                const string SageRegistryKeyName = @"SOFTWARE\Sage";

                // Path.Combine joins with a backslash, giving "SOFTWARE\Sage\LS1\ServiceHost\1.0"
                // under whatever hive the caller opens.
                return Path.Combine(SageRegistryKeyName, VersionSpecificLibraryRelativePath);
            }
        }

        /// <summary>
        /// Gets the full assembly name (including the assembly version) for the specified <paramref name="assemblyDisplayName"/>.
        /// </summary>
        /// <param name="assemblyDisplayName">Assembly display name.</param>
        /// <returns>The full assembly name.</returns>
        public static string LibraryAssemblyFullName(string assemblyDisplayName)
        {
            return string.Format(CultureInfo.InvariantCulture, AssemblyFullNameFormat, assemblyDisplayName);
        }

        /// <summary>
        /// gets the library's common files folder within the applications <paramref name="sharedLibrariesLocation"/>
        /// </summary>
        /// <param name="sharedLibrariesLocation">the location the user has installed to.</param>
        /// <returns>the library's common files folder.</returns>
        public static string LibraryCommonFilesFolder(string sharedLibrariesLocation)
        {
            // Uses the folder version "9.8", not LibraryVersion, e.g. "C:\Libs" gives
            // "C:\Libs\LS1\ServiceHost\9.8".
            return Path.Combine(sharedLibrariesLocation, string.Format(CultureInfo.InvariantCulture, "{0}\\{1}\\{2}", LibrarySetId, LibraryName, "9.8"));
        }

        private static string VersionSpecificLibraryRelativePath
        {
            get
            {
                // Shared by the application data folder and the registry key name, so changing it
                // moves both.
                return string.Format(CultureInfo.InvariantCulture, "{0}\\{1}\\{2}", LibrarySetId, LibraryName, LibraryVersion);
            }
        }

        private const string AssemblyFullNameFormat = "{0},Version=9.8.0.0,Culture=neutral,PublicKeyToken=3e78b2cabf12f868";
    }
}
