using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.Environment.Verification.Tests
{
    /// <summary>
    /// Points Mono's registry and event log, unixODBC, the user's config folder and the stand-in
    /// Pervasive engine's data at a temporary folder, and empties them before each test.
    /// </summary>
    internal static class TestEnvironment
    {
        /// <summary>
        /// A new GUID per process keeps runs apart. Reset clears folders below Root but never Root
        /// itself.
        /// </summary>
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "EnvironmentVerifier.Tests." + Guid.NewGuid().ToString("N"));
        internal static readonly string EngineFolder = Path.Combine(Root, "engine");
        internal static readonly string EngineData = Path.Combine(EngineFolder, "engine.dat");
        internal static readonly string OdbcSystemFolder = Path.Combine(Root, "odbcsys");
        internal static readonly string OdbcUserIni = Path.Combine(Root, "odbc.ini");

        static TestEnvironment()
        {
            // Set before the first registry or ODBC call: Mono and unixODBC keep these for the process.
            System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            // The "local:" prefix keeps event log entries as files under Root.
            System.Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "eventlog"));
            System.Environment.SetEnvironmentVariable("ODBCSYSINI", OdbcSystemFolder);
            System.Environment.SetEnvironmentVariable("ODBCINI", OdbcUserIni);
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            System.Environment.SetEnvironmentVariable("PVSW_ENGINE_DATA", EngineData);
        }

        internal static void Reset()
        {
            // Passing false makes a missing key a no-op, so Reset also works before anything was
            // created.
            foreach (string key in new[] { @"Software\Pervasive Software", @"Software\Solvinor", "SYSTEM" })
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }

            // The registry folder is not deleted. Its contents are cleared through the keys above
            // instead.
            foreach (string folder in new[] { "eventlog", "config", "engine", "odbcsys" })
            {
                if (Directory.Exists(Path.Combine(Root, folder)))
                {
                    Directory.Delete(Path.Combine(Root, folder), true);
                }
            }

            // File.Delete does not throw when the file is absent.
            File.Delete(OdbcUserIni);
            Directory.CreateDirectory(OdbcSystemFolder);
            // File.Copy would throw on an existing target, which is why odbcsys is deleted first.
            // Every test starts from the odbcinst.ini shipped beside the test assembly.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "odbcinst.ini"), Path.Combine(OdbcSystemFolder, "odbcinst.ini"));
        }

        /// <summary>
        /// Lays down a stand-in engine of the type and version with stubs/pervasive/install-engine.sh.
        /// </summary>
        internal static void InstallEngine(string engineType, string version)
        {
            // EngineFolder is quoted because the temp path may contain spaces. The script path is
            // relative to the working directory set below.
            ProcessStartInfo startInfo = new ProcessStartInfo("sh", string.Format("pervasive/install-engine.sh {0} {1} \"{2}\"", engineType, version, EngineFolder));
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            using (Process install = Process.Start(startInfo))
            {
                install.WaitForExit();
                // A failing install script stops the test here instead of surfacing later as a
                // confusing check failure.
                Assert.Equal(0, install.ExitCode);
            }
        }

        internal static void EditEngineData(string oldText, string newText)
        {
            string data = File.ReadAllText(EngineData);
            // Asserting the old text first makes a mistyped edit fail loudly rather than Replace
            // silently changing nothing. Replace changes every occurrence.
            Assert.Contains(oldText, data);
            File.WriteAllText(EngineData, data.Replace(oldText, newText));
        }

        /// <summary>
        /// Runs the program's start and gives its exit code and what it printed.
        /// </summary>
        internal static int RunProgram(out string output, params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                return Program.Main(args);
            }
            finally
            {
                // Restored in finally so a throwing Main cannot leave later tests writing into
                // this StringWriter.
                Console.SetOut(console);
                output = writer.ToString();
            }
        }
    }
}
