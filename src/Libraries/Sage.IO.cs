using System;
using System.IO;

namespace Sage.IO
{
    /// <summary>
    /// File system helpers.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Copies a folder, its files and its subfolders into another folder, which is
        /// created where it is missing.
        /// </summary>
        /// <param name="source">The folder to copy.</param>
        /// <param name="target">The folder to copy into.</param>
        /// <param name="overwrite">Whether files that are already in the target are overwritten.</param>
        public static void CopyDirectory(string source, string target, bool overwrite)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), overwrite);
            }

            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyDirectory(folder, Path.Combine(target, Path.GetFileName(folder)), overwrite);
            }
        }
    }
}
