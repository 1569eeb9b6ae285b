/*
 * Tests two desktop checks against folders and registry keys that TestEnvironment.Reset clears
 * first. The upgrade check carries a version 1.0 desktop folder under the user config location to
 * the version 2.0 path. It moves the folder when the new one is missing and copies over the new
 * one when it exists. The registry check lists the values under its key and the key's subkeys,
 * leaving out two subkeys.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Sage.Configuration;
using Sage.Environment.Verification.Internal;
using Sage.Environment.Verification.ObjectModel;
using Xunit;

namespace Sage.Environment.Verification.Tests
{
    public class DesktopAndRegistryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Reset runs before every test and no
        /// registry key or folder is left over from another test.
        /// </summary>
        public DesktopAndRegistryTests()
        {
            TestEnvironment.Reset();
        }

        [Fact]
        public void DesktopUpgradeCheck_MovesTheOldFolderAloneAndCopiesItOverANewOne()
        {
            string oldFolder = Path.Combine(LibraryManager.UserConfigLocation, "Common Desktop\\Version 1.0");
            string newFolder = Path.Combine(LibraryManager.UserConfigLocation, "Common Desktop\\Version 2.0");
            // The file sits in a nested Layouts folder, so passing proves that subfolders travel
            // with the move and the copy.
            Directory.CreateDirectory(Path.Combine(oldFolder, "Layouts"));
            File.WriteAllText(Path.Combine(Path.Combine(oldFolder, "Layouts"), "desk.xml"), "first");

            DesktopUpgradeCheck move = new DesktopUpgradeCheck();
            // No version 2.0 folder exists yet, so this first run takes the move path and reports
            // the moved message.
            Assert.Equal(SystemCheckResultCode.Pass, move.Execute().ResultCode);
            Assert.False(Directory.Exists(oldFolder));
            Assert.Equal("first", File.ReadAllText(Path.Combine(Path.Combine(newFolder, "Layouts"), "desk.xml")));
            Assert.Contains(string.Format(Strings.DesktopUpgradeMovedSuccessful, oldFolder, newFolder), move.Details);

            // The old folder is rebuilt with different content while the new folder, made by the
            // first run, still exists, which sends the second run down the copy path.
            Directory.CreateDirectory(Path.Combine(oldFolder, "Layouts"));
            File.WriteAllText(Path.Combine(Path.Combine(oldFolder, "Layouts"), "desk.xml"), "second");
            DesktopUpgradeCheck copy = new DesktopUpgradeCheck();
            Assert.Equal(SystemCheckResultCode.Pass, copy.Execute().ResultCode);
            // Reading "second" shows that files already in the new folder are overwritten.
            Assert.Equal("second", File.ReadAllText(Path.Combine(Path.Combine(newFolder, "Layouts"), "desk.xml")));
            Assert.Contains(string.Format(Strings.DesktopUpgradeCopiedSuccessful, oldFolder, newFolder), copy.Details);
        }

        [Fact]
        public void SolvinorRegistryCheck_ReportsEveryValueButControlBarAndWindowPlacement()
        {
            using (RegistryKey solvinor = Registry.LocalMachine.CreateSubKey(Constants.SolvinorRegistryKey))
            {
                // The value with the empty name is the key's default, which the check reports as
                // "(Default)".
                solvinor.SetValue(string.Empty, "Solvinor Office");
                using (RegistryKey options = solvinor.CreateSubKey("Options"))
                {
                    // One binary, one multi-string and one number value, so each output format is
                    // checked: bytes in hex separated by spaces, strings joined by commas, numbers
                    // in decimal.
                    options.SetValue("Colours", new byte[] { 0x0F, 0xA0 });
                    options.SetValue("Recent", new[] { "one", "two" });
                    options.SetValue("Width", 640);
                }

                // Only these two subkeys hold a "Hidden" value, so its absence from the details
                // shows that both subkeys are skipped, while the Options values show that other
                // subkeys are read.
                solvinor.CreateSubKey("ControlBar-Bar0").SetValue("Hidden", 1);
                solvinor.CreateSubKey("WindowPlacement").SetValue("Hidden", 1);
            }

            SolvinorRegistryCheck check = new SolvinorRegistryCheck();

            Assert.Equal(SystemCheckResultCode.Pass, check.Execute().ResultCode);
            Assert.Contains("(Default) = Solvinor Office", check.Details);
            Assert.Contains("Colours = 0F A0", check.Details);
            Assert.Contains("Recent = one,two", check.Details);
            Assert.Contains("Width = 640", check.Details);
            Assert.DoesNotContain("Hidden = 1", check.Details);
        }
    }
}
