using System;
using Microsoft.Win32;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;

namespace Sage.Data.CRE
{
    public class PervasiveEngineStarter
    {
        #region Constants

        private const string pervasiveWGEServiceName = "psqlWGE";
        private const string localMachineSubKey = @"Software\Pervasive Software\Products\Pervasive.SQL Workgroup\InstallInfo";
        private const string installDir = "InstallDir";
        private const string bin = "bin";
        private const string pervasiveProcessName = "w3dbsmgr.exe";
        private const string pervasiveProcessArgs = "-SRDE";
        private const string pervasiveProcessNameWithoutExtension = "w3dbsmgr";

        #endregion

        #region Statics

        /// <summary>
        /// Starts the Pervasive Engine.
        /// </summary>
        /// <param name="restart">Restarts the Pervasive engine if already running.</param>
        public static bool Start(bool restart)
        {
            bool pervasiveServiceRunning = false;
            ServiceController[] serviceControllers = ServiceController.GetServices();

            // first attempt to manage the Pervasive services
            foreach (ServiceController sc in serviceControllers)
            {
                // The name test is case-sensitive. Every matching service is handled, not only the
                // first.
                if (sc.ServiceName.Contains("Pervasive") || sc.ServiceName == pervasiveWGEServiceName)
                {
                    if (restart)
                    {
                        // A service is stopped first only when it is not already stopped, because
                        // ServiceController.Stop throws InvalidOperationException on a stopped
                        // service.
                        if (sc.Status != ServiceControllerStatus.Stopped)
                        {
                            StopService(sc);
                        }
                        StartService(sc);
                    }
                    else
                    {
                        if (sc.Status != ServiceControllerStatus.Running)
                        {
                            StartService(sc);
                        }
                    }

                    // Once any matching service has been handled, the process fallback below is
                    // skipped, even if the engine does not answer yet.
                    pervasiveServiceRunning = true;
                }

                // Every controller is disposed, matched or not.
                sc.Dispose();
            }

            // if there is no Pervasive service, start the w3dbsmgr process directly
            if (!pervasiveServiceRunning)
            {
                Process pervasiveProcess = new Process();
                if (PervasiveProcessRunning(ref pervasiveProcess))
                {
                    if (restart)
                    {
                        pervasiveProcess.Kill();
                        // Waiting for the old process to exit keeps the new one from starting
                        // while the old one is still shutting down.
                        pervasiveProcess.WaitForExit();
                        StartPervasiveProcess(ref pervasiveProcess);
                    }
                }
                else
                {
                    StartPervasiveProcess(ref pervasiveProcess);
                }
            }

            // keep track of whether or not the Pervasive database is up and running
            // check up to 5 times at 1/2 second intervals
            for (int i = 0; i < 5; i++)
            {
                if (Sage.Data.CRE.BTrieve.TryFindEngine())
                {
                    return true;
                }

                System.Threading.Thread.Sleep(500);
            }

            return false;
        }

        /// <summary>
        /// Stops the given service
        /// </summary>
        /// <param name="sc">Service to stop</param>
        private static void StopService(ServiceController sc)
        {
            sc.Stop();
            // WaitForStatus throws System.ServiceProcess.TimeoutException if the status is not
            // reached within 30 s, and that exception is not caught in Start.
            sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
        }

        /// <summary>
        /// Starts the given service
        /// </summary>
        /// <param name="sc">Service to start</param>
        private static void StartService(ServiceController sc)
        {
            sc.Start();
            sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
        }

        /// <summary>
        /// Starts the Pervasive Engine via the w3dbsmgr process.
        /// </summary>
        /// <param name="pervasiveProcess">Pervasive process that was started, or null if not found.</param>
        private static void StartPervasiveProcess(ref Process pervasiveProcess)
        {
            // Without the key nothing is started and pervasiveProcess is left unchanged; the
            // engine poll in Start then decides the result.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(localMachineSubKey, false);
            if (regKey != null)
            {
                // GetValue gives null when InstallDir is absent, and ToString then throws outside
                // the guarded block.
                string installDirValue = regKey.GetValue(installDir).ToString();
                // This gives <InstallDir>\bin\w3dbsmgr.exe.
                string pervasiveProcessFullyQualifiedName = Path.Combine(Path.Combine(installDirValue, bin), pervasiveProcessName);

                regKey.Close();

                // invoke pervasive process
                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo(pervasiveProcessFullyQualifiedName, pervasiveProcessArgs);
                    // Any failure to start is swallowed, and the engine poll in Start reports it.
                    pervasiveProcess = Process.Start(psi);
                }
                catch { }
            }
        }

        /// <summary>
        /// Checks to see if the Pervasive process has been started.
        /// </summary>
        /// <param name="pervasiveProcess">Pervasive process if found, or null if not.</param>
        /// <returns>True if the w3dbsmgr process is or was running, or False if not.</returns>
        private static bool PervasiveProcessRunning(ref Process pervasiveProcess)
        {
            try
            {
                // GetProcessesByName matches names without the ".exe" extension.
                Process[] processList = Process.GetProcessesByName(pervasiveProcessNameWithoutExtension);

                if (processList != null && processList.Length > 0)
                {
                    // Only the first of several instances is returned, so a restart kills only
                    // that one.
                    pervasiveProcess = processList[0];
                    return true;
                }
            }
            catch { }

            return false;
        }

        #endregion
    }
}
