/*
 * Tests the engine version, settings, settings fixer, licence and engine-type checks. Each test
 * lays down an engine with InstallEngine and then breaks it step by step. EditEngineData changes
 * the engine's data file by text replacement and first asserts that the old text is present. For
 * that reason, the edits in one test must stay in this order.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Sage.Environment.Verification.Internal;
using Sage.Environment.Verification.ObjectModel;
using Xunit;

namespace Sage.Environment.Verification.Tests
{
    public class PervasiveTests
    {
        public PervasiveTests()
        {
            TestEnvironment.Reset();
        }

        [Fact]
        public void VersionCheck_PassesFrom9_61_6_0AndNamesBothVersionsBelowIt()
        {
            TestEnvironment.InstallEngine("Workgroup", "9.61.5.9");
            ISystemCheckResult old = new PervasiveVersionCheck().Execute();
            Assert.Equal(SystemCheckResultCode.Fail, old.ResultCode);
            Assert.Equal(string.Format(Strings.PervasiveWorkgroupEngineVersionCheckFailedFormat, "9.61.5.9", "9.61.6.0"), old.Message);

            TestEnvironment.InstallEngine("Workgroup", "9.61.6.0");
            Assert.Equal(SystemCheckResultCode.Pass, new PervasiveVersionCheck().Execute().ResultCode);
        }

        [Fact]
        public void VersionCheck_FailsWithoutAnEngineOrWithoutItsEngineFile()
        {
            // Reset has removed any engine, so the check fails and offers the general reinstall
            // resolution.
            ISystemCheckResult none = new PervasiveVersionCheck().Execute();
            Assert.Equal(SystemCheckResultCode.Fail, none.ResultCode);
            Assert.Equal("Remove and reinstall the Pervasive PSQL Engine.", none.FailureInfo.Resolution);

            // A Server engine with its bin\ntdbsmgr.exe removed is reported as incorrectly
            // installed, and both the message and the resolution name the Server engine.
            TestEnvironment.InstallEngine("Server", "11.30.0.0");
            File.Delete(Path.Combine(Path.Combine(TestEnvironment.EngineFolder, "bin"), "ntdbsmgr.exe"));
            ISystemCheckResult incomplete = new PervasiveVersionCheck().Execute();
            Assert.Equal("Expected Pervasive PSQL Server Engine does not appear to be correctly installed.", incomplete.Message);
            Assert.Equal("Remove and reinstall the Pervasive PSQL Server Engine.", incomplete.FailureInfo.Resolution);
        }

        [Fact]
        public void SettingsCheck_ReportsEverySettingAndFailsOnEachRequiredSettingSetWrongly()
        {
            TestEnvironment.InstallEngine("Workgroup", "11.30.0.0");
            PervasiveSettingsCheck check = new PervasiveSettingsCheck();
            ISystemCheckResult result = check.Execute();
            // A new install has Embedded Spaces set to 0, the wrong value, so that setting is
            // named and the failure carries the settings fixer.
            Assert.Equal(string.Format(Strings.PervasiveSettingIsNotConfiguredCorrectlyFormat, "Embedded Spaces"), result.Message);
            Assert.Equal(typeof(PervasiveEngineSettingsFixer), result.FailureInfo.ProblemFixerInfo.FixerType);
            // The details list every setting with its section, its id and its type, not just the
            // wrong ones.
            Assert.Contains("[Performance Tuning (2)]", check.Details);
            Assert.Contains("Transaction Log Directory (30, String) = C:\\PVSW\\Transaction Logs", check.Details);
            Assert.Contains("Supported Protocols (31, Multiple Selection) = TCP/IP, SPX", check.Details);

            // Correcting Embedded Spaces and breaking Create File Version (4 to 3) moves the
            // failure to Create File Version; each run names the setting that is wrong.
            TestEnvironment.EditEngineData("Embedded Spaces|0", "Embedded Spaces|1");
            TestEnvironment.EditEngineData("Create File Version|4", "Create File Version|3");
            Assert.Equal(string.Format(Strings.PervasiveSettingIsNotConfiguredCorrectlyFormat, "Create File Version"),
                new PervasiveSettingsCheck().Execute().Message);

            TestEnvironment.EditEngineData("Create File Version|3", "Create File Version|4");
            // The data file calls the setting "Memory Usage", but the message uses its display
            // name; 60 is required and 61 fails.
            TestEnvironment.EditEngineData("Memory Usage|60", "Memory Usage|61");
            Assert.Equal(string.Format(Strings.PervasiveSettingIsNotConfiguredCorrectlyFormat, "Max MicroKernel Memory Usage"),
                new PervasiveSettingsCheck().Execute().Message);

            TestEnvironment.EditEngineData("Memory Usage|61", "Memory Usage|60");
            // With all settings restored, the passed message names the engine type.
            Assert.Equal(string.Format(Strings.PervasiveSettingsCheckPassedFormat, "Workgroup"), new PervasiveSettingsCheck().Execute().Message);
        }

        [Fact]
        public void SettingsFixer_WritesTheRequiredValueSoTheNextRunPasses()
        {
            TestEnvironment.InstallEngine("Workgroup", "11.30.0.0");
            ISystemCheckResult result = new PervasiveSettingsCheck().Execute();
            // The fixer succeeds and writes 1 into the Embedded Spaces line of the data file.
            Assert.Equal(ProblemFixerStatus.Succeeded, result.FailureInfo.ProblemFixerInfo.Execute().Status);
            Assert.Contains("setting|1|91|boolean|Embedded Spaces|1", File.ReadAllText(TestEnvironment.EngineData));

            // The fixer selects the "9.5" item, then restarts the engine (which Mono's ServiceController can't do).
            TestEnvironment.EditEngineData("Create File Version|4", "Create File Version|0");
            // The fixer's status is not asserted here; only the value it wrote and the next
            // check's result are.
            new PervasiveSettingsCheck().Execute().FailureInfo.ProblemFixerInfo.Execute();
            Assert.Contains("setting|1|97|single|Create File Version|4|", File.ReadAllText(TestEnvironment.EngineData));
            Assert.Equal(SystemCheckResultCode.Pass, new PervasiveSettingsCheck().Execute().ResultCode);
        }

        [Fact]
        public void LicenseCheck_StartsTheLicenseToolWhenTooFewAndFailsWithoutEngineData()
        {
            TestEnvironment.InstallEngine("Workgroup", "11.30.0.0");
            PervasiveLicenseCheck enough = new PervasiveLicenseCheck();
            // The new Workgroup engine's data holds a usage count of 5, which is enough.
            Assert.Equal(SystemCheckResultCode.Pass, enough.Execute().ResultCode);
            Assert.Contains("Maximum number of licenses for Pervasive PSQL Workgroup Engine is 5.", enough.Details);
            Assert.Contains("Sufficient licenses found for Pervasive PSQL Workgroup Engine.", enough.Details);

            // Lowering the count to 4 makes the check report too few licences, start the licence
            // tool and report licences added.
            TestEnvironment.EditEngineData("usage|0|0|5", "usage|0|0|4");
            PervasiveLicenseCheck tooFew = new PervasiveLicenseCheck();
            tooFew.Execute();
            Assert.Contains("Insufficient licenses found for Pervasive PSQL Workgroup Engine.", tooFew.Details);
            Assert.Contains("Licenses added to Pervasive PSQL Workgroup Engine.", tooFew.Details);

            // Without the data file no session can be opened, and the check fails with the
            // reinstall resolution.
            File.Delete(TestEnvironment.EngineData);
            ISystemCheckResult noEngine = new PervasiveLicenseCheck().Execute();
            Assert.Equal(Strings.UnableToStartDTISession, noEngine.Message);
            Assert.Equal(Strings.ReinstallPervasiveResolution, noEngine.FailureInfo.Resolution);
        }

        [Fact]
        public void EngineType_IsServer64BitOnlyWhereTheServerKeySaysYes()
        {
            TestEnvironment.InstallEngine("Server64Bit", "11.30.0.0");
            PervasiveLicenseCheck check = new PervasiveLicenseCheck();
            check.Execute();
            // A Server64Bit install reports a maximum of 200 licences under that engine name.
            Assert.Contains("Maximum number of licenses for Pervasive PSQL Server64Bit Engine is 200.", check.Details);

            // The key is opened writable so the 64-bit value can be changed to "NO", after which
            // the same engine is reported as a plain Server engine.
            using (RegistryKey engineKey = Registry.LocalMachine.OpenSubKey(Constants.PervasiveServerEngineSubKey, true))
            {
                engineKey.SetValue(Constants.PervasiveServer64BitEngineValue, "NO");
            }

            check = new PervasiveLicenseCheck();
            check.Execute();
            Assert.Contains("Maximum number of licenses for Pervasive PSQL Server Engine is 200.", check.Details);
        }
    }
}
