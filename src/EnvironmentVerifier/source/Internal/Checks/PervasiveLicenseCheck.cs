/*
 * Checks whether the local Pervasive PSQL engine has enough licenses, and runs the engine's
 * license tool to add them when it does not. Each of the three engine-type entry points builds a
 * PervasiveEngine and hands it to CheckEngine. CheckEngine opens a session with PvStart and reads
 * usage into PVMKDEUSAGE through PvGetMkdeUsage. It then compares maxLicenses with the engine's
 * required count. Once PvStart has succeeded, PvStop runs in a finally block. An exception during
 * the license work becomes a fail result carrying a fixer for that engine type, while a failed
 * PvStart throws instead.
 */
using System;
using System.Runtime.InteropServices;
using Sage.Environment.Verification.ObjectModel;

using System.Diagnostics;
using System.IO;
using System.Globalization;

namespace Sage.Environment.Verification.Internal
{
  [ExecutionContextCondition(ExecutionContext.AdvantageInstallationConfigurationWizard |
    ExecutionContext.GlobalMomentumInstallationConfigurationWizard |
    ExecutionContext.MomentumInstallationConfigurationWizard)]
  internal sealed class PervasiveLicenseCheck : PervasiveSystemCheck 
  {
    private const short P_OK = 0;
    private const short P_E_FAIL = 7004;
    /// <summary>
    /// Passed as the connection handle to PvGetMkdeUsage; the value equals uint.MaxValue, with all
    /// 32 bits set.
    /// </summary>
    private const uint P_LOCAL_DB_CONNECTION = 4294967295u;

    #region Constructors

    public PervasiveLicenseCheck() 
      : base(Strings.PervasiveLicenseCheckTitle) { }

    #endregion //Constructors
    #region Methods

    /// <summary>
    /// Executes the pervasive server 64 bit engine check.
    /// </summary>
    /// <returns></returns>
    protected override ISystemCheckResult DoExecuteServer64BitEngineCheck()
    {
      // The engine object supplies the type name for the detail messages, the required license
      // count, the install directory and the license key used by CheckEngine.
      PervasiveEngine engine = new PervasiveEngine(PervasiveEngineType.Server64Bit);
      return CheckEngine(engine);
    }

    /// <summary>
    /// Executes the pervasive server engine check.
    /// </summary>
    /// <returns></returns>
    protected override ISystemCheckResult DoExecuteServerEngineCheck()
    {
      PervasiveEngine engine = new PervasiveEngine(PervasiveEngineType.Server);
      return CheckEngine(engine);
    }

    /// <summary>
    /// Executes the pervasive workgroup engine check.
    /// </summary>
    /// <returns></returns>
    protected override ISystemCheckResult DoExecuteWorkgroupEngineCheck()
    {
      PervasiveEngine engine = new PervasiveEngine(PervasiveEngineType.Workgroup);
      return CheckEngine(engine);  
    }

    /// <summary>
    /// Checks if there are enough license for the specified engine.
    /// </summary>
    /// <param name="engine">The engine.</param>
    /// <returns></returns>
    public ISystemCheckResult CheckEngine(PervasiveEngine engine)
    {
      short result = P_E_FAIL;
      result = NativeMethods.PvStart(0);

      if (result == P_OK) //Success.
      {
        try
        {
          // Starting at zero means a failed usage query counts as having no licenses, so the add
          // step below still runs; with a required count of 5, 0 < 5 starts the license tool.
          uint numLicenseForDb = 0;
          PVMKDEUSAGE usage = new PVMKDEUSAGE();

          if (NativeMethods.PvGetMkdeUsage(P_LOCAL_DB_CONNECTION, ref usage) ==
            P_OK) //Success.
          {
            numLicenseForDb = usage.maxLicenses;
            AddDetailsItem(string.Format(CultureInfo.CurrentCulture,
              "Maximum number of licenses for Pervasive PSQL {0} Engine is {1}.",
                  engine.EngineType.ToString(),
                  numLicenseForDb));
          }
          else //Failure.
          {
            AddDetailsItem(string.Format(CultureInfo.CurrentCulture,
              "Unable to get current license information for Pervasive PSQL {0} Engine.",
                  engine.EngineType.ToString()));
          }

          // Equal counts pass: maxLicenses 10 against a required 10 is sufficient, while 9 against
          // 10 triggers the add.
          if (numLicenseForDb < engine.RequiredLicenseCount)
          {
            AddDetailsItem(string.Format(CultureInfo.CurrentCulture,
              "Insufficient licenses found for Pervasive PSQL {0} Engine.",
                  engine.EngineType.ToString()));
            
            // Builds InstallDir\bin\clilcadm.exe with the argument -a followed by the license key
            // in double quotes. The argument uses invariant culture because it is a command line,
            // not user-facing text.
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(Path.Combine(engine.InstallDir, "bin"), "clilcadm.exe"),
                  String.Format(CultureInfo.InvariantCulture, "-a \"{0}\"", engine.LicenseKey));
            startInfo.WorkingDirectory = System.Environment.CurrentDirectory;
            startInfo.CreateNoWindow = true;
            // WaitForExit blocks until the tool finishes, so the session is not closed by PvStop
            // in finally while licenses are still being added.
            Process pvLicAlloc = Process.Start(startInfo);
            pvLicAlloc.WaitForExit();

            AddDetailsItem(string.Format(CultureInfo.CurrentCulture,
              "Licenses added to Pervasive PSQL {0} Engine.",
                  engine.EngineType.ToString()));
          }
          else
          {
            AddDetailsItem(string.Format(CultureInfo.CurrentCulture,
              "Sufficient licenses found for Pervasive PSQL {0} Engine.",
                  engine.EngineType.ToString()));
          }
        }
        catch //Failure.
        {
          // Any exception in the try block lands here, including one from Process.Start when the
          // tool is missing. The returned failure names PervasiveEngineLicenseFixer and the engine
          // type so a fixer can be offered; the finally block still calls PvStop before this value
          // is returned.
          ProblemFixerInfo problemFixerInfo = new ProblemFixerInfo(typeof(PervasiveEngineLicenseFixer));
          problemFixerInfo.AddArgument(Constants.PervasiveEngineTypeArgumentName,
            engine.EngineType.ToString());

          return SystemCheckResult.CreateFailResult(
                    this,
                    Strings.PervasiveLicenseCheckFailed,
                    new SystemCheckFailureInfo(problemFixerInfo));
        }
        finally
        {
          Int32 reserved = 0;
          // The return code of PvStop is not read, so a shutdown error never changes the check's
          // outcome.
          NativeMethods.PvStop(ref reserved);
        }
      }
      else //Failure.
      {
        // PvStart failed, so no session is open and PvStop is not called on this path; the code is
        // logged before the exception is raised.
        AddDetailsItem(string.Format(
          CultureInfo.CurrentCulture, "PvStart returned result code:  {0}.", result));

        throw new PervasiveDTIException(result,
          Constants.PvStart,
          Strings.UnableToStartDTISession,
          Strings.ReinstallPervasiveResolution);
      }

      // Reached both when licenses were already sufficient and after the license tool ran, so
      // adding licenses still produces a pass.
      return SystemCheckResult.CreatePassResult(this, Strings.PervasiveLicenseCheckPassed);
    }
    #endregion #Methods
       
    /// <summary>
    /// This class gets the Pervasive license usage.
    /// </summary>
    private static class NativeMethods
    {
      /// <summary>
      /// Startup function for W3DBAV78.DLL
      /// Call before any other API functions are called.
      /// </summary>
      /// <param name="reserved"></param>
      /// <returns></returns>
      [DllImport("W3DBAV78.DLL", EntryPoint = "PvStart")]
      public static extern short PvStart(int reserved);

      /// <summary>
      /// Shutdown function for W3DBAV78.DLL
      /// This function must be called after all other API function calls have completed.
      /// </summary>
      /// <param name="preserved"></param>
      /// <returns></returns>
      [DllImport("W3DBAV78.DLL", EntryPoint = "PvStop")]
      public static extern short PvStop(ref Int32 preserved);

      /// <summary>
      /// Get the total number of licenses in use on the indicated connection.
      /// </summary>
      /// <param name="hConnection"></param>
      /// <param name="usage"></param>
      /// <returns></returns>
      [DllImport("W3DBAV78.DLL", EntryPoint = "PvGetMkdeUsage")]
      public static extern short PvGetMkdeUsage(UInt32 hConnection, ref PVMKDEUSAGE usage);
    }
     
    /// <summary>
    /// Defines Pervasive mkde usage struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    private struct PVMKDEUSAGE
    {
      /// <summary>
      /// Field order and sizes must mirror the native structure, because it is filled by reference
      /// in sequential layout with 8-byte packing; CheckEngine reads only maxLicenses.
      /// </summary>
      public System.UInt32 currentLicensesInUse;
      public System.UInt32 peakLicensesInUse;
      public System.UInt32 maxLicenses;
      public System.UInt16 curFilesInUse;
      public System.UInt16 peakFilesInUse;
      public System.UInt16 maxFiles;
      public System.UInt16 curHandlesInUse;
      public System.UInt16 peakHandlesInUse;
      public System.UInt16 maxHandles;
      public System.UInt16 curTransInUse;
      public System.UInt16 peakTransInUse;
      public System.UInt16 maxTrans;
      public System.UInt16 curClients;
      public System.UInt16 peakClients;
      public System.UInt16 maxClients;
      public System.UInt16 curThreads;
      public System.UInt16 peakThreads;
      public System.UInt16 maxThreads;
      public System.UInt16 curLocksInUse;
      public System.UInt16 peakLocksInUse;
    };
  }
}
