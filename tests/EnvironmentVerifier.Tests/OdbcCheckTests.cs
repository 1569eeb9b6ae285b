/*
 * Tests the ODBC check against unixODBC files under the test root. Reset deletes the user odbc.ini
 * and copies in a driver list, so the first run has to create the data source. An empty driver
 * list makes creation fail.
 */
using System;
using System.IO;
using Sage.Environment.Verification.Internal;
using Sage.Environment.Verification.ObjectModel;
using Xunit;

namespace Sage.Environment.Verification.Tests
{
    public class OdbcCheckTests
    {
        public OdbcCheckTests()
        {
            TestEnvironment.Reset();
        }

        [Fact]
        public void CreatesTheMissingDataSourceThenFindsIt()
        {
            // The first run creates the data source and writes its section and the MaxColSupport
            // setting into the user ini.
            OdbcCheck check = new OdbcCheck();
            Assert.Equal(SystemCheckResultCode.Pass, check.Execute().ResultCode);
            Assert.Contains("Created 'Solvinor Data' ODBC Data Source.", check.Details);
            string userIni = File.ReadAllText(TestEnvironment.OdbcUserIni);
            Assert.Contains("[Solvinor Data Source]", userIni);
            Assert.Contains("MaxColSupport=1500", userIni);

            // A second check in the same process finds the data source that the first run wrote
            // and reports it as found.
            OdbcCheck again = new OdbcCheck();
            Assert.Equal(SystemCheckResultCode.Pass, again.Execute().ResultCode);
            Assert.Contains("'Solvinor Data' ODBC Data Source found.", again.Details);
        }

        [Fact]
        public void FailsWithTheInstallerErrorWhenNoDriverIsRegistered()
        {
            // Emptying odbcinst.ini leaves no driver registered, so creation fails. The check then
            // fails with the not-found message and puts the installer's error text in its details.
            File.WriteAllText(Path.Combine(TestEnvironment.OdbcSystemFolder, "odbcinst.ini"), string.Empty);
            OdbcCheck check = new OdbcCheck();

            ISystemCheckResult result = check.Execute();

            Assert.Equal(SystemCheckResultCode.Fail, result.ResultCode);
            Assert.Equal(Strings.OdbcDsnNotFound, result.Message);
            Assert.Contains("General installer error", check.Details);
        }
    }
}
