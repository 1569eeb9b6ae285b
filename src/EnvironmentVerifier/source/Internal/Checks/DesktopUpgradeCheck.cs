/*
 * Upgrades a per-user folder by bringing the "Version 1.0" folder under the user configuration
 * location to a "Version 2.0" folder beside it. The constructor fixes both paths once, and
 * DoExecute checks which folders exist, then calls copyFiles or moveFiles. If both folders exist,
 * the old contents are copied. If only the old one exists, it is moved. If the old one is absent,
 * nothing is done and the check passes. Each helper logs a details item whether it succeeds or
 * fails, and returns a flag that DoExecute turns into a pass or fail result.
 */
using System;
using System.IO;
using Sage.Environment.Verification.ObjectModel;

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// Desktop upgrade check. Moves or copies the user's common desktop folder
    /// from the version 1.0 location to the version 2.0 location.
    /// </summary>
    [ExecutionContextCondition(ExecutionContext.Desktop | ExecutionContext.Site | ExecutionContext.ThinClient)]
    sealed class DesktopUpgradeCheck : SystemCheck
    {
        /// <summary>
        /// Set only by setupPaths and read by DoExecute, copyFiles and moveFiles.
        /// </summary>
        private string m_oldCommonDesktopFolder;
        private string m_newCommonDesktopFolder;

        /// <summary>
        /// Instantiates a new instance of DesktopUpgradeCheck.
        /// </summary>
        public DesktopUpgradeCheck() : base(Strings.DesktopUpgradeCheckTitle)
        {
            // The paths are resolved when the check object is built, so a later change to
            // UserConfigLocation does not affect this instance.
            setupPaths();
        }

        private void setupPaths()
        {
            // The second argument is relative, so it is appended to the location; for example,
            // C:\Cfg gives C:\Cfg\Common Desktop\Version 1.0.
            m_oldCommonDesktopFolder = Path.Combine(Sage.Configuration.LibraryManager.UserConfigLocation, "Common Desktop\\Version 1.0");
            m_newCommonDesktopFolder = Path.Combine(Sage.Configuration.LibraryManager.UserConfigLocation, "Common Desktop\\Version 2.0");
        }

        private bool moveFiles()
        {
            try
            {
                // Directory.Move fails if the destination already exists, which is why DoExecute
                // calls this only when the new folder is absent.
                Directory.Move(m_oldCommonDesktopFolder, m_newCommonDesktopFolder);
                AddDetailsItem(string.Format(Strings.DesktopUpgradeMovedSuccessful, m_oldCommonDesktopFolder, m_newCommonDesktopFolder));
                return true;
            }
            catch (Exception ex)
            {
                // The exception is recorded rather than rethrown, and the caller sees false and
                // reports a fail result.
                AddDetailsItem(string.Format(Strings.DesktopUpgradeMovedException, m_oldCommonDesktopFolder, m_newCommonDesktopFolder, ex.Message));
                return false;
            }
        }

        private bool copyFiles()
        {
            try
            {
                Sage.IO.PathUtils.CopyDirectory(m_oldCommonDesktopFolder, m_newCommonDesktopFolder, true);
                AddDetailsItem(string.Format(Strings.DesktopUpgradeCopiedSuccessful, m_oldCommonDesktopFolder, m_newCommonDesktopFolder));
                return true;
            }
            catch (Exception ex)
            {
                AddDetailsItem(string.Format(Strings.DesktopUpgradeCopiedException, m_oldCommonDesktopFolder, m_newCommonDesktopFolder, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Execute the check.
        /// </summary>
        protected override ISystemCheckResult DoExecute()
        {
            AddDetailsHeaderItem(Strings.DesktopUpgradeHeaderItem);

            // Both flags are read before branching, and the both-exist case must be tested first,
            // because the next branch tests only oldFolderExists.
            bool oldFolderExists = Directory.Exists(m_oldCommonDesktopFolder);
            bool newFolderExists = Directory.Exists(m_newCommonDesktopFolder);

            if (oldFolderExists && newFolderExists)
            {
                // both folders exist, copy the old contents over the new folder
                AddDetailsItem(string.Format(Strings.DesktopUpgradeCopyFound, m_oldCommonDesktopFolder, m_newCommonDesktopFolder));
                if (copyFiles())
                {
                    return SystemCheckResult.CreatePassResult(this, Strings.DesktopUpgradePassed);
                }

                return SystemCheckResult.CreateFailResult(this, Strings.DesktopUpgradeFailed);
            }

            if (oldFolderExists)
            {
                // only the old folder exists, move it to the new location
                AddDetailsItem(string.Format(Strings.DesktopUpgradeMoveFound, m_oldCommonDesktopFolder));
                if (moveFiles())
                {
                    return SystemCheckResult.CreatePassResult(this, Strings.DesktopUpgradePassed);
                }

                return SystemCheckResult.CreateFailResult(this, Strings.DesktopUpgradeFailed);
            }

            // This is reached when there is no old folder, whether or not the new one exists;
            // there is nothing to upgrade, so the result is a pass.
            AddDetailsItem(string.Format(Strings.DesktopUpgradeNotFound, m_oldCommonDesktopFolder));
            return SystemCheckResult.CreatePassResult(this, Strings.DesktopUpgradePassed);
        }
    }
}
