using System;

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// Constants of the checks and fixers: fixer argument names, the Pervasive PSQL engines'
    /// registry keys, values and files, and other names the checks look for.
    /// </summary>
    internal static class Constants
    {
        #region Fixer arguments

        public const string PervasiveEngineTypeArgumentName = "PervasiveEngineType";
        public const string SettingIdArgumentName = "SettingId";
        public const string SettingValueArgumentName = "SettingValue";
        public const string RestartEngineArgumentName = "RestartEngine";

        #endregion

        #region Pervasive PSQL engines

        public const string InvalidValueForParameterFormat = "The value '{0}' is not valid for this parameter.";
        public const string EngineTypeParameter = "engineType";
        public const string PvStart = "PvStart";

        // The Server and 64-bit Server engines share one key; the 64-bit engine marks itself
        // with PervasiveServer64BitEngineValue = "YES" and its own install folder value.
        public const string PervasiveServerEngineSubKey = @"Software\Pervasive Software\Products\Pervasive.SQL Server\InstallInfo";
        public const string PervasiveServer64BitEngineSubKey = PervasiveServerEngineSubKey;
        public const string PervasiveWorkgroupEngineSubKey = @"Software\Pervasive Software\Products\Pervasive.SQL Workgroup\InstallInfo";
        public const string PervasiveServer64BitEngineValue = "Installed64Bit";
        public const string PervasiveUtilitiesSubKey = @"Software\Pervasive Software\Utilities Interface\Settings";
        public const string PervasiveRemoteSecurityKeyName = "Restricted Remote Administration";

        public const string InstallDir = "InstallDir";
        public const string InstallDir64Bit = "InstallDir64";
        public const string SystemDir = "SystemDir";
        public const string AppliedFTFPatches = "AppliedFTFPatches";
        public const string VersionLevel = "VersionLevel";

        public const string Bin = "bin";
        public const string PervasiveServerEngineFileName = "ntdbsmgr.exe";
        public const string PervasiveServer64BitEngineFileName = "ntdbsmgr.exe";
        public const string PervasiveWorkgroupEngineFileName = "w3dbsmgr.exe";

        // Licence keys are not held in the source.
        public const string ServerEngineLicenseKey = "<PERVASIVE_SERVER_LICENSE_KEY>";
        public const string WorkgroupEngineLicenseKey = "<PERVASIVE_WORKGROUP_LICENSE_KEY>";

        #endregion

        #region Other checks

        public const string MSXML2DOMDocumentProgId = "Msxml2.DOMDocument.6.0";
        public const string SolvinorRegistryKey = @"Software\Solvinor";
        public const string ControlBarKeyName = "ControlBar";

        #endregion
    }

    /// <summary>
    /// The kinds of Pervasive PSQL engine.
    /// </summary>
    internal enum PervasiveEngineType
    {
        None,
        Server,
        Server64Bit,
        Workgroup,
    }
}
